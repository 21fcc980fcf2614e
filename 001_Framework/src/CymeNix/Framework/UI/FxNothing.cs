namespace CymeNix.Framework.UI {
	/// <summary>
	/// Representa la ausencia de elementos seleccionados.
	/// </summary>
	public class FxNothing {
		/// <summary>
		/// Representa una instancia de FxNothing.
		/// </summary>
		private static FxNothing nothing = new FxNothing();

		#region Constructor
		/// <summary>
		/// Private so that Nothing stays the only instance and callers can test for it by
		/// reference.
		/// </summary>
		private FxNothing() {
		}
		#endregion

		#region Propiedades
		/// <summary>
		/// Representa la única instancia de FxNothing.
		/// </summary>
		public static FxNothing Nothing {
			get { return nothing; }
		}

		public static string LocalizableLabel {
			get { return "!strGeneralNothing"; }
		}
		#endregion
	}
}
