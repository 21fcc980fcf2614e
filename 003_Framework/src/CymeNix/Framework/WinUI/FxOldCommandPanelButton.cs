/*
 * Provides a button whose caption can be a localizable key. The Text setter keeps the key, shows
 * its translation and measures the shown text into TextSize, which the command panel uses to size
 * buttons. CommandVisible is kept separate from Control.Visible and raises CommandVisibleChanged
 * only when it actually changes, leaving the panel to set Visible during layout.
 */
using System;
using System.Drawing;
 
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
    public class FxOldCommandPanelButton: FxButton
    {
        #region Attributes
        private string localizableCaption;
        private Size textSize = Size.Empty;
        private bool commandVisible = true;
        #endregion
        #region Constructor / Destructor
        public FxOldCommandPanelButton()
            : base()
        {
        }
        #endregion
        #region Properties
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // Three cases: a localizable value becomes the stored key and is translated;
                // otherwise, once a key is stored, the value is ignored and that key is translated
                // again; only when no key is stored is the plain text shown as given.
                if (FxTranslator.IsLocalizable(value))
                {
                    localizableCaption = value;
                    base.Text = FxFramework.Framework.Translator.GetLocalizedString(value);
                }
                else
                    if (FxTranslator.IsLocalizable(localizableCaption))
                    {
                        base.Text = FxFramework.Framework.Translator.GetLocalizedString(localizableCaption);
                    }
                    else
                    {
                        localizableCaption = null;
                        base.Text = value;
                    }
                // Measured after every assignment with the button's own font.
                using (Graphics graphics = FxViewer.GetGraphics(this))
                {
                    textSize = graphics.MeasureString(base.Text, this.Font).ToSize();
                }
            }
        }

        internal Size TextSize
        {
            get
            {
                return textSize;
            }
        }
        #endregion
        #region Methods
        public void Translate()
        {
            if (localizableCaption != null)
            {
                // Reassigning the shown text runs the setter again; as long as that text isn't
                // itself localizable, it takes the stored-key branch and refreshes both the
                // translation and TextSize.
                this.Text = this.Text;
            }
        }
        #endregion
        #region Visibility
        public bool CommandVisible
        {
            get
            {
                return commandVisible;
            }
            set
            {
                if (commandVisible != value)
                {
                    commandVisible = value;
                    if (null != CommandVisibleChanged)
                    {
                        CommandVisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler CommandVisibleChanged;
        #endregion
    }
}
