namespace CymeNix.Framework.UI {
	/// <summary>
	/// Representa un modelo de elementos (varios).
	/// </summary>
	public class FxSeveral {
		/// <summary>
		/// Representa una instancia de FxSeveral.
		/// </summary>
		private static FxSeveral several = new FxSeveral();

		#region Constructor
		/// <summary>
		/// Private so that Several stays the only instance and callers can test for it by
		/// reference.
		/// </summary>
		private FxSeveral() {
		}
		#endregion

		#region Propiedades
		/// <summary>
		/// Representa la única instancia de FxSeveral.
		/// </summary>
		public static FxSeveral Several {
			get { return several; }
		}

		public static string LocalizableLabel {
			get { return "!strGeneralSeveral"; }
		}
		#endregion
	}
}
