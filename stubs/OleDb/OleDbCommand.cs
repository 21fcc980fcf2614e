// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): a Jet SQL command. Its text goes through
// JetSql.Rewrite; its parameters are bound by position to the ? placeholders, with values as SQLite stores them.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// Each statement joins the transaction open on the connection whatever this command's
	/// Transaction holds, so a command with none set still runs inside it, where OleDb throws
	/// InvalidOperationException instead; Dispose does nothing here, while OleDb's releases the
	/// command.
	/// </summary>
	public sealed class OleDbCommand : IDisposable
	{
		private string commandText;
		private OleDbConnection connection;
		private OleDbTransaction transaction;
		private OleDbParameterCollection parameters = new OleDbParameterCollection();

		public OleDbCommand()
		{
		}

		public OleDbCommand(string cmdText)
		{
			this.commandText = cmdText;
		}

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			this.commandText = cmdText;
			this.connection = connection;
		}

		public string CommandText
		{
			get { return this.commandText; }
			set { this.commandText = value; }
		}

		public OleDbConnection Connection
		{
			get { return this.connection; }
			set { this.connection = value; }
		}

		public OleDbTransaction Transaction
		{
			get { return this.transaction; }
			set { this.transaction = value; }
		}

		public OleDbParameterCollection Parameters
		{
			get { return this.parameters; }
		}

		public int ExecuteNonQuery()
		{
			int result = 0;

			foreach (SqliteCommand command in this.Prepare())
			{
				using (command)
				{
					result = this.Run(command);
				}
			}

			return result;
		}

		public object ExecuteScalar()
		{
			using (OleDbDataReader reader = this.ExecuteReader())
			{
				return reader.Read() ? reader.GetValue(0) : null;
			}
		}

		public OleDbDataReader ExecuteReader()
		{
			List<SqliteCommand> commands = this.Prepare();

			for (int i = 0; i < commands.Count - 1; i++)
			{
				using (commands[i])
				{
					this.Run(commands[i]);
				}
			}

			SqliteCommand last = commands[commands.Count - 1];

			try
			{
				return new OleDbDataReader(last, last.ExecuteReader());
			}
			catch (SqliteException e)
			{
				last.Dispose();
				throw JetSql.Error(e);
			}
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// The SQLite commands of the rewritten text, each with the parameters of its own placeholders
		/// </summary>
		private List<SqliteCommand> Prepare()
		{
			if (this.connection == null)
			{
				throw new InvalidOperationException("Connection property has not been initialized.");
			}

			SqliteConnection inner = this.connection.Inner;
			List<string> statements = JetSql.Rewrite(this.commandText ?? String.Empty);
			List<SqliteCommand> commands = new List<SqliteCommand>();
			int next = 0;

			if (JetSql.CountPlaceholders(String.Join(";", statements.ToArray())) > this.parameters.Count)
			{
				throw new OleDbException("No value given for one or more required parameters.", JetSql.NoValueGiven, null);
			}

			foreach (string statement in statements)
			{
				SqliteCommand command = inner.CreateCommand();
				command.CommandText = statement;

				if (this.connection.Transaction != null)
				{
					command.Transaction = this.connection.Transaction.Inner;
				}

				for (int count = JetSql.CountPlaceholders(statement); count > 0; count--, next++)
				{
					SqliteParameter parameter = command.CreateParameter();
					parameter.Value = JetSql.ToSqlite(this.parameters[next].OleDbType, this.parameters[next].Value);
					command.Parameters.Add(parameter);
				}

				commands.Add(command);
			}

			return commands;
		}

		private int Run(SqliteCommand command)
		{
			try
			{
				Match foreignKey = Regex.Match(JetSql.Mask(command.CommandText),
					@"^ALTER\s+TABLE\s+(\[_*\]|\w+)\s+ADD\s+((CONSTRAINT\s+(\[_*\]|\w+)\s+)?FOREIGN\s+KEY\b.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

				if (foreignKey.Success)
				{
					this.connection.AddForeignKey(command.CommandText.Substring(foreignKey.Groups[1].Index, foreignKey.Groups[1].Length).Trim('[', ']'),
						command.CommandText.Substring(foreignKey.Groups[2].Index));

					return 0;
				}

				if (this.connection.Transaction == null && Regex.IsMatch(JetSql.Mask(command.CommandText),
					@"^ALTER\s+TABLE\b.*\bADD\s+COLUMN\b.*\bREFERENCES\b.*", RegexOptions.IgnoreCase | RegexOptions.Singleline))
				{
					// SQLite adds no REFERENCES column with a default while it enforces foreign keys
					JetSql.Scalar(command.Connection, "PRAGMA foreign_keys = OFF");

					try
					{
						return command.ExecuteNonQuery();
					}
					finally
					{
						JetSql.Scalar(command.Connection, "PRAGMA foreign_keys = ON");
					}
				}

				return command.ExecuteNonQuery();
			}
			catch (SqliteException e)
			{
				throw JetSql.Error(e);
			}
		}
	}
}
