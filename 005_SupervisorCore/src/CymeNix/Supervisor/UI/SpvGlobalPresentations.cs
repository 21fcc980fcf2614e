/*
 * A panel that holds a reference to one global presentation and drives an apply/remove button pair
 * from it. Assigning GlobalPresentation raises GlobalPresentationChanged and then enables both
 * buttons when the reference is set, or disables them when it is null. Apply only raises
 * SelectedGlobalPresentationChanged. Remove gathers the views of the presentation's selected
 * monitors, deletes the presentation, clears the reference, deletes the gathered views, and then
 * raises the same event. Dispose detaches the two button handlers that the constructor attached.
 */
#region Using Directives

using System;
using CymeNix.Framework;
using CymeNix.Framework.UIRenderer;
using CymeNix.Supervisor.Monitors;

#endregion Using Directives

namespace CymeNix.Supervisor.UI
{
    [FxClass(RightBorder = 10, LeftBorder = 10, TopBorder = 10, BottomBorder = 10, Viewers = FxClassViewers.Wrapper)]
    public class SpvGlobalPresentations : FxObject, IDisposable
    {
        /// <summary>
        /// The currently chosen presentation, or null when nothing is chosen; the button states
        /// follow it through the property setter.
        /// </summary>
        private FxReference globalPresentation;
        private SpvApplyDeleteButtons applyDeleteButtons;

        public SpvGlobalPresentations() : base()
        {
            // Make a button to save changes.
            this.ApplyDeleteButtons = new SpvApplyDeleteButtons();
            // The handlers are attached here and detached again in Dispose(true).
            this.ApplyDeleteButtons.ApplyClicked += new EventHandler(this.ApplyDeleteButtons_ApplyClicked);
            // Both buttons start disabled because no presentation is referenced yet; the
            // GlobalPresentation setter turns them on.
            this.ApplyDeleteButtons.ApplyEnabled = false;

            this.ApplyDeleteButtons.RemoveClicked += new EventHandler(this.ApplyDeleteButtons_RemoveClicked);
            this.ApplyDeleteButtons.RemoveEnabled = false;

        }

        [FxProperty(NoDB = true, ReferencedClass = typeof(SpvGlobalPresentation), EditInViewers = true)]
        public FxReference GlobalPresentation
        {
            get
            {
                return globalPresentation;
            }
            set
            {
                this.globalPresentation = value;
                // The change event fires before the button states are updated.
                if (this.GlobalPresentationChanged != null)
                {
                    this.GlobalPresentationChanged.Invoke(this, EventArgs.Empty);
                }

                if (value == null)
                {
                    this.ApplyDeleteButtons.ApplyEnabled = false;
                    this.ApplyDeleteButtons.RemoveEnabled = false;
                }
                else
                {
                    this.ApplyDeleteButtons.ApplyEnabled = true;
                    this.ApplyDeleteButtons.RemoveEnabled = true;
                }

            }
        }
        public event EventHandler GlobalPresentationChanged;
        public event EventHandler SelectedGlobalPresentationChanged;


        // Buttons to save and cancel changes, for use within a viewer.
        [FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.FxObject, Dock = System.Windows.Forms.DockStyle.Right)]
        public SpvApplyDeleteButtons ApplyDeleteButtons
        {
            get
            {
                return applyDeleteButtons;
            }
            set
            {
                this.applyDeleteButtons = value;
            }
        }

        private void ApplyDeleteButtons_ApplyClicked(object sender, EventArgs e)
        {

            if (this.SelectedGlobalPresentationChanged != null)
            {
                this.SelectedGlobalPresentationChanged.Invoke(this, EventArgs.Empty);
            }

        }

        private void ApplyDeleteButtons_RemoveClicked(object sender, EventArgs e)
        {
            // With no presentation referenced, a click does nothing and raises no event.
            if (this.globalPresentation != null)
            {
                //First, build a list of all of the global presentation structures to be removed.
                System.Collections.ArrayList globalPresentationStructuresToBeRemoved = new System.Collections.ArrayList();

                SpvGlobalPresentation gPres = this.globalPresentation.GetObject() as SpvGlobalPresentation;

                // The lookups through gPres all happen before the presentation is deleted below.
                System.Collections.IList monitors = gPres.GetSelectedMonitors();

                foreach (SpvMonitor monitor in monitors)
                {
                    SpvGlobalPresentationMonitor globalPresentationStructure = gPres.GetPresentationMonitor(monitor);
                    // Monitors that have no presentation structure, or whose structure has no
                    // view, are skipped, so the list can be shorter than the selection.
                    if ((globalPresentationStructure != null) && (globalPresentationStructure.View != null))
                    {
                        globalPresentationStructuresToBeRemoved.Add(globalPresentationStructure.View);
                    }

                }

                //Now, delete the Global Presentation Monitor.
                this.globalPresentation.Delete();
                // Going through the property rather than the field raises
                // GlobalPresentationChanged and disables both buttons.
                this.GlobalPresentation = null;

                //Finally, delete the global presentation structures.
                foreach (FxReference globalPresentationStructure in globalPresentationStructuresToBeRemoved)
                {
                    globalPresentationStructure.Delete();
                }



                // Listeners are told only after the presentation and all gathered views have been
                // deleted.
                if (this.SelectedGlobalPresentationChanged != null)
                {
                    this.SelectedGlobalPresentationChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }


        #region IDisposable implementation

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Removing a newly built delegate works because C# delegate equality compares target and
        /// method. The finalizer passes false, so it neither touches the buttons nor suppresses
        /// finalization.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (applyDeleteButtons != null)
                {
                    applyDeleteButtons.ApplyClicked -= new EventHandler(ApplyDeleteButtons_ApplyClicked);
                    applyDeleteButtons.RemoveClicked -= new EventHandler(ApplyDeleteButtons_RemoveClicked);
                }

                GC.SuppressFinalize(this);
            }
        }

        ~SpvGlobalPresentations()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
