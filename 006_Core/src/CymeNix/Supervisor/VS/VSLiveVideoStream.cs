/*
 * Plays live video from a host and port for one camera through any number of AxVideoViewer
 * controls. It pushes playback, calibration, resolution, session and recording commands to every
 * registered viewer. A timer that exists only while viewers are attached watches the viewers'
 * timestamps: it restores the stream's feature set once frames arrive, and it restarts playback
 * when a viewer stops receiving. Calibration values requested before any viewer exists are held
 * back and applied by AddViewer. Finalization is suppressed at construction and re-enabled when
 * the viewer list is first created. Only host and port are serialized beyond the base data.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

using CymeNix.Framework;
using CymeNix.Framework.Objects;

using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;


namespace CymeNix.Supervisor.VS {
    [Serializable()]
    public class VSLiveVideoStream : SpvVideoStream, ISpvVideoStream, IDisposable, ISerializable {
        /// <summary>
        /// Registered viewers, created lazily by AddViewer. Every loop below casts its entries to
        /// AxVideoViewer.
        /// </summary>
        private ArrayList viewers;
        /// <summary>
        /// Exists only while at least one viewer is registered: AddTimer runs on the first
        /// AddViewer, and RemoveTimer runs when the last viewer is removed.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// DateTime.MinValue means no frame time has been captured yet. RemoveViewer sets it when
        /// the last viewer leaves while recording, so CurrentFrameDate can still report that time
        /// with no viewers left.
        /// </summary>
        private DateTime lastTime = DateTime.MinValue;
        private string host;
        private short port;
        private int contrast = 32;
        private int speed;

        /// <summary>
        /// Calibration requested while no viewer was attached. AddViewer applies it and then clears
        /// it.
        /// </summary>
        private SpvCalibrationValues calibrationValues;

        private int brightness;
        private int saturation = 32;
        private bool isRecording;
        private Size resolution = Size.Empty;
        /// <summary>
        /// The (-1, -1) start value is pushed to each viewer's SetVideoResolution until
        /// CompressionResolution is assigned.
        /// </summary>
        private Size compressionResolution = new Size(-1, -1);
        private string sessionId;

        private const SpvVideoStreamFeatures defaultFeatures = (SpvVideoStreamFeatures)190;

        private SpvVideoStreamFeatures features;

        private bool isDisposed;
        /// <summary>
        /// Timestamp taken when playback is stopped. timer_Tick compares the newest frame time
        /// against it to see whether frames have advanced by at least 2 seconds.
        /// </summary>
        DateTime lastFrameTime = DateTime.MinValue;

        /// <summary>
        /// While true, the timer is still waiting for a first valid frame and ticks every 500 ms.
        /// Once it is cleared, the timer ticks every 5 s and only checks receiving status.
        /// </summary>
        bool firstTime = true;
        public VSLiveVideoStream():base() {
            Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Construcción del objeto: " + this.GetHashCode().ToString());
            // Finalization stays off until AddViewer creates the viewer list and re-registers the
            // object.
            GC.SuppressFinalize(this);
        }

        public string Host {
            get { return this.host; }
            set {
                if (this.host != value) {
                    this.host = value;
                }
            }
        }

        public short Port {
            get { return this.port; }
            set {
                if (this.port != value) {
                    this.port = value;
                }
            }
        }

       

        public string Camera {
            get {
                // Returns the camera's IdInUnit formatted with at least two digits, for example 5
                // gives "05" and 123 gives "123". If the excerpt is null, it returns "00".
                FxReference reference = base.Camera;
                SpvCamera dbCamera = (SpvCamera)reference.GetExcerpt(typeof(SpvCamera));
                int camera = 0;

                if (dbCamera != null) {
                    camera = dbCamera.IdInUnit;
                }

               return camera.ToString("00");
            }
        }

        public void AddViewer(object viewer) {
            // A null viewer casts to null and is still added to the list. Any other type throws
            // InvalidCastException before anything changes.
            AxVideoViewer av = (AxVideoViewer)viewer;

            if (this.viewers == null) {
                // Re-enables the finalizer that the constructors suppressed, at the moment the
                // object starts holding viewers.
                GC.ReRegisterForFinalize(this);
                this.viewers = new ArrayList();
            }
            if (av != null) {
                // A new viewer gets the current compression resolution, and the session id if one
                // is set. This way it matches viewers that were added earlier.
                av.SetVideoResolution(this.compressionResolution.Width, this.compressionResolution.Height);
                if (!string.IsNullOrEmpty(this.sessionId)) {
                    av.SetSessionId(this.sessionId);
                }
            }

            this.viewers.Add(viewer);

            // Only the first viewer starts the timer; later viewers share it.
            if (this.viewers.Count == 1) {
                AddTimer();
            }

            // Pending calibration is applied here, once a viewer exists, so ChangeVideoCalibration
            // now takes its per-viewer path and raises VideoCalibrationChanged.
            if (this.calibrationValues != null) {
                this.ChangeVideoCalibration(this.calibrationValues.Brightness, this.calibrationValues.Contrast, this.calibrationValues.Saturation);
                this.calibrationValues = null;
            }
        }

        public void RemoveViewer(object viewer, object sender) {
            // A null viewer is ignored and never removed from the list.
            AxVideoViewer av = (AxVideoViewer)viewer;

            if (av != null) {
                // Only the last viewer stops the timer and may capture the last frame time. The
                // capture needs a positive timestamp from that viewer.
                if (this.viewers.Count == 1) {
                    RemoveTimer();
                    if (this.isRecording) {
                        object tss = av.GetCurrentTss();
                        if (FxStringOperation.ConvertObjectToLong(tss, -1) > 0) {
                            int offsetMiliseconds = av.GetLiveOffset();
                            this.lastTime = TimeStampToDateTime(tss, offsetMiliseconds);

                            // When the sender is a SpvTourVideoStream, recording is left running
                            // and only the frame time is kept.
                            if (!(sender is SpvTourVideoStream)) {
                                this.StopRecordToFile();
                            }
                        }

                    }
                }

                // Removal happens after StopRecordToFile, so that call still reaches this viewer
                // to stop its recording.
                this.viewers.Remove(viewer);
            }
        }

        public Type ViewerType {
            get { return typeof(AxVideoViewer); }
        }

        public SpvVideoStreamFeatures Features {
            get {
                return this.features;
            }
        }

        public DateTime DateAndTime {
            get {
                return DateTime.Now;
            }
            set {
            }
        }

        public DateTime CurrentFrameDate {
            get {
                // Fallback order: the newest frame time from the first viewer with a positive
                // timestamp, then the saved lastTime, then the current time. Any exception is
                // traced, and the value chosen so far is returned.
                DateTime time = DateTime.Now;

                try {
                    time = (lastTime != DateTime.MinValue) ? lastTime : DateTime.Now;
                    if (this.viewers != null && this.viewers.Count > 0) {
                        foreach (AxVideoViewer av in this.viewers) {
                            object tss = av.GetCurrentTss();

                            if (System.Convert.ToInt64(tss) > 0) {
                                int offsetMiliseconds = av.GetLiveOffset();
                                time = TimeStampToDateTime(tss, offsetMiliseconds);                                                                
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    Trace.WriteLine("ERROR EN CurrentFrameDate: " + ex.Message);
                    Trace.WriteLine("ERROR EN CurrentFrameDate CALLSTACK: " + ex.StackTrace);
                }

                return time;
            }
        }

        public DateTime EventStartTime {
            get {
                return DateTime.Now;
            }
            set {
            }
        }

        public DateTime EventEndTime {
            get {
                return DateTime.Now;
            }
            set {
            }
        }

        public DateTime AlarmStartTime {
            get {
                return DateTime.Now;
            }
            set {
            }
        }

        public SpvRecordedVideoType EventType {
            get {
                return SpvRecordedVideoType.None;
            }
        }

        public string ImagesPerSecond {
            get {
                return "";
            }
        }
        
        public double StartPosition {
            get {
                return 0;
            }
            set {
            }
        }

        public double EndPosition {
            get {
                return 0;
            }
            set {
            }
        }

        public double CurrentPosition {
            get {
                return 0;
            }
        }

        public void Seek(double position) {
        }

        public void NextEvent() {
        }
        
        public void PreviousEvent() {
        }

        public void StartEvent() { 
        }

        public void AlarmEvent() {
        }

        public void GotoTimeStamp(long timeStamp, bool preserverTS, bool setSeqTypeToAll) {
        }
        
        const int FX_VIDEOLIVE_SPEED_PLAY = 1;
        const int FX_VIDEOLIVE_SPEED_STOP = 0;
        const int FX_VIDEOLIVE_SPEED_PAUSE = -1;
        const int FX_VIDEOLIVE_SPEED_AUTO = 2;

        /// <summary>
        /// The setter stores the requested value for timer_Tick. It acts only on 1 (play live from
        /// Host, Port and Camera) and 0 (stop). Values -1, 2 and any other number skip every
        /// viewer. SpeedChanged is raised for every assignment, even with no viewers attached.
        /// </summary>
        public int Speed {
            get {
                return 1;
            }
            set {
                this.speed = value;
                if (this.viewers != null && this.viewers.Count > 0) {
                    foreach (AxVideoViewer av in this.viewers) {
                        if (av != null) {
                            switch (value) {
                                case FX_VIDEOLIVE_SPEED_PLAY:
                                    av.PlayLive(this.Host, this.Port, this.Camera);

                                    // Only the first viewer finds the features different from
                                    // defaultFeatures, so VideoStreamFeaturesChanged is raised at
                                    // most once per call.
                                    if (features != defaultFeatures) {
                                        features = defaultFeatures;
                                        if (this.VideoStreamFeaturesChanged != null) {
                                            this.VideoStreamFeaturesChanged(this, EventArgs.Empty);
                                        }
                                    }

                                    break;
                                case FX_VIDEOLIVE_SPEED_STOP:
                                    av.StopPlayer();
                                    if (features != SpvVideoStreamFeatures.None) {
                                        features = SpvVideoStreamFeatures.None;
                                        if (this.VideoStreamFeaturesChanged != null) {
                                            this.VideoStreamFeaturesChanged(this, EventArgs.Empty);
                                        }
                                    }

                                    else if(this.VideoStreamFeaturesChanged == null) {
                                         features = SpvVideoStreamFeatures.None;
                                    }

                                    // Remembers the stop time so that timer_Tick can detect when
                                    // frames have advanced by 2 seconds or more after a restart.
                                    lastFrameTime = TimeStampToDateTime(av.GetCurrentTss(), av.GetLiveOffset());
                                    timer.Start();
                                    break;
                                case FX_VIDEOLIVE_SPEED_PAUSE:
                                continue;                                    
                                case FX_VIDEOLIVE_SPEED_AUTO:
                                    continue;
                                default: continue;
                            }
                        }
                    }
                }
                if (this.SpeedChanged != null) {
                    this.SpeedChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SpeedChanged;


        /// <summary>
        /// With viewers attached, each value is applied to every viewer and stored only if its
        /// Check method accepts it. VideoCalibrationChanged is raised even when all three values
        /// are rejected. With no viewers, all three values are stored unchecked as pending
        /// calibration, replacing any earlier pending set.
        /// </summary>
        public void ChangeVideoCalibration(int brightness, int contrast, int saturation)
            
        {
            if (this.viewers != null && this.viewers.Count > 0) {
                foreach (AxVideoViewer av in this.viewers) {
                    if (av != null) {
                        if (SpvCalibrationValues.CheckBrightnessValue(brightness)) {
                            av.SetBrightness((short)brightness);
                            this.brightness = brightness;
                        }
                        if (SpvCalibrationValues.CheckContrastValue(contrast)) {
                            av.SetContrast((short)contrast);
                            this.contrast = contrast;
                        }
                        if (SpvCalibrationValues.CheckSaturationValue(saturation)) {
                            av.SetColor((short)saturation);
                            this.saturation = saturation;
                        }
                    }
                }
                if (this.VideoCalibrationChanged != null)
                {
                    this.VideoCalibrationChanged(this, EventArgs.Empty);
                }
            }
            else
            {
                calibrationValues = new SpvCalibrationValues();
                calibrationValues.Brightness = brightness;
                calibrationValues.Contrast = contrast;
                calibrationValues.Saturation = saturation;
            }
        }
        public event EventHandler VideoCalibrationChanged;

        /// <summary>
        /// The Brightness, Contrast and Saturation setters store a valid value even with no
        /// viewers, but they raise VideoCalibrationChanged only when viewers are attached. Invalid
        /// values are ignored silently.
        /// </summary>
        public int Brightness {
            get {
                return this.brightness;
            }
            set {
                if (SpvCalibrationValues.CheckBrightnessValue(value)) {
                    this.brightness = value;
                    if (this.viewers != null && this.viewers.Count > 0) {
                        foreach (AxVideoViewer av in this.viewers) {
                            if (av != null) {
                                av.SetBrightness((short)brightness);
                            }
                        }
                        if (this.VideoCalibrationChanged != null) {
                            this.VideoCalibrationChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        public int Contrast {
            get {
                return this.contrast;
            }
            set {
                if (SpvCalibrationValues.CheckContrastValue(value)) {
                    this.contrast = value;
                    if (this.viewers != null && this.viewers.Count > 0) {
                        foreach (AxVideoViewer av in this.viewers) {
                            if (av != null) {
                                av.SetContrast((short)contrast);
                            }
                        }
                        if (this.VideoCalibrationChanged != null) {
                            this.VideoCalibrationChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        public int Saturation {
            get {
                return this.saturation;
            }
            set {
                if (SpvCalibrationValues.CheckSaturationValue(value)) {
                    this.saturation = value;
                    if (this.viewers != null && this.viewers.Count > 0) {
                        foreach (AxVideoViewer av in this.viewers) {
                            if (av != null) {
                                av.SetColor((short)saturation);
                            }
                        }
                        if (this.VideoCalibrationChanged != null) {
                            this.VideoCalibrationChanged(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        public Size Resolution {
            get {
                return this.resolution;
            }
            set {
                if (this.resolution != value) {
                    this.resolution = value;
                }
            }
        }

        public Size CompressionResolution {
            get {
                return this.compressionResolution;
            }

            set {
                if (this.compressionResolution != value) {
                    this.compressionResolution = value;
                    if (this.viewers != null && this.viewers.Count > 0) {
                        foreach (AxVideoViewer av in this.viewers) {
                            if (av != null) {
                                av.SetVideoResolution(compressionResolution.Width, compressionResolution.Height);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// isRecording becomes true only if at least one non-null viewer was told to record.
        /// </summary>
        public void StartRecordToFile(string filename) {
            if (this.viewers != null && this.viewers.Count > 0) {
                foreach (AxVideoViewer av in this.viewers) {
                    if (av != null) {
                        av.StartRecordingToFile(filename);
                        this.isRecording = true;
                    }
                }
            }
        }

        public bool IsRecording {
            get {
                return this.isRecording;
            }
        }

        public bool IsRequestingVideo {
            get {
                return false;
            }
        }

        public string SessionId
        {
            get
            {
                return this.sessionId;
            }
            set
            {
                if (this.sessionId != value)
                {
                    this.sessionId = value;
                    // A null or empty id is stored but not sent to the viewers, which keep the
                    // previous id. AddViewer applies the same non-empty rule.
                    if (!string.IsNullOrEmpty(this.sessionId) && this.viewers != null && this.viewers.Count > 0)
                    {
                        foreach (AxVideoViewer viewer in this.viewers)
                        {
                            viewer.SetSessionId(this.sessionId);
                        }
                    }
                }
            }
        }

        public void StopRecordToFile() {
            if (this.viewers != null && this.viewers.Count > 0) {
                foreach (AxVideoViewer av in this.viewers) {
                    if (av != null) {
                        av.StopRecording();
                        this.isRecording = false;
                    }
                }
            }
        }

        public Image GetPhoto() {
            Image image = null;
            if (this.viewers != null && this.viewers.Count > 0) {
                foreach (AxVideoViewer av in this.viewers) {
                    if (av != null) {
                        // Every viewer is captured without stopping early, so the image returned
                        // comes from the last viewer that gave data. It is null when there are no
                        // viewers or no data.
                        Array photo = av.CaptureImage();
                        if (photo != null) {
                            System.IO.MemoryStream ms = new System.IO.MemoryStream((byte[])photo);
                            image = new Bitmap(ms);
                        }
                    }
                }
            }
            return image;
        }

        public event SpvNewFrameEventHandler NewFrame {
            add {
            }
            remove {
            }
        }

        public DateTime GotoVmdSequence(long timeStamp, DateTime date, ref long newTimeStamp) {
            return DateTime.MinValue;
        }

        public event EventHandler VideoStreamChanged {
            add {
            }
            remove {
            }
        }

        public event EventHandler VideoStreamFeaturesChanged;

        public event SpvCameraChangedEventHandler CameraChanged {
            add {
            }
            remove {
            }
        }

        public event EventHandler LastDayFrame {
            add {
            }
            remove {
            }
        }

        #region Implementación de la interfaz IDisposable

        public bool IsDisposed {
            get {
                return this.isDisposed;
            }
        }

        public void Dispose() {
            // Disposal happens once. Later calls, including the finalizer, find isDisposed set and
            // do nothing.
            if (!this.isDisposed) {
                GC.SuppressFinalize(this);
                this.Dispose(true);
            }
        }

        protected void Dispose(bool disposing) {
            if (!this.isDisposed) {
                this.isDisposed = true;

                // Disposed is raised only on an explicit Dispose, never from the finalizer path.
                if (disposing && (this.Disposed != null)) {
                    this.Disposed(this, EventArgs.Empty);
                }
            }
        }

        ~VSLiveVideoStream() {
            Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "Destrucción del objeto: " + this.GetHashCode().ToString());
            if (!this.isDisposed) {
                this.Dispose(false);
            }
        }

        public event EventHandler Disposed;

        #endregion

        #region Serializacion

        
		/// <summary>
		/// Only host and port are restored. Field initializers still run, so contrast and
		/// saturation start at 32 and every other field at its default value.
		/// </summary>
		public VSLiveVideoStream(SerializationInfo info, StreamingContext context) : base(info, context) {
            Trace.WriteLineIf(FxFramework.Traces.TraceConnections, "VSLiveVideoStream: Construcción del objeto: " + this.GetHashCode().ToString());
            GC.SuppressFinalize(this);
                        
            this.host = info.GetString("host");
            this.port = info.GetInt16("port");			
		}

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("host", this.host);
            info.AddValue("port", this.port);
        }     

		#endregion
        /// <summary>
        /// Convierte un TimeStamp en DateTime teniendo en cuenta el offset en milisegundos
        /// </summary>
        private DateTime TimeStampToDateTime(object timeStamp, long offset) {
            // Example: "12.5" splits into "12" and "5". The fraction is padded to four digits,
            // "5000", giving 125000, and a value with no separator gets "0000" appended. A
            // fraction longer than four digits is kept whole. Then offset*1000 is added, and each
            // resulting unit becomes 10000 ticks (one millisecond) after 1970-01-01.
            string sDate = Convert.ToString(timeStamp);
            char[] delimiters = new char[] {',', '.'};
            // The limit of 2 keeps everything after the first ',' or '.' in sTest[1], so either
            // decimal separator is accepted.
            string[] sTest = sDate.Split(delimiters, 2);
            sDate = sTest[0];

            if (sTest.Length != 2) {
                sDate += "0000";
            }
            else {
                sDate += sTest[1];
                for (int i = sTest[1].Length; i < 4; i++) {
                    sDate += "0";
                }
            }
            // 0 is passed as the fallback value for the conversion.
            long lTimeStamp = FxStringOperation.ConvertStringToLong(sDate, (long)0);
            lTimeStamp += offset * 1000;
            DateTime vsDate = (new DateTime(1970, 1, 1)).AddTicks(lTimeStamp * 10000);

            return vsDate;
        }

        private void RemoveTimer() {
            if (this.timer != null) {
                timer.Stop();
                this.timer.Tick -= new EventHandler(timer_Tick);
                timer.Dispose();
                timer = null;                
            }
        }

        private void AddTimer()  {
            this.timer = new System.Windows.Forms.Timer();
            timer.Tick += new EventHandler(timer_Tick);
            // 2 * 1000 / 4 gives 500 ms, the fast polling used while firstTime is true.
            timer.Interval = 2 * 1000 / 4;
            this.timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (this.viewers != null && this.viewers.Count > 0) {
                foreach (AxVideoViewer av in this.viewers) {
                    if (firstTime) {
                        object tss = av.GetCurrentTss();
                        if (FxStringOperation.ConvertObjectToLong(tss, -1) > 0) {
                            // If the stream was stopped (lastFrameTime set), features are restored
                            // only after the frame time has moved 2 seconds or more past the stop
                            // time. Otherwise the first positive timestamp restores them at once.
                            if (lastFrameTime != DateTime.MinValue){
                                DateTime time = TimeStampToDateTime(tss, av.GetLiveOffset());
                                TimeSpan timeDif = time - lastFrameTime;

                                if (timeDif.TotalSeconds >= 2) {
                                    features = defaultFeatures;
                                    if (this.VideoStreamFeaturesChanged != null) {
                                        this.VideoStreamFeaturesChanged(this, EventArgs.Empty);
                                    }

                                    firstTime = false;
                                    // After the first valid frame, polling slows to 5 s and the
                                    // stop time is cleared.
                                    timer.Interval = 5 * 1000;
                                    lastFrameTime = DateTime.MinValue;
                                }
                            }
                            else {
                                features = defaultFeatures;
                                if (this.VideoStreamFeaturesChanged != null) {
                                    this.VideoStreamFeaturesChanged(this, EventArgs.Empty);
                                }

                                timer.Interval = 5 * 1000; 
                                firstTime = false;
                            }
                        }
                    }

                    try {
                        // Setting Speed to 0 and then to 1 stops and replays every viewer when a
                        // viewer reports a receiving status other than 1. Exceptions, for example
                        // from a null viewer, are swallowed so the timer keeps running.
                        if (!firstTime && this.speed != 0 && av.getReceivingStatus() != 1 ) {
                            this.Speed = 0;
                            this.Speed = 1;
                        }
                    }
                    catch {
                    }
                }
            }
        }
    }
}
