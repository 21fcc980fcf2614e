using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// This class calculates the height of all combbox items and form height are presented.
	/// </summary>
	public class FxComboBox: System.Windows.Forms.Control, IDisposable
	{
		/// <summary>
		/// Height cap for the control: the skin image size plus 3 px of border on each side.
		/// </summary>
		private int defaultHeight = FxSkin.DefaultImageSize + 6;
		private int maxDropDownItems = 8;
		private System.Windows.Forms.ComboBoxStyle dropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
		private const int borderSize = 3;
		private ButtonStates buttonState;
		/// <summary>
		/// Set when the list loses focus. Clicks within 500 ms after that are ignored, so the click
		/// that closed the list does not reopen it.
		/// </summary>
		private System.DateTime timeWhenLeaveListView;
		private bool sorted;
		private System.Windows.Forms.ImageList imageList;
		private FxComboBoxItemCollection items;
		private System.Windows.Forms.Form comboForm;
		private FxListView listView;
		private FxTextBox textBox;

		public FxComboBox ()
		{
			InitializeComponent();
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}
		
		/// <summary>
		/// Do not paint background for flicker free.
		/// </summary>
		/// <param name="pevent"></param>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
		{
		}

		/// <summary>
		/// On paint we use the skin type and our position, width and height to paint our selves.
		/// </summary>
		/// <param name="e">Parameter for our origin graphics, clipping rectangle and real control size.</param>
		protected override void OnPaint (System.Windows.Forms.PaintEventArgs e)
		{
			// Background square of side defaultHeight, flush with the right edge. With image size
			// 16 and Width 120 it spans x 98 to 120.
			Rectangle xBounds = new Rectangle (this.Width - FxSkin.DefaultImageSize - 6, 0, defaultHeight , defaultHeight);
			Rectangle xInvalidRect = xBounds;
			xInvalidRect.Intersect (e.ClipRectangle);

			// only paint the background piece when part of it is exposed.
			if (!xInvalidRect.IsEmpty)
			{
				// if disabled, then paint as disable 
				FxViewer.Skin.DrawButtonPiece(e.Graphics, this.Enabled? FxControlStyles.ComboBackground : FxControlStyles.ComboDisableBackground, xBounds, xInvalidRect, new Size(borderSize, borderSize), false, null);
			}

			FxButtonStyle btnStyle = FxButtonStyle.ComboBoxButton;
			FxViewer.Skin.DrawStandardButton(e.Graphics, this.ButtonState, btnStyle, this.DropButtonBounds, e.ClipRectangle);

			// The list is opened from paint. A click only sets the Click state and invalidates the
			// button, and the next paint shows the list if it is hidden.
			if (this.ButtonState == ButtonStates.Click && !this.comboForm.Visible)
			{
				this.OnDropDown();
			}
		}

		protected override void OnResize (System.EventArgs e)
		{
			// Close the list first, because its screen position was computed when it opened.
			if (this.comboForm.Visible)
			{
				this.OnDropUp ();
			}

			// The height should not exceed the default height.
			this.Height = Math.Min(this.Height, this.defaultHeight);

			// Resize textBox size based on new size.
			textBox.Size = new Size (this.Width - FxSkin.DefaultImageSize - 6, this.Height);
			textBox.MinSize = new Size(1, 1);

			RecalculateFormAndListWidth ();

			this.Invalidate ();

			base.OnResize (e);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			if (!this.Enabled)
			{
				// Writes the field directly, bypassing the setter. The setter ignores changes
				// while disabled and would close the list on Click.
				this.buttonState = ButtonStates.Disable;
			}
			else
			{
				this.buttonState = ButtonStates.Normal;
			}

			if (this.DropDownStyle == ComboBoxStyle.DropDownList)
			{
				// set background as DisableBackImage
				textBox.ControlStyle = (this.Enabled ? FxControlStyles.ComboBackground : FxControlStyles.ComboDisableBackground);
			}

			this.Invalidate ();

			base.OnEnabledChanged (e);
		}

		/// <summary>
		/// The button state, when move in or leave or click the combobox, the button state will change.
		/// </summary>
		private ButtonStates ButtonState
		{
			get
			{
				return this.buttonState;
			}
			set
			{
				if (this.buttonState != value && this.Enabled)
				{

					// A Click while the list is open closes it and leaves the state Normal rather
					// than Click, so the button toggles.
					if (value == ButtonStates.Click && comboForm.Visible)
					{
						OnDropUp();
						buttonState = ButtonStates.Normal;
					}
					else
					{
						buttonState = value;
					}
					Invalidate(this.DropButtonBounds);
				}
				else
				{
					// While disabled, any requested change collapses to Disable.
					if (this.buttonState != value)
					{
						this.buttonState = ButtonStates.Disable;
						Invalidate(this.DropButtonBounds);
					}
				}
			}
		}

		/// <summary>
		/// The region drop button occupies.
		/// </summary>
		private Rectangle DropButtonBounds
		{
			get
			{
				// Button square inset 3 px from the top and right. With image size 16 and Width
				// 120 it covers x 101 to 117 and y 3 to 19, inside the background square.
				return new Rectangle(this.Width - FxSkin.DefaultImageSize - borderSize, borderSize, FxSkin.DefaultImageSize, FxSkin.DefaultImageSize);
			}
		}

		// Click on the combobox to make it drop down or up.
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			
			// While the list is open any mouse button counts, so a non-left click on the button
			// also closes it.
			if (e.Button == MouseButtons.Left ||
				(this.comboForm.Visible))
			{
				TimeSpan sinceLastBlurOut = System.DateTime.Now - this.timeWhenLeaveListView;
				// Ignored within 500 ms of the list losing focus, since that loss already closed
				// the list for this same click.
				if (this.DropButtonBounds.Contains(new Point(e.X, e.Y)) && this.Enabled && sinceLastBlurOut.TotalMilliseconds > 500)
				{
					this.ButtonState = ButtonStates.Click ;
				}
			}
			base.OnMouseDown (e);
		}

		/// <summary>
		/// Change button state when mouse is above the button.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseMove (System.Windows.Forms.MouseEventArgs e)
		{
			// Hover tracking is skipped while the left button is held, so moving does not
			// overwrite a pressed Click state.
			if (e.Button != System.Windows.Forms.MouseButtons.Left) 
			{
				if (this.DropButtonBounds.Contains (new Point (e.X, e.Y)))
				{
					this.ButtonState = ButtonStates.Hover;
				} 
				else 
				{
					this.ButtonState = ButtonStates.Normal;
				}
			}
			base.OnMouseMove (e);
		}

		protected override void OnMouseLeave (EventArgs e)
		{
			this.ButtonState = ButtonStates.Normal; 
			base.OnMouseLeave (e);
		}

		protected override void OnMouseUp (System.Windows.Forms.MouseEventArgs e)
		{
			if (this.DropButtonBounds.Contains (new Point (e.X, e.Y))) 
			{
				this.ButtonState = ButtonStates.Hover;
			} 
			else 
			{
				this.ButtonState = ButtonStates.Normal;
			}
			base.OnMouseUp (e);
		}


		/// <summary>
		/// Hides the drop down form and gives the focus back to the combobox.
		/// </summary>
		public void OnDropUp ()
		{
			// DropUp is raised on every call, including when the form was already hidden.
			comboForm.Visible = false;
			comboForm.Capture = false;
			this.Focus ();

			if (DropUp != null)
			{
				this.DropUp (this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called when drop down.
		/// </summary>
		public void OnDropDown ()
		{
			Point location;
			if (this.Parent != null)
			{
				// Location is in parent coordinates, so it is converted through the parent. The
				// list form goes directly below the control.
				location = this.Parent.PointToScreen(this.Location);
			}
			else
			{
				location = this.PointToScreen(this.Location);
			}
						
			comboForm.Location = new Point (location.X, location.Y + this.Height);
			comboForm.Capture = true;
			comboForm.Visible = true;

			this.listView.Focus ();

			// DropDown is raised only if the form actually became visible.
			if (this.DropDown != null && comboForm.Visible)
			{
				this.DropDown (this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Determine whether the items are sorted automatically.
		/// </summary>
		public bool Sorted
		{
			get
			{
				return sorted;
			}
			set
			{
				if (this.sorted != value)
				{
					this.sorted = value;
					if (sorted)
					{	
						// Turning sorting on sorts the existing items once. Turning it off keeps
						// the current order.
						this.listView.Items.Sort ();
					}
				}
			}
		}

		/// <summary>
		/// Set the super items' image list for its items image.
		/// </summary>
		public System.Windows.Forms.ImageList ImageList
		{
			get
			{
				return this.imageList;
			}
			set
			{
				if (imageList != value)
				{
					this.imageList = value;
					this.listView.SmallImageList = value;
					this.listView.LargeImageList = value;
				}
			}
		}

		/// <summary>
		/// Set System generic text for system access, not combobox specified text.
		/// </summary>
		public override string Text
		{
			get
			{
				return this.textBox.Text;
			}
			set
			{
				this.textBox.Text = value;
			}
		}

		/// <summary>
		/// Get the index by set and get SelectedIndex.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				// Position of the first selected item. When none is selected the loop reaches
				// Count and the result is -1.
				int count = 0;
				foreach (FxListViewItem listViewItem in this.listView.Items)
				{
					if (listViewItem.Selected)
					{
						break;
					}
					count ++;
				}
				return count < this.listView.Items.Count ? count : -1;
			}
			set
			{
				// Selects only the item at value and clears all the others. A value of -1, or any
				// value out of range, leaves nothing selected.
				int count = 0;
				foreach (FxListViewItem listViewItem in this.listView.Items)
				{
					if (count == value)
					{
						listViewItem.Selected = true; 
					} 
					else 
					{
						listViewItem.Selected = false; 
					}
					count ++;
				}
			}
		}

		/// <summary>
		/// Get or set maximal dropdown items count
		/// </summary>
		public int MaxDropDownItems 
		{
			get 
			{
				// Capped by the item count so the form is never taller than its items. With no
				// items the form height is just the 6 px border.
				return Math.Min(this.maxDropDownItems, this.listView.Items.Count);
			}
			set 
			{
				if (this.maxDropDownItems != value) 
				{
					this.maxDropDownItems = value;
				}
			}
		}

		/// <summary>
		/// Get or set the style of drop down style, three types: DropDown DropDownList Simple
		/// </summary>
		public System.Windows.Forms.ComboBoxStyle DropDownStyle
		{
			get
			{
				return this.dropDownStyle;
			}
			set
			{
				if (dropDownStyle != value)
				{
					this.dropDownStyle = value;
					
					switch (dropDownStyle)
					{
						case (ComboBoxStyle.DropDown):
							// DropDown means an editable text box. DropDownList makes it read-only
							// and unselectable, and a click on the text opens the list. Simple
							// changes only the background.
							textBox.CanSelectControl = true; 
							textBox.ReadOnly = false;
							textBox.ControlStyle = (FxControlStyles.Background);
							break;

						case (ComboBoxStyle.DropDownList):
							textBox.CanSelectControl = false; 
							textBox.ReadOnly = true;
							textBox.ControlStyle = (this.Enabled ? FxControlStyles.ComboBackground : FxControlStyles.ComboDisableBackground);
							break;

						case (ComboBoxStyle.Simple):
							textBox.ControlStyle = (FxControlStyles.Background);
							break;

						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Get or set SelectedItem which return an object, this object can be:
		/// 1) Inputed in Items.Add
		/// 2) string type inputed in Text property
		/// </summary>
		public object SelectedItem
		{
			get 
			{
				object selectedItem = null;
				if (this.listView.SelectedItems.Count > 0)
				{
					// Returns the object that was added, not its display text. Only the first
					// selected item counts.
					selectedItem = this.listView.SelectedItems[0].ObjectItem;
				}
				return selectedItem;
			}
			set 
			{
				foreach (FxListViewItem item in this.listView.Items)
				{
					// Matches by ToString text, so every item with text equal to value's is
					// selected. A null value clears the selection.
					if (item.ObjectItem != null && value != null && item.ObjectItem.ToString() == value.ToString()) 
					{
						item.Selected = true;
					} 
					else 
					{
						item.Selected = false;
					}
				}
			}
		}

		// The items collection which is internal used.
		public FxComboBoxItemCollection Items
		{
			get
			{
				if (items == null)
				{
					// Created on first access. The handlers are attached once here and detached in
					// Dispose.
					items = new FxComboBoxItemCollection ();
					items.AddItem += new EventHandler(items_AddItem);
					items.RemoveItem += new EventHandler (items_RemoveItem); 
					items.RangeOfItemsAdded += new EventHandler(items_RangeOfItemsAdded);
				}
				return items;
			}
		}

		public event EventHandler DropDown;
		public event EventHandler DropUp;
		public event EventHandler SelectedIndexChanged;
		public event EventHandler SelectionChangeCommitted;


		/// <summary>
		/// Called when SelectedIndexChanged that means use select an item.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listView_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (listView.SelectedItems.Count > 0)
			{
				// Copies the item text and selects all of it, so typing replaces it.
				textBox.Text = listView.SelectedItems[0].Text;
			}

			textBox.SelectionStart = 0;
			textBox.SelectionLength = textBox.Text.Length;

			if (this.SelectedIndexChanged != null)
			{
				this.SelectedIndexChanged(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Called when list view is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listView_Click(object sender, EventArgs e)
		{
			// SelectionChangeCommitted is raised before the list closes.
			if (this.SelectionChangeCommitted != null)
			{
				this.SelectionChangeCommitted(this, EventArgs.Empty);
			}

			this.OnDropUp();
		}

		/// <summary>
		/// Called when textbox's mouse is pressed, when no dropdown list and is readonly, show the dropdown list.
		/// FxTextBox changes the mouse cursor so it won't show the cursor in the textbox which has no position to locate. 
		/// Offset the text box MouseDown event and bottom button mouse down event annoying problem.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void textBox_MouseDown(object sender, MouseEventArgs e)
		{
			TimeSpan sinceLastBlurOut = System.DateTime.Now - this.timeWhenLeaveListView;
			// Only a read-only text box toggles the list on click. Opening needs the left button;
			// closing accepts any button.
			if (textBox.ReadOnly && sinceLastBlurOut.TotalMilliseconds > 500)
			{
				if (this.comboForm.Visible)
				{
					this.OnDropUp();
					
				} 
				else if (e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					this.OnDropDown();
				}
			}
		}

		/// <summary>
		/// Called when enter is pressed for the list view, close the dropdown form. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listView_ReturnKeyPressed(object sender, EventArgs e)
		{
			this.OnDropUp();
		}

		/// <summary>
		/// If the mouse is not in the form, drop Up.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void comboForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// If point is not in the form
			if (!this.comboForm.ClientRectangle.Contains(new Point(e.X, e.Y)))
			{
				this.OnDropUp();
			}
		}

		private void InitializeComponent()
		{
			this.listView = new FxListView ();
			this.textBox = new FxTextBox ();
			this.comboForm = new Form ();
			this.SuspendLayout ();
			
			// 
			// listView
			// 
			this.listView.Size = new Size (this.Width, FxViewer.RowHeight * this.MaxDropDownItems + 6);
			this.listView.Name = "FxComboBoxFxListView";
			this.listView.Location = new Point (0, 0);
			this.listView.View = System.Windows.Forms.View.List;
			this.listView.SelectedIndexChanged +=new EventHandler(listView_SelectedIndexChanged);
			this.listView.Click += new EventHandler(listView_Click);
			this.listView.ReturnKeyPressed += new EventHandler (listView_ReturnKeyPressed);
			this.listView.LostFocus +=new EventHandler(listView_LostFocus);
			this.listView.KeyDown +=new KeyEventHandler(listView_KeyDown);
			this.listView.Columns.Add ("Empty", this.Width, HorizontalAlignment.Left);
			this.listView.AutoScroll = true;
			this.listView.ScrollBars = ScrollBars.Vertical;
			this.listView.SelectByHover = true;
			
			// 
			// textBox
			// 
			this.textBox.Name = "FxComboBoxFxTextBox";
			this.textBox.TabStop = false;
			this.textBox.Location = new Point (0, 0);
			this.textBox.Size = new Size (this.Width - FxSkin.DefaultImageSize - 6, defaultHeight);
			this.textBox.TabIndex = 0;
			this.textBox.Multiline = false;
			this.textBox.Text = "";
			this.textBox.MinSize = new Size(1, 1);
			this.textBox.ScrollBars = ScrollBars.None;
			this.textBox.MouseDown += new MouseEventHandler(textBox_MouseDown);
			this.Controls.Add (this.textBox);
			
			// 
			// comboForm
			// 
			this.comboForm.Size = this.listView.Size;
			this.comboForm.ControlBox = false;
			this.comboForm.Visible = false;
			this.comboForm.Controls.Add (this.listView);
			this.comboForm.FormBorderStyle = FormBorderStyle.None;
			this.comboForm.StartPosition = FormStartPosition.Manual;
			this.comboForm.MouseDown +=new MouseEventHandler(comboForm_MouseDown);
			this.comboForm.TopMost = true;
			this.comboForm.TopLevel = true;
			this.comboForm.BackColor = FxViewer.Skin.GetBackColor(FxControlStyles.Popup);
			//popup form should not be shown in taskbar.
			this.comboForm.ShowInTaskbar = false;

			this.Name = "FxComboBox";

			this.ResumeLayout(false);
		}

		/// <summary>
		/// Process the key down directly on the control, up and down to change the select items.
		/// </summary>
		/// <param name="e">Key event auguments</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// In DropDownList the arrow keys step through the items without opening the list.
			// ProcessDialogKey lets them reach this method.
			if (dropDownStyle == ComboBoxStyle.DropDownList)
			{
				switch (e.KeyData)
				{
					case (System.Windows.Forms.Keys.Up):
						this.listView.SelectPreviousItem(Keys.Up);
						break;
					case (System.Windows.Forms.Keys.Down):
						this.listView.SelectNextItem(Keys.Down);
						break;
					default:
						break;
				}
			}
			base.OnKeyDown (e);
		}

		/// <summary>
		/// ProcessDialogKey, when textView is focus, calls this method first. 
		/// So key Up, Down, Left and Right should be processed.
		/// </summary>
		/// <param name="keyData"></param>
		/// <returns></returns>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			bool result = false;
			switch(keyData)
			{
				case System.Windows.Forms.Keys.Left:
				case System.Windows.Forms.Keys.Right:
				case System.Windows.Forms.Keys.Up:
				case System.Windows.Forms.Keys.Down:
					// Returning false for the arrow keys in DropDownList keeps them out of dialog
					// navigation, so OnKeyDown receives them.
					if (this.dropDownStyle == ComboBoxStyle.DropDownList)
					{
						return result;
					}
					break;
			
				default:
					break;
			}
			result = base.ProcessDialogKey (keyData);
			return result;
		}

		private void items_RangeOfItemsAdded(object sender, EventArgs e)
		{
			// Sorts once more after a whole range has been added.
			if (sorted)
			{
				this.listView.Items.Sort ();
			}
		}

		private void items_AddItem(object sender, System.EventArgs e)
		{
			FxListViewItem item = new FxListViewItem();

			// The collection passes the added object as sender. The item keeps it as ObjectItem
			// and shows its ToString text.
			item.ObjectItem = sender;
			item.Text = sender.ToString ();

			FxPropertyOption option = sender as FxPropertyOption;
			if (option != null)
			{
				// Icons come only from FxPropertyOption; other objects keep the default image
				// index.
				item.ImageIndex = option.ImageIndex;
			}

			this.listView.Items.Add (item); 

			if (sorted)
			{
				this.listView.Items.Sort ();
			}

			RecalculateFormAndListWidth ();
		}

		/// <summary>
		/// Resize dropdown form. This method should be called when to show the dropdown form.
		/// Cause the wdith of dropdown form has a minimal, which should not less than the width of Control.
		/// </summary>
		private void RecalculateFormAndListWidth ()
		{
			if (this.listView.Width != this.Width)
			{
				this.listView.Width = 1;
			}
			this.listView.Columns[0].Width = -1;

			// The form is never narrower than the control. Its height is rows × RowHeight + 6:
			// with RowHeight 18 and 3 items it is 60 px.
			this.comboForm.Size = new Size (Math.Max(this.Width, listView.Width), FxViewer.RowHeight * this.MaxDropDownItems + 6);
			this.listView.Size = this.comboForm.Size;
		}

		private void items_RemoveItem(object sender, System.EventArgs e)
		{
			FxListViewItem item = null;
			foreach (FxListViewItem listViewItem in listView.Items)
			{
				// Items are matched by ToString text, and the first list item with equal text is
				// removed.
				if (listViewItem.ObjectItem.ToString() == sender.ToString())
				{
					item = listViewItem;
					break;
				}
			}
			if (item != null)
			{
				this.listView.Items.Remove (item); 
			}
		}

		/// <summary>
		/// Internal developers called to dispose this instance.
		/// </summary>
		/// <param name="disposing">Determine whether</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (items != null)
				{
					// Handlers are detached before Clear, so clearing does not remove list view
					// entries one by one.
					items.AddItem -= new EventHandler(items_AddItem);
					items.RemoveItem -= new EventHandler (items_RemoveItem); 
					items.RangeOfItemsAdded -= new EventHandler(items_RangeOfItemsAdded); 
					items.Clear();
					items = null;
				}
				if (comboForm != null)
				{
					// The list form is a separate top-level window, not a child of this control,
					// so it is disposed here.
					comboForm.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// When got focus, change back color if it follows control type.
		/// Also handles the textbox selection display.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGotFocus(EventArgs e)
		{
			textBox.HideSelection = false;
			textBox.SelectionStart = 0;
			textBox.SelectionLength = textBox.Text.Length;	

			if (this.dropDownStyle == ComboBoxStyle.DropDownList)
			{
				// Only DropDownList changes the text box back colour on focus.
				textBox.ChangeBackColorOnFocus = true;
			}

			base.OnGotFocus (e);
		}

		/// <summary>
		/// When lost focus, change back color if it follows control type.
		/// Also handles the textbox selection display.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLostFocus(EventArgs e)
		{
			textBox.ChangeBackColorOnFocus = false;
			textBox.HideSelection = true;
			textBox.SelectionLength = 0;

			base.OnLostFocus (e);
		}

		private void listView_LostFocus(object sender, EventArgs e)
		{
			//while the user activates the the combobox, then we should remember the time when the listView blured out 
			//this method will be the earliest one when blur out
			//try to remove the annoying flush of the DropDown and DropUp
			this.timeWhenLeaveListView = DateTime.Now;
			// The 500 ms checks compare against the time recorded just before this close.
			this.OnDropUp();
		}

		private void listView_KeyDown(object sender, KeyEventArgs e)
		{			
			// Alt together with any key closes the list.
			if (e.Alt)
			{
				this.OnDropUp();
			}
		}
	}

	/// <summary>
	/// The FxComboBox item collection, has its own list.
	/// </summary>
	public class FxComboBoxItemCollection: ArrayList
	{
		public event EventHandler AddItem;
		public event EventHandler RemoveItem;
		public event EventHandler RangeOfItemsAdded;

		/// <summary>
		/// Internally used to add a ComoboItem in to list.
		/// </summary>
		/// <param name="value">The ComboItem</param>
		/// <returns>Item Added successfully</returns>
		public override int Add (object value)
		{
			int oldCount = this.Count;
			int result = base.Add (value);

			// Raised only when the list grew, with the added object as sender.
			if (this.AddItem != null && oldCount != Count)
			{
				this.AddItem (value, EventArgs.Empty);
			}

			return result;
		}

		public override void AddRange (  ICollection c )
		{
			// Each element goes through Add and raises AddItem; RangeOfItemsAdded follows once at
			// the end.
			foreach (object obj in c)
			{
				this.Add (obj);
			} 

			if (this.RangeOfItemsAdded != null)
			{
				this.RangeOfItemsAdded (this, EventArgs.Empty);
			}
		}

		public override void Clear ()
		{
			// Removes one element at a time so that RemoveItem fires for each. An empty collection
			// raises nothing.
			while (this.Count > 0)
			{
				this.Remove (this[0]);
			}
		}

		public override void Remove (object obj)
		{ 
			int oldCount = this.Count;
			
			base.Remove (obj);

			// Raised only when something was removed, with the removed object as sender.
			if (this.RemoveItem != null && oldCount != Count)
			{
				this.RemoveItem (obj, EventArgs.Empty);
			}
		}

		/// <summary>
		/// To get the Item by index
		/// </summary>
		/// <param name="index">Item index</param>
		/// <value>Item that has been added</value>
		public object this[int index] 
		{
			get 
			{
				// Walks the list linearly. Returns null instead of throwing when index is negative
				// or past the end.
				object item = null;
				int count = 0;
				foreach (object obj in this)
				{
					if (count == index)
					{
						item = obj;
						break;
					}
					count ++;
				}
				return item;
			}
		}
	}//end of class FxComboBoxItemCollection
}//end of namespace
