/*
 * Maps filter enums to display labels and converts user-facing filter selections into compact
 * comma-separated keys and back again. Each label dictionary is built lazily on first read, using
 * the shared translator when it is set and a built-in fallback literal otherwise.
 * ConvertValuesToKey does reverse lookups by comparing label text, so it depends on the same
 * dictionaries and translator that produced the labels shown to the user. ParseKeyToKeyStrings
 * splits a ';'-separated string of keys, and ConvertKeyToString renders one key as readable text.
 */
namespace CymeNix.Supervisor.Objects
{
    using System;
    using System.Collections.Generic;
    using CymeNix.Framework;

    /// <summary>
    /// Stateless apart from the translator reference and the five cached dictionaries, all of which
    /// are static and shared by every caller.
    /// </summary>
    public static class SpvNewsValues
    {
        /// <summary>
        /// When this is null, every dictionary below falls back to its literal strings instead of
        /// localized ones.
        /// </summary>
        private static CymeNix.Framework.FxTranslator translator = null;

        /// <summary>
        /// Set this before the first read of any dictionary property. Each dictionary caches its
        /// labels when first built, so a translator assigned later has no effect on a dictionary
        /// that already exists.
        /// </summary>
        public static CymeNix.Framework.FxTranslator Translator
        {
            get
            {
                return SpvNewsValues.translator;
            }
            set
            {
                SpvNewsValues.translator = value;
            }
        }

        private static Dictionary<SpvFiltersType, string> filterKeys;
        /// <summary>
        /// Labels for the four filter kinds. ConvertValuesToKey matches the caller's filter text
        /// against these values, and ConvertKeyToString uses them as the prefix of its output.
        /// </summary>
        public static Dictionary<SpvFiltersType, string> FilterKeys
        {
            get
            {
                // The dictionary is filled only once. After that, the same instance and its labels
                // are returned on every read.
                if (filterKeys == null)
                {
                    filterKeys = new Dictionary<SpvFiltersType, string>();

                    // versionKey
                    filterKeys.Add(SpvFiltersType.versionKey, translator != null ? translator.GetLocalizedString("!strPropertyFxLicenseVersionLabel") : "Versión");

                    // customizationKey
                    filterKeys.Add(SpvFiltersType.customizationKey, translator != null ? translator.GetLocalizedString("!strPropertyFxLicenseCustomerLabel") : "Personalización");

                    // userKey
                    filterKeys.Add(SpvFiltersType.userKey, translator != null ? translator.GetLocalizedString("!strNewsLicenseSupervisorUser") : "Usuario del Supervisor");

                    // licenseKey
                    filterKeys.Add(SpvFiltersType.licenseKey, translator != null ? translator.GetLocalizedString("!strNewsLicenseText") : "Licencia");
                }

                return filterKeys;
            }
        }

        private static Dictionary<SpvFilterCustomizations, string> customizations;
        /// <summary>
        /// Labels for the customization choices. Under customizationKey the caller's operation
        /// argument is matched against these values.
        /// </summary>
        public static Dictionary<SpvFilterCustomizations, string> Customizations
        {
            get
            {
                if (customizations == null)
                {
                    customizations = new Dictionary<SpvFilterCustomizations, string>();

                    customizations.Add(SpvFilterCustomizations.NoCustom, translator != null ? translator.GetLocalizedString("!strCustomizationNoCustom") : "Sin definir");
                    // These entries are literal names and are never passed through the translator.
                    // Only the first and last entries are localized.
                    customizations.Add(SpvFilterCustomizations.Zalleren, "Zalleren");
                    customizations.Add(SpvFilterCustomizations.RALDAREN, "RALDAREN");
                    customizations.Add(SpvFilterCustomizations.Lorvivo, "Lorvivo");
                    customizations.Add(SpvFilterCustomizations.Miretra, "Miretra");
                    customizations.Add(SpvFilterCustomizations.Lanvenix, "Lanvenix");
                    customizations.Add(SpvFilterCustomizations.ALVONO, "ALVONO");
                    customizations.Add(SpvFilterCustomizations.Albelio, "Albelio");
                    customizations.Add(SpvFilterCustomizations.PELNENIA, "PELNENIA");
                    customizations.Add(SpvFilterCustomizations.JM, "JM");
                    customizations.Add(SpvFilterCustomizations.Dalvelor, "Dalvelor");
                    // The "all" label uses the same resource string in Customizations, Users,
                    // Licenses and Operations, so the same text can appear in several
                    // dictionaries.
                    customizations.Add(SpvFilterCustomizations.all, translator != null ? translator.GetLocalizedString("!strMessageFilterAll") : "Todos");
                }

                return customizations;
            }
        }

        private static Dictionary<SpvFiltersUsers, string> users;
        /// <summary>
        /// Only two user choices exist: an administrator entry and the shared "all" entry.
        /// </summary>
        public static Dictionary<SpvFiltersUsers, string> Users
        {
            get
            {
                if (users == null)
                {
                    users = new Dictionary<SpvFiltersUsers, string>();

                    users.Add(SpvFiltersUsers.administrator, translator != null ? translator.GetLocalizedString("!strUserAdministrator") : "Administrador");

                    users.Add(SpvFiltersUsers.all, translator != null ? translator.GetLocalizedString("!strMessageFilterAll") : "Todos");
                }

                return users;
            }
        }

