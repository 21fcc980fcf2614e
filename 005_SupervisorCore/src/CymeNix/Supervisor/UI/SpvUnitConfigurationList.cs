/*
 * Connects script calls to a unit configuration view by raising events that the view's subscribers
 * act on. Changing Unit raises BeforeUnitChanged before the new value is stored and UnitChanged
 * after it. Neither fires when object.Equals finds the value unchanged. The two Begin methods
 * return at once: each starts its target through asynchronous delegate invocation, and the target
 * then posts itself to the framework thread if it is not already on it. The remaining methods
 * raise their events synchronously on the caller's thread.
 */
using System;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Database;

namespace CymeNix.Supervisor.UI
{
    public class SpvUnitConfigurationList
    {
        private FxReference unit;
        public FxReference Unit
        {
            get { return unit; }
            set 
            {
                if (!object.Equals(unit, value))
                {
                    if (BeforeUnitChanged != null)
                        BeforeUnitChanged(this, EventArgs.Empty);

                    unit = value;

                    if (UnitChanged != null)
                        UnitChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler BeforeUnitChanged;
        public event EventHandler UnitChanged;

        public void GetNowFromScript()
        {
            if (GetNowRequested != null)
                GetNowRequested(this,EventArgs.Empty);
        }
        public event EventHandler GetNowRequested;

        public void BeginShowMainConfFromScript()
        {
            ShowConfFromScriptDelegate showConf = new ShowConfFromScriptDelegate(ShowMainConfFromScript);
            showConf.BeginInvoke(null, null);
        }
        delegate void ShowConfFromScriptDelegate();
        /// <summary>
        /// Off the framework thread it re-queues itself through FxFramework.Client.BeginInvoke so
        /// the handler runs there, and the return keeps the off-thread call from also raising the
        /// event.
        /// </summary>
        void ShowMainConfFromScript()
        {
            if (!FxFramework.Client.IsFxThread)
            {
                FxFramework.Client.BeginInvoke(new ShowConfFromScriptDelegate(ShowMainConfFromScript), null);
                return;
            }
            if (ShowMainConfRequested != null)
                ShowMainConfRequested(this, EventArgs.Empty);
        }
        public event EventHandler ShowMainConfRequested;

        public void BeginShowSecondConfFromScript()
        {
            ShowConfFromScriptDelegate showConf = new ShowConfFromScriptDelegate(ShowSecondConfFromScript);
            showConf.BeginInvoke(null, null);
        }
        void ShowSecondConfFromScript()
        {
            if (!FxFramework.Client.IsFxThread)
            {
                FxFramework.Client.BeginInvoke(new ShowConfFromScriptDelegate(ShowSecondConfFromScript), null);
                return;
            }
            if (ShowSecondConfRequested != null)
                ShowSecondConfRequested(this, EventArgs.Empty);
        }
        public event EventHandler ShowSecondConfRequested;

        public void CloseConfFromScript()
        {
            if (CloseConfRequested != null)
                CloseConfRequested(this, EventArgs.Empty);
        }
        public event EventHandler CloseConfRequested;

        public void SelectSectionFromScript(string section)
        {
            // The section name is passed as the sender, so handlers obtain it by casting sender to
            // string.
            if (SelectSectionRequested != null)
                SelectSectionRequested(section, EventArgs.Empty);
        }
        public event EventHandler SelectSectionRequested;
    }
}
