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
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "spvapp-" + Guid.NewGuid().ToString("N"));
		private readonly AppDomain domain;
		public readonly SupervisorHost Host;

		public SupervisorDomain()
		{
			Directory.CreateDirectory(this.Folder);
			this.domain = AppDomain.CreateDomain("Supervisor " + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
			this.Host = (SupervisorHost)this.domain.CreateInstanceAndUnwrap(typeof(SupervisorHost).Assembly.FullName, typeof(SupervisorHost).FullName);
		}

		public string ConnectionString(string name)
		{
			return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(this.Folder, name + ".mdb");
		}

		public void Dispose()
		{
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
			if (Thread.CurrentThread.Name == null)
				Thread.CurrentThread.Name = "Server Thread";
			new SpvServerLoader().LoadServer(mode, installMode, null, database, "tcp", serverPort, "Supervisor VS", null, null, null, moveDataTo);
			FxFramework.Framework.CloseSplashWindow();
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

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
