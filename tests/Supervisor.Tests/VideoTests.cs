using System;
using System.Threading;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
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
				for (int i = 0; i < 150 && !(bool)FxFramework.Server.Invoke(new Func<bool>(() => connection.State == SpvConnectionStates.Connected)); i++)
					Thread.Sleep(200);
				camera = (FxReference)FxFramework.Server.Invoke(new Func<FxReference>(() =>
				{
					FxCollection cameras = new FxCollection(typeof(VSCamera));
					cameras.AddCondition("Unit", FxOperator.Equal, unit);
					cameras.GetObjects();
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
					AxVideoViewer viewer = (AxVideoViewer)Activator.CreateInstance(stream.ViewerType);
					stream.AddViewer(viewer);
					stream.Speed = 1;
					string played = viewer.Host + ":" + viewer.Port + " camera " + viewer.Camera + (viewer.IsLive ? " live" : "");
					stream.RemoveViewer(viewer, null);
					viewer.Dispose();
					return played;
				}));
			}

			/// <summary>Recorded video of the time asked for, played forward: the time of the viewer's frame, then its speed</summary>
			public string PlayRecorded()
			{
				FxReference camera;
				DateTime time = this.Time;
				ISpvVideoStream stream = this.Connect(out camera).GetRecordedVideoStream(camera, SpvRecordedVideoType.Continuous, time, 0, 0, 0);
				return (string)FxFramework.Server.Invoke(new Func<string>(() =>
				{
					AxVideoViewer viewer = (AxVideoViewer)Activator.CreateInstance(stream.ViewerType);
					stream.AddViewer(viewer);
					stream.Speed = (int)SpvVideoStreamSpeed.Forward;
					string played = viewer.CurrentTime.ToString("yyyy-MM-dd HH:mm") + " camera " + viewer.Camera + " speed " + viewer.Speed + " " + stream.CurrentFrameDate.ToString("yyyy-MM-dd HH:mm");
					stream.RemoveViewer(viewer, null);
					viewer.Dispose();
					return played;
				}));
			}

			public bool ZoomIn()
			{
				FxReference camera;
				this.Connect(out camera).SendDomeAction(DomeActions.ZoomIn, 3, camera);
				return true;
			}
		}

		private readonly Connected unit;

		public VideoTests(Connected unit)
		{
			this.unit = unit;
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
		public void ADomeActionReachesTheUnit()
		{
			this.unit.Domain.Host.Run(new Func<bool>(this.NewJob(1).ZoomIn));
			string state = null;
			for (int i = 0; i < 50 && !(state = this.unit.State()).Contains("dome.last: zoom_in cam=1"); i++)
				Thread.Sleep(200);
			Assert.Contains("dome.last: zoom_in cam=1 param=3", state);
		}
	}
}
