/*
 * Holds three UI-bound objects for recorded and live video views, each exposing its state as
 * properties with matching change events. SpvRecordedVMDLevels keeps three quality flags that its
 * menu commands switch like a radio group. SpvRecordedEventSearch toggles an open or closed search
 * state and picks the caption for it, refusing the event toggle when the camera's unit fails a
 * version check made at assignment time. SpvLocalPhotoControls watches an assigned video stream to
 * decide whether a photo can be taken; its LocalPhoto command records a photo event, writes the
 * image to disk and shows it as the last photo. Every property setter compares before storing and
 * raises its event only on a real change, and every event's add and remove are synchronized on the
 * instance.
 */
using System;
using System.Windows;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Web.UI.WebControls;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.Security;



namespace CymeNix.Supervisor.UI
{
    #region SpvRecordedVMDLevels

	/// <summary>
	/// Quality states are ints used as flags, where 1 means selected and 0 means not; the three
	/// commands keep exactly one of them at 1 as long as nothing else writes the State properties.
	/// The Enabled and Visible flags are only stored and announced; no code in this class changes
	/// them.
	/// </summary>
	[FxClassAttribute( Viewers = FxClassViewers.Detail,CommandImageSpacingWidth = 36 ,CommandImageSpacingHeight = 20, CommandImageWidth = 32, CommandImageHeight = 20 )] 
	public class SpvRecordedVMDLevels : FxObject
	{
        #region HighQuality
        /// <summary>
        /// Starts at 1 while the medium and low states default to 0, so a new instance begins with
        /// high quality selected.
        /// </summary>
        int highQualityState = 1;
        [FxCommand( ImageRow = 0, Sites = FxCommandSites.ContextMenu | FxCommandSites.MainMenu)]
        public void HighQuality()
        {
            // Acts only when high is not already selected, so repeating the command raises no
            // events. The others are cleared before high is set. From medium selected:
            // MediumQualityStateChanged fires (1 to 0), LowQualityState raises nothing because it
            // is already 0, then HighQualityStateChanged fires (0 to 1).
            if (HighQualityState == 0)
            {
                LowQualityState = 0;
                MediumQualityState = 0;
                HighQualityState = 1;
            }
        }
        EventHandler highQualityStateChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public int HighQualityState
        {
            get
            {
                return highQualityState;
            }
            set
            {
                // Assigning the current value is a no-op, so the command methods can clear
                // already-cleared states without raising extra events.
                if (highQualityState != value)
                {
                    highQualityState = value;
                    // Raised with this object as sender and empty arguments after the new value is
                    // stored, so handlers reading HighQualityState see the new value.
                    if (highQualityStateChangedHandler != null)
                        highQualityStateChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler HighQualityStateChanged
        {
            // Synchronized on an instance accessor locks the instance itself, so concurrent
            // subscribe and unsubscribe calls are serialized; raising the event in the setter
            // takes no such lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                highQualityStateChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                highQualityStateChangedHandler -= value;
            }
        }
        /// <summary>
        /// High quality starts enabled, while the medium and low Enabled flags default to false.
        /// </summary>
        bool highQualityEnabled = true;
        EventHandler highQualityEnabledChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public bool HighQualityEnabled
        {
            get
            {
                return highQualityEnabled;
            }
            set
            {
                if (highQualityEnabled != value)
                {
                    highQualityEnabled = value;
                    if (highQualityEnabledChangedHandler != null)
                        highQualityEnabledChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler HighQualityEnabledChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                highQualityEnabledChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                highQualityEnabledChangedHandler -= value;
            }
        }
        /// <summary>
        /// Defaults to false, as do the medium and low Visible flags, until a caller sets them.
        /// </summary>
        bool highQualityVisible;
        EventHandler highQualityVisibleChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public bool HighQualityVisible
        {
            get
            {
                return highQualityVisible;
            }
            set
            {
                if (highQualityVisible != value)
                {
                    highQualityVisible = value;
                    if (highQualityVisibleChangedHandler != null)
                        highQualityVisibleChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler HighQualityVisibleChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                highQualityVisibleChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                highQualityVisibleChangedHandler -= value;
            }
        }
        #endregion

        #region MediumQuality
        /// <summary>
        /// Defaults to 0, so medium is not selected on a new instance.
        /// </summary>
        int mediumQualityState;
        [FxCommand( ImageRow = 2, Sites = FxCommandSites.ContextMenu | FxCommandSites.MainMenu)]
        public void MediumQuality() 
        {
            // Same guard as HighQuality: both other states are cleared first, and only then is
            // medium set to 1, so listeners never see two states at 1 when starting from a valid
            // state.
            if (MediumQualityState == 0)
            {
                HighQualityState = 0;
                LowQualityState = 0;
                MediumQualityState = 1;
            }
        }
        EventHandler mediumQualityStateChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public int MediumQualityState
        {
            get
            {
                return mediumQualityState;
            }
            set
            {
                if (mediumQualityState != value)
                {
                    mediumQualityState = value;
                    if (mediumQualityStateChangedHandler != null)
                        mediumQualityStateChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler MediumQualityStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mediumQualityStateChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                mediumQualityStateChangedHandler -= value;
            }
        }
        /// <summary>
        /// Defaults to false, unlike HighQualityEnabled.
        /// </summary>
        bool mediumQualityEnabled;
        EventHandler mediumQualityEnabledChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public bool MediumQualityEnabled
        {
            get
            {
                return mediumQualityEnabled;
            }
            set
            {
                if (mediumQualityEnabled != value)
                {
                    mediumQualityEnabled = value;
                    if (mediumQualityEnabledChangedHandler != null)
                        mediumQualityEnabledChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler MediumQualityEnabledChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mediumQualityEnabledChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                mediumQualityEnabledChangedHandler -= value;
            }
        }
        bool mediumQualityVisible;
        EventHandler mediumQualityVisibleChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public bool MediumQualityVisible
        {
            get
            {
                return mediumQualityVisible;
            }
            set
            {
                if (mediumQualityVisible != value)
                {
                    mediumQualityVisible = value;
                    if (mediumQualityVisibleChangedHandler != null)
                        mediumQualityVisibleChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler MediumQualityVisibleChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mediumQualityVisibleChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                mediumQualityVisibleChangedHandler -= value;
            }
        }
        #endregion

        #region LowQuality
        /// <summary>
        /// Defaults to 0; LowQuality is the only method in this class that sets it to 1.
        /// </summary>
        int lowQualityState;
        [FxCommand( ImageRow = 4, Sites = FxCommandSites.ContextMenu | FxCommandSites.MainMenu)]
        public void LowQuality() 
        {
            // Clears medium and high before setting low; an already-selected low makes the command
            // do nothing.
            if (LowQualityState == 0)
            {
                MediumQualityState = 0;
                HighQualityState = 0;
                LowQualityState = 1;
            }
        }
        EventHandler lowQualityStateChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public int LowQualityState
        {
            get
            {
                return lowQualityState;
            }
            set
            {
                if (lowQualityState != value)
                {
                    lowQualityState = value;
                    if (lowQualityStateChangedHandler != null)
                        lowQualityStateChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler LowQualityStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                lowQualityStateChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                lowQualityStateChangedHandler -= value;
            }
        }
        /// <summary>
        /// Defaults to false.
        /// </summary>
        bool lowQualityEnabled;
        EventHandler lowQualityEnabledChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public bool LowQualityEnabled
        {
            get
            {
                return lowQualityEnabled;
            }
            set
            {
                if (lowQualityEnabled != value)
                {
                    lowQualityEnabled = value;
                    if (lowQualityEnabledChangedHandler != null)
                        lowQualityEnabledChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler LowQualityEnabledChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                lowQualityEnabledChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                lowQualityEnabledChangedHandler -= value;
            }
        }
        bool lowQualityVisible;
        EventHandler lowQualityVisibleChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public bool LowQualityVisible
        {
            get
            {
                return lowQualityVisible;
            }
            set
            {
                if (lowQualityVisible != value)
                {
                    lowQualityVisible = value;
                    if (lowQualityVisibleChangedHandler != null)
                        lowQualityVisibleChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler LowQualityVisibleChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                lowQualityVisibleChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                lowQualityVisibleChangedHandler -= value;
            }
        }
        #endregion

	}

	#endregion

    #region SpvRecordedEventSearch

	/// <summary>
	/// EventSearchState encodes two toggle pairs, 0 and 1 for the event search and 2 and 3 for the
	/// VMD search. The command flips within a pair but never moves between pairs; only a direct
	/// write of EventSearchState does that.
	/// </summary>
	[FxClassAttribute( Viewers = FxClassViewers.Detail,CommandImageSpacingWidth = 36 ,CommandImageSpacingHeight = 36, CommandImageWidth = 32, CommandImageHeight = 34 )] 
	public class SpvRecordedEventSearch : FxObject
	{
        /// <summary>
        /// True unless the last Camera assignment found an SpvSingleUnit whose version check
        /// failed; it only blocks the event pair of states, not the VMD pair.
        /// </summary>
        bool versionIsOk = true;
		FxReference camera;
        [FxProperty(ReferencedClass = typeof(SpvCamera), NoUI = true, NoDB = true)]
        public FxReference Camera
        {
            get
            {
                return camera;
            }
            // The flag is reset to true on every assignment, so assigning null, or a camera whose
            // unit is not an SpvSingleUnit, leaves the event search allowed. The camera reference
            // is cast directly, so a referenced object of another type throws here.
            set
            {
                camera = value;
                versionIsOk = true;
                if (camera != null)
                {
                    SpvCamera cam = (SpvCamera)camera.GetFullObject();
                    SpvSingleUnit unit = cam.Unit.GetFullObject() as SpvSingleUnit;
                    if (unit != null)
                    {
                        // Stores the unit's answer to IsThresHoldVersion with argument 2;
                        // EventSearch reads this flag on each call.
                        versionIsOk = unit.IsThresHoldVersion(2);
                    }
                }
            }
        }
        /// <summary>
        /// Defaults to 0, which matches the initial event search caption.
        /// </summary>
        int eventSearchState;
        [FxCommand( ImageRow = 0, Sites = FxCommandSites.MainMenu | FxCommandSites.ContextMenu) ]
        public void EventSearch()
        {
            // 0 : CLOSED EVENT, 1 : OPEN EVENT, 2 : CLOSED VMD, 3 : OPEN VMD
            switch (EventSearchState)
            {
                // States 0 and 1 toggle only when versionIsOk holds; otherwise a warning box with
                // an OK button is shown and the state stays as it was. States 2 and 3 toggle with
                // no version check. Any other value matches no case and the command does nothing.
                case 0:
                    if (!versionIsOk)
                    {
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorNotSupportedInVersion", null, "!strMessageBoxTitleNotSupported", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0 );
                    }
                    else
                    {
                        EventSearchState = 1;
                    }
                    break;
                case 1:
                    if (!versionIsOk)
                    {
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorNotSupportedInVersion", null, "!strMessageBoxTitleNotSupported", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0 );
                    }
                    else
                    {
                        EventSearchState = 0;
                    }
                    break;
                case 2:
                    EventSearchState = 3;
                    break;
                case 3:
                    EventSearchState = 2;
                    break;
            }
        }
        
        EventHandler eventSearchStateChangedHandler;

        [FxProperty(NoUI = true, NoDB = true)]
        public int EventSearchState
        {
            get
            {
                return eventSearchState;
            }
            set
            {
                if (eventSearchState != value)
                {
                    eventSearchState = value;

                    // The caption field is written directly, not through EventSearchCaption, so
                    // only EventSearchStateChanged is raised for the change. A value outside 0 to
                    // 3 is still stored but leaves the previous caption in place.
                    switch (eventSearchState)
                    {
                        case 0:
                        case 1:
                            eventSearchCaption = "!strMethodSpvVideoMiscRecordedControlsEventSearchCaption";
                            break;
                        case 2:
                        case 3:
                            eventSearchCaption = "!strMethodSpvVideoMiscRecordedControlsVMDSearchCaption";
                            break;
                    }

                    // Raised after both the state and the caption are updated, so a handler can
                    // read the new caption from this event.
                    if (eventSearchStateChangedHandler != null)
                        eventSearchStateChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler EventSearchStateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventSearchStateChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventSearchStateChangedHandler -= value;
            }
        }
        /// <summary>
        /// Starts enabled; nothing in this class changes it.
        /// </summary>
        bool eventSearchEnabled = true;
        EventHandler eventSearchEnabledChangedHandler;
        [FxProperty(NoUI = true, NoDB = true)]
        public bool EventSearchEnabled
        {
            get
            {
                return eventSearchEnabled;
            }
            set
            {
                if (eventSearchEnabled != value)
                {
                    eventSearchEnabled = value;
                    if (eventSearchEnabledChangedHandler != null )
                        eventSearchEnabledChangedHandler( this, EventArgs.Empty );
                }
            }
        }
        public event EventHandler EventSearchEnabledChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventSearchEnabledChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventSearchEnabledChangedHandler -= value;
            }
        }
        /// <summary>
        /// The initial caption is the one the state setter picks for states 0 and 1, which keeps
        /// the caption consistent with the default state 0 before any state change.
        /// </summary>
        string eventSearchCaption = "!strMethodSpvVideoMiscRecordedControlsEventSearchCaption";
        EventHandler eventSearchCaptionChangedHandler;
        /// <summary>
        /// Writing this property directly raises EventSearchCaptionChanged, but the next change to
        /// EventSearchState overwrites the value with one of its two captions.
        /// </summary>
        public string EventSearchCaption
        {
            get
            {
                return eventSearchCaption;
            }
            set
            {
                if (eventSearchCaption != value)
                {
                    eventSearchCaption = value;
                    if (eventSearchCaptionChangedHandler != null)
                        eventSearchCaptionChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler EventSearchCaptionChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventSearchCaptionChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventSearchCaptionChangedHandler -= value;
            }
        }
	}

    #endregion

    #region SpvLocalPhotoControls

    /// <summary>
    /// Disposable because it owns the last photo image. Dispose releases it, and the finalizer path
    /// leaves it alone.
    /// </summary>
    [FxClass(CommandImageSpacingWidth = 36, CommandImageSpacingHeight = 36, CommandImageWidth = 36, CommandImageHeight = 26, RightBorder = 8, LeftBorder = 8, TopBorder = 7, BottomBorder = 7, Translate = false, UIClass = true )]
    public class SpvLocalPhotoControls : FxObject, IDisposable
    {
        /// <summary>
        /// Used by LocalPhoto for the remote permission check. While it is null, photos are taken
        /// with no remote check.
        /// </summary>
        SpvClientConnection clientConnection;
        [FxProperty( NoUI = true)] 
        public SpvClientConnection ClientConnection
        {
            get
            {
                return clientConnection;
            }
            set
            {
                if (clientConnection != value)
                    clientConnection = value;
            }
        }
        
        /// <summary>
        /// Only its database id is copied to each photo event; -1 is stored when this is null or
        /// has no database object.
        /// </summary>
        FxReference localRecordingEvent;
        [FxProperty(NoUI = true, NoDB = true)]
        public FxReference LocalRecordingEvent
        {
            get
            {
                return localRecordingEvent;
            }
            set
            {
                if (localRecordingEvent != value)
                    localRecordingEvent = value;
            }
        }
        /// <summary>
        /// Copied as-is to each photo event's Unit. It is separate from the unit LocalPhoto derives
        /// from the stream's camera for the permission check.
        /// </summary>
        FxReference unit;
        [FxProperty(NoUI = true, NoDB = true)]
        public FxReference Unit
        {
            get
            {
                return unit;
            }
            set
            {
                if (unit != value)
                    unit = value;
            }
        }

        /// <summary>
        /// Enabled only when a stream is assigned and its Features include the CanTakePhoto bit.
        /// For example, features of CanTakePhoto plus other flags give true, and features without
        /// that bit give false. It runs on every frame, but the LocalPhotoEnabled setter raises its
        /// event only when the result actually changes.
        /// </summary>
        void RefreshEnabledValues()
        { 
            bool localPhotoEnabled = false;
            if(VideoStream != null)
                if ((VideoStream.Features & SpvVideoStreamFeatures.CanTakePhoto) == SpvVideoStreamFeatures.CanTakePhoto)
                    localPhotoEnabled = true;
            LocalPhotoEnabled = localPhotoEnabled;
        }

        ISpvVideoStream videoStream;
        [FxProperty( NoDB = true, NoUI = true)]
        public ISpvVideoStream VideoStream
        {
            get
            {
                return videoStream;
            }
            // Handlers on the old stream are removed before the swap so that a replaced stream can
            // no longer drive this object. Delegates built from the same target and method compare
            // equal, so the -= calls remove the ones added earlier.
            set
            {
                if (videoStream != value)
                {
                    if (videoStream != null)
                    {
                        videoStream.NewFrame -= new SpvNewFrameEventHandler(videoStream_NewFrame);
                        videoStream.VideoStreamChanged -=new EventHandler(videoStream_VideoStreamChanged);
                        videoStream.VideoStreamFeaturesChanged -=new EventHandler(videoStream_VideoStreamFeaturesChanged);
                    }
                    videoStream = value;
                    if (videoStream != null)
                    {
                        videoStream.NewFrame += new SpvNewFrameEventHandler(videoStream_NewFrame);
                        videoStream.VideoStreamChanged += new EventHandler(videoStream_VideoStreamChanged);
                        videoStream.VideoStreamFeaturesChanged += new EventHandler(videoStream_VideoStreamFeaturesChanged);
                    }
                }
                // Runs even when the same stream is assigned again, which gives callers a way to
                // force a recomputation of LocalPhotoEnabled.
                RefreshEnabledValues();
            }
        }
        void videoStream_VideoStreamChanged(object sender, EventArgs e)
        {
            RefreshEnabledValues();
        }
      
        void videoStream_VideoStreamFeaturesChanged(object sender, EventArgs e)
        {
            RefreshEnabledValues();
        }
        /// <summary>
        /// Called for each new frame, so a change in the stream's photo capability is reflected by
        /// the next frame at the latest.
        /// </summary>
        void videoStream_NewFrame( object sender, SpvNewFrameEventArgs  args)
        {
            RefreshEnabledValues();
        }

        bool localPhotoEnabled;
        EventHandler localPhotoEnabledChangedHandler;
        /// <summary>
        /// Derived state that RefreshEnabledValues writes whenever the stream or its features
        /// change.
        /// </summary>
        public bool LocalPhotoEnabled
        {
            get
            {
                return localPhotoEnabled;
            }
            set
            {
                if (localPhotoEnabled != value)
                {
                    localPhotoEnabled = value;
                    if (localPhotoEnabledChangedHandler != null)
                        localPhotoEnabledChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler LocalPhotoEnabledChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                localPhotoEnabledChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                localPhotoEnabledChangedHandler -= value;
            }
        }
        
        /// <summary>
        /// Created in the constructor with this object as its argument. The setter can replace it,
        /// but nothing here rebuilds it.
        /// </summary>
        FxToolBar localPhotoToolBar;
        [FxProperty(Wrapper = FxPropertyWrapperStyle.FxToolBar, Alignment= ContentAlignment.MiddleCenter, NoDB = true)]
        public FxToolBar LocalPhotoToolBar
        {
            get
            {
                return localPhotoToolBar;
            }
            set
            {
                if (localPhotoToolBar != value)
                    localPhotoToolBar = value;
            }
        }

        /// <summary>
        /// Access is restricted by the SpvTakePicturesPermission attribute in addition to the
        /// remote check inside the method.
        /// </summary>
        [FxCommand( ImageRow = 0, Sites = FxCommandSites.ContextMenu | FxCommandSites.MainMenu)]
        [FxAccessPermissions( FxAccessLevel.All, typeof(SpvTakePicturesPermission) )]
        public void LocalPhoto()
        {
            // With no stream assigned the command returns silently, with no message.
            if( VideoStream != null )
            {
                try
                {
                    // Check remote permission
                    SpvCamera camera = VideoStream.Camera != null ? VideoStream.Camera.GetObject() as SpvCamera : null;
                    // The camera is resolved with GetObject and its unit with GetFullObject. A
                    // missing camera, a missing unit, or a unit that is not an SpvSingleUnit gives
                    // null here.
                    SpvSingleUnit unit = (camera != null && camera.Unit != null) ? camera.Unit.GetFullObject() as SpvSingleUnit : null;

                    // The check short-circuits. A null unit or a null connection lets the photo
                    // proceed with no remote check; otherwise the connection decides for this
                    // unit, at the unit's own connection level, whether the take_snapshot task is
                    // allowed.
                    if( unit == null ||
                        clientConnection == null ||
                        clientConnection.IsAllowedRemoteTask(unit, unit.GetConnectionLevel(), SpvAllowedTask.take_snapshot) )
                    {
                        // The event record is saved before the image is written. If writing fails,
                        // the saved record is deleted again, so a failed write leaves no photo
                        // event behind.
                        SpvLocalPhotoEvent localPhotoEvent = new SpvLocalPhotoEvent();

                        localPhotoEvent.ImagesRemoved = true;
                        localPhotoEvent.Unit = Unit;
                        if (LocalRecordingEvent != null)
                        {
                            FxDBObject dbObject = LocalRecordingEvent.GetDBObject();
                            // A reference with no database object is stored as -1, the same value
                            // used when there is no recording event at all.
                            localPhotoEvent.LocalRecordingEvent = dbObject == null ? -1 : dbObject.Id;
                        }
                        else
                        {
                            localPhotoEvent.LocalRecordingEvent = -1;
                        }
                        localPhotoEvent.Camera = videoStream.Camera;
                        // The timestamp comes from the stream's current frame date rather than the
                        // clock, so the event is dated by the frame being shown.
                        localPhotoEvent.PhotoTime = videoStream.CurrentFrameDate;

                        localPhotoEvent.Save();

                        // A null result from SaveImageInDisk is treated as success. Any non-null
                        // result takes the delete branch.
                        if (localPhotoEvent.PhotoFile.SaveImageInDisk(videoStream.GetPhoto()) == null)
                        {
                            // The displayed image is loaded back from the saved file rather than
                            // taken from the GetPhoto result. Assigning it raises
                            // LastPhotoChanged.
                            LastPhoto = localPhotoEvent.PhotoFile.LoadImage();
                            // Sends an information-level notice to the current framework session
                            // after a successful save.
                            FxFramework.Client.SendInformationToSession(new FxInformation(FxSeverityLevel.Information, "!strGeneralTakePhoto", (object[]) null), FxFramework.Client.FrameworkSession);
                        }
                        else
                        {
                            // Removes the record saved earlier, since its image could not be
                            // written.
                            localPhotoEvent.Delete();
                        }
                    }
                    else
                    {
                        // Denied remote permission shows an error box and creates no event.
                        FxFramework.Client.ApplicationMessages.ShowMessageBox( "!strMessageRemotePermission", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0 );
                    }
                }
                catch (Exception error)
                {
                    // Any exception from resolving objects, saving, writing or loading ends here.
                    // The box receives the exception's InnerException, which may be null, not the
                    // exception itself.
                    FxFramework.Client.ApplicationMessages.ShowMessageBox( "!strMessageBoxErrorTakenPhoto", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0 );
                }
            }
        }

        /// <summary>
        /// Owned by this object: ClearLastPhoto and Dispose(true) both dispose it.
        /// </summary>
        System.Drawing.Image lastPhoto;
        EventHandler lastPhotoChangedHandler;
        [FxProperty(Width = 80, Height = 60, Wrapper = FxPropertyWrapperStyle.SpvLocalPhoto, NoDB = true)]
        public System.Drawing.Image LastPhoto
        {
            get
            {
                return lastPhoto;
            }
            set
            {
                if (lastPhoto != value)
                {
                    lastPhoto = value;
                    if (lastPhotoChangedHandler != null)
                        lastPhotoChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler LastPhotoChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                lastPhotoChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                lastPhotoChangedHandler -= value;
            }
        }
        /// <summary>
        /// Starts visible; nothing in this class changes it.
        /// </summary>
        bool lastPhotoVisible = true;
        EventHandler lastPhotoVisibleChangedHandler;
        [FxProperty(NoDB = true, NoUI = true)]
        public bool LastPhotoVisible
        {
            get
            {
                return lastPhotoVisible;
            }
            set
            {
                if (lastPhotoVisible != value)
                {
                    lastPhotoVisible = value;
                    if (lastPhotoVisibleChangedHandler != null)
                        lastPhotoVisibleChangedHandler(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler lastPhotoVisibleChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                lastPhotoVisibleChangedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                lastPhotoVisibleChangedHandler -= value;
            }
        }
        /// <summary>
        /// The image is disposed before the property is set to null, so LastPhotoChanged fires with
        /// a null value and no handler is handed the disposed image through the property. With no
        /// photo this does nothing.
        /// </summary>
        public void ClearLastPhoto()
        {
            if (LastPhoto != null)
            {
                LastPhoto.Dispose();
                LastPhoto = null;
            }
        }
        
        /// <summary>
        /// The toolbar is the only member created here; the stream, connection and references stay
        /// null until callers assign them.
        /// </summary>
        public SpvLocalPhotoControls()
        {
            localPhotoToolBar = new FxToolBar( this );
        }
        #region idispose

        /// <summary>
        /// Only the disposing path releases the image; there is no other unmanaged state.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        protected void Dispose(bool disposing)
        {
            // Managed resources are touched only when called from Dispose; the finalizer passes
            // false, so it never disposes the image.
            if (disposing)
            {
                if (lastPhoto != null)
                    lastPhoto.Dispose();
                // After an explicit Dispose the finalizer is no longer needed, so it is
                // suppressed.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Runs only when Dispose was not called, and then releases nothing.
        /// </summary>
        ~SpvLocalPhotoControls()
        {
            Dispose(false);
        }
        #endregion

    }

    #endregion

}
