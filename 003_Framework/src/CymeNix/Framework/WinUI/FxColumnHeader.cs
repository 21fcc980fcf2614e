using CymeNix.Framework;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CymeNix.Framework.WinUI
{
	///<summary>
	/// FxColumnHeader class (very similar as framework's ColumnHeader)
	///</summary>
	public class FxColumnHeader
	{		
		#region properties

		///<summary>
		/// Flag that indicates is mouse over label
		///</summary>
		public bool IsMouseOver
		{
			get
			{
				return isMouseOver;
			}
			set
			{
				isMouseOver = value;
			}
		}

		///<summary>
		/// Flag that indicates was a label clicked
		///</summary>
		public bool IsClicked
		{
			get
			{
				return isClicked;
			}
			set
			{
				isClicked = value;
			}
		}

		///<summary>
		/// Current label index
		///</summary>
		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}

		///<summary>
		/// Flag that indicates list was filtered
		///</summary>
		public bool Filtered
		{
			get
			{
				return filtered;
			}
			set
			{
				filtered = value;
			}
		}

		///<summary>
		/// Maximal width of current label
		///</summary>
		public int MaxWidth
		{
			get
			{
				return maxWidth;
			}
			set
			{
				maxWidth = value;
			}
		}

		///<summary>
		/// Current width of label
		///</summary>
		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				if(width != value)
				{
					// A MaxWidth of zero or less means no limit. With MaxWidth 100, setting 150
					// stores 100. The change check uses the requested value, so setting 150 again
					// still raises the event.
					width = (maxWidth > 0) ? Math.Min(value, maxWidth) : value;
					if(FxColumnHeaderWidthChanged != null)
					{
						FxColumnHeaderWidthChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		///<summary>
		/// Header text width on the specified Graphics and a text font
		///</summary>
		///<param name="g">Graphics</param>
		///<param name="font">Font</param>
		///<returns>Width of the header text</returns>
		public int HeaderWidth(Graphics g, Font font)
		{
			int tmpHeaderWidth = 0;
			// A negative headerWidth means no measured value. The +1 makes up for truncating the
			// measured float. After that, the cached value is returned until Text changes,
			// whatever Graphics or font is passed.
			if(headerWidth < 0)
			{
				tmpHeaderWidth = (int)g.MeasureString(Text, font).Width + 1;
			}
			else
			{
				tmpHeaderWidth = headerWidth;
			}
			headerWidth = tmpHeaderWidth;
			return tmpHeaderWidth;
		}

		///<summary>
		/// Label text
		///</summary>
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				if(text != value)
				{
					text = value;
					// Clears the cached width so the next HeaderWidth call measures again.
					headerWidth = -1;
				}
			}
		}

		///<summary>
		/// Text align
		///</summary>
		public HorizontalAlignment TextAlign
		{
			get
			{
				return textAlign;
			}
			set
			{
				textAlign = value;
			}
		}

		///<summary>
		/// Column header tag
		///</summary>
		public object Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		#endregion

		#region event

		///<summary>
		/// This event occures when the FxColumnHeader width was changed
		///</summary>
		public event EventHandler FxColumnHeaderWidthChanged;

		#endregion


		/// <summary>
		/// -1 means no index yet; the collection assigns one when the header is added.
		/// </summary>
		private int index = -1;
		private int headerWidth = -1;
		private string text = string.Empty;
		private bool isMouseOver;
		private bool isClicked;
		private bool filtered;
		private int maxWidth;
		private int width;
		private HorizontalAlignment textAlign;
		private object tag;
	}
}
