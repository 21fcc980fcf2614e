/*
 * Builds a selection panel from three nested objects: FxHighTreeSelectionSection wraps an
 * FxSelector, which wraps an FxFilterEditorAndNodeSelector. The selector drives either a plain
 * FxCollection or a paged viewer, chosen by isPageCollection. Picking a tree node or editing a
 * filter updates the list's filter. Row changes in either list become the selector's Selection,
 * and the outer section turns that into a detail of full objects, optionally wrapped in showTypeAs
 * instances that it disposes when the selection is replaced. FxGrid holds a two-dimensional array
 * of cell objects plus a selected position, resized by RedimGrid. PointChangedEventArgs carries
 * the old and new position.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using CymeNix.Framework.UI;

namespace CymeNix.Framework.UI
{
	[FxClass (Viewers=FxClassViewers.OnTheFlyEditor, Translate=false)]
	public class FxHighTreeSelectionSection: FxObject, IDisposable
	{
		public FxHighTreeSelectionSection (Type selectableType, Type showTypeAs, bool readObjects, Type addType, int colIndexToSelect, bool isPageCollection, params IFxNode[] rootNodes)
		{
			this.selectableType = selectableType;
			this.showTypeAs = showTypeAs;
			selector = new FxSelector (selectableType, readObjects, addType, colIndexToSelect, isPageCollection, rootNodes);
			// The selector may already have a Selection from its own constructor, raised before
			// this subscription existed. The handler is therefore called once by hand so
			// SelectedObjects starts in step.
			selector.SelectionChanged += new EventHandler (selector_SelectionChanged);
			if (selector.Selection != null)
					selector_SelectionChanged (selector, EventArgs.Empty);
		}

		/// <summary>
		/// Defaults to selecting column/node index 0 in a non-paged list.
		/// </summary>
		public FxHighTreeSelectionSection (Type selectableType, Type showTypeAs, bool readObjects, Type addType, params IFxNode[] rootNodes): this (selectableType, showTypeAs, readObjects, addType, 0, false, rootNodes) {}
		
		#region IDisposable Members
	
		public void Dispose ()
		{
			Dispose (true);
		}
		
		/// <summary>
		/// Disposes any showTypeAs wrappers in the current detail and detaches both lists. The
		/// PageCollection setter disposes the old viewer as it is replaced. The finalizer path,
		/// with disposing false, does nothing.
		/// </summary>
		protected void Dispose (bool disposing)
		{
			if (disposing) {
				if (selectedObjects != null && showTypeAs != null) {
					foreach (FxObject o in selectedObjects) {
						if (o.GetType () == showTypeAs) {
							IDisposable dispose = o as IDisposable;
							if (dispose != null)
								dispose.Dispose ();
						}
					}
				}
				if (Selector != null) {
					Selector.Collection = null;
					Selector.PageCollection = null;
				}
				GC.SuppressFinalize (this);
			}
		}
		
		~FxHighTreeSelectionSection()
		{
			Dispose (false);
		}
		
		#endregion
		
		Type selectableType;
		Type showTypeAs;
		bool selectorEnabled = true;

		FxSelector selector;
		[FxProperty (Dock=DockStyle.Top, Wrapper=FxPropertyWrapperStyle.Transparent)]
		public FxSelector Selector
		{
			get { return selector; }
			set { selector = value; }
		}
	
		[field:NonSerialized]
		EventHandler _SelectorEnabledChanged;
		[FxProperty (NoUI = true, NoDB = true)]
		public bool SelectorEnabled
		{
			get { return selectorEnabled; }
			set { 
				if (selectorEnabled != value) {
					selectorEnabled = value;
					if (_SelectorEnabledChanged != null)
						_SelectorEnabledChanged (this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler SelectorEnabledChanged
		{
			add { _SelectorEnabledChanged += value; }
			remove { _SelectorEnabledChanged -= value; }
		}

		[field:NonSerialized]
		EventHandler _SelectedObjectsChanged;
		private void selector_SelectionChanged (object sender, EventArgs e)
		{
			// The previous detail is captured before it is replaced, so its wrappers can be
			// disposed once the new detail is published.
			FxDetail prevDetail = SelectedObjects;
			SetSelectedObjects (selector.Selection);
			if (prevDetail != null && showTypeAs != null) {
				foreach (FxObject o in prevDetail) {
					if (o.GetType () == showTypeAs) {
						IDisposable dispose = o as IDisposable;
						if (dispose != null)
							dispose.Dispose ();
					}
				}
			}
		}
		
		/// <summary>
		/// Without showTypeAs, the objects are copied as they are. Otherwise each one is resolved
		/// through GetFullObject: null results are dropped, types accepted by showTypeAs.ShowTypeAs
		/// are wrapped through a constructor taking the object, and the rest are added unwrapped.
		/// For example, a selection of 3 where one resolves to null yields a detail of 2. An empty
		/// result stores null, not an empty detail.
		/// </summary>
		private void SetSelectedObjects (IList objectsToSelect)
		{
			ArrayList newDetailed = new ArrayList ();
			if (objectsToSelect != null && objectsToSelect.Count > 0) {
				if (showTypeAs == null)
					newDetailed.AddRange (objectsToSelect);
				else {
					foreach (FxObject o in objectsToSelect) {
						FxObject sel = o.GetFullObject ();
						// showTypeAs must declare a public static bool ShowTypeAs(Type). Otherwise
						// GetMethod returns null and this call throws.
						if (sel != null && (bool) showTypeAs.GetMethod ("ShowTypeAs").Invoke (null, new object[] {sel.GetType () })) {
							object temp = Activator.CreateInstance (showTypeAs, new object[] {sel});
							newDetailed.Add (temp);
						} else if (sel != null)
							newDetailed.Add (sel);
					}
				}
			}
			SelectedObjects = newDetailed.Count > 0 ? new FxDetail ((ICollection) newDetailed) : null;
		}
		
		FxDetail selectedObjects;
		[FxProperty (Wrapper=FxPropertyWrapperStyle.Framed, Style = FxControlStyles.Transparent | FxControlStyles.Expand | FxControlStyles.HideDescription, Label="")]
		public FxDetail SelectedObjects
		{
			get { return selectedObjects; }
			set { 
				// This is a reference comparison. The old wrappers are disposed before the new
				// detail is stored and the change is announced.
				if (selectedObjects != value) {
					if (selectedObjects != null && showTypeAs != null) {
						foreach (FxObject o in selectedObjects) {
							if (o.GetType () == showTypeAs) {
								IDisposable dispose = o as IDisposable;
								if (dispose != null)
									dispose.Dispose ();
							}
						}
					}
					selectedObjects = value; 
					FxFramework.Framework.FireEvent (_SelectedObjectsChanged, this, EventArgs.Empty);
				}
			}
		}

		public void Select (FxObject selectedObject)
		{
			// The full object is passed so filters and rows compare against the complete record.
			selector.Select (selectedObject.GetFullObject ());
		}

		public event EventHandler SelectedObjectsChanged
		{
			add { _SelectedObjectsChanged += value; }
			remove { _SelectedObjectsChanged -= value; }
		}
		
		
		[FxProperty (NoUI=true,NoDB=true)]
		public bool LockedViewer
		{
			get { return Selector.LockedViewer; }
			set { Selector.LockedViewer = value; }
		}

		public void Refresh ()
		{
			selector.Refresh ();
		}

	}

	[FxClass (Viewers=FxClassViewers.OnTheFlyEditor, Translate=false)]
	public class FxSelector: FxObject
	{
		public FxSelector (Type selectableType, bool readObjects, Type addType, params IFxNode[] rootNodes): this (selectableType, readObjects, addType, 0, false, rootNodes) {}
		
		public FxSelector (Type selectableType, bool readObjects, Type addType, int colIndexToSelect, bool isPageCollection, params IFxNode[] rootNodes)
		{
			// Exactly one of the two lists is created. The visibility flags mirror that choice and
			// are set while no one is subscribed to their events.
			CollectionVisible = !isPageCollection;
			PageCollectionVisible = isPageCollection;
			if (!isPageCollection) {
				Collection = new FxCollection (selectableType, addType);
				// Rows are loaded at construction only when readObjects is true.
				Collection.DoNotReadObjects = ! readObjects;
				collection.SetShowSelection (true);
				collection.SelectedRowsChanged += new EventHandler (collection_SelectedRowsChanged);
			} else {
				PageCollection = new FxPageCollectionViewer(selectableType);
				pageCollection.PageCollection.SelectedRowChanged += new EventHandler (pageCollection_SelectedRowChanged);
			}
			// In non-paged mode the collection is passed and the page collection is null; in paged
			// mode the reverse. Every later branch on "collection != null" depends on this.
			filterEditorAndNodeSelector = new FxFilterEditorAndNodeSelector (selectableType, collection, colIndexToSelect, pageCollection !=  null ? pageCollection.PageCollection : null, rootNodes);
			if (isPageCollection)
				filterEditorAndNodeSelector.Filter.SelectedFilterChanged += new EventHandler (Filter_SelectedFilterChanged);
			// Seeds Selection from any node the tree already selected, before the non-paged list
			// loads its rows.
			filterEditorAndNodeSelector_SelectedNodeChanged (filterEditorAndNodeSelector, EventArgs.Empty);
			if (! isPageCollection)
				collection.GetObjects ();
		}
		
		/// <summary>
		/// This only acts while the tree's selected node is a collection. An empty applied filter,
		/// or a sender that is not an FxFilter, hands the node's filter straight to the page list.
		/// Otherwise a copy of the node's filter gets each applied condition appended. For example,
		/// 1 node condition plus 2 applied conditions gives a page filter with 3.
		/// </summary>
		private void Filter_SelectedFilterChanged (object sender, EventArgs e)
		{
			FxCollection refCol = filterEditorAndNodeSelector.Tree.SelectedNode as FxCollection;
			if (refCol != null) {
				FxFilter appliedFilter = sender as FxFilter;
				if (appliedFilter == null || appliedFilter.Conditions.Count <= 0)
					pageCollection.PageCollection.Filter = refCol.Filter;
				else {
					FxFilter newFilter = new FxFilter (refCol.Filter.Type);
					newFilter.Copy (refCol.Filter);
					foreach (FxCondition c in appliedFilter.Conditions)
						newFilter.AddCondition (c.Property, c.Operator, c.Value);
					pageCollection.PageCollection.Filter = newFilter;
				}
			}
		}
		
		private void Filter_Changed (object sender, FxRecordUpdatedEventArgs e)
		{
			// A filter change drops the current selection, but only once the list has objects.
			if (Collection.HaveObjects ())
				Selection = null;
		}

		FxFilterEditorAndNodeSelector filterEditorAndNodeSelector;
		[FxProperty (Dock=DockStyle.Left, Wrapper=FxPropertyWrapperStyle.Transparent)]
		public FxFilterEditorAndNodeSelector FilterEditorAndNodeSelector
		{
			get { return filterEditorAndNodeSelector; }
			set { filterEditorAndNodeSelector = value; }
		}

		private void filterEditorAndNodeSelector_SelectedNodeChanged (object sender, EventArgs e)
		{
			// A null node leaves Selection as it was instead of clearing it.
			if (filterEditorAndNodeSelector.SelectedNode != null)
				Selection = new IFxNode[] {filterEditorAndNodeSelector.SelectedNode};
		}

		FxCollection collection;
		[FxProperty (Wrapper=FxPropertyWrapperStyle.Transparent, AutoSelect=true, ShowSelection=true)]
		public FxCollection Collection
		{
			get { return collection; }
			set { 
				// The handler is unhooked from the old collection's filter first, so a replaced
				// collection no longer clears this selector's Selection.
				if (collection != null)
					collection.Filter.Changed -= new FxRecordUpdatedEventHandler (Filter_Changed);
				collection = value; 
				if (collection != null)
					collection.Filter.Changed += new FxRecordUpdatedEventHandler (Filter_Changed);
			}
		}
		
		bool collectionVisible = true;
		[field:NonSerialized]
		EventHandler _CollectionVisibleChanged;
		[FxProperty (NoDB=true, NoUI=true)]
		public bool CollectionVisible
		{
			get { return collectionVisible; }
			set { 
				if (collectionVisible != value) {
					collectionVisible = value;
					if (_CollectionVisibleChanged != null)
						_CollectionVisibleChanged (this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CollectionVisibleChanged
		{
			add { _CollectionVisibleChanged += value; }
			remove { _CollectionVisibleChanged -= value; }
		}

		FxPageCollectionViewer pageCollection;
		[FxProperty (Wrapper=FxPropertyWrapperStyle.Transparent, AutoSelect=true, ShowSelection=true)]
		public FxPageCollectionViewer PageCollection
		{
			get { return pageCollection; }
			set { 
				// Both handlers are detached from the old viewer and it is disposed before the new
				// one is stored. Setting null, as the section's Dispose does, therefore releases
				// the viewer.
				if (pageCollection != null) {
					if (pageCollection.PageCollection != null) {
						pageCollection.PageCollection.SelectedRowChanged -= new EventHandler (pageCollection_SelectedRowChanged);
						if (filterEditorAndNodeSelector.Filter != null)
							filterEditorAndNodeSelector.Filter.SelectedFilterChanged -= new EventHandler (Filter_SelectedFilterChanged);
					}
					pageCollection.Dispose ();
				}
				pageCollection = value; 
			}
		}
		
		bool pageCollectionVisible = true;
		[field:NonSerialized]
		EventHandler _PageCollectionVisibleChanged;
		[FxProperty (NoDB=true, NoUI=true)]
		public bool PageCollectionVisible
		{
			get { return pageCollectionVisible; }
			set { 
				if (pageCollectionVisible != value) {
					pageCollectionVisible = value;
					if (_PageCollectionVisibleChanged != null)
						_PageCollectionVisibleChanged (this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler PageCollectionVisibleChanged
		{
			add { _PageCollectionVisibleChanged += value; }
			remove { _PageCollectionVisibleChanged -= value; }
		}

		private void pageCollection_SelectedRowChanged (object sender, EventArgs e)
		{
			// The paged viewer has one selected row, mapped to a one-element list, or to null when
			// nothing is selected.
			if (pageCollection.PageCollection.SelectedRow == null)
				Selection = null;
			else {
				ArrayList arr = new ArrayList ();
				arr.Add (pageCollection.PageCollection.SelectedRow);
				Selection = arr;
			}
		}

		private void collection_SelectedRowsChanged (object sender, EventArgs e)
		{
			Selection = collection.SelectedRows;
		}

		IList selection;
		[field:NonSerialized]
		EventHandler _SelectionChanged;
		[FxProperty (NoDB=true, NoUI=true)]
		public IList Selection
		{
			get { return selection; }
			// SelectionChanged is raised on every assignment, even of the same value. A non-null
			// selection is pushed back into the list: all rows in non-paged mode, only the first
			// element in paged mode. Null is not pushed.
			set {
				selection = value;
				if (selection != null) {
					if (collection != null)
						collection.SelectedRows = selection;
					else if (pageCollection != null)
						pageCollection.PageCollection.SelectedRow = selection == null || selection.Count <= 0 ? null : selection[0] as FxObject;
				}
				if (_SelectionChanged != null)
					_SelectionChanged (this, EventArgs.Empty);
			}
		}
		public event EventHandler SelectionChanged
		{
			add { _SelectionChanged += value; }
			remove { _SelectionChanged -= value; }
		}
		
		
		public void Select (FxObject selectedObject)
		{
			// In non-paged mode the tree may first switch to a node whose filter matches, so the
			// row is present before it is selected.
			if (collection != null) {
				filterEditorAndNodeSelector.Select (selectedObject);
				collection.SelectedRows = new FxObject[] {selectedObject};
			} else
				pageCollection.PageCollection.SelectedRow = selectedObject;
		}
		
		[FxProperty (NoUI=true,NoDB=true)]
		public bool LockedViewer
		{
			get { return collection.LockedViewer; }
			// The value is applied to both the list and the tree/filter panel.
			set { collection.LockedViewer = filterEditorAndNodeSelector.LockedViewer = value; }
		}

		public void Refresh ()
		{
			filterEditorAndNodeSelector.Refresh ();
		}

	}

	[FxClass (Viewers=FxClassViewers.OnTheFlyEditor, LeftAlignment = true, Minimizable = true, Translate=false)]
	public class FxFilterEditorAndNodeSelector: FxObject
	{
		
		int colIndexToSelect;
		/// <summary>
		/// TypesShowed always holds FxCollection and selectableType. It also holds the filter type
		/// of each root collection that is neither selectableType nor derived from it. For example,
		/// a Customer selector with a root collection filtering Order shows [FxCollection,
		/// Customer, Order]. The final call runs the first Refresh.
		/// </summary>
		public FxFilterEditorAndNodeSelector (Type selectableType, FxCollection collection, int colIndexToSelect, FxPageCollection pageCollection, params IFxNode[] rootNodes)
		{
			this.colIndexToSelect = colIndexToSelect;
			SelectedSectionChanged += new EventHandler(OnSelectedSectionChanged);
			this.collection = collection;
			this.pageCollection = pageCollection;
			tree = new FxTree (rootNodes);
			ArrayList types = new ArrayList ();
			types.Add (typeof (FxCollection));
			types.Add (selectableType);
			if (rootNodes != null && rootNodes.Length > 0) {
				foreach (object o in rootNodes) {
					FxCollection c = o as FxCollection;
					if (c != null && c.Filter != null && c.Filter.Type != selectableType && ! c.Filter.Type.IsSubclassOf (selectableType))
						types.Add (c.Filter.Type);
				}
			}
			tree.TypesShowed = (Type[]) types.ToArray (typeof (Type));
			tree.SelectedNodeChanged += new EventHandler(tree_SelectedNodeChanged);
			tree_SelectedNodeChanged (tree, EventArgs.Empty);
		}
		
		private void OnSelectedSectionChanged(object sender, EventArgs e)
		{
			// This acts only when switching to the tree section while the tree has nodes and none
			// is selected. The list is cleared with its filter-changed handler off, so clearing
			// does not reload, and then the first root is selected.
			if (SelectedSection == "!strSectionFxSelectorTree" && tree.Count > 0 && tree.SelectedNode == null) {
				if (collection != null) {
					collection.DisableFilterChangedHandler ();
					collection.Clear ();
					collection.EnableFilterChangedHandler ();
				}
				tree.SelectedNode = (IFxNode) tree[0];
			}				
		}

		FxTree tree;
		[FxProperty (Section = "!strSectionFxSelectorTree", Wrapper=FxPropertyWrapperStyle.Transparent, ShowLines=true, ShowSelection=true, EditInViewers=true)]
		public FxTree Tree
		{
			get { return tree; }
			set { tree = value; }
		}
		
		
		FxFilter pageCollectionFilter;
		[FxProperty (Section = "!strSectionFxSelectorFilter", Wrapper=FxPropertyWrapperStyle.Transparent, Sites=FxPropertySites.View|FxPropertySites.Edit)]
		public FxFilter Filter
		{
			// In non-paged mode this returns the collection's live filter. In paged mode it lazily
			// builds a private copy of the page list's filter the first time that filter is
			// non-null, and never refreshes it. Edits land there, and Filter_SelectedFilterChanged
			// merges them in.
			get { 
				FxFilter filter = null;
				if (collection != null)
					filter = collection.Filter;
				else if (pageCollection != null) {
					if (pageCollectionFilter == null && pageCollection.Filter != null) {
						pageCollectionFilter = new FxFilter (pageCollection.Filter.Type);
						pageCollectionFilter.Copy (pageCollection.Filter);
					}
					filter = pageCollectionFilter;
				}
				return filter;
			}
		}

		
		FxCollection collection;
		[FxProperty (NoDB=true, NoUI=true)]
		public FxCollection Collection
		{
			get { return collection; }
		}
		FxPageCollection pageCollection;
		[FxProperty (NoDB=true, NoUI=true)]
		public FxPageCollection PageCollection
		{
			get { return pageCollection; }
		}

		public void Refresh ()
		{
			if (collection != null) {
				// SelectedNode takes the tree's node only when its type fits the filter's
				// BaseType; otherwise it becomes null.
				IFxNode selectedNode = tree.SelectedNode;
				this.SelectedNode = selectedNode != null && collection.Filter.BaseType.IsAssignableFrom (selectedNode.GetType ()) ? selectedNode : null;
				FxCollection colRef = selectedNode as FxCollection;
				if (colRef != null) {
					// The empty branch skips copying when neither filter has conditions and both
					// have the same type, so a plain list is not reset.
					if ((collection.Filter == null || collection.Filter.Conditions == null || collection.Filter.Conditions.Count <= 0) && (colRef.Filter == null || colRef.Filter.Conditions == null || colRef.Filter.Conditions.Count <= 0) && (collection.Filter != null && colRef.Filter != null ? collection.Filter.Type == colRef.Filter.Type : false)) {}
					else {
						collection.DisableFilterChangedHandler();
						if (collection.AddType == null)
							collection.AddType = colRef.AddType;
						// When the node's filter type is unrelated to the list's base type, the
						// list copies its own filter instead of the node's.
						collection.Filter.Copy (colRef.Filter.Type != collection.Filter.BaseType && ! colRef.Filter.Type.IsSubclassOf (collection.Filter.BaseType) ? collection.Filter : colRef.Filter);
						collection.EnableFilterChangedHandler();
					}
				}
			} else {
				// Paged branch: this clears the editable copy, selects the colIndexToSelect node
				// while the page list has no filter yet, and then gives the page list the node's
				// filter.
				if (Filter != null)
					Filter.Clear ();
				if (pageCollection.Filter == null)
					tree.SelectedNode = (IFxNode) tree[colIndexToSelect];
				IFxNode selectedNode = tree.SelectedNode;
				if (pageCollection.Filter != null)
					this.SelectedNode = selectedNode != null && pageCollection.Filter.BaseType.IsAssignableFrom (selectedNode.GetType ()) ? selectedNode : null;
				FxCollection colRef = selectedNode as FxCollection;
				if (colRef != null)
					pageCollection.Filter = colRef.Filter;
			}
		}

		private void tree_SelectedNodeChanged(object sender, EventArgs e)
		{
			Refresh ();
		}

		IFxNode selectedNode;
		[field:NonSerialized]
		EventHandler _SelectedNodeChanged;
		[FxProperty (NoUI=true)]
		public IFxNode SelectedNode
		{
			get { return selectedNode; }
			set { 
				// The event fires only on a real change: null to value, value to null, or two
				// values that are not Equals.
				if (((selectedNode == null && value != null) 
					||	(selectedNode != null && value == null) 
					||	(value != null && selectedNode != null && !selectedNode.Equals (value)))) {
					selectedNode = value; 
					if (_SelectedNodeChanged != null)
						_SelectedNodeChanged (this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler SelectedNodeChanged
		{
			add { _SelectedNodeChanged += value; }
			remove { _SelectedNodeChanged -= value; }
		}
		
		[FxProperty (NoUI=true,NoDB=true)]
		public bool LockedViewer
		{
			get { return Tree.LockedViewer; }
			set {
				Tree.LockedViewer = value;
				// Filter is dereferenced here, so it must be non-null when the lock changes.
				Filter.LockedViewer = value;
			}
		}
		
		public void Select (FxObject selectedObject)
		{
			// If the current filter already matches the object, nothing changes. Otherwise the
			// first root collection whose filter matches becomes the selected node, and if none
			// matches the tree stays as it is.
			FxFilter filter = collection != null ? collection.Filter : pageCollection.Filter;
			if (! filter.MatchesObject (selectedObject)) {
				if (SelectedSection != "!strSectionFxSelectorTree")
					SelectedSection = "!strSectionFxSelectorTree";
				foreach (object node in tree) {
					FxCollection col = node as FxCollection;
					if (col != null && col.Filter.MatchesObject (selectedObject)) {
						tree.SelectedNode = col;
						break;
					}
				}
			}
		}
	}
}

namespace CymeNix.Framework.UI
{
	/// <summary>
	/// Cells are stored as items[width, height]. The array stays null until the first RedimGrid.
	/// </summary>
	public class FxGrid : IDisposable
	{
		#region IDisposable Members

		public void Dispose()
		{
			Dispose (true);
		}
		
		protected void Dispose (bool disposing)
		{
			// Each cell is nulled before it is disposed, so the grid no longer holds a disposed
			// object.
			if (disposing) {
				if (Items != null && Items.Length > 0) {
					for (int x = 0; x < Items.GetLength (0); x++)
						for (int y = 0; y < Items.GetLength (1); y++) {
							IDisposable o = Items[x, y] as IDisposable;
							Items[x, y] = null;
							if (o != null)
								o.Dispose ();
						}
				}
				GC.SuppressFinalize (this);
			}
		}
		
		~FxGrid()
		{
			Dispose (false);
		}
		
		#endregion

		int separatorCellsWidth;
		public int SeparatorCellsWidth
		{
			get { return separatorCellsWidth; }
			set { separatorCellsWidth = value; }
		}
		
		/// <summary>
		/// The default is 2.
		/// </summary>
		int borderSelection = 2;
		[field:NonSerialized]
		EventHandler _BorderSelectionChanged;
		public int BorderSelection
		{
			get { return borderSelection; }
			set { 
				if (borderSelection != value) {
					borderSelection = value;
					if (_BorderSelectionChanged != null)
						_BorderSelectionChanged (this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler BorderSelectionChanged
		{
			add { _BorderSelectionChanged += value; }
			remove { _BorderSelectionChanged -= value; }
		}
		
		[field:NonSerialized]
		EventHandler _Redimensioned;
		
		/// <summary>
		/// With preserve, the overlap of the old and new sizes is kept. For example, going from 3×2
		/// to 2×4 keeps 2×2 cells, disposes the 2 cells at x=2, and creates 4 new cells at y=2..3.
		/// Without preserve, pw and ph stay 0, so all old cells are disposed and all new ones are
		/// created. type needs a parameterless constructor.
		/// </summary>
		public void RedimGrid (int width, int height, Type type, bool preserve)
		{
			ChangingDim = true;
			object[,] newItems = new object[width, height];
			
			int pw = 0, ph = 0;
			
			if (items != null) {
				if (preserve) {
					pw = width < items.GetLength (0) ? width : items.GetLength (0);
					ph = height < items.GetLength (1) ? height : items.GetLength (1);
				}
				
				for (int x = 0; x < items.GetLength (0); x++)
					for (int y = 0; y < items.GetLength (1); y++) {
						if (x < pw && y < ph) 
							newItems[x, y] = items[x, y];
						else {
							IDisposable o = items[x, y] as IDisposable;
							if (o != null)
								o.Dispose ();
							items[x, y] = null;
						}
					}
			}
			
			for (int x = 0; x < width; x++)
				for (int y = 0; y < height; y++) {
					if (x >= pw || y >= ph)
						newItems[x, y] = Activator.CreateInstance (type);
				}

			// The position is only clamped from above, so a position of -1 stays -1 and shrinking
			// moves a selection onto the last row or column.
			selectedPosition.X = Math.Min (selectedPosition.X, width - 1);
			selectedPosition.Y = Math.Min (selectedPosition.Y, height - 1);
	
			items = newItems;
			
			if (_Redimensioned != null)
				_Redimensioned (this, EventArgs.Empty);
			// The old point is reported as Point.Empty here, not as the position before the
			// resize.
			if (_SelectedPositionChanged != null)
				_SelectedPositionChanged (this, new PointChangedEventArgs (Point.Empty, selectedPosition));
			ChangingDim = false;
		}
		
		public event EventHandler Redimensioned
		{
			add { _Redimensioned += value; }
			remove { _Redimensioned -= value; }
		}

		/// <summary>
		/// The setter compares by reference, so changing elements of the current array in place
		/// raises no event.
		/// </summary>
		Size[] gridPanelsSize = new Size[] { new Size (640, 480), new Size (320, 240), new Size (192, 144), new Size (144, 112) };
		[field:NonSerialized]
		EventHandler _GridPanelsSizeChanged;
		public Size[] GridPanelsSize
		{
			get { return gridPanelsSize; }
			set { 
				if (gridPanelsSize != value) {
					gridPanelsSize = value;
					if (_GridPanelsSizeChanged != null)
						_GridPanelsSizeChanged (this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler GridPanelsSizeChanged
		{
			add { _GridPanelsSizeChanged += value; }
			remove { _GridPanelsSizeChanged -= value; }
		}
		
		object[,] items;
		public object[,] Items 
		{
			get { return items; }
		}

		/// <summary>
		/// Starts at (-1, -1), outside every cell.
		/// </summary>
		Point selectedPosition = new Point (-1, -1);
		public Point SelectedPosition 
		{
			get { return selectedPosition; }
			set { 
				if (selectedPosition != value) {
					Point old = selectedPosition;
					selectedPosition = value; 
					if (_SelectedPositionChanged != null)
						_SelectedPositionChanged (this, new PointChangedEventArgs (old, selectedPosition));
				}
			}
		}
		bool changingDim = false;
		/// <summary>
		/// Set to true for the duration of RedimGrid, so handlers can tell a resize from an
		/// ordinary change.
		/// </summary>
		public bool ChangingDim
		{
			get { return changingDim; }
			set { changingDim = value; }
		}
		[field:NonSerialized]
		PointChangedEventHandle _SelectedPositionChanged;
		public event PointChangedEventHandle SelectedPositionChanged
		{
			add { _SelectedPositionChanged += value; }
			remove { _SelectedPositionChanged -= value; }
		}
	}

	/// <summary>
	/// Carries the positions before and after a selected-position change.
	/// </summary>
	public class PointChangedEventArgs: EventArgs
	{
		private Point newPoint = Point.Empty;
		private Point oldPoint = Point.Empty;

		public PointChangedEventArgs(Point oldPoint, Point newPoint)
		{
			this.newPoint = newPoint;
			this.oldPoint = oldPoint;
		}
		
		public Point NewPoint
		{
			get { return newPoint; }
		}
		
		public Point OldPoint
		{
			get { return oldPoint; }
		}
	}
}
