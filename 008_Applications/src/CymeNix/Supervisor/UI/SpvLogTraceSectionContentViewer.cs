/*
 * Shows a unit's trace log as one list line per line of a local trace file, and offers buttons to
 * export the lines to a text file, print them across pages, or ask the client to fetch fresh logs
 * from the unit. Setting Value hooks the section's unit change events. When the unit changes, the
 * viewer moves its RecordUpdated listener to the new unit and rebuilds the list. A later record
 * update rebuilds the list again only if the unit's LastTraceLogUpload differs from the date kept
 * at the last rebuild. Print and export share PrintOrExport, which walks the list from
 * lastItemIndex so that printing can resume on the next page. "Get now" disables the buttons,
 * waits on the client's request-result event and sends GetTraceLogs; the matching result
 * re-enables them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design; 
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Patrol;
using System.Reflection;
using System.IO;
using System.Text;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Content viewer that shows the trace log of a unit and lets it be refreshed, printed or exported.
	/// </summary>
	public class SpvLogTraceSectionContentViewer : FxContentViewer
	{
		#region Attributes

		private System.ComponentModel.IContainer components;
		
		private FxListView lstTraces; 

		private FxButton btnExport;

		private FxButton btnPrint;

		private FxButton btnGetNow;

		/// <summary>
		/// True while currentUnit's RecordUpdated event calls currentUnit_ObjectUpdated; only
		/// RemoveListeners clears it.
		/// </summary>
		private bool isListening = false;
			
		/// <summary>
		/// Unit whose traces are shown, compared with object.Equals to the section's Unit to detect
		/// a change.
		/// </summary>
		private FxReference currentUnit;

		/// <summary>
		/// Index of the first list item not yet printed; reset to 0 before an export and before
		/// each print job, and set by IncrementYpos when a page fills.
		/// </summary>
		private int lastItemIndex = 0;

		/// <summary>
		/// LastTraceLogUpload seen at the last rebuild; it starts at DateTime.MaxValue so it
		/// differs from any real upload time until a unit has been loaded.
		/// </summary>
		private DateTime lastDate = DateTime.MaxValue;

		/// <summary>
		/// Chooses the Get now caption in VerifyButtons and is cleared whenever the buttons are
		/// re-enabled.
		/// </summary>
		private bool isDownloadingLogs = false;

		/// <summary>
		/// True only while subscribed to SendRequestResultArrived for a pending GetTraceLogs, so a
		/// result is handled once and RemoveListeners knows to unsubscribe.
		/// </summary>
		private bool engageEvent = false;

		#endregion

		#region Constructors

		public SpvLogTraceSectionContentViewer()
			: base()
		{
			InitializeComponent();
		}

		#endregion

		#region Windows controls design

		protected override void Dispose( bool disposing ) {
			if (disposing) {
				// Unhooks from the unit's RecordUpdated so the unit stops calling into this viewer
				// once it is disposed.
				if (isListening) RemoveListeners();
				if(components != null) components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();

			this.SuspendLayout();

			btnGetNow = new FxButton ();
			btnPrint = new FxButton ();
			btnExport = new FxButton ();

			this.btnGetNow.Location = new System.Drawing.Point(0, 0);
			this.btnGetNow.Name = "btnGetNow";
			this.btnGetNow.TabIndex = 10;
			this.btnGetNow.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvLogTraceSectionGetNowCaption");
			this.btnGetNow.Size = new Size(100,24);
			this.btnGetNow.Click += new EventHandler(btnGetNow_Click);
			
			this.btnPrint.Location = new System.Drawing.Point(0, 0);
			this.btnPrint.Name = "btnPrint";
			this.btnPrint.TabIndex = 10;
			this.btnPrint.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxImageEditorToolbarSavePrintPrintCaption");
			this.btnPrint.Size = new Size(100,24);
			this.btnPrint.Click += new EventHandler(btnPrint_Click);

			this.btnExport.Location = new System.Drawing.Point(0, 0);
			this.btnExport.Name = "btnExport";
			this.btnExport.TabIndex = 10;
			this.btnExport.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxCollectionExportCaption");
			this.btnExport.Size = new Size(100,24);
			this.btnExport.Click += new EventHandler(btnExport_Click);

			this.Controls.Add (this.btnGetNow);
			this.Controls.Add (this.btnPrint);
			this.Controls.Add (this.btnExport);

			this.Name = "SpvLogTraceSectionContentViewer";
			this.Size = new System.Drawing.Size(176,56);

			this.ResumeLayout(false);
		}

		#endregion

		#region Custom properties

		/// <summary>
		/// Default 800; a width other than -1 in the property attribute replaces it and also makes
		/// WidthStyle non-resizable.
		/// </summary>
		public override int MinWidth
		{
			get
			{
				int min = 800;
				if (this.PropertyViewer.Property.FxPropertyAttribute.Width != -1) min = this.PropertyViewer.Property.FxPropertyAttribute.Width;
				return min;
			}
		}		
		
		public override CymeNix.Framework.UI.FxHeightStyle HeightStyle
		{
			get
			{
				CymeNix.Framework.UI.FxHeightStyle hs = base.HeightStyle;
				if (this.PropertyViewer.Property.FxPropertyAttribute.Height != -1) hs = Framework.UI.FxHeightStyle.NonResizable;
				return hs;
			}
		}		
		
		public override CymeNix.Framework.UI.FxWidthStyle WidthStyle
		{
			get
			{
				CymeNix.Framework.UI.FxWidthStyle ws = base.WidthStyle;
				if (this.PropertyViewer.Property.FxPropertyAttribute.Width != -1) ws = Framework.UI.FxWidthStyle.NonResizable;
				return ws;
			}
		}
		
		/// <summary>
		/// Default 110; an attribute height other than -1 replaces it and makes HeightStyle
		/// non-resizable.
		/// </summary>
		public override int MinHeight
		{
			get
			{
				int min = 110;
				if (this.PropertyViewer.Property.FxPropertyAttribute.Height != -1) min = this.PropertyViewer.Property.FxPropertyAttribute.Height;
				return min;
			}
		}		

		#endregion

		#region Accessing properties

		public override object Value 
		{
			get 
			{
				return base.Value;
			}
			set 
			{
				// Unhooks the previous section first so only the current section can trigger a
				// unit change.
				if (base.Value != null) {
					SpvLogTraceSection control = base.Value as SpvLogTraceSection;
					if (control != null) {
						control.BeforeUnitChanged -= new EventHandler(control_BeforeUnitChanged);
						control.UnitChanged -= new EventHandler(control_UnitChanged);
					}
				}
				base.Value = value;
				SpvLogTraceSection c = value as SpvLogTraceSection;
				if (c != null) {
					c.BeforeUnitChanged += new EventHandler(control_BeforeUnitChanged);
					c.UnitChanged += new EventHandler(control_UnitChanged);
				}
				// Called directly so the list is rebuilt for the new value even if no UnitChanged
				// event fires; a value that is not a SpvLogTraceSection still rebuilds for the
				// existing currentUnit.
				control_UnitChanged(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Refreshing tab

		/// <summary>
		/// Rebuilds the list, refreshes the button caption and records the upload date that
		/// currentUnit_ObjectUpdated compares against.
		/// </summary>
		private void CreateOrChangeControls() {
			this.CreateList();
			this.VerifyButtons();
			if (this.currentUnit != null) {
				SpvSingleUnit unit = this.currentUnit.GetFullObject() as SpvSingleUnit;
				if (unit != null) lastDate = unit.LastTraceLogUpload;
			}
		}

		private void CreateList() {
			// The list view and its single column are created once; later calls only clear and
			// refill it, and it is added to Controls only if it is not there yet.
			if (this.lstTraces == null) {
				this.lstTraces = new FxListView();
				this.lstTraces.AllowColumnReorder = false;
				this.lstTraces.FullRowSelect = true;
				this.lstTraces.HideSelection = true;
				this.lstTraces.MultiSelect = false;
				this.lstTraces.Name = "lstTraces";
				this.lstTraces.SmallImageList = ((FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
				this.lstTraces.LargeImageList = ((FxClientReflector)FxFramework.Client.Reflector).LargeIcons;
				this.lstTraces.View = View.List;
				FxColumnHeader ch = new FxColumnHeader();
				ch.Text = FxFramework.Framework.Translator.GetLocalizedString ("!strPropertySpvTraceLogTraceStringLabel");
				this.lstTraces.Columns.Add (ch);
			}
			this.lstTraces.Items.Clear();
			this.FillListItems();
			if (!this.Controls.Contains(this.lstTraces)) this.Controls.Add (this.lstTraces);
		}
		
		/// <summary>
		/// Adds one item per line of the unit's RemoteTraces file. Nothing is added when there is
		/// no unit, the object is not a SpvSingleUnit, or the file name is empty or missing; a
		/// missing application data folder and any read error are reported in a message box.
		/// </summary>
		private void FillListItems () {
			if (this.currentUnit!=null) {
				SpvSingleUnit unit = this.currentUnit.GetFullObject() as SpvSingleUnit;
				if (unit !=null) {
					try {
						if (System.IO.Directory.Exists (FxFramework.Framework.ApplicationDataPath)) {
							if (unit.RemoteTraces != null && !string.IsNullOrEmpty(unit.RemoteTraces.FileName)) {
								if (File.Exists(unit.RemoteTraces.FileName)) {
									using (StreamReader streamReader = new StreamReader (unit.RemoteTraces.FileName)) {
										while (!streamReader.EndOfStream) {
											string name = streamReader.ReadLine();
											FxListViewItem lvi = new FxListViewItem ();
											lvi.Text = name;
											this.lstTraces.Items.Add (lvi);
										}
									}
								}
								// Set whenever a trace file name is known, even if the file itself
								// does not exist.
								this.lstTraces.Columns[0].Width = 800;
							}
						} else FxFramework.Client.ApplicationMessages.ShowMessageBox ("!strMessageBoxErrorLoadingFileFromClient", null,
								"!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
					} catch (Exception ex) {
						FxFramework.Client.ApplicationMessages.ShowMessageBox ("!strMessageBoxErrorLoadingFileFromClient", ex, 
							"!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
					}
				}
			}
		}

		private void VerifyButtons() {
			if (this.isDownloadingLogs) {
				this.btnGetNow.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvRootDownloadingRemoteTracesCaption");
			} else {
				this.btnGetNow.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvLogTraceSectionGetNowCaption");
			}
		}

		#endregion

		#region Resize related methods

		protected override void OnResize(EventArgs e) {
			this.ResizeControls();
			base.OnResize (e);
		}
		
		/// <summary>
		/// Turns AutoSize on to let each button fit its caption, takes the widest, then turns
		/// AutoSize off and gives all three that width and a height of 24. For example, widths 70,
		/// 90 and 85 give 90 for all, each placed at x = Width - 90. Export sits at the top, Print
		/// at 26 (24 plus a 2 px gap), and Get now at the bottom above the separation margin.
		/// </summary>
		private void RecalculateButtonsSize () {
			this.btnGetNow.AutoSize = true;
			this.btnPrint.AutoSize = true;
			this.btnExport.AutoSize = true;
			int width = Math.Max (this.btnGetNow.Width, this.btnPrint.Width);
			width = Math.Max (width, this.btnExport.Width);
			this.btnGetNow.AutoSize = false;
			this.btnPrint.AutoSize = false;
			this.btnExport.AutoSize = false;
			this.btnGetNow.Width = width;
			this.btnPrint.Width = width;
			this.btnExport.Width = width;
			this.btnGetNow.Height = 24;
			this.btnPrint.Height= 24;
			this.btnExport.Height = 24;
			this.btnExport.Location = new Point (this.Width - width, 0);
			this.btnPrint.Location = new Point (this.Width - width, 26);
			this.btnGetNow.Location = new Point (this.Width - width, 
				this.Height - FxViewer.Separation.Height - this.btnGetNow.Height);
		}
		
		private void ResizeControls()
		{
			if (this.btnExport != null && this.btnPrint != null && this.btnGetNow != null) {
				this.RecalculateButtonsSize();
			}
			if (this.lstTraces != null) {
				this.lstTraces.Location = new Point (FxViewer.Separation.Width, FxViewer.Separation.Height);

				// The list spans from the left separation to the leftmost button, less a
				// separation on each side; with Width 800 and 90-wide buttons it is 710 - 2 *
				// Separation.Width wide.
				int maxPos = Math.Min (this.btnExport.Left, this.btnPrint.Left);
				maxPos = Math.Min (maxPos, this.btnGetNow.Left);
				this.lstTraces.Size = new Size (maxPos - 2 * FxViewer.Separation.Width, this.Height - 2 * FxViewer.Separation.Height);
			}
		}

		#endregion
		
		#region Control events

		/// <summary>
		/// Removes listeners only when Value, read as a SpvUnitConfigurationList, refers to a unit
		/// other than currentUnit.
		/// </summary>
		private void control_BeforeUnitChanged(object sender, EventArgs e) {
			SpvUnitConfigurationList listConfig = this.Value as SpvUnitConfigurationList;
			if (listConfig != null) {
				if (!object.Equals (listConfig.Unit, this.currentUnit)) {
					this.RemoveListeners();
				}
			}
		}

		private void control_UnitChanged(object sender, EventArgs e) {
			SpvLogTraceSection control = this.Value as SpvLogTraceSection;
			if (control != null) {
				if (control.Unit != null) {
					if (!object.Equals (control.Unit, this.currentUnit)) {
						// Listeners must come off before currentUnit is replaced, because
						// RemoveListeners unsubscribes from whatever currentUnit holds.
						if (this.isListening) this.RemoveListeners();
						this.currentUnit = control.Unit;
						if (!this.isListening) {
							this.isListening = true;
							this.AddListeners();
						}
					}
				}
			}
			// Runs for every call, even when the unit is unchanged or Value is null. It re-enables
			// the buttons and clears the downloading state, including during a pending download.
			this.CreateOrChangeControls();
			this.btnPrint.Enabled = this.btnExport.Enabled = this.btnGetNow.Enabled = true;
			this.isDownloadingLogs = false;
			this.VerifyButtons();
			this.ResizeControls();
		}


		private void currentUnit_ObjectUpdated(object sender, FxRecordUpdatedEventArgs e) {
			if (this.currentUnit != null) {
				SpvSingleUnit unit = this.currentUnit.GetFullObject() as SpvSingleUnit;
				// Rebuilding only on a changed upload date keeps unrelated record updates from
				// rereading the trace file.
				if (unit.LastTraceLogUpload != lastDate) this.CreateOrChangeControls();
			}

		}

		#endregion

		#region Print methods
		
		/// <summary>
		/// Asks for a .txt target, remembers its folder for later dialogs, then creates or
		/// overwrites the file and writes the list into it through PrintOrExport.
		/// </summary>
		private void btnExport_Click(object sender, EventArgs e) {
			SaveFileDialog saveFileDialog = new SaveFileDialog();

			saveFileDialog.AddExtension = true;
			saveFileDialog.CheckFileExists = false;
			saveFileDialog.CheckPathExists = true;
			saveFileDialog.CreatePrompt = false;
			saveFileDialog.DefaultExt = "txt";
			saveFileDialog.DereferenceLinks = true;
			saveFileDialog.Filter = FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxInputBoxTextLabel") + "|*.txt";
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.InitialDirectory = FxFramework.Framework.OpenSaveDialogPath;
			saveFileDialog.OverwritePrompt = true;
			saveFileDialog.RestoreDirectory = true;
			saveFileDialog.ShowHelp = false;
			saveFileDialog.Title =  FxFramework.Framework.Translator.GetLocalizedString("!strGeneralExportTitle");
			saveFileDialog.ValidateNames = true;
			if (saveFileDialog.ShowDialog() == DialogResult.OK) {
				FxFramework.Framework.OpenSaveDialogPath = Path.GetDirectoryName (saveFileDialog.FileName);
				using (FileStream fileStream = new FileStream (saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
					using (TextWriter writer = new StreamWriter (fileStream, Encoding.Default)) {
						// Export always starts from the first item, whatever an earlier print left
						// in lastItemIndex.
						this.lastItemIndex = 0;
						try {
							this.PrintOrExport (null, writer);
						} catch (Exception ex) {
							// The file is already created, so after a failure it keeps whatever
							// was written before the error.
							FxFramework.Client.ApplicationMessages.ShowMessageBox ("!strFailExportMessage", ex, "!strFailExportTitle",
								MessageBoxIcon.Error, MessageBoxButtons.OK);
						}
					}
				}
			}			
		}

		/// <summary>
		/// The two handlers are attached only for this job and removed once PrintDocument returns.
		/// The page handler draws one page per call and sets HasMorePages when more lines remain.
		/// </summary>
		private void btnPrint_Click(object sender, EventArgs e) {
			using (FxPrintControl printerSelector = new FxPrintControl(null)) {
                printerSelector.BeforePrintDocument += new PrintEventHandler(this.printControl_BeforePrintDocument);
				printerSelector.BeginPrintDocument += new PrintPageEventHandler(this.printControl_BeginPrintDocument);
				printerSelector.PrintDocument();
				printerSelector.BeforePrintDocument -= new PrintEventHandler(this.printControl_BeforePrintDocument);
				printerSelector.BeginPrintDocument -= new PrintPageEventHandler(this.printControl_BeginPrintDocument);
				}
		}

		private void printControl_BeforePrintDocument(object sender, PrintEventArgs e) {
			// Each print job starts again at the first item.
			this.lastItemIndex = 0;
		}
		
		/// <summary>
		/// Moves y down by inc. If the next line plus marginSpace would pass the bottom margin, it
		/// stores index as the resume point, requests another page and returns true. For example,
		/// with inc 15, marginSpace 30 and bottom 1000, y goes from 960 to 975; 975 + 30 &gt; 1000,
		/// so the page ends.
		/// </summary>
		private bool IncrementYpos (ref int y, int marginSpace, int inc, PrintPageEventArgs e, int index) {
			bool done = false;

			y = y + inc;
			if (y + marginSpace > e.MarginBounds.Bottom) {
				this.lastItemIndex = index;
				e.HasMorePages = true;
				done = true;
			}

			return done;
		}

		private void printControl_BeginPrintDocument(object sender, PrintPageEventArgs e) {
			this.PrintOrExport (e, null);
		}
		
		/// <summary>
		/// A non-null e means draw the current page; null means write plain lines to writer. Each
		/// printed page gets the report logo and a rule. Both modes add the date, unit name and
		/// last upload header only when the loop starts at item 0. An empty list produces no header
		/// and no lines.
		/// </summary>
		private void PrintOrExport(PrintPageEventArgs e, TextWriter writer) {
			Graphics g = null;
			int xPos = 0, lineSpace = 0;
			int marginSpace = 0;
			int topPosition = 0;

			if (e != null) {
				g = e.Graphics;
				xPos = e.MarginBounds.X;
				topPosition = e.MarginBounds.Y;

				// Left at zero so the measurement below fills them: lineSpace is the font height
				// of a sample string plus 1, and marginSpace is two lines.
				lineSpace = 0;
				marginSpace = 0;
				string episodeImageResPath = "\\custom\\";
				using (Bitmap bitmap = new Bitmap (FxFramework.Framework.GetResourceStream (Assembly.GetExecutingAssembly(),
					"CymeNix.Supervisor.Events.Images", "ReportLogo.png",  episodeImageResPath, true))) {
					g.DrawImage (bitmap, xPos, topPosition);
					// The rule sits 5 px below the logo, and text starts 20 px below the rule.
					topPosition = topPosition + bitmap.Height + 5;
				}
				using (Pen p = new Pen(Color.Black, 2)) {
					g.DrawLine (p, xPos, topPosition, e.MarginBounds.Right, topPosition);
				}
				topPosition = topPosition + 20;
			}

			using (Font font = new Font (FontFamily.GenericSerif,9, FontStyle.Regular)) {
				if (e != null) {
					if (lineSpace == 0) lineSpace = (int)g.MeasureString ("Measure", font).Height + 1;
					if (marginSpace == 0) marginSpace = lineSpace * 2;
				}

				for (int i = this.lastItemIndex; i < this.lstTraces.Items.Count; i++) {
					if (i == 0 && this.currentUnit != null) {
						SpvSingleUnit unit = this.currentUnit.GetFullObject() as SpvSingleUnit;
						if (e != null) {
							string str = FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxEventDateLabel") + ": " + DateTime.Now;
							g.DrawString (str, font, Brushes.Black, xPos, topPosition);
							topPosition += lineSpace;
							str = FxFramework.Framework.Translator.GetLocalizedString ("!strPropertySpvWaterMarkingDialogUnitNameLabel") + ": " + unit.Name;
							g.DrawString (str, font, Brushes.Black, xPos, topPosition);
							topPosition += lineSpace;
							str = FxFramework.Framework.Translator.GetLocalizedString ("!strPropertySpvSingleUnitLastTraceLogUploadLabel") + ": " + unit.LastTraceLogUpload;
							g.DrawString (str, font, Brushes.Black, xPos, topPosition);
							topPosition += lineSpace*2;
						} else {
							writer.WriteLine (FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxEventDateLabel") + ": " + DateTime.Now);
							writer.WriteLine (FxFramework.Framework.Translator.GetLocalizedString ("!strPropertySpvWaterMarkingDialogUnitNameLabel") + ": " + unit.Name);
							writer.WriteLine (FxFramework.Framework.Translator.GetLocalizedString ("!strPropertySpvSingleUnitLastTraceLogUploadLabel") + ": " + unit.LastTraceLogUpload);
							writer.WriteLine(string.Empty);
						}
					}
					FxListViewItem lvi = this.lstTraces.Items[i];
                    string name = lvi.Text;
					if (e != null) {
						g.DrawString (name, font, Brushes.Black, xPos, topPosition);
						// Passes the next item's index so the following page resumes after the
						// line just drawn.
						if (this.IncrementYpos (ref topPosition, marginSpace, lineSpace, e, lvi.Index + 1)) break;
					} else {
						writer.WriteLine (name);
					}
				}
			}
		}

		#endregion

		#region Get Now button

		/// <summary>
		/// Needs an administrator connection to the unit. The handler is attached before
		/// GetTraceLogs is sent so the result event is caught. The buttons stay disabled until that
		/// result arrives, or until an exception detaches the handler and restores them.
		/// </summary>
		private void btnGetNow_Click(object sender, EventArgs e) {
			try {
				if (this.currentUnit != null) {
					SpvSingleUnit unit = this.currentUnit.GetFullObject() as SpvSingleUnit;
					if (!unit.IsAdministratorConnection()) {
						FxFramework.Client.ApplicationMessages.ShowMessageBox ("!strErrorNoAdminConnection", "!strMessageBoxTitleError",
							MessageBoxIcon.Error, MessageBoxButtons.OK);
					} else {
						engageEvent = true;
						((FxClient) FxFramework.Framework).SendRequestResultArrived += new FxFramework.FxRequestResultEventHandler (this.SendRequestResultArrived);
						this.btnPrint.Enabled = this.btnExport.Enabled = this.btnGetNow.Enabled = false;
						this.isDownloadingLogs = true;
						this.VerifyButtons();
						this.ResizeControls();
						((SpvClient) FxFramework.Framework).GetTraceLogs (this.currentUnit);
					}
				}
			} catch (Exception ex) {
				try {
					engageEvent = false;
					((FxClient) FxFramework.Framework).SendRequestResultArrived -= new FxFramework.FxRequestResultEventHandler (this.SendRequestResultArrived);
				} catch {}
				FxFramework.Client.ApplicationMessages.ShowMessageBox ("!strErrorGettingTraces", ex, "!strMessageBoxTitleError",
					MessageBoxIcon.Error, MessageBoxButtons.OK);
				this.btnPrint.Enabled = this.btnExport.Enabled = this.btnGetNow.Enabled = true;
				this.isDownloadingLogs = false;
				this.VerifyButtons();
				this.ResizeControls();
			}
		}

		private void SendRequestResultArrived(object sender, FxFramework.FxRequestResultEventArgs e) {
			// Ignores results for other tasks or units, and any result when no request is pending.
			// The list is not reloaded here; it refreshes through currentUnit_ObjectUpdated if the
			// unit's LastTraceLogUpload changes.
			if (e.TaskType == SpvTask.GetTraceLogs && object.Equals (e.Unit, this.currentUnit) && this.engageEvent) {
				this.engageEvent = false;
				((FxClient) FxFramework.Framework).SendRequestResultArrived -= new FxFramework.FxRequestResultEventHandler (this.SendRequestResultArrived);
				if (e.Exception == null) {
					FxFramework.Client.ApplicationMessages.ShowMessageBox ("!strMessageUploadLogsOK", "", 
						MessageBoxIcon.Information, MessageBoxButtons.OK);
				} else {
					FxFramework.Client.ApplicationMessages.ShowMessageBox (e.Exception.Message, e.Exception.InnerException, "!strErrorGettingTraces",
						MessageBoxIcon.Error, MessageBoxButtons.OK);
					
				}
				this.btnPrint.Enabled = this.btnExport.Enabled = this.btnGetNow.Enabled = true;
				this.isDownloadingLogs = false;
				this.VerifyButtons();
				this.ResizeControls();
			}
		}

		#endregion
		
		#region Custom paints
		
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);
		}
			
		#endregion

		#region Listeners
		
		private void AddListeners() {
			if (this.currentUnit != null) {
				this.currentUnit.RecordUpdated += new FxRecordUpdatedEventHandler (this.currentUnit_ObjectUpdated);
			}
		}

		/// <summary>
		/// Also drops a pending Get now subscription, and clears isListening even when there is no
		/// current unit.
		/// </summary>
		private void RemoveListeners() {
			if (this.currentUnit != null) {
				this.currentUnit.RecordUpdated -= new FxRecordUpdatedEventHandler (this.currentUnit_ObjectUpdated);
			}
			if (this.engageEvent) {
				try {
					this.engageEvent = false;
					((FxClient) FxFramework.Framework).SendRequestResultArrived -= new FxFramework.FxRequestResultEventHandler (this.SendRequestResultArrived);
				} catch {}
			}
			this.isListening = false;
		}

		#endregion

	}
}
