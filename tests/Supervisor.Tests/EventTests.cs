using System;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.VS;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// Events (job 11): VAV alarms received by the server's VAV listener and stored with their images, the warnings that
	/// a unit's status raises, deleting by filter and removing by date. A Supervisor server started by the program's loader (not in install
	/// mode, so that it listens for VAV alarms) and the stand-in unit bin/VSUnit.exe.
	/// </summary>
	public class EventTests : IClassFixture<EventTests.Server>
	{
		public const string Serial = "VS-EVT-0001";
		public const string UnitName = "Events unit";
		public const string Password = "unit-secret";

		/// <summary>
		/// A database installed by the loader in install mode, whose VAV port is set to a free one (a setting of the
		/// server kept in the database), then the server started again on it not in install mode; and the stand-in unit.
		/// </summary>
		public class Server : IDisposable
		{
			private readonly SupervisorDomain installDomain = new SupervisorDomain();
			public readonly SupervisorDomain Domain;
			public readonly int VAVPort;
			public readonly int UnitPort;
			private readonly Process unit;

			public Server()
			{
				string database = this.installDomain.ConnectionString("Supervisor VS");
				this.installDomain.Host.Start(FxExecutionModes.StandAlone, true, database, null, null);
				this.VAVPort = FreePort();
				this.installDomain.Host.Run(new SetVAVPort(this.VAVPort).Run);
				this.installDomain.Host.Stop();
				this.Domain = new SupervisorDomain();
				this.Domain.Host.Start(FxExecutionModes.StandAlone, false, database, null, null);

				string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "VSUnit.exe") + "\" port=0 name=\"" + UnitName
					+ "\" serial=" + Serial + " password=" + Password);
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				this.unit = Process.Start(start);
				string line = this.unit.StandardOutput.ReadLine();
				this.UnitPort = new Uri(line.Substring(line.IndexOf("http://"))).Port;
			}

			private static int FreePort()
			{
				TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				int port = ((IPEndPoint)listener.LocalEndpoint).Port;
				listener.Stop();
				return port;
			}

			public int Count(string sql)
			{
				using (OleDbConnection connection = new OleDbConnection(this.installDomain.ConnectionString("Supervisor VS")))
				{
					connection.Open();
					using (OleDbCommand command = new OleDbCommand(sql, connection))
						return Convert.ToInt32(command.ExecuteScalar());
				}
			}

			public string Get(string path)
			{
				using (WebClient client = new WebClient())
					return client.DownloadString("http://127.0.0.1:" + this.UnitPort + path);
			}

			public void Dispose()
			{
				try { this.unit.Kill(); } catch (Exception) { }
				this.Domain.Dispose();
				this.installDomain.Dispose();
			}
		}

		[Serializable]
		private class SetVAVPort
		{
			private readonly int port;
			public SetVAVPort(int port) { this.port = port; }

			public bool Run()
			{
				// As SpvSession.SetSessionCommonData sets it and SpvRoot saves the settings
				((SpvServer)FxFramework.Server).VAVPort = this.port;
				FxFramework.Framework.WriteDatabaseSettings(FxFramework.Server, null);
				return true;
			}
		}

		private readonly Server server;

		public EventTests(Server server)
		{
			this.server = server;
		}

		/// <summary>
		/// Runs the server's pending work (what is posted to its thread) until the condition holds or 20 s pass.
		/// </summary>
		private static bool PumpUntil(Func<bool> condition)
		{
			return LiveClient.PumpUntil(condition, 20);
		}

		/// <summary>
		/// The unit as its editor registers it (name, remote password, a primary connection address), once for the
		/// tests that share it, with the serial that its alarms carry and the camera that they name.
		/// </summary>
		private static VSUnit RegisterUnit(int port)
		{
			FxCollection units = new FxCollection(typeof(VSUnit));
			units.AddCondition("Name", FxOperator.IsEqualTo, UnitName);
			units.GetObjects();
			if (units.HaveObjects())
				return (VSUnit)((FxDBObject)units.Objects[0]).GetFullObject();
			VSUnit unit = new VSUnit();
			unit.Name = UnitName;
			unit.SerialNum = Serial;
			unit.RemotePassword = Password;
			unit.ConfirmRemotePassword = Password;
			StandInUnit.AddPrimaryAddress(unit, "127.0.0.1:" + port);
			unit.Save();
			VSCamera camera = new VSCamera();
			camera.Name = "Camera 1";
			camera.Unit = unit;
			camera.IdInUnit = 1;
			camera.Save();
			return unit;
		}

		[Serializable]
		private class Register
		{
			private readonly int port;
			public Register(int port) { this.port = port; }
			public bool Run() { RegisterUnit(this.port); return true; }
		}

		/// <summary>
		/// Connects to the unit as SpvRoot.Connect does (a session's Connect on the primary address, the status read
		/// every 5 s), then changes the stand-in unit and waits for the open warnings of the unit that the Supervisor
		/// stored: "custody key" and "full disk", each "open" or "closed".
		/// </summary>
		[Serializable]
		private class ConnectAndWatch
		{
			private readonly int port;
			public ConnectAndWatch(int port) { this.port = port; }

			public string Run()
			{
				VSUnit unit = RegisterUnit(this.port);
				FxReference reference = new FxReference(unit.RealObjectType, unit.GetKeys());
				((SpvServer)FxFramework.Server).SaveDiskFullAnomalyEvent = true;
				FxValidator validator = new FxValidator();
				SpvSession session = (SpvSession)validator.GetSession(typeof(SpvSession), validator.GetUserList()[0], string.Empty, true);
				SpvSessionConnection connection = session.Connect(reference, "127.0.0.1:" + this.port, 5000, false, false);
				if (!PumpUntil(() => connection.State == SpvConnectionStates.Connected && ((VSUnit)reference.GetFullObject()).DiskFull == VSDiskFullValues.No))
					return "not connected: " + connection.State + " " + connection.ConnectionError;
				string opened = "";
				using (WebClient client = new WebClient())
					client.DownloadString("http://127.0.0.1:" + this.port + "/stand-in/set?custody_key=on&disk_full=1");
				PumpUntil(() => (opened = Warnings(reference)).Length > 0 && !opened.Contains("?"));
				using (WebClient client = new WebClient())
					client.DownloadString("http://127.0.0.1:" + this.port + "/stand-in/set?custody_key=off&disk_full=0");
				string closed = "";
				PumpUntil(() => !(closed = Warnings(reference)).Contains("open"));
				connection.Dispose();
				return opened + "; " + closed;
			}

			private static string Warnings(FxReference unit)
			{
				FxCollection warnings = new FxCollection(typeof(SpvUnitWarningEvent));
				warnings.AddCondition("Unit", FxOperator.Equal, unit);
				warnings.ForceToReadObjects = true;
				warnings.GetObjects();
				System.Collections.Generic.SortedDictionary<string, string> found = new System.Collections.Generic.SortedDictionary<string, string>();
				if (warnings.HaveObjects())
					foreach (SpvUnitWarningEvent warning in warnings.Objects)
						found[warning.WarningEvent == SpvWarningEvent.CustodyKeyOn ? "custody key" : warning.WarningEvent == SpvWarningEvent.FullDisk ? "full disk" : "?" + (int)warning.WarningEvent] = warning.WarningIsOpen ? "open" : "closed";
				return string.Join(", ", System.Linq.Enumerable.Select(found, pair => pair.Key + " " + pair.Value));
			}
		}

		[Fact]
		public void TheUnitsStatusOpensAndClosesItsWarnings()
		{
			string result = this.server.Domain.Host.Run(new ConnectAndWatch(this.server.UnitPort).Run);
			Assert.Equal("custody key open, full disk open; custody key closed, full disk closed", result);
		}

		[Fact]
		public void AVAVAlarmOfARegisteredUnitIsStoredWithItsImages()
		{
			this.server.Domain.Host.Run(new Register(this.server.UnitPort).Run);
			string reply = this.server.Get("/stand-in/send_vav?port=" + this.server.VAVPort + "&camera=1&event=Door");
			Assert.Equal("OK", reply.Trim());
			string result = this.server.Domain.Host.Run(() =>
			{
				FxCollection events = new FxCollection(typeof(SpvVAVEventWithImages));
				events.AddCondition("SerialNumber", FxOperator.Equal, Serial);
				if (!PumpUntil(() => { events.ForceToReadObjects = true; events.GetObjects(); return events.HaveObjects(); }))
					return "no event";
				SpvVAVEventWithImages vav = (SpvVAVEventWithImages)events.Objects[0];
				FxFile[] images = new FxFile[] { vav.VAVAlarmImage, vav.VAVPostImage1, vav.VAVPostImage2, vav.VAVPostImage3 };
				// The listener writes the images once the event is saved
				PumpUntil(() => Array.TrueForAll(images, image => image != null && File.Exists(image.FileName)));
				string files = "";
				foreach (FxFile image in images)
					files += (image != null && File.Exists(image.FileName)) ? "+" : "-";
				return (vav.Unit != null) + " " + (vav.Camera != null) + " " + vav.VAVInput + " " + vav.CameraName + " [" + vav.ErrorDescription + "] " + files;
			});
			Assert.Equal("True True Door Camera 1 [] ++++", result);

			// A header line that goes on past its limit (4096 bytes) is refused at once, not gathered until the read times out
			using (TcpClient sender = new TcpClient("127.0.0.1", this.server.VAVPort))
			{
				NetworkStream stream = sender.GetStream();
				byte[] alarm = System.Text.Encoding.ASCII.GetBytes("VAV/1.0\nUnitName: " + new string('x', 4096 - 9));
				stream.Write(alarm, 0, alarm.Length);
				stream.ReadTimeout = 20000;
				Assert.StartsWith("ERROR", new StreamReader(stream).ReadLine());
			}
		}
		/// <summary>
		/// Deletes by filter as the event list's "delete by filter" does when every condition is one of FxEvent's
		/// (SpvCleanEventlog.DeleteEventlogByFilter: the filter on FxEvent, protected events kept, the server session's
		/// DeleteEventObjectsByFilter): "ids to delete; ids kept; rows left of the deleted ids in each table; their files left"
		/// </summary>
		[Serializable]
		private class DeleteByFilter
		{
			public string Run()
			{
				// Events of no unit: the unit's own warnings are another test's
				FxReference unit = null;
				string marker = "delete " + Guid.NewGuid().ToString("N");
				SpvUnitWarningEvent warning = new SpvUnitWarningEvent();
				warning.Unit = unit;
				warning.WarningEvent = SpvWarningEvent.FullDisk;
				warning.Description = marker;
				warning.Save();
				SpvVAVEventWithImages vav = new SpvVAVEventWithImages();
				vav.Unit = unit;
				vav.ImagesRemoved = true;
				vav.Description = marker;
				vav.Save();
				vav.VAVAlarmImage.SaveImageInDisk(new System.Drawing.Bitmap(8, 8));
				SpvUnitWarningEvent kept = new SpvUnitWarningEvent();
				kept.Unit = unit;
				kept.Description = "keep " + marker;
				kept.Save();
				SpvUnitWarningEvent protectedEvent = new SpvUnitWarningEvent();
				protectedEvent.Unit = unit;
				protectedEvent.Description = marker;
				protectedEvent.Protected = true;
				protectedEvent.Save();

				FxFilter filter = new FxFilter(typeof(FxEvent));
				filter.AddCondition("Description", FxOperator.Equal, marker);
				filter.AddCondition("Protected", FxOperator.Equal, false);
				int deleted = FxFramework.Framework.FrameworkSession.DeleteEventObjectsByFilter(filter, null, false);
				string left = "";
				foreach (Type type in new Type[] { typeof(FxEvent), typeof(SpvUnitEvent), typeof(SpvUnitWarningEvent), typeof(SpvCameraEvent), typeof(SpvVAVEvent), typeof(SpvVAVEventWithImages) })
				{
					FxCollection events = new FxCollection(type);
					events.ForceToReadObjects = true;
					events.GetDBObjects();
					if (events.HaveObjects())
						foreach (FxDBObject e in events.Objects)
							if (e.Id == warning.Id || e.Id == vav.Id)
								left += " " + type.Name + " " + e.Id;
				}
				FxCollection all = new FxCollection(typeof(FxEvent));
				all.ForceToReadObjects = true;
				all.GetDBObjects();
				string remaining = "";
				foreach (FxDBObject e in all.Objects)
					if (e.Id == kept.Id || e.Id == protectedEvent.Id)
						remaining += "+";
				PumpUntil(() => !File.Exists(vav.VAVAlarmImage.FileName));
				return deleted + " deleted, " + remaining + " kept, left:" + left + ", image " + (File.Exists(vav.VAVAlarmImage.FileName) ? "left" : "deleted")
					+ "|" + warning.Id + "," + vav.Id;
			}
		}

		[Fact]
		public void DeleteByFilterRemovesJustTheMatchingEventsAndTheirFiles()
		{
			string[] result = this.server.Domain.Host.Run(new DeleteByFilter().Run).Split('|');
			Assert.Equal("2 deleted, ++ kept, left:, image deleted", result[0]);
			// No row of theirs left in the tables of their classes
			foreach (string table in new string[] { "Events", "UnitRelatedEvents", "UnitWarningEvents", "CameraRelatedEvents", "VAVEvents", "VAVEventsWithImages" })
				Assert.Equal(table + " 0", table + " " + this.server.Count("SELECT COUNT(*) FROM [" + table + "] WHERE [Id] IN (" + result[1] + ")"));
		}
		/// <summary>
		/// Removes by date as SpvCleanEventlog.DeleteEventlog does for SpvRemoveByDate.MaxDateToDelete: the size of the
		/// files to go (GetDeletedObjectsFxFileSpace), then the unprotected events up to that date with their files.
		/// </summary>
		[Serializable]
		private class RemoveByDate
		{
			public string Run()
			{
				DateTime maxDateToDelete = DateTime.Now.AddDays(-5);
				SpvVAVEventWithImages old = new SpvVAVEventWithImages();
				old.Date = DateTime.Now.AddDays(-10);
				old.ImagesRemoved = true;
				old.Save();
				old.VAVAlarmImage.SaveImageInDisk(new System.Drawing.Bitmap(64, 64));
				SpvVAVEventWithImages recent = new SpvVAVEventWithImages();
				recent.ImagesRemoved = true;
				recent.Save();
				recent.VAVAlarmImage.SaveImageInDisk(new System.Drawing.Bitmap(64, 64));

				long size = FxFramework.Framework.FrameworkSession.GetDeletedObjectsFxFileSpace(maxDateToDelete);
				long oldSize = new FileInfo(old.VAVAlarmImage.FileName).Length;
				FxFilter filter = new FxFilter(typeof(FxEvent));
				filter.AddCondition("Date", FxOperator.LessEqual, maxDateToDelete);
				filter.AddCondition("Protected", FxOperator.Equal, false);
				FxFramework.Framework.FrameworkSession.DeleteEventObjectsByFilter(filter, null, false);
				FxCollection all = new FxCollection(typeof(FxEvent));
				all.ForceToReadObjects = true;
				all.GetDBObjects();
				string events = "";
				foreach (FxDBObject e in all.Objects)
					events += e.Id == old.Id ? " old" : e.Id == recent.Id ? " recent" : "";
				PumpUntil(() => !File.Exists(old.VAVAlarmImage.FileName));
				return (size >= oldSize ? "size of the old files" : "size " + size + " < " + oldSize) + ", left:" + events
					+ ", old image " + (File.Exists(old.VAVAlarmImage.FileName) ? "left" : "deleted")
					+ ", recent image " + (File.Exists(recent.VAVAlarmImage.FileName) ? "kept" : "deleted");
			}
		}

		[Fact]
		public void RemoveByDateDeletesTheEventsUpToTheDateWithTheirFiles()
		{
			string result = this.server.Domain.Host.Run(new RemoveByDate().Run);
			Assert.Equal("size of the old files, left: recent, old image deleted, recent image kept", result);
		}
	}
}
