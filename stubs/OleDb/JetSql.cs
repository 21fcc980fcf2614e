// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): reads the Jet SQL that the code writes
// and turns it into SQLite statements, and converts values both ways as Jet would give them.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal static class JetSql
	{
		/// <summary>
		/// The one format of the dates in the database file (text, so that SQLite compares and strftime reads them)
		/// </summary>
		internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

		internal const int NoValueGiven = unchecked((int)0x80040E10);
		internal const int NoSuchTable = unchecked((int)0x80040E37);
		internal const int ErrorsInCommand = unchecked((int)0x80040E14);
		internal const int Fail = unchecked((int)0x80004005);

		private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
		private const string Name = @"(?:\[_*\]|\w+)";
		private static readonly Regex DatePart = new Regex(@"\b(DAY|MONTH|YEAR)\s*\(", Options);

		#region Connection strings

		internal static string GetValue(string connectionString, string key)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			object value;

			return builder.TryGetValue(key, out value) && value != null ? value.ToString() : String.Empty;
		}

		/// <summary>
		/// The file of a Jet "Data Source", as SQLite wants it (no Windows separators on Unix)
		/// </summary>
		internal static string GetFile(string connectionString)
		{
			string file = GetValue(connectionString, "Data Source");

			if (Path.DirectorySeparatorChar == '/')
			{
				file = file.Replace('\\', '/');
			}

			return file;
		}

		internal static SqliteConnection OpenFile(string file, bool create)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder["Data Source"] = file;
			builder["FailIfMissing"] = create ? "False" : "True";

			SqliteConnection connection = new SqliteConnection(builder.ConnectionString);
			connection.Open();

			return connection;
		}

		internal static object Scalar(SqliteConnection connection, string sql, params object[] values)
		{
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;

				foreach (object value in values)
				{
					SqliteParameter parameter = command.CreateParameter();
					parameter.Value = value;
					command.Parameters.Add(parameter);
				}

				return command.ExecuteScalar();
			}
		}

		#endregion

		#region Errors

		internal static OleDbException Error(Exception exception)
		{
			string message = exception.Message;
			int code = Fail;

			if (message.IndexOf("no such column", StringComparison.OrdinalIgnoreCase) >= 0 ||
				message.IndexOf("has no column named", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				code = NoValueGiven;
			}
			else if (message.IndexOf("no such table", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				code = NoSuchTable;
			}
			else if (message.IndexOf("syntax error", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				code = ErrorsInCommand;
			}

			// The message keeps SQLite's own wording; only the HRESULT follows Jet's.
			return new OleDbException(message, code, exception);
		}

		#endregion

		#region SQL rewriting

		/// <summary>
		/// Copy of the SQL where the insides of 'strings', "strings" and [names] are '_', so that keywords,
		/// parentheses, commas and ? are searched in the rest only (positions are kept)
		/// </summary>
		internal static string Mask(string sql)
		{
			char[] chars = sql.ToCharArray();
			char close = '\0';

			for (int i = 0; i < chars.Length; i++)
			{
				if (close != '\0')
				{
					if (chars[i] == close)
					{
						close = '\0';
					}
					else
					{
						chars[i] = '_';
					}
				}
				else if (chars[i] == '\'' || chars[i] == '"')
				{
					close = chars[i];
				}
				else if (chars[i] == '[')
				{
					close = ']';
				}
			}

			return new string(chars);
		}

		internal static int CountPlaceholders(string sql)
		{
			int count = 0;

			foreach (char c in Mask(sql))
			{
				if (c == '?')
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Position of the parenthesis that closes the one at 'open' (in the masked SQL)
		/// </summary>
		private static int Closing(string masked, int open)
		{
			int depth = 0;

			for (int i = open; i < masked.Length; i++)
			{
				if (masked[i] == '(')
				{
					depth++;
				}
				else if (masked[i] == ')' && --depth == 0)
				{
					return i;
				}
			}

			return masked.Length;
		}

		/// <summary>
		/// Splits at the commas outside parentheses
		/// </summary>
		private static List<string> SplitList(string text)
		{
			List<string> items = new List<string>();
			string masked = Mask(text);
			int depth = 0;
			int start = 0;

			for (int i = 0; i < masked.Length; i++)
			{
				if (masked[i] == '(')
				{
					depth++;
				}
				else if (masked[i] == ')')
				{
					depth--;
				}
				else if (masked[i] == ',' && depth == 0)
				{
					items.Add(text.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}

			items.Add(text.Substring(start).Trim());

			return items;
		}

		/// <summary>
		/// Position of a keyword outside parentheses, or -1
		/// </summary>
		private static int TopLevel(string masked, string keyword)
		{
			foreach (Match match in Regex.Matches(masked, @"\b" + keyword + @"\b", Options))
			{
				int depth = 0;

				for (int i = 0; i < match.Index; i++)
				{
					depth += masked[i] == '(' ? 1 : masked[i] == ')' ? -1 : 0;
				}

				if (depth == 0)
				{
					return match.Index;
				}
			}

			return -1;
		}

		/// <summary>
		/// The SQLite statements for one Jet statement
		/// </summary>
		internal static List<string> Rewrite(string sql)
		{
			List<string> statements = new List<string>();

			sql = sql.Trim().TrimEnd(';');

			string masked = Mask(sql);

			if (Regex.IsMatch(masked, @"^CREATE\s+TABLE\b", Options))
			{
				statements.Add(RewriteCreateTable(sql));
			}
			else if (Regex.IsMatch(masked, @"^ALTER\s+TABLE\s+" + Name + @"\s+ADD\b", Options))
			{
				statements.AddRange(RewriteAlterTableAdd(sql));
			}
			else if (Regex.IsMatch(masked, @"^DELETE\b", Options))
			{
				statements.Add(RewriteDelete(sql));
			}
			else
			{
				// Any other statement reaches SQLite unchanged, so Jet-only syntax there is run by
				// SQLite's rules or fails with SQLite's error.
				statements.Add(sql);
			}

			for (int i = 0; i < statements.Count; i++)
			{
				statements[i] = RewriteDateParts(statements[i]);
			}

			return statements;
		}

		/// <summary>
		/// DAY(x), MONTH(x), YEAR(x) → the integer parts of the date text
		/// </summary>
		private static string RewriteDateParts(string sql)
		{
			int from = 0;

			while (true)
			{
				string masked = Mask(sql);
				Match match = DatePart.Match(masked, from);

				if (!match.Success)
				{
					return sql;
				}

				int open = match.Index + match.Length - 1;
				int close = Closing(masked, open);
				string argument = RewriteDateParts(sql.Substring(open + 1, Math.Min(close, sql.Length) - open - 1).Trim());

				if (Regex.IsMatch(argument, @"^\w+$"))
				{
					argument = "[" + argument + "]";
				}

				string function = match.Groups[1].Value.ToUpperInvariant();
				string part = function == "DAY" ? "%d" : function == "MONTH" ? "%m" : "%Y";
				// YEAR(Stamp) becomes CAST(strftime('%Y', [Stamp]) AS INTEGER); a value that
				// strftime cannot read as a date gives NULL.
				string replacement = "CAST(strftime('" + part + "', " + argument + ") AS INTEGER)";

				sql = sql.Substring(0, match.Index) + replacement + (close < sql.Length ? sql.Substring(close + 1) : String.Empty);
				from = match.Index + replacement.Length;
			}
		}

		/// <summary>
		/// CREATE TABLE [T] (columns, constraints): each column through RewriteColumn
		/// </summary>
		private static string RewriteCreateTable(string sql)
		{
			string masked = Mask(sql);
			int open = masked.IndexOf('(');

			if (open < 0)
			{
				return sql;
			}

			int close = Closing(masked, open);

			if (close >= sql.Length)
			{
				return sql;
			}

			List<string> items = SplitList(sql.Substring(open + 1, close - open - 1));

			for (int i = 0; i < items.Count; i++)
			{
				if (!IsTableConstraint(items[i]))
				{
					items[i] = RewriteColumn(items[i]);
				}
			}

			return sql.Substring(0, open + 1) + String.Join(", ", items.ToArray()) + sql.Substring(close);
		}

		private static bool IsTableConstraint(string item)
		{
			return Regex.IsMatch(Mask(item), @"^(CONSTRAINT|PRIMARY\s+KEY|FOREIGN\s+KEY|UNIQUE|CHECK)\b", Options);
		}

		/// <summary>
		/// A column definition: text compared without case (COLLATE NOCASE), a Jet date default in the date format
		/// </summary>
		private static string RewriteColumn(string column)
		{
			string masked = Mask(column);
			Match match = Regex.Match(masked, @"^" + Name + @"\s+(\w+)(\s*\(\s*\d+\s*\))?", Options);

			if (!match.Success)
			{
				return column;
			}

			string type = match.Groups[1].Value.ToUpperInvariant();

			if (IsText(type) && !Regex.IsMatch(masked, @"\bCOLLATE\b", Options))
			{
				// SQLite's NOCASE folds only ASCII letters, so unlike Jet, accented and other
				// non-ASCII letters still compare by case.
				column = column.Substring(0, match.Length) + " COLLATE NOCASE" + column.Substring(match.Length);
			}
			else if (IsDate(type))
			{
				Match defaultMatch = Regex.Match(masked, @"\bDEFAULT\s+'(_*)'", Options);
				DateTime date;

				if (defaultMatch.Success && TryParseDate(column.Substring(defaultMatch.Groups[1].Index, defaultMatch.Groups[1].Length), out date))
				{
					column = column.Substring(0, defaultMatch.Groups[1].Index) + date.ToString(DateFormat, CultureInfo.InvariantCulture) +
						column.Substring(defaultMatch.Groups[1].Index + defaultMatch.Groups[1].Length);
				}
			}

			return column;
		}

		/// <summary>
		/// ALTER TABLE [T] ADD a, b, … → one ALTER TABLE … ADD COLUMN per column (SQLite adds one at a time and no
		/// UNIQUE or PRIMARY KEY column: a unique index is made instead; a NOT NULL column needs a default there).
		/// A FOREIGN KEY item stays "ALTER TABLE [T] ADD FOREIGN KEY …": OleDbConnection.AddForeignKey runs it.
		/// </summary>
		private static List<string> RewriteAlterTableAdd(string sql)
		{
			List<string> statements = new List<string>();
			Match match = Regex.Match(Mask(sql), @"^ALTER\s+TABLE\s+(" + Name + @")\s+ADD\s+(COLUMN\s+)?", Options);
			string table = sql.Substring(match.Groups[1].Index, match.Groups[1].Length);

			foreach (string item in SplitList(sql.Substring(match.Length)))
			{
				if (IsTableConstraint(item))
				{
					statements.Add("ALTER TABLE " + table + " ADD " + item);
					continue;
				}

				string column = RewriteColumn(item);
				string masked = Mask(column);
				bool unique = false;
				Match constraint = Regex.Match(masked, @"\s+(UNIQUE|PRIMARY\s+KEY)\b", Options);

				while (constraint.Success)
				{
					unique = true;
					column = column.Remove(constraint.Index, constraint.Length);
					masked = masked.Remove(constraint.Index, constraint.Length);
					constraint = Regex.Match(masked, @"\s+(UNIQUE|PRIMARY\s+KEY)\b", Options);
				}

				Match notNull = Regex.Match(masked, @"\s+NOT\s+NULL\b", Options);

				if (notNull.Success && !Regex.IsMatch(masked, @"\bDEFAULT\b", Options))
				{
					// Without a DEFAULT, the NOT NULL is dropped, so the new column accepts nulls
					// that Jet would reject.
					column = column.Remove(notNull.Index, notNull.Length);
				}

				statements.Add("ALTER TABLE " + table + " ADD COLUMN " + column);

				// A PRIMARY KEY becomes only a unique index here, which still accepts nulls,
				// unlike Jet's primary key.
				if (unique)
				{
					string name = Regex.Match(Mask(column), "^" + Name).Value;
					name = column.Substring(0, name.Length);
					statements.Add("CREATE UNIQUE INDEX IF NOT EXISTS [" + table.Trim('[', ']') + "_" + name.Trim('[', ']') + "] ON " + table + " (" + name + ")");
				}
			}

			return statements;
		}

		/// <summary>
		/// DELETE * FROM → DELETE FROM; a DELETE over a join → DELETE FROM [first table] WHERE rowid IN (SELECT … of the join)
		/// </summary>
		private static string RewriteDelete(string sql)
		{
			string masked = Mask(sql);
			// The target before FROM, such as T2.* in DELETE T2.* FROM T1 INNER JOIN T2 …, is
			// dropped; rows are always deleted from the first table of FROM, here T1, where Jet
			// deletes from T2.
			Match match = Regex.Match(masked, @"^DELETE\s+(\S*\*\s*)?FROM\s+", Options);

			if (!match.Success)
			{
				return sql;
			}

			string rest = sql.Substring(match.Length);
			string maskedRest = masked.Substring(match.Length);
			int where = TopLevel(maskedRest, "WHERE");
			string fromClause = (where < 0 ? rest : rest.Substring(0, where)).Trim();
			string condition = where < 0 ? null : rest.Substring(where + 5).Trim();
			string maskedFrom = Mask(fromClause);
			Match first = Regex.Match(maskedFrom, @"^[\s(]*(" + Name + ")", Options);

			if (!first.Success)
			{
				return sql;
			}

			string table = fromClause.Substring(first.Groups[1].Index, first.Groups[1].Length);

			if (!Regex.IsMatch(maskedFrom, @"\bJOIN\b|,", Options))
			{
				return "DELETE FROM " + table + (condition != null ? " WHERE " + condition : String.Empty);
			}

			if (condition != null)
			{
				Match bare = Regex.Match(Mask(condition), @"^(" + Name + @")\s+IN\s*\(", Options);

				if (bare.Success)
				{
					condition = table + "." + condition;
				}
			}

			return "DELETE FROM " + table + " WHERE rowid IN (SELECT " + table + ".rowid FROM " + fromClause +
				(condition != null ? " WHERE " + condition : String.Empty) + ")";
		}

		#endregion

		#region Values

		private static bool IsText(string type)
		{
			return type.Contains("CHAR") || type.Contains("TEXT") || type == "MEMO" || type == "STRING";
		}

		private static bool IsDate(string type)
		{
			return type == "DATETIME" || type == "DATE" || type == "TIME";
		}

		internal static bool TryParseDate(string text, out DateTime date)
		{
			return DateTime.TryParseExact(text, new string[] { DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" },
				CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
				DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
		}

		/// <summary>
		/// The value that SQLite stores for a parameter
		/// </summary>
		internal static object ToSqlite(OleDbType type, object value)
		{
			if (value == null || value is DBNull)
			{
				return DBNull.Value;
			}

			switch (type)
			{
				case OleDbType.Date:
					DateTime date;

					if (value is DateTime)
					{
						date = (DateTime) value;
					}
					else if (!TryParseDate(value.ToString(), out date))
					{
						return value;
					}

					// Jet keeps a date as a day count in a double, but here it is this text, so
					// SQL arithmetic on a date column does not give dates as it does in Jet.
					return date.ToString(DateFormat, CultureInfo.InvariantCulture);
				case OleDbType.Boolean:
					// True is stored as 1, where Jet stores -1, so raw SQL that compares a yes/no
					// column with -1 finds no rows here.
					return Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1L : 0L;
				case OleDbType.UnsignedTinyInt:
				case OleDbType.SmallInt:
				case OleDbType.Integer:
					return Convert.ToInt64(value, CultureInfo.InvariantCulture);
				case OleDbType.UnsignedBigInt:
					// Values above Int64.MaxValue are stored wrapped to negatives, for example
					// 2^63 as -2^63, so SQL ordering on them does not follow the unsigned order.
					return unchecked((long) Convert.ToUInt64(value, CultureInfo.InvariantCulture));
				case OleDbType.Single:
				case OleDbType.Double:
					return Convert.ToDouble(value, CultureInfo.InvariantCulture);
				case OleDbType.VarWChar:
				case OleDbType.LongVarWChar:
					return value is string ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
				default:
					return value;
			}
		}

		/// <summary>
		/// The value as Jet gives it for a column of the declared type ("" for an expression such as COUNT or MAX)
		/// </summary>
		internal static object FromSqlite(object value, string declaredType)
		{
			if (value == null || value is DBNull)
			{
				return DBNull.Value;
			}

			// An expression such as MAX of a date column has no declared type, so its text comes
			// back as a string, not the DateTime that Jet gives.
			string type = Regex.Match(declaredType ?? String.Empty, @"^\s*(\w*)").Groups[1].Value.ToUpperInvariant();

			switch (type)
			{
				case "BIT":
				case "BOOLEAN":
				case "YESNO":
				case "LOGICAL":
					return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
				case "TINYINT":
				case "BYTE":
					return Convert.ToByte(value, CultureInfo.InvariantCulture);
				case "SMALLINT":
				case "SHORT":
					return Convert.ToInt16(value, CultureInfo.InvariantCulture);
				case "REAL":
				case "SINGLE":
					return Convert.ToSingle(value, CultureInfo.InvariantCulture);
				case "FLOAT":
				case "DOUBLE":
					return Convert.ToDouble(value, CultureInfo.InvariantCulture);
				case "DBTYPE_UI8":
					return value is long ? unchecked((ulong) (long) value) : Convert.ToUInt64(value, CultureInfo.InvariantCulture);
				case "DATETIME":
				case "DATE":
				case "TIME":
					if (value is DateTime)
					{
						return value;
					}
					if (value is string)
					{
						DateTime date;

						return TryParseDate((string) value, out date) ? (object) date : value;
					}
					return DateTime.FromOADate(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}

			if (IsText(type))
			{
				return value is string || value is byte[] ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
			}

			if (value is long && (long) value >= Int32.MinValue && (long) value <= Int32.MaxValue)
			{
				return (int) (long) value;
			}

			return value;
		}

		#endregion
	}
}
