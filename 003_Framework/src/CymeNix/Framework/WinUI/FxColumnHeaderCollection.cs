using System;
using System.Collections;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	///<summary>
	/// Collection of FxColumnHeader into the list of BelviTra
	///</summary>
	public class FxColumnHeaderCollection : ArrayList
	{		
		/// <summary>
		/// Occures when column added to collection
		/// </summary>
		public event EventHandler AddColumn;

		/// <summary>
		/// Ocures when column removed from collection
		/// </summary>
		public event EventHandler RemoveColumn;

		/// <summary>
		/// Adds a column to the end of the collection
		/// </summary>
		/// <param name="value">The <see cref="FxColumnHeader"/> to add.</param>
		/// <returns>The index of the added column, or 0 if nothing was added</returns>
		public override int Add(object value)
		{
			// Values that are not FxColumnHeader are ignored. They return 0, which is the same as
			// the index of the first item.
			int returnValue = 0;
			FxColumnHeader columnHeader = value as FxColumnHeader;
			if(columnHeader != null)
			{
				// Only a negative Index is replaced by Count. A preset Index is kept, so Index can
				// differ from the position in the list.
				if(columnHeader.Index < 0)
				{
					columnHeader.Index = Count;
				}
				int oldCount = Count;
				returnValue = base.Add(columnHeader);
				if(AddColumn != null && oldCount != Count)
				{
					AddColumn(columnHeader, EventArgs.Empty);
				}
			}
			return returnValue;
		}
		
		/// <summary>
		/// Adds an array of columns to the end of the collection
		/// </summary>
		/// <param name="c">An array of <see cref="FxColumnHeader"/> objects to add to the collection.</param>
		public override void AddRange(ICollection c)
		{			
			// Each item goes through Add, so it gets an index and an AddColumn event; values that
			// are not headers are skipped.
			foreach(object value in c)
			{
				Add(value);
			}
		}

		/// <summary>
		/// Adds new columns to the current list
		/// </summary>
		/// <param name="text">Text of column header</param>
		/// <param name="width">Width of column</param>
		/// <param name="align">Text align</param>
		public int Add(string text, int width, HorizontalAlignment align)
		{
			FxColumnHeader header = new FxColumnHeader();
			header.Text = text;
			header.Width = width;
			header.TextAlign = align;
			Add(header);
			// Always returns 0, whatever position the column gets.
			return 0;
		}

		/// <summary>
		/// Inserts an item to the collection at the specified location.
		/// </summary>
		/// <param name="index">The zero-based index indicating the location of the new column. </param>
		/// <param name="value">The column to insert.</param>
		public override void Insert(int index, object value)
		{
			FxColumnHeader columnHeader = value as FxColumnHeader;
			if(columnHeader != null)
			{
				if(columnHeader.Index < 0)
				{
					// The header gets Count as its Index, not the insert position. The indexer
					// looks columns up by Index.
					columnHeader.Index = Count;
				}
				int oldCount = Count;
				base.Insert(index, value);
				if(AddColumn != null && oldCount != Count)
				{
					AddColumn(value, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Removes a column from the collection
		/// </summary>
		/// <param name="obj">The column to remove.</param>
		public override void Remove(object obj)
		{
			int oldCount = Count;
			base.Remove(obj);
			if(RemoveColumn != null && oldCount != Count)
			{
				RemoveColumn(obj, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		public override void Clear()
		{
			// RemoveColumn is raised for every header before the list is emptied, so handlers
			// still find the headers in the collection.
			foreach(FxColumnHeader header in this)
			{
				if(RemoveColumn != null)
				{
					RemoveColumn(header, EventArgs.Empty);
				}
			}
			base.Clear();
		}

		///<summary>
		/// Returns the column associated with the specified index
		///</summary>
		public FxColumnHeader this[int index]
		{
			// Matches on the Index property, not the list position. The first match wins, and the
			// result is null when no header has that Index.
			get
			{
				FxColumnHeader column = null;
				foreach(FxColumnHeader columnHeader in this)
				{
					if(columnHeader.Index == index)
					{
						column = columnHeader;
						break;
					}
				}
				return column;
			}
		}
	}
}
