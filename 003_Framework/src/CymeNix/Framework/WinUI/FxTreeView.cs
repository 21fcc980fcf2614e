/*
 * A custom-painted, scrollable tree control that lays out its nodes, draws them and turns mouse
 * and keyboard input into selection, check, expand/collapse and drag actions. Layout runs in two
 * passes, and the order matters. RecalculateRealSize first sums every visible row into MinSize.
 * RecalculateBounds then gives each node a Bounds rectangle, and full rows take their width from
 * MinSize.Width. Property changes and expand/collapse recalculate at once, while node additions
 * and removals go through a timer that waits for a quiet period. An expanded node with
 * ColumnNumber above 1 places its children in a grid when multiple columns are allowed, and both
 * hit testing and arrow-key navigation follow that grid.
 */
namespace CymeNix.Framework.WinUI {
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;


	public class FxTreeView : FxScrollableControl {
		
		/// <summary>
		/// Root nodes. The Nodes getter creates this on first access, so the add and remove
		/// handlers are attached only once.
		/// </summary>
		FxTreeNodeCollection nodes;
		/// <summary>
		/// The single focused node. Keyboard navigation moves this one, and focus changes repaint
		/// it.
		/// </summary>
		FxTreeNode selectedNode;
		/// <summary>
		/// Extra selected nodes. The SelectedNode setter keeps IsSelected on its outgoing node
		/// while that node is in this array, and the SelectedNodes setter never clears IsSelected
		/// on the current selectedNode.
		/// </summary>
		FxTreeNode[] selectedNodes;

		#region Properties
		bool scrollable = true;
		bool showPlusMinus = true;
		bool showLines = true;
		bool showRootLines = true;
		bool checkBoxes;
		char pathSeparator = '\\';
		ImageList imageList;
		int imageIndex;
		int selectedImageIndex;
		bool hideRootNodes;
		/// <summary>
		/// While true, OnPaint2 skips node drawing and DoRecalculation does nothing; EndUpdate
		/// clears it and lays out again immediately.
		/// </summary>
		bool updating;
		#endregion // Properties

		#region Events
		private FxTreeViewEventHandler AfterCheckEvent;
		private FxTreeViewCancelEventHandler BeforeCheckEvent;
		private FxTreeViewEventHandler AfterCollapseEvent;
		private FxTreeViewCancelEventHandler BeforeCollapseEvent;
		private FxTreeViewEventHandler AfterSelectEvent;
		private FxTreeViewCancelEventHandler BeforeSelectEvent;
		private FxTreeViewEventHandler AfterExpandEvent;
		private FxTreeViewCancelEventHandler BeforeExpandEvent;

		private EventHandler ColumnNumberChangedEvent;
		#endregion

		public FxTreeView() {
			// UserPaint and AllPaintingInWmPaint, together with the empty OnPaintBackground, leave
			// all drawing to OnPaint2.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			this.AutoScroll = true;
			this.AllowDrop = true;

			// Scrolling steps and the height integral equal one row, so the view scrolls by whole
			// rows.
			this.SmallChange = FxViewer.RowHeight;
			this.HeightIntegral = FxViewer.RowHeight;
		}
		#region Public Methods

		protected override void OnPaintBackground(PaintEventArgs pevent) {
			// do nothing
		}

		public override void OnPaint2(PaintEventArgs e) {
			// While updating, the node and fill drawing is skipped, but the base paint call below
			// still runs.
			if(!updating) {
				foreach(FxTreeNode node in this.Nodes) {
					node.DrawTreeNode(e.Graphics, e.ClipRectangle, this.Font);
				}

				e.Graphics.FillRectangle(FxViewer.Skin.GetStyleInformation(this.Enabled? FxControlStyles.WindowFillPrimary: FxControlStyles.WindowFillPrimaryDisabled).GetBackgroundBrush(), e.ClipRectangle);
			}

			base.OnPaint2(e);
		}

		public bool Scrollable {
			get {
				return scrollable;
			}
			set {
				// Only AutoScroll changes here; no layout recalculation is requested.
				if(scrollable != value) {
					scrollable = value;
					this.AutoScroll = value;
				}
			}
		}

		public bool ShowPlusMinus {
			get {
				return showPlusMinus;
			}
			set {
				// This and the other layout flags recalculate synchronously, and only when the
				// value actually changes.
				if(showPlusMinus != value) {
					showPlusMinus = value;
					RecalculateSizeAndBounds(true);
				}
			} 
		}

		public bool ShowLines {
			get {
				return showLines;
			}
			set {
				if(showLines != value) {
					showLines = value;
					RecalculateSizeAndBounds(true);
				}
			} 
		}

		public bool ShowRootLines {
			get {
				return showRootLines;
			}
			set {
				if(showRootLines != value) {
					showRootLines = value;
					RecalculateSizeAndBounds(true);
				}
			} 
		}

		public char PathSeparator {
			get {
				return pathSeparator;
			}
			set {
				if(pathSeparator != value) {
					// The value is only stored; nothing in this class reads it.
					pathSeparator = value;
				}
			}
		}

		public FxTreeNodeCollection Nodes {
			get {
				// Lazy creation also means that merely reading Nodes on an empty view creates the
				// collection.
				if(nodes == null) {
					nodes = new FxTreeNodeCollection();
					nodes.AddTreeNode += new EventHandler(nodes_AddTreeNode);
					nodes.RemoveTreeNode += new EventHandler(nodes_RemoveTreeNode);
				}
				return nodes;
			}
		}

