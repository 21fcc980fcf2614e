/*
 * Runs the supervisor's remote tasks against units, for automatic patrols and for client requests.
 * GetTask connects to the unit and records the requested task flags on the shared SpvConnection,
 * as daemon tasks when a patrol is given and as client tasks otherwise. Once the connection
 * reports Connected, ConnectionFinished starts a chain in which ExecutePendingTask begins one
 * asynchronous operation. Each callback then either starts the next pending task or cleans up and
 * reports through SendRequestMessage. The conEvents dictionary and the requestingUnits list
 * persist between these calls, so a request has to pass through CleanRequest and
 * RemoveConnectionEvent to be cleared.
 */
using System;
using System.Collections.Generic;
using CymeNix.Framework;
using System.Diagnostics;
using System.Collections;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Framework.Objects;
using System.IO;

namespace CymeNix.Supervisor.Patrol
{
    public class SpvTaskManager
    {
        /// <summary>
        /// A class to keep the connection event
        /// </summary>
        class SpvCheckConnectionEvent
        {
            /// <summary>
            /// Per-unit record that holds the unit's state when the request began, so that a
            /// SpvConnectionEvent is only built when the outcome changes that state.
            /// </summary>
            FxReference unit;
            /// <summary>
            /// Set once in the constructor and never updated, so every comparison in IsUnitOk is
            /// against the state at request time.
            /// </summary>
            bool wasOK;
            SpvConnectionEvent connectionEvent;
            Exception connectionException;
            DateTime connectionTime = DateTime.Now;
            /// <summary>
            /// MinValue means no disconnection time has been set yet; IsUnitOk relies on this
            /// through its year check.
            /// </summary>
            DateTime disconnectionTime = DateTime.MinValue;

            /// <summary>
            /// Created by AddConnectionEvent when GetTask starts a request for a unit that has no
            /// pending record.
            /// </summary>
            public SpvCheckConnectionEvent(FxReference unit)
            {
                this.unit = unit;
                FxDBObject dbUnit = unit.GetDBObject();
                // Any stored unit state other than 3 counts as OK here.
                wasOK = (dbUnit.State != 3);
            }

            /// <summary>
            /// Saves only when IsUnitOk found a change; with no change there is nothing to persist.
            /// </summary>
            public void CloseEvent()
            {
                if (connectionEvent != null)
                    connectionEvent.Save();
            }

            /// <summary>
            /// Sets if the unit is ok (connected) or not (connection fail)
            /// </summary>
            public bool IsUnitOk
            {
                // Builds an event only when the new value differs from wasOK, so a unit that stays
                // connected or stays failed produces no event and CloseEvent saves nothing.
                // Example: wasOK false and value true produces a connected event; wasOK true and
                // value true produces none.
                set
                {
                    // Equivalent to value != wasOK.
                    if ((value == true && wasOK == false) || (value == false && wasOK == true))
                    {
                        connectionEvent = new SpvConnectionEvent();
                        // The name uses the same localized key for both directions; only State and
                        // Description tell the two apart.
                        connectionEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralConnectionEventConnected");
                        if (value)
                        {
                            FxDBObject dbUnit = unit.GetDBObject();
                            // The description embeds the unit name and the event's own
                            // DateAndTime.
                            connectionEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralConnectionFromTaskDescription", new object[] { dbUnit.Name, connectionEvent.DateAndTime.ToString() });
                        }
                        else if (connectionException != null)//disconnected. Use exception
                            connectionEvent.Description = connectionException.Message;
                        
                        connectionEvent.Unit = unit;

                        // When RemoveConnectionEvent calls this setter, disconnectionTime is still
                        // MinValue (year 1), so the check fails and DisconnectTime is filled in
                        // afterwards by the DisconnectionTime setter.
                        if (disconnectionTime.Year >= 2000)
                            connectionEvent.DisconnectTime = disconnectionTime;

                        // A disconnected event gets State 1; a connected event keeps whatever
                        // State SpvConnectionEvent has by default.
                        if (value == false)//is a disconnected event
                            connectionEvent.State = 1;
                    }
                }
            }

            public Exception ConnectionException
            {
                // When an exception is given, its message replaces whatever description IsUnitOk
                // set, including the description of a connected event.
                set
                {
                    connectionException = value;
                    if (connectionEvent != null && connectionException != null)
                        connectionEvent.Description = connectionException.Message;
                }
            }

            public DateTime DisconnectionTime
            {
                // Only reaches the saved event when IsUnitOk already created one; otherwise the
                // value is just stored.
                set
                {
                    disconnectionTime = value;
                    if (connectionEvent != null)
                        connectionEvent.DisconnectTime = disconnectionTime;
                }
            }
        }


        /// <summary>
        /// A class that stores the actual task in case of being waiting for the result to continue with the sequence
        /// </summary>
        class AsyncPatrolState : FxAsyncState
        {
            /// <summary>
            /// Used only for the Monitoring task. It takes a snapshot of the unit, the patrols and
            /// both task masks, so UpdateStatusEnded can still report to each patrol when the
            /// connection can no longer be found. The other tasks pass only the unit reference as
            /// async state.
            /// </summary>
            public IAsyncResult asyncResult = null;
            public FxReference unit = null;
            public List<FxReference> patrols = null;
            public SpvTaskType daemonTasks = SpvTaskType.None;
            public SpvTaskType clientTasks = SpvTaskType.None;
        }


        /// <summary>
        /// Receives the per-patrol trace and progress entries written while tasks run.
        /// </summary>
        private SpvPatrolDaemon patrolDaemon;
        /// <summary>
        /// One pending connection-event record per unit. It is added in GetTask and removed, with
        /// the event saved, on success or failure.
        /// </summary>
        private Dictionary<FxReference, SpvCheckConnectionEvent> conEvents = new Dictionary<FxReference, SpvCheckConnectionEvent>();
        /// <summary>
        /// Units with a request in progress. A second GetTask for a listed unit is checked against
        /// the tasks already on its connection, and CleanRequest removes the entry.
        /// </summary>
        private List<FxReference> requestingUnits = new List<FxReference>();

        public SpvTaskManager(SpvPatrolDaemon patrolDaemon)
        {
            this.patrolDaemon = patrolDaemon;
        }

