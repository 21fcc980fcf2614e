using System.Windows.Forms;
using System.Drawing;
using CymeNix.Framework.WinUI;

namespace CymeNix.Supervisor.WinUI
{
	/// <summary>
	/// Summary description for FxLabel.
	/// </summary>
	internal class FxLabel : Label
	{
		#region Attributes

		/// <summary>
		/// If set to "true", the label resizes itself to fit its text whenever the text changes.
		/// </summary>
		private bool autoSize = false;

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public FxLabel()
			: base() {
		}

		#endregion

		#region Public Instance Properties

		/// <summary>
		/// Sets the text and, when auto sizing is on, sets the size (width and height) of the FxLabel to fit it.
		/// </summary>
		public override string Text {
			get {
				return base.Text;
			}
			set {
				// Stored first, so the measurement below uses the new text.
				base.Text = value;
				if (autoSize) {
					Graphics g = FxViewer.GetGraphics(this);
					Size size = g.MeasureString(base.Text, this.Font).ToSize();
					// SizeF.ToSize truncates fractions, so one pixel is added each way; 80.6 by
					// 13.2 becomes 81 by 14.
					size.Width += 1;
					size.Height += 1;
					this.Size = size;
					g.Dispose();	
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the label resizes itself to fit its text.
		/// </summary>
		public bool AutoSize {
			get {
				return autoSize;
			}
			set {
				// Only stored; the size changes on the next Text assignment, not here.
				autoSize = value;
			}
		}

		#endregion
	}
}
