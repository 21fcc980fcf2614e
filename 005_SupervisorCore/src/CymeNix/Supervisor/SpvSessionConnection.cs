/*
 * Gives one client session a single front object, reachable through .NET Remoting, over one unit
 * connection or over the several connections of a unit group, held in a Hashtable of SpvConnection
 * values keyed by unit. Calls that arrive off the Fx server thread are re-posted there through
 * FxFramework.Server.Invoke or BeginInvoke. On that thread each call either goes to the connection
 * that owns the camera's unit or is sent to every connection, with the results merged in
 * completion callbacks. The object also folds member connection states into one state and writes
 * an SpvConnectionEvent record, saved at construction and updated at disposal. It keeps the group
 * unit's stored state current and raises client events on pool threads through an asynchronous
 * delegate. A one-second WinForms timer watches the tracked async requests, disposes the session
 * when one fails with a RemotingException, and refreshes the group state periodically.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor
{
    /// <summary>
    /// Derives from MarshalByRefObject so remote clients hold a proxy, and implements ISponsor
    /// because the async state objects below name this instance as their Sponsor. Public Dispose
    /// always finishes on the Fx server thread.
    /// </summary>
    public class SpvSessionConnection : MarshalByRefObject, ISponsor, IDisposable
    {
        /// <summary>
        /// Aggregate state reported to clients; it changes only through SetState, so
        /// ConnectionStateChanged fires once per real change. It starts as Disconnected and stays
        /// so when the constructor gets a connection exception.
        /// </summary>
        private SpvConnectionStates  resultState = SpvConnectionStates.Disconnected;

        /// <summary>
        /// Unit or unit group this session was opened for; a group is recognised by its full object
        /// being an SpvUnitGroup.
        /// </summary>
        private FxReference         unit;
        /// <summary>
        /// Created once in the constructor and used with BeginInvoke, so client handlers run on a
        /// thread pool thread and a slow or failing handler cannot hold up the caller.
        /// </summary>
        private SpvSessionConnection.SendEventsToClientDelegate sendEventsToClientDelegate;
        /// <summary>
        /// Completion callback for every BeginInvoke of the event delegate; it calls EndInvoke so
        /// each asynchronous call is finished.
        /// </summary>
        private AsyncCallback requestsToClientCallback;
        /// <summary>
        /// Set only in the constructor; it switches on group-specific work in SetGroupState,
        /// FireConnectionError and Dispose.
        /// </summary>
        private bool                connectionToGroup;
        private SpvSession          session;
        /// <summary>
        /// Table shared with the creator: values are SpvConnection, keys identify units and are
        /// looked up with a camera's Unit reference. FireDisposeConnection removes entries, and
        /// reaching zero entries disposes this session.
        /// </summary>
        private Hashtable           connections;
        /// <summary>
        /// Latched to true by SetGroupState(true) when a member connection is failing and never
        /// reset. From then on every group refresh reports ConnectionFail, and Dispose lists the
        /// failed member units in the event description.
        /// </summary>
        private bool                badConnectionInGroup;
        /// <summary>
        /// SpvAsyncRequestControl entries added by AddRequestCheck; checkTimer_Tick removes each
        /// one once its result reports IsCompleted.
        /// </summary>
        private ArrayList           requests = new ArrayList();
        /// <summary>
        /// A System.Windows.Forms.Timer, so Tick is raised through the message loop of the thread
        /// that created it, not on a pool thread.
        /// </summary>
        private Timer               checkTimer;
        /// <summary>
        /// Starts at -1 so the first tick refreshes the group state at once; after that the refresh
        /// runs every sixth tick (see checkTimer_Tick).
        /// </summary>
        private int                 timerCounter = -1;
        /// <summary>
        /// Backing delegates for the custom event accessors below; they may be null when nobody has
        /// subscribed.
        /// </summary>
        private SpvConnectionStateChangedEventHandler stateChangedHandler;
        private SpvConnectionErrorEventHandler errorHandler;
        private SpvUnitNameChangedEventHandler unitNameChangedHandler;
        /// <summary>
        /// Last error passed to FireConnectionError, exposed through ConnectionError.
        /// </summary>
        private Exception           connectionError;
        /// <summary>
        /// The connection whose disposal left the table empty; Dispose copies its
        /// ConnectionException text into the event record.
        /// </summary>
        private SpvConnection       disposeConnection;
        /// <summary>
        /// Copied onto every connection just before RemoveSession during Dispose.
        /// </summary>
        private bool                cancelLogOut;
        private EventHandler        disposedHandler;
        private bool                isDisposed;
        /// <summary>
        /// Database record for this session: saved in the constructor, marked with State 1
        /// alongside an error description on failure, given its DisconnectTime and updated in
        /// Dispose, then set to null.
        /// </summary>
        private SpvConnectionEvent  connectionEvent;

        #region Delegates
            /// <summary>
            /// Delegates matching the public and async methods, so a call made off the Fx thread
            /// can be replayed through FxFramework.Server.Invoke or BeginInvoke with its arguments
            /// packed in an object array.
            /// </summary>
            public delegate ISpvVideoStream GetLiveVideoStreamDelegate(FxReference camera);
            public delegate void SendDomeActionDelegate(DomeActions domeAction, int param, FxReference selectedCamera);
            public delegate string GetSessionIDDelegate(FxReference unit);
            public delegate SpvPermissionsInfo GetPermissionsDelegate(FxReference unit, bool isGroup);
            public delegate ISpvVideoStream GetRecordedVideoStreamDelegate(FxReference camera, SpvRecordedVideoType sequenceType, DateTime dateTime, short rangeStart, short rangeEnd, short keyFramesOnly);
            /// <summary>
            /// Used only with BeginInvoke and EndInvoke to raise client events asynchronously.
            /// </summary>
            private delegate void SendEventsToClientDelegate(MulticastDelegate _event, EventArgs args);
            /// <summary>
            /// Lets Dispose re-post itself to the Fx server thread.
            /// </summary>
            private delegate void DisposeDelegate();
            public delegate void VoidDelegate();
            /// <summary>
            /// End delegates return the merged or routed result; each Begin delegate returns the
            /// wrapper state that its End method casts back.
            /// </summary>
            public delegate SpvRecordedVideoDayData EndGetIntervalListDelegate(IAsyncResult result);
            public delegate IAsyncResult BeginGetIntervalListDelegate(int year, int month, int day, AsyncCallback callback, object asyncState);
            private delegate SpvRecordedVideoMonthData EndGetDayListDelegate(IAsyncResult result);
            private delegate IAsyncResult BeginGetDayListDelegate(int year, int month, AsyncCallback callback, object asyncState);
            private delegate IAsyncResult BeginGetDomeInfoDelegate(FxReference camera, AsyncCallback callback, object asyncState);
            private delegate SpvDomeInfo EndGetDomeInfoDelegate(IAsyncResult result);
            private delegate IAsyncResult BeginGetVersionDelegate(AsyncCallback callback, object asyncState);
            private delegate Version EndGetVersionDelegate(IAsyncResult result);
            private delegate IAsyncResult BeginUpdateReferenceImageDelegate(FxReference refCamera, AsyncCallback callback, object asyncState);
            private delegate IAsyncResult BeginSendDomeActionDelegate(DomeActions domeAction, int param, FxReference selectedCamera, AsyncCallback callback, object asyncState);
            private delegate IAsyncResult BeginChangeOutputStateDelegate(FxReference output, string machineName, AsyncCallback callback, object asyncState);
            private delegate IAsyncResult BeginGetEndPointsDelegate(AsyncCallback callback, object asyncState);
            private delegate SpvRecordedVideoEndPoints EndGetEndPointsDelegate(IAsyncResult result);
            private delegate IAsyncResult BeginGetPresetsNamesDelegate(AsyncCallback callback, object asyncState);
            private delegate ArrayList EndGetPresetsNamesDelegate(IAsyncResult result);

            /// <summary>
            /// The bool[,] points argument is passed unchanged to the connection that owns the
            /// camera's unit.
            /// </summary>
            private delegate IAsyncResult BeginGetVMDRecordedVideoDataDelegate(int year, int month, int day, SpvVmdQuality quality, FxReference refCamera, bool[,] points, AsyncCallback callback, object asyncState);
            private delegate SpvVMDRecordedVideo EndGetVMDRecordedVideoDataDelegate(IAsyncResult result);

            private delegate IAsyncResult BeginGetEventTimeStampsDelegate(int year, int month, int day, FxReference refCamera, AsyncCallback callback, object asyncState);
            private delegate SpvEventTimeStamp EndGetEventTimeStampsDelegate(IAsyncResult result);

            private delegate IAsyncResult BeginGetVSTracesLogDelegate(FxReference unit, DateTime startTime, AsyncCallback callback, object asyncState);
            private delegate void EndGetVSTracesLogDelegate(IAsyncResult result);
        #endregion Delegates

        /// <summary>
        /// Returns the unit or group reference given to the constructor.
        /// </summary>
        public FxReference Unit
        {
            get { return unit; }
        }

        /// <summary>
        /// Always saves a connection event first, so a failed attempt still leaves a record. With a
        /// connectionException the event is closed at once and the unit is stored as
        /// ConnectionFail; that path casts the unit's edit clone to SpvSingleUnit. Without one, the
        /// session registers with every connection and starts the check timer.
        /// </summary>
        internal SpvSessionConnection(SpvSession session, Hashtable connections, FxReference unit, Exception connectionException)
        {
            // Database object used only for its Name in traces and in the event description.
            FxDBObject unitObject = unit.GetDBObject();

            Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "INIT SpvSessionConnection: " + unitObject.Name);

            this.unit = unit;
            // Both delegates are built once and reused by every later BeginInvoke, so each event
            // notification shares one callback.
            sendEventsToClientDelegate = new SendEventsToClientDelegate(SendEventsToClient);
            requestsToClientCallback = new AsyncCallback(RequestsToClientCallback);

            // The cast gives null for single units, leaving connectionToGroup false.
            SpvUnitGroup unitGroup = unit.GetFullObject() as SpvUnitGroup;
            if(unitGroup != null)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvSessionConnection, connection to a group: " + unitGroup.Name);
                connectionToGroup = true;
            }

            // The description is built from a localized template filled with the user name, the
            // unit name and the event's DateAndTime.
            connectionEvent       = new SpvConnectionEvent();
            connectionEvent.UserName    = session.Identity.UserName;
            connectionEvent.Name        = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralConnectionEventConnected");
            connectionEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralConnectionDescription"
                                                                                             ,session.Identity.UserName, unitObject.Name, connectionEvent.DateAndTime);
            connectionEvent.Unit        = unit;

            // MachineName is set only when the session's framework reference is an FxClient whose
            // WorkstationName is not empty; otherwise the event keeps its default.
            string machineName = String.Empty;
            if(session.FrameworkReference != null && session.FrameworkReference is FxClient)
                machineName = session.FrameworkReference.WorkstationName;

            if(!string.IsNullOrEmpty(machineName))
                connectionEvent.MachineName = machineName;

            // The record is saved before session and connections are stored, so it exists even if
            // a later step throws.
            connectionEvent.Save();

            this.session     = session;
            this.connections = connections;

            // Failure path: the session does not register with any connection and starts no timer,
            // so it receives no state changes and its state stays Disconnected.
            if(connectionException != null)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvSessionConnection, connection error: " + connectionException.Message);

                // The disconnect time comes from GetServerDateTime and the exception message
                // replaces the localized description before the record is updated.
                connectionEvent.DisconnectTime = FxFramework.Framework.GetServerDateTime();
                if(connectionException != null)
                {
                    connectionEvent.Description = connectionException.Message;
                    ((FxDBObject)connectionEvent).State = 1;
                }
                connectionEvent.Update();

                // Changes are made on an edit clone and then saved; the stored unit itself is not
                // edited.
                SpvSingleUnit editUnit = (SpvSingleUnit)unit.GetEditClone();
                editUnit.SetState(SpvUnitStates.ConnectionFail, false);
                editUnit.Save();
            }
            else
            {
                // Registers this session with each connection. The internal Fire* methods below
                // cast their sender to SpvConnection.
                foreach(SpvConnection connection in connections.Values)
                    connection.AddSession(this);

                if(checkTimer == null)
                {
                    // Interval 1000 ms; each tick checks pending requests and, every sixth tick,
                    // refreshes the group state.
                    checkTimer = new Timer();
                    checkTimer.Tick += new EventHandler(checkTimer_Tick);
                    checkTimer.Interval = 1000;
                    checkTimer.Enabled = true;
                }
            }

            Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "END SpvSessionConnection: " + unitObject.Name);
        }

        /// <summary>
        /// Runs on a pool thread through BeginInvoke and raises the given event with this object as
        /// sender through the framework.
        /// </summary>
        private void SendEventsToClient(MulticastDelegate _event, EventArgs args)
        {
            FxFramework.Framework.FireEvent(_event, this, args);
        }

        /// <summary>
        /// Finishes the asynchronous event call. EndInvoke would rethrow any exception from a
        /// client handler, and the empty catch drops it so it goes no further.
        /// </summary>
        private void RequestsToClientCallback(IAsyncResult result)
        {
            if(result != null)
            {
                try
                {
                    sendEventsToClientDelegate.EndInvoke(result);
                }
                catch{}
            }
        }

        /// <summary>
        /// Diagnostic dump of every table entry, written only when connection tracing is on. A
        /// value that is not an SpvConnection is logged as CONNECTION IS NULL, and keys are
        /// enumerated as FxDBObject.
        /// </summary>
        private void TraceConnections()
        {
            if(FxFramework.Traces.TraceConnections)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvSessionConnection -> Number of saved connections: " + connections.Count);
                foreach(FxDBObject unitObject in connections.Keys)
                {
                    SpvConnection connection = connections[unitObject] as SpvConnection;
                    if(connection == null)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvSessionConnection -> Unit: " + unitObject.Name + ". CONNECTION IS NULL");
                    }
                    else
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceConnections, 
                                            "SpvSessionConnection -> Unit: "+ unitObject.Name + 
                                            ". Address: " + connection.Address +
                                            ". state: " + connection.State +
                                            ". disposed: " + connection.IsDisposed + 
                                            ". Exception: " + connection.ConnectionException);
                    }
                }
            }
        }

        public bool ConnectionToGroup
        {
            get { return connectionToGroup; }
        }

        public Hashtable Connections
        {
            get { return connections; }
        }

        public SpvConnectionStates State
        {
            get { return resultState; }
        }

        /// <summary>
        /// Does nothing when the state is unchanged. A change to Connected first runs
        /// SetGroupState(true), which stamps the group's LastConnectionDate and may latch
        /// badConnectionInGroup. Only then is resultState assigned and the change event queued
        /// asynchronously.
        /// </summary>
        private void SetState(SpvConnectionStates state)
        {
            if(resultState != state)
            {
                if(state == SpvConnectionStates.Connected)
                    SetGroupState(true);

                resultState = state;
                // The event args carry the new state, but handlers run later on a pool thread and
                // may see a newer State on this object.
                sendEventsToClientDelegate.BeginInvoke(stateChangedHandler, new SpvConnectionStateChangedEventArgs(resultState) ,requestsToClientCallback, null);
            }
        }

        /// <summary>
        /// Recomputes and saves the stored state of a group unit; single units are skipped. Any
        /// exception is traced and swallowed, so callers such as the timer and Dispose are never
        /// interrupted.
        /// </summary>
        private void SetGroupState(bool actualizeConnectionTime)
        {
            if(connectionToGroup && unit != null)
            {
                try
                {
                    SpvUnitGroup unitGroup = unit.GetFullObject() as SpvUnitGroup;
                    SpvUnitStates state = SpvUnitStates.Ok;

                    // Example: a group of 3 units with only 2 connections in the table gives 3 >
                    // 2, so the group is ConnectionFail without checking any connection.
                    if(unitGroup.Units.Objects != null && connections.Values != null && unitGroup.Units.Objects.Count > connections.Values.Count)
                    {
                        state = SpvUnitStates.ConnectionFail;
                    }
                    else
                    {
                        foreach(SpvConnection connection in connections.Values)
                        {
                            // A connection that is forced off, Disconnected or Disconnecting makes
                            // the whole group fail; so does an earlier latched failure, but only
                            // when the table has at least one connection.
                            if (connection.ForceDisconnection || connection.State == SpvConnectionStates.Disconnected || connection.State == SpvConnectionStates.Disconnecting || badConnectionInGroup)
                            {
                                state = SpvUnitStates.ConnectionFail;
                                // Timer and dispose refreshes pass false: they report the failure
                                // but do not latch it, so only the transition to Connected sets
                                // badConnectionInGroup.
                                if (!actualizeConnectionTime)
                                    break;

                                badConnectionInGroup = true;
                                break;
                            }
                            else if(connection.Unit != null)
                            {
                                // Healthy members are folded one by one with
                                // SpvVirtualUnit.GetPriorityState, starting from Ok, so the group
                                // carries the highest-priority member state.
                                FxDBObject unitObject = connection.Unit.GetDBObject();
                                state = SpvVirtualUnit.GetPriorityState(unitObject.State, state);
                            }
                        }
                    }

                    // The group is saved through an edit clone; LastConnectionDate is updated only
                    // on the connect transition.
                    SpvUnitGroup editUnitGroup = unitGroup.GetEditClone() as SpvUnitGroup;
                    if (actualizeConnectionTime)
                        editUnitGroup.LastConnectionDate = FxFramework.Framework.GetServerDateTime();
                    editUnitGroup.SetState(state, true);
                    editUnitGroup.Save();

                    // The event record is marked failed only once, since the State check stops
                    // repeats. An FxConcurrencyException from Update is ignored so that a clash on
                    // the record does not abort the group update.
                    if(state == SpvUnitStates.ConnectionFail && connectionEvent != null && ((FxDBObject)connectionEvent).State != 1)
                    {
                        ((FxDBObject)connectionEvent).State = 1;
                        try
                        {
                            if(connectionEvent != null)
                                connectionEvent.Update();
                        }
                        catch(FxConcurrencyException)
                        {
                        }
                    }
                }
                catch(Exception e)
                {
                    Trace.WriteLine("Error updating group state: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The custom accessors are marked Synchronized, which locks this instance, so
        /// subscriptions arriving on several remoting threads are not lost.
        /// </summary>
        public event SpvConnectionStateChangedEventHandler ConnectionStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { stateChangedHandler = (SpvConnectionStateChangedEventHandler)Delegate.Combine(stateChangedHandler, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { stateChangedHandler = (SpvConnectionStateChangedEventHandler)Delegate.Remove(stateChangedHandler, value); }
        }

        public event SpvConnectionErrorEventHandler ConnectionErrorOccurred
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { errorHandler = (SpvConnectionErrorEventHandler)Delegate.Combine(errorHandler, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { errorHandler = (SpvConnectionErrorEventHandler)Delegate.Remove(errorHandler, value); }
        }

        public event SpvUnitNameChangedEventHandler ConnectionUnitNameChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { unitNameChangedHandler = (SpvUnitNameChangedEventHandler)Delegate.Combine(unitNameChangedHandler, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { unitNameChangedHandler = (SpvUnitNameChangedEventHandler)Delegate.Remove(unitNameChangedHandler, value); }
        }

        /// <summary>
        /// Folds all member states into one, starting from the sender's state, with priority
        /// Initializing &gt; Connecting &gt; Connected &gt; Disconnecting. Disconnected has no case
        /// and never overrides. Example: sender Disconnected and two others Connected and
        /// Disconnecting gives Connected, because Disconnecting cannot replace Connected. A group
        /// therefore reports Connected while any member is connected and none is still initializing
        /// or connecting.
        /// </summary>
        internal void FireConnectionStateChanged(object sender, SpvConnectionStateChangedEventArgs e)
        {
            SpvConnectionStates state = ((SpvConnection)sender).State;
            foreach(SpvConnection connection in connections.Values)
            {
                switch(connection.State)
                {
                    case SpvConnectionStates.Initializing:
                    {
                        state = SpvConnectionStates.Initializing;
                        break;
                    }
                    case SpvConnectionStates.Connecting:
                    {
                        if(state != SpvConnectionStates.Initializing)
                            state = SpvConnectionStates.Connecting;

                        break;
                    }
                    case SpvConnectionStates.Disconnecting:
                    {
                        if(state != SpvConnectionStates.Initializing && state != SpvConnectionStates.Connecting && state != SpvConnectionStates.Connected)
                            state = SpvConnectionStates.Disconnecting;

                        break;
                    }
                    case SpvConnectionStates.Connected:
                    {
                        if(state != SpvConnectionStates.Initializing && state != SpvConnectionStates.Connecting)
                            state = SpvConnectionStates.Connected;

                        break;
                    }
                }
            }

            SetState(state);
        }

        /// <summary>
        /// Forwards a unit rename to client subscribers asynchronously, with unchanged args.
        /// </summary>
        internal void FireUnitNameChanged(object sender, SpvUnitNameChangedEventArgs e)
        {
            sendEventsToClientDelegate.BeginInvoke(unitNameChangedHandler, e, requestsToClientCallback, null);
        }

        /// <summary>
        /// Records the error, and on a forced disconnection stores ConnectionFail on the sender's
        /// unit (cast to SpvSingleUnit) and, for groups, on the group. The args are then changed in
        /// place before forwarding. Example: in a group of 3 where only one connection is forced
        /// off, the client receives ForceDisconnection false; it stays true only when every
        /// connection is forced off.
        /// </summary>
        internal void FireConnectionError(object sender, SpvConnectionErrorEventArgs e)
        {
            connectionError = e.Error;
            if(e.ForceDisconnection)
            {
                SpvSingleUnit editUnit = (SpvSingleUnit)((SpvConnection)sender).Unit.GetEditClone();
                editUnit.SetState(SpvUnitStates.ConnectionFail, false);
                editUnit.Save();
                if(connectionToGroup && unit != null)
                {
                    SpvUnitGroup unitGroup = this.unit.GetFullObject() as SpvUnitGroup;
                    if(unitGroup != null)
                    {
                        SpvUnitGroup editUnitGroup = unitGroup.GetEditClone() as SpvUnitGroup;
                        editUnitGroup.SetState(SpvUnitStates.ConnectionFail, false);
                        editUnitGroup.Save();
                    }
                }

                // The first connection not forced off clears the flag; the break ends the scan
                // because one such connection is enough.
                foreach(SpvConnection c in connections.Values)
                {
                    if(!c.ForceDisconnection)
                    {
                        e.ForceDisconnection = false;
                        break;
                    }
                }
            }
            sendEventsToClientDelegate.BeginInvoke(errorHandler, e, requestsToClientCallback, null);
        }

        public Exception ConnectionError
        {
            get { return connectionError; }
        }

        /// <summary>
        /// Removes the entry whose value equals the disposed connection. The break right after
        /// Remove is required because changing a Hashtable ends its enumeration, and the next
        /// MoveNext would throw. When the table is empty afterwards, the sender is kept for the
        /// event description and the whole session is disposed.
        /// </summary>
        internal void FireDisposeConnection(object sender, EventArgs e)
        {
            SpvConnection connection = sender as SpvConnection;
            if(connection != null)
            {
                foreach(object key in connections.Keys)
                {
                    if(connections[key].Equals(connection))
                    {
                        if(FxFramework.Traces.TraceConnections)
                        {
                            FxDBObject f = key as FxDBObject;
                            if(f != null)
                                Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "SpvSessionConnection.FireDisposeConnection: " + f.Name);
                        }

                        connections.Remove(key);
                        TraceConnections();
                        break;
                    }
                }
            }

            // This check also runs when the sender was not found or was not an SpvConnection, so
            // any call made on an empty table disposes the session.
            if(connections.Count <= 0)
            {
                disposeConnection = sender as SpvConnection;
                Dispose();
            }
        }

        /// <summary>
        /// In Native execution mode the method returns null, which gives the remoted object an
        /// unlimited lifetime. Otherwise the lease times are set only while the lease is still
        /// Initial, because a lease accepts those settings only in that state.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            ILease lease = null;

            if(FxFramework.Framework.ExecutionMode != FxExecutionModes.Native)
            {
                lease = (ILease)base.InitializeLifetimeService();
                if(lease.CurrentState == LeaseState.Initial)
                {
                    lease.InitialLeaseTime   = FxFramework.InitialLeaseTime;
                    lease.RenewOnCallTime    = FxFramework.RenewLeaseTime;
                    lease.SponsorshipTimeout = FxFramework.SponsorshipTimeout;
                }
            }

            return lease;
        }

        /// <summary>
        /// Disposes the session when its lease has expired, or when reading the lease fails with a
        /// socket or remoting error. Any other exception is ignored and the session stays alive.
        /// </summary>
        protected internal virtual void CheckLease()
        {
            if(FxFramework.Framework.ExecutionMode != FxExecutionModes.Native)
            {
                try
                {
                    ILease lease = (ILease)GetLifetimeService();
                    if(lease != null && lease.CurrentState == LeaseState.Expired)
                        Dispose();
                }
                catch(SocketException)
                {
                    Dispose();
                }
                catch(RemotingException)
                {
                    Dispose();
                }
                catch
                {}
            }
        }

        /// <summary>
        /// Read by Dispose and copied to each connection before the session is removed from it.
        /// </summary>
        public bool CancelLogOut
        {
            get { return cancelLogOut; }
            set { cancelLogOut = value; }
        }

        /// <summary>
        /// Subscribers receive EventArgs.Empty on a pool thread once Dispose(true) has detached the
        /// session.
        /// </summary>
        public event EventHandler Disposed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { disposedHandler = (EventHandler)Delegate.Combine(disposedHandler, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { disposedHandler = (EventHandler)Delegate.Remove(disposedHandler, value); }
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        /// <summary>
        /// Off the Fx thread the call is only queued through BeginInvoke and returns at once, so
        /// IsDisposed may still be false right after it returns. On the Fx thread it suppresses
        /// finalization and runs the full teardown, and any exception is swallowed.
        /// </summary>
        public void Dispose()
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new DisposeDelegate(Dispose));
                return;
            }

            try
            {
                if(!isDisposed)
                {
                    GC.SuppressFinalize(this);
                    Dispose(true);
                }
            }
            catch{}
        }

        /// <summary>
        /// The isDisposed flag is set first so that re-entrant calls, for example from
        /// checkTimer_Tick or FireDisposeConnection, do nothing. Teardown order: stop the timer,
        /// refresh the group state without latching, and then, for managed disposal only, build the
        /// event description, detach from every connection, leave the SpvSession, raise Disposed
        /// and update the event record.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if(!IsDisposed)
            {
                isDisposed = true;

                if(checkTimer != null)
                {
                    // Removing a freshly built delegate works because delegates with the same
                    // target and method compare equal.
                    checkTimer.Tick -= new EventHandler(checkTimer_Tick);
                    checkTimer.Dispose();
                }

                // Runs with false, so a failing member still yields ConnectionFail but
                // LastConnectionDate is left alone.
                if(connectionToGroup)
                    SetGroupState(false);

                if(disposing)
                {
                    if(connectionEvent != null)
                        connectionEvent.DisconnectTime = FxFramework.Framework.GetServerDateTime();

                    if(connections != null)
                    {
                        if(connectionEvent != null)
                        {
                            // For a group with a latched failure, the description is rebuilt as
                            // one line per selected member unit whose State equals 3, each line
                            // made of the localized ConnectionFail text, ": " and the unit name.
                            // Example: members A and B give two lines joined by
                            // Environment.NewLine.
                            if(connectionToGroup && badConnectionInGroup)
                            {
                                ((FxDBObject)connectionEvent).State = 1;
                                connectionEvent.Description = "";
                                SpvUnitGroup unitGroup = unit.GetFullObject() as SpvUnitGroup;
                                if(unitGroup != null && unitGroup.Units != null)
                                {
                                    FxCollection selectedUnits = unitGroup.SelectedUnits;
                                    selectedUnits.GetObjects();
                                    if(selectedUnits.HaveObjects())
                                    {
                                        foreach(SpvSingleUnit singleUnit in selectedUnits.Objects)
                                        {
                                            if(singleUnit.State == 3)
                                            {
                                                if(connectionEvent.Description != null && connectionEvent.Description.Length > 0)
                                                    connectionEvent.Description += Environment.NewLine;

                                                connectionEvent.Description += FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvUnitStatesConnectionFail") + ": " + singleUnit.Name;
                                            }
                                        }
                                    }
                                }
                            }
                            else if(connections.Count <= 0 && disposeConnection != null)
                            {
                                if(disposeConnection.ConnectionException != null)
                                {
                                    connectionEvent.Description = disposeConnection.ConnectionException.Message;
                                    if(disposeConnection.ConnectionException.InnerException != null)
                                        connectionEvent.Description += ":\n" + disposeConnection.ConnectionException.InnerException.Message;

                                    ((FxDBObject)connectionEvent).State = 1;
                                }
                            }
                            else
                            {
                                foreach(SpvConnection connection in connections.Values)
                                {
                                    if(connection.ConnectionException != null)
                                    {
                                        connectionEvent.Description = connection.ConnectionException.Message;
                                        if(connection.ConnectionException.InnerException != null)
                                            connectionEvent.Description += ":\n" + connection.ConnectionException.InnerException.Message;

                                        ((FxDBObject)connectionEvent).State = 1;
                                    }
                                }
                            }
                        }

                        // An exception from any connection stops the loop, leaving later
                        // connections unvisited, and is ignored.
                        try
                        {
                            foreach(SpvConnection connection in connections.Values)
                            {
                                connection.CancelLogOut = cancelLogOut;
                                connection.RemoveSession(this);
                            }
                        }
                        catch{}

                        // The session field is cleared after removal, so methods that read
                        // session.Identity need a session that has not been disposed.
                        session.RemoveConnection(this);
                        session = null;

                        sendEventsToClientDelegate.BeginInvoke(disposedHandler, EventArgs.Empty, requestsToClientCallback, null);
                    }

                    // The record is updated whether or not a connections table exists; a
                    // concurrency clash on it is ignored.
                    try
                    {
                        if(connectionEvent != null)
                            connectionEvent.Update();
                    }
                    catch(FxConcurrencyException)
                    {}

                    connectionEvent = null;
                }
            }
        }

        /// <summary>
        /// Finalizer path: Dispose(false) only stops the timer and refreshes the group state; the
        /// event record and the session links are left alone.
        /// </summary>
        ~SpvSessionConnection()
        {
            if(!isDisposed)
                Dispose(false);
        }

        /// <summary>
        /// Synchronous: from another thread it blocks on Server.Invoke for the stream. On the Fx
        /// thread it picks the connection by the camera excerpt's Unit, and returns null when there
        /// is no table or no connection for that unit.
        /// </summary>
        public virtual ISpvVideoStream GetLiveVideoStream(FxReference camera)
        {
            ISpvVideoStream stream = null;

            if(!FxFramework.Server.IsFxThread)
            {
                stream = (ISpvVideoStream)FxFramework.Server.Invoke(new GetLiveVideoStreamDelegate(GetLiveVideoStream),
                    new object[] { camera });
            }
            else
            {
                if(connections != null)
                {
                    SpvCamera spvCamera = camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                    FxReference unitReference = spvCamera.Unit;
                    SpvConnection connection = (SpvConnection)connections[unitReference];
                    if(connection != null)
                        stream = connection.GetLiveVideoStream(camera);
                }
            }

            return stream;
        }

        /// <summary>
        /// Prefers the connection whose Unit equals the requested unit. Without a match it falls
        /// back to the first connection in Hashtable enumeration order, which is not insertion
        /// order. It returns null only when the table is missing or empty.
        /// </summary>
        public virtual string GetSessionID(FxReference unit)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                return (string)FxFramework.Server.Invoke(new GetSessionIDDelegate(GetSessionID), new object[]{unit});
            }

            string sessionID = null;
            if(connections != null && connections.Count > 0)
            {
                foreach(SpvConnection connection in connections.Values)
                {
                    if(connection.Unit != null && connection.Unit.Equals(unit))
                    {
                        sessionID = connection.GetSessionID();
                        break;
                    }
                }

                if(sessionID == null)
                {
                    foreach(SpvConnection connection in connections.Values)
                    {
                        sessionID = connection.GetSessionID();
                        break;
                    }
                }

                if(FxFramework.Traces.TraceConnections)
                {
                    FxDBObject dbObject = unit.GetDBObject();
                    Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Get session for unit: " + dbObject.Name + " --> " + sessionID + " --> Num connections: " + connections.Count);
                }
            }
            return sessionID;
        }

        /// <summary>
        /// An exact unit match wins. For a group without a match, the permissions are intersected
        /// across connections at each connection's unit level; for a single unit without a match,
        /// null is returned.
        /// </summary>
        public virtual SpvPermissionsInfo GetPermissions(FxReference unit, bool isGroup)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                return (SpvPermissionsInfo)FxFramework.Server.Invoke(new GetPermissionsDelegate(GetPermissions), new object[]{unit, isGroup});
            }

            SpvPermissionsInfo permissions = null;
            if(connections != null && connections.Count > 0)
            {
                foreach(SpvConnection connection in connections.Values)
                {
                    if(connection.Unit != null && connection.Unit.Equals(unit))
                    {
                        permissions = connection.GetPermissions();
                        break;
                    }
                }

                if(permissions == null)
                {
                    if(isGroup)
                    {
                        foreach(SpvConnection connection in connections.Values)
                        {
                            // A connection returning null while nothing is collected is skipped,
                            // and the next one becomes the starting set.
                            if(permissions == null)
                            {
                                permissions = connection.GetPermissions();
                            }
                            else
                            {
                                SpvPermissionsInfo singlePermissions = connection.GetPermissions();
                                if(singlePermissions != null)
                                {
                                    //Update these permissions following the rule: Include only common permisions for three levels: administrator, operator, guest.
                                    SpvSingleUnit singleUnit = connection.Unit.GetFullObject() as SpvSingleUnit;
                                    // Only the list for this connection's own connection level is
                                    // narrowed; lists for other levels keep whatever the starting
                                    // set had.
                                    SpvUserLevel level = singleUnit.GetConnectionLevel();

                                    if(permissions.Permissions.ContainsKey(level) && permissions.Permissions[level] != null && permissions.Permissions[level].Count > 0)
                                    {
                                        // Walks backwards so removing an item does not shift
                                        // entries still to be checked. Example: starting list [A,
                                        // B, C] and this connection's list [A, C] leave [A, C].
                                        // The changes are made on the permissions object obtained
                                        // from the first connection.
                                        for(int i = permissions.Permissions[level].Count - 1; i >= 0 && i < permissions.Permissions[level].Count; i--)
                                        {
                                            if(!singlePermissions.Permissions[level].Contains(permissions.Permissions[level][i]))
                                            {
                                                permissions.Permissions[level].Remove(permissions.Permissions[level][i]);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if(FxFramework.Traces.TraceConnections)
                {
                    FxDBObject dbObject = unit.GetDBObject();
                    Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Get permission for unit: " + dbObject.Name + " --> " + permissions + " --> Num connections: " + connections.Count);
                }
            }
            return permissions;
        }

        //BeginGetRefImage
        private class AsyncRefImageState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Keeps the connection's own IAsyncResult together with the camera, so the End method
            /// can find the same connection again by the camera's unit.
            /// </summary>
            public IAsyncResult asyncResult;
            public FxReference     camera;
        }

        /// <summary>
        /// Returns its own wrapper, not the connection's result. The connection gets the wrapper's
        /// AsyncCallback and the wrapper as async state, so completion is reported through the
        /// wrapper, which also joins the timer's request list.
        /// </summary>
        public virtual IAsyncResult BeginUpdateReferenceImage(FxReference refCamera, AsyncCallback callback, object asyncState)
        {
            AsyncRefImageState state = new AsyncRefImageState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncRefImageState)FxFramework.Server.Invoke(new BeginUpdateReferenceImageDelegate(BeginUpdateReferenceImage),
                                                                            new object[]{refCamera, callback, asyncState});
            }
            else
            {
                state.userCallback = callback;
                state.userState = asyncState;
                state.camera = refCamera;
                state.Sponsor = this;

                SpvCamera camera = refCamera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                state.asyncResult = ((SpvConnection)connections[camera.Unit]).BeginUpdateReferenceImage(refCamera, state.AsyncCallback, state);
                this.AddRequestCheck(state.asyncResult);
            }

            return state;
        }

        /// <summary>
        /// The argument must be the wrapper returned by BeginUpdateReferenceImage, and the camera's
        /// unit must still have a connection in the table.
        /// </summary>
        public virtual void EndUpdateReferenceImage(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new AsyncCallback(EndUpdateReferenceImage), new object[]{result});
                return;
            }

            AsyncRefImageState state = (AsyncRefImageState)result;

            SpvCamera camera = state.camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
            ((SpvConnection)connections[camera.Unit]).EndUpdateReferenceImage(state.asyncResult);
        }


        //BeginChangeOutputState
        private class AsyncChangeOutputState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Holds the inner result and the output reference needed to route the End call.
            /// </summary>
            public IAsyncResult asyncResult;
            public FxReference     output;
        }

        /// <summary>
        /// Sets CurrentIdentity to the session's identity before the output is switched, so the
        /// connection call runs under this session's user. This needs a session that has not been
        /// disposed.
        /// </summary>
        public virtual IAsyncResult BeginChangeOutputState(FxReference refOutput, string machineName, AsyncCallback callback, object asyncState)
        {
            AsyncChangeOutputState state = new AsyncChangeOutputState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncChangeOutputState)FxFramework.Server.Invoke(new BeginChangeOutputStateDelegate(BeginChangeOutputState),
                                                                            new object[]{refOutput, machineName, callback, asyncState});
            }
            else
            {
                FxFramework.Framework.CurrentIdentity = session.Identity;

                state.userCallback = callback;
                state.userState = asyncState;
                state.output = refOutput;
                state.Sponsor = this;

                SpvBinaryOutput output = refOutput.GetExcerpt(typeof(SpvBinaryOutput)) as SpvBinaryOutput;
                state.asyncResult = ((SpvConnection)connections[output.Unit]).BeginChangeOutputState(refOutput, machineName, state.AsyncCallback, state);
                this.AddRequestCheck(state.asyncResult);
            }

            return state;
        }

        /// <summary>
        /// Routes by the output excerpt's Unit, which must still be present in the table.
        /// </summary>
        public virtual void EndChangeOutputState(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new AsyncCallback(EndChangeOutputState), new object[]{result});
                return;
            }

            AsyncChangeOutputState state = (AsyncChangeOutputState)result;
            SpvBinaryOutput output = state.output.GetExcerpt(typeof(SpvBinaryOutput)) as SpvBinaryOutput;
            ((SpvConnection)connections[output.Unit]).EndChangeOutputState(state.asyncResult);
        }

        /// <summary>
        /// Synchronous and routed by the camera's unit. It returns null only when there is no
        /// table; the camera excerpt is read before that check.
        /// </summary>
        public virtual ISpvVideoStream GetRecordedVideoStream(FxReference camera, SpvRecordedVideoType sequenceType, System.DateTime dateTime, short rangeStart, short rangeEnd, short keyFramesOnly)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                return (ISpvVideoStream)FxFramework.Server.Invoke(new GetRecordedVideoStreamDelegate(GetRecordedVideoStream),
                                                new object[] { camera, sequenceType, dateTime, rangeStart, rangeEnd, keyFramesOnly });
            }

            SpvCamera spvCamera = camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
            if (connections == null)
                return null;

            return ((SpvConnection)connections[spvCamera.Unit]).GetRecordedVideoStream(camera, sequenceType, dateTime, rangeStart, rangeEnd, keyFramesOnly);
        }

        //BeginGetEndPoints
        private class AsyncGetEndPointsState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Fan-out state: requestingEndPoints is true while Begin is still filling
            /// asyncResultTable, which maps each connection's result to its connection. maxRequests
            /// limits to 10 the re-posts of early callbacks, shared by all callbacks of one
            /// request. e holds the last error.
            /// </summary>
            public bool                      requestingEndPoints;
            public SpvRecordedVideoEndPoints retPoints;
            public Exception                 e;
            public Hashtable asyncResultTable = new Hashtable();
            public int maxRequests = 10;
        }

        /// <summary>
        /// Starts one request per connection and tracks each one for the timer. With no connections
        /// it completes synchronously, and End then returns null.
        /// </summary>
        public virtual IAsyncResult BeginGetEndPoints(AsyncCallback callback, object asyncState)
        {
            AsyncGetEndPointsState state = new AsyncGetEndPointsState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncGetEndPointsState)FxFramework.Server.Invoke(new BeginGetEndPointsDelegate(BeginGetEndPoints),
                                                                                    new object[]{callback, asyncState});
            }
            else
            {
                state.userCallback = callback;
                state.userState = asyncState;
                state.Sponsor = this;
                state.requestingEndPoints = true;

                IAsyncResult ar;
                foreach(SpvConnection connection in connections.Values)
                {
                    ar = connection.BeginGetEndPoints(new AsyncCallback(GetEndPointsEnded), state);
                    state.asyncResultTable.Add(ar, connection);
                    this.AddRequestCheck(ar);
                }

                state.requestingEndPoints = false;

                if(state.asyncResultTable.Count == 0)
                    state.SetCompletedSynchronously();
            }

            return state;
        }

        /// <summary>
        /// A callback that arrives off the Fx thread, or while Begin is still filling the table and
        /// retries remain, is re-posted so it does not read a half-filled table. The merge keeps
        /// the earliest first video and the latest last video across units. Example: unit A spans 3
        /// to 9 and unit B spans 1 to 5, giving first 1 from B and last 9 from A.
        /// </summary>
        public void GetEndPointsEnded(IAsyncResult result)
        {
            AsyncGetEndPointsState state = (AsyncGetEndPointsState)result.AsyncState;
            if(!FxFramework.Framework.IsFxThread || (state.requestingEndPoints && state.maxRequests > 0))
            {
                state.maxRequests--;
                FxFramework.Framework.BeginInvoke(new AsyncCallback(GetEndPointsEnded), new object[]{result});
                return;
            }

            try
            {
                // Results not in the table, for example a repeated callback, are ignored; the
                // request completes when the table becomes empty.
                if(state.asyncResultTable.Contains(result))
                {
                    SpvConnection connection = (SpvConnection)state.asyncResultTable[result];

                    SpvRecordedVideoEndPoints points = (SpvRecordedVideoEndPoints)connection.EndGetEndPoints(result);
                    if(state.retPoints == null)
                    {
                        state.retPoints = points;
                    }
                    else
                    {
                        if(points.FirstVideoDate < state.retPoints.FirstVideoDate)
                        {
                            state.retPoints.FirstVideoDate = points.FirstVideoDate;
                            state.retPoints.FirstVideoType = points.FirstVideoType;
                            state.retPoints.FirstVideoCamera = points.FirstVideoCamera;
                        }

                        if(points.LastVideoDate > state.retPoints.LastVideoDate)
                        {
                            state.retPoints.LastVideoDate = points.LastVideoDate;
                            state.retPoints.LastVideoType = points.LastVideoType;
                            state.retPoints.LastVideoCamera = points.LastVideoCamera;
                        }
                    }

                    state.asyncResultTable.Remove(result);

                    if(state.asyncResultTable.Count == 0)
                        state.SetIsCompleted();
                }
            }
            catch(Exception e)
            {
                state.asyncResultTable.Remove(result);
                state.e = e;
                if(state.asyncResultTable.Count == 0)
                    state.SetIsCompleted();
            }
        }

        /// <summary>
        /// Reads the merged fields directly, so it should be called after completion. It throws the
        /// stored error only if no connection returned points, so a partial success hides errors.
        /// </summary>
        public virtual SpvRecordedVideoEndPoints EndGetEndPoints(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                return (SpvRecordedVideoEndPoints)FxFramework.Server.Invoke(new EndGetEndPointsDelegate(EndGetEndPoints),
                                                                                         new object[]{result});
            }
            
            SpvRecordedVideoEndPoints ret;
            AsyncGetEndPointsState state = (AsyncGetEndPointsState)result;
            if(state.e != null && state.retPoints == null)
                throw state.e;

            ret = state.retPoints;
            return ret;
        }


        //BeginGetIntervalList
        private class AsyncGetIntervalListState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Same fan-out layout as the end-points state, with the merged day data in retDayData.
            /// </summary>
            public bool                   requestingIntervalList;
            public SpvRecordedVideoDayData retDayData;
            public int                    partialIndex1;
            public int                    partialIndex2;
            public Exception              e;
            public Hashtable asyncResultTable = new Hashtable();
            public int maxRequests = 10;
        }

        /// <summary>
        /// Sends the day request to every connection and completes synchronously when there are
        /// none.
        /// </summary>
        public virtual IAsyncResult BeginGetIntervalList(int year, int month, int day, AsyncCallback callback, object asyncState)
        {
            AsyncGetIntervalListState state = new AsyncGetIntervalListState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncGetIntervalListState)FxFramework.Server.Invoke(new BeginGetIntervalListDelegate(BeginGetIntervalList),
                                                                                    new object[]{year, month, day, callback, asyncState});
            }
            else
            {
                state.userCallback = callback;
                state.userState = asyncState;
                state.Sponsor = this;
                state.requestingIntervalList = true;

                IAsyncResult ar;
                foreach(SpvConnection connection in connections.Values)
                {
                    ar = connection.BeginGetIntervalList(year, month, day, new AsyncCallback(GetIntervalListEnded), state);
                    state.asyncResultTable.Add(ar, connection);
                    this.AddRequestCheck(ar);
                }

                state.requestingIntervalList = false;

                if(state.asyncResultTable.Count == 0)
                    state.SetCompletedSynchronously();
            }

            return state;
        }

        /// <summary>
        /// Each connection's day data is first reduced to the cameras found in the virtual unit's
        /// camera collection, then its rows are appended to the accumulated result. Example:
        /// cameras [c1, c2, c3] with only c1 and c3 selected keep rows 0 and 2, which become rows 0
        /// and 1. The session's unit is read as an SpvVirtualUnit here.
        /// </summary>
        public void GetIntervalListEnded(IAsyncResult result)
        {
            AsyncGetIntervalListState state = (AsyncGetIntervalListState)result.AsyncState;
            if(!FxFramework.Framework.IsFxThread || (state.requestingIntervalList && state.maxRequests > 0))
            {
                state.maxRequests--;
                FxFramework.Framework.BeginInvoke(new AsyncCallback(GetIntervalListEnded), new object[]{result});
                return;
            }

            try
            {
                if(state.asyncResultTable.Contains(result))
                {
                    SpvConnection connection = (SpvConnection)state.asyncResultTable[result];

                    SpvRecordedVideoDayData dayData = (SpvRecordedVideoDayData)connection.EndGetIntervalList(result);

                    SpvVirtualUnit virtualUnit = this.unit.GetObject() as SpvVirtualUnit;
                    FxCollection selectedCameras = virtualUnit.GetCameras() as FxCollection;
                    
                    ArrayList camerasList    = new ArrayList();
                    ArrayList videoDataList  = new ArrayList();
                    ArrayList videoData      = new ArrayList();
                    ArrayList vmdDataList    = new ArrayList();

                    for(int i = 0; i < dayData.CameraId.Length; i++)
                    {
                        if(selectedCameras.SearchObject(dayData.CameraId[i]) != null)
                        {
                            camerasList.Add(dayData.CameraId[i]);
                            vmdDataList.Add(dayData.HaveVmdData[i]);
                            // Copies every column of the kept row; the list is cloned before Clear
                            // so each stored row has its own items.
                            for(int j = 0; j <= dayData.DayVideoData.GetUpperBound(1); j++)
                            {
                                videoData.Add(dayData.DayVideoData[i,j]);
                            }
                            videoDataList.Add(videoData.Clone());
                            videoData.Clear();
                        }
                    }

                    dayData.CameraId = (FxReference[])camerasList.ToArray(typeof(FxReference));
                    dayData.HaveVmdData = (int[])vmdDataList.ToArray(typeof(int));
                    // The filtered grid always has 1440 columns per kept camera, matching the
                    // width used by the merge below.
                    SpvRecordedVideoType[,] dataRecorded = new SpvRecordedVideoType[(int)camerasList.Count, 1440];

                    for(int i = 0; i < dayData.CameraId.Length; i++)
                    {
                        int count = ((ArrayList)videoDataList[i]).Count;
                        for(int j = 0; j < count; j++)
                        {
                            dataRecorded[i,j] = (SpvRecordedVideoType)(((ArrayList)videoDataList[i])[j]);
                        }
                    }

                    dayData.DayVideoData = dataRecorded;

                    if(state.retDayData == null)
                    {
                        state.retDayData = dayData;
                    }
                    else
                    {
                        // Merging concatenates the arrays: accumulated cameras first, then the new
                        // ones, so the camera order follows completion order rather than table
                        // order.
                        FxReference[] cameraId = new FxReference[state.retDayData.CameraId.Length + dayData.CameraId.Length];
                        int[] hasVmdData = new int[state.retDayData.HaveVmdData.Length + dayData.HaveVmdData.Length];

                        Array.Copy(state.retDayData.CameraId, cameraId, state.retDayData.CameraId.Length);
                        Array.Copy(state.retDayData.HaveVmdData, hasVmdData, state.retDayData.HaveVmdData.Length);
                        Array.Copy(dayData.CameraId, 0, cameraId, state.retDayData.CameraId.Length, dayData.CameraId.Length);
                        Array.Copy(dayData.HaveVmdData, 0, hasVmdData, state.retDayData.HaveVmdData.Length, dayData.HaveVmdData.Length);

                        SpvRecordedVideoType[,] dayDataVideo = new SpvRecordedVideoType[state.retDayData.CameraId.Length + dayData.CameraId.Length, 1440];
                        int index = 0;
                        for(int i = 0; i < state.retDayData.CameraId.Length; i++)
                        {
                            for(int j = 0; j < 1440; j++)
                            {
                                dayDataVideo[index, j] = state.retDayData.DayVideoData[index, j];
                            }
                            index++;
                        }
                        for(int i = 0; i < dayData.CameraId.Length; i++)
                        {
                            for(int j = 0; j < 1440; j++)
                            {
                                dayDataVideo[index, j] = dayData.DayVideoData[i, j];
                            }
                            index++;
                        }

                        state.retDayData.CameraId = cameraId;
                        state.retDayData.HaveVmdData = hasVmdData;
                        state.retDayData.DayVideoData = dayDataVideo;
                    }

                    state.asyncResultTable.Remove(result);

                    if(state.asyncResultTable.Count == 0)
                        state.SetIsCompleted();
                }
            }
            catch(Exception e)
            {
                state.asyncResultTable.Remove(result);
                state.e = e;
                if(state.asyncResultTable.Count == 0)
                    state.SetIsCompleted();
            }
        }

        /// <summary>
        /// Throws the stored error only when nothing usable was collected (no data or no cameras);
        /// otherwise it returns the partial merge.
        /// </summary>
        public virtual SpvRecordedVideoDayData EndGetIntervalList(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                return (SpvRecordedVideoDayData)FxFramework.Server.Invoke(new EndGetIntervalListDelegate(EndGetIntervalList),
                                                                                         new object[]{result});
            }
            
            SpvRecordedVideoDayData ret;
            AsyncGetIntervalListState state = (AsyncGetIntervalListState)result;
            if(state.e != null)
                if (state.retDayData == null || state.retDayData.CameraId == null || state.retDayData.CameraId.Length <= 0)
                    throw state.e;

            ret = state.retDayData;
            return ret;
        }


        //GetDayList
        private class AsyncGetDayListState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Same fan-out layout as above, with the combined month list in retDayList.
            /// </summary>
            public bool                    requestingDayList;
            public SpvRecordedVideoMonthData retDayList;
            public Exception               e;
            public Hashtable asyncResultTable = new Hashtable();
            public int maxRequests = 10;
        }

        /// <summary>
        /// Requests the month's day list from every connection and completes synchronously when
        /// there are none.
        /// </summary>
        public virtual IAsyncResult BeginGetDayList(int year, int month, AsyncCallback callback, object asyncState)
        {
            AsyncGetDayListState state = new AsyncGetDayListState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncGetDayListState)FxFramework.Server.Invoke(new BeginGetDayListDelegate(BeginGetDayList),
                                                                                    new object[]{year, month, callback, asyncState});
            }
            else
            {
                state.userCallback = callback;
                state.userState = asyncState;
                state.Sponsor = this;
                state.requestingDayList = true;

                IAsyncResult ar;
                foreach(SpvConnection connection in connections.Values)
                {
                    ar = connection.BeginGetDayList(year, month, new AsyncCallback(GetDayListEnded), state);
                    state.asyncResultTable.Add(ar, connection);
                    this.AddRequestCheck(ar);
                }

                state.requestingDayList = false;

                if(state.asyncResultTable.Count == 0)
                    state.SetCompletedSynchronously();
            }

            return state;
        }

        public void GetDayListEnded(IAsyncResult result)
        {
            AsyncGetDayListState state = (AsyncGetDayListState)result.AsyncState;
            if(!FxFramework.Framework.IsFxThread || (state.requestingDayList && state.maxRequests > 0))
            {
                state.maxRequests--;
                FxFramework.Framework.BeginInvoke(new AsyncCallback(GetDayListEnded), new object[]{result});
                return;
            }

            try
            {
                if(state.asyncResultTable.Contains(result))
                {
                    SpvConnection connection = (SpvConnection)state.asyncResultTable[result];

                    SpvRecordedVideoMonthData dayData = (SpvRecordedVideoMonthData)connection.EndGetDayList(result);

                    // A null first result is replaced by the next one; after that, days are OR-ed
                    // across units. Example: [true, false, false] and [false, false, true] give
                    // [true, false, true]. The loop runs over the new list's length.
                    if(state.retDayList == null)
                    {
                        state.retDayList = dayData;
                    }
                    else if(dayData != null)
                    {
                        for(int i = 0; i < dayData.DayMonthList.GetLength(0); i++)
                        {
                            state.retDayList.DayMonthList[i] = state.retDayList.DayMonthList[i] || dayData.DayMonthList[i];
                        }
                    }

                    state.asyncResultTable.Remove(result);

                    if(state.asyncResultTable.Count == 0)
                        state.SetIsCompleted();
                }
            }
            catch(Exception e)
            {
                state.asyncResultTable.Remove(result);
                state.e = e;
                if(state.asyncResultTable.Count == 0)
                    state.SetIsCompleted();
            }
        }

        /// <summary>
        /// Throws the stored error only when no day list was collected.
        /// </summary>
        public virtual SpvRecordedVideoMonthData EndGetDayList(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                return (SpvRecordedVideoMonthData)FxFramework.Server.Invoke(new EndGetDayListDelegate(EndGetDayList),
                                                                                         new object[]{result});
            }
            
            SpvRecordedVideoMonthData ret;
            AsyncGetDayListState state = (AsyncGetDayListState)result;
            if(state.e != null)
                if (state.retDayList == null || state.retDayList.DayMonthList == null || state.retDayList.DayMonthList.Length <= 0)
                    throw state.e;

            ret = state.retDayList;
            return ret;
        }

        /// <summary>
        /// OneWay, so a remote caller neither waits nor sees exceptions. Off the Fx thread the call
        /// is re-posted; on it, each connection is asked for camera info with its unit as async
        /// state.
        /// </summary>
        [OneWay]
        public void GetCamerasInfo()
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new SpvSessionConnection.VoidDelegate(GetCamerasInfo));
                return;
            }

            foreach(SpvConnection connection in connections.Values)
            {
                connection.BeginGetCamerasInfo(false, new AsyncCallback(GetCamerasInfoEnded), connection.Unit);
            }
        }

        /// <summary>
        /// The async state carries only the unit, so the connection is looked up again through the
        /// framework cast to SpvServer; a missing connection or any error is ignored.
        /// </summary>
        private void GetCamerasInfoEnded(IAsyncResult result)
        {
            FxReference unit = result.AsyncState as FxReference;
            try
            {
                SpvConnection connection = ((SpvServer)FxFramework.Framework).GetUnitConnection(unit);
                if(connection != null)
                    connection.EndGetCamerasInfo(result);
            }
            catch{}
        }

        //GetDomeInfo
        private class AsyncGetDomeInfoState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Keeps the inner result and the camera needed to route EndGetDomeInfo.
            /// </summary>
            public IAsyncResult asyncResult;
            public FxReference     camera;
        }

        /// <summary>
        /// Routed by the camera excerpt's Unit; the returned wrapper is tracked by the timer.
        /// </summary>
        public virtual IAsyncResult BeginGetDomeInfo(FxReference camera, AsyncCallback callback, object asyncState)
        {
            AsyncGetDomeInfoState state = new AsyncGetDomeInfoState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncGetDomeInfoState)FxFramework.Server.Invoke(new BeginGetDomeInfoDelegate(BeginGetDomeInfo),
                                                                            new object[]{camera, callback, asyncState});
            }
            else
            {
                state.userCallback = callback;
                state.userState = asyncState;
                state.camera = camera;
                state.Sponsor = this;

                SpvCamera spvCamera = camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                state.asyncResult = ((SpvConnection)connections[spvCamera.Unit]).BeginGetDomeInfo(camera, state.AsyncCallback, state);
                this.AddRequestCheck(state.asyncResult);
            }

            return state;
        }

        /// <summary>
        /// The argument must be the wrapper from BeginGetDomeInfo, and the result is read from the
        /// same unit's connection.
        /// </summary>
        public virtual SpvDomeInfo EndGetDomeInfo(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                return (SpvDomeInfo)FxFramework.Server.Invoke(new EndGetDomeInfoDelegate(EndGetDomeInfo), new object[]{result});
            }

            AsyncGetDomeInfoState state = (AsyncGetDomeInfoState)result;
            SpvCamera spvCamera = state.camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
            SpvDomeInfo ret = ((SpvConnection)connections[spvCamera.Unit]).EndGetDomeInfo(state.asyncResult);
            return ret;
        }

        /// <summary>
        /// Fire-and-forget dome command, routed by the camera's unit. Off the Fx thread it is
        /// queued with BeginInvoke rather than run synchronously.
        /// </summary>
        [OneWay]
        public virtual void SendDomeAction(DomeActions domeAction, int param, FxReference selectedCamera)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(new SendDomeActionDelegate(SendDomeAction),
                                                    new object[] { domeAction, param, selectedCamera });
                return;
            }

            SpvCamera camera = selectedCamera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
            ((SpvConnection)connections[camera.Unit]).SendDomeAction(domeAction, param, selectedCamera);
        }

        //BeginSendDomeAction
        private class AsyncSendDomeActionState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Keeps the inner result and the camera needed to route EndSendDomeAction.
            /// </summary>
            public IAsyncResult asyncResult;
            public FxReference  camera;
        }

        /// <summary>
        /// Like SendDomeAction but awaitable; it also sets CurrentIdentity from the session first,
        /// so the command runs under this session's user.
        /// </summary>
        public virtual IAsyncResult BeginSendDomeAction(DomeActions domeAction, int param, FxReference selectedCamera, AsyncCallback callback, object asyncState)
        {
            AsyncSendDomeActionState state = new AsyncSendDomeActionState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncSendDomeActionState)FxFramework.Server.Invoke(new BeginSendDomeActionDelegate(BeginSendDomeAction),
                                                                                new object[]{domeAction, param, selectedCamera, callback, asyncState});
            }
            else
            {
                FxFramework.Framework.CurrentIdentity = session.Identity;

                state.userCallback = callback;
                state.userState = asyncState;
                state.camera = selectedCamera;
                state.Sponsor = this;

                SpvCamera camera = selectedCamera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                state.asyncResult = ((SpvConnection)connections[camera.Unit]).BeginSendDomeAction(domeAction, param, selectedCamera, state.AsyncCallback, state);
                this.AddRequestCheck(state.asyncResult);
            }

            return state;
        }

        public virtual void EndSendDomeAction(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new AsyncCallback(EndSendDomeAction), new object[]{result});
                return;
            }

            AsyncSendDomeActionState state = (AsyncSendDomeActionState)result;
            SpvCamera camera = state.camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
            ((SpvConnection)connections[camera.Unit]).EndSendDomeAction(state.asyncResult);
        }

        //BeginGetPresetsNames
        private class AsyncGetPresetsNamesState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Fan-out state for preset names: the lists from all connections are concatenated into
            /// presetsNames.
            /// </summary>
            public bool                   requestingPresetsNames;
            public ArrayList              presetsNames;
            public Exception              e;
            public Hashtable asyncResultTable = new Hashtable();
            public int maxRequests = 10;
        }

        /// <summary>
        /// Fans out to every connection and completes synchronously when there are none.
        /// </summary>
        public virtual IAsyncResult BeginGetPresetsNames(AsyncCallback callback, object asyncState)
        {
            AsyncGetPresetsNamesState state = new AsyncGetPresetsNamesState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncGetPresetsNamesState)FxFramework.Server.Invoke(new BeginGetPresetsNamesDelegate(BeginGetPresetsNames),
                                                                                    new object[]{callback, asyncState});
            }
            else
            {
                state.userCallback = callback;
                state.userState = asyncState;
                state.requestingPresetsNames = true;

                IAsyncResult ar;
                foreach(SpvConnection connection in connections.Values)
                {
                    ar = connection.BeginGetPresetsNames(new AsyncCallback(GetPresetsNamesEnded), state);
                    state.asyncResultTable.Add(ar, connection);
                }

                state.requestingPresetsNames = false;

                if(state.asyncResultTable.Count == 0)
                    state.SetCompletedSynchronously();
            }

            return state;
        }

        public void GetPresetsNamesEnded(IAsyncResult result)
        {
            AsyncGetPresetsNamesState state = (AsyncGetPresetsNamesState)result.AsyncState;
            if(!FxFramework.Framework.IsFxThread || (state.requestingPresetsNames && state.maxRequests > 0))
            {
                state.maxRequests--;
                FxFramework.Framework.BeginInvoke(new AsyncCallback(GetPresetsNamesEnded), new object[]{result});
                return;
            }

            try
            {
                if(state.asyncResultTable.Contains(result))
                {
                    SpvConnection connection = (SpvConnection)state.asyncResultTable[result];

                    ArrayList presetsNames = (ArrayList)connection.EndGetPresetsNames(result);
                    if(state.presetsNames == null)
                    {
                        state.presetsNames = presetsNames;
                    }
                    else if(presetsNames != null)
                    {
                        // Each item is cast to SpvPresetsNames while being appended to the first
                        // non-null list received.
                        foreach(SpvPresetsNames item in presetsNames)
                        {
                            state.presetsNames.Add(item);
                        }
                    }

                    state.asyncResultTable.Remove(result);

                    if(state.asyncResultTable.Count == 0)
                        state.SetIsCompleted();
                }
            }
            catch(Exception e)
            {
                state.asyncResultTable.Remove(result);
                state.e = e;
                if(state.asyncResultTable.Count == 0)
                    state.SetIsCompleted();
            }
        }

        /// <summary>
        /// Throws only when the merged list is null or empty; otherwise the error is dropped.
        /// </summary>
        public virtual ArrayList EndGetPresetsNames(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                return (ArrayList)FxFramework.Server.Invoke(new EndGetPresetsNamesDelegate(EndGetPresetsNames),
                                                                                         new object[]{result});
            }

            ArrayList ret;
            AsyncGetPresetsNamesState state = (AsyncGetPresetsNamesState)result;
            if(state.e != null)
                if (state.presetsNames == null || state.presetsNames.Count <= 0)
                    throw state.e;

            ret = state.presetsNames;
            return ret;
        }

        //VSTracesLog
        private class AsyncGetVSTracesLogState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Keeps the inner result and the unit; this request is routed by the unit key itself,
            /// not by a camera.
            /// </summary>
            public IAsyncResult asyncResult;
            public FxReference     unit;
        }

        /// <summary>
        /// The unit argument is used directly as the table key, so it must match a key of the
        /// connections table.
        /// </summary>
        public virtual IAsyncResult BeginGetVSTracesLog(FxReference unit, DateTime startTime, AsyncCallback callback, object asyncState)
        {
            AsyncGetVSTracesLogState state = new AsyncGetVSTracesLogState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncGetVSTracesLogState)FxFramework.Server.Invoke(new BeginGetVSTracesLogDelegate(BeginGetVSTracesLog),
                                                                            new object[]{ unit, startTime, callback, asyncState});
            }
            else
            {
                state.userCallback = callback;
                state.userState = asyncState;
                state.unit = unit;
                state.Sponsor = this;

                state.asyncResult = ((SpvConnection)connections[unit]).BeginGetVSTracesLog(startTime, state.AsyncCallback, state);
                this.AddRequestCheck(state.asyncResult);
            }

            return state;
        }

        public virtual void EndGetVSTracesLog(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.Invoke(new EndGetVSTracesLogDelegate(EndGetVSTracesLog), new object[]{result});
                return;
            }

            AsyncGetVSTracesLogState state = (AsyncGetVSTracesLogState)result;
            ((SpvConnection)connections[state.unit]).EndGetVSTracesLog(state.asyncResult);
        }

        //GetVersion
        private class AsyncGetVersionState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Fan-out state without a requesting flag or retry limit; version holds whichever
            /// result was stored last.
            /// </summary>
            public Version version;
            public Exception e;
            public Hashtable asyncResultTable = new Hashtable();
        }

        /// <summary>
        /// Asks every connection for its version and completes synchronously when there are none,
        /// in which case End returns null.
        /// </summary>
        public virtual IAsyncResult BeginGetVersion(AsyncCallback callback, object asyncState)
        {
            AsyncGetVersionState state = new AsyncGetVersionState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncGetVersionState)FxFramework.Server.Invoke(new BeginGetVersionDelegate(BeginGetVersion),
                                                                                    new object[]{callback, asyncState});
            }
            else
            {
                state.userCallback = callback;
                state.userState = asyncState;
                state.Sponsor = this;

                IAsyncResult ar;
                foreach(SpvConnection connection in connections.Values)
                {
                    ar = connection.BeginGetVersion(new AsyncCallback(GetVersionEnded), state);
                    state.asyncResultTable.Add(ar, connection);
                    this.AddRequestCheck(ar);
                }

                if(state.asyncResultTable.Count == 0)
                    state.SetCompletedSynchronously();
            }

            return state;
        }

        /// <summary>
        /// Callbacks are only moved to the Fx thread; with several connections each completion
        /// overwrites the version, so the last one to complete wins.
        /// </summary>
        public void GetVersionEnded(IAsyncResult result)
        {
            if(!FxFramework.Framework.IsFxThread)
            {
                FxFramework.Framework.BeginInvoke(new AsyncCallback(GetVersionEnded), new object[]{result});
                return;
            }

            AsyncGetVersionState state = (AsyncGetVersionState)result.AsyncState;
            try
            {
                if(state.asyncResultTable.Contains(result))
                {
                    SpvConnection connection = (SpvConnection)state.asyncResultTable[result];

                    Version version = (Version)connection.EndGetVersion(result);
                    state.asyncResultTable.Remove(result);
                    state.version = version;

                    if(state.asyncResultTable.Count == 0)
                        state.SetIsCompleted();
                }
            }
            catch(Exception e)
            {
                state.asyncResultTable.Remove(result);
                state.e = e;
                if(state.asyncResultTable.Count == 0)
                    state.SetIsCompleted();
            }
        }
        /// <summary>
        /// Unlike the other merged requests, any stored error is thrown even if another connection
        /// returned a version.
        /// </summary>
        public virtual Version EndGetVersion(IAsyncResult result)
        {
            if(!FxFramework.Server.IsFxThread)
            {
                return (Version)FxFramework.Server.Invoke(new EndGetVersionDelegate(EndGetVersion), new object[]{result});
            }

            Version ret;
            AsyncGetVersionState state = (AsyncGetVersionState)result;
            if(state.e != null)
                throw state.e;

            ret = state.version;
            return ret;
        }


        //BeginGetVMDRecordedVideoData
        private class AsyncGetVMDRecordedVideoDataState : FxAsyncStateMarshall
        {
            /// <summary>
            /// Keeps the inner result and the camera needed to route EndGetVMDRecordedVideoData.
            /// </summary>
            public IAsyncResult asyncResult;
            public FxReference     camera;
        }

        /// <summary>
        /// The camera is loaded with GetObject and cast to SpvCamera directly, so a reference to
        /// any other type throws an InvalidCastException.
        /// </summary>
        public virtual IAsyncResult BeginGetVMDRecordedVideoData(int year, int month, int day, SpvVmdQuality quality, FxReference refCamera, bool[,] points, AsyncCallback callback, object asyncState)
        {
            AsyncGetVMDRecordedVideoDataState state = new AsyncGetVMDRecordedVideoDataState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncGetVMDRecordedVideoDataState)FxFramework.Server.Invoke(new BeginGetVMDRecordedVideoDataDelegate(BeginGetVMDRecordedVideoData),
                                                                                  new object[]{year, month, day, quality, refCamera, points, callback, asyncState});
            }
            else
            {
                state.userCallback = callback;
                state.camera = refCamera;
                state.userState = asyncState;
                state.Sponsor = this;

                SpvCamera camera = (SpvCamera)refCamera.GetObject();
                state.asyncResult = ((SpvConnection)connections[camera.Unit]).BeginGetVMDRecordedVideoData(year, month, day, quality, refCamera, points, state.AsyncCallback, state);
                this.AddRequestCheck(state.asyncResult);
            }

            return state;
        }

        /// <summary>
        /// Routes back through the same camera's unit; the argument must be the wrapper from the
        /// Begin call.
        /// </summary>
        public virtual SpvVMDRecordedVideo EndGetVMDRecordedVideoData(IAsyncResult result)
        {
            SpvVMDRecordedVideo recordedVideo = null;
            if(!FxFramework.Server.IsFxThread)
            {
                return (SpvVMDRecordedVideo)FxFramework.Server.Invoke(new EndGetVMDRecordedVideoDataDelegate(EndGetVMDRecordedVideoData), new object[]{result});
            }

            AsyncGetVMDRecordedVideoDataState state = (AsyncGetVMDRecordedVideoDataState)result;

            SpvCamera camera = (SpvCamera)state.camera.GetObject();
            recordedVideo = ((SpvConnection)connections[camera.Unit]).EndGetVMDRecordedVideoData(state.asyncResult);
            return recordedVideo;
        }
        
        //BeginGetEventTimeStamps
        private class AsyncGetEventTimeStampsState : FxAsyncStateMarshall
        {
            public IAsyncResult asyncResult;
            public FxReference     camera;
        }
        /// <summary>
        /// Routed like the VMD request, by the unit of the directly cast camera object, and tracked
        /// by the timer.
        /// </summary>
        public virtual IAsyncResult BeginGetEventTimeStamps(int year, int month, int day, FxReference refCamera, AsyncCallback callback, object asyncState)
        {
            AsyncGetEventTimeStampsState state = new AsyncGetEventTimeStampsState();

            if(!FxFramework.Server.IsFxThread)
            {
                state = (AsyncGetEventTimeStampsState)FxFramework.Server.Invoke(new BeginGetEventTimeStampsDelegate(BeginGetEventTimeStamps),
                                                                                  new object[]{year, month, day, refCamera, callback, asyncState});
            }
            else
            {
                state.userCallback  = callback;
                state.camera        = refCamera;
                state.userState     = asyncState;
                state.Sponsor       = this;

                SpvCamera camera = (SpvCamera)refCamera.GetObject();
                state.asyncResult = ((SpvConnection)connections[camera.Unit]).BeginGetEventTimeStamps(year, month, day, refCamera, state.AsyncCallback, state);
                this.AddRequestCheck(state.asyncResult);
            }

            return state;
        }

        /// <summary>
        /// The argument must be the wrapper from BeginGetEventTimeStamps.
        /// </summary>
        public virtual SpvEventTimeStamp EndGetEventTimeStamps(IAsyncResult result)
        {
            SpvEventTimeStamp timeStamps = null;
            if(!FxFramework.Server.IsFxThread)
            {
                return (SpvEventTimeStamp)FxFramework.Server.Invoke(new EndGetEventTimeStampsDelegate(EndGetEventTimeStamps), new object[]{result});
            }

            AsyncGetEventTimeStampsState state = (AsyncGetEventTimeStampsState)result;

            SpvCamera camera = (SpvCamera)state.camera.GetObject();
            timeStamps = ((SpvConnection)connections[camera.Unit]).EndGetEventTimeStamps(state.asyncResult);
            return timeStamps;
        }

        /// <summary>
        /// Called by a lease this object sponsors when it is about to expire; each call extends it
        /// by FxFramework.RenewLeaseTime.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
            return FxFramework.RenewLeaseTime;
        }

        //Requests methods
        public void AddRequestCheck(IAsyncResult result)
        {
            // Wraps the result so checkTimer_Tick can watch it; the entry stays until the result
            // reports IsCompleted or checking it throws.
            SpvAsyncRequestControl control = new SpvAsyncRequestControl();
            control.AsyncResult = result;
            requests.Add(control);
        }

        //Requests timer methods
        private void checkTimer_Tick(object sender, EventArgs e)
        {
            // The loop walks a clone so entries can be removed from requests during it. A request
            // whose state holds a RemotingException disposes the whole session; completed requests
            // are dropped.
            if(requests.Count > 0)
            {
                ArrayList clone = (ArrayList)requests.Clone();
                foreach(SpvAsyncRequestControl control in clone)
                {
                    FxAsyncStateMarshall marshall = null;
                    System.Runtime.Remoting.RemotingException remotingEx = null;
                    try
                    {
                        marshall = control.AsyncResult as FxAsyncStateMarshall;
                        if(marshall != null && marshall.Exception != null)
                        {
                            remotingEx = marshall.Exception as System.Runtime.Remoting.RemotingException;
                            if(remotingEx != null)
                            {
                                // Dispose guards against repeats with isDisposed, so several
                                // failing requests in one tick are harmless.
                                Dispose();
                            }
                        }

                        if(control.AsyncResult.IsCompleted)
                        {
                            requests.Remove(control);
                        }
                    }
                    catch(Exception)
                    {
                        // When checking a request throws, the entry is removed anyway, after the
                        // same RemotingException test, so it is not checked again.
                        if(control != null && marshall != null)
                        {
                            remotingEx = marshall.Exception as System.Runtime.Remoting.RemotingException;
                            if(remotingEx != null)
                            {
                                Dispose();
                            }
                            requests.Remove(control);
                        }
                    }
                }
            }

            //Actualize group state.
            if(timerCounter > 5 || timerCounter < 0)
            {
                // Example of the cadence: the counter goes -1 and refreshes, then rises 1 to 6;
                // the tick that sees 6 refreshes and resets, so a refresh happens every six ticks,
                // about every six seconds.
                SetGroupState(false);
                timerCounter = 0;
            }
            timerCounter++;
        }
    }
}
