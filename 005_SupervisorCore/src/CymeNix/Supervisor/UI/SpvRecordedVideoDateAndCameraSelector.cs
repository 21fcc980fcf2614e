/*
 * Holds a date selector and a camera selector, both created in the constructor, plus an FxTree
 * that starts null and is set from outside. Assigning a different tree raises TreeChanged, and
 * Save is overridden with an empty body.
 */
using System;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

using CymeNix.Supervisor.RecordedVideo;

namespace CymeNix.Supervisor.UI {
	[FxClass(UIClass = true, TopBorder = 10, LeftBorder = 21, BottomBorder = 10, RightBorder = 21, Translate = false)]
	public class SpvRecordedVideoDateAndCameraSelector : FxObject {
		SpvRecordedVideoDateSelector _dateSelector;
		SpvRecordedVideoCameraSelector _cameraSelector;
		FxTree _tree;
		EventHandler _treeChanged;

		public SpvRecordedVideoDateAndCameraSelector() {
			DateSelector = new SpvRecordedVideoDateSelector();
			CameraSelector = new SpvRecordedVideoCameraSelector();
		}

		[FxProperty(NoDB = true, Dock = DockStyle.Top, Wrapper = FxPropertyWrapperStyle.None)]
		public SpvRecordedVideoDateSelector DateSelector {
			get { return _dateSelector; }
			set {
				if (_dateSelector != value) {
					_dateSelector = value;
				}
			}
		}
		[FxProperty(NoDB = true, NoUI = true)]
		public SpvRecordedVideoCameraSelector CameraSelector {
			get { return _cameraSelector; }
			set {
				if (_cameraSelector != value) {
					_cameraSelector = value;
				}
			}
		}

		[FxProperty(EditInViewers = true, Wrapper = FxPropertyWrapperStyle.None, Expanded = true, ShowSelection = true)]
		public FxTree Tree {
			get { return _tree; }
			set {
				if (_tree != value) {
					_tree = value;
					// Fires only when the reference actually changes, so reassigning the same tree
					// raises nothing; handlers receive a fresh EventArgs each time.
					if (_treeChanged != null) _treeChanged(this, new System.EventArgs());
				}
			}
		}

		public event EventHandler TreeChanged {
			add {
				_treeChanged += value;
			}
			remove {
				_treeChanged -= value;
			}
		}
		/// <summary>
		/// The empty override means a Save call on this object does no work of its own.
		/// </summary>
		public override void Save(bool checkVersion) {
		}
	}
}
