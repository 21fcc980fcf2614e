/*
 * Represents a stored news entry (table "News") with a link, link text, date, identifier, deletion
 * flag, read time, error message and a filter string. Each stored setter calls SetDirty only when
 * the value really changes. IsReaded is a flag derived from TimeReaded and has no column of its
 * own. GetPropertyValue and SetPropertyValue expose the same fields by name and pass any other
 * name to FxDBObject. IsValidForFilter parses the filter string into keys and tests each one
 * against the client assembly version, the license personalization, a user permission or the
 * license kind, so the item counts as valid only when every key passes.
 */
using System;
using System.Runtime.Serialization;
using CymeNix.Framework;
using System.Reflection;
using CymeNix.Framework.Licenses;

namespace CymeNix.Supervisor.Objects
{
    /// <summary>
    /// New información
    /// </summary>
    [Serializable]
    [FxClass(TableName = "News", CanFilter = true)]
    public class SpvNew : FxDBObject
    {
        public const string newsInfoKey = "-1 key";

        private string link;
        private string linkText;
        private DateTime newDate;
        private string identifier;
        private bool isDeleted;
        /// <summary>
        /// Backing field for both TimeReaded and IsReaded; a value whose year is 2000 or earlier,
        /// such as DateTime.MinValue, means the item has not been read.
        /// </summary>
        private DateTime timeReaded;
        private string errorMsg;
        private string filters;

        #region Serialization / Deserialización

        /// <summary>
        /// Writes the derived IsReaded flag alongside TimeReaded, so the serialized stream carries
        /// both even though IsReaded has no database column.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Link", this.Link, typeof(string));

            info.AddValue("LinkText", this.LinkText, typeof(string));

            info.AddValue("NewDate", this.NewDate, typeof(DateTime));

            info.AddValue("Identifier", this.Identifier, typeof(string));

            info.AddValue("IsDeleted", this.IsDeleted, typeof(bool));

            info.AddValue("TimeReaded", this.TimeReaded, typeof(DateTime));

            info.AddValue("IsReaded", this.IsReaded, typeof(bool));

            info.AddValue("ErrorMsg", this.ErrorMsg, typeof(string));

            info.AddValue("Filters", this.Filters, typeof(string));
        }

        public SpvNew(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A null info skips restoring the fields, but AfterSerializeConstructor still runs
            // below.
            if (info != null)
            {
                this.Link = info.GetValue("Link", typeof(string)) as string;

                this.LinkText = info.GetValue("LinkText", typeof(string)) as string;

                this.NewDate = (DateTime)info.GetValue("NewDate", typeof(DateTime));

                this.Identifier = info.GetValue("Identifier", typeof(string)) as string;

                this.IsDeleted = (bool)info.GetValue("IsDeleted", typeof(bool));

                this.TimeReaded = (DateTime)info.GetValue("TimeReaded", typeof(DateTime));

                // Runs after TimeReaded is restored. When the two stored values agree, the
                // IsReaded setter changes nothing. When they disagree, IsReaded wins: for example,
                // true together with a TimeReaded of DateTime.MinValue sets TimeReaded to
                // DateTime.Now.
                this.IsReaded = (bool)info.GetValue("IsReaded", typeof(bool));

                this.ErrorMsg = info.GetValue("ErrorMsg", typeof(string)) as string;

                this.Filters = info.GetValue("Filters", typeof(string)) as string;
            }

            this.AfterSerializeConstructor(info, typeof(SpvNew));
        }

        #endregion

        public SpvNew()
        {
        }

        #region Miembros

