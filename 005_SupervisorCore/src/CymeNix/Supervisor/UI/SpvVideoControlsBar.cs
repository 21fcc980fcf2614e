/*
 * Runs four event-navigation commands (previous, start, alarm, next) on one video stream and tells
 * the UI when their visibility or enabled state may have changed. Assigning VideoStream subscribes
 * to its NewFrame event and shows all commands, and every frame re-announces enabled state. The
 * Enabled getters compute from the stream's Features, DisableAll and the Previous/Next state
 * values, while their setters only raise changed events. Every command first zeroes the linked
 * playback controls' states, so VideoPlaybackControls must be set before a command runs.
 */
using System;
using System.Windows.Forms;

using CymeNix.Framework.UI;
using CymeNix.Framework;
using CymeNix.Supervisor.Video;
using CymeNix.Framework.Security;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Tour;

namespace CymeNix.Supervisor.UI {
	[FxClass(Viewers = FxClassViewers.Custom, Translate = false, PaletteStates = 2)]
	public class SpvVideoEventControls : FxObject{

		/// <summary>
		/// Holds the playback controls that every command zeroes; ResetPlaybackStates uses this
		/// field without a null check.
		/// </summary>
		private SpvVideoPlaybackControls videoPlaybackControls;
		private ISpvVideoStream videoStream;
		private SpvVideoEventsAndPlaybackControlsCommands visiblesFeatures;
		private bool disableAll;
		/// <summary>
		/// In state 0 the Previous command seeks the stream itself. Any other value passes the
		/// click to PreviousEventClicked, and the value 1 also forces the command enabled;
		/// nextEventState works the same way.
		/// </summary>
		private int previousEventState;
		private int nextEventState;
		public event EventHandler PreviousEventClicked;
		public event EventHandler PreviousEventVisibleChanged;
    public event EventHandler PreviousEventEnabledChanged;
    public event EventHandler PreviousEventStateChanged;
    public event EventHandler StartEventVisibleChanged;
    public event EventHandler StartEventEnabledChanged;
    public event EventHandler AlarmEventVisibleChanged;
    public event EventHandler AlarmEventEnabledChanged;
    public event EventHandler NextEventClicked;
    public event EventHandler NextEventVisibleChanged;
    public event EventHandler NextEventEnabledChanged;
    public event EventHandler NextEventStateChanged;

    public SpvVideoPlaybackControls VideoPlaybackControls{
			get{
				return this.videoPlaybackControls;
			}
			set{
				this.videoPlaybackControls = value;
			}
		}

		private void ResetPlaybackStates(){
			this.videoPlaybackControls.PlayPauseState = 0;
			this.videoPlaybackControls.FastPlayState = 0;
			this.videoPlaybackControls.RewindState = 0;
			this.videoPlaybackControls.LocalRecordingState = 0;
		}

		[FxProperty(NoDB = true, NoUI = true)]
		public ISpvVideoStream VideoStream{
			get{
				return this.videoStream;
			}
			set{
				if(this.videoStream != value)
				{
					// Detaching from the old stream stops its frames from refreshing this control.
					// When one stream replaces another, the features go to None and then to All,
					// so each VisibleChanged event fires twice.
					if(this.videoStream != null)
					{
						this.videoStream.NewFrame -= new SpvNewFrameEventHandler(this.videoStream_NewFrame);

						this.VisiblesFeatures = SpvVideoEventsAndPlaybackControlsCommands.None;
					}

					this.videoStream = value;

					if(this.videoStream != null)
					{
						this.videoStream.NewFrame += new SpvNewFrameEventHandler(this.videoStream_NewFrame);

						this.VisiblesFeatures = SpvVideoEventsAndPlaybackControlsCommands.All;
					}
				}		

				// Runs even when the same stream is assigned again, which re-raises the four
				// EnabledChanged events.
				this.RefreshEnabledValues();
			}
		}

		private void videoStream_NewFrame(object sender, SpvNewFrameEventArgs args){
			this.RefreshEnabledValues();
		}


