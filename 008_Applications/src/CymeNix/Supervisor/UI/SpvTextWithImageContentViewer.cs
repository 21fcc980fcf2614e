/*
 * A property-viewer control that shows an SpvTextWithImage value in one row as a label with an
 * enum-derived icon and a matching tooltip. Setting Value moves the change subscriptions from the
 * old value object to the new one, then refreshes the display once. Later state, text or enum-type
 * changes on that object run the same refresh. Minimum size and width style come from the
 * property's FxPropertyAttribute when it gives a width or height other than -1, and otherwise from
 * FxViewer.TextSize.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;

namespace CymeNix.Supervisor.UI
{
	public class SpvTextWithImageContentViewer : FxContentViewer
	{
        private FxTextWithImage textWithImage;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip textTooltip;

		public SpvTextWithImageContentViewer()
		{
			InitializeComponent();

			// The viewer starts out of the tab order; the refresh puts it back only when a
			// non-empty label is shown.
			TabStop = false;
			Height = FxViewer.RowHeight;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.textWithImage = new CymeNix.Framework.WinUI.FxTextWithImage();
            this.textTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.textTooltip.ShowAlways = true;
            this.SuspendLayout();
            //// textWithImage
            this.textWithImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textWithImage.Location = new System.Drawing.Point(0, 0);
            //// SpvTextWithImageContentViewer
            this.Controls.Add(this.textWithImage);
            this.Name = "SpvTextWithImageContentViewer";
            this.Size = new System.Drawing.Size(176, 56);
			this.ResumeLayout(false);

		}
		#endregion

		public override int MinWidth 
		{
			get 
            { 
                int iReturn;
                Size size = FxViewer.TextSize;
                iReturn = size.Width;

				// A width of -1 in the attribute means none was set; any other value replaces the
				// text-based width.
				if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width != -1)
				{
					iReturn = ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width;
				}
                else
                    if (!textWithImage.LabelVisible)
                    {
                        if (iReturn != FxViewer.TextSize.Width)
                            iReturn -= FxViewer.TextSize.Width;
                    }

				return iReturn;
			}
		}

        public override FxHeightStyle HeightStyle
        {
            get
            {
                return FxHeightStyle.Fix;
            }
        }

        public override FxWidthStyle WidthStyle
        {
            get
            {
                FxWidthStyle fxWidthStyleReturn = base.WidthStyle;

                // The width is fixed when the label is hidden or the attribute sets a width;
                // otherwise the base style is kept.
                if ((!textWithImage.LabelVisible) || (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width != -1))
                {
                    fxWidthStyleReturn = FxWidthStyle.Fix;
                }

                return fxWidthStyleReturn;
            }
        }

		public override int MinHeight 
		{
			get 
			{
                int iReturn = FxViewer.TextSize.Height;
				// The same -1 rule as MinWidth: an explicit attribute height wins over the text
				// height.
				if (((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height != -1)
				{
					iReturn = ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height;
				}
				return iReturn;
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
				// For FxNothing or FxSeveral the icon is disposed before it is dropped, and the
				// label and tooltip are emptied. The setter then goes on to unsubscribe and store
				// the marker value like any other value.
				if ((value is FxNothing) || (value is FxSeveral))
				{
                    if (textWithImage.Icon != null)
                    {
                        textWithImage.Icon.Dispose();
                        textWithImage.Icon = null;
                    }
					textWithImage.Label = "";
					textTooltip.SetToolTip(this.textWithImage, "");
				}

				if (base.Value != null)
				{
					// Handlers are detached from the previous value before it is replaced, so its
					// later changes no longer redraw this viewer.
					SpvTextWithImage textWithImageToDel = base.Value as SpvTextWithImage;
					if (textWithImageToDel != null)
					{
						textWithImageToDel.StateChanged -= new EventHandler(textWithImageToDel_DataChanged);
						textWithImageToDel.TextChanged -= new EventHandler(textWithImageToDel_DataChanged);
                        textWithImageToDel.EnumTypeChanged -= new EventHandler(textWithImageToDel_DataChanged);
					}
				}

				base.Value = value;

				SpvTextWithImage textWithImageToAdd = value as SpvTextWithImage;
				if (textWithImageToAdd != null)
				{
					textWithImageToAdd.StateChanged += new EventHandler(textWithImageToDel_DataChanged);
					textWithImageToAdd.TextChanged += new EventHandler(textWithImageToDel_DataChanged);
                    textWithImageToAdd.EnumTypeChanged += new EventHandler(textWithImageToDel_DataChanged);

					// An immediate refresh makes the display match the new value without waiting
					// for one of its events.
					textWithImageToDel_DataChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// One handler serves all three events and reads the current Value rather than the sender.
		/// </summary>
		private void textWithImageToDel_DataChanged(object sender, EventArgs e)
		{
			SpvTextWithImage textWithImageValue = Value as SpvTextWithImage;
			if (textWithImageValue != null)
			{
                this.textWithImage.Label = textWithImageValue.Text;
				TabStop = (!String.IsNullOrEmpty(textWithImage.Label));
                
                textTooltip.SetToolTip(this.textWithImage, textWithImage.Label);
                if (textWithImageValue.EnumType != null) 
                {
                    FxEnumInfo enumInfo = FxFramework.Framework.Reflector.GetEnumInfo(textWithImageValue.EnumType);
                    // State is turned into text and parsed case-insensitively as a member of
                    // EnumType. Enum.Parse throws ArgumentException when that text names no
                    // member.
                    this.textWithImage.Icon = enumInfo.GetValueIcon(Enum.Parse(textWithImageValue.EnumType, textWithImageValue.State.ToString(), true));
                }
			}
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
                // Only the Display style disables the inner control; every other style enables it.
                this.textWithImage.IsEnabled = !(this.ViewerStyle == FxViewerStyle.Display);
            }
        }
		
	}
}
