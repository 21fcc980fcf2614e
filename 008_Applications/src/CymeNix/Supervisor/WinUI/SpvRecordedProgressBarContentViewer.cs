/*
 * Draws a fixed-size bar for an SpvRecordProgressBar assigned as Value, on top of a background
 * image loaded from an embedded resource. The Value setter moves three event subscriptions from
 * the old bar to the new one. The event-type handler decides which labels are shown and which
 * localizable key the type label carries, while the value and common-data handlers only force a
 * repaint. OnPaint reads the times from the bar. For alarm and event recordings it fills the bar
 * area in two colours split at the alarm time and draws a marker at the current position.
 */
using System;
using System.Drawing;
using System.Resources;
using System.ComponentModel;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.WinUI
{
	/// <summary>
	/// Summary description for SpvRecordedProgressBarContentViewer.
	/// </summary>
    public class SpvRecordedProgressBarContentViewer : FxContentViewer
	{
		private System.Windows.Forms.Label initialTime;
		private System.Windows.Forms.Label endTime;
		/// <summary>
		/// Kept hidden; its bounds (x 56, y 8, 104 by 16) only define where OnPaint draws the bar.
		/// </summary>
		private System.Windows.Forms.PictureBox progressBar;
		private System.Windows.Forms.Label eventType;
		private System.Windows.Forms.Label frecuency;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
       
        public SpvRecordedProgressBarContentViewer()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
            			
			// Replaces the background set from resources in InitializeComponent with the image
			// read through the framework's resource lookup.
			String path = "\\Images\\";
			// Build back image
			BackgroundImage = new Bitmap(FxFramework.Framework.GetResourceStream(System.Reflection.Assembly.GetExecutingAssembly(), "CymeNix.Supervisor.WinUI.ContentViewers.Images", "spvprogressbar.png", path, false));
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
                components.Dispose();
			base.Dispose(disposing);
        }

		#region Código generado por el Diseñador de componentes
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
			ResourceManager resources = new ResourceManager(typeof(SpvRecordedProgressBarContentViewer));
			this.initialTime = new System.Windows.Forms.Label();
			this.endTime = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.PictureBox();
			this.eventType = new System.Windows.Forms.Label();
			this.frecuency = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// initialTime
			// 
			this.initialTime.BackColor = System.Drawing.Color.Transparent;
			this.initialTime.ForeColor = System.Drawing.Color.White;
			this.initialTime.Location = new System.Drawing.Point(8, 8);
			this.initialTime.Name = "initialTime";
			this.initialTime.Size = new System.Drawing.Size(48, 16);
			this.initialTime.Visible = false;
			this.initialTime.TabIndex = 0;
			this.initialTime.Text = "00:00:00";
			// 
			// endTime
			// 
			this.endTime.BackColor = System.Drawing.Color.Transparent;
			this.endTime.ForeColor = System.Drawing.Color.White;
			this.endTime.Location = new System.Drawing.Point(160, 8);
			this.endTime.Name = "endTime";
			this.endTime.Size = new System.Drawing.Size(48, 16);
			this.endTime.Visible = false;
			this.endTime.TabIndex = 1;
			this.endTime.Text = "00:00:00";
			// 
			// progressBar
			// 
			this.progressBar.BackColor = System.Drawing.Color.White;
			this.progressBar.Location = new System.Drawing.Point(56, 8);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(104, 16);
			this.progressBar.TabIndex = 2;
			this.progressBar.TabStop = false;
			this.progressBar.Visible = false;
			// 
			// eventType
			// 
			this.eventType.BackColor = System.Drawing.Color.Transparent;
			this.eventType.ForeColor = System.Drawing.Color.White;
			this.eventType.Location = new System.Drawing.Point(56, 30);
			this.eventType.Name = "eventType";
			this.eventType.Size = new System.Drawing.Size(64, 16);
			this.eventType.Visible = false;
			this.eventType.TabIndex = 3;
			this.eventType.Text = "Time-Lapse";
			// 
			// frecuency
			// 
			this.frecuency.BackColor = System.Drawing.Color.Transparent;
			this.frecuency.ForeColor = System.Drawing.Color.White;
			this.frecuency.Location = new System.Drawing.Point(136, 30);
			this.frecuency.Name = "frecuency";
			this.frecuency.Size = new System.Drawing.Size(45, 16);
			this.frecuency.Visible = false;
			this.frecuency.TabIndex = 4;
			this.frecuency.Text = "4ips";
			// 
			// SpvRecordedProgressBarContentViewer
			// 
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.frecuency);
			this.Controls.Add(this.eventType);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.endTime);
			this.Controls.Add(this.initialTime);
			this.Name = "SpvRecordedProgressBarContentViewer";
			this.Size = new System.Drawing.Size(212, 50);
			this.ResumeLayout(false);

        }
		#endregion

		#region Atributos Privados
		private SpvRecordedVideoType _eventType;
		private DateTime _value;
		#endregion

		#region Metodos Sobreescribibles de Acceso Publico
		public override void Translate()
		{
			base.Translate();
			// The type label's key is kept in Tag. A key starting with the translator's
			// localizable prefix is looked up, any other tag is shown as it is, and a null tag
			// leaves the text null.
			if (eventType.Tag != null && ((String)eventType.Tag).IndexOf(FxTranslator.LocalizablePrefix) == 0)
				eventType.Text = FxFramework.Framework.Translator.GetLocalizedString((String)eventType.Tag);
			else
				eventType.Text = (String)eventType.Tag;
        }
		#endregion

		#region Propiedades Sobreescribibles de Acceso Publico
		public override FxHeightStyle HeightStyle
		{
			get { return FxHeightStyle.Fixed; }
		}
		public override FxWidthStyle WidthStyle
		{
			get { return FxWidthStyle.Fixed; }
		}
        /// <summary>
        /// The minimum size is the background image size, so BackgroundImage must be set before
        /// these properties are read.
        /// </summary>
        public override int MinHeight
		{
			get { return BackgroundImage.Height; }
		}
        public override int MinWidth
		{
			get { return BackgroundImage.Width; }
		}
		public override Object Value
		{
			get { return base.Value; }
			set
			{
				// Reassigning the same object does nothing, so handlers are never attached twice
				// to one bar.
				if (base.Value != value)
				{
					SpvRecordProgressBar obj = base.Value as SpvRecordProgressBar;
					if (obj != null)
					{
						obj.EventTypeChanged -= new EventHandler(this._object_EventTypeChanged);
						obj.ValueChanged -= new EventHandler(this.progressBar_ValueChanged);
						obj.CommonDataChanged -= new EventHandler(this._object_CommonDataChanged);
					}
					base.Value = value;
					obj = base.Value as SpvRecordProgressBar;
					if (obj != null)
					{
						// Clears the cached position; OnPaint reloads it from the bar before
						// drawing.
						_value = DateTime.MinValue;

						obj.EventTypeChanged += new EventHandler(this._object_EventTypeChanged);
						obj.ValueChanged += new EventHandler(this.progressBar_ValueChanged);

						obj.CommonDataChanged += new EventHandler(this._object_CommonDataChanged);
						}
					}
			}
		}
		#endregion

		#region Event Handlers
        private void _object_EventTypeChanged(Object sender, EventArgs e)
		{
			SpvRecordProgressBar obj = base.Value as SpvRecordProgressBar;
			// Label visibility only changes here, so after a new Value is set the labels keep
			// their previous state until EventTypeChanged fires.
			this._eventType = obj.EventType;
			switch (_eventType)
				{
					case SpvRecordedVideoType.Event:
					{
						initialTime.Visible = true;
						endTime.Visible = true;
						eventType.Visible = true;
						frecuency.Visible = true;
						eventType.Tag = "!strGeneralSpvRecordProgressBarEvent";
						break;
					}
					case SpvRecordedVideoType.Alarm:
					{
						initialTime.Visible = true;
						endTime.Visible = true;
						eventType.Visible = true;
						frecuency.Visible = true;
						eventType.Tag = "!strGeneralSpvRecordProgressBarAlarm";
						break;
					}
					case SpvRecordedVideoType.TimeLapsed:
					{
						initialTime.Visible = false;
						endTime.Visible = false;
						eventType.Visible = true;
						frecuency.Visible = true;
						eventType.Tag = "!strGeneralSpvRecordProgressBarTimeLapsed";
						break;
					}
					default:
					{
						this.initialTime.Visible = false;
						endTime.Visible = false;
						eventType.Visible = false;
						frecuency.Visible = false;
						// Unknown types hide every label but still get the time-lapse key.
						eventType.Tag = "!strGeneralSpvRecordProgressBarTimeLapsed";
						break;
					}
				}
			// Translate turns the new Tag into label text, and Invalidate repaints the bar for the
			// new type.
			this.Translate();
			this.Invalidate();
		}
        private void progressBar_ValueChanged(Object sender, EventArgs e)
		{
			SpvRecordProgressBar obj = base.Value as SpvRecordProgressBar;
			// OnPaint re-reads the position from the bar anyway, so the repaint is what matters
			// here.
			_value = obj.Value;
			Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			SpvRecordProgressBar obj = base.Value as SpvRecordProgressBar;
			if (obj != null)
			{
				_eventType = obj.EventType;
				if (_eventType == SpvRecordedVideoType.Alarm || _eventType == SpvRecordedVideoType.Event)
				{
					DateTime _initialTime= obj.InitialTime;
					DateTime _endTime= obj.EndTime;
					DateTime _alarmTime= obj.AlarmTime;
					_value = obj.Value;
					frecuency.Text = obj.ImagesFrecuency;
					initialTime.Text = _initialTime.ToString("T");
					endTime.Text = _endTime.ToString("T");
					// The duration is at least one tick so the divisions below never divide by
					// zero; an alarm before the start clamps to an offset of 0.
					long total = Math.Max(1, _endTime.Ticks - _initialTime.Ticks);
					long alarm = Math.Max(0, _alarmTime.Ticks - _initialTime.Ticks);
					int width = 0;
					// Alarm split in pixels: for a 10-second recording with the alarm 5 seconds
					// in, 5/10 of 104 gives 52. If the result does not fit an int, width stays 0.
					try{width = Convert.ToInt32(alarm * progressBar.Width / total);} catch{}
					Brush brush = Brushes.White;
					// White covers the part before the alarm and blue the rest of the 104-pixel
					// bar.
					e.Graphics.FillRectangle(brush, this.progressBar.Left,this.progressBar.Top, width, this.progressBar.Height);
					brush = Brushes.Blue;
					e.Graphics.FillRectangle(brush, width + this.progressBar.Left, this.progressBar.Top, this.progressBar.Width - width, this.progressBar.Height);
					
					// Current position in pixels, clamped to 0..104: 2.5 seconds into the same
					// 10-second recording gives 26, so the 2-pixel black line is drawn at x 56 +
					// 26 = 82.
					long currentWidth = ((_value.Ticks - _initialTime.Ticks)*this.progressBar.Width/total);
					currentWidth = Math.Min((long)this.progressBar.Width, currentWidth);
					currentWidth = Math.Max(0, currentWidth);
					using (Pen pen = new Pen(Color.Black, 2))
						e.Graphics.DrawLine(pen, currentWidth + this.progressBar.Left, this.progressBar.Top, currentWidth + this.progressBar.Left, this.progressBar.Height + this.progressBar.Top);
				}
				else
				{
					// Other types draw no bar; only the frequency text is refreshed.
					frecuency.Text = obj.ImagesFrecuency;
				}
			}
		}
		private void _object_CommonDataChanged(object sender, EventArgs e)
		{
			// Repaints so that OnPaint picks up the bar's changed times and frequency.
			this.Invalidate();
		}
		#endregion
	}
}
