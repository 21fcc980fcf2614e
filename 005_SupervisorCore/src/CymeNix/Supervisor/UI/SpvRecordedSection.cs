/*
 * Drives the recorded-video screen. It ties a client connection to a calendar and camera tree, a
 * day timeline, one playback frame holder, a 4x4 grid of event streams and motion-detection (VMD)
 * search controls, and keeps them in step as the user picks dates, cameras and times. Each server
 * query is a Begin/End pair whose End callback re-posts itself onto the framework thread; most
 * callbacks then apply their reply only if the IAsyncResult still equals the token stored for that
 * query. The toolbar's event-search state picks the path: Disabled and TemporaryEnabled play a
 * single stream in the frame holder, while the other states fill the grid from a list of event
 * time stamps. A 500 ms timer locks navigation and shows a wait cursor while grid streams load,
 * for at most one minute.
 */
namespace CymeNix.Supervisor.UI
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Windows.Forms;

  using CymeNix.Framework;
  using CymeNix.Framework.UI;
  using CymeNix.Supervisor;
  using CymeNix.Supervisor.Objects;
  using CymeNix.Supervisor.RecordedVideo;
  using CymeNix.Supervisor.Security;
  using CymeNix.Supervisor.Video;

  /// <summary>
  /// The connection is supplied from outside through ClientConnection; Dispose drops the reference
  /// but leaves the connection itself alone.
  /// </summary>
  [FxClass(Viewers=FxClassViewers.Form|FxClassViewers.Panel, Translate=false)]
  [FxAccessPermissions(FxAccessLevel.All, typeof(SpvRecordedVideoPermission))]
  public class SpvRecordedSection:FxObject, IDisposable
  {
    private const int numFrameHoldersInGrid = 4;

    /// <summary>
    /// Set only through ClientConnection, which unhooks the old connection's controls before wiring
    /// the new one.
    /// </summary>
    private SpvClientConnection clientConnection;

    /// <summary>
    /// Token of the latest end-points request; both SetEndPointsAndGoto callbacks compare against
    /// it, so only the reply to the most recent start/end jump moves the calendar and tree.
    /// </summary>
    private IAsyncResult endPointsAsyncOperation;
    /// <summary>
    /// First and last recorded date and camera returned by the server, read by the two SetEndPoints
    /// callbacks.
    /// </summary>
    private SpvRecordedVideoEndPoints recordedVideoEndPoints;

    /// <summary>
    /// Tokens for the month list and the day interval list; stale replies still get their End call
    /// but are not applied.
    /// </summary>
    private IAsyncResult dayListAsyncOperation;
    private IAsyncResult dayIntervalListAsyncOperation;
    /// <summary>
    /// Set to true by GetIntervalListEnded; VideoStream_LastDayFrame clears it and polls it for up
    /// to 60 seconds while the next day's intervals load.
    /// </summary>
    private bool getIntervalList = false;
    /// <summary>
    /// Set to true at the end of GetRecordedVideoStreamEnded; VideoStream_LastDayFrame polls it
    /// until 20 seconds have passed since the day change began.
    /// </summary>
    private bool getSequence = false;

    /// <summary>
    /// Token for the VMD data request started by GetVmdRecordedVideoData.
    /// </summary>
    private IAsyncResult vmdRecordedVideoAsyncOperation;

    /// <summary>
    /// Token for the event time-stamp request; GetEventTimeStampsEnded loads the grid only when the
    /// reply matches it.
    /// </summary>
    private IAsyncResult searchEventVideoAsyncOperation;

    /// <summary>
    /// Token for the latest RequestRecVideoStream call; only the single-stream branch of
    /// GetRecordedVideoStreamEnded checks it, since grid cell replies are matched by their cell
    /// position.
    /// </summary>
    private IAsyncResult requestRecVideoStreamAsyncOperation;

    /// <summary>
    /// Recomputed on each camera selection from the camera's unit; false turns off Enabled event
    /// search and blocks the VMD forward and back jumps with a warning.
    /// </summary>
    private bool versionIsOk = true;
    private SpvVideoSection videoSection;
    private SpvLocalPhotoAndTimeSelector photoAndTimeSelector;

    /// <summary>
    /// Cached index into timeStamps.RecordedVideoTimes for the event shown in the selected cell;
    /// scans start from it only while that event's BeginDateTime still equals selectedEventTime,
    /// otherwise from zero.
    /// </summary>
    private int lastEventIndex = 0;
    /// <summary>
    /// Day for which timeStamps was fetched; GetEventTimeStamps fetches again when the selected day
    /// or camera differs from it. MinValue forces a fetch.
    /// </summary>
    private DateTime currentTimeStampDate = DateTime.MinValue;
    /// <summary>
    /// Day and time last chosen; GetMonthData, GetDayData, GetVmdRecordedVideoData and
    /// GetEventTimeStamps all read their year, month and day from it.
    /// </summary>
    private DateTime selectedDate;
    private SpvRecordedVideoDateAndCameraSelector dateAndCameraSelector;
    /// <summary>
    /// Created lazily by StartCheckTimer and disposed in Dispose.
    /// </summary>
    private System.Windows.Forms.Timer timer = null;
    /// <summary>
    /// Camera whose event list is held in timeStamps, compared together with currentTimeStampDate
    /// to decide whether a cached list can be reused.
    /// </summary>
    private FxReference currentEventCamera = null;
    /// <summary>
    /// Event list behind the grid; null means no grid data, and the go forward/back handlers then
    /// take the VMD path instead.
    /// </summary>
    private SpvEventTimeStamp timeStamps = null;
    /// <summary>
    /// Pending seek for the next single stream, set when leaving the grid so the full stream opens
    /// at the event being viewed; -1 means none.
    /// </summary>
    private long gotoTimeStamp = -1;

    /// <summary>
    /// Raised while this class writes TimeSelector.SelectedTime itself, so recvideo_DayDateChanged
    /// does not treat the change as a user pick and fetch the event list again.
    /// </summary>
    private bool timeChangeNoRequestEvents = false;
    /// <summary>
    /// DateAndTime of the selected grid stream at the moment it was selected; used to find the
    /// event that cell is playing.
    /// </summary>
    private DateTime selectedEventTime = DateTime.MinValue;
    /// <summary>
    /// Start of the current busy period; timer_Tick unlocks the controls once a minute has passed
    /// since it.
    /// </summary>
    private DateTime checkTime = DateTime.MinValue;
    /// <summary>
    /// Grid cell whose stream drives the playback, event and timeline controls; change it only
    /// through SelectedFrameHolderInGrid.
    /// </summary>
    private SpvVideoFrameHolder selectedFrameHolderInGrid = null;

    /// <summary>
    /// Builds the child selectors and the video section, then subscribes to toolbar, playback and
    /// event-navigation events; connection-dependent wiring waits for ClientConnection.
    /// </summary>
    public SpvRecordedSection()
    {
      // Assigned through the property so its setter subscribes to the timeline's
      // PositionTimeChanged.
      this.PhotoAndTimeSelector = new SpvLocalPhotoAndTimeSelector();
      this.DateAndCameraSelector = new SpvRecordedVideoDateAndCameraSelector();
      // Must exist before the next lines, because VideoMiscRecordedControls, PlaybackControls,
      // EventControls and RecordedToolbarsControls all reach through videoSection and return null
      // without it.
      this.videoSection = new SpvVideoSection();

      this.VideoMiscRecordedControls.RecordedVMDStateChanged += new EventHandler(this.videoMiscRecordedControls_RecordedVMDStateChanged);
      this.VideoMiscRecordedControls.LoadVMDStateChanged += new EventHandler(this.videoMiscRecordedControls_LoadVMDStateChanged);
      this.VideoMiscRecordedControls.DataRequested += new EventHandler(this.videoMiscRecordedControls_DataRequested);
      this.VideoMiscRecordedControls.VideoResolutionStateChanged += new EventHandler(this.VideoMiscRecordedControls_VideoResolutionStateChanged);
      this.RecordedToolbarsControls.RecordedEventSearch.EventSearchStateChanged+=new EventHandler(this.VideoMiscRecordedControls_EventSearchStateChanged);


      // Every feature starts visible; ActualizeControlsTimeChange later narrows the event controls
      // to what the current stream supports.
      this.PlaybackControls.VisiblesFeatures = SpvVideoEventsAndPlaybackControlsCommands.All;
      this.EventControls.VisiblesFeatures = SpvVideoEventsAndPlaybackControlsCommands.All;
      this.PlaybackControls.GoForwardClicked += new EventHandler(this.PlaybackControls_GoForwardClicked);
      this.PlaybackControls.GoBackwardsClicked += new EventHandler(this.PlaybackControls_GoBackwardsClicked);
      
      this.EventControls.NextEventClicked += new EventHandler(this.EventControls_NextEventClicked);
      this.EventControls.PreviousEventClicked += new EventHandler(this.EventControls_PreviousEventClicked);
      
    }
    #region Client Connection
    /// <summary>
    /// Swapping connections tears down everything tied to the old one (handlers, day and month
    /// data, streams, tree) and then wires the new one, either now or once it reports Connected.
    /// </summary>
    [FxProperty(NoUI=true)]
    public SpvClientConnection ClientConnection
    {
      get
      {
        return this.clientConnection;
      }
      set
      {
        // Assigning the same connection again does nothing, so handlers are never attached twice
        // through this path.
        if(this.clientConnection!=value)
        {
          if(this.clientConnection!=null)
          {
            this.PhotoAndTimeSelector.LocalPhotoControls.ClearLastPhoto();

            // Removing a freshly built delegate works because delegates compare equal by target
            // and method.
            this.DateAndCameraSelector.DateSelector.SelectedDateChanged -= new EventHandler(this.recvideo_CalendarDateChanged);
            this.DateAndCameraSelector.DateSelector.GotoEndPointEvent -= new EventHandler(this.DateSelector_GotoEndPointEvent);
            this.DateAndCameraSelector.DateSelector.GotoStartPointEvent -= new EventHandler(this.DateSelector_GotoStartPointEvent);
            this.TimeSelector.SelectedTimeChanged -= new EventHandler(this.recvideo_DayDateChanged);
            
            // Dropping day and month data empties the timeline and calendar markings that belonged
            // to the old connection.
            this.DateAndCameraSelector.CameraSelector.SelectedDayData = null;
            this.TimeSelector.SelectedDayData = null;
            this.DateAndCameraSelector.DateSelector.SelectedMonthData = null;
            this.videoSection.VideoPlaybackAndEventsControls.PlaybackControls.ClientConnection = null;

            if( this.videoSection!=null)
            {
              // The main stream's calibration and end-of-day handlers are removed before the
              // stream reference is cleared.
              if(this.VideoFrameHolder.VideoStream!=null)
              {
                this.VideoFrameHolder.VideoStream.VideoCalibrationChanged -= new EventHandler(this.selectedStream_ResolutionChanged);
                this.VideoFrameHolder.VideoStream.LastDayFrame-=new EventHandler(this.VideoStream_LastDayFrame);
              }
              this.VideoFrameHolder.VideoStream = null;
            }

            // Every cell of the 4x4 grid loses its stream, so a later grid load requests fresh
            // streams from the new connection.
            if(this.EventGrid != null)
            {
              if(this.EventGrid.Items!=null && this.EventGrid.Items.Length >0)
              {
                for(int col=0;col<4;++col)
                {
                  for(int row=0;row<4;++row)
                  {
                    ((SpvVideoFrameHolder)this.EventGrid.Items[row,col]).VideoStream = null;
                  }
                }
              }
            }

            if (this.DateAndCameraSelector.Tree!=null)
            {
              this.DateAndCameraSelector.Tree.SelectedNodeChanged -= new EventHandler(this.treeAndInformation_SelectedNodeChanged);
              this.DateAndCameraSelector.Tree.MouseMoveOnNode -= new FxIFxNodeEventHandler(this.treeAndInformation_MouseMoveOnNode);
              this.DateAndCameraSelector.Tree.MouseLeave -= new EventHandler(this.Tree_MouseLeave);
              this.DateAndCameraSelector.Tree.Clear();
            }

            // Clearing the tree makes initializeControls build a new one and hook its events again
            // for the next connection.
            this.DateAndCameraSelector.Tree = null;
            this.TimeSelector.SelectedCamera = null;
          }

          this.clientConnection = value;

          if(this.clientConnection!=null)
          {
            this.videoSection.VideoPlaybackAndEventsControls.PlaybackControls.ClientConnection = clientConnection;
            this.VideoControl.SelectedObjectType = typeof(SpvVideoFrameHolder);

            // Dropping a camera onto the main frame holder selects that camera's node, which then
            // runs the normal camera-selection path.
            this.VideoFrameHolder.ObjectByDropChanged += new SpvObjectByDropChangedEventHandler(this.VideoFrameHolder_ObjectByDropChanged);
 
            // The unit is either a group or a single unit; the two "as" casts leave exactly one of
            // the selector's properties non-null for those types.
            FxObject unitX = this.clientConnection.Unit.GetObject();

            this.DateAndCameraSelector.CameraSelector.Group = unitX as SpvUnitGroup;
            this.DateAndCameraSelector.CameraSelector.Unit = unitX as SpvSingleUnit;

            // An already connected connection is set up at once; otherwise initializeControls
            // waits for ConnectionStateChanged and unsubscribes itself when Connected arrives.
            if(this.clientConnection.State==SpvConnectionStates.Connected)
            {
              this.initializeControls(this, new SpvConnectionStateChangedEventArgs(SpvConnectionStates.Connected));
            }
            else
            {
              this.clientConnection.ConnectionStateChanged += new SpvConnectionStateChangedEventHandler(this.initializeControls);
            }

            // Camera info is requested whatever the connection state.
            this.clientConnection.GetCamerasInfo();
          }
          else
          {
            this.PhotoAndTimeSelector.LocalPhotoControls.Unit = null;
          }
          this.PhotoAndTimeSelector.LocalPhotoControls.ClientConnection = this.clientConnection;
        }
      }
    }

    /// <summary>
    /// Runs once the connection is Connected: makes sure each camera has a calibration entry, fills
    /// the camera list and tree, hooks calendar and timeline events, resets VMD and event-search
    /// state, and ends by asking for the recording end points so the newest recording is selected.
    /// </summary>
    private void initializeControls(object sender, SpvConnectionStateChangedEventArgs args)
    {
      if(args.State==SpvConnectionStates.Connected)
      {
        // Unsubscribing keeps later Connected notifications from repeating the setup; it is
        // harmless when the method is called directly.
        this.clientConnection.ConnectionStateChanged -= new SpvConnectionStateChangedEventHandler(this.initializeControls);

        SpvVirtualUnit unitY = this.clientConnection.Unit.GetObject() as SpvVirtualUnit;

        IList cameras = unitY.GetCameras().Objects;
        // Cameras without an entry get default calibration values; existing entries are left as
        // they are, so values stored in the connection survive a new setup.
        for(int cam=0;cam<cameras.Count;++cam)
        {
          if(!this.clientConnection.CalibrationCamera.ContainsKey(new FxReference((SpvCamera)cameras[cam])))
          {
            this.clientConnection.CalibrationCamera.Add(new FxReference((SpvCamera)cameras[cam]), new SpvCalibrationValues());
          }
        }

        this.PhotoAndTimeSelector.LocalPhotoControls.Unit = new FxReference(unitY);
        this.DateAndCameraSelector.CameraSelector.CamerasList = cameras;
        this.DateAndCameraSelector.DateSelector.SelectedDateChanged += new EventHandler(this.recvideo_CalendarDateChanged);
        this.TimeSelector.SelectedTimeChanged += new EventHandler(this.recvideo_DayDateChanged);
        this.DateAndCameraSelector.DateSelector.GotoEndPointEvent += new EventHandler(this.DateSelector_GotoEndPointEvent);
        this.DateAndCameraSelector.DateSelector.GotoStartPointEvent += new EventHandler(this.DateSelector_GotoStartPointEvent);

        if(this.VideoImage!=null)
        {
          this.VideoImage.Points = null;
          this.VideoImage.RefImage = null;
        }

        // The first setup builds the tree and hooks its events; later ones only clear and refill
        // it, keeping the existing handlers.
        if( this.DateAndCameraSelector.Tree==null )
        {
          this.DateAndCameraSelector.Tree = new FxTree();
          this.DateAndCameraSelector.Tree.ExtendedProperties.Add("ExpandConnectedOnly", true);

          this.DateAndCameraSelector.Tree.RootNodes = new IFxNode[] { DateAndCameraSelector.CameraSelector };
          this.DateAndCameraSelector.Tree.SelectedNodeChanged += new EventHandler(this.treeAndInformation_SelectedNodeChanged);
          this.DateAndCameraSelector.Tree.MouseMoveOnNode += new FxIFxNodeEventHandler(this.treeAndInformation_MouseMoveOnNode);
          this.DateAndCameraSelector.Tree.MouseLeave += new EventHandler(this.Tree_MouseLeave);
        }
        else
        {
          this.DateAndCameraSelector.Tree.Clear();
          this.DateAndCameraSelector.Tree.Add(DateAndCameraSelector.CameraSelector);
          
        }

        // Returns the screen to plain playback: VMD off, tree and calendar unlocked, timeline
        // enabled at day zoom, no VMD data and no event list.
        this.VideoMiscRecordedControls.RecordedVMDState = VMDState.Default;
        this.TimeSelector.VmdCamera = null;
        this.DateAndCameraSelector.Tree.LockedViewer = false;
        this.DateAndCameraSelector.DateSelector.Enabled = true;
        this.TimeSelector.Enabled = true;
        this.TimeSelector.VMDRecordedVideoDataVisible = false;
        this.TimeSelector.SelectedZoom = ZoomType.Day;

        this.VideoMiscRecordedControls.EnableAll();
        
        if(this.VideoImage!=null)
        {
          this.VideoImage.Enabled = true;
        }

        this.PlaybackControls.DisableAll = false;
        this.EventControls.DisableAll = false;

        // Clearing the cached day and list forces GetEventTimeStamps to fetch again on the next
        // grid load.
        this.currentTimeStampDate = DateTime.MinValue;
        this.timeStamps = null;
        this.TimeSelector.VmdCamera = null;
        this.TimeSelector.VMDRecordedVideo = null;
        this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState = RecordedEventSearchStates.Disabled;

        this.PlaybackControls.Unit = this.clientConnection.Unit;
        // Sets the calendar to today and asks for the end points, whose callback selects the last
        // recorded date and camera.
        this.GetEndPointsAndGotoLastSequence();
      }
    }

    #endregion
    

    /// <summary>
    /// Pauses whichever stream the playback controls currently hold.
    /// </summary>
    public void StopRecorded()
    {
      this.PlaybackControls.DoPause();
    }

    /// <summary>
    /// Stops local recording only when a stream is attached and actually recording.
    /// </summary>
    public void StopLocalRecording()
    {
      if (this.PlaybackControls.VideoStream!=null && this.PlaybackControls.VideoStream.IsRecording)
      {
        this.PlaybackControls.DoStopRecord();
      }
    }

    /// <summary>
    /// Both requests are asynchronous and keyed on selectedDate; their callbacks refresh the
    /// calendar and the day timeline.
    /// </summary>
    public void ActualizeRecordedVideoData()
    {
      this.GetMonthData();
      this.GetDayData();
    }

    #region Get Recorded Video EndPoints
    /// <summary>
    /// Off the framework thread it re-posts itself with the same result and returns; on that thread
    /// it applies the end points. Setting the calendar date and then the tree node raises their
    /// change handlers, which fetch month and day data and request the stream.
    /// </summary>
    private void SetEndPointsAndGotoLastSequence(IAsyncResult result)
    {
      if(!FxFramework.Client.IsFxThread)
      {
        FxFramework.Client.BeginInvoke(new AsyncCallback(this.SetEndPointsAndGotoLastSequence), new object[] { result });
      }
      else
      {
        try
        {
          // EndGetEndPoints runs before the token check, so every begun request is ended and its
          // failure reaches the catch even when the reply is stale.
          this.recordedVideoEndPoints = this.clientConnection.EndGetEndPoints(result);
          if(result.IsCompleted && this.endPointsAsyncOperation==result) 
          {
            //click with the mouse on the left list
            this.dateAndCameraSelector.DateSelector.SelectedDate = this.recordedVideoEndPoints.LastVideoDate;
            this.dateAndCameraSelector.Tree.SelectedNode = this.dateAndCameraSelector.CameraSelector.NodeCameraInTree(this.recordedVideoEndPoints.LastVideoCamera);
          }
        }
        catch(Exception error)
        {
          FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetRecordedVideoInfo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
        }
      }
    }
    /// <summary>
    /// Same flow as SetEndPointsAndGotoLastSequence, but it selects the first recorded date and
    /// camera.
    /// </summary>
    private void SetEndPointsAndGotoFirstSequence(IAsyncResult result)
    {
      if(!FxFramework.Client.IsFxThread)
      {
        FxFramework.Client.BeginInvoke(new AsyncCallback(this.SetEndPointsAndGotoFirstSequence), new object[] { result });
      }
      else
      {
        try
        {
          this.recordedVideoEndPoints = this.clientConnection.EndGetEndPoints(result);
          if(result.IsCompleted && this.endPointsAsyncOperation==result) 
          {
            //click with the mouse on the left list
            this.dateAndCameraSelector.DateSelector.SelectedDate = this.recordedVideoEndPoints.FirstVideoDate;
            this.dateAndCameraSelector.Tree.SelectedNode = this.dateAndCameraSelector.CameraSelector.NodeCameraInTree(this.recordedVideoEndPoints.FirstVideoCamera);
          }
        }
        catch(Exception error)
        {
          FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetRecordedVideoInfo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
        }
      }
    }

    /// <summary>
    /// The calendar jumps to today first; the callback then moves it to the last recording once the
    /// end points arrive.
    /// </summary>
    private void GetEndPointsAndGotoLastSequence()
    {
      try
      {
        this.dateAndCameraSelector.DateSelector.SelectedDate = DateTime.Now;
        this.endPointsAsyncOperation = this.clientConnection.BeginGetEndPoints(new AsyncCallback(this.SetEndPointsAndGotoLastSequence), null);
      }
      catch(Exception error)
      {
        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetRecordedVideoInfo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }
    #endregion
    #region Request Month and Day List Data from server
    /// <summary>
    /// Month reply handler: after the thread hop and token check, the month's day flags go to the
    /// calendar.
    /// </summary>
    private void GetDayListEnded(IAsyncResult result)
    {
      if(!FxFramework.Client.IsFxThread)
      {
        FxFramework.Client.BeginInvoke(new AsyncCallback(this.GetDayListEnded), new object[] { result });
      }
      else
      {
        try
        {
          SpvRecordedVideoMonthData monthList = this.clientConnection.EndGetDayList(result);
          if(result.IsCompleted && this.dayListAsyncOperation==result) 
          {
            //click in month set day info
            this.DateAndCameraSelector.DateSelector.SelectedMonthData = monthList;
          }
        }
        catch(Exception error)
        {
          FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetMonthInfo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
        }
      }
    }
    /// <summary>
    /// Year and month come from selectedDate, so callers update that field first.
    /// </summary>
    private void GetMonthData()
    {
      try
      {
        this.dayListAsyncOperation = this.clientConnection.BeginGetDayList(this.selectedDate.Year, this.selectedDate.Month, new AsyncCallback(this.GetDayListEnded), null);
      }
      catch(Exception error)
      {
        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetMonthInfo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }
    /// <summary>
    /// Day reply handler. It is skipped if the connection was cleared meanwhile; otherwise it fills
    /// the camera selector and timeline and raises getIntervalList for VideoStream_LastDayFrame.
    /// </summary>
    private void GetIntervalListEnded(IAsyncResult result)
    {
      if(!FxFramework.Client.IsFxThread)
      {
        FxFramework.Client.BeginInvoke(new AsyncCallback(this.GetIntervalListEnded), new object[] { result });
      }
      else
      {
        if(clientConnection!=null)
        {
          try
          {
            SpvRecordedVideoDayData dayList = this.clientConnection.EndGetIntervalList(result);
            if(result.IsCompleted && this.dayIntervalListAsyncOperation==result) 
            {
              //click in day
              this.DateAndCameraSelector.CameraSelector.SelectedDayData = dayList;
              // The two button checks run after the camera selector receives the day data and read
              // the selected tree node's state.
              this.CheckEventSearchButton();
              this.CheckVMDButton();
              this.TimeSelector.SelectedDayData = dayList;
              this.getIntervalList = true;
            }
          }
          catch(Exception error)
          {
            FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetDayInfo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
          }
        }
      }
    }

    /// <summary>
    /// Year, month and day come from selectedDate; the reply lands in GetIntervalListEnded.
    /// </summary>
    private void GetDayData()
    {
      try
      {
        this.dayIntervalListAsyncOperation = this.clientConnection.BeginGetIntervalList(this.selectedDate.Year, this.selectedDate.Month, this.selectedDate.Day, new AsyncCallback(this.GetIntervalListEnded), null);
      }
      catch(Exception error)
      {
          FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetDayInfo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK );
      }
    }
    #endregion
    #region Request VMD Recorded Data from server
    /// <summary>
    /// The nested try inside try/finally makes RestoreVMDAfterRequest run whether the reply is
    /// applied, stale or fails, undoing the wait cursor and disabled controls set by
    /// videoMiscRecordedControls_DataRequested.
    /// </summary>
    private void GetVmdRecordedVideoDataEnded(IAsyncResult result)
    {
      if(!FxFramework.Client.IsFxThread)
      {
        FxFramework.Client.BeginInvoke(new AsyncCallback(this.GetVmdRecordedVideoDataEnded), new object[] { result });
      }
      else
      {
        try
        {
          
          try
          {
            SpvVMDRecordedVideo vmdVideoData = this.clientConnection.EndGetVMDRecordedVideoData(result);
            if(result.IsCompleted && this.vmdRecordedVideoAsyncOperation==result) 
            {
              // The camera the VMD data belongs to is kept so
              // videoMiscRecordedControls_RecordedVMDStateChanged can check it against the current
              // selection.
              this.TimeSelector.VmdCamera = this.GetSelectedCamera();
              this.TimeSelector.VMDRecordedVideo = vmdVideoData;
              
              // Event search is offered only when the VMD reply holds at least one sequence.
              this.RecordedToolbarsControls.RecordedEventSearch.EventSearchEnabled = (this.TimeSelector.VMDRecordedVideo!=null && this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData != null && this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length > 0);

            }
          }
          catch(Exception error)
          {
            FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetVmdRecordedVideoData", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
          }
        }
        finally
        {
          this.RestoreVMDAfterRequest();
        }
      }
    }
    /// <summary>
    /// Sends the chosen quality, the selected day and camera, and the region points drawn on
    /// VideoImage.
    /// </summary>
    private void GetVmdRecordedVideoData(SpvVmdQuality quality)
    {
      try
      {
        FxReference cameraReference = this.GetSelectedCamera();
        if(cameraReference!=null)
        {
          this.vmdRecordedVideoAsyncOperation = this.clientConnection.BeginGetVMDRecordedVideoData(this.selectedDate.Year, this.selectedDate.Month, this.selectedDate.Day, quality, cameraReference, this.VideoImage.Points, new AsyncCallback(this.GetVmdRecordedVideoDataEnded), null);
        }
        else
        {
          // With no camera selected no callback will follow, so the controls are restored here.
          this.RestoreVMDAfterRequest();
        }
      }
      catch(Exception error)
      {
        this.RestoreVMDAfterRequest();
        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetVmdRecordedVideoData", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }
    #endregion
    #region Operations with Event Grid and events
    /// <summary>
    /// Event-list reply handler. A list with null RecordedVideoTimes counts as no data and empties
    /// the grid; a current, non-empty reply fills the grid around selectedDate. The busy state from
    /// StartCheckTimer ends on both success and failure.
    /// </summary>
    private void GetEventTimeStampsEnded(IAsyncResult result)
    {
      if(!FxFramework.Client.IsFxThread)
      {
        FxFramework.Client.BeginInvoke(new AsyncCallback(this.GetEventTimeStampsEnded), new object[] { result });
      }
      else
      {
        try
        {
          // The reply is stored before the token check, which only decides whether the grid is
          // reloaded.
          this.timeStamps = this.clientConnection.EndGetEventTimeStamps(result);

          if (this.timeStamps!=null && this.timeStamps.RecordedVideoTimes==null)
          {
            this.timeStamps = null;
            if(this.EventGrid != null)
            {
              if(this.EventGrid.Items!=null && this.EventGrid.Items.Length >0)
              {
                for(int i=0;i<4;++i)
                {
                  for(int j=0;j<4;++j)
                  {
                    ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).VideoStream = null;
                  }
                }
              }
            }
          }

          if(result.IsCompleted && this.searchEventVideoAsyncOperation==result && this.timeStamps!=null) 
          {
            // GetNearestTimeStampIndex picks the first event of the page from selectedDate; (0,0)
            // asks for the top-left cell to be selected.
            this.LoadSearchEventScreen(this.timeStamps.GetNearestTimeStampIndex(this.selectedDate), new Point(0,0), false);
          }
          this.EventControlsAndCursor(true);
          this.timer.Enabled = false;
        }
        catch(Exception error)
        {
          this.EventControlsAndCursor(true);
          this.timer.Enabled = false;
          FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetEventTimeStamps", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
        }
      }
    }

    /// <summary>
    /// Fills the grid in one of three ways. With VMD active the list is built locally from the VMD
    /// sequences. When the day or camera changed, or no list is cached, the grid is emptied and the
    /// list fetched from the server. Otherwise the cached list is reused. Nothing happens with no
    /// camera selected.
    /// </summary>
    private void GetEventTimeStamps()
    {
      try
      {
        FxReference cameraReference = this.GetSelectedCamera();
        if(cameraReference!=null) 
        {
          if(this.VideoMiscRecordedControls.RecordedVMDState != VMDState.Default)
          {
            // The local list takes VMD sequences as events, so grid paging walks the
            // motion-detection results.
            this.currentTimeStampDate = this.selectedDate;
            this.currentEventCamera = cameraReference;
            this.timeStamps = new SpvEventTimeStamp();
            if (TimeSelector.VMDRecordedVideo !=null)
            {
              this.timeStamps.RecordedVideoTimes = this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData;
            }

            // Without VMD data there is nothing to page through, so the list is dropped and every
            // cell emptied.
            if (this.timeStamps!=null && this.timeStamps.RecordedVideoTimes==null)
            {
              this.timeStamps = null;
              if(this.EventGrid != null)
              {
                if(this.EventGrid.Items!=null && this.EventGrid.Items.Length >0)
                {
                  for(int i=0;i<4;++i)
                  {
                    for(int j=0;j<4;++j)
                    {
                      ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).VideoStream = null;
                    }
                  }
                }
              }
            }
            else
            {
              this.LoadSearchEventScreen(this.timeStamps.GetNearestTimeStampIndex(this.selectedDate), new Point(0,0), false);
            }
          }
          else if(this.currentTimeStampDate.Day!=this.selectedDate.Day || this.currentTimeStampDate.Month!=this.selectedDate.Month || this.currentTimeStampDate.Year!=this.selectedDate.Year || !cameraReference.Equals(this.currentEventCamera) || this.timeStamps==null) 
          {
            // Locks navigation and shows the wait cursor before the request goes out; the callback
            // or the timer unlocks it.
            this.StartCheckTimer();

            this.currentTimeStampDate = this.selectedDate;
            this.currentEventCamera = cameraReference;

            // Emptying the cells makes LoadSearchEventScreen request new streams instead of
            // retargeting streams opened for another camera or day.
            if(this.EventGrid != null)
            {
              if(this.EventGrid.Items!=null && this.EventGrid.Items.Length >0)
              {
                for(int i=0;i<4;++i)
                {
                  for(int j=0;j<4;++j)
                  {
                    ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).VideoStream = null;
                  }
                }
              }
            }

            this.searchEventVideoAsyncOperation = this.clientConnection.BeginGetEventTimeStamps(this.selectedDate.Year, this.selectedDate.Month, this.selectedDate.Day, cameraReference, new AsyncCallback(this.GetEventTimeStampsEnded), null);
          }
          else
          {
            // Cache hit: only the grid page is reloaded, with no server call.
            this.LoadSearchEventScreen(this.timeStamps.GetNearestTimeStampIndex(this.selectedDate), new Point(0,0), false);
          }
        }
        
      }
      catch(Exception error)
      {
        this.EventControlsAndCursor(true);
        // The timer may not exist yet if the failure came before StartCheckTimer.
        if(this.timer!=null) this.timer.Enabled = false;
        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetEventTimeStamps", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }
    
    #endregion
    #region Request Recorded Video from server
    /// <summary>
    /// One handler for both grid cells and the main frame holder. The stream gets the session of
    /// its camera's unit. In grid modes it goes to the cell named by the request's Point state and
    /// seeks to its event; otherwise only the latest request's stream replaces the main one.
    /// getSequence is raised at the end, whatever happened.
    /// </summary>
    private void GetRecordedVideoStreamEnded(IAsyncResult result)
    {
      if(!FxFramework.Client.IsFxThread)
      {
        FxFramework.Client.BeginInvoke(new AsyncCallback(this.GetRecordedVideoStreamEnded), new object[] { result });
      }
      else
      {
        if(this.clientConnection!=null)
        {
          try
          {
            ISpvVideoStream vs = this.clientConnection.EndGetRecordedVideoStream(result);
            // The session id comes from the selected camera's unit, resolved when the reply
            // arrives.
            if(vs!=null && this.clientConnection!=null)
            {
              SpvCamera camera = null;
              FxReference reference = this.GetSelectedCamera();
              if (reference!=null)
              {
                camera = (SpvCamera)reference.GetObject();
              }

              if(camera!=null)
              {
                vs.SessionId = this.clientConnection.GetSessionID(camera.Unit);
              }
            }

            if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.Disabled && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.TemporaryEnabled)
            {
              if(vs!=null)
              {
                // Grid streams use the cell size (all four GridPanelsSize entries are equal) and a
                // 128x96 compression size.
                vs.Resolution = EventGrid.GridPanelsSize[3];
                vs.CompressionResolution = new Size(128,96);
              }

              // AsyncState is the Point built in RequestRecVideoStream from (column, row), which
              // LoadSearchEventScreen passes as (j, i).
              int column=((Point)result.AsyncState).X;
              int row=((Point)result.AsyncState).Y;

              SpvVideoFrameHolder holder = ((SpvVideoFrameHolder)this.EventGrid.Items[column,row]);
              holder.VideoStream = vs;

              // Finds the event holding the stream's time: the first event starting at or after
              // it, stepped back one when that start is later. With starts 10:00, 10:05, 10:10 and
              // a stream at 10:07, index 2 is hit and stepped back to 1 (10:05); at exactly 10:05
              // index 1 stays. If no event starts at or after the stream time, no seek is made.
              for(int i=0;i<this.timeStamps.RecordedVideoTimes.Length;++i)
              {
                if(this.timeStamps.RecordedVideoTimes[i].BeginDateTime>=holder.VideoStream.DateAndTime)
                {
                  if(this.timeStamps.RecordedVideoTimes[i].BeginDateTime>holder.VideoStream.DateAndTime && i>0)
                  {
                    --i;
                  }
                  // Seeks to the event's first frame; the second argument is true when a grid
                  // exists, and the third is true in SynchronizedEnabledForEvents mode.
                  holder.VideoStream.GotoTimeStamp(this.timeStamps.RecordedVideoTimes[i].BeginTimeStamp, (this.EventGrid!=null && this.EventGrid.Items!=null), this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState== RecordedEventSearchStates.SynchronizedEnabledForEvents);
                  break;
                }
              }
              // For the selected cell, the timeline takes the stream's time with
              // timeChangeNoRequestEvents raised, so recvideo_DayDateChanged does not fetch the
              // list again, and the stream is attached to the controls.
              if(holder.Equals(this.selectedFrameHolderInGrid))
              {
                if(holder.VideoStream!=null)
                {
                  this.timeChangeNoRequestEvents = true;
                  this.TimeSelector.SelectedTime = this.selectedEventTime = holder.VideoStream.DateAndTime;
                  this.timeChangeNoRequestEvents = false;
                }

                this.EventControls.VideoStream = holder.VideoStream;
                this.PlaybackControls.VideoStream = holder.VideoStream;
                this.TimeSelector.VideoStream = holder.VideoStream;
                this.ActualizeControlsTimeChange();
              }
              else if (this.selectedFrameHolderInGrid==null)
              {
                // With no cell selected, the selection passes through (-1,-1), which
                // EventGrid_SelectedPositionChanged treats as no selection, and then lands on the
                // top-left cell.
                this.EventGrid.SelectedPosition = new Point(-1,-1);
                this.EventGrid.SelectedPosition = new Point(0,0);
              }
              else
              {
                this.ActualizeControlsTimeChange();
              }
            }
            else if(result.IsCompleted && this.requestRecVideoStreamAsyncOperation==result) //click in position in Timeline
            {
              if(vs!=null)
              {
                // Single streams take the resolution and compression size chosen on the toolbar.
                vs.Resolution = this.videoSection.VideoImageAndVideoControls.RecordedToolbarsControls.videoMiscRecordedControls.GetResolution();
                vs.CompressionResolution = this.videoSection.VideoImageAndVideoControls.RecordedToolbarsControls.videoMiscRecordedControls.GetCompressionResolution();
              }

              //Primero hay que destachar los eventos y despues se actualizan por el nuevo video
              if(this.VideoFrameHolder.VideoStream!=null)
              {
                this.VideoFrameHolder.VideoStream.VideoCalibrationChanged -= new EventHandler(this.selectedStream_ResolutionChanged);
                this.VideoFrameHolder.VideoStream.LastDayFrame-=new EventHandler(this.VideoStream_LastDayFrame);
              }

              // After the old stream's handlers are removed, the new one replaces it.
              this.VideoFrameHolder.VideoStream = vs;

              //Despues de actualizar los streams 
              this.ActualizeVideoCalibration();
              
              if(this.VideoFrameHolder.VideoStream!=null)
              {
                this.VideoFrameHolder.VideoStream.VideoCalibrationChanged += new EventHandler(this.selectedStream_ResolutionChanged);
                this.VideoFrameHolder.VideoStream.LastDayFrame += new EventHandler(this.VideoStream_LastDayFrame);
              }

              // The new stream starts at normal speed.
              this.VideoFrameHolder.VideoStream.Speed = 1;
              this.videoSection.VideoImageAndVideoControls.RecordedToolbarsControls.VideoCalibrationControls.VideoStream = this.VideoFrameHolder.VideoStream;
        
              this.EventControls.VideoStream = this.VideoFrameHolder.VideoStream;
              this.PlaybackControls.VideoStream = this.VideoFrameHolder.VideoStream;
              this.TimeSelector.VideoStream = this.VideoFrameHolder.VideoStream;
              this.PhotoAndTimeSelector.LocalPhotoControls.VideoStream = this.VideoFrameHolder.VideoStream;
              // A pending seek, set when leaving the grid, moves the new stream to the event that
              // was being viewed.
              if(gotoTimeStamp!=-1)
              {
                this.VideoFrameHolder.VideoStream.GotoTimeStamp(gotoTimeStamp, false, this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState== RecordedEventSearchStates.SynchronizedEnabledForEvents);
              }
              // The seek is kept for further streams only while VMD is in the Vis state; otherwise
              // it is used once.
              if(this.VideoMiscRecordedControls.RecordedVMDState != VMDState.Vis)
              {
                gotoTimeStamp = -1;
              }

              this.ActualizeControlsTimeChange();
            }
          }
          catch(Exception error)
          {
            if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.Disabled && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.TemporaryEnabled)
            {
              this.EventControlsAndCursor(true);
              this.timer.Enabled = false;
            }
            FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetRecordedVideo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
          }
        }
        // Raised outside the connection check too, so a waiting VideoStream_LastDayFrame is
        // released even when nothing was applied.
        this.getSequence = true;
      }
    }

    /// <summary>
    /// Called when playback reaches the last frame of a day. If the next day has recordings, it
    /// moves the timeline there and waits until the day intervals arrive, then jumps to one second
    /// after that day's first sequence and waits for the stream before resuming local recording.
    /// </summary>
    private void VideoStream_LastDayFrame(object sender, EventArgs e)
    {
      this.PlaybackControls.DoPause();
      // DayMonthList is indexed from zero by day, so for a selected 14th, day is 15 and entry 14
      // tells whether the 15th has video.
      int day = this.DateAndCameraSelector.DateSelector.SelectedDate.Day+1;

      if(this.DateAndCameraSelector.DateSelector.SelectedMonthData.DayMonthList.Length >day-1 && this.DateAndCameraSelector.DateSelector.SelectedMonthData.DayMonthList[day-1])
      {
        DateTime lastDate =this.TimeSelector.SelectedTime;
        DateTime newDate = new DateTime(lastDate.Year, this.TimeSelector.SelectedTime.Month, this.TimeSelector.SelectedTime.Day+1, 0, 0, 0);
        this.getIntervalList = false;
        // Setting midnight of the next day goes through recvideo_DayDateChanged, which moves the
        // calendar and so requests the new day's intervals.
        this.TimeSelector.SelectedTime = newDate;

        DateTime begin = DateTime.Now;

        // Polls the flag set by GetIntervalListEnded, sleeping between checks, and gives up after
        // 60 seconds.
        while(!this.getIntervalList)
        {
          TimeSpan spanX = DateTime.Now-begin;
          if(spanX.TotalSeconds>60)
          {
            break;
          }
          FxFramework.SleepCurrentThread();
        }

        if(this.getIntervalList)
        {
          DateTime date = this.TimeSelector.SelectedDayData.GetFirstSequence(this.TimeSelector.SelectedTime, this.GetSelectedCamera());
          this.getSequence = false;
          // One second past the first sequence start puts the request inside the sequence.
          DateTime dateAfterDay0 = date.AddSeconds(1);
          // When the timeline already shows that second (compared as strings), getSequence is
          // raised so the wait below is skipped.
          if(this.TimeSelector.SelectedTime.ToString()==dateAfterDay0.ToString())
          {
            this.getSequence = true;
          }
          this.TimeSelector.SelectedTime = dateAfterDay0;

          // The 20-second limit is measured from the start of the whole day change, not from this
          // wait.
          while(!this.getSequence)
          {
            TimeSpan spanX = DateTime.Now-begin;
            if(spanX.TotalSeconds>20)
            {
              break;
            }
            FxFramework.SleepCurrentThread();
          }
          // Local recording resumes after the wait, whether the stream arrived or not.
          this.PlaybackControls.LocalRecording();
        }
      }
    }

    /// <summary>
    /// Prefers the camera of a selected camera node in the tree; otherwise it falls back to the
    /// timeline's camera. The result is null when the tree or timeline is missing or neither has a
    /// camera.
    /// </summary>
    public FxReference GetSelectedCamera()
    {
      FxReference camera = null;
      if(this.DateAndCameraSelector!=null && this.DateAndCameraSelector.Tree!=null && this.TimeSelector!=null)
      {
        IFxNode selected = this.DateAndCameraSelector.Tree.SelectedNode;
        if (selected is SpvCameraRecordings)
        {
          camera = ((SpvCameraRecordings)selected).Camera;
        }
        else if (TimeSelector.SelectedCamera!=null)
        {
          camera = TimeSelector.SelectedCamera;
        }
      }
      return camera;
    }

    /// <summary>
    /// Asks for a stream of the given type at the given time for the selected camera; x and y
    /// travel as the async state to tell GetRecordedVideoStreamEnded which grid cell it is for.
    /// Single-stream calls pass (0,0).
    /// </summary>
    private void RequestRecVideoStream(SpvRecordedVideoType type, DateTime date, int x, int y)
    {
      try
      {
        SpvCamera camera = null;
        FxReference reference = this.GetSelectedCamera();
        if (reference!=null)
        {
          camera = (SpvCamera)reference.GetObject();
        }

        // Without a frame holder or a selected camera nothing is requested and no callback
        // follows.
        if(this.VideoFrameHolder!=null && camera!=null)
        {
          // Local recording and any play, fast-play or rewind are stopped before the stream is
          // replaced.
          this.StopLocalRecording();
          
          if (this.PlaybackControls.PlayPauseState!=VideoCommandStates.Default ||
            this.PlaybackControls.FastPlayState!=VideoCommandStates.Default || this.PlaybackControls.RewindState!=VideoCommandStates.Default )
          {
            this.PlaybackControls.DoPause();
            this.PlaybackControls.FastPlayState=VideoCommandStates.Default;
            this.PlaybackControls.RewindState = VideoCommandStates.Default;
          }

          // The token is overwritten on every call, so during a grid page load it names the last
          // cell's request.
          this.requestRecVideoStreamAsyncOperation = this.clientConnection.BeginGetRecordedVideoStream(camera, type, date, 0, 0, 0, new AsyncCallback(this.GetRecordedVideoStreamEnded), new Point(x,y)); 
        }
      }
      catch(Exception error)
      {
        if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.Disabled && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.TemporaryEnabled)
        {
          this.EventControlsAndCursor(true);
          this.timer.Enabled = false;
        }
        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetRecordedVideo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }

    #endregion
    /// <summary>
    /// Every control accessor below reaches through this section and yields null while it is null.
    /// </summary>
    [FxProperty(Wrapper=FxPropertyWrapperStyle.Reference)]
    public SpvVideoSection VideoSection
    {
      get
      {
        return this.videoSection;
      }
      set
      {
        this.videoSection = value;
      }
    }

    /// <summary>
    /// Only camera objects dropped onto a frame holder change the selection; other dropped objects
    /// are ignored.
    /// </summary>
    private void VideoFrameHolder_ObjectByDropChanged(object sender, SpvObjectByDropChangedEventArgs e)
    {
      SpvVideoFrameHolder holder = sender as SpvVideoFrameHolder;
      if(holder!=null)
      {
        if( e.Obj!=null)
        {
          SpvCamera camera = e.Obj as SpvCamera;
          if( camera!=null)
          {
            this.dateAndCameraSelector.Tree.SelectedNode = dateAndCameraSelector.CameraSelector.NodeCameraInTree(new FxReference(camera));
          }
        }
      }
    }

    #region Date And Camera Selector
    /// <summary>
    /// Hosts the day timeline; the setter moves the PositionTimeChanged subscription to the new
    /// selector.
    /// </summary>
    [FxProperty(NoDB=true, Dock=DockStyle.Bottom, Wrapper=FxPropertyWrapperStyle.Reference)]
    public SpvLocalPhotoAndTimeSelector PhotoAndTimeSelector
    {
      get
      {
        return this.photoAndTimeSelector;
      }
      set
      {
        if(this.photoAndTimeSelector!=value)
        {
          if(this.photoAndTimeSelector!=null)
          {
            // TimeSelector reads through photoAndTimeSelector, so the handler is removed from the
            // old timeline before the field changes.
            this.TimeSelector.PositionTimeChanged -= new EventHandler(this.RecordedVideoTimeSelector_PositionTimeChanged);
          }
          this.photoAndTimeSelector = value;
          if(this.photoAndTimeSelector!=null)
          {
            this.TimeSelector.PositionTimeChanged += new EventHandler(this.RecordedVideoTimeSelector_PositionTimeChanged);
          }
        }
      }
    }
    /// <summary>
    /// Syncs the record progress bar and the visible event commands with the timeline's stream and
    /// the active holder, which is the selected grid cell in grid modes and the main frame holder
    /// otherwise. With no holder every event command is hidden.
    /// </summary>
    private void ActualizeControlsTimeChange()
    {
      ISpvVideoStream vs = this.TimeSelector.VideoStream;
      SpvRecordProgressBar recordProgressBar = this.videoSection.VideoPlaybackAndEventsControls.RecordProgressBar;
      SpvVideoFrameHolder holder = this.VideoFrameHolder;

      if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.Disabled && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.TemporaryEnabled)
      {
        holder = this.SelectedFrameHolderInGrid;
      }

      if(vs!=null)
      {
        recordProgressBar.InitialTime = vs.EventStartTime;
        recordProgressBar.EndTime = vs.EventEndTime;
        recordProgressBar.AlarmTime = vs.AlarmStartTime;
        recordProgressBar.ImagesFrecuency = vs.ImagesPerSecond;
      }

      SpvVideoEventsAndPlaybackControlsCommands events = SpvVideoEventsAndPlaybackControlsCommands.All;
      if (holder != null)
      {
        // A stream whose features equal CanSeekFromNoVideo alone is treated like a missing stream:
        // no event type and no alarm or start-event commands.
        if (holder.VideoStream == null || holder.VideoStream.Features == SpvVideoStreamFeatures.CanSeekFromNoVideo)
        {
          recordProgressBar.EventType = SpvRecordedVideoType.None;
          // XOR toggles the AlarmEvent and StartEvent bits off the All value events started with.
          events ^= SpvVideoEventsAndPlaybackControlsCommands.AlarmEvent;
          events ^= SpvVideoEventsAndPlaybackControlsCommands.StartEvent;

          if (this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.Disabled && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.TemporaryEnabled)
          {
            // In grid modes, an empty cell keeps only the go forward and go back buttons, so the
            // user can still page.
            this.PlaybackControls.PlayPauseEnabled = this.PlaybackControls.FastPlayEnabled = this.PlaybackControls.RewindEnabled = this.PlaybackControls.NextFrameEnabled = this.PlaybackControls.PrevFrameEnabled = false;
            this.PlaybackControls.GoForwardEnabled = true;
            this.PlaybackControls.GoBackwardsEnabled = true;
          }
        }
        else
        {
          recordProgressBar.EventType = holder.VideoStream.EventType;
          // Only Event and Alarm streams keep the start-event and alarm-event commands.
          if (holder.VideoStream.EventType != SpvRecordedVideoType.Event && holder.VideoStream.EventType != SpvRecordedVideoType.Alarm)
          {
            events ^= SpvVideoEventsAndPlaybackControlsCommands.AlarmEvent;
            events ^= SpvVideoEventsAndPlaybackControlsCommands.StartEvent;
          }
        }
      }
      else
      {
        events = SpvVideoEventsAndPlaybackControlsCommands.None;
      }
      this.EventControls.VisiblesFeatures = events;

      if(vs!=null)
      {
        // The progress bar follows the stream's current time; with no stream the event type is
        // cleared instead.
        recordProgressBar.Value = vs.DateAndTime;
      }
      else
      {
        recordProgressBar.EventType = SpvRecordedVideoType.None;
      }
    }

    /// <summary>
    /// Runs as the timeline moves. While a grid cell plays, it finds that cell's event and, once
    /// the time leaves the event's begin to end range, pauses and seeks back to the event start.
    /// With an event from 10:05:00 to 10:06:00, reaching 10:06:01 sends the cell back to 10:05:00.
    /// </summary>
    private void RecordedVideoTimeSelector_PositionTimeChanged(object sender, EventArgs e)
    {
      this.ActualizeControlsTimeChange();

      if (this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState != RecordedEventSearchStates.Disabled && this.timeStamps!=null)
      {
        if(this.SelectedFrameHolderInGrid!=null && this.SelectedFrameHolderInGrid.VideoStream!=null && this.timeStamps.RecordedVideoTimes.Length > 0 && this.SelectedFrameHolderInGrid.VideoStream.Speed!=0)
        {
          int i = 0;
          // The scan starts at the cached index only while it is in range and still points at the
          // selected event.
          if (this.timeStamps.RecordedVideoTimes.Length > 0 && this.timeStamps.RecordedVideoTimes.Length > this.lastEventIndex && this.timeStamps.RecordedVideoTimes[this.lastEventIndex].BeginDateTime == this.selectedEventTime)
          {
            i = this.lastEventIndex;
          }

          for(; i<this.timeStamps.RecordedVideoTimes.Length;++i)
          {
            if(this.timeStamps.RecordedVideoTimes[i].BeginDateTime>=this.selectedEventTime)
            {
              // Same search as in GetRecordedVideoStreamEnded: step back to the event that
              // contains selectedEventTime.
              if(this.timeStamps.RecordedVideoTimes[i].BeginDateTime>this.selectedEventTime && i>0)
              {
                --i;
              }

              if(this.TimeSelector.SelectedTime>this.timeStamps.RecordedVideoTimes[i].EndDateTime || this.TimeSelector.SelectedTime < this.timeStamps.RecordedVideoTimes[i].BeginDateTime)
              {
                this.PlaybackControls.DoPause();
                this.PlaybackControls.FastPlayState = VideoCommandStates.Default;
                this.PlaybackControls.RewindState = VideoCommandStates.Default;

                ((SpvVideoStream)this.SelectedFrameHolderInGrid.VideoStream).Camera = this.GetSelectedCamera();
                this.SelectedFrameHolderInGrid.VideoStream.DateAndTime = this.timeStamps.RecordedVideoTimes[i].BeginDateTime;
                this.SelectedFrameHolderInGrid.VideoStream.GotoTimeStamp(this.timeStamps.RecordedVideoTimes[i].BeginTimeStamp, false, this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState== RecordedEventSearchStates.SynchronizedEnabledForEvents);
              }
              if(i>=0)
              {
                // The cached index is clamped to the last valid entry.
                this.lastEventIndex = System.Math.Min(i, this.timeStamps.RecordedVideoTimes.Length-1);
              }
              else
              {
                this.lastEventIndex = -1;
              }
              break;
            }
          }
        }
      }
    }
    #endregion
    #region Date Selector
    /// <summary>
    /// Date selector
    /// </summary>
    [FxProperty(NoDB=true, Dock=DockStyle.Right, Wrapper=FxPropertyWrapperStyle.Reference)]
    public SpvRecordedVideoDateAndCameraSelector DateAndCameraSelector
    {
      get
      {
        return this.dateAndCameraSelector;
      }
      set
      {
        if(this.dateAndCameraSelector!=value)
        {
          this.dateAndCameraSelector = value;
        }
      }
    }

    /// <summary>
    /// On a camera node it sets the camera on the timeline and event search, checks the unit
    /// version, refreshes the event-search button and then either fetches the event list for the
    /// grid or requests a single stream at the timeline's time. Any other node only clears the
    /// event-search camera.
    /// </summary>
    private void treeAndInformation_SelectedNodeChanged(object sender, EventArgs e)
    {
      IFxNode node = ((FxTree)sender).SelectedNode;

      if(node is SpvCameraRecordings)
      {
        SpvCameraRecordings parentNode = (SpvCameraRecordings)node;
        this.TimeSelector.SelectedCamera = parentNode.Camera;
        this.RecordedToolbarsControls.RecordedEventSearch.Camera = parentNode.Camera;

        this.versionIsOk = true;
        
        if(parentNode.Camera!=null)
        {
          // Full objects are loaded for the camera and its unit; units that are not SpvSingleUnit
          // leave versionIsOk true.
          SpvCamera selectedCamera = (SpvCamera)parentNode.Camera.GetFullObject();
          SpvSingleUnit parentUnit = selectedCamera.Unit.GetFullObject() as SpvSingleUnit;
          if (parentUnit!=null)
          {
            // The unit's answer to IsThresHoldVersion(2) decides whether event search and the VMD
            // jumps stay available.
            this.versionIsOk = parentUnit.IsThresHoldVersion(2);
          }
        }

        // Only the Enabled state is switched off, along with its list; the other active states are
        // kept.
        if(!this.versionIsOk && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState == RecordedEventSearchStates.Enabled)
        {
          this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState = RecordedEventSearchStates.Disabled;
          this.timeStamps = null;
        }

        this.CheckEventSearchButton();
        // selectedDate takes the timeline's full time, which GetEventTimeStamps and
        // RequestRecVideoStream then use.
        this.selectedDate = this.TimeSelector.SelectedTime;

        if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchEnabled)
        {
          // While event search is possible, the timeline shows all recording types.
          this.TimeSelector.SelectedVideoType =  SpvRecordedVideoType.All;
          if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.Disabled && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState!= RecordedEventSearchStates.TemporaryEnabled)
          {
            this.GetEventTimeStamps();
          }
          else
          {
            this.RequestRecVideoStream(this.TimeSelector.SelectedVideoType, this.TimeSelector.SelectedTime, 0, 0);
          }
        }
        else
        {
          this.RequestRecVideoStream(this.TimeSelector.SelectedVideoType, this.TimeSelector.SelectedTime, 0, 0);
        }
        // Runs after the stream or list request has been sent, on the new selection.
        this.CheckVMDButton();
      }
      else
      {
        this.RecordedToolbarsControls.RecordedEventSearch.Camera = null;
      }
    }

    /// <summary>
    /// Hovering a camera node previews that camera on the timeline; other nodes clear the preview.
    /// </summary>
    private void treeAndInformation_MouseMoveOnNode(object sender, FxIFxNodeNodeArgs e)
    {
      if(e.Node is SpvCameraRecordings)
      {
        this.TimeSelector.ViewCamera = ((SpvCameraRecordings)e.Node).Camera;
      }
      else
      {
        this.TimeSelector.ViewCamera = null;
      }
    }

    /// <summary>
    /// Leaving the tree clears the hover preview.
    /// </summary>
    private void Tree_MouseLeave(object sender, EventArgs e)
    {
      this.TimeSelector.ViewCamera = null;
    }

    /// <summary>
    /// Applies the calibration stored for the main stream's camera. Any stored value equal to 65535
    /// is replaced with the stream's own current value before the three values are sent to the
    /// stream.
    /// </summary>
    private void ActualizeVideoCalibration()
    {
      SpvCamera camera = null;

      if(this.VideoFrameHolder.VideoStream!=null && ((SpvVideoStream)this.VideoFrameHolder.VideoStream).Camera!=null)
      {
        SpvVideoStream spvVideoStream = (SpvVideoStream)this.VideoFrameHolder.VideoStream;
        camera = spvVideoStream.Camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;

        if(this.clientConnection!=null && this.clientConnection.CalibrationCamera.ContainsKey(camera))
        {
          SpvCalibrationValues calibration = (SpvCalibrationValues) this.clientConnection.CalibrationCamera[camera];
          if(calibration!=null)
          {
            if(calibration.Brightness == 65535)
            {
              calibration.Brightness = this.VideoFrameHolder.VideoStream.Brightness;
            }
            if(calibration.Contrast == 65535)
            {
              calibration.Contrast = this.VideoFrameHolder.VideoStream.Contrast;
            }
            if(calibration.Saturation == 65535)
            {
              calibration.Saturation = this.VideoFrameHolder.VideoStream.Saturation;
            }
            this.VideoFrameHolder.VideoStream.ChangeVideoCalibration(calibration.Brightness, calibration.Contrast, calibration.Saturation);
          }
        }
      }
    }

    /// <summary>
    /// Copies the stream's new brightness, contrast and saturation into the camera's stored entry,
    /// so the next stream for that camera starts with them through ActualizeVideoCalibration.
    /// </summary>
    private void selectedStream_ResolutionChanged(object sender, System.EventArgs e)
    {
      SpvCamera camera = null;
      if(this.VideoFrameHolder != null && this.VideoFrameHolder.VideoStream != null && ((SpvVideoStream)this.VideoFrameHolder.VideoStream).Camera != null)
      {
        SpvVideoStream spvVideoStream = (SpvVideoStream)this.VideoFrameHolder.VideoStream;
        camera = spvVideoStream.Camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;

        if(this.clientConnection!=null && this.clientConnection.CalibrationCamera.ContainsKey(camera))
        {
          ((SpvCalibrationValues)this.clientConnection.CalibrationCamera[camera]).Brightness = this.VideoFrameHolder.VideoStream.Brightness;
          ((SpvCalibrationValues)this.clientConnection.CalibrationCamera[camera]).Contrast = this.VideoFrameHolder.VideoStream.Contrast;
          ((SpvCalibrationValues)this.clientConnection.CalibrationCamera[camera]).Saturation = this.VideoFrameHolder.VideoStream.Saturation;
        }
      }
    }
    /// <summary>
    /// Same as GetEndPointsAndGotoLastSequence, except the callback selects the first recording.
    /// </summary>
    private void DateSelector_GotoStartPointEvent(object sender, EventArgs e)
    {
      try
      {
        this.dateAndCameraSelector.DateSelector.SelectedDate = DateTime.Now;
        this.endPointsAsyncOperation = this.clientConnection.BeginGetEndPoints(new AsyncCallback(this.SetEndPointsAndGotoFirstSequence), null);
      }
      catch(Exception error)
      {
        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetRecordedVideoInfo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }
    
    /// <summary>
    /// Calendar to today, then the callback selects the last recording's date and camera.
    /// </summary>
    private void DateSelector_GotoEndPointEvent(object sender, EventArgs e)
    {
      try
      {
        this.dateAndCameraSelector.DateSelector.SelectedDate = DateTime.Now;
        this.endPointsAsyncOperation = this.clientConnection.BeginGetEndPoints(new AsyncCallback(this.SetEndPointsAndGotoLastSequence), null);
      }
      catch(Exception error)
      {
        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetRecordedVideoInfo", error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
      }
    }

    /// <summary>
    /// Compares the calendar date with selectedDate to decide what to reload. A new year or month,
    /// or missing month data, refreshes both month and day; a new day or missing day data refreshes
    /// the day only. From 3 March to 17 March reloads the day; from 31 March to 1 April reloads
    /// both.
    /// </summary>
    private void recvideo_CalendarDateChanged(object sender, System.EventArgs e)
    {
      bool actualizeMounth = false;
      bool actualizeDay = false;
      if(this.selectedDate.Year!=this.dateAndCameraSelector.DateSelector.SelectedDate.Year || this.selectedDate.Month!=this.dateAndCameraSelector.DateSelector.SelectedDate.Month || this.DateAndCameraSelector.DateSelector.SelectedMonthData == null)
      {
        actualizeMounth = true;
        actualizeDay = true;
      }
      else if (this.selectedDate.Day!=this.dateAndCameraSelector.DateSelector.SelectedDate.Day || this.DateAndCameraSelector.CameraSelector.SelectedDayData == null || this.TimeSelector.SelectedDayData==null)
      {
        actualizeDay = true;
      }
      // Must come before the requests, because GetMonthData and GetDayData read selectedDate.
      this.selectedDate = this.dateAndCameraSelector.DateSelector.SelectedDate;
      this.TimeSelector.SelectedTime = this.selectedDate;

      if(actualizeMounth || actualizeDay)
      {
        if(actualizeMounth)
        {
          this.GetMonthData();
        }
        if(actualizeDay)
        {
          this.GetDayData();
        }
      }
    }

    /// <summary>
    /// Handles a time pick on the timeline: the calendar follows, then grid modes fetch the event
    /// list (unless this class set the time itself) and the other modes request a single stream at
    /// the new time.
    /// </summary>
    private void recvideo_DayDateChanged(object sender, EventArgs e)
    {
      this.dateAndCameraSelector.DateSelector.SelectedDate = this.TimeSelector.SelectedTime;

      if (this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState != RecordedEventSearchStates.Disabled && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState != RecordedEventSearchStates.TemporaryEnabled)
      {
        if(!this.timeChangeNoRequestEvents)
        {
          this.GetEventTimeStamps();
        }
      }
      else
      {
        // In VMD Vis state a pending event seek is dropped, so the newly picked time is used
        // instead.
        if(this.gotoTimeStamp!=-1 && this.VideoMiscRecordedControls.RecordedVMDState == VMDState.Vis)
        {
          this.gotoTimeStamp = -1;
        }
        this.selectedDate = this.TimeSelector.SelectedTime;
        this.RequestRecVideoStream(this.TimeSelector.SelectedVideoType, this.TimeSelector.SelectedTime, 0, 0);
      }
    }

    #endregion
    #region Dispose del control
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    public void Dispose()
    {
      // The finalizer calls Dispose(false), which does nothing because all cleanup sits under
      // disposing.
      Dispose(true);
    }

    /// <summary>
    /// Undoes the subscriptions made in the constructor, in grid creation, on the VMD image and on
    /// the frame holder, then disposes the timer, grid, video control and photo selector. The
    /// connection reference is dropped without disposing the connection.
    /// </summary>
    protected void Dispose( bool disposing)
    {
      if( disposing)
      {
        if( this.videoSection!=null)
        {
          if( this.videoSection.VideoPlaybackAndEventsControls!=null)
          {
            if( this.PlaybackControls!=null)
            {
              this.PlaybackControls.GoForwardClicked -= new EventHandler(this.PlaybackControls_GoForwardClicked);
              this.PlaybackControls.GoBackwardsClicked -= new EventHandler(this.PlaybackControls_GoBackwardsClicked);
            }
          
            if( this.EventControls!=null)
            {
              this.EventControls.NextEventClicked -= new EventHandler(this.EventControls_NextEventClicked);
              this.EventControls.PreviousEventClicked -= new EventHandler(this.EventControls_PreviousEventClicked);
            }
          }


          if(this.videoSection.VideoImageAndVideoControls.RecordedToolbarsControls!=null && this.VideoMiscRecordedControls!=null)
          {
            this.VideoMiscRecordedControls.RecordedVMDStateChanged -= new EventHandler(this.videoMiscRecordedControls_RecordedVMDStateChanged);
            this.VideoMiscRecordedControls.LoadVMDStateChanged -= new EventHandler(this.videoMiscRecordedControls_LoadVMDStateChanged);
            this.VideoMiscRecordedControls.DataRequested -= new EventHandler(this.videoMiscRecordedControls_DataRequested);
            this.VideoMiscRecordedControls.VideoResolutionStateChanged -= new EventHandler(this.VideoMiscRecordedControls_VideoResolutionStateChanged);
            this.RecordedToolbarsControls.RecordedEventSearch.EventSearchStateChanged -= new EventHandler(this.VideoMiscRecordedControls_EventSearchStateChanged);
          }
          
          // Stopped, unhooked and set to null, so a later StartCheckTimer would build a new one.
          if(this.timer!=null)
          {
            this.timer.Stop();
            this.timer.Tick -= new EventHandler(this.timer_Tick);
            this.timer.Dispose();
            this.timer = null;
          }

          // Cell mouse handlers and the selection handler were attached when the grid was first
          // built in VideoMiscRecordedControls_EventSearchStateChanged.
          if(this.EventGrid!=null)
          {
            if(this.EventGrid.Items!=null && this.EventGrid.Items.Length>0)
            {
              for(int i=0;i<4;++i)
              {
                for(int j=0;j<4;++j)
                {
                  ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).MouseDoubleClicked -= new EventHandler(this.SpvRecordedSection_MouseDoubleClicked);
                  ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).MouseDown -= new MouseEventHandler(this.SpvRecordedSection_MouseDown);
                }
              }
            }

            this.EventGrid.SelectedPositionChanged -= new PointChangedEventHandle(this.EventGrid_SelectedPositionChanged);
            this.EventGrid.Dispose();
          }

          if(this.VideoImage!=null)
          {
            this.VideoImage.SelectedPointsChanged -= new EventHandler(this.VideoImage_SelectedPointsChanged);
          }

          if (this.VideoFrameHolder!=null)
          {
            if(this.VideoFrameHolder.VideoStream!=null)
            {
              this.VideoFrameHolder.VideoStream.VideoCalibrationChanged -= new EventHandler(this.selectedStream_ResolutionChanged);
              this.VideoFrameHolder.VideoStream.LastDayFrame-=new EventHandler(this.VideoStream_LastDayFrame);
            }
            this.VideoFrameHolder.VideoStream = null;
            this.VideoFrameHolder.ObjectByDropChanged -= new SpvObjectByDropChangedEventHandler(this.VideoFrameHolder_ObjectByDropChanged);
          }

          this.VideoControl.Dispose();
        }

        if(this.photoAndTimeSelector!=null)
        {
          this.photoAndTimeSelector.Dispose();
        }

        if(this.clientConnection!=null)
        {
          //Do NOT dispose
          //Connection should dispose on logout
          this.clientConnection = null;
        }
        // Finalization is suppressed only on the disposing path.
        GC.SuppressFinalize(this);
      }
    }

    ~SpvRecordedSection()
    {
      Dispose(false);
    }
    #endregion

    /// <summary>
    /// Reverses videoMiscRecordedControls_DataRequested: default cursor on the first viewer,
    /// toolbar, image, timeline and playback re-enabled, photo controls back on the main stream,
    /// and the view back to the frame holder.
    /// </summary>
    private void RestoreVMDAfterRequest()
    {
      if (this.Viewers != null && this.Viewers.Count > 0)
      {
        ((Control)this.Viewers[0]).Cursor = System.Windows.Forms.Cursors.Default;
      }
  
      this.VideoMiscRecordedControls.EnableAll();
      this.VideoImage.Enabled = true;
      this.TimeSelector.Enabled = true;
      this.PlaybackControls.DisableAll = false;
      this.EventControls.DisableAll = false;
      this.photoAndTimeSelector.LocalPhotoControls.VideoStream = this.VideoFrameHolder.VideoStream;
      this.VideoControl.SelectedObjectType = typeof(SpvVideoFrameHolder);
    }

    /// <summary>
    /// Forwards the points selected on the VMD image to the toolbar; it is attached the first time
    /// the VMD configuration view is opened.
    /// </summary>
    private void VideoImage_SelectedPointsChanged(object sender, EventArgs e)
    {
      if(this.VideoImage!=null)
      {
        this.VideoMiscRecordedControls.SelectedPoints = this.VideoImage.SelectedPoints;
      }
    }
    /// <summary>
    /// When HaveVmdData is negative, VMD is offered only if the camera state includes the TimeLapse
    /// flag; otherwise it is offered when HaveVmdData is positive, and zero turns it off.
    /// </summary>
    private void CheckVMDButton()
    {
      IFxNode selected = this.DateAndCameraSelector.Tree.SelectedNode;
      if (selected is SpvCameraRecordings)
      {
        SpvCameraRecordings cameraNode = ((SpvCameraRecordings)selected);
        
        if(cameraNode.HaveVmdData<0)
        {
          this.VideoMiscRecordedControls.RecordedVMDEnabled = (cameraNode.CameraState & SpvRecordedVideoType.TimeLapse)==SpvRecordedVideoType.TimeLapse;
        }
        else
        {
          this.VideoMiscRecordedControls.RecordedVMDEnabled = cameraNode.HaveVmdData > 0 ;
        }
      }
    }
    /// <summary>
    /// In Disabled or Enabled state, a camera whose state is exactly TimeLapse or None gets the
    /// button turned off, and an Enabled search first calls EventSearch on the toolbar. Every other
    /// case turns the button on. A non-camera node leaves it unchanged.
    /// </summary>
    private void CheckEventSearchButton()
    {
      IFxNode selected = this.DateAndCameraSelector.Tree.SelectedNode;
      if (selected is SpvCameraRecordings)
      {
        SpvCameraRecordings cameraNode = ((SpvCameraRecordings)selected);
        if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState == RecordedEventSearchStates.Disabled || this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState == RecordedEventSearchStates.Enabled)
        {
          if(cameraNode.CameraState == SpvRecordedVideoType.TimeLapse || cameraNode.CameraState == SpvRecordedVideoType.None)
          {
            if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState == RecordedEventSearchStates.Enabled)
            {
              this.RecordedToolbarsControls.RecordedEventSearch.EventSearch();
            }
            this.RecordedToolbarsControls.RecordedEventSearch.EventSearchEnabled = false;
            return;
          }
        }

        this.RecordedToolbarsControls.RecordedEventSearch.EventSearchEnabled = true;
      }
    }

    /// <summary>
    /// vmdVisible holds whether the VMD state is Default. When true, tree and calendar unlock, VMD
    /// data is hidden on the timeline and event search is reset. When false, they lock, the data
    /// shows and event search becomes TemporaryEnabled. It is also called directly when event
    /// search turns TemporaryEnabled.
    /// </summary>
    private void videoMiscRecordedControls_RecordedVMDStateChanged(object sender, System.EventArgs e)
    {
      bool vmdVisible = this.VideoMiscRecordedControls.RecordedVMDState == VMDState.Default;

      this.DateAndCameraSelector.Tree.LockedViewer = !vmdVisible;
      this.DateAndCameraSelector.DateSelector.Enabled = vmdVisible;
      this.TimeSelector.VMDRecordedVideoDataVisible = !vmdVisible;

      //No se puede apelar por eventos y VMD simultaneamente
      this.PlaybackControls.GoBackwardsState = vmdVisible?VideoCommandStates.Default:VideoCommandStates.Enabled;
      this.PlaybackControls.GoForwardState = vmdVisible?VideoCommandStates.Default:VideoCommandStates.Enabled;

      // Photo controls follow the main stream only while the VMD state is Default.
      this.photoAndTimeSelector.LocalPhotoControls.VideoStream = vmdVisible?this.VideoFrameHolder.VideoStream:null;

      if(vmdVisible)
      {
        this.VideoControl.SelectedObjectType = typeof(SpvVideoFrameHolder);
        // Back in Default state, event search is Disabled when the load state is Default or
        // VMDData, otherwise TemporaryEnabled.
        this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState = this.VideoMiscRecordedControls.LoadVMDState==VMDLoadState.Default || this.VideoMiscRecordedControls.LoadVMDState==VMDLoadState.VMDData?RecordedEventSearchStates.Disabled:RecordedEventSearchStates.TemporaryEnabled;
        this.CheckEventSearchButton();
        // A Disabled search drops the list and empties every cell, so the next grid load starts
        // fresh.
        if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState == RecordedEventSearchStates.Disabled)
        {
          this.timeStamps = null;

          if(this.EventGrid != null)
          {
            if(this.EventGrid.Items!=null && this.EventGrid.Items.Length >0)
            {
              for(int i=0;i<4;++i)
              {
                for(int j=0;j<4;++j)
                {
                  ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).VideoStream = null;
                }
              }
            }
          }
        }      
      }  
      else
      {
        this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState = RecordedEventSearchStates.TemporaryEnabled;
        // The button is on only when VMD data is present, non-empty and belongs to the currently
        // selected camera.
        this.RecordedToolbarsControls.RecordedEventSearch.EventSearchEnabled = (this.TimeSelector.VMDRecordedVideo != null && this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData != null && this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length > 0 && this.TimeSelector.VmdCamera!=null && this.TimeSelector.VmdCamera.Equals(this.GetSelectedCamera()));
      }

      this.PlaybackControls.DisableAll = false;
      this.EventControls.DisableAll = false;
      this.photoAndTimeSelector.TimeSelector.RecordedVideoTimeSelector.Enabled =true;
    }

    /// <summary>
    /// Entering the VMDData load state opens region drawing. Event search is held TemporaryEnabled
    /// with its button off, recording and playback stop, the timeline and playback controls lock,
    /// the view switches to the VMD configuration, and the current frame becomes the reference
    /// image. Leaving it sets event search by VMD state.
    /// </summary>
    private void videoMiscRecordedControls_LoadVMDStateChanged(object sender, System.EventArgs e)
    {
      if(this.VideoMiscRecordedControls.LoadVMDState == VMDLoadState.VMDData)
      {
        this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState = RecordedEventSearchStates.TemporaryEnabled;
        this.RecordedToolbarsControls.RecordedEventSearch.EventSearchEnabled = false;

        this.StopLocalRecording();
        if (this.PlaybackControls.PlayPauseState!=VideoCommandStates.Default ||
          this.PlaybackControls.FastPlayState!=VideoCommandStates.Default || this.PlaybackControls.RewindState!=VideoCommandStates.Default )
        {
          this.PlaybackControls.DoPause();
          this.PlaybackControls.FastPlayState=VideoCommandStates.Default;
          this.PlaybackControls.RewindState = VideoCommandStates.Default;
        }

        this.TimeSelector.Enabled = false;
        this.PlaybackControls.DisableAll = true;
        this.EventControls.DisableAll = true;

        bool first = false;
        // VideoImage is checked before the view switch; when it was null, its points handler is
        // attached after the switch, so repeated entries do not attach it again.
        if(this.VideoImage==null)
        {
          first = true;
        }
        this.VideoControl.SelectedObjectType = typeof(SpvVMDConfiguration);

        if(first)
        {
          this.VideoImage.SelectedPointsChanged += new EventHandler(this.VideoImage_SelectedPointsChanged);
        }

        if(this.VideoFrameHolder!=null && this.VideoFrameHolder.VideoStream!=null)
        {
          // The current frame of the main stream is the image on which the region is drawn.
          this.VideoImage.RefImage = this.VideoFrameHolder.VideoStream.GetPhoto();
        }
      }
      else
      {
        if(this.VideoMiscRecordedControls.RecordedVMDState == VMDState.Default)
        {
          this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState =RecordedEventSearchStates.Disabled;
        }
        else
        {
          this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState = RecordedEventSearchStates.TemporaryEnabled;
          this.RecordedToolbarsControls.RecordedEventSearch.EventSearchEnabled = (this.TimeSelector.VMDRecordedVideo != null && this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData != null && this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length > 0);
        }
      }
    }

    /// <summary>
    /// Medium is chosen when MediumQualityState is Default, otherwise Low when LowQualityState is
    /// Default, otherwise High. The toolbar and image are locked and a wait cursor shown;
    /// RestoreVMDAfterRequest undoes this on every outcome.
    /// </summary>
    private void videoMiscRecordedControls_DataRequested(object sender, System.EventArgs e)
    {
      SpvVmdQuality quality = SpvVmdQuality.High;
      if(this.VideoMiscRecordedControls.RecordedVMDLevels.MediumQualityState==VMDQualityRadioButtonState.Default)
      {
        quality = SpvVmdQuality.Medium;
      }
      else if (this.VideoMiscRecordedControls.RecordedVMDLevels.LowQualityState==VMDQualityRadioButtonState.Default)
      {
        quality = SpvVmdQuality.Low;
      }

      if(this.Viewers != null && this.Viewers.Count > 0)
      {
        ((Control)this.Viewers[0]).Cursor = System.Windows.Forms.Cursors.WaitCursor;
      }
      this.VideoMiscRecordedControls.DisableAll();
      this.VideoImage.Enabled = false;
      this.GetVmdRecordedVideoData(quality);
    }

    /// <summary>
    /// With an event list it pages forward: the current time comes from the main holder when that
    /// view is shown, else from the last grid cell (3,3), and the page after it is loaded.
    /// Otherwise, with VMD data shown, it jumps to the next VMD sequence.
    /// </summary>
    private void PlaybackControls_GoForwardClicked(object sender, EventArgs e)
    {
      if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState != RecordedEventSearchStates.Disabled && this.timeStamps!=null)
      {
        if(this.timeStamps!=null)
        {
          DateTime currentDate = DateTime.MinValue;

          if (this.VideoControl.SelectedObjectType==typeof(SpvVideoFrameHolder))
          {
            if(this.VideoFrameHolder.VideoStream!=null)
            {
              currentDate = this.VideoFrameHolder.VideoStream.DateAndTime;
            }
          }
          else
          {
            if(((SpvVideoFrameHolder)this.EventGrid.Items[3,3]).VideoStream!=null)
            {
              currentDate = ((SpvVideoFrameHolder)this.EventGrid.Items[3,3]).VideoStream.DateAndTime;
            }
          }

          // Finds the event holding the current time, then moves one past it. With 40 events and
          // cell (3,3) on event 31, index becomes 32 and the page shows 32 to 39. On event 39 the
          // break leaves 39, whose start equals the current time, so nothing loads.
          int index = 0;
          for (index = 0; index < this.timeStamps.RecordedVideoTimes.Length; ++index)
          {
            if (this.timeStamps.RecordedVideoTimes[index].BeginDateTime >= currentDate)
            {
              if (this.timeStamps.RecordedVideoTimes[index].BeginDateTime > currentDate && index > 0)
              {
                --index;
              }
              if(index+1>this.timeStamps.RecordedVideoTimes.Length-1)
              {
                break;
              }
              ++index;
              break;
            }
          }
          if(index < this.timeStamps.RecordedVideoTimes.Length && this.timeStamps.RecordedVideoTimes[index].BeginDateTime!=currentDate )
          {
            this.LoadSearchEventScreen(index, new Point(0,0), false);
          }
        }
      }
      else if(this.TimeSelector.VMDRecordedVideoDataVisible)
      {
        if(!this.versionIsOk )
        {
          // Units that fail the version check cannot jump between VMD sequences.
          FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorNotSupportedInVersion", null, "!strMessageBoxTitleNotSupported", MessageBoxIcon.Warning, MessageBoxButtons.OK);
          return;
        }
        // The jump runs only while the timeline is before the last sequence's start, so there is a
        // later one.
        if( this.VideoFrameHolder!=null &&
          this.VideoFrameHolder.VideoStream!=null && 
          this.TimeSelector.VMDRecordedVideo!=null &&
          this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData!=null && 
          this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length > 0 &&
          this.TimeSelector.SelectedTime<this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length-1].BeginDateTime)
        {
          int index = this.SearchVMDIndex(true);
          if(index!=-1)
          {
            long stamp = 0;
            // GotoVmdSequence returns the date reached and writes the real time stamp into stamp;
            // when that stamp differs from the cached one, the entry is corrected so later jumps
            // use it.
            DateTime date = this.VideoFrameHolder.VideoStream.GotoVmdSequence(this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginTimeStamp, this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginDateTime, ref stamp);
            if(date!=DateTime.MinValue && !stamp.Equals(this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginTimeStamp))
            {
              this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginTimeStamp = stamp;
              this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginDateTime = date;
            }
          }
        }
      }
    }

    /// <summary>
    /// With an event list it pages back: the current time comes from the main holder, or from the
    /// first grid cell (0,0), and the page starting 16 events earlier is loaded with its last cell
    /// selected. Otherwise, with VMD data shown, it jumps to the previous VMD sequence.
    /// </summary>
    private void PlaybackControls_GoBackwardsClicked(object sender, EventArgs e)
    {
      if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState != RecordedEventSearchStates.Disabled && this.timeStamps!=null)
      {
        if(this.timeStamps!=null)
        {
          DateTime currentDate =  DateTime.MinValue;
          if(((SpvVideoFrameHolder)this.EventGrid.Items[0,0]).VideoStream!=null)
          {
            currentDate = ((SpvVideoFrameHolder)this.EventGrid.Items[0,0]).VideoStream.DateAndTime;
          }

          if (this.VideoControl.SelectedObjectType==typeof(SpvVideoFrameHolder))
          {
            if(this.VideoFrameHolder.VideoStream!=null)
            {
              currentDate = this.VideoFrameHolder.VideoStream.DateAndTime;
            }
          }
          else
          {
            if(((SpvVideoFrameHolder)this.EventGrid.Items[0,0]).VideoStream!=null)
            {
              currentDate = ((SpvVideoFrameHolder)this.EventGrid.Items[0,0]).VideoStream.DateAndTime;
            }
          }

          int index = 0;
          // A current time before every event yields index -1, which the clamp below turns into 0.
          for (index = 0; index < this.timeStamps.RecordedVideoTimes.Length; ++index)
          {
            if (this.timeStamps.RecordedVideoTimes[index].BeginDateTime >= currentDate)
            {
              if (this.timeStamps.RecordedVideoTimes[index].BeginDateTime > currentDate)
              {
                --index;
              }
              break;
            }
          }
          // Sixteen is one 4x4 page: a page starting at event 32 goes back to 16 to 31, with cell
          // (3,3) on event 31.
          index = System.Math.Max(0, index-16);
          // Nothing loads when the first event is already the one shown, meaning the first page is
          // on screen.
          if(this.timeStamps.RecordedVideoTimes.Length > 0 && this.timeStamps.RecordedVideoTimes[0].BeginDateTime!=currentDate )
          {
            this.LoadSearchEventScreen(index, new Point(3,3), true);
          }
        }
      }
      else if(this.TimeSelector.VMDRecordedVideoDataVisible)
      {
        if(!this.versionIsOk )
        {
          FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorNotSupportedInVersion", null, "!strMessageBoxTitleNotSupported", MessageBoxIcon.Warning, MessageBoxButtons.OK);
          return;
        }
        // The jump runs only while the timeline is after the first sequence's start, so there is
        // an earlier one.
        if(this.VideoFrameHolder!=null &&
          this.VideoFrameHolder.VideoStream!=null && 
          this.TimeSelector.VMDRecordedVideo!=null &&
          this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData!=null && 
          this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length > 0 &&
          this.TimeSelector.SelectedTime > this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[0].BeginDateTime)
        {
          int index = this.SearchVMDIndex(false);
          if(index!=-1)
          {
            long stamp = 0;
            DateTime date = this.VideoFrameHolder.VideoStream.GotoVmdSequence(this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginTimeStamp, this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginDateTime, ref stamp);
            if(date!=DateTime.MinValue && !stamp.Equals(this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginTimeStamp))
            {
              this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginTimeStamp = stamp;
              this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[index].BeginDateTime = date;
            }
          }
        }
      }
    }
    /// <summary>
    /// Forward returns the first sequence starting after the timeline time; backward returns the
    /// one before the first that starts at or after it, or the last one when all start earlier.
    /// With starts 08:00, 09:00 and 10:00: at 09:30 forward gives 2 and backward 1; at 09:00
    /// backward gives 0; at 08:00 backward gives -1; at 11:00 backward gives 2.
    /// </summary>
    private int SearchVMDIndex(bool goForward)
    {
      int index = -1;
      for(int vmd = 0;vmd<this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length;++vmd)
      {
        if(goForward)
        {
          if(this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[vmd].BeginDateTime>this.TimeSelector.SelectedTime)
          {
            index = vmd;
            break;
          }
        }
        else
        {
          if(this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[vmd].BeginDateTime>=this.TimeSelector.SelectedTime)
          {
            if(vmd>0)
            {
              index = vmd-1;
            }
            break;
          }
        }
      }

      if(index==-1 && this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length>0 && !goForward && this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData[this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length-1].BeginDateTime<this.TimeSelector.SelectedTime)
      {
        index = this.TimeSelector.VMDRecordedVideo.VMDRecordedVideoData.Length-1;
      }

      return index;
    }
          
              
    /// <summary>
    /// Drops the main stream and requests a new one at the same time, so the toolbar's new
    /// resolution is applied in GetRecordedVideoStreamEnded.
    /// </summary>
    private void VideoMiscRecordedControls_VideoResolutionStateChanged(object sender, EventArgs e)
    {
      if(this.VideoFrameHolder!=null)
      {
        this.VideoFrameHolder.VideoStream = null;
      }
      this.selectedDate = this.TimeSelector.SelectedTime;
      this.RequestRecVideoStream(this.TimeSelector.SelectedVideoType, this.TimeSelector.SelectedTime, 0, 0);
    }

    /// <summary>
    /// This and the accessors below walk the control chain and return null when any link along it
    /// is null.
    /// </summary>
    private SpvRecordedVideoTimeSelector TimeSelector
    {
      get
      {
        SpvRecordedVideoTimeSelector result = null;
        if(this.PhotoAndTimeSelector!=null && this.PhotoAndTimeSelector.TimeSelector!=null)
        {
          result = this.PhotoAndTimeSelector.TimeSelector.RecordedVideoTimeSelector;
        }
        return result;
      }
    }

    private SpvVideoPlaybackControls PlaybackControls
    {
      get
      {
        SpvVideoPlaybackControls result = null;
        if(this.videoSection!=null && this.videoSection.VideoPlaybackAndEventsControls!=null)
        {
          result = this.videoSection.VideoPlaybackAndEventsControls.PlaybackControls;
        }
        return result;
      }
    }

    private SpvMultipleType VideoControl
    {
      get
      {
        SpvMultipleType result = null;
        if(this.videoSection!=null && this.videoSection.VideoPlaybackAndEventsControls!=null)
        {
          result = this.videoSection.VideoImageAndVideoControls.VideoControl;
        }
        return result;
      }
    }

    private SpvVideoEventControls EventControls
    {
      get
      {
        SpvVideoEventControls result = null;
        if(this.videoSection!=null && this.videoSection.VideoPlaybackAndEventsControls!=null)
        {
          result = this.videoSection.VideoPlaybackAndEventsControls.EventControls;
        }
        return result;
      }
    }

    private FxGrid EventGrid
    {
      get
      {
        FxGrid result = null;
        if(this.videoSection!=null && this.videoSection.VideoImageAndVideoControls!=null)
        {
          result = this.videoSection.VideoImageAndVideoControls.EventGrid;
        }
        return result;
      }
    }

    [FxProperty(NoDB = true, NoUI = true)]
    public SpvVMDConfiguration VideoImage
    {
      get
      {
        SpvVMDConfiguration result = null;
        if(this.videoSection!=null && this.videoSection.VideoImageAndVideoControls!=null)
        {
          result = this.videoSection.VideoImageAndVideoControls.VideoImage;
        }
        return result;
      }
    }

    private SpvVideoFrameHolder VideoFrameHolder
    {
      get
      {
        SpvVideoFrameHolder result = null;
        if(this.videoSection!=null && this.videoSection.VideoImageAndVideoControls!=null)
        {
          result = this.videoSection.VideoImageAndVideoControls.VideoFrameHolder;
        }
        return result;
      }
    }

    [FxProperty(NoDB=true, NoUI=true)]
    public SpvVideoMiscRecordedControls VideoMiscRecordedControls
    {
      get
      {
        SpvVideoMiscRecordedControls result = null;
        if(this.videoSection!=null && this.videoSection.VideoImageAndVideoControls!=null &&  this.videoSection.VideoImageAndVideoControls.RecordedToolbarsControls!=null)
        {
          result = this.videoSection.VideoImageAndVideoControls.RecordedToolbarsControls.videoMiscRecordedControls;
        }
        return result;
      }
    }
    
    [FxProperty(NoDB=true, NoUI=true)]
    public SpvRecordedToolbarsControls RecordedToolbarsControls
    {
      get
      {
        SpvRecordedToolbarsControls result = null;
        if(this.videoSection!=null && this.videoSection.VideoImageAndVideoControls!=null)
        {
          result = this.videoSection.VideoImageAndVideoControls.RecordedToolbarsControls;
        }
        return result;
      }
    }

    /// <summary>
    /// Fills the 4x4 grid row by row (Items[j,i], j column, i row) with consecutive events from
    /// index. Empty cells request a stream, Event type in Enabled state and Alarm otherwise;
    /// occupied cells retarget their stream and seek. Cells past the list end are emptied. With 20
    /// events and index 16, row 0 gets events 16 to 19, the rest empty, and the last filled cell is
    /// (3,0).
    /// </summary>
    private void LoadSearchEventScreen(int index, Point selectPosition, bool selectLast)
    {
      bool isSelected = false;
      Point lastPosition = Point.Empty;

      // MaxValue when the first cell has no stream, so the equality check below never blocks a
      // load.
      DateTime gridDate = DateTime.MaxValue;
      if (this.EventGrid!=null && this.EventGrid.Items!=null &&((SpvVideoFrameHolder)this.EventGrid.Items[0,0]).VideoStream!=null )
      {
        gridDate = ((SpvVideoFrameHolder)this.EventGrid.Items[0,0]).VideoStream.DateAndTime;
      }

      // Skips reloading when index is -1 or past the end, or when the first event is already what
      // cell (0,0) shows.
      if(index!=-1 && index<this.timeStamps.RecordedVideoTimes.Length && this.timeStamps.RecordedVideoTimes[index].BeginDateTime!=gridDate)
      {
        for(int i=0;i<4;++i)
        {
          for(int j=0;j<4;++j)
          {
            if(index>=this.timeStamps.RecordedVideoTimes.Length)
            {
              ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).VideoStream = null;
            }
            else
            {
              if(((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).VideoStream == null)
              {
                //Request async
                this.RequestRecVideoStream(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState== RecordedEventSearchStates.Enabled?SpvRecordedVideoType.Event:SpvRecordedVideoType.Alarm, this.timeStamps.RecordedVideoTimes[index].BeginDateTime, j, i);
              }
              else
              {
                ((SpvVideoStream)((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).VideoStream).Camera = this.GetSelectedCamera();
                ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).VideoStream.DateAndTime = this.timeStamps.RecordedVideoTimes[index].BeginDateTime;
                ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).VideoStream.GotoTimeStamp(this.timeStamps.RecordedVideoTimes[index].BeginTimeStamp, true, this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState== RecordedEventSearchStates.SynchronizedEnabledForEvents);
              }
              lastPosition = new Point(j,i);
              if(selectPosition==lastPosition)
              {
                isSelected = true;
              }
            }
            ++index;
          }
        }
        // Selection is cleared first, then set to (0,0) by default, to the last filled cell when
        // selectLast is set, or to selectPosition when that cell was filled.
        EventGrid.SelectedPosition = new Point(-1,-1);
        if(!isSelected && !selectLast)
        {
          EventGrid.SelectedPosition = new Point(0,0);
        }
        else if(selectLast)
        {
          EventGrid.SelectedPosition = lastPosition;
        }
        else
        {
          EventGrid.SelectedPosition = selectPosition;
        }
        // Keeps controls locked until the selected cell's stream can seek and change speed.
        this.StartCheckTimer();
        this.ActualizeControlsTimeChange();
      }
      else
      {
        // No page was loaded, so any busy period ends here.
        if(this.timer!=null)
        {
          this.timer.Enabled = false;
        }
        this.ActualizeControlsTimeChange();
      }
    }

    /// <summary>
    /// Enabled or SynchronizedEnabledForEvents shows the grid and loads event pages. Disabled
    /// returns to a single stream positioned at the event being viewed. TemporaryEnabled reapplies
    /// the VMD state and, if the grid was showing, does the same return to a single stream.
    /// </summary>
    private void VideoMiscRecordedControls_EventSearchStateChanged(object sender, System.EventArgs e)
    {
      if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState==RecordedEventSearchStates.Enabled || this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState== RecordedEventSearchStates.SynchronizedEnabledForEvents)
      {
        // EventGrid is null until the view is first switched to FxGrid, so sizing and cell
        // handlers are set up only on that first switch.
        if(this.EventGrid==null)
        {
          this.VideoControl.SelectedObjectType = typeof(FxGrid);

          this.EventGrid.BorderSelection = 2;
          this.EventGrid.SeparatorCellsWidth = 2;

          // Cell size from a 640x480 area minus borders, rounded down to multiples of 16:
          // (640-16)/4 = 156 becomes 144, and (480-16)/4 = 116 becomes 112.
          int w = (640 - (8*this.EventGrid.BorderSelection)) / 4;
          int h = (480 - (8*this.EventGrid.BorderSelection)) / 4;

          w = w - (w%16);
          h = h - (h%16);

          this.EventGrid.GridPanelsSize = new Size[] { new Size(w,h),new Size(w,h),new Size(w,h),new Size(w,h)};
          this.EventGrid.RedimGrid(4,4,typeof(SpvVideoFrameHolder), this.EventGrid.Items!=null);

          for(int i=0;i<4;++i)
          {
            for(int j=0;j<4;++j)
            {
              ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).MouseDoubleClicked += new EventHandler(this.SpvRecordedSection_MouseDoubleClicked);
              ((SpvVideoFrameHolder)this.EventGrid.Items[j,i]).MouseDown += new MouseEventHandler(this.SpvRecordedSection_MouseDown);
            }
          }
          EventGrid.SelectedPositionChanged += new PointChangedEventHandle(this.EventGrid_SelectedPositionChanged);
        }
        else
        {
          this.VideoControl.SelectedObjectType = typeof(FxGrid);
        }

        // Pressed go buttons mark page navigation; next and previous event step through cells.
        this.PlaybackControls.GoBackwardsState = VideoCommandStates.Pressed;
        this.PlaybackControls.GoForwardState = VideoCommandStates.Pressed;

        this.EventControls.NextEventState = VideoCommandStates.Enabled;
        this.EventControls.PreviousEventState = VideoCommandStates.Enabled;

        this.GetEventTimeStamps();
        // Passing through (-1,-1) makes the top-left cell a fresh selection.
        this.EventGrid.SelectedPosition = new Point(-1,-1);
        this.EventGrid.SelectedPosition = new Point(0,0);

        // XOR toggles LocalRecording out of the playback features; the Disabled branch puts it
        // back with OR.
        this.PlaybackControls.VisiblesFeatures = this.PlaybackControls.VisiblesFeatures ^ SpvVideoEventsAndPlaybackControlsCommands.LocalRecording;

      }
      else if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState==RecordedEventSearchStates.Disabled)
      {
        this.PlaybackControls.VisiblesFeatures = this.PlaybackControls.VisiblesFeatures | SpvVideoEventsAndPlaybackControlsCommands.LocalRecording;

        this.VideoControl.SelectedObjectType = typeof(SpvVideoFrameHolder);

        this.PlaybackControls.GoBackwardsState = VideoCommandStates.Default;
        this.PlaybackControls.GoForwardState = VideoCommandStates.Default;

        this.EventControls.NextEventState = VideoCommandStates.Default;
        this.EventControls.PreviousEventState = VideoCommandStates.Default;

        // Finds the event holding selectedEventTime, using the same scan as the timeline handler,
        // and stores its start stamp so the new single stream opens there.
        if(this.timeStamps!=null && this.timeStamps.RecordedVideoTimes!=null)
        {
          //Hay que obtener el lastIndex que esta antes
          int i = 0;
          if (this.timeStamps.RecordedVideoTimes.Length > this.lastEventIndex && this.timeStamps.RecordedVideoTimes[this.lastEventIndex].BeginDateTime == this.selectedEventTime)
          {
            i = this.lastEventIndex;
          }

          for(;i<this.timeStamps.RecordedVideoTimes.Length;++i)
          {
            if(this.timeStamps.RecordedVideoTimes[i].BeginDateTime>=this.selectedEventTime)
            {
              if(this.timeStamps.RecordedVideoTimes[i].BeginDateTime>this.selectedEventTime && i>0)
              {
                --i;
              }
              this.gotoTimeStamp = this.timeStamps.RecordedVideoTimes[i].BeginTimeStamp;
              break;
            }
          }
        }
        // All recording types at the timeline's time, with the pending seek applied when the
        // stream arrives.
        this.RequestRecVideoStream(SpvRecordedVideoType.All, this.TimeSelector.SelectedTime, 0, 0);
      }
      else if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState==RecordedEventSearchStates.TemporaryEnabled)
      {
        // Noted before the view switch, since the switch changes SelectedObjectType.
        bool selectGridInVmd = this.VideoControl.SelectedObjectType == typeof(FxGrid);
        this.videoMiscRecordedControls_RecordedVMDStateChanged(this, EventArgs.Empty);
        this.VideoControl.SelectedObjectType = typeof(SpvVideoFrameHolder);

        if(selectGridInVmd)
        {
          if(this.timeStamps!=null && this.timeStamps.RecordedVideoTimes!=null)
          {
            int i = 0;
            if (this.timeStamps.RecordedVideoTimes.Length > 0 && this.timeStamps.RecordedVideoTimes.Length > this.lastEventIndex && this.timeStamps.RecordedVideoTimes[this.lastEventIndex].BeginDateTime == this.selectedEventTime)
            {
              i = this.lastEventIndex;
            }

            for(;i<this.timeStamps.RecordedVideoTimes.Length;++i)
            {
              if(this.timeStamps.RecordedVideoTimes[i].BeginDateTime>=this.selectedEventTime)
              {
                if(this.timeStamps.RecordedVideoTimes[i].BeginDateTime>this.selectedEventTime && i>0)
                {
                  --i;
                }
                this.gotoTimeStamp = this.timeStamps.RecordedVideoTimes[i].BeginTimeStamp;
                break;
              }
            }

          }
          // The list is dropped because the grid is left; the next grid load fetches again.
          this.timeStamps = null;
          this.RequestRecVideoStream(SpvRecordedVideoType.All, this.TimeSelector.SelectedTime, 0, 0);
        }
        

      }
    }

    /// <summary>
    /// On change, pauses the old cell's stream, sets the timeline to the new cell's time with
    /// timeChangeNoRequestEvents raised so no new list is fetched, and attaches the new stream to
    /// the event, playback, timeline and photo controls (or detaches them when null).
    /// </summary>
    private SpvVideoFrameHolder SelectedFrameHolderInGrid
    {
      get
      {
        return this.selectedFrameHolderInGrid;
      }
      set
      {
        if(this.selectedFrameHolderInGrid!=value)
        {
          this.timeChangeNoRequestEvents = true;
          if(this.selectedFrameHolderInGrid!=null && this.selectedFrameHolderInGrid.VideoStream!=null)
          {
            this.selectedFrameHolderInGrid.VideoStream.Speed = 0;
          }
          this.selectedFrameHolderInGrid = value;
          if(this.selectedFrameHolderInGrid!=null && this.selectedFrameHolderInGrid.VideoStream!=null)
          {
            this.TimeSelector.SelectedTime = this.selectedEventTime = this.selectedFrameHolderInGrid.VideoStream.DateAndTime;
          }

          if(this.selectedFrameHolderInGrid!=null)
          {
            this.EventControls.VideoStream = this.selectedFrameHolderInGrid.VideoStream;
            this.PlaybackControls.VideoStream = this.selectedFrameHolderInGrid.VideoStream;
            this.TimeSelector.VideoStream = this.selectedFrameHolderInGrid.VideoStream;
            this.PhotoAndTimeSelector.LocalPhotoControls.VideoStream = this.selectedFrameHolderInGrid.VideoStream;
          }
          else
          {
            this.EventControls.VideoStream = null;
            this.PlaybackControls.VideoStream = null;
            this.TimeSelector.VideoStream = null;
            this.PhotoAndTimeSelector.LocalPhotoControls.VideoStream = null;
          }

          this.ActualizeControlsTimeChange();
          this.timeChangeNoRequestEvents = false;
        }
      }
    }
    /// <summary>
    /// A negative coordinate means no selection. Playback is paused and fast play and rewind reset
    /// before the active cell changes.
    /// </summary>
    private void EventGrid_SelectedPositionChanged(object sender, PointChangedEventArgs e)
    {
      if(EventGrid.SelectedPosition.X>=0 && EventGrid.SelectedPosition.Y>=0)
      {
        PlaybackControls.DoPause();
        PlaybackControls.FastPlayState = VideoCommandStates.Default;
        PlaybackControls.RewindState = VideoCommandStates.Default;

        this.SelectedFrameHolderInGrid = (SpvVideoFrameHolder)EventGrid.Items[EventGrid.SelectedPosition.X, EventGrid.SelectedPosition.Y];
      }
      else
      {
        this.SelectedFrameHolderInGrid = null;
      }
    }

    /// <summary>
    /// Moves the selection right, wrapping to the start of the next row: (3,1) goes to (0,2). From
    /// (3,3) it loads the next page and selects (0,0). Single-stream states ignore it.
    /// </summary>
    private void EventControls_NextEventClicked(object sender, EventArgs e)
    {
      if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState != RecordedEventSearchStates.Disabled && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState != RecordedEventSearchStates.TemporaryEnabled)
      {
        if(this.EventGrid.SelectedPosition.X==3 && this.EventGrid.SelectedPosition.Y==3)
        {
          this.PlaybackControls_GoForwardClicked(this, EventArgs.Empty);
          this.EventGrid.SelectedPosition = new Point(0,0);
        }
        else if(this.EventGrid.SelectedPosition.X<3)
        {
          this.EventGrid.SelectedPosition = new Point(this.EventGrid.SelectedPosition.X+1, this.EventGrid.SelectedPosition.Y);
        }
        else
        {
          this.EventGrid.SelectedPosition = new Point(0, this.EventGrid.SelectedPosition.Y+1);
        }
      }
    }

    /// <summary>
    /// Mirror of next: moves left, wrapping to the end of the previous row. From (0,0) it loads the
    /// previous page and selects (3,3).
    /// </summary>
    private void EventControls_PreviousEventClicked(object sender, EventArgs e)
    {
      if(this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState != RecordedEventSearchStates.Disabled && this.RecordedToolbarsControls.RecordedEventSearch.EventSearchState != RecordedEventSearchStates.TemporaryEnabled)
      {
        if(this.EventGrid.SelectedPosition.X==0 && this.EventGrid.SelectedPosition.Y==0)
        {
          this.PlaybackControls_GoBackwardsClicked(this, EventArgs.Empty);
          this.EventGrid.SelectedPosition = new Point(3,3);
        }
        else if(this.EventGrid.SelectedPosition.X>0)
        {
          this.EventGrid.SelectedPosition = new Point(this.EventGrid.SelectedPosition.X-1, this.EventGrid.SelectedPosition.Y);
        }
        else
        {
          this.EventGrid.SelectedPosition = new Point(3, this.EventGrid.SelectedPosition.Y-1);
        }
      }
    }
    
    /// <summary>
    /// Double-clicking a paused cell starts playback through the playback controls' current stream.
    /// </summary>
    private void SpvRecordedSection_MouseDoubleClicked(object sender, EventArgs e)
    {
      SpvVideoFrameHolder holder = sender as SpvVideoFrameHolder;

      if(holder!=null && holder.VideoStream!=null && holder.VideoStream.Speed==0)
      {
        this.PlaybackControls.PlayPause();
      }
    }

    /// <summary>
    /// Pressing on a playing cell toggles the playback controls back to pause.
    /// </summary>
    private void SpvRecordedSection_MouseDown(object sender, MouseEventArgs e)
    {
      SpvVideoFrameHolder holder = sender as SpvVideoFrameHolder;

      if(holder!=null && holder.VideoStream!=null && holder.VideoStream.Speed!=0 )
      {
        this.PlaybackControls.PlayPause();
      }
    }
    /// <summary>
    /// Builds the 500 ms timer once, locks navigation with a wait cursor, and stamps checkTime as
    /// the start of the one-minute limit.
    /// </summary>
    private void StartCheckTimer()
     {
       if(timer==null)
       {
         timer = new Timer();
         timer.Tick+=new EventHandler(this.timer_Tick);
         timer.Interval = 500;
       }
       this.EventControlsAndCursor(false);
       this.checkTime = DateTime.Now;
       timer.Start();
     }

    /// <summary>
    /// Within a minute of checkTime and with a grid present, it waits for the selected cell's
    /// stream to stop requesting and report both CanSeek and CanChangeSpeed, then unlocks. Started
    /// at 10:00:00, ticks every half second and gives up at 10:01:00; a missing connection or grid
    /// unlocks at once.
    /// </summary>
    private void timer_Tick(object sender, EventArgs e)
    {
      TimeSpan span = DateTime.Now-this.checkTime;
      if(this.clientConnection!=null && this.EventGrid!=null && this.EventGrid.Items!=null && this.EventGrid.Items.Length >0 && span.TotalMinutes<1)
      {
        if(this.SelectedFrameHolderInGrid!=null && this.SelectedFrameHolderInGrid.VideoStream!=null  && !this.SelectedFrameHolderInGrid.VideoStream.IsRequestingVideo && (this.SelectedFrameHolderInGrid.VideoStream.Features & (SpvVideoStreamFeatures.CanSeek | SpvVideoStreamFeatures.CanChangeSpeed)) == (SpvVideoStreamFeatures.CanSeek | SpvVideoStreamFeatures.CanChangeSpeed))
        {
          this.EventControlsAndCursor(true);
          timer.Enabled = false;
          this.ActualizeControlsTimeChange();
        }
      }
      else
      {
        this.EventControlsAndCursor(true);
        timer.Enabled = false;
      }
    }

    /// <summary>
    /// Locks or unlocks tree, calendar, playback, event and timeline controls only while the VMD
    /// state is Default, since VMD mode sets those itself; the first viewer's cursor follows enable
    /// in every state.
    /// </summary>
    private void EventControlsAndCursor(bool enable)
    {
      if (this.VideoMiscRecordedControls.RecordedVMDState == VMDState.Default)
      {
        if(this.DateAndCameraSelector!=null)
        {
          if(this.DateAndCameraSelector.Tree!=null)
          {
            this.DateAndCameraSelector.Tree.LockedViewer = !enable;
          }

          if(this.DateAndCameraSelector.DateSelector!=null)
          {
            this.DateAndCameraSelector.DateSelector.Enabled = enable;
          }
        }

        if(this.PlaybackControls!=null)
        {
          this.PlaybackControls.DisableAll = !enable;
        }

        if(this.EventControls!=null)
        {
          this.EventControls.DisableAll = !enable;
        }

        if(this.photoAndTimeSelector!=null)
        {
          this.photoAndTimeSelector.TimeSelector.RecordedVideoTimeSelector.Enabled = enable;
        }
      }
    
      if(enable)
      {
        if(this.Viewers != null && this.Viewers.Count > 0)
        {
          ((Control)this.Viewers[0]).Cursor = System.Windows.Forms.Cursors.Default;
        }
      }
      else
      {
        if(this.Viewers != null && this.Viewers.Count > 0)
        {
          ((Control)this.Viewers[0]).Cursor = System.Windows.Forms.Cursors.WaitCursor;
        }
      }
    }
  }
}
