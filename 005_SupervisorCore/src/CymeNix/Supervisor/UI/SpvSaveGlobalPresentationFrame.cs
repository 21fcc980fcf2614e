/*
 * A frame with a name field and a save command for a global presentation. A real name change
 * raises GlobalPresentationNameChanged, which SpvMonitorlist uses to copy the name and recompute
 * SaveGlobalPresentationEnabled. The save command raises SaveClicked when the name is non-empty
 * and shows an error box otherwise. The actual saving is left to SaveClicked handlers, and the
 * frame's own Save override does nothing.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.UIRenderer;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Security;

#endregion Using Directives

namespace CymeNix.Supervisor.UI
{
    // Save button and descriptive frame.

    /// <summary>
    /// This class describes the save button and global presentation name field.
    /// </summary>
    [FxClass(UIClass = true, CommandDock = System.Windows.Forms.DockStyle.Bottom)]
    public class SpvSaveGlobalPresentationFrame : FxObject
    {
        // Global presentation name
        private string globalPresentationName;
        /// <summary>
        /// Raised only when the name actually changes.
        /// </summary>
        public event EventHandler GlobalPresentationNameChanged;

        [FxProperty(NoDB = true, Length = 50, EditInViewers = true)]
        [FxAccessPermissions(FxAccessLevel.Editor, typeof(SpvMonitorSavingPermission))]
        public string GlobalPresentationName
        {
            get
            {
                return this.globalPresentationName;
            }
            set
            {
                // String inequality means that assigning the same text again raises no event.
                if (this.globalPresentationName != value)
                {
                    this.globalPresentationName = value;
                    if (this.GlobalPresentationNameChanged != null)
                    {
                        this.GlobalPresentationNameChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }


        /// <summary>
        /// Set from outside by the owner's enable rule; a change raises
        /// SaveGlobalPresentationEnabledChanged.
        /// </summary>
        bool saveGlobalPresentationEnabled;

        public event EventHandler SaveGlobalPresentationEnabledChanged;

        public event EventHandler SaveClicked;


        [FxCommand(LayoutAtEnd = true)]
        [FxAccessPermissions(FxAccessLevel.Editor, typeof(SpvMonitorSavingPermission))]
        public void SaveGlobalPresentation()
        {
            // The command checks the name itself and does not read the enabled flag.
            if (this.globalPresentationName != null && this.globalPresentationName != string.Empty)
            {
                try
                {
                    // The saving happens in SaveClicked handlers, and anything they throw is
                    // caught and shown as an error message rather than passed on.
                    if (this.SaveClicked != null)
                    {
                        this.SaveClicked.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    ((SpvClient)FxFramework.Client).ApplicationMessages.ShowMessageBox("!strMessageBoxErrorSavingGlobalPresentation", ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
            }
            else
            {
                ((SpvClient)FxFramework.Client).ApplicationMessages.ShowMessageBox("!strExceptionEmptyObjectName", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        public bool SaveGlobalPresentationEnabled
        {
            get
            {
                return saveGlobalPresentationEnabled;
            }
            set
            {
                if (this.saveGlobalPresentationEnabled != value)
                {
                    this.saveGlobalPresentationEnabled = value;
                    if (this.SaveGlobalPresentationEnabledChanged != null)
                    {
                        this.SaveGlobalPresentationEnabledChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }


        /// <summary>
        /// Left empty so that the frame, which only holds UI state, writes nothing.
        /// </summary>
        public override void Save(bool checkVersion)
        {
            //Do nothing.
        }


        // Description of how to save a global preentation.

        [FxProperty(Wrapper = FxPropertyWrapperStyle.FxObject, Height = 65)]
        [FxAccessPermissions(FxAccessLevel.Editor, typeof(SpvMonitorSavingPermission))]
        public SpvMonitorMessages SaveMessage
        {
            get
            {
                // Every frame returns the same shared message instance, reached through the type.
                return SpvMonitorMessages.SaveMessage;
            }
        }

    }
}
