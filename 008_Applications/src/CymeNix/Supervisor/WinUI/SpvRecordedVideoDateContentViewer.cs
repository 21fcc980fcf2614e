/*
 * A WinForms content viewer that edits a SpvRecordedVideoDateSelector held in Value, using a
 * calendar, two arrow buttons along the bottom and two labels between them. The Value setter moves
 * event subscriptions from the old selector to the new one. After that, picking a date in the
 * calendar updates the selector, and the selector's date changes flow back into the calendar. When
 * the selector's month data changes, each day is coloured by whether it has recordings, and the
 * selection moves to the first recorded day if the current day has none. OnResize lays out the
 * children, and the background and skinned border are painted in OnPaint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using System.Reflection;

using CymeNix.Framework;
using CymeNix.Framework.WinUI;

using CymeNix.Framework.UI;
using CymeNix.Framework.UIRenderer;


using CymeNix.Supervisor.RecordedVideo;

namespace CymeNix.Supervisor.WinUI
{
	public class SpvRecordedVideoDateSelectorContentViewer : FxContentViewer
	{
        const int borderSize = 3;
      
		private System.ComponentModel.IContainer components;
		private CymeNix.Framework.WinUI.FxCalendarContentViewer calendar;
		private CymeNix.Framework.WinUI.FxImageButton lastSequence;
		private CymeNix.Framework.WinUI.FxImageButton firstSequence;
		private System.Windows.Forms.Label firstSequenceLabel;
		private System.Windows.Forms.Label lastSequenceLabel;

		//Color de presentacion segun existan datos de grabacion
		Color _DefaultForeColor = Color.Gray;
		Color _WithVideoColor = Color.White;
		
		public SpvRecordedVideoDateSelectorContentViewer()
		{
			// The button sizes set in InitializeComponent must exist before LoadImageButtons runs,
			// because it sizes its image frames from them.
			InitializeComponent();
			
            //Do all the painting in OnPaint to do double-buffering
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			
            LoadImageButtons();
                        
            // The border around the whole control is drawn by OnPaint, so the calendar draws none
            // of its own.
            calendar.BorderSize = 0;
		}
		
        /// <summary>
        /// OnPaint fills the whole display rectangle, so filling the background here as well would
        /// paint it twice.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            //Don't draw in background
        }

		

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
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
			this.calendar = new CymeNix.Framework.WinUI.FxCalendarContentViewer();
			this.lastSequence = new CymeNix.Framework.WinUI.FxImageButton();
			this.firstSequence = new CymeNix.Framework.WinUI.FxImageButton();
			this.firstSequenceLabel = new System.Windows.Forms.Label();
			this.lastSequenceLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// firstSequence
			// 
			this.firstSequence.Location = new System.Drawing.Point(10, 10);
			this.firstSequence.Name = "firstSequence";
			this.firstSequence.Size = new System.Drawing.Size(22, 16);
			this.firstSequence.TabIndex = 0;
			this.firstSequence.Click += new System.EventHandler(this.firstSequence_Click);
			// 
			// lastSequence
			// 
			this.lastSequence.Location = new System.Drawing.Point(8, 8);
			this.lastSequence.Name = "lastSequence";
			this.lastSequence.Size = new System.Drawing.Size(22, 16);
			this.lastSequence.TabIndex = 1;
			this.lastSequence.Click += new System.EventHandler(this.lastSequence_Click);
			// 
			// firstSequenceLabel
			// 
			this.firstSequenceLabel.Location = new System.Drawing.Point(2, 2);
			this.firstSequenceLabel.Name = "firstSequenceLabel";
			this.firstSequenceLabel.Size = new System.Drawing.Size(100, 16);
			this.firstSequenceLabel.TabIndex = 2;
			this.firstSequenceLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lastSequenceLabel
			// 
			this.lastSequenceLabel.Location = new System.Drawing.Point(4, 4);
			this.lastSequenceLabel.Name = "lastSequenceLabel";
			this.lastSequenceLabel.Size = new System.Drawing.Size(100, 16);
			this.lastSequenceLabel.TabIndex = 3;
			this.lastSequenceLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// calendar
			// 
			this.calendar.Location = new System.Drawing.Point(3, 3);
			this.calendar.Name = "calendar";
			this.calendar.PropertyViewer = null;
			this.calendar.SelectedDate = new System.DateTime(((long)(0)));
			this.calendar.TabIndex = 4;
			// 
			// SpvRecordedVideoDateSelectorContentViewer
			// 
			this.Controls.Add(this.calendar);
			this.Controls.Add(this.firstSequence);
			this.Controls.Add(this.lastSequence);
			this.Controls.Add(this.firstSequenceLabel);
			this.Controls.Add(this.lastSequenceLabel);
			this.Name = "SpvRecordedVideoDateSelectorContentViewer";
			this.Size = new System.Drawing.Size(192, 144);
			this.ResumeLayout(false);
		}
		#endregion

		#region Control event handlers

		#region Calendar control (calendar) evt handlers
		
		/// <summary>
		/// This handler is attached only while Value is a selector, so the cast here matches the
		/// object it was attached for.
		/// </summary>
		void calendar_SelectedDateChanged(object sender, EventArgs e)
		{
			((SpvRecordedVideoDateSelector)Value).SelectedDate = calendar.SelectedDate;
		}
		
		
		
		void calendar_DataChanged(object sender, EventArgs e)
		{
			// DayMonthList is indexed from zero for day 1, so day 15 reads index 14.
			if(((SpvRecordedVideoDateSelector)Value).SelectedMonthData!=null)
			{
				//Color each day by data;
				bool[] DayMonthList = ((SpvRecordedVideoDateSelector)Value).SelectedMonthData.DayMonthList;
				
				DateTime CurrentDateTime = ((SpvRecordedVideoDateSelector)Value).SelectedDate;
				
				// If the current day has no recordings, the selection jumps to the first recorded
				// day. For example, if it is day 15 and index 2 is the first true entry, AddDays(3
				// - 15) moves it back 12 days to day 3. If no day is true, the date stays as it
				// is.
				if(DayMonthList[(CurrentDateTime.Day	-1)]==false)
				{
					for(int iDay = 0; iDay < DayMonthList.Length; iDay++)
					{
						if(DayMonthList[iDay])
						{
							((SpvRecordedVideoDateSelector)Value).SelectedDate = CurrentDateTime.AddDays((iDay+1)-CurrentDateTime.Day);
							break;
						}
					}
				}
					
				//Colorea los dias con grabaciones
				for(int iDay = 0; iDay < DayMonthList.Length; iDay++)
				{
					if(DayMonthList[iDay])
					{
						// The +1 turns the zero-based index back into a day-of-month number for
						// the calendar.
						calendar.ItColorDay(iDay + 1,_WithVideoColor);
					}
					else
					{
						calendar.ItColorDay(iDay + 1,_DefaultForeColor);
					}
				}
				
				calendar.Invalidate();
			}
		}
		
		/// <summary>
		/// This carries the selector's date into the calendar, the opposite direction to
		/// calendar_SelectedDateChanged.
		/// </summary>
		void calendar_DateTimeChanged(object sender, EventArgs e)
		{
			calendar.SelectedDate = ((SpvRecordedVideoDateSelector)Value).SelectedDate;
		}
		
		
		#endregion
		
		void spvRecordedVideoDateSelector_EnabledChanged(object sender, EventArgs e)
		{
			// The as-cast makes a Value that is not a selector a no-op here. Setting Enabled at
			// the next step also runs OnEnabledChanged.
			SpvRecordedVideoDateSelector spvRecordedVideoDateSelectorObj = (Value as SpvRecordedVideoDateSelector);
			
			if(spvRecordedVideoDateSelectorObj!=null)
			{
				Enabled = spvRecordedVideoDateSelectorObj.Enabled;//Se cambia el enabled al control
				
				Invalidate();
			}
		}

		#endregion



		#region FxContentViewer Members
		
		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				//Desasocia los eventos del control antes de establecer el valor
				SpvRecordedVideoDateSelector spvRecordedVideoDateSelectorObj = (base.Value as SpvRecordedVideoDateSelector);
				
				// Detaching before base.Value changes means the old selector can no longer call
				// handlers that would cast the new Value.
				if(spvRecordedVideoDateSelectorObj != null)
				{
					calendar.SelectedDateChanged -=new EventHandler(	calendar_SelectedDateChanged);
					
					spvRecordedVideoDateSelectorObj.SelectedMonthDataChanged -= new EventHandler(calendar_DataChanged);
					spvRecordedVideoDateSelectorObj.SelectedDateChanged -=new EventHandler(	calendar_DateTimeChanged);
					spvRecordedVideoDateSelectorObj.EnabledChanged-=new EventHandler(spvRecordedVideoDateSelector_EnabledChanged);
				}
				
				// Handlers are attached only after the new value is stored, because each handler
				// reads Value.
				base.Value = value;
				
				//Asocia los eventos del control despues de establecer el valor
				spvRecordedVideoDateSelectorObj = (value as SpvRecordedVideoDateSelector);
				if(spvRecordedVideoDateSelectorObj != null)
				{
					calendar.SelectedDateChanged +=new EventHandler(	calendar_SelectedDateChanged);
					
					spvRecordedVideoDateSelectorObj.SelectedMonthDataChanged += new EventHandler(calendar_DataChanged);
					spvRecordedVideoDateSelectorObj.SelectedDateChanged +=new EventHandler(	calendar_DateTimeChanged);
					spvRecordedVideoDateSelectorObj.EnabledChanged+=new EventHandler(spvRecordedVideoDateSelector_EnabledChanged);					
				}
			}
		}

		/// <summary>
		/// Together with MinWidth, this tells the framework the smallest size at which the calendar
		/// and button row fit.
		/// </summary>
		public override int MinHeight
		{
			get
			{
				//Minimo recomendado para hacerlo visible
				return 159;
			}
		}

		public override int MinWidth
		{
			get
			{
				return 219;
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{
				return FxWidthStyle.FillStyle;
			}
		}

		public override FxHeightStyle HeightStyle
		{
			get
			{
				return FxHeightStyle.FillStyle;
			}
		}
		#endregion
		
		public void LoadImageButtons()
		{
			string ImagesDirectory = "\\Images\\";
			
			// The strip holds one row per button, and each frame is the button size plus 2 pixels.
			// With 22x16 buttons a frame is 24x18, and four frames make a row of 96x18.
			using (Image ItemImage = new Bitmap(FxFramework.Framework.GetResourceStream(Assembly.GetExecutingAssembly(),"CymeNix.Supervisor.WinUI.ContentViewers.Images","SpvArrowsCommands.png", ImagesDirectory, false)))
			{
				int ItemImageWidth = lastSequence.Width+2;
				int ItemImageHeight = lastSequence.Height+2;
				
				Rectangle SourceRectangle = new Rectangle(0, 0, (lastSequence.Width + 2) * 4, lastSequence.Height + 2);
				
				lastSequence.Image = new Bitmap((ItemImageWidth) * 4, ItemImageHeight);
				using (Graphics ItemGraphics = Graphics.FromImage(lastSequence.Image))
				{
					// The source starts at y = 0, so lastSequence takes the strip's top row.
					// SourceRectangle is actually the destination area in the new bitmap.
					ItemGraphics.DrawImage(ItemImage, SourceRectangle, 0, 0, (ItemImageWidth) * 4, ItemImageHeight, GraphicsUnit.Pixel);
				}
				
				firstSequence.Image = new Bitmap((ItemImageWidth) * 4, ItemImageHeight);
				using (Graphics ItemGraphics = Graphics.FromImage(firstSequence.Image))
				{
					// The source starts at y = ItemImageHeight, so firstSequence takes the second
					// row of the strip.
					ItemGraphics.DrawImage(ItemImage, SourceRectangle, 0, ItemImageHeight, (ItemImageWidth) * 4, ItemImageHeight, GraphicsUnit.Pixel);
				}
			}
			
			lastSequence.StateOffset = new Size(0,0);
			lastSequence.ImageOffset = new Point(1,1);
			// Spacing equals one frame's size in the strips built above.
			lastSequence.Spacing = new Size(lastSequence.Width+2, lastSequence.Height+2);
			
			firstSequence.StateOffset = new Size(0,0);
			firstSequence.ImageOffset = new Point(1,1);
			firstSequence.Spacing = new Size(firstSequence.Width+2, firstSequence.Height+2);			
		}

		#region Image buttons event handlers

		private void firstSequence_Click(object sender, EventArgs e)
		{
			((SpvRecordedVideoDateSelector)Value).FireGotoStartPointEvent();
		}
		private void lastSequence_Click(object sender, EventArgs e)
		{
			((SpvRecordedVideoDateSelector)Value).FireGotoEndPointEvent();
		}

		#endregion

		/// <summary>
		/// The skin decides the back colour for the enabled or disabled state, and the control is
		/// repainted so OnPaint redraws with the matching style.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e)
		{
			//El cambio de color de fondo
			BackColor = FxViewer.Skin.GetBackColor(Enabled?FxControlStyles.Enabled:FxControlStyles.Disabled);
			Invalidate();
			
			base.OnEnabledChanged(e);
		}

		 
		protected override void OnResize(EventArgs e)
		{   
			// Layout is skipped while the control has no area. At a size of 219x159, the buttons
			// sit at y = 139, at x = 3 and x = 194. The labels share the 169 pixels left over as
			// 84 and 85, and the calendar gets 213x136, ending where the buttons begin.
			if( DisplayRectangle.Width > 0   && DisplayRectangle.Height > 0   )
			{
				//Posiciona inferiormente las imagenes bajo el calendario
				firstSequence.Location = new Point( 3, ClientRectangle.Height - firstSequence.Height - 3 - 1);
				lastSequence.Location = new Point( ClientRectangle.Width - lastSequence.Width - 3, ClientRectangle.Height - lastSequence.Height - 3 - 1);
				
				// Any odd pixel goes to the last label, which takes whatever the first label's
				// half leaves over.
				int FirstLabelWidth = ClientRectangle.Width - 6 - firstSequence.Width - lastSequence.Width;
				firstSequenceLabel.Bounds = new Rectangle(firstSequence.Right,ClientRectangle.Height - firstSequence.Height - 3 - 1,FirstLabelWidth/2,firstSequence.Height);
				lastSequenceLabel.Bounds = new Rectangle(firstSequenceLabel.Right,ClientRectangle.Height - firstSequence.Height - 3 - 1,FirstLabelWidth - firstSequenceLabel.Width,firstSequence.Height);
				
				
				calendar.Bounds = new Rectangle(3, 3, ClientRectangle.Width - 6, ClientRectangle.Height - firstSequence.Height - 6 - 1);
			}
			
			
			base.OnResize(e);
		}

		/// <summary>
		/// The same Enabled-based style picks both the background brush and the border piece.
		/// Calling base.OnPaint last lets Paint subscribers draw on top.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			FxControlStyles ControlStyle = Enabled?FxControlStyles.Enabled:FxControlStyles.Disabled;
			
			FxSkin.FxStyleInformation StyleInformation =  FxViewer.Skin.GetStyleInformation(ControlStyle);
			e.Graphics.FillRectangle(StyleInformation.GetBackgroundBrush(), DisplayRectangle);
			
			//Dibuja el rectangulo exterior de color gris
			FxViewer.Skin.DrawButtonPiece(e.Graphics, ControlStyle, DisplayRectangle, DisplayRectangle, new Size(3, 3), false, null);
			
			
			
			base.OnPaint(e);
		}

		#region CommandControl Translate
		/// <summary>
		/// base.Translate runs first. Then the two label texts are looked up by localization key,
		/// so they follow the current language whenever Translate is called.
		/// </summary>
		public override void Translate()
		{
			base.Translate();
			
			firstSequenceLabel.Text = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralFirstSequenceLabel");
			lastSequenceLabel.Text = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralLastSequenceLabel");
		}
		#endregion



	}
}
