using System;
using System.Drawing;
using System.Windows.Forms;

using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Visor de una propiedad dentro de un marco (FxGroupBox) cuyo titulo es la etiqueta de la propiedad.
	/// </summary>
	public class FxFramedPropertyViewer : FxWrappedPropertyViewer
	{
		private FxGroupBox frame;

		public FxFramedPropertyViewer()
		{
			this.frame = new FxGroupBox();
			this.frame.Name = "frame";
			this.frame.Dock = DockStyle.Fill;
			this.Controls.Add(this.frame);
			this.Name = "FxFramedPropertyViewer";
		}

		protected override Control ContentHolder
		{
			get { return this.frame; }
		}

		/// <summary>
		/// Espacio que ocupa el marco alrededor del contenido
		/// </summary>
		private Padding FramePadding
		{
			get
			{
				// The frame's border thickness on each side, read from the display rectangle. For
				// example, a 200x100 frame with display rectangle (3,16,194,81) gives 3,16,3,3.
				// Math.Max keeps the right and bottom sides from going negative.
				Rectangle display = this.frame.DisplayRectangle;
				return new Padding(display.Left, display.Top,
					Math.Max(0, this.frame.Width - display.Right), Math.Max(0, this.frame.Height - display.Bottom));
			}
		}

		public override FxClientClassPropertyInfo Property
		{
			get { return base.Property; }
			set
			{
				base.Property = value;
				// The frame title comes from the property's label, so it is re-read whenever the
				// property changes.
				this.Translate();
			}
		}

		public override void Translate()
		{
			if (this.Property != null && this.Property.FxPropertyAttribute.Label != null && FxFramework.Framework != null)
			{
				this.frame.Text = FxFramework.Framework.Translator.GetLocalizedString(this.Property.FxPropertyAttribute.Label);
			}
			// The content viewer may not exist yet; only the frame title is translated then.
			if (this.content != null)
			{
				base.Translate();
			}
		}

		public override int MinWidth
		{
			get { return (this.content == null ? 0 : this.content.MinWidth) + this.FramePadding.Horizontal; }
		}

		public override int MinHeight
		{
			get { return (this.content == null ? 0 : this.content.MinHeight) + this.FramePadding.Vertical; }
		}

		protected override void AdjustPropertyViewer()
		{
			if (this.content != null)
			{
				// The content is placed in frame coordinates, inside the border and title area.
				this.content.Bounds = this.frame.DisplayRectangle;
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			this.AdjustPropertyViewer();
		}

		// El marco (Dock = Fill) se recoloca en el layout, que puede llegar despues de OnSizeChanged
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			this.AdjustPropertyViewer();
		}
	}
}
