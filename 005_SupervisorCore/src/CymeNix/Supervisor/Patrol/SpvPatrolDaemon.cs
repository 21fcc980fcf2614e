/*
 * Runs scheduled patrols: a one-minute Windows Forms timer finds patrols that are due, turns each
 * into one task request per unit, sends those requests one per tick, and closes each patrol when
 * all its units have answered or timed out. The work is shared through three collections.
 * pendingTasks holds requests not yet sent, unitsExecutingTasks holds the same requests per patrol
 * until a result arrives, and patrolEvents links each running patrol to its in-progress event.
 * Every trace line is saved to the trace log, and lines tied to a patrol and not at Off level are
 * gathered in patrolReportData for the HTML report written when the patrol ends. Results come in
 * through the server's SendRequestResultArrived event, which also shortens the next tick to one
 * second so queued requests go out faster.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using CymeNix.Supervisor.Database;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Events;
using CymeNix.Framework.Objects;
using System.Configuration;
using CymeNix.Supervisor.UI;


namespace CymeNix.Supervisor.Patrol
{
    /// <summary>
    /// Class that has the methods to execute the required Patrol tasks
    /// </summary>
    public class SpvPatrolDaemon : IDisposable
    {
        /// <summary>
        /// Drives the patrol cycle. Its interval is normally 60000 ms, drops to 1000 ms after a
        /// manual start or a result arrival, and is reset to 60000 on the next tick.
        /// </summary>
        private Timer oclockTimer;
        /// <summary>
        /// Created lazily by PatrolList, kept up to date from then on, and released from updating
        /// in Dispose.
        /// </summary>
        private FxCollection patrolList;
        /// <summary>
        /// Set by StopPatrol while it tears a patrol down, so a tick that fires in the meantime
        /// returns without doing anything.
        /// </summary>
        private bool stopDaemon;

        /// <summary>
        /// The three pruning limits start at these defaults, and the constructor can only raise
        /// them.
        /// </summary>
        private int maxDaysTracesAreSaved = 15;
        private int maxNumberTracesAreSaved = 15000;
        /// <summary>
        /// Once the log exceeds maxNumberTracesAreSaved rows, a pruning pass tries to bring it down
        /// to this many rows.
        /// </summary>
        private int tracesToDelete = 10000;

        /// <summary>
        /// Report lines per patrol. AddDataToPatrol fills it, and EndPatrol consumes and removes it
        /// when the report is created.
        /// </summary>
        private Dictionary<FxReference, List<SpvPatrolString>> patrolReportData = new Dictionary<FxReference, List<SpvPatrolString>>();

        /// <summary>
        /// First-in, first-out queue of requests not yet sent. ExecutePendingTask takes one from
        /// the front on each tick.
        /// </summary>
        private List<SpvGetTask> pendingTasks = new List<SpvGetTask>();
        /// <summary>
        /// Requests per patrol that are still waiting for a result, as the same objects held in
        /// pendingTasks. A patrol's entry is removed when its list becomes empty, which is exactly
        /// when EndPatrol is called for it.
        /// </summary>
        private Dictionary<FxReference, List<SpvGetTask>> unitsExecutingTasks = new Dictionary<FxReference, List<SpvGetTask>>();
        /// <summary>
        /// Maps each patrol to its in-progress SpvPatrolEvent. StartPatrol sets an entry and
        /// EndPatrol removes it, and WritePatrolTrace uses it to link trace rows to the running
        /// event.
        /// </summary>
        private Dictionary<FxReference, FxReference> patrolEvents = new Dictionary<FxReference, FxReference>();

        /// <summary>
        /// Subscribes to server task results for the daemon's lifetime, undone in Dispose, then
        /// starts the 60-second timer, so the first cycle runs one minute after construction.
        /// </summary>
        public SpvPatrolDaemon()
        {
            FxFramework.Server.SendRequestResultArrived += new FxFramework.FxRequestResultEventHandler(SpvTaskType_SendRequestResultArrived);

            if (oclockTimer == null)
            {
                oclockTimer = new Timer();
            }

            oclockTimer.Interval = 60000; //Every minute --> 1 minute, 60 seconds, 60*1000 milliseconds.
            oclockTimer.Tick += new EventHandler(oclockTimer_Tick);

            oclockTimer.Start();

            // Logged with no patrol, so the row is saved in the trace log but is not added to any
            // report.
            WritePatrolTrace(null, "!strMessagePatrolDaemonStart", null, TraceLevel.Off, SpvTaskType.None, null);

            // Options for delete obsolete traces
            maxDaysTracesAreSaved = Math.Max(maxDaysTracesAreSaved, FxStringOperation.ConvertStringToInt(System.Configuration.ConfigurationManager.AppSettings["MaxDaysTracesAreSaved"], 15));
            // Math.Max means a configured value below the default is ignored. A
            // MaxDaysTracesAreSaved of 7 keeps 15, while 30 gives 30; the same applies to the two
            // count limits.
            maxNumberTracesAreSaved = Math.Max(maxNumberTracesAreSaved, FxStringOperation.ConvertStringToInt(System.Configuration.ConfigurationManager.AppSettings["MaxNumberTracesAreSaved"], 15000));
            tracesToDelete = Math.Max(tracesToDelete, FxStringOperation.ConvertStringToInt(System.Configuration.ConfigurationManager.AppSettings["TracesToDelete"], 10000));
        }

        /// <summary>
        /// Writes the localized message to the diagnostic trace when patrol tracing is on, saves it
        /// as an SpvPatrolTraceLog row stamped with the current time, then passes it to
        /// AddDataToPatrol. Messages with a null patrol or at Off level end up only in the saved
        /// log.
        /// </summary>
        public void WritePatrolTrace(FxReference patrol, string message, object[] parameters
                , TraceLevel traceType, SpvTaskType taskType, FxReference unit)
        {
            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, FxFramework.Framework.Translator.GetLocalizedString(message, parameters));
            SpvPatrolTraceLog trace = new SpvPatrolTraceLog();
            trace.TraceDate = DateTime.Now;
            trace.TraceString = FxFramework.Framework.Translator.GetLocalizedString(message, parameters);

            trace.Patrol = patrol;   // Patrol reference
            // Links the row to the patrol's running event, or to null when there is no patrol or
            // the patrol has no open event.
            trace.OwnerPatrolEvent = patrol != null && patrolEvents.ContainsKey(patrol) ? patrolEvents[patrol] : null; //Patrol event Reference
            trace.Save();

            AddDataToPatrol(patrol, traceType, trace.TraceString, taskType, unit);
        }

        /// <summary>
        /// Prunes the trace log in two stages. First it deletes every row older than
        /// maxDaysTracesAreSaved days. Then, if more than maxNumberTracesAreSaved rows remain, it
        /// keeps shrinking the retained window of days until at most tracesToDelete rows are left
        /// or the log is empty.
        /// </summary>
        public void DeleteObsoletePatrolTraces()
        {
            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "DeleteObsoletePatrolTraces: maxDaysTracesAreSaved: " + maxDaysTracesAreSaved);

            FxFilter filter = new FxFilter(typeof(SpvPatrolTraceLog));
            filter.AddCondition("TraceDate", FxOperator.SmallerThan, DateTime.Now.AddDays(-maxDaysTracesAreSaved));

            // Client and server each delete through their own connection, using the same filter.
            if (FxFramework.IsClient)
            {
                FxFramework.Client.DeleteObjectsByFilter(filter);
            }
            else
            {
                FxFramework.Framework.FrameworkSession.DeleteObjectsByFilter(filter);
            }

            // check traces good number
            FxCollection traceList = new FxCollection(typeof(SpvPatrolTraceLog));
            // Loads every remaining trace row so they can be counted.
            traceList.GetObjects();

            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "DeleteObsoletePatrolTraces maxNumberTracesAreSaved: " + maxNumberTracesAreSaved);
            if (traceList.HaveObjects())
            {
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "DeleteObsoletePatrolTraces traces number: " + traceList.Objects.Count);
            }
            else
            {
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "DeleteObsoletePatrolTraces there is no traces");
            }

            // remove obsoletes
            if (traceList.Objects != null && traceList.Objects.Count > maxNumberTracesAreSaved)
            {
                int tracesNumber = traceList.Objects.Count;
                DateTime firstTraceDate = ((SpvPatrolTraceLog)traceList.Objects[0]).TraceDate; // Objects are ordered by TraceDate
                TimeSpan days = DateTime.Now - firstTraceDate;
                // Rows per day is a floor average that is never below 1. The day span also has a
                // floor of 1, so a log less than a day old does not cause a division by zero.
                int tracesPerDay = Math.Max(1, tracesNumber / Math.Max(1, (int)days.TotalDays));

                // estimate how many days we have to save
                int tracesOverTheLimit = tracesNumber - tracesToDelete;
                // Example: 20000 rows with the oldest 10 days old gives 2000 rows per day and
                // 10000 rows over the target, so 5 days to cut. daysSaved becomes min(15, max(1,
                // 10 - 5)) = 5, and rows from 5 or more days ago are deleted.
                int daysToAccomplish = Math.Max(1, tracesOverTheLimit / tracesPerDay); // Number of days that suppose this number of traces in the log
                int daysSaved = Math.Min(maxDaysTracesAreSaved, Math.Max(1, (int)days.TotalDays - daysToAccomplish));

                // Each pass deletes by date, reloads the rows and recomputes the estimate, and
                // daysSaved shrinks by at least one day per pass.
                while (tracesNumber > tracesToDelete)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Removing patrol traces by size: " + tracesNumber + ". Max number when delete: " + tracesToDelete + ". Save days: " + daysSaved);

                    // first delete by days
                    filter = new FxFilter(typeof(SpvPatrolTraceLog));
                    // SmallerThanEQ includes rows exactly at the cutoff. When daysSaved has
                    // reached 0, the cutoff is the current time, so every row is deleted.
                    filter.AddCondition("TraceDate", FxOperator.SmallerThanEQ, DateTime.Now.AddDays(-daysSaved));

                    if (FxFramework.IsClient)
                    {
                        FxFramework.Client.DeleteObjectsByFilter(filter);
                    }
                    else
                    {
                        FxFramework.Framework.FrameworkSession.DeleteObjectsByFilter(filter);
                    }

                    // exit if none is in the log!
                    if (daysSaved <= 0)
                    {
                        // Reached after the pass with daysSaved 0 has deleted all rows. It writes
                        // one fresh row, then ends pruning.
                        WritePatrolTrace(null, "!strMessagePatrolDaemonStart", null, TraceLevel.Off, SpvTaskType.None, null);
                        return;
                    }

                    // check traces good number
                    traceList = new FxCollection(typeof(SpvPatrolTraceLog));
                    traceList.GetObjects();

                    // may happen that no object match the criteria...
                    if (!traceList.HaveObjects())
                    {
                        // An emptied log ends the loop.
                        break;
                    }

                    // Re-calculate values
                    tracesNumber = traceList.Objects.Count;
                    firstTraceDate = ((SpvPatrolTraceLog)traceList.Objects[0]).TraceDate; // Objects are ordered by TraceDate
                    days = DateTime.Now - firstTraceDate;
                    tracesPerDay = Math.Max(1, tracesNumber / Math.Max(1, (int)days.TotalDays));

                    // estimate how many days we have to save
                    tracesOverTheLimit = tracesNumber - tracesToDelete;
                    daysToAccomplish = Math.Max(1, tracesOverTheLimit / tracesPerDay); // Number of days that suppose this number of traces in the log
                    // Taking the minimum with daysSaved - 1 guarantees progress. If the estimate
                    // would keep as many days as before, one day is dropped anyway, for example
                    // from 1 to 0, which triggers the full delete above.
                    daysSaved = Math.Min(daysSaved - 1, Math.Max(1, (int)days.TotalDays - daysToAccomplish));
                }
            }
        }

        /// <summary>
        /// Appends one line to the patrol's report data. Lines with no patrol or at Off level are
        /// dropped, so start and end messages logged at Off appear only in the trace log.
        /// </summary>
        public void AddDataToPatrol(FxReference patrol, TraceLevel traceType, string data, SpvTaskType taskType, FxReference unit)
        {
            if (patrol == null || traceType == TraceLevel.Off) return;

            FxDBObject unitObj = null;
            if (unit != null) unitObj = unit.GetDBObject();

            if (data == "!strPaintDiagnosticTableKey")
            {
                // This key gets no timestamp; instead the unit's id is appended after a space.
                data = data + " " + unitObj.Id.ToString();
            }
            else
            {
                // Example: a line for a unit named U1 becomes "<current time>, [U1]: text", and a
                // line with no unit becomes "<current time>: text".
                data = DateTime.Now + (unitObj != null ? ", [" + unitObj.Name + "]: " : ": ") + data;
            }

            SpvPatrolString patrolString = new SpvPatrolString(traceType, data, taskType, unit);
            // Creates the patrol's list when its first line arrives.
            if (!patrolReportData.ContainsKey(patrol)) patrolReportData.Add(patrol, new List<SpvPatrolString>());
            patrolReportData[patrol].Add(patrolString);
        }

        /// <summary>
        /// One cycle has three steps: queue the patrols that are due, send one queued request, then
        /// time out stale requests. The timer is stopped during the cycle, so the next interval
        /// counts from the end of the work.
        /// </summary>
        void oclockTimer_Tick(object sender, EventArgs e)
        {
            if (stopDaemon) return; //Patrol execution cancelled

            // Undoes the 1000 ms shortcut set by ExecutePatrol or by a result arrival, so each
            // shortcut causes only one fast tick.
            if (oclockTimer.Interval != 60000)
            {
                oclockTimer.Interval = 60000; //One minute, in milliseconds.
            }

            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Init daemon timer");

            oclockTimer.Stop();
            CheckPatrolsPending();
            ExecutePendingTask();
            CheckForLeftUnits(); // Just to be sure, if some error occurred in any connection an end task will never arrive.
            oclockTimer.Start();
        }

        /// <summary>
        /// Registers a request both in the send queue and in the patrol's waiting list. Both hold
        /// the same object, so the SendTime set at sending is visible to CheckForLeftUnits.
        /// </summary>
        void AddUnitExecutingTask(SpvGetTask getTask)
        {
            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "AddUnitExecutingTask: " + getTask.ToString());

            pendingTasks.Add(getTask);

            if (!unitsExecutingTasks.ContainsKey(getTask.Patrol))
            {
                List<SpvGetTask> list = new List<SpvGetTask>();
                list.Add(getTask);
                unitsExecutingTasks.Add(getTask.Patrol, list);
            }
            else
            {
                unitsExecutingTasks[getTask.Patrol].Add(getTask);
            }
        }

        /// <summary>
        /// Compare the execution time of each pending patrol in the patrol list with the actual time
        /// </summary>
        void CheckPatrolsPending()
        {
            try
            {
                // Copies the list to an array so the loop runs over a snapshot, unaffected if the
                // kept-up-to-date collection changes while AddPatrol saves patrols.
                SpvPatrol[] arrPatrols = new SpvPatrol[PatrolList.Objects.Count];
                PatrolList.Objects.CopyTo(arrPatrols, 0);
                foreach (SpvPatrol patrol in arrPatrols)
                {
                    if (patrol.State == (int)SpvPatrolState.Pending && patrol.HaveToBeExecutedNow())
                    {
                        AddPatrol(patrol);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception skips the rest of the list for this tick; those patrols are checked
                // again on the next tick.
                Trace.WriteLine("Error checking patrol: " + ex.Message);
            }
        }

        /// <summary>
        /// Add patrol pending to execute
        /// </summary>
        private void AddPatrol(SpvPatrol patrol)
        {
            // Loads the tasks configured for the patrol. A patrol with no tasks is left untouched:
            // no event is created and its state does not change.
            FxCollection patrolTaskCollection = new FxCollection(typeof(SpvPatrolTask));
            patrolTaskCollection.AddCondition("Patrol", FxOperator.Equal, patrol);
            patrolTaskCollection.GetObjects();

            //Debe tener acciones que ejecutar la ronda.
            if (patrolTaskCollection.HaveObjects())
            {
                // Marks the patrol Executing and opens its event before any request is built, so
                // the traces written below link to that event.
                StartPatrol(patrol);

                SpvTaskType tasksToSend = SpvTaskType.None;

                foreach (SpvPatrolTask patrolTask in patrolTaskCollection.Objects)
                {
                    SpvTask task = (SpvTask)patrolTask.Task.GetObject();
                    // Task types are flags, and OR merges every configured task into one request
                    // per unit.
                    tasksToSend = tasksToSend | task.TaskType;
                }

                bool marked = false;

                FxCollection selectedUnits = patrol.SelectedUnits;
                bool filterByUnits = true;

                //Filter or not the units to execute the patrol tasks...
                if (patrol.ApplyToAllUnits || selectedUnits == null || !selectedUnits.HaveObjects())
                {
                    // With no explicit selection, or with ApplyToAllUnits set, every cached unit
                    // is used. Cached units are SpvSingleUnit objects directly, while a selection
                    // holds SpvPatrolUnit links that are resolved below.
                    filterByUnits = false;
                    selectedUnits = ((SpvServer)FxFramework.Server).UnitsCached;
                    selectedUnits.GetFullObjects();
                }

                if (selectedUnits.HaveObjects())
                {
                    foreach (object o in selectedUnits.Objects)
                    {
                        // Each unit starts from the full set of task types and drops the ones it
                        // cannot run. XOR runs only after the bit was found set, so it clears that
                        // bit. If the dropped type was the only one left, activePatrol becomes
                        // false and the unit gets no request.
                        SpvTaskType tasks = tasksToSend;
                        bool activePatrol = true;
                        SpvSingleUnit unit = null;

                        if (filterByUnits)
                        {
                            unit = ((SpvPatrolUnit)o).Unit.GetFullObject() as SpvSingleUnit;
                        }
                        else
                        {
                            unit = o as SpvSingleUnit;
                        }

                        //Verify the task to do for the unit
                        if (activePatrol && ((tasks & SpvTaskType.VideoDownloading) == SpvTaskType.VideoDownloading))
                        {
                            // Video download stays only for units set to DownloadInPatrol that
                            // have no operator connection. A unit without that setting loses the
                            // task without any report line.
                            if (unit.DownloadVideo != SpvDownloadVideoState.DownloadInPatrol)
                            {
                                if (tasks == SpvTaskType.VideoDownloading)
                                {
                                    activePatrol = false; ;
                                }
                                else
                                {
                                    tasks = tasks ^ SpvTaskType.VideoDownloading;
                                }
                            }
                            else if (unit.IsOperatorConnection()) //If the unit is connected (the peer), we can't download videos
                            {
                                AddDataToPatrol(patrol, TraceLevel.Verbose, FxFramework.Framework.Translator.GetLocalizedString("!strDiscardVideoDownloadingTaskInUnit"), SpvTaskType.VideoDownloading, unit);
                                if (tasks == SpvTaskType.VideoDownloading)
                                {
                                    activePatrol = false; ;
                                }
                                else
                                {
                                    tasks = tasks ^ SpvTaskType.VideoDownloading;
                                }
                            }
                        }

                        // A configuration report needs an administrator connection. Log and
                        // diagnostic tasks are dropped when an operator connection is present.
                        if (activePatrol && ((tasks & SpvTaskType.ConfigurationReport) == SpvTaskType.ConfigurationReport)
                            && !unit.IsAdministratorConnection())
                        {
                            AddDataToPatrol(patrol, TraceLevel.Verbose, FxFramework.Framework.Translator.GetLocalizedString("!strDiscardConfigurationReportTaskInUnit"), SpvTaskType.ConfigurationReport, unit);
                            if (tasks == SpvTaskType.ConfigurationReport)
                            {
                                activePatrol = false; ;
                            }
                            else
                            {
                                tasks = tasks ^ SpvTaskType.ConfigurationReport;
                            }
                        }

                        if (activePatrol && ((tasks & SpvTaskType.Log) == SpvTaskType.Log)
                           && unit.IsOperatorConnection())
                        {
                            AddDataToPatrol(patrol, TraceLevel.Verbose, FxFramework.Framework.Translator.GetLocalizedString("!strDiscardLogTaskInUnit"), SpvTaskType.Log, unit);
                            // Example: with tasks Log | Diagnostic on an operator-connected unit,
                            // Log is cleared and Diagnostic remains. The next check then finds
                            // tasks == Diagnostic and skips the unit.
                            if (tasks == SpvTaskType.Log)
                            {
                                activePatrol = false;
                            }
                            else
                            {
                                tasks = tasks ^ SpvTaskType.Log;
                            }
                        }

                        if (activePatrol && ((tasks & SpvTaskType.Diagnostic) == SpvTaskType.Diagnostic)
                            && unit.IsOperatorConnection())
                        {
                            AddDataToPatrol(patrol, TraceLevel.Verbose, FxFramework.Framework.Translator.GetLocalizedString("!strDiscardDiagnosticTaskInUnit"), SpvTaskType.Diagnostic, unit);
                            if (tasks == SpvTaskType.Diagnostic)
                            {
                                activePatrol = false;
                            }
                            else
                            {
                                tasks = tasks ^ SpvTaskType.Diagnostic;
                            }
                        }

                        if (activePatrol && (tasks != SpvTaskType.None))
                        {
                            DateTime firstImage;
                            DateTime d = DateTime.Now;
                            // Uses the most recent past occurrence of the first sample hour. At
                            // 09:30 with hour 22 that is 22:00 yesterday; with hour 8 it is 08:00
                            // today. An hour outside 0–23 makes the DateTime constructor throw
                            // ArgumentOutOfRangeException.
                            firstImage = new DateTime(d.Year, DateTime.Now.Month, DateTime.Now.Day, patrol.FirstSampleRecordedImageHour, 0, 0);
                            if (firstImage > DateTime.Now)
                            {
                                firstImage = firstImage.AddDays(-1);
                            }

                            DateTime secondImage;
                            DateTime d2 = DateTime.Now;
                            // The second sample hour follows the same rule.
                            secondImage = new DateTime(d2.Year, DateTime.Now.Month, DateTime.Now.Day, patrol.SecondSampleRecordedImageHour, 0, 0);
                            if (secondImage > DateTime.Now)
                            {
                                secondImage = secondImage.AddDays(-1);
                            }

                            // The request is only queued here; ExecutePendingTask sends one
                            // request per tick.
                            AddUnitExecutingTask(new SpvGetTask(tasks, unit, patrol, firstImage, secondImage));
                            marked = true;
                        }
                    }
                }

                //En caso de error
                if (!marked)
                {
                    // No unit got a request, so the patrol is closed at once. Its event ends, a
                    // report is written, and its state is set according to its schedule.
                    EndPatrol(patrol, false); //Se desmarca
                }
            }
        }

        /// <summary>
        /// Saves the patrol as Executing with LastExecution set to now through an edit clone,
        /// creates and saves an InProgress event, and replaces any older event entry for the
        /// patrol.
        /// </summary>
        private void StartPatrol(SpvPatrol patrol)
        {
            SpvPatrol patrolToEdit = (SpvPatrol)patrol.GetEditClone();
            patrolToEdit.State = (int)SpvPatrolState.Executing;

            patrolToEdit.LastExecution = DateTime.Now;
            patrolToEdit.Save();

            //Associated with an patrol event
            SpvPatrolEvent patrolEvent = new SpvPatrolEvent();
            patrolEvent.Patrol = patrol;
            patrolEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strPatrolIsExecuting", patrol.Name);

            patrolEvent.InitDateTime = DateTime.Now;
            patrolEvent.State = (int)SpvPatrolEventStates.InProgress;
            patrolEvent.Save();
            if (patrolEvents.ContainsKey(patrol))
            {
                patrolEvents.Remove(patrol);
            }
            patrolEvents.Add(patrol, patrolEvent);

            // Written after the map is updated, so this row links to the new event.
            WritePatrolTrace(patrol, "!strMessageStartPatrol", new object[] { patrol.Name }, TraceLevel.Off, SpvTaskType.None, null);
        }

        /// <summary>
        /// Writes the end trace. Only if the patrol has an open event does it also close the event,
        /// write the HTML report and set the patrol's next state; otherwise only the trace is
        /// written.
        /// </summary>
        private void EndPatrol(FxReference patrol, bool forceByUser)
        {
            FxDBObject patrolDBObj = patrol.GetDBObject();
            WritePatrolTrace(patrol, "!strMessageEndPatrol", new object[] { patrolDBObj.Name }, TraceLevel.Off, SpvTaskType.None, null);

            if (patrolEvents.ContainsKey(patrol))
            {
                // Escribir resultado de las comprobaciones realizadas
                bool warningOrError = false;
                if (patrolReportData.ContainsKey(patrol))
                {
                    foreach (SpvPatrolString ss in patrolReportData[patrol])
                    {
                        // Any Warning or Error line turns the event state to Warning; otherwise
                        // the state is OK.
                        if (ss.TraceType == TraceLevel.Warning || ss.TraceType == TraceLevel.Error)
                        {
                            warningOrError = true;
                            break;
                        }
                    }
                }

                SpvPatrolEvent patrolEvent = (SpvPatrolEvent)patrolEvents[patrol].GetEditClone();
                patrolEvent.EndDateTime = DateTime.Now;
                patrolEvent.Description = FxFramework.Framework.Translator.GetLocalizedString(forceByUser ?
                    "!strPatrolExecutionEndsByUser" : "!strPatrolExecutionEnds", patrolDBObj.Name);

                patrolEvent.State = (int)((warningOrError) ? SpvPatrolEventStates.Warning : SpvPatrolEventStates.OK);
                if (forceByUser)
                {
                    // Added after the state is computed, so it shows in the report but does not
                    // change the event state.
                    AddDataToPatrol(patrol, TraceLevel.Error, patrolEvent.Description, SpvTaskType.All, null);
                }

                patrolEvent.Save();

                // Removed before the report is built, so later traces for this patrol are no
                // longer linked to the closed event.
                patrolEvents.Remove(patrol);

                // Create HTML report...
                try
                {
                    SpvPatrolReport report = new SpvPatrolReport(patrolEvent.GetCachedVersion() as SpvPatrolEvent);
                    report.CreateReport(patrolReportData.ContainsKey(patrol) ? patrolReportData[patrol] : null, forceByUser);
                    // Report data is dropped only when the report is created. After a failure it
                    // stays, and the next run of the same patrol appends to it.
                    patrolReportData.Remove(patrol);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ERROR CREATING HTML PATROL REPORT: " + ex.Message);
                }

                // Mark patrol like executed...
                SpvPatrol patrolInfo = (SpvPatrol)patrol.GetEditClone();
                SpvSchedule schedule = patrolInfo.ScheduleReference.GetObject() as SpvSchedule;
                // A once-only or never schedule leaves the patrol Unscheduled with frequency
                // never. Any other frequency returns it to Pending, where CheckPatrolsPending
                // picks it up again when HaveToBeExecutedNow reports it due.
                if (schedule.Frequency == SpvSchedule.SpvScheduleFrequency.never ||
                    schedule.Frequency == SpvSchedule.SpvScheduleFrequency.once)
                {
                    //Like the schedule does not have to be executed more then once, mark as never again...
                    patrolInfo.Schedule.Frequency = SpvSchedule.SpvScheduleFrequency.never;
                    patrolInfo.State = (int)SpvPatrolState.Unscheduled;
                }
                else
                {
                    patrolInfo.State = (int)SpvPatrolState.Pending;
                }
                patrolInfo.Save();
            }
        }

        #region External actions
        /// <summary>
        /// Loads all SpvPatrol objects on first use and keeps the collection updated, so each tick
        /// sees current patrol states.
        /// </summary>
        internal FxCollection PatrolList
        {
            get
            {
                if (patrolList == null)
                {
                    patrolList = new FxCollection(typeof(SpvPatrol));
                    patrolList.KeepUpToDate();
                }
                return patrolList;
            }
        }

        /// <summary>
        /// Starts a patrol at once without checking its state or schedule, then shortens the timer
        /// to one second so its first request is sent on the next tick.
        /// </summary>
        public void ExecutePatrol(FxReference patrol)
        {
            SpvPatrol pat = (SpvPatrol)patrol.GetFullObject();
            if (pat != null)
            {
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Start patrol NOW!!! " + pat.Name);
            }

            AddPatrol(pat);

            //Accelerate the execution
            oclockTimer.Stop();
            oclockTimer.Interval = 1000;
            oclockTimer.Start();
        }

        /// <summary>
        /// Cancels a running patrol. It drops the patrol's unsent requests, forgets those still
        /// waiting for results, and closes the patrol with forceByUser set. Results that arrive
        /// later for it fall into the "can not find patrol" branch of the result handler.
        /// </summary>
        public void StopPatrol(FxReference patrol)
        {
            FxDBObject pat = patrol.GetDBObject();
            if (pat != null)
            {
                WritePatrolTrace(patrol, "!strPatrolExecutionEndsByUser", new object[] { pat.Name }, TraceLevel.Off, SpvTaskType.All, null);
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Stop patrol NOW!!! " + pat.Name);
            }


            if (pendingTasks != null)
            {
                try
                {
                    // Makes any tick during the teardown return at once. The flag is cleared below
                    // even when an exception was swallowed.
                    stopDaemon = true;

                    // Matches are collected first because a List cannot be changed while it is
                    // being enumerated.
                    List<SpvGetTask> toRemove = new List<SpvGetTask>();
                    foreach (SpvGetTask t in pendingTasks)
                    {
                        if (t.Patrol != null && t.Patrol.Equals(patrol))
                        {
                            toRemove.Add(t);
                        }
                    }

                    if (toRemove.Count > 0)
                    {
                        foreach (SpvGetTask t in toRemove)
                        {
                            pendingTasks.Remove(t);
                        }
                    }

                    if (unitsExecutingTasks.ContainsKey(patrol))
                    {
                        unitsExecutingTasks.Remove(patrol);
                    }

                    EndPatrol(patrol, true);
                }
                catch
                {
                }

                stopDaemon = false;
            }
        }
        #endregion

        #region Task methods

        /// <summary>
        /// Builds a comma-separated list of localized task names in a fixed order, regardless of
        /// how the flags were combined. It records that list as a Verbose report line, then sends
        /// the request through the server session.
        /// </summary>
        void ExecuteTask(SpvGetTask task)
        {
            string tasks = "";
            FxDBObject patrolObj = null;
            FxDBObject unitObj = null;

            try
            {
                patrolObj = task.Patrol.GetDBObject();
                unitObj = task.Unit.GetDBObject();

                if ((task.TasksToDo & SpvTaskType.ConfigurationReport) == SpvTaskType.ConfigurationReport)
                {
                    tasks += FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvTaskTypeConfigurationReport");
                }

                if ((task.TasksToDo & SpvTaskType.Diagnostic) == SpvTaskType.Diagnostic)
                {
                    if (tasks != "") tasks += ", ";
                    tasks += FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvTaskTypeDiagnostic");
                }

                if ((task.TasksToDo & SpvTaskType.Log) == SpvTaskType.Log)
                {
                    if (tasks != "") tasks += ", ";
                    tasks += FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvTaskTypeLog");
                }

                if ((task.TasksToDo & SpvTaskType.Monitoring) == SpvTaskType.Monitoring)
                {
                    if (tasks != "") tasks += ", ";
                    tasks += FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvTaskTypeMonitoring");
                }

                if ((task.TasksToDo & SpvTaskType.VideoDownloading) == SpvTaskType.VideoDownloading)
                {
                    if (tasks != "") tasks += ", ";
                    tasks += FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvTaskTypeVideoDownloading");
                }

                WritePatrolTrace(task.Patrol, "!strMessageExecuteTasks", new object[] { patrolObj.Name, tasks, unitObj.Name }, TraceLevel.Verbose, SpvTaskType.All, task.Unit);
                ((SpvSession)FxFramework.Server.FrameworkSession).GetTask(task.TasksToDo, task.Unit, task.Patrol, task.FirstSampleRecImage, task.SecondSampleRecImage, null, null);
            }
            catch (Exception ex)
            {
                // After a failure the request stays in unitsExecutingTasks. Unless it includes a
                // video download, CheckForLeftUnits removes it two minutes after its SendTime.
                if (patrolObj != null && unitObj != null)
                {
                    WritePatrolTrace(task.Patrol, "!strMessageErrorExecutingTasks", new object[] { patrolObj.Name, tasks, unitObj.Name, ex.Message }, TraceLevel.Error, SpvTaskType.All, task.Unit);
                }
            }
        }

        /// <summary>
        /// Sends at most one request per call. SendTime is set first, so the timeout in
        /// CheckForLeftUnits is measured from the send.
        /// </summary>
        void ExecutePendingTask()
        {
            if (pendingTasks.Count > 0)
            {
                // Subtracts the request about to be removed, so this is the number still queued
                // afterwards.
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "ExecutePendingTask Tasks pending: " + (pendingTasks.Count - 1));

                SpvGetTask task = pendingTasks[0];
                pendingTasks.RemoveAt(0);

                task.SendTime = DateTime.Now;
                ExecuteTask(task);
            }
            else
            {
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "ExecutePendingTask: NO PENDING TASKS");
            }
        }

        /// <summary>
        /// Treats a sent request with no result after two minutes as finished, because a lost
        /// connection would never report back. Video downloads are skipped here and can only finish
        /// through a result. Removing the last request of a patrol ends that patrol.
        /// </summary>
        void CheckForLeftUnits()
        {
            if (unitsExecutingTasks.Keys.Count > 0)
            {
                List<SpvGetTask> toRemove = new List<SpvGetTask>();

                foreach (FxReference patrol in unitsExecutingTasks.Keys)
                {
                    foreach (SpvGetTask getTask in unitsExecutingTasks[patrol])
                    {
                        if ((getTask.TasksToDo & SpvTaskType.VideoDownloading) == SpvTaskType.VideoDownloading)
                        {
                            continue; // do not evaluate video downloads
                        }

                        // Only requests whose SendTime was set by ExecutePendingTask, with a year
                        // after 2000, are timed. A request sent at 10:00 is removed by the first
                        // tick at or after 10:02.
                        if (getTask.SendTime.Year > 2000)
                        {
                            TimeSpan ts = DateTime.Now - getTask.SendTime;
                            if (ts.TotalMinutes >= 2)
                            {
                                // assume 2 minutes is a very big time for a task
                                // So, if task is left for a bad connection, remove it here, because no end message will arrive!
                                toRemove.Add(getTask);
                                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Left task detected, mark as finish: " + getTask.ToString());
                            }
                        }
                    }
                }

                // Removal happens after the loops because the lists and the dictionary cannot
                // change during enumeration.
                if (toRemove.Count > 0)
                {
                    foreach (SpvGetTask getTask in toRemove)
                    {
                        unitsExecutingTasks[getTask.Patrol].Remove(getTask);

                        if (unitsExecutingTasks[getTask.Patrol].Count == 0)
                        {
                            unitsExecutingTasks.Remove(getTask.Patrol);
                            EndPatrol(getTask.Patrol, false); //Patrol has ended
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a task result. If it names a running patrol, it removes the matching unit's
        /// request and ends the patrol when none remain, then shortens the next tick to one second.
        /// </summary>
        void SpvTaskType_SendRequestResultArrived(object sender, FxFramework.FxRequestResultEventArgs e)
        {
            FxDBObject unitObj = e.Unit != null ? e.Unit.GetDBObject() : null;
            FxDBObject patrolObj = e.Patrol != null ? e.Patrol.GetDBObject() : null;
            String unit = unitObj != null ? unitObj.Name : "unknown unit";
            String patrol = patrolObj != null ? patrolObj.Name : "unknown patrol";
            SpvTaskType task = SpvTaskType.None;

            try
            {
                // A type that cannot be parsed leaves task as None; Enum.Parse also accepts a
                // numeric string.
                task = (SpvTaskType)Enum.Parse(typeof(SpvTaskType), e.TaskType.ToString(), true);
            }
            catch
            {
            }

            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Task arrived: " + unit + ",  + " + patrol + ",  -> " + task);

            //Es una contestacion a una peticion de una ronda.
            if (e.Patrol != null)
            {
                //Si la ronda existe en lista de patrullas en ejecucion
                if (unitsExecutingTasks.ContainsKey(e.Patrol))
                {
                    //Tareas ronda - unidad
                    SpvGetTask finished = null;
                    // There is no break, so if a unit has several requests in the patrol, the last
                    // match is taken.
                    foreach (SpvGetTask get in unitsExecutingTasks[e.Patrol])
                    {
                        if (get.Unit != null && get.Unit.Equals(e.Unit))
                        {
                            finished = get; //Task found
                        }
                    }

                    //Unit found
                    if (finished != null)
                    {
                        // A request that includes a video download stays open until a result whose
                        // type includes the video download flag arrives. An earlier result for the
                        // unit's other tasks does not finish it.
                        if ((finished.TasksToDo & SpvTaskType.VideoDownloading) == SpvTaskType.VideoDownloading
                            && (task & SpvTaskType.VideoDownloading) != SpvTaskType.VideoDownloading)
                        {
                            Trace.WriteLine("Do not remove task, video download is in process");
                        }
                        else
                        {
                            Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Remove task: " + unit + ", " + patrol);
                            unitsExecutingTasks[e.Patrol].Remove(finished);

                            if (unitsExecutingTasks[e.Patrol].Count == 0)
                            {
                                unitsExecutingTasks.Remove(e.Patrol);
                                EndPatrol(e.Patrol, false); //Patrol has ended
                            }
                        }
                    }
                    else
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Error, can not find task: " + unit + ", " + patrol);
                    }
                }
                else
                {
                    Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Error, can not find patrol: " + unit + ", " + patrol);
                }

                //Se acelera la ejecución de tareas
                oclockTimer.Stop();
                // The timer is shortened in every patrol case, whether the patrol was found or
                // not, so the next queued request is sent within about a second.
                oclockTimer.Interval = 1000;
                oclockTimer.Start();
            }
            else if (e.Unit == null && e.TaskType == 2 && pendingTasks.Count > 0)
            {
                // User send task to close operators or to download file
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Discard video task in daemon, pass to next task: " + unit + ", " + patrol);

                // anticipate next task
                oclockTimer.Stop();
                // A result with no patrol, no unit and task type value 2 also speeds up the next
                // tick, but only while requests are still queued.
                oclockTimer.Interval = 1000;
                oclockTimer.Start();
            }
            else
            {
                // Any other result is only logged.
                Trace.WriteLineIf(FxFramework.Traces.TracePatrols, "Discard task in daemon: " + unit + ", " + patrol + " -> " + Enum.Parse(typeof(SpvTaskType), e.TaskType.ToString(), true));
            }
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Set once by Dispose(true), after which further calls do nothing.
        /// </summary>
        bool isDisposed;
        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        protected void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                isDisposed = true;
                // A new delegate for the same instance method compares equal to the subscribed
                // one, so this removes the subscription.
                FxFramework.Server.SendRequestResultArrived -= new FxFramework.FxRequestResultEventHandler(SpvTaskType_SendRequestResultArrived);

                if (oclockTimer != null)
                {
                    oclockTimer.Tick -= new EventHandler(oclockTimer_Tick);
                    oclockTimer.Dispose();
                    oclockTimer = null;
                }

                // Stops keeping the patrol list updated; the collection itself stays referenced.
                if (patrolList != null)
                {
                    patrolList.DontKeepUpToDate();
                }

                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// The finalizer passes false, which releases nothing; cleanup happens only through
        /// Dispose.
        /// </summary>
        ~SpvPatrolDaemon()
        {
            Dispose(false);
        }
        #endregion
    }
}
