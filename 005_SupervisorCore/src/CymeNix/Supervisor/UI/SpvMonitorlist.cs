/*
 * An editor for building a global presentation from a checked list of monitors. The
 * GlobalPresentation property keeps an edit clone, hooks the check and row-selection events of its
 * Monitors collection, and rebuilds MonitorsSelected from the monitors that the presentation
 * already selects. Checking or unchecking a row adds or removes an entry in MonitorsSelected, and
 * Select All checks every stored monitor. The save command in the nested frame is enabled only
 * while the name is non-empty and at least one monitor is selected. The nested
 * SpvMonitorsManagement dialog edits monitors and a session setting that is written to the
 * database as soon as it changes.
 */
#region Using Directives

using System;
using System.Collections;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.UIRenderer;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Security;

#endregion Using Directives

namespace CymeNix.Supervisor.UI
{
    [FxClass(UIClass = true, CommandDock = System.Windows.Forms.DockStyle.Bottom, RightBorder = 10, LeftBorder = 10, TopBorder = 10, BottomBorder = 10)]
    public class SpvMonitorlist : FxObject, IDisposable
    {
        /// <summary>
        /// Set by the setter to an edit clone, or to a new unnamed instance that the getter creates
        /// on first read.
        /// </summary>
        private SpvGlobalPresentation globalPresentation;
        /// <summary>
        /// Presentation-monitor entries currently checked; its count is one half of the save-button
        /// rule.
        /// </summary>
        private ArrayList monitorsSelected;
        private SpvSelectAllMonitors selectAll;
        private SpvSaveGlobalPresentationFrame saveGlobalPresentationFrame;
        /// <summary>
        /// The row last picked in the Monitors list.
        /// </summary>
        private SpvGlobalPresentationMonitor selectedMonitor;

        public event EventHandler MonitorsChanged;

        public SpvMonitorlist() : base()
        {   // Save button and descriptions

            // The frame must exist before anything calls CheckSaveButtonEnableState, because that
            // method dereferences it without a null check.
            this.SaveGlobalPresentationFrame = new SpvSaveGlobalPresentationFrame();
            this.SaveGlobalPresentationFrame.GlobalPresentationNameChanged += new EventHandler(this.SaveGlobalPresentationFrame_GlobalPresentationNameChanged);

            // Select All Button
            this.SelectAll = new SpvSelectAllMonitors();
            this.SelectAll.SelectAllClicked += new EventHandler(this.SelectAll_SelectAllClicked);
        }


        #region Monitors


