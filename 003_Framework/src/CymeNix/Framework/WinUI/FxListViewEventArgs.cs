using System;
using System.Windows.Forms;
using CymeNix.Framework;

namespace CymeNix.Framework.WinUI
{
	///<summary>
	/// Column event argument class to FxListView
	///</summary>
	public class FxListViewEventArgs : EventArgs
	{		
		private int columnIndex;
		private bool specialSize;
	
		///<summary>
		/// Column index for raised event
		///</summary>
		public int ColumnIndex
		{
			get{
				return columnIndex;
			}
		}

		///<summary>
		/// Flag that indicates special size of list
		///</summary>
		public bool SpecialSize
		{
			get{
				return specialSize;
			}
		}
		///<summary>
		/// Constructor
		///</summary>
		public FxListViewEventArgs(int columnIndex, bool specialSize)
		{
			this.columnIndex = columnIndex;
			this.specialSize = specialSize;
		}
	}	
}
