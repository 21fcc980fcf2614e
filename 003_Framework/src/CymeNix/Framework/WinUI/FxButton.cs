using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Security.Permissions;

namespace CymeNix.Framework.WinUI
{
	///<summary>
	/// This class renders a skinned button
	///</summary>
	public class FxButton: System.Windows.Forms.Button
	{
		private FxControlStyles style;
		private bool defaultButton;

		private System.ComponentModel.Container components = null;

		public FxButton()
		{ 
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			// Have to do this to enable the FxSkin rendering
			SetStyle(ControlStyles.UserPaint, true);
			// With UserPaint, this makes all drawing happen in OnPaint, after an empty
			// OnPaintBackground.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			Style = FxControlStyles.StyleNormal;

		}
		/// <summary>
		/// Left empty so the background is never erased separately; DrawButtonPiece in OnPaint
		/// covers the whole client rectangle.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// We don't need to paint background... FxSkin will do the rest
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		[Browsable(false)]
		public FxControlStyles Style
		{
			get{ return style; }
			set
			{ 
				// A disabled button always gets StyleDisabled, whatever style is asked for, so
				// mouse events cannot change its look.
				if (!Enabled)
				{
					value = FxControlStyles.StyleDisabled;
				}
				if (style != value)
				{
					style = value;
					// We'll have to repaint the control to get it to look right...
					Invalidate();
				}
			}
		}
		[Browsable(false)]
		private bool DefaultButton
		{
			get{ return defaultButton; }
			set
			{ 
				if (defaultButton != value)
				{
					defaultButton = value;
					// We'll have to repaint the control to get it to look right...
					Invalidate();
				}
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);
			Style = FxControlStyles.StyleMouseOver;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			Style = FxControlStyles.StyleNormal;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			Style = FxControlStyles.StyleNormal;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			// Only the left button shows the clicked look; other buttons keep the current style.
			if (e.Button == MouseButtons.Left)
			{
				Style = FxControlStyles.StyleClicked;
			}
		}
		public override void NotifyDefault(bool value)
		{
			base.NotifyDefault (value);
			DefaultButton = value;
		}
		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged (e);
			// Setting StyleNormal is enough both ways: the Style setter turns it into
			// StyleDisabled while Enabled is false.
			Style = FxControlStyles.StyleNormal;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			// Get parent background color, if skins not match, add 4 to style
			Color parentColor = FxViewer.GetBackColor(Parent);
			FxControlStyles cstyle;
			if(parentColor.Equals(FxViewer.Skin.GetBackColor(FxControlStyles.StyleFocus)))
			{
				cstyle = style;
			}
			else
			{
				// Shifts the style by 4 when the parent's back color differs from the skin's
				// StyleFocus color, e.g. a style of value 1 is drawn as 5. This relies on the
				// order of the FxControlStyles values.
				cstyle = (FxControlStyles)(4 + (int)style);
			}
			FxViewer.Skin.DrawButtonPiece(e.Graphics, cstyle, this.ClientRectangle, e.ClipRectangle, null, true, null);
			// Insets the text 4 pixels from the top left, e.g. a 75x23 button gives a 4,4,65,11
			// text area.
			Rectangle textRect = new Rectangle(4, 4, this.Width - 10, this.Height - 12);
			// The focus rectangle is drawn only when the repainted area reaches it.
			if (Focused && textRect.IntersectsWith(e.ClipRectangle))
			{
				e.Graphics.DrawRectangle(FxViewer.Skin.GetFocusPen(), textRect);
			}
			e.Graphics.DrawString(this.Text, Font, FxViewer.Skin.GetStyleInformation(cstyle).GetForegroundBrush(), textRect, FxViewer.Skin.GetCenterEllipsisStringFormat());
		}
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
