/*
 * Shows a unit's two stored configurations as a table of recording and upload dates drawn onto a
 * background bitmap, with buttons to view either configuration, fetch the latest one from the
 * unit, manage templates and send a configuration. Assigning Value moves the event subscriptions
 * from the old SpvUnitConfigurationList to the new one and then runs control_UnitChanged, which
 * tracks the list's unit, subscribes to its RecordUpdated event and calls RefreshControl.
 * RefreshControl recomputes the date strings, their measured sizes and the button states, then
 * PaintBackGroundControl redraws the bitmap and invalidates the control. A fetch request
 * subscribes to the client's SendRequestResultArrived event and sets engageEvent until a matching
 * result arrives. The constructor must fill stringList and stringSize for every key, because the
 * painting code indexes them directly.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CymeNix.Supervisor.UI
{
    public partial class SpvUnitConfigurationListContentViewer : FxContentViewer
	{
        /// <summary>
        /// Keys for the texts drawn in the table; the constructor iterates every member, so a new
        /// key also needs a localizedStrings entry or the lookup there throws.
        /// </summary>
        private enum StringsControl
        {
            /// <summary>
            /// Message drawn alone when neither configuration is present.
            /// </summary>
            noDetectStr,
            /// <summary>
            /// Bold column header of the recent (main) configuration column.
            /// </summary>
            mainConfStr,
            /// <summary>
            /// Bold column header of the old (second) configuration column.
            /// </summary>
            secondConfStr,
            /// <summary>
            /// Row header of the recording-date row.
            /// </summary>
            saveDateStrTitle,
            /// <summary>
            /// Recording date of the recent configuration; filled per unit by RefreshControl.
            /// </summary>
            saveDateStrDataRecent,
            /// <summary>
            /// Recording date of the old configuration; filled per unit by RefreshControl.
            /// </summary>
            saveDateStrDataOld,
            /// <summary>
            /// Row header of the upload-date row.
            /// </summary>
            uploadDateStrTitle,
            /// <summary>
            /// Upload date of the recent configuration; filled per unit by RefreshControl.
            /// </summary>
            uploadDateStrDataRecent,
            /// <summary>
            /// Upload date of the old configuration; filled per unit by RefreshControl.
            /// </summary>
            uploadDateStrDataOld
        }

        /// <summary>
        /// Container disposed in Dispose; created in InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Off-screen image that PaintBackGroundControl draws the table into and that is shown as
        /// BackgroundImage; recreated by OnResize to match the display rectangle.
        /// </summary>
        private System.Drawing.Bitmap backgroundBitmap;
        /// <summary>
        /// Unit currently tracked; its RecordUpdated event is subscribed while isListening is true,
        /// and the button handlers resolve it with GetFullObject.
        /// </summary>
        private FxReference unit;
        /// <summary>
        /// Opens the recent configuration; shown and enabled only when RefreshControl finds one,
        /// and centred under its column while painting.
        /// </summary>
        private FxButton mainConfButton;
        /// <summary>
        /// Opens the old configuration; shown and enabled only when RefreshControl finds one.
        /// </summary>
        private FxButton secondConfButton;
        /// <summary>
        /// Starts a fetch of the latest configuration; OnResize keeps it in the lower right corner.
        /// </summary>
        private FxButton getLastConfButton;
        /// <summary>
        /// Opens the template dialogs; stacked above btnSendConf by OnResize.
        /// </summary>
        private FxButton btnTemplates;
        /// <summary>
        /// Opens the send-configuration dialog; stacked above getLastConfButton by OnResize.
        /// </summary>
        private FxButton btnSendConf;
        // Field used to store the strings based on the key enumeration.
        private Dictionary<StringsControl, string> localizedStrings;
        // Field used to store the list of the strings.
        private Dictionary<StringsControl, string> stringList;
        // Field used to store the dimensions of the strings calculated from to the font size.
        private Dictionary<StringsControl, Size> stringSize;
        // Flag indicating if the component is listening.
        private bool isListening = false;
        /// <summary>
        /// Set by RefreshControl when the unit has a recent configuration; together with
        /// haveOldConf it decides between drawing the table and the no-configuration message.
        /// </summary>
        private bool haveRecentConf = false;
        /// <summary>
        /// Set by RefreshControl when the unit has an old configuration.
        /// </summary>
        private bool haveOldConf = false;
        /// <summary>
        /// True while a fetch started by getLastConfButton_Click is waiting for its result; it
        /// tells RemoveListeners and SendRequestResultArrived that the client event is still
        /// subscribed.
        /// </summary>
        private bool engageEvent = false;
        /// <summary>
        /// Recent configuration date remembered when a fetch starts, compared with the fetched date
        /// to choose the message shown afterwards.
        /// </summary>
        private DateTime lastConfigurationDate = DateTime.MinValue;
        // Field used to store the text indicating that the configuration date is not valid.
        private string emptyStr = "---";
        /// <summary>
        /// Configuration wrapper passed to the viewer form; the section-selection and close
        /// handlers act on it only when it is not null.
        /// </summary>
        private SpvConfigurationWrapper wrapper = null;

        /// <summary>
        /// Builds the string tables, creates the child buttons, sizes them from their texts and
        /// measures every table text once, so later code can index stringList and stringSize by any
        /// key.
        /// </summary>
        public SpvUnitConfigurationListContentViewer()
		{
            // Fill the string lists.
            stringList = new Dictionary<StringsControl, string>();
            // Holds the measured size of each entry in stringList, used to size the table columns
            // and centre the texts.
            stringSize = new Dictionary<StringsControl, Size>();
            // Fill the localized strings list.
            localizedStrings = new Dictionary<StringsControl, string>();
            // Values starting with "!" are translator keys resolved in the loop below.
            localizedStrings.Add(StringsControl.noDetectStr, "!strMessageNoConfDetected");
            localizedStrings.Add(StringsControl.mainConfStr, "!strMessageMainConfiguration");
            localizedStrings.Add(StringsControl.secondConfStr, "!strMessageSecondConfiguration");
            localizedStrings.Add(StringsControl.saveDateStrTitle, "!strPropertySpvConfigurationRecordingDateTimeLabel");
            // The date entries start as the placeholder; the loop copies them without translating,
            // and RefreshControl later replaces them per unit.
            localizedStrings.Add(StringsControl.saveDateStrDataRecent, emptyStr);
            localizedStrings.Add(StringsControl.saveDateStrDataOld, emptyStr);
            localizedStrings.Add(StringsControl.uploadDateStrTitle, "!strPropertySpvConfigurationUploadDateTimeLabel");
            localizedStrings.Add(StringsControl.uploadDateStrDataRecent, emptyStr);
            localizedStrings.Add(StringsControl.uploadDateStrDataOld, emptyStr);
            // Initialize the viewer.
            InitializeComponent();
            // Create the background bitmap.
            this.backgroundBitmap = new Bitmap(this.DisplayRectangle.Width, this.DisplayRectangle.Height);
            // Must come after InitializeComponent, because the display rectangle depends on the
            // size set there.
            this.BackgroundImage = this.backgroundBitmap;
            // Calculate the texts and the buttons dimensions.
            using (Graphics gControl = FxViewer.GetGraphics(this))
            {
                // Calculate the button dimensions based on the width of the largest text.
                Size buttonSize = gControl.MeasureString(this.mainConfButton.Text,
                                                       this.mainConfButton.Font).ToSize();
                // Adds 20 pixels of horizontal padding; the height gets 10 pixels of padding with
                // a 24 pixel minimum, so a text measured at 80 x 15 gives a 100 x 25 button and
                // one at 80 x 12 gives 100 x 24.
                buttonSize.Width += 20;
                buttonSize.Height = Math.Max(24, buttonSize.Height + 10);
                this.mainConfButton.Size = buttonSize;
                // Both view buttons show the same text, so they share the size measured from the
                // first.
                this.secondConfButton.Size = buttonSize;

                // Calculate the size of the other buttons from their largest text.
                int buttonWidth = 0, buttonHeight = 0;
                // The three action buttons share one size, the widest and tallest of their three
                // padded texts, so they line up when OnResize stacks them.
                buttonSize = gControl.MeasureString(this.getLastConfButton.Text,
                                                       this.getLastConfButton.Font).ToSize();
                buttonWidth = buttonSize.Width + 20;
                buttonHeight = Math.Max(24, buttonSize.Height + 10);
                buttonSize = gControl.MeasureString(this.btnTemplates.Text,
                                                       this.btnTemplates.Font).ToSize();
                buttonWidth = Math.Max(buttonWidth, buttonSize.Width + 20);
                buttonHeight = Math.Max(buttonHeight, Math.Max(24, buttonSize.Height + 10));
                buttonSize = gControl.MeasureString(this.btnSendConf.Text,
                                                       this.btnSendConf.Font).ToSize();
                buttonWidth = Math.Max(buttonWidth, buttonSize.Width + 20);
                buttonHeight = Math.Max(buttonHeight, Math.Max(24, buttonSize.Height + 10));
                this.getLastConfButton.Size = new Size(buttonWidth, buttonHeight);
                this.btnTemplates.Size = this.getLastConfButton.Size;
                this.btnSendConf.Size = this.getLastConfButton.Size;

                // Add the texts to the texts lists, measuring their size.
                foreach (StringsControl stringKey in Enum.GetValues(typeof(StringsControl)))
                {
                    // Placeholders are copied as they are; every other entry is translated before
                    // it is measured.
                    stringList.Add(stringKey, 
                        (localizedStrings[stringKey] == emptyStr) ? emptyStr : FxFramework.Framework.Translator.GetLocalizedString(localizedStrings[stringKey]));
                    Size textSize = gControl.MeasureString(stringList[stringKey],
                                                           this.Font).ToSize();
                    // SizeF.ToSize truncates the fractions, so one pixel is added in each
                    // direction to keep the measured box from being smaller than the drawn text.
                    textSize.Width += 1;
                    textSize.Height += 1;
                    stringSize.Add(stringKey, textSize);
                }
            }
            // Skin colour of content controls; PaintBackGroundControl fills the bitmap with it.
            this.BackColor = FxViewer.Skin.GetBackColor(FxControlStyles.Content);
        }

        /// <summary>
        /// Drops the unit and client subscriptions before the components are disposed, so neither
        /// event source keeps calling into a disposed viewer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (isListening)
                    RemoveListeners();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the five buttons and wires their Click handlers; the sizes and locations set
        /// here are replaced by the constructor, OnResize and PaintBackGroundControl.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainConfButton = new FxButton();
            this.secondConfButton = new FxButton();
            this.getLastConfButton = new FxButton();
            this.btnTemplates = new FxButton();
            this.btnSendConf = new FxButton();
            this.SuspendLayout();
            // 
            // mainConfButton
            // 
            this.mainConfButton.Location = new System.Drawing.Point(0, 0);
            this.mainConfButton.Name = "mainConfButton";
            this.mainConfButton.TabIndex = 10;
            this.mainConfButton.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageViewConfiguration");
            this.mainConfButton.Size = new Size(100, 30);
            this.mainConfButton.Click += mainConfButton_Click;
            // 
            // secondConfButton
            // 
            this.secondConfButton.Location = new System.Drawing.Point(100, 0);
            this.secondConfButton.Name = "secondConfButton";
            this.secondConfButton.TabIndex = 10;
            this.secondConfButton.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageViewConfiguration");
            this.secondConfButton.Size = new Size(100, 30);
            this.secondConfButton.Click += secondConfButton_Click;
            // 
            // getLastConfButton
            // 
            this.getLastConfButton.Location = new System.Drawing.Point(100, 50);
            this.getLastConfButton.Name = "getLastConfButton";
            this.getLastConfButton.TabIndex = 10;
            this.getLastConfButton.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageGetLastConfiguration");
            this.getLastConfButton.Size = new Size(100, 30);
            this.getLastConfButton.Enabled = false;
            this.getLastConfButton.Click += getLastConfButton_Click;
            // 
            // btnTemplates
            // 
            this.btnTemplates.Location = new System.Drawing.Point(100, 50);
            this.btnTemplates.Name = "btnTemplates";
            this.btnTemplates.TabIndex = 10;
            this.btnTemplates.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessagebtnTemplatesConfiguration");
            this.btnTemplates.Size = new Size(100, 30);
            this.btnTemplates.Enabled = false;
            this.btnTemplates.Click += btnTemplates_Click;
            // 
            // btnSendConf
            // 
            this.btnSendConf.Location = new System.Drawing.Point(100, 50);
            this.btnSendConf.Name = "btnSendConf";
            this.btnSendConf.TabIndex = 10;
            this.btnSendConf.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageSendConfiguration");
            this.btnSendConf.Size = new Size(100, 30);
            this.btnSendConf.Enabled = false;
            this.btnSendConf.Click += btnSendConf_Click;
            // 
            // SpvUnitConfigurationListContentViewer
            //
            this.Controls.Add(this.mainConfButton);
            this.Controls.Add(this.secondConfButton);
            this.Controls.Add(this.getLastConfButton);
            this.Controls.Add(this.btnTemplates);
            this.Controls.Add(this.btnSendConf);
            this.Name = "SpvUnitConfigurationListContentViewer";
            this.Size = new System.Drawing.Size(176, 56);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Minimum width is the attribute's Width when it is not -1, otherwise the framework's
        /// default text width.
        /// </summary>
        public override int MinWidth
        {
            get
            {
                int width = FxViewer.TextSize.Width;
                // Throws InvalidCastException if the viewed property is not an
                // FxClassPropertyInfo; the same cast is used by the three properties below.
                if (((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Width != -1)
                    width = ((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Width;
                return width;
            }
        }

        /// <summary>
        /// Becomes fixed height when the property attribute sets a Height other than -1, otherwise
        /// keeps the base style.
        /// </summary>
        public override FxHeightStyle HeightStyle
        {
            get
            {
                FxHeightStyle result = base.HeightStyle;
                if (((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Height != -1)
                    result = FxHeightStyle.FixedHeight;
                return result;
            }
        }

        /// <summary>
        /// Becomes fixed width when the property attribute sets a Width other than -1, otherwise
        /// keeps the base style.
        /// </summary>
        public override FxWidthStyle WidthStyle
        {
            get
            {
                FxWidthStyle result = base.WidthStyle;
                if (((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Width != -1)
                    result = FxWidthStyle.FixedWidth;
                return result;
            }
        }

        /// <summary>
        /// Minimum height is the attribute's Height when it is not -1, otherwise the framework's
        /// default text height.
        /// </summary>
        public override int MinHeight
        {
            get
            {
                int height = FxViewer.TextSize.Height;
                if (((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Height != -1)
                    height = ((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Height;
                return height;
            }
        }

        /// <summary>
        /// The setter swaps event subscriptions from the previous list to the new one and then
        /// refreshes for the new unit.
        /// </summary>
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // The old handlers must be removed before base.Value is replaced, because
                // afterwards this.Value returns the new list and the old one would keep calling
                // this viewer.
                if (this.Value != null)
                {
                    SpvUnitConfigurationList spvUnitConfigurationListToDel = this.Value as SpvUnitConfigurationList;
                    if (spvUnitConfigurationListToDel != null)
                    {
                        spvUnitConfigurationListToDel.BeforeUnitChanged -= control_BeforeUnitChanged;
                        spvUnitConfigurationListToDel.UnitChanged -= control_UnitChanged;
                        spvUnitConfigurationListToDel.GetNowRequested -= control_GetNowRequested;
                        spvUnitConfigurationListToDel.ShowMainConfRequested -= controlToDel_ShowMainConfRequested;
                        spvUnitConfigurationListToDel.ShowSecondConfRequested -= controlToDel_ShowSecondConfRequested;
                        spvUnitConfigurationListToDel.CloseConfRequested -= controlToDel_CloseConfRequested;
                        spvUnitConfigurationListToDel.SelectSectionRequested -= controlToDel_SelectSectionRequested;
                    }
                }
                // Any value that is not a SpvUnitConfigurationList is stored but gets no
                // subscriptions.
                base.Value = value;
                SpvUnitConfigurationList spvUnitConfigurationList = value as SpvUnitConfigurationList;
                if (spvUnitConfigurationList != null)
                {
                    spvUnitConfigurationList.BeforeUnitChanged += control_BeforeUnitChanged;
                    spvUnitConfigurationList.UnitChanged += control_UnitChanged;
                    spvUnitConfigurationList.GetNowRequested += control_GetNowRequested;
                    spvUnitConfigurationList.ShowMainConfRequested += controlToDel_ShowMainConfRequested;
                    spvUnitConfigurationList.ShowSecondConfRequested += controlToDel_ShowSecondConfRequested;
                    spvUnitConfigurationList.CloseConfRequested += controlToDel_CloseConfRequested;
                    spvUnitConfigurationList.SelectSectionRequested += controlToDel_SelectSectionRequested;
                }
                // Runs even for a null value, so the drawing and button states always match the
                // new value.
                control_UnitChanged(this, EventArgs.Empty);
            }
        }
        

        #region Private methods

        /// <summary>
        /// Detaches from the tracked unit and, if a fetch is still pending, from the client result
        /// event, then marks the viewer as not listening; unit itself keeps its value.
        /// </summary>
        private void RemoveListeners()
        {
            if (unit != null)
            {
                unit.RecordUpdated -= new FxRecordUpdatedEventHandler(Unit_RecordUpdated);
            }

            if (engageEvent)
            {
                // The client unsubscription is wrapped so a failure there does not stop
                // isListening from being cleared.
                try
                {
                    engageEvent = false;
                    ((SpvClient)FxFramework.Framework).SendRequestResultArrived -= new FxFramework.FxRequestResultEventHandler(SendRequestResultArrived);
                }
                catch {/*No error control*/}
            }

            isListening = false;
        }

        /// <summary>
        /// Needs unit to be non-null; control_UnitChanged only calls it after assigning a non-null
        /// unit.
        /// </summary>
        private void AddListeners()
        {
            unit.RecordUpdated += new FxRecordUpdatedEventHandler(Unit_RecordUpdated);
        }

        /// <summary>
        /// Recomputes button states and the date strings and sizes for the tracked unit, then
        /// repaints the background.
        /// </summary>
        private void RefreshControl()
        {
            SpvUnitConfigurationList spvUnitConfigurationList = this.Value as SpvUnitConfigurationList;
            // The three action buttons are usable only when the value is a list with a unit; they
            // also re-enable the buttons that getLastConfButton_Click disabled during a fetch.
            getLastConfButton.Enabled = btnTemplates.Enabled = btnSendConf.Enabled = ((spvUnitConfigurationList != null) && (spvUnitConfigurationList.Unit != null));
            if ((spvUnitConfigurationList != null) && (spvUnitConfigurationList.Unit != null))
            {
                // Uses the unit field rather than the list's Unit, relying on control_UnitChanged
                // having synced them before this runs.
                SpvSingleUnit unitToDel = unit.GetFullObject() as SpvSingleUnit;
                // A configuration counts as present when its year is after 2000 or it equals
                // NoConfDate; a date in 1999 or DateTime.MinValue counts as absent unless it
                // equals NoConfDate.
                mainConfButton.Enabled = mainConfButton.Visible = haveRecentConf = ((unitToDel != null) && ((unitToDel.RecentConfiguration.Year > 2000) || (unitToDel.RecentConfiguration == SpvSingleUnit.NoConfDate)));
                secondConfButton.Enabled = secondConfButton.Visible = haveOldConf = ((unitToDel != null) && ((unitToDel.OldConfiguration.Year > 2000) || (unitToDel.OldConfiguration == SpvSingleUnit.NoConfDate)));
                if (unitToDel != null)
                using (Graphics gControl = FxViewer.GetGraphics(this))
                {
                    Size textSize = Size.Empty;
                    // A present recent configuration shows its recording date, or the "---"
                    // placeholder for NoConfDate, plus its upload date, each measured with the
                    // same one pixel margin as in the constructor.
                    if ((unitToDel.RecentConfiguration.Year > 2000) || (unitToDel.RecentConfiguration == SpvSingleUnit.NoConfDate))
                    {
                        if (unitToDel.RecentConfiguration == SpvSingleUnit.NoConfDate)
                            stringList[StringsControl.saveDateStrDataRecent] = emptyStr;
                        else
                            stringList[StringsControl.saveDateStrDataRecent] = unitToDel.RecentConfiguration.ToString();
                        textSize = gControl.MeasureString(stringList[StringsControl.saveDateStrDataRecent],
                                                                   this.Font).ToSize();
                        textSize.Width += 1;
                        textSize.Height += 1;
                        stringSize[StringsControl.saveDateStrDataRecent] = textSize;
                        stringList[StringsControl.uploadDateStrDataRecent] = unitToDel.UploadRecentConfiguration.ToString();
                        textSize = gControl.MeasureString(stringList[StringsControl.uploadDateStrDataRecent],
                                                                   this.Font).ToSize();
                        textSize.Width += 1;
                        textSize.Height += 1;
                        stringSize[StringsControl.uploadDateStrDataRecent] = textSize;
                    }
                    else
                    {
                        // An absent configuration gets empty text and an empty size, so its column
                        // width comes from the header alone.
                        stringList[StringsControl.saveDateStrDataRecent] = string.Empty;
                        stringSize[StringsControl.saveDateStrDataRecent] = Size.Empty;
                        stringList[StringsControl.uploadDateStrDataRecent] = string.Empty;
                        stringSize[StringsControl.uploadDateStrDataRecent] = Size.Empty;
                    }
                    // Same handling as above for the old configuration column.
                    if ((unitToDel.OldConfiguration.Year > 2000) || (unitToDel.OldConfiguration == SpvSingleUnit.NoConfDate))
                    {
                        if (unitToDel.OldConfiguration == SpvSingleUnit.NoConfDate)
                            stringList[StringsControl.saveDateStrDataOld] = emptyStr;
                        else
                            stringList[StringsControl.saveDateStrDataOld] = unitToDel.OldConfiguration.ToString();
                        textSize = gControl.MeasureString(stringList[StringsControl.saveDateStrDataOld],
                                                                   this.Font).ToSize();
                        textSize.Width += 1;
                        textSize.Height += 1;
                        stringSize[StringsControl.saveDateStrDataOld] = textSize;
                        stringList[StringsControl.uploadDateStrDataOld] = unitToDel.UploadOldConfiguration.ToString();
                        textSize = gControl.MeasureString(stringList[StringsControl.uploadDateStrDataOld],
                                                                   this.Font).ToSize();
                        textSize.Width += 1;
                        textSize.Height += 1;
                        stringSize[StringsControl.uploadDateStrDataOld] = textSize;
                    }
                    else
                    {
                        stringList[StringsControl.saveDateStrDataOld] = string.Empty;
                        stringSize[StringsControl.saveDateStrDataOld] = Size.Empty;
                        stringList[StringsControl.uploadDateStrDataOld] = string.Empty;
                        stringSize[StringsControl.uploadDateStrDataOld] = Size.Empty;
                    }
                }
			}
            else
            {
                // Without a unit only the view buttons are hidden; the flags and strings keep
                // their last values.
                mainConfButton.Visible = false;
                secondConfButton.Visible = false;
            }
            // Always repaints, so every caller that changes state gets a fresh bitmap.
            PaintBackGroundControl();
		}

        /// <summary>
        /// Paints the background of the viewer.
        /// </summary>
        private void PaintBackGroundControl()
        {
            // Draws into the bitmap, not the screen; the Invalidate at the end makes the control
            // show it.
            using (Graphics g = Graphics.FromImage(this.backgroundBitmap))
            {
                g.FillRectangle(FxViewer.Skin.GetBrush(this.BackColor), this.DisplayRectangle);

                // With neither configuration present only the message is drawn, at the separation
                // offset.
                if (!haveRecentConf && !haveOldConf)
                {
                    g.DrawString(stringList[StringsControl.noDetectStr], 
                                 this.Font,
                                 Brushes.White,
                                 new PointF(FxViewer.Separation.Width, FxViewer.Separation.Height));
                }
                else
                {
                    // Holds the x coordinates of the four vertical table lines: left edge, end of
                    // the row-header column, end of the recent column and end of the old column.
                    int[] positions = new int[4];
                    positions[0] = FxViewer.Separation.Width;
                    // The row-header column is as wide as the wider of the two row titles plus one
                    // separation.
                    positions[1] = Math.Max(stringSize[StringsControl.saveDateStrTitle].Width,
                                            stringSize[StringsControl.uploadDateStrTitle].Width) + positions[0] + FxViewer.Separation.Width;
                    // Each data column is as wide as the widest of its header and two dates plus
                    // two separations.
                    positions[2] = Math.Max(stringSize[StringsControl.mainConfStr].Width,
                                            stringSize[StringsControl.saveDateStrDataRecent].Width);
                    positions[2] = Math.Max(positions[2],
                                            stringSize[StringsControl.uploadDateStrDataRecent].Width) + positions[1] + FxViewer.Separation.Width * 2;
                    positions[3] = Math.Max(stringSize[StringsControl.secondConfStr].Width,
                                            stringSize[StringsControl.saveDateStrDataOld].Width);
                    positions[3] = Math.Max(positions[3],
                                            stringSize[StringsControl.uploadDateStrDataOld].Width) + positions[2] + FxViewer.Separation.Width * 2;

                    // Shifts the table so it is centred horizontally; with a separation width of
                    // 5, title widths 60 and 70 and column contents 90 and 80, the positions are
                    // 5, 80, 180 and 270, and a 400 pixel wide control gives (400 - 10 - 265) / 2
                    // = 62, moving them to 67, 142, 242 and 332.
                    int increaseX = (this.Width - 2 * FxViewer.Separation.Width - (positions[3] - positions[0])) / 2;
                    for (int index = 0; index < positions.Length; index++)
                    {
                        positions[index] += increaseX;
                    }
                    // Centres each view button in its column within the two rows below the
                    // upload-date row.
                    mainConfButton.Location = new Point((positions[2] - positions[1] - mainConfButton.Width) / 2 + positions[1],
                                                        (FxViewer.RowHeight * 2 - mainConfButton.Height) / 2 + FxViewer.Separation.Height + FxViewer.RowHeight * 6);
                    secondConfButton.Location = new Point((positions[3] - positions[2] - secondConfButton.Width) / 2 + positions[2],
                                                          (FxViewer.RowHeight * 2 - secondConfButton.Height) / 2 + FxViewer.Separation.Height + FxViewer.RowHeight * 6); 

                    // Define the bold font.
                    using (Font fontBold = new Font(this.Font, FontStyle.Bold))
                    {
                        // Define the pen.
                        using (Pen dashedLinesPen = new Pen(Brushes.LightGray, 1))
                        {
                            // Draw the lines of the configuration table.
                            // Horizontal
                            g.DrawLine(dashedLinesPen, positions[1], FxViewer.Separation.Height, positions[3], FxViewer.Separation.Height);  // Upper line
                            // The table spans eight rows from the top separation: column headers
                            // in rows 0 to 2, recording dates in rows 2 to 4, upload dates in rows
                            // 4 to 6 and view buttons in rows 6 to 8.
                            g.DrawLine(dashedLinesPen, positions[0], FxViewer.Separation.Height + FxViewer.RowHeight * 2, positions[3], FxViewer.Separation.Height + FxViewer.RowHeight * 2);  // First header under-line
                            g.DrawLine(dashedLinesPen, positions[0], FxViewer.Separation.Height + FxViewer.RowHeight * 4, positions[3], FxViewer.Separation.Height + FxViewer.RowHeight * 4);  // Second header under-line
                            g.DrawLine(dashedLinesPen, positions[0], FxViewer.Separation.Height + FxViewer.RowHeight * 6, positions[3], FxViewer.Separation.Height + FxViewer.RowHeight * 6);  // Lower line
                            // The top and bottom lines start at the second vertical line, leaving
                            // the corners above and below the row headers open.
                            g.DrawLine(dashedLinesPen, positions[1], FxViewer.Separation.Height + FxViewer.RowHeight * 8, positions[3], FxViewer.Separation.Height + FxViewer.RowHeight * 8);  // Lower line
                            // Vertical 
                            g.DrawLine(dashedLinesPen, positions[0], FxViewer.Separation.Height + FxViewer.RowHeight * 2, positions[0], FxViewer.Separation.Height + FxViewer.RowHeight * 6);  // First vertical line
                            // The row-header column's own vertical line only spans the two data
                            // rows, while the other three span all eight rows.
                            g.DrawLine(dashedLinesPen, positions[1], FxViewer.Separation.Height, positions[1], FxViewer.Separation.Height + FxViewer.RowHeight * 8);  // Second vertical line
                            g.DrawLine(dashedLinesPen, positions[2], FxViewer.Separation.Height, positions[2], FxViewer.Separation.Height + FxViewer.RowHeight * 8);  // Third vertical line
                            g.DrawLine(dashedLinesPen, positions[3], FxViewer.Separation.Height, positions[3], FxViewer.Separation.Height + FxViewer.RowHeight * 8);  // Fourth vertical line

                            // Draw the row headers.
                            g.DrawString(stringList[StringsControl.saveDateStrTitle],
                                         this.Font,
                                         Brushes.White,
                                         new Point(positions[0] + FxViewer.Separation.Width / 2,
                                                   FxViewer.Separation.Height + FxViewer.RowHeight * 2 + (FxViewer.RowHeight * 2 - stringSize[StringsControl.saveDateStrTitle].Height) / 2));
                            // Each text is centred vertically within its two-row band using its
                            // measured height.
                            g.DrawString(stringList[StringsControl.uploadDateStrTitle],
                                         this.Font,
                                         Brushes.White,
                                         new Point(positions[0] + FxViewer.Separation.Width / 2,
                                                   FxViewer.Separation.Height + FxViewer.RowHeight * 4 + (FxViewer.RowHeight * 2 - stringSize[StringsControl.uploadDateStrTitle].Height) / 2));

                            // Draw the header names.
                            g.DrawString(stringList[StringsControl.mainConfStr],
                                         fontBold,
                                         Brushes.White,
                                         new Point(positions[1] + FxViewer.Separation.Width / 2,
                                                   FxViewer.Separation.Height + (FxViewer.RowHeight * 2 - stringSize[StringsControl.mainConfStr].Height) / 2));
                            // Column headers are drawn in bold, half a separation inside their
                            // column.
                            g.DrawString(stringList[StringsControl.secondConfStr],
                                         fontBold,
                                         Brushes.White,
                                         new Point(positions[2] + FxViewer.Separation.Width / 2,
                                                   FxViewer.Separation.Height + (FxViewer.RowHeight * 2 - stringSize[StringsControl.secondConfStr].Height) / 2));

                            // Draw saving dates
                            g.DrawString((stringList[StringsControl.saveDateStrDataRecent]),
                                         this.Font,
                                         Brushes.White,
                                         new Point((positions[2] - positions[1] - stringSize[StringsControl.saveDateStrDataRecent].Width) / 2 + positions[1],
                                                   FxViewer.Separation.Height + FxViewer.RowHeight * 2 + 
                                                   (FxViewer.RowHeight * 2 - stringSize[StringsControl.saveDateStrDataRecent].Height) / 2));
                            // Dates are centred horizontally in their column using their measured
                            // width; an empty string with an empty size draws nothing.
                            g.DrawString((stringList[StringsControl.saveDateStrDataOld]),
                                         this.Font,
                                         Brushes.White,
                                         new Point((positions[3] - positions[2] - stringSize[StringsControl.saveDateStrDataOld].Width) / 2 + positions[2],
                                                   FxViewer.Separation.Height + FxViewer.RowHeight * 2 +
                                                   (FxViewer.RowHeight * 2 - stringSize[StringsControl.saveDateStrDataOld].Height) / 2));

                            // Draw upload dates
                            g.DrawString((stringList[StringsControl.uploadDateStrDataRecent]),
                                         this.Font,
                                         Brushes.White,
                                         new Point((positions[2] - positions[1] - stringSize[StringsControl.uploadDateStrDataRecent].Width) / 2 + positions[1],
                                                   FxViewer.Separation.Height + FxViewer.RowHeight * 4 +
                                                   (FxViewer.RowHeight * 2 - stringSize[StringsControl.uploadDateStrDataRecent].Height) / 2));
                            // Upload dates go in the band starting at row 4, below the recording
                            // dates.
                            g.DrawString((stringList[StringsControl.uploadDateStrDataOld]),
                                         this.Font,
                                         Brushes.White,
                                         new Point((positions[3] - positions[2] - stringSize[StringsControl.uploadDateStrDataOld].Width) / 2 + positions[2],
                                                   FxViewer.Separation.Height + FxViewer.RowHeight * 4 +
                                                   (FxViewer.RowHeight * 2 - stringSize[StringsControl.uploadDateStrDataOld].Height) / 2));
                        }
                    }
                }
            }
            // Makes the control redraw with the new background bitmap.
            Invalidate();
        }

        #endregion Private methods

        #region Private event handlers

        /// <summary>
        /// When the list is about to change unit and its unit already differs from the tracked one,
        /// the subscriptions are dropped before the change.
        /// </summary>
        private void control_BeforeUnitChanged(object sender, EventArgs e)
        {
            SpvUnitConfigurationList spvUnitConfigurationList = this.Value as SpvUnitConfigurationList;
            if ((spvUnitConfigurationList != null) && (!object.Equals(spvUnitConfigurationList.Unit, unit)))
                RemoveListeners();
        }

        /// <summary>
        /// Starts tracking the list's unit when it is non-null and differs from the tracked one,
        /// resubscribing to its RecordUpdated event, and always refreshes the display.
        /// </summary>
        private void control_UnitChanged(object sender, EventArgs e)
        {
            SpvUnitConfigurationList spvUnitConfigurationList = this.Value as SpvUnitConfigurationList;
            if ((spvUnitConfigurationList != null) && (spvUnitConfigurationList.Unit != null) && (!object.Equals(spvUnitConfigurationList.Unit, unit)))
            {
                // Clears the old unit's subscription, and any pending fetch, before unit is
                // replaced, because RemoveListeners unsubscribes through the unit field.
                if (isListening)
                    RemoveListeners();
                unit = spvUnitConfigurationList.Unit;
                if (!isListening)
                {
                    isListening = true;
                    AddListeners();
                }
            }
            // A null unit leaves the tracked unit and its subscription unchanged, but
            // RefreshControl still hides the view buttons.
            RefreshControl();

        }
        
        /// <summary>
        /// The sender is cast to string and stored as the selected section of the shown
        /// configuration; any other sender type throws InvalidCastException.
        /// </summary>
        private void controlToDel_SelectSectionRequested(object sender, EventArgs e)
        {
            if (wrapper != null)
                wrapper.Configuration.SelectedSection = (string)sender;
        }

        /// <summary>
        /// Sets DialogResult to OK on the form of every wrapper viewer, which closes a form shown
        /// modally.
        /// </summary>
        private void controlToDel_CloseConfRequested(object sender, EventArgs e)
        {
            if (wrapper != null)
            {
                foreach (Control control in wrapper.Viewers)
                {
                    control.FindForm().DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// Lets the list request the same actions as the buttons, going through the same checks and
        /// dialogs.
        /// </summary>
        private void controlToDel_ShowMainConfRequested(object sender, EventArgs e)
        {
            mainConfButton_Click(this, EventArgs.Empty);
        }
        private void controlToDel_ShowSecondConfRequested(object sender, EventArgs e)
        {
            secondConfButton_Click(this, EventArgs.Empty);
        }
        private void control_GetNowRequested(object sender, EventArgs e)
        {
            getLastConfButton_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Any update of the tracked unit's record redraws the dates and button states.
        /// </summary>
        private void Unit_RecordUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            RefreshControl();
        }

        /// <summary>
        /// Handles only a task type 8 result for the tracked unit while a fetch is pending; other
        /// results for other units or tasks are ignored.
        /// </summary>
        private void SendRequestResultArrived(object sender, FxFramework.FxRequestResultEventArgs e)
        {
            if ((e.TaskType == 8) && object.Equals(e.Unit, unit) && (engageEvent))
            {
                // Unsubscribes right away, so each fetch handles exactly one result.
                engageEvent = false;

                ((SpvClient)FxFramework.Framework).SendRequestResultArrived -= new FxFramework.FxRequestResultEventHandler(SendRequestResultArrived);

                if (e.Exception == null)
                {
                    SpvSingleUnit unitToDel = e.Unit.GetFullObject() as SpvSingleUnit;
                    // Falls back to the unit's recent configuration date when the result carries
                    // no DateTime in ExtraData.
                    DateTime currentLastConfigurationDate = unitToDel.RecentConfiguration;
                    if ((e.ExtraData != null) && (e.ExtraData.GetType() == typeof(DateTime)))
                        currentLastConfigurationDate = (DateTime)e.ExtraData;

                    // Dates are compared as strings, so values that format identically count as
                    // the same; a fetch started with no configuration remembered DateTime.MinValue
                    // and so reports an update for any real date.
                    if (lastConfigurationDate.ToString() != currentLastConfigurationDate.ToString())
                    {
                        FxFramework.Client.ApplicationMessages.ShowMessageBox
                            ("!strMessageConfigurationUpdated", "!strClassSpvRemoteSettingsChangedEventObjectName", MessageBoxIcon.Information, MessageBoxButtons.OK);
                    }
                    else
                    {
                        FxFramework.Client.ApplicationMessages.ShowMessageBox
                            ("!strMessageAlreadyHaveLastConfiguration", "!strClassSpvRemoteSettingsChangedEventObjectName", MessageBoxIcon.Information, MessageBoxButtons.OK);
                    }
                }
                else
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox
                        (e.Exception.Message, e.Exception.InnerException, "!strErrorGettingConfiguration", MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                // Re-enables the buttons disabled when the fetch started and shows the new dates.
                RefreshControl();
            }
        }

        #endregion Private event handlers

        #region Override event handlers

        /// <summary>
        /// Starts an asynchronous fetch of the unit's latest configuration; it needs an
        /// administrator connection, and the result arrives through SendRequestResultArrived.
        /// </summary>
        private void getLastConfButton_Click(object sender, EventArgs e)
		{
			try
			{
                SpvSingleUnit unitToDel = unit.GetFullObject() as SpvSingleUnit;
                // A null unit or a unit that is not a SpvSingleUnit throws here and is reported by
                // the catch block below.
                if (unitToDel.IsAdministratorConnection())
                {
                    // Remembers the current recent date, or DateTime.MinValue when none is
                    // present, for the comparison in SendRequestResultArrived.
                    if ((unitToDel.RecentConfiguration.Year > 2000) || (unitToDel.RecentConfiguration == SpvSingleUnit.NoConfDate))
                        lastConfigurationDate = unitToDel.RecentConfiguration;
                    else
                        lastConfigurationDate = DateTime.MinValue;
                    // The flag and the subscription are set before GetConfiguration, so a result
                    // raised during the call is not missed.
                    engageEvent = true;
                    ((SpvClient)FxFramework.Framework).SendRequestResultArrived += new FxFramework.FxRequestResultEventHandler(SendRequestResultArrived);
                    // All buttons stay disabled until RefreshControl runs after the result or a
                    // failure.
                    mainConfButton.Enabled = secondConfButton.Enabled = getLastConfButton.Enabled = btnTemplates.Enabled = btnSendConf.Enabled = false;
                    ((SpvClient)FxFramework.Framework).GetConfiguration(unit);
                }
                else
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox
                        ("!strErrorNoAdminConnection", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
            }
			catch (Exception exc)
			{
                // Undoes the pending-fetch state so a later result is not handled and
                // RemoveListeners does not unsubscribe a second time.
                try
                {
                    engageEvent = false;
                    ((SpvClient)FxFramework.Framework).SendRequestResultArrived -= new FxFramework.FxRequestResultEventHandler(SendRequestResultArrived);
                }
                catch {/*No error control*/}
                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strErrorGettingConfiguration", exc, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                RefreshControl();
			}
		}

        /// <summary>
        /// With a recent configuration present, the template selection dialog opens for the unit;
        /// otherwise the template management dialog opens instead.
        /// </summary>
        private void btnTemplates_Click(object sender, EventArgs e)
        {
            // Not guarded by a try block, so a null unit or one that is not a SpvSingleUnit throws
            // to the caller.
            SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
            if ((singleUnit.RecentConfiguration.Year > 2000) || (singleUnit.RecentConfiguration == SpvSingleUnit.NoConfDate))
            {
                SpvTemplatesSelection spvTemplatesSelection = new SpvTemplatesSelection(singleUnit);
                object[] parameters = new object[] { spvTemplatesSelection };
                using (IFxForm theForm = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Dialog, parameters, null, false))
                {
                    theForm.ShowDialog();
                }
            }
            else
            {
                SpvManageTemplates manageTemplates = new SpvManageTemplates(singleUnit, FxViewerStyle.IndependentDialog);
                object[] parameters = new object[] { manageTemplates };
                using (IFxForm theForm = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Dialog, parameters, null, false))
                {
                    theForm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Opens the send-configuration dialog only over an administrator connection; otherwise an
        /// error message is shown.
        /// </summary>
        private void btnSendConf_Click(object sender, EventArgs e)
        {
            SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
            if (singleUnit.IsAdministratorConnection())
            {
                SpvSendConfSelection spvSendConfSelection = new SpvSendConfSelection(singleUnit);
                object[] parameters = new object[] { spvSendConfSelection };
                using (IFxForm theForm = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Dialog, parameters, null, false))
                {
                    theForm.ShowDialog();
                }
            }
            else
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox
                    ("!strErrorNoAdminConnection", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                return;
            }
        }

        /// <summary>
        /// Opens the configuration viewer only when a recent configuration is present; failures are
        /// only written to the trace output.
        /// </summary>
        private void mainConfButton_Click(object sender, EventArgs e)
        {
            try
            {
                SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
                if ((singleUnit.RecentConfiguration.Year > 2000) || (singleUnit.RecentConfiguration == SpvSingleUnit.NoConfDate))
                {
                    // The wrapper field is passed to the viewer right after this call, and the
                    // section and close handlers use the same field while the dialog is open.
                    CreateConfigurationWrapper(singleUnit, true);
                    // Create the viewer.
                    object[] parameters = new object[] { wrapper };
                    using (FxForm theForm = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.IndependentDialog, parameters, null, false))
                    {
                        theForm.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the main button, this does not check the old configuration date before opening
        /// the viewer; failures are only written to the trace output.
        /// </summary>
        private void secondConfButton_Click(object sender, EventArgs e)
        {
            try
            {
                SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
                CreateConfigurationWrapper(singleUnit, false);
                // Create the viewer.
                object[] parameters = new object[] { wrapper };
                using (FxForm theForm = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.IndependentDialog, parameters, null, false))
                {
                    theForm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the background bitmap at the new size and keeps the three action buttons
        /// stacked in the lower right corner.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            // OnResize can run before the constructor creates the bitmap, for example while
            // InitializeComponent sets the size.
            if (this.backgroundBitmap != null)
            {
                // A Bitmap cannot have a zero width or height, so a collapsed control keeps the
                // old image.
                if ((this.DisplayRectangle.Width > 0) && (this.DisplayRectangle.Height > 0))
                {
                    // The previous bitmap is disposed before being replaced, since each one holds
                    // GDI resources.
                    this.backgroundBitmap.Dispose();
                    this.backgroundBitmap = new Bitmap(this.DisplayRectangle.Width, this.DisplayRectangle.Height);
                    this.BackgroundImage = this.backgroundBitmap;

                    PaintBackGroundControl();
                }
            }
            // Location of the buttons in the lower right corner.
            this.getLastConfButton.Location = new System.Drawing.Point(this.Width - FxViewer.Separation.Width - this.getLastConfButton.Width,
                                          this.Height - FxViewer.Separation.Height - this.getLastConfButton.Height);
            // Each button is placed one separation above the one below it, in the order
            // getLastConfButton, btnSendConf, btnTemplates from bottom to top.
            this.btnSendConf.Location = new System.Drawing.Point(this.getLastConfButton.Left,
                                          this.getLastConfButton.Top - FxViewer.Separation.Height - this.btnSendConf.Height);
            // Uses btnSendConf's height for the gap, which matches btnTemplates because the
            // constructor gives the three buttons the same size.
            this.btnTemplates.Location = new System.Drawing.Point(this.getLastConfButton.Left,
                                          this.btnSendConf.Top - FxViewer.Separation.Height - this.btnSendConf.Height);
            base.OnResize(e);
        }
        #endregion Override event handlers
    }
}
