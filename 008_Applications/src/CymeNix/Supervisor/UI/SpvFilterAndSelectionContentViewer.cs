/*
 * Lets the user edit which single units belong to a patrol or a unit group held by an
 * SpvFilterAndSelection value, and in what order. Setting Value, or the value raising
 * ObjectChanged, runs control_ObjectChanged: it reads the patrol or group, decides editMode, moves
 * the ObjectUpdated listeners, and has CreateOrChangeControls add or remove the tree, lists, check
 * box and buttons before ResizeControls lays them out. In edit mode the tree picks a unit query,
 * the filter list shows its result, and the buttons move units into the ordered selected list;
 * each change is republished through FireSelectedUnitsListChanges. ApplyChanges compares
 * selectedUnits with startUnits, the units loaded at start, to delete, insert or reorder the
 * stored link objects.
 */
using System;
using System.Collections.Generic;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using System.Windows.Forms;
using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;
using CymeNix.Supervisor.Patrol;
using System.Drawing;
using CymeNix.Framework.WinUI;

namespace CymeNix.Supervisor.UI
{
    public partial class SpvFilterAndSelectionContentViewer : FxContentViewer
    {
        /// <summary>
        /// The designer part only creates the component container; every child control is built
        /// later, once a value arrives and control_ObjectChanged runs.
        /// </summary>
        public SpvFilterAndSelectionContentViewer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Defaults to 400 and takes the property attribute's Width instead when that is not -1, so
        /// -1 means no explicit width; for example Width 250 gives MinWidth 250. WidthStyle checks
        /// the same Width.
        /// </summary>
        public override int MinWidth
        {
            get
            {
                int width = 400;
                if (this.PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                {
                    width = this.PropertyViewer.Property.FxPropertyAttribute.Width;
                }
                return width;
            }
        }
        /// <summary>
        /// Keeps the base style unless the property attribute declares a Height other than -1, in
        /// which case the height becomes Fixed; MinHeight then returns that same Height.
        /// </summary>
        public override FxHeightStyle HeightStyle
        {
            get
            {
                FxHeightStyle heightStyle = base.HeightStyle;
                if (this.PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                {
                    heightStyle = FxHeightStyle.Fixed;
                }
                return heightStyle;
            }
        }
        /// <summary>
        /// Mirrors HeightStyle for the width: any attribute Width other than -1 makes the width
        /// Fixed, and MinWidth returns that Width.
        /// </summary>
        public override FxWidthStyle WidthStyle
        {
            get
            {
                FxWidthStyle widthStyle = base.WidthStyle;
                if (this.PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                {
                    widthStyle = FxWidthStyle.Fixed;
                }
                return widthStyle;
            }
        }
        /// <summary>
        /// Defaults to 110 and takes the attribute's Height when it is not -1; for example Height
        /// 300 gives MinHeight 300.
        /// </summary>
        public override int MinHeight
        {
            get
            {
                int number = 110;
                if (this.PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                {
                    number = this.PropertyViewer.Property.FxPropertyAttribute.Height;
                }
                return number;
            }
        }
        /// <summary>
        /// Setting the value moves the ObjectChanged subscription from the old
        /// SpvFilterAndSelection to the new one and then refreshes at once, so the controls always
        /// match the value just assigned.
        /// </summary>
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // The getter returns base.Value, so at this point it still gives the old value,
                // because base.Value is only replaced below.
                if (this.Value != null)
                {
                    SpvFilterAndSelection oldValue = this.Value as SpvFilterAndSelection;
                    if (oldValue != null)
                    {
                        oldValue.ObjectChanged -= control_ObjectChanged;
                    }
                }
                base.Value = value;
                // BeforeObjectChanged lets the control detach from the old patrol or group before
                // the value swaps them. ObjectChanged then rebuilds the controls for the new ones.
                if (value is SpvFilterAndSelection)
                {
                    (value as SpvFilterAndSelection).BeforeObjectChanged += control_BeforeObjectChanged;
                    (value as SpvFilterAndSelection).ObjectChanged += control_ObjectChanged;
                }
                // Called for any value. control_ObjectChanged does nothing unless Value is an
                // SpvFilterAndSelection, so a null or unrelated value leaves the controls as they
                // were.
                control_ObjectChanged(this, EventArgs.Empty);
            }
        }

        #region Change Controls Methods
        /// <summary>
        /// Checks each control against editMode, currentPatrol and currentGroup. It creates or
        /// reuses the control when the control belongs on screen and otherwise only removes it from
        /// Controls. Removed controls stay in their fields, and later calls reuse them.
        /// </summary>
        private void CreateOrChangeControls()
        {
            #region Check box
            // The check box belongs only to an edited patrol that is not permanent. Groups never
            // get one, so chkSelectAllUnits can stay null for a group.
            if (editMode && currentPatrol != null && !currentPatrol.PatrolIsPermanent)
            {
                CreateOrChangeCheckBox();
            }
            else if (Controls.Contains(chkSelectAllUnits))
            {
                Controls.Remove(chkSelectAllUnits);
            }
            #endregion
            #region List
            // The filter list, the tree and the buttons share one condition: edit mode with either
            // a non-permanent patrol or any group.
            if (editMode && ((currentPatrol != null && !currentPatrol.PatrolIsPermanent) || currentGroup != null))
            {
                CreateOrChangeFilterUnitsList();
            }
            else if (Controls.Contains(lstListFilter))
            {
                Controls.Remove(lstListFilter);
            }
            #endregion
            #region Tree
            if (editMode && ((currentPatrol != null && !currentPatrol.PatrolIsPermanent) || currentGroup != null))
            {
                CreateOrChangeTreeFilter();
            }
            else if (Controls.Contains(treeFilter))
            {
                Controls.Remove(treeFilter);
            }
            #endregion
            #region Selected Units
            // The selected list also appears outside edit mode, for a non-permanent patrol that
            // does not apply to all units, and it is always present for a group. For example, a
            // saved patrol with ApplyToAllUnits set shows no list, and OnPaint draws a notice
            // instead.
            if (((editMode || (currentPatrol != null && !currentPatrol.ApplyToAllUnits)) && (currentPatrol != null && !currentPatrol.PatrolIsPermanent)) || currentGroup != null)
            {
                CreateOrChangeSelectedUnitsList();
            }
            else if (Controls.Contains(lstSelectedList))
            {
                Controls.Remove(lstSelectedList);
            }
            #endregion
            #region Buttons
            if (editMode && ((currentPatrol != null && !currentPatrol.PatrolIsPermanent) || currentGroup != null))
            {
                CreateButtons();
            }
            else
            {
                RemoveButtons();
            }
            #endregion

            // Applies the check box state to the visibility of the editing controls now that all
            // of them exist. For a group the check box is null, which the handler treats as
            // unchecked, so every editing control is shown.
            if (editMode && ((currentPatrol != null && !currentPatrol.PatrolIsPermanent) || currentGroup != null))
            {
                chkSelectAllUnits_CheckStateChanged(this, EventArgs.Empty);
            }
            // Repaints so OnPaint redraws the captions or notices that go with the new layout.
            Invalidate();
        }
        /// <summary>
        /// Creates each of the six buttons only once and sizes it from its localized text measured
        /// in the control's font. Every call then matches the widths within each pair and adds any
        /// button that is not yet a child. ResizeControls later overrides the size of the two add
        /// buttons.
        /// </summary>
        private void CreateButtons()
        {
            using (Graphics g = FxViewer.GetGraphics(this))
            {
                if (btnAddAllUnits == null)
                {
                    btnAddAllUnits = new FxButton();
                    btnAddAllUnits.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageSelectAllList");
                    SizeF size = g.MeasureString(btnAddAllUnits.Text, this.Font);
                    Size btnSize = size.ToSize();
                    btnSize.Width += 1;
                    btnSize.Height += 1;
                    btnAddAllUnits.Size = btnSize;
                    btnAddAllUnits.Name = "btnAddAllUnits";
                    btnAddAllUnits.Click += new EventHandler(btnAddAllUnits_Click);
                }
                if (btnAddUnit == null)
                {
                    btnAddUnit = new FxButton();
                    btnAddUnit.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageSelectOneInList");
                    SizeF size = g.MeasureString(btnAddUnit.Text, this.Font);
                    Size btnSize = size.ToSize();
                    // btnAddUnit is made at least as large as btnAddAllUnits, which always exists
                    // by now because it is created first in this method.
                    btnSize.Width = Math.Max(btnAddAllUnits.Width, btnSize.Width + 1);
                    btnSize.Height = Math.Max(btnAddAllUnits.Height, btnSize.Height + 1);
                    btnAddUnit.Size = btnSize;
                    btnAddUnit.Name = "btnAddUnit";
                    btnAddUnit.Click += new EventHandler(btnAddUnit_Click);
                }
                if (btnRemoveUnit == null)
                {
                    btnRemoveUnit = new FxButton();
                    btnRemoveUnit.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageRemoveOneInList");
                    SizeF size = g.MeasureString(btnRemoveUnit.Text, this.Font);
                    Size btnSize = size.ToSize();
                    // The remove and order buttons get 20 extra pixels of width as padding, where
                    // the add buttons get only 1.
                    btnSize.Width += 20;
                    btnSize.Height += 1;
                    btnRemoveUnit.Size = btnSize;
                    btnRemoveUnit.Name = "btnRemoveUnit";
                    btnRemoveUnit.Click += new EventHandler(btnRemoveUnit_Click);
                }
                if (btnRemoveAllUnits == null)
                {
                    btnRemoveAllUnits = new FxButton();
                    btnRemoveAllUnits.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageClearList");
                    SizeF size = g.MeasureString(btnRemoveAllUnits.Text, this.Font);
                    Size btnSize = size.ToSize();
                    btnSize.Width += 20;
                    btnSize.Height += 1;
                    btnRemoveAllUnits.Size = btnSize;
                    btnRemoveAllUnits.Name = "btnRemoveAllUnits";
                    btnRemoveAllUnits.Click += new EventHandler(btnRemoveAllUnits_Click);
                }
                if (btnUpOrder == null)
                {
                    btnUpOrder = new FxButton();
                    btnUpOrder.Text = FxFramework.Framework.Translator.GetLocalizedString("!strEnumFxMatrixCommandsSortUp");
                    SizeF size = g.MeasureString(btnUpOrder.Text, this.Font);
                    Size btnSize = size.ToSize();
                    btnSize.Width += 20;
                    btnSize.Height += 1;
                    btnUpOrder.Size = btnSize;
                    btnUpOrder.Name = "btnUpOrder";
                    btnUpOrder.Click += new EventHandler(btnUpOrder_Click);
                }
                if (btnDownOrder == null)
                {
                    btnDownOrder = new FxButton();
                    btnDownOrder.Text = FxFramework.Framework.Translator.GetLocalizedString("!strEnumFxMatrixCommandsSortDown");
                    SizeF size = g.MeasureString(btnDownOrder.Text, this.Font);
                    Size btnSize = size.ToSize();
                    btnSize.Width += 20;
                    btnSize.Height += 1;
                    btnDownOrder.Size = btnSize;
                    btnDownOrder.Name = "btnDownOrder";
                    btnDownOrder.Click += new EventHandler(btnDownOrder_Click);
                }
                // Each pair shares the wider of its two widths so the buttons line up in a column.
                // For example, widths 80 and 95 both become 95, and the height of all four is
                // fixed at 24.
                btnRemoveUnit.Width = btnRemoveAllUnits.Width = Math.Max(btnRemoveUnit.Width, btnRemoveAllUnits.Width);
                btnUpOrder.Width = btnDownOrder.Width = Math.Max(btnUpOrder.Width, btnDownOrder.Width);
                btnRemoveUnit.Height = btnRemoveAllUnits.Height = 24;
                btnUpOrder.Height = btnDownOrder.Height = 24;
            }
            if (!Controls.Contains(btnAddAllUnits))
            {
                Controls.Add(btnAddAllUnits);
            }
            if (!Controls.Contains(btnAddUnit))
            {
                Controls.Add(btnAddUnit);
            }
            if (!Controls.Contains(btnRemoveUnit))
            {
                Controls.Add(btnRemoveUnit);
            }
            if (!Controls.Contains(btnRemoveAllUnits))
            {
                Controls.Add(btnRemoveAllUnits);
            }
            if (!Controls.Contains(btnUpOrder))
            {
                Controls.Add(btnUpOrder);
            }
            if (!Controls.Contains(btnDownOrder))
            {
                Controls.Add(btnDownOrder);
            }
        }
        /// <summary>
        /// Only detaches the buttons from Controls. The instances stay in their fields, so
        /// CreateButtons can add them again without rebuilding them.
        /// </summary>
        private void RemoveButtons()
        {
            if (Controls.Contains(btnAddAllUnits))
            {
                Controls.Remove(btnAddAllUnits);
            }
            if (Controls.Contains(btnAddUnit))
            {
                Controls.Remove(btnAddUnit);
            }
            if (Controls.Contains(btnRemoveUnit))
            {
                Controls.Remove(btnRemoveUnit);
            }
            if (Controls.Contains(btnRemoveAllUnits))
            {
                Controls.Remove(btnRemoveAllUnits);
            }
            if (Controls.Contains(btnUpOrder))
            {
                Controls.Remove(btnUpOrder);
            }
            if (Controls.Contains(btnDownOrder))
            {
                Controls.Remove(btnDownOrder);
            }
        }
        /// <summary>
        /// Creates the check box once. Every call resets its state from the patrol's
        /// ApplyToAllUnits, so a rebuild replaces an unsaved toggle with the stored flag. Enabled
        /// follows editMode, which the only caller requires to be true.
        /// </summary>
        private void CreateOrChangeCheckBox()
        {
            if (this.chkSelectAllUnits == null)
            {
                chkSelectAllUnits = new FxCheckBox();
                chkSelectAllUnits.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvPatrolApplyToAllUnitsLabel");
                chkSelectAllUnits.Name = "chkSelectAllUnits";
            }
            chkSelectAllUnits.CheckState = this.currentPatrol != null && this.currentPatrol.ApplyToAllUnits ? CheckState.Checked : CheckState.Unchecked;
            chkSelectAllUnits.CheckStateChanged += new EventHandler(chkSelectAllUnits_CheckStateChanged);
            chkSelectAllUnits.Enabled = editMode;
            if (!Controls.Contains(chkSelectAllUnits))
            {
                Controls.Add(chkSelectAllUnits);
            }
        }
        /// <summary>
        /// Builds the filter tree only once. Each root node holds an FxCollection of SpvSingleUnit
        /// that AfterSelect queries. The first node is selected only after the handlers are
        /// attached, so its query fills the filter list at once.
        /// </summary>
        private void CreateOrChangeTreeFilter()
        {
            if (this.treeFilter == null)
            {
                treeFilter = new FxTreeView();
                treeFilter.Name = "treeFilter";
                treeFilter.ShowLines = false;
                treeFilter.ShowRootLines = false;
                treeFilter.ShowPlusMinus = true;
                treeFilter.ImageList = ((FxClientReflector)FxFramework.Framework.Reflector).SmallIcons;
                List<FxCollection> nodes = new List<FxCollection>();
                // The first collection gets an empty name array and becomes the default selection.
                // The others pass the property names listed in their arrays to FxCollection.
                nodes.Add(new FxCollection(typeof(SpvSingleUnit), "!strAutofilterAllUnits", new string[0]));
                nodes.Add(new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByAddress", new string[] { "Country", "Region", "City", "ZipCode" }));
                nodes.Add(new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByClient", new string[] { "Client", "Country", "Region", "City", "ZipCode" }));
                nodes.Add(new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByState", new string[] { "StateText" }));
                nodes.Add(new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByUnitVersion", new string[] { "UnitVersionStr" }));
                nodes.Add(new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByUnitPatrol", new string[] { "Patrol" }));
                nodes.Add(new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByUnitVersionState", new string[] { "StateUnitVersion" }));
                FxTreeNode dfSelectd = null;
                this.treeFilter.BeginUpdate();
                foreach (FxCollection item in nodes)
                {
                    FxTreeNode node = new FxTreeNode();
                    node.Text = item.Name;
                    node.ImageIndex = item.GetIconIndex();
                    node.Tag = item;
                    this.treeFilter.Nodes.Add(node);
                    // An empty placeholder child makes the node expandable before any children are
                    // known. treeFilter_BeforeExpand later replaces it with real children or
                    // cancels the expansion.
                    node.Nodes.Add(new FxTreeNode());
                    if (dfSelectd == null)
                    {
                        dfSelectd = node;
                    }
                }
                this.treeFilter.EndUpdate();
                treeFilter.AfterSelect += new FxTreeViewEventHandler(treeFilter_AfterSelect);
                treeFilter.BeforeExpand += new FxTreeViewCancelEventHandler(treeFilter_BeforeExpand);
                // CreateOrChangeControls creates lstListFilter before the tree, so the AfterSelect
                // raised here already has a list to fill.
                treeFilter.SelectedNode = dfSelectd;
            }
            if (!Controls.Contains(treeFilter))
            {
                Controls.Add(treeFilter);
            }
        }
        /// <summary>
        /// Built once in Details view with two columns: the unit name, and a second column that
        /// treeFilter_AfterSelect fills with a patrol name. MultiSelect is off because the add-one
        /// button reads only the first selected row.
        /// </summary>
        private void CreateOrChangeFilterUnitsList()
        {
            if (this.lstListFilter == null)
            {
                lstListFilter = new FxListView();
                lstListFilter.AllowColumnReorder = false;
                lstListFilter.FullRowSelect = true;
                lstListFilter.HideSelection = true;
                lstListFilter.MultiSelect = false;
                lstListFilter.Name = "SelectedUnits";
                lstListFilter.SmallImageList = ((FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
                lstListFilter.LargeImageList = ((FxClientReflector)FxFramework.Client.Reflector).LargeIcons;
                lstListFilter.View = View.Details;

                FxColumnHeader columnHeader = new FxColumnHeader();
                columnHeader.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvPatrolUnitUnitLabel");
                lstListFilter.Columns.Add(columnHeader);
                columnHeader = new FxColumnHeader();
                columnHeader.Text = FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvTourObjectName");
                lstListFilter.Columns.Add(columnHeader);
            }
            if (!Controls.Contains(lstListFilter))
            {
                Controls.Add(lstListFilter);
            }
        }
        /// <summary>
        /// Reloads the selected list from the stored link rows, SpvPatrolUnit for a patrol or
        /// SpvUnitGroupSingleUnit for a group, and resolves each row to its full SpvSingleUnit. It
        /// also rebuilds startUnits, the baseline that ApplyChanges compares against.
        /// </summary>
        private void CreateOrChangeSelectedUnitsList()
        {
            if (this.lstSelectedList == null)
            {
                lstSelectedList = new FxListView();
                lstSelectedList.AllowColumnReorder = false;
                lstSelectedList.FullRowSelect = true;
                lstSelectedList.HideSelection = true;
                lstSelectedList.MultiSelect = false;
                lstSelectedList.Name = "SelectedUnits";
                lstSelectedList.SmallImageList = ((FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
                lstSelectedList.LargeImageList = ((FxClientReflector)FxFramework.Client.Reflector).LargeIcons;

                FxColumnHeader columnHeader = new FxColumnHeader();
                columnHeader.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvPatrolUnitUnitLabel");
                lstSelectedList.Columns.Add(columnHeader);
            }
            else
            {
                // An existing list is emptied here because each call repopulates it from the
                // stored rows.
                this.lstSelectedList.Items.Clear();
            }
            lstSelectedList.View = View.List;
            this.startUnits.Clear();
            System.Collections.IList units = null;
            if (this.currentPatrol != null)
            {
                // PatrolUnits and GroupUnits query once and cache the result.
                // control_ObjectChanged and the ObjectUpdated handlers clear the cache beforehand,
                // so the query runs for the current patrol or group.
                units = this.PatrolUnits.Objects;
            }
            else if (this.currentGroup != null)
            {
                units = this.GroupUnits.Objects;
            }
            if (units != null && units.Count > 0)
            {
                if (this.currentPatrol != null)
                {
                    foreach (SpvPatrolUnit unit in units)
                    {
                        SpvSingleUnit realUnit = unit.Unit.GetFullObject() as SpvSingleUnit;
                        this.startUnits.Add(realUnit);
                        // The stored OrderNumber becomes the insert position, and AddSelectedUnit
                        // appends when that position is past the end.
                        AddSelectedUnit(realUnit, unit.OrderNumber);
                    }
                }
                else if (this.currentGroup != null)
                {
                    foreach (SpvUnitGroupSingleUnit unit in units)
                    {
                        SpvSingleUnit realUnit = unit.Unit.GetFullObject() as SpvSingleUnit;
                        this.startUnits.Add(realUnit);
                        AddSelectedUnit(realUnit, unit.OrderNumber);
                    }
                }
                // Copies the freshly loaded rows into selectedUnits and the value. It is skipped
                // when nothing was loaded.
                FireSelectedUnitsListChanges();
            }
            // A width of -1 sizes the column to its longest item, as in a WinForms ListView.
            lstSelectedList.Columns[0].Width = -1;
            if (!Controls.Contains(lstSelectedList))
            {
                Controls.Add(lstSelectedList);
            }
        }
        /// <summary>
        /// Appends when orderInlist is -1, when the list is empty, or when the index is at or
        /// beyond Count; otherwise inserts at that index. For example, rows with orders 2, 0 and 1
        /// arriving as A, B, C give [A], then [B,A], then [B,C,A].
        /// </summary>
        private void AddSelectedUnit(SpvSingleUnit unit, int orderInlist)
        {
            FxListViewItem newItem = new FxListViewItem();
            newItem.Text = unit.Name;
            newItem.ImageIndex = unit.GetIconIndex();
            newItem.Tag = unit;
            if (orderInlist == -1 || this.lstSelectedList.Items.Count == 0 || orderInlist >= this.lstSelectedList.Items.Count)
            {
                this.lstSelectedList.Items.Add(newItem);
            }
            else
            {
                this.lstSelectedList.Items.Insert(orderInlist, newItem, true);
            }
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Lays out the children before the base class raises Resize.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            this.ResizeControls();
            base.OnResize(e);
        }
        /// <summary>
        /// Uses one of two layouts. In edit mode, the check box sits on top, then three equal
        /// columns (tree, filter list, selected list), with the add buttons between the filter list
        /// and the selected list and the remove and order buttons at the right edge. Otherwise only
        /// the selected list is shown, filling the control.
        /// </summary>
        private void ResizeControls()
        {
            if (editMode && ((currentPatrol != null && !currentPatrol.PatrolIsPermanent) || currentGroup != null))
            {
                #region Ajusta os tamanhos dos contorles
                int top;
                Size size = FxViewer.Separation;
                // Without a check box, as for a group, the columns start two separations from the
                // top, which leaves room for the captions OnPaint draws above them.
                top = size.Height * 2;
                if (chkSelectAllUnits != null)
                {
                    chkSelectAllUnits.Location = new Point(FxViewer.Separation.Width, FxViewer.Separation.Height);
                    chkSelectAllUnits.Width = this.Width - FxViewer.Separation.Width * 2;
                    // Four separations below the check box leave space for the column captions,
                    // which OnPaint draws two separations above each column.
                    top = chkSelectAllUnits.Bottom + FxViewer.Separation.Height * 4;
                }
                // The add buttons are forced to 38 by 24 here, replacing the text-based size
                // CreateButtons gave them.
                btnAddAllUnits.Size = new Size(38, 24);
                btnAddUnit.Size = btnAddAllUnits.Size;
                // The width left after seven separations, the add-button column and the
                // remove-button column is split three ways. For example, width 800, separation 5,
                // add 38 and remove 100 give (800 - 35 - 38 - 100) / 3 = 209.
                this.listWidth = (this.Width - FxViewer.Separation.Width * 7 - btnAddAllUnits.Width - btnRemoveUnit.Width) / 3;
                #region List/Tree Filter
                treeFilter.Location = new Point(FxViewer.Separation.Width, top);
                treeFilter.Size = new Size(this.listWidth, this.Height - lstSelectedList.Top - FxViewer.Separation.Height);
                // The filter list starts at the tree's right edge, so the two columns touch with
                // no gap.
                lstListFilter.Location = new Point(treeFilter.Right, treeFilter.Top);
                lstListFilter.Size = new Size(this.listWidth, this.Height - lstSelectedList.Top - FxViewer.Separation.Height);
                #endregion
                #region Buttons
                // Add-all sits four separations below the top of the columns, and add-one sits
                // four separations above their bottom.
                btnAddAllUnits.Location = new Point(lstListFilter.Right + FxViewer.Separation.Width * 2, treeFilter.Top + FxViewer.Separation.Height * 4);
                btnAddUnit.Location = new Point(btnAddAllUnits.Left, treeFilter.Bottom - FxViewer.Separation.Height * 4 - btnAddAllUnits.Height);
                #endregion
                #region List Selected Units
                lstSelectedList.Location = new Point(btnAddAllUnits.Right + FxViewer.Separation.Width * 2, treeFilter.Top);
                lstSelectedList.Size = new Size(this.listWidth, this.Height - lstSelectedList.Top - FxViewer.Separation.Height);
                #endregion
                #region Buttons
                // The remove button is right-aligned one separation from the edge. The other three
                // buttons stack below it, with a wider gap before the order pair.
                btnRemoveUnit.Location = new Point(this.Width - FxViewer.Separation.Width - btnRemoveUnit.Width, lstSelectedList.Top);
                btnRemoveAllUnits.Location = new Point(btnRemoveUnit.Left, btnRemoveUnit.Bottom + FxViewer.Separation.Height);
                btnUpOrder.Location = new Point(btnRemoveUnit.Left, btnRemoveAllUnits.Bottom + FxViewer.Separation.Height * 4);
                btnDownOrder.Location = new Point(btnRemoveUnit.Left, btnUpOrder.Bottom + FxViewer.Separation.Height);
                #endregion
                #endregion
            }
            else if ((lstSelectedList != null && (editMode || (this.currentPatrol != null && !this.currentPatrol.ApplyToAllUnits))) || (!editMode && currentGroup != null))
            {
                // Outside edit mode the selected list is the only child, placed at one separation
                // from the top-left and filling the rest with the same margin.
                lstSelectedList.Location = new Point(FxViewer.Separation.Width, FxViewer.Separation.Height);
                lstSelectedList.Size = new Size(this.Width - FxViewer.Separation.Width * 2, this.Height - lstSelectedList.Top - FxViewer.Separation.Height);
            }
        }
        /// <summary>
        /// Detaches from the current patrol or group before the value replaces them, so
        /// ObjectUpdated on the old objects no longer reaches this control. control_ObjectChanged
        /// attaches to the new ones.
        /// </summary>
        private void control_BeforeObjectChanged(object sender, EventArgs e)
        {
            this.RemoveListeners();
        }
        /// <summary>
        /// The central refresh. It drops the cached unit queries, takes the patrol and group from
        /// the value, moves the listeners, recomputes editMode, looks up the all-units patrol name,
        /// then rebuilds and lays out the controls.
        /// </summary>
        private void control_ObjectChanged(object sender, EventArgs e)
        {
            SpvFilterAndSelection src = this.Value as SpvFilterAndSelection;
            if (src != null)
            {
                if (this.isListening)
                {
                    this.RemoveListeners();
                }
                // Clearing the caches makes PatrolUnits and GroupUnits query again for the objects
                // read on the next lines.
                this.patrolUnits = null;
                this.groupUnits = null;
                this.currentPatrol = src.Patrol;
                this.currentGroup = src.Group;
                // RemoveListeners resets isListening, so this branch always runs and subscribes
                // exactly once to the new patrol or group.
                if (!isListening)
                {
                    isListening = true;
                    this.AddListeners();
                }
                if (this.currentPatrol != null)
                {
                    // A new object or an edit clone means edit mode. If both a patrol and a group
                    // are set, the group decides, being assigned last; if neither is set, editMode
                    // keeps its previous value.
                    editMode = this.currentPatrol.IsEditClone || this.currentPatrol.IsNew;
                }
                if (this.currentGroup != null)
                {
                    editMode = this.currentGroup.IsEditClone || this.currentGroup.IsNew;
                }
                if (this.currentPatrol != null)
                {
                    // Queries non-permanent patrols that apply to all units. The first one's name
                    // becomes the fallback patrol label in the filter list, or the empty string
                    // when there is none.
                    FxCollection patrols = new FxCollection(typeof(SpvPatrol));
                    patrols.AddCondition("PatrolIsPermanent", FxOperator.Equals, false);
                    patrols.AddCondition("ApplyToAllUnits", FxOperator.Equals, true);
                    patrols.GetObjects();
                    patrolWithAllUnits = patrols.HaveObjects() ? (patrols.Objects[0] as SpvPatrol).Name : "";
                }
                CreateOrChangeControls();
                ResizeControls();
            }
        }
        /// <summary>
        /// Only outside edit mode does an update to the saved patrol rebuild the view from its
        /// cached version. In edit mode updates are ignored, so a rebuild does not reload the list
        /// and discard the user's pending selection.
        /// </summary>
        private void currentPatrol_ObjectUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            SpvFilterAndSelection value = this.Value as SpvFilterAndSelection;
            if (value != null && !editMode)
            {
                this.patrolUnits = null;
                // If no cached version is returned, currentPatrol becomes null and editMode keeps
                // its previous value.
                this.currentPatrol = this.currentPatrol.GetCachedVersion() as SpvPatrol;
                if (this.currentPatrol != null)
                {
                    editMode = this.currentPatrol.IsEditClone || this.currentPatrol.IsNew;
                }
                CreateOrChangeControls();
                ResizeControls();
            }
        }
        /// <summary>
        /// Same as currentPatrol_ObjectUpdated, for a group: it drops the cached group rows, swaps
        /// in the cached group and rebuilds, but only outside edit mode.
        /// </summary>
        private void currentGroup_ObjectUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            SpvFilterAndSelection value = this.Value as SpvFilterAndSelection;
            if (value != null && !editMode)
            {
                this.groupUnits = null;
                this.currentGroup = this.currentGroup.GetCachedVersion() as SpvUnitGroup;
                if (this.currentGroup != null)
                {
                    editMode = this.currentGroup.IsEditClone || this.currentGroup.IsNew;
                }
                CreateOrChangeControls();
                ResizeControls();
            }
        }
        /// <summary>
        /// All editing controls share one visibility: shown when the check box is null or
        /// unchecked, hidden when "apply to all units" is checked. Outside edit mode the call
        /// changes nothing.
        /// </summary>
        private void chkSelectAllUnits_CheckStateChanged(object sender, EventArgs e)
        {
            if (editMode)
            {
                lstListFilter.Visible = lstSelectedList.Visible = treeFilter.Visible = btnAddAllUnits.Visible = btnAddUnit.Visible = btnRemoveUnit.Visible = btnRemoveAllUnits.Visible = btnUpOrder.Visible = btnDownOrder.Visible = chkSelectAllUnits == null || chkSelectAllUnits.CheckState == CheckState.Unchecked;
                Invalidate();
            }
        }

        /// <summary>
        /// Runs the selected node's collection query and lists every unit it returns. The second
        /// column holds the unit's own patrol name, else the all-units patrol name, else empty. The
        /// add buttons pass that text to DoQuestionIfHavePatrol.
        /// </summary>
        private void treeFilter_AfterSelect(object sender, FxTreeViewEventArgs e)
        {
            FxTreeNode node = e.Node;
            if (this.lstListFilter != null)
            {
                this.lstListFilter.Items.Clear();
                FxCollection filterColection = node.Tag as FxCollection;
                // The query runs on every selection, so the list shows current data rather than a
                // result kept from an earlier pick.
                filterColection.GetObjects();
                if (filterColection.HaveObjects())
                {
                    foreach (SpvSingleUnit unit in filterColection.Objects)
                    {
                        FxListViewItem newItem = new FxListViewItem();
                        newItem.Text = unit.Name;
                        // A unit without a patrol reference, or whose reference resolves to null,
                        // falls back to patrolWithAllUnits.
                        var reference = unit.Patrol != null ? unit.Patrol.GetDBObject() : null;
                        newItem.SubItems.Add(reference != null ? reference.Name : !string.IsNullOrEmpty(patrolWithAllUnits) ? patrolWithAllUnits : "");
                        newItem.ImageIndex = unit.GetIconIndex();
                        newItem.Tag = unit;
                        this.lstListFilter.Items.Add(newItem);
                    }
                }
                foreach (FxColumnHeader columnHeader in this.lstListFilter.Columns)
                {
                    // Each column is autosized to its content after the rows are added.
                    columnHeader.Width = -1;
                }
            }
        }
        /// <summary>
        /// Loads children lazily. It asks the node's tag for its children and cancels the expansion
        /// when there are none, leaving the placeholder in place. Otherwise it replaces the
        /// placeholder with one node per FxCollection child, each given its own placeholder so
        /// deeper levels load the same way.
        /// </summary>
        private void treeFilter_BeforeExpand(object sender, FxTreeViewCancelEventArgs e)
        {
            FxTreeNode node = e.Node;
            IFxNode actIfxNode = node.Tag as IFxNode;
            System.Collections.ICollection nodes = actIfxNode.GetChildren();
            if (nodes == null || nodes.Count <= 0)
            {
                e.Cancel = true;
                return;
            }
            this.treeFilter.BeginUpdate();
            node.Nodes.Clear();
            foreach (IFxNode curIfxNode in nodes)
            {
                FxTreeNode newNode = new FxTreeNode();
                FxCollection coll = curIfxNode as FxCollection;
                // A child that is not an FxCollection stops the loop and cancels the expansion;
                // nodes already added stay in the tree.
                if (coll == null)
                {
                    e.Cancel = true;
                    break;
                }
                newNode.Text = coll.Name;
                newNode.ImageIndex = coll.GetIconIndex();
                newNode.Tag = coll;
                node.Nodes.Add(newNode);
                newNode.Nodes.Add(new FxTreeNode());
            }
            this.treeFilter.EndUpdate();
        }
        /// <summary>
        /// Removes the first selected row. For a group it also unchecks the unit in the group's
        /// Units; patrol links change only in ApplyChanges. selectedUnits is republished even when
        /// no row was selected.
        /// </summary>
        private void btnRemoveUnit_Click(object sender, EventArgs e)
        {
            if (this.lstSelectedList.SelectedItems.Count > 0)
            {
                if (this.currentGroup != null)
                {
                    this.currentGroup.Units.SetObjectCheckState(this.lstSelectedList.SelectedItems[0].Tag as FxObject, CheckState.Unchecked);
                }

                this.lstSelectedList.Items.Remove(this.lstSelectedList.SelectedItems[0]);
            }
            FireSelectedUnitsListChanges();
        }
        private void btnRemoveAllUnits_Click(object sender, EventArgs e)
        {
            if (this.lstSelectedList.Items.Count > 0)
            {
                // The loop walks a copy made by Clone, so rows can be removed from the live
                // collection while iterating.
                System.Collections.ArrayList itensToRemove = (this.lstSelectedList.Items.Clone() as System.Collections.ArrayList);
                foreach (FxListViewItem item in itensToRemove)
                {
                    if (this.currentGroup != null)
                    {
                        this.currentGroup.Units.SetObjectCheckState(item.Tag as FxObject, CheckState.Unchecked);
                    }
                    this.lstSelectedList.Items.Remove(item);
                }
                FireSelectedUnitsListChanges();
            }
        }
        /// <summary>
        /// Appends the first selected filter row to the selected list unless selectedUnits already
        /// holds that unit. A group adds it directly and checks it in Units; a patrol may first ask
        /// for confirmation. With neither a patrol nor a group, nothing is added.
        /// </summary>
        private void btnAddUnit_Click(object sender, EventArgs e)
        {
            if (this.lstListFilter.SelectedItems.Count > 0)
            {
                SpvSingleUnit unit = this.lstListFilter.SelectedItems[0].Tag as SpvSingleUnit;
                // The duplicate check relies on selectedUnits matching the list, which
                // FireSelectedUnitsListChanges keeps true after each change.
                if (!this.selectedUnits.Contains(unit))
                {
                    if (currentGroup != null || (currentPatrol != null && DoQuestionIfHavePatrol(this.lstListFilter.SelectedItems[0].SubItems[1].Text, unit)))
                    {
                        if (this.currentGroup != null)
                        {
                            this.currentGroup.Units.SetObjectCheckState(unit, CheckState.Checked);
                        }
                        AddSelectedUnit(unit, -1);
                        FireSelectedUnitsListChanges();
                    }
                    this.lstSelectedList.Columns[0].Width = -1;
                }
            }
        }
        /// <summary>
        /// Offers every filter row in turn, skipping units already selected. For a patrol each unit
        /// can raise its own confirmation question.
        /// </summary>
        private void btnAddAllUnits_Click(object sender, EventArgs e)
        {
            if (lstListFilter.Items.Count > 0)
            {
                bool wasAdd = false;
                foreach (FxListViewItem item in lstListFilter.Items)
                {
                    SpvSingleUnit unit = item.Tag as SpvSingleUnit;
                    if (!this.selectedUnits.Contains(unit))
                    {
                        if (currentGroup != null || (currentPatrol != null && DoQuestionIfHavePatrol(item.SubItems[1].Text, unit)))
                        {
                            if (this.currentGroup != null)
                            {
                                this.currentGroup.Units.SetObjectCheckState(unit, CheckState.Checked);
                            }
                            AddSelectedUnit(unit, -1);
                            wasAdd = true;
                        }
                    }
                    // Once any unit has been added, selectedUnits is republished after every later
                    // row as well, so the Contains check above also sees units added earlier in
                    // this same loop.
                    if (wasAdd)
                    {
                        FireSelectedUnitsListChanges();
                    }
                }
                lstSelectedList.Columns[0].Width = -1;
            }
        }
        /// <summary>
        /// Moves the selected row up one place by removing it and reinserting it at index - 1; for
        /// example, a row at index 2 moves to 1. Index 0 is left alone. ApplyChanges reads the new
        /// position straight from the list.
        /// </summary>
        private void btnUpOrder_Click(object sender, EventArgs e)
        {
            if (this.lstSelectedList.SelectedItems.Count > 0)
            {
                FxListViewItem item = this.lstSelectedList.SelectedItems[0];
                if (item.Index > 0)
                {
                    int itemPos = item.Index - 1;
                    this.lstSelectedList.Items.Remove(item);
                    this.lstSelectedList.Items.Insert(itemPos, item, true);
                    item.Selected = true;
                }
            }
        }
        /// <summary>
        /// Moves the selected row down one place. The target index + 1 is taken before removal,
        /// which shifts later rows up. For example, in [A,B,C,D], B at index 1 is removed and
        /// reinserted at 2, giving [A,C,B,D]. The last row is left alone.
        /// </summary>
        private void btnDownOrder_Click(object sender, EventArgs e)
        {
            if (this.lstSelectedList.SelectedItems.Count > 0)
            {
                FxListViewItem item = this.lstSelectedList.SelectedItems[0];
                if (item.Index < this.lstSelectedList.Items.Count - 1)
                {
                    int itemPos = item.Index + 1;
                    this.lstSelectedList.Items.Remove(item);
                    this.lstSelectedList.Items.Insert(itemPos, item, true);
                    item.Selected = true;
                }
            }
        }

        /// <summary>
        /// Returns true without asking when the name is empty, no patrol is current, the current
        /// patrol is permanent, or the unit already belongs to this patrol. Otherwise it shows a
        /// Yes/No box naming the unit and its patrol and returns true only for Yes. The name can be
        /// the all-units fallback, so a unit with no patrol can still prompt.
        /// </summary>
        private bool DoQuestionIfHavePatrol(string patrolName, SpvSingleUnit unit)
        {
            DialogResult result = DialogResult.Yes;
            if (!string.IsNullOrEmpty(patrolName) && currentPatrol != null && !this.currentPatrol.PatrolIsPermanent && this.currentPatrol.Name != patrolName)
            {
                string message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageSelectPatrolUnitMessage", unit.Name, patrolName);
                result = FxFramework.Client.ApplicationMessages.ShowMessageBox(message, "!strMessageSelectPatrolUnitTitle", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
            }
            return result == System.Windows.Forms.DialogResult.Yes;
        }
        #endregion

        #region Metodos Auxiliares
        /// <summary>
        /// Rebuilds selectedUnits from the selected list's tags in display order and hands the
        /// field to the value's SelectedUnits. It does nothing while the value or the list is
        /// missing.
        /// </summary>
        private void FireSelectedUnitsListChanges()
        {
            SpvFilterAndSelection value = this.Value as SpvFilterAndSelection;
            if (value != null && this.lstSelectedList != null)
            {
                this.selectedUnits.Clear();
                if (this.lstSelectedList.Items.Count > 0)
                {
                    foreach (FxListViewItem item in this.lstSelectedList.Items)
                    {
                        this.selectedUnits.Add(item.Tag as SpvSingleUnit);
                    }
                }
                value.SelectedUnits = this.selectedUnits;
            }
        }
        /// <summary>
        /// Draws white captions before the base paint: a notice for a permanent patrol in edit
        /// mode, titles above the three columns while the filter list is visible, or an all-units
        /// notice outside edit mode for a patrol that applies to all units.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.editMode && this.currentPatrol != null && this.currentPatrol.PatrolIsPermanent)
            {
                e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strMessagePatrolIsPermanent"), this.Font, System.Drawing.Brushes.White, FxViewer.Separation.Width, FxViewer.Separation.Height);
            }
            else if (this.editMode && this.treeFilter != null && this.lstListFilter.Visible)
            {
                // Each caption goes two separations above its column's top, inside the gap
                // ResizeControls leaves above the columns.
                e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strMessageEditPatrolTreeFilter"), this.Font, System.Drawing.Brushes.White, this.treeFilter.Left, this.treeFilter.Top - FxViewer.Separation.Height * 2);
                e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strMessageEditPatrolListFilter"), this.Font, System.Drawing.Brushes.White, this.lstListFilter.Left, this.lstListFilter.Top - FxViewer.Separation.Height * 2);
                e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strMessageEditPatrolSelectedUnits"), this.Font, System.Drawing.Brushes.White, this.lstSelectedList.Left, this.lstSelectedList.Top - FxViewer.Separation.Height * 2);
            }
            else if (!this.editMode && this.currentPatrol != null && this.currentPatrol.ApplyToAllUnits)
            {
                e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strMessageAllListSelected"), this.Font, System.Drawing.Brushes.White, FxViewer.Separation.Width, FxViewer.Separation.Height);
            }

            base.OnPaint(e);
        }

        #endregion

        /// <summary>
        /// Writes the selection back as link objects. For a patrol, start units that are no longer
        /// wanted are deleted. Each selected unit then gets its list position as OrderNumber and is
        /// inserted if new, or updated only when its stored order differs. A group does the same
        /// without the all-units flag.
        /// </summary>
        public override void ApplyChanges()
        {
            base.ApplyChanges();
            if (currentPatrol != null)
            {
                // Since && binds tighter than ||, this reads as "patrol is permanent" or "check
                // box is checked".
                this.currentPatrol.ApplyToAllUnits = this.currentPatrol != null && this.currentPatrol.PatrolIsPermanent || this.chkSelectAllUnits.CheckState == CheckState.Checked;
                if (startUnits.Count > 0)
                {
                    foreach (SpvSingleUnit unit in startUnits)
                    {
                        // A start unit is deleted when it was deselected, or whenever the patrol
                        // now applies to all units. The row passed for deletion is a new link
                        // carrying only the unit and patrol references.
                        if (!selectedUnits.Contains(unit) || this.currentPatrol.ApplyToAllUnits)
                        {
                            SpvPatrolUnit patrolUnit = new SpvPatrolUnit();
                            patrolUnit.Unit = (FxReference)unit;
                            patrolUnit.Patrol = (FxReference)this.currentPatrol;
                            this.currentPatrol.DeleteChildObject(patrolUnit);
                        }
                    }
                }
                if (selectedUnits.Count > 0)
                {
                    foreach (SpvSingleUnit unit in selectedUnits)
                    {
                        SpvPatrolUnit patrolUnit = new SpvPatrolUnit();
                        patrolUnit.Unit = (FxReference)unit;

                        patrolUnit.Patrol = (FxReference)this.currentPatrol;
                        // The unit's row index in lstSelectedList, found by tag equality, becomes
                        // its order; 0 is used if no row matches. For example, the third row gives
                        // OrderNumber 2.
                        int itemIndex = 0;
                        foreach (FxListViewItem item in this.lstSelectedList.Items)
                        {
                            if (item.Tag.Equals(unit))
                            {
                                itemIndex = item.Index;
                                break;
                            }
                        }
                        patrolUnit.OrderNumber = itemIndex;

                        if (!startUnits.Contains(unit))
                        {
                            this.currentPatrol.InsertChildObject(patrolUnit);
                        }
                        else
                        {
                            SpvPatrolUnit oldUnit = null;
                            // Finds the stored link among the rows cached by PatrolUnits, the same
                            // rows from which startUnits was filled.
                            foreach (SpvPatrolUnit pu in patrolUnits.Objects)
                            {
                                if (pu.Unit.Equals(unit))
                                {
                                    oldUnit = pu;
                                    break;
                                }
                            }
                            // Only a changed position causes an update. For example, stored order
                            // 2 with the unit now at index 0 replaces the old link with the new
                            // one.
                            if (oldUnit.OrderNumber != itemIndex)
                            {
                                this.currentPatrol.UpdateChildObject(oldUnit, patrolUnit);
                            }
                        }
                    }
                }
            }
            else if (currentGroup != null)
            {
                // Group branch: start units missing from selectedUnits have their
                // SpvUnitGroupSingleUnit link deleted, built from the unit and group references.
                if (startUnits.Count > 0)
                {
                    foreach (SpvSingleUnit unit in startUnits)
                    {
                        if (!selectedUnits.Contains(unit))
                        {
                            SpvUnitGroupSingleUnit gorupUnit = new SpvUnitGroupSingleUnit();
                            gorupUnit.Unit = (FxReference)unit;
                            gorupUnit.UnitGroup = (FxReference)this.currentGroup;
                            this.currentGroup.DeleteChildObject(gorupUnit);
                        }
                    }
                }
                if (selectedUnits.Count > 0)
                {
                    foreach (SpvSingleUnit unit in selectedUnits)
                    {
                        SpvUnitGroupSingleUnit gorupUnit = new SpvUnitGroupSingleUnit();
                        gorupUnit.Unit = (FxReference)unit;
                        gorupUnit.UnitGroup = (FxReference)this.currentGroup;
                        // As for patrols, the row index in lstSelectedList becomes OrderNumber,
                        // and 0 is used if no row matches.
                        int itemIndex = 0;
                        foreach (FxListViewItem item in this.lstSelectedList.Items)
                        {
                            if (item.Tag.Equals(unit))
                            {
                                itemIndex = item.Index;
                                break;
                            }
                        }
                        gorupUnit.OrderNumber = itemIndex;

                        // Units not present at load time are inserted; existing ones are updated
                        // below only when their position changed.
                        if (!startUnits.Contains(unit))
                        {
                            this.currentGroup.InsertChildObject(gorupUnit);
                        }
                        else
                        {
                            SpvUnitGroupSingleUnit oldUnit = null;
                            // Looks up the stored link among the rows cached by GroupUnits, from
                            // which startUnits was built.
                            foreach (SpvUnitGroupSingleUnit pu in groupUnits.Objects)
                            {
                                if (pu.Unit.Equals(unit))
                                {
                                    oldUnit = pu;
                                    break;
                                }
                            }
                            if (oldUnit.OrderNumber != itemIndex)
                            {
                                this.currentGroup.UpdateChildObject(oldUnit, gorupUnit);
                            }
                        }
                    }
                }
            }
        }
        #region Controls
        /// <summary>
        /// Holds the units returned by the selected tree node; the add buttons take their units
        /// from here.
        /// </summary>
        private FxListView lstListFilter;
        /// <summary>
        /// Holds the chosen units. Its row order becomes OrderNumber in ApplyChanges.
        /// </summary>
        private FxListView lstSelectedList;
        private FxTreeView treeFilter;
        /// <summary>
        /// Stays null for groups, which the visibility handler treats as unchecked.
        /// </summary>
        private FxCheckBox chkSelectAllUnits;
        /// <summary>
        /// Buttons are created once by CreateButtons and only added to or removed from Controls
        /// afterwards.
        /// </summary>
        private FxButton btnAddUnit;
        private FxButton btnAddAllUnits;
        private FxButton btnRemoveUnit;
        private FxButton btnRemoveAllUnits;
        private FxButton btnUpOrder;
        private FxButton btnDownOrder; 
        #endregion
        #region Variaveis
        /// <summary>
        /// Width of each of the three columns, recomputed by every edit-mode layout.
        /// </summary>
        private int listWidth = 200;
        /// <summary>
        /// True when the patrol or group is new or an edit clone. It gates every editing control
        /// and silences the ObjectUpdated handlers.
        /// </summary>
        private bool editMode = false;
        private SpvPatrol currentPatrol = null;
        private SpvUnitGroup currentGroup = null;
        /// <summary>
        /// Mirrors lstSelectedList in display order. It serves the duplicate checks in the add
        /// buttons and the diff in ApplyChanges.
        /// </summary>
        private List<SpvSingleUnit> selectedUnits = new List<SpvSingleUnit>();
        /// <summary>
        /// Units loaded from the stored links when the selected list was last built; the baseline
        /// ApplyChanges compares selectedUnits against.
        /// </summary>
        private List<SpvSingleUnit> startUnits = new List<SpvSingleUnit>();
        /// <summary>
        /// Tracks whether ObjectUpdated handlers are attached. Dispose and control_ObjectChanged
        /// check it before calling RemoveListeners.
        /// </summary>
        private bool isListening = false;
        /// <summary>
        /// Name of the first non-permanent patrol that applies to all units, shown as the fallback
        /// patrol for units without one; empty when none exists.
        /// </summary>
        private string patrolWithAllUnits = null;
        /// <summary>
        /// Cached query results behind PatrolUnits and GroupUnits; null means "query again on next
        /// access".
        /// </summary>
        private FxCollection patrolUnits = null;
        private FxCollection groupUnits = null;
        #endregion
        /// <summary>
        /// Runs the query for SpvPatrolUnit rows whose Patrol equals currentPatrol on first access
        /// and returns the cached collection afterwards.
        /// </summary>
        private FxCollection PatrolUnits
        {
            get
            {
                if (this.patrolUnits == null)
                {
                    this.patrolUnits = new FxCollection(typeof(SpvPatrolUnit));
                    this.patrolUnits.AddCondition("Patrol", FxOperator.Equals, this.currentPatrol);
                    this.patrolUnits.GetObjects();
                }
                return this.patrolUnits;
            }
        }
        /// <summary>
        /// Same lazy query as PatrolUnits, for SpvUnitGroupSingleUnit rows whose UnitGroup equals
        /// currentGroup.
        /// </summary>
        private FxCollection GroupUnits
        {
            get
            {
                if (this.groupUnits == null)
                {
                    this.groupUnits = new FxCollection(typeof(SpvUnitGroupSingleUnit));
                    this.groupUnits.AddCondition("UnitGroup", FxOperator.Equals, this.currentGroup);
                    this.groupUnits.GetObjects();
                }
                return this.groupUnits;
            }
        }
        /// <summary>
        /// Subscribes to ObjectUpdated on whichever of the patrol and group is set. The caller sets
        /// isListening.
        /// </summary>
        private void AddListeners()
        {
            if (this.currentPatrol != null)
            {
                this.currentPatrol.ObjectUpdated += new FxRecordUpdatedEventHandler(currentPatrol_ObjectUpdated);
            }
            if (this.currentGroup != null)
            {
                this.currentGroup.ObjectUpdated += new FxRecordUpdatedEventHandler(currentGroup_ObjectUpdated);
            }
        }
        /// <summary>
        /// New delegates unsubscribe correctly because .NET delegate equality compares target and
        /// method. Also clears isListening, so the next control_ObjectChanged subscribes again.
        /// </summary>
        private void RemoveListeners()
        {
            if (this.currentPatrol != null)
            {
                this.currentPatrol.ObjectUpdated -= new FxRecordUpdatedEventHandler(currentPatrol_ObjectUpdated);
            }
            if (this.currentGroup != null)
            {
                this.currentGroup.ObjectUpdated -= new FxRecordUpdatedEventHandler(currentGroup_ObjectUpdated);
            }
            this.isListening = false;
        }
    }
}
