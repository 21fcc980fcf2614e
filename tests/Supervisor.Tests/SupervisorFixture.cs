using System;
using System.IO;
using System.Threading;
using CymeNix.Framework;
using CymeNix.Supervisor;

namespace Supervisor.Tests
{
	/// <summary>
	/// A Supervisor server in an AppDomain of its own (the framework is one per domain), started by the program's
	/// own loader on a database in a temporary folder, as supervisorApp.exe starts it.
	/// </summary>
	public class SupervisorDomain : IDisposable
	{
		/// <summary>
		/// Each domain gets a folder of its own, removed on Dispose along with the database in it.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "spvapp-" + Guid.NewGuid().ToString("N"));
		private readonly AppDomain domain;
		public readonly SupervisorHost Host;

		public SupervisorDomain()
		{
			Directory.CreateDirectory(this.Folder);
			// Same setup as the test's domain, so the framework and the tests load from the same
			// folder.
			this.domain = AppDomain.CreateDomain("Supervisor " + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
			this.Host = (SupervisorHost)this.domain.CreateInstanceAndUnwrap(typeof(SupervisorHost).Assembly.FullName, typeof(SupervisorHost).FullName);
		}

		/// <summary>
		/// A value that the code run in the domain reads with AppDomain.CurrentDomain.GetData(name).
		/// </summary>
		public void Set(string name, object value)
		{
			this.domain.SetData(name, value);
		}

		public string ConnectionString(string name)
		{
			return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(this.Folder, name + ".mdb");
		}

		public void Dispose()
		{
			// A failed Stop is ignored so that the domain is still unloaded and the folder
			// removed. A folder still in use is left behind.
			try { this.Host.Stop(); } catch (Exception) { }
			AppDomain.Unload(this.domain);
			try { Directory.Delete(this.Folder, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// What runs inside the Supervisor's domain.
	/// </summary>
	public class SupervisorHost : MarshalByRefObject
	{
		public void Start(FxExecutionModes mode, bool installMode, string database, string serverPort, string moveDataTo)
		{
			// A thread's name can be set only once, so a name already given by StartServer is
			// kept.
			if (Thread.CurrentThread.Name == null)
				Thread.CurrentThread.Name = "Server Thread";
			new SpvServerLoader().LoadServer(mode, installMode, null, database, "tcp", serverPort, "Supervisor VS", null, null, null, moveDataTo);
			FxFramework.Framework.CloseSplashWindow();
		}

		/// <summary>
		/// Starts the server as supervisorApp.exe -ExecutionMode Server does: on a thread of its own that then runs the
		/// message loop through which the framework answers its clients.
		/// </summary>
		public void StartServer(string database, string serverPort)
		{
			ManualResetEvent started = new ManualResetEvent(false);
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					this.Start(FxExecutionModes.Server, false, database, serverPort, null);
				}
				catch (Exception e)
				{
					error = e;
				}
				// Signalled even on failure so the caller never waits forever. The message loop
				// runs only after a successful start, until the thread is told to exit.
				started.Set();
				if (error == null)
					System.Windows.Forms.Application.Run();
			});
			thread.Name = "Server Thread";
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			started.WaitOne();
			if (error != null)
				throw new InvalidOperationException("The server did not start: " + error);
		}

		public T Run<T>(Func<T> function)
		{
			return function();
		}

		public void Stop()
		{
			if (FxFramework.Framework != null)
				FxFramework.Framework.Dispose();
		}

		/// <summary>
		/// A null lease keeps the proxy alive. The default lease would expire after some idle
		/// minutes, and later calls would then fail.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
