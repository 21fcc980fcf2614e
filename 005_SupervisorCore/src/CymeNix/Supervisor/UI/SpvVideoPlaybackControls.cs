/*
 * Drives one ISpvVideoStream from a set of playback commands: go backwards, rewind, previous
 * frame, play/pause, next frame, fast play, go forward and local recording. For each command it
 * exposes a Visible flag, an Enabled flag and, for some, an integer State, each paired with a
 * *Changed event that a UI can bind to. Most commands first end any local recording and pause
 * through DoPause, then write StartPosition, EndPosition and Speed to the stream and update the
 * State properties. Enabled getters compute their value from the stream's Features flags and
 * disableAll. Their setters ignore the assigned value and only raise the change event, so
 * RefreshEnabledValues acts as a notifier. Local recording saves an SpvLocalRecordingEvent,
 * records into that event's video file, and on stop stamps the end time and updates the event.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using System.Windows.Forms;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Video;
using System.Diagnostics;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Security;

namespace CymeNix.Supervisor.UI 
{    
    /// <summary>
    /// Declares palette and command-image sizing for the framework; each FxCommand below supplies
    /// its own PaletteColor and ImageRow within that layout.
    /// </summary>
    [FxClass(PaletteStates = 4, CommandImageWidth = 38, CommandImageHeight = 38, CommandImageSpacingWidth = 40, CommandImageSpacingHeight =40, Translate=false, Viewers=FxClassViewers.Grid)]    
    public class SpvVideoPlaybackControls: FxObject
    {
        /// <summary>
        /// Copied into each SpvLocalRecordingEvent that DoRecord creates; nothing else in this
        /// class reads it.
        /// </summary>
        FxReference unit;
        /// <summary>
        /// Flag set of commands to show; each *Visible getter tests its own single flag against it.
        /// </summary>
        SpvVideoEventsAndPlaybackControlsCommands visiblesFeatures;
                
        [FxProperty(NoUI=true, NoDB=true)]
        public FxReference Unit
        {
            get { return unit; }
            set { if (unit != value) { unit = value; } }
        }

        /// <summary>
        /// Re-announces every Enabled flag from the current Features. Assigning true or false only
        /// raises each EnabledChanged event, because the setters ignore the value; listeners then
        /// read the getters, which also apply disableAll. CanChangeSpeed governs play/pause, fast
        /// play and rewind, and CanSeek governs frame stepping and go forward/backwards. When there
        /// is no stream, no event is raised at all.
        /// </summary>
        void RefreshEnabledValues()
        {
            if (VideoStream != null)
            {
                if ((VideoStream.Features & SpvVideoStreamFeatures.CanChangeSpeed) == SpvVideoStreamFeatures.CanChangeSpeed)
                {
                    PlayPauseEnabled = true;
                    FastPlayEnabled = true;
                    RewindEnabled = true;
                }
                else
                {
                    PlayPauseEnabled = false;
                    FastPlayEnabled = false;
                    RewindEnabled = false;
                }

                if ((VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek)
                {
                    NextFrameEnabled = true;
                    PrevFrameEnabled = true;
                    GoForwardEnabled = true;
                    GoBackwardsEnabled = true;
                }
                else
                {
                    NextFrameEnabled = false;
                    PrevFrameEnabled = false;
                    GoForwardEnabled = false;
                    GoBackwardsEnabled = false;
                }

                // Either the live or the recorded local-recording capability enables the command,
                // the same test the LocalRecordingEnabled getter uses.
                if ((VideoStream.Features & SpvVideoStreamFeatures.CanRecordLiveVideoLocally) == SpvVideoStreamFeatures.CanRecordLiveVideoLocally ||
                    (VideoStream.Features & SpvVideoStreamFeatures.CanRecordRecordedVideoLocally) == SpvVideoStreamFeatures.CanRecordRecordedVideoLocally)
                {
                    LocalRecordingEnabled = true;
                }
                else
                {
                    LocalRecordingEnabled = false;
                }
            }
        }
        /// <summary>
        /// Returns play/pause, fast play, rewind and recording indicators to 0; GoForwardState and
        /// GoBackwardsState are left as they are.
        /// </summary>
        void ResetPlaybackStates()
        {
            PlayPauseState = 0;
            FastPlayState = 0;
            RewindState = 0;

            LocalRecordingState = 0;
        }

        public SpvVideoEventsAndPlaybackControlsCommands VisiblesFeatures
        {
            get { return visiblesFeatures; }
            set
            {
                if (visiblesFeatures != value)
                {
                    visiblesFeatures = value;
                }
            }
        }

        /// <summary>
        /// Every new frame re-raises all Enabled notifications, so bound controls follow the
        /// stream's features as frames arrive.
        /// </summary>
        void videoStream_NewFrame(object sender, SpvNewFrameEventArgs args)
        {
            RefreshEnabledValues();
        }

        ISpvVideoStream videoStream;
        [FxProperty(NoDB=true, NoUI=true)]
        public ISpvVideoStream VideoStream
        {
            get { return videoStream; }
            set
            {
                if (videoStream != value)
                {
                    // Handlers are detached from the old stream before the swap so that a replaced
                    // stream no longer calls into this object; the same three handlers are then
                    // attached to the new one.
                    if (videoStream != null)
                    {
                        videoStream.NewFrame -= new SpvNewFrameEventHandler(videoStream_NewFrame);
                        videoStream.VideoStreamFeaturesChanged -= new EventHandler(videoStream_VideoStreamFeaturesChanged);
                        videoStream.SpeedChanged -= new EventHandler(videoStream_SpeedChanged);
                    }
                    videoStream = value;
                    if (videoStream != null)
                    {
                        videoStream.NewFrame += new SpvNewFrameEventHandler(videoStream_NewFrame);
                        videoStream.VideoStreamFeaturesChanged += new EventHandler(videoStream_VideoStreamFeaturesChanged);
                        videoStream.SpeedChanged += new EventHandler(videoStream_SpeedChanged);
                    }
                }
                // Runs even when the assigned stream equals the current one, so reassigning the
                // same stream also re-notifies.
                RefreshEnabledValues();
            }
        }

        void videoStream_VideoStreamFeaturesChanged(object sender, EventArgs e)
        {
            RefreshEnabledValues();
        }

        void videoStream_SpeedChanged(object sender, EventArgs e)
        {
            // Any speed change reported while the stream is recording ends the recording through
            // DoStopRecord, which also closes its event, before re-notifying.
            if (VideoStream.IsRecording)
                DoStopRecord();

            RefreshEnabledValues();                
        }

        #region GoBackwards

        [FxCommand(PaletteColor=0, ImageRow = 12)]
        public void GoBackwards()
        {
            if (VideoStream != null)
            {
                // Recording is stopped first so its event gets an end time. DoPause then sets
                // speed 0 and resets the indicators.
                if (VideoStream.IsRecording)
                    DoStopRecord();

                DoPause();
                // Only when GoBackwardsState is 0 are positions 0/0 and speed -2 written; for any
                // other state the stream stays paused.
                if (GoBackwardsState == 0)
                {
                    VideoStream.StartPosition = 0;
                    VideoStream.EndPosition = 0;
                    VideoStream.Speed = -2;
                }
            }
            // Repeats the reset that DoPause already did when a stream exists; this covers the
            // no-stream case. GoBackwardsClicked is raised either way.
            ResetPlaybackStates();
            if (GoBackwardsClicked != null)
                GoBackwardsClicked(this, EventArgs.Empty);

        }
        public event EventHandler GoBackwardsClicked;

        public bool GoBackwardsVisible
        {
            get
            {
                return (VisiblesFeatures & SpvVideoEventsAndPlaybackControlsCommands.GoBackwards) == SpvVideoEventsAndPlaybackControlsCommands.GoBackwards;
            }
        }
        
        public event EventHandler GoBackwardsEnabledChanged;
        public bool GoBackwardsEnabled
        {
            get 
            { 
                // Unlike most Enabled flags, this is also true whenever GoBackwardsState is 2,
                // regardless of stream or DisableAll.
                return (VideoStream != null && !disableAll && (VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek) || GoBackwardsState == 2; 
            }
            set
            {
                if (GoBackwardsEnabledChanged != null)
                    GoBackwardsEnabledChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Never assigned inside this class; GoBackwards and GoBackwardsEnabled only read it.
        /// </summary>
        int goBackwardsState;
        public event EventHandler GoBackwardsStateChanged;
        public int GoBackwardsState
        {
            get { return goBackwardsState; }
            set
            {
                if (goBackwardsState != value)
                {
                    goBackwardsState = value;
                    if (GoBackwardsStateChanged != null)
                        GoBackwardsStateChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Rewind

        [FxCommand(PaletteColor=1, ImageRow = 9)]
        public void Rewind()
        {
            if (VideoStream != null)
            {
                if (VideoStream.IsRecording)
                    DoStopRecord();

                DoPause();
                // Uses the same 1/-1 position pair as DoPlay, but with speed -1.
                VideoStream.StartPosition = 1;
                VideoStream.EndPosition = -1;
                VideoStream.Speed = -1;
            }

            // These assignments sit outside the null check, so the indicators change even with no
            // stream: play/pause 2, rewind 1, fast play and recording 0.
            PlayPauseState = 2;
            FastPlayState = 0;
            RewindState = 1;

            LocalRecordingState = 0;
        }

        public bool RewindVisible
        {
            get
            {
                return (VisiblesFeatures & SpvVideoEventsAndPlaybackControlsCommands.Rewind) == SpvVideoEventsAndPlaybackControlsCommands.Rewind;
            }
        }
        public event EventHandler RewindEnabledChanged;
        public bool RewindEnabled
        {
            get { return VideoStream != null && !disableAll && (VideoStream.Features & SpvVideoStreamFeatures.CanChangeSpeed) == SpvVideoStreamFeatures.CanChangeSpeed; }
            set
            {
                if (RewindEnabledChanged != null)
                    RewindEnabledChanged(this, EventArgs.Empty);
            }
        }

        int rewindState;
        public event EventHandler RewindStateChanged;
        public int RewindState
        {
            get { return rewindState; }
            set
            {
                if (rewindState != value)
                {
                    rewindState = value;
                    if (RewindStateChanged != null)
                        RewindStateChanged(this, EventArgs.Empty);
                }


            }
        }

        #endregion

        #region PrevFrame

        [FxCommand(PaletteColor=2, ImageRow=6)]
        public void PrevFrame()
        {
            if (VideoStream != null)
            {
                if (VideoStream.IsRecording)
                    DoStopRecord();

                DoPause();
                // Writes the 1/1 position pair with speed -1; NextFrame uses the same pair with
                // speed 1.
                VideoStream.StartPosition = 1;
                VideoStream.EndPosition = 1;
                VideoStream.Speed = -1;
            }
            ResetPlaybackStates();
        }

        public bool PrevFrameVisible
        {
            get
            {
                return (VisiblesFeatures & SpvVideoEventsAndPlaybackControlsCommands.PrevFrame) == SpvVideoEventsAndPlaybackControlsCommands.PrevFrame;
            }
        }
        public event EventHandler PrevFrameEnabledChanged;
        public bool PrevFrameEnabled
        {
            get { return VideoStream != null && !disableAll && (VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek; }
            set
            {
                if (PrevFrameEnabledChanged != null)
                    PrevFrameEnabledChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region PlayPause

        [FxCommand(PaletteColor=3, ImageRow=0)]
        public void PlayPause()
        {
            if (VideoStream != null)
            {
                // Toggles on the exact speed value: 0 plays, and any other speed, including
                // negative or fast rates, pauses. For example, a press during fast play at speed 8
                // stops recording and pauses.
                if (VideoStream.Speed == 0)
                {
                    DoPlay();
                }
                else
                {
                    if (VideoStream.IsRecording)
                        DoStopRecord();

                    DoPause();
                }
                // Clears the fast play and rewind indicators in both branches; PlayPauseState
                // itself was already set by DoPlay to 1 or by DoPause to 0.
                FastPlayState = 0;
                RewindState = 0;
                
                LocalRecordingState = 0;
            }
        }

        /// <summary>
        /// Dereferences VideoStream without a check; the callers in this class read VideoStream
        /// before calling it.
        /// </summary>
        internal void DoPlay()
        {
            VideoStream.StartPosition = 1;
            VideoStream.EndPosition = -1;
            VideoStream.Speed = 1;
            
            PlayPauseState = 1;
        }

        /// <summary>
        /// Speed 0 is written only when a stream exists, but the indicators are always reset, so
        /// callers that pause first must set their own states afterwards.
        /// </summary>
        internal void DoPause()
        {
            if (videoStream != null)
            {
                VideoStream.Speed = 0;
            }
            ResetPlaybackStates();
        }

        public bool PlayPauseVisible
        {
            get
            {
                return (VisiblesFeatures & SpvVideoEventsAndPlaybackControlsCommands.PlayPause) == SpvVideoEventsAndPlaybackControlsCommands.PlayPause;
            }
        }

        public event EventHandler PlayPauseEnabledChanged;
        public bool PlayPauseEnabled
        {
            get
            {
                return VideoStream != null && !disableAll && (VideoStream.Features & SpvVideoStreamFeatures.CanChangeSpeed) == SpvVideoStreamFeatures.CanChangeSpeed;
            }
            set
            {
                if (PlayPauseEnabledChanged != null)
                    PlayPauseEnabledChanged(this, EventArgs.Empty);
            }
        }

        int playPauseState;
        public event EventHandler PlayPauseStateChanged;

        public int PlayPauseState
        {
            get { return playPauseState; }
            set
            {
                if (playPauseState != value)
                {
                    playPauseState = value;
                    if (PlayPauseStateChanged != null)
                        PlayPauseStateChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region  NextFrame

        [FxCommand(PaletteColor=4, ImageRow=5)]
        public void NextFrame()
        {
            if (VideoStream != null)
            {
                if (VideoStream.IsRecording)
                    DoStopRecord();

                DoPause();
                VideoStream.StartPosition = 1;
                VideoStream.EndPosition = 1;
                VideoStream.Speed = 1;
            }
            ResetPlaybackStates();
        }

        public bool NextFrameVisible
        {
            get
            {
                return (VisiblesFeatures & SpvVideoEventsAndPlaybackControlsCommands.NextFrame) == SpvVideoEventsAndPlaybackControlsCommands.NextFrame;
            }
        }

        public event EventHandler NextFrameEnabledChanged;
        public bool NextFrameEnabled
        {
            get { return VideoStream != null && !disableAll && (VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek; }
            set
            {
                if (NextFrameEnabledChanged != null)
                    NextFrameEnabledChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region FastPlay

        [FxCommand(PaletteColor=5, ImageRow=7)]
        public void FastPlay()
        {
            if (VideoStream != null)
            {
                if (VideoStream.IsRecording)
                    DoStopRecord();

                // FastPlayState is read before DoPause because DoPause resets it to 0; without
                // this, every press would start at speed 4.
                int state = FastPlayState;
                DoPause();
                VideoStream.StartPosition = 1;
                VideoStream.EndPosition = -1;
                // Successive presses move the state 0→1→2→3 with speeds 4, 8 and 16. A fourth
                // press from state 3 leaves the speed at 0 from DoPause and stores state 0. Any
                // other stored value matches no case and also leaves the stream paused with state
                // 0.
                switch (state)
                {
                    case 0:
                        VideoStream.Speed = 4; FastPlayState = 1;
                        break;
                    case 1:
                        VideoStream.Speed = 8; FastPlayState = 2;
                        break;
                    case 2:
                        VideoStream.Speed = 16; FastPlayState = 3;
                        break;
                    case 3:
                        FastPlayState = 0;
                        break;
                }
            }

            // As in Rewind, these run even when there is no stream.
            PlayPauseState = 2;
            RewindState = 0;

            LocalRecordingState = 0;
        }

        public bool FastPlayVisible
        {
            get
            {
                return (VisiblesFeatures & SpvVideoEventsAndPlaybackControlsCommands.FastPlay) == SpvVideoEventsAndPlaybackControlsCommands.FastPlay;
            }
        }

        public event EventHandler FastPlayEnabledChanged;
        public bool FastPlayEnabled
        {
            get 
            { 
                return VideoStream != null && !disableAll && (VideoStream.Features & SpvVideoStreamFeatures.CanChangeSpeed) == SpvVideoStreamFeatures.CanChangeSpeed; 
            }
            set
            {
                if (FastPlayEnabledChanged != null)
                    FastPlayEnabledChanged(this, EventArgs.Empty);
            }
        }


        int fastPlayState;
        public event EventHandler FastPlayStateChanged;
        public int FastPlayState
        {
            get { return fastPlayState; }
            set
            {
                if (fastPlayState != value)
                {
                    fastPlayState = value;
                    if (FastPlayStateChanged != null)
                        FastPlayStateChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region GoForward

        [FxCommand(PaletteColor=6, ImageRow=11)]
        public void GoForward()
        {
            if (VideoStream != null)
            {
                if (VideoStream.IsRecording)
                    DoStopRecord();

                DoPause();
                // Mirrors GoBackwards: only state 0 writes positions 0/0 with speed 3, and
                // GoForwardClicked is raised afterwards in every case.
                if( GoForwardState == 0 )
                {
                    VideoStream.StartPosition = 0;
                    VideoStream.EndPosition = 0;
                    VideoStream.Speed = 3;
                }
            }
            ResetPlaybackStates();
            if (GoForwardClicked != null)
                GoForwardClicked(this, EventArgs.Empty);
        }

        public event EventHandler GoForwardClicked;
        public bool GoForwardVisible
        {
            get
            {
                return (VisiblesFeatures & SpvVideoEventsAndPlaybackControlsCommands.GoForward) == SpvVideoEventsAndPlaybackControlsCommands.GoForward;
            }
        }
        public event EventHandler GoForwardEnabledChanged;
        public bool GoForwardEnabled
        {
            get 
            { 
                // Also true whenever GoForwardState is 2, regardless of stream or DisableAll.
                return (VideoStream != null && !disableAll && (VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek) || GoForwardState == 2;
            }
            set
            {
                if (GoForwardEnabledChanged != null)
                    GoForwardEnabledChanged(this, EventArgs.Empty);
            }
        }

        int goForwardState;
        public event EventHandler GoForwardStateChanged;
        public int GoForwardState
        {
            get { return goForwardState; }
            set
            {
                if (goForwardState != value)
                {
                    goForwardState = value;
                    if (GoForwardStateChanged != null)
                        GoForwardStateChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region LocalRecording

        /// <summary>
        /// When set, LocalRecording asks it for remote-task permission; when null, that check is
        /// skipped and recording is allowed.
        /// </summary>
        SpvClientConnection clientConnection;
        [FxProperty(NoUI=true)]
        public SpvClientConnection ClientConnection
        {
            get { return clientConnection; }
            set
            {
                if( clientConnection != value )
                {
                    clientConnection = value;
                }
            }
        }

        [FxCommand(PaletteColor=7, ImageRow=3)]
        [FxAccessPermissions(FxAccessLevel.New | FxAccessLevel.Edit | FxAccessLevel.Execute | FxAccessLevel.Delete | FxAccessLevel.View, typeof(SpvDownloadVideoSectionPermission))]
        public void LocalRecording()
        {
            // Toggle: starts recording when the stream is not recording, otherwise stops the
            // recording and pauses.
            if (!VideoStream.IsRecording)
            {
                bool permissions = true;
                if (clientConnection != null)
                {
                    // Resolves the camera and then its unit; if either is missing, unit stays null
                    // and permission stays true.
                    SpvCamera camera = videoStream.Camera == null ? null : videoStream.Camera.GetObject() as SpvCamera;
                    SpvSingleUnit unit = (camera != null && camera.Unit != null) ? camera.Unit.GetFullObject() as SpvSingleUnit : null;
                    if (unit != null)
                    {
                        permissions = clientConnection.IsAllowedRemoteTask(unit, unit.GetConnectionLevel(), SpvAllowedTask.local_recording);
                        if (!permissions)
                        {
                            // The message includes the unit's name; because permissions is now
                            // false, nothing further happens.
                            FxFramework.Client.ApplicationMessages.ShowMessageBox(FxFramework.Framework.Translator.GetLocalizedString("!strExceptionLocalRecordingRemotePermission", unit.Name), "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                        }
                    }
                }

                if (permissions)
                {
                    // A paused stream is first started with DoPlay, which sets positions 1/-1 and
                    // PlayPauseState 1, before the speed is replaced.
                    if (VideoStream.Speed == 0)
                        DoPlay();

                    // Speed 2 when the stream can record recorded video locally, and 4 otherwise.
                    // It is written before DoRecord because the SpeedChanged handler ends any
                    // recording in progress.
                    if ((VideoStream.Features & SpvVideoStreamFeatures.CanRecordRecordedVideoLocally) == SpvVideoStreamFeatures.CanRecordRecordedVideoLocally)
                        VideoStream.Speed = 2;
                    else
                        VideoStream.Speed = 4;

                    DoRecord();
                    // PlayPauseState becomes 2 only if recording actually started; on failure
                    // DoRecord has already stopped and paused.
                    if (VideoStream.IsRecording)
                        PlayPauseState = 2;
                }

            }
            else
            {
                DoStopRecord();
                DoPause();
            }
        }
        /// <summary>
        /// Event for the recording in progress; non-null from DoRecord until DoStopRecord or the
        /// failure path clears it.
        /// </summary>
        SpvLocalRecordingEvent localRecordingEvent;
        internal void DoRecord()
        {
            // The event is saved before recording starts. Its VideoFile.FileName then names the
            // target file, and StartTime is the current frame's date.
            localRecordingEvent = new SpvLocalRecordingEvent();
            localRecordingEvent.Unit = Unit;
            localRecordingEvent.Camera = VideoStream.Camera;
            localRecordingEvent.LocalRecording = true;
            localRecordingEvent.StartTime = VideoStream.CurrentFrameDate;
            localRecordingEvent.DefaultDescription();
            localRecordingEvent.Save();

            try
            {   
                // Start recording               
                Trace.WriteLine("Start recording to file: " + localRecordingEvent.VideoFile.FileName);
                videoStream.StartRecordToFile(localRecordingEvent.VideoFile.FileName);

                LocalRecordingState = 1;
            }
            catch (Exception e)
            {
                if( localRecordingEvent != null && localRecordingEvent.VideoFile != null )
                    Trace.WriteLine("Error recording to file: " + localRecordingEvent.VideoFile.FileName);

                // Reporting depends on execution mode: a server only traces. A client whose
                // computer name differs from the server's name gets a client-specific message box,
                // and the remaining cases get the general one.
                if (FxFramework.Client.ExecutionMode == FxExecutionModes.Server)
                    Trace.WriteLine("Error saving video " + localRecordingEvent.VideoFile.FileName + ": " + e.Message);
                else
                {
                    if (FxFramework.Client.ExecutionMode == FxExecutionModes.Client && FxFramework.Client.ComputerName != FxFramework.Client.ComputerServerName)
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorRecVideoFromClient", e, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                    else
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorRecVideo", e, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                }

                // The cached version of the saved event is deleted so no event remains for a
                // failed recording. The field is cleared before DoStopRecord, so DoStopRecord does
                // not stamp or update the deleted event.
                localRecordingEvent = (SpvLocalRecordingEvent)localRecordingEvent.GetCachedVersion();
                localRecordingEvent.Delete();
                localRecordingEvent = null;
                DoStopRecord();
                DoPause();
            }
        }
        /// <summary>
        /// Stops file recording and sets the indicator to 0. If an event is open, it stamps EndTime
        /// with the current frame date and updates it; clearing the field means a second call
        /// leaves the event alone.
        /// </summary>
        internal void DoStopRecord()
        {
            // Stop recording               
            videoStream.StopRecordToFile();

            LocalRecordingState = 0;

            if (localRecordingEvent != null)
            {
                localRecordingEvent.EndTime = videoStream.CurrentFrameDate;
                localRecordingEvent.Update();
                localRecordingEvent = null;
            }
        }

        public bool LocalRecordingVisible
        {
            get
            {
                return (VisiblesFeatures & SpvVideoEventsAndPlaybackControlsCommands.LocalRecording) == SpvVideoEventsAndPlaybackControlsCommands.LocalRecording;
            }
        }

        public event EventHandler LocalRecordingEnabledChanged;
        public bool LocalRecordingEnabled
        {
            get 
            { 
                // Either local-recording capability is enough, the same test RefreshEnabledValues
                // uses.
                return VideoStream != null && !disableAll && ((VideoStream.Features & SpvVideoStreamFeatures.CanRecordLiveVideoLocally) == SpvVideoStreamFeatures.CanRecordLiveVideoLocally ||
                                                    (VideoStream.Features & SpvVideoStreamFeatures.CanRecordRecordedVideoLocally) == SpvVideoStreamFeatures.CanRecordRecordedVideoLocally); 
            }
            set
            {
                if (LocalRecordingEnabledChanged != null)
                    LocalRecordingEnabledChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 1 after DoRecord starts a recording; 0 after DoStopRecord or after any command that
        /// resets the indicators.
        /// </summary>
        int localRecordingState;
        public event EventHandler LocalRecordingStateChanged;
        public int LocalRecordingState
        {
            get { return localRecordingState; }
            set
            {
                if (localRecordingState != value)
                {
                    localRecordingState = value;
                    if (LocalRecordingStateChanged != null)
                        LocalRecordingStateChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        /// <summary>
        /// When true, every Enabled getter returns false, except GoForwardEnabled and
        /// GoBackwardsEnabled while their state is 2.
        /// </summary>
        private bool disableAll = false;
        public bool DisableAll
        {
            get { return disableAll;}
            set
            { 
                // Only an actual change re-notifies; the getters read the field directly, so the
                // refresh just prompts listeners to re-read them.
                if (disableAll != value)
                {
                    disableAll = value;
                    RefreshEnabledValues();
                }
            }
        }

    }
}
