using System;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.UI
{
	[FxClass(UIClass=true, RightBorder=4, LeftBorder=4, TopBorder=4, BottomBorder=4, Translate=false)]
	public class SpvQuadsToolbar : FxObject, IDisposable
	{
		/// <summary>
		/// The toolbar needs a host control, so the live control is created and hooked before the
		/// toolbar is built on it.
		/// </summary>
		public SpvQuadsToolbar()
		{
			// Must have a control to associate the FxToolBar to
			videoMiscLiveControl = new SpvVideoMiscLiveControls();
			videoMiscLiveControl.LocalRecordingEnabledChanged += new EventHandler(videoMiscLiveControl_LocalRecordingEnabledChanged);
			videoQuadsToolBar = new FxToolBar(videoMiscLiveControl);
		}

		public event EventHandler LocalRecordingEnabledChanged;

		/// <summary>
		/// Re-raised with this toolbar as the sender.
		/// </summary>
		private void videoMiscLiveControl_LocalRecordingEnabledChanged(object sender, EventArgs e)
		{
			if (LocalRecordingEnabledChanged != null)
			{
				LocalRecordingEnabledChanged(this, EventArgs.Empty);
			}
		}

		FxToolBar videoQuadsToolBar;
		/// <summary>
		/// VideoQuads operations toolbar
		/// </summary>
		[FxProperty(Vertical = false, NoDB=true, Wrapper=FxPropertyWrapperStyle.Expanded)]
		public FxToolBar VideoQuadsToolBar
		{
			get { return videoQuadsToolBar; }
			set 
			{
				if (!Object.ReferenceEquals(videoQuadsToolBar, value))
				{
					videoQuadsToolBar = value;
				}
			}
		}

		SpvVideoMiscLiveControls videoMiscLiveControl;
		/// <summary>
		/// VideoQuads local recording and mark live/deffered control
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public SpvVideoMiscLiveControls VideoQuadsControl
		{
			get { return videoMiscLiveControl; }
			set
			{
				// The recording subscription is made only in the constructor, so a control
				// assigned here is not subscribed.
				if (!Object.ReferenceEquals(videoMiscLiveControl, value))
				{
					videoMiscLiveControl = value;
				}
			}
		}

		public override void Save(bool checkVersion)
		{
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Dispose of the resources (other than memory) used by
			// this instance: call Dispose() on all IDisposable objects.
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			// Only unhooks the recording event on explicit Dispose; neither the toolbar nor the
			// control is disposed here.
			if (disposing)
			{
				if (videoMiscLiveControl != null)
				{
					videoMiscLiveControl.LocalRecordingEnabledChanged -= new EventHandler(videoMiscLiveControl_LocalRecordingEnabledChanged);
				}

				// This object will be cleaned up by the Dispose method.
				// Therefore, you should call GC.SupressFinalize to
				// take this object off the finalization queue
				// and prevent finalization code for this object
				// from executing a second time.
				GC.SuppressFinalize(this);
			}
		}

		// This finalizer will run only if the Dispose method
		// does not get called.
		// It gives your base class the opportunity to finalize.
		// Do not provide finalize methods in types derived from this class.
		~SpvQuadsToolbar()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		#endregion IDisposable Members
	}
}
