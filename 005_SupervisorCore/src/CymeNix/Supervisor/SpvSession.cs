/*
 * Exposes one user's supervisor session to remote callers and runs its work on the framework's own
 * thread. Nearly every public method first checks IsFxThread. When called from any other thread it
 * re-posts itself there, either through Invoke (the caller waits for the result) or through
 * BeginInvoke (fire-and-forget), and then returns. Connect opens unit connections through the
 * server and wraps them in SpvSessionConnection objects. The session tracks those objects only
 * through weak references in the connections list, which IsUnitConnected, RemoveConnection,
 * CheckLease and Dispose all scan. The remaining methods forward work to the server or send
 * camera-layout requests over HTTP. SpvSessionCommonData carries the server-wide settings
 * alongside the base session data.
 */
using System;
using System.Collections;
using System.Diagnostics;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Monitors;

namespace CymeNix.Supervisor
{
    /// <summary>
    /// Session object for ASmart Control
    /// </summary>
    public class SpvSession : FxSession
    {
        #region Delegates
        /// <summary>
        /// Delegate signatures mirror the methods they re-post. Through them Invoke or BeginInvoke
        /// can call the same method again with the same arguments once execution is on the
        /// framework thread.
        /// </summary>
        public delegate SpvSessionConnection ConnectDelegate(FxReference unit,
            string address,
            int updateInterval,
            bool sound,
            bool useDefaultPwd);

        public delegate void ReloadTracesDelegate();

        public delegate void NoParamsDelegate();

        /// <summary>
        /// Private delegates used only for re-posting methods of this class onto the framework
        /// thread.
        /// </summary>
        private delegate void UploadUpgradeFileDelegate(FxReference unit, string ipAddr);
        private delegate void SendConfigurationDelegate(FxReference unit, SpvSendConfOptions confType, FxReference template, string ipAddr, bool useDefaultPwd);
        private delegate void UploadCancelUpgradeFileDelegate(FxReference unit);
        private delegate void DownloadUpgradeFileDelegate(SpvUpdateVersion version);
        public delegate void DownloadUpgradeListFromDiskDelegate(string filePath);
        public delegate void AllowNewUnitNameDelegate(FxReference unit);

        public delegate void StartQuadsDelegate(FxReference currentView, string ipAddress);
        public delegate void StartQuadsDelegate2(int panelsNumber, string ipAddress, string camerasParemeter);
        public delegate void ChangeViewerDelegate(FxReference viewPanel, string ipAddress);

        private delegate void GetTaskDelegate(CymeNix.Supervisor.Patrol.SpvTaskType taskType,
            CymeNix.Framework.FxReference unit,
            CymeNix.Framework.FxReference patrol,
            System.DateTime firstSampleRecImage,
            System.DateTime secondSampleRecImage,
            string ipAddr,
            string userName);

        private delegate void ForceToCheckPendingVAVsDelegate();

        #endregion

        #region Members

        /// <summary>
        /// Holds WeakReference objects whose targets are SpvSessionConnection instances, so the
        /// session does not keep them alive. Entries whose target has been collected or disposed
        /// are pruned lazily by the scans in RemoveConnection, CheckLease and Dispose.
        /// </summary>
        private System.Collections.ArrayList connections = new System.Collections.ArrayList();  // SessionConnection

        #endregion

        #region Constructor
        public SpvSession(FxSecurityUser fxUser)
            : base(fxUser)
        {
        }
        #endregion


