using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

namespace CymeNix.Framework.Database
{
    /// <summary>
    /// Caches each folder's listing in filedata.xml, and video file details in videofiledata.xml
    /// for folders named after FxFileType.VideoFile. Size and listing queries then skip rescanning
    /// while the folder's last write time still matches the cached one.
    /// </summary>
    public static class FxFolderInfo
    {
        static string xmlFileName = "filedata.xml";
        static string videoXmlFileName = "videofiledata.xml";
        static string thumbsFileName = "thumbs.db";

        /// <summary>
        /// Returns the cached FxDirInfo, or null when the cache file is missing, unreadable or
        /// stale, and the caller then rescans. videoDirInfo is assigned only when a video cache
        /// file exists, so callers pass it in as null.
        /// </summary>
        private static FxDirInfo ParseFolderXmlInfo(string folderName, DateTime lastWriteTime, ref FxVideoDirInfo videoDirInfo)
        {
            FxDirInfo FolderInfo = null;

            try
            {
                // obtenemos nombre completo del fichero xml de la carpeta
                string fileName = Path.Combine(folderName, xmlFileName);
                if (File.Exists(fileName) == true)
                {
                    // deserializamos el xml
                    XmlSerializer serializer = new XmlSerializer(typeof(FxDirInfo));
                    using (StreamReader sr = new StreamReader(fileName))
                    {
                        FolderInfo = (FxDirInfo)serializer.Deserialize(sr);
                    }
                    // A cache more than 3 seconds away from the folder's time is treated as stale.
                    // A folder 2 seconds newer keeps its cache; 4 seconds newer forces a rescan. A
                    // null deserialization result throws here and ends up in the catch below as
                    // null.
                    TimeSpan time = lastWriteTime - FolderInfo.LastWriteTime;
                    if (Math.Abs(time.TotalSeconds) > 3)
                    {
                        FolderInfo = null;
                    }
                    else if ((FolderInfo != null) && (FolderInfo.RelativePath == false))
                    {
                        // convertimos en relativas las rutas que estan en absolutas
                        List<string> folders = new List<string>();
                        if (FolderInfo.Folders != null)
                        {
                            foreach (string name in FolderInfo.Folders)
                            {
                                folders.Add(Path.GetFileName(name));
                            }
                        }
                        List<string> files = new List<string>();
                        if (FolderInfo.Files != null)
                        {
                            foreach (string name in FolderInfo.Files)
                            {
                                files.Add(Path.GetFileName(name));
                            }
                        }
                        FolderInfo.Folders = folders;
                        FolderInfo.Files = files;
                        FolderInfo.RelativePath = true;

                        // serializamos el xml
                        using (StreamWriter sw = new StreamWriter(fileName))
                        {
                            serializer.Serialize(sw, FolderInfo);
                        }
                    }
                }

            }
            catch
            {
            }

            try
            {
                // This matches on the path ending with a backslash and the VideoFile name, while
                // GetFolderInfo compares the directory name itself.
                if (folderName.EndsWith("\\" + FxFileType.VideoFile.ToString()))
                {
                    // obtenemos nombre completo del fichero xml de la carpeta
                    string fileName = Path.Combine(folderName, videoXmlFileName);
                    if (File.Exists(fileName) == true)
                    {
                        // deserializamos el xml
                        XmlSerializer serializer = new XmlSerializer(typeof(FxVideoDirInfo));
                        using (StreamReader sr = new StreamReader(fileName))
                        {
                            videoDirInfo = (FxVideoDirInfo)serializer.Deserialize(sr);
                        }
                        // A stale video cache clears videoDirInfo, so GetFolderInfo rebuilds it
                        // and writes it again.
                        TimeSpan time = lastWriteTime - videoDirInfo.LastWriteTime;
                        if (Math.Abs(time.TotalSeconds) > 3)
                        {
                            videoDirInfo = null;
                        }
                    }
                }

            }
            catch
            {
                // si la serialización falla no hacemos nada, nos devolvemos null
            }

            return FolderInfo;
        }

