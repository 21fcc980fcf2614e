/*
 * Checks the framework's database layer against an OLE DB database shared by the "Framework" test
 * collection. Each test writes through the framework (Insert, Update, Delete, SelectObjects,
 * CompactDatabase, RepairDatabase) and then reads the tables back with raw SQL through Scalar, so
 * the assertions see what is stored rather than the framework's cached objects. Rows left by one
 * test stay in the shared database, and NewGroup adds a GUID to each internal name so that
 * repeated names still get distinct internal names.
 */
extern alias sysdata;
using System;
using System.Data.OleDb;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using Xunit;
using DataTable = sysdata::System.Data.DataTable;

namespace Supervisor.Tests
{
	/// <summary>
	/// The framework's persistence on the Jet stand-in: the schema made by reflection, writes with their
	/// version check, cascades, filters, ids across a restart, compact and repair.
	/// </summary>
	[Collection("Framework")]
	public class DatabaseTests
	{
		/// <summary>
		/// Shared by the whole "Framework" collection: it supplies the connection string and can
		/// restart the framework over the same database.
		/// </summary>
		private readonly FrameworkFixture fixture;

		public DatabaseTests(FrameworkFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Opens a new connection for each statement and returns the first column of the first row,
		/// or null when there is none; the INSERT in the repair test is sent through it too, and
		/// its result is ignored.
		/// </summary>
		private object Scalar(string sql)
		{
			using (OleDbConnection connection = new OleDbConnection(this.fixture.ConnectionString))
			{
				connection.Open();
				using (OleDbCommand command = new OleDbCommand(sql, connection))
					return command.ExecuteScalar();
			}
		}

		/// <summary>
		/// Inserts the group and returns the framework's cached copy, which carries the Id assigned
		/// on insert; the GUID suffix keeps InternalName distinct when the same display name is
		/// used again.
		/// </summary>
		private static FxSecurityGroup NewGroup(string name)
		{
			FxSecurityGroup group = new FxSecurityGroup();
			group.Name = name;
			group.InternalName = name + Guid.NewGuid().ToString("N");
			group.Insert();
			return (FxSecurityGroup)group.GetCachedVersion();
		}

		[Fact]
		public void InstallCreatesTheTablesOfTheClassesAndTheirEnums()
		{
			using (OleDbConnection connection = new OleDbConnection(this.fixture.ConnectionString))
			{
				connection.Open();
				// Each table must exist exactly once as a user table; the restriction array
				// filters on table name and type and leaves catalog and schema open.
				foreach (string table in new string[] { "SecurityItems", "SecurityGroups", "Users", "SecurityGroupsUsers", "DBOperations" })
				{
					DataTable tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, table, "TABLE" });
					Assert.True(tables.Rows.Count == 1, table);
				}
			}
			// Table per class: the administrator is a row of the base table and one of the subclass table.
			Assert.Equal(1, this.Scalar("SELECT COUNT(*) FROM [Users] INNER JOIN [SecurityItems] ON [Users].[Id] = [SecurityItems].[Id] WHERE [Users].[InternalName] = 'Administrator'"));
			// The enum table holds each value once, under its internal name.
			Assert.Equal(1, this.Scalar("SELECT COUNT(*) FROM [DBOperations] WHERE [Id] = " + (int)FxDBOperation.RecordDeleted));
			// The expected name comes from Enum.GetName, so the check follows the member's name as
			// it is in code.
			Assert.Equal(Enum.GetName(typeof(FxDBOperation), FxDBOperation.RecordDeleted), this.Scalar("SELECT [InternalName] FROM [DBOperations] WHERE [Id] = " + (int)FxDBOperation.RecordDeleted));
		}

		[Fact]
		public void AnUpdateOnAStaleVersionIsRefused()
		{
			FxSecurityGroup group = NewGroup("Operators");
			Assert.True(group.Id > 0);
			// Both edit clones come from the same cached version and so carry the same version.
			// The first Update moves the stored version on, so the second clone's Update fails the
			// version check.
			FxSecurityGroup first = (FxSecurityGroup)group.GetEditClone();
			FxSecurityGroup second = (FxSecurityGroup)group.GetEditClone();
			first.Description = "first";
			first.Update();
			second.Description = "second";
			Assert.Throws<FxObjectUpdatedException>(() => second.Update());
			// Description is read from the base table, which shows that the refused update wrote
			// nothing.
			Assert.Equal("first", this.Scalar("SELECT [Description] FROM [SecurityItems] WHERE [Id] = " + group.Id));
		}

