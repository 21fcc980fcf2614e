using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CymeNix.Framework;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.VS;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// Rules of the Supervisor core (005) that its jobs rest on: where the recorded section starts a day's playback,
	/// unit groups (their members, order, state and the editor's checks), and which events the event list shows through their template.
	/// A Supervisor server installed by the program's loader in a domain of its own.
	/// </summary>
	public class CoreTests : IClassFixture<CoreTests.Installed>
	{
		public class Installed : IDisposable
		{
			public readonly SupervisorDomain Domain = new SupervisorDomain();

			public Installed()
			{
				// Started once for the whole class, so every test shares this database; the prefix
				// each test passes to Run keeps its units and groups apart.
				this.Domain.Host.Start(FxExecutionModes.StandAlone, true, this.Domain.ConnectionString("Supervisor VS"), null, null);
			}

			public void Dispose()
			{
				this.Domain.Dispose();
			}
		}

		private readonly Installed installed;

		public CoreTests(Installed installed)
		{
			this.installed = installed;
		}

		/// <summary>What runs in the Supervisor's domain</summary>
		[Serializable]
		public class Job
		{
			/// <summary>
			/// Put before every name a job stores. The database is shared, so without it Stored
			/// could find another test's group of the same name.
			/// </summary>
			public string Prefix;

			/// <summary>A VS unit as its editor stores it, with one camera, in the state given</summary>
			private static VSUnit AddUnit(string name, SpvUnitStates state)
			{
				VSUnit unit = new VSUnit();
				unit.Name = name;
				unit.RemotePassword = "secret";
				unit.ConfirmRemotePassword = "secret";
				StandInUnit.AddPrimaryAddress(unit, "127.0.0.1:1");
				// The state is set before Save, so the stored unit already carries it.
				unit.SetState(state, true);
				unit.Save();
				VSCamera camera = new VSCamera();
				camera.Unit = unit;
				camera.Name = name + " camera";
				camera.IdInUnit = 1;
				camera.Save();
				// The unit as stored is handed back rather than the one built here; conditions and
				// members below refer to it.
				return (VSUnit)((FxReference)unit).GetFullObject();
			}

			private static VSCamera CameraOf(VSUnit unit)
			{
				FxCollection cameras = new FxCollection(typeof(VSCamera));
				cameras.AddCondition("Unit", FxOperator.Equal, unit);
				cameras.GetObjects();
				// AddUnit gives each unit exactly one camera, so the first found is that camera.
				return (VSCamera)cameras.Objects[0];
			}

			/// <summary>A group as SpvUnitGroup's editor fills it: the units chosen (in their order) and the cameras of some</summary>
			private static SpvUnitGroup NewGroup(string name, VSUnit[] units, VSUnit[] withCamera)
			{
				SpvUnitGroup group = new SpvUnitGroup();
				group.Name = name;
				// The editor fills both the selection and the child rows, and they are kept alike
				// here.
				group.UnitsSelection.SelectedUnits = new List<SpvSingleUnit>(units);
				for (int i = 0; i < units.Length; i++)
				{
					SpvUnitGroupSingleUnit member = new SpvUnitGroupSingleUnit();
					member.UnitGroup = group;
					member.Unit = units[i];
					// Order numbers are 1-based and follow the array. Stored expects the members
					// back in this order, not by name or state.
					member.OrderNumber = i + 1;
					group.InsertChildObject(member);
				}
				foreach (VSUnit unit in withCamera)
				{
					SpvUnitGroupCamera camera = new SpvUnitGroupCamera();
					camera.UnitGroup = group;
					camera.Camera = CameraOf(unit);
					group.InsertChildObject(camera);
				}
				return group;
			}

			private static string Message(FxException e)
			{
				// The texts are compared with those of exceptions built from the same keys, so the
				// match holds whatever text a key resolves to.
				return e == null ? "valid" : e.Message == new FxException("!strExceptionEmptyGroup").Message ? "empty group"
					: e.Message == new FxException("!strExceptionNoCameraInUnitGroup").Message ? "a unit without camera" : e.Message;
			}

			private static string Stored(string name)
			{
				FxCollection groups = new FxCollection(typeof(SpvUnitGroup));
				groups.AddCondition("Name", FxOperator.Equal, name);
				groups.GetObjects();
				SpvUnitGroup group = (SpvUnitGroup)((FxReference)(FxDBObject)groups.Objects[0]).GetFullObject();
				// As the unit tree lists the group's units (SpvUnitGroup.GetChildren)
				FxCollection members = new FxCollection(typeof(SpvUnitGroupSingleUnit));
				members.AddCondition("UnitGroup", FxOperator.Equal, group);
				members.GetObjects();
				List<string> names = new List<string>();
				foreach (SpvUnitGroupSingleUnit member in members.Objects)
					names.Add(((FxDBObject)member.Unit.GetFullObject()).Name);
				// The state is cast to SpvUnitStates so it prints by name: Ok, Anomaly and Fail
				// among the members give "Fail".
				return (SpvUnitStates)group.State + ": " + string.Join(", ", names.ToArray());
			}

			public string Groups()
			{
				VSUnit north = AddUnit(this.Prefix + "North", SpvUnitStates.Ok);
				VSUnit south = AddUnit(this.Prefix + "South", SpvUnitStates.Anomaly);
				VSUnit east = AddUnit(this.Prefix + "East", SpvUnitStates.Fail);
				StringBuilder text = new StringBuilder();
				// The editor's checks: no unit, or a chosen unit none of whose cameras is chosen
				text.Append(Message(NewGroup(this.Prefix + "Empty", new VSUnit[0], new VSUnit[0]).Validate(false)) + "; ");
				text.Append(Message(NewGroup(this.Prefix + "Half", new VSUnit[] { north, south }, new VSUnit[] { north }).Validate(false)) + "; ");
				// The order is neither by name nor by state, so a kept order shows in the stored
				// list.
				SpvUnitGroup group = NewGroup(this.Prefix + "Gates", new VSUnit[] { south, north, east }, new VSUnit[] { south, north, east });
				text.Append(Message(group.Validate(false)) + "\n");
				// Only the valid group is saved; the other two never reach the database.
				group.Save();
				// The members in their order; the group's state the worst of theirs
				text.Append(Stored(this.Prefix + "Gates") + "\n");
				return text.ToString();
			}

			/// <summary>
			/// The event list shows an event through its template (SpvTemplateEvents) when ShowTypeAs says so: ObjectSelector
			/// asks it for the event's own type
			/// </summary>
			public string Templates()
			{
				StringBuilder text = new StringBuilder();
				// SpvVAVEventWithImages and SpvVAVEvent both appear, so a template for the
				// subclass shows it is not granted to its base as well.
				foreach (Type type in new Type[] { typeof(SpvUnitWarningEvent), typeof(SpvLoginEvent), typeof(SpvVAVEventWithImages), typeof(SpvReportEvent),
					typeof(SpvVAVEvent), typeof(SpvCameraEvent), typeof(FxEvent) })
					text.Append(type.Name + " " + (SpvTemplateEvents.ShowTypeAs(type) ? "template" : "plain") + "; ");
				return text.ToString();
			}

			/// <summary>
			/// Where SpvRecordedSection starts the playback of a day (SpvRecordedVideoDayData.GetFirstSequence on the interval
			/// list): camera 1 recorded 10:00-10:30 and 12:00-12:05, camera 2 not at all
			/// </summary>
			public string FirstSequence()
			{
				VSUnit unit = AddUnit(this.Prefix + "Recorder", SpvUnitStates.Ok);
				FxReference camera = CameraOf(unit);
				// A reference that only names row 0 of the data; that row is left all None.
				FxReference other = new FxReference(typeof(VSCamera), -5);
				SpvRecordedVideoDayData day = new SpvRecordedVideoDayData();
				// Rows of DayVideoData follow CameraId. The camera sits second, so the lookup has
				// to find its row by reference rather than take row 0.
				day.CameraId = new FxReference[] { other, camera };
				// One entry per minute of the day: 24 * 60 = 1440 per camera.
				day.DayVideoData = new SpvRecordedVideoType[2, 24 * 60];
				day.HaveVmdData = new int[] { 0, 0 };
				for (int minute = 10 * 60; minute < 10 * 60 + 30; minute++)
					day.DayVideoData[1, minute] = minute < 10 * 60 + 20 ? SpvRecordedVideoType.Continuous : SpvRecordedVideoType.Alarm;
				for (int minute = 12 * 60; minute < 12 * 60 + 5; minute++)
					day.DayVideoData[1, minute] = SpvRecordedVideoType.Event;
				DateTime date = new DateTime(2024, 3, 2);
				List<string> starts = new List<string>();
				foreach (string time in new string[] { "10:25", "11:00", "12:04", "13:00", "00:00" })
					starts.Add(time + "→" + day.GetFirstSequence(date + TimeSpan.Parse(time), camera).ToString("HH:mm"));
				// A camera with no recorded minute keeps the time asked.
				starts.Add("other camera 10:25→" + day.GetFirstSequence(date + TimeSpan.Parse("10:25"), other).ToString("HH:mm"));
				return string.Join(", ", starts.ToArray());
			}
		}

		private string Run(Func<Job, Func<string>> method, string prefix)
		{
			// A new Job per call carries the test's prefix. The delegate bound to it is what the
			// Supervisor's domain runs, and only its string comes back.
			return this.installed.Domain.Host.Run(method(new Job { Prefix = prefix }));
		}

		[Fact]
		public void TheRecordedSectionStartsADayAtTheSequenceOfTheTimeChosen()
		{
			Assert.Equal("10:25→10:00, 11:00→12:00, 12:04→12:00, 13:00→13:00, 00:00→10:00, other camera 10:25→10:25", this.Run(j => j.FirstSequence, "fs "));
		}

		[Fact]
		public void AUnitGroupKeepsItsMembersInOrderWithTheWorstStateAndTheEditorsChecks()
		{
			Assert.Equal("empty group; a unit without camera; valid\n"
				+ "Fail: ug South, ug North, ug East\n", this.Run(j => j.Groups, "ug "));
		}

		[Fact]
		public void TheEventListShowsEachKindOfEventThroughItsTemplateAndNoBaseClass()
		{
			Assert.Equal("SpvUnitWarningEvent template; SpvLoginEvent template; SpvVAVEventWithImages template; SpvReportEvent template; "
				+ "SpvVAVEvent plain; SpvCameraEvent plain; FxEvent plain; ", this.Run(j => j.Templates, "tp "));
		}
	}
}
