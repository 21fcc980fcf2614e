/*
 * Runs the server side of the framework. It opens the database, builds the reflection and security
 * data, records this server's identity, and tracks client sessions through weak references.
 * Changes and status values are pushed to non-system sessions by queuing ServerToClient on the
 * thread pool, while system sessions are handled in-process. A request sent with key -1 is
 * registered in a check list and resent by CheckServerToClientRequests until the client
 * acknowledges it through RequestReceived or its tries run out. FrameworkTick drives the periodic
 * work: lease checks, dropping disposed sessions, the watchdog restart, pending file deletion,
 * request rechecks, flushing queued record changes, and size and cache checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;

using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.Events;
using CymeNix.Framework.Objects;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;

namespace CymeNix.Framework
{	
	/// <summary>
	/// Much of its state is read and written both from FrameworkTick and from thread-pool runs
	/// started with BeginInvoke. That includes the session list, the check list and the queued
	/// changes. Plain bool flags keep a background job from starting again while its previous run
	/// is still marked active.
	/// </summary>
	public class FxServer: FxFramework
	{
		#region Fields
		/// <summary>
		/// Kept only to be written as the Database entry by WriteStartupSettings; it is set from
		/// outside through DatabaseStringBuffer.
		/// </summary>
		private string databaseStringBuffer;
		private FxDatabase database;
		private FxSecurityManager securityManager;

		/// <summary>
		/// Passed in by the constructor. When it is non-empty, VerifyServerIdentity skips both the
		/// computer-name prompt and the repair question.
		/// </summary>
		private string saveNotCorruptedData;
		/// <summary>
		/// A nesting counter rather than a flag. EnableLogging adds one and DisableLogging
		/// subtracts one, and FireDBUpdatedEvent writes log records only while the count is above
		/// zero, so logging starts off.
		/// </summary>
		private int loggingEnabled = 0;

		/// <summary>
		/// Holds one WeakReference per session created by GetNewSession, so the list alone does not
		/// keep a session alive. Entries are read through GetSession. Adds and removals lock
		/// SyncRoot, but most loops read it without the lock.
		/// </summary>
		private ArrayList sessions = new ArrayList();
		/// <summary>
		/// While true, each FrameworkTick also renews every session's remoting lease through
		/// RefreshLeaseSessions.
		/// </summary>
		private bool sendingManyData = false;
		/// <summary>
		/// Replaced in the constructor by the MaxSessionFails app setting, with 3 as the fallback
		/// passed to the conversion. CheckServerToClientRequests disposes a session once its
		/// ConsecutiveFails reaches this count.
		/// </summary>
		private int maxSessionFails = 3;

		#region Sessions
		private CheckSessionsDelegate checkSessionsDelegate = null;
		private AsyncCallback checkSessionsCallback = null;
		#endregion

		#region Check database size
		private CheckDatabaseSizeDelegate checkDatabaseSizeDelegate = null;
		private AsyncCallback checkDatabaseSizeCallback = null;
		/// <summary>
		/// Non-null while a CheckDatabaseSize run started by BeginCheckDatabaseSize is outstanding.
		/// CheckDatabaseSizeCallback clears it, so at most one such run is queued at a time.
		/// </summary>
		private IAsyncResult checkDatabaseSizeAsyncResult = null;
		/// <summary>
		/// Scaled by 2^20 in the size checks. With the default 2000 the threshold is 2000 &lt;&lt;
		/// 20 = 2,097,152,000 in the units of the summed file sizes.
		/// </summary>
		private int maximumDatabaseSize = 2000;
		#endregion

		#region Temperature Threshold
		private int temperatureThreshold = 55;
		#endregion

		/// <summary>
		/// When set, overrides what CurrentIdentity returns; null falls back to the framework
		/// session's identity.
		/// </summary>
		private FxIdentity currentIdentity = null;
		/// <summary>
		/// Cached copy of the stored server identity record. VerifyServerIdentity writes it as
		/// Opened, and Dispose writes it back as Closed.
		/// </summary>
		private FxServerIdentity serverIdentity = null;
		/// <summary>
		/// True only while RepairQuestion is running database.Repair; read through IsRepairingDB.
		/// </summary>
		private bool isRepairingDB = false;

		#region Checking requests
		/// <summary>
		/// Outstanding server-to-client requests keyed by the number from GetKey. The dictionary
		/// also serves as the lock object for the key counter and for every access to the list.
		/// </summary>
		private Dictionary<int, FxCheckRequestServerToClient> checkList = new Dictionary<int, FxCheckRequestServerToClient>();
		/// <summary>
		/// Makes an overlapping CheckServerToClientRequests run return at once without doing
		/// anything.
		/// </summary>
		private bool isCheckingServerToClientRequests = false;

		private CheckServerToClientRequestsDelegate checkServerToClientRequestsDelegate = null;
		private AsyncCallback checkRequestsToClientCallback = null;
		/// <summary>
		/// Non-null while a CheckServerToClientRequests run is queued. FrameworkTick starts a new
		/// run only when it is null, and CheckRequestsToClientCallback clears it.
		/// </summary>
		private IAsyncResult checkRequestsToClientAsyncResult = null;
		private AsyncCallback requestsToClientCallback = null;
		private ServerToClientDelegate serverToClientDelegate = null;
		#endregion

		#region Events
		/// <summary>
		/// Batches of record changes waiting to go to each non-system session. FireDBUpdatedEvent
		/// adds to it under a lock on this dictionary, and SendUpdatedObjectsToClients sends and
		/// clears it under the same lock.
		/// </summary>
		private Dictionary<FxSession, List<FxDBUpdatedEventData>> updatedObjectsToClients = new Dictionary<FxSession, List<FxDBUpdatedEventData>>();
		private bool isSendingUpdatedObjectsToClients = false;

		private SendUpdatedObjectsToClientsDelegate sendUpdatedObjectsToClientsDelegate = null;
		private AsyncCallback sendUpdatedObjectsToClientsCallback = null;
		#endregion

		private FxDatabaseInformation databaseInformation = null;
		/// <summary>
		/// Set by NotifyWhenDeleteAll. While it is true, each new DatabaseInformation is published
		/// with MaximumDatabaseSizeReached false and ExternalFilesSize -1.
		/// VerifyFilesAndFoldersToRemove clears it and starts a full size check.
		/// </summary>
		private bool notifyChanges = false;
		private bool isVerifingFilesAndFoldersToRemove = false;
		/// <summary>
		/// Uses the send-updated-objects delegate type because both target methods take no
		/// arguments and return nothing.
		/// </summary>
		private SendUpdatedObjectsToClientsDelegate verifyFilesAndFoldersToRemoveDelegate = null;
		private AsyncCallback verifyFilesAndFoldersToRemoveCallback = null;

		private FxDatabaseState databaseState;
		/// <summary>
		/// Set when VAVProcessPending turns true; the next SendUpdatedObjectsToClients run clears
		/// it and broadcasts the current value.
		/// </summary>
		private bool sendVAVProcessPendingValue;
		private bool vavProcessPending;

		private bool haveCriticalVersion;
		private int backUpPercent;
		private int repairPercent;
		private int deletePercent;

		private CultureInfo dBCulture;

		private object updateVersionListObj;

		#region Watchdog
		/// <summary>
		/// Seconds FrameworkTick allows between WatchDogCall calls before it restarts the watchdog
		/// service.
		/// </summary>
		private int maxSecondsToResetWatchdog = 300;
		/// <summary>
		/// Last time WatchDogCall ran, construction finished or a watchdog restart began;
		/// FrameworkTick measures elapsed time from here.
		/// </summary>
		private DateTime lastCall = DateTime.MinValue;
		#endregion
		
		private FxMonitorVAVState monitorVAVState;
		private int keepVAVInMonitor = 30;

		/// <summary>
		/// Next request key handed out by GetKey. It wraps to 0, so keys stay within 0 to 65534.
		/// </summary>
		private int requestIdKey = 0;
		#endregion

        
		#region Constructors and destructors
		/// <summary>
		/// Builds the server in a fixed order: thread check, delegates, message sink, database,
		/// framework session, reflection, security records and identity check. It throws
		/// FxChangingNotAllowException on a thread named "Client Thread" and otherwise names the
		/// current thread "Server Thread". The reflector must exist before the security loop reads
		/// its classes. VerifyServerIdentity runs last, with the database open, and may throw
		/// FxException to abort start-up.
		/// </summary>
		public FxServer(Type translatorType, Type sessionType, string connectionString, Type splashWindowType, string applicationName, string applicationDescription, string distributorName, bool installMode, string licenseOwner, FxExecutionModes executionMode, string saveNotCorruptedData):
			base(translatorType, splashWindowType, applicationName, applicationDescription, distributorName, installMode, licenseOwner)
		{
			if(Thread.CurrentThread.Name == "Client Thread")
			{
                throw new FxChangingNotAllowException();
			}
			else if(Thread.CurrentThread.Name != "Server Thread")
			{
				Thread.CurrentThread.Name = "Server Thread";
			}
			this.saveNotCorruptedData = saveNotCorruptedData;
			this.maxSessionFails = FxStringOperation.ConvertStringToInt(ConfigurationManager.AppSettings["MaxSessionFails"], 3); ;
			CreateSyncControl();
			#region Create delegates
			// Every asynchronous job goes through these delegates and callbacks, so they are built
			// before anything can tick or create a session.
			serverToClientDelegate = new ServerToClientDelegate(ServerToClient);
			checkServerToClientRequestsDelegate = new CheckServerToClientRequestsDelegate(CheckServerToClientRequests);
			checkDatabaseSizeDelegate = new CheckDatabaseSizeDelegate(CheckDatabaseSize);
			requestsToClientCallback = new AsyncCallback(RequestsToClientCallback);
			checkRequestsToClientCallback = new AsyncCallback(CheckRequestsToClientCallback);
			checkDatabaseSizeCallback = new AsyncCallback(CheckDatabaseSizeCallback);
			sendUpdatedObjectsToClientsDelegate = new SendUpdatedObjectsToClientsDelegate(SendUpdatedObjectsToClients);
			sendUpdatedObjectsToClientsCallback = new AsyncCallback(SendUpdatedObjectsToClientsCallback);
			verifyFilesAndFoldersToRemoveDelegate = new SendUpdatedObjectsToClientsDelegate(VerifyFilesAndFoldersToRemove);
			verifyFilesAndFoldersToRemoveCallback = new AsyncCallback(VerifyFilesAndFoldersToRemoveCallback);

			checkSessionsDelegate = new CheckSessionsDelegate(this.CheckSessions);
			checkSessionsCallback  = new AsyncCallback(CheckSessionsCallback);
			#endregion
			InitTracing(false);
			// Only Server and StandAlone pick a message implementation here; other modes keep
			// whatever ApplicationMessages already holds.
			if(executionMode == FxExecutionModes.Server)
			{
				ApplicationMessages = new FxServerMessages();
			}
			else if(executionMode == FxExecutionModes.StandAlone)
			{
				ApplicationMessages = new FxStandAloneMessages();
			}
			// Install mode creates the database; any other start opens an existing one.
			this.database = new FxDatabase(connectionString, (installMode? FxDatabaseOpenMode.Create: FxDatabaseOpenMode.Open));

			this.ApplicationDataPath = database.DatabasePath;
			if(installMode)
            {
                try
                {
                    // In install mode the data file is copied once, to the same name with
                    // extension ".old3_0". An existing copy is never overwritten, and a copy error
                    // is only traced, so installation goes on.
                    string backupV30FileName = System.IO.Path.ChangeExtension(database.DataFile, ".old3_0");
                    if(!System.IO.File.Exists(backupV30FileName))
                    {
                        System.IO.File.Copy(database.DataFile, backupV30FileName, false);
                    }
                }
                catch(System.Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error copying 3.0 backup database: " + ex.Message);
                }
            }
			// The framework's own session goes through GetNewSession with a null user, so it is
			// also tracked in the sessions list.
			SetFrameworkSession(GetNewSession(sessionType, null));

			Reflector = new FxReflector();
			Reflector.Reflect(true, false, installMode);
			// Signalled right after Reflect, so code waiting on this event finds Reflector filled
			// in.
			FrameWorkReflectorConstructed.Set();

			securityManager = new FxSecurityManager();
			// Verificar si existe el objeto de seguridad
			foreach(FxClassInfo fxClassInfo in FxFramework.Server.Reflector.Classes)
			{
				// In install mode, a security object is asserted for each table class derived from
				// FxDBObject. In every mode, classes derived from FxPermission get a permission
				// record. Because of the else-if, a class that matched the first test is not
				// checked against the second.
				if(installMode && fxClassInfo.IsTable && fxClassInfo.ClassType.IsSubclassOf(typeof(FxDBObject)))
				{
					Security.FxSecurityObject.AssertExistence(fxClassInfo.FxClassAttribute.ObjectName, fxClassInfo.FxClassAttribute.ClassDescription, fxClassInfo.ClassType);
				}
				else if(fxClassInfo.ClassType.IsSubclassOf(typeof(FxPermission)))
				{
					Security.FxSecurityPermission.AssertExistence(fxClassInfo.FxClassAttribute.ObjectName, fxClassInfo.FxClassAttribute.ClassDescription, fxClassInfo.ClassType, fxClassInfo.FxClassAttribute.Category);
				}
			}
			// In install mode, also ensures the default administrators group and administrator
			// user exist with the reflected permissions.
			if(installMode)
			{
				// creacion de Grupo Administrador y Usuario Administrator
				Security.FxSecurityGroupUser.AssertExistence(DefaultGroup.Administrators, DefaultUsers.Administrator, Reflector.Permissions);
			}

			// The handler saves unhandled exceptions as events when tracing asks for it.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			// Runs after reflection and security setup because it reads and writes
			// FxServerIdentity records and may show dialogs.
			VerifyServerIdentity(saveNotCorruptedData);
			CreateSyncControl();
			// Starts the watchdog clock at the end of construction, so the first restart can only
			// come after maxSecondsToResetWatchdog seconds without WatchDogCall.
			this.lastCall = DateTime.Now;
		}
		#region Destructor
		/// <summary>
		/// Writes the stored identity back as Closed first, while the database is still open, then
		/// disposes the security manager and the database. On the next start, VerifyServerIdentity
		/// treats a record still marked Opened as a bad close.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				if (disposing)
				{
					if (this.serverIdentity != null)
					{
						FxServerIdentity editClone = (FxServerIdentity)this.serverIdentity.GetEditClone();
						editClone.State = FxServerState.Closed;
						editClone.Update();
						this.serverIdentity = null;
					}

					if (this.securityManager != null)
					{
						this.securityManager.Dispose();
						this.securityManager = null;
					}					
					if (this.database != null)
					{
						this.database.Dispose();
						this.database = null;
					}
					
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#endregion

		#region Properties
		public string DatabaseStringBuffer
		{
			get
			{
				return this.databaseStringBuffer;
			}
			set
			{
				this.databaseStringBuffer = value;
			}
		}

		internal FxDatabase Database
		{
			get
			{
				return this.database;
			}
		}

		/// <summary>
		/// Does nothing once Dispose has cleared the database.
		/// </summary>
		public void Compactdatabase()
		{
			if(this.database != null)
			{
				this.database.Compact();
			}
		}

		public FxSecurityManager SecurityManager
		{
			get
			{
				return this.securityManager;
			}
		}

		public string SaveNotCorruptedData
		{
			get
			{
				return this.saveNotCorruptedData;
			}
		}
		#endregion

		#region Sessions
		/// <summary>
		/// Returns the session at the index, or null when the index is out of range, the entry is
		/// not a WeakReference, or its target has been collected. Exceptions are swallowed, so
		/// callers only need to check for null.
		/// </summary>
		private FxSession GetSession(int sessionIndex)
		{
			FxSession session = null;
			try
			{
				WeakReference weakReference = (WeakReference)sessions[sessionIndex];
				session = (FxSession)weakReference.Target;
			}
			catch
			{
				session = null;
			}
			return session;
		}

		/// <summary>
		/// Creates a session of sessionType by passing user to its constructor, so that type needs
		/// a constructor accepting it. The session is tracked by weak reference, and
		/// SessionDisposed is hooked so its entry can be dropped when it is disposed.
		/// </summary>
		internal FxSession GetNewSession(Type sessionType, FxSecurityUser user)
		{
			FxSession fxSession = (FxSession)Activator.CreateInstance(sessionType, user);
			lock(this.sessions.SyncRoot)
			{
				this.sessions.Add(new WeakReference(fxSession));
			}
			fxSession.Disposed += new EventHandler(SessionDisposed);
			return fxSession;
		}

		/// <summary>
		/// Works in two phases. A lock-free backward scan collects sessions that report IsDisposed.
		/// Then, under the SyncRoot lock, each one is unhooked from SessionDisposed and passed to
		/// Remove. A failure on one entry is swallowed so the rest are still handled; FrameworkTick
		/// calls this every sixth tick.
		/// </summary>
		private void CheckDisposedSessions()
		{
			List<FxSession> disposedSessions = new List<FxSession>();
			// Runs from the end and rechecks i < sessions.Count on every step, so the loop stops
			// cleanly if other threads remove entries meanwhile. The same pattern is used by every
			// session loop here.
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = null;
				try
				{
					session = GetSession(i);
					if(session == null)
					{
						System.Diagnostics.Trace.WriteLine("Error getting session from sessions list index: " + i);
					}
					else
					{
						if(session != null && session.IsDisposed)
						{
							disposedSessions.Add(session);
						}
					}
				}
				catch(System.Exception ex)
				{
					Trace.WriteLine("Error getting session from sessions list: " + ex.Message);
					if(session != null)
					{
						disposedSessions.Add(session);
					}
					else
					{
						Trace.WriteLine("CAN NOT GET SESSION. " + ex.ToString());
					}
				}
			}
			if(disposedSessions.Count > 0)
			{
				lock(this.sessions.SyncRoot)
				{
					try
					{
						for(int i = 0; i < disposedSessions.Count; i++)
						{
							try
							{
								disposedSessions[i].Disposed -= new EventHandler(SessionDisposed);
							}
							catch
							{
							}
							try
							{
								sessions.Remove(disposedSessions[i]);
							}
							catch
							{
							}
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine("Error removing session from sessions list: " + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Returns true as soon as any live session reports the unit connected, and false when
		/// there are no sessions.
		/// </summary>
		public bool IsUnitConnected(FxReference unit)
		{
			bool isConnected = false;
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null && session.IsUnitConnected(unit))
				{
					isConnected = true;
					break;
				}
			}
			return isConnected;
		}

		/// <summary>
		/// Handles a session's Disposed event. It finds the entry whose target is the sender,
		/// unhooks the handler and removes that index under the lock, swallowing errors from either
		/// step.
		/// </summary>
		private void SessionDisposed(object sender, EventArgs e)
		{
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null && (session == sender))
				{
					Trace.WriteLine("Disposed session for user " + session.Identity.UserName + " detected");
					try
					{
						session.Disposed -= new EventHandler(SessionDisposed);
					}
					catch
					{
					}
					try
					{
                        lock (this.sessions.SyncRoot)
                        {
					        sessions.RemoveAt(i);
                        }
					}
					catch
					{
					}
				}
			}	
		}
		#region server logger enablement
		/// <summary>
		/// Must pair with EnableLogging. An extra call leaves the count below zero, and then more
		/// EnableLogging calls are needed before logging resumes.
		/// </summary>
		protected void DisableLogging()
		{
			this.loggingEnabled--;
		}

		protected void EnableLogging()
		{
			this.loggingEnabled++;
		}
		#endregion

		
		/// <summary>
		/// Does two jobs. While logging is on, it saves an FxDBUpdatedEvent for each changed record
		/// whose class has LogEvents set. Then, for each session, it keeps only the records that
		/// session can read and either queues them for the client or hands them to ObjectChanged
		/// for a system session.
		/// </summary>
		internal void FireDBUpdatedEvent(FxDBUpdatedEventData e)
		{
			if(this.loggingEnabled > 0)
			{
				#region Saving database updated events
				foreach (FxRecordUpdatedEventArgs logData in e.RecordUpdatedLogs)
				{

					Type type = logData.Record.Type;

					// Records whose type is FxEvent or derives from it are never logged here.
					if (!typeof (FxEvent).IsAssignableFrom(type))
					{
						FxClassInfo classInfo = this.Reflector.GetClassInfo(type);
						if (classInfo.FxClassAttribute.LogEvents)
						{
							FxDBUpdatedEvent dbUpdatedEvent = new FxDBUpdatedEvent();
							dbUpdatedEvent.Operation = logData.Operation;
							// ObjectType points at the security object registered for the record's
							// class.
							dbUpdatedEvent.ObjectType = (FxReference) (FxDBObject) FxFramework.Server.SecurityManager.GetSecurityObject(type);
							
							dbUpdatedEvent.ObjectReference = logData.Record.ToString();

							string objectName = null;
							if (typeof (FxDBObject).IsAssignableFrom(logData.Record.Type))
							{
								FxDBObject dbObject = logData.Record.GetDBObject();
								if (dbObject != null)
								{
									objectName = dbObject.Name;
								}
							}

							// Used when there is no DB object name. Example: a record with keys 12
							// and "B" gets objectName "12, B".
							if (objectName == null)
							{
								foreach (object state in logData.Record.Keys)
								{
									if (objectName != null)
									{
										objectName += ", ";
									}

									objectName += state.ToString();
								}
							}

							string descriptionString = null;
							// Picks the localization key by operation; any other operation leaves
							// descriptionString null.
							switch (dbUpdatedEvent.Operation)
							{
								case FxDBOperation.RecordUpdated:
									descriptionString = "!strGeneralDBUpdatedEvent";
									break;
								case FxDBOperation.RecordDeleted:
									descriptionString = "!strGeneralDBDeletedEvent";
									break;
								case FxDBOperation.RecordInserted:
									descriptionString = "!strGeneralDBInsertedEvent";
									break;
							}

							// Localized with three arguments: the object name, the class's object
							// name and the event's UserName.
							dbUpdatedEvent.Description = FxFramework.Framework.Translator.GetLocalizedString(descriptionString, new object[]
																																	{
																																		objectName,
																																		classInfo.
																																			FxClassAttribute
																																			.ObjectName,
																																		dbUpdatedEvent.
																																			UserName
																																	});
							dbUpdatedEvent.Save();
						}
					}
				}
				#endregion
			}
			#region Debug
			if(FxFramework.Traces.TraceEventInvocation)
			{
				Trace.WriteLine("Server: Dispatching " + e.RecordUpdatedLogs.Length + " events:");
				// Indents twice here. The inner level is undone after the record list and the
				// outer one at the end of the method, both under the same trace flag.
				Trace.Indent();
				Trace.WriteLine("Records");
				Trace.Indent();
				foreach (FxRecordUpdatedEventArgs rea in e.RecordUpdatedLogs)
				{
					Trace.WriteLine(rea.Operation + " - " + rea.Record.ToString());
				}
				Trace.Unindent();
			}
			#endregion
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null)
				{
					ArrayList argsList = new ArrayList();
					for(int j = 0; j < e.RecordUpdatedLogs.Length; j++)
					{
						FxRecordUpdatedEventArgs args = null;
						Type recordType = null;
						args = e.RecordUpdatedLogs[j];
						recordType = args.Record.Type;

						FxServerClassSessionInfo sessionInfo = session.SessionReflector.GetClassSessionInfo(recordType);
						// A record is sent to a session only if the session's reflector has info
						// for its type with the ReadAccess bit set. A session with no readable
						// records gets nothing.
						if((sessionInfo != null) && ((sessionInfo.AccessLevel & FxAccessLevel.ReadAccess) == FxAccessLevel.ReadAccess))
						{
							argsList.Add(args);
						}
					}
					if(argsList.Count > 0)
					{
						Trace.WriteLineIf(FxFramework.Traces.TraceEventInvocation, "Server: Dispatching " + argsList.Count + " events to session " + session.Identity.UserName);
						#region Send DBUpdated Event
						// A non-system session gets the batch queued for the next
						// SendUpdatedObjectsToClients flush. A system session is handled right
						// away on this thread through ObjectChanged.
						if(!session.Identity.IsSystem)
						{
							try
							{
								lock (this.updatedObjectsToClients)
								{
									if (!this.updatedObjectsToClients.ContainsKey(session))
									{
										this.updatedObjectsToClients.Add(session, new List<FxDBUpdatedEventData>());
									}
									// Each call adds one batch, so a session may receive several
									// batches in a single flush.
									this.updatedObjectsToClients[session].Add(new FxDBUpdatedEventData(argsList));
								}
							}
							catch(Exception ex)
							{
								Trace.WriteLine("Error saving request that willl be send to a client: " + ex.Message);
							}
						}
						else
						{
							ObjectChanged(new FxDBUpdatedEventData(argsList));
						}
						#endregion
					}
				}
			}
			if(FxFramework.Traces.TraceEventInvocation)
			{
				Trace.Unindent();
			}
		}

		/// <summary>
		/// Renews each session's remoting lease by FxFramework.RenewLeaseTime and calls
		/// SleepCurrentThread after each renewal. The first exception ends the whole loop and is
		/// only traced.
		/// </summary>
		public void RefreshLeaseSessions()
		{
			try
			{
				for (int i = sessions.Count - 1; i >= 0 && i < sessions.Count; i--)
				{
					WeakReference weakReference = (WeakReference) sessions[i];
					if (weakReference != null)
					{
						FxSession fxSession = weakReference.Target as FxSession;
						ILease objLease = (ILease) RemotingServices.GetLifetimeService(fxSession);
						if (objLease != null)
						{
							objLease.Renew(FxFramework.RenewLeaseTime);

							FxFramework.SleepCurrentThread();
						}
					}
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error refreshing client sessions lease: " + ex.Message);
			}
		}

		#region Sending many data
		internal bool SendingManyData
		{
			get
			{
				return this.sendingManyData;
			}
			set
			{
				this.sendingManyData = value;
			}
		}
		#endregion

		/// <summary>
		/// Runs on the thread pool once per tick and asks each live session to check its own lease.
		/// </summary>
		private void CheckSessions()
		{
			for (int i = sessions.Count - 1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if (session != null)
				{
					session.CheckLease();
                }
			}
		}

		/// <summary>
		/// EndInvoke completes the asynchronous call and would rethrow any exception raised inside
		/// CheckSessions; such exceptions are dropped here.
		/// </summary>
		private void CheckSessionsCallback(IAsyncResult result)
		{
			if(result != null)
			{
				try
				{
					checkSessionsDelegate.EndInvoke(result);
				}
				catch
				{
				}
			}
		}
		#endregion

		#region Ticks
		#region Framework Tick
		/// <summary>
		/// Schedules its work by FrameworkTicks. Every tick starts a lease check and a flush of
		/// queued changes. Every 2nd tick starts file deletion, every 3rd rechecks requests if no
		/// run is outstanding, and every 6th drops disposed sessions and, in server mode, checks
		/// the watchdog. Every 12th runs the size and cache checks. Tick 12 runs all of them; tick
		/// 7 only the per-tick work.
		/// </summary>
		protected override void FrameworkTick()
		{
            DateTime startTime = DateTime.Now;
            if(FxFramework.Traces.TraceTicks)
            {
                System.Diagnostics.Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": "  
                    + startTime.ToLongTimeString() + ": FxServer.FrameworkTick: Begin");
                System.Diagnostics.Trace.Indent();
            }

			// Base tick work runs before any of the server's periodic jobs.
			base.FrameworkTick();

            #region Check sessions
            if(checkSessionsDelegate != null)
            {
                checkSessionsDelegate.BeginInvoke(checkSessionsCallback, null);
            }
			if(this.sendingManyData)
			{
				this.RefreshLeaseSessions();
			}
            #endregion

			#region Drop finished sessions
			if(FrameworkTicks % 6 == 0)
            {
                try
                {
                    this.CheckDisposedSessions();
                }
                catch
                {
                }

				#region Check watchdog reset
				if(ExecutionMode == FxExecutionModes.Server)
				{
					TimeSpan tp = DateTime.Now - lastCall;
					// Tick 60 is also a multiple of 6, so every 60th tick traces the elapsed time
					// against the limit.
					if(FrameworkTicks % 60 == 0)
					{
						System.Diagnostics.Trace.WriteLine("Checking watchdog!!!, " + tp.TotalSeconds + " > " + this.maxSecondsToResetWatchdog);
					}
					// lastCall is reset before the restart, so even a failed restart is not
					// retried until another full period has passed.
					if(tp.TotalSeconds > this.maxSecondsToResetWatchdog)
					{
						lastCall = DateTime.Now;
						Trace.WriteLine("Waiting for watchdog more than " + this.maxSecondsToResetWatchdog + " seconds. Reset it!!!");
						try
						{
							// Stops and then starts the service, waiting up to 30 seconds for each
							// status. Failures are only traced, and Start is attempted even when
							// Stop failed.
							using(ServiceController sc = new ServiceController("WatchdogService"))
							{
								if(sc != null)
								{
									try
									{
										System.Diagnostics.Trace.WriteLine("Stopping watchdog!!!");
										sc.Stop();
										System.Diagnostics.Trace.WriteLine("Watchdog stopped, waiting for stopped status!!!");
										sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
									}
									catch(System.Exception exc)
									{
										try
										{
											System.Diagnostics.Trace.WriteLine("Watchdog service status: " + sc.Status + ". Error stopping watchdog: " + exc.Message);
										}
										catch
										{
											System.Diagnostics.Trace.WriteLine("Error stopping watchdog: " + exc.Message);
										}
									}
									try
									{
										System.Diagnostics.Trace.WriteLine("Starting watchdog!!!");
										sc.Start();
										System.Diagnostics.Trace.WriteLine("Watchdog started, waiting for running status!!!");
										sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
									}
									catch(System.Exception exc)
									{
										try
										{
											System.Diagnostics.Trace.WriteLine("Watchdog service status: " + sc.Status + ". Error starting watchdog: " + exc.Message);
										}
										catch
										{
											System.Diagnostics.Trace.WriteLine("Error starting watchdog: " + exc.Message);
										}
									}
								}
							}
						}
						catch(System.Exception exc)
						{
							System.Diagnostics.Trace.WriteLine("Error getting watchdog service: " + exc.Message);
						}
					}
				}
				#endregion
			}
			#endregion

            #region Verify files and folders to remove
            if (FrameworkTicks % 2 == 0)
            {
                // Starts the file and folder deletion job on the thread pool; an overlapping run
                // exits at once through its own flag.
                if (this.verifyFilesAndFoldersToRemoveDelegate != null)
                {
                    this.verifyFilesAndFoldersToRemoveDelegate.BeginInvoke(this.verifyFilesAndFoldersToRemoveCallback, null);
                }
            }
            #endregion

            #region Check requests
            if (FrameworkTicks % 3 == 0 && checkRequestsToClientAsyncResult == null)
            {
                if (this.checkServerToClientRequestsDelegate != null)
                {
                    if (this.checkRequestsToClientCallback != null)
                    {
                        // Clears the handle at once when the run has already finished, so a later
                        // third tick can start another.
                        checkRequestsToClientAsyncResult = this.checkServerToClientRequestsDelegate.BeginInvoke(this.checkRequestsToClientCallback, null);
                        if (checkRequestsToClientAsyncResult != null && checkRequestsToClientAsyncResult.IsCompleted == true)
                        {
                            checkRequestsToClientAsyncResult = null;
                        }
                    }
                }
            }
            #endregion

            #region Send DBUpdated
            // Queued changes are flushed on every tick, so clients see record changes within about
            // one tick.
            SendUpdatedObjectsToClientsNow();
            #endregion
            
            #region Check DatabaseSize
            if(FrameworkTicks % 12 == 0)
            {
                // The cheap size check uses GetInformation(false), and CheckDistinctObject with
                // both arguments null expires cache entries by age.
                CheckMaximumDatabaseSizeReached();
                CheckDistinctObject(null, null);
            }
            #endregion

            #region Debug
            if(FxFramework.Traces.TraceTicks)
            {
                System.Diagnostics.Trace.Unindent();
                DateTime endTime = DateTime.Now;
                TimeSpan timeElapsed = endTime - startTime;
                System.Diagnostics.Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": "  
                    + endTime.ToLongTimeString() + ": FxServer.FrameworkTick: End: " + timeElapsed.ToString());
            }
            #endregion
		}
		#endregion
		#endregion

		#region Send updated objects to clients
		/// <summary>
		/// Queues a flush on the thread pool. It can be called outside the tick to push changes
		/// sooner, and an overlapping run returns at once because of
		/// isSendingUpdatedObjectsToClients.
		/// </summary>
		public void SendUpdatedObjectsToClientsNow()
		{
			if(this.sendUpdatedObjectsToClientsDelegate != null)
			{
				this.sendUpdatedObjectsToClientsDelegate.BeginInvoke(this.sendUpdatedObjectsToClientsCallback, null);
			}
		}
		#endregion

		#region Check database size

		[FxPropertyAttribute(NoUI = true, Setting = FxPropertySettingCategory.Global)]
		public int MaximumDatabaseSize
		{
			get
			{
				return this.maximumDatabaseSize;
			}
			// A new value triggers an immediate size check on the calling thread.
			set
			{
				if(this.maximumDatabaseSize != value)
				{
					this.maximumDatabaseSize = value;
					this.CheckMaximumDatabaseSizeReached();
				}
			}
		}
		[FxPropertyAttribute(NoUI = true, Setting = FxPropertySettingCategory.Global)]
		public int TemperatureThreshold
		{
			get
			{
				return this.temperatureThreshold;
			}
			set
			{
				if(this.temperatureThreshold != value)
				{
					this.temperatureThreshold = value;
				}
			}
		}

		/// <summary>
		/// Starts a run only when none is outstanding. A call made during a run is dropped, not
		/// queued.
		/// </summary>
		public void BeginCheckDatabaseSize(bool checkAll)
		{
			if(checkDatabaseSizeAsyncResult == null)
			{
				checkDatabaseSizeAsyncResult = checkDatabaseSizeDelegate.BeginInvoke(checkAll, checkDatabaseSizeCallback, null);
			}
		}
		/// <summary>
		/// Clears the handle even when EndInvoke throws, so the next BeginCheckDatabaseSize can
		/// start.
		/// </summary>
		private void CheckDatabaseSizeCallback(IAsyncResult result)
		{
			if(result != null || checkDatabaseSizeAsyncResult != null)
			{
				try
				{
					checkDatabaseSizeDelegate.EndInvoke(result != null? result: checkDatabaseSizeAsyncResult);
				}
				catch
				{
				}
			}
			checkDatabaseSizeAsyncResult = null;
		}

		/// <summary>
		/// With checkAll, first marks ExternalFilesSize as -1 on the current info, or publishes new
		/// info with -1 when there is none yet. It then reads the full information and flags
		/// whether the limit is reached. Publishing through DatabaseInformation reaches clients
		/// only when the value differs.
		/// </summary>
		public void CheckDatabaseSize(bool checkAll)
		{
			if(database != null)
			{
				#region Check all
				if(this.DatabaseInformation != null)
				{
					if(checkAll)
					{
						this.DatabaseInformation.ExternalFilesSize = -1;
					}
				}
				if(this.DatabaseInformation == null)
				{
					if(checkAll)
					{
						FxDatabaseInformation databaseTmp = database.GetInformation(false);
						databaseTmp.ExternalFilesSize = -1;
						this.DatabaseInformation = databaseTmp;
					}
				}
				#endregion
				FxDatabaseInformation info = database.GetInformation(checkAll);

				// Adds the data, external and backup sizes. The limit is reached when that sum
				// exceeds MaximumDatabaseSize × 1,048,576 or DataFileSizeInMb is above 1024.
				// Example with the default 2000: a sum of 2,100,000,000 exceeds 2,097,152,000, so
				// the flag is true.
				long sizeMb = info.DataFileSize + info.ExternalFilesSize + info.BackupFileSize;
				info.MaximumDatabaseSizeReached = sizeMb > ((long)this.MaximumDatabaseSize << 20) || info.DataFileSizeInMb > 1024;
				this.DatabaseInformation = info;
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("CheckDatabaseSize, do not check database is null: " + checkAll);
			}
		}
		#region Check for Maximum Database Size Reached
		/// <summary>
		/// Uses the cheaper GetInformation(false) and publishes the result only when it reports a
		/// positive external size; otherwise DatabaseInformation stays as it was.
		/// </summary>
		private void CheckMaximumDatabaseSizeReached()
		{
			if(this.database != null)
			{
				FxDatabaseInformation info = database.GetInformation(false);

				if(info.ExternalFilesSize > 0)
				{
					long sizeMb = info.DataFileSize + info.ExternalFilesSize + info.BackupFileSize;
					info.MaximumDatabaseSizeReached = sizeMb > ((long) this.MaximumDatabaseSize << 20) || info.DataFileSizeInMb > 1024;
					this.DatabaseInformation = info;
				}
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Passes newly built class info to every live session so each one can add its own entry.
		/// </summary>
		internal void CreateClassSessionInfo(FxClassInfo fxDBClassInfo)
		{
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null && !session.IsDisposed)
				{
					session.CreateClassSessionInfo(fxDBClassInfo);
				}
			}
		}

		#region Overrides
		/// <summary>
		/// An explicitly set identity wins; otherwise the framework session's identity is returned.
		/// </summary>
		public override FxIdentity CurrentIdentity
		{
			get
			{
				if(this.currentIdentity != null)
				{
					return this.currentIdentity;
				}
				else
				{
					return FxFramework.Framework.FrameworkSession.Identity;
				}
			}
			set
			{
				this.currentIdentity = value;
			}
		}

		#region Send information
		/// <summary>
		/// OneWay, so a remote caller does not wait. Information for the framework session, or for
		/// a matching system session, is raised locally. Any other session gets an asynchronous
		/// ServerToClient request registered for resends. A null session broadcasts to every live
		/// entry.
		/// </summary>
		[OneWay]
		public override void SendInformationToSession(FxInformation info, FxSession session) 
		{
			if (session != null) 
			{
				if (session.Equals(this.FrameworkSession)) 
				{
					this.FireInformationPassed(this, new FxInformationPassedEventArgs(info));
					return;
				}
				for (int i = this.sessions.Count - 1; i >= 0 && i < this.sessions.Count; i--) 
				{
					FxSession frameworkSession = this.GetSession(i);
					if (frameworkSession != null && !frameworkSession.IsDisposed && frameworkSession.Equals(session)) 
					{
						if (frameworkSession.Identity.IsSystem) 
						{
							this.FireInformationPassed(this, new FxInformationPassedEventArgs(info));
						}
						else 
						{
							this.serverToClientDelegate.BeginInvoke(frameworkSession, FxAsyncDelegate.SendInformationToSession, -1, new object[]{info, frameworkSession}, 
								this.requestsToClientCallback, null);
						}
					}
				}
			}
			else 
			{
				for (int i = this.sessions.Count - 1; i >= 0 && i < this.sessions.Count; i--) 
				{
					FxSession frameworkSession = this.GetSession(i);
					if (frameworkSession != null) 
					{
						if (frameworkSession.Identity.IsSystem) 
						{
							// The recursive call finds the system session in the list and raises
							// the information locally.
							this.SendInformationToSession(info, frameworkSession);
						}
						else 
						{
							this.serverToClientDelegate.BeginInvoke(frameworkSession, FxAsyncDelegate.SendInformationToSession, -1, new object[]{info, frameworkSession}, 
								this.requestsToClientCallback, null);
						}
							
					}
				}
			}
		}

		/// <summary>
		/// Needs at least one listed permission to pass. For a single session it sends once,
		/// through SendInformationToSession, on the first permission that passes. In a broadcast,
		/// each non-system session gets one request tagged SendPrivilegedInformationToSession.
		/// </summary>
		[OneWay]
		public override void SendPrivilegedInformationToSession(FxInformation info, FxSession session, Type[] permissions) 
		{
			if (session != null) 
			{
				foreach (Type permission in permissions) 
				{
					if (session.Identity.CheckPermission(permission)) 
					{
						this.SendInformationToSession(info, session);
						return;
					}
				}
			}
			else 
			{
				for (int i = this.sessions.Count - 1; i >= 0 && i < this.sessions.Count; i--) 
				{
					FxSession frameworkSession = this.GetSession(i);
					if (frameworkSession != null) 
					{
						foreach (Type permission in permissions) 
						{
							if (frameworkSession.Identity.CheckPermission(permission)) 
							{
								if (frameworkSession.Identity.IsSystem) 
								{
									this.SendInformationToSession(info, frameworkSession);
									continue;
								}
								this.serverToClientDelegate.BeginInvoke(frameworkSession, FxAsyncDelegate.SendPrivilegedInformationToSession, -1, new object[]{info, frameworkSession}, 
									this.requestsToClientCallback, null);
								break;
							}
						}
					}
				}
			}
		}
		#endregion
		

		/// <summary>
		/// Empty by default, for subclasses to override; calls to it are left out of builds that do
		/// not define DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		public virtual void PopulateDatabase()
		{
		}

		#region Verify server identity
		/// <summary>
		/// Checks the single stored FxServerIdentity record. If there is none, it creates one as
		/// Opened. Otherwise it asks about a different computer name or a previous bad close, then
		/// either throws to cancel or rewrites the record as Opened on this computer. Outside
		/// install mode it ends by warning when the stored upgrade version differs from the running
		/// one.
		/// </summary>
		private void VerifyServerIdentity(string saveNotCorruptedData)
		{
			// Only the exact app setting value "1" enables the repair question.
			bool repair = ConfigurationManager.AppSettings["RepairDB"] == "1";
			bool cancelExecution = false;
            Version actualVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // The version is cut to Major.Minor.Build, so 3.1.7.1234 becomes "3.1.7" and
            // revision-only changes do not trigger the reinstall warning.
            actualVersion = new Version(actualVersion.Major, actualVersion.Minor, actualVersion.Build);

			FxCollection serverCollection = new FxCollection(typeof(FxServerIdentity));
			if(serverCollection.Objects == null)
			{
				serverCollection.GetObjects();
			}
			// First start on an empty table: the record is created as Opened with this computer's
			// name and the current version.
			if(serverCollection.Objects.Count == 0)
			{
				FxServerIdentity serverIdentity = new FxServerIdentity();
				serverIdentity.LastAccess = DateTime.Now;
				serverIdentity.Name = FxFramework.Server.ComputerName;
				serverIdentity.State = FxServerState.Opened;
                serverIdentity.LastUpgradeVersion = actualVersion.ToString();
				serverIdentity.Save();
				this.serverIdentity = (FxServerIdentity)serverIdentity.GetCachedVersion();
			}
			else
			{
				FxServerIdentity serverIdentity = (FxServerIdentity)serverCollection.Objects[0];
				try
				{
					#region Verify the server name
					// A different stored computer name asks Yes/No. In install mode, or when
					// saveNotCorruptedData is set, it counts as Yes without a dialog; No cancels
					// start-up.
					if(serverIdentity != null && serverIdentity.Name != FxFramework.Server.ComputerName)
					{
                        #region Dont show message when there is saveNotCorruptedData and is client or standAlone Mode
                        DialogResult result;
                        if (!InstallMode && String.IsNullOrEmpty(saveNotCorruptedData))
                        {
						    result = ApplicationMessages.ShowMessageBox(FxFramework.Framework.Translator.GetLocalizedString("!strDatabaseErrorSeveralConnections"), 
							    FxFramework.Framework.Translator.GetLocalizedString("!strExceptionErrorClosingDatabaseTitle"), 
							    MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo);
                        }
                        else
                        {
                            result = DialogResult.Yes;
                        }
						if(result != DialogResult.Yes) 
						{
							cancelExecution = true;
						}
                        #endregion
					}
					#endregion
					#region Verify the server state
					// A record still Opened means the previous run never reached Dispose. The
					// repair question is asked only with RepairDB on, outside install mode and
					// with no saveNotCorruptedData.
					if(serverIdentity != null && serverIdentity.State == FxServerState.Opened && !cancelExecution)
					{
                        if (!InstallMode)
                        {
                            if (repair && String.IsNullOrEmpty(saveNotCorruptedData))
                            {
                                this.RepairQuestion(ref cancelExecution, true, serverIdentity.Name);
                            }
                        }
					}
					#endregion
				}
				catch(Exception)
				{
					// Any exception while checking leads to the damaged-database version of the
					// question, under the same conditions.
					if(!InstallMode)
					{
                        if (repair && String.IsNullOrEmpty(saveNotCorruptedData))
                        {
						    this.RepairQuestion(ref cancelExecution, false, serverIdentity.Name);
                        }
					}
				}
				finally
				{
					// Runs whether or not the checks threw. A cancel throws FxException, which
					// replaces any pending exception. Otherwise the record is rewritten as Opened
					// with this computer's name, and the version is updated only in install mode.
					if(cancelExecution)
					{
						throw new FxException("!strExceptionCancelExecution");
					}
					else
					{
						FxServerIdentity editServerIdentity = (FxServerIdentity)serverIdentity.GetEditClone();
						editServerIdentity.LastAccess = DateTime.Now;
						editServerIdentity.Name = FxFramework.Server.ComputerName;
						editServerIdentity.State = FxServerState.Opened;
                        if(this.InstallMode)
                        {
                            editServerIdentity.LastUpgradeVersion = actualVersion.ToString();
                        }
						editServerIdentity.Update();
						this.serverIdentity = (FxServerIdentity)editServerIdentity.GetCachedVersion();
					}
				}
                if(!InstallMode)
                {
                    // A mismatch only shows a warning; start-up still continues.
                    if(actualVersion.ToString() != this.serverIdentity.LastUpgradeVersion)
                    {
                        this.ApplicationMessages.ShowMessageBox(Translator.GetLocalizedString("!strMessageReInstallationRecommended"), 
                            Translator.GetLocalizedString("!strWarningInitSpv"), 
                            MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                }
			}
		}
		/// <summary>
		/// Builds a message with three options and acts on the answer: Yes repairs the database in
		/// place, blocking while isRepairingDB is true. No continues unchanged, and Cancel sets
		/// cancelExecution. With badClose it also warns that the database is in use when the stored
		/// server name is not this computer.
		/// </summary>
		private void RepairQuestion(ref bool cancelExecution, bool badClose, string serverName)
		{
			string message = "";
			if (badClose)
			{
				message = FxFramework.Framework.Translator.GetLocalizedString("!strDatabaseBadClose");
				if(serverName != FxFramework.Server.ComputerName)
				{
					message += " ";
					message += FxFramework.Framework.Translator.GetLocalizedString("!strDatabaseWarningDatabaseIsInUse");
				}
			}
			else
			{
				message = FxFramework.Framework.Translator.GetLocalizedString("!strDatabaseDatabaseIsDamage");
			}
			message += "\n";
			message += FxFramework.Framework.Translator.GetLocalizedString("!strDatabaseOptionRepair");
			message += "\n";
			message += FxFramework.Framework.Translator.GetLocalizedString("!strDatabaseOptionContinue");
			message += "\n";
			message += FxFramework.Framework.Translator.GetLocalizedString("!strDatabaseOptionCancel");
			DialogResult result = ApplicationMessages.ShowMessageBox(message, 
				FxFramework.Framework.Translator.GetLocalizedString("!strExceptionErrorClosingDatabaseTitle"), 
				MessageBoxIcon.Exclamation, MessageBoxButtons.YesNoCancel);
			if (result == DialogResult.Yes)
			{
				if(this.database != null)
				{
					this.isRepairingDB = true;
					this.database.Repair();
					this.isRepairingDB = false;
				}
			}
			else if (result == DialogResult.Cancel)
			{
				cancelExecution = true;
			}

		}
		#endregion

		public bool IsRepairingDB
		{
			get
			{
				return this.isRepairingDB;
			}
		}

		/// <summary>
		/// Returns -1 when there is no database, otherwise the database's own progress. It is
		/// separate from RepairPercent, which is set from outside and broadcast.
		/// </summary>
		public int RepairingPercent
		{
			get
			{
				if(this.database == null)
				{
					return -1;
				}
				return this.database.RepairPercent;
			}
		}

		/// <summary>
		/// Publishes only on a real change: null to non-null, non-null to null, or two objects that
		/// are not Equals. Each change is sent to every non-system session.
		/// </summary>
		public FxDatabaseInformation DatabaseInformation
		{
			get
			{
				return this.databaseInformation;
			}
			set
			{
				if((this.databaseInformation != null && value == null)
					|| (this.databaseInformation == null && value != null)
					|| (this.databaseInformation != null && value != null && !this.databaseInformation.Equals(value)))
				{
					this.databaseInformation = value;
					// This modifies the same object just stored, so the value sent below carries
					// these reset fields.
					if(notifyChanges && this.databaseInformation != null)
					{
						this.databaseInformation.MaximumDatabaseSizeReached = false;
						this.databaseInformation.ExternalFilesSize = -1;
					}
					for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
					{
						FxSession session = GetSession(i);
						if(session != null && !session.Identity.IsSystem)
						{
							this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.SendDatabaseInformation, -1, new object[]{value}, 
								this.requestsToClientCallback, null);
						}
					}
				}
			}
		}

		public override FxDatabaseState DatabaseState
		{
			get
			{
				return this.databaseState;
			}
			set
			{
				// Only a changed state is stored and sent to every non-system session.
				if(this.databaseState != value)
				{
					this.databaseState = value;
					for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
					{
						FxSession session = GetSession(i);
						if(session != null && !session.Identity.IsSystem)
						{
							this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.DatabaseStateChanged, -1, new object[]{value}, 
								this.requestsToClientCallback, null);
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Turning true is deferred: it only sets sendVAVProcessPendingValue for the next flush.
		/// Turning false sends at once. Example: true then false within one tick sends false now,
		/// and the next flush sends the current value, false, again.
		/// </summary>
		public bool VAVProcessPending
		{
			get
			{
				return this.vavProcessPending;
			}
			set
			{
				if(this.vavProcessPending != value)
				{
					this.vavProcessPending = value;
					if(this.vavProcessPending)
					{
						this.sendVAVProcessPendingValue = true;
					}
					else
					{
						this.SendVAVProcessValueToClients();
					}
				}
			}
		}
		/// <summary>
		/// Sends the field's current value when it runs, not the value at the moment of the change.
		/// </summary>
		private void SendVAVProcessValueToClients()
		{
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null && !session.Identity.IsSystem)
				{
					this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.VAVProcessPendingChanged, -1, new object[]{this.vavProcessPending}, 
						this.requestsToClientCallback, null);
				}
			}
		}

		/// <summary>
		/// Sends a parameterless request to every non-system session.
		/// </summary>
		public void SendCheckNewsUnreadedToClients()
		{
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null && !session.Identity.IsSystem)
				{
					this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.CheckNewsUnreaded, -1, new object[]{}, 
						this.requestsToClientCallback, null);
				}
			}
		}

		public bool HaveCriticalVersion
		{
			get
			{
				return this.haveCriticalVersion;
			}
			set
			{
				// Same pattern as the properties below: only a change is stored and sent to each
				// live non-system session.
				if(this.haveCriticalVersion != value)
				{
					this.haveCriticalVersion = value;
					for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
					{
						FxSession session = GetSession(i);
						if(session != null && !session.IsDisposed && !session.Identity.IsSystem)
						{
							this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.CriticalVersion, -1, new object[]{this.haveCriticalVersion}, 
								this.requestsToClientCallback, null);
						}
					}
				}
			}
		}

		public int BackUpPercent
		{
			get
			{
				return this.backUpPercent;
			}
			set
			{
				// Each distinct value produces one request per client. Stepping from 0 to 100 by
				// ones sends 100 requests to every client, each registered for resends.
				if(this.backUpPercent != value)
				{
					this.backUpPercent = value;
					for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
					{
						FxSession session = GetSession(i);
						if(session != null && !session.IsDisposed && !session.Identity.IsSystem)
						{
							this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.BackUpPercent, -1, new object[]{this.backUpPercent}, 
								this.requestsToClientCallback, null);
						}
					}
				}
			}
		}
		public int RepairPercent
		{
			get
			{
				return this.repairPercent;
			}
			set
			{
				if(this.repairPercent != value)
				{
					this.repairPercent = value;
					for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
					{
						FxSession session = GetSession(i);
						if(session != null && !session.IsDisposed && !session.Identity.IsSystem)
						{
							this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.RepairPercent, -1, new object[]{this.repairPercent}, 
								this.requestsToClientCallback, null);
						}
					}
				}
			}
		}
		public int DeletePercent
		{
			get
			{
				return this.deletePercent;
			}
			set
			{
				if(this.deletePercent != value)
				{
					this.deletePercent = value;
					for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
					{
						FxSession session = GetSession(i);
						if(session != null && !session.IsDisposed && !session.Identity.IsSystem)
						{
							this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.DeletePercent, -1, new object[]{this.deletePercent}, 
								this.requestsToClientCallback, null);
						}
					}
				}
			}
		}

		/// <summary>
		/// Virtual; the default sends the object to every live non-system session.
		/// </summary>
		public virtual void FireDownloadVideo(object _obj)
		{
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null && !session.IsDisposed && !session.Identity.IsSystem)
				{
					this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.DownloadVideo, -1, new object[]{_obj}, 
						this.requestsToClientCallback, null);
				}
			}
		}

        /// <summary>
        /// Returns null instead of building a remoting reference for this object.
        /// </summary>
        public override ObjRef CreateObjRef(Type requestedType)
        {
            return null;
        }
		#endregion
		#region CurrentDomain_UnhandledException
		/// <summary>
		/// Acts only when the SaveUnhandledExceptionAsEvent trace switch is on: it saves an
		/// FxProgrammerEvent and breaks into an attached debugger.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if(FxFramework.Traces.SaveUnhandledExceptionAsEvent)
			{
				if (e.ExceptionObject != null)
				{
					Trace.WriteLine("ThreadException: " + e.ExceptionObject.ToString());
				}
				Exception ex = e.ExceptionObject as Exception;
				// An ExceptionObject that is not an Exception gives a null message argument and a
				// null inner exception.
				string substituteString = ex == null ? null : ex.Message;
				FxException exception = new FxException("!strExceptionUnhandledMessage", ex, substituteString);
				FxProgrammerEvent progammerEvent = new FxProgrammerEvent(exception);
				progammerEvent.Save();
				Trace.WriteLine(exception.Message);
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
			}
		}
		#endregion

		#region Write start-up settings
		/// <summary>
		/// Works as read, modify and write. Existing startup values are kept except the four set
		/// here. Server mode uses "ServiceStartup.config", and other modes use the manager's
		/// default file.
		/// </summary>
		public void WriteStartupSettings()
		{
			FxStartupManager startupManager;
			if (ExecutionMode == FxExecutionModes.Server)
			{
				startupManager = new FxStartupManager("ServiceStartup.config");
			}
			else
			{
				startupManager = new FxStartupManager();
			}

			FxStartupSettings startupSettings = startupManager.ReadFromStartupConfig();
			Trace.WriteLine("Writting startup settings in " + ExecutionMode.ToString() + " mode");
			Trace.WriteLine("Startup file name: " + startupManager.FullStartupFileName);
			startupSettings.ExecutionMode = this.ExecutionMode;
			startupSettings.Database = DatabaseStringBuffer;
			startupSettings.ApplicationDataPath = this.ApplicationDataPath;
			// An empty AppLanguage falls back to the current thread's UI culture name.
			startupSettings.UIculture = AppLanguage != string.Empty? AppLanguage: System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
			startupManager.WriteToStartupConfig(startupSettings);
		}
		#endregion

		[FxPropertyAttribute(NoDB = true, NoUI = true)]
		public CultureInfo DBCulture
		{
			get
			{
				return dBCulture;
			}
			set
			{
				if (dBCulture != value)
				{
					dBCulture = value;
				}
			}
		}

		#region CheckRequest
		/// <summary>
		/// Runs under the check-list lock. Once the counter passes 65534 it resets, so the key
		/// after 65534 is 0.
		/// </summary>
		private int GetKey()
		{
			int key = 0;
			lock(checkList)
			{
				if(requestIdKey > System.UInt16.MaxValue - 1)
				{
					requestIdKey = 0;
				}
				key = requestIdKey;
				requestIdKey++;
			}
			return key;
		}

		/// <summary>
		/// Registers a request for resending and returns its key. The key is sent with the request
		/// so the client can acknowledge it through RequestReceived.
		/// </summary>
		private int AddToCheckList(FxSession target, FxAsyncDelegate delegateType, object[] parameters)
		{
			int key = GetKey();
			lock(checkList)
			{
				FxCheckRequestServerToClient request = new FxCheckRequestServerToClient(target, delegateType, parameters, key);
				if(Traces.TraceDataFromServerToClient)
				{
					Trace.WriteLine("ADD request to check: " + key);
				}
				this.checkList.Add(key, request);
			}
			return key;
		}

		/// <summary>
		/// Marks the entry IsDisposed before removing it, so a copy already taken by a running
		/// CheckServerToClientRequests skips it. An unknown key is only traced.
		/// </summary>
		private void RemoveFromCheckList(int key)
		{
			lock(checkList)
			{
				if(this.checkList.ContainsKey(key))
				{
					if(Traces.TraceDataFromServerToClient)
					{
						Trace.WriteLine("Delete request by client: " + key);
					}
					this.checkList[key].IsDisposed = true;
					this.checkList.Remove(key);
				}
				else
				{
					if(Traces.TraceDataFromServerToClient)
					{
						Trace.WriteLine("Do not delete request, is not pending to check: " + key);
					}
				}
			}
		}
		#endregion

		#region Checking client
		/// <summary>
		/// Copies the pending requests under the lock and works on the copy outside it, so sends
		/// and acknowledgements do not wait on each other. Resends pass the existing key, so no new
		/// entry is created. Due entries are counted and resent, and entries are dropped after too
		/// many tries or when their target is gone.
		/// </summary>
		private void CheckServerToClientRequests()
		{
			if(!this.isCheckingServerToClientRequests)
			{
				this.isCheckingServerToClientRequests = true;
				ArrayList l = new ArrayList();
				string message = "";

				lock(this.checkList)
				{
					foreach(FxCheckRequestServerToClient request in this.checkList.Values)
					{
						l.Add(request);
					}
				}
				try
				{
                    if (l != null && l.Count > 0)
                    {
                        List<int> removeKeys = new List<int>();
                        foreach (FxCheckRequestServerToClient request in l)
                        {
                            if (!request.IsDisposed)
                            {
                                string targetComputerName = "";
                                bool targetComputerIsDisposed = false;
                                #region Request duration
                                try
                                {
                                    #region Send ticks to session
                                    if (request.MustRequestAgain)
                                    {
                                        Trace.WriteLineIf(FxFramework.Traces.TraceDataFromServerToClient, "Try to send request: " + request.Key);
                                        request.RequestTime = DateTime.Now;
                                        if (Traces.TraceDataFromServerToClient)
                                        {
                                            message = "Tries " + request.Tries + ". Send request again " + request.Key + ", " + request.DelegateType;
                                        }
                                        // A disposed session or framework yields no target, and
                                        // the request is then dropped at the end of this pass.
                                        FxFramework target = request.Target.IsDisposed ? null : request.Target.FrameworkReference;
                                        targetComputerIsDisposed = target == null || target.IsDisposed;

                                        if (target != null && !targetComputerIsDisposed && !request.IsDisposed)
                                        {
                                            if (target.FrameworkSession != null && target.FrameworkSession.FrameworkReference != null)
                                            {
                                                targetComputerName = target.FrameworkSession.FrameworkReference.WorkstationName;
                                            }

                                            if (Traces.TraceDataFromServerToClient)
                                            {
                                                message += ". Target computer: " + targetComputerName;
                                                Trace.WriteLineIf(Traces.TraceDataFromServerToClient, message);
                                            }
                                            if (!targetComputerIsDisposed && !request.IsDisposed)
                                            {
                                                this.serverToClientDelegate.BeginInvoke(request.Target, request.DelegateType, request.Key, request.Parameters, this.requestsToClientCallback, null);
                                            }
                                        }
                                        else if (Traces.TraceDataFromServerToClient)
                                        {
                                            Trace.WriteLineIf(Traces.TraceDataFromServerToClient, message);
                                        }
                                        // Tries grows once per resend pass, and the request is
                                        // removed once Tries exceeds 5. For example, a request at
                                        // 5 becomes 6 and is removed.
                                        request.Tries++;
                                        if (request.Tries > 5 || targetComputerIsDisposed)
                                        {
                                            removeKeys.Add(request.Key);
                                            Trace.WriteLineIf(Traces.TraceDataFromServerToClient, "Delete request, too many tries or target is disposed. Target computer: " + targetComputerName);
                                        }
                                        Trace.WriteLineIf(Traces.TraceDataFromServerToClient, "Set ConsecutiveFails to 0. Target computer: " + targetComputerName);
                                        // Any pass that reaches this point without an exception
                                        // resets the session's consecutive failure count.
                                        request.Target.ConsecutiveFails = 0;
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        request.Target.ConsecutiveFails++;
                                        Trace.WriteLineIf(Traces.TraceDataFromServerToClient, "Increase ConsecutiveFails to " + request.Target.ConsecutiveFails + ". Target computer: " + targetComputerName);
                                        // With the default of 3, the third failure in a row
                                        // without a successful pass in between disposes the
                                        // session.
                                        if (request.Target.ConsecutiveFails >= this.maxSessionFails)
                                        {
                                            Trace.WriteLineIf(Traces.TraceDataFromServerToClient, "Max consecutive fails in session, dispose session");
                                            request.Target.Dispose();
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    Trace.WriteLineIf(Traces.TraceDataFromServerToClient, message);
                                    Trace.WriteLineIf(Traces.TraceDataFromServerToClient, "Error checking request from server to client. " + ex.Message + ". Target computer: " + targetComputerName);

                                    request.Tries++;
                                    if (request.Tries > 5 || targetComputerIsDisposed)
                                    {
                                        removeKeys.Add(request.Key);
                                        Trace.WriteLineIf(Traces.TraceDataFromServerToClient, "2.- Delete request, too many tries or target is disposed. Target computer: " + targetComputerName);
                                    }
                                }
                                #endregion
                            }
                        }

                        // Removal takes the lock again. Keys already removed by an acknowledgement
                        // are skipped through ContainsKey.
                        if (removeKeys.Count > 0)
                        {
                            lock (this.checkList)
                            {
                                foreach (int key in removeKeys)
                                {
                                    if (this.checkList.ContainsKey(key))
                                    {
                                        Trace.WriteLineIf(Traces.TraceDataFromServerToClient, "Delete request by timeout: " + key);
                                        this.checkList[key].IsDisposed = true;
                                        this.checkList.Remove(key);
                                    }
                                }
                            }
                        }
                    }
				}
				catch
				{
				}
				// The flag is reset even after errors, because the surrounding catch swallows
				// them.
				this.isCheckingServerToClientRequests = false;
			}
		}
		private void CheckRequestsToClientCallback(IAsyncResult result)
		{
			if(result != null)
			{
				try
				{
					this.checkServerToClientRequestsDelegate.EndInvoke(result);
				}
				catch
				{
				}
			}
			// Clearing the handle lets FrameworkTick start the next check.
			checkRequestsToClientAsyncResult = null;
		}
		#endregion
		#region Sending requests
		private void RequestsToClientCallback(IAsyncResult result)
		{
			if(result != null)
			{
				try
				{
					this.serverToClientDelegate.EndInvoke(result);
				}
				catch
				{
				}
			}
		}
		/// <summary>
		/// Runs on the thread pool. A negative key registers a new check-list entry, and the key is
		/// sent so the client can acknowledge. The client is reached by casting FrameworkReference
		/// to FxClient. On any failure the error is traced and a positive key is dropped from the
		/// check list.
		/// </summary>
		private void ServerToClient(FxSession target, FxAsyncDelegate delegateType, int key, object[] parameters)
		{
			try
			{
				if(target != null && target.FrameworkReference != null)
				{
					if(key < 0)
					{
						key = this.AddToCheckList(target, delegateType, parameters);
					}
					((FxClient)target.FrameworkReference).FromServerToClient(delegateType, key, parameters);
				}
				else
				{
					Trace.WriteLine("Target session is null, fail sending data");
				}
			}
			catch
			{
				Trace.WriteLine("Fail sending data to target session: " + key);
				if(key > 0)
				{
					RemoveFromCheckList(key);
				}
			}
		}
		#endregion

		#region Event List
		/// <summary>
		/// Skips the sender, so only the other live non-system sessions are told to refresh their
		/// event list.
		/// </summary>
		public void SendEventListRefresh(FxSession sender)
		{
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null && !session.IsDisposed && !session.Identity.IsSystem  && session != sender)
				{
					this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.RefreshEventList, -1, null, 
						this.requestsToClientCallback, null);
				}
			}
		}
		#endregion
		#region Request message
		/// <summary>
		/// A null session broadcasts to every live session. A system session gets SendRequestResult
		/// called directly; others get an asynchronous request with the five values in a fixed
		/// order.
		/// </summary>
		public void SendRequestMessageToFramework(FxSession session, FxException exception, int taskType, FxReference unit, FxReference patrol, object extraData)
		{
            if (session == null)
            {
                for (int i = sessions.Count - 1; i >= 0 && i < sessions.Count; i--)
                {
                    FxSession fxSession = GetSession(i);
                    if (fxSession != null && !fxSession.IsDisposed)
                    {
                        if (fxSession.Identity.IsSystem)
                        {
                            FxFramework.Server.SendRequestResult(exception, taskType, unit, patrol, extraData);
                        }
                        else
                        {
                            this.serverToClientDelegate.BeginInvoke(fxSession, FxAsyncDelegate.RequestMessageToFramework, -1, new object[] { exception, taskType, unit, patrol, extraData },
                                this.requestsToClientCallback, null);
                        }
                    }
                }
            }
            else
            {
                if (session.Identity.IsSystem)
                {
                    FxFramework.Server.SendRequestResult(exception, taskType, unit, patrol, extraData);
                }
                else
                {
                    this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.RequestMessageToFramework, -1, new object[] { exception, taskType, unit, patrol, extraData },
                        this.requestsToClientCallback, null);
                }
            }
		}
		#endregion
		#region Send updated objects to clients
		/// <summary>
		/// Sends each live session's queued batches as one request, then clears the whole queue
		/// under the same lock. Afterwards it sends a deferred VAVProcessPending value when one is
		/// waiting.
		/// </summary>
		private void SendUpdatedObjectsToClients()
		{
			if(!this.isSendingUpdatedObjectsToClients)
			{
				this.isSendingUpdatedObjectsToClients = true;
				string message = "";
				lock(this.updatedObjectsToClients)
				{
					if(updatedObjectsToClients.Keys.Count > 0)
					{
						foreach(FxSession session in  updatedObjectsToClients.Keys)
						{
							try
							{
								if(!session.IsDisposed)
								{
									if(updatedObjectsToClients[session] != null || updatedObjectsToClients[session].Count > 0)
									{
										this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.DatabaseObjectsChanged, -1, new object[]{updatedObjectsToClients[session]}, 
											this.requestsToClientCallback, null);
									}
								}
							}
							catch(Exception ex)
							{
								message = ex.Message;
								if(ex.InnerException != null)
								{
									message += ". " + ex.InnerException.Message;
								}
								Trace.WriteLine("Error getting client: " + message);
							}
						}
						// Cleared after the loop even for sessions that were disposed or whose
						// send threw, so their batches are dropped.
						updatedObjectsToClients.Clear();
					}
				}
				if(this.sendVAVProcessPendingValue)
				{
					this.sendVAVProcessPendingValue = false;
					this.SendVAVProcessValueToClients();
				}
				this.isSendingUpdatedObjectsToClients = false;
			}
		}

		private void SendUpdatedObjectsToClientsCallback(IAsyncResult result)
		{
			if(result != null)
			{
				try
				{
					this.sendUpdatedObjectsToClientsDelegate.EndInvoke(result);
				}
				catch
				{
				}
			}
		}
		#endregion

		/// <summary>
		/// Starts the reset-and-recheck cycle described on notifyChanges.
		/// </summary>
		public void NotifyWhenDeleteAll()
		{
			this.notifyChanges = true;
		}
		#region Verify files and folders to remove
		/// <summary>
		/// Deletes the files and folders that sessions queued for removal, within a budget of about
		/// 2 seconds per loop. Each entry has an attempt counter, and an entry is dropped after
		/// repeated failures. When a pass finds nothing to delete and none is left over, a
		/// requested full size check starts.
		/// </summary>
		private void VerifyFilesAndFoldersToRemove()
		{
			if(!this.isVerifingFilesAndFoldersToRemove)
			{
				this.isVerifingFilesAndFoldersToRemove = true;
				DateTime startTime = DateTime.Now;
				TimeSpan timeSpan = TimeSpan.Zero;
				int maxTime = 2;
				bool sendCheckFileSize = false;
				bool hasMoreFiles = false;

                try
                {
                    for (int i = sessions.Count - 1; i >= 0 && i < sessions.Count; i--)
                    {
                        FxSession session = GetSession(i);
                        if (session != null && !session.IsDisposed)
                        {
                            if (session.FilesPendingToDel.Count > 0)
                            {
                                List<string> filesToRemove = new List<string>();
                                // Keys are copied first because entries are removed from the
                                // dictionary while looping.
                                foreach (KeyValuePair<string, int> _file in session.FilesPendingToDel)
                                {
                                    filesToRemove.Add(_file.Key);
                                }
                                foreach (string file in filesToRemove)
                                {
                                    try
                                    {
                                        if (session.FilesPendingToDel.ContainsKey(file))
                                        {
                                            // The counter is raised before each attempt. A failure
                                            // drops the entry only once it exceeds 2; starting
                                            // from 0, the third failed attempt removes it.
                                            session.FilesPendingToDel[file]++;
                                            if (File.Exists(file))
                                            {
                                                File.Delete(file);
                                            }
                                            session.FilesPendingToDel.Remove(file);
                                            sendCheckFileSize = true;
                                        }
                                    }
                                    catch
                                    {
                                        if (session.FilesPendingToDel[file] > 2)
                                        {
                                            session.FilesPendingToDel.Remove(file);
                                        }
                                    }
                                    timeSpan = DateTime.Now - startTime;
                                    // Once the budget is used, the current loop stops and
                                    // hasMoreFiles blocks the size check for this pass.
                                    if (timeSpan.TotalSeconds >= maxTime)
                                    {
                                        hasMoreFiles = true;
                                        break;
                                    }
                                }
                            }
                            if (session.FoldersPendingToDel.Count > 0 && timeSpan.TotalSeconds < maxTime)
                            {
                                List<string> foldersToRemove = new List<string>();
                                foreach (KeyValuePair<string, int> dir in session.FoldersPendingToDel)
                                {
                                    foldersToRemove.Add(dir.Key);
                                }
                                foreach (string folder in foldersToRemove)
                                {
                                    try
                                    {
                                        if (session.FoldersPendingToDel.ContainsKey(folder))
                                        {
                                            session.FoldersPendingToDel[folder]++;
                                            if (Directory.Exists(folder))
                                            {
                                                // Deletes the folder together with everything inside
                                                // it.
                                                Directory.Delete(folder, true);
                                            }
                                            sendCheckFileSize = true;
                                            session.FoldersPendingToDel.Remove(folder);
                                        }
                                    }
                                    catch
                                    {
                                        if (session.FoldersPendingToDel[folder] > 2)
                                        {
                                            session.FoldersPendingToDel.Remove(folder);
                                        }
                                    }
                                    timeSpan = DateTime.Now - startTime;
                                    if (timeSpan.TotalSeconds >= maxTime)
                                    {
                                        hasMoreFiles = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Only a pass that deleted nothing and hit no time limit starts the full size
                    // check requested through NotifyWhenDeleteAll.
                    if (!sendCheckFileSize && !hasMoreFiles)
                    {
                        if (this.notifyChanges)
                        {
                            this.notifyChanges = false;
                            this.BeginCheckDatabaseSize(true);
                        }
                    }
                }
                catch
                {
                    // After an unexpected error, the pending full size check starts anyway.
                    if (this.notifyChanges)
                    {
                        this.notifyChanges = false;
                        this.BeginCheckDatabaseSize(true);
                    }
                }

				this.isVerifingFilesAndFoldersToRemove = false;
			}
		}

		private void VerifyFilesAndFoldersToRemoveCallback(IAsyncResult result)
		{
			if(result != null)
			{
				try
				{
					this.verifyFilesAndFoldersToRemoveDelegate.EndInvoke(result);
				}
				catch
				{
				}
			}
		}
		#endregion

		/// <summary>
		/// Stored here and sent to clients by SendSetUpdateVersionList.
		/// </summary>
		public object UpdateVersionListObj
		{
			get
			{
				return updateVersionListObj;
			}
			set
			{
				updateVersionListObj = value;
			}
		}

		public void SendSetUpdateVersionList(FxException error)
		{
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null && !session.IsDisposed && !session.Identity.IsSystem)
				{
					// Each live non-system session gets the stored list together with the error.
					this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.SetUpdateVersionList, -1, new object[]{this.UpdateVersionListObj, error}, 
						this.requestsToClientCallback, null);
				}
			}
		}

		public void SendUploadProgressUnit(FxReference unit, int progress, Exception ex, bool cancelUpload, bool isUpgrade, object sendConfOptions, FxReference sendTemplate)
		{
			for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
			{
				FxSession session = GetSession(i);
				if(session != null && !session.IsDisposed && !session.Identity.IsSystem)
				{
					// The seven values go in a fixed positional order that the client side must
					// read in the same order.
					this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.UploadProgressUnit, -1, new object[]{unit, progress, ex, cancelUpload, isUpgrade, sendConfOptions, sendTemplate}, 
						this.requestsToClientCallback, null);
				}
			}
		}

		


		/// <summary>
		/// Called with the key the client received, which ends resends of that request.
		/// </summary>
		public void RequestReceived(int requestKey)
		{
			RemoveFromCheckList(requestKey);
		}

		/// <summary>
		/// Takes one snapshot of the framework session's common data and sends it to every live
		/// non-system session.
		/// </summary>
		internal void FireSessionCommonDataChanges()
		{
			if(FrameworkSession != null && !FrameworkSession.IsDisposed)
			{
				FxSessionCommonData commonData = FrameworkSession.GetSessionCommonData();
				for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
				{
					FxSession session = GetSession(i);
					if(session != null && !session.IsDisposed && !session.Identity.IsSystem)
					{
						this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.SessionCommonDataChanges, -1, new object[]{commonData}, 
							this.requestsToClientCallback, null);
					}
				}
			}
		}

		/// <summary>
		/// Returns this machine's local time.
		/// </summary>
		public override DateTime GetServerDateTime()
		{
			return DateTime.Now;
		}
		/// <summary>
		/// Each call pushes the watchdog restart back by a full maxSecondsToResetWatchdog period.
		/// </summary>
		public void WatchDogCall()
		{
			this.lastCall = DateTime.Now;
		}

		#region VAV Monitor
		public FxMonitorVAVState MonitorVAVState
		{
			get
			{
				return monitorVAVState;
			}
			// A change is sent to non-system sessions as a request. For each live system session,
			// the MonitorVAVStateChanged hook is called with the old and new values, once per
			// system session found.
			set
			{
				if(monitorVAVState != value)
				{
					FxMonitorVAVState oldState = monitorVAVState;
					monitorVAVState = value;

					for(int i = sessions.Count-1; i >= 0 && i < sessions.Count; i--)
					{
						FxSession session = GetSession(i);
						if(session != null && !session.IsDisposed)
						{
							if(session.Identity.IsSystem)
							{
								this.MonitorVAVStateChanged(oldState, monitorVAVState);
							}
							else
							{
								this.serverToClientDelegate.BeginInvoke(session, FxAsyncDelegate.MonitorVAVStateChanged, -1, new object[]{monitorVAVState}, this.requestsToClientCallback, null);
							}
						}
					}
				}
			}
		}

		public virtual void MonitorVAVStateChanged(FxMonitorVAVState oldValue, FxMonitorVAVState newValue)
		{
		}

		[FxPropertyAttribute(NoUI = true, Setting = FxPropertySettingCategory.Global)]
		public int KeepVAVInMonitor
		{
			get
			{
				return keepVAVInMonitor;
			}
			set
			{
				if(keepVAVInMonitor != value)
				{
					keepVAVInMonitor = value;
				}
			}
		}
		#endregion

		#region Distinct cache
		/// <summary>
		/// Each entry holds a filter and a CreateTime; entries are removed by CheckDistinctObject.
		/// </summary>
		List<FxDistinctCache> distinctCache = new List<FxDistinctCache>();
		internal List<FxDistinctCache> DistinctCache
		{
			get
			{
				return distinctCache;
			}
		}

		/// <summary>
		/// Works in one of three modes. With an object, it removes entries whose filter matches
		/// that object. With only a filter, it removes entries whose filter is equal. With neither,
		/// it removes entries older than 30 minutes. Errors are only traced.
		/// </summary>
		internal void CheckDistinctObject(FxObject _object, FxFilter filter)
		{
			try
			{
				// A backward loop, so removing entry i does not skip the next one.
				for(int i=DistinctCache.Count-1; i >= 0 && i < DistinctCache.Count; i--)
				{
					if(_object != null)
					{
						if(DistinctCache[i].Filter.MatchesObject(_object))
						{
							DistinctCache.Remove(DistinctCache[i]);
						}
					}
					else if(filter != null)
					{
						if(FxFilter.FilterEquals(filter, DistinctCache[i].Filter))
						{
							DistinctCache.Remove(DistinctCache[i]);
						}
					}
					else
					{
						if((DateTime.Now - DistinctCache[i].CreateTime).TotalMinutes > 30)
						{
							DistinctCache.Remove(DistinctCache[i]);
						}
					}
				}
			}
			catch(System.Exception ex)
			{
				Trace.WriteLine("ERROR checking distinct value: " + ex.Message);
			}
		}
		#endregion

		public virtual void ExecuteOrStopPatrolNow(bool executePatrol, FxReference patrol)
		{
		}
		public virtual void DownloadVideo(FxReference unit, int downloadVideoState, bool cancel, DateTime initDownload, DateTime endDownload)
		{

		}

		#region Delegates
		#region Check DatabaseSize
		/// <summary>
		/// These delegate types are invoked with BeginInvoke, so their targets run on thread-pool
		/// threads and finish through the matching callbacks.
		/// </summary>
		private delegate void CheckDatabaseSizeDelegate(bool checkAll);
		#endregion
		#region Check Requests
		private delegate void CheckServerToClientRequestsDelegate();
		#endregion
		#region Check session leases
		private delegate void CheckSessionsDelegate();
		#endregion
		#region Send Updated Objects To Clients
		private delegate void SendUpdatedObjectsToClientsDelegate();
		#endregion
		#region Send requests to client
		
		/// <summary>
		/// key -1 asks ServerToClient to register a new check-list entry; a non-negative key
		/// resends an existing one.
		/// </summary>
		private delegate void ServerToClientDelegate(FxSession client, FxAsyncDelegate delegateType, int key, object[] parameters);
		#endregion

		#region Verify Files And Folders To Remove
		private delegate void VerifyFilesAndFoldersToRemoveDelegate();
		#endregion
		#endregion
	}
}
