/*
 * A UI object that the framework's viewers show as an about dialog. Read-only properties give an
 * image, the application description, the license owner and the version of the assembly that holds
 * this class. The Close command sets the dialog result of every form hosting one of its viewers,
 * and CloseCaption raises CloseCaptionChanged when it changes.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.Reflection;


namespace CymeNix.Framework.UI
{
    [FxClass(UIClass = true, CommandDock = DockStyle.Bottom, FormWidth=600)]
    public class FxAboutBox : FxObject
    {
        string closeCaption;
        #region properties

        [FxProperty(Wrapper = FxPropertyWrapperStyle.Transparent,
           Width = 232, Height = 194, Dock = System.Windows.Forms.DockStyle.Left)]
        public Image About
        {
            get
            {
                // Each read loads a new Bitmap from the resource stream. Nothing is cached, so
                // every access decodes the image again and hands a fresh one to the caller.
                string imgPath = "\\custom\\";
                Image img = new Bitmap(FxFramework.Framework.GetResourceStream(
                    Assembly.GetExecutingAssembly(),
                    "CymeNix.Framework.UI.Images",
                    "About.png", imgPath, true));

                return img;
            }
        }
        [FxProperty(Width = 180, Multiline = true)]
        public string ApplicationName
        {
            get 
            { 
                return FxFramework.Framework.ApplicationDescription; 
            }
        }
        [FxProperty(Width = 180, Multiline = true)]
        public string LicenseOwner
        {
            get
            {
                return FxFramework.Framework.LicenseOwner;
            }
        }
        [FxProperty(Width = 180)]
        public string Version
        {
            get
            {
                // GetExecutingAssembly is the assembly containing this class, not the
                // application's entry assembly, so this shows that assembly's four-part version.
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return version.Major + "." + version.Minor + "." +
                    version.Build + "." + version.Revision;
            }
        }
        #endregion properties

        [FxCommand(LayoutAtEnd = true)]
        public void Close()
        {
            foreach (Control ctrl in this.Viewers)
            {
                Form frm = ctrl.FindForm();
                // Setting DialogResult on a modally shown form closes it. Every viewer must sit on
                // a form, since FindForm returns null otherwise.
                frm.DialogResult = DialogResult.OK;
            }
        }
        public string CloseCaption
        {
            get { return this.closeCaption; }
            set
            {
                if (this.closeCaption != value)
                {
                    this.closeCaption = value;
                    if (this.CloseCaptionChanged != null) this.CloseCaptionChanged(this, EventArgs.Empty);
                }
            }
        }
        #region events
        public event EventHandler CloseCaptionChanged;
        #endregion events
    }
}