		public FxTreeNode SelectedNode {
			get {
				return selectedNode;
			}
			set {
				// Reassigning the same node does nothing: no repaint and no event.
				if(selectedNode != value) {
					if(selectedNode != null) {
						bool isInMultipleSelect = false;
						if(selectedNodes != null) {
							for(int i =0;i<selectedNodes.Length;i++) {
								if(selectedNodes[i] == selectedNode) {
									isInMultipleSelect = true;
									break;
								}
							}
						}

						// The outgoing node stays flagged when it is part of the multi-selection,
						// but its row is repainted either way.
						if(!isInMultipleSelect) {
							selectedNode.IsSelected = false;
						}
						Invalidate2(selectedNode.Bounds);
					}

					selectedNode = value;

					if(selectedNode != null) {
						// AfterSelect is raised here only when the incoming node already had
						// IsSelected set, for example as a member of SelectedNodes.
						if(selectedNode.IsSelected) {
							this.OnAfterSelect(this, new FxTreeViewEventArgs(selectedNode, TreeViewAction.Unknown));
						}
						selectedNode.IsSelected = true;
						Invalidate2(selectedNode.Bounds);
					}
				}
			}
		}

		public FxTreeNode[] SelectedNodes {
			get {
				return selectedNodes;
			}
			set {
				// The old and new arrays are compared by reference. For old {A,B} and new {B,C}, A
				// is deselected and repainted, B is left alone, and C is flagged and repainted.
				if(selectedNodes != value) {
					int i = 0;
					int j = 0;
					if(selectedNodes != null) {
						for(i=0; i<selectedNodes.Length; i++) {
							bool found = false;
							if(value != null) {
								for(j=0; j<value.Length; j++) {
									if(selectedNodes[i] == value[j]) {
										found = true;
										break;
									}
								}
							}

							if(!found && selectedNodes[i] != null) {
								// The current SelectedNode keeps its highlight even when it is
								// dropped from the array.
								if(selectedNodes[i] != selectedNode) {
									selectedNodes[i].IsSelected = false;
									Invalidate2(selectedNodes[i].Bounds);
								}
							}
						}
					}

					selectedNodes = value;

					if(selectedNodes != null) {
						for(i=0; i<selectedNodes.Length; i++) {
							if(selectedNodes[i] != null) {
								// Only nodes that were not already selected are repainted.
								if(!selectedNodes[i].IsSelected) {
									Invalidate2(selectedNodes[i].Bounds);
								}
								
								selectedNodes[i].IsSelected = true;
							}
						}
					}

					selectedNodes = value;

				}
			}
		}

		public bool CheckBoxes {
			get {
				return checkBoxes;
			}
			set {
				if(checkBoxes != value) {
					checkBoxes = value;
					RecalculateSizeAndBounds(true);
				}
			}
		}

		public ImageList ImageList {
			get {
				return imageList;
			}
			set {
				// Nodes receive the list through ActualizeNode only when they are added, so nodes
				// already in the tree keep whatever list they had.
				if(imageList != value) {
					imageList = value;
				}
			}
		}

		public int ImageIndex {
			get {
				return imageIndex;
			}
			set {
				if(imageIndex != value) {
					imageIndex = value;
				}
			}
		}

		public int SelectedImageIndex {
			get {				
				return selectedImageIndex;
			}
			set {
				selectedImageIndex = value;
			}
		}

		public bool HideRootNodes {
			get {
				return hideRootNodes;
			}
			set {
				if(hideRootNodes != value) {
					hideRootNodes = value;
					RecalculateSizeAndBounds(true);
				}
			}
		}

		/// <summary>
		/// When false, ColumnNumber is ignored everywhere and every node takes a full row.
		/// </summary>
		bool allowMultipleColumns = true;

		public bool AllowMultipleColumns {
			get {
				return allowMultipleColumns;
			}
			set {
				if(allowMultipleColumns != value) {
					allowMultipleColumns = value;
					RecalculateSizeAndBounds(true);
				}
			}
		}

		/// <summary>
		/// This is a depth-first hit test. The node's own Bounds are checked before its children,
		/// and children are searched only when the node is expanded. Collapsed subtrees, whose
		/// Bounds may be left over from an earlier layout, therefore never match.
		/// </summary>
		private FxTreeNode GetNodeAt(FxTreeNode curNode, int x, int y) {
			FxTreeNode node = null;
			if(curNode.Bounds.Contains(x, y)) {
				node = curNode;
			}

			if(node == null && curNode.IsExpanded) {
				foreach(FxTreeNode tn in curNode.Nodes) {
					node = GetNodeAt(tn, x, y);
					if(node != null) {
						break;
					}
				}
			}

			return node;
		}

		/// <summary>
		/// With controlCoordenates false, x and y must already include the scroll offset and are
		/// tested directly, which is how the mouse handlers call it. With true, they go through the
		/// public overload, which adds the offset first.
		/// </summary>
		internal FxTreeNode GetNodeAt(int x, int y, bool controlCoordenates) {
			FxTreeNode retNode = null;
			
			if(!(controlCoordenates)) {
				
				foreach(FxTreeNode curNode in this.Nodes) {
					FxTreeNode tmpNode = GetNodeAt(curNode, x, y);
					if(tmpNode != null) {
						retNode = tmpNode;
						break;
					}
				}
			}
			else
			{
				retNode = GetNodeAt(x,y);
			}


			return retNode;
		}

