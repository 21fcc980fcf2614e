using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

using CymeNix.Framework;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;
using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.UI;
using CymeNix.Framework.Events;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor
{
    /// <summary>
    /// Base class for a connection to one unit. Its state runs Disconnected, Connecting, Connected,
    /// Disconnecting and back to Disconnected. At most one connect, disconnect or status update is
    /// tracked in currentAsyncOperation. Every completion callback is moved onto the framework
    /// thread before it touches state. Sessions are held through weak references and are told of
    /// state changes, errors and disposal.
    /// </summary>
    public abstract class SpvConnection : IDisposable
    {
        #region Private Members

        private SpvSendConfOptions sendConfOptions;

        private FxReference sendTemplate;

        /// <summary>
        /// Determines if the name of the unit should be updated every update interval
        /// only if the unit has state=Unknown
        /// </summary>
        private bool allowChangeName;

        /// <summary>
        /// Determines if the connection must be disposed
        /// after ending an asynchrnous operation
        /// </summary>
        private bool disposeRequested;

        /// <summary>
        /// The unit being monitored by the connection
        /// </summary>
        private FxReference unit;

        /// <summary>
        /// The address of the PC where the service that we need to connect to is running.
        /// </summary>
        private string address;

        private string taskUser;

        /// <summary>
        /// Shows if it is or not a patrol task
        /// </summary>
        private bool isPatrol;

        /// <summary>
        /// Variable that contains all the patrols that are going to execute this task
        /// </summary>
        private List<FxReference> patrols;

        private SpvTaskType daemonTasksToDo;

        private SpvTaskType daemonTasksDone;

        private SpvTaskType clientTasksToDo;

        private SpvTaskType clientTasksDone;

        private DateTime recordingImgDate1;

        private DateTime recordingImgDate2;

        /// <summary>
        /// The IP Address of the PC where the service that we need to connect to is running.
        /// </summary>
        private string ipAddress;

        /// <summary>
        /// Kept in step with ipAddress and written only by SetIPAddressAndPort.
        /// </summary>
        private string ipAddressAndPort;

        /// <summary>
        /// Indicates whether the rest of the constructor was finished or not.
        /// </summary>
        private bool notFullyConstructed;

        private bool cancelLogOut;

        /// <summary>
        /// Indicates if the connection is disposed
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Last connection exception thrown.
        /// </summary>
        private Exception connectionException;

        /// <summary>
        /// Indicates if the disconnection from the server is requested to be forced
        /// </summary>
        private bool forceDisconnection;

        /// <summary>
        /// Indicates if the connection has to check remote version
        /// </summary>
        private bool checkVersion = true;

        /// <summary>
        /// Indicates if the version was already checked
        /// </summary>
        private bool versionChecked;

        /// <summary>
        /// The delegate for the the connect method.
        /// </summary>
        private SimpleDelegate connectDelegate;

        /// <summary>
        /// The delegate for the the disconnect method.
        /// </summary>
        private SimpleDelegate disconnectDelegate;

        /// <summary>
        /// The delegate for the the update method.
        /// </summary>
        private SimpleDelegate updateStatusDelegate;

        /// <summary>
        /// Current async operation
        /// </summary>
        private IAsyncResult currentAsyncOperation;

        /// <summary>
        /// Indicates whether the update has to be made or not.
        /// </summary>
        private bool updateStatus = true;

        /// <summary>
        /// Indicates if there was a general comunication failure between the server and a device
        /// </summary>
        public bool communicationsGeneralFailure;

        /// <summary>
        /// Indicates if the disconnection is due to a connection error
        /// </summary>
        private bool errorDisconnection;

        /// <summary>
        /// Set only when tick tracing is on, and used to print how long a status update took.
        /// </summary>
        private DateTime tickStartTime;

        /// <summary>
        /// WeakReference entries to SpvSessionConnection, so the connection never keeps a session
        /// alive. Dead entries are pruned while the list is walked.
        /// </summary>
        private ArrayList sessions = new ArrayList();

        #endregion

        #region Constructor, destructor and dispose

        /// <summary>
        /// Initializes a new instance of the SpvConnection class, (a default constructor), so it can be used in MI_WAS.cs
        /// where the connection is only used to ask to the MI_WAS server for data.
        /// </summary>
        public SpvConnection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SpvConnection class.
        /// </summary>
        /// <param name="unit">The unit being monitored.</param>
        /// <param name="address">The address of the PC where the service that we need to connect to is running.</param>
        /// <param name="updateInterval">The update interval.</param>
        /// <param name="sound">Indicates whether sounds must be played or not.</param>
        /// <param name="updateStatus">Indicates whether the status has to be updated or not.</param>
        /// <param name="useDefaultPwd">Indicates whether the default password is used.</param>
        public SpvConnection(FxReference unit, string address,
            int updateInterval, bool sound, bool updateStatus, bool useDefaultPwd)
        {
            // The unit must be non-null and must carry a SpvSingleUnit excerpt. An empty address
            // falls back to the excerpt's ConnectionAddress. On any failure NotFullyConstructed is
            // set before rethrowing. The finalizer still runs for such an object and reports the
            // flag.
            try
            {
                this.unit = unit;
                SpvSingleUnit excerpt = (SpvSingleUnit)unit.GetExcerpt(typeof(SpvSingleUnit));

                this.address = (String.IsNullOrEmpty(address) ? excerpt.ConnectionAddress : address);

                // The delegates wrap the virtual Connect, Disconnect and UpdateStatus, so
                // BeginInvoke runs them on a thread-pool thread.
                connectDelegate = new SimpleDelegate(Connect);
                disconnectDelegate = new SimpleDelegate(Disconnect);
                updateStatusDelegate = new SimpleDelegate(UpdateStatus);

                // A value of zero or less leaves the connection without an update timer, so no
                // periodic status updates happen.
                UpdateInterval = updateInterval;

                if (FxFramework.Traces.TraceConnections)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection object created. " + unit.GetDBObject()?.Name + " -> " + address);
                }

                this.updateStatus = updateStatus;
            }
            catch (Exception e)
            {
                NotFullyConstructed = true;
                throw e;
            }
        }

        /// <summary>
        /// Indicates if the rest of the constructor was finished or not.
        /// </summary>
        protected bool NotFullyConstructed
        {
            get { return notFullyConstructed; }
            set { notFullyConstructed = value; }
        }

        public bool CancelLogOut
        {
            get { return cancelLogOut; }
            set { cancelLogOut = value; }
        }

        /// <summary>
        /// Requests the server to stop processing this connection.
        /// The actual disposal will be completed after the current asynchronous operation ends.
        /// </summary>
        public void Dispose()
        {
            // May be called from any thread; the call is reposted to the framework thread. While
            // an operation is pending it only sets disposeRequested, and each completion callback
            // calls Dispose again.
            if (!FxFramework.Framework.IsFxThread)
            {
                FxFramework.Framework.BeginInvoke(new DisposeDelegate(Dispose));
                return;
            }

            if (FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection disposal requested. " + unit.GetDBObject()?.Name + " -> " + address);
            }

            if (currentAsyncOperation != null)
            {
                disposeRequested = true;
                return;
            }

            // The comparison needs Disconnecting and Disconnected to sort after the other states.
            // If starting the disconnect throws, the state is forced to Disconnected and the
            // object disposed. If that also fails, the request is kept and the error rethrown.
            if (state < SpvConnectionStates.Disconnecting)
            {
                try
                {
                    StartDisconnecting();
                }
                catch
                {
                    // Force disposal
                    try
                    {
                        SetState(SpvConnectionStates.Disconnected);
                        Dispose(true);
                    }
                    catch
                    {
                        disposeRequested = true;
                        throw;
                    }
                }

                // If there is an async operation as result of the disconnection
                if (currentAsyncOperation != null)
                {
                    disposeRequested = true;
                }
            }

            // With cancelLogOut set, DisconnectEnded has already run synchronously and left the
            // state Disconnected. Full disposal then happens here without waiting for a callback.
            if (currentAsyncOperation == null && state == SpvConnectionStates.Disconnected)
            {
                Dispose(true);
            }
        }

        /// <summary>
        /// Indicates that have call to function Dispose
        /// </summary>
        internal bool DisposeRequested
        {
            get { return disposeRequested; }
        }

        /// <summary>
        /// Extendible dispose method
        /// </summary>
        /// <param name="disposing"></param>
        /// Envia un evento por cada una de las sesiones que exista, a todas.
        protected virtual void Dispose(bool disposing)
        {
            // Marks the connection disposed, removes the update timer by setting the interval to
            // 0, suppresses the finalizer and tells each live session; the sessions stay in the
            // list. From the finalizer it only traces, since other managed objects may already be
            // finalized.
            if (disposing)
            {
                if (FxFramework.Traces.TraceConnections)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection disposal. " + unit.GetDBObject()?.Name + " -> " + address);
                }

                // Si la conexion se esta liberando, es que ya no quedan sesiones con ella.
                // (El resto que quedan debieron comprobar que no debian borrarse ellas mismas,
                // antes de borrarse la conexion)

                isDisposed = true;
                UpdateInterval = 0;
                GC.SuppressFinalize(this);
                EventArgs emptyArgs = EventArgs.Empty;
                // Walks backwards so RemoveAt does not skip an entry. The i < Count test also
                // keeps the index valid if a session handler removes sessions during the call.
                for (int i = sessions.Count - 1; i >= 0 && i < sessions.Count; i--)
                {
                    WeakReference wr = (WeakReference)sessions[i];
                    SpvSessionConnection session = (SpvSessionConnection)wr.Target;
                    if (session == null)
                    {
                        sessions.RemoveAt(i);
                        continue;
                    }
                    session.FireDisposeConnection(this, emptyArgs);
                }
            }
            else
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection disposal from destructor");
            }
        }

        /// <summary>
        /// Indicates if the connection is disposed.
        /// </summary>
        public bool IsDisposed
        {

            set
            {
                this.isDisposed = value;
            }
            get
            {
                return isDisposed;
            }
        }

        /// <summary>
        /// Last connection exception thrown.
        /// </summary>
        public Exception ConnectionException
        {
            get { return connectionException; }
            set { connectionException = value; }
        }

        /// <summary>
        /// Indicates if the disconnection from the server is requested to be forced
        /// </summary>
        public bool ForceDisconnection
        {
            get { return forceDisconnection; }
            set { forceDisconnection = value; }
        }

        /// <summary>
        /// Destructor for the class.
        /// </summary>
        ~SpvConnection()
        {
            // Runs only when Dispose(true) never ran, because that path suppresses finalization.
            // The flags are dumped to show how far the connection got, and an attached debugger is
            // stopped.
            Trace.WriteLine("CONNECTION DISPOSE ERROR1, notFullyConstructed: " + notFullyConstructed);
            Trace.WriteLine("CONNECTION DISPOSE ERROR2, isDisposed: " + isDisposed);
            Trace.WriteLine("CONNECTION DISPOSE ERROR3, forceDisconnection: " + forceDisconnection);
            Trace.WriteLine("CONNECTION DISPOSE ERROR4, disposeRequested: " + disposeRequested);
            Trace.WriteLine("CONNECTION DISPOSE ERROR5, address: " + address);
            Trace.WriteLine("CONNECTION DISPOSE ERROR5, connectionException: " + (connectionException != null ? connectionException.Message : "null"));

            if (Debugger.IsAttached) Debugger.Break();

            Dispose(false);
        }
        #endregion

        #region Implemented abstract methods

        /// <summary>
        /// Virtual method that handles the connection process
        /// </summary>
        protected virtual void Connect() { }

        /// <summary>
        /// Virtual method that handles the disconnection process.
        /// </summary>
        protected virtual void Disconnect() { }

        /// <summary>
        /// Virtual method that handles the updating of the status of the unit.
        /// </summary>
        protected virtual void UpdateStatus() { }

        #endregion

        #region Abstract properties and methods

        /// <summary>
        /// Sets the ip address for the connection and updates the ipAddressAndPort field.
        /// </summary>
        /// <param name="ipAddress">The current ip address.</param>
        /// <param name="port">The ip port.</param>
        protected void SetIPAddressAndPort(string ipAddress, short port)
        {
            // For example, host "unitA" with port 8000 gives "unitA:8000", and port 0 gives just
            // "unitA". The port is a short, so values above 32767 cannot be passed.
            this.ipAddress = ipAddress;
            ipAddressAndPort = ipAddress;
            if (port != 0)
                ipAddressAndPort += ":" + port;
        }

        /// <summary>
        /// Gets the connection options asynchronously.
        /// </summary>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetEndPoints(AsyncCallback callback, object asyncState)
        {
            // Returns null unless a derived connection overrides it. The same holds for the other
            // members of this region that return null or do nothing, so callers must be ready for
            // a null result.
            return null;
        }

        /// <summary>
        /// Gets the connection options from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The connection options.</returns>
        public virtual SpvRecordedVideoEndPoints EndGetEndPoints(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Gets the data of a day asynchronously.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="month">The month.</param>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetIntervalList(int year, int month, int day, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the data of a day from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The day data.</returns>
        public virtual SpvRecordedVideoDayData EndGetIntervalList(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Gets the data of a sequence asynchronously.
        /// </summary>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetDayList(int year, int month, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the data of a sequence from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The sequence data.</returns>
        public virtual SpvRecordedVideoMonthData EndGetDayList(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Gets the data of a sequence asynchronously.
        /// </summary>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetVSSequencesList(DateTime startTime, DateTime endTime, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the data of a sequence from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The day data</returns>
        public virtual List<SpvRecordedFilesInfo> EndGetVSSequencesList(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Gets all the permissions asynchronously.
        /// </summary>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetVSPermissionsList(AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the data of a sequence from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The sequence data.</returns>
        public virtual SpvPermissionsInfo EndGetVSPermissionsList(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Gets a dome info asynchronously.
        /// </summary>
        /// <param name="camera">The camera to use.</param>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetDomeInfo(FxReference camera, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the dome info from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The dome info.</returns>
        public virtual SpvDomeInfo EndGetDomeInfo(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Sends a dome action.
        /// </summary>
        /// <param name="domeAction">The dome action to send.</param>
        /// <param name="param">The extra parameter of the dome action if any.</param>
        /// <param name="selectedCamera">The camera if applicable.</param>
        public virtual void SendDomeAction(DomeActions domeAction, int param, FxReference selectedCamera)
        {
        }

        /// <summary>
        /// Sends a dome action asynchronously.
        /// </summary>
        /// <param name="domeAction">The dome action to send.</param>
        /// <param name="param">The extra parameter of the dome action if any.</param>
        /// <param name="selectedCamera">The camera to use.</param>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginSendDomeAction(DomeActions domeAction, int param, FxReference selectedCamera, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Ends sending a dome action asynchronously.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        public virtual void EndSendDomeAction(IAsyncResult result)
        {
        }

        /// <summary>
        /// Gets the names of the dome presets asynchronously.
        /// </summary>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetPresetsNames(AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets names the dome presets from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The preset names.</returns>
        public virtual ArrayList EndGetPresetsNames(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Gets the traces log asynchronously.
        /// </summary>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetVSTracesLog(DateTime startTime, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the traces log from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        public virtual void EndGetVSTracesLog(IAsyncResult result)
        {
        }

        /// <summary>
        /// Gets the video performance configuration asynchronously.
        /// </summary>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetVSConfiguration(AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the video performance configuration from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        public virtual void EndGetVSConfiguration(IAsyncResult result)
        {
        }

        /// <summary>
        /// Gets the cameras info asynchronously.
        /// </summary>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetCamerasInfo(bool requestImages, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the cameras info from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        public virtual void EndGetCamerasInfo(IAsyncResult result)
        {
        }

        /// <summary>
        /// Gets the version of the remote unit asynchronously.
        /// </summary>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetVersion(AsyncCallback callback, object asyncState)
        {
            return null;
        }

        public virtual Version GetVersion()
        {
            return null;
        }

        /// <summary>
        /// Gets the version of the remote unit from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The version.</returns>
        public virtual Version EndGetVersion(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Called when the begin version request is finished.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        private void GetVersionEnded(IAsyncResult result)
        {
            // Reposts itself to the framework thread. Whether the version request succeeds or
            // fails, versionChecked ends true, so status updates are not held back by a failed
            // check. A failure instead forces a disconnection and disposal.
            if (!FxFramework.Framework.IsFxThread)
            {
                FxFramework.Framework.BeginInvoke(new AsyncCallback(GetVersionEnded), new object[] { result });
                return;
            }

            try
            {
                try
                {
                    EndGetVersion(result);
                    // The version request is not tracked in currentAsyncOperation, so Dispose does
                    // not wait for it. A disposal requested meanwhile is completed here.
                    if (disposeRequested) Dispose();

                    versionChecked = true;
                }
                catch (Exception e)
                {
                    ConnectionException = e;
                    ForceDisconnection = true;
                    FireConnectionError(e, ForceDisconnection);
                    Dispose();
                }
            }
            finally
            {
                versionChecked = true;
            }
        }

        /// <summary>
        /// Gets the switches and motion assesment data of a vmd asynchrnously.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="month">The month.</param>
        /// <param name="day">The day.</param>
        /// <param name="quality">The quality.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">The async state.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetVMDRecordedVideoData(int year, int month, int day, SpvVmdQuality quality, FxReference refCamera, bool[,] pointspoints, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the switches and motion assesment data of a vmd.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The vmd data.</returns>
        public virtual SpvVMDRecordedVideo EndGetVMDRecordedVideoData(IAsyncResult result)
        {
            return null;
        }

        /// <summary>
        /// Gets the data of a date asynchronously.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="month">The month.</param>
        /// <param name="day">The day.</param>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginGetEventTimeStamps(int year, int month, int day, FxReference refCamera, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Gets the data of a day from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        /// <returns>The day data.</returns>
        public virtual SpvEventTimeStamp EndGetEventTimeStamps(IAsyncResult result)
        {
            return null;
        }

        #endregion

        #region Connect/Disconnect

        /// <summary>
        /// Starts connecting the connection.
        /// </summary>
        internal void StartConnecting()
        {
            if (FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection starting to connect. " + unit.GetDBObject()?.Name + " -> " + address);
            }
            try
            {
                currentAsyncOperation = BeginConnect(new AsyncCallback(ConnectEnded), null);

                // A derived BeginConnect may report failure at once by leaving the state
                // Disconnected with connectionException set. Nothing is then pending, and the
                // state is not moved to Connecting.
                if (state == SpvConnectionStates.Disconnected && connectionException != null)
                {
                    currentAsyncOperation = null;
                }
                else
                {
                    SetState(SpvConnectionStates.Connecting);
                }
            }
            catch
            {
                // A throwing BeginConnect forces the state to Disconnected and disposes the
                // connection. If that fails too, the request is kept in disposeRequested and the
                // error rethrown.
                try
                {
                    SetState(SpvConnectionStates.Disconnected);
                    Dispose(true);

                    currentAsyncOperation = null;
                }
                catch
                {
                    disposeRequested = true;
                    throw;
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous connection.
        /// </summary>
        /// <param name="callback">The callback to execute when ended.</param>
        /// <param name="asyncState">The state.</param>
        /// <returns></returns>
        protected virtual IAsyncResult BeginConnect(AsyncCallback callback, object asyncState)
        {
            return connectDelegate.BeginInvoke(callback, asyncState);
        }

        /// <summary>
        /// Ends an asynchronous connection.
        /// </summary>
        /// <param name="result">The asynchrnous previously started asynchrnous operation.</param>
        protected virtual void EndConnect(IAsyncResult result)
        {
        }

        /// <summary>
        /// Called by the callback of the asynchronous connect process.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        private void ConnectEnded(IAsyncResult result)
        {
            if (!FxFramework.Framework.IsFxThread)
            {
                FxFramework.Framework.BeginInvoke(new AsyncCallback(ConnectEnded), new object[] { result });
                return;
            }

            if (FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection finished connection. " + unit.GetDBObject()?.Name + " -> " + address);
            }

            // Cleared before anything else, so a Dispose called from here sees nothing pending and
            // can proceed.
            currentAsyncOperation = null;

            try
            {
                EndConnect(result);
                SetState(SpvConnectionStates.Connected);

                // A disposal asked for during the connect is completed now, which starts a
                // disconnect because the state is Connected. Otherwise the first status update
                // starts at once instead of after a full interval.
                if (disposeRequested)
                {
                    Dispose();
                }
                else if (updateTimer != null)
                {
                    updateTimer_Tick(null, null);
                }
            }
            catch (Exception e)
            {
                ConnectionException = e;
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "EXCEPTION SpvConnection.ConnectEnded: " + e.Message);
                cancelLogOut = true; // no session to log out of: its refusal would replace the connection's error
                ForceDisconnection = true;
                FireConnectionError(e, ForceDisconnection);
                Dispose();
            }
        }



        /// <summary>
        /// Starts disconnecting the connection.
        /// </summary>
        private void StartDisconnecting()
        {
            // The timer is stopped first so that no tick starts a status update while
            // disconnecting.
            if (updateTimer != null)
            {
                updateTimer.Enabled = false;
            }

            if (FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection starting to disconnect. " + unit.GetDBObject()?.Name + " -> " + address);
            }

            // With cancelLogOut no remote logout is attempted. DisconnectEnded runs at once with a
            // null result and skips EndDisconnect.
            if (cancelLogOut)
            {
                DisconnectEnded(null);
            }
            else
            {
                currentAsyncOperation = BeginDisconnect(new AsyncCallback(DisconnectEnded), null);
            }


            // The cancelLogOut path may already have set Disconnected; this check keeps the state
            // from going back to Disconnecting.
            if (state != SpvConnectionStates.Disconnected)
            {
                SetState(SpvConnectionStates.Disconnecting);
            }

            // After an error disconnection or a general communication failure, the connection does
            // not wait for the disconnect to finish; the pending result is dropped and the
            // connection disposed. If its callback still arrives, DisconnectEnded sets
            // Disconnected, which is then no change.
            if (errorDisconnection || communicationsGeneralFailure)
            {
                SetState(SpvConnectionStates.Disconnected);

                currentAsyncOperation = null;
                Dispose();
            }
            else
            {
                if (state != SpvConnectionStates.Disconnected)
                {
                    SetState(SpvConnectionStates.Disconnecting);
                }

            }
        }

        /// <summary>
        /// Starts an asynchronous disconnection.
        /// </summary>
        /// <param name="callback">The callback to execute when ended.</param>
        /// <param name="asyncState">The state.</param>
        /// <returns></returns>
        protected virtual IAsyncResult BeginDisconnect(AsyncCallback callback, object asyncState)
        {
            return disconnectDelegate.BeginInvoke(callback, asyncState);
        }

        /// <summary>
        /// Ends an asynchronous disconnection.
        /// </summary>
        /// <param name="result">The asynchrnous previously started asynchrnous operation.</param>
        protected virtual void EndDisconnect(IAsyncResult result)
        {
        }

        /// <summary>
        /// Called by the callback of the asynchronous disconnect process.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        private void DisconnectEnded(IAsyncResult result)
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection finished disconnection");

            if (!FxFramework.Framework.IsFxThread)
            {
                FxFramework.Framework.BeginInvoke(new AsyncCallback(DisconnectEnded), new object[] { result });
                return;
            }

            errorDisconnection = false;

            currentAsyncOperation = null;

            // A failing EndDisconnect is reported without forcing, and the state still becomes
            // Disconnected.
            if (!cancelLogOut)
            {
                try
                {
                    EndDisconnect(result);
                }
                catch (Exception e)
                {
                    errorDisconnection = true;
                    ForceDisconnection = false;
                    FireConnectionError(e, ForceDisconnection);
                }
            }

            SetState(SpvConnectionStates.Disconnected);

            if (disposeRequested)
            {
                Dispose();
            }
        }
        #endregion

        #region Update Status

        /// <summary>
        /// Determines if the name of the unit should be updated every update interval
        /// only if the unit has state=Unknown
        /// </summary>
        public bool AllowChangeName
        {
            get
            {
                return allowChangeName;
            }
            set
            {
                if (allowChangeName != value)
                {
                    allowChangeName = value;

                    // Enabling clears the last error and turns status updates back on. When a
                    // timer exists it also starts an update at once, though the tick only acts
                    // when the state is Connected.
                    if (allowChangeName)
                    {
                        connectionException = null;
                        BlnUpdateStatus = true;
                        if (updateTimer != null)
                        {
                            updateTimer_Tick(null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts updating the status.
        /// </summary>
        internal void StartUpdatingStatus()
        {
            if (FxFramework.Traces.TraceTicks)
            {
                tickStartTime = DateTime.Now;
                Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": " + tickStartTime.ToLongTimeString() + ": SpvConnection.UpdateStatus: Begin");
                Trace.Indent();
            }


            if (FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection starting to update status. " + unit.GetDBObject()?.Name + " -> " + address);
            }

            // The version is requested once per connection, because checkVersion is set again only
            // when the state becomes Connected.
            if (checkVersion)
            {
                BeginGetVersion(new AsyncCallback(GetVersionEnded), null);
                checkVersion = false;
            }



            // No update starts until the version answer has been handled; until then the timer is
            // re-enabled to try again on the next interval. A derived connection whose
            // BeginGetVersion never calls back therefore never updates its status.
            if (!disposeRequested && versionChecked)
            {
                // Tracked as the current operation so that Dispose waits for it. The timer stays
                // off until UpdateStatusEnded turns it on, so updates never overlap and the
                // interval counts from the end of the previous update.
                currentAsyncOperation = BeginUpdateStatus(new AsyncCallback(UpdateStatusEnded), null);
            }
            else
            {
                if (!disposeRequested) updateTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Starts an asynchronous update of the connection status.
        /// </summary>
        /// <param name="callback">The callback to execute when ended.</param>
        /// <param name="asyncState">The state.</param>
        /// <returns></returns>
        public virtual IAsyncResult BeginUpdateStatus(AsyncCallback callback, object asyncState)
        {
            return updateStatusDelegate.BeginInvoke(callback, asyncState);
        }

        /// <summary>
        /// Starts the version request and the status update together, without waiting for the
        /// version answer. The returned operation is not stored in currentAsyncOperation.
        /// </summary>
        public virtual IAsyncResult BeginUpdateStatusAndVersion(AsyncCallback callback, object asyncState)
        {
            BeginGetVersion(new AsyncCallback(GetVersionEnded), null);
            checkVersion = false;

            return BeginUpdateStatus(callback, asyncState);
        }

        /// <summary>
        /// Ends an asynchronous update of the connection status.
        /// </summary>
        /// <param name="result">The asynchrnous previously started asynchrnous operation.</param>
        public virtual void EndUpdateStatus(IAsyncResult result)
        {
        }

        /// <summary>
        /// Called by the callback of the asynchronous update status process.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        private void UpdateStatusEnded(IAsyncResult result)
        {
            if (FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection status updated.. " + unit.GetDBObject()?.Name + " -> " + address);
            }

            if (!FxFramework.Framework.IsFxThread)
            {
                FxFramework.Framework.BeginInvoke(new AsyncCallback(UpdateStatusEnded), new object[] { result });
            }
            else
            {
                currentAsyncOperation = null;
                try
                {
                    EndUpdateStatus(result);
                }
                catch (Exception e)
                {
                    // An update error forces the disconnection only when disposal was already
                    // requested. Otherwise it is reported and the next update is scheduled.
                    ForceDisconnection = disposeRequested;
                    FireConnectionError(e, ForceDisconnection);
                }
                finally
                {
                    if (disposeRequested)
                    {
                        Dispose();
                    }
                    else if (updateTimer != null)
                    {
                        updateTimer.Enabled = true;
                    }
                }
            }
            if (FxFramework.Traces.TraceTicks)
            {
                Trace.Unindent();
                DateTime now = DateTime.Now;
                TimeSpan span = now - tickStartTime;
                Trace.WriteLine((FxFramework.IsServer ? "Server" : "Client") + ": " + now.ToLongTimeString() + ": SpvConnection.UpdateStatus: End: " + span.ToString());
            }
        }
        #endregion

        #region Properties and Fields to be adapted
        public SpvSendConfOptions SendConfOptions
        {
            get { return sendConfOptions; }
            set { sendConfOptions = value; }
        }

        public FxReference SendTemplate
        {
            get { return sendTemplate; }
            set { sendTemplate = value; }
        }

        public bool BlnUpdateStatus
        {
            get { return updateStatus; }
            set { updateStatus = value; }
        }
        public FxReference Unit
        {
            get { return unit; }
        }
        public List<FxReference> Patrols
        {
            get { return patrols; }
            set { patrols = value; }
        }
        public bool IsPatrol
        {
            get { return isPatrol; }
            set { isPatrol = value; }
        }
        public SpvTaskType DaemonTasksToDo
        {
            get { return daemonTasksToDo; }
            set { daemonTasksToDo = value; }
        }
        public SpvTaskType DaemonTasksDone
        {
            get { return daemonTasksDone; }
            set { daemonTasksDone = value; }
        }
        public SpvTaskType ClientTasksToDo
        {
            get { return clientTasksToDo; }
            set { clientTasksToDo = value; }
        }
        public SpvTaskType ClientTasksDone
        {
            get { return clientTasksDone; }
            set { clientTasksDone = value; }
        }
        public DateTime RecordingImgDate1
        {
            get { return recordingImgDate1; }
            set { recordingImgDate1 = value; }
        }
        public DateTime RecordingImgDate2
        {
            get { return recordingImgDate2; }
            set { recordingImgDate2 = value; }
        }
        public string TaskUser
        {
            get { return taskUser; }
            set { taskUser = value; }
        }
        public string Address
        {
            get { return address; }
            set { address = value; }
        }
        /// <summary>
        /// Gets the IP Address and port of the PC where the service that we need to connect to is running.
        /// </summary>
        public string IPAddressAndPort
        {
            get { return ipAddressAndPort; }
        }
        /// <summary>
        /// Gets the IP Address of the PC where the service that we need to connect to is running.
        /// </summary>
        public string IPAddress
        {
            get { return ipAddress; }
        }

        #endregion

        #region Tick

        /// <summary>
        /// Handles the tick event from the update timer.
        /// </summary>
        /// <param name="sender">The object that fires the event.</param>
        /// <param name="e">The event arguments.</param>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            updateTimer.Enabled = false;

            // After this tick the timer stays disabled if updates are off, the state is not
            // Connected or disposal was requested. Only ConnectEnded, AllowChangeName or a
            // finishing update start ticking again.
            if (updateStatus && state == SpvConnectionStates.Connected && !disposeRequested)
            {
                StartUpdatingStatus();
            }
        }

        private Timer updateTimer;

        /// <summary>
        /// The interval than determines the connection update time.
        /// </summary>
        protected int UpdateInterval
        {
            get
            {
                if (updateTimer != null)
                {
                    return updateTimer.Interval;
                }
                else return 0;
            }
            set
            {
                if (value <= 0)
                {
                    if (updateTimer != null)
                    {
                        updateTimer.Tick -= new EventHandler(updateTimer_Tick);
                        updateTimer.Dispose();
                        updateTimer = null;
                    }
                    return;
                }

                if (updateTimer == null)
                {
                    updateTimer = new Timer();
                    updateTimer.Tick += new EventHandler(updateTimer_Tick);
                }

                updateTimer.Interval = value;

            }
        }
        #endregion

        #region State

        private SpvConnectionStates state = SpvConnectionStates.Disconnected;

        /// <summary>
        /// Gets the state of the connection.
        /// </summary>
        internal SpvConnectionStates State
        {
            get { return state; }
        }

        /// <summary>
        /// Sets the new state of the connection.
        /// </summary>
        /// <param name="newState">The new state.</param>
        private void SetState(SpvConnectionStates newState)
        {
            // Nothing happens for an unchanged state, so listeners see each transition once.
            if (state != newState)
            {
                state = newState;

                // Entering Connected re-arms the version check and saves the server time as the
                // unit's last connection date on an edit clone. A deactivated unit is set back to
                // Ok. Without an excerpt nothing is saved.
                if (state == SpvConnectionStates.Connected)
                {
                    checkVersion = true;
                    SpvSingleUnit excerpt = (SpvSingleUnit)unit.GetExcerpt(typeof(SpvSingleUnit));
                    if (excerpt != null)
                    {
                        SpvSingleUnit editUnit = (SpvSingleUnit)excerpt.GetEditClone();
                        editUnit.LastConnectionDate = FxFramework.Framework.GetServerDateTime();

                        if (editUnit.State == (int)SpvUnitStates.Deactivated)
                            editUnit.SetState(SpvUnitStates.Ok, true);

                        editUnit.Save();
                    }
                }

                if (FxFramework.Traces.TraceConnections)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection state set to " + state + ". " + unit.GetDBObject()?.Name + " -> " + address);
                }

                SpvConnectionStateChangedEventArgs stateChangedArgs = new SpvConnectionStateChangedEventArgs(state);
                ((SpvServer)FxFramework.Framework).ConnectionStateChanged(this, stateChangedArgs);

                for (int i = sessions.Count - 1; i >= 0 && i < sessions.Count; i--)
                {
                    WeakReference wr = (WeakReference)sessions[i];
                    SpvSessionConnection session = (SpvSessionConnection)wr.Target;
                    if (session == null)
                    {
                        sessions.RemoveAt(i);
                        continue;
                    }
                    session.FireConnectionStateChanged(this, stateChangedArgs);
                }
            }
        }

        /// <summary>
        /// Fires a connection error to all sessions.
        /// </summary>
        /// <param name="exception">The exception being thrown.</param>
        protected void FireConnectionError(Exception exception, bool forceDisconnect)
        {
            // A programmer event is saved only when that option is on and an exception is given;
            // its description names the unit.
            if (FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection error: " + exception.Message + ". " + unit.GetDBObject()?.Name + " -> " + address);
            }

            // Para que cuando de un error salga mejor informacion si se quiere. Ahí esta el Exception.ToString();
            if (FxFramework.Traces.SaveProgrammerEvent && exception != null)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "FireConnectionError: " + exception.ToString());
                FxProgrammerEvent programmerEvent = new FxProgrammerEvent(exception);
                FxDBObject rules = unit.GetDBObject();
                programmerEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralConnectionError", new object[] { rules.Name });
                programmerEvent.Save();
            }


            SpvConnectionErrorEventArgs errorArgs = new SpvConnectionErrorEventArgs(exception, forceDisconnect);
            for (int i = sessions.Count - 1; i >= 0 && i < sessions.Count; i--)
            {
                WeakReference wr = (WeakReference)sessions[i];
                SpvSessionConnection session = (SpvSessionConnection)wr.Target;
                if (session == null)
                {
                    sessions.RemoveAt(i);
                    continue;
                }
                if (exception != null)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "EXCEPTION SpvConnection.FireConnectionError: " + exception.Message);
                }
                // Set once per live session, so with no live session ForceDisconnection keeps its
                // earlier value.
                ForceDisconnection = forceDisconnect;
                session.FireConnectionError(this, errorArgs);
            }
        }

        public void FireUnitNameChanged(string oldName, string newName)
        {
            SpvUnitNameChangedEventArgs unitNameChangedArgs = new SpvUnitNameChangedEventArgs(oldName, newName, Address, Unit);
            for (int i = sessions.Count - 1; i >= 0 && i < sessions.Count; i--)
            {
                WeakReference wr = (WeakReference)sessions[i];
                SpvSessionConnection session = (SpvSessionConnection)wr.Target;
                // Unlike the other loops, this one skips dead entries without removing them.
                if (session != null)
                {
                    session.FireUnitNameChanged(this, unitNameChangedArgs);
                }
            }
        }

        #endregion

        #region Sessions

        /// <summary>
        /// A new session is told the current state at once rather than waiting for the next change.
        /// </summary>
        internal void AddSession(SpvSessionConnection session)
        {
            sessions.Add(new WeakReference(session));

            SpvConnectionStateChangedEventArgs stateChangedArgs = new SpvConnectionStateChangedEventArgs(state);
            session.FireConnectionStateChanged(this, stateChangedArgs);

            if (FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection starting to be used by session. " + unit.GetDBObject()?.Name + " -> " + address);
            }
        }

        /// <summary>
        /// Removes the sender and any dead entries. When no session is left and the connection is
        /// not already Disconnected, it is disposed, which disconnects it first.
        /// </summary>
        internal void RemoveSession(SpvSessionConnection sender)
        {
            if (FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Connection no longer used by session. " + unit.GetDBObject()?.Name + " -> " + address);
            }

            for (int i = sessions.Count - 1; i >= 0 && i < sessions.Count; i--)
            {
                WeakReference wr = (WeakReference)sessions[i];
                SpvSessionConnection session = (SpvSessionConnection)wr.Target;
                if (session == null || session == sender)
                {
                    sessions.RemoveAt(i);
                }
            }

            if (sessions.Count <= 0 && state != SpvConnectionStates.Disconnected)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Gets the session ID of the unit.
        /// </summary>
        /// <returns>The session ID</returns>
        public virtual string GetSessionID()
        {
            return null;
        }
        #endregion

        #region Login, Logout, Permissions

        /// <summary>
        /// Gets the remote permissions.
        /// </summary>
        /// <returns>The allowed tasks.</returns>
        public virtual SpvPermissionsInfo GetPermissions()
        {
            return null;
        }

        /// <summary>
        /// Indicates whether the user is able to perform a remote task or not.
        /// </summary>
        /// <param name="userLevel">The user level.</param>
        /// <param name="task">The task.</param>
        /// <returns>YES if the task s allowed, NO otherwise.</returns>
        public virtual bool IsAllowedRemoteTask(SpvUserLevel userLevel, SpvAllowedTask task)
        {
            // Denies every task unless a derived connection overrides it.
            return false;
        }

        /// <summary>
        /// Gets a live video stream
        /// </summary>
        /// <param name="camera">The camera to use</param>
        /// <returns>The stream</returns>
        public virtual ISpvVideoStream GetLiveVideoStream(FxReference camera)
        {
            return null;
        }

        /// <summary>
        /// Gets a recorded video stream
        /// </summary>
        /// <param name="camera">The camera to use</param>
        /// <param name="sequenceType">The sequence type</param>
        /// <param name="dateTime">The exact date and time</param>
        /// <param name="rangeStart">The start of the range in seconds</param>
        /// <param name="rangeEnd">The end of the range in seconds</param>
        /// <param name="keyFramesOnly">1 if requesting only key frames</param>
        /// <returns>The requested stream</returns>
        public virtual ISpvVideoStream GetRecordedVideoStream(FxReference camera, SpvRecordedVideoType sequenceType, DateTime dateTime, short rangeStart, short rangeEnd, short keyFramesOnly)
        {
            return null;
        }

        /// <summary>
        /// Updates the reference image of a camera sending a new one.
        /// </summary>
        /// <param name="refCamera">The camera.</param>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginUpdateReferenceImage(FxReference refCamera, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Updates the reference image of a camera sending a new one from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        public virtual void EndUpdateReferenceImage(IAsyncResult result)
        {
        }

        /// <summary>
        /// Updates the state of an output.
        /// </summary>
        /// <param name="refOutput">The output.</param>
        /// <param name="callback">The callback delegate.</param>
        /// <param name="asyncState">The async state object.</param>
        /// <returns>The asynchronous operation.</returns>
        public virtual IAsyncResult BeginChangeOutputState(FxReference refOutput, string machineName, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        /// <summary>
        /// Updates the state of an output from a previously started asynchronous operation.
        /// </summary>
        /// <param name="result">The asynchronous operation.</param>
        public virtual void EndChangeOutputState(IAsyncResult result)
        {
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Delegate dispose.
        /// </summary>
        private delegate void DisposeDelegate();

        /// <summary>
        /// Delegate for simple operations.
        /// </summary>
        private delegate void SimpleDelegate();
        #endregion
    }
}
