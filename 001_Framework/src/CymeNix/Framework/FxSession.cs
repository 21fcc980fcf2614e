/*
 * Serves one remoted client session against the server database: it reads objects, counts and
 * distinct values, applies insert/update/delete batches, and deletes event records with their
 * files. Most public entry points check whether they run on the server's Fx thread; if not, they
 * re-enter themselves there through FxFramework.Server.Invoke or BeginInvoke. Each data operation
 * looks up per-class session info in sessionReflector, which carries this user's access level and
 * builds the OleDb commands. Writes run in one transaction and then fire database-updated events.
 * File and folder paths of deleted records are not removed here; they are queued in
 * filesPendingToDel and foldersPendingToDel for other code to read through the matching
 * properties.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Text;
using CymeNix.Framework.Database;
using CymeNix.Framework.Events;
using CymeNix.Framework.Objects;
using System.Collections.Generic;
using CymeNix.Framework.Reflection;

using CymeNix.Framework.Security;

using System.Security.Principal;

namespace CymeNix.Framework
{
    /// <summary>
    /// Derives from MarshalByRefObject, so remote clients hold a proxy and every call runs in the
    /// server process, under the lease set up in InitializeLifetimeService. IDisposable is
    /// implemented through the one-way Dispose, which raises the internal Disposed event.
    /// </summary>
    public class FxSession : MarshalByRefObject, IDisposable
	{
        /// <summary>
        /// Threshold used by DeleteEventObjectsByFilter. When more keys than this are deleted, or
        /// all events are removed, clients get one list refresh instead of one record event per
        /// key. With 201 deleted keys a refresh is sent; with 200, 200 events are fired.
        /// </summary>
        public const int NumberOfEventsToRefreshAllList = 200;
        /// <summary>
        /// Seconds of continuous reading allowed before CheckSecondsWorking yields the thread. With
        /// 1, a reader pauses once at least one second has passed since the last pause.
        /// </summary>
        public const int maxSecondsworking = 1;
        #region Attributes
        /// <summary>
        /// Built from the security user in the constructor. It is handed to sessionReflector so
        /// per-class access levels are computed for this user, and its IsSystem flag decides
        /// whether login events are written.
        /// </summary>
        private FxIdentity identity;
        /// <summary>
        /// The login record saved by CreateLoginEvent and completed later by CloseLoginEvent. It
        /// stays null when the identity is not a system identity.
        /// </summary>
        private FxLoginEvent loginEvent;
        /// <summary>
        /// Cancellation flag for DeleteEventObjectsByFilter. The delete clears it on entry,
        /// CancelDeleteEventObjectsByFilter sets it, and the delete checks it between steps.
        /// </summary>
        private bool cancelDeleting = false;
        /// <summary>
        /// Backing delegate of the Disposed event, invoked only from Dispose(true).
        /// </summary>
        private EventHandler bg;
        private bool isDisposed;
        /// <summary>
        /// Holds one class session info per reflected class for this session. Every access check
        /// and every command builder in this class is reached through it.
        /// </summary>
        private FxSessionReflector sessionReflector = new FxSessionReflector();
        private FxFramework frameworkReference;
        private Hashtable indexedStrings;
        /// <summary>
        /// Used as a set of file paths waiting to be deleted. Each key is added once with the value
        /// 0, and this class only ever adds entries, never removes them. Callers read it through
        /// FilesPendingToDel.
        /// </summary>
        private Dictionary<string, int> filesPendingToDel = new Dictionary<string, int>();
        /// <summary>
        /// Folder paths waiting to be deleted, kept like filesPendingToDel: added once with value 0
        /// and exposed through FoldersPendingToDel.
        /// </summary>
        private Dictionary<string, int> foldersPendingToDel = new Dictionary<string, int>();
        /// <summary>
        /// Count of failed logins, stored and returned unchanged through ConsecutiveFails; nothing
        /// in this class updates it.
        /// </summary>
        private int consecutiveFails = 0;
        #endregion
        #region Properties
        public FxIdentity Identity
        {
            get
            {
                return identity;
            }
        }
        public FxSessionReflector SessionReflector
        {
            get
            {
                return sessionReflector;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Builds the identity, creates a class session info for each class the framework reflector
        /// knows (skipped when there is no reflector yet), and then reloads the static
        /// AmountOfData. Because AmountOfData is static, constructing any session resets the
        /// threshold for all sessions.
        /// </summary>
        protected internal FxSession(FxSecurityUser fxUser)
		{
			identity = new FxIdentity(fxUser);
            Trace.WriteLine("Constructing session for user " + identity.UserName);
            Trace.Indent();
            // With no reflector, no class info is created here; CreateClassSessionInfo can add
            // entries later, one class at a time.
            if(FxFramework.Framework.Reflector != null)
                foreach(FxClassInfo info in FxFramework.Framework.Reflector.Classes)
                    CreateClassSessionInfo(info);
            try
            {
                // Reads the MinObjectsToRefreshClients app setting. Any exception, zero or a
                // negative result leaves the threshold at 50000; for example, a setting of "-5"
                // ends as 50000.
                AmountOfData = FxStringOperation.ConvertStringToInt(System.Configuration.ConfigurationManager.AppSettings["MinObjectsToRefreshClients"], 50000);
                if(AmountOfData <= 0)
                    AmountOfData = 50000;
            }
            catch
            {
                AmountOfData = 50000;
            }
            Trace.Unindent();
		}


        #endregion
        #region Private methods 
        /// <summary>
        /// Builds the session info for one class using this session's identity, so the resulting
        /// access level is per user.
        /// </summary>
        internal void CreateClassSessionInfo(FxClassInfo fxDBClassInfo)
        {
            sessionReflector.CreateClassSessionInfo(fxDBClassInfo, identity);
        }

        #region Update and delete objects
        /// <summary>
        /// Runs the class's select-version command inside the caller's connection and transaction,
        /// so it sees that transaction's own uncommitted writes. It returns the version as a boxed
        /// int, or null when no row or DBNull comes back. Callers treat null as "the row has been
        /// deleted".
        /// </summary>
        private object GetObjectVersion(Type objectType, object[] keys, OleDbConnection connection, OleDbTransaction transaction)
        {
            object version = null;

            FxServerClassSessionInfo classInfo = sessionReflector.GetClassSessionInfo(objectType);


            using(OleDbCommand versionCommand = classInfo.GetSelectVersionCommand(keys))
            {
                versionCommand.Connection = connection;
                versionCommand.Transaction = transaction;
                object result = FxDatabase.ExecuteScalar(versionCommand);
                if(result != null && !(result is DBNull))
                    version = (int) result;
            }

            return version;
        }


        /// <summary>
        /// Deletes one record inside the caller's transaction, matching on keys and, when given, on
        /// version. If zero rows are affected it throws FxObjectDeletedException, which reaches
        /// UpdateDatabase and rolls back the whole batch. For FxDBObject subclasses it works out
        /// the disk path of every FxFile property and collects it in deletedFiles. PatrolReports
        /// folders go into deletedFolders. Nothing is removed from disk here; UpdateDatabase queues
        /// these paths only after commit.
        /// </summary>
        private void DeleteObject(FxReference objectReference, object deletedVersion, OleDbConnection connection, OleDbTransaction transaction, ArrayList recordUpdatedLogs, ArrayList deletedFiles, ArrayList deletedFolders)
        {
            FxServerClassSessionInfo classInfo = sessionReflector.GetClassSessionInfo(objectReference.Type);

            // deletedVersion is null when the batch is run without version checks; the command
            // builder receives it as given.
            using(OleDbCommand deleteCommand = classInfo.GetDeleteCommand(objectReference.Keys, deletedVersion))
            {
                deleteCommand.Connection = connection;
                deleteCommand.Transaction = transaction;
                int rowsAffected = FxDatabase.ExecuteNonQuery(deleteCommand);
                if(rowsAffected == 0)
                    throw new FxObjectDeletedException();

                // IsSubclassOf is false for FxDBObject itself, so only derived types get the file
                // handling.
                if(objectReference.Type.IsSubclassOf(typeof(FxDBObject)))
                {
                    //Delete files if needed
                    foreach(FxClassPropertyInfo pi in classInfo.ClassInfo.PropertiesByCreationOrder)
                    {
                        if(pi.Property.PropertyType == typeof(FxFile))
                        {
                            // Default date used for the file path when no event-date property is
                            // found. It stays as the current time when the full object cannot be
                            // loaded.
                            DateTime date = DateTime.Now;
                            
                            // File types stored under date folders need the record's event date to
                            // locate the file. The first IsEventDateProperty is taken from the
                            // class's own properties; only if none exists are the base class's
                            // properties searched.
                            if(FxFile.HaveDateTimeFolder(pi.FxPropertyAttribute.FileType))
                            {
                                bool haveDateTimeProperty = false;

                                //Get DateTime property
                                foreach(FxClassPropertyInfo pib in classInfo.ClassInfo.PropertiesByCreationOrder)
                                {
                                    if(pib.FxPropertyAttribute.IsEventDateProperty)
                                    {
                                        // The object is fetched only once an event-date property
                                        // is found. If it comes back null, the date stays at the
                                        // default set above.
                                        FxObject fullObject = objectReference.GetFullObject();
                                        if(fullObject != null)
                                            date = FxStringOperation.ConvertObjectToDateTime(pib.GetValue(fullObject), DateTime.MinValue);
                                        haveDateTimeProperty = true;
                                        break;
                                    }
                                }
                                if(!haveDateTimeProperty)
                                {
                                    foreach(FxClassPropertyInfo pib in classInfo.ClassInfo.BaseClassInfo.PropertiesByCreationOrder)
                                    {
                                        if(pib.FxPropertyAttribute.IsEventDateProperty)
                                        {
                                            FxObject fullObject = objectReference.GetFullObject();
                                            if(fullObject != null)
                                                date = FxStringOperation.ConvertObjectToDateTime(pib.GetValue(fullObject), DateTime.MinValue);
                                            haveDateTimeProperty = true;
                                            break;
                                        }
                                    }
                                }

                                // The path is built from file type, date, property name, record
                                // key and the property's file extension as declared for this
                                // class.
                                deletedFiles.Add(FxFile.GetFullFileName(pi.FxPropertyAttribute.FileType, date, pi.Property.Name,
                                    objectReference.Key, pi.GetFxPropertyAttribute(classInfo.ClassInfo).FileExtension));
                            }
                            else
                            {
                                // Types without date folders get DateTime.MinValue as the date
                                // component.
                                string fn = FxFile.GetFullFileName(pi.FxPropertyAttribute.FileType, DateTime.MinValue, pi.Property.Name,
                                    objectReference.Key, pi.GetFxPropertyAttribute(classInfo.ClassInfo).FileExtension);
                                deletedFiles.Add(fn);
                                // Patrol report files also queue their containing folder, but only
                                // if that folder exists at this moment.
                                if(pi.FxPropertyAttribute.FileType == FxFileType.PatrolReports)
                                {
                                    string folder = FxFile.GetFolderName(fn);
                                    if(System.IO.Directory.Exists(folder))
                                        deletedFolders.Add(folder);
                                }
                            }
                        }
                    }
                }
            }
            // Logged with the reference alone. This is the same form the filter deletes use for
            // removed records, and UpdateDatabase skips the cache refresh for entries whose
            // Operation is RecordDeleted.
            recordUpdatedLogs.Add(new FxRecordUpdatedEventArgs(objectReference));
        }

        /// <summary>
        /// One-way, so the remote caller does not wait. Each element must be an FxFile; its
        /// FileName is queued, and names already queued are ignored.
        /// </summary>
        [OneWay]
        public void RemoveFiles(ArrayList files)
        {
            foreach (FxFile file in files)
            {
                AddFileNameToDel(file.FileName);
            }
        }

        /// <summary>
        /// Adds a path to the pending-delete set unless it is already present, so queuing the same
        /// path twice has no effect.
        /// </summary>
        public void AddFileNameToDel(string _key)
        {
            if (!filesPendingToDel.ContainsKey(_key))
                filesPendingToDel.Add(_key, 0);
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so the reader sees, and can change, the
        /// same entries that the delete methods add.
        /// </summary>
        public Dictionary<string, int> FilesPendingToDel
        {
            get { return filesPendingToDel; }
            
        }
        public Dictionary<string, int> FoldersPendingToDel
        {
            get { return foldersPendingToDel; }

        }

        #endregion

        #region Database operations
        
        /// <summary>
        /// Deletes every record matching the filter in one SQL statement on the filter type's top
        /// table, then fires one record event per deleted key. Keys are selected first because the
        /// rows cannot be read afterwards. No transaction is opened here. If the affected row count
        /// differs from the number of selected keys, FxObjectDeletedException is thrown after the
        /// delete has run, and no events are fired.
        /// </summary>
        public void DeleteObjectsByFilter(FxFilter filter)
        {
            if(isDisposed)
                throw new FxSessionDisposedException();

            // Calls from other threads re-run this same method synchronously on the Fx thread and
            // return once it finishes.
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new DeleteObjectsByFilterDelegate (DeleteObjectsByFilter), filter);
                return;
            }

            FxFramework.Server.CheckDistinctObject(null, filter);

            FxServerClassSessionInfo classInfo = sessionReflector.GetClassSessionInfo(filter.Type);
            // The delete is issued against the top table of the class hierarchy, so
            // topClassSessionInfo builds the command while classInfo supplies the access check.
            FxClassInfo topClassInfo = classInfo.ClassInfo.TopTableInfo;

            FxServerClassSessionInfo topClassSessionInfo = sessionReflector.GetClassSessionInfo(topClassInfo);

            if(classInfo == null || (classInfo.AccessLevel & FxAccessLevel.DeleteAccess) != FxAccessLevel.DeleteAccess)
                throw new FxException("!strExceptionDeleteDenied", classInfo.ClassInfo.FxClassAttribute.CollectionName);

            // Uses its own connection and reader before the delete connection is opened.
            object[][] objectKeys = SelectObjectKeys(filter);
            using(FxDbConnection connection = FxFramework.Server.Database.GetConnection())
            {
                using(OleDbCommand deleteCommand = topClassSessionInfo.GetDeleteCommand(filter))
                {                
                    deleteCommand.Connection = connection.Connection;
                    int rowsAffected = FxDatabase.ExecuteNonQuery(deleteCommand);

                    // Example: 10 keys were selected but the delete affected 9, because another
                    // writer removed one in between or added a match; this throws.
                    if(rowsAffected != objectKeys.Length)
                        throw new FxObjectDeletedException();

                    List<FxRecordUpdatedEventArgs> logs = new List<FxRecordUpdatedEventArgs>();

                    foreach(object[] keys in objectKeys)
                        logs.Add(new FxRecordUpdatedEventArgs (new FxReference(filter.Type, keys)));

                    // Only the record events are raised here; no attached files or folders are
                    // queued, unlike DeleteEventObjectsByFilter.
                    FxFramework.Server.FireDBUpdatedEvent(new FxDBUpdatedEventData((IList)logs));
                }
            }
        }

        /// <summary>
        /// Deletes event records either by filter or, with removeAll, without knowing their keys,
        /// and returns the number deleted. With removeAll it recursively deletes the whole video
        /// and patrol-report folders. Otherwise it scans those folders for files whose name ends in
        /// a deleted key and queues them. Progress is published through
        /// FxFramework.Server.DeletePercent (20, then 30 to 90 or 60 to 90), and cancelDeleting is
        /// polled between steps.
        /// </summary>
        public int DeleteEventObjectsByFilter(FxFilter filter, FxSession sender, bool removeAll)
        {
            int result = 0;
            if(isDisposed)
                throw new FxSessionDisposedException();

            if(!FxFramework.Server.IsFxThread)
            {
                // The result comes back through Invoke as object and is unboxed to int.
                return (int)FxFramework.Server.Invoke(new DeleteEventObjectsByFilterDelegate(DeleteEventObjectsByFilter), filter, sender, removeAll);
            }
            // The flag is cleared only after the thread switch, so a cancel that arrives before
            // this point is discarded.
            cancelDeleting = false;
            FxFramework.Server.CheckDistinctObject(null, filter);

            FxServerClassSessionInfo classInfo = sessionReflector.GetClassSessionInfo(filter.Type);
            FxClassInfo topClassInfo = classInfo.ClassInfo.TopTableInfo;

            FxServerClassSessionInfo topClassSessionInfo = sessionReflector.GetClassSessionInfo(topClassInfo);

            if (classInfo == null || (classInfo.AccessLevel & FxAccessLevel.DeleteAccess) != FxAccessLevel.DeleteAccess)
                throw new FxException("!strExceptionDeleteDenied", classInfo.ClassInfo.FxClassAttribute.CollectionName);

            // removeAll skips the key query; objectKeys then stays null, and the row-count check
            // and per-key events are skipped.
            object[][] objectKeys = removeAll ? null : SelectObjectKeys(filter);
            // A cancel that arrives while keys are being selected skips the SQL delete entirely,
            // and the method returns 0.
            if(!cancelDeleting)
            {
                if(objectKeys != null)
                    Trace.WriteLine("DeleteEventObjectsByFilter: deletedObjectKeys count: " + objectKeys.Length);

                using (FxDbConnection connection = FxFramework.Server.Database.GetConnection())
                {
                    using (OleDbCommand deleteCommand = topClassSessionInfo.GetDeleteCommand(filter))
                    {
                        deleteCommand.Connection = connection.Connection;
                        int rowsAffected = FxDatabase.ExecuteNonQuery(deleteCommand);

                        // 20 percent marks that the SQL delete has completed; all later steps only
                        // concern files and notifications.
                        FxFramework.Server.DeletePercent = 20;

                        if (removeAll)
                            Trace.WriteLine("Delete all events, rows affected: " + rowsAffected);
                        else
                            Trace.WriteLine("Delete event objects by filter, rows affected: " + rowsAffected + " -> " + objectKeys.Length);

                        // Same check as in DeleteObjectsByFilter. It runs after the SQL delete, so
                        // mismatched rows are already gone when it throws.
                        if (objectKeys != null && rowsAffected != objectKeys.Length)
                            throw new FxObjectDeletedException();

                        if(removeAll)
                        {
                            // Folder removal failures are only traced, so the method still returns
                            // the row count and notifies clients.
                            try
                            {
                                string path = "";
                                if (!cancelDeleting)
                                {
                                    // The whole video root is deleted recursively (then 60
                                    // percent), followed by the patrol-report root (then 90
                                    // percent). A cancel between the two leaves the second folder
                                    // in place.
                                    path = FxFile.GetPathName(FxFileType.VideoFile);
                                    Trace.WriteLine("DeleteEventObjectsByFilter: Remove folder recursively: " + path);
                                    if (System.IO.Directory.Exists(path))
                                        System.IO.Directory.Delete(path, true);
                                    FxFramework.Server.DeletePercent = 60;
                                }
                                if (!cancelDeleting)
                                {
                                    path = FxFile.GetPathName(FxFileType.PatrolReports);
                                    Trace.WriteLine("DeleteEventObjectsByFilter: Remove folder recursively: " + FxFile.GetPathName(FxFileType.PatrolReports));
                                    if (System.IO.Directory.Exists(path))
                                        System.IO.Directory.Delete(path, true);
                                    FxFramework.Server.DeletePercent = 90;
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine("Error removing events folder: " + ex.Message);
                            }
                        }
                        else if(objectKeys != null)
                        {                        
                            //Process the files associated with this event
                            if(topClassInfo.IdProperty != null)
                            {
                                // Records whose type has no FxFile properties have no files to
                                // look for, so the scan is skipped.
                                FxClassPropertyInfo[] fileproperties = FxFile.GetClassFxFileProperties(filter.Type);
                                if(fileproperties.Length > 0)
                                {
                                    // keys is used for matching parsed file names; keysString is
                                    // handed to the folder listing as a name filter.
                                    List<int> keys = new List<int>();
                                    List<string> keysString = new List<string>();
                                    Trace.WriteLine("DeleteEventObjectsByFilter: get deleted keys");
                                    foreach(object[] obj in objectKeys)
                                    {
                                        if (cancelDeleting)
                                            break;
                                        keys.Add((int)obj[0]);
                                        keysString.Add(obj[0].ToString());
                                    }

                                    if (!cancelDeleting)
                                    {
                                        FxFramework.Server.DeletePercent = 30;
                                        Trace.WriteLine("DeleteEventObjectsByFilter: start to remove files");
                                        // The folders scanned are the direct subfolders of the
                                        // video root (false: not recursive) plus the patrol-report
                                        // root, so there is always at least one folder.
                                        List<string> foldersInFolder = FxFolderInfo.GetFoldersInFolder(FxFile.GetPathName(FxFileType.VideoFile), false);
                                        foldersInFolder.Add(FxFile.GetPathName(FxFileType.PatrolReports));
                                        string patrolReportFolder = FxFile.GetPathName(FxFileType.PatrolReports);

                                        ArrayList filesInFolder = null;
                                        if (!cancelDeleting)
                                        {
                                            // Files under the patrol-report root are listed once
                                            // up front so that matches found there can also queue
                                            // their containing folder. The key list is passed as a
                                            // filter only when there are fewer than 100 keys;
                                            // otherwise null is passed.
                                            filesInFolder = new ArrayList(FxFolderInfo.GetFilesInFolder(patrolReportFolder, true, keysString.Count < 100 ? keysString : null));
                                            FxFramework.Server.DeletePercent = 40;
                                        }
                                        double _percent = 40;
                                        // The remaining 50 percent is split evenly across the
                                        // folders. The divisor is never zero because the
                                        // patrol-report root is always in the list. With 4
                                        // folders, each adds 12.5: 52.5, 65, 77.5, 90.
                                        double _plus = (double)(50d / (double)foldersInFolder.Count);
                                        foreach (string folder in foldersInFolder)
                                        {
                                            if (cancelDeleting)
                                                break;
                                            Trace.WriteLine("DeleteEventObjectsByFilter: checking folder: " + folder);
                                            ArrayList fileNamesInFolder = new ArrayList(FxFolderInfo.GetFilesInFolder(folder, true, keysString.Count < 100 ? keysString : null));
                                            int _count = 0;
                                            if (fileNamesInFolder != null && fileNamesInFolder.Count > 0)
                                            {
                                                Trace.WriteLine("DeleteEventObjectsByFilter: filesInFolder: " + fileNamesInFolder.Count);
                                                foreach (string name in fileNamesInFolder)
                                                {
                                                    if (cancelDeleting)
                                                        break;
                                                    try
                                                    {
                                                        // The key is the text after the first underscore of
                                                        // the name without extension. "x_123.avi" gives
                                                        // "x_123", index 1, key 123. "a_b_7" gives "b_7",
                                                        // which Convert rejects; the exception is caught and
                                                        // traced, and the file is skipped. A name starting
                                                        // with an underscore has index 0 and is ignored.
                                                        string nameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(name);
                                                        int index = nameWithoutExt.IndexOf("_");
                                                        if (index > 0)
                                                        {
                                                            int key = Convert.ToInt32(nameWithoutExt.Substring(index + 1, nameWithoutExt.Length - index - 1));
                                                            // Only positive keys found among the deleted keys
                                                            // are queued; the file itself is not touched here.
                                                            if (key > 0 && keys.Contains(key))
                                                            {
                                                                AddFileNameToDel(name);
                                                                _count++;
                                                                // Only names also found in the up-front listing of
                                                                // the patrol-report root qualify, and their
                                                                // directory is queued once.
                                                                if (folder == patrolReportFolder && filesInFolder.Contains(name))
                                                                {
                                                                    string realFolder = FxFile.GetFolderName(name);
                                                                    if (!foldersPendingToDel.ContainsKey(realFolder))
                                                                    {
                                                                        foldersPendingToDel.Add(realFolder, 0);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Trace.WriteLine("DeleteEventObjectsByFilter: Error removing file: " + ex.Message);
                                                    }
                                                }
                                            }
                                            Trace.WriteLine("DeleteEventObjectsByFilter: remove files: " + _count);
                                            _percent += _plus;
                                            FxFramework.Server.DeletePercent = (int)_percent;
                                        }
                                    }                                
                                }
                            }
                        }
                        // With removeAll the count is the database's affected rows; otherwise it
                        // is the selected key count, which the earlier check made equal to
                        // rowsAffected.
                        result = objectKeys == null ? rowsAffected : objectKeys.Length;
                        if (result > 0)
                        {
                            //only notify when event(s) was(were) deleted                        
                            FxFramework.Server.NotifyWhenDeleteAll();
                        }
                        // Large or unbounded deletes send one refresh, attributed to sender. Any
                        // exception from that send is swallowed, so the delete still reports
                        // success.
                        if (objectKeys == null || objectKeys.Length > NumberOfEventsToRefreshAllList)
                        {
                            Trace.WriteLine("DeleteEventObjectsByFilter: SendEventListRefresh to clients");
                            try
                            {
                                FxFramework.Server.SendEventListRefresh(sender);
                            }
                            catch
                            {
                            }

                        }
                        else
                        {
                            Trace.WriteLine("DeleteEventObjectsByFilter: fire many events");
                            List<FxRecordUpdatedEventArgs> logs = new List<FxRecordUpdatedEventArgs>();
                            foreach (object[] keys in objectKeys)
                                logs.Add(new FxRecordUpdatedEventArgs(new FxReference(filter.Type, keys)));

                            FxFramework.Server.FireDBUpdatedEvent(new FxDBUpdatedEventData((IList)logs));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// One-way and not routed to the Fx thread, so it can run while DeleteEventObjectsByFilter
        /// is busy there. It only stops the file-scanning steps that poll the flag; rows already
        /// deleted stay deleted.
        /// </summary>
        [OneWay]
        public void CancelDeleteEventObjectsByFilter()
        {
            Trace.WriteLine("User want to cancel delete events process");
            cancelDeleting = true;
        }

        /// <summary>
        /// These read-only properties pass server-wide state straight through, without switching to
        /// the Fx thread.
        /// </summary>
        public FxDatabaseInformation DatabaseInformation
        {
            get
            {
                return FxFramework.Server.DatabaseInformation;
            }
        }
        public bool VAVProcessPending
        {
            get
            {
                return FxFramework.Server.VAVProcessPending;
            }
        }

        public bool HaveCriticalVersion
        {
            get
            {
                return FxFramework.Server.HaveCriticalVersion;
            }
        }
        public object UpdateVersionListObj
        {
            get
            {
                return FxFramework.Server.UpdateVersionListObj;
            }
        }
        public FxMonitorVAVState MonitorVAVState
        {
            get
            {
                return FxFramework.Server.MonitorVAVState;
            }
        }

        /// <summary>
        /// Sums the bytes held in dated subfolders of the video root whose folder date is on or
        /// before endTime. Folders named "Temp" are skipped. Any exception for a dated folder, such
        /// as a name FolderNameToDateTime cannot convert, skips that folder silently, so the total
        /// can be partial.
        /// </summary>
        public long GetDeletedObjectsFxFileSpace(DateTime endTime)
        {
            long size = 0;
            if (!FxFramework.Server.IsFxThread)
            {
                return (long)FxFramework.Server.Invoke(new GetDeletedObjectsFxFileSpaceDelegate(GetDeletedObjectsFxFileSpace), endTime);
            }

            List<string> dateFolders = FxFolderInfo.GetFoldersInFolder(FxFile.GetPathName(FxFileType.VideoFile), false);
            foreach(string df in dateFolders)
            {
                try
                {
                    string dateName = System.IO.Path.GetFileName(df);
                    if (dateName != "Temp")
                    {
                        DateTime dt = FxFile.FolderNameToDateTime(dateName);
                        if (dt <= endTime)
                        {
                            // Recursive listing of the folders inside one dated folder; each is
                            // sized on its own.
                            List<string> folders = FxFolderInfo.GetFoldersInFolder(df, true);
                            foreach (string f in folders)
                            {
                                // Enum ToString yields the member name, so folders ending with
                                // "VideoFile" are measured up to endTime, and every other folder
                                // is measured in full.
                                if (f.EndsWith(FxFileType.VideoFile.ToString()))
                                    size += FxFolderInfo.GetVideoFolderSize(f, endTime);
                                else
                                    size += FxFolderInfo.GetFolderSize(f, true);
                            }
                        }
                    }
                }
                catch { }
            }
            
            return size;
        }

        /// <summary>
        /// Inserts one new object inside the caller's transaction. When the top table has an
        /// identifier property, the next id from GetNextId is written into the object before any
        /// row is inserted, so all base-table rows share it. One insert runs per entry of
        /// BaseTables, in that order. pendingReferences is set by the command builder when some
        /// references could not be written yet, and the caller then runs an extra update.
        /// </summary>
        private void InsertObject(FxObject _object, OleDbConnection connection, OleDbTransaction transaction, ArrayList recordUpdatedLogs, ref bool pendingReferences)
        {
            FxFramework.Server.CheckDistinctObject(_object, null);
            FxServerClassSessionInfo mainClassInfo = sessionReflector.GetClassSessionInfo(_object.GetType());

            if (mainClassInfo.ClassInfo.TopTableInfo.IdProperty != null)
            {
                int id = mainClassInfo.ClassInfo.TopTableInfo.GetNextId();
                mainClassInfo.ClassInfo.TopTableInfo.IdProperty.SetValue(_object, id);
            }

            foreach (FxClassInfo classInfo in mainClassInfo.ClassInfo.BaseTables)
            {
                FxServerClassSessionInfo fxServerClassInfo = sessionReflector.GetClassSessionInfo(classInfo);
                using(OleDbCommand insertCommand = fxServerClassInfo.GetInsertCommand(_object, ref pendingReferences))
                {
                    insertCommand.Connection = connection;
                    insertCommand.Transaction = transaction;
                    FxDatabase.ExecuteNonQuery(insertCommand);
                }
            }

            // The event carries the object itself, which now holds its assigned id.
            recordUpdatedLogs.Add(new FxRecordUpdatedEventArgs (FxDBOperation.RecordInserted, _object));
        }

        public delegate long GetDeletedObjectsFxFileSpaceDelegate(DateTime endTime);

        /// <summary>
        /// Applies one command in a fixed order: all inserts, then updates, then deletes, all on
        /// the same connection and transaction. Each inserted or updated object's own
        /// DatabaseCommand is applied recursively right after that object, before any second pass
        /// for pending references. Any exception leaves the method at once and is handled by
        /// UpdateDatabase's rollback.
        /// </summary>
        private void UpdateDatabaseInternal(FxDatabaseCommand command, bool checkVersions, OleDbConnection connection, OleDbTransaction transaction, ArrayList recordUpdatedLogs, ArrayList deletedFiles, ArrayList deletedFolders)
        {

            {
                if (command.InsertList != null)
                {
                    foreach (FxObject _object in command.InsertList)
                    {
                        bool pendingReferences = false;
                        InsertObject(_object, connection, transaction, recordUpdatedLogs, ref pendingReferences);
                        if (_object.DatabaseCommand != null)
                            UpdateDatabaseInternal(_object.DatabaseCommand, checkVersions, connection, transaction, recordUpdatedLogs, deletedFiles, deletedFolders);
                        if (pendingReferences)
                        {
                            // The second pass passes version 0, which is not null, so UpdateObject
                            // does not read the stored version first.
                            pendingReferences = false;
                            UpdateObject(_object, 0, connection, transaction, recordUpdatedLogs, ref pendingReferences);
                        }
                    }
                }

                {
                    if (command.UpdateList != null)
                    {
                        for (int i = 0; i < command.UpdateList.Count; i++)
                        {
                            bool pendingReferences = false;
                            FxObject _object = (FxObject)command.UpdateList[i];
                            object updatedVersion;
                            // Without version checks the version is null, and UpdateObject reads
                            // the stored version itself before updating.
                            if (!checkVersions)
                                updatedVersion = null;
                            else
                                updatedVersion = command.UpdateListVersions[i];
                            UpdateObject(_object, updatedVersion, connection, transaction, recordUpdatedLogs, ref pendingReferences);
                            if (_object.DatabaseCommand != null)
                                UpdateDatabaseInternal(_object.DatabaseCommand, checkVersions, connection, transaction, recordUpdatedLogs, deletedFiles, deletedFolders);
                            if (pendingReferences)
                            {
                                pendingReferences = false;
                                // The first UpdateObject already raised the stored version by one,
                                // so the second pass expects that next value. A client version of
                                // 5 means the first write stores 6, and the second pass runs
                                // against 6.
                                if (updatedVersion != null)
                                    updatedVersion = (int)updatedVersion + 1;
                                UpdateObject(_object, updatedVersion, connection, transaction, recordUpdatedLogs, ref pendingReferences);
                            }
                        }
                    }

                    {
                        if (command.DeleteList != null)
                        {
                            for (int i = 0; i < command.DeleteList.Count; i++)
                            {
                                FxReference objectReference = (FxReference)command.DeleteList[i];
                                object deletedVersion;
                                if (!checkVersions)
                                    deletedVersion = null;
                                else
                                    deletedVersion = command.DeleteListVersions[i];

                                DeleteObject(objectReference, deletedVersion, connection, transaction, recordUpdatedLogs, deletedFiles, deletedFolders);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates a database
        /// </summary>
        /// <param name="command">Commands to execute.
        /// The list of SQL commands to be executed is:
        /// For each ProcessInfo instance in Connections performs the 
        /// corresponding actions over the connection (insert, update, delete).
        /// (All of them wrapped in a transaction)
        /// </param>
        /// <param name="checkVersions">Check if database objects versions match</param>
        /// <returns>Results of the operation</returns>
        public FxDatabaseCommandResult UpdateDatabase(FxDatabaseCommand command, bool checkVersions)
        {
            // The thread switch happens before the disposal check here; both run before any
            // database work.
            if(!FxFramework.Server.IsFxThread)
                return (FxDatabaseCommandResult) FxFramework.Server.Invoke(new UpdateDatabaseDelegate(UpdateDatabase), command, checkVersions);

            if(isDisposed)
                throw new FxSessionDisposedException();

            // Check validates the command against this session and Begin starts it; a Check
            // failure throws before any transaction is opened.
            command.Check(this);
            command.Begin();

            ArrayList recordUpdatedLogs = new ArrayList();
            ArrayList deletedFiles = new ArrayList();
            ArrayList deletedFolders = new ArrayList();

            using(FxDbConnection connection = FxFramework.Server.Database.GetConnection())
            {				
                // Everything in the batch shares this transaction; a failure anywhere rolls back
                // both the database and the command object, then rethrows the original exception.
                using(OleDbTransaction transaction = connection.Connection.BeginTransaction())
                {
                    try
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceQueryExecution.TraceInfo, "SQL: BEGIN TRANSACTION");
                        UpdateDatabaseInternal(command, checkVersions, connection.Connection, transaction, recordUpdatedLogs, deletedFiles, deletedFolders);
                        transaction.Commit();
                        Trace.WriteLineIf(FxFramework.Traces.TraceQueryExecution.TraceInfo, "SQL: COMMIT TRANSACTION");
                    }
                    catch(Exception ex)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceQueryExecution.TraceError, "SQL: ROLLBACK TRANSACTION: "
                            + ex.Message);
                        transaction.Rollback();
                        command.Rollback();
                        throw;
                    }


                    // The result is null when the command produced neither inserted ids nor
                    // updated versions.
                    FxDatabaseCommandResult result = new FxDatabaseCommandResult(command);
                    if (result.InsertListIds == null && result.UpdateListVersions == null)
                        result = null;
                    foreach (FxRecordUpdatedEventArgs rec in recordUpdatedLogs)
                    {
                        if (rec.Operation != FxDBOperation.RecordDeleted)
                        {
                            // An updated edit clone's values go into the cached version, the one that the events hand on
                            rec.DontGetCachedVersion = true;
                            FxObject saved = rec.GetUpdatedObject();
                            rec.DontGetCachedVersion = false;
                            if (rec.Operation == FxDBOperation.RecordUpdated && saved != null && saved.IsEditClone && saved.IsPersistent)
                                FxFramework.Framework.FrameworkCache.AddFxObject(saved.GetCacheableClone());
                            FxObject fo = rec.Record.GetFullObject();
                        }
                    }
                    FxDBUpdatedEventData eventData = new FxDBUpdatedEventData((IList)recordUpdatedLogs);
                    // The same event data goes first to ObjectChanged and then to
                    // FireDBUpdatedEvent, and only after the commit.
                    FxFramework.Server.ObjectChanged(eventData);
                    FxFramework.Server.FireDBUpdatedEvent(eventData);
                    // Paths gathered by DeleteObject are queued only after a successful commit, so
                    // a rolled-back batch leaves its files alone.
                    foreach (string fileName in deletedFiles)
                    {
                        AddFileNameToDel(fileName);
                    }
                    foreach (string fileName in deletedFolders)
                    {
                        if (!foldersPendingToDel.ContainsKey(fileName))
                            foldersPendingToDel.Add(fileName, 0);
                    }
                    return result;
                }
            }
        }

        #endregion

        #region Database queries

        /// <summary>
        /// Returns the row count for the filter. The result stays 0 unless the scalar is exactly an
        /// Int32, so a null, empty or differently typed scalar gives 0.
        /// </summary>
        public int GetObjectsNumber(FxFilter filter)
        {
            int result = 0;
            if(!FxFramework.Server.IsFxThread)
                result = (int)FxFramework.Server.Invoke(new GetObjectsNumberDelegate(GetObjectsNumber), filter);
            else
            {
                if(isDisposed)
                    throw new FxSessionDisposedException();

                FxServerClassSessionInfo classInfo = sessionReflector.GetClassSessionInfo(filter.Type);
                using(FxDbConnection connection = FxFramework.Server.Database.GetConnection())
                {
                    using(OleDbCommand comm = classInfo.GetCountCommand(filter))
                    {
                        comm.Connection = connection.Connection;

                        object r = FxDatabase.ExecuteScalar(comm);
                        if(r != null && !string.IsNullOrEmpty(r.ToString()) && r.GetType() == typeof (int))
                            try
                            {
                                result = Convert.ToInt32(r);
                            }
                            catch
                            {
                            }
                    }
                }
            }
            return result;
        }
        public delegate int GetObjectsNumberDelegate (FxFilter filter);

        #region Update and delete objects
        /// <summary>
        /// Updates one object inside the caller's transaction. The version property comes from the
        /// object's real type, while the update commands come from the base tables of its runtime
        /// type, which may be a partial view of the real type. The in-memory version is raised
        /// before the commands run and restored if anything fails. A null updatedVersion is
        /// replaced by the stored version; if no stored version exists, the record is treated as
        /// deleted.
        /// </summary>
        private void UpdateObject(FxObject _object, object updatedVersion, OleDbConnection connection, OleDbTransaction transaction, ArrayList recordUpdatedLogs, ref bool pendingReferences)
        {
            Type realType = _object.RealObjectType;
            FxClassSessionInfo realInfo = sessionReflector.GetClassSessionInfo(realType);
            Type updatedType = _object.GetType();
            FxClassSessionInfo updatedInfo = sessionReflector.GetClassSessionInfo(updatedType);

            object oldVersion = null;
            object updatedVersion2 = null;

            if(realInfo.ClassInfo.TopTableInfo.VersionProperty != null)
            {
                oldVersion = realInfo.ClassInfo.TopTableInfo.VersionProperty.GetValue(_object);

                if(updatedVersion == null)
                {
                    updatedVersion = updatedVersion2 = GetObjectVersion(realType, _object.GetKeys(), connection, transaction);
                    if(updatedVersion2 == null)
                        throw new FxObjectDeletedException();
                }

                // The version is stored as int. At int.MaxValue the increment wraps negative in an
                // unchecked context and is reset to 0: 2147483647 becomes -2147483648, then 0.
                int newVersion = 1 + (int) oldVersion;
                if(newVersion < 0)
                    newVersion = 0;

                realInfo.ClassInfo.TopTableInfo.VersionProperty.SetValue(_object, newVersion);
            }

            try
            {
                foreach(FxClassInfo subclassInfo in updatedInfo.ClassInfo.BaseTables)
                {
                    FxServerClassSessionInfo fxServerClassInfo = sessionReflector.GetClassSessionInfo(subclassInfo);
                    using(OleDbCommand updateCommand = fxServerClassInfo.GetUpdateCommand(_object, updatedVersion, ref pendingReferences))
                    {
                        // A builder returning null means that table has nothing to write, and it
                        // is skipped.
                        if(updateCommand == null)
                            continue;
                        updateCommand.Connection = connection;
                        updateCommand.Transaction = transaction;
                        int rowsAffected = FxDatabase.ExecuteNonQuery(updateCommand);
                        // Zero rows means the version or keys no longer match. The stored version
                        // is read once, if not read already: no row gives
                        // FxObjectDeletedException, otherwise another writer changed it and
                        // FxObjectUpdatedException is thrown.
                        if(rowsAffected == 0)
                        {
                            if(realInfo.ClassInfo.TopTableInfo.VersionProperty != null && updatedVersion2 == null)
                            {
                                updatedVersion2 = GetObjectVersion(realType, _object.GetKeys(), connection, transaction);
                                if(updatedVersion2 == null)
                                    throw new FxObjectDeletedException();
                            }

                            throw new FxObjectUpdatedException();
                        }
                    }
                }

                recordUpdatedLogs.Add(new FxRecordUpdatedEventArgs (FxDBOperation.RecordUpdated, _object));
            }
            catch
            {
                // Restores the pre-update version so a failed batch does not leave the object
                // claiming a version that was never stored.
                if(realInfo.ClassInfo.TopTableInfo.VersionProperty != null)
                    realInfo.ClassInfo.TopTableInfo.VersionProperty.SetValue(_object, oldVersion);
                throw;
            }
        }
        #endregion


        /// <summary>
        /// Returns the distinct values of one property among the records matching the filter,
        /// reading them from the server-wide distinct cache when a matching entry exists. Database
        /// reads check read access on the filter type. For properties that hold a type, values
        /// naming a class this user cannot read are dropped.
        /// </summary>
        public object[] SelectDistinct(FxFilter filter, string propertyName)
        {
            ArrayList values;
            DateTime dtIni;

            if(!FxFramework.Server.IsFxThread)
                return (object[]) FxFramework.Server.Invoke(new SelectDistinctDelegate(SelectDistinct), filter, propertyName);

            if(isDisposed)
                throw new FxSessionDisposedException();

            values = GetDistinctCacheValue(filter, propertyName);

            bool readFromDB = values == null;
            if (readFromDB)
            {
                dtIni = DateTime.Now;
                values = new ArrayList(); 

                FxServerClassSessionInfo classInfo = sessionReflector.GetClassSessionInfo(filter.Type);

                if(classInfo == null || (classInfo.AccessLevel & FxAccessLevel.ReadAccess) != FxAccessLevel.ReadAccess)
                    throw new FxException("!strExceptionSelectDenied", classInfo.ClassInfo.FxClassAttribute.CollectionName);


                using(FxDbConnection connection = FxFramework.Server.Database.GetConnection())
                {
                    FxClassPropertyInfo property = classInfo.GetFilterProperty(propertyName);

                    using (OleDbCommand command = classInfo.GetSelectDistinctCommand(filter, property))
                    {
                        command.Connection = connection.Connection;
                        
                        int nRecords = 0;
                        using(OleDbDataReader reader = FxDatabase.ExecuteReader(command))
                        {
                            while (reader.Read())
                            {
                                // Every row exposes the value under the column alias
                                // "DistinctValue", which the select-distinct command builder
                                // provides.
                                object r = property.InterpretDBValue(reader["DistinctValue"]);
                                if(property.IsType)
                                {
                                    FxServerClassSessionInfo clinfo = sessionReflector.GetClassSessionInfo((Type) r);
                                    if(clinfo == null || (clinfo.AccessLevel & FxAccessLevel.ReadAccess) != FxAccessLevel.ReadAccess)
                                        continue;
                                }

                                values.Add(r);
                                nRecords++;
                            }
                            Trace.WriteLineIf(FxFramework.Traces.TraceQueryExecution.TraceVerbose, "SQL: Reader: " + nRecords + " records read");
                        }
                    }
                }
                // Only slow queries are cached. A read taking 2.5 seconds is not stored; one
                // taking 3.2 seconds is. Entries are appended and never replaced here.
                if ((DateTime.Now - dtIni).TotalSeconds > 3) //Only enter if this time is bigger than this value, in order to optimize performance
                    FxFramework.Server.DistinctCache.Add(new FxDistinctCache(propertyName, filter, values));
            }

            return values.ToArray();
        }

        /// <summary>
        /// Scans the shared cache from the newest entry backwards, so the latest matching filter
        /// and property wins. The extra e &lt; Count guard lets the loop stop when the list shrinks
        /// during the scan, and any exception is traced and treated as a cache miss.
        /// </summary>
        private ArrayList GetDistinctCacheValue(FxFilter filter, string propertyName)
        {
            ArrayList al = null;
            try
            {
                for (int e = FxFramework.Server.DistinctCache.Count - 1; e >= 0 && e < FxFramework.Server.DistinctCache.Count; e--)
                {
                    if (FxFilter.FilterEquals(FxFramework.Server.DistinctCache[e].Filter, filter) &&
                        propertyName == FxFramework.Server.DistinctCache[e].PropertyName)
                    {
                        al = FxFramework.Server.DistinctCache[e].Value;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ERROR getting distinct value: " + ex.Message);
            }
            return al;
        }

        /// <summary>
        /// Convenience overload for a single integer key; it forwards to the array overload after
        /// the same thread and disposal checks.
        /// </summary>
        public FxObject SelectObject(Type type, int key, Type returnedType)
        {
            if(!FxFramework.Server.IsFxThread)
                return (FxObject) FxFramework.Server.Invoke(new SelectObjectKeyDelegate(SelectObject), type, key, returnedType);

            if(isDisposed)
                throw new FxSessionDisposedException();

            return SelectObject(type, new object[]{key}, returnedType);
        }

        /// <summary>
        /// Returns the object with the given keys, trying the framework cache first. On a miss it
        /// builds an equality filter on each non-collection key field of the top table, taking keys
        /// in DBFields order, so the array must list keys in that order and have at least that many
        /// items. Zero or several matches are traced, and the first match or null is returned.
        /// </summary>
        public FxObject SelectObject(Type type, object[] keys, Type returnedType)
        {

            if(!FxFramework.Server.IsFxThread)
                return (FxObject) FxFramework.Server.Invoke(new SelectObjectKeysDelegate(SelectObject), type, keys, returnedType);

            if(isDisposed)
                throw new FxSessionDisposedException();

            FxObject result;
            if(!FxFramework.Framework.FrameworkCache.GetFxObject(type, keys, returnedType, out result))
            {
            FxFilter filter = new FxFilter(type);

            FxServerClassSessionInfo classInfo = sessionReflector.GetClassSessionInfo(type);

            if(classInfo == null || (classInfo.AccessLevel & FxAccessLevel.ReadAccess) != FxAccessLevel.ReadAccess)
                throw new FxException("!strExceptionSelectDenied", classInfo.ClassInfo.FxClassAttribute.CollectionName);


            if(classInfo.ClassInfo != null && classInfo.ClassInfo.TopTableInfo != null)
            {

                int n = 0;
                foreach(FxClassPropertyInfo p in classInfo.ClassInfo.TopTableInfo.DBFields)
                    if (!p.IsCollection && p.IsKey)
                        filter.AddCondition(p.Property.Name, FxOperator.IsEqualTo, keys[n++]);
                // With no returned type, the record is first read as the top-table class. If its
                // real type is that class, the object is used as is; otherwise the real type is
                // remembered and the record is read again below as that type. The recursive call
                // passes a non-null type, so it recurses only once.
                if(returnedType == null)
                {
                    Type classType = classInfo.ClassInfo.TopTableInfo.ClassType;
                    FxObject objret = SelectObject(type, keys, classType);

                    if(objret != null)
                        if (objret.RealObjectType == classType)
                            result = objret;
                        else
                            returnedType = objret.RealObjectType;
                }
                if(returnedType != null)
                {
                    FxObject[] result1 = SelectObjects(filter, returnedType, 0, 0);

                    if(result1.Length != 1)
                        Trace.WriteLine("Couldn't read " + new FxReference(type, keys));

                    result = result1.Length < 1 ? null : result1[0];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Yields the current thread through FxFramework.SleepCurrentThread once maxSecondsworking
        /// seconds have passed since lastRefresh, and returns the new timestamp the caller must
        /// keep. Otherwise it returns lastRefresh unchanged.
        /// </summary>
        private DateTime CheckSecondsWorking(DateTime lastRefresh)
        {
            if ((DateTime.Now - lastRefresh).TotalSeconds >= maxSecondsworking)
            {
                FxFramework.SleepCurrentThread();
                lastRefresh = DateTime.Now;
            }
            return lastRefresh;
        }
        /// <summary>
        /// Reads the objects matching the filter as instances of returnedType, with optional
        /// paging. When numObjects is 0 or less, all records are read and start is ignored.
        /// Otherwise records before start are skipped and reading stops after numObjects; start 10
        /// with numObjects 5 returns records 10 to 14. Records that fail to load are traced and
        /// left out.
        /// </summary>
        public FxObject[] SelectObjects(FxFilter filter, Type returnedType, int start, int numObjects)
        {
            DateTime bte = DateTime.Now;
            DateTime checkSeconds = DateTime.Now;

            if(FxFramework.Traces.TraceSelects)
            {
                Trace.WriteLine((FxFramework.IsServer? "Server" : "Client") + ": " + bte.ToLongTimeString() + ": FxSession.SelectObjects: Begin. Type: " + (filter != null && filter.Type != null ? filter.Type.ToString() : "NULL"));
                Trace.Indent();
            }

            FxObject[] result = null;

            if(!FxFramework.Server.IsFxThread)
                result = (FxObject []) FxFramework.Server.Invoke(new SelectObjectsDelegate(SelectObjects), filter, returnedType, start, numObjects);
            else
            {
                if(isDisposed)
                    throw new FxSessionDisposedException();

                // Without a returned type, a class with no descendants reads as itself. Otherwise
                // the query is first run as the top-table type: if the first object is complete,
                // that result is returned; if it is an excerpt, the query repeats with its real
                // type; if nothing is found, the filter type is used.
                if(returnedType == null)
                {
                    FxClassInfo info = FxFramework.Framework.Reflector.GetClassInfo(filter.Type);
                    if (info.DescendantClasses.Count <= 0)
                        returnedType = filter.Type;
                    else
                    {
                        FxObject[] removeExcerpts = SelectObjects(filter, info.TopTableInfo.ClassType, start, numObjects);
                        if(removeExcerpts.Length > 0)
                            if(!removeExcerpts[0].IsExcerpt)
                                result = removeExcerpts;
                            else
                                returnedType = removeExcerpts[0].RealObjectType;
                        else
                            returnedType = filter.Type;
                    }
                }
                if(result == null)
                {
                    ArrayList objects = new ArrayList();				
                    FxServerClassSessionInfo classSessionInfo = sessionReflector.GetClassSessionInfo(filter.Type);
                    FxServerClassSessionInfo eventClassSessionInfo = sessionReflector.GetClassSessionInfo(returnedType);

                    if(classSessionInfo == null || (classSessionInfo.AccessLevel & FxAccessLevel.ReadAccess) != FxAccessLevel.ReadAccess)
                        throw new FxException("!strExceptionSelectDenied", classSessionInfo.ClassInfo.FxClassAttribute.CollectionName);

                    bool removeAll = false;
                    object currentCollectionName = null;

                    using(FxDbConnection connection = FxFramework.Server.Database.GetConnection())
                    {
                        using(OleDbCommand command = classSessionInfo.GetSelectCommand(filter, eventClassSessionInfo))
                        {
                            command.Connection = connection.Connection;
                            int nRecords = 0;
                            int nReadRecords = 0;
                            using(OleDbDataReader reader = FxDatabase.ExecuteReader(command))
                            {
                                while (reader.Read())
                                {
                                    // Checked at records 0, 1000, 2000 and so on, so a long read
                                    // yields the thread at most once per second.
                                    if (nRecords % 1000 == 0) //Only enter 1/1000 this in order to optimize performance
                                        checkSeconds = CheckSecondsWorking(checkSeconds);
                                    if (numObjects <= 0 || nRecords >= start)
                                    {
                                        try
                                        {
                                            ConstructorInfo ci = eventClassSessionInfo.ClassInfo.DeserializationConstructor;
                                            // The deserialization constructor is invoked with two
                                            // null arguments; field values are filled in from the
                                            // reader below.
                                            FxObject newObject = (FxObject) ci.Invoke (new object[] {null, null});
                                            if(eventClassSessionInfo.ClassInfo.TypeProperty != null)
                                            {
                                                currentCollectionName = reader[eventClassSessionInfo.ClassInfo.TypeProperty.FieldName];
                                                Type rt = (Type) eventClassSessionInfo.ClassInfo.TypeProperty.InterpretDBValue(currentCollectionName);
                                                // Rows whose stored type differs from the filter
                                                // type are kept only if this user can read that
                                                // type. The continue skips both counters, so a
                                                // skipped row counts neither toward start nor toward
                                                // numObjects.
                                                if(!rt.Equals(filter.Type))
                                                {
                                                    FxServerClassSessionInfo clinfo = sessionReflector.GetClassSessionInfo(rt);
                                                    if(clinfo == null || (clinfo.AccessLevel & FxAccessLevel.ReadAccess) != FxAccessLevel.ReadAccess)
                                                        continue;
                                                }
                                            }
                                            newObject.SetClassSessionInfo(classSessionInfo);
                                            eventClassSessionInfo.ReadObject(newObject, reader);

                                            objects.Add(newObject);
                                        }
                                        catch(Exception ex4)
                                        {
                                            if (currentCollectionName != null && !string.IsNullOrEmpty(currentCollectionName.ToString()) 
                                                && currentCollectionName.ToString().Contains("############"))
                                                removeAll = true;
                                            System.Diagnostics.Trace.WriteLine("Exception reading record: " + ex4.Message);
                                        }
                                        // Counts rows taken within the page, including rows that
                                        // failed to load, so failed rows still use up numObjects.
                                        nReadRecords++;
                                    }
                                    nRecords++;
                                    if (numObjects > 0 && nReadRecords >= numObjects)
                                        break;
                                }
                                Trace.WriteLineIf(FxFramework.Traces.TraceQueryExecution.TraceVerbose, "SQL: Reader: " + nReadRecords + " records read");
                                // A large result sets the server's SendingManyData flag, which
                                // stays set until a client calls BigAmountOfDataReceived.
                                if (nReadRecords >= AmountOfData)
                                    FxFramework.Server.SendingManyData = true;
                            }
                        }
                    }

                    // Set when a failing row's stored type column contains the marker text; rows
                    // of the filter type whose Name contains that text are then deleted, without a
                    // transaction. Failures are only traced.
                    if (removeAll)
                    {
                        //At least try to remove bad objects
                        try
                        {
                            FxFilter filterDeleted = new FxFilter(filter.Type);
                            filterDeleted.AddCondition("Name", FxOperator.Contains, "############");
                            using (FxDbConnection connection = FxFramework.Server.Database.GetConnection())
                            {
                                FxClassInfo topClassInfo = classSessionInfo.ClassInfo.TopTableInfo;
                                FxServerClassSessionInfo topClassSessionInfo = sessionReflector.GetClassSessionInfo(topClassInfo);

                                using (OleDbCommand deleteCommand = topClassSessionInfo.GetDeleteCommand(filterDeleted))
                                {
                                    deleteCommand.Connection = connection.Connection;
                                    FxDatabase.ExecuteNonQuery(deleteCommand);
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            System.Diagnostics.Trace.WriteLine("Error trying to remove bad fields from database: " + ex2.Message);
                        }
                    }

                    // ToArray(returnedType) creates an array of that element type, so the cast to
                    // FxObject[] relies on array covariance and needs returnedType to derive from
                    // FxObject.
                    result = (FxObject[]) objects.ToArray(returnedType);
                }
            }

            if(FxFramework.Traces.TraceSelects)
            {
                Trace.Unindent();
                DateTime end = DateTime.Now;
                TimeSpan dif = end-bte;
                Trace.WriteLine((FxFramework.IsServer? "Server" : "Client") + ": " + end.ToLongTimeString() + ": FxSession.SelectObjects: End: " + dif.ToString() + ". Type: " + (filter != null && filter.Type != null ? filter.Type.ToString() : "NULL"));
                if (result != null && filter != null)
                    Trace.WriteLine("(" + result.Length + ") (" + filter.Type + ")" + "Start sending list from server: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,FF"));
            }

            return result;
        }

        /// <summary>
        /// One-way acknowledgement from a client that clears the flag set when a large result was
        /// sent.
        /// </summary>
        [OneWay]
        public void BigAmountOfDataReceived()
        {
            FxFramework.Server.SendingManyData = false;
        }
		
        /// <summary>
        /// Returns the key values of every record matching the filter, one object[] per record,
        /// with keys in the order of the top table's DBFields. The delete methods use it to know
        /// what they are about to remove. Like SelectObjects, it yields the thread during long
        /// reads.
        /// </summary>
        private object[][] SelectObjectKeys(FxFilter filter)
        {
            DateTime lastRefresh = DateTime.Now;
            List<object[]> objects = new List<object[]>();

            if(isDisposed)
                throw new FxSessionDisposedException();

            FxServerClassSessionInfo classInfo = sessionReflector.GetClassSessionInfo(filter.Type);
            StringBuilder select = new StringBuilder();
            List<FxClassPropertyInfo> keys = new List<FxClassPropertyInfo>();

            foreach(FxClassPropertyInfo field in classInfo.ClassInfo.TopTableInfo.DBFields)
                if(field.IsKey)
                {
                    if(select.Length > 0)
                        select.Append(", ");

                    // Each key column is qualified with the class's table name and bracket-quoted,
                    // giving "[T].[A], [T].[B]" for two keys; reader columns are then read by
                    // position in that same order.
                    select.Append("[" + classInfo.ClassInfo.TableName + "].[" + field.FieldName + "]");
                    keys.Add(field);
                }

            using(FxDbConnection connection = FxFramework.Server.Database.GetConnection())
            {
                using(OleDbCommand command = classInfo.GetSelectCommand(filter, select.ToString(), classInfo, false))
                {
                        command.Connection = connection.Connection;
	
                    using(OleDbDataReader reader = FxDatabase.ExecuteReader(command))
                    {
						
                        int nRecords = 0;
                        while (reader.Read())
                        {
                            if (nRecords % 1000 == 0) //Only enter 1/1000 this in order to optimize performance
                                lastRefresh = CheckSecondsWorking(lastRefresh);

                            object[] keyValues = new object[keys.Count];
                            for(int i=0; i<keys.Count; i++)
                                keyValues[i] = keys[i].InterpretDBValue(reader.GetValue(i));
                            objects.Add(keyValues);
                            nRecords++;
                        }
                        Trace.WriteLineIf(FxFramework.Traces.TraceQueryExecution.TraceVerbose, "SQL: Reader: " + nRecords + " records read");
                    }
                }
            }
            return objects.ToArray();
        }
        #endregion

        #region Database maintenance
        /// <summary>
        /// Compaction and repair run on the Fx thread and block the remote caller until they
        /// finish.
        /// </summary>
        public void CompactDatabase()
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new VoidDelegate(CompactDatabase));
                return;
            }

            FxFramework.Server.Database.Compact();
        }

        public void RepairDatabase()
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new VoidDelegate(RepairDatabase));
                return;
            }

            FxFramework.Server.Database.Repair();
        }

        /// <summary>
        /// One-way and not routed to the Fx thread, so it reaches the database while RepairDatabase
        /// is still running there.
        /// </summary>
        [OneWay]
        public void CancelRepairDatabase()
        {
            Trace.WriteLine("User want to cancel repair database process");
            FxFramework.Server.Database.CancelRepair();
        }

        public void DeleteDatabaseBackupFile()
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new VoidDelegate(DeleteDatabaseBackupFile));
                return;
            }

            FxFramework.Server.Database.DeleteBackupFile();
        }

        /// <summary>
        /// Calls the database directly on the current thread, without the Fx-thread switch the
        /// neighbouring methods use.
        /// </summary>
        public void CopyDatabaseDataFile(string targetFile)
        {
            FxFramework.Server.Database.CopyDataFile(targetFile);
        }

        /// <summary>
        /// Runs synchronously on the Fx thread. CancelCopyDatabase, being one-way and unrouted, is
        /// the way to interrupt it from another call.
        /// </summary>
        public void CopyDatabase(string targetDir)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new CopyDatabaseDelegate(CopyDatabase), targetDir);
                return;
            }

            FxFramework.Server.Database.Copy(targetDir);
        }

        public delegate void CopyDatabaseDelegate(string targetDir);

        [OneWay]
        public void CancelCopyDatabase()
        {
            Trace.WriteLine("User want to cancel copy database to other folder");
            FxFramework.Server.Database.CancelCopy();
        }

        /// <summary>
        /// Only starts the size check on the server; the result is read later through
        /// DatabaseInformation.
        /// </summary>
        public void RefreshDatabaseInformation(bool checkAll)
        {
            FxFramework.Server.BeginCheckDatabaseSize(checkAll);
        }

        public delegate void RefreshDatabaseInformationDelegate(bool checkAll);
        #endregion

        #region Populate database

        public void PopulateDatabase()
        {
        }

        #endregion

        #region Login management

        /// <summary>
        /// Only system identities get a login event. Its name and description are localized from
        /// string keys, the description taking the event's DateAndTime, and it is saved
        /// immediately.
        /// </summary>
        public void CreateLoginEvent()
        {
            if(identity.IsSystem)
            {
                loginEvent = new FxLoginEvent();
                loginEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralFxLoginEventEnter");
                loginEvent.UserName = identity.UserName;
                loginEvent.Description = FxFramework.Framework.Translator.GetLocalizedString(
                    "!strGeneralFxLoginEventEnterDescription", loginEvent.DateAndTime);
                loginEvent.Save();
            }
        }

        /// <summary>
        /// Completes the login event saved earlier with a logout time and an exit description. It
        /// does nothing if no event was created or if the event is already marked deleted. Update
        /// failures are swallowed so session shutdown is not interrupted.
        /// </summary>
        public void CloseLoginEvent()
        {
            if(identity.IsSystem && loginEvent != null && !loginEvent.Deleted)
            {
                loginEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralFxLoginEventExit");
                loginEvent.LogoutDateTime = FxFramework.Framework.GetServerDateTime();
                loginEvent.Description = 
                    FxFramework.Framework.Translator.GetLocalizedString(
                    "!strGeneralFxLoginEventExitDescription", loginEvent.DateAndTime, loginEvent.LogoutDateTime);
                try
                {
                    loginEvent.Update();
                }
                catch //Maybe login datetime was deleted
                {
                }
            }
        }
        #endregion

        #region Session disposal

        /// <summary>
        /// Add and remove are synchronized on the instance so subscribers can attach from several
        /// threads; the handlers run from Dispose(true).
        /// </summary>
        internal event EventHandler Disposed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { bg += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { bg -= value; }
        }

        public bool IsDisposed
        {
            get
            {
                return isDisposed;
            }
        }

        /// <summary>
        /// One-way. The first call is handed off asynchronously to the framework's Fx thread and
        /// performs the disposal there; any later call only traces a message.
        /// </summary>
        [OneWay]
        public void Dispose()
        {
            if(!isDisposed)
            {
                if(!FxFramework.Framework.IsFxThread)
                {
                    FxFramework.Framework.BeginInvoke(new VoidDelegate(Dispose));
                    return;
                }

                Trace.WriteLine("Disposing of session for user " + identity.UserName);
                Dispose(true);
            }
            else
                Trace.WriteLine("Trying to dispose more than one time FxSession");
        }

        /// <summary>
        /// Subscribers are notified and finalization is suppressed only on explicit disposal. The
        /// finalizer path just marks the session disposed, so later calls throw
        /// FxSessionDisposedException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(bg != null)
                    bg(this, EventArgs.Empty);
                GC.SuppressFinalize(this);
            }
            isDisposed = true;
        }

        ~FxSession()
        {
            Trace.WriteLine("Finalizing session");
            Dispose(false);
        }
        #endregion

        #region LifeTime
        /// <summary>
        /// In Local mode it returns null, which .NET Remoting treats as an unlimited lifetime.
        /// Otherwise it applies the framework's initial, renew-on-call and sponsorship timeouts,
        /// which can only be set while the lease is still in the Initial state.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease = null;
            if (FxFramework.Framework.ExecutionMode != FxExecutionModes.Local)
            {
                lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
                if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
                {
                    lease.InitialLeaseTime = FxFramework.InitialLeaseTime;
                    lease.RenewOnCallTime = FxFramework.RenewLeaseTime;
                    lease.SponsorshipTimeout = FxFramework.SponsorshipTimeout;
                }
            }
            return lease;
        }

        /// <summary>
        /// Disposes the session when its remoting lease has expired; it does nothing in Local mode
        /// or when there is no lease.
        /// </summary>
        protected internal virtual void CheckLease()
        {
            if (FxFramework.Framework.ExecutionMode != FxExecutionModes.Local)
            {
                System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)GetLifetimeService();
                if (lease != null)
                    if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Expired)
                    {
                        Trace.WriteLine("Dispose session, lease expired");
                        Dispose();
                    }
            }
        }

        #endregion
        #endregion

        #region Server management methods

        /// <summary>
        /// Unlike most members, these settings pass-throughs either skip the Fx-thread switch or
        /// use BeginInvoke, which returns before the work has run.
        /// </summary>
        public void WriteStartupSettings()
        {
            FxFramework.Server.WriteStartupSettings();
        }

        public void WriteDatabaseSettings()
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new VoidDelegate(WriteDatabaseSettings));
                return;
            }
            FxFramework.Framework.WriteDatabaseSettings(FxFramework.Server, null);
        }

        public string GetServerApplicationDataPath()
        {
            if(!FxFramework.Server.IsFxThread)
                return (string) FxFramework.Server.Invoke(new GetServerApplicationDataPathDelegate(GetServerApplicationDataPath));

            return FxFramework.Server.ApplicationDataPath;
        }
        public delegate string GetServerApplicationDataPathDelegate();
        /// <summary>
        /// Assigns only when the value differs, so an unchanged path does not trigger the server
        /// property's setter.
        /// </summary>
        public void SetServerApplicationDataPath(string strValue)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new SetServerApplicationDataPathDelegate(SetServerApplicationDataPath), strValue);
                return;
            }
            if(FxFramework.Server.ApplicationDataPath != strValue)
                FxFramework.Server.ApplicationDataPath = strValue;
        }

        public string GetComputerServerName()
        {
            if(!FxFramework.Server.IsFxThread)
                return (string) FxFramework.Server.Invoke(new GetComputerServerNameDelegate(GetComputerServerName));

            return FxFramework.Server.ComputerName;
        }
        public delegate string GetComputerServerNameDelegate();
        /// <summary>
        /// Same change-only assignment as the application data path.
        /// </summary>
        public void SetComputerServerName(string strValue)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new SetComputerServerNameDelegate(SetComputerServerName), strValue);
                return;
            }
            if(FxFramework.Server.ComputerName != strValue)
                FxFramework.Server.ComputerName = strValue;
        }

        /// <summary>
        /// Read and written directly on the calling thread; the setter writes only on change.
        /// </summary>
        public string ServerName
        {
            get
            {
                return FxFramework.Server.ServerName;
            }

            set
            {
                if(FxFramework.Server.ServerName != value)
                    FxFramework.Server.ServerName = value;
            }
        }

        public FxExecutionModes ExecutionMode
        {
            get
            {
                return FxFramework.Server.ExecutionMode;
            }
            set
            {
                FxFramework.Server.ExecutionMode = value;
            }
        }

        public string DatabaseStringBuffer
        {
            get
            {
                return FxFramework.Server.DatabaseStringBuffer;
            }
            set
            {
                FxFramework.Server.DatabaseStringBuffer = value;
            }
        }


        /// <summary>
        /// Copies the workstation name, maximum database size and KeepVAVInMonitor from the server
        /// into a new data object on the Fx thread.
        /// </summary>
        public virtual FxSessionCommonData GetSessionCommonData()
        {
            if(!FxFramework.Server.IsFxThread)
                return (FxSessionCommonData) FxFramework.Server.Invoke(new GetSessionCommonDataDelegate(GetSessionCommonData));

            FxSessionCommonData result = new FxSessionCommonData();

            result.WorkstationName = FxFramework.Server.WorkstationName;
            result.MaximumDatabaseSize = FxFramework.Server.MaximumDatabaseSize;
            result.KeepVAVInMonitor = FxFramework.Server.KeepVAVInMonitor;

            return result;
        }
        public delegate FxSessionCommonData GetSessionCommonDataDelegate();

        /// <summary>
        /// Writes the same three values back and then raises the server's change notification,
        /// which fires even if no value actually changed.
        /// </summary>
        public virtual void SetSessionCommonData(FxSessionCommonData sessionCommonData)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new SetSessionCommonDataDelegate(SetSessionCommonData), sessionCommonData);
                return;
            }
            FxFramework.Server.WorkstationName = sessionCommonData.WorkstationName;
            FxFramework.Server.MaximumDatabaseSize = sessionCommonData.MaximumDatabaseSize;
            FxFramework.Server.KeepVAVInMonitor = sessionCommonData.KeepVAVInMonitor;

            FxFramework.Server.FireSessionCommonDataChanges();
        }

        /// <summary>
        /// Only a different connection string is assigned to the database object.
        /// </summary>
        public void SetDatabaseConnectionString(string connectionStr)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new SetDatabaseConnectionStringDelegate(SetDatabaseConnectionString), connectionStr);
                return;
            }
            if(FxFramework.Server.Database.ConnectionString != connectionStr)
                FxFramework.Server.Database.ConnectionString = connectionStr;
        }

        public string GetDatabaseConnectionString()
        {
            if(!FxFramework.Server.IsFxThread)
                return (string) FxFramework.Server.Invoke(new GetDatabaseConnectionStringDelegate(GetDatabaseConnectionString));
            return FxFramework.Server.Database.ConnectionString;
        }
            
        
        /// <summary>
        /// The setter builds a CultureInfo from the name, so an unknown culture name throws
        /// CultureNotFoundException before anything is assigned.
        /// </summary>
        public string CultureServer
		{ 
			get
			{
                return FxFramework.Server.DBCulture.Name;
			}
			set
			{
                FxFramework.Server.DBCulture = new CultureInfo(value);
			}
		} 

        public string GetServerLanguage()
        {
            if(!FxFramework.Server.IsFxThread)
                return (string) FxFramework.Server.Invoke(new GetServerLanguageDelegate(GetServerLanguage));

            return FxFramework.Server.AppLanguage;
        }
        public void SetServerLanguage(string strValue)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new SetServerLanguageDelegate(SetServerLanguage), strValue);
                return;
            }
            FxFramework.Server.AppLanguage = strValue;
        }

        /// <summary>
        /// Stored only; nothing else in this class reads it.
        /// </summary>
        public FxFramework FrameworkReference
        {
            get
            {
                return frameworkReference;
            }
            set
            {
                if(frameworkReference != value)
                    frameworkReference = value;
            }
        }

        /// <summary>
        /// Hands the information to the framework asynchronously with a null session argument; the
        /// caller does not learn when it has been delivered.
        /// </summary>
        public void SendInformationToServer(FxInformation info)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new SendInformationToServerDelegate (SendInformationToServer), info);
                return;
            }
            FxFramework.Framework.SendInformationToSession(info, null);
        }

        /// <summary>
        /// Same as SendInformationToServer, but passes the permission types so delivery is limited
        /// by them.
        /// </summary>
        public void SendPrivilegedInformationToServer(FxInformation info, Type[] permissions)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new SendPrivilegedInformationToServerDelegate(SendPrivilegedInformationToServer), info, permissions);
                return;
            }
            FxFramework.Framework.SendPrivilegedInformationToSession(info, null, permissions);
        }

        public Hashtable IndexedStrings
        {
            get
            {
                return indexedStrings;
            }
            set
            {
                indexedStrings = value;
            }
        }

        /// <summary>
        /// Copies the reference to the server framework session's string table, not the entries, so
        /// both sessions share one Hashtable.
        /// </summary>
        public void LoadStringResourceFromServer()
        {
            IndexedStrings = FxFramework.Server.FrameworkSession.IndexedStrings;
        }

        public TraceListener LogFileTraceWriter
        {
            get
            {
                return FxFramework.Server.LogFileTraceWriter;
            }
        }
        internal TraceListener ConsoleWindowTraceWriter
        {
            get
            {
                return FxFramework.Server.ConsoleWindowTraceWriter;
            }
        }

        public virtual void HaltService()
        {
        }

        /// <summary>
        /// Returns the clock of the process hosting this object, which, for a remote proxy, is the
        /// server's clock.
        /// </summary>
        public DateTime GetServerDateTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Fails of login by bad username and/or password
        /// </summary>
        public int ConsecutiveFails
        {
            get
            {
                return consecutiveFails;
            }
            set
            {
                consecutiveFails = value;
            }
        }
        /// <summary>
        /// The disposal check runs on the calling thread and its exception goes back to the caller.
        /// The call is then made synchronously on the Fx thread, although remote callers do not
        /// wait because the method is one-way.
        /// </summary>
        [OneWay]
        public void ExecuteOrStopPatrolNow(bool executePatrol, FxReference patrol)
        {
            if (isDisposed)
                throw new FxSessionDisposedException();

            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new ExecuteOrStopPatrolNowDelegate(ExecuteOrStopPatrolNow), executePatrol, patrol);
                return;
            }
            FxFramework.Server.ExecuteOrStopPatrolNow(executePatrol, patrol);
        }
        
        /// <summary>
        /// Casts the framework to FxServer, so it throws InvalidCastException when the framework is
        /// not a server instance.
        /// </summary>
        [OneWay]
        public void RequestReceived(int requestKey)
        {
            FxServer server = (FxServer)FxFramework.Framework;
            server.RequestReceived(requestKey);
        }

        public virtual void SetMonitorVAVState(FxMonitorVAVState monitorVAVState)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new SetMonitorVAVStateDelegate(SetMonitorVAVState), monitorVAVState);
                return;
            }
            FxFramework.Server.MonitorVAVState = monitorVAVState;
        }
        [OneWay]
        public void DownloadVideo(FxReference unit, int downloadVideoState, bool cancel, DateTime initDownload, DateTime endDownload)
        {           
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new DownloadVideoDelegate(DownloadVideo), unit, downloadVideoState, cancel, initDownload, endDownload);
                return;
            }
            FxFramework.Server.DownloadVideo(unit, downloadVideoState, cancel, initDownload, endDownload);
        }

        /// <summary>
        /// The base session reports every unit as disconnected; derived sessions may override this.
        /// </summary>
        public virtual bool IsUnitConnected(FxReference unit)
        {
            return false;
        }
        /// <summary>
        /// Static threshold shared by all sessions. SelectObjects sets SendingManyData when one
        /// read returns at least this many objects, and every session constructor overwrites it
        /// from configuration.
        /// </summary>
        public static int AmountOfData = 50000;


        #endregion

        #region Delegates
        /// <summary>
        /// Each delegate matches the signature of the method it re-enters through Invoke or
        /// BeginInvoke, so the arguments passed there must follow the same order and types.
        /// </summary>
        public delegate void SetMonitorVAVStateDelegate(FxMonitorVAVState monitorVAVState);
        public delegate CymeNix.Framework.Database.FxDatabaseCommandResult UpdateDatabaseDelegate(CymeNix.Framework.Database.FxDatabaseCommand command, bool checkVersions);
        public delegate object[] SelectDistinctDelegate (FxFilter filter, string propertyName);
        public delegate FxObject SelectObjectKeyDelegate(Type type, int key, Type returnedType);
        public delegate FxObject SelectObjectKeysDelegate(Type type, object[] keys, Type returnedType);
        public delegate FxObject[] SelectObjectsDelegate(FxFilter filter, Type returnedType, int start, int numObjects);

        public delegate void DeleteObjectsByFilterDelegate(FxFilter filter);
        public delegate int DeleteEventObjectsByFilterDelegate(FxFilter filter, FxSession sender, bool removeAll);
        public delegate void VoidDelegate();
        public delegate string GetServerLanguageDelegate();
        public delegate void SetServerLanguageDelegate(string strValue);

        public delegate void SetSessionCommonDataDelegate(FxSessionCommonData sessionCommonData);
        
        public delegate string GetDatabaseConnectionStringDelegate();
        public delegate void SetDatabaseConnectionStringDelegate(string connectionStr);
        public delegate void SetServerApplicationDataPathDelegate(string strValue);
        public delegate void SetComputerServerNameDelegate(string strValue);

        public delegate DateTime GetServerDateTimeDelegate();
        public delegate void ExecuteOrStopPatrolNowDelegate(bool executePatrol, FxReference patrol);
        public delegate void DownloadVideoDelegate(FxReference unit, int downloadVideoState, bool cancel, DateTime initDownload, DateTime endDownload);
        public delegate void SendInformationToServerDelegate(FxInformation info);
        public delegate void SendPrivilegedInformationToServerDelegate(FxInformation info, Type[] permissions);
        #endregion
    }
}
