using System;
using System.Collections;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.Objects;

namespace CymeNix.Supervisor.WinUI
{
    /// <summary> 
    /// Summary description for SpvStringComparer.
    /// </summary> 
    class SpvStringComparer : IComparer
    {
        /* 
        * The column number controls which column is being compared: 0 is the first column 
        * The ascending flag controls whether it is an ascending (true) or descending (false) sort 
        */
        private int columnIndex;
        public int ColumnIndex
        {
            get { return columnIndex; }
            set { columnIndex = value; }
        }
        private bool ascending = true;

        public bool Ascending
        {
            get { return ascending; }
            set { ascending = value; }
        }

        // This implementation checks which column is being sorted and does a string comparison
        public int Compare(object x, object y)
        {
            // Both items must be FxListViewItem, and columnIndex must be a valid subitem index for
            // each, or this throws.
            string col1 = ((FxListViewItem)x).SubItems[columnIndex].Text;
            string col2 = ((FxListViewItem)y).SubItems[columnIndex].Text;

            // Culture-sensitive comparison, kept as the result for every column except 4, which
            // replaces it with the date ordering.
            int result = String.Compare(col1, col2);

            //In the case of the column created for the data, we are not sorting with a string but a date.
            if (columnIndex == 4)
            {
                DateTime tempDate1 = FxStringOperation.ConvertStringdateFormatToDatetime(col1, "dd/MM/yyyy", true);
                DateTime tempDate2 = FxStringOperation.ConvertStringdateFormatToDatetime(col2, "dd/MM/yyyy", true);
                // The greater-than test runs first, so a later time on the same day still returns
                // 1; only otherwise does an equal short date string give 0, and anything else
                // gives -1.
                if (tempDate1 > tempDate2)
                    result = 1;
                else
                    if (tempDate1.ToShortDateString() == tempDate2.ToShortDateString())
                        result = 0;
                    else
                        result = -1;
            }

            // Flips the sign so descending order reverses whichever result was chosen above.
            if (!ascending)
                result = -result; //Swap

            return result;
        }

    }//end class SpvStringComparer
}