		/// <summary>
		/// The Enabled setters discard the values assigned here and only raise their changed
		/// events. Listeners then read the getters, which apply their own rules, so every new frame
		/// raises all four EnabledChanged events.
		/// </summary>
		private void RefreshEnabledValues(){
			if(VideoStream != null &&
				(this.VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek){
				this.NextEventEnabled = true;
				this.PreviousEventEnabled = true;
				this.StartEventEnabled = true;
				this.AlarmEventEnabled = true;
			}
			else{
				this.NextEventEnabled = false;
				this.PreviousEventEnabled = false;
				this.StartEventEnabled = false;
				this.AlarmEventEnabled = false;
			}
		}

		public SpvVideoEventsAndPlaybackControlsCommands VisiblesFeatures{
			get{
				return this.visiblesFeatures;
			}
			// Any change raises all four VisibleChanged events, even if only one command's bit
			// changed.
			set{
				if(this.visiblesFeatures != value)
				{
					this.visiblesFeatures = value;

					if(this.PreviousEventVisibleChanged != null)
						this.PreviousEventVisibleChanged(this, EventArgs.Empty);
					if(this.StartEventVisibleChanged != null)
						this.StartEventVisibleChanged(this, EventArgs.Empty);
					if(this.AlarmEventVisibleChanged != null)
						this.AlarmEventVisibleChanged(this, EventArgs.Empty);
					if(this.NextEventVisibleChanged != null)
						this.NextEventVisibleChanged(this, EventArgs.Empty);

				}
			}
		}

		[FxCommand(PaletteColor = PaletteColor.Yellow, ImageRow = 13)]
		public void PreviousEvent(){	
			this.ResetPlaybackStates();
			
			if(this.PreviousEventState == 0)
			{
				if(this.VideoStream != null)
					this.VideoStream.PreviousEvent();
			}
			else if(this.PreviousEventClicked != null)
				this.PreviousEventClicked(this, EventArgs.Empty);
		}

		public bool PreviousEventVisible{
			get{
				return((SpvVideoEventsAndPlaybackControlsCommands.PreviousEvent & this.VisiblesFeatures) == SpvVideoEventsAndPlaybackControlsCommands.PreviousEvent); 
			}
		}

		/// <summary>
		/// Returns true whenever the state is 1, even with no stream or with DisableAll set;
		/// otherwise it needs a stream that can seek. Start and Alarm also accept
		/// CanSeekFromNoVideo but have no state override.
		/// </summary>
		public bool PreviousEventEnabled{
			get{
				return this.PreviousEventState == 1 ||
					(this.VideoStream != null &&
					!this.disableAll &&
					(this.VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek); 
			}
			// The assigned value is ignored; this setter only tells listeners to re-read the
			// getter.
			set{
				if(PreviousEventEnabledChanged != null)
					PreviousEventEnabledChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A change raises only PreviousEventStateChanged, even though the state also affects
		/// PreviousEventEnabled.
		/// </summary>
		public int PreviousEventState{
			get{
				return this.previousEventState;		
			}
			set{
				if(this.previousEventState != value)
				{
					this.previousEventState = value;

					if(this.PreviousEventStateChanged != null)			
						this.PreviousEventStateChanged(this, EventArgs.Empty);
				}					
			}
		}

		[FxCommand(PaletteColor = PaletteColor.Green, ImageRow = 16)]
		public void StartEvent(){
			this.ResetPlaybackStates();

			if(this.VideoStream != null)
				this.VideoStream.StartEvent();
		}

		public bool StartEventVisible{
			get{
				return((SpvVideoEventsAndPlaybackControlsCommands.StartEvent & this.VisiblesFeatures) ==SpvVideoEventsAndPlaybackControlsCommands.StartEvent); 
			}
		}

		public bool StartEventEnabled{
			get{
				return this.VideoStream != null &&
					!this.disableAll &&
					((this.VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek ||
						(this.VideoStream.Features & SpvVideoStreamFeatures.CanSeekFromNoVideo) == SpvVideoStreamFeatures.CanSeekFromNoVideo);
			}
			set{
				if(this.StartEventEnabledChanged != null)
					this.StartEventEnabledChanged(this, EventArgs.Empty);
			}
		}

		[FxCommand(PaletteColor = PaletteColor.Orange, ImageRow = 15)]
		public void AlarmEvent(){	
			this.ResetPlaybackStates();

			if(this.VideoStream != null)
				this.VideoStream.AlarmEvent();
		}

		public bool AlarmEventVisible{
			get{
				return((SpvVideoEventsAndPlaybackControlsCommands.AlarmEvent & this.VisiblesFeatures) == SpvVideoEventsAndPlaybackControlsCommands.AlarmEvent); 
			}
		}

		public bool AlarmEventEnabled{
			get{
				return this.VideoStream != null &&
					!this.disableAll &&
					((this.VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek ||
					(this.VideoStream.Features & SpvVideoStreamFeatures.CanSeekFromNoVideo) == SpvVideoStreamFeatures.CanSeekFromNoVideo);
			}
			set{
				if(this.AlarmEventEnabledChanged != null)
					this.AlarmEventEnabledChanged(this, EventArgs.Empty);
			}
		}

		[FxCommand(PaletteColor = PaletteColor.Blue, ImageRow = 14)]
		public void NextEvent(){
			this.ResetPlaybackStates();

			if(this.NextEventState == 0)
			{
				if(this.VideoStream != null)
					this.VideoStream.NextEvent();
			}
			else if(this.NextEventClicked != null)
				this.NextEventClicked(this, EventArgs.Empty);
		}

		public bool NextEventVisible{
			get{
				return((SpvVideoEventsAndPlaybackControlsCommands.NextEvent & this.VisiblesFeatures) == SpvVideoEventsAndPlaybackControlsCommands.NextEvent); 
			}
		}

		public bool NextEventEnabled{
			get{
				return this.NextEventState == 1 ||
					(this.VideoStream != null &&
					!this.disableAll &&
					(this.VideoStream.Features & SpvVideoStreamFeatures.CanSeek) == SpvVideoStreamFeatures.CanSeek); 
			}
			set{
				if(this.NextEventEnabledChanged != null)
					NextEventEnabledChanged(this, EventArgs.Empty);
			}
		}

		public int NextEventState{
			get{
				return this.nextEventState;		
			}
			set{
				if(this.nextEventState != value)
				{
					this.nextEventState = value;

					if(this.NextEventStateChanged != null)			
						this.NextEventStateChanged(this, EventArgs.Empty);
				}					
			}
		}

		/// <summary>
		/// Setting it to true makes every Enabled getter return false, except Previous or Next
		/// while its state is 1.
		/// </summary>
		public bool DisableAll{
			get{
				return this.disableAll;
			}
			set{
				if(this.disableAll != value)
				{
					this.disableAll = value;

					if(this.PreviousEventEnabledChanged != null)
						this.PreviousEventEnabledChanged(this, EventArgs.Empty);
					if(this.StartEventEnabledChanged != null)
						this.StartEventEnabledChanged(this, EventArgs.Empty);
					if(this.AlarmEventEnabledChanged != null)
						this.AlarmEventEnabledChanged(this, EventArgs.Empty);
					if(this.NextEventEnabledChanged != null)
						this.NextEventEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
