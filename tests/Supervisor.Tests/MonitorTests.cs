using System;
using System.Collections;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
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
			public readonly StandInUnit Unit = new StandInUnit("name=Monitored serial=MON-1 password=pw cameras=4 monitors=0,0");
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
				VSUnit unit = units.HaveObjects() ? (VSUnit)units.SearchObject("Name", FxOperator.Equal, "Monitored") : null;
				if (unit != null)
					return unit;
				unit = new VSUnit();
				unit.Name = "Monitored";
				unit.RemotePassword = "pw";
				SpvConnectionAddress address = new SpvConnectionAddress();
				address.Unit = unit;
				address.Name = "LAN";
				address.UnitAddress = "127.0.0.1:" + port;
				unit.InsertChildObject(address);
				unit.PrimaryAddress = address;
				for (int id = 1; id <= 4; id++)
				{
					VSCamera camera = new VSCamera();
					camera.Unit = unit;
					camera.IdInUnit = id;
					camera.Name = "Camera " + id;
					unit.InsertChildObject(camera);
				}
				FxDatabaseCommand command = new FxDatabaseCommand();
				command.InsertObject(unit);
				FxFramework.Framework.FrameworkSession.UpdateDatabase(command, true);
				units = new FxCollection(typeof(VSUnit));
				units.GetObjects();
				return (VSUnit)units.SearchObject("Name", FxOperator.Equal, "Monitored");
			}

			public static SpvMonitor Monitor(string name, int port)
			{
				SpvMonitor monitor = new SpvMonitor();
				monitor.Name = name;
				monitor.IPAddressString = "127.0.0.1:" + port;
				monitor.Save();
				return (SpvMonitor)monitor.GetCachedVersion();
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
				tour.TimeToChange = 1;
				tour.SelectAllConfigurations = false;
				tour.View = (FxReference)tourView;
				foreach (SpvConfigurationMonitor configuration in configurations)
				{
					configuration.Save();
					SpvMonitorConfigurationTour step = new SpvMonitorConfigurationTour();
					step.Tour = (FxReference)tour;
					step.ConfigurationMonitor = (FxReference)configuration.GetCachedVersion();
					tour.InsertChildObject(step);
				}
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

			/// <summary>Lets the server's thread run its timer (FrameworkTick) for a second</summary>
			public static string Pump()
			{
				DateTime end = DateTime.Now.AddSeconds(1);
				while (DateTime.Now < end)
				{
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(20);
				}
				return "pumped";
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
			string unit = " ip=127.0.0.1 http_port=" + this.servers.Unit.Port + " user=administrator login=ok";
			Assert.Contains("panel.0: camera=3" + unit + "\n", state);
			Assert.Contains("panel.1: unset\n", state);
			Assert.Contains("panel.2: camera=1" + unit + "\n", state);
			Assert.Contains("panel.3: camera=2" + unit + "\n", state);
		}

		private string PumpUntil(int port, string text, int seconds)
		{
			string state = string.Empty;
			for (int i = 0; i < seconds && !state.Contains(text); i++)
			{
				this.servers.Supervisor.Run(Job.Pump);
				state = this.servers.Unit.MonitorState(port);
			}
			return state;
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
			state = this.PumpUntil(port, "dim: 1\n", 20);
			Assert.Contains("requests: 3\n", state);
		}
	}
}
