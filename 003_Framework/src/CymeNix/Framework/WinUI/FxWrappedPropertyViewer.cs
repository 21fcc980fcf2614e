/*
 * Property viewer that wraps one FxContentViewer and delegates to it size limits, width style,
 * value, viewer style, translation, layout requests and ApplyChanges. Setting Content moves the
 * value, validity, layout and tab-stop hooks from the old content to the new one, adds the new one
 * to ContentHolder and then disposes the old one. Content must be set before these members are
 * used, since they dereference it. Each resize then fits the content inside the DockPadding
 * through AdjustPropertyViewer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using CymeNix.Framework.UI;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Summary description for FxWrappedPropertyViewer.
	/// </summary>
	public class FxWrappedPropertyViewer : FxPropertyViewer, IFxWrappedPropertyViewer, IFxTile, IFxViewer
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		protected FxContentViewer content = null;

		public FxWrappedPropertyViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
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
			// 
			// FxWrappedPropertyViewer
			// 
			this.Name = "FxWrappedPropertyViewer";
		}
		#endregion

		#region FxViewer Members
		public override void Translate()
		{
			this.content.Translate();
		}

		public override bool TileVisible
		{
			get
			{
				bool isVisible = base.TileVisible;

				if ((this.content is IFxTile))
				{
					// The tile is hidden if either the wrapper's visibility property or a
					// tile-capable content says so.
					isVisible &= ((IFxTile)this.content).TileVisible;
				}
				return isVisible;
			}
		}
		#endregion FxViewer Members
		#region FxContentViewer Members

		public override int MinWidth
		{
			get
			{
				return this.content.MinWidth;
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{
				return this.content.WidthStyle;
			}
		}

		public override int MinHeight
		{
			get
			{
				return this.content.MinHeight;
			}
		}

		public override FxHeightStyle HeightStyle
		{
			get
			{
				FxHeightStyle heightStyle;

				// With the attribute's MinHeight flag the height is fixed, and reading this getter
				// also resizes the control to MinHeight.
				if (this.Property.FxPropertyAttribute.MinHeight == false)
				{
					heightStyle = this.content.HeightStyle;
				}
				else
				{
					heightStyle = FxHeightStyle.FixedHeight;
					if (this.Height != MinHeight)
					{
						this.Height = MinHeight;
					}
				}
				return heightStyle;
			}
		}

		public override object Value
		{
			get
			{
				return this.content.Value;
			}
			set
			{
				// The content is updated first; base.Value then stores the value and may request a
				// layout for properties with a visibility property.
				this.content.Value = value;

				base.Value = value;
			}
		}

		public override FxViewerStyle ViewerStyle
		{
			get
			{
				return this.content.ViewerStyle;
			}
			set
			{
				// The content gets the style first; the base setter then rebuilds the caption
				// text.
				base.ViewerStyle = this.content.ViewerStyle = value;
			}
		}
		#endregion FxContentViewer Members


		#region IFxWrappedPropertyViewer Members

		/// <summary>
		/// Subclasses may return an inner container; the content is then added there and its
		/// TabStop is copied to that container too.
		/// </summary>
		protected virtual Control ContentHolder
		{
			get
			{
				return this;
			}
		}

		public virtual IFxContentViewer Content
		{
			get
			{
				return this.content;
			}
			set
			{
				// The old content is disposed only after its handlers are removed and the new
				// content is in place.
				FxContentViewer disposedContent = this.content;

				if (this.content != null)
				{
					this.content.ValueChanged -= new EventHandler(FireValueChanged);
					this.content.ValidChanged -= new EventHandler(FireValidChanged);
					this.content.LayoutRequired -= new EventHandler(content_LayoutRequired);
					this.content.TabStopChanged -= new EventHandler(content_TabStopChanged);
				}
				this.content = (FxContentViewer)value;

				if (this.content != null)
				{
					this.content.ValueChanged += new EventHandler(FireValueChanged);
					this.content.ValidChanged += new EventHandler(FireValidChanged);
					this.content.LayoutRequired += new EventHandler(content_LayoutRequired);
					this.content.TabStopChanged += new EventHandler(content_TabStopChanged);

					this.ContentHolder.Controls.Add(this.content);
					this.TabStop = this.content.TabStop;

					if (this.ContentHolder != this)
					{
						this.ContentHolder.TabStop = this.content.TabStop;
					}
				}

				if (disposedContent != null)
				{
					disposedContent.Dispose();
				}
			}
		}

		protected override void AdjustPropertyViewer()
		{
			if (this.content != null)
			{
				// The content fills the area inside DockPadding; for example, Width 200 with Left
				// 4 and Right 4 gives a content width of 192.
				this.content.Bounds = new Rectangle(this.DockPadding.Left, this.DockPadding.Top, this.Width - this.DockPadding.Left - this.DockPadding.Right, this.Height - this.DockPadding.Top - this.DockPadding.Bottom);
			}
		}

		/// <summary>
		/// Subscribers attach straight to the content's event, so the wrapper keeps no handler list
		/// of its own.
		/// </summary>
		public override event EventHandler LayoutRequired
		{
			add
			{
				this.content.LayoutRequired += value;
			}
			remove
			{
				this.content.LayoutRequired -= value;
			}
		}

		public override void FireLayoutRequired()
		{
			// The content raises the event with the wrapper as sender.
			this.content.FireLayoutRequired(this);
		}

		private void content_LayoutRequired(object sender, EventArgs e)
		{
			this.FireLayoutRequired(this);
		}

		public override void ApplyChanges()
		{
			base.ApplyChanges();
			// The wrapper's own changes are applied before the content's.
			this.content.ApplyChanges();
		}

		/// <summary>
		/// Keeps the wrapper's TabStop in step with later changes on the content.
		/// </summary>
		private void content_TabStopChanged(object sender, EventArgs e)
		{
			this.TabStop = content.TabStop;
		}
		#endregion

		#region IFxTile Members

		DockPaddingEdges IFxTile.DockPadding
		{
			get
			{
				return this.DockPadding;
			}
		}

		Rectangle IFxTile.Bounds { get { return this.Bounds; } set
		{
			this.Bounds = value;
		}}

		#endregion
		#region IFxViewer Members

		int IFxViewer.Width
		{
			get
			{
				return this.Width;
			}
			set
			{
				this.Width = value;
			}
		}

		int IFxViewer.Height
		{
			get
			{
				return this.Height;
			}
			set
			{
				this.Height = value;
			}
		}

		#endregion
	}
}
