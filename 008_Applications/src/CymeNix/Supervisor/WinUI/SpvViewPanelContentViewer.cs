/*
 * Shows one view panel as a tile in one of two modes. In camera mode it draws the camera's
 * reference image (or a no-camera image), the unit and camera names, and a border for the
 * selected, hovered or normal state. In tour mode it hosts child controls for editing which
 * configuration monitors a tour cycles through and how long it waits between them. All drawing
 * goes into an offscreen bitmap used as BackgroundImage, which PaintBackGroundControl redraws and
 * then invalidates. Setting Value moves the event subscriptions and the camera cache lock to the
 * new wrapper. Every tour edit follows the same steps: edit clone, change, Save, then adopt the
 * cached version.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using System.Reflection;

namespace CymeNix.Supervisor.WinUI
{
    /// <summary>
    /// Content viewer whose Value is expected to be a SpvViewPanelWrapper; any other value leaves
    /// most handlers inert because they test for that type.
    /// </summary>
    public class SpvViewPanelContentViewer : FxContentViewer
  {
    /// <summary>
    /// Display rectangle shifted right and down by max(1, FontSize/10). Black text is drawn here
    /// under the white text to form a shadow; at width 240, FontSize is 20 and the shift is 2
    /// pixels.
    /// </summary>
    private Rectangle shadowRect;
    /// <summary>
    /// Offscreen surface the size of DisplayRectangle, also assigned as BackgroundImage. OnResize
    /// replaces it with a new bitmap whenever the display size is positive.
    /// </summary>
    private Bitmap backgroundBitmap;
    /// <summary>
    /// Loaded once in the constructor and stretched over the tile whenever referenceImageBitmap is
    /// null.
    /// </summary>
    private Bitmap noCameraBitmap;
    /// <summary>
    /// Reset to null at the start of each ReadCameraInfo, so a panel without camera, unit or image
    /// file shows noCameraBitmap.
    /// </summary>
    private Bitmap referenceImageBitmap;
    /// <summary>
    /// Drawn above cameraName as a two-line caption, and only while the wrapper's TextOnTop is set
    /// and a reference image exists.
    /// </summary>
    private string unitName;
    private string cameraName;   
    /// <summary>
    /// One of the three border pens. PaintBackGroundControl picks them by priority: selected, then
    /// mouse-over, then normal.
    /// </summary>
    private Pen selectedPen;
    private Pen overPen;
    private Pen normalPen;
    private bool isSelected;
    private bool mouseIsOver;
    /// <summary>
    /// Used both as the pen width and as the thickness of the band SelectionRegion invalidates.
    /// </summary>
    private int penWidth = 5;
    private bool paintBorder = true;
    /// <summary>
    /// Backing delegate for the ObjectByDropChanged event; it is raised only from OnDragDrop.
    /// </summary>
    private ViewPanelCameraChangedEventHandler onChangedByDrop;
    private FxListView confList;
    private FxCheckBox addAll;
    private FxButton cleanSelection;
    private FxButton removeSelected;
    private FxButton changeTime;
    /// <summary>
    /// Single column of confList. Its Width is set to -1 after items are added.
    /// </summary>
    private FxColumnHeader column;
    /// <summary>
    /// Text box holding the tour's TimeToChange as text; changeTime_Click parses it.
    /// </summary>
    private FxTextBox numericUpDown;
    /// <summary>
    /// Assigned from the wrapper only when it is a monitor tour. After each save it is replaced by
    /// the cached version of the saved clone, so later edits start from saved data.
    /// </summary>
    private SpvTourMonitor monitorTour = null;
    /// <summary>
    /// Mirrors the configuration monitors listed in confList. AddMonitorConfTourToList checks it to
    /// reject duplicates, and the remove paths keep it in step with the list.
    /// </summary>
    private ArrayList monitorConfigurations = new ArrayList();
    private IContainer components = null;

    public SpvViewPanelContentViewer()
    {
      // Runs first so that Size is 80x60 and the font is set before the values below are computed.
      // With width 80, FontSize is 80*10/120 = 6 and the shadow offset is max(1, 0) = 1.
      InitializeComponent();
      FxControlStyles style = FxControlStyles.Select;
      CymeNix.Framework.WinUI.FxSkin.FxStyleInformation info = FxViewer.Skin.GetStyleInformation(style);
      this.selectedPen = new Pen(info.GetForegroundBrush(), this.penWidth);      
      this.shadowRect = new Rectangle(this.DisplayRectangle.X + Math.Max(1, this.FontSize/10),
                                      this.DisplayRectangle.Y + Math.Max(1, this.FontSize/10),
                                      this.DisplayRectangle.Width,this.DisplayRectangle.Height);

      style = FxControlStyles.MouseOver;
      info = FxViewer.Skin.GetStyleInformation(style);
      this.overPen = new Pen(info.GetForegroundBrush(), this.penWidth);
      
      // The normal pen uses the Disable style's background brush if the control is disabled at
      // construction time.
      style = this.Enabled ? FxControlStyles.Normal : FxControlStyles.Disable;
      info = FxViewer.Skin.GetStyleInformation(style);
      this.normalPen = new Pen(info.GetBackgroundBrush(), this.penWidth);
      
      // Sized from the designer size set in InitializeComponent; OnResize replaces it when the
      // control is laid out.
      this.backgroundBitmap = new Bitmap(this.DisplayRectangle.Width, this.DisplayRectangle.Height);
      this.BackgroundImage = this.backgroundBitmap;
 
      string imgDir = @"\Images\";
      // Reads nocamera.png from the assembly's embedded resources under the ContentViewers.Images
      // namespace.
      this.noCameraBitmap = new Bitmap(FxFramework.Framework.GetResourceStream(Assembly.GetExecutingAssembly(),
                                         "CymeNix.Supervisor.WinUI.ContentViewers.Images", 
                                         "nocamera.png", imgDir, false));
    }    
    
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if(components != null) components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Control Designer generated code

    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // SpvViewPanelContentViewer
      //
      this.AllowDrop = true;
      this.Font = new Font(FontFamily.GenericSansSerif, this.FontSize, FontStyle.Bold);
      this.Name = "SpvViewPanelContentViewer";
      this.Size = new System.Drawing.Size(80, 60);
      this.ResumeLayout(false);
      
    }
	  #endregion

    #region Class implementation

    /// <summary>
    /// Integer scale of the width: 120 gives 10, 80 gives 6 and 240 gives 20. It sets the bold
    /// camera-mode font size and the shadow offset.
    /// </summary>
    private int FontSize
    {
      get{return this.Width * 10 / 120;}
    }

    /// <summary>
    /// The order is fixed. Detach from the old wrapper and unlock its camera while Value still
    /// refers to it. Then store the new value, build the mode, read and paint, subscribe, load the
    /// tour's saved links, and finally lock the new camera.
    /// </summary>
    public override object Value
    {
      set{
          SpvViewPanelWrapper oldViewPanel = this.Value as SpvViewPanelWrapper;
          if(oldViewPanel != null)
          {
            oldViewPanel.BeforeViewPanelChanged -= new System.EventHandler(this.spvViewPanelWrapper_BeforeViewPanelChanged);
            oldViewPanel.ViewPanelChanged -= new System.EventHandler(this.spvViewPanelWrapper_ViewPanelChanged);
            oldViewPanel.TextOnTopChanged -= new System.EventHandler(this.spvViewPanelWrapper_TextOnTopChanged);
            oldViewPanel.ViewPanelCameraChanged -= new EventHandler(this.viewPanel_CameraChanged);
            oldViewPanel.BeforeViewPanelCameraChanged -= new EventHandler(this.spvViewPanelWrapper_BeforeViewPanelCameraChanged);
            oldViewPanel.IsMonitorTourChanged -=new EventHandler(this.spvViewPanelWrapper_IsMonitorTourChanged);
            oldViewPanel.ConfigurationMonitorAdded -= new EventHandler(this.spvViewPanelWrapper_ConfigurationMonitorAdded);
            // Must run before base.Value changes, because LockUnlockCameraInCache finds the camera
            // through this.Value.
            LockUnlockCameraInCache(false);
          }
          base.Value = value;
          SpvViewPanelWrapper newViewPanel = value as SpvViewPanelWrapper;
          if(newViewPanel != null)
          {
            if(newViewPanel.IsMonitorTour)
            {
              // Must be assigned before CreateTourControls, which builds nothing when monitorTour
              // is null. The 8-point font is set first because the tour controls are sized by
              // measuring text in this.Font.
              monitorTour = newViewPanel.MonitorTour != null ? newViewPanel.MonitorTour.GetObject() as SpvTourMonitor : null;
              this.Font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Regular);
              CreateTourControls();
            }
            else
              this.Font = new Font(FontFamily.GenericSansSerif,this.FontSize, FontStyle.Bold);

            // Fills the camera fields that the following paint uses.
            this.ReadCameraInfo();
            this.PaintBackGroundControl(null);
            
            newViewPanel.BeforeViewPanelChanged += new System.EventHandler(this.spvViewPanelWrapper_BeforeViewPanelChanged);
            newViewPanel.ViewPanelChanged += new System.EventHandler(this.spvViewPanelWrapper_ViewPanelChanged);
            newViewPanel.TextOnTopChanged += new System.EventHandler(this.spvViewPanelWrapper_TextOnTopChanged);
            newViewPanel.ViewPanelCameraChanged+= new EventHandler(viewPanel_CameraChanged);
            newViewPanel.BeforeViewPanelCameraChanged += new EventHandler(this.spvViewPanelWrapper_BeforeViewPanelCameraChanged);
            newViewPanel.IsMonitorTourChanged +=new EventHandler(this.spvViewPanelWrapper_IsMonitorTourChanged);            
            newViewPanel.ConfigurationMonitorAdded +=new EventHandler(this.spvViewPanelWrapper_ConfigurationMonitorAdded);
            
            if(monitorTour != null)
            {
              if(!monitorTour.SelectAllConfigurations)
              {
                // Queries the saved tour-to-configuration links whose Tour equals this tour. This
                // only happens when the tour does not select all configurations, since otherwise
                // the list shows a placeholder instead.
                FxCollection col = new FxCollection(typeof(SpvMonitorConfigurationTour));
                col.AddCondition("Tour",FxOperator.Equal, this.monitorTour);
                col.GetObjects();
                if(col.HaveObjects())
                {
                  SpvConfigurationMonitor confMonitor;
                  foreach(SpvMonitorConfigurationTour monConf in col.Objects)
                  {
                    confMonitor = monConf.ConfigurationMonitor.GetObject() as SpvConfigurationMonitor;
                    // create is false because these links already exist; only the list and the
                    // mirror list are filled, and nothing is saved.
                    this.AddMonitorConfTourToList(confMonitor, false);
                  }
                  this.column.Width = -1;
                }
              }
              this.PaintBackGroundControl(null);
            }
            // Paired with the unlock done on the old wrapper, before-change events and
            // DisposeCacheObject.
            LockUnlockCameraInCache(true);
          }
      }
      get{
            return base.Value;
         }
    }

    /// <summary>
    /// These minimums match the 80x60 designer size; both dimensions scale with the container.
    /// </summary>
    public override int MinWidth
    {
      get{return 80;}
    }

    public override int MinHeight
    {
      get{return 60;}
    }

    public override FxWidthStyle WidthStyle
    {
      get{return FxWidthStyle.Scale;}
    }

    public override FxHeightStyle HeightStyle
    {
      get{return FxHeightStyle.Scale;}
    }

    #region Events Procedures
    
    /// <summary>
    /// Fired after the panel is replaced. BeforeViewPanelChanged has already unlocked the old
    /// camera, so this rereads the panel, locks the new camera and repaints.
    /// </summary>
    private void spvViewPanelWrapper_ViewPanelChanged(object sender, System.EventArgs e)
    {
      this.ReadCameraInfo();
      this.LockUnlockCameraInCache(true);
      this.PaintBackGroundControl(null);
    }

    /// <summary>
    /// Locks or unlocks, in the framework cache, the DB object of the camera currently referenced
    /// through this.Value. Callers must call it while Value and its panel point at the camera
    /// meant, so unlocks happen before a change and locks after it.
    /// </summary>
    private void LockUnlockCameraInCache(bool lockCamera)
    {
      SpvViewPanelWrapper control = this.Value as SpvViewPanelWrapper;
      if(control != null)
      {
        SpvViewPanel viewPanel = control.ViewPanel;
        if(viewPanel != null && viewPanel.Camera != null)
        {
          if(lockCamera)
            FxFramework.Framework.FrameworkCache.LockObject(viewPanel.Camera.GetDBObject());
          else
            FxFramework.Framework.FrameworkCache.UnlockObject(viewPanel.Camera.GetDBObject());
        }
      }
    }

    /// <summary>
    /// Lets the owner release the cache lock when the viewer is discarded without first receiving a
    /// new Value.
    /// </summary>
    public void DisposeCacheObject()
    {
      this.LockUnlockCameraInCache(false);
    }

    /// <summary>
    /// Runs before the camera reference changes; afterwards the lock call would reach the new
    /// camera instead.
    /// </summary>
    private void spvViewPanelWrapper_BeforeViewPanelCameraChanged(object sender, System.EventArgs e)
    {
      this.LockUnlockCameraInCache(false);
    }
    
    private void viewPanel_CameraChanged(object sender, System.EventArgs e)
    {
      this.ReadCameraInfo();
      this.LockUnlockCameraInCache(true);
      this.PaintBackGroundControl(null);
    }       
    
    private void spvViewPanelWrapper_TextOnTopChanged(object sender, System.EventArgs e)
    {
      this.PaintBackGroundControl(null);
    }
    
    private void spvViewPanelWrapper_BeforeViewPanelChanged(object sender, System.EventArgs e)
    {
      this.LockUnlockCameraInCache(false);
    }
    
    private void spvViewPanelWrapper_IsMonitorTourChanged(object sender, System.EventArgs e)
    {
      this.PaintBackGroundControl(null);
    }
    
    protected override void OnResize(EventArgs e)
    {
      SpvViewPanelWrapper control = this.Value as SpvViewPanelWrapper;
      // Tour mode uses a fixed regular font here, and camera mode a bold font scaled by FontSize.
      if(control != null && control.IsMonitorTour)
        this.Font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Regular);

      else
        this.Font = new Font(FontFamily.GenericSansSerif,this.FontSize, FontStyle.Bold);

      this.shadowRect = new Rectangle(this.DisplayRectangle.X + Math.Max(1, this.FontSize/10),
                                      this.DisplayRectangle.Y + Math.Max(1, this.FontSize/10),
                                      this.DisplayRectangle.Width,this.DisplayRectangle.Height);      
      
      if(this.backgroundBitmap != null)
      {
        // Bitmap cannot be created with a zero or negative size, so during collapsed layouts the
        // old bitmap is kept.
        if(this.DisplayRectangle.Width > 0 && this.DisplayRectangle.Height > 0)
        {
          this.backgroundBitmap.Dispose();
          this.backgroundBitmap = new Bitmap(this.DisplayRectangle.Width, this.DisplayRectangle.Height);
          this.BackgroundImage = this.backgroundBitmap;
          // Requires the exact wrapper type, so a null value or any other type skips the repaint.
          if(this.Value != null && this.Value.GetType() == typeof(SpvViewPanelWrapper))
            this.PaintBackGroundControl(null);
        }
      }
      // Called after the bitmap swap, so handlers of the base resize see the new background.
      base.OnResize(e);
    }

    /// <summary>
    /// Redraws the whole offscreen bitmap for the current mode, then invalidates either the given
    /// region (the border band for state changes) or the whole control.
    /// </summary>
    private void PaintBackGroundControl(Region invalidateRegion)
    {
      using(Graphics g = Graphics.FromImage(this.backgroundBitmap))
      {
        SpvViewPanelWrapper control = this.Value as SpvViewPanelWrapper;
        if(control != null && control.IsMonitorTour)
        {          
          //Paint tour monitor controls.
          int nextY;
          // Tour mode: a plain Lock-style background with white text. nextY is a vertical cursor
          // advanced by each measured text height plus separations.
          g.FillRectangle(FxViewer.Skin.GetBrush(FxViewer.Skin.GetBackColor(FxControlStyles.Lock)), 
                          this.DisplayRectangle);
          
          Size sep = FxViewer.Separation;
          // This sequence of heights is repeated as originY in CreateTourControls to place
          // confList below the text; both must change together.
          nextY = sep.Height;
          string str = "";

          using(Font font = new Font(this.Font, FontStyle.Bold))
          {
            str = FxFramework.Framework.Translator.GetLocalizedString("!strMonitorTourConfigurationTitle");
            // For example, with separation height 5 and a title 14 pixels tall, nextY becomes 5 +
            // 14 + 5 = 24, where the icon and message start.
            nextY += (int)g.MeasureString(str, font).Height;
            g.DrawString(str, font, FxViewer.Skin.GetBrush(Color.White), 
                        new Point(FxViewer.Separation.Width, FxViewer.Separation.Height));
            nextY += FxViewer.Separation.Height;
          }

          string imgDir = @"\Images\";
          // The icon is loaded from resources on each paint and disposed when the block ends.
          using(Bitmap icon = new Bitmap(FxFramework.Framework.GetResourceStream(Assembly.GetExecutingAssembly(),
                                                  "CymeNix.Supervisor.WinUI.ContentViewers.Images", 
                                                  "SpvInformation.png", imgDir, false)))
          {
            g.DrawImage(icon, new Point(FxViewer.Separation.Width, nextY));
            str = FxFramework.Framework.Translator.GetLocalizedString("!strMonitorTourConfigurationMessage");
            // The message wraps inside a rectangle that starts to the right of the icon.
            g.DrawString(str, this.Font, FxViewer.Skin.GetBrush(Color.White), 
                         new Rectangle(2 * FxViewer.Separation.Width + icon.Width, nextY,
                         this.Width - FxViewer.Separation.Width * 2,
                         this.Height - FxViewer.Separation.Height * 2));
          }

          nextY += (int)g.MeasureString(str, this.Font).Height + FxViewer.Separation.Height;
          nextY += FxViewer.Separation.Height;
          str = FxFramework.Framework.Translator.GetLocalizedString("!strMonitorConfigurationSelectedList");
          g.DrawString(str, this.Font, FxViewer.Skin.GetBrush(Color.White), 
                       new Point(FxViewer.Separation.Width, nextY));

          nextY += (int)g.MeasureString(str, this.Font).Height + FxViewer.Separation.Height;
          nextY += FxViewer.Separation.Height;
          str = FxFramework.Framework.Translator.GetLocalizedString("!strTimeBetweenConfigurations");
          g.DrawString(str, this.Font, FxViewer.Skin.GetBrush(Color.White), 
            new Point(FxViewer.Separation.Width, this.numericUpDown != null ? this.numericUpDown.Top : 0));
        }
        else
        {
          // Camera mode: fill the background, then draw the reference image or the no-camera image
          // stretched over the display rectangle.
          g.FillRectangle(FxViewer.Skin.GetBrush(this.BackColor), this.DisplayRectangle);
          if(this.referenceImageBitmap != null)
          {
            g.DrawImage(this.referenceImageBitmap, this.DisplayRectangle);
            if(control != null && control.TextOnTop)
            {
              using(StringFormat format = StrFormat())
              {
                // The black pass in the shifted rectangle goes first so that the white pass covers
                // it, leaving a shadow offset down and right.
                g.DrawString(this.unitName + "\n" + cameraName, this.Font, Brushes.Black, this.shadowRect, format);
                g.DrawString(this.unitName + "\n" + cameraName, this.Font, Brushes.White, this.DisplayRectangle, format);
              }
            }
          }
          else
            g.DrawImage(this.noCameraBitmap, this.DisplayRectangle);

          // The border is drawn only while PaintBorder is true; the pen follows the priority
          // selected, then mouse-over, then normal.
          if(this.PaintBorder)
          {
            if(this.isSelected)
              g.DrawRectangle(this.selectedPen, this.DisplayRectangle);
            else if(this.mouseIsOver)
              g.DrawRectangle(this.overPen, this.DisplayRectangle);
            else
              g.DrawRectangle(this.normalPen, this.DisplayRectangle);
          }
        }
      }

      // A null region means a full repaint, as used after content changes.
      if(invalidateRegion != null)
        this.Invalidate(invalidateRegion);
      else
        this.Invalidate();
    }

    /// <summary>
    /// Returns a new format that centres text on both axes and shows only whole lines. The caller
    /// owns and disposes it, as the using block in PaintBackGroundControl does.
    /// </summary>
    private StringFormat StrFormat()
    {
      StringFormat sf = new StringFormat();
      sf.Alignment = StringAlignment.Center;
      sf.LineAlignment = StringAlignment.Center;
      sf.FormatFlags |= StringFormatFlags.LineLimit;    
      sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;    
      return sf;
    }
    
    /// <summary>
    /// Expects Value to be a wrapper. The unit and camera names change only when both the camera
    /// and its unit excerpts resolve, so otherwise they keep their previous values.
    /// </summary>
    private void ReadCameraInfo()
    {
      SpvViewPanelWrapper control = this.Value as SpvViewPanelWrapper;
      SpvViewPanel viewPanel = control.ViewPanel;
      
      this.referenceImageBitmap = null;
      if(viewPanel != null && viewPanel.Camera != null)
      {
        SpvCamera camera = viewPanel.Camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
        if(camera != null  && camera.Unit != null)
        {
          SpvSingleUnit unit = (SpvSingleUnit)camera.Unit.GetExcerpt(typeof(SpvSingleUnit));
          if(unit != null)
          {
            // The image is loaded only when the camera has a reference image file; otherwise the
            // field stays null and the no-camera image is drawn.
            if(camera.RefImageFile != null)
              this.referenceImageBitmap = (Bitmap)camera.RefImageFile.LoadImage();
            this.unitName = unit.Name;
            this.cameraName = camera.Name;
          }
        }
      }
    }

    /// <summary>
    /// Repaints only on an actual change and only while borders are painted, invalidating just the
    /// border band.
    /// </summary>
    public bool IsSelected
    {
      set
      {
        if(this.isSelected != value)
        {
          this.isSelected = value;
          if(this.PaintBorder)
            this.PaintBackGroundControl(this.SelectionRegion);
        }
      }
      get{return this.isSelected;}
    }

    /// <summary>
    /// Repaints the border band even when turning borders off, so a border already drawn gets
    /// erased.
    /// </summary>
    public bool PaintBorder
    {
      set
      {
        if(this.paintBorder != value)
        {
          this.paintBorder = value;
          this.PaintBackGroundControl(this.SelectionRegion);
        }
      }
      get{return this.paintBorder;}
    }

    /// <summary>
    /// Set on every mouse move and drag event; the equality check keeps repeated calls from
    /// repainting.
    /// </summary>
    private bool MouseIsOver
    {
      set
      {
        if(this.mouseIsOver != value)
        {
          this.mouseIsOver = value;
          if(this.PaintBorder)
            this.PaintBackGroundControl(this.SelectionRegion);
        }
      }
      get{return this.mouseIsOver;}
    }

    /// <summary>
    /// The display rectangle minus an inner rectangle inset by penWidth, a new Region on each call.
    /// At 80x60 with pen width 5, the excluded rectangle is (5, 5, 70, 50), leaving a 5-pixel
    /// frame.
    /// </summary>
    private Region SelectionRegion
    {
      get{
          Region reg = new Region(this.DisplayRectangle);
          reg.Exclude(new Rectangle(this.penWidth, this.penWidth, 
                      this.Width - this.penWidth * 2, this.Height - this.penWidth * 2));

          return reg;
         }
    }
    
    #endregion
    #region Events

    protected override void OnMouseMove(MouseEventArgs e)
    {
      this.MouseIsOver = true;
      base.OnMouseMove (e);
    }
    
    protected override void OnMouseLeave(EventArgs e)
    {
      this.MouseIsOver = false;
      base.OnMouseLeave (e);
    }
    
    /// <summary>
    /// Only FxPropertyOption payloads are handled. A camera raises ObjectByDropChanged and leaves
    /// applying the change to the listeners, while a configuration monitor is added to the tour.
    /// The hover state is cleared whatever was dropped.
    /// </summary>
    protected override void OnDragDrop(DragEventArgs drgevent)
    {
      if(drgevent.Data.GetDataPresent(typeof(FxPropertyOption)))
      {
        FxPropertyOption option = drgevent.Data.GetData(typeof(FxPropertyOption)) as FxPropertyOption;
        IFxNode node = option.Value as IFxNode;
        SpvViewPanelWrapper wrapper = this.Value as SpvViewPanelWrapper;
        if(wrapper != null)
        {
          SpvCamera newCamera = node as SpvCamera;
          SpvConfigurationMonitor confMonitor = node.GetFullNode(false) as SpvConfigurationMonitor;
          if(newCamera != null)
          {
            // Raises the event only when the panel has no camera or a different one, passing the
            // old reference and the dropped camera.
            if(wrapper.ViewPanel.Camera == null || !wrapper.ViewPanel.Camera.Equals(newCamera))
            {
              FxReference oldValue = wrapper.ViewPanel.Camera;
              if(this.onChangedByDrop != null)
                this.onChangedByDrop(this, new ViewPanelCameraChangedEventArgs(wrapper.ViewPanel, oldValue,
                                                                               newCamera));
            }
          }
          else if(confMonitor != null && this.monitorTour != null && !this.monitorTour.SelectAllConfigurations)
          {
            // create is true, so the link is inserted into the tour and saved before the list item
            // is added.
            AddMonitorConfTourToList(confMonitor, true);
            this.column.Width = -1;
            this.PaintBackGroundControl(null);
          }
        }
      }
      this.MouseIsOver = false;
      base.OnDragDrop (drgevent);
    }
    
    /// <summary>
    /// Exposes the drop-driven camera change so a listener can apply it to the panel.
    /// </summary>
    public event ViewPanelCameraChangedEventHandler ObjectByDropChanged
    {
      add {this.onChangedByDrop += value;}
      remove {this.onChangedByDrop -= value;}
    }
    
    protected override void OnDragEnter(DragEventArgs drgevent)
    {
      this.MouseIsOver = true;
      // Move is offered for any payload; unsupported data is filtered out in OnDragDrop.
      drgevent.Effect = DragDropEffects.Move;
      base.OnDragEnter (drgevent);
    }
    
    protected override void OnDragLeave(EventArgs e)
    {
      this.MouseIsOver = false;
      base.OnDragLeave (e);
    }
    
    protected override void OnDragOver(DragEventArgs drgevent)
    {
      MouseIsOver = true;
      base.OnDragOver (drgevent);
    }    
    
    #endregion
    #region Tour Methods
    
    /// <summary>
    /// Builds the tour editor inside the tile. Nothing happens without monitorTour, which the Value
    /// setter assigns beforehand. Each button is sized to its text, with a floor of the framework's
    /// button size.
    /// </summary>
    private void CreateTourControls()
    {
      if(monitorTour != null)
      {
        this.confList = new FxListView();
        this.addAll = new FxCheckBox();
        this.cleanSelection = new FxButton();
        this.removeSelected = new FxButton();
        this.changeTime = new FxButton();
        this.numericUpDown = new FxTextBox();
        
        this.addAll.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxCollectionSelectAllCaption");
        this.cleanSelection.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxCollectionSelectNoneCaption");
        this.removeSelected.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvApplyDeleteButtonsRemoveCaption");
        this.changeTime.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMethodSpvApplyDeleteButtonsApplyCaption");

        int maximizeWidth;
        int originY = 0;
        using(Graphics gr = FxViewer.GetGraphics(this))
        {
          Size size = gr.MeasureString(this.addAll.Text, this.Font).ToSize();
          // Width is the larger of the default button width and the text width plus 20; a 60-pixel
          // caption against a 75-pixel default gives 80.
          this.addAll.Width = Math.Max(FxViewer.ButtonSize.Width, size.Width + 20);
          this.addAll.Height = Math.Max(FxViewer.ButtonSize.Height, size.Height + 10);
          
          size = gr.MeasureString(this.cleanSelection.Text, this.Font).ToSize();
          this.cleanSelection.Width = Math.Max(FxViewer.ButtonSize.Width, size.Width + 20);
          this.cleanSelection.Height = Math.Max(FxViewer.ButtonSize.Height, size.Height + 10);
          
          size = gr.MeasureString(this.removeSelected.Text, this.Font).ToSize();
          this.removeSelected.Width = Math.Max(FxViewer.ButtonSize.Width, size.Width + 20);
          this.removeSelected.Height = Math.Max(FxViewer.ButtonSize.Height, size.Height + 10);

          size = gr.MeasureString(this.changeTime.Text, this.Font).ToSize();
          this.changeTime.Width = Math.Max(FxViewer.ButtonSize.Width, size.Width + 20);
          this.changeTime.Height = Math.Max(FxViewer.ButtonSize.Height, size.Height + 10);

          // cleanSelection sits under removeSelected in one right-hand column, so both take the
          // wider of the two widths.
          this.cleanSelection.Width = this.removeSelected.Width = Math.Max(this.cleanSelection.Width,
                                                    this.removeSelected.Width);

          // Width of the time label plus one separation; the text box starts there.
          maximizeWidth = (int)gr.MeasureString(FxFramework.Framework.Translator.GetLocalizedString("!strTimeBetweenConfigurations"), this.Font).Width +
                                        FxViewer.Separation.Width;

          // Repeats the vertical steps of the tour paint so that confList starts just under the
          // drawn title, message and list caption.
          Size sep = FxViewer.Separation;
          originY = sep.Height;
          originY += (int)gr.MeasureString(FxFramework.Framework.Translator.GetLocalizedString("!strMonitorTourConfigurationTitle"), this.Font).Height;
          originY += FxViewer.Separation.Height;
          originY += (int)gr.MeasureString(FxFramework.Framework.Translator.GetLocalizedString("!strMonitorTourConfigurationMessage"), this.Font).Height +
                                          FxViewer.Separation.Height;
                              originY += FxViewer.Separation.Height;
                              originY += (int)gr.MeasureString(FxFramework.Framework.Translator.GetLocalizedString("!strMonitorConfigurationSelectedList"), this.Font).Height +
                                          FxViewer.Separation.Height;
       
          
        }

        //       addAll      removeSelected
        //
        //                   cleanSelection

        int originButton = 25;

        //Control building
        this.Name = "confList";
        // The width leaves room for three separations and the right-hand button column; the height
        // leaves room for the checkbox, a 25-pixel row and three separations. At width 400,
        // separation 5 and button width 80, the width is 400 - 15 - 80 = 305.
        this.confList.Size = new System.Drawing.Size(this.Width - FxViewer.Separation.Width*3 - this.removeSelected.Width, 
                                                                   this.Height - (originButton + this.addAll.Height + 
                                                                   FxViewer.Separation.Height*3) - originY);
        this.confList.Location = new System.Drawing.Point(FxViewer.Separation.Width, originY);
        this.confList.FullRowSelect = true;
        this.confList.HideSelection = false;
        this.confList.MultiSelect = false;
        this.confList.View = View.Details;
        this.confList.SmallImageList = ((CymeNix.Framework.Reflection.FxClientReflector)FxFramework.Client.Reflector).SmallIcons;
        this.confList.LargeImageList = ((CymeNix.Framework.Reflection.FxClientReflector)FxFramework.Client.Reflector).LargeIcons;
        this.confList.Enabled = this.addAll.CheckState == CheckState.Unchecked;                   
        
        this.removeSelected.Name = "removeSelected";
        this.removeSelected.Location = new Point(this.Width - FxViewer.Separation.Width - this.removeSelected.Width, this.confList.Top);
        this.removeSelected.Click += new System.EventHandler(this.removeSelected_Click);
        this.removeSelected.Enabled = this.addAll.CheckState == CheckState.Unchecked;
        
        this.cleanSelection.Name = "cleanSelection";
        this.cleanSelection.Location = new Point(this.removeSelected.Left, 
                                                 this.removeSelected.Bottom + FxViewer.Separation.Height);
        this.cleanSelection.Click += new System.EventHandler(this.cleanSelection_Click);
        this.cleanSelection.Enabled = this.addAll.CheckState == CheckState.Unchecked;
        
        this.addAll.Name = "addAll";
        this.addAll.Location = new Point(FxViewer.Separation.Width,
                                 this.confList.Bottom + FxViewer.Separation.Height);
        // The saved state is assigned before the handler is attached, so building the controls
        // does not trigger a save.
        this.addAll.CheckState = this.monitorTour.SelectAllConfigurations ? CheckState.Checked : CheckState.Unchecked;
        this.addAll.CheckStateChanged += new System.EventHandler(this.addAll_CheckStateChanged);

        this.numericUpDown.Name = "numericUpDown";
        this.numericUpDown.Size = new Size(50, originButton);
        this.numericUpDown.Text = this.monitorTour.TimeToChange.ToString();
        this.numericUpDown.Location =
          new Point(maximizeWidth + FxViewer.Separation.Width, this.addAll.Bottom + FxViewer.Separation.Height);

        this.changeTime.Name = "changeTime";
        this.changeTime.Location =
          new Point(FxViewer.Separation.Width, this.Height - FxViewer.Separation.Height - this.changeTime.Height);
        // Places the apply button on the text box's row, just to its right.
        this.changeTime.Location =
          new Point(this.numericUpDown.Right + FxViewer.Separation.Width, this.numericUpDown.Top);
        this.changeTime.Click += new System.EventHandler(this.changeTime_Click);
        
        column = new FxColumnHeader();
        column.Text = FxFramework.Framework.Translator.GetLocalizedString("!strPropertySpvMonitorConfigurationTourConfigurationMonitorLabel");
        this.confList.Columns.Add(column);
        
        //Controls adding.
        this.Controls.Add(this.confList);
        this.Controls.Add(this.addAll);
        this.Controls.Add(this.cleanSelection);
        this.Controls.Add(this.removeSelected);
        this.Controls.Add(this.numericUpDown);
        this.Controls.Add(this.changeTime);
        
        // When all configurations are selected, the list holds one placeholder item with no Tag
        // instead of monitor entries.
        if(this.addAll.CheckState == CheckState.Checked)
        {
          FxListViewItem item = new FxListViewItem();
          item.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageSelectAllViews");
          this.confList.Items.Add(item);
          column.Width = -1;
        }
      }
    }

    /// <summary>
    /// Values below 10 and unparsable text both restore the tour's current value. For example, "5"
    /// reverts, "abc" throws, is caught and reverts, and "30" is saved through an edit clone. A
    /// failure inside Save also ends in the catch and restores the text.
    /// </summary>
    private void changeTime_Click(object sender, EventArgs e)
    {
      try
      {
        int value = Convert.ToInt32(this.numericUpDown.Text);
        if(value < 10)
          this.numericUpDown.Text = monitorTour.TimeToChange.ToString();
        else
        {
          SpvTourMonitor newTour = this.monitorTour.GetEditClone() as SpvTourMonitor;
          newTour.TimeToChange = value;
          newTour.Save();
          this.monitorTour = newTour.GetCachedVersion() as SpvTourMonitor;
        }
      }
      catch
      {
        this.numericUpDown.Text = monitorTour.TimeToChange.ToString();
      }
    }
    
    /// <summary>
    /// MultiSelect is off, so item 0 is the only selection. A link with this tour and the monitor
    /// is passed to DeleteChildObject and saved; then the mirror list and the list view drop the
    /// entry.
    /// </summary>
    private void removeSelected_Click(object sender, EventArgs e)
    {
      if(this.confList.SelectedItems.Count > 0 )
      {
        SpvConfigurationMonitor confMonitor = this.confList.SelectedItems[0].Tag as SpvConfigurationMonitor;
        SpvTourMonitor newTour = this.monitorTour.GetEditClone() as SpvTourMonitor;
        SpvMonitorConfigurationTour tourConfMonitor = new SpvMonitorConfigurationTour();
        tourConfMonitor.Tour = this.monitorTour;
        tourConfMonitor.ConfigurationMonitor = confMonitor;
        newTour.DeleteChildObject(tourConfMonitor);
        newTour.Save();
        this.monitorConfigurations.Remove(confMonitor);
        this.confList.Items.Remove(this.confList.SelectedItems[0]);
        this.monitorTour = newTour.GetCachedVersion() as SpvTourMonitor;
      }
    }       
    
    private void addAll_CheckStateChanged(object sender, EventArgs e)
    {
      // Deletes every saved link and empties the list first, which also removes a placeholder left
      // from the checked state.
      this.cleanSelection_Click(this, EventArgs.Empty);
      SpvTourMonitor newTour = this.monitorTour.GetEditClone() as SpvTourMonitor;      
      newTour.SelectAllConfigurations = this.addAll.CheckState == CheckState.Checked;
      newTour.Save();
      this.monitorTour = newTour.GetCachedVersion() as SpvTourMonitor;
      if(this.addAll.CheckState == CheckState.Checked)
      {
        FxListViewItem item = new FxListViewItem();
        item.Text = FxFramework.Framework.Translator.GetLocalizedString("!strMessageSelectAllViews");
        this.confList.Items.Add(item);
        column.Width = -1;
      }
      // The list and its buttons are usable only when the tour does not select all configurations.
      this.cleanSelection.Enabled = this.removeSelected.Enabled = this.confList.Enabled = this.addAll.CheckState == CheckState.Unchecked;
    }            

    /// <summary>
    /// Deletes all of the tour's selected configuration links in one save, then clears the list.
    /// The database step is skipped when the list is empty or the tour reports none, but the clear
    /// always runs.
    /// </summary>
    private void cleanSelection_Click(object sender, EventArgs e)
    {
      if(this.confList.Items.Count > 0 )
      {
        FxCollection col = this.monitorTour.SelectedConfigurations;
        
        if(col.HaveObjects())
        {
          SpvTourMonitor newTour = this.monitorTour.GetEditClone() as SpvTourMonitor;
          SpvMonitorConfigurationTour conftMonitor;
          foreach(SpvConfigurationMonitor conf in col.Objects)
          {
            conftMonitor = new SpvMonitorConfigurationTour();         
            conftMonitor.Tour = this.monitorTour;
            conftMonitor.ConfigurationMonitor = conf;
            newTour.DeleteChildObject(conftMonitor);
            this.monitorConfigurations.Remove(conf);
          }
          newTour.Save();
          this.monitorTour = newTour.GetCachedVersion() as SpvTourMonitor;
        }
        
      }
      this.confList.Items.Clear();
    }    
    
    /// <summary>
    /// Ignores monitors already in the mirror list. With create set, it inserts a new link into an
    /// edit clone of the tour and saves it, then adds a list item tagged with the monitor for later
    /// removal.
    /// </summary>
    private void AddMonitorConfTourToList(SpvConfigurationMonitor confMonitor, bool create)
    {
      if(!this.monitorConfigurations.Contains(confMonitor))
      {
        if(create)
        {
          SpvTourMonitor newTour = this.monitorTour.GetEditClone() as SpvTourMonitor;
          SpvMonitorConfigurationTour conftMonitor = new SpvMonitorConfigurationTour();
          conftMonitor.ConfigurationMonitor = confMonitor;
          conftMonitor.Tour = this.monitorTour;
          newTour.InsertChildObject(conftMonitor);
          newTour.Save();
          this.monitorTour = newTour.GetCachedVersion() as SpvTourMonitor;
        }
        this.monitorConfigurations.Add(confMonitor);
        FxListViewItem item = new FxListViewItem();
        item.Text = confMonitor.Name;
        item.Tag = confMonitor;
        item.ImageIndex = confMonitor.GetIconIndex();
        this.confList.Items.Add(item);
      }
    }
    
    private void spvViewPanelWrapper_ConfigurationMonitorAdded(object sender, EventArgs e)
    {
      // The sender of this event is the configuration monitor to add; other senders are ignored.
      SpvConfigurationMonitor confMonitor = sender as SpvConfigurationMonitor;
      if(confMonitor != null && this.monitorTour != null && !this.monitorTour.SelectAllConfigurations)
      {
        this.AddMonitorConfTourToList(confMonitor, true);
        this.column.Width = -1;
        this.PaintBackGroundControl(null);
      }
    }
    
    #endregion
    #endregion
  }
}