        /// <summary>
        /// Writes the folder cache so that its stored time equals the folder's last write time as
        /// seen after the write.
        /// </summary>
        private static void WriteXmlFolderInfo(string folderName, FxDirInfo dirInfo)
        {
            try
            {
                // creamos serializador de ficheros xml
                XmlSerializer serializer = new XmlSerializer(typeof(FxDirInfo));
                // obtenemos el nombre del fichero xml
                string xmlFileNamePath = Path.Combine(folderName, xmlFileName);
                // si el fichero existe lo borramos
                if (File.Exists(xmlFileNamePath))
                {
                    File.Delete(xmlFileNamePath);
                }
                // guardamos el xml de la carpeta
                using (StreamWriter sw = new StreamWriter(xmlFileNamePath))
                {
                    // actualizamos la fecha de modificación
                    dirInfo.LastWriteTime = DateTime.Now;

                    serializer.Serialize(sw, dirInfo);
                }

                // volvemos a guardar con la fecha real, pero he comprobado que en la escritura anterior es necesaria para que todo funcione bien
                DirectoryInfo directory = new DirectoryInfo(folderName);
                using (StreamWriter sw = new StreamWriter(xmlFileNamePath))
                {
                    dirInfo.LastWriteTime = directory.LastWriteTime;

                    serializer.Serialize(sw, dirInfo);
                }
            }
            catch
            {
                // si no guardamos el xml no hacemos nada, luego intentaremos volver a guardar
            }
        }

        /// <summary>
        /// Same two-pass write as WriteXmlFolderInfo, for the video cache file.
        /// </summary>
        private static void WriteXmlVideoFolderInfo(string folderName, FxVideoDirInfo videoDirInfo)
        {
            try
            {
                // creamos serializador de ficheros xml
                XmlSerializer serializer = new XmlSerializer(typeof(FxVideoDirInfo));
                // obtenemos el nombre del fichero xml
                string xmlFileNamePath = Path.Combine(folderName, videoXmlFileName);
                // si el fichero existe lo borramos
                if (File.Exists(xmlFileNamePath))
                {
                    File.Delete(xmlFileNamePath);
                }
                // guardamos el xml de la carpeta
                using (StreamWriter sw = new StreamWriter(xmlFileNamePath))
                {
                    // actualizamos la fecha de modificación
                    videoDirInfo.LastWriteTime = DateTime.Now;

                    serializer.Serialize(sw, videoDirInfo);
                }

                // volvemos a guardar con la fecha real, pero he comprobado que en la escritura anterior es necesaria para que todo funcione bien
                DirectoryInfo directory = new DirectoryInfo(folderName);
                using (StreamWriter sw = new StreamWriter(xmlFileNamePath))
                {
                    videoDirInfo.LastWriteTime = directory.LastWriteTime;

                    serializer.Serialize(sw, videoDirInfo);
                }
            }
            catch
            {
                // si no guardamos el xml no hacemos nada, luego intentaremos volver a guardar
            }

        }

        /// <summary>
        /// A folder counts as empty when it has no files, or at most 3 files that are all cache
        /// files or thumbs.db. For example, [thumbs.db, filedata.xml] is empty and [filedata.xml,
        /// a.jpg] is not; 4 or more files are never empty. EndsWith on lower-cased names also
        /// matches names that merely end in these file names.
        /// </summary>
        static bool FolderIsEmpty(FileInfo[] files)
        {
            bool emptyFolder = false;
            // comprobamos si está vacia la carpeta, en ese caso no hace falta que leamos mucho más
            if (files.Length <= 0)
            {
                emptyFolder = true;
            }
            else if (files.Length <= 3)
            {
                // puede que sólo contenga el fichero de datos xml o el thumsdb
                emptyFolder = true;
                foreach (FileInfo file in files)
                {
                    if (file.Name.ToLower().EndsWith(thumbsFileName) ||
                        file.Name.ToLower().EndsWith(xmlFileName) ||
                        file.Name.ToLower().EndsWith(videoXmlFileName))
                    { }
                    else
                    {
                        emptyFolder = false;
                        break;
                    }
                }
            }
            return emptyFolder;
        }

