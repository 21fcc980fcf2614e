/*
 * Splitter painted entirely by the shared skin: the constructor turns on user painting with double
 * buffering, background erasing is skipped, and OnPaint asks for a vertical bar when docked left
 * or right.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Separador movible entre los visores de un FxTiledViewer, dibujado con el skin.
	/// </summary>
	public class FxSplitter : Splitter
	{
		public FxSplitter()
		{
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			bool vertical = this.Dock == DockStyle.Left || this.Dock == DockStyle.Right;
			FxViewer.Skin.DrawSplitter(this.ClientRectangle, e.Graphics, vertical, e.ClipRectangle);
		}

		protected override void OnDockChanged(EventArgs e)
		{
			base.OnDockChanged(e);
			// Repaints because the orientation passed to the skin depends on Dock.
			this.Invalidate();
		}
	}
}
