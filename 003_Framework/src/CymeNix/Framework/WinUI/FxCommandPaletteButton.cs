using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Boton de una paleta de comandos: dibuja el trozo de la imagen de la paleta que
	/// corresponde al estado del comando (FxCommandProperties.State) y al estilo del boton.
	/// </summary>
	public class FxCommandPaletteButton : FxImageButton
	{
		private int commandIndex = -1;
		private FxClassCommandInfo commandInfo;
		private FxCommandProperties properties;
		private PropertyInfo tooltipProperty;
		private bool mustShowTooltip;

		/// <summary>
		/// Se produce cuando el boton vuelve a verse y su aviso (tooltip) tiene que mostrarse
		/// </summary>
		public event EventHandler ShowTooltip;

		public FxCommandPaletteButton()
		{
			// Palette buttons stay out of the tab order.
			this.TabStop = false;
		}

		/// <summary>
		/// Posicion del comando en la paleta
		/// </summary>
		public int CommandIndex
		{
			get { return this.commandIndex; }
			set { this.commandIndex = value; }
		}

		/// <summary>
		/// Comando que ejecuta el boton
		/// </summary>
		public FxClassCommandInfo CommandInfo
		{
			get { return this.commandInfo; }
			set { this.commandInfo = value; }
		}

		/// <summary>
		/// Estado actual del comando (visible, habilitado, estado, texto)
		/// </summary>
		public FxCommandProperties Properties
		{
			get { return this.properties; }
			set
			{
				this.properties = value;
				this.UpdateStateOffset();
			}
		}

		/// <summary>
		/// Propiedad de FxCommandProperties cuyo valor muestra el aviso del comando
		/// </summary>
		public PropertyInfo TooltipProperty
		{
			get { return this.tooltipProperty; }
			set { this.tooltipProperty = value; }
		}

		/// <summary>
		/// Indica si el aviso del comando esta mostrandose
		/// </summary>
		public bool MustShowTooltip
		{
			get { return this.mustShowTooltip; }
			set { this.mustShowTooltip = value; }
		}

		/// <summary>
		/// Cada imagen de la paleta tiene, tras el fondo, cuatro estilos por cada estado del comando
		/// </summary>
		private void UpdateStateOffset()
		{
			// Null properties or a negative State select state 0. Example: Width 24, State 2 gives
			// StateOffset.X = (1 + 4 * 2) * 24 = 216 and Spacing 24, so style s is read from x =
			// 216 + 24 * s.
			int state = this.properties == null ? 0 : Math.Max(0, this.properties.State);
			this.Spacing = new Size(this.Width, 0);
			this.StateOffset = new Size((1 + 4 * state) * this.Width, 0);
			this.Invalidate();
		}

		/// <summary>
		/// El boton ocupa la region de su color en la imagen de la paleta: no cambia con el escalado del formulario (AutoScale)
		/// </summary>
		protected override void ScaleCore(float dx, float dy)
		{
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Both offsets are multiples of Width, so a resize must recompute them.
			this.UpdateStateOffset();
		}

		/// <summary>
		/// El texto del comando (su propiedad &lt;Comando&gt;Caption) se pinta sobre la imagen con el color de su propiedad &lt;Comando&gt;ForeColor
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The base paints the image first, so the caption lands on top of it; a ForeColor of
			// Transparent means no caption is drawn.
			if (this.properties != null && this.properties.ForeColor != KnownColor.Transparent)
			{
				TextRenderer.DrawText(e.Graphics, this.Text, this.Font, this.ClientRectangle, Color.FromKnownColor(this.properties.ForeColor),
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			}
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// This is raised on every change to visible while MustShowTooltip is set, so a pending
			// alert appears once the button is shown.
			if (this.Visible && this.mustShowTooltip && this.ShowTooltip != null)
			{
				this.ShowTooltip(this, EventArgs.Empty);
			}
		}
	}
}
