using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI.Forms;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.VS;
using CymeNix.Supervisor.WinUI;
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
				// true: install mode, which creates the database with its default users, groups,
				// quad layouts and tasks.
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

		/// <summary>
		/// First column of each row as text, on a connection of its own to the installed database.
		/// </summary>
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
				// The server gets a copy, so its changes do not reach the shared database. The
				// Substring holds only while the connection string starts with exactly that
				// provider prefix.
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
				// The damaged database is closed before the fresh one is made and the move reads
				// it.
				old.Host.Stop();
				// RepairDatabase makes a new database with "-installmode yes", then moves the data with "-MoveData <new>".
				fresh.Host.Start(FxExecutionModes.StandAlone, true, fresh.ConnectionString("New"), null, null);
				fresh.Host.Stop();
				// false: no install. The last argument is the database the data moves to, as with
				// -MoveData.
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

		/// <summary>
		/// Freeware mode, turned on by the FreewareMode setting as supervisorApp's Main reads it: the client's life cycle
		/// (SpvClientLoader in a domain of its own, as supervisorApp runs it, against a server whose thread runs the message
		/// loop through which the framework answers) logs in and opens the main window, which takes one unit only.
		/// </summary>
		[Fact]
		public void FreewareModeTakesOneUnitOnly()
		{
			using (SupervisorDomain server = new SupervisorDomain())
			{
				string database = Path.Combine(server.Folder, "Supervisor VS.mdb");
				File.Copy(this.installed.Domain.ConnectionString("Supervisor VS").Substring("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=".Length), database);
				server.Host.StartServer("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database, FreePort().ToString());
				// The user's login comes after the server's first measure of the database, which the main window shows
				UnitTests.WaitFor(() => server.Host.Run(() => FxFramework.Server.DatabaseInformation == null ? "" : "measured"), "measured", 60);
				// supervisorApp's client domain: the program's folder (SpvWinUIManager loads Supervisor.VS.WinUI.dll from it) and settings
				AppDomainSetup setup = new AppDomainSetup();
				// The program's bin folder, three levels above the test's base directory.
				setup.ApplicationBase = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
				setup.ConfigurationFile = Path.Combine(setup.ApplicationBase, "supervisorApp.exe.config");
				AppDomain domain = AppDomain.CreateDomain("SupervisorClient", null, setup);
				try
				{
					FreewareClient client = (FreewareClient)domain.CreateInstanceFromAndUnwrap(typeof(FreewareClient).Assembly.Location, typeof(FreewareClient).FullName);
					// The validator is made in the server's domain and handed to the client
					// domain.
					string result = client.Run(server.Host.Run(() => new FxValidator()));
					Assert.Equal("login accepted\nsaved First unit\nrefused Second unit: " + client.Refusal + "\nmain window closed\n", result);
				}
				finally
				{
					AppDomain.Unload(domain);
				}
			}
		}

		private static int FreePort()
		{
			// Port 0 lets the system pick a free port; the listener is stopped so the caller can
			// bind it.
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}

	/// <summary>
	/// supervisorApp's client domain: Main's reading of the FreewareMode setting, then SpvClientLoader's life cycle (login,
	/// licence checks, main window) on an STA thread whose Windows Forms timer plays the user: it accepts the login, saves
	/// two VS units from the main window as the unit editor's Accept does (Validate, then Save), and closes the main window.
	/// </summary>
	public class FreewareClient : MarshalByRefObject
	{
		/// <summary>The text of the refusal that the program gives for one unit too many</summary>
		public string Refusal;
		private bool busy;

		public string Run(FxValidator validator)
		{
			StringBuilder log = new StringBuilder();
			Exception error = null;
			// The login writes the last user into the program's Startup.config
			string startup = new FxStartupManager().FullStartupFileName;
			// Startup.config is deleted afterwards only when this run created it, so an existing
			// file is left.
			bool hadStartup = File.Exists(startup);
			Thread thread = new Thread(() =>
			{
				try
				{
					Hashtable arguments = FxLoader.ProcessArguments(new string[] { "-FreewareMode", "1" },
						new FxParameter[] { new FxParameter("FreewareMode", false, null, "with 1 value enables freeware mode") }, null);
					SpvClientLoader loader = new SpvClientLoader();
					validator = loader.LoadClient(FxExecutionModes.StandAlone, false, null, validator, null, null, null, null, "Supervisor VS", null);
					using (System.Windows.Forms.Timer user = new System.Windows.Forms.Timer())
					{
						DateTime end = DateTime.Now.AddSeconds(180);
						// The user acts every 200 ms and waits at most 180 seconds for the main
						// window.
						user.Interval = 200;
						user.Tick += (sender, e) => this.Play(user, log, end);
						user.Start();
						// The argument is looked up in lower case, as ProcessArguments keys it.
						loader.RunClientLifeCycle(true, null, null, null, null, (string)arguments["freewaremode"] == "1", false, validator,
							typeof(SpvWinUIManager), null, "Supervisor VS", null, null, false, null, 0);
					}
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			// Windows Forms and its timer need an STA thread running a message loop.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (!hadStartup)
				File.Delete(startup);
			// The client thread's exception is rethrown with its full text, so its stack shows in
			// the test's failure.
			if (error != null)
				throw new Exception(error.ToString());
			return log.ToString();
		}

		private void Play(System.Windows.Forms.Timer user, StringBuilder log, DateTime end)
		{
			try
			{
				// A copy, because closing a form changes Application.OpenForms while it is walked.
				foreach (Form form in new ArrayList(Application.OpenForms))
				{
					FxLoginForm login = form as FxLoginForm;
					// DialogResult None: the login has not been answered yet, so it is accepted
					// once.
					if (login != null && login.Visible && login.DialogResult == DialogResult.None)
					{
						log.Append("login accepted\n");
						login.Password = string.Empty;
						((Button)login.AcceptButton).PerformClick();
						return;
					}
					if (form.GetType().DeclaringType == typeof(MessageBox) && form.Visible)
					{
						// The program's box for an error
						log.Append("box " + form.Text + "\n");
						form.Close();
						return;
					}
				}
				// Until a main window is open and visible there is nothing to do. After the
				// deadline the timer stops so the run can end.
				if (FxFramework.Framework == null || FxFramework.Client.UiManager.WindowsList.Count == 0 || !((Form)FxFramework.Client.UiManager.WindowsList.Peek()).Visible)
				{
					if (DateTime.Now > end)
					{
						log.Append("no main window\n");
						user.Stop();
					}
					return;
				}
				IFxForm top = (IFxForm)FxFramework.Client.UiManager.WindowsList.Peek();
				IList shown = top.Viewer == null ? null : (top.Viewer.EditedObjects ?? top.Viewer.Value as IList);
				// The top window is the main window only when its viewer shows the SpvRoot.
				if (shown == null || shown.Count == 0 || !(shown[0] is SpvRoot))
				{
					// A message box or another window over the main window
					FxDialogBox box = shown != null && shown.Count > 0 ? shown[0] as FxDialogBox : null;
					// busy turns true once the units are saved; only windows seen before that are
					// logged.
					if (!this.busy)
						log.Append("window " + ((Form)top).Text + (box == null ? "" : ": " + box.Label + " " + box.AdditionalInfo) + "\n");
					// Closing the main window: the close is confirmed (Yes: the accept button), the settings are not saved (No)
					bool sure = box != null && box.Label == FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextFxFormSureToClose");
					top.Close(!this.busy || sure ? DialogResult.OK : DialogResult.Cancel);
					return;
				}
				// Once busy, the timer keeps ticking only to answer the windows that closing
				// opens.
				if (this.busy)
					return;
				this.busy = true;
				// Read through the client domain's translator, so it matches the text of the
				// refusal.
				this.Refusal = FxFramework.Framework.Translator.GetLocalizedString("!strExceptionDBSizeExceeded");
				string[] names = new string[] { "First unit", "Second unit" };
				// One unit only is taken in freeware mode, so the second is expected to be
				// refused.
				for (int i = 0; i < names.Length; i++)
				{
					VSUnit unit = new VSUnit();
					unit.Name = names[i];
					unit.RemotePassword = "secret";
					unit.ConfirmRemotePassword = "secret";
					// Each unit gets an address of its own, .1 and .2.
					StandInUnit.AddPrimaryAddress(unit, "192.0.2." + (i + 1));
					try
					{
						unit.Validate(true);
						unit.Save();
						log.Append("saved " + unit.Name + "\n");
					}
					catch (FxException e)
					{
						log.Append("refused " + unit.Name + ": " + e.Message + "\n");
					}
				}
				// Cancel: the program ends instead of showing the login again; closed from the message loop, where the timer
				// ticks again and answers the questions that closing asks
				((Form)top).BeginInvoke(new MethodInvoker(() =>
				{
					top.Close(DialogResult.Cancel);
					log.Append("main window closed\n");
				}));
			}
			catch (Exception e)
			{
				log.Append(e + "\n");
				user.Stop();
				foreach (IFxForm form in FxFramework.Client.UiManager.WindowsList.ToArray())
					form.Close(DialogResult.Cancel);
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