        [FxProperty(NoDB = true, NoUI = true)]
        public SpvGlobalPresentation GlobalPresentation
        {
            get
            {
                // The default presentation gets the same collection handlers as one assigned
                // through the setter, so checks made before any assignment are still tracked.
                if (this.globalPresentation == null)
                {
                    this.globalPresentation = new SpvGlobalPresentation();
                    this.globalPresentation.Name = string.Empty;

                    if (this.globalPresentation.Monitors != null)
                    {
                        this.globalPresentation.Monitors.ObjectCheckStateChanged += new FxCollection.FxObjectCheckStateChangedEventHandler(Monitors_ObjectCheckStateChanged);
                        this.globalPresentation.Monitors.SelectedRowsChanged += new EventHandler(Monitors_SelectedRowsChanged);
                    }
                }

                return this.globalPresentation;
            }
            set
            {
                // The handlers are detached from the old collection before the field is replaced,
                // so that collection no longer updates this list.
                if (this.globalPresentation != null)
                {
                    if (this.globalPresentation.Monitors != null)
                    {
                        this.globalPresentation.Monitors.ObjectCheckStateChanged -= new FxCollection.FxObjectCheckStateChangedEventHandler(Monitors_ObjectCheckStateChanged);
                        this.globalPresentation.Monitors.SelectedRowsChanged -= new EventHandler(Monitors_SelectedRowsChanged);
                    }
                }

                if (value != null)
                {
                    // After this, the field holds either the passed clone or the clone returned by
                    // GetEditClone, and later edits go to that object.
                    if (value.IsEditClone == true)
                    {
                        this.globalPresentation = value;
                    }
                    else
                    {
                        this.globalPresentation = (SpvGlobalPresentation)value.GetEditClone();
                    }
                }
                else
                {
                    this.globalPresentation = null;
                }

                if (this.globalPresentation != null)
                {
                    if (this.globalPresentation.Monitors != null)
                    {
                        this.globalPresentation.Monitors.ObjectCheckStateChanged += new FxCollection.FxObjectCheckStateChangedEventHandler(Monitors_ObjectCheckStateChanged);
                        this.globalPresentation.Monitors.SelectedRowsChanged += new EventHandler(Monitors_SelectedRowsChanged);
                    }

                }

                // MonitorsSelected is rebuilt from scratch. For example, if three monitors are
                // selected and one has no presentation structure, the count ends at 2.
                this.MonitorsSelected.Clear();
                if (this.globalPresentation != null)
                {
                    IList monitorList = this.globalPresentation.GetSelectedMonitors();
                    if (monitorList != null)
                    {
                        foreach (SpvMonitor monitor in monitorList)
                        {
                            SpvGlobalPresentationMonitor monitorStructure = this.globalPresentation.GetPresentationMonitor(monitor);
                            if (monitorStructure != null)
                            {
                                this.AddMonitor(monitorStructure);
                            }
                        }
                    }
                }

                // This also runs when the value is null; the selection is then empty, so saving is
                // disabled.
                this.CheckSaveButtonEnableState();
                if (this.MonitorsChanged != null)
                {
                    this.MonitorsChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void AddMonitor(SpvGlobalPresentationMonitor presentationMonitor)
        {
            // Duplicates are rejected using the entry type's equality.
            if (!this.MonitorsSelected.Contains(presentationMonitor))
            {
                this.MonitorsSelected.Add(presentationMonitor);
            }

            // The save state is recomputed even when nothing was added.
            this.CheckSaveButtonEnableState();
        }

        private void RemoveMonitor(SpvGlobalPresentationMonitor presentationMonitor)
        {
            if (this.MonitorsSelected.Contains(presentationMonitor))
            {
                this.MonitorsSelected.Remove(presentationMonitor);
            }

            this.CheckSaveButtonEnableState();
        }

        [FxProperty(NoDB = true, NoUI = true)]
        public ArrayList MonitorsSelected
        {
            get
            {
                if (this.monitorsSelected == null)
                {
                    this.monitorsSelected = new ArrayList();
                }

                return this.monitorsSelected;
            }
        }

        // Collection of monitors.
        [FxProperty(Wrapper = FxPropertyWrapperStyle.FxObject, Height = 340, Width = 200, AutoSelect = false, ShowSelection = true)]
        public FxCollection Monitors
        {
            get
            {
                // Reading goes through the GlobalPresentation getter, so asking for Monitors
                // creates an empty presentation if none exists yet.
                if (this.GlobalPresentation.Monitors == null)
                {
                    return null;
                }
                else
                {
                    return this.GlobalPresentation.Monitors as FxCollection;
                }
            }
            set
            {
                // MonitorsChanged is raised only when a different collection is assigned.
                if (this.GlobalPresentation.Monitors != value)
                {
                    globalPresentation.Monitors = value;
                    if (this.MonitorsChanged != null)
                    {
                        this.MonitorsChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        void Monitors_ObjectCheckStateChanged(object sender, FxCollection.FxObjectCheckStateChangedEventArgs args)
        {
            // A fresh entry is built from the row object and the current presentation's Id each
            // time, so removal relies on MonitorsSelected finding an equal entry.
            SpvGlobalPresentationMonitor presentationMonitor = new SpvGlobalPresentationMonitor();
            presentationMonitor.Monitor = (FxReference)args.Object;
            presentationMonitor.GlobalPresentation = new FxReference(typeof(SpvGlobalPresentation), this.GlobalPresentation.Id);

            // Check states other than Checked and Unchecked fall through and change nothing.
            switch (args.CheckState)
            {
                case CheckState.Checked:
                    this.AddMonitor(presentationMonitor);
                    break;
                case CheckState.Unchecked:
                    this.RemoveMonitor(presentationMonitor);
                    break;
            }
        }

        #endregion Monitors

        // Button to select all of the monitors
        [FxProperty(Wrapper = FxPropertyWrapperStyle.FxObject)]
        public SpvSelectAllMonitors SelectAll
        {
            get
            {
                return this.selectAll;
            }
            set
            {
                this.selectAll = value;
            }
        }

        void SelectAll_SelectAllClicked(object sender, EventArgs e)
        {
            // To select all of the monitors.
            FxCollection monitors = new FxCollection(typeof(SpvMonitor));
            // A separate collection loaded with every SpvMonitor excerpt is used, so all stored
            // monitors are checked, not only those already in this list.
            monitors.GetExcerpts(typeof(SpvMonitor));
            foreach (SpvMonitor monitor in monitors.Objects)
            {
                this.Monitors.SetObjectCheckState((FxObject)monitor, System.Windows.Forms.CheckState.Checked);
            }
        }

        // Save button and name.

        #region Save Buttons

        [FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection)]
        public SpvSaveGlobalPresentationFrame SaveGlobalPresentationFrame
        {
            get
            {
                return saveGlobalPresentationFrame;
            }
            set
            {
                this.saveGlobalPresentationFrame = value;
            }
        }

        private void SaveGlobalPresentationFrame_GlobalPresentationNameChanged(object sender, System.EventArgs e)
        {
            // The name is copied into the presentation first, so the enable check below sees the
            // new name.
            this.GlobalPresentation.Name = this.SaveGlobalPresentationFrame.GlobalPresentationName;
            this.CheckSaveButtonEnableState();
        }


        /// <summary>
        /// Saving is enabled only with a non-null, non-empty name and at least one selected
        /// monitor. For example, a name with 0 monitors leaves it disabled, and checking one
        /// monitor enables it.
        /// </summary>
        private void CheckSaveButtonEnableState()
        {
            if ((this.SaveGlobalPresentationFrame.GlobalPresentationName != null)
                && (this.SaveGlobalPresentationFrame.GlobalPresentationName != System.String.Empty)
                && (this.MonitorsSelected.Count > 0))
            {
                this.SaveGlobalPresentationFrame.SaveGlobalPresentationEnabled = true;
            }
            else
            {
                this.SaveGlobalPresentationFrame.SaveGlobalPresentationEnabled = false;
            }
        }

        #endregion Save Buttons

        #region SelectMonitor

        [FxProperty(NoDB = true, NoUI = true)]
        public SpvGlobalPresentationMonitor SelectedMonitor
        {
            get
            {
                return this.selectedMonitor;
            }
            set
            {
                // The event fires only when a different instance is assigned.
                if (this.selectedMonitor != value)
                {
                    this.selectedMonitor = value;
                    if (this.SelectedMonitorChanged != null)
                    {
                        this.SelectedMonitorChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler SelectedMonitorChanged;

        private void Monitors_SelectedRowsChanged(object sender, EventArgs e)
        {
            // Only the first selected row counts, and only when it is a presentation-monitor
            // entry. Otherwise, including when the selection is cleared, SelectedMonitor keeps its
            // previous value.
            if ((this.Monitors.SelectedRows != null) && (this.Monitors.SelectedRows.Count > 0))
            {
                if (this.Monitors.SelectedRows[0] is SpvGlobalPresentationMonitor)
                {
                    this.SelectedMonitor = (SpvGlobalPresentationMonitor)this.Monitors.SelectedRows[0];
                }
            }
        }

        #endregion SelectMonitor


        #region IDisposable implementation

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This detaches the two handlers that the constructor attached; a newly built
                // delegate matches by target and method.
                if (this.saveGlobalPresentationFrame != null)
                {
                    this.saveGlobalPresentationFrame.GlobalPresentationNameChanged -= new System.EventHandler(this.SaveGlobalPresentationFrame_GlobalPresentationNameChanged);
                }

                if (this.selectAll != null)
                {
                    this.selectAll.SelectAllClicked -= new System.EventHandler(this.SelectAll_SelectAllClicked);
                }

                GC.SuppressFinalize(this);
            }
        }

        ~SpvMonitorlist()
        {
            this.Dispose(false);
        }

        #endregion

        [FxCommand]
        [FxAccessPermissions(FxAccessLevel.Editor, typeof(FxApplicationConfigurationPermission))]
        public void MonitorsManagement()
        {
            try
            {

                FxCollection monitorcoll = new FxCollection(typeof(SpvMonitor));
                monitorcoll.GetObjects();
                // The management dialog is shown modally, and the using block disposes the form
                // once it closes.
                using (IFxForm monitorManagement = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Plain, new object[] { new SpvMonitorsManagement() }, null, false))
                {
                    monitorManagement.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ((SpvClient)FxFramework.Client).ApplicationMessages.ShowMessageBox("!strMessageBoxErrorLoadingMonitorManagement", ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }

        #region Nested Types

        /// <summary>
        /// A dialog model that lists monitors and edits how long the VAV screen stays in the
        /// occupied monitor. It is opened by MonitorsManagement and never saved itself.
        /// </summary>
        [FxClass(UIClass = true, CommandDock = System.Windows.Forms.DockStyle.Bottom, FormWidth = 640, FormHeight = 450, RightBorder = 10, LeftBorder = 10, TopBorder = 10, BottomBorder = 10)]
        internal class SpvMonitorsManagement : FxObject
        {

            private FxCollection monitors;
            public event EventHandler KeepVAVInMonitorChanged;
            private int keepVAVInMonitor;


            public SpvMonitorsManagement() : base()
            {
                this.monitors = new FxCollection(typeof(SpvMonitor));
                SpvSessionCommonData commonAppData = (SpvSessionCommonData)FxFramework.Client.SessionCommonData;
                // The initial value is read from the session's common data and cast to int.
                this.keepVAVInMonitor = (int)commonAppData.KeepVAVInMonitor;
            }

            [FxCommand(LayoutAtEnd = true)]
            public void Close()
            {
                // Setting DialogResult on a form shown with ShowDialog closes it, which ends the
                // dialog opened in MonitorsManagement.
                foreach (System.Windows.Forms.Control window in this.Viewers)
                {
                    window.FindForm().DialogResult = DialogResult.OK;
                }
            }

            [FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection, ReferencedClass = typeof(SpvMonitor), EditInViewers = true)]
            public FxCollection Monitors
            {
                get
                {
                    return this.monitors;
                }
                set
                {
                    this.monitors = value;
                }
            }

            // Amount of time to keep the VAV screen in the ocupied monitor.
            [FxProperty(ComboMustBeSorted = false, EditInViewers = true, NoDB = true)]
            public int KeepVAVInMonitor
            {
                get
                {
                    return this.keepVAVInMonitor;
                }
                set
                {
                    // An actual change raises the event, writes the value back into the session
                    // data, reassigns that data, and persists the database settings at once, so no
                    // separate save is needed.
                    if (this.keepVAVInMonitor != value)
                    {
                        this.keepVAVInMonitor = value;
                        if (this.KeepVAVInMonitorChanged != null)
                        {
                            this.KeepVAVInMonitorChanged.Invoke(this, EventArgs.Empty);
                        }
                        SpvSessionCommonData commonAppData = (SpvSessionCommonData)FxFramework.Client.SessionCommonData;
                        commonAppData.KeepVAVInMonitor = (int)this.keepVAVInMonitor;
                        FxFramework.Client.SessionCommonData = commonAppData;

                        FxFramework.Framework.FrameworkSession.WriteDatabaseSettings();
                    }
                }
            }

            /// <summary>
            /// The options are 0 with the indefinite label, then 10 to 120 in steps of 10; the
            /// bound 120 + 1 keeps 120, giving 13 entries. For example, i = 30 yields value 30 with
            /// the label "30".
            /// </summary>
            public FxPropertyOption[] GetKeepVAVInMonitorOptions()
            {
                ArrayList keepInMonitorTimeOptions = new ArrayList();
                keepInMonitorTimeOptions.Add(new FxPropertyOption((int)0, "!strOptionIndefinite"));
                for (int i = 10; i < (120 + 1); i += 10)
                {
                    keepInMonitorTimeOptions.Add(new FxPropertyOption((int)i, i.ToString()));
                }
                return (FxPropertyOption[])keepInMonitorTimeOptions.ToArray(typeof(FxPropertyOption));
            }

            /// <summary>
            /// Save is left empty because the only setting here is persisted by the
            /// KeepVAVInMonitor setter.
            /// </summary>
            public override void Save(bool checkVersion)
            {
                //do nothing.
            }
        }
        #endregion
    }
}
