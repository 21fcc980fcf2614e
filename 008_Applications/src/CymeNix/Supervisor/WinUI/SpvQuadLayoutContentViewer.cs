/*
 * Shows a quad layout as a fixed 30x30 tile that paints an N×N grid sized from the layout's panel
 * count. The Value setter moves the QuadsLayoutChanged subscription from the old wrapper to the
 * new one and repaints. QuadsLayout reads the layout either through a wrapper or directly from the
 * value. IsSelected and Enabled pick the skin colours used by OnPaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Monitors;

namespace CymeNix.Supervisor.WinUI
{
	/// <summary>
	/// Visor de un diseño de cuadrantes (SpvQuadsLayout): dibuja su rejilla de paneles y se puede seleccionar con un clic.
	/// Su valor es un SpvQuadsLayout o un SpvQuadLayoutWrapper.
	/// </summary>
	public class SpvQuadLayoutContentViewer : FxContentViewer
	{
		/// <summary> 
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Constructor y Dispose
		public SpvQuadLayoutContentViewer()
		{
			InitializeComponent();

			// ResizeRedraw repaints the grid on every size change, and painting everything in
			// WM_PAINT with double buffering avoids flicker, since OnPaint fills the whole client
			// area itself.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			this.TabStop = false;
		}

		/// <summary> 
		/// Limpiar los recursos que se estén utilizando.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Código generado por el Diseñador de componentes
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// SpvQuadLayoutContentViewer
			// 
			this.Name = "SpvQuadLayoutContentViewer";
			this.Size = new System.Drawing.Size(30, 30);
			this.ResumeLayout(false);
		}
		#endregion

		#region Atributos privados
		private bool isSelected = false;
		#endregion

		#region Propiedades de la clase
		public override object Value
		{
			get { return base.Value; }
			set
			{
				// Unsubscribing from the previous wrapper first stops it from invalidating this
				// viewer after the value is replaced.
				SpvQuadLayoutWrapper wrapper = base.Value as SpvQuadLayoutWrapper;
				if (wrapper != null)
				{
					wrapper.QuadsLayoutChanged -= new EventHandler(this.wrapper_QuadsLayoutChanged);
				}

				base.Value = value;

				wrapper = value as SpvQuadLayoutWrapper;
				if (wrapper != null)
				{
					wrapper.QuadsLayoutChanged += new EventHandler(this.wrapper_QuadsLayoutChanged);
				}

				this.Invalidate();
			}
		}

		/// <summary>
		/// Diseño de cuadrantes que se muestra.
		/// </summary>
		public SpvQuadsLayout QuadsLayout
		{
			get
			{
				SpvQuadLayoutWrapper wrapper = base.Value as SpvQuadLayoutWrapper;
				if (wrapper != null)
				{
					return wrapper.QuadsLayout;
				}
				// Any other value, or null, yields null, and OnPaint then draws only the
				// background.
				return base.Value as SpvQuadsLayout;
			}
		}

		/// <summary>
		/// Indica si el diseño está seleccionado.
		/// </summary>
		public bool IsSelected
		{
			get { return this.isSelected; }
			set
			{
				// Repaints only on an actual change.
				if (this.isSelected != value)
				{
					this.isSelected = value;
					this.Invalidate();
				}
			}
		}

		public override int MinWidth
		{
			get { return 30; }
		}

		public override int MinHeight
		{
			get { return 30; }
		}

		public override FxWidthStyle WidthStyle
		{
			get { return FxWidthStyle.Fixed; }
		}

		public override FxHeightStyle HeightStyle
		{
			get { return FxHeightStyle.Fixed; }
		}
		#endregion

		#region Dibujo
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle bounds = this.ClientRectangle;

			// Disabled wins over selected, because the background is overridden just below when
			// Enabled is false.
			Color backColor = this.isSelected ? FxViewer.Skin.GetBackColor(FxControlStyles.SelectedFocus) : FxViewer.Skin.GetBackColor(FxControlStyles.FieldEnabled);
			Color foreColor = this.Enabled ? FxViewer.Skin.GetForeColor(FxControlStyles.FieldEnabled) : FxViewer.Skin.GetForeColor(FxControlStyles.FieldDisabled);
			if (!this.Enabled)
			{
				backColor = FxViewer.Skin.GetBackColor(FxControlStyles.FieldDisabled);
			}

			g.FillRectangle(FxViewer.Skin.GetBrush(backColor), bounds);

			SpvQuadsLayout layout = this.QuadsLayout;
			// With 4 pixels or fewer, the 3-pixel inset leaves no room for a grid.
			if (layout != null && bounds.Width > 4 && bounds.Height > 4)
			{
				// Rejilla de NxN paneles (1, 4, 9 ó 16)
				int cells = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(Math.Max(1, layout.PanelsNumber))));
				// The cell count is the ceiling of the square root of the panel count, so 4 panels
				// give 2, 5 give 3, and zero or negative counts are treated as 1.
				Rectangle grid = Rectangle.Inflate(bounds, -3, -3);
				Pen pen = FxViewer.Skin.GetPen(foreColor);

				// Width - 1 and Height - 1 keep the right and bottom edges inside the grid, since
				// DrawRectangle covers one pixel more than its size.
				g.DrawRectangle(pen, grid.X, grid.Y, grid.Width - 1, grid.Height - 1);
				for (int i = 1; i < cells; i++)
				{
					// Integer division spreads the remainder, so a width of 24 with 3 cells puts
					// lines at X+8 and X+16.
					int x = grid.X + (grid.Width * i) / cells;
					int y = grid.Y + (grid.Height * i) / cells;
					g.DrawLine(pen, x, grid.Top, x, grid.Bottom - 1);
					g.DrawLine(pen, grid.Left, y, grid.Right - 1, y);
				}
			}

			base.OnPaint(e);
		}
		#endregion

		#region Event handlers
		private void wrapper_QuadsLayoutChanged(object sender, EventArgs e)
		{
			// Redraws so the grid follows the wrapper's new panel count.
			this.Invalidate();
		}
		#endregion
	}
}
