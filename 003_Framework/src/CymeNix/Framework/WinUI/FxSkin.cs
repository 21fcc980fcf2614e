/*
 * Paints skinned controls by copying pieces of two bitmaps that are loaded lazily from embedded
 * resources. One is a style sheet in which each FxControlStyles value owns a 100x32 cell, with
 * cells stacked every 34 pixels. The other is a button sheet of 16x16 glyphs, with rows chosen by
 * FxButtonStyle and columns by ButtonStates. DrawButtonPiece does clipped nine-slice drawing with
 * per-style corner sizes, and the scroll bar, checkbox, splitter and button helpers find their
 * cells through SkinYPos and SkinXPos. Colors are sampled from fixed pixels of each style cell and
 * cached in FxStyleInformation; brushes, pens and string formats are cached and owned by the skin
 * until Dispose releases them. A nested FxCaret wraps the Win32 caret calls behind the skin's
 * create, position and destroy caret methods.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Callers share the brushes, pens, string formats and bitmaps this object returns; they stay
	/// valid until Dispose and must not be disposed by callers.
	/// </summary>
	public class FxSkin : IDisposable
	{
		/// <summary>
		/// Size of one style cell in the style sheet; with one separator pixel above and below it,
		/// cells repeat every 34 pixels.
		/// </summary>
		private const int buttonHeight = 32;
    private const int buttonWidth = 100;
    /// <summary>
    /// One-pixel gap between cells; it is also the width or height of the texture strips sampled
    /// for scroll tracks, splitters and the scroll bar separation.
    /// </summary>
    private const int separatePixels = 1;
    /// <summary>
    /// DefaultWidthTaken returns this value unchanged; DrawSplitter also uses it as the source X
    /// and the brush offset for horizontal splitters.
    /// </summary>
    private const int defaultWidthTaken = 12;
    private const int defaultHeightTaken = 8;
    private const int coordenateY = 0;
    private const int coordenateX = 0;
    /// <summary>
    /// X column of the pixel that holds each style's text color; ForegroundColorPosition and
    /// GetForeColor both read this column.
    /// </summary>
    private const int foreColor = 110;

    private const int scroll_buttonSize = 15;
    private const int scroll_buttonDragWidth = 25;
    private const int scroll_buttonDragHeight = 20;

    private const int scroll_backGroundWidth = 25;

    /// <summary>
    /// Glyph cell size in the button sheet; with one separator on each side, glyph rows and columns
    /// repeat every 18 pixels, and DefaultImageSize reports the height.
    /// </summary>
    private const int fxButtonStyleHeight = 16;
    private const int fxButtonStyleWidth = 16;
    private const int fxButtonStyleSeparatePixels = 1;

    /// <summary>
    /// Pixel width that CreateAndShowCaret passes to CreateCaret.
    /// </summary>
    private const int caretWidth = 2;

    /// <summary>
    /// Cell of style 0 in the style sheet: X 0, Y 1 (just below the first separator), 100 by 32.
    /// DrawButtonPiece shifts it down by VerticalSeparation times the style number.
    /// </summary>
    private Rectangle ButtonBounds = new Rectangle(coordenateX,coordenateY + separatePixels,buttonWidth,buttonHeight);
    
    /// <summary>
    /// Pitch between consecutive style cells, 32 + 2 = 34; FxStyleInformation uses it to find the
    /// rows it samples for colors.
    /// </summary>
    internal int VerticalSeparation = buttonHeight + 2 * separatePixels;

    /// <summary>
    /// Pixels read for style colors, given for style 0. Y 17 is the cell top (1) plus 16, the same
    /// row that GetForeColor and GetBackColor reach through SkinYPos. For style 3 the foreground
    /// pixel is (110, 119).
    /// </summary>
    private Point ForegroundColorPosition = new Point(foreColor, 17);
    private Point BackgroundColorPosition = new Point(50, 17);

    /// <summary>
    /// Lazily filled cache of per-style information, indexed by the style's integer value. Its size
    /// matches cornerSize, so a style number of 54 or more throws IndexOutOfRangeException.
    /// </summary>
    private FxStyleInformation[] styleInformation = new FxStyleInformation[54];

    /// <summary>
    /// Nine-slice corner sizes per style, in enumeration order. A zero width leaves no left or
    /// right strips. With (0,0), DrawButtonPiece treats the whole area as center, which gives a
    /// solid fill of the style's background color, or nothing when fillCenter is false.
    /// </summary>
    private Size[] cornerSize = new Size[]
    {
	    new Size(8,8),//FxViewerStyleNormal = 0,
	    new Size(8,8),//FxViewerStyleFocused = 1,
	    new Size(8,8),//FxViewerStylePressed = 2,
	    new Size(8,8),//FxViewerStyleHeader = 3,
	    new Size(8,8),//FxViewerStyleHighlight = 4,
	    new Size(8,8),//FxViewerStyleDataNormal = 5,
	    new Size(8,8),//FxViewerStyleDataFocused = 6,
	    new Size(8,8),//FxViewerStyleDataPressed = 7,
	    new Size(8,8),//FxViewerStyleDataControlNormal = 8,
	    new Size(8,8),//FxViewerStyleDataControlDisable = 9,

	    new Size(8,8),//FxViewerStyleButtonNormal = 10,
	    new Size(8,8),//FxViewerStyleButtonFocused = 11,
	    new Size(8,8),//FxViewerStyleButtonPressed = 12,
	    new Size(8,8),//FxViewerStyleButtonDisable = 13,

	    new Size(8,8),//FxViewerStyleInternal1 = 14,
	    new Size(8,8),//FxViewerStyleInternal2 = 15,

	    new Size(8,12),//FxViewerStyleTabNormal = 16,
	    new Size(8,12),//FxViewerStyleTabFocused = 17,
	    new Size(8,12),//FxViewerStyleTabPressed = 18,
	    new Size(8,12),//FxViewerStyleTabDisable = 19,

	    new Size(0,12),//FxViewerStyleTabRegion = 20,
	    new Size(8,8),//FxViewerStyleTabSplitterNormal = 21,
	    new Size(8,8),//FxViewerStyleTabSplitterFocused = 22,
	    new Size(8,8),//FxViewerStyleTabSplitterPressed = 23,
	    new Size(8,8),//FxViewerStyleTabSplitterDisable = 24,
	    new Size(4,4),//FxViewerStyleGridColumnHeaderNormal = 25,
	    new Size(4,4),//FxViewerStyleGridColumnHeaderFocused = 26,
	    new Size(0,0),//FxViewerStyleGridRowHeaderNormal = 27,
	    new Size(0,0),//FxViewerStyleGridRowHeaderFocused = 28,
	    new Size(0,0),//FxViewerStyleGridCellHeaderSelected = 29,
	    new Size(5,5),//FxViewerStyleGridCellNormal = 30,
	    new Size(5,5),//FxViewerStyleGridCellFocused = 31,
	    new Size(5,5),//FxViewerStyleGridCellPressed = 32,
	    new Size(5,5),//FxViewerStyleGridCellDisable = 33,
	    new Size(5,5),//FxViewerStyleGridCellHover = 34,
	    new Size(5,5),//FxViewerStyleGridCellError = 35,
	    new Size(5,5),//FxViewerStyleGridCellRequired = 36,
	    new Size(5,5),//FxViewerStyleGridCellHighlightedSearched = 37,
      new Size(0,0),
      new Size(0,0),
      new Size(0,0),
      new Size(0,0),
      new Size(0,0),
      new Size(0,0),
      new Size(8,8),
      new Size(0,8),
      new Size(5,5),
      new Size(5,5),
      new Size(5,5),
      new Size(5,5),
      new Size(0,0),
      new Size(0,0),
      new Size(5,5),
      new Size(0,0)
    };

		/// <summary>
		/// Returns the cached entry for a style and builds it on first request. Building samples
		/// two pixels from the style sheet, so the first call for any style loads ApplicationSkin
		/// if it is not loaded yet.
		/// </summary>
		public FxStyleInformation GetStyleInformation(FxControlStyles style)
		{
			FxStyleInformation viewerStyleInformation = styleInformation[(int)style];

			if (viewerStyleInformation == null)
			{
        viewerStyleInformation = new FxStyleInformation(style, cornerSize[(int)style], this);
				styleInformation[(int)style] = viewerStyleInformation;
			}

			return viewerStyleInformation;
		}

		/// <summary>
		/// Caches keyed by Color. Color equality also compares whether the color is a named one, so
		/// Color.Red and the same ARGB built with FromArgb get separate entries.
		/// </summary>
		private Hashtable brushes = new Hashtable();
		private Hashtable pens = new Hashtable();

    // Brush
		public Brush GetBrush(Color color)
		{
			// The Hashtable indexer gives null for a missing key, which triggers creation; each
			// color gets one brush that lives until Dispose.
			Brush brush = (Brush)brushes[color];

			if (brush == null)
			{
				brush = new SolidBrush(color);
				brushes.Add(color, brush);
			}

			return brush;
		}

		// Pen
		public Pen GetPen(Color color)
		{
			// Pens are one pixel wide and shared between callers, so a caller that changed a pen's
			// width or style would change it for every later draw with that color.
			Pen pen = (Pen)pens[color];

			if (pen == null)
			{
				pen = new Pen(color);
				pens.Add(color, pen);
			}

			return pen;
		}

		private Pen focusPen;

		/// <summary>
		/// Dotted black pen for focus rectangles, created on first use and disposed with the skin.
		/// </summary>
		internal Pen GetFocusPen()
		{
			if (focusPen == null)
			{
				focusPen = new Pen(Color.Black);
				focusPen.DashStyle = DashStyle.Dot;
			} 

			return focusPen;
		}

		// String Format
		private StringFormat centerEllipsisStringFormat;
		/// <summary>
		/// Centered both ways, with an ellipsis when the text does not fit. The same instance goes
		/// to every caller, so changing its properties affects all later draws.
		/// </summary>
		internal StringFormat GetCenterEllipsisStringFormat()
		{
			if (centerEllipsisStringFormat == null)
			{
				centerEllipsisStringFormat = new StringFormat();
				centerEllipsisStringFormat.Alignment = StringAlignment.Center;
				centerEllipsisStringFormat.LineAlignment = StringAlignment.Center;
				centerEllipsisStringFormat.Trimming = StringTrimming.EllipsisCharacter;
			} 

			return centerEllipsisStringFormat;
		}

		private StringFormat leftEllipsisStringFormat;
		/// <summary>
		/// Near horizontal alignment, centered vertically, with an ellipsis; shared in the same way
		/// as the centered format.
		/// </summary>
		internal StringFormat GetLeftEllipsisStringFormat()
		{
			if (leftEllipsisStringFormat == null)
			{
				leftEllipsisStringFormat = new StringFormat();
				leftEllipsisStringFormat.Alignment = StringAlignment.Near;
				leftEllipsisStringFormat.LineAlignment = StringAlignment.Center;
				leftEllipsisStringFormat.Trimming = StringTrimming.EllipsisCharacter;
			} 

			return leftEllipsisStringFormat;
		}

		/// <summary>
		/// Draws a style on the specified graphics.
		/// </summary>
		public void DrawButtonPiece(Graphics graphics, FxControlStyles style,
			Rectangle buttonRectangle, Rectangle drawRectangle, object maxCornerSize = null, bool fillCenter = true, object transparentColorRemap = null)
		{
			// Skin image attributes (with remap)
			ImageAttributes skinImage;

			// With a remap color, every pure green pixel of the skin is drawn in that color
			// instead. With null, no image attributes are passed and skin pixels are copied
			// unchanged.
			if (transparentColorRemap == null)
			{
				skinImage = null;
			}
			else
			{
				ColorMap colorMap = new ColorMap();
				colorMap.OldColor = Color.FromArgb(0,255,0);
				colorMap.NewColor = (Color)transparentColorRemap;

				skinImage = new ImageAttributes();
				skinImage.SetRemapTable(new ColorMap[] { colorMap });
			}

			// Only the part of the draw area inside the button is painted. Intersect changes this
			// method's copy of the rectangle only, and when the two do not overlap nothing is
			// drawn.
			drawRectangle.Intersect(buttonRectangle);

			if (!drawRectangle.IsEmpty)
			{
				FxStyleInformation styleInformation = GetStyleInformation(style);

				// Get actual corner size
				Size styleCornerSize = styleInformation.CornerSize;
				Size actCornerSize;

				// A cap limits each dimension separately: a cap of (4,10) on a style corner of
				// (8,12) gives (4,10).
				if (maxCornerSize == null)
				{
					actCornerSize = styleCornerSize;
				}
				else
				{
					actCornerSize = new Size(
						Math.Min(((Size)maxCornerSize).Width,styleCornerSize.Width),
						Math.Min(((Size)maxCornerSize).Height,styleCornerSize.Height)
						);
				}	
				
				// Get style bounds
				Rectangle srcBounds = new Rectangle(
					ButtonBounds.Left,
					ButtonBounds.Top + VerticalSeparation * (int)style,
					ButtonBounds.Width,
					ButtonBounds.Height);

        // Size of the stretchable middle of the cell, computed from the style's own corner size:
        // 100 − 16 = 84 by 32 − 16 = 16 for an 8x8 corner. Edge strips are tiled in chunks no
        // larger than this.
        Size innerSize = new Size(
          srcBounds.Width - 2 * styleCornerSize.Width, srcBounds.Height - 2 * styleCornerSize.Height);

				// Top
					int leftTakenWidth = drawRectangle.Left - buttonRectangle.Left;
					// A corner is drawn only for the part the draw area does not cut away. The
					// taken width is how far the draw area starts inside the button; the visible
					// corner is the corner size minus that, clamped between 0 and the draw width.
					// For a 100-wide button at X 0 with corner 8 and a draw area from X 4, 50
					// wide: leftTaken 4, left corner 4, rightTaken 46, right corner 0, middle 46.
					int leftCornerWidth = Math.Min(Math.Max(actCornerSize.Width - leftTakenWidth,0),drawRectangle.Width);
					int rightTakenWidth = buttonRectangle.Right - drawRectangle.Right;
					int rightCornerWidth = Math.Min(Math.Max(actCornerSize.Width - rightTakenWidth,0),drawRectangle.Width);
					int middleWidth = drawRectangle.Width - leftCornerWidth - rightCornerWidth;

					// The same clipping applies vertically; topTakenHeight is the number of button
					// rows that lie above the draw area.
					int topTakenHeight = drawRectangle.Top - buttonRectangle.Top;
					int topCornerHeight = Math.Min(Math.Max(actCornerSize.Height - topTakenHeight,0),drawRectangle.Height);

					// Top band of the nine-slice, drawn only when part of the top corner height is
					// visible.
					if (topCornerHeight > 0)
					{
						// Top    Left
						if (leftCornerWidth > 0)
						{
              // The source is offset by the taken amounts, so a partly hidden corner shows the
              // matching part of the skin corner rather than its start.
              graphics.DrawImage(ApplicationSkin, new Rectangle(
						drawRectangle.Left,
						drawRectangle.Top,
						leftCornerWidth,
						topCornerHeight),
						srcBounds.Left + leftTakenWidth,
						srcBounds.Top + topTakenHeight,
						leftCornerWidth,
						topCornerHeight,
						GraphicsUnit.Pixel,
						skinImage);
						}

						// Top    Middle
						if (middleWidth > 0)
						{
							int left = drawRectangle.Left + leftCornerWidth;
							int width = middleWidth;

							// Tiles the top edge across the middle in chunks of innerSize.Width,
							// copying from just after the actual corner width. With 84-pixel
							// tiles, a 200-pixel middle is drawn as 84, 84 and 32.
							while (width > 0)
							{
								graphics.DrawImage(ApplicationSkin, new Rectangle(
									left,
									drawRectangle.Top,
									Math.Min(width,innerSize.Width),
									topCornerHeight),
									srcBounds.Left + actCornerSize.Width,
									srcBounds.Top + topTakenHeight,
									Math.Min(width,innerSize.Width),
									topCornerHeight,
									GraphicsUnit.Pixel,
									skinImage);

								left += innerSize.Width;
								width -= innerSize.Width;
							}
						}

						// Top    Right
						if (rightCornerWidth > 0)
						{
							// The source X counts back from the cell's right side. With rightTaken
							// 3 and a visible right corner of 5, columns 92 to 96 of the 100-pixel
							// cell are copied.
							graphics.DrawImage(ApplicationSkin, new Rectangle(
								drawRectangle.Right - rightCornerWidth,
								drawRectangle.Top,
								rightCornerWidth,
								topCornerHeight),
								srcBounds.Right - rightTakenWidth - rightCornerWidth,
								srcBounds.Top + topTakenHeight,
								rightCornerWidth,
								topCornerHeight,
								GraphicsUnit.Pixel,
								skinImage);
						}
					}

					// Bottom
					int bottomTakenHeight = buttonRectangle.Bottom - drawRectangle.Bottom;
					// Bottom band, clipped like the top; bottomTakenHeight is the number of button
					// rows below the draw area.
					int bottomCornerHeight = Math.Min(Math.Max(actCornerSize.Height - bottomTakenHeight,0),drawRectangle.Height);

					if (bottomCornerHeight > 0)
					{
						// Bottom      Left
						if (leftCornerWidth > 0)
						{
							// The source Y counts up from the cell bottom by the taken rows, so a
							// partly hidden bottom corner copies only its visible upper rows.
							graphics.DrawImage(ApplicationSkin, new Rectangle(
								drawRectangle.Left,
								drawRectangle.Bottom - bottomCornerHeight,
								leftCornerWidth,
								bottomCornerHeight),
								srcBounds.Left + leftTakenWidth,
								srcBounds.Bottom - bottomTakenHeight - bottomCornerHeight,
								leftCornerWidth,
								bottomCornerHeight,
								GraphicsUnit.Pixel,
								skinImage);
						}

						// Bottom       Middle
						if (middleWidth > 0)
						{
							int left = drawRectangle.Left + leftCornerWidth;
							int width = middleWidth;

							while (width > 0)
							{
								// Bottom edge tiles, chunked like the top edge but taken from the
								// cell's bottom rows.
								graphics.DrawImage(ApplicationSkin, new Rectangle(
									left,
									drawRectangle.Bottom - bottomCornerHeight,
									Math.Min(width,innerSize.Width),
									bottomCornerHeight),
									srcBounds.Left + actCornerSize.Width,
									srcBounds.Bottom - bottomTakenHeight - bottomCornerHeight,
									Math.Min(width,innerSize.Width),
									bottomCornerHeight,
									GraphicsUnit.Pixel,
									skinImage);

								left += innerSize.Width;
								width -= innerSize.Width;
							}
						}

						// Bottom       Right
						if (rightCornerWidth > 0)
						{
							graphics.DrawImage(ApplicationSkin, new Rectangle(
								drawRectangle.Right - rightCornerWidth,
								drawRectangle.Bottom - bottomCornerHeight,
								rightCornerWidth,
								bottomCornerHeight),
								srcBounds.Right - rightTakenWidth - rightCornerWidth,
								srcBounds.Bottom - bottomTakenHeight - bottomCornerHeight,
								rightCornerWidth,
								bottomCornerHeight,
								GraphicsUnit.Pixel,
								skinImage);
						}
					}

					// Middle
					int middleHeight = drawRectangle.Height - topCornerHeight - bottomCornerHeight;
					// The rows between the top and bottom bands. When the draw area lies wholly
					// inside a corner band, this is zero or less and nothing more is drawn.
					if (middleHeight > 0)
					{
						// Middle      Left
						if (leftCornerWidth > 0)
						{
							// Here left holds a Y coordinate. The left strip is tiled downward in
							// chunks of innerSize.Height (16 for an 8-pixel corner), copying the
							// cell's vertical middle band.
							int left = drawRectangle.Top + topCornerHeight;
							int height = middleHeight;

							while (height > 0)
							{
								graphics.DrawImage(ApplicationSkin, new Rectangle(
									drawRectangle.Left,
									left,
									leftCornerWidth,
									Math.Min(height,innerSize.Height)),
									srcBounds.Left + leftTakenWidth,
									srcBounds.Top + actCornerSize.Height,
									leftCornerWidth,
									Math.Min(height,innerSize.Height),
									GraphicsUnit.Pixel,
									skinImage);

								left += innerSize.Height;
								height -= innerSize.Height;
							}
						}

						// Middle      Middle
						if (fillCenter && middleWidth > 0)
						{
							// The center is not copied from the skin. It is filled with the
							// background color sampled by FxStyleInformation, and callers pass
							// fillCenter false to keep what is already painted there.
							graphics.FillRectangle(styleInformation.GetBackgroundBrush(), 
								drawRectangle.Left + leftCornerWidth,
								drawRectangle.Top + topCornerHeight,
								middleWidth,
								middleHeight);
						}

						// Middle      Right
						if (rightCornerWidth > 0)
						{
							int top = drawRectangle.Top + topCornerHeight;
							int height = middleHeight;

							while (height > 0)
							{
								// Right strip, tiled downward like the left one, with its source
								// column found as for the top right corner.
								graphics.DrawImage(ApplicationSkin, new Rectangle(
									drawRectangle.Right - rightCornerWidth,
									top,
									rightCornerWidth,
									Math.Min(height,innerSize.Height)),
									srcBounds.Right - rightTakenWidth - rightCornerWidth,
									srcBounds.Top + actCornerSize.Height,
									rightCornerWidth,
									Math.Min(height,innerSize.Height),
									GraphicsUnit.Pixel,
									skinImage);

								top += innerSize.Height;
								height -= innerSize.Height;
							}
						}
					}

			}
		}
   
  	/// <summary>
  	/// Height of one glyph cell, 16; DrawCheckbutton limits the check box to this size.
  	/// </summary>
  	public static int DefaultImageSize
		{
			get
			{
        return fxButtonStyleHeight;
			}
		}

    private Bitmap applicationLogo;

    /// <summary>
    /// Loaded on first read through the framework resource lookup, where the last argument lets the
    /// lookup also search the default images path. The setter only swaps the reference; Dispose
    /// disposes whichever bitmap is held at that time.
    /// </summary>
    public Bitmap ApplicationLogo
    {
      get
      {
        if (applicationLogo == null)
        {
          // Load application logo from resources          
          string manifestPath = "\\custom\\";
          applicationLogo = new Bitmap(
            FxFramework.Framework.GetResourceStream(
            System.Reflection.Assembly.GetExecutingAssembly(),
            "CymeNix.Framework.WinUI.Images",
            "ApplicationLogo.png",manifestPath,true /*Search in defaul Images path*/));
        }

        return applicationLogo;
      }
      set
      {
        if (applicationLogo != value)
        {
          applicationLogo = value;
        }
      }
    }

    private Bitmap buttonSkin;

		/// <summary>
		/// Glyph sheet for arrows, check boxes, radio buttons and standard buttons, cut into 16x16
		/// cells with rows by FxButtonStyle and columns by ButtonStates.
		/// </summary>
		private Bitmap ButtonSkin
		{
			get
			{
				// This load goes through FxFramework.Framework with no other path, so the
				// framework must be set before the first glyph is drawn.
				if (buttonSkin == null)
				{
					// Load button skin from resources
          string manifestPath = "\\Images\\";
					buttonSkin = new Bitmap(
            FxFramework.Framework.GetResourceStream(
            System.Reflection.Assembly.GetExecutingAssembly(),
            "CymeNix.Framework.WinUI.Skin.Images",
            "ButtonSkin.png",manifestPath,false));
				}
				
				return buttonSkin;
			}
		}

    private Bitmap applicationSkin;

		/// <summary>
		/// Style sheet behind DrawButtonPiece, color sampling and texture strips; it is loaded once
		/// and kept until Dispose.
		/// </summary>
		private Bitmap ApplicationSkin
		{
			get
			{
				if (applicationSkin == null)
				{
					// Load DefaultSkin skin from resources          
          string manifestPath = "\\Images\\";
          // Check if the framework is entirely functional
          if (FxFramework.Framework != null)
          {
					  applicationSkin = new Bitmap(
              FxFramework.Framework.GetResourceStream(
              System.Reflection.Assembly.GetExecutingAssembly(),
              "CymeNix.Framework.WinUI.Skin.Images",
              "DefaultSkin.png",manifestPath,false));
          }
          else
          {
            // If not, load the image from hard-coded path
              System.Reflection.Assembly ass = System.Reflection.Assembly.GetExecutingAssembly();
              // When the framework is not set, the image is read directly from this assembly's
              // manifest resources under its full resource name.
              System.IO.Stream myStream = ass.GetManifestResourceStream("CymeNix.Framework.WinUI.Skin.Images.DefaultSkin.png");
              applicationSkin = new Bitmap(myStream);
          }

				}
				
				return applicationSkin;
			}
		}

    /// <summary>
    /// Top row of a style cell in the style sheet, style × 34 + 1, so style 2 starts at Y 69; the
    /// same value as srcBounds.Top in DrawButtonPiece.
    /// </summary>
    int SkinYPos(FxControlStyles style)
    {
      return (int)style * (buttonHeight + 2 * separatePixels) + 1;
    }

    /// <summary>
    /// Top row of a glyph row in the button sheet, style × 18 + 1.
    /// </summary>
    int SkinYPos(FxButtonStyle style)
    {
      return (int)style * (fxButtonStyleHeight + 2 * fxButtonStyleSeparatePixels) + 1;
    }

    /// <summary>
    /// Left column of a state's glyph column, state × 18 + 1, so state 3 starts at X 55.
    /// </summary>
    int SkinXPos(ButtonStates state)
    {
      return (int)state * (fxButtonStyleWidth + 2 * fxButtonStyleSeparatePixels) + 1;
    }

    /// <summary>
    /// Reads the pixel on every call instead of using the FxStyleInformation cache. Y is the cell
    /// top plus 16, that is 34 × style + 17, the same pixel FxStyleInformation samples for the
    /// background.
    /// </summary>
    public Color GetBackColor(FxControlStyles style)
    {
      return ApplicationSkin.GetPixel(BackgroundColorPosition.X, SkinYPos(style) + fxButtonStyleHeight);    
    }

    public Color GetForeColor(FxControlStyles style)
    {
      // Same row at X 110, matching ForegroundColorPosition.
      return ApplicationSkin.GetPixel(foreColor, SkinYPos(style) + fxButtonStyleHeight );
    }
    
    // MinValue.- Slider min
    // MaxValue.- Slider max
    // MinSelValue.- Selection start value
    // MaxSelvalue.- Selection end value
    // Enabled indicate if the scrolbar is enabled
    // Vertical indicate if the scrollbar is vertical
    // State stores the state of the button
    // dragButtonSize.- Drag button width or height
    // dragButtonPos.- Drag button Left or Top
    // ScrollZones.- Indicate wich zone has the focus
    public void DrawScrollBar(Graphics g, Rectangle area, int minValue, int maxValue,
      int minSelValue, int maxSelValue,ButtonStates  state,
      bool enabled, bool vertical, Rectangle clipRectangle, 
      ScrollZones zone, int dragButtonSize, int dragButtonPos)
    {
      // Draws five parts in order, each skipped when it misses clipRectangle: the first arrow, the
      // second arrow, the drag button, and the track on each side of the drag button. zone picks
      // the single part that shows state; the others draw Normal, and all draw disabled when
      // enabled is false.
      const GraphicsUnit GR_UNIT = GraphicsUnit.Pixel;
      Rectangle backGround = Rectangle.Empty;
      Rectangle backGround2 = Rectangle.Empty;
     Rectangle dragButton = Rectangle.Empty;
      int Xposition = 0;
      int Yposition = 0;


      // Scroll up or left button

      if (vertical)
      {
        // In both orientations the first arrow is a 16x16 glyph at the top-left of area;
        // dragButton holds each arrow's rectangle until the drag button itself is built.
        Yposition = SkinYPos(FxButtonStyle.VScrollUpArrowButton);
        dragButton = new Rectangle(area.X, area.Y,
          fxButtonStyleWidth, fxButtonStyleHeight);
      }
      else
      {
        Yposition = SkinYPos(FxButtonStyle.HScrollLeftArrowButton);
        dragButton = new Rectangle(area.X, area.Y,
          fxButtonStyleWidth, fxButtonStyleHeight);
      }

      if (dragButton.IntersectsWith(clipRectangle))
      {
        // Arrow column: Disable when the bar is off, the given state only for the arrow named by
        // zone, and Normal otherwise.
        if (!enabled)
          Xposition = SkinXPos(ButtonStates.Disable); // Disable button
        else
        {
          if ((vertical && zone == ScrollZones.VScrollUpButton)
            || (!vertical && zone == ScrollZones.HScrollLeftButton))
            Xposition = SkinXPos(state); // State of the button
          else
            Xposition = SkinXPos(ButtonStates.Normal);  // Normal. No state available
        }

        g.DrawImage(ButtonSkin, dragButton,
                           Xposition, Yposition, fxButtonStyleWidth, fxButtonStyleHeight, GR_UNIT);
      }

      // Scroll down or right button

      if (vertical)
      {
        Yposition = SkinYPos(FxButtonStyle.VScrollDownArrowButton);
        // The second arrow sits in the last 16 pixels of area: at the bottom when vertical, at the
        // right when horizontal.
        dragButton = new Rectangle(area.X, area.Y + area.Height - fxButtonStyleHeight,
          fxButtonStyleWidth, fxButtonStyleHeight);
      }
      else
      {
        Yposition = SkinYPos(FxButtonStyle.HScrollRightArrowButton);
        dragButton = new Rectangle(area.X + area.Width - fxButtonStyleWidth, area.Y,
          fxButtonStyleWidth, fxButtonStyleHeight);
      }
        
      if ( dragButton.IntersectsWith(clipRectangle) )
      {
        if (!enabled)
          Xposition = SkinXPos(ButtonStates.Disable); // Disable button
        else
        {
          if ((vertical && zone == ScrollZones.VScrollDownButton) || 
            (!vertical && zone == ScrollZones.HScrollRightButton))
            Xposition = SkinXPos(state); // State of the button
          else
            Xposition = SkinXPos(ButtonStates.Normal);  // Normal. No state available
        }

        g.DrawImage(ButtonSkin, dragButton,
          Xposition,Yposition,fxButtonStyleWidth,fxButtonStyleHeight,GR_UNIT); 
      }

      /* DRAG BUTTON */
      if (vertical)
        dragButton = new Rectangle(area.X, dragButtonPos, fxButtonStyleWidth, dragButtonSize);
      else
        dragButton = new Rectangle(dragButtonPos, area.Y, dragButtonSize, fxButtonStyleHeight);

      // Drag button style: Disable when the bar is off. When zone names the drag button, a Normal
      // state shows Focused and Click shows Pressed, and any other state keeps Normal.
      // dragButtonPos is an absolute X or Y, not an offset into area.
      FxControlStyles style = FxControlStyles.ScrollBarDragButtonNormal;
      if (!enabled)
        style = FxControlStyles.ScrollBarDragButtonDisable;
      else
        if ((vertical && zone == ScrollZones.VScrollDragButton) ||    
            (!vertical && zone == ScrollZones.HScrollDragButton))   
      {
        if (state == ButtonStates.Normal)
           style = FxControlStyles.ScrollBarDragButtonFocused;
        else if (state == ButtonStates.Click)
           style = FxControlStyles.ScrollBarDragButtonPressed;
      }

      // Drawn as a nine-slice piece with clipRectangle as the draw area, so only its visible part
      // is painted; a drag button with no width or height is skipped.
      if (dragButton.IntersectsWith(clipRectangle) && dragButton.Width > 0 && dragButton.Height > 0)
        DrawButtonPiece(g,style, dragButton, clipRectangle,null /*MaxCornerSize*/,true,null);
      /* END DRAG BUTTON */

      /* BACKGROUNDS*/
      if (vertical)
      {
        // One track segment runs from after the first arrow to the drag button, the other from
        // after the drag button to before the second arrow. For area Y 0, height 200, drag
        // position 50 and size 30: the first spans 16 to 50 (34 high), the second starts at 80
        // with height 200 − 50 − 30 − 16 = 104 and ends at 184.
        backGround = new Rectangle(area.X, area.Y + fxButtonStyleHeight,
          fxButtonStyleWidth, dragButtonPos - fxButtonStyleHeight - area.Y);

        backGround2 = new Rectangle(area.X,    
          dragButtonPos + dragButtonSize,
          fxButtonStyleWidth ,   area.Height - dragButtonPos - dragButtonSize - fxButtonStyleHeight + area.Y);

      }
      else
      {
        backGround = new Rectangle(area.X + fxButtonStyleHeight, area.Y, 
          dragButtonPos - fxButtonStyleHeight - area.X, fxButtonStyleWidth);

        backGround2 = new Rectangle(dragButtonPos + dragButtonSize, area.Y,     
          area.Width - dragButtonPos - dragButtonSize - fxButtonStyleHeight + area.X, fxButtonStyleHeight);

      }

      // Each segment picks its style separately, so only the segment named by zone can show
      // Focused or Click.
      style = FxControlStyles.ScrollBarBackGroundNormal;
      if (!enabled)
           style = FxControlStyles.ScrollBarBackGroundDisable;
      else
        if ((vertical && zone == ScrollZones.VScrollFirstBackGround) ||    
            (!vertical && zone == ScrollZones.HScrollFirstBackGround))   
      {
        if (state == ButtonStates.Normal)
          style = FxControlStyles.ScrollBarBackGroundFocused;
        else if (state == ButtonStates.Click)
          style = FxControlStyles.ScrollBarBackGroundClick;
      }

      if (backGround.IntersectsWith(clipRectangle) && backGround.Width > 0 && backGround.Height > 0)
      {
        Yposition = SkinYPos(style); // State of the button
        // The track is filled with a texture one pixel wide and 16 high, taken at X 0 of the
        // style's cell. The brush is not translated, so the tiling follows the Graphics origin.
        using (TextureBrush tb = new TextureBrush(ApplicationSkin, new Rectangle(coordenateX, Yposition, separatePixels, fxButtonStyleHeight)))
        {
          g.FillRectangle(tb, backGround);
        }
      }

      style = FxControlStyles.ScrollBarBackGroundNormal;
      if (!enabled)
        style = FxControlStyles.ScrollBarBackGroundDisable;
      else
        if ((vertical && zone == ScrollZones.VScrollSecondBackGround) ||    
        (!vertical && zone == ScrollZones.HScrollSecondBackGround))   
      {
        if (state == ButtonStates.Normal)
          style = FxControlStyles.ScrollBarBackGroundFocused;
        else if (state == ButtonStates.Click)
          style = FxControlStyles.ScrollBarBackGroundClick;
      }

      if (backGround2.IntersectsWith(clipRectangle) && backGround2.Width > 0 && backGround2.Height > 0)
      {
        Yposition = SkinYPos(style); // State of the button
        using (TextureBrush tb = new TextureBrush(ApplicationSkin, new Rectangle(coordenateX, Yposition, separatePixels, fxButtonStyleHeight)))
        {
          g.FillRectangle(tb, backGround2);
        }

      } /* END BACKGROUNDS*/
    }

    /// <summary>
    /// Fills the corner where two scroll bars meet by tiling a single pixel from the button sheet's
    /// Normal row over rect.
    /// </summary>
    public void DrawTwoScrollBarSeparation(Graphics g, Rectangle rect, Rectangle clipRectangle)
    {
        if (rect.IntersectsWith(clipRectangle))
        {
          int yPosition = SkinYPos(FxButtonStyle.Normal);

          using(TextureBrush skinBrush = new TextureBrush(ButtonSkin,new Rectangle(16, yPosition,
            separatePixels, separatePixels)))
          {
            g.FillRectangle(skinBrush, rect);
          }
        }
      }


    /// <summary>
    /// Draws the glyph at the rectangle's top-left, shrunk to at most 16x16. The column comes from
    /// buttonState; the row comes from checkState and isRadioButton.
    /// </summary>
    public void DrawCheckbutton(Graphics g, ButtonStates buttonState, System.Windows.Forms.CheckState checkState, 
      Rectangle displayRect, Rectangle clipRectangle, bool isRadioButton)
    {
      if ( displayRect.IntersectsWith(clipRectangle) )
      {
        const GraphicsUnit GR_UNIT = GraphicsUnit.Pixel;
        int Yposition = 0;
        // X position indicates button state.
        int Xposition = SkinXPos(buttonState); // State of the button

				displayRect.Width = Math.Min(DefaultImageSize, displayRect.Width);
				displayRect.Height = Math.Min(DefaultImageSize, displayRect.Height);

        // Any checkState outside these three cases leaves the source row at Y 0.
        switch (checkState)
        {
          case CheckState.Unchecked :
          if (isRadioButton)
            Yposition = SkinYPos(FxButtonStyle.Radio_CheckButtonUnchecked);
          else
            Yposition = SkinYPos(FxButtonStyle.CheckBoxUnchecked);
          break;
          case CheckState.Checked :
          if (isRadioButton)
            Yposition = SkinYPos(FxButtonStyle.Radio_CheckButtonchecked);
          else
            Yposition = SkinYPos(FxButtonStyle.CheckboxChecked);
          break;
          case CheckState.Indeterminate :
          if (isRadioButton)
            Yposition = SkinYPos(FxButtonStyle.Radio_CheckButtonIndeterminate);
          else
            Yposition = SkinYPos(FxButtonStyle.CheckboxIndeterminate);
        break;
        }

        g.DrawImage(ButtonSkin, displayRect, 
          Xposition, Yposition, fxButtonStyleWidth, fxButtonStyleHeight, GR_UNIT);
      }
    }

    public int DefaultWidthTaken
    {
      get
      {
        return defaultWidthTaken;
      } 
    }

    public int DefaultHeightTaken
     {
      get
      {
        return defaultHeightTaken;
      }
    }

    /// <summary>
    /// Tiles a one-pixel-high line of the TabularSplitterNormal cell, as wide as rectToPaint, over
    /// that rectangle. Vertical splitters take the cell's middle row (top + 16) from X 0;
    /// horizontal ones take its top row from X 12.
    /// </summary>
    public void DrawSplitter(Rectangle rectToPaint, Graphics g, bool vertical, Rectangle clipRectangle)
    {
      
      if ( rectToPaint.IntersectsWith(clipRectangle) )
      {
        int xPosition;
        int yPosition = 0;

        if (vertical)
        {
          int position = SkinYPos(FxControlStyles.TabularSplitterNormal);
          xPosition = coordenateX;
          yPosition = position + buttonHeight / 2;
        }
        else
        {
          int position = SkinYPos(FxControlStyles.TabularSplitterNormal);
          xPosition = defaultWidthTaken;
          yPosition = position;
        }

        using(TextureBrush brush = new TextureBrush(ApplicationSkin,new Rectangle
				  (xPosition, yPosition, rectToPaint.Width, separatePixels)))
			  {
          // Shifting the brush by the rectangle's X + 12 and its Y anchors the texture to the
          // rectangle instead of the Graphics origin.
          brush.TranslateTransform((float)(rectToPaint.X + defaultWidthTaken), rectToPaint.Y);
				  g.FillRectangle(brush, rectToPaint);
			  }
      }
    }

    /// <summary>
    /// Stretches the 16x16 glyph cell chosen by style and state over the whole displayRect.
    /// </summary>
    public void DrawStandardButton(Graphics g, ButtonStates buttonState, 
      FxButtonStyle style, Rectangle displayRect, Rectangle clipRectangle)
    {
      if ( displayRect.IntersectsWith(clipRectangle) )
      {
        const GraphicsUnit GR_UNIT = GraphicsUnit.Pixel;
        // X position indicates button state.
        int xPosition = SkinXPos(buttonState); // State of the button
        int yPosition = SkinYPos(style);
        g.DrawImage(ButtonSkin, displayRect, 
          xPosition, yPosition, fxButtonStyleWidth, fxButtonStyleHeight, GR_UNIT);
      }
    }

    public void DrawText(Rectangle rectToPaint, Graphics g, string text, Font font, 
      FxControlStyles style, StringAlignment hAlign, StringAlignment vAlign, 
      bool fillBackColor, Color backColor, bool isVertical)
    {
      // The format built here is disposed by the other overload before it returns, and disposed
      // again when this using block ends.
      using(StringFormat drawFormat = new StringFormat())
			{
				drawFormat.Alignment = hAlign;
				drawFormat.LineAlignment = vAlign;

        if (isVertical)
          drawFormat.FormatFlags |= StringFormatFlags.DirectionVertical;

        DrawText(rectToPaint, g, text, font, style, drawFormat, fillBackColor, backColor);
			}
    }

    /// <summary>
    /// The format passed in is disposed before this returns, so callers must hand over a format
    /// they own, not a shared one such as the instance GetCenterEllipsisStringFormat returns.
    /// </summary>
    public void DrawText(Rectangle rectToPaint, Graphics g, string text, Font font, FxControlStyles style, StringFormat drawFormat, bool fillBackColor, Color backColor)
    {
      if(fillBackColor)
			{
				// The back color fills only the measured text size from the rectangle's top-left,
				// whatever the alignments; its brush comes from the shared cache.
				SizeF textSize = g.MeasureString(text,font,rectToPaint.Width, drawFormat);

				g.FillRectangle(GetBrush(backColor), rectToPaint.X, rectToPaint.Y,textSize.Width, textSize.Height);
      }

      Brush brush = GetStyleInformation(style).GetForegroundBrush();

      // Force the text to became wide (the strings cannot be corrupted)
      if ( (drawFormat.FormatFlags & StringFormatFlags.DirectionVertical) ==  StringFormatFlags.DirectionVertical )
      {
        SizeF textSize = g.MeasureString(text,font,rectToPaint.Width, drawFormat);
  
        GraphicsContainer containerState = g.BeginContainer();
        // Vertical text is drawn rotated by 270 degrees, so it reads bottom to top. The origin is
        // 10 pixels in from the left and half the measured text length below the rectangle's
        // vertical center, which centers the run vertically. The container restores the transform
        // afterwards.
        g.TranslateTransform(rectToPaint.X + 10.0F, textSize.Height / 2f + rectToPaint.Height/2 + rectToPaint.Y);
        g.RotateTransform(270.0F);
        g.DrawString(text, font, brush, 0f, 0f);
        g.EndContainer(containerState);
      }
      else
        g.DrawString(text,font,brush,rectToPaint,drawFormat);

      drawFormat.Dispose();
    }

    private bool isDisposed;

		/// <summary>
		/// Returns true if the object has been disposed.
		/// </summary>
		public bool IsDisposed
		{
			get
			{
				return isDisposed;
			}
		}

		/// <summary>
		/// This event is fired when the object is disposed.
		/// </summary>
    public event EventHandler Disposed;

      /// <summary>
      /// This function is called when the object is disposing.
      /// </summary>
		public void Dispose()
		{
			// Finalization is suppressed before release, so the finalizer does not run for an
			// object that is already disposed.
			if (!isDisposed)
			{
        GC.SuppressFinalize(this);
				Dispose(true);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Perform this operation only once
			if (!isDisposed)
			{
				// Setting the flag first turns any later call into a no-op.
				isDisposed = true;

				// If we are called by the Dispose function
				// we are sure that all referenced objects are
				// still valid and I can release the unmanaged
				// resources
				if (disposing)
				{
          // The caret is disposed, which destroys the Win32 caret, but the reference is kept.
          if (caret != null)
            caret.Dispose();

					if (applicationSkin != null)
					{
						applicationSkin.Dispose();
						applicationSkin = null;
					}

          if (applicationLogo != null)
          {
            applicationLogo.Dispose();
            applicationLogo = null;
          }
 
          if (buttonSkin != null)
          {
            buttonSkin.Dispose();
            buttonSkin = null;
          }
 
					// From here on the caches are null, so GetStyleInformation, GetBrush and
					// GetPen must not be called on a disposed skin. Brushes held by
					// FxStyleInformation objects come from this cache and are disposed here as
					// well.
					styleInformation = null;

					foreach(Brush brush in brushes.Values)
					{
						brush.Dispose();
					}
			
					brushes = null;

					foreach(Pen pen in pens.Values)
					{
						pen.Dispose();
					}

					pens = null;

					if (focusPen != null)
					{
						focusPen.Dispose();
						focusPen = null;
					}

					if (centerEllipsisStringFormat != null)
					{
						centerEllipsisStringFormat.Dispose();
						centerEllipsisStringFormat = null;
					}

					if (leftEllipsisStringFormat != null)
					{
						leftEllipsisStringFormat.Dispose();
						leftEllipsisStringFormat = null;
					}

					// Fire the disposed event
					if (Disposed != null)
						Disposed(this,new EventArgs());
				}
			}
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~FxSkin()
		{
			// Even if a memory leak took place, we must assure
			// that no resource is leaked and thus we call
			// dispose in this point anyway if necessary
			// as our objects are pretty independent
			if (!isDisposed)
			{
				// The finalizer path only sets the flag. Managed GDI objects are not touched
				// because they may already be finalized, and Disposed is not raised.
				Dispose(false);
			}
		}

    /// <summary>
    /// Per-style snapshot of the corner size and the two colors sampled at construction; later
    /// changes to the skin bitmap are not picked up.
    /// </summary>
    public class FxStyleInformation
    {
      private FxSkin parentSkin;

      /// <summary>
      /// Falls back to FxViewer.Skin when no skin was given; GetStyleInformation always passes its
      /// own skin.
      /// </summary>
      private FxSkin ParentSkin
      {
        get 
        {
          if (parentSkin != null)
            return parentSkin;
          else
            return FxViewer.Skin;
        }
      }

      internal FxStyleInformation(FxControlStyles style, Size cornerSize, FxSkin skin)
      {
        parentSkin = skin;
        this.cornerSize = cornerSize;

        Bitmap skinImage = ParentSkin.ApplicationSkin;
        // Offset of the style's cell from style 0, for example 34 × 3 = 102 for style 3, added to
        // the sampling positions of style 0.
        int controlYOffset = ParentSkin.VerticalSeparation * (int)style;

        foregroundColor = skinImage.GetPixel(
          ParentSkin.ForegroundColorPosition.X, 
          ParentSkin.ForegroundColorPosition.Y + controlYOffset);

        backgroundColor = skinImage.GetPixel(
          ParentSkin.BackgroundColorPosition.X, 
          ParentSkin.BackgroundColorPosition.Y + controlYOffset);
      }

      Size cornerSize;

      internal Size CornerSize
      {
        get
        {
          return cornerSize;
        }
      }

      Color foregroundColor;

      public Color ForegroundColor
      {
        get
        {
          return foregroundColor;
        }
      }

      Color backgroundColor;

      public Color BackgroundColor
      {
        get
        {
          return backgroundColor;
        }
      }
    
      Brush foregroundBrush;

      public Brush GetForegroundBrush()
      {
        // The brush comes from the parent skin's cache and is disposed with it, so callers must
        // not dispose it.
        if (foregroundBrush == null)
          foregroundBrush = ParentSkin.GetBrush(foregroundColor);

        return foregroundBrush;
      }

      Brush backgroundBrush;

      public Brush GetBackgroundBrush()
      {
        if (backgroundBrush == null)
          backgroundBrush = ParentSkin.GetBrush(backgroundColor);

        return backgroundBrush;
      }
    }


    /// <summary>
    /// Only one caret is tracked; CreateAndShowCaret replaces this reference and DestroyCaret
    /// clears it.
    /// </summary>
    FxCaret caret;

    /// <summary>
    /// Creates a caret caretWidth wide and caretHeight high for the control and shows it; both
    /// steps throw Win32Exception when the API fails.
    /// </summary>
    public void CreateAndShowCaret(Control ctl, int caretHeight)
    {
      caret = new FxCaret(ctl, caretWidth, caretHeight);

      caret.Show();
    }

    public void DestroyCaret()
    {
      if (caret != null)
      {
        caret.Dispose();
        caret = null;
      }
    }

    /// <summary>
    /// Does nothing when no caret exists. Otherwise it moves the caret to p in the control's client
    /// coordinates and throws if the API fails.
    /// </summary>
    public void SetCaretPosition(Point p)
    {
      if (caret != null)
        caret.Position = p;
    }

    /// <summary>
    /// Win32 caret for one control: it is created in the constructor, moved and shown through its
    /// members, and destroyed by Dispose.
    /// </summary>
    internal class FxCaret : System.ComponentModel.Component
    {
      #region "Caret API"
      private const string User32 = "User32.dll";

      [DllImport(User32, SetLastError = true)]
        private static extern int CreateCaret(
        IntPtr hWnd, IntPtr hBitmap, int nWidth, int nHeight);

      [DllImport(User32, SetLastError = true)]
        private static extern int ShowCaret(IntPtr hWnd);

      [DllImport(User32, SetLastError = true)]
        private static extern int HideCaret(IntPtr hWnd);

      [DllImport(User32, SetLastError = true)]
        private static extern uint GetCaretBlinkTime();

      [DllImport(User32, SetLastError = true)]
        private static extern int SetCaretBlinkTime(uint milliseconds);

      [DllImport(User32, SetLastError = true)]
        private static extern int DestroyCaret();

      [DllImport(User32, SetLastError = true)]
        private static extern int SetCaretPos(int x, int y);

      [StructLayout(LayoutKind.Sequential)]
        struct POINT{
                    public int x;
                    public int y;
                    }

      [DllImport(User32, SetLastError = true)]
        private static extern int GetCaretPos(out POINT ppt);
      #endregion

      private System.ComponentModel.Container components = null;
        
      private System.Windows.Forms.Control _HostControl;
        
      public FxCaret(System.Windows.Forms.Control ctl, 
        int width, 
        int height)
      {
        _HostControl = ctl;
        // The caret is created only when the control already has a window handle; otherwise
        // nothing is created and a later Show has no caret to show.
        if (ctl != null && ctl.IsHandleCreated)
        {
          int x = CreateCaret(_HostControl.Handle, System.IntPtr.Zero, 
            width, height);
          if(x == 0){
                     throw new Win32Exception(
                       Marshal.GetLastWin32Error());
                     }
        }
      }
        
      /// <summary>
      /// Throws with the last Win32 error when destruction fails, unlike Dispose, which ignores the
      /// result.
      /// </summary>
      public void Destroy()
      {
        if(DestroyCaret() == 0){
                               throw new Win32Exception(
                                 Marshal.GetLastWin32Error());
                               }
      }
      public void Hide()
      {
        if(HideCaret(_HostControl.Handle) == 0){
                                               throw new Win32Exception(
                                                 Marshal.GetLastWin32Error());
                                               }
      }
      public void Show()
      {
        if(ShowCaret(_HostControl.Handle) == 0){
                                               throw new Win32Exception(
                                                 Marshal.GetLastWin32Error());
                                               }
      }
      public uint BlinkTime
      {
        get{
          // A zero blink time means the call failed, and that case throws with the last Win32
          // error.
          uint milliseconds = GetCaretBlinkTime();
          if(milliseconds == 0){
                               throw new Win32Exception(
                                 Marshal.GetLastWin32Error());
                               }
          return milliseconds;
           }
        set{
          int x = SetCaretBlinkTime(value);
          if(x == 0){
                    throw new Win32Exception(
                      Marshal.GetLastWin32Error());
                    }
           }
      }
        
      public System.Drawing.Point Position
      {
        get{
          System.Drawing.Point p = System.Drawing.Point.Empty;
          POINT pt = new POINT();
          // GetCaretPos fills a POINT in client coordinates; a zero return throws instead of
          // reporting an empty point.
          if(GetCaretPos(out pt) != 0){
                                      p = new System.Drawing.Point(pt.x, pt.y);
                                      }
          else{
                  throw new Win32Exception(
                    Marshal.GetLastWin32Error());
              }
          return p;
           }
        set{
          int x = SetCaretPos(value.X, value.Y);
          if(x == 0){
                    throw new Win32Exception(
                      Marshal.GetLastWin32Error());
                    }
           }
      }
        
      protected override void Dispose(bool disposing)
      {
        if( disposing )
          {
            if(components != null)
              {
                components.Dispose();
              }
            // Destroys the caret through the API directly and ignores its result, so disposal
            // never throws on a failed destroy.
            DestroyCaret();
          }
        base.Dispose (disposing);
      }
    }

	}
}
