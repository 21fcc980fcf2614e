/*
 * Combines the toolbar for recorded video (export) and the playback toolbar into one UI object.
 * VideoStream is not stored here: it is forwarded to the playback commands, which track the
 * stream's speed. Disposing this object disposes the playback commands.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.Events
{
    [FxClass(UIClass = true, Viewers = FxClassViewers.Default | FxClassViewers.Grid | FxClassViewers.UIForm, Translate = false)]
    public class SpvLocalRecordingButtons : FxObject, IDisposable
    {
        private SpvLocalRecordingCommands localRecordingCommands = null;

        private SpvLocalRecordingPlayBackCommands localRecordingPlayBackCommands = null;

        /// <summary>
        /// Created here and replaceable through VideoPlaybackControls; this class does not dispose
        /// it.
        /// </summary>
        private SpvVideoPlaybackControls videoPlaybackControls = new SpvVideoPlaybackControls();

        public SpvLocalRecordingButtons()
        {
            localRecordingCommands = new SpvLocalRecordingCommands();
            localRecordingPlayBackCommands = new SpvLocalRecordingPlayBackCommands();
        }

        [FxProperty(NoDB = true, NoUI=true)]
        public SpvMpegVideoStream VideoStream
        {
            set
            {
                // Forwards the stream to the playback commands, which subscribe to its speed
                // changes and pass it on to the photo controls.
                localRecordingPlayBackCommands.VideoStream = value;
            }
            get { return localRecordingPlayBackCommands.VideoStream; }
        }



        [FxProperty(Wrapper = FxPropertyWrapperStyle.Box, MaxPerRow=2)]
        public SpvLocalRecordingCommands LocalRecordingCommands
        {
            set { localRecordingCommands = value; }
            get { return localRecordingCommands; }
        }

        [FxProperty(Wrapper = FxPropertyWrapperStyle.Box, MaxPerRow = 2)]
        public SpvLocalRecordingPlayBackCommands LocalRecordingPlayBackCommands
        {
            set
            {
                localRecordingPlayBackCommands = value;
            }
            get { return localRecordingPlayBackCommands; }
        }

        [FxProperty(NoDB=true, NoUI=true)]
        public SpvVideoPlaybackControls VideoPlaybackControls
        {
            set { videoPlaybackControls = value; }
            get { return videoPlaybackControls; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the playback commands and suppresses
        /// finalization; the finalizer path does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (localRecordingPlayBackCommands != null)
                    localRecordingPlayBackCommands.Dispose();
                GC.SuppressFinalize(this);
            }
        }

        ~SpvLocalRecordingButtons()
        {
            Dispose(false);
        }

    }
}