		public FxTreeNode GetNodeAt(Point p) {
			return GetNodeAt(p.X, p.Y);
		}

		public FxTreeNode GetNodeAt(int x, int y) {
			// Converts control coordinates to content coordinates. For example, y = 10 with
			// VerticalMovement 200 is tested against the row whose Bounds contain y = 210.
			x += this.HorizontalMovement;
			y += this.VerticalMovement;
			FxTreeNode retNode = null;

			foreach(FxTreeNode curNode in this.Nodes) {
				FxTreeNode tmpNode = GetNodeAt(curNode, x, y);
				if(tmpNode != null) {
					retNode = tmpNode;
					break;
				}
			}

			return retNode;
		}

		public void ExpandAll() {
		}

		public void CollapseAll() {
		}

		public void BeginUpdate() {
			// Calls may not be nested: a single EndUpdate ends the update, however many
			// BeginUpdate calls came before.
			updating = true;
		}

		public void EndUpdate() {
			updating = false;
			this.RecalculateSizeAndBounds(true);
		}
		#endregion // Public Methods

		#region Events

		public event FxTreeViewEventHandler AfterCheck {
			add {
				AfterCheckEvent += value;
			}

			remove {
				AfterCheckEvent -= value;
			}
		}

		public event FxTreeViewCancelEventHandler BeforeCheck {
			add {
				BeforeCheckEvent += value;
			}

			remove {
				BeforeCheckEvent -= value;
			}
		}

		public event FxTreeViewEventHandler AfterCollapse {
			add {
				AfterCollapseEvent += value;
			}

			remove {
				AfterCollapseEvent -= value;
			}
		}

		public event FxTreeViewCancelEventHandler BeforeCollapse {
			add {
				BeforeCollapseEvent += value;
			}

			remove {
				BeforeCollapseEvent -= value;
			}
		}

		public event FxTreeViewEventHandler AfterSelect {
			add {
				AfterSelectEvent += value;
			}

			remove {
				AfterSelectEvent -= value;
			}
		}

		public event FxTreeViewCancelEventHandler BeforeSelect {
			add {
				BeforeSelectEvent += value;
			}

			remove {
				BeforeSelectEvent -= value;
			}
		}

		public event FxTreeViewEventHandler AfterExpand {
			add {
				AfterExpandEvent += value;
			}

			remove {
				AfterExpandEvent -= value;
			}
		}

		public event FxTreeViewCancelEventHandler BeforeExpand {
			add {
				BeforeExpandEvent += value;
			}

			remove {
				BeforeExpandEvent -= value;
			}
		}

		public event EventHandler ColumnNumberChanged {
			add {
				ColumnNumberChangedEvent += value;
			}

			remove {
				ColumnNumberChangedEvent -= value;
			}
		}

		public void OnBeforeExpand(object sender, FxTreeViewCancelEventArgs e) {
			if(BeforeExpandEvent != null) {
				BeforeExpandEvent(sender, e);
			}
		}

		public void OnAfterExpand(object sender, FxTreeViewEventArgs e) {
			// Layout is rebuilt before the handlers run, so they already see the new Bounds;
			// OnAfterCollapse follows the same order.
			this.RecalculateSizeAndBounds(true);
			if(AfterExpandEvent != null) {
				AfterExpandEvent(sender, e);
			}
		}

		public void OnBeforeCollapse(object sender, FxTreeViewCancelEventArgs e) {
			if(BeforeCollapseEvent != null) {
				BeforeCollapseEvent(sender, e);
			}
		}

		public void OnAfterCollapse(object sender, FxTreeViewEventArgs e) {
			this.RecalculateSizeAndBounds(true);
			if(AfterCollapseEvent != null) {
				AfterCollapseEvent(sender, e);
			}
		}

		public void OnBeforeSelect(object sender, FxTreeViewCancelEventArgs e) {
			if(BeforeSelectEvent != null) {
				BeforeSelectEvent(sender, e);
			}
		}

		public void OnAfterSelect(object sender, FxTreeViewEventArgs e) {
			if(AfterSelectEvent != null) {
				AfterSelectEvent(sender, e);
			}
		}

		public void OnBeforeCheck(object sender, FxTreeViewCancelEventArgs e) {
			if(BeforeCheckEvent != null) {
				BeforeCheckEvent(sender, e);
			}
		}

		public void OnAfterCheck(object sender, FxTreeViewEventArgs e) {
			// Only the checkbox area is repainted, not the whole row.
			Invalidate2(e.Node.CheckBoxBounds);
			if(AfterCheckEvent != null) {
				AfterCheckEvent(sender, e);
			}
		}

		public void OnColumnNumberChanged(object sender, EventArgs args) {
			// A change in column count alters both the grid widths and the row count, so a full
			// synchronous layout runs first.
			RecalculateSizeAndBounds(true);
			if(ColumnNumberChangedEvent != null) {
				ColumnNumberChangedEvent(sender, args);
			}
		}

		#endregion
		#region Private Methods
		/// <summary>
		/// Press and drag state. mouseDown is set on press and cleared on release or when a drag
		/// leaves. selectNode holds a pending click selection, which is applied on release unless a
		/// drag cancels it first.
		/// </summary>
		bool mouseDown = false;
		bool dragIsStarted = false;

