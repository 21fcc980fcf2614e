/*
 * Displays an SpvUpgrades value as a checkable list of update versions, showing model, source and
 * target version, criticality, date, download state and progress, and lets the user request
 * downloads or load an upgrade list from a file. Assigning Value moves the event subscriptions to
 * the new upgrades object and calls control_UpgradesChanged, which either updates the existing
 * rows in place or rebuilds them, then repositions the controls and refreshes the download button.
 * OnPaint draws the info icon, the messages and the list's version and date around the child
 * controls. Loading from disk uses SpvClient's Begin/End pair, and UpgradeEnded brings completion
 * back to the framework thread. The check handlers keep rows that share a FileName in step and
 * stop rows that are downloaded or downloading from being changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Configuration;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.Reflection;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.WinUI
{
	#region SpvUpgradesContentViewer class
    
	/// <summary>
	///    Visualizador de propiedades compuesto para la descarga de actualizaciones
	/// </summary>
	class SpvUpgradesContentViewer: FxContentViewer
	{
		#region private fields
		
		/// <summary>
		/// Container released in Dispose together with the info image.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private FxListView versionList;
		private FxButton downloadButton;
		private FxButton fromDiskButton;
		private FxButton closeButton;
        /// <summary>
        /// Icon read from an embedded resource, drawn at the top-left corner by OnPaint and
        /// disposed in Dispose.
        /// </summary>
        private Image infoButton;
        private string infoMessage;
        private string versionMessage;
        private string creationDateMessage;
        private string alertMessage;
        private string upgradesFromDiskMessage;
        /// <summary>
        /// Height of the info banner. The version line is painted at y=50, the creation date at
        /// y=70, and a filled list starts at 50+2*20=90.
        /// </summary>
        private int infoTextHeight = 50;
		/// <summary>
		/// Height of one text row. It is also the horizontal padding added to the measured caption
		/// width when the buttons are sized.
		/// </summary>
		private int textHeight = 20;
        /// <summary>
        /// Measured width of the from-disk message plus 10 pixels. It is the x position of
        /// fromDiskButton, so the button sits just right of that text.
        /// </summary>
        private int upgradesFromDiskMessageWidth;
		/// <summary>
		/// Version of the upgrade list the rows were last built from. It starts at -1, and any
		/// mismatch with the current Version makes control_UpgradesChanged rebuild the rows instead
		/// of updating them.
		/// </summary>
		private int lastVersionFile = -1;
		/// <summary>
		/// Comparer installed as the list's sorter. Column clicks change its column and direction.
		/// </summary>
		private SpvStringComparer itemSorter;
        /// <summary>
        /// Reentrancy guard for versionList_ItemCheck. Setting Checked on sibling rows inside that
        /// handler raises ItemCheck again.
        /// </summary>
        private bool isChecking;

		#endregion
		#region constructor && destructor
		
		public SpvUpgradesContentViewer()
		{
			// Must run first because it creates versionList and the buttons that the lines below
			// use.
			InitializeComponent();
            itemSorter = new SpvStringComparer();
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.BackColor = FxViewer.Skin.GetBackColor(FxControlStyles.Control);
            string nameSpace = "\\Images\\";
            this.infoButton = new Bitmap(FxFramework.Framework.GetResourceStream(Assembly.GetExecutingAssembly(),"CymeNix.Supervisor.WinUI.ContentViewers.Images","SpvInformation.png",nameSpace,false));
			
            this.infoMessage = FxFramework.Framework.Translator.GetLocalizedString("!strMessageInfoDownloadUpgrades");
			this.versionMessage = FxFramework.Framework.Translator.GetLocalizedString("!strMessageInfoUpgradesVersion");
			this.creationDateMessage = FxFramework.Framework.Translator.GetLocalizedString("!strMessageInfoUpgradesCreationDate");
			this.alertMessage = FxFramework.Framework.Translator.GetLocalizedString("!strMessageUpgradesListEmpty");
			this.upgradesFromDiskMessage = FxFramework.Framework.Translator.GetLocalizedString("!strMessageUpgradesListFromDisk");
			// The columns must exist before any rows are added, because control_UpgradesChanged
			// fills sub-items 0 to 6 in this column order.
			BuildVersionList();
			
            // Each button gets at least FxViewer.ButtonSize, widened to its caption width plus 20
            // and its caption height plus 10. For example, a 95-pixel caption with a 100-pixel
            // default gives a width of max(100, 115) = 115.
            using (Graphics gr = FxViewer.GetGraphics(this))
				{
					Size buttonSize;
					
					buttonSize = gr.MeasureString(downloadButton.Text,downloadButton.Font).ToSize();
					downloadButton.Size = new Size(Math.Max(FxViewer.ButtonSize.Width,buttonSize.Width + this.textHeight),Math.Max(FxViewer.ButtonSize.Height,buttonSize.Height + 10));
					buttonSize = gr.MeasureString(fromDiskButton.Text,fromDiskButton.Font).ToSize();
					fromDiskButton.Size = new Size(Math.Max(FxViewer.ButtonSize.Width,buttonSize.Width + this.textHeight),Math.Max(FxViewer.ButtonSize.Height,buttonSize.Height + 10));
					buttonSize = gr.MeasureString(closeButton.Text,closeButton.Font).ToSize();
					closeButton.Size = new Size(Math.Max(FxViewer.ButtonSize.Width,buttonSize.Width + this.textHeight),Math.Max(FxViewer.ButtonSize.Height,buttonSize.Height + 10));
					this.upgradesFromDiskMessageWidth = (int)gr.MeasureString(this.upgradesFromDiskMessage,this.Font).Width +10;
				}
			
			// Loading from disk is offered only when the client runs on the machine named as the
			// server.
			if(((FxFramework)FxFramework.Client).ComputerName!=FxFramework.Client.ComputerServerName)
			{
				fromDiskButton.Visible=false;
			}
			// The initial sort uses column 3, the critical or normal state.
			itemSorter.ColumnIndex=3;
			versionList.ListViewItemSorter = itemSorter;
		}

		#endregion
		#region implementation of interface or abstract methods
		
		/// <summary>
		/// Releases the bitmap and the components container only on explicit disposal, then lets
		/// the base class dispose the child controls it owns.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.infoButton != null)
				{
                    this.infoButton.Dispose();
				}
				
                if(components != null)
				{
                    components.Dispose();
				}
			}
			
            base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the list and the three buttons at placeholder positions.
		/// RecalculateControlBounds later sets their real layout.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.versionList = new CymeNix.Framework.WinUI.FxListView();
            this.downloadButton = new CymeNix.Framework.WinUI.FxButton();
            this.fromDiskButton = new CymeNix.Framework.WinUI.FxButton();
            this.closeButton = new CymeNix.Framework.WinUI.FxButton();
            this.SuspendLayout();

            this.versionList.CheckBoxes = true;
            this.versionList.AllowColumnReorder = true;
            this.versionList.Dock = System.Windows.Forms.DockStyle.None;
            this.versionList.FullRowSelect = true;
            this.versionList.HideSelection = true;
            this.versionList.Location = new System.Drawing.Point(0, 0);
            this.versionList.MultiSelect = false;
            this.versionList.Name = "alertList";
            this.versionList.Size = new System.Drawing.Size(160, 150);
            this.versionList.TabIndex = 2;
            this.versionList.View = System.Windows.Forms.View.Details;
            this.versionList.SmallImageList = ((FxClientReflector)((FxFramework)FxFramework.Client).Reflector).SmallIcons;
            this.versionList.LargeImageList = ((FxClientReflector)((FxFramework)FxFramework.Client).Reflector).LargeIcons;
            this.versionList.CancelItemCheck +=new System.ComponentModel.CancelEventHandler(this.versionList_CancelItemCheck);
            this.versionList.ItemCheck +=new ItemCheckEventHandler(this.versionList_ItemCheck);
            this.versionList.ColumnClick +=new ColumnClickEventHandler(this.versionList_ColumnClick);
            
			this.fromDiskButton.Name = "fromDiskButton";
            this.fromDiskButton.Location = new System.Drawing.Point(0, 0);
            this.fromDiskButton.TabIndex = 10;
            this.fromDiskButton.Text = FxFramework.Framework.Translator.GetLocalizedString("!strButtonTextGetUpgradesFromDisk");
            this.fromDiskButton.Size = new System.Drawing.Size(100, 30);
            this.fromDiskButton.Enabled = true;
            this.fromDiskButton.Click += new System.EventHandler(this.fromDiskButton_Click);

			this.closeButton.Name = "closeButton";
            this.closeButton.Location = new System.Drawing.Point(0, 0);
            this.closeButton.TabIndex = 10;
            this.closeButton.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxFormToolBarControlsCloseCaption");
            this.closeButton.Size = new System.Drawing.Size(100, 30);
            this.closeButton.Enabled = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);

			this.downloadButton.Name = "downloadButton";
            this.downloadButton.Location = new System.Drawing.Point(0, 0);
            this.downloadButton.TabIndex = 10;
            this.downloadButton.Text = FxFramework.Framework.Translator.GetLocalizedString("!strButtonTextDownload");
            this.downloadButton.Size = new System.Drawing.Size(100, 30);
            this.downloadButton.Enabled = true;
            this.downloadButton.Click +=new System.EventHandler(this.downloadButton_Click);
			
            this.Controls.Add(this.versionList);
			this.Controls.Add(this.downloadButton);
			this.Controls.Add(this.fromDiskButton);
			this.Controls.Add(this.closeButton);
			this.Name = "SpvUpgradesContentViewer";
            this.Size = new System.Drawing.Size(176, 56);
            this.ResumeLayout(false);
		}
		
		/// <summary>
		/// An attribute Width of -1 means none was given, so the default text width is used.
		/// Otherwise the attribute's width is the minimum.
		/// </summary>
		public override int MinWidth
		{
			get
			{
			    int minWidth = FxViewer.TextSize.Width;

			    if(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width!=-1)
				{
				    minWidth = ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width;
				}

			    return minWidth;
			}
		}

        /// <summary>
        /// Becomes Fixed only when the property attribute declares a Height other than -1.
        /// </summary>
        public override FxHeightStyle HeightStyle
		{
			get
			{
			    FxHeightStyle heightStyle = base.HeightStyle;

			    if(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height!=-1)
				{
				    heightStyle = FxHeightStyle.Fixed;
				}

			    return heightStyle;
			}
		}

        /// <summary>
        /// Becomes Fixed only when the property attribute declares a Width other than -1.
        /// </summary>
        public override FxWidthStyle WidthStyle
		{
			get
			{
			    FxWidthStyle widthStyle = base.WidthStyle;

			    if(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width!=-1)
				{
				    widthStyle = FxWidthStyle.Fixed;
				}

			    return widthStyle;
			}
		}

		/// <summary>
		/// Falls back to the default text height unless the attribute gives a Height other than -1.
		/// </summary>
		public override int MinHeight
		{
			get
			{
			    int minHeight = FxViewer.TextSize.Height;

			    if(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height!=-1)
				{
				    minHeight = ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height;
				}

			    return minHeight;

			}
		}
		
		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// Unsubscribes from the previous upgrades object so its events stop refreshing
				// this viewer. Removal works with a new delegate because delegates compare equal
				// by target and method.
				if(base.Value!=null)
				{
					SpvUpgrades spvUpgrades = base.Value as SpvUpgrades;
					if(spvUpgrades!=null)
					{
						spvUpgrades.UpdateVersionListChanged -=new EventHandler(control_UpgradesChanged);
						spvUpgrades.GetUpgradesFromDiskRequested -=new EventHandler(control_GetUpgradesFromDiskRequested);
					}
				}
				base.Value = value;
				SpvUpgrades newSpvUpgrades = value as SpvUpgrades;
				// Subscribes only when the new object already has an UpdateVersionList. An object
				// whose list is still null at this point receives no handlers.
				if(newSpvUpgrades!=null)
					if(newSpvUpgrades.UpdateVersionList!=null)
					{
						newSpvUpgrades.UpdateVersionListChanged +=new EventHandler(control_UpgradesChanged);
						newSpvUpgrades.GetUpgradesFromDiskRequested +=new EventHandler(control_GetUpgradesFromDiskRequested);		
					}
				// Refreshes the rows and the layout at once, even when the new value is null or
				// not an SpvUpgrades.
				control_UpgradesChanged(this,EventArgs.Empty);
				Invalidate();
			}
		}
		
		/// <summary>
		/// Chooses between two layouts. isModified stays true unless the value has a non-empty
		/// version list.
		/// </summary>
		private void RecalculateControlBounds()
		{
			bool isModified = true;
			SpvUpgrades spvUpgrades = base.Value as SpvUpgrades;
			if(spvUpgrades!=null)
				if(spvUpgrades.UpdateVersionList!=null)
					if(spvUpgrades.UpdateVersionList.UpdateVersionList!=null)
						if(spvUpgrades.UpdateVersionList.UpdateVersionList.Count>0)
							isModified = false;
			
			if(isModified)
			{ 
				// Empty layout: the download button is hidden and a 60-pixel list sits at y=40,
				// leaving room above it for the painted info text.
				downloadButton.Visible=false;
                fromDiskButton.Location = new Point(upgradesFromDiskMessageWidth, this.Height - 40);
				versionList.Bounds = new Rectangle(0,this.textHeight + this.textHeight,this.Width,60);
			}
			else
			{
                // Filled layout: the list starts at y=90 and is 315 pixels tall, and the download
                // button sits 10 pixels below the list's bottom edge.
                downloadButton.Visible=true;
                downloadButton.Location = new Point(0,versionList.Bottom + 10);
                fromDiskButton.Location = new Point(upgradesFromDiskMessageWidth, this.Height - 40);
                versionList.Bounds = new Rectangle(0,this.infoTextHeight + this.textHeight*2,this.Width,315);
			}
			// The close button stays in the bottom-right corner, inset by FxViewer.Separation, so
			// it moves on every resize.
			closeButton.Location = new Point(Width - FxViewer.Separation.Width - closeButton.Width,Height - FxViewer.Separation.Height - closeButton.Height);
		}

		/// <summary>
		/// Adds seven localized columns: model, from, to, state, date, download state and progress.
		/// Every column width starts at -2, and control_UpgradesChanged later resets the widths.
		/// </summary>
		private void BuildVersionList()
		{
			FxColumnHeader header;

			header = new FxColumnHeader();
		    header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvSingleUnitModelLabel");
			versionList.Columns.Add(header);
			
			header = new FxColumnHeader();
		    header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextHeaderVersionFrom");
			versionList.Columns.Add(header);
			
			header = new FxColumnHeader();
		    header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextHeaderVersionTo");
			versionList.Columns.Add(header);
			
			header = new FxColumnHeader();
		    header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextHeaderVersionState");
			versionList.Columns.Add(header);
			
			header = new FxColumnHeader();
		    header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextHeaderVersionDate");
			versionList.Columns.Add(header);
			
			header = new FxColumnHeader();
			header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextHeaderDownloadState");
			versionList.Columns.Add(header);
			
			header = new FxColumnHeader();
			header.Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextHeaderDownloadProgress");
			versionList.Columns.Add(header);
			
			foreach (FxColumnHeader item in versionList.Columns)
			{
				item.Width = -2;
			}
		}
		
		/// <summary>
		/// Only a fully Checked row enables the button. Indeterminate rows, which mark downloaded,
		/// downloading or already requested versions, do not count.
		/// </summary>
		private void RefreshDownloadButtonState()
		{
			bool isAnyChecked = false;
			foreach (FxListViewItem item in versionList.Items)
			{
				if(item.Checked==CheckState.Checked)
				{
					isAnyChecked = true;
					break;
				}
			}
			downloadButton.Enabled = isAnyChecked;
		}
		
		/// <summary>
		/// The sender carries the file path as a string. No completion callback is passed, so
		/// unlike fromDiskButton_Click nothing here calls EndDownloadUpgradeListFromDisk.
		/// </summary>
		private void control_GetUpgradesFromDiskRequested(object sender, EventArgs e)
		{
			string fileDir = sender as string;
			SpvClient client = FxFramework.Client as SpvClient;
			client.BeginDownloadUpgradeListFromDisk(fileDir,null,null);
		}

		/// <summary>
		/// Runs when the value is assigned and whenever the upgrades object reports a changed
		/// version list. In both cases it ends by repositioning the controls and refreshing the
		/// download button.
		/// </summary>
		private void control_UpgradesChanged(object sender, EventArgs e)
		{
			
			SpvUpgrades spvUpgrades = base.Value as SpvUpgrades;
			if(spvUpgrades!=null)
				if(spvUpgrades.UpdateVersionList!=null)
			{
				// Stays true only if every version has IsFileDownload. It decides whether the
				// progress column is hidden.
				bool isDownloaded = true;
				
				// una sola condicion: el else (rehacer la lista) es de todas, no solo de la ultima
				if(versionList.Items!=null && versionList.Items.Count>0
					&& versionList.Items.Count==spvUpgrades.UpdateVersionList.UpdateVersionList.Count
					&& this.lastVersionFile == spvUpgrades.UpdateVersionList.Version)
				{
					// In-place update: each version finds its row by Id and rewrites all seven
					// sub-items. Checks that the user made on rows that are not downloading are
					// kept.
					foreach (SpvUpdateVersion updateversion in spvUpgrades.UpdateVersionList.UpdateVersionList)
					{
						foreach (FxListViewItem updateversionItem in versionList.Items)
						{
							if(((SpvUpdateVersion)updateversionItem.Tag).Id == updateversion.Id)
							{
								updateversionItem.SubItems[0].Text = updateversion.Model;
								updateversionItem.SubItems[1].Text = updateversion.VersionFrom.ToString();
								updateversionItem.SubItems[2].Text = updateversion.VersionTo.ToString();
								if(updateversion.IsCritical)
								{
									updateversionItem.SubItems[3].Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextCriticalVersion");
								}
								else
								{
									updateversionItem.SubItems[3].Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextCriticalNormalVersion");
								}
								updateversionItem.SubItems[4].Text = updateversion.CreationTime.ToShortDateString();
								if(updateversion.IsFileDownload)
								{
									updateversionItem.SubItems[5].Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextFileIsDownload");
								}
								else
								{
									// Any version not yet downloaded means the progress column
									// must stay visible.
									isDownloaded=false;
									if(updateversion.IsDownloadingFile)
									{
									  updateversionItem.SubItems[5].Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvRootDownloadingVersionCaption");
									}
									else
									{
									  updateversionItem.SubItems[5].Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextFileNoDownload");
									}
								}
								if(updateversion.IsFileDownload)
								{
									updateversionItem.SubItems[6].Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextFileIsDownload");
									// Indeterminate marks the row as locked.
									// versionList_CancelItemCheck refuses changes to it, and the
									// download button ignores it.
									updateversionItem.Checked = CheckState.Indeterminate; 
								}
								else
								{
									if(updateversion.IsDownloadingFile)
									{
										// Progress text is the localized prefix followed by the
										// percentage, for example DownloadProgress 40 gives the
										// prefix plus "40%".
										updateversionItem.SubItems[6].Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextFileDownloadProgress") + updateversion.DownloadProgress.ToString() + "%";
										updateversionItem.Checked = CheckState.Indeterminate; 
									}
									else
									{
										if(updateversion.DownloadError)
										{
											updateversionItem.SubItems[6].Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextUpgradeDownloadError");
										}
										else
										{
											updateversionItem.SubItems[6].Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextCheckDownload");
										}
									}
								}
								// Replaces the tag with the new version object so the check and
								// download handlers read its current flags.
								updateversionItem.Tag = updateversion; 
								break;
							}
						}
					}
				}
				else
				{
					// Full rebuild used when the row count, the list Version or the presence of
					// rows differs. The rows are built in the same sub-item order as the in-place
					// branch.
					versionList.Items.Clear();
					foreach (SpvUpdateVersion updateversion in spvUpgrades.UpdateVersionList.UpdateVersionList)
					{
						FxListViewItem itemVersionList;
						
						itemVersionList = new FxListViewItem();
						itemVersionList.Tag = updateversion;
						itemVersionList.Text = updateversion.Model;
						itemVersionList.SubItems.Add(updateversion.VersionFrom.ToString());
						itemVersionList.SubItems.Add(updateversion.VersionTo.ToString());
						if(updateversion.IsCritical)
						{
							itemVersionList.SubItems.Add(FxFramework.Framework.Translator.GetLocalizedString("!strTextCriticalVersion"));
						}
						else
						{
							itemVersionList.SubItems.Add(FxFramework.Framework.Translator.GetLocalizedString("!strTextCriticalNormalVersion"));
						}
						itemVersionList.SubItems.Add(updateversion.CreationTime.ToShortDateString());
						if(updateversion.IsFileDownload)
						{
							itemVersionList.SubItems.Add(FxFramework.Framework.Translator.GetLocalizedString("!strTextFileIsDownload"));
						}
						else
						{
							isDownloaded=false;
						    if(updateversion.IsDownloadingFile)
							{
							  itemVersionList.SubItems.Add(FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvRootDownloadingVersionCaption"));
							}
							else
							{
							  itemVersionList.SubItems.Add(FxFramework.Framework.Translator.GetLocalizedString("!strTextFileNoDownload")); 
							}
						}
						if(updateversion.IsFileDownload)
						{
						  itemVersionList.SubItems.Add(FxFramework.Framework.Translator.GetLocalizedString("!strTextFileIsDownload"));
							itemVersionList.Checked = CheckState.Indeterminate; 
						}
						else
						{
							if(updateversion.IsDownloadingFile)
							{
								itemVersionList.SubItems.Add(FxFramework.Framework.Translator.GetLocalizedString("!strTextFileDownloadProgress") + updateversion.DownloadProgress.ToString() + "%");
								itemVersionList.Checked = CheckState.Indeterminate; 
							}
							else
							{
								if(updateversion.DownloadError)
								{
									itemVersionList.SubItems.Add(FxFramework.Framework.Translator.GetLocalizedString("!strTextUpgradeDownloadError"));
								}
								else
								{
									itemVersionList.SubItems.Add(FxFramework.Framework.Translator.GetLocalizedString("!strTextCheckDownload"));
								}
							}
						}
						versionList.Items.Add(itemVersionList);
					}
				    // Records which list version the rows now reflect, so the next matching
				    // notification takes the in-place path.
				    this.lastVersionFile = spvUpgrades.UpdateVersionList.Version; 
				}
				// Every column gets width -1, except that the last, progress, column gets width 0
				// when all versions are downloaded. For example, three downloaded versions hide
				// the progress column.
				foreach (FxColumnHeader item in versionList.Columns)
				{
					if(item!= versionList.Columns[versionList.Columns.Count-1] || isDownloaded!=true)
						item.Width = -1;
					else
					{
				        if(isDownloaded)
					      versionList.Columns[versionList.Columns.Count-1].Width = 0;
					}
				}
			}
			// Runs even when there is no value, so the empty layout is applied.
			RecalculateControlBounds();
			RefreshDownloadButtonState();
		}

		/// <summary>
		/// Opens a file picker filtered on the UpdateVersionsFileName app setting, which serves as
		/// both the filter text and the pattern, and starts an asynchronous load. Failures when
		/// opening the dialog or starting the load are shown in a message box.
		/// </summary>
		private void fromDiskButton_Click(object sender, EventArgs e)
		{
			try
			{
                using (OpenFileDialog fileDialog = new OpenFileDialog())
				{
                    fileDialog.Filter = ConfigurationManager.AppSettings["UpdateVersionsFileName"] + "|" + ConfigurationManager.AppSettings["UpdateVersionsFileName"];
                    fileDialog.ReadOnlyChecked = true;
                    fileDialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strButtonTextGetUpgradesFromDisk");
					if(fileDialog.ShowDialog()==DialogResult.OK)
					{
						SpvClient client = FxFramework.Client as SpvClient;
					    client.BeginDownloadUpgradeListFromDisk(fileDialog.FileName,new AsyncCallback(this.UpgradeEnded),null);
					}
				}
			}
			catch (Exception ex)
			{
                ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(ex.Message,"!strMessageBoxErrorGettingUpgrades",MessageBoxIcon.Hand,MessageBoxButtons.OK, 0);
			}
		}
		
		/// <summary>
		/// The async callback may arrive on another thread. In that case it reposts itself through
		/// BeginInvoke and runs again on the framework thread, where EndDownloadUpgradeListFromDisk
		/// raises any error from the load for display.
		/// </summary>
		private void UpgradeEnded(IAsyncResult result)
		{
			if(!((FxFramework)FxFramework.Client).IsFxThread)
			{
				((FxFramework)FxFramework.Client).BeginInvoke(new AsyncCallback(this.UpgradeEnded),new object[]{result});
			}
			else
			{
				try
				{
					SpvClient client = FxFramework.Client as SpvClient;
					client.EndDownloadUpgradeListFromDisk(result);
				}
				catch (Exception ex)
				{
                   ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(ex.Message,"!strMessageBoxErrorGettingUpgrades",MessageBoxIcon.Hand,MessageBoxButtons.OK, 0);
				}
			}
		}

		/// <summary>
		/// Requests each checked version's file once, since several versions can share one
		/// FileName. Each checked row then becomes Indeterminate, even if nothing was requested for
		/// it. After that no row is Checked, so the refresh disables the button.
		/// </summary>
		private void downloadButton_Click(object sender, EventArgs e)
		{
			try
			{
				SpvUpgrades spvUpgrades = base.Value as SpvUpgrades;
				if(spvUpgrades!=null)
				{
					System.Collections.ArrayList downloadedList = new System.Collections.ArrayList();
					foreach (FxListViewItem item in versionList.Items)
					{
						if(item.Checked==CheckState.Checked)
						{
							SpvUpdateVersion updateVersion = item.Tag as SpvUpdateVersion;
							if(updateVersion!=null)
							{
								if(!updateVersion.IsFileDownload && !downloadedList.Contains(updateVersion.FileName))
								{
									SpvClient client = FxFramework.Client as SpvClient;
									client.DownloadUpgradeFile(updateVersion);
									downloadedList.Add(updateVersion.FileName);
								}
							}
							item.Checked=CheckState.Indeterminate;
						}
					}
				}
				RefreshDownloadButtonState();
			}
			catch (Exception ex)
			{
				((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox("!strErrorRequestingDownloadUpgrade",ex,"!strMessageBoxTitleError",MessageBoxIcon.Hand,MessageBoxButtons.OK, 0);
			}
		}

		/// <summary>
		/// Flips the direction on each click, so the first click and any click after a descending
		/// sort give ascending. The comparer is updated before Sorting is assigned, so a sort
		/// started by that assignment uses the new column and direction.
		/// </summary>
		private void versionList_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			bool ascending = (versionList.Sorting != SortOrder.Ascending);
			this.itemSorter.Ascending = ascending;
			this.itemSorter.ColumnIndex = e.Column;
			if(ascending)
			{
				versionList.Sorting = SortOrder.Ascending;
			}
			else
			{
				versionList.Sorting = SortOrder.Descending;
			}
		}
		
		/// <summary>
		/// Copies the new check state to every row with the same FileName, because one download
		/// serves all of them. Nothing is copied when the clicked version is already downloaded or
		/// downloading.
		/// </summary>
		private void versionList_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if(!this.isChecking)
			{
				this.isChecking=true;
				FxListViewItem item = versionList.Items[e.Index] as FxListViewItem;
				SpvUpdateVersion itemUpdateVersion = item.Tag as SpvUpdateVersion;
				foreach (FxListViewItem checkItem in versionList.Items)
				{
					SpvUpdateVersion version = checkItem.Tag as SpvUpdateVersion;
					if(version.FileName == itemUpdateVersion.FileName)
						if(!itemUpdateVersion.IsDownloadingFile && !itemUpdateVersion.IsFileDownload)
					{
						checkItem.Checked = e.NewValue;
					}
				}
				// Runs while the guard is still set, after the sibling rows are updated, so the
				// button reflects the whole group.
				this.RefreshDownloadButtonState();
				this.isChecking=false;
			}
		}

		/// <summary>
		/// The sender is the row itself. A Checked or Indeterminate row whose version is downloaded
		/// or downloading cannot change its check state.
		/// </summary>
		private void versionList_CancelItemCheck(object sender, CancelEventArgs e)
		{
			SpvUpgrades spvUpgrades = base.Value as SpvUpgrades;
			if(spvUpgrades!=null)
			{
				FxListViewItem item = sender as FxListViewItem;
				if(item.Checked==CheckState.Checked || item.Checked==CheckState.Indeterminate)
				{
					SpvUpdateVersion itemUpdateVersion = item.Tag as SpvUpdateVersion;
					if(itemUpdateVersion!=null)
					{
						if(itemUpdateVersion.IsFileDownload || itemUpdateVersion.IsDownloadingFile)
						{
						    e.Cancel=true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Closes the hosting form with OK through the property viewer's container.
		/// </summary>
		private void closeButton_Click(object sender, EventArgs e)
		{
			((IFxViewer)this.PropertyViewer).ContainerForm.Close(DialogResult.OK);
		}
		
		/// <summary>
		/// Paints the text around the child controls: the info message right of the icon within the
		/// 50-pixel banner, then the version and creation date lines, and an alert below the
		/// download button when LastError is set. Without a list, the alert goes 20 pixels below
		/// the list instead.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
            e.Graphics.DrawImage(infoButton,0,0);
            e.Graphics.DrawString(this.infoMessage,this.Font,Brushes.White,new Rectangle(infoButton.Width+10,0,this.Width-infoButton.Width-10,infoTextHeight));
			SpvUpgrades spvUpgrades = base.Value as SpvUpgrades;
			if(spvUpgrades!=null)
				if(spvUpgrades.UpdateVersionList!=null)
			{
				e.Graphics.DrawString(this.versionMessage + spvUpgrades.UpdateVersionList.Version.ToString(),this.Font,Brushes.White,new Rectangle(0,this.infoTextHeight,this.Width,this.textHeight));
				e.Graphics.DrawString(this.creationDateMessage + spvUpgrades.UpdateVersionList.CreationDate.ToShortDateString(),this.Font,Brushes.White,new Rectangle(0,this.infoTextHeight + this.textHeight,this.Width,this.textHeight));
				if(spvUpgrades.LastError!=null)
				{
					e.Graphics.DrawString(this.alertMessage,this.Font,Brushes.DarkRed,new Rectangle(0,this.downloadButton.Bottom+FxViewer.Separation.Height,this.Width,this.textHeight));
				}
			}
			else
			{
                e.Graphics.DrawString(this.alertMessage,this.Font,Brushes.DarkRed,new Rectangle(0,this.versionList.Bottom+this.textHeight,this.Width,this.textHeight));
			}
			// Separator 60 pixels above the bottom edge. Below it, the from-disk message is
			// painted 35 pixels above the bottom, to the left of fromDiskButton, which sits 40
			// pixels above the bottom.
			e.Graphics.DrawLine(Pens.White,0,Height - 60,Width,Height - 60);
			e.Graphics.DrawString(this.upgradesFromDiskMessage,this.Font,Brushes.White,new Rectangle(0,this.Height-35,this.Width-fromDiskButton.Width-20,this.textHeight));
			base.OnPaint(e);
		}

        /// <summary>
        /// Every position depends on Width and Height, so the layout is recalculated before the
        /// base resize logic runs.
        /// </summary>
        protected override void OnResize(EventArgs e)
		{
			RecalculateControlBounds();
			base.OnResize(e);
		}

		#endregion

	}
	#endregion
}
