/*
 * Wraps a time selector in a framework object so the UI can show it as an explorer-bar property.
 * The constructor supplies a fresh selector, and swapping in a different instance raises
 * RecordedVideoTimeSelectorChanged.
 */
using System;
using CymeNix.Framework;

namespace CymeNix.Supervisor.RecordedVideo {
	[FxClass(UIClass = true, TopBorder = 8, LeftBorder = 8, BottomBorder = 8, RightBorder = 8, Translate=false)]
	public class SpvRecordedVideoTimeSelectorObject : FxObject {
        private SpvRecordedVideoTimeSelector recordedVideoTimeSelector;

		public SpvRecordedVideoTimeSelectorObject() {
            recordedVideoTimeSelector = new SpvRecordedVideoTimeSelector();
		}

        [FxProperty(Wrapper = FxPropertyWrapperStyle.ExplorerBar)]
        public SpvRecordedVideoTimeSelector RecordedVideoTimeSelector {
			get {
                return recordedVideoTimeSelector;
			}
			set {
                // Compares by reference, so assigning the same instance again raises nothing.
                if (recordedVideoTimeSelector != value) {
                    recordedVideoTimeSelector = value;
                    if (RecordedVideoTimeSelectorChanged != null) {
                        RecordedVideoTimeSelectorChanged(this, EventArgs.Empty);
                    }
                }
			}
		}

        public event EventHandler RecordedVideoTimeSelectorChanged;
	}
}