        /// <summary>
        /// A repeated request for the same unit keeps the first record, so wasOK stays the state
        /// from before the first request.
        /// </summary>
        private void AddConnectionEvent(FxReference unit)
        {
            if (!conEvents.ContainsKey(unit))
                conEvents.Add(unit, new SpvCheckConnectionEvent(unit));
        }

        /// <summary>
        /// Does nothing for a unit without a record, so calling it twice on the same request is
        /// harmless.
        /// </summary>
        private void RemoveConnectionEvent(FxReference unit, bool unitIsOK, Exception exception)
        {
            if (conEvents.ContainsKey(unit))
            {
                // The order matters: IsUnitOk must create the event before the exception message
                // and disconnection time can be copied into it, and CloseEvent must save it before
                // the record is dropped.
                conEvents[unit].IsUnitOk = unitIsOK;
                conEvents[unit].ConnectionException = exception;
                conEvents[unit].DisconnectionTime = DateTime.Now;
                conEvents[unit].CloseEvent();
                conEvents.Remove(unit);
            }
        }

        /// <summary>
        /// Returns false for a null reference or when the full object is not a SpvSingleUnit. The
        /// callbacks use the result to choose the second argument of their error messages.
        /// </summary>
        private bool IsUnitReferenceThresHoldVersion3(FxReference unit)
        {
            SpvSingleUnit dbUnit = null;
            bool v3 = false;
            if (unit != null)
            {
                dbUnit = unit.GetFullObject() as SpvSingleUnit;
            }
            if (dbUnit != null)
                v3 = dbUnit.IsThresHoldVersion(3);
            return v3;
        }

        /// <summary>
        /// Ends a request for one unit. It removes the unit from requestingUnits. On failure it
        /// writes a connection error to every patrol on the connection and stores ConnectionFail on
        /// the unit. It disposes the connection unless the server reports the unit as still
        /// connected. Each step has its own try so that a failing step does not stop the later
        /// ones. The patrol parameter is not read.
        /// </summary>
        private void CleanRequest(FxReference unit, SpvConnection connection, bool connectionFail, FxReference patrol)
        {
            try
            {
                if (FxFramework.Traces.TracePatrols)
                {
                    FxDBObject dbUnit = unit.GetDBObject();
                    Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "CleanRequest: " + (dbUnit != null ? dbUnit.Name : "") + ". Connection fail: " + connectionFail);
                }

                // Without this removal, the next GetTask for the unit would take the
                // duplicate-task check path.
                if (requestingUnits.Contains(unit))
                    requestingUnits.Remove(unit);

                try
                {
                    if (connectionFail)
                    {
                        // With several patrols on one connection, this writes the error once to
                        // each of them. Callers that loop over patrols and call this method with
                        // connectionFail true therefore write each patrol's error once per loop
                        // pass.
                        if (connection != null && connection.Patrols != null)//prepared for connection to a list of units: only for patrols
                        {
                            foreach (FxReference pat in connection.Patrols)
                            {
                                string message = "";
                                if (connection.ConnectionException != null)
                                {
                                    // The message is built as ": outer message" plus ", inner
                                    // message" when there is an inner exception.
                                    message = ": " + connection.ConnectionException.Message;
                                    if (connection.ConnectionException.InnerException != null)
                                        message += ", " + connection.ConnectionException.InnerException.Message;
                                }
                                FxDBObject dbUnit = unit.GetDBObject();
                                FxDBObject dbPatrol = pat.GetDBObject();
                                patrolDaemon.WritePatrolTrace(pat, "!strMessagePatrolErrorConnecting", new object[] { dbPatrol != null ? dbPatrol.Name : "", dbUnit != null ? dbUnit.Name : "", message }, TraceLevel.Error, SpvTaskType.All, unit);
                            }
                        }

                        // Edits a clone and saves it, so the stored unit shows ConnectionFail. A
                        // pending DownloadNow request is also cancelled, so a failed unit is not
                        // left waiting to download.
                        SpvSingleUnit editUnit = (SpvSingleUnit)unit.GetEditClone();//put it in the database with ConnectionFail attribute
                        editUnit.SetState(SpvUnitStates.ConnectionFail, false);
                        if (editUnit.DownloadVideo == SpvDownloadVideoState.DownloadNow)
                            editUnit.DownloadVideo = SpvDownloadVideoState.NoDownload;
                        editUnit.Save();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ERROR Changing unit state in CleanRequest: " + ex.Message);
                }

                if (connection != null)
                {
                    // Leaves the connection open when the server still counts the unit as
                    // connected, which the trace below ascribes to another user being connected to
                    // it.
                    if (!FxFramework.Server.IsUnitConnected(unit))
                        try
                        {
                            connection.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("ERROR disposing connection in CleanRequest: " + ex.Message);
                        }
                    else
                        Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "No disconnect from unit, other user is connected to it");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR in CleanRequest: " + ex.Message);
            }
        }

        private bool HaveToExecutePendingTask(SpvConnection connection)
        {
            return (connection != null && (connection.DaemonTasksToDo != connection.DaemonTasksDone || connection.ClientTasksToDo != connection.ClientTasksDone));
        }

        /// <summary>
        /// Picks the first task flag that is requested but not yet done, checking daemon flags
        /// before client flags for each value. It marks that flag done before returning it, so a
        /// task that later fails is not retried on the same connection. Example: DaemonTasksToDo =
        /// Monitoring|Log and DaemonTasksDone = Monitoring returns Log and leaves Done =
        /// Monitoring|Log. It returns None when nothing is left.
        /// </summary>
        private SpvTaskType GetNextTask(SpvConnection connection)
        {
            // Enum.GetValues returns the enum's values in ascending numeric order, so that order
            // decides which task runs first.
            ArrayList arrayValues = new ArrayList(Enum.GetValues(typeof(SpvTaskType)));
            SpvTaskType pendingTasks = SpvTaskType.None;

            foreach (SpvTaskType taskType in arrayValues)
            {
                switch (taskType)
                {
                    // None and All are masks, not single tasks, so they are never chosen.
                    case SpvTaskType.None:
                    case SpvTaskType.All:
                        break;
                    default:
                        if ((connection.DaemonTasksToDo & taskType) == taskType && (connection.DaemonTasksDone & taskType) != taskType)
                        {
                            // The Done bit is set here, before the task actually runs.
                            connection.DaemonTasksDone |= taskType;
                            pendingTasks = taskType;
                            return pendingTasks;
                        }

                        if ((connection.ClientTasksToDo & taskType) == taskType && (connection.ClientTasksDone & taskType) != taskType)
                        {
                            connection.ClientTasksDone |= taskType;
                            pendingTasks = taskType;
                            return pendingTasks;
                        }
                        break;
                }
            }

            return pendingTasks;
        }

