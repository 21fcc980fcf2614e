/*
 * Builds the Supervisor server on top of FxServer, passing it SpvTranslator and SpvSession, and
 * then prepares the database and runtime state in one long constructor. In install mode it seeds
 * default security groups and users, quad layouts and permanent patrols, refreshes every cached
 * unit's state, and runs several one-off conversions that move stored images and videos out of
 * database rows onto disk. The standard tasks are asserted in every mode. When
 * saveNotCorruptedData is non-empty it clones the database and returns before the later startup
 * steps. Otherwise it ends by resetting upgrade state, starting monitor tours and checking
 * full-disk anomalies.
 */
using System;
using System.IO;
using System.Web;
using System.Drawing;
using System.Diagnostics;
using System.Collections;
using System.ServiceProcess;
using System.Collections.Generic;

using Microsoft.Win32;

using CymeNix.Framework;
using CymeNix.Framework.Events;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;
using CymeNix.Supervisor.Patrol;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Security;

namespace CymeNix.Supervisor
{
	/// <summary>
	/// Supervisor application server.
	/// </summary>
	public partial class SpvServer : FxServer
	{
		#region Fields
		/// <summary>
		/// Defaults to 5. Its use lies outside this constructor.
		/// </summary>
		private int timeDifference = 5;
		/// <summary>
		/// Defaults to 30. The constructor compares elapsed days of off units against the
		/// LeftUnitTime property, not against this field.
		/// </summary>
		private int leftUnitTime = 30;
		/// <summary>
		/// Defaults to 6968. This constructor never reads it.
		/// </summary>
		private int vavPort = 6968;
		/// <summary>
		/// Captured when the instance is created, so it holds the time construction began and not a
		/// later event.
		/// </summary>
		private DateTime vsTvInitTime = DateTime.Now;
		/// <summary>
		/// Non-generic table, so entries are typed as object and callers must cast what they read
		/// back.
		/// </summary>
		private Hashtable connections = new Hashtable();
		private string applicationName = "Supervisor VS";
		private string applicationDescription = "Supervisor VS";
		/// <summary>
		/// MinValue means no version list has been sent yet. Any real timestamp compares later than
		/// it.
		/// </summary>
		private DateTime lastTimeSendVersionList = DateTime.MinValue;
		/// <summary>
		/// Starts at MaxValue and is set to MinValue only as the last step of a full construction.
		/// If the constructor returns early to clone the database, it stays MaxValue.
		/// </summary>
		private DateTime lastVersionListRequest = DateTime.MaxValue;
		/// <summary>
		/// File name only. The constructor combines upgradeFolderName with the application data
		/// path to get the upgrades folder.
		/// </summary>
		private string fileListName = "upgrades_list.csv";
		private string fileListNameBackUp = "upgrades_list_backup";
		private string upgradeFolderName = "upgrades";
		private string newsFileName = "supervisor_info.rdf";
		/// <summary>
		/// Keyed by unit reference, so each unit can have at most one pending configuration-upload
		/// entry at a time.
		/// </summary>
		private Dictionary<FxReference, SpvUpgradeInfo> unitsWaitingToUploadConf = new Dictionary<FxReference, SpvUpgradeInfo>();
		/// <summary>
		/// Keyed by unit reference like the configuration-upload table, so each unit holds at most
		/// one pending upgrade entry.
		/// </summary>
		private Dictionary<FxReference, SpvUpgradeInfo> unitsWaitingToUpgrade = new Dictionary<FxReference, SpvUpgradeInfo>();
		/// <summary>
		/// Maps each tour monitor to its tour state. StartListeningMonitorTours and
		/// InitalizeMonitorTours run near the end of the constructor, after the database work.
		/// </summary>
		private Dictionary<SpvTourMonitor, SpvMonitorTourInfo> monitorToursDict = new Dictionary<SpvTourMonitor, SpvMonitorTourInfo>();
		#endregion

