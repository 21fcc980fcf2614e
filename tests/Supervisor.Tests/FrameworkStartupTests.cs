/*
 * Tests what the programs read before they start: Startup.config written by FxStartupManager and
 * read back, FxLoader.ProcessArguments merging command-line values with that file and the
 * parameter table's defaults, the usage text a bad argument raises, and FxEncrypter's round trip.
 * Each test gets a fresh instance, so the constructor and Dispose give it a temporary folder of
 * its own and then remove it. Parallel runs are turned off for the whole assembly because some
 * tests write startup files outside that folder, in the default location.
 */
using System;
using System.Collections;
using System.IO;
using CymeNix.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Supervisor.Tests
{
	/// <summary>
	/// Arguments, Startup.config and licence numbers: what the programs read before they start.
	/// </summary>
	public class FrameworkStartupTests : IDisposable
	{
		/// <summary>
		/// The GUID makes the folder unique to this instance, so one test cannot read a file
		/// another test left behind.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "spvtests-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// The third value is each parameter's default, and the usage text shows it. Database has
		/// no default, so it is left out when nothing supplies it.
		/// </summary>
		private static readonly FxParameter[] parameters = new FxParameter[] {
			new FxParameter("ExecutionMode", false, "StandAlone", "execution mode"),
			new FxParameter("ServerPort", false, "1234", "server port"),
			new FxParameter("ServerName", false, "localhost", "server name"),
			new FxParameter("Database", false, null, "database connection string")
		};

		public FrameworkStartupTests()
		{
			Directory.CreateDirectory(this.folder);
		}

		public void Dispose()
		{
			Directory.Delete(this.folder, true);
		}

		[Fact]
		public void StartupConfigIsWrittenAndReadBack()
		{
			FxStartupManager manager = new FxStartupManager(this.folder, "Startup.config");
			FxStartupSettings settings = new FxStartupSettings();
			settings.ExecutionMode = FxExecutionModes.Client;
			settings.ServerName = "127.0.0.1";
			settings.ServerPort = "4321";
			settings.LicenseOwner = "Owner";
			manager.WriteToStartupConfig(settings);

			FxStartupSettings read = new FxStartupManager(this.folder, "Startup.config").ReadFromStartupConfig();
			Assert.Equal(FxExecutionModes.Client, read.ExecutionMode);
			Assert.Equal("127.0.0.1", read.ServerName);
			Assert.Equal("4321", read.ServerPort);
			Assert.Equal("Owner", read.LicenseOwner);
			Assert.Contains("<Configuration", File.ReadAllText(manager.FullStartupFileName));
		}

		[Fact]
		public void ArgumentsTakeTheirValuesThenStartupConfigThenDefaults()
		{
			// With no folder given, the file goes to a shared location, so the GUID name and the
			// finally block keep it from reaching other tests.
			string name = "args-" + Guid.NewGuid().ToString("N") + ".config";
			FxStartupManager manager = new FxStartupManager(name);
			FxStartupSettings settings = new FxStartupSettings();
			settings.ServerName = "configured-server";
			manager.WriteToStartupConfig(settings);
			try
			{
				// Server port comes from the arguments, server name from the file, and execution
				// mode from the default. Keys come back lower-cased.
				Hashtable arguments = FxLoader.ProcessArguments(new string[] { "-serverport", "5555" }, parameters, name);
				Assert.Equal("5555", arguments["serverport"]);
				Assert.Equal("configured-server", arguments["servername"]);
				Assert.Equal(FxExecutionModes.StandAlone, Enum.Parse(typeof(FxExecutionModes), (string)arguments["executionmode"], true));
				Assert.False(arguments.ContainsKey("database"));
			}
			finally
			{
				File.Delete(manager.FullStartupFileName);
			}
		}

		/// <summary>
		/// The four cases are an unknown name, a missing value, a name without a dash, and the same
		/// name given twice in different case.
		/// </summary>
		[Theory]
		[InlineData(new object[] { new string[] { "-unknown", "1" } })]
		[InlineData(new object[] { new string[] { "-serverport" } })]
		[InlineData(new object[] { new string[] { "serverport", "1" } })]
		[InlineData(new object[] { new string[] { "-serverport", "1", "-ServerPort", "2" } })]
		public void AWrongArgumentGivesTheUsageText(string[] arguments)
		{
			Exception ex = Assert.Throws<Exception>(() => FxLoader.ProcessArguments(arguments, parameters, "none-" + Guid.NewGuid().ToString("N")));
			Assert.Contains("Usage:", ex.Message);
			Assert.Contains("-ServerPort", ex.Message);
			Assert.Contains("-ServerPort 1234", ex.Message);
		}

		[Fact]
		public void EncryptedValuesRoundTrip()
		{
			using (FxEncrypter encrypter = new FxEncrypter())
			{
				byte[] data = encrypter.Encrypt("secret password");
				Assert.DoesNotContain("secret", System.Text.Encoding.UTF8.GetString(data));
				Assert.Equal("secret password", encrypter.Decrypt(data));
				// A second encrypter decrypts what the first one encrypted.
				Assert.Equal(new DateTime(2020, 5, 6), new FxEncrypter().Decrypt(encrypter.Encrypt(new DateTime(2020, 5, 6))));
			}
		}
	}
}