        /// <summary>
        /// Starts exactly one pending task and returns. Its callback later calls this method again
        /// while HaveToExecutePendingTask is true, so tasks on a connection run one after another.
        /// When GetNextTask returns None, no case matches and nothing more is started.
        /// </summary>
        private void ExecutePendingTask(SpvConnection connection)
        {
            // Can be null when the full object is not a SpvSingleUnit; the permission checks below
            // are skipped in that case.
            SpvSingleUnit dbUnit = connection.Unit.GetFullObject() as SpvSingleUnit;
            // Built for every task, but only Monitoring passes it to its Begin call.
            AsyncPatrolState asyncState = new AsyncPatrolState();
            asyncState.unit = connection.Unit;
            asyncState.patrols = connection.Patrols;
            asyncState.clientTasks = connection.ClientTasksToDo;
            asyncState.daemonTasks = connection.DaemonTasksToDo;

            // The flag is already marked done when it comes back, so the catch below does not
            // cause a retry.
            SpvTaskType taskToDo = GetNextTask(connection);
            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Execute next task:  " + taskToDo);
            try
            {
                switch (taskToDo)
                {
                    // Writes a verbose start entry to each patrol, then begins the status and
                    // version update. Its callback goes through the framework thread.
                    case SpvTaskType.Monitoring:
                        if (asyncState.patrols != null && asyncState.patrols.Count > 0)
                        {
                            foreach (FxReference pat in asyncState.patrols)
                                patrolDaemon.AddDataToPatrol(pat, TraceLevel.Verbose, FxFramework.Framework.Translator.GetLocalizedString("!strStartGetStatusInfoTask"), SpvTaskType.Monitoring, connection.Unit);
                        }
                        asyncState.asyncResult = connection.BeginUpdateStatusAndVersion(new AsyncCallback(UpdateStatusEnded), asyncState);
                        break;
                    // Runs only when the unit's connection level allows local_recording. When it
                    // is not allowed, the error is logged, and then the request is either closed
                    // and reported, or the next pending task starts right away by recursion.
                    case SpvTaskType.VideoDownloading:
                        {
                            bool localRecord = true;
                            if(dbUnit != null)
                            {
                                localRecord = connection.IsAllowedRemoteTask(dbUnit.GetConnectionLevel(), SpvAllowedTask.local_recording);
                                if (!localRecord)
                                {
                                    if (asyncState.patrols != null)
                                    {
                                        foreach (FxReference pat in asyncState.patrols)
                                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionLocalRecordingRemotePermission", new object[1] { dbUnit.Name }, TraceLevel.Error, SpvTaskType.VideoDownloading, connection.Unit);
                                    }

                                    if (!HaveToExecutePendingTask(connection))
                                    {
                                        // dbUnit is passed as the unit reference here, the same
                                        // way GetTask passes sigleUnit to AddConnectionEvent.
                                        CleanRequest(dbUnit, connection, false, null);

                                        SendRequestMessage(connection, new FxException("!strExceptionLocalRecordingRemotePermission", new object[1] { dbUnit.Name }));
                                    }
                                    else
                                        ExecutePendingTask(connection);
                                }
                            }
                            if (localRecord)
                            {
                                if (asyncState.patrols != null && asyncState.patrols.Count > 0)
                                {
                                    foreach (FxReference pat in asyncState.patrols)
                                        patrolDaemon.AddDataToPatrol(pat, TraceLevel.Verbose, FxFramework.Framework.Translator.GetLocalizedString("!strStartGetVideoFilesInfoTask"), SpvTaskType.VideoDownloading, connection.Unit);
                                }
                                // The download window comes from the unit's InitDownload and
                                // EndDownload. The async state is the bare unit reference, and the
                                // callback uses it to find the connection again.
                                asyncState.asyncResult = connection.BeginGetVSSequencesList(dbUnit.InitDownload, dbUnit.EndDownload, new AsyncCallback(GetVSSequencesListEnded), connection.Unit);
                            }
                            break;
                        }
                    // Uses the same local_recording permission check as video downloading before
                    // it requests camera information.
                    case SpvTaskType.Diagnostic:
                        {
                            bool localRecord = true;
                            if (dbUnit != null)
                            {

                                localRecord = connection.IsAllowedRemoteTask(dbUnit.GetConnectionLevel(), SpvAllowedTask.local_recording);
                                if (!localRecord)
                                {
                                    if (asyncState.patrols != null)
                                    {
                                        foreach (FxReference pat in asyncState.patrols)
                                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionLocalRecordingRemotePermission", new object[1] { dbUnit.Name }, TraceLevel.Error, SpvTaskType.Diagnostic, connection.Unit);
                                    }

                                    if (!HaveToExecutePendingTask(connection))
                                    {
                                        CleanRequest(dbUnit, connection, false, null);
                                        SendRequestMessage(connection, new FxException("!strExceptionLocalRecordingRemotePermission", new object[1] { dbUnit.Name }));
                                    }
                                    else
                                        ExecutePendingTask(connection);
                                }
                            }
                            if (localRecord)
                            {
                                if (asyncState.patrols != null && asyncState.patrols.Count > 0)
                                {
                                    foreach (FxReference pat in asyncState.patrols)
                                        patrolDaemon.AddDataToPatrol(pat, TraceLevel.Verbose, FxFramework.Framework.Translator.GetLocalizedString("!strStartGetCamerasInfoTask"), SpvTaskType.Diagnostic, connection.Unit);
                                }
                                asyncState.asyncResult = connection.BeginGetCamerasInfo(true, new AsyncCallback(GetCamerasInfoEnded), connection.Unit);
                            }
                        }
                        break;
                    // Has no permission check; it begins the configuration download directly.
                    case SpvTaskType.ConfigurationReport:
                        if (asyncState.patrols != null && asyncState.patrols.Count > 0)
                        {
                            foreach (FxReference pat in asyncState.patrols)
                                patrolDaemon.AddDataToPatrol(pat, TraceLevel.Verbose, FxFramework.Framework.Translator.GetLocalizedString("!strStartGetConfigurationInfoTask"), SpvTaskType.ConfigurationReport, connection.Unit);
                        }
                        asyncState.asyncResult = connection.BeginGetVSConfiguration(new AsyncCallback(GetVSConfigurationEnded), connection.Unit);
                        break;
                    // Requests only traces newer than the last one already stored. It takes the
                    // date from the first 19 characters of the last line of the unit's remote
                    // trace file, in the form yyyy/MM/dd HH:mm:ss. Example: a last line of
                    // "2000/01/02 03:04:05 text" gives that timestamp. With no file or an empty
                    // last line, lastTraceDate stays MinValue.
                    case SpvTaskType.Log:
                        {
                            //Find the last trace date of unit to start the get of traces
                            DateTime lastTraceDate = DateTime.MinValue;
                            if (dbUnit.RemoteTraces != null)
                            {
                                string line = "";
                                if (!string.IsNullOrEmpty(dbUnit.RemoteTraces.FileName) && File.Exists(dbUnit.RemoteTraces.FileName))
                                {
                                    using (StreamReader sr = new StreamReader(dbUnit.RemoteTraces.FileName))
                                    {
                                        // The whole file is read just to keep its final line.
                                        while (!sr.EndOfStream)
                                            line = sr.ReadLine();
                                    }
                                }
                                if (!string.IsNullOrEmpty(line))
                                {
                                    string format = "yyyy/MM/dd HH:mm:ss";
                                    // A last line shorter than the format throws here, and the
                                    // catch below handles it as a failed Log task.
                                    lastTraceDate = FxStringOperation.ConvertStringdateFormatToDatetime(line.Substring(0, format.Length), format, true);
                                }
                            }

                            if (asyncState.patrols != null && asyncState.patrols.Count > 0)
                            {
                                foreach (FxReference pat in asyncState.patrols)
                                    patrolDaemon.AddDataToPatrol(pat, TraceLevel.Verbose, FxFramework.Framework.Translator.GetLocalizedString("!strStartGetLogInfoTask"), SpvTaskType.Log, connection.Unit);
                            }
                            asyncState.asyncResult = connection.BeginGetVSTracesLog(lastTraceDate, new AsyncCallback(GetVSTracesLogEnded), connection.Unit);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                //patrol not connected. Clean request and send error message
                FxDBObject dbObject = null;
                // Handles any exception thrown while starting a task, which includes synchronous
                // failures of the Begin calls. The request is closed as a connection failure, so
                // the unit is stored as ConnectionFail, and then an error message specific to the
                // task is sent.
                if (connection.Unit != null)
                    dbObject = connection.Unit.GetDBObject();
                string name = (dbObject != null ? dbObject.Name : "");
                // Calls CleanRequest once per patrol, and each call writes errors to every patrol
                // on the connection.
                if (connection != null && connection.Patrols != null)
                {
                    foreach (FxReference pat in connection.Patrols)
                    {
                        CleanRequest(connection.Unit, connection, true, pat);
                    }
                }
                else
                    CleanRequest(connection.Unit, connection, true, null);

                // The message key follows the task that failed. A None task sends nothing.
                switch (taskToDo)
                {
                    case SpvTaskType.Monitoring:
                        SendRequestMessage(connection, new FxException("!strExceptionGettingWebPage", ex));
                        break;
                    case SpvTaskType.VideoDownloading:
                        SendRequestMessage(connection, new FxException("!strExceptionErrorGettingVideo", ex, new object[2] { (dbObject != null ? dbObject.Name : "Unknow unit"), "" }));
                        break;
                    case SpvTaskType.Diagnostic:
                        SendRequestMessage(connection, new FxException("!strExceptionCamerasInfo", ex));
                        break;
                    case SpvTaskType.ConfigurationReport:
                        SendRequestMessage(connection, new FxException("!strExceptionGettingConfiguration", ex, new object[2] { name, ex.Message }));
                        break;
                    case SpvTaskType.Log:
                        SendRequestMessage(connection, new FxException("!strExceptionGettingTraces", ex, new object[2] { name, ex.Message }));
                        break;
                }
            }
        }
 
        /// <summary>
        /// Runs when a patrol connection becomes usable, either through the state-change event or
        /// directly from GetTask for an already connected connection.
        /// </summary>
        private void ConnectionFinished(SpvConnection connection)
        {
            FxDBObject unit = connection.Unit.GetDBObject();
            if (connection.DaemonTasksToDo != SpvTaskType.None)
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "ConnectionFinished: " + unit.Name + " -> Patrol tasks: " + connection.DaemonTasksToDo);
            if (connection.ClientTasksToDo != SpvTaskType.None)
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "ConnectionFinished: " + unit.Name + " -> Client task: " + connection.ClientTasksToDo);
            // With no patrols or a single patrol, both Done masks are reset, so every requested
            // task runs again on a reused connection. With several patrols sharing the connection,
            // tasks already handed out stay done.
            if (connection.Patrols == null || connection.Patrols.Count <= 1)//were unitary
            {
                connection.DaemonTasksDone = SpvTaskType.None;
                connection.ClientTasksDone = SpvTaskType.None;
            }
            // Records the connection as OK. A unit that was in state 3 when the request began
            // therefore gets a connected event saved.
            RemoveConnectionEvent(connection.Unit, true, connection.ConnectionException);

            // Starts the task chain.
            ExecutePendingTask(connection);
        }

