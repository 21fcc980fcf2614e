using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using CymeNix.Framework;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.VS;
using CymeNix.Supervisor.WinUI;

namespace Supervisor.Tests
{
	/// <summary>
	/// bin/VSUnit.exe as a process: one unit and the TV monitors asked for, on free ports; killed on Dispose.
	/// </summary>
	public class StandInUnit : IDisposable
	{
		private readonly Process process;
		public readonly int Port;
		public readonly List<int> MonitorPorts = new List<int>();

		public StandInUnit(string arguments)
		{
			// The program sits three folders above the test assembly's folder, under bin, and is
			// run through mono.
			string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "VSUnit.exe"));
			// The caller's arguments follow port=0, which lets the unit take a free port and
			// announce it.
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" port=0 " + arguments);
			info.UseShellExecute = false;
			// Standard output is read for the lines that announce the unit's and the monitors'
			// addresses.
			info.RedirectStandardOutput = true;
			this.process = Process.Start(info);
			Match monitors = Regex.Match(arguments, @"monitors=(\S+)");
			// One line for the unit plus one per comma-separated monitor: "monitors=a,b" waits for
			// three lines.
			int lines = 1 + (monitors.Success ? monitors.Groups[1].Value.Split(',').Length : 0);
			string line;
			// Reading stops at the expected count, at the end of the output, or at the first line
			// that is not an announcement. Port stays 0 if the unit's line never came.
			while (lines-- > 0 && (line = this.process.StandardOutput.ReadLine()) != null)
			{
				Match match = Regex.Match(line, @"^(unit|monitor) .* http://127\.0\.0\.1:(\d+)/$");
				if (!match.Success)
					break;
				if (match.Groups[1].Value == "unit")
					this.Port = int.Parse(match.Groups[2].Value);
				else
					this.MonitorPorts.Add(int.Parse(match.Groups[2].Value));
			}
		}

		/// <summary>GET /stand-in/state: what the unit and each monitor were last told</summary>
		public string State()
		{
			using (WebClient client = new WebClient())
				return client.DownloadString("http://127.0.0.1:" + this.Port + "/stand-in/state");
		}

		/// <summary>The "[monitor port]" section of the state</summary>
		public string MonitorState(int port)
		{
			string state = this.State();
			int start = state.IndexOf("[monitor " + port + "]");
			// A monitor the unit has not reported yet gives an empty section, so WaitMonitor keeps
			// polling.
			if (start < 0)
				return string.Empty;
			// The section runs up to the next header and keeps its own last newline: with start 10
			// and the next "\n[" at 30, it holds 21 characters ending with "\n".
			int end = state.IndexOf("\n[", start + 1);
			return end < 0 ? state.Substring(start) : state.Substring(start, end - start + 1);
		}

		/// <summary>Waits until the monitor's section holds the text (the Supervisor sends its requests asynchronously)</summary>
		public string WaitMonitor(int port, string text, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			string state = this.MonitorState(port);
			// Polls every 100 ms until the deadline. The last state comes back either way, so the
			// caller's assertion shows it.
			while (!state.Contains(text) && DateTime.Now < end)
			{
				Thread.Sleep(100);
				state = this.MonitorState(port);
			}
			return state;
		}

		public void Dispose()
		{
			// Kill throws InvalidOperationException when the process has already ended. The handle
			// is disposed either way.
			try { this.process.Kill(); } catch (InvalidOperationException) { }
			this.process.Dispose();
		}

		/// <summary>The unit's primary connection address, a LAN one, as the unit editor adds it (the unit not saved yet)</summary>
		public static void AddPrimaryAddress(SpvSingleUnit unit, string unitAddress)
		{
			SpvConnectionAddress address = new SpvConnectionAddress();
			address.Unit = unit;
			address.Name = "LAN";
			address.UnitAddress = unitAddress;
			// Nothing is saved here; the caller saves the unit with the address among its
			// children.
			unit.InsertChildObject(address);
			unit.PrimaryAddress = address;
		}

		/// <summary>
		/// Saves a new VS unit reached at a stand-in's port (its LAN address) with its camera 2, and chooses that camera in the
		/// unit's download section as the section does (SpvDownloadCamera). Runs in the Supervisor's domain.
		/// </summary>
		public static SpvDownloadCamera SaveUnitDownloadingCamera2(VSUnit unit, int port, string cameraName)
		{
			AddPrimaryAddress(unit, "127.0.0.1:" + port);
			VSCamera camera = new VSCamera();
			camera.Unit = unit;
			// The unit's camera number 2, as the method's name says.
			camera.IdInUnit = 2;
			camera.Name = cameraName;
			unit.InsertChildObject(camera);
			// The unit and its camera are saved before the download row that refers to them is
			// inserted.
			unit.Save();
			SpvDownloadCamera download = new SpvDownloadCamera();
			// The casts through FxDBObject reach the framework's conversion to FxReference.
			download.Unit = (FxReference)(FxDBObject)unit;
			download.Camera = (FxReference)(FxDBObject)camera;
			download.Insert();
			return download;
		}
	}

	/// <summary>
	/// A thread of its own that creates the Supervisor server and makes every call into it (the server's calls
	/// must come from the thread that created it), so that the tests may run on any thread of the runner.
	/// </summary>
	public class ServerThread : IDisposable
	{
		/// <summary>
		/// Actions run one at a time, in the order added, on the single thread below.
		/// </summary>
		private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		private readonly Thread thread;

		public ServerThread()
		{
			this.thread = new Thread(() =>
			{
				// The loop ends once CompleteAdding has been called and the queue is drained.
				foreach (Action action in this.work.GetConsumingEnumerable())
					action();
			});
			this.thread.SetApartmentState(ApartmentState.STA);
			// A background thread does not keep the test process alive if an action hangs.
			this.thread.IsBackground = true;
			this.thread.Start();
		}

		public T Invoke<T>(Func<T> function)
		{
			T result = default(T);
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				this.work.Add(() =>
				{
					try { result = function(); }
					catch (Exception e) { error = e; }
					done.Set();
				});
				// Must not be called from an action on this thread, since it would then wait on
				// its own queue.
				done.Wait();
			}
			if (error != null)
				throw new Exception(error.ToString(), error);
			return result;
		}

		public void Invoke(Action action)
		{
			this.Invoke<object>(() => { action(); return null; });
		}

		public void Dispose()
		{
			this.work.CompleteAdding();
			this.thread.Join(10000);
		}
	}

	/// <summary>
	/// A database installed by the program's loader, then the server that the program runs on it afterwards
	/// (not in install mode: the patrol daemon and the monitor tours start only then), on a thread of its own.
	/// </summary>
	public class RunningSupervisor : IDisposable
	{
		/// <summary>
		/// This field hides the System.Threading.Thread type inside the class, hence the full names
		/// below.
		/// </summary>
		public readonly ServerThread Thread = new ServerThread();
		private SupervisorDomain installed;
		private SupervisorDomain running;

		public RunningSupervisor()
		{
			this.Thread.Invoke(() =>
			{
				this.installed = new SupervisorDomain();
				string database = this.installed.ConnectionString("Supervisor VS");
				// The first domain installs the database (installMode true). It is stopped before
				// the second domain opens the same file without install mode.
				this.installed.Host.Start(FxExecutionModes.StandAlone, true, database, null, null);
				this.installed.Host.Stop();
				this.running = new SupervisorDomain();
				this.running.Host.Start(FxExecutionModes.StandAlone, false, database, null, null);
			});
		}

		/// <summary>Runs a non-capturing function inside the server's domain, on the server's thread</summary>
		public T Run<T>(Func<T> function)
		{
			// The function is passed into the server's domain and its result is passed back, so
			// both must cross domains.
			return this.Thread.Invoke(() => this.running.Host.Run(function));
		}

		/// <summary>
		/// Calls a client of supervisorApp (its folder and settings) in a domain of its own, on an STA thread of its own,
		/// while the server's thread runs its messages (the client's calls reach the server so), for up to the seconds
		/// given: what the call returned, or its exception
		/// </summary>
		public string InClient<TClient>(Func<TClient, FxValidator, string> call, int seconds) where TClient : MarshalByRefObject
		{
			// The validator comes from the server's domain; the client domain logs in through it.
			FxValidator validator = this.Run(() => new FxValidator());
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = Path.Combine(ServicesTests.Root, "bin");
			setup.ConfigurationFile = Path.Combine(ServicesTests.Root, "bin", "supervisorApp.exe.config");
			AppDomain domain = AppDomain.CreateDomain("SupervisorClient " + Guid.NewGuid().ToString("N"), null, setup);
			try
			{
				// The client type is loaded from the test assembly's path, since the domain's base
				// folder is bin.
				TClient client = (TClient)domain.CreateInstanceFromAndUnwrap(typeof(TClient).Assembly.Location, typeof(TClient).FullName);
				string done = null;
				System.Threading.Thread thread = new System.Threading.Thread(() =>
				{
					try { done = call(client, validator); }
					catch (Exception e) { done = e.ToString(); }
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				// One second of pumping per round while the client thread lives, so at most the
				// given number of seconds.
				for (int i = 0; i < seconds && thread.IsAlive; i++)
					this.Run(Pump);
				// A client still running after one more second gives this text instead of its
				// result. The domain is unloaded either way.
				return thread.Join(1000) ? done : "the client did not end";
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		/// <summary>In a client's domain: supervisorApp's client (SpvClient with SpvWinUIManager) logged in as the administrator, for the job</summary>
		public static string AsAdministrator(FxValidator validator, Func<SpvClient, string> job)
		{
			using (SpvWinUIManager uiManager = new SpvWinUIManager())
			using (SpvClient client = new SpvClient(uiManager, null, "Supervisor VS", "Supervisor VS", null, false, null, true, 0))
			{
				((FxFramework)client).ExecutionMode = FxExecutionModes.StandAlone;
				// The first user of the validator's list, with an empty password.
				client.SetSession((SpvSession)validator.GetSession(typeof(SpvSession), validator.GetUserList()[0], string.Empty, true));
				return job(client);
			}
		}

		/// <summary>Lets the server's thread run its messages and its timer (FrameworkTick) for a second</summary>
		public static string Pump()
		{
			// Calls DoEvents every 20 ms. The string result lets it go through Run.
			for (DateTime end = DateTime.Now.AddSeconds(1); DateTime.Now < end; System.Threading.Thread.Sleep(20))
				System.Windows.Forms.Application.DoEvents();
			return "pumped";
		}

		public void Dispose()
		{
			// Both domains are disposed on the server thread, the running one before the
			// installing one, and only then is the thread stopped.
			this.Thread.Invoke(() =>
			{
				if (this.running != null)
					this.running.Dispose();
				if (this.installed != null)
					this.installed.Dispose();
			});
			this.Thread.Dispose();
		}
	}
}
