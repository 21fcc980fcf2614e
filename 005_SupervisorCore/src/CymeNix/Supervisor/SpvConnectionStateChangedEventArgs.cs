using System;

namespace CymeNix.Supervisor {
	/// <summary>
	/// Zdarzenie jest generowane, kiedy następuje zmiana stanu połączenia.
	/// </summary>
	[Serializable]
	public class SpvConnectionStateChangedEventArgs : EventArgs {
		SpvConnectionStates state;

		/// <summary>
		/// Internal, so only this assembly creates these. The state cannot change after
		/// construction.
		/// </summary>
		internal SpvConnectionStateChangedEventArgs(SpvConnectionStates state) {
			this.state = state;
		}

		/// <summary>
		/// Aktualny stan połączenia.
		/// </summary>
		public SpvConnectionStates State {
			get { return state; }
		}
	}
}