        /// <summary>
        /// Returns folder info from the cache or from a fresh scan that is then cached. Returns
        /// null when the directory does not exist, or when it held only bookkeeping files and no
        /// subfolders; that directory is then deleted.
        /// </summary>
        private static FxDirInfo GetFolderInfo(DirectoryInfo source, ref FxVideoDirInfo videoDirInfo)
        {
            // inicializamos, suponemos que es caso excepcional y devolvemos null
            FxDirInfo FolderInfo = null;

            // miramos si hay información de la carpeta en el fichero xml
            if (Directory.Exists(source.FullName))
            {
                FolderInfo = ParseFolderXmlInfo(source.FullName, source.LastWriteTime, ref videoDirInfo);

                // si no hay ningún fichero xml o la fecha ha cambiado tenemos que parsear la carpeta
                if (FolderInfo == null)
                {
                    FolderInfo = new FxDirInfo();

                    // carpeta, en principio indicamos que no está vacia, pero luego miramos si lo está
                    long folderSize = 0;
                    List<string> fileList = new List<string>();
                    FileInfo[] files = source.GetFiles();
                    // Emptiness uses the suffix test in FolderIsEmpty, while the size and file
                    // list below exclude only exact bookkeeping names.
                    FolderInfo.EmptyFolder = FolderIsEmpty(files);

                    if (files.Length > 0)
                    {
                        foreach (FileInfo file in files)
                        {
                            // Estos ficheros no son de cliente, por lo que no se pueden contar en el espacio utilizado
                            if ((file.Name.ToLower() != xmlFileName) &&
                                (file.Name.ToLower() != videoXmlFileName) &&
                                (file.Name.ToLower() != thumbsFileName))
                            {
                                folderSize += file.Length;
                                fileList.Add(file.Name);
                            }
                        }
                    }

                    // subcarpetas
                    List<string> folderList = new List<string>();
                    DirectoryInfo[] folders = source.GetDirectories();
                    if (folders.Length > 0)
                    {
                        foreach (DirectoryInfo folder in folders)
                        {
                            folderList.Add(folder.Name);
                        }
                    }
                    else if (FolderInfo.EmptyFolder)
                    {
                        // borramos esta carpeta, está vacia
                        try
                        {
                            // Recursive delete only removes bookkeeping files here, since the
                            // folder has no subfolders and no other files. A failed delete is
                            // ignored, and null is still returned.
                            Directory.Delete(source.FullName, true);
                        }
                        catch { }

                        FolderInfo = null;
                    }

                    if (FolderInfo != null)
                    {
                        // si llegamos a este punto es que la carpeta no está vacia
                        FolderInfo.RelativePath = true;
                        FolderInfo.Files = fileList;
                        FolderInfo.Folders = folderList;
                        FolderInfo.FolderSize = folderSize;
                        // WriteXmlFolderInfo replaces this value with the folder's time as read
                        // after the cache file is written.
                        FolderInfo.LastWriteTime = source.LastWriteTime;
                        WriteXmlFolderInfo(source.FullName, FolderInfo);
                    }
                }

                // Video details are rebuilt only for a folder that still exists with info, and
                // only when no valid video cache was read. Creation time and size are kept per
                // file so GetVideoFolderSize can filter by time.
                if ((source.Name == FxFileType.VideoFile.ToString()) && (videoDirInfo == null) && (FolderInfo != null))
                {
                    try
                    {
                        // dir info de video
                        videoDirInfo = new FxVideoDirInfo();

                        List<FxVideoFilesInfo> fileList = new List<FxVideoFilesInfo>();
                        FileInfo[] files = source.GetFiles();
                        videoDirInfo.EmptyFolder = FolderIsEmpty(files);

                        if (files.Length > 0)
                        {
                            foreach (FileInfo file in files)
                            {
                                // Estos ficheros no son de cliente, por lo que no se pueden contar en el espacio utilizado
                                if ((file.Name.ToLower() != xmlFileName) &&
                                    (file.Name.ToLower() != videoXmlFileName) &&
                                    (file.Name.ToLower() != thumbsFileName))
                                {
                                    FxVideoFilesInfo video = new FxVideoFilesInfo();
                                    video.name = file.Name;
                                    video.create = file.CreationTime;
                                    video.size = file.Length;

                                    fileList.Add(video);
                                }
                            }
                        }

                        videoDirInfo.Files = fileList;
                        videoDirInfo.LastWriteTime = source.LastWriteTime;
                        WriteXmlVideoFolderInfo(source.FullName, videoDirInfo);
                    }
                    catch
                    {
                    }
                }
            }
            return FolderInfo;
        }

