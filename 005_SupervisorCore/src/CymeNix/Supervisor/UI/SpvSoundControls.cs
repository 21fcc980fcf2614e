/*
 * Runs the audio commands for one unit. Call creates the SpvAudio object on first use, starts it
 * when it is not running, and dials a SIP address built from the unit's connection data. Every
 * command and every audio state change ends in UpdateCommands. UpdateCommands works out the three
 * enable flags from the unit and the audio state, and each flag raises its own change event.
 * Setting Unit to another unit hangs up any live call first. Dispose unhooks the audio object,
 * stops it and releases it.
 */
using System;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Security;
using Supervisor.Tools.Audio;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Audio commands of the live section: call the sound server of the unit (SIP, through SpvAudio and linphonec),
	/// hang up, and switch the microphone on and off.
	/// </summary>
	[FxClass(UIClass=true, Viewers=FxClassViewers.Fx, CommandImageSpacingWidth=30, CommandImageSpacingHeight=30, CommandImageWidth=28, CommandImageHeight=28, Translate=false)]
	public class SpvSoundControls : FxObject, IDisposable
	{
		private SpvAudio audio = null;
		private FxReference unit = null;
		private bool microphoneOn = false;

		public SpvSoundControls()
			:base()
		{
		}

		/// <summary>
		/// Unit whose sound server is called
		/// </summary>
		[FxProperty(NoDB = true, NoUI = true, ReferencedClass = typeof(SpvSingleUnit))]
		public FxReference Unit
		{
			get { return this.unit; }
			set
			{
				if (!Object.Equals(this.unit, value))
				{
					// Hangs up only when the audio object is in a state other than CallEnded or
					// Initialize, so a call to the old unit does not stay open.
					if (this.audio != null && this.audio.State != AudioState.CallEnded && this.audio.State != AudioState.Initialize)
					{
						HangUp();
					}
					this.unit = value;
					// CallEnabled depends on unit being set, so the flags are worked out again
					// after the swap.
					UpdateCommands();
				}
			}
		}

		#region Commands
		[FxCommand(ImageRow=0, Sites=FxCommandSites.Toolbars)]
		[FxAccessPermissions(FxAccessLevel.Execute, typeof(SpvRemoteAudioPermission))]
		public void Call()
		{
			// If there is no unit, or the full object is not a SpvSingleUnit, the command does
			// nothing.
			SpvSingleUnit singleUnit = (this.unit != null) ? this.unit.GetFullObject() as SpvSingleUnit : null;
			if (singleUnit == null)
				return;
			// The audio object is created once and reused, so the state handler is attached only
			// one time.
			if (this.audio == null)
			{
				this.audio = new SpvAudio();
				this.audio.StateChanged += new EventHandler(this.audio_StateChanged);
			}
			// Starts the audio object again when it is not running (NoInitialize) or is closing.
			if (this.audio.State == AudioState.NoInitialize || this.audio.State == AudioState.Closing)
			{
				this.audio.RunAudioObject(null);
			}
			string address = singleUnit.ConnectionAddress.Split(':')[0];
			if (singleUnit.SoundSIPPort > 0)
				address += ":" + singleUnit.SoundSIPPort.ToString();
			this.audio.InitCall(singleUnit.GetConnectionUser(), singleUnit.GetRemotePassword(), "sip:" + singleUnit.GetConnectionUser() + "@" + address);
			UpdateCommands();
		}

		[FxCommand(ImageRow=1, Sites=FxCommandSites.Toolbars)]
		[FxAccessPermissions(FxAccessLevel.Execute, typeof(SpvRemoteAudioPermission))]
		public void HangUp()
		{
			if (this.audio != null)
			{
				this.audio.TerminateCall();
			}
			// Clearing the flag means the next Microphone command switches the microphone on.
			this.microphoneOn = false;
			UpdateCommands();
		}

		[FxCommand(ImageRow=2, Sites=FxCommandSites.Toolbars)]
		[FxAccessPermissions(FxAccessLevel.Execute, typeof(SpvRemoteAudioPermission))]
		public void Microphone()
		{
			if (this.audio == null)
				return;
			// Only the existence of the audio object is checked here. MicrophoneEnabled is the
			// flag that limits the command to the Connected state.
			this.microphoneOn = !this.microphoneOn;
			if (this.microphoneOn)
				this.audio.ActivateMicrophone();
			else
				this.audio.DisactivateMicrophone();
		}
		#endregion

		#region Commands state
		private bool callEnabled = false;
		[FxProperty(NoUI=true)]
		public bool CallEnabled
		{
			get { return this.callEnabled; }
			set
			{
				if (this.callEnabled != value)
				{
					this.callEnabled = value;
					if (this.CallEnabledChanged != null)
						this.CallEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CallEnabledChanged;

		private bool hangUpEnabled = false;
		[FxProperty(NoUI=true)]
		public bool HangUpEnabled
		{
			get { return this.hangUpEnabled; }
			set
			{
				if (this.hangUpEnabled != value)
				{
					this.hangUpEnabled = value;
					if (this.HangUpEnabledChanged != null)
						this.HangUpEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler HangUpEnabledChanged;

		private bool microphoneEnabled = false;
		[FxProperty(NoUI=true)]
		public bool MicrophoneEnabled
		{
			get { return this.microphoneEnabled; }
			set
			{
				if (this.microphoneEnabled != value)
				{
					this.microphoneEnabled = value;
					if (this.MicrophoneEnabledChanged != null)
						this.MicrophoneEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler MicrophoneEnabledChanged;

		private void audio_StateChanged(object sender, EventArgs e)
		{
			// StateChanged can come from another thread, so the handler posts itself to the Fx
			// thread and the flags and events change only there.
			if (!FxFramework.Framework.IsFxThread)
			{
				FxFramework.Framework.BeginInvoke(new EventHandler(this.audio_StateChanged), new object[] { sender, e });
				return;
			}
			UpdateCommands();
		}

		private void UpdateCommands()
		{
			// While the state is Calling, Call is off and HangUp is on. Microphone turns on only
			// once the state is Connected.
			bool inCall = this.audio != null && (this.audio.State == AudioState.Calling || this.audio.State == AudioState.Connected);
			CallEnabled = this.unit != null && !inCall;
			HangUpEnabled = inCall;
			MicrophoneEnabled = this.audio != null && this.audio.State == AudioState.Connected;
		}
		#endregion

		public void Dispose()
		{
			if (this.audio != null)
			{
				// Unhooking first means state changes raised while the audio object stops no
				// longer reach this instance.
				this.audio.StateChanged -= new EventHandler(this.audio_StateChanged);
				this.audio.StopAudioObject();
				this.audio.Dispose();
				this.audio = null;
			}
		}
	}
}
