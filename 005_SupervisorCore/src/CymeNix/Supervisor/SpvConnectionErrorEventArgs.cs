using System;

namespace CymeNix.Supervisor {
	/// <summary>
	/// Zdarzenie jest generowane, kiedy następuje błąd połączenia.
	/// </summary>
	[Serializable]
	public class SpvConnectionErrorEventArgs : EventArgs {
		private Exception error;
		private bool forceDisconnection;

		/// <summary>
		/// Internal, so only this assembly raises the event. Error is fixed here, but handlers may
		/// still change ForceDisconnection through its setter.
		/// </summary>
		internal SpvConnectionErrorEventArgs(Exception error, bool forceDisconnection) {
			this.error = error;
			this.forceDisconnection = forceDisconnection;
		}

		/// <summary>
		/// Błąd, który wystąpił.
		/// </summary>
		public Exception Error {
			get { return error; }
		}

		/// <summary>
		/// Wymuszenie rozłączenia.
		/// </summary>
		public bool ForceDisconnection {
			get { return forceDisconnection; }
			set { forceDisconnection = value; }
		}
	}
}
