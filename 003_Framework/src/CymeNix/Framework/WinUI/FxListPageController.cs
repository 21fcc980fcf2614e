/*
 * Draws a paging bar: four underlined labels (first, previous, next, last) sit in a row around a
 * painted "start - end separator total" string. Setting NumItems, ItemsPerPage or CurrentPage
 * recomputes which labels are enabled and rebuilds the string. A label click changes CurrentPage,
 * which raises CurrentPageChanged so the owner can show that page. The previous and next labels
 * are placed relative to the measured string, so the string position is computed before
 * LocateLabels runs. Refreshing happens only while visible, and becoming visible measures label
 * widths and refreshes again.
 */
using System.Drawing;
using System.Windows.Forms;
namespace CymeNix.Framework.WinUI
{
	#region FxListPageController
	/// <summary>
	/// Summary description for FxListPageController.
	/// </summary>
	public class FxListPageController : Control
	{
		/// <summary>
		/// Read through the framework on every access; it supplies the label texts and the page
		/// separator word.
		/// </summary>
		private static FxTranslator Translator { get { return FxFramework.Framework.Translator; } }
	#region Designer generated code
		private System.ComponentModel.Container components = null;
		public FxListPageController()
		{
			InitializeComponent();
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.SuspendLayout();
			this.firstItem = new Label();
			this.lastItem  = new Label();
			this.nextItem  = new Label();
			this.prevItem  = new Label();
			this.firstItem.Name        = "firstItem";
			this.firstItem.Text        = Translator.GetLocalizedString("!strTextFirstPage");
			this.firstItem.Height      = FxViewer.RowHeight - this.yLocation * 2;
			this.firstItem.BackColor   = FxViewer.Skin.GetBackColor(FxControlStyles.Selected);
			this.firstItem.ForeColor   = Color.White;
			this.firstItem.Font        = new Font(this.Font, FontStyle.Underline);
			this.firstItem.Click      += new System.EventHandler(this.firstItem_Click);
			this.firstItem.Cursor      = Cursors.Hand;
			this.firstItem.MouseEnter += new System.EventHandler(this.Item_MouseEnter);
			this.firstItem.MouseLeave += new System.EventHandler(this.Item_MouseLeave);
			this.firstItem.TextAlign   = ContentAlignment.MiddleCenter;
			this.lastItem.Name        = "lastItem";
			this.lastItem.Text        = Translator.GetLocalizedString("!strTextLastPage");
			this.lastItem.Height      = FxViewer.RowHeight - this.yLocation * 2;
			this.lastItem.BackColor   = FxViewer.Skin.GetBackColor(FxControlStyles.Selected);
			this.lastItem.ForeColor   = Color.White;
			this.lastItem.Font        = new Font(this.Font, FontStyle.Underline);
			this.lastItem.Click      += new System.EventHandler(this.lastItem_Click);
			this.lastItem.Cursor      = Cursors.Hand;
			this.lastItem.MouseEnter += new System.EventHandler(this.Item_MouseEnter);
			this.lastItem.MouseLeave += new System.EventHandler(this.Item_MouseLeave);
			this.lastItem.TextAlign   = ContentAlignment.MiddleCenter;
			this.nextItem.Name        = "nextItem";
			this.nextItem.Text        = Translator.GetLocalizedString("!strTextNextPage");
			this.nextItem.Height      = FxViewer.RowHeight - this.yLocation * 2;
			this.nextItem.BackColor   = FxViewer.Skin.GetBackColor(FxControlStyles.Selected);
			this.nextItem.ForeColor   = Color.White;
			this.nextItem.Font        = new Font(this.Font, FontStyle.Underline);
			this.nextItem.Click      += new System.EventHandler(this.nextItem_Click);
			this.nextItem.Cursor      = Cursors.Hand;
			this.nextItem.MouseEnter += new System.EventHandler(this.Item_MouseEnter);
			this.nextItem.MouseLeave += new System.EventHandler(this.Item_MouseLeave);
			this.nextItem.TextAlign   = ContentAlignment.MiddleCenter;
			this.prevItem.Name        = "prevItem";
			this.prevItem.Text        = Translator.GetLocalizedString("!strTextPrevPage");
			this.prevItem.Height      = FxViewer.RowHeight - this.yLocation * 2;
			this.prevItem.BackColor   = FxViewer.Skin.GetBackColor(FxControlStyles.Selected);
			this.prevItem.ForeColor   = Color.White;
			this.prevItem.Font        = new Font(this.Font, FontStyle.Underline);
			this.prevItem.Click      += new System.EventHandler(this.prevItem_Click);
			this.prevItem.Cursor      = Cursors.Hand;
			this.prevItem.MouseEnter += new System.EventHandler(this.Item_MouseEnter);
			this.prevItem.MouseLeave += new System.EventHandler(this.Item_MouseLeave);
			this.prevItem.TextAlign   = ContentAlignment.MiddleCenter;
			this.Controls.Add(this.firstItem);
			this.Controls.Add(this.lastItem);
			this.Controls.Add(this.nextItem);
			this.Controls.Add(this.prevItem);
			this.Name = "FxListPageController";
			this.Size = new Size(20, 20);
			this.ResumeLayout(false);
		}
		#endregion
		#region Design vars
		private Label firstItem, lastItem, nextItem, prevItem;
		/// <summary>
		/// Top offset for both the labels and the painted string.
		/// </summary>
		private int   yLocation = 3;
		private int   numItems;
		private int   itemsPerPage;
		private int   currentPage;
		private int   specialItemsFirstPage;
		#endregion
		#region Properties
		/// <summary>
		/// Defines the number of items that the control manages.
		/// </summary>
		internal int NumItems
		{	get  { return this.numItems; }
			// Refreshes only when the value actually changes.
			set
			{	if (this.numItems != value)
				{	this.numItems = value;
					this.RefreshButtons();
			}	}
		}
		/// <summary>
		/// Defines the number of items that will be shown per page.
		/// </summary>
		internal int ItemsPerPage
		{	get  { return this.itemsPerPage; }
			set
			{	if (this.itemsPerPage != value)
				{	this.itemsPerPage = value;
					this.RefreshButtons();
			}	}
		}
		/// <summary>
		/// Defines the number of the page that is currently shown. 0 
		/// is the first page.
		/// </summary>
		internal int CurrentPage
		{	get  { return this.currentPage; }
			set
			{	if (this.currentPage != value)
				{	this.currentPage = value;
					// Any page change leaves special first-page mode before the event fires and
					// the labels refresh.
					this.SpecialItemsFirstPage = 0;
					if (this.CurrentPageChanged != null)
					{	this.CurrentPageChanged(this, System.EventArgs.Empty);
					}
					this.RefreshButtons();
			}	}
		}
		/// <summary>
		/// Defines the number of the first of the last items when we have a special page.
		/// </summary>
		internal int SpecialItemsFirstPage
		{	get  { return this.specialItemsFirstPage; }
			set
			{	if (this.specialItemsFirstPage != value)
				{	if (value == 0)
					{	// This means to return the controller to a normal page...
						this.specialItemsFirstPage = 0;
					}
					else if (this.currentPage == 0)
					{	// We don't admit setting this if we are not on the first page...
						// On entering special mode the passed value is not stored: 1 selects
						// itemsPerPage + 1 and any other nonzero value selects itemsPerPage - 1.
						// For example, with 10 per page and 25 items, passing 1 makes EndItem 11.
						// When already special, the value is stored as given.
						if (this.specialItemsFirstPage == 0)
						{	if (this.itemsPerPage <= this.numItems)
							{	this.specialItemsFirstPage = value == 1 ? this.itemsPerPage + 1 : this.itemsPerPage - 1;
							}
						}
						else
						{	this.specialItemsFirstPage = value;
							if (this.specialItemsFirstPage == 0
								&& this.numItems > 0
								&& this.CurrentPageChanged != null)
							{	this.CurrentPageChanged(this, System.EventArgs.Empty);
								this.RefreshButtons();
							}
						}
					}
					this.RefreshButtons();
			}	}
		}
		#endregion
		#region Events
		public event System.EventHandler CurrentPageChanged;
		#endregion
		#region Protected methods
		/// <summary>
		/// Just refresh the displayed labels...
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnResize(System.EventArgs e)
		{	this.RecalculatePageString();
			LocateLabels();
			base.OnResize(e);
		}
		private void LocateLabels()
		{	this.firstItem.Location = new Point(FxViewer.Separation.Width, this.yLocation);
			this.lastItem.Location  = new Point(this.Width - this.lastItem.Width - FxViewer.Separation.Width, this.yLocation);
			// Centers the previous label in the gap between the first label's right edge and the
			// string's start. The next label is centered in the gap between the string's end and
			// the last label.
			this.prevItem.Location  = new Point((this.strToPaintX - this.firstItem.Right - this.prevItem.Width) / 2 + this.firstItem.Right + FxViewer.Separation.Width, this.yLocation);
			this.nextItem.Location  = new Point((this.lastItem.Left - (this.strToPaintX + this.strToPaintLen) - this.nextItem.Width) / 2 
				+ this.strToPaintX + this.strToPaintLen + FxViewer.Separation.Width, this.yLocation);
		}
		private string strToPaint = "";
		private int    strToPaintX, strToPaintLen;
		private void RecalculatePageString()
		{	this.strToPaint = this.StartItem + " - " + this.EndItem + " " + Translator.GetLocalizedString("!strTextPageSeparator") + " " + this.numItems;
			using (Graphics g = FxViewer.GetGraphics(this))
			{	bool p = false;
				int w =        (int) g.MeasureString(this.strToPaint, this.Font).Width + 1;
				// Centers the string horizontally. For example, a width of 300 and a measured
				// width of 100.4 give (300 - 100 + 1) / 2 = 100.
				int l = (Width - (int) g.MeasureString(this.strToPaint, this.Font).Width + 1) / 2;
				// Labels are relocated only if the string's width or position moved.
				if (this.strToPaintLen != w || this.strToPaintX != l)
				{	p = true;
				}
				this.strToPaintLen = w;
				this.strToPaintX   = l;
				if (p)
				{	this.LocateLabels();
			}	}
		}
		/// <summary>
		/// Gives the 1-based index of the page's first item. Page 2 at 10 per page with 25 items
		/// gives 21. With no items it gives 0.
		/// </summary>
		internal int StartItem
		{	get  { return System.Math.Min(this.numItems, this.numItems == 0 ? 0 : this.currentPage * this.itemsPerPage + 1); }
		}
		internal int EndItem
		{	get
			{	if (this.numItems != 0)
				{	if (this.specialItemsFirstPage > 0)
					{	return this.specialItemsFirstPage;
					}
					// Clips the last page to the item count. Page 2 gives min(30, 25) = 25.
					if (this.itemsPerPage <= this.numItems)
					{	return (this.StartItem + this.itemsPerPage - 1 > this.numItems ? this.numItems : this.StartItem + this.itemsPerPage - 1);
					}
					return this.numItems;
				}
				return 0;
		}	}
		private void CheckLabelsWidth()
		{	bool p = false;
			using (Graphics g = FxViewer.GetGraphics(this))
			{	foreach (Control c in this.Controls)
				{	Label l = c as Label;
					if (l != null)
					{	int w = l.Width;
						// The width is measured with the control's font, plus the separation
						// padding.
						l.Width = (int) g.MeasureString(l.Text, this.Font).Width + FxViewer.Separation.Width;
						if (w != l.Width)
						{	p = true;
			}	}	}	}
			if (p)
			{	this.LocateLabels();
		}	}
		protected override void OnVisibleChanged(System.EventArgs e)
		{	if (this.Visible)
			{	this.RecalculatePageString();
				this.CheckLabelsWidth();
				// The setters skip refreshing while hidden, so this catches up on changes made
				// during that time.
				this.RefreshButtons();
			}
			base.OnVisibleChanged(e);
		}
		private void RefreshButtons()
		{	if (this.Visible)
			{	this.firstItem.Enabled = this.numItems > this.itemsPerPage && this.currentPage > 0;
				this.prevItem.Enabled  = this.firstItem.Enabled;
				// The last page index is (numItems - 1) / itemsPerPage, so 25 items at 10 per page
				// give 2. Last and next are enabled only when there is more than one page and the
				// current page is before that index.
				this.lastItem.Enabled  = this.numItems > this.itemsPerPage && this.currentPage < (this.numItems - 1) / this.itemsPerPage;
				this.nextItem.Enabled  = this.lastItem.Enabled;
				this.RecalculatePageString();
				this.Invalidate();
		}	}
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{	e.Graphics.DrawString(this.strToPaint, this.Font, Brushes.White, new Point(this.strToPaintX, this.yLocation));
			base.OnPaint(e);
		}
		#endregion
		#region Private methods for 'buttons' settings
		private void firstItem_Click(object sender, System.EventArgs e)
		{	this.CurrentPage = 0;
		}
		private void nextItem_Click(object sender, System.EventArgs e)
		{	this.CurrentPage += 1;
		}
		private void prevItem_Click(object sender, System.EventArgs e)
		{	this.CurrentPage -= 1;
		}
		private void lastItem_Click(object sender, System.EventArgs e)
		{	this.CurrentPage = (this.numItems - 1) / this.itemsPerPage;
		}
		private void Item_MouseEnter(object sender, System.EventArgs e)
		{	Control c = sender as Control;
			if (c != null)
			{	c.ForeColor = FxViewer.Skin.GetForeColor(FxControlStyles.Selected | FxControlStyles.Hot);
		}	}
		private void Item_MouseLeave(object sender, System.EventArgs e)
		{	Control c = sender as Control;
			if (c != null)
			{	c.ForeColor = Color.White;
		}	}
		#endregion
	}
	#endregion
}
