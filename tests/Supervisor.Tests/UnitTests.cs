using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.VS;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// The unit jobs (job 5 of SCOPE.md) through the Supervisor's own server code, the path that the main window's
	/// commands take (SpvRoot.Connect → SpvClient.BeginConnect → SpvSession.Connect → SpvServer.Connect → VSConnection;
	/// SpvBinaryOutput.ChangeState → SpvSessionConnection.BeginChangeOutputState), against the stand-in VS units of
	/// stubs/VSUnit started by the test on free ports of 127.0.0.1.
	/// </summary>
	public class UnitTests : IClassFixture<UnitTests.StandIn>
	{
		public const string UnitName = "Test Unit";
		public const string SecondUnitName = "Second Unit";
		public const string Password = "unit-secret";

		/// <summary>
		/// The stand-in (one process with two units, each on a free port) and a Supervisor server installed by the
		/// program's loader, whose thread runs a message loop as supervisorApp's does: the connections' timers and
		/// asynchronous steps run there.
		/// </summary>
		public class StandIn : IDisposable
		{
			private readonly Process process;
			/// <summary>
			/// Each fixture gets a settings file of its own, deleted on Dispose.
			/// </summary>
			private readonly string settings = Path.Combine(Path.GetTempPath(), "vsunit-" + Guid.NewGuid().ToString("N") + ".conf");
			public readonly int Port;
			public readonly int SecondPort;
			public readonly SupervisorDomain Domain = new SupervisorDomain();
			public readonly UnitServer Server;
			private string connectError;

			public StandIn()
			{
				// Two units, both on free ports. The tests take the first announced port as Test
				// Unit's and the second as Second Unit's.
				File.WriteAllText(this.settings, "[unit]\nport = 0\nname = " + UnitName + "\nserial = VS-TEST-1\npassword = " + Password
					+ "\ncameras = Entrance, Parking, Hall\ndomes = 1\ninputs = Door, Window\noutputs = Siren, Light\n"
					+ "[unit]\nport = 0\nname = " + SecondUnitName + "\nserial = VS-TEST-2\npassword = " + Password
					+ "\ncameras = Dock, Yard\ndomes =\ninputs = Gate\noutputs = Horn\n");
				string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "VSUnit.exe"));
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" \"settings=" + this.settings + "\"");
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				this.process = Process.Start(start);
				List<int> ports = new List<int>();
				// ReadLine blocks, so the reading runs on a thread whose wait can be bounded to 30
				// s.
				Thread reader = new Thread(() =>
				{
					string line;
					// Lines that are not a unit's announcement are skipped.
					while (ports.Count < 2 && (line = this.process.StandardOutput.ReadLine()) != null)
					{
						Match match = Regex.Match(line, @"^unit .* http://127\.0\.0\.1:(\d+)/$");
						if (match.Success)
							ports.Add(int.Parse(match.Groups[1].Value));
					}
				});
				reader.Start();
				if (!reader.Join(30000) || ports.Count < 2)
				{
					// Killing the process also ends a ReadLine still waiting.
					this.Dispose();
					throw new InvalidOperationException("the stand-in units did not start");
				}
				this.Port = ports[0];
				this.SecondPort = ports[1];
				// The serializable factory is copied into the Supervisor's domain and Create runs
				// there. Server is a proxy to the object it made.
				this.Server = this.Domain.Host.Run(new Func<UnitServer>(new UnitServer.Factory { Database = this.Domain.ConnectionString("Supervisor VS") }.Create));
			}

			/// <summary>The first unit added and connected once for the tests that share it: "" or what went wrong</summary>
			public string Connected()
			{
				// The first caller connects. Every later caller gets the stored result ("" on
				// success), so the unit is added only once.
				lock (this)
				{
					if (this.connectError == null)
						this.connectError = this.Server.AddUnitAndConnect(UnitName, "127.0.0.1:" + this.Port, Password);
					return this.connectError;
				}
			}

			/// <summary>The stand-in's own view of its state (GET /stand-in/state)</summary>
			public string State()
			{
				// The state at the first unit's port holds a section for each unit of the process.
				using (WebClient client = new WebClient())
					return client.DownloadString("http://127.0.0.1:" + this.Port + "/stand-in/state");
			}

			/// <summary>The section of the stand-in's state of the unit on the port</summary>
			public string State(int port)
			{
				string state = this.State();
				int start = state.IndexOf("[unit " + port + "]");
				// The section keeps its last newline, as StandInUnit.MonitorState does.
				int end = state.IndexOf("\n[", start + 1);
				return end < 0 ? state.Substring(start) : state.Substring(start, end - start + 1);
			}

			/// <summary>Changes the stand-in unit as its device would change (GET /stand-in/set)</summary>
			public void Set(int port, string query)
			{
				using (WebClient client = new WebClient())
					client.DownloadString("http://127.0.0.1:" + port + "/stand-in/set?" + query);
			}

			public void Dispose()
			{
				// The server is stopped on its own thread before its domain is unloaded.
				if (this.Server != null)
					try { this.Server.Stop(); } catch (Exception) { }
				this.Domain.Dispose();
				try { this.process.Kill(); } catch (Exception) { }
				this.process.Dispose();
				File.Delete(this.settings);
			}
		}

		private readonly StandIn standIn;

		public UnitTests(StandIn standIn)
		{
			this.standIn = standIn;
		}

		/// <summary>Waits until the function's text contains the expected text; returns the last text</summary>
		internal static string WaitFor(Func<string> text, string expected, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			string last = text();
			// Polls every 250 ms until the deadline and returns the last text even on timeout, so
			// the assertion shows it.
			while (!last.Contains(expected) && DateTime.Now < end)
			{
				Thread.Sleep(250);
				last = text();
			}
			return last;
		}

		[Fact]
		public void ConnectsAndStoresTheUnitsStatus()
		{
			Assert.Equal("", this.standIn.Connected());
			string status = this.standIn.Server.Status(UnitName);
			Assert.Equal(
				"unit Test Unit: serial VS-TEST-1, model VS4, version 3.1.2.0, state Ok, http port " + this.standIn.Port + "\n"
				+ "disk: capacity 465, free 37%, fail " + VSDiskFailValues.NoFail + ", full No, custody key No\n"
				+ "temperature: 41, maximum 45\n"
				+ "camera 1 Entrance: recording\n"
				+ "camera 2 Parking: recording\n"
				+ "camera 3 Hall: recording\n"
				+ "input 1 Door: open\n"
				+ "input 2 Window: open\n"
				+ "output 1 Siren: off\n"
				+ "output 2 Light: off\n", status);
			Assert.Contains("sessions: administrator", this.standIn.State(this.standIn.Port));

			// The live status follows the unit: a camera loses its signal, an input closes, a disk warms up
			this.standIn.Set(this.standIn.Port, "camera.3.state=lostsignal&input.1=1&temperature=50");
			try
			{
				status = WaitFor(() => this.standIn.Server.Status(UnitName), "temperature: 53, maximum 50", 30);
				Assert.Contains("camera 3 Hall: lost signal\n", status);
				Assert.Contains("input 1 Door: closed\n", status);
				Assert.Contains("temperature: 53, maximum 50\n", status);
				Assert.Contains("state Fail", status);
			}
			finally
			{
				// The unit is put back even if the checks fail, since the other tests share it.
				this.standIn.Set(this.standIn.Port, "camera.3.state=recording&input.1=0&temperature=38");
			}
			// Once back at the starting values, the connection must have kept no error.
			status = WaitFor(() => this.standIn.Server.Status(UnitName), "temperature: 41, maximum 45", 30);
			Assert.Contains("camera 3 Hall: recording\n", status);
			string error = this.standIn.Server.ConnectionError(UnitName);
			Assert.True(error == null, error);
		}

		[Fact]
		public void AWrongPasswordOrADeadAddressGivesTheCodesErrorWithoutHanging()
		{
			// The sessions line before the refused login, compared with the one after it.
			string sessions = Regex.Match(this.standIn.State(this.standIn.SecondPort), "sessions: .*").Value;
			Stopwatch watch = Stopwatch.StartNew();
			string refused = this.standIn.Server.AddUnitAndConnect("Locked Unit", "127.0.0.1:" + this.standIn.SecondPort, "not-the-password");
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "took " + watch.Elapsed);
			Assert.StartsWith("not connected: Disconnected: " + this.standIn.Server.Translate("!strExceptionVSConnectionError") + "\n", refused);
			// The refusal's inner exception is the framework's invalid-session one; a dead address
			// gives a WebException instead.
			Assert.Contains("---> " + typeof(FxInvalidSessionException).FullName, this.standIn.Server.ConnectionError("Locked Unit"));
			Assert.Contains("state ConnectionFail,", this.standIn.Server.Status("Locked Unit"));
			// The unit refused the login: no new session on it
			Assert.Equal(sessions, Regex.Match(this.standIn.State(this.standIn.SecondPort), "sessions: .*").Value);

			// A port of 127.0.0.1 where nothing listens (below 32768: the code reads ports as Int16)
			int closedPort;
			Random random = new Random();
			while (true)
			{
				// Next's upper bound is exclusive, so ports run from 20000 to 32766. A port in use
				// throws SocketException and another one is tried.
				TcpListener probe = new TcpListener(IPAddress.Loopback, random.Next(20000, 32767));
				try { probe.Start(); } catch (SocketException) { continue; }
				closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
				// Stopped at once, so nothing listens there when the Supervisor connects.
				probe.Stop();
				break;
			}
			watch.Restart();
			string dead = this.standIn.Server.AddUnitAndConnect("Dead Unit", "127.0.0.1:" + closedPort, Password);
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "took " + watch.Elapsed);
			Assert.StartsWith("not connected: Disconnected: " + this.standIn.Server.Translate("!strExceptionVSConnectionError") + "\n", dead);
			Assert.Contains("---> " + typeof(WebException).FullName, this.standIn.Server.ConnectionError("Dead Unit"));
			Assert.Contains("state ConnectionFail,", this.standIn.Server.Status("Dead Unit"));
		}

		[Fact]
		public void SwitchesAnOutputAndItStaysSwitched()
		{
			Assert.Equal("", this.standIn.Connected());
			Assert.Equal("", this.standIn.Server.SwitchOutput(UnitName, "Siren"));
			Assert.Contains("output.1: Siren value=1 ", this.standIn.State(this.standIn.Port));
			Assert.Contains("output 1 Siren: on\n", this.standIn.Server.Status(UnitName));
			Assert.Contains("output changed: Siren", this.standIn.Server.OutputEvents(UnitName));
			// The next status updates read it back from the unit
			Thread.Sleep(6000);
			// The six-second sleep outlasts the 5 s status interval, so this status has gone
			// through at least one update.
			Assert.Contains("output 1 Siren: on\n", this.standIn.Server.Status(UnitName));
			Assert.Contains("output.1: Siren value=1 ", this.standIn.State(this.standIn.Port));

			// The second switch turns the siren off again for the tests that share the unit.
			Assert.Equal("", this.standIn.Server.SwitchOutput(UnitName, "Siren"));
			Assert.Contains("output.1: Siren value=0 ", this.standIn.State(this.standIn.Port));
			Assert.Contains("output 1 Siren: off\n", this.standIn.Server.Status(UnitName));
		}

		[Fact]
		public void AUnitGroupConnectsItsMembers()
		{
			// Test Unit exists already, so AddGroupAndConnect adds and connects only Second Unit
			// before making the group.
			Assert.Equal("", this.standIn.Connected());
			string members = this.standIn.Server.AddGroupAndConnect("Test Group", new string[] { UnitName, SecondUnitName },
				new string[] { "127.0.0.1:" + this.standIn.Port, "127.0.0.1:" + this.standIn.SecondPort }, Password);
			// Members are sorted by name, hence Second Unit comes first.
			Assert.Equal("group Test Group: Connected, members Second Unit Connected, Test Unit Connected", members);
			Assert.Contains("sessions: administrator", this.standIn.State(this.standIn.SecondPort));
			Assert.Contains("unit Second Unit: serial VS-TEST-2", WaitFor(() => this.standIn.Server.Status(SecondUnitName), "serial VS-TEST-2", 30));
			Assert.Contains("camera 2 Yard: recording\n", this.standIn.Server.Status(SecondUnitName));
		}

		/// <summary>
		/// The unit's web configuration page as SpvRoot.OpenIEInfoCompleted opens it: FxInternetExplorerWrapper, here on
		/// the Internet Explorer stand-in of stubs/InternetExplorer, shows the page; Quit closes it and OnQuit follows.
		/// </summary>
		[Fact]
		public void TheUnitsWebPageOpensInTheInternetExplorerStandIn()
		{
			Assert.Equal("", this.standIn.Connected());
			string session = this.standIn.Server.SessionID(UnitName);
			Assert.False(string.IsNullOrEmpty(session));
			// The address is built as SpvRoot builds it, with the UI culture's two-letter
			// language.
			string url = "http://127.0.0.1:" + this.standIn.Port + "/cgi-bin/supervisor/main.spy?session=" + session
				+ "&language=" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
			string result = this.standIn.Server.OpenWebPage(url);
			// OpenWebPage writes the address, then OnQuit, the closed check and the page, in that
			// order.
			Assert.StartsWith("address: " + url + "\nOnQuit raised\nclosed after Quit\npage:\n", result);
			Assert.Contains("Test Unit\r\nVS4 3.1.2.0, serial VS-TEST-1", result);
			Assert.Contains("Camera 1\t[Entrance]", result);
		}

		/// <summary>
		/// The VS unit dialog as the units' list opens it for a new unit (FxCollection.AddNewRow, FxViewerStyle.Dialog): one
		/// panel of accept and cancel buttons, the dialog's own; the viewer of its passwords (VSUnit.VSPassword) adds none
		/// </summary>
		[Fact]
		public void TheUnitDialogHasOnlyItsOwnAcceptAndCancelButtons()
		{
			// "1" means exactly one panel of accept and cancel buttons in the whole form.
			using (RunningSupervisor supervisor = new RunningSupervisor())
				Assert.Equal("1", supervisor.InClient<UnitDialogClient>((client, validator) => client.CommandPanels(validator), 60));
		}
	}

	/// <summary>
	/// What runs inside the Supervisor's domain: the server, installed by the program's loader, on a thread of its
	/// own running a message loop, and a user's session on it, driven as a client drives it.
	/// </summary>
	public class UnitServer : MarshalByRefObject
	{
		/// <summary>
		/// Serializable so that the factory crosses into the Supervisor's domain as a copy.
		/// </summary>
		[Serializable]
		public class Factory
		{
			public string Database;

			public UnitServer Create()
			{
				return new UnitServer(this.Database);
			}
		}

		private readonly Thread thread;
		private Exception startError;
		private readonly SpvSession session;
		private readonly Dictionary<string, SpvSessionConnection> connections = new Dictionary<string, SpvSessionConnection>();

		public UnitServer(string database)
		{
			ManualResetEvent started = new ManualResetEvent(false);
			this.thread = new Thread(() =>
			{
				try
				{
					// Loaded in install mode on the fixture domain's database, with no server
					// port.
					new SpvServerLoader().LoadServer(FxExecutionModes.StandAlone, true, null, database, "tcp", null, "Supervisor VS", null, null, null, null);
					FxFramework.Framework.CloseSplashWindow();
				}
				catch (Exception e)
				{
					this.startError = e;
				}
				// Signalled even on failure. The message loop runs only after a successful start.
				started.Set();
				if (this.startError == null)
					Application.Run();
			});
			this.thread.Name = "Server Thread";
			this.thread.SetApartmentState(ApartmentState.STA);
			this.thread.IsBackground = true;
			this.thread.Start();
			// Loading the server may take long, so the wait allows two minutes at most.
			if (!started.WaitOne(120000))
				throw new TimeoutException("the Supervisor server did not start");
			if (this.startError != null)
				throw new InvalidOperationException("the Supervisor server did not start: " + this.startError);
			FxValidator validator = new FxValidator();
			// The first user of the list, with an empty password. The connections below all belong
			// to this session.
			this.session = (SpvSession)validator.GetSession(typeof(SpvSession), validator.GetUserList()[0], string.Empty, true);
		}

		/// <summary>Runs a function on the server's thread, as the server's own code does (FxFramework.Invoke)</summary>
		private static T OnServer<T>(Func<T> function)
		{
			// The framework's Invoke returns object, hence the cast.
			return (T)FxFramework.Server.Invoke(function);
		}

		/// <summary>Waits until the function (run on the server's thread) returns null; returns its last answer</summary>
		private static string Wait(Func<string> notYet, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			string last;
			// The function runs on the server's thread every 200 ms until it gives null or the
			// time is up; its last answer comes back.
			while ((last = OnServer(notYet)) != null && DateTime.Now < end)
				Thread.Sleep(200);
			return last;
		}

		private static VSUnit FindUnit(string name)
		{
			FxCollection units = new FxCollection(typeof(VSUnit));
			units.AddCondition("Name", FxOperator.IsEqualTo, name);
			units.GetObjects();
			// The first unit with that name, or null. The found object is turned into a reference
			// and loaded in full.
			return units.HaveObjects() ? (VSUnit)((FxReference)(FxDBObject)units.Objects[0]).GetFullObject() : null;
		}

		public string Translate(string key)
		{
			return OnServer(() => FxFramework.Framework.Translator.GetLocalizedString(key));
		}

		/// <summary>
		/// Adds a VS unit as its editor does (the unit, its remote password, a connection address that is its primary
		/// address) and connects to it as SpvRoot.Connect does; "" once the first status is stored, or what went wrong
		/// </summary>
		public string AddUnitAndConnect(string name, string address, string password)
		{
			FxReference unit = OnServer(() =>
			{
				VSUnit newUnit = new VSUnit();
				newUnit.Name = name;
				newUnit.RemotePassword = password;
				newUnit.ConfirmRemotePassword = password;
				StandInUnit.AddPrimaryAddress(newUnit, address);
				newUnit.Save();
				// What the client sends over remoting: the unit's type and key
				return new FxReference(newUnit.RealObjectType, newUnit.GetKeys());
			});
			// SpvRoot.Connect: the primary address, the status updated every 5 s (connectionUpdateStatusInterval)
			SpvSessionConnection connection = this.session.Connect(unit, address, 5000, false, false);
			// The other calls read this map under the same lock.
			lock (this.connections)
				this.connections[name] = connection;
			// Connected, or refused: the error that the main window shows (SpvRoot.connection_ConnectionErrorOccurred)
			Wait(() => connection.State == SpvConnectionStates.Connected || connection.ConnectionError != null || connection.IsDisposed ? null : "", 30);
			// The wait above ends at the first of connected, an error or disposal, or after 30 s.
			// Here null means connected; otherwise the result is the state, the error's message
			// and its full text, as "Disconnected: message\n..." which the tests match.
			string state = OnServer(() => connection.State == SpvConnectionStates.Connected ? null
				: connection.State + (connection.ConnectionError == null ? "" : ": " + connection.ConnectionError.Message + "\n" + connection.ConnectionError));
			if (state != null)
				return "not connected: " + state;
			// Connecting does not wait for the first status. Until the serial and the cameras are
			// stored, "no status stored" comes back after 30 s; null, the stored case, becomes "".
			return Wait(() =>
			{
				VSUnit stored = (VSUnit)unit.GetFullObject();
				stored.Cameras.GetObjects();
				return stored.SerialNum != null && stored.Cameras.HaveObjects() ? null : "no status stored";
			}, 30) ?? "";
		}

		/// <summary>The unit's session on the unit, as SpvRoot asks it for the unit's web configuration page</summary>
		public string SessionID(string name)
		{
			SpvSessionConnection connection;
			lock (this.connections)
				connection = this.connections[name];
			// The unit's reference is read on the server's thread, while the session ID is asked
			// on the caller's.
			return connection.GetSessionID(OnServer(() => (FxReference)(FxDBObject)FindUnit(name)));
		}

		/// <summary>
		/// Opens the page as SpvRoot.OpenIEInfoCompleted does (FxInternetExplorerWrapper, its OnQuit handled), on the
		/// server's thread, whose message loop serves the window (in a domain of its own, away from the other tests'
		/// windows); once the page is shown, quits it. What the window showed, and whether OnQuit followed.
		/// </summary>
		public string OpenWebPage(string url)
		{
			// The wrapper type is looked up by name in the Supervisor's assembly; true makes a
			// missing type throw.
			Type wrapperType = typeof(SpvRoot).Assembly.GetType("CymeNix.Supervisor.Objects.FxInternetExplorerWrapper", true);
			StringBuilder result = new StringBuilder();
			ManualResetEvent done = new ManualResetEvent(false);
			// Queued to the server's thread without waiting, so the caller can wait on done while
			// the loop serves the window.
			FxFramework.Server.BeginInvoke(new MethodInvoker(() =>
			{
				try
				{
					IDisposable wrapper = (IDisposable)Activator.CreateInstance(wrapperType, new object[] { false });
					// The wrapper's private browser object, read for its page text, its address
					// and Busy.
					object explorer = wrapperType.GetField("internetExplorer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(wrapper);
					string shown = null;
					System.Windows.Forms.Timer poll = new System.Windows.Forms.Timer();
					wrapperType.GetEvent("OnQuit").AddEventHandler(wrapper, new EventHandler((sender, e) =>
					{
						result.Append("OnQuit raised\n");
						try
						{
							// Once the browser has quit, reading Busy throws a COMException that
							// reflection wraps; that marks the browser as closed.
							explorer.GetType().GetProperty("Busy").GetValue(explorer, null);
						}
						catch (System.Reflection.TargetInvocationException closed) when (closed.InnerException is System.Runtime.InteropServices.COMException)
						{
							result.Append("closed after Quit\n");
						}
						result.Append("page:\n" + shown);
						poll.Dispose();
						wrapper.Dispose();
						done.Set();
					}));
					wrapperType.GetMethod("Navigate").Invoke(wrapper, new object[] { url });
					DateTime end = DateTime.Now.AddSeconds(30);
					poll.Interval = 100;
					poll.Tick += (sender, e) =>
					{
						string text = (string)explorer.GetType().GetProperty("PageText").GetValue(explorer, null);
						// The page is taken once it shows "Save" or after 30 s. It is taken only
						// once, so Quit is called a single time.
						if (shown == null && (text.Contains("Save") || DateTime.Now > end))
						{
							shown = text;
							result.Append("address: " + explorer.GetType().GetProperty("LocationURL").GetValue(explorer, null) + "\n");
							wrapperType.GetMethod("Quit").Invoke(wrapper, null);
						}
					};
					poll.Start();
				}
				catch (Exception e)
				{
					// A failure before OnQuit ends the wait here, with the exception's text as the
					// result.
					result.Append(e);
					done.Set();
				}
			}));
			// No OnQuit within 60 s is reported in the result rather than thrown.
			if (!done.WaitOne(60000))
				result.Append("\nno OnQuit after 60 s");
			return result.ToString();
		}

		/// <summary>The connection's last error, null if none</summary>
		public string ConnectionError(string name)
		{
			SpvSessionConnection connection;
			lock (this.connections)
				connection = this.connections[name];
			return OnServer(() => connection.ConnectionError == null ? null : connection.ConnectionError.ToString());
		}

		private static string Describe(int state, string[] names)
		{
			// A state outside the range of the names prints as its number.
			return state >= 0 && state < names.Length ? names[state] : state.ToString();
		}

		/// <summary>The unit's status as the Supervisor stored it (what the units list, the tree and the viewers show)</summary>
		public string Status(string name)
		{
			return OnServer(() =>
			{
				VSUnit unit = FindUnit(name);
				if (unit == null)
					return "no unit " + name;
				StringBuilder text = new StringBuilder();
				text.Append("unit " + unit.Name + ": serial " + unit.SerialNum + ", model " + unit.Model + ", version " + unit.UnitVersion
					+ ", state " + Describe(unit.State, new string[] { "Unknown", "Ok", "Anomaly", "ConnectionFail", "Fail" }) + ", http port " + unit.HttpPort + "\n");
				text.Append("disk: capacity " + unit.DiskCapacity + ", free " + unit.DiskFreePercent + "%, fail " + unit.DiskFail
					+ ", full " + unit.DiskFull + ", custody key " + unit.CustodyKeyState + "\n");
				if (unit.LocalTemperature != null && unit.MaxLocalTemperature != null)
					text.Append("temperature: " + ((SpvTemperature)unit.LocalTemperature.GetFullObject()).Temperature
						+ ", maximum " + ((SpvTemperature)unit.MaxLocalTemperature.GetFullObject()).Temperature + "\n");
				// One row of names per kind, in the order of kinds and collections, indexed by the
				// object's state.
				string[][] states = {
					new string[] { "idle", "recording", "recording event", "", "recording alarm", "lost signal" },
					new string[] { "off", "on", "open", "closed" },
					new string[] { "off", "on", "open", "closed" } };
				string[] kinds = { "camera", "input", "output" };
				FxCollection[] collections = { unit.Cameras, unit.BinaryInputs, unit.BinaryOutputs };
				for (int i = 0; i < collections.Length; i++)
				{
					collections[i].GetFullObjects();
					// Sorted by number in the unit so the text has a fixed order; a repeated
					// number keeps the last object.
					SortedDictionary<int, string> items = new SortedDictionary<int, string>();
					if (collections[i].HaveObjects())
						foreach (FxDBObject item in collections[i].Objects)
						{
							// Anything that is not a camera or an input is taken as an output.
							int id = item is SpvCamera ? ((SpvCamera)item).IdInUnit : item is SpvBinaryInput ? ((SpvBinaryInput)item).IdInUnit : ((SpvBinaryOutput)item).IdInUnit;
							items[id] = kinds[i] + " " + id + " " + item.Name + ": " + Describe(item.State, states[i]) + "\n";
						}
					foreach (string item in items.Values)
						text.Append(item);
				}
				return text.ToString();
			});
		}

		/// <summary>
		/// Switches an output as SpvBinaryOutput.ChangeState does, through the session's connection; "" once done
		/// </summary>
		public string SwitchOutput(string unitName, string outputName)
		{
			SpvSessionConnection connection;
			lock (this.connections)
				connection = this.connections[unitName];
			FxReference output = OnServer(() =>
			{
				FxCollection outputs = new FxCollection(typeof(VSOutput));
				outputs.AddCondition("Unit", FxOperator.IsEqualTo, FindUnit(unitName));
				outputs.GetObjects();
				// null when the unit has no output of that name.
				return (FxReference)(FxDBObject)outputs.SearchObject("Name", FxOperator.Equal, outputName);
			});
			if (output == null)
				return "no output " + outputName;
			IAsyncResult result = connection.BeginChangeOutputState(output, "Test workstation", null, null);
			// Completion is polled on the server's thread for up to 20 s.
			string state = Wait(() => result.IsCompleted ? null : "not completed", 20);
			if (state != null)
				return state;
			try
			{
				// End rethrows whatever the change failed with, and its text is returned.
				connection.EndChangeOutputState(result);
			}
			catch (Exception e)
			{
				return e.ToString();
			}
			return "";
		}

		/// <summary>The output changed events of a unit</summary>
		public string OutputEvents(string unitName)
		{
			return OnServer(() =>
			{
				FxCollection events = new FxCollection(typeof(SpvOutputChangedEvent));
				events.AddCondition("Unit", FxOperator.IsEqualTo, FindUnit(unitName));
				events.GetObjects();
				StringBuilder text = new StringBuilder();
				if (events.HaveObjects())
					foreach (SpvOutputChangedEvent changed in events.Objects)
						text.Append("output changed: " + ((FxDBObject)changed.Output.GetFullObject()).Name + " by " + changed.MachineName + "\n");
				return text.ToString();
			});
		}

		/// <summary>
		/// Adds a unit group of the named units (added first, if missing) as its editor does, and connects to it as
		/// SpvRoot.Connect does; the group's connection state and its members' connections
		/// </summary>
		public string AddGroupAndConnect(string groupName, string[] unitNames, string[] addresses, string password)
		{
			// Each lambda runs before OnServer returns, so it reads the current i. The loop stops
			// at the first unit that fails to connect, with that unit's error.
			for (int i = 0; i < unitNames.Length; i++)
				if (OnServer(() => FindUnit(unitNames[i]) == null ? "missing" : null) != null)
				{
					string error = this.AddUnitAndConnect(unitNames[i], addresses[i], password);
					if (error != "")
						return error;
				}
			FxReference group = OnServer(() =>
			{
				SpvUnitGroup newGroup = new SpvUnitGroup();
				newGroup.Name = groupName;
				foreach (string unitName in unitNames)
				{
					SpvUnitGroupSingleUnit member = new SpvUnitGroupSingleUnit();
					member.UnitGroup = newGroup;
					// Each member must have at least one camera: its first camera becomes a group
					// camera.
					member.Unit = FindUnit(unitName);
					newGroup.InsertChildObject(member);
					VSUnit unit = FindUnit(unitName);
					unit.Cameras.GetObjects();
					SpvUnitGroupCamera camera = new SpvUnitGroupCamera();
					camera.UnitGroup = newGroup;
					camera.Camera = (FxReference)(FxDBObject)unit.Cameras.Objects[0];
					newGroup.InsertChildObject(camera);
				}
				newGroup.Save();
				return new FxReference(newGroup.RealObjectType, newGroup.GetKeys());
			});
			// A group has no address of its own.
			SpvSessionConnection connection = this.session.Connect(group, null, 5000, false, false);
			lock (this.connections)
				this.connections[groupName] = connection;
			// Waits up to 30 s; the state is reported below, whatever it reached.
			Wait(() => connection.State == SpvConnectionStates.Connected ? null : connection.State.ToString(), 30);
			return OnServer(() =>
			{
				List<string> members = new List<string>();
				// The members' connection state is non-public and is read by reflection.
				foreach (DictionaryEntry pair in connection.Connections)
					members.Add(((FxDBObject)pair.Key).Name + " " + typeof(SpvConnection).GetProperty("State", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pair.Value, null));
				members.Sort();
				return "group " + ((FxDBObject)group.GetFullObject()).Name + ": " + connection.State + ", members " + string.Join(", ", members.ToArray());
			});
		}

		public void Stop()
		{
			if (FxFramework.Framework != null)
				FxFramework.Server.Invoke(new MethodInvoker(() =>
				{
					FxFramework.Framework.Dispose();
					// ExitThread ends Application.Run on the server's thread, after the framework
					// has been disposed there.
					Application.ExitThread();
				}));
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>supervisorApp's client domain, for the unit dialog</summary>
	public class UnitDialogClient : MarshalByRefObject
	{
		/// <summary>The panels of accept and cancel buttons (FxOldCommandPanel) that the dialog of a new VS unit shows</summary>
		public string CommandPanels(FxValidator validator)
		{
			return RunningSupervisor.AsAdministrator(validator, client =>
			{
				// The main window's root, whose state the unit's connection panel asks
				using (SpvRoot root = new SpvRoot())
				{
					// Set before the dialog is made, since its connection panel reads the root's
					// state.
					client.RootObject = root;
					using (Control form = (Control)client.GetObjectViewerForm(FxViewerStyle.Dialog, new FxObject[] { new VSUnit() }, null, false))
						return CommandPanels(form).ToString();
				}
			});
		}

		private static int CommandPanels(Control control)
		{
			// Counted through the whole control tree, nested panels included.
			int panels = control is FxOldCommandPanel ? 1 : 0;
			foreach (Control child in control.Controls)
				panels += CommandPanels(child);
			return panels;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