		Point lastPoint = Point.Empty;

		FxTreeNode selectNode;
		FxTreeNode dragNode;
		DateTime startDrag = DateTime.MinValue;

		public override void OnMouseUp2(MouseEventArgs e) {
			// The pending selection is committed only on release, so a press that turns into a
			// drag (selectNode cleared) never changes the selection.
			mouseDown = false;

			if(selectNode != null) {
				this.SelectedNode = selectNode;
				selectNode = null;
			}

			CaptureMouse = false;
			base.OnMouseUp2(e);
		}

		MouseEventHandler MouseMoveEvent;
		
		public override void OnMouseMove2(MouseEventArgs e) {
			// OnDoubleClick2 receives no coordinates, so it hit-tests this stored point instead.
			lastPoint = new Point(e.X, e.Y);

			if(MouseMoveEvent != null) {
				// Subscribers get the position with the scroll offset removed, which puts it back
				// in control coordinates.
				MouseMoveEvent(this, new MouseEventArgs(e.Button, e.Clicks, e.X - this.HorizontalMovement, e.Y - this.VerticalMovement, e.Delta));
			}

			if(mouseDown && !dragIsStarted) {
				// A drag starts once the button has been held for more than 1000 ms, or as soon as
				// the pointer moves left of or above the origin. In the second case the pending
				// click selection is dropped.
				if((DateTime.Now- startDrag).TotalMilliseconds > 1000 || e.X < 0 || e.Y < 0) {
					dragIsStarted = true;

					if(e.X < 0 || e.Y < 0) {
						selectNode = null;
					}

					OnItemDrag();
				}
			}
			
			
			base.OnMouseMove2(e);
		}

		public override void OnMouseDown2(MouseEventArgs e) {
			mouseDown = true;
			dragIsStarted = false;

			// On a left press, a hit on the checkbox toggles the check state, a hit on the
			// expander toggles expansion, and a hit anywhere else on the row only defers selection
			// to the release.
			if(e.Button == MouseButtons.Left) {
				FxTreeNode node = GetNodeAt(e.X, e.Y, false);
				selectNode = null;

				if (node != null) {
					Point mousePos = new Point(e.X, e.Y);
					Rectangle checkBoxBounds = node.CheckBoxBounds;
					if(checkBoxBounds.Contains(mousePos)) {
						ChangeCheckedState(node);

						// After a toggle to unchecked, the checkbox area is repainted here as
						// well.
						if(node.Checked == CheckState.Unchecked) {
							Invalidate2(node.CheckBoxBounds);
						}
					}
					else if(node.ExpandCollapseBounds.Contains(mousePos)) {
						if(node.IsExpanded) {
							node.Collapse();
						}
						else {
							node.Expand();
						}
					}
					else {
						selectNode = node;
					}

					// Any press on a node, whichever area it hits, records the drag source and
					// start time and captures the mouse.
					startDrag = DateTime.Now;
					dragNode = node;
					CaptureMouse = true;
				}
			}


			base.OnMouseDown2(e);
		}

		EventHandler DoubleClickEvent;
		EventHandler ClickEvent;
		public override void OnClick2(EventArgs e) {
			if(ClickEvent != null) {
				ClickEvent(this, EventArgs.Empty);
			}

			base.OnClick2(e);
		}

		public override void OnDoubleClick2(EventArgs e) {
			// A double click on a node that has children toggles its expansion. A click on the
			// expander itself is skipped, because the press in OnMouseDown2 has already toggled
			// it.
			FxTreeNode node = GetNodeAt(lastPoint.X, lastPoint.Y, false);
			if (node != null)
			{
				if(!node.ExpandCollapseBounds.Contains(lastPoint)) {
					if(node.Nodes != null && node.Nodes.Count > 0) {
						if(node.IsExpanded) {
							node.Collapse();
						}
						else {
							node.Expand();
						}
					}
				}
			}
			
			if(DoubleClickEvent != null) {
				DoubleClickEvent(this, EventArgs.Empty);
			}

			base.OnDoubleClick2(e);
		}

		public event EventHandler DoubleClick {
			add {
				DoubleClickEvent += value;
			}

			remove {
				DoubleClickEvent -= value;
			}
		}

		public event EventHandler Click {
			add {
				ClickEvent += value;
			}

			remove {
				ClickEvent -= value;
			}
		}

		public event MouseEventHandler MouseMove {
			add {
				MouseMoveEvent += value;
			}

			remove {
				MouseMoveEvent -= value;
			}
		}

		/// <summary>
		/// Every state other than Checked, including Indeterminate, becomes Checked. The new state
		/// is pushed down to every descendant. Checking also walks up the ancestors, while
		/// unchecking leaves them as they are.
		/// </summary>
		private void ChangeCheckedState(FxTreeNode node) {
			CheckState checkState = node.Checked == CheckState.Checked? CheckState.Unchecked: CheckState.Checked;			
			node.Checked = checkState;

			if(node.Nodes.Count > 0) {
				ActualizeCheckStateInChilds(checkState == CheckState.Checked, node);
			}
			if(checkState == CheckState.Checked && node.Parent != null) {
				ActualizeParentCheckState(node.Parent);
			}
		}

