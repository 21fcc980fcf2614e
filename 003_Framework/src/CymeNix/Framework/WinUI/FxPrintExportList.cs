/*
 * Prints or exports an FxListView's contents, optionally preceded by caller-supplied header lines.
 * Export writes a semicolon-separated text file with quoting, from the columns that have a
 * positive width and some non-blank text. Print hooks two FxPrintControl events:
 * BeforePrintDocument resets the paging state and marks which columns to show, and the per-page
 * handler measures column widths and row heights once, then draws a header and as many rows as
 * fit. Columns that do not fit across the page width are split into groups, and the full list of
 * rows is printed once for each group, page after page. Paging relies on fields that persist
 * between page callbacks.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using CymeNix.Framework.WinUI;

#endregion

namespace CymeNix.Framework.WinUI
{
    /// <summary>
    /// Prints or exports a listview.
    ///	Default implementation prints only visible items and columns.
    ///	A column is visible is width is != 0;
    ///	An item is visisble if it has less columns whose text are different from string.Empty than the maximum columns inside view
    /// </summary>
    public class FxPrintExportList
    {
        /// <summary>
        /// Optional lines written before the content in both output forms; null or empty means no
        /// preamble and no blank separator line.
        /// </summary>
        private List<string> firstLines;
        /// <summary>
        /// This is the constructor used if the user wants to customize the first lines.
        /// </summary>
        /// <param name="lvwObjects">The listview to print/export</param>
        /// <param name="topLevelControl">The top level control for dialog position.</param>
        /// <param name="firstLines">Strings to write inside the first lines</param>
        public FxPrintExportList(FxListView lvwObjects, Control topLevelControl, List<string> firstLines): this(lvwObjects, topLevelControl)
        {
            this.firstLines = firstLines;
        }

        /// <summary>
        /// The list being printed or exported; when it is null, Print and Export do nothing.
        /// </summary>
        private FxListView lvwObjects;
        private Control topLevelControl;

        /// <summary>
        /// This is the constructor used when the user wants to have automatic generation of first lines (default implementation).
        /// </summary>
        /// <param name="lvwObjects">The listview to print/export</param>
        /// <param name="topLevelControl">The top level control for dialog position.</param>
        public FxPrintExportList(FxListView lvwObjects, Control topLevelControl)
        {
            this.lvwObjects = lvwObjects;
            this.topLevelControl = topLevelControl;
        }

        #region Get Visible Columns
        /// <summary>
        /// Gets the visible columns in the listview for being printed or exported.
        /// </summary>
        /// <returns>a sorted array with the column the same way it is represented on the screen</returns>
        private System.Collections.ArrayList GetPrintExportVisibleColumns()
        {
            // Stays null when there is no list; otherwise it keeps the columns in their Columns
            // collection order.
            System.Collections.ArrayList columns = null;
            if (this.lvwObjects != null)
            {
                columns = new System.Collections.ArrayList();
                // we must take away columns with a visisble Width that are emty
                foreach (FxColumnHeader column in this.lvwObjects.Columns)
                {
                    // Zero-width columns count as hidden and are never exported.
                    if (column.Width > 0)
                    {
                        bool columnIsEmpty = false;
                        foreach (FxListViewItem item in this.lvwObjects.Items)
                        {
                            // The flag becomes true as soon as one item has non-whitespace text in
                            // this column, and only then is the column added, so columns that are
                            // blank in every row are left out.
                            if (item.SubItems[column.Index].Text.Trim().Length > 0)
                            {
                                columnIsEmpty = true;
                                break;
                            }
                        }
                        // Add this column
                        if (columnIsEmpty)
                            columns.Add(column);
                    }
                }
            }
            return columns;
        }
        #endregion

        #region Public Methodes
        /// <summary>
        // Print the list view content, using the Framework interface PrintControl
        /// </summary>
        public void Print()
        {
            if (this.lvwObjects != null)
            {
                // The handlers run while PrintDocument executes, and the print control is disposed
                // when printing returns.
                using (FxPrintControl printControl = new FxPrintControl(this.topLevelControl))
                {
                    //Attach events
                    printControl.BeforePrintDocument += new PrintEventHandler(this.printControl_BeforePrintDocument);
                    printControl.BeginPrintDocument += new PrintPageEventHandler(this.printControl_BeginPrintDocument);
                    printControl.PrintDocument();
                }
            }
        }

        /// <summary>
        /// Export the list view content, using the Framework interface ExportDlg
        /// </summary>
        public void Export()
        {            
            if (this.lvwObjects != null)
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.AddExtension = true;
                    dialog.CheckFileExists = false;
                    dialog.CheckPathExists = true;
                    dialog.CreatePrompt = false;
                    dialog.DefaultExt = "csv";
                    dialog.DereferenceLinks = true;
                    // The filter and title come from localized resources, and the default
                    // extension is csv.
                    dialog.Filter = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralExportFilter");
                    dialog.FilterIndex = 1;
                    dialog.InitialDirectory = FxFramework.Framework.OpenSaveDialogPath;
                    dialog.OverwritePrompt = true;
                    dialog.RestoreDirectory = true;
                    dialog.ShowHelp = false;
                    dialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralExportTitle");
                    dialog.ValidateNames = true;
                    // The dialog is shown over topLevelControl; if it is cancelled, no file is
                    // created.
                    if (dialog.ShowDialog(this.topLevelControl) == DialogResult.OK)
                    {
                        // Stores the chosen folder so that the next open or save dialog starts
                        // there.
                        FxFramework.Framework.OpenSaveDialogPath = Path.GetDirectoryName(dialog.FileName);
                        using (FileStream file = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // FileMode.Create truncates an existing file, which the dialog
                            // confirms through OverwritePrompt; text is written in the system
                            // default ANSI encoding.
                            using (TextWriter textWriter = new StreamWriter(file, Encoding.Default))
                            {
                                // Prepare the columns informations
                                System.Collections.ArrayList columns = this.GetPrintExportVisibleColumns();

                                // Iterate by lines
                                bool firstItem = true;

                                #region Print the first lines
                                // Firstly : We provide the first lines (ie a comment about the content)
                                if (this.firstLines != null && this.firstLines.Count > 0)
                                {
                                    // Each preamble line is written as-is, with no quoting,
                                    // followed by one empty line.
                                    foreach (string line in this.firstLines)
                                    {
                                        textWriter.WriteLine(line);
                                    }
                                    // Separates the preamble from the header row.
                                    textWriter.WriteLine("");
                                }
                                #endregion

                                #region Print the columns headers
                                // Next : The columns headers 
                                string text;
                                bool containsSeparator;
                                bool containsQuote;
                                // The firstItem flag writes a ';' before every field except the
                                // first.
                                foreach (FxColumnHeader column in columns)
                                {
                                    if (firstItem)
                                        // For the first element don't print separator
                                        firstItem = false;
                                    else
                                        // separator
                                        textWriter.Write(';');
                                    // Process the column header text
                                    text = column.Text;
                                    // Semicolons are the field separator, so a header containing
                                    // one must be quoted.
                                    containsSeparator = text.IndexOf(';') >= 0;
                                    containsQuote = text.IndexOf('"') >= 0;
                                    // Quotes are doubled before wrapping, so Size "L";x becomes
                                    // "Size ""L"";x".
                                    if (containsQuote)
                                        text = text.Replace("\"", "\"\"");
                                    if (containsSeparator || containsQuote)
                                        text = '"' + text + '"';
                                    textWriter.Write(text);
                                }
                                // firstItem is still true only when no column was written, in
                                // which case no header line is ended.
                                if (!firstItem)
                                    // End of the header line
                                    textWriter.WriteLine();
                                #endregion

                                #region Print the content
                                // Next : We print all the visible items, visible columns.
                                foreach (FxListViewItem item in this.lvwObjects.Items)
                                {
                                    // Iterate by columns
                                    firstItem = true;

                                    // Cells follow the same column list and order as the header
                                    // row.
                                    foreach (FxColumnHeader column in columns)
                                    {
                                        if (firstItem)
                                            // For the first element don't print separator
                                            firstItem = false;
                                        else
                                            // separator
                                            textWriter.Write(';');
                                        // Process the header text
                                        text = item.SubItems[column.Index].Text;
                                        containsSeparator = text.IndexOf(';') >= 0;
                                        containsQuote = text.IndexOf('"') >= 0;
                                        if (containsQuote)
                                            text = text.Replace("\"", "\"\"");
                                        // Quoting happens before the empty check, so an empty cell
                                        // is not quoted and is written as a single space.
                                        if (containsSeparator || containsQuote)
                                            text = '"' + text + '"';
                                        // An empty or null cell is written as a single space, so
                                        // no field is ever empty.
                                        if (string.IsNullOrEmpty(text))
                                            text = " ";
                                        // Line breaks are replaced after quoting, so each item
                                        // stays on one physical line of the file.
                                        text = text.Replace("\r", " ");
                                        text = text.Replace("\n", " ");
                                        textWriter.Write(text);
                                    }
                                    // Rows with no columns write nothing, not even a line break.
                                    if (!firstItem)
                                        // End of the header line
                                        textWriter.WriteLine();
                                }
                                #endregion

                            }
                        }
                    }

                }
            }
        }
        #endregion

        #region Printing
        /// <summary>
        /// State for the per-page handler, set up again in BeforePrintDocument: showColumn marks
        /// printable columns, lastItemPrinted is the next row to print, currentPieceOfPage selects
        /// the column group, columnsPerPage holds those groups, lastYPosition is the next row's top
        /// and itemsHeight holds each row's printed height.
        /// </summary>
        private List<bool> showColumn;
        private int lastItemPrinted;
        /// <summary>
        /// The widest a column may be printed, in page units; longer text makes the row taller
        /// instead of the column wider.
        /// </summary>
        private int maxItemWidth = 300;
        private int[] columnsWidth;
        private int currentPieceOfPage;
        private FxColumnHeaderCollection[] columnsPerPage;
        private int lastYPosition;
        private Dictionary<FxListViewItem, int> itemsHeight;

        /// <summary>
        /// Print lvwObjets
        /// </summary>
        private void printControl_BeforePrintDocument(object sender, PrintEventArgs e)
        {
            // Resetting these fields lets the same object print again; columnsWidth set to null
            // makes the first page recompute the widths.
            this.showColumn = new List<bool>();
            this.lastItemPrinted = 0;
            this.columnsWidth = null;
            this.currentPieceOfPage = 0;
            this.lastYPosition = 0;
            // SelectColumns calcultate wich columns will be showed because for all item, a column is empty.
            this.SelectColumns();
            //Create a dictionary for storing the height of items
            this.itemsHeight = new Dictionary<FxListViewItem, int>();
            
        }

        private void printControl_BeginPrintDocument(object sender, PrintPageEventArgs e)
        {
            // An empty list prints nothing and leaves HasMorePages false, so the job has a single
            // blank page.
            if (this.lvwObjects != null && this.lvwObjects.Items.Count > 0)
            {
                Brush foreColorBrush = FxViewer.Skin.GetBrush(Color.FromKnownColor(KnownColor.ControlText));
                // Use a StringFormat class to print in the best condition words and numbers
                using (StringFormat sf = new StringFormat())
                using (Pen linePen = new Pen(Color.Gray))
                {
                    // Set Format Style for strings
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = StringAlignment.Near;
                    sf.Trimming = StringTrimming.EllipsisCharacter;
                    sf.FormatFlags |= StringFormatFlags.NoWrap;
                    // Clipped text is lost in Mono's printing (PostScript): the cells are wide enough
                    sf.FormatFlags |= StringFormatFlags.NoClip;
                    // Some local variables
                    Graphics g = e.Graphics;
                    // Uses the list's on-screen page unit so that text measured here matches its
                    // display size.
                    g.PageUnit = this.lvwObjects.CreateGraphics().PageUnit;
                    int x0 = e.MarginBounds.Left;
                    int y0 = e.MarginBounds.Top;

                    #region Best Widths Calcul
                    int widthMax = e.MarginBounds.Right - e.MarginBounds.Left;
                    int w = 0;
                    int rowHeight = this.lvwObjects.RowHeight;

                    // Column widths, row heights and column groups are computed only on the first
                    // page and reused on later ones.
                    if (this.columnsWidth == null)
                    {
                        this.RecalculateColumns(g, widthMax, rowHeight);
                    }
                    #endregion

                    #region Print first lines
                    // All three counters are zero only on the very first page, so the preamble is
                    // printed once, above the first column group.
                    if (this.lastItemPrinted == 0 && this.currentPieceOfPage == 0 && this.lastYPosition == 0
                        && this.firstLines != null && this.firstLines.Count > 0)
                    {
                        foreach (string line in this.firstLines)
                        {
                            // Print line
                            g.DrawString(line, this.lvwObjects.Font, foreColorBrush, x0 + w, y0);

                            // Prepare next ligne
                            y0 += FxViewer.RowHeight;
                        }
                        // Moves down one extra row to leave a blank line after the preamble.
                        y0 += FxViewer.RowHeight; // One empty line
                    }
                    #endregion

                    #region Print header
                    // Only the columns of the current group are printed, left to right, starting
                    // at the left margin.
                    foreach (FxColumnHeader header in this.columnsPerPage[this.currentPieceOfPage])
                    {
                        Rectangle r = new Rectangle(x0 + w, y0, this.columnsWidth[header.Index], rowHeight);
                        g.FillRectangle(FxViewer.Skin.GetBrush(Color.FromKnownColor(KnownColor.Control)), r);
                        g.DrawRectangle(linePen, r);
                        g.DrawString(header.Text, this.lvwObjects.Font, foreColorBrush, r, sf);
                        // Increment x position
                        w += r.Width;
                        // The rows start directly under the header; this also resets the vertical
                        // position at the top of each new page.
                        this.lastYPosition = y0 + rowHeight;
                    }
                    #endregion
                    #region Print Items
                    int itemCount = 0;
                    // Resumes after the last row printed on the previous page of the same column
                    // group.
                    for (int i = this.lastItemPrinted; i < this.lvwObjects.Items.Count; i++)
                    {
                        FxListViewItem item = this.lvwObjects.Items[i];

                        // Re init the position
                        w = 0;

                        // Iterate other items
                        sf.FormatFlags |= StringFormatFlags.NoWrap;
                        // NoWrap is set again for every row and switched off by XOR only for rows
                        // measured taller than one line, so only long text wraps.
                        if (this.itemsHeight.ContainsKey(item))
                            if (this.itemsHeight[item] > rowHeight)
                                sf.FormatFlags ^= StringFormatFlags.NoWrap;

                        foreach (FxColumnHeader header in this.columnsPerPage[this.currentPieceOfPage])
                        {
                            // Calculate horizontal alignment
                            switch (header.TextAlign)
                            {
                                case HorizontalAlignment.Left:
                                    sf.Alignment = StringAlignment.Near;
                                    break;
                                case HorizontalAlignment.Center:
                                    sf.Alignment = StringAlignment.Center;
                                    break;
                                case HorizontalAlignment.Right:
                                    sf.Alignment = StringAlignment.Far;
                                    break;
                            }

                            // Row heights come from RecalculateColumns, so every row needs an
                            // entry in itemsHeight.
                            Rectangle r = new Rectangle(x0 + w, this.lastYPosition, this.columnsWidth[header.Index],
                                                        this.itemsHeight[item]);
                            g.DrawRectangle(linePen, r);

                            string text = item.SubItems[header.Index].Text;
                            // Line breaks are flattened to spaces unless the item is multiline.
                            if (text != null && !item.Multiline)
                            {
                                text = text.Replace("\r", " ");
                                text = text.Replace("\n", " ");
                            }
                             
                            // A cell with no text but with an image is printed as that image,
                            // centred when it fits; when it is larger, it is anchored to the
                            // top-left corner.
                            if (string.IsNullOrEmpty(text) && item.SubItems[header.Index].Image != null)
                            {
                                //show the imagein the center
                                Size imgsize = item.SubItems[header.Index].Image.Size;
                                int subItemImageLocationX = r.X;
                                // For example, a 16-pixel image in a 100-wide cell is placed at
                                // r.X + 42.
                                if ((r.Width - imgsize.Width) > 0)
                                    subItemImageLocationX = ((r.Width - imgsize.Width) / 2) + r.X;
                                int subItemImageLocationY = r.Y;
                                if ((r.Height - imgsize.Height) > 0)
                                    subItemImageLocationY = ((r.Height - imgsize.Height) / 2) + r.Y;
                                Rectangle rP = new Rectangle(new Point(subItemImageLocationX, subItemImageLocationY),
                                                             imgsize);
                                g.DrawImage(item.SubItems[header.Index].Image, rP);
                            }
                            else
                            {
                                // Print Text
                                g.DrawString(text, this.lvwObjects.Font, foreColorBrush, r, sf);
                            }
                            // Increment x position
                            w += r.Width;
                        }

                        itemCount++;
                        this.lastItemPrinted++;
                        this.lastYPosition += this.itemsHeight[item];
                        // Stops when another single-line row would reach the bottom margin and
                        // rows remain; a row taller than one line may still run past the margin.
                        if (this.lastYPosition + rowHeight >= e.MarginBounds.Bottom && i < this.lvwObjects.Items.Count - 1)
                        {
                            e.HasMorePages = true;
                            break;
                        }
                    }
                    #endregion
                    // When the last row of one column group has been printed and more groups
                    // remain, printing restarts from the first row with the next group on a new
                    // page.
                    if (this.lastItemPrinted >= this.lvwObjects.Items.Count && this.columnsPerPage.Length > this.currentPieceOfPage + 1)
                    {
                        e.HasMorePages = true;
                        this.lastItemPrinted = 0;
                        this.currentPieceOfPage++;
                    }
                }
            }
        }

        private void RecalculateColumns(Graphics g, int maxWidth, int rowHeight)
        {
            // Counts the column groups; there is always at least one, even when no columns are
            // shown.
            int pieceOfMaximumWidth = 1;
            int currentPieceOfMaximumWidth = 0;
            if (this.lvwObjects != null)
            {
                // [col.Index] = Width
                this.columnsWidth = new int[this.lvwObjects.Columns.Count];
                #region Calculate the maximum size for each column best width
                // Iterate into columns to calculate the max width in pixels of texts
                foreach (FxColumnHeader column in this.lvwObjects.Columns)
                {
                    // Only columns chosen by SelectColumns get a width and affect row heights; the
                    // others keep a width of 0.
                    if (this.showColumn[column.Index])
                    {
                        // The header text sets the starting width, plus one pixel.
                        this.columnsWidth[column.Index] = (int)(g.MeasureString(column.Text, this.lvwObjects.Font).Width) + 1;
                        foreach (FxListViewItem item in this.lvwObjects.Items)
                        {
                            int width = (int)g.MeasureString(item.SubItems[column.Index].Text, this.lvwObjects.Font).Width;
                            // widthNoLimit is the running maximum of the header and all cells so
                            // far; the stored width is that maximum capped at maxItemWidth.
                            int widthNoLimit = Math.Max(this.columnsWidth[column.Index], width + 1);
                            bool isUnderMaximumUnlimitedWidth = true;

                            // When this cell is narrower than the cap but the running maximum
                            // already reaches it, the overflow comes from an earlier cell or the
                            // header, so this cell does not make the row taller.
                            if (width < this.maxItemWidth && widthNoLimit >= this.maxItemWidth)
                                isUnderMaximumUnlimitedWidth = false;

                            // Limit to maxWidth pixel for a column
                            this.columnsWidth[column.Index] = Math.Min(widthNoLimit,this.maxItemWidth);

                            //Calculate the maximum witdh for the item
                            if (this.itemsHeight.ContainsKey(item))
                            {
                                // A cell of 650 gives widthNoLimit 651 and a height of (651 / 300
                                // + 1) = 3 rows; a row's height only grows across columns.
                                int newHeight = (widthNoLimit / this.maxItemWidth + 1) * rowHeight;
                                if (this.itemsHeight[item] < newHeight)
                                {
                                    if (isUnderMaximumUnlimitedWidth)
                                        this.itemsHeight[item] = newHeight;

                                }
                            }
                            else
                            {
                                // A row's first entry is one row high unless this cell's running
                                // maximum passes the cap.
                                if (widthNoLimit > this.maxItemWidth && isUnderMaximumUnlimitedWidth)
                                {
                                    this.itemsHeight.Add(item, (widthNoLimit / this.maxItemWidth + 1) * rowHeight);
                                }
                                else
                                    this.itemsHeight.Add(item, rowHeight);


                            }
                        }


                        // Greedy split: a column that would push the running width over the
                        // printable width starts a new group. With a width of 600 and columns of
                        // 300, 250 and 200, the groups are {300, 250} and {200}.
                        if (currentPieceOfMaximumWidth + this.columnsWidth[column.Index] > maxWidth)
                        {
                            //Cut myself in pieces depending on the witdh of all columns
                            pieceOfMaximumWidth++;
                            currentPieceOfMaximumWidth = 0;
                        }
                        currentPieceOfMaximumWidth += this.columnsWidth[column.Index];

                    }
                }
                #endregion
                // One collection per counted group, filled by repeating the same greedy pass so
                // that the two counts agree.
                this.columnsPerPage = new FxColumnHeaderCollection[pieceOfMaximumWidth];
                for (int i = 0; i < pieceOfMaximumWidth; i++)
                {
                    columnsPerPage[i] = new FxColumnHeaderCollection();
                }
                //This sets the columns in columnsPerPage[i]
                int count = 0;
                currentPieceOfMaximumWidth = 0;
                // Columns keep their collection order within and across groups.
                foreach (FxColumnHeader column in this.lvwObjects.Columns)
                {
                    if (this.showColumn[column.Index])
                    {
                        if (currentPieceOfMaximumWidth + this.columnsWidth[column.Index] > maxWidth)
                        {
                            //Cut myself in pieces depending on the witdh of all columns
                            count++;
                            currentPieceOfMaximumWidth = 0;
                        }
                        currentPieceOfMaximumWidth += this.columnsWidth[column.Index];

                        this.columnsPerPage[count].Add(column);
                    }
                }
            }
        }
        #endregion

        #region Show Empty columns after updating
        /// <summary>
        /// Show only columns that have something in them
        /// </summary>
        private void SelectColumns()
        {
            // A column is marked printable when it has a positive width and at least one item with
            // text or an image in it.
            this.showColumn.Clear();

            if (this.lvwObjects != null)
            {
                this.showColumn = new List<bool>();
                // Fill "false" in all columns
                this.showColumn.AddRange(new bool[this.lvwObjects.Columns.Count]);
                // Iterate by column
                foreach (FxListViewItem item in this.lvwObjects.Items)
                {
                    // exit stays true only when every column is already marked, so the scan over
                    // the remaining items can stop early; any unmarked column, including a
                    // zero-width one, keeps the scan going.
                    bool exit = true;
                    for (int i = 0; i < this.showColumn.Count; i++)
                    {
                        // Columns already marked, or with zero width, are not checked again.
                        if (!this.showColumn[i] && this.lvwObjects.Columns[i].Width > 0)
                        {
                            if (!String.IsNullOrEmpty(item.SubItems[i].Text) || item.SubItems[i].Image != null)
                            {
                                this.showColumn[i] = true;
                                continue;
                            }
                        }
                        if (!this.showColumn[i])
                            exit = false;
                    }
                    // Stops scanning the remaining items once all columns are marked.
                    if (exit) break;
                }
            }
        }
        #endregion
    }
}
