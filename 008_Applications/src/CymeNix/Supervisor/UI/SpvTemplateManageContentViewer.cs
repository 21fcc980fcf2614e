/*
 * Shows the stored template records in a details list, with the name, model, version and a date
 * read from each template's XML file, plus a compatibility percentage against the managed unit
 * when in view style. Assigning Value subscribes to the managed object's unit-changed event and at
 * once rebuilds the header text, buttons, columns and rows. Create, delete and update
 * notifications registered against a template filter then patch the list one row at a time.
 * Selection changes are written back to the managed object as its selected template. In edit
 * style, edit and delete buttons sit at the right. In view style they are removed, the list takes
 * the full width and rows are sorted by date with the newest first.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Collections;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Xml;
using System.Xml.Serialization;
using CymeNix.Framework.Objects;
using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;


namespace CymeNix.Supervisor.UI
{
    public class SpvTemplateManageContentViewer : FxContentViewer
    {
        private IContainer components;
        FxButton btnDeleteTemplate;
        FxButton btnEditTemplate;
        FxListView lstTemplates;
        /// <summary>
        /// Acts as the key under which the three database notifications are registered; it is
        /// created in AddListeners and set back to null by RemoveListeners.
        /// </summary>
        FxFilter templatesFiler;
        /// <summary>
        /// Header text painted by OnPaint. It stays empty until a unit is set, and it keeps its
        /// last text when the managed object has no unit.
        /// </summary>
        private string unitInfo = "";

        public SpvTemplateManageContentViewer()
        {
            InitializeComponent();

            AddListeners();

            // Both buttons get one shared size that fits the wider localized caption plus 30 px of
            // padding, and is at least 24 px tall. For example, captions measuring 70×15 and 90×15
            // give a width of max(100, 120) = 120 and a height of max(24, 25) = 25, so the two
            // buttons stack evenly in OnResize.
            using (Graphics graphics = GetGraphics(this))
            {
                int width = 0, height = 0;
                Size size = graphics.MeasureString(btnDeleteTemplate.Text, btnDeleteTemplate.Font).ToSize();
                width = size.Width + 30;
                height = Math.Max(24, size.Height + 10);
                size = graphics.MeasureString(btnEditTemplate.Text, btnEditTemplate.Font).ToSize();
                width = Math.Max(width, size.Width + 30);
                height = Math.Max(height, Math.Max(24, size.Height + 10));
                btnDeleteTemplate.Size = btnEditTemplate.Size = new Size(width, height);
            }
        }

        #region Destructors (dispose)
        /// <summary>
        /// Listeners are removed only on an explicit dispose. This happens while components is set,
        /// which InitializeComponent does.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                RemoveListeners();
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lstTemplates = new FxListView();
            this.btnDeleteTemplate = new FxButton();
            this.btnEditTemplate = new FxButton();
            this.SuspendLayout();
            // 
            // lstTemplates
            // 
            this.lstTemplates.FullRowSelect = true;
            this.lstTemplates.MultiSelect = false;
            this.lstTemplates.CheckBoxes = false;
            this.lstTemplates.Name = "lstTemplates";
            this.lstTemplates.HideSelection = false;
            this.lstTemplates.Location = new System.Drawing.Point(0, 0);
            this.lstTemplates.Size = new System.Drawing.Size(160, 150);
            this.lstTemplates.View = System.Windows.Forms.View.Details;
            this.lstTemplates.SmallImageList = ((FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
            this.lstTemplates.LargeImageList = ((FxClientReflector)FxFramework.Client.Reflector).LargeIcons;
            this.lstTemplates.SelectedIndexChanged += new EventHandler(lstTemplates_SelectedIndexChanged);

            // 
            // btnDeleteTemplate
            // 
            this.btnDeleteTemplate.Location = new System.Drawing.Point(100, 0);
            this.btnDeleteTemplate.Name = "btnDeleteTemplate";
            this.btnDeleteTemplate.TabIndex = 10;
            this.btnDeleteTemplate.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxFilterDeleteRowsCaption");
            this.btnDeleteTemplate.Size = new System.Drawing.Size(100, 30);
            this.btnDeleteTemplate.Enabled = false;
            this.btnDeleteTemplate.Click += new EventHandler(btnDeleteTemplate_Click);
            // 
            // btnEditTemplate
            // 
            this.btnEditTemplate.Location = new System.Drawing.Point(100, 50);
            this.btnEditTemplate.Name = "btnEditTemplate";
            this.btnEditTemplate.TabIndex = 10;
            this.btnEditTemplate.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxFilterEditRowsCaption");
            this.btnEditTemplate.Size = new System.Drawing.Size(100, 30);
            this.btnEditTemplate.Enabled = false;
            this.btnEditTemplate.Click += new EventHandler(btnEditTemplate_Click);
            // 
            // SpvTemplateManageContentViewer
            // 
            this.Controls.Add(this.lstTemplates);
            this.Controls.Add(this.btnDeleteTemplate);
            this.Controls.Add(this.btnEditTemplate);
            this.Name = "SpvTemplateManageContentViewer";
            this.Size = new System.Drawing.Size(176, 56);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Defaults to 640 px unless the property attribute gives a width other than -1, which then
        /// replaces it. WidthStyle switches to Fixed on the same condition.
        /// </summary>
        public override int MinWidth
        {
            get
            {
                int ret = 640;

                if (PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                {
                    ret = PropertyViewer.Property.FxPropertyAttribute.Width;
                }

                return ret;
            }
        }
        /// <summary>
        /// A height other than -1 on the property attribute fixes the height style; MinHeight then
        /// returns that height instead of 480.
        /// </summary>
        public override FxHeightStyle HeightStyle
        {
            get
            {
                FxHeightStyle ret = base.HeightStyle;

                if (PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                {
                    ret = FxHeightStyle.Fixed;
                }

                return ret;
            }
        }
        public override FxWidthStyle WidthStyle
        {
            get
            {
                FxWidthStyle ret = base.WidthStyle;

                if (PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                {
                    ret = FxWidthStyle.Fixed;
                }

                return ret;
            }
        }
        public override int MinHeight
        {
            get
            {
                int ret = 480;

                if (PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                {
                    ret = PropertyViewer.Property.FxPropertyAttribute.Height;
                }

                return ret;
            }
        }

        public override object Value
        {
            get
            {
                return base.Value;
            }
            // The handler is detached from the previous object first; without this, unit changes
            // on an object no longer shown would still refresh this viewer. A new delegate
            // instance unsubscribes because delegates compare equal by target and method.
            set
            {
                if (base.Value != null)
                {
                    SpvTemplateManage manage = base.Value as SpvTemplateManage;
                    if (manage != null)
                    {
                        manage.UnitChanged -= new EventHandler(control_UnitChanged);
                    }
                }
                base.Value = value;
                SpvTemplateManage newManage = value as SpvTemplateManage;
                if (newManage != null)
                {
                    newManage.UnitChanged += new EventHandler(control_UnitChanged);
                }
                // Called directly so the header, buttons and rows are built as soon as a value is
                // assigned, even when the value is not a template manager.
                control_UnitChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Columns are added only while the list has none, so the compatibility column depends on
        /// the viewer style at the first build. The order name, model, version, date matches the
        /// sub-items added in AddItem and the column index 3 used by the sorter.
        /// </summary>
        private void CreateColumns()
        {
            SpvTemplateManage manage = base.Value as SpvTemplateManage;
            if ((manage != null) && (lstTemplates.Columns.Count == 0))
            {
                FxColumnHeader head = new FxColumnHeader();
                head.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxDBObjectNameLabel");
                lstTemplates.Columns.Add(head);

                head = new FxColumnHeader();
                head.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvSingleUnitModelLabel");
                lstTemplates.Columns.Add(head);

                head = new FxColumnHeader();
                head.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvSingleUnitStateVersionLabel");
                lstTemplates.Columns.Add(head);

                head = new FxColumnHeader();
                head.Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextHeaderVersionDate");
                lstTemplates.Columns.Add(head);

                if (manage.ViewerStyle == FxViewerStyle.View)
                {
                    head = new FxColumnHeader();
                    head.Text = FxFramework.Framework.Translator.GetLocalizedString("!strTextTemplateCompatibility");
                    head.TextAlign = HorizontalAlignment.Center;
                    lstTemplates.Columns.Add(head);
                }
            }
        }

        private void RefreshRows()
        {
            //refreshing columns
            CreateColumns();

            //refreshing items            
            lstTemplates.Items.Clear();
            // Reloads every template from storage on each refresh, replacing the items just
            // cleared.
            FxCollection templates = new FxCollection(typeof(SpvTemplate));
            templates.GetObjects();
            if (templates.HaveObjects())
            {
                foreach (SpvTemplate template in templates.Objects)
                {
                    AddItem(template);
                }
                SpvTemplateManage manage = base.Value as SpvTemplateManage;
                if ((manage != null) && (manage.ViewerStyle == FxViewerStyle.View))
                {
                    // In WinForms, assigning a sorter sorts the list. Column 3 is the date column
                    // and false means descending, so the newest templates come first.
                    lstTemplates.ListViewItemSorter = new SpvTemplatesComparer(lstTemplates, 3, false);
                }
            }
            foreach (FxColumnHeader column in lstTemplates.Columns)
            {
                // A width of -1 makes each column fit its longest item text.
                column.Width = -1;
            }
        }

        private void AddItem(SpvTemplate template)
        {
            SpvTemplateManage templateManage = base.Value as SpvTemplateManage;
            // Templates whose XML file is missing on disk get no row at all, so the list can hold
            // fewer rows than there are stored templates.
            if ((templateManage != null) && (template != null) && (template.TemplateFile != null) && File.Exists(template.TemplateFile.FileName))
            {
				FxListViewItem item = new FxListViewItem();
				item.Text = template.Name;
				item.ImageIndex = template.GetIconIndex();
				item.Tag = template;

				// The template file is deserialized on every add. A malformed file throws out of
				// this method and out of whichever refresh or notification called it.
				XmlSerializer xmlProvider = new XmlSerializer(typeof(SpvConfigurationXml));
				SpvConfigurationXml xmlConfig = null;
				using (StreamReader reader = new StreamReader(template.TemplateFile.FileName))
				{
					xmlConfig = (SpvConfigurationXml)(xmlProvider.Deserialize(reader));
				}

				item.SubItems.Add(xmlConfig.unit.model);
				item.SubItems.Add(xmlConfig.version.GetVersion());
				// The date shown is the older changed date from the file, formatted with the
				// current culture; SpvTemplatesComparer later parses this text back with the same
				// culture.
				DateTime configChanged = FxStringOperation.ConvertStringTimeStampToDateTime(xmlConfig.config_changed_dates.config_changed_date_old);
				item.SubItems.Add(configChanged.ToString());
				if (templateManage.ViewerStyle == FxViewerStyle.View)
				{
					// Scoring is 0 for a different model or no unit, 50 for a model match ignoring
					// case, and 100 when the version also matches. For example, a template for
					// model "AB" v2 against a unit "ab" v3 scores 50%.
					int compatibility = 0;
					if ((templateManage.Unit != null) &&
						(templateManage.Unit.Model.ToLower() == xmlConfig.unit.model.ToLower()))
					{
						compatibility = 50;
						if (FxObject.EqualsVersions(xmlConfig.version.GetVersionObj(), templateManage.Unit.UnitVersion))
						{
							compatibility += 50;
						}
					}
					item.SubItems.Add(compatibility.ToString() + "%");
				}
				lstTemplates.Items.Add(item);
			}
		}

        /// <summary>
        /// Fresh delegate instances are used here, matching the ones registered in AddListeners by
        /// target and method.
        /// </summary>
        private void RemoveListeners()
        {
            if (templatesFiler != null)
            {
                FxFramework.Framework.RemoveEventListener(FxDBOperation.CreateSuccess, templatesFiler, new FxRecordUpdatedEventHandler(templatesFiler_ObjectUpdated), null);
                FxFramework.Framework.RemoveEventListener(FxDBOperation.DeleteSuccess, templatesFiler, new FxRecordUpdatedEventHandler(templatesFiler_ObjectUpdated), null);
                FxFramework.Framework.RemoveEventListener(FxDBOperation.UpdateSuccess, templatesFiler, new FxRecordUpdatedEventHandler(templatesFiler_ObjectUpdated), null);
                templatesFiler = null;
            }
        }

        /// <summary>
        /// Registered once from the constructor; Dispose undoes it through RemoveListeners.
        /// </summary>
        private void AddListeners()
        {
            if (templatesFiler == null)
            {
                templatesFiler = new FxFilter(typeof(SpvTemplate));
            }
            FxFramework.Framework.AddEventListener(FxDBOperation.CreateSuccess, templatesFiler, new FxRecordUpdatedEventHandler(templatesFiler_ObjectUpdated), null);
            FxFramework.Framework.AddEventListener(FxDBOperation.DeleteSuccess, templatesFiler, new FxRecordUpdatedEventHandler(templatesFiler_ObjectUpdated), null);
            FxFramework.Framework.AddEventListener(FxDBOperation.UpdateSuccess, templatesFiler, new FxRecordUpdatedEventHandler(templatesFiler_ObjectUpdated), null);
        }

        /// <summary>
        /// Buttons are added or removed to match the style, and the Contains checks keep repeated
        /// refreshes from adding a button twice. When Value is not a template manager, the buttons
        /// are left as they are.
        /// </summary>
        private void RefreshButtons()
        {
            SpvTemplateManage manage = base.Value as SpvTemplateManage;
            if (manage != null)
            {
                if (manage.ViewerStyle == FxViewerStyle.View)
                {
                    if (this.Controls.Contains(this.btnDeleteTemplate))
                    {
                        this.Controls.Remove(this.btnDeleteTemplate);
                    }
                    if (this.Controls.Contains(this.btnEditTemplate))
                    {
                        this.Controls.Remove(this.btnEditTemplate);
                    }
                }
                else
                {
                    if (!this.Controls.Contains(this.btnDeleteTemplate))
                    {
                        this.Controls.Add(this.btnDeleteTemplate);
                    }
                    if (!this.Controls.Contains(this.btnEditTemplate))
                    {
                        this.Controls.Add(this.btnEditTemplate);
                    }
                }
            }
        }

        /// <summary>
        /// Also invoked after every notification, so the button state and the manager's selected
        /// template follow rows that were added or removed in code.
        /// </summary>
        private void lstTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.btnDeleteTemplate.Enabled = this.btnEditTemplate.Enabled = (lstTemplates.SelectedItems.Count > 0);
            SpvTemplateManage manage = base.Value as SpvTemplateManage;
            if (manage != null)
            {
                manage.SelectedTemplate = lstTemplates.SelectedItems.Count > 0 ? lstTemplates.SelectedItems[0].Tag as SpvTemplate : null;
            }
        }

        /// <summary>
        /// Runs on each unit change and on each Value assignment; it rebuilds the header text, then
        /// the buttons, then the rows, so compatibility scores reflect the current unit.
        /// </summary>
        private void control_UnitChanged(object sender, EventArgs e)
        {
            SpvTemplateManage manage = base.Value as SpvTemplateManage;
            if (manage != null && manage.Unit != null)
            {
                unitInfo = FxFramework.Framework.Translator.GetLocalizedString("!strAutofilterSelectedUnit") + ": ";
                unitInfo += FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxDBObjectNameLabel") + ": " +
                            manage.Unit.Name + ". " +
                            FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvSingleUnitModelLabel") + ": " +
                            manage.Unit.Model + ". " +
                            FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvSingleUnitStateVersionLabel") + ": " +
                            manage.Unit.UnitVersion.ToString();
            }
            RefreshButtons();
            RefreshRows();
        }
        /// <summary>
        /// The delete is confirmed with a Yes/No box before anything changes.
        /// </summary>
        private void btnDeleteTemplate_Click(object sender, EventArgs e)
        {
            if (this.lstTemplates.SelectedItems.Count > 0)
            {
                DialogResult result = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextDeleteQuestion", "!strMessageBoxTitleDeleteObject", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
                if (result == DialogResult.Yes)
                {
                    // The index is kept so a nearby row is reselected after removal: the same
                    // index if it still exists, otherwise the last row. For example, deleting
                    // index 4 of 5 rows leaves indices 0 to 3, so index 3 is selected.
                    int i = this.lstTemplates.SelectedItems[0].Index;
                    ((SpvTemplate)this.lstTemplates.SelectedItems[0].Tag).Delete();
                    if (this.lstTemplates.Items.Count > 0)
                    {
                        if (i <= this.lstTemplates.Items.Count - 1)
                        {
                            this.lstTemplates.Items[i].Selected = true;
                        }
                        else
                        {
                            this.lstTemplates.Items[this.lstTemplates.Items.Count - 1].Selected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a modal editor for the selected template; changes reach the list through the
        /// update notification rather than here.
        /// </summary>
        private void btnEditTemplate_Click(object sender, EventArgs e)
        {
            if (this.lstTemplates.SelectedItems.Count > 0)
            {
                using (IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Edit, new object[] { lstTemplates.SelectedItems[0].Tag as SpvTemplate }, null, false))
                {
                    form.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Applies one database notification for templates to the list without reloading
        /// everything.
        /// </summary>
        private void templatesFiler_ObjectUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            switch (e.Operation)
            {
                // An update rewrites only the row's name; the model, version, date and
                // compatibility cells keep their old values.
                case FxDBOperation.UpdateSuccess:
                    foreach (FxListViewItem item in lstTemplates.Items)
                    {
                        SpvTemplate tmp = item.Tag as SpvTemplate;
                        if (tmp.Equals(e.Record))
                        {
                            tmp = e.Record.GetObject() as SpvTemplate;
                            item.Text = tmp.Name;
                            break;
                        }
                    }
                    break;
                // The matching row is found first and removed after the loop, because removing
                // items while enumerating the collection is not allowed.
                case FxDBOperation.DeleteSuccess:
                    FxListViewItem removeItem = null;
                    foreach (FxListViewItem item in lstTemplates.Items)
                    {
                        if (item.Tag.Equals(e.Record))
                        {
                            removeItem = item;
                            break;
                        }
                    }
                    if (removeItem != null)
                    {
                        lstTemplates.Items.Remove(removeItem);
                    }
                    break;
                case FxDBOperation.CreateSuccess:
                    // New templates go through AddItem, so a template whose file is missing still
                    // gets no row.
                    AddItem(e.Record.GetObject() as SpvTemplate);
                    break;
            }

            // Column widths are refit, then selection state is resynced because the selected row
            // may have changed or vanished.
            foreach (FxColumnHeader column in lstTemplates.Columns)
            {
                column.Width = -1;
            }

            this.lstTemplates_SelectedIndexChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The edit button is pinned to the top-right margin and the delete button sits below it.
        /// The list starts 40 px below the top margin to leave room for the painted header text. In
        /// edit style the list stops short of the buttons.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            this.btnEditTemplate.Location = new Point(
                this.Width - Separation.Width - this.btnEditTemplate.Width,
                Separation.Height);
            this.btnDeleteTemplate.Location = new Point(
                this.btnEditTemplate.Left,
            this.btnEditTemplate.Bottom + Separation.Height);

            SpvTemplateManage manage = base.Value as SpvTemplateManage;
            if (manage != null)
            {
                if (manage.ViewerStyle == FxViewerStyle.View)
                {
                    this.lstTemplates.Bounds = new Rectangle(
                        Separation.Width,
                        Separation.Height + 40,
                        this.Width - Separation.Width * 2,
                        this.Height - Separation.Height * 2 - 40);
                }
                else
                { 
                    this.lstTemplates.Bounds = new Rectangle(
                        Separation.Width,
                        Separation.Height + 40,
                        this.btnDeleteTemplate.Left - Separation.Width * 2,
                        this.Height - Separation.Height * 2 - 40);
                }
            }
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The unit text is drawn in white at the top-left margin, inside the strip left above
            // the list.
            e.Graphics.DrawString(unitInfo, this.Font, Brushes.White, Separation.Width, Separation.Height);
            base.OnPaint(e);
        }

        /// <summary>
        /// Sorts list rows by one column, as dates when that text parses, otherwise as strings.
        /// </summary>
        private class SpvTemplatesComparer : IComparer
        {
            private FxListView listView;
            private int columnIndex;
            private bool ascending;

            public SpvTemplatesComparer(FxListView listView, int columnIndex, bool ascending)
            {
                this.columnIndex = columnIndex;
                this.ascending = ascending;
                this.listView = listView;
            }

            public int ColumnIndex
            {
                get { return columnIndex; }
            }

            public bool Ascending
            {
                get { return ascending; }
            }

            #region IComparer Members

            public int Compare(object x, object y)
            {
                int result = 0;
                bool comparedAsDates = false;
                FxListViewItem itemx = x as FxListViewItem;
                FxListViewItem itemy = y as FxListViewItem;
                // The columns built in CreateColumns carry no tag, so property is null and the
                // date comparison is tried first.
                FxClientClassPropertyInfo property = listView.Columns[columnIndex].Tag as FxClientClassPropertyInfo;
                if ((property == null) || ((property.Property != null) && (property.Property.PropertyType == typeof(DateTime))))
                {
                    try
                    {
                        // Empty text or a missing item counts as DateTime.MinValue, so such rows
                        // sort as the oldest.
                        DateTime subx = itemx != null ? (string.IsNullOrEmpty(itemx.SubItems[columnIndex].Text) ? DateTime.MinValue : DateTime.Parse(itemx.SubItems[columnIndex].Text, System.Globalization.CultureInfo.CurrentCulture)) : DateTime.MinValue;
                        DateTime suby = itemy != null ? (string.IsNullOrEmpty(itemy.SubItems[columnIndex].Text) ? DateTime.MinValue : DateTime.Parse(itemy.SubItems[columnIndex].Text, System.Globalization.CultureInfo.CurrentCulture)) : DateTime.MinValue;
                        result = DateTime.Compare(subx, suby);
                        comparedAsDates = true;
                    }
                    catch
                    {
                        // A parse failure on either cell drops back to a plain string comparison
                        // of both cells.
                        property = null;
                    }
                }
                else
                {
                    property = null;
                }
                if (!comparedAsDates)
                {
                    string strx = itemx != null ? itemx.SubItems[columnIndex].Text : "";
                    string stry = itemy != null ? itemy.SubItems[columnIndex].Text : "";
                    result = string.Compare(strx, stry);
                }
                // The result is negated for descending order. For example, 2021 against 2020 gives
                // +1 ascending and -1 here, which places the later date first.
                if (!ascending)
                {
                    return -result;
                }
                else
                {
                    return result;
                }
            }

            #endregion

        }

    }
}