		/// <summary>
		/// Only Unchecked ancestors turn Checked; any other state is kept. The climb continues to
		/// the root in every case.
		/// </summary>
		private void ActualizeParentCheckState(FxTreeNode node) {
			if(node != null) {
				if(node.Checked == CheckState.Unchecked) {
					node.Checked = CheckState.Checked;
				}
				if(node.Parent != null) {
					ActualizeParentCheckState(node.Parent);
				}
			}
		}

		/// <summary>
		/// Recursion reaches the whole subtree, including collapsed branches.
		/// </summary>
		private void ActualizeCheckStateInChilds(bool checkBoxState, FxTreeNode actualizeNode) {
			foreach(FxTreeNode curNode in actualizeNode.Nodes) {
				curNode.Checked = checkBoxState? CheckState.Checked: CheckState.Unchecked;
				if(curNode.Nodes.Count > 0) {
					ActualizeCheckStateInChilds(checkBoxState, curNode);
				}
			}
		}

		/// <summary>
		/// Runs only for an expanded node and visits its children in order. Each visible child gets
		/// a full-width row at yCoordenate, which then advances by RowHeight. A hidden root node
		/// gets Rectangle.Empty and takes no row. Expanded grid nodes are handed off to
		/// RecalculateBoundsInColumns.
		/// </summary>
		private void PutBoundsInTreeNodes(FxTreeNode curNode, ref int yCoordenate) {
			if(curNode.IsExpanded) {
				foreach(FxTreeNode node in curNode.Nodes) {
					if(node.ColumnNumber > 1 && this.allowMultipleColumns && node.IsExpanded) {
						RecalculateBoundsInColumns(node, ref yCoordenate);
					}
					else {
							if(!hideRootNodes || hideRootNodes && !node.IsRootNode) {
								node.Bounds = new Rectangle(0, yCoordenate, MinSize.Width, FxViewer.RowHeight);
								yCoordenate += FxViewer.RowHeight;
							}
							else {
								node.Bounds = Rectangle.Empty;
							}
							
							if(node.IsExpanded && node.Nodes.Count > 0) {
								PutBoundsInTreeNodes(node, ref yCoordenate);
							}
					}
				}
			}
		}

		protected override void OnResize(EventArgs e) {
			// The layout is rebuilt synchronously on every resize, because full-row bounds use
			// MinSize.Width.
			RecalculateSizeAndBounds(true);
			base.OnResize(e);
		}

		internal void OnAddTreeNode() {
			// Deferred through the timer, so a burst of additions produces a single layout pass.
			RecalculateSizeAndBounds(false);
		}

		internal void OnRemoveTreeNode() {
			RecalculateSizeAndBounds(false);
		}
		
		/// <summary>
		/// Attaches a whole subtree to this view. Nested children get their own node as parent,
		/// while the added node gets the parent passed in, which is null for roots.
		/// </summary>
		private void ActualizeNode(FxTreeNode node, FxTreeNode parent) {
			node.TreeView = this;

			node.ImageList = this.ImageList;
			node.Parent = parent;

			foreach(FxTreeNode tn in node.Nodes) {
				ActualizeNode(tn, node);
			}
		}

		private void nodes_AddTreeNode(object sender, EventArgs e) {
			FxTreeNode treeNode = sender as FxTreeNode;
			if(treeNode != null) {
				ActualizeNode(treeNode, null);
			}
			OnAddTreeNode();
		}

		private void nodes_RemoveTreeNode(object sender, EventArgs e) {
			OnRemoveTreeNode();
		}
		#endregion

