/*
 * Shows a command toolbar inside a property tile. FxToolBarContentViewer keeps one FxToolBarButton
 * child per command of the bound FxToolBar and stacks the buttons vertically or horizontally. It
 * forwards clicks and mouse presses and releases to the toolbar's Invoke, using the child's index
 * as the command index. When commands or their properties change, it resyncs the buttons,
 * recomputes a cached minimum size and lays the buttons out again, raising FireLayoutRequired when
 * the metrics change. FxImageEditorParamsContentViewer hosts a child viewer built for the current
 * content of an FxImageEditorParams and rebuilds it on each ContentChanged event.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.WinUI
{
    public class FxToolBarContentViewer : FxContentViewer, IFxTile, IFxViewer
    {
        /// <summary>
        /// Owns toolTipProvider, so disposing the container in Dispose also disposes the tooltip.
        /// </summary>
        private System.ComponentModel.IContainer    components = null;

        /// <summary>
        /// Holds each button's caption as a tooltip; Translate refreshes it for buttons whose Tag
        /// holds a localizable key.
        /// </summary>
        private System.Windows.Forms.ToolTip        toolTipProvider = null;

        /// <summary>
        /// Stays false until CalculateMetrics first runs; while it is false, the size getters and
        /// LayoutCommands compute the metrics on demand.
        /// </summary>
        private bool            validMetrics        = false;

        /// <summary>
        /// True when at least one button's Properties.Visible is set; while it is false, minWidth
        /// and minHeight keep their last visible values.
        /// </summary>
        private bool        toolBarVisible      = false;
        private int         minWidth            = 0;
        private int         minHeight           = 0;
        /// <summary>
        /// Counted by CalculateMetrics on each pass.
        /// </summary>
        private int         visibleButtons      = 0;

        /// <summary>
        /// Set before CalculateMetrics and cleared by LayoutCommands. If a size change during
        /// FireLayoutRequired already ran LayoutCommands, the flag is cleared by then and the
        /// caller skips a second layout.
        /// </summary>
        private bool        layoutRequired      = false;

        public FxToolBarContentViewer()
            :base()
        {
            InitializeComponent();

            // Keeps the viewer itself out of the Tab order.
            TabStop = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// DockChanged is wired because Vertical can depend on the dock side; SizeChanged only
        /// repositions the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTipProvider = new System.Windows.Forms.ToolTip(this.components);
            // 
            // FxToolBarContentViewer
            // 
            this.Name = "FxToolBarContentViewer";
            this.DockChanged += new System.EventHandler(this.FxToolBarContentViewer_DockChanged);
            this.SizeChanged += new System.EventHandler(this.FxToolBarContentViewerSizeChanged);
        }

        /// <summary>
        /// Every child is cast to FxToolBarButton. A button with a null Tag got a literal caption
        /// from SetButtonProperties, so its tooltip is left unchanged.
        /// </summary>
        public override void Translate()
        {
            for (int i = 0 ; i < Controls.Count ; i++)
            {
                FxToolBarButton	button = (FxToolBarButton)Controls[i];

                if (button.Tag != null)
                    toolTipProvider.SetToolTip(button, FxFramework.Framework.Translator.GetLocalizedString((string)button.Tag));
            }    		
        }

        /// <summary>
        /// Setting a different object moves both event subscriptions from the old toolbar to the
        /// new one and then resyncs the buttons.
        /// </summary>
        public override Object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                if (base.Value != value)
                {
                    FxToolBar old = base.Value as FxToolBar;
                    if (old != null)
                    {
                        old.ObjectsChanged -= new EventHandler(toolBar_ObjectsChanged);
                        old.CommandPropertiesChanged -= new FxCommandPropertiesChangedEventHandler(toolBar_CommandPropertiesChanged);
                    }

                    base.Value = value;

                    FxToolBar bar = base.Value as FxToolBar;
                    if (bar != null)
                    {
                        bar.ObjectsChanged += new EventHandler(toolBar_ObjectsChanged);
                        bar.CommandPropertiesChanged += new FxCommandPropertiesChangedEventHandler(toolBar_CommandPropertiesChanged);
                    }

                    // Runs even when the new value is not an FxToolBar: bar is then null, the
                    // command count is zero and every button is removed.
                    toolBar_ObjectsChanged(bar, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Reconciles the child buttons with the command list. Buttons already present are reused
        /// and rebound by position, buttons beyond the count are detached and disposed, and missing
        /// ones are appended. Commands and CommandProperties are indexed in parallel up to the
        /// properties count.
        /// </summary>
        private void toolBar_ObjectsChanged(object sender, EventArgs e)
        {
            FxToolBar	bar = Value as FxToolBar;
            IList   commands = null;
            IList   properties = null;
            int     commandCount = 0;

            if (bar != null)
            {
                commands = bar.Commands;
                properties = bar.CommandProperties;
                // A null CommandProperties list counts as zero commands, which removes all
                // buttons.
                commandCount = (properties == null) ? 0 : properties.Count;
            }

            // Eliminamos los sobrantes
            if (Controls.Count > commandCount)
            {
                ArrayList   tiles = new ArrayList();

                if (commandCount == 0)
                {
                    tiles.AddRange(Controls);
                    Controls.Clear();
                }
                else
                {
                    // Each pass removes the child at index commandCount, because the later ones
                    // shift down. Example: 5 buttons and 3 commands give 2 passes, each removing
                    // index 3.
                    for (int i = Controls.Count - commandCount ; i > 0 ; i--)
                    {
                        tiles.Add(Controls[commandCount]);
                        Controls.RemoveAt(commandCount);
                    }
                }
                // Handlers are detached before Dispose so the disposed buttons no longer route
                // events to this viewer.
                foreach (FxToolBarButton button in tiles)
                {
                    button.Click -= new EventHandler(button_Click);
                    button.MouseDown -= new MouseEventHandler(button_MouseDown);
                    button.MouseUp -= new MouseEventHandler(button_MouseUp);

                    button.Dispose();
                }
            }
            else if (Controls.Count < commandCount)
            {
                // New buttons go at the end, so child order keeps matching command order.
                while(Controls.Count < commandCount)
                {
                    FxToolBarButton	button = new FxToolBarButton();
                    button.Click += new EventHandler(button_Click);
                    button.MouseDown += new MouseEventHandler(button_MouseDown);
                    button.MouseUp += new MouseEventHandler(button_MouseUp);

                    Controls.Add(button);
                }
            }

            // Inicializamos
            for (int i = 0 ; i < commandCount; i++)
            {
                // Button i is bound to command i; the click handlers rely on this when they use
                // Controls.IndexOf as the command index.
                FxToolBarButton	button = (FxToolBarButton)Controls[i];
                FxClassCommandInfo  cmsInfo = (FxClassCommandInfo)commands[i];
                                
                button.CommandInfo = cmsInfo;
                // The button size comes from the command image class's CommandImageWidth and
                // CommandImageHeight, not from the caption.
                button.Size = new Size(cmsInfo.ImageClassInfo.FxClassAttribute.CommandImageWidth, cmsInfo.ImageClassInfo.FxClassAttribute.CommandImageHeight);
                SetButtonProperties(button, (FxCommandProperties)properties[i]);
            }

            // Forces a remeasure and a relayout, because the number and sizes of the buttons may
            // have changed.
            layoutRequired = true;
            CalculateMetrics();
            if (layoutRequired)
                LayoutCommands();
        }

        /// <summary>
        /// Updates the one button at args.CommandIndex. Only a change in visibility alters the
        /// metrics, so only then are they recalculated and the buttons laid out again.
        /// </summary>
        private void toolBar_CommandPropertiesChanged(object sender, FxCommandPropertiesChangedEventArgs args)
        {
            FxToolBarButton	button = (FxToolBarButton)Controls[args.CommandIndex];

            bool    sizeChanged = button.Visible != args.CommandProperties.Visible;

            SetButtonProperties(button, args.CommandProperties);

            if (sizeChanged)
            {
                layoutRequired = true;
                CalculateMetrics();
                if (layoutRequired)
                    LayoutCommands();
            }
        }

        /// <summary>
        /// Assigning Properties resets Style, which the button forces to Disable when the
        /// properties are disabled. A localizable caption is kept in Tag so Translate can localize
        /// it again later.
        /// </summary>
        private void SetButtonProperties(FxToolBarButton button, FxCommandProperties properties)
        {
            button.Visible = properties.Visible;
            button.Enabled = properties.Enabled;

            button.Properties = properties;
            if (FxTranslator.IsLocalizable(properties.Caption))
            {
                button.Tag = properties.Caption;
                toolTipProvider.SetToolTip(button, FxFramework.Framework.Translator.GetLocalizedString(properties.Caption));
            }
            else
            {
                button.Tag = null;
                toolTipProvider.SetToolTip(button, properties.Caption);
            }
        }

        /// <summary>
        /// False when no button is visible, which tells the host the tile has nothing to show.
        /// </summary>
        public bool	TileVisible
        {
            get
            {
                if (!validMetrics)
                    CalculateMetrics();
                return toolBarVisible;
            }
        }

        public override FxWidthStyle WidthStyle
        {
            get
            {
                return FxWidthStyle.Constant;
            }
        }

        public override int MinWidth
        {
            get
            {
                if (!validMetrics)
                    CalculateMetrics();
                return minWidth;
            }
        }

        public override FxHeightStyle HeightStyle
        {
            get
            {
                return FxHeightStyle.Constant;
            }
        }

        public override int	MinHeight
        {
            get
            {
                if (!validMetrics)
                    CalculateMetrics();
                return minHeight;
            }
        }

        /// <summary>
        /// An explicit Vertical setting on the property attribute wins. Otherwise the bar is
        /// vertical unless the property viewer tile is docked Top or Bottom: docked Left it is
        /// vertical, docked Top it is horizontal.
        /// </summary>
        private bool    Vertical
        {
            get
            {
                return ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute._Vertical != null 
                    ? ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Vertical
                    : (((IFxTile)this.PropertyViewer).Dock != DockStyle.Top && ((IFxTile)this.PropertyViewer).Dock != DockStyle.Bottom);
            }
        }

        /// <summary>
        /// Along the main axis the visible button sizes are summed; across it the largest one is
        /// taken. Example, horizontal with visible buttons 24x22 and 32x22: minWidth 56, minHeight
        /// 22. Visibility is read from Properties, not from the control.
        /// </summary>
        private void CalculateMetrics()
        {
            bool    visible = false;
            int     newMinWidth = 0;
            int     newMinHeight = 0;
            visibleButtons = 0;

            for (int i = 0 ; i < Controls.Count ; i++)
            {
                FxToolBarButton	button = (FxToolBarButton)Controls[i];

                if (button.Properties.Visible)
                {
                    if (!visible)
                        visible = true;
                    if (Vertical)
                    {
                        newMinWidth = Math.Max(newMinWidth, button.Width);
                        newMinHeight += button.Height;
                    }
                    else
                    {
                        newMinWidth += button.Width;
                        newMinHeight = Math.Max(newMinHeight, button.Height);
                    }
                    visibleButtons++;
                }
            }

            // Counts as a change on the first run, on any flip in visibility, or on a size change
            // while the bar is visible; size changes while hidden do not count.
            bool    changed = !validMetrics ||
                               toolBarVisible != visible ||
                               (toolBarVisible && (minWidth != newMinWidth || minHeight != newMinHeight));

            // The assignment stores the new visibility and then tests it, so the sizes are copied
            // only when the bar is visible.
            if (toolBarVisible = visible)
            {
                minWidth = newMinWidth;
                minHeight = newMinHeight;
            }

            validMetrics = true;

            // Tells the host to lay out the tiles again, since this tile's minimum size or
            // visibility changed.
            if (changed)
                FireLayoutRequired(PropertyViewer);
        }

        /// <summary>
        /// Places the visible buttons end to end, starting at the top-left padding corner, and
        /// syncs each control's Visible flag with its properties. Hidden buttons keep their old
        /// location.
        /// </summary>
        private void LayoutCommands()
        {
            if (!validMetrics)
                CalculateMetrics();

            if (toolBarVisible)
            {
                Point	   cursor = new Point(DockPadding.Left, DockPadding.Top);

                for (int i = 0 ; i < Controls.Count ; i++)
                {
                    FxToolBarButton	button = (FxToolBarButton)Controls[i];

                    bool    visible = button.Properties.Visible;
                    button.Visible = visible;

                    if (visible)
                    {
                        button.Location = cursor;
                        if (Vertical)
                            cursor.Y += button.Height;
                        else
                            cursor.X += button.Width;
                    }
                }
            }

            layoutRequired = false;
        }

        /// <summary>
        /// At most one tile per row.
        /// </summary>
        public int		MaxPerRow
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// A click invokes the command with a null argument. A returned exception is shown in a
        /// message box whose title is a localizable key.
        /// </summary>
        private void button_Click(object sender, EventArgs e)
        {
            FxToolBarButton	button = (FxToolBarButton)sender;
            FxToolBar bar = (FxToolBar)Value;

            Exception	ex = bar.Invoke(Controls.IndexOf(button), null);
            if (ex != null)
                ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(ex.Message, ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Exclamation, MessageBoxButtons.OK, 0);
        }

        /// <summary>
        /// A left-button press invokes the command with true.
        /// </summary>
        private void button_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                FxToolBarButton	button = (FxToolBarButton)sender;
                FxToolBar bar = (FxToolBar)Value;

                Exception	ex = bar.Invoke(Controls.IndexOf(button), true);
                if (ex != null)
                    ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(ex.Message,  ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Exclamation, MessageBoxButtons.OK, 0);
            }
        }

        /// <summary>
        /// A release of any button invokes with false, but only when the command is visible and
        /// enabled.
        /// </summary>
        private void button_MouseUp(object sender, MouseEventArgs e)
        {
            FxToolBarButton	button = (FxToolBarButton)sender;

            if (button.Properties.Visible && button.Properties.Enabled)
            {
                FxToolBar bar = (FxToolBar)Value;

                Exception	ex = bar.Invoke(Controls.IndexOf(button), false);
                if (ex != null)
                    ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(ex.Message, ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Exclamation, MessageBoxButtons.OK, 0);
            }
        }

        /// <summary>
        /// A dock change can flip Vertical, so the size is measured again before the layout.
        /// </summary>
        private void FxToolBarContentViewer_DockChanged(object sender, EventArgs e)
        {
            layoutRequired = true;
            CalculateMetrics();
            if (layoutRequired)
                LayoutCommands();
        }

        /// <summary>
        /// A resize only repositions the buttons; the metrics do not depend on the control's own
        /// size.
        /// </summary>
        private void FxToolBarContentViewerSizeChanged(object sender, EventArgs e)
        {
            LayoutCommands();
        }

        /// <summary>
        /// Exposes the control's own members through the tile and viewer interfaces.
        /// </summary>
        DockPaddingEdges IFxTile.DockPadding
        {
            get
            {
                return DockPadding;
            }
        }

        Rectangle IFxTile.Bounds
        {
            get { return this.Bounds; }
            set
            {
                Bounds = value;
            }
        }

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
    /// An image button bound to one command. It draws its icon cell from a shared image strip,
    /// chosen by the command's state.
    /// </summary>
    public class FxToolBarButton: FxImageButton
    {
        private FxCommandProperties             properties = null;
        private FxClassCommandInfo              commandInfo = null;

        public FxToolBarButton()
        {
            // La ventana se crea al añadirlo a la barra: en Mono, creada antes sin padre, un botón añadido oculto no se muestra nunca
            TabStop = false;
        }

        /// <summary>
        /// The setter turns any requested style into Disable while the properties are missing or
        /// disabled. base.Style is assigned only when the value differs.
        /// </summary>
        protected override FxControlStyles Style
        {
            get
            {
                return base.Style;
            }
            set
            {
                if (properties == null || !properties.Enabled)
                    value = FxControlStyles.Disable;

                if (base.Style != value)
                    base.Style = value;
            }
        }

        /// <summary>
        /// Needs both commandInfo and properties to be set. The image is centred in its cell at
        /// ((spacing - size) / 2): for a 24x24 cell and a 16x16 image the offset is (4, 4). The
        /// strip row is State + ImageRow, so a cell height of 24, State 1 and ImageRow 3 give a
        /// vertical offset of 96.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            FxClassInfo classInfo = commandInfo.ImageClassInfo;
            FxClientClassSessionInfo clientAppInfo = commandInfo.ImageClassInfo.ClientSessionInfo;

            int spacingHeight = classInfo.FxClassAttribute.CommandImageSpacingHeight;
            int spacingWidth = classInfo.FxClassAttribute.CommandImageSpacingWidth;

            Spacing = new Size(spacingWidth, spacingHeight);

            int width = classInfo.FxClassAttribute.CommandImageWidth;
            int height = classInfo.FxClassAttribute.CommandImageHeight;

            int offsetX = (spacingWidth - width) / 2;
            int offsetY = (spacingHeight - height) / 2;

            ImageOffset = new Point(offsetX, offsetY);

            StateOffset = new Size(0, spacingHeight * (properties.State + commandInfo.ImageRow));

            Image = clientAppInfo.CommandImages;

            base.OnPaint(e);
        }

        /// <summary>
        /// Left empty, so no background is painted before OnPaint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// A change is detected by null checks plus Equals. On a change the button repaints, and
        /// Style is reset to Normal, which the Style setter turns into Disable when needed.
        /// </summary>
        internal FxCommandProperties Properties
        {
            get
            {
                return properties;
            }
            set
            {
                if ((properties == null && value != null) ||
                    (properties != null && value == null) ||
                    (properties != null && value != null && !properties.Equals(value)))
                {
                    properties = value;
                    this.Invalidate();
                    Style = FxControlStyles.Normal;
                }
            }
        }

        /// <summary>
        /// Compares by reference and repaints when a different command is bound.
        /// </summary>
        internal FxClassCommandInfo CommandInfo
        {
            get
            {
                return commandInfo;
            }
            set
            {
                if (commandInfo != value)
                {
                    commandInfo = value;
                    this.Invalidate();
                }
            }
        }
    }

	public enum ButtonStates
	{
		Hover,
		Normal,
		Click,	
		Disable,			
	};

#region delegados
	//////////////////////////////////////////////////////////////////////
	//
	//	Delegados para varios eventos de control
	//

	public delegate void CommandPressedEventHandler(object sender, CommandPressedEventArgs e);

#endregion

    /// <summary>
    /// Hosts a single child content viewer chosen by the runtime type of the FxImageEditorParams
    /// content, and takes its size styles and minimums from it.
    /// </summary>
    public class FxImageEditorParamsContentViewer : FxContentViewer
    {
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Owned by this viewer: disposed in Dispose, and disposed again whenever new content
        /// replaces it.
        /// </summary>
        private FxContentViewer viewer = null;
		
		public FxImageEditorParamsContentViewer()
		{
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (viewer != null)
                    viewer.Dispose();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Código generado por el Diseñador de componentes
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        public override void Translate()
        {
            base.Translate();

            if (viewer != null)
                viewer.Translate();
        }

		/// <summary>
		/// Never narrower than the text width: with a text width of 120 and a child minimum of 80
		/// the result is 120.
		/// </summary>
		public override int		MinWidth
		{
			get
			{
                int minWidth = FxViewer.TextSize.Width;
                if (viewer != null)
                    minWidth = Math.Max(viewer.MinWidth, FxViewer.TextSize.Width);
				return minWidth;
			}
		}

		/// <summary>
		/// Never lower than 90 pixels, with or without a child.
		/// </summary>
		public override int		MinHeight
		{
			get
			{
                int minHeight = 90;
                if (viewer != null)
                    minHeight = Math.Max(90, viewer.MinHeight);
				return minHeight;
            }
		}
	
		/// <summary>
		/// Adjust is used until a child exists; after that the child's style is used.
		/// </summary>
		public override FxHeightStyle	HeightStyle
		{
			get
			{
                FxHeightStyle style = FxHeightStyle.Adjust;
                if (viewer != null)
                    style = viewer.HeightStyle;
				return style;
			}
		}

		public override FxWidthStyle	WidthStyle
		{
			get
			{
                FxWidthStyle style = FxWidthStyle.Adjust;
                if (viewer != null)
                    style = viewer.WidthStyle;
				return style;
			}
		}

        /// <summary>
        /// Pushes the new Property into the child's own property viewer so the two stay in step.
        /// </summary>
        public override IFxPropertyViewer PropertyViewer
        {
            get
            {
                return base.PropertyViewer;
            }
            set
            {
                base.PropertyViewer = value;

                // Suele ser el método llamando después de que el PropertyViewer se ha actualizado
                if (viewer != null)
                    viewer.PropertyViewer.Property = this.PropertyViewer.Property;
            }
        }

        /// <summary>
        /// The old handler is detached before the assignment and the current value's is attached
        /// after it, so setting the same object twice still leaves one subscription. Nothing here
        /// builds the child viewer; imageEditorParams_ContentChanged does.
        /// </summary>
        public override Object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				FxImageEditorParams oldParams = base.Value as FxImageEditorParams;
				if (oldParams != null)
					oldParams.ContentChanged -= new EventHandler(imageEditorParams_ContentChanged);
				if (base.Value != value)
					base.Value = value;

                if (base.Value is FxImageEditorParams)
                {
                    FxImageEditorParams imageEditorParams = base.Value as FxImageEditorParams;
                    imageEditorParams.ContentChanged += new EventHandler(imageEditorParams_ContentChanged);
                }
            }
        }

        /// <summary>
        /// The controls are cleared before the null check, so null content leaves the viewer empty.
        /// The child is created through UiManager with the parent object viewer's style and given
        /// the content wrapped in a one-item list. The host is then asked to relayout, because the
        /// minimum size follows the child.
        /// </summary>
        private void imageEditorParams_ContentChanged(object sender, EventArgs e)
        {
            FxImageEditorParams imageEditorParams = base.Value as FxImageEditorParams;

            Controls.Clear();

            if (imageEditorParams != null && imageEditorParams.Content != null)
            {
                if (viewer != null)
                    viewer.Dispose();
                
                Type referenceType = imageEditorParams.Content.GetType();
                viewer = (FxContentViewer)(object)FxFramework.Client.UiManager.GetNewContentViewer(((FxPropertyViewer)(object)PropertyViewer).ObjectViewer.ViewerStyle, referenceType, false, false);

                ArrayList   list = new ArrayList();
                list.Add(imageEditorParams.Content);
                viewer.Value = list;

                viewer.Visible = true;
                viewer.Dock = DockStyle.Fill;
                Controls.Add(viewer);

                viewer.Translate();

                FireLayoutRequired(PropertyViewer);
            }
        }
    }

    public delegate void FxListViewEventHandler (object sender, FxListViewEventArgs e);

    public delegate void FxTreeViewEventHandler(object sender, FxTreeViewEventArgs e);

    public delegate void FxTreeViewCancelEventHandler(object sender, FxTreeViewCancelEventArgs e);

    /// <summary>
    /// Each value is a distinct bit, so values combine: Added | Modified is 20.
    /// </summary>
    [Flags]
    public enum FxDataRowState
    {
        Detached = 1,
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16,
        Disable = 32
    }

    public enum ScrollZones
	{
		HScrollLeftButton,
		HScrollRightButton,
		HScrollDragButton,
		HScrollFirstBackGround,
		HScrollSecondBackGround,

		VScrollUpButton,
		VScrollDownButton,
		VScrollDragButton,
		VScrollFirstBackGround,
		VScrollSecondBackGround,

		TwoScrollSeparation,

		Control
	};   

    public interface IFormToolBarButton
    {
        void ShowConfiguration();
        void ConnectUnit(int unitID);
    }

    public delegate void OperationFinishedEventHandle(object sender, EventArgs e);
}


namespace CymeNix.Framework.WinUI.Skin
{
    /// <summary>
    /// Lista de las imagenes contenidas en el fichero Resources/FxIconImageList.bmp.
    /// El orden tiene que ser el mismo, de izquierda a derecha y desde arriba a abajo, al que se utilizó para maquetar las imagenes.
    /// </summary>
    public enum FxIconItemsList
    {
        /// <summary>
        /// Values run from 0, so each member is the zero-based position of its image, from
        /// TreeLineUpRight at 0 to CheckBoxIndeterminate at 9.
        /// </summary>
        TreeLineUpRight,
        TreeExpand,
        TreeCollapse,
        CheckBoxUnchecked,
        CheckBoxChecked,
        TreeLineUpDown,
        TreeLineDownRight,
        TreeLineLeftRight,
        TreeLineUpDownRight,
        CheckBoxIndeterminate,
    }

}