        #region Functions
        /// <summary>
        /// Returns a session connection for a single unit or a unit group. It returns null when a
        /// single unit's connection fails or the server returns none, and when the reference is
        /// neither a single unit nor a group. For a group, the address argument is not used; each
        /// member's own stored address is used instead.
        /// </summary>
        public SpvSessionConnection Connect(FxReference unit, string address,
            int updateInterval, bool sound, bool useDefaultPwd)
        {
            // Invoke is synchronous, so the caller still receives the returned
            // SpvSessionConnection after the call has run on the framework thread.
            if (!FxFramework.Server.IsFxThread)
            {
                return (SpvSessionConnection)FxFramework.Server.Invoke(
                    new ConnectDelegate(this.Connect),
                    unit, address, updateInterval, sound, useDefaultPwd);
            }

            unit.GetFullObject();
            SpvUnitGroup group = unit.GetFullObject() as SpvUnitGroup;
            SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
            // A reference that resolves to neither SpvSingleUnit nor SpvUnitGroup skips both
            // branches and leaves this null as the result.
            SpvSessionConnection sessionConnection = null;

            // Create the dictionary
            System.Collections.Hashtable unitList = new System.Collections.Hashtable();  // SpvSingleUnit - SpvConnection
            // If singleUnit, add it to the dictionary
            if (singleUnit != null)
            {
                SpvConnection connection = null;
                // The fifth argument is true only when updateInterval is positive. For example, 0
                // gives false and 5 gives true. For groups it is passed as true unconditionally.
                connection = ((SpvServer)FxFramework.Framework).Connect(singleUnit, address, updateInterval, sound, (updateInterval > 0), useDefaultPwd);
                // Show the warning and dispose the connection
                if (connection != null && connection.State == SpvConnectionStates.Disconnected)
                {
                    sessionConnection = new SpvSessionConnection(this, unitList, singleUnit,
                        (connection.ConnectionException != null) ? connection.ConnectionException : new FxException("!strExceptionNotConnected"));
                    sessionConnection.Dispose();
                    sessionConnection = null;
                    connection.Dispose();
                    connection = null;
                }
                // Create the Session wrapper an add the sessions to the list
                if (connection != null)
                {
                    unitList.Add(singleUnit, connection);
                    sessionConnection = new SpvSessionConnection(this, unitList, singleUnit, null);
                    // Only a weak reference is stored, so ownership of the returned object stays
                    // with the caller.
                    connections.Add(new WeakReference(sessionConnection));
                }
            }
            else if (group != null)  // Else add all the members to the dictionary
            {
                // The members come from the group's SelectedUnits collection, which is loaded
                // before it is checked.
                FxCollection units = group.SelectedUnits;
                units.GetObjects();
                // An empty or unloaded selection throws rather than returning a connection with no
                // units.
                if (units == null || units.Objects == null || units.Objects.Count <= 0)
                {
                    throw new FxException("!strExceptionEmptyGroup");
                }
                foreach (SpvSingleUnit spvUnit in units.Objects)
                {
                    SpvConnectionAddress ip = null;
                    // A member's address is its primary address when set. Otherwise it is the
                    // first entry of its loaded connection addresses. Members with neither are
                    // skipped silently.
                    if (spvUnit.PrimaryAddress != null)
                    {
                        ip = spvUnit.PrimaryAddress.GetFullObject() as SpvConnectionAddress;
                    }
                    else
                    {
                        spvUnit.ConnectionAddresses.GetFullObjects();
                        if (spvUnit.ConnectionAddresses.Objects != null && spvUnit.ConnectionAddresses.Objects.Count > 0)
                        {
                            ip = (SpvConnectionAddress)spvUnit.ConnectionAddresses.Objects[0];
                        }
                    }
                    if (ip != null)
                    {
                        string ipAddr = string.Empty;
                        ipAddr = ip.UnitAddress;
                        SpvConnection conn = ((SpvServer)FxFramework.Framework).Connect(
                            spvUnit,
                            ipAddr,
                            updateInterval, sound, true, useDefaultPwd);
                        // The value added may be null if the server returns no connection.
                        // Hashtable.Add throws ArgumentException if the same unit key appears
                        // twice.
                        unitList.Add(spvUnit, conn);
                    }
                }
                // The group-level wrapper is created even when no member had an address, in which
                // case unitList is empty.
                sessionConnection = new SpvSessionConnection(this, unitList, group, null);
                connections.Add(new WeakReference(sessionConnection));
            }
            return sessionConnection;
        }

