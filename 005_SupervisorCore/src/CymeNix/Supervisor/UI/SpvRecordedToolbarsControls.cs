/*
 * Builds four recorded-video control objects and wraps each in its own FxToolBar. It then wires
 * the event-search and VMD-levels objects into the misc recorded controls, so that object holds
 * the same instances the toolbars wrap. Each toolbar is exposed with a setter, while each control
 * object is read-only and always the one created in the constructor.
 */
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.UI {
	[FxClass(UIClass = true, Translate = false)]
	public class SpvRecordedToolbarsControls : FxObject {
		FxToolBar _videoCalibrationToolBar = null;
		SpvVideoCalibrationControls _videoCalibrationControls = null;
		FxToolBar _vmdRecordedVideoToolBar = null;
		SpvVideoMiscRecordedControls _vmdRecordedVideoControls = null;
		FxToolBar _recordedVMDLevelsToolBar = null;
		SpvRecordedVMDLevels _recordedVMDLevels = null;
		FxToolBar _recordedEventSearchToolBar = null;
		SpvRecordedEventSearch _recordedEventSearch = null;
		
		/// <summary>
		/// Each control is created before the toolbar that wraps it, since the toolbar receives it
		/// as a constructor argument.
		/// </summary>
		public SpvRecordedToolbarsControls() {
			_videoCalibrationControls = new SpvVideoCalibrationControls();
			_videoCalibrationToolBar = new FxToolBar(_videoCalibrationControls);
			_vmdRecordedVideoControls = new SpvVideoMiscRecordedControls();
			_vmdRecordedVideoToolBar = new FxToolBar(_vmdRecordedVideoControls);
			_recordedVMDLevels = new SpvRecordedVMDLevels();
			_recordedVMDLevelsToolBar = new FxToolBar(_recordedVMDLevels);
			_recordedEventSearch = new SpvRecordedEventSearch();
			_recordedEventSearchToolBar = new FxToolBar(_recordedEventSearch);

			// These links must come after the levels and search objects are created, or null would
			// be assigned; the misc controls then hold the very instances wrapped by the levels
			// and search toolbars.
			_vmdRecordedVideoControls.RecordedVMDLevels = _recordedVMDLevels;
			_vmdRecordedVideoControls.RecordedEventSearch = _recordedEventSearch;
		}
		/// <summary>
		/// Replacing a toolbar here leaves the control field untouched, so VideoCalibrationControls
		/// keeps returning the object built in the constructor; the same holds for the other three
		/// toolbar setters.
		/// </summary>
		[FxProperty(NoDB = true, Vertical = true, Wrapper = FxPropertyWrapperStyle.None)]
		public FxToolBar VideoCalibrationToolBar {
			get { return _videoCalibrationToolBar; }
			set { _videoCalibrationToolBar = value; }
		}
		[FxProperty(NoDB = true, NoUI = true)]
		public SpvVideoCalibrationControls VideoCalibrationControls {
			get { return _videoCalibrationControls; }
		}
		[FxProperty(NoDB = true, Vertical = true, Wrapper = FxPropertyWrapperStyle.None)]
		public FxToolBar VmdRecordedVideoToolBar {
			get { return _vmdRecordedVideoToolBar; }
			set { _vmdRecordedVideoToolBar = value; }
		}
		[FxProperty(NoDB = true, NoUI = true)]
		public SpvVideoMiscRecordedControls videoMiscRecordedControls {
			get { return _vmdRecordedVideoControls; }
		}
		[FxProperty(NoDB = true, Vertical = true, Wrapper = FxPropertyWrapperStyle.None)]
		public FxToolBar RecordedVMDLevelsToolBar {
			get { return _recordedVMDLevelsToolBar; }
			set {_recordedVMDLevelsToolBar = value; }
		}
		[FxProperty(NoDB = true, NoUI = true)]
		public SpvRecordedVMDLevels RecordedVMDLevels {
			get { return _recordedVMDLevels; }
		}	
		[FxProperty(NoDB = true, Vertical = true, Wrapper = FxPropertyWrapperStyle.None)]
		public FxToolBar RecordedEventSearchToolBar {
			get { return _recordedEventSearchToolBar; }
			set {_recordedEventSearchToolBar = value; }
		}
		[FxProperty(NoDB = true, NoUI = true)]
		public SpvRecordedEventSearch RecordedEventSearch {
			get { return _recordedEventSearch; }
		}		


	}
}
