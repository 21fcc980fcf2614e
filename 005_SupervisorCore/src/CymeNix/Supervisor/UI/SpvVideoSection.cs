/*
 * A top-level video section made of the image-and-recorded-controls object and the
 * playback-and-events controls, both created in the constructor.
 */
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.UI {
	[FxClass(UIClass = true)]
	public class SpvVideoSection : FxObject {
		
		SpvVideoImageAndVideoRecordedControls _videoImageAndVideoControls;
		SpvVideoPlaybackAndEventsControls _videoPlaybackAndEventsControls;
		
		public SpvVideoSection() {
			_videoImageAndVideoControls = new SpvVideoImageAndVideoRecordedControls();
			_videoPlaybackAndEventsControls = new SpvVideoPlaybackAndEventsControls();
		}


		[FxProperty(Wrapper=FxPropertyWrapperStyle.None)]
		public SpvVideoImageAndVideoRecordedControls VideoImageAndVideoControls {
			get { return _videoImageAndVideoControls; }
			set {
				// Assigns only when a different object is passed; the playback-and-events controls
				// have no setter, so they always stay the instance built in the constructor.
				if (_videoImageAndVideoControls != value) 
					_videoImageAndVideoControls= value;
			}
		}

		[FxProperty(NoDB = true, Dock = DockStyle.Bottom, Wrapper = FxPropertyWrapperStyle.None, SeparationHeight = 0)]
		public SpvVideoPlaybackAndEventsControls VideoPlaybackAndEventsControls {
			get { return _videoPlaybackAndEventsControls; }
		}
	}
}
