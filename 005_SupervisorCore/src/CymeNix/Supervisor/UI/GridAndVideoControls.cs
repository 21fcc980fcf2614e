using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using CymeNix.Framework;
using CymeNix.Supervisor.Video;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Summary description for GridAndVideoControls.
	/// </summary>
	[FxClass(UIClass			=	true,
		LeftBorder				=	15,
		RightBorder				=   2,
		TopBorder				=   12,
		BottomBorder			=   12,
		Translate				=	false )]
	public class GridAndVideoControls : FxObject, IDisposable
	{
		#region Dispose Pattern
		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		/// <param name="disposing"></param>
		protected void Dispose(bool disposing)
		{
			// Take yourself off the Finalization queue
			if (disposing)  
			{
				if (LiveVideoGrid != null)
				{	
					// Just in case...
					if (LiveVideoGrid.Items is object[,])
					{
						// Dimension 1 is walked as rows and dimension 0 as columns. Empty slots
						// are skipped, and if Items is not an object[,] the streams are not
						// detached at all.
						for (int y = 0; y < ((object[,])LiveVideoGrid.Items).GetLength(1); y++)
							for (int x = 0; x < ((object[,])LiveVideoGrid.Items).GetLength(0); x++)
							{
								SpvVideoFrameHolder holder = (SpvVideoFrameHolder)((object[,])liveVideoGrid.Items)[x, y];
								if (holder != null)
									holder.VideoStream = null; // Because this renderer belongs to the one in the grid
							}
					}
					// The handler is removed before Dispose, so the disposed grid no longer holds
					// a delegate to this object.
					LiveVideoGrid.SelectedPositionChanged -= new PointChangedEventHandle(liveVideoGrid_SelectedPositionChanged);
					LiveVideoGrid.Dispose();
				}

				if (liveToolbarsControls != null)
					liveToolbarsControls.Dispose();
				// SuppressFinalize is called only on the disposing path; Dispose(false) from the
				// finalizer does nothing.
				GC.SuppressFinalize(this);  
			}
		}
		~GridAndVideoControls()
		{
			Dispose(false);
		}
		#endregion

		SpvLiveVideoGrid liveVideoGrid;
		/// <summary>
		/// Gets or sets the live video grid.
		/// </summary>
		/// <value>The live video grid.</value>
		[FxProperty(Wrapper = FxPropertyWrapperStyle.Horizontal)]
		public SpvLiveVideoGrid LiveVideoGrid
		{
			get
			{
				return liveVideoGrid;
			}
			set
			{
				// Replacing the grid disposes the old one, so this object owns whatever grid is
				// assigned to it. Assigning the same instance does nothing.
				if (liveVideoGrid != value)
				{
					if (liveVideoGrid != null)
					{
						liveVideoGrid.SelectedPositionChanged -= new PointChangedEventHandle(liveVideoGrid_SelectedPositionChanged);
						liveVideoGrid.Dispose();
					}
					liveVideoGrid = value;
					if (liveVideoGrid != null)
					{
						liveVideoGrid.SelectedPositionChanged += new PointChangedEventHandle(liveVideoGrid_SelectedPositionChanged);
					}
					if (liveVideoGridChanged != null)
						liveVideoGridChanged(this, EventArgs.Empty);
					// liveToolbarsControls must already exist, which is why the constructor
					// creates it before assigning the grid. If LiveToolbarsControls is later set
					// to null, the next grid change throws here.
					liveToolbarsControls.VideoQuadsControl.LiveVideoGrid = liveVideoGrid;
				}
			}
		}
		
		[NonSerialized]
		EventHandler liveVideoGridChanged;
		/// <summary>
		/// Occurs when [live video grid changed].
		/// </summary>
		public event EventHandler LiveVideoGridChanged
		{
			// The synchronized add and remove lock this instance, but the events are raised
			// without taking that lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				liveVideoGridChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				liveVideoGridChanged -= value;
			}
		}
		[NonSerialized]
		EventHandler liveVideoGridPositionChanged;
		/// <summary>
		/// Occurs when [live video grid position changed].
		/// </summary>
		public event EventHandler LiveVideoGridPositionChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				liveVideoGridPositionChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				liveVideoGridPositionChanged -= value;
			}
		}
		/// <summary>
		/// Handles the SelectedPositionChanged event of the liveVideoGrid control.
		/// </summary>
		/// <param name="args">The <see cref="CymeNix.Framework.UI.PointChangedEventArgs"/> instance containing the event data.</param>
		void liveVideoGrid_SelectedPositionChanged(object sender, PointChangedEventArgs args)
		{
			// The new point in args is not forwarded: subscribers get EventArgs.Empty and must
			// read the position from the grid.
			if (liveVideoGridPositionChanged != null)
				liveVideoGridPositionChanged(this, EventArgs.Empty);
		}

		SpvLiveToolbarsControls liveToolbarsControls;
		/// <summary>
		/// Gets or sets the live toolbars controls.
		/// </summary>
		/// <value>The live toolbars controls.</value>
		[FxProperty(
			NoDB				=	true,
			Wrapper				=	FxPropertyWrapperStyle.Horizontal,
			Dock				=	DockStyle.Right)]
		public SpvLiveToolbarsControls LiveToolbarsControls
		{
			set
			{
				if(liveToolbarsControls != value)
					liveToolbarsControls = value;
			}
			get
			{
				return liveToolbarsControls;
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="GridAndVideoControls"/> class.
		/// </summary>
		/// <param name="liveSection">The live section.</param>
		public GridAndVideoControls(SpvLiveSection liveSection)
		{
			// This order is required, because the LiveVideoGrid setter writes to
			// liveToolbarsControls.
			liveToolbarsControls					= new SpvLiveToolbarsControls(liveSection);
			LiveVideoGrid							= new SpvLiveVideoGrid();
		}
	}
}
