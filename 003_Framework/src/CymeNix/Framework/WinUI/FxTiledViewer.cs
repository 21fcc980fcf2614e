/*
 * Arranges child tiles inside a Windows Forms control. A tile that is not docked goes into a
 * horizontal row (FxRowViewer), and rows stack top to bottom. A docked tile is placed against an
 * edge, with a splitter when its size style is Movable. Visibility, size styles and minimum size
 * are computed lazily and cached until marked stale. Child LayoutRequired events and splitter
 * moves trigger a recalculation, which may notify this viewer's own listeners. LayoutTiles then
 * places docked tiles from the outside in and shares leftover height among variable-height rows.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using CymeNix.Framework.UI;

using UI = CymeNix.Framework.UI;

namespace CymeNix.Framework.WinUI
{
	public class FxTiledViewer: FxViewer, CymeNix.Framework.UI.IFxTile, CymeNix.Framework.UI.IFxViewer
	{
		private ErrorProvider		errorProvider;
		private ToolTip			toolTipProvider;
		private System.ComponentModel.IContainer components;
		
		public FxTiledViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// TabStop starts false; LayoutTiles later sets it from whether any visible docked tile
			// or row can take focus.
			this.TabStop = false;
			this.SuspendLayout();
		}

		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components owns the tooltip provider created in InitializeComponent.
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// errorProvider uses this control as its container, so error icons set through SetError
		/// appear inside this viewer.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.toolTipProvider = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// FxTiledViewer
			// 
			this.Name = "FxTiledViewer";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// False means the cached metrics below are stale; every metric getter recomputes before
		/// returning.
		/// </summary>
		private bool		validMetrics		= false;
		/// <summary>
		/// Re-entry guard for CalculateMetrics, kept as an int so Interlocked.Exchange can test and
		/// set it in one step; the LayoutRequired handlers also skip their work while it is 1.
		/// </summary>
		private int			inCalculateMetrics	= 0;
		private bool		viewerVisible;
		private FxWidthStyle widthStyle;
		private int			minWidth;
		private FxHeightStyle heightStyle;
		private int			minHeight;
		/// <summary>
		/// Height the undocked rows need: their minimum heights plus gaps, with docked tiles and
		/// borders left out; LayoutTiles subtracts it from the free height to find the blank space.
		/// </summary>
		private int			minNonDockedHeight	= 0;
		/// <summary>
		/// Number of visible rows with Variable height style; LayoutTiles divides the blank height
		/// by this.
		/// </summary>
		private int			variableHeightRows	= 0;
		/// <summary>
		/// Set by the event handlers just before CalculateMetrics; they call LayoutTiles afterwards
		/// when it is still set.
		/// </summary>
		private bool		layoutRequired		= false;

		/// <summary>
		/// FxRowViewer objects in top-to-bottom order; only the last row ever receives new tiles.
		/// </summary>
		private ArrayList rows = new ArrayList();
		/// <summary>
		/// Docked tiles in the order they were added; LayoutTiles treats the first one as
		/// outermost, against the canvas edge.
		/// </summary>
		private ArrayList dockedTiles = new ArrayList();

		#region UI.IFxTile Members

		/// <summary>
		/// True when at least one row or docked tile is visible.
		/// </summary>
		public bool TileVisible
		{
			get
			{
				if (!validMetrics)
					CalculateMetrics();

				return viewerVisible;
			}
		}

		/// <summary>
		/// When this viewer is itself a tile in another FxTiledViewer's row, that row closes after
		/// two tiles.
		/// </summary>
		public int MaxPerRow
		{
			get
			{
				return 2;
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{
				if (!validMetrics)
					CalculateMetrics();

				return widthStyle;
			}
		}

		public override int MinWidth
		{
			get
			{
				if (!validMetrics)
					CalculateMetrics();

				return minWidth;
			}
		}

		public override FxHeightStyle HeightStyle
		{
			get
			{
				if (!validMetrics)
					CalculateMetrics();

				return heightStyle;
			}
		}

		public override int MinHeight
		{
			get
			{
				if (!validMetrics)
					CalculateMetrics();

				return minHeight;
			}
		}

		/// <summary>
		/// Lazily rebuilds the cached metrics from the rows and docked tiles. A nested call made
		/// while one is running does nothing and leaves the cached values as they are. Rows
		/// contribute their widest minimum width and the sum of their minimum heights, plus
		/// FxViewer.Separation.Height between visible rows. For example, rows of 20 and 30 with a
		/// separation of 4 give 54. Afterwards the layout-required notification is raised when the
		/// values differ from the cache, when visibility flipped, or on the first calculation.
		/// </summary>
		private void CalculateMetrics()
		{
			// Exchange sets the flag to 1 and returns the old value, so only the outermost call
			// gets past this test.
			if (Interlocked.Exchange(ref inCalculateMetrics, 1) == 0)
			{
				// update metrics based on child controls
				bool hasVisible = false;
				// One Variable row or docked tile makes the whole viewer Variable; otherwise it
				// reports Fixed.
				FxWidthStyle cast_minWidthStyle = FxWidthStyle.Fixed;
				int cast_minWidth = 0;
				FxHeightStyle cast_minHeightStyle = FxHeightStyle.Fixed;
				int cast_minHeight = 0;
				variableHeightRows = 0;
				bool isFirstRow = true;

				foreach (FxRowViewer fx_rowViewer in rows)
				{
					if (fx_rowViewer.RowVisible)
					{
						hasVisible = true;

						if (fx_rowViewer.WidthStyle == FxWidthStyle.Variable)
							cast_minWidthStyle = FxWidthStyle.Variable;

						if (fx_rowViewer.HeightStyle == FxHeightStyle.Variable)
						{
							cast_minHeightStyle = FxHeightStyle.Variable;
							variableHeightRows++;
						}

						cast_minWidth = Math.Max(cast_minWidth, fx_rowViewer.MinWidth);
						cast_minHeight += fx_rowViewer.MinHeight;

						// account for separation between rows
						if (!isFirstRow)
							cast_minHeight += FxViewer.Separation.Height;
						isFirstRow = false;
					}
				}

				minNonDockedHeight = cast_minHeight;

				// update size metrics from the imported tiles
				for (int n = dockedTiles.Count - 1; n >= 0; n--)
				{
					UI.IFxTile fx_tile = (UI.IFxTile)dockedTiles[n];
					
					if (fx_tile.TileVisible)
					{
						hasVisible = true;

						// account for splitter
						Splitter fx_splitter = GetTileSplitter(fx_tile as Control, false);

						// account for horizontal extents
						int fx_tile_minWidth = fx_tile.MinWidth;

						// account for vertical extents
						int fx_tile_minHeight = fx_tile.MinHeight;

						switch (fx_tile.Dock)
						{
							case DockStyle.Left:
							case DockStyle.Right:
								fx_tile_minWidth += fx_tile.TileSeparation.Width;
								if (fx_splitter != null)
									fx_tile_minWidth += fx_splitter.Width + fx_tile.TileSeparation.Width;

								cast_minHeight = Math.Max(cast_minHeight, fx_tile_minHeight);
								cast_minWidth += fx_tile_minWidth;
								break;
							case DockStyle.Top:
							case DockStyle.Bottom:
								fx_tile_minHeight += fx_tile.TileSeparation.Height;
								if (fx_splitter != null)
									fx_tile_minHeight += fx_splitter.Height + fx_tile.TileSeparation.Height;

								cast_minWidth = Math.Max(cast_minWidth, fx_tile_minWidth);
								cast_minHeight += fx_tile_minHeight;
								break;
						}
					}
				}

				// Borders count only when something is visible, so an empty viewer reports zero
				// size.
				if (hasVisible)
				{
					cast_minWidth += this.leftBorder + this.rightBorder;
					cast_minHeight += this.topBorder + this.bottomBorder;
				}

				// check for change in metrics by parent
				bool fx_layoutRequired = !validMetrics || (viewerVisible != hasVisible) || (viewerVisible && (widthStyle != cast_minWidthStyle || minWidth != cast_minWidth || heightStyle != cast_minHeightStyle || minHeight != cast_minHeight));

				// account for visibility layout change
				if (this.viewerVisible = hasVisible)
				{
					// update cached metrics
					widthStyle = cast_minWidthStyle;
					minWidth = cast_minWidth;
					heightStyle = cast_minHeightStyle;
					minHeight = cast_minHeight;
				}

				validMetrics = true;

				System.Diagnostics.Trace.WriteLineIf(DebugUserInterface, "CalculateMetrics: " + this.ToString());

				// validMetrics is already true here, so listeners that read this viewer's metrics
				// get the new cached values instead of starting another calculation.
				if (fx_layoutRequired)
					FireLayoutRequired();

				inCalculateMetrics = 0;
			}
		}

		/// <summary>
		/// Adds a tile either to the row grid or to the docked set and marks the metrics stale; it
		/// does not lay anything out itself. An undocked tile joins the last row unless that row
		/// has reached its own cap or the new tile's MaxPerRow. For example, a row holding one tile
		/// gets no second tile whose MaxPerRow is 1, and a new row is started.
		/// </summary>
		public void AddTile(CymeNix.Framework.UI.IFxTile tile)
		{
			Control fx_childControl = tile as Control;
			// The control's visibility mirrors the tile's own TileVisible from the start; later
			// changes are synced in the LayoutRequired handlers.
			fx_childControl.Visible = tile.TileVisible;

			if (tile.Dock == DockStyle.None)
			{
				// add to main tile list
				this.Controls.Add(fx_childControl);

				// find the proper row
				FxRowViewer fx_rowViewer = null;
				if (rows.Count > 0)
				{
					fx_rowViewer = (FxRowViewer)rows[rows.Count - 1];
					if (fx_rowViewer.Tiles.Count >= fx_rowViewer.MaxPerRow || fx_rowViewer.Tiles.Count >= tile.MaxPerRow)
						fx_rowViewer = null;
				}

				// add a new row if needed
				if (fx_rowViewer == null)
				{
					fx_rowViewer = new FxRowViewer(this);
					rows.Add(fx_rowViewer);
					// The row reports its metric changes through this handler, which recalculates
					// and re-lays out this viewer.
					fx_rowViewer.LayoutRequired += new EventHandler(row_LayoutRequired);
				}

				// add the tile to the row
				fx_rowViewer.AddTile(tile);
			}
			else
			{
				// add to docked tile list
				dockedTiles.Add(tile);

				// setup docking and optionailly add a splitter based on the style
				Splitter fx_splitter = null;

				// set docking and optionailly add a splitter based on the style
				switch (tile.Dock)
				{
					case DockStyle.Left:
						// A Movable tile starts at its minimum size along the docked axis and gets
						// a splitter sized from FxViewer.SplitterDim.
						if (tile.WidthStyle == FxWidthStyle.Movable)
						{
							tile.Width = tile.MinWidth;
							fx_splitter = new FxSplitter();
							fx_splitter.Width = FxViewer.SplitterDim.Width;
						}
						break;
					case DockStyle.Right:
						if (tile.WidthStyle == FxWidthStyle.Movable)
						{
							tile.Width = tile.MinWidth;
							fx_splitter = new FxSplitter();
							fx_splitter.Width = FxViewer.SplitterDim.Width;
						}
						break;
					case DockStyle.Top:
						if (tile.HeightStyle == FxHeightStyle.Movable)
						{
							tile.Height = tile.MinHeight;
							fx_splitter = new FxSplitter();
							fx_splitter.Height = FxViewer.SplitterDim.Height;
						}
						break;
					case DockStyle.Bottom:
						if (tile.HeightStyle == FxHeightStyle.Movable)
						{
							tile.Height = tile.MinHeight;
							fx_splitter = new FxSplitter();
							fx_splitter.Height = FxViewer.SplitterDim.Height;
						}
						break;
				}

				if (tile is FxLabeledPropertyViewer)
				{
					// at this point the bounds have been set so we need to fix the label width
					FxLabeledPropertyViewer fx_labeledPropertyViewer = tile as FxLabeledPropertyViewer;
					fx_labeledPropertyViewer.LabeWidth = fx_labeledPropertyViewer.LabeWidth;
				}

				// add tile to the client collection
				this.Controls.Add(fx_childControl);
				// Bringing each new docked tile to the front puts it inside the tiles docked
				// before it, which matches the outer-to-inner order in dockedTiles.
				fx_childControl.BringToFront();

				// save the splitter if added above
				if (fx_splitter != null)
				{
					// add splitter to the client collection
					fx_splitter.Dock = tile.Dock;
					fx_splitter.BorderStyle = BorderStyle.Fixed3D;
					fx_splitter.MinExtra = 0;
					this.Controls.Add(fx_splitter);
					// The splitter is brought to the front after its tile, so it docks just inside
					// that tile. The tile's Tag keeps it, and GetTileSplitter and the visibility
					// sync look it up there.
					fx_splitter.BringToFront();
					fx_childControl.Tag = fx_splitter;
					fx_splitter.SplitterMoved += new SplitterEventHandler(splitter_SplitterMoved);
				}

				// set defaults for fixed sizes
				if (tile.WidthStyle == FxWidthStyle.Fixed)
					tile.Width = tile.MinWidth;

				if (tile.HeightStyle == FxHeightStyle.Fixed)
					tile.Height = tile.MinHeight;

				// listen for metrics change of child tile
				tile.LayoutRequired += new EventHandler(tile_LayoutRequired);
			}
			
			// Forces the next metric getter or LayoutTiles call to recompute, since a tile was
			// added.
			validMetrics = false;
		}

		/// <summary>
		/// Handles a docked tile's metric change. It does nothing while CalculateMetrics is
		/// running, because reading child metrics there can raise this event again. Otherwise it
		/// syncs the visibility of the control and its splitter, then recalculates and re-lays out.
		/// </summary>
		private void tile_LayoutRequired(object sender, System.EventArgs e)
		{
			if (inCalculateMetrics == 0)
			{
				UI.IFxTile fx_tile = (UI.IFxTile)sender;

				// update visibility of the control
				Control fx_control = (Control)fx_tile;
				bool fx_tileVisible = fx_tile.TileVisible;
				fx_control.Visible = fx_tileVisible;
				Splitter fx_splitter = (fx_control.Tag as Splitter);
				if (fx_splitter != null)
					fx_splitter.Visible = fx_tileVisible;

				layoutRequired = true;

				// recalculate mins
				CalculateMetrics();

				// update any tile positions
				if (layoutRequired)
					LayoutTiles();
			}
		}

		#endregion

		#region Event handlers
		/// <summary>
		/// A splitter drag resizes the neighbouring tile, so metrics and positions are refreshed;
		/// unlike the other handlers, this one does not check the re-entry flag.
		/// </summary>
		private void splitter_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			layoutRequired = true;
			CalculateMetrics();
			if (layoutRequired)
				LayoutTiles();
		}

		/// <summary>
		/// Raised by a row whose metrics changed after its first calculation; ignored while this
		/// viewer is itself recalculating.
		/// </summary>
		private void row_LayoutRequired(object sender, System.EventArgs e)
		{
			if (inCalculateMetrics == 0)
			{
				layoutRequired = true;
				CalculateMetrics();
				if (layoutRequired)
					LayoutTiles();
			}
		}

		/// <summary>
		/// Every size change re-places all tiles; this is the main route to layout, as OnLayout
		/// below does nothing.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e); 
			LayoutTiles();
		}
		#endregion

		/// <summary>
		/// Returns the splitter stored in the control's Tag. With create set, it makes a borderless
		/// one when none exists, sized across the docked axis and docked to the same edge. It is
		/// placed one position ahead of the tile in the z-order and hooked to
		/// splitter_SplitterMoved.
		/// </summary>
		private Splitter GetTileSplitter(Control tile, bool create)
		{
			Splitter fx_splitter = (Splitter)tile.Tag;
			if (fx_splitter == null && create)
			{
				fx_splitter = new FxSplitter();
				switch (tile.Dock)
				{
					case DockStyle.Left:
					case DockStyle.Right:
						fx_splitter.Width = FxViewer.SplitterDim.Width;
						break;
					case DockStyle.Top:
					case DockStyle.Bottom:
						fx_splitter.Height = FxViewer.SplitterDim.Height;
						break;
				}

				fx_splitter.Dock = tile.Dock;
				fx_splitter.BorderStyle = BorderStyle.None;
				fx_splitter.MinExtra = 0;
				this.Controls.Add(fx_splitter);
				this.Controls.SetChildIndex(fx_splitter, this.Controls.GetChildIndex(tile) - 1);
				tile.Tag = fx_splitter;
				fx_splitter.SplitterMoved += new SplitterEventHandler(splitter_SplitterMoved);
			}
			return fx_splitter;
		}

		/// <summary>
		/// Places every visible tile in the client area minus dock padding and borders. Docked
		/// tiles go from the outside in: each gets its minimum size along the docked axis and the
		/// full remaining extent across it. The free rectangle then shrinks by the tile plus
		/// separation, and by the splitter plus separation for Movable tiles. With a free X of 0
		/// and width 500, a left tile of 100 with separation 4 leaves X 104 and width 396.
		/// </summary>
		private void LayoutTiles()
		{
			if (!validMetrics)
				CalculateMetrics();

			if (viewerVisible)
			{
				// account for visible tiles
				bool hasVisible = false;

				// get usable area
				Rectangle remainingCanvas = new Rectangle(this.DockPadding.Left + leftBorder, this.DockPadding.Top + topBorder, this.Width - this.DockPadding.Left - this.DockPadding.Right - leftBorder - rightBorder, this.Height - this.DockPadding.Top - this.DockPadding.Bottom - topBorder - bottomBorder);

				foreach (UI.IFxTile fx_tile in dockedTiles)
				{
					// we only want to handle visible controls
					if (fx_tile.TileVisible)
					{
						Control fx_control = fx_tile as Control;
						// The viewer counts as a tab stop only if some visible docked control or
						// row can take focus.
						hasVisible |= fx_control.TabStop;

						// place and remove from free space
						Splitter fx_splitter = null;
						switch (fx_tile.Dock)
						{
							case DockStyle.Left:
								int fx_tile_minWidthL = fx_tile.MinWidth;
								fx_tile.Bounds = new Rectangle(remainingCanvas.Left, remainingCanvas.Top, fx_tile_minWidthL, remainingCanvas.Height);
								remainingCanvas.X += fx_tile_minWidthL + fx_tile.TileSeparation.Width;
								remainingCanvas.Width -= fx_tile_minWidthL + fx_tile.TileSeparation.Width;

								if (fx_tile.WidthStyle == FxWidthStyle.Movable)
									fx_splitter = GetTileSplitter(fx_control, true);

								if (fx_splitter != null)
								{
									fx_splitter.Bounds = new Rectangle(remainingCanvas.Left, remainingCanvas.Top, fx_splitter.Width, remainingCanvas.Height);
									remainingCanvas.X += fx_splitter.Width + fx_tile.TileSeparation.Width;
									remainingCanvas.Width -= fx_splitter.Width + fx_tile.TileSeparation.Width;
								}
									
								break;

							case DockStyle.Right:
								int fx_tile_minWidthR = fx_tile.MinWidth;
								// Right and bottom tiles are placed against the far edge, so only
								// the free width or height shrinks and its origin stays put.
								fx_tile.Bounds = new Rectangle(remainingCanvas.Right - fx_tile_minWidthR, remainingCanvas.Top, fx_tile_minWidthR, remainingCanvas.Height);
								remainingCanvas.Width -= fx_tile_minWidthR + fx_tile.TileSeparation.Width;

								if (fx_tile.WidthStyle == FxWidthStyle.Movable)
									fx_splitter = GetTileSplitter(fx_control, true);

								if (fx_splitter != null)
								{
									fx_splitter.Bounds = new Rectangle(remainingCanvas.Right - fx_splitter.Width, remainingCanvas.Top, fx_splitter.Width, remainingCanvas.Height);
									remainingCanvas.Width -= fx_splitter.Width + fx_tile.TileSeparation.Width;
								}

								break;

							case DockStyle.Top:
								int fx_tile_minHeightT = fx_tile.MinHeight;
								fx_tile.Bounds = new Rectangle(remainingCanvas.Left, remainingCanvas.Top, remainingCanvas.Width, fx_tile_minHeightT);
								remainingCanvas.Y += fx_tile_minHeightT + fx_tile.TileSeparation.Height;
								remainingCanvas.Height -= fx_tile_minHeightT + fx_tile.TileSeparation.Height;

								if (fx_tile.HeightStyle == FxHeightStyle.Movable)
									fx_splitter = GetTileSplitter(fx_control, true);

								if (fx_splitter != null)
								{
									fx_splitter.Bounds = new Rectangle(remainingCanvas.Left, remainingCanvas.Top, remainingCanvas.Width, fx_splitter.Height);
									remainingCanvas.Y += fx_splitter.Height + fx_tile.TileSeparation.Height;
									remainingCanvas.Height -= fx_splitter.Height + fx_tile.TileSeparation.Height;

								}
								break;
							case DockStyle.Bottom:
								int fx_tile_minHeightB = fx_tile.MinHeight;
								fx_tile.Bounds = new Rectangle(remainingCanvas.Left, remainingCanvas.Bottom - fx_tile_minHeightB, remainingCanvas.Width, fx_tile_minHeightB);
								remainingCanvas.Height -= fx_tile_minHeightB + fx_tile.TileSeparation.Height;

								if (fx_tile.HeightStyle == FxHeightStyle.Movable)
									fx_splitter = GetTileSplitter(fx_control, true);

								if (fx_splitter != null)
								{
									fx_splitter.Bounds = new Rectangle(remainingCanvas.Left, remainingCanvas.Bottom - fx_splitter.Height, remainingCanvas.Width, fx_splitter.Height);
									remainingCanvas.Height -= fx_splitter.Height + fx_tile.TileSeparation.Height;
								}
								break;
						}
					}
				}

				// Height left over after the rows' minimum heights, never negative. With 300 free
				// and 200 needed, 100 is shared among the variable rows.
				int blankHeight = Math.Max(0, remainingCanvas.Height - minNonDockedHeight);
				bool isFirstRow = true;
				// Rows stack from the top of what the docked tiles left, with no stretching unless
				// a row is Variable.
				Rectangle remainingNonDockedCanvas = new Rectangle(remainingCanvas.Left, remainingCanvas.Top, remainingCanvas.Width, 0);

				// distribute tiles in the remaining area;
				foreach (FxRowViewer fx_rowViewer in rows)
				{
					if (fx_rowViewer.RowVisible)
					{
						hasVisible |= fx_rowViewer.TabStop;

						// The gap above each row after the first is that row's MinTopPadding, the
						// largest TileSeparation.Height among its visible tiles.
						remainingNonDockedCanvas.Y += isFirstRow ? 0 : fx_rowViewer.MinTopPadding;
						remainingNonDockedCanvas.Height = fx_rowViewer.MinHeight;
						
						if (fx_rowViewer.HeightStyle == FxHeightStyle.Variable)
							remainingNonDockedCanvas.Height += blankHeight / variableHeightRows;

						// Assigning Bounds makes the row lay out its own tiles when the rectangle
						// changed.
						fx_rowViewer.Bounds = remainingNonDockedCanvas;
						remainingNonDockedCanvas.Y += remainingNonDockedCanvas.Height;
						isFirstRow = false;
					}
				}

				this.TabStop = hasVisible;
			}

			System.Diagnostics.Trace.WriteLineIf(DebugUserInterface, "LayoutTiles: " + this.ToString());
		}


		/// <summary>
		/// Translates all child tiles, then aligns label widths so labeled tiles at the same
		/// position in different rows line up as columns, and finally recalculates metrics.
		/// </summary>
		public override void Translate()
		{
			// Row tiles are also direct children, so they are reached here as well as in the row
			// loop below. Reassigning LabeWidth re-applies the width after the text changed.
			foreach (Control fx_control in this.Controls)
			{
				UI.IFxTile fx_tile = fx_control as UI.IFxTile;
				if (fx_tile != null)
				{
					fx_tile.Translate();

					UI.IFxLabeledPropertyViewer fx_labeledPropertyViewer = fx_control as UI.IFxLabeledPropertyViewer;
					if (fx_labeledPropertyViewer != null)
						fx_labeledPropertyViewer.LabeWidth = fx_labeledPropertyViewer.LabeWidth;
				}
			}

			ArrayList fx_tileListList = new ArrayList();
			ArrayList fx_labeWidthList = new ArrayList();
			foreach (FxRowViewer fx_rowViewer in rows)
			{
				// tileIndex counts every tile in the row, labeled or not, so a column is a
				// position within the row.
				int tileIndex = 0;
				foreach (CymeNix.Framework.UI.IFxTile fx_tile in fx_rowViewer.Tiles)
				{
					fx_tile.Translate();

					// if this is a labeled tile, track rows per column
					UI.IFxLabeledPropertyViewer fx_labeledPropertyViewer = fx_tile as UI.IFxLabeledPropertyViewer;
					if (fx_labeledPropertyViewer != null)
					{
						// Grows both lists up to this column, filling new columns with an empty
						// tile list and a width of 0.
						while (fx_tileListList.Count <= tileIndex)
						{
							fx_tileListList.Add(new ArrayList());
							fx_labeWidthList.Add(0);
						}
						// Keeps the widest label seen in each column; labels of 80 and 95 in
						// column 0 both end up at 95 below.
						fx_labeWidthList[tileIndex] = Math.Max((int)fx_labeWidthList[tileIndex], fx_labeledPropertyViewer.LabeWidth);
						((ArrayList)fx_tileListList[tileIndex]).Add(fx_tile);
					}

					tileIndex++;
				}
			}

			// align label widths in columns
			for (int n = 0;n < fx_tileListList.Count; n++)
			{
				int fx_labeWidth = (int)fx_labeWidthList[n];
				foreach (UI.IFxLabeledPropertyViewer fx_labeledPropertyViewer in (ArrayList)fx_tileListList[n])
					fx_labeledPropertyViewer.LabeWidth = fx_labeWidth;
			}

			// Label widths and translated text can change tile sizes, so the cached metrics are
			// rebuilt, which may raise a layout request.
			CalculateMetrics();
		}

		public void SetError(Control control, string error)
		{
			// Forwards to the ErrorProvider, which shows the error icon beside the control; an
			// empty string removes it.
			errorProvider.SetError(control, error);
		}

		/// <summary>
		/// Border insets in pixels. CalculateMetrics adds them to the minimum size, LayoutTiles
		/// keeps tiles inside them, and OnPaint draws the frame over them.
		/// </summary>
		private int leftBorder;
		private int rightBorder;
		private int topBorder;
		private int bottomBorder;
		private bool drawBorder;

		/// <summary>
		/// Stores the four insets. If any is positive, it switches the control to user painting so
		/// that OnPaint draws the skin frame and OnPaintBackground stays quiet.
		/// </summary>
		public void SetTileBorder(int left, int right, int top, int bottom)
		{
			leftBorder = left;
			rightBorder = right;
			topBorder = top;
			bottomBorder = bottom;
			drawBorder = (left > 0 || right > 0 || top > 0 || bottom > 0);
			if (drawBorder)
			{
				this.SetStyle(ControlStyles.UserPaint, true);
				this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			}
		}

		/// <summary>
		/// Used by the trace output; the style and minimum-size details appear only once metrics
		/// have been computed.
		/// </summary>
		public override string ToString()
		{
			string result = this.GetType().Name + "(" + this.GetHashCode() + ")";
			result += "\n\tSize: (" + this.Width + ", " + this.Height + ")";
			if (validMetrics)
				result += "\n\tTileVisible: " + viewerVisible + "\n\tStyle: (" + widthStyle + ", " + heightStyle + ")" + "\n\tMinimum Size: (" + minWidth + ", " + minHeight + ")";
			
			return result;
		}

		/// <summary>
		/// Conditional on DEBUG, so calls to it are removed from other builds. It writes a status
		/// prefix such as "Visible - (Left, Fixed, Fixed) - ..." before a '*' in the control's
		/// Text, and first drops any earlier prefix up to the first '*' so repeated calls do not
		/// pile up.
		/// </summary>
		[Conditional("DEBUG")]
		internal static void NameTile(IFxTile tile)
		{
			Control fx_control = tile as Control;
			string text = fx_control.Text;
			int index = text.IndexOf('*');
			if (index != -1)
				text = text.Substring(index + 1);
			text = (tile.TileVisible ? "Visible - (" + tile.Dock + ", " + tile.WidthStyle + ", " + tile.HeightStyle + ") - (" + tile.MinWidth + ", " + tile.MinHeight + ") - (" + tile.Width + ", " + tile.Height + ")" : "Hidden") + "*" + text;		
			fx_control.Text = text;
		}


		#region FxRowViewer

		/// <summary>
		/// Layout helper, not a control, for one row of undocked tiles. It caches its own
		/// visibility, size styles, minimum size and top padding much like the outer class. It
		/// places its tiles side by side when the parent assigns Bounds, and raises LayoutRequired
		/// when its metrics change.
		/// </summary>
		internal class FxRowViewer
		{
			private FxTiledViewer parent;
			/// <summary>
			/// The lowest MaxPerRow of the tiles added so far; it starts unlimited, and the parent
			/// compares it with the tile count before adding more.
			/// </summary>
			private int maxPerRow = int.MaxValue;
			private ArrayList tiles = new ArrayList();

			private bool validMetrics = false;
			private int inCalculateMetrics = 0;

			private bool rowVisible;
			private FxWidthStyle widthStyle;
			private int minWidth;
			private FxHeightStyle heightStyle;
			private int minHeight;
			private int variableWidthTiles = 0;
			private int minTopPadding = 0;
			private bool layoutRequired = false;
			private Rectangle bounds;

			internal FxRowViewer(FxTiledViewer parent)
			{
				this.parent = parent;
			}

			internal FxTiledViewer Parent
			{
				get {return parent;}
			}

			internal ArrayList Tiles
			{
				get {return tiles;}
			}

			internal int MinTopPadding
			{
				get
				{
					if (!validMetrics)
						CalculateMetrics();

					return minTopPadding;
				}
			}

			internal bool RowVisible
			{
				get
				{
					if (!validMetrics)
						CalculateMetrics();

					return rowVisible;
				}
			}

			internal FxWidthStyle WidthStyle
			{
				get
				{
					if (!validMetrics)
						CalculateMetrics();

					return widthStyle;
				}
			}

			internal int MinWidth
			{
				get
				{
					if (!validMetrics)
						CalculateMetrics();

					return minWidth;
				}
			}

			internal FxHeightStyle HeightStyle
			{
				get
				{
					if (!validMetrics)
						CalculateMetrics();

					return heightStyle;
				}
			}

			internal int MinHeight
			{
				get
				{
					if (!validMetrics)
						CalculateMetrics();

					return minHeight;
				}
			}

			/// <summary>
			/// Sums the visible tiles' minimum widths, with each tile's separation width before
			/// every tile but the first: 100 and 150 with a separation of 6 give 256. Height is the
			/// tallest minimum, and the top padding is the largest separation height. Unlike the
			/// parent, the row raises LayoutRequired only when it had valid metrics before, so the
			/// first calculation stays silent.
			/// </summary>
			private void CalculateMetrics()
			{
				if (Interlocked.Exchange(ref inCalculateMetrics, 1) == 0)
				{
					// update metrics based on child controls
					bool hasVisible = false;
					FxWidthStyle cast_minWidthStyle = FxWidthStyle.Fixed;
					int cast_minWidth = 0;
					FxHeightStyle cast_minHeightStyle = FxHeightStyle.Fixed;
					int cast_minHeight = 0;
					int cast_minTopPadding = 0;
					variableWidthTiles = 0;

					if (tiles.Count > 0)
					{
						bool isFirstTile = true;
						foreach (CymeNix.Framework.UI.IFxTile fx_tile in tiles)
						{
							if (fx_tile.TileVisible)
							{
								hasVisible = true;

								if (fx_tile.WidthStyle == FxWidthStyle.Variable)
								{
									cast_minWidthStyle = FxWidthStyle.Variable;
									variableWidthTiles++;
								}

								if (fx_tile.HeightStyle == FxHeightStyle.Variable)
								{
									cast_minHeightStyle = FxHeightStyle.Variable;
								}

								if (isFirstTile)
									isFirstTile = false;
								else
									cast_minWidth += fx_tile.TileSeparation.Width;

								int fx_tileMinWidth = fx_tile.MinWidth;
								cast_minWidth += fx_tileMinWidth;
										
								int fx_tileMinHeight = fx_tile.MinHeight;
								cast_minHeight = Math.Max(cast_minHeight, fx_tileMinHeight);

								int fx_tileMinTopPadding = fx_tile.TileSeparation.Height;
								cast_minTopPadding = Math.Max(cast_minTopPadding, fx_tileMinTopPadding);
							}
						}
					}

					// check for change in metrics by parent
					bool fx_layoutRequired = validMetrics && (rowVisible != hasVisible || (rowVisible && (widthStyle != cast_minWidthStyle || minWidth != cast_minWidth || heightStyle != cast_minHeightStyle || minHeight != cast_minHeight || minTopPadding != cast_minTopPadding)));

					// The cached metrics change only while the row is visible; a hidden row keeps
					// its last visible values.
					if (this.rowVisible = hasVisible)
					{
						// update cached metrics
						widthStyle = cast_minWidthStyle;
						minWidth = cast_minWidth;
						heightStyle = cast_minHeightStyle;
						minHeight = cast_minHeight;
						minTopPadding = cast_minTopPadding;
					}

					validMetrics = true;

					if (parent.DebugUserInterface)
						System.Diagnostics.Trace.WriteLine("CalculateMetrics: " + this.ToString());

					if (fx_layoutRequired)
						LayoutRequired(this, System.EventArgs.Empty);

					inCalculateMetrics = 0;
				}
			}

			public void AddTile(CymeNix.Framework.UI.IFxTile tile)
			{
				tiles.Add(tile);
				// Lowers the row's cap to the new tile's MaxPerRow; the parent checks the cap on
				// the next AddTile.
				maxPerRow = Math.Min(maxPerRow, tile.MaxPerRow);
				tile.LayoutRequired += new EventHandler(tile_LayoutRequired);
			}

			/// <summary>
			/// Same guard as the parent's handler. It syncs only the control's visibility, since
			/// row tiles have no splitter, then re-lays out the row; the recalculation may also
			/// notify the parent.
			/// </summary>
			private void tile_LayoutRequired(object sender, System.EventArgs e)
			{
				if (inCalculateMetrics == 0)
				{
					UI.IFxTile fx_tile = (UI.IFxTile)sender;

					// update visibility of the control
					bool fx_tileVisible = fx_tile.TileVisible;
					((Control)fx_tile).Visible = fx_tileVisible;

					layoutRequired = true;

					// recalculate mins
					CalculateMetrics();

					// update any tile positions
					if (layoutRequired)
						LayoutTiles();
				}
			}

			public Rectangle Bounds
			{
				get {return this.bounds;}
				set
				{
					// Re-laying out only on a real change means the parent's LayoutTiles, which
					// reassigns every row, leaves unchanged rows alone.
					if (this.bounds != value)
					{
						this.bounds = value;
						LayoutTiles();
					}
				}
			}

			/// <summary>
			/// Places visible tiles left to right within the row's bounds, skipping the work when
			/// the row is hidden or has no width. Extra width beyond the row minimum goes in equal
			/// integer shares to the Variable-width tiles. With 90 spare and two such tiles, each
			/// grows by 45.
			/// </summary>
			private void LayoutTiles()
			{
				if (this.rowVisible && bounds.Width > 0)
				{
					// where in the container area to place extra space if needed
					int available = Math.Max(0, bounds.Width - minWidth);

					bool isFirstTile = true;
					Rectangle remainingBounds = new Rectangle(bounds.Left, 0, 0, 0);
					foreach (CymeNix.Framework.UI.IFxTile fx_tile in tiles)
					{
						if (fx_tile.TileVisible)
						{
							// placement occurs later, this just suppresses drawing, most of the child controls in this method are already docked
							Control fx_control = fx_tile as Control;
							fx_control.SuspendLayout();
		
							// vertically
							int fx_tileMinHeight = fx_tile.MinHeight;
							// Variable-height tiles and FxFramedPropertyViewer tiles fill the
							// row's height, never less than their minimum. Other tiles keep their
							// minimum height and are placed by Alignment: with a row of 40 and a
							// tile of 20, middle alignment sets Y to the top plus 10.
							if (fx_tile.HeightStyle == FxHeightStyle.Variable || fx_tile is FxFramedPropertyViewer)
							{
								remainingBounds.Y = bounds.Top;
								remainingBounds.Height = Math.Max(bounds.Height, fx_tileMinHeight);
							}
							else
							{
								switch (fx_tile.Alignment)
								{
									case System.Drawing.ContentAlignment.TopLeft:
									case System.Drawing.ContentAlignment.TopCenter:
									case System.Drawing.ContentAlignment.TopRight:
										remainingBounds.Y = bounds.Top;
										break;

									case System.Drawing.ContentAlignment.MiddleLeft:
									case System.Drawing.ContentAlignment.MiddleCenter:
									case System.Drawing.ContentAlignment.MiddleRight:
										remainingBounds.Y = bounds.Top + Math.Max(0, (bounds.Height - fx_tileMinHeight) / 2);
										break;

									case System.Drawing.ContentAlignment.BottomLeft:
									case System.Drawing.ContentAlignment.BottomCenter:
									case System.Drawing.ContentAlignment.BottomRight:
										remainingBounds.Y = bounds.Top + Math.Max(0, (bounds.Height - fx_tileMinHeight));
										break;
								}
								remainingBounds.Height = fx_tileMinHeight;
							}

							// horizontally
							int fx_tileSeparationWidth;
							if (isFirstTile)
							{
								fx_tileSeparationWidth = 0;
								isFirstTile = false;
							}
							else
								fx_tileSeparationWidth = fx_tile.TileSeparation.Width;

							remainingBounds.Width = fx_tile.MinWidth;
							remainingBounds.X += fx_tileSeparationWidth;

							if (fx_tile.WidthStyle == FxWidthStyle.Variable)
								remainingBounds.Width += (available / variableWidthTiles);
							else if (tiles.Count == 1)
							{
								switch (fx_tile.Alignment)
								{
									case System.Drawing.ContentAlignment.TopCenter:
									case System.Drawing.ContentAlignment.MiddleCenter:
									case System.Drawing.ContentAlignment.BottomCenter:
										remainingBounds.X += available / 2;
										break;

									case System.Drawing.ContentAlignment.TopRight:
									case System.Drawing.ContentAlignment.MiddleRight:
									case System.Drawing.ContentAlignment.BottomRight:
										remainingBounds.X += available;
										break;
								}
							}

							// place the tile here
							fx_tile.Bounds = remainingBounds;

							// In debug UI mode, each tile's tooltip lists the row and tile sizes
							// and the bounds of every ancestor control.
							if (parent.DebugUserInterface)
							{
								string toolTipText = "Row MinSize: " + new Size(this.minWidth, this.minHeight) + "\nRow Bounds: " + this.bounds.ToString();
								for (Control parentX = this.Parent; parentX != null; parentX = parentX.Parent)
									toolTipText += "\n" + parentX.GetType().Name + " " + parentX.Name + ": " + parentX.Bounds.ToString();
								toolTipText += "\nVariable Width Tiles: " + variableWidthTiles.ToString() + "\nVariable Width: " + available.ToString() +
									"\nTile MinSize: " + new Size(fx_tile.MinWidth, fx_tile.MinHeight) + "\nTile Bounds: " + remainingBounds.ToString();
								Parent.toolTipProvider.SetToolTip(fx_control, toolTipText);
							}
		
							// resume the control and any docked child controls
							fx_control.ResumeLayout();

							// The next tile starts right after this one, and its separation is
							// added at the start of its own step.
							remainingBounds.X += remainingBounds.Width;
						}
					}
				}

				// Cleared here so that tile_LayoutRequired does not lay out again when the
				// recalculation already caused a layout.
				layoutRequired = false;
				System.Diagnostics.Trace.WriteLineIf(parent.DebugUserInterface, "LayoutTiles: " + ToString());
			}

			internal int MaxPerRow
			{
				get {return maxPerRow;}
			}

			public event System.EventHandler LayoutRequired;

			public override string ToString()
			{
				string result = this.GetType().Name + "(" + this.GetHashCode() + ")";
				result += "\n\tSize: (" + this.bounds.Width + ", " + this.bounds.Height + ")";
				if (validMetrics)
					result += "\n\tTileVisible: " + rowVisible + "\n\tStyle: (" + widthStyle + ", " + heightStyle + ")" + "\n\tMinimum Size: (" + minWidth + ", " + minHeight + ")";
			
				return result;
			}

			/// <summary>
			/// True when any visible tile's control is a tab stop; computed on every read rather
			/// than cached.
			/// </summary>
			public bool TabStop
			{
				get
				{
					bool hasVisible = false;
					foreach (CymeNix.Framework.UI.IFxTile fx_tile in tiles)
					{
						if (fx_tile.TileVisible)
						{
							Control fx_control = fx_tile as Control;
							if (fx_control.TabStop)
							{
								hasVisible = true;
								break;
							}
						}
					}

					return hasVisible;
				}
			}
		}

		#endregion

		#region Container overrides
		/// <summary>
		/// With a border set, it draws the skin's viewer frame instead of the default painting. The
		/// corner size is the skin's corner size capped by the larger border on each axis. A side
		/// with no border has the rectangle pushed out by one corner size so that edge falls
		/// outside the client area. For example, with a left border of 0 and a corner width of 5, X
		/// becomes -5 and the width grows by 5.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (drawBorder)
			{
				// calculate border
				FxSkin.FxStyleInformation fx_styleInformation = FxViewer.Skin.GetStyleInformation(FxControlStyles.FxWindowsViewerFrame);
				Size borderSize = fx_styleInformation.CornerSize;
				Size cornerSize = new System.Drawing.Size(Math.Min(borderSize.Width, Math.Max(leftBorder, rightBorder)), Math.Min(fx_styleInformation.CornerSize.Height, Math.Max(topBorder, bottomBorder)));
				Rectangle borderRectangle = this.ClientRectangle;
				if (leftBorder <= 0)
				{
					borderRectangle.X = -cornerSize.Width;
					borderRectangle.Width += cornerSize.Width;
				}
				if (rightBorder <= 0)
					borderRectangle.Width += cornerSize.Width;
				if (topBorder <= 0)
				{
					borderRectangle.Y = -cornerSize.Height;
					borderRectangle.Height += cornerSize.Height;
				}
				if (bottomBorder <= 0)
					borderRectangle.Height += cornerSize.Height;

				FxViewer.Skin.DrawButtonPiece(e.Graphics, FxControlStyles.FxWindowsViewerFrame, borderRectangle, e.ClipRectangle, cornerSize, true, null);
			}
			else
				base.OnPaint(e);
		}

		/// <summary>
		/// Left empty so the standard layout engine does not move the children; their bounds come
		/// only from LayoutTiles and the rows.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// When a border is drawn, the default background is not painted, and OnPaint draws the
			// skin frame over the control instead.
			if (!drawBorder)
				base.OnPaintBackground(pevent);
		}
		#endregion

		#region UI.IFxTile Members

		/// <summary>
		/// These explicit interface members forward to the inherited Control properties, so callers
		/// that hold this viewer as a tile or viewer read and set the same values.
		/// </summary>
		ScrollableControl.DockPaddingEdges UI.IFxTile.DockPadding
		{
			get {return this.DockPadding;}
		}

		#endregion

		#region UI.IFxTile Members

		Rectangle UI.IFxTile.Bounds
		{
			get { return this.Bounds; }
			set {this.Bounds = value;}
		}

		#endregion

		#region UI.IFxTile Members


		int UI.IFxViewer.Width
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

		int UI.IFxViewer.Height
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
