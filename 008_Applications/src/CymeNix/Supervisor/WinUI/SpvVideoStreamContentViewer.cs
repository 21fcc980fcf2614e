/*
 * Content viewer for a video stream value that adds no drawing and no event wiring: Value passes
 * straight through to the base viewer, and Dispose releases the components container made in
 * InitializeComponent.
 */
using System.ComponentModel;

using CymeNix.Framework.WinUI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Supervisor.WinUI
{
    /// <summary>
    /// Summary description for SpvVideoStreamContentViewer.
    /// </summary>
    public class SpvVideoStreamContentViewer : FxContentViewer
    {
        private IContainer components;

        public SpvVideoStreamContentViewer()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new Container();
        }
        #endregion

        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {

                // The value's events are not subscribed here; the base viewer alone handles the
                // new value.
                base.Value = value;
                    
            }
        }


    }//end class SpvVideoStreamContentViewer
}
