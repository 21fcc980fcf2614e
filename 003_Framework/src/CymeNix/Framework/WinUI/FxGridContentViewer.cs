/*
 * Shows a two-dimensional grid value as a centred block of child content viewers, one per cell,
 * and draws a selection frame around the selected cell. Setting Value moves the event
 * subscriptions from the old grid to the new one and calls RefreshGrid. RefreshGrid brings the
 * child viewers in line with the item array's dimensions, then LocateItems positions them. The
 * grid's resize and panel-size events rebuild the children, border changes rebuild the pens, and
 * selection changes invalidate the affected cells. OnPaint repeats the layout arithmetic of
 * LocateItems to draw the frames, so both methods must keep the same geometry.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Content viewer for grids
	/// </summary>
	public class FxGridContentViewer: FxContentViewer
	{	
		/// <summary>
		/// Designer container, disposed together with the two pens in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Maps each cell position, a Point whose X is the first array index and Y the second, to
		/// the child FxContentViewer created for that cell.
		/// </summary>
		private Hashtable controlsByPosition = new Hashtable ();

		/// <summary>
		/// Creates a new instamce of the FxGridContentViewer class
		/// </summary>
		public FxGridContentViewer ()
		{
			InitializeComponent();
			// With UserPaint and AllPaintingInWmPaint set, background and frame painting both
			// happen in the paint message, which reduces flicker when cells are invalidated.
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			
			this.BackColor = FxViewer.Skin.GetBackColor(FxControlStyles.ContentViewer);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// The pens are only created by grid_BorderSelectionChanged, so either may still be
				// null if no grid was ever assigned.
				if (this.selpen != null)
					this.selpen.Dispose ();
				if (this.noSelpen != null)
					this.noSelpen.Dispose ();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// FxGridContentViewer
			// 
			this.Name = "FxGridContentViewer";
			this.ResumeLayout(false);
		}

		#region Properties

		/// <summary>
		/// Minimal width required by the viewer
		/// </summary>
		public override int MinWidth
		{
			get
			{
				// An attribute width of -1 means none was given, so the default image width is
				// used; the difference between Width and ClientSize.Width adds the control's own
				// border.
				return 
					(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width == -1 ? 
					FxViewer.ImageSize.Width : ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width) + (this.Width - this.ClientSize.Width);
			}
		}

		/// <summary>
		/// Minimal height required by the viewer
		/// </summary>
		public override int MinHeight
		{
			get
			{
				return 
					(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height == -1 ? 
					FxViewer.ImageSize.Height : ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height) + (this.Height - this.ClientSize.Height);
			}
		}

		/// <summary>
		/// Gets the height style for which the viewer is able to work efficiently
		/// </summary>
		public override FxHeightStyle HeightStyle
		{
			get
			{
				// A fixed attribute height makes the viewer report a fixed height style; with -1
				// it keeps the inherited style, matching the fallback in MinHeight.
				return 
					((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height == -1 ? 
					base.HeightStyle : FxHeightStyle.Fixed ;
			}
		}

		/// <summary>
		/// Gets the width style for which the viewer is able to work efficiently
		/// </summary>
		public override FxWidthStyle WidthStyle
		{
			get
			{
				return 
					((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width == -1 ? 
					base.WidthStyle : FxWidthStyle.Fixed ;
			}
		}

		/// <summary>
		/// Property accessor
		/// </summary>
		public override object Value
		{
			set
			{
				// This is a reference comparison, so assigning the same grid again does not
				// resubscribe or rebuild the children.
				if (base.Value != value)
				{
					// Detach event handlers from the previous value of the property
					FxGrid previousGrid = base.Value as FxGrid;
					if (previousGrid != null)
					{
						// Detaching before the value changes stops an old grid from raising events
						// that would refresh this viewer against the new value.
						previousGrid.SelectedPositionChanged -= new PointChangedEventHandle (this.grid_SelectedPositionChanged);
						previousGrid.Redimensioned -= new EventHandler (this.grid_Redimensioned);
                        previousGrid.GridPanelsSizeChanged -= new EventHandler (this.grid_GridPanelsSizeChanged);
						previousGrid.BorderSelectionChanged -= new EventHandler (this.grid_BorderSelectionChanged);
					}

					// Base.Value has to hold the new grid before the handlers run, because every
					// handler reads the grid back from this.Value.
					base.Value = value;

					// Attach event handlers to the curren value of the property
					FxGrid grid = base.Value as FxGrid;
					if (grid != null)
					{
						grid.SelectedPositionChanged += new PointChangedEventHandle (this.grid_SelectedPositionChanged);
						grid.Redimensioned += new EventHandler (this.grid_Redimensioned);
                        grid.GridPanelsSizeChanged += new EventHandler (this.grid_GridPanelsSizeChanged);
						grid.BorderSelectionChanged += new EventHandler (this.grid_BorderSelectionChanged);

						// Called directly to build the selection pens for the new grid's border
						// width before the first paint needs them.
						this.grid_BorderSelectionChanged(this, EventArgs.Empty);
					}

					// Runs for any new value, including null or a non-grid value, in which case
					// every child viewer is removed.
					this.RefreshGrid();
				}
			}

			get
			{
				return base.Value;
			}
		}

		/// <summary>
		/// Event handler method for the FxGrid.BorderSelectionChanged event
		/// </summary>
		private void grid_BorderSelectionChanged(object sender, EventArgs e)
		{
			FxGrid grid = this.Value as FxGrid;
			if (grid != null)
			{	
				// Old pens are disposed before replacement so that a border width change does not
				// leak GDI handles.
				if (this.selpen != null) this.selpen.Dispose ();
				if (this.noSelpen != null) this.noSelpen.Dispose ();
				// The unselected pen uses the background colour, so drawing it over a cell erases
				// any selection frame left there earlier.
				this.noSelpen = new Pen (FxViewer.Skin.GetBackColor (FxControlStyles.Grid), grid.BorderSelection);
				this.selpen = new Pen (FxViewer.Skin.GetForeColor (FxControlStyles.Grid), grid.BorderSelection);
			}
		}

		#endregion

		#region Refresh children

		/// <summary>
		/// Refreshes the children
		/// </summary>
		private void RefreshGrid ()
		{
			FxGrid grid = this.Value as FxGrid;

			this.SuspendLayout ();

			ArrayList removedItems = new ArrayList ();

			// Stays (0,0) when there is no grid or no item array, so every existing child falls
			// outside it and is removed.
			Point size = Point.Empty;
			if (grid != null && grid.Items != null)
			{
				size = new Point (grid.Items.GetLength (0), grid.Items.GetLength (1));
			}

			// Positions to remove are gathered first because a Hashtable cannot be modified while
			// its Keys are being enumerated.
			foreach (Point position in this.controlsByPosition.Keys)
			{
				if (position.X >= size.X || position.Y >= size.Y)
				{
					removedItems.Add (position);
				}
			}

			// For example, shrinking a 3x2 array to 2x2 removes the viewers at (2,0) and (2,1).
			foreach (Point position in removedItems)
			{
				FxContentViewer viewer = (FxContentViewer)this.controlsByPosition[position];
				// The child's value is reset to FxNothing.Nothing before disposal, so the child
				// lets go of its item first.
				viewer.Value = FxNothing.Nothing;
				viewer.Dispose ();
				this.controlsByPosition.Remove (position);
			}

			Point currentPoint = Point.Empty;
			for (currentPoint.Y = 0; currentPoint.Y < size.Y; currentPoint.Y++)
			{
				for (currentPoint.X = 0; currentPoint.X < size.X; currentPoint.X++)
				{
					FxContentViewer viewer = (FxContentViewer)this.controlsByPosition[currentPoint];
					if (viewer == null)
					{
						// Children take the viewer style of the owning object viewer when there is
						// a property viewer; otherwise they are read-write.
						FxViewerStyle viewerStyle = FxViewerStyle.ReadWrite;
						if (PropertyViewer != null)
						{
							viewerStyle = ((FxPropertyViewer)PropertyViewer).ObjectViewer.ViewerStyle;
						}
						// The content viewer type is picked from the runtime type of the cell's
						// item, so the item must not be null when its child is created.
						viewer = (FxContentViewer)FxFramework.Client.UiManager.GetNewContentViewer (viewerStyle, grid.Items[currentPoint.X, currentPoint.Y].GetType (), false, false);
						// The Tag holds the cell position so that itemViewer_MouseDown can turn a
						// click into a grid selection.
						viewer.Tag = currentPoint;
						viewer.Translate ();
						viewer.MouseDown += new MouseEventHandler (this.itemViewer_MouseDown);
						this.controlsByPosition.Add (currentPoint, viewer);
						this.Controls.Add (viewer);
					}
					// Existing children are reused and only given the current item, so a refresh
					// with unchanged dimensions creates no controls.
					viewer.Value = grid.Items[currentPoint.X, currentPoint.Y];
				}
			}

			// Positions the children while layout is suspended, then invalidates the whole control
			// so the frames are redrawn.
			this.LocateItems ();
			this.ResumeLayout ();

			this.Invalidate ();
		}

		/// <summary>
		/// Locates the content viewers in the parent control
		/// </summary>
		private void LocateItems ()
		{
			FxGrid grid = this.Value as FxGrid;
			if (grid != null)
			{
				if (grid.Items != null)
				{
					int gridItemsUpper = (int)grid.Items.GetLongLength (0) - 1;
					if (gridItemsUpper >= 0)
					{
						Point size = new Point (grid.Items.GetLength (0), grid.Items.GetLength (1));

						Rectangle itemRectangle = Rectangle.Empty;
						// All cells share one size, taken from the panel size at the last index of
						// the first dimension and enlarged by the selection border on each side.
						itemRectangle.Width = grid.GridPanelsSize[gridItemsUpper].Width + grid.BorderSelection * 2;
						itemRectangle.Height = grid.GridPanelsSize[gridItemsUpper].Height + grid.BorderSelection * 2;

						Point currentPoint = Point.Empty;
						int borderSelection = grid.BorderSelection;

						// Centres the block vertically; for example, a height of 200 with 3 rows
						// of 46 gives a top offset of (200 - 138) / 2 = 31.
						itemRectangle.Y = ((this.Height - itemRectangle.Height * size.Y) / 2);
						for (currentPoint.Y = 0; currentPoint.Y < size.Y; currentPoint.Y++)
						{
							itemRectangle.X = ((this.Width - itemRectangle.Width * size.X) / 2);
							for (currentPoint.X = 0; currentPoint.X < size.X; currentPoint.X++)
							{
								FxContentViewer viewer = (FxContentViewer)this.controlsByPosition[currentPoint];

								Rectangle viewerRectangle = itemRectangle;
								// Shrinking the cell by the border on each side leaves that band
								// free for the selection frame; a 46-wide cell with a border of 3
								// gives a 40-wide child.
								viewerRectangle.Inflate (-borderSelection, -borderSelection);
								viewer.Bounds = viewerRectangle;

								itemRectangle.X += itemRectangle.Width;
							}
							itemRectangle.Y += itemRectangle.Height;
						}
					}
				}
				
				// Passes Point.Empty as the old point, so cell (0,0) is invalidated together with
				// the selected cell after every relayout.
				if (this.controlsByPosition.Count > 0 && this.Value != null)
				{
					this.grid_SelectedPositionChanged(this, new PointChangedEventArgs(Point.Empty, grid.SelectedPosition));
				}
			}
		}

		/// <summary>
		/// Event triggered on a virtual resize of control
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			this.LocateItems ();
		}

		private void grid_SelectedPositionChanged (object sender, PointChangedEventArgs args)
		{
			FxGrid grid = this.Value as FxGrid;
			if (grid != null && grid.Items != null)
			{
				// Invalidating the child's bounds grown by the border width covers the band where
				// the frame is drawn.
				FxContentViewer viewer = (FxContentViewer)this.controlsByPosition[args.NewPoint];
				if (viewer != null)
				{
					Rectangle refreshRectangle = viewer.Bounds;
					refreshRectangle.Inflate (grid.BorderSelection, grid.BorderSelection);
					this.Invalidate (refreshRectangle);
				}
				// A negative old X means no previous selection, so only the new cell is repainted.
				if (args.OldPoint.X >= 0)
				{
					viewer = (FxContentViewer)this.controlsByPosition[args.OldPoint];
					if (viewer != null)
					{
						Rectangle refreshRectangle = viewer.Bounds;
						refreshRectangle.Inflate (grid.BorderSelection, grid.BorderSelection);
						this.Invalidate (refreshRectangle);
					}
				}
			}
		}

		private void grid_Redimensioned (object sender, EventArgs e)
		{
			this.RefreshGrid ();
		}

		private void itemViewer_MouseDown (object sender, MouseEventArgs e)
		{
			FxContentViewer viewer = (FxContentViewer)sender;
			FxGrid grid = (FxGrid)this.Value;
			// Hands the clicked cell's position to the grid; the Tag was set when the child was
			// created in RefreshGrid.
			grid.SelectedPosition = (Point)viewer.Tag;
		}

		#endregion
		
		#region Paint
        private void grid_GridPanelsSizeChanged(object sender, EventArgs e)
        {
            RefreshGrid();
        }

		/// <summary>
		/// Pens with the grid's border width, rebuilt in grid_BorderSelectionChanged: noSelpen uses
		/// the background colour, selpen the foreground colour.
		/// </summary>
		private Pen noSelpen;
		private Pen selpen;

		/// <summary>
		/// Event triggered when at inherited control paints itself
		/// </summary>
		protected override void OnPaint (PaintEventArgs e)
		{
			FxGrid grid = this.Value as FxGrid;
			if (grid != null && grid.Items != null)
			{
				int gridItemsUpper = (int)grid.Items.GetLongLength (0) - 1;
				if (gridItemsUpper >= 0)
				{
					Point size = new Point (grid.Items.GetLength (0), grid.Items.GetLength (1));

					Rectangle itemRectangle = Rectangle.Empty;
					itemRectangle.Width = grid.GridPanelsSize[gridItemsUpper].Width + grid.BorderSelection * 2;
					itemRectangle.Height = grid.GridPanelsSize[gridItemsUpper].Height + grid.BorderSelection * 2;

					Point currentPoint = Point.Empty;
					int borderSelection = grid.BorderSelection;

					itemRectangle.Y = ((this.Height - itemRectangle.Height * size.Y) / 2);
					for (currentPoint.Y = 0; currentPoint.Y < size.Y; currentPoint.Y++)
					{
						itemRectangle.X = ((this.Width - itemRectangle.Width * size.X) / 2);
						for (currentPoint.X = 0; currentPoint.X < size.X; currentPoint.X++)
						{
							Rectangle viewerRectangle = itemRectangle;
							// Halving the border puts the rectangle on the middle of the border
							// band, so a pen as wide as the border fills the band between the cell
							// edge and the child.
							viewerRectangle.Inflate (-borderSelection / 2, -borderSelection / 2);

							if (e.ClipRectangle.IntersectsWith (viewerRectangle))
							{
								// Only cells that intersect the clip rectangle are drawn, which
								// keeps the partial invalidations from
								// grid_SelectedPositionChanged cheap.
								if (currentPoint == grid.SelectedPosition)
								{
									if (grid.BorderSelection > 0)
									{
										e.Graphics.DrawRectangle (this.selpen, viewerRectangle);										
										// Excluding the selected frame from the clip stops later
										// drawing in this paint pass, including the base paint,
										// from covering it.
										e.Graphics.SetClip (viewerRectangle, System.Drawing.Drawing2D.CombineMode.Exclude);
									}
								}
								else
								{
									// Unselected cells are drawn in the background colour, which
									// clears a frame left by an earlier selection.
									e.Graphics.DrawRectangle (this.noSelpen, viewerRectangle);
								}
							}

							itemRectangle.X += itemRectangle.Width;
						}
						itemRectangle.Y += itemRectangle.Height;
					}
				}
			}

			base.OnPaint(e);
		}
		#endregion		
	}
}
