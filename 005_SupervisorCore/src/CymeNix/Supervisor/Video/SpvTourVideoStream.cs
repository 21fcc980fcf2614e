/*
 * Presents a camera tour as one video stream by wrapping the stream of one tour step's camera at a
 * time. The constructor loads the tour steps and starts a Windows Forms timer. When a step's
 * period runs out, each tick raises VideoStreamChanged, resets speed, reapplies stored calibration
 * for the current camera and rearms the timer for the current step's period. AddViewer advances
 * the tour: GetFollowingVideoStream and GetTourStep share currentIndex, wrap around the step list
 * and choose the next usable camera, whose stream then receives the viewer. Many playback members
 * forward to the current inner stream or do nothing, since the tour has no timeline of its own.
 * Calibration changed through the properties is written into the unit connection's per-camera
 * table, which the tick reads back.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Tour;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Only the base Camera reference takes part in serialization; the serialization constructor
	/// and GetObjectData leave the timer, tour and step state out.
	/// </summary>
	[Serializable()]
	public class SpvTourVideoStream: SpvVideoStream, ISpvVideoStream, IDisposable
	{
    /// <summary>
    /// Reported by Features only while an inner stream exists; with no inner stream the getter
    /// returns no features.
    /// </summary>
    private const SpvVideoStreamFeatures defaultFeatures = 
               SpvVideoStreamFeatures.CanSeek | 
               SpvVideoStreamFeatures.CanChangeSpeed | 
               SpvVideoStreamFeatures.CanChangeResolution | 
               SpvVideoStreamFeatures.CanChangeImageValues | 
               SpvVideoStreamFeatures.CanRecordLiveVideoLocally | 
               SpvVideoStreamFeatures.CanTakePhoto;

    /// <summary>
    /// Requested sizes, Size.Empty until set; they are pushed onto each new inner stream in
    /// AddViewer.
    /// </summary>
    private Size resolution                                       = Size.Empty;
    private Size compressionResolution                            = Size.Empty;
		
    private FxReference tour;
    private FxCollection tour_collection;
    private FxReference connectedUnit;
    private SpvTourStep currentTourStep;
    /// <summary>
    /// Position of the step GetTourStep returns next; it wraps to 0 at the end of the step list.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Inner stream for the current step, replaced on each AddViewer; null when no step qualified
    /// or choosing one threw.
    /// </summary>
    private ISpvVideoStream currentVideoStream;
    private Timer timer;
    /// <summary>
    /// Set by Pause and cleared by Restart; while set, ticks only rearm the timer.
    /// </summary>
    private bool isPause;
    /// <summary>
    /// True during AddViewer so a tick arriving then does not raise VideoStreamChanged mid-swap.
    /// </summary>
    private bool isAddingViewer;
    private int numViewers;
    private EventHandler speedChanged;
    private EventHandler videoCalibrationChanged;
    private bool isRecording;
    /// <summary>
    /// Last session id read from the camera unit's connection or set through SessionId; copied onto
    /// each new inner stream when non-empty.
    /// </summary>
    private string sessionId;
    private EventHandler videoStreamChanged;
    private EventHandler featuresChanged;
    private SpvCameraChangedEventHandler cameraChanged;

    private bool isDisposed;
    private EventHandler disposed;

    /// <summary>
    /// Loads the tour's steps and keeps the collection updated until Dispose calls
    /// DontKeepUpToDate. The timer is enabled at once with its default interval, before any step
    /// period is known.
    /// </summary>
    public SpvTourVideoStream(SpvTour tour,FxReference connectedUnit)
	  {
      this.connectedUnit = connectedUnit;
		  currentIndex = 0;
		  this.tour = tour;
			
		  this.tour_collection =  tour.TourSteps;
      if (tour_collection != null)					
			{
				this.tour_collection.KeepUpToDate();
				tour_collection.GetObjects();
      }
      
      AddTimer();
	  }
  		
	  #region Properties	        
    [FxProperty(ReferencedClass=typeof(SpvTour))]
	  public FxReference Tour
	  {
		  get
		  {
			  return tour;
		  }
		  // Replaces only the reference; tour_collection keeps the steps loaded from the tour
		  // passed to the constructor, while the tick and calibration code read the unit through
		  // this reference.
		  set
		  {
			if(tour != value)
			{
			  tour = value;
			}
		  }
	  }
	  #endregion	 

    /// <summary>
    /// Returns the step at currentIndex and advances it, wrapping first: with 3 steps and
    /// currentIndex 3, the index resets to 0, step 0 is returned and currentIndex becomes 1. With
    /// no objects it returns null and still advances.
    /// </summary>
    private SpvTourStep GetTourStep()
    {
      if(currentIndex >= tour_collection.Objects.Count)
      {
         currentIndex =0;
      }

      SpvTourStep tourStep = null;
      if(tour_collection != null && tour_collection.HaveObjects())
      {
        tourStep = (SpvTourStep)tour_collection.Objects[currentIndex];
      }
      currentIndex++;
      return tourStep;
    }

    /// <summary>
    /// Scans at most one full lap of steps for the first whose camera's unit is connected and, when
    /// connectedUnit is a unit group, whose camera belongs to it. Example: 3 steps with
    /// currentIndex 2 checks steps 2, 0, 1. currentTourStep ends as the last step examined, even
    /// when null is returned.
    /// </summary>
    private ISpvVideoStream GetFollowingVideoStream()
    {
      ISpvVideoStream videoStream = null;
      if(tour_collection.Objects != null)
      {
	     int times = 0;
	     while(times < tour_collection.Objects.Count){				
				 times++;
		     this.currentTourStep = GetTourStep();
		     if(currentTourStep != null && currentTourStep.Camera != null)
		     {
			     SpvCamera camera = (SpvCamera)currentTourStep.Camera.GetFullObject();
			    
           if(((SpvClient)FxFramework.Framework).IsUnitConnected(camera.Unit))
           {
             bool createVideoStream = true;
             // A connectedUnit that is not a unit group places no limit on which cameras are used.
             if(connectedUnit != null)
             {
               SpvUnitGroup unitGroup = connectedUnit.GetObject() as SpvUnitGroup;
               if(connectedUnit.GetObject() is SpvUnitGroup)
               {
                 FxObject cameraChild = unitGroup.GetCameras().SearchObject(currentTourStep.Camera);
                 if(cameraChild == null)
                 {
                   createVideoStream = false;
                 }
               }
             }
             if(createVideoStream) 
             {
               videoStream = camera.GetVideoStream();  
               SpvClientConnection clientConnection = ((SpvClient)FxFramework.Framework).GetUnitConnection(camera.Unit);
               // A missing connection or session id still ends the loop, and the stream obtained
               // above is returned without a session id.
               if(clientConnection == null) break;
               sessionId = clientConnection.GetSessionID(camera.Unit);
               if(string.IsNullOrEmpty(sessionId)) break;
               
               videoStream.SessionId = sessionId;

               
               break;
             }
           }			    
         }		  	
	    }		  
      }
      return videoStream;
    }	  

    /// <summary>
    /// Halts rotation without stopping the timer: ticks keep rearming but no longer raise
    /// VideoStreamChanged or touch the stream.
    /// </summary>
    public void Pause()
    {
      isPause = true;
    }

    /// <summary>
    /// Rotation resumes at the next tick.
    /// </summary>
    public void Restart()
    {
      isPause = false;
    }

    private void AddTimer()
    {
      timer = new Timer();
      
      timer.Tick+=new EventHandler(timer_Tick);
      timer.Enabled = true;
    }

    /// <summary>
    /// Unhooks and disposes the timer and clears the field, so the tick's and Dispose's null checks
    /// see it gone.
    /// </summary>
    private void RemoveTimer()
    {
      if(timer != null)
      {
        timer.Stop();
        timer.Tick-=new EventHandler(timer_Tick);
        timer.Dispose();
        timer = null;       
      }
    }

    /// <summary>
    /// Stopping the timer first keeps it from firing again while listeners handle
    /// VideoStreamChanged. Rearming then uses the current step's period, e.g. Period 15 gives 15000
    /// ms. If not paused and no step is current, the timer stays stopped until AddViewer starts it.
    /// </summary>
    void timer_Tick(object sender, EventArgs e)
    {
      if((!isPause) && (!isAddingViewer))
      {    
         if(timer != null)
         {
           timer.Stop();
         }  
         
         if(videoStreamChanged != null)
         {
           videoStreamChanged(this,EventArgs.Empty);
         }

         // Pushes speed 1 to the inner stream and raises SpeedChanged when one exists.
         Speed = 1;
         if(currentVideoStream != null && currentVideoStream.Camera != null)
         {          
           // Calibration is looked up in the connection of the tour's unit, keyed by the inner
           // stream's camera reference.
           SpvTour tour = this.tour.GetExcerpt(typeof(SpvTour)) as SpvTour;
           if(tour != null)
           {
             SpvClientConnection clientConnection = ((SpvClient)FxFramework.Framework).GetUnitConnection(tour.Unit);
             if(clientConnection != null)
             {
               if(clientConnection.CalibrationCamera.ContainsKey(currentVideoStream.Camera))
               {                
                 SpvCalibrationValues calValues = (SpvCalibrationValues)clientConnection.CalibrationCamera[currentVideoStream.Camera];
                 if(calValues != null)
                 {
                   // A stored 65535 is replaced in calValues by the inner stream's current value
                   // before all three values are applied.
                   if(calValues.Brightness == 65535)
                     calValues.Brightness = currentVideoStream.Brightness;
                   if(calValues.Contrast == 65535)
                     calValues.Contrast = currentVideoStream.Contrast;
                   if(calValues.Saturation == 65535)
                     calValues.Saturation = currentVideoStream.Saturation;

                   currentVideoStream.ChangeVideoCalibration(calValues.Brightness,calValues.Contrast ,calValues.Saturation );
                 }
               }             
             }
           }
         }
      }
      if(timer != null && currentTourStep != null)
      {
        timer.Interval = currentTourStep.Period * 1000;
        timer.Start();
      }
    }

    /// <summary>
    /// Fetches the next usable step's stream, gives it the session id and sizes, and attaches the
    /// viewer. Any exception while choosing leaves no inner stream. Without a current step the
    /// timer retries after 1 s; otherwise it runs for the step's period.
    /// </summary>
    public void AddViewer(object viewer)
    {
      isAddingViewer = true;
      try
      {
        currentVideoStream = GetFollowingVideoStream();
      }
      catch(Exception)
      {
        currentVideoStream = null;
      }

      if(currentVideoStream != null) 
      {      
        if(!string.IsNullOrEmpty(sessionId))
        {
          this.currentVideoStream.SessionId = sessionId;
        }
        // Features depends on whether an inner stream exists, so listeners are told to reread it.
        if(featuresChanged != null)
        {
          featuresChanged.Invoke(this,EventArgs.Empty);
        }
        currentVideoStream.Resolution = this.resolution; 
        currentVideoStream.CompressionResolution = this.compressionResolution; 
        currentVideoStream.AddViewer(viewer);
        numViewers++;
      }
      if(currentTourStep != null)
      {
        if(cameraChanged != null)
        {
          // Raised before Camera is assigned so this.Camera still gives the previous camera.
          cameraChanged(this,new SpvCameraChangedEventArgs(this.Camera,currentTourStep.Camera));
        }
        Camera = currentTourStep.Camera;
        timer.Interval = currentTourStep.Period * 1000;
      }
      else
      {
        if(cameraChanged != null)
        {
          cameraChanged(this,new SpvCameraChangedEventArgs(this.Camera,null));
        }
        Camera = null;
        timer.Interval = 1000;
      }
      timer.Start();
      
      isAddingViewer = false;

    }

    /// <summary>
    /// Passes this tour stream, not the sender argument, to the inner stream, disposes that stream
    /// when it is disposable and stops the timer, halting rotation until the next AddViewer.
    /// Exceptions are only written to the trace.
    /// </summary>
    public void RemoveViewer(object viewer,object sender)
    {
      try
      {
        if(currentVideoStream != null) 
        {
          currentVideoStream.RemoveViewer(viewer,this);         
          numViewers--;
          IDisposable disp = currentVideoStream as IDisposable;
          if(disp != null)
          {
            disp.Dispose();
          }
        }
        if(timer != null)
        {
          timer.Stop();
        }
      }
      catch(Exception ex)
      {        
        Trace.WriteLine("ERROR EN REMOVE VIEWER: "+ex.Message);
        Trace.WriteLine("ERROR EN REMOVE VIEWER CALLSTACK: "+ex.StackTrace);
      }
    }

    #region Properties	     

    /// <summary>
    /// Resolved by name through the framework reflector on every read.
    /// </summary>
    public System.Type ViewerType
    {
      get
      {       
        Type t = FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.VS.AxVideoViewer, Supervisor.VS.Core");
        return t;
      }
    }

    /// <summary>
    /// Features supported by the stream
    /// </summary>
    public SpvVideoStreamFeatures Features
    {
      get
      {
        if(currentVideoStream != null) {
          return defaultFeatures;
        }
        return (SpvVideoStreamFeatures)0;
      }
    }

    /// <summary>
    /// Current date and time of the video stream
    /// </summary>
    public DateTime DateAndTime
    {
      // Forwards to the inner stream, so AddViewer must have produced one; the setter discards
      // values, as do the other event-time setters below.
      get
      {
        return currentVideoStream.DateAndTime;
      }
      set
      {
      }
    }


    public DateTime CurrentFrameDate
    {
      get
      {
       // Falls back to the current local time when no inner stream exists.
       if(currentVideoStream != null) {
         return currentVideoStream.CurrentFrameDate;
       }
       return DateTime.Now;
      }
    }

    /// <summary>
    /// Event start and end time
    /// </summary>
    public DateTime EventStartTime
    {
      get
      {
        return currentVideoStream.EventStartTime;
      }
      set
      {
      }
    }
    public DateTime EventEndTime
    {
      get
      {
        return currentVideoStream.EventEndTime;
      }
      set
      {
      }
    }

    public DateTime AlarmStartTime
    {
      get
      {
        return currentVideoStream.AlarmStartTime;
      }
      set
      {
      }
    }

    public SpvRecordedVideoType EventType
    {
      get
      {
        return currentVideoStream.EventType;
      }
    }

    public string ImagesPerSecond
    {
      get
      {
        return currentVideoStream.ImagesPerSecond;
      }
    }

    public double StartPosition
    {
      get
      {
        // Our video is always "live". 
        // It times out, after the play time period, and then gets to calculate
        // a new video stream and reassign it to the viewer
        return 0.0;
      }
      set
      {
      }
    }

    /// <summary>
    /// Always 0 like StartPosition; with no timeline, Seek and the event navigation methods below
    /// do nothing.
    /// </summary>
    public double EndPosition
    {
      get
      {
        return 0.0;
      }
      set
      {
      }
    }

    public double CurrentPosition
    {
      get
      {
        return 0.0;
      }
    }

    public void Seek(double position)
    {
    }

    public void NextEvent()
    {
    }

    public void PreviousEvent()
    {
    }

    public void StartEvent()
    {
    }

    public void AlarmEvent()
    {
    }

    public void GotoTimeStamp(long timeStamp,bool preserverTS, bool setSeqTypeToAll)
    {
    }

    /// <summary>
    /// The getter always reports 1 whatever the inner stream runs at; the setter forwards and
    /// notifies only when an inner stream exists.
    /// </summary>
    public int Speed
    {
      get
      {
        return 1;
      }
      set
      {
        if(currentVideoStream != null) 
        {
          currentVideoStream.Speed = value;
          if(speedChanged != null)
          {
            speedChanged.Invoke(this,EventArgs.Empty);
          }
        }
      }
    }

    public event EventHandler SpeedChanged
    {
       // Synchronized accessors lock on this instance while changing the handler list; the other
       // events here follow the same pattern.
       [MethodImpl(MethodImplOptions.Synchronized)]
       add{ speedChanged += value; }
       [MethodImpl(MethodImplOptions.Synchronized)]
       remove{ speedChanged -= value; }
    }

    /// <summary>
    /// Applies all three values and notifies once, but unlike the Brightness, Contrast and
    /// Saturation setters it does not write them into the connection's calibration table.
    /// </summary>
    public void ChangeVideoCalibration(int brightness,int contrast,int saturation)
    {
      currentVideoStream.Brightness = brightness;
      currentVideoStream.Contrast = contrast;
      currentVideoStream.Saturation = saturation;
      if(videoCalibrationChanged != null)
      {
        videoCalibrationChanged(this,EventArgs.Empty);
      }
    }

    /// <summary>
    /// Copies the inner stream's current values into the existing table entry for its camera on the
    /// tour unit's connection; with no entry nothing is stored. timer_Tick reads these entries back
    /// on the next tick.
    /// </summary>
    private void ChangeVideoCalibrationSaveValues()
    {
      SpvTour tour = this.tour.GetExcerpt(typeof(SpvTour)) as SpvTour;
      if(tour != null)
      {
        SpvClientConnection clientConnection = ((SpvClient)FxFramework.Framework).GetUnitConnection(tour.Unit);
        if(clientConnection != null)
        {
          if(clientConnection.CalibrationCamera.ContainsKey(currentVideoStream.Camera))
          {
            ((SpvCalibrationValues)clientConnection.CalibrationCamera[currentVideoStream.Camera]).Brightness = 
                    currentVideoStream.Brightness;
            ((SpvCalibrationValues)clientConnection.CalibrationCamera[currentVideoStream.Camera]).Contrast = 
                    currentVideoStream.Contrast;
            ((SpvCalibrationValues)clientConnection.CalibrationCamera[currentVideoStream.Camera]).Saturation = 
                    currentVideoStream.Saturation;
          }
        }
      }
    }

    public event EventHandler VideoCalibrationChanged
    {
       [MethodImpl(MethodImplOptions.Synchronized)]
       add{ videoCalibrationChanged += value; }
       [MethodImpl(MethodImplOptions.Synchronized)]
       remove{ videoCalibrationChanged -= value; }
    }

    /// <summary>
    /// The setter applies the value, saves it to the connection table, then notifies; Contrast and
    /// Saturation follow the same order.
    /// </summary>
    public int Brightness
    {
      get
      {
        return currentVideoStream.Brightness;
      }
      set
      {
        currentVideoStream.Brightness = value;
        ChangeVideoCalibrationSaveValues();
        if(videoCalibrationChanged != null)
        {
          videoCalibrationChanged(this,EventArgs.Empty);
        }
      }
    }

    public int Contrast
    {
      get
      {
        return currentVideoStream.Contrast;
      }
      set
      {
        currentVideoStream.Contrast = value;
        ChangeVideoCalibrationSaveValues();
        if(videoCalibrationChanged != null)
        {
          videoCalibrationChanged(this,EventArgs.Empty);
        }
      }
    }

    public int Saturation
    {
      get
      {
        return currentVideoStream.Saturation;
      }
      set
      {
        currentVideoStream.Saturation = value;
        ChangeVideoCalibrationSaveValues();
        if(videoCalibrationChanged != null)
        {
          videoCalibrationChanged(this,EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Only stored here; the value reaches an inner stream at the next AddViewer, as does
    /// CompressionResolution.
    /// </summary>
    public Size Resolution
    {
      get
      {
        return resolution;
      }
      set
      {
        if(resolution != value)
        {
          resolution = value;
        }
      }
    }
    public Size CompressionResolution
    {
      get
      {
        return compressionResolution;
      }
      set
      {
        if(compressionResolution != value)
        {
          compressionResolution = value;
        }
      }
    }

    /// <summary>
    /// Starts recording on the current inner stream once; later calls are ignored until
    /// StopRecordToFile clears the flag.
    /// </summary>
    public void StartRecordToFile(string filename)
    {
      if(!isRecording)
      {
        currentVideoStream.StartRecordToFile(filename);
        isRecording = true;
      }
    }

    public bool IsRecording
    {
      get
      {
        return this.isRecording;
      }
    }

    public bool IsRequestingVideo
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// A changed non-empty id is pushed to the inner stream at once; GetFollowingVideoStream also
    /// overwrites this field with the id from the camera unit's connection.
    /// </summary>
    public string SessionId
    {
      get
      {
        return this.sessionId;
      }
      set
      {
        if(sessionId != value)
        {
          sessionId = value;
          if(currentVideoStream != null && !string.IsNullOrEmpty(sessionId))
          {            
              this.currentVideoStream.SessionId = sessionId;
          }
        }
      }
    }

    /// <summary>
    /// Clears the flag even when no inner stream exists to stop.
    /// </summary>
    public void StopRecordToFile()
    {
      if(currentVideoStream != null) 
      {
        currentVideoStream.StopRecordToFile();
      }
      isRecording = false;
    }
    #endregion

    #region Methods

    public System.Drawing.Image GetPhoto()
    {
      return currentVideoStream.GetPhoto();
    }

    /// <summary>
    /// Tours have no sequences to jump to: returns DateTime.MinValue and leaves newTimeStamp
    /// unchanged.
    /// </summary>
    public DateTime GotoVmdSequence(long timeStamp,DateTime date,ref long newTimeStamp)
    { 
      return DateTime.MinValue;
    }
    #endregion
 
	  
    
    #region Events
    /// <summary>
    /// Handlers are discarded, so NewFrame is never raised here; LastDayFrame below behaves the
    /// same.
    /// </summary>
    public event SpvNewFrameEventHandler NewFrame
    {
      add{ }
      remove{ }
    }

    public event EventHandler VideoStreamChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add{ videoStreamChanged += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove{ videoStreamChanged -= value; }
    }

    public event EventHandler VideoStreamFeaturesChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add{ featuresChanged += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove{ featuresChanged -= value; }
    }
    public event SpvCameraChangedEventHandler CameraChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add{ cameraChanged += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove{ cameraChanged -= value; }
    }

    public event EventHandler LastDayFrame
    {
      add{ }
      remove{ }
    }

    #endregion

    #region IDisposable implementation

    public bool IsDisposed
    {
      get
      {
        return isDisposed;
      }
    }

	  /// <summary>
	  /// Suppressing finalization first keeps the finalizer from running Dispose(false) after this
	  /// cleanup.
	  /// </summary>
	  public void Dispose()
		{
			if(!isDisposed)
			{
				GC.SuppressFinalize(this);
				Dispose(true);
			}
		}

		/// <summary>
		/// isDisposed is set before cleanup so repeated or re-entrant calls do nothing. The managed
		/// path stops collection updates, removes the timer and raises Disposed; the finalizer path
		/// only marks the object disposed.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if(!isDisposed)
			{
				isDisposed = true;

				if(disposing)
				{
          if(tour_collection != null)
					{
						tour_collection.DontKeepUpToDate();
					}

          if(timer != null)
          {
           RemoveTimer();
          }

					if(disposed != null)
						disposed(this, EventArgs.Empty);
				}
			}
		}

		~SpvTourVideoStream()
		{
			if(!isDisposed)
				Dispose(false);
		}


		public event EventHandler Disposed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { disposed += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ disposed -= value; }
		}
    #endregion

    #region Serialization
    /// <summary>
    /// Builds no tour state and no timer; the base parameterless constructor runs, so Camera is not
    /// read from info.
    /// </summary>
    public SpvTourVideoStream(SerializationInfo info, StreamingContext context)
	  {
      GC.SuppressFinalize(this);
	  }

    /// <summary>
    /// Writes only the base Camera reference.
    /// </summary>
    public override void GetObjectData    (SerializationInfo info, StreamingContext context) 
    {
      base.GetObjectData(info,context);
    }   

    #endregion    
	} // class SpvTourVideoStream
} // namespace CymeNix.Supervisor.Video
