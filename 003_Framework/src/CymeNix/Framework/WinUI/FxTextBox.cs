/*
 * Implements a self-drawn text box on a scrollable control. Text is normalized to '\n' line
 * breaks, measured with GDI+ to size the control, and painted in OnPaint2 with the selected span
 * highlighted. Mouse, keyboard and caret code all convert between screen points and character
 * indices through ConvertPointToCharIndex and ConvertCharIndexToPoint. A selection is the pair
 * SelectionStart and startSelectionIndex, from which SelectionLength and selectionText are
 * derived. OnKeyDown handles command keys and sets reqAction, which tells the following OnKeyPress
 * whether to insert the typed character.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.ComponentModel;

namespace CymeNix.Framework.WinUI {
	public class FxTextBox : FxScrollableControl {
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Height in pixels of one line, measured from the string "A"; stays 0 until focus,
		/// painting or a size calculation measures it.
		/// </summary>
		int lineHeight;
		HorizontalAlignment textAlign;
		int selectionStart;
		int selectionLength;
		Point clickPoint = Point.Empty;
		/// <summary>
		/// Copy of the selected characters, refreshed by the SelectionLength setter and read by
		/// Copy and Cut.
		/// </summary>
		string selectionText = string.Empty;
		bool changeBackColorOnFocus;
		int minXValue;
		private FxControlStyles controlStyle = FxControlStyles.Default;
		/// <summary>
		/// The other end of the selection from SelectionStart; -1 means no such end. A mouse drag
		/// keeps it at the press point, and Shift plus an arrow key moves it one character at a
		/// time.
		/// </summary>
		int startSelectionIndex = -1;
		/// <summary>
		/// Together with clickPoint, this detects a second press at the same pixel within half a
		/// second as a double click.
		/// </summary>
		DateTime lastMouseDownTime = DateTime.MinValue;
		Cursor lastCursor;
		bool canSelect = true;
		int maxLength = int.MaxValue;
		bool wordWrap = true;
		/// <summary>
		/// Set when a double click has selected a word, so that the following mouse-up keeps that
		/// selection instead of clearing it.
		/// </summary>
		bool doubleClickAction = false;
		/// <summary>
		/// Last index handed to the CaretPosition setter; kept so the caret can be placed again
		/// after a vertical scroll.
		/// </summary>
		int caretPosition = -1;

        public FxTextBox() {			
			// Required designer variable.
			InitializeComponent();

			// Setup control flags			
			this.AutoScroll = false;
			// Together with the empty OnPaintBackground, this leaves all drawing, background
			// included, to OnPaint2, which fills the clip rectangle itself.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.VerticalValueChanged += new EventHandler(FxTextBox_VerticalValueChanged);
		}
		
		protected override void OnPaintBackground(PaintEventArgs pevent) { }
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				// Unhooks the handler that the constructor attached, so the scroll event no longer
				// reaches a disposed control.
				this.VerticalValueChanged -= new EventHandler(FxTextBox_VerticalValueChanged);
				if (components != null) {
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
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		#endregion

		protected override void OnLostFocus(EventArgs e) {
			// Ends any drag selection in progress, so a later SelectionLength of 0 also clears the
			// anchor.
			this.CaptureMouse = false;
			this.Invalidate2();
			FxViewer.Skin.DestroyCaret();
			base.OnLostFocus (e);
		}

		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus(e);

			if (this.CanSelectControl) {
				// Measures the line height on the first focus only, because the caret is created
				// with that height.
				if (lineHeight == 0) {
					using (Graphics g = FxViewer.GetGraphics(this)) {
						using (StringFormat stringFormat = this.StrFormat()) {
							SizeF sizeF = g.MeasureString("A", this.Font, PointF.Empty, stringFormat);
							this.lineHeight = (int)sizeF.Height;
						}
					}
				}
				FxViewer.Skin.CreateAndShowCaret(this, lineHeight);
				// Gaining focus selects all text; the caret moves to index 0 through the
				// SelectionStart setter.
				this.SelectionStart = 0;
				this.SelectionLength = this.Text.Length;
				Invalidate2();
			}
		}
		
		/// <summary>
		/// Recomputes MinSize from the measured bounds of the whole text. In multiline mode the
		/// current width is kept and the height can grow; in single-line mode the height is kept
		/// and the width can grow. If the text is empty, MinSize is left as it is and only a
		/// repaint is requested.
		/// </summary>
		private void CalculateControlSize() {
			if (this.Text != string.Empty && this.Text != null) {
				using (Graphics g = FxViewer.GetGraphics(this)) {
					CharacterRange[] range = new CharacterRange[1];
					Region[] regions;
					StringFormat strFormat = StrFormat();

					try {
						string text = this.Text;

						// Measures the masked string so the size matches what OnPaint2 draws for a
						// password box.
						if (this.passwordChar != 0 && !this.Multiline) {
							text = new string(this.passwordChar, text.Length);
						}
						// A trailing newline ends in an empty last line, which would add no
						// height; appending one letter makes that line count in the measured
						// bounds.
						if (this.multiline && text[text.Length - 1] == '\n') {
							text = text.Insert(text.Length, "a");
						}
						
						lineHeight = (int)g.MeasureString("A", this.Font, PointF.Empty, strFormat).Height;						
						range[0] = new CharacterRange(0, text.Length);
						strFormat.SetMeasurableCharacterRanges(range);

						Rectangle layoutRect;
						if (this.multiline) {
							layoutRect = new Rectangle(0, 0, this.MinSize.Width, int.MaxValue);
						} else {
							layoutRect = new Rectangle(0, 0, int.MaxValue, this.MinSize.Height);
						}

						// LayoutRect is not used here, because it is built from the very MinSize
						// being recalculated.
						regions = g.MeasureCharacterRanges(text, this.Font, layoutRect, strFormat);
						this.MinSize = regions[0].GetBounds(g).Size.ToSize();

						foreach (Region reg in regions) {
							reg.Dispose();
						}
						regions = null;

					} finally {
						if (strFormat != null) {
							((IDisposable)strFormat).Dispose();
						}
					}
				}
				// Scroll step of one line, but at least 13 pixels; for example a lineHeight of 15
				// gives 15 and a lineHeight of 10 gives 13.
				this.SmallChange = Math.Max(lineHeight, 13);
			}
			Invalidate2();
		}

		/// <summary>
		/// Builds the shared layout for measuring and drawing. The caller owns the returned
		/// StringFormat and must dispose it. Single-line text never wraps, and trailing spaces are
		/// measured so that the caret can sit after them.
		/// </summary>
		private StringFormat StrFormat() {
			StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);

			switch (this.textAlign) {
				case HorizontalAlignment.Left:
					stringFormat.Alignment = StringAlignment.Near;
					break;
				case HorizontalAlignment.Center:
					stringFormat.Alignment = StringAlignment.Center;
					break;
				case HorizontalAlignment.Right:
					stringFormat.Alignment = StringAlignment.Far;
					break;
			}

			if (!this.Multiline) {
				stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
			}
			stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			stringFormat.FormatFlags |= StringFormatFlags.LineLimit;
			return stringFormat;
		}

		public override string Text {
			get {
				return base.Text;
			}
			set {
				// Input longer than MaxLength is cut to it first, so the length check in the
				// else-if branch always passes for non-null values.
				if (value != null && value.Length > this.MaxLength) {
					value = value.Substring(0, this.MaxLength);
				}

				if (value == null) {
					if (base.Text != null && base.Text != string.Empty) {
						Invalidate2();
					}
					base.Text = string.Empty;
				} else if (value.Length <= this.MaxLength) {
					// Convert every "\r" and "\r\n" to "\n"					
					string newValue = value;
					// Windows pairs are replaced before lone carriage returns, so "a\r\nb\rc"
					// becomes "a\nb\nc" and never gets a doubled break.
					newValue = newValue.Replace("\r\n", "\n");
					newValue = newValue.Replace('\r', '\n');
					
					base.Text = newValue;
					this.CalculateControlSize();
				}

				// Empty text moves the caret to -1, the no-position value. Any set of Text drops
				// the selection but otherwise leaves SelectionStart where it was.
				if (Text.Length == 0) {
					SelectionStart = -1;
				}
				SelectionLength = 0;
			}
		}

		public HorizontalAlignment TextAlign {
			get {
				return this.textAlign;
			}
			set {
				if (this.textAlign != value) {
					this.textAlign = value;
					Invalidate2();
				}
			}
		}

		/// <summary>
		/// Moves SelectionStart to the character under p while startSelectionIndex stays put, and
		/// sets the length to the distance between them. For example, an anchor of 8 and a pointer
		/// over index 3 give start 3 and length 5.
		/// </summary>
		private void CalculateSelection(Graphics g, Point p) {
			this.SelectionStart = ConvertPointToCharIndex(p, g);
			if (this.Text.Length > 0) {
				this.SelectionLength = Math.Abs(startSelectionIndex - this.SelectionStart);
			}	
		}

		public int SelectionStart {
			get {
				return selectionStart;
			}
			set {
				// Values outside -1 to Text.Length are ignored. The caret is moved to the stored
				// position either way.
				if (selectionStart != value && value >= -1 && value <= this.Text.Length) {
					selectionStart = value;
				}
				this.CaretPosition = selectionStart;
			}
		}

		public int SelectionLength {
			get {
				// Clamped so that a length kept from longer text never reaches past the current
				// text.
				return Math.Min(selectionLength, this.Text.Length);
			}
			set {
				// Empty text can hold no selection, whatever value is requested.
				if (this.Text.Length == 0) {
					selectionLength = 0;
					selectionText = string.Empty;
					return;
				}

				if (this.selectionLength != value) {
					selectionLength = value;
					if (value == 0) {
						this.selectionText = string.Empty;
						// While the mouse is captured, the press point must stay the anchor of the
						// drag, so it is kept.
						if (!this.CaptureMouse) {
							this.startSelectionIndex = -1;
						}
					} else {
						// If the requested span runs past the text, selectionText keeps its
						// previous value; only the length changes.
						if (this.FirstSelectionIndex() + value <= this.Text.Length) {
							if (Text.Length > 0 && this.selectionLength > 0) {
								this.selectionText = this.Text.Substring(this.FirstSelectionIndex(), this.selectionLength);
							} else {
								this.selectionText = string.Empty;
							}
						}
					}
					Invalidate2();
				}
			}
		}

		public string SelectionText {
			get {
				return this.selectionText;
			}
		}

		/// <summary>
		/// Finds the character under p by repeated halving. Each pass measures two adjacent
		/// character ranges, tests which one contains p, and narrows to that one. For example, with
		/// 10 characters and p over index 3, the passes test (0,5)/(5,5), (0,2)/(2,3), (2,1)/(3,2)
		/// and (3,1)/(4,1), and the search ends at 3.
		/// </summary>
		private int ConvertPointToCharIndex(Point p, Graphics g) {
			int result = 0;
			bool last = false;
            
			// Clamps p into the text area, so a point above or left of the text still maps to its
			// first line.
			p.X = Math.Max(p.X, minXValue);
			p.Y = Math.Max(p.Y, 3);

			string text = this.Text;
			// Measures a hyphen in place of a trailing space. The string keeps its length, so
			// indices still line up with Text.
			if (text.EndsWith(" ")) {
				text = text.Remove(text.Length - 1, 1);
				text = text.Insert(text.Length, "-");
			}
            
			if (passwordChar != 0 && !this.Multiline) {				
				text = new string(passwordChar, text.Length);				
			}

			CharacterRange[] range = new CharacterRange[2];

			int count = text.Length / 2;	
			int start = 0;
			int end = text.Length;
			// A one-character text gives count 0 from the halving; forcing 1 makes sure at least
			// one pass runs.
			if (text.Length > 0 && count <= 0) {
				count = 1;
			}
			while (count > 0)  {
				string measureText = text;
				// Swaps a hyphen in for a space at the split point, so the character at each range
				// boundary has a printed glyph to measure.
				if (start + count > 0 && start + count < measureText.Length - 1 && measureText[start + count] == ' ') {
					measureText = measureText.Remove(start + count, 1);
					measureText = measureText.Insert(start + count, "-");
				}
				
				if ((end - count) - (start + count) > 0 && (end - count) - (start + count) < measureText.Length - 1 && measureText[(end - count) - (start + count)] == ' ') {
					measureText = measureText.Remove((end - count) - (start + count), 1);
					measureText = measureText.Insert((end - count) - (start + count), "-");
				}

				// The first range holds count characters from start; the second holds the next end
				// - count characters. Here end is the length of the span still being searched.
				range[0] = new CharacterRange(start, count);
				range[1] = new CharacterRange(start + count, end - count);
				
				Region[] regions;
				using (StringFormat sf = this.StrFormat()) {
					sf.SetMeasurableCharacterRanges(range);
					regions = g.MeasureCharacterRanges(measureText, this.Font, this.LayoutRect, sf);
				}
				
				int reg = regions.Length;
				for (int i = 0; i < regions.Length; i++) {
					if (regions[i].IsVisible(p)) {
						reg = i;
						break;
					}
				}
				// When p lies in neither region, it is either left of the text, which counts as
				// the second half, or right of the glyphs. In the second case p is moved one pixel
				// left and the pass repeats, and last is set so the index can be moved past the
				// character found.
				if (reg == regions.Length) {
					if (p.X <= 0) {
						reg = 1;
					} else {
						last = true;
						p.X -= 1;

						if (regions != null) {
							foreach (Region rgn in regions) {
								rgn.Dispose();
							}
							regions = null;
						}
						continue;
					}
				}

				bool finish = false;
				// A hit in the first half keeps start and shrinks the span to count; once count is
				// 1, that single character is the answer.
				if (reg == 0) {
					if (count == 1) {
						finish = true;
					}
					end = count;
					count = count / 2;
				} else if (reg == 1) {
					end = end - count;
					start = start + count;
					count = (end) / 2;
				}

				if (regions != null) {
					foreach (Region rgn in regions) {
						rgn.Dispose();
					}
					regions = null;
				}

				// Leaves before result is updated, so the start reached on the previous pass is
				// returned.
				if (finish) {
					break;
				}
				result = start;
			}
			// Keeps the index inside the text; an empty text gives 0.
			result = Math.Min(result, text.Length - 1);
			result = Math.Max(result, 0);
			// A point right of the glyphs puts the caret after the character found, unless that
			// character is a space or a line break.
			if (last && text[result] != ' ' && text[result] != '\n') {
				result++;
			}			
			return result;
		}

		/// <summary>
		/// Returns the pixel position for a caret before the character at index, based on the
		/// bounds of that character. An index at or past the end gives a point just right of the
		/// last character. A negative index or an empty text gives the fixed corner (3, 3).
		/// </summary>
		private Point ConvertCharIndexToPoint(int index, Graphics g) {
			CharacterRange[] range = new CharacterRange[1];
			Region[] regions;
			Point result = Point.Empty;

			string texto = this.Text;
			if (texto.EndsWith(" ")) {
				texto = texto.Remove(texto.Length - 1, 1);
				texto = texto.Insert(texto.Length, "-");
			}
			
			// A space at the index is measured as a hyphen so that its bounds have a width.
			if (index > 0 && index < texto.Length - 1 && texto[index] == ' ') {
				texto = texto.Remove(index, 1);
				texto = texto.Insert(index, "-");
			}

			if (passwordChar != 0 && !this.Multiline) {				
				texto = new string(passwordChar, texto.Length);				
			}
            
			using (StringFormat sf = this.StrFormat()) {
				if (index >= texto.Length && index > 0) {
					range[0] = new CharacterRange(texto.Length - 1, 1);
					sf.SetMeasurableCharacterRanges(range);
					regions = g.MeasureCharacterRanges(texto, this.Font, this.LayoutRect, sf);
					RectangleF rectangle2 = regions[0].GetBounds(g);
					result = new Point((int)rectangle2.Right + 2, (int)regions[0].GetBounds(g).Y + 1);

					foreach (Region reg in regions) {
						reg.Dispose();
					}
					regions = null;

					// After a trailing line break the caret belongs at the start of the next,
					// empty line, so Y moves down one line height.
					if (texto.EndsWith("\n") && this.multiline) {
						result.Y += lineHeight;
						result.X = minXValue;
					}
				} else if (index < 0 || texto.Length <= 0) {
					result = new Point(3, 3);
				} else {
					if (texto[index] == ' ') {
						texto = texto.Replace(' ', '-');
					}
					range[0] = new CharacterRange(index, 1);
					sf.SetMeasurableCharacterRanges(range);
					regions = g.MeasureCharacterRanges(texto, this.Font, this.LayoutRect, sf);
					RectangleF rectangle = regions[0].GetBounds(g);
					result = new Point((int)rectangle.X + 1, (int)regions[0].GetBounds(g).Y + 1);
					foreach (Region reg in regions) {
						reg.Dispose();
					}
					regions = null;
				}
			}			
			return result;
		}

		internal bool ChangeBackColorOnFocus {
			get {
				return changeBackColorOnFocus;
			}
			set {
				if (changeBackColorOnFocus != value) {
					changeBackColorOnFocus = value;
					Invalidate2();
				}
			}
		}

		internal FxControlStyles ControlStyle {
			get {
				return controlStyle;
			}
			set {
				if (controlStyle != value) {
					controlStyle = value;
					Invalidate2();
				}
			}
		}

		/// <summary>
		/// Sizes are recalculated before the base handler runs, so the base sees the updated
		/// MinSize.
		/// </summary>
		protected override void OnResize(EventArgs e) {	
			CalculateControlSize();
			base.OnResize(e);
		}

		public override void OnMouseMove2(MouseEventArgs e) {
			// Extends the selection only during a drag, that is, between a left press and the
			// release that clears CaptureMouse.
			if (this.CaptureMouse && this.CanSelectControl) {					
				using (Graphics g = FxViewer.GetGraphics(this)) {
					CalculateSelection(g, new Point(e.X, e.Y));
				}
			}
			base.OnMouseMove2(e);
		}

		public override void OnMouseDown2(MouseEventArgs e) {
			Focus();
			if (e.Button == MouseButtons.Left) {
				TimeSpan deltaMouseDown = DateTime.Now - this.lastMouseDownTime;
				// A second left press within half a second at exactly the same pixel selects a
				// word instead of placing the caret.
				if (deltaMouseDown <= TimeSpan.FromSeconds(0.5) && clickPoint == new Point(e.X, e.Y)) {
					this.DoDoubleClick();
					clickPoint = new Point(e.X, e.Y);
					this.CaptureMouse = true;
				} else {
					this.lastMouseDownTime = DateTime.Now;
					this.SelectionLength = 0;
					clickPoint = new Point(e.X, e.Y);
					this.CaptureMouse = true;
					using (Graphics g = FxViewer.GetGraphics(this)) {
						this.SelectionStart = ConvertPointToCharIndex(clickPoint, g);
					}
					// The press point becomes the fixed anchor for the drag that may follow.
					this.startSelectionIndex = this.SelectionStart;
				}
			}
			base.OnMouseDown2(e);
		}

		public override void OnMouseUp2(MouseEventArgs e) {
			this.CaptureMouse = false;
			using (Graphics g = FxViewer.GetGraphics(this)) {
				Point newPoint = new Point(e.X, e.Y);
                // A release at a new pixel after dragging out a selection sets the selection's
                // final end. A plain click clears the selection, and the release that ends a
                // double click only clears its flag, so the selected word stays.
                if (clickPoint != newPoint && SelectionLength > 0 && !doubleClickAction) {
					CalculateSelection(g, newPoint);
				} else {
					if (!doubleClickAction) {
						this.SelectionLength = 0;
					} else {
						this.doubleClickAction = false;
					}
				}
			}
			base.OnMouseUp2 (e);
		}

		public override void OnMouseEnter2(EventArgs e) {
			// Saves the cursor on entry so that OnMouseLeave2 can put it back.
			lastCursor = this.Cursor;
			if (this.CanSelectControl) {
				this.Cursor = Cursors.IBeam;
			}
			base.OnMouseEnter2 (e);
		}

		public override void OnMouseLeave2(EventArgs e) {
			this.Cursor = lastCursor;
			base.OnMouseLeave2 (e);
		}

        public override void OnClick2(EventArgs e) {
            if (this.Click != null) {
                this.Click(this, EventArgs.Empty);
            }
            base.OnClick2(e);
        }

        /// <summary>
        /// Selects the word around clickPoint; a word is bounded by spaces and line breaks. For
        /// example, in "ab cd" a click on index 3 scans back to 3 and forward to 4, which gives
        /// start 3 and length 2.
        /// </summary>
        public void DoDoubleClick() {
            int index = 0;            
            using (Graphics g = FxViewer.GetGraphics(this)) {                
                index = Math.Min(ConvertPointToCharIndex(clickPoint, g), Text.Length - 1);
            }

            int firstIndex = 0;
            int lastIndex = 0;
            char[] chars = Text.ToCharArray();
            if (chars.Length > 0 && firstIndex < chars.Length) {
                // A click on a space is taken to be on the end of the word before it.
                if (chars[index] == ' ' && index > 0) {
                    index--;
                }

                for (int i = index; i >= 0; i--) {
                    if (chars[i] == ' ' || chars[i] == '\n') {
                        break;
                    }
                    firstIndex = i;
                }

                for (int i = index; i < chars.Length; i++) {
                    if (chars[i] == ' ' || chars[i] == '\n') {
                        break;
                    }
                    lastIndex = i;
                }
                
                bool elmt = false;
                // When both ends are 0, either a one-letter word starts the text or no letter was
                // found. The check on chars[1] tells these apart, so a click on a separator at the
                // start selects nothing.
                if (firstIndex == 0 && firstIndex == lastIndex) {
                    if (chars.Length == 1) {
                        elmt = true;
                    } else if (chars[1] == ' ' || chars[1] == '\n') {
                        elmt = true;
                    }
                }
                
                if (firstIndex != lastIndex || firstIndex != 0 || elmt) {
                    this.SelectionStart = firstIndex;
                    this.SelectionLength = lastIndex - firstIndex + 1;

                    this.doubleClickAction = true;
                }
            }
        }

        public event EventHandler Click;
        
		/// <summary>
		/// Text area used for all measuring and drawing: MinSize placed at the control's origin.
		/// </summary>
		private Rectangle LayoutRect {
			get {
				return new Rectangle(0, 0, this.MinSize.Width, this.MinSize.Height);
			}
		}

		public override void OnPaint2(PaintEventArgs e) {
			// An explicit ControlStyle overrides the choice between the editable and read-only
			// looks.
			FxControlStyles controlStyle = this.Enabled && !this.ReadOnly ? FxControlStyles.TextBox : FxControlStyles.Readonly;

			if (this.ControlStyle != FxControlStyles.Default) {
				controlStyle = this.ControlStyle;
			}			
			FxSkin.FxStyleInformation styleInformation = FxViewer.Skin.GetStyleInformation(controlStyle);
			// The selection look applies only when the control is enabled and either focused or
			// not hiding its selection; otherwise the selection is drawn in the normal style.
			FxSkin.FxStyleInformation selStyleInformation = (this.Enabled && (this.HideSelection == false || this.Focused)) ? FxViewer.Skin.GetStyleInformation((this.Focused) ? FxControlStyles.TextBoxFocusedSelection : FxControlStyles.TextBoxUnfocusedSelection) : styleInformation;
			if (this.ChangeBackColorOnFocus) {
				styleInformation = selStyleInformation;
			}
			Graphics g = e.Graphics;

			string text = Text;
			if (passwordChar != 0 && !this.Multiline) {
                text = new string(passwordChar, text.Length);				
			}
			
			g.FillRectangle(styleInformation.GetBackgroundBrush(), e.ClipRectangle);

			Rectangle rect = this.LayoutRect;
			if (rect.IntersectsWith(e.ClipRectangle)) {
				if (SelectionLength > 0 && this.CanSelectControl) {
					int first = FirstSelectionIndex();
					int last = SelectionLength;

					// Splits the text into three ranges: before the selection, the selection
					// itself, and after it. The last length is floored at 0 so that a selection
					// reaching the end gives an empty range, not a negative one.
					CharacterRange[] ranges = new CharacterRange[3];
					ranges[0] = new CharacterRange(0, first);
					ranges[1] = new CharacterRange(first, last);					
					ranges[2] = new CharacterRange(first + last, Math.Max(0, text.Length - (first + last)));
					RectangleF clipRect = new RectangleF(e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width, e.ClipRectangle.Height);					
					Region[] regions;

					using (StringFormat sf = this.StrFormat()) {
						sf.SetMeasurableCharacterRanges(ranges);						
						regions = g.MeasureCharacterRanges(text, this.Font, this.LayoutRect, sf);						
					}

					using (StringFormat sf = this.StrFormat()) {
						// Each pass draws the whole string and then excludes its finished region
						// from the clip, so later passes cannot draw over it. A region is skipped
						// when it is empty or outside the area being repainted.
						if (regions[0].GetBounds(g).Width > 0 && clipRect.IntersectsWith(regions[0].GetBounds(g))) {
							g.DrawString(text, this.Font, styleInformation.GetForegroundBrush(), this.LayoutRect, sf);
							g.ExcludeClip(regions[0]);
						}
						if (regions[1].GetBounds(g).Width > 0 && clipRect.IntersectsWith(regions[1].GetBounds(g))) {
							g.FillRegion(selStyleInformation.GetBackgroundBrush(), regions[1]);
							g.DrawString(text, this.Font, selStyleInformation.GetForegroundBrush(), this.LayoutRect, sf);
							g.ExcludeClip(regions[1]);
						}
						if (regions[2].GetBounds(g).Width > 0 && clipRect.IntersectsWith(regions[2].GetBounds(g))) {
							g.DrawString(text, this.Font, styleInformation.GetForegroundBrush(), this.LayoutRect, sf);
							g.ExcludeClip(regions[2]);
						}
					}
					
					foreach (Region reg in regions) {
						reg.Dispose();
					}
					regions = null;
				} else {
					using (StringFormat sf = this.StrFormat()) {
						// Measures the line height lazily when nothing is selected, so it is known
						// before the first focus.
						if (lineHeight == 0) {
							lineHeight = (int)g.MeasureString("A", this.Font, PointF.Empty, sf).Height;
						}
						g.DrawString(text, this.Font, styleInformation.GetForegroundBrush(), this.LayoutRect, sf);
					}
				}
			}
			base.OnPaint2(e);
		}

		internal bool CanSelectControl {
			get {
				return this.canSelect;
			}
			set {
				this.canSelect = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of characters the user can type 
		/// or paste into the text box control.
		/// </summary>
		public int MaxLength {
			// Enforced when Text is set, on typing and on paste; lowering it does not shorten text
			// already present until the next set.
			get {
				return this.maxLength;
			}
			set {
				this.maxLength = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the multiline property is enabled.
		/// </summary>
		public bool WordWrap {
			get {
				return this.wordWrap;
			}
			set {
				this.wordWrap = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control allows multiline input.
		/// </summary>
		public bool Multiline {
			get {
				return this.multiline;
			}
			set {
				if (this.multiline != value) {
					this.multiline = value;
					// A multiline box accepts Return, so ProcessDialogKey no longer hands keys on
					// to the dialog.
					this.AcceptsReturn = value;					
					if (this.multiline) {
						this.ScrollBars = ScrollBars.Vertical;
					} else {
						this.ScrollBars = ScrollBars.None;
					}
					// The layout rules differ between single-line and multiline (fixed height or
					// fixed width), so MinSize is measured again.
					CalculateControlSize();
				}
			}
		}

		public override ScrollBars ScrollBars {
			get {
				return base.ScrollBars;
			}
			set {
				// Only vertical scrolling is supported; a request for horizontal or both bars
				// becomes Vertical.
				if (value == ScrollBars.None) {
					base.ScrollBars = ScrollBars.None;
				} else {
					base.ScrollBars = ScrollBars.Vertical;
				}
			}
		}

		/// <summary>
		/// Gets or sets the password character that the control uses when it displays its text.
		/// </summary>
		public char PasswordChar {
			get {
				return this.passwordChar;
			}
			set {				
				this.passwordChar = value;					
			}
		}

		/// <summary>
		/// Copies the text that is currently selected in the text box to the Clipboard.
		/// </summary>
		public void Copy() {
			// Copy and Cut are refused for a single-line password box, so the masked text cannot
			// reach the clipboard.
			if (this.passwordChar == 0 || this.Multiline) {
				if (this.SelectionText != string.Empty) {
					// Line breaks are stored as '\n' and widened to "\r\n" for the clipboard.
					Clipboard.SetDataObject(this.SelectionText.Replace("\n", "\r\n"));
				}
			}
		}

		public void Cut() {
			if (this.passwordChar == 0 || this.Multiline) {
				if (this.SelectionText != string.Empty) {
					string selText = this.SelectionText;
					int iFirstSelectionIndex = this.FirstSelectionIndex();
					// Setting Text clears the selection, so its start is saved first and the caret
					// is put back there.
					this.Text = this.Text.Remove(iFirstSelectionIndex, this.SelectionLength);
					Clipboard.SetDataObject(selText.Replace("\n", "\r\n"));
					this.SelectionStart = iFirstSelectionIndex;
				}
			}
		}

		public void Paste() {
			IDataObject data = Clipboard.GetDataObject();
			if (data.GetDataPresent(DataFormats.Text)) {
				// A caret of -1 (empty text) inserts at 0.
				int startPos = Math.Min(Math.Max(0, this.SelectionStart), this.Text.Length);

				string clipStr = (string)data.GetData(DataFormats.Text);
				// Keeps only what fits. For example, with MaxLength 10, 7 characters present and
				// "hello" on the clipboard, only "hel" is inserted.
				clipStr = clipStr.Substring(0, Math.Min(clipStr.Length, Math.Max(0, this.MaxLength - this.Text.Length)));

				this.Text = this.Text.Insert(startPos, clipStr);
				startPos = startPos + clipStr.Length;
				this.SelectionStart = startPos;
				this.SelectionLength = 0;
			}
		}
		
		/// <summary>
		/// Returns the lower end of the selection, floored at 0. For example, SelectionStart 7 with
		/// anchor 3 gives 3, and SelectionStart 3 with anchor 7 gives 3.
		/// </summary>
		private int FirstSelectionIndex() {
			int result = Math.Max(0, this.SelectionStart);
			if (this.SelectionStart > this.startSelectionIndex) {
				result = Math.Max(0, this.startSelectionIndex);
			}
			return result;
		}

		private void DeleteSelectedText() {
			if (this.SelectionLength > 0) {
				// The anchor is saved before Text is set, because setting Text and clearing the
				// length can reset it.
				int firstSelectionIndex = this.startSelectionIndex;
				this.Text = this.Text.Remove(FirstSelectionIndex(), this.SelectionLength);
				// If the anchor was the lower end, the caret moves down to where the removed span
				// began.
				if (firstSelectionIndex < this.SelectionStart && firstSelectionIndex != -1) {
					this.SelectionStart = firstSelectionIndex;
				}
				this.CaretPosition = this.selectionStart;
				this.SelectionLength = 0;
			}
		}
                        
		protected override void OnKeyDown(KeyEventArgs e) {
			// Starts by assuming the key is a command; only the cases that clear this flag let
			// OnKeyPress insert a character.
			this.reqAction = true;

			switch (e.KeyData) {
				case Keys.Control | Keys.C:
				case Keys.Control | Keys.Insert: {
					this.Copy();
					break;
				}
				case Keys.Control | Keys.X:
				case Keys.Shift | Keys.Delete: {
					if (!this.ReadOnly) {
						this.Cut();
					}
					break;
				}
				case Keys.Control | Keys.V:
				case Keys.Shift | Keys.Insert: {
					if (this.ReadOnly) {
						break;
					}
					// A paste replaces the selection, so the selection is deleted before Paste
					// inserts at the caret.
					if (this.SelectionLength > 0) {
						this.DeleteSelectedText();
					}
					this.Paste();
					break;
				}
				case Keys.Shift | Keys.Left:
				case Keys.Shift | Keys.Up: {
					if (this.startSelectionIndex == -1) {
						this.startSelectionIndex = this.SelectionStart;
					}
					// Shift+Left moves the free end down one character, which grows the selection
					// if that end is below SelectionStart and shrinks it otherwise. For example,
					// with the caret at 5 and no anchor, the end becomes 4 and the length 1.
					if (this.startSelectionIndex > 0) {
						this.startSelectionIndex--;
						if (this.startSelectionIndex < this.SelectionStart) {
							this.SelectionLength += 1;
						} else {
							this.SelectionLength -= 1;
						}
					}
					if (this.startSelectionIndex >= 0) {
						this.CaretPosition = this.startSelectionIndex;	
					} else {
						this.CaretPosition = this.selectionStart;
					}
					break;
				}
				case Keys.Shift | Keys.Right:
				case Keys.Shift | Keys.Down: {
					if (this.startSelectionIndex == -1) {
						this.startSelectionIndex = this.SelectionStart;
					}
					if (this.startSelectionIndex < this.Text.Length) {
						this.startSelectionIndex++;
						if (this.startSelectionIndex > this.SelectionStart) {
							this.SelectionLength += 1;
						} else {
							this.SelectionLength -= 1;
						}
					}
					if (this.startSelectionIndex >= 0) {
						this.CaretPosition = this.startSelectionIndex;	
					} else {
						this.CaretPosition = this.selectionStart;
					}
					break;
				}
				case Keys.Shift | Keys.Home: {
					// Projects the lower end of the selection onto the left edge of its line to
					// find the index where that line begins.
					if (this.Multiline) {
						using (Graphics g = FxViewer.GetGraphics(this)) {
							int selStart = this.SelectionStart;
							if (this.SelectionLength > 0) {
								selStart = this.FirstSelectionIndex();
							}
							Point point = ConvertCharIndexToPoint(selStart, g);
							point.X = minXValue;
							this.startSelectionIndex = ConvertPointToCharIndex(point, g);
							this.SelectionLength = this.SelectionStart - this.startSelectionIndex;
						}
					} else {
						this.startSelectionIndex = 0;
						this.SelectionLength = this.SelectionStart;
					}
					if (this.SelectionLength > 0) {
						this.CaretPosition = this.startSelectionIndex;
					} else {
						this.CaretPosition = this.selectionStart;
					}
					break;
				}
				case Keys.Shift | Keys.End: {
					if (this.Multiline) {
						using (Graphics g = FxViewer.GetGraphics(this)) {
							int selStart = Math.Max(0, this.SelectionStart);
							// Starts from the upper end of the selection when the anchor lies past
							// SelectionStart.
							if (this.SelectionLength > 0 && this.SelectionStart < this.startSelectionIndex) {
								selStart = Math.Max(0, this.startSelectionIndex);
							}
							Point point = ConvertCharIndexToPoint(selStart, g);
							// Projecting to the right edge of the text area finds the last index
							// on the current line.
							point.X = this.MinSize.Width;
							this.startSelectionIndex = this.ConvertPointToCharIndex(point, g);
							this.SelectionLength = this.startSelectionIndex - this.SelectionStart;
						}
					} else {
						this.startSelectionIndex = this.Text.Length;
						this.SelectionLength = this.startSelectionIndex - this.SelectionStart;
					}
					if (this.SelectionLength > 0) {
						this.CaretPosition = this.startSelectionIndex;	
					} else {
						this.CaretPosition = this.selectionStart;
					}
					break;
				}
				case Keys.Control | Keys.Shift | Keys.End: {
					this.startSelectionIndex = this.Text.Length;
					this.SelectionLength = this.startSelectionIndex - this.SelectionStart;
					this.CaretPosition = this.startSelectionIndex;
					break;
				}
				case Keys.Control | Keys.Shift | Keys.Home: {
					this.startSelectionIndex = 0;
					this.SelectionLength = this.SelectionStart;
					this.CaretPosition = this.startSelectionIndex;
					break;
				}
				case Keys.Left:
				case Keys.Up: {
					if (this.Multiline && e.KeyData == Keys.Up) {
						using (Graphics g = FxViewer.GetGraphics(this)) {
							Point point = this.ConvertCharIndexToPoint(this.selectionStart, g);
							// Moves the caret one line up only if a line exists above; on the
							// first line Up does nothing.
							if (point.Y - lineHeight > 0) {
								point.Y -= lineHeight;
								this.SelectionStart = ConvertPointToCharIndex(point, g);
							}
						}
					} else {
						this.SelectionStart = this.SelectionStart - 1;
					}
					this.SelectionLength = 0;
					break;
				}
				case Keys.Right:
				case Keys.Down: {
					if (this.Multiline && e.KeyData == Keys.Down) {
						using (Graphics g = FxViewer.GetGraphics(this)) {
							Point point = this.ConvertCharIndexToPoint(this.selectionStart, g);
							// Moves down only while the next line is within the text height. The
							// extra pixel puts the probe inside the next line rather than on its
							// top edge.
							if (point.Y + lineHeight <= this.MinSize.Height) {
								point.Y += lineHeight + 1;
								this.SelectionStart = ConvertPointToCharIndex(point, g);
							}
						}
					} else {
						// From -1, the empty-text position, Right jumps to 1; the SelectionStart
						// setter ignores it if the text is shorter.
						this.SelectionStart = Math.Max(1, this.SelectionStart + 1);
					}
					this.SelectionLength = 0;
					break;
				}
				case Keys.Home: {
					if (this.Multiline) {
						using (Graphics g = FxViewer.GetGraphics(this)) {
							Point point = this.ConvertCharIndexToPoint(this.selectionStart, g);
							point.X = minXValue;
							this.SelectionStart = ConvertPointToCharIndex(point, g);
						}
					} else {
						this.SelectionStart = 0;
					}
					this.SelectionLength = 0;
					break;
				}
				case Keys.End: {
					if (this.Multiline) {
						using (Graphics g = FxViewer.GetGraphics(this)) {
							Point point = this.ConvertCharIndexToPoint(this.selectionStart, g);
							point.X = this.MinSize.Width;
							this.SelectionStart = ConvertPointToCharIndex(point, g);
						}
					} else {
						this.SelectionStart = this.Text.Length;
					}
					this.SelectionLength = 0;
					break;
				}
				case Keys.Control | Keys.Home: {
					this.SelectionStart = 0;						
					this.SelectionLength = 0;
					break;
				}
				case Keys.Control | Keys.End: {
					this.SelectionStart = this.Text.Length;						
					this.SelectionLength = 0;
					break;
				}
				case Keys.Delete: {
					if (this.ReadOnly) {
						break;
					}
					if (this.SelectionLength > 0) {
						this.DeleteSelectedText();
					} else {
						int currentPos = Math.Max(this.SelectionStart, 0);

						// Delete at the end of the text has nothing to remove.
						if (currentPos > this.Text.Length - 1) {
							break;
						}
						this.RemoveChar(currentPos);
					}
					break;
				}
				case Keys.Back: {
					if (this.ReadOnly) {
						break;
					}
					if (this.SelectionLength > 0) {
						this.DeleteSelectedText();
						break;
					}
					if (this.Text.Length > 0 && this.selectionStart > 0) {
						this.RemoveChar(this.selectionStart - 1);
						this.SelectionStart = this.SelectionStart - 1;
					}
					break;
				}
				case Keys.Enter: {
					// In a multiline box Enter counts as typing, so OnKeyPress inserts a line
					// break; in a single-line box it inserts nothing.
					if (this.Multiline) {
						this.reqAction = false;
						break;
					}
					break;
				}
				case Keys.Escape: {
					break;
				}
				default:
				{										
					// Keys without Control, or with key value 220, are left to OnKeyPress as
					// typing. So are Control+Alt combinations.
					if (!e.Control || e.KeyValue == 220) {
						this.reqAction = false;
					} else if (e.Control && e.Alt) {
						this.reqAction = false;
					}
					break;
				}
			}
			base.OnKeyDown(e);
		}

		private void RemoveChar(int index) {
			this.Text = this.Text.Remove(index, 1);
		}

		protected override void OnKeyPress(KeyPressEventArgs e) {
			// Types only when OnKeyDown did not treat the key as a command. A selection is
			// replaced by the typed character.
			if (!this.reqAction && !this.ReadOnly) {						
				if (this.SelectionLength > 0) {
					this.DeleteSelectedText();
					this.SelectionLength = 0;
				}
				int currentPos = Math.Max(this.SelectionStart, 0);
				currentPos = Math.Min(this.Text.Length, currentPos);
				// Once the text is full, further typed characters are dropped.
				if (this.Text.Length >= this.MaxLength) {
					base.OnKeyPress(e);
					return;
				}
                if (e.KeyChar == '\r' || (e.KeyChar == '\n' && multiline)) {
					this.Text = this.Text.Insert(currentPos, new string('\n', 1));
				} else {
					this.Text = this.Text.Insert(currentPos, new string(e.KeyChar, 1));
				}

				// Empty text keeps the caret at -1; the first character is inserted at 0, so the
				// caret goes to 1 after it.
				if (this.SelectionStart == -1) {
					this.SelectionStart = 1;
				} else {
					this.SelectionStart = this.SelectionStart + 1;
				}
				using (Graphics g = FxViewer.GetGraphics(this)) {
					Point point = ConvertCharIndexToPoint(this.SelectionStart, g);
					if (e.KeyChar == '\r' && this.Multiline) {
						point.X = minXValue;
					}					
					this.CaretPosition = this.selectionStart;
				}
			}
			base.OnKeyPress(e);
		}

		protected override bool ProcessDialogKey(Keys keyData) {			
			bool result = false;
			// Tab and Shift+Tab (Keys.LButton | Keys.Back | Keys.Shift has Shift+Tab's value)
			// always go to the base, for focus moves. Other keys go there only in a single-line
			// box and only without Shift or an arrow; everything else returns false so that
			// OnKeyDown receives it.
			if (!AcceptsReturn && keyData != Keys.Up && keyData != Keys.Down && keyData != Keys.Left && keyData != Keys.Right && (keyData & Keys.Shift) != Keys.Shift || (keyData == Keys.Tab || keyData == (Keys.LButton | Keys.Back | Keys.Shift))) {				
				result = base.ProcessDialogKey (keyData);
			}
			return result;
		}

		bool acceptsReturn;
		private bool AcceptsReturn {
			get {
				return this.acceptsReturn;
			}
			set {
				this.acceptsReturn = value;
			}
		}

		/// <summary>
		/// Setting this places the platform caret at the character's pixel position. It scrolls
		/// that point into view first, then subtracts the scroll offsets and keeps it at least 3
		/// pixels from the edges. It has no effect while the control lacks focus.
		/// </summary>
		private int CaretPosition {
			get {
				return caretPosition;
			}
			set {
				if (Focused) {
					caretPosition = value;

					using (Graphics g = FxViewer.GetGraphics(this)) {
						Point p = this.ConvertCharIndexToPoint(value, g);
						EnsureVisible(p);
						p.X = Math.Max(p.X - HorizontalMovement, 3);
						p.Y = Math.Max(p.Y - VerticalMovement, 3);
						FxViewer.Skin.SetCaretPosition(p);
					}
				}
			}
		}

		/// <summary>
		/// True when the current key was handled as a command, so OnKeyPress must not insert its
		/// character.
		/// </summary>
		private bool reqAction;
		bool multiline;
		char passwordChar = (char)0;

		/// <summary>
		/// After a vertical scroll the caret is moved to the same character's new position. The
		/// view itself is not scrolled further, unlike the CaretPosition setter.
		/// </summary>
		private void FxTextBox_VerticalValueChanged(object sender, EventArgs e) {
			using (Graphics g = FxViewer.GetGraphics(this)) {
				Point p = this.ConvertCharIndexToPoint(caretPosition, g);
				p.X = Math.Max(p.X - HorizontalMovement, 3);
				p.Y = Math.Max(p.Y - VerticalMovement, 3);
				FxViewer.Skin.SetCaretPosition(p);				
			}			
		}

	}
}