		[Fact]
		public void DeletingAnObjectRemovesItsSubclassAndReferencingRows()
		{
			FxSecurityGroup group = NewGroup("Guests");
			FxSecurityUser user = new FxSecurityUser();
			user.Name = "guest";
			user.InternalName = "guest" + Guid.NewGuid().ToString("N");
			user.Group = group;
			user.Insert();
			// The Id is kept before the delete because the queries below look up the rows by it.
			int id = user.Id;
			Assert.Equal(1, this.Scalar("SELECT COUNT(*) FROM [Users] WHERE [Id] = " + id));

			((FxSecurityUser)user.GetCachedVersion()).Delete();
			// After Delete on the cached copy, no subclass row, base row or membership row naming
			// the user in [User] may remain.
			Assert.Equal(0, this.Scalar("SELECT COUNT(*) FROM [Users] WHERE [Id] = " + id));
			Assert.Equal(0, this.Scalar("SELECT COUNT(*) FROM [SecurityItems] WHERE [Id] = " + id));
			Assert.Equal(0, this.Scalar("SELECT COUNT(*) FROM [SecurityGroupsUsers] WHERE [User] = " + id));
		}

		[Fact]
		public void FiltersSelectByTextAndByDay()
		{
			NewGroup("Night shift");
			NewGroup("Day shift");
			FxFilter filter = new FxFilter(typeof(FxSecurityGroup));
			// The upper-case SHIFT still finds "Night shift" and "Day shift", so the Contains
			// match ignores case.
			filter.AddCondition("Name", FxOperator.Contains, "SHIFT");
			FxObject[] found = FxFramework.Framework.FrameworkSession.SelectObjects(filter, typeof(FxSecurityGroup), 0, 100);
			Assert.Equal(2, found.Length);

			FxFilter today = new FxFilter(typeof(FxServerIdentity));
			// IsEqualTo with a date matches by calendar day here: DateTime.Today finds the one
			// server identity, and the day before finds none.
			today.AddCondition("LastAccess", FxOperator.IsEqualTo, DateTime.Today);
			Assert.Single(FxFramework.Framework.FrameworkSession.SelectObjects(today, typeof(FxServerIdentity), 0, 100));
			FxFilter yesterday = new FxFilter(typeof(FxServerIdentity));
			yesterday.AddCondition("LastAccess", FxOperator.IsEqualTo, DateTime.Today.AddDays(-1));
			Assert.Empty(FxFramework.Framework.FrameworkSession.SelectObjects(yesterday, typeof(FxServerIdentity), 0, 100));
		}

		[Fact]
		public void IdsGoOnAfterARestartAndCompactAndRepairKeepTheData()
		{
			int last = NewGroup("Before restart").Id;
			// The restart reloads the framework over the same database, and the next id must still
			// be above the last, so ids do not start again from a lower value.
			this.fixture.Restart();
			int next = NewGroup("After restart").Id;
			Assert.True(next > last);

			FxFramework.Framework.FrameworkSession.CompactDatabase();
			Assert.Equal("After restart", this.Scalar("SELECT [Name] FROM [SecurityItems] WHERE [Id] = " + next));

			// A base row without its subclass row is an incomplete object: the repair removes it.
			this.Scalar("INSERT INTO [SecurityItems] ([Id], [Version], [Type], [Name]) SELECT MAX([Id]) + 1, 0, [Type], 'broken' FROM [SecurityItems] WHERE [Id] = " + next);
			// The INSERT copies the group's Type into a base row with id next + 1 and no subclass
			// row. RepairDatabase must drop that row and leave the real group unchanged.
			FxFramework.Framework.FrameworkSession.RepairDatabase();
			Assert.Equal(0, this.Scalar("SELECT COUNT(*) FROM [SecurityItems] WHERE [Name] = 'broken'"));
			Assert.Equal("After restart", this.Scalar("SELECT [Name] FROM [SecurityItems] WHERE [Id] = " + next));
		}
	}
}
