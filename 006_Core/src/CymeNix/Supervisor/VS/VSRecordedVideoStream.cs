/*
 * Drives one or more AxVideoViewer controls that play a camera's recorded video from a server at
 * Host and Port, through the supervisor's video stream interfaces. After AddViewer, Speed, the
 * event jumps, GotoTimeStamp and GotoVmdSequence send each command to every non-null viewer,
 * mostly taking the day from DateAndTime. A 500 ms timer started with the first viewer polls the
 * viewers to raise NewFrame, to handle playback that stops while recording, and to re-seek to a
 * preserved timestamp. The shared frameSelected flag tracks whether a real frame is shown. When it
 * drops, Features shrinks to Events and times are computed from DateAndTime.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using static CymeNix.Framework.FxFramework;
using CymeNix.Framework.Objects;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.VS
{
    /// <summary>
    /// Only host, port, DateAndTime, sequence type, start and end positions and KeyFramesOnly go
    /// through ISerializable. Viewers, the timer, calibration, speed and event subscriptions are
    /// not kept, so a deserialized stream has no viewers until AddViewer is called again.
    /// </summary>
    [Serializable()]
    public class VSRecordedVideoStream : SpvVideoStream, ISpvVideoStream, IDisposable, ISerializable
    {
        /// <summary>
        /// Full playback feature set, restored whenever FrameSelected turns true. While no frame is
        /// selected, Events is the only feature left.
        /// </summary>
        const SpvVideoStreamFeatures defaultFeatures = SpvVideoStreamFeatures.FastBackward | SpvVideoStreamFeatures.Backward | SpvVideoStreamFeatures.Forward | SpvVideoStreamFeatures.FastForward | SpvVideoStreamFeatures.Video | SpvVideoStreamFeatures.Events;
        /// <summary>
        /// AxVideoViewer instances that receive every playback command. The list is created lazily
        /// by AddViewer, so members that loop over it without a null check (recording,
        /// IsRequestingVideo, GetPhoto, GotoVmdSequence, RemoveViewer) need at least one AddViewer
        /// call first.
        /// </summary>
        ArrayList viewers;

        /// <summary>
        /// Polling timer: created when the list grows to its first viewer and torn down when the
        /// last one is removed.
        /// </summary>
        Timer timer;

        /// <summary>
        /// Server address and port passed to every query and play call on the viewers.
        /// </summary>
        string host = "";
        short port;
        string sequenceType = "";
        /// <summary>
        /// Passed as the last argument of every play call. The jumps set it to 1 for their own call
        /// and back to 0 afterwards, while Forward, the frame-by-frame case and the 4/8/16 speeds
        /// pass whatever value it currently holds.
        /// </summary>
        short keyFramesOnly;
        /// <summary>
        /// Time of the last frame reported through NewFrame. The tick raises NewFrame only when a
        /// newly read frame time differs from this value.
        /// </summary>
        DateTime dateTime;
        /// <summary>
        /// Reference date for server queries. Its year, month and day feed most requests, and its
        /// hour and minute are used for lookups when no frame is selected. It is refreshed whenever
        /// a viewer reports a positive current timestamp.
        /// </summary>
        DateTime dateAndTime;
        /// <summary>
        /// Both positions are reset to 0 by every jump. While they are equal, each playing case of
        /// Speed sets the speed field back to Stop right after issuing its command.
        /// </summary>
        double startPosition = 0;
        double endPosition = 0;

        /// <summary>
        /// Current speed value. The Speed setter sends commands to the viewers, while the jumps
        /// write this field directly to 0.
        /// </summary>
        int speed = 0;
        /// <summary>
        /// Timestamp that last produced a command in Speed. It is compared with Equals, so a
        /// repeated request at the same position is not resent while the viewer is still playing.
        /// It starts as a boxed int.
        /// </summary>
        object lastTimeStamp = 0;
        event EventHandler speedChanged;

        int brightness = 0;
        /// <summary>
        /// Calibration values as last applied. They start at these defaults but reach a viewer only
        /// through a setter or ChangeVideoCalibration; AddViewer does not apply them.
        /// </summary>
        int contrast = 32;
        int saturation = 32;
        event EventHandler videoCalibrationChanged;

        Size resolution = Size.Empty;
        /// <summary>
        /// Passed to each viewer on AddViewer and whenever it changes. (-1, -1) is passed through
        /// as it is until a caller sets a size.
        /// </summary>
        Size compressionResolution = new Size(-1, -1);

        /// <summary>
        /// Set by StartRecordToFile and cleared by StopRecordToFile. While it is true, the tick
        /// treats a stopped viewer as the end of playback.
        /// </summary>
        bool isRecording = false;

        /// <summary>
        /// True while the viewers show a real recorded frame. It starts true. It is cleared when a
        /// stopped viewer reports no positive timestamp, and set again when a lookup or jump finds
        /// a frame.
        /// </summary>
        bool frameSelected = true;

        string sessionId;

        event SpvNewFrameEventHandler newFrame;
        SpvVideoStreamFeatures features = defaultFeatures;
        event EventHandler videoStreamFeaturesChanged;
        /// <summary>
        /// Raised by the tick when a viewer stops while recording. Having subscribers changes that
        /// tick from setting Speed to 0 to raising this event.
        /// </summary>
        event EventHandler lastDayFrame;
        /// <summary>
        /// When GotoTimeStamp last ran; the tick measures the preserved-timestamp retry window from
        /// this moment.
        /// </summary>
        DateTime lastTimeGoToTs = DateTime.Now;
        /// <summary>
        /// Target timestamp, in the long scale of ConvertVSTimeStampToLong, that GotoTimeStamp was
        /// asked to keep; -1 means none. The tick re-seeks to it until playback lands within 10000
        /// of it or the window runs out. Every other play command clears it.
        /// </summary>
        long preservedTS = -1;

        public VSRecordedVideoStream()
            : base()
        {
            Trace.WriteLineIf(Traces.TraceConnections, "Construcción del objeto: " + this.GetHashCode());
            // Suppressing finalization here means the finalizer below does not run for this
            // instance, so cleanup relies on Dispose.
            GC.SuppressFinalize(this);
        }

        #region Propiedades

        /// <summary>
        /// Host del VMDServer que nos proporciona el vídeo.
        /// </summary>
        public string Host
        {
            get { return host; }
            set
            {
                if (host != value)
                {
                    host = value;
                }
            }
        }

        /// <summary>
        /// Puerto del VMDServer que nos proporciona el vídeo.
        /// </summary>
        public short Port
        {
            get { return port; }
            set
            {
                if (port != value)
                {
                    port = value;
                }
            }
        }

        /// <summary>
        /// Índice de la cámara.
        /// </summary>
        public short Camera
        {
            // Casts the base class's camera object to VSCamera, so a camera of any other type
            // throws InvalidCastException. IdInUnit is narrowed to short for the viewer calls.
            get { return (short)((VSCamera)base.Camera.GetObject()).IdInUnit; }
        }

        /// <summary>
        /// Tipo de la secuencia: 'A', 'E', 'C' ó 'N'.
        /// </summary>
        public string SequenceType
        {
            get { return sequenceType; }
            set { sequenceType = value; }
        }

        /// <summary>
        /// Solo obtener los frames clave.
        /// </summary>
        public short KeyFramesOnly
        {
            get { return keyFramesOnly; }
            set { keyFramesOnly = value; }
        }

        /// <summary>
        /// Si la selección de destino existe.
        /// </summary>
        bool FrameSelected
        {
            get { return frameSelected; }
            set
            {
                // The setter acts only on a change, so Features and its VideoStreamFeaturesChanged
                // event switch just on transitions. True restores defaultFeatures, and false
                // leaves only Events.
                if (frameSelected != value)
                {
                    frameSelected = value;

                    if (frameSelected)
                    {
                        Features = defaultFeatures;
                    }
                    else
                    {
                        Features = SpvVideoStreamFeatures.Events;
                    }
                }
            }
        }

        #endregion

        #region Métodos de la cámara

        /// <summary>
        /// Elimina el evento de estado de la transmision cada vez que se actualiza
        /// </summary>
        private void RemoveTimer()
        {
            // Stops the timer and unhooks timer_Tick before disposing it. The field is then nulled
            // so the null check in timer_Tick and a later AddTimer see no timer.
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= timer_Tick;
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Añade el evento de estado de la transmisión cada vez que se actualiza
        /// </summary>
        private void AddTimer()
        {
            // Creates a new Windows Forms timer on each call. AddViewer calls this only when the
            // list reaches one viewer, so adding a second viewer does not start a second timer.
            // Ticks run on the UI thread every 500 ms.
            timer = new Timer();
            timer.Tick += timer_Tick;
            timer.Interval = 500;
            timer.Start();
        }

        /// <summary>
        /// Evento de estado de la transmisión cada vez que se actualiza
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Any exception outside the inner frame-reporting block is swallowed. A failing viewer
            // therefore ends the current tick silently, and the timer keeps firing.
            try
            {
                // The timer != null test skips a tick that arrives after RemoveTimer has run.
                if (viewers != null && viewers.Count > 0 && timer != null)
                {
                    foreach (AxVideoViewer viewer in viewers)
                    {
                        // A stopped viewer while recording ends playback. With LastDayFrame
                        // subscribers, the event fires and the loop stops for this tick, skipping
                        // the remaining viewers. Without subscribers, Speed is set to 0 through
                        // the setter, which stops every viewer and raises SpeedChanged if the
                        // speed was not already 0.
                        if (isRecording && viewer.IsPlaying() == 0)
                        {
                            if (lastDayFrame != null)
                            {
                                lastDayFrame.Invoke(this, EventArgs.Empty);
                                break;
                            }

                            Speed = 0;
                        }

                        // The helper reads the timestamp and, as side effects, refreshes
                        // DateAndTime or clears FrameSelected. A positive timestamp becomes a
                        // DateTime. NewFrame fires only when that time differs from the last
                        // reported one, so a paused viewer produces no repeated frames.
                        if (frameSelected)
                        {
                            try
                            {
                                object timeStamp = RecordedVideoStreamGetCurrentTss(viewer);

                                int offset = viewer.GetEndOffset();

                                if (FxStringOperation.ConvertObjectToLong(timeStamp) > 0)
                                {
                                    DateTime dateTime = TimeStampToDateTime(timeStamp, offset);
                                    if (dateTime != this.dateTime)
                                    {
                                        this.dateTime = dateTime;
                                        SpvNewFrameEventArgs newFrameArgs = new SpvNewFrameEventArgs(new VSVideoFrame(dateTime));

                                        if (newFrame != null)
                                        {
                                            newFrame.Invoke(this, newFrameArgs);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors here are only traced, so the preserved-timestamp check
                                // below still runs for this viewer.
                                Trace.WriteLine("There was an error in VSRecordedVideoStream timer. " + ex.Message);
                            }
                        }

                        // The current position vsTS is compared with preservedTS within ±10000 in
                        // the long scale, which TimeStampToDateTime reads as ±10 seconds. At 125 s
                        // or more since the last GotoTimeStamp, the target is dropped. From 60 s
                        // on, a position outside the window replays GotoTimeStamp, which resets
                        // lastTimeGoToTs. Before 60 s, an off-target position just waits. Inside
                        // the window, the target counts as reached and is cleared.
                        if (preservedTS > 0)
                        {
                            long vsTS = ConvertVSTimeStampToLong(viewer.GetCurrentTss());
                            long offset = viewer.GetEndOffset();
                            TimeSpan timeInUnit = DateTime.Now - lastTimeGoToTs;

                            if (timeInUnit.TotalSeconds >= 125)
                            {
                                preservedTS = -1;
                            }
                            else if ((timeInUnit.TotalSeconds >= 60) && (((preservedTS + 10000) < vsTS) || ((preservedTS - 10000) > vsTS)))
                            {
                                GotoTimeStamp(preservedTS, true, false);
                            }
                            else if (((preservedTS + 10000) > vsTS) && ((preservedTS - 10000) < vsTS))
                            {
                                preservedTS = -1;
                                // Once the target is reached, a stream without a selected frame
                                // gets FrameSelected, and so full Features, back as soon as the
                                // viewer reports a positive timestamp.
                                if (!frameSelected)
                                {
                                    object timeStamp = viewer.GetCurrentTss();

                                    if (FxStringOperation.ConvertObjectToLong(timeStamp) > 0)
                                    {
                                        FrameSelected = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Añade un viewer a la camara (para tratar las multiventanas).
        /// </summary>
        public void AddViewer(object viewer)
        {
            // The cast throws InvalidCastException for any type other than AxVideoViewer.
            AxVideoViewer videoViewer = (AxVideoViewer)viewer;

            if (viewers == null)
            {
                viewers = new ArrayList();
            }

            if (videoViewer != null)
            {
                // New viewers get the current compression size and, when one is set, the session
                // id.
                videoViewer.SetVideoResolution(compressionResolution.Width, compressionResolution.Height);

                if (!string.IsNullOrEmpty(sessionId))
                {
                    videoViewer.SetSessionId(this.sessionId);
                }
            }

            viewers.Add(videoViewer);

            // Only the first viewer seeds the reported frame time and starts the timer. A zero
            // timestamp means the viewer is showing nothing yet, so DateAndTime is used instead.
            // Adding a viewer after the list has emptied starts a fresh timer.
            if (viewers.Count == 1)
            {
                object timeStamp = videoViewer.GetCurrentTss();
                if (FxStringOperation.ConvertObjectToLong(timeStamp, 0) == 0)
                {
                    dateTime = DateAndTime;
                }
                else
                {
                    dateTime = TimeStampToDateTime(timeStamp, videoViewer.GetEndOffset());
                }
                AddTimer();
            }
        }

        /// <summary>
        /// Elimina un viewer a la camara.
        /// </summary>
        public void RemoveViewer(object viewer, object sender)
        {
            AxVideoViewer videoViewer = (AxVideoViewer)viewer;

            // The timer is torn down when the list is down to one viewer before the removal, so no
            // timer keeps polling once the last viewer goes. The sender argument is not used.
            if (viewers.Count == 1)
            {
                RemoveTimer();
            }

            viewers.Remove(viewer);
        }

        /// <summary>
        /// Tipo de los visores que soporta.
        /// </summary>
        public Type ViewerType
        {
            // AddViewer and every loop in this class cast viewers to this type.
            get { return typeof(AxVideoViewer); }
        }

        #endregion

        #region Métodos de SpvVideoStream

        /// <summary>
        /// Funcionalidades del flujo de vídeo.
        /// </summary>
        public SpvVideoStreamFeatures Features
        {
            get { return this.features; }
            set
            {
                // VideoStreamFeaturesChanged is raised only when the value actually changes.
                if (this.features != value)
                {
                    this.features = value;

                    if (videoStreamFeaturesChanged != null)
                    {
                        videoStreamFeaturesChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Fecha y hora del visor o grabadora de vídeo.
        /// </summary>
        public DateTime DateAndTime
        {
            get { return this.dateAndTime; }
            set
            {
                if (dateAndTime != value)
                {
                    dateAndTime = value;
                }
            }
        }

        /// <summary>
        /// Fecha y hora del visor o grabadora de vídeo.
        /// </summary>
        public DateTime CurrentFrameDate
        {
            get
            {
                // Returns the time of the first viewer that reports a positive timestamp. The
                // timestamp is read directly, so DateAndTime and FrameSelected are left untouched.
                // With no viewers, or none reporting a positive timestamp, it falls back to the
                // local current time.
                DateTime dateTime = DateTime.Now;

                if (viewers != null && viewers.Count > 0)
                {
                    foreach (AxVideoViewer viewer in viewers)
                    {
                        object timeStamp = viewer.GetCurrentTss();

                        if (FxStringOperation.ConvertObjectToLong(timeStamp) > 0)
                        {
                            int offset = viewer.GetEndOffset();

                            dateTime = TimeStampToDateTime(timeStamp, offset);
                            break;
                        }
                    }
                }
                return dateTime;
            }
        }

        /// <summary>
        /// Fecha y hora del inicio del evento
        /// </summary>
        public DateTime EventStartTime
        {
            get
            {
                // Each non-null viewer overwrites the result, so with several viewers the last one
                // wins. DateTime.MinValue is returned when there is none.
                DateTime startTime = DateTime.MinValue;

                if (viewers != null && viewers.Count > 0)
                {
                    foreach (AxVideoViewer viewer in viewers)
                    {
                        if (viewer != null)
                        {
                            startTime = TimeStampToDateTime(viewer.GetEventStartTss(), viewer.GetEndOffset());
                        }
                    }
                }

                return startTime;
            }
        }

        /// <summary>
        /// Fecha y hora del inicio de la alarma
        /// </summary>
        public DateTime AlarmStartTime
        {
            get
            {
                // Same last-viewer-wins rule as EventStartTime, reading the viewer's alarm start
                // timestamp instead.
                DateTime startTime = DateTime.MinValue;

                if (viewers != null && viewers.Count > 0)
                {
                    foreach (AxVideoViewer viewer in viewers)
                    {
                        if (viewer != null)
                        {
                            startTime = TimeStampToDateTime(viewer.GetAlarmStartTss(), viewer.GetEndOffset());
                        }
                    }
                }

                return startTime;
            }
        }


        /// <summary>
        /// Fecha y hora del fin del evento
        /// </summary>
        public DateTime EventEndTime
        {
            get
            {
                // Same last-viewer-wins rule, reading the event end timestamp; DateTime.MinValue
                // is returned when there are no viewers.
                DateTime endTime = DateTime.MinValue;

                if (viewers != null && viewers.Count > 0)
                {
                    foreach (AxVideoViewer viewer in viewers)
                    {
                        if (viewer != null)
                        {
                            endTime = TimeStampToDateTime(viewer.GetEventEndTss(), viewer.GetEndOffset());
                        }
                    }
                }

                return endTime;
            }
        }

        /// <summary>
        /// Tipo del evento de la posición actual
        /// </summary>
        public SpvRecordedVideoType EventType
        {
            get
            {
                // Takes the event code from the last non-null viewer and maps A, E and C. An empty
                // string (no viewers) or any other code, including N, maps to Unknown.
                string cb = "";
                if (viewers != null && viewers.Count > 0)
                {
                    foreach (AxVideoViewer viewer in viewers)
                    {
                        if (viewer != null)
                        {
                            // Capturar el tipo del evento
                            cb = viewer.GetCurrentEventType();
                        }
                    }
                }

                switch (cb)
                {
                    case "A":
                        return SpvRecordedVideoType.Alarm;
                    case "E":
                        return SpvRecordedVideoType.MotionDetection;
                    case "C":
                        return SpvRecordedVideoType.Continuous;
                    default:
                        return SpvRecordedVideoType.Unknown;
                }
            }
        }

        /// <summary>
        /// Imágenes por segundo que esta grabando el vídeo actualmente.
        /// </summary>
        public string ImagesPerSecond
        {
            get
            {
                string imageFrecuence = "";
                if (viewers != null && viewers.Count > 0)
                {
                    foreach (AxVideoViewer viewer in viewers)
                    {
                        if (viewer != null)
                        {
                            // GetPeriod is clamped to at least 1 before formatting, so a period of
                            // 0 or below is reported as 1. The last non-null viewer wins, and no
                            // viewers give an empty string.
                            int period = Math.Max(viewer.GetPeriod(), 1);
                            imageFrecuence = FxStringOperation.ConvertFrequenceToString(period.ToString());
                        }
                    }
                }
                return imageFrecuence;
            }
        }

        /// <summary>
        /// Posición de inicio (%).
        /// </summary>
        public double StartPosition
        {
            get { return startPosition; }
            set
            {
                if (startPosition != value)
                {
                    startPosition = value;
                }
            }
        }

        /// <summary>
        /// Posición de fin (%).
        /// </summary>
        public double EndPosition
        {
            get { return endPosition; }
            set
            {
                if (endPosition != value)
                {
                    endPosition = value;
                }
            }
        }

        /// <summary>
        /// Posición actual
        /// </summary>
        public double CurrentPosition
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Buscar a una posición relativa marcada por dos puntos.
        /// </summary>
        public void Seek(double position)
        {
        }

        /// <summary>
        /// Busca el siguiente evento (típicamente en alarma o borrados por espacio) y 
        /// busca desde el principio del evento.
        /// </summary>
        public void NextEvent()
        {
            // Recording is stopped first and Speed set to 0, which stops every viewer through the
            // setter before the search starts.
            if (viewers != null && viewers.Count > 0)
            {
                if (IsRecording)
                {
                    this.StopRecordToFile();
                    Speed = 0;
                }

                foreach (AxVideoViewer viewer in viewers)
                {
                    if (viewer != null)
                    {

                        // Reads the current timestamp through the helper, which may refresh
                        // DateAndTime or clear FrameSelected, so the branch below sees the updated
                        // flag.
                        object timeStamp = RecordedVideoStreamGetCurrentTss(viewer);
                        object newTimeStamp = null;

                        // With a selected frame, the server searches from the current timestamp on
                        // DateAndTime's day. Without one there is no usable timestamp, so the
                        // search starts from DateAndTime's hour and minute.
                        if (FrameSelected)
                        {                         
                            newTimeStamp = viewer.GetNextEventTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, timeStamp);
                            
                        }
                        else
                        {
                            // Ponemos el tiempo a 000 segundos
                            newTimeStamp = viewer.GetNextEventTssFromDate(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, (short)DateAndTime.Hour, (short)DateAndTime.Minute, 0);
                        }

                        // Only a positive result jumps. The timer created by AddViewer is disabled
                        // during the jump. DateAndTime moves to the event's time so its day is
                        // used in the play call. The positions reset, the preserved target is
                        // cleared, and playback starts with speed argument 1 and key frames only.
                        // FrameSelected then restores full features.
                        if (newTimeStamp != null && FxStringOperation.ConvertObjectToLong(newTimeStamp) > 0)
                        {
                            timer.Enabled = false;
                            DateAndTime = TimeStampToDateTime(newTimeStamp, viewer.GetEndOffset());
                            StartPosition = 0;
                            EndPosition = 0;

                            KeyFramesOnly = 1;
                            preservedTS = -1;
                            viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, newTimeStamp, 1, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                            FrameSelected = true;
                            timer.Enabled = true;
                        }

                        // The speed field is written directly, bypassing the Speed setter, so the
                        // viewers keep playing and SpeedChanged is not raised. KeyFramesOnly goes
                        // back to 0 for later commands.
                        speed = 0;
                        KeyFramesOnly = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Busca el evento anterior (típicamente en alarma o borrados por espacio) y 
        /// busca desde el principio del evento.
        /// </summary>
        public void PreviousEvent()
        {
            if (viewers != null && viewers.Count > 0)
            {
                if (IsRecording)
                {
                    this.StopRecordToFile();
                    Speed = 0;
                }

                foreach (AxVideoViewer viewer in viewers)
                {
                    if (viewer != null)
                    {

                        object timeStamp = RecordedVideoStreamGetCurrentTss(viewer);
                        object newTimeStamp = null;

                        // Mirrors NextEvent, using the previous-event lookups: from the current
                        // timestamp, or from DateAndTime's hour and minute when no frame is
                        // selected.
                        if (FrameSelected)
                        {
                            newTimeStamp = viewer.GetPrevEventTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, timeStamp);
                        }
                        else
                        {
                            // Ponemos el tiempo a 000 segundos
                            newTimeStamp = viewer.GetPrevEventTssFromDate(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, (short)DateAndTime.Hour, (short)DateAndTime.Minute, 0);
                        }

                        if (newTimeStamp != null && FxStringOperation.ConvertObjectToLong(newTimeStamp) > 0)
                        {
                            timer.Enabled = false;
                            DateAndTime = TimeStampToDateTime(newTimeStamp, viewer.GetEndOffset());
                            StartPosition = 0;
                            EndPosition = 0;

                            KeyFramesOnly = 1;
                            preservedTS = -1;
                            viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, newTimeStamp, 1, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                            FrameSelected = true;
                            timer.Enabled = true;
                        }

                        speed = 0;
                        KeyFramesOnly = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Busca el evento actual (típicamente en alarma o borrados por espacio) y 
        /// busca desde el principio del evento.
        /// </summary>
        public void StartEvent()
        {
            if (viewers != null && viewers.Count > 0)
            {
                if (IsRecording)
                {
                    this.StopRecordToFile();
                    Speed = 0;
                }

                foreach (AxVideoViewer viewer in viewers)
                {
                    if (viewer != null)
                    {
                        object timeStamp = RecordedVideoStreamGetCurrentTss(viewer);
                        // The event start comes from the viewer itself and is only checked for
                        // null. Unlike the next and previous jumps, this one leaves the timer,
                        // DateAndTime and FrameSelected unchanged. The helper's return value is
                        // unused, but its side effects still apply.
                        object newTimeStamp = viewer.GetEventStartTss();

                        if (newTimeStamp != null)
                        {
                            StartPosition = 0;
                            EndPosition = 0;

                            KeyFramesOnly = 1;
                            preservedTS = -1;
                            viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, newTimeStamp, 1, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                        }

                        speed = 0;
                        KeyFramesOnly = 0;
                    }
                }
            }
        }

        public void AlarmEvent()
        {
            if (viewers != null && viewers.Count > 0)
            {
                if (IsRecording)
                {
                    this.StopRecordToFile();
                    Speed = 0;
                }

                foreach (AxVideoViewer viewer in viewers)
                {
                    if (viewer != null)
                    {
                        object timeStamp = RecordedVideoStreamGetCurrentTss(viewer);
                        // Same flow as StartEvent, jumping to the viewer's alarm start timestamp
                        // instead.
                        object newTimeStamp = viewer.GetAlarmStartTss();

                        if (newTimeStamp != null)
                        {

                            StartPosition = 0;
                            EndPosition = 0;

                            KeyFramesOnly = 1;
                            preservedTS = -1;
                            viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, newTimeStamp, 1, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                        }

                        speed = 0;
                        KeyFramesOnly = 0;
                    }
                }
            }
        }

        public void GotoTimeStamp(long timeStamp, bool preserverTS, bool setSeqTypeToAll)
        {
            if (viewers != null && viewers.Count > 0)
            {
                foreach (AxVideoViewer viewer in viewers)
                {
                    if (viewer != null)
                    {
                        if (setSeqTypeToAll)
                        {
                            SequenceType = "N";
                        }

                        StartPosition = 0;
                        EndPosition = 0;

                        KeyFramesOnly = 1;
                        // timeStamp is in the long scale and is divided by 10000 for the play
                        // call, so 12345000 becomes 1234.5. Playback always uses sequence type N
                        // here, and setSeqTypeToAll also stores N in SequenceType so later queries
                        // use it. The day comes from DateAndTime.
                        viewer.PlayRecordedTss(Host, Port, "N", Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, ConvertLongToVSTimeStamp(timeStamp), 1, (short)StartPosition, (short)EndPosition, KeyFramesOnly);

                        speed = 0;
                        KeyFramesOnly = 0;

                        // Each call restarts the retry clock. With preserverTS, the target is kept
                        // so timer_Tick can re-seek to it; otherwise any earlier target is
                        // dropped.
                        lastTimeGoToTs = DateTime.Now;
                        if (preserverTS)
                        {
                            preservedTS = timeStamp;
                        }
                        else
                        {
                            preservedTS = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Velocidad del vídeo (0 es parado).
        /// </summary>
        public int Speed
        {
            get { return speed; }
            set
            {
                // Ignored when the value is unchanged. The field is written before the commands
                // are sent. SpeedChanged is raised after all viewers are handled, and only when
                // the list has viewers.
                if (speed != value)
                {
                    object timeStamp = null;
                    object newTimeStamp = null;

                    speed = value;
                    if (viewers != null && viewers.Count > 0)
                    {
                        foreach (AxVideoViewer viewer in viewers)
                        {
                            if (viewer != null)
                            {
                                switch (value)
                                {
                                    // Steps back only when the viewer is idle or has moved since
                                    // the last command, so repeated requests at the same frame are
                                    // not resent. The skip-back timestamp is played at speed 1
                                    // with key frames only.
                                    case (int)SpvVideoStreamSpeed.Backward:
                                        {
                                            timeStamp = RecordedVideoStreamGetCurrentTss(viewer);

                                            if (viewer.IsPlaying() == 0 || lastTimeStamp == null || !lastTimeStamp.Equals(timeStamp))
                                            {
                                                lastTimeStamp = timeStamp;
                                                newTimeStamp = viewer.GetSkipBackTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, timeStamp);

                                                if (newTimeStamp != timeStamp)
                                                {
                                                    KeyFramesOnly = 1;
                                                    preservedTS = -1;
                                                    viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, newTimeStamp, 1, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                                                    KeyFramesOnly = 0;
                                                }
                                            }

                                            // Every playing case ends like this. With equal start
                                            // and end positions (both 0 after any jump), the field
                                            // falls back to Stop without stopping the viewer, so a
                                            // later request for the same speed passes the change
                                            // check again.
                                            if (StartPosition == EndPosition)
                                            {
                                                speed = (int)SpvVideoStreamSpeed.Stop;
                                            }

                                            break;
                                        }
                                    case (int)SpvVideoStreamSpeed.FastBackward:
                                        {
                                            timeStamp = RecordedVideoStreamGetCurrentTss(viewer);
                                            if (timeStamp != null)
                                            {
                                                // Plays backwards from the current frame with speed
                                                // argument -4. Any positions other than both 1
                                                // satisfy the test, so with the usual 0/0 the
                                                // command is reissued on every request.
                                                if (viewer.IsPlaying() == 0 || ((StartPosition != 1 || EndPosition != 1) || (lastTimeStamp == null || !lastTimeStamp.Equals(timeStamp))))
                                                {
                                                    KeyFramesOnly = 1;
                                                    preservedTS = -1;
                                                    viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, timeStamp, -4, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                                                    KeyFramesOnly = 0;
                                                    lastTimeStamp = timeStamp;
                                                }
                                            }

                                            if (StartPosition == EndPosition)
                                            {
                                                speed = (int)SpvVideoStreamSpeed.Stop;
                                            }

                                            break;
                                        }
                                    case (int)SpvVideoStreamSpeed.Stop:
                                        {
                                            // Only this case stops the viewers; the Stop fallback
                                            // in the other cases changes just the field.
                                            viewer.StopPlayer();
                                            break;
                                        }
                                    case (int)SpvVideoStreamSpeed.Forward:
                                        {
                                            // With both positions at 0, the viewer is stopped and
                                            // the start point is looked up from DateAndTime's hour
                                            // and minute. That lookup updates DateAndTime or, if
                                            // nothing is found, blanks the viewer and clears
                                            // FrameSelected. Otherwise playback resumes from the
                                            // current frame.
                                            if (StartPosition == 0 && EndPosition == 0)
                                            {
                                                viewer.StopPlayer();
                                                timeStamp = RecordedVideoStreamGetTss(viewer, Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, (short)DateAndTime.Hour, (short)DateAndTime.Minute);
                                            }
                                            else
                                            {
                                                timeStamp = RecordedVideoStreamGetCurrentTss(viewer);
                                            }

                                            if (timeStamp != null)
                                            {
                                                if (viewer.IsPlaying() == 0 || (StartPosition != 1 || EndPosition != 1) || (lastTimeStamp == null || !lastTimeStamp.Equals(timeStamp)))
                                                {
                                                    preservedTS = -1;
                                                    viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, timeStamp, 1, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                                                    lastTimeStamp = timeStamp;
                                                }
                                            }

                                            if (StartPosition == EndPosition)
                                            {
                                                speed = (int)SpvVideoStreamSpeed.Stop;
                                            }

                                            break;
                                        }
                                    case (int)SpvVideoStreamSpeed.BackwardFrameByFrame:
                                        {
                                            timeStamp = RecordedVideoStreamGetCurrentTss(viewer);
                                            if (timeStamp != null)
                                            {
                                                preservedTS = -1;
                                                // Uses the all-frames play call with speed argument
                                                // 2, starting from the current frame.
                                                viewer.PlayRecordedTss_AllFrames(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, timeStamp, 2, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                                            }

                                            if (StartPosition == EndPosition)
                                            {
                                                speed = (int)SpvVideoStreamSpeed.Stop;
                                            }

                                            break;
                                        }
                                    case (int)SpvVideoStreamSpeed.ForwardFrameByFrame:
                                        {
                                            timeStamp = RecordedVideoStreamGetCurrentTss(viewer);

                                            if (viewer.IsPlaying() == 0 || lastTimeStamp == null || !lastTimeStamp.Equals(timeStamp))
                                            {
                                                lastTimeStamp = timeStamp;
                                                // Mirrors the Backward case, using the skip-forward
                                                // lookup instead.
                                                newTimeStamp = viewer.GetSkipFwdTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, timeStamp);

                                                if (newTimeStamp != timeStamp)
                                                {
                                                    KeyFramesOnly = 1;
                                                    preservedTS = -1;
                                                    viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, newTimeStamp, 1, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                                                    KeyFramesOnly = 0;
                                                }
                                            }

                                            if (StartPosition == EndPosition)
                                            {
                                                speed = (int)SpvVideoStreamSpeed.Stop;
                                            }

                                            break;
                                        }
                                    // Speeds 4, 8 and 16 are passed straight through as the
                                    // viewer's play speed. Any other value only updates the field
                                    // and raises SpeedChanged.
                                    case 4:
                                    case 8:
                                    case 16:
                                        {
                                            timeStamp = RecordedVideoStreamGetCurrentTss(viewer);
                                            if (timeStamp != null)
                                            {
                                                preservedTS = -1;
                                                viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)DateAndTime.Year, (short)DateAndTime.Month, (short)DateAndTime.Day, timeStamp, (short)speed, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                                            }

                                            if (StartPosition == EndPosition)
                                            {
                                                speed = (int)SpvVideoStreamSpeed.Stop;
                                            }

                                            break;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }
                            }
                        }

                        if (speedChanged != null)
                        {
                            speedChanged.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }
        public event EventHandler SpeedChanged
        {
            add { speedChanged += value; }
            remove { speedChanged -= value; }
        }

        /// <summary>
        /// Cambia el brillo, contraste y saturación de la imagen.
        /// </summary>
        public void ChangeVideoCalibration(int brightness, int contrast, int saturation)
        {
            if (viewers != null && viewers.Count > 0)
            {
                foreach (AxVideoViewer viewer in viewers)
                {
                    if (viewer != null)
                    {
                        // Each value is checked on its own, so an out-of-range value is skipped
                        // and keeps its old setting while valid ones apply. The event is raised
                        // once whenever the list has viewers, even if nothing changed.
                        if (SpvCalibrationValues.CheckBrightnessValue(brightness))
                        {
                            viewer.SetBrightness((short)brightness);
                            this.brightness = brightness;
                        }

                        if (SpvCalibrationValues.CheckContrastValue(contrast))
                        {
                            viewer.SetContrast((short)contrast);
                            this.contrast = contrast;
                        }

                        if (SpvCalibrationValues.CheckSaturationValue(saturation))
                        {
                            viewer.SetColor((short)saturation);
                            this.saturation = saturation;
                        }
                    }
                }
                if (videoCalibrationChanged != null)
                {
                    videoCalibrationChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler VideoCalibrationChanged
        {
            add { videoCalibrationChanged += value; }
            remove { videoCalibrationChanged -= value; }
        }

        /// <summary>
        /// Brillo (0-255).
        /// </summary>
        public int Brightness
        {
            get { return brightness; }
            set
            {
                // An invalid value is ignored entirely. A valid one is stored even when there are
                // no viewers, but VideoCalibrationChanged fires only when there are viewers to
                // update.
                if (SpvCalibrationValues.CheckBrightnessValue(value))
                {
                    brightness = value;
                    if (viewers != null && viewers.Count > 0)
                    {
                        foreach (AxVideoViewer viewer in viewers)
                        {
                            if (viewer != null)
                            {
                                viewer.SetBrightness((short)brightness);
                            }
                        }

                        if (videoCalibrationChanged != null)
                        {
                            videoCalibrationChanged.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Contraste (0-255).
        /// </summary>
        public int Contrast
        {
            get { return contrast; }
            set
            {
                // Same validate, store and push flow as Brightness.
                if (SpvCalibrationValues.CheckContrastValue(value))
                {
                    contrast = value;
                    if (viewers != null && viewers.Count > 0)
                    {
                        foreach (AxVideoViewer viewer in viewers)
                        {
                            if (viewer != null)
                            {
                                viewer.SetContrast((short)contrast);
                            }
                        }

                        if (videoCalibrationChanged != null)
                        {
                            videoCalibrationChanged.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saturación (0-255).
        /// </summary>
        public int Saturation
        {
            get { return saturation; }
            set
            {
                // Same flow as Brightness; saturation is sent through the viewer's SetColor.
                if (SpvCalibrationValues.CheckSaturationValue(value))
                {
                    saturation = value;
                    if (viewers != null && viewers.Count > 0)
                    {
                        foreach (AxVideoViewer viewer in viewers)
                        {
                            if (viewer != null)
                            {
                                viewer.SetColor((short)saturation);
                            }
                        }

                        if (videoCalibrationChanged != null)
                        {
                            videoCalibrationChanged.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tamaño original del vídeo.
        /// </summary>
        public Size Resolution
        {
            get { return resolution; }
            set
            {
                // Only stored; unlike CompressionResolution, this value is not sent to the
                // viewers.
                if (resolution != value)
                {
                    resolution = value;
                }
            }
        }

        /// <summary>
        /// Tamaño máximo de compression del vídeo.
        /// </summary>
        public Size CompressionResolution
        {
            get { return compressionResolution; }
            set
            {
                // A changed size is pushed to the current viewers, and AddViewer applies it to
                // viewers added later.
                if (compressionResolution != value)
                {
                    compressionResolution = value;
                    if (viewers != null && viewers.Count > 0)
                    {
                        foreach (AxVideoViewer viewer in viewers)
                        {
                            if (viewer != null)
                            {
                                viewer.SetVideoResolution(compressionResolution.Width, compressionResolution.Height);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empieza a grabar el vídeo en un fichero.
        /// </summary>
        public void StartRecordToFile(string filename)
        {
            // Every non-null viewer records to the same file name, and the flag is set if any
            // viewer started. The list is not null-checked, so AddViewer must have run first.
            foreach (AxVideoViewer viewer in viewers)
            {
                if (viewer != null)
                {
                    viewer.StartRecordingToFile(filename);
                    isRecording = true;
                }
            }
        }

        /// <summary>
        /// Si está grabando actualmente.
        /// </summary>
        public bool IsRecording
        {
            get { return isRecording; }
        }

        /// <summary>
        /// Si estamos pidiendo vídeo o no.
        /// </summary>
        public bool IsRequestingVideo
        {
            get
            {
                bool isRequesting = false;

                // The result is overwritten for each viewer, so only the last non-null viewer
                // decides; it is false when there is none.
                foreach (AxVideoViewer viewer in viewers)
                {
                    if (viewer != null)
                    {
                        if (viewer.IsPlaying() == 0)
                        {
                            isRequesting = false;
                        }
                        else
                        {
                            isRequesting = true;
                        }
                    }
                }

                return isRequesting;
            }
        }

        /// <summary>
        /// Pone el identificador de la sesion
        /// </summary>
        public string SessionId
        {
            get { return sessionId; }
            set
            {
                if (sessionId != value)
                {
                    sessionId = value;
                    // Only a non-empty id is pushed to the viewers. Clearing it leaves the
                    // viewers' id as it is, and viewers added later get the id from AddViewer.
                    if (!string.IsNullOrEmpty(sessionId))
                    {
                        if (viewers != null && viewers.Count > 0)
                        {
                            foreach (AxVideoViewer viewer in viewers)
                            {
                                viewer.SetSessionId(this.sessionId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Para de grabar el vídeo en un fichero.
        /// </summary>
        public void StopRecordToFile()
        {
            // Clears the flag once any non-null viewer has been stopped. NextEvent and the other
            // jumps call this first while recording.
            foreach (AxVideoViewer viewer in viewers)
            {
                if (viewer != null)
                {
                    viewer.StopRecording();
                    isRecording = false;
                }
            }
        }

        /// <summary>
        /// Obtiene el último frame en la posición actual de reproducción.
        /// </summary>
        public Image GetPhoto()
        {
            Image image = null;

            foreach (AxVideoViewer viewer in viewers)
            {
                if (viewer != null)
                {
                    // The array from CaptureImage is decoded as an image into a Bitmap. The stream
                    // is left undisposed, which Bitmap requires while the image is in use. With
                    // several viewers only the last capture is returned, and null is returned when
                    // there are none.
                    Array lstBytesImagen = viewer.CaptureImage();
                    System.IO.MemoryStream ms = new System.IO.MemoryStream((byte[])lstBytesImagen);

                    image = new System.Drawing.Bitmap(ms);
                }
            }

            return image;
        }

        /// <summary>
        /// Ir a una secuencia seleccionada en el calendario de VMD
        /// </summary>
        public DateTime GotoVmdSequence(long timeStamp, DateTime date, ref long newTimeStamp)
        {
            // Uses the given date, not DateAndTime, for both the nearest-timestamp query and
            // playback, and leaves DateAndTime unchanged. A positive result sets newTimeStamp in
            // the long scale and returns its DateTime. Otherwise DateTime.MinValue is returned and
            // newTimeStamp keeps the caller's value. Speed and KeyFramesOnly reset per viewer, as
            // in the other jumps.
            DateTime newDateTime = DateTime.MinValue;

            // Buscar la secuencia más próxima al timestamp en la fecha indicada
            foreach (AxVideoViewer viewer in viewers)
            {
                if (viewer != null)
                {
                    object endTimestamp = viewer.GetNearestTss(Host, Port, SequenceType, Camera, (short)date.Year, (short)date.Month, (short)date.Day, ConvertLongToVSTimeStamp(timeStamp));

                    // Establecer el frame al que se ha saltado
                    if (FxStringOperation.ConvertObjectToLong(endTimestamp) > 0)
                    {
                        int offset = viewer.GetEndOffset();
                        newDateTime = TimeStampToDateTime(endTimestamp, offset);
                        newTimeStamp = ConvertVSTimeStampToLong(endTimestamp);

                        StartPosition = 0;
                        EndPosition = 0;

                        KeyFramesOnly = 1;
                        preservedTS = -1;
                        viewer.PlayRecordedTss(Host, Port, SequenceType, Camera, (short)date.Year, (short)date.Month, (short)date.Day, endTimestamp, 1, (short)StartPosition, (short)EndPosition, KeyFramesOnly);
                    }

                    speed = 0;
                    KeyFramesOnly = 0;
                }
            }

            return newDateTime;
        }


        /// <summary>
        /// Evento de imagen nueva
        /// </summary>
        public event SpvNewFrameEventHandler NewFrame
        {
            add { newFrame += value; }
            remove { newFrame -= value; }
        }

        /// <summary>
        /// Evento de actualización del stream.
        /// </summary>
        public event EventHandler VideoStreamChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Evento de actualización de las funcionalidades del stream.
        /// </summary>
        public event EventHandler VideoStreamFeaturesChanged
        {
            add { videoStreamFeaturesChanged += value; }
            remove { videoStreamFeaturesChanged -= value; }
        }

        /// <summary>
        /// Evento de actualización de la cámara.
        /// </summary>
        public event SpvCameraChangedEventHandler CameraChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Evento de último frame (terminó el vídeo).
        /// </summary>
        public event EventHandler LastDayFrame
        {
            add { lastDayFrame += value; }
            remove { lastDayFrame -= value; }
        }

        #region Métodos de apoyo

        /// <summary>
        /// Obtiene el tss actual del visor.
        /// </summary>
        object RecordedVideoStreamGetCurrentTss(AxVideoViewer viewer)
        {
            object timeStamp = 0;

            // With a selected frame, the viewer's own timestamp is used. A positive one refreshes
            // DateAndTime, while a non-positive one from a stopped viewer blanks the viewer and
            // clears FrameSelected; a playing viewer just returns its value. Without a selected
            // frame, the timestamp is computed from DateAndTime, so commands still have a start
            // point.
            if (frameSelected)
            {
                timeStamp = viewer.GetCurrentTss();

                if (FxStringOperation.ConvertObjectToLong(timeStamp) > 0)
                {
                    DateAndTime = TimeStampToDateTime(timeStamp, viewer.GetEndOffset());
                    FrameSelected = true;
                }
                else
                {
                    if (viewer.IsPlaying() == 0)
                    {
                        viewer.SetBlueScreen();
                        FrameSelected = false;
                    }
                }
            }
            else
            {
                timeStamp = DateTimeToTimeStamp(DateAndTime, viewer.GetEndOffset());
            }

            return timeStamp;
        }

        /// <summary>
        /// Obtiene el tss un visor.
        /// </summary>
        object RecordedVideoStreamGetTss(AxVideoViewer viewer, string Host, short Port, string SequenceType, short Camera, short Year, short Month, short Day, short Hour, short Minute)
        {
            // Looks up the given minute. On success, DateAndTime and FrameSelected follow the
            // found frame. On failure, the viewer is blanked, FrameSelected is cleared and the
            // reported frame time is set to the requested minute at second 0. The parameters
            // shadow the properties of the same names.
            object timeStamp = viewer.GetTss(Host, Port, SequenceType, Camera, Year, Month, Day, Hour, Minute);

            if (FxStringOperation.ConvertObjectToLong(timeStamp) > 0)
            {
                DateAndTime = TimeStampToDateTime(timeStamp, viewer.GetEndOffset());
                FrameSelected = true;
            }
            else
            {
                viewer.SetBlueScreen();
                FrameSelected = false;
                dateTime = new DateTime(Year, Month, Day, Hour, Minute, 0);
            }

            return timeStamp;
        }

        long ConvertVSTimeStampToLong(object timeStamp)
        {
            // Converts a server timestamp into a long scaled by 10000. The text is split at the
            // first comma or period, since the current culture may use either as decimal
            // separator, and the fraction is padded to four digits. For example, 1234.5 gives
            // "1234" + "5000" = 12345000, and 1234 without a separator gives 12340000.
            string timeStampStr = Convert.ToString(timeStamp);
            char[] charSeparators = new char[] { ',', '.' };
            string[] result = timeStampStr.Split(charSeparators, 2);
            timeStampStr = result[0];

            if (result.Length != 2)
            {
                timeStampStr += "0000";
            }
            else
            {
                timeStampStr += result[1];
                for (int i = result[1].Length; i < 4; i++)
                {
                    timeStampStr += "0";
                }
            }

            long timeStampLong = FxStringOperation.ConvertStringToLong(timeStampStr, 0);
            return timeStampLong;
        }

        object ConvertLongToVSTimeStamp(long timeStamp)
        {
            // Inverse of ConvertVSTimeStampToLong, returning a boxed decimal: 12345000 / 10000
            // gives 1234.5.
            decimal returnDecimal = 0;
            try
            {
                returnDecimal = Convert.ToDecimal(timeStamp);
                returnDecimal = returnDecimal / 10000;
            }
            catch
            {
            }

            return returnDecimal;
        }

        DateTime TimeStampToDateTime(object timeStamp, long offset)
        {
            // The long is read as milliseconds since the Unix epoch, with offset added as seconds
            // (×1000), then converted to ticks (×10000). For example, 1234.5 with offset 2 gives
            // 12345000 + 2000 = 12347000 ms, which is the epoch plus 12347 seconds. The result has
            // DateTimeKind Unspecified.
            long timeStampLong = ConvertVSTimeStampToLong(timeStamp);
            timeStampLong = timeStampLong + (offset * 1000);

            DateTime dateTime = new DateTime(1970, 1, 1).AddTicks(timeStampLong * 10000);
            return dateTime;
        }

        object DateTimeToTimeStamp(DateTime date, long offset)
        {
            // Inverse of TimeStampToDateTime for the same offset. Ticks since the epoch divided by
            // 10000 give milliseconds, the offset in seconds is subtracted, and the result is
            // scaled down to a server timestamp. For example, the epoch plus 12347 seconds with
            // offset 2 gives 12347000 − 2000 = 12345000, returned as 1234.5.
            long tick = date.Ticks - new DateTime(1970, 1, 1).Ticks;
            tick = tick / 10000;
            tick -= (offset * 1000);

            return ConvertLongToVSTimeStamp(tick);
        }

        #endregion

        #endregion

        #region Métodos para soportar IDisposable.

        bool isDisposed = false;

        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        public void Dispose()
        {
            // Raises Disposed once through Dispose(true); a second call does nothing.
            if (!this.isDisposed)
            {
                GC.SuppressFinalize(this);
                Dispose(true);
            }
        }

        protected void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                // The flag is set before Disposed is raised, so a handler that calls Dispose again
                // returns immediately. The event is raised only when disposing, never from the
                // finalizer.
                isDisposed = true;

                if (disposing && disposed != null)
                {
                    disposed(this, EventArgs.Empty);
                }
            }
        }

        ~VSRecordedVideoStream()
        {
            // Runs only if finalization has not been suppressed, and both constructors suppress
            // it.
            Trace.WriteLineIf(Traces.TraceConnections, "Destrucción del objeto: " + this.GetHashCode());

            if (!this.isDisposed)
            {
                Dispose(false);
            }
        }

        event EventHandler disposed;
        public event EventHandler Disposed
        {
            add { this.disposed += value; }
            remove { this.disposed -= value; }
        }
        #endregion

        #region Métodos para soportar ISerializable.

        public VSRecordedVideoStream(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Trace.WriteLineIf(Traces.TraceConnections, "Construcción del objeto: " + this.GetHashCode());
            GC.SuppressFinalize(this);

            // Reads the names written by GetObjectData. The viewers, timer, speed and calibration
            // start from their field defaults, and frameSelected starts true.
            host = info.GetString("host");
            port = info.GetInt16("port");
            dateAndTime = info.GetDateTime("dateAndTime");
            sequenceType = info.GetString("sequenceType");
            startPosition = info.GetInt32("startPosition");
            endPosition = info.GetInt32("endPosition");
            keyFramesOnly = info.GetInt16("keyFramesOnly");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, then the names read back by the serialization
            // constructor; a name changed here needs the same change there.
            base.GetObjectData(info, context);

            info.AddValue("host", host);
            info.AddValue("port", port);
            info.AddValue("dateAndTime", dateAndTime);
            info.AddValue("sequenceType", sequenceType);
            info.AddValue("startPosition", startPosition);
            info.AddValue("endPosition", endPosition);
            info.AddValue("keyFramesOnly", keyFramesOnly);
        }
        #endregion
    }
}
