/*
 * Gathers the identity, miscellaneous and advanced settings objects into one configuration screen
 * with save and show/hide-advanced commands. Dirty changes on this object or on any of the three
 * children reach Objects_DirtyChanged, which enables the save command while anything is unsaved.
 * Each object keeps its own halt flags, and this class combines them. On save it can then warn
 * that the client or server must restart and close the viewers. Saving validates port ranges
 * first, then hands the actual write to whatever subscribes to SaveLocalConfigurationClicked.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Supervisor.Events;

namespace CymeNix.Supervisor
{
	[FxClass(
		Viewers = FxClassViewers.CommandBar,
		CommandDock = DockStyle.Bottom)]
	[FxAccessPermissions(
		FxAccessLevel.All,
		typeof(FxApplicationConfigurationPermission))]
	[FxAccessPermissions(
		FxAccessLevel.Execute)]
	public class SpvPersistent : FxObject
	{
		private SpvIdentityPersistent identitySettings;
		private SpvMiscellaneousPersistent miscellaneousSettings;
		private SpvAdvancedPersistent advancedSettings;
		public SpvPersistent()
		{
			// The children are created before the handler subscriptions below, and those
			// subscriptions attach only to these three instances. An object assigned later through
			// the setters is not subscribed.
			this.IdentitySettings = new SpvIdentityPersistent();
			this.MiscellaneousSettings = new SpvMiscellaneousPersistent();
			this.AdvancedSettings = new SpvAdvancedPersistent();
			this.DirtyChanged += new EventHandler(this.Objects_DirtyChanged);
			this.identitySettings.DirtyChanged += new EventHandler(this.Objects_DirtyChanged);
			this.miscellaneousSettings.DirtyChanged += new EventHandler(this.Objects_DirtyChanged);
			this.advancedSettings.DirtyChanged += new EventHandler(this.Objects_DirtyChanged);
			// The halt setters write every flag, so these calls clear the children's flags as well
			// as this object's.
			this.ClientHaltRequired = false;
			this.ServerHaltRequired = false;
			this.DiscardChanges();
			// Set after DiscardChanges so the save command starts disabled.
			this.SaveLocalConfigurationEnabled = false;
			this.AdvancedSettingsVisible = false;
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.Object)]
		public SpvIdentityPersistent IdentitySettings
		{
			get
			{
				return this.identitySettings;
			}
			set
			{
				if (this.identitySettings != value)
				{
					this.identitySettings = value;
				}
			}
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.Object)]
		public SpvMiscellaneousPersistent MiscellaneousSettings
		{
			get
			{
				return this.miscellaneousSettings;
			}
			set
			{
				if (this.miscellaneousSettings != value)
				{
					this.miscellaneousSettings = value;
				}
			}
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.Object)]
		public SpvAdvancedPersistent AdvancedSettings
		{
			get
			{
				return this.advancedSettings;
			}
			set
			{
				if (this.advancedSettings != value)
				{
					this.advancedSettings = value;
				}
			}
		}

		#region AdvancedSettingsVisible

		private bool advancedSettingsVisible;
		public bool AdvancedSettingsVisible
		{
			get
			{
				return this.advancedSettingsVisible;
			}
			set
			{
				this.advancedSettingsVisible = value;
				if (this.AdvancedSettingsVisibleChanged != null)
				{
					this.AdvancedSettingsVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler AdvancedSettingsVisibleChanged;
		#endregion

		#region ShowHideAdvancedSettings

		/// <summary>
		/// Holds a resource key, not display text; the getter translates it on every read.
		/// </summary>
		private string showHideAdvancedSettingsCaption = "!strMethodSpvPersistentShowAdvancedSettingsCaption";
		[FxCommand(
			LayoutAtEnd = true)]
		public void ShowHideAdvancedSettings()
		{
			if (this.AdvancedSettingsVisible)
			{
				this.AdvancedSettingsVisible = false;
				this.ShowHideAdvancedSettingsCaption = "!strMethodSpvPersistentShowAdvancedSettingsCaption";
			}
			else
			{
				// Opening the advanced panel always turns ServerPortEnabled off first.
				this.AdvancedSettings.ServerPortEnabled = false;
				this.AdvancedSettingsVisible = true;
				this.ShowHideAdvancedSettingsCaption = "!strMethodSpvPersistentHideAdvancedSettingsCaption";
			}
		}
		public string ShowHideAdvancedSettingsCaption
		{
			get
			{
				return FxFramework.Framework.Translator.GetLocalizedString(this.showHideAdvancedSettingsCaption);
			}
			set
			{
				if (this.showHideAdvancedSettingsCaption != value)
				{
					this.showHideAdvancedSettingsCaption = value;
					if (this.ShowHideAdvancedSettingsCaptionChanged != null)
					{
						this.ShowHideAdvancedSettingsCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler ShowHideAdvancedSettingsCaptionChanged;
		#endregion

		#region ClientHaltRequired

		private bool clientHaltRequired;
		[FxProperty(
		NoDB = true,
		NoUI = true)]
		public bool ClientHaltRequired
		{
			get
			{
				// True if this object or any of the three children asked for a client restart.
				return this.clientHaltRequired || this.identitySettings.clientHaltRequired
						|| this.advancedSettings.clientHaltRequired || this.miscellaneousSettings.clientHaltRequired;
			}
			set
			{
				// Writing any value pushes it to all four flags, so setting false also clears
				// requests made by the children.
				if (this.clientHaltRequired != value || this.identitySettings.clientHaltRequired != value
					|| this.advancedSettings.clientHaltRequired != value || this.miscellaneousSettings.clientHaltRequired != value)
				{
					this.clientHaltRequired = value;
					this.identitySettings.clientHaltRequired = value;
					this.advancedSettings.clientHaltRequired = value;
					this.miscellaneousSettings.clientHaltRequired = value;
				}
			}
		}
		#endregion

		#region ServerHaltRequired

		private bool serverHaltRequired;
		[FxProperty(
		NoDB = true,
		NoUI = true)]
		public bool ServerHaltRequired
		{
			get
			{
				// The miscellaneous settings take no part in this flag. For example, a language
				// change on the server machine sets identitySettings.serverHaltRequired, which
				// makes this true.
				return this.serverHaltRequired || this.advancedSettings.serverHaltRequired || this.identitySettings.serverHaltRequired;
			}
			set
			{
				if (this.serverHaltRequired != value || this.advancedSettings.serverHaltRequired != value || this.identitySettings.serverHaltRequired != value)
				{
					this.serverHaltRequired = value;
					this.advancedSettings.serverHaltRequired = value;
					this.identitySettings.serverHaltRequired = value;
				}
			}
		}
		#endregion

		#region SaveLocalConfiguration
		
		[FxCommand(
			LayoutAtEnd = true)]
		public bool SaveLocalConfiguration()
		{
			// Validation runs without throwing; a failure is shown in a message box and the method
			// returns false.
			FxException invalidException = this.Validate(false);
			if (invalidException == null)
			{
				try
				{
					// With no subscriber, nothing is saved and no message appears, yet the method
					// still returns true when validation passed.
					if (this.SaveLocalConfigurationClicked != null)
					{
						bool raiseExitCommand = false;
						// Both warnings can appear, the server one first, and either one marks the
						// client for restart.
						if (this.ServerHaltRequired)
						{
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextSpvHaltServer", "!strMessageBoxTitleSpvHalt", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
							FxFramework.Client.MustRestartClient = true;
							raiseExitCommand = true;
						}
						if (this.ClientHaltRequired)
						{
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextSpvHaltClient", "!strMessageBoxTitleSpvHalt", MessageBoxIcon.Information, MessageBoxButtons.OK, 0);
							FxFramework.Client.MustRestartClient = true;
							raiseExitCommand = true;
						}
						// The subscriber does the actual write. Only after it returns are the
						// dirty values discarded, the command disabled and a settings-changed
						// event saved.
						this.SaveLocalConfigurationClicked(this, EventArgs.Empty);
						this.ResetDirtyValues();
						this.SaveLocalConfigurationEnabled = false;
						SpvLocalSettingsChangedEvent evnt = new SpvLocalSettingsChangedEvent();
						evnt.Save();
						// Viewers close only after the event is saved, so a required restart
						// follows a completed save.
						if (raiseExitCommand)
						{
							this.CloseViewers();
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure from the handler or from the event save lands here. The return
					// value still reports only validation, so it is true.
					FxFramework.Client.ApplicationMessages.ShowMessageBox(ex.Message, ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
				}
			}
			else
			{
				FxFramework.Client.ApplicationMessages.ShowMessageBox(invalidException.Message, invalidException.InnerException, "!strMessageBoxTitleValidationError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
			}
			return (invalidException == null);
		}
		public event EventHandler SaveLocalConfigurationClicked;

		#region SaveLocalConfigurationEnabled

		private bool saveLocalConfigurationEnabled;
		public bool SaveLocalConfigurationEnabled
		{
			get
			{
				return this.saveLocalConfigurationEnabled;
			}
			set
			{
				this.saveLocalConfigurationEnabled = value;
				if (this.SaveLocalConfigurationEnabledChanged != null)
				{
					this.SaveLocalConfigurationEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler SaveLocalConfigurationEnabledChanged;
		#endregion

		#endregion

		#region Support methods

		public bool IsDirty()
		{
			// Combines this object's flag with those of the three children, since each one tracks
			// its own dirty state.
			return this.Dirty || this.identitySettings.Dirty || this.advancedSettings.Dirty || this.miscellaneousSettings.Dirty;
		}

		public void ResetDirtyValues()
		{
			this.DiscardChanges();
			this.identitySettings.DiscardChanges();
			this.advancedSettings.DiscardChanges();
			this.miscellaneousSettings.DiscardChanges();
		}

		public override FxException Validate(bool throwException)
		{
			// The port checks run only if the base validation passes.
			FxException exception = base.Validate(throwException);
			if (exception == null)
			{
				// Each failing check overwrites the previous exception, so the last one wins. With
				// VAVPort 0 and AudioSIPPort 5000, the SIP error is returned.
				if (this.miscellaneousSettings.VAVPort < 1 || this.miscellaneousSettings.VAVPort > 65535)
				{
					exception = new FxException("!strExceptionVAVPortNotValid");
				}
				// The accepted ranges are inclusive: RTP 7078 to 8078, SIP 5060 to 6060, VAV 1 to
				// 65535.
				if (this.miscellaneousSettings.AudioRTPPort < 7078 || this.miscellaneousSettings.AudioRTPPort > 8078)
				{
					exception = new FxException("!strExceptionSoundRTPPortNotValid");
				}
				if (this.miscellaneousSettings.AudioSIPPort < 5060 || this.miscellaneousSettings.AudioSIPPort > 6060)
				{
					exception = new FxException("!strExceptionSoundSIPPortNotValid");
				}
				if (throwException && exception != null)
				{
					throw (exception);
				}
			}
			return exception;
		}
		#endregion

		#region Event's handlers

		private void Objects_DirtyChanged(object sender, EventArgs e)
		{
			// Recomputes from all four objects rather than from the sender, so one object becoming
			// clean leaves the command enabled while another is still dirty.
			this.SaveLocalConfigurationEnabled = this.IsDirty();
		}
		#endregion
	}
}
