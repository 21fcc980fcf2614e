/*
 * Check box drawn entirely through the skin. Mouse events move a private normal, hover or click
 * state that triggers a repaint. OnPaint draws the container's background, the skin's check glyph
 * sized to the control, and the caption beside it, with a focus rectangle when focus cues are
 * shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	///<summary>
	/// Casilla de verificacion dibujada con el skin: la casilla del skin de botones y el texto
	/// con el color del estilo, sobre el fondo del contenedor
	///</summary>
	public class FxCheckBox: System.Windows.Forms.CheckBox
	{
		private ButtonStates buttonState = ButtonStates.Normal;

		public FxCheckBox()
		{
			// El skin dibuja todo el control
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		[Browsable(false)]
		private ButtonStates ButtonState
		{
			// A disabled control reports Disable whatever state is stored, so buttonState need not
			// be cleared when it is disabled.
			get{ return Enabled ? buttonState : ButtonStates.Disable; }
			set
			{
				// Invalidates only on a real change, so repeated mouse events cause no extra
				// repaints.
				if (buttonState != value)
				{
					buttonState = value;
					Invalidate();
				}
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);
			ButtonState = ButtonStates.Hover;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			ButtonState = ButtonStates.Normal;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			if (e.Button == MouseButtons.Left)
			{
				ButtonState = ButtonStates.Click;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			ButtonState = ButtonStates.Normal;
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// El fondo es el del contenedor
			using (Brush background = new SolidBrush(FxViewer.GetBackColor(Parent)))
			{
				pevent.Graphics.FillRectangle(background, pevent.ClipRectangle);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			OnPaintBackground(e);
			// If the height is below the skin's image size, the glyph fills the full height at top
			// 0; otherwise it is centered, with top = (height - size) / 2.
			int size = Math.Min(FxSkin.DefaultImageSize, ClientSize.Height);
			Rectangle checkRect = new Rectangle(0, (ClientSize.Height - size) / 2, size, size);
			FxViewer.Skin.DrawCheckbutton(e.Graphics, ButtonState, CheckState, checkRect, e.ClipRectangle, false);

			// The caption starts 4 pixels right of the glyph, and Math.Max keeps its width from
			// going negative on a very narrow control.
			Rectangle textRect = new Rectangle(checkRect.Right + 4, 0, Math.Max(0, ClientSize.Width - checkRect.Right - 4), ClientSize.Height);
			FxControlStyles style = Enabled ? FxControlStyles.Label : FxControlStyles.Disabled;
			using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
			{
				format.LineAlignment = StringAlignment.Center;
				format.Trimming = StringTrimming.EllipsisCharacter;
				e.Graphics.DrawString(Text, Font, FxViewer.Skin.GetStyleInformation(style).GetForegroundBrush(), textRect, format);
			}
			if (Focused && ShowFocusCues)
			{
				// Width and height are reduced by one so the pen's right and bottom edges stay
				// inside the caption area.
				e.Graphics.DrawRectangle(FxViewer.Skin.GetFocusPen(), new Rectangle(textRect.X, textRect.Y, textRect.Width - 1, textRect.Height - 1));
			}
		}
	}
}
