// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): a connection to the SQLite file named by the
// "Data Source" of a Jet connection string ("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=<file>"; other keys are
// ignored). As with Jet, Open fails with an OleDbException when the file is missing or is no database.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : IDisposable
	{
		private string connectionString;
		private SqliteConnection connection;
		private OleDbTransaction transaction;

		public event EventHandler Disposed;

		public OleDbConnection(string connectionString)
		{
			this.ConnectionString = connectionString;
		}

		public string ConnectionString
		{
			get
			{
				return this.connectionString;
			}
			set
			{
				if (this.connection != null)
				{
					throw new InvalidOperationException("Not allowed to change the 'ConnectionString' property while the connection is open.");
				}

				// a malformed string throws ArgumentException here, as with OleDb
				JetSql.GetValue(value ?? String.Empty, "Provider");
				this.connectionString = value ?? String.Empty;
			}
		}

		public string Provider
		{
			get { return JetSql.GetValue(this.connectionString, "Provider"); }
		}

		public string DataSource
		{
			get { return JetSql.GetValue(this.connectionString, "Data Source"); }
		}

		internal SqliteConnection Inner
		{
			get
			{
				if (this.connection == null)
				{
					throw new InvalidOperationException("The connection is closed.");
				}

				return this.connection;
			}
		}

		internal OleDbTransaction Transaction
		{
			get { return this.transaction; }
		}

		public void Open()
		{
			if (this.connection != null)
			{
				throw new InvalidOperationException("The connection is already open.");
			}

			string provider = this.Provider;

			if (!provider.StartsWith("Microsoft.Jet.OLEDB", StringComparison.OrdinalIgnoreCase) &&
				!provider.StartsWith("Microsoft.ACE.OLEDB", StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("The '" + provider + "' provider is not registered on the local machine.");
			}

			string file = JetSql.GetFile(this.connectionString);

			if (!File.Exists(file))
			{
				throw new OleDbException("Could not find file '" + file + "'.", JetSql.Fail, null);
			}

			SqliteConnection newConnection = null;

			try
			{
				newConnection = JetSql.OpenFile(file, false);
				JetSql.Scalar(newConnection, "SELECT COUNT(*) FROM sqlite_master");
				JetSql.Scalar(newConnection, "PRAGMA foreign_keys = ON");
				JetSql.Scalar(newConnection, "PRAGMA busy_timeout = 30000");
			}
			catch (Exception e)
			{
				if (newConnection != null)
				{
					newConnection.Dispose();
				}

				throw new OleDbException("Unrecognized database format '" + file + "'.", JetSql.Fail, e);
			}

			this.connection = newConnection;
		}

		public OleDbTransaction BeginTransaction()
		{
			if (this.transaction != null)
			{
				throw new InvalidOperationException("OleDbConnection does not support parallel transactions.");
			}

			try
			{
				this.transaction = new OleDbTransaction(this, this.Inner.BeginTransaction());
			}
			catch (SqliteException e)
			{
				throw JetSql.Error(e);
			}

			return this.transaction;
		}

		internal void EndTransaction(OleDbTransaction ended)
		{
			if (this.transaction == ended)
			{
				this.transaction = null;
			}
		}

		/// <summary>
		/// Tables: {catalog, schema, table, type}; Columns: {catalog, schema, table, column}. Names match without case.
		/// </summary>
		public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
		{
			string table = restrictions != null && restrictions.Length > 2 ? restrictions[2] as string : null;
			string fourth = restrictions != null && restrictions.Length > 3 ? restrictions[3] as string : null;
			DataTable result = new DataTable(schema == OleDbSchemaGuid.Tables ? "Tables" : "Columns");

			// These rowsets carry only the columns added here; OleDb's Jet rowsets carry more,
			// such as TABLE_GUID, DESCRIPTION and DATE_CREATED for tables and DATA_TYPE and
			// CHARACTER_MAXIMUM_LENGTH for columns, so code that reads those finds no such column
			// in this stub.
			result.Columns.Add("TABLE_CATALOG", typeof(string));
			result.Columns.Add("TABLE_SCHEMA", typeof(string));
			result.Columns.Add("TABLE_NAME", typeof(string));

			List<string[]> tables = new List<string[]>();

			using (SqliteCommand command = this.Inner.CreateCommand())
			{
				// Only tables and views are listed, typed TABLE or VIEW, and SQLite's own sqlite_
				// tables are left out; OleDb over Jet also lists the database's system tables,
				// typed SYSTEM TABLE.
				command.CommandText = "SELECT name, UPPER(type) FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY name";

				using (SqliteDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						if (table == null || String.Equals(table, reader.GetString(0), StringComparison.OrdinalIgnoreCase))
						{
							tables.Add(new string[] { reader.GetString(0), reader.GetString(1) });
						}
					}
				}
			}

			if (schema == OleDbSchemaGuid.Tables)
			{
				result.Columns.Add("TABLE_TYPE", typeof(string));

				foreach (string[] found in tables)
				{
					if (fourth == null || String.Equals(fourth, found[1], StringComparison.OrdinalIgnoreCase))
					{
						result.Rows.Add(null, null, found[0], found[1]);
					}
				}
			}
			else if (schema == OleDbSchemaGuid.Columns)
			{
				result.Columns.Add("COLUMN_NAME", typeof(string));
				result.Columns.Add("ORDINAL_POSITION", typeof(long));
				result.Columns.Add("COLUMN_HASDEFAULT", typeof(bool));
				result.Columns.Add("COLUMN_DEFAULT", typeof(string));
				result.Columns.Add("IS_NULLABLE", typeof(bool));

				foreach (string[] found in tables)
				{
					using (SqliteCommand command = this.Inner.CreateCommand())
					{
						command.CommandText = "SELECT name, dflt_value, \"notnull\" FROM pragma_table_info(?) ORDER BY cid";
						command.Parameters.Add(new SqliteParameter { Value = found[0] });

						using (SqliteDataReader reader = command.ExecuteReader())
						{
							for (long position = 1; reader.Read(); position++)
							{
								string column = reader.GetString(0);

								if (fourth == null || String.Equals(fourth, column, StringComparison.OrdinalIgnoreCase))
								{
									object columnDefault = reader.IsDBNull(1) ? null : reader.GetValue(1).ToString();

									result.Rows.Add(null, null, found[0], column, position, columnDefault != null, columnDefault,
										Convert.ToInt64(reader.GetValue(2)) == 0);
								}
							}
						}
					}
				}
			}
			else
			{
				// Any other rowset throws in this stub, whereas OleDb also answers rowsets such as
				// Indexes, Primary_Keys and Foreign_Keys.
				throw new ArgumentException("The schema rowset " + schema + " is not handled by this stand-in.");
			}

			return result;
		}

		/// <summary>
		/// ALTER TABLE [T] ADD [CONSTRAINT c] FOREIGN KEY (…) REFERENCES …: SQLite cannot add a constraint, so the
		/// definition of the table in sqlite_master gets it (the way the SQLite documentation gives for changing
		/// constraints without touching the rows); the same constraint twice is added once.
		/// </summary>
		internal void AddForeignKey(string table, string constraint)
		{
			SqliteConnection inner = this.Inner;
			object sql = JetSql.Scalar(inner, "SELECT sql FROM sqlite_master WHERE type = 'table' AND name = ? COLLATE NOCASE", table);

			if (!(sql is string))
			{
				throw new OleDbException("The Microsoft Jet database engine cannot find the input table or query '" + table + "'.", JetSql.NoSuchTable, null);
			}

			constraint = Regex.Replace(constraint.Trim(), @"\s+", " ");

			if (Regex.Replace((string) sql, @"\s+", " ").IndexOf(constraint, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return;
			}

			string definition = (string) sql;
			int close = definition.LastIndexOf(')');
			definition = definition.Substring(0, close) + ", " + constraint + definition.Substring(close);
			long version = Convert.ToInt64(JetSql.Scalar(inner, "PRAGMA schema_version"));

			JetSql.Scalar(inner, "SAVEPOINT jet_foreign_key");

			try
			{
				JetSql.Scalar(inner, "PRAGMA writable_schema = ON");

				try
				{
					JetSql.Scalar(inner, "UPDATE sqlite_master SET sql = ? WHERE type = 'table' AND name = ? COLLATE NOCASE", definition, table);
					JetSql.Scalar(inner, "PRAGMA schema_version = " + (version + 1));
				}
				finally
				{
					JetSql.Scalar(inner, "PRAGMA writable_schema = OFF");
				}

				JetSql.Scalar(inner, "SELECT COUNT(*) FROM pragma_foreign_key_list(?)", table);
				JetSql.Scalar(inner, "RELEASE jet_foreign_key");
			}
			catch
			{
				JetSql.Scalar(inner, "ROLLBACK TO jet_foreign_key");
				JetSql.Scalar(inner, "RELEASE jet_foreign_key");
				throw;
			}
		}

		public void Dispose()
		{
			if (this.connection != null)
			{
				this.transaction = null;
				this.connection.Dispose();
				this.connection = null;
			}

			EventHandler handler = this.Disposed;

			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