		#region Constructor
		/// <summary>
		/// Supervisor server constructor.
		/// </summary>
        /// <param name="connectionString">Conection string to database.</param>
		/// <param name="splashWindowType">Type of window used to show splash graphical window while application is loading.</param>
        /// <param name="applicationName">Name of the current application.</param>
        /// <param name="applicationDescription">Description of what is the current application and what is used for.</param>
        /// <param name="distributorName">Distributor name.</param>
        /// <param name="installMode">TRUE if we are installing a new server application.</param>
        /// <param name="licenseOwner">Name of the company or person that owns the server license.</param>
        /// <param name="executionMode">Execution mode.</param>
		public SpvServer( string connectionString, Type splashWindowType, string applicationName, 
            string applicationDescription, string distributorName, bool installMode, string licenseOwner, FxExecutionModes executionMode, string saveNotCorruptedData )
			: base( typeof( SpvTranslator ), typeof( SpvSession ), connectionString, splashWindowType,
            applicationName, applicationDescription, distributorName, installMode, licenseOwner, executionMode, saveNotCorruptedData )
		{
            // When server is first installed create some users and groups to play arround.
            if ( installMode )
            {
                // Force the existence of full administration group user.
                FxSecurityGroupUser.AssertExistence( DefaultGroup.Administration, DefaultUsers.Administration,
                    typeof( SpvLiveVideoPermission ), typeof( SpvDomesPermission ), typeof( SpvStatesPermission ), typeof( SpvOutputsPermission ), typeof( SpvPresetsPermission ),
                    typeof( SpvMisarelGraphPermission ), typeof( SpvRecordedVideoPermission ), typeof( SpvEventLogPermission ), 
                    typeof( SpvMonitorSectionPermission ), typeof( SpvPatrolSectionPermission ), typeof( SpvLiveExportPermission ), 
                    typeof( SpvRecordedExportPermission ), typeof( SpvTakePicturesPermission ), typeof( SpvMonitorSavingPermission ),
                    typeof( SpvCheckCamerasSectionPermission ), typeof( SpvDownloadVideoSectionPermission ), typeof( SpvUnitCommentPermission ),
                    typeof( SpvExportRemoteVideoPermission ), typeof( SpvPatrolActionsPermission ), typeof(SpvRemoteAudioPermission));

                // Force the existence of playback group user.
                FxSecurityGroupUser.AssertExistence( DefaultGroup.Playback, DefaultUsers.Playback,
                    typeof( SpvMisarelGraphPermission ), typeof( SpvRecordedVideoPermission ), typeof( SpvEventLogPermission ),
                    typeof( SpvPatrolSectionPermission ), typeof( SpvRecordedExportPermission ), typeof( SpvCheckCamerasSectionPermission ),
                    typeof( SpvDownloadVideoSectionPermission ), typeof( SpvTakePicturesPermission ), typeof( SpvExportRemoteVideoPermission ), typeof( SpvUnitCommentPermission ));

                // Force the existence of responder group user.
                FxSecurityGroupUser.AssertExistence( DefaultGroup.Responder, DefaultUsers.Responder,
                    typeof( SpvLiveVideoPermission ), typeof( SpvDomesPermission ), typeof( SpvStatesPermission ),
                    typeof( SpvPatrolSectionPermission ), typeof( SpvRecordedVideoPermission ), typeof( SpvMonitorSectionPermission ), typeof( SpvOutputsPermission ), 
                    typeof( SpvDownloadVideoSectionPermission ), typeof( SpvUnitCommentPermission ), typeof(SpvRemoteAudioPermission));

                // Force the existence of monitoroperator group user.
                FxSecurityGroupUser.AssertExistence( DefaultGroup.MonitorWorker, DefaultUsers.MonitorWorker,
                    typeof( SpvLiveVideoPermission ), typeof( SpvDomesPermission ), typeof( SpvPatrolSectionPermission ), typeof( SpvMonitorSectionPermission ),
                    typeof( SpvStatesPermission ), typeof( SpvUnitCommentPermission ), typeof(SpvRemoteAudioPermission));

                // Force the existence of default general user.
                FxSecurityGroupUser.AssertExistence( DefaultGroup.GeneralUsersGroup, DefaultUsers.GeneralUsersGroup, null );


                // Force the existence of superadmin user.
                FxSecurityUser.AssertExistenceFieldGroup( DefaultUsers.SuperAdministration, DefaultGroup.SuperAdministration );


                // Force the existence of admin user with all the permissions.
                FxSecurityUser.AssertExistenceFieldGroup( DefaultUsers.Administration, DefaultGroup.Administration );


                // Force the existence of playback user.
                FxSecurityUser.AssertExistenceFieldGroup( DefaultUsers.Playback, DefaultGroup.Playback );


                // Force the existence of responder user.
                FxSecurityUser.AssertExistenceFieldGroup( DefaultUsers.Responder, DefaultGroup.Responder );


                // Force the existence of monitor operator user.
                FxSecurityUser.AssertExistenceFieldGroup( DefaultUsers.MonitorWorker, DefaultGroup.MonitorWorker );
            }

            // Create quad layout information. (THIS CODE MUST BE CREATED BEFORE PREFERENCE CODE)
            if ( installMode )
            {
                // Each layout is a name, a number and the list of its tiles. A tile is a
                // RectangleF whose position and size are fractions of the whole area, so the tiles
                // of a layout cover the unit square. Here "0x0" gets number 0 but still one
                // full-area tile.
                SpvQuadsLayout.AssertExistence("0x0", 0,
                    new RectangleF(0, 0, 1, 1));


                // A single tile spanning the whole area, from (0,0) with width and height 1.
                SpvQuadsLayout.AssertExistence("1x1", 1,
                    new RectangleF(0, 0, 1, 1));


                // Four half-by-half tiles in row order: top-left, top-right, bottom-left,
                // bottom-right. The number 4 matches the tile count.
                SpvQuadsLayout.AssertExistence("2x2", 4,
                    new RectangleF(0, 0, 0.5f, 0.5f),
                    new RectangleF(0.5f, 0, 0.5f, 0.5f),
                    new RectangleF(0, 0.5f, 0.5f, 0.5f),
                    new RectangleF(0.5f, 0.5f, 0.5f, 0.5f)
                );


                // One large tile of 2/3 by 2/3 at the top-left, plus five tiles of 1/3 by 1/3. Two
                // stack in the right column and three fill the bottom row, so 6 tiles in all,
                // matching the number 6.
                SpvQuadsLayout.AssertExistence("1x5", 6,
                    new RectangleF(0, 0, 2f / 3f, 2f / 3f),
                    new RectangleF(2f / 3f,     0,       1f / 3f, 1f / 3f),
                    new RectangleF(2f / 3f, 1f / 3f,     1f / 3f, 1f / 3f),
                    new RectangleF(      0, 2f / 3f,     1f / 3f, 1f / 3f),
                    new RectangleF( 1f / 3f, 2f / 3f,    1f / 3f, 1f / 3f),
                    new RectangleF( 2f / 3f, 2f / 3f,    1f / 3f, 1f / 3f)
                );


                // Nine equal tiles of 1/3 by 1/3, listed row by row from the top-left, so the
                // number 9 matches the tile count.
                SpvQuadsLayout.AssertExistence("3x3", 9,
                    new RectangleF(0, 0, 1f / 3f, 1f / 3f),
                    new RectangleF(1f / 3f, 0, 1f / 3f, 1f / 3f),
                    new RectangleF(2f / 3f, 0, 1f / 3f, 1f / 3f),
                    new RectangleF(0, 1f / 3f, 1f / 3f, 1f / 3f),
                    new RectangleF(1f / 3f, 1f / 3f, 1f / 3f, 1f / 3f),
                    new RectangleF(2f / 3f, 1f / 3f, 1f / 3f, 1f / 3f),
                    new RectangleF(0, 2f / 3f, 1f / 3f, 1f / 3f),
                    new RectangleF(1f / 3f, 2f / 3f, 1f / 3f, 1f / 3f),
                    new RectangleF(2f / 3f, 2f / 3f, 1f / 3f, 1f / 3f)
                );


                // A centre tile of 0.5 by 0.5 at (0.25, 0.25) ringed by twelve quarter-size tiles
                // around the border, 13 in all. The centre tile is sixth in the list, between the
                // two side tiles of the second row.
                SpvQuadsLayout.AssertExistence("1x12", 13,
                    new RectangleF(0, 0, 0.25f, 0.25f),
                    new RectangleF(0.25f, 0, 0.25f, 0.25f),
                    new RectangleF(0.5f, 0, 0.25f, 0.25f),
                    new RectangleF(0.75f, 0, 0.25f, 0.25f),
                    new RectangleF(0, 0.25f, 0.25f, 0.25f),
                    new RectangleF(0.25f, 0.25f, 0.5f, 0.5f),
                    new RectangleF(0.75f, 0.25f, 0.25f, 0.25f),
                    new RectangleF(0, 0.5f, 0.25f, 0.25f),
                    new RectangleF(0.75f, 0.5f, 0.25f, 0.25f),
                    new RectangleF(0, 0.75f, 0.25f, 0.25f),
                    new RectangleF(0.25f, 0.75f, 0.25f, 0.25f),
                    new RectangleF(0.5f, 0.75f, 0.25f, 0.25f),
                    new RectangleF(0.75f, 0.75f, 0.25f, 0.25f)
                );


                // Sixteen equal quarter-by-quarter tiles in row order, so the index of a tile is
                // row*4+column.
                SpvQuadsLayout.AssertExistence("4x4", 16,
                    new RectangleF(0, 0, 0.25f, 0.25f),
                    new RectangleF(0.25f, 0, 0.25f, 0.25f),
                    new RectangleF(0.5f, 0, 0.25f, 0.25f),
                    new RectangleF(0.75f, 0, 0.25f, 0.25f),
                    new RectangleF(0, 0.25f, 0.25f, 0.25f),
                    new RectangleF(0.25f, 0.25f, 0.25f, 0.25f),
                    new RectangleF(0.5f, 0.25f, 0.25f, 0.25f),
                    new RectangleF(0.75f, 0.25f, 0.25f, 0.25f),
                    new RectangleF(0, 0.5f, 0.25f, 0.25f),
                    new RectangleF(0.25f, 0.5f, 0.25f, 0.25f),
                    new RectangleF(0.5f, 0.5f, 0.25f, 0.25f),
                    new RectangleF(0.75f, 0.5f, 0.25f, 0.25f),
                    new RectangleF(0, 0.75f, 0.25f, 0.25f),
                    new RectangleF(0.25f, 0.75f, 0.25f, 0.25f),
                    new RectangleF(0.5f, 0.75f, 0.25f, 0.25f),
                    new RectangleF(0.75f, 0.75f, 0.25f, 0.25f)
                );

                // One full-area tile, like "1x1", but registered under the name "Tour" with the
                // number 999.
                SpvQuadsLayout.AssertExistence("Tour", 999,
                    new RectangleF(0, 0, 1, 1));
            }


            // These run in every mode, not only on install, and receive installMode themselves.
            // The names and descriptions are "!"-prefixed keys of the kind
            // Translator.GetLocalizedString resolves elsewhere in this constructor. Five task
            // types are asserted: monitoring, video downloading, diagnostic, configuration report
            // and log.
            SpvTask.AssertExistence("!strEnumSpvTaskTypeMonitoring", "!strStateMonitoringTaskDescription", SpvTaskType.Monitoring, installMode);
            SpvTask.AssertExistence("!strEnumSpvTaskTypeVideoDownloading", "!strVideoDownloadingTaskDescription", SpvTaskType.VideoDownloading, installMode);
            SpvTask.AssertExistence("!strEnumSpvTaskTypeDiagnostic", "!strDiagnosticTaskDescription", SpvTaskType.Diagnostic, installMode);
            SpvTask.AssertExistence("!strEnumSpvTaskTypeConfigurationReport", "!strConfigurationReportTaskDescription", SpvTaskType.ConfigurationReport, installMode);
            SpvTask.AssertExistence("!strEnumSpvTaskTypeLog", "!strLogTaskDescription", SpvTaskType.Log, installMode);

            // Evaluate condition with this version.
            if (installMode)
            {
                // Check for permanent patrols that are not created with ApplyToAllUnits parameter.
                FxCollection patrolsCol = new FxCollection(typeof(SpvPatrol));
                // Only permanent patrols are loaded here. The two flags below record which task
                // types they already cover.
                patrolsCol.AddCondition("PatrolIsPermanent", FxOperator.Equal, true);
                patrolsCol.GetObjects();

                // These flags decide further down whether a new permanent patrol must be created
                // for monitoring or for video downloading.
                bool existsMonitoringPatrol = false;
                bool existsVideoDownloadingPatrol = false;

                if (patrolsCol.HaveObjects())
                {
                    // Copied to an array before looping, as the unit loop below explains, so the
                    // loop does not enumerate the live collection.
                    SpvPatrol[] arrPatrol = new SpvPatrol[patrolsCol.Objects.Count];
                    patrolsCol.Objects.CopyTo(arrPatrol, 0);

                    foreach (SpvPatrol patrol in arrPatrol)
                    {
                        patrol.Tasks.GetObjects();

                        if (patrol.Tasks.HaveObjects())
                        {
                            // Only the first task of each patrol is examined to classify it. Any
                            // other tasks of the patrol do not affect the flags.
                            SpvPatrolTask patrolTask = patrol.Tasks.Objects[0] as SpvPatrolTask;

                            if (patrolTask != null)
                            {
                                // The task reference is resolved to its full object. If that
                                // yields no SpvTask, the patrol is left unclassified and
                                // unchanged.
                                SpvTask task = patrolTask.Task.GetFullObject() as SpvTask;

                                if (task != null)
                                {
                                    // OR-accumulation keeps a flag true once any permanent patrol
                                    // has set it, whatever later patrols hold.
                                    existsMonitoringPatrol = existsMonitoringPatrol || task.TaskType == SpvTaskType.Monitoring;
                                    existsVideoDownloadingPatrol = existsVideoDownloadingPatrol || task.TaskType == SpvTaskType.VideoDownloading;

                                    FxCollection selectedUintsCol = patrol.SelectedUnits;

                                    if (task.TaskType == SpvTaskType.Monitoring)
                                    {
                                        // A monitoring patrol is switched to all units when its
                                        // selected-units collection is unloaded (null Objects) or
                                        // holds entries. A loaded but empty collection leaves the
                                        // patrol unchanged.
                                        if (selectedUintsCol.Objects == null || selectedUintsCol.HaveObjects())
                                        {
                                            // Changes go through an edit clone that is then saved,
                                            // the same edit pattern used for every stored object
                                            // in this constructor.
                                            SpvPatrol editPatrol = patrol.GetEditClone() as SpvPatrol;
                                            editPatrol.ApplyToAllUnits = true;

                                            editPatrol.Save();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Check for tasks that are task type monitoring or video downloading
                // to see if they belong to any permanent patrol.

                FxCollection tasksCol = new FxCollection(typeof(SpvTask));
                // Full objects are loaded so that TaskType is available for each task.
                tasksCol.GetFullObjects();

                if (tasksCol.HaveObjects())
                {
                    foreach (SpvTask task in tasksCol.Objects)
                    {
                        SpvPatrol patrol = null;

                        // A monitoring task gets a new permanent patrol only when the scan above
                        // found no permanent patrol whose first task is monitoring.
                        if (existsMonitoringPatrol == false
                            && task.TaskType == SpvTaskType.Monitoring)
                        {
                            patrol = new SpvPatrol();
                            patrol.Name = FxFramework.Framework.Translator.GetLocalizedString(
                                "!strStateMonitoringPatrolName");
                            patrol.Description = FxFramework.Framework.Translator.GetLocalizedString(
                                "!strStateMonitoringPatrolDescription");
                        }

                        // The same rule applies to video-downloading tasks. Tasks of the other
                        // three types leave patrol null and are skipped.
                        if (existsVideoDownloadingPatrol == false
                            && task.TaskType == SpvTaskType.VideoDownloading)
                        {
                            patrol = new SpvPatrol();
                            patrol.Name = FxFramework.Framework.Translator.GetLocalizedString(
                                "!strVideoDownloadingPatrolName");
                            patrol.Description = FxFramework.Framework.Translator.GetLocalizedString(
                                "!strVideoDownloadingPatrolDescription");
                        }

                        // The patrol gets one schedule and one patrol task as child objects, both
                        // inserted before patrol.Save(). It is marked permanent and applied to all
                        // units.
                        if (patrol != null)
                        {
                            patrol.PatrolIsPermanent = true;

                            SpvSchedule schedule = new SpvSchedule();

                            schedule.Name = "PatrolSchedule";
                            schedule.Description = "This is the only schedule for the current patrol.";
                            schedule.Patrol = patrol;
                            // Daily frequency with an interval from 0 to 24, so the schedule spans
                            // the whole day.
                            schedule.Frequency = SpvSchedule.SpvScheduleFrequency.one_day;
                            schedule.BeginingTimeInterval = 0;
                            schedule.EndingTimeInterval = 24;
                            patrol.InsertChildObject(schedule);

                            // The schedule is both inserted as a child and set as the patrol's
                            // schedule reference.
                            patrol.ScheduleReference = schedule;
                            patrol.ApplyToAllUnits = true;

                            // Links this task to the new patrol. It becomes the first and only
                            // task, which is where the patrol scan above looks when classifying
                            // patrols.
                            SpvPatrolTask ptask = new SpvPatrolTask();
                            ptask.Patrol = patrol;
                            ptask.Task = task;
                            patrol.InsertChildObject(ptask);

                            patrol.Save();
                        }
                    }
                }

            }
            


            // Refreshes every cached unit's stored state and text on install. The result depends
            // on open signal-lost anomalies, the last connection date and the stored version.
            if (installMode)
            {
                // Collect units with open recording camera signal lost anomalies.
                ArrayList unitsWithFullDisk = new ArrayList();

                // Only anomalies not yet closed and of type RecCameraSignalLost are gathered. Each
                // anomaly with a non-null unit adds that unit to the list, so one unit may appear
                // more than once.
                FxCollection anomalyColl = new FxCollection(typeof(SpvUnitErrorEvent));
                anomalyColl.AddCondition("State", FxOperator.NotEqual, (int)SpvEventState.Close);
                anomalyColl.AddCondition("ErrorEvent", FxOperator.Equal, SpvErrorEvent.RecCameraSignalLost);
                anomalyColl.GetObjects();

                if (anomalyColl.HaveObjects())
                {
                    foreach (SpvUnitErrorEvent anomaly in anomalyColl.Objects)
                    {
                        if (anomaly.Unit != null)
                        {
                            unitsWithFullDisk.Add(anomaly.Unit);
                        }
                    }
                }

                // Update the state of all cached units.
                if (this.UnitsCached != null && this.UnitsCached.HaveObjects())
				{
                    // Store all objects in an array because 'for each' cannot be used with this.Objects
                    // since it could be modified in a secondary thread to this one.
                    SpvSingleUnit[] arrUnits = new SpvSingleUnit[UnitsCached.Objects.Count];
					// All edits below are made on an edit clone, while the checks read the cached
					// unitDB values.
					UnitsCached.Objects.CopyTo(arrUnits, 0);

					// General loop throught all objects.
                    foreach (SpvSingleUnit unitDB in arrUnits)
					{
						SpvSingleUnit edicion = (SpvSingleUnit) unitDB.GetEditClone();

                        // A negative stored state is first replaced with Unknown, the second
                        // argument being true here.
                        if (edicion.State < 0)
                        {
                            edicion.SetState(SpvUnitStates.Unknown, true);
                        }

                        // The state text is taken from the original unitDB state with negatives
                        // raised to 0. For example, -1 becomes "0" and parses to the enum member
                        // with value 0.
                        SpvUnitStates state = (SpvUnitStates)Enum.Parse(typeof(SpvUnitStates), Math.Max(0, unitDB.State).ToString(),
                                                                        true);

                        string unitStateStr = FxEnumInfo._GetValueLabel(state);
                        edicion.StateText = unitStateStr; //update StateText

                        // A null version stores the localized Unknown label, so UnitVersionStr
                        // always holds text after this step.
                        if (unitDB.UnitVersion != null)
                        {
                            edicion.UnitVersionStr = unitDB.UnitVersion.ToString();
                        }
                        else
                        {
                            edicion.UnitVersionStr = FxFramework.Framework.Translator.
                                                     GetLocalizedString(
                                                     "!strEnumSpvUnitStatesUnknown");
                        }

                        // Only units whose last connection is later than 1970-01-01 and that are
                        // stored as Off are aged. For example, an Off unit last seen 45 days ago
                        // with LeftUnitTime at 30 becomes Unknown. The false argument differs from
                        // the call above, as the inline note explains.
                        if (unitDB.LastConnectionDate > new DateTime(1970, 1, 1) &&
                             unitDB.State == (int)SpvUnitStates.Off)
                        {
                            TimeSpan elapsedTime = DateTime.Now - unitDB.LastConnectionDate;
                            if (elapsedTime.TotalDays > LeftUnitTime)
                            {
                                // Update state
                                edicion.SetState(SpvUnitStates.Unknown,false); //user not must see this change and can see last connection state
                            }
                        }

                        // Raises WarningRecCamera for units collected from the open signal-lost
                        // anomalies. It never clears a flag that is already set.
                        if (!edicion.WarningRecCamera && unitsWithFullDisk.Contains(unitDB))
                        {
                            edicion.WarningRecCamera = true;
                        }

                        // The detail state uses the edited clone's state, after the two possible
                        // Unknown changes above, again with negatives raised to 0, and Unknown as
                        // the second value.
                        edicion.CalculateUnitDetailState((SpvUnitStates)Enum.Parse(typeof(SpvUnitStates), Math.Max(0, edicion.State).ToString(), true),
                            SpvUnitStates.Unknown);

						// A save that throws for one unit is swallowed, and the loop goes on with
						// the next unit.
						try // es para parar el error cuando hay problemas de comunicación con la unidad
						{
							edicion.Save();
						}
						catch
						{
						}
					}
				}
            }

			// Runs in every mode, after the install-time unit refresh and before the upgrades
			// folder is checked.
			ReadDatabaseConfigurationProperties();

            // Prepare file download for unit version information.
            try
            {
                // The upgrades folder sits under the server's application data path. A missing
                // folder is created empty. If the folder already exists, the version list is read
                // from it with ExtractDataFromVersionList(false). Any exception is swallowed so
                // startup continues.
                string upgradesFullPath = Path.Combine(FxFramework.Server.ApplicationDataPath, upgradeFolderName);

                if (!Directory.Exists(upgradesFullPath))
                {
                    Directory.CreateDirectory(upgradesFullPath);
                }
                else
                {
                    this.ExtractDataFromVersionList(false);
                }
            }
            catch
            {
            }
            // CreateVAVListener
			if (installMode == false && string.IsNullOrEmpty(saveNotCorruptedData))
				this.CreateVAVListener();

            // Install-time conversion steps. Each section has its own try, so one failing section
            // is only traced and the later sections still run.
            if (installMode)
            {
                Trace.WriteLine("INIT CONVERSION TO 2.1");
                DateTime initDate = DateTime.Now;
                
                // Counts events picked for image extraction across the report, photo and vav
                // sections, not individual images.
                int totalImagesExtracted = 0;

                #region Convert report files
                try
                {
                    // Copies each report's DateAndTime into its DateTime property through an edit
                    // clone and save.
                    FxCollection col = new FxCollection(typeof(SpvReportEvent));
                    col.GetObjects();

                    if (col.HaveObjects())
                    {
                        SpvReportEvent[] arr = new SpvReportEvent[col.Objects.Count];
                        col.Objects.CopyTo(arr, 0);

                        foreach (SpvReportEvent re in arr)
                        {
                            SpvReportEvent r = (SpvReportEvent)re.GetEditClone() as SpvReportEvent;
                            r.DateTime = re.DateAndTime;
                            r.Save();
                        }
                    }
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("Fail actualizing reports: " + exc.Message);
                }
                #endregion

                #region Move video files
                try
                {
                    // Legacy video folder under the framework's data path. Nothing is moved unless
                    // this folder exists.
                    string oldPath = System.IO.Path.Combine(FxFramework.Framework.ApplicationDataPath, 
                        "SpvLocalRecordingEvent");

                    if (System.IO.Directory.Exists(oldPath))
                    {
                        FxCollection col = new FxCollection(typeof(SpvLocalRecordingEvent));
                        col.GetObjects();

                        if (col.HaveObjects())
                        {
                            foreach(SpvLocalRecordingEvent recordingEvent in col.Objects)
                            {
                                // Legacy file names are "VideoFile_" plus the event Id plus
                                // ".mpg". A file found is moved to the event's VideoFile path.
                                string oldVideoFile = System.IO.Path.Combine(oldPath, "VideoFile_" + recordingEvent.Id + ".mpg");

                                if (System.IO.File.Exists(oldVideoFile))
                                {
                                    // Any exception here, such as File.Move finding a file already
                                    // at the target path, leaves the whole loop and is only
                                    // traced. Events after the failing one keep their old files.
                                    System.IO.File.Move(oldVideoFile, recordingEvent.VideoFile.FileName);
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("Fail moving videos: " + exc.Message);
                }
                #endregion

                #region Convert report event images
                try
                {
                    FxCollection col = new FxCollection(typeof(SpvReportEvent));
                    // Rows already flagged ImagesRemoved are excluded, so a later install run only
                    // handles what earlier runs left.
                    col.AddCondition("ImagesRemoved", FxOperator.NotEqual, true);
                    col.GetObjects();

                    if (col.HaveObjects())
                    {
                        Trace.WriteLine("Extracting images from " + col.Objects.Count + " report events");

                        // Counted before extraction, so an event that later fails still adds to
                        // the total.
                        totalImagesExtracted += col.Objects.Count;

                        SpvReportEvent[] arr = new SpvReportEvent[col.Objects.Count];
                        col.Objects.CopyTo(arr, 0);

                        foreach (SpvReportEvent re in arr)
                        {
                            // The image is written to disk before the row is cleared. If the save
                            // throws, that event keeps its image and its flag stays unset.
                            re.ReportFile.SaveImageInDisk(re.Image);

                            SpvReportEvent r = (SpvReportEvent)re.GetEditClone() as SpvReportEvent;
                            r.ImagesRemoved = true;
                            r.Image = null;

                            r.Save();
                        }
                    }
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("Fail exporting reports: " + exc.Message);
                }
                #endregion

                #region Convert photo event images
                try
                {
                    FxCollection col = new FxCollection(typeof(SpvLocalPhotoEvent));
                    col.AddCondition("ImagesRemoved", FxOperator.NotEqual, true);
                    col.GetObjects();

                    // Checks Objects for null and count directly, the same test HaveObjects is
                    // used for in the other sections.
                    if (col.Objects != null && col.Objects.Count > 0)
                    {
                        Trace.WriteLine("Extracting images from " + col.Objects.Count + " photo events");

                        totalImagesExtracted += col.Objects.Count;

                        SpvLocalPhotoEvent[] arr = new SpvLocalPhotoEvent[col.Objects.Count];
                        col.Objects.CopyTo(arr, 0);

                        foreach (SpvLocalPhotoEvent pe in arr)
                        {
                            // Same order as for reports: write PhotoViewer to disk, then null it
                            // and set ImagesRemoved through an edit clone.
                            pe.PhotoFile.SaveImageInDisk(pe.PhotoViewer);

                            SpvLocalPhotoEvent p = (SpvLocalPhotoEvent)pe.GetEditClone() as SpvLocalPhotoEvent;
                            p.ImagesRemoved = true;
                            p.PhotoViewer = null;

                            p.Save();
                        }
                    }
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("Fail exporting photos: " + exc.Message);
                }
                #endregion

                #region Convert vav event images
                try
                {
                    // Vav events still holding images are selected the same way, by ImagesRemoved
                    // not being true.
                    FxCollection col = new FxCollection(typeof(SpvVAVEvent));
                    col.AddCondition("ImagesRemoved", FxOperator.NotEqual, true);
                    col.GetObjects();

                    if (col.Objects != null && col.Objects.Count > 0)
                    {
                        Trace.WriteLine("Extracting images from " + col.Objects.Count + " vav events");

                        totalImagesExtracted += col.Objects.Count;

                        SpvVAVEvent[] arr = new SpvVAVEvent[col.Objects.Count];
                        col.Objects.CopyTo(arr, 0);

                        foreach (SpvVAVEvent ve in arr)
                        {
                            // Only events whose full object is SpvVAVEventWithImages are
                            // converted. Others are skipped but still counted in the total above.
                            SpvVAVEventWithImages evImg = ve.GetFullObject() as SpvVAVEventWithImages;

                            if (evImg != null)
                            {
                                // Each of the four images is saved to its own file before all four
                                // fields are nulled and the row is flagged.
                                evImg.VAVAlarmImage.SaveImageInDisk(evImg.AlarmImage);
                                evImg.VAVPostImage1.SaveImageInDisk(evImg.PostImage1);
                                evImg.VAVPostImage2.SaveImageInDisk(evImg.PostImage2);
                                evImg.VAVPostImage3.SaveImageInDisk(evImg.PostImage3);

                                SpvVAVEventWithImages v = (SpvVAVEventWithImages)evImg.GetEditClone() as SpvVAVEventWithImages;
                                v.ImagesRemoved = true;
                                v.AlarmImage = null;
                                v.PostImage1 = null;
                                v.PostImage2 = null;
                                v.PostImage3 = null;

                                v.Save();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("Fail exporting vavs: " + exc.Message);
                }

                #endregion

                // Compacts the database only when more than 100 events were selected. For example,
                // 60 reports plus 50 photos gives 110 and triggers compaction, while 100 does not.
                if (totalImagesExtracted > 100)
                {
                    Compactdatabase();
                }

                TimeSpan TimeUsed = DateTime.Now - initDate;
                Trace.WriteLine("Time used to convert: " + TimeUsed.TotalSeconds + "");
            }

            #region Convert old images into file disk
            // Moves each camera's reference image to disk and flags the camera, by the same
            // ImagesRemoved rule as the sections above.
            if (installMode)
            {
                try
                {
                    Trace.WriteLine("INIT CONVERSION TO 3");

                    FxCollection colCameras = new FxCollection(typeof(SpvCamera));
                    colCameras.AddCondition("ImagesRemoved", FxOperator.NotEqual, true);
                    colCameras.GetObjects();

                    if (colCameras.HaveObjects())
                    {
                        SpvCamera[] arr1 = new SpvCamera[colCameras.Objects.Count];
                        colCameras.Objects.CopyTo(arr1, 0);

                        foreach (SpvCamera oldCam in arr1)
                        {
                            // Cameras with no reference image are still cleared and flagged, so
                            // they are not picked up again.
                            if (oldCam.RefImage != null)
                            {
                                oldCam.RefImageFile.SaveImageInDisk(oldCam.RefImage);
                            }

                            SpvCamera updCam = (SpvCamera)oldCam.GetEditClone() as SpvCamera;
                            updCam.RefImage = null;
                            updCam.ImagesRemoved = true;

                            updCam.Save();
                        }
                    }

                    Trace.WriteLine("END CONVERSION");
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("Fail exporting reference images: " + exc.Message);
                }

                // Outside the try block, so it runs on install even when the camera conversion
                // failed.
                CheckUnitsVersionState();
            }



            #endregion

            #region Try to delete temp folders
            // Runs in every mode. It makes sure the video temp folder exists and removes the
            // legacy recording folder once it holds no files.
            try
            {
                string tempFolder = FxFile.GetPathName(FxFileType.VideoFile);

                if (Directory.Exists(tempFolder) == false)
                {
                    Directory.CreateDirectory(tempFolder);
                }

                // delete empty 'SpvLocalRecordingEvent' folder with no content
                string path = Path.Combine(FxFramework.Framework.ApplicationDataPath,
                        "SpvLocalRecordingEvent");

                if (Directory.Exists(path))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(path);

                    // GetFiles only counts top-level files. A folder that still has subfolders
                    // passes this test, but the non-recursive Directory.Delete then throws, and
                    // the exception is only traced.
                    if (dirInfo.GetFiles().Length <= 0)
                    {
                        Directory.Delete(path);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Fail trying to remove empty video o image folder: " + exc.Message);
            }

            #endregion

            // Skipped on install and when cloning. Uses base.InstallMode here, while earlier
            // blocks test the installMode argument.
            if (!base.InstallMode && string.IsNullOrEmpty(saveNotCorruptedData))
            {
                FxCollection colPatrols = new FxCollection(typeof(SpvPatrol));
                colPatrols.GetObjects();

                SpvPatrol[] colPat = new SpvPatrol[colPatrols.Objects.Count];
                colPatrols.Objects.CopyTo(colPat, 0);
                foreach (SpvPatrol pat in colPat)
                {
                    // Patrols left Idle from a previous run are set to Out before the daemon
                    // starts.
                    if (pat.State == (int)SpvPatrolState.Idle)
                    {
                        SpvPatrol patEdit = (SpvPatrol)pat.GetEditClone();
                        patEdit.State = (int)SpvPatrolState.Out;
                        patEdit.Save();
                    }
                }

                // Create patrol daemon that will be used to manage all tasks.
                this.patrolDaemon = new SpvPatrolDaemon();
                // The video download service and the task manager are both handed the same daemon
                // instance, so the daemon must be created first.
                this.remoteVideoDownload = new SpvRemoteVideoDownload(this.patrolDaemon);
                this.taskManager = new SpvTaskManager(this.patrolDaemon);
            }

            #region Login Events Removal
            // In new server installation we must delete all login event that patrol or database compressor
            // has added to the database
            if (base.InstallMode)
            {
                // Every login event is deleted, whoever created it. A failed delete is ignored and
                // the loop goes on.
                FxCollection loginEventsCol = new FxCollection(typeof(FxLoginEvent));
                loginEventsCol.GetObjects();

                if (loginEventsCol.HaveObjects())
                {
                    foreach (FxLoginEvent loginEvent in loginEventsCol.Objects)
                    {
                        try
                        {
                            loginEvent.Delete();
                        }
                        catch { }
                    }
                }
            }
            #endregion

            // A System.Diagnostics BooleanSwitch read from the application configuration. When
            // enabled, all programmer events are deleted in any mode, with each failure traced
            // separately.
            if (new BooleanSwitch("RemoveProgrammerEvents", null).Enabled)
            {
                #region Programmer Events Removal
                FxCollection col = new FxCollection(typeof(FxProgrammerEvent));
                col.GetObjects();

                if (col.HaveObjects())
                {
                    Trace.WriteLine("Delete " + col.Objects.Count + " programmer events");

                    foreach (FxProgrammerEvent pe in col.Objects)
                    {
                        try
                        {
                            pe.Delete();
                        }
                        catch (Exception exc)
                        {
                            Trace.WriteLine("Fail deleting programmer event: " + exc.Message);
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("There are no programmer events to delete");
                }
                #endregion
            }

            // In clone mode the constructor stops here, after CloneDatabase. Upgrade state, tours,
            // upload delegates, supervisor info and the disk check below never run, and
            // lastVersionListRequest stays MaxValue.
            if (!string.IsNullOrEmpty(saveNotCorruptedData))
			{
                CloneDatabase(saveNotCorruptedData);
                return;
			}

			// These steps run in a fixed order, and only when the constructor did not return early
			// to clone the database.
			this.ResetUpgradeState();
			this.RecalculateHaveCriticalVersion();
			this.DoTaskAtMidnight();
			this.StartListeningMonitorTours();
			this.InitalizeMonitorTours();
			// Both the upload delegate and its completion callback are bound to this instance's
			// UploadFile and UploadFileCallback methods.
			this.uploadFileDelegate = new UploadFileDelegate(this.UploadFile);
			this.uploadFileCallback = new AsyncCallback(this.UploadFileCallback);

			if (executionMode == FxExecutionModes.Server)
			{
				// Supervisor info is created only in Server execution mode, so in other modes the
				// field keeps whatever value it had.
				this.supervisorInfo = new SpvSupervisorInfo(true);
			}

			this.CheckFullDiskAnomalyInAllUnits();

			// Setting the request time to MinValue is the last step, so it happens only once all
			// the earlier steps above have run without throwing.
			this.lastVersionListRequest = DateTime.MinValue;
        }
        #endregion
    }
}
