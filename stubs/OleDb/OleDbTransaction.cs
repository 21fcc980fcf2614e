// Stand-in for the Jet OleDb provider over SQLite (Mono.Data.Sqlite): a transaction of the connection; disposed
// without Commit, it rolls back.
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// Unlike the System.Data.OleDb class, this stub is no DbTransaction and has neither Connection
	/// nor IsolationLevel nor Begin.
	/// </summary>
	public sealed class OleDbTransaction : IDisposable
	{
		private OleDbConnection connection;
		private SqliteTransaction transaction;

		internal OleDbTransaction(OleDbConnection connection, SqliteTransaction transaction)
		{
			this.connection = connection;
			this.transaction = transaction;
		}

		internal SqliteTransaction Inner
		{
			get { return this.transaction; }
		}

		public void Commit()
		{
			this.End(true);
		}

		public void Rollback()
		{
			this.End(false);
		}

		public void Dispose()
		{
			if (this.transaction != null)
			{
				this.End(false);
			}
		}

		private void End(bool commit)
		{
			if (this.transaction == null)
			{
				throw new InvalidOperationException("This OleDbTransaction has completed; it is no longer usable.");
			}

			try
			{
				if (commit)
				{
					this.transaction.Commit();
				}
				else
				{
					this.transaction.Rollback();
				}
			}
			catch (SqliteException e)
			{
				throw JetSql.Error(e);
			}

			this.transaction.Dispose();
			this.transaction = null;
			this.connection.EndTransaction(this);
		}
	}
}
