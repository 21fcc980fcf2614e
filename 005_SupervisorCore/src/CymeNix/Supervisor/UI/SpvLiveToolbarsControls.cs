using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Web;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using CymeNix.Framework;
using CymeNix.Framework.Security;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Summary description for SpvLiveToolbarsControls.
	/// </summary>
	[FxClass(UIClass							=	true,
		Translate							=	false)]
	public class SpvLiveToolbarsControls : FxObject, IDisposable
	{
		#region Dispose Pattern
		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		public void Dispose()
		{
			// Runs the disposing path, which detaches from the video misc control's recording
			// event.
			Dispose(true);
		}

		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		/// <param name="disposing"></param>
		protected void Dispose(bool disposing)
		{
			// Take yourself off the Finalization queue
			if (disposing)  
			{
				// A newly built delegate removes the earlier subscription because delegates with
				// the same target and method compare equal.
				if(videoMiscLiveControl != null)
					videoMiscLiveControl.LocalRecordingEnabledChanged -= new EventHandler(videoMiscLiveControl_LocalRecordingEnabledChanged);
				// Suppressed only on explicit disposal; the finalizer's false path does nothing.
				GC.SuppressFinalize(this);  
			}
		}
		~SpvLiveToolbarsControls()
		{
			Dispose(false);
		}
		#endregion

		[NonSerialized]
		EventHandler localRecordingEnabledChanged;
		/// <summary>
		/// Occurs when [local recording enabled changed].
		/// </summary>
		public event EventHandler LocalRecordingEnabledChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				localRecordingEnabledChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				localRecordingEnabledChanged -= value;
			}
		}
		/// <summary>
		/// Handles the LocalRecordingEnabledChanged event of the videoMiscLiveControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		void videoMiscLiveControl_LocalRecordingEnabledChanged(object sender, EventArgs e)
		{
			// Relays the inner control's event with this object as sender, so subscribers see the
			// toolbar container rather than the inner control.
			if (localRecordingEnabledChanged != null)
				localRecordingEnabledChanged(this, EventArgs.Empty);
		}

		FxToolBar videoCalibrationToolBar;
		/// <summary>
		/// Gets or sets the video calibration tool bar.
		/// </summary>
		/// <value>The video calibration tool bar.</value>
		[FxProperty(
			NoDB						=	true,
			Wrapper						=	FxPropertyWrapperStyle.Horizontal,
			Vertical					=	true)]
		public FxToolBar VideoCalibrationToolBar
		{
			get
			{
				return videoCalibrationToolBar;
			}
			set
			{
				if(videoCalibrationToolBar != value)
					videoCalibrationToolBar = value;
			}
		}

		SpvVideoCalibrationControls videoCalibrationControls;
		/// <summary>
		/// Gets or sets the video calibration controls.
		/// </summary>
		/// <value>The video calibration controls.</value>
		[FxProperty(
			 NoDB				=	true,
			NoUI				=	true)]
		public SpvVideoCalibrationControls VideoCalibrationControls
		{
			get
			{
				return videoCalibrationControls;
			}
			set
			{
				if(videoCalibrationControls != value)
					videoCalibrationControls = value;
			}
		}

		FxToolBar videoQuadsToolBar;
		/// <summary>
		/// Gets or sets the video quads tool bar.
		/// </summary>
		/// <value>The video quads tool bar.</value>
		[FxProperty(
			NoDB				=	true,
			Wrapper				=	FxPropertyWrapperStyle.Horizontal,
			Vertical			=	true)]
		public FxToolBar VideoQuadsToolBar
		{
			get
			{
				return videoQuadsToolBar;
			}
			set
			{
				if(videoQuadsToolBar != value)
					videoQuadsToolBar = value;
			}
		}

		SpvVideoMiscLiveControls videoMiscLiveControl;
		/// <summary>
		/// Gets or sets the video quads control.
		/// </summary>
		/// <value>The video quads control.</value>
		[FxProperty(
			NoDB				=	true,
			NoUI				=	true)]
		public SpvVideoMiscLiveControls VideoQuadsControl
		{
			get
			{
				return videoMiscLiveControl;
			}
			// The setter does not move the recording subscription. Only the instance created in
			// the constructor is hooked, and Dispose detaches from whichever instance the field
			// holds at that time.
			set
			{
				if(videoMiscLiveControl != value)
					videoMiscLiveControl = value;
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SpvLiveToolbarsControls"/> class.
		/// </summary>
		/// <param name="liveSection">The live section.</param>
		public SpvLiveToolbarsControls(SpvLiveSection liveSection)
		{
			// Video calibration
			videoCalibrationControls				= new SpvVideoCalibrationControls();
			videoCalibrationToolBar					= new FxToolBar(videoCalibrationControls);

			// Video quads controls
			videoMiscLiveControl					= new SpvVideoMiscLiveControls();
			// This hookup is undone in Dispose; it is what lets LocalRecordingEnabledChanged fire
			// on this object.
			videoMiscLiveControl.LocalRecordingEnabledChanged += new EventHandler(videoMiscLiveControl_LocalRecordingEnabledChanged);
			videoQuadsToolBar						= new FxToolBar(videoMiscLiveControl);
		}
	}
}
