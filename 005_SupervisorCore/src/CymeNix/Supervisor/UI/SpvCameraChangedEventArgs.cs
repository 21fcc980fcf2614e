/*
 * Carries the data of a camera change to event handlers: the camera reference before and after,
 * and an x, y position. All four values are set once in a constructor and exposed read-only.
 */
namespace CymeNix.Supervisor.UI
{
    using System;
    using CymeNix.Framework;
    
    public class SpvCameraChangedEventArgs : System.EventArgs
    {
        private CymeNix.Framework.FxReference oldCamera;
        private CymeNix.Framework.FxReference newCamera;
        private int x;
        private int y;


        public CymeNix.Framework.FxReference OldCamera
        {
            get
            {
                return this.oldCamera;
            }
        }

        public CymeNix.Framework.FxReference NewCamera
        {
            get
            {
                return this.newCamera;
            }
        }

        public int X
        {
            get
            {
                return this.x;
            }
        }

        public int Y
        {
            get
            {
                return this.y;
            }
        }
        
        public SpvCameraChangedEventArgs(int x, int y, FxReference oldCamera, FxReference newCamera)
        {
            this.x = x;
            this.y = y;
            this.oldCamera = oldCamera;
            this.newCamera = newCamera;
        
        }
        /// <summary>
        /// Leaves the position at 0, 0, so a handler cannot tell this constructor from an explicit
        /// position at the origin.
        /// </summary>
        public SpvCameraChangedEventArgs(FxReference oldCamera, FxReference newCamera)
        {
            this.x = 0;
            this.y = 0;
            this.oldCamera = oldCamera;
            this.newCamera = newCamera;
        
        }

    }
}
