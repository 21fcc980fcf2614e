using System;

namespace CymeNix.Supervisor {
	/// <summary>
	/// Zdarzenie generowane, kiedy zmienia się nazwa urzadzenia
	/// </summary>
	[Serializable]
	public class SpvUnitNameChangedEventArgs : EventArgs {
		private string oldName;
		private string newName;
		private string connAddress;
		private Framework.FxReference unit;

		/// <summary>
		/// Internal, so only this assembly raises the event. All four values are fixed here and
		/// exposed read-only, so every handler sees the same data. Binary serialization of this
		/// class also needs FxReference to be serializable.
		/// </summary>
		internal SpvUnitNameChangedEventArgs(string oldName, string newName, string connAddress, Framework.FxReference unit) {
			this.oldName = oldName;
			this.newName = newName;
			this.connAddress = connAddress;
			this.unit = unit;
		}

		/// <summary>
		/// Stara nazwa urzadzenia
		/// </summary>
		public string OldName {
			get { return oldName; }
		}

		/// <summary>
		/// Nowa nazwa urzadzenia
		/// </summary>
		public string NewName {
			get { return newName; }
		}

		/// <summary>
		/// Adres polaczenia
		/// </summary>
		public string ConnAddress {
			get { return connAddress; }
		}

		/// <summary>
		/// Referencja do zmienionego urzadzenia
		/// </summary>
		public Framework.FxReference Unit {
			get { return unit; }
		}
	}
}
