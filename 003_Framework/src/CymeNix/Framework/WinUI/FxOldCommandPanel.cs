/*
 * Lays out a keyed set of command buttons in one row, or in one column when docked anywhere but
 * top or bottom, and tells the tile layout how much room they need. AddCommand creates and
 * registers each button and subscribes to its click, visibility and text events. Those events,
 * Translate and dock changes all run the same sequence: set layoutRequired, call CalculateMetrics,
 * then call LayoutCommands. CalculateMetrics derives a common button width and a minimum size from
 * the buttons whose CommandVisible is set, and calls FireLayoutRequired when the result changed.
 * LayoutCommands then positions the buttons, and clicks surface as CommandPressed carrying the
 * clicked button.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using CymeNix.Framework.UI;
using System.Drawing;
namespace CymeNix.Framework.WinUI
{
    public class FxOldCommandPanel : FxViewer, IFxTile, IFxViewer
    {
        #region Events
        /// <summary>
        /// Raised for each button click with the pressed button, whose Tag holds the key given to
        /// AddCommand.
        /// </summary>
        public event CommandPressedEventHandler CommandPressed;
        #endregion
        #region Attributes
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Maps each command key to its button so GetCommand can find it; keys must be distinct and
        /// non-null because Hashtable.Add rejects duplicate and null keys.
        /// </summary>
        private Hashtable commandsByKey = new Hashtable();
        #endregion
        #region Constructor / Destructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public FxOldCommandPanel()
        {
            InitializeComponent();
            if (this.DesignMode)
            {
                AddCommand(null, "Test Command");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "FxOldCommandPanel";
            this.DockChanged += new System.EventHandler(this.FxCommandPanel_DockChanged);
            this.SizeChanged += new System.EventHandler(this.FxCommandPanelSizeChanged);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Translates the buttons.
        /// </summary>
        public override void Translate()
        {
            // Every child control is created by AddCommand, so the cast holds; translated captions
            // can change text widths, hence the metrics recalculation that follows.
            foreach (FxOldCommandPanelButton button in Controls)
            {
                button.Translate();
            }
            // layoutRequired is cleared only by LayoutCommands, so if a layout already ran while
            // CalculateMetrics raised FireLayoutRequired, for example through the SizeChanged
            // handler, the check below skips repeating it.
            layoutRequired = true;
            CalculateMetrics();
            if (layoutRequired)
            {
                LayoutCommands();
            }
        }

        /// <summary>
        /// Add a command and return it.
        /// </summary>
        public FxOldCommandPanelButton AddCommand(object key, string caption)
        {
            FxOldCommandPanelButton button = new FxOldCommandPanelButton();
            button.Tag = key;
            button.Height = FxViewer.ButtonSize.Height;
            // Anchoring to the right keeps a horizontal row aligned to the panel's right edge when
            // the panel is resized.
            button.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            button.Text = caption;
            button.Click += new System.EventHandler(button_Click);
            // The key is registered before the button joins Controls, so a duplicate key throws
            // ArgumentException and leaves the panel unchanged.
            commandsByKey.Add(key, button);
            Controls.Add(button);
            // Subscribed after Text was set above, so the initial caption raises no recalculation;
            // the explicit one below covers the new button.
            button.CommandVisibleChanged += new EventHandler(button_VisibleChanged);
            button.TextChanged += new EventHandler(button_TextChanged);
            layoutRequired=true;
            CalculateMetrics();
            if (layoutRequired)
            {
                LayoutCommands();
            }
            return button;
        }
        /// <summary>
        /// Get a command
        /// </summary>
        /// <param name="key">The command key.</param>
        public Button GetCommand(object key)
        {
            // Hashtable returns null for an unknown key, so this yields null rather than throwing.
            return (Button)commandsByKey[key];
        }
        /// <summary>
        /// Clear all controls.
        /// </summary>
        public void Clear()
        {
            if (Controls.Count > 0)
            {
                // The controls are copied out and the collection emptied before disposal, so no
                // button is disposed while still parented to the panel; the key map is emptied as
                // well.
                ArrayList disposedControls = new ArrayList();
                disposedControls.AddRange(Controls);
                Controls.Clear();
                foreach (FxOldCommandPanelButton value in disposedControls)
                {
                    value.Dispose();
                }
                disposedControls.Clear();
                commandsByKey.Clear();
            }
        }
        /// <summary>
        /// Maximum number of buttons per row.
        /// </summary>
        public int MaxPerRow
        {
            get
            {
                return 1;
            }
        }
        #endregion
        #region Properties
        public bool TileVisible
        {
            get
            {
                // validMetrics starts false and is set true by CalculateMetrics, and nothing here
                // resets it, so this lazy path only covers a read made before any other
                // calculation.
                if (!validMetrics)
                {
                    CalculateMetrics();
                }
                return panelVisible;
            }
        }
        public override FxWidthStyle WidthStyle
        {
            get
            {
                if (!validMetrics)
                {
                    CalculateMetrics();
                }
                return widthStyle;
            }
        }
        public override int MinWidth
        {
            get
            {
                if (!validMetrics)
                {
                    CalculateMetrics();
                }
                return minWidth;
            }
        }
        public override FxHeightStyle HeightStyle
        {
            get
            {
                if (!validMetrics)
                {
                    CalculateMetrics();
                }
                return heightStyle;
            }
        }
        public override int MinHeight
        {
            get
            {
                if (!validMetrics)
                {
                    CalculateMetrics();
                }
                return minHeight;
            }
        }
        #endregion
        #region Properties
        private bool Vertical
        {
            get
            {
                // Any Dock other than Top or Bottom, including None, Fill, Left and Right, counts
                // as a vertical column.
                return (Dock != System.Windows.Forms.DockStyle.Top && Dock != System.Windows.Forms.DockStyle.Bottom);
            }
        }
        #endregion
        #region Layout attributes
        /// <summary>
        /// Size of metrics is valid.
        /// </summary>
        private bool validMetrics = false;
        /// <summary>
        /// Commands panel visible.
        /// </summary>
        private bool panelVisible = false;
        /// <summary>
        /// Width calculate type.
        /// </summary>
        private FxWidthStyle widthStyle = FxWidthStyle.StyleFixWidth;
        /// <summary>
        /// Width necesary to show all commands.
        /// </summary>
        private int minWidth = 0;
        /// <summary>
        /// Height calculate type.
        /// </summary>
        private FxHeightStyle heightStyle = FxHeightStyle.StyleFixHeight;
        /// <summary>
        /// Height necesary to show all commands.
        /// </summary>
        private int minHeight;
        /// <summary>
        /// Number of visible commands.
        /// </summary>
        private int visibleButtons;
        /// <summary>
        /// Real width common to all buttons.
        /// </summary>
        private int buttonWidth;
        /// <summary>
        /// The layout is required.
        /// </summary>
        private bool layoutRequired;
        #endregion
        #region Calculus
        /// <summary>
        /// Calculates the tile metrics.
        /// </summary>
        private void CalculateMetrics()
        {
            bool newPanelVisible = false;
            FxWidthStyle newWidthStyle = FxWidthStyle.StyleFixWidth;
            int newMinWidth = 0;
            FxHeightStyle newHeightStyle = FxHeightStyle.StyleFixHeight;
            int newMinHeight = 0;

            // These two are overwritten directly, unlike the other metrics, which are staged in
            // locals and only committed below; LayoutCommands uses them for positions.
            visibleButtons = 0;
            buttonWidth = 0;

            foreach (FxOldCommandPanelButton button in Controls)
            {
                if (button.CommandVisible)
                {
                    // The first visible button fixes the styles: a column has a fixed width and
                    // grows in height with its buttons, and a row does the reverse.
                    if (!newPanelVisible)
                    {
                        // At least, one button
                        newPanelVisible = true;
                        if (Vertical)
                        {
                            newWidthStyle = FxWidthStyle.StyleFixWidth;
                            newHeightStyle = FxHeightStyle.StyleHeightByContent;
                        }
                        else
                        {
                            newWidthStyle = FxWidthStyle.StyleWidthByContent;
                            newHeightStyle = FxHeightStyle.StyleFixHeight;
                        }
                        
                    }
                    visibleButtons++;
                    buttonWidth = Math.Max(buttonWidth, button.TextSize.Width);
                }
            }
            if (newPanelVisible)
            {
                // Every button gets the same width: the widest caption plus separation on both
                // sides, but never less than the standard button width. With ButtonSize.Width 75,
                // Separation.Width 4 and a widest caption of 80, buttonWidth is max(75, 8 + 80) =
                // 88.
                buttonWidth = Math.Max(ButtonSize.Width, 2 * Separation.Width + buttonWidth);
                if (Vertical)
                {
                    newMinWidth = buttonWidth;
                    // Stacked buttons with gaps between them: three buttons of height 23 with a
                    // separation of 4 need 2 * 4 + 3 * 23 = 77.
                    newMinHeight = (visibleButtons - 1) * Separation.Height + visibleButtons * ButtonSize.Height;
                }
                else
                {
                    // Buttons side by side: three buttons of width 88 with a separation of 4 need
                    // 2 * 4 + 3 * 88 = 272.
                    newMinWidth = (visibleButtons - 1) * Separation.Width + visibleButtons * buttonWidth;
                    newMinHeight = ButtonSize.Height;
                }
            }
            // A change is reported on the first calculation, when visibility flips, or when a
            // visible panel changes any style or size; metric changes of a hidden panel are not
            // reported.
            bool needValidateChange = (!validMetrics || panelVisible != newPanelVisible ||
                panelVisible && (widthStyle != newWidthStyle || minWidth != newMinWidth ||
                heightStyle != newHeightStyle || minHeight != newMinHeight));

            // Assigns and tests in one step; when the panel becomes hidden, the previous styles
            // and sizes are left as they were.
            if (panelVisible = newPanelVisible)
            {
                widthStyle = newWidthStyle;
                minWidth = newMinWidth;
                heightStyle = newHeightStyle;
                minHeight = newMinHeight;
            }

            // Marked valid before the notification, so property reads made while handling it don't
            // recalculate again.
            validMetrics = true;

            if (needValidateChange)
            {
                FireLayoutRequired();
            }
        }
        #endregion
        #region Layout
        /// <summary>
        /// Layouts the buttons into different rows.
        /// </summary>
        private void LayoutCommands()
        {
            if (!validMetrics)
            {
                CalculateMetrics();
            }
            if (panelVisible)
            {
                // A column starts at the top-left padding, while a row starts so that it ends at
                // the panel's right edge. With Width 400, three buttons of 88 and a separation of
                // 4, x is DockPadding.Left + 400 - 264 - 8, which is DockPadding.Left + 128.
                System.Drawing.Point location = new System.Drawing.Point(DockPadding.Left + (Vertical ? 0 : Width - buttonWidth * visibleButtons - Separation.Width * Math.Max(0, visibleButtons - 1)), DockPadding.Top);
                bool visible;
                foreach (FxOldCommandPanelButton button in Controls)
                {
                    visible = button.CommandVisible;
                    // Visible follows CommandVisible here, and hidden buttons don't advance the
                    // position, so they leave no gap; when no button is visible this block is
                    // skipped and Visible is left alone.
                    button.Visible = visible;
                    if (visible)
                    {
                        button.Location = location;
                        button.Width = buttonWidth;
                        if (Vertical)
                        {
                            location.Y += ButtonSize.Height + Separation.Height;
                        }
                        else
                        {
                            location.X += buttonWidth + Separation.Width;
                        }
                    }
                }
            }
            // Cleared even when nothing was laid out, which tells the callers' check that layout
            // has been done.
            layoutRequired = false;
        }
        #endregion
        #region Handlers
        private void button_Click(object sender, EventArgs e)
        {
            if (this.CommandPressed != null)
            {
                this.CommandPressed(this, new CommandPressedEventArgs((Button)sender));
            }
        }

        private void FxCommandPanel_DockChanged(object sender, System.EventArgs e)
        {
            layoutRequired = true;
            CalculateMetrics();
            if (layoutRequired)
            {
                LayoutCommands();
            }
        }

        private void button_VisibleChanged(object sender, EventArgs e)
        {
            layoutRequired = true;
            CalculateMetrics();
            if (layoutRequired)
            {
                LayoutCommands();
            }
        }

        private void button_TextChanged(object sender, EventArgs e)
        {
            layoutRequired = true;
            CalculateMetrics();
            if (layoutRequired)
            {
                LayoutCommands();
            }
        }

        private void FxCommandPanelSizeChanged(object sender, EventArgs e)
        {
            // A size change only moves the buttons; the metrics depend on the dock and the
            // captions, not on the panel's size.
            LayoutCommands();
        }
        #endregion

        /// <summary>
        /// Explicit interface members forward to the inherited Control members of the same name.
        /// </summary>
        DockPaddingEdges IFxTile.DockPadding
        {
            get
            {
                return DockPadding;
            }
        }
        Rectangle IFxTile.Bounds { get { return this.Bounds; } set
        {
            Bounds = value;
        }}


        int IFxViewer.Width
        {
            get
            {
                return Width;
            }
            set
            {
                Width = value;
            }
        }

        int IFxViewer.Height
        {
            get
            {
                return Height;
            }
            set
            {
                Height = value;
            }
        }
    }
    /// <summary>
    /// Event arguments for pressing a command.
    /// </summary>
    public class CommandPressedEventArgs : EventArgs
    {
        #region Members
        private Button command;
        #endregion
        #region Constructor
        /// <summary>
        /// Internal, so only this assembly can create these arguments, as the panel's click handler
        /// does.
        /// </summary>
        internal CommandPressedEventArgs(Button command)
        {
            this.command = command;
        }
        #endregion
        #region Get / Set
        public Button Command
        {
            get
            {
                return command;
            }
        }
        #endregion
    }
}
