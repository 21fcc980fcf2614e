using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.VS;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// The monitors (job 9): the server tells TV monitor controllers (the stand-in's monitor pages) what to show.
	/// </summary>
	public class MonitorTests : IClassFixture<MonitorTests.Servers>
	{
		public class Servers : IDisposable
		{
			/// <summary>
			/// Each test uses its own entry of MonitorPorts (0 to 5), so tests sharing this fixture
			/// never read each other's monitor state.
			/// </summary>
			public readonly StandInUnit Unit = new StandInUnit("name=Monitored serial=MON-1 password=pw monitors=0,0,0,0,0,0");
			public readonly RunningSupervisor Supervisor = new RunningSupervisor();

			public void Dispose()
			{
				this.Supervisor.Dispose();
				this.Unit.Dispose();
			}
		}

		/// <summary>What runs in the server's domain, with the ports of the stand-in</summary>
		[Serializable]
		public class Job
		{
			public int UnitPort;
			public int MonitorPort;
			public int OtherMonitorPort;
			public string Layout = "2x2";

			/// <summary>The unit (found or added as the populate of the database adds them), its cameras 1 to 4</summary>
			public static VSUnit Unit(int port)
			{
				FxCollection units = new FxCollection(typeof(VSUnit));
				units.GetObjects();
				// Every test shares the one unit named "Monitored"; it is added only when the
				// database does not have it yet.
				VSUnit unit = units.HaveObjects() ? (VSUnit)units.SearchObject("Name", FxOperator.Equal, "Monitored") : null;
				if (unit != null)
					return unit;
				unit = new VSUnit();
				unit.Name = "Monitored";
				unit.SerialNum = "MON-1";
				unit.RemotePassword = "pw";
				StandInUnit.AddPrimaryAddress(unit, "127.0.0.1:" + port);
				for (int id = 1; id <= 4; id++)
				{
					VSCamera camera = new VSCamera();
					camera.Unit = unit;
					camera.IdInUnit = id;
					camera.Name = "Camera " + id;
					// The cameras are children of the unit, so they are inserted with it in one
					// command.
					unit.InsertChildObject(camera);
				}
				FxDatabaseCommand command = new FxDatabaseCommand();
				command.InsertObject(unit);
				FxFramework.Framework.FrameworkSession.UpdateDatabase(command, true);
				units = new FxCollection(typeof(VSUnit));
				units.GetObjects();
				// Read back from the database rather than returning the object built here.
				return (VSUnit)units.SearchObject("Name", FxOperator.Equal, "Monitored");
			}

			public static SpvMonitor Monitor(string name, int port, bool showAlarmVideo = false)
			{
				SpvMonitor monitor = new SpvMonitor();
				monitor.Name = name;
				monitor.IPAddressString = "127.0.0.1:" + port;
				monitor.ShowAlarmVideo = showAlarmVideo;
				monitor.Save();
				return (SpvMonitor)monitor.GetCachedVersion();
			}

			/// <summary>The view shown on the monitor: its last selected quad layout</summary>
			private static void Show(SpvMonitor monitor, SpvView view)
			{
				SpvMonitorQuadsLayout selected = new SpvMonitorQuadsLayout();
				selected.Monitor = (FxReference)monitor;
				selected.View = (FxReference)view.GetCachedVersion();
				selected.QuadsLayout = view.ViewType;
				selected.LastSelected = true;
				selected.Insert();
			}

			/// <summary>A view of the layout, as the monitors section makes it (CreateDefaultViewFromSelectedQuadLayout), with cameras</summary>
			public static SpvView View(string layoutName, int[] cameras, int unitPort)
			{
				VSUnit unit = Unit(unitPort);
				FxCollection layouts = new FxCollection(typeof(SpvQuadsLayout));
				layouts.GetObjects();
				SpvQuadsLayout layout = (SpvQuadsLayout)layouts.SearchObject("Name", FxOperator.Equal, layoutName);
				FxCollection panels = new FxCollection(typeof(SpvPanel));
				panels.AddCondition("QuadsLayout", FxOperator.Equal, layout);
				panels.GetObjects();
				FxCollection unitCameras = new FxCollection(typeof(VSCamera));
				unitCameras.AddCondition("Unit", FxOperator.Equal, unit);
				unitCameras.GetObjects();
				SpvView view = new SpvView();
				view.Name = "View_" + layoutName;
				view.ViewType = (FxReference)layout;
				int i = 0;
				foreach (SpvPanel panel in panels.Objects)
				{
					SpvViewPanel viewPanel = new SpvViewPanel();
					viewPanel.View = (FxReference)view;
					viewPanel.Panel = (FxReference)panel;
					// Panels past the end of cameras, or given 0, keep no camera and show as
					// "unset". For example, { 3, 0, 1, 2 } on 2x2 gives panel.0 camera 3, panel.1
					// unset, panel.2 camera 1 and panel.3 camera 2.
					if (i < cameras.Length && cameras[i] > 0)
						viewPanel.Camera = (FxReference)(SpvCamera)unitCameras.SearchObject("IdInUnit", FxOperator.Equal, cameras[i]);
					view.InsertChildObject(viewPanel);
					i++;
				}
				view.Save();
				return view;
			}

			public string SendQuads()
			{
				SpvView view = View(this.Layout, new int[] { 3, 0, 1, 2 }, this.UnitPort);
				SpvMonitor monitor = Monitor("TV 1", this.MonitorPort);
				((SpvSession)FxFramework.Framework.FrameworkSession).StartQuads((FxReference)view, monitor.IPAddressString);
				return "sent";
			}

			/// <summary>A monitor on a tour of two configurations (1x1 with camera 4, then 2x2), one second each</summary>
			public string StartTour()
			{
				SpvMonitor monitor = Monitor("TV tour", this.OtherMonitorPort);
				SpvConfigurationMonitor[] configurations = new SpvConfigurationMonitor[2];
				configurations[0] = new SpvConfigurationMonitor();
				configurations[0].Name = "One";
				configurations[0].View = (FxReference)View("1x1", new int[] { 4 }, this.UnitPort);
				configurations[1] = new SpvConfigurationMonitor();
				configurations[1].Name = "Four";
				configurations[1].View = (FxReference)View("2x2", new int[] { 1, 2, 3, 4 }, this.UnitPort);
				SpvView tourView = View("Tour", new int[0], this.UnitPort);
				SpvTourMonitor tour = new SpvTourMonitor();
				tour.Name = "Tour";
				// One second on each configuration.
				tour.TimeToChange = 1;
				tour.SelectAllConfigurations = false;
				tour.View = (FxReference)tourView;
				foreach (SpvConfigurationMonitor configuration in configurations)
				{
					// Each configuration is saved before its step refers to its cached version.
					configuration.Save();
					SpvMonitorConfigurationTour step = new SpvMonitorConfigurationTour();
					step.Tour = (FxReference)tour;
					step.ConfigurationMonitor = (FxReference)configuration.GetCachedVersion();
					tour.InsertChildObject(step);
				}
				// The tour is saved before the view refers to it.
				tour.Save();
				tourView = (SpvView)tourView.GetEditClone();
				tourView.MonitorTour = (FxReference)tour;
				tourView.Save();
				SpvMonitorQuadsLayout selected = new SpvMonitorQuadsLayout();
				selected.Monitor = (FxReference)monitor;
				selected.View = (FxReference)tourView;
				selected.QuadsLayout = tourView.ViewType;
				selected.LastSelected = true;
				selected.Insert();
				return "touring";
			}

			/// <summary>
			/// Two monitors, each showing its own layout (the last selected of its quad layouts, as the monitors section stores
			/// it): 2x2 with cameras 2 and 1, and 1x1 with camera 3
			/// </summary>
			public string ShowLayouts()
			{
				string[] layouts = { "2x2", "1x1" };
				int[][] cameras = { new int[] { 2, 1 }, new int[] { 3 } };
				for (int i = 0; i < 2; i++)
				{
					Show(Monitor("TV " + layouts[i], i == 0 ? this.MonitorPort : this.OtherMonitorPort), View(layouts[i], cameras[i], this.UnitPort));
				}
				return "shown";
			}

			/// <summary>A monitor showing an empty 2x2 view (its last selected quad layout)</summary>
			public string ShowEmpty()
			{
				Show(Monitor("TV drop", this.MonitorPort), View("2x2", new int[0], this.UnitPort));
				return "shown";
			}

			/// <summary>
			/// A monitor that shows the alarm video, showing a 2x2 view with camera 3 (its last selected quad layout); the
			/// alarm video kept on it for 3 s. Returns the server's VAV port.
			/// </summary>
			public int ShowForAlarms()
			{
				Show(Monitor("TV alarm", this.MonitorPort, true), View("2x2", new int[] { 3 }, this.UnitPort));
				// The alarm video stays on the monitor for 3 s before the monitor goes back to its
				// layout.
				FxFramework.Server.KeepVAVInMonitor = 3;
				return ((SpvServer)FxFramework.Server).VAVPort;
			}

		}

		private readonly Servers servers;

		public MonitorTests(Servers servers)
		{
			this.servers = servers;
		}

		[Fact]
		public void AQuadLayoutIsSentToTheMonitorWithTheCamerasOfTheUnit()
		{
			int port = this.servers.Unit.MonitorPorts[0];
			Job job = new Job { UnitPort = this.servers.Unit.Port, MonitorPort = port };
			Assert.Equal("sent", this.servers.Supervisor.Run(job.SendQuads));
			string state = this.servers.Unit.WaitMonitor(port, "command: start_quads.py", 20);
			Assert.Contains("dim: 4\n", state);
			// Every panel with a camera carries the unit's address and HTTP port, and a successful
			// administrator login.
			string unit = " ip=127.0.0.1 http_port=" + this.servers.Unit.Port + " user=administrator login=ok";
			Assert.Contains("panel.0: camera=3" + unit + "\n", state);
			Assert.Contains("panel.1: unset\n", state);
			Assert.Contains("panel.2: camera=1" + unit + "\n", state);
			Assert.Contains("panel.3: camera=2" + unit + "\n", state);
		}

		/// <summary>
		/// The monitors section (SpvTVMonitors) as the main window opens it, in a client domain logged in to the server: all
		/// the monitors selected (Select all), a global presentation named and saved (the monitors list's save command), then
		/// chosen in the global presentations' list and applied: each monitor is sent the layout it had when it was saved.
		/// </summary>
		[Fact]
		public void AGlobalPresentationSavedIsAppliedToAllTheMonitors()
		{
			int first = this.servers.Unit.MonitorPorts[2], second = this.servers.Unit.MonitorPorts[3];
			Job job = new Job { UnitPort = this.servers.Unit.Port, MonitorPort = first, OtherMonitorPort = second };
			Assert.Equal("shown", this.servers.Supervisor.Run(job.ShowLayouts));
			string standInState = "http://127.0.0.1:" + this.servers.Unit.Port + "/stand-in/state";
			string done = this.servers.Supervisor.InClient<MonitorsClient>((client, validator) => client.SaveAndApply(validator, "Everything", standInState, new int[] { first, second }), 120);
			Assert.StartsWith("saved Everything: ", done);
			Assert.Contains("TV 1x1", done);
			Assert.Contains("TV 2x2", done);
			// Saving must tell the monitors nothing; only Apply sends them their layouts.
			Assert.EndsWith("; told before Apply: nothing; applied", done);
			string state = this.servers.Unit.WaitMonitor(first, "command: start_quads.py", 20);
			string unit = " ip=127.0.0.1 http_port=" + this.servers.Unit.Port + " user=administrator login=ok";
			Assert.Contains("dim: 4\n", state);
			// 2x2 with cameras 2 and 1: panels 0 and 1 are set, and panel 2 stays unset.
			Assert.Contains("panel.0: camera=2" + unit + "\n", state);
			Assert.Contains("panel.1: camera=1" + unit + "\n", state);
			Assert.Contains("panel.2: unset\n", state);
			state = this.servers.Unit.WaitMonitor(second, "command: start_quads.py", 20);
			Assert.Contains("dim: 1\n", state);
			Assert.Contains("panel.0: camera=3" + unit + "\n", state);
		}

		/// <summary>
		/// The monitors section with a monitor selected: a camera dropped on the first pane of its view (what the pane's
		/// viewer does on a drop) is stored in the pane and sent to the monitor.
		/// </summary>
		[Fact]
		public void ACameraDroppedOnAPaneIsSentToTheMonitor()
		{
			int port = this.servers.Unit.MonitorPorts[4];
			Job job = new Job { UnitPort = this.servers.Unit.Port, MonitorPort = port };
			Assert.Equal("shown", this.servers.Supervisor.Run(job.ShowEmpty));
			string done = this.servers.Supervisor.InClient<MonitorsClient>((client, validator) => client.DropCamera(validator, "TV drop", 3), 120);
			Assert.Equal("dropped", done);
			string state = this.servers.Unit.WaitMonitor(port, "command: change_single_viewer_params.py", 20);
			Assert.Contains("panel.0: camera=3 ip=127.0.0.1 http_port=" + this.servers.Unit.Port + " user=administrator login=ok\n", state);
		}

		private string PumpUntil(int port, string text, int seconds)
		{
			string state = string.Empty;
			// One pump of the server per pass, so seconds counts passes. The last state is
			// returned even without the text, and the caller's assertions then fail on it.
			for (int i = 0; i < seconds && !state.Contains(text); i++)
			{
				this.servers.Supervisor.Run(RunningSupervisor.Pump);
				state = this.servers.Unit.MonitorState(port);
			}
			return state;
		}

		/// <summary>
		/// A VAV alarm of the unit's camera 2, sent by the stand-in to the server's VAV listener, puts the camera on the monitor
		/// that shows alarm videos; after the "Keep VAV in monitor" seconds the monitor gets its layout back.
		/// </summary>
		[Fact]
		public void AVAVAlarmIsShownOnTheMonitorThenItsLayoutComesBack()
		{
			int port = this.servers.Unit.MonitorPorts[5];
			Job job = new Job { UnitPort = this.servers.Unit.Port, MonitorPort = port };
			int vavPort = this.servers.Supervisor.Run(job.ShowForAlarms);
			using (WebClient web = new WebClient())
				Assert.Equal("OK", web.DownloadString("http://127.0.0.1:" + this.servers.Unit.Port + "/stand-in/send_vav?port=" + vavPort + "&camera=2").Trim());
			// The alarm switches the monitor to 1x1 with camera 2. After the kept seconds, it
			// returns to its 2x2 with camera 3.
			string state = this.PumpUntil(port, "dim: 1\n", 20);
			Assert.Contains("panel.0: camera=2 ", state);
			state = this.PumpUntil(port, "dim: 4\n", 20);
			Assert.Contains("panel.0: camera=3 ", state);
		}

		[Fact]
		public void TheServerTurnsAMonitorTourToItsNextConfiguration()
		{
			int port = this.servers.Unit.MonitorPorts[1];
			Job job = new Job { UnitPort = this.servers.Unit.Port, OtherMonitorPort = port };
			Assert.Equal("touring", this.servers.Supervisor.Run(job.StartTour));
			string state = this.PumpUntil(port, "dim: 1\n", 20);
			Assert.Contains("panel.0: camera=4 ", state);
			state = this.PumpUntil(port, "dim: 4\n", 20);
			Assert.Contains("panel.3: camera=4 ", state);
			// Back to the first configuration. "requests: 3" means the monitor was told exactly
			// three times, once per change.
			state = this.PumpUntil(port, "dim: 1\n", 20);
			Assert.Contains("requests: 3\n", state);
		}
	}

	/// <summary>
	/// supervisorApp's client domain (SpvClient with SpvWinUIManager, logged in as the administrator) with the main
	/// window's monitors section open
	/// </summary>
	public class MonitorsClient : MarshalByRefObject
	{
		/// <summary>
		/// Select all, the name typed, Save; the saved presentation chosen in the global presentations' list, then Apply; what
		/// was saved, and whether the monitors had been told anything before Apply
		/// </summary>
		public string SaveAndApply(FxValidator validator, string name, string standInState, int[] monitorPorts)
		{
			return RunningSupervisor.AsAdministrator(validator, client =>
			{
				using (SpvTVMonitors window = new SpvTVMonitors())
				{
					SpvMonitorlist list = window.MonitorlistAndCameraPanel.Monitorlist;
					list.SelectAll.SelectAllMonitors();
					list.SaveGlobalPresentationFrame.GlobalPresentationName = name;
					list.SaveGlobalPresentationFrame.SaveGlobalPresentation();
					FxCollection saved = new FxCollection(typeof(SpvGlobalPresentation));
					saved.AddCondition("Name", FxOperator.IsEqualTo, name);
					saved.GetObjects();
					if (!saved.HaveObjects())
						return "not saved";
					List<string> monitors = new List<string>();
					foreach (SpvMonitor monitor in ((SpvGlobalPresentation)saved.Objects[0]).GetSelectedMonitors())
						monitors.Add(monitor.Name);
					monitors.Sort();
					string told = "nothing";
					using (WebClient web = new WebClient())
						foreach (int port in monitorPorts)
							if (!Regex.IsMatch(web.DownloadString(standInState), @"\[monitor " + port + @"\][^\[]*requests: 0\n"))
								told = "something";
					// The value passes through null before the saved presentation is chosen, as a
					// fresh choice from the list would.
					window.GlobalPresentations.GlobalPresentation = null;
					window.GlobalPresentations.GlobalPresentation = (FxReference)(FxDBObject)saved.Objects[0];
					window.GlobalPresentations.ApplyDeleteButtons.Apply();
					return "saved " + name + ": " + string.Join(", ", monitors.ToArray()) + "; told before Apply: " + told + "; applied";
				}
			});
		}

		/// <summary>The monitor selected in the list, the camera of the unit dropped on the first pane of its view</summary>
		public string DropCamera(FxValidator validator, string monitorName, int cameraId)
		{
			return RunningSupervisor.AsAdministrator(validator, client =>
			{
				using (SpvTVMonitors window = new SpvTVMonitors())
				{
					FxCollection monitors = new FxCollection(typeof(SpvMonitor));
					monitors.GetObjects();
					// The list's selection is a presentation row that wraps the monitor.
					SpvGlobalPresentationMonitor row = new SpvGlobalPresentationMonitor();
					row.Monitor = (FxReference)(FxDBObject)monitors.SearchObject("Name", FxOperator.Equal, monitorName);
					window.MonitorlistAndCameraPanel.Monitorlist.SelectedMonitor = row;
					SpvViewWrapper wrapper = window.MonitorlistAndCameraPanel.CamerasConfigurationPanel.CamerasPanel.ViewWrapper;
					// The view stays null when the monitor has no last selected layout.
					if (wrapper.View == null)
						return "no view";
					FxCollection panels = new FxCollection(typeof(SpvViewPanel));
					panels.AddCondition("View", FxOperator.Equal, wrapper.View);
					panels.GetObjects();
					FxCollection units = new FxCollection(typeof(VSUnit));
					units.GetObjects();
					FxCollection cameras = new FxCollection(typeof(VSCamera));
					cameras.AddCondition("Unit", FxOperator.Equal, units.SearchObject("Name", FxOperator.Equal, "Monitored"));
					cameras.GetObjects();
					SpvCamera camera = (SpvCamera)cameras.SearchObject("IdInUnit", FxOperator.Equal, cameraId);
					SpvViewPanel pane = (SpvViewPanel)panels.Objects[0];
					// Passes the pane's old camera (none, for the empty view) and the new one, as
					// a drop on the pane does.
					wrapper.ChangeViewPanelCamera(pane, pane.Camera, (FxReference)camera);
					return "dropped";
				}
			});
		}

		public override object InitializeLifetimeService()
		{
			// A null lease keeps the object alive for the domain's lifetime, so a long job does
			// not lose its remoting proxy.
			return null;
		}
	}
}
