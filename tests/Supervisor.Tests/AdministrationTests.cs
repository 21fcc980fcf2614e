using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Security;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.VS;
using CymeNix.Supervisor.WinUI;
using CymeNix.Supervisor.Xml;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// The administration jobs (jobs 12, 13, 17 and 18 of SCOPE.md) through the Supervisor's own code: a configuration
	/// template applied to a unit, a permission removed from a group, the database copied and reopened, the local
	/// settings saved and read back.
	/// </summary>
	public class AdministrationTests
	{
		/// <summary>
		/// The unit's configuration read as the patrol's configuration report reads it (SpvConnection.BeginGetVSConfiguration
		/// stores it as the unit's RecentConfigurationFile), a template made of it as SpvTemplateCreator makes one, a camera
		/// renamed in it, then sent to the unit as SpvSession.SendConfiguration sends it (SpvServer.UploadConfigurationFile).
		/// </summary>
		[Fact]
		public void ATemplateMadeOfAUnitsConfigurationIsSentToTheUnit()
		{
			using (StandInUnit unit = new StandInUnit("name=Templated serial=TPL-1 password=pw cameras=Entrance,Parking"))
			using (SupervisorDomain domain = new SupervisorDomain())
			{
				UnitServer server = domain.Host.Run(new Func<UnitServer>(new UnitServer.Factory { Database = domain.ConnectionString("Supervisor VS") }.Create));
				try
				{
					Assert.Equal("", server.AddUnitAndConnect("Templated", "127.0.0.1:" + unit.Port, "pw"));
					string template = domain.Host.Run(new Func<string>(MakeTemplate));
					Assert.Equal("template Night: VS4, camera 2 Parking", template);
					domain.Host.Run(new Func<string>(SendTemplate));
					string state = UnitTests.WaitFor(unit.State, "config.import: TemplateFile_", 60);
					Assert.Matches(@"config\.import: \S+ rcode=0 ", state);
					Assert.Contains("camera.2: Loading bay ", state);
					Assert.Contains("camera.1: Entrance ", state);
				}
				finally
				{
					server.Stop();
				}
			}
		}

		private static T OnServer<T>(Func<T> function)
		{
			return (T)FxFramework.Server.Invoke(function);
		}

		private static FxReference TemplatedUnit()
		{
			FxCollection units = new FxCollection(typeof(VSUnit));
			units.AddCondition("Name", FxOperator.IsEqualTo, "Templated");
			units.GetObjects();
			return (FxReference)(FxDBObject)units.Objects[0];
		}

		private static string MakeTemplate()
		{
			SpvConnection connection = OnServer(() => ((SpvServer)FxFramework.Framework).Connect(TemplatedUnit(), null, 30000, false, false, false));
			IAsyncResult result = OnServer(() => connection.BeginGetVSConfiguration(null, null));
			if (!result.AsyncWaitHandle.WaitOne(30000))
				return "no configuration after 30 s";
			return OnServer(() =>
			{
				connection.EndGetVSConfiguration(result);
				SpvSingleUnit unit = (SpvSingleUnit)TemplatedUnit().GetFullObject();
				// SpvTemplateCreator.CreateTemplate
				SpvTemplate created = new SpvTemplate();
				created.Name = "Night";
				created.Save();
				SpvTemplate template = (SpvTemplate)created.GetCachedVersion();
				File.Copy(unit.RecentConfigurationFile.FileName, template.TemplateFile.FileName, true);
				// The template, read as SpvSendConfSelection.SendTemplate reads it, with a camera renamed
				XmlSerializer serializer = new XmlSerializer(typeof(SpvConfigurationXml));
				SpvConfigurationXml configuration;
				using (StreamReader reader = new StreamReader(template.TemplateFile.FileName))
					configuration = (SpvConfigurationXml)serializer.Deserialize(reader);
				string text = "template " + template.Name + ": " + configuration.unit.model + ", camera " + configuration.CamerasData.cameras[1].idcamera
					+ " " + configuration.CamerasData.cameras[1].cameraname;
				configuration.CamerasData.cameras[1].cameraname = "Loading bay";
				using (StreamWriter writer = new StreamWriter(template.TemplateFile.FileName, false))
					serializer.Serialize(writer, configuration);
				return text;
			});
		}

		private static string SendTemplate()
		{
			return OnServer(() =>
			{
				FxCollection templates = new FxCollection(typeof(SpvTemplate));
				templates.AddCondition("Name", FxOperator.IsEqualTo, "Night");
				templates.GetObjects();
				((SpvServer)FxFramework.Framework).UploadConfigurationFile(TemplatedUnit(), SpvSendConfOptions.SendTemplate,
					(FxReference)(FxDBObject)templates.Objects[0], null, false);
				return "";
			});
		}
			/// <summary>
		/// The installed Responder group loses SpvLiveVideoPermission as the group's editor removes it (its
		/// FxSecurityGroupPermission deleted): the next login of its user lacks it, and the live video section, which the
		/// framework gives only to that permission, is hidden from it (no access) while the recorded video stays.
		/// </summary>
		[Fact]
		public void APermissionRemovedFromAGroupHidesItsSectionAtTheNextLogin()
		{
			using (SupervisorDomain domain = new SupervisorDomain())
			{
				domain.Host.Start(FxExecutionModes.StandAlone, true, domain.ConnectionString("Supervisor VS"), null, null);
				Assert.Equal("live True shown, recorded True", domain.Host.Run(new Func<string>(ResponderLogin)));
				domain.Host.Run(new Func<string>(RemoveLiveVideoFromResponders));
				Assert.Equal("live False hidden, recorded True", domain.Host.Run(new Func<string>(ResponderLogin)));
			}
		}

		private static FxSecurityUser Responder()
		{
			FxCollection users = new FxCollection(typeof(FxSecurityUser));
			users.AddCondition("InternalName", FxOperator.IsEqualTo, DefaultUsers.Responder.ToString());
			users.GetObjects();
			return (FxSecurityUser)users.Objects[0];
		}

		/// <summary>A login of the Responder user: its live and recorded video permissions, and the live section's access</summary>
		private static string ResponderLogin()
		{
			FxSecurityUser user = Responder();
			using (FxSession session = new FxValidator().GetSession(typeof(SpvSession), user.Name, user.Password, true))
				return "live " + session.Identity.CheckPermission(typeof(SpvLiveVideoPermission))
					+ " " + (session.SessionReflector.GetClassSessionInfo(typeof(SpvLiveSection)).AccessLevel == FxAccessLevel.NoAccess ? "hidden" : "shown")
					+ ", recorded " + session.Identity.CheckPermission(typeof(SpvRecordedVideoPermission));
		}

		private static string RemoveLiveVideoFromResponders()
		{
			FxCollection permissions = new FxCollection(typeof(FxSecurityGroupPermission));
			permissions.AddCondition("Group", FxOperator.IsEqualTo, Responder().Group);
			permissions.GetObjects();
			foreach (FxSecurityGroupPermission permission in permissions.Objects)
			{
				bool found = false;
				FxSecurityPermission type = (FxSecurityPermission)((FxReference)permission.GetPropertyValue("Permission", ref found)).GetFullObject();
				if (type.PermissionType == typeof(SpvLiveVideoPermission))
					permission.Delete();
			}
			return "";
		}

		/// <summary>
		/// The database copied as SpvDatabasePath.CopyDatabase copies it (FxSession.CopyDatabase into a folder), then a
		/// server started on the copy: it holds what the first one stored, the files of its objects too.
		/// </summary>
		[Fact]
		public void ACopiedDatabaseOpensWithTheSameObjects()
		{
			string copy;
			using (SupervisorDomain domain = new SupervisorDomain())
			{
				domain.Host.Start(FxExecutionModes.StandAlone, true, domain.ConnectionString("Supervisor VS"), null, null);
				copy = Path.Combine(Path.GetTempPath(), "spvcopy-" + Guid.NewGuid().ToString("N"));
				domain.Set("copy", copy);
				domain.Host.Run(new Func<string>(StoreAndCopy));
			}
			try
			{
				Assert.True(File.Exists(Path.Combine(copy, "Supervisor VS.mdb")));
				using (SupervisorDomain reopened = new SupervisorDomain())
				{
					reopened.Host.Start(FxExecutionModes.StandAlone, false, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(copy, "Supervisor VS.mdb"), null, null);
					Assert.Equal("Before the copy: <unit_configuration/>", reopened.Host.Run(new Func<string>(CopiedTemplate)));
				}
			}
			finally
			{
				try { Directory.Delete(copy, true); } catch (IOException) { }
			}
		}

		/// <summary>
		/// The local settings as the main window's local configuration section saves them (SpvRoot.LocalConfigurationSection,
		/// Save): the workstation name and the VAV work option go to Startup.config beside the program, the miscellaneous
		/// server settings to the database. On the next start (server and client again), the program reads Startup.config
		/// as its loader does (FxLoader.ProcessArguments) and the section shows what was saved. The program's folder is a
		/// copy of the tests' own (with the VS viewers), so that no other test reads the Startup.config written.
		/// </summary>
		[Fact]
		public void LocalSettingsSavedAreReadBackOnTheNextStart()
		{
			string program = CopyProgram();
			int vavPort = ServicesTests.FreePort(), savedVAVPort = ServicesTests.FreePort();
			using (SupervisorDomain installed = new SupervisorDomain())
			{
				string database = installed.ConnectionString("Supervisor VS");
				installed.Host.Start(FxExecutionModes.StandAlone, true, database, null, null);
				installed.Set("vavport", vavPort);
				installed.Host.Run(new Func<string>(SetVAVPort));
				installed.Host.Stop();
				try
				{
					string saved = InProgram(program, database, client => client.SaveSettings("Control room 2", (int)SpvVAVWork.ShowEvent, 17, savedVAVPort));
					Assert.Equal("saved, Save enabled False", saved);
					Assert.Contains("<WorkStationName>Control room 2</WorkStationName>", File.ReadAllText(Path.Combine(program, "Startup.config")));
					string read = InProgram(program, database, client => client.ReadSettings());
					Assert.Equal("workstation Control room 2, VAV work ShowEvent, disconnection 17, VAV port " + savedVAVPort, read);
				}
				finally
				{
					try { Directory.Delete(program, true); } catch (IOException) { }
				}
			}
		}

		/// <summary>
		/// The main window's status bar (SpvRoot.StatusBar) in its palette viewer: the user's button covers the region of
		/// its palette colour in SpvRootCommandPalette.png, and carries the user and workstation (UserNameAppCaption) in the
		/// colour of UserNameAppForeColor.
		/// </summary>
		[Fact]
		public void TheStatusBarShowsTheUserInItsPaletteRegion()
		{
			Assert.Matches("^96x22 Administrator - .+ White$", InNewProgram(client => client.StatusBar()));
		}

		/// <summary>
		/// The Configuration window as SpvRoot.ShowConfiguration opens it (SpvPersistentWrapper in FxViewerStyle.ModalSmallDialog):
		/// its settings are editors, a yes/no setting is chosen in a list, and OK applies a typed workstation name to the local
		/// configuration section, which then asks to be saved; the monitors are not required, so their tab is hidden. Closed by
		/// the program rather than by the user, the window saves the changes without asking.
		/// </summary>
		[Fact]
		public void TheConfigurationWindowEditsTheLocalSettings()
		{
			Assert.Equal("workstation Control room 3, dirty True, recording FxComboContentViewer, monitors tab Hidden, closed by the program dirty False",
				InNewProgram(client => client.ConfigurationWindow("Control room 3")));
		}

		/// <summary>What a client of a copy of the program gives on a newly installed database (the copy deleted after)</summary>
		private static string InNewProgram(Func<SettingsClient, string> job)
		{
			using (SupervisorDomain installed = new SupervisorDomain())
			{
				string database = installed.ConnectionString("Supervisor VS");
				installed.Host.Start(FxExecutionModes.StandAlone, true, database, null, null);
				installed.Host.Stop();
				string program = CopyProgram();
				try
				{
					return InProgram(program, database, job);
				}
				finally
				{
					try { Directory.Delete(program, true); } catch (IOException) { }
				}
			}
		}

		/// <summary>The program's folder: a copy of the tests' own, with the VS viewers</summary>
		private static string CopyProgram()
		{
			string program = Path.Combine(Path.GetTempPath(), "spvprogram-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(program);
			foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
				File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
			File.Copy(Path.Combine(ServicesTests.Root, "bin", "Supervisor.VS.WinUI.dll"), Path.Combine(program, "Supervisor.VS.WinUI.dll"));
			return program;
		}

		private static string SetVAVPort()
		{
			// As SpvSession.SetSessionCommonData sets it and SpvRoot saves the settings
			((SpvServer)FxFramework.Server).VAVPort = (int)AppDomain.CurrentDomain.GetData("vavport");
			FxFramework.Framework.WriteDatabaseSettings(FxFramework.Server, null);
			return "";
		}

		/// <summary>A start of the program: its server on the database, then its client in the program's folder</summary>
		private static string InProgram(string program, string database, Func<SettingsClient, string> job)
		{
			using (SupervisorDomain server = new SupervisorDomain())
			{
				server.Host.StartServer(database, ServicesTests.FreePort().ToString());
				FxValidator validator = server.Host.Run(() => new FxValidator());
				AppDomainSetup setup = new AppDomainSetup();
				setup.ApplicationBase = program;
				setup.ConfigurationFile = Path.Combine(program, "Supervisor.Tests.dll.config");
				AppDomain domain = AppDomain.CreateDomain("SupervisorClient " + Guid.NewGuid().ToString("N"), null, setup);
				try
				{
					SettingsClient client = (SettingsClient)domain.CreateInstanceFromAndUnwrap(Path.Combine(program, "Supervisor.Tests.dll"), typeof(SettingsClient).FullName);
					client.Validator = validator;
					string result = job(client);
					// The server's thread writes the database settings after the client's call
					Thread.Sleep(1000);
					return result;
				}
				finally
				{
					AppDomain.Unload(domain);
				}
			}
		}

		private static string StoreAndCopy()
		{
			SpvTemplate template = new SpvTemplate();
			template.Name = "Before the copy";
			template.Save();
			File.WriteAllText(((SpvTemplate)template.GetCachedVersion()).TemplateFile.FileName, "<unit_configuration/>");
			FxFramework.Framework.FrameworkSession.CopyDatabase((string)AppDomain.CurrentDomain.GetData("copy"));
			return "";
		}

		private static string CopiedTemplate()
		{
			FxCollection templates = new FxCollection(typeof(SpvTemplate));
			templates.GetObjects();
			if (!templates.HaveObjects())
				return "no template";
			SpvTemplate template = (SpvTemplate)templates.Objects[0];
			return template.Name + ": " + File.ReadAllText(template.TemplateFile.FileName);
		}
	}

	/// <summary>
	/// supervisorApp's client (SpvClient, logged in as the administrator) with its main window's object (SpvRoot), on a
	/// thread of its own, in the domain of a program's folder
	/// </summary>
	public class SettingsClient : MarshalByRefObject
	{
		public FxValidator Validator;

		private string Run(string workstation, int vavWorkOption, Func<SpvRoot, string> job)
		{
			string result = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					using (SpvWinUIManager uiManager = new SpvWinUIManager())
					using (SpvClient client = new SpvClient(uiManager, null, "Supervisor VS", "Supervisor VS", null, false, null, true, vavWorkOption))
					{
						((FxFramework)client).WorkstationName = workstation;
						((FxFramework)client).ExecutionMode = FxExecutionModes.StandAlone;
						client.SetSession((SpvSession)this.Validator.GetSession(typeof(SpvSession), this.Validator.GetUserList()[0], string.Empty, true));
						using (SpvRoot root = new SpvRoot())
							result = job(root);
					}
				}
				catch (Exception e)
				{
					result = e.ToString();
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			return result;
		}

		/// <summary>The identity and miscellaneous settings typed in the local configuration section, then Save</summary>
		public string SaveSettings(string workstation, int vavWorkOption, int disconnectionTimeOut, int vavPort)
		{
			return this.Run(null, 0, root =>
			{
				SpvPersistent section = root.LocalConfigurationSection;
				section.IdentitySettings.WorkstationName = workstation;
				section.MiscellaneousSettings.VAVWorkOption = (SpvVAVWork)vavWorkOption;
				section.MiscellaneousSettings.DisconnectionTimeOut = disconnectionTimeOut;
				section.MiscellaneousSettings.VAVPort = vavPort;
				return (section.SaveLocalConfiguration() ? "saved" : "refused") + ", Save enabled " + section.SaveLocalConfigurationEnabled;
			});
		}

		/// <summary>The next start: Startup.config read as supervisorApp's loader reads it, then the section's settings</summary>
		public string ReadSettings()
		{
			Hashtable arguments = FxLoader.ProcessArguments(new string[0], new FxParameter[] {
				new FxParameter("WorkStationName", false, null, "Name of client workstation"),
				new FxParameter("VAVWorkOption", false, null, "Vav work option") }, null);
			return this.Run((string)arguments["workstationname"], CymeNix.Framework.Objects.FxStringOperation.ConvertStringToInt((string)arguments["vavworkoption"], 0), root =>
			{
				SpvPersistent section = root.LocalConfigurationSection;
				return "workstation " + section.IdentitySettings.WorkstationName + ", VAV work " + section.MiscellaneousSettings.VAVWorkOption
					+ ", disconnection " + section.MiscellaneousSettings.DisconnectionTimeOut + ", VAV port " + section.MiscellaneousSettings.VAVPort;
			});
		}

		/// <summary>The user's button of the status bar: its size, text and text colour</summary>
		public string StatusBar()
		{
			return this.Run(null, 0, root =>
			{
				using (FxCommandPaletteContentViewer viewer = new FxCommandPaletteContentViewer())
				{
					viewer.Value = root.StatusBar;
					foreach (FxCommandPaletteButton button in viewer.Controls)
						if (button.CommandInfo.Method.Name == "UserNameApp")
							return button.Width + "x" + button.Height + " " + button.Text + " " + button.Properties.ForeColor;
					return "no user button";
				}
			});
		}

		/// <summary>A workstation name typed in the Configuration window, then OK; and the viewer of a yes/no setting</summary>
		public string ConfigurationWindow(string workstation)
		{
			return this.Run(null, 0, root =>
			{
				SpvPersistentWrapper wrapper = new SpvPersistentWrapper();
				wrapper.Configuration = root.LocalConfigurationSection;
				using (FxForm form = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.ModalSmallDialog, new object[] { wrapper }, null, false))
				{
					FxObjectViewer configuration = Settings(form.Viewer, "Configuration");
					((IFxWrappedPropertyViewer)Settings(configuration, "IdentitySettings").GetPropertyViewer("WorkstationName")).Content.Value = workstation;
					IFxContentViewer recording = ((IFxWrappedPropertyViewer)Settings(configuration, "MiscellaneousSettings").GetPropertyViewer("RecAlwaysLiveVideo")).Content;
					((FxObjectViewer)form.Viewer).ApplyChanges();
					string applied = "workstation " + root.LocalConfigurationSection.IdentitySettings.WorkstationName + ", dirty " + root.LocalConfigurationSection.IsDirty()
						+ ", recording " + recording.GetType().Name + ", monitors tab " + root.SectionStates["!strPropertySpvRootMonitorsSelectionLabel"];
					// As the form asks its objects when it closes without the user (the restart that a new name asks is told in message boxes, left out here)
					root.LocalConfigurationSection.ServerHaltRequired = false;
					root.LocalConfigurationSection.ClientHaltRequired = false;
					wrapper.QueryBeforeClose(System.Windows.Forms.DialogResult.Cancel, new CancelEventArgs(), false);
					return applied + ", closed by the program dirty " + root.LocalConfigurationSection.IsDirty();
				}
			});
		}

		private static FxObjectViewer Settings(IFxObjectViewer viewer, string property)
		{
			return (FxObjectViewer)((IFxWrappedPropertyViewer)((FxObjectViewer)viewer).GetPropertyViewer(property)).Content;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
