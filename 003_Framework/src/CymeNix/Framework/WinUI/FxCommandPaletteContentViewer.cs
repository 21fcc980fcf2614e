/*
 * Shows a command palette as a fixed-size tile. FxCommandPaletteContentViewer draws one frame of
 * the session's shared palette image as its background and lays a child button over it for each
 * entry in the palette's CommandProperties, placing each button by the PaletteColor of its
 * command. Setting Value hooks the palette's change events and rebuilds the buttons; later
 * property changes go through SetButtonProperties, which keeps a count of visible buttons that
 * picks the background frame and can raise alert tooltips. Alert tooltips are kept in a dictionary
 * of ToolTip to location, matched to buttons by their localized title, stacked upward from the
 * bottom-right of the top-level control, and dismissed by a mouse press over them. FxImageButton
 * is a Button that paints a slice of an image strip chosen by its current style.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.WinUI
{
    public class FxCommandPaletteContentViewer : FxContentViewer, IFxTile, IFxViewer
    {
        /// <summary>
        /// Floor for the alert tooltip width; tooltipWidth is reset to it or raised above it by
        /// measured text.
        /// </summary>
        private const int minTooltipWidth = 320;

        private IContainer components;
        /// <summary>
        /// Supplies the ordinary hover tooltip of each button, set to the button's caption.
        /// </summary>
        private ToolTip toolTipProvider;

        /// <summary>
        /// Buttons in command order, so a button's index equals its CommandIndex and the index
        /// carried by CommandPropertiesChanged.
        /// </summary>
        private ArrayList buttons = new ArrayList();
        /// <summary>
        /// Count of buttons whose last applied properties had Visible set, whether or not the
        /// button has an image; OnPaint uses it to pick the background frame.
        /// </summary>
        private int visibleButtons;
        /// <summary>
        /// Both are two pixels less than CommandPaletteSize and serve as the fixed size reported to
        /// layout and as the size of the source rectangle in OnPaint.
        /// </summary>
        private int minWidth;
        private int minHeight;

        /// <summary>
        /// Vertical step between stacked alert tooltips, and the height of the hit area tested in
        /// TopLevelControl_MouseDown.
        /// </summary>
        private int tooltipHeight = 55;
        /// <summary>
        /// Shared width for all alert tooltips; ShowToolTip only raises it, while HideToolTips
        /// recomputes it from the remaining texts.
        /// </summary>
        private int tooltipWidth = 320;
        /// <summary>
        /// True while the current palette has class info; exposed as TileVisible.
        /// </summary>
        private bool paletteVisible;
        /// <summary>
        /// Set once the MouseDown handler has been hooked on the top-level control, so it is added
        /// once and removed in Dispose.
        /// </summary>
        private bool engageMouseDownEvent;

        /// <summary>
        /// Open alert tooltips, each with the point it was shown at relative to the top-level
        /// control; Dispose sets this to null when it is non-empty, and the hide paths test for
        /// that.
        /// </summary>
        private Dictionary<ToolTip, Point> alertTooltips = new Dictionary<ToolTip, Point>();

        public FxCommandPaletteContentViewer()
        {
            InitializeComponent();
            // User painting with all painting in WM_PAINT, together with the empty
            // OnPaintBackground, lets OnPaint cover the whole client area with the palette image
            // without a separate erase.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // The tile itself is skipped by tab navigation.
            TabStop = false;
        }

        /// <summary>
        /// Left empty because the palette image drawn in OnPaint covers the whole client area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            FxCommandPalette commandPalette = null;
            Rectangle srcRect = Rectangle.Empty;
            try
            {
                commandPalette = this.Value as FxCommandPalette;
                // The source rectangle starts one pixel in and spans minWidth by minHeight; when
                // any button is visible it moves down by minHeight + 2 to the second frame. For a
                // CommandPaletteSize of 100 by 40 this gives (1,1,98,38) or (1,41,98,38).
                srcRect = new Rectangle(1, 1, minWidth, minHeight);
                if (visibleButtons > 0)
                {
                    srcRect.Offset(0, minHeight + 2);
                }

                // The frame is stretched to ClientRectangle. The alternate image is used while the
                // palette's UseAlternateCommandPalette flag is set; a Value that is not a palette
                // throws here and lands in the catch.
                e.Graphics.DrawImage(
                    commandPalette.UseAlternateCommandPalette
                        ? commandPalette.ClassInfo.ClientSessionInfo.AlternateCommandPalette
                        : commandPalette.ClassInfo.ClientSessionInfo.CommandPalette,
                    ClientRectangle, srcRect,
                    GraphicsUnit.Pixel);
            }
            catch (Exception e1)
            {
                // Paint errors are only traced, together with the values that chose the source
                // rectangle, so they do not leave OnPaint.
                Trace.WriteLine("- Error paint palette: " + e1.Message);

                Trace.WriteLine("       sourceRectangle: " + srcRect);
                Trace.WriteLine("       visibleButtons: " + visibleButtons);
                Trace.WriteLine("       minWidth: " + minWidth);
                Trace.WriteLine("       minHeight: " + minHeight);
                if (commandPalette != null)
                {
                    Trace.WriteLine("       commandPalette.UseAlternateCommandPalette: " + commandPalette.UseAlternateCommandPalette);
                }
                if (commandPalette == null)
                {
                    Trace.WriteLine("       commandPalette ES NULL");
                }
                else
                {
                    if (commandPalette.UseAlternateCommandPalette)
                    {
                        try
                        {
                            Trace.WriteLine("       image to paint size: " + commandPalette.ClassInfo.ClientSessionInfo.CommandPalette.Size);
                        }
                        catch (Exception e2)
                        {
                            Trace.WriteLine("       ERROR getting image to paint size: " + e2.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            Trace.WriteLine("       image to paint size: " + commandPalette.ClassInfo.ClientSessionInfo.AlternateCommandPalette.Size);
                        }
                        catch (Exception e2)
                        {
                            Trace.WriteLine("       ERROR getting image to paint size: " + e2.Message);
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The top-level MouseDown handler is removed only if it was hooked; otherwise the
                // top-level control would keep a reference to this viewer.
                if (engageMouseDownEvent && TopLevelControl != null)
                {
                    TopLevelControl.MouseDown -= new MouseEventHandler(TopLevelControl_MouseDown);
                }

                if (alertTooltips != null && alertTooltips.Count > 0)
                {
                    // Keys are copied to an array before each tooltip is disposed. The dictionary
                    // is then dropped, so HideToolTips and the mouse handler see null and skip
                    // their work.
                    ToolTip[] tooltips = new ToolTip[alertTooltips.Count];
                    alertTooltips.Keys.CopyTo(tooltips, 0);
                    for (int i = 0; i < tooltips.Length; i++)
                    {
                        tooltips[i].Dispose();
                    }
                    alertTooltips = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            toolTipProvider = new ToolTip(components);

            Name = "FxCommandPaletteContentViewer";
        }
        #endregion

        public override void Translate()
        {
            // Only buttons whose Tag holds a localizable caption key are re-translated;
            // SetButtonProperties leaves Tag null for literal captions. The hover tooltip text
            // follows the new caption.
            foreach (FxCommandPaletteButton button in buttons)
            {
                if (button.Tag != null)
                {
                    button.Text = FxFramework.Framework.Translator.GetLocalizedString((string)button.Tag);
                    toolTipProvider.SetToolTip(button, button.Text);
                    button.Invalidate();
                }
            }
        }

        public override object Value
        {
            get { return base.Value; }
            set
            {
                // This is a reference comparison, so assigning the same palette again does
                // nothing. Any change unhooks the old palette before hooking the new one, so
                // events from a replaced palette stop reaching this viewer.
                if (base.Value != value)
                {
                    FxCommandPalette commandPalette  = base.Value as FxCommandPalette;
                    if (commandPalette != null)
                    {
                        commandPalette.ObjectsChanged -= commandPalette_ObjectsChanged;
                        commandPalette.CommandPropertiesChanged -= commandPalette_CommandPropertiesChanged;
                        commandPalette.UseAlternateCommandPaletteChanged -= commandPalette_UseAlternateCommandPaletteChanged;
                    }

                    base.Value = value;

                    commandPalette  = base.Value as FxCommandPalette;
                    if (commandPalette != null)
                    {
                        commandPalette.ObjectsChanged += commandPalette_ObjectsChanged;
                        commandPalette.CommandPropertiesChanged += commandPalette_CommandPropertiesChanged;
                        commandPalette.UseAlternateCommandPaletteChanged += commandPalette_UseAlternateCommandPaletteChanged;
                    }

                    // The buttons are rebuilt after every change, including when the new value is
                    // not a palette; in that case they are cleared and the tile is hidden.
                    commandPalette_ObjectsChanged(commandPalette, EventArgs.Empty);
                }
            }
        }

        void commandPalette_UseAlternateCommandPaletteChanged(object sender, EventArgs e)
        {
            // Switches every button to the matching image set and repaints the background, because
            // OnPaint reads the same flag to choose its image.
            FxCommandPalette commandPalette = Value as FxCommandPalette;
            foreach (FxCommandPaletteButton button in buttons)
            {
                button.UseAlternateImage = commandPalette.UseAlternateCommandPalette;
            }
            Invalidate();
        }

        void commandPalette_ObjectsChanged(object sender, EventArgs e)
        {
            FxCommandPalette commandPalette = Value as FxCommandPalette;
            IList commands = null;
            IList commandProperties = null;
            // Number of buttons to create. Commands and CommandProperties are read by the same
            // index, so Commands must hold at least as many entries as CommandProperties.
            int num = 0;
            FxClassInfo classInfo = null;
            if (commandPalette != null)
            {
                classInfo = commandPalette.ClassInfo;
                commands = commandPalette.Commands;
                commandProperties = commandPalette.CommandProperties;
                num = commandProperties == null ? 0 : commandProperties.Count;
            }

            // Old buttons are detached, unhooked and disposed before new ones are made. The
            // visible count restarts at zero because new buttons start with no properties.
            Controls.Clear();

            foreach (FxCommandPaletteButton button in buttons)
            {
                button.Click -= new EventHandler(button_Click);
                button.MouseDown -= new MouseEventHandler(button_MouseDown);
                button.MouseUp -= new MouseEventHandler(button_MouseUp);
                button.ShowTooltip -= new EventHandler(button_ShowTooltip);
                button.Dispose();
            }
            buttons.Clear();
            visibleButtons = 0;

            if (classInfo == null)
            {
                paletteVisible = false;
            }
            else
            {
                paletteVisible = true;
                // Example: a CommandPaletteSize of 100 by 40 gives minWidth 98 and minHeight 38.
                minWidth = (classInfo.ClientSessionInfo.CommandPaletteSize.Width - 2);
                minHeight = (classInfo.ClientSessionInfo.CommandPaletteSize.Height - 2);

                for (int i = 0; i < num; i++)
                {
                    FxCommandPaletteButton button = new FxCommandPaletteButton();
                    button.Click += new EventHandler(button_Click);
                    button.MouseDown += new MouseEventHandler(button_MouseDown);
                    button.MouseUp += new MouseEventHandler(button_MouseUp);
                    button.ShowTooltip += new EventHandler(button_ShowTooltip);
                    button.UseAlternateImage = commandPalette.UseAlternateCommandPalette;

                    Controls.Add(button);
                    buttons.Add(button);

                    // CommandIndex is the position in CommandProperties, and it is the index the
                    // mouse handlers pass to FxCommandPalette.Invoke.
                    button.CommandIndex = i;
                    FxClassCommandInfo commandInfo = (FxClassCommandInfo)commands[i];
                    button.CommandInfo = commandInfo;

                    int col = commandInfo.FxCommandAttribute.PaletteColor;
                    // The command's PaletteColor attribute value is the key into the session's
                    // table of palette cells, which supplies the button's bounds and its two image
                    // strips.
                    FxPaletteCommandInfo fxCommandInfo = (FxPaletteCommandInfo)classInfo.ClientSessionInfo.CommandPaletteCommandInfos[col];

                    // A command with no cell is traced and hidden. SetButtonProperties is not
                    // called here, so the button does not count toward visibleButtons until a
                    // later CommandPropertiesChanged.
                    if (fxCommandInfo == null)
                    {
                        Trace.WriteLine("Command " + commandInfo.DeclaringClassInfo.ClassType.Name + "." + commandInfo.Method.Name + " not found in palette. PaletteColor = " + commandInfo.FxCommandAttribute.PaletteColor);
                        button.Visible = false;
                    }
                    else
                    {
                        button.Bounds = fxCommandInfo.Bounds;
                        button.Image = fxCommandInfo.Images;
                        button.AlternateImage = fxCommandInfo.AlternateImages;
                        SetButtonProperties(button, (FxCommandProperties)commandProperties[i]);
                    }
                }
            }
            // Layout is asked to run again because the tile's visibility and minimum size may have
            // changed.
            FireLayoutRequired(PropertyViewer);
        }

        void commandPalette_CommandPropertiesChanged(object sender, FxCommandPropertiesChangedEventArgs args)
        {
            // Ignores events from a palette that is not the current Value; args.CommandIndex picks
            // the button by its position in buttons.
            if (sender == Value)
            {
                FxCommandPaletteButton button = (FxCommandPaletteButton)buttons[args.CommandIndex];
                SetButtonProperties(button, args.CommandProperties);
            }
        }

        private void SetButtonProperties(FxCommandPaletteButton button, FxCommandProperties properties)
        {
            // A button is shown only when it has an image and its properties say Visible.
            bool visible = ((button.Image != null) && properties.Visible);
            button.Visible = visible;

            // Holds the Visible flag of the previously applied properties, which is false for a
            // new button; comparing it with the new flag keeps visibleButtons in step.
            bool tooltipShowed = ((button.Properties != null) && button.Properties.Visible);

            // The reflected property named by the attribute's ToolTipProperty is looked up once
            // per button and cached in TooltipProperty. Property names are lowercased before
            // comparing, so a ToolTipProperty of enabled matches a property named Enabled, while
            // one containing any capital letter matches nothing.
            if(button.CommandInfo != null && !string.IsNullOrEmpty(button.CommandInfo.FxCommandAttribute.ToolTipText) &&
                !string.IsNullOrEmpty(button.CommandInfo.FxCommandAttribute.ToolTipProperty) && button.TooltipProperty == null)
            {
                foreach (PropertyInfo p in typeof(FxCommandProperties).GetProperties())
                {
                    if (p.Name.ToLower() == button.CommandInfo.FxCommandAttribute.ToolTipProperty)
                    {
                        button.TooltipProperty = p;
                        break;
                    }
                }
            }

            // Repaints only when the count crosses between zero and one, since OnPaint only checks
            // whether any button is visible. The increment branch invalidates before counting,
            // which is harmless because the paint runs later.
            if (tooltipShowed != properties.Visible)
            {
                if (tooltipShowed)
                {
                    visibleButtons--;
                    if (visibleButtons == 0)
                    {
                        Invalidate();
                    }
                }
                else
                {
                    if (visibleButtons == 0)
                    {
                        Invalidate();
                    }
                    visibleButtons++;
                }
            }

            // Stored before the tooltip check, because TooltipProperty is read from
            // button.Properties.
            button.Properties = properties;

            // When the watched property equals the attribute's ToolTipActionValue, the alert
            // tooltip is shown or refreshed; otherwise it is removed, but only for a visible
            // button.
            if (button.TooltipProperty != null)
            {
                if(button.TooltipProperty.GetValue(button.Properties, null).Equals(button.CommandInfo.FxCommandAttribute.ToolTipActionValue))
                {
                    ShowToolTip(button);
                }
                else if (button.Visible)
                {
                    HideToolTips(button);
                }
            }


            // Enabled state, caption and hover text are updated only for a visible button; a
            // hidden one keeps its last values.
            if (visible)
            {
                button.Enabled = properties.Enabled;

                // For a localizable caption the key goes in Tag, so Translate can redo the text
                // when the language changes.
                if (FxTranslator.IsLocalizable(properties.Caption))
                {
                    button.Tag = properties.Caption;
                    button.Text = FxFramework.Framework.Translator.GetLocalizedString(properties.Caption);                    
                }
                else
                {
                    button.Tag = null;
                    button.Text = properties.Caption;
                }
                
                toolTipProvider.SetToolTip(button, button.Text);
                button.Invalidate();
            }
        }


        #region IFxTile Members

        public bool TileVisible
        {
            // True whenever the palette has class info, even when no button is visible.
            get { return this.paletteVisible; }
        }

        #endregion

        #region IFxViewer Members

        public override FxWidthStyle WidthStyle
        {
            get { return FxWidthStyle.Fixed; }
        }

        public override int MinWidth
        {
            get { return this.minWidth; }
        }

        public override FxHeightStyle HeightStyle
        {
            get { return FxHeightStyle.Fixed; }
        }

        public override int MinHeight
        {
            get { return this.minHeight; }
        }

        #endregion

        /// <summary>
        /// One tile per row.
        /// </summary>
        public int MaxPerRow
        {
            get { return 1; }
        }
        
        private void button_ShowTooltip(object sender, EventArgs e)
        {
            FxCommandPaletteButton button = sender as FxCommandPaletteButton;
            if (button != null)
            {
                ShowToolTip(button);
            }
        }

        /// <summary>
        /// Falls back to this viewer while it is not yet inside a top-level control, so the
        /// positioning code always has a control to measure.
        /// </summary>
        private Control GetTopLevelControl()
        {
            if (TopLevelControl == null)
            {
                return this;
            }
            return TopLevelControl;
        }

        /// <summary>
        /// A null argument hides the alerts of every button. Tooltips are matched to buttons by
        /// comparing their title with the button's localized ToolTipTitle, so all alerts that share
        /// a title are removed together.
        /// </summary>
        private void HideToolTips(FxCommandPaletteButton buttonAction)
        {
            if (alertTooltips != null)
            {
                foreach (FxCommandPaletteButton button in buttons)
                {
                    if ((buttonAction == null || buttonAction.Equals(button)))
                    {
                        button.MustShowTooltip = false;

                        // Matches are collected and removed after the loop, because removing keys
                        // while enumerating alertTooltips.Keys would throw.
                        List<ToolTip> keysToRemove = new List<ToolTip>();

                        foreach (ToolTip tooltip in alertTooltips.Keys)
                        {
                            string title = FxFramework.Framework.Translator.GetLocalizedString(button.CommandInfo.FxCommandAttribute.ToolTipTitle);
                            if (title == tooltip.ToolTipTitle)
                            {
                                tooltip.Hide(GetTopLevelControl());
                                keysToRemove.Add(tooltip);
                            }
                        }

                        if (keysToRemove.Count > 0)
                        {
                            for (int i = keysToRemove.Count - 1; i >= 0 && i < keysToRemove.Count; i--)
                            {
                                alertTooltips.Remove(keysToRemove[i]);
                                keysToRemove[i].Dispose();
                            }

                            if(alertTooltips != null && alertTooltips.Count > 0 && GetTopLevelControl() != null)
                            {
                                // The remaining alerts are measured again starting from the
                                // minimum width, with 15 pixels added to each measured text, and
                                // are then restacked so no gap is left.
                                ToolTip[] tooltips = new ToolTip[alertTooltips.Count];
                                alertTooltips.Keys.CopyTo(tooltips, 0);

                                using (Graphics g = GetGraphics(this))
                                {
                                    tooltipWidth = minTooltipWidth;
                                    for (int i = 0; i < tooltips.Length; i++)
                                    {
                                        string tooltip = tooltips[i].GetToolTip(GetTopLevelControl());
                                        int width = (int)g.MeasureString(tooltip, Font).Width + 15;
                                        tooltipWidth = Math.Max(width, tooltipWidth);
                                    }
                                }
                                tooltipWidth = Math.Max(minTooltipWidth, tooltipWidth);

                                for (int i = 0; i < tooltips.Length; i++)
                                {
                                    string tooltip = tooltips[i].GetToolTip(GetTopLevelControl());

                                    // Slot i is placed up from the bottom of the top-level control
                                    // by this viewer's height plus (i + 1) tooltip heights. With a
                                    // top-level control of 800 by 600, a viewer 40 high and a
                                    // width of 320, slot 0 is at (480, 505) and slot 1 at (480,
                                    // 450).
                                    Point location = new Point(GetTopLevelControl().Width - tooltipWidth, GetTopLevelControl().Height - (Height + (tooltipHeight * (i + 1))));
                                    if (alertTooltips[tooltips[i]] != location)
                                    {
                                        // Hay que reescribir los tooltips por si ha cambiado. Hauria de ser un cas rar
                                        tooltips[i].Hide(GetTopLevelControl());
                                        alertTooltips[tooltips[i]] = location;
                                        tooltips[i].Show(tooltip, GetTopLevelControl(), location);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ShowToolTip(FxCommandPaletteButton button)
        {
            // The top-level MouseDown handler is hooked on the first alert shown while this viewer
            // has a top-level control; if there is none yet, a later call hooks it.
            if (engageMouseDownEvent == false && TopLevelControl != null)
            {
                TopLevelControl.MouseDown += new MouseEventHandler(TopLevelControl_MouseDown);
                engageMouseDownEvent = true;
            }
            
            string tooltipText = FxFramework.Framework.Translator.GetLocalizedString(button.CommandInfo.FxCommandAttribute.ToolTipText);
            string title = FxFramework.Framework.Translator.GetLocalizedString(button.CommandInfo.FxCommandAttribute.ToolTipTitle);

            // move becomes the one-based slot for this alert: the position of an existing tooltip
            // with the same title in the key enumeration, or one past the last when none matches.
            // With two alerts open and no match, move is 3, so the new alert sits three tooltip
            // heights up.
            int move = 1;
            ToolTip alertToolTip = null;
            if (alertTooltips != null && alertTooltips.Count > 0)
            {
                foreach (ToolTip tooltip in alertTooltips.Keys)
                {
                    if (tooltip.ToolTipTitle == title)
                    {
                        alertToolTip = tooltip;
                        break;
                    }
                    move++;
                }
            }
            
            bool isNew = false;
            if (alertToolTip == null)
            {
                alertToolTip = new ToolTip();
                isNew = true;
            }
            // An existing tooltip with the same title is reused and its settings refreshed, so one
            // title never has two alerts.
            alertToolTip.ShowAlways = true;
            alertToolTip.IsBalloon = false;
            alertToolTip.ToolTipTitle = title;
            alertToolTip.ToolTipIcon = button.CommandInfo.FxCommandAttribute.ToolTipIcon;

            // Mono: ToolTip.Show falla si el control aun no esta en un formulario (.NET no lo muestra)
            if (button.Visible && TopLevelControl != null)
            {
                using (Graphics g = GetGraphics(this))
                {
                    // tooltipWidth only grows here; HideToolTips resets it.
                    int width = (int)g.MeasureString(tooltipText, Font).Width + 15;
                    tooltipWidth = Math.Max(width, tooltipWidth);
                }
                tooltipWidth = Math.Max(minTooltipWidth, tooltipWidth);

                Point location = new Point(GetTopLevelControl().Width - tooltipWidth, GetTopLevelControl().Height - (Height + tooltipHeight*move));
                // A new alert is registered at the computed point. An existing one keeps its
                // recorded point when that point has a positive X and the computed Y is positive.
                if (isNew)
                {
                    alertTooltips.Add(alertToolTip, location);
                }
                else
                {
                    Point oldLocation = alertTooltips[alertToolTip];
                    if (oldLocation.X > 0 && location.Y > 0)
                    {
                        location = oldLocation;
                    }
                }

                alertTooltips[alertToolTip] = location;
                alertToolTip.Show(tooltipText, GetTopLevelControl(), location);

                if (alertTooltips.Count > 0)
                {
                    // Com es claro que el que importa es el X assumirem que tots son iguals i solsament mesurem el primer
                    bool move2 = false;
                    ToolTip[] tooltips = new ToolTip[alertTooltips.Count];
                    alertTooltips.Keys.CopyTo(tooltips, 0);
                    int x = alertTooltips[tooltips[0]].X;
                    for (int i = 1; i < tooltips.Length; i++)
                    {
                        if (alertTooltips[tooltips[i]].X != x)
                        {
                            move2 = true;
                            break;
                        }
                    }

                    // An X that differs from the first alert's means tooltipWidth changed. In that
                    // case every alert is laid out again by its index in the key array and reshown
                    // only where its point moved.
                    if (move2)
                    {
                        for (int i = 0; i < tooltips.Length; i++)
                        {
                            tooltipText = tooltips[i].GetToolTip(GetTopLevelControl());
                            location = new Point(GetTopLevelControl().Width - tooltipWidth, GetTopLevelControl().Height - (Height + tooltipHeight * (i + 1)));

                            if (alertTooltips[tooltips[i]] != location)
                            {
                                // Hay que reescribir los tooltips por si ha cambiado. Hauria de ser un cas rar
                                tooltips[i].Hide(GetTopLevelControl());
                                alertTooltips[tooltips[i]] = location;
                                tooltips[i].Show(tooltipText, GetTopLevelControl(), location);
                            }
                        }
                        
                    }
                }
            }

            // Set whether or not the alert could be placed.
            button.MustShowTooltip = true;
        }

        /// <summary>
        /// Hit test in the top-level control's client coordinates, the same space the alert points
        /// were given in. A press hits an alert when X is at or right of its left edge and Y is
        /// within tooltipHeight below its top; there is no right-hand limit.
        /// </summary>
        private void TopLevelControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (alertTooltips != null && alertTooltips.Count > 0)
            {
                // Buttons are gathered first and hidden afterwards, because HideToolTips removes
                // entries from alertTooltips, which is being enumerated here.
                ArrayList tooltipButtons = new ArrayList();
                foreach (ToolTip tooltip in alertTooltips.Keys)
                {
                    if (e.X >= alertTooltips[tooltip].X && e.Y >= alertTooltips[tooltip].Y && e.Y <= alertTooltips[tooltip].Y + tooltipHeight)
                    {
                        foreach (FxCommandPaletteButton button in buttons)
                        {
                            // Only the first button with a matching title is taken; HideToolTips
                            // then clears every alert with that title.
                            string title = FxFramework.Framework.Translator.GetLocalizedString(button.CommandInfo.FxCommandAttribute.ToolTipTitle);
                            if (title == tooltip.ToolTipTitle)
                            {
                                tooltipButtons.Add(button);
                                break;
                            }
                        }
                    }
                }

                if (tooltipButtons.Count > 0)
                {
                    for (int i = tooltipButtons.Count - 1; i >= 0 && i < tooltipButtons.Count; i--)
                    {
                        HideToolTips(tooltipButtons[i] as FxCommandPaletteButton);
                    }
                }
            }            
        }

        /// <summary>
        /// The three mouse handlers call Invoke with the button's CommandIndex and differ only in
        /// the second argument: null for Click, true for a left-button press, and false for a
        /// release of any button.
        /// </summary>
        private void button_Click(object sender, EventArgs e)
        {
            FxCommandPaletteButton button = (FxCommandPaletteButton)sender;
            FxCommandPalette commandPalette = (FxCommandPalette)Value;
            // Invoke returns an exception instead of throwing it; a returned error is shown in a
            // message box together with its inner exception.
            Exception ex = commandPalette.Invoke(button.CommandIndex, null);
            if (ex != null)
            {
                ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(ex.Message, ex.InnerException, "!strMessageBoxTitleError",
                    MessageBoxIcon.Exclamation, MessageBoxButtons.OK, FxStackChange.DontCare);
            }
        }

        private void button_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                FxCommandPaletteButton button = (FxCommandPaletteButton)sender;
                FxCommandPalette commandPalette = (FxCommandPalette)Value;
                Exception ex = commandPalette.Invoke(button.CommandIndex, true);
                if (ex != null)
                {
                    ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(ex.Message, ex.InnerException, "!strMessageBoxTitleError",
                        MessageBoxIcon.Exclamation, MessageBoxButtons.OK, FxStackChange.DontCare);
                }
            }
        }

        private void button_MouseUp(object sender, MouseEventArgs e)
        {
            FxCommandPaletteButton button = (FxCommandPaletteButton)sender;
            FxCommandPalette commandPalette = (FxCommandPalette)Value;
            Exception ex = commandPalette.Invoke(button.CommandIndex, false);
            if (ex != null)
            {
                ((FxFramework)FxFramework.Client).ApplicationMessages.ShowMessageBox(ex.Message, ex.InnerException, "!strMessageBoxTitleError",
                    MessageBoxIcon.Exclamation, MessageBoxButtons.OK, FxStackChange.DontCare);
            }
        }

      
        /// <summary>
        /// These explicit interface members forward to the inherited Control properties.
        /// </summary>
        DockPaddingEdges IFxTile.DockPadding
        {
            get { return DockPadding; }
        }

        Rectangle IFxTile.Bounds
        {
            get { return this.Bounds; }
            set { Bounds = value; }
        }

        int IFxViewer.Width
        {
            get { return Width; }
            set { Width = value; }
        }

        int IFxViewer.Height
        {
            get { return Height; }
            set { Height = value; }
        }
    }

    /// <summary>
    /// Button drawn entirely from an image strip, where each state is a frame of client size laid
    /// side by side, spacing.Width apart.
    /// </summary>
    public class FxImageButton : Button
    {
        private Container components = null;
        /// <summary>
        /// StateOffset, ImageOffset and Spacing take effect on the next paint, because their
        /// setters do not invalidate.
        /// </summary>
        private Size stateOffset;
        private Point imageOffset;
        private Size spacing;
        private Image image;
        private Image alternateImage;
        private bool useAlternateImage;
        /// <summary>
        /// Current visual state; its integer value picks the frame in OnPaint.
        /// </summary>
        private FxControlStyles style;
        /// <summary>
        /// When set, OnPaint draws the first frame whatever the state.
        /// </summary>
        private bool transparent;

        public FxImageButton()
        {
            // Inicializa el diseñador de componentes
            InitializeComponent();

            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // Sin doble buffer: el de Button (Mono) no muestra lo que pinta OnPaint
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);

            Style = FxControlStyles.Normal;
        }

        /// <summary>
        /// Left empty so that the background is not erased; OnPaint draws over it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }
        #endregion

        public Size StateOffset
        {
            get { return this.stateOffset; }
            set { this.stateOffset = value; }
        }

        public Point ImageOffset
        {
            get { return this.imageOffset; }
            set { this.imageOffset = value; }
        }

        public Size Spacing
        {
            get { return this.spacing; }
            set { this.spacing = value; }
        }

        /// <summary>
        /// The setters of the two images and of UseAlternateImage repaint only when the value
        /// actually changes, with the images compared by reference.
        /// </summary>
        public Image Image
        {
            get { return this.image; }
            set
            {
                if (this.image != value)
                {
                    this.image = value;
                    Invalidate();
                }
            }
        }

        public Image AlternateImage
        {
            get { return this.alternateImage; }
            set
            {
                if (this.alternateImage != value)
                {
                    this.alternateImage = value;
                    Invalidate();
                }
            }
        }

        public bool UseAlternateImage
        {
            get { return this.useAlternateImage; }
            set
            {
                if (this.useAlternateImage != value)
                {
                    this.useAlternateImage = value;
                    Invalidate();
                }
            }
        }

        protected virtual FxControlStyles Style
        {
            get { return this.style; }
            set
            {
                if (style != value)
                {
                    style = value;
                    Invalidate();
                }
            }
        }


        public bool Transparent
        {
            get { return this.transparent; }
            set { this.transparent = value; }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Style follows the mouse and the enabled state: over on enter, pressed on a left
            // press, normal on leave or release, and disabled throughout while the button is
            // disabled.
            Style = Enabled ? FxControlStyles.Over : FxControlStyles.Disabled;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Style = Enabled ? FxControlStyles.Normal : FxControlStyles.Disabled;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                Style = Enabled ? FxControlStyles.Pressed : FxControlStyles.Disabled;
            }
            // Called on every press of any mouse button, after the style update.
            FxFramework.Framework.ActionIsRequired();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Style = Enabled ? FxControlStyles.Normal : FxControlStyles.Disabled;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Style = Enabled ? FxControlStyles.Normal : FxControlStyles.Disabled;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The alternate strip is drawn while UseAlternateImage is set. With no image for the
            // chosen strip nothing is painted, and because OnPaintBackground is empty the area is
            // not cleared either.
            Image image = useAlternateImage ? alternateImage : this.image;

            if (image != null)
            {
                int styleValue = transparent ? 0 : (int)style;

                // The source rectangle has the client size and starts at ImageOffset plus
                // StateOffset, moved right by the style value times spacing.Width, so the image is
                // drawn unscaled. With ImageOffset (10, 20), StateOffset (0, 0), a spacing width
                // of 30 and a style value of 2, the source starts at x 70, y 20.
                e.Graphics.DrawImage(image, ClientRectangle,
                    ImageOffset.X + StateOffset.Width + (styleValue * spacing.Width),
                    ImageOffset.Y + StateOffset.Height, ClientRectangle.Width, ClientRectangle.Height, GraphicsUnit.Pixel);
            }
        }
    }
}
