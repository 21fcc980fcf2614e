/*
 * Custom-painted Windows Forms control that draws its own framed border and its own vertical and
 * horizontal scroll bars, and leaves the scrolled content to subclasses. MinSize holds the content
 * extent, and horizontalValue and verticalValue hold the scroll offsets; both offsets start at
 * -borderSize for the top-left. Each scroll action goes through the clamping HorizontalValue and
 * VerticalValue setters and then PaintScroll, which invalidates. Mouse input is hit-tested by
 * CalculateScrollZone: scroll-bar zones step, auto-repeat through the timer or drag the thumb,
 * while content presses, moves, wheel and clicks go to the virtual ...2 methods with coordinates
 * shifted into content space. OnPaint draws the frame and bars through FxViewer.Skin, then
 * translates the Graphics by the offsets and gives OnPaint2 a clip rectangle in those same content
 * coordinates.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace CymeNix.Framework.WinUI
{
	public class FxScrollableControl : Control
	{
		#region Fields
		
		/// <summary>
		/// Thickness of both scroll bars and also the length of each arrow button, so zone
		/// calculations subtract it once per bar and twice per track, one arrow at each end.
		/// </summary>
		private Size scrollSize = new Size(FxSkin.DefaultImageSize,FxSkin.DefaultImageSize);
		/// <summary>
		/// Width of the frame on every edge. The content viewport is the client area inset by this
		/// on all four sides, and the scroll offsets start at its negative so that VerticalMovement
		/// and HorizontalMovement read 0 at the top-left.
		/// </summary>
		internal const int borderSize = 3;
		private const int minDragButtonSize = 8;
		/// <summary>
		/// Wheel delta reported for one notch; OnMouseWheel divides e.Delta by it to get notches.
		/// </summary>
		private const int WheelDelta = 120;
		private Container components = null;
		/// <summary>
		/// Auto-repeat timer: while it runs, timer_Tick repeats the action of lastZoneInvalidated.
		/// Vertical arrows start it with a 500 ms first delay, and each tick puts it back to 100
		/// ms.
		/// </summary>
		private Timer timer;
		/// <summary>
		/// Set through CaptureMouse; while true, a thumb drag moves both axes at once and pressed
		/// zones are drawn in the Normal state.
		/// </summary>
		private bool captureMouse;
		
		/// <summary>
		/// Content extent in pixels. The MinSize setter keeps it at least as large as the visible
		/// viewport and, with HeightIntegral set, rounds the height overflow up to whole rows.
		/// </summary>
		private Size minSize;
		/// <summary>
		/// Pixels moved per arrow press or repeat tick, and per wheel line in OnMouseWheel.
		/// </summary>
		private int smallChange = 1;
		/// <summary>
		/// Row height. When above zero, page steps, the content height and the EnsureVisible margin
		/// are snapped to it; zero or less turns the snapping off.
		/// </summary>
		private int heightIntegral;
		/// <summary>
		/// Scroll offsets in pixels: -borderSize shows the content start, and the setters cap them
		/// at MinSize minus the visible extent minus borderSize.
		/// </summary>
		private int horizontalValue = -borderSize;
		private int verticalValue = -borderSize;
		/// <summary>
		/// Backing delegate for VerticalValueChanged, raised only from the VerticalValue setter
		/// when the clamped value actually changes.
		/// </summary>
		private EventHandler verticalValueChanged;
		
		/// <summary>
		/// Zone last pressed or released. timer_Tick uses it to choose the repeated action,
		/// OnMouseMove uses it to recognise a thumb drag, and the skin uses it to draw that zone's
		/// state.
		/// </summary>
		private ScrollZones lastZoneInvalidated = ScrollZones.Control;
		/// <summary>
		/// Client rectangle of lastZoneInvalidated, repainted when the pointer leaves that zone so
		/// its highlight is removed.
		/// </summary>
		private Rectangle lastRectInvalidated = Rectangle.Empty;
		/// <summary>
		/// Visual state passed to the skin for lastZoneInvalidated: Normal, Hover, Click or
		/// Disable.
		/// </summary>
		private ButtonStates lastState = ButtonStates.Normal;
		
		private Point lastPoint = Point.Empty;
		private bool readOnly;
		
		private bool autoScroll;
		private bool vScrollVisible;
		private bool vScrollEnabled;
		private bool hScrollVisible;
		private bool hScrollEnabled;
		private ScrollBars scrollBars;
		/// <summary>
		/// True while the pointer is over the content viewport or CaptureMouse is on; lets
		/// OnMouseMove raise OnMouseEnter2 and OnMouseLeave2 once per crossing.
		/// </summary>
		private bool enterInControl;
		/// <summary>
		/// Set by OnMouseDown when the press lands in the content viewport and cleared by
		/// OnMouseUp. OnClick, OnDoubleClick and OnMouseUp2 are only raised while it is set, so
		/// clicks on the scroll bars do not reach the subclass hooks.
		/// </summary>
		private bool clickInControl;
		/// <summary>
		/// True from a press on either thumb until mouse up or a wheel event; mouse capture is held
		/// meanwhile and content moves are not forwarded.
		/// </summary>
		private bool dragging;
		/// <summary>
		/// Last pointer position used for drag deltas; OnMouseMove advances it by each applied
		/// difference and rolls it back when the offset did not change.
		/// </summary>
		private Point startPoint;
		
		/// <summary>
		/// Last position seen by OnMouseMove; OnMouseEnter reads it because enter events carry no
		/// coordinates.
		/// </summary>
		private Point lastPointMouseMoved = Point.Empty;
		private bool hideSelection = true;
		/// <summary>
		/// When true, the Focused override reports true even without input focus.
		/// </summary>
		private bool ignoreFocus;
		#endregion
		#region Constructor
		
		public FxScrollableControl()
		{
			// required for Windows.Forms Class Composition Designer 
			InitializeComponent();

			// Together with the empty OnPaintBackground, all drawing happens in OnPaint, which
			// starts by drawing the frame piece over the whole client rectangle.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}
		#endregion
		#region Painting
		/// <summary>
		/// Left empty so no background is erased before OnPaint, which covers ClientRectangle
		/// itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}
		#endregion
		#region Dispose
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Component Designer generated code
		/// <summary>
		/// Creates the auto-repeat timer disabled at 100 ms. DoClick and TimerEnabledDownUp enable
		/// it, and OnMouseUp, OnMouseLeave and OnMouseWheel stop it.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// timer
			// 
			this.timer = new System.Windows.Forms.Timer();
			this.timer.Interval = 100;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			this.timer.Enabled = false;
		}
		#endregion
		#region Properties
		public bool CaptureMouse
		{
			get{return captureMouse;}
			set
			{
				// Ignored while the control is disabled or when the value is unchanged; otherwise
				// it sets Control.Capture and resets the drawn state. OnMouseUp assigns false at
				// its end, so a capture set here ends with the next release while the control is
				// enabled.
				if(Enabled && captureMouse != value)
				{
					Capture = value;
					this.lastState = ButtonStates.Normal;
					captureMouse = value;
				}
			}
		}
		protected override void OnLostFocus(EventArgs e)
		{
			// Losing focus releases any mouse capture, including one held for a thumb drag.
			Capture = false;
			base.OnLostFocus (e);
		}
		/// <summary>
		/// Visible content viewport: client size minus the frame on both sides, minus each visible
		/// bar's thickness. Example: Width 200 with a visible vertical bar 16 wide gives 200 - 6 -
		/// 16 = 178.
		/// </summary>
		private Size TotalArea
		{
			get
			{
				int height = Height - borderSize  * 2;
				if (HScrollVisible) height = Height - borderSize * 2 - ScrollBarSize.Height;
				int width = Width - borderSize * 2;
				if(VScrollVisible) width = Width - borderSize * 2 - ScrollBarSize.Width;
				return new Size(width, height);
			}
		}
		/// <summary>
		/// Reports the content extent, never smaller than the client minus the frame; scroll bars
		/// are not subtracted here.
		/// </summary>
		public override Rectangle DisplayRectangle
		{
			get
			{
				return new Rectangle(0, 0, Math.Max(MinSize.Width, Width - borderSize * 2),
					Math.Max(MinSize.Height, Height - borderSize * 2));
			}
		}
		public virtual Size MinSize
		{
			get{return minSize;}
			set
			{
				if(minSize != value)
				{
					minSize = value;
					// Visibility is recomputed first because the enabled flags read vScrollVisible
					// and hScrollVisible, and TotalArea below depends on which bars are shown.
					if(AutoScroll)
					{
						if(ScrollBars == ScrollBars.Both || ScrollBars == ScrollBars.Vertical)
						{
							this.VScrollVisible = this.BlnVScroll;
						}
						if(ScrollBars == ScrollBars.Both || ScrollBars == ScrollBars.Horizontal)
						{
							this.HScrollVisible = this.BlnHScroll;
						}
					}
					this.vScrollEnabled = this.BlnVScroll;
					this.hScrollEnabled = this.BlnHScroll;
					int height = Height - borderSize * 2;
					int width = Width - borderSize * 2;
					if(vScrollVisible) width -= ScrollBarSize.Width;
					if(hScrollVisible) height -= ScrollBarSize.Height;
					//integralHeight
					int mediumHeight = this.minSize.Height - this.TotalArea.Height;
					if(mediumHeight > 0 && heightIntegral > 0)
					{
						this.minSize.Height += this.HeightIntegral - mediumHeight % this.HeightIntegral;
					}
					// Content is kept at least as large as the viewport computed above, so the
					// smallest offset still fills the view.
					minSize.Height = Math.Max(minSize.Height, height);
					minSize.Width = Math.Max(minSize.Width, width);
					// Re-assigning the offsets runs them through their setters so they are clamped
					// to the new extent; VerticalValueChanged fires if the vertical offset moves.
					this.VerticalValue = this.verticalValue;
					this.HorizontalValue = this.horizontalValue;
					Invalidate();
				}
			}
		}
		public int HeightIntegral
		{
			get{return heightIntegral;}
			set
			{
				// Stored only; it takes effect on the next MinSize assignment, page step or
				// EnsureVisible call.
				heightIntegral = value;
			}
		}
		internal Size ScrollBarSize
		{
			get{return scrollSize;}
		}
		public int SmallChange
		{
			get{return smallChange;}
			set
			{
				smallChange = value;
			}
		}
		private int LargeVerticalChange
		{
			get
			{
				// Page size for a vertical track click: the viewport height rounded down to whole
				// rows. Example: Height 200 with a horizontal bar 16 high and HeightIntegral 20:
				// 194 - 16 = 178, minus 178 % 20 = 18, gives 160.
				int height = Height - borderSize * 2;
				if (HScrollVisible) height -= ScrollBarSize.Height;
				if(heightIntegral > 0) height -= height % heightIntegral;
				return height;
			}
		}
		private int LargeHorizontalChange
		{
			get
			{
				// Page size for a horizontal track click: the viewport width, with no row
				// rounding.
				int width = Width - borderSize * 2;
				if(VScrollVisible) width -= ScrollBarSize.Width;
				return width;
			}
		}
		private int HorizontalValue
		{
			get{return horizontalValue;}
			set
			{
				// Clamps the offset between -borderSize and MinSize.Width minus the visible width
				// minus borderSize. Example: Width 200 with a vertical bar 16 wide (visible width
				// 178) and MinSize.Width 400: the maximum is 219, so 300 becomes 219. This setter
				// raises no event and does not invalidate; callers repaint through PaintScroll or
				// Invalidate.
				int newValue = value;
				if(newValue <= -borderSize)
				{
					newValue = -borderSize;
				}
				else
				{
					int areaLoss = borderSize * 2;
					if (this.VScrollVisible)
					{
						Size sizeScroll = ScrollBarSize;
						areaLoss = sizeScroll.Width + borderSize * 2;
					}
					if(Width - areaLoss + newValue > MinSize.Width - borderSize)
					{
						newValue = MinSize.Width - (Width - areaLoss) - borderSize;
					}
				}
				if(horizontalValue != newValue)
				{
					horizontalValue = newValue;
				}
			}
		}
		public int VerticalMovement
		{
			// Vertical offset measured from the content top: 0 when scrolled fully up, where
			// verticalValue is -borderSize.
			get{return verticalValue + borderSize;}
		}
		public int HorizontalMovement
		{
			get{return horizontalValue + borderSize;}
		}
		private int VerticalValue
		{
			get{return verticalValue;}
			set
			{
				// Same clamping as HorizontalValue, using the height and the horizontal bar.
				// Example: Height 150 with no horizontal bar (visible 144) and MinSize.Height 300:
				// the maximum is 300 - 144 - 3 = 153.
				int newValue = value;
				if(newValue <= -borderSize)
				{
					newValue = -borderSize;
				}
				else
				{
					int areaLoss = borderSize * 2;
					if (this.HScrollVisible)
					{
						Size sizeScroll = ScrollBarSize;
						areaLoss = sizeScroll.Height + borderSize * 2;
					}
					if(Height - areaLoss + newValue > MinSize.Height - borderSize)
					{
						newValue = MinSize.Height - (Height - areaLoss) - borderSize;
					}
				}
				// The event is raised only after the stored value changes, so repeated arrow
				// presses at either end do not fire it.
				if(verticalValue != newValue)
				{
					verticalValue = newValue;
					if (verticalValueChanged != null)
						verticalValueChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Raised whenever the clamped vertical offset changes, whether from arrows, track, wheel,
		/// drag, EnsureVisible or a MinSize change.
		/// </summary>
		public event EventHandler VerticalValueChanged
		{
			add{verticalValueChanged += value;}
			remove{verticalValueChanged -= value;}
		}
		public bool ReadOnly
		{
			get{return readOnly;}
			set{this.readOnly = value;}
		}
		private bool BlnHScroll
		{
			get
			{
				// A horizontal bar is needed when the content is wider than the framed client. It
				// is also needed when the content would fit only if the vertical bar took no
				// width, either because the content is taller than the control and ScrollBars
				// allows a vertical bar, or because the vertical bar is already visible.
				bool hScrollEnabled = false;
				if(MinSize.Width > Width - borderSize * 2){hScrollEnabled = true;}
				else if(MinSize.Height > Height
					&& MinSize.Width > Width - ScrollBarSize.Width - borderSize * 2
					&& (this.ScrollBars == ScrollBars.Both || this.ScrollBars == ScrollBars.Vertical))
				{
					hScrollEnabled = true;
				}
				else if(this.vScrollVisible && MinSize.Width > Width - ScrollBarSize.Width - borderSize * 2)
				{
					hScrollEnabled = true;
				}
				return hScrollEnabled;
			}
		}
		private bool BlnVScroll
		{
			get
			{
				// Mirror of BlnHScroll for the vertical bar, checking the height against the room
				// the horizontal bar leaves.
				bool vScrollEnabled = false;
				if(MinSize.Height > Height - borderSize * 2){vScrollEnabled = true;}
				else if(MinSize.Width > Width
					&& MinSize.Height > Height - ScrollBarSize.Height - borderSize * 2
					&& (this.ScrollBars == ScrollBars.Both ||
					this.ScrollBars == ScrollBars.Horizontal))
				{
					vScrollEnabled = true;
				}
				else if(this.hScrollVisible && MinSize.Height
					> Height - ScrollBarSize.Height - borderSize * 2)
				{
					vScrollEnabled = true;
				}
				return vScrollEnabled;
			}
		}
		[Browsable(true), Description("FxScrollableControl takes decision to put visible/hide scrollbars")]
		public bool AutoScroll
		{
			get{return autoScroll;}
			set
			{
				// Turning it on forces ScrollBars to Both and then sizes both bars from the
				// content. The vertical bar is set first because BlnHScroll reads vScrollVisible.
				// Turning it off leaves the bars as they are.
				if(autoScroll != value)
				{
					autoScroll = value;
					if(autoScroll)
					{
						ScrollBars = ScrollBars.Both;
						this.VScrollVisible = this.BlnVScroll;
						this.HScrollVisible = this.BlnHScroll;
					}
					Invalidate();
				}
			}
		}
		public bool VScrollVisible
		{
			get{return vScrollVisible;}
			set
			{
				// Only stores the flag and repaints; vScrollEnabled is left to ScrollBars, MinSize
				// and OnResize.
				if(vScrollVisible != value)
				{
					vScrollVisible = value;
					Invalidate();
				}
			}
		}
		public bool HScrollVisible
		{
			get{return hScrollVisible;}
			set
			{
				if(hScrollVisible != value)
				{
					// A bar that is shown is enabled only if the content needs it and the control
					// is enabled; otherwise it is drawn but does not react.
					if(value)
					{
						if(this.BlnHScroll && this.Enabled)
						{
							this.hScrollEnabled = true;
						}
						else
						{
							this.hScrollEnabled = false;
						}
						hScrollVisible = true;
					}
					else
					{
						hScrollVisible = false;
					}
					Invalidate();
				}
			}
		}
		public virtual ScrollBars ScrollBars
		{
			get{return scrollBars;}
			set
			{
				// In Both mode the vertical bar is decided first so BlnHScroll sees it. Without
				// AutoScroll the allowed bars are shown even when the content fits, and the flags
				// computed at the end then disable them.
				if(scrollBars != value)
				{
					scrollBars = value;
					switch(scrollBars)
					{
						case ScrollBars.Both:
							if(this.AutoScroll)
							{
								this.VScrollVisible = this.BlnVScroll;
								this.HScrollVisible = this.BlnHScroll;
							}
							else
							{
								this.VScrollVisible = true;
								this.HScrollVisible = true;
							}
							break;
						case ScrollBars.Horizontal:
							this.VScrollVisible = false;
							if(this.AutoScroll)
							{
								this.HScrollVisible = this.BlnHScroll;
							}
							else
							{
								this.HScrollVisible = true;
							}
							break;
						case ScrollBars.Vertical:
							this.HScrollVisible = false;
							if(this.AutoScroll)
							{
								this.VScrollVisible = this.BlnVScroll;
							}
							else
							{
								this.VScrollVisible = true;
							}
							break;
						case ScrollBars.None:
							this.VScrollVisible = false;
							this.HScrollVisible = false;
							break;
					}
					// The enabled flags follow the content's need once visibility is settled. A
					// disabled bar ignores clicks and is drawn in the Disable state.
					this.vScrollEnabled = this.BlnVScroll;
					this.hScrollEnabled = this.BlnHScroll;
				}
			}
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Maps the start of the visible range onto the track, which is the viewport length minus
		/// both arrows, then offsets the result past the first arrow and the frame.
		/// </summary>
		private int CalculateDragButtonPos(bool vertical, int dragButtonSize)
		{
			int dragButtonPos = 0;
			int selectRangeMin = 0;int selectRangeMax = 0;
			int minLoss = 0;int minArea = 0;
			int y;
			Size sizeTotArea = TotalArea;
			if(vertical)
			{
				Size size = MinSize;
				minArea = size.Height;
				GetSelectedRange(true, out selectRangeMin, out selectRangeMax);
				// Example: TotalArea.Height 178, bar 16 (track 146), MinSize.Height 400, range
				// start 100: 100 * 146 / 400 = 36, plus 16 gives 52, and the method returns 55.
				y = (selectRangeMin * (sizeTotArea.Height - ScrollBarSize.Height  * 2))
					/ (minArea - minLoss) + (ScrollBarSize.Height);
				// Capped so the thumb ends at the second arrow, nudged one pixel when it would
				// stop one short, and never placed over the first arrow.
				y = Math.Min(y, sizeTotArea.Height - ScrollBarSize.Height - dragButtonSize);
				if(sizeTotArea.Height - ScrollBarSize.Height - dragButtonSize == y + 1){y++;}
				if(y < ScrollBarSize.Height)
				{
               Size s = ScrollBarSize;
					y = s.Height;
				}
			}
			else
			{
				Size size = MinSize;
				minArea = size.Width;
				GetSelectedRange(false, out selectRangeMin, out selectRangeMax);
				y = (selectRangeMin * (sizeTotArea.Width - ScrollBarSize.Width  * 2))
					/ (minArea - minLoss) + ScrollBarSize.Width;
				y = Math.Min(y, sizeTotArea.Width - ScrollBarSize.Width -  dragButtonSize);
				if(sizeTotArea.Width - ScrollBarSize.Width - dragButtonSize == y + 1){y++;}
				if(y < ScrollBarSize.Width)
				{
					y = ScrollBarSize.Width;
				}
			}
			dragButtonPos = y + borderSize;
			return dragButtonPos;
		}
		/// <summary>
		/// Thumb length is the track length scaled by visible extent over content extent, plus one,
		/// kept between 8 and the whole track. Example: viewport 178, bar 16 (track 146),
		/// MinSize.Height 400, visible range 178: 400 / 178 = 2.247, and 146 / 2.247 = 64.97,
		/// truncated to 64 plus 1 = 65.
		/// </summary>
		private int CalculateDragButtonSize(bool vertical)
		{
			float hdratio;int dragButtonSize = 0;
			int selectRangeMin = 0;int selectRangeMax = 0;
			int minLoss = 0;int minArea = 0;
			int totalArea, x;
			if(vertical)
			{
				Size size = MinSize;
				minArea = size.Height;
				totalArea = Height - borderSize * 2;
				if(HScrollVisible) totalArea -= ScrollBarSize.Height;
				GetSelectedRange(true, out selectRangeMin, out selectRangeMax);
				hdratio = (float)(minArea - minLoss) / ((float)(selectRangeMax - selectRangeMin));
				hdratio = (totalArea - ScrollBarSize.Height * 2) / hdratio;
				dragButtonSize = Math.Max(8, (int)hdratio + 1);
				if(dragButtonSize > totalArea - ScrollBarSize.Height * 2)
				{
					dragButtonSize = totalArea - ScrollBarSize.Height * 2;
				}
			}
			else
			{
				Size size = MinSize;
				minArea = size.Width;
				totalArea = Width - borderSize * 2;
				if(VScrollVisible) totalArea -= ScrollBarSize.Width;
				GetSelectedRange(false, out selectRangeMin, out selectRangeMax);
				hdratio = (float)(minArea - minLoss) / ((float)(selectRangeMax - selectRangeMin));
				hdratio = (totalArea - ScrollBarSize.Width * 2) / hdratio;
				dragButtonSize = Math.Max(8, (int)hdratio + 1);
				if(dragButtonSize > totalArea - ScrollBarSize.Width * 2)
				{
					dragButtonSize = totalArea - ScrollBarSize.Width * 2;
				}
			}
			return dragButtonSize;
		}
		/// <summary>
		/// Returns the visible span in content coordinates. The start is the offset plus
		/// borderSize, so 0 at the top; it is pinned to MinSize minus the viewport when the offset
		/// would show past the end. The end is the start plus the viewport. Example: viewport 178,
		/// MinSize.Height 400, verticalValue 97: start 100, end 278.
		/// </summary>
		private void GetSelectedRange(bool vertical, out int selectRangeMin, out int selectRangeMax)
		{
			int areaLoss = borderSize * 2;
			if(vertical)
			{
				if (this.HScrollVisible)
				{
					Size sizeScroll = ScrollBarSize;
					areaLoss = sizeScroll.Height + borderSize * 2;
				}
				if (this.verticalValue + (Height - areaLoss) > MinSize.Height)
				{
					selectRangeMin = MinSize.Height - (Height - areaLoss);
				}
				else
				{
					selectRangeMin = this.verticalValue + borderSize;
				}
				selectRangeMax = selectRangeMin + Height - areaLoss;
			}
			else
			{
				if (this.VScrollVisible)
				{
					Size sizeScroll = ScrollBarSize;
					areaLoss = sizeScroll.Width + borderSize * 2;
				}
				if (this.horizontalValue + (Width - areaLoss) > MinSize.Width)
				{
					selectRangeMin = MinSize.Width - (Width - areaLoss);
				}
				else
				{
					selectRangeMin = this.horizontalValue + borderSize;
				}
				selectRangeMax = selectRangeMin + Width - areaLoss;
			}
		}
		/// <summary>
		/// Hit-tests a client point. The vertical bar column, from its left edge to the control's
		/// right side, is tested first, so the corner square is found there. Inside the column the
		/// up arrow, down arrow and thumb are checked, and the rest of the track is split at the
		/// thumb into the part before and the part after. The horizontal band is then tested the
		/// same way. Anything else, including the frame, returns Control.
		/// </summary>
		private ScrollZones CalculateScrollZone(Point p)
		{
			ScrollZones zone = ScrollZones.Control;
			
			if(vScrollVisible)
			{
				if(p.X >= Width - borderSize - ScrollBarSize.Width &&
					p.X <= Width)
				{
					if(hScrollVisible)
					{
						if(p.Y >= Height - borderSize - ScrollBarSize.Height &&
							p.Y <= Height)
						{
							zone = ScrollZones.TwoScrollSeparation;
							return zone;
						}
					}
					// Points in the top frame row, or in the right frame strip beside the bar,
					// fall through and count as Control.
					if(p.Y > borderSize
						&& p.X < Width - borderSize)
					{
						if(p.Y >= borderSize &&
							p.Y < ScrollBarSize.Height + borderSize)
						{
							zone = ScrollZones.VScrollUpButton;
							return zone;
						}
						else if(hScrollVisible
						&& p.Y >= Height - borderSize
						- ScrollBarSize.Height * 2 &&
						p.Y <= Height)
						{
							zone = ScrollZones.VScrollDownButton;
							return zone;
						}
						else if(!hScrollVisible && p.Y >= Height - borderSize
						- ScrollBarSize.Height &&
						p.Y <= Height)
						{
							zone = ScrollZones.VScrollDownButton;
							return zone;
						}
						else
						{
							// The track is split at the thumb, so the thumb size and position are
							// recomputed on every hit test.
							int dragButtonSize = CalculateDragButtonSize(true);
							int areaToMove = CalculateDragButtonPos(true,
								dragButtonSize);
							if(p.Y > ScrollBarSize.Height
								&& p.Y < areaToMove)
							{
								zone = ScrollZones.VScrollFirstBackGround;
								return zone;
							}
							else if(p.Y >= areaToMove + dragButtonSize)
							{
								zone = ScrollZones.VScrollSecondBackGround;
								return zone;
							}
							else
							{
								zone = ScrollZones.VScrollDragButton;
								return zone;
							}
						}
					}
					return zone;
				}
			}
			if(hScrollVisible)
			{
				if(p.Y >= Height - borderSize - ScrollBarSize.Height &&
					p.Y <= Height)
				{
					if(vScrollVisible)
					{
						if(p.X >= Width - borderSize -
							ScrollBarSize.Width && p.X <= Width)
						{
							zone = ScrollZones.TwoScrollSeparation;
							return zone;
						}
					}
					if(p.X >= borderSize
						&& p.X < ScrollBarSize.Width + borderSize)
					{
						zone = ScrollZones.HScrollLeftButton;
						return zone;
					}
					else if(p.X > borderSize &&
						p.Y < Height - borderSize)
					{
						if(vScrollVisible)
						{
							if(p.X >= Width - borderSize
								- ScrollBarSize.Width * 2 &&
								p.X <= Width)
							{
								zone = ScrollZones.HScrollRightButton;
								return zone;
							}
						}
						else if(!vScrollVisible)
						{
							if(p.X >= Width - borderSize
								- ScrollBarSize.Width &&
								p.X <= Width)
							{
								zone = ScrollZones.HScrollRightButton;
								return zone;
							}
						}
						int dragButtonSize = CalculateDragButtonSize(false);
						int areaToMove = CalculateDragButtonPos(false,
							dragButtonSize);
						if(p.X > ScrollBarSize.Width &&
							p.X < areaToMove)
						{
							zone = ScrollZones.HScrollFirstBackGround;
						}
						else if(p.X >= areaToMove + dragButtonSize)
						{
							zone = ScrollZones.HScrollSecondBackGround;
						}
						else
						{
							zone = ScrollZones.HScrollDragButton;
						}
					}
				}
			}
			return zone;
		}
		/// <summary>
		/// Client rectangle of a zone, used to invalidate it; for Control, the mouse handlers also
		/// use it as the content hit area. Thumb and track rectangles depend on the current thumb
		/// size and position, so they change with the offsets.
		/// </summary>
		private Rectangle GetZoneRect(ScrollZones zone)
		{
			Rectangle invalidateRect = Rectangle.Empty;
			int dragButtonSize = 0;
			int areaToMove = 0;
			switch(zone)
			{
				case ScrollZones.HScrollLeftButton:
					invalidateRect = new Rectangle(borderSize, Height -
					                         borderSize - ScrollBarSize.Height,
					                         ScrollBarSize.Width, ScrollBarSize.Height);
					break;
				case ScrollZones.HScrollRightButton:
					if(vScrollVisible)
					{
						invalidateRect = new Rectangle((Width - borderSize -
						                          (ScrollBarSize.Width) * 2), Height - borderSize
						                         - ScrollBarSize.Height,
						                         ScrollBarSize.Width,
						                         ScrollBarSize.Height);
					}
					else
					{
						invalidateRect = new Rectangle((Width - borderSize -
						                          ScrollBarSize.Width), Height - borderSize
						                         - ScrollBarSize.Height,
						                         ScrollBarSize.Width,
						                         ScrollBarSize.Height);
					}
					break;
				case ScrollZones.HScrollDragButton:
					dragButtonSize = CalculateDragButtonSize(false);
					areaToMove = CalculateDragButtonPos(false, dragButtonSize);
					invalidateRect = new Rectangle(areaToMove, Height -
						ScrollBarSize.Height - borderSize ,
						dragButtonSize,
						ScrollBarSize.Height);
					break;
				case ScrollZones.HScrollFirstBackGround:
					dragButtonSize = CalculateDragButtonSize(false);
					areaToMove = CalculateDragButtonPos(false, dragButtonSize);
					Size s = ScrollBarSize;
					invalidateRect = new Rectangle(s.Width + borderSize ,
						Height - ScrollBarSize.Height - borderSize ,
						areaToMove - ScrollBarSize.Width - borderSize,
						ScrollBarSize.Height);
					break;
				case ScrollZones.HScrollSecondBackGround:
					dragButtonSize = CalculateDragButtonSize(false);
					areaToMove = CalculateDragButtonPos(false, dragButtonSize);
					if(vScrollVisible)
					{
						invalidateRect = new
							Rectangle(areaToMove + dragButtonSize,
							Height - borderSize - ScrollBarSize.Height,
							Width - borderSize - ScrollBarSize.Width * 2 -
							(areaToMove + dragButtonSize),
							ScrollBarSize.Height);
					}
					else
					{
						invalidateRect = new
							Rectangle(areaToMove + dragButtonSize,
							Height - borderSize - ScrollBarSize.Height,
							Width - borderSize - ScrollBarSize.Width -
							(areaToMove + dragButtonSize),
							ScrollBarSize.Height);
					}
					break;
				case ScrollZones.VScrollDragButton:
					dragButtonSize = CalculateDragButtonSize(true);
					areaToMove = CalculateDragButtonPos(true, dragButtonSize);
					invalidateRect = new Rectangle(Width - borderSize
						- ScrollBarSize.Width,
						areaToMove, ScrollBarSize.Width, dragButtonSize);
					break;
				case ScrollZones.VScrollUpButton:
					invalidateRect = new Rectangle(Width - borderSize
						- ScrollBarSize.Width, borderSize,
						ScrollBarSize.Width, ScrollBarSize.Height);
					break;
				case ScrollZones.VScrollDownButton:
					if(hScrollVisible)
					{
						invalidateRect = new Rectangle(Width - borderSize -
							ScrollBarSize.Width, Height - borderSize -
							ScrollBarSize.Height * 2, ScrollBarSize.Width,
							ScrollBarSize.Height);
					}
					else
					{
						invalidateRect = new Rectangle(Width - borderSize -
							ScrollBarSize.Width, Height - borderSize -
							ScrollBarSize.Height, ScrollBarSize.Width,
							ScrollBarSize.Height);
					}
					break;
				case ScrollZones.VScrollFirstBackGround:
					dragButtonSize = CalculateDragButtonSize(true);
					areaToMove = CalculateDragButtonPos(true, dragButtonSize);
					invalidateRect = new Rectangle(Width - borderSize -
						ScrollBarSize.Width, ScrollBarSize.Height,
						ScrollBarSize.Width,
						areaToMove - ScrollBarSize.Height);
					break;
				case ScrollZones.VScrollSecondBackGround:
					dragButtonSize = CalculateDragButtonSize(true);
					areaToMove = CalculateDragButtonPos(true, dragButtonSize);
					if(hScrollVisible)
					{
						invalidateRect = new Rectangle(Width -
							borderSize - ScrollBarSize.Width,
							areaToMove + dragButtonSize, ScrollBarSize.Width,
							Height - borderSize - ScrollBarSize.Height *
							2 - (areaToMove + dragButtonSize));
					}
					else
					{
						invalidateRect = new Rectangle(Width - borderSize -
							ScrollBarSize.Width, areaToMove + dragButtonSize,
							ScrollBarSize.Width,
							Height - borderSize - ScrollBarSize.Height -
							(areaToMove + dragButtonSize));
					}
					break;
				case ScrollZones.TwoScrollSeparation:
					invalidateRect = new Rectangle(Width - borderSize -
						ScrollBarSize.Width, Height - borderSize -
						ScrollBarSize.Height, ScrollBarSize.Width,
						ScrollBarSize.Height);
					break;
				// Content viewport: the framed inner area minus the visible bars. Example: a 200 x
				// 150 control with only a vertical bar 16 wide gives (3, 3, 178, 144).
				case ScrollZones.Control:
					int vScrollHeight = Height - borderSize;
					int hScrollWidth = Width - borderSize;
					if(hScrollVisible)
					{
						vScrollHeight = Height - borderSize - ScrollBarSize.Height;
					}
					if(vScrollVisible)
					{
						hScrollWidth = Width - borderSize - ScrollBarSize.Width;
					}
					invalidateRect = new Rectangle(borderSize, borderSize,
						hScrollWidth - borderSize, vScrollHeight - borderSize);
					break;
			}
			return invalidateRect;
		}
		/// <summary>
		/// Repeats the press action of the zone stored at mouse down while the button stays held.
		/// Thumb, corner and content zones have no repeat.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			switch (lastZoneInvalidated)
			{
				case ScrollZones.HScrollLeftButton :
					{
						HorizontalValue -= smallChange;
						PaintScroll(false);
						break;
					}
				case ScrollZones.HScrollRightButton :
					{
						HorizontalValue += smallChange;
						PaintScroll(false);
						break;
					}
				case ScrollZones.HScrollFirstBackGround :
					{
						HorizontalValue -= LargeHorizontalChange;
						PaintScroll(false);
						break;
					}
				case ScrollZones.HScrollSecondBackGround :
					{
						HorizontalValue += LargeHorizontalChange;
						PaintScroll(false);
						break;
					}
				case ScrollZones.VScrollUpButton :
					{
						VerticalValue -= smallChange;
						PaintScroll(true);
						break;
					}
				case ScrollZones.VScrollDownButton :
					{
						VerticalValue += smallChange;
						PaintScroll(true);
						break;
					}
				case ScrollZones.VScrollFirstBackGround :
					{
						VerticalValue -= LargeVerticalChange;
						PaintScroll(true);
						break;
					}
				case ScrollZones.VScrollSecondBackGround :
					{
						VerticalValue += LargeVerticalChange;
						PaintScroll(true);
						break;
					}
				case ScrollZones.TwoScrollSeparation :
					{
						break;
					}
				case ScrollZones.Control :
					{
						break;
					}
			}
			// Put back to 100 ms so the 500 ms delay set by TimerEnabledDownUp applies only to the
			// first repeat.
			this.timer.Interval = 100;
		}
		/// <summary>
		/// Scrolls so that a point in content coordinates, as given to the ...2 handlers, lies
		/// inside the viewport with a margin on each side: 15 pixels, or one row when
		/// HeightIntegral is set. Example: viewport height 178, scrolled to the top (verticalValue
		/// -3), p.Y 190, margin 15: 205 is past 178, so the offset grows by 27 to 24. The setters
		/// clamp each step, and the control repaints only if an offset changed.
		/// </summary>
		public void EnsureVisible(Point p)
		{
			int oldValueHorizontal = horizontalValue;
			int oldValueVertical = verticalValue;
			int limit = 15;
			if(this.heightIntegral > 0)
			{
				limit = this.heightIntegral;
			}
			//Horizontal
			if (p.X - limit < horizontalValue + borderSize)
			{
				int horVaLoss = horizontalValue + borderSize - (p.X - limit);
				this.HorizontalValue -= horVaLoss;
			}
			if (p.X + limit >TotalArea.Width + horizontalValue
				+ borderSize)
			{
				int horVaLoss = p.X + limit - (horizontalValue + borderSize + TotalArea.Width);
				this.HorizontalValue += horVaLoss;
			}
			//Vertical
			if (p.Y - limit < verticalValue + borderSize)
			{
				int verVaLoss = verticalValue + borderSize - (p.Y - limit);
				this.VerticalValue -= verVaLoss;
			}
			if (p.Y + limit > TotalArea.Height + verticalValue
				+ borderSize)
			{
				int verVaLoss = p.Y + limit - (verticalValue
					+ borderSize + TotalArea.Height);
				this.VerticalValue += verVaLoss;
			}
			if(verticalValue != oldValueVertical || horizontalValue != oldValueHorizontal)
			{
				Invalidate();
			}
		}
		/// <summary>
		/// Invalidates after an offset change: always the content viewport, plus the strip of the
		/// given bar. While CaptureMouse is on, both bar strips are invalidated because a capture
		/// drag moves both axes.
		/// </summary>
		private void PaintScroll(bool vertical)
		{
			Rectangle rect = Rectangle.Empty;
			if(vertical)
			{
				rect = new Rectangle(Width - borderSize - ScrollBarSize.Width,
					borderSize,ScrollBarSize.Width,Height - borderSize);
				if(captureMouse)
					this.Invalidate(rect);
			}
			if (!vertical || captureMouse)
			{
				rect =
					new Rectangle(borderSize,Height - borderSize -
					ScrollBarSize.Height,Width - borderSize,
					ScrollBarSize.Height);
				if (captureMouse)
					this.Invalidate(rect);
			}
			//Invalidate Control!!
			this.Invalidate(GetZoneRect(ScrollZones.Control));
			if (!captureMouse)
				this.Invalidate(rect);
		}
		
		/// <summary>
		/// Paints in layers and narrows the clip after each one. First the frame piece is drawn
		/// across the client, in the disabled style when the control is disabled or read-only. Then
		/// the border strips are excluded, and each visible bar and the corner square are drawn and
		/// excluded. What remains is the viewport, where the Graphics is translated by the offsets
		/// and OnPaint2 is called.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle rect = Rectangle.Empty;
			int dragButtonSize = 0;
			int areaToMove = 0;
			int selectionRangeMin = 0;
			int selectionRangeMax = 0;
			FxViewer.Skin.DrawButtonPiece(g,Enabled && !ReadOnly ? FxControlStyles.CtrlBackGroundBorder:FxControlStyles.CtrlNoEnabledBackGroundBorder, ClientRectangle, e.ClipRectangle, new Size(borderSize, borderSize), false, null);
			// Excludes the four frame strips so bar and content drawing cannot overwrite the
			// border.
			g.SetClip(new Rectangle(0,0, this.Width, borderSize), CombineMode.Exclude);
			g.SetClip( new Rectangle(0, 0, borderSize, this.Height),CombineMode.Exclude);
			g.SetClip(new Rectangle(this.Width - borderSize, 0, borderSize, this.Height),CombineMode.Exclude);
			g.SetClip(new Rectangle(0, this.Height - borderSize, this.Width, borderSize),CombineMode.Exclude);
			if (this.VScrollVisible == true)
			{
				if(HScrollVisible)
				{
					// The vertical bar stops above the corner square when the horizontal bar is
					// shown, because the corner is drawn separately below.
					rect = new Rectangle(Width - borderSize -
						ScrollBarSize.Width, borderSize,
						ScrollBarSize.Width, Height - borderSize * 2 -
						ScrollBarSize.Height);
				}
				else
				{
					rect = new Rectangle(Width - borderSize - ScrollBarSize.Width,
						borderSize, ScrollBarSize.Width, Height - borderSize * 2);
				}
				GetSelectedRange(true, out selectionRangeMin, out selectionRangeMax);
				dragButtonSize = CalculateDragButtonSize(true);
				areaToMove = CalculateDragButtonPos(true, dragButtonSize);
				// The skin receives the content range from 0 to MinSize, the visible span, the
				// precomputed thumb size and position, the pressed zone with its state, and
				// whether the bar is enabled.
				FxViewer.Skin.DrawScrollBar(g, rect, 0, MinSize.Height,
					selectionRangeMin, selectionRangeMax, lastState,
					vScrollEnabled, true, e.ClipRectangle, lastZoneInvalidated,
					dragButtonSize, areaToMove);
				g.SetClip(rect ,CombineMode.Exclude);
			}
			if(this.HScrollVisible == true)
			{
				// The horizontal bar stops short of the corner square when the vertical bar is
				// shown.
				if(VScrollVisible)
				{
					rect = new Rectangle(borderSize, Height - borderSize -
						ScrollBarSize.Height, Width - borderSize * 2 -
						ScrollBarSize.Width, ScrollBarSize.Height);
				}
				else
				{
					rect =
						new Rectangle(borderSize,Height - borderSize -
						ScrollBarSize.Height,Width - borderSize * 2,
						ScrollBarSize.Height);
				}
				GetSelectedRange(false, out selectionRangeMin, out selectionRangeMax);
				dragButtonSize = CalculateDragButtonSize(false);
				areaToMove = CalculateDragButtonPos(false, dragButtonSize);
				FxViewer.Skin.DrawScrollBar(g, rect, 0, MinSize.Width,
					selectionRangeMin, selectionRangeMax, lastState,
					hScrollEnabled, false, e.ClipRectangle, lastZoneInvalidated,
					dragButtonSize, areaToMove);
				g.SetClip( rect, CombineMode.Exclude);
			}
			// The corner square between the two bars is drawn by the skin and excluded like the
			// bars.
			if(VScrollVisible && HScrollVisible)
			{
				rect =
					new Rectangle(Width - borderSize - ScrollBarSize.Width,
					Height - borderSize - ScrollBarSize.Height,
					ScrollBarSize.Width,ScrollBarSize.Height);
				
				FxViewer.Skin.DrawTwoScrollBarSeparation(g, rect, e.ClipRectangle);
				
				g.SetClip(rect, CombineMode.Exclude);
				
			}
			// Clipping for control
			// Paint Control every time
			g.TranslateTransform(-horizontalValue, -verticalValue);
			// The Graphics is now translated so content point (0,0) sits at client
			// (-horizontalValue, -verticalValue). The clip rectangle handed to OnPaint2 is
			// converted the same way, after it is trimmed to stop at the bars.
			System.Drawing.Rectangle clip = e.ClipRectangle;
			if(hScrollVisible)
			{
				if(verticalValue>0)
				{
					// Trims the clip height so it ends at the top of the horizontal bar.
					if(clip.Y + clip.Height > this.Height-ScrollBarSize.Height-borderSize)
						clip.Height = Math.Max(0,this.Height-ScrollBarSize.Height-borderSize-clip.Y);
				}
				else
				{
					if(clip.Y + clip.Height + borderSize >this.Height-ScrollBarSize.Height-borderSize)
						clip.Height = Math.Max(0,this.Height-ScrollBarSize.Height-borderSize-clip.Y);
				}
			}
			if(vScrollVisible)
			{
				if(horizontalValue>0)
				{
					if(clip.X + clip.Width > this.Width-ScrollBarSize.Width-borderSize)
						clip.Width = Math.Max(0,this.Width-ScrollBarSize.Width-borderSize-clip.X);
				}
				else
				{
					if(clip.X + clip.Width + borderSize >this.Width-ScrollBarSize.Width-borderSize)
						clip.Width = Math.Max(0,this.Width-ScrollBarSize.Width-borderSize-clip.X);
				}
			}
				
			// Shifts the clip into content coordinates. Example: horizontalValue 50 and clip.X 10
			// give content X 60; at the left edge (-3), client X 10 gives 7, floored at 0.
			if(horizontalValue>0)
				clip.X+= System.Math.Max(0,horizontalValue);
			else
				clip.X= System.Math.Max(0,clip.X-borderSize);
			if(verticalValue>0)
				clip.Y+= System.Math.Max(0,verticalValue);
			else
				clip.Y=System.Math.Max(0,clip.Y-borderSize);
			// OnPaint2 is skipped when no part of the viewport needs painting.
			if(clip.Width>0 && clip.Height>0)
				OnPaint2(new PaintEventArgs(g, clip));
		}
		
		/// <summary>
		/// Invalidates a rectangle given in content coordinates by converting it back to client
		/// coordinates, the inverse of OnPaint's clip conversion. Example: verticalValue 100 and
		/// rect.Y 150 invalidate client Y 50; at the top, rect.Y 0 becomes 3.
		/// </summary>
		public void Invalidate2(Rectangle rect)
		{
			if(horizontalValue>0)
				rect.X-= System.Math.Max(0,horizontalValue);
			else
				rect.X += borderSize;
			if(verticalValue>0)
				rect.Y-= System.Math.Max(0,verticalValue);
			else
				rect.Y += borderSize;
			this.Invalidate(rect);
		}
		/// <summary>
		/// Repaints the whole control; no coordinate conversion is needed.
		/// </summary>
		public void Invalidate2()
		{
			this.Invalidate();
		}
		/// <summary>
		/// Subclass hook for the content. e.Graphics is translated so drawing in content
		/// coordinates lands in the viewport, and e.ClipRectangle is the area to repaint in those
		/// coordinates.
		/// </summary>
		public virtual void OnPaint2(PaintEventArgs e)
		{
		}
		/// <summary>
		/// True only for the five vertical-bar zones. Callers test the corner and Control zones
		/// against hScrollEnabled, as they do for horizontal zones.
		/// </summary>
		private bool IsVerticalZone(ScrollZones zone)
		{
			bool blnVScroll = false;
			if(zone == ScrollZones.VScrollDragButton ||
				zone == ScrollZones.VScrollFirstBackGround ||
				zone == ScrollZones.VScrollSecondBackGround ||
				zone == ScrollZones.VScrollUpButton ||
				zone == ScrollZones.VScrollDownButton)
			{
				blnVScroll = true;
			}
			return blnVScroll;
		}
		/// <summary>
		/// Updates press or hover highlighting for the zone under p. On a zone or state change, the
		/// old zone's highlight is cleared if the new zone's bar is enabled.
		/// </summary>
		private void CustomInvalidate(Point p, ButtonStates newState, bool moving)
		{
			ScrollZones actualZone = this.CalculateScrollZone(p);
			bool blnVScroll = this.IsVerticalZone(actualZone);
			//Zone Change
			if(actualZone != this.lastZoneInvalidated || this.lastState != newState)
			{
				//Invalidate ultima zona si estaba pulsada
				if(Enabled)
				{
					if((blnVScroll && this.vScrollEnabled) ||
						!blnVScroll && this.hScrollEnabled)
					{
						this.lastState = ButtonStates.Normal;
						if(lastRectInvalidated != Rectangle.Empty &&
							actualZone != this.lastZoneInvalidated
							&& this.lastZoneInvalidated !=
							ScrollZones.Control)
						{
							Invalidate(lastRectInvalidated);
						}
					}
				}
				// Only presses and releases (moving false) change the recorded zone. The new zone
				// gets the given state, or Normal for content and during CaptureMouse, or Disable
				// when its bar or the control is disabled. Hover updates during a move leave the
				// zone unchanged, so timer_Tick and drag detection keep the pressed zone.
				if(!moving)
				{
					this.lastPoint = p;
					this.lastRectInvalidated = GetZoneRect(actualZone);
					this.lastZoneInvalidated = actualZone;
					blnVScroll = this.IsVerticalZone(actualZone);
					if(Enabled)
					{
						if((blnVScroll && this.vScrollEnabled) ||
							!blnVScroll && this.hScrollEnabled)
						{
							if(this.captureMouse || actualZone ==
								ScrollZones.Control)
							{
								this.lastState = ButtonStates.Normal;
							}
							else
							{
								this.lastState = newState;
							}
							if(lastRectInvalidated != Rectangle.Empty &&
								this.lastZoneInvalidated !=
								ScrollZones.Control)
							{
								Invalidate(lastRectInvalidated);
							}
						}
						else
						{
							this.lastState = ButtonStates.Disable;
						}
					}
					else
					{
						this.lastState = ButtonStates.Disable;
					}
				}
			}
		}
		/// <summary>
		/// Recomputes which bars the new size needs, shows or hides them under AutoScroll, and
		/// re-assigns MinSize grown to at least the new viewport. The enabled flags are set first
		/// because the AutoScroll branch copies them into visibility. The MinSize setter, which
		/// reclamps the offsets, only runs again when the size differs.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			this.vScrollEnabled = this.BlnVScroll;
			this.hScrollEnabled = this.BlnHScroll;
			if(this.AutoScroll)
			{
				if(this.ScrollBars == ScrollBars.Both || this.ScrollBars == ScrollBars.Vertical)
				{
					this.VScrollVisible = this.vScrollEnabled;
				}
				if(this.ScrollBars == ScrollBars.Both || this.ScrollBars == ScrollBars.Horizontal)
				{
					this.HScrollVisible = this.hScrollEnabled;
				}
			}
			int height = Height - borderSize * 2;
			int width = Width - borderSize * 2;
			if(vScrollVisible) width -= ScrollBarSize.Width;
			if(hScrollVisible) height -= ScrollBarSize.Height;
			MinSize = new Size(Math.Max(minSize.Width, width), Math.Max(minSize.Height, height));
			Invalidate();
			base.OnResize(e);
		}
		/// <summary>
		/// Performs the action for a press. Arrows step by SmallChange, track areas page by
		/// LargeHorizontalChange or LargeVerticalChange, and a thumb starts a drag by capturing the
		/// mouse and storing startPoint. Each stepping zone starts the timer so that holding the
		/// button repeats; vertical arrows go through TimerEnabledDownUp for a longer first delay.
		/// </summary>
		private void DoClick(Point p)
		{
			ScrollZones zone = this.CalculateScrollZone(p);
			
			switch (zone)
			{
				case ScrollZones.HScrollLeftButton :
					{
						this.HorizontalValue -= smallChange;
						PaintScroll(false);
						timer.Enabled = true;
						break;
					}
				case ScrollZones.HScrollRightButton :
					{
						this.HorizontalValue += smallChange;
						PaintScroll(false);
						timer.Enabled = true;
						break;
					}
				case  ScrollZones.HScrollDragButton :
					{
						startPoint = p;
						Capture = true;
						dragging = true;
						break;
					}
				case ScrollZones.HScrollFirstBackGround :
					{
						this.HorizontalValue -= LargeHorizontalChange;
						PaintScroll(false);
						timer.Enabled = true;
						break;
					}
				case ScrollZones.HScrollSecondBackGround :
					{
						this.HorizontalValue += LargeHorizontalChange;
						PaintScroll(false);
						timer.Enabled = true;
						break;
					}
				case  ScrollZones.VScrollDragButton :
					{
						startPoint = p;
						Capture = true;
						dragging = true;
						break;
					}
				case ScrollZones.VScrollUpButton :
					{
						VerticalValue -= smallChange;
						PaintScroll(true);
						TimerEnabledDownUp();
						break;
					}
				case ScrollZones.VScrollDownButton :
					{
						VerticalValue += smallChange;
						PaintScroll(true);
						TimerEnabledDownUp();
						break;
					}
				case ScrollZones.VScrollFirstBackGround :
					{
						VerticalValue -= LargeVerticalChange;
						PaintScroll(true);
						timer.Enabled = true;
						break;
					}
				case ScrollZones.VScrollSecondBackGround :
					{
						VerticalValue += LargeVerticalChange;
						PaintScroll(true);
						timer.Enabled = true;
						break;
					}
				case ScrollZones.TwoScrollSeparation :
					{
						break;
					}
				case ScrollZones.Control :
					{
						break;
					}
			}
		}
		/// <summary>
		/// Sets the 500 ms first delay only when the timer is not already running, so a repeat in
		/// progress keeps its 100 ms pace.
		/// </summary>
		private void TimerEnabledDownUp()
		{
			if(!timer.Enabled)
			{
				timer.Interval = 500;
				timer.Enabled = true;
			}
		}
		
		protected override void OnMouseEnter(EventArgs e)
		{
			// Raises OnMouseEnter2 only when the last known pointer position is inside the content
			// viewport.
			if(this.GetZoneRect(ScrollZones.Control).Contains(this.lastPointMouseMoved))
				this.OnMouseEnter2(EventArgs.Empty);
			base.OnMouseEnter(e);
		}
		public virtual void OnMouseEnter2(EventArgs e){}
		/// <summary>
		/// Stops any auto-repeat and clears the highlight of the last zone, or marks it Disable
		/// when its bar or the control is disabled, then raises OnMouseLeave2 in every case.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			this.timer.Enabled = false;
			bool blnVScroll = this.IsVerticalZone(this.lastZoneInvalidated);
			if(Enabled)
			{
				if((blnVScroll && this.vScrollEnabled) ||
					!blnVScroll && this.hScrollEnabled)
				{
					this.lastState = ButtonStates.Normal;
					if(lastRectInvalidated != Rectangle.Empty &&
						lastZoneInvalidated != ScrollZones.Control)
					{
						Invalidate(lastRectInvalidated);
					}
				}
				else
				{
					this.lastState = ButtonStates.Disable;
				}
			}
			else
			{
				this.lastState = ButtonStates.Disable;
			}
			this.OnMouseLeave2(EventArgs.Empty);
			base.OnMouseLeave(e);
		}
		public virtual void OnMouseLeave2(EventArgs e){}
		protected override void OnClick(EventArgs e)
		{
			// Only clicks whose press started in the content viewport reach OnClick2 and the Click
			// event.
			if(this.clickInControl)
			{
				this.OnClick2(e);
				base.OnClick(e);
			}
		}
		public virtual void OnClick2(EventArgs e){}
		protected override void OnDoubleClick(EventArgs e)
		{
			if(this.clickInControl)
			{
				this.OnDoubleClick2(e);
				base.OnDoubleClick(e);
			}
		}
		public virtual void OnDoubleClick2(EventArgs e){}
		/// <summary>
		/// A press in the content takes focus. A left press, when the control is enabled, first
		/// updates the highlight and then runs DoClick if the zone's bar is enabled.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Point p = new Point(e.X,e.Y);
			if(this.GetZoneRect(ScrollZones.Control).Contains(p))
				Focus();
			startPoint = p;
			if(Enabled)
				if (e.Button == MouseButtons.Left)
			{
				CustomInvalidate(p, ButtonStates.Click, false);
				ScrollZones zone = this.CalculateScrollZone(p);
				bool blnVScroll = this.IsVerticalZone(zone);
				if((blnVScroll && this.vScrollEnabled) ||
					!blnVScroll && this.hScrollEnabled)
				{
					DoClick(p);
				}
			}
			
			// Content presses go to OnMouseDown2 shifted by the scroll offsets: at the top-left,
			// client (3,3) becomes (0,0), and with verticalValue 100, client Y 50 becomes 150.
			if(this.GetZoneRect(ScrollZones.Control).Contains(p))
			{
				this.clickInControl = true;
				//Convert
				MouseEventArgs e2 = new MouseEventArgs(e.Button, e.Clicks, e.X+this.horizontalValue, e.Y+this.verticalValue,e.Delta);
				this.OnMouseDown2(e2);
			}
			// The base MouseDown event and the framework's ActionIsRequired call follow every
			// press, whichever zone was hit.
			base.OnMouseDown(e);
			//Inform that Action on a Control has been raised
			FxFramework.Framework.ActionIsRequired();
		}
		public virtual void OnMouseDown2(MouseEventArgs e){}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point p = new Point(e.X,e.Y);
			this.lastPointMouseMoved = p;
			if(Enabled)
			{
				// Thumb handling applies only while the last pressed zone is a thumb on an enabled
				// bar; outside a drag, this only refreshes the hover or pressed highlighting.
				if((this.lastZoneInvalidated == ScrollZones.VScrollDragButton
					&& this.vScrollEnabled) ||
					(this.lastZoneInvalidated == ScrollZones.HScrollDragButton
					&& this.hScrollEnabled))
				{
					if(dragging || this.captureMouse)
					{
						if(this.lastZoneInvalidated == ScrollZones.HScrollDragButton
							|| this.captureMouse)
						{
							// Pointer movement is scaled from thumb travel to content overflow,
							// and startPoint advances with the pointer. Example: thumb travel 100,
							// content overflow 300, pointer moved 5: the offset grows by 15.
							int difference = e.X - startPoint.X;
							startPoint.X += difference;
							Size sizeTot = TotalArea;
							int areaToMove = sizeTot.Width - ScrollBarSize.Width *
								2 - borderSize * 2 - CalculateDragButtonSize(false);
							// With no room for the thumb to travel, the pointer movement is
							// applied one to one and no repaint is requested.
							if(areaToMove > 0)
							{
								int hControl = difference * (MinSize.Width
									- TotalArea.Width) / areaToMove;
								// If clamping or integer rounding leaves the offset unchanged,
								// startPoint is rolled back so the difference keeps accumulating.
								// Slow drags therefore still move, and at an end the pointer must
								// come back before the thumb follows.
								int oldVal = HorizontalValue;
								HorizontalValue = Math.Max(-borderSize, HorizontalValue  + hControl);
								if(HorizontalValue != oldVal)
								{
									PaintScroll(false);
								}
								else
								{
									startPoint.X -=difference;
								}
							}
							else
								HorizontalValue += difference;
						}
						// Same scaling for the vertical thumb; during CaptureMouse both blocks
						// run, so one movement scrolls both axes.
						if(this.lastZoneInvalidated == ScrollZones.VScrollDragButton
							|| this.captureMouse)
						{
							int difference = e.Y - startPoint.Y;
							startPoint.Y += difference;
							Size sizeTot = TotalArea;
							int areaToMove = sizeTot.Height
								- ScrollBarSize.Height * 2 - borderSize * 2 -
								CalculateDragButtonSize(true);
							if(areaToMove > 0)
							{
								int vControl = difference * (MinSize.Height
									- TotalArea.Height) / areaToMove;
								int oldVal = VerticalValue;
								VerticalValue = Math.Max(-borderSize, VerticalValue + vControl);
								if(VerticalValue != oldVal)
								{
									PaintScroll(true);
								}
								else
								{
									startPoint.Y -=difference;
								}
							}
							else
								VerticalValue += difference;
						}
					}
					else if(this.timer.Enabled)
					{
						CustomInvalidate(p, ButtonStates.Click, true);
					}
					else
					{
						CustomInvalidate(p, ButtonStates.Hover, true);
					}
				}
			}
			
			// Moves over the content, or any move during CaptureMouse, raise OnMouseEnter2 on
			// first entry and go to OnMouseMove2 in content coordinates unless a thumb drag is
			// running. Leaving the viewport raises OnMouseLeave2 once.
			if((this.GetZoneRect(ScrollZones.Control).Contains(p)) || this.captureMouse)
			{
				if(!this.enterInControl)
				{
					this.enterInControl = true;
					this.OnMouseEnter2(EventArgs.Empty);
				}
				
				if(!this.dragging)
				{
					//Convert
					MouseEventArgs e2 = new MouseEventArgs(e.Button, e.Clicks, e.X+this.horizontalValue, e.Y+this.verticalValue,e.Delta);
					this.OnMouseMove2(e2);
				}
			}
			else
				if(this.enterInControl)
				{
					this.enterInControl = false;
					this.OnMouseLeave2(EventArgs.Empty);
				}
			
			base.OnMouseMove(e);
		}
		public virtual void OnMouseMove2(MouseEventArgs e){}
		/// <summary>
		/// A release stops auto-repeat, ends a thumb drag by dropping capture and repainting both
		/// bars, and resets the highlight when the zone's bar is enabled. It forwards to OnMouseUp2
		/// only if the press started in the content, and CaptureMouse is cleared last.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			Point p = new Point(e.X,e.Y);
			if(e.Button == MouseButtons.Left)
			{
				timer.Enabled = false;
			}
			if(dragging)
			{
				Capture = false;
				dragging = false;
				PaintScroll(true);
				PaintScroll(false);
			}
			ScrollZones zone = this.CalculateScrollZone(p);
			bool blnVScroll = this.IsVerticalZone(zone);
			if(Enabled)
			{
				if((blnVScroll && this.vScrollEnabled) ||
					!blnVScroll && this.hScrollEnabled)
				{
					CustomInvalidate(p, ButtonStates.Normal, false);
				}
			}
			if (this.clickInControl)
			{
				this.clickInControl = false;
				//Convert
				MouseEventArgs e2 = new MouseEventArgs(e.Button, e.Clicks, e.X+this.horizontalValue, e.Y+this.verticalValue,e.Delta);
				this.OnMouseUp2(e2);
			}
			base.OnMouseUp(e);
			CaptureMouse = false;
		}
		public virtual void OnMouseUp2(MouseEventArgs e){}
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			this.timer.Enabled = false;
			if(dragging)
			{
				Capture = false;
				dragging = false;
				PaintScroll(true);
				PaintScroll(false);
			}
			// Converts the wheel to pixels: notches times the system lines per notch, times
			// SmallChange. Example: delta 120, 3 lines, SmallChange 20 gives 60, and a positive
			// delta lowers the offset so the view moves up. Integer division drops partial notches
			// within one event: delta 30 with 3 lines gives 0.
			int wheelClicksWin = e.Delta * SystemInformation.MouseWheelScrollLines/WheelDelta;
			int wheelClicks =  wheelClicksWin * this.smallChange;
			int oldVal = this.VerticalValue;
			this.VerticalValue = verticalValue - wheelClicks;
			if(oldVal != this.VerticalValue){this.PaintScroll(true);}
			//Convert
			MouseEventArgs e2 = new MouseEventArgs(e.Button, e.Clicks, e.X+this.horizontalValue, e.Y+this.verticalValue,e.Delta);
			// OnMouseWheel2 is raised even when nothing scrolled, with coordinates converted using
			// the offset after scrolling.
			this.OnMouseWheel2(e2);
			base.OnMouseWheel(e);
		}
		public virtual void OnMouseWheel2(MouseEventArgs e){}
		#endregion
		#region Selection and Focus
		/// <summary>
		/// Stored only in this class.
		/// </summary>
		public bool HideSelection
		{
			get{return hideSelection;}
			set{hideSelection = value;}
		}
		public bool IgnoreFocus
		{
			get{return ignoreFocus;}
			set {ignoreFocus = value;}
		}
		/// <summary>
		/// Reports focus whenever IgnoreFocus is set, so code that checks Focused treats the
		/// control as focused.
		/// </summary>
		public override bool Focused
		{
			get {
			bool ret = base.Focused;
			if(IgnoreFocus)
				ret = true;
				return ret;
			}
		}
		#endregion
	}
}
