using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.VS;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// The patrol (job 10): the server's patrol daemon (SpvPatrolDaemon) starts a patrol whose schedule is due, the task
	/// manager (SpvTaskManager) runs its tasks against the stand-in unit, the traces are stored and SpvPatrolReport
	/// writes the HTML report of the finished patrol.
	/// </summary>
	public class PatrolTests : IClassFixture<PatrolTests.Servers>
	{
		/// <summary>
		/// Shared by every test in the class, so the unit and patrols that one test registers are
		/// seen by the others; Unit() checks for the unit by name so it is registered once.
		/// </summary>
		public class Servers : IDisposable
		{
			public readonly StandInUnit Unit = new StandInUnit("name=Patrolled serial=PAT-1 password=pw cameras=Gate,Yard days=20");
			public readonly RunningSupervisor Supervisor = new RunningSupervisor();

			public void Dispose()
			{
				this.Supervisor.Dispose();
				this.Unit.Dispose();
			}
		}

		/// <summary>What runs in the server's domain</summary>
		[Serializable]
		public class Job
		{
			public int UnitPort;
			public string PatrolName = "Night round";

			/// <summary>
			/// The VS unit whose video is downloaded in patrol, registered once for the tests that share it; the
			/// permanent patrols of the install just ran (not due).
			/// </summary>
			private void Unit()
			{
				FxCollection units = new FxCollection(typeof(VSUnit));
				units.AddCondition("Name", FxOperator.IsEqualTo, "Patrolled");
				units.GetObjects();
				// Returns when the unit exists. The permanent patrols are then left as the first
				// call set them.
				if (units.HaveObjects())
					return;
				VSUnit unit = new VSUnit();
				unit.Name = "Patrolled";
				unit.RemotePassword = "pw";
				unit.ConfirmRemotePassword = "pw";
				unit.DownloadVideo = SpvDownloadVideoState.DownloadInPatrol;
				unit.InitDownload = DateTime.Now.AddMinutes(-3);
				unit.EndDownload = DateTime.Now.AddMinutes(-2);
				// The download section's choice: camera 2 of the unit
				StandInUnit.SaveUnitDownloadingCamera2(unit, this.UnitPort, "Camera 2");
				FxCollection patrols = new FxCollection(typeof(SpvPatrol));
				patrols.GetObjects();
				// Every patrol stored so far gets LastExecution set to now, so it counts as just
				// run. The daemon's tick in RunDuePatrol then starts only the test's hourly
				// patrol, and the last event found is that patrol's.
				foreach (SpvPatrol permanent in patrols.Objects)
				{
					SpvPatrol edit = (SpvPatrol)permanent.GetEditClone();
					edit.LastExecution = DateTime.Now;
					edit.Save();
				}
			}

			/// <summary>The unit alone, for the tests of the patrol editor</summary>
			public string RegisterUnit()
			{
				Unit();
				// Run wants a string back, but nothing here is checked.
				return "";
			}

			/// <summary>
			/// The unit, and a patrol of every task kind over all units, every hour, as the patrol editor saves them.
			/// </summary>
			public string Setup()
			{
				SpvPatrol patrol = NewPatrol(this.PatrolName, null);
				patrol.VerboseReport = true;
				patrol.Schedule.Frequency = SpvSchedule.SpvScheduleFrequency.one_hour;
				// The patrol editor reads the schedule back while it is edited
				SpvSchedule.SpvScheduleFrequency frequency = patrol.Schedule.Frequency;
				patrol.Save();
				FxCollection tasks = new FxCollection(typeof(SpvTask));
				tasks.GetObjects();
				// Counts every stored task, not only this patrol's; the test expects 5, one per
				// task kind.
				return tasks.Objects.Count + " tasks, " + frequency;
			}

			/// <summary>The unit, and a patrol over all units with the tasks of the kind given (null: every kind), as the patrol editor makes them</summary>
			private SpvPatrol NewPatrol(string name, SpvTaskType? kind)
			{
				Unit();
				SpvPatrol patrol = new SpvPatrol();
				patrol.Name = name;
				// All units, so the patrol covers the Patrolled unit without selecting it.
				patrol.ApplyToAllUnits = true;
				FxCollection tasks = new FxCollection(typeof(SpvTask));
				tasks.GetObjects();
				foreach (SpvTask task in tasks.Objects)
					if (kind == null || task.TaskType == kind)
					{
						SpvPatrolTask patrolTask = new SpvPatrolTask();
						patrolTask.Task = task;
						patrolTask.Patrol = patrol;
						patrol.InsertChildObject(patrolTask);
					}
				return patrol;
			}

			/// <summary>
			/// The daemon's timer tick (oclockTimer_Tick: the due patrols, then their tasks), then the server's thread
			/// runs its message loop until the patrol has ended and its report is written. The patrol event's state,
			/// its traces and its report.
			/// </summary>
			public string RunDuePatrol()
			{
				SpvPatrolDaemon daemon = ((SpvServer)FxFramework.Server).PatrolDaemon;
				// oclockTimer_Tick is private. Calling it by reflection runs one tick now instead
				// of waiting for the daemon's timer.
				typeof(SpvPatrolDaemon).GetMethod("oclockTimer_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(daemon, new object[] { null, EventArgs.Empty });
				FxCollection patrols = new FxCollection(typeof(SpvPatrol));
				patrols.AddCondition("Name", FxOperator.IsEqualTo, this.PatrolName);
				SpvPatrolEvent patrolEvent = null;
				// Gives up after 90 seconds. The patrol advances on the server's thread only while
				// this loop pumps its messages with DoEvents.
				DateTime end = DateTime.Now.AddSeconds(90);
				while (DateTime.Now < end)
				{
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(20);
					FxCollection events = new FxCollection(typeof(SpvPatrolEvent));
					events.GetFullObjects();
					// The last stored event is taken as this patrol's, since the permanent patrols
					// were marked as just run.
					patrolEvent = events.HaveObjects() ? (SpvPatrolEvent)events.Objects[events.Objects.Count - 1] : null;
					// Waits for the closing </HTML> tag, not just the file, so the report read
					// below is complete.
					if (patrolEvent != null && patrolEvent.State != (int)SpvPatrolEventStates.InProgress
						&& File.Exists(patrolEvent.ReportFile.FileName) && File.ReadAllText(patrolEvent.ReportFile.FileName).Contains("</HTML>"))
						break;
				}
				// No event within 90 seconds means the tick started nothing. An event still in
				// progress falls through and reports event ok False.
				if (patrolEvent == null)
					return "no patrol event";
				patrols.GetObjects();
				StringBuilder text = new StringBuilder();
				// Objects[0] assumes one patrol of this name. After its run the hourly patrol
				// should be back to Pending.
				text.Append("patrol pending " + (((SpvPatrol)patrols.Objects[0]).State == (int)SpvPatrolState.Pending) + ", event ok " + (patrolEvent.State == (int)SpvPatrolEventStates.OK) + "\n");
				FxCollection traces = new FxCollection(typeof(SpvPatrolTraceLog));
				traces.AddCondition("OwnerPatrolEvent", FxOperator.IsEqualTo, patrolEvent);
				traces.GetFullObjects();
				if (traces.HaveObjects())
					foreach (SpvPatrolTraceLog trace in traces.Objects)
						text.Append("trace: " + trace.TraceString + "\n");
				text.Append("report:\n");
				if (File.Exists(patrolEvent.ReportFile.FileName))
					text.Append(File.ReadAllText(patrolEvent.ReportFile.FileName));
				return text.ToString();
			}

			/// <summary>
			/// A patrol of the monitoring task over all units, run once, started now and stopped at once (the patrol
			/// section's Start patrol now and Cancel: the server's ExecuteOrStopPatrolNow), then the daemon's timer ticks
			/// for a few seconds. The patrol's events as its events history lists them, and whether it is executing.
			/// </summary>
			public string StartNowAndStop()
			{
				return StartNowAndStop("Stopped round");
			}

			private string StartNowAndStop(string name)
			{
				SpvPatrol patrol = NewPatrol(name, SpvTaskType.Monitoring);
				// Run once, so no schedule makes a later tick start it again; the check is that it
				// is not executing.
				patrol.Schedule.Frequency = SpvSchedule.SpvScheduleFrequency.once;
				patrol.Save();
				SpvServer server = (SpvServer)FxFramework.Server;
				// Started and stopped with no message pumped in between.
				server.ExecuteOrStopPatrolNow(true, patrol);
				server.ExecuteOrStopPatrolNow(false, patrol);
				// Four seconds of pumping give the daemon's timer time to tick, so a patrol
				// restarted against the stop would show as executing.
				DateTime end = DateTime.Now.AddSeconds(4);
				while (DateTime.Now < end)
				{
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(20);
				}
				StringBuilder text = new StringBuilder();
				SpvPatrolEventsHistory history = new SpvPatrolEventsHistory(patrol);
				history.Events.GetFullObjects();
				if (history.Events.HaveObjects())
					foreach (SpvPatrolEvent e in history.Events.Objects)
						text.Append("history: " + e.Description + "\n");
				// Read back from the database. The local patrol still holds the state it was saved
				// with.
				SpvPatrol stored = (SpvPatrol)((FxReference)patrol).GetFullObject();
				text.Append("executing " + (stored.State == (int)SpvPatrolState.Executing));
				return text.ToString();
			}

			/// <summary>
			/// The patrol traces as the patrol section shows them, after a patrol started now and stopped: the last trace
			/// of that patrol selected and Show patrol traces (its filter changed), then the traces the list reads.
			/// </summary>
			public string ShowPatrolTraces()
			{
				StartNowAndStop("Traced round");
				SpvPatrolTraces traces = new SpvPatrolTraces();
				// The count before filtering; a smaller count afterwards shows that the filter
				// changed.
				int all = traces.PatrolTraces.GetObjects().Count;
				SpvPatrolTraceLog selected = null;
				// selected ends as the last listed trace with an owner event; the test expects it
				// to be Traced round's.
				foreach (SpvPatrolTraceLog trace in traces.PatrolTraces.Objects)
					if (trace.OwnerPatrolEvent != null)
						selected = trace;
				// The list viewer listens to the collection's refreshes (and so the collection to its filter)
				((IFxMatrix)traces.PatrolTraces).Refreshed += delegate { };
				traces.PatrolTraces.SelectedRows = new object[] { selected };
				traces.ShowPatrolTraces();
				// One second of pumping (50 × 20 ms) for the filter change to refresh the
				// collection.
				for (int i = 0; i < 50; i++)
				{
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(20);
				}
				StringBuilder text = new StringBuilder((traces.PatrolTraces.GetObjects().Count < all) + "\n");
				foreach (SpvPatrolTraceLog trace in traces.PatrolTraces.Objects)
					text.Append(Equals(trace.OwnerPatrolEvent, selected.OwnerPatrolEvent) + " " + trace.TraceString + "\n");
				return text.ToString();
			}

			/// <summary>
			/// A patrol of the log task over all units started now twice (the patrol section's Start patrol now): the
			/// second run asks the unit for the log from the last line that the first one stored. The second report.
			/// </summary>
			public string LogTwice()
			{
				SpvPatrol patrol = NewPatrol("Log round", SpvTaskType.Log);
				patrol.VerboseReport = true;
				patrol.Save();
				string report = "";
				// The second run starts only after the first has a complete report. So it asks the
				// unit for the log from the line the first run stored.
				for (int run = 1; run <= 2; run++)
				{
					((SpvServer)FxFramework.Server).ExecuteOrStopPatrolNow(true, patrol);
					DateTime end = DateTime.Now.AddSeconds(60);
					while (DateTime.Now < end)
					{
						System.Windows.Forms.Application.DoEvents();
						System.Threading.Thread.Sleep(20);
						SpvPatrolEventsHistory history = new SpvPatrolEventsHistory(patrol);
						history.Events.GetFullObjects();
						// Run n is done when n finished events of this patrol have complete
						// reports.
						int ended = 0;
						DateTime last = DateTime.MinValue;
						if (history.Events.HaveObjects())
							foreach (SpvPatrolEvent e in history.Events.Objects)
								if (e.State != (int)SpvPatrolEventStates.InProgress && File.Exists(e.ReportFile.FileName)
									&& File.ReadAllText(e.ReportFile.FileName).Contains("</HTML>"))
								{
									ended++;
									// Keeps the newest event's report, the second run's once both
									// have ended.
									if (e.InitDateTime > last)
									{
										last = e.InitDateTime;
										report = File.ReadAllText(e.ReportFile.FileName);
									}
								}
						if (ended == run)
							break;
					}
				}
				return report;
			}

			public static string Translate(string key)
			{
				return FxFramework.Framework.Translator.GetLocalizedString(key);
			}
		}

		private readonly Servers servers;

		public PatrolTests(Servers servers)
		{
			this.servers = servers;
		}

		[Fact]
		public void ADuePatrolRunsEachTaskOnTheUnitAndWritesItsReport()
		{
			Job job = new Job { UnitPort = this.servers.Unit.Port };
			// Five tasks, one per task kind the install creates. one_hour is the frequency the
			// editor read back.
			Assert.Equal("5 tasks, one_hour", this.servers.Supervisor.Run(job.Setup));
			string result = this.servers.Supervisor.Run(job.RunDuePatrol);
			Assert.StartsWith("patrol pending True, event ok True\n", result);
			Assert.Contains("trace: Start patrol: Night round\n"
				+ "trace: Execute tasks: Night round, Configuration report, Diagnostic, Log, Monitoring, Video downloading, Patrolled\n"
				+ "trace: Start getting video: Patrolled\n"
				+ "trace: End getting video: Patrolled\n"
				+ "trace: End patrol: Night round\nreport:\n", result);
			// The report: each task kind under its heading, with what it did on the unit, and no error
			foreach (string task in new string[] { "Monitoring", "Video downloading", "Diagnostic", "Configuration report", "Log" })
				Assert.Contains("<H1>Task: " + task + "</H1>", result);
			foreach (string started in new string[] { "status", "video files", "cameras", "configuration", "log" })
				Assert.Contains("[Patrolled]: Start get " + started + " info task</p>", result);
			Assert.Contains("Tasks: <br>\n&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;- Monitoring<br>", result);
			Assert.DoesNotContain("class=\"error\"", result);
			Assert.EndsWith("</HTML>\n", result);
		}

		[Fact]
		public void APatrolStartedNowAndStoppedIsNotStartedAgain()
		{
			Job job = new Job { UnitPort = this.servers.Unit.Port };
			Assert.Equal("history: Patrol execution ends by user: Stopped round\nexecuting False", this.servers.Supervisor.Run(job.StartNowAndStop));
		}

		[Fact]
		public void APatrolsSecondRunGetsTheUnitsLogFromItsLastLine()
		{
			Job job = new Job { UnitPort = this.servers.Unit.Port };
			string result = this.servers.Supervisor.Run(job.LogTwice);
			Assert.Contains("[Patrolled]: Start get log info task</p>", result);
			Assert.DoesNotContain("class=\"error\"", result);
		}

		[Fact]
		public void ShowPatrolTracesListsJustTheSelectedPatrolsTraces()
		{
			Job job = new Job { UnitPort = this.servers.Unit.Port };
			string result = this.servers.Supervisor.Run(job.ShowPatrolTraces);
			Assert.StartsWith("True\n", result);
			Assert.Contains("True End patrol: Traced round\n", result);
			Assert.DoesNotContain("False ", result);
		}

		[Fact]
		public void ThePatrolEditorsUnitFilterOpensItsNodes()
		{
			Job job = new Job { UnitPort = this.servers.Unit.Port };
			this.servers.Supervisor.Run(job.RegisterUnit);
			Assert.Equal("Units by state: True", this.servers.Supervisor.InClient<PatrolsClient>((client, validator) => client.UnitFilterExpanded(validator), 30));
		}

		/// <summary>
		/// The patrol section shows a patrol's tasks (SpvPatrolTasksContentViewer); a task given to another patrol
		/// (its SpvPatrolTask stored) is not added to the tasks shown.
		/// </summary>
		[Fact]
		public void APatrolsTasksViewerShowsNoTaskOfAnotherPatrol()
		{
			Assert.Equal("Monitoring / Monitoring", this.servers.Supervisor.InClient<PatrolsClient>((client, validator) => client.TasksShown(validator), 30));
		}
	}

	/// <summary>supervisorApp's client domain (SpvClient with SpvWinUIManager, logged in as the administrator)</summary>
	public class PatrolsClient : MarshalByRefObject
	{
		/// <summary>
		/// The tasks that the viewer shows for the permanent monitoring patrol, then again after the log task is given
		/// to the permanent video downloading patrol (the relation removed after)
		/// </summary>
		public string TasksShown(FxValidator validator)
		{
			return RunningSupervisor.AsAdministrator(validator, client =>
			{
				FxCollection patrols = new FxCollection(typeof(SpvPatrol));
				patrols.AddCondition("PatrolIsPermanent", FxOperator.IsEqualTo, true);
				patrols.GetObjects();
				FxCollection tasks = new FxCollection(typeof(SpvTask));
				tasks.AddCondition("TaskType", FxOperator.IsEqualTo, SpvTaskType.Log);
				tasks.GetObjects();
				using (SpvPatrolTasksContentViewer viewer = new SpvPatrolTasksContentViewer())
				{
					// As the patrol section prepares the patrol for its view (SpvPatrol.PrepareForView)
					SpvPatrol shown = (SpvPatrol)patrols.Objects[0];
					// Points the selection back to its patrol before it is shown, as
					// PrepareForView does.
					shown.TasksSelection.Patrol = shown;
					viewer.Value = shown.TasksSelection;
					string before = Tasks(viewer);
					SpvPatrolTask other = new SpvPatrolTask();
					// Objects[1] assumes a second permanent patrol exists.
					other.Patrol = (SpvPatrol)patrols.Objects[1];
					other.Task = (SpvTask)tasks.Objects[0];
					other.Insert();
					// Five seconds of pumping for the insert to reach the viewer before its tasks
					// are read again.
					for (DateTime end = DateTime.Now.AddSeconds(5); DateTime.Now < end; Thread.Sleep(20))
						System.Windows.Forms.Application.DoEvents();
					string after = Tasks(viewer);
					// Removed so the permanent patrols keep the tasks the install gave them, for
					// the other tests.
					other.Delete();
					return before + " / " + after;
				}
			});
		}

		/// <summary>
		/// The unit filter of a new patrol's editor (SpvFilterAndSelectionContentViewer): its units by state node opened,
		/// and whether its children replaced the empty node that stood for them
		/// </summary>
		public string UnitFilterExpanded(FxValidator validator)
		{
			return RunningSupervisor.AsAdministrator(validator, client =>
			{
				SpvPatrol patrol = new SpvPatrol();
				using (SpvFilterAndSelectionContentViewer viewer = new SpvFilterAndSelectionContentViewer())
				{
					// As the patrol editor prepares a patrol for its view (SpvPatrol.PrepareForView)
					patrol.UnitsSelection.Patrol = patrol;
					viewer.Value = patrol.UnitsSelection;
					// Index 3 is taken as the units by state node; its text is part of the result.
					FxTreeNode byState = ((FxTreeView)viewer.Controls["treeFilter"]).Nodes[3];
					byState.Expand();
					// A child with a Tag is a real entry; the untagged empty node stood in for the
					// children until expansion.
					return byState.Text + ": " + (byState.Nodes.Count > 0 && byState.Nodes[0].Tag != null);
				}
			});
		}

		private static string Tasks(SpvPatrolTasksContentViewer viewer)
		{
			List<string> names = new List<string>();
			foreach (System.Windows.Forms.Control control in viewer.Controls)
				if (control.Name == "SelectedTasks")
					foreach (FxListViewItem item in ((FxListView)control).Items)
						names.Add(item.Text);
			return string.Join(", ", names.ToArray());
		}

		/// <summary>
		/// A null lease keeps this remote object alive until its domain is unloaded.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
