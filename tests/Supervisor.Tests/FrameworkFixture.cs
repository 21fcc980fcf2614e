using System;
using System.IO;
using System.Threading;
using CymeNix.Framework;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// A stand-alone framework server, installed on a new database in a temporary folder, as
	/// supervisorApp.exe -InstallMode yes makes it; one for the whole run (FxFramework.Framework is static).
	/// </summary>
	public class FrameworkFixture : IDisposable
	{
		/// <summary>
		/// A new folder per run, so runs never share a database.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "spvdb-" + Guid.NewGuid().ToString("N"));
		public FxServer Server;

		public FrameworkFixture()
		{
			Directory.CreateDirectory(this.Folder);
			// Install mode creates the database.
			this.Start(true);
		}

		private void Start(bool installMode)
		{
			// A thread's Name can be set only once; setting it again throws
			// InvalidOperationException.
			if (Thread.CurrentThread.Name == null)
				Thread.CurrentThread.Name = "Server Thread";
			this.Server = new FxServer(typeof(FxTranslator), typeof(Session), this.ConnectionString,
				null, "Supervisor VS", null, null, installMode, null, FxExecutionModes.StandAlone, null);
		}

		/// <summary>
		/// Closes the server and starts it again on the same database, as the program's next start does.
		/// </summary>
		public void Restart()
		{
			// Disposed first, so the static framework never holds two servers.
			this.Server.Dispose();
			this.Start(false);
		}

		public string DataFile
		{
			get { return Path.Combine(this.Folder, "Supervisor.mdb"); }
		}

		public string ConnectionString
		{
			get { return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this.DataFile; }
		}

		public void Dispose()
		{
			this.Server.Dispose();
			// An IOException, such as a file still held open, is ignored; the folder may then
			// stay.
			try { Directory.Delete(this.Folder, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// The program's session class stands in Supervisor.Core (SpvSession); the framework's own needs a public constructor.
	/// </summary>
	public class Session : FxSession
	{
		public Session(CymeNix.Framework.Security.FxSecurityUser user) : base(user)
		{
		}
	}

	/// <summary>
	/// xUnit builds one FrameworkFixture for every class in this collection and runs them one after
	/// another.
	/// </summary>
	[CollectionDefinition("Framework")]
	public class FrameworkCollection : ICollectionFixture<FrameworkFixture>
	{
	}
}