		#region KeyBoard handling
		protected override void OnGotFocus(EventArgs e) {
			if(selectedNode != null) {
				Invalidate2(selectedNode.Bounds);
			}

			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e) {
			if(selectedNode != null) {
				Invalidate2(selectedNode.Bounds);
			}

			base.OnLostFocus(e);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			if(selectedNode == null && this.Nodes[0] != null) {
				selectedNode = this.Nodes[0];
			}

			switch(e.KeyData) {
				// Under a grid parent, Left moves to the previous sibling, that is, one column
				// back. Otherwise it collapses an expanded node or climbs to the parent, unless
				// that parent is a hidden root.
				case(Keys.Left):
					if(selectedNode != null && selectedNode.Parent != null && selectedNode.Parent.ColumnNumber > 1 && this.allowMultipleColumns) {
						if(this.SelectedNode.PrevNode != null) {
							this.SelectedNode = this.SelectedNode.PrevNode;
						}
					}
					else if(selectedNode != null) {
						if(this.SelectedNode.IsExpanded) {
							this.SelectedNode.Collapse();
						}
						else if(selectedNode.Parent != null) {
							if((!(this.SelectedNode.Parent.IsRootNode)) || (this.SelectedNode.Parent.IsRootNode && !this.hideRootNodes)) {
								this.SelectedNode = this.SelectedNode.Parent;
							}
						}
					}
					this.SelectedNode.EnsureVisible();
				break;
				case(Keys.Right):
					// Under a grid parent, Right moves to the next sibling. Otherwise it steps
					// into the first child of an expanded node or expands a collapsed one that has
					// children.
					if(selectedNode != null && selectedNode.Parent != null && selectedNode.Parent.ColumnNumber > 1 && this.allowMultipleColumns) {
						if(this.SelectedNode.NextNode != null) {
							this.SelectedNode = this.SelectedNode.NextNode;
						}
					}
					else if(selectedNode != null) {
						if(this.SelectedNode.IsExpanded) {
							if(this.SelectedNode.Nodes.Count > 0) {
								this.SelectedNode = this.SelectedNode.Nodes[0];
							}
						}
						else if(this.SelectedNode.Nodes.Count > 0) {
							this.SelectedNode.Expand();
						}
					}
					this.SelectedNode.EnsureVisible();
				break;
				case(Keys.Down):
					if(selectedNode != null) {
						FxTreeNode nextNode = selectedNode;

						// In a grid, Down steps ColumnNumber siblings ahead, which is one grid
						// row. With ColumnNumber 3, the child at index 1 moves to index 4. If
						// fewer siblings remain, nextNode becomes null and the selection stays
						// put.
						if(selectedNode.Parent != null && selectedNode.Parent.ColumnNumber > 1 && this.allowMultipleColumns) {
							for(int i=0; i<selectedNode.Parent.ColumnNumber && nextNode != null; i++) {
								nextNode = nextNode.NextNode;
							}
						}
						else {
							nextNode = this.SelectedNode.NextNode;
						}
						if(nextNode != null) {
							this.SelectedNode = nextNode;
						}

						this.SelectedNode.EnsureVisible();
					}
				break;
				case(Keys.Up):
					if(selectedNode != null) {
						FxTreeNode prevNode = selectedNode;
						if(selectedNode.Parent != null && selectedNode.Parent.ColumnNumber > 1 && this.allowMultipleColumns) {
							// This mirrors Down: ColumnNumber steps back through the siblings,
							// which is one grid row up.
							for(int i=0; i<selectedNode.Parent.ColumnNumber && prevNode != null; i++) {
								prevNode = prevNode.PrevNode;
							}
						}
						else {
							prevNode = this.SelectedNode.PrevNode;
						}
						if(prevNode != null) {
							this.SelectedNode = prevNode;
						}

						this.SelectedNode.EnsureVisible();
					}
				break;
				case(Keys.Prior):
				case(Keys.Next):
					if(selectedNode != null) {
						// A page is (Height − 6 − horizontal scroll bar height) / RowHeight − 1
						// rows, with a minimum of 1. With Height 206, RowHeight 20 and no scroll
						// bar, that is 200 / 20 − 1 = 9 rows.
						int controlMargin = 6;
						if(this.HScrollVisible) {
							controlMargin += this.ScrollBarSize.Height;
						}
						int yCoo = (Height - controlMargin)/(FxViewer.RowHeight) - 1; 
						yCoo = Math.Max(1, yCoo);
						FxTreeNode nextPrevNode = null;
						if(e.KeyData == Keys.Next) {
							// MinSize.Height is rounded down to whole rows, so the probe stays
							// inside the last row. With 205 and RowHeight 20, this gives 200, and
							// the probe y is at most 199.
							int maxHeight = MinSize.Height/FxViewer.RowHeight * FxViewer.RowHeight;
							nextPrevNode = GetNodeAt(SelectedNode.Bounds.X, Math.Min(maxHeight - 1, SelectedNode.Bounds.Y + yCoo*(FxViewer.RowHeight)), false);
						}
						else {
							nextPrevNode = GetNodeAt(SelectedNode.Bounds.X, Math.Max(0, SelectedNode.Bounds.Y - yCoo*(FxViewer.RowHeight)), false);
						}

						if(nextPrevNode != null) {
							this.SelectedNode = nextPrevNode; 
						}
						else if(e.KeyData == Keys.Next && selectedNode != null) {
							this.SelectedNode = LastNodeExpanded(Nodes[Nodes.Count - 1]);
						}
						else if(selectedNode != null){
							this.SelectedNode = Nodes[0];
						}
						
						this.SelectedNode.EnsureVisible();
					}
				break;
				case(Keys.Home):
					if((Nodes.Count > 0) && (Nodes[0] != null)) {
						this.SelectedNode = Nodes[0];
						this.SelectedNode.EnsureVisible();
					}
				break;
				case(Keys.End):
					if((Nodes.Count > 0) && (Nodes[Nodes.Count-1] != null)) {
						this.SelectedNode = LastNodeExpanded(Nodes[Nodes.Count-1]);
						this.SelectedNode.EnsureVisible();
					}
				break;
				case(Keys.Add):
					if(selectedNode != null) {
						this.SelectedNode.Expand();
					}
				break;
				case(Keys.Subtract):
					if(selectedNode != null) {
						this.SelectedNode.Collapse();
					}
				break;
				case(Keys.Space):
					ChangeCheckedState(selectedNode);
					Invalidate2(selectedNode.CheckBoxBounds);
				break;
				case(Keys.Separator):
				break; 
			}			
			
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Follows the last child while each node is expanded, which yields the node drawn lowest
		/// on screen.
		/// </summary>
		private FxTreeNode LastNodeExpanded(FxTreeNode node) {
			FxTreeNode lastNode = node;
			if(node.IsExpanded && node.Nodes.Count > 0 && node.Nodes[node.Nodes.Count - 1] != null) {
				lastNode = LastNodeExpanded(node.Nodes[node.Nodes.Count - 1]);
			}
		return	lastNode;
		}

		protected override bool ProcessDialogKey(Keys keyData) {
			bool notify = false;
			// Arrow keys, and keys combined with Shift, are kept out of dialog processing so that
			// they reach OnKeyDown. Tab and Shift+Tab always go to the base class for focus
			// movement. Returning false means the key was not consumed as a dialog key.
			if(!AcceptsReturn && keyData != System.Windows.Forms.Keys.Up && keyData != System.Windows.Forms.Keys.Down && keyData != System.Windows.Forms.Keys.Left
				&& keyData != System.Windows.Forms.Keys.Right && (keyData & System.Windows.Forms.Keys.Shift) != System.Windows.Forms.Keys.Shift 
				|| (keyData == System.Windows.Forms.Keys.Tab || keyData == (System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Tab))) {
				notify = base.ProcessDialogKey(keyData);
			}
			
		return	notify;
		}

		private bool acceptsReturn = false;
		private bool AcceptsReturn {
			get {
				return acceptsReturn;
			}
			set {
				if(acceptsReturn != value) {
					acceptsReturn = value;
				}
			}
		}
		#endregion

		#region Drag Behaviors
		private void OnItemDrag() {
			if(dragNode != null) {
				// The Tag becomes null unless it is an IFxNode. The data is wrapped in
				// FxPropertyOption, and DoDragDrop then runs the drag loop until the drop or
				// cancel.
				CymeNix.Framework.FxPropertyOption o = new FxPropertyOption(dragNode.Tag as CymeNix.Framework.UI.IFxNode, "");
				DoDragDrop(o, DragDropEffects.Move);
			}
		}

		protected override void OnDragEnter(DragEventArgs drgevent) {
			// Drops are refused on this control: a drag that enters it always starts with no
			// effect.
			drgevent.Effect = DragDropEffects.None;
			base.OnDragEnter(drgevent);
		}

		protected override void OnDragOver(DragEventArgs e) {
			if(selectNode != null) {
				// Moving a drag off the pressed node cancels the pending selection.
				if(GetNodeAt(this.PointToClient(new Point(e.X, e.Y))) != selectNode) {
					mouseDown = false;
					selectNode = null;
				}
			}

			base.OnDragOver(e);
		}

		protected override void OnDragLeave(EventArgs e) {
			mouseDown = false;
			selectNode = null;
			base.OnDragLeave (e);
		}

		protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent) {
			// Mouse capture taken in OnMouseDown2 is released once the drop happens.
			if(qcdevent.Action == DragAction.Drop) {
				CaptureMouse = false;
			}

			base.OnQueryContinueDrag(qcdevent);
		}
		#endregion

