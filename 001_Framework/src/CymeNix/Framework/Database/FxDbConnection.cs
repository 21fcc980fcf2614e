/*
 * Wraps an OleDbConnection together with a Busy flag, and turns Dispose into a notification that
 * reaches every handler subscribed to Disposed.
 */
using System;
using System.Data.OleDb;

namespace CymeNix.Framework.Database
{
	public class FxDbConnection: IDisposable
	{
		#region 'Members' /---------------

		private OleDbConnection connection;
		private bool busy;
		private EventHandler disposed;

		#endregion

		#region Constructor

		public FxDbConnection(OleDbConnection connection)
		{
			this.connection = connection;
		}

		#endregion

		#region PROPERTIES /---------------

		public OleDbConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		public bool Busy
		{
			get { return busy; }
			set { busy = value; }
		}

		#endregion

		#region METHODS /------------------

		#region new IDisposable

		/// <summary>
		/// Does not close or release the wrapped connection; it only raises Disposed, so any
		/// cleanup happens in the handlers.
		/// </summary>
		public void Dispose()
		{
			if (disposed != null)
			{
				disposed(this, EventArgs.Empty);
			}
		}

		public event EventHandler Disposed
		{
			// Synchronized locks on the instance, so concurrent subscribe and unsubscribe calls do
			// not lose handlers.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				disposed += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				disposed -= value;
			}
		}

		#endregion

		#endregion
	}
}
