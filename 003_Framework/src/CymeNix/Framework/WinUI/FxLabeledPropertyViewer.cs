/*
 * Shows a property's localized label in a caption Label beside its content viewer, or above it
 * when the property's attribute is Vertical. Setting Property runs Translate, which takes the
 * caption text from the framework translator, passes on to the base Translate when there is
 * content, and then places both children through AdjustPropertyViewer. MinWidth and MinHeight
 * combine the label's measured width and FxViewer.RowHeight with the content's own minimums, so a
 * container can size the whole viewer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Visor de una propiedad con su etiqueta (el texto localizado de FxProperty.Label)
	/// a la izquierda del contenido, o encima si la propiedad es vertical.
	/// </summary>
	public class FxLabeledPropertyViewer : FxWrappedPropertyViewer, IFxLabeledPropertyViewer
	{
		/// <summary>
		/// Gap in pixels added to the measured caption text so the content does not touch the
		/// label.
		/// </summary>
		private const int labelSeparation = 4;
		private Label lblCaption;
		/// <summary>
		/// -1 means the width is measured from the caption text on every read; any value of 0 or
		/// more set through LabeWidth is used as it stands.
		/// </summary>
		private int labelWidth = -1;

		public FxLabeledPropertyViewer()
		{
			this.lblCaption = new Label();
			this.lblCaption.Name = "lblCaption";
			// AutoSize is off because AdjustPropertyViewer sets the label's bounds; with
			// UseMnemonic off, an '&' in a translated label is shown literally and does not create
			// an access key.
			this.lblCaption.AutoSize = false;
			this.lblCaption.BackColor = Color.Transparent;
			this.lblCaption.TextAlign = ContentAlignment.MiddleLeft;
			this.lblCaption.UseMnemonic = false;
			this.Controls.Add(this.lblCaption);
			this.Name = "FxLabeledPropertyViewer";
		}

		#region Label
		private bool IsVertical
		{
			get { return this.Property != null && this.Property.FxPropertyAttribute.Vertical; }
		}

		/// <summary>
		/// Anchura de la etiqueta (por defecto la de su texto)
		/// </summary>
		public int LabeWidth
		{
			get
			{
				if (this.labelWidth < 0)
				{
					using (Graphics g = FxViewer.GetGraphics(this))
					{
						// Measured with the control's font. For example, a text 57.8 px wide gives
						// 57 + 4 = 61.
						return (int)g.MeasureString(this.lblCaption.Text, this.Font).Width + labelSeparation;
					}
				}
				return this.labelWidth;
			}
			set
			{
				this.labelWidth = value;
				this.AdjustPropertyViewer();
			}
		}

		public override Color LabelForeColor
		{
			get { return base.LabelForeColor; }
			set
			{
				base.LabelForeColor = value;
				this.lblCaption.ForeColor = value;
			}
		}

		public override FxClientClassPropertyInfo Property
		{
			get { return base.Property; }
			set
			{
				base.Property = value;
				this.Translate();
			}
		}

		public override void Translate()
		{
			if (this.Property != null && this.Property.FxPropertyAttribute.Label != null && FxFramework.Framework != null)
			{
				this.lblCaption.Text = FxFramework.Framework.Translator.GetLocalizedString(this.Property.FxPropertyAttribute.Label);
			}
			if (this.content != null)
			{
				base.Translate();
			}
			// The label width depends on the new text, so both children are placed again after
			// every translation.
			this.AdjustPropertyViewer();
		}
		#endregion

		#region Metrics
		public override int MinWidth
		{
			get
			{
				int contentWidth = this.content == null ? 0 : this.content.MinWidth;
				// Vertical takes the wider of the two, because the label sits above the content.
				// Horizontal adds them side by side: label 61 + content 120 = 181.
				return this.IsVertical ? Math.Max(contentWidth, this.LabeWidth) : this.LabeWidth + contentWidth;
			}
		}

		public override int MinHeight
		{
			get
			{
				// With no content, one row is reserved. Vertically the label row is added to the
				// content height; horizontally the taller of the two is used.
				int contentHeight = this.content == null ? FxViewer.RowHeight : this.content.MinHeight;
				return this.IsVertical ? FxViewer.RowHeight + contentHeight : Math.Max(FxViewer.RowHeight, contentHeight);
			}
		}

		protected override void AdjustPropertyViewer()
		{
			if (this.IsVertical)
			{
				this.lblCaption.Bounds = new Rectangle(0, 0, this.Width, FxViewer.RowHeight);
				if (this.content != null)
				{
					this.content.Bounds = new Rectangle(0, FxViewer.RowHeight, this.Width, Math.Max(0, this.Height - FxViewer.RowHeight));
				}
			}
			else
			{
				// The label is clamped to the control width, so the content width never goes
				// negative. For example, Width 50 and LabeWidth 61 give a label 50 wide and
				// content 0 wide.
				int width = Math.Min(this.LabeWidth, this.Width);
				this.lblCaption.Bounds = new Rectangle(0, 0, width, Math.Min(this.Height, FxViewer.RowHeight));
				if (this.content != null)
				{
					this.content.Bounds = new Rectangle(width, 0, Math.Max(0, this.Width - width), this.Height);
				}
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			this.AdjustPropertyViewer();
		}
		#endregion
	}
}
