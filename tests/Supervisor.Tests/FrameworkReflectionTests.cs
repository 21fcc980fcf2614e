/*
 * Checks that the framework's reflector reads FxSecurityUser's class and property attributes, and
 * that the installed Users table agrees with them. It then tests how FxLicense parses and
 * validates a licence number, and the hardware key and system information the licence code relies
 * on. Every test shares one FrameworkFixture through the "Framework" collection, so all of them
 * use the single database that the fixture's install run created and the static
 * FxFramework.Framework. The sysdata alias supplies DataTable and DataRow for the OleDb schema
 * query.
 */
extern alias sysdata;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using DataRow = sysdata::System.Data.DataRow;
using DataTable = sysdata::System.Data.DataTable;
using CymeNix.Framework;
using CymeNix.Framework.Licenses;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// The attributes of the framework's own classes as the reflector reads them, and the licence rules.
	/// </summary>
	[Collection("Framework")]
	public class FrameworkReflectionTests
	{
		/// <summary>
		/// Gives the database connection string, so the tests can query the installed tables
		/// directly and not only through the framework.
		/// </summary>
		private readonly FrameworkFixture fixture;

		public FrameworkReflectionTests(FrameworkFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public void TheUserClassIsReadFromItsAttributes()
		{
			FxClassInfo users = FxFramework.Framework.Reflector.GetClassInfo(typeof(FxSecurityUser));
			Assert.True(users.IsTable);
			Assert.Equal("Users", users.FxClassAttribute.TableName);
			FxPropertyAttribute password = ((FxClassPropertyInfo)users.PropertiesByName["Password"]).FxPropertyAttribute;
			Assert.True(password.Encrypted);
			Assert.Equal(50, password.Length);
			Assert.Equal("Password", password.FieldName);
			FxPropertyAttribute confirm = ((FxClassPropertyInfo)users.PropertiesByName["ConfirmPassword"]).FxPropertyAttribute;
			Assert.True(confirm.NoDB);
			Assert.Null(confirm.FieldName);
			Assert.Equal("!strPropertyFxSecurityGroupUserGroupLabel", ((FxClassPropertyInfo)users.PropertiesByName["Group"]).Label);

			// The install made the table from the same attributes: the key of the base table, the encrypted
			// password as binary data, no column for what is not stored.
			using (OleDbConnection connection = new OleDbConnection(this.fixture.ConnectionString))
			{
				connection.Open();
				// The restriction array follows OleDb's order (catalog, schema, table, column), so
				// only the columns of the Users table come back.
				DataTable columns = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, "Users", null });
				List<string> names = new List<string>();
				foreach (DataRow row in columns.Rows)
					names.Add(((string)row["COLUMN_NAME"]).ToLower());
				Assert.Contains("id", names);
				Assert.Contains("password", names);
				Assert.Contains("internalname", names);
				Assert.DoesNotContain("confirmpassword", names);
				Assert.DoesNotContain("nameui", names);
				// Reading the raw column shows the value is stored encrypted and that the server's
				// own Encrypter can reverse it.
				using (OleDbCommand command = new OleDbCommand("SELECT [Password] FROM [Users] WHERE [InternalName] = 'Administrator'", connection))
				{
					byte[] stored = (byte[])command.ExecuteScalar();
					Assert.Equal(string.Empty, FxFramework.Server.Encrypter.Decrypt(stored));
				}
			}
		}

		[Fact]
		public void ALicenceNumberIsReadByPosition()
		{
			FxLicense license = new FxLicense();
			// ToLicense returns null when it accepts the number and something non-null when it
			// refuses it, as the malformed cases below rely on.
			Assert.Null(license.ToLicense("010200501000220240131123", "Owner"));
			Assert.Equal(1, license.Version);
			Assert.Equal(2, license.Personalization);
			Assert.Equal(5, license.UnitsNumber);
			Assert.Equal(1, license.SoftwareOptions);
			Assert.Equal(2, license.SerialNumber);
			Assert.Equal(new DateTime(2024, 1, 31), license.LicenseDate);
			Assert.Equal("Owner", license.LicenseOwner);
		}

		/// <summary>
		/// Each number differs from the 24-character one accepted above: the first two are 23 and
		/// 25 characters long, and the last two keep the length but change characters.
		/// </summary>
		[Theory]
		[InlineData("01020050100022024013112")]
		[InlineData("0102005010002202401311234")]
		[InlineData("01020050100022024AB31123")]
		[InlineData("010200501000220241331123")]
		public void AMalformedLicenceNumberIsRefused(string number)
		{
			Assert.NotNull(new FxLicense().ToLicense(number, "Owner"));
		}

		[Fact]
		public void ALicenceWithAWrongChecksumOrOptionsFailsItsIntegrity()
		{
			FxLicense license = new FxLicense();
			license.ToLicense("010200501000220240131123", "Owner");
			// Parsing and integrity are separate steps, so a number ToLicense accepts can still
			// fail ValidateIntegrity.
			Assert.False(license.ValidateIntegrity());
			// Software options above 63 are refused whatever the checksum.
			license.ToLicense("010200564000220240131000", "Owner");
			Assert.False(license.ValidateIntegrity());
		}

		[Fact]
		public void TheHardwareKeyIsAnAddressOfThisMachinesNetworkAdapters()
		{
			string key = FxLicenseManagement.GetHardwareKey(2);
			// Twelve uppercase hex digits is the form PhysicalAddress.ToString gives for a
			// six-byte address, and the key must be one of this machine's adapters.
			Assert.Matches("^[0-9A-F]{12}$", key);
			Assert.Contains(key, System.Linq.Enumerable.Select(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces(), n => n.GetPhysicalAddress().ToString()));
			// The test treats "Error" in the returned text as a failed query.
			Assert.DoesNotContain("Error", FxFramework.Framework.GetSystemInfo("Win32_OperatingSystem", "Caption,TotalVisibleMemorySize"));
		}
	}
}