		#region Query Size and Bounds

		private void RecalculateSizeAndBounds(bool now) {
			// With now set to true, the layout runs immediately. Otherwise a 50 ms timer starts
			// and the request time is stamped, so each new request pushes the deadline back.
			if(now) {
				DoRecalculation();
				return;
			}

			if(timer == null) {
				timer = new System.Windows.Forms.Timer();
				timer.Tick += new EventHandler(timer_Tick);
				timer.Interval = 50;
			}

			lastRecalculationRequest = DateTime.Now;
			
			timer.Enabled = true;
			timer.Start();
		}

		System.Windows.Forms.Timer timer;
		DateTime lastRecalculationRequest = DateTime.Now;

		private void timer_Tick(object sender, EventArgs e) {
			TimeSpan span = DateTime.Now - lastRecalculationRequest;
			
			if(this.IsDisposed || this.Disposing) {
				timer.Enabled = false;
				return;
			}

			// The recalculation runs only after more than 500 ms pass with no new request; nodes
			// added every 100 ms keep postponing it. Setting the stamp to MaxValue makes the span
			// negative, so any later tick does nothing until the next request.
			if(span.TotalMilliseconds > 500) {
				lastRecalculationRequest = DateTime.MaxValue;
				
				timer.Enabled = false;

				if(!IsDisposed && !Disposing) {
					DoRecalculation();
				}
			}
		}

		private void DoRecalculation() {
			// Size must be computed before bounds, because RecalculateBounds reads MinSize.Width.
			if(!updating) {
				RecalculateRealSize();
				this.RecalculateBounds();
				this.Invalidate2();
			}
		}

		/// <summary>
		/// The parent takes one row, and then every ColumnNumber children form another. With
		/// ColumnNumber 3 and 7 children, the counter resets before children 4 and 7 and one
		/// closing row is added at the end: 1 + 2 + 1 = 4 rows in total. Each column's width is its
		/// widest child, and the grid width is the sum of all column widths.
		/// </summary>
		private void RecalculateRealSizeInColumns(Graphics g, FxTreeNode node, ref int maxWidth, ref int maxHeight) {
				maxHeight += FxViewer.RowHeight;
				maxWidth = Math.Max(maxWidth, node.Width(g, this.Font, false));
				node.Widths = new int[node.ColumnNumber];
				
				int j = 0;
				foreach(FxTreeNode tn in node.Nodes) {
					if(j == node.ColumnNumber) {
						j = 0;
						maxHeight += FxViewer.RowHeight;
					}

					// The first column is measured with the flag false and the other columns with
					// true.
					if(j == 0) {
						node.Widths[0] = Math.Max(node.Widths[0], tn.Width(g, this.Font, false));
					}
					else {
						node.Widths[j] = Math.Max(node.Widths[j], tn.Width(g, this.Font, true));
					}
					j++;
				}
				maxHeight += FxViewer.RowHeight;

				// Calculate width
				int width = 0;
				for(int i=0; i<node.Widths.Length; i++) {
					width += node.Widths[i];
				}
				maxWidth = Math.Max(maxWidth, width);
		}

