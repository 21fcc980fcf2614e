/*
 * Holds a reference image, an enabled flag and a two-dimensional grid of selected points, and
 * raises an event when each of them changes. SelectedPoints counts the true cells of the grid.
 * FireSelectedPointsChanged lets callers announce edits made inside the existing array. Dispose
 * releases the reference image held at that moment.
 */
using System;
using System.Drawing;

namespace CymeNix.Supervisor.RecordedVideo
{
    public class SpvVMDConfiguration : IDisposable
    {
        #region Variables

        private Image refImage;
        private bool enabled = true;
        /// <summary>
        /// Grid of selected cells; null counts as no points selected.
        /// </summary>
        private bool [,] points;

        #endregion

        #region Events

        public event EventHandler RefImageChanged;
        public event EventHandler SelectedPointsChanged;
        public event EventHandler EnabledChanged;

        #endregion

        #region Constructors

        public SpvVMDConfiguration()
        {
        }

        #endregion

        #region Public methods

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Only the disposing path does any work: it disposes the current image and suppresses
        /// finalization. The finalizer's call with false does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (refImage != null)
                {
                    refImage.Dispose();
                }

                GC.SuppressFinalize(this);
            }
        }

        #endregion

        #region Destructors

        ~SpvVMDConfiguration()
        {
            Dispose(false);
        }

        #endregion

        #region Properties

        public Image RefImage
        {
            get { return refImage; }
            set
            {
                // Only the reference is swapped; the previous image is not disposed here.
                if (refImage != value)
                {
                    refImage = value;

                    if (RefImageChanged != null)
                    {
                        RefImageChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool[,] Points
        {
            get { return points; }
            set 
            {
                // Compares array references, so editing cells of the current array raises no
                // event. Call FireSelectedPointsChanged for that case.
                if (points != value)
                {
                    points = value;

                    if (SelectedPointsChanged != null)
                    {
                        SelectedPointsChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public void FireSelectedPointsChanged()
        {
            if (SelectedPointsChanged != null)
            {
                SelectedPointsChanged(this, EventArgs.Empty);
            }
        }

        public int SelectedPoints
        {
            get 
            {
                // Counts the true cells. For example, a 2 by 3 grid with two true cells gives 2,
                // and a null grid gives 0.
                int ret = 0;

                if (points != null)
                {
                    for (int x = 0; x < points.GetLength(0); x++)
                        for (int y = 0; y < points.GetLength(1); y++)
                        {
                            if (points[x,y])
                            {
                                ret++;
                            }
                        }
                }
                return ret;
            }
        }

        public bool Enabled 
        {
            get { return enabled; }
            set 
            {
                if (enabled != value)
                {
                    enabled = value;

                    if (EnabledChanged != null)
                    {
                        EnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion
    }
}
