/*
 * Lets callers set a page file name and ask for print or export, raising events and leaving the
 * work to subscribers. FileNameChanged fires only when the new name differs from the current one,
 * compared by string value.
 */
using System;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.UI
{
    public class SpvWebPage
    {
        string fileName;
        public string FileName
        {
            get { return fileName; }
            set
            {
                if (fileName != value)
                {
                    fileName = value;
                    if (FileNameChanged != null)
                        FileNameChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler FileNameChanged;

        public void PrintWebPage()
        {
            if (PrintRequested != null)
                PrintRequested(this, EventArgs.Empty);
        }
        public event EventHandler PrintRequested;

        public void ExportWebPage()
        {
            if (ExportRequested != null)
                ExportRequested(this, EventArgs.Empty);
        }
        public event EventHandler ExportRequested;
    }
}
