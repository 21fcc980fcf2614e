/*
 * Serializable data holder describing one update package: the model it targets, the from and to
 * versions, its file name, whether it is critical and when it was created. It also keeps download
 * state alongside: the in-progress flags, progress, error and file length. No setter validates its
 * value or ties it to another, so keeping them consistent rests with callers.
 */
using System;

namespace CymeNix.Supervisor {
    [Serializable()]
    public class SpvUpdateVersion {
        int id;
        public int Id {
            get { return id; }
            set { id = value; }
        }
        
        string model;
        public string Model {
            get { return model; }
            set { model = value; }
        }

        /// <summary>
        /// Both Version fields start null until assigned.
        /// </summary>
        Version versionFrom;
        public Version VersionFrom {
            get { return versionFrom; }
            set { versionFrom = value; }
        }

        Version versionTo;
        public Version VersionTo {
            get { return versionTo; }
            set { versionTo = value; }
        }

        string fileName;
        public string FileName {
            get { return fileName; }
            set { fileName = value; }
        }

        bool isCritical;
        public bool IsCritical {
            get { return isCritical; }
            set { isCritical = value; }
        }

        DateTime creationTime;
        public DateTime CreationTime {
            get { return creationTime; }
            set { creationTime = value; }
        }

        bool isDownloadingFile;
        public bool IsDownloadingFile {
            get { return isDownloadingFile; }
            set { isDownloadingFile = value; }
        }

        bool isFileDownload;
        public bool IsFileDownload {
            get { return isFileDownload; }
            set { isFileDownload = value; }
        }

        /// <summary>
        /// No range is enforced, so any int is stored, including negatives or values above 100.
        /// </summary>
        int downloadProgress;
        public int DownloadProgress {
            get { return downloadProgress; }
            set { downloadProgress = value; }
        }

        bool downloadError;
        public bool DownloadError {
            get { return downloadError; }
            set { downloadError = value; }
        }

        /// <summary>
        /// Starts at 0 until a length is assigned.
        /// </summary>
        long fileLength = 0;
        public long FileLength {
            get { return fileLength; }
            set { fileLength = value; }
        }
    }
}
