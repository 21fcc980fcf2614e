using System;
using System.Drawing;
using System.Threading;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;
using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.VS;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// Video (jobs 6, 7, 8) through the Supervisor's own code (SpvSessionConnection, VSConnection, the VS video streams
	/// and AxVideoViewer, played by the VideoViewer stand-in of stubs/VideoViewer) against the stand-in unit.
	/// </summary>
	public class VideoTests : IClassFixture<VideoTests.Connected>
	{
		/// <summary>The stand-in unit and the Supervisor server of UnitTests, with the unit added and connected</summary>
		public class Connected : UnitTests.StandIn
		{
			public readonly string ConnectError;

			public Connected()
			{
				this.ConnectError = this.Server.AddUnitAndConnect(UnitTests.UnitName, "127.0.0.1:" + this.Port, UnitTests.Password);
			}
		}

		/// <summary>What runs in the server's domain: a session connected to the unit, as a user's client has</summary>
		[Serializable]
		public class Job
		{
			public string Address;
			public int Camera;
			public DateTime Time;

			private SpvSessionConnection Connect(out FxReference camera)
			{
				// Copied to locals so the closures below capture these values, not the job itself.
				int id = this.Camera;
				string address = this.Address;
				SpvSession session = (SpvSession)FxFramework.Server.Invoke(new Func<SpvSession>(() =>
				{
					FxValidator validator = new FxValidator();
					return (SpvSession)validator.GetSession(typeof(SpvSession), validator.GetUserList()[0], string.Empty, true);
				}));
				VSUnit unit = (VSUnit)FxFramework.Server.Invoke(new Func<VSUnit>(() =>
				{
					FxCollection units = new FxCollection(typeof(VSUnit));
					units.GetObjects();
					return (VSUnit)units.SearchObject("Name", FxOperator.Equal, UnitTests.UnitName);
				}));
				SpvSessionConnection connection = session.Connect(unit, address, 5000, false, false);
				// Waits up to 150 x 200 ms = 30 s for Connected, reading the state on the server's
				// side. If it times out, the camera lookup still runs, and the failure shows up in
				// the job's result instead.
				for (int i = 0; i < 150 && !(bool)FxFramework.Server.Invoke(new Func<bool>(() => connection.State == SpvConnectionStates.Connected)); i++)
					Thread.Sleep(200);
				camera = (FxReference)FxFramework.Server.Invoke(new Func<FxReference>(() =>
				{
					FxCollection cameras = new FxCollection(typeof(VSCamera));
					cameras.AddCondition("Unit", FxOperator.Equal, unit);
					cameras.GetObjects();
					// The explicit conversion from SpvCamera gives the reference that the stream
					// calls take.
					return (FxReference)(SpvCamera)cameras.SearchObject("IdInUnit", FxOperator.Equal, id);
				}));
				return connection;
			}

			/// <summary>A live stream played in a viewer as SpvVideoFrameHolderContentViewer does: what the viewer was asked</summary>
			public string PlayLive()
			{
				FxReference camera;
				ISpvVideoStream stream = this.Connect(out camera).GetLiveVideoStream(camera);
				return (string)FxFramework.Server.Invoke(new Func<string>(() =>
				{
					// The stream decides the viewer type. The viewer is created, asked and
					// disposed on the server's side within one Invoke.
					AxVideoViewer viewer = (AxVideoViewer)Activator.CreateInstance(stream.ViewerType);
					stream.AddViewer(viewer);
					stream.Speed = 1;
					string played = viewer.Host + ":" + viewer.Port + " camera " + viewer.Camera + (viewer.IsLive ? " live" : "");
					// The viewer is detached from the stream before it is disposed, and the text
					// is built before either step.
					stream.RemoveViewer(viewer, null);
					viewer.Dispose();
					return played;
				}));
			}

			/// <summary>Recorded video of the time asked for, then played: the time of the viewer's frame, then its speed</summary>
			public string PlayRecorded()
			{
				FxReference camera;
				DateTime time = this.Time;
				ISpvVideoStream stream = this.Connect(out camera).GetRecordedVideoStream(camera, SpvRecordedVideoType.Continuous, time, 0, 0, 0);
				return (string)FxFramework.Server.Invoke(new Func<string>(() =>
				{
					AxVideoViewer viewer = (AxVideoViewer)Activator.CreateInstance(stream.ViewerType);
					stream.AddViewer(viewer);
					// Speed is set before and after the positions are changed: first the frame at
					// the asked time is shown, then playback starts.
					stream.Speed = (int)SpvVideoStreamSpeed.Forward;
					// That frame is shown; then Play, as the playback palette does (DoPlay)
					stream.StartPosition = 1;
					stream.EndPosition = -1;
					stream.Speed = (int)SpvVideoStreamSpeed.Forward;
					// Only the minute is compared, so the seconds between setting Time and the
					// frame shown don't matter.
					string played = viewer.CurrentTime.ToString("yyyy-MM-dd HH:mm") + " camera " + viewer.Camera + " speed " + viewer.Speed + " " + stream.CurrentFrameDate.ToString("yyyy-MM-dd HH:mm");
					stream.RemoveViewer(viewer, null);
					viewer.Dispose();
					return played;
				}));
			}

			/// <summary>
			/// The day data of the recorded video section (SpvRecordedSection.GetDayData → BeginGetIntervalList): per camera,
			/// its vmd flag and the minutes of continuous recording, of events and of alarms
			/// </summary>
			public string DayData()
			{
				FxReference camera;
				SpvSessionConnection connection = this.Connect(out camera);
				DateTime day = this.Time;
				// Polls for up to 30 s (150 x 200 ms) for the interval list before ending the
				// call.
				IAsyncResult result = connection.BeginGetIntervalList(day.Year, day.Month, day.Day, null, null);
				for (int i = 0; i < 150 && !result.IsCompleted; i++)
					Thread.Sleep(200);
				SpvRecordedVideoDayData data = connection.EndGetIntervalList(result);
				return (string)FxFramework.Server.Invoke(new Func<string>(() =>
				{
					string text = "";
					for (int row = 0; row < data.CameraId.Length; row++)
					{
						int[] minutes = new int[3];
						// The second dimension holds the day's minutes (1440 in the test). A
						// minute is counted once per kind whose flag it carries, so one minute can
						// add to several totals. For example, twelve two-minute events give
						// "events 24".
						for (int minute = 0; minute < data.DayVideoData.GetLength(1); minute++)
							for (int kind = 0; kind < 3; kind++)
								if ((data.DayVideoData[row, minute] & new SpvRecordedVideoType[] { SpvRecordedVideoType.Continuous, SpvRecordedVideoType.Event, SpvRecordedVideoType.Alarm }[kind]) != 0)
									minutes[kind]++;
						text += "camera " + ((SpvCamera)data.CameraId[row].GetExcerpt(typeof(SpvCamera))).IdInUnit + " vmd " + data.HaveVmdData[row]
							+ ": continuous " + minutes[0] + ", events " + minutes[1] + ", alarms " + minutes[2] + "\n";
					}
					return text;
				}));
			}

			/// <summary>
			/// The unit's branch of the live tree (SpvSingleUnit.GetChildren, after the information panel showed the name of
			/// its tour) and which children the grid plays when dropped (SpvVideoFrameHolderContentViewer.OnDragDrop)
			/// </summary>
			public string TreeBranch()
			{
				FxReference camera;
				this.Connect(out camera);
				return (string)FxFramework.Server.Invoke(new Func<string>(() =>
				{
					FxCollection units = new FxCollection(typeof(VSUnit));
					units.GetObjects();
					VSUnit unit = (VSUnit)units.SearchObject("Name", FxOperator.Equal, UnitTests.UnitName);
					// The tour not read yet: the panel reads only its name
					FxFramework.Framework.FrameworkCache.RemoveFxObject(unit.VideoTour.GetObject());
					unit.VideoTour.GetDBObject();
					string text = "";
					foreach (IFxNode node in unit.GetChildren())
						text += node.GetType().Name + (node.GetDragObject() == node ? " played" : "") + "\n";
					return text;
				}));
			}

			/// <summary>The names of the recorded video timeline's rows, as CamerasViewer reads them: alarm, event and time-lapse recordings</summary>
			public string TimelineRows()
			{
				string text = "";
				foreach (SpvRecordedVideoType kind in new SpvRecordedVideoType[] { SpvRecordedVideoType.Alarm, SpvRecordedVideoType.Event, SpvRecordedVideoType.TimeLaps })
					text += FxFramework.Framework.Translator.GetLocalizedString(CymeNix.Framework.Reflection.FxEnumInfo._GetValueLabel(kind)) + "\n";
				return text;
			}

			public bool ZoomIn()
			{
				FxReference camera;
				// The 3 is the action's parameter. ADomeActionReachesTheUnit expects it back as
				// "param=3" for camera 1.
				this.Connect(out camera).SendDomeAction(DomeActions.ZoomIn, 3, camera);
				return true;
			}
		}

		/// <summary>What runs in the domain of a running server (not in install mode: its remote video download runs)</summary>
		[Serializable]
		public class Download
		{
			public int UnitPort;
			public DateTime From;

			/// <summary>
			/// Camera 2 of a unit downloaded for two minutes as the download section's Get now does (the camera chosen,
			/// DownloadVideo, SpvClient.GetRemoteVideo); the server's loop runs until the video event is stored. Its times
			/// and its video file read back: the frames and the time of a frame.
			/// </summary>
			public string GetNow()
			{
				VSUnit unit = new VSUnit();
				unit.Name = "Downloaded";
				unit.RemotePassword = "pw";
				unit.ConfirmRemotePassword = "pw";
				SpvDownloadCamera download = StandInUnit.SaveUnitDownloadingCamera2(unit, this.UnitPort, "Yard");
				FxValidator validator = new FxValidator();
				SpvSession session = (SpvSession)validator.GetSession(typeof(SpvSession), validator.GetUserList()[0], string.Empty, true);
				session.DownloadVideo(download.Unit, (int)SpvDownloadVideoState.GetNow, false, this.From, this.From.AddMinutes(2));
				session.GetTask(SpvTaskType.VideoDownloading, download.Unit, null, DateTime.MinValue, DateTime.MinValue, null, "Administrator");
				FxCollection events = new FxCollection(typeof(SpvLocalRecordingEvent));
				// Gives the server loop up to 90 s to store the event. DoEvents runs this thread's
				// messages, and each pass reads a new collection so objects stored meanwhile are
				// seen.
				for (DateTime end = DateTime.Now.AddSeconds(90); DateTime.Now < end && !events.HaveObjects(); )
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(20);
					events = new FxCollection(typeof(SpvLocalRecordingEvent));
					events.GetFullObjects();
				}
				if (!events.HaveObjects())
					return "no video event";
				SpvLocalRecordingEvent video = (SpvLocalRecordingEvent)events.Objects[0];
				byte[] avi = System.IO.File.ReadAllBytes(video.VideoFile.FileName);
				int frames = 0;
				// Counts "00dc" video chunks whose data, after the 4-byte id and 4-byte size,
				// starts with the JPEG start marker FF D8. So it counts one per stored JPEG frame.
				for (int i = 0; i + 4 < avi.Length; i++)
					if (avi[i] == '0' && avi[i + 1] == '0' && avi[i + 2] == 'd' && avi[i + 3] == 'c' && avi[i + 8] == 0xFF && avi[i + 9] == 0xD8)
						frames++;
				// The first four bytes of an AVI file read "RIFF".
				return "camera " + ((SpvCamera)video.Camera.GetFullObject()).IdInUnit + " " + video.StartTime.ToString("HH:mm:ss") + "-" + video.EndTime.ToString("HH:mm:ss")
					+ ": " + System.Text.Encoding.ASCII.GetString(avi, 0, 4) + " " + frames + " frames, " + BitConverter.ToInt32(avi, 32) / 1000 + " ms a frame";
			}
		}

		private readonly Connected unit;

		public VideoTests(Connected unit)
		{
			this.unit = unit;
			// An empty error means the fixture added and connected the unit. Every test here
			// depends on that.
			Assert.Equal("", unit.ConnectError);
		}

		private Job NewJob(int camera)
		{
			return new Job { Address = "127.0.0.1:" + this.unit.Port, Camera = camera };
		}

		[Fact]
		public void TheLiveStreamGivesItsViewerTheUnitPortAndCamera()
		{
			Assert.Equal("127.0.0.1:8554 camera 02 live", this.unit.Domain.Host.Run(new Func<string>(this.NewJob(2).PlayLive)));
		}

		[Fact]
		public void RecordedPlaybackStartsAtTheTimeAskedFor()
		{
			Job job = this.NewJob(3);
			job.Time = DateTime.Now.AddHours(-2);
			string minute = job.Time.ToString("yyyy-MM-dd HH:mm");
			Assert.Equal(minute + " camera 03 speed 1 " + minute, this.unit.Domain.Host.Run(new Func<string>(job.PlayRecorded)));
		}

		[Fact]
		public void TheDayDataOfRecordedVideoHoldsEachCamerasMinutes()
		{
			Job job = this.NewJob(1);
			job.Time = DateTime.Today.AddDays(-1);
			// A whole day recorded, a motion event of two minutes every two hours, an alarm of three minutes
			Assert.Equal("camera 1 vmd 1: continuous 1440, events 24, alarms 3\ncamera 2 vmd 1: continuous 1440, events 24, alarms 3\n"
				+ "camera 3 vmd 1: continuous 1440, events 24, alarms 3\n", this.unit.Domain.Host.Run(new Func<string>(job.DayData)));
		}

		[Fact]
		public void ADownloadedSequenceComesBackAsTheVideoOfAnEvent()
		{
			using (StandInUnit standIn = new StandInUnit("name=Downloaded password=pw cameras=Gate,Yard"))
			using (RunningSupervisor supervisor = new RunningSupervisor())
			{
				DateTime from = DateTime.Now.AddMinutes(-4);
				// Truncated to a whole minute so the sequence boundaries fall on from and the
				// expected times print with :00. Starting 4 minutes back, the range from..from+3
				// minutes has already passed.
				from = from.AddSeconds(-from.Second).AddMilliseconds(-from.Millisecond);
				Download download = new Download { UnitPort = standIn.Port, From = from };
				// The unit lists the sequences of a minute from the first to the last minute asked for, both included: 60 frames each, one a second
				Assert.Equal("camera 2 " + from.ToString("HH:mm:ss") + "-" + from.AddMinutes(3).ToString("HH:mm:ss") + ": RIFF 180 frames, 1000 ms a frame",
					supervisor.Run(download.GetNow));
			}
		}

		[Fact]
		public void TheLiveTreeListsAUnitsCamerasDevicesAndTourToPlay()
		{
			Assert.Equal("VSCamera played\nVSCamera played\nVSCamera played\nVSInput\nVSInput\nVSOutput\nVSOutput\nSpvTour played\n",
				this.unit.Domain.Host.Run(new Func<string>(this.NewJob(1).TreeBranch)));
		}

		[Fact]
		public void TheTimelineNamesEachKindOfRecordingOnce()
		{
			// The kinds have other names for the same values (TimeLaps, Continuous...): each row shows one name, not a list of them
			Assert.Equal("Alarm\nEvent\nTime lapse\n", this.unit.Domain.Host.Run(new Func<string>(this.NewJob(1).TimelineRows)));
		}

		[Fact]
		public void ADomeActionReachesTheUnit()
		{
			this.unit.Domain.Host.Run(new Func<bool>(this.NewJob(1).ZoomIn));
			string state = null;
			// The assignment inside the condition keeps the last state read, so the assert below
			// reports it even after the 10 s (50 x 200 ms) run out.
			for (int i = 0; i < 50 && !(state = this.unit.State()).Contains("dome.last: zoom_in cam=1"); i++)
				Thread.Sleep(200);
			Assert.Contains("dome.last: zoom_in cam=1 param=3", state);
		}

		/// <summary>A job of LiveClient, in supervisorApp's client of a running server, on a stand-in unit of two cameras</summary>
		internal static string InLiveClient(Func<LiveClient, FxValidator, int, string> job)
		{
			using (StandInUnit standIn = new StandInUnit("name=Live password=pw cameras=Gate,Yard"))
			using (RunningSupervisor supervisor = new RunningSupervisor())
				return supervisor.InClient<LiveClient>((client, validator) => job(client, validator, standIn.Port), 120);
		}

		/// <summary>
		/// The live section connected, its grid made 2x2 (cells Gate, Yard): the cell clicked becomes the section's selected stream,
		/// the one that the photo, calibration and dome controls act on: the second cell's, then the first's again
		/// </summary>
		[Fact]
		public void ACellClickedInTheLiveGridBecomesTheSectionsSelectedStream()
		{
			Assert.Equal("Yard Gate", InLiveClient((client, validator, port) => client.ClickCells(validator, port)));
		}

		/// <summary>The recorded section connected: its tree, in the framework's tree viewer, lists the unit's cameras under it</summary>
		[Fact]
		public void TheRecordedVideoTreeListsTheUnitsCameras()
		{
			Assert.Equal("Live: Gate, Yard", InLiveClient((client, validator, port) => client.RecordedTree(validator, port)));
		}
	}

	/// <summary>supervisorApp's client domain (SpvClient with SpvWinUIManager, logged in as the administrator) and its sections of a unit</summary>
	public class LiveClient : MarshalByRefObject
	{
		/// <summary>Runs this thread's messages until the condition holds, for up to the seconds given</summary>
		internal static bool PumpUntil(Func<bool> condition, int seconds)
		{
			// The thread sleeps between passes, not before the first check. The condition is
			// checked once more on return, so one that became true right at the deadline still
			// counts.
			for (DateTime end = DateTime.Now.AddSeconds(seconds); !condition() && DateTime.Now < end; Thread.Sleep(50))
				System.Windows.Forms.Application.DoEvents();
			return condition();
		}

		/// <summary>
		/// The stand-in unit added, its LAN address its connection address (SpvRoot.GetSelectedIpAddress), connected as the main
		/// window connects it (SpvClient.BeginConnect, EndConnect); the job run once its status (cameras, SIP port) is stored
		/// </summary>
		private static string Connected(FxValidator validator, int port, Func<SpvClientConnection, string> job)
		{
			return RunningSupervisor.AsAdministrator(validator, client =>
			{
				VSUnit unit = new VSUnit();
				unit.Name = "Live";
				unit.RemotePassword = "pw";
				unit.ConfirmRemotePassword = "pw";
				StandInUnit.AddPrimaryAddress(unit, "127.0.0.1:" + port);
				unit.Save();
				FxReference reference = (FxReference)(FxDBObject)unit;
				SpvSingleUnit cached = (SpvSingleUnit)reference.GetFullObject();
				cached.ConnectionAddress = "127.0.0.1:" + port;
				using (SpvClientConnection connection = client.EndConnect(client.BeginConnect(reference, cached.ConnectionAddress, 5000, false, false, null, null)))
				{
					if (!PumpUntil(() => connection.State == SpvConnectionStates.Connected && cached.GetCameras().Objects.Count == 2 && cached.SoundSIPPort > 0, 60))
						return "not connected: " + connection.State + " " + cached.GetCameras().Objects.Count + " cameras, SIP port " + cached.SoundSIPPort;
					return job(connection);
				}
			});
		}

		private static string Camera(ISpvVideoStream stream)
		{
			return stream == null ? "none" : ((SpvCamera)stream.Camera.GetExcerpt(typeof(SpvCamera))).Name;
		}

		/// <summary>
		/// The live section shown (PlayLive), its 2x2 button, then a click on the first row's second cell, then on its first
		/// (what FxGridContentViewer's item viewers do on a click: the grid's selected position); the camera of the photo
		/// controls' stream after each click
		/// </summary>
		public string ClickCells(FxValidator validator, int port)
		{
			return Connected(validator, port, connection =>
			{
				using (SpvLiveSection section = new SpvLiveSection())
				{
					section.ClientConnection = connection;
					section.PlayLive();
					section.GridAndVideo.LiveToolbarsControls.VideoQuadsControl.Grid2x2();
					SpvLiveVideoGrid grid = section.GridAndVideo.LiveVideoGrid;
					// Items is indexed [column, row], as the Point(x, y) positions below are. Both
					// cells of the first row must hold a stream before the clicks, or the selected
					// stream would read "none".
					if (!PumpUntil(() => ((SpvVideoFrameHolder)grid.Items[0, 0]).VideoStream != null && ((SpvVideoFrameHolder)grid.Items[1, 0]).VideoStream != null, 30))
						return "no video in the cells";
					string selected = "";
					foreach (Point cell in new Point[] { new Point(1, 0), new Point(0, 0) })
					{
						// Setting the grid's selected position is what a cell's item viewer does
						// on a click. The photo controls' stream is read right after each one.
						grid.SelectedPosition = cell;
						selected += " " + Camera(section.DomeAndPhotoControls.LocalPhotoControls.VideoStream);
					}
					return selected.Trim();
				}
			});
		}

		/// <summary>
		/// The recorded section given the connection as the main window gives it; its date and camera selector in the viewer
		/// that the section's window shows it in, whose tree (FxTreeContentViewer) expands its root: the root and its children
		/// </summary>
		public string RecordedTree(FxValidator validator, int port)
		{
			return Connected(validator, port, connection =>
			{
				using (SpvRecordedSection section = new SpvRecordedSection())
				{
					section.ClientConnection = connection;
					FxClassInfo selector = FxFramework.Client.Reflector.GetClassInfo(typeof(SpvRecordedVideoDateAndCameraSelector));
					using (FxObjectViewer viewer = (FxObjectViewer)FxFramework.Client.UiManager.GetNewObjectViewer(FxViewerStyle.View, selector, true, null, true))
					{
						viewer.Value = new object[] { section.DateAndCameraSelector };
						// The wrapped tree property's content viewer holds the tree view as its
						// first control.
						FxTreeView tree = (FxTreeView)((FxTreeContentViewer)((IFxWrappedPropertyViewer)viewer.GetPropertyViewer("Tree")).Content).Controls[0];
						string children = "";
						foreach (FxTreeNode node in tree.Nodes[0].Nodes)
							children += (children.Length == 0 ? "" : ", ") + node.Text;
						// For example, "Live: Gate, Yard": the root's text, then its children's
						// texts separated by commas.
						return tree.Nodes[0].Text + ": " + children;
					}
				}
			});
		}

		/// <summary>
		/// The live section's sound controls (given the unit by the section) call the unit, the audio traces on (FxTraces.TraceAudio):
		/// the address that the linphonec stand-in answers it is contacting
		/// </summary>
		public string Call(FxValidator validator, int port)
		{
			return Connected(validator, port, connection =>
			{
				System.IO.StringWriter traces = new System.IO.StringWriter();
				// The traces are collected in memory so the address being contacted can be
				// searched for afterwards.
				System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(traces));
				FxFramework.Traces.TraceAudio = true;
				using (SpvLiveSection section = new SpvLiveSection())
				{
					section.ClientConnection = connection;
					section.TreeAndInformation.SoundControl.Call();
					PumpUntil(() => traces.ToString().Contains("Audio stream established"), 20);
					// Captures the address that follows "Contacting" up to the next whitespace.
					System.Text.RegularExpressions.Match contacting = System.Text.RegularExpressions.Regex.Match(traces.ToString(), @"Contacting (\S+)");
					// With no match, the whole trace text is returned so a failing assert shows
					// what was traced.
					return contacting.Success ? contacting.Groups[1].Value : traces.ToString();
				}
			});
		}

		/// <summary>
		/// A null lease keeps this remoted object alive for as long as its domain is, however long
		/// a job runs.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