        private static Dictionary<SpvFilterLicenses, string> licenses;
        /// <summary>
        /// Labels for the licence categories that the licenseKey filter can select.
        /// </summary>
        public static Dictionary<SpvFilterLicenses, string> Licenses
        {
            get
            {
                if (licenses == null)
                {
                    licenses = new Dictionary<SpvFilterLicenses, string>();

                    licenses.Add(SpvFilterLicenses.Limit, translator != null ? translator.GetLocalizedString("!strNewsLimitLicenseText") : "Licencias limitadas por número de nodos");
                    licenses.Add(SpvFilterLicenses.Unlimit, translator != null ? translator.GetLocalizedString("!strNewsUnlimitLicenseText") : "Licencias ilimitadas por número de nodos");
                    licenses.Add(SpvFilterLicenses.Freeware, translator != null ? translator.GetLocalizedString("!strNewsFreewareLicenseText") : "Licencias freeware");
                    licenses.Add(SpvFilterLicenses.demo, translator != null ? translator.GetLocalizedString("!strNewsDemoLicenseText") : "Licencias demo");
                    licenses.Add(SpvFilterLicenses.noActivated, translator != null ? translator.GetLocalizedString("!strNewsNoAcitveLicenseText") : "Licencias no activadas");

                    licenses.Add(SpvFilterLicenses.all, translator != null ? translator.GetLocalizedString("!strMessageFilterAll") : "Todos");
                }

                return licenses;
            }
        }

        private static Dictionary<SpvFiltersOperations, string> operations;
        /// <summary>
        /// Comparison operator labels. Only the versionKey filter uses them, both when building a
        /// key and when rendering one.
        /// </summary>
        public static Dictionary<SpvFiltersOperations, string> Operations
        {
            get
            {
                if (operations == null)
                {
                    operations = new Dictionary<SpvFiltersOperations, string>();

                    operations.Add(SpvFiltersOperations.equal, translator != null ? translator.GetLocalizedString("!strEnumFxOperatorIsEqualTo") : "es");
                    operations.Add(SpvFiltersOperations.notEqual, translator != null ? translator.GetLocalizedString("!strEnumFxOperatorIsNotEqualTo") : "no es");
                    operations.Add(SpvFiltersOperations.greaterThan, translator != null ? translator.GetLocalizedString("!strEnumFxOperatorIsGreaterThan") : "es mayor que");
                    operations.Add(SpvFiltersOperations.greaterOrEqualThan, translator != null ? translator.GetLocalizedString("!strEnumFxOperatorIsGreaterThanOrEqualTo") : "es mayor o igual que");
                    operations.Add(SpvFiltersOperations.lessThan, translator != null ? translator.GetLocalizedString("!strEnumFxOperatorIsLessThan") : "es menor que");
                    operations.Add(SpvFiltersOperations.lessOrEqualThan, translator != null ? translator.GetLocalizedString("!strEnumFxOperatorIsLessThanOrEqualTo") : "es menor o igual que");

                    operations.Add(SpvFiltersOperations.all, translator != null ? translator.GetLocalizedString("!strMessageFilterAll") : "Todos");
                }

                return operations;
            }
        }

