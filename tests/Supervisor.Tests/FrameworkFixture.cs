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
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "spvdb-" + Guid.NewGuid().ToString("N"));
		public readonly FxServer Server;

		public FrameworkFixture()
		{
			Directory.CreateDirectory(this.Folder);
			Thread.CurrentThread.Name = Thread.CurrentThread.Name ?? "Server Thread";
			this.Server = new FxServer(typeof(FxTranslator), typeof(Session),
				"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(this.Folder, "Supervisor.mdb"),
				null, "Supervisor VS", null, null, true, null, FxExecutionModes.StandAlone, null);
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

	[CollectionDefinition("Framework")]
	public class FrameworkCollection : ICollectionFixture<FrameworkFixture>
	{
	}
}
