using System.Windows.Forms;
using System.Drawing;
using System;
using System.Diagnostics;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Monitors;
using CymeNix.Framework;
using CymeNix.Framework.UI;
namespace CymeNix.Supervisor.WinUI
{

	public class SpvViewContentViewer : CymeNix.Framework.WinUI.FxContentViewer
	{
		
		// Required designer variable.
		private System.ComponentModel.IContainer components = null;
		Size panelSize = new Size(80,60);
		int numberOfPanels;
		bool paintTextOnImages;
		SpvViewPanelWrapper selectedWrapper;

		public SpvViewContentViewer()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}
        /// <summary>
        /// Together with UserPaint and AllPaintingInWmPaint, skipping the background lets OnPaint
        /// fill DisplayRectangle itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// SpvViewContentViewer
			// 
			this.BackColor = CymeNix.Framework.WinUI.FxViewer.Skin.GetBackColor(FxControlStyles.ReadOnlyTransparentControl);
			this.Name = "SpvViewContentViewer";
			this.Size = new System.Drawing.Size(200, 200);
			this.ResumeLayout(false);
		}
		#endregion

		#region TypeResolver specific features
		/// <summary>
		/// The getter is inherited. The setter assigns the field, not PaintTextOnImages, so
		/// existing panel wrappers are not touched; panels are only built on ViewChanged.
		/// </summary>
		public override object Value 
		{
			set 
			{ 
				if (Value as SpvViewWrapper != null) 
				{
					((SpvViewWrapper)Value).ViewChanged -= new EventHandler(viewWrapper_ViewChanged);
					((SpvViewWrapper)Value).TextOnTopChanged -= new EventHandler(viewWrapper_TextOnTopChanged);
					((SpvViewWrapper)Value).ViewPanelWrapperChanged -= new ViewPanelCameraChangedEventHandler(viewWrapper_ViewPanelWrapperChanged);
					((SpvViewWrapper)Value).ConfigurationMonitorAdded -= new EventHandler(viewWrapper_ConfigurationMonitorAdded);
				}
				base.Value = value;
				if (value as SpvViewWrapper != null) 
				{
					paintTextOnImages = ((SpvViewWrapper)value).TextOnTop;
					((SpvViewWrapper)value).ViewChanged += new EventHandler(viewWrapper_ViewChanged);
					((SpvViewWrapper)value).TextOnTopChanged += new EventHandler(viewWrapper_TextOnTopChanged);
					((SpvViewWrapper)value).ViewPanelWrapperChanged += new ViewPanelCameraChangedEventHandler(viewWrapper_ViewPanelWrapperChanged);
					((SpvViewWrapper)value).ConfigurationMonitorAdded += new EventHandler(viewWrapper_ConfigurationMonitorAdded);
				}
			}
		}

		private void viewWrapper_ViewPanelWrapperChanged(object sender, ViewPanelCameraChangedEventArgs e) 
		{
			if (selectedWrapper != null) 
			{
				selectedWrapper.ViewPanel = (SpvViewPanel)e.ViewPanel;
			}
		}

		public override FxHeightStyle HeightStyle
		{
			get
			{
				// -1 means no explicit height; any other value fixes the height style.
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

				if (PropertyViewer.Property.FxPropertyAttribute.Width == -1) 
				{
					minWidth = FxViewer.TreeSize.Width;
				}
				else
				{
					minWidth = PropertyViewer.Property.FxPropertyAttribute.Width;
				}
				// The non-client thickness is added so the client area still gets the requested
				// size. For example, Width 200 with ClientSize 196 adds 4.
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

		#region Paint

		/// <summary>
		/// Panel Left, Top, Width and Height are fractions of this control's size. For a control at
		/// Left 0 and Width 203, a panel at .5/.5 gets x 101 and width 101. Its Right 202 plus 50
		/// exceeds 203, so the width grows by 203 % 101 = 1 and reaches the edge.
		/// </summary>
		private Rectangle GetPanelBounds(SpvPanel panel)
		{
			int spaceLeft = Width/4;
			int spaceTop = Height/4;
			Rectangle panelBounds = new Rectangle((int)(panel.Left * Width), (int)(panel.Top * Height), (int)(panel.Width * Width), (int)(panel.Height * Height));
			if (panelBounds.Width > 0 && Width % panelBounds.Width > 0)
			{
				// The comparison is against this control's Right, which is in parent coordinates.
				if (panelBounds.Right + spaceLeft > Right)
				{
					panelBounds.Width += Width % panelBounds.Width;
				}
			}
			if (panelBounds.Height > 0 && Height % panelBounds.Height > 0)
			{
				if (panelBounds.Bottom + spaceTop > Bottom)
				{
					panelBounds.Height += Height % panelBounds.Height;
				}
			}
			return panelBounds;
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			// The background style follows Enabled.
			FxControlStyles ct = this.Enabled ? FxControlStyles.ActiveRelationAttribute : FxControlStyles.ReadOnlyAttribute;
			CymeNix.Framework.WinUI.FxSkin.FxStyleInformation info = CymeNix.Framework.WinUI.FxViewer.Skin.GetStyleInformation(ct);
			e.Graphics.FillRectangle(info.GetBackgroundBrush(), DisplayRectangle);
			base.OnPaint(e);
		}

		/// <summary>
		/// Each child panel is placed again from its stored fractions.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			foreach (Control ctrl in Controls)
			{
				SpvViewPanelContentViewer con = ctrl as SpvViewPanelContentViewer;
				if (con != null)
				{
					SpvViewPanelWrapper w = con.Value as SpvViewPanelWrapper;
					if (w != null)
					{
						SpvPanel p = w.ViewPanel.Panel.GetObject() as SpvPanel;
						con.Bounds = GetPanelBounds(p);
					}
				}
			}
			base.OnResize (e);
		}

		bool PaintTextOnImages
		{
			get{return paintTextOnImages;}
			set
			{
				// A change is pushed to every child panel wrapper only when the value actually
				// differs.
				if (paintTextOnImages != value)
				{
					paintTextOnImages = value;
					foreach (Control ctrl in Controls)
					{
						SpvViewPanelContentViewer viewer = ctrl as SpvViewPanelContentViewer;
						if (viewer != null)
						{
							SpvViewPanelWrapper wrapper = viewer.Value as SpvViewPanelWrapper;
							if (wrapper != null)
							{
								wrapper.TextOnTop = value;
							}
						}
					}
				}
			}
		}


		#endregion // Paint

		#region Events handlers

		private void viewWrapper_ViewChanged(object sender, EventArgs e)
		{
			try
			{
				// The wait cursor is restored in finally; exceptions are only traced, so a failed
				// rebuild leaves whatever children were added.
				Cursor.Current = Cursors.WaitCursor;
				SpvViewWrapper viewWrapper = Value as SpvViewWrapper;
				foreach (Control ctrl in Controls)
				{
					SpvViewPanelContentViewer viewer = ctrl as SpvViewPanelContentViewer;
					if (viewer != null)
					{
						// Handlers are unhooked and caches released before the old children are
						// disposed.
						viewer.Click -= new EventHandler(panelContentViewer_Click);
						viewer.ObjectByDropChanged -= new ViewPanelCameraChangedEventHandler(panelContentViewer_ObjectByDropChanged);
						viewer.DisposeCacheObject();
					}
				}
				// The controls are copied out first because disposing a child while enumerating
				// Controls would change the collection.
				Control[] oldControls = new Control[Controls.Count];
				Controls.CopyTo(oldControls, 0);
				Controls.Clear();
				foreach (Control oldControl in oldControls)
				{
					oldControl.Dispose();
				}
				viewWrapper.SelectedCameras.Clear();
				if (viewWrapper != null && viewWrapper.View != null)
				{
					bool isTour = false;
					SpvQuadsLayout layout = null;
					if (viewWrapper.View.ViewType != null)
					{
						layout = viewWrapper.View.ViewType.GetObject() as SpvQuadsLayout;
					}
					isTour = (layout != null && layout.IsTour());
					FxCollection viewPanels = new FxCollection(typeof(SpvViewPanel));
					viewPanels.AddCondition("View", FxOperator.Equal, viewWrapper.View);
					// The panels are loaded only if the collection has not fetched them yet.
					if (viewPanels.Objects == null)
					{
						viewPanels.GetObjects();
					}
					numberOfPanels = viewPanels.Objects.Count;
					int index = 0;
					// Children are gathered in an array and added with one AddRange.
					Control[] children = new Control[numberOfPanels];
					foreach (SpvViewPanel viewPanel in viewPanels.Objects)
					{
						SpvViewPanelContentViewer panelContentViewer = new SpvViewPanelContentViewer();
						panelContentViewer.Bounds = GetPanelBounds(viewPanel.Panel.GetObject() as SpvPanel);
						index++;
						panelContentViewer.Name = "ViewPanel";
						SpvViewPanelWrapper panelWrapper = new SpvViewPanelWrapper();
						panelWrapper.ViewPanel = viewPanel;
						panelWrapper.TextOnTop = this.PaintTextOnImages;
						panelWrapper.IsMonitorTour = isTour;
						panelWrapper.MonitorTour = viewWrapper.View.MonitorTour;
						panelContentViewer.Value = panelWrapper;
						panelContentViewer.Click += new EventHandler(panelContentViewer_Click);
						panelContentViewer.ObjectByDropChanged +=  new ViewPanelCameraChangedEventHandler(panelContentViewer_ObjectByDropChanged);
						children[index - 1] = panelContentViewer;
						viewWrapper.SelectedCameras.Add(viewPanel.Camera);
						// Only the first panel is auto-selected, and only if the view has no
						// selected panel. A border is drawn only when there are two or more
						// panels.
						if (viewWrapper.SelectedPanel == null)
						{
							selectedWrapper = panelWrapper;
							viewWrapper.SelectedPanel = viewPanel;
							if (numberOfPanels < 2)
							{
								panelContentViewer.PaintBorder = false;
							}
							else
							{
								panelContentViewer.PaintBorder = true;
							}
							panelContentViewer.IsSelected = true;
						}
					}
					this.Controls.AddRange(children);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error changing view: " + ex.Message);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// This goes through the property so existing child wrappers are updated.
		/// </summary>
		private void viewWrapper_TextOnTopChanged(object sender, EventArgs e)
		{
			SpvViewWrapper wrapper = Value as SpvViewWrapper;
			if (wrapper != null)
			{
				PaintTextOnImages = wrapper.TextOnTop;
			}
			else
			{
				PaintTextOnImages = false;
			}
		}

		/// <summary>
		/// The sender is the added monitor; it goes to the selected panel only.
		/// </summary>
		private void viewWrapper_ConfigurationMonitorAdded(object sender, EventArgs e)
		{
			if (selectedWrapper != null)
			{
				selectedWrapper.AddConfigurationMonitor(sender as SpvConfigurationMonitor);
			}
		}

		private void SelectViewPanel(SpvViewPanelContentViewer selectedViewPanel)
		{
			SpvViewWrapper viewWrapper = Value as SpvViewWrapper;
			if (viewWrapper != null && selectedViewPanel != null)
			{
				foreach (Control ctrl in Controls)
				{
					SpvViewPanelContentViewer viewer = ctrl as SpvViewPanelContentViewer;
					if (viewer != null)
					{
						// Exactly one child ends up marked as selected.
						if (selectedViewPanel == viewer)
						{
							viewer.IsSelected = true;
						}
						else
						{
							viewer.IsSelected = false;
						}
					}
				}
				
				SpvViewPanelWrapper wrapper = selectedViewPanel.Value as SpvViewPanelWrapper;
				selectedWrapper = wrapper;
				SpvViewPanel panel = wrapper.ViewPanel as SpvViewPanel;
				viewWrapper.SelectedPanel = panel;
			}
		}

		private void panelContentViewer_Click(object sender, EventArgs e)
		{
			SelectViewPanel(sender as SpvViewPanelContentViewer);
		}

		private void panelContentViewer_ObjectByDropChanged(object sender, ViewPanelCameraChangedEventArgs e)
		{
			SpvViewWrapper wrapper = Value as SpvViewWrapper;
			if (wrapper != null)
			{
				// The view wrapper swaps the camera and returns the panel object to store in the
				// dropped-on child's wrapper; that child then becomes selected.
				SpvViewPanel panel = wrapper.ChangeViewPanelCamera(e.ViewPanel, e.OldCamera, e.NewCamera);
				SpvViewPanelContentViewer ctrl = sender as SpvViewPanelContentViewer;
				(ctrl.Value as SpvViewPanelWrapper).ViewPanel = panel;
				SelectViewPanel(ctrl);
			}
		}

		#endregion
	}
}
