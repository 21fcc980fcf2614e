// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): the rows of a query, each value typed as
// Jet gives it for the declared column type (INTEGER, COUNT and MAX as Int32, REAL as Single, DATETIME as DateTime…).
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbDataReader : IDisposable
	{
		private SqliteCommand command;
		private SqliteDataReader reader;
		private string[] declaredTypes;

		internal OleDbDataReader(SqliteCommand command, SqliteDataReader reader)
		{
			this.command = command;
			this.reader = reader;
		}

		public object this[string name]
		{
			get { return this.GetValue(this.GetOrdinal(name)); }
		}

		public bool Read()
		{
			try
			{
				return this.reader.Read();
			}
			catch (SqliteException e)
			{
				throw JetSql.Error(e);
			}
		}

		public object GetValue(int ordinal)
		{
			if (this.declaredTypes == null)
			{
				this.declaredTypes = new string[this.reader.FieldCount];

				for (int i = 0; i < this.declaredTypes.Length; i++)
				{
					this.declaredTypes[i] = this.reader.GetDataTypeName(i);
				}
			}

			object value;

			try
			{
				value = this.reader.GetValue(ordinal);
			}
			catch (FormatException)
			{
				// a date that Mono.Data.Sqlite does not read: JetSql reads the text
				value = this.reader.GetString(ordinal);
			}

			return JetSql.FromSqlite(value, this.declaredTypes[ordinal]);
		}

		private int GetOrdinal(string name)
		{
			int found = -1;

			for (int i = 0; i < this.reader.FieldCount && found < 0; i++)
			{
				if (this.reader.GetName(i) == name)
				{
					found = i;
				}
			}

			for (int i = 0; i < this.reader.FieldCount && found < 0; i++)
			{
				if (String.Equals(this.reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
				{
					found = i;
				}
			}

			if (found < 0)
			{
				throw new IndexOutOfRangeException(name);
			}

			return found;
		}

		public void Dispose()
		{
			this.reader.Dispose();
			this.command.Dispose();
		}
	}
}
