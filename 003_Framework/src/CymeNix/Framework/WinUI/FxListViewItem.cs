using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	#region FxListViewItem class

	/// <summary>
	/// Represents an item in a FxListView control.
	/// </summary>
	public class FxListViewItem : FxItem, IComparable
	{
		#region Members
		private int imageIndex = -1;
		private System.Drawing.Brush backColorBrush;
		private System.Drawing.Brush foreColorBrush;
		private System.Drawing.Rectangle bounds;
		private object objectItem;
		private bool hover;
		private FxColumnHeaderCollection columns = new FxColumnHeaderCollection();
		private bool selected;
		private bool checkBoxes;
		private bool useItemStyleForSubItems;
		private FxListViewSubItemCollection subItems;
		#endregion

		#region Public events
		/// <summary>
		/// This event occurs when SubItem.Text is changed.
		/// </summary>
		public event EventHandler FxListViewSubItemTextChanged;

		/// <summary>
		/// This event occurs when SubItem.Image is changed.
		/// </summary>
		public event EventHandler FxListViewSubItemImageChanged;

		/// <summary>
		/// This event occurs when property Selected changed
		/// </summary>
		public event EventHandler FxListViewItemSelectedChanged;

		/// <summary>
		/// This event occurs when property Checked changed
		/// </summary>
		public event System.Windows.Forms.ItemCheckEventHandler FxListViewItemCheckedChanged;

		/// <summary>
		/// This event occurs before property Checked changed
		/// </summary>
		public event System.ComponentModel.CancelEventHandler FxListViewBeforeItemCheckedChanged;

		/// <summary>
		/// This event occurs when property ImageIndex changed
		/// </summary>
		public event EventHandler FxListViewItemImageIndexChanged;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public FxListViewItem()
		{
			// Create the first subitem
			SubItems.Add(new FxListViewSubItem(this));
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Get-Set the bold property
		/// </summary>
		public override bool IsBold
		{
			get
			{
				return base.IsBold;
			}
			set
			{
				// Boldness changes the measured text width, so the cached width of every subitem
				// is dropped.
				if (base.IsBold != value)
				{
					base.IsBold = value;
					foreach (FxListViewSubItem item in SubItems)
					{
						item.ResetWidth();
					}
				}
			}
		}
		/// <summary>
		/// Get-Set the brush used for the background
		/// </summary>
		internal override System.Drawing.Brush BackColorBrush
		{
			get
			{
				return backColorBrush;
			}
			set
			{
				// The item is repainted only on a real change and only while it belongs to a list
				// view.
				if (backColorBrush != value)
				{
					backColorBrush = value;
					
					if (ListView != null)
					{
						// repaint the changes only if it is visible
						ListView.Invalidate2(this.Bounds);
					}
				}
			}
		}

		/// <summary>
		/// Get-Set the brush used for the foreground
		/// </summary>
		internal override System.Drawing.Brush ForeColorBrush
		{
			get
			{
				return foreColorBrush;
			}
			set
			{
				if (foreColorBrush != value)
				{
					foreColorBrush = value;

					if (ListView != null)
					{
						// repaint the changes only if it is visible
						ListView.Invalidate2(this.Bounds);
					}
					
				}
			}
		}

		/// <summary>
		/// Gets the inner index of the FxListViewItem in the list view
		/// </summary>
		public override int Index
		{
			get
			{
				int index = -1;
				// find inside the items collection the index of itself
				if (ListView != null) 
				{
					// Returns -1 while the item is not in a list view or not in its Items.
					index = ListView.Items.IndexOf(this);
				}
				return index;
			}
		}

		/// <summary>
		/// Physical Location of the item
		/// </summary>
		public override System.Drawing.Rectangle Bounds
		{
			get
			{
				return bounds;
			}
			set
			{
				bounds = value;
			}
		}
		/// <summary>
		/// Gets or sets the index of the image associated with this item that is displayed in the list view control
		/// </summary>
		public override int ImageIndex
		{
			get
			{
				return imageIndex;
			}
			set
			{
				if (imageIndex != value)
				{
					imageIndex = value;
					if (FxListViewItemImageIndexChanged != null)
					{
						FxListViewItemImageIndexChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Returns or sets the text of the first subitem 
		/// </summary>
		public override string Text
		{
			get
			{
				// The first subitem always exists, from the constructor.
				return SubItems[0].Text;
			}
			set
			{
				SubItems[0].Text = value;
			}
		}

		/// <summary>
		/// Returns or sets the state of the CheckBox
		/// </summary>
		public override CheckState Checked
		{
			get
			{

				return base.Checked;
			}
			set
			{
				if (base.Checked != value)
				{
					System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
					if (FxListViewBeforeItemCheckedChanged != null)
					{
						FxListViewBeforeItemCheckedChanged(this, e);
					}
					// A handler of FxListViewBeforeItemCheckedChanged can veto by setting Cancel;
					// then the state does not change and nothing is repainted.
					if (!e.Cancel)
					{
						if (FxListViewItemCheckedChanged != null)
						{
							// The checked event fires before base.Checked is assigned. Its args
							// carry the new value and the still-current old one, so handlers
							// reading Checked see the old state.
							FxListViewItemCheckedChanged(this, new System.Windows.Forms.ItemCheckEventArgs(this.Index, value, this.Checked));
						}
						base.Checked = value;

						// repaint the changes only if it is visible
						if (ListView != null)
						{
							ListView.Invalidate2(this.Bounds);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the bounds of the CheckBox area
		/// </summary>
		public System.Drawing.Rectangle CheckBoxBounds
		{
			get
			{
				System.Drawing.Rectangle checkBoxBounds = System.Drawing.Rectangle.Empty;
				// Calculate and return CheckBox Bounds
				if (CheckBoxes)
				{
					// The checkbox area starts at x 0 and is as wide as one image of the item's
					// ImageList. It is Empty when checkboxes are off.
					int x = ImageList.ImageSize.Width;

					checkBoxBounds = new System.Drawing.Rectangle(0, Bounds.Y, x, Bounds.Height);
				}
				return checkBoxBounds;
			}
		}
		#endregion

		#region Internal methods

		/// <summary>
		/// Draws one FxListViewItem on the given graphic surface
		/// </summary>
		/// <param name="g">The graphic on which to draw</param>
		/// <param name="clipRectangle">Drawing clipping area</param>
		/// <param name="font">The font used in the drawing</param>
		/// <param name="paintOnHover">A value indicating whether the hover state is painted instead of the selection</param>
		public void DrawFxListViewItem(System.Drawing.Graphics g, System.Drawing.Rectangle clipRectangle, System.Drawing.Font font, bool paintOnHover)
		{
			string[] textColumns = new string[this.Columns.Count];
			System.Drawing.Image[] imageColumns = new System.Drawing.Image[this.Columns.Count];
			System.Drawing.Rectangle[] boundsColumns = new System.Drawing.Rectangle[this.Columns.Count];
			System.Windows.Forms.HorizontalAlignment[] textAlignColumns = new System.Windows.Forms.HorizontalAlignment[this.Columns.Count];

			// Building drawing information

			int i = 0;
			int width = 0;
			foreach (FxColumnHeader column in this.Columns)
			{
				textAlignColumns[i] = column.TextAlign;

				// Columns beyond the last subitem draw with empty text and no image.
				if (this.SubItems.Count - 1 >= column.Index)
				{
					// setting image
					if (this.SubItems[column.Index].Image != null)
					{
						imageColumns[i] = this.SubItems[column.Index].Image;
					}
					// setting text
					textColumns[i] = this.SubItems[column.Index].Text;
				}
				else
				{
					textColumns[i] = "";
				}
				// setting the location
				boundsColumns[i] = this.Bounds;
				// Columns are laid end to end from x 0 in Columns order: widths 100 and 60 give X
				// 0 and 100.
				boundsColumns[i].X = width;
				boundsColumns[i].Width = column.Width;
				width = width + column.Width;

				i++;
			}

			// Calculating the rigth icon to use for the first item.
			this.IconList = new ArrayList();
			
			// IconList is rebuilt on each draw. The checkbox glyph comes first, then the item
			// image, which is added only when ImageIndex is at least 0.
			if (this.CheckBoxes)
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
			if (this.ImageIndex >= 0)
			{
				this.IconList.Add(this.ImageIndex);
			}

			// Calculating the hover condition

			bool hovering = this.selected;
			// The selection is highlighted by default; with paintOnHover the hover flag takes its
			// place.
			if (paintOnHover)
			{
				hovering = this.hover;
			}


			// ListView must be set before drawing, because ImageSize is read from it.
			this.DrawFxItem(g, clipRectangle, font, textColumns, imageColumns, this.ListView.ImageSize, boundsColumns, textAlignColumns, hovering, false);
		} 
		#endregion

		#region Public properties
		/// <summary>
		/// Listview container
		/// </summary>
		internal FxListView ListView
		{
			get
			{
				return (FxListView)this.Container;
			}
			set
			{
				this.Container = value;
			}
		}

		/// <summary>
		/// Gets or sets the data represented by the control
		/// </summary>
		public object ObjectItem
		{
			get
			{
				return this.objectItem;
			}
			set
			{
				this.objectItem = value;
			}
		}

		/// <summary>
		/// Gets if the mouse is over
		/// </summary>
		public bool Hover
		{
			get
			{
				return this.hover;
			}
			set
			{
				this.hover = value;
			}
		}

		/// <summary>
		/// Gets or sets the columns of the item
		/// </summary>
		public FxColumnHeaderCollection Columns
		{
			get
			{
				return this.columns;
			}
			set
			{
				this.columns = value;
			}
		}

		/// <summary>
		/// Returns or sets if the item is selected
		/// </summary>
		public bool Selected
		{
			get
			{
				return this.selected;
			}
			set
			{
				if (this.selected != value)
				{
					this.selected = value;
					if (this.FxListViewItemSelectedChanged != null)
					{
						FxListViewItemSelectedChanged(this, EventArgs.Empty);
					}
				
				}
			}
		}

		/// <summary>
		/// Indicates if each item on control has CheckBox
		/// </summary>
		public bool CheckBoxes
		{
			get
			{
				return this.checkBoxes;
			}
			set
			{
				this.checkBoxes = value;
			}
		}

		/// <summary>
		/// Indicates to use the same style for every subitem
		/// </summary>
		public bool UseItemStyleForSubItems
		{
			get
			{
				return this.useItemStyleForSubItems;
			}
			set
			{
				this.useItemStyleForSubItems = value;
			}
		}

		/// <summary>
		/// Gets or sets the collection of subitems for this item in the list view
		/// </summary>
		public FxListViewSubItemCollection SubItems
		{
			get
			{
				// Created on first use, and the constructor touches it, so SubItems[0] always
				// exists; Text relies on that. The add and remove hooks keep each subitem's change
				// events forwarded to this item.
				if (subItems == null)
				{
					this.subItems = new FxListViewSubItemCollection();
					this.subItems.Parent = this;
					this.subItems.AddSubItem += new EventHandler(subItems_AddSubItem);
					this.subItems.RemoveSubItem += new EventHandler(subItems_RemoveSubItem);
				}
				return this.subItems;
			}
		}
		#endregion

		#region EventHandlers
		// with this, we redirect the subitems events
		private void subItems_AddSubItem(object sender, System.EventArgs e)
		{
			FxListViewSubItem subitem = sender as FxListViewSubItem;
			if (subitem != null)
			{
				subitem.FxListViewSubItemTextChanged += new EventHandler(subItem_FxListViewSubItemTextChanged);
				subitem.FxListViewSubItemImageChanged += new EventHandler(subItem_FxListViewSubItemImageChanged);
			}
		}
		private void subItems_RemoveSubItem(object sender, System.EventArgs e)
		{
			FxListViewSubItem subitem = sender as FxListViewSubItem;
			if (subitem != null)
			{
				// Unhooking on removal stops a removed subitem from raising this item's events.
				subitem.FxListViewSubItemTextChanged -= new EventHandler(subItem_FxListViewSubItemTextChanged);
				subitem.FxListViewSubItemImageChanged -= new EventHandler(subItem_FxListViewSubItemImageChanged);
			}
		}
		private void subItem_FxListViewSubItemTextChanged(object sender, System.EventArgs e)
		{
			// Forwarded events carry this item as sender, not the subitem.
			if (FxListViewSubItemTextChanged != null)
			{
				FxListViewSubItemTextChanged(this, EventArgs.Empty);
			}
		}
		private void subItem_FxListViewSubItemImageChanged(object sender, System.EventArgs e)
		{
			if (FxListViewSubItemImageChanged != null)
			{
				FxListViewSubItemImageChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region IComparable Members
		/// <summary>
		/// Compares this instance to a specified Object and returns an indication of their relative values.
		/// </summary>
		/// <param name="obj">An Object or null</param>
		/// <returns>A signed number indicating the relative values of this instance and the value parameter.</returns>
		public int CompareTo(object obj)
		{
			if (this.objectItem != null && obj != null)
			{
				// Both sides hold data: objectItem must implement IComparable and obj must be an
				// FxListViewItem.
				return ((IComparable)this.objectItem).CompareTo(((FxListViewItem)obj).objectItem);
			}
			else if (this.objectItem == null || obj == null)
			{
				// An item without data sorts after anything except another data-less item, which
				// compares equal. An item with data sorts before a null obj.
				if (this.objectItem == null)
				{
					if (obj != null && ((FxListViewItem)obj).objectItem == null)
					{
						return 0;
					}
					return 1;
				}
				return -1;
			}
			else
			{
				return 0;
			}
		} 
		#endregion
	}
	#endregion

	#region Collections

	/// <summary>
	/// Represents the collection of items in a FxListView control.
	/// </summary>
	public class FxListViewItemCollection : System.Collections.ArrayList
	{
		#region Events

		/// <summary>
		/// Occurs when new FxListViewItem added
		/// </summary>
		public event EventHandler AddItem;

		/// <summary>
		/// Occurs when FxListViewItem removed
		/// </summary>
		public event EventHandler RemoveItem;
		#endregion

		#region Collection handling
		/// <summary>
		/// Adds an FxListViewItem with the specified text to the end of the collection.
		/// </summary>
		/// <param name="value">An FxListViewItem</param>
		/// <returns>The position into which the new element was inserted.</returns>
		public override int Add(object value)
		{
			int count = this.Count;
			int position = base.Add(value);
			if (AddItem != null)
			{
				// AddItem is raised only when the count actually grew.
				if (count != this.Count) 
				{
					AddItem(value, EventArgs.Empty);
				}
			}
			return position;
		}

		/// <summary>
		/// Add every item of collection to the end state of the collection
		/// </summary>
		/// <param name="c">A collection objects to be added. The collection itself cannot be null</param>
		public override void AddRange(ICollection c)
		{
			// Each element is wrapped in a new item that keeps it as ObjectItem and shows its
			// ToString. c must not be null and must hold no null element.
			foreach (object obj in c)
			{
				FxListViewItem newItem = new FxListViewItem();
				newItem.ObjectItem = obj;
				newItem.Text = obj.ToString();
				Add(newItem);
			}
		}

		/// <summary>
		/// Not used method
		/// </summary>
		/// <param name="index">Insert position</param>
		/// <param name="value">Value to insert</param>
		public override void Insert(int index, object value)
		{
		}

		/// <summary>
		/// Inserts a FxListViewItem into the collection at a specified index.
		/// </summary>
		/// <param name="index">The index position at which to insert the specified item.</param>
		/// <param name="value">The FxListViewItem to add to the collection.</param>
		/// <param name="callAddItemEvent">Specifies if Add change event is raised</param>
		public void Insert(int index, object value, bool callAddItemEvent)
		{
			int count = this.Count;
			base.Insert(index, value);
			// With callAddItemEvent false the item is inserted without raising AddItem.
			if (callAddItemEvent && AddItem != null)
			{
				if (count != this.Count) 
				{
					AddItem(value, EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Clears the values of the collection.
		/// </summary>
		public override void Clear()
		{
			// Removing one item at a time raises RemoveItem for every item, which a base Clear
			// would not do.
			while (this.Count > 0)
				this.Remove(this[0]);
		}

		/// <summary>
		/// Removes the first occurrence of a specific FxListViewItem from the collection.
		/// </summary>
		/// <param name="obj">The FxListViewItem to remove.</param>
		public override void Remove(object obj)
		{
			int count = this.Count;
			base.Remove(obj);
			if (RemoveItem != null)
			{
				// Removing an object that is not in the list leaves the count unchanged and raises
				// no event.
				if (count != this.Count) 
				{
					RemoveItem(obj, EventArgs.Empty);
				}				
			}
		}
		#endregion

		#region FxListViewItem custom indexer
		/// <summary>
		/// Gets the FxListViewItem at specified index.
		/// </summary>
		public FxListViewItem this[int index]
		{
			get
			{
				// An out-of-range or negative index returns null instead of throwing; the lookup
				// walks the list from the start.
				FxListViewItem selectedItem = null;
				int i = 0;
				foreach (FxListViewItem o in this)
				{
					if (index == i)
					{
						selectedItem = o;
						break;
					}
					i++;
				}
				return selectedItem;
			}
		}
		#endregion

		#region Specific collection method
		/// <summary>
		/// An event hadler when all items are sorted
		/// </summary>
		public event EventHandler ItemsSorted;

		/// <summary>
		/// Sorts the elements in the entire System.Windows.Application.FxListView.
		/// </summary>
		public override void Sort()
		{
			// ItemsSorted follows every sort overload, so listeners always see the new order.
			base.Sort();
			if (this.ItemsSorted != null)
			{
				this.ItemsSorted(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sorts the elements in a range of elements
		/// </summary>
		/// <param name="index">The zero-based starting index of the range of elements to sort.</param>
		/// <param name="count">The number of elements in the range to sort.</param>
		/// <param name="comparer">The System.Collections.IComparer implementation to use when comparing elements, 
		/// or null to use the System.IComparable implementation of each element.</param>
		public override void Sort(int index, int count, System.Collections.IComparer comparer)
		{
			base.Sort(index, count, comparer);
			if (this.ItemsSorted != null)
			{
				this.ItemsSorted(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sorts the elements in the entire System.Windows.Application.FxListView
		/// </summary>
		/// <param name="comparer">The System.Collections.IComparer implementation to use when comparing elements.</param>
		public override void Sort(System.Collections.IComparer comparer)
		{
			base.Sort(comparer);
			if (this.ItemsSorted != null)
			{
				this.ItemsSorted(this, EventArgs.Empty);
			}
		}
		#endregion
	}

	/// <summary>
	/// Represents a subitem of a FxListViewItem control
	/// </summary>
	public class FxListViewSubItem
	{
		#region Public events

		/// <summary>
		/// This event is raised when the SubItem.Text is changed
		/// </summary>
		public event EventHandler FxListViewSubItemTextChanged;

		/// <summary>
		/// This event is raised when the SubItem.Image is changed
		/// </summary>
		public event EventHandler FxListViewSubItemImageChanged;
		#endregion

		#region Fileds
		private int width = -1;
		FxListViewItem parent;
		string text = string.Empty;
		System.Drawing.Image image;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent"></param>
		public FxListViewSubItem(FxListViewItem parent)
		{
			this.parent = parent;
		}
		#endregion

		#region Shared properties

		/// <summary>
		/// Gets or sets the parent item of the FxListViewSubItem
		/// </summary>
		public FxListViewItem Parent
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
			}
		}
		/// <summary>
		/// Gets or sets the text for FxListViewSubItem
		/// </summary>
		public string Text
		{
			get
			{
				if (text == null)
				{
					text = string.Empty;
				}
				return text;
			}
			set
			{
				if (text != value)
				{
					text = value;
					// Any text change drops the cached width, so the next Width call measures
					// again.
					width = -1;
					if (FxListViewSubItemTextChanged != null)
					{
						FxListViewSubItemTextChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		/// <summary>
		/// Gets or sets the image of the FxListViewSubItem
		/// </summary>
		public System.Drawing.Image Image
		{
			get
			{
				return image;
			}
			set
			{
				if (image != value)
				{
					// clean image object
					if (image != null)
					{
						image.Dispose();
					}
					image = value;
					if (FxListViewSubItemImageChanged != null)
					{
						FxListViewSubItemImageChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Gets the subitem width
		/// </summary>
		/// <param name="g">Graics object to get measures</param>
		/// <param name="font">Font to calculate width</param>
		/// <param name="isFirstColumn">Indicates if is the first column</param>
		/// <returns>The calculated width</returns>
		public int Width(System.Drawing.Graphics g, System.Drawing.Font font, bool isFirstColumn)
		{
			int newWidth = 0;
			// A negative width means nothing is cached. The cache ignores g and font, so a font
			// change needs ResetWidth, as IsBold does.
			if (width < 0)
			{
				// we need to calculate the width
				string localText = this.Text;
				// Single-line items are measured with line breaks flattened: the text "a\r\nb" is
				// measured as "a-b".
				if (this.Parent == null || !this.Parent.Multiline)
				{
					localText = localText.Replace('\n', '-');
					localText = localText.Replace("\r", "");
				}
				// Empty text gives 0 even in the first column, so no checkbox or icon space is
				// reserved for it.
				if (localText != null && localText != string.Empty)
				{
					// calculate the lenght plus a "space"
					newWidth = (int)g.MeasureString(localText, font).Width + 3;

					// if is is the first column we will add space for the checbox and item image
					if (isFirstColumn)
					{
						// Example: text measuring 80 px with checkboxes and a 16 px item image
						// gives 80 + 3 + FxSkin.DefaultImageSize + 16.
						if (this.parent.CheckBoxes)
						{
							newWidth = newWidth + FxSkin.DefaultImageSize;
						}
						if (this.parent.ImageIndex >= 0)
						{
							newWidth = newWidth + this.parent.ImageList.ImageSize.Width;
						}
					}
				}
				else
				{
					newWidth = 0;
				}
			}
			else
			{
				newWidth = width;
			}
			// The result is cached, including 0 for empty text, until Text changes or ResetWidth
			// is called.
			width = newWidth;
			return newWidth;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Fords to recalculate the class width
		/// </summary>
		public void ResetWidth()
		{
			width = -1;
		}
		#endregion
	}

	/// <summary>
	/// Represents the collection of subitems in a FxListViewItem control
	/// </summary>
	public class FxListViewSubItemCollection : System.Collections.ArrayList
	{
		#region Events

		/// <summary>
		/// This event is raised when a new subitem is added to the collection
		/// </summary>
		public event EventHandler AddSubItem;

		/// <summary>
		/// This event is risen when a subitem is removed from the collection
		/// </summary>
		public event EventHandler RemoveSubItem;
		#endregion

		#region Collection handling
		/// <summary>
		/// Adds an FxListViewItem with the specified text to the end of the collection.
		/// </summary>
		/// <param name="value">An FxListViewSubItem</param>
		/// <returns>The position into which the new element was inserted.</returns>
		public override int Add(object value)
		{
			int count = this.Count;
			int position = base.Add(value);
			if (AddSubItem != null)
			{
				if (count != this.Count) 
				{
					AddSubItem(value, EventArgs.Empty);
				}
			}
			return position;
		}


		/// <summary>
		/// Adds an FxListViewSubItem with the specified text to the end of the collection.
		/// </summary>
		/// <param name="text">Text of the item</param>
		/// <returns>The position into which the new element was inserted.</returns>
		public int Add(string text)
		{
			// The new subitem takes the collection's Parent, so Parent must be set before this
			// call.
			FxListViewSubItem subitem = new FxListViewSubItem(this.parent);
			subitem.Text = text;
			return this.Add((object)subitem);
		}

		/// <summary>
		/// Adds an FxListViewSubItem with the specified text to the end of the collection.
		/// </summary>
		/// <param name="text">Text of the item</param>
		/// <param name="image">Image of the item</param>
		/// <returns>The position into which the new element was inserted.</returns>
		public int Add(string text, System.Drawing.Image image)
		{
			FxListViewSubItem subitem = new FxListViewSubItem(this.parent);
			subitem.Text = text;
			// The subitem now owns the image and disposes it when it is replaced.
			subitem.Image = image;
			return this.Add((object)subitem);
		}

		/// <summary>
		/// Removes the first occurrence of a specific item from the collection.
		/// </summary>
		/// <param name="obj">The subitem to remove.</param>
		public override void Remove(object obj)
		{
			int count = this.Count;
			base.Remove(obj);
			if (RemoveSubItem != null)
			{
				if (count != this.Count) 
				{
					RemoveSubItem(obj, EventArgs.Empty);
				}				
			}
		}

		/// <summary>
		/// Clears the values of the collection.
		/// </summary>
		public override void Clear()
		{
			while (this.Count > 0)
				this.Remove(this[0]);
		}
		#endregion

		#region FxListViewSubItem custom indexer
		/// <summary>
		/// Gets the FxListViewItem at specified index.
		/// </summary>
		public FxListViewSubItem this[int index]
		{
			get
			{
				FxListViewSubItem selectedItem = null;
				int i = 0;
				foreach (FxListViewSubItem o in this)
				{
					if (index == i)
					{
						selectedItem = o;
						break;
					}
					i++;
				}
				return selectedItem;
			}
		}
		#endregion

		#region Private fields
		private FxListViewItem parent;
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the parent of the collection
		/// </summary>
		public FxListViewItem Parent
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
			}
		}
		#endregion
	}

	#endregion
}
