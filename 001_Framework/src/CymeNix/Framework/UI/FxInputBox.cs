using System;
namespace CymeNix.Framework.UI {
	/// <summary>
	/// Representa una caja de diálogo de entrada de un string.
	/// </summary>
	[FxClass(Viewers=FxClassViewers.DeferredEditor, TabAppearance=System.Windows.Forms.TabAppearance.FlatButtons, MainTab=false, Translate=false)]
	public class FxInputBox : FxDialogBox {
		#region Variables
		private string text;
		#endregion

		#region Eventos
		/// <summary>
		/// Este evento ocurre cuando cambia el valor del texto de la caja.
		/// </summary>
		public event EventHandler TextChanged;
		#endregion

		#region Propiedades
		/// <summary>
		/// Recupera o establece el texto contenido en la caja.
		/// </summary>
		/// <value>El texto contenido en la caja.</value>
		[FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.Transparent)]
		public string Text {
			get { return text; }
			// TextChanged fires only on a real change. Assigning the same text, or null over null,
			// raises nothing.
			set {
				if (text != value) {
					text = value;
					if (TextChanged != null) {
						TextChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		#endregion
	}
}
