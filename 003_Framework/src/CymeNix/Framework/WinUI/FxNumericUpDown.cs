/*
 * A numeric spin control made of a child FxTextBox and a pair of up/down buttons painted with the
 * skin on its right edge. A click on a button steps Value by Increment once. It then starts a
 * timer that keeps stepping while the button is held, and the steps speed up with each tick. Typed
 * text is parsed back into Value, and Value writes its formatted form back to the text box. The
 * updatingFromText flag stops that write while the user is typing. selectedValue changes only
 * through the Value setter, which ignores anything outside Minimum..Maximum.
 */
using System;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Summary description for FxNumericUpDown.
	/// </summary>
	public class FxNumericUpDown : System.Windows.Forms.Control
	{
		public FxNumericUpDown()
		{
			// InitializeComponent runs after the field initializers, so maxHeight and
			// selectedValue already hold their values when it sizes and fills the text box.
			InitializeComponent();

			// To avoid flickering
			SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
			// Together with the empty OnPaintBackground, these styles leave all drawing to
			// OnPaint.
			SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
		}

		// remove normal background painting
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
		{}

		// Maximal height of the control
		private int maxHeight = FxSkin.DefaultImageSize + 2 * borderSize;

		// Paint the button background and the up/down buttons.
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			System.Drawing.Graphics g = e.Graphics;
	
			// The button area is a square of side DefaultImageSize + 2 * borderSize at the top
			// right corner. Its background piece is drawn only when it overlaps the clip
			// rectangle.
			System.Drawing.Rectangle rButtons = new System.Drawing.Rectangle(this.Width - FxSkin.DefaultImageSize - 2 * borderSize, 0, FxSkin.DefaultImageSize + 2 * borderSize, FxSkin.DefaultImageSize + 2 * borderSize);
			System.Drawing.Rectangle rClip = rButtons;
			rClip.Intersect(e.ClipRectangle);
			if(!rClip.IsEmpty)
				FxViewer.Skin.DrawButtonPiece(e.Graphics, Enabled?FxControlStyles.ButtonFloating:FxControlStyles.ButtonFloatingDisable, rButtons, rClip, new System.Drawing.Size(borderSize, borderSize), false, null);
			UI.FxButtonStyle buttonStyle = UI.FxButtonStyle.Float;

			// The arrows are drawn into the inner ButtonsBounds using the current ButtonState, so
			// a press or release changes their look once the setter has invalidated them.
			FxViewer.Skin.DrawStandardButton(e.Graphics, ButtonState, buttonStyle, ButtonsBounds, e.ClipRectangle);
		}

		private void InitializeComponent()
		{
			this.textBox = new FxTextBox();
			this.timer = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// timer
			// 
			this.timer.Interval = initInterval;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			this.timer.Enabled = false;
			// 
			// textBox
			// 
			this.textBox.Name = "FxNumericUpDownFxTextBox";
			this.textBox.TabStop = false;
			this.textBox.Location = new System.Drawing.Point(0, 0);
			this.textBox.Size = new System.Drawing.Size(this.Width - FxSkin.DefaultImageSize - 2 * borderSize, this.maxHeight);
			this.textBox.TabIndex = 0;
			this.textBox.Multiline = false;
			this.textBox.Text = "";
			this.textBox.MinSize = new System.Drawing.Size(1, 1);
			this.textBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.textBox.Text = selectedValue.ToString("N", CurrentProvider);
			this.textBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			this.Controls.Add(this.textBox);
			// 
			// FxNumericUpDown
			// 
			this.Name = "FxNumericUpDown";
			this.ResumeLayout(false);
		}

		// Resize the width of the textbox.
		protected override void OnResize(System.EventArgs e)
		{
			// Height is capped at maxHeight (DefaultImageSize + 6). The text box fills the width
			// to the left of the button column.
			this.Height = Math.Min(Height, maxHeight);
			this.textBox.Size = new System.Drawing.Size(this.Width - FxSkin.DefaultImageSize - 2 * borderSize, this.Height);
			this.textBox.MinSize = new System.Drawing.Size(1, 1);
			this.Invalidate();
			base.OnResize(e);
		}

		// Events for the Up/Down Buttons
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				System.Drawing.Point p = new System.Drawing.Point(e.X, e.Y);
	
				// A press steps the value right away. The timer then repeats the step after
				// initInterval (350 ms) for as long as it stays enabled.
				if(IncButtonBounds.Contains(p) && Enabled)
				{
					ButtonState = ButtonStates.Click;
					IncreaseValue();

					timer.Interval = initInterval;
					timer.Enabled = true;
				}
				else if(DecButtonBounds.Contains(p) && Enabled)
				{
					// Hover marks the down button as held. timer_Tick reads Click as up and Hover
					// as down.
					ButtonState = ButtonStates.Hover;
					DecreaseValue();

					timer.Interval = initInterval;
					timer.Enabled = true;
				}
				else
					timer.Enabled = false;
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			// Releasing any mouse button ends the repeat.
			ButtonState = ButtonStates.Normal;
			timer.Enabled = false;

			base.OnMouseUp(e);
		}

		// Properties
		// Min/Max values
		private decimal minimum = 0;
		public decimal Minimum
		{
			get { return this.minimum; }
			set
			{
				if(this.minimum != value)
				{
					this.minimum = value;
					// Raising Minimum above the current value pulls the value up to the new
					// minimum.
					if(this.selectedValue < this.minimum)
						this.Value = this.minimum;
				}
			}
		}

		private decimal maximum = 100;
		public decimal Maximum
		{
			get { return this.maximum; }
			set
			{
				if(this.maximum != value)
				{
					this.maximum = value;

					if(this.selectedValue > this.maximum)
						this.Value = this.maximum;
				}
			}
		}

		// Value and increment
		private decimal selectedValue = 0;
		public decimal Value
		{
			get { return selectedValue; }
			set
			{
				// A value equal to the current one, or outside Minimum..Maximum, is ignored
				// without error. For example, with Maximum 100, typing 150 leaves Value unchanged,
				// and the text box keeps showing 150 until OnLeave reformats it.
				if(this.selectedValue != value && value <= this.maximum && value >= this.minimum)
				{
					try
					{
						this.selectedValue = this.ConvertToDecimal(value.ToString(CurrentProvider));
						// When the change comes from the text box, its text is not overwritten, so
						// the user's partial input stays as typed. Text gets the plain unformatted
						// string.
						if(!this.updatingFromText)
							this.textBox.Text = this.selectedValue.ToString("N", CurrentProvider);
						this.Text = this.selectedValue.ToString(CurrentProvider);
					}
					catch(System.Exception ex)
					{
						// A lone minus sign is kept when negative values are allowed, so the user
						// can go on typing a negative number.
						if(this.textBox.Text != "-" || this.minimum >= 0)
							this.textBox.Text = this.selectedValue.ToString("N", CurrentProvider);
					}
				}
			}
		}

		private decimal increment = 1;
		public decimal Increment
		{
			get { return this.increment; }
			set { this.increment = value; }
		}

		// Decimal Places
		private int decimalPlaces = 0;
		public int DecimalPlaces
		{
			get { return this.decimalPlaces; }
			set { this.decimalPlaces = value; }
		}

		// Thousands Separator
		private bool thousandsSeparator = false;
		public bool ThousandsSeparator
		{
			get { return this.thousandsSeparator; }
			set { this.thousandsSeparator = value; }
		}

		// Hexadecimal
		private bool hexadecimal = false;
		public bool Hexadecimal
		{
			get { return this.hexadecimal; }
			set { this.hexadecimal = value; }
		}

		// Button State property changes and repaints the control
		private ButtonStates buttonState = ButtonStates.Normal;
		private ButtonStates ButtonState
		{
			get { return this.buttonState; }
			set
			{
				// On a disabled control, any change sets the Disable state instead of the
				// requested one.
				if(this.buttonState != value && Enabled)
				{
					this.buttonState = value;
					Invalidate(IncButtonBounds);
					Invalidate(DecButtonBounds);
				}
				else if(this.buttonState != value)
				{
					this.buttonState = ButtonStates.Disable;
					Invalidate(IncButtonBounds);
					Invalidate(DecButtonBounds);
				}
			}
		}

		#region Button and TextField Bounds

		// getting the bounds of both buttons

		private System.Drawing.Rectangle ButtonsBounds
		{
			get
			{ return new System.Drawing.Rectangle(this.Width - FxSkin.DefaultImageSize - borderSize, borderSize,
					FxSkin.DefaultImageSize, FxSkin.DefaultImageSize); }
		}

		// getting the bounds of the up and down buttons
		private System.Drawing.Rectangle IncButtonBounds
		{
			get
			{
				// The up button is the upper half of the inner square and the down button is the
				// lower half. Because of integer division, an odd DefaultImageSize leaves the last
				// pixel row outside both.
				return new System.Drawing.Rectangle(this.Width - FxSkin.DefaultImageSize - borderSize,
					borderSize, FxSkin.DefaultImageSize, FxSkin.DefaultImageSize/2);
			}
		}

		private System.Drawing.Rectangle DecButtonBounds
		{
			get
			{
				return new System.Drawing.Rectangle(this.Width - FxSkin.DefaultImageSize - borderSize,
					borderSize + FxSkin.DefaultImageSize/2, FxSkin.DefaultImageSize, FxSkin.DefaultImageSize/2);
			}
		}

		#endregion

		// Properties used for better readability

		#region Properties

		private System.Globalization.NumberFormatInfo CurrentProvider
		{
			get
			{
				// A new format is built on each call. It uses '.' as the decimal separator,
				// DecimalPlaces digits for the "N" format, and either ',' or no group separator.
				// With two places, 1234.5 shows as 1,234.50 or as 1234.50.
				System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
				provider.NumberDecimalSeparator = ".";
				provider.NumberDecimalDigits = this.decimalPlaces;
				if(this.thousandsSeparator)
					provider.NumberGroupSeparator = ",";
				else
					provider.NumberGroupSeparator = "";

				return provider;
			}
		}

		#endregion

		#region Eventhandling

		private decimal ConvertToDecimal(string valueToConvert)
		{
			return System.Convert.ToDecimal(valueToConvert, this.CurrentProvider);
		}

		private void textBox_TextChanged(object sender, System.EventArgs e)
		{
			// An empty text box is left alone and does not change Value.
			if(this.textBox.Text != string.Empty)
			{
				try
				{
					this.updatingFromText = true;
					this.Value = this.ConvertToDecimal(this.textBox.Text);
				}
				catch(System.Exception ex)
				{
					// Text that does not parse is replaced by the last stored value. The exception
					// is a lone '-' while Minimum is negative.
					if(this.textBox.Text != "-" || this.minimum >= 0)
					this.textBox.Text = this.selectedValue.ToString("N", this.CurrentProvider);
				}
				finally
				{
					// The flag is cleared in finally, so a failed parse cannot leave Value unable
					// to update the text box later.
					this.updatingFromText = false;
				}
			}
		}

		// Show the stored value in its format once the user leaves the control
		protected override void OnLeave(System.EventArgs e)
		{
			this.textBox.Text = this.selectedValue.ToString("N", this.CurrentProvider);
			base.OnLeave(e);
		}

		// Increasing / Decreasing the interval --> more user friendly ;-)
		private void timer_Tick(object sender, System.EventArgs e)
		{
			// Each tick shortens the interval by 25 ms, down to a floor of 20 ms. From 350 ms it
			// reaches 25 ms after 13 ticks and 20 ms on the 14th.
			this.timer.Interval = Math.Max(20, this.timer.Interval - 25);

			switch(buttonState)
			{
				case ButtonStates.Click:
					IncreaseValue();
					break;
				case ButtonStates.Hover:
					DecreaseValue();
					break;
				case ButtonStates.Normal:
				default:
					// Normal means the button was released, so the timer stops itself.
					this.timer.Enabled = false;
					break;
			}
		}

		// Increases the current selected value
		private void IncreaseValue()
		{
			this.Value = this.selectedValue + increment;
		}

		// Decreases the current selected value
		private void DecreaseValue()
		{
			this.Value = this.selectedValue - increment;
		}
		
		#endregion

		#region Member Declarations
		
		private const int borderSize = 3;			// Default width of the border
		private const int initInterval = 350;		// Default interval of the timer
		private FxTextBox textBox;
		private System.Windows.Forms.Timer timer;
		private bool updatingFromText = false;

		#endregion
	}
}
