/*
 * Holds the shared selection state of a recorded-video time picker: time, zoom, camera, day data,
 * video type, VMD video and enabled flag. Most setters compare the old and new values and raise
 * the matching change event only on a real change. An attached video stream feeds each frame's
 * timestamp into the selected time and raises PositionTimeChanged per frame. Selecting a camera
 * also resets the view camera, and the VMD visibility event depends on both VmdCamera and
 * SelectedCamera.
 */
using System;
using CymeNix.Framework;
using CymeNix.Supervisor.Video;


namespace CymeNix.Supervisor.RecordedVideo {
	[FxClass(UIClass = true, TopBorder = 8, LeftBorder = 8, BottomBorder = 8, RightBorder = 8)]
	public class SpvRecordedVideoTimeSelector {

		private bool enabled = true;

		public SpvRecordedVideoTimeSelector() {
		}

		private DateTime selectedTime;
		public DateTime SelectedTime {
			get {
				return selectedTime;
			}
			set {
				// Compares string forms, so two times that print alike, such as ones differing
				// only in milliseconds, count as unchanged and raise no event.
				if (selectedTime.ToString() != value.ToString()) {
					long timeInMillisecs = DateTime.Now.Ticks;
					selectedTime = value;
					if (SelectedTimeChanged != null) {
						SelectedTimeChanged(this, EventArgs.Empty);
					}
					// Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds;
					// 25000 ticks of handler time is reported as 2.
					System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceConnectionTimes, ((DateTime.Now.Ticks - timeInMillisecs) / 10000) + " millisecs to change time in time selector");
				}
			}
		}
		public event EventHandler SelectedTimeChanged;

		private ZoomType selectedZoom;
		public ZoomType SelectedZoom {
			get {
				return selectedZoom;
			}
			set {
				if (selectedZoom != value) {
					selectedZoom = value;
					if (SelectedZoomChanged != null) {
						SelectedZoomChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler SelectedZoomChanged;

		private FxReference selectedCamera;
		public FxReference SelectedCamera {
			get {
				return selectedCamera;
			}
			set {
				// The object casts force a reference comparison, so an equal but distinct
				// FxReference still counts as a change.
				if ((object)selectedCamera != (object)value) {
					selectedCamera = value;
					// Writes the field directly, so selecting a camera resets ViewCamera without
					// raising ViewCameraChanged.
					viewCamera = value;
					if (SelectedCameraChanged != null) {
						SelectedCameraChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler SelectedCameraChanged;

		private FxReference viewCamera;
		public FxReference ViewCamera {
			get {
				// Falls back to the selected camera while no separate view camera is set.
				return ((object)viewCamera != null)?viewCamera:selectedCamera;
			}
			set {
				if ((object)viewCamera != (object)value) {
					viewCamera = value;
					if (ViewCameraChanged != null) {
						ViewCameraChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler ViewCameraChanged;

		private SpvRecordedVideoDayData selectedDayData;
		public SpvRecordedVideoDayData SelectedDayData {
			get {
				return selectedDayData;
			}
			set {
				if ((object)selectedDayData != (object)value) {
					long timeInMillisecs = DateTime.Now.Ticks;
					selectedDayData = value;
					if (SelectedDayDataChanged != null) {
						SelectedDayDataChanged(this, EventArgs.Empty);
					}
					System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceConnectionTimes, ((DateTime.Now.Ticks - timeInMillisecs) / 10000) + " millisecs to update time selector");
				}
			}
		}
		public event EventHandler SelectedDayDataChanged;

		private SpvRecordedVideoType selectedVideoType;
		public SpvRecordedVideoType SelectedVideoType {
			get {
				return selectedVideoType;
			}
			set {
				if (selectedVideoType != value) {
					selectedVideoType = value;
					if (SelectedVideoTypeChanged != null) {
						SelectedVideoTypeChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler SelectedVideoTypeChanged;

		private ISpvVideoStream videoStream;
		[FxProperty(NoUI = true)]
		public ISpvVideoStream VideoStream {
			get {
				return videoStream;
			}
			set {
				// Detaches from the previous stream before attaching to the new one, so frames
				// from a replaced stream no longer move the selected time.
				if (videoStream != value) {
					if (videoStream != null) {
						videoStream.NewFrame -= new SpvNewFrameEventHandler(videoStream_NewFrame);
					}
					videoStream = value;
					if (videoStream != null) {
						videoStream.NewFrame += new SpvNewFrameEventHandler(videoStream_NewFrame);
						
					}
				}
			}
		}

		private void videoStream_NewFrame(object sender, SpvNewFrameEventArgs args) {
			// A frame on another day of the month or another year goes through the property and
			// raises SelectedTimeChanged. Otherwise only the field moves, so playback within a day
			// stays silent.
			if ((args.Frame.OOBData.TimeStamp.Day != selectedTime.Day) ||
				(args.Frame.OOBData.TimeStamp.Year != selectedTime.Year)) {
				SelectedTime = args.Frame.OOBData.TimeStamp;
			} else {
                selectedTime = args.Frame.OOBData.TimeStamp;
			}
            // Raised for every frame, whether or not the day changed.
            if (PositionTimeChanged != null) {
                PositionTimeChanged(this, EventArgs.Empty);
            }
		}

		public event EventHandler PositionTimeChanged;
		
		
		private FxReference vmdCamera;
		public FxReference VmdCamera {
			get {
				return vmdCamera;
			}
			set {
				vmdCamera = value;
				// Since && binds tighter than ||, the event fires whenever the data is hidden, or
				// when it is visible and VmdCamera equals SelectedCamera; a null VmdCamera while
				// visible raises nothing. This runs on every assignment, even an equal one.
				if (vmdRecordedVideoDataVisible && (((object)vmdCamera != null) && vmdCamera.Equals((object)selectedCamera)) || !vmdRecordedVideoDataVisible) {
					if (VMDRecordedVideoDataVisibleChanged != null) {
						VMDRecordedVideoDataVisibleChanged(this, EventArgs.Empty);
					}
				}
				
			}
		}

		private SpvVMDRecordedVideo vmdRecordedVideo;
		public SpvVMDRecordedVideo VMDRecordedVideo {
			get {
				return vmdRecordedVideo;
			}
			set {
				if ((object)vmdRecordedVideo != (object)value) {
					vmdRecordedVideo = value;
					if (VMDRecordedVideoChanged != null) {
						VMDRecordedVideoChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler VMDRecordedVideoChanged;

		private bool vmdRecordedVideoDataVisible;
		public bool VMDRecordedVideoDataVisible {
			get {
				return vmdRecordedVideoDataVisible;
			}
			set {
				if (vmdRecordedVideoDataVisible != value) {
					vmdRecordedVideoDataVisible = value;
					// Same test as in VmdCamera, applied only after the flag really changes.
					if (vmdRecordedVideoDataVisible && (((object)vmdCamera != null) && vmdCamera.Equals((object)selectedCamera)) || !vmdRecordedVideoDataVisible) {
						if (VMDRecordedVideoDataVisibleChanged != null) {
							VMDRecordedVideoDataVisibleChanged(this, EventArgs.Empty);
						}
					}
				}
			}
		}
		public event EventHandler VMDRecordedVideoDataVisibleChanged;

		public bool Enabled {
			get {
				return enabled;
			}
			set {
				if (enabled != value) {
					enabled = value;
					if (EnabledChanged != null) {
						EnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler EnabledChanged;
	}
}
