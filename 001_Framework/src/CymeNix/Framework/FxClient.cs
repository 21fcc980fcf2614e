/*
 * Client side of the framework. Almost every server-backed member starts an FxSession method
 * through an asynchronous delegate, blocks in WaitAsyncOperation, and then calls EndInvoke.
 * WaitAsyncOperation polls every 100 ms and, once AsyncRequestTimeout passes, shows a modeless
 * FxTaskInfoDialog, unless cached collections are loading or install mode is on. Object selection
 * tries the framework cache and the FxCachedCollectionsInfo list filled by AddCachedCollections
 * before asking the server. Server pushes arrive in FromServerToClient, which acknowledges the
 * key, re-posts itself onto the framework thread and updates state or raises change events, while
 * FrameworkTick ages the requests registered by AddRequestCheck. SetSession must run before the
 * server-backed members, since they call Framework.FrameworkSession.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Reflection;
using System.Threading;
using CymeNix.Framework.UI;
using CymeNix.Framework.Database;
using CymeNix.Framework.Events;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;

namespace CymeNix.Framework
{
    /// <summary>
    /// Client framework object that is also an ISponsor, so the remoting lease of the session
    /// registered in SetSession asks Renewal before it expires.
    /// </summary>
    public class FxClient : FxFramework, ISponsor
	{
        #region Declarations and attributes
        
	    #region AsyncRequestControl class

        /// <summary>
        /// One outstanding asynchronous request registered by AddRequestCheck; FrameworkTick
        /// compares its StartTime with AsyncRequestTimeout to decide when to open a wait dialog,
        /// and WaitDescription becomes that dialog's label.
        /// </summary>
        internal class FxAsyncRequestControl
        {
            #region DateTime stuffs

            /// <summary>
            /// Initialised when the instance is created, so a request's age counts from
            /// AddRequestCheck unless a caller overwrites it.
            /// </summary>
            DateTime startTime = DateTime.Now;
            public DateTime StartTime
            {
                get
                {
                    return startTime;
                }
                set
                {
                    startTime = value;
                }
            }

            #endregion

            IAsyncResult asyncResult;

            public IAsyncResult AsyncResult
            {
                get
                {
                    return asyncResult;
                }
                set
                {
                    asyncResult = value;
                }
            }

            string waitDescription;

            public string WaitDescription
            {
                get
                {
                    return waitDescription;
                }
                set
                {
                    waitDescription = value;
                }
            }
        }

        #endregion

        #region Cached collections Class

        /// <summary>
        /// Description of one collection to keep cached on the client: RealType is what gets loaded
        /// and kept up to date, Types lists the filter types SelectObjects may answer from it, and
        /// AvoidCacheEachObject is copied onto the live collection.
        /// </summary>
        public class FxCachedCollections
        {
            public FxCachedCollections(Type realType, ArrayList types, bool avoidCacheEachObject)
            {
                this.realType = realType;
                this.types = types;
                this.avoidCacheEachObject = avoidCacheEachObject;
            }

            private Type realType;

            public Type RealType
            {
                get
                {
                    return realType;
                }
            }

            ArrayList types;

            public ArrayList Types
            {
                get
                {
                    return types;
                }
            }

            bool avoidCacheEachObject;

            public bool AvoidCacheEachObject
            {
                get
                {
                    return avoidCacheEachObject;
                }
            }
        }

        #endregion

        #region taskInfoDialog Class
        /// <summary>
        /// Modeless wait dialog built by ShowTaskMessageInfo; Request links it back to the
        /// FxAsyncRequestControl that FrameworkTick tracks, and is null when WaitAsyncOperation
        /// opened it.
        /// </summary>
        [FxClassAttribute(UIClass = true, Translate = false, CommandDock = DockStyle.Bottom)]
        internal class FxTaskInfoDialog : FxDialogBox
        {
            System.Drawing.Image iconImage;

            /// <summary>
            /// Lazily takes the static wait bitmap shared by every wait dialog; the dialog does not
            /// dispose it, FxClient.Dispose does.
            /// </summary>
            [FxPropertyAttribute(Wrapper = FxPropertyWrapperStyle.Transparent, Dock = DockStyle.Left, MaxPerRow = 2, Label = "", SizeMode = PictureBoxSizeMode.CenterImage)]
            public System.Drawing.Image IconImage
            {
                get
                {
                    if (iconImage == null)
                    {
                        iconImage = GetWaitBitmap();                        
                    }
                    return iconImage;
                }
            }

            FxAsyncRequestControl request;

            /// <summary>
            /// NoUI and NoDB keep this back-link out of the generated form and out of persistence.
            /// </summary>
            [FxPropertyAttribute(NoUI = true, NoDB = true)]
            public FxAsyncRequestControl Request
            {
                get
                {
                    return request;
                }
                set
                {
                    request = value;
                }
            }
        }

        /// <summary>
        /// Pairs the dialog's data object with the form that shows it; lookups match on the data
        /// object, and closing acts on the form.
        /// </summary>
        class FxInfoDialog
        {
            public FxInfoDialog(FxTaskInfoDialog taskInfoDialog, IFxForm questionDialog)
            {
                this.taskInfoDialog = taskInfoDialog;
                this.questionDialog = questionDialog;
            }
            FxTaskInfoDialog taskInfoDialog;
            public FxTaskInfoDialog TaskInfoDialog
            {
                get
                {
                    return taskInfoDialog;
                }
            }
            IFxForm questionDialog;
            public IFxForm QuestionDialog
            {
                get
                {
                    return questionDialog;
                }
            }
        }

        #endregion

        #region FxCachedCollectionsInfo

        /// <summary>
        /// Live cached collection built from an FxCachedCollections: the constructor loads it and
        /// subscribes it to updates through KeepUpToDate, and Dispose unsubscribes it.
        /// </summary>
        internal class FxCachedCollectionsInfo : IDisposable
        {
            /// <summary>
            /// The collection is built from filter.Type, so Filter.Type is the key that
            /// RemoveCollectionInCache and GetCachedCollection compare against.
            /// </summary>
            public FxCachedCollectionsInfo(FxCachedCollections cachedType)
            {
                filter = new FxFilter(cachedType.RealType);
                validTypes = cachedType.Types;
                collection = new FxCollection(filter.Type);
                collection.AvoidCacheEachObject = cachedType.AvoidCacheEachObject;
                collection.IsCached = true;
                collection.KeepUpToDate();
            }

            FxFilter filter;

            public FxFilter Filter
            {
                get
                {
                    return filter;
                }
            }

            ArrayList validTypes;

            public ArrayList ValidTypes
            {
                get
                {
                    return validTypes;
                }
            }

            FxCollection collection;

            public FxCollection Collection
            {
                get
                {
                    return collection;
                }
            }

            private bool isDisposed;

            public bool IsDisposed
            {
                get
                {
                    return isDisposed;
                }
            }

            /// <summary>
            /// Both overloads check the flag, so repeated calls unsubscribe only once.
            /// </summary>
            public void Dispose()
            {
                if (!isDisposed)
                {
                    Dispose(true);
                }
            }

            /// <summary>
            /// With disposing false only the flag is set and the collection stays subscribed.
            /// </summary>
            public void Dispose(bool disposing)
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (collection != null)
                        {
                            collection.DontKeepUpToDate();
                            //Don't Dispose the collection to avoid DontKeepUpToDate
                            //work with a disposed object
                        }
                    }
                    isDisposed = true;
                }
            }
        }

        #endregion

        #region FxLoadingObjects

        /// <summary>
        /// Progress dialog used while AddCachedCollections loads and during the repair, copy and
        /// delete operations, whose Percent text FromServerToClient rewrites; each property change
        /// raises its own event for listeners.
        /// </summary>
        [FxClassAttribute(UIClass = true, CommandDock = DockStyle.Bottom, Translate = false)]
        public class FxLoadingObjects : FxDialogBox
        {
            private System.Drawing.Image iconImage;

            [FxPropertyAttribute(Wrapper = FxPropertyWrapperStyle.Transparent, Dock = DockStyle.Left, MaxPerRow = 2, Label = "", SizeMode = PictureBoxSizeMode.CenterImage)]
            public System.Drawing.Image IconImage
            {
                get
                {
                    if (iconImage == null)
                    {
                        iconImage = GetWaitBitmap();
                    }
                    return iconImage;
                }
            }

            string messageCaption;

            [FxPropertyAttribute(MaxPerRow = 2)]
            public string MessageCaption
            {
                get
                {
                    return messageCaption;
                }
                set
                {
                    // MessageCaptionChanged fires only when the text really changes, so assigning
                    // the same caption is silent.
                    if (messageCaption != value)
                    {
                        messageCaption = value;
                        if (MessageCaptionChanged != null)
                        {
                            MessageCaptionChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }

            public event EventHandler MessageCaptionChanged;

            /// <summary>
            /// Generated command button; it only raises CancelOperationFired, and the subscribed
            /// handler asks the session to cancel.
            /// </summary>
            [FxCommandAttribute(LayoutAtEnd = true, Caption = "!strMethodFxLoginFormCancelCaption")]
            public void CancelOperation()
            {
                if (CancelOperationFired != null)
                {
                    CancelOperationFired(this, EventArgs.Empty);
                }
            }

            public event EventHandler CancelOperationFired;

            bool cancelOperationVisible;

            /// <summary>
            /// Set to true by RepairDatabase, CopyDatabase and DeleteEventObjectsByFilter before
            /// the dialog is shown; NoUI keeps the flag itself out of the generated layout.
            /// </summary>
            [FxPropertyAttribute(NoUI = true)]
            public bool CancelOperationVisible
            {
                get
                {
                    return cancelOperationVisible;
                }
                set
                {
                    if (cancelOperationVisible != value)
                    {
                        cancelOperationVisible = value;
                        if (CancelOperationVisibleChanged != null)
                        {
                            CancelOperationVisibleChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }

            public event EventHandler CancelOperationVisibleChanged;
        }

        #endregion

        /// <summary>
        /// Sentinel key used when FromServerToClient re-posts itself to the framework thread, so
        /// the second pass knows the server has already been acknowledged.
        /// </summary>
        private const int keyReceived = -256;

        /// <summary>
        /// Signature of FromServerToClient, used to marshal a callback onto the framework thread
        /// through Client.BeginInvoke.
        /// </summary>
        [Serializable]
        public delegate void FromServerToClientDelegate(FxAsyncDelegate delegateType, int key, object[] parameters);        

        public delegate void SetDatabaseStateDelegate(FxDatabaseState dbState);

        private delegate void SetUpdateVersionListDelegate(object updateVersionList);
                
        bool mustRestartClient;
        FxIdentity identity;
        IFxUIManager uiManager;
        /// <summary>
        /// Non-null only while AddCachedCollections runs; it suppresses wait dialogs and makes
        /// WaitAsyncOperation pump messages.
        /// </summary>
        private FxLoadingObjects loadingObjects;
        private string serverComputerName;
        string databaseStringBuffer;
        int vavWorkOption;
        int audioRTPPort;
        int audioSIPPort;
        /// <summary>
        /// Cache for ServerApplicationDataPath; it stays empty until the server returns a non-empty
        /// path.
        /// </summary>
        private string serverApplicationDataPath;
        /// <summary>
        /// Set while the matching long operation's dialog is open, so FromServerToClient can write
        /// its percent text; reset to null afterwards so late progress callbacks are ignored.
        /// </summary>
        private FxLoadingObjects repairDbMsg;
        private FxLoadingObjects copyDbMsg;
        private FxLoadingObjects deleteEventsMsg;
        /// <summary>
        /// Bare file name; SoundSettingsFile resolves it next to the executing assembly.
        /// </summary>
        string soundSettingsFile = "linphonerc.txt";
        string computerServerName;
        FxSessionCommonData sessionCommonData;
        /// <summary>
        /// Set by infoDialog_ResetUserSessionRequired; once true, every wait loop in this class
        /// returns at its next poll.
        /// </summary>
        bool resetSpv;
        FxDatabaseInformation databaseInformation;
        FxDatabaseState databaseState;
        bool vavProcessPending;
        bool haveCriticalVersion;
        object updateVersionListObj;
        FxException updateLastError;
        bool newsUnreaded;

        #region Async operations control
        /// <summary>
        /// How long a pending call may run before a wait dialog appears; both WaitAsyncOperation
        /// and FrameworkTick measure against it.
        /// </summary>
        TimeSpan AsyncRequestTimeout = TimeSpan.FromSeconds(6);

        /// <summary>
        /// FxAsyncRequestControl entries added by AddRequestCheck, removed by RemoveRequestCheck or
        /// by FrameworkTick once completed.
        /// </summary>
        ArrayList requests = new ArrayList();
        /// <summary>
        /// Open wait dialogs; entries with a Request follow that request's life, and entries
        /// without one belong to a running WaitAsyncOperation.
        /// </summary>
        List<FxInfoDialog> taskInfoDialogs = new List<FxInfoDialog>();
        /// <summary>
        /// Cached collections consulted by SelectObjects, in the order AddCachedCollections added
        /// them.
        /// </summary>
        List<FxCachedCollectionsInfo> savedCollections = new List<FxCachedCollectionsInfo>();
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Runs on the thread that will own the UI; it sets up tracing and the client message sink,
        /// then routes unhandled UI-thread exceptions to Application_ThreadException.
        /// </summary>
        public FxClient(Type translatorType, IFxUIManager uiManager, Type splashWindowType, string applicationName, string applicationDescription, string distributorName, bool installMode, string licenseOwner)
            : base(translatorType, splashWindowType, applicationName, applicationDescription, distributorName, installMode, licenseOwner)
        {
            // Thread.Name can be assigned only once, so a name already set elsewhere is kept.
            if (Thread.CurrentThread.Name == null)
            {
                // Ensure that we always have the main thread name setup. 
                Thread.CurrentThread.Name = "Client Thread";
            }

            InitTracing(true);
            ApplicationMessages = new FxClientMessages();            
            this.uiManager = uiManager;
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            CreateSyncControl();
        }

        #endregion

        /// <summary>
        /// Loads every described collection behind a modeless loading dialog, parented to the root
        /// object's first viewer when there is one. loadingObjects stays non-null for the whole
        /// loop, which stops WaitAsyncOperation from stacking wait dialogs over it and makes it
        /// pump messages. Each FxCachedCollectionsInfo constructor loads and subscribes its
        /// collection before the next one starts.
        /// </summary>
        public void AddCachedCollections(List<FxCachedCollections> types)
        {
            loadingObjects = new FxLoadingObjects();
            loadingObjects.Title = "!strMessageBoxTitleLoadingObjects";
            loadingObjects.Label = "!strMessageBoxTextLoadingObjects";
            loadingObjects.Icon = MessageBoxIcon.None;
            using (IFxForm messageDlg = GetObjectViewerForm(FxViewerStyle.Viewer, new object[] { loadingObjects }, null, false))
            {
                if (FxFramework.Client.RootObject != null && FxFramework.Client.RootObject.Viewers.Count > 0)
                {
                    messageDlg.Show(((Control)FxFramework.Client.RootObject.Viewers[0]).TopLevelControl);
                }
                else
                {
                    messageDlg.Show(null);
                }
                foreach (FxCachedCollections cachedType in types)
                {
                    savedCollections.Add(new FxCachedCollectionsInfo(cachedType));
                }
                // Closed explicitly, and the using block then disposes the form.
                messageDlg.Close(DialogResult.Cancel);
            }
            // Cleared so later waits show their own dialogs again.
            loadingObjects = null;
        }

        /// <summary>
        /// Every entry is scanned without breaking, so if several share the type the last one is
        /// removed; disposing it stops its updates. A type that is not present changes nothing.
        /// </summary>
        public void RemoveCollectionInCache(Type key)
        {
            if (savedCollections != null && savedCollections.Count > 0)
            {
                FxCachedCollectionsInfo toDelete = null;
                foreach (FxCachedCollectionsInfo current in savedCollections)
                {
                    if (current.Filter.Type == key)
                    {
                        toDelete = current;
                    }
                }

                if (toDelete != null)
                {
                    savedCollections.Remove(toDelete);
                    toDelete.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the first entry whose filter type equals type exactly, or null; subclasses and
        /// the ValidTypes lists are not considered here.
        /// </summary>
        public FxCollection GetCachedCollection(Type type)
        {
            FxCollection collection = null;
            if (savedCollections != null && savedCollections.Count > 0)
            {
                foreach (FxCachedCollectionsInfo current in savedCollections)
                {
                    if (current.Filter.Type == type)
                    {
                        collection =  current.Collection;
                        break;
                    }
                }
            }
            return collection;
        }

        #region Properties
        
        public bool MustRestartClient
		{
			get
			{
				return mustRestartClient;
			}
            set
            {
                mustRestartClient = value;
            }
		}

		public FxIdentity Identity
		{
			get
			{
				return identity;
			}
		}

		/// <summary>
		/// The setter discards the value; the identity comes only from the session in SetSession.
		/// </summary>
		public override FxIdentity CurrentIdentity
        {
            get
            {
                return identity;
            }
            set
            {
            }
        }
        
        public IFxUIManager UiManager
        {
            get
            {
                return uiManager;
            }
        }

        #endregion

        #region Framework generic Methods

        /// <summary>
        /// Binds this client to a session. SetFrameworkSession goes first because
        /// ComputerServerName and the other server-backed values below are fetched through it.
        /// Outside StandAlone mode the client registers as sponsor of the session's remoting lease,
        /// so Renewal is asked before the lease expires. The reflector is built last, and
        /// FrameWorkReflectorConstructed is signalled so code waiting on it can proceed.
        /// </summary>
        public void SetSession(FxSession session)
        {
            SetFrameworkSession(session);
            serverComputerName = this.ComputerServerName;
            DatabaseInformation = session.DatabaseInformation;
            // Goes through the property setter, so a value that differs from the current one is
            // also sent back to the server.
            MonitorVAVState = session.MonitorVAVState;
            VAVProcessPending = session.VAVProcessPending;
            HaveCriticalVersion = session.HaveCriticalVersion;
            this.UpdateVersionListObj = session.UpdateVersionListObj;

            if (FxFramework.Framework.ExecutionMode != FxExecutionModes.StandAlone)
            {
                // Acquire a renewal time for this client, so that it learns when the session will be garbage-collected
                // Register as sponsor with the session
                ILease lease = (ILease)RemotingServices.GetLifetimeService(session);
                lease.Register(this);
            }

            identity = session.Identity;
            Reflector = new FxClientReflector();

            // The middle argument tells the reflector whether a UI manager was supplied.
            Reflector.Reflect(false, uiManager != null, false);
            FrameWorkReflectorConstructed.Set();
        }

        /// <summary>
        /// keysOnly starts true and SetButtonsDialogBox may clear it by reference; the new viewer
        /// receives its inverse. The main-tab style applies only when both the caller and the
        /// common base class attribute ask for it.
        /// </summary>
        public IFxObjectViewer GetObjectViewer(FxViewerStyle viewerStyle, IList objects, bool mainTab, FxObject parent)
        {
            FxClassInfo cinfo = FxClassInfo.GetCommonBase(objects);
            bool keysOnly = true;
            uiManager.SetButtonsDialogBox(objects, ref keysOnly); 
            return uiManager.GetNewObjectViewer(viewerStyle, cinfo, mainTab & cinfo.FxClassAttribute.MainTab, parent, !keysOnly);
        }

        /// <summary>
        /// Builds a translated viewer and a translated form from the UI manager, gives the viewer
        /// the objects, then attaches it; the caller owns the returned form and disposes it.
        /// </summary>
        public IFxForm GetObjectViewerForm(FxViewerStyle viewerStyle, IList objects, FxObject parent = null, bool mesh = false)
        {
            IFxObjectViewer viewer;
            viewer = GetObjectViewer(viewerStyle, objects, true, parent);
            viewer.Translate();

            IFxForm newForm = uiManager.GetNewForm();
            newForm.Translate();
            viewer.Value = objects;
            newForm.Viewer = viewer;
            return newForm;
        }

        /// <summary>
        /// Shown modally; the using block disposes the form once the dialog returns.
        /// </summary>
        public void ShowAboutBox()
        {
            FxAboutBox aboutBox = new FxAboutBox();
            aboutBox.CloseCaption = "!strMessageCloseAboutBox";
            using (IFxForm aboutForm = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Viewer, new object[] { aboutBox }, null, false))
            {
                aboutForm.ShowDialog();
            }
        }

        /// <summary>
        /// The text is read from the data object after the modal form has closed, whatever the
        /// dialog result was.
        /// </summary>
        public string ShowInputBox(string label, MessageBoxIcon icon)
        {
            string text = null;
            FxInputBox inputBox = new FxInputBox();
            inputBox.Label = label;
            inputBox.Icon = icon;
            using (IFxForm inputForm = GetObjectViewerForm(FxViewerStyle.DeferredEditor, new object[] { inputBox }, null, false))
            {
                inputForm.ShowDialog();
            }
            text = inputBox.Text;
            return text;
        }

        #endregion

        #region ISponsor Members

        /// <summary>
        /// Each time the lease nears expiry, it is extended by the framework's fixed renewal time.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
			return FxFramework.RenewLeaseTime;
        }

        #endregion

        #region Server interface properties 

        /// <summary>
        /// Both accessors start the session call through an async delegate and block in
        /// WaitAsyncOperation so a wait dialog can appear; EndInvoke then returns the value or
        /// rethrows the exception raised by the call.
        /// </summary>
        public string ServerLanguage
        {
            get
            {
                FxSession.GetServerLanguageDelegate tryRelaunch = new FxSession.GetServerLanguageDelegate(Framework.FrameworkSession.GetServerLanguage);
                IAsyncResult result = tryRelaunch.BeginInvoke(null, null);
                WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");
                return tryRelaunch.EndInvoke(result);
            }
            set
            {
                FxSession.SetServerLanguageDelegate tryLaunch = new FxSession.SetServerLanguageDelegate(Framework.FrameworkSession.SetServerLanguage);
                IAsyncResult result = tryLaunch.BeginInvoke(value, null, null);
                WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");
                tryLaunch.EndInvoke(result);
            }
        }   

        public string DatabaseStringBuffer
        {
            get
            {
                return databaseStringBuffer;
            }
            set
            {
                databaseStringBuffer = value;
                return;
            }
        }
        
        public int VAVWorkOption
        {
            get
            {
                return vavWorkOption;
            }
            set
            {
                vavWorkOption = value;
                return;
            }
        }

        public int AudioRTPPort
        {
            get
            {
                return audioRTPPort;
            }
            set
            {
                audioRTPPort = value;
                return;
            }
        }

        public int AudioSIPPort
        {
            get
            {
                return audioSIPPort;
            }
            set
            {
                audioSIPPort = value;
                return;
            }
        }

        #endregion

        /// <summary>
        /// Reads the current startup config and overwrites only the fields that matter for the
        /// execution mode before writing it back; any other mode writes the file back unchanged.
        /// The UI culture is the application language when set, otherwise the thread's current UI
        /// culture name, for example es-ES.
        /// </summary>
        public void WriteStartupSettings()
        {
            // We are forcing write config files with the current session settings 
            // on terminate application method, this is necessary for UI culture changing at runtime

            FxStartupManager manager = new FxStartupManager();
            FxStartupSettings settings = manager.ReadFromStartupConfig();
            switch (this.ExecutionMode)
            {
                case FxExecutionModes.StandAlone:                                        
                    settings.WorkStationName     = WorkstationName;
                    settings.ExecutionMode       = ExecutionMode;
                    settings.Database            = DatabaseStringBuffer;
                    settings.ApplicationDataPath = this.ApplicationDataPath;
                    settings.UIculture           = base.AppLanguage != String.Empty ? base.AppLanguage : System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                    settings.VAVWorkOption       = this.VAVWorkOption;
                    break;

                case FxExecutionModes.Client:                    
                    settings.WorkStationName     = WorkstationName;
                    settings.ExecutionMode       = ExecutionMode;
                    settings.ServerName          = ServerName;
                    settings.ServerPort          = ServerPort.ToString();
                    settings.ClientPort          = ClientPort.ToString();
                    settings.UIculture           = base.AppLanguage != String.Empty ? base.AppLanguage : System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                    settings.VAVWorkOption       = this.VAVWorkOption;
                    break;

                default : break;
            }

            manager.WriteToStartupConfig(settings);
            return;
        }

        #region Server Server interface methods

        /// <summary>
        /// Uses the server's path as is when the server and this computer have the same name.
        /// Otherwise only the last folder of that path is kept and addressed as a share on the
        /// server: server SRV1 with path C:\Data\App gives \\SRV1\App. A result that is not a
        /// rooted path starting with two backslashes throws FxWrongServerDataPathException.
        /// </summary>
        public override string ApplicationDataPath
       {
            get
            {
                string path = ServerApplicationDataPath;
                if (serverComputerName != ComputerName)
                {
                    path = "\\\\" + serverComputerName + @"\" + Path.GetFileName(path);
                    if (!Path.IsPathRooted(path) || !path.StartsWith(@"\\"))
                    {
                        throw new FxWrongServerDataPathException(path, null);
                    }
                }
                return path;
            }
        }

        #region Sound Settings Filename

        /// <summary>
        /// Resolved beside the executing assembly on every read, so the file follows the install
        /// folder.
        /// </summary>
        private string SoundSettingsFile
        {
            get
            {
                string thisExePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return Path.Combine(thisExePath, soundSettingsFile);
            }
        }
        #endregion

        /// <summary>
        /// Writes one value to the INI file; unlike GetSoundSettings, no exception is caught here.
        /// </summary>
        public void WriteSoundSettings(string sectionName, string entryName, string _value)
        {
            FxIniFile iniFile = new FxIniFile(SoundSettingsFile);
            iniFile.IniWriteValue(sectionName, entryName, _value);
        }

        /// <summary>
        /// Any exception, such as a missing or unreadable file, yields noneValue instead.
        /// </summary>
        public string GetSoundSettings(string sectionName, string entryName, string noneValue)
        {
            string retVal = noneValue;
            try
            {
                FxIniFile iniFile = new FxIniFile(SoundSettingsFile);
                retVal = iniFile.IniReadValue(sectionName, entryName);
            }
            catch
            {
                retVal = noneValue;
            }
            return retVal;
        }
        #endregion

        /// <summary>
        /// With a session, the information is raised locally as InformationPassed; with null, it is
        /// forwarded to the server through the framework session.
        /// </summary>
        public override void SendInformationToSession(FxInformation info, FxSession session)
        {
            if (session != null)
            {
                FireInformationPassed(this, new FxInformationPassedEventArgs(info));
            }
            else
            {
                FrameworkSession.SendInformationToServer(info);
            }
        }

        /// <summary>
        /// OneWay, so remote callers do not wait. With a session, the information is passed on at
        /// most once, as soon as the session identity holds any of the permissions; if it holds
        /// none, nothing is sent. Without a session, the permissions travel to the server with the
        /// information.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public override void SendPrivilegedInformationToSession(FxInformation info, FxSession session, Type[] permissions)
        {
            if (session != null)
            {
                foreach (Type permission in permissions)
                {
                    if (session.Identity.CheckPermission(permission))
                    {
                        SendInformationToSession(info, session);
                        return;
                    }
                }
            }
            else
            {
                FrameworkSession.SendPrivilegedInformationToServer(info, permissions);
            }
        }

        #region Database methods

        /// <summary>
        /// Same blocking pattern as ServerLanguage, in both directions.
        /// </summary>
        public string DatabaseConnectionString
        {
            get
            {
                FxSession.GetDatabaseConnectionStringDelegate tryRelaunch = new FxSession.GetDatabaseConnectionStringDelegate(Framework.FrameworkSession.GetDatabaseConnectionString);
                IAsyncResult result = tryRelaunch.BeginInvoke(null, null);
                WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");
                return tryRelaunch.EndInvoke(result);
            }
            set
            {
                FxSession.SetDatabaseConnectionStringDelegate tryLaunch = new FxSession.SetDatabaseConnectionStringDelegate(Framework.FrameworkSession.SetDatabaseConnectionString);
                IAsyncResult result = tryLaunch.BeginInvoke(value, null, null);
                WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");
                tryLaunch.EndInvoke(result);
            }
        }


        /// <summary>
        /// Fetched once and cached; a null or empty reply leaves the cache empty, so the next read
        /// asks the server again.
        /// </summary>
        public string ServerApplicationDataPath
        {
            get
            {
                if (String.IsNullOrEmpty(serverApplicationDataPath))
                {
                    FxSession.GetServerApplicationDataPathDelegate tryRelaunch = new FxSession.GetServerApplicationDataPathDelegate(Framework.FrameworkSession.GetServerApplicationDataPath);
                    IAsyncResult result = tryRelaunch.BeginInvoke(null, null);
                    WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");
                    serverApplicationDataPath = tryRelaunch.EndInvoke(result);
                    if (!String.IsNullOrEmpty(serverApplicationDataPath))
                    {
                        Trace.WriteLine("Server application data path: " + serverApplicationDataPath);
                    }
                }
                return serverApplicationDataPath;
            }
        }

        /// <summary>
        /// Waits with the update message; a non-null result is copied back into the caller's
        /// command so the caller sees the server's outcome.
        /// </summary>
        public void UpdateDatabase(FxDatabaseCommand command, bool checkVersions)
        {
            FxSession.UpdateDatabaseDelegate tryLaunch = new FxSession.UpdateDatabaseDelegate(Framework.FrameworkSession.UpdateDatabase);
            IAsyncResult result = tryLaunch.BeginInvoke(command, checkVersions, null, null);
            WaitAsyncOperation(result, "!strMessageWaitingForServerUpdate");
            FxDatabaseCommandResult finalCommand = tryLaunch.EndInvoke(result);
            if (finalCommand != null)
            {
                finalCommand.ApplyTo(command);
            }
        }

        public void CompactDatabase()
        {
            FxSession.VoidDelegate tryLaunch = new FxSession.VoidDelegate(Framework.FrameworkSession.CompactDatabase);
            IAsyncResult result = tryLaunch.BeginInvoke(null, null);
            WaitAsyncOperation(result, "!strMessageWaitingForServerCompactDB");
            tryLaunch.EndInvoke(result);
        }

        /// <summary>
        /// The server call starts before the dialog is built, so it runs while the dialog is shown.
        /// The loop pumps messages around a 100 ms wait so the cancel command and the RepairPercent
        /// updates from FromServerToClient stay responsive. If resetSpv is set, the method leaves
        /// at once; the using block still disposes the form.
        /// </summary>
        public void RepairDatabase()
        {
            FxSession.VoidDelegate tryLaunch = new FxSession.VoidDelegate(Framework.FrameworkSession.RepairDatabase);
            IAsyncResult result = tryLaunch.BeginInvoke(null, null);

            repairDbMsg = new FxLoadingObjects();
            repairDbMsg.Title = "!strMessageBoxTitleWaitForTaskTitle";
            repairDbMsg.Label = "!strMessageWaitingForServerRepairDB";
            repairDbMsg.Icon = MessageBoxIcon.None;
            repairDbMsg.CancelOperationVisible = true;
            repairDbMsg.CancelOperationFired += new EventHandler(repairDbMsg_CancelOperationFired);
            // Starting text; FromServerToClient rewrites it on each RepairPercent callback while
            // repairDbMsg is set.
            repairDbMsg.Percent = "          0% " + Framework.Translator.GetLocalizedString("!strMessageCompleted");
            using (IFxForm repairDbMsgView = GetObjectViewerForm(FxViewerStyle.Viewer, new object[] { repairDbMsg }, null, false))
            {
                if (FxFramework.Client.RootObject != null && FxFramework.Client.RootObject.Viewers.Count > 0)
                {
                    repairDbMsgView.Show(((Control)FxFramework.Client.RootObject.Viewers[0]).TopLevelControl);
                }
                else
                {
                    repairDbMsgView.Show(null);
                }
                while (!result.IsCompleted)
                {
                    Application.DoEvents();
                    if (result.AsyncWaitHandle.WaitOne(100, false))
                    {
                        break;
                    }
                    Application.DoEvents();
                    if (resetSpv)
                    {
                        return;
                    }
                }
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added above.
                repairDbMsg.CancelOperationFired -= new EventHandler(repairDbMsg_CancelOperationFired);
                repairDbMsgView.Close(System.Windows.Forms.DialogResult.Cancel);
                // Cleared before EndInvoke so that percent callbacks arriving late are ignored.
                repairDbMsg = null;
                // Rethrows any exception the server raised during the repair.
                tryLaunch.EndInvoke(result);
            }
        }

        /// <summary>
        /// Cancel command handler; it asks the session to cancel only if a session is still bound.
        /// </summary>
        void repairDbMsg_CancelOperationFired(object sender, EventArgs e)
        {
            FxSession session = Framework.FrameworkSession;
            if (session != null)
            {
                session.CancelRepairDatabase();
            }
        }

        public void DeleteDatabaseBackupFile()
        {
            FxSession.VoidDelegate tryLaunch = new FxSession.VoidDelegate(Framework.FrameworkSession.DeleteDatabaseBackupFile);
            IAsyncResult result = tryLaunch.BeginInvoke(null, null);
            WaitAsyncOperation(result, "!strMessageWaitingForServerDeleteBackUp");
            tryLaunch.EndInvoke(result);            
        }

        /// <summary>
        /// Same pattern as RepairDatabase, with progress arriving as BackUpPercent callbacks into
        /// copyDbMsg.
        /// </summary>
        public void CopyDatabase(string targetDir)
        {
            FxSession.CopyDatabaseDelegate tryLaunch = new FxSession.CopyDatabaseDelegate(Framework.FrameworkSession.CopyDatabase);
            IAsyncResult result = tryLaunch.BeginInvoke(targetDir, null, null);
            
            copyDbMsg = new FxLoadingObjects();
            copyDbMsg.Title = "!strMessageBoxTitleWaitForTaskTitle";
            copyDbMsg.Label = "!strMessageWaitingForServerCopyDB";
            copyDbMsg.Icon = MessageBoxIcon.None;
            copyDbMsg.CancelOperationVisible = true;
            copyDbMsg.CancelOperationFired += new EventHandler(copyDbMsg_CancelOperationFired);
            copyDbMsg.Percent = "          0% " + Framework.Translator.GetLocalizedString("!strMessageCompleted");
            using (IFxForm copyDbMsgView = GetObjectViewerForm(FxViewerStyle.Viewer, new object[] { copyDbMsg }, null, false))
            {
                if (FxFramework.Client.RootObject != null && FxFramework.Client.RootObject.Viewers.Count > 0)
                {
                    copyDbMsgView.Show(((Control)FxFramework.Client.RootObject.Viewers[0]).TopLevelControl);
                }
                else
                {
                    copyDbMsgView.Show(null);
                }
                while (!result.IsCompleted)
                {
                    Application.DoEvents();
                    if (result.AsyncWaitHandle.WaitOne(100, false))
                    {
                        break;
                    }
                    Application.DoEvents();
                    if (resetSpv)
                    {
                        return;
                    }
                }
                copyDbMsg.CancelOperationFired -= new EventHandler(copyDbMsg_CancelOperationFired);
                copyDbMsgView.Close(System.Windows.Forms.DialogResult.Cancel);
                copyDbMsg = null;
                tryLaunch.EndInvoke(result);
            }

        }

        void copyDbMsg_CancelOperationFired(object sender, EventArgs e)
        {
            FxSession session = Framework.FrameworkSession;
            if (session != null)
            {
                session.CancelCopyDatabase();
            }
        }
        
        public void RefreshDatabaseInformation(bool checkAll)
        {
            FxSession.RefreshDatabaseInformationDelegate tryLaunch = new FxSession.RefreshDatabaseInformationDelegate(Framework.FrameworkSession.RefreshDatabaseInformation);
            IAsyncResult result = tryLaunch.BeginInvoke(checkAll, null, null);
            WaitAsyncOperation(result, "!strMessageWaitingForServerGetDBInfo");
            tryLaunch.EndInvoke(result);
        }

        /// <summary>
        /// Blocks with the deleted-info message and returns the size the server reports.
        /// </summary>
        public long GetDeletedObjectsFxFileSpace(DateTime endDate)
        {
            FxSession.GetDeletedObjectsFxFileSpaceDelegate tryLaunch = new FxSession.GetDeletedObjectsFxFileSpaceDelegate(Framework.FrameworkSession.GetDeletedObjectsFxFileSpace);
            IAsyncResult result = tryLaunch.BeginInvoke(endDate, null, null);
            WaitAsyncOperation(result, "!strMessageWaitingForServerGetDeleteInfo");
            return tryLaunch.EndInvoke(result);
        }

        /// <summary>
        /// Same pattern as RepairDatabase, with progress from DeletePercent callbacks; the current
        /// session is passed to the server call too. Returns the count reported by the server, or 0
        /// when resetSpv ends the wait early.
        /// </summary>
        public int DeleteEventObjectsByFilter(FxFilter filter, bool removeAll)
        {
            FxSession.DeleteEventObjectsByFilterDelegate tryLaunch = new FxSession.DeleteEventObjectsByFilterDelegate(Framework.FrameworkSession.DeleteEventObjectsByFilter);
            IAsyncResult result = tryLaunch.BeginInvoke(filter, FrameworkSession, removeAll, null, null);

            deleteEventsMsg = new FxLoadingObjects();
            deleteEventsMsg.Title = "!strMessageBoxTitleWaitForTaskTitle";
            deleteEventsMsg.Label = "!strMessageWaitingForServerDeleteObjectsByFilter";
            deleteEventsMsg.Icon = MessageBoxIcon.None;
            deleteEventsMsg.CancelOperationVisible = true;
            deleteEventsMsg.CancelOperationFired += new EventHandler(deleteEventsMsg_CancelOperationFired);
            deleteEventsMsg.Percent = "          0% " + Framework.Translator.GetLocalizedString("!strMessageCompleted");
            using(IFxForm deleteEventsMsgView = GetObjectViewerForm(FxViewerStyle.Viewer, new object[] { deleteEventsMsg }, null, false))
            {
                if (FxFramework.Client.RootObject != null && FxFramework.Client.RootObject.Viewers.Count > 0)
                {
                    deleteEventsMsgView.Show(((Control)FxFramework.Client.RootObject.Viewers[0]).TopLevelControl);
                }
                else
                {
                    deleteEventsMsgView.Show(null);
                }
                while (!result.IsCompleted)
                {
                    Application.DoEvents();
                    if (result.AsyncWaitHandle.WaitOne(100, false))
                    {
                        break;
                    }
                    Application.DoEvents();
                    if (resetSpv)
                    {
                        return 0;
                    }
                }
                deleteEventsMsg.CancelOperationFired -= new EventHandler(deleteEventsMsg_CancelOperationFired);
                deleteEventsMsgView.Close(System.Windows.Forms.DialogResult.Cancel);
                deleteEventsMsg = null;
                return tryLaunch.EndInvoke(result);
            }            
        }

        /// <summary>
        /// Cancels on the server first, then calls the virtual hook so a subclass can handle its
        /// own side.
        /// </summary>
        void deleteEventsMsg_CancelOperationFired(object sender, EventArgs e)
        {
            FxSession session = Framework.FrameworkSession;
            if (session != null)
            {
                session.CancelDeleteEventObjectsByFilter();
            }
            CancelDeleteEventObjectsByFilter();
        }

        /// <summary>
        /// Empty hook for subclasses, called after a delete-by-filter cancel.
        /// </summary>
        public virtual void CancelDeleteEventObjectsByFilter()
        {
        }

        public void DeleteObjectsByFilter(FxFilter filter)
        {
            FxSession.DeleteObjectsByFilterDelegate tryLaunch = new FxSession.DeleteObjectsByFilterDelegate(Framework.FrameworkSession.DeleteObjectsByFilter);
            IAsyncResult result = tryLaunch.BeginInvoke(filter, null, null);
            WaitAsyncOperation(result, "!strMessageWaitingForServerDeleteObjectsByFilter");
            tryLaunch.EndInvoke(result);
        }

        /// <summary>
        /// Blocks with the get-objects message and returns the server's count.
        /// </summary>
        public int GetObjectsNumber(FxFilter filter)
        {
            int objects = 0;
            // Try to load in the session.
            FxSession.GetObjectsNumberDelegate tryLaunch = new FxSession.GetObjectsNumberDelegate(Framework.FrameworkSession.GetObjectsNumber);
            IAsyncResult result = tryLaunch.BeginInvoke(filter, null, null);

            WaitAsyncOperation(result, "!strMessageWaitingForServerGetObjects");
            objects = tryLaunch.EndInvoke(result);
            return objects;
        }

        /// <summary>
        /// Wraps the single key in an array for the general overload.
        /// </summary>
        public FxObject SelectObject(Type type, int key, Type returnedType)
        {
            return SelectObject(type, new object[] { key }, returnedType);
        }

        /// <summary>
        /// Looks in the framework cache first; only a miss goes to the server, and a non-null reply
        /// is added to the cache so the next lookup hits.
        /// </summary>
        public FxObject SelectObject(Type type, object[] keys, Type returnedType)
        {
            FxObject selectedObject;
            if (!FrameworkCache.GetFxObject(type, keys, returnedType, out selectedObject))
            {
                // Try to load in the session.
                FxSession.SelectObjectKeysDelegate tryLaunch = new FxSession.SelectObjectKeysDelegate(Framework.FrameworkSession.SelectObject);
                IAsyncResult result = tryLaunch.BeginInvoke(type, keys, returnedType, null, null);

                WaitAsyncOperation(result, "!strMessageWaitingForServerGetObjects");
                selectedObject = tryLaunch.EndInvoke(result);
                if (selectedObject != null)
                {
                    FrameworkCache.AddFxObject(selectedObject);
                }
            }
            return selectedObject;
        }

        /// <summary>
        /// Answers from the first cached collection whose ValidTypes contains filter.Type when it
        /// can, otherwise from the server. filter must not be null while any cached collection is
        /// registered. An answer from a cached collection ignores start and numObjects and is not
        /// added to the framework cache again.
        /// </summary>
        public FxObject[] SelectObjects(FxFilter filter, Type returnedType, Boolean addToCache, int start, int numObjects, bool isCachedCollection)
        {
            DateTime Start2 = DateTime.Now;
            if (FxFramework.Traces.TraceSelects)
            {
                Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": " + Start2.ToLongTimeString() + ": FxClient.SelectObjects: Begin. Type: " + (filter != null && filter.Type != null ? filter.Type.ToString() : "NULL"));
                Trace.Indent();
            }
            
            FxObject[] objects = null;

            foreach (FxCachedCollectionsInfo cct in this.savedCollections)
            {
                if (cct.ValidTypes.Contains(filter.Type))
                {
                    // A collection that is not loaded yet ends the search, and the server is
                    // asked.
                    if (cct.Collection.Objects == null)
                    {
                        break;
                    }
                    else
                    {
                        // With no conditions the whole collection is returned, and an ArrayList is
                        // converted to an array first.
                        if (filter.Conditions.Count == 0)
                        {
                            if (cct.Collection.Objects.GetType() == typeof(ArrayList))
                            {
                                objects = (FxObject[])((ArrayList)cct.Collection.Objects).ToArray(typeof(FxObject));
                            }
                            else
                            {
                                objects = (FxObject[])cct.Collection.Objects;
                            }
                        }
                        else
                        {
                            // A condition whose FxValueFilter base type this collection cannot
                            // answer makes the loop skip to the next candidate collection.
                            bool found = false;
                            foreach(FxCondition condition in filter.Conditions)
                            {
                                if (condition.Value is FxValueFilter)
                                {
                                    FxValueFilter vf = condition.Value as FxValueFilter;
                                    if (vf != null && !cct.ValidTypes.Contains(vf.BaseType))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }                            
                            if (found)
                            {
                                continue;
                            }
                            // Filtered locally; no match gives an empty array rather than null, so
                            // the server is not asked.
                            ArrayList objs = new ArrayList();
                            foreach (FxObject obj in cct.Collection.Objects)
                            {
                                if (filter.MatchesObject(obj))
                                {
                                    objs.Add(obj);
                                }
                            }

                            if (objs.Count > 0)
                            {
                                objects = (FxObject[])objs.ToArray(typeof(FxObject));
                            }
                            else
                            {
                                objects = new FxObject[0];
                            }
                        }
                        addToCache = !cct.Collection.AvoidCacheEachObject;
                        break;
                    }
                }
            }

            if (objects == null)
            {
                FxSession.SelectObjectsDelegate tryLaunch = new FxSession.SelectObjectsDelegate(Framework.FrameworkSession.SelectObjects);
                IAsyncResult result = tryLaunch.BeginInvoke(filter, returnedType, start, numObjects, null, null);
                
                WaitAsyncOperation(result, "!strMessageWaitingForServerGetObjects");
                objects = tryLaunch.EndInvoke(result);
                if (objects != null)
                {
                    // Replies at or above FxSession.AmountOfData objects are reported to the
                    // session.
                    if (objects.Length >= FxSession.AmountOfData)
                    {
                        FxFramework.Framework.FrameworkSession.BigAmountOfDataReceived();
                    }
                }
            }
            else
            {
                // Objects from a cached collection already live there, so they are not added one
                // by one.
                addToCache = false;
            }

            if (objects != null)
            {
                if (objects.Length > 0)
                {
                    // Each object is added with isCachedCollection passed through to the framework
                    // cache.
                    if (addToCache)
                    {
                        DateTime addCacheStart = DateTime.Now;
                        foreach (FxObject _object in objects)
                        {
                            FrameworkCache.AddFxObject(_object, isCachedCollection);
                        }
                        if (FxFramework.Traces.TraceSelects)
                        {
                            TimeSpan addCacheTime = DateTime.Now - addCacheStart;
                            Trace.WriteLine("Time to add objects to cache:" + addCacheTime.TotalMilliseconds);
                        }
                    }
                }
            }

            if (FxFramework.Traces.TraceSelects)
            {
                Trace.Unindent();
                DateTime End = DateTime.Now;
                TimeSpan Diff = End - Start2;

                if (objects != null && filter != null)
                {
                    Trace.WriteLine("(" + objects.Length + ") (" + filter.Type + ") Receive list in client: " + DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss,FF"));
                }

                Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": " + End.ToLongTimeString() + ": FxClient.SelectObjects: End: " + Diff.ToString() + ". Type: " + (filter != null && filter.Type != null ? filter.Type.ToString() : "NULL"));
            }

            return objects;
        }

        /// <summary>
        /// Blocks with the get-objects message and returns the distinct values of the property.
        /// </summary>
        public object[] SelectDistinct(FxFilter filter, string propertyName)
        {
            // Try to load in the session.
            FxSession.SelectDistinctDelegate tryLaunch = new FxSession.SelectDistinctDelegate(Framework.FrameworkSession.SelectDistinct);
            IAsyncResult result = tryLaunch.BeginInvoke(filter, propertyName, null, null);

            WaitAsyncOperation(result, "!strMessageWaitingForServerGetObjects");
            return tryLaunch.EndInvoke(result);
        }

        

        #endregion

        #region Server information properties
        /// <summary>
        /// Fetched once; any non-null reply, even an empty one, is kept for later reads.
        /// </summary>
        public string ComputerServerName
        {
            get
            {
                if (computerServerName == null)
                {
                    FxSession.GetComputerServerNameDelegate tryRelaunch = new FxSession.GetComputerServerNameDelegate(Framework.FrameworkSession.GetComputerServerName);
                    IAsyncResult result = tryRelaunch.BeginInvoke(null, null);
                    WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");
                    computerServerName = tryRelaunch.EndInvoke(result);
                }
                return computerServerName;
            }
        }

        /// <summary>
        /// The getter fetches once and caches. The setter stores locally first, then pushes to the
        /// server and blocks until done; the SetSessionCommonData callback, by contrast, replaces
        /// the field without pushing back.
        /// </summary>
        public FxSessionCommonData SessionCommonData
        {
            get
            {
                if (sessionCommonData == null)
                {
                    FxSession.GetSessionCommonDataDelegate tryRelaunch = new FxSession.GetSessionCommonDataDelegate(Framework.FrameworkSession.GetSessionCommonData);
                    IAsyncResult result = tryRelaunch.BeginInvoke(null, null);
                    WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");

                    // Return session metadata information
                    sessionCommonData = tryRelaunch.EndInvoke(result);
                }
                return sessionCommonData;
            }
            set
            {
                sessionCommonData = value;
                FxSession.SetSessionCommonDataDelegate tryLaunch = new FxSession.SetSessionCommonDataDelegate(Framework.FrameworkSession.SetSessionCommonData);
                IAsyncResult result = tryLaunch.BeginInvoke(value, null, null);
                WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");
                tryLaunch.EndInvoke(result);
            }
        }

        #endregion

        #region Asynchronous operations methods

        /// <summary>
        /// Blocks the caller until result completes, polling every 100 ms; messages are pumped only
        /// while loadingObjects or a wait dialog is up. Each time AsyncRequestTimeout passes
        /// without completion, the interval restarts, and the first time a wait dialog opens unless
        /// loading or install mode. Example: a call that ends after 8 s shows the dialog near 6 s,
        /// closes it on completion and traces about 8 seconds with the caller's name. The caller
        /// still calls EndInvoke.
        /// </summary>
        private void WaitAsyncOperation(IAsyncResult result, string waitDescription)
        {
            DateTime opStart = DateTime.Now;
            DateTime pmStart = DateTime.Now;
            TimeSpan diferencia = TimeSpan.Zero;
            FxInfoDialog taskInfo = null;

            while (!result.IsCompleted)
            {
                if (loadingObjects != null || taskInfo != null)
                {
                    Application.DoEvents();
                }
                // WaitOne returning true means the call finished during this poll.
                if (result.AsyncWaitHandle.WaitOne(100, false))
                {
                    break;
                }
                if (loadingObjects != null || taskInfo != null)
                {
                    Application.DoEvents();
                }
                diferencia = DateTime.Now - pmStart;
                // A session reset ends the wait at once and skips the cleanup and timing below.
                if (resetSpv)
                {
                    return;
                }
                if (diferencia < AsyncRequestTimeout)
                {
                    continue;
                }

                if (!result.IsCompleted)
                {
                    if (taskInfo == null)
                    {
                        if (loadingObjects == null)
                        {
                            // Don't display this dialog if loadingObjects is not null.
                            // It is probably that the session is loading, some cached collections.
                            if (!InstallMode)
                            {
                                taskInfo = ShowTaskMessageInfo(null, waitDescription);
                                if (taskInfo != null)
                                {
                                    taskInfoDialogs.Add(taskInfo);
                                }
                            }
                        }
                    }
                }

                // Restarting the interval makes the check above run once per timeout period rather
                // than on every poll.
                pmStart = DateTime.Now;
            }

            diferencia = DateTime.Now - opStart;
            try
            {
                if (taskInfo != null)
                {
                    RemoveInfoDialog(null, taskInfo);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error removing task info dialog from Wait method: " + ex.Message);
            }

            // Only waits longer than one second are traced, naming the calling method from the
            // stack frame one level up.
            if (diferencia.TotalSeconds > 1)
            {
                StackFrame sf = new StackFrame(1, false);
                MethodBase mb = sf.GetMethod();
                Trace.WriteLine("Wait for completion of asynchronous operation " + mb.DeclaringType.Name + "." + mb.Name + " took " + diferencia.TotalSeconds + " seconds");
            }
        }

        /// <summary>
        /// Registers a call for FrameworkTick to watch; a call that has already completed is not
        /// tracked. StartTime is the moment of this call.
        /// </summary>
        public void AddRequestCheck(IAsyncResult result, string waitDescription)
        {
            FxAsyncRequestControl check = new FxAsyncRequestControl();
            check.AsyncResult = result;
            check.WaitDescription = waitDescription;
            if (!result.IsCompleted)
            {
                requests.Add(check);
            }
        }

        /// <summary>
        /// Removes the first entry whose result equals the given one and closes its wait dialog;
        /// errors are traced, not thrown.
        /// </summary>
        public void RemoveRequestCheck(IAsyncResult result)
        {
            if (requests.Count > 0)
            {
                FxAsyncRequestControl requestToRemove = null;
                try
                {
                    foreach (FxAsyncRequestControl check in requests)
                    {
                        if (check.AsyncResult.Equals(result))
                        {
                            requestToRemove = check;
                            break;
                        }
                    }
                    if (requestToRemove != null)
                    {
                        RemoveInfoDialog(requestToRemove, null);
                        requests.Remove(requestToRemove);
                    }
                }
                catch (Exception)
                {
                    Trace.WriteLine("Error removing check point");
                }
            }
        }

        #endregion

        #region ClientTick Methods

        /// <summary>
        /// Periodic sweep: drops completed requests and their dialogs, opens a wait dialog for each
        /// request older than AsyncRequestTimeout that has none, then closes dialogs whose request
        /// is gone, and finally runs the base tick.
        /// </summary>
        protected override void FrameworkTick()
        {
            DateTime Start = DateTime.Now;
            if (FxFramework.Traces.TraceTicks)
            {
                Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": " + Start.ToLongTimeString() + ": FxClient.FrameworkTick: Begin");
                Trace.Indent();
            }
            if (requests.Count > 0)
            {
                // Iterates a copy because completed entries are removed from requests inside the
                // loop.
                ArrayList localRequests = (ArrayList)requests.Clone();
                foreach (FxAsyncRequestControl check in localRequests)
                {
                    try
                    {
                        if (check.AsyncResult.IsCompleted)
                        {                            
                            RemoveInfoDialog(check, null);
                            requests.Remove(check);
                        }
                    }
                    catch (Exception)
                    {
                        // A failure while inspecting a request also discards it and its dialog.
                        if (check != null)
                        {
                            try
                            {
                                RemoveInfoDialog(check, null);
                                requests.Remove(check);
                            }
                            catch (Exception)
                            {
                                Trace.WriteLine("-> Error removing check point in timer");
                            }
                        }
                    }
                }

                if (!InstallMode)
                {
                    try
                    {
                        foreach (FxAsyncRequestControl check in requests)
                        {
                            TimeSpan diferencia = DateTime.Now - check.StartTime;
                            // Not while cached collections are loading or in install mode, and at
                            // most one dialog per request, as checked by HasInfoDialog.
                            if (diferencia > AsyncRequestTimeout && !check.AsyncResult.IsCompleted && loadingObjects == null && !this.InstallMode && !HasInfoDialog(check))
                            {
                                FxInfoDialog taskInfo = ShowTaskMessageInfo(check, check.WaitDescription);
                                if (taskInfo != null)
                                {
                                    taskInfoDialogs.Add(taskInfo);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Trace.WriteLine("Error accessing check point");
                    }
                }
            }

            try
            {
                // Remove all unexisting requests (that is, the operation has been completed in the server)
                List<FxInfoDialog> taskInfoDialogsToBeRemoved = new List<FxInfoDialog>();
                foreach (FxInfoDialog taskInfo in taskInfoDialogs)
                {
                    // Dialogs without a Request belong to WaitAsyncOperation and are left alone
                    // here.
                    if (taskInfo.TaskInfoDialog != null)
                    {
                        if (taskInfo.TaskInfoDialog.Request != null)
                        {
                            bool founded = false;
                            foreach (FxAsyncRequestControl check in requests)
                            {
                                if (taskInfo.TaskInfoDialog.Request.Equals(check))
                                {
                                    founded = true;
                                    break;
                                }
                            }
                            if (!founded)
                            {
                                taskInfoDialogsToBeRemoved.Add(taskInfo);
                            }
                        }
                    }
                }
                if (taskInfoDialogsToBeRemoved.Count > 0)
                {
                    // The dialogs to close sit in a separate list, so taskInfoDialogs is not
                    // enumerated while RemoveInfoDialog changes it.
                    for (int x = taskInfoDialogsToBeRemoved.Count - 1; x >= 0 && x < taskInfoDialogsToBeRemoved.Count; x--)
                    {
                        RemoveInfoDialog(null, taskInfoDialogsToBeRemoved[x]);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error removing task info dialog from tick: " + ex.Message);
            }
            base.FrameworkTick();
            if (FxFramework.Traces.TraceTicks)
            {
                Trace.Unindent();
                DateTime End = DateTime.Now;
                TimeSpan Diff = End - Start;

                Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": " + End.ToLongTimeString() + ": FxClient.FrameworkTick: End: " + Diff.ToString());
            }
        }        

        /// <summary>
        /// Closes the wait dialog that raised this event, sets resetSpv so every pending wait loop
        /// returns, then logs out through the client.
        /// </summary>
        void infoDialog_ResetUserSessionRequired(object sender, EventArgs e)
        {
            FxTaskInfoDialog infoDialog = sender as FxTaskInfoDialog;
            if (infoDialog != null)
            {
                try
                {
                    FxInfoDialog foundDialog = null;
                    foreach (FxInfoDialog dialog in taskInfoDialogs)
                    {
                        if (dialog.TaskInfoDialog != null)
                        {
                            if (dialog.TaskInfoDialog.Equals(infoDialog))
                            {
                                foundDialog = dialog;
                                break;
                            }
                        }
                    }

                    if (foundDialog != null)
                    {
                        RemoveInfoDialog(null, foundDialog);
                    }                    
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error removing task info dialog from ResetUserSessionRequired event: " + ex.Message);
                }
            }
            resetSpv = true;
            FxFramework.Client.Logout();
        }

        /// <summary>
        /// FxAsyncRequestControl does not override Equals, so this matches the same instance only.
        /// </summary>
        private bool HasInfoDialog(FxAsyncRequestControl request)
        {
            foreach (FxInfoDialog taskinfo in taskInfoDialogs)
            {
                if (taskinfo.TaskInfoDialog != null && request.Equals(taskinfo.TaskInfoDialog.Request))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With only a request, the first dialog linked to it is looked up; with a dialog, that one
        /// is used. Either way the entry leaves taskInfoDialogs and its form is closed with OK and
        /// disposed. A request with no linked dialog, or two nulls, does nothing.
        /// </summary>
        private void RemoveInfoDialog(FxAsyncRequestControl request, FxInfoDialog dialog)
        {
            if (dialog == null && request != null)
            {
                FxInfoDialog dialogToRemove = null;
                foreach (FxInfoDialog taskinfo in taskInfoDialogs)
                {
                    if (taskinfo.TaskInfoDialog != null && taskinfo.TaskInfoDialog.Request != null && taskinfo.TaskInfoDialog.Request.Equals(request))
                    {
                        dialogToRemove = taskinfo;
                        break;
                    }
                }
                if (dialogToRemove != null)
                {
                    taskInfoDialogs.Remove(dialogToRemove);
                    if (dialogToRemove.QuestionDialog != null)
                    {
                        dialogToRemove.QuestionDialog.Close(DialogResult.OK);
                        dialogToRemove.QuestionDialog.Dispose();
                    }
                }
            }
            else if (dialog != null)
            {
                taskInfoDialogs.Remove(dialog);
                if (dialog.QuestionDialog != null)
                {
                    dialog.QuestionDialog.Close(DialogResult.OK);
                    dialog.QuestionDialog.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns null while loadingObjects is set. Otherwise shows a modeless wait form, parented
        /// like the other dialogs, and returns it paired with its data; the caller adds the pair to
        /// taskInfoDialogs, and the form is later closed and disposed through RemoveInfoDialog or
        /// Dispose.
        /// </summary>
        private FxInfoDialog ShowTaskMessageInfo(FxAsyncRequestControl request, string waitDescription)
        {
            FxInfoDialog taskInfo = null;
            if (loadingObjects == null)
            {
                FxTaskInfoDialog taskInfoDialog = null;
                taskInfoDialog = new FxTaskInfoDialog();
                taskInfoDialog.Title = "!strMessageBoxTitleWaitForTaskTitle";
                taskInfoDialog.Label = waitDescription;
                taskInfoDialog.Icon = MessageBoxIcon.None;
                taskInfoDialog.Request = request;
                IFxForm infoDialog = GetObjectViewerForm(FxViewerStyle.Viewer, new object[] { taskInfoDialog }, null, false);

                if (FxFramework.Client.RootObject != null && FxFramework.Client.RootObject.Viewers.Count > 0)
                {
                    infoDialog.Show(((Control)FxFramework.Client.RootObject.Viewers[0]).TopLevelControl);
                }
                else
                {
                    infoDialog.Show(null);
                }
                taskInfo = new FxInfoDialog(taskInfoDialog, infoDialog);
            }
            return taskInfo;
        }

        #endregion

        /// <summary>
        /// Empty hook for subclasses; infoDialog_ResetUserSessionRequired calls it through
        /// FxFramework.Client.
        /// </summary>
        public virtual void Logout()
        {
        }

		#region IDispose

		/// <summary>
		/// Stops updates of the cached collections, releases the shared wait bitmap and closes open
		/// wait dialogs before the base disposes. The bitmap is static, so it is set to null and
		/// GetWaitBitmap would load it again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (savedCollections != null && savedCollections.Count > 0)
					{
						foreach (FxCachedCollectionsInfo info in savedCollections)
						{
							info.Dispose();
						}
					}
                    if (waitBitmap != null)
                    {
                        waitBitmap.Dispose();
                        waitBitmap = null;
                    }
                    if (taskInfoDialogs != null && taskInfoDialogs.Count > 0)
                    {
                        foreach (FxInfoDialog dialog in this.taskInfoDialogs)
                        {
                            dialog.QuestionDialog.Close(DialogResult.OK);
                            dialog.QuestionDialog.Dispose();
                        }
                    }
				}
			}
			base.Dispose(disposing);
		}

        #endregion

        #region To implement client

		/// <summary>
		/// Acts only when SaveUnhandledExceptionAsEvent is on: it traces the exception, saves it as
		/// a programmer event, shows a message box and breaks into an attached debugger.
		/// </summary>
		private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
            if (FxFramework.Traces.SaveUnhandledExceptionAsEvent)
            {
                if (e.Exception != null)
                {
                    Trace.WriteLine("ThreadException: " + e.Exception.ToString());
                }
                FxException exc = new FxException("!strExceptionUnhandledMessage", e.Exception, new object[] { e.Exception.Message });
                FxProgrammerEvent programmerEvent = new FxProgrammerEvent(exc);
                programmerEvent.Save();
                ApplicationMessages.ShowMessageBox(exc.Message, exc.InnerException, "!strExceptionUnhandledCaption", MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);

                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
		}
		#endregion

		#region DatabaseInformationChanged Event
        /// <summary>
        /// DatabaseInformationChanged fires only when the new value differs by !=.
        /// </summary>
        public FxDatabaseInformation DatabaseInformation
		{
			get
			{
				return databaseInformation;
			}
			set
			{
				if (databaseInformation != value)
				{
					databaseInformation = value;
					if (DatabaseInformationChanged != null)
					{
						DatabaseInformationChanged(this, EventArgs.Empty);
					}
				}
			}
		}

        public event EventHandler DatabaseInformationChanged;
		#endregion

		#region DatabaseStatusChanged Event

		#region DatabaseState property

		/// <summary>
		/// Method form of the DatabaseState setter, called by FromServerToClient for
		/// SetDatabaseState callbacks.
		/// </summary>
		public void SetDatabaseState(FxDatabaseState dbState)
		{
			this.DatabaseState = dbState;
		}

        public override FxDatabaseState DatabaseState
		{
			get
			{
				return databaseState;
			}
			set
			{
				if (databaseState != value)
				{
					databaseState = value;

					if (DatabaseStatusChanged != null)
					{
						DatabaseStatusChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		#endregion

        public event EventHandler DatabaseStatusChanged;

		#endregion

		#region VAVProcessPendingChanged Event

		#region VAVProcessPending property
		/// <summary>
		/// Set from the session in SetSession and by SetVAVProcessPending callbacks; the event
		/// fires only on a real change.
		/// </summary>
		public bool VAVProcessPending
		{
			get
			{
				return vavProcessPending;
			}
			set
			{
				if (vavProcessPending != value)
				{
					vavProcessPending = value;
					if (VAVProcessPendingChanged != null)
					{
						VAVProcessPendingChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		#endregion

        public event EventHandler VAVProcessPendingChanged;

		#endregion
		
		#region CriticialVersion Event

		#region CriticialVersion property

		/// <summary>
		/// Set from the session in SetSession and by SetUnitCriticalVersion callbacks; the event
		/// fires only on a real change.
		/// </summary>
		public bool HaveCriticalVersion
		{
			get
			{
				return haveCriticalVersion;
			}
			set
			{
				if (haveCriticalVersion != value)
				{
					haveCriticalVersion = value;

					if (HaveCriticalVersionChanged != null)
					{
						HaveCriticalVersionChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		#endregion

        public event EventHandler HaveCriticalVersionChanged;

		#endregion

		#region UpdateVersionListChanged Event

		#region SetUpdateVersionListObject Method

		/// <summary>
		/// The error is stored first so UpdateVersionListChanged handlers raised by the property
		/// can already read UpdateLastError. If the list object equals the current one, no event
		/// fires even when the error is new.
		/// </summary>
		public void SetUpdateVersionListObject(object updateVersionList, FxException error)
		{
			this.updateLastError = error;
			this.UpdateVersionListObj = updateVersionList;
		}
		#endregion

		#region UpdateVersionListObj property

		public object UpdateVersionListObj
		{
			get
			{
				return updateVersionListObj;
			}
			set
			{
				// Object.Equals handles null on either side, so assigning null twice raises
				// nothing.
				if (!Object.Equals(updateVersionListObj, value))
				{
					updateVersionListObj = value;

					if (UpdateVersionListChanged != null)
					{
						UpdateVersionListChanged(this, EventArgs.Empty);
					}
				}
			}
		}

        public event EventHandler UpdateVersionListChanged;
		#endregion

		#region UpdateLastError property
		public FxException UpdateLastError
		{
			get
			{
				return updateLastError;
			}
		}

		#endregion

		#endregion

        #region UploadUnitChanged Event

        #region SetUploadInfo Method

        /// <summary>
        /// Only relays the server's upload progress as one event argument; nothing is stored on the
        /// client.
        /// </summary>
        public void SetUploadInfo(FxReference unit, int progress, Exception ex, bool cancelUpload,
            bool isUpgrade, object sendConfOptions, FxReference sendTemplate)
		{
            if (SetUploadInfoChanged != null)
            {
                SetUploadInfoChanged(this, new FxUploadInfoEventArgs(unit, progress, 
                    ex, cancelUpload, isUpgrade, sendConfOptions, sendTemplate));
            }
        }

        public event FxUploadInfoEventHandler SetUploadInfoChanged;
		#endregion
        #endregion

        #region CheckMessages - Update news count and flag

        /// <summary>
        /// Empty hook, run on the CheckNewsUnreaded callback.
        /// </summary>
        public virtual void CheckNewsUnreaded()
		{
		}

		public bool NewsUnreaded
		{
			get
			{
				return newsUnreaded;
			}
			set
			{
				if (newsUnreaded != value)
				{
					newsUnreaded = value;

					if (NewsUnreadedChanged != null)
					{
						NewsUnreadedChanged(this, EventArgs.Empty);
					}
				}
			}
		}

        public event EventHandler NewsUnreadedChanged;
        #endregion

        #region Monitor methods

        /// <summary>
        /// Calls the session directly, without the wait loop, and does nothing when no session is
        /// bound.
        /// </summary>
        public void ExecuteOrStopPatrolNow(bool executePatrol, FxReference patrol)
        {
            FxSession session = Framework.FrameworkSession;
            if (session != null)
            {
                session.ExecuteOrStopPatrolNow(executePatrol, patrol);
            }
        }
        #endregion

        /// <summary>
        /// Blocks with the generic timeout message and returns the server's clock.
        /// </summary>
        public override DateTime GetServerDateTime()
        {
            FxSession.GetServerDateTimeDelegate tryLaunch = new FxSession.GetServerDateTimeDelegate(Framework.FrameworkSession.GetServerDateTime);
            IAsyncResult result = tryLaunch.BeginInvoke(null, null);
            WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");
            return tryLaunch.EndInvoke(result);
        }

        #region EventListMustBeRefreshed Event
        /// <summary>
        /// Raised on the RefreshEventList callback.
        /// </summary>
        public void FireEventListMustBeRefreshed()
        {
            if (EventListMustBeRefreshed != null)
            {
                EventListMustBeRefreshed(this, EventArgs.Empty);
            }
        }

        public event EventHandler EventListMustBeRefreshed;
        #endregion

        #region Callbacks

        #region FromServerToClient

        private delegate void FireEventListMustBeRefreshedDelegate();

        /// <summary>
        /// Server callback. The key is acknowledged first, on whatever thread the call arrived,
        /// unless it is keyReceived. Off the framework thread, the call re-posts itself through
        /// Client.BeginInvoke with keyReceived, so the second pass skips the acknowledgment and the
        /// switch runs only on the framework thread. Delegate types not listed are ignored.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
		public void FromServerToClient(FxAsyncDelegate delegateType, int key, object[] parameters)
		{
            if (key != keyReceived)
            {
                FxSession session = Framework.FrameworkSession;
                if (session != null)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceDataFromServerToClient, "Notify server request has been received: " + key);
                    session.RequestReceived(key);
                }
            }

            if (!FxFramework.Client.IsFxThread)
            {
                Client.BeginInvoke(new FromServerToClientDelegate(this.FromServerToClient), delegateType, keyReceived, parameters);
                return;
            }
            switch (delegateType)
            {
                case FxAsyncDelegate.SendInformationToSession:
                case FxAsyncDelegate.SendPrivilegedInformationToSession:
                    // The privileged kind is handled like the plain one; parameters[1] is the
                    // session, and when it is null the information is forwarded to the server.
                    SendInformationToSession((FxInformation)parameters[0], (FxSession)parameters[1]);
                    break;

                case FxAsyncDelegate.DatabaseInformation:
                    this.DatabaseInformation = (FxDatabaseInformation)parameters[0];
                    break;
                case FxAsyncDelegate.SetDatabaseState:
                    SetDatabaseState((FxDatabaseState)parameters[0]);
                    break;
                case FxAsyncDelegate.SetVAVProcessPending:
                    VAVProcessPending = (bool)parameters[0];
                    break;

			    case FxAsyncDelegate.DBUpdatedEvent:

                    List<FxDBUpdatedEventData> list = parameters[0] as List<FxDBUpdatedEventData>;
				    foreach (FxDBUpdatedEventData data in list)
                    {
                        ObjectChanged(data);
                    }
				    break;

			    case FxAsyncDelegate.RefreshEventList:
                    FireEventListMustBeRefreshed();
				    break;

			    case FxAsyncDelegate.SendRequestResult:
                    SendRequestResult(parameters[0] != null ? (FxException)parameters[0] : null, (int)parameters[1], (FxReference)parameters[2], 
                        (FxReference)parameters[3], parameters[4]);
				    break;

			    case FxAsyncDelegate.SetUpdateVersionList:
				    SetUpdateVersionListObject(parameters[0], parameters[1] as FxException);
				    break;

                case FxAsyncDelegate.SendUploadInfo:
                    SetUploadInfo((FxReference)parameters[0], (int)parameters[1], 
                        parameters[2] as Exception, (bool)parameters[3], 
                        (bool)parameters[4], parameters[5], (FxReference)parameters[6]);
				    break;
                case FxAsyncDelegate.SendVavToMonitorState:
                    // Writes the field rather than the property, so the state is not sent back to
                    // the server, and raises MonitorVAVStateChanged itself.
                    monitorVAVState = (FxMonitorVAVState)parameters[0];
                    if (MonitorVAVStateChanged != null)
                    {                        
                        MonitorVAVStateChanged(this, EventArgs.Empty);
                    }
				    break;

			    case FxAsyncDelegate.SetUnitCriticalVersion:
				    this.HaveCriticalVersion = (bool)parameters[0];
				    break;


                case FxAsyncDelegate.SetSessionCommonData:
                    // A field write, not the setter, so the data is not pushed back to the server.
                    sessionCommonData = (FxSessionCommonData)parameters[0];
                    break;

				case FxAsyncDelegate.BackUpPercent :
					// Ignored unless CopyDatabase's dialog is open, since the copy's progress
					// arrives under this kind. Example: 42 gives nine spaces, then 42% and the
					// localized completed text.
					if (copyDbMsg != null)
					{
						int percent = (int)parameters[0];
                        copyDbMsg.Percent = "         " + percent + "% " + Framework.Translator.GetLocalizedString("!strMessageCompleted");
					}
					break;
				case FxAsyncDelegate.RepairPercent :
					if (repairDbMsg != null)
					{
						int percent = (int)parameters[0];
						repairDbMsg.Percent = "         " + percent + "% " + Framework.Translator.GetLocalizedString("!strMessageCompleted");
					}
					break;
				case FxAsyncDelegate.DeletePercent:
					if (deleteEventsMsg != null)
					{
						int percent = (int)parameters[0];
						deleteEventsMsg.Percent = "         " + percent + "% " + Framework.Translator.GetLocalizedString("!strMessageCompleted");
					}
					break;
                case FxAsyncDelegate.DownloadVideo:
                    SetDownloadVideoChanges(parameters[0]);
                    break;
                case FxAsyncDelegate.CheckNewsUnreaded:
                    CheckNewsUnreaded();
                    break;
            }
		}

		#endregion

		#region MonitorVAVStateChanged Event
		FxMonitorVAVState monitorVAVState;

		public FxMonitorVAVState MonitorVAVState
		{
			get
			{
				return monitorVAVState;
			}
			// Pushes a changed value to the server and blocks until done; unlike the callback
			// path, it does not raise MonitorVAVStateChanged.
			set
			{
				if (monitorVAVState != value)
				{
					monitorVAVState = value;

                    FxSession.SetMonitorVAVStateDelegate tryLaunch = new FxSession.SetMonitorVAVStateDelegate(Framework.FrameworkSession.SetMonitorVAVState);
                    IAsyncResult result = tryLaunch.BeginInvoke(monitorVAVState, null, null);
                    WaitAsyncOperation(result, "!strMessageWaitingForServerTimeout");
                    tryLaunch.EndInvoke(result);
				}
			}
		}

        public event EventHandler MonitorVAVStateChanged;
		#endregion

        /// <summary>
        /// Direct session call without the wait loop, skipped when no session is bound.
        /// </summary>
        public void RemoveFiles(ArrayList files)
        {
            FxSession session = Framework.FrameworkSession;
            if (session != null)
            {
                session.RemoveFiles(files);
            }
        }

        #region WaitBitmap

        /// <summary>
        /// One bitmap shared by all wait dialogs, loaded on first use through GetResourceStream and
        /// released by Dispose.
        /// </summary>
        static System.Drawing.Bitmap waitBitmap;
        public static System.Drawing.Bitmap GetWaitBitmap()
        {
            if (waitBitmap == null)
            {
                string imagesPath = "\\Images\\";
                waitBitmap = new System.Drawing.Bitmap(FxFramework.Framework.GetResourceStream(Assembly.GetExecutingAssembly(), "CymeNix.Framework.Images", "wait_clock.gif", imagesPath, false));
            }
            return waitBitmap;
        }
        #endregion

        #region downloadVideoInfoChanged Event

        #region downloadVideoInfo Param

        /// <summary>
        /// Forwards the request to the session if there is one; progress comes back later through
        /// the DownloadVideo callback into SetDownloadVideoChanges.
        /// </summary>
        public void DownloadVideo(FxReference unit, int downloadVideoState, bool cancel, DateTime initDownload, DateTime endDownload)
        {
            FxSession session = Framework.FrameworkSession;
            if (session != null)
            {
                session.DownloadVideo(unit, downloadVideoState, cancel, initDownload, endDownload);
            }
        }

        object downloadVideoInfo;

        /// <summary>
        /// Stores the latest payload and raises DownloadVideoInfoChanged every time, even for an
        /// equal value.
        /// </summary>
        private void SetDownloadVideoChanges(object _obj)
        {
            this.downloadVideoInfo = _obj;
            if (DownloadVideoInfoChanged != null)
            {
                DownloadVideoInfoChanged(this, EventArgs.Empty);
            }
        }

        public object DownloadVideoInfo
		{
			get
			{
                return this.downloadVideoInfo;
			}
        }

        public event EventHandler DownloadVideoInfoChanged;
        #endregion

        #endregion

        #endregion

	}
}
