/*
 * Manages one OLE DB database for the framework: it resolves the data file and, for Jet, creates
 * it if needed, hands out pooled connections, runs traced queries, and does compacting, repair,
 * backup copies and size reporting. Every OleDbConnection it opens takes a reader lock on
 * databaseLock, and that lock is released only when the connection is disposed. Maintenance work
 * disposes the pooled connections and then takes the writer lock, so it waits until every open
 * connection is gone. Compact, Repair, the copy methods and connection string changes run between
 * EnterMaintenanceMode and LeaveMaintenanceMode, which also report the database state to the
 * server and the sessions. Repair runs compacting, deletion of incomplete objects and deletion of
 * unreferenced files in turn, reporting progress through RepairPercent and stopping early when
 * cancelRepair is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Data.OleDb;
using System.Xml.Serialization;
using System.IO;
using System.Management;
using System.Threading;
using CymeNix.Framework.Install;
using CymeNix.Framework.Objects;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.Database
{
	#region Class "FxDatabase"
	/// <summary>
	/// Disposing an instance closes its pooled connections; the finalizer passes false and so
	/// releases nothing.
	/// </summary>
	internal class FxDatabase : IDisposable
	{
		#region 'Members' /---------------

		/// <summary>
		/// Error code of OleDbException that determinate that property not exists
		/// </summary>
		private const int propertyNoExists = unchecked((int)0x80040E10);
		/// <summary>
		/// Together with propertyNoExists, this error code makes CheckException replace the
		/// OleDbException with a message asking to reinstall and upgrade the database.
		/// </summary>
		private const int tableNoExists = unchecked((int)0x80040E37);

		/// <summary>
		/// This list contains the connections used and that can be used by FxFramework object
		/// </summary>
		private List<FxDbConnection> dbConnections = new List<FxDbConnection>();

		/// <summary>
		/// Connection string of database
		/// </summary>
		private string databasePath = String.Empty;

		/// <summary>
		/// Use to lock database when doing a maintenance
		/// </summary>
		private ReaderWriterLock databaseLock = new ReaderWriterLock();
	
		/// <summary>
		/// Has been object disposed ?
		/// </summary>
		private bool isDisposed;

		/// <summary>
		/// Count of connections opened by GetOleDbConnection and not yet disposed; it is changed
		/// only through Interlocked.
		/// </summary>
		private int openConnections;
		private EventHandler connectionDisposed;

		/// <summary>
		/// Is this a jet database?
		/// </summary>
		private bool isJet;

		/// <summary>
		/// Path of database file in system
		/// </summary>
		private string dataFile;

		/// <summary>
		/// Connection string of database
		/// </summary>
		private string connectionString;

		/// <summary>
		/// Cancel repair
		/// </summary>
		private bool cancelRepair;

		/// <summary>
		/// Percent repaired
		/// </summary>
		private int repairPercent;

		/// <summary>
		/// Copy progress: file count
		/// </summary>
		private long fileCount;

		/// <summary>
		/// Size of event files, to prevent server move folder manual
		/// </summary>
		private long saveExternalFilesSize;

		/// <summary>
		/// To prevent call RefreshInformation more times
		/// </summary>
		private bool isCheckingSize;

		#endregion

		#region Constructor

		internal FxDatabase(string connectionString, FxDatabaseOpenMode openMode)
		{
			// Built once here so that the same delegate instance is added in GetOleDbConnection
			// and removed with -= in ConnectionDisposed.
			this.connectionDisposed = new EventHandler(this.ConnectionDisposed);

			// BootMode only resolves the path, without opening or creating the file; any other
			// mode opens a Jet database and creates it if the open fails.
			SetConnectionString(connectionString, openMode);
		}

		#endregion

		#region METHODS /------------------

		#region new IDisposable

		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// With disposing true, every pooled connection is disposed on each call, but finalization
		/// is suppressed and isDisposed is set only once; with false, as from the finalizer,
		/// nothing is done.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DisposeConnections();

				if (!this.isDisposed)
				{
					GC.SuppressFinalize(this);
					isDisposed = true;
				}
			}
		}

		~FxDatabase()
		{
			this.Dispose(false);
		}

		#endregion

		#region OleDbConnection and DataBaseLock functions

		/// <summary>
		/// Return an FxDbConnection. When use this conndection, mark
		/// Busy as true
		/// </summary>
		/// <returns></returns>
		internal FxDbConnection GetConnection()
		{
			FxDbConnection dbConnection = null;

			// The search, the creation and setting Busy all happen under one lock on the list, so
			// two callers can't take the same idle connection.
			lock (this.dbConnections)
			{
				foreach (FxDbConnection cnn in this.dbConnections)
				{
					if (!cnn.Busy)
					{
						dbConnection = cnn;
						break;
					}
				}

				if (dbConnection == null)
				{
					// No idle connection was found, so a new one is opened; opening takes a reader
					// lock and therefore waits while maintenance holds the writer lock.
					dbConnection = new FxDbConnection(this.GetOleDbConnection());

					// When the wrapper is disposed, the handler only clears Busy, so the entry
					// stays in the list and a later call hands it out again.
					dbConnection.Disposed += new EventHandler(this.dbConnection_Disposed);
					this.dbConnections.Add(dbConnection);
				}

				dbConnection.Busy = true;
			}

			return dbConnection;
		}

		private OleDbConnection GetOleDbConnection()
		{
			// The reader lock is held for the connection's lifetime and released in
			// ConnectionDisposed, or below if opening fails; the -1 timeout waits without limit.
			this.databaseLock.AcquireReaderLock(-1);

			OleDbConnection newConnection = new OleDbConnection(this.connectionString);

			try
			{
				newConnection.Open();
				// Counting and hooking happen only after a successful Open, so a failed connection
				// is neither counted nor handled by ConnectionDisposed.
				Interlocked.Increment(ref this.openConnections);
				newConnection.Disposed += this.connectionDisposed;
			} 
			catch (Exception e)
			{
				Trace.WriteLine("Fail opening database: " + e.Message);

				if (e.InnerException != null)
				{
					Trace.WriteLine("Fail opening database, internal message: " + e.InnerException.Message);
				}

				Trace.WriteLine("Use jetcomp.exe or Rescue Database programs to repair database");

				// The connection is disposed before the handler is attached, so the reader lock
				// has to be released here by hand.
				newConnection.Dispose();

				this.databaseLock.ReleaseReaderLock();

				throw e;
			}

			return newConnection;
		}

		internal int OpenConnections
		{
			get
			{
				return this.openConnections;
			}
		}

		/// <summary>
		/// Undoes what GetOleDbConnection did for an opened connection: it detaches the handler,
		/// lowers the count and releases the reader lock, which lets a waiting EnterMaintenanceMode
		/// go on once no reader is left.
		/// </summary>
		private void ConnectionDisposed(object sender, EventArgs e)
		{
			OleDbConnection cnn = (OleDbConnection) sender;
			cnn.Disposed -= this.connectionDisposed;

			Interlocked.Decrement(ref this.openConnections);

			this.databaseLock.ReleaseReaderLock();
		}

		private void dbConnection_Disposed(object sender, EventArgs e)
		{
			FxDbConnection cnn = (FxDbConnection) sender;
			
			cnn.Busy = false;
		}

		/// <summary>
		/// Dispose all open connections
		/// </summary>
		private void DisposeConnections()
		{
			// Disposing each underlying connection runs ConnectionDisposed and releases its reader
			// lock; clearing the list then makes GetConnection start with new connections.
			foreach (FxDbConnection cnn in this.dbConnections)
			{
				cnn.Connection.Dispose();
			}

			this.dbConnections.Clear();
		}

		#endregion

		#region Execute queries from ado.net

		/// <summary>
		/// Return a string with the sql query and parameters values
		/// </summary>
		/// <param name="command">Command to create text</param>
		/// <returns>Text</returns>
		private static string GetCommandTraceText(OleDbCommand command)
		{
			// Parameter values are added in order, comma separated, inside parentheses: the text
			// "SELECT * FROM T WHERE A = ? AND B = ?" with values 5 and "x" gives "SQL: SELECT *
			// FROM T WHERE A = ? AND B = ? (5, x)".
			string text = "SQL: " + command.CommandText;

			if (command.Parameters.Count > 0)
			{
				text += " (";

				bool first = true;

				foreach(OleDbParameter parameter in command.Parameters)
				{
					if (first)
					{
						first = false;
					}
					else
					{
						text += ", ";
					}

					text += parameter.Value.ToString();
				}

				text += ")";
			}

			return text;
		}

		/// <summary>
		/// Cheking if the exception is that the table doesn't have the property. If is that,
		/// throw a FXException
		/// </summary>
		/// <param name="ex"></param>
		private static void CheckException(OleDbException ex)
		{
			// Only these two codes are converted; for any other code the method returns normally
			// and the caller decides what to do.
			if (ex.ErrorCode == propertyNoExists || ex.ErrorCode == tableNoExists)
			{
				throw new Exception("¡LA BASE DE DATOS NO ESTÁ UPGRADEADA!, REINSTALE EL SUPERVISOR PARA UPGRADEARLA" +
					Environment.NewLine + "DATABASE IS NOT UPGRADED!, REINSTALL SUPERVISOR TO UPGRADE IT", ex);
			}
		}

		/// <summary>
		/// <para>Executes the query for count the records asociated with the object that made the call and
		/// return the number of records as an integer.</para>
		/// </summary>
		internal static int ExecuteNonQuery(OleDbCommand command)
		{
			try
			{
				int ret = command.ExecuteNonQuery();

				// The line is written only when TraceQueryExecution is at Info level or higher,
				// but the text is built either way because it is passed as an argument.
				Trace.WriteLineIf(FxFramework.Traces.TraceQueryExecution.TraceInfo, GetCommandTraceText(command) + " - RowsAffected: " + 
					ret.ToString());

				return ret;
			}
			catch (OleDbException exception)
			{
				CheckException(exception);
			}

			return 0;
		}
		
		/// <summary>
		/// Return an object with the result of first row and first column of the query
		/// </summary>
		internal static object ExecuteScalar(OleDbCommand command)
		{
			try
			{
				object ret = command.ExecuteScalar();

				Trace.WriteLineIf(FxFramework.Traces.TraceQueryExecution.TraceInfo, GetCommandTraceText(command) + " - Result: " + 
					(ret == null ? "(null)" : ret.ToString()));
				
				return ret;
			}
			catch (OleDbException exception)
			{
				// Schema errors become the upgrade exception; any other OleDbException is rethrown
				// unchanged.
				CheckException(exception);
				throw;
			}

			return null;
		}

		/// <summary>
		/// Return a reader with the result of the query
		/// </summary>
		internal static OleDbDataReader ExecuteReader(OleDbCommand command)
		{
			try
			{
				// The reader is returned open and the caller owns it; its connection stays in use
				// until the reader is closed.
				OleDbDataReader ret = command.ExecuteReader();

				Trace.WriteLineIf(FxFramework.Traces.TraceQueryExecution.TraceInfo, GetCommandTraceText(command) + " - Reader");

				return ret;
			}
			catch (OleDbException exception)
			{
				CheckException(exception);
				throw;
			}

			return null;
		}

		#endregion

		#region New functions

		#region Properties

		/// <summary>
		/// Is this a jet database?
		/// </summary>
		public bool IsJet
		{
			get
			{
				return this.isJet;
			}
		}

		/// <summary>
		/// Path of database file in system
		/// </summary>
		internal string DataFile
		{
			get
			{
				return this.dataFile;
			}
		}

		/// <summary>
		/// Path of backup file in system
		/// </summary>
		private string BackupFile
		{
			get
			{
				string backupFile = null;

				if (this.dataFile != null && this.dataFile.Length > 0)
				{
					// The path comes from the data file with its extension swapped, so
					// "db\App.mdb" becomes "db\App.old"; it is null when no data file is known, as
					// for providers other than Jet.
					backupFile = System.IO.Path.ChangeExtension(this.dataFile, ".old");
				}

				return backupFile;
			}
		}

		/// <summary>
		/// Path of temporal file
		/// </summary>
		private string TempFile
		{
			get
			{
				string tempFile = null;

				if (this.dataFile != null && this.dataFile.Length > 0)
				{
					// The .tmp file beside the data file is used only as the middle step of the
					// file swap in CompactInt.
					tempFile = System.IO.Path.ChangeExtension(this.dataFile, ".tmp");
				}

				return tempFile;
			}
		}

		/// <summary>
		/// Connection string of database
		/// </summary>
		internal string ConnectionString
		{
			get
			{
				return this.connectionString;
			}

			set
			{
				// Setting this runs the full change in ChangeMode, so a new string enters
				// maintenance mode and opens, or creates, the database.
				this.SetConnectionString(value, FxDatabaseOpenMode.ChangeMode);
			}
		}

		public string DatabasePath
		{
			get
			{
				return this.databasePath;
			}
			set
			{
				this.databasePath = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Change connecion string
		/// </summary>
		/// <param name="newConnectionString">New connection string</param>
		internal void SetConnectionString(string newConnectionString, FxDatabaseOpenMode openMode)
		{
			// A null or empty string falls back to a Jet file named after the application; its
			// relative path is resolved below.
			if (newConnectionString == null || newConnectionString.Length <= 0)
			{
				newConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + FxFramework.Framework.ApplicationName + ".mdb";
			}

			// An unchanged string does nothing, which skips maintenance mode and the reopen.
			if (this.connectionString != newConnectionString)
			{
				// Maintenance mode first disposes the pooled connections and takes the writer
				// lock, so no connection uses the old string while it changes.
				this.EnterMaintenanceMode();

				try
				{
					// Use a a connection with new connection string to operate
					using (OleDbConnection cnn = new OleDbConnection(newConnectionString))
					{
						// Only Jet connections get path resolution and file creation; for other
						// providers only the string is stored, and dataFile stays null.
						bool isJet = cnn.Provider.StartsWith("Microsoft.Jet.OLEDB");

						if (isJet)
						{
							string dataSource = cnn.DataSource;
							string pathDbDir = Path.GetDirectoryName(dataSource);

							// A bare file name has no directory: Data Source "App.mdb" gives an
							// empty directory, so the file is placed under the server's
							// ApplicationDataPath and the rewritten string is used from here on.
							if (isJet && pathDbDir.Length <= 0)
							{
								pathDbDir = FxFramework.Server.ApplicationDataPath;
								dataSource = Path.Combine(pathDbDir, dataSource);

								// We will change /xx/xx/xx.mdb to /new_path/xx/xx/xx.mdb
								newConnectionString = newConnectionString.Replace(cnn.DataSource, dataSource);
								cnn.ConnectionString = newConnectionString;
							}

							// BootMode skips opening, so at this point a missing directory or a
							// broken file is not handled.
							bool openConnection = openMode != FxDatabaseOpenMode.BootMode;
							bool newDataFile = false;

							if (openConnection)
							{
								try
								{
									cnn.Open();
									newDataFile = false;
								}
								catch (OleDbException e)
								{
									if (!isJet)
									{
										throw e;
									}

									// If opening failed, a missing directory is created. If the
									// directory exists and the file is there, the file is moved to
									// .bak, replacing any older .bak, so a fresh catalog can be
									// created at the same path.
									if (!Directory.Exists(pathDbDir))
									{
										Trace.WriteLine("Creating database directory: \"" + pathDbDir + "\"");
										Directory.CreateDirectory(pathDbDir);
									}
									else if (File.Exists(dataSource))
									{
										string backupSource = Path.ChangeExtension(dataSource, ".bak");

										if (File.Exists(backupSource))
										{
											File.Delete(backupSource);
										}

										File.Move(dataSource, backupSource);
									}

									// Users get change rights on the data folder and the file,
									// CreateCatalog builds the new database, and the open is tried
									// again; a second failure propagates to the caller.
									FxInstallTools.GrantChangePermissionToUsers(FxFramework.Framework.ApplicationDataPath);
									FxInstallTools.GrantChangePermissionToUsers(dataSource);
                                    FxAdoWrapper.CreateCatalog(newConnectionString);

									cnn.Open();
									newDataFile = true;
								}
							}

							// databasePath is used by GetInformation for the free disk space
							// query.
							this.databasePath = pathDbDir;
						}

						this.connectionString = newConnectionString;
						this.isJet = isJet;
						// dataFile is read from the connection after any rewrite above, and the
						// backup, temp and copy operations all work from it.
						this.dataFile = (this.isJet ? cnn.DataSource : null);
					}
				}
				finally
				{
					// This runs even if creation or opening throws; on failure the old connection
					// string, isJet and dataFile stay as they were, because they are assigned only
					// after success.
					this.LeaveMaintenanceMode();
				}
			}
		}

		/// <summary>
		/// Connection string of backup database
		/// </summary>
		private string BackupConnectionString
		{
			get
			{
				string backupConnection = null;
				
				if (this.dataFile != null && this.dataFile.Length > 0)
				{
					// Points the same connection string at the .old file, which is where
					// CompactInt writes the compacted copy.
					backupConnection = this.connectionString.Replace(this.dataFile, this.BackupFile);
				}

				return backupConnection;
			}
		}
		
		#region MaintenanceMode

		/// <summary>
		/// Enter to maintenance mode
		/// </summary>
		private void EnterMaintenanceMode()
		{
			// Server may be null, and then only the session notice is sent.
			if (FxFramework.Server != null)
			{
				FxFramework.Server.DatabaseState = FxDatabaseState.EnterMaintenanceMode;
			}		
		
			FxFramework.Framework.SendInformationToSession(new FxInformation(FxSeverityLevel.information, 
				"!strGeneralDBMaintenanceStart", (object[]) null), null);
		
			// Pooled connections are disposed before waiting, which releases their reader locks;
			// the writer lock then waits, with no time limit, until every other open connection
			// has also been disposed.
			this.DisposeConnections();
		
			this.databaseLock.AcquireWriterLock(-1);
		}

		/// <summary>
		/// Leave maintenance mode
		/// </summary>
		private void LeaveMaintenanceMode()
		{
			if (FxFramework.Server != null)
			{
				FxFramework.Server.DatabaseState = FxDatabaseState.LeaveMaintenanceMode;
			}		
		
			FxFramework.Framework.SendInformationToSession(new FxInformation(FxSeverityLevel.information, 
				"!strGeneralDBMaintenanceStop", (object[]) null), null);

			// Releases the writer lock taken in EnterMaintenanceMode; each Enter needs exactly one
			// Leave, which the callers' try/finally blocks provide.
			this.databaseLock.ReleaseWriterLock();
		}

		#endregion

		#region Compact

		/// <summary>
		/// Compact database
		/// </summary>
		internal void Compact()
		{
			// Databases other than Jet are left as they are; after compacting, a size check is
			// started so the reported sizes match the new files.
			if (this.isJet)
			{
				this.EnterMaintenanceMode();

				try
				{
					this.CompactInt();
					FxFramework.Server.BeginCheckDatabaseSize(false);
				}
				finally
				{
					this.LeaveMaintenanceMode();
				}
			}
		}

		/// <summary>
		/// Compact database
		/// </summary>
		private void CompactInt()
		{
			if (this.isJet)
			{
				Trace.WriteLine("Compacting database...");
				Trace.Indent();

				// Any existing .old file is removed first, because the compact writes a new file
				// at that path.
				this.DeleteBackupFileInt();

				string backupFile = this.BackupFile;

				Trace.WriteLine("Compacting data file \"" + this.dataFile + "\" to backup file \"" + backupFile + "\"...");

				try
				{
					// This writes a compacted copy of the current data file into the .old file and
					// leaves the data file itself unchanged.
					FxAdoWrapper.CompactDatabase(this.connectionString, this.BackupConnectionString);
				}
				catch (Exception e)
				{
					Trace.WriteLine("Error while compact database: " + e.ToString());
					throw;
				}

				string tempFile = this.TempFile;

				Trace.WriteLine("Swapping data file \"" + this.dataFile + "\" and backup file \"" + backupFile + 
					"\" through temp file \"" + tempFile + "\"...");

				// A leftover .tmp from an earlier run would make the first move fail, so it is
				// deleted.
				if (File.Exists(tempFile))
				{
					File.Delete(tempFile);
				}

				// Three renames swap the files through .tmp, since File.Move won't overwrite:
				// App.mdb becomes App.tmp, App.old becomes App.mdb, and App.tmp becomes App.old.
				// The compacted file is then the live data file, and the file from before
				// compacting is kept as the backup.
				File.Move(this.dataFile, tempFile);
				File.Move(this.BackupFile, this.dataFile);
				File.Move(tempFile, backupFile);

				Trace.Unindent();
			}
		}

		#endregion

		#region Repair

		/// <summary>
		/// Repair database
		/// </summary>
		private void RepairInt()
		{	
			Trace.WriteLine("Repairing database...");
			Trace.Indent();

			try
			{
				// Progress goes through these stages: 0 before compacting, 10 after it, up to 80
				// more spread over classes in DeleteIncompleteObjects, then 90 before the file
				// cleanup. Compacting always runs, because the cancel flag is checked only after
				// it.
				this.RepairPercent = 0;
				this.CompactInt();
				this.RepairPercent = 10;

				if (!cancelRepair)
				{
					this.DeleteIncompleteObjects();
				}

				this.RepairPercent = 90;

				if (!cancelRepair)
				{
					this.DeleteOrphanedFiles();
					FxFramework.Server.BeginCheckDatabaseSize(false);
				}
			} 
			finally 
			{
				Trace.Unindent();
			}

			Trace.WriteLine("End repairing database...");
		}

		/// <summary>
		/// Repair database
		/// </summary>
		internal void Repair()
		{
			// The cancel flag is reset for each run, so a cancel made before Repair starts has no
			// effect.
			cancelRepair = false;

			this.EnterMaintenanceMode();
			try
			{
				this.RepairInt();
			} 
			finally 
			{
				this.LeaveMaintenanceMode();
			}
		}

		/// <summary>
		/// Cancel repair
		/// </summary>
		internal void CancelRepair()
		{
			// This only sets the flag; the repair stops at its next check, between steps or
			// between objects, and anything already deleted stays deleted.
			cancelRepair = true;
		}

		/// <summary>
		/// Percent repaired
		/// </summary>
		public int RepairPercent
		{
			get
			{
				return repairPercent;
			}
			
			set
			{
				// The server is updated only when the value changes.
				if (repairPercent != value)
				{
					repairPercent = value;
					FxFramework.Server.RepairPercent = value;
				}
			}
		}

		/// <summary>
		/// Delete objects that have their base definition but haven't their derived definition
		/// </summary>
		private void DeleteIncompleteObjects()
		{
			int count = 0;
			Trace.WriteLine("Deleting incomplete objects...");
			Trace.Indent();
	
			int classesSearch = 0;
			foreach (FxClassInfo classInfo in FxFramework.Framework.Reflector.Classes)
			{
				if (cancelRepair)
					return;
				// A class qualifies only if it is the top table class, derives from FxDBObject and
				// has descendant classes, meaning its rows can carry a derived part.
				if (classInfo.IsTable && classInfo.ClassType.IsSubclassOf(typeof(FxDBObject)) &&
					classInfo.Equals(classInfo.TopTableInfo) && classInfo.DescendantClasses.Count > 0)
					classesSearch++;
			}
			// The 80 points between 10 and 90 are split evenly: with 3 qualifying classes each
			// adds 26 (80 / 3 in integer division), reaching 88 before RepairInt sets 90.
			int pointsByClass = 80 / classesSearch;

			foreach (FxClassInfo classInfo in FxFramework.Framework.Reflector.Classes)
			{
				if (classInfo.IsTable && classInfo.ClassType.IsSubclassOf(typeof(FxDBObject)) &&
					classInfo.Equals(classInfo.TopTableInfo) && classInfo.DescendantClasses.Count > 0)
				{
					Trace.WriteLine("Checking integrity of objects in table " + classInfo.TableName);
					FxCollection objects = new FxCollection(classInfo.ClassType);
					// Selects rows whose type column names a class other than the base class,
					// which are the rows that claim a derived part.
					objects.AddCondition(classInfo.TypeProperty.Property.Name, FxOperator.IsNotEqualTo, classInfo.ClassType);
					
					IList fullObjects = objects.GetDBObjects();
					foreach (FxDBObject objectToDelete in fullObjects)
					{
						if (cancelRepair)
							return;
						// A null full object means the derived part could not be loaded, so the
						// base row is deleted.
						FxObject objFull = objectToDelete.GetFullObject();

						if (objFull == null)
						{
							Trace.WriteLine("Deleting object " + objectToDelete.ToString());
							objectToDelete.Delete(false);
						}

						// count is reset once it passes 100, so the cache is cleared after every
						// 101 objects to keep memory bounded while large tables are scanned.
						count++;

						// Clear memory
						if (count > 100)
						{
							count = 0;
							FxFramework.Framework.FrameworkCache.Clear();
						}
					}
					RepairPercent += pointsByClass;
				}
			}

			Trace.Unindent();
		}

		/// <summary>
		/// Find orphaned files in file system and delete them
		/// </summary>
		private void DeleteOrphanedFiles()
		{
			Trace.WriteLine("Deleting orphaned files...");
			Trace.Indent();

			// Gathers the file names referenced by any FxFile property of any database object;
			// these files are kept, and other files in the storage folders are deleted.
			List<string> filesFound = new List<string>();

			// Search all used files
			foreach (FxClassInfo classInfo in FxFramework.Framework.Reflector.Classes)
			{
				if (cancelRepair)
					return;

				if (classInfo.TopTableInfo != null && classInfo.ClassType.IsSubclassOf(typeof(FxDBObject)))
				{
					IList fullObjects = null;

					foreach (FxClassPropertyInfo propertyInfo in classInfo.PropertiesByCreationOrder)
					{
						if (propertyInfo.Property.PropertyType == typeof(FxFile))
						{
							Trace.WriteLine("Checking FxFiles of property " + propertyInfo.Property.Name + " of objects of class " + classInfo.ClassType.Name);
							
							// The full objects of a class are loaded once, for its first FxFile
							// property, and reused for its other FxFile properties.
							if (fullObjects == null)
							{
								FxCollection objects = new FxCollection(classInfo.ClassType);
								fullObjects = objects.GetFullObjects();
							}

							foreach (object dbObject in fullObjects)
							{
								if (cancelRepair)
									return;

								FxFile file = propertyInfo.GetValue(dbObject) as FxFile;

								if (file != null)
								{
									filesFound.Add(file.FileName);
									// For patrol reports, every file in the report's folder counts
									// as referenced, not only the named file.
									if (propertyInfo.FxPropertyAttribute.FileType == FxFileType.PatrolReports)
									{
										string folder = FxFile.GetFolderName(file.FileName);
										if (Directory.Exists(folder))
											filesFound.AddRange(FxFolderInfo.GetFilesInFolder(folder, false, null));
									}
								}
							}
						}
					}
				}
			}

			// If no referenced files were found, nothing is deleted at all.
			if (!cancelRepair && filesFound.Count > 0)
			{
				try
				{

                    // Search all files in folders
                    List<FxFileType> folderTypes = FxFile.GetDifferentFolderValues();

                    List<string> foldersToCheck = new List<string>();

                    foreach (FxFileType folderType in folderTypes)
                    {
                        if (cancelRepair)
                        {
                            return;
                        }

                        // File types stored in date-time subfolders add each of those subfolders
                        // to the check instead of the type's root folder.
                        if (FxFile.HaveDateTimeFolder(folderType))
                        {
                            List<string> dtFolders = FxFolderInfo.GetFoldersInFolder(FxFile.GetPathName(folderType), false);

                            if (dtFolders != null && dtFolders.Count > 0)
                            {
                                foldersToCheck.AddRange(dtFolders);
                            }
                        }
                        else
                        {
                            foldersToCheck.Add(FxFile.GetPathName(folderType));
                        }
                    }

					foreach (string folder in foldersToCheck)
					{
						if (cancelRepair)
							return;
						// The found list is passed to the folder listing only while it holds fewer
						// than 100 names.
						List<string> repairFiles = FxFolderInfo.GetFilesInFolder(folder, true, filesFound.Count < 100 ? filesFound : null);
						Trace.WriteLine("Checking folder " + folder + " files. Count: " + (repairFiles != null ? repairFiles.Count.ToString() : "0"));

						if (repairFiles != null && repairFiles.Count > 0)
						{
							int countRemoveNotUsedFiles = 0;
							foreach (string file in repairFiles)
							{
								if (cancelRepair)
                                {
                                    return;
                                }

								try
								{
									// Remove returns true for a referenced file and also drops it
									// from the list, so later folders search a shorter list; any
									// file not in the list is deleted.
									bool find = filesFound.Remove(file);

									if (!find)
									{
										File.Delete(file);
                                        countRemoveNotUsedFiles++;
                                    }
								}
								catch (Exception ex)
								{
									// A file that can't be deleted is logged and skipped, and the
									// rest of the folder is still processed.
									Trace.WriteLine("--> Error removing file: " + ex.Message);
								}
							}
                            Trace.WriteLine("Remove non used files repairing: " + countRemoveNotUsedFiles);
						}
					}

					
				}
				catch(Exception ex)
				{
					Trace.WriteLine("--> Error deleting orphaned files: " + ex.Message);
				}
			}

			Trace.Unindent();
		}

		#endregion

		#region Delete backup file

		/// <summary>
		/// Delete backup file
		/// </summary>
		internal void DeleteBackupFile()
		{
			// Removes the .old file left by compacting and starts a size check; nothing happens
			// for databases other than Jet.
			if (this.isJet)
			{
				Trace.WriteLine("Deleting backup file...");
				Trace.Indent();

				try
				{
					this.DeleteBackupFileInt();
					FxFramework.Server.BeginCheckDatabaseSize(false);
				}
				finally
				{
					Trace.Unindent();
				}
			}
		}

		/// <summary>
		/// Delete backup file
		/// </summary>
		private void DeleteBackupFileInt()
		{
			string backupFile = this.BackupFile;
			
			if (File.Exists(backupFile))
			{
				Trace.WriteLine("Deleting backup file \"" + backupFile + "\"...");

				File.Delete(backupFile);
			}
		}

		#endregion

		#region Copy

		/// <summary>
		/// Copy data file
		/// </summary>
		/// <param name="targetFile">Target file</param>
		internal void CopyDataFile(string targetFile)
		{
			this.EnterMaintenanceMode();

			Trace.WriteLine("Copying data file...");
			Trace.Indent();

			try
			{
				this.CopyDataFileInt(targetFile);
			}
			finally
			{
				Trace.Unindent();
				this.LeaveMaintenanceMode();
			}
		}

		/// <summary>
		/// Copy data file
		/// </summary>
		/// <param name="targetFile">Target file</param>
		private void CopyDataFileInt(string targetFile)
		{
			if (this.isJet)
			{
				Trace.WriteLine("Copying data file \"" + this.dataFile + "\" to file \"" + targetFile + "\"...");

				string targetDir = System.IO.Path.GetDirectoryName(targetFile);
				
				if (!Directory.Exists(targetDir))
				{
					Directory.CreateDirectory(targetDir);
				}

				// An existing target is overwritten; the copy runs while the caller holds the
				// writer lock, so no connection is open during it.
				File.Copy(this.dataFile, targetFile, true);
			}
		}

		/// <summary>
		/// Backup database
		/// </summary>
		internal void Copy(string targetDir)
		{
			// Progress starts at 0 and is set to 100 only when all copying succeeds; between those
			// points FilesCopiedChanged drives it.
			FxFramework.Server.BackUpPercent = 0;
			this.EnterMaintenanceMode();

			Trace.WriteLine("Copying database...");
			Trace.Indent();
			
			try
			{
				// Clears any cancel left from an earlier copy.
				FxFile.CancelCopy = false;
                
                this.fileCount = 0;
				FxFile.FilesCopiedChanged += new EventHandler(this.FxFile_FilesCopiedChanged);

				if (!Directory.Exists(targetDir))
				{
					Directory.CreateDirectory(targetDir);
				}

				if (this.isJet)
				{
					this.CopyDataFileInt(Path.Combine(targetDir, Path.GetFileName(this.dataFile)));
				}

				Trace.WriteLine("Copying external files...");
				Trace.Indent();

				// The count FxFile reports for the target folder becomes the divisor for progress
				// in FxFile_FilesCopiedChanged.
				this.fileCount = FxFile.GetFileCountInFolder(targetDir);
                FxFile.CopyAllStorageFolders(targetDir);

				Trace.Unindent();

				FxFramework.Server.BackUpPercent = 100;
			}
			finally
			{
				// A new delegate for the same target and method compares equal to the one that was
				// added, so this removes the handler.
				FxFile.FilesCopiedChanged -= new EventHandler(this.FxFile_FilesCopiedChanged);

				Trace.Unindent();
				this.LeaveMaintenanceMode();
			}
		}

		internal void CancelCopy()
		{
			FxFile.CancelCopyAllStorageFolders();
		}

		private void FxFile_FilesCopiedChanged(object sender, EventArgs e)
		{
			// For example, 50 files copied with fileCount 200 gives 50 * 100 / 200 = 25 percent;
			// multiplying before dividing keeps integer division from truncating the result to 0.
			FxFramework.Server.BackUpPercent = (int) (FxFile.FilesCopied * 100 / this.fileCount);
		}

		#endregion

		#region GetInformation

		internal FxDatabaseInformation GetInformation(bool checkAll)
		{
			DateTime time = DateTime.Now;
			if (FxFramework.Traces.TraceTicks)
			{
				Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": " + time.ToLongTimeString() + ": FxDatabase.GetInformation: Begin");
				Trace.Indent();
			}
            
            FxDatabaseInformation dbInformation = new FxDatabaseInformation();

			Trace.Indent();
			try
			{
				FileInfo file = new FileInfo(this.dataFile);
				if (file.Exists)
				{
					dbInformation.DataFileSize = file.Length;
				}

				FileInfo fileBack = new FileInfo(this.BackupFile);
				if (fileBack.Exists)
				{
					dbInformation.BackupFileSize = fileBack.Length;
				}

				// -1 marks that another call is measuring the external files right now.
				dbInformation.ExternalFilesSize = isCheckingSize ? -1 : 0;
				dbInformation.FreeDisk = GetFreeDiskSpace(this.databasePath);

				if (!checkAll)
				{
					// Without checkAll, the size from the last full measurement is returned, which
					// is 0 until one has run.
					dbInformation.ExternalFilesSize = saveExternalFilesSize;
				}
				else if (!isCheckingSize)
				{
					// The flag stops a second caller from starting another folder scan while this
					// one runs.
					isCheckingSize = true;
					DateTime time2 = DateTime.Now;
					saveExternalFilesSize = dbInformation.ExternalFilesSize = FxFile.GetFoldersSize();
					TimeSpan time3 = DateTime.Now - time2;
					if (time3.TotalMilliseconds > 2000)
						Trace.WriteLine("Time to read events folder size: " + time3.TotalMilliseconds + ", Size: " + dbInformation.ExternalFilesSize);
					isCheckingSize = false;
				}
				else
				{
					Trace.WriteLine("GetInformation, do not check database is already checkingSize: " + checkAll);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error FxDatabase.GetInformation: " + ex.Message);
				// The flag is cleared on error so a failed measurement doesn't block later ones.
				isCheckingSize = false;
			}
			finally
			{
				Trace.Unindent();
			}

			if (FxFramework.Traces.TraceTicks)
			{
				Trace.Unindent();
				DateTime time2 = DateTime.Now;
				TimeSpan timeInMethod = time2 - time;
				Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": " + time2.ToLongTimeString() + ": FxDatabase.GetInformation: End: " + 
					timeInMethod.ToString());
			}
			
			return dbInformation;
		}

		private static ulong GetFreeDiskSpace(string dbConnString)
		{
			ulong ret = 0UL;

			{
				try
				{
					string pathRoot = Path.GetPathRoot(dbConnString);
					// Only the drive letter is kept: "C:\Data" gives the root "C:\" and then "C";
					// a root without a colon becomes empty.
					pathRoot = pathRoot.Contains(":") ? pathRoot.Remove(pathRoot.IndexOf(":")) : string.Empty;

					// WMI returns FreeSpace for the logical disk in bytes; any exception,
					// including a failed lookup, gives 0.
					ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + pathRoot + ":\"");

					disk.Get();
					ret = FxStringOperation.ConvertObjectToulong(disk["FreeSpace"], 0UL);
				}
				catch
				{
					ret = 0UL; // 0 => Don't know !!!
				}
			}

			return ret;
		}

		#endregion

		#endregion

		#endregion

		#endregion
	}
	#endregion
}