		private void RecalculateRealSize() {
			int maxHeight = 0;
			int maxWidth = 0;
			using(Graphics g = FxViewer.GetGraphics(this)) {
				foreach(FxTreeNode node in this.Nodes) {
					// Roots follow the same rule as nested nodes: an expanded node with
					// ColumnNumber above 1 is sized as a grid.
					if(node.ColumnNumber > 1 && this.allowMultipleColumns && node.IsExpanded) {
						RecalculateRealSizeInColumns(g, node, ref maxWidth, ref maxHeight);
					}
					else {
						int currentWidth = node.Width(g, this.Font, false);
						int currentHeight = FxViewer.RowHeight;

						// A hidden root adds no width or row for itself, but its expanded children
						// are still counted.
						if(this.hideRootNodes && node.IsRootNode) {
							currentWidth = 0;
							currentHeight = 0;
						}

						if(node.IsExpanded && node.Nodes.Count > 0) {
							CalculateSize(g, node, ref currentWidth, ref currentHeight);
						}
						maxHeight += currentHeight;
						maxWidth = Math.Max(maxWidth, currentWidth);
					}
				}
			}
			// MinSize feeds scrolling, the full-row width in RecalculateBounds and the Page Down
			// clamp.
			this.MinSize = new Size(maxWidth, maxHeight);
		}

		/// <summary>
		/// The parent gets a full-width row, and its children are placed left to right. A child's x
		/// is the sum of the widths of the columns before it. With Widths {40, 60, 30}, the child
		/// at j = 2 gets x = 100 and width 30.
		/// </summary>
		private void RecalculateBoundsInColumns(FxTreeNode node, ref int yCoordenate) {
			if(!hideRootNodes || hideRootNodes && !node.IsRootNode) {
				node.Bounds = new Rectangle(0, yCoordenate, MinSize.Width, FxViewer.RowHeight);
				yCoordenate += FxViewer.RowHeight;
			}
			else {
				node.Bounds = Rectangle.Empty;
			}


			int j=0;
			bool nodeRootHidden = false;
			foreach(FxTreeNode tn in node.Nodes) {
				nodeRootHidden = false;

				if(hideRootNodes && tn.IsRootNode) {
					nodeRootHidden = true;
				}

				// A new grid row begins after every ColumnNumber children. The row advance is
				// skipped when the child starting that row is a hidden root.
				if(j == node.ColumnNumber) {
					j = 0;
					if(!nodeRootHidden) {
						yCoordenate += FxViewer.RowHeight;
					}
				}

				if(j == 0) {
					if(!nodeRootHidden) {
						tn.Bounds = new Rectangle(0, yCoordenate, node.Widths[0], FxViewer.RowHeight);
					}
					else {
						tn.Bounds = Rectangle.Empty;
					}
				}
				else {
					int width = 0;
					for(int i=0; i<j; i++) {
						
						width += node.Widths[i];
					}
					if(!nodeRootHidden) {
						tn.Bounds = new Rectangle(width, yCoordenate, node.Widths[j], FxViewer.RowHeight);
					}
					else {
						tn.Bounds = Rectangle.Empty;
					}
				}
				j++;
			}

			// Advances past the last grid row so that the next node starts below it.
			if(node.Nodes.Count > 0) {
				if(!hideRootNodes || hideRootNodes && !node.IsRootNode) {
					yCoordenate += FxViewer.RowHeight;
				}
			}
		}

		private void RecalculateBounds() {
			int yCoordenate = 0;
			// Roots are laid out top to bottom from y = 0. Each root either becomes a grid or gets
			// a full row followed by its expanded descendants.
			foreach(FxTreeNode node in this.Nodes) {
				if(node.ColumnNumber > 1 && this.allowMultipleColumns && node.IsExpanded) {
					RecalculateBoundsInColumns(node, ref yCoordenate);
				}
				else {
					if(!hideRootNodes || hideRootNodes && !node.IsRootNode) {
						node.Bounds = new Rectangle(0, yCoordenate, MinSize.Width, FxViewer.RowHeight);
						yCoordenate += FxViewer.RowHeight;
					}
					else {
						node.Bounds = Rectangle.Empty;
					}

					this.PutBoundsInTreeNodes(node, ref yCoordenate);
				}
			}
		}

		/// <summary>
		/// Adds to the caller's running width and height. Each visible descendant in an expanded
		/// branch adds one row, and expanded grid nodes add their whole block through
		/// RecalculateRealSizeInColumns.
		/// </summary>
		private void CalculateSize(Graphics g, FxTreeNode curNode, ref int width, ref int height) {
			foreach(FxTreeNode node in curNode.Nodes) {
				if(node.ColumnNumber > 1 && this.allowMultipleColumns && node.IsExpanded) {					
					width = Math.Max(width, node.Width(g, this.Font, false));

					RecalculateRealSizeInColumns(g, node, ref width, ref height);
				}
				else {
					if(node.IsExpanded && node.Nodes.Count > 0) {
						CalculateSize(g, node, ref width, ref height);
					}

					if(!hideRootNodes || hideRootNodes && !node.IsRootNode) {
						width = Math.Max(width, node.Width(g, this.Font, false));
						height += FxViewer.RowHeight;
					}
				}
			}
		}
		#endregion
	}
}
