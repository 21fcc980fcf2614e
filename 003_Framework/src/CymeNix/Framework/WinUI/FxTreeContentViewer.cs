/*
 * Shows an FxTree value in an FxTreeView control. Children are loaded lazily: each
 * FxViewerTreeNode whose node has children gets a placeholder child so it shows an expander.
 * BeforeExpand replaces the placeholder with the real children, and AfterCollapse puts a
 * placeholder back. The nodesByObject table maps each IFxNode to the tree nodes showing it;
 * wrappers add themselves on construction and remove themselves on dispose, and selection, forced
 * expansion and style updates all look up through it. Setting Value unhooks the previous tree's
 * events and hooks the new tree's, so tree changes reach the control while control selection,
 * clicks and hovering flow back to the tree.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Summary description for FxTreeContentViewer.
	/// </summary>
	public class FxTreeContentViewer : FxContentViewer
	{
        /// <summary>
        /// Created in InitializeComponent, where all of its event handlers are wired to this class.
        /// </summary>
        private FxTreeView tvwTree;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Node under the pointer at the last left-button press. Click carries no position, so
        /// tvwTree_Click reads this instead; presses with other buttons leave the earlier value in
        /// place.
        /// </summary>
        private FxTreeNode mouseDownNode = null;

        /// <summary>
        /// Maps an IFxNode to an ArrayList of its FxViewerTreeNode wrappers, because one node can
        /// be shown under several parents. Lookups use the key's Equals and GetHashCode and take
        /// element 0 as the representative tree node.
        /// </summary>
        private Hashtable nodesByObject = new Hashtable();

        //--------------------------------------------------------
        // Class constructor

		public FxTreeContentViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The small icon list is attached only when a framework instance exists; otherwise the
			// control has no image list, and node image indexes show no icons.
			if ( FxFramework.Framework != null )
			{
				tvwTree.ImageList = ((FxClientReflector)FxFramework.Framework.Reflector).SmallIcons;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Clearing the roots disposes every wrapper recursively, which unhooks node events
				// and empties nodesByObject before the base disposal.
				ClearTreeNodeCollection(tvwTree.Nodes);
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tvwTree = new FxTreeView();
			this.SuspendLayout();
			// 
			// tvwTree
			// 
			this.tvwTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvwTree.ImageIndex = -1;
			this.tvwTree.Location = new System.Drawing.Point(0, 0);
			this.tvwTree.Name = "tvwTree";
			this.tvwTree.SelectedImageIndex = -1;
			this.tvwTree.Size = new System.Drawing.Size(150, 150);
			this.tvwTree.TabIndex = 0;
			this.tvwTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvwTree_MouseDown);
			this.tvwTree.Click += new System.EventHandler(this.tvwTree_Click);
			this.tvwTree.AfterCollapse += new CymeNix.Framework.WinUI.FxTreeViewEventHandler(this.tvwTree_AfterCollapse);
			this.tvwTree.AfterSelect += new CymeNix.Framework.WinUI.FxTreeViewEventHandler(this.tvwTree_AfterSelect);
			this.tvwTree.BeforeExpand += new CymeNix.Framework.WinUI.FxTreeViewCancelEventHandler(this.tvwTree_BeforeExpand);
			this.tvwTree.BeforeCollapse += new CymeNix.Framework.WinUI.FxTreeViewCancelEventHandler(this.tvwTree_BeforeCollapse);
			this.tvwTree.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvwTree_MouseMove);
			this.tvwTree.MouseLeave += new System.EventHandler(this.tvwTree_MouseLeave);

			// 
			// FxTreeContentViewer
			// 
			this.Controls.Add(this.tvwTree);
			this.Name = "FxTreeContentViewer";
			this.ResumeLayout(false);
		}//InitializeComponent
		#endregion
		
		//
		//--------------------------------------------------------
		//--------------------------------------------------------
		public override void Translate()
		{
			// Only root-level texts are refreshed from node.Name; loaded children keep their
			// current text. A root whose Tag is not an IFxNode would throw here.
			foreach(FxTreeNode n in this.tvwTree.Nodes)
			{
				IFxNode node = n.Tag as IFxNode;
                n.Text = node.Name;
			}
		}
		//
		//--------------------------------------------------------
		//--------------------------------------------------------
		private void AddFxTreeNode(IFxNode node, FxViewerTreeNode treeNode)
		{
			// Called from the FxViewerTreeNode constructor, so every wrapper is registered as soon
			// as it exists. Context-aware nodes are pointed at the tree currently bound as Value.
			IFxContextAwareNode ctxNode = node as IFxContextAwareNode;
			if ( ctxNode != null )
			{
				ctxNode.Tree = this.Value as FxTree;
			}
			// The Hashtable indexer yields null for a missing key, so the first wrapper creates
			// the list. For example, a node shown under two parents ends with a list of two
			// wrappers.
			object obj = nodesByObject[node];
			if ( obj is ArrayList )
			{
				((ArrayList)obj).Add(treeNode);
			}
			else
			{
				ArrayList list = new ArrayList();
				list.Add(treeNode);
				nodesByObject.Add(node, list);
			}
		}
		//
		//--------------------------------------------------------
		//--------------------------------------------------------
		private void RemoveFxTreeNode(IFxNode node, FxViewerTreeNode treeNode)
		{
			// The reverse of AddFxTreeNode, called from the wrapper's Dispose(true).
			IFxContextAwareNode ctxNode = node as IFxContextAwareNode;
			if ( ctxNode != null )
			{
				ctxNode.Tree = null;
			}
			object obj = nodesByObject[node];
			if ( obj is ArrayList )
			{
				ArrayList list = ((ArrayList)obj);
				list.Remove(treeNode);
				// Once the last wrapper is gone, the key is dropped, so node_ChildAdded and the
				// selection handlers treat the node as not shown.
				if ( list.Count == 0 )
				{
					list = null;
					nodesByObject.Remove(node);
				}
			}
		}
		//
		//--------------------------------------------------------
		//--------------------------------------------------------
		private void tvwTree_BeforeExpand(object sender, CymeNix.Framework.WinUI.FxTreeViewCancelEventArgs e)
		{
            try
            {
                // IsNodeExpanded is true only after children were loaded, so expanding an
                // already-loaded node is cancelled rather than reloading it.
                FxViewerTreeNode treeNode = (FxViewerTreeNode)e.Node;
                if ( treeNode == null || treeNode.IsNodeExpanded )
				{
					e.Cancel = true;
					return;
				}
				IFxNode node = treeNode.Tag as IFxNode;
				// The Tag is swapped for the full node so that later reads, such as children and
				// insert indexes, use complete data; a null full node cancels the expansion.
				node = node.GetFullNode(false);
				if ( node == null )
				{
					e.Cancel = true;
					return;
				}
				treeNode.Tag = node;
				// When the full node reports no children, nothing is loaded, the expansion is not
				// cancelled, and IsNodeExpanded stays false.
				if ( node.HasChildren )
				{
					ICollection children = node.GetChildren();
					// An empty or null child collection cancels, which leaves the placeholder in
					// place.
					if ( children == null || children.Count <= 0 )
					{
						e.Cancel = true;
						return;
					}
					tvwTree.BeginUpdate();
					// Removes the placeholder and disposes any wrappers left from before, so the
					// loop below starts from what remains in the collection.
					ClearTreeNodeCollection(treeNode.Nodes);
					// Check what children we already have
					// ---
					ArrayList oldChildren = new ArrayList();
					foreach ( FxTreeNode tn in treeNode.Nodes )
					{
						oldChildren.Add((IFxNode)tn.Tag);
					}
					// Add the new children which aren't already in
					// ---
					foreach ( IFxNode child in children )
					{
						// Type filter: with a non-empty TypesShowed, a child is shown only if its
						// RealObjectType is assignable to one of the listed types. For example,
						// with TypesShowed = {A}, a child of a type derived from A is shown. A
						// null or empty list shows everything.
						bool isVisible = true;
						if ( child != null )
						{
							FxTree tree = this.Value as FxTree;
							if ( tree != null && tree.TypesShowed != null && tree.TypesShowed.Length > 0 )
							{
								isVisible = false;
								for ( int i = 0 ; i < tree.TypesShowed.Length ; i++ )
								{
									if ( tree.TypesShowed[i].IsAssignableFrom(child.RealObjectType) )
									{
										isVisible = true;
										break;
									}
								}
							}
							if ( isVisible )
							{
								int insertPlace = -1;
								// GetChildInsertIndex picks a position among oldChildren, and -1
								// means append. oldChildren is updated in step with
								// treeNode.Nodes, so the indexes stay aligned.
								insertPlace = node.GetChildInsertIndex(child,oldChildren);
								// Constructing the wrapper registers it in nodesByObject, which
								// the CheckNodeStyle call below depends on.
								FxViewerTreeNode createdNode = new FxViewerTreeNode(this,child);
								if ( insertPlace == -1 )
								{
									treeNode.Nodes.Add(createdNode);
									oldChildren.Add(createdNode.Tag);
								}
								else
								{
									treeNode.Nodes.Insert(insertPlace,createdNode);
									oldChildren.Insert(insertPlace,createdNode.Tag);
								}
								// When the property's attribute is marked Expanded, each new child
								// is expanded as soon as it is added.
								if ( ((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Expanded )
								{
									createdNode.Expand();
								}
								// Applies any style already recorded in tree.NodesStyles to every
								// wrapper of this child.
								this.CheckNodeStyle(child);
							}
						}
					}
					tvwTree.EndUpdate();
					// Set only after a successful load, which lets BeforeCollapse proceed and
					// makes the next BeforeExpand cancel.
					treeNode.IsNodeExpanded = true;
				}
			}
			catch ( System.Exception Ex )
			{
                ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(Ex.Message, Ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
                // Any failure during loading is reported as a warning and the expansion is
                // cancelled.
                e.Cancel = true;
			}
		}//tvwTree_BeforeExpand

		/// <summary>
		/// Collapse is allowed only for nodes whose children were loaded. A root node whose IFxNode
		/// has CanCollapse false stays open, while non-root nodes ignore CanCollapse.
		/// </summary>
		private void tvwTree_BeforeCollapse(object sender, CymeNix.Framework.WinUI.FxTreeViewCancelEventArgs e)
		{
			if ( e.Node == null )
				return;

			FxViewerTreeNode treeNode = (FxViewerTreeNode)e.Node;
			if ( treeNode == null || ! treeNode.IsNodeExpanded )
			{
				e.Cancel = true;
				return;
			}

			IFxNode node = e.Node.Tag as IFxNode;
			if ( node != null && ! node.CanCollapse && e.Node.IsRootNode )
			{
				e.Cancel = true;
                return;
			}
		}//tvwTree_BeforeCollapse

		/// <summary>
		/// Records which node the left press landed on, or null for empty space.
		/// </summary>
		private void tvwTree_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ( e.Button == MouseButtons.Left )
			{
				this.mouseDownNode = this.tvwTree.GetNodeAt(e.X, e.Y);
			}
		}

		private void tvwTree_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Only non-root nodes forward the click; a root node (Parent null) never has
				// OnClick called.
				if ( mouseDownNode != null && mouseDownNode.Parent != null )
				{
					IFxNode node = mouseDownNode.Tag as IFxNode;
					node.OnClick();
				}
			}
			catch ( System.Exception Ex )
			{
                ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(Ex.Message, Ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);

			}
		}//tvwTree_Click

		//
		//--------------------------------------------------------
		//--------------------------------------------------------
		private void tvwTree_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Hovering over a placeholder node passes a null IFxNode, because the placeholder has
			// no Tag. Hovering over empty space reports nothing.
			FxTreeNode node = ((FxTreeView)sender).GetNodeAt(e.X,e.Y);
			if ( node != null )
			{
				FxTree tree = this.Value as FxTree;
				if ( tree != null )
				{
					tree.FireMouseMoveOnNode(node.Tag as IFxNode);
				}
			}
		}

		//
		//--------------------------------------------------------
		//--------------------------------------------------------
		private void tvwTree_MouseLeave(object sender, System.EventArgs e)
		{
			// Lets the bound tree know the pointer has left the control.
			FxTree tree = this.Value as FxTree;
			if ( tree != null )
			{
				tree.FireMouseLeave();
			}
		}

		//
		//--------------------------------------------------------
		//--------------------------------------------------------
		private void tvwTree_AfterSelect(object sender, CymeNix.Framework.WinUI.FxTreeViewEventArgs e)
		{
			try
			{
				// Acts only when the event's node is still the control's current selection.
				if ( e.Node == this.tvwTree.SelectedNode )
				{
					FxViewerTreeNode treeNode = (FxViewerTreeNode)e.Node;
					IFxNode node = null;
					FxTree tree = this.Value as FxTree;
					if ( treeNode != null )
					{
						node = treeNode.Tag as IFxNode;
						// The Tag is refreshed with the full node before being handed to the tree.
						// If the tree then raises SelectedNodeChanged, tree_SelectedNodeChanged
						// finds the control's selection already equal and leaves it alone.
						node = node.GetFullNode(false);
						treeNode.Tag = node;
					}
					if ( tree != null )
					{
						tree.SelectedNode = node;
					}
				}
			}
			catch ( System.Exception Ex )
			{
                ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(Ex.Message, Ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
            }

		}//tvwTree_AfterSelect

		private void tvwTree_AfterCollapse(object sender, CymeNix.Framework.WinUI.FxTreeViewEventArgs e)
		{
			// Discards the loaded children and restores a single placeholder so the expander
			// remains. Setting IsNodeExpanded to false makes the next BeforeExpand reload from the
			// node.
			FxViewerTreeNode treeNode = (FxViewerTreeNode)e.Node;
			tvwTree.BeginUpdate();
			ClearTreeNodeCollection(treeNode.Nodes);
			treeNode.Nodes.Add(new FxTreeNode());
			tvwTree.EndUpdate();
			treeNode.IsNodeExpanded = false;
		}//tvwTree_AfterCollapse

		public override int MinWidth
		{
			get
			{
                int BaseWidth;
                // Uses the attribute width unless it is -1, otherwise the default tree width, then
                // adds the non-client border. For example, a width of 200 on a control 154 wide
                // with a 150 client area gives 204.
                if (!(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width == -1))
                {
                    BaseWidth = ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width;
                }
                else
                {
                    BaseWidth = FxViewer.TreeSize.Width;
                }
                int MinWidth = BaseWidth;
                MinWidth += this.Width - this.ClientSize.Width;
                return MinWidth;
			}
		}//MinWidth

        public override FxHeightStyle HeightStyle
        {
            get
            {
                // A height set in the attribute makes the viewer fixed-height; -1 defers to the
                // base style.
                if (((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Height == -1)
                {
                    return base.HeightStyle;
                }
                else
                {
                    return FxHeightStyle.Fixed;
                }
            }
        }

        public override FxWidthStyle WidthStyle
        {
            get
            {
                // A width set in the attribute makes the viewer fixed-width; -1 defers to the base
                // style.
                if (((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Width == -1)
                {
                    return base.WidthStyle;
                }
                else
                {
                    return FxWidthStyle.Fixed;
                }
            }
        }

        public override int MinHeight
		{
			get
			{
                int BaseHeight;
                // Same rule as MinWidth, applied to height: the attribute height or the default
                // tree height, plus Height minus ClientSize.Height.
                if (!(((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height == -1))
                {
                    BaseHeight = ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height;
                }
                else
                {
                    BaseHeight = FxViewer.TreeSize.Height;
                }
                int MinHeight = BaseHeight;
                MinHeight += this.Height - this.ClientSize.Height;
                return MinHeight;
			}
		}//MinHeight

        public override FxViewerStyle ViewerStyle 
        {
            get
            {
                return base.ViewerStyle;
            }
            set
            {
                base.ViewerStyle = value;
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
				// The previous tree is captured before base.Value changes, so its handlers can
				// still be removed.
				FxTree oldTree = base.Value as FxTree;
				base.Value = value;
				// The control is emptied and its wrappers disposed on every assignment, whatever
				// the new value is.
				ClearTreeNodeCollection(tvwTree.Nodes);

				// Null, FxNothing and FxSeveral show an empty, disabled tree. The previous tree's
				// styles are cleared and its handlers detached.
				if ( value == null || value is FxNothing || value is FxSeveral )
				{
					tvwTree.Enabled = false;
					FxTree tree = oldTree;
					if ( tree != null )
					{
						tree.NodesStyles.Clear();
						tree.SelectedNodeChanged -= new System.EventHandler(tree_SelectedNodeChanged);
						tree.SelectedNodesChanged -= new System.EventHandler(tree_SelectedNodesChanged);
						tree.LockedViewerChanged -= new System.EventHandler(tree_LockedViewer);
						tree.NodeStyleChanged -= new FxIFxNodeEventHandler(tree_NodeStyleChanged);
						tree.NodeMustBeExpanded -= new FxIFxNodeEventHandler(tree_NodeMustBeExpanded);
						tree.RootNodesChanged -= new System.EventHandler(this.tree_RootNodesChanged);
					}
				}
				else
				{
					// Any other value is cast to FxTree, so a different type throws here.
					FxTree tree = (FxTree)value;
					if ( oldTree != null )
					{
						oldTree.SelectedNodeChanged -= new System.EventHandler(tree_SelectedNodeChanged);
						oldTree.SelectedNodesChanged -= new System.EventHandler(tree_SelectedNodesChanged);
						oldTree.LockedViewerChanged -= new System.EventHandler(tree_LockedViewer);
						oldTree.NodeStyleChanged -= new FxIFxNodeEventHandler(tree_NodeStyleChanged);
						oldTree.NodeMustBeExpanded -= new FxIFxNodeEventHandler(tree_NodeMustBeExpanded);
						oldTree.RootNodesChanged -= new System.EventHandler(this.tree_RootNodesChanged);
					}
					FxClassPropertyInfo property = (FxClassPropertyInfo)this.PropertyViewer.Property;
					// The ShowLines attribute drives ShowPlusMinus, while the control's own line
					// drawing is always switched off.
					tvwTree.ShowPlusMinus = property.FxPropertyAttribute.ShowLines;
					tvwTree.HideRootNodes = property.FxPropertyAttribute.HideRootNodes;
					tvwTree.AllowMultipleColumns = property.FxPropertyAttribute.AllowMultipleColumns; 
					tvwTree.ShowLines = false;
					tvwTree.ShowRootLines = false;
					// The FxTree is enumerated as an ArrayList of root IFxNodes. A root is
					// expanded when the attribute says Expanded, or when roots are hidden, so that
					// its children are loaded.
					foreach(IFxNode node in (ArrayList)tree)
					{
						FxViewerTreeNode treeNode = new FxViewerTreeNode(this,node);
						tvwTree.Nodes.Add(treeNode);
						if ( ((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Expanded || ( ((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.HideRootNodes && treeNode.IsRootNode ) )
						{
							treeNode.Expand();
						}
						// Reference comparison, unlike the Equals check in
						// tree_SelectedNodeChanged.
						if ( tree.SelectedNode == node )
						{
							tvwTree.SelectedNode = treeNode;
						}
					}
					// Editing is disabled for read-only viewers; tree_LockedViewer can change this
					// later.
					tvwTree.Enabled = ! this.ReadOnly;
					tree.NodesStyles.Clear(); // we need to make this call to make sure we have a binding
					// Handlers are attached after the nodes are built. Because the old tree's
					// handlers were removed above, binding the same tree twice leaves one
					// subscription per event.
					tree.SelectedNodeChanged += new System.EventHandler(tree_SelectedNodeChanged);
					tree.SelectedNodesChanged += new System.EventHandler(tree_SelectedNodesChanged);
					tree.LockedViewerChanged += new System.EventHandler(tree_LockedViewer);
					tree.NodeStyleChanged += new FxIFxNodeEventHandler(tree_NodeStyleChanged);
					tree.NodeMustBeExpanded += new FxIFxNodeEventHandler(tree_NodeMustBeExpanded);
					tree.RootNodesChanged += new System.EventHandler(this.tree_RootNodesChanged);
				}
			}
		}//Value

		/// <summary>
		/// Rebuilds the root level from the tree's current roots, using the same expansion and
		/// selection rules as the Value setter but without resubscribing.
		/// </summary>
		private void tree_RootNodesChanged(object sender, System.EventArgs e)
		{
			FxTree tree = this.Value as FxTree;
			if ( tree != null )
			{
				ClearTreeNodeCollection(tvwTree.Nodes);
                foreach(IFxNode node in (ArrayList)tree)
				{
					FxViewerTreeNode treeNode = new FxViewerTreeNode(this,node);
					tvwTree.Nodes.Add(treeNode);
					if ( ((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.Expanded || ( ((FxClassPropertyInfo)this.PropertyViewer.Property).FxPropertyAttribute.HideRootNodes && treeNode.IsRootNode ) )
					{
						treeNode.Expand();
					}
					if ( tree.SelectedNode == node )
					{
						tvwTree.SelectedNode = treeNode;
					}
				}
			}
		}//tree_RootNodesChanged

		private void tree_SelectedNodeChanged(object sender, System.EventArgs e)
		{
			FxTree tree = (FxTree)sender;
			IFxNode node = tree.SelectedNode;
			IFxNode currentNode = null;
			if ( tvwTree.SelectedNode != null )
				currentNode = (IFxNode)tvwTree.SelectedNode.Tag;
			// Proceeds only when exactly one side is null or the two nodes are not Equals.
			if ( ( node == null && currentNode != null ) || ( node != null && currentNode == null ) || ( node != null && currentNode != null && ! currentNode.Equals(node) ) )
			{
				if ( node == null )
				{
					tvwTree.SelectedNode = null;
                    return;
				}
				// Selects and scrolls to the first wrapper of the node. A node with no wrapper,
				// for example one under an unexpanded parent, clears the selection instead of
				// expanding down to it.
				ArrayList nodesList = nodesByObject[node] as ArrayList;
				if ( nodesList != null )
				{
					tvwTree.SelectedNode = (FxViewerTreeNode)nodesList[0];
					tvwTree.SelectedNode.EnsureVisible();
				}
				else
				{
					tvwTree.SelectedNode = null;
				}
			}
		}//tree_SelectedNodeChanged

		private void tree_SelectedNodesChanged(object sender, System.EventArgs e)
		{
			FxTree tree = (FxTree)sender;
			if ( tree != null )
			{
				if ( tree.SelectedNodes == null )
				{
                    tvwTree.SelectedNodes = null;
					return;
				}
				// Find the corresponding tree nodes
				// ---
				FxViewerTreeNode[] newSelection = new FxViewerTreeNode[tree.SelectedNodes.Length];
				for ( int i = 0 ; i < tree.SelectedNodes.Length ; i++ )
				{
					newSelection[i] = null;
					if ( tree.SelectedNodes[i] != null )
					{
						ArrayList nodesList = nodesByObject[tree.SelectedNodes[i]] as ArrayList;
						if ( nodesList != null )
						{
							newSelection[i] = (FxViewerTreeNode)nodesList[0];
						}
					}
				}
				tvwTree.SelectedNodes = newSelection;
			}
		}//tree_SelectedNodesChanged

		private void tree_LockedViewer(object sender, System.EventArgs e)
		{
			// Unlocking sets Enabled to true even if the viewer is ReadOnly.
			tvwTree.Enabled = ! ((FxTree)sender).LockedViewer;
		}//tree_LockedViewer

		/// <summary>
		/// Wrappers are collected first and disposed only after Clear, so each is already detached
		/// from the collection when its Dispose clears its own children. Plain placeholder nodes
		/// are disposed only if they implement IDisposable.
		/// </summary>
		internal static void ClearTreeNodeCollection(FxTreeNodeCollection collection)
		{
			ArrayList disposed = new ArrayList();
			foreach ( FxTreeNode node in collection )
			{
				if ( node is IDisposable )
				{
					disposed.Add(node);
				}
			}
			collection.Clear();
			foreach ( IDisposable node in disposed )
			{
				node.Dispose();
			}
		}

        /// <summary>
        /// Applies the ShowSelection and IgnoreFocus attributes whenever a viewer is assigned;
        /// assigning null keeps the earlier settings.
        /// </summary>
        public override IFxPropertyViewer PropertyViewer
        {
            get
            {
                return base.PropertyViewer;
            }
            set
            {
                base.PropertyViewer = value;
                if ( value != null )
                {
                    this.tvwTree.HideSelection = ! ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.ShowSelection;
                    this.tvwTree.IgnoreFocus = ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.IgnoreFocus;
                }
            }
        }

		/// <summary>
		/// Expands the first wrapper when it exists and has not loaded its children yet; nodes that
		/// are not shown are ignored.
		/// </summary>
		private void tree_NodeMustBeExpanded(object sender, CymeNix.Framework.UI.FxIFxNodeNodeArgs e)
		{
			ArrayList nodesList = nodesByObject[e.Node] as ArrayList;
			if ( nodesList != null && nodesList.Count > 0 && ! ((FxViewerTreeNode)nodesList[0]).IsNodeExpanded )
			{
				((FxViewerTreeNode)nodesList[0]).Expand();
			}
		}//tree_NodeMustBeExpanded

		/// <summary>
		/// Applies the node's recorded style to every wrapper showing it. Normal clears both
		/// brushes, New and Removed take brushes from skin styles, and a node with no entry in
		/// NodesStyles is left as it is.
		/// </summary>
		private void CheckNodeStyle(IFxNode node)
		{
			ArrayList nodesList = nodesByObject[node] as ArrayList;

			if ( nodesList != null )
			{
				FxTree tree = this.Value as FxTree;
				if ( tree != null && tree.NodesStyles.Contains(node) )
				{
					NodeStyles style = (NodeStyles)tree.NodesStyles[node];
					for ( int i = 0 ; i < nodesList.Count ; i++ )
					{
				        switch ( style )
						{
							case NodeStyles.Normal:
								((FxViewerTreeNode)nodesList[i]).BackColorBrush = null;
								((FxViewerTreeNode)nodesList[i]).ForeColorBrush = null;
								break;
							case NodeStyles.New:
								FxControlStyles styleName = FxControlStyles.NewNodeStyle;
								FxSkin.FxStyleInformation styleInfo = FxViewer.Skin.GetStyleInformation(styleName);
								((FxViewerTreeNode)nodesList[i]).BackColorBrush = styleInfo.GetBackgroundBrush();
								((FxViewerTreeNode)nodesList[i]).ForeColorBrush = styleInfo.GetForegroundBrush();
								break;
							case NodeStyles.Removed:
								styleName = FxControlStyles.RemovedNodeStyle;
								styleInfo = FxViewer.Skin.GetStyleInformation(styleName);
								((FxViewerTreeNode)nodesList[i]).BackColorBrush = styleInfo.GetBackgroundBrush();
								((FxViewerTreeNode)nodesList[i]).ForeColorBrush = styleInfo.GetForegroundBrush();
								break;
						}
					}
				}
			}
		}//CheckNodeStyle

		private void tree_NodeStyleChanged(object sender, CymeNix.Framework.UI.FxIFxNodeNodeArgs e)
		{
			this.CheckNodeStyle(e.Node);
		}//tree_NodeStyleChanged

		/// <summary>
		/// Ties one tree node to one IFxNode. It registers in nodesByObject and subscribes to the
		/// node's NodeDeleted and NodeUpdated events, and to ChildAdded only when the node has
		/// children; Dispose reverses all of these.
		/// </summary>
		private class FxViewerTreeNode : FxTreeNode, IDisposable
		{
			private FxTreeContentViewer parentViewer;

			private bool isNodeExpanded = false;
			/// <summary>
			/// The node's image index is used for both the normal and the selected image, and the
			/// column number goes to the base node.
			/// </summary>
			internal FxViewerTreeNode(FxTreeContentViewer parentViewer, IFxNode node) : base(node.Name,node.ImageIndex,node.ImageIndex,node.ColumnNumber)
			{
				this.parentViewer = parentViewer;
				this.Tag = node;
				this.parentViewer.AddFxTreeNode(node,this);
				if ( node.HasChildren )
				{
					// A placeholder child that makes the expander appear before any children are
					// loaded; BeforeExpand replaces it.
					this.Nodes.Add(new FxTreeNode());
					node.ChildAdded += new FxRecordUpdatedEventHandler(node_ChildAdded);
				}
				node.NodeDeleted += new FxRecordUpdatedEventHandler(node_NodeDeleted);
				node.NodeUpdated += new FxRecordUpdatedEventHandler(node_NodeUpdated);
			}//FxViewerTreeNode

			/// <summary>
			/// True between a successful load in BeforeExpand and the next AfterCollapse.
			/// </summary>
			internal bool IsNodeExpanded
			{
				get { return isNodeExpanded; }
				set { isNodeExpanded = value; }
			}//IsNodeExpanded

			private void node_ChildAdded(object sender, CymeNix.Framework.FxRecordUpdatedEventArgs e)
			{
				// Children added while collapsed are ignored; the next expansion picks them up
				// from GetChildren.
				if ( this.IsNodeExpanded )
				{
					IFxNode child = (IFxNode)e.GetUpdatedObject();
					// Skipped when the child already has a wrapper anywhere in this viewer, not
					// only under this parent.
					if ( this.parentViewer.nodesByObject[child] == null ) // we didn't already add it
					{
						// Check types shown
						// ---
						FxTree tree = this.parentViewer.Value as FxTree;
						bool isVisible = true;
						if ( tree != null && tree.TypesShowed != null && tree.TypesShowed.Length > 0 )
						{
							isVisible = false;
							for ( int i = 0 ; i < tree.TypesShowed.Length ; i++ )
							{
								if ( tree.TypesShowed[i].IsAssignableFrom(child.RealObjectType) )
								{
									isVisible = true;
									break;
								}
							}
						}
						if ( isVisible )
						{
							// Check what children we already have
							// ---
							ArrayList oldChildren = new ArrayList();
							// Existing siblings are gathered so GetChildInsertIndex can place the
							// new child among them.
							foreach ( FxTreeNode tn in this.Nodes )
							{
								oldChildren.Add((IFxNode)tn.Tag);
							}

							// Building the wrapper registers it in nodesByObject before its insert
							// position is computed.
							FxViewerTreeNode newNode = new FxViewerTreeNode(this.parentViewer,child);
							IFxNode parent = this.Tag as IFxNode;
							int insertPlace = -1;
							if ( parent != null )
							{
								insertPlace = parent.GetChildInsertIndex((IFxNode)newNode.Tag,oldChildren);
							}
							if ( insertPlace == -1 )
							{
								this.Nodes.Add(newNode);
							}
							else
							{
								this.Nodes.Insert(insertPlace,newNode);
							}
						}
					}
				}
			}//node_ChildAdded

			/// <summary>
			/// Drops the node's style entry, detaches this wrapper from its parent, then disposes
			/// it, which unhooks events and unregisters it.
			/// </summary>
			private void node_NodeDeleted(object sender, CymeNix.Framework.FxRecordUpdatedEventArgs e)
			{
				IFxNode node = (IFxNode)this.Tag;
				FxTree tree = this.parentViewer.Value as FxTree;
				if ( tree != null && tree.NodesStyles.Contains(node) )
				{
					tree.NodesStyles.Remove(node);
				}
				this.Remove();
				this.Dispose();
			}//node_NodeDeleted

			private void node_NodeUpdated(object sender, CymeNix.Framework.FxRecordUpdatedEventArgs e)
			{
				// Excerpts are replaced by the record's full object, so Name and ImageIndex come
				// from complete data.
				FxObject obj = e.GetUpdatedObject();
				if ( obj.IsExcerpt )
				{
					obj = e.Record.GetFullObject();
				}
				IFxNode node = (IFxNode)obj;
				// record fields
				this.Text = node.Name;
				// icon
				this.ImageIndex = this.SelectedImageIndex = node.ImageIndex;
				// tag
				this.Tag = node;
				// When the updated node Equals the tree's current selection, it is re-assigned so
				// the tree holds the new object.
				if ( this.parentViewer.Value != null && node.Equals(((FxTree)this.parentViewer.Value).SelectedNode) )
				{
					((FxTree)this.parentViewer.Value).SelectedNode = node;
				}
			}//node_NodeUpdated

			#region IDisposable Members
            /// <summary>
            /// Guards both Dispose paths, so disposing twice through node_NodeDeleted and
            /// ClearTreeNodeCollection does nothing the second time.
            /// </summary>
            private bool disposed = false;

			public void Dispose()
			{
                if (!this.disposed)
                {
                    this.Dispose(true);
                    GC.SuppressFinalize(this);
                }
            }//dispose

            private void Dispose(bool disposing)
            {
                if (!this.disposed)
				{
                    if (disposing)
                    {
                        // Children are disposed first, recursively.
                        ClearTreeNodeCollection(this.Nodes);
                        IFxNode cachedNode = null;
                        // The Tag may have been replaced since the constructor subscribed, so
                        // classes with a top table unhook from the cached version when one is
                        // returned, and otherwise from the Tag.
                        Type tagType = ((FxObject)Tag).RealObjectType;
                        if (tagType != null)
                        {
                            FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo(tagType);
                            if (classInfo.TopTableInfo != null)
                            {
                                cachedNode = ((FxObject)Tag).GetCachedVersion() as IFxNode;
                            }
                        }
                        IFxNode node = (IFxNode)Tag;
                        if (cachedNode != null)
                        {
                            cachedNode.NodeDeleted -= new FxRecordUpdatedEventHandler(node_NodeDeleted);
                            cachedNode.NodeUpdated -= new FxRecordUpdatedEventHandler(node_NodeUpdated);
                        }
                        else
                        {
                            node.NodeDeleted -= new FxRecordUpdatedEventHandler(node_NodeDeleted);
                            node.NodeUpdated -= new FxRecordUpdatedEventHandler(node_NodeUpdated);
                        }

                        // ChildAdded was subscribed only for nodes with children, so it is
                        // unhooked under the same condition.
                        if (node.HasChildren)
                        {
                            if (cachedNode != null)
                            {
                                cachedNode.ChildAdded -= new FxRecordUpdatedEventHandler(this.node_ChildAdded);
                            }
                            else
                            {
                                node.ChildAdded -= new FxRecordUpdatedEventHandler(this.node_ChildAdded);
                            }
                        }
                        // Unregisters this wrapper last, which may drop the node's key from
                        // nodesByObject.
                        this.parentViewer.RemoveFxTreeNode(node, this);
                    }
                    disposed = true;
                }

			}//Dispose
            
            /// <summary>
            /// The finalizer path only marks the object disposed and does no managed cleanup.
            /// </summary>
            ~FxViewerTreeNode()
            {
                this.Dispose(false);
            }

			#endregion
		}//FxViewerTreeNode
	}//FxTreeContentViewer
}//CymeNix.Framework.WinUI
