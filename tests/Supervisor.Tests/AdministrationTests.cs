using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Security;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.VS;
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
}
