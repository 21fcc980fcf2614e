using System;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.Reflection;

using CymeNix.Supervisor;
using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.Events;

namespace CymeNix.Supervisor.WinUI
{
	/// <summary>
	/// Summary description for SpvRecordedVideoTimeSelectorContentViewer.
	/// </summary>
	public class SpvRecordedVideoTimeSelectorContentViewer : FxContentViewer
	{
		#region fields

		/// <summary>
		/// Defines an inital throws among picturebox control.
		/// </summary>
		private const int initalLabelsTop = 4;
		/// <summary>
		/// Defines the height for the rectangles data.
		/// </summary>
		private const int rectangleHeight = 12;
		/// <summary>
		/// Defines the no used pixels among rectangles.
		/// </summary>
		private const int noUsedRectPixels = 30;
		/// <summary>
		/// Defines the witdh to the drag picture control as Integer.
		/// </summary>
		public const int dragPictWidth = 30;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		/// <summary>
		/// Gets or sets a value reproduced zoom entity change between this zoom in and zoom out.
		/// </summary>
		private System.Windows.Forms.PictureBox zoomButton;
		/// <summary>
		/// Gets or sets a value reproduced drag control for the class RecordedVideoFragment.dll.
		/// </summary>
		private SpvRecordedVideoTimeSelectorContentViewer.FxDragControl dragPic;
		/// <summary>
		/// Gets or sets a value wich represents the bitmap as rendered image.
		/// </summary>
		private Bitmap backgroundBitmap;
		/// <summary>
		/// Stored resources for the zoomout button image.
		/// </summary>
		private Bitmap zoomInBitmap;
		/// <summary>
		/// Stored resources for the zoomin button image.
		/// </summary>
		private Bitmap zoomOutBitmap;
		/// <summary>
		/// Gets or sets a value wich represents the camera name.
		/// </summary>
		private FxLabel lblCamName;
		/// <summary>
		/// Gets or sets a value corresponded to the label alarm event.
		/// </summary>
		private FxLabel lblAlarm;
		/// <summary>
		/// Gets or sets a value corresponded to the label timelaps.
		/// </summary>
		private FxLabel lblTimeLaps;
		/// <summary>
		/// Gets or sets a value corresponded to the label event record type.
		/// </summary>
		private FxLabel lblEvent;
		/// <summary>
		/// Gets or sets a value corresponded to the arrow left button.
		/// </summary>
		private FxImageButton btnLeft;
		/// <summary>
		/// Gets or sets a value corresponded to the arrow right button.
		/// </summary>
		private FxImageButton btnRight;
		/// <summary>
		/// Gets or sets a value that represents the selected day on current mode zoom.
		/// </summary>
		private FxLabel lblDate;
		/// <summary>
		/// Gets or sets a value corresponded to the label of the selected time.
		/// </summary>
		private FxLabel lblTime;
		/// <summary>
		/// Gets or sets a value corresponded to the label of the selected hour.
		/// </summary>
		private FxLabel lblHour;
		/// <summary>
		/// Defines the start of the rectangles.
		/// </summary>
		private int rectanglesStartX;
		/// <summary>
		/// Defines the selected time in date format.
		/// </summary>
		private DateTime selectedTime;
		/// <summary>
		/// Defines the width to the rectangle wich reproduces rec data.
		/// </summary>
		public int rectangleWidth = 480;
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the viewer.
		/// </summary>
		public SpvRecordedVideoTimeSelectorContentViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			LoadImageButtons();

			// Controls initialization.
			// Bitmap backGround.
			this.backgroundBitmap = new Bitmap(this.DisplayRectangle.Width, this.DisplayRectangle.Height);
			this.BackgroundImage = this.backgroundBitmap;
			// ZoomIn/ZoomOut 
			string pces = @"\Images\";
			this.zoomInBitmap = new Bitmap(FxFramework.Framework.GetResourceStream(System.Reflection.Assembly.GetExecutingAssembly(),
				"CymeNix.Supervisor.WinUI.ContentViewers.Images", @"zoomin.png", pces, false));
			this.zoomOutBitmap = new Bitmap(FxFramework.Framework.GetResourceStream(System.Reflection.Assembly.GetExecutingAssembly(),
				"CymeNix.Supervisor.WinUI.ContentViewers.Images", @"zoomout.png", pces, false));
			this.zoomButton.Size = zoomInBitmap.Size;
			this.zoomButton.Image = zoomInBitmap;

			this.btnLeft.ForeColor = this.BackColor;
			this.btnRight.ForeColor = this.BackColor;
		}

		#endregion 

		#region methods

