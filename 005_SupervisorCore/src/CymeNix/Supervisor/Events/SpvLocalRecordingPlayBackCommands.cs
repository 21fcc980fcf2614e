/*
 * Drives playback of a recorded MPEG stream from a toolbar: play/pause toggle, single-frame step
 * and fast forward, all done by setting or reading the stream's Speed. Speed 0 means stopped, 1
 * means playing and 2 means going forward; the SpeedChanged handler turns these values into
 * PlayState and GoForwardState, whose change events let the UI show which button is active. The
 * stream and the unit are also passed to an embedded photo-controls object, which is disposed
 * together with this one.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.Events
{
    [FxClass(CommandImageSpacingWidth = 40, CommandImageSpacingHeight = 40, CommandImageWidth = 38, CommandImageHeight = 38, CommandImage = "SpvVideoPlaybackControlsCommands.png", UIClass = true, Viewers = FxClassViewers.Default | FxClassViewers.Grid | FxClassViewers.UIForm)]
    public class SpvLocalRecordingPlayBackCommands : FxObject, IDisposable
    {
	    SpvMpegVideoStream videoStream;
        FxToolBar videoPlaybackToolBar;
        private int playState;
        private int goForwardState;
        private SpvLocalPhotoControls localPhotoControls;

        public SpvLocalRecordingPlayBackCommands()
        {
            VideoPlaybackToolBar = new FxToolBar(this);
            localPhotoControls = new SpvLocalPhotoControls();
            // The embedded photo controls are built with their last-photo view hidden.
            localPhotoControls.LastPhotoVisible = false;

            

        }

        /// <summary>
        /// Not stored here; reads and writes go straight to the photo controls.
        /// </summary>
        [FxProperty(ReferencedClass=typeof(SpvVirtualUnit), NoUI=true)]
        public FxReference Unit
        {
            set { localPhotoControls.Unit = value; }
            get { return localPhotoControls.Unit; }
        }


        [FxProperty(NoDB = true, NoUI=true)]
        public SpvMpegVideoStream VideoStream
        {
            set
            {
                // Assigning the same stream again is ignored, so its handler is never subscribed
                // twice.
                if (videoStream != value)
                {
                    if (videoStream != null)
                    {
                        // Unsubscribes from the outgoing stream; this removal matches the earlier
                        // subscription because delegates for the same method and target compare
                        // equal.
                        videoStream.SpeedChanged -= new EventHandler(videoStream_SpeedChanged);
                    }
                    
                    videoStream = value;

                    // The photo controls always receive the new stream, including null.
                    localPhotoControls.VideoStream = videoStream;
                    
                    if (videoStream != null)
                    {
                        videoStream.SpeedChanged += new EventHandler(videoStream_SpeedChanged);
                        // Called once right away so both state properties match the new stream's
                        // current speed before its first change.
                        videoStream_SpeedChanged(videoStream, EventArgs.Empty);    
                    }



                }
            }
            get { return videoStream; }
        }

        private void videoStream_SpeedChanged(object sender, EventArgs e)
        {
            if (videoStream != null)
            {
                // Speed 0 clears both states, 1 sets only PlayState and 2 sets only
                // GoForwardState; any other speed leaves both states as they were.
                switch (videoStream.Speed)
                {
                    case 0:
                        this.PlayState = 0;
                        this.GoForwardState = 0;
                        break;
                    case 1:
                        this.PlayState = 1;
                        this.GoForwardState = 0;
                        break;
                    case 2:
                        this.PlayState = 0;
                        this.GoForwardState = 1;
                        break;
                }

            }
        }


        [FxProperty(MaxPerRow = 2, NoDB=true, Wrapper = FxPropertyWrapperStyle.Box, Vertical = false)]
        public FxToolBar VideoPlaybackToolBar
        {
            set { videoPlaybackToolBar = value; }
            get { return videoPlaybackToolBar; }
        }


        [FxCommand(Sites = FxCommandSites.ObjectPanel, ImageRow = 0)]
        public void Play()
        {
            if (videoStream != null)
            {
                // Works as a toggle: any nonzero speed, fast forward included, stops playback, and
                // a stopped stream starts at speed 1.
                if (videoStream.Speed != 0)
                {
                    videoStream.Speed = 0;
                }
                else
                {
                    videoStream.Speed = 1;
                }
            }
        }

        /// <summary>
        /// Stops playback without toggling; it has no command attribute, so it is not a toolbar
        /// button.
        /// </summary>
        public void Pause()
        {
            if (videoStream != null) videoStream.Speed = 0;
        }


        [FxProperty(NoDB = true, NoUI = true)]
        public int PlayState
        {
            set 
            {
                // Raises PlayStateChanged on every assignment, even when the value does not
                // change.
                playState = value;
                if (PlayStateChanged != null)
                    this.PlayStateChanged(this, EventArgs.Empty);
            }
            get { return playState; }
        }

        public event System.EventHandler PlayStateChanged;


        [FxCommand(Sites = FxCommandSites.ObjectPanel, ImageRow = 5)]
        public void NextFrame()
        {
            if (videoStream == null)
                return;
            // Stops playback first, so the stream ends up stopped after stepping one frame.
            if (videoStream.Speed != 0)
            {
                videoStream.Speed = 0;
            }
            videoStream.NextFrame();
        }

        [FxCommand(Sites = FxCommandSites.ObjectPanel, ImageRow = 7)]
        public void GoForward()
        {
            if (videoStream != null)
            {
                videoStream.Speed = 2;
            }
        }

        [FxProperty(NoDB = true, NoUI = true)]
        public int GoForwardState
        {
            // Like PlayState, raises its change event on every assignment.
            set
            {
                goForwardState = value;
                if (GoForwardStateChanged != null)
                    this.GoForwardStateChanged(this, EventArgs.Empty);
            }
            get { return goForwardState; }
        }

        public event System.EventHandler GoForwardStateChanged;

        [FxProperty(NoDB=true, MaxPerRow = 2, Wrapper = FxPropertyWrapperStyle.Box)]
        public SpvLocalPhotoControls LocalPhotoControls
        {
            set {
                if (localPhotoControls != value)
                {
                    localPhotoControls = value; 
                }
            }
            get { return localPhotoControls; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the explicit Dispose path disposes the photo controls; the finalizer path releases
        /// nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (localPhotoControls != null)
                    localPhotoControls.Dispose();
                GC.SuppressFinalize(this);
            }
        }

        ~SpvLocalRecordingPlayBackCommands()
        {
            Dispose(false);
        }


    }
}
