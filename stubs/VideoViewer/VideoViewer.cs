// Stand-in for the VideoViewer ActiveX control (CLSID {1030f50e-bf4f-4aa6-b578-9c5a59854fe7}), the renderer that played
// the video of VS units. Mono cannot host ActiveX controls (its AxHost throws when its handle is made, when it is shown
// and when its events are subscribed), so AxVideoViewer (006_Core/src/VisualServer/Core/VSViewer.cs) derives from this
// plain Windows Forms control instead of AxHost: it keeps AxHost's hooks (the clsid constructor, AttachInterfaces, GetOcx),
// and GetOcx gives the control itself, which implements _VideoViewer (see _VideoViewer.cs).
//
// No video comes from the stand-in unit (stubs/VSUnit): the control draws its frames itself, one every Period ms, each
// showing the unit (the name given to SetUnitName, else host:port), the camera and the time of the frame:
//   live (PlayLive): now, with the session id given;
//   recorded (PlayRecordedTss): from the requested tss, moving with the requested speed (1, 4, 8, 16; negative:
//   backwards), within the requested day and never past now; with key_frames_only and a speed of 1 or -1 it shows the
//   frame at tss and stays there (the Supervisor sets its own speed to 0 after such calls), as it does with a range
//   whose start and end are equal (that frame after tss: 0, the frame at tss; 1, the next one), and
//   PlayRecordedTss_AllFrames shows the frame before tss (frame by frame backwards).
// Recorded video is taken to exist at every past moment: a key frame every second, an event every 10 minutes (the
// Get…Tss calls answer from these rules and from the clock). Timestamps (tss) are as the control gave them through COM:
// CURRENCY, i.e. a decimal that is milliseconds since 1970-01-01 UTC divided by 10000; the offsets are this machine's
// UTC offset in seconds.
// SetBrightness, SetContrast and SetColor (0-255; 0, 32 and 32 leave the image as it is) change the frames drawn;
// CaptureImage gives the current frame as JPEG, SnapShot saves it to a JPEG file in the temporary folder and gives its path.
// StartRecordingToFile(file) writes every frame drawn to <file>.frames (JPEG images one after the other) until
// StopRecording, which turns them into <file> as an MJPEG AVI with the code of the ActiveXWrapper stand-in
// (stubs/ActiveXWrapper), as does ProcessVideoFile.
// Host, Port, Camera, SessionId, IsLive, Speed and CurrentTime tell what the control was last asked to play.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace CymeNix.Supervisor.VS
{
	/// <summary>
	/// Control de vídeo (sustituto del ActiveX VideoViewer): dibuja los fotogramas que se le piden.
	/// </summary>
	public class VideoViewer : Control, _VideoViewer
	{
		private const int period = 200;
		private const int keyFrameMs = 1000;
		private const long eventMs = 10 * 60 * 1000;
		private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private readonly object sync = new object();
		private readonly Timer timer = new Timer();
		private string unitName;
		private string host;
		private short port;
		private string camera;
		private string sessionId;
		private short httpPort;
		private string sequenceType = "C";
		private bool live;
		private bool playing;
		private bool blueScreen = true;
		private int speed;
		private long startMs;
		private DateTime startClock;
		private long dayStartMs;
		private long dayEndMs;
		private int width = 352;
		private int height = 288;
		private short brightness;
		private short contrast = 32;
		private short color = 32;
		private Bitmap frame;
		private long frameMs = -1;
		private string recordingFile;
		private FileStream recording;
		private DateTime recordingStart;
		private long recordedFrames;

		public VideoViewer(string clsid)
		{
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			this.BackColor = Color.Black;
			this.timer.Interval = period;
			this.timer.Tick += new EventHandler(this.timer_Tick);
			this.AttachInterfaces();
		}

		/// <summary>
		/// As AxHost: where the subclass takes its interface (GetOcx)
		/// </summary>
		protected virtual void AttachInterfaces()
		{
		}

		public object GetOcx()
		{
			return this;
		}

		public string Host { get { return this.host; } }
		public short Port { get { return this.port; } }
		public string Camera { get { return this.camera; } }
		public string SessionId { get { return this.sessionId; } }
		public bool IsLive { get { return this.live; } }
		public int Speed { get { return this.playing ? this.speed : 0; } }

		/// <summary>
		/// The time of the current frame (local time), DateTime.MinValue when there is none
		/// </summary>
		public DateTime CurrentTime
		{
			get
			{
				long ms = this.CurrentMs();
				return ms > 0 ? epoch.AddMilliseconds(ms).ToLocalTime() : DateTime.MinValue;
			}
		}

		#region The clock

		private static long NowMs()
		{
			return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
		}

		private static long ToMs(object tss)
		{
			try
			{
				return (long)(Convert.ToDecimal(tss, CultureInfo.InvariantCulture) * 10000m);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		private static object ToTss(long ms)
		{
			return ms > 0 ? ms / 10000m : 0m;
		}

		private static int Offset()
		{
			return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds;
		}

		/// <summary>
		/// Milliseconds (UTC) of a local time of the unit
		/// </summary>
		private static long LocalMs(int year, int month, int day, int hour, int minute, int second)
		{
			try
			{
				return (long)(new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local).ToUniversalTime() - epoch).TotalMilliseconds;
			}
			catch (ArgumentException)
			{
				return 0;
			}
		}

		/// <summary>
		/// The frame that is shown now; stops the playback at the ends of the day asked for
		/// </summary>
		private long CurrentMs()
		{
			lock (this.sync)
			{
				if (this.blueScreen)
					return 0;
				if (this.live)
					return this.playing ? NowMs() : this.startMs;
				if (!this.playing)
					return this.startMs;
				long ms = this.startMs + (long)((DateTime.UtcNow - this.startClock).TotalMilliseconds * this.speed);
				long last = Math.Min(this.dayEndMs, NowMs());
				if (ms >= last || ms <= this.dayStartMs)
				{
					this.startMs = Math.Max(this.dayStartMs, Math.Min(ms, last));
					this.playing = false;
					return this.startMs;
				}
				return ms;
			}
		}

		private void Play(bool live, long ms, int speed, bool moving)
		{
			lock (this.sync)
			{
				this.live = live;
				this.startMs = ms - ms % period;
				this.startClock = DateTime.UtcNow;
				this.speed = speed;
				this.playing = moving;
				this.blueScreen = ms <= 0;
			}
			this.timer.Start();
			this.Invalidate();
		}

		private void PlayRecorded(string host, short port, string type, short camera, short year, short month, short day, long ms, int speed, bool moving)
		{
			this.host = host;
			this.port = port;
			this.camera = camera.ToString("00");
			this.sequenceType = type;
			this.dayStartMs = LocalMs(year, month, day, 0, 0, 0);
			this.dayEndMs = this.dayStartMs + 24 * 3600 * 1000L;
			if (ms > NowMs())
				ms = 0;
			this.Play(false, ms, speed, moving && speed != 0);
		}

		#endregion

		#region Frames

		private void timer_Tick(object sender, EventArgs e)
		{
			Bitmap image = this.Render();
			lock (this.sync)
			{
				// One frame every period since the recording started, whatever the timer's delays
				long due = (long)((DateTime.UtcNow - this.recordingStart).TotalMilliseconds / period) + 1;
				byte[] jpeg = this.recording != null && this.frameMs > 0 && this.recordedFrames < due ? Jpeg(image) : null;
				for (; jpeg != null && this.recordedFrames < due; this.recordedFrames++)
					this.recording.Write(jpeg, 0, jpeg.Length);
			}
			this.Invalidate();
		}

		/// <summary>
		/// The current frame, drawn when its time changed
		/// </summary>
		private Bitmap Render()
		{
			long ms = this.CurrentMs();
			lock (this.sync)
			{
				if (this.frame != null && ms == this.frameMs && this.frame.Width == this.width && this.frame.Height == this.height)
					return this.frame;
				Bitmap image = new Bitmap(this.width, this.height, PixelFormat.Format24bppRgb);
				using (Graphics graphics = Graphics.FromImage(image))
				{
					if (ms <= 0)
						graphics.Clear(Color.Blue);
					else
						this.Draw(graphics, ms);
				}
				if (this.frame != null)
					this.frame.Dispose();
				this.frame = this.Calibrate(image);
				this.frameMs = ms;
				return this.frame;
			}
		}

		private void Draw(Graphics graphics, long ms)
		{
			int cameraId;
			int.TryParse(this.camera, out cameraId);
			Color tint = Color.FromArgb(40 + (cameraId * 67) % 160, 40 + (cameraId * 113) % 160, 40 + (cameraId * 29) % 160);
			for (int y = 0; y < this.height; y += 4)
				using (SolidBrush band = new SolidBrush(Color.FromArgb(tint.R * (this.height - y) / this.height, tint.G * (this.height - y) / this.height, tint.B * (this.height - y) / this.height)))
					graphics.FillRectangle(band, 0, y, this.width, 4);
			// Something that moves with the time of the frame: a bar crossing the image every 10 s, a square every minute
			int x = (int)(ms % 10000 * this.width / 10000);
			graphics.FillRectangle(Brushes.Orange, x, this.height - 12, Math.Max(4, this.width / 40), 12);
			int side = Math.Max(8, this.height / 8);
			double angle = ms % 60000 * 2 * Math.PI / 60000;
			graphics.FillEllipse(Brushes.White, this.width / 2 + (int)(Math.Sin(angle) * this.height / 4) - side / 2, this.height / 2 - (int)(Math.Cos(angle) * this.height / 4) - side / 2, side, side);
			DateTime time = epoch.AddMilliseconds(ms).ToLocalTime();
			string unit = !string.IsNullOrEmpty(this.unitName) ? this.unitName : this.host + ":" + this.port;
			string mode = this.live ? "LIVE" : "REC " + this.sequenceType + " " + (this.playing ? "x" + this.speed : "||");
			string text = unit + "\nCamera " + this.camera + "\n" + time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "\n" + mode;
			using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(7f, this.height / 18f), FontStyle.Bold, GraphicsUnit.Pixel))
			{
				graphics.DrawString(text, font, Brushes.Black, 7, 7);
				graphics.DrawString(text, font, Brushes.White, 6, 6);
			}
		}

		/// <summary>
		/// The image with the brightness, contrast and colour asked for
		/// </summary>
		private Bitmap Calibrate(Bitmap image)
		{
			if (this.brightness == 0 && this.contrast == 32 && this.color == 32)
				return image;
			float b = this.brightness / 510f;
			float c = this.contrast / 32f;
			float s = this.color / 32f;
			float t = (1 - c) / 2 + b;
			float lr = 0.3086f * (1 - s), lg = 0.6094f * (1 - s), lb = 0.0820f * (1 - s);
			ColorMatrix matrix = new ColorMatrix(new float[][] {
				new float[] { c * (lr + s), c * lr, c * lr, 0, 0 },
				new float[] { c * lg, c * (lg + s), c * lg, 0, 0 },
				new float[] { c * lb, c * lb, c * (lb + s), 0, 0 },
				new float[] { 0, 0, 0, 1, 0 },
				new float[] { t, t, t, 0, 1 } });
			Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
			using (Graphics graphics = Graphics.FromImage(result))
			using (ImageAttributes attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(matrix);
				graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
			}
			image.Dispose();
			return result;
		}

		private static byte[] Jpeg(Image image)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Jpeg);
				return stream.ToArray();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Bitmap image = this.Render();
			lock (this.sync)
				e.Graphics.DrawImage(image, this.ClientRectangle);
		}

		/// <summary>
		/// The ActiveX control took the mouse buttons: AxVideoViewer raises their events itself
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 0x0201 || m.Msg == 0x0203 || m.Msg == 0x0204 || m.Msg == 0x0207)
				this.DefWndProc(ref m);
			else
				base.WndProc(ref m);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.timer.Dispose();
				((_VideoViewer)this).StopRecording();
				if (this.frame != null)
					this.frame.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region _VideoViewer

		short _VideoViewer.ProcessVideoFile(string path, string input_filename, string output_filename, int period)
		{
			return (short)CymeNix.Stubs.ActiveXWrapper.Main(new string[] { "-path", path, "-filename", input_filename, "-outfilename", output_filename, "-frequence", period.ToString(CultureInfo.InvariantCulture) });
		}

		string _VideoViewer.GetVersion()
		{
			return "VideoViewer stand-in 1.0";
		}

		object _VideoViewer.SetUnitName(string unit_name)
		{
			this.unitName = unit_name;
			return null;
		}

		short _VideoViewer.PlayLive(string host, short port, string camera)
		{
			this.host = host;
			this.port = port;
			this.camera = camera;
			this.Play(true, NowMs(), 1, true);
			return 0;
		}

		short _VideoViewer.SetVideoResolution(int width, int height)
		{
			lock (this.sync)
			{
				this.width = width > 0 ? width : 352;
				this.height = height > 0 ? height : 288;
			}
			return 0;
		}

		short _VideoViewer.StopPlayer()
		{
			long ms = this.CurrentMs();
			lock (this.sync)
			{
				this.startMs = ms;
				this.playing = false;
			}
			this.Invalidate();
			return 0;
		}

		object _VideoViewer.SetBrightness(short newval)
		{
			this.brightness = newval;
			this.frameMs = -1;
			this.Invalidate();
			return null;
		}

		object _VideoViewer.SetContrast(short newval)
		{
			this.contrast = newval;
			this.frameMs = -1;
			this.Invalidate();
			return null;
		}

		object _VideoViewer.SetColor(short newval)
		{
			this.color = newval;
			this.frameMs = -1;
			this.Invalidate();
			return null;
		}

		short _VideoViewer.SetCameraName(string name)
		{
			this.camera = name;
			return 0;
		}

		short _VideoViewer.GetBrightness()
		{
			return this.brightness;
		}

		short _VideoViewer.GetContrast()
		{
			return this.contrast;
		}

		short _VideoViewer.GetColor()
		{
			return this.color;
		}

		short _VideoViewer.getReceivingStatus()
		{
			return (short)(this.live && this.playing ? 1 : 0);
		}

		string _VideoViewer.SnapShot()
		{
			string file = Path.Combine(Path.GetTempPath(), "snapshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + ".jpg");
			File.WriteAllBytes(file, ((_VideoViewer)this).CaptureImage());
			return file;
		}

		object _VideoViewer.StartRecording()
		{
			return ((_VideoViewer)this).StartRecordingToFile(Path.Combine(Path.GetTempPath(), "recording_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".avi"));
		}

		object _VideoViewer.StartRecordingToFile(string filename)
		{
			((_VideoViewer)this).StopRecording();
			lock (this.sync)
			{
				this.recordingFile = Path.GetFullPath(filename);
				this.recording = new FileStream(this.recordingFile + ".frames", FileMode.Create, FileAccess.Write);
				this.recordingStart = DateTime.UtcNow;
				this.recordedFrames = 0;
			}
			this.timer.Start();
			return null;
		}

		object _VideoViewer.StopRecording()
		{
			string file;
			lock (this.sync)
			{
				if (this.recording == null)
					return null;
				this.recording.Dispose();
				this.recording = null;
				file = this.recordingFile;
			}
			if (File.Exists(file))
				File.Delete(file);
			if (new FileInfo(file + ".frames").Length > 0)
				((_VideoViewer)this).ProcessVideoFile(Path.GetDirectoryName(file), Path.GetFileName(file) + ".frames", Path.GetFileName(file), period);
			File.Delete(file + ".frames");
			return null;
		}

		short _VideoViewer.GetRecording()
		{
			return (short)(this.recording != null ? 1 : 0);
		}

		string _VideoViewer.GetCurrentEventType()
		{
			return this.live || this.sequenceType == "N" ? "C" : this.sequenceType;
		}

		object _VideoViewer.GetEventStartTss()
		{
			long ms = this.CurrentMs();
			return ToTss(ms - ms % eventMs);
		}

		object _VideoViewer.GetAlarmStartTss()
		{
			long ms = this.CurrentMs();
			return ToTss(ms - ms % eventMs + 60 * 1000);
		}

		object _VideoViewer.GetEventEndTss()
		{
			long ms = this.CurrentMs();
			return ToTss(Math.Min(ms - ms % eventMs + eventMs - period, NowMs()));
		}

		string _VideoViewer.GetFormattedEventStartHour()
		{
			return epoch.AddMilliseconds(ToMs(((_VideoViewer)this).GetEventStartTss())).ToLocalTime().ToString("HH:mm:ss", CultureInfo.InvariantCulture);
		}

		string _VideoViewer.GetFormattedEventEndHour()
		{
			return epoch.AddMilliseconds(ToMs(((_VideoViewer)this).GetEventEndTss())).ToLocalTime().ToString("HH:mm:ss", CultureInfo.InvariantCulture);
		}

		short _VideoViewer.WasPrematureEndOfSequence()
		{
			return 0;
		}

		int _VideoViewer.GetStartOffset()
		{
			return Offset();
		}

		int _VideoViewer.GetEndOffset()
		{
			return Offset();
		}

		int _VideoViewer.GetLiveOffset()
		{
			return Offset();
		}

		int _VideoViewer.GetPeriod()
		{
			return period;
		}

		object _VideoViewer.GetCurrentKeyframeTss()
		{
			long ms = this.CurrentMs();
			return ToTss(ms - ms % keyFrameMs);
		}

		object _VideoViewer.GetCurrentTss()
		{
			return ToTss(this.CurrentMs());
		}

		object _VideoViewer.GetTss(string host, short port, string type, short camera, short year, short month, short day, short hour, short minute)
		{
			long ms = LocalMs(year, month, day, hour, minute, 0);
			return ToTss(ms <= NowMs() ? ms : 0);
		}

		short _VideoViewer.PlayRecordedTss(string host, short port, string type, short camera, short year, short month, short day, object tss, short speed, short range_start, short range_end, short key_frames_only)
		{
			long ms = ToMs(tss);
			// range_start == range_end: only that frame after tss (0, 0: the frame at tss; 1, 1: the next one), and it stays there
			bool still = (key_frames_only != 0 && Math.Abs((int)speed) == 1) || range_start == range_end;
			if (range_start == range_end && ms > 0)
				ms += range_start * period;
			this.PlayRecorded(host, port, type, camera, year, month, day, ms, speed, !still);
			return (short)(ms > 0 ? 0 : -1);
		}

		short _VideoViewer.PlayRecordedTss_AllFrames(string host, short port, string type, short camera, short year, short month, short day, object tss, short speed, short range_start, short range_end, short key_frames_only)
		{
			long ms = ToMs(tss);
			this.PlayRecorded(host, port, type, camera, year, month, day, ms > period ? ms - period : ms, 0, false);
			return (short)(ms > 0 ? 0 : -1);
		}

		short _VideoViewer.IsPlaying()
		{
			this.CurrentMs();
			return (short)(this.playing ? 1 : 0);
		}

		object _VideoViewer.GetSkipFwdTss(string host, short port, string type, short camera, short year, short month, short day, object tss)
		{
			long ms = ToMs(tss);
			long next = ms - ms % keyFrameMs + keyFrameMs;
			return ToTss(next <= NowMs() ? next : ms);
		}

		object _VideoViewer.GetSkipBackTss(string host, short port, string type, short camera, short year, short month, short day, object tss)
		{
			long ms = ToMs(tss);
			long key = ms - ms % keyFrameMs;
			return ToTss(key < ms ? key : key - keyFrameMs);
		}

		object _VideoViewer.GetKeyFrameTss(string host, short port, string type, short camera, short year, short month, short day, object tss)
		{
			long ms = ToMs(tss);
			return ToTss(ms - ms % keyFrameMs);
		}

		object _VideoViewer.GetNextEventTssFromDate(string host, short port, string type, short camera, short year, short month, short day, short hour, short minute, short second)
		{
			return ((_VideoViewer)this).GetNextEventTss(host, port, type, camera, year, month, day, ToTss(LocalMs(year, month, day, hour, minute, second)));
		}

		object _VideoViewer.GetNextEventTss(string host, short port, string type, short camera, short year, short month, short day, object tss)
		{
			long ms = ToMs(tss);
			long next = ms - ms % eventMs + eventMs;
			return ToTss(ms > 0 && next <= NowMs() ? next : 0);
		}

		object _VideoViewer.GetPrevEventTssFromDate(string host, short port, string type, short camera, short year, short month, short day, short hour, short minute, short second)
		{
			return ((_VideoViewer)this).GetPrevEventTss(host, port, type, camera, year, month, day, ToTss(LocalMs(year, month, day, hour, minute, second)));
		}

		object _VideoViewer.GetPrevEventTss(string host, short port, string type, short camera, short year, short month, short day, object tss)
		{
			long ms = Math.Min(ToMs(tss), NowMs());
			long start = ms - ms % eventMs;
			return ToTss(ms > 0 ? (start < ms ? start : start - eventMs) : 0);
		}

		short _VideoViewer.SetSessionId(string session_id)
		{
			this.sessionId = session_id;
			return 0;
		}

		short _VideoViewer.SetHTTPPort(short port)
		{
			this.httpPort = port;
			return 0;
		}

		object _VideoViewer.GetNearestTss(string host, short port, string type, short camera, short year, short month, short day, object tss)
		{
			long ms = Math.Min(ToMs(tss), NowMs());
			return ToTss(ms - ms % period);
		}

		byte[] _VideoViewer.CaptureImage()
		{
			Bitmap image = this.Render();
			lock (this.sync)
				return Jpeg(image);
		}

		int _VideoViewer.SetBlueScreen()
		{
			lock (this.sync)
			{
				this.blueScreen = true;
				this.playing = false;
			}
			this.Invalidate();
			return 0;
		}

		object _VideoViewer.GetPOSTss()
		{
			return 0m;
		}

		string _VideoViewer.GetPOStransactions()
		{
			return "";
		}

		string _VideoViewer.GetPOSFormattedTime(object tss)
		{
			return epoch.AddMilliseconds(ToMs(tss)).ToLocalTime().ToString("HH:mm:ss", CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
