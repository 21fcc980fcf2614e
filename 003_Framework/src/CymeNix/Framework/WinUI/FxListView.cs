/*
 * Owner-drawn list in the skin's style. Its item and column collections are created on first
 * access, and their add, remove and sort events lead to RecalculateSizeAndBounds, which stacks one
 * row per item below the header and sets MinSize for scrolling. Painting fills the background,
 * lets each item that intersects the clip draw itself, and then draws the header at the current
 * scroll offset so it stays at the top. Mouse input is split between the header (press, border
 * drag to resize, drop to reorder) and the rows (check box toggle, selection with Ctrl or Shift).
 * Selection state lives on the items, and the selectionChanging flag keeps bulk changes from
 * raising SelectedIndexChanged once per item.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Lista dibujada por el propio control (como ListView, con el aspecto del skin):
	/// columnas con cabecera en la vista de detalle, seleccion simple o multiple, casillas y ordenacion.
	/// </summary>
	public class FxListView : FxScrollableControl
	{
		#region Members
		private FxListViewItemCollection items;
		private FxColumnHeaderCollection columns;
		private FxListViewSelectedItemCollection selectedItems;
		private View view = View.Details;
		private ImageList smallImageList;
		private ImageList largeImageList;
		private IComparer listViewItemSorter;
		private SortOrder sorting = SortOrder.None;
		private bool multiSelect = true;
		private bool fullRowSelect;
		private bool checkBoxes;
		private bool allowColumnReorder;
		private bool selectByHover;
		/// <summary>
		/// Set by BeginUpdate. While it is true, RecalculateSizeAndBounds and item painting are
		/// skipped, and added items are not sorted.
		/// </summary>
		private bool updating;
		/// <summary>
		/// Guard set during bulk selection changes. While it is true, item_SelectedChanged neither
		/// clears other items nor raises SelectedIndexChanged.
		/// </summary>
		private bool selectionChanging;

		/// <summary>
		/// Anchor for Shift ranges and keyboard moves. It is set whenever an item becomes selected
		/// and cleared when that item is removed.
		/// </summary>
		private FxListViewItem focusedItem;
		private FxListViewItem hoverItem;
		private FxColumnHeader pressedColumn;
		/// <summary>
		/// While a border drag is active, the new width is computed relative to the press position
		/// and the width at that moment.
		/// </summary>
		private FxColumnHeader resizedColumn;
		private int resizeStartX;
		private int resizeStartWidth;
		/// <summary>
		/// Pixels on either side of a column's right edge that count as its resize border.
		/// </summary>
		private const int resizeMargin = 3;
		#endregion

		#region Events
		public event EventHandler SelectedIndexChanged;
		public event ColumnClickEventHandler ColumnClick;
		public event EventHandler ColumnPositionChanged;
		public event FxListViewEventHandler ColumnWidthResized;
		public event ItemCheckEventHandler ItemCheck;
		/// <summary>
		/// Antes de cambiar la casilla de un elemento (el emisor es el elemento)
		/// </summary>
		public event CancelEventHandler CancelItemCheck;
		/// <summary>
		/// Se ha pulsado Intro sobre la lista
		/// </summary>
		public event EventHandler ReturnKeyPressed;
		#endregion

		#region Constructor
		public FxListView()
		{
			// The control draws everything itself in OnPaint2, including the background.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.Selectable, true);

			this.AutoScroll = true;
			// Scrolling steps by one row.
			this.SmallChange = FxViewer.RowHeight;
			this.HeightIntegral = FxViewer.RowHeight;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Elementos de la lista
		/// </summary>
		public FxListViewItemCollection Items
		{
			get
			{
				// The collection handlers are attached only here, so any code that adds items must
				// go through this property.
				if (this.items == null)
				{
					this.items = new FxListViewItemCollection();
					this.items.AddItem += new EventHandler(this.items_AddItem);
					this.items.RemoveItem += new EventHandler(this.items_RemoveItem);
					this.items.ItemsSorted += new EventHandler(this.items_ItemsSorted);
				}
				return this.items;
			}
		}

		/// <summary>
		/// Columnas de la lista
		/// </summary>
		public FxColumnHeaderCollection Columns
		{
			get
			{
				if (this.columns == null)
				{
					this.columns = new FxColumnHeaderCollection();
					this.columns.AddColumn += new EventHandler(this.columns_AddColumn);
					this.columns.RemoveColumn += new EventHandler(this.columns_RemoveColumn);
				}
				return this.columns;
			}
		}

		/// <summary>
		/// Elementos seleccionados, en el orden de la lista
		/// </summary>
		public FxListViewSelectedItemCollection SelectedItems
		{
			get
			{
				if (this.selectedItems == null)
				{
					// Holds only a reference to this list; its contents are worked out again from
					// Items on each access.
					this.selectedItems = new FxListViewSelectedItemCollection(this);
				}
				return this.selectedItems;
			}
		}

		public View View
		{
			get { return this.view; }
			set
			{
				if (this.view != value)
				{
					this.view = value;
					// Switching view changes whether the header is shown, which changes the first
					// column's width and the row offsets.
					this.RecalculateColumnWidths();
					this.RecalculateSizeAndBounds();
				}
			}
		}

		public ImageList SmallImageList
		{
			get { return this.smallImageList; }
			set
			{
				this.smallImageList = value;
				// Existing items are updated here; items added later receive the list in
				// items_AddItem.
				foreach (FxListViewItem item in this.Items)
				{
					item.ImageList = value;
				}
				this.Invalidate();
			}
		}

		public ImageList LargeImageList
		{
			get { return this.largeImageList; }
			set { this.largeImageList = value; }
		}

		/// <summary>
		/// Tamaño de los iconos de los elementos
		/// </summary>
		public Size ImageSize
		{
			get
			{
				// Resolution order: an explicitly set size, then the small image list's size, then
				// the skin default.
				if (!this.imageSize.IsEmpty)
				{
					return this.imageSize;
				}
				if (this.smallImageList != null)
				{
					return this.smallImageList.ImageSize;
				}
				return new Size(FxSkin.DefaultImageSize, FxSkin.DefaultImageSize);
			}
			set { this.imageSize = value; }
		}
		private Size imageSize = Size.Empty;

		/// <summary>
		/// Altura de cada fila
		/// </summary>
		public int RowHeight
		{
			get { return FxViewer.RowHeight; }
		}

		/// <summary>
		/// Comparador con el que se ordenan los elementos (null: sin ordenar)
		/// </summary>
		public IComparer ListViewItemSorter
		{
			get { return this.listViewItemSorter; }
			set
			{
				this.listViewItemSorter = value;
				// Sorting happens as soon as the comparer is assigned. With null and Sorting None,
				// the current order is kept.
				this.Sort();
			}
		}

		public SortOrder Sorting
		{
			get { return this.sorting; }
			set
			{
				if (this.sorting != value)
				{
					this.sorting = value;
					this.Sort();
				}
			}
		}

		public bool MultiSelect
		{
			get { return this.multiSelect; }
			set { this.multiSelect = value; }
		}

		public bool FullRowSelect
		{
			get { return this.fullRowSelect; }
			set { this.fullRowSelect = value; this.Invalidate(); }
		}

		public bool CheckBoxes
		{
			get { return this.checkBoxes; }
			set
			{
				if (this.checkBoxes != value)
				{
					this.checkBoxes = value;
					// The check box is drawn in the first column, so the first sub-item's width is
					// reset on every item before the column widths are recomputed.
					foreach (FxListViewItem item in this.Items)
					{
						item.CheckBoxes = value;
						item.SubItems[0].ResetWidth();
					}
					this.RecalculateColumnWidths();
					this.Invalidate();
				}
			}
		}

		public bool AllowColumnReorder
		{
			get { return this.allowColumnReorder; }
			set { this.allowColumnReorder = value; }
		}

		/// <summary>
		/// Indica si el elemento bajo el raton queda seleccionado (listas desplegables)
		/// </summary>
		public bool SelectByHover
		{
			get { return this.selectByHover; }
			set { this.selectByHover = value; }
		}

		private bool ShowHeader
		{
			get { return this.view == View.Details; }
		}

		private int HeaderHeight
		{
			get { return this.ShowHeader ? FxViewer.RowHeight : 0; }
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Quita todos los elementos y columnas
		/// </summary>
		public void Clear()
		{
			// The removals run between BeginUpdate and EndUpdate, so layout is recalculated once
			// at the end and not once per item.
			this.BeginUpdate();
			this.Items.Clear();
			this.Columns.Clear();
			this.EndUpdate();
		}

		public void BeginUpdate()
		{
			this.updating = true;
		}

		public void EndUpdate()
		{
			// EndUpdate only recalculates layout. Items added while updating stay unsorted until
			// Sort is called.
			this.updating = false;
			this.RecalculateSizeAndBounds();
		}

		/// <summary>
		/// Elemento en la posicion indicada (coordenadas del control)
		/// </summary>
		public FxListViewItem GetItemAt(int x, int y)
		{
			// Converts control coordinates to content coordinates by adding the scroll offsets and
			// removing the border.
			return this.GetItemAtContent(x + this.HorizontalMovement - borderSize, y + this.VerticalMovement - borderSize);
		}

		/// <summary>
		/// Selecciona el elemento siguiente
		/// </summary>
		public void SelectNextItem(Keys key)
		{
			// Keys.Next moves a whole visible page; any other key moves one row.
			this.MoveSelection(key == Keys.Next ? this.VisibleRows : 1);
		}

		/// <summary>
		/// Selecciona el elemento anterior
		/// </summary>
		public void SelectPreviousItem(Keys key)
		{
			this.MoveSelection(key == Keys.Prior ? -this.VisibleRows : -1);
		}

		/// <summary>
		/// Ordena los elementos con el comparador o, si no hay, segun Sorting
		/// </summary>
		public void Sort()
		{
			// A custom comparer takes precedence over Sorting. With neither set, the items keep
			// their order.
			if (this.listViewItemSorter != null)
			{
				this.Items.Sort(this.listViewItemSorter);
			}
			else if (this.sorting != SortOrder.None)
			{
				this.Items.Sort(new FxListViewTextComparer(this.sorting == SortOrder.Descending));
			}
		}
		#endregion

		#region Items and columns handling
		private void items_AddItem(object sender, EventArgs e)
		{
			FxListViewItem item = sender as FxListViewItem;
			if (item != null)
			{
				// Connects the new item to this list's columns, check box and image settings, and
				// subscribes to its change events.
				item.ListView = this;
				item.Columns = this.Columns;
				item.CheckBoxes = this.checkBoxes;
				item.ImageList = this.smallImageList;
				item.FxListViewItemSelectedChanged += new EventHandler(this.item_SelectedChanged);
				item.FxListViewItemCheckedChanged += new ItemCheckEventHandler(this.item_CheckedChanged);
				item.FxListViewBeforeItemCheckedChanged += new CancelEventHandler(this.item_BeforeCheckedChanged);
				item.FxListViewSubItemTextChanged += new EventHandler(this.item_Changed);
				item.FxListViewSubItemImageChanged += new EventHandler(this.item_Changed);
				item.FxListViewItemImageIndexChanged += new EventHandler(this.item_Changed);
				// An item added already selected goes through the selection handler, so in
				// single-select mode the others are cleared and SelectedIndexChanged is raised.
				if (item.Selected)
				{
					this.item_SelectedChanged(item, EventArgs.Empty);
				}
			}
			if (!this.updating && (this.listViewItemSorter != null || this.sorting != SortOrder.None))
			{
				// The relayout then comes from the ItemsSorted handler; otherwise it is done
				// directly.
				this.Sort();
			}
			else
			{
				this.RecalculateSizeAndBounds();
			}
		}

		private void items_RemoveItem(object sender, EventArgs e)
		{
			FxListViewItem item = sender as FxListViewItem;
			if (item != null)
			{
				// Removing a newly created delegate works because delegates compare equal by
				// target and method.
				item.FxListViewItemSelectedChanged -= new EventHandler(this.item_SelectedChanged);
				item.FxListViewItemCheckedChanged -= new ItemCheckEventHandler(this.item_CheckedChanged);
				item.FxListViewBeforeItemCheckedChanged -= new CancelEventHandler(this.item_BeforeCheckedChanged);
				item.FxListViewSubItemTextChanged -= new EventHandler(this.item_Changed);
				item.FxListViewSubItemImageChanged -= new EventHandler(this.item_Changed);
				item.FxListViewItemImageIndexChanged -= new EventHandler(this.item_Changed);
				item.ListView = null;
				// Focus and hover references are dropped so they never point to an item outside
				// the list.
				if (item == this.focusedItem)
				{
					this.focusedItem = null;
				}
				if (item == this.hoverItem)
				{
					this.hoverItem = null;
				}
				// The item's handler is already detached, so the selection change is reported here
				// directly.
				if (item.Selected)
				{
					item.Selected = false;
					this.OnSelectedIndexChanged();
				}
			}
			this.RecalculateSizeAndBounds();
		}

		private void items_ItemsSorted(object sender, EventArgs e)
		{
			this.RecalculateSizeAndBounds();
		}

		private void item_Changed(object sender, EventArgs e)
		{
			FxListViewItem item = sender as FxListViewItem;
			if (item != null)
			{
				this.Invalidate2(item.Bounds);
			}
		}

		private void item_SelectedChanged(object sender, EventArgs e)
		{
			FxListViewItem item = (FxListViewItem)sender;
			if (item.Selected)
			{
				// A newly selected item becomes the focused anchor. In single-select mode the
				// other items are cleared under the guard, so their own notifications do not raise
				// events.
				this.focusedItem = item;
				if (!this.multiSelect && !this.selectionChanging)
				{
					this.selectionChanging = true;
					foreach (FxListViewItem other in this.Items)
					{
						if (other != item && other.Selected)
						{
							other.Selected = false;
							this.Invalidate2(other.Bounds);
						}
					}
					this.selectionChanging = false;
				}
			}
			this.Invalidate2(item.Bounds);
			// Only one SelectedIndexChanged is raised per change, and none while a bulk operation
			// holds the guard.
			if (!this.selectionChanging)
			{
				this.OnSelectedIndexChanged();
			}
		}

		private void item_BeforeCheckedChanged(object sender, CancelEventArgs e)
		{
			if (this.CancelItemCheck != null)
			{
				// The item is passed as sender, and a handler can set Cancel to stop the check
				// change.
				this.CancelItemCheck(sender, e);
			}
		}

		private void item_CheckedChanged(object sender, ItemCheckEventArgs e)
		{
			if (this.ItemCheck != null)
			{
				// Relayed with the list as sender, unlike CancelItemCheck.
				this.ItemCheck(this, e);
			}
		}

		private void columns_AddColumn(object sender, EventArgs e)
		{
			FxColumnHeader column = sender as FxColumnHeader;
			if (column != null)
			{
				column.FxColumnHeaderWidthChanged += new EventHandler(this.column_WidthChanged);
				// A negative width requests an automatic width, resolved as soon as the column is
				// added.
				if (column.Width < 0)
				{
					this.ResolveColumnWidth(column);
				}
			}
			this.RecalculateSizeAndBounds();
		}

		private void columns_RemoveColumn(object sender, EventArgs e)
		{
			FxColumnHeader column = sender as FxColumnHeader;
			if (column != null)
			{
				column.FxColumnHeaderWidthChanged -= new EventHandler(this.column_WidthChanged);
			}
			this.RecalculateSizeAndBounds();
		}

		private void column_WidthChanged(object sender, EventArgs e)
		{
			FxColumnHeader column = (FxColumnHeader)sender;
			if (column.Width < 0)
			{
				// -1: anchura del contenido, -2: anchura del contenido y de la cabecera
				this.ResolveColumnWidth(column);
				if (this.ColumnWidthResized != null)
				{
					this.ColumnWidthResized(this, new FxListViewEventArgs(column.Index, true));
				}
			}
			this.RecalculateSizeAndBounds();
		}

		private void ResolveColumnWidth(FxColumnHeader column)
		{
			// The header text counts for width -2, and also when the list has no items, so an
			// empty list still gets a usable width. For example, a header of 40 gives 46, and
			// sub-items of 50 and 62 give 53 and 65, so the result is 65.
			bool includeHeader = column.Width == -2 || this.Items.Count == 0;
			int width = 0;
			using (Graphics g = FxViewer.GetGraphics(this))
			{
				if (includeHeader && this.ShowHeader)
				{
					width = column.HeaderWidth(g, this.Font) + 6;
				}
				bool isFirstColumn = this.Columns.IndexOf(column) == 0;
				foreach (FxListViewItem item in this.Items)
				{
					if (column.Index < item.SubItems.Count)
					{
						width = Math.Max(width, item.SubItems[column.Index].Width(g, this.Font, isFirstColumn) + 3);
					}
				}
			}
			// In views without a header, only the first column is drawn, so it is widened to the
			// client width minus any vertical scroll bar.
			if (!this.ShowHeader && this.Columns.IndexOf(column) == 0)
			{
				// Sin cabecera la primera columna ocupa toda la lista
				width = Math.Max(width, this.Width - 2 * borderSize - (this.VScrollVisible ? this.ScrollBarSize.Width : 0));
			}
			column.Width = Math.Max(0, width);
		}

		private void RecalculateColumnWidths()
		{
			// In views without a header, the first column is set back to -1, the content-width
			// request, so it can be resolved again for the current size.
			if (!this.ShowHeader && this.Columns.Count > 0)
			{
				FxColumnHeader first = (FxColumnHeader)this.Columns[0];
				first.Width = -1;
			}
		}
		#endregion

		#region Layout
		private int ColumnsWidth
		{
			get
			{
				// In Details view, the width is the sum of all columns; otherwise only the first
				// column counts. Negative, unresolved widths count as 0.
				int width = 0;
				if (this.ShowHeader)
				{
					foreach (FxColumnHeader column in this.Columns)
					{
						width += Math.Max(0, column.Width);
					}
				}
				else if (this.Columns.Count > 0)
				{
					width = Math.Max(0, ((FxColumnHeader)this.Columns[0]).Width);
				}
				return width;
			}
		}

		private int VisibleRows
		{
			get
			{
				int height = this.Height - 2 * borderSize - this.HeaderHeight;
				if (this.HScrollVisible)
				{
					height -= this.ScrollBarSize.Height;
				}
				// For example, Height 200, a border of 1, a header of 20, rows of 20 and no
				// horizontal bar give (200-2-20)/20 = 8. The result is at least 1, so paging
				// always moves.
				return Math.Max(1, height / FxViewer.RowHeight);
			}
		}

		private void RecalculateSizeAndBounds()
		{
			// Skipped while updating, since EndUpdate recalculates. Also skipped after disposal.
			if (this.updating || this.IsDisposed)
			{
				return;
			}
			int width = this.ColumnsWidth;
			// Rows are laid out in content coordinates starting below the header, all with the
			// same width. For example, three items with a header and rows of 20 get Y values of
			// 20, 40 and 60, and a MinSize height of 80.
			int y = this.HeaderHeight;
			foreach (FxListViewItem item in this.Items)
			{
				item.Bounds = new Rectangle(0, y, width, FxViewer.RowHeight);
				y += FxViewer.RowHeight;
			}
			this.MinSize = new Size(width, y);
			this.Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			// Without a header, the first column fills the control, so its width is resolved again
			// before the rows are laid out.
			if (!this.ShowHeader)
			{
				this.RecalculateColumnWidths();
			}
			this.RecalculateSizeAndBounds();
			base.OnResize(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			// Text widths depend on the font, so every sub-item's width is reset.
			foreach (FxListViewItem item in this.Items)
			{
				foreach (FxListViewSubItem subItem in item.SubItems)
				{
					subItem.ResetWidth();
				}
			}
			base.OnFontChanged(e);
		}

		private FxListViewItem GetItemAtContent(int x, int y)
		{
			foreach (FxListViewItem item in this.Items)
			{
				// Linear scan in content coordinates. With FullRowSelect, a point to the right of
				// a row's bounds but within its height still hits that row.
				if (item.Bounds.Contains(x, y) || (item.Bounds.Top <= y && y < item.Bounds.Bottom && x >= item.Bounds.Right && this.fullRowSelect))
				{
					return item;
				}
			}
			return null;
		}

		private bool IsInHeader(int y)
		{
			// The header is drawn at the current vertical scroll offset, so the test uses that
			// band of content coordinates.
			return this.ShowHeader && y >= this.VerticalMovement && y < this.VerticalMovement + this.HeaderHeight;
		}

		private FxColumnHeader GetColumnAt(int x, out bool onBorder)
		{
			onBorder = false;
			int left = 0;
			foreach (FxColumnHeader column in this.Columns)
			{
				int right = left + Math.Max(0, column.Width);
				// The border test comes before the interior test, so a point within 3 px of a
				// right edge counts as that column's border, even inside the next column. With
				// widths 100 and 80: x=102 is the first column's border, and x=104 is inside the
				// second column.
				if (Math.Abs(x - right) <= resizeMargin)
				{
					onBorder = true;
					return column;
				}
				if (x >= left && x < right)
				{
					return column;
				}
				left = right;
			}
			return null;
		}

		private void EnsureItemVisible(FxListViewItem item)
		{
			if (item != null)
			{
				// The top point is raised by the header height so the row does not end up hidden
				// under the header; the bottom point brings the row's lower edge into view.
				this.EnsureVisible(new Point(item.Bounds.X, item.Bounds.Y - this.HeaderHeight));
				this.EnsureVisible(new Point(item.Bounds.X, item.Bounds.Bottom));
			}
		}
		#endregion

		#region Painting
		public override void OnPaint2(PaintEventArgs e)
		{
			// Drawing is skipped while updating, but the base paint still runs.
			if (!this.updating)
			{
				Graphics g = e.Graphics;
				FxSkin.FxStyleInformation fieldStyle = FxViewer.Skin.GetStyleInformation(this.Enabled ? FxControlStyles.FieldEnabled : FxControlStyles.FieldDisabled);
				g.FillRectangle(fieldStyle.GetBackgroundBrush(), e.ClipRectangle);

				foreach (FxListViewItem item in this.Items)
				{
					if (item.Bounds.IntersectsWith(e.ClipRectangle))
					{
						item.DrawFxListViewItem(g, e.ClipRectangle, this.Font, this.selectByHover);
					}
				}

				if (this.ShowHeader)
				{
					// The header is drawn last so it covers rows scrolled beneath it.
					this.DrawHeader(g, e.ClipRectangle);
				}
			}
			base.OnPaint2(e);
		}

		private void DrawHeader(Graphics g, Rectangle clipRectangle)
		{
			int left = 0;
			int top = this.VerticalMovement;
			foreach (FxColumnHeader column in this.Columns)
			{
				int width = Math.Max(0, column.Width);
				Rectangle rect = new Rectangle(left, top, width, this.HeaderHeight);
				// The left edge advances even for skipped columns, so the columns that follow keep
				// their positions.
				left += width;
				if (width == 0 || !rect.IntersectsWith(clipRectangle))
				{
					continue;
				}
				FxControlStyles style;
				// Style precedence is disabled, then pressed, then hovered, then normal, each with
				// a filtered variant.
				if (!this.Enabled)
				{
					style = column.Filtered ? FxControlStyles.HeaderListFilterDisable : FxControlStyles.HeaderListDisable;
				}
				else if (column.IsClicked)
				{
					style = column.Filtered ? FxControlStyles.HeaderListFilterClick : FxControlStyles.HeaderListClick;
				}
				else if (column.IsMouseOver)
				{
					style = column.Filtered ? FxControlStyles.HeaderListFilterEnter : FxControlStyles.HeaderListEnter;
				}
				else
				{
					style = column.Filtered ? FxControlStyles.HeaderListFilterNormal : FxControlStyles.HeaderListNormal;
				}
				FxViewer.Skin.DrawButtonPiece(g, style, rect, clipRectangle, null, true, null);
				StringAlignment alignment = column.TextAlign == HorizontalAlignment.Center ? StringAlignment.Center :
					(column.TextAlign == HorizontalAlignment.Right ? StringAlignment.Far : StringAlignment.Near);
				Rectangle textRect = new Rectangle(rect.X + 2, rect.Y, Math.Max(0, rect.Width - 4), rect.Height);
				using (StringFormat format = new StringFormat())
				{
					format.Alignment = alignment;
					format.LineAlignment = StringAlignment.Center;
					format.Trimming = StringTrimming.EllipsisCharacter;
					format.FormatFlags |= StringFormatFlags.NoWrap;
					FxViewer.Skin.DrawText(textRect, g, column.Text, this.Font, style, format, false, Color.Empty);
				}
			}
			// Any space between the last column and MinSize.Width is filled with a plain header
			// piece.
			if (left < this.MinSize.Width)
			{
				Rectangle rest = new Rectangle(left, top, this.MinSize.Width - left, this.HeaderHeight);
				if (rest.IntersectsWith(clipRectangle))
				{
					FxViewer.Skin.DrawButtonPiece(g, this.Enabled ? FxControlStyles.HeaderListNormal : FxControlStyles.HeaderListDisable, rest, clipRectangle, null, true, null);
				}
			}
		}
		#endregion

		#region Mouse handling
		public override void OnMouseDown2(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (this.IsInHeader(e.Y))
				{
					bool onBorder;
					FxColumnHeader column = this.GetColumnAt(e.X, out onBorder);
					if (column != null)
					{
						// A press on a border starts a resize, remembering the press position and
						// the current width; elsewhere, the column is marked as pressed. Either
						// way the mouse is captured so the drag continues outside the header.
						if (onBorder)
						{
							this.resizedColumn = column;
							this.resizeStartX = e.X;
							this.resizeStartWidth = Math.Max(0, column.Width);
						}
						else
						{
							this.pressedColumn = column;
							column.IsClicked = true;
							this.Invalidate();
						}
						this.CaptureMouse = true;
					}
				}
				else
				{
					FxListViewItem item = this.GetItemAtContent(e.X, e.Y);
					if (item != null)
					{
						if (this.checkBoxes && item.CheckBoxBounds.Contains(e.X, e.Y))
						{
							// Any state other than Checked, including Indeterminate, becomes
							// Checked.
							item.Checked = item.Checked == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
						}
						else
						{
							this.SelectItem(item, Control.ModifierKeys);
						}
					}
				}
			}
			base.OnMouseDown2(e);
		}

		public override void OnMouseMove2(MouseEventArgs e)
		{
			if (this.resizedColumn != null)
			{
				// The width follows the drag with a minimum of 4. For example, starting at width
				// 100 from x=250, moving to x=230 gives 80, and moving to x=150 gives 0, raised to
				// 4.
				this.resizedColumn.Width = Math.Max(4, this.resizeStartWidth + e.X - this.resizeStartX);
			}
			else if (this.ShowHeader)
			{
				bool onBorder = false;
				FxColumnHeader overColumn = this.IsInHeader(e.Y) ? this.GetColumnAt(e.X, out onBorder) : null;
				// The split cursor shows over a column border.
				this.Cursor = overColumn != null && onBorder ? Cursors.VSplit : Cursors.Default;
				bool changed = false;
				foreach (FxColumnHeader column in this.Columns)
				{
					bool over = column == overColumn;
					if (column.IsMouseOver != over)
					{
						column.IsMouseOver = over;
						changed = true;
					}
				}
				if (changed)
				{
					this.Invalidate();
				}
			}

			// Hover is tracked only in the row area. The old and new hover rows are repainted, and
			// with SelectByHover the hovered row becomes selected.
			FxListViewItem item = this.IsInHeader(e.Y) ? null : this.GetItemAtContent(e.X, e.Y);
			if (item != this.hoverItem)
			{
				if (this.hoverItem != null)
				{
					this.hoverItem.Hover = false;
					this.Invalidate2(this.hoverItem.Bounds);
				}
				this.hoverItem = item;
				if (item != null)
				{
					item.Hover = true;
					this.Invalidate2(item.Bounds);
					if (this.selectByHover && !item.Selected)
					{
						this.SelectItem(item, Keys.None);
					}
				}
			}
			base.OnMouseMove2(e);
		}

		public override void OnMouseUp2(MouseEventArgs e)
		{
			if (this.resizedColumn != null)
			{
				FxColumnHeader column = this.resizedColumn;
				this.resizedColumn = null;
				// Raised with false once the drag ends, while automatic resizes in
				// column_WidthChanged pass true.
				if (this.ColumnWidthResized != null)
				{
					this.ColumnWidthResized(this, new FxListViewEventArgs(column.Index, false));
				}
			}
			else if (this.pressedColumn != null)
			{
				FxColumnHeader column = this.pressedColumn;
				this.pressedColumn = null;
				column.IsClicked = false;
				bool onBorder;
				FxColumnHeader target = this.IsInHeader(e.Y) ? this.GetColumnAt(e.X, out onBorder) : null;
				// Releasing on the same column counts as a click. Releasing on another column
				// moves the pressed one there when reordering is allowed. Releasing outside the
				// header only clears the pressed state.
				if (target == column)
				{
					if (this.ColumnClick != null)
					{
						this.ColumnClick(this, new ColumnClickEventArgs(column.Index));
					}
				}
				else if (target != null && this.allowColumnReorder)
				{
					// Mover la columna a la posicion de la columna destino
					int newPosition = this.Columns.IndexOf(target);
					ArrayList ordered = new ArrayList(this.Columns);
					ordered.Remove(column);
					// For example, dragging A onto C in A,B,C gives newPosition 2, and removing A
					// then inserting at 2 gives B,C,A. The new order is written back between
					// BeginUpdate and EndUpdate.
					ordered.Insert(newPosition, column);
					this.BeginUpdate();
					for (int i = 0; i < ordered.Count; i++)
					{
						((ArrayList)this.Columns)[i] = ordered[i];
					}
					this.EndUpdate();
					if (this.ColumnPositionChanged != null)
					{
						this.ColumnPositionChanged(this, EventArgs.Empty);
					}
				}
				this.Invalidate();
			}
			base.OnMouseUp2(e);
		}

		public override void OnMouseLeave2(EventArgs e)
		{
			// Clears the hover state on headers and rows, and repaints only if something changed.
			bool changed = false;
			foreach (FxColumnHeader column in this.Columns)
			{
				if (column.IsMouseOver)
				{
					column.IsMouseOver = false;
					changed = true;
				}
			}
			if (this.hoverItem != null)
			{
				this.hoverItem.Hover = false;
				this.hoverItem = null;
				changed = true;
			}
			if (changed)
			{
				this.Invalidate();
			}
			base.OnMouseLeave2(e);
		}
		#endregion

		#region Selection and keyboard
		private void SelectItem(FxListViewItem item, Keys modifiers)
		{
			// Ctrl toggles one item. Shift selects the range between the focused item and the
			// clicked one, inclusive, and clears the rest; for example, focus on 2 and a click on
			// 5 selects 2 to 5. A plain click clears the others and selects this item.
			if (this.multiSelect && (modifiers & Keys.Control) == Keys.Control)
			{
				item.Selected = !item.Selected;
			}
			else if (this.multiSelect && (modifiers & Keys.Shift) == Keys.Shift && this.focusedItem != null)
			{
				int from = this.Items.IndexOf(this.focusedItem);
				int to = this.Items.IndexOf(item);
				this.selectionChanging = true;
				for (int i = 0; i < this.Items.Count; i++)
				{
					this.Items[i].Selected = i >= Math.Min(from, to) && i <= Math.Max(from, to);
				}
				this.selectionChanging = false;
				this.focusedItem = item;
				this.Invalidate();
				this.OnSelectedIndexChanged();
			}
			else
			{
				bool changed = false;
				this.selectionChanging = true;
				foreach (FxListViewItem other in this.Items)
				{
					if (other != item && other.Selected)
					{
						other.Selected = false;
						changed = true;
						this.Invalidate2(other.Bounds);
					}
				}
				this.selectionChanging = false;
				// Selecting a new item goes through item_SelectedChanged, which sets the focus and
				// raises the event. For an item already selected, this branch does both, and
				// raises the event only if other items were cleared.
				if (!item.Selected)
				{
					item.Selected = true;
				}
				else
				{
					this.focusedItem = item;
					if (changed)
					{
						this.OnSelectedIndexChanged();
					}
				}
			}
			// The target row is always scrolled into view, whatever the modifiers.
			this.EnsureItemVisible(item);
		}

		private void MoveSelection(int rows)
		{
			if (this.Items.Count == 0)
			{
				return;
			}
			int index = this.focusedItem != null ? this.Items.IndexOf(this.focusedItem) : -1;
			if (index < 0)
			{
				// With no focused item, moving forward starts at the first row and moving back at
				// the last.
				index = rows > 0 ? 0 : this.Items.Count - 1;
			}
			else
			{
				// The new index is clamped to the list. For example, 10 items, focus on 8 and +5
				// give 9, and Home passes -Count, which clamps to 0.
				index = Math.Max(0, Math.Min(this.Items.Count - 1, index + rows));
			}
			this.SelectItem(this.Items[index], Keys.None);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Down:
					this.MoveSelection(1);
					e.Handled = true;
					break;
				case Keys.Up:
					this.MoveSelection(-1);
					e.Handled = true;
					break;
				case Keys.Next:
					this.MoveSelection(this.VisibleRows);
					e.Handled = true;
					break;
				case Keys.Prior:
					this.MoveSelection(-this.VisibleRows);
					e.Handled = true;
					break;
				case Keys.Home:
					this.MoveSelection(-this.Items.Count);
					e.Handled = true;
					break;
				case Keys.End:
					this.MoveSelection(this.Items.Count);
					e.Handled = true;
					break;
				case Keys.Space:
					if (this.checkBoxes && this.focusedItem != null)
					{
						// Space toggles the focused item's check box, using the same rule as a
						// mouse click.
						this.focusedItem.Checked = this.focusedItem.Checked == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
						e.Handled = true;
					}
					break;
				case Keys.Return:
					if (this.ReturnKeyPressed != null)
					{
						this.ReturnKeyPressed(this, EventArgs.Empty);
					}
					// Return is marked handled even when nobody subscribes.
					e.Handled = true;
					break;
				case Keys.A:
					if (e.Control && this.multiSelect)
					{
						// Selects every item under the guard, then raises one
						// SelectedIndexChanged.
						this.selectionChanging = true;
						foreach (FxListViewItem item in this.Items)
						{
							item.Selected = true;
						}
						this.selectionChanging = false;
						this.Invalidate();
						this.OnSelectedIndexChanged();
						e.Handled = true;
					}
					break;
			}
			base.OnKeyDown(e);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Declared input keys so these keys reach OnKeyDown and are not used for dialog
			// navigation.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Prior:
				case Keys.Next:
				case Keys.Home:
				case Keys.End:
				case Keys.Return:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// Items draw their selection in a different style depending on focus, so a focus
			// change repaints the list.
			this.Invalidate();
			base.OnGotFocus(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			this.Invalidate();
			base.OnLostFocus(e);
		}

		protected virtual void OnSelectedIndexChanged()
		{
			if (this.SelectedIndexChanged != null)
			{
				this.SelectedIndexChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Comparer by text
		/// <summary>
		/// Ordena los elementos por su texto (propiedad Sorting)
		/// </summary>
		private class FxListViewTextComparer : IComparer
		{
			private bool descending;

			public FxListViewTextComparer(bool descending)
			{
				this.descending = descending;
			}

			public int Compare(object x, object y)
			{
				// Culture-sensitive comparison of the item text; descending order reverses the
				// sign.
				int result = string.Compare(((FxListViewItem)x).Text, ((FxListViewItem)y).Text, StringComparison.CurrentCulture);
				return this.descending ? -result : result;
			}
		}
		#endregion
	}

	/// <summary>
	/// Elementos seleccionados de un FxListView
	/// </summary>
	public class FxListViewSelectedItemCollection : IEnumerable
	{
		/// <summary>
		/// Stores no items; every member scans the owner's Items, so the order matches the list and
		/// each access costs a full pass.
		/// </summary>
		private FxListView owner;

		internal FxListViewSelectedItemCollection(FxListView owner)
		{
			this.owner = owner;
		}

		private ArrayList GetSelected()
		{
			ArrayList selected = new ArrayList();
			foreach (FxListViewItem item in this.owner.Items)
			{
				if (item.Selected)
				{
					selected.Add(item);
				}
			}
			return selected;
		}

		public int Count
		{
			get { return this.GetSelected().Count; }
		}

		public FxListViewItem this[int index]
		{
			get
			{
				ArrayList selected = this.GetSelected();
				// An out-of-range index returns null and does not throw.
				return index >= 0 && index < selected.Count ? (FxListViewItem)selected[index] : null;
			}
		}

		public bool Contains(FxListViewItem item)
		{
			// The item must also belong to this owner's list, not only be selected.
			return item != null && item.Selected && this.owner.Items.Contains(item);
		}

		/// <summary>
		/// Quita la seleccion de todos los elementos
		/// </summary>
		public void Clear()
		{
			// Goes through a separate list of selected items, so clearing selection does not
			// change the collection being enumerated.
			foreach (FxListViewItem item in this.GetSelected())
			{
				item.Selected = false;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return this.GetSelected().GetEnumerator();
		}
	}
}
