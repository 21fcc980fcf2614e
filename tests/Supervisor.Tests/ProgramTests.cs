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
	}
}