		/// <summary>
		/// Releases the resources used by the viewer.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(backgroundBitmap != null)
				{
					backgroundBitmap.Dispose();
				}
				if(zoomInBitmap!=null)
				{
					zoomInBitmap.Dispose();
				}
				if(zoomOutBitmap!=null)
				{
					zoomOutBitmap.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Gets or sets the value represented by the viewer.
		/// </summary>
		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// remove events
				SpvRecordedVideoTimeSelector v = base.Value as SpvRecordedVideoTimeSelector;
				if (v != null)
				{
					v.SelectedTimeChanged -= new EventHandler(date_SelectedValueChanged);
					v.SelectedDayDataChanged -= new EventHandler(data_SelectedValueChanged);
					v.SelectedZoomChanged -= new EventHandler(zoom_SelectedValueChanged);
					v.SelectedCameraChanged -= new EventHandler(camera_SelectedValueChanged);
					v.ViewCameraChanged -= new EventHandler(spvRecordedVideoTimeSelector_ViewCameraChanged);
					v.PositionTimeChanged-=new EventHandler(position_PositionTimeChanged);
					v.VMDRecordedVideoDataVisibleChanged-=new EventHandler(spvRecordedVideoTimeSelector_VMDRecordedVideoDataVisibleChangeChanged);
					v.VMDRecordedVideoChanged -= new EventHandler(spvRecordedVideoTimeSelector_VMDRecordedVideoChanged);
					v.EnabledChanged-=new EventHandler(spvRecordedVideoTimeSelector_EnabledChanged);
					this.dragPic.MouseClickOn -= new MouseEventHandler(dragPic_MouseClickOn);
					this.dragPic.MouseMoved -= new MouseEventHandler(dragPic_MouseMoved);

					v = null;
				}

				base.Value = value;

				// add events
				v = value as SpvRecordedVideoTimeSelector;
				if (v != null)
				{
					this.PaintAll();

					v.SelectedTimeChanged += new EventHandler(date_SelectedValueChanged);
					v.SelectedDayDataChanged += new EventHandler(data_SelectedValueChanged);
					v.SelectedZoomChanged += new EventHandler(zoom_SelectedValueChanged);
					v.SelectedCameraChanged += new EventHandler(camera_SelectedValueChanged);
					v.ViewCameraChanged += new EventHandler(spvRecordedVideoTimeSelector_ViewCameraChanged);
					v.PositionTimeChanged+=new EventHandler(position_PositionTimeChanged);
					v.VMDRecordedVideoDataVisibleChanged+=new EventHandler(spvRecordedVideoTimeSelector_VMDRecordedVideoDataVisibleChangeChanged);
					v.VMDRecordedVideoChanged += new EventHandler(spvRecordedVideoTimeSelector_VMDRecordedVideoChanged);
					v.EnabledChanged+=new EventHandler(spvRecordedVideoTimeSelector_EnabledChanged);
					this.dragPic.MouseClickOn += new MouseEventHandler(dragPic_MouseClickOn);
					this.dragPic.MouseMoved += new MouseEventHandler(dragPic_MouseMoved);

					v.SelectedZoom = ZoomType.Day;
				}
			}
		}

		#region ViewerConfig

		/// <summary>
		/// Gets a value indicating the minimum allowed height for full rendering data.
		/// </summary>
		public override int MinHeight
		{
			get
			{
				return 102;
			}
		}
        
		/// <summary>
		/// Gets a value indicating the minimum allowed width for full rendering data.
		/// </summary>
		public override int MinWidth
		{
			get
			{
				return 105;
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates how this viewer expands horizontally.
		/// </summary>
		public override FxWidthStyle WidthStyle
		{
			get
			{
				return FxWidthStyle.Fill;
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates how this viewer expands vertically.
		/// </summary>
		public override FxHeightStyle HeightStyle
		{
			get
			{
				return FxHeightStyle.Fixed;
			}
		}

		#endregion // ViewerConfig

		#region componentsMethods

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.zoomButton = new System.Windows.Forms.PictureBox();
			this.dragPic = new SpvRecordedVideoTimeSelectorContentViewer.FxDragControl();
			this.lblCamName = new FxLabel();
			this.lblAlarm = new FxLabel();
			this.lblTimeLaps = new FxLabel();
			this.lblEvent = new FxLabel();
			this.btnLeft = new FxImageButton();
			this.btnRight = new FxImageButton();
			this.lblDate = new FxLabel();
			this.lblTime = new FxLabel();
			this.lblHour = new FxLabel();
			this.SuspendLayout();
			// 
			// zoomButton
			// 
			this.zoomButton.Location = new System.Drawing.Point(680, 8);
			this.zoomButton.Name = "zoomButton";
			this.zoomButton.Size = new System.Drawing.Size(40, 32);
			this.zoomButton.TabIndex = 0;
			this.zoomButton.Click += new EventHandler(zoomButton_Click);
			// 
			// dragPic
			// 
			this.dragPic.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.dragPic.Location = new System.Drawing.Point(0, 0);
			this.dragPic.Name = "dragPic";
			this.dragPic.Size = new System.Drawing.Size(40, 32);
			this.dragPic.TabIndex = 0;
			this.dragPic.MouseUp += new MouseEventHandler(dragPic_MouseUp);
			this.dragPic.MouseMoved += new MouseEventHandler(dragPic_MouseMoved);
			// 
			// lblCamName
			// 
			this.lblCamName.AutoSize = true;
			this.lblCamName.Location = new System.Drawing.Point(16, 8);
			this.lblCamName.Name = "lblCamName";
			this.lblCamName.Size = new System.Drawing.Size(76, 16);
			this.lblCamName.TabIndex = 5;
			this.lblCamName.Text = "";
			// 
			// lblAlarm
			// 
			this.lblAlarm.AutoSize = true;
			this.lblAlarm.Location = new System.Drawing.Point(10, 48);
			this.lblAlarm.Name = "lblAlarm";
			this.lblAlarm.Size = new System.Drawing.Size(39, 16);
			this.lblAlarm.TabIndex = 6;
			this.lblAlarm.Text = "alarma";
			// 
			// lblEvent
			// 
			this.lblEvent.AutoSize = true;
			this.lblEvent.Location = new System.Drawing.Point(10, 63);
			this.lblEvent.Name = "lblEvent";
			this.lblEvent.Size = new System.Drawing.Size(38, 16);
			this.lblEvent.TabIndex = 7;
			this.lblEvent.Text = "evento";
			// 
			// lblTimeLaps
			// 
			this.lblTimeLaps.AutoSize = true;
			this.lblTimeLaps.Location = new System.Drawing.Point(10, 78);
			this.lblTimeLaps.Name = "lblTimeLaps";
			this.lblTimeLaps.Size = new System.Drawing.Size(50, 16);
			this.lblTimeLaps.TabIndex = 7;
			this.lblTimeLaps.Text = "time-laps";
			// 
			// btnLeft
			// 
			this.btnLeft.Location = new System.Drawing.Point(328, 8);
			this.btnLeft.Name = "btnLeft";
			this.btnLeft.Size = new System.Drawing.Size(22, 16);
			this.btnLeft.TabIndex = 8;
			this.btnLeft.Click += new EventHandler(btnLeft_Click);
			// 
			// btnRight
			// 
			this.btnRight.Location = new System.Drawing.Point(376, 8);
			this.btnRight.Name = "btnRight";
			this.btnRight.Size = new System.Drawing.Size(22, 16);
			this.btnRight.TabIndex = 9;
			this.btnRight.Click += new EventHandler(btnRight_Click);
			// 
			// lblDate
			// 
			this.lblDate.AutoSize = true;
			this.lblDate.Location = new System.Drawing.Point(200, 16);
			this.lblDate.Name = "lblDate";
			this.lblDate.Size = new System.Drawing.Size(68, 16);
			this.lblDate.TabIndex = 10;
			this.lblDate.Text = "01-ene-2001";
			this.lblDate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblTime
			// 
			this.lblTime.AutoSize = true;
			this.lblTime.Location = new System.Drawing.Point(200, 40);
			this.lblTime.Name = "lblTime";
			this.lblTime.Size = new System.Drawing.Size(48, 16);
			this.lblTime.TabIndex = 11;
			this.lblTime.Text = "00:00:00";
			this.lblTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblHour
			// 
			this.lblHour.AutoSize = true;
			this.lblHour.Location = new System.Drawing.Point(200, 64);
			this.lblHour.Name = "lblHour";
			this.lblHour.Size = new System.Drawing.Size(26, 16);
			this.lblHour.TabIndex = 12;
			this.lblHour.Text = "23 h";
			this.lblHour.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// SpvRecordedVideoTimeSelectorContentViewer
			// 
			this.Controls.Add(this.dragPic);
			this.Controls.Add(this.lblHour);
			this.Controls.Add(this.lblTime);
			this.Controls.Add(this.lblDate);
			this.Controls.Add(this.btnRight);
			this.Controls.Add(this.btnLeft);
			this.Controls.Add(this.lblTimeLaps);
			this.Controls.Add(this.lblAlarm);
			this.Controls.Add(this.lblCamName);
			this.Controls.Add(this.zoomButton);
			this.Controls.Add(this.lblEvent);
			this.ForeColor = System.Drawing.Color.White;
			this.Name = "SpvRecordedVideoTimeSelectorContentViewer";
			this.Size = new System.Drawing.Size(768, 128);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SpvRecordedVideoTimeSelectorContentViewer_MouseUp);
			this.ResumeLayout(false);

		}

#region dragPictureBoxEvents

		/// <summary>
		/// Performs this when mouse up.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void dragPic_MouseUp(object sender, MouseEventArgs e)
		{
			CalculateSelectedTime(new Point(e.X, e.Y), true);
		}
        
		/// <summary>
		/// Performs this when mouse click on
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void dragPic_MouseClickOn(object sender, MouseEventArgs e)
		{
			CalculateSelectedTime(new Point(e.X, e.Y + this.lblAlarm.Bounds.Y), false);
		}
        
		/// <summary>
		/// Performs this when relocate the drag picture box.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void dragPic_MouseMoved(object sender, MouseEventArgs e)
		{
			Point loc = new Point(e.X, e.Y + this.lblAlarm.Bounds.Y);
			string time = "";
			int hour = 0;
			int minutes = 0;
			int seconds = 0;

			loc.X = loc.X - rectanglesStartX - dragPictWidth/2;
			SpvRecordedVideoTimeSelector smv = this.Value as SpvRecordedVideoTimeSelector;
			switch (smv.SelectedZoom)
			{
				case ZoomType.Day :
					int noMinutes = loc.X*1440/rectangleWidth;
					hour = noMinutes / 60;
					minutes = noMinutes - ((noMinutes / 60) * 60);
					seconds = 0;
					time = hour.ToString("00") + 
						CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator + 
						minutes.ToString("00") + 
						CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator + 
						seconds.ToString("00");
					break;
				case ZoomType.Hour :
					hour = smv.SelectedTime.Hour;
					double minutesDouble = loc.X * 60.0 / rectangleWidth;
					minutes = (int)minutesDouble;
					minutesDouble -=  (double)minutes;
					seconds = (int)(minutesDouble*60D);
					time = minutes.ToString("00") + CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator + seconds.ToString("00");
					break;
			}
			this.lblTime.Text = time;
		}
        
		/// <summary>
		/// Gets the parameters for drag pic.
		/// </summary>
		private void CalculateDragPicValues()
		{
			this.dragPic.Location = new Point(dragPic.Location.X, this.lblAlarm.Bounds.Y);
			this.dragPic.minX = this.rectanglesStartX;
			this.dragPic.maxX = this.rectanglesStartX + this.rectangleWidth - 1;

			this.dragPic.Rect1Top = 0;
			this.dragPic.Rect2Top = this.lblEvent.Bounds.Y - this.lblAlarm.Bounds.Y;
			this.dragPic.Rect3Top = this.lblTimeLaps.Bounds.Y - this.lblAlarm.Bounds.Y;

			this.dragPic.Size = new Size(dragPictWidth, this.lblTimeLaps.Bounds.Y+rectangleHeight-this.lblAlarm.Bounds.Y);
			this.dragPic.BringToFront();
			this.dragPic.Initialized = true;

			this.PaintDragPic(((SpvRecordedVideoTimeSelector)this.Value).SelectedTime);
		}
        
		/// <summary>
		/// Performs the rebpaint dragPic in depending at time values.
		/// </summary>
		/// <param name="selTime"></param>
		private void PaintDragPic(DateTime selTime)
		{
			int noMinutes = 0;
			double xDragPos = 0;
			double minutePixelWidth = 0;
			
			switch (((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom)
			{
				case ZoomType.Day :
					noMinutes = 1440;
					minutePixelWidth = (double)this.rectangleWidth/(double)noMinutes;
					xDragPos = (minutePixelWidth * ((double)selTime.Minute + ((double)selTime.Hour * 60D)));
					break;
				case ZoomType.Hour :
					noMinutes = 60;
					minutePixelWidth = (double)this.rectangleWidth/(double)noMinutes;
					xDragPos = minutePixelWidth * (double)selTime.Minute;
					break;
			}
			int newXPos = (int)xDragPos;
			newXPos = newXPos + this.rectanglesStartX + dragPictWidth/2;
			if (selTime.Second > 0)
			{
				double secondPixelWidth = minutePixelWidth/60;
				newXPos += (int)(secondPixelWidth * (double)selTime.Second);
			}

			newXPos -= dragPictWidth/2;

			Point newDragPicPos = new Point(newXPos, this.dragPic.Location.Y);

			if (this.dragPic.Location != newDragPicPos)
				this.dragPic.Location = newDragPicPos;
		}
        
#endregion // dragPicturebox events

		/// <summary>
		/// Performs this when press on the zoom picturebox.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void zoomButton_Click(object sender, EventArgs e)
		{
			if (((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom == ZoomType.Hour)
			{
				((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom = ZoomType.Day;
				this.zoomButton.Image = this.zoomInBitmap;
			}
			else
			{
				((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom = ZoomType.Hour;
				this.zoomButton.Image = this.zoomOutBitmap;
			}
		}

		/// <summary>
		/// Paint a rectangle of the type indicated, between initMinute and endMinute.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="zone"></param>
		/// <param name="initMinute"></param>
		/// <param name="endMinute"></param>
		private void PaintRectangle(
			Graphics g, 
			SpvRecordedVideoType zone, 
			int initMinute, 
			int endMinute, 
			int numMinutes)
		{
			double pixelInitPos = ((double)this.rectangleWidth/(double)numMinutes)*initMinute;
			int initPos = (int)pixelInitPos;
			initPos = initPos + this.rectanglesStartX + dragPictWidth/2;
			double pixelEndPos = ((double)this.rectangleWidth/(double)numMinutes)*endMinute;
			int endPos = (int)pixelEndPos;
			endPos = endPos + this.rectanglesStartX + dragPictWidth/2;
			int width = endPos-initPos;
			if (width == 0)
				width = Math.Max(1, (int)Math.Round((double)((double)this.rectangleWidth/(double)numMinutes),  0)); ;

			if ((int)zone != ((int)SpvRecordedVideoType.None) && (int)(zone & SpvRecordedVideoType.Alarm) == (int)SpvRecordedVideoType.Alarm)
				g.FillRectangle(FxViewer.Skin.GetStyleInformation(FxControlStyles.SpvRecordedVideoAlarmTrackButton).GetBackgroundBrush(), initPos, this.lblAlarm.Bounds.Y, width, rectangleHeight);
			if ((int)zone != ((int)SpvRecordedVideoType.None) && (int)(zone & SpvRecordedVideoType.Event) == (int)SpvRecordedVideoType.Event)
				g.FillRectangle(FxViewer.Skin.GetStyleInformation(FxControlStyles.SpvRecordedVideoEventTrackButton).GetBackgroundBrush(), initPos, this.lblEvent.Bounds.Y, width, rectangleHeight);
			if ((int)zone != ((int)SpvRecordedVideoType.None) && (int)(zone & SpvRecordedVideoType.TimeLaps) == (int)SpvRecordedVideoType.TimeLaps)
				g.FillRectangle(FxViewer.Skin.GetStyleInformation(FxControlStyles.SpvRecordedVideoTimeLapsTrackButton).GetBackgroundBrush(), initPos, this.lblTimeLaps.Bounds.Y, width, rectangleHeight);
			if ((int)zone != ((int)SpvRecordedVideoType.None) && (int)(zone & SpvRecordedVideoType.VMD) == (int)SpvRecordedVideoType.VMD)
				g.FillRectangle(FxViewer.Skin.GetStyleInformation(FxControlStyles.SpvRecordedVideoVMDTrackButton).GetBackgroundBrush(), initPos, this.lblTimeLaps.Bounds.Y, width, rectangleHeight);
		}

		/// <summary>
		/// Performs this when paint control if relocate the days in arrow buttons.
		/// </summary>
		/// <param name="g"></param>
		private void PaintData(Graphics g)
		{
			//miraLas horas del video
			int theCameraId = 0;
			SpvRecordedVideoTimeSelector smv = this.Value as SpvRecordedVideoTimeSelector;
			int histborder = 0;
			int border = 0;
			int fin = 0;

			DateTime selectedTime = smv.SelectedTime;
			if (smv.SelectedDayData != null && smv.ViewCamera != null)
				for (int i = 0; i < smv.SelectedDayData.CameraId.Length; i++)
					if(smv.ViewCamera.Equals(smv.SelectedDayData.CameraId[i]))
					{
						theCameraId=i;
						break;
					}

			if(smv.SelectedDayData != null)
			{
				SpvRecordedVideoType recordedVideoType; 
				SpvRecordedVideoDayData dayData = smv.SelectedDayData;
				if(dayData.DayVideoData == null || dayData.DayVideoData.GetLength(0)< theCameraId+1)
					return;
				switch(smv.SelectedZoom)
				{
					case ZoomType.Day :
						//miraLas horas del video
						//Calculo el principio del video grabado en este dia
						for (int i=0; i < 1440; i++)
						{
							border=0;
							recordedVideoType=dayData.DayVideoData[theCameraId, i];

							//Busco donde labora el video
							border=i+1;
							for (; border < 1440; border++)
							{
								if ( dayData.DayVideoData[theCameraId, border] != recordedVideoType)
								{
									PaintRectangle(g, recordedVideoType, i, border, 1440);
									recordedVideoType = dayData.DayVideoData[theCameraId, border];
									i = border - 1;
									border = 0;
									break;
								}
							}
							if (border >= 1440)
							{
								PaintRectangle(g,recordedVideoType, i, border, 1440);
								break;
							}
						}
						//Deteccion de movimiento
						if(smv.VMDRecordedVideoDataVisible && smv.VMDRecordedVideo != null && smv.VMDRecordedVideo.VMDRecordedVideoData != null && smv.VMDRecordedVideo.VMDRecordedVideoData.Length > 0 && smv.VMDRecordedVideo.VMDRecordedVideoData[0].BeginDateTime.Day == selectedTime.Day && smv.VMDRecordedVideo.VMDRecordedVideoData[0].BeginDateTime.Month == selectedTime.Month && smv.VMDRecordedVideo.VMDRecordedVideoData[0].BeginDateTime.Year == selectedTime.Year)
						{
							//Almaceno el principio y el final del dato de Deteccion de movimiento
							histborder=smv.VMDRecordedVideo.VMDRecordedVideoData[0].BeginDateTime.Hour*60; histborder+=smv.VMDRecordedVideo.VMDRecordedVideoData[0].BeginDateTime.Minute;
							fin=smv.VMDRecordedVideo.VMDRecordedVideoData[0].EndDateTime.Hour*60; fin+=smv.VMDRecordedVideo.VMDRecordedVideoData[0].EndDateTime.Minute;
							for (int i = 0; i < smv.VMDRecordedVideo.VMDRecordedVideoData.Length; i++)
							{
								border=smv.VMDRecordedVideo.VMDRecordedVideoData[i].BeginDateTime.Hour*60; border+=smv.VMDRecordedVideo.VMDRecordedVideoData[i].BeginDateTime.Minute;
								if (border > fin)
								{
									if (fin < 1440)
										fin++;
									
									this.PaintRectangle(g, SpvRecordedVideoType.VMD, histborder, fin, 1440);
									//Si comienza en un sitio mas aprtado guardo los valores
									histborder=smv.VMDRecordedVideo.VMDRecordedVideoData[i].BeginDateTime.Hour*60; histborder+=smv.VMDRecordedVideo.VMDRecordedVideoData[i].BeginDateTime.Minute;
								}
								fin=smv.VMDRecordedVideo.VMDRecordedVideoData[i].EndDateTime.Hour*60; fin+=smv.VMDRecordedVideo.VMDRecordedVideoData[i].EndDateTime.Minute;
							}
							if (fin < 1440)
								fin++;
							this.PaintRectangle(g, SpvRecordedVideoType.VMD, histborder, fin, 1440);
						}
						break;
					case ZoomType.Hour :
						//miraLas minutos del video
						//Calculo el principio del video grabado en esta hora
						for (int i = selectedTime.Hour * 60; i < ((selectedTime.Hour*60)+60); i++)
						{
							border=0;
							recordedVideoType=dayData.DayVideoData[theCameraId, i];

							//Busco donde labora el video
							border=i;
							for (; border < ((selectedTime.Hour*60)+60); border++)
							{
								if ( dayData.DayVideoData[theCameraId, border] != recordedVideoType)
								{
									//Si la hora de inicio y de final coinciden es que es el borde
									//De otro modo pongo la siguiente hora
									int borderIni=border;
									if (i%60 == border%60)
										border=60;
									else
										border=border%60;
									if (recordedVideoType != SpvRecordedVideoType.None)
										PaintRectangle(g, recordedVideoType, i%60, border, 60);
									recordedVideoType = dayData.DayVideoData[theCameraId, borderIni];
									i = borderIni - 1;
									border = 0;
									break;
								}
							}
							if (border >= (selectedTime.Hour*60)+60)
							{
								if (border%60 == 0 || border == 0)
									border=60;
								else
									border=border%60;
								PaintRectangle(g,recordedVideoType, i%60, border, 60);
								break;
							}
						}
						//Deteccion de movimiento
						if(smv.VMDRecordedVideoDataVisible && smv.VMDRecordedVideo != null && smv.VMDRecordedVideo.VMDRecordedVideoData != null && smv.VMDRecordedVideo.VMDRecordedVideoData.Length > 0 && smv.VMDRecordedVideo.VMDRecordedVideoData[0].BeginDateTime.Day == selectedTime.Day && smv.VMDRecordedVideo.VMDRecordedVideoData[0].BeginDateTime.Month == selectedTime.Month && smv.VMDRecordedVideo.VMDRecordedVideoData[0].BeginDateTime.Year == selectedTime.Year)
						{
							histborder=-1; fin=-1;
							for (int i = 0; i < smv.VMDRecordedVideo.VMDRecordedVideoData.Length; i++)
							{
								if (smv.VMDRecordedVideo.VMDRecordedVideoData[i].BeginDateTime.Hour == selectedTime.Hour)
								{
									if (histborder==-1)
									{
										histborder=smv.VMDRecordedVideo.VMDRecordedVideoData[i].BeginDateTime.Minute;
										fin=smv.VMDRecordedVideo.VMDRecordedVideoData[i].EndDateTime.Minute;
									}
									border=smv.VMDRecordedVideo.VMDRecordedVideoData[i].BeginDateTime.Minute;
									if (border > fin)
									{
										if (fin < 60)
											fin++;
									
										this.PaintRectangle(g, SpvRecordedVideoType.VMD, histborder, fin, 60);
										//Si comienza en un sitio mas aprtado guardo los valores
										histborder=smv.VMDRecordedVideo.VMDRecordedVideoData[i].BeginDateTime.Minute;
									}
									fin=smv.VMDRecordedVideo.VMDRecordedVideoData[i].EndDateTime.Minute;
								}
							}
							if (histborder != -1)
							{
								if (fin < 60)
									fin++;
								this.PaintRectangle(g, SpvRecordedVideoType.VMD, histborder, fin, 60);
							}
						}
						break;
				}//Zona de los datos
			}//No data
		}

		/// <summary>
		/// Performs this when paint control number labels.
		/// </summary>
		/// <param name="g"></param>
		private void PaintLimitNumbers(Graphics g)
		{
			int numLimit = 0;
			int from = 0;
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				switch (((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom)
				{
					case ZoomType.Day :
						numLimit = 24;
						from = 2;
						break;
					case ZoomType.Hour :
						numLimit = 60;
						from = 5;
						break;
				}

				double pixelWidth = (double)this.rectangleWidth/(double)numLimit;
				for (int i = 0; i < numLimit; i++)
				{
					if ((i % from) == 0)
					{
						double pixelPos = pixelWidth * i;
						int pos = this.rectanglesStartX + (dragPictWidth/2) + (int)pixelPos;
						g.DrawString(i.ToString(), this.Font, FxViewer.Skin.GetBrush(this.ForeColor), new PointF(pos, this.lblAlarm.Bounds.Y-dragPictWidth/2), format);
					}
				}
			}
		}
        
		/// <summary>
		/// Initialize the control data holders.
		/// </summary>
		/// <param name="g"></param>
		private void PaintRectangles(Graphics g)
		{
			// initial rectangles.
			g.FillRectangle(Brushes.Black,rectanglesStartX, this.lblAlarm.Bounds.Y, this.rectangleWidth+ dragPictWidth, rectangleHeight);
			g.FillRectangle(Brushes.Black,rectanglesStartX, this.lblEvent.Bounds.Y, this.rectangleWidth + dragPictWidth, rectangleHeight);
			g.FillRectangle(Brushes.Black,rectanglesStartX, this.lblTimeLaps.Bounds.Y, this.rectangleWidth + dragPictWidth, rectangleHeight);
		}
       
		/// <summary>
		/// Performs the paint background lines with the indicated format.
		/// </summary>
		/// <param name="g"></param>
		private void PaintTimeLines(Graphics g)
		{
			int numEspacios = 0;
			int linesFrom = 0;

			switch (((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom)
			{
				case ZoomType.Day :
					numEspacios = 48;
					linesFrom = 4;
					break;
				case ZoomType.Hour :
					numEspacios = 60;
					linesFrom = 5;
					break;
			}
			double espacio = ((double)rectangleWidth / (double)numEspacios);
			for(int i = 0; i< numEspacios; i++)
			{
				double posI = espacio * i;
				int p1X = dragPictWidth/2 + this.rectanglesStartX + (int)posI;
				int p1XLen;
				if ((i % linesFrom) == 0)
				{
					p1XLen = 6;
				}
				else
				{
					if(((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom == ZoomType.Day && ((i%2) == 0))
						p1XLen = 5;
					else
						p1XLen = 2;
				}
				int p1Y = this.lblAlarm.Bounds.Y - p1XLen;
				g.DrawLine(Pens.Pink, p1X, p1Y, p1X, this.lblTimeLaps.Bounds.Y+rectangleHeight+p1XLen);
			}
		}

		/// <summary>
		/// Performs this when draw a date label.
		/// </summary>
		private void PaintDate()
		{
			DateTimeFormatInfo dtf = CultureInfo.CurrentUICulture.DateTimeFormat;
			string time = ((SpvRecordedVideoTimeSelector)this.Value).SelectedTime.ToString(
				dtf.ShortDatePattern, 
				CultureInfo.CurrentUICulture);
			this.lblDate.Text = time;
		}
        
		/// <summary>
		/// Performs this when paint a time label.
		/// </summary>
		private void PaintTime()
		{
			DateTime selectedTime = ((SpvRecordedVideoTimeSelector)this.Value).SelectedTime;
			string nav;
			ZoomType type = ((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom;
			switch (type)
			{
				case ZoomType.Day: 

					btnLeft.Enabled = btnRight.Enabled = lblDate.Enabled = !((SpvRecordedVideoTimeSelector)this.Value).VMDRecordedVideoDataVisible;
					nav = 
						selectedTime.Hour.ToString("00") + 
						CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator +
						selectedTime.Minute.ToString("00") + 
						CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator +
						selectedTime.Second.ToString("00");
					this.lblTime.Text = nav;
					this.lblHour.Visible = false;
					break;
				case ZoomType.Hour:
					btnLeft.Enabled = btnRight.Enabled = lblDate.Enabled = true;
					nav = selectedTime.Hour.ToString("00") + " h";
					this.lblHour.Text = nav;
					nav = selectedTime.Minute.ToString("00") + ":" + 
						selectedTime.Second.ToString("00");
					this.lblTime.Text = nav;
					this.lblHour.Visible = true;
					break;
			}
		}

		/// <summary>
		/// Performs this when paint view camera name label.
		/// </summary>
		private void PaintCameraName()
		{
			if (((SpvRecordedVideoTimeSelector)this.Value).ViewCamera != null)
			{
				FxDBObject camBase = ((SpvRecordedVideoTimeSelector)this.Value).ViewCamera.GetDBObject();
				this.lblCamName.Text = camBase.Name;
			}
            
			this.lblCamName.Location =new Point(this.rectanglesStartX, initalLabelsTop);
		}
        
		/// <summary>
		/// Performs this when paint static in section labels (Alarm,Evento,Time-Laps)
		/// </summary>
		private void PaintLabel()
		{
			this.lblAlarm.Location = new Point(FxViewer.Separation.Width, this.lblAlarm.Location.Y);
			this.lblEvent.Location=new Point(FxViewer.Separation.Width, this.lblEvent.Location.Y);
			this.lblTimeLaps.Location=new Point(FxViewer.Separation.Width, this.lblTimeLaps.Location.Y);
			// set labels text.
			this.lblAlarm.Text = FxFramework.Framework.Translator.GetLocalizedString(
				FxEnumInfo._GetValueLabel(SpvRecordedVideoType.Alarm));
			this.lblEvent.Text = FxFramework.Framework.Translator.GetLocalizedString(
				FxEnumInfo._GetValueLabel(SpvRecordedVideoType.Event));
			this.lblTimeLaps.Text = FxFramework.Framework.Translator.GetLocalizedString(
				FxEnumInfo._GetValueLabel(SpvRecordedVideoType.TimeLaps));
		}


		/// <summary>
		/// Performs this when calculate rectangles drag start position.
		/// </summary>
		private void RecalculateStarXPosition()
		{
			this.rectanglesStartX = Math.Max(this.lblAlarm.Bounds.X+this.lblAlarm.Width, this.lblEvent.Bounds.X + this.lblEvent.Width);
			this.rectanglesStartX = Math.Max(this.rectanglesStartX, this.lblTimeLaps.Bounds.X + this.lblTimeLaps.Width);
			this.rectanglesStartX += FxViewer.Separation.Width;
		}

		/// <summary>
		/// Performs the relocation of the upper controls.
		/// </summary>
		private void RecalculateUpControlsLocations()
		{
			zoomButton.Location = new Point(rectanglesStartX  + rectangleWidth + dragPictWidth - zoomButton.Width, initalLabelsTop);
			lblDate.Location = new Point((rectanglesStartX + rectangleWidth)/2 - lblDate.Width/2, initalLabelsTop);
			switch (((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom)
			{
				case ZoomType.Day :
					btnLeft.Location = new Point(lblDate.Location.X - btnLeft.Width - FxViewer.Separation.Width, initalLabelsTop);
					btnRight.Location = new Point(lblDate.Location.X + lblDate.Width + FxViewer.Separation.Width, initalLabelsTop);
					lblTime.Location = new Point(zoomButton.Bounds.X - 100, initalLabelsTop);
					break;
				case ZoomType.Hour :
					lblHour.Location = new Point(lblDate.Location.X + lblDate.Width + 50, initalLabelsTop);
					lblTime.Location = new Point(zoomButton.Bounds.X - 100, initalLabelsTop);
					btnLeft.Location = new Point(lblHour.Location.X - btnLeft.Width - FxViewer.Separation.Width, initalLabelsTop);
					btnRight.Location = new Point(lblHour.Location.X + lblHour.Width+ FxViewer.Separation.Width, initalLabelsTop);
					break;
			}
		}
        
		/// <summary>
		/// Performs all background control paints.
		/// </summary>
		private void PaintBackGroundControl()
		{
			using(Graphics g = Graphics.FromImage(this.backgroundBitmap))
			{
				g.FillRectangle(FxViewer.Skin.GetBrush(this.BackColor), this.DisplayRectangle);
				this.PaintTimeLines(g);
				this.PaintLimitNumbers(g);
				//Dibujo elementos en si.
				this.PaintRectangles(g);
				this.PaintData(g);
			}
			this.Invalidate();
		}
        
		/// <summary>
		/// Performs all paint configurations in this control.
		/// </summary>
		private void PaintAll()
		{
			this.PaintLabel();
			this.RecalculateStarXPosition();
			this.CalculateDragPicValues();
			this.PaintDate();
			this.PaintTime();
			this.RecalculateUpControlsLocations();
			this.PaintDragPic(((SpvRecordedVideoTimeSelector)this.Value).SelectedTime);
			this.PaintBackGroundControl();
		}
        
		/// <summary>
		/// Loads the images of the arrow buttons.
		/// </summary>
		private void LoadImageButtons()
		{
			string pces = @"\Images\";
			using (Image bmp = new Bitmap (FxFramework.Framework.GetResourceStream(System.Reflection.Assembly.GetExecutingAssembly(),
						   "CymeNix.Supervisor.WinUI.ContentViewers.Images", @"SpvArrowsCommands.png", pces, false)))
			{
				int imageSingleStateW = btnRight.Width + 2;										// +2 stateOffset;
				int imageSingleStateH = btnRight.Height + 2;
				Rectangle selectiveImageRect = new Rectangle(0, 0, (btnRight.Width + 2) * 4, btnRight.Height + 2);
				btnRight.Image = new Bitmap(imageSingleStateW * 4, imageSingleStateH);
				using (Graphics gr = Graphics.FromImage(btnRight.Image))
				{
					gr.DrawImage (bmp, selectiveImageRect
						, 0, imageSingleStateH * 2
						, imageSingleStateW * 4, imageSingleStateH, GraphicsUnit.Pixel);
				}
				btnLeft.Image = new Bitmap(imageSingleStateW * 4, imageSingleStateH);
				using (Graphics gr = Graphics.FromImage(btnLeft.Image))
				{
					gr.DrawImage (bmp, selectiveImageRect
						, 0, imageSingleStateH * 3
						, imageSingleStateW * 4, imageSingleStateH, GraphicsUnit.Pixel);
				}
			}
			btnRight.StateOffset = new Size(0, 0);
			btnRight.ImageOffset = new Point(1, 1);
			btnRight.Spacing = new System.Drawing.Size(btnRight.Width + 2, btnRight.Height + 2);
			btnLeft.StateOffset = new Size(0, 0);
			btnLeft.ImageOffset = new Point(1, 1);
			btnLeft.Spacing = new System.Drawing.Size(btnLeft.Width + 2, btnLeft.Height + 2);
		}

		/// <summary>
		/// Performs this when press in left arrow button. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnLeft_Click(object sender, EventArgs e)
		{
			DateTime actualTime = ((SpvRecordedVideoTimeSelector)this.Value).SelectedTime;
			switch (((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom)
			{
				case ZoomType.Day :
					((SpvRecordedVideoTimeSelector)this.Value).SelectedTime = actualTime.AddHours(-24.00);
					this.PaintDate();
					break;
				case ZoomType.Hour :
					if(actualTime.Hour > 0)
					{
						((SpvRecordedVideoTimeSelector)this.Value).SelectedTime = actualTime.AddHours(-1.00);
						this.PaintTime();
					}
					break;
			}
		}

		/// <summary>
		/// Performs this when press in right arrow buton.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnRight_Click(object sender, EventArgs e)
		{
			DateTime actualTime = ((SpvRecordedVideoTimeSelector)this.Value).SelectedTime;
			switch (((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom)
			{
				case ZoomType.Day :
					((SpvRecordedVideoTimeSelector)this.Value).SelectedTime = actualTime.AddHours(24.00);
					this.PaintDate();
					break;
				case ZoomType.Hour :
					if(actualTime.Hour < 23)
					{
						((SpvRecordedVideoTimeSelector)this.Value).SelectedTime = actualTime.AddHours(1.00);
						this.PaintTime();
					}
					break;
			}
		}
        
		/// <summary>
		/// Performs this when upgrade enabled value for this control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void spvRecordedVideoTimeSelector_EnabledChanged(object sender, EventArgs e)
		{
			SpvRecordedVideoTimeSelector v = this.Value as SpvRecordedVideoTimeSelector;
			if (v != null)
			{
				this.Enabled = this.dragPic.Enabled = v.Enabled;
			}
		}

		/// <summary>
		/// Performs this when visible value changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void spvRecordedVideoTimeSelector_VMDRecordedVideoDataVisibleChangeChanged(object sender, EventArgs e)
		{
			SpvRecordedVideoTimeSelector v = this.Value as SpvRecordedVideoTimeSelector;
			if (v != null)
			{
				if(((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom == ZoomType.Day)
				{
					//Habilito o no los controles en función a si tiene que verse o no
					btnLeft.Enabled = btnRight.Enabled = lblDate.Enabled = !((SpvRecordedVideoTimeSelector)this.Value).VMDRecordedVideoDataVisible;
				}
				this.PaintBackGroundControl();
			}
		}

		/// <summary>
		/// Performs this when visible value changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void spvRecordedVideoTimeSelector_VMDRecordedVideoChanged(object sender, EventArgs e)
		{
			SpvRecordedVideoTimeSelector v = this.Value as SpvRecordedVideoTimeSelector;
			if (v != null && v.VMDRecordedVideoDataVisible)
			{
				this.PaintBackGroundControl();
			}
		}

		/// <summary>
		/// Performs this when change resize.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			if (!(this.backgroundBitmap == null))
				if (!(this.DisplayRectangle.Width <= 0))
					if (!(this.DisplayRectangle.Height <= 0))
					{
						this.backgroundBitmap.Dispose();
						this.backgroundBitmap = new Bitmap(this.DisplayRectangle.Width, this.DisplayRectangle.Height);
						this.BackgroundImage = this.backgroundBitmap;
                    
						this.RecalculateStarXPosition();
						this.rectangleWidth = this.Width - rectanglesStartX - dragPictWidth -FxViewer.Separation.Width;
						if (!(this.Value == null) && this.Value.GetType() == typeof(SpvRecordedVideoTimeSelector))
							this.PaintAll();
					}
			base.OnResize(e);
		}
        
		/// <summary>
		/// Performs this when upgrade values of the position
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void position_PositionTimeChanged(object sender, EventArgs e)
		{
			this.date_SelectedValueChanged(this, EventArgs.Empty);
		}
        
		/// <summary>
		/// Performs this when upgrade selected date value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void date_SelectedValueChanged(object sender, EventArgs e)
		{
			bool repaint = false;
			DateTime newTime = ((SpvRecordedVideoTimeSelector)this.Value).SelectedTime;
			switch (((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom)
			{
				case ZoomType.Day :
					if(selectedTime.Day != newTime.Day ||
						selectedTime.Month != newTime.Month ||
						selectedTime.Year != newTime.Year)
						repaint = true;
					break;
				case ZoomType.Hour :
					if(selectedTime.Hour != newTime.Hour)
						repaint = true;
					break;
			}
			if(repaint)
			{
				this.PaintBackGroundControl();
			}
			selectedTime = newTime;
			this.PaintDate();
			this.PaintTime();
			this.RecalculateUpControlsLocations();
			this.PaintDragPic(newTime);
		}
        
		/// <summary>
		/// Performs this when upgrade selected day data value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void data_SelectedValueChanged(object sender, EventArgs e)
		{
			this.PaintBackGroundControl();
		}
        
		/// <summary>
		/// Performs this when upgrade selected zoom value. Restaure paint.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void zoom_SelectedValueChanged(object sender, EventArgs e)
		{
			if(this.Value != null && ((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom == ZoomType.Hour)
				this.zoomButton.Image = this.zoomOutBitmap;
			else
				this.zoomButton.Image = this.zoomInBitmap;
			this.PaintBackGroundControl();
			this.PaintDate();
			this.PaintTime();
			this.RecalculateUpControlsLocations();
			this.PaintDragPic(((SpvRecordedVideoTimeSelector)this.Value).SelectedTime);
		}
        
		/// <summary>
		/// Performs this when selected camera changed name (not camera).
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void camera_SelectedValueChanged(object sender, EventArgs e)
		{
			this.PaintCameraName();
			this.PaintBackGroundControl();
			this.PaintDragPic(((SpvRecordedVideoTimeSelector)this.Value).SelectedTime);
		}
        
		/// <summary>
		/// Performs this when changed camera.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void spvRecordedVideoTimeSelector_ViewCameraChanged(object sender, EventArgs e)
		{
			this.PaintCameraName();
			this.PaintBackGroundControl();
			this.PaintDragPic(((SpvRecordedVideoTimeSelector)this.Value).SelectedTime);
		}
        
		/// <summary>
		/// Performs this when click in single point (no drag it).
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SpvRecordedVideoTimeSelectorContentViewer_MouseUp(object sender, MouseEventArgs e)
		{
			this.CalculateSelectedTime(new Point(e.X, e.Y), false);
		}

		/// <summary>
		/// Performs the calculation position to selected value time from indicated pixel reference and calculate if it is
		/// on recorded video position to set in the same time videotype.
		/// </summary>
		/// <param name="selPoint"></param>
		/// <param name="selectAllTypes"></param>
		private void CalculateSelectedTime(Point selPoint, bool selectAllTypes)
		{
			SpvRecordedVideoType type = SpvRecordedVideoType.None;
			if(selectAllTypes)
				type = SpvRecordedVideoType.All;
			else
			{
				Rectangle one = new Rectangle(this.rectanglesStartX + dragPictWidth/2,this.lblAlarm.Bounds.Y,this.rectangleWidth,this.lblEvent.Bounds.Y - this.lblAlarm.Bounds.Y);
				Rectangle two = new Rectangle(this.rectanglesStartX + dragPictWidth/2,this.lblEvent.Bounds.Y,this.rectangleWidth,this.lblTimeLaps.Bounds.Y - this.lblEvent.Bounds.Y);
				Rectangle three = new Rectangle(this.rectanglesStartX + dragPictWidth/2,this.lblTimeLaps.Bounds.Y,this.rectangleWidth,rectangleHeight);
				
				if(one.Contains(selPoint))
					type = SpvRecordedVideoType.Alarm;
				else if(two.Contains(selPoint))
					type = SpvRecordedVideoType.Event;
				else if(three.Contains(selPoint))
					type = SpvRecordedVideoType.TimeLaps;
			}
			if (type != SpvRecordedVideoType.None)
			{
				DateTime date = ((SpvRecordedVideoTimeSelector)this.Value).SelectedTime;
				int hour=0;
				int min=0;
				int sec=0;
				//Calculo de hora
				//Ajusto el valor
				selPoint.X = selPoint.X - this.rectanglesStartX - dragPictWidth/2;
				switch (((SpvRecordedVideoTimeSelector)this.Value).SelectedZoom)
				{
					case ZoomType.Day :
						int noMinutes = selPoint.X * 1440 / rectangleWidth;
						hour = noMinutes / 60;
						min = noMinutes - ((noMinutes / 60) * 60);
						sec = 0;
						break;
					case ZoomType.Hour :
						hour = date.Hour;
						double minutes = selPoint.X * 60.0 / rectangleWidth;
						min = (int)minutes;
						minutes -=  (double)min;
						sec = (int)(minutes*60D);
						break;
				}
				date = new DateTime(date.Year, date.Month, date.Day, hour, min, sec);
				this.PaintDragPic(date);
				((SpvRecordedVideoTimeSelector)this.Value).SelectedVideoType = type;
				((SpvRecordedVideoTimeSelector)this.Value).SelectedTime=date;
			}
		}
#endregion // componentsMethods

#endregion //methods

#region internalDraggPictureBoxClass
		/// <summary>
		/// Defines the draggable time marker control.
		/// </summary>
		internal class FxDragControl : Panel
		{
			private System.Drawing.Bitmap backgroundBitmap;
			private bool dragging = false;
			private bool moving = false;
			private Point startPoint;
			private Size startSize;
			public int minX,maxX;
			/// <summary>
			/// Defines the negative(not painted) first tag Y position. 
			/// </summary>
			private int rect1Top = 0;
			/// <summary>
			/// Defines the negative(not painted) second tag Y position. 
			/// </summary>
			private int rect2Top = 0;
			/// <summary>
			/// Defines the negative(not painted) third tag Y position. 
			/// </summary>
			private int rect3Top = 0;
			/// <summary>
			/// Defines the value indicator as bool if this instance was created correctly.
			/// </summary>
			private bool initialized = false;
			/// <summary>
			/// Defines the custom value for mouse move.
			/// </summary>
			public MouseEventHandler MouseMoved;
			/// <summary>
			/// Defines the custom value for click in single action on current drag control.
			/// </summary>
			public MouseEventHandler MouseClickOn;

			/// <summary>
			/// Gets or sets the Y position to painted tag on negative Y position.
			/// </summary>
			public int Rect1Top
			{
				get
				{
					return rect1Top;
				}
				set
				{
					if (rect1Top != value)
					{
						rect1Top = value;
						this.ChangeBackGround();
					}
				}
			}

			/// <summary>
			/// Gets or sets the Y position to painted tag on negative Y position.
			/// </summary>
			public int Rect2Top
			{
				get
				{
					return rect2Top;
				}
				set
				{
					if (rect2Top != value)
					{
						rect2Top = value;
						this.ChangeBackGround();
					}
				}
			}

		/// <summary>
		/// Gets or sets the Y position to painted tag on negative Y position.
		/// </summary>
		public int Rect3Top
		{
			get{return rect3Top;}
			set
			{
				if(rect3Top != value)
				{
					rect3Top = value;
					this.ChangeBackGround();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicathe wether drag pic has been yet initialized.
		/// </summary>
		public bool Initialized
		{
			get
			{
				return initialized;
			}
			set
			{
				if(initialized != value)
				{
					initialized = value;
					if(initialized)
						this.ChangeBackGround();
				}
			}
		}
        
		/// <summary>
		/// Performs when try to change background color for drag control.
		/// </summary>
		private void ChangeBackGround()
		{
			if(initialized)
			{
				if (this.backgroundBitmap != null)
					this.backgroundBitmap.Dispose();
            
				this.backgroundBitmap = new Bitmap(this.Width, this.Height);
				using (Graphics g = Graphics.FromImage(this.backgroundBitmap))
				{
					g.FillRectangle(Brushes.Transparent, this.DisplayRectangle);
					PaintRectangle(rect1Top, g);
					PaintRectangle(rect2Top, g);
					PaintRectangle(rect3Top, g);
				}
			}
			this.BackgroundImage = backgroundBitmap;
		}

		/// <summary>
		/// Performs the drag action in dependance with the p coordinate parameter.
		/// </summary>
		/// <param name="p"></param>
		private void SetDragValue(Point p)
		{
				Rectangle r = this.ClientRectangle;
				Point pos = new Point(startPoint.X + p.X - startSize.Width, startPoint.Y);
				if (pos.X < 0)
					pos.X = 0;
				if (pos.Y < 0)
					pos.Y = 0;
				if (pos.X < this.minX)
					pos.X = this.minX;
				if (pos.X >= this.maxX)
					pos.X = this.maxX;
				this.Location = pos;
				this.Invalidate(this.DisplayRectangle);
				this.startPoint = pos;
		}
        
		/// <summary>
		/// Performs this when mouse is down.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this.startPoint = this.Location;
				this.startSize = new Size(e.X, e.Y);
				this.Capture = true;
				this.dragging = true;
				this.SetDragValue(new Point(e.X, e.Y));
			}
		}
        
		/// <summary>
		/// Performs this when mouse is moving.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!this.dragging)
				return;

			this.moving = true;
			this.SetDragValue(new Point(e.X, e.Y));

			if (this.MouseMoved != null)
			{
				Point pos = new Point(startPoint.X + e.X - startSize.Width, startPoint.Y);
				if (pos.X < 0)
					pos.X = 0;
				if (pos.Y < 0)
					pos.Y = 0;
				if (pos.X < this.minX)
					pos.X = this.minX;
				if (pos.X >= this.maxX)
					pos.X = this.maxX;
				MouseEventArgs args = new MouseEventArgs(e.Button, e.Clicks, pos.X + dragPictWidth / 2, pos.Y, e.Delta);
				this.MouseMoved(this, args);
			}
		}
        
		/// <summary>
		/// Performs this when mouse up.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
				if (this.dragging)
				{
					Point pos = new Point(startPoint.X + e.X - startSize.Width, startPoint.Y);
					if (pos.X < 0)
						pos.X = 0;
					if (pos.Y < 0)
						pos.Y = 0;
					if (pos.X < this.minX)
						pos.X = this.minX;
					if (pos.X >= this.maxX)
						pos.X = this.maxX;
					this.Location = pos;
					this.Invalidate(this.DisplayRectangle);
					this.Capture = false;
					this.dragging = false;
					if (this.moving)
					{
						MouseEventArgs args = new MouseEventArgs(e.Button, e.Clicks, pos.X + dragPictWidth / 2, pos.Y, e.Delta);

						base.OnMouseUp(args);
						this.moving = false;
					}
					else
					{
						if (this.MouseClickOn != null)
						{
							MouseEventArgs args = new MouseEventArgs(e.Button, e.Clicks, pos.X + e.X, e.Y, e.Delta);
							this.MouseClickOn(this, args);
						}
					}
				}
		}
        
		/// <summary>
		/// Performs this when change resizing.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			this.ChangeBackGround();
			base.OnResize (e);
		}
        
		/// <summary>
		/// Performs the painted rectangles.
		/// </summary>
		/// <param name="top"></param>
		/// <param name="g"></param>
		private void PaintRectangle(int top, Graphics g)
		{
			// Draw Rectangle.
			g.DrawRectangle(Pens.Yellow, 0, top, SpvRecordedVideoTimeSelectorContentViewer.dragPictWidth - 1, rectangleHeight - 1);

			// Draw Triangle.
			Point[] ps = new Point[3];
			int changerAux = 5;

			ps[0] = new Point(SpvRecordedVideoTimeSelectorContentViewer.dragPictWidth / 2, top);
			ps[1] = new Point(SpvRecordedVideoTimeSelectorContentViewer.dragPictWidth / 2 - changerAux, top + changerAux);
			ps[2] = new Point(SpvRecordedVideoTimeSelectorContentViewer.dragPictWidth / 2 + changerAux, top + changerAux);

			g.FillPolygon(Brushes.Yellow, ps);
		}
        
		/// <summary>
		/// Free resources from any instance in .NET automatic garbage collector mechanism.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing) 
		{ 
			if(disposing) 
			{ 
				if (this.backgroundBitmap != null) 
					this.backgroundBitmap.Dispose(); 
			} 
			base.Dispose (disposing); 
		} 

#endregion //DraggPictureBoxClass
	}
	}
}
