/*
 * Shows an FxPageCollection as a paged details list, with a footer controller holding the item
 * count, page size and current page. Setting Value moves the event subscriptions from the old
 * collection to the new one, builds the columns once and reloads through control_FilterChanged.
 * That reload counts the filter's objects and fetches the current page with ReadObjectsFromDB.
 * Add, update and delete notifications then patch the loaded rows and the footer count in place,
 * while a page change refetches. List selection and collection selection are copied in both
 * directions through SelectedRow, and column clicks sort the loaded rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework.Objects;

namespace CymeNix.Framework.WinUI
{
    public class FxPageCollectionContentViewer : FxContentViewer
    {
        private System.ComponentModel.IContainer components;
        private FxListView objList;
        private FxListPageController foot;

        public FxPageCollectionContentViewer()
        {
            this.InitializeComponent();
            // The page size comes from the ItemsPerPage application setting, with 1000 passed to
            // the converter as the fallback.
            this.foot.ItemsPerPage = FxStringOperation.ConvertStringToInt(System.Configuration.ConfigurationManager.AppSettings["ItemsPerPage"], 1000);
            this.BackColor = FxViewer.Skin.GetBackColor(FxControlStyles.StyleValueButton);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            #region Variable initializations
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            foot = new CymeNix.Framework.WinUI.FxListPageController();
            objList = new CymeNix.Framework.WinUI.FxListView();
            #endregion
            //
            // foot
            //
            this.foot.Name = "foot";
            this.foot.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.foot.Height = FxViewer.RowHeight;
            this.foot.BackColor = FxViewer.Skin.GetBackColor(FxControlStyles.StyleValueButton);
            this.foot.CurrentPage = 0;
            this.foot.CurrentPageChanged += new System.EventHandler(this.foot_CurrentPageChanged);
            //
            // objList
            //
            this.objList.FullRowSelect = true;
            this.objList.HideSelection = true;
            this.objList.MultiSelect = false;
            this.objList.CheckBoxes = false;
            this.objList.AllowColumnReorder = true;
            this.objList.Dock = System.Windows.Forms.DockStyle.Top;
            this.objList.Name = "objList";
            this.objList.HideSelection = false;
            this.objList.Location = new System.Drawing.Point(0,0);
            this.objList.Size = new System.Drawing.Size(160, 150);
            this.objList.View = System.Windows.Forms.View.Details;
            this.objList.SmallImageList = ((CymeNix.Framework.Reflection.FxClientReflector)((FxFramework)FxFramework.Client).Reflector).SmallIcons;
            this.objList.LargeImageList = ((CymeNix.Framework.Reflection.FxClientReflector)((FxFramework)FxFramework.Client).Reflector).LargeIcons;
            this.objList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.objList_ColumnClick);
            this.objList.SelectedIndexChanged += new System.EventHandler(this.objList_Click);
            this.Controls.Add(objList);
            this.Controls.Add(foot);
            this.Name = "FxPageCollectionContentViewer";
            this.Size = new System.Drawing.Size(176, 56);
            this.ResumeLayout(false);
        }

        #endregion
        #region IFxContentViewer Members

        public override CymeNix.Framework.UI.FxHeightStyle HeightStyle
        {
            get
            {
                // An attribute height of -1 defers to the base style; any other value, including
                // 0, fixes the height.
                if (((CymeNix.Framework.Reflection.FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Height == -1)
                {
                    return base.HeightStyle;
                }
                else
                {
                    return CymeNix.Framework.UI.FxHeightStyle.StyleFixHeight;
                }
            }
        }

        public override CymeNix.Framework.UI.FxWidthStyle WidthStyle
        {
            get
            {
                if (((CymeNix.Framework.Reflection.FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Width == -1)
                {
                    return base.WidthStyle;
                }
                else
                {
                    return CymeNix.Framework.UI.FxWidthStyle.StyleFixWidth;
                }
            }
        }

        public override int MinHeight
        {
            get
            {
                int height = FxViewer.MatrixSize.Height;
                // Only a positive attribute height replaces the default, so 0 and -1 both keep
                // FxViewer.MatrixSize.Height.
                if (((CymeNix.Framework.Reflection.FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Height > 0)
                {
                    height = ((CymeNix.Framework.Reflection.FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Height;
                }
                return height;
            }
        }

        public override int MinWidth
        {
            get
            {
                int width = FxViewer.MatrixSize.Width;
                if (((CymeNix.Framework.Reflection.FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Width > 0)
                {
                    width = ((CymeNix.Framework.Reflection.FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Width;
                }
                return width;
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
                // Compares references, so assigning the same collection again neither resubscribes
                // nor reloads.
                if (this.Value != value)
                {
                    if (this.Value != null)
                    {
                        FxPageCollection oldPageCollection = this.Value as FxPageCollection;
                        if (oldPageCollection != null)
                        {
                            // A new delegate for the same method and target compares equal, so
                            // removing it detaches the handler added earlier.
                            oldPageCollection.FilterChanged -= new EventHandler(this.control_FilterChanged);
                            oldPageCollection.SelectedRowChanged -= new EventHandler(this.control_SelectedRowChanged);
                            oldPageCollection.SelectItemIndexFired -= new EventHandler(this.control_SelectItemIndexFired);
                            oldPageCollection.ItemAdded -= new FxRecordUpdatedEventHandler(this.control_ItemAdded);
                            oldPageCollection.ItemUpdated -= new FxRecordUpdatedEventHandler(this.control_ItemUpdated);
                            oldPageCollection.ItemDeleted -= new FxRecordUpdatedEventHandler(this.control_ItemDeleted);
                            oldPageCollection.PrintListFired -= new EventHandler(this.control_PrintListFired);
                            oldPageCollection.ExportListFired -= new EventHandler(this.control_ExportListFired);

                        }
                    }
                    base.Value = value;
                    FxPageCollection pageCollection = value as FxPageCollection;
                    if (pageCollection != null)
                    {
                        // CreateColumns makes no change when the list already has columns, so the
                        // first collection's columns are kept for any later one.
                        this.CreateColumns();
                        pageCollection.FilterChanged += new EventHandler(this.control_FilterChanged);
                        pageCollection.SelectedRowChanged += new EventHandler(this.control_SelectedRowChanged);
                        pageCollection.SelectItemIndexFired += new EventHandler(this.control_SelectItemIndexFired);
                        pageCollection.ItemAdded += new FxRecordUpdatedEventHandler(this.control_ItemAdded);
                        pageCollection.ItemUpdated += new FxRecordUpdatedEventHandler(this.control_ItemUpdated);
                        pageCollection.ItemDeleted += new FxRecordUpdatedEventHandler(this.control_ItemDeleted);
                        pageCollection.PrintListFired += new EventHandler(control_PrintListFired);
                        pageCollection.ExportListFired += new EventHandler(control_ExportListFired);
                    }
                    // Counts the objects and fetches the page for the newly assigned value.
                    this.control_FilterChanged(this, EventArgs.Empty);
                }
            }
        }

        private void ReadItem(FxListViewItem item, FxDBObject obj)
        {
            for (int i = 0; i < this.objList.Columns.Count; i++)
            {
                FxColumnHeader column = this.objList.Columns[i];
                CymeNix.Framework.Reflection.FxClassPropertyInfo propertyInfo = column.Tag as CymeNix.Framework.Reflection.FxClassPropertyInfo;
                string value;
                // A column whose Tag isn't an FxClassPropertyInfo shows the object's Description.
                if (propertyInfo == null)
                {
                    value = obj.Description;
                }
                else
                {
                    value = propertyInfo.GetValueAsText(obj);
                }
                // Existing subitems are overwritten in place, which is how an updated row is
                // refreshed; missing ones are appended for a new row.
                if (item.SubItems.Count > i)
                {
                    item.SubItems[i].Text = value == null ? String.Empty : value;
                }
                else
                {
                    item.SubItems.Add(value);
                }
            }

            item.ImageIndex = obj.GetIconIndex();
        }
        private void CreateColumns()
        {
            FxPageCollection pageCollection = this.Value as FxPageCollection;
            // Columns are built only once, and only when the collection has a filter.
            if (pageCollection != null && pageCollection.Filter != null)
                if (this.objList.Columns.Count <= 0)
                {
                    this.objList.SuspendLayout();
                    CymeNix.Framework.Reflection.FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo(pageCollection.MainType);

                    // With no ColumnOrder, one pass adds every column property in class order.
                    // Otherwise there is one pass per name, each adding the first property with
                    // that name and then breaking, so names without a matching property add
                    // nothing. ColumnOrder {"Name","Date"} gives Name, then Date.
                    for (int i = 0; i < (pageCollection.ColumnOrder == null ? 1 : pageCollection.ColumnOrder.Length); i++)
                    {
                        foreach (CymeNix.Framework.Reflection.FxClientClassPropertyInfo property in classInfo.ClientSessionInfo.ColumnProperties)
                        {
                            if (pageCollection.ColumnOrder == null || property.Property.Name == pageCollection.ColumnOrder[i])
                            {
                                FxColumnHeader header = new FxColumnHeader();
                                header.Tag = property;
                                header.Text = FxFramework.Framework.Translator.GetLocalizedString(property.Label);
                                header.TextAlign = property.HorizontalAlignment;
                                if (property.Width != -1)
                                {
                                    // Property widths below 120 are raised to 120.
                                    header.Width = Math.Max(120, property.Width);
                                }
                                this.objList.Columns.Add(header);
                                if (pageCollection.ColumnOrder != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    foreach (FxColumnHeader header in this.objList.Columns)
                    {
                        // A ListView width of -2 sizes each column to its header text, replacing
                        // the widths set in the loop.
                        header.Width = -2;
                    }
                    this.objList.ResumeLayout();
                }
        }
        private void ReadObjectsFromDB()
        {
            FxPageCollection pageCollection = this.Value as FxPageCollection;
            if (pageCollection != null)
            {
                // The wait cursor and the suspended layout are both restored after the try block,
                // even if the fetch throws.
                Cursor.Current = Cursors.WaitCursor;
                this.objList.SuspendLayout();
                try
                {
                    this.objList.Items.Clear();
                    this.objList.SelectedItems.Clear();
                    // The fourth argument is NumItems minus the items through the end of the page,
                    // never below zero, and the fifth is the page length capped at ItemsPerPage.
                    // With NumItems 2500, ItemsPerPage 1000, StartItem 1 and EndItem 1000, this
                    // gives max(0, 2500 - 1000) = 1500 and min(1000, 1000) = 1000. With StartItem
                    // 2001 and EndItem 2500, it gives max(0, 2500 - 3000) = 0 and min(1000, 500) =
                    // 500.
                    FxObject[] list = FxFramework.Client.SelectObjects(pageCollection.Filter, pageCollection.Filter.Type, true,
                        Math.Max(0, foot.NumItems - (Math.Max(foot.StartItem - 1, 0) + foot.ItemsPerPage)),
                        Math.Min(foot.ItemsPerPage, foot.EndItem - (foot.StartItem - 1)), false);
                    FxListViewItem firstItem = null;
                    if (list != null && list.Length > 0)
                    {
                        // The array is walked from its end, so its last element becomes the first
                        // row and is the one selected below.
                        for (int i = list.Length - 1; i >= 0; i--)
                        {
                            FxDBObject item = list[i] as FxDBObject;
                            FxListViewItem lvitem = new FxListViewItem();
                            lvitem.Tag = item;
                            ReadItem(lvitem, item);
                            this.objList.Items.Add(lvitem);
                            if (firstItem == null)
                            {
                                firstItem = lvitem;
                            }
                        }
                    }
                    foreach (FxColumnHeader header in this.objList.Columns)
                    {
                        // A width of -1 sizes each column to its longest cell text now that rows
                        // are loaded.
                        header.Width = -1;
                    }
                    if (firstItem != null)
                    {
                        // Selecting the row raises SelectedIndexChanged, whose handler
                        // objList_Click copies it to pageCollection.SelectedRow.
                        firstItem.Selected = true;
                    }
                }
                catch
                {
                }
                this.objList.ResumeLayout();
                Cursor.Current = Cursors.Default;
            }
        }

        private void control_ItemDeleted(object sender, FxRecordUpdatedEventArgs e)
        {
            FxPageCollection pageCollection = this.Value as FxPageCollection;
            if (pageCollection != null)
            {
                FxListViewItem previous = null;
                bool selected = false;
                int ind = 0;
                // ind ends as the index of the matching row, which is used to pick the next
                // selection.
                foreach (FxListViewItem item in this.objList.Items)
                {
                    if (item.Tag.Equals(e.Record))
                    {
                        previous = item;
                        selected = previous.Selected;
                        break;
                    }
                    ind++;
                }
                if (previous != null)
                {
                    this.objList.Items.Remove(previous);
                    // SpecialItemsFirstPage moves with each row removed here or inserted by
                    // control_ItemAdded, and is reset to 0 on a full reload.
                    this.foot.NumItems--;
                    this.foot.SpecialItemsFirstPage--;
                    // Select previous
                    if (selected && this.objList.Items.Count > 0)
                    {
                        // The selection passes to the row that moved into the removed one's index,
                        // or to the new last row. With five rows and the selected last one (ind 4)
                        // removed, four rows remain and index 3 is selected.
                        if (ind <= this.objList.Items.Count - 1)
                        {
                            this.objList.Items[ind].Selected = true;
                        }
                        else
                        {
                            this.objList.Items[this.objList.Items.Count - 1].Selected = true;
                        }
                    }
                    else if (this.objList.SelectedItems.Count == 0) pageCollection.SelectedRow = null;
                }
                else
                {
                    // The object isn't on the loaded page, so only the total drops, and only if
                    // the object matched the filter.
                    if (pageCollection.Filter.MatchesObject(e.Record.GetFullObject()))
                    {
                        this.foot.NumItems--;
                    }
                }
            }
        }

        private void control_ItemUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            FxPageCollection pageCollection = this.Value as FxPageCollection;
            if (pageCollection != null)
            {
                foreach (FxListViewItem lvitem in this.objList.Items)
                {
                    if (lvitem.Tag.Equals(e.Record))
                    {
                        FxDBObject item = e.Record.GetFullObject() as FxDBObject;
                        if (item != null)
                        {
                            // Remove the item if it doesn't it belongs to the filter
                            bool match = pageCollection.Filter.MatchesObject(item);
                            // An update that takes the object out of the filter goes through the
                            // delete path, which removes the row and adjusts the counts. Otherwise
                            // the row text is refreshed from the full object, while the Tag keeps
                            // the original record.
                            if (!match)
                            {
                                this.control_ItemDeleted(sender, e);
                                break;
                            }
                            ReadItem(lvitem, item);
                        }
                        break;
                    }
                }
            }
        }

        private void control_ItemAdded(object sender, FxRecordUpdatedEventArgs e)
        {
            FxPageCollection pageCollection = this.Value as FxPageCollection;
            if (pageCollection != null)
            {
                // Only the first page gets a new row, inserted at the top; on any other page only
                // the total grows.
                if (this.foot.CurrentPage == 0)
                {
                    FxDBObject item = e.Record.GetFullObject() as FxDBObject;
                    if (item != null)
                    {
                        // If already exists, doesn't do anything
                        bool exists = false;
                        foreach (FxListViewItem lvitem in this.objList.Items)
                        {
                            if (lvitem.Tag.Equals(item))
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            FxListViewItem lvitem = new FxListViewItem();
                            lvitem.Tag = item;
                            ReadItem(lvitem, item);
                            this.objList.Items.Insert(0, lvitem, true);
                            // The new row is selected when the collection has no selection or the
                            // new row is the selected object.
                            if (pageCollection.SelectedRow == null || pageCollection.SelectedRow.Equals(item))
                            {
                                lvitem.Selected = true;
                            }
                            foreach (FxColumnHeader header in this.objList.Columns)
                            {
                                header.Width = -1;
                            }
                            this.foot.NumItems++;
                            this.foot.SpecialItemsFirstPage++;
                        }
                    }
                }
                else
                {
                    this.foot.NumItems++;
                }
            }
        }

        private void control_SelectItemIndexFired(object sender, EventArgs e)
        {
            FxPageCollection pageCollection = this.Value as FxPageCollection;
            // The index arrives as the sender, converted to int with 0 passed as the fallback; the
            // check requires it to address a loaded row, while -1 always passes.
            int index = FxStringOperation.ConvertObjectToInt(sender, 0);
            if (pageCollection != null && this.objList.Items.Count >= index + 1)
            {
                // -1 asks for the last item overall: with NumItems 2500 and ItemsPerPage 1000 the
                // page is 2499 / 1000 = 2, and the last row of the list then becomes the
                // selection.
                if (index == -1)
                {
                    // Last item of last page
                    this.foot.CurrentPage = (foot.NumItems - 1) / foot.ItemsPerPage;
                    // Because of sorting order, we can't just set the selected row, we have to make the correct search
                    pageCollection.SelectedRow = ((FxDBObject)this.objList.Items[this.objList.Items.Count - 1].Tag).GetFullObject();
                }
                else
                {
                    // Because of sorting order, we can't just set the selected row, we have to make the correct search
                    pageCollection.SelectedRow = ((FxDBObject)this.objList.Items[index].Tag).GetFullObject();
                }
            }
        }

        private void control_SelectedRowChanged(object sender, EventArgs e)
        {
            FxPageCollection pageCollection = this.Value as FxPageCollection;
            if (pageCollection != null && pageCollection.SelectedRow != null)
            {
                foreach (FxListViewItem lvitem in this.objList.Items)
                {
                    // Only a row on the loaded page can be selected; otherwise the list selection
                    // is left unchanged.
                    if (lvitem.Tag.Equals(pageCollection.SelectedRow))
                    {
                        lvitem.Selected = true;
                        break;
                    }
                }
            }
        }

        private void objList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            bool ascending = true;
            int columnIndex = e.Column;
            FxListComparer oldComparer = this.objList.ListViewItemSorter as FxListComparer;
            if (oldComparer != null)
            {
                // Clicking the sorted column again flips the direction; clicking a different
                // column starts ascending.
                if (columnIndex == oldComparer.ColumnIndex)
                {
                    ascending = !oldComparer.Ascending;
                }
            }
            // Assigning a sorter makes the ListView sort its rows at once, and only the loaded
            // page is sorted.
            this.objList.ListViewItemSorter = new FxListComparer(this.objList, columnIndex, ascending);
        }

        private void objList_Click(object sender, EventArgs e)
        {
            foreach (FxListViewItem lvitem in this.objList.SelectedItems)
            {
                FxDBObject item = lvitem.Tag as FxDBObject;
                // The first selected row whose full object can still be loaded becomes the
                // collection's SelectedRow.
                FxObject fullObject = item.GetFullObject();
                if (fullObject != null)
                {
                    FxPageCollection pageCollection = this.Value as FxPageCollection;
                    if (pageCollection != null)
                    {
                        pageCollection.SelectedRow = fullObject;
                    }
                    break;
                }
                // When the object can't be loaded and the list is visible, a deletion of its
                // record is broadcast through ObjectChanged and an error message is shown; a
                // hidden list moves on to the next selected row.
                if (this.Visible)
                {
                    System.Diagnostics.Trace.WriteLine("Emulating object deletion because it can't be found in database");
                    ((FxFramework)FxFramework.Client).ObjectChanged(new FxDBUpdatedEventData(new FxRecordUpdatedEventArgs((FxReference)item)));
                    ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox("!strMessageBoxErrorObjectDeleted", "!strMessageBoxTitleError", MessageBoxIcon.Asterisk, MessageBoxButtons.OK, 0);
                    break;
                }
            }
        }

        private void control_FilterChanged(object sender, EventArgs e)
        {
            FxPageCollection pageCollection = this.Value as FxPageCollection;
            if (pageCollection != null)
            {
                // The total is set before the fetch because the fetch offsets are computed from
                // NumItems.
                this.foot.NumItems = FxFramework.Client.GetObjectsNumber(pageCollection.Filter);
                this.ReadObjectsFromDB();
                // Resets the local insert count and returns to the first page.
                this.foot.SpecialItemsFirstPage = 0;
                this.foot.CurrentPage = 0;
            }
        }

        private class FxListComparer : IComparer
        {
            FxListView listView;
            private int columnIndex;
            private bool ascending;
            public FxListComparer(FxListView listView, int columnIndex, bool ascending)
            {
                this.columnIndex = columnIndex;
                this.ascending = ascending;
                this.listView = listView;
            }
            public int ColumnIndex
            {
                get
                {
                    return columnIndex;
                }
            }
            public bool Ascending
            {
                get
                {
                    return ascending;
                }
            }
            #region IComparer Members

            public int Compare(object x, object y)
            {
                int result = 0;
                FxListViewItem itemx = x as FxListViewItem;
                FxListViewItem itemy = y as FxListViewItem;
                bool searched = false;
                CymeNix.Framework.Reflection.FxClientClassPropertyInfo property = this.listView.Columns[this.columnIndex].Tag as CymeNix.Framework.Reflection.FxClientClassPropertyInfo;
                // DateTime columns compare by parsing the cell text with the current culture; a
                // missing item or an empty cell counts as DateTime.MinValue, so blanks sort first
                // when ascending.
                if (property != null && property.Property != null && property.Property.PropertyType == typeof(DateTime))
                {
                    try
                    {
                        DateTime datex = itemx == null ? DateTime.MinValue : String.IsNullOrEmpty(itemx.SubItems[this.columnIndex].Text) ? DateTime.MinValue : DateTime.Parse(itemx.SubItems[this.columnIndex].Text, System.Globalization.CultureInfo.CurrentCulture);
                        DateTime datey = itemy == null ? DateTime.MinValue : String.IsNullOrEmpty(itemy.SubItems[this.columnIndex].Text) ? DateTime.MinValue : DateTime.Parse(itemy.SubItems[this.columnIndex].Text, System.Globalization.CultureInfo.CurrentCulture);
                        result = DateTime.Compare(datex, datey);
                        searched = true;
                    }
                    catch
                    {
                        // If either text fails to parse, both cells fall back to the text
                        // comparison below.
                        searched = false;
                    }
                }
                else
                {
                    searched = false;
                }
                if (!searched)
                {
                    string texty = itemx == null ? "" : itemx.SubItems[this.columnIndex].Text;
                    string texty2 = itemy == null ? "" : itemy.SubItems[this.columnIndex].Text;
                    // String.Compare without options compares using the current culture.
                    result = String.Compare(texty, texty2);
                }
                // Descending order negates the result.
                if (this.ascending)
                    return result;
                else
                    return -result;
            }

            #endregion
        }

        protected override void OnResize(EventArgs e)
        {
            if (objList != null)
            {
                // The list is docked at the top, so it gets everything above the footer row: a
                // height of 200 with a RowHeight of 20 leaves 180.
                this.objList.Height = this.Height - RowHeight;
            }
            base.OnResize(e);
        }

        private void control_ExportListFired(object sender, EventArgs e)
        {
            if (objList != null)
            {
                // Print and export both work on the list control, so they cover only the rows of
                // the loaded page.
                FxPrintExportList printExport = new FxPrintExportList(objList, ((Control)this).TopLevelControl);
                printExport.Export();
            }
        }

        private void control_PrintListFired(object sender, EventArgs e)
        {
            if (objList != null)
            {
                FxPrintExportList printExport = new FxPrintExportList(objList, ((Control)this).TopLevelControl);
                printExport.Print();
            }
        }

        private void foot_CurrentPageChanged(object sender, EventArgs e)
        {
            // Each page change clears the list and fetches that page.
            this.ReadObjectsFromDB();
        }
        #endregion
    }
}
