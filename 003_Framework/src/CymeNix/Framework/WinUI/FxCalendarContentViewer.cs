using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Calendario de un mes dibujado con el skin: una cabecera con el mes y las flechas para
	/// cambiarlo, los nombres de los dias de la semana y los dias del mes. Cada dia puede tener
	/// su propio color (ItColorDay), que vale mientras se muestre ese mes.
	/// </summary>
	public class FxCalendarContentViewer : FxContentViewer
	{
		#region Members
		/// <summary>
		/// Header, weekday names and six week rows. Six weeks always suffice: the last day sits at
		/// most at position 6 + 31 - 1 = 36, row 2 + 36 / 7 = 7.
		/// </summary>
		private const int rows = 8;
		private const int columns = 7;

		private DateTime selectedDate = DateTime.Today;
		private int borderSize = 3;
		/// <summary>
		/// One entry per possible day, 1 to 31; cleared whenever the shown month changes.
		/// </summary>
		private Color[] dayColors = new Color[31];
		#endregion

		#region Events
		/// <summary>
		/// Se produce al cambiar la fecha seleccionada (por codigo, con las flechas o pulsando un dia)
		/// </summary>
		public event EventHandler SelectedDateChanged;

		/// <summary>
		/// Se produce cuando el usuario pulsa un dia del mes (despues de seleccionarlo)
		/// </summary>
		public event EventHandler ClickOnDay;
		#endregion

		public FxCalendarContentViewer()
		{
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			this.Name = "FxCalendarContentViewer";
		}

		#region Properties
		/// <summary>
		/// Fecha seleccionada (el mes que se muestra es el suyo)
		/// </summary>
		public DateTime SelectedDate
		{
			get { return this.selectedDate; }
			set
			{
				// Setting the same date does nothing, so no event is raised and nothing is
				// repainted.
				if (this.selectedDate != value)
				{
					// Los colores de los dias son los del mes que se mostraba
					if (this.selectedDate.Year != value.Year || this.selectedDate.Month != value.Month)
					{
						this.dayColors = new Color[31];
					}
					this.selectedDate = value;
					this.Invalidate();
					if (this.SelectedDateChanged != null)
					{
						this.SelectedDateChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Anchura del marco que dibuja el calendario alrededor de los dias (0: sin marco)
		/// </summary>
		public int BorderSize
		{
			get { return this.borderSize; }
			set
			{
				// Negative sizes are refused; 0 draws no frame and the days fill the whole client
				// area.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("value");
				}
				this.borderSize = value;
				this.Invalidate();
			}
		}
		#endregion

		#region Days
		/// <summary>
		/// Color con el que se dibuja un dia del mes mostrado (Color.Empty: el del skin)
		/// </summary>
		/// <param name="day">Dia del mes, desde 1 (los que no tiene el mes no se dibujan)</param>
		/// <param name="color">Color del dia</param>
		public void ItColorDay(int day, Color color)
		{
			// Any day up to 31 is accepted; days the shown month lacks are never drawn. Colors set
			// before a month change are lost.
			if (day < 1 || day > this.dayColors.Length)
			{
				throw new ArgumentOutOfRangeException("day");
			}
			this.dayColors[day - 1] = color;
		}

		private Rectangle DaysArea
		{
			get
			{
				Rectangle area = this.ClientRectangle;
				area.Inflate(-this.borderSize, -this.borderSize);
				return area;
			}
		}

		/// <summary>
		/// Celda de la fila y columna indicadas (fila 0: cabecera, 1: dias de la semana, 2 a 7: semanas)
		/// </summary>
		private Rectangle GetCell(int row, int column, int columnSpan)
		{
			Rectangle area = this.DaysArea;
			// Integer proportional split, so cells tile the area without gaps and the last one
			// ends at its right edge. With width 100, column 0 spans 0 to 14 and column 1 spans 14
			// to 28.
			int left = area.X + area.Width * column / columns;
			int top = area.Y + area.Height * row / rows;
			return Rectangle.FromLTRB(left, top, area.X + area.Width * (column + columnSpan) / columns, area.Y + area.Height * (row + 1) / rows);
		}

		/// <summary>
		/// Columna del dia 1 del mes mostrado
		/// </summary>
		private int FirstColumn
		{
			get
			{
				DayOfWeek firstDay = CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;
				DateTime first = new DateTime(this.selectedDate.Year, this.selectedDate.Month, 1);
				// Adding columns keeps the value non-negative. Monday-first culture, month
				// starting on Sunday: (0 - 1 + 7) % 7 = 6, the last column. It uses the same
				// culture as the weekday names in OnPaint, so the columns line up.
				return ((int)first.DayOfWeek - (int)firstDay + columns) % columns;
			}
		}

		private Rectangle GetDayBounds(int day)
		{
			// Day 1 goes in FirstColumn of row 2; later days wrap every seven cells.
			int position = this.FirstColumn + day - 1;
			return this.GetCell(2 + position / columns, position % columns, 1);
		}
		#endregion

		#region Mouse
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			// Flechas de la cabecera: mes anterior y siguiente
			if (this.GetCell(0, 0, 1).Contains(e.Location))
			{
				// AddMonths clamps the day: going back one month from March 31 gives the last day
				// of February.
				this.SelectedDate = this.selectedDate.AddMonths(-1);
				return;
			}
			if (this.GetCell(0, columns - 1, 1).Contains(e.Location))
			{
				this.SelectedDate = this.selectedDate.AddMonths(1);
				return;
			}
			int days = DateTime.DaysInMonth(this.selectedDate.Year, this.selectedDate.Month);
			for (int day = 1; day <= days; day++)
			{
				if (this.GetDayBounds(day).Contains(e.Location))
				{
					// Moves to the clicked day in the same month. SelectedDateChanged is raised
					// before ClickOnDay; clicking the already selected day raises only ClickOnDay.
					this.SelectedDate = this.selectedDate.AddDays(day - this.selectedDate.Day);
					if (this.ClickOnDay != null)
					{
						this.ClickOnDay(this, EventArgs.Empty);
					}
					return;
				}
			}
		}
		#endregion

		#region Painting
		/// <summary>
		/// Left empty to avoid flicker; OnPaint fills the whole client area first.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// OnPaint lo dibuja todo
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			FxControlStyles style = this.Enabled ? FxControlStyles.Content : FxControlStyles.Disabled;
			FxSkin.FxStyleInformation styleInformation = FxViewer.Skin.GetStyleInformation(style);
			e.Graphics.FillRectangle(styleInformation.GetBackgroundBrush(), this.ClientRectangle);
			if (this.borderSize > 0)
			{
				FxViewer.Skin.DrawButtonPiece(e.Graphics, style, this.ClientRectangle, e.ClipRectangle, new Size(this.borderSize, this.borderSize), false, null);
			}

			DateTimeFormatInfo format = CultureInfo.CurrentUICulture.DateTimeFormat;
			using (StringFormat center = new StringFormat(StringFormatFlags.NoWrap))
			{
				center.Alignment = StringAlignment.Center;
				center.LineAlignment = StringAlignment.Center;
				Brush foreground = styleInformation.GetForegroundBrush();

				// Cabecera: mes y año entre las flechas
				e.Graphics.DrawString("<", this.Font, foreground, this.GetCell(0, 0, 1), center);
				e.Graphics.DrawString(this.selectedDate.ToString("MMMM yyyy", format), this.Font, foreground, this.GetCell(0, 1, columns - 2), center);
				e.Graphics.DrawString(">", this.Font, foreground, this.GetCell(0, columns - 1, 1), center);

				// Dias de la semana
				for (int column = 0; column < columns; column++)
				{
					// ShortestDayNames is indexed from Sunday, so it is rotated by the culture's
					// first day of the week.
					string dayName = format.ShortestDayNames[((int)format.FirstDayOfWeek + column) % columns];
					e.Graphics.DrawString(dayName, this.Font, foreground, this.GetCell(1, column, 1), center);
				}

				// Dias del mes
				FxSkin.FxStyleInformation selectedStyle = FxViewer.Skin.GetStyleInformation(this.Focused ? FxControlStyles.SelectedFocus : FxControlStyles.SelectedWithoutFocus);
				int days = DateTime.DaysInMonth(this.selectedDate.Year, this.selectedDate.Month);
				for (int day = 1; day <= days; day++)
				{
					Rectangle bounds = this.GetDayBounds(day);
					// Only days in the invalidated region are redrawn.
					if (!bounds.IntersectsWith(e.ClipRectangle))
					{
						continue;
					}
					// A custom day color overrides the skin color, also on the selected day.
					Color color = this.dayColors[day - 1];
					if (day == this.selectedDate.Day)
					{
						e.Graphics.FillRectangle(selectedStyle.GetBackgroundBrush(), bounds);
						if (color.IsEmpty)
						{
							color = selectedStyle.ForegroundColor;
						}
					}
					else if (color.IsEmpty)
					{
						color = styleInformation.ForegroundColor;
					}
					e.Graphics.DrawString(day.ToString(format), this.Font, FxViewer.Skin.GetBrush(color), bounds, center);
				}
			}
		}
		#endregion
	}
}