        #region API Methods

/// <summary>
/// Gets size of a folder.
/// </summary>
/// <param name="folderName">Name of the folder.</param>
/// <param name="lookInAllFolders">If is true, it will parse all folders</param>
        public static long GetFolderSize(string folderName, bool lookInAllFolders)
        {
            long folderSize = 0;

            if (Directory.Exists(folderName))
            {
                GetFolderSize(new DirectoryInfo(folderName), ref folderSize, lookInAllFolders);
            }

            return folderSize;
        }

        /// <summary>
        /// Sums the sizes of video files created at or before time. Returns 0 for a missing folder
        /// or one not named after FxFileType.VideoFile, because videoDirInfo then stays null.
        /// </summary>
        public static long GetVideoFolderSize(string folder, DateTime time)
        {
            long folderSize = 0;

            // miramos si hay información de la carpeta en el fichero xml

            FxVideoDirInfo videoDirInfo = null;
            GetFolderInfo(new DirectoryInfo(folder), ref videoDirInfo);

            if (videoDirInfo != null &&
                videoDirInfo.Files != null &&
                videoDirInfo.Files.Count > 0
                )
            {
                foreach (FxVideoFilesInfo file in videoDirInfo.Files)
                {
                    if (file.create <= time)
                    {
                        folderSize += (long)file.size;
                    }
                }
            }

            return folderSize;
        }

