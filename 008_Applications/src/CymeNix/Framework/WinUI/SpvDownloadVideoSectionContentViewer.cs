/*
 * Edits the video-download settings of the unit that belongs to an SpvDownloadVideoSection. It
 * shows the unit's cameras as a checkable list, a start date with start and end times (a pop-up
 * calendar picks the date), and buttons to add the download to patrol, download now, or cancel a
 * running download. Assigning Value subscribes to the section's unit events. Each unit change
 * rebuilds the live collections of cameras and download-camera records, and the handlers on those
 * collections keep the list and its checks in step. Saving turns the checked items into
 * SpvDownloadCamera records and hands a start/end range to FxFramework.Client.DownloadVideo.
 * Progress from the client's DownloadVideoInfo is shown as a percentage in a text strip painted
 * along the bottom edge.
 */
namespace CymeNix.Framework.WinUI
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using CymeNix.Framework;
    using CymeNix.Framework.Objects;
    using CymeNix.Framework.Reflection;
    using CymeNix.Framework.UI;
    using CymeNix.Supervisor;
    using CymeNix.Supervisor.Objects;
    using CymeNix.Supervisor.Patrol;
    using CymeNix.Supervisor.UI;
using System.Collections.Generic;

    /// <summary>
    /// Lays out its children by hand in OnResize and RecalculateButtonsSize, and paints its own
    /// status text. Subscriptions to the unit, the collections and the client are tracked by
    /// isListening and must be removed before the control goes away.
    /// </summary>
    internal class SpvDownloadVideoSectionContentViewer : FxContentViewer
    {
        /// <summary>
        /// Status text drawn in the bottom 20-pixel strip. Writing it directly stores
        /// already-localized text. Writing through CommentStr treats the value as a translation
        /// key.
        /// </summary>
        private string commentStr = "";
        private FxListView camerasList;
        /// <summary>
        /// True between AddListeners and RemoveListeners. RemoveListeners dereferences
        /// downloadedCameras and unit without checking for null, so callers only invoke it while
        /// this flag is set.
        /// </summary>
        private bool isListening;
        /// <summary>
        /// Holds the short date with the culture's date separator replaced by "-". Every reader
        /// turns "-" back into that separator before parsing.
        /// </summary>
        private FxTextBox initDate;
        private FxTextBox initHour;
        private FxTextBox endHour;
        private FxGroupBox camerasPanel;
        private FxGroupBox timeTablePanel;
        /// <summary>
        /// Localized caption with ": " appended. Drawn beside its text box by timeTablePanel_Paint
        /// and measured in InitializeStrings.
        /// </summary>
        private string initDateTitle = "";
        private string initHourTitle = "";
        private string endHourTitle = "";
        private FxButton btnCancel;
        private FxButton btnAddToPatrol;
        private FxButton btnGetNow;
        /// <summary>
        /// Covers the three time-table text boxes while visible. It is shown by clicking initDate
        /// and hidden again when a day is clicked.
        /// </summary>
        private FxCalendarContentViewer calendar;
        /// <summary>
        /// Unit whose collections and record events are currently subscribed. It is also the key
        /// looked up in the client's DownloadVideoInfo dictionary.
        /// </summary>
        private FxReference unit;
        /// <summary>
        /// The setter translates its value as a key and repaints only the bottom strip (Height -
        /// 20, 20 pixels high), where OnPaint draws the text.
        /// </summary>
        private string CommentStr
        {
            get
            {
                return commentStr;
            }
            set
            {
                commentStr = FxFramework.Framework.Translator.GetLocalizedString(value);
                this.Invalidate(new Rectangle(0, this.Height - 20, this.Width, 20));
            }
        }

        /// <summary>
        /// InitializeStrings must run after InitializeComponent, because it sets captions on the
        /// group boxes created there. The user-paint styles let OnPaint draw the status line and
        /// place the buttons.
        /// </summary>
        public SpvDownloadVideoSectionContentViewer()
        {
            this.InitializeComponent();
            base.SetStyle(ControlStyles.UserPaint, true);
            base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.InitializeStrings();
        }

        /// <summary>
        /// Unsubscribes only while listening. Otherwise the unit, the collections and the client
        /// event would keep handlers pointing at this disposed control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.isListening)
                {
                    this.RemoveListeners();
                }
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls and wires their events. Sizes and positions set here are
        /// provisional: OnResize and RecalculateButtonsSize replace them. All three time boxes
        /// start at the current date and time.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.SuspendLayout();
            this.camerasList = new FxListView();
            this.initDate = new FxTextBox();
            this.initHour = new FxTextBox();
            this.endHour = new FxTextBox();
            this.camerasPanel = new FxGroupBox();
            this.timeTablePanel = new FxGroupBox();
            this.btnCancel = new FxButton();
            this.btnAddToPatrol = new FxButton();
            this.btnGetNow = new FxButton();
            this.calendar = new FxCalendarContentViewer();
            this.calendar.Name = "calendar";
            this.calendar.Size = new Size(0x87, 200);
            this.calendar.Visible = false;
            this.calendar.SelectedDate = DateTime.Now;
            this.calendar.Location = new System.Drawing.Point(0, 0);
            this.calendar.ClickOnDay += new EventHandler(this.calendar_SelectedDateChanged);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxLoginFormCancelCaption");
            this.btnCancel.Size = new Size(100, 30);
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.btnAddToPatrol.Name = "btnAddToPatrol";
            this.btnAddToPatrol.TabIndex = 7;
            this.btnAddToPatrol.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvDownloadVideoSectionAddToPatrol");
            this.btnAddToPatrol.Size = new Size(100, 30);
            this.btnAddToPatrol.Click += new EventHandler(this.btnAddToPatrol_Click);
            this.btnGetNow.Name = "btnGetNow";
            this.btnGetNow.TabIndex = 8;
            this.btnGetNow.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvLogTraceSectionGetNowCaption");
            this.btnGetNow.Size = new Size(100, 30);
            this.btnGetNow.Click += new EventHandler(this.btnGetNow_Click);
            this.camerasPanel.Name = "camerasPanel";
            this.timeTablePanel.Name = "timeTablePanel";
            this.timeTablePanel.CustomPaint += new PaintEventHandler(this.timeTablePanel_Paint);
            this.camerasList.FullRowSelect = true;
            this.camerasList.HideSelection = true;
            this.camerasList.MultiSelect = false;
            this.camerasList.CheckBoxes = true;
            this.camerasList.Dock = DockStyle.None;
            this.camerasList.Name = "camerasList";
            this.camerasList.Size = new Size(160, 150);
            this.camerasList.TabIndex = 2;
            this.camerasList.View = View.List;
            this.camerasList.SmallImageList = ((FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
            this.camerasList.LargeImageList = ((FxClientReflector)FxFramework.Client.Reflector).LargeIcons;
            this.camerasList.CancelItemCheck += new CancelEventHandler(this.camerasList_CancelItemCheck);
            this.initDate.Name = "initDate";
            this.initDate.Size = new Size(0x78, 0x17);
            this.initDate.TabIndex = 3;
            this.initDate.Text = DateTime.Now.ToShortDateString().Replace(CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator, "-");
            this.initDate.ReadOnly = true;
            this.initDate.Click += new EventHandler(this.initDate_Click);
            this.initHour.Name = "initHour";
            this.initHour.Size = new Size(0x78, 0x17);
            this.initHour.TabIndex = 4;
            this.initHour.Text = DateTime.Now.ToShortTimeString();
            this.endHour.Name = "endHour";
            this.endHour.Size = new Size(0x78, 0x17);
            this.endHour.TabIndex = 5;
            this.endHour.Text = DateTime.Now.ToShortTimeString();
            FxColumnHeader value = new FxColumnHeader();
            value.Text = "Cameras";
            this.camerasList.Columns.Add(value);
            this.camerasPanel.Controls.Add(this.camerasList);
            this.timeTablePanel.Controls.Add(this.initDate);
            this.timeTablePanel.Controls.Add(this.initHour);
            this.timeTablePanel.Controls.Add(this.endHour);
            this.timeTablePanel.Controls.Add(this.calendar);
            this.Controls.Add(this.camerasPanel);
            this.Controls.Add(this.timeTablePanel);
            this.Controls.Add(this.btnGetNow);
            this.Controls.Add(this.btnAddToPatrol);
            this.Controls.Add(this.btnCancel);
            this.Name = "SpvDownloadVideoSectionContentViewer";
            this.Size = new Size(0xb0, 0x38);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Blocks check-box changes while initDate is disabled. UpdateUnitInfo and btnGetNow_Click
        /// disable it during a download, so the camera selection cannot change while one is
        /// pending.
        /// </summary>
        private void camerasList_CancelItemCheck(object sender, CancelEventArgs e)
        {
            if (!this.initDate.Enabled)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Moves the three event subscriptions from the previous section to the new one. A value
        /// that is not a section disables all three buttons. Either way, control_UnitChanged then
        /// runs to rebuild the view.
        /// </summary>
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Reference comparison on object, so assigning the same instance again does
                // nothing.
                if (base.Value != value)
                {
                    if (base.Value != null)
                    {
                        SpvDownloadVideoSection value_cast = base.Value as SpvDownloadVideoSection;
                        if (value_cast != null)
                        {
                            value_cast.UnitChanged -= new EventHandler(this.control_UnitChanged);
                            value_cast.BeforeUnitChanged -= new EventHandler(this.control_BeforeUnitChanged);
                            value_cast.ChangeSelectedDataFired -= new SpvChangeDownloadDataEventHandler(this.control_ChangeSelectedDataFired);
                        }
                    }
                    base.Value = value;
                    SpvDownloadVideoSection value_cast_2 = value as SpvDownloadVideoSection;
                    if (value_cast_2 != null)
                    {
                        value_cast_2.UnitChanged += new EventHandler(this.control_UnitChanged);
                        value_cast_2.BeforeUnitChanged += new EventHandler(this.control_BeforeUnitChanged);
                        value_cast_2.ChangeSelectedDataFired += new SpvChangeDownloadDataEventHandler(this.control_ChangeSelectedDataFired);
                    }
                    else
                    {
                        this.btnAddToPatrol.Enabled = false;
                        this.btnGetNow.Enabled = false;
                        this.btnCancel.Enabled = false;
                    }
                    // Called directly so the list and button states reflect the new section's unit
                    // at once, without waiting for a UnitChanged event.
                    this.control_UnitChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A Height of -1 on the property attribute means no fixed height, so sizing is left to the
        /// base class. A fixed height reports Default.
        /// </summary>
        public override FxHeightStyle HeightStyle
        {
            get
            {
                if (PropertyViewer.Property.FxPropertyAttribute.Height == -1)
                {
                    return base.HeightStyle;
                }
                return FxHeightStyle.Default;
            }
        }

        /// <summary>
        /// Same rule as HeightStyle, applied to the attribute's Width.
        /// </summary>
        public override FxWidthStyle WidthStyle
        {
            get
            {
                if (PropertyViewer.Property.FxPropertyAttribute.Width == -1)
                {
                    return base.WidthStyle;
                }
                return FxWidthStyle.Default;
            }
        }

        /// <summary>
        /// Starts from the tree width when the attribute width is -1, otherwise from the attribute
        /// width. It then adds the border, i.e. Width minus client width. Example: attribute width
        /// 500, Width 510, ClientSize.Width 506 gives 504.
        /// </summary>
        public override int MinWidth
        {
            get
            {
                int minWidth;
                if (PropertyViewer.Property.FxPropertyAttribute.Width == -1)
                {
                    minWidth = FxViewer.TreeSize.Width;
                }
                else
                {
                    minWidth = PropertyViewer.Property.FxPropertyAttribute.Width;
                }
                minWidth += this.Width - base.ClientSize.Width;
                return minWidth;
            }
        }

        /// <summary>
        /// Height counterpart of MinWidth: tree height or attribute height, plus the vertical
        /// border (Height minus client height).
        /// </summary>
        public override int MinHeight
        {
            get
            {
                int minHeight;
                if (PropertyViewer.Property.FxPropertyAttribute.Height == -1)
                {
                    minHeight = FxViewer.TreeSize.Height;
                }
                else
                {
                    minHeight = PropertyViewer.Property.FxPropertyAttribute.Height;
                }
                minHeight += this.Height - base.ClientSize.Height;
                return minHeight;
            }
        }

        /// <summary>
        /// Checks the start time first and stops at the first failure with its own error box. Only
        /// when both pass are the normalized texts written back, so the boxes stay as typed on
        /// failure. The date is not checked here, because its box is read-only and filled by code.
        /// </summary>
        private bool ValidateDateAndTime()
        {
            bool resultOk = false;
            string initHourStr = this.initHour.Text;
            string endHourStr = this.endHour.Text;

            if (!this.ValidateTime(ref initHourStr))
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strErrorValidateInitHour", "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
            }
            else if (!this.ValidateTime(ref endHourStr))
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strErrorValidateEndHour", "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
            }
            else
            {
                this.initHour.Text = initHourStr;
                this.endHour.Text = endHourStr;
                resultOk = true;
            }
            return resultOk;
        }

        /// <summary>
        /// Normalizes text in place and returns true only for an hour 0–23 and a minute 0–59. Any
        /// exception, such as Convert.ToInt32 on non-digits, is swallowed and gives false. The
        /// normalized "HH:mm" form is what SaveUnitData later parses exactly.
        /// </summary>
        private bool ValidateTime(ref string text)
        {
            bool resultOk = false;
            try
            {
                DateTime shownTime;
                // A text matching the culture's short time pattern is rewritten as 24-hour
                // "HH:mm". For example, "2:05 PM" under a 12-hour pattern becomes "14:05".
                if (DateTime.TryParseExact(text, CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out shownTime))
                {
                    text = shownTime.ToString("HH:mm", CultureInfo.CurrentCulture);
                }
                // The length limits of 3 to 5 characters admit forms from "9:5" up to "09:05".
                // Longer strings, including ones that keep an AM/PM marker, fall through to false.
                if ((text.Contains(CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator) ||
                        text.Contains(CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator) ||
                        text.Contains(":")) &&
                    (text.Length <= 5) &&
                    (text.Length >= 3))
                {

                    // Prefers the UI culture's separator, then the current culture's, then ':'.
                    // Only the first character of the separator is used for splitting.
                    char separator = ':';
                    if (text.Contains(CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator))
                    {
                        separator = CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator[0];
                    }
                    else if (text.Contains(CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator))
                    {
                        separator = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator[0];
                    }
                    string[] splittedText = text.Split(new char[] { separator });
                    // Exactly one separator is required; "1:2:3" splits into three parts and is
                    // rejected.
                    if (splittedText.Length != 2)
                    {
                        resultOk = false;
                    }
                    else
                    {
                        int hour = Convert.ToInt32(splittedText[0]);
                        int minute = Convert.ToInt32(splittedText[1]);
                        if ((hour >= 0) &&
                            (hour < 24) &&
                            (minute >= 0) &&
                            (minute < 60))
                        {

                            // Pads single-digit parts so that the "HH:mm" parse succeeds. With ':'
                            // as the UI separator, "9:05" becomes "09:05" and "12:5" becomes
                            // "12:05".
                            if (splittedText[0].Length == 1)
                            {
                                text = text.Insert(0, "0");
                            }
                            if (splittedText[1].Length == 1)
                            {
                                text = text.Insert(text.IndexOf(CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator) + 1, "0");
                            }
                            resultOk = true;
                        }
                    }
                }
            }
            catch { }
            return resultOk;
        }

        /// <summary>
        /// Switches AutoSize on to get each button's natural width, then fixes all three at the
        /// widest width and a height of 24. They are stacked along the right edge: add-to-patrol at
        /// the top, get-now 26 pixels below it, cancel at the bottom.
        /// </summary>
        private void RecalculateButtonsSize()
        {
            this.btnGetNow.AutoSize = true;
            this.btnAddToPatrol.AutoSize = true;
            this.btnCancel.AutoSize = true;

            int maxWidth = Math.Max(this.btnGetNow.Width, this.btnCancel.Width);
            maxWidth = Math.Max(maxWidth, this.btnAddToPatrol.Width);

            this.btnGetNow.AutoSize = false;
            this.btnCancel.AutoSize = false;
            this.btnAddToPatrol.AutoSize = false;

            this.btnGetNow.Width = maxWidth;
            this.btnCancel.Width = maxWidth;
            this.btnAddToPatrol.Width = maxWidth;

            this.btnGetNow.Height = 24;
            this.btnCancel.Height = 24;
            this.btnAddToPatrol.Height = 24;

            this.btnAddToPatrol.Location = new System.Drawing.Point(this.Width - maxWidth, 0);
            this.btnGetNow.Location = new System.Drawing.Point(this.Width - maxWidth, 26);
            this.btnCancel.Location = new System.Drawing.Point(this.Width - maxWidth, this.Height - 26);
        }

        /// <summary>
        /// Loads the localized captions and measures each title in the control's font, adding one
        /// pixel to each dimension. OnResize uses the widest title to place the text boxes to the
        /// right of the captions.
        /// </summary>
        private void InitializeStrings()
        {
            this.camerasPanel.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvDownloadVideoSectionCamerasLabel");
            this.timeTablePanel.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvDownloadVideoSectionTimeTableLabel");

            this.initDateTitle = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvDownloadTimeTableInitDateLabel") + ": ";
            this.initHourTitle = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvDownloadTimeTableInitHourLabel") + ": ";
            this.endHourTitle = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvDownloadTimeTableEndHourLabel") + ": ";
            using (Graphics g = FxViewer.GetGraphics(this))
            {
                this.initDateStrSize = g.MeasureString(this.initDateTitle, this.Font).ToSize();
                this.initDateStrSize.Width += 1;
                this.initDateStrSize.Height += 1;

                this.initHourStrSize = g.MeasureString(this.initHourTitle, this.Font).ToSize();
                this.initHourStrSize.Width += 1;
                this.initHourStrSize.Height += 1;

                this.endHourStrSize = g.MeasureString(this.endHourTitle, this.Font).ToSize();
                this.endHourStrSize.Width += 1;
                this.endHourStrSize.Height += 1;
            }
        }

        /// <summary>
        /// Drops the old unit's subscriptions before the section switches units. This keeps events
        /// for the previous unit from reaching this view.
        /// </summary>
        private void control_BeforeUnitChanged(object sender, EventArgs e)
        {
            SpvDownloadVideoSection sectionValue = base.Value as SpvDownloadVideoSection;
            if ((sectionValue != null) && this.isListening)
            {
                this.RemoveListeners();
            }
        }

        /// <summary>
        /// Rebuilds everything for the section's current unit. It re-subscribes, repopulates the
        /// camera list, clears the status text so UpdateUnitInfo chooses a fresh one, and reloads
        /// the times from the unit. It does nothing while the section or its unit is null.
        /// </summary>
        private void control_UnitChanged(object sender, EventArgs e)
        {
            SpvDownloadVideoSection sectionValue = base.Value as SpvDownloadVideoSection;
            if ((sectionValue != null) && (sectionValue.Unit != null))
            {
                if (this.isListening)
                {
                    this.RemoveListeners();
                }
                if (!this.isListening)
                {
                    this.isListening = true;
                    this.unit = sectionValue.Unit;
                    this.AddListeners();
                }
                // A null sender with a null record selects the full-rebuild branch of
                // Cameras_ListChanged.
                this.Cameras_ListChanged(null, new FxRecordUpdatedEventArgs((FxReference)null));
                this.commentStr = "";
                this.UpdateUnitInfo(true);
            }
        }

        /// <summary>
        /// Undoes exactly what AddListeners attached. The cameras collection is also told to stop
        /// tracking changes. The unit field keeps its last value.
        /// </summary>
        private void RemoveListeners()
        {
            if (this.cameras != null)
            {
                this.cameras.DontKeepUpToDate();
                this.cameras.RecordInserted -= new FxRecordUpdatedEventHandler(this.Cameras_ListChanged);
                this.cameras.RecordDeleted -= new FxRecordUpdatedEventHandler(this.Cameras_ListChanged);
                this.cameras.RecordUpdated -= new FxRecordUpdatedEventHandler(this.Camera_Changed);
                this.cameras = null;
            }
            this.downloadedCameras.RecordInserted -= new FxRecordUpdatedEventHandler(this.downloadedCameras_Changed);
            this.downloadedCameras.RecordDeleted -= new FxRecordUpdatedEventHandler(this.downloadedCameras_Changed);
            this.unit.RecordUpdated -= new FxRecordUpdatedEventHandler(this.Unit_RecordUpdated);

            FxFramework.Client.DownloadVideoInfoChanged -= new EventHandler(this.Client_DownloadVideoInfoChanged);

            this.downloadedCameras = null;
            this.isListening = false;
        }

        /// <summary>
        /// Needs unit set first, because both collections filter on it. The cameras collection is
        /// kept up to date and so raises insert, delete and update events. The download-camera
        /// collection is read once here; SaveUnitData forces it to re-read before it decides on
        /// inserts and deletes.
        /// </summary>
        private void AddListeners()
        {
            this.cameras = new FxCollection(typeof(SpvCamera));
            this.cameras.AddCondition("Unit", FxOperator.Equal, this.unit);
            this.cameras.KeepUpToDate();
            this.cameras.RecordInserted += new FxRecordUpdatedEventHandler(this.Cameras_ListChanged);
            this.cameras.RecordDeleted += new FxRecordUpdatedEventHandler(this.Cameras_ListChanged);
            this.cameras.RecordUpdated += new FxRecordUpdatedEventHandler(this.Camera_Changed);

            this.downloadedCameras = new FxCollection(typeof(SpvDownloadCamera));
            this.downloadedCameras.AddCondition("Unit", FxOperator.Equal, this.unit);
            this.downloadedCameras.GetObjects();
            this.downloadedCameras.RecordInserted += new FxRecordUpdatedEventHandler(this.downloadedCameras_Changed);
            this.downloadedCameras.RecordDeleted += new FxRecordUpdatedEventHandler(this.downloadedCameras_Changed);

            this.unit.RecordUpdated += new FxRecordUpdatedEventHandler(this.Unit_RecordUpdated);

            FxFramework.Client.DownloadVideoInfoChanged += new EventHandler(Client_DownloadVideoInfoChanged);

        }

        /// <summary>
        /// The group boxes have fixed widths (400 and 350) and leave 20 pixels at the bottom for
        /// the status strip. The three time boxes are spaced a third of that height apart. Example:
        /// Height 200 gives yStep 60, so the boxes sit at y 30, 90 and 150.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            this.camerasPanel.Size = new Size(400, this.Height - 20);
            this.timeTablePanel.Size = new Size(350, this.Height - 20);
            this.calendar.Location = new System.Drawing.Point(FxViewer.Separation.Width, FxViewer.Separation.Height * 2);
            this.calendar.Size = new Size(this.timeTablePanel.Width - (2 * FxViewer.Separation.Width), this.timeTablePanel.Height - (3 * FxViewer.Separation.Height));
            this.camerasList.Location = new System.Drawing.Point(FxViewer.Separation.Width, FxViewer.Separation.Height * 2);
            this.camerasList.Size = new Size(this.camerasPanel.Width - (2 * FxViewer.Separation.Width), this.camerasPanel.Height - (3 * FxViewer.Separation.Height));
            // The single-int Point constructor puts the low 16 bits in X and the high 16 bits in
            // Y. A small positive width therefore places the panel at that X with Y 0.
            this.timeTablePanel.Location = new System.Drawing.Point(this.camerasPanel.Width + FxViewer.Separation.Width);

            int maxWidth = Math.Max(this.initDateStrSize.Width, this.initHourStrSize.Width);
            maxWidth = Math.Max(maxWidth, this.endHourStrSize.Width);
            maxWidth += FxViewer.Separation.Width;
            int yStep = (this.Height - 20) / 3;
            this.initDate.Location = new System.Drawing.Point(maxWidth, yStep / 2);
            this.initHour.Location = new System.Drawing.Point(maxWidth, this.initDate.Location.Y + yStep);
            this.endHour.Location = new System.Drawing.Point(maxWidth, this.initHour.Location.Y + yStep);

            // Button layout is deferred to the next OnPaint through this flag.
            this.mustLocateButtons = true;
            base.OnResize(e);
        }
        /// <summary>
        /// Set by OnResize and cleared once OnPaint has run RecalculateButtonsSize.
        /// </summary>
        private bool mustLocateButtons;

        /// <summary>
        /// Lays out the buttons once after each resize, then draws the status text five pixels
        /// below the top of the strip that CommentStr invalidates.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.mustLocateButtons)
            {
                this.RecalculateButtonsSize();
                this.mustLocateButtons = false;
            }

            e.Graphics.DrawString(this.CommentStr, this.Font, Brushes.White, new PointF(FxViewer.Separation.Width, this.Height - 15));
            base.OnPaint(e);
        }

        /// <summary>
        /// Draws the captions only while the calendar is hidden, because the calendar covers the
        /// area where they sit. The 5-pixel offset lines each caption up with its text box.
        /// </summary>
        private void timeTablePanel_Paint(object sender, PaintEventArgs e)
        {
            if (!this.calendar.Visible)
            {
                e.Graphics.DrawString(this.initDateTitle, this.Font, Brushes.White, new PointF(FxViewer.Separation.Width, this.initDate.Location.Y + 5));
                e.Graphics.DrawString(this.initHourTitle, this.Font, Brushes.White, new PointF(FxViewer.Separation.Width, this.initHour.Location.Y + 5));
                e.Graphics.DrawString(this.endHourTitle, this.Font, Brushes.White, new PointF(FxViewer.Separation.Width, this.endHour.Location.Y + 5));
            }
        }

        /// <summary>
        /// A sender equal to this means the call comes from the failure path of btnGetNow_Click, so
        /// the confirmation question is skipped. The cancel request passes state 0 and true as the
        /// third argument, then re-enables editing. Exceptions are swallowed, and the controls then
        /// keep their previous state.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            SpvDownloadVideoSection section = base.Value as SpvDownloadVideoSection;
            if ((section != null) && (section.Unit != null))
            {
                try
                {
                    if (sender.Equals(this) || (FxFramework.Client.ApplicationMessages.ShowMessageBox("!strQuestionCancelDownload", "!strMessageBoxTitleCancelChanges", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0) == DialogResult.Yes))
                    {
                        FxFramework.Client.DownloadVideo(section.Unit, 0, true, DateTime.Now, DateTime.Now);

                        this.btnAddToPatrol.Enabled = true;
                        this.btnGetNow.Enabled = true;
                        this.btnCancel.Enabled = false;
                        this.initDate.Enabled = true;
                        this.initHour.Enabled = true;
                        this.endHour.Enabled = true;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns true only when validation passes, at least one camera is checked, the
        /// download-camera records are synced with the checks, and DownloadVideo returns without
        /// throwing. Every exception is swallowed and gives false, so a failure part-way can leave
        /// some records already inserted or deleted.
        /// </summary>
        private bool SaveUnitData(SpvDownloadVideoState downloadVideoState)
        {
            bool resultOk = false;
            try
            {
                if (this.ValidateDateAndTime())
                {
                    bool atLeastOneSelected = false;
                    foreach (FxListViewItem item in this.camerasList.Items)
                    {
                        if (item.Checked == CheckState.Checked)
                        {
                            atLeastOneSelected = true;
                            break;
                        }
                    }
                    if (!atLeastOneSelected)
                    {
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strErrorValidateNoCameraSelected", "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
                    }
                    else
                    {
                        SpvDownloadVideoSection section = base.Value as SpvDownloadVideoSection;
                        if ((section != null) && (section.Unit != null))
                        {
                            // Forces a fresh read so the existence checks below see the records as
                            // currently stored. The flag is reset afterwards so later reads use
                            // normal behavior.
                            this.downloadedCameras.ForceToReadObjects = true;
                            this.downloadedCameras.GetObjects();
                            this.downloadedCameras.ForceToReadObjects = false;

                            foreach (FxListViewItem item in this.camerasList.Items)
                            {
                                SpvDownloadCamera downloadCamera = null;
                                // The loop does not break, so if several records match the same
                                // camera, the last one is used.
                                foreach (SpvDownloadCamera actDownCamera in this.downloadedCameras.Objects)
                                {
                                    if (actDownCamera.Camera.Equals(item.Tag as SpvCamera))
                                    {
                                        downloadCamera = actDownCamera;
                                    }
                                }
                                // Checked items gain a record only if none exists, and unchecked
                                // items lose an existing one. Any other check state leaves the
                                // records unchanged. A failed delete is ignored so the remaining
                                // cameras are still processed.
                                if (item.Checked == CheckState.Checked)
                                {
                                    if (downloadCamera == null)
                                    {
                                        downloadCamera = new SpvDownloadCamera();
                                        downloadCamera.Unit = section.Unit;
                                        downloadCamera.Camera = (FxReference)(item.Tag as SpvCamera);
                                        downloadCamera.Insert();
                                    }
                                }
                                else if (item.Checked == CheckState.Unchecked)
                                {
                                    if (downloadCamera != null)
                                    {
                                        try
                                        {
                                            downloadCamera.Delete();
                                        }
                                        catch { }
                                    }
                                }
                            }

                            // la fecha se lee como se muestra (ToShortDateString, en la cultura actual), como hace el calendario
                            DateTime initDate = DateTime.Parse(this.initDate.Text.Replace("-", CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator));

                            // ValidateDateAndTime has already rewritten this text as "HH:mm",
                            // which is why an exact parse with that format is used.
                            DateTime auxTimeDate = DateTime.ParseExact(this.initHour.Text, "HH:mm", CultureInfo.CurrentCulture);

                            // Both ends take the same start date. An end earlier than the start
                            // moves to the next day: start 23:30 and end 01:00 give an end of
                            // 01:00 the following day. Equal times give an empty range.
                            DateTime newInitDate = new System.DateTime(initDate.Year, initDate.Month, initDate.Day,
                                                                    auxTimeDate.Hour, auxTimeDate.Minute,
                                                                    0);

                            auxTimeDate = DateTime.ParseExact(this.endHour.Text, "HH:mm", CultureInfo.CurrentCulture);
                            DateTime newEndDate = new System.DateTime(initDate.Year, initDate.Month, initDate.Day,
                                                                    auxTimeDate.Hour, auxTimeDate.Minute,
                                                                    0);
                            if (newEndDate < newInitDate)
                            {
                                newEndDate = newEndDate.AddDays(1);
                            }
                            FxFramework.Client.DownloadVideo(section.Unit, (int)downloadVideoState, false, newInitDate, newEndDate);

                            resultOk = true;
                        }
                    }
                }
            }
            catch { }
            return resultOk;
        }

        /// <summary>
        /// The result is ignored; any failure has already been reported by a message box inside
        /// SaveUnitData or swallowed there.
        /// </summary>
        private void btnAddToPatrol_Click(object sender, EventArgs e)
        {
            this.SaveUnitData(SpvDownloadVideoState.AddToPatrol);
        }

        /// <summary>
        /// After a successful save, asks the client to fetch the remote video, locks editing and
        /// shows 0% progress. If the request throws, it shows the error and then runs the cancel
        /// path with sender this, skipping the confirmation question.
        /// </summary>
        private void btnGetNow_Click(object sender, EventArgs e)
        {
            if (this.SaveUnitData(SpvDownloadVideoState.GetNow))
            {
                try
                {
                    ((SpvClient)(FxFramework.Framework)).GetRemoteVideo(this.unit);

                    this.btnAddToPatrol.Enabled = false;
                    this.btnGetNow.Enabled = false;
                    this.btnCancel.Enabled = true;
                    this.initDate.Enabled = false;
                    this.initHour.Enabled = false;
                    this.endHour.Enabled = false;

                    string theText = FxFramework.Framework.Translator.GetLocalizedString("!strDownloadingVideo");
                    theText += ". 0% " + FxFramework.Framework.Translator.GetLocalizedString("!strMessageCompleted");

                    // Written to the field directly because theText is already localized and must
                    // not be translated again as a key.
                    this.commentStr = theText;
                    this.Invalidate(new Rectangle(0, this.Height - 20, this.Width, 20));
                }
                catch (Exception exc)
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strErrorGettingConfiguration", exc, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
                    this.btnCancel_Click(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Cameras of the current unit, filtered on Unit and kept up to date while listening. It is
        /// null when not listening.
        /// </summary>
        private FxCollection cameras;

        /// <summary>
        /// Reloads the times from the unit unless this unit is the first entry of the root's unit
        /// selection. In that case only the state and buttons are refreshed, and the times shown in
        /// the boxes are left as they are.
        /// </summary>
        private void Unit_RecordUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            SpvRoot root = FxFramework.Framework.RootObject as SpvRoot;
            this.UpdateUnitInfo((root == null) || 
                                (root.UnitSelection.SelectedObjects == null) ||
                                (root.UnitSelection.SelectedObjects.Count <= 0) ||
                                !(root.UnitSelection.SelectedObjects[0].Equals(this.unit)));
        }

        /// <summary>
        /// Reads the full SpvSingleUnit for the section's unit. State Nothing shows the
        /// configuration hint and enables editing. Any other state shows progress or a fallback
        /// message and locks editing. With refreshTimeProperties set, the boxes are reloaded from
        /// the unit's stored range.
        /// </summary>
        private void UpdateUnitInfo(bool refreshTimeProperties)
        {
            SpvDownloadVideoSection section = base.Value as SpvDownloadVideoSection;

            if ((section != null) && (section.Unit != null))
            {
                SpvSingleUnit ss_unit = section.Unit.GetFullObject() as SpvSingleUnit;
                if (ss_unit != null)
                {
                    if (ss_unit.DownloadVideo == SpvDownloadVideoState.Nothing)
                    {
                        this.CommentStr = "!strDownloadVideoConfig";

                        this.btnAddToPatrol.Enabled = true;
                        this.btnGetNow.Enabled = true;
                        this.btnCancel.Enabled = false;
                        this.initDate.Enabled = true;
                        this.initHour.Enabled = true;
                        this.endHour.Enabled = true;
                    }
                    else
                    {
                        // May fill commentStr with a percentage. The fallback text below is used
                        // only if commentStr is still empty afterwards; control_UnitChanged clears
                        // it before calling.
                        this.Client_DownloadVideoInfoChanged(this, EventArgs.Empty);
                        if (string.IsNullOrEmpty(this.commentStr))
                        {
                            if (ss_unit.DownloadVideo == SpvDownloadVideoState.GetNow)
                            {
                                this.CommentStr = "!strDownloadingVideo";
                            }
                            else
                            {
                                this.CommentStr = "!strDownloadVideoInTask";
                            }
                        }
                        this.btnAddToPatrol.Enabled = false;
                        this.btnGetNow.Enabled = false;
                        this.btnCancel.Enabled = true;
                        this.initDate.Enabled = false;
                        this.initHour.Enabled = false;
                        this.endHour.Enabled = false;
                    }
                    if (refreshTimeProperties)
                    {
                        // A stored start whose year is 2000 or earlier is treated as unset, and
                        // the boxes fall back to the current date and time.
                        if (ss_unit.InitDownload.Year > 2000)
                        {
                            this.initDate.Text = ss_unit.InitDownload.ToShortDateString().Replace(CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator, "-");
                            this.initHour.Text = ss_unit.InitDownload.ToShortTimeString();
                            this.endHour.Text = ss_unit.EndDownload.ToShortTimeString();
                        }
                        else
                        {
                            this.initDate.Text = DateTime.Now.ToShortDateString().Replace(CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator, "-");
                            this.initHour.Text = DateTime.Now.ToShortTimeString();
                            this.endHour.Text = DateTime.Now.ToShortTimeString();

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Download-camera records of the current unit, used to tick list items. Set by
        /// AddListeners and nulled by RemoveListeners.
        /// </summary>
        private FxCollection downloadedCameras;

        /// <summary>
        /// Mirrors a single record change onto the list: a delete unchecks the matching camera and
        /// any other operation checks it. Only the first matching item is changed.
        /// </summary>
        private void downloadedCameras_Changed(object sender, FxRecordUpdatedEventArgs e)
        {
            foreach (FxListViewItem item in this.camerasList.Items)
            {
                SpvDownloadCamera download_Camera = e.Record.GetObject() as SpvDownloadCamera;
                if ((download_Camera != null) && ((item.Tag as SpvCamera).Equals(download_Camera.Camera)))
                {
                    if (e.Operation == FxDBOperation.Delete)
                    {
                        item.Checked = CheckState.Unchecked;
                        break;
                    }
                    else
                    {
                        item.Checked = CheckState.Checked;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the name and icon of the item whose camera was updated. If the full object
        /// cannot be loaded, the item is left unchanged.
        /// </summary>
        private void Camera_Changed(object sender, FxRecordUpdatedEventArgs e)
        {
            SpvDownloadVideoSection section = base.Value as SpvDownloadVideoSection;
            if ((section != null) && (this.camerasList != null))
            {
                foreach (FxListViewItem item in this.camerasList.Items)
                {
                    if ((item.Tag as SpvCamera).Equals(e.Record))
                    {
                        SpvCamera camera = e.Record.GetFullObject() as SpvCamera;
                        if (camera == null)
                        {
                            break;
                        }
                        item.Text = camera.Name;
                        item.ImageIndex = camera.GetIconIndex();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Has two modes. With a record, it adds an inserted camera unless it is already listed, or
        /// removes a deleted one; other operations change nothing. With no record and a null
        /// sender, it rebuilds the whole list. A null record with any other sender does nothing.
        /// </summary>
        private void Cameras_ListChanged(object sender, FxRecordUpdatedEventArgs e)
        {
            if (e.Record != null)
            {
                SpvCamera camera = e.Record.GetObject() as SpvCamera;
                if (camera != null)
                {
                    FxListViewItem existentItem = null;
                    foreach (FxListViewItem item in this.camerasList.Items)
                    {
                        if (item.Tag.Equals(camera))
                        {
                            existentItem = item;
                            break;
                        }
                    }
                    if ((e.Operation == FxDBOperation.Delete) && (existentItem != null))
                    {
                        this.camerasList.Items.Remove(existentItem);
                    }
                    if ((e.Operation == FxDBOperation.Insert) && (existentItem == null))
                    {
                        FxListViewItem item = new FxListViewItem();
                        item.Text = camera.Name;
                        item.Tag = camera;
                        item.ImageIndex = camera.GetIconIndex();
                        this.camerasList.Items.Add(item);
                    }
                }
            }
            else if (sender == null)
            {
                this.camerasList.Items.Clear();
                if ((this.cameras != null) && this.cameras.HaveObjects())
                {
                    // Insertion sort by IdInUnit: each camera goes before the first entry with a
                    // strictly greater id, so equal ids keep collection order. Example: ids 3, 1,
                    // 2 give [3], then [1, 3], then [1, 2, 3].
                    List<SpvCamera> sortedList = new List<SpvCamera>();
                    foreach (SpvCamera camera in this.cameras.Objects)
                    {
                        bool found = false;
                        for (int count = 0; count < sortedList.Count; count++)
                        {
                            if (sortedList[count].IdInUnit > camera.IdInUnit)
                            {
                                sortedList.Insert(count, camera);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            sortedList.Add(camera);
                        }
                    }
                    foreach (SpvCamera camera in sortedList)
                    {
                        FxListViewItem item = new FxListViewItem();
                        item.Text = camera.Name;
                        item.Tag = camera;
                        item.ImageIndex = camera.GetIconIndex();
                        // Relies on downloadedCameras being set, which holds because AddListeners
                        // runs before the rebuild in control_UnitChanged.
                        if (this.downloadedCameras.HaveObjects())
                        {
                            foreach (SpvDownloadCamera download_camera in this.downloadedCameras.Objects)
                            {
                                if (download_camera.Camera.Equals(camera))
                                {
                                    item.Checked = CheckState.Checked;
                                    break;
                                }
                            }
                        }
                        this.camerasList.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Hooked to the calendar's ClickOnDay event. It stores the date in the "-" form, swaps
        /// back to the text boxes and repaints the panel so the captions reappear.
        /// </summary>
        private void calendar_SelectedDateChanged(object sender, EventArgs e)
        {
            this.initDate.Text = this.calendar.SelectedDate.ToShortDateString().Replace(CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator, "-");
            this.calendar.Visible = false;
            this.initDate.Visible = this.initHour.Visible = this.endHour.Visible = true;
            this.timeTablePanel.Invalidate();
        }

        /// <summary>
        /// Turns "-" back into the culture separator before parsing. If parsing fails, the
        /// exception is swallowed and the calendar stays hidden.
        /// </summary>
        private void initDate_Click(object sender, EventArgs e)
        {
            try
            {
                this.calendar.SelectedDate = DateTime.Parse(this.initDate.Text.Replace("-", CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator));
                this.calendar.Visible = true;
                this.initDate.Visible = this.initHour.Visible = this.endHour.Visible = false;
                this.timeTablePanel.Invalidate();
            }
            catch { }
        }

        /// <summary>
        /// Applies the section's date, times and camera selection to the controls, then saves with
        /// state Nothing only if something actually differed. Values are compared as formatted
        /// strings, so a box holding "HH:mm" text that differs from the culture's short time form
        /// also counts as a change.
        /// </summary>
        private void control_ChangeSelectedDataFired(object sender, SpvChangeDownloadDataEventArgs args)
        {
            bool changed = false;
            if ((this.initDate.Text != args.InitHour.ToShortDateString().Replace(CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator, "-")) ||
                (this.initHour.Text != args.InitHour.ToShortTimeString()) ||
                (this.endHour.Text != args.EndHour.ToShortTimeString()))
            {
                changed = true;
            }
            this.initDate.Text = args.InitHour.ToShortDateString().Replace(CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator, "-");
            this.initHour.Text = args.InitHour.ToShortTimeString();
            this.endHour.Text = args.EndHour.ToShortTimeString();

            foreach (FxListViewItem item in this.camerasList.Items)
            {
                bool downloadCam = false;
                // Cameras in args that have no item in the list are ignored.
                foreach (FxReference camera in args.Cameras)
                {
                    if (item.Tag.Equals(camera))
                    {
                        downloadCam = true;
                        break;
                    }
                }

                CheckState newCheck = downloadCam ? CheckState.Checked : CheckState.Unchecked;
                if (item.Checked != newCheck)
                {
                    changed = true;
                }
                item.Checked = newCheck;
            }
            if (changed)
            {
                // SaveUnitData validates first, so invalid input here can still raise an error
                // box.
                this.SaveUnitData(SpvDownloadVideoState.Nothing);
            }
        }

        /// <summary>
        /// Progress is the share of files that are either downloaded or failed, using integer
        /// division. Example: 3 of 8 finished gives 37%. The status text changes only when the
        /// client has a non-cancelled entry for this unit with at least one file; otherwise
        /// commentStr keeps its previous value.
        /// </summary>
        private void Client_DownloadVideoInfoChanged(object sender, EventArgs e)
        {
            SpvDownloadVideoSection section = base.Value as SpvDownloadVideoSection;

            if ((FxFramework.Client.DownloadVideoInfo != null) &&
                (section != null) && (section.Unit != null))
            {
                SpvSingleUnit unit = section.Unit.GetFullObject() as SpvSingleUnit;

                if ((unit != null) && (unit.DownloadVideo != SpvDownloadVideoState.Nothing))
                {
                    Dictionary<FxReference, SpvDownloadVideoParams> list = FxFramework.Client.DownloadVideoInfo as Dictionary<FxReference, SpvDownloadVideoParams>;

                    // The lookup uses the unit field, not section.Unit, so it depends on listeners
                    // having been set up for the section's current unit.
                    if ((list != null) &&
                        list.ContainsKey(this.unit) &&
                        !list[this.unit].CancelDownload &&
                        (list[this.unit].Files != null) &&
                        (list[this.unit].Files.Count > 0))
                    {
                        int count = 0;
                        foreach (SpvRecordedFilesInfo file in list[this.unit].Files)
                        {
                            if (file.DownloadFail || file.IsDownload)
                            {
                                count++;
                            }
                        }

                        int percent = (count * 100) / list[this.unit].Files.Count;

                        string auxComentStr = FxFramework.Framework.Translator.GetLocalizedString("!strDownloadVideoInTask");
                        if (unit.DownloadVideo == SpvDownloadVideoState.GetNow)
                        {
                            auxComentStr = FxFramework.Framework.Translator.GetLocalizedString("!strDownloadingVideo");
                        }
                        auxComentStr = auxComentStr + ". " + percent + "% " + FxFramework.Framework.Translator.GetLocalizedString("!strMessageCompleted");

                        this.commentStr = auxComentStr;
                        this.Invalidate(new Rectangle(0, this.Height - 20, this.Width, 20));
                    }
                }
            }
        }
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Title sizes measured in InitializeStrings, one pixel larger than the measured text in
        /// each dimension, and used by OnResize to align the text boxes.
        /// </summary>
        private Size initDateStrSize;
        private Size initHourStrSize;
        private Size endHourStrSize;
    }
}
