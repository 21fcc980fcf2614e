/*
 * Maps a stored file, given its FxFileType, property name, object key, extension and optional
 * date, to a path under ApplicationDataPath, and loads or saves images there. VideoFile,
 * PhotoFile, VAVFile and ReportFile share the Events root and sit in Events\yyyy_MM_dd\type
 * folders; every other type has one fixed folder. Static helpers build the same paths without
 * creating folders, list one value per root folder, total the sizes of those roots, and copy or
 * count everything under them. Copying shares the static cancelCopy flag and the FilesCopied
 * counter, whose changes raise FilesCopiedChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;


using CymeNix.Framework.Reflection;
using CymeNix.Framework.Database;
using CymeNix.Framework.Objects;
using CymeNix.Framework.Events;

namespace CymeNix.Framework
{
    [Serializable()]
    public class FxFile
    {
        /// <summary>
        /// These are folder names relative to ApplicationDataPath. GetPathName and
        /// GetMainFolderName map each FxFileType to one of them, and storageFolder is the common
        /// root of the four dated types.
        /// </summary>
        public const string storageFolder = "Events";
        public const string refImagesFolder = "RefImages";
        public const string recRefImagesFolder = "RecImages";
        public const string unitTracesFolder = "UnitTraces";
        public const string patrolReportsFolder = "Reports";
        public const string unitConfFolder = "Configurations";
        public const string tempFolder = "Temp";

        #region Class constructors & destructors

        private int objectKey = -1;
        /// <summary>
        /// This date picks the yyyy_MM_dd folder for dated types. The public constructor sets
        /// DateTime.MinValue, so dated files built through it land in the folder for that minimum
        /// date.
        /// </summary>
        DateTime objDate;
        FxFileType fileType;
        /// <summary>
        /// Built once as propertyName_key.extension; for example, "Photo", 42 and "jpg" give
        /// Photo_42.jpg. The format repeats GetFileName, and the two must stay equal for FileName
        /// and GetFullFileName to agree.
        /// </summary>
        string fileName;

        internal FxFile(FxFileType fileType, DateTime objectDate, string propertyName, int objectKey, string extension)
        {
            this.objDate = objectDate;
            this.fileType = fileType;
            this.objectKey = objectKey;
            this.fileName = propertyName + "_" + objectKey.ToString() + "." + extension;
        }
        public FxFile(FxFileType fileType, string propertyName, int objectKey, string extension)
        {
            this.objDate = DateTime.MinValue;
            this.fileType = fileType;
            this.objectKey = objectKey;
            this.fileName = propertyName + "_" + objectKey.ToString() + "." + extension;
        }
        #endregion Class constructors & destructors

        #region Properties

        public int ObjectKey
        {
            get { return this.objectKey; }
        }
        
        public string FileName
        {
            // Rebuilds the full path on every read and creates any missing folder along it, so
            // even reading the name touches the disk. The result equals GetFullFileName for the
            // same inputs.
            get
            {
                string pathFile = "";
                if (HaveDateTimeFolder(fileType))
                {
                    pathFile = Path.Combine(FxFramework.Framework.ApplicationDataPath,
                                                storageFolder);
                    if (!Directory.Exists(pathFile)) Directory.CreateDirectory(pathFile);

                    // For a dated type the path becomes ApplicationDataPath\Events\date\type
                    // name\file, where the type name is the enum member's name, such as PhotoFile.
                    pathFile = Path.Combine(pathFile, GetDateFolderName(objDate));
                    if (!Directory.Exists(pathFile)) Directory.CreateDirectory(pathFile);

                    pathFile = Path.Combine(pathFile, this.fileType.ToString());
                    if (!Directory.Exists(pathFile)) Directory.CreateDirectory(pathFile);
                }
                else
                {
                    pathFile = GetPathName(this.fileType);
                    if (!Directory.Exists(pathFile)) Directory.CreateDirectory(pathFile);
                }

                return Path.Combine(pathFile, this.fileName);                
            }
        }
        #endregion Properties

        #region Operations

        public Image LoadImage()
        {
            // Returns null when the file does not exist, or when it could not be read even after
            // the retry.
            Image img = null;
            // Starts as true, so a failure inside FileName or File.Exists also leads to the retry
            // path.
            bool exists = true;

            try
            {
                exists = File.Exists(this.FileName);
                if (exists)
                {
                    // The image is copied into a new Bitmap and the file-backed one is disposed,
                    // because a Bitmap built from a path keeps the file open. The copy releases
                    // the file, so SaveImageInDisk can overwrite it later.
                    using (Image tempImg = new Bitmap(this.FileName))
                    {
                        img = new Bitmap(tempImg);
                    }
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine("Error loading image " + this.fileName + ": " + exc.Message);
                // A failure on an existing file is retried once; a missing file simply yields
                // null.
                if(exists)
                {
                    DateTime timeStamp = DateTime.Now;
                    TimeSpan time = DateTime.Now - timeStamp;

                    // Keeps calling FxFramework.SleepCurrentThread until at least 3 seconds have
                    // passed since the failure, which blocks the calling thread for that time.
                    while (time.TotalSeconds < 3)
                    {
                        FxFramework.SleepCurrentThread();
                        time = DateTime.Now - timeStamp;
                    }

                    try
                    {
                        using (Image imgTemp2 = new Bitmap(this.FileName))
                        {
                            img = new Bitmap(imgTemp2);
                        }
                    }
                    catch (Exception e)
                    {

                        // Picks the message for a client running on a computer other than the
                        // server's. Standalone mode, server mode and a client on the server
                        // machine get the other message; both boxes show the exception with an OK
                        // button.
                        if (FxFramework.Client.ExecutionMode == FxExecutionModes.Client
                            && FxFramework.Client.ComputerName != FxFramework.Client.ComputerServerName)
                        {
                            FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorLoadingImagesFromClient",
                                    e, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK,
                                    DialogResult.None);
                        }
                        else
                        {
                            FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorLoadingImages",
                                    e, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK,
                                    DialogResult.None);
                        }
                    }
                }
            }

            return img;
        }
        
        /// <summary>
        /// Returns null when the image was saved, or when img is null and nothing is written.
        /// Otherwise it returns the exception after tracing it and showing the same messages
        /// LoadImage uses.
        /// </summary>
        public Exception SaveImageInDisk(Image img)
        {
            Exception exc = null;
            try
            {
                if (img != null)
                {
                    img.Save(this.FileName);
                }
            }
            catch (Exception x)
            {
                exc = x;
                System.Diagnostics.Trace.WriteLine("Error saving image " + this.fileName + ": " + x.Message);
                if (FxFramework.Client.ExecutionMode == FxExecutionModes.Client
                            && FxFramework.Client.ComputerName != FxFramework.Client.ComputerServerName)
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorLoadingImagesFromClient",
                            x, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK,
                            DialogResult.None);
                }
                else
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorLoadingImages",
                            x, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK,
                            DialogResult.None);
                }
            }

            return exc;
        }
        #endregion Operations

        #region Static Operations
        /// <summary>
        /// Cache keyed by the requested type. Entries are added once and never removed, and an
        /// empty array is cached too, so classes without file properties are not looked up again.
        /// </summary>
        static Dictionary<Type, FxClassPropertyInfo[]> classFxFileProperties = new Dictionary<Type, FxClassPropertyInfo[]>();
        public static FxClassPropertyInfo[] GetClassFxFileProperties(Type baseType)
        {
            FxClassPropertyInfo[] properties;
            // On a miss, gathers the class's own FxFile properties, then those of each descendant
            // in the order DescendantClasses gives. For example, a base with one property and two
            // descendants with two each yields five entries.
            if (!classFxFileProperties.TryGetValue(baseType, out properties))
            {
                FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo(baseType);
                List<FxClassPropertyInfo> properList = new List<FxClassPropertyInfo>();
                if (classInfo.FxFileProperties.Length > 0)
                {
                    properList.AddRange(classInfo.FxFileProperties);
                }
                foreach (FxClassInfo classInfoDesc in classInfo.DescendantClasses)
                {
                    if (classInfoDesc.FxFileProperties.Length > 0)
                    {
                        properList.AddRange(classInfoDesc.FxFileProperties);
                    }
                }
                properties = properList.ToArray();
                classFxFileProperties.Add(baseType, properties);
            }
            return properties;
        }        
        
        /// <summary>
        /// Obtener los nombres de las carpetas donde se encuentran los Files
        /// </summary>
        public static List<FxFileType> GetDifferentFolderValues()
        {
            // All dated types share the Events root, so only the first dated type in enum order is
            // kept. With the current order the result is VideoFile, RefImage, RecRefImage,
            // UnitTraces, PatrolReports and UnitConf: six entries, each giving a different root
            // through GetPathName(type).
            List<FxFileType> values = new List<FxFileType>();
            bool folderWithDateTimeExists = false;
            bool haveDate;
            foreach (FxFileType fileType in Enum.GetValues(typeof(FxFileType)))
            {
                haveDate = HaveDateTimeFolder(fileType);
                if (!haveDate || (haveDate && !folderWithDateTimeExists)) values.Add(fileType);
                if (haveDate) folderWithDateTimeExists = true;
            }

            return values;
        }
        internal static string GetFullFileName(FxFileType fileType, DateTime objectDate, string propertyName,
            int objectKey, string extension)
        {
            return Path.Combine(GetPathName(fileType, objectDate), GetFileName(propertyName, objectKey, extension));
        }
        /// <summary>
        /// Without a date, a dated type returns only the Events root. The size, copy and count
        /// helpers rely on this to cover every date folder at once.
        /// </summary>
        public static string GetPathName(FxFileType fileType)
        {
            return GetPathName(fileType, DateTime.MinValue, false);
        }

        public static string GetPathName(FxFileType fileType, DateTime objectDate)
        {
            return GetPathName(fileType, objectDate, true);
        }
        /// <summary>
        /// A type with no case here gets an empty string. Any type added to FxFileType needs a case
        /// here and in GetMainFolderName, and also an entry in HaveDateTimeFolder if it has no date
        /// folders.
        /// </summary>
        private static string GetPathName(FxFileType fileType, DateTime objectDate, bool giveDate)
        {
            string folder = "";
            switch (fileType)
            {
                case FxFileType.RefImage:
                    folder = Path.Combine(FxFramework.Framework.ApplicationDataPath,
                                            refImagesFolder);
                    break;
                case FxFileType.RecRefImage:
                    folder = Path.Combine(FxFramework.Framework.ApplicationDataPath,
                                            recRefImagesFolder);
                    break;
                case FxFileType.UnitConf:
                    folder = Path.Combine(FxFramework.Framework.ApplicationDataPath,
                                            unitConfFolder);
                    break;
                case FxFileType.UnitTraces:
                    folder = Path.Combine(FxFramework.Framework.ApplicationDataPath,
                                            unitTracesFolder);
                    break;
                case FxFileType.PatrolReports:
                    folder = Path.Combine(FxFramework.Framework.ApplicationDataPath,
                                            patrolReportsFolder);
                    break;
                case FxFileType.VideoFile:
                case FxFileType.PhotoFile:
                case FxFileType.VAVFile:
                case FxFileType.ReportFile:
                    folder = Path.Combine(FxFramework.Framework.ApplicationDataPath,
                                           storageFolder);
                    if (giveDate)
                    {
                        folder = Path.Combine(folder, GetDateFolderName(objectDate));
                        folder = Path.Combine(folder, fileType.ToString());
                    }
                    break;
            }

            return folder;
        }
        internal static string GetFileName(string propertyName, int objectKey, string extension)
        {
            return propertyName + "_" + objectKey.ToString() + "." + extension;
        }

        internal static string GetDateFolderName(DateTime objectDate)
        {
            // The pattern has no culture separators, so a date gives digits joined by underscores
            // in year, month, day order. Folder names therefore sort in date order.
            return string.Format("{0:yyyy_MM_dd}", objectDate);
        }
        public static DateTime FolderNameToDateTime(string folderName)
        {
            return FxStringOperation.ConvertStringdateFormatToDatetime(folderName, "yyyy_MM_dd", true);
        }

        public static long GetFoldersSize()
        {
            long totalSize = 0;
            foreach (FxFileType fileType in FxFile.GetDifferentFolderValues())
            {
                totalSize = totalSize + FxFolderInfo.GetFolderSize(GetPathName(fileType), true);
            }
            return totalSize;
        }
        /// <summary>
        /// Gives each type's root as a bare folder name, matching the last part of GetPathName's
        /// undated result, so a copy mirrors the source layout under the target directory.
        /// </summary>
        private static string GetMainFolderName(FxFileType fileType)
        {
            string folder = "";
            switch (fileType)
            {
                case FxFileType.RefImage:
                    folder = refImagesFolder;
                    break;
                case FxFileType.RecRefImage:
                    folder = recRefImagesFolder;
                    break;
                case FxFileType.UnitTraces:
                    folder = unitTracesFolder;
                    break;
                case FxFileType.UnitConf:
                    folder = unitConfFolder;
                    break;
                case FxFileType.PatrolReports:
                    folder = patrolReportsFolder;
                    break;
                case FxFileType.VideoFile:
                case FxFileType.PhotoFile:
                case FxFileType.VAVFile:
                case FxFileType.ReportFile:
                    folder = storageFolder;
                    break;
            }

            return folder;
        }

        /// <summary>
        /// Running count shared by every copy. The setter raises FilesCopiedChanged, with a null
        /// sender, only when the value actually changes.
        /// </summary>
        static long filesCopied = 0;
        public static long FilesCopied
        {
            get { return FxFile.filesCopied; }
            set
            {
                if (FxFile.filesCopied != value)
                {
                    FxFile.filesCopied = value;
                    if (FxFile.FilesCopiedChanged != null) FxFile.FilesCopiedChanged(null, EventArgs.Empty);
                }
            }
        }
        public static event EventHandler FilesCopiedChanged;
        public static void CopyAllStorageFolders(string targetDir)
        {
            // Resetting to 0 raises FilesCopiedChanged if an earlier copy left a nonzero count.
            // cancelCopy is not reset here, so after a cancel the caller must set CancelCopy to
            // false before copying again, or the copy breaks off almost at once.
            FxFile.FilesCopied = 0;
            List<FxFileType> values = FxFile.GetDifferentFolderValues();
            foreach (FxFileType fileType in values)
            {
                DirectoryInfo source = new DirectoryInfo(GetPathName(fileType));
                // Each root goes to a subfolder of targetDir with the same name; for example, the
                // whole Events tree ends up in targetDir\Events.
                string subFolder = Path.Combine(targetDir, GetMainFolderName(fileType));
                if (!Directory.Exists(subFolder)) Directory.CreateDirectory(subFolder);
                DirectoryInfo target = new DirectoryInfo(subFolder);
                CopyAll(source, target);
                // The cancel flag is checked after each root, each file and each subfolder, so a
                // cancel takes effect once the file in progress is done.
                if (FxFile.cancelCopy) break;
            }
        }
        public static void CancelCopyAllStorageFolders()
        {
            FxFile.cancelCopy = true;
        }
        /// <summary>
        /// Static flag shared by every copy and set from outside through CancelCopy or
        /// CancelCopyAllStorageFolders; it stays set until written again.
        /// </summary>
        static bool cancelCopy = false;
        public static bool CancelCopy
        {
            set { FxFile.cancelCopy = value; }
        }
        ///Copies from the source directory to the destination directory, also its files 
        static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // Copies this level's files, overwriting any with the same name, then recurses into
            // each subfolder after creating it under target. Any exception is traced and rethrown
            // at every level, so one failure ends the whole copy and reaches the caller of
            // CopyAllStorageFolders, traced once per level on the way up.
            try
            {
                if (!Directory.Exists(target.FullName)) Directory.CreateDirectory(target.FullName);

                // Copy each file into the new directory.
                List<string> files = FxFolderInfo.GetFilesInFolder(source.FullName, false, null);
                if (files != null && files.Count > 0)
                {
                    foreach (string fileName in files)
                    {
                        if (File.Exists(fileName))
                            File.Copy(fileName, Path.Combine(target.ToString(), Path.GetFileName(fileName)), true);
                        if (FxFile.cancelCopy) break;
                    }
                    // Adds this folder's whole listed count after its loop. The counter therefore
                    // moves one folder at a time and includes files that were skipped, or left
                    // behind when a cancel broke the loop.
                    FxFile.FilesCopied = FxFile.FilesCopied + files.Count;
                }

                // Copy each subdirectory using recursion.
                List<string> subfolders = FxFolderInfo.GetFoldersInFolder(source.FullName, false);
                if (subfolders != null && subfolders.Count > 0)
                {
                    foreach (string subfolder in subfolders)
                    {
                        // Copying subfolders
                        DirectoryInfo nextSource = new DirectoryInfo(subfolder);
                        DirectoryInfo nextTarget = target.CreateSubdirectory(Path.GetFileName(subfolder));
                        CopyAll(nextSource, nextTarget);
                        if (FxFile.cancelCopy) break;
                    }
                }
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine("Error copying folder: " + x.Message);
                throw;
            }
        }
        public static long GetFileCountInFolder(string targetDir)
        {
            // Although it only counts, this creates each target root and, through GetFileCount,
            // the same subfolder tree under targetDir. It does not check cancelCopy.
            long totalFiles = 0;
            List<FxFileType> values = FxFile.GetDifferentFolderValues();
            foreach (FxFileType fileType in values)
            {
                DirectoryInfo source = new DirectoryInfo(GetPathName(fileType));
                string subFolder = Path.Combine(targetDir, GetMainFolderName(fileType));
                if (!Directory.Exists(subFolder)) Directory.CreateDirectory(subFolder);
                DirectoryInfo target = new DirectoryInfo(subFolder);
                GetFileCount(source, target, ref totalFiles);
            }
            return totalFiles;
        }
        static void GetFileCount(DirectoryInfo source, DirectoryInfo target, ref long totalFiles)
        {
            try
            {
                List<string> files = FxFolderInfo.GetFilesInFolder(source.FullName, false, null);
                if (files != null && files.Count > 0)
                {
                    totalFiles = totalFiles + files.Count;
                }

                List<string> subfolders = FxFolderInfo.GetFoldersInFolder(source.FullName, false);
                if (subfolders != null && subfolders.Count > 0)
                {
                    foreach (string subfolder in subfolders)
                    {
                        DirectoryInfo nextSource = new DirectoryInfo(subfolder);
                        DirectoryInfo nextTarget = target.CreateSubdirectory(Path.GetFileName(subfolder));
                        GetFileCount(nextSource, nextTarget, ref totalFiles);
                    }
                }
            }
            catch (Exception x)
            {
                System.Diagnostics.Trace.WriteLine("Error getting ALL files count in folder: " + x.Message);
                throw;
            }
        }
        public static bool HaveDateTimeFolder(FxFileType fileType)
        {
            return (fileType != FxFileType.RefImage &&
                            fileType != FxFileType.RecRefImage &&
                            fileType != FxFileType.UnitTraces &&
                            fileType != FxFileType.PatrolReports &&
                            fileType != FxFileType.UnitConf);
        }
        public static string GetFolderName(string nom)
        {
            // Removes the extension and keeps everything else; for example, "dir\Photo_42.jpg"
            // becomes "dir\Photo_42". A name without an extension is returned unchanged, and null
            // throws because Path.GetExtension returns null.
            int tamEx = Path.GetExtension(nom).Length; 
            return nom.Remove(nom.Length - tamEx, tamEx);
        }

        #endregion Static Operations
    }
}
