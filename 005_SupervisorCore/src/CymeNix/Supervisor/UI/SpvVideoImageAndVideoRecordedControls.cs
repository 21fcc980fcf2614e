/*
 * Combines a multi-type video control with the recorded-video toolbars object, and creates both in
 * the constructor. Three read-only accessors fetch a frame holder, a VMD configuration or an event
 * grid from the video control's ObjectTypes by their Type key, and return null when that type is
 * absent. Replacing the video control raises VideoControlChanged.
 */
using System;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.Video;

using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.UI {
	[FxClass(UIClass = true, TopBorder = 10, LeftBorder = 20, BottomBorder = 0, RightBorder = 2, Translate = false)]
	public class SpvVideoImageAndVideoRecordedControls : FxObject {
		SpvMultipleType _videoControl;
		EventHandler _videoControlChanged;
		SpvRecordedToolbarsControls _recordedToolbarsControls;

		/// <summary>
		/// This assignment goes through the VideoControl setter, but no handler can be subscribed
		/// yet, so no VideoControlChanged event fires during construction.
		/// </summary>
		public SpvVideoImageAndVideoRecordedControls() {
			VideoControl = new SpvMultipleType();
			RecordedToolbarsControls = new SpvRecordedToolbarsControls();
		}
		
		[FxProperty(Wrapper = FxPropertyWrapperStyle.None, NoDB = true, NoUI = true)]
		public SpvVideoFrameHolder VideoFrameHolder {
			get { 
				// Reads VideoControl directly, so it must be non-null; the lookup runs again on
				// every get instead of being cached, so a replaced video control is picked up at
				// once.
				if(!VideoControl.ObjectTypes.Contains(typeof(SpvVideoFrameHolder))){
					return null;
				}else{
					return (SpvVideoFrameHolder)VideoControl.ObjectTypes[typeof(SpvVideoFrameHolder)];
				}
			}
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.None, NoDB = true, NoUI = true)]
		public SpvVMDConfiguration VideoImage {
			get { 
				if(!VideoControl.ObjectTypes.Contains(typeof(SpvVMDConfiguration))){
					return null;
				}else{
					return (SpvVMDConfiguration)VideoControl.ObjectTypes[typeof(SpvVMDConfiguration)];
				}
			}
		}
		[FxProperty(Wrapper = FxPropertyWrapperStyle.None, NoDB = true, NoUI = true)]
		public FxGrid EventGrid {
			get { 
				if(!VideoControl.ObjectTypes.Contains(typeof(FxGrid))){
					return null;
				}else{
					return (FxGrid)VideoControl.ObjectTypes[typeof(FxGrid)];
				}
			}
		}
		
		[FxProperty(Wrapper = FxPropertyWrapperStyle.None, Width = 640, Height = 480)]
		public SpvMultipleType VideoControl {
			get { return _videoControl; }
			set {
				// Compares references, so setting the same object again raises no event.
				if (_videoControl != value) {
					_videoControl = value;
					if (_videoControlChanged != null) _videoControlChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler VideoControlChanged {
			add {
				_videoControlChanged += value;
			}
			remove {
				_videoControlChanged -= value;
			}
		}

		[FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.None, Dock = DockStyle.Right, SeparationWidth = 23)]
		public SpvRecordedToolbarsControls RecordedToolbarsControls {
			get { return _recordedToolbarsControls; }
			set {
				if (_recordedToolbarsControls != value) {
					_recordedToolbarsControls = value;
				}
			}
		}

	}
}