        /// <summary>
        /// Checks if the unit is connected in the current session
        /// </summary>
        public override bool IsUnitConnected(FxReference unit)
        {
            bool found = false;
            // The i < Count bound keeps the index valid if the list shrinks while the loop runs.
            for (int i = connections.Count - 1; i >= 0 && i < connections.Count; i--)
            {
                WeakReference weak = (WeakReference)connections[i];
                SpvSessionConnection conn = (SpvSessionConnection)weak.Target;
                if (conn != null)
                {
                    if (conn.Unit != null)
                    {
                        if (conn.ConnectionToGroup)
                        {
                            SpvUnitGroup groupUnit = conn.Unit.GetFullObject() as SpvUnitGroup;
                            if (groupUnit != null && groupUnit.Units != null)
                            {
                                FxCollection colUnits = groupUnit.SelectedUnits;
                                colUnits.GetObjects();
                                if (colUnits.HaveObjects())
                                {
                                    foreach (SpvSingleUnit singleUnit in colUnits.Objects)
                                    {
                                        if (singleUnit.Equals(unit))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (conn.Unit.Equals(unit))
                        {
                            found = true;
                        }
                    }
                }
                if (found)
                {
                    break;
                }
            }
            return found;
        }

        internal void RemoveConnection(SpvSessionConnection sender)
        {
            for (int i = connections.Count - 1; i >= 0 && i < connections.Count; i--)
            {
                WeakReference weak = (WeakReference)connections[i];
                SpvSessionConnection conn = (SpvSessionConnection)weak.Target;
                if (conn == null || conn == sender)
                {
                    connections.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Update all the sessions connections
        /// </summary>
        protected override void CheckLease()
        {
            // Iterates backwards so RemoveAt does not disturb the unvisited indexes. Collected or
            // disposed connections are dropped, and each live connection has its own lease checked
            // before the base session's lease.
            for (int i = connections.Count - 1; i >= 0 && i < connections.Count; i--)
            {
                WeakReference weak = (WeakReference)connections[i];
                SpvSessionConnection connection = (SpvSessionConnection)weak.Target;

                if (connection == null || connection.IsDisposed)
                {
                    connections.RemoveAt(i);
                }
                else
                {
                    connection.CheckLease();
                }
            }
            base.CheckLease();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                for (int i = connections.Count - 1; i >= 0 && i < connections.Count; i--)
                {
                    WeakReference weak = (WeakReference)connections[i];
                    SpvSessionConnection connection = (SpvSessionConnection)weak.Target;
                    if (connection == null)
                    {
                        connections.RemoveAt(i);
                    }
                    else
                    {
                        connection.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// One-way remoting call: the caller does not wait for completion. Any failure, including
        /// one from GetWebPage, is swallowed.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void StartQuads2(int panelsNumber, string ipAddress, string camerasParemeter)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(
                    new StartQuadsDelegate2(this.StartQuads2),
                    panelsNumber, ipAddress, camerasParemeter);
                return;
            }

            try
            {
                // The query string is "dim=" plus the panel count plus "&", followed by the
                // caller's camera parameters verbatim. For example, 4 and "a=1" give "dim=4&a=1".
                string parameters = "dim=" + panelsNumber + "&";
                parameters += camerasParemeter;
                this.GetWebPage(ipAddress, "/cgi-bin/start_quads.py",
                    parameters, 300000, true); // Always should reset time out
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Sends the layout of a stored view to the quads page at ipAddress. A null view sends
        /// nothing, and all exceptions are swallowed.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void StartQuads(FxReference currentView, string ipAddress)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(
                    new StartQuadsDelegate(this.StartQuads),
                    currentView, ipAddress);
                return;
            }

            try
            {
                string parameters = string.Empty;
                int i = 0;
                if (currentView != null)
                {
                    SpvView view = (SpvView)currentView.GetObject();
                    SpvQuadsLayout viewType = (SpvQuadsLayout)view.ViewType.GetObject();
                    FxCollection vpCol = new FxCollection(typeof(SpvViewPanel));
                    vpCol.AddCondition("View", FxOperator.Equal, view);
                    vpCol.GetObjects();
                    // A layout with zero panels sends the stop request with empty parameters
                    // instead of a start request.
                    if (viewType.PanelsNumber == 0)
                    {
                        this.GetWebPage(ipAddress, "/cgi-bin/stop_quads.py",
                            parameters, 300000, true); // Always should reset time out
                    }
                    else
                    {
                        parameters = "dim=" + viewType.PanelsNumber;
                        i = 0;
                        // Panels are taken in the order the collection returns them, not by any
                        // panel index. Each emitted panel consumes the next value of i.
                        foreach (SpvViewPanel viewPanel in vpCol.Objects)
                        {
                            if (viewPanel.Camera == null)
                            {
                                // Example: with dim=4, where the first panel is empty and the
                                // second has a camera, the string becomes "dim=4&unset_0=0&"
                                // followed by that camera's GetMonitorString(1, false).
                                parameters += "&unset_" + i + "=" + i;
                                i++;
                            }
                            else
                            {
                                SpvCamera camera = (SpvCamera)viewPanel.Camera.GetFullObject();
                                // A panel whose camera reference does not load adds nothing and
                                // does not advance i, so later panels shift down by one index.
                                if (camera != null)
                                {
                                    parameters += "&";
                                    parameters += camera.GetMonitorString(i, false);
                                    i++;
                                }
                            }
                        }
                        this.GetWebPage(ipAddress, "/cgi-bin/start_quads.py",
                            parameters, 300000, true); // Always should reset time out
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        public void ChangeViewer(FxReference viewPanel, string ipAddress)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(
                    new ChangeViewerDelegate(this.ChangeViewer),
                    viewPanel, ipAddress);
                return;
            }

            try
            {
                // Uses the stored PanelIndex of the panel, unlike StartQuads, which numbers panels
                // by their position in the collection. The request is sent only when both camera
                // and panel load.
                SpvPanel cameraPanel = (SpvPanel)((SpvViewPanel)viewPanel.GetObject()).Panel.GetObject();
                SpvCamera camera = (SpvCamera)((SpvViewPanel)viewPanel.GetObject()).Camera.GetFullObject();
                if (camera != null && cameraPanel != null)
                {
                    string parameters = camera.GetMonitorString(cameraPanel.PanelIndex, true);
                    GetWebPage(ipAddress, "/cgi-bin/change_single_viewer_params.py",
                           parameters, 300000, true); // Always should reset time out
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Starts an asynchronous HTTP request and returns the BeginRequest result without waiting.
        /// GetWebPageEnded completes the request. Any error while starting the request is rethrown
        /// wrapped in an FxException.
        /// </summary>
        private object GetWebPage(string ipAddress, string webPage, string parameters, int timeout, bool tostring)
        {
            try
            {
                CymeNix.Framework.FxHttpZipRequest req = new CymeNix.Framework.FxHttpZipRequest(ipAddress, webPage, parameters);
                object result = req.BeginRequest(timeout, tostring, null, new AsyncCallback(this.GetWebPageEnded), req);
                return result;
            }
            catch (System.Exception oError)
            {
                throw new FxException("!strExceptionRequestingWebError", oError);
            }
        }

        /// <summary>
        /// Completion callback: the request object arrives as AsyncState. Errors from EndRequest
        /// are discarded because no caller is waiting for them.
        /// </summary>
        private void GetWebPageEnded(IAsyncResult result)
        {
            try
            {
                FxHttpZipRequest req = (FxHttpZipRequest)result.AsyncState;
                req.EndRequest(result, null);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// The framework server cast to SpvServer; the property throws InvalidCastException if the
        /// server is another type.
        /// </summary>
        public SpvServer Server
        {
            get { return (SpvServer)FxFramework.Server; }
        }

        /// <summary>
        /// Builds an SpvSessionCommonData in two steps. It copies the three base fields from the
        /// base implementation, then fills the rest from the current server settings. Off the
        /// framework thread, the call is re-run there synchronously so the value can be returned.
        /// </summary>
        public override FxSessionCommonData GetSessionCommonData()
        {
            if (!CymeNix.Framework.FxFramework.Server.IsFxThread)
            {
                return (FxSessionCommonData)CymeNix.Framework.FxFramework.Server.Invoke(
                    new GetSessionCommonDataDelegate(this.GetSessionCommonData), null);
            }
            FxSessionCommonData fcd = base.GetSessionCommonData();
            SpvSessionCommonData scd = new SpvSessionCommonData();
            scd.WorkstationName = fcd.WorkstationName;
            scd.MaximumDatabaseSize = fcd.MaximumDatabaseSize;
            scd.KeepVAVInMonitor = fcd.KeepVAVInMonitor;
            scd.DisconnectionTimeOut = this.Server.DisconnectionTimeout;
            scd.MonitorsAreRequired = this.Server.MonitorsAreRequired;
            scd.TimeDifference = this.Server.TimeDifference;
            scd.TemperatureThreshold = this.Server.TemperatureThreshold;
            scd.RecAlwaysLiveVideo = this.Server.RecAlwaysLiveVideo;
            scd.ProcessVAVAuto = this.Server.ProcessVAVAuto;
            scd.LeftUnitTime = this.Server.LeftUnitTime;
            scd.SaveDiskFullAnomalyEvent = this.Server.SaveDiskFullAnomalyEvent;
            scd.VAVPort = this.Server.VAVPort;
            return scd;
        }

        /// <summary>
        /// Precondition: the argument must be an SpvSessionCommonData; otherwise scd is null and
        /// reading it throws NullReferenceException. Server settings are applied first, then the
        /// base fields go to the base implementation in a plain FxSessionCommonData.
        /// </summary>
        public override void SetSessionCommonData(FxSessionCommonData sessionCommonData)
        {
            if (!CymeNix.Framework.FxFramework.Server.IsFxThread)
            {
                CymeNix.Framework.FxFramework.Server.Invoke(
                    new SetSessionCommonDataDelegate(this.SetSessionCommonData), sessionCommonData);
                return;
            }
            SpvSessionCommonData scd = sessionCommonData as SpvSessionCommonData;
            this.Server.DisconnectionTimeout = scd.DisconnectionTimeOut;
            this.Server.MonitorsAreRequired = scd.MonitorsAreRequired;
            this.Server.TimeDifference = scd.TimeDifference;
            this.Server.TemperatureThreshold = scd.TemperatureThreshold;
            this.Server.RecAlwaysLiveVideo = scd.RecAlwaysLiveVideo;
            this.Server.ProcessVAVAuto = scd.ProcessVAVAuto;
            this.Server.LeftUnitTime = scd.LeftUnitTime;
            this.Server.SaveDiskFullAnomalyEvent = scd.SaveDiskFullAnomalyEvent;
            this.Server.VAVPort = scd.VAVPort;

            // A new base-typed object is passed on, so the base implementation receives only the
            // three base fields.
            FxSessionCommonData fcd = new FxSessionCommonData();
            fcd.WorkstationName = sessionCommonData.WorkstationName;
            fcd.MaximumDatabaseSize = sessionCommonData.MaximumDatabaseSize;
            fcd.KeepVAVInMonitor = sessionCommonData.KeepVAVInMonitor;

            base.SetSessionCommonData(fcd);
        }

        /// <summary>
        /// One-way call that re-posts itself and then asks the server to halt.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public override void HaltService()
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new NoParamsDelegate(this.HaltService), null);
                return;
            }
            this.Server.HaltService();
        }

        /// <summary>
        /// One-way trigger that runs the server's check of all VAV records with its argument set to
        /// true.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void ForceToCheckPendingVAVs()
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new ForceToCheckPendingVAVsDelegate(this.ForceToCheckPendingVAVs), new object[0]);
                return;
            }
            ((SpvServer)FxFramework.Framework).CheckAllVAVProcessed(true);
        }

        /// <summary>
        /// One-way call that sets the framework's Traces reference to null on the framework thread.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void ReloadTraces()
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new ReloadTracesDelegate(this.ReloadTraces), null);
                return;
            }
            FxFramework.Traces = null;
        }

        /// <summary>
        /// One-way call that forwards all task arguments unchanged to the server's GetTask.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void GetTask(
            CymeNix.Supervisor.Patrol.SpvTaskType taskType,
            CymeNix.Framework.FxReference unit,
            CymeNix.Framework.FxReference patrol,
            System.DateTime firstSampleRecImage,
            System.DateTime secondSampleRecImage,
            string ipAddr,
            string userName)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new GetTaskDelegate(this.GetTask),
                    taskType, unit, patrol, firstSampleRecImage, secondSampleRecImage, ipAddr, userName);
                return;
            }
            ((SpvServer)FxFramework.Framework).GetTask(taskType, unit, patrol, firstSampleRecImage, secondSampleRecImage, ipAddr, userName);
        }
        /// <summary>
        /// One-way call that forwards to the server's UploadConfigurationFile with the same
        /// arguments.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void SendConfiguration(
            CymeNix.Framework.FxReference unit,
            SpvSendConfOptions confType,
            CymeNix.Framework.FxReference template,
            string ipAddr,
            bool useDefaultPwd)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new SendConfigurationDelegate(this.SendConfiguration), unit, confType, template, ipAddr, useDefaultPwd);
                return;
            }
            this.Server.UploadConfigurationFile(unit, confType, template, ipAddr, useDefaultPwd);
        }

        /// <summary>
        /// One-way call that starts the server's upgrade-file upload for the unit at ipAddr.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void UploadUpgradeFile(CymeNix.Framework.FxReference unit, string ipAddr)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new UploadUpgradeFileDelegate(this.UploadUpgradeFile), unit, ipAddr);
                return;
            }
            this.Server.UploadUpgradeFile(unit, ipAddr);
        }

        /// <summary>
        /// One-way call that cancels the unit's upload through the server, passing true as the
        /// second argument.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void CancelUpgradeFile(CymeNix.Framework.FxReference unit)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new UploadCancelUpgradeFileDelegate(this.CancelUpgradeFile), unit);
                return;
            }
            this.Server.CancelUploadFile(unit, true);
        }

        /// <summary>
        /// One-way call that asks the server to download the given update version.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void DownloadUpgradeFile(SpvUpdateVersion version)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new DownloadUpgradeFileDelegate(this.DownloadUpgradeFile), version);
                return;
            }
            this.Server.DownloadFile(version);
        }

        /// <summary>
        /// Unlike its one-way neighbours, this uses Invoke, so the caller waits until the server
        /// has processed the file.
        /// </summary>
        public void DownloadUpgradeListFromDisk(string filePath)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new DownloadUpgradeListFromDiskDelegate(this.DownloadUpgradeListFromDisk), filePath);
                return;
            }
            this.Server.DownloadUpgradeListFromDisk(filePath);
        }

        /// <summary>
        /// Force to download the News File now!
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void DownloadNewsFileNow()
        {
            // Re-posts without waiting and then calls the server's news-file download.
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new NoParamsDelegate(this.DownloadNewsFileNow), new object[0]);
                return;
            }
            this.Server.DownloadNewsFile();
        }

        /// <summary>
        /// One-way call that has the server tell its clients to check for unread news.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void NotifyClientsCheckUnreadeNews()
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new NoParamsDelegate(this.NotifyClientsCheckUnreadeNews), new object[0]);
                return;
            }
            this.Server.SendCheckNewsUnreadedToClients();
        }

        /// <summary>
        /// Get NatAddress in this way:
        ///     Get a html from the check ip site.
        ///     Using a regular expression to gets the IP number in html code.
        ///     If any error occurs returns: ""
        /// </summary>
        /// <returns>Returns the ip address if no error ocurrs or "" in other case.</returns>
        public string GetNatAddr()
        {
            // Runs on the calling thread without marshalling and blocks while the request
            // completes.
            string ipAddr = "";
            try
            {
                CymeNix.Framework.FxHttpZipRequest req = new CymeNix.Framework.FxHttpZipRequest(
                    "checkip.ipservice.example", "", "");
                // The request is started with a 10000 timeout value and no callback, and
                // EndRequest below waits for its text result.
                IAsyncResult result = req.BeginRequest(10000,
                    true, null, null, null);
                string text = (req.EndRequest(result, null) as string);
                string regExpPatt = @"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b";
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(
                    text, regExpPatt);
                // With no match, Match.Value is the empty string, which is returned as is. A null
                // response makes Regex.Match throw, and the catch block turns that into "" as
                // well.
                ipAddr = m.Value;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error getting external ip address in session, " + ex.Message);
                ipAddr = "";
            }
            return ipAddr;
        }
        #endregion

        /// <summary>
        /// One-way call that sets AllowChangeName on the server's current connection for the unit.
        /// When the server has no connection for the unit, nothing happens.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void AllowNewUnitName(FxReference unit)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new AllowNewUnitNameDelegate(this.AllowNewUnitName), unit);
                return;
            }
            SpvConnection connection = null;
            connection = ((SpvServer)FxFramework.Server).GetUnitConnection(unit);
            if (connection != null)
            {
                connection.AllowChangeName = true;
            }
        }
    }

    /// <summary>
    /// Serializable so it can be passed to and from remote callers. It extends the base session
    /// data with the server-wide settings that GetSessionCommonData reads and SetSessionCommonData
    /// writes back.
    /// </summary>
    [Serializable]
    public class SpvSessionCommonData : FxSessionCommonData
    {
        private int disconnectionTimeOut;
        private bool monitorsAreRequired;
        private int timeDifference;
        private int temperatureThreshold;
        private bool recAlwaysLiveVideo;
        private int leftUnitTime;
        private bool saveDiskFullAnomalyEvent;
        private int vavPort;
        private bool processVAVAuto;
        public int DisconnectionTimeOut
        {
            get { return this.disconnectionTimeOut; }
            set { this.disconnectionTimeOut = value; }
        }
        public bool MonitorsAreRequired
        {
            get { return this.monitorsAreRequired; }
            set { this.monitorsAreRequired = value; }
        }
        public int TimeDifference
        {
            get { return this.timeDifference; }
            set { this.timeDifference = value; }
        }
        public int TemperatureThreshold
        {
            get { return this.temperatureThreshold; }
            set { this.temperatureThreshold = value; }
        }
        public bool RecAlwaysLiveVideo
        {
            get { return this.recAlwaysLiveVideo; }
            set { this.recAlwaysLiveVideo = value; }
        }
        public int LeftUnitTime
        {
            get { return this.leftUnitTime; }
            set { this.leftUnitTime = value; }
        }
        public bool SaveDiskFullAnomalyEvent
        {
            get { return this.saveDiskFullAnomalyEvent; }
            set { this.saveDiskFullAnomalyEvent = value; }
        }
        public int VAVPort
        {
            get { return this.vavPort; }
            set { this.vavPort = value; }
        }
        public bool ProcessVAVAuto
        {
            get { return this.processVAVAuto; }
            set { this.processVAVAuto = value; }
        }
    }
}
