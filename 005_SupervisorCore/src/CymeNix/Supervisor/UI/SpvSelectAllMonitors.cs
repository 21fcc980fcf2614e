/*
 * A command button that only raises SelectAllClicked; the owning SpvMonitorlist does the
 * selecting. It carries the same editor access attribute as the save command.
 */
#region Using Directives

using System;
using CymeNix.Framework;
using CymeNix.Framework.UIRenderer;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Security;

#endregion Using Directives

namespace CymeNix.Supervisor.UI
{
    // Select all the monitors button

    [FxClass(Viewers = FxClassViewers.Wrapper)]
    public class SpvSelectAllMonitors : FxObject
    {

        public event EventHandler SelectAllClicked;

        [FxCommand]
        [FxAccessPermissions(FxAccessLevel.Editor, typeof(SpvMonitorSavingPermission))]
        public void SelectAllMonitors()
        {
            if (this.SelectAllClicked != null)
            {
                this.SelectAllClicked.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
