using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Nodo de un FxTreeView (dibujado por el propio nodo).
	/// </summary>
	public class FxTreeNode : FxItem
	{
		#region Members
		private FxTreeNodeCollection nodes;
		private FxTreeNode parent;
		private FxTreeView treeView;
		private bool isExpanded;
		private bool isSelected;
		/// <summary>
		/// -1 means there is no separate icon for the selected state, so ImageIndex is used
		/// instead.
		/// </summary>
		private int selectedImageIndex = -1;
		/// <summary>
		/// Always at least 1. A value above 1 lays the children out as a grid with this many cells
		/// per row.
		/// </summary>
		private int columnNumber = 1;
		private int[] widths = new int[0];
		#endregion

		#region Constructors
		public FxTreeNode()
		{
		}

		/// <summary>
		/// A columnNumber below 1 is stored as 1, e.g. 0 or -3 both give a single column.
		/// </summary>
		public FxTreeNode(string text, int imageIndex, int selectedImageIndex, int columnNumber)
		{
			this.Text = text;
			this.ImageIndex = imageIndex;
			this.selectedImageIndex = selectedImageIndex;
			this.columnNumber = Math.Max(1, columnNumber);
		}
		#endregion

		#region Tree structure
		/// <summary>
		/// Nodos hijos
		/// </summary>
		public FxTreeNodeCollection Nodes
		{
			get
			{
				// Created on first access, so leaf nodes carry no collection. The handlers keep
				// Parent, TreeView and ImageList of added children in step.
				if (this.nodes == null)
				{
					this.nodes = new FxTreeNodeCollection();
					this.nodes.AddTreeNode += new EventHandler(this.nodes_AddTreeNode);
					this.nodes.RemoveTreeNode += new EventHandler(this.nodes_RemoveTreeNode);
				}
				return this.nodes;
			}
		}

		/// <summary>
		/// Nodo padre (null en los nodos raiz)
		/// </summary>
		public FxTreeNode Parent
		{
			get { return this.parent; }
			set { this.parent = value; }
		}

		/// <summary>
		/// Arbol que contiene el nodo
		/// </summary>
		public FxTreeView TreeView
		{
			get { return this.treeView; }
			set
			{
				// Container follows the tree, so inherited drawing and invalidation target the
				// same control.
				this.treeView = value;
				this.Container = value;
				if (this.nodes != null)
				{
					// Recursive through each child's setter, so a whole subtree moves to the new
					// tree in one assignment.
					foreach (FxTreeNode child in this.nodes)
					{
						child.TreeView = value;
					}
				}
			}
		}

		/// <summary>
		/// Indica si es un nodo raiz
		/// </summary>
		public bool IsRootNode
		{
			get { return this.parent == null; }
		}

		/// <summary>
		/// Profundidad del nodo (0 en los nodos raiz)
		/// </summary>
		public int Level
		{
			get
			{
				int level = 0;
				for (FxTreeNode node = this.parent; node != null; node = node.parent)
				{
					level++;
				}
				return level;
			}
		}

		/// <summary>
		/// Numero de columnas en las que se reparten los hijos
		/// </summary>
		public int ColumnNumber
		{
			get { return this.columnNumber; }
			set
			{
				if (this.columnNumber != value)
				{
					// The comparison uses the raw value, so setting 0 on a one-column node still
					// notifies, but the stored value stays 1.
					this.columnNumber = Math.Max(1, value);
					if (this.treeView != null)
					{
						// Grid layout changes row count and widths, so the tree recalculates at
						// once.
						this.treeView.OnColumnNumberChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Anchura de cada columna de los hijos (la calcula el arbol)
		/// </summary>
		public int[] Widths
		{
			get { return this.widths; }
			set { this.widths = value; }
		}

		/// <summary>
		/// Posicion en la coleccion que contiene al nodo
		/// </summary>
		public override int Index
		{
			get
			{
				FxTreeNodeCollection siblings = this.Siblings;
				// -1 for a node that is in no collection.
				return siblings == null ? -1 : siblings.IndexOf(this);
			}
		}

		private FxTreeNodeCollection Siblings
		{
			get
			{
				// A node with a parent lives in the parent's collection, a root lives in the
				// tree's collection, and a detached node has none.
				if (this.parent != null)
				{
					return this.parent.Nodes;
				}
				if (this.treeView != null)
				{
					return this.treeView.Nodes;
				}
				return null;
			}
		}

		/// <summary>
		/// Quita el nodo del arbol
		/// </summary>
		public void Remove()
		{
			FxTreeNodeCollection siblings = this.Siblings;
			if (siblings != null)
			{
				// Goes through the collection so RemoveTreeNode fires and parent and selection are
				// updated.
				siblings.Remove(this);
			}
		}

		private void nodes_AddTreeNode(object sender, EventArgs e)
		{
			// The collection raises its events with the node itself as sender.
			FxTreeNode child = sender as FxTreeNode;
			if (child != null)
			{
				child.Parent = this;
				child.TreeView = this.treeView;
				// A child with its own ImageList keeps it; only missing ones inherit.
				if (child.ImageList == null)
				{
					child.ImageList = this.ImageList;
				}
			}
			if (this.treeView != null)
			{
				// Deferred recalculation, so adding many nodes in a row triggers one layout.
				this.treeView.OnAddTreeNode();
			}
		}

		private void nodes_RemoveTreeNode(object sender, EventArgs e)
		{
			FxTreeNode child = sender as FxTreeNode;
			if (child != null && child.Parent == this)
			{
				// Selection is cleared before the parent link is dropped, so the removed child
				// does not stay as the tree's selection.
				if (this.treeView != null && this.treeView.SelectedNode == child)
				{
					this.treeView.SelectedNode = null;
				}
				child.Parent = null;
			}
			if (this.treeView != null)
			{
				this.treeView.OnRemoveTreeNode();
			}
		}
		#endregion

		#region Navigation
		/// <summary>
		/// Siguiente hermano
		/// </summary>
		public FxTreeNode NextNode
		{
			get
			{
				FxTreeNodeCollection siblings = this.Siblings;
				if (siblings == null)
				{
					return null;
				}
				int index = siblings.IndexOf(this);
				// null for the last sibling and for a node in no collection.
				return index >= 0 && index + 1 < siblings.Count ? siblings[index + 1] : null;
			}
		}

		/// <summary>
		/// Hermano anterior
		/// </summary>
		public FxTreeNode PrevNode
		{
			get
			{
				FxTreeNodeCollection siblings = this.Siblings;
				if (siblings == null)
				{
					return null;
				}
				int index = siblings.IndexOf(this);
				return index > 0 ? siblings[index - 1] : null;
			}
		}

		/// <summary>
		/// Siguiente nodo visible (en el orden en que se dibuja el arbol)
		/// </summary>
		public FxTreeNode NextVisibleNode
		{
			get
			{
				// Pre-order walk: the first child when expanded, otherwise the nearest next
				// sibling of this node or of an ancestor.
				if (this.isExpanded && this.Nodes.Count > 0)
				{
					return this.Nodes[0];
				}
				for (FxTreeNode node = this; node != null; node = node.parent)
				{
					FxTreeNode next = node.NextNode;
					if (next != null)
					{
						return next;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Nodo visible anterior (en el orden en que se dibuja el arbol)
		/// </summary>
		public FxTreeNode PrevVisibleNode
		{
			get
			{
				// The previous sibling's last visible descendant, or the parent when this is the
				// first child (null for the first root).
				FxTreeNode prev = this.PrevNode;
				if (prev == null)
				{
					return this.parent;
				}
				while (prev.isExpanded && prev.Nodes.Count > 0)
				{
					prev = prev.Nodes[prev.Nodes.Count - 1];
				}
				return prev;
			}
		}
		#endregion

		#region State
		/// <summary>
		/// Indica si se ven los hijos
		/// </summary>
		public bool IsExpanded
		{
			get { return this.isExpanded; }
		}

		/// <summary>
		/// Indica si el nodo esta seleccionado (marcado, o el nodo seleccionado de su arbol)
		/// </summary>
		public bool IsSelected
		{
			// The tree's SelectedNode counts as selected even when its own flag is off.
			get { return this.isSelected || (this.treeView != null && this.treeView.SelectedNode == this); }
			set { this.isSelected = value; }
		}

		/// <summary>
		/// Indice del icono cuando el nodo esta seleccionado
		/// </summary>
		public int SelectedImageIndex
		{
			get { return this.selectedImageIndex; }
			set { this.selectedImageIndex = value; }
		}

		public override CheckState Checked
		{
			get { return base.Checked; }
			set
			{
				if (base.Checked != value)
				{
					// BeforeCheck can cancel. With no tree the value changes without events.
					// Events are raised only when the state actually changes.
					if (this.treeView != null)
					{
						FxTreeViewCancelEventArgs args = new FxTreeViewCancelEventArgs(this, false, TreeViewAction.Unknown);
						this.treeView.OnBeforeCheck(this.treeView, args);
						if (args.Cancel)
						{
							return;
						}
					}
					base.Checked = value;
					if (this.treeView != null)
					{
						this.treeView.OnAfterCheck(this.treeView, new FxTreeViewEventArgs(this, TreeViewAction.Unknown));
					}
				}
			}
		}

		public override string Text
		{
			get { return base.Text; }
			set
			{
				base.Text = value;
				if (this.treeView != null)
				{
					// Only the row is repainted; layout is not recalculated, so the row keeps its
					// width until the next recalculation.
					this.treeView.Invalidate2(this.Bounds);
				}
			}
		}

		internal override Brush BackColorBrush
		{
			get { return base.BackColorBrush; }
			set
			{
				base.BackColorBrush = value;
				if (this.treeView != null)
				{
					this.treeView.Invalidate2(this.Bounds);
				}
			}
		}

		internal override Brush ForeColorBrush
		{
			get { return base.ForeColorBrush; }
			set
			{
				base.ForeColorBrush = value;
				if (this.treeView != null)
				{
					this.treeView.Invalidate2(this.Bounds);
				}
			}
		}

		/// <summary>
		/// Muestra los hijos del nodo
		/// </summary>
		public void Expand()
		{
			// Already expanded: no events.
			if (this.isExpanded)
			{
				return;
			}
			if (this.treeView != null)
			{
				FxTreeViewCancelEventArgs args = new FxTreeViewCancelEventArgs(this, false, TreeViewAction.Expand);
				this.treeView.OnBeforeExpand(this.treeView, args);
				if (args.Cancel)
				{
					return;
				}
			}
			// The tree's OnAfterExpand recalculates bounds before raising AfterExpand.
			this.isExpanded = true;
			if (this.treeView != null)
			{
				this.treeView.OnAfterExpand(this.treeView, new FxTreeViewEventArgs(this, TreeViewAction.Expand));
			}
		}

		/// <summary>
		/// Oculta los hijos del nodo
		/// </summary>
		public void Collapse()
		{
			if (!this.isExpanded)
			{
				return;
			}
			if (this.treeView != null)
			{
				FxTreeViewCancelEventArgs args = new FxTreeViewCancelEventArgs(this, false, TreeViewAction.Collapse);
				this.treeView.OnBeforeCollapse(this.treeView, args);
				if (args.Cancel)
				{
					return;
				}
			}
			this.isExpanded = false;
			if (this.treeView != null)
			{
				FxTreeNode selected = this.treeView.SelectedNode;
				// Walks up from the selected node. If it is a descendant at any depth, selection
				// moves here so it does not stay on a row that is now hidden.
				for (FxTreeNode node = selected; node != null; node = node.parent)
				{
					if (node.parent == this)
					{
						this.treeView.SelectedNode = this;
						break;
					}
				}
				this.treeView.OnAfterCollapse(this.treeView, new FxTreeViewEventArgs(this, TreeViewAction.Collapse));
			}
		}

		/// <summary>
		/// Expande los padres y desplaza el arbol hasta que se ve el nodo
		/// </summary>
		public void EnsureVisible()
		{
			// Expanding ancestors first recalculates bounds synchronously, so Bounds below is
			// current. Both the top and bottom of the row are scrolled into view.
			for (FxTreeNode node = this.parent; node != null; node = node.parent)
			{
				node.Expand();
			}
			if (this.treeView != null)
			{
				this.treeView.EnsureVisible(new Point(this.Bounds.X, this.Bounds.Y));
				this.treeView.EnsureVisible(new Point(this.Bounds.X, this.Bounds.Bottom));
			}
		}
		#endregion

		#region Layout
		private int IconSize
		{
			get { return this.ImageList != null ? this.ImageList.ImageSize.Width : FxSkin.DefaultImageSize; }
		}

		/// <summary>
		/// Sangria del nodo (solo en la primera columna)
		/// </summary>
		private int Indent
		{
			get
			{
				int level = this.Level;
				if (this.treeView != null && this.treeView.HideRootNodes)
				{
					// With root rows hidden, first-level children start at the left edge, e.g.
					// level 2 with 16-pixel icons gives 16 instead of 32.
					level = Math.Max(0, level - 1);
				}
				return level * this.IconSize;
			}
		}

		private bool InFirstColumn
		{
			// Column layout puts only the first column at X = 0; later cells start at the sum of
			// earlier column widths.
			get { return this.Bounds.X == 0; }
		}

		private bool HasExpandCollapseButton
		{
			get
			{
				// Reads the field rather than Nodes so the check does not create an empty
				// collection.
				return (this.treeView == null || this.treeView.ShowPlusMinus) && this.nodes != null && this.nodes.Count > 0;
			}
		}

		private int ContentX
		{
			get
			{
				int x = this.Bounds.X;
				if (this.InFirstColumn)
				{
					x += this.Indent;
				}
				// The button slot is reserved whenever ShowPlusMinus is on, even for leaves, so
				// texts line up.
				if (this.treeView == null || this.treeView.ShowPlusMinus)
				{
					x += this.IconSize;
				}
				return x;
			}
		}

		/// <summary>
		/// Area del boton de expandir / contraer
		/// </summary>
		public Rectangle ExpandCollapseBounds
		{
			get
			{
				// Empty for leaves and for nodes without a row (hidden roots, not yet laid out).
				// Rectangle.Empty contains no point, so clicks fall through.
				if (!this.HasExpandCollapseButton || this.Bounds.IsEmpty)
				{
					return Rectangle.Empty;
				}
				int x = this.Bounds.X + (this.InFirstColumn ? this.Indent : 0);
				return new Rectangle(x, this.Bounds.Y, this.IconSize, this.Bounds.Height);
			}
		}

		/// <summary>
		/// Area de la casilla
		/// </summary>
		public Rectangle CheckBoxBounds
		{
			get
			{
				if (this.treeView == null || !this.treeView.CheckBoxes || this.Bounds.IsEmpty)
				{
					return Rectangle.Empty;
				}
				return new Rectangle(this.ContentX, this.Bounds.Y, this.IconSize, this.Bounds.Height);
			}
		}

		/// <summary>
		/// Anchura que necesita el nodo
		/// </summary>
		/// <param name="g">Superficie en que se mide el texto</param>
		/// <param name="font">Fuente del texto</param>
		/// <param name="isNotFirstColumn">Indica si el nodo esta en una columna que no es la primera (sin sangria)</param>
		public int Width(Graphics g, Font font, bool isNotFirstColumn)
		{
			// Must add up the same parts as ContentX and the drawn icons. For example, level 1
			// with 16-pixel icons, plus/minus, checkboxes and an image gives 16+16+16+16 = 64,
			// plus text width plus 3.
			int width = 0;
			if (!isNotFirstColumn)
			{
				width += this.Indent;
			}
			if (this.treeView == null || this.treeView.ShowPlusMinus)
			{
				width += this.IconSize;
			}
			if (this.treeView != null && this.treeView.CheckBoxes)
			{
				width += this.IconSize;
			}
			if (this.ImageIndex >= 0)
			{
				width += this.IconSize;
			}
			// Single-line text is measured as drawn, with line breaks turned into dashes.
			string text = this.Multiline ? this.Text : this.Text.Replace('\n', '-').Replace("\r", "");
			Font drawFont = font;
			if (this.IsBold && !font.Bold)
			{
				// A temporary bold font is created only when needed and disposed after measuring.
				drawFont = new Font(font, FontStyle.Bold);
			}
			width += (int)g.MeasureString(text, drawFont).Width + 3;
			if (drawFont != font)
			{
				drawFont.Dispose();
			}
			return width;
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Dibuja el nodo y, si esta expandido, sus hijos
		/// </summary>
		public void DrawTreeNode(Graphics g, Rectangle clipRectangle, Font font)
		{
			if (!this.Bounds.IsEmpty && this.Bounds.IntersectsWith(clipRectangle))
			{
				Rectangle rect = this.Bounds;
				int contentX = this.ContentX;
				// Strip from the row's left edge to ContentX, holding the indent and button slot.
				Rectangle leftRect = new Rectangle(rect.X, rect.Y, contentX - rect.X, rect.Height);
				FxSkin.FxStyleInformation fieldStyle = FxViewer.Skin.GetStyleInformation(
					this.treeView == null || this.treeView.Enabled ? FxControlStyles.FieldEnabled : FxControlStyles.FieldDisabled);
				g.FillRectangle(this.BackColorBrush != null ? this.BackColorBrush : fieldStyle.GetBackgroundBrush(), leftRect);

				// Boton de expandir / contraer
				Rectangle expandBounds = this.ExpandCollapseBounds;
				if (!expandBounds.IsEmpty && this.ImageList != null)
				{
					int icon = CymeNix.Framework.WinUI.Skin.FxIconItems.GetIconIndex(this.isExpanded ? Skin.FxIconItemsList.TreeCollapse : Skin.FxIconItemsList.TreeExpand);
					if (icon >= 0 && icon < this.ImageList.Images.Count)
					{
						int size = this.IconSize;
						// Centered vertically, e.g. a row height of 20 and an icon of 16 place it
						// 2 pixels down.
						g.DrawImage(this.ImageList.Images[icon], new Rectangle(expandBounds.X, expandBounds.Y + (expandBounds.Height - size) / 2, size, size));
					}
				}

				// Casilla e icono
				this.IconList = new ArrayList();
				if (this.treeView != null && this.treeView.CheckBoxes)
				{
					switch (this.Checked)
					{
						case CheckState.Unchecked:
							this.IconList.Add(CymeNix.Framework.WinUI.Skin.FxIconItems.GetIconIndex(Skin.FxIconItemsList.CheckBoxUnchecked));
							break;
						case CheckState.Checked:
							this.IconList.Add(CymeNix.Framework.WinUI.Skin.FxIconItems.GetIconIndex(Skin.FxIconItemsList.CheckBoxChecked));
							break;
						case CheckState.Indeterminate:
							this.IconList.Add(CymeNix.Framework.WinUI.Skin.FxIconItems.GetIconIndex(Skin.FxIconItemsList.CheckBoxIndeterminate));
							break;
					}
				}
				// Uses the node's own flag, not the tree's SelectedNode.
				int imageIndex = this.isSelected && this.selectedImageIndex >= 0 ? this.selectedImageIndex : this.ImageIndex;
				if (imageIndex >= 0)
				{
					this.IconList.Add(imageIndex);
				}

				Rectangle contentRect = new Rectangle(contentX, rect.Y, Math.Max(0, rect.Right - contentX), rect.Height);
				this.DrawFxItem(g, clipRectangle, font, new string[] { this.Text }, null,
					new Size(this.IconSize, this.IconSize), new Rectangle[] { contentRect },
					new HorizontalAlignment[] { HorizontalAlignment.Left }, this.isSelected, true);

				// El arbol pinta despues el fondo del resto del area
				g.SetClip(rect, System.Drawing.Drawing2D.CombineMode.Exclude);
			}

			// Children are drawn even when this row is empty or outside the clip, since hidden
			// roots have empty bounds but visible children.
			if (this.isExpanded && this.nodes != null)
			{
				foreach (FxTreeNode child in this.nodes)
				{
					child.DrawTreeNode(g, clipRectangle, font);
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Coleccion de nodos de un FxTreeView o de un FxTreeNode
	/// </summary>
	public class FxTreeNodeCollection : ArrayList
	{
		#region Events
		/// <summary>
		/// Se produce al añadir un nodo (el nodo es el emisor)
		/// </summary>
		public event EventHandler AddTreeNode;

		/// <summary>
		/// Se produce al quitar un nodo (el nodo es el emisor)
		/// </summary>
		public event EventHandler RemoveTreeNode;
		#endregion

		#region Collection handling
		public override int Add(object value)
		{
			// Events fire after the list changes, so handlers see the node already in place.
			int position = base.Add(value);
			if (AddTreeNode != null)
			{
				AddTreeNode(value, EventArgs.Empty);
			}
			return position;
		}

		public override void Insert(int index, object value)
		{
			// Out-of-range positions are clamped rather than rejected, e.g. index 10 in a list of
			// 3 appends, and -2 inserts first.
			base.Insert(Math.Max(0, Math.Min(index, this.Count)), value);
			if (AddTreeNode != null)
			{
				AddTreeNode(value, EventArgs.Empty);
			}
		}

		public override void Remove(object obj)
		{
			// ArrayList.Remove calls RemoveAt, which calls this one: removes by index instead
			int index = this.IndexOf(obj);
			// Only the first occurrence is removed. A node not in the list raises no event.
			if (index >= 0)
			{
				base.RemoveAt(index);
				if (RemoveTreeNode != null)
				{
					RemoveTreeNode(obj, EventArgs.Empty);
				}
			}
		}

		public override void RemoveAt(int index)
		{
			// Routed through Remove so the event fires. An index out of range throws from the base
			// indexer.
			this.Remove(base[index]);
		}

		public override void Clear()
		{
			// Removes one by one from the end so every node raises RemoveTreeNode.
			while (this.Count > 0)
			{
				this.Remove(base[this.Count - 1]);
			}
		}

		/// <summary>
		/// Nodo en la posicion indicada (null si no existe)
		/// </summary>
		public new FxTreeNode this[int index]
		{
			get
			{
				// Returns null instead of throwing; navigation and keyboard code rely on this for
				// empty lists and list ends.
				if (index < 0 || index >= this.Count)
				{
					return null;
				}
				return (FxTreeNode)base[index];
			}
			// Assigning through the indexer raises no event, so Parent and TreeView of the new
			// node are not set here.
			set { base[index] = value; }
		}
		#endregion
	}
}
