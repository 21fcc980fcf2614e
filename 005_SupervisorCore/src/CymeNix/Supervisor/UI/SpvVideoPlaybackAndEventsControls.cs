/*
 * Groups a record progress bar with two command palettes, one wrapping playback controls and one
 * wrapping event controls, for display as a single UI object. The constructor builds each controls
 * object before its palette and then hands the playback controls to the event controls, so both
 * palettes act on one shared playback instance. Only the progress bar raises a change event.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.UI {
	[FxClass(UIClass = true, MaxPerRow = 2, Translate = false)]
	public class SpvVideoPlaybackAndEventsControls : FxObject {
		SpvRecordProgressBar recordProgressBar;
		FxCommandPalette eventPallete;
		SpvVideoEventControls eventControls;
		FxCommandPalette playbackPallete;
		SpvVideoPlaybackControls playbackControls;

		public SpvVideoPlaybackAndEventsControls() {
			recordProgressBar = new SpvRecordProgressBar();

			playbackControls = new SpvVideoPlaybackControls();
			playbackPallete = new FxCommandPalette(playbackControls);
			eventControls = new SpvVideoEventControls();
			eventPallete = new FxCommandPalette(eventControls);
			// This link is set only here; assigning a new PlaybackPallete or EventPallete later
			// does not update it.
			eventControls.VideoPlaybackControls = playbackControls;
		}

		[FxProperty(MaxPerRow = 3, Wrapper = FxPropertyWrapperStyle.Individual)]
		public SpvRecordProgressBar RecordProgressBar {
			get { return recordProgressBar; }
			// Compares references, so reassigning the same bar raises no event, while setting null
			// over an existing bar does.
			set { if(recordProgressBar != value) {
					recordProgressBar = value;
					if(RecordProgressBarChanged != null)
						RecordProgressBarChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler RecordProgressBarChanged;

		[FxProperty(NoDB = true, MaxPerRow = 3, Wrapper = FxPropertyWrapperStyle.Individual, SeparationWidth = 0)]
		public FxCommandPalette EventPallete {
			get { return eventPallete; }
			set { eventPallete = value; }
		}

		[FxProperty(NoDB = true, NoUI = true, MaxPerRow = 3)]
		public SpvVideoEventControls EventControls {
			get { return eventControls; }
		}

		[FxProperty(NoDB = true, MaxPerRow = 3, Wrapper = FxPropertyWrapperStyle.Individual, SeparationWidth = 0)]
		public FxCommandPalette PlaybackPallete {
			get { return playbackPallete; }
			set { playbackPallete = value; }
		}

		[FxProperty(NoDB = true, NoUI = true)]
		public SpvVideoPlaybackControls PlaybackControls {
			get { return playbackControls; }
		}

	}
}
