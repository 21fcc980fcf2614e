/*
 * Groups a local-photo controls object and a recorded-video time selector into one UI object,
 * creating both in the constructor and releasing the photo controls on disposal. Both are exposed
 * as replaceable properties whose setters assign only when a different reference is passed.
 */
using System;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

using CymeNix.Supervisor.RecordedVideo;

namespace CymeNix.Supervisor.UI {
	[FxClass(UIClass = true, MaxPerRow = 2, Translate = false)]
	public class SpvLocalPhotoAndTimeSelector : FxObject, IDisposable{

		SpvLocalPhotoControls _localPhotoControls = null;
		SpvRecordedVideoTimeSelectorObject _timeSelector;

		public SpvLocalPhotoAndTimeSelector(){
			_localPhotoControls = new SpvLocalPhotoControls();
			TimeSelector = new SpvRecordedVideoTimeSelectorObject();
		}
 	 	public void Dispose(){
			Dispose(true);
		}

		/// <summary>
		/// Dispose passes true and the finalizer passes false; only the true path disposes the
		/// photo controls and suppresses finalization, so the finalizer path does no work.
		/// </summary>
		protected void Dispose(bool disposing){
			if (disposing) {
				if(_localPhotoControls != null) {
					_localPhotoControls.Dispose();
				}
				GC.SuppressFinalize(this);
			}
 		}
		
		~SpvLocalPhotoAndTimeSelector(){
			Dispose(false);
		}


		[FxProperty(NoDB = true, MaxPerRow = 2, Wrapper = FxPropertyWrapperStyle.None)]
		public SpvLocalPhotoControls LocalPhotoControls {
			get { return _localPhotoControls; }
			set {
				if (_localPhotoControls != value) {
					_localPhotoControls = value;
	  		}
   	   }
		} 


		[FxProperty(NoDB = true, MaxPerRow = 2, Wrapper = FxPropertyWrapperStyle.None)]
		public SpvRecordedVideoTimeSelectorObject TimeSelector {
			get { return _timeSelector; }
			set {
				if (_timeSelector != value) {
					_timeSelector = value;
				}
			}
   	   }

	}
}
