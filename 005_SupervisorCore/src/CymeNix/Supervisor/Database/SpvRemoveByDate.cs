/*
 * Holds the cutoff date for purging events and exposes a command that only raises
 * DeleteEventlogFired, leaving the deletion to SpvCleanEventlog, which subscribes. The date starts
 * at the moment the object is created.
 */
using System;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.Database;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Events;

namespace CymeNix.Supervisor.Database
{
    [FxClass(
        Viewers = FxClassViewers.PropertyGrid | FxClassViewers.CommandControls,
        CommandDock = System.Windows.Forms.DockStyle.Bottom)]
    public class SpvRemoveByDate : FxObject
    {
        DateTime maxDateToDelete = DateTime.Now;
        [FxProperty(
            NoDB = true,
            EditInViewers = true,
            Label = "!strPropertySpvCleanEventlogMaxDateToDeleteLabel")]
        public DateTime MaxDateToDelete
        {
            get { return maxDateToDelete; }
            set 
            {
                // MaxDateToDeleteChanged is raised only when the date actually changes.
                if (maxDateToDelete != value)
                {
                    maxDateToDelete = value;
                    if (MaxDateToDeleteChanged != null)
                        MaxDateToDeleteChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler MaxDateToDeleteChanged;

        /// <summary>
        /// Performs no deletion itself, so with no subscriber the command does nothing.
        /// </summary>
        [FxCommand(LayoutAtEnd = true, Caption = "!strMethodSpvCleanEventlogDeleteEventlogCaption")]
        public void DeleteEventlog()
        {
            if (DeleteEventlogFired != null)
                DeleteEventlogFired(this, EventArgs.Empty);
        }
        public event EventHandler DeleteEventlogFired;
    }
}
