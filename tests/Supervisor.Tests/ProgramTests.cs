using System;
using System.Collections.Generic;
using System.Data.OleDb;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Supervisor;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// supervisorApp's server as the program starts it: the install, the validator that logs users in.
	/// </summary>
	public class ProgramTests : IClassFixture<ProgramTests.Installed>
	{
		/// <summary>
		/// A database installed by the program's loader in install mode (supervisorApp.exe -InstallMode yes).
		/// </summary>
		public class Installed : IDisposable
		{
			public readonly SupervisorDomain Domain = new SupervisorDomain();

			public Installed()
			{
				this.Domain.Host.Start(FxExecutionModes.StandAlone, true, this.Domain.ConnectionString("Supervisor VS"), null, null);
			}

			public void Dispose()
			{
				this.Domain.Dispose();
			}
		}

		private readonly Installed installed;

		public ProgramTests(Installed installed)
		{
			this.installed = installed;
		}

		private List<string> Column(string sql)
		{
			List<string> values = new List<string>();
			using (OleDbConnection connection = new OleDbConnection(this.installed.Domain.ConnectionString("Supervisor VS")))
			{
				connection.Open();
				using (OleDbCommand command = new OleDbCommand(sql, connection))
				using (OleDbDataReader reader = command.ExecuteReader())
					while (reader.Read())
						values.Add(Convert.ToString(reader.GetValue(0)));
			}
			return values;
		}

		[Fact]
		public void InstallCreatesTheAdministratorTheDefaultUsersQuadLayoutsAndTasks()
		{
			List<string> users = this.Column("SELECT [InternalName] FROM [Users]");
			foreach (string user in new string[] { "Administrator", "Administration", "Playback", "Responder", "MonitorWorker", "GeneralUsersGroup" })
				Assert.Contains(user, users);
			List<string> groups = this.Column("SELECT [InternalName] FROM [SecurityGroups]");
			foreach (string group in new string[] { "Administrators", "Administration", "Playback", "Responder", "MonitorWorker", "GeneralUsersGroup" })
				Assert.Contains(group, groups);
			Assert.NotEmpty(this.Column("SELECT [Id] FROM [QuadsLayouts]"));
			Assert.NotEmpty(this.Column("SELECT [Id] FROM [Tasks]"));
			// The VS driver's classes have their tables too.
			Assert.Empty(this.Column("SELECT [Id] FROM [VSUnits]"));
		}

		[Fact]
		public void TheValidatorGivesASessionForTheRightPasswordOnly()
		{
			string result = this.installed.Domain.Host.Run(() =>
			{
				FxValidator validator = new FxValidator();
				string[] names = validator.GetUserList();
				string administrator = names[0];
				string refused;
				try
				{
					validator.GetSession(typeof(SpvSession), administrator, "wrong", true);
					refused = "accepted";
				}
				catch (FxValidationException)
				{
					refused = "refused";
				}
				FxSession session = validator.GetSession(typeof(SpvSession), administrator, string.Empty, true);
				return names.Length + " " + refused + " " + (session.Identity.UserName == administrator);
			});
			Assert.Equal("6 refused True", result);
		}

		[Fact]
		public void AClientLogsInToAServerOverRemoting()
		{
			// The installed database, served by a server started as "-ExecutionMode Server -ServerPort <port>".
			using (SupervisorDomain server = new SupervisorDomain())
			using (SupervisorDomain client = new SupervisorDomain())
			{
				string database = System.IO.Path.Combine(server.Folder, "Supervisor VS.mdb");
				System.IO.File.Copy(this.installed.Domain.ConnectionString("Supervisor VS").Substring("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=".Length), database);
				int port = FreePort();
				server.Host.StartServer("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database, port.ToString());

				// The client, as "-ExecutionMode Client -ServerName 127.0.0.1 -ServerPort <port>" connects.
				client.Set("port", port.ToString());
				string result = client.Host.Run(() =>
				{
					FxValidator validator = new SpvClientLoader().LoadClient(FxExecutionModes.Client, false, null, null, "tcp", "0", "127.0.0.1",
						(string)AppDomain.CurrentDomain.GetData("port"), "Supervisor VS", null);
					string[] users = validator.GetUserList();
					string refused = "accepted";
					try
					{
						validator.GetSession(typeof(SpvSession), users[0], "wrong", true);
					}
					catch (Exception)
					{
						// The server hides the details of its exceptions from remote clients (CustomErrorsMode.On).
						refused = "refused";
					}
					FxSession session = validator.GetSession(typeof(SpvSession), users[0], string.Empty, true);
					return users.Length + " " + refused + " " + session.Identity.UserName.Equals(users[0]);
				});
				Assert.Equal("6 refused True", result);
			}
		}

		[Fact]
		public void NoServerGivesTheClientARemotingError()
		{
			using (SupervisorDomain client = new SupervisorDomain())
			{
				client.Set("port", FreePort().ToString());
				string result = client.Host.Run(() =>
				{
					FxValidator validator = new SpvClientLoader().LoadClient(FxExecutionModes.Client, false, null, null, "tcp", "0", "127.0.0.1",
						(string)AppDomain.CurrentDomain.GetData("port"), "Supervisor VS", null);
					try
					{
						validator.GetUserList();
						return "answered";
					}
					catch (System.Net.Sockets.SocketException)
					{
						return "SocketException";
					}
					catch (System.Runtime.Remoting.RemotingException)
					{
						return "RemotingException";
					}
				});
				// The program shows its Retry/Cancel box for either.
				Assert.NotEqual("answered", result);
			}
		}

		[Fact]
		public void RepairMovesTheIntactObjectsIntoTheNewDatabase()
		{
			using (SupervisorDomain old = new SupervisorDomain())
			using (SupervisorDomain fresh = new SupervisorDomain())
			using (SupervisorDomain move = new SupervisorDomain())
			{
				// The damaged database holds a unit group.
				old.Host.Start(FxExecutionModes.StandAlone, true, old.ConnectionString("Supervisor VS"), null, null);
				old.Host.Run(() =>
				{
					CymeNix.Supervisor.Objects.SpvUnitGroup group = new CymeNix.Supervisor.Objects.SpvUnitGroup();
					group.Name = "North gate";
					group.Insert();
					return group.Id;
				});
				old.Host.Stop();
				// RepairDatabase makes a new database with "-installmode yes", then moves the data with "-MoveData <new>".
				fresh.Host.Start(FxExecutionModes.StandAlone, true, fresh.ConnectionString("New"), null, null);
				fresh.Host.Stop();
				move.Host.Start(FxExecutionModes.StandAlone, false, old.ConnectionString("Supervisor VS"), null, fresh.ConnectionString("New"));
				move.Host.Stop();
				using (OleDbConnection connection = new OleDbConnection(fresh.ConnectionString("New")))
				{
					connection.Open();
					using (OleDbCommand command = new OleDbCommand("SELECT COUNT(*) FROM [VirtualUnits] WHERE [Name] = 'North gate'", connection))
						Assert.Equal(1, command.ExecuteScalar());
				}
			}
		}

		private static int FreePort()
		{
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
