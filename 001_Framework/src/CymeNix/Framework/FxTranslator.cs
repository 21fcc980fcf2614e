/*
 * Translates strings marked with the "!str" prefix and lists the cultures the program can offer.
 * Lookups normally go through the registered ResourceManager objects in the order they were added.
 * When the TranslateMode switch is on, lookups instead read .resx files from a "strings" folder,
 * cached per culture prefix. A key that is not found is recorded once in missingStrings, retried
 * in en-GB and finally returned unchanged. The culture lists are built on first use and then kept.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using CymeNix.Framework.UI;
using System.Collections;

namespace CymeNix.Framework
{

public class FxTranslator
{
    /// <summary>
    /// Config switch: when it is enabled, the constructor skips the built-in FxIntl manager and
    /// lookups read .resx files instead.
    /// </summary>
    public static BooleanSwitch TranslateMode
        = new BooleanSwitch("TranslateMode", null);
    /// <summary>
    /// Gates TraceMissingStrings and AddNeededString, which both do nothing while it is off.
    /// </summary>
    public static BooleanSwitch LocalizationTools
        = new BooleanSwitch("LocalizationTools", null);

    public static String LocalizablePrefix
    {
        get {return "!str";}
    }

    /// <summary>
    /// Null or unprefixed strings are not localizable, and GetLocalizedString returns them as they
    /// are.
    /// </summary>
    public static bool IsLocalizable(String s)
    {
        return s != null && s.StartsWith(LocalizablePrefix);
    }

    /// <summary>
    /// Calls to this method are dropped unless the calling code is compiled with DEBUG.
    /// </summary>
    [Conditional("DEBUG")]
    internal static void AssertIsLocalizable(String s)
    {
    }

    /// <summary>
    /// Managers are searched in the order they were added, and the first one that returns a
    /// non-null string wins.
    /// </summary>
    protected  void AddResourceManager(ResourceManager resourceManager)
    {
        resourceManagers.Add(resourceManager);
    }

    ArrayList resourceManagers = new ArrayList();
    /// <summary>
    /// Each missing key is stored once, so its trace line is written only the first time it is
    /// missed.
    /// </summary>
    ArrayList missingStrings = new ArrayList();
    /// <summary>
    /// Translate-mode cache that maps a file prefix such as "intl." or "intl.de." to a Hashtable of
    /// key and value, loaded once per prefix.
    /// </summary>
    Hashtable resourceLists = new Hashtable();

    /// <summary>
    /// When mainCulture is null, each lookup uses the current thread's UI culture at the time of
    /// the call.
    /// </summary>
    public FxTranslator(CultureInfo mainCulture)
    {
        this.mainCulture = mainCulture;

        if (!TranslateMode.Enabled)
            AddResourceManager(
                new ResourceManager("CymeNix.Framework.Intl.FxIntl", 
                    typeof(FxTranslator).Assembly));
    }

    private CultureInfo mainCulture;

    /// <summary>
    /// FindCultures fills both lists together the first time either property is read.
    /// </summary>
    private ArrayList possibleCultures;      // of CultureInfo
    private ArrayList installedCultures;     // of CultureInfo

    public IList PossibleCultures 
    {
        get 
        {
            if (possibleCultures == null)
                FindCultures();

            return possibleCultures;
        }
    }

    public IList InstalledCultures 
    { 
        get 
        {
            if (installedCultures == null)
                FindCultures();

            return installedCultures;
        }
    }

    /// <summary>
    /// A neutral culture enters possibleCultures only if some specific culture shares its
    /// two-letter name. It is then added once, followed by each matching specific culture. A
    /// specific culture counts as installed when its neutral is "en", or when a folder named after
    /// the neutral or the specific culture sits beside the executable. Example: neutral fr with
    /// fr-FR and fr-CA, where only an fr-CA folder exists, adds fr, fr-FR and fr-CA to the possible
    /// list and only fr-CA to the installed list. Neutral cultures never enter installedCultures.
    /// </summary>
    private void FindCultures()
    {
        ArrayList win32Cultures = new ArrayList(CultureInfo.GetCultures(
            CultureTypes.InstalledWin32Cultures));
        // Mono no da culturas instaladas de Win32: valen las especificas
        if (win32Cultures.Count == 0)
            win32Cultures.AddRange(CultureInfo.GetCultures(CultureTypes.SpecificCultures));
        ArrayList neutralCultures = new ArrayList(CultureInfo.GetCultures(
            CultureTypes.NeutralCultures));

        possibleCultures = new ArrayList();
        installedCultures = new ArrayList();
        String executablePath = Path.GetDirectoryName(Application.ExecutablePath);

        foreach (CultureInfo pc in neutralCultures)
            if (pc.Name.Length > 0 && pc.IsNeutralCulture)
            {
                bool usefulCulture = true;
                bool installedNeutralCulture = pc.Name == "en" || 
                    Directory.Exists(Path.Combine(executablePath, pc.Name));

                foreach (CultureInfo cinfo in win32Cultures)
                    if (pc.Name == cinfo.TwoLetterISOLanguageName)
                    {
                        if (usefulCulture)
                        {
                            possibleCultures.Add(pc);
                            usefulCulture = false; // ring only one bell
                        }

                        possibleCultures.Add(cinfo);

                        if (installedNeutralCulture || 
                            Directory.Exists(Path.Combine(executablePath, cinfo.Name)))
                            installedCultures.Add(cinfo);
                    }
            }
    }

    public String GetLocalizedString(String format, params Object[] args)
    {
        return GetLocalizedString(format, 
            mainCulture != null ? mainCulture : Thread.CurrentThread.CurrentUICulture,
            args);
    }

    /// <summary>
    /// The format is translated first. String arguments are then translated with the main or
    /// current UI culture rather than the culture parameter. A null argument becomes the translated
    /// FxNothing label, and any other value uses ToString. With no arguments String.Format is
    /// skipped, so braces stay literal. Example: a format that translates to "Saved {0}" with
    /// argument 5 gives "Saved 5".
    /// </summary>
    public String GetLocalizedString(String format, CultureInfo culture, params Object[] args)
    {
        format = GetLocalizedString(format, culture);
        if (args != null && args.Length > 0)
        {
            String[] localizedArgs = new String[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is String)
                    localizedArgs[i] = GetLocalizedString((String) args[i]);
                else if (args[i] == null)
                    localizedArgs[i] = GetLocalizedString(FxNothing.LocalizableLabel);
                else
                    localizedArgs[i] = args[i].ToString();
            }

            format = String.Format(format, localizedArgs);
        }

        return format;
    }

    public String GetLocalizedString(String name)
    {
        return GetLocalizedString(name, mainCulture != null ? 
            mainCulture : Thread.CurrentThread.CurrentUICulture);
    }

    public String GetLocalizedString(String name, CultureInfo culture)
    {
        String s = name;

        if (IsLocalizable(name))
        {
            if (!TranslateMode.Enabled)
            {
                foreach (ResourceManager rm in resourceManagers)
                {
                    s = rm.GetString(name, culture);
                    if (s != null)
                        break;
                }
            }
            else
            {
                s = null;
                // The "strings" folder under the application base directory must exist, or
                // Directory.GetFiles throws.
                String localesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "strings");
                // English uses the bare "intl." prefix and other languages use "intl.<two
                // letters>.", so the English mask "*intl.resx" does not match a file ending in
                // "intl.fr.resx".
                String prefix = culture.TwoLetterISOLanguageName == "en" ? 
                    "intl." : "intl." + culture.TwoLetterISOLanguageName + ".";
                Hashtable resourceList = null;
                if (!resourceLists.Contains(prefix))
                {
                    resourceList = new Hashtable();
                    String[] locales = Directory.GetFiles(localesFolder, "*" + prefix + "resx");
                    foreach (string localeFile in locales)
                    {
                        ResXResourceReader localeReader = null;
                        try
                        {
                            localeReader = new ResXResourceReader(localeFile);
                            foreach (System.Collections.DictionaryEntry localeResource in localeReader)
                            {
                                // When several files hold the same key, the first file read keeps
                                // it and later copies are only traced.
                                if (!resourceList.Contains(localeResource.Key))
                                    resourceList.Add(localeResource.Key, localeResource.Value);
                                else
                                    Trace.WriteLine("warning: The resource label " +
                                        localeResource.Key + " is duplicated");

                            }
                        }
                        finally
                        {
                            if (localeReader != null)
                                localeReader.Close();
                        }
                    }
                    // The list stays cached for the object's lifetime, so edits made to the files
                    // after the first lookup are not seen.
                    resourceLists.Add(prefix, resourceList);
                }

                resourceList = (Hashtable)resourceLists[prefix];
                if (resourceList.ContainsKey(name))
                    s = resourceList[name] as String;
            }

            if (s == null)
            {
                if (!missingStrings.Contains(name))
                {
                    missingStrings.Add(name);
                    Trace.WriteLine("Missing string: " + (String)name);
                }

                // Fallback order is en-GB through the same managers, then the key itself with its
                // prefix.
                CultureInfo enGB = new CultureInfo("en-GB");
                foreach (ResourceManager rm in resourceManagers)
                {
                    s = rm.GetString(name, enGB);
                    if (s != null)
                        break;
                }

                if (s == null)
                    s = name;
            }
        }

        return s;
    }

    /// <summary>
    /// Because the loop never stops early, it returns the BaseName of the last manager in search
    /// order that has the key. The result is empty for unprefixed names or when no manager has the
    /// key.
    /// </summary>
    public String GetBaseName(String name, CultureInfo culture)
    {
        String result = "";
        if (IsLocalizable(name))
        {
            foreach (ResourceManager rm in resourceManagers)
                if (rm.GetString(name, culture) != null)
                    result = rm.BaseName;
        }
        return result;
    }

    /// <summary>
    /// Sorts missingStrings in place and traces them in a single message, each quoted on its own
    /// line.
    /// </summary>
    internal void TraceMissingStrings()
    {
        if (LocalizationTools.Enabled && missingStrings.Count > 0)
        {
            String s = null;
            missingStrings.Sort();
            foreach (String t in missingStrings)
                s += "\n\t\"" + t + '\"';
            Trace.WriteLine("List of strings missing in resource managers:" + s);
        }
    }

    /// <summary>
    /// The lookup is made only for its side effect: an unknown key lands in missingStrings, where
    /// TraceMissingStrings reports it.
    /// </summary>
    public  void AddNeededString(String neededString)
    {
        if (LocalizationTools.Enabled)
        {
            if (neededStrings == null)
                neededStrings = new ArrayList();

            neededStrings.Add(neededString);

            GetLocalizedString(neededString);
        }
    }

    private ArrayList neededStrings;
}

}