        /// <summary>
        /// Enlace
        /// </summary>
        public string Link
        {
            get
            {
                return link;
            }
            set
            {
                // The inequality check skips SetDirty when an equal value is assigned, so
                // reassigning an unchanged value does not mark the object modified; the other
                // stored setters follow the same rule.
                if (link != value)
                {
                    link = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Texto del enlace
        /// </summary>
        public string LinkText
        {
            get
            {
                return linkText;
            }
            set
            {
                if (linkText != value)
                {
                    linkText = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Fecha de la new
        /// </summary>
        public DateTime NewDate
        {
            get
            {
                return newDate;
            }
            set
            {
                if (newDate != value)
                {
                    newDate = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Identificador único de la noticia
        /// </summary>
        public string Identifier
        {
            get
            {
                return identifier;
            }
            set
            {
                if (identifier != value)
                {
                    identifier = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// New borrada
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return isDeleted;
            }
            set
            {
                if (isDeleted != value)
                {
                    isDeleted = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Cuando lo has leído
        /// </summary>
        public DateTime TimeReaded
        {
            get
            {
                return timeReaded;
            }
            set
            {
                if (timeReaded != value)
                {
                    timeReaded = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Flag para mostrar que ha sido leido
        /// </summary>
        [FxProperty(NoDB = true)]
        public bool IsReaded
        {
            get
            {
                // Any year after 2000 counts as read, so DateTime.MinValue and a default DateTime
                // (both year 1) read as unread.
                return (this.timeReaded.Year > 2000);
            }
            set
            {
                // Both branches go through the TimeReaded property rather than the field, so the
                // change marks the object dirty. Marking an item read stamps the local
                // DateTime.Now, and marking it unread resets it to DateTime.MinValue. Assigning
                // the state the item already has does nothing.
                if (!value && (this.timeReaded.Year > 2000))
                {
                    this.TimeReaded = DateTime.MinValue;
                }
                else
                    if (value && (this.timeReaded.Year <= 2000))
                {
                    this.TimeReaded = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Mensaje de error para imagenes que no encuentra
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return errorMsg;
            }
            set
            {
                if (errorMsg != value)
                {
                    errorMsg = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Filtros que determinan si la noticia puede mostrarse
        /// </summary>
        public string Filters
        {
            get
            {
                return filters;
            }
            set
            {
                if (filters != value)
                {
                    filters = value;
                    SetDirty();
                }
            }
        }

        #endregion
        
        /// <summary> 
        /// Devuelve el valor de una propiedad. Si no existe buscará en el objeto padre. 
        /// </summary> 
        /// <param name="property">Nombre de la propiedad</param> 
        /// <param name="find">Devuelve verdadero si ha encontrado el valor o falso si no lo ha encontrado
        /// y devolverá nulo</param> 
        /// <returns>El valor de la propiedad buscada</returns> 
        public override object GetPropertyValue(string property, ref bool find)
        {
            // find starts true and only the default branch clears it, so a matched name reports
            // found even when its value is null.
            find = true;

            object o = null;

            switch (property)
            {
                case "Link":
                    o = this.Link;
                    break;

                case "LinkText":
                    o = this.LinkText;
                    break;

                case "NewDate":
                    o = this.NewDate;
                    break;

                case "Identifier":
                    o = this.Identifier;
                    break;

                case "IsDeleted":
                    o = this.IsDeleted;
                    break;

                case "TimeReaded":
                    o = this.TimeReaded;
                    break;

                case "IsReaded":
                    o = this.IsReaded;
                    break;

                case "ErrorMsg":
                    o = this.ErrorMsg;
                    break;

                case "Filters":
                    o = this.Filters;
                    break;

                default:
                    find = false;
                    break;
            }

            // Unknown names go to FxDBObject, which sets find itself.
            if (!find)
                o = base.GetPropertyValue(property, ref find);
            return o;
        }

        /// <summary> 
        /// Establece el valor de una propiedad. Si no existe lo buscará en el objeto padre. 
        /// </summary> 
        /// <param name="property">Nombre de la propiedad</param> 
        /// <param name="value">Valor</param> 
        public override bool SetPropertyValue(string property, object value)
        {
            // Returns true when this class or FxDBObject accepted the name. The casts are direct,
            // so a value of the wrong type throws InvalidCastException, and a null value for the
            // DateTime or bool properties throws when unboxed.
            bool find = true;

            switch (property)
            {
                case "Link":
                    this.Link = (string)value;
                    break;

                case "LinkText":
                    this.LinkText = (string)value;
                    break;

                case "NewDate":
                    this.NewDate = (DateTime)value;
                    break;

                case "Identifier":
                    this.Identifier = (string)value;
                    break;

                case "IsDeleted":
                    this.IsDeleted = (bool)value;
                    break;

                case "TimeReaded":
                    this.TimeReaded = (DateTime)value;
                    break;

                case "IsReaded":
                    // Setting IsReaded by name runs the derived setter and changes TimeReaded;
                    // there is no separate stored flag.
                    this.IsReaded = (bool)value;
                    break;

                case "ErrorMsg":
                    this.ErrorMsg = (string)value;
                    break;

                case "Filters":
                    this.Filters = (string)value;
                    break;

                default:
                    find = false;
                    break;
            }

            if (!find)
                find = base.SetPropertyValue(property, value);

            return find;
        }

        /// <summary>
        /// Devuelve un indicador de si esta noticia puede ser mostrada en las páginas actuales
        /// </summary>
        /// <returns>Verdadero si es válida, falso</returns>
        public bool IsValidForFilter()
        {
            // Starts true, so an item with no filters is valid. Each case only assigns result, and
            // the loop ends at the first false, so result is true on entry to every key.
            bool result = true;

            if (!string.IsNullOrEmpty(filters))
            {
                // Each key is split on commas into the filter type followed by its arguments. For
                // example, "versionKey,greaterOrEqualThan,2.1" gives the type, the operation and a
                // version string. A key must carry as many parts as its type reads.
                string[] keys = SpvNewsValues.ParseKeyToKeyStrings(this.filters);
                string[] parts;
                SpvFiltersType filter;
                SpvFiltersOperations operation;
                Version version, clientVersion;
                SpvFilterCustomizations customization;
                FxLicense license;
                SpvFiltersUsers user;
                SpvFilterLicenses licenseFilter;
                FxLicenseManagement licenseManagement;

                foreach (string key in keys)
                {
                    parts = key.Split(',');

                    // Enum names match case-insensitively. A type name that is not in
                    // SpvFiltersType makes Enum.Parse throw ArgumentException, which propagates
                    // out of this method.
                    filter = (SpvFiltersType)Enum.Parse((typeof(SpvFiltersType)), parts[0], true);
                    switch (filter)
                    {
                        case SpvFiltersType.versionKey:
                            operation = (SpvFiltersOperations)Enum.Parse(typeof(SpvFiltersOperations), parts[1], true);

                            // System.Version needs at least major.minor; a string with fewer
                            // components or non-numeric parts throws.
                            version = new Version(parts[2]);
                            // The compared version is that of the assembly containing this class,
                            // not of the entry application.
                            clientVersion = Assembly.GetExecutingAssembly().GetName().Version;

                            // An operation outside these five cases leaves result true, so the key
                            // passes.
                            switch (operation)
                            {
                                case SpvFiltersOperations.equal:
                                    result = FxObject.EqualsVersions(version, clientVersion);
                                    break;

                                case SpvFiltersOperations.greaterThan:
                                    // Passes only when the client is strictly newer than the
                                    // filter version. With filter 2.1 and client 2.3, the versions
                                    // are not equal and 2.3 is not below 2.1, so the key passes;
                                    // with client 2.1 it fails. Equality here uses
                                    // FxObject.EqualsVersions, while the >= and <= cases use the
                                    // System.Version operators.
                                    result = !(FxObject.EqualsVersions(version, clientVersion) || clientVersion < version);
                                    break;

                                case SpvFiltersOperations.greaterOrEqualThan:
                                    result = clientVersion >= version;
                                    break;

                                case SpvFiltersOperations.lessThan:
                                    // Mirror of greaterThan: passes only when the client is
                                    // strictly older than the filter version.
                                    result = !(FxObject.EqualsVersions(version, clientVersion) || clientVersion > version);
                                    break;

                                case SpvFiltersOperations.lessOrEqualThan:
                                    result = clientVersion <= version;
                                    break;
                            }
                            break;

                        case SpvFiltersType.customizationKey:
                            customization = (SpvFilterCustomizations)Enum.Parse(typeof(SpvFilterCustomizations), parts[1], true);
                            license = new FxLicense(FxFramework.Framework.LicenseString, FxFramework.Framework.LicenseOwner);
                            // Personalization 0, and any value other than 1, 2 or 3, requires the
                            // NoCustom filter value. Values 1, 2 and 3 each require their own
                            // SpvFilterCustomizations member, so a key naming any other
                            // customization fails.
                            switch (license.Personalization)
                            {
                                case 0:
                                    result = (customization == SpvFilterCustomizations.NoCustom);
                                    break;

                                case 1:
                                    result = (customization == SpvFilterCustomizations.Zalleren);
                                    break;

                                case 2:
                                    result = (customization == SpvFilterCustomizations.RALDAREN);
                                    break;

                                case 3:
                                    result = (customization == SpvFilterCustomizations.Lorvivo);
                                    break;

                                default:
                                    result = (customization == SpvFilterCustomizations.NoCustom);
                                    break;
                            }
                            break;

                        case SpvFiltersType.userKey:
                            user = (SpvFiltersUsers)Enum.Parse(typeof(SpvFiltersUsers), parts[1], true);
                            // Only administrator is checked, through
                            // FxApplicationConfigurationPermission on the current client identity.
                            // Other user values, and any exception raised by the check, leave
                            // result true.
                            try
                            {
                                switch (user)
                                {
                                    case SpvFiltersUsers.administrator:
                                        result = FxFramework.Client.Identity.CheckPermission(typeof(FxApplicationConfigurationPermission));
                                        break;
                                }
                            }
                            catch
                            { }
                            break;

                        case SpvFiltersType.licenseKey:
                            licenseFilter = (SpvFilterLicenses)Enum.Parse(typeof(SpvFilterLicenses), parts[1], true);
                            // Copies the license string, hardware key, owner and activation code
                            // from the framework, so the license built below and
                            // CheckActivationCode use the framework's current license data.
                            licenseManagement = new FxLicenseManagement();
                            licenseManagement.LicenseString = FxFramework.Framework.LicenseString;
                            licenseManagement.HardwareKey = FxFramework.Framework.HardwareKey;
                            licenseManagement.LicenseOwner = FxFramework.Framework.LicenseOwner;
                            licenseManagement.ActivationCode = FxFramework.Framework.ActivationCode;

                            licenseManagement.License = new FxLicense(licenseManagement.LicenseString, licenseManagement.LicenseOwner);

                            switch (licenseFilter)
                            {
                                case SpvFilterLicenses.Freeware:
                                    result = FxFramework.Client.FreewareModeActivated;
                                    break;

                                case SpvFilterLicenses.Limit:
                                    // Limit needs a positive UnitsNumber and Unlimit needs
                                    // UnitsNumber of zero. Both also require a non-demo license
                                    // outside freeware mode, so freeware and demo installs match
                                    // only their own filter values.
                                    result = (licenseManagement.License.UnitsNumber > 0)
                                        && !FxFramework.Client.FreewareModeActivated
                                        && !FxLicenseManagement.IsDemoLicense(licenseManagement.License.SoftwareOptions);
                                    break;

                                case SpvFilterLicenses.Unlimit:
                                    result = (licenseManagement.License.UnitsNumber == 0)
                                        && !FxFramework.Client.FreewareModeActivated
                                        && !FxLicenseManagement.IsDemoLicense(licenseManagement.License.SoftwareOptions);
                                    break;

                                case SpvFilterLicenses.demo:
                                    result = FxLicenseManagement.IsDemoLicense(licenseManagement.License.SoftwareOptions)
                                        && !FxFramework.Client.FreewareModeActivated;
                                    break;

                                case SpvFilterLicenses.noActivated:
                                    // Passes for a non-demo install outside freeware mode whose
                                    // activation code is empty or rejected by CheckActivationCode.
                                    result = (string.IsNullOrEmpty(licenseManagement.ActivationCode)
                                        || !licenseManagement.CheckActivationCode(licenseManagement.ActivationCode))
                                        && !FxFramework.Client.FreewareModeActivated
                                        && !FxLicenseManagement.IsDemoLicense(licenseManagement.License.SoftwareOptions);
                                    break;
                            }
                            break;
                    }

                    // Keys combine as a logical AND: the first failing key ends the loop, and the
                    // method returns false.
                    if (!result) break;
                }
            }

            return result;
        }
    }
}
