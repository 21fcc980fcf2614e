/*
 * Draws a group box entirely itself with the application skin. OnPaintBackground does nothing, and
 * OnPaint first fills the strip above the frame with the parent's back color. It then draws the
 * framed body through the skin, paints the caption over the top border and finally raises
 * CustomPaint with the same Graphics. Style selects the skin style. Setting it takes colors from
 * the skin when the framework exists, and it always repaints.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	public class FxGroupBox : GroupBox
	{
		const int spaceToText = 10;
		private System.ComponentModel.Container components = null;
		private FxControlStyles style;
		private PaintEventHandler customPaint;

		public FxGroupBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// With UserPaint and AllPaintingInWmPaint, and OnPaintBackground left empty, nothing
			// erases the background before OnPaint draws over it.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			// The setter ignores a value equal to the current one, so this only applies colors if
			// DefaultPanel differs from the field's initial value.
			this.Style=FxControlStyles.DefaultPanel;
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// do nothing!
		}

		public FxControlStyles Style
		{
			get {return style;}
			set 
			{
				if(style!=value)
				{
					style=value;
					if(FxFramework.Framework!=null)
					{
						this.BackColor=FxViewer.Skin.GetBackColor(style);
						this.ForeColor=FxViewer.Skin.GetForeColor(style);
					}
					this.Invalidate();
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			FxSkin.FxStyleInformation styleInfo = FxViewer.Skin.GetStyleInformation(style);
			// DisplayRectangle.Left is the border width. For example, Left 3 and Top 19 give
			// headerHeight = (19 - 3) / 2 = 8, so the frame begins partway down the caption band.
			int borderThickness = this.DisplayRectangle.Left;
			
			// Header size
			int headerHeight = (this.DisplayRectangle.Top - borderThickness)/2;
			
			Rectangle rc;

			// Draw header to parent
			rc=new Rectangle(0,0,this.Width,headerHeight);
			rc.Intersect(e.ClipRectangle);
			if(!rc.IsEmpty)
			{
				e.Graphics.FillRectangle(FxViewer.Skin.GetBrush(FxViewer.GetBackColor(Parent)), rc);
			}
			// Draw whole frame
			rc=new Rectangle(0,headerHeight,this.Width, Height - headerHeight);
			Rectangle clip=rc;
			clip.Intersect(e.ClipRectangle);
			if(!clip.IsEmpty)
			{
				FxViewer.Skin.DrawButtonPiece(e.Graphics, style, rc, clip, new Size(borderThickness,borderThickness), true);
			}

			// DrawText
			if(Text != null && Text.Length > 0)
			{
				Size textSize = e.Graphics.MeasureString(Text, Font).ToSize();
				// The caption starts one separation in and is the text width plus one separation
				// wide, capped at the width minus two separations. For example, with width 200,
				// separation 8 and text 300, the width is min(308, 184) = 184.
				Rectangle rcText = new Rectangle(FxViewer.Separation.Width, 0, Math.Min(textSize.Width + FxViewer.Separation.Width, Width - 2 * FxViewer.Separation.Width), this.DisplayRectangle.Top);
				Rectangle clipText = rcText;
				clipText.Intersect(e.ClipRectangle);
				if(!clipText.IsEmpty)
				{
					// The caption background is filled only where it overlaps the frame, so the
					// band above keeps the parent color while the text spans the whole caption
					// rectangle.
					clipText.Intersect(rc);
					e.Graphics.FillRectangle(styleInfo.GetBackgroundBrush(), clipText);
					e.Graphics.DrawString(Text, Font, styleInfo.GetForegroundBrush(), rcText, FxViewer.Skin.GetCenterEllipsisStringFormat());
				}
			}

			if(customPaint!=null)
			{
				customPaint(this,new PaintEventArgs(e.Graphics,e.ClipRectangle));
			}
		}

		public event PaintEventHandler CustomPaint
		{
			add
			{
				this.customPaint = (PaintEventHandler) Delegate.Combine(this.customPaint, value);
			}
			remove
			{
				this.customPaint = (PaintEventHandler) Delegate.Remove(this.customPaint, value);
			}
		}
		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
