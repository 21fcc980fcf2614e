/*
 * Owner-drawn, read-only display of an optional icon followed by one label, painted either like a
 * text box or with the background of a chosen FxControlStyles. The setters of drawn properties
 * repaint only when the value changes, while Description and Style just store their value. The
 * control takes ownership of the Icon image and disposes it when it is replaced or the control is
 * disposed. Focus changes repaint the focused text highlight, and Ctrl+C or Ctrl+Insert copies the
 * label to the clipboard.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using CymeNix.Framework.UI;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Summary description for FxTextWithImage.
	/// </summary>
	public class FxTextWithImage : FxViewer
	{
		private System.ComponentModel.IContainer components = null;
		private string description = string.Empty;
		private Image icon = null;
		/// <summary>
		/// isEnabled only picks the read or read-only look; it is separate from Control.Enabled,
		/// which governs the focus highlight.
		/// </summary>
		private bool isEnabled = true;
		private bool labelVisible = true;
		private bool drawAsFxTextBox = true;
		private FxControlStyles style = FxControlStyles.None;

		private string label = null;


		public Image Icon
		{
			get
			{
				return this.icon;
			}
			set
			{
				// Assigning the same instance does nothing. Any other value, including null,
				// disposes the current image first, so callers must not keep using an image after
				// replacing it.
				if ((this.icon == null) ? (value != null) : !this.icon.Equals(value))
				{
					if (this.icon != null)
					{
						this.icon.Dispose();
					}
					this.icon = value;
					this.Invalidate();
				}
			}
		}

		public string Label
		{
			get
			{
				return this.label;
			}
			set
			{
				if (this.label != value)
				{
					this.label = value;
					this.Invalidate();
				}
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				if (this.description != value)
				{
					this.description = value;
				}
			}
		}

		public bool IsEnabled
		{
			get
			{
				return this.isEnabled;
			}
			set
			{
				if (this.isEnabled != value)
				{
					this.isEnabled = value;
					this.Invalidate();
				}
			}
		}

		public bool LabelVisible
		{
			get
			{
				return this.labelVisible;
			}
			set
			{
				if (this.labelVisible != value)
				{
					this.labelVisible = value;
					this.Invalidate();
				}
			}
		}

		public bool DrawAsFxTextBox
		{
			get
			{
				return this.drawAsFxTextBox;
			}
			set
			{
				if (this.drawAsFxTextBox != value)
				{
					this.drawAsFxTextBox = value;
					this.Invalidate();
				}
			}
		}

		public FxControlStyles Style
		{
			get
			{
				return this.style;
			}
			set
			{
				this.style = value;
			}
		}

		public FxTextWithImage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Together with the empty OnPaintBackground, these styles leave OnPaint alone to draw
			// the whole surface.
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// Disable default OnPaintBackground
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.icon != null)
				{
					this.icon.Dispose();
				}
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();

			this.SuspendLayout();
			// 
			// FxTextWithImage
			// 
			this.Name = "FxTextWithImage";
			this.Size = new Size(248, 16);
			this.ResumeLayout(false);
		}
		#endregion
		#region Overriden methods

		protected override void OnGotFocus(System.EventArgs e)
		{
			this.Invalidate();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(System.EventArgs e)
		{
			this.Invalidate();
			base.OnLostFocus(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			FxSkin.FxStyleInformation styleInformation = null;
			FxSkin.FxStyleInformation styleInformationFocus = null;

			// A custom style is used only when text-box drawing is off. Otherwise the look depends
			// on IsEnabled, and when the control is focused and Enabled the GridCell style
			// supplies the highlight colours.
			if (!this.drawAsFxTextBox && this.style != FxControlStyles.None)
			{
				styleInformation = Skin.GetStyleInformation(this.style);
				e.Graphics.FillRectangle(styleInformation.GetBackgroundBrush(), this.DisplayRectangle);
			}
			else
			{
				FxControlStyles styles;
				styles = (this.IsEnabled) ? FxControlStyles.TextBoxRead : FxControlStyles.TextBoxReadOnly;
				if (this.Focused && this.Enabled)
				{
					styleInformationFocus = Skin.GetStyleInformation(FxControlStyles.GridCell);
				}
				styleInformation = Skin.GetStyleInformation(styles);
				Skin.DrawButtonPiece(e.Graphics, styles, this.ClientRectangle, e.ClipRectangle, null, true, null);
			}

			Rectangle rect;
			Size sz = styleInformation.CornerSize;

			// The content area is the control minus the style's corner size on each side; for
			// example, 248x16 with 2x2 corners gives (2, 2, 244, 12).
			rect = new Rectangle(sz.Width, styleInformation.CornerSize.Height, this.Width - 2 * styleInformation.CornerSize.Width, this.Height - 2 * styleInformation.CornerSize.Height);
			if (this.icon != null)
			{
				// The icon is drawn at its own size, centred vertically, and the text area starts
				// after it.
				e.Graphics.DrawImageUnscaled(this.icon, rect.Left, rect.Top + (rect.Height - this.icon.Height) / 2);
				rect.X += this.icon.Width;
				rect.Width -= this.icon.Width;
			}
			if (this.label != null && this.label.Length > 0)
			{
				// Plain text is drawn unless the text-box look is on while the control is focused
				// and Enabled; in that case the earlier branch has already set
				// styleInformationFocus.
				if ((!this.drawAsFxTextBox && this.style != FxControlStyles.None) || !this.Focused || !this.Enabled)
				{
					e.Graphics.DrawString(this.label, this.Font, styleInformation.GetForegroundBrush(), rect, FxViewer.Skin.GetLeftEllipsisStringFormat());
				}
				else
				{
					// handle selection differently
					sz = e.Graphics.MeasureString(this.label, this.Font).ToSize();
					// The highlight covers only the measured text plus one pixel, not the whole
					// line.
					e.Graphics.FillRectangle(styleInformationFocus.GetBackgroundBrush(), new Rectangle(rect.X, rect.Y, sz.Width + 1, sz.Height));
					e.Graphics.DrawString(this.label, this.Font, styleInformationFocus.GetForegroundBrush(), rect, FxViewer.Skin.GetLeftEllipsisStringFormat());
				}
			}

		}

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyData)
			{
				case (Keys.Control | Keys.C):
				// Keys.LButton|MButton|Back|Space equals Keys.Insert, so this case is Ctrl+Insert.
				// Returning skips base.OnKeyDown, so KeyDown subscribers never see these keys,
				// even when the label is empty.
				case (Keys.Control | Keys.Back | Keys.Space | Keys.MButton | Keys.LButton):
					if (!string.IsNullOrEmpty(this.Label))
					{
						Clipboard.SetDataObject(this.Label);
					}
					return;

				default:
					break;
			}
			base.OnKeyDown(e);
		}
		#endregion overriden methods
	}
}
