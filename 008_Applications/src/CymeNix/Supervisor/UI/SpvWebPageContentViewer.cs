/*
 * Shows an HTML page file, taken from an SpvWebPage value, in an embedded WebBrowser, and paints a
 * localized message when no browser is hosted. Setting Value moves the FileNameChanged,
 * PrintRequested and ExportRequested subscriptions from the old page to the new one and then
 * reloads. Loading always goes through control_FileNameChanged, which also runs on load and
 * whenever the control becomes visible. The browser is created on the first load that happens
 * while the control is visible, then reused, and OnResize keeps it the size of the control. Print
 * and export read the page's file on disk, not the browser.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CymeNix.Framework.WinUI;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;

namespace CymeNix.Supervisor.UI
{
    public class SpvWebPageContentViewer : FxContentViewer
    {
        private IContainer components;
        /// <summary>
        /// Null until the first load made while the control is visible; whether it sits in Controls
        /// decides if OnPaint draws the not-found message.
        /// </summary>
        private WebBrowser webBrowser;

        /// <summary>
        /// Create a new SpvWebPageContentViewer instance.
        /// </summary>
        public SpvWebPageContentViewer()
        {
            InitializeComponent();
            this.BackColor = FxViewer.Skin.GetBackColor(CymeNix.Framework.FxControlStyles.xcAlertControl);
        }

        /// <summary>
        /// Utilizziamo le dispose fatte su ContainerControl in quanto la UserControl NON gestisce automaticamente
        /// il dispose dei membri del container
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new Container();
        }
        ///<summary>
        /// Get the range width are consumed by editor
        /// </summary>
        public override int MinWidth
        {
            get
            {
                int result = 100;
                // A Width of -1 on the property attribute means no fixed width, so the default of
                // 100 pixels stands; any other value replaces it.
                if (PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                    result = PropertyViewer.Property.FxPropertyAttribute.Width;
                return result;
            }
        }
        public override Framework.UI.FxHeightStyle HeightStyle
        {
            get
            {
                Framework.UI.FxHeightStyle result = base.HeightStyle;
                // A fixed height on the attribute turns off automatic height arrangement, and
                // MinHeight then reports that same height.
                if (PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                    result = Framework.UI.FxHeightStyle.xcNotArrange;
                return result;
            }
        }
        public override Framework.UI.FxWidthStyle WidthStyle
        {
            get
            {
                Framework.UI.FxWidthStyle result = base.WidthStyle;
                if (PropertyViewer.Property.FxPropertyAttribute.Width != -1)
                    result = Framework.UI.FxWidthStyle.xcNotArrange;
                return result;
            }
        }
        /// <summary>
        /// Get the range height are consumed by editor
        /// </summary>
        public override int MinHeight
        {
            get
            {
                int result = 100;
                if (PropertyViewer.Property.FxPropertyAttribute.Height != -1)
                    result = PropertyViewer.Property.FxPropertyAttribute.Height;
                return result;
            }
        }
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Handlers are detached from the old page before base.Value changes, otherwise the
                // replaced page would keep calling into this viewer.
                if (this.Value != null)
                {
                    SpvWebPage webPage = this.Value as SpvWebPage;
                    if (webPage != null)
                    {
                        webPage.FileNameChanged -= new EventHandler(control_FileNameChanged);
                        webPage.PrintRequested -= new EventHandler(control_PrintRequested);
                        webPage.ExportRequested -= new EventHandler(control_ExportRequested);
                    }
                }

                base.Value = value;

                SpvWebPage newWebPage = value as SpvWebPage;
                if (newWebPage != null)
                {
                    newWebPage.FileNameChanged += new EventHandler(control_FileNameChanged);
                    newWebPage.PrintRequested += new EventHandler(control_PrintRequested);
                    newWebPage.ExportRequested += new EventHandler(control_ExportRequested);
                }
                // Runs even when the new value is null or not an SpvWebPage;
                // control_FileNameChanged then leaves the browser untouched.
                control_FileNameChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Create a web browser control 
        /// </summary>
        private void CreateWebBrowser()
        {
            // Only control_FileNameChanged calls this; the browser starts at the origin, and its
            // size is set by that caller and by OnResize.
            this.webBrowser = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.TabIndex = 0;
            this.Controls.Add(this.webBrowser);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Show save file dialog
        /// </summary>
        private void control_ExportRequested(object sender, EventArgs e)
        {
            // Mono's WebBrowser has no engine (ShowSaveAsDialog is not implemented): the page's file is saved as it is
            SpvWebPage webPage = this.Value as SpvWebPage;
            // Nothing happens when the file is missing; otherwise the dialog offers the page's own
            // file name, and the copy overwrites an existing target.
            if (webPage != null && System.IO.File.Exists(webPage.FileName))
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.FileName = System.IO.Path.GetFileName(webPage.FileName);
                    if (dialog.ShowDialog() == DialogResult.OK)
                        System.IO.File.Copy(webPage.FileName, dialog.FileName, true);
                }
        }
        /// <summary>
        /// Show print dialog
        /// </summary>
        private void control_PrintRequested(object sender, EventArgs e)
        {
            // Mono's WebBrowser has no engine (ShowPrintDialog is not implemented): the page's text is printed
            SpvWebPage webPage = this.Value as SpvWebPage;
            if (webPage != null && System.IO.File.Exists(webPage.FileName))
            {
                string html = System.IO.File.ReadAllText(webPage.FileName);
                // Text is taken from the first <BODY tag, ignoring case; when there is none,
                // IndexOf gives -1 and Math.Max keeps the whole file.
                int body = html.IndexOf("<BODY", StringComparison.OrdinalIgnoreCase);
                // Tags are stripped before entities are decoded, so '&lt;b&gt;' prints as '<b>'
                // instead of being removed; for example '<p>A &amp; B</p>\n<p>C</p>' prints as the
                // two lines 'A & B' and 'C'.
                string[] lines = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(
                    html.Substring(Math.Max(body, 0)), "<[^>]*>", "")).Split('\n');
                // Index of the next line to print, captured by the page handler; it survives
                // between pages, so each page resumes where the last one stopped.
                int next = 0;
                using (FxPrintControl printControl = new FxPrintControl(this))
                {
                    printControl.BeginPrintDocument += delegate(object s, System.Drawing.Printing.PrintPageEventArgs page)
                    {
                        // Lines are drawn one font height apart while a whole line still fits
                        // above the bottom margin. With margins from 100 to 1000 and a 15-pixel
                        // font, y runs from 100 to 970, which gives 59 lines per page.
                        for (float y = page.MarginBounds.Top; next < lines.Length && y + this.Font.Height < page.MarginBounds.Bottom; next++, y += this.Font.Height)
                            page.Graphics.DrawString(lines[next].TrimEnd(), this.Font, Brushes.Black, page.MarginBounds.Left, y);
                        // While lines remain, another page is requested and the handler runs again
                        // with next unchanged.
                        page.HasMorePages = next < lines.Length;
                    };
                    printControl.PrintDocument();
                }
            }
        }
        /// <summary>
        /// Load webbrowser when is visible
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Loading waits until the control is visible, so a viewer created hidden does not
            // build a browser.
            if (this.Visible)
                control_FileNameChanged(this, EventArgs.Empty);
        }
        private void control_FileNameChanged(object sender, EventArgs e)
        {
            SpvWebPage webPage = this.Value as SpvWebPage;
            if (webPage != null && !String.IsNullOrEmpty(webPage.FileName))
            {
                if (System.IO.File.Exists(webPage.FileName))
                {
                    // The browser is created only while visible; once it exists, a file change
                    // reloads it even when hidden.
                    if (this.Visible || this.webBrowser != null)
                    {
                        if (this.webBrowser == null)
                            CreateWebBrowser();
                        // Adds the browser back if a missing file removed it earlier.
                        if (!this.Controls.Contains(this.webBrowser))
                            this.Controls.Add(this.webBrowser);
                        this.webBrowser.Size = this.Size;
                        this.webBrowser.Navigate(webPage.FileName, false);
                    }
                }
                else
                {
                    // A missing file takes the browser out of Controls, so OnPaint shows the
                    // not-found message instead of the previous page.
                    if (this.webBrowser != null)
                        this.Controls.Remove(this.webBrowser);
                }
                // Repaints so the message appears or disappears together with the browser.
                this.Invalidate();
            }
        }
        protected override void OnResize(EventArgs e)
        {
            if (this.webBrowser != null)
                this.webBrowser.Size = this.Size;
            base.OnResize(e);
        }
        protected override void OnLoad(EventArgs e)
        {
            control_FileNameChanged(this, EventArgs.Empty);
            base.OnLoad(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {

            // The message is drawn whenever the browser is not hosted, both before it is created
            // and after a missing file removed it.
            if (!this.Controls.Contains(this.webBrowser))
            {//Load the default message
                using (System.Drawing.StringFormat sf = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic))
                {
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    e.Graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strMessageNoFindReportFile"), this.Font, FxViewer.Skin.GetBrush(this.ForeColor), (System.Drawing.RectangleF)new System.Drawing.Rectangle(0, 0, this.Width, this.Height), sf);
                }
            }
            base.OnPaint(e);
        }
    }//end class SpvWebPageContentViewer
}
