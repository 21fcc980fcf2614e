/*
 * Provides image filters plus the parameter objects, panel and toolbars of an image editor.
 * GetFilters reflects over the public methods of FxImageEditor and turns each one with three
 * parameters, the third deriving from FxObject, into an FxImageEditorFilter holding the method
 * name and that parameter type. On its filter change and in PrepareForView, FxImageEditorPanel
 * creates a fresh instance of that type and stores it in ImageEditorParams.Content, which raises
 * ContentChanged. Each filter takes an image, a pixel rectangle and its parameters, and returns a
 * new image without altering the input; toolbar commands only raise events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CymeNix.Framework.UI
{
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.Reflection;

  public class FxImageEditorFilter
  {
    private string name = null;
    public string Name
    {
      get { return this.name; }
      set { this.name = value; }
    }

    private Type param = null;
    public Type Param
    {
      get { return this.param; }
      set { this.param = value; }
    }

    /// <summary>
    /// Falls back to the localized FxNothing label when no name is set, so an unnamed entry still
    /// shows text.
    /// </summary>
    public override string ToString()
    {
      if (this.name != null)
        return this.name;
      return FxFramework.Framework.Translator.GetLocalizedString(FxNothing.LocalizableLabel);
    }

    /// <summary>
    /// Two filters are equal when both Name and Param match; a null or non-filter argument gives
    /// false.
    /// </summary>
    public override bool Equals(object obj)
    {
      bool ret = false;
      FxImageEditorFilter ief = obj as FxImageEditorFilter;
      if (ief != null)
      {
        ret = this.name == ief.Name && this.param == ief.Param;
      }
      return ret;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();  
    }
  }

  [FxClass(Viewers = FxClassViewers.OnTheFlyEditor)]
  public class FxImageEditorParams
  {
    private FxObject content;
    public FxObject Content
    {
      get
      {
        return this.content;
      }
      set
      {
        // ContentChanged fires only when != reports a different object, so assigning the current
        // content again raises nothing.
        if (this.content != value)
        {
          this.content = value;
          if (ContentChanged != null)
          {
            ContentChanged(this, EventArgs.Empty);
          }
        }
      }
    }

    public event EventHandler ContentChanged;
  }

  [FxClass(Viewers = FxClassViewers.OnTheFlyEditor, Translate = false)]
  public class FxImageEditorGeneralParams : FxObject
  {
  }
  [FxClass(Viewers = FxClassViewers.OnTheFlyEditor, Translate = false)]
  public class FxImageEditorBrightnessContrastParams : FxImageEditorGeneralParams
  {
    private int brightness;
    /// <summary>
    /// Brightness and Contrast are integer percentages limited by the attribute to -100..100.
    /// BrightnessContrast skips an adjustment whose value is zero.
    /// </summary>
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Labeled, EditInViewers = true, MinValue = -100, MaxValue = 100, SpinButton = true)]
    public int Brightness
    {
      get { return this.brightness; }
      set { this.brightness = value; }
    }

    private int contrast;
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Labeled, EditInViewers = true, MinValue = -100, MaxValue = 100, SpinButton = true)]
    public int Contrast
    {
      get { return this.contrast; }
      set { this.contrast = value; }
    }

    public override void Save(bool checkVersion)
    {
    }
  }

  [FxClass(Viewers = FxClassViewers.OnTheFlyEditor, Translate = false)]
  public class FxImageEditorGammaParams : FxImageEditorGeneralParams
  {
    /// <summary>
    /// Starts at 1, the lower end of the 1..5 range the attribute allows; Gamma hands it to
    /// ImageAttributes.SetGamma.
    /// </summary>
    private float gammaValue = 1;
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Labeled, EditInViewers = true, MinValue = 1f, MaxValue = 5f, SpinButton = true)]
    public float GammaValue
    {
      get { return this.gammaValue; }
      set { this.gammaValue = value; }
    }

    public override void Save(bool checkVersion)
    {
    }
  }

  [FxClass(Viewers = FxClassViewers.OnTheFlyEditor, Translate = false)]
  public class FxImageEditorColorParams : FxImageEditorGeneralParams
  {
    private int red;
    /// <summary>
    /// Each channel value is a percentage in -100..100 that Color uses to move that channel toward
    /// 255 or toward 0.
    /// </summary>
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Labeled, EditInViewers = true, MinValue = -100, MaxValue = 100, SpinButton = true)]
    public int Red
    {
      get { return this.red; }
      set { this.red = value; }
    }

    private int green;
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Labeled, EditInViewers = true, MinValue = -100, MaxValue = 100, SpinButton = true)]
    public int Green
    {
      get { return this.green; }
      set { this.green = value; }
    }

    private int blue;
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Labeled, EditInViewers = true, MinValue = -100, MaxValue = 100, SpinButton = true)]
    public int Blue
    {
      get { return this.blue; }
      set { this.blue = value; }
    }

    public override void Save(bool checkVersion)
    {
    }
  }

  [FxClass(Viewers = FxClassViewers.OnTheFlyEditor, Translate = false)]
  public class FxImageEditorMaskParams : FxImageEditorGeneralParams
  {
    /// <summary>
    /// Pixel Size in smallest square area of the mask
    /// </summary>
    private int pixelSize = 5;
    /// <summary>
    /// Mask divides the area's width and height by this value to size its reduced bitmap, so larger
    /// values give larger blocks.
    /// </summary>
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Labeled, EditInViewers = true, MinValue = 5, MaxValue = 20, SpinButton = true)]
    public int PixelSize
    {
      get { return this.pixelSize; }
      set { this.pixelSize = value; }
    }

    public override void Save(bool checkVersion)
    {
    }
  }

  /// <summary>
  /// Has no settings. Its type as the third parameter of Zoom is what lets GetFilters list Zoom.
  /// </summary>
  [FxClass(Viewers = FxClassViewers.OnTheFlyEditor, Translate = false)]
  public class FxImageEditorZoomParams : FxImageEditorGeneralParams
  {
  }

  [FxClass(UIClass = true, Viewers = FxClassViewers.OnTheFlyEditor, Translate = false)]
  public class FxImageEditorPanel : FxImageEditorGeneralParams
  {
    /// <summary>
    /// Selection is set to an empty rectangle, equal to the field's default, so SelectionChange
    /// does not fire. The FilterChanged handler is attached only to the object created here; an
    /// object assigned later through FilterAndCommands is not subscribed by this class.
    /// </summary>
    public FxImageEditorPanel()
    {
      this.Selection = new Rectangle();
      this.FilterAndCommands = new FxImageEditorPanelFilterAndCommands();
      this.FilterAndCommands.FilterChanged += new EventHandler(this.FilterAndCommands_FilterChanged);
    }

    /// <summary>
    /// Ensures ImageEditorParams exists and replaces its Content with a new instance of the current
    /// filter's parameter type, so earlier settings are not carried over. That type needs a public
    /// parameterless constructor and must derive from FxImageEditorGeneralParams, or CreateInstance
    /// or the cast throws. A null Filter also throws. The base preparation runs only after Content
    /// is set.
    /// </summary>
    protected override void PrepareForView()
    {
      if (this.ImageEditorParams == null)
        this.ImageEditorParams = new FxImageEditorParams();
      this.ImageEditorParams.Content = (FxImageEditorGeneralParams)Activator.CreateInstance(this.filterAndCommands.Filter.Param);
      base.PrepareForView();
    }

    private Rectangle selection;
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Framed, NoDB = true, NoUI = true)]
    public Rectangle Selection
    {
      get { return this.selection; }
      set 
      { 
        // Rectangle compares by value, so only a change in position or size raises
        // SelectionChange.
        if (this.selection != value)
        {
          this.selection = value;
          if (this.SelectionChange != null)
          {
            this.SelectionChange(this, EventArgs.Empty);
          }
        }
      }
    }
    public event EventHandler SelectionChange;


    private FxImageEditorPanelFilterAndCommands filterAndCommands;
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Transparent, NoDB = true, MaxPerRow = 2)]
    public FxImageEditorPanelFilterAndCommands FilterAndCommands
    {
      get { return this.filterAndCommands; }
      // Raises FilterAndCommandsChanged on every assignment, even of the same object.
      set
      {
        this.filterAndCommands = value;
        if (this.FilterAndCommandsChanged != null)
        {
          this.FilterAndCommandsChanged(this, EventArgs.Empty);
        }
      }
    }
    public event EventHandler FilterAndCommandsChanged;

    
    private FxImageEditorParams imageEditorParams;
    [FxProperty(Wrapper = FxPropertyWrapperStyle.Framed, NoDB = true, MaxPerRow = 2)]
    public FxImageEditorParams ImageEditorParams
    {
      get { return this.imageEditorParams; }
      set
      {
        // ImageEditorParamsChanged fires only when != reports a different object.
        if (this.imageEditorParams != value)
        {
          this.imageEditorParams = value;
          if (this.ImageEditorParamsChanged != null)
          {
            this.ImageEditorParamsChanged(this, EventArgs.Empty);
          }
        }
      }
    }

    /// <summary>
    /// Repeats the steps of PrepareForView whenever the filter changes: a new parameter object
    /// replaces Content, and the Content setter then raises ContentChanged.
    /// </summary>
    private void FilterAndCommands_FilterChanged(object sender, EventArgs e)
    {
      if (this.ImageEditorParams == null)
        this.ImageEditorParams = new FxImageEditorParams();
      this.ImageEditorParams.Content = (FxImageEditorGeneralParams)Activator.CreateInstance(this.FilterAndCommands.Filter.Param);
    }
    public event EventHandler ImageEditorParamsChanged;
  }

  [FxClass(UIClass=true, Viewers = FxClassViewers.OnTheFlyEditor, CommandImage = "FxImageEditorPanelFilterAndCommandsCommands.png",
   CommandImageSpacingWidth = 30,
   CommandImageSpacingHeight = 30,
   CommandImageWidth = 28,
   CommandImageHeight = 28)]
  public class FxImageEditorToolbarSavePrint : FxObject
  {
    /// <summary>
    /// Each FxCommand method below only raises its event when it has subscribers; the saving,
    /// printing and watermarking are done by those subscribers.
    /// </summary>
    public FxImageEditorToolbarSavePrint()
    {
      this.toolBar = new FxToolBar(this);
    }

    private FxToolBar toolBar;
    [FxProperty(NoDB = true, Vertical = false, Wrapper = FxPropertyWrapperStyle.Transparent)]
    public FxToolBar ToolBar
    {
      get { return this.toolBar; }
      set
      {
        // Assigning a different toolbar replaces the field without raising any event.
        if (this.toolBar != value)
        {
          this.toolBar = value;
        }
      }
    }    

    [FxCommand(ImageRow = 1, Sites = FxCommandSites.ToolBar)]
    public void SaveInDB()
    {
      if (this.SaveInDBClicked != null)
      {
        this.SaveInDBClicked(this, EventArgs.Empty);
      }
    }
    public event EventHandler SaveInDBClicked;

    [FxCommand(ImageRow = 0, Sites = FxCommandSites.ToolBar)]
    public void Print()
    {
      if (this.PrintClicked != null)
      {
        this.PrintClicked(this, EventArgs.Empty);
      }
    }
    public event EventHandler PrintClicked;

    [FxCommand(ImageRow = 5, Caption = "!strMethodSaveWaterMarkingCaption", Sites = FxCommandSites.ToolBar)]
    public void SaveWaterMarking()
    {
      if (this.SaveWaterMarkingClicked != null)
      {
        this.SaveWaterMarkingClicked(this, EventArgs.Empty);
      }
    }
    public event EventHandler SaveWaterMarkingClicked;

    private bool saveWaterMarkingVisible = true;
   
    /// <summary>
    /// Raises SaveWaterMarkingVisibleChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public bool SaveWaterMarkingVisible
    {
      get { return this.saveWaterMarkingVisible; }
      set
      {
        this.saveWaterMarkingVisible = value;
        if (this.SaveWaterMarkingVisibleChanged != null)
        {
          this.SaveWaterMarkingVisibleChanged(this, EventArgs.Empty);
        }
      }
    }
    public event EventHandler SaveWaterMarkingVisibleChanged;

    public override void Save(bool checkVersion)
    {
    }
  }

  [FxClass(UIClass = true, Viewers = FxClassViewers.OnTheFlyEditor, CommandImage = "FxImageEditorPanelFilterAndCommandsCommands.png",
   CommandImageSpacingWidth = 30,
   CommandImageSpacingHeight = 30,
   CommandImageWidth = 28,
   CommandImageHeight = 28)]
  public class FxImageEditorToolbarApply : FxObject
  {
    public FxImageEditorToolbarApply()
    {
      this.toolBar = new FxToolBar(this);
    }

    private FxToolBar toolBar;
    [FxProperty(NoDB = true, Vertical = false, Wrapper = FxPropertyWrapperStyle.Transparent)]
    public FxToolBar ToolBar
    {
      get { return this.toolBar; }
      set
      {
        if (this.toolBar != value)
        {
          this.toolBar = value;
        }
      }
    }

    [FxCommand(ImageRow = 2, Sites = FxCommandSites.ToolBar)]
    public void Apply()
    {
      if (this.ApplyClicked != null)
      {
        this.ApplyClicked(this, EventArgs.Empty);
      }
    }
    public event EventHandler ApplyClicked;

    public override void Save(bool checkVersion)
    {
    }
  }

    [FxClass(UIClass = true, Viewers = FxClassViewers.OnTheFlyEditor, CommandImage = "FxImageEditorPanelFilterAndCommandsCommands.png",
    CommandImageSpacingWidth = 30,
    CommandImageSpacingHeight = 30,
    CommandImageWidth = 28,
    CommandImageHeight = 28)]
  public class FxImageEditorToolbarUndo : FxObject
  {
    /// <summary>
    /// This class keeps no undo history. Undo and UndoAll only raise their events.
    /// </summary>
    public FxImageEditorToolbarUndo()
    {
      this.toolBar = new FxToolBar(this);
    }

    private FxToolBar toolBar;
    [FxProperty(NoDB = true, Vertical = false, Wrapper = FxPropertyWrapperStyle.Transparent)]
    public FxToolBar ToolBar
    {
      get { return this.toolBar; }
      set
      {
        if (this.toolBar != value)
        {
          this.toolBar = value;
        }
      }
    }

    [FxCommand(ImageRow = 3, Sites = FxCommandSites.ToolBar)]
    public void Undo()
    {
      if (this.UndoClicked != null)
      {
        this.UndoClicked(this, EventArgs.Empty);
      }
    }
    public event EventHandler UndoClicked;

    [FxCommand(ImageRow = 4, Sites = FxCommandSites.ToolBar)]
    public void UndoAll()
    {
      if (this.UndoAllClicked != null)
      {
        this.UndoAllClicked(this, EventArgs.Empty);
      }
    }
    public event EventHandler UndoAllClicked;

    public override void Save(bool checkVersion)
    {
    }
  }
    
  public class FxImageEditor
  {
    /// <summary>
    /// Shifts each RGB channel by the same level through AdjustLevel. The three-argument FromArgb
    /// makes the result fully opaque.
    /// </summary>
    private static Color SetBrightness(Color color, int level)
    {
      int toR = AdjustLevel(color.R, level);
      int toG = AdjustLevel(color.G, level);
      int toB = AdjustLevel(color.B, level);
      return System.Drawing.Color.FromArgb(toR, toG, toB);
    }

    /// <summary>
    /// Adds level and clamps the sum to 0..255. For example, 200 with 80 gives 255, 30 with -50
    /// gives 0, and 100 with 20 gives 120.
    /// </summary>
    private static int AdjustLevel(int _value, int level)
    {
      int newValue = _value + level;
      if (newValue > 255)
      {
        newValue = 255;
      }
      else if (newValue < 0)
      {
        newValue = 0;
      }
      return newValue;
    }

    /// <summary>
    /// Measures the image in pixels through GetBounds and truncates the float bounds to int. X
    /// holds the width and Y the height.
    /// </summary>
    private static Point PixelSize(Image image)
    {
      GraphicsUnit u = GraphicsUnit.Pixel;
      RectangleF imSize = image.GetBounds(ref u);
      return new Point((int)imSize.Width, (int)imSize.Height);
    }

    /// <summary>
    /// Works on a copy: each active adjustment redraws the area of the copy onto itself through a
    /// color matrix. Brightness runs first, and contrast then acts on the already brightened pixels
    /// because it reads the same copy.
    /// </summary>
    public static Image BrightnessContrast(Image image, Rectangle area, FxImageEditorBrightnessContrastParams param)
    {
      Bitmap ret = new Bitmap(image);

      using (Graphics gfx = Graphics.FromImage(ret))
      using (ImageAttributes ia = new ImageAttributes())
      {
        if (param.Brightness != 0)
        {
          // b is added to each channel on the 0..1 scale: Brightness 50 gives 0.4, about 102 of
          // 255, and 100 gives 0.8. The fourth entry of the last row also adds 1 to alpha, so the
          // drawn pixels end fully opaque.
          float b = param.Brightness * 0.008f;
          ColorMatrix bMatrix = new ColorMatrix(
              new float[][]{
            new float[]{1, 0, 0, 0, 0},
            new float[]{0, 1, 0, 0, 0},
            new float[]{0, 0, 1, 0, 0},
            new float[]{0, 0, 0, 1, 0},
            new float[]{b, b, b, 1, 1}});
          ia.SetColorMatrix(bMatrix);
          gfx.DrawImage(ret, new Rectangle(area.X, area.Y, area.Width, area.Height),
            area.X, area.Y, area.Width, area.Height, GraphicsUnit.Pixel, ia);
        }
        if (param.Contrast != 0)
        {
          // c scales each channel and d shifts it so that mid-grey 0.5 stays fixed. Contrast 50
          // gives c 1.5 and d -0.25, turning 0.8 into 0.95 and 0.2 into 0.05. Contrast -100 gives
          // c 0 and d 0.5, so the whole area turns mid-grey.
          float c = 1.0f + param.Contrast / 100f;
          float d = 0.5f * (1.0f - c);
          ColorMatrix cMatrix = new ColorMatrix(
            new float[][]{
            new float[]{c, 0, 0, 0, 0},
            new float[]{0, c, 0, 0, 0},
            new float[]{0, 0, c, 0, 0},
            new float[]{0, 0, 0, 1, 0},
            new float[]{d, d, d, 0, 1}});
            // SetColorMatrix replaces the brightness matrix on the same ImageAttributes, so only
            // the contrast matrix applies in this pass.
            ia.SetColorMatrix(cMatrix);
            gfx.DrawImage(ret, new Rectangle(area.X, area.Y, area.Width, area.Height),
              area.X, area.Y, area.Width, area.Height, GraphicsUnit.Pixel, ia);
        }
      }

      return ret;
    }

    /// <summary>
    /// Draws the source area onto the copy through SetGamma, so only the area changes and the
    /// pixels outside it stay as copied.
    /// </summary>
    public static Image Gamma(Image image, Rectangle area, FxImageEditorGammaParams param)
    {
      Bitmap ret = new Bitmap(image);
      FxImageEditor.PixelSize(image);

      using (ImageAttributes ia = new ImageAttributes())
      {
        ia.SetGamma(param.GammaValue);

        using (Graphics gfx = Graphics.FromImage(ret))
        {
          gfx.DrawImage(image, new Rectangle(area.X, area.Y, area.Width, area.Height),
          area.X, area.Y, area.Width, area.Height, GraphicsUnit.Pixel, ia);
        }
      }
      return ret;
    }

    /// <summary>
    /// Walks the area column by column with GetPixel and SetPixel, so the whole area must lie
    /// inside the bitmap or GetPixel throws. Output pixels are built from RGB alone and come out
    /// opaque.
    /// </summary>
    public static Image Color(Image image, Rectangle area, FxImageEditorColorParams param)
    {
      Bitmap ret = new Bitmap(image);
      FxImageEditor.PixelSize(ret);
      Color src;
      int colorG = -1;
      int colorR = -1;
      int colorB = -1;
      Color newColor = System.Drawing.Color.Empty;
      
      for (int i = area.X; i < area.X + area.Width; i++)
      {
        for (int j = area.Y; j < area.Y + area.Height; j++)
        {
          src = ret.GetPixel(i, j);

          int red = src.R;
          if (param.Red != 0)
          {
            // A positive percentage moves the channel that share of the way toward 255, and a
            // negative one scales it toward 0, using integer division. Source 100 at +50 gives
            // 155*50/100 + 100 = 177, and source 200 at -25 gives 200*75/100 = 150. The -100..100
            // range keeps results within 0..255; values outside it make FromArgb throw.
            red = param.Red > 0 ? ((255 - src.R) * param.Red / 100) + src.R : (src.R * (100 + param.Red) / 100);
          }
          int green = src.G;
          if (param.Green != 0)
          {
            green = param.Green > 0 ? ((255 - src.G) * param.Green / 100) + src.G : (src.G * (100 + param.Green) / 100);
          }
          int blue = src.B;
          if (param.Blue != 0)
          {
            blue = param.Blue > 0 ? ((255 - src.B) * param.Blue / 100) + src.B : (src.B * (100 + param.Blue) / 100);
          }

          // Reuses the previous Color when the channels match the last pixel's. The -1 starting
          // values and the Empty check force one to be built for the first pixel.
          if (colorG != green || colorR != red || colorB != blue || newColor == System.Drawing.Color.Empty)
          {
            newColor = System.Drawing.Color.FromArgb(red, green, blue);
            colorG = green;
            colorR = red;
            colorB = blue;
          }
          ret.SetPixel(i, j, newColor);
        }
      }
      
      return ret;
    }

    /// <summary>
    /// Pixelates the area by shrinking it into a bitmap about PixelSize times smaller. That bitmap
    /// is then stretched back over the same area of a clone, so each of its pixels covers a block
    /// of roughly PixelSize by PixelSize.
    /// </summary>
    public static Image Mask(Image image, Rectangle area, FxImageEditorMaskParams param)
    {
      Image result = (Image)image.Clone();
      // Guards the divisions below; a zero or negative size returns an unchanged clone.
      if (param.PixelSize > 0)
      {
        Point imSize = FxImageEditor.PixelSize(image);

        // Math.Max keeps the small bitmap at least 1 pixel in each direction. A 100 by 43 area
        // with PixelSize 5 gives 20 by 8, and a 3-pixel-wide area still gives width 1.
        int w = Math.Max(1, area.Width / param.PixelSize);
        int h = Math.Max(1, area.Height / param.PixelSize);

        using (Bitmap resizeImage = new Bitmap(w, h))
        {
          using (Graphics fromImage1 = Graphics.FromImage(resizeImage))
          {
            fromImage1.DrawImage(image, new Rectangle(0, 0, resizeImage.Width, resizeImage.Height),
              area.X, area.Y, area.Width, area.Height, GraphicsUnit.Pixel);
            using (Graphics fromImage2 = Graphics.FromImage(result))
            {
              fromImage2.DrawImage(resizeImage, new Rectangle(area.X, area.Y, area.Width, area.Height),
                0, 0, resizeImage.Width, resizeImage.Height, GraphicsUnit.Pixel);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Stretches the area over the whole image bounds of a clone: a 50 by 50 area on a 200 by 100
    /// image is scaled 4 times horizontally and 2 times vertically. The type of the third parameter
    /// is what lets GetFilters list this method.
    /// </summary>
    public static Image Zoom(Image image, Rectangle area, FxImageEditorZoomParams param)
    {
      Image result = (Image)image.Clone();
      Point imSize = FxImageEditor.PixelSize(image);

      using (Graphics fromImage = Graphics.FromImage(result))
      {
        fromImage.DrawImage(image, new Rectangle(0, 0, imSize.X, imSize.Y),
          area.X, area.Y, area.Width, area.Height, GraphicsUnit.Pixel);
      }

      return result;
    }

    /// <summary>
    /// Builds the filter list by reflection, so any public method of the same three-parameter shape
    /// becomes a filter; here that means BrightnessContrast, Gamma, Color, Mask and Zoom. The
    /// private helpers are not returned by GetMethods, which gives no set order.
    /// </summary>
    public static IEnumerable GetFilters()
    {
      IEnumerable ret = null;
      MethodInfo[] methods = typeof(FxImageEditor).GetMethods();
      if (methods != null)
      {
        ArrayList filters = new ArrayList();
        for (int i = 0; i < methods.Length; i++)
        {
          MethodInfo mi = methods[i];
          ParameterInfo[] @params = mi.GetParameters();
          // IsSubclassOf excludes FxObject itself, so the third parameter must be a derived type.
          // That Type later lets FxImageEditorPanel create the parameter object through
          // Activator.CreateInstance.
          if (@params != null && @params.Length == 3 && @params[2].ParameterType.IsSubclassOf(typeof(FxObject)))
          {
            FxImageEditorFilter fief = new FxImageEditorFilter();
            fief.Name = mi.Name;
            fief.Param = @params[2].ParameterType;
            filters.Add(fief);
          }
        }
        ret = filters;
      }
      return ret;
    }
  }
}
