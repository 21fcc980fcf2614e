using System;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.UI
{
	[FxClass(UIClass=true, RightBorder=4, LeftBorder=4, TopBorder=4, BottomBorder=4, Translate=false)]
	public class SpvPanelGrid : FxObject, IDisposable
	{
		private SpvLiveVideoGrid m_LiveVideoGrid;

		[FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.Expanded)]
		public SpvLiveVideoGrid LiveVideoGrid
		{
			get {return m_LiveVideoGrid; }
			set
			{
				// Reference comparison, so assigning the same grid again does not dispose it.
				if (!Object.ReferenceEquals(m_LiveVideoGrid, value))
				{
					if (m_LiveVideoGrid != null)
					{
						// This panel owns its grid: a replaced grid is unhooked and disposed.
						m_LiveVideoGrid.SelectedPositionChanged -= new PointChangedEventHandle(m_LiveVideoGrid_SelectedPositionChanged);
						m_LiveVideoGrid.Dispose();
					}

					m_LiveVideoGrid = value;

					if (m_LiveVideoGrid != null)
					{
						m_LiveVideoGrid.SelectedPositionChanged += new PointChangedEventHandle(m_LiveVideoGrid_SelectedPositionChanged);
					}
				}
			}
		}

		/// <summary>
		/// Re-raised as this panel's event with empty args; the point from the grid is not passed
		/// on.
		/// </summary>
		private void m_LiveVideoGrid_SelectedPositionChanged(object sender, PointChangedEventArgs args)
		{
			if (LiveVideoGridPositionChanged != null)
			{
				LiveVideoGridPositionChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler LiveVideoGridPositionChanged;

		#region IDisposable Members

		public void Dispose()
		{
			// Dispose of the resources (other than memory) used by
			// this instance: call Dispose() on all IDisposable objects.
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			// Only explicit Dispose releases the grid. The finalizer path does nothing.
			if (disposing)
			{
				if (m_LiveVideoGrid != null)
				{
					m_LiveVideoGrid.SelectedPositionChanged -= new PointChangedEventHandle(m_LiveVideoGrid_SelectedPositionChanged);
					m_LiveVideoGrid.Dispose();
					// Cleared so a second Dispose call does nothing.
					m_LiveVideoGrid = null;
				}

				// This object will be cleaned up by the Dispose method.
				// Therefore, you should call GC.SupressFinalize to
				// take this object off the finalization queue
				// and prevent finalization code for this object
				// from executing a second time.
				GC.SuppressFinalize(this);
			}
		}

		// This finalizer will run only if the Dispose method
		// does not get called.
		// It gives your base class the opportunity to finalize.
		// Do not provide finalize methods in types derived from this class.
		~SpvPanelGrid()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		#endregion IDisposable Members


		/// <summary>
		/// Nothing is saved: the grid is marked NoDB and the panel has no stored state of its own.
		/// </summary>
		public override void Save(bool checkVersion)
		{
		}
	}
}
