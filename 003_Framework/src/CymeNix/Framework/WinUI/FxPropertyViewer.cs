/*
 * Base property viewer that ties one FxClientClassPropertyInfo to the FxObjectViewer holding the
 * edited objects. Its handlers react to the objects' notifications: value changes refresh the
 * viewer, visibility changes request a layout, and enabled changes enable the control only when
 * every object allows it. Tile visibility, separation and alignment come from the property's
 * FxPropertyAttribute, and each resize calls the AdjustPropertyViewer hook that subclasses
 * override. Property must be set before ViewerStyle or Value, since both dereference it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

using CymeNix.Framework.UI;
using CymeNix;
using CymeNix.Framework.Reflection;
using CymeNix.Framework;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Summary description for FxPropertyViewer.
	/// </summary>
	public class FxPropertyViewer : FxContentViewer, IFxPropertyViewer
	{
		// Required designer variable.
		private System.ComponentModel.Container components = null;
		private FxObjectViewer objectViewer;
		/// <summary>
		/// Nesting counter: PropertyValueChangedHandler refreshes only at zero, so each Disable
		/// call needs a matching Enable call, and nested pairs work.
		/// </summary>
		private int disablePropertyValueChangedHandler = 0;
		private FxClientClassPropertyInfo property;

		public FxPropertyViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}


		// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region IFxPropertyViewer Members

		public FxObjectViewer ObjectViewer
		{
			get
			{
				return this.objectViewer;
			}
			set
			{
				this.objectViewer = value;
			}
		}

		internal void PropertyValueChangedHandler(Object sender, EventArgs e)
		{
			if (this.disablePropertyValueChangedHandler == 0)
			{
				this.objectViewer.RefreshPropertyValue(this);
			}
		}

		internal void DisablePropertyValueChangedHandler()
		{
			this.disablePropertyValueChangedHandler++;
		}

		internal void EnablePropertyValueChangedHandler()
		{
			this.disablePropertyValueChangedHandler--;
		}

		internal void PropertyVisibleChangedHandler(Object sender, EventArgs e)
		{
			FireLayoutRequired();
		}

		internal void PropertyEnabledChangedHandler(Object sender, EventArgs e)
		{
			bool isEnabled = true;
			// When the viewer's value is not an IList the control stays enabled; otherwise the
			// first object whose enabled property is false disables it. Each item must be an
			// FxObject or the foreach cast throws.
			IList list = this.ObjectViewer.Value as IList;

			if (list != null)
			{
				bool ctrlPropEnabled;

				foreach (FxObject item in list)
				{
					ctrlPropEnabled = (bool)this.property.PropertyEnabledPropertyInfo.GetValue(item, null);
					if (!ctrlPropEnabled)
					{
						isEnabled = false;
						break;
					}
				}
			}
			this.Enabled = isEnabled;
		}

		#endregion

		#region Component Designer generated code
		// Required method for Designer support - do not modify 
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			// 
			// FxPropertyViewer
			// 
			this.Name = "FxPropertyViewer";
			this.SizeChanged += new System.EventHandler(this.FxPropertyViewer_SizeChanged);
		}
		#endregion

		protected void SetControlText()
		{
			// The caption combines the hash code, the viewer type, the declaring type and property
			// name, and the ReadOnly flag; it throws if Property is not yet set.
			this.Text = this.GetHashCode() + ": " + this.GetType().Name + ": " + this.property.Property.DeclaringType.Name + "." + this.property.Property.Name + " - ReadOnly: " + this.ReadOnly;
		}

		public override FxViewerStyle ViewerStyle
		{
			get
			{
				return base.ViewerStyle;
			}
			set
			{
				base.ViewerStyle = value;

				this.SetControlText();
			}
		}

		public virtual FxClientClassPropertyInfo Property
		{
			get
			{
				return this.property;
			}
			set
			{
				this.property = value;

				this.SetControlText();
			}
		}

		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				base.Value = value;
				// Only properties with a visibility property lay out again on a new value, since
				// visibility may differ between values.
				if (this.property.PropertyVisiblePropertyInfo != null)
				{
					this.FireLayoutRequired();
				}
			}
		}

		public int MaxPerRow
		{
			get
			{
				return this.property.FxPropertyAttribute.MaxPerRow;
			}
		}

		public virtual bool TileVisible
		{
			get
			{
				bool isVisible = true;

				// With a visibility property, the tile shows if at least one non-null object
				// reports true, and an empty or non-collection value hides it. Without a
				// visibility property it is always shown.
				if (this.property.PropertyVisiblePropertyInfo != null)
				{
					isVisible = false;
					ICollection list = this.ObjectViewer.Value as ICollection;

					if (list != null && list.Count > 0)
					{
						foreach (FxObject item in list)
						{
							if (item != null && (bool)this.property.PropertyVisiblePropertyInfo.GetValue(item, null))
							{
								isVisible = true;
								break;
							}
						}
					}
				}
				return isVisible;
			}
		}

		public override Size TileSeparation
		{
			get
			{
				Size separation = FxPropertyViewer.Separation;

				if (this.property != null)
				{
					int width = this.property.FxPropertyAttribute.SeparationWidth;
					int height = this.property.FxPropertyAttribute.SeparationHeight;

					// Negative attribute values keep the default. For example, SeparationWidth -1
					// and SeparationHeight 4 give (Separation.Width, 4).
					if (width >= 0) separation.Width = width;
					if (height >= 0) separation.Height = height;
				}
				return separation;
			}
		}

		public override ContentAlignment Alignment
		{
			get
			{
				// BottomLeft applies only while no property is set.
				ContentAlignment a = ContentAlignment.BottomLeft;

				if (this.property != null)
				{
					a = this.property.FxPropertyAttribute.Alignment;
				}
				return a;
			}
		}

		/// <summary>
		/// Called on every SizeChanged; the base does nothing.
		/// </summary>
		protected virtual void AdjustPropertyViewer()
		{
		}

		private void FxPropertyViewer_SizeChanged(object sender, System.EventArgs e)
		{
			AdjustPropertyViewer();
		}

		#region IFxTile Members

		/// <summary>
		/// These explicit interface members forward to the Control's own DockPadding, Bounds, Width
		/// and Height.
		/// </summary>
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
