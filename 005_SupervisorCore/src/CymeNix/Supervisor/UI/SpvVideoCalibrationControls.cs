/*
 * Exposes seven framework commands that step an attached video stream's brightness, contrast or
 * saturation up or down by 5, or reset all three. Each command also has a Visible and an Enabled
 * flag, and each flag raises its own change event. Assigning VideoStream moves four event
 * subscriptions from the old stream to the new one, then recomputes the Enabled flags. Each of
 * those four stream events recomputes them again. RefreshCommandProperties gives all seven Enabled
 * flags one shared value, and the setters raise events only when a value actually flips, so
 * frequent refreshes stay quiet.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Supervisor.Video;


namespace CymeNix.Supervisor.UI
{
    /// <summary>
    /// The command image sizes declared here go with the ImageRow values 0 through 6 on the seven
    /// commands below, one row per command, in declaration order.
    /// </summary>
    [FxClass(Viewers = FxClassViewers.Any, CommandImageWidth = 32, CommandImageHeight=34, CommandImageSpacingHeight = 36, CommandImageSpacingWidth = 36)]

    public class SpvVideoCalibrationControls : FxObject
    {
        #region VideoStream
        /// <summary>
        /// Null means no stream is attached: every command then does nothing and every Enabled flag
        /// is false.
        /// </summary>
        private ISpvVideoStream videoStream;

        [FxProperty(NoDB = true, NoUI = true)]
        public ISpvVideoStream VideoStream
        {
            get { return videoStream; }
            // Handlers are detached before the field is replaced, so a stream that is no longer
            // attached stops driving this object's flags. Because .NET event publishers hold their
            // subscribers, the detached stream also stops keeping this object alive.
            set
            {
                // Assigning the same stream again skips the subscription block, so no handler is
                // ever registered twice and each event refreshes only once.
                if (videoStream != value)
                {
                    if (videoStream != null)
                    {
                        videoStream.NewFrame -= videoStream_NewFrame;
                        videoStream.VideoStreamChanged -= videoStream_VideoStreamChanged;
                        videoStream.VideoStreamFeaturesChanged -= videoStream_VideoStreamFeaturesChanged;
                        videoStream.SpeedChanged -= videoStream_SpeedChanged;
                    }
                    videoStream = value;
                    if (videoStream != null)
                    {
                        videoStream.NewFrame += videoStream_NewFrame;
                        videoStream.VideoStreamChanged += videoStream_VideoStreamChanged;
                        videoStream.VideoStreamFeaturesChanged += videoStream_VideoStreamFeaturesChanged;
                        videoStream.SpeedChanged += videoStream_SpeedChanged;
                    }
                }
                // The refresh runs even when the stream is unchanged, so reassigning the same
                // value re-derives the flags from the stream's current state.
                RefreshCommandProperties();
            }
        }

        /// <summary>
        /// Derives one shared Enabled value for all seven commands from the current stream. It is
        /// called from the VideoStream setter and from every stream event handler, so the flags
        /// follow feature and speed changes without any caller asking.
        /// </summary>
        private void RefreshCommandProperties()
        {
            // The zero value of the flags enum stands for "no features" and keeps the bit test
            // below false when no stream is attached.
            SpvVideoStreamFeatures features = (SpvVideoStreamFeatures)0;
            if (VideoStream != null)
            {
                features = VideoStream.Features;
            }
            // All three conditions must hold, and every bit of CanChangeImageValues must be
            // present. Example: the flag is set but Speed is 0, so the result is false. With the
            // flag set and Speed 1, the result is true. A negative Speed also disables the
            // commands.
            bool enabled = VideoStream != null && (features & SpvVideoStreamFeatures.CanChangeImageValues) == SpvVideoStreamFeatures.CanChangeImageValues && VideoStream.Speed > 0;
            // A chained assignment sets all seven flags to the same value. Each setter compares
            // first, so only the flags that really change raise their Enabled-changed event.
            IncBrightnessEnabled = DecBrightnessEnabled =
                IncContrastEnabled = DecContrastEnabled =
                IncSaturationEnabled = DecSaturationEnabled =
                DefaultSettingsEnabled = enabled;
        }

        /// <summary>
        /// Runs on every frame, so the refresh happens very often. This is cheap because unchanged
        /// flags raise no events.
        /// </summary>
        private void videoStream_NewFrame(object sender, SpvNewFrameEventArgs args)
        {
            RefreshCommandProperties();
        }

        private void videoStream_VideoStreamChanged(object sender, EventArgs e)
        {
            RefreshCommandProperties();
        }

        private void videoStream_VideoStreamFeaturesChanged(object sender, EventArgs e)
        {
            RefreshCommandProperties();
        }
        #endregion

        #region IncBrightness
        /// <summary>
        /// Visible flags start true, and nothing in this class sets them. They change only when
        /// outside code assigns them.
        /// </summary>
        private bool incBrightnessVisible = true;
        /// <summary>
        /// Stepping is relative: the new value is the current value plus 5. The null check is the
        /// only guard, and the Enabled flag is not consulted here.
        /// </summary>
        [FxCommand(ImageRow = 0)]
        public void IncBrightness()
        {
            if (VideoStream != null)
            {
                // No bounds are checked before writing. For example, a brightness of 30 becomes
                // 35.
                VideoStream.Brightness += 5;
            }
        }
        /// <summary>
        /// Same compare-then-notify pattern as every flag property here: an event fires only when
        /// the stored value actually changes.
        /// </summary>
        public bool IncBrightnessVisible
        {
            get
            {
                return incBrightnessVisible;
            }
            set
            {
                if (incBrightnessVisible != value)
                {
                    incBrightnessVisible = value;
                    // With no subscribers the event field is null, so the handler is not invoked.
                    if (IncBrightnessVisibleChanged != null)
                    {
                        IncBrightnessVisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler IncBrightnessVisibleChanged;

        /// <summary>
        /// Within this class only RefreshCommandProperties writes this, but the setter is public,
        /// so outside code can also change it until the next refresh overwrites it.
        /// </summary>
        public bool IncBrightnessEnabled
        {
            get
            {
                return incBrightnessEnabled;
            }
            set
            {
                if (incBrightnessEnabled != value)
                {
                    incBrightnessEnabled = value;
                    if (IncBrightnessEnabledChanged != null)
                    {
                        IncBrightnessEnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler IncBrightnessEnabledChanged;
        /// <summary>
        /// Starts false, so the command reads as disabled until the first refresh computes a real
        /// value.
        /// </summary>
        private bool incBrightnessEnabled;
        #endregion



        #region DecBrightness
        private bool decBrightnessVisible = true;
        /// <summary>
        /// Mirror of IncBrightness: image row 1, stepping brightness down by 5.
        /// </summary>
        [FxCommand(ImageRow = 1)]
        public void DecBrightness()
        {
            if (VideoStream != null)
            {
                // For example, a brightness of 0 becomes -5. No lower bound is applied here.
                VideoStream.Brightness -= 5;
            }
        }
        public bool DecBrightnessVisible
        {
            get
            {
                return decBrightnessVisible;
            }
            set
            {
                if (decBrightnessVisible != value)
                {
                    decBrightnessVisible = value;
                    if (DecBrightnessVisibleChanged != null)
                    {
                        DecBrightnessVisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler DecBrightnessVisibleChanged;

        public bool DecBrightnessEnabled
        {
            get
            {
                return decBrightnessEnabled;
            }
            set
            {
                if (decBrightnessEnabled != value)
                {
                    decBrightnessEnabled = value;
                    if (DecBrightnessEnabledChanged != null)
                    {
                        DecBrightnessEnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler DecBrightnessEnabledChanged;
        private bool decBrightnessEnabled;
        #endregion

        #region IncContrast
        private bool incContrastVisible = true;
        /// <summary>
        /// Image row 2. Contrast steps by the same amount of 5 as brightness.
        /// </summary>
        [FxCommand(ImageRow = 2)]
        public void IncContrast()
        {
            if (VideoStream != null)
            {
                // For example, starting from the reset value of 32, one press gives 37.
                VideoStream.Contrast += 5;
            }
        }
        public bool IncContrastVisible
        {
            get
            {
                return incContrastVisible;
            }
            set
            {
                if (incContrastVisible != value)
                {
                    incContrastVisible = value;
                    if (IncContrastVisibleChanged != null)
                    {
                        IncContrastVisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler IncContrastVisibleChanged;

        public bool IncContrastEnabled
        {
            get
            {
                return incContrastEnabled;
            }
            set
            {
                if (incContrastEnabled != value)
                {
                    incContrastEnabled = value;
                    if (IncContrastEnabledChanged != null)
                    {
                        IncContrastEnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler IncContrastEnabledChanged;
        private bool incContrastEnabled;
        #endregion

        #region DecContrast
        private bool decContrastVisible = true;
        /// <summary>
        /// Image row 3. This undoes one IncContrast press exactly, since both use a step of 5.
        /// </summary>
        [FxCommand(ImageRow = 3)]
        public void DecContrast()
        {
            if (VideoStream != null)
            {
                // For example, 37 goes back to 32, and a further press gives 27.
                VideoStream.Contrast -= 5;
            }
        }
        public bool DecContrastVisible
        {
            get
            {
                return decContrastVisible;
            }
            set
            {
                if (decContrastVisible != value)
                {
                    decContrastVisible = value;
                    if (DecContrastVisibleChanged != null)
                    {
                        DecContrastVisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler DecContrastVisibleChanged;

        public bool DecContrastEnabled
        {
            get
            {
                return decContrastEnabled;
            }
            set
            {
                if (decContrastEnabled != value)
                {
                    decContrastEnabled = value;
                    if (DecContrastEnabledChanged != null)
                    {
                        DecContrastEnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler DecContrastEnabledChanged;
        private bool decContrastEnabled;
        #endregion

        #region IncSaturation
        private bool incSaturationVisible = true;
        /// <summary>
        /// Image row 4. Saturation follows the same step-of-5 rule as the other two values.
        /// </summary>
        [FxCommand(ImageRow = 4)]
        public void IncSaturation()
        {
            if (VideoStream != null)
            {
                // For example, three presses from 32 give 47.
                VideoStream.Saturation += 5;
            }
        }
        public bool IncSaturationVisible
        {
            get
            {
                return incSaturationVisible;
            }
            set
            {
                if (incSaturationVisible != value)
                {
                    incSaturationVisible = value;
                    if (IncSaturationVisibleChanged != null)
                    {
                        IncSaturationVisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler IncSaturationVisibleChanged;

        public bool IncSaturationEnabled
        {
            get
            {
                return incSaturationEnabled;
            }
            set
            {
                if (incSaturationEnabled != value)
                {
                    incSaturationEnabled = value;
                    if (IncSaturationEnabledChanged != null)
                    {
                        IncSaturationEnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler IncSaturationEnabledChanged;
        private bool incSaturationEnabled;
        #endregion

        #region DecSaturation
        private bool decSaturationVisible = true;
        /// <summary>
        /// Image row 5. Steps saturation down by 5.
        /// </summary>
        [FxCommand(ImageRow = 5)]
        public void DecSaturation()
        {
            if (VideoStream != null)
            {
                // For example, 32 becomes 27 after one press.
                VideoStream.Saturation -= 5;
            }
        }
        public bool DecSaturationVisible
        {
            get
            {
                return decSaturationVisible;
            }
            set
            {
                if (decSaturationVisible != value)
                {
                    decSaturationVisible = value;
                    if (DecSaturationVisibleChanged != null)
                    {
                        DecSaturationVisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler DecSaturationVisibleChanged;

        public bool DecSaturationEnabled
        {
            get
            {
                return decSaturationEnabled;
            }
            set
            {
                if (decSaturationEnabled != value)
                {
                    decSaturationEnabled = value;
                    if (DecSaturationEnabledChanged != null)
                    {
                        DecSaturationEnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler DecSaturationEnabledChanged;
        private bool decSaturationEnabled;
        #endregion

        #region DefaultSettings
        private bool defaultSettingsVisible = true;
        /// <summary>
        /// Image row 6. Writes absolute values rather than stepping, so it restores the same state
        /// however many steps were taken before.
        /// </summary>
        [FxCommand(ImageRow = 6)]
        public void DefaultSettings()
        {
            if (VideoStream != null)
            {
                // The three values are written one after another as separate property assignments,
                // with brightness first. For example, a contrast of 47 and a saturation of 22 both
                // return to 32.
                VideoStream.Brightness = 0;
                VideoStream.Contrast = 32;
                VideoStream.Saturation = 32;
            }
        }
        /// <summary>
        /// Visibility of the reset command is independent of its Enabled flag, which
        /// RefreshCommandProperties still sets together with the six step commands.
        /// </summary>
        public bool DefaultSettingsVisible
        {
            get
            {
                return defaultSettingsVisible;
            }
            set
            {
                if (defaultSettingsVisible != value)
                {
                    defaultSettingsVisible = value;
                    if (DefaultSettingsVisibleChanged != null)
                    {
                        DefaultSettingsVisibleChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler DefaultSettingsVisibleChanged;

        /// <summary>
        /// Receives the same shared value as the six step commands, so reset is never enabled while
        /// they are disabled, or the other way round.
        /// </summary>
        public bool DefaultSettingsEnabled
        {
            get
            {
                return defaultSettingsEnabled;
            }
            set
            {
                if (defaultSettingsEnabled != value)
                {
                    defaultSettingsEnabled = value;
                    if (DefaultSettingsEnabledChanged != null)
                    {
                        DefaultSettingsEnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        public event EventHandler DefaultSettingsEnabledChanged;
        private bool defaultSettingsEnabled;
        #endregion


        /// <summary>
        /// Speed is part of the enable condition, so a speed change must trigger a refresh. For
        /// example, a drop to 0 disables all seven commands at once.
        /// </summary>
        private void videoStream_SpeedChanged(object sender, EventArgs e)
        {
            RefreshCommandProperties();
        }
    }


}
