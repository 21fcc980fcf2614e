/*
 * Shows, for the unit held in a VSUnitCamerasInfo value, a list with one row per camera and
 * columns for recording state, reference and recorded images with their times, first and last
 * video dates, days with video and hours without recording. Setting Value hooks the value's
 * UnitChanged and GetNowRequested events, and control_UnitChanged moves the record listeners to
 * the current unit and rebuilds the rows through FillList. Get Now subscribes to the framework's
 * request-result event, asks the client for fresh camera data, and on the matching result shows a
 * message and reloads. Print and Export pass the list and a few header lines to FxPrintExportList,
 * and the buttons stay stacked on the right edge, sized to the widest caption.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;
using CymeNix.Supervisor.WinUI;

namespace CymeNix.Supervisor.VS.WinUI
{
    /// <summary>
    /// Content viewer hosting the camera list and three buttons; it keeps listener and
    /// pending-request state so that handlers are attached once and removed on unit change or
    /// disposal.
    /// </summary>
    public class VSUnitCamerasInfoContentViewer : FxContentViewer
    {
        private IContainer components;
        private FxListView cameraList;
        private FxButton btnGetNow;
        private FxButton btnPrint;
        private FxButton btnExport;

        #region Variables

        /// <summary>
        /// Shared with cameraList as its ListViewItemSorter; column clicks change its column and
        /// direction.
        /// </summary>
        private VSStringComparer itemSorter;
        /// <summary>
        /// True while Unit_RecordDeleted and Unit_RecordUpdated are attached to unit, so Dispose
        /// and unit changes know whether they must detach them.
        /// </summary>
        private bool isListening = false;
        /// <summary>
        /// True between a Get Now request and its result; SendRequestResultArrived ignores results
        /// while this is false.
        /// </summary>
        private bool engageEvent = false;
        /// <summary>
        /// Unit whose record events are being listened to, compared with value.Unit to detect a
        /// real unit change.
        /// </summary>
        private FxReference unit;
        /// <summary>
        /// Snapshot of the unit's cameras from the last fill; each row's Tag is its position in
        /// this list.
        /// </summary>
        private ArrayList currentCameras;
        /// <summary>
        /// Set by OnResize so that the next paint or fill re-measures the buttons once instead of
        /// on every resize step.
        /// </summary>
        private bool mustLocateButtons;

        #endregion

        #region Controls constructor

        public VSUnitCamerasInfoContentViewer()
        {
            // The list control is created here, so headers and the sorter can only be attached
            // after this call.
            InitializeComponent();

            AddColumnsHeader();
            itemSorter = new VSStringComparer();
            this.cameraList.ListViewItemSorter = itemSorter;
        }

        #endregion

        #region Disposing

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the unit and from any pending request so neither the unit nor the
                // framework keeps calling into a disposed control.
                if (isListening)
                    RemoveListeners();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            this.cameraList = new FxListView();
            this.btnGetNow = new FxButton();
            this.btnPrint = new FxButton();
            this.btnExport = new FxButton();
            // 
            // cameraList
            // 
            this.cameraList.AllowColumnReorder = true;
            this.cameraList.FullRowSelect = true;
            this.cameraList.HideSelection = true;
            this.cameraList.Location = new System.Drawing.Point(0, 0);
            this.cameraList.ImageSize = new System.Drawing.Size(80, 60);
            this.cameraList.MultiSelect = false;
            this.cameraList.Name = "cameraList";
            this.cameraList.Size = new System.Drawing.Size(160, 150);
            this.cameraList.TabIndex = 2;
            this.cameraList.View = View.Details;
            this.cameraList.SmallImageList = ((FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
            this.cameraList.LargeImageList = ((FxClientReflector)FxFramework.Client.Reflector).LargeIcons;
            this.cameraList.ColumnClick += new ColumnClickEventHandler(cameraList_ColumnClick);
            // 
            // btnGetNow
            // 
            this.btnGetNow.Location = new System.Drawing.Point(0, 0);
            this.btnGetNow.Name = "btnGetNow";
            this.btnGetNow.TabIndex = 10;
            this.btnGetNow.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvLogTraceSectionGetNowCaption");
            this.btnGetNow.Size = new System.Drawing.Size(100, 24);
            this.btnGetNow.Click += new EventHandler(btnGetNow_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.Location = new System.Drawing.Point(0, 0);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.TabIndex = 10;
            this.btnPrint.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxImageEditorToolbarSavePrintPrintCaption");
            this.btnPrint.Size = new System.Drawing.Size(100, 24);
            this.btnPrint.Click += new EventHandler(btnPrint_Click);
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(0, 0);
            this.btnExport.Name = "btnExport";
            this.btnExport.TabIndex = 10;
            this.btnExport.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxCollectionExportCaption");
            this.btnExport.Size = new System.Drawing.Size(100, 24);
            this.btnExport.Click += new EventHandler(btnExport_Click);
            // 
            // VSUnitCamerasInfoContentViewer
            // 
            this.Controls.Add(this.cameraList);
            this.Controls.Add(this.btnGetNow);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.btnExport);
            this.Name = "SpvUnitCamerasInfoContentViewer";
            this.Size = new System.Drawing.Size(176, 56);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Starts a camera-info upload for the current unit; also reached through
        /// control_GetNowRequested when the value itself asks for it.
        /// </summary>
        void btnGetNow_Click(object sender, EventArgs e)
        {
            VSUnitCamerasInfo value = this.Value as VSUnitCamerasInfo;

            if (value != null && value.Unit != null)
            {
                try
                {
                    // The flag and the subscription are set before the request is sent, so a
                    // result that arrives quickly is not missed.
                    engageEvent = true;
                    FxFramework.Framework.SendRequestResultArrived += new FxFramework.FxRequestResultEventHandler(SendRequestResultArrived);

                    // All three buttons stay disabled until UnEngageEvent runs, either on the
                    // matching result or on a failure below.
                    btnGetNow.Enabled = btnPrint.Enabled = btnExport.Enabled = false;
                    ((SpvClient)(object)FxFramework.Framework).GetCamerasInfo(value.Unit, DateTime.Now, DateTime.Now.AddHours(-12));
                }
                catch (Exception ex)
                {
                    // A failed send leaves no request pending, so the subscription is dropped and
                    // the buttons enabled again before the error is shown.
                    UnEngageEvent();
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strErrorGettingCamerasInfo", ex, "!strMessageBoxTitleError",
                        MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
                }
            }
        }

        /// <summary>
        /// Ends a pending request: clears the flag, unsubscribes and re-enables the buttons; any
        /// exception is swallowed so it can be called from cleanup paths.
        /// </summary>
        private void UnEngageEvent()
        {
            try
            {
                engageEvent = false;
                // Removing a newly built delegate works because delegates compare equal on target
                // and method, matching the one added in btnGetNow_Click.
                FxFramework.Framework.SendRequestResultArrived -= new FxFramework.FxRequestResultEventHandler(SendRequestResultArrived);

                btnGetNow.Enabled = btnPrint.Enabled = btnExport.Enabled = true;
            }
            catch { }
        }

        /// <summary>
        /// The framework event reports results of every request, so only a GetCamerasInfo result
        /// for the same unit while a request is pending is handled.
        /// </summary>
        private void SendRequestResultArrived(object sender, FxFramework.FxRequestResultEventArgs e)
        {
            VSUnitCamerasInfo value = this.Value as VSUnitCamerasInfo;

            if (value != null && e.TaskType == (int)SpvTaskType.GetCamerasInfo
                && Object.Equals(value.Unit, e.Unit) && engageEvent)
            {
                // Unsubscribes first so that a second result for the same request cannot show the
                // message twice.
                UnEngageEvent();

                if (e.Exception == null)
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageUploadCamerasInfoOK", "",
                        MessageBoxIcon.Information, MessageBoxButtons.OK, 0);
                else
                    FxFramework.Client.ApplicationMessages.ShowMessageBox(e.Exception.Message, e.Exception.InnerException, "!strErrorGettingCamerasInfo",
                        MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
                // The unit is unchanged here, so control_UnitChanged keeps the listeners and only
                // clears and refills the rows with the uploaded data.
                control_UnitChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each click flips the direction relative to the list's current Sorting, whichever column
        /// was clicked; the first click, with Sorting still None, gives ascending.
        /// </summary>
        private void cameraList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Sort order
            bool asc = (this.cameraList.Sorting == SortOrder.Ascending ? false : true);

            // Toggle the order
            this.itemSorter.Ascending = asc;
            // The sorter is updated before Sorting is assigned, so the sort that follows already
            // uses the new column and direction.
            this.itemSorter.ColumnIndex = e.Column;

            if (asc)
                this.cameraList.Sorting = SortOrder.Ascending;
            else
                this.cameraList.Sorting = SortOrder.Descending;
        }

        /// <summary>
        /// Builds the eleven columns in the order FillList adds cells: name, recording state,
        /// reference image, image 1, image 1 time, image 2, image 2 time, first video, last video,
        /// days with video, hours without recording.
        /// </summary>
        private void AddColumnsHeader()
        {
            FxColumnHeader header = new FxColumnHeader();

            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvCameraObjectName");
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strLabelCameraIsRecording");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strLabelReferenceImage");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strLabelRecordImage1");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            // This second header with the image 1 label is the column that holds image 1's date
            // and time; the same pairing follows for image 2.
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strLabelRecordImage1");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strLabelRecordImage2");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strLabelRecordImage2");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strFirstRecVideo");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strLastRecVideo");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strLabelDaysWithVideo");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            header = new FxColumnHeader();
            header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strLabelHoursWithoutRecording");
            header.TextAlign = HorizontalAlignment.Center;
            this.cameraList.Columns.Add(header);

            foreach (FxColumnHeader header2 in this.cameraList.Columns)
            {
                // A width of -2 sizes each column to its header text until FillList resizes them
                // to content.
                header2.Width = -2;
            }
        }

        #endregion

        #region FxContentViewer

        /// <summary>
        /// A property attribute width of -1 means none was given, so the default text width is
        /// used; any other value becomes the minimum.
        /// </summary>
        public override int MinWidth
        {
            get {
                int min = FxViewer.TextSize.Width;
                if (this.PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                    min = this.PropertyViewer.Property.FxPropertyAttribute.Width;

                return min;
            }
        }

        public override CymeNix.Framework.UI.FxHeightStyle HeightStyle
        {
            get
            {
                FxHeightStyle heigthStyle = base.HeightStyle;
                // A height given on the property attribute pins the viewer to that height instead
                // of the base style.
                if(this.PropertyViewer.Property.FxPropertyAttribute.Height !=-1)
                    heigthStyle= FxHeightStyle.Fixed;
                return heigthStyle;
            }
        }

        public override CymeNix.Framework.UI.FxWidthStyle WidthStyle
        {
            get
            {
                FxWidthStyle widthStyle = base.WidthStyle;
                // A width given on the property attribute pins the viewer to that width, in step
                // with MinWidth.
                if (this.PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                   widthStyle= FxWidthStyle.Fixed;

                return widthStyle;
            }
        }

        public override int MinHeight
        {
            get {
                // Uses the same -1 convention as MinWidth, falling back to the default text
                // height.
                int min = FxViewer.TextSize.Height;
                if (this.PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                    min = this.PropertyViewer.Property.FxPropertyAttribute.Height;

                return min;
            }
        }

        public override object Value
        {
            get
            {
                return base.Value;
            }
            // Handlers are moved from the old value to the new one so that only the displayed
            // value can trigger reloads or Get Now.
            set
            {
                if (base.Value != null)
                {
                    VSUnitCamerasInfo oldValue = base.Value as VSUnitCamerasInfo;

                    if (oldValue != null)
                    {
                        oldValue.UnitChanged -= new EventHandler(control_UnitChanged);
                        oldValue.GetNowRequested -= new EventHandler(control_GetNowRequested);
                    }
                }

                base.Value = value;

                VSUnitCamerasInfo newValue = value as VSUnitCamerasInfo;

                if (newValue != null)
                {
                    newValue.UnitChanged += new EventHandler(control_UnitChanged);
                    newValue.GetNowRequested += new EventHandler(control_GetNowRequested);
                }

                // Always reloads, even for a null value, so the list is cleared when nothing is
                // shown.
                control_UnitChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Events

        private void control_BeforeUnitChanged(object sender, EventArgs e)
        {
            VSUnitCamerasInfo value = this.Value as VSUnitCamerasInfo;
            if (value != null && !Object.Equals(value.Unit, this.unit))
                RemoveListeners();
        }

        /// <summary>
        /// Lets the value start an upload exactly as if the Get Now button had been clicked.
        /// </summary>
        private void control_GetNowRequested(object sender, EventArgs e)
        {
            btnGetNow_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Appends one row per camera of the current unit; callers clear the items first, since
        /// this method only adds rows.
        /// </summary>
        private void FillList()
        {
            VSUnitCamerasInfo value = this.Value as VSUnitCamerasInfo;

            if (value != null && value.Unit != null)
            {
                // Buttons are re-measured here as well as in OnPaint, so the first fill after a
                // resize already lays them out.
                if (mustLocateButtons)
                {
                    RecalculateButtonsSize();
                    mustLocateButtons = false;
                }

                VSUnit unit = value.Unit.GetFullObject() as VSUnit;
                bool error = false;

                try
                {
                    // A missing application data folder, or a failure while checking it, switches
                    // every row to the dash-only path below, with one message shown for the whole
                    // fill.
                    error = !System.IO.Directory.Exists(FxFramework.Framework.ApplicationDataPath);
                }
                catch
                {
                    error = true;
                }

                if (error)
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorLoadingFileFromClient", null, "!strMessageBoxTitleError",
                        MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
                }

                // Add Cameras Info
                if (unit != null)
                {
                    currentCameras = new ArrayList(unit.GetCameras().Objects);

                    // Print and Export are turned off for a unit with no cameras, since there is
                    // nothing to output.
                    if (currentCameras == null || currentCameras.Count == 0)
                    {
                        btnPrint.Enabled = btnExport.Enabled = false;
                    }

                    int i = 0;
                    foreach (VSCamera camera in currentCameras)
                    {
                        FxListViewItem item = new FxListViewItem();

                        item.Multiline = true;
                        item.Text = camera.Name;
                        item.ImageIndex = camera.GetIconIndex();

                        // Deleted cameras and the error case get ten placeholder cells, one for
                        // each column after the name, keeping the column count of every row equal.
                        if (error || camera.State == FxObjectState.Deleted)
                        {
                            for (int x = 0; x < this.cameraList.Columns.Count - 1; x++)
                            {
                                // The counter x starts at the recording-state column, so x == 1 is
                                // the reference-image column, the only picture still shown on this
                                // path.
                                if (x == 1 && camera.RefImageFile != null && System.IO.File.Exists(camera.RefImageFile.FileName))
                                    item.SubItems.Add("", camera.RefImageFile.LoadImage());
                                else
                                    item.SubItems.Add("-");
                            }
                        }
                        else
                        {
                            try
                            {
                                SpvRecCameraImage recImage = null;
                                if (camera.RecCameraImage != null)
                                    recImage = camera.RecCameraImage.GetObject() as SpvRecCameraImage;

                                // NoRec shows "-", Rec shows "REC", and any other recording state
                                // shows "UNKNOWN".
                                item.SubItems.Add(
                                    camera.RecordingState == VSRecordingState.NoRec ? "-"
                                        : (camera.RecordingState == VSRecordingState.Rec ? "REC" : "UNKNOWN"));

                                // Reference image
                                if (camera.RefImageFile != null && System.IO.File.Exists(camera.RefImageFile.FileName))
                                    item.SubItems.Add("", camera.RefImageFile.LoadImage());
                                else
                                    item.SubItems.Add("-");

                                // Each recorded image takes two cells, the picture and its date
                                // and time; without the rec-image object all four are dashes.
                                if (recImage != null)
                                {
                                    // Image 1
                                    if (recImage.RecordedImage1 != null && System.IO.File.Exists(recImage.RecordedImage1.FileName))
                                    {
                                        item.SubItems.Add("", recImage.RecordedImage1.LoadImage());
                                        item.SubItems.Add(recImage.RecImage1Time.ToShortDateString() + Environment.NewLine + recImage.RecImage1Time.ToShortTimeString());
                                    }
                                    else
                                    {
                                        item.SubItems.Add("-");
                                        item.SubItems.Add("-");
                                    }

                                    // Image 2
                                    if (recImage.RecordedImage2 != null && System.IO.File.Exists(recImage.RecordedImage2.FileName))
                                    {
                                        item.SubItems.Add("", recImage.RecordedImage2.LoadImage());
                                        item.SubItems.Add(recImage.RecImage2Time.ToShortDateString() + Environment.NewLine + recImage.RecImage2Time.ToShortTimeString());
                                    }
                                    else
                                    {
                                        item.SubItems.Add("-");
                                        item.SubItems.Add("-");
                                    }
                                }
                                else
                                {
                                    item.SubItems.Add("-");
                                    item.SubItems.Add("-");
                                    item.SubItems.Add("-");
                                    item.SubItems.Add("-");
                                }

                                // First date with video
                                if (camera.LastRecImage.Year > 2000)
                                    item.SubItems.Add(camera.LastRecImage.ToShortDateString() + Environment.NewLine + camera.LastRecImage.ToShortTimeString());
                                else
                                    item.SubItems.Add("-");

                                // Last date with video
                                if (camera.RecentRecImage.Year > 2000)
                                    item.SubItems.Add(camera.RecentRecImage.ToShortDateString() + Environment.NewLine + camera.RecentRecImage.ToShortTimeString());
                                else
                                    item.SubItems.Add("-");

                                // Years of 2000 or earlier are treated as unset dates and shown as
                                // "-"; for example LastRecImage three and a half days ago gives
                                // 3.5 days, formatted as "03.50".
                                TimeSpan days = DateTime.Now - camera.LastRecImage;

                                // Days with video
                                if (camera.LastRecImage.Year > 2000)
                                    item.SubItems.Add(days.TotalDays.ToString("00.00"));
                                else
                                    item.SubItems.Add("-");

                                // Hours without video
                                if (camera.RecentRecImage.Year > 2000)
                                {
                                    // Measured from the unit's last camera-info upload, not from
                                    // now; for example an upload 14 hours 30 minutes after the
                                    // most recent video gives "14.50".
                                    days = unit.LastCamerasInfoUpload - camera.RecentRecImage;

                                    item.SubItems.Add(days.TotalHours.ToString("00.00"));
                                }
                                else
                                    item.SubItems.Add("-");
                            }
                            catch (Exception ex)
                            {
                                // Only the first failure in a fill shows a message; after this
                                // every later camera goes through the dash-only path.
                                if (!error)
                                {
                                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorLoadingFileFromClient", ex, "!strMessageBoxTitleError",
                                        MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
                                }

                                error = true;
                                // Adds ten dashes to a row that may already hold some cells from
                                // before the failure.
                                for (int x = 0; x < this.cameraList.Columns.Count - 1; x++)
                                {
                                    item.SubItems.Add("-");
                                }
                            }
                        }

                        // The Tag holds the load order, which VSStringComparer uses to sort the
                        // name column back into that order.
                        item.Tag = i;
                        i++;

                        // Add the item
                        this.cameraList.Items.Add(item);
                    }

                    foreach (FxColumnHeader header in this.cameraList.Columns)
                    {
                        // After filling, -1 sizes each column to its widest cell text.
                        header.Width = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Central reload: clears rows, moves the record listeners when the value points at a
        /// different unit, then refills and re-enables the buttons.
        /// </summary>
        private void control_UnitChanged(object sender, EventArgs e)
        {
            this.cameraList.Items.Clear();
            VSUnitCamerasInfo value = this.Value as VSUnitCamerasInfo;

            // Listeners are only moved when the unit really changed, so reloading for the same
            // unit does not detach and reattach them.
            if (value != null && value.Unit != null && !Object.Equals(value.Unit, this.unit))
            {
                if (isListening)
                    RemoveListeners();

                this.unit = value.Unit;

                if (!isListening)
                {
                    isListening = true;
                    AddListeners();
                }
            }


            // FillList runs even if the unit is unchanged or null; with no unit it adds nothing
            // and the list stays empty.
            FillList();
            this.btnGetNow.Enabled = this.btnPrint.Enabled = this.btnExport.Enabled = true;
        }

        /// <summary>
        /// Detaches from the current unit and also cancels any pending Get Now request, whose
        /// result would belong to that unit.
        /// </summary>
        private void RemoveListeners()
        {
            if (this.unit != null)
            {
                this.unit.RecordDeleted -= new FxRecordUpdatedEventHandler(Unit_RecordDeleted);
                this.unit.RecordUpdated -= new FxRecordUpdatedEventHandler(Unit_RecordUpdated);
            }

            if (this.engageEvent)
                UnEngageEvent();

            isListening = false;
        }

        /// <summary>
        /// Callers must set unit first; control_UnitChanged does so and keeps it non-null here.
        /// </summary>
        private void AddListeners()
        {
            this.unit.RecordDeleted += new FxRecordUpdatedEventHandler(Unit_RecordDeleted);
            this.unit.RecordUpdated += new FxRecordUpdatedEventHandler(Unit_RecordUpdated);
        }

        private void Unit_RecordUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            // Record events can come from another thread, so the handler re-posts itself through
            // the framework and does the clear and refill on the framework thread.
            if (!FxFramework.Framework.IsFxThread)
                FxFramework.Framework.BeginInvoke(new FxRecordUpdatedEventHandler(Unit_RecordUpdated), new object[] { sender, e });
            else
            {
                this.cameraList.Items.Clear();
                FillList();
            }
        }

        /// <summary>
        /// A deleted unit leaves nothing to show, so the rows are only cleared.
        /// </summary>
        private void Unit_RecordDeleted(object sender, FxRecordUpdatedEventArgs e)
        {
            this.cameraList.Items.Clear();
        }

        #endregion

        #region Resize and Paint

        protected override void OnPaint(PaintEventArgs e)
        {
            if (mustLocateButtons)
            {
                RecalculateButtonsSize();
                mustLocateButtons = false;
            }

            base.OnPaint(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // The list fills the width left of the buttons with a 20-pixel gap; Export sits at the
            // top, Print 26 pixels down (24 height plus 2), Get Now at the bottom above the
            // separation.
            this.cameraList.Bounds = new Rectangle(0, 0, Width - (btnGetNow.Width + 20), Height);
            this.btnExport.Location = new Point(Width - btnGetNow.Width, 0);
            this.btnPrint.Location = new Point(Width - btnGetNow.Width, 26);
            this.btnGetNow.Location = new Point(Width - btnGetNow.Width, Height - FxViewer.Separation.Height - this.btnGetNow.Height);
            
            // Button widths are recalculated later, since captions are measured with AutoSize
            // rather than during the resize itself.
            mustLocateButtons = true;

            base.OnResize(e);
        }

        /// <summary>
        /// Turns AutoSize on to let each button fit its caption, keeps the widest width, then fixes
        /// all three to that width and 24 pixels high; for example 90, 110 and 100 become 110 each,
        /// placed at x = Width - 110.
        /// </summary>
        private void RecalculateButtonsSize()
        {
            btnGetNow.AutoSize = true;
            btnPrint.AutoSize = true;
            btnExport.AutoSize = true;

            int max = Math.Max(btnGetNow.Width, btnPrint.Width);
            max = Math.Max(max, btnExport.Width);

            btnGetNow.AutoSize = false;
            btnPrint.AutoSize = false;
            btnExport.AutoSize = false;

            btnGetNow.Width = max;
            btnPrint.Width = max;
            btnExport.Width = max;
            btnGetNow.Height = 24;
            btnPrint.Height = 24;
            btnExport.Height = 24;

            this.btnExport.Location = new Point(Width - max, 0);
            this.btnPrint.Location = new Point(Width - max, 26);
            this.btnGetNow.Location = new Point(Width - max, Height - FxViewer.Separation.Height - this.btnGetNow.Height);
        }

        /// <summary>
        /// Header lines for print and export: the current date and time, the unit name and its last
        /// camera-info upload; empty when no unit is shown.
        /// </summary>
        private List<string> FirstLines()
        {
            List<string> lines = new List<string>();
            VSUnitCamerasInfo value = Value as VSUnitCamerasInfo;

            if (value != null && value.Unit != null)
            {
                VSUnit unit = value.Unit.GetFullObject() as VSUnit;
                lines.Add(FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxEventDateLabel") + ": " + DateTime.Now);
                lines.Add(FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvWaterMarkingDialogUnitNameLabel") + ": " + unit.Name);
                lines.Add(FxFramework.Framework.Translator.GetLocalizedString("!strPropertyVSUnitLastCamerasInfoUploadUILabel") + ": " + unit.LastCamerasInfoUploadUI);
            }
            return lines;
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // The list is passed as it is shown, so the printed output follows the current sort
            // order and column widths.
            FxPrintExportList pl = new FxPrintExportList(cameraList, this.TopLevelControl, FirstLines());

            pl.Print();
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                FxPrintExportList pl = new FxPrintExportList(cameraList, this.TopLevelControl, FirstLines());

                pl.Export();
            }
            catch (Exception ex)
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strFailExportMessage", ex, "!strFailExportTitle",
                            MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
            }

        }

        #endregion
    }

    /// <summary>
    /// Compares list rows for sorting: column 0 by the load-order Tag, any other column by the text
    /// of that column's cell.
    /// </summary>
    internal class VSStringComparer : IComparer
    {
        int columnIndex;

        public int ColumnIndex
        {
            get { return columnIndex; }
            set { columnIndex = value; }
        }

        /// <summary>
        /// Starts true, but cameraList_ColumnClick sets it on every click before any sort uses it.
        /// </summary>
        bool ascending = true;

        public bool Ascending
        {
            get { return ascending; }
            set { ascending = value; }
        }

        #region IComparer Members

        public int Compare(object x, object y)
        {
            int ret;

            // Column 0 sorts by Tag rather than by name, which restores the order in which
            // FillList added the cameras.
            if (columnIndex == 0)
            {
                // Id Item
                int idx1 = (int)((FxListViewItem)x).Tag;
                int idx2 = (int)((FxListViewItem)y).Tag;

                // For example Tags 3 and 5 give -1 and equal Tags give 0, before any reversal
                // below.
                ret = idx1 > idx2 ? 1 : (idx1 == idx2 ? 0 : -1);
            }
            else
            {
                FxListViewItem item1 = (FxListViewItem)x;
                FxListViewItem item2 = (FxListViewItem)y;

                // Image cells have empty text, so rows compare equal on the picture columns;
                // number cells are compared as strings.
                ret = String.Compare(item1.SubItems[columnIndex].Text, item2.SubItems[columnIndex].Text);
            }

            // Descending order is obtained by negating the ascending result.
            if (!ascending)
                ret = -ret;

            return ret;
        }

        #endregion

    }}
