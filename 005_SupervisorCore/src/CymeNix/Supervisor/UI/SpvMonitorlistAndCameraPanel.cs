/*
 * A wrapper that places a monitor list, docked left, beside a camera configuration panel. It
 * creates both in its constructor and disposes both in Dispose(true); it has no events or
 * behaviour of its own.
 */
#region Using Directives

using System;
using CymeNix.Framework;
using CymeNix.Framework.UIRenderer;

#endregion Using Directives

namespace CymeNix.Supervisor.UI
{
    [FxClass(Viewers = FxClassViewers.Wrapper)]
    public class SpvMonitorlistAndCameraPanel : FxObject, IDisposable
    {

        /// <summary>
        /// Owned by this panel and disposed with it.
        /// </summary>
        private SpvMonitorlist monitorlist;
        private SpvCamerasConfigurationPanel camerasConfigurationPanel;

        public SpvMonitorlistAndCameraPanel() : base()
        {
            // Both children exist from construction, so the properties are non-null unless they
            // are reassigned.
            this.Monitorlist = new SpvMonitorlist();
            this.CamerasConfigurationPanel = new SpvCamerasConfigurationPanel();
        }

        /// <summary>
        /// Monitorlist of the monitors that needs to be added in a presemtation/ 
        /// Collection of all the monitors
        /// </summary>
        [FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.FxObject, Dock = System.Windows.Forms.DockStyle.Left)]
        public SpvMonitorlist Monitorlist
        {
            get
            {
                return this.monitorlist;
            }
            set
            {
                this.monitorlist = value;
            }
        }

        /// <summary>
        /// Camera ConfigurationPanel
        /// </summary>
        [FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.FxObject)]
        public SpvCamerasConfigurationPanel CamerasConfigurationPanel
        {
            get
            {
                return this.camerasConfigurationPanel;
            }
            set
            {
                this.camerasConfigurationPanel = value;
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The monitor list's own Dispose detaches its frame and select-all handlers.
                if (this.Monitorlist != null)
                {
                    this.Monitorlist.Dispose();
                }
                if (this.CamerasConfigurationPanel != null)
                {
                    this.CamerasConfigurationPanel.Dispose();
                }

                // Finalization is suppressed only on the explicit Dispose path; the finalizer
                // passes false and leaves the children alone.
                GC.SuppressFinalize(this);
            }
        }

        ~SpvMonitorlistAndCameraPanel()
        {
            this.Dispose(false);
        }

        #endregion

    }
}
