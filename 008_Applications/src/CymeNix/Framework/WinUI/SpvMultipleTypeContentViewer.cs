using System.Windows.Forms;
using System.ComponentModel;
using System;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.RecordedVideo;

namespace CymeNix.Framework.WinUI
{
	public class SpvMultipleTypeContentViewer: FxContentViewer
	{
		#region Attributes
		private IContainer components = null;
		#endregion // Attributes

		#region Constructor
		public SpvMultipleTypeContentViewer()
		{
			InitializeComponent();
		}
		#endregion // Constructor

		#region Component Designer generated code
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			//
			// SpvMultipleTypeContentViewer
			//
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region TypeResolver specific features
		public override object Value 
		{
			set 
			{ 
				// Skipping an unchanged value keeps the handler from being attached twice to the
				// same object.
				if (Value != value) 
				{
					SpvMultipleType type = Value as SpvMultipleType;
					if (type != null) 
					{
						// Detach from the old object before replacing it so it stops driving this
						// viewer.
						type.ItemChanged -= new EventHandler(changeObject_ItemChanged);
					}
					base.Value = value;
					// Read back through Value so the subscription matches what the base stored.
					type = Value as SpvMultipleType;
					if (type != null) 
					{
						type.ItemChanged += new EventHandler(changeObject_ItemChanged);
					}
				}
			}
		}

		public override FxHeightStyle HeightStyle
		{
			get
			{
				// A height of -1 means the attribute sets none, so the base style applies; any
				// other value fixes it.
				if (PropertyViewer.Property.FxPropertyAttribute.Height == -1) 
				{
					return base.HeightStyle;
				}
				return FxHeightStyle.Fixed;
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{
				if (PropertyViewer.Property.FxPropertyAttribute.Width == -1) 
				{
					return base.WidthStyle;
				}
				return FxWidthStyle.Fixed;
			}
		}

		public override int MinWidth
		{
			get
			{
				int minWidth;

				// Without a set width, the tree size is the minimum.
				if (PropertyViewer.Property.FxPropertyAttribute.Width == -1) 
				{
					minWidth = FxViewer.TreeSize.Width;
				}
				else
				{
					minWidth = PropertyViewer.Property.FxPropertyAttribute.Width;
				}
				// Adds the border and other non-client size on top of the content width. For
				// example, an attribute width of 200 on a control 204 wide with a client width of
				// 200 gives 204.
				minWidth += this.Width - ClientSize.Width;

				return minWidth;
			}
		}

		public override int MinHeight
		{
			get
			{
				int minHeight;
				if (PropertyViewer.Property.FxPropertyAttribute.Height == -1) 
				{
					minHeight = FxViewer.TreeSize.Height;
				}
				else 
				{
					minHeight = PropertyViewer.Property.FxPropertyAttribute.Height;
				}
				minHeight += this.Height - ClientSize.Height;

				return minHeight;
			}
		}

		#endregion // TypeResolver specific features

		#region Events handlers
		/// <summary>
		/// Every child is docked to fill, so z-order decides which one shows. The viewer whose
		/// value type equals SelectedObjectType goes to the front and the others go behind it. If
		/// several match, the last one found wins.
		/// </summary>
		private void changeObject_ItemChanged(object sender, EventArgs e)
		{
			SpvMultipleType type = Value as SpvMultipleType;
			if (type != null)
			{
                bool exists = false;
                System.Collections.ArrayList controls = new System.Collections.ArrayList();
                Control selectedCtrl = null;
                foreach (Control ctrl in Controls)
                {
                    if (((FxContentViewer)ctrl).Value.GetType().Equals(type.SelectedObjectType))
                    {
                        exists = true;
                        selectedCtrl = ctrl;
                    }
                    else
                    {
                        controls.Add(ctrl);
                    }
                }
                if (selectedCtrl != null)
                {
                    selectedCtrl.BringToFront();
                }
                foreach (Control ctrl in controls)
                {
                    ctrl.SendToBack();
                }
                // A viewer is created only for a type not yet shown; later switches reuse it by
                // reordering.
                if (!exists && type.SelectedObjectType != null)
                {
                    FxContentViewer viewer = (FxContentViewer)FxFramework.Client.UiManager.GetNewContentViewer(((FxPropertyViewer)PropertyViewer).ObjectViewer.ViewerStyle, type.SelectedObjectType, false, false);
                    viewer.Translate();
                    viewer.Dock = DockStyle.Fill;
                    Controls.Add(viewer);
                    viewer.Value = type.Item;
                    foreach (Control ctrl in Controls)
                    {
                        if (((FxContentViewer)ctrl).Value.GetType().Equals(type.SelectedObjectType))
                        {
                            ctrl.BringToFront();
                            break;
                        }
                    }
                }
            }
        }
	}
	#endregion
}