        /// <summary>
        /// Event for connection state changed
        /// </summary>
        public void ConnectionStateIsChanged(FxReference unit, SpvConnection connection)
        {
            try
            {
                FxDBObject dbUnit = null;
                if (unit != null)
                    dbUnit = unit.GetDBObject();
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "ConnectionStateIsChanged: " + (dbUnit != null ? dbUnit.Name : "NULL unit") + ". State: " + (connection != null ? connection.State.ToString() : "NULL CONNECTION"));
                // Only connections marked IsPatrol by GetTask are handled; any other connection
                // passes through untouched.
                if (connection == null || !connection.IsPatrol)//do not do anything in this case: is a connection tha is not from the daemon
                    return;
                // Connected starts the task chain. Disconnected matters only while tasks remain,
                // because a finished chain has already been cleaned up by its last callback.
                if (connection.State == SpvConnectionStates.Connected)
                {
                    ConnectionFinished(connection);
                }
                else if (connection.State == SpvConnectionStates.Disconnected)
                {
                    // A disconnect with tasks still pending closes the request as failed.
                    if (connection.ClientTasksToDo != connection.ClientTasksDone || connection.DaemonTasksToDo != connection.DaemonTasksDone)
                    {
                        //unit database state to connectionFail
                        if (connection.ConnectionException != null)
                        { 
                            // The unit is stored as ConnectionFail only when the connection
                            // carries an exception. Either way, cleanup and the generic connection
                            // error follow.
                            SpvSingleUnit dbUnitDm = (SpvSingleUnit)unit.GetEditClone();
                            dbUnitDm.SetState(SpvUnitStates.ConnectionFail, false);
                            if (dbUnitDm.DownloadVideo == SpvDownloadVideoState.DownloadNow)
                                dbUnitDm.DownloadVideo = SpvDownloadVideoState.NoDownload;
                            dbUnitDm.Save();
                        }

                        CleanConnectionAndSendRequest(connection, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in this handler is reported as a connection failure for this
                // connection.
                CleanConnectionAndSendRequest(connection, ex);
            }
        }

        /// <summary>
        /// Entry point for a patrol task (patrol not null) or a client task (patrol null). It
        /// connects to the unit and stores the task mask on the connection. The tasks then run once
        /// the connection is connected, either right away or later through
        /// ConnectionStateIsChanged. The two sample dates are stored only for Diagnostic, and
        /// userName only for client tasks.
        /// </summary>
        public void GetTask(SpvTaskType taskType, FxReference unit, FxReference patrol, DateTime firstSampleRecImage, DateTime secondSampleRecImage, string ipAddr, string userName)
        {
            FxDBObject dbUnit = unit.GetDBObject();
            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "GetTask, unit: " + dbUnit.Name + " -> " + taskType);
            SpvConnection connection = null;
            SpvSingleUnit sigleUnit = unit.GetFullObject() as SpvSingleUnit;
            string ip = String.Empty;

            // An explicit address overrides the unit's primary address.
            if (String.IsNullOrEmpty(ipAddr))
                ip = (sigleUnit.PrimaryAddress.GetObject() as SpvConnectionAddress).UnitAddress;
            else
                ip = ipAddr;

            // A second request for the same unit is refused only when the unit's current
            // connection already has every bit of taskType in its daemon or client mask. Otherwise
            // the request continues on the same connection.
            if (!requestingUnits.Contains(unit))
                requestingUnits.Add(unit);
            else
            {
                SpvConnection current = ((SpvServer)FxFramework.Framework).GetUnitConnection(unit);
                if (current != null)
                {//when the same task is being done by the same unit we send an error message
                    if ((current.DaemonTasksToDo & taskType) == taskType || (current.ClientTasksToDo & taskType) == taskType)
                    {
                        // With a null connection, SendRequestMessage sends only when patrol is not
                        // null, so a refused client request sends no message.
                        SendRequestMessage(null, new FxException("!strExceptionAlreadyDoingTask"), unit, patrol, taskType, taskType, null);
                        return;
                    }
                }
            }

            try
            {
                // The connection event is recorded before connecting, so the unit's previous state
                // is captured whatever the outcome.
                AddConnectionEvent(sigleUnit);
                // Connect can return a connection that is already shared. The patrol list and the
                // task masks set below then apply to that shared connection.
                connection = ((SpvServer)FxFramework.Framework).Connect(sigleUnit, ip, 30 * 1000, false, false, false);
                if (connection != null)
                {
                    // Several patrols can be attached to one connection. Each one later receives
                    // its own traces and result messages.
                    if (patrol != null)
                    {
                        if (connection.Patrols == null)
                            connection.Patrols = new List<FxReference>();
                        if (!connection.Patrols.Contains(patrol))
                            connection.Patrols.Add(patrol);
                    }

                    // Without this flag ConnectionStateIsChanged ignores the connection, and the
                    // tasks would never start for a connection that is still connecting.
                    connection.IsPatrol = true;
                    if (patrol == null)//connection is for a client (there is no patrol)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Put client tasks in connection: " + taskType);
                        // The task mask is assigned, not combined. A new request replaces the mask
                        // of the same kind that is already on the connection.
                        connection.ClientTasksToDo = taskType;
                        connection.TaskUser = userName;
                    }
                    else  //is an automatic patrol connection
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Put daemon tasks in connection: " + taskType);
                        connection.DaemonTasksToDo = taskType;
                    }

                    // The sample dates are stored only when the Diagnostic bit is set.
                    if ((taskType & SpvTaskType.Diagnostic) == SpvTaskType.Diagnostic)
                    {
                        connection.RecordingImgDate1 = firstSampleRecImage;
                        connection.RecordingImgDate2 = secondSampleRecImage;
                    }

                }

                //If connection.DisposeRequested this connection has an exception and the connection event is launched with a delay
                if (connection.DisposeRequested || connection.IsDisposed)
                {
                    // A connection that is disposed or about to be disposed is closed as failed
                    // right away. When Connect returned null, the DisposeRequested check throws,
                    // and the catch handles it through its null-connection branch.
                    Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "GetTask, dispose connection: " + dbUnit.Name);
                    CleanConnectionAndSendRequest(connection, null);
                }

