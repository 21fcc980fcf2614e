/*
 * Lets a user edit translated strings for two chosen cultures and write them out as .resx files at
 * runtime. FxTranslateByUser is the editable object shown by the framework's viewer, and its
 * commands work on the FxStringsByUser it holds: LoadStrings fetches strings for the two cultures
 * and raises StringsLoaded, and SaveFiles reads the rows of the first table of DataSet and writes
 * one .resx.new file per source file and culture. Nothing here assigns DataSet, so it must be set
 * through its property before SaveFiles runs.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;

namespace CymeNix.Framework
{
    /// <summary>
    /// This class provides support to translate strings without using penguin tools.
    /// Strings are translated using the system array Strings. We create the two resources files,
    /// but they are not compiled by penguin or visual studio, we just use them on runtime to know the strings.
    /// If you change this strings file, you must restart penguin.
    /// </summary>
    [FxClass(Viewers = FxClassViewers.OnTheFlyEditor,
        FormWidth = 1024, FormHeight = 768, CommandDock = System.Windows.Forms.DockStyle.Right)]
    public class FxTranslateByUser:FxObject
    {
        #region Private Members
        private FxStringsByUser stringsByUser;
        #endregion

        public FxTranslateByUser()
        {
            this.stringsByUser = new FxStringsByUser();
        }

        [FxProperty(Wrapper = FxPropertyWrapperStyle.Transparent)]
        public FxStringsByUser StringsByUser
        {
            get { return stringsByUser; }
            set { stringsByUser = value; }
        }

        /// <summary>
        /// Reloads the strings for whatever Culture1 and Culture2 are currently selected; any
        /// StringsLoaded handlers run synchronously before this returns.
        /// </summary>
        [FxCommand]
        public void LoadStrings()
        {
            stringsByUser.GetStrings(stringsByUser.Culture1, stringsByUser.Culture2);
        }

        [FxCommand]
        public void SaveFiles()
        {
            // Comparing two-letter codes means es-ES and es-MX count as the same language, since
            // both would map to the same output file name.
            if (stringsByUser.Culture1.TwoLetterISOLanguageName == stringsByUser.Culture2.TwoLetterISOLanguageName)
            {
                throw new Exception("Select two different languages");
            }
            // Keyed by output path, so each file is deleted and opened once, and every row for the
            // same source file and culture goes into the same writer.
            Hashtable hshWriters = new Hashtable();
            ResXResourceWriter resXResourceWriterCulture1, resXResourceWriterCulture2;
            string path, resourceFileNameCulture1, resourceFileNameCulture2;
            try
            {
                foreach (System.Data.DataRow dataRow in stringsByUser.DataSet.Tables[0].Rows)
                {
                    // Only the lowercased base name of ResXFileName is kept; for example
                    // "Forms\Main.resx" becomes "main".
                    path = Path.GetFileNameWithoutExtension(dataRow["ResXFileName"].ToString()).ToLower();
                    string pathaux = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "strings").ToLower();

                    // Column 1 holds the text for Culture1 and column 2 the text for Culture2;
                    // rows with null, DBNull or empty text are skipped for that culture, so no
                    // resource entry is written for them.
                    if ((dataRow[1] != null) && (dataRow[1].GetType() != typeof(System.DBNull)) && (dataRow[1].ToString() != ""))
                    {
                        // English gets no culture suffix: under the strings folder, "main" gives
                        // "main.resx.new" for en and "main.fr.resx.new" for fr.
                        if (stringsByUser.Culture1.TwoLetterISOLanguageName == "en")
                        {
                            resourceFileNameCulture1 = Path.Combine(pathaux, path + ".resx.new");
                        }
                        else
                        {
                            resourceFileNameCulture1 = Path.Combine(pathaux, path + "." + stringsByUser.Culture1.TwoLetterISOLanguageName + ".resx.new");
                        }
                        if (!hshWriters.Contains(resourceFileNameCulture1))
                        {
                            if (File.Exists(resourceFileNameCulture1))
                                File.Delete(resourceFileNameCulture1);
                            hshWriters.Add(resourceFileNameCulture1, new ResXResourceWriter(resourceFileNameCulture1));
                        }
                        resXResourceWriterCulture1 = (ResXResourceWriter)hshWriters[resourceFileNameCulture1];
                        resXResourceWriterCulture1.AddResource(dataRow["Label"].ToString(), dataRow[1].ToString());
                    }

                    if ((dataRow[2] != null) && (dataRow[2].GetType() != typeof(System.DBNull)) && (dataRow[2].ToString() != ""))
                    {
                        if (stringsByUser.Culture2.TwoLetterISOLanguageName == "en")
                        {
                            resourceFileNameCulture2 = Path.Combine(pathaux, path + ".resx.new");
                        }
                        else
                        {
                            resourceFileNameCulture2 = Path.Combine(pathaux, path + "." + stringsByUser.Culture2.TwoLetterISOLanguageName + ".resx.new");
                        }
                        if (!hshWriters.Contains(resourceFileNameCulture2))
                        {
                            if (File.Exists(resourceFileNameCulture2))
                                File.Delete(resourceFileNameCulture2);
                            hshWriters.Add(resourceFileNameCulture2, new ResXResourceWriter(resourceFileNameCulture2));
                        }
                        resXResourceWriterCulture2 = (ResXResourceWriter)hshWriters[resourceFileNameCulture2];
                        // Unlike Culture1, the raw cell value is added as an object rather than
                        // its string, so a non-string column would be stored with its own type.
                        resXResourceWriterCulture2.AddResource(dataRow["Label"].ToString(), dataRow[2]);
                    }
                }
            }
            finally
            {
                // Runs even when the loop throws, so every writer opened so far is closed;
                // ResXResourceWriter writes its file on Close, so rows added before a failure
                // still end up on disk.
                foreach (DictionaryEntry writer in hshWriters)
                {
                    ResXResourceWriter resXreader = (ResXResourceWriter)writer.Value;
                    resXreader.Close();
                    resXreader.Dispose();
                }
                hshWriters.Clear();
            }
        }

        /// <summary>
        /// Closes the viewers showing this object; nothing is saved.
        /// </summary>
        [FxCommand]
        public void Close()
        {
            CloseViewers();
        }

    }


    /// <summary>
    /// This class provides support to translate strings without using penguin tools.
    /// Strings are translated using the system array Strings. We create the two resources files,
    /// but they are not compiled by penguin or visual studio, we just use them on runtime to know the strings.
    /// If you change this strings file, you must restart penguin.
    /// </summary>
    public class  FxStringsByUser
    {
        #region Private Members

        private FxStringResource stringResource;
        private EventHandler stringsLoaded;
        /// <summary>
        /// Filled only by GetStrings; null until it has run.
        /// </summary>
        ArrayList strings;
        System.Data.DataSet dataSet;
        string rootPath;
        System.Globalization.CultureInfo culture1;
        System.Globalization.CultureInfo culture2;

        #endregion

        /// <summary>
        /// Defaults to Spanish (es-ES) and British English (en-GB); RootPath starts at the
        /// application base directory.
        /// </summary>
        public FxStringsByUser()
        {
            this.stringResource = new FxStringResource();
            this.rootPath = AppDomain.CurrentDomain.BaseDirectory;
            this.culture1 = System.Globalization.CultureInfo.CreateSpecificCulture("es-ES");
            this.culture2 = System.Globalization.CultureInfo.CreateSpecificCulture("en-GB");

        }

        /// <summary>
        /// The cultures are passed in rather than read from Culture1 and Culture2, and the result
        /// from FxStringResource is cast to ArrayList, so it must be one.
        /// </summary>
        public void GetStrings(System.Globalization.CultureInfo culture1, System.Globalization.CultureInfo culture2)
        {
            strings = (ArrayList)stringResource.GetStrings(culture1, culture2);
            if (stringsLoaded != null)
                stringsLoaded(this, new EventArgs());
        }

        public event EventHandler StringsLoaded
        {
            add { stringsLoaded += value; }
            remove { stringsLoaded -= value; }
        }

        public ArrayList Strings
        {
            get { return strings; }
        }

        public System.Data.DataSet DataSet
        {
            get { return dataSet; }
            set { dataSet = value; }
        }

        public string RootPath
        {
            get { return rootPath; }
            set { rootPath = value; }
        }

        public System.Globalization.CultureInfo Culture1
        {
            get { return culture1; }
            set { culture1 = value; }
        }

        public System.Globalization.CultureInfo Culture2
        {
            get { return culture2; }
            set { culture2 = value; }
        }
    }
    
}
