/*
 * Holds data types that describe folder contents and database storage figures. FxDirInfo and
 * FxVideoDirInfo are shaped for XmlSerializer, with root elements DirData and VideoDirData, and
 * store entry names relative to a folder. GetFolders and GetFiles rebuild full paths by joining
 * those names to a parent folder given by the caller. FxDatabaseInformation carries byte counts
 * for the data file, backup, external files and free disk, gives megabyte views of three of them,
 * and compares by value across its five fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CymeNix.Framework.Database
{
	#region ... Folder int info classes ...

	[XmlRoot("DirData", Namespace = "", IsNullable=false)]
	public class FxDirInfo
	{
		#region .. Folder E&S ..

		// Size of folder and subfolders in bytes
		private long folderSize;

		// LastWriteTime of folder
		private DateTime lastWriteTime;

		// Empty indicating when no subfolders or files into folder
		private bool emptyFolder;

		// Folders contained in this folder
		private List<string> folders;

		// Files contained in this folder
		private List<string> files;

		// Use relative path ?
		private bool relativePath;

		public long FolderSize
		{
			get{ return folderSize; }
			set{ folderSize = value; }
		}
		public DateTime LastWriteTime
		{
			get{ return lastWriteTime; }
			set{ lastWriteTime = value; }
		}
		public bool EmptyFolder
		{
			get{ return emptyFolder; }
			set{ emptyFolder = value; }
		}
		public List<string> Folders
		{
			set{ folders = value; }
			get{ return folders; }
		}
		/// <summary>
		/// Builds a new list on each call, so changing the result leaves Folders untouched; a null
		/// or empty Folders gives an empty list. For parent C:\data and entry img the result holds
		/// C:\data\img, while an entry that is already rooted comes back unchanged, since
		/// Path.Combine keeps a rooted second part.
		/// </summary>
		public List<string> GetFolders(string parentFolder)
		{
			List<string> subfolders = new List<string>();
			if (folders != null && folders.Count > 0)
			{
				foreach(string folder in folders)
					subfolders.Add(Path.Combine(parentFolder, folder));
			}

			return subfolders;
		}
		public  List<string> Files
		{
			set{ files = value; }
			get{ return files; }
		}
		/// <summary>
		/// Same joining rule as GetFolders, applied to Files.
		/// </summary>
		public List<String> GetFiles(string parentFolder)
		{
			List<string> fFiles = new List<string>();
			if (files != null && files.Count > 0)
			{
				foreach(string file in files)
					fFiles.Add(Path.Combine(parentFolder, file));
			}

			return fFiles;
		}
		public bool RelativePath
		{
			get{ return relativePath; }
			set{ relativePath = value; }
		}

		#endregion
	}

	[XmlRoot("VideoDirData", Namespace = "", IsNullable=false)]
	public class FxVideoDirInfo
	{
		#region .. Folder E&S ..

		// LastWriteTime of folder
		private DateTime lastWriteTime;

		// Empty indicating when no subfolders or files into folder
		private bool emptyFolder;

		// Files contained in this folder
		private List<FxVideoFilesInfo> files;

		public DateTime LastWriteTime
		{
			get{ return lastWriteTime; }
			set{ lastWriteTime = value; }
		}
		public bool EmptyFolder
		{
			get{ return emptyFolder; }
			set{ emptyFolder = value; }
		}
	
		/// <summary>
		/// Each list item becomes a files_info element placed directly under the root, with no
		/// wrapping element.
		/// </summary>
		[XmlElement("files_info")]
		public List<FxVideoFilesInfo> Files
		{
			set{ files = value; }
			get{ return files; }
		}
		
		#endregion
	}

	/// <summary>
	/// One video file entry; its public fields serialize as elements named name, create and size.
	/// </summary>
	public class FxVideoFilesInfo
	{
		public string name;		
		
		public DateTime create;

		// Size of files in bytes
		public long size;
	}

	#endregion

	#region Class "FxDatabaseInformation"
	[Serializable]
	public class FxDatabaseInformation
	{
		#region 'Members' /---------------

		public const double MaxDatabaseSizeToAlert = 1024; // 1 Gb

		public bool MaximumDatabaseSizeReached;
		public long DataFileSize;
		public ulong FreeDisk;
		public long BackupFileSize;
		public long ExternalFilesSize;

		#endregion

		#region PROPERTIES /---------------

		public double FreeDiskInMb
		{
			get
			{
				// Dividing by a double keeps the fraction: 5242880 bytes gives 5.0 and 1572864
				// gives 1.5.
				return FreeDisk / (1024.0 * 1024.0);
			}
		}

		public double DataFileSizeInMb
		{
			get
			{
				return DataFileSize / (1024.0 * 1024.0);
			}
		}

		public double ExternalFilesSizeInMb
		{
			get
			{
				return ExternalFilesSize / (1024.0 * 1024.0);
			}
		}

		#endregion

		#region METHODS /------------------

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Compares all five public fields by value; null or an object that is not an
		/// FxDatabaseInformation gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool ret = false;

			FxDatabaseInformation dbInfo = obj as FxDatabaseInformation;

			if (dbInfo != null)
			{
				ret = dbInfo.MaximumDatabaseSizeReached == this.MaximumDatabaseSizeReached &&
					  dbInfo.FreeDisk == this.FreeDisk && dbInfo.DataFileSize == this.DataFileSize &&
					  dbInfo.BackupFileSize == this.BackupFileSize && dbInfo.ExternalFilesSize == this.ExternalFilesSize;
			}

			return ret;
		}

		#endregion
	}
	#endregion
}