                //When an image has to be taken the connection is always connected. If this task has to be done this is other connection
                else if (connection.State == SpvConnectionStates.Connected)
                {
                    // An already connected connection will not raise a new state change, so the
                    // chain is started here. A connection that is still connecting is left to
                    // ConnectionStateIsChanged.
                    if (connection != null)
                        ConnectionFinished(connection);
                    else
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "GetTask, error in connection: " + dbUnit.Name);
                        CleanConnectionAndSendRequest(connection, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // When no connection was obtained, the record, the request and the unit state are
                // closed here. The error message is built from the parameters because there is no
                // connection to read them from.
                if (connection == null)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "GetTask, error in connection: " + dbUnit.Name + ": " + ex.Message);
                    // Saves a disconnected event if the unit was OK before this request.
                    RemoveConnectionEvent(sigleUnit, false, ex);
                    CleanRequest(unit, null, true, patrol);
                    SendRequestMessage(null, new FxException("!strExceptionConnectingToUnit"), unit, patrol, taskType, taskType, null);
                }
                else
                    CleanConnectionAndSendRequest(connection, ex);
            }
        }

        /// <summary>
        /// Overload that passes extraData, which GetVSConfigurationEnded uses to send the unit's
        /// configuration along with a success message.
        /// </summary>
        private void SendRequestMessage(SpvConnection connection, FxException ex, object extraData)
        {
            SendRequestMessage(connection, ex, null, null, SpvTaskType.None, SpvTaskType.None, extraData);
        }

        /// <summary>
        /// Short form used when the connection supplies the unit, the patrols and the task masks.
        /// </summary>
        private void SendRequestMessage(SpvConnection connection, FxException ex)
        {
            SendRequestMessage(connection, ex, null, null, SpvTaskType.None, SpvTaskType.None, null);
        }

        /// <summary>
        /// Sends one result message per task mask. Daemon masks go to the framework session; client
        /// masks go with a null session. The unit and masks come from the connection when one is
        /// given, and the daemonTasks and clientTasks parameters are then ignored. With no
        /// connection, a message is sent only when both patrol and unit are set; otherwise nothing
        /// is sent.
        /// </summary>
        private void SendRequestMessage(SpvConnection connection, FxException ex, FxReference unit, FxReference patrol, SpvTaskType daemonTasks, SpvTaskType clientTasks, object extraData)
        {
            FxReference connUnit = connection != null ? connection.Unit : unit;
            SpvTaskType connDaemonTasks = connection != null ? connection.DaemonTasksToDo : daemonTasks;
            SpvTaskType connClientTasks = connection != null ? connection.ClientTasksToDo : clientTasks;

            // A null ex takes the connection's exception only when it is an FxException; any other
            // exception type gives null through the as-cast.
            if (ex == null && connection != null && connection.ConnectionException != null)
                ex = connection.ConnectionException as FxException;

            // A connection without patrols sends one message per non-empty mask, with no patrol.
            if (connection != null && connection.Patrols == null) //not patrol, is unitary connection
            {
                if (connDaemonTasks != SpvTaskType.None)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "SendRequestMessage to server:  " + connDaemonTasks);
                    FxFramework.Server.SendRequestMessageToFramework(FxFramework.Server.FrameworkSession, ex, (int)connDaemonTasks, connUnit, null, extraData);
                }
                if (connClientTasks != SpvTaskType.None)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "SendRequestMessage to client:  " + connClientTasks);
                    FxFramework.Server.SendRequestMessageToFramework(null, ex, (int)connClientTasks, connUnit, null, extraData);
                }
            }
            //patrol unit
            else if (connection != null && connection.Patrols != null)
            {
                // Daemon messages carry each patrol. The client message carries no patrol and is
                // sent once per patrol, so with two patrols and a client mask the client receives
                // it twice.
                foreach (FxReference pat in connection.Patrols)
                {
                    if (connDaemonTasks != SpvTaskType.None)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "SendRequestMessage to server:  " + connDaemonTasks);
                        FxFramework.Server.SendRequestMessageToFramework(FxFramework.Server.FrameworkSession, ex, (int)connDaemonTasks, connUnit, pat, extraData);
                    }
                    if (connClientTasks != SpvTaskType.None)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "SendRequestMessage to client:  " + connClientTasks);
                        FxFramework.Server.SendRequestMessageToFramework(null, ex, (int)connClientTasks, connUnit, null, extraData);
                    }
                }
            }
            else if (patrol != null && connUnit != null)
            {
                // Used when no connection exists. Both messages carry the given patrol.
                if (connDaemonTasks != SpvTaskType.None)
                {
                    FxFramework.Server.SendRequestMessageToFramework(FxFramework.Server.FrameworkSession, ex, (int)connDaemonTasks, connUnit, patrol, extraData);
                }
                if (connClientTasks != SpvTaskType.None)
                {
                    FxFramework.Server.SendRequestMessageToFramework(null, ex, (int)connClientTasks, connUnit, patrol, extraData);
                }
            }
        }

        /// <summary>
        /// Closes a request as failed: it saves a disconnected event, cleans up per patrol, and
        /// sends the generic connecting error.
        /// </summary>
        private void CleanConnectionAndSendRequest(SpvConnection connection, Exception ex)
        {
            // The explicit exception wins over the connection's own exception for the event
            // description.
            if (connection != null)
                RemoveConnectionEvent(connection.Unit, false, ex != null ? ex : connection.ConnectionException);
            // CleanRequest runs only for connections that carry patrols. It runs once per patrol,
            // each time with connectionFail true.
            if (connection != null && connection.Patrols != null)
            {
                foreach (FxReference pat in connection.Patrols)
                {
                    CleanRequest(connection.Unit, connection, true, pat);
                }
            }
            // The same error key is sent whatever the original cause; the cause goes only into the
            // saved event.
            SendRequestMessage(connection, new FxException("!strExceptionConnectingToUnit"));
        }

        /// <summary>
        /// Asynchronous callback from GetVSTracesLog
        /// </summary>
        private void GetVSTracesLogEnded(IAsyncResult result)
        {
            // The callback pattern shared by the Log, Diagnostic and ConfigurationReport tasks. It
            // finds the connection again from the unit passed as async state and ends the
            // operation. On failure it writes errors to each patrol. Then it either starts the
            // next pending task or closes the request and reports the result.
            Exception exception = null;
            FxReference uni = result.AsyncState as FxReference;
            SpvConnection connection = null;
            bool connectionResult = false;
            FxDBObject dbUnit = uni.GetDBObject();
            string unitName = dbUnit != null ? dbUnit.Name : "";

            try
            {
                // The connection is found again by unit instead of being carried in the async
                // state. If the server no longer has one, connectionResult stays false and
                // exception stays null.
                connection = ((SpvServer)FxFramework.Framework).GetUnitConnection(uni);
                if (connection != null)
                {
                    connection.EndGetVSTracesLog(result);
                    connectionResult = true;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                if (connection != null && connection.Patrols != null)
                {
                    // A version 3 unit gets an empty second argument. Any other unit gets the
                    // localized text of the not-supported-in-version-3 message.
                    bool v3 = IsUnitReferenceThresHoldVersion3(uni);
                    

                    foreach (FxReference pat in connection.Patrols)
                    {
                        if (v3)
                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionGettingTraces", new object[2] { unitName, "" }, TraceLevel.Error, SpvTaskType.Log, connection.Unit);
                        else
                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionGettingTraces", new object[2] { unitName, FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorNotSupportedInVersion3") }, TraceLevel.Error, SpvTaskType.Log, connection.Unit);
                    }
                }
            }

            // A failed Log task does not stop the chain when other tasks remain. The failure is
            // reported then only through the patrol traces written above.
            if (!HaveToExecutePendingTask(connection))
            {
                // Closes the request with connectionFail false, so a failed trace download does
                // not mark the unit as ConnectionFail.
                CleanRequest(uni, connection, false, null);
                // On success a null exception is passed, so SendRequestMessage falls back to the
                // connection's FxException if it has one.
                if (connectionResult)
                    SendRequestMessage(connection, null);
                else
                {
                    bool v3 = IsUnitReferenceThresHoldVersion3(uni);

                    SendRequestMessage(connection, new FxException("!strExceptionGettingTraces", exception, v3 ? new object[2] { unitName, "" } : new object[2] { unitName, FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorNotSupportedInVersion3") }));
                }
            }
            else
                ExecutePendingTask(connection);
        }


        /// <summary>
        /// Ends the Monitoring task. Unlike the other callbacks, its async state is an
        /// AsyncPatrolState, and a failure here stores the unit as ConnectionFail.
        /// </summary>
        private void UpdateStatusEnded(IAsyncResult result)
        {
            // When called on another thread, it re-posts itself to the framework thread and
            // returns; the real work happens on the second call.
            if (!FxFramework.Framework.IsFxThread)//it is not called by GUI thread: it is called by a server event: we must invoke this event to GUI thread
            {
                // The result is passed on as the argument of the re-posted call, so the same
                // IAsyncResult reaches the second call.
                FxFramework.Framework.BeginInvoke(new AsyncCallback(UpdateStatusEnded), new object[] { result });
                return;
            }

            Exception exception = null;
            AsyncPatrolState asyncState = result.AsyncState as AsyncPatrolState;
            FxReference uni = asyncState.unit;
            SpvConnection connection = null;
            bool connectionResult = false;

            try
            {
                connection = ((SpvServer)FxFramework.Framework).GetUnitConnection(uni);
                if (connection != null)
                {
                    connection.EndUpdateStatus(result);
                    connectionResult = true;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                if (connection != null && connection.Patrols != null)
                {
                    FxDBObject dbUnit = uni.GetDBObject();
                    string name = dbUnit != null ? dbUnit.Name : "";
                    foreach (FxReference pat in connection.Patrols)
                    {
                        patrolDaemon.WritePatrolTrace(pat, "!strExceptionUpdatingInformation", new object[1] { name }, TraceLevel.Error, SpvTaskType.Monitoring, connection.Unit);
                    }
                }
            }

            // A failure is reported only when this was the last pending task; otherwise the next
            // task starts.
            if (!HaveToExecutePendingTask(connection))
            {
                FxDBObject dbUnit = uni.GetDBObject();
                string name = dbUnit != null ? dbUnit.Name : "";

                // The failure flag is !connectionResult, so a failed status update marks the unit
                // ConnectionFail and writes connection errors to the patrols.
                CleanRequest(uni, connection, !connectionResult, null);
                if (connectionResult)
                {
                    SendRequestMessage(connection, null);
                }
                else if(connection == null)
                {
                    // With the connection gone, the snapshot in AsyncPatrolState provides the
                    // unit, the patrols and both task masks, so each patrol that had requested
                    // this task still gets the error. With no patrols in the snapshot, no message
                    // is sent.
                    if (asyncState.patrols != null)
                    {
                        foreach (FxReference pat in asyncState.patrols)
                        {
                            SendRequestMessage(connection, new FxException("!strExceptionUpdatingInformation", exception, new object[1] { name }), uni, pat, asyncState.daemonTasks, asyncState.clientTasks, null);
                        }
                    }
                }
                else
                {
                    SendRequestMessage(connection, new FxException("!strExceptionUpdatingInformation", exception, new object[1] { name }));
                }

            }
            else
                ExecutePendingTask(connection);
        }

        /// <summary>
        /// Asynchronous callback from GetVSSequencesList
        /// </summary>
        private void GetVSSequencesListEnded(IAsyncResult result)
        {
            // Ends the VideoDownloading task. On success the recorded file list goes to the
            // server's remote video download queue. On failure any pending DownloadNow request on
            // the unit is cancelled.
            Exception exception = null;
            FxReference uni = result.AsyncState as FxReference;
            SpvConnection connection = null;
            List<SpvRecordedFilesInfo> recordedFilesInfo = null;
            bool connectionResult = false;
            
            try
            {
                connection = ((SpvServer)FxFramework.Framework).GetUnitConnection(uni);
                if (connection != null)
                {
                    // The download is attributed to the first patrol on the connection, or to
                    // none, and to the connection's TaskUser.
                    recordedFilesInfo = connection.EndGetVSSequencesList(result);
                    connectionResult = true;
                    ((SpvServer)FxFramework.Framework).RemoteVideoDownload.AddDownload(uni, recordedFilesInfo, connection.Patrols != null && connection.Patrols.Count > 0 ? connection.Patrols[0] : null, connection.TaskUser);
                    connection.DaemonTasksToDo ^= SpvTaskType.VideoDownloading;
                    connection.DaemonTasksDone ^= SpvTaskType.VideoDownloading;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                if (connection != null && connection.Patrols != null)
                {
                    FxDBObject dbUnit = uni.GetDBObject();
                    string name = dbUnit != null ? dbUnit.Name : "";

                    bool v3 = IsUnitReferenceThresHoldVersion3(uni);

                    foreach (FxReference pat in connection.Patrols)
                    {
                        if (v3)
                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionErrorGettingVideo", new object[] { name, "" }, TraceLevel.Error, SpvTaskType.VideoDownloading, connection.Unit);
                        else
                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionErrorGettingVideo", new object[] { name, FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorNotSupportedInVersion3") }, TraceLevel.Error, SpvTaskType.VideoDownloading, connection.Unit);
                    }
                }
            }

            if (!HaveToExecutePendingTask(connection))
            {
                CleanRequest(uni, connection, false, null);

                // A success message is sent straight to the framework session, with the
                // VideoDownloading task type and no unit, patrol or exception.
                if (connectionResult)
                    FxFramework.Server.SendRequestMessageToFramework(FxFramework.Server.FrameworkSession, null, (int)SpvTaskType.VideoDownloading, null, null, null);
                else
                {
                    SpvSingleUnit dbUnit = uni.GetFullObject() as SpvSingleUnit;
                    // Only a unit still set to DownloadNow is edited and saved.
                    bool needToUpdate = dbUnit.DownloadVideo == SpvDownloadVideoState.DownloadNow;
                    if (needToUpdate)
                    {
                        SpvSingleUnit editUnit = dbUnit.GetEditClone() as SpvSingleUnit;
                        //All downloads failed will be launched in daemon loop
                        editUnit.DownloadVideo = SpvDownloadVideoState.NoDownload;
                        editUnit.Save();
                    }

                    bool v3 = IsUnitReferenceThresHoldVersion3(uni);

                    // Assumes the unit resolves to a SpvSingleUnit, because its Name is read
                    // without a null check.
                    SendRequestMessage(connection, new FxException("!strExceptionErrorGettingVideo", exception, v3 ? new object[2] { dbUnit.Name, "" } : new object[2] { dbUnit.Name, FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorNotSupportedInVersion3") }));
                }
            }
            else
            {
                // When more tasks follow, a failed listing still resets DownloadVideo to
                // NoDownload before the chain continues. The save happens whatever the current
                // value.
                if (!connectionResult)
                {
                    SpvSingleUnit dbUnit = uni.GetEditClone() as SpvSingleUnit;
                    bool needToUpdate = dbUnit.DownloadVideo == SpvDownloadVideoState.DownloadNow;
                    dbUnit.DownloadVideo = SpvDownloadVideoState.NoDownload;
                    dbUnit.Save();
                }
                ExecutePendingTask(connection);
            }
        }

        /// <summary>
        /// Asynchronous callback from GetCamerasInfo 
        /// </summary>
        private void GetCamerasInfoEnded(IAsyncResult result)
        {
            // Ends the Diagnostic task. It follows the same pattern as GetVSTracesLogEnded, with
            // the recording-images error key.
            Exception exception = null;
            FxReference uni = result.AsyncState as FxReference;
            SpvConnection connection = null;
            bool connectionResult = false;
            FxDBObject dbUnit = uni.GetDBObject();
            string unitName = dbUnit != null ? dbUnit.Name : "";

            try
            {
                connection = ((SpvServer)FxFramework.Framework).GetUnitConnection(uni);
                if (connection != null)
                {
                    connection.EndGetCamerasInfo(result);
                    connectionResult = true;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                if (connection != null && connection.Patrols != null)
                {
                    bool v3 = IsUnitReferenceThresHoldVersion3(uni);

                    foreach (FxReference pat in connection.Patrols)
                    {
                        if (v3)
                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionGettingRecordingImages", new object[] { unitName, "" }, TraceLevel.Error, SpvTaskType.Diagnostic, connection.Unit);
                        else
                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionGettingRecordingImages", new object[] { unitName, FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorNotSupportedInVersion3") }, TraceLevel.Error, SpvTaskType.Diagnostic, connection.Unit);
                    }
                }
            }

            // As with the other non-Monitoring callbacks, the request is closed with
            // connectionFail false, so a failed camera query does not store ConnectionFail on the
            // unit.
            if (!HaveToExecutePendingTask(connection))
            {
                CleanRequest(uni, connection, false, null);
                if (connectionResult)
                    SendRequestMessage(connection, null);
                else
                {
                    bool v3 = IsUnitReferenceThresHoldVersion3(uni);

                    SendRequestMessage(connection, new FxException("!strExceptionGettingRecordingImages", exception, v3 ? new object[2] { unitName, "" } : new object[2] { unitName, FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorNotSupportedInVersion3") }));
                }
            }
            else
                ExecutePendingTask(connection);
        }

        /// <summary>
        /// Asynchronous callback from GetVSConfiguration 
        /// </summary>
        private void GetVSConfigurationEnded(IAsyncResult result)
        {
            // Ends the ConfigurationReport task. It follows the same pattern, but on success it
            // sends the unit's RecentConfiguration as extra data on the result message.
            Exception exception = null;
            FxReference uni = result.AsyncState as FxReference;
            SpvConnection connection = null;
            bool connectionResult = false;
            FxDBObject dbUnit = uni.GetDBObject();
            string unitName = dbUnit != null ? dbUnit.Name : "";

            try
            {
                connection = ((SpvServer)FxFramework.Framework).GetUnitConnection(uni);
                if (connection != null)
                {
                    connection.EndGetVSConfiguration(result);
                    connectionResult = true;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                if (connection != null && connection.Patrols != null)
                {
                    bool v3 = IsUnitReferenceThresHoldVersion3(uni);

                    foreach (FxReference pat in connection.Patrols)
                    {
                        if (v3)
                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionGettingConfiguration", new object[2] { unitName, "" }, TraceLevel.Error, SpvTaskType.ConfigurationReport, connection.Unit);
                        else
                            patrolDaemon.WritePatrolTrace(pat, "!strExceptionGettingConfiguration", new object[2] { unitName, FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorNotSupportedInVersion3") }, TraceLevel.Error, SpvTaskType.ConfigurationReport, connection.Unit);
                    }
                }
            }

            // The configuration is attached only when this is the last pending task. When more
            // tasks follow, no message is sent for this one.
            if (!HaveToExecutePendingTask(connection))
            {
                CleanRequest(uni, connection, false, null);
                if (connectionResult)
                {
                    //get configuration as a extra data
                    SpvSingleUnit unit = uni.GetObject() as SpvSingleUnit;
                    // The unit is read through GetObject, and when it is not a SpvSingleUnit,
                    // success is reported without configuration data.
                    if (unit != null)
                        SendRequestMessage(connection, null, unit.RecentConfiguration);
                    else
                        SendRequestMessage(connection, null);
                }
                else
                {
                    bool v3 = IsUnitReferenceThresHoldVersion3(uni);
                    SendRequestMessage(connection, new FxException("!strExceptionGettingConfiguration", exception, v3 ? new object[2] { unitName, "" } : new object[2] { unitName, FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorNotSupportedInVersion3") }));
                }
            }
            else
                ExecutePendingTask(connection);
        }

    }
}