        /// <summary>
        /// Builds a key from display labels, not enum names. The filter text picks the filter kind,
        /// then the operation text is looked up in the dictionary for that kind. If no label
        /// matches exactly, the method returns an empty string. Labels are compared with ordinal
        /// equality, so the translator must be in the same state as when the labels were shown.
        /// </summary>
        public static string ConvertValuesToKey(string filter, string operation, string _value)
        {
            string strKeyNews = "";
            // Get filter key
            SpvFiltersType filterKeysType;
            Dictionary<SpvFiltersType, string>.KeyCollection filterKeysEnumerator = SpvNewsValues.FilterKeys.Keys;
            foreach (SpvFiltersType enumKey in filterKeysEnumerator)
            {
                // This is a reverse lookup by value. If two filter labels were equal, the first
                // one found in enumeration order would be used.
                if (SpvNewsValues.FilterKeys[enumKey] == filter)
                {
                    filterKeysType = enumKey;
                    switch (filterKeysType)
                    {
                        // Version filters are the only kind with an operator and a free value, so
                        // only this branch produces a three-part key.
                        case SpvFiltersType.versionKey:
                            // Get operation key
                            Dictionary<SpvFiltersOperations, string>.KeyCollection operationKeysEnumerator = SpvNewsValues.Operations.Keys;
                            foreach (SpvFiltersOperations operatorType in operationKeysEnumerator)
                            {
                                if (SpvNewsValues.Operations[operatorType] == operation)
                                {
                                    // The key is the filter kind's integer, the operator's integer
                                    // and the raw value, joined by commas. With _value "5.2" it
                                    // ends in ",5.2". The value is appended unchanged and is not
                                    // validated.
                                    strKeyNews = ((Int32)filterKeysType).ToString() + "," + ((Int32)operatorType).ToString() + "," + _value;
                                    break;
                                }
                            }

                            break;
                        // For this filter kind and the next two, the operation argument carries
                        // the selected option's label rather than an operator, and _value is
                        // ignored.
                        case SpvFiltersType.customizationKey:
                            // Get operation key
                            Dictionary<SpvFilterCustomizations, string>.KeyCollection customizationKeysEnumerator = SpvNewsValues.Customizations.Keys;
                            foreach (SpvFilterCustomizations customType in customizationKeysEnumerator)
                            {
                                if (SpvNewsValues.Customizations[customType] == operation)
                                {
                                    // This is a two-part key: the filter kind's integer and the
                                    // customization's integer.
                                    strKeyNews = ((int)filterKeysType).ToString() + "," + ((int)customType).ToString();
                                    break;
                                }
                            }

                            break;
                        case SpvFiltersType.userKey:
                            // Get operation key
                            Dictionary<SpvFiltersUsers, string>.KeyCollection userKeysEnumerator = SpvNewsValues.Users.Keys;

                            foreach (SpvFiltersUsers customType in userKeysEnumerator)
                            {
                                if (SpvNewsValues.Users[customType] == operation)
                                {
                                    strKeyNews = ((Int32)filterKeysType).ToString() + "," + ((Int32)customType).ToString();
                                    break;
                                }
                            }

                            break;
                        case SpvFiltersType.licenseKey:
                            // Get operation key
                            Dictionary<SpvFilterLicenses, string>.KeyCollection licenseKeysEnumerator = SpvNewsValues.Licenses.Keys;
                            foreach (SpvFilterLicenses licenseType in licenseKeysEnumerator)
                            {
                                if (SpvNewsValues.Licenses[licenseType] == operation)
                                {
                                    strKeyNews = ((Int32)filterKeysType).ToString() + "," + ((Int32)licenseType).ToString();
                                    break;
                                }
                            }

                            break;
                        default:

                            break;
                    }

                    // Stops scanning the filter labels once the first match has been handled, even
                    // if the inner lookup found no option and left the result empty.
                    break;
                }
            }

            // An empty string means either the filter label or the option label was not
            // recognized.
            return strKeyNews;
        }

        /// <summary>
        /// Splits a string holding several keys separated by ';', each of which can be passed to
        /// ConvertKeyToString. An empty input yields one empty element, and a null input throws.
        /// </summary>
        public static string[] ParseKeyToKeyStrings(string strKey)
        {
            return strKey.Split(';');
        }

        /// <summary>
        /// Reverses ConvertValuesToKey. It turns a key such as "&lt;kind&gt;,&lt;op&gt;,5.2" back
        /// into text built from the current labels. Malformed keys are not caught: a missing part
        /// throws IndexOutOfRangeException, and an unparsable part throws from Enum.Parse.
        /// </summary>
        public static string ConvertKeyToString(string strKey)
        {
            string str = "";

            // A version key splits into three parts. The other kinds split into two.
            string[] keys = strKey.Split(',');

            // Enum.Parse accepts either the numeric text written by ConvertValuesToKey or a
            // case-insensitive enum name. A number that is not a defined member still parses, but
            // the dictionary lookup that follows then throws KeyNotFoundException.
            SpvFiltersType filterKeysType = (SpvFiltersType)Enum.Parse(typeof(SpvFiltersType), keys[0], true);
            // The filter label is followed by a space. The other kinds then add ": ", so their
            // output reads "label : option".
            str = SpvNewsValues.FilterKeys[filterKeysType] + " ";
            switch (filterKeysType)
            {
                // Produces "label operator value", for example "<version label> <greater-than
                // label> 5.2".
                case SpvFiltersType.versionKey:
                    SpvFiltersOperations operationsType = (SpvFiltersOperations)Enum.Parse(typeof(SpvFiltersOperations), keys[1], true);
                    str = str + SpvNewsValues.Operations[operationsType] + " ";

                    // Only the third comma-separated part is appended, so any later parts are
                    // dropped.
                    str += keys[2];
                    break;
                // For the customization, user and licence branches, the second part is an option
                // of that filter's own enum and not an operator.
                case SpvFiltersType.customizationKey:
                    SpvFilterCustomizations customsType = (SpvFilterCustomizations)Enum.Parse(typeof(SpvFilterCustomizations), keys[1], true);
                    str = str + ": " + SpvNewsValues.Customizations[customsType];
                    break;
                case SpvFiltersType.userKey:
                    SpvFiltersUsers usersType = (SpvFiltersUsers)Enum.Parse(typeof(SpvFiltersUsers), keys[1], true);
                    str = str + ": " + SpvNewsValues.Users[usersType];
                    break;
                case SpvFiltersType.licenseKey:
                    SpvFilterLicenses licenseType = (SpvFilterLicenses)Enum.Parse(typeof(SpvFilterLicenses), keys[1], true);
                    str = str + ": " + SpvNewsValues.Licenses[licenseType];
                    break;
            }

            // A filter kind with no matching case returns only its label followed by a space.
            return str;
        }
    }
}