        /// <summary>
        /// Adds this folder's cached size, then recurses through the cached subfolder names.
        /// </summary>
        static void GetFolderSize(DirectoryInfo folderInfo, ref long folderSize, bool lookInAllFolders)
        {

            FxVideoDirInfo videoDirInfo = null;
            // miramos si hay información de la carpeta en el fichero xml
            FxDirInfo FolderInfo = GetFolderInfo(folderInfo, ref videoDirInfo);

            // si tenemos info
            if (FolderInfo != null)
            {
                folderSize += FolderInfo.FolderSize;

                // miramos como quedaría la carpeta principal con este añadido
                if (lookInAllFolders == true)
                {
                    // generamos un mapa con las rutas de todos los datos que contiene la carpeta
                    List<string> folder = FolderInfo.GetFolders(folderInfo.FullName);

                    foreach (string fileFolder in folder)
                    {
                        if (Directory.Exists(fileFolder))
                        {
                            // miramos las subcarpetas
                            GetFolderSize(new DirectoryInfo(fileFolder), ref folderSize, lookInAllFolders);
                        }
                        else
                        {
                            // en cuanto hay alguno que no existe, borramos el xml de la carpeta
                            string xmlFileNamePath = Path.Combine(folderInfo.FullName, xmlFileName);
                            try
                            {
                                File.Delete(xmlFileNamePath);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns file paths from the cached listings. With keys null every file is returned;
        /// otherwise only paths containing at least one key, case-sensitively. An empty keys list
        /// returns nothing.
        /// </summary>
        public static List<string> GetFilesInFolder(string folderName, bool lookInAllFolders, List<string> keys)
        {
            List<string> files = new List<string>();

            if (Directory.Exists(folderName))
            {
                GetFilesInFolder(new DirectoryInfo(folderName), ref files, lookInAllFolders, keys);
            }
            return files;
        }

        static void GetFilesInFolder(DirectoryInfo folderInfo, ref List<string> files, bool lookInAllFolders, List<string> keys)
        {
            FxVideoDirInfo videoDirInfo = null;
            // miramos si hay información de la carpeta en el fichero xml
            FxDirInfo FolderInfo = GetFolderInfo(folderInfo, ref videoDirInfo);

            // si tenemos info
            if (FolderInfo != null)
            {
                // accedemos a los ficheros que contiene la carpeta y los añadimos
                List<string> fileList = FolderInfo.GetFiles(folderInfo.FullName);
                if (keys == null)
                {
                    files.AddRange(fileList);
                }
                else
                {
                    foreach (string s1 in fileList)
                    {
                        foreach (string s in keys)
                        {
                            if (s1.Contains(s))
                            {
                                files.Add(s1);
                                // Stopping at the first matching key keeps a path from being added
                                // once per matching key.
                                break;
                            }

                        }
                    }
                }

                // miramos como quedaría la carpeta principal con este añadido
                if (lookInAllFolders == true)
                {
                    // generamos un mapa con las rutas de todos los datos que contiene la carpeta
                    List<string> folder = FolderInfo.GetFolders(folderInfo.FullName);

                    // Unlike GetFolderSize, missing subfolders are skipped here without
                    // invalidating the cache.
                    foreach (string fileFolder in folder)
                    {
                        // y miramos las subcarpetas
                        if (Directory.Exists(fileFolder))
                        {
                            GetFilesInFolder(new DirectoryInfo(fileFolder), ref files, lookInAllFolders, keys);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each folder's direct subfolders are appended before any of their descendants.
        /// </summary>
        public static List<string> GetFoldersInFolder(string folderName, bool lookInAllFolders)
        {
            List<string> folders = new List<string>();

            if (Directory.Exists(folderName))
            {
                GetFoldersInFolder(new DirectoryInfo(folderName), ref folders, lookInAllFolders);
            }
            return folders;
        }

        static void GetFoldersInFolder(DirectoryInfo folderInfo, ref List<string> folders, bool lookInAllFolders)
        {

            FxVideoDirInfo videoDirInfo = null;
            // miramos si hay información de la carpeta en el fichero xml
            FxDirInfo FolderInfo = GetFolderInfo(folderInfo, ref videoDirInfo);

            // si tenemos info
            if (FolderInfo != null)
            {
                // accedemos a las subcarpetas que contiene la carpeta y las añadimos
                List<string> folder = FolderInfo.GetFolders(folderInfo.FullName);
                folders.AddRange(folder);

                // miramos como quedaría la carpeta principal con este añadido
                if (lookInAllFolders == true)
                {
                    foreach (string fileFolder in folder)
                    {
                        // y miramos las subcarpetas
                        if (Directory.Exists(fileFolder))
                        {
                            GetFoldersInFolder(new DirectoryInfo(fileFolder), ref folders, lookInAllFolders);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Devuelve la lista de ficheros que contiene la carpeta: 'Temp'
        /// </summary>
        public static List<string> GetFilesFromTempFolder()
        {
            List<string> files = new List<string>();

            string eventFolderName = Path.Combine(FxFramework.Framework.ApplicationDataPath, "Events");
            string tempFolder = Path.Combine(eventFolderName, "Temp");
            if (Directory.Exists(tempFolder))
            {
                // carpeta no vacia, contiene datos
                FileInfo[] f = (new DirectoryInfo(tempFolder)).GetFiles();
                foreach (FileInfo file in f)
                {
                    if ((file.Name.ToLower() != xmlFileName) &&
                        (file.Name.ToLower() != videoXmlFileName) &&
                        (file.Name.ToLower() != thumbsFileName))
                    {
                        files.Add(file.FullName);
                    }
                }
            }

            return files;
        }
        #endregion
    }

}
