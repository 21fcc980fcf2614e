/*
 * Acts as the supervisor's root screen object: it builds the unit selection tree, owns at most one
 * live connection to a unit, and creates the live, recorded, event, monitor and patrol sections
 * lazily as the user switches to them. A unit connection runs in two halves. Connect,
 * ConnectWebPage or ConfConnectEnded start an asynchronous connect, and the callbacks move back
 * onto the framework thread before they store the connection, attach its events and push state
 * changes through connection_ConnectionStateChanged. RecoverNormalState is the common path back to
 * the idle, unlocked, unit-selection view. The status-bar commands (connect, database alert, VAV
 * alert and sound, upgrades, news, local time, messages) each keep a state, caption and visibility
 * with a matching changed event. The constructor subscribes to framework and client events and
 * starts timers, and Dispose undoes those subscriptions and disposes the sections and timers.
 */
namespace CymeNix.Supervisor.Objects
{
	using System;
	using System.Diagnostics;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;

	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Configuration;
	using System.Drawing;
	using System.IO;
	using System.Resources;
	using System.Runtime.Serialization;
	using System.Globalization;
	using System.Threading;

	using CymeNix.Framework;
	using CymeNix.Framework.UI;
	using CymeNix.Framework.Reflection;
	using CymeNix.Framework.WinUI;
	using CymeNix.Framework.Security;
	using CymeNix.Framework.Traces;
	using CymeNix.Framework.Database;

	using CymeNix.Framework.Objects;
	using CymeNix.Framework.Events;
	using CymeNix.Supervisor.UI;
	using CymeNix.Supervisor.Patrol;
	using CymeNix.Supervisor.Security;
	using CymeNix.Supervisor.Events;
	using CymeNix.Supervisor.Script;

	using Timer = System.Windows.Forms.Timer;

	/// <summary>
	/// Opens as a tabbed form of 1024 by 768 with 30-pixel command images on a 32-pixel grid. The
	/// palette states tie the command palette to the connect-to-database and connected states.
	/// </summary>
	[FxClass(TabAppearance = TabAppearance.Buttons, 
				ShowAboutBox = true, 
				Viewers = FxClassViewers.Tabbed | FxClassViewers.FormWithTabPages | FxClassViewers.FormWithTitleBar, 
				MainTab = false,
				CommandImageSpacingWidth = 32,
				CommandImageSpacingHeight = 32,
				CommandImageWidth = 30,
				CommandImageHeight = 30,
				FormWidth = 1024,
				FormHeight = 768, PaletteStates= (int)(FxPaletteStates.ConnectToDb | FxPaletteStates.Connected), ShowControlBox = 1)]
	public class SpvRoot : FxObject, IDisposable, IFormToolBarButton
	{
		#region CONSTANTS
		/// <summary>
		/// Section names are compared against SelectedSection and passed to SetSectionState. They
		/// must match the Section values of the properties they control, such as the PatrolTraces
		/// attribute that uses the patrol name.
		/// </summary>
		const string liveSectionName = "!strPropertySpvRootLiveSectionLabel";
		const string recordedSectionName = "!strPropertySpvRootRecordedSectionLabel";
		const string eventSectionName = "!strPropertySpvRootEventSelectionLabel";
		const string unitNeutralSectionName = "!strPropertySpvRootUriConfigurationLabel";
		const string unitSelectionSectionName = "!strPropertySpvRootUnitSelectionLabel";
		const string monitorsSelectionSectionName = "!strPropertySpvRootMonitorsSelectionLabel";
		const string patrolSectionName = "!strPropertySpvRootPatrolSectionLabel";
		#endregion CONSTANTS
		#region CONSTRUCTORS
		/// <summary>
		/// Deserialization path. It only hands the info to AfterSerializeConstructor, so none of
		/// the timers, event subscriptions or sections that the parameterless constructor sets up
		/// exist on an instance built this way.
		/// </summary>
		public SpvRoot(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			AfterSerializeConstructor (info, typeof(SpvRoot));
		}

		public SpvRoot()
		{
			// Reads the limits from the application settings and falls back to 100000 events and
			// 5000 when a key is missing or unparsable. MinFreeSize is later compared with
			// FreeDisk divided by 1024*1024, so 5000 means 5000 megabytes of free disk.
			MaxEventsNumber = FxStringOperation.ConvertStringToInt(ConfigurationManager.AppSettings["MaxEventsNumber"], 100000);				
			MinFreeSize = FxStringOperation.ConvertObjectToulong(ConfigurationManager.AppSettings["MinFreeSize"], 5000);
			// A configured value of zero or less would flag every database as over the limit, so
			// it is replaced by the 100000 default.
			if (MaxEventsNumber <= 0)
				MaxEventsNumber = 100000;
			// A diagnostics BooleanSwitch read from the application configuration. When it is
			// enabled, the client preloads its collections into its cache before the sections
			// below query them.
			if (new BooleanSwitch("LoadCollectionsInCache", null).Enabled)
				((SpvClient)FxFramework.Framework).LoadCollectionsInCache();
			// Polls every 5 seconds whether the idle disconnection time has passed. It stays
			// disabled until a connection reaches the Connected state and a positive
			// DisconnectionTimeOut is configured (see MakeConfigActions and
			// connection_ConnectionStateChanged).
			disconnectionTimeOutTimer = new Timer();
			disconnectionTimeOutTimer.Tick += new EventHandler(disconnectionTimeOut_Tick);
			disconnectionTimeOutTimer.Interval = 5000;
			disconnectionTimeOutTimer.Enabled = false;
			// With a demo license the session is limited to one hour. The interval comes to
			// 3,600,000 ms, and closingAppTimeOutTimer_Tick then closes every viewer form.
			if (FxFramework.Framework.DemoLicense)
			{
				closingAppTimeOutTimer = new Timer();
				closingAppTimeOutTimer.Tick += new EventHandler(closingAppTimeOutTimer_Tick);
				closingAppTimeOutTimer.Interval = (int) TimeSpan.FromHours(1).TotalMilliseconds;
				closingAppTimeOutTimer.Start();
			}
			SelectedSectionChanged +=new EventHandler(this_SelectedSectionChanged);
			FxFramework.Framework.InformationPassed += new FxInformationPassedEventHandler(Framework_InformationPassed);
			// Evaluated before the first event count exists, so eventsNumber is still 0 here. Only
			// the database-size and free-disk parts of the alert can trigger at this point, and
			// checkUnitsTimer_Tick further down re-evaluates it with the real count.
			RefreshDatabaseSizeAlert();
			FxFramework.Client.DatabaseInformationChanged += new EventHandler(Framework_DatabaseInformationChanged);
			FxFramework.Client.VAVProcessPendingChanged += new EventHandler(Client_VAVProcessPendingChanged);
			FxFramework.Client.HaveCriticalVersionChanged += new EventHandler(Client_HaveCriticalVersionChanged);
			FxFramework.Client.EventListMustBeRefreshed += new EventHandler(Client_EventListMustBeRefreshed);
			FxFramework.Client.UpdateVersionListChanged += new EventHandler(Client_UpdateVersionListChanged);
			FxFramework.Client.SetUploadInfoChanged += new FxUploadInfoEventHandler(Client_SetUploadInfoChanged);
			FxFramework.Client.MonitorVAVStateChanged += new EventHandler(Client_MonitorVAVStateChanged);
			FxFramework.Client.SendRequestResultArrived += new FxFramework.FxRequestResultEventHandler(SendRequestResultArrived);

			FxFramework.Client.NewsUnreadedChanged += new EventHandler(Client_NewsUnreadedChanged);

			// Command palette shown at the bottom of the form through StatusBar. Its alternate
			// palette is switched on in VAVQuickAccessState when unprocessed VAVs are pending.
			statusBar = new FxCommandPalette(this);
			statusBar.UseAlternateCommandPalette = false;

			// Tree node that lists units whose DownloadVideo is anything other than NoDownload,
			// that is units with a video download queued. It is passed as the last node of
			// UnitSelection.
			pendingVideoDownload = new FxCollection(typeof(SpvSingleUnit), typeof(SpvVirtualUnit));
			pendingVideoDownload.Name = "!strAutofilterPendingVideoDownload";
			pendingVideoDownload.AddCondition("DownloadVideo", FxOperator.Different, SpvDownloadVideoState.NoDownload);

			// Each FxCollection is one node of the unit tree, grouped by the listed properties.
			// For example, the by-address node nests units under Country, then Region, City and
			// ZipCode. Collections built on SpvSingleUnit or SpvPatrol still present
			// SpvVirtualUnit rows.
			UnitSelection = new FxHighTreeSelectionSection(typeof(SpvVirtualUnit), null, true, typeof(SpvVirtualUnit),
				new FxCollection(typeof(SpvVirtualUnit), "!strClassSpvVirtualUnitCollectionName", new string[] { "Type" }, typeof(SpvVirtualUnit)),
				new FxCollection(typeof(SpvVirtualUnit), "!strAutofilterUnitsByAddress", new string[] { "Country", "Region", "City", "ZipCode" }, typeof(SpvVirtualUnit)),
				new FxCollection(typeof(SpvVirtualUnit), "!strAutofilterUnitsByClient", new string[] { "Client", "Country", "Region", "City", "ZipCode" }, typeof(SpvVirtualUnit)),
				new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByState", new string[] { "StateText", "UnitDetailState" }, typeof(SpvVirtualUnit)),
				new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByModel", new string[] { "Model" }, typeof(SpvVirtualUnit)),
				new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByUnitVersion", new string[] { "UnitVersionStr" }, typeof(SpvVirtualUnit)),
				new FxCollection(typeof(Patrol.SpvPatrol), "!strAutofilterUnitsByUnitPatrol", new string[] { "Patrol" }, typeof(SpvVirtualUnit)),
				new FxCollection(typeof(SpvSingleUnit), "!strAutofilterUnitsByUnitVersionState", new string[] { "StateUnitVersion" }, typeof(SpvVirtualUnit)),
				pendingVideoDownload);
			
			// TypesShowed is an array, so it is copied into an ArrayList to drop SpvVirtualUnit
			// and written back. The tree then shows only the more specific unit types as nodes.
			ArrayList typesShowed = new ArrayList(UnitSelection.Selector.FilterEditorAndNodeSelector.Tree.TypesShowed);
			typesShowed.Remove(typeof(SpvVirtualUnit));
			UnitSelection.Selector.FilterEditorAndNodeSelector.Tree.TypesShowed = (Type[])typesShowed.ToArray(typeof(Type));

			// Calls the handler once by hand so that selectedUnits, ConnectEnabled and UnitCaption
			// start in step with whatever the selector already has selected.
			UnitSelection.Selector.SelectionChanged += new EventHandler(UnitSelection_SelectionChanged);
			UnitSelection_SelectionChanged(UnitSelection, EventArgs.Empty);

			// Live, recorded and unit-neutral sections are only meaningful while connected.
			// connection_ConnectionStateChanged and OpenIEInfoCompleted make them browsable again.
			SetSectionState(liveSectionName, FxObjectSectionStates.Hidden);
			SetSectionState(recordedSectionName, FxObjectSectionStates.Hidden);
			SetSectionState(unitNeutralSectionName, FxObjectSectionStates.Hidden);

			localConfigurationSection = new SpvPersistent();
			localConfigurationSection.SaveLocalConfigurationClicked += new EventHandler(localConfigurationSection_SaveLocalConfigurationClicked);
			localConfigurationSection.MiscellaneousSettings.FreewareModeChanged += new EventHandler(MiscellaneousSettings_FreewareModeChanged);
			// Order matters here. The section must exist before these calls, because each one
			// writes into it. GetConfigurationProperties copies client and server values in, and
			// MakeConfigActions applies them. The dirty and halt flags are then cleared so that
			// loading values does not look like unsaved user edits.
			Framework_DatabaseInformationChanged(this, EventArgs.Empty);
			GetConfigurationProperties();
			MakeConfigActions();
			localConfigurationSection.ResetDirtyValues();
			localConfigurationSection.ClientHaltRequired = false;
			localConfigurationSection.ServerHaltRequired = false;
			localConfigurationSection.SaveLocalConfigurationEnabled = false;
			try
			{
				// ViewOrder lazily loads the current security group's saved column layout into the
				// viewOrder field, which the next lines read directly. An empty UnitColumns string
				// splits into a single empty element, and the check on newColumns[0] skips that
				// case. Any parse or layout error is swallowed and the default column layout stays
				// in place.
				if (ViewOrder != null)
				{
					if (viewOrder.UnitColumns != null)
					{
						IFxMatrix matrix = UnitSelection.Selector.Collection;
						string[] newColumns = viewOrder.UnitColumns.Split(',');
						if ((newColumns.Length > 0) && (newColumns[0] != ""))
						{
							for (int i = 0; i < newColumns.Length; i++)
							{
								matrix.ColumnOrder.Add(Convert.ToInt32(newColumns[i]));
							}
						}
						matrix.SortIsAscending = viewOrder.OrderIsAscending;
						matrix.SortColumnIndex = viewOrder.UnitColumnIndex;
					}
				}
			}
			catch { }
			
			// Status-bar text messages are queued in messageList and shown one by one by
			// dispachMessages (see ShowMessage and dispachMessages_Tick).
			messageList = new ArrayList();
			dispachMessages = new Timer();
			dispachMessages.Tick += new EventHandler(dispachMessages_Tick);
			// The sound file path is built from the executable's folder and VAV_FILE, so the VAV
			// alarm sound is looked up next to the program rather than in the current directory.
			player= new System.Media.SoundPlayer(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), VAV_FILE));
			// Restores the persisted mute: VAVSoundOff maps to state 2. Otherwise vavSoundState
			// still holds its default 0 at this point, so the first branch runs and only stops the
			// player.
			if (((SpvClient)FxFramework.Framework).VAVSoundOff)
				VAVSoundState = 2;
			else
			{
				if (VAVSoundState == 0 && player != null)
				{
					player.Stop();
				}
				else
				{
					VAVSoundState = 0;
				}
			}
			// Listens for inserted VAV events and then seeds the quick-access, news and upgrade
			// indicators from the client's current flags, so the status bar is right before any
			// change event arrives.
			StartListeningToVAVEventAddedEvents();
			VAVQuickAccessState = FxFramework.Client.VAVProcessPending ? 1 : 0;
			FxFramework.Client.CheckNewsUnreaded();
			NewsState = FxFramework.Client.NewsUnreaded ? 1 : 0;
			UpgradeState = FxFramework.Client.HaveCriticalVersion ? 1 : 0;

			// Event-tree node for VAV events with images whose State is 0. VAVQuickAccess selects
			// this node, and it is added to the event section when that section is first built.
			noProcessVavCollection = new FxCollection(typeof(SpvUnitEvent));
			noProcessVavCollection.Name = "!strClassSpvVavEventNoProcessedMessage";
			noProcessVavCollection.AddCondition("Type", FxOperator.Equals, typeof(SpvVAVEventWithImages));
			noProcessVavCollection.AddCondition("State", FxOperator.Equals, 0);

			// Any database update of FxGlobalSettings calls ConfigurationUpdated, which reloads
			// the server-wide settings into the local configuration section. Dispose removes this
			// listener with the same filter instance.
			configuration = new FxFilter(typeof(FxGlobalSettings));
			FxFramework.Framework.AddEventListener (FxDBOperation.Update, configuration , ConfigurationUpdated, null);

			// Recounts unit events every 2 hours (2 * 3600 * 1000 = 7,200,000 ms). The direct call
			// fills eventsNumber now. The timer itself is only started in PrepareForView.
			checkUnitsTimer = new Timer();
			checkUnitsTimer.Tick += new EventHandler(checkUnitsTimer_Tick);
			checkUnitsTimer.Interval = 2 * 3600 * 1000;
			checkUnitsTimer_Tick (this, EventArgs.Empty);

			// The first direct tick sets the clock caption and sets the interval to the time left
			// until the next whole minute, so later ticks land on minute boundaries.
			updateLocalTimer = new Timer();
			updateLocalTimer.Tick += new EventHandler(updateLocalTimer_Tick);
			updateLocalTimer.Enabled = true;
			updateLocalTimer_Tick (this, EventArgs.Empty);

			// Start-up warnings use the values just computed. For example, 120000 events against
			// the default 100000 limit shows the events-number warning, and 3000 MB free against a
			// 5000 MB minimum shows the free-disk warning.
			if (eventsNumber > MaxEventsNumber)
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxMessageEventsNumberWarning", null, "!strMessageBoxTitleEventsNumberWarning", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
			if (FxFramework.Client.DatabaseInformation.FreeDisk / (1024 * 1024) < MinFreeSize)
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxMessageFreeDiskWarning", null, "!strMessageBoxTitleFreeDiskWarning", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
			((SpvClient)FxFramework.Client).RootObjectCreated();
		}

		/// <summary>
		/// Follows the same halt pattern as the save handler. The required halts are moved from the
		/// section into mustHaltClient and mustHaltServer and cleared on the section, so a later
		/// check does not see them again. A 3-second timer is created once and restarted on each
		/// request, and forceAppClosingTimer_Tick then acts on the flags.
		/// </summary>
		void MiscellaneousSettings_FreewareModeChanged(object sender, EventArgs e)
		{
			if (LocalConfigurationSection.ClientHaltRequired ||
				LocalConfigurationSection.ServerHaltRequired)
			{
				mustHaltClient = LocalConfigurationSection.ClientHaltRequired;
				mustHaltServer = LocalConfigurationSection.ServerHaltRequired;
				LocalConfigurationSection.ClientHaltRequired = false;
				LocalConfigurationSection.ServerHaltRequired = false;
				if (forceAppClosingTimer == null)
				{
					forceAppClosingTimer = new Timer();
					forceAppClosingTimer.Tick += new EventHandler(forceAppClosingTimer_Tick);
					forceAppClosingTimer.Interval = 3000;
				}
				forceAppClosingTimer.Start();
			}
		}
		#endregion CONSTRUCTORS
		#region PUBLIC PROPERTIES
		[FxProperty(NoUI = true)]
		public bool IsDisposed
		{
			get
			{
				return this.isDisposed;
			}
		}
		#endregion

		#region PUBLIC METHODS
		public void Dispose()
		{
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			// The isDisposed flag makes a second Dispose call a no-op. Teardown roughly reverses
			// the constructor: framework listeners, sound, browser, selection, sections, timers,
			// and finally the client event subscriptions.
			if (disposing && !IsDisposed)
			{
				this.isDisposed = true;
				
				FxFramework.Framework.RemoveEventListener(FxDBOperation.Update, configuration, ConfigurationUpdated, null);
				
				if (player != null)
				{
					player.Stop();
					player.Dispose();
				}
				StopListeningToVAVEventAddedEvents();
				
				SelectedSectionChanged -= this_SelectedSectionChanged;
				localConfigurationSection.SaveLocalConfigurationClicked -= localConfigurationSection_SaveLocalConfigurationClicked;
				if (localConfigurationSection.AdvancedSettings.DatabaseSettings != null)
					localConfigurationSection.AdvancedSettings.DatabaseSettings.Dispose();
				if (iexplorer != null)
					CleanUpBrowser();

				// Removing with a new delegate works because delegates compare equal when target
				// and method match. ClearSelection then detaches the RecordUpdated handlers from
				// every still-selected unit before the selection section is disposed.
				this.unitSelection.Selector.SelectionChanged -= new EventHandler(UnitSelection_SelectionChanged);
				ClearSelection();

				if (UnitSelection != null)
				{
					UnitSelection.Dispose();
					UnitSelection = null;
				}
				if (LiveSection != null)
				{
					// Each section is disposed inside its own try block, so an exception from one
					// section does not stop the remaining sections and timers from being released.
					try
					{
						LiveSection.Dispose();
					}
					catch { }
					LiveSection = null;
				}
				if (RecordedSection != null)
				{
					try
					{
						RecordedSection.Dispose();
					}
					catch { }
					RecordedSection = null;
				}
				if (EventSelection != null)
				{
					try
					{
						EventSelection.Dispose();
					}
					catch { }
					EventSelection = null;
				}
				if (MonitorsSelection != null)
				{
					try
					{
						MonitorsSelection.Dispose();
					}
					catch { }
					MonitorsSelection = null;
				}
				if (PatrolSection != null)
				{
					try
					{
						PatrolSection.Dispose();
					}
					catch { }
					PatrolSection = null;
				}
				if (patrolTraces != null)
				{
					patrolTraces.PatrolTraces = null;
				}
				if (testScript != null)
				{
					testScript.Close();
					testScript = null;
				}
				// Every timer has its Tick handler removed before Dispose, so a tick already
				// queued on the message loop cannot call back into this disposed object.
				if (vavSelectedTimer != null)
				{
					vavSelectedTimer.Tick -= new EventHandler(vavSelectedTimer_Tick);
					vavSelectedTimer.Dispose();
					vavSelectedTimer = null;
				}
				if (disconnectionTimeOutTimer != null)
				{
					disconnectionTimeOutTimer.Tick -= new EventHandler(disconnectionTimeOut_Tick);
					disconnectionTimeOutTimer.Dispose();
					disconnectionTimeOutTimer = null;
				}
				if (closingAppTimeOutTimer != null)
				{
					closingAppTimeOutTimer.Tick -= new EventHandler(closingAppTimeOutTimer_Tick);
					closingAppTimeOutTimer.Dispose();
					closingAppTimeOutTimer = null;
				}
				if (forceAppClosingTimer != null)
				{
					forceAppClosingTimer.Tick -= new EventHandler(forceAppClosingTimer_Tick);
					forceAppClosingTimer.Dispose();
					forceAppClosingTimer = null;
				}
				if (checkUnitsTimer != null)
				{
					checkUnitsTimer.Tick -= new EventHandler(checkUnitsTimer_Tick);
					checkUnitsTimer.Dispose();
					checkUnitsTimer = null;
				}
				if (updateLocalTimer != null)
				{
					updateLocalTimer.Tick -= new EventHandler(updateLocalTimer_Tick);
					updateLocalTimer.Dispose();
					updateLocalTimer = null;
				}
				FxFramework.Framework.InformationPassed -= new FxInformationPassedEventHandler(Framework_InformationPassed);
				FxFramework.Client.DatabaseInformationChanged -= new EventHandler(Framework_DatabaseInformationChanged);
				FxFramework.Client.VAVProcessPendingChanged -= new EventHandler(Client_VAVProcessPendingChanged);
				FxFramework.Client.HaveCriticalVersionChanged -= new EventHandler(Client_HaveCriticalVersionChanged);
				FxFramework.Client.EventListMustBeRefreshed -= new EventHandler(Client_EventListMustBeRefreshed);
				FxFramework.Client.UpdateVersionListChanged -= new EventHandler(Client_UpdateVersionListChanged);
				FxFramework.Client.SetUploadInfoChanged -= new FxUploadInfoEventHandler(Client_SetUploadInfoChanged);
				FxFramework.Client.MonitorVAVStateChanged -= new EventHandler(Client_MonitorVAVStateChanged);
				FxFramework.Client.SendRequestResultArrived -= new FxFramework.FxRequestResultEventHandler(SendRequestResultArrived);

				FxFramework.Client.NewsUnreadedChanged -= new EventHandler(Client_NewsUnreadedChanged);

				dispachMessages.Tick -= new EventHandler(dispachMessages_Tick);
				GC.SuppressFinalize(this);
			}
		}
		/// <summary>
		/// The finalizer passes false, and Dispose(bool) only does work when disposing is true.
		/// Finalization therefore releases nothing; cleanup depends on an explicit Dispose call.
		/// </summary>
		~SpvRoot()
		{
			Dispose(false);
		}

		/// <summary>
		/// Fires once after the demo hour. It stops itself first, so the modal message box cannot
		/// let a second tick run, then closes all viewer forms.
		/// </summary>
		private void closingAppTimeOutTimer_Tick(object sender, EventArgs e)
		{
			closingAppTimeOutTimer.Stop();
			ShowMessageBox("!strMessageBoxTextClosingAppTimeout", "!strMessageBoxTitleDemoLicense", MessageBoxIcon.Exclamation, MessageBoxButtons.OK, 0);
			this.CloseWindowForms();
		}

		/// <summary>
		/// Viewers holds controls. Each control's containing form is cast to FxForm and
		/// force-closed through its toolbar controls, which closes the windows without the normal
		/// close prompts of QueryBeforeClose.
		/// </summary>
		public void CloseWindowForms()
		{
			if (Viewers != null)
			{
				foreach (Control c in Viewers)
				{
					Form viewer = c.FindForm();
					((FxForm)viewer).FxFormToolBarControls.ForceClose();
				}
			}
		}

		/// <summary>
		/// One-shot, 3 seconds after a configuration save or freeware-mode change that needs a
		/// halt. In Local mode the windows just close. In Remote mode a server halt stops the
		/// service through the session, and the windows close only when the client alone must halt.
		/// For example, client and server both requested gives HaltService with no window close.
		/// Both flags are cleared afterwards.
		/// </summary>
		private void forceAppClosingTimer_Tick(object sender, EventArgs e)
		{
			forceAppClosingTimer.Stop();
			if (mustHaltClient || mustHaltServer)
			{
				if (FxFramework.Client.ExecutionMode == FxExecutionModes.Local)
				{
					CloseWindowForms();
				}
				else
				{
					if (mustHaltServer)
						FxFramework.Framework.FrameworkSession.HaltService();
					if (mustHaltClient && !mustHaltServer)
						this.CloseWindowForms();
				}
			}
			mustHaltClient = false;
			mustHaltServer = false;
		}

		/// <summary>
		/// Runs for both user and programmatic closes. A dialogResult of OK uses the logout prompt
		/// texts and any other value uses the close texts; e.Cancel keeps the form open. A user
		/// close offers to save dirty configuration and asks for confirmation. A programmatic close
		/// disconnects and saves silently.
		/// </summary>
		public override void QueryBeforeClose(DialogResult dialogResult, CancelEventArgs e, bool closeByUser)
		{
			// Pregunta sobre si se acepta
			if (closeByUser)
			{
				// saved stays true when nothing was dirty or the user declined to save. It becomes
				// false only when SaveLocalConfiguration fails, and the close is then cancelled
				// and skips the confirmation block.
				bool saved = true;
				// Captured before any save or discard, because declining the save resets
				// ClientHaltRequired and haltClient must follow that reset.
				bool haltClient = localConfigurationSection.ClientHaltRequired;
				SaveReportEventIfNeeded();
				if (localConfigurationSection.IsDirty())
				{
					DialogResult result = ShowMessageBox("!strMessageBoxTextSpvSaveChangesBeforeClose", "!strMessageBoxTitleSpvSaveChanges", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
					if (result == DialogResult.Yes)
					{
						saved = localConfigurationSection.SaveLocalConfiguration();
						if (saved == false)
						{
							e.Cancel = true;
						}
						else if (dialogResult != DialogResult.OK)
						{
							// A successful save during a close (not a logout) turns off the
							// client's restart request, since the application is closing anyway.
							FxFramework.Client.MustRestartClient = false;
						}
					}
					else
					{
						// Discarding reloads the values from the client and clears dirty and halt
						// flags, so the discarded edits cannot trigger a halt.
						GetConfigurationProperties();
						localConfigurationSection.ResetDirtyValues();
						localConfigurationSection.ClientHaltRequired = false;
						haltClient = false;
					}
				}
				if (saved)
				{
					String message = String.Empty;
					String title = String.Empty;
					// When a save made a client halt necessary during a logout, the logout itself
					// is cancelled (e.Cancel), yet the confirmation below is skipped and the unit
					// connection is still dropped.
					if( dialogResult == DialogResult.OK )
					{
						if (haltClient)
							e.Cancel = true;
						title = "!strMessageBoxTitleFxFormSureToLogout";
						message = "!strMessageBoxTextFxFormSureToLogout";
					}
					else
					{
						title = "!strMessageBoxTitleFxFormSureToClose";
						message = "!strMessageBoxTextFxFormSureToClose";
					}

					DialogResult result;
					if (haltClient)
						result = DialogResult.Yes;
					else
						result = ShowMessageBox(message, title, MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
					if (result == DialogResult.Yes)
					{
						if( connection != null )
							Disconnect( false );
					}
					else
						e.Cancel = true;
				}
			}
			else
			{
				// Programmatic close: the unit connection is dropped without a question and dirty
				// configuration is saved without asking, with the restart request cleared.
				if( connection != null )
					Disconnect( false );
				SaveReportEventIfNeeded();
				if (localConfigurationSection.IsDirty())
				{
					localConfigurationSection.SaveLocalConfiguration();
					FxFramework.Client.MustRestartClient = false;
				}
			}
		}
		
		/// <summary>
		/// Setting virtualUnitButtonClicked first means that any Connect toggle reached while the
		/// user is being closed disconnects without the confirmation box.
		/// </summary>
		public void Logout()
		{
			virtualUnitButtonClicked = true;
			this.CloseUser();
		}

		/// <summary>
		/// Fills the configuration section from the client's current values. VAVWorkOption is
		/// stored as an int, and its ToString is parsed back into SpvVAVWork; Enum.Parse accepts
		/// the numeric string, so 1 maps to the member whose value is 1. An empty AppLanguage falls
		/// back to the UI culture name, for example "es-ES".
		/// </summary>
		private void GetConfigurationProperties()
		{
			if (localConfigurationSection != null)
			{
				localConfigurationSection.MiscellaneousSettings.VAVWorkOption = (SpvVAVWork)Enum.Parse(typeof(SpvVAVWork), FxFramework.Client.VAVWorkOption.ToString(), true);

				localConfigurationSection.MiscellaneousSettings.AudioRTPPort = FxFramework.Client.AudioRTPPort;
				localConfigurationSection.MiscellaneousSettings.AudioSIPPort = FxFramework.Client.AudioSIPPort;

				localConfigurationSection.AdvancedSettings.ExecutionMode = FxFramework.Client.ExecutionMode;
				localConfigurationSection.AdvancedSettings.ServerName = FxFramework.Client.ServerName;
				localConfigurationSection.AdvancedSettings.ServerPort = FxFramework.Client.ServerPort;
				localConfigurationSection.AdvancedSettings.ClientPort = FxFramework.Client.ClientPort;
				localConfigurationSection.IdentitySettings.Language = FxFramework.Client.AppLanguage != string.Empty? FxFramework.Client.AppLanguage : Thread.CurrentThread.CurrentUICulture.Name;
				localConfigurationSection.IdentitySettings.WorkstationName = FxFramework.Client.WorkstationName;

				// In Local mode the connection string is the client's own. In Remote mode it is
				// fetched from the server session, so the section shows the database the server
				// actually uses.
				if (FxFramework.Client.ExecutionMode == FxExecutionModes.Local)
					localConfigurationSection.AdvancedSettings.DatabaseSettings.ConnectionString = FxFramework.Client.DatabaseConnectionString;
				else
					localConfigurationSection.AdvancedSettings.DatabaseSettings.ConnectionString = FxFramework.Framework.FrameworkSession.GetDatabaseConnectionString();
				// Overlays the server-wide settings. GetServerInformation also calls
				// MakeConfigActions and clears the dirty flags, so callers see a clean section
				// afterwards.
				GetServerInformation();
				localConfigurationSection.IdentitySettings.WorkstationName = FxFramework.Client.WorkstationName;
			}
		}

		/// <summary>
		/// Runs when the user saves the configuration. It writes the client-side settings and
		/// startup file, then the server-wide SpvSessionCommonData, may bulk-process pending VAVs,
		/// and finally schedules a client or server halt when the section says one is required.
		/// </summary>
		private void localConfigurationSection_SaveLocalConfigurationClicked(object sender, EventArgs e)
		{
			SpvPersistent config = sender as SpvPersistent;
			if (config != null)
			{
				// The database string is buffered on the side (client or server session) of the
				// mode in effect before this save. A mode change in the same save only applies
				// from the next start-up.
				FxExecutionModes previousExecutionMode = FxFramework.Client.ExecutionMode;
				if (FxFramework.Client.ExecutionMode == FxExecutionModes.Local)
				{
					FxFramework.Client.DatabaseStringBuffer = config.AdvancedSettings.DatabaseSettings.ConnectionString;
				}
				else if (FxFramework.Client.ExecutionMode == FxExecutionModes.Remote)
				{
					FxFramework.Framework.FrameworkSession.DatabaseStringBuffer = config.AdvancedSettings.DatabaseSettings.ConnectionString;
				}
				FxFramework.Client.VAVWorkOption = (int)config.MiscellaneousSettings.VAVWorkOption;

				// The change checks must run before the assignments below overwrite the client
				// ports. Only a changed port is rewritten into the sound settings file.
				bool rtpHasChanged = FxFramework.Client.AudioRTPPort != config.MiscellaneousSettings.AudioRTPPort;
				bool sipHasChanged = FxFramework.Client.AudioSIPPort != config.MiscellaneousSettings.AudioSIPPort;

				FxFramework.Client.AudioRTPPort = config.MiscellaneousSettings.AudioRTPPort;
				FxFramework.Client.AudioSIPPort = config.MiscellaneousSettings.AudioSIPPort;
	
				FxFramework.Client.WorkstationName = config.IdentitySettings.WorkstationName;
				FxFramework.Client.ExecutionMode = config.AdvancedSettings.ExecutionMode;
				FxFramework.Client.ServerName = config.AdvancedSettings.ServerName;
				FxFramework.Client.ServerPort = config.AdvancedSettings.ServerPort;
				FxFramework.Client.ClientPort = config.AdvancedSettings.ClientPort;
				FxFramework.Client.AppLanguage = config.IdentitySettings.Language;
				FxFramework.Client.WriteStartupSettings();
				if (rtpHasChanged)
					FxFramework.Client.WriteSoundSettings("rtp", "audio_rtp_port", FxFramework.Client.AudioRTPPort.ToString());
				if (sipHasChanged)
					FxFramework.Client.WriteSoundSettings("sip", "sip_port", FxFramework.Client.AudioSIPPort.ToString());

				// Only when staying in Remote mode is the server's startup file rewritten. When
				// this client runs on the server computer, the chosen language also becomes the
				// server's language.
				if (previousExecutionMode == FxExecutionModes.Remote && FxFramework.Client.ExecutionMode == FxExecutionModes.Remote)
				{
					if (FxFramework.Client.ComputerName == FxFramework.Client.ComputerServerName)
					{
						FxFramework.Client.ServerLanguage = config.IdentitySettings.Language;
					}
					FxFramework.Framework.FrameworkSession.WriteStartupSettings();
				}

				bool applyVAVForVAVs = false;
				// A fresh settings object is filled from the section and replaces the client's
				// SessionCommonData. KeepVAVInMonitor is carried over from the current data,
				// because the section has no field for it. WriteDatabaseSettings then persists the
				// new data through the session.
				SpvSessionCommonData settings = new SpvSessionCommonData();
				if (settings != null)
				{
					settings.DisconnectionTimeOut = localConfigurationSection.MiscellaneousSettings.DisconnectionTimeOut;
					settings.MaximumDatabaseSize = localConfigurationSection.MiscellaneousSettings.MaximumDatabaseSize;
					settings.MonitorsAreRequired = localConfigurationSection.MiscellaneousSettings.MonitorsAreRequired;
					settings.TimeDifference = localConfigurationSection.MiscellaneousSettings.TimeDifference;
					settings.TemperatureThreshold = localConfigurationSection.MiscellaneousSettings.TemperatureThreshold;
					settings.RecAlwaysLiveVideo = localConfigurationSection.MiscellaneousSettings.RecAlwaysLiveVideo;
					// applyVAVForVAVs is set only when the new section value turns ProcessVAVAuto
					// on while the freshly built settings object reports it off. In that case the
					// existing backlog is processed below.
					if (!settings.ProcessVAVAuto && localConfigurationSection.MiscellaneousSettings.ProcessVAVAuto)
						applyVAVForVAVs = true;
					settings.ProcessVAVAuto = localConfigurationSection.MiscellaneousSettings.ProcessVAVAuto;
					settings.LeftUnitTime = localConfigurationSection.MiscellaneousSettings.LeftUnitTime;
					settings.KeepVAVInMonitor = FxFramework.Client.SessionCommonData.KeepVAVInMonitor;
					settings.SaveDiskFullAnomalyEvent = localConfigurationSection.MiscellaneousSettings.SaveDiskFullAnomalyEvent;
					settings.VAVPort = localConfigurationSection.MiscellaneousSettings.VAVPort;
					FxFramework.Client.SessionCommonData = settings;
					FxFramework.Framework.FrameworkSession.WriteDatabaseSettings();
					if (applyVAVForVAVs)
					{
						// Marks every State 0 VAV event as processed through an edit clone. The
						// array copy decouples the loop from the live collection. A failed save is
						// traced and skipped. The client pauses 200 ms after every tenth event;
						// with 25 events it pauses after the 10th and 20th.
						FxCollection network = new FxCollection(typeof(SpvVAVEvent));
						network.AddCondition("State", FxOperator.Equals, 0);
						network.GetObjects();
						if (network.HaveObjects())
						{
							SpvVAVEvent[] vavs = new SpvVAVEvent[network.Objects.Count];
							network.Objects.CopyTo(vavs, 0);
							int i = 0;
							foreach (SpvVAVEvent vav in vavs)
							{
								i++;
								SpvVAVEvent updatedVav = vav.GetEditClone() as SpvVAVEvent;
								updatedVav.Processed = true;
								try
								{
									updatedVav.Save();
								}
								catch
								{
									Trace.WriteLine("Error processing VAV automatically: " + vav.Id);
								}
								if (i%10 == 0)
									Thread.Sleep(200);
							}
						}
						((SpvClient)FxFramework.Client).ForceToCheckPendingVAVs();
					}
				}
				// When the save comes from the configuration dialog opened by ShowConfiguration
				// and a halt is needed, that dialog's viewers are closed so the halt timer can
				// proceed.
				if (configurationWrapper != null)
				{
					if (config.ClientHaltRequired ||
						config.ServerHaltRequired)
					{
						configurationWrapper.CloseViewers();
					}
				}
			}

			// Applies the new values to captions, timers and section visibility, then posts a
			// comment-level notice through the client session.
			MakeConfigActions();

			FxFramework.Client.SendInformationToSession(new FxInformation(FxSeverityLevel.Comment, "!strConfigurationChanged", null), null);

			// Same halt scheduling as MiscellaneousSettings_FreewareModeChanged. The halt flags
			// are moved into mustHaltClient and mustHaltServer and cleared on the section, and the
			// lazily created 3-second timer is (re)started.
			if (config.ClientHaltRequired ||
				config.ServerHaltRequired)
			{
				mustHaltClient = config.ClientHaltRequired;
				mustHaltServer = config.ServerHaltRequired;
				config.ClientHaltRequired = false;
				config.ServerHaltRequired = false;
				if (forceAppClosingTimer == null)
				{
					forceAppClosingTimer = new Timer();
					forceAppClosingTimer.Tick += new EventHandler(forceAppClosingTimer_Tick);
					forceAppClosingTimer.Interval = 3000;
				}
				forceAppClosingTimer.Start();
			}

		}
		
		/// <summary>
		/// Applies the section's values to the running UI. It is called at start-up, after every
		/// save, and from GetServerInformation. Several editors are shown only where they apply,
		/// depending on whether this computer is the server computer.
		/// </summary>
		private void MakeConfigActions()
		{
			FxFramework.Client.WorkstationName = localConfigurationSection.IdentitySettings.WorkstationName;
			UserNameAppCaption = GetUserAndAppInfo();
			if (LiveSection != null)
			{
				LiveSection.RecordAlwaysVideo = localConfigurationSection.MiscellaneousSettings.RecAlwaysLiveVideo;
			}

			// The idle disconnection timer runs only with a positive timeout and an open
			// connection. A timeout of 0 or less disables it immediately, even during a
			// connection.
			disconnectionTimeOut = localConfigurationSection.MiscellaneousSettings.DisconnectionTimeOut;
			if (localConfigurationSection.MiscellaneousSettings.DisconnectionTimeOut <= 0)
			{
				disconnectionTimeOutTimer.Enabled = false;
			}
			else
				if (connection != null && !disconnectionTimeOutTimer.Enabled)
					disconnectionTimeOutTimer.Enabled = true;
			if (localConfigurationSection.MiscellaneousSettings.MonitorsAreRequired)
			{
				SetSectionState(monitorsSelectionSectionName, FxObjectSectionStates.Browsable);
			}
			else
			{
				// Before hiding the monitors section, the selection moves away from it, so the
				// user is never left on a hidden section.
				if (SelectedSection == monitorsSelectionSectionName)
				{
					SelectedSection = unitSelectionSectionName;
				}
				SetSectionState(monitorsSelectionSectionName, FxObjectSectionStates.Hidden);
			}
			CaptureVAVMonitorVisible = localConfigurationSection.MiscellaneousSettings.MonitorsAreRequired;
			// Re-evaluated because MonitorsAreRequired decides whether the capture-monitor command
			// can be enabled.
			Client_MonitorVAVStateChanged(this, EventArgs.Empty);
			localConfigurationSection.AdvancedSettings.DatabaseSettingsVisible = FxFramework.Client.ComputerName == FxFramework.Client.ComputerServerName;
			localConfigurationSection.MiscellaneousSettings.UpgradeVisible = FxFramework.Client.ComputerName == FxFramework.Client.ComputerServerName;

			// Execution mode is editable on a Local client, or on a Remote client that is not the
			// server computer. For example, a Remote client on the server computer cannot change
			// it. The server name follows the same rule, minus the Local case.
			localConfigurationSection.AdvancedSettings.ExecutionModeVisible = 
				(FxFramework.Client.ExecutionMode == FxExecutionModes.Remote && FxFramework.Client.ComputerName != FxFramework.Client.ComputerServerName) ||
				FxFramework.Client.ExecutionMode == FxExecutionModes.Local;

			localConfigurationSection.AdvancedSettings.ServerNameVisible =
				(FxFramework.Client.ExecutionMode == FxExecutionModes.Remote && FxFramework.Client.ComputerName != FxFramework.Client.ComputerServerName);
			localConfigurationSection.AdvancedSettings.ServerPortVisible = FxFramework.Client.ExecutionMode == FxExecutionModes.Remote;
			
			localConfigurationSection.AdvancedSettings.ClientPortVisible = false;
			localConfigurationSection.MiscellaneousSettings.VAVPortVisible = FxFramework.Client.ComputerName == FxFramework.Client.ComputerServerName;

			localConfigurationSection.MiscellaneousSettings.MaximumDatabaseSizeVisible = FxFramework.Client.ComputerName == FxFramework.Client.ComputerServerName;
		}

		#endregion

		#region PRIVATE METHODS
		/// <summary>
		/// Detaches the RecordUpdated handler from every selected unit before clearing the list,
		/// then disables Connect, clears the caption and updates the event filter.
		/// </summary>
		private void ClearSelection()
		{
			foreach (FxReference r in selectedUnits)
			{
				r.RecordUpdated -= new FxRecordUpdatedEventHandler(SelectedUnit_RecordUpdated);
			}
			selectedUnits.Clear();
			ConnectEnabled = false;
			UnitCaption = null;
			AdjustSelectedUnitFilter();
		}

		/// <summary>
		/// Computes the difference between the old and new selections. A unit that is still
		/// selected is removed from the unitWasSelected copy and left alone; a new one is added and
		/// subscribed; whatever remains in the copy was deselected and is unsubscribed. For
		/// example, old {A,B} and new {B,C} adds C and drops A.
		/// </summary>
		private void UnitSelection_SelectionChanged(object sender, EventArgs e)
		{
			List<FxReference> unitWasSelected = new List<FxReference>(selectedUnits);
			if (this.unitSelection.Selector.Selection != null)
			{
				foreach (SpvVirtualUnit u in (this.unitSelection.Selector.Selection))
				{
					FxReference reference = (FxReference)(FxDBObject)u;
					if (unitWasSelected.Contains(reference))
					{
						unitWasSelected.Remove(reference);
					}
					else
					{
						selectedUnits.Add(reference);
						reference.RecordUpdated += new FxRecordUpdatedEventHandler(SelectedUnit_RecordUpdated);
					}
				}
			}
			foreach (FxReference r in unitWasSelected)
			{
				selectedUnits.Remove(r);
				r.RecordUpdated -= new FxRecordUpdatedEventHandler(SelectedUnit_RecordUpdated);
			}
			// Connect stays enabled while a unit is connected even if nothing is selected, so the
			// same command can still disconnect.
			ConnectEnabled = ((selectedUnits.Count > 0) || (connectedUnit != null));
			AdjustSelectedUnitCaption();
			AdjustSelectedUnitFilter();
			if (connectedUnit != null)
			{
				// The connected unit's cached instance owns the panel the user sees, so its button
				// caption is reset to match lockScreen.
				SpvVirtualUnit cachedConnectedUnit = (SpvVirtualUnit)connectedUnit.GetCachedVersion();
				cachedConnectedUnit.ConnectionPanel.ConnectCaption = lockScreen ? "!strMethodSpvRootDisconnectCaption" : "!strMethodSpvRootConnectCaption";
			}
		}

		/// <summary>
		/// Strips the port from the cached address. For example, "host:8080" gives "host", and an
		/// address without ':' is returned trimmed as is.
		/// </summary>
		[FxProperty(NoUI = true)]
		public string ConnectedAddressWithoutPort
		{
			get
			{
				String addressWithoutPort = this.connectedAddress.Trim();
				int indexOf = addressWithoutPort.IndexOf(':');
				if (indexOf != -1)
				{
					addressWithoutPort = addressWithoutPort.Substring(0, indexOf);
				}
				return addressWithoutPort;
			}
		}

		/// <summary>
		/// Tracks address edits only while no unit is connected and only when the sender is the
		/// first selected unit. The cached connectedAddress then follows what the user typed.
		/// </summary>
		private void singleUnit_ConnectionAddressChanged(object sender, EventArgs e)
		{
			if ((sender != null) &&
				(connectedUnit == null) &&
				(unitSelection != null) &&
				(unitSelection.Selector != null) &&
				(Object.Equals(sender, (SpvSingleUnit)unitSelection.Selector.Selection[0])))
			{
				connectedAddress = ((SpvSingleUnit)unitSelection.Selector.Selection[0]).ConnectionAddress.Clone() as String;
			}
		}

		/// <summary>
		/// A record change on any selected unit may rename it, so the caption is rebuilt. If the
		/// changed record is the selected unit, its connection panel buttons are refreshed too.
		/// </summary>
		private void SelectedUnit_RecordUpdated(object sender, FxRecordUpdatedEventArgs e)
		{
			AdjustSelectedUnitCaption();
			// Va bien para actualizar el botón de conexión si la unidad está actualmente conectada (seleccionada en el treeview)
			SpvSingleUnit unit = GetSelectedUnitInList() as SpvSingleUnit;
			if ((unit != null) && unit.Equals(e.Record))
			{
				unit.ConnectionPanel.ActualizeButtons();
			}
		}

		/// <summary>
		/// True only when there is a unit, a connection object and a state other than Disconnected
		/// or Disconnecting. Connecting counts as connected here.
		/// </summary>
		public bool IsAnyUnitConnected()
		{
			return connectedUnit != null && this.connection != null && this.connection.State != SpvConnectionStates.Disconnected && this.connection.State != SpvConnectionStates.Disconnecting;
		}

		/// <summary>
		/// Returns the disconnect caption only while the screen is locked (connected) and the
		/// selected unit is still the connected one. Otherwise it returns the connect caption.
		/// </summary>
		public string GetConnectButtonCaption()
		{
			string result = "!strMethodSpvRootConnectCaption";
			if (lockScreen && !changedUnit)
			{
				result = "!strMethodSpvRootDisconnectCaption";
				changedUnit = false;
			}
			return result;
		}

		/// <summary>
		/// Accepts a new address only from the first selected unit. The address is stored in
		/// connectedAddress and also written back into that unit.
		/// </summary>
		public void ActualizeconnectionAddressFromUnit(SpvSingleUnit sender, string newConnAddress)
		{
			if ((sender != null) &&
				(unitSelection != null) &&
				(unitSelection.Selector != null) &&
				(unitSelection.Selector.Selection != null) &&
				(unitSelection.Selector.Selection.Count > 0) &&
				(Object.Equals(unitSelection.Selector.Selection[0] as SpvSingleUnit, sender)))
			{
				this.connectedAddress = newConnAddress.Clone() as String;
				((SpvSingleUnit)unitSelection.Selector.Selection[0]).ConnectionAddress = this.connectedAddress;
			}
		}

		/// <summary>
		/// Joins the selected unit names with ", ", for example "North, South". No selection gives
		/// an empty caption.
		/// </summary>
		private void AdjustSelectedUnitCaption()
		{
			StringBuilder sb = new StringBuilder();
			foreach (FxReference r in selectedUnits)
			{
				FxDBObject o = r.GetDBObject();
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}
				sb.Append(o.Name);
			}
			UnitCaption = sb.ToString();
		}

		/// <summary>
		/// Does nothing until the event section has built selectedUnitFilter and its viewer is
		/// alive, or when no unit is selected. One unit filters by its reference and several filter
		/// by an array. The first call adds condition 0 and later calls only replace its value.
		/// selectedUnitFilterChanges makes the event section refresh on its next visit.
		/// </summary>
		private void AdjustSelectedUnitFilter()
		{
			if ((selectedUnitFilter != null) &&
				(Viewers != null) &&
				(Viewers.Count != 0) &&
				(!((FxObjectViewer)Viewers[0]).IsDisposed) &&
				(selectedUnits.Count != 0))
			{
				object filterValue;
				if (selectedUnits.Count == 1)
				{
					filterValue = selectedUnits[0];
				}
				else
				{
					filterValue = selectedUnits.ToArray();
				}
				if (selectedUnitFilter.Filter.Conditions.Count == 0)
				{
					selectedUnitFilter.Filter.AddCondition("Unit", FxOperator.Equals, filterValue);
				}
				else
				{
					FxCondition condition = (FxCondition)selectedUnitFilter.Filter.Conditions[0];
					condition.Value = filterValue;
				}
				selectedUnitFilterChanges = true;
			}
		}

		/// <summary>
		/// Lazily loads the SpvSecurityGroupsViewOrder record of the current security group. While
		/// there is no group or no saved record, it stays null and the query runs again on each
		/// access.
		/// </summary>
		private SpvSecurityGroupsViewOrder ViewOrder
		{
			get
			{
				if ((viewOrder == null) && (FxFramework.Client.Identity.CurrentGroup != null))
				{
					FxReference securityGroup = FxFramework.Client.Identity.CurrentGroup;
					FxCollection collection = new FxCollection(typeof(SpvSecurityGroupsViewOrder));
					collection.AddCondition("SecurityGroup", FxOperator.Equals, securityGroup);
					IList viewOrders = collection.GetObjects();
					if (viewOrders.Count > 0)
					{
						viewOrder = viewOrders[0] as SpvSecurityGroupsViewOrder;
					}
				}

				return this.viewOrder;
			}
		}

		/// <summary>
		/// Disconnecting reuses the Connect toggle. doQuestion false sets virtualUnitButtonClicked
		/// so no confirmation box appears. It returns whether the connection is gone afterwards;
		/// the user can decline the question when doQuestion is true.
		/// </summary>
		public bool Disconnect(bool doQuestion)
		{
			if (connection != null)
			{
				virtualUnitButtonClicked = !doQuestion;
				OpeningRemoteWebPage = false;
				Connect();
			}
			return this.connection == null;
		}
		
		/// <summary>
		/// The status update interval passed to BeginConnect for normal connections. Web-page
		/// connections pass 0 instead.
		/// </summary>
		private int ConnectionUpdateStatusInterval
		{
			get
			{
				return this.connectionUpdateStatusInterval;
			}
		}

		/// <summary>
		/// A single command that toggles the connection. While a web page is being opened it only
		/// recovers after a 30-second stall. With a connection it closes the web page or
		/// disconnects, after confirmation unless virtualUnitButtonClicked. With no connection it
		/// starts an asynchronous connect to the first selected unit.
		/// </summary>
		[FxCommand(Sites = FxCommandSites.Application | FxCommandSites.Handler, PaletteColor = (int)SupervisorPaletteColors.SquareTask)]
		public void Connect()
		{
			if (!this.OpeningRemoteWebPage)
			{
				if (this.connection != null)
				{
					try
					{
						// While the remote web page is open, pressing the button closes it through
						// Configure; ConnectWebPage toggles the browser off when iexplorer is set.
						if (this.iexplorer != null)
						{
							Configure();
						}
						else
						{
							DialogResult result = DialogResult.None;
							if (!virtualUnitButtonClicked)
							{
								result = ShowMessageBox("!strMessageBoxTextSureToDisconnection", "!strMessageBoxTitleSureToDisconnection", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
							}
							if (result == DialogResult.Yes ||
								virtualUnitButtonClicked)
							{
								// Leaving a connection from the recorded section pre-fills the
								// unit's download request with the camera and time being watched
								// (see ChangeDownloadUnitData).
								if (lastSelection == recordedSectionName)
								{
									ChangeDownloadUnitData();
								}
								// changedUnit records that the user selected another unit while
								// connected. Both the selected and the connected unit's panels
								// then get the connect caption, and the cached connected unit is
								// used only when it has panel detail.
								if (connectedUnit != null && this.unitSelection != null && this.unitSelection.Selector != null && this.unitSelection.Selector.Selection != null && this.unitSelection.Selector.Selection.Count > 0)
								{
									this.changedUnit = !this.connectedUnit.Equals(this.unitSelection.Selector.Selection[0]);
									if (changedUnit)
									{
										SpvVirtualUnit cachedUnitToDisconnect = (SpvVirtualUnit)connectedUnit.GetCachedVersion();
										if(cachedUnitToDisconnect.ConnectionPanelDetail == null)
											cachedUnitToDisconnect  = connectedUnit;
										GetSelectedUnitInList().ConnectionPanel.ConnectCaption = "!strMethodSpvRootConnectCaption";
										cachedUnitToDisconnect.ConnectionPanel.ConnectCaption = "!strMethodSpvRootConnectCaption";
									}
								}

								if( disconnectionTimeOutTimer.Enabled )
									disconnectionTimeOutTimer.Enabled = false;

								if( recordedSection != null )
									recordedSection.ClientConnection = null;

								if( liveSection != null )
									liveSection.ClientConnection = null;

								// Handlers are detached before Dispose, so the Disposed and state
								// events raised while disposing do not re-enter Disconnect.
								UnEngageConnectionEvents( false );

								this.connection.Dispose();

								SetSectionState(liveSectionName, FxObjectSectionStates.Hidden);
								SetSectionState(recordedSectionName, FxObjectSectionStates.Hidden);

								// RecoverNormalState clears the connection, so the synthetic
								// Disconnected change that follows is raised with a null sender.
								RecoverNormalState();
								if (state != SpvConnectionStates.Disconnected)
									connection_ConnectionStateChanged(connection, new SpvConnectionStateChangedEventArgs(SpvConnectionStates.Disconnected));
							}
						}
					}
					catch (Exception ex)
					{
						Trace.WriteLine("Error al desconectar: " + ex.Message);
						Trace.WriteLine("Error al desconectar, stack: " + ex.StackTrace);
					}
				}
				else
				{
					// isConnecting and connectedUnit guard against starting a second connect while
					// one is pending or established.
					if (!this.isConnecting &&
						this.connectedUnit == null)
					{
						lastConnectionWasConf = false;
						changedUnit = false;

						// The cached instance is preferred because it carries the visible
						// connection panel. The selected instance is used when the cache has no
						// panel detail.
						connectedUnit = (SpvVirtualUnit)((SpvVirtualUnit)this.unitSelection.Selector.Selection[0]).GetCachedVersion();
						if(connectedUnit.ConnectionPanelDetail==null)
							connectedUnit = (SpvVirtualUnit)this.unitSelection.Selector.Selection[0];
						string connectUnit = null;
						SpvSingleUnit singleUnit = this.connectedUnit as SpvSingleUnit;
						if (singleUnit != null)
						{
							connectUnit = this.GetSelectedIpAddress(singleUnit);
						}
						// The screen is locked before BeginConnect, so the selection cannot change
						// while the connection is being set up.
						LockScreen = true;

						try
						{
							// isConnecting stays true for the whole BeginConnect call.
							// ConnectEnded re-posts itself while the flag is set, so a callback
							// that finishes early waits until ConnectState has been set here.
							isConnecting = true;
							((SpvClient)FxFramework.Framework).BeginConnect(this.connectedUnit,
								connectUnit,
								ConnectionUpdateStatusInterval,
								false,
								false,
								ConnectEnded, null);
							isConnecting = false;
							ConnectState = 1;
						}
						catch (Exception)
						{
							// BeginConnect threw before any callback. The connection field decides
							// whether a connect or a disconnect error is reported, and the UI then
							// returns to the idle state.
							isConnecting = false;
							// No hay conexión
							if (connection == null)
							{
								ShowMessageBox("!strMessageBoxErrorConnect", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
							}
							else
							{
								ShowMessageBox("!strMessageBoxErrorDisConnect", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
							}
							RecoverNormalState();
						}
					}
				}
			}
			else
			{
				// A web-page open that has not completed 30 seconds after ConnectWebPage set
				// timeCheckConfWindow can be abandoned by pressing the button again. A press
				// within 30 seconds is ignored.
				if ((DateTime.Now - this.timeCheckConfWindow).TotalSeconds > 30)
				{
					RecoverNormalState();
				}
			}
			// The no-question flag applies to one toggle only and is cleared whichever path ran.
			virtualUnitButtonClicked = false;
		}

		/// <summary>
		/// Callback of the normal BeginConnect. It re-posts itself to the framework thread, and
		/// also while Connect is still inside BeginConnect. It then stores the connection, attaches
		/// its events, replays a state that differs from the recorded one, and reports a pending
		/// connection error as a forced disconnection.
		/// </summary>
		private void ConnectEnded(IAsyncResult result)
		{
			if (!((SpvClient)FxFramework.Client).IsFxThread || isConnecting)
			{
				FxFramework.Client.BeginInvoke(new AsyncCallback(ConnectEnded), new object[] { result });
				return;
			}
			if ((result != null) && result.IsCompleted)
			{
				try
				{
					this.connection = ((SpvClient)FxFramework.Framework).EndConnect(result);

					if (this.connection != null)
					{
						EngageConnectionEvents(false);

						if (this.state != this.connection.State)
						{
							connection_ConnectionStateChanged(this.connection, new SpvConnectionStateChangedEventArgs(this.connection.State));
						}
						if (this.connection.ConnectionError != null)
						{
							connection_ConnectionErrorOccurred(this.connection, new SpvConnectionErrorEventArgs(this.connection.ConnectionError, true));
						}
					}
					else
					{
						// A null connection from EndConnect counts as a failed connect. The error
						// is shown, a Disconnected change is replayed if needed, and the screen is
						// unlocked.
						ShowMessageBox("!strMessageBoxErrorConnect", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK
							, 0);
						if (state != SpvConnectionStates.Disconnected)
							connection_ConnectionStateChanged(connection, new SpvConnectionStateChangedEventArgs(SpvConnectionStates.Disconnected));
						RecoverNormalState();
					}
				}
				catch (Exception ex)
				{
					ShowMessageBox("!strMessageBoxErrorConnect", ex, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
					if (state != SpvConnectionStates.Disconnected)
						connection_ConnectionStateChanged(connection, new SpvConnectionStateChangedEventArgs(SpvConnectionStates.Disconnected));
					RecoverNormalState();
				}
			}
		}

		public event EventHandler ConnectVisibleChanged;

		/// <summary>
		/// Like the other Visible, Enabled and Caption properties here, it raises its changed event
		/// only on a real change, which is what the command palette listens to.
		/// </summary>
		public bool ConnectVisible
		{
			get
			{
				return this.connectVisible;
			}
			set
			{
				if (this.connectVisible != value)
				{
					this.connectVisible = value;
					if (ConnectVisibleChanged != null)
					{
						ConnectVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Every error goes to the status-bar message queue. A forced one also disconnects, then
		/// walks the InnerException chain looking for FxInvalidSessionException. If that exception
		/// is found after a configuration connection to an administrator unit, it offers to retry
		/// Configure with the default password; otherwise it shows the error box.
		/// </summary>
		private void connection_ConnectionErrorOccurred(object sender, SpvConnectionErrorEventArgs args)
		{
			ShowMessage(args.Error.Message);
			if (args.ForceDisconnection)
			{
				if (this.connection != null)
					Disconnect(false);
				Exception ex = args.Error;
				FxInvalidSessionException forced = ex as FxInvalidSessionException;
				while (forced == null && ex.InnerException != null)
				{
					ex = ex.InnerException;
					forced = ex as FxInvalidSessionException;
				}
				SpvSingleUnit unit = GetSelectedUnitInList() as SpvSingleUnit;
				if (lastConnectionWasConf && forced != null && unit != null && unit.IsAdministratorConnection())
				{
					DialogResult result = ShowMessageBox("!strMessageUseDefaultPwd", "!strMessageBoxErrorConnect", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
					if (result == DialogResult.Yes)
					{
						useDefaultPassword = true;
						Configure();
					}
				}
				else
				{
					ShowMessageBox(args.Error.Message, args.Error.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
				}
			}
		}

		/// <summary>
		/// For a unit group only a warning is shown. For the connected single unit a 60-second
		/// dialog asks what to do. Yes accepts the unit's new name and logs an
		/// SpvUnitManagementEvent. Any other result disconnects, and No also opens the
		/// configuration page.
		/// </summary>
		private void connection_ConnectionUnitNameChanged(object sender, SpvUnitNameChangedEventArgs args)
		{
			string message;
			if (this.connectedUnit is SpvUnitGroup)
			{
				message = FxFramework.Framework.Translator.GetLocalizedString(
				"!strMessageBoxTextUnitGroupNameChange",
					new object[]	{
					args.NewName,
					args.OldName
				});
				ShowMessageBox(message, "!strMessageBoxTextUnitNameChangeTitle", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
				return;
			}

			if (!(this.connectedUnit is SpvUnitGroup) && args.Unit.Equals(this.connectedUnit))
			{
				string caption = FxFramework.Framework.Translator.GetLocalizedString(
					"!strMessageBoxTextUnitNameChange",
					new object[]	{
					args.NewName,
					args.OldName
				});
				SpvChangeNameDialog changeNameForm = new SpvChangeNameDialog();
				changeNameForm.Label = caption;
				changeNameForm.Title = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTextUnitNameChangeTitle");
				changeNameForm.Icon = MessageBoxIcon.Warning;
				changeNameForm.TimeOut = 60;
				changeNameForm.ShowButtons = false;
				object[] argumentsList = new object[] { changeNameForm };
				DialogResult resultForm = DialogResult.OK;
				using (FxForm viewer = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.ModalSmallDialog, argumentsList, null, false))
				{
					resultForm = viewer.ShowDialog();
				}
				if (resultForm == DialogResult.Yes)
				{
					((SpvClient)FxFramework.Client).AllowNewUnitName(args.Unit);
					SpvUnitManagementEvent mEvent = new SpvUnitManagementEvent();
					SpvSingleUnit tmpUnit = args.Unit.GetFullObject() as SpvSingleUnit;
					mEvent.SerialNumber = tmpUnit.SerialNum;
					mEvent.PrimaryAddress = args.ConnAddress;
					mEvent.UnitName = args.NewName;
					mEvent.Unit = args.Unit;
					mEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralModifyUnitEventName");
					mEvent.Description = FxFramework.Framework.Translator.GetLocalizedString(
						"!strGeneralModifyUnitNameUnitEventDescription",
						new object[] { args.OldName, args.NewName }
						);
					mEvent.State = 1; // A Procesar
					mEvent.Save();
				}
				else
				{
					Disconnect(false);
					if (resultForm == DialogResult.No)
						Configure();
				}
			}
		}

		/// <summary>
		/// Acts only on a real change of the stored state. On Connected it either opens the pending
		/// web page or shows the live and recorded sections allowed by local permissions and by the
		/// unit's remote task rights, then selects live if allowed, else recorded. On Disconnected
		/// with a live connection it disconnects. Errors are traced and not rethrown.
		/// </summary>
		private void connection_ConnectionStateChanged(object sender, SpvConnectionStateChangedEventArgs args)
		{
			try
			{
				if (state != args.State)
				{
					if (args.State == SpvConnectionStates.Connected)
					{
						startTime = DateTime.Now;
					}
					this.state = args.State;
					ShowMessage(FxFramework.Framework.Translator.GetLocalizedString("!strGeneralConnectionStateChanged") + FxFramework.Framework.Translator.GetLocalizedString(FxEnumInfo._GetValueLabel(args.State)));
					if (args.State == SpvConnectionStates.Connected)
					{
						if (OpeningRemoteWebPage)
						{
							OpenInternetExplorer();
						}
						else
						{
							if (FxFramework.Client.Identity.CheckPermission(typeof(SpvLiveVideoPermission)))
							{
								SpvClientConnection senderConnection = sender as SpvClientConnection;
								SpvVirtualUnit singleUnit = null;
								// Both tasks default to allowed when no cached unit or no
								// SpvClientConnection sender is available, so only the local
								// permission decides.
								bool activeLive = true;
								bool activeRec = true;
								if (connectedUnit != null)
								{
									singleUnit = (SpvVirtualUnit)connectedUnit.GetCachedVersion();
									if (singleUnit != null && senderConnection != null)
									{
										activeLive = senderConnection.IsAllowedRemoteTask(singleUnit, singleUnit.GetConnectionLevel(), SpvAllowedTask.livevideo);
										activeRec = senderConnection.IsAllowedRemoteTask(singleUnit, singleUnit.GetConnectionLevel(), SpvAllowedTask.recordedvideo);

										if(!activeLive || !activeRec)
										{
											ShowMessageBox("!strMessageRemotePermissionLiveAndOrRecVideo", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
										}
									}
								}
								if (activeLive)
								{
									SetSectionState(liveSectionName, FxObjectSectionStates.Browsable);
								}
								else
								{
									SetSectionState(liveSectionName, FxObjectSectionStates.Hidden);
								}
								if(connectedUnit != null)
								{
									if (activeRec)
									{
										// An operator-level connection never gets the recorded
										// section, even when the remote rights allow recorded
										// video.
										activeRec = !singleUnit.IsOperatorConnection();
									}
									if (!activeRec)
									{
										SetSectionState(recordedSectionName, FxObjectSectionStates.Hidden);
									}
									else
									{
										if (singleUnit.GetConnectionLevel() == SpvUserLevel.Administrator)
										{
											SetSectionState(recordedSectionName, FxObjectSectionStates.Browsable);
										}
										else
										{
											SetSectionState(recordedSectionName, FxObjectSectionStates.Browsable);
										}
									}
								}
								// Live wins when both are allowed. The chosen section receives the
								// connection here, and this_SelectedSectionChanged starts its
								// playback.
								if (activeLive)
								{
									SelectedSection = liveSectionName;
									liveSection.ClientConnection = connection;
								}
								else if (activeRec)
								{
									SelectedSection = recordedSectionName;
									recordedSection.ClientConnection = connection;
								}
							}
							else if (FxFramework.Client.Identity.CheckPermission(typeof(SpvRecordedVideoPermission)))
							{
								SetSectionState(recordedSectionName, FxObjectSectionStates.Browsable);
								SelectedSection = recordedSectionName;
								recordedSection.ClientConnection = connection;
							}

							// The idle countdown starts at connection time, and the timer runs
							// only with a positive configured timeout.
							startTime = DateTime.Now;
							if (localConfigurationSection.MiscellaneousSettings.DisconnectionTimeOut > 0)
							{
								disconnectionTimeOutTimer.Enabled = true;
							}
							else
							{
								disconnectionTimeOutTimer.Enabled = false;
							}
						}
					}
					else
					{
						if (args.State == SpvConnectionStates.Disconnected && this.connection != null)
						{
							Disconnect(false);
						}
					}
					// Requires a selected unit, because GetSelectedUnitInList indexes
					// Selection[0]. If the selection is empty the exception is caught and traced
					// below.
					GetSelectedUnitInList().ConnectionPanel.FirePropertiesEvent();
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error while change state: " + ex.Message);
			}
		}

		/// <summary>
		/// A connection disposed by someone else still goes through the normal disconnect path, so
		/// sections and locks are reset.
		/// </summary>
		private void connection_Disposed(object sender, EventArgs e)
		{
			Disconnect(false);
		}

		public bool ConnectEnabled
		{
			get
			{
				return this.connectEnabled;
			}
			set
			{
				if (this.connectEnabled != value)
				{
					this.connectEnabled = value;
					if (ConnectEnabledChanged != null)
					{
						ConnectEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler ConnectEnabledChanged;

		/// <summary>
		/// Stops itself while checking, so the modal box cannot let another tick re-enter, and
		/// restarts at the end. For example, with a 15-minute timeout and a connection made at
		/// 10:00, the first tick after 10:15 asks. Yes, or Abort when the box times out,
		/// disconnects; any other answer restarts the countdown from now.
		/// </summary>
		private void disconnectionTimeOut_Tick(object sender, EventArgs e)
		{
			disconnectionTimeOutTimer.Stop();
			if (this.connection != null && state == SpvConnectionStates.Connected)
			{
				if (disconnectionTimeOut > 0 && DateTime.Now > startTime.AddMinutes(disconnectionTimeOut))
				{
					DialogResult result = ShowMessageBox("!strMessageBoxTextDisconnectionTimeout", "!strMessageBoxTitleDisconnectionTimeout", MessageBoxIcon.Warning, MessageBoxButtons.YesNo, 10);
					if ((result == DialogResult.Yes || result == DialogResult.Abort) && this.connection != null)
					{
						Disconnect(false);
					}
					else
					{
						startTime = DateTime.Now;
					}
				}
			}
			disconnectionTimeOutTimer.Start();
		}

		//		*****	ActionIsRequired
		// ---------------------------------------------------------------------------
		/// <summary>
		/// Función que resetea el temporizador de desconexión
		/// cuando se produce un suceso
		/// </summary>
		//	---------------------------	----------------------------------------------
		public void ActionIsRequired()
		{
			startTime = DateTime.Now;
		}

		/// <summary>
		/// Acts on the selected single unit according to its UpgradeState: downloads a matching
		/// upgrade file, offers to upload it, offers to cancel an upload in progress, or explains
		/// that the state is still unknown. A version matches when the model is equal ignoring case
		/// and VersionFrom equals the unit's version.
		/// </summary>
		public void Actualize()
		{
			SpvSingleUnit singleUnit = GetSelectedUnitInList() as SpvSingleUnit;
			if (singleUnit != null)
			{
				switch (singleUnit.UpgradeState)
				{
					case SpvUpgradeState.DownloadUpgrade:
							if (((SpvClient)FxFramework.Framework).UpdateVersionList != null)
							{
								// Requests the first matching version whose file is not yet
								// downloaded. Matches already downloaded are skipped, and the
								// break leaves the loop after one request, whether it succeeded or
								// failed.
								foreach (SpvUpdateVersion version in ((SpvClient)FxFramework.Framework).UpdateVersionList.UpdateVersionList)
								{
									if ((!string.IsNullOrEmpty(singleUnit.Model) && singleUnit.Model.ToLower() == version.Model.ToLower()) && FxObject.EqualsVersions(singleUnit.UnitVersion, version.VersionFrom))
									{
										if (!version.IsFileDownload)
										{
											try
											{
												((SpvClient)FxFramework.Client).DownloadUpgradeFile(version);
												break;
											}
											catch (Exception ex)
											{
												ShowMessageBox("!strErrorRequestingDownloadUpgrade", ex, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
												break;
											}
										}
									}
								}
							}
						break;
					case SpvUpgradeState.HaveUpgrade:
						// If no version matches, the prompt shows 0.0 as the target version.
						Version versionTo = new Version(0, 0);
						foreach (SpvUpdateVersion version in ((SpvClient)FxFramework.Framework).UpdateVersionList.UpdateVersionList)
						{
							if ((!String.IsNullOrEmpty(singleUnit.Model) && singleUnit.Model.ToLower() == version.Model.ToLower()) && FxObject.EqualsVersions(singleUnit.UnitVersion, version.VersionFrom))
							{
								versionTo = version.VersionTo;
								break;
							}
						}
						String message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxUploadFileDescription") + "\n";
						message = message + FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxVersionFrom") + singleUnit.UnitVersionStr + "\n";
						
						message = message + FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxVersionTo") + versionTo.ToString();
						DialogResult result = ShowMessageBox(message, "!strMessageBoxUploadFileTitle", MessageBoxIcon.Information, MessageBoxButtons.YesNo, 0);
						if (result == DialogResult.Yes)
						{
							try
							{
								((SpvClient)FxFramework.Client).UploadUpgradeFile((FxReference)(FxDBObject)singleUnit, GetSelectedIpAddress(singleUnit));
								// Only units in uploadUnits get progress and result messages from
								// Client_SetUploadInfoChanged, so the unit is tracked once the
								// upload request is accepted.
								uploadUnits.Add((FxReference)(FxDBObject)singleUnit);
							}
							catch (Exception ex)
							{
								string uploadErrorDescription = FxFramework.Framework.Translator.GetLocalizedString("!strErrorUploadingUpgrade", new object[] { singleUnit.Name });
								ShowMessageBox(uploadErrorDescription, ex, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
							}
						}
						break;
					case SpvUpgradeState.Upgrading:
						try
						{
							result = ShowMessageBox("!strMessageBoxCancelUploadFileMessage", "!strMethodSpvRootCancelUploadVersionCaption", MessageBoxIcon.Information, MessageBoxButtons.YesNo, 0);
							if (result == DialogResult.Yes)
							{
								// The unit is untracked before the cancel request, so no
								// completion message follows for it.
								uploadUnits.Remove((FxReference)(FxDBObject)singleUnit);
								((SpvClient)FxFramework.Client).CancelUpgradeFile((FxReference)(FxDBObject)singleUnit);
							}
						}
						catch (Exception ex)
						{
							ShowMessageBox("!strErrorCancelUpgradeUpgrade", ex, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
						}
	
						break;
					case SpvUpgradeState.Waiting:
						ShowMessageBox("!strMessageBoxCancelWaitingToKnowUnitUpgradeStateMessage",
							"!strMessageBoxCancelWaitingToKnowUnitUpgradeStateTitle", MessageBoxIcon.Information, MessageBoxButtons.OK, 0);
						break;
				}
			}
		}

		/// <summary>
		/// Each step sits in its own try block, so a failure to unhook OnQuit or to quit the
		/// browser still leads to disposing the wrapper and clearing the field.
		/// </summary>
		private void CleanUpBrowser()
		{
			try
			{
				iexplorer.OnQuit -= new EventHandler(iexplorer_OnQuit);
			}
			catch (Exception)
			{
			}
			finally
			{
				try
				{
					iexplorer.Quit();
				}
				catch (Exception)
				{
				}
				finally
				{
					if (iexplorer != null)
					{
						iexplorer.Dispose();
						iexplorer = null;
					}
				}
			}
			iexplorer = null;
		}

		/// <summary>
		/// Callback of BeginGetSessionID. After moving to the framework thread it builds the unit's
		/// web URL with the session id and the UI language's two-letter code. The configuration
		/// page locks the screen and logs a remote-settings event. The export page hands the unit
		/// over to the browser and drops the connection right away.
		/// </summary>
		private void OpenIEInfoCompleted(IAsyncResult result)
		{
			if (!((SpvClient)FxFramework.Client).IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new AsyncCallback(OpenIEInfoCompleted), new object[] { result });
				return;
			}
			if (this.connection != null)
			{
				bool isCatchingConnInfo = false;
				if ((result != null) && result.IsCompleted)
				{
					try
					{
						string sessionId = this.connection.EndGetSessionID(result);
						SpvSingleUnit singleUnit = connectedUnit as SpvSingleUnit;
						string configurationComputer = singleUnit.ConnectionAddress;
						short httpPort = singleUnit.GetHttpPort();
						int index = configurationComputer.IndexOf(':');
						string url = String.Empty;
						// The HTTP port is appended only when the address has no port and the unit
						// has one. For example, "unit1" with 80 gives "unit1:80", while
						// "unit1:8080" is kept as is.
						if (index == -1 && httpPort != 0)
						{
							url = configurationComputer + ":" + httpPort.ToString();
						}
						else
						{
							url = configurationComputer;
						}						
						string completeWebPage = "http://" + url + "/cgi-bin/supervisor/main.spy?session=" + sessionId + "&language=" + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

						if (openExportWebPage)
							completeWebPage = "http://" + url + "/cgi-bin/supervisor_export/main.spy?session=" + sessionId + "&language=" + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName + "&supervisor=1";
						
						iexplorer = new FxInternetExplorerWrapper(false);
						// OnQuit is watched only for the configuration page, since closing it must
						// end the connection. The export page is left open independently.
						if(!openExportWebPage)
							iexplorer.OnQuit += new EventHandler(iexplorer_OnQuit);
						iexplorer.Navigate(completeWebPage);
						if (!openExportWebPage)
						{
							ConnectState = 1;
							SetSectionState(unitNeutralSectionName, FxObjectSectionStates.Browsable);
							LockScreen = true;
							// One SpvRemoteSettingsChangedEvent is saved per configuration
							// session. ConnectWebPage or iexplorer_OnQuit stamps its close time
							// and clears it.
							if (remoteSettingsEvent == null)
							{
								remoteSettingsEvent = new SpvRemoteSettingsChangedEvent();
								remoteSettingsEvent.Unit = connectedUnit;
								remoteSettingsEvent.Save();
							}
						}
						else
						{
							try
							{
								if (connection != null)
								{
									UnEngageConnectionEvents(true);
									// CancelLogOut is set before disposing, and the wrapper
									// reference is then dropped without quitting the window, so
									// the exported page keeps its session.
									connection.CancelLogOut = true;
									connection.Dispose();
									connection = null;
								}
							}
							catch { }
							RecoverNormalState();
							iexplorer = null;
						}
						// Clears both web-page flags, which ends the OpeningRemoteWebPage guard in
						// Connect.
						OpeningRemoteWebPage = false;
					}
					catch (Exception)
					{
						isCatchingConnInfo = true;
					}
				}
				else
				{
					isCatchingConnInfo = true;
				}
				if (isCatchingConnInfo)
				{
					ShowMessageBox("!strMessageBoxErrorConfigureUnit", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
					ForceWebPageDisconnect();
					RecoverNormalState();

					if (iexplorer != null)
					{
						iexplorer.Dispose();
						iexplorer = null;
					}
				}
			}
			else
			{
				RecoverNormalState();
				if (iexplorer != null)
				{
					iexplorer.Dispose();
					iexplorer = null;
				}
			}
		}

		/// <summary>
		/// Detaches handlers before disposing, so the disposal does not re-enter Disconnect. A
		/// failing Dispose is ignored and the field is always cleared.
		/// </summary>
		private void ForceWebPageDisconnect()
		{
			if (this.connection != null)
			{
				UnEngageConnectionEvents(true);
				try
				{
					this.connection.Dispose();
				}
				catch { }
				this.connection = null;
			}
		}

		/// <summary>
		/// Callback of the web-page BeginConnect. It stores the connection and attaches the
		/// web-browser event set. Reaching Connected in connection_ConnectionStateChanged then
		/// calls OpenInternetExplorer because a web-page flag is set. Any failure reports a
		/// configuration error and tears everything down.
		/// </summary>
		public void ConfConnectEnded(IAsyncResult result)
		{
			if (!((SpvClient)FxFramework.Client).IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new AsyncCallback(ConfConnectEnded), new object[] { result });
				return;
			}
			if ((result != null) && result.IsCompleted)
			{
				try
				{
					this.connection = ((SpvClient)FxFramework.Framework).EndConnect(result);
					EngageConnectionEvents(true);

					if (this.state != this.connection.State)
					{
						connection_ConnectionStateChanged(this.connection, new SpvConnectionStateChangedEventArgs(this.connection.State));
					}
					if (this.connection.ConnectionError != null)
					{
						connection_ConnectionErrorOccurred(this.connection, new SpvConnectionErrorEventArgs(this.connection.ConnectionError, true));
					}
				}
				catch (Exception)
				{
					if (state != SpvConnectionStates.Disconnected)
						connection_ConnectionStateChanged(connection, new SpvConnectionStateChangedEventArgs(SpvConnectionStates.Disconnected));
					ShowMessageBox("!strMessageBoxErrorConfigureUnit", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
					ForceWebPageDisconnect();
					RecoverNormalState();
					if (iexplorer != null)
					{
						iexplorer.Dispose();
						iexplorer = null;
					}
				}
			}
		}

		bool openExportWebPage = false;
		bool openConfWebPage = false;
		/// <summary>
		/// True while either the configuration or the export page is being opened. The setter can
		/// only clear both flags; setting true is ignored, and the flags are raised directly in
		/// ConnectWebPage.
		/// </summary>
		private bool OpeningRemoteWebPage
		{
			get
			{
				return openExportWebPage || openConfWebPage;
			}
			set
			{
				if (!value)
				{
					openExportWebPage = openConfWebPage = value;
				}
			}
		}

		/// <summary>
		/// Pending BeginGetSessionID operation. RecoverNormalState clears it.
		/// </summary>
		IAsyncResult openIEOperation;
		/// <summary>
		/// Asks the connection for a session id asynchronously. A null async result or an exception
		/// is treated like a failed configuration: message, forced disconnect, recovery and
		/// disposal of any browser.
		/// </summary>
		private void OpenInternetExplorer()
		{
			bool isCatchingConnInfo = false;
			try
			{
				openIEOperation = connection.BeginGetSessionID(connectedUnit, OpenIEInfoCompleted, null);
				if (openIEOperation == null)
				{
					isCatchingConnInfo = true;
				}
			}
			catch (Exception)
			{
				isCatchingConnInfo = true;
			}
			if (isCatchingConnInfo)
			{
				ShowMessageBox("!strMessageBoxErrorConfigureUnit", "!strMessageBoxTitleError", 
					MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
				ForceWebPageDisconnect();
				RecoverNormalState();

				if (iexplorer != null)
				{
					iexplorer.Dispose();
					iexplorer = null;
				}
			}
		}

		public void Configure()
		{
			ConnectWebPage(true);
		}

		/// <summary>
		/// Requires a selected single unit, since the cast result is used directly. With no browser
		/// open it drops any current connection and starts a rights-free connect (interval 0) that
		/// opens the configuration or export page. With a browser already open it acts as a toggle:
		/// it closes the browser and stamps the remote-settings event with the server time.
		/// </summary>
		private void ConnectWebPage(bool openConfiguration)
		{
			
			if (this.connection != null)
			{
				ForceWebPageDisconnect();
				if( state != SpvConnectionStates.Disconnected )
					connection_ConnectionStateChanged( connection, new SpvConnectionStateChangedEventArgs( SpvConnectionStates.Disconnected ) );
			}
			
			// The web page always targets the first selected unit, even when another unit was
			// connected before.
			connectedUnit = (SpvVirtualUnit)this.unitSelection.Selector.Selection[0];
			SpvSingleUnit singleUnit = this.connectedUnit as SpvSingleUnit;
			if (iexplorer == null)
			{
				string connectUnit = singleUnit.ConnectionAddress;
				if (openConfiguration)
				{
					LockScreen = true;
				}
				try
				{
					if (openConfiguration)
					{
						lastConnectionWasConf = true;
						openConfWebPage = true;
					}
					else
					{
						openExportWebPage = true;
					}
					((SpvClient)FxFramework.Framework).BeginConnect(singleUnit,
						connectUnit,
						0,
						false,
						useDefaultPassword,
						ConfConnectEnded, null);
					// The default-password request set by connection_ConnectionErrorOccurred
					// applies to this one attempt only.
					useDefaultPassword = false;
					// Starts the 30-second window after which Connect may abandon a stalled page
					// open.
					timeCheckConfWindow = DateTime.Now;
				}
				catch (Exception)
				{
					ShowMessageBox("!strMessageBoxErrorConfigureUnit", "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
					RecoverNormalState();
				}
			}
			else
			{
				if (iexplorer != null)
				{
					CleanUpBrowser();
				}
				RecoverNormalState();
				if (remoteSettingsEvent != null)
				{
					remoteSettingsEvent.CloseDateTime = FxFramework.Framework.GetServerDateTime();
					remoteSettingsEvent.Update();
					remoteSettingsEvent = null;
				}
			}
		}

		/// <summary>
		/// Connects without the confirmation question, as requested from a unit's own panel.
		/// </summary>
		internal void ConnectFromUnit()
		{
			virtualUnitButtonClicked = true;
			Connect();
		}
										  
		/// <summary>
		/// The name-change handler is only attached for non-web connections, so it is only detached
		/// for them. Detach errors are ignored.
		/// </summary>
		private void UnEngageConnectionEvents(bool isWebBrowser)
		{
			try
			{
				connection.ConnectionErrorOccurred -= new SpvConnectionErrorEventHandler(connection_ConnectionErrorOccurred);
				connection.ConnectionStateChanged -= new SpvConnectionStateChangedEventHandler(connection_ConnectionStateChanged);
				if (!isWebBrowser)
				{
					connection.ConnectionUnitNameChanged -= new SpvUnitNameChangedEventHandler(connection_ConnectionUnitNameChanged);
				}
				connection.Disposed -= new EventHandler(connection_Disposed);
			}
			catch{}
		}

		private void EngageConnectionEvents(bool isWebBrowser)
		{
			if (connection != null)
			{
				connection.ConnectionErrorOccurred += new SpvConnectionErrorEventHandler(connection_ConnectionErrorOccurred);
				connection.ConnectionStateChanged += new SpvConnectionStateChangedEventHandler(connection_ConnectionStateChanged);
				// Name changes are only relevant for a normal connection to a known unit, where
				// connection_ConnectionUnitNameChanged may offer a rename or a disconnect.
				if( !isWebBrowser && connectedUnit!= null)	    
					connection.ConnectionUnitNameChanged += new SpvUnitNameChangedEventHandler(connection_ConnectionUnitNameChanged);
				connection.Disposed += new EventHandler(connection_Disposed);
			}
		}

		private void iexplorer_OnQuit(object sender, EventArgs e)
		{
			//captura el evento de "salir" de la ventana de IE, que indica que
			//el usuario ha cerrado o en su defecto matado por el task manager, la ventana de IE
			//a la que estamos haciendo referencia.
			if (!((SpvClient)FxFramework.Client).IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new EventHandler(iexplorer_OnQuit), new object[0]);
				return;
			}
			// iexplorer is checked so that a late OnQuit after CleanUpBrowser has already run does
			// nothing. Unlike ConnectWebPage, this path stamps the event close time with the local
			// clock.
			if (iexplorer != null)
			{
				CleanUpBrowser();
				ForceWebPageDisconnect();
				RecoverNormalState();
				if (state != SpvConnectionStates.Disconnected)
					connection_ConnectionStateChanged(connection, new SpvConnectionStateChangedEventArgs(SpvConnectionStates.Disconnected));

				if (remoteSettingsEvent != null)
				{
					remoteSettingsEvent.CloseDateTime = DateTime.Now;
					remoteSettingsEvent.Update();
					remoteSettingsEvent = null;
				}
			}
		}

		public void ExportVideo()
		{
			lastConnectionWasConf = false;
			ConnectWebPage(false);
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.Label | FxPropertyWrapperStyle.Group)]
		public FxHighTreeSelectionSection UnitSelection
		{
			get
			{
				return unitSelection;
			}
			set
			{
				unitSelection = value;
			}
		}

		/// <summary>
		/// Requires at least one selected unit. It prefers the cached instance, whose connection
		/// panel is the one on screen, and falls back to the selected instance when the cache lacks
		/// panel detail or its panel is not wired for caption changes.
		/// </summary>
		private SpvVirtualUnit GetSelectedUnitInList()
		{
			SpvVirtualUnit result = (SpvVirtualUnit)((SpvVirtualUnit)this.unitSelection.Selector.Selection[0]).GetCachedVersion();
			if (result.ConnectionPanelDetail == null ||
				(result.ConnectionPanel!= null && !result.ConnectionPanel.ConnectCaptionEventIsEngaged))
				result = (SpvVirtualUnit)this.unitSelection.Selector.Selection[0];		
			return result;
		}

		/// <summary>
		/// On first use, fills connectedAddress from the unit's primary address, then returns it
		/// trimmed. A unit with an empty ConnectionAddress receives that value. A null unit with no
		/// cached address leaves connectedAddress unchanged.
		/// </summary>
		public string GetSelectedIpAddress(SpvSingleUnit singleUnit)
		{
			string response = null;
			if (String.IsNullOrEmpty(connectedAddress) && singleUnit != null)
			{
				SpvConnectionAddress primaryAddress = singleUnit.PrimaryAddress.GetObject() as SpvConnectionAddress;
				connectedAddress = primaryAddress.UnitAddress.Clone() as string;
			}
			response = connectedAddress;
			response = response.Trim();
			if ((singleUnit != null)&&
				(String.IsNullOrEmpty(singleUnit.ConnectionAddress)))
			{
				singleUnit.ConnectionAddress = response;
			}
			return response;
		}
		#endregion
		#region TABS

		/// <summary>
		/// The section properties below share one pattern: the setter raises its changed event only
		/// on a real change. This_SelectedSectionChanged fills them lazily, and Dispose sets them
		/// back to null.
		/// </summary>
		[FxProperty(Wrapper = FxPropertyWrapperStyle.Label | FxPropertyWrapperStyle.Group)]
		public SpvLiveSection LiveSection
		{
			get
			{
				return this.liveSection;
			}
			set
			{
				if (this.liveSection != value)
				{
					this.liveSection = value;
					if (LiveSectionChanged != null)
					{
						LiveSectionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler LiveSectionChanged;

		[FxProperty(Wrapper = FxPropertyWrapperStyle.Label | FxPropertyWrapperStyle.Group)]
		public SpvRecordedSection RecordedSection
		{
			get
			{
				return this.recordedSection;
			}
			set
			{
				if (this.recordedSection != value)
				{
					this.recordedSection = value;
					if (RecordedSectionChanged != null)
					{
						RecordedSectionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler RecordedSectionChanged;

		[FxAccessPermissions(FxAccessLevel.CanExecute, typeof(SpvEventLogPermission))]
		[FxProperty(Wrapper = FxPropertyWrapperStyle.Label | FxPropertyWrapperStyle.Group)]
		public FxHighTreeSelectionSection EventSelection
		{
			get
			{
				return this.eventSelection;
			}
			set
			{
				if (this.eventSelection != value)
				{
					this.eventSelection = value;
					if (EventSelectionChanged != null)
					{
						EventSelectionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler EventSelectionChanged;

		private void Client_EventListMustBeRefreshed(object sender, EventArgs e)
		{
			ReloadEventCollection();
		}

		/// <summary>
		/// Refreshes the event page only when a tree node is selected, because the page collection
		/// shown depends on that node.
		/// </summary>
		public void ReloadEventCollection()
		{
			IFxNode node = null;
			if (this.EventSelection != null &&
				this.EventSelection.Selector != null &&
				this.EventSelection.Selector.FilterEditorAndNodeSelector != null &&
				this.EventSelection.Selector.FilterEditorAndNodeSelector.Tree != null)
			{
				node = this.EventSelection.Selector.FilterEditorAndNodeSelector.Tree.SelectedNode;
			}
			if (node != null)
			{
				EventSelection.Selector.FilterEditorAndNodeSelector.PageCollection.RefreshList();
			}
		}

		/// <summary>
		/// When the selected event template holds a report, asks the user whether to save it before
		/// closing.
		/// </summary>
		private void SaveReportEventIfNeeded()
		{
			if (this.EventSelection != null &&
				this.EventSelection.SelectedObjects != null &&
				this.EventSelection.SelectedObjects.Count > 0)
			{
				SpvTemplateEvents obj = this.EventSelection.SelectedObjects[0] as SpvTemplateEvents;
				if (obj != null)
				{
					SpvReportEvent content = obj.Content as SpvReportEvent;
					if (content != null)
					{
						obj.AskToSaveReport();
					}
				}
			}
		}

		[FxProperty(Wrapper = FxPropertyWrapperStyle.Label | FxPropertyWrapperStyle.Group)]
		public SpvTVMonitors MonitorsSelection
		{
			get
			{
				return this.monitorsSelection;
			}
			set
			{
				if (this.monitorsSelection != value)
				{
					this.monitorsSelection = value;
					if (MonitorsSelectionChanged != null)
					{
						MonitorsSelectionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler MonitorsSelectionChanged;
		#endregion TABS
		#region PATROL
		[FxProperty(Wrapper = FxPropertyWrapperStyle.Label | FxPropertyWrapperStyle.Group)]
		[FxAccessPermissions(FxAccessLevel.CanExecute, typeof(SpvPatrolSectionPermission))]
		public FxHighTreeSelectionSection PatrolSection
		{
			get
			{
				return this.patrolSection;
			}
			set
			{
				if (this.patrolSection != value)
				{
					this.patrolSection = value;
					if (PatrolSectionChanged != null)
					{
						PatrolSectionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler PatrolSectionChanged;

		/// <summary>
		/// Created on first read, so the patrol section label is backed by an instance even before
		/// the patrol tab is opened.
		/// </summary>
		[FxProperty(Section="!strPropertySpvRootPatrolSectionLabel", 
					Wrapper = FxPropertyWrapperStyle.Label)]
		[FxAccessPermissions(FxAccessLevel.FullAccess, typeof(SpvPatrolSectionPermission))]
		public SpvPatrolTraces PatrolTraces
		{
			get
			{
				if (this.patrolTraces == null)
				{
					this.patrolTraces = new SpvPatrolTraces();
				}
				return this.patrolTraces;
			}
		}

		#endregion PATROL
		#region CONFIG

		[FxProperty(NoUI = true, Wrapper = FxPropertyWrapperStyle.Label | FxPropertyWrapperStyle.Group, Setting = FxPropertySettingCategory.Local)]
		public SpvPersistent LocalConfigurationSection
		{
			get
			{
				return this.localConfigurationSection;
			}
			set
			{
				if (this.localConfigurationSection != value)
				{
					this.localConfigurationSection = value;
					if (LocalConfigurationSectionChanged != null)
					{
						LocalConfigurationSectionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler LocalConfigurationSectionChanged;

		[FxProperty(NoUI = true)]
		public bool IsEventSectionSelected
		{
			get
			{
				return this.SelectedSection == eventSectionName;
			}
		}
		#endregion CONFIG
		#region OTROS

		/// <summary>
		/// Pre-fills the unit's video download with the selected recorded camera and a one-minute
		/// window from the time being viewed. For example, 14:30 gives 14:30 to 14:31. Nothing
		/// happens if a download is already queued for the unit or no camera is selected.
		/// </summary>
		private void ChangeDownloadUnitData()
		{
			SpvSingleUnit singleUnit = connectedUnit as SpvSingleUnit;
			if (singleUnit != null && singleUnit.DownloadVideo == SpvDownloadVideoState.NoDownload)
			{
				List<FxReference> cameras = new List<FxReference>();
				FxReference camera = recordedSection.GetSelectedCamera();
				if (camera != null)
				{
					cameras.Add(camera);
					DateTime dateTime = recordedSection.PhotoAndTimeSelector.TimeSelector.RecordedVideoTimeSelector.SelectedTime;
					singleUnit.DownloadVideoSection.ChangeSelectedData(cameras, dateTime, dateTime.AddMinutes(1));
				}
			}
		}

		/// <summary>
		/// Runs on every section switch. It stops live and recorded playback when leaving those
		/// sections, pauses event playback, and prepares a download when leaving recorded. It then
		/// builds the target section on first visit or refreshes it. lastSelection is written at
		/// the end so the next switch still knows where the user came from.
		/// </summary>
		private void this_SelectedSectionChanged(object sender, EventArgs args)
		{
			if (this.SelectedSection != liveSectionName && liveSection != null)
			{
				this.liveSection.RecordAlwaysVideo = false;
				this.liveSection.StopLocalRecording();
				this.liveSection.StopLive();
			}
			if (this.SelectedSection != recordedSectionName && recordedSection != null)
			{
				this.recordedSection.StopLocalRecording();
				this.recordedSection.StopRecorded();
			}

			//para acabar de limpiar y no forzar si se está directamente grabando en local
			if (this.SelectedSection != eventSectionName && this.EventSelection != null &&
				this.EventSelection.SelectedObjects != null &&
				this.EventSelection.SelectedObjects.Count > 0)
			{
				SpvTemplateEvents templates = this.EventSelection.SelectedObjects[0] as SpvTemplateEvents;
				if (templates != null
					&& templates.AllPropeties.LocalRecordingButtons != null
					&& templates.AllPropeties.LocalRecordingButtons.LocalRecordingPlayBackCommands != null)
				{
					templates.AllPropeties.LocalRecordingButtons.LocalRecordingPlayBackCommands.Pause();
				}
			}

			if (connectedUnit != null &&
				lastSelection == recordedSectionName)
			{
				ChangeDownloadUnitData();
			}

			switch (this.SelectedSection)
			{
				case unitSelectionSectionName:
					// For a connected unit group, the first member and then the group are selected
					// in turn, which re-raises the selection changes for the group.
					if (connectedUnit != null && connectedUnit is SpvUnitGroup)
					{
						try
						{
							SpvUnitGroup unitGroup = connectedUnit as SpvUnitGroup;
							if (unitGroup.Units != null)
							{
								unitGroup.Units.GetObjects();
								if (unitGroup.Units.HaveObjects())
								{
									SpvUnitGroupSingleUnit unitSinGroup = unitGroup.Units.Objects[0] as SpvUnitGroupSingleUnit;
									if (unitSinGroup != null)
									{
										this.UnitSelection.Selector.Collection.SelectedRows = new object[] { unitSinGroup.Unit.GetFullObject() as SpvVirtualUnit };
										this.UnitSelection.Selector.Collection.SelectedRows = new object[] { connectedUnit };
									}
								}
							}
						}
						catch { }
					}
					break;
				case liveSectionName:
					if (LiveSection == null)
					{
						LiveSection = new SpvLiveSection();
					}
					LiveSection.PlayLive();
					LiveSection.RecordAlwaysVideo = localConfigurationSection.MiscellaneousSettings.RecAlwaysLiveVideo;
					break;
				case recordedSectionName:
					if (RecordedSection == null)
					{
						RecordedSection = new SpvRecordedSection();
					}
					// The recorded section gets the connection on its first visit. Later visits
					// only refresh its video data.
					if (this.recordedSection.ClientConnection == null)
					{
						this.recordedSection.ClientConnection = this.connection;
					}
					else
					{
						this.recordedSection.ActualizeRecordedVideoData();
					}
					break;
				case eventSectionName:
					if (eventSelection == null)
					{
						// The selected-unit node is shared with AdjustSelectedUnitFilter, which
						// fills its Unit condition. It must exist before the section is built so
						// that call can find it.
						this.selectedUnitFilter = new FxCollection(typeof(SpvUnitEvent), "!strAutofilterSelectedUnit", new string[] { "Type", "Unit", "Camera" });							
						// Users with the programmer permission browse all framework events. Others
						// see unit events, including a node of processed local recordings. The
						// constructor argument is the opposite of selectVAVFilter, which
						// VAVQuickAccess sets while opening the VAV node.
						if (FxFramework.Client.Identity.CheckPermission(typeof(FxProgrammerPermission)))
						{
							eventSelection = new FxHighTreeSelectionSection(typeof(FxEvent), typeof(SpvTemplateEvents), !selectVAVFilter, null,
								new FxCollection(typeof(FxEvent)),
								this.selectedUnitFilter,
								new FxCollection(typeof(FxEvent), "!strAutofilterEventsByType", new string[] { "Type" }),
								new FxCollection(typeof(SpvUnitEvent), "!strAutofilterUnitEventsByUnit", new string[] { "Unit", "Type" }),
								noProcessVavCollection
							);
						}
						else
						{
							FxCollection filterVideoEvents = new FxCollection(typeof(SpvLocalRecordingEvent), "!strVideoEventsByPatrolFilter", new string[] { "Unit", "EventIdentify", "Camera" });
							filterVideoEvents.AddCondition("State", FxOperator.Equals, (int)SpvLocalRecordingEvent.States.Processed);
							eventSelection = new FxHighTreeSelectionSection(typeof(SpvUnitEvent), typeof(SpvTemplateEvents), !selectVAVFilter, null,
								1,
								true,
								new FxCollection(typeof(SpvUnitEvent)),
								this.selectedUnitFilter,
								new FxCollection(typeof(SpvUnitEvent), "!strAutofilterEventsByType", new string[] { "Type", "Unit", "Camera" }),
								new FxCollection(typeof(SpvUnitEvent), "!strAutofilterEventsByUser", new string[] { "UserName" }),
								filterVideoEvents,
								noProcessVavCollection
								);
						}
						
						eventSelection.Selector.PageCollection.PageCollection.ColumnOrder
							= new string[] {"DateAndTime" ,
                                "Name" ,
                                "Unit" , 
                                "MachineName" , 
                                "UserName" , 
                                "Description" ,
                                "Protected"
							};
						// Removes SpvUnitEvent from the tree's node types, the same array copy
						// used for the unit tree in the constructor.
						ArrayList typeswork = new ArrayList(eventSelection.Selector.FilterEditorAndNodeSelector.Tree.TypesShowed);
						typeswork.Remove(typeof(SpvUnitEvent));
						eventSelection.Selector.FilterEditorAndNodeSelector.Tree.TypesShowed = (Type[])typeswork.ToArray(typeof(Type));
						
						AdjustSelectedUnitFilter();
						if (EventSelectionChanged != null)
						{
							EventSelectionChanged(this, EventArgs.Empty);
						}
						// A freshly built section already shows the current filter, so no refresh
						// is pending.
						selectedUnitFilterChanges = false;
					}
					else
					{
						// On later visits the page is refreshed only if the unit filter changed
						// and the page currently shows that filter.
						if (this.EventSelection.Selector.PageCollection != null &&
							this.EventSelection.Selector.PageCollection.PageCollection != null &&
							selectedUnitFilterChanges && 
							this.EventSelection.Selector.PageCollection.PageCollection.Filter.Equals(selectedUnitFilter.Filter))
						{
							selectedUnitFilterChanges = false;
							this.EventSelection.Selector.PageCollection.PageCollection.RefreshList();
						}

					}
					break;
				case monitorsSelectionSectionName:
					if (MonitorsSelection == null)
					{
						MonitorsSelection = new SpvTVMonitors();
					}
					break;
				case patrolSectionName:
					if (PatrolSection == null)
					{
						PatrolSection = new FxHighTreeSelectionSection(typeof(SpvPatrol), null, true, null,
							new FxCollection(typeof(SpvPatrol)));
						
						// The patrol tree also shows single units as nodes under each patrol.
						ArrayList typeswork = new ArrayList(patrolSection.Selector.FilterEditorAndNodeSelector.Tree.TypesShowed);
						typeswork.Add(typeof(SpvSingleUnit));
						patrolSection.Selector.FilterEditorAndNodeSelector.Tree.TypesShowed = (Type[])typeswork.ToArray(typeof(Type));
					}
					break;
			}
			lastSelection = SelectedSection;
		}

		/// <summary>
		/// Names the main viewer after the application. The RunTestScript switch loads the script
		/// assembly by file name and runs it against this object. The event-count timer starts
		/// here, so its two-hour cadence counts from when the view is shown.
		/// </summary>
		protected override void PrepareForView()
		{
			((FxObjectViewer)Viewers[0]).ClassInfo.FxClassAttribute.ObjectName = FxFramework.Framework.ApplicationName;
			BooleanSwitch runTestScriptSwitch = new BooleanSwitch("RunTestScript", null);
			if (runTestScriptSwitch.Enabled)
			{
				base.PrepareForView();
				testScript = (ISpvScript)Activator.CreateInstanceFrom("Supervisor.Script.dll", "CymeNix.Supervisor.Script.SpvScript").Unwrap();
				testScript.Run(this);
			}
			checkUnitsTimer.Start();
		}

		/// <summary>
		/// Saves the unit list's column order and sort for the current security group, creating the
		/// record on first save. Columns are joined with commas, for example [2,0,1] gives "2,0,1",
		/// the form the constructor splits back. The cached copy replaces viewOrder.
		/// </summary>
		protected override void UnprepareForView()
		{
			SpvSecurityGroupsViewOrder config;
			if (viewOrder == null)
			{
				config = new SpvSecurityGroupsViewOrder();
				config.SecurityGroup = FxFramework.Client.Identity.CurrentGroup;
			}
			else
			{
				config = (SpvSecurityGroupsViewOrder)viewOrder.GetEditClone();
			}
			IFxMatrix matrix = UnitSelection.Selector.Collection;
			int[] newColumns = (int[])((ArrayList)matrix.ColumnOrder).ToArray(typeof(int));
			string[] strColumns = new string[newColumns.Length];
			for (int i = 0; i < strColumns.Length; i++)
			{
				strColumns[i] = newColumns[i].ToString();
			}
			config.UnitColumns = String.Join(",", strColumns);
			config.OrderIsAscending = matrix.SortIsAscending;
			config.UnitColumnIndex = matrix.SortColumnIndex;
			config.Save();
			viewOrder = (SpvSecurityGroupsViewOrder)config.GetCachedVersion();
			base.UnprepareForView();
			if (testScript != null)
			{
				testScript.Close();
				testScript = null;
			}
		}

		[FxProperty(Section = "",
				Dock = DockStyle.Bottom, 
				Wrapper = FxPropertyWrapperStyle.Label,
				SeparationHeight= 5)]
		public FxCommandPalette StatusBar
		{
			get
			{
				return statusBar;
			}
			set
			{
				statusBar = value;
			}
		}

		[FxProperty(NoDB= true, NoUI= true)]
		public int ConnectState
		{
			get
			{
				return connectState;
			}
			set
			{
				if (connectState != value)
				{
					connectState = value;
					if (value == 0)
						ConnectCaption = "!strMethodSpvRootConnectCaption";
					else
						ConnectCaption = "!strMethodSpvRootDisconnectCaption";
					if (value == 0)
					{
						this.connectedUnit = null;
					}
					if (ConnectStateChanged != null)
					{
						ConnectStateChanged(this, EventArgs.Empty);
					}
				}
				else
				{
					if (value == 0)
					{
						this.connectedUnit = null;
					}
				}
			}
		}

		public event EventHandler ConnectStateChanged;

		public string ConnectCaption
		{
			get
			{
				// Stores the key and translates it on every read, so a language change applies to
				// the next read.
				return FxFramework.Framework.Translator.GetLocalizedString(this.connectCaption);
			}
			set
			{
				if (this.connectCaption != value)
				{
					this.connectCaption = value;
					if (ConnectCaptionChanged != null)
					{
						ConnectCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler ConnectCaptionChanged;

		[FxCommand(Sites = FxCommandSites.Application | FxCommandSites.Handler, PaletteColor = (int)SupervisorPaletteColors.RectangleInformation1)]
		public void Unit()
		{
		}

		public KnownColor UnitForeColor
		{
			get
			{
				return KnownColor.White;
			}
		}

		public string UnitCaption
		{
			get
			{
				return this.unitCaption;
			}
			set
			{
				if (this.unitCaption != value)
				{
					this.unitCaption = value;
					if (UnitCaptionChanged != null)
					{
						UnitCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler UnitVisibleChanged;
		public bool UnitVisible
		{
			get
			{
				return this.unitVisible;
			}
			set
			{
				if (this.unitVisible != value)
				{
					this.unitVisible = value;
					if (UnitVisibleChanged != null)
					{
						UnitVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		
		public event EventHandler UnitCaptionChanged;

		[FxCommand(Sites = FxCommandSites.Application | FxCommandSites.Handler, PaletteColor= (int)SupervisorPaletteColors.RectangleInformation2)]
		public void UserNameApp()
		{
		}

		public KnownColor UserNameAppForeColor
		{
			get
			{
				return KnownColor.White;
			}
		}

		public string UserNameAppCaption
		{
			get
			{
				return this.userNameAppCaption;
			}
			set
			{
				if (this.userNameAppCaption != value)
				{
					this.userNameAppCaption = value;
					if (UserNameAppCaptionChanged != null)
					{
						UserNameAppCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler UserNameAppCaptionChanged;
		public event EventHandler UserNameAppVisibleChanged;
		
		public bool UserNameAppVisible
		{
			get
			{
				return this.userNameAppVisible;
			}
			set
			{
				if (this.userNameAppVisible != value)
				{
					this.userNameAppVisible = value;
					if (UserNameAppVisibleChanged != null)
					{
						UserNameAppVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Caption format: user name, " - ", workstation name.
		/// </summary>
		private string GetUserAndAppInfo()
		{
			return FxFramework.Client.Identity.UserName + " - " + FxFramework.Client.WorkstationName;
		}

		[FxCommand(Sites = FxCommandSites.Application | FxCommandSites.Handler, PaletteColor = (int)SupervisorPaletteColors.RectangleInformation3)]
		public void TextMessages()
		{
		}

		public KnownColor TextMessagesForeColor
		{
			get
			{
				return KnownColor.White;
			}
		}

		public string TextMessagesCaption
		{
			get
			{
				return this.textMessagesCaption;
			}
			// Unlike the other captions, it raises its changed event on every set, so clearing or
			// repeating the same message still updates the palette.
			set
			{
				this.textMessagesCaption = value;
				if (TextMessagesCaptionChanged != null)
				{
					TextMessagesCaptionChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler TextMessagesCaptionChanged;
		public event EventHandler TextMessagesVisibleChanged;
		
		public bool TextMessagesVisible
		{
			get
			{
				return this.textMessagesVisible;
			}
			set
			{
				if (this.textMessagesVisible != value)
				{
					this.textMessagesVisible = value;
					if (TextMessagesVisibleChanged != null)
					{
						TextMessagesVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		private delegate void ShowMessageDelegate(string message);
		/// <summary>
		/// Marshals to the framework thread and queues the message. When the queue goes from empty
		/// to one item, the dispatcher is kicked directly; otherwise the running timer drains it.
		/// </summary>
		public void ShowMessage(String message)
		{
			if (!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new ShowMessageDelegate(ShowMessage), new object[] { message });
                
				return;
			}
			messageList.Add(message);
			if (messageList.Count == 1)
			{
				dispachMessages_Tick(this, EventArgs.Empty);
			}
		}

		private void Framework_InformationPassed(object sender, FxInformationPassedEventArgs e)
		{
			this.ShowMessage(FxFramework.Framework.Translator.GetLocalizedString(e.Information.Text, (object[])e.Information.TextArguments));
		}

		/// <summary>
		/// Shows one queued message every 500 ms. Once the queue is empty it counts six idle ticks,
		/// about 3 seconds, clears the caption and leaves the timer stopped. For example, messages
		/// A and B appear at 0 and 0.5 s and are cleared at about 3.5 s.
		/// </summary>
		private void dispachMessages_Tick(object sender, EventArgs e)
		{
			dispachMessages.Stop();
			dispachMessages.Interval = 500;
			if (messageList.Count > 0)
			{
				TextMessagesCaption = (String)messageList[0];

				messageList.RemoveAt(0);
				tickCounter = 0;
				dispachMessages.Start();
			}
			else
			{
				tickCounter++;
				if (tickCounter >= 6)
				{
					TextMessagesCaption = "";
					tickCounter = 0;
				}
				else
				{
					dispachMessages.Start();
				}
			}
		}

		private SpvUpgradesWrapper upgradeWrapper;
		[FxProperty(NoUI = true)]
		public SpvUpgradesWrapper UpgradeWrapper
		{
			get
			{
				return this.upgradeWrapper;
			}
		}
		#endregion
		#region ALERTA TAMAÑO BASE DE DATOS
		/// <summary>
		/// Recomputes the alert and, if the delete dialog is open, pushes the new data, backup,
		/// external-file and free-disk sizes to it.
		/// </summary>
		private void Framework_DatabaseInformationChanged(object sender, EventArgs e)
		{
			RefreshDatabaseSizeAlert();
			if (this.LocalConfigurationSection != null &&
				this.LocalConfigurationSection.AdvancedSettings.DatabaseSettings.DeletingForm != null)
			{
				FxDatabaseInformation directry = FxFramework.Client.DatabaseInformation;
				this.LocalConfigurationSection.AdvancedSettings.DatabaseSettings.DeletingForm.UpdateSizeInformation(
					directry.DataFileSize, 
					directry.BackupFileSize, 
					directry.ExternalFilesSize, 
					directry.FreeDisk);
			}
		}

		/// <summary>
		/// Recounts synchronously, so callers get the current number instead of the two-hourly
		/// value.
		/// </summary>
		public int GetEventsNumber()
		{
			checkUnitsTimer_Tick(this, EventArgs.Empty);
			return this.eventsNumber;
		}

		/// <summary>
		/// Counts every SpvUnitEvent with an empty filter, then re-evaluates the alert. Failures
		/// are traced and the previous count is kept.
		/// </summary>
		private void checkUnitsTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				FxFilter filter = new FxFilter(typeof(SpvUnitEvent));
				this.eventsNumber = FxFramework.Client.GetObjectsNumber(filter);
				RefreshDatabaseSizeAlert();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error while actualize unit state to left: " + ex.Message);
			}
		}

		/// <summary>
		/// Repeats the limit warnings that still apply and then opens the event-log deletion of the
		/// database settings.
		/// </summary>
		[FxCommand(Sites = FxCommandSites.Application | FxCommandSites.Handler, ToolTipTitle="!strMessageBoxTitleDBSizeExceeded", ToolTipText="!strMethodSpvRootDatabaseSizeAlertFailCaption", ToolTipIcon = ToolTipIcon.Warning, ToolTipProperty = "state", ToolTipActionValue = 1, PaletteColor = (int)SupervisorPaletteColors.RectangleAlert)]
		[FxAccessPermissions(FxAccessLevel.FullAccess, typeof(FxApplicationConfigurationPermission))]
		public void DatabaseSizeAlert()
		{
			if (this.eventsNumber > MaxEventsNumber)
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxMessageEventsNumberWarning", null, "!strMessageBoxTitleEventsNumberWarning", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
			if (FxFramework.Client.DatabaseInformation.FreeDisk / (1024 * 1024) < MinFreeSize)
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxMessageFreeDiskWarning", null, "!strMessageBoxTitleFreeDiskWarning", MessageBoxIcon.Warning, MessageBoxButtons.OK, 0);
			LocalConfigurationSection.AdvancedSettings.DatabaseSettings.DeleteEventlogDatabase();
		}

		public event EventHandler DatabaseSizeAlertVisibleChanged;
		public bool DatabaseSizeAlertVisible
		{
			get
			{
				return this.databaseSizeAlertVisible;
			}
			set
			{
				if (this.databaseSizeAlertVisible != value)
				{
					this.databaseSizeAlertVisible = value;
					if (DatabaseSizeAlertVisibleChanged != null)
					{
						DatabaseSizeAlertVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler DatabaseSizeAlertStateChanged;

		/// <summary>
		/// The state is 0 only when the maximum size is not reached, the event count is within
		/// MaxEventsNumber and the free disk is at least MinFreeSize megabytes. For example, 4000
		/// MB free with the default 5000 gives 1.
		/// </summary>
		private void RefreshDatabaseSizeAlert()
		{
			int newState;
			if (!FxFramework.Client.DatabaseInformation.MaximumDatabaseSizeReached && 
				this.eventsNumber <= MaxEventsNumber && 
				FxFramework.Client.DatabaseInformation.FreeDisk / (1024 * 1024) >= MinFreeSize)
			{
				newState = 0;
			}
			else
			{
				newState = 1;
			}
			this.DatabaseSizeAlertState = newState;
		}

		[FxProperty(NoUI = true)]
		public int DatabaseSizeAlertState
		{
			get
			{
				return this.databaseSizeAlertState;
			}
			set
			{
				// The compaction offer runs only on the transition into a nonzero state, not again
				// while it stays there. The data file size is converted to megabytes; 1.5 GB gives
				// 1536 MB, which is above 1024 and triggers the question.
				if (this.databaseSizeAlertState != value)
				{
					this.databaseSizeAlertState = value;
					if (this.databaseSizeAlertState == 0)
					{
						this.DatabaseSizeAlertCaption = "!strMethodSpvRootDatabaseSizeAlertCaption";
					}
					else
					{
						this.DatabaseSizeAlertCaption = "!strMethodSpvRootDatabaseSizeAlertFailCaption";
					}
					if (this.DatabaseSizeAlertStateChanged != null)
					{
						this.DatabaseSizeAlertStateChanged(this, EventArgs.Empty);
					}
					if (this.databaseSizeAlertState != 0)
					{
						FxDatabaseInformation info = FxFramework.Client.DatabaseInformation;
						double dataFileSizeMegaBytes = info.DataFileSize / 1048576.0;
						if (dataFileSizeMegaBytes > 1024)
						{
							DialogResult resultOfShowing = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionWarningSizeDatabase", null, "!strMessageBoxTitleDBSizeCritical", MessageBoxIcon.Warning, MessageBoxButtons.YesNo, 0);
							if (resultOfShowing == DialogResult.Yes)
							{
								try
								{
									FxFramework.Client.CompactDatabase();
								}
								catch (Exception ex)
								{
									FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionErrorCompactDatabase", ex.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
								}
							}
						}
					}
				}
			}
		}

		public string DatabaseSizeAlertCaption
		{
			get
			{
				return this.databaseSizeAlertCaption;
			}
			set
			{
				if (this.databaseSizeAlertCaption != value)
				{
					this.databaseSizeAlertCaption = value;
					if (DatabaseSizeAlertCaptionChanged != null)
					{
						DatabaseSizeAlertCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler DatabaseSizeAlertCaptionChanged;
		#endregion ALERTA TAMAÑO BASE DE DATOS
		#region ALERTAS DE VAV
		/// <summary>
		/// Opens the event section on the unprocessed-VAV node. The node is selected both before
		/// and after switching, because the switch may build the section. The last announced VAV is
		/// reselected if it is still unprocessed; otherwise the first row is selected. A clone is
		/// taken first because selectedEvent can be replaced meanwhile.
		/// </summary>
		[FxAccessPermissions(FxAccessLevel.CanExecute, typeof(SpvEventLogPermission))]
		[FxCommand(Sites = FxCommandSites.Application | FxCommandSites.Handler, ToolTipTitle = "!strMessageBoxTitleVavsPending", ToolTipText = "!strMessageBoxMessageVavsPending", ToolTipIcon = ToolTipIcon.Warning, ToolTipProperty = "state", ToolTipActionValue = 1, PaletteColor = (int)SupervisorPaletteColors.ArrowUp)]
		public void VAVQuickAccess()
		{
			SpvVAVEvent eventCopy = (selectedEvent != null) ? selectedEvent.Clone() as SpvVAVEvent : null;
			selectVAVFilter = true;
			if (eventSelection != null &&
				eventSelection.Selector != null &&
				eventSelection.Selector.FilterEditorAndNodeSelector != null)
			{
				eventSelection.Selector.FilterEditorAndNodeSelector.Tree.SelectedNode = noProcessVavCollection;
			}
			SelectedSection = eventSectionName;
			selectVAVFilter = false;
			eventSelection.Selector.FilterEditorAndNodeSelector.Tree.SelectedNode = noProcessVavCollection;
			if (eventCopy != null &&
				!eventCopy.Processed &&
				eventSelection.Selector.PageCollection != null &&
				eventSelection.Selector.PageCollection.PageCollection != null)
			{
				eventSelection.Selector.PageCollection.PageCollection.SelectedRow = eventCopy.GetFullObject();
			}
			else
			{
				eventSelection.Selector.PageCollection.PageCollection.SelectItemIndex(0);
			}
			((SpvClient)FxFramework.Client).ForceToCheckPendingVAVs();
		}

		private void Client_VAVProcessPendingChanged(object sender, EventArgs e)
		{
			VAVQuickAccessState = FxFramework.Client.VAVProcessPending ? 1 : 0;
		}

		public event EventHandler VAVQuickAccessVisibleChanged;
		public bool VAVQuickAccessVisible
		{
			get
			{
				return this.vavQuickAccessVisible;
			}
			set
			{
				if (this.vavQuickAccessVisible != value)
				{
					this.vavQuickAccessVisible = value;
					if (VAVQuickAccessVisibleChanged != null)
					{
						VAVQuickAccessVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		[FxProperty(NoUI=true)]
		public int VAVQuickAccessState
		{
			get
			{
				return this.vavQuickAccessState;
			}
			set
			{
				// Pending VAVs enable the command and the sound. A ringing state 1 becomes 1
				// unless muted (2), and the alternate palette is used unless VAVs are processed
				// automatically. With none pending, a ringing sound drops to 0 and the normal
				// palette returns.
				if (this.vavQuickAccessState != value)
				{
					this.vavQuickAccessState = value;
					if (this.vavQuickAccessState == 0)
					{
						this.VAVQuickAccessEnabled = false;
						this.VAVSoundEnabled = false;
						if (this.VAVSoundState == 1)
						{
							this.VAVSoundState = 0;
						}
						statusBar.UseAlternateCommandPalette = false;
					}
					else
					{
						this.VAVQuickAccessEnabled = true;
						this.VAVSoundEnabled = true;
						if (this.VAVSoundState == 2)
						{
							VAVSoundState = 2;
						}
						else
						{
							this.VAVSoundState = 1;
						}
						if (!localConfigurationSection.MiscellaneousSettings.ProcessVAVAuto)
							statusBar.UseAlternateCommandPalette = true;
					}
					if (this.VAVQuickAccessStateChanged != null)
					{
						this.VAVQuickAccessStateChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler VAVQuickAccessStateChanged;

		public string VAVQuickAccessCaption
		{
			get
			{
				return this.vavQuickAccessCaption;
			}
			set
			{
				if (this.vavQuickAccessCaption != value)
				{
					this.vavQuickAccessCaption = value;
					if (this.VAVQuickAccessCaptionChanged != null)
					{
						this.VAVQuickAccessCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler VAVQuickAccessCaptionChanged;
		public event EventHandler VAVQuickAccessChanged;

		public bool VAVQuickAccessEnabled
		{
			get
			{
				return this.vavQuickAccessEnabled;
			}
			set
			{
				if (this.vavQuickAccessEnabled != value)
				{
					this.vavQuickAccessEnabled = value;
					if (VAVQuickAccessChanged != null)
					{
						VAVQuickAccessChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Cycles the sound state. While VAVs are pending: 0 goes to 2, 1 goes to 0 (silence this
		/// alarm) and 2 goes to 1. With none pending: 0 or 1 go to 2 and 2 goes to 0.
		/// </summary>
		[FxCommand(Sites = FxCommandSites.Application | FxCommandSites.Handler, PaletteColor = (int)SupervisorPaletteColors.NoVAVSoundIcon)]
		public void VAVSound()
		{
			if (this.vavQuickAccessState == 1)
			{
				switch (this.VAVSoundState)
				{
					case 0:
						this.VAVSoundState = 2;
						break;
					case 1:
						this.VAVSoundState = 0;
						break;
					case 2:
						this.VAVSoundState = 1;
						break;
				}
			}
			else
			{
				switch (this.VAVSoundState)
				{
					case 0:
					case 1:
						this.VAVSoundState = 2;
						break;
					case 2:
						this.VAVSoundState = 0;
						break;
				}
			}
		}

		public event EventHandler VAVSoundVisibleChanged;
		
		public bool VAVSoundVisible
		{
			get
			{
				return this.vavSoundVisible;
			}
			set
			{
				if (this.vavSoundVisible != value)
				{
					this.vavSoundVisible = value;
					if (VAVSoundVisibleChanged != null)
					{
						VAVSoundVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool VAVSoundEnabled
		{
			get
			{
				return this.vavSoundEnabled;
			}
			set
			{
				if (this.vavSoundEnabled != value)
				{
					this.vavSoundEnabled = value;
					if (VAVSoundEnabledChanged != null)
					{
						VAVSoundEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler VAVSoundEnabledChanged;

		[FxProperty(NoUI = true)]
		public int VAVSoundState
		{
			get
			{
				return this.vavSoundState;
			}
			set
			{
				// 0 is idle, 1 is ringing and 2 is muted. Only 2 sets the client's VAVSoundOff
				// flag, which the constructor reads back. The player loops only in state 1. A
				// missing sound file shows an error naming VAV_FILE, and other playback errors are
				// ignored.
				if (this.vavSoundState != value)
				{
					this.vavSoundState = value;
					switch (vavSoundState)
					{
						case 0:
							this.VAVSoundCaption = "!strMethodSpvRootVAVSoundAlwaysOffCaption";
							((SpvClient)FxFramework.Framework).VAVSoundOff = false;
							break;
						case 1:
							this.VAVSoundCaption = "!strMethodSpvRootVAVSoundOffCaption";
							((SpvClient)FxFramework.Framework).VAVSoundOff = false;
							break;
						case 2:
							this.VAVSoundCaption = "!strMethodSpvRootVAVSoundCaption";
							((SpvClient)FxFramework.Framework).VAVSoundOff = true;
							break;
					}
					try
					{
						if (this.player != null)
						{
							if (vavSoundState == 1)
								player.PlayLooping();
							else
								player.Stop();
						}
					}
					catch (Exception ex)
					{
						if (ex.GetType() == typeof(FileNotFoundException))
						{
							String message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorVAVFileNotFound", new object[] { VAV_FILE });
							ShowMessageBox(message, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
						}
					}
					if (this.VAVSoundStateChanged != null)
					{
						this.VAVSoundStateChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler VAVSoundStateChanged;

		public string VAVSoundCaption
		{
			get
			{
				return this.vavSoundCaption;
			}
			set
			{
				if (this.vavSoundCaption != value)
				{
					this.vavSoundCaption = value;
					if (this.VAVSoundCaptionChanged != null)
					{
						this.VAVSoundCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler VAVSoundCaptionChanged;
		#endregion ALERTAS DE VAV

		#region Alerta de nuevo CriticalUpgrade
		private void Client_HaveCriticalVersionChanged(object sender, EventArgs e)
		{
			UpgradeState = FxFramework.Client.HaveCriticalVersion ? 1 : 0;
		}

		private delegate void ButtonDelegate();
		/// <summary>
		/// The delegate's BeginInvoke runs Upgrade on a pool thread, and Upgrade immediately
		/// re-posts itself to the framework thread, so the call returns without waiting for the
		/// dialog.
		/// </summary>
		public void BeginUpgrade()
		{
			ButtonDelegate result = new ButtonDelegate(Upgrade);
			result.BeginInvoke(null, null);			
		}

		[FxAccessPermissions(FxAccessLevel.FullAccess, typeof(SpvUpgradesPermission))]
		[FxCommand(ToolTipIcon = ToolTipIcon.Warning, ToolTipTitle = "!strMessageTitleCriticalUpgradesPending", ToolTipText = "!strCaptionCriticalUpgradesPending", ToolTipProperty = "state", ToolTipActionValue = 1, Sites = FxCommandSites.Application | FxCommandSites.Handler, PaletteColor = (int)SupervisorPaletteColors.Upgrades)]
		public void Upgrade()
		{
			if (!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new ButtonDelegate(Upgrade), null);
				return;
			}
			// upgradeWrapper is non-null only while the modal dialog is open, which is when
			// Client_UpdateVersionListChanged swaps in a fresh version list.
			this.upgradeWrapper = new SpvUpgradesWrapper();
			this.upgradeWrapper.Upgrades = new SpvUpgrades();
			this.upgradeWrapper.Upgrades.UpdateVersionList = ((SpvClient)FxFramework.Framework).UpdateVersionList;			

			using (FxForm viewer = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.ModalDialog, new object[] { this.upgradeWrapper }, null, false))
			{
				viewer.ShowDialog();
			}
			this.upgradeWrapper = null;
		}
    
		[FxProperty(NoUI = true)]
		public int UpgradeState
		{
			get
			{
				return this.upgradeState;
			}
			set
			{
				if (this.upgradeState != value)
				{
					this.upgradeState = value;
					// Any nonzero state selects the critical-upgrades caption.
					switch (upgradeState)
					{
						case 0:
							this.UpgradeCaption = "!strCaptionShowUpgrades";
							break;
						default:
							this.UpgradeCaption = "!strCaptionCriticalUpgradesPending";
							break;
					}
					if (this.UpgradeStateChanged != null)
					{
						this.UpgradeStateChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler UpgradeStateChanged;
		public string UpgradeCaption
		{
			get
			{
				return this.upgradeCaption;
			}
			set
			{
				if (this.upgradeCaption != value)
				{
					this.upgradeCaption = value;
					if (this.UpgradeCaptionChanged != null)
					{
						this.UpgradeCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler UpgradeCaptionChanged;

		/// <summary>
		/// AddConfUnit and RemoveConfUnit keep uploadConfUnits free of duplicates. Only units in
		/// that list receive configuration upload messages.
		/// </summary>
		public void AddConfUnit(FxReference unit)
		{
			if (!uploadConfUnits.Contains(unit))
			{
				uploadConfUnits.Add(unit);
			}
		}

		public void RemoveConfUnit(FxReference unit)
		{
			if (uploadConfUnits.Contains(unit))
			{
				uploadConfUnits.Remove(unit);
			}
		}

		/// <summary>
		/// Reports only on transfers this screen started: upgrades tracked in uploadUnits or
		/// configurations in uploadConfUnits. An error, a cancellation or negative progress, or
		/// progress 100 ends tracking and shows a message. Intermediate progress such as 40 shows
		/// nothing.
		/// </summary>
		private void Client_SetUploadInfoChanged(object sender, FxUploadInfoEventArgs e)
		{
			if ((uploadUnits.Contains(e.Unit) && e.IsUpgrade) ||
				(uploadConfUnits.Contains(e.Unit) && !e.IsUpgrade))
			{
				string message;
				FxDBObject o = e.Unit.GetDBObject();
				string name = (o != null) ? o.Name : "";
				if (e.Exception != null)
				{
					if (e.IsUpgrade)
					{
						uploadUnits.Remove(e.Unit);
					}
					else
					{
						RemoveConfUnit(e.Unit);
					}
					// Walks the InnerException chain for FxInvalidSessionException. Only that
					// failure offers a retry with the default password, and not for a template
					// send that has no template to resend.
					Exception ex = e.Exception;
					FxInvalidSessionException forced = ex as FxInvalidSessionException;
					while (forced == null && ex.InnerException != null)
					{
						ex = ex.InnerException;
						forced = ex as FxInvalidSessionException;
					}
					bool asksAgain = true;
					if (forced == null)
					{
						asksAgain = false;
					}
					else if ((SpvSendConfOptions)e.SendConfOptions == SpvSendConfOptions.SendTemplate && e.SendTemplate == null)
					{
						asksAgain = false;
					}
					GetSelectedUnitInList();
					if(asksAgain)
					{
						DialogResult result = ShowMessageBox("!strMessageUseDefaultPwd", "!strMessageBoxErrorConnect", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 0);
						if (result == DialogResult.Yes)
						{
							// Resends with the same option and template, with the last argument
							// true for the default password. The method then returns, so no error
							// box follows.
							switch((SpvSendConfOptions)e.SendConfOptions)
							{
								case SpvSendConfOptions.SendLastConfiguration:
									((SpvClient)FxFramework.Framework).SendConfiguration(e.Unit, SpvSendConfOptions.SendLastConfiguration, null, true);
									break;
								case SpvSendConfOptions.SendBeforeLastConfiguration:
									((SpvClient)FxFramework.Framework).SendConfiguration(e.Unit, SpvSendConfOptions.SendBeforeLastConfiguration, null, true);
									break;
								case SpvSendConfOptions.SendTemplate:
									((SpvClient)FxFramework.Framework).SendConfiguration(e.Unit, SpvSendConfOptions.SendTemplate, e.SendTemplate, true);
									break;
							}
						}
						return;
					}
					if (e.IsUpgrade)
					{
						message = FxFramework.Framework.Translator.GetLocalizedString("!strErrorUploadingUpgrade", new object[] { name });
					}
					else
					{
						message = FxFramework.Framework.Translator.GetLocalizedString("!strErrorUploadingConfiguration", new object[] { name });
					}
					ShowMessageBox(message, e.Exception, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
					return;
				}
				if (e.CancelUpload || e.Progress < 0)
				{
					if (e.IsUpgrade)
					{
						uploadUnits.Remove(e.Unit);
					}
					else
					{
						RemoveConfUnit(e.Unit);
					}
					if (e.IsUpgrade)
					{
						message = FxFramework.Framework.Translator.GetLocalizedString("!strErrorUpgradeCancelled", new object[] { name });
					}
					else
					{
						message = FxFramework.Framework.Translator.GetLocalizedString("!strErrorUploadConfigurationCancelled", new object[] { name });
					}
					ShowMessageBox(message, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
				}
				else if (e.Progress == 100)
				{
					if (e.IsUpgrade)
					{
						uploadUnits.Remove(e.Unit);
					}
					else
					{
						RemoveConfUnit(e.Unit);
					}
					if (e.IsUpgrade)
					{
						message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxUploadCompletedDescription", new object[] { name });
					}
					else
					{
						message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxUploadConfigurationDescription", new object[] { name });
					}
					ShowMessageBox(message, "!strMessageBoxUploadCompletedTitle", MessageBoxIcon.Information, MessageBoxButtons.OK, 0);
				}
			}
		}
		
		/// <summary>
		/// Runs only while the upgrades dialog is open. It replaces the Upgrades object, with the
		/// new list and last error, that the dialog shows.
		/// </summary>
		private void Client_UpdateVersionListChanged(object sender, System.EventArgs e)
		{
			if (this.upgradeWrapper != null)
			{
				SpvUpgrades upgrades = new SpvUpgrades();
				upgrades.UpdateVersionList = ((SpvClient)FxFramework.Framework).UpdateVersionList;
				upgrades.LastError = ((SpvClient)FxFramework.Framework).UpdateLastError;
				this.upgradeWrapper.Upgrades = upgrades;
			}
		}


		#endregion Alerta de nuevo CriticalUpgrade

		#region Hora local
		[FxCommand(Sites = FxCommandSites.Application | FxCommandSites.Handler, PaletteColor = (int)SupervisorPaletteColors.Calendar)]
		public void LocalTime()
		{
		}

		public KnownColor LocalTimeForeColor
		{
			get
			{
				return KnownColor.White;
			}
		}

		public string LocalTimeCaption
		{
			get
			{
				return this.localTimeCaption;
			}
			set
			{
				if (this.localTimeCaption != value)
				{
					this.localTimeCaption = value;
					if (this.LocalTimeCaptionChanged != null)
					{
						this.LocalTimeCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler LocalTimeCaptionChanged;

		/// <summary>
		/// Formats hours and minutes with two digits each and the culture's time separator. The
		/// interval is set to the seconds left in the minute. For example, at 10:41:35 it becomes
		/// 25 s, so the next tick falls at 10:42:00.
		/// </summary>
		private void updateLocalTimer_Tick(object sender, EventArgs e)
		{
			this.LocalTimeCaption = DateTime.Now.Hour.ToString("00") + CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator + DateTime.Now.Minute.ToString("00");
			updateLocalTimer.Interval = (60 - DateTime.Now.Second) * 1000;
		}
		#endregion Hora local

		#region VAVMonitor
		[FxCommand(Sites = FxCommandSites.Application | FxCommandSites.Handler, PaletteColor = (int)SupervisorPaletteColors.CaptureMonitor)]
		public void CaptureVAVMonitor()
		{
			// Toggles between asking the client to capture a monitor and letting VAVs arrive. The
			// local state is flipped after the request and is also reset by
			// Client_MonitorVAVStateChanged.
			if (CaptureVAVMonitorState == 0)
			{
				FxFramework.Client.MonitorVAVState = FxMonitorVAVState.CaptureMonitor;
			}
			else
			{
				FxFramework.Client.MonitorVAVState = FxMonitorVAVState.LetVAVsArrive;
			}


			if (CaptureVAVMonitorState == 0)
			{
				CaptureVAVMonitorState = 1;
			}
			else
			{
				CaptureVAVMonitorState = 0;
			}
		}

		/// <summary>
		/// 0 shows the capture caption and 1 shows the retrieve caption.
		/// </summary>
		[FxProperty(NoUI = true)]
		public int CaptureVAVMonitorState
		{
			get
			{
				return captureVAVMonitorState;
			}
			set
			{
				if (this.captureVAVMonitorState != value)
				{
					captureVAVMonitorState = value;
					if (this.captureVAVMonitorState == 0)
					{
						this.CaptureVAVMonitorCaption = "!strMethodSpvRootCaptureVAVMonitorCaption";
					}
					else
					{
						this.CaptureVAVMonitorCaption = "!strMethodSpvRootRetrieveVAVMonitorCaption";
					}
					if (this.CaptureVAVMonitorStateChanged != null)
					{
						this.CaptureVAVMonitorStateChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler CaptureVAVMonitorStateChanged;
		public event EventHandler CaptureVAVMonitorEnabledChanged;
		
		public bool CaptureVAVMonitorEnabled
		{
			get
			{
				return this.captureVAVMonitorEnabled;
			}
			set
			{
				if (this.captureVAVMonitorEnabled != value)
				{
					this.captureVAVMonitorEnabled = value;
					if (this.CaptureVAVMonitorEnabledChanged != null)
					{
						this.CaptureVAVMonitorEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public string CaptureVAVMonitorCaption
		{
			get
			{
				return this.captureVAVMonitorCaption;
			}
			set
			{
				if (this.captureVAVMonitorCaption != value)
				{
					this.captureVAVMonitorCaption = value;
					if (this.CaptureVAVMonitorCaptionChanged != null)
					{
						this.CaptureVAVMonitorCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler CaptureVAVMonitorCaptionChanged;
		
		public bool CaptureVAVMonitorVisible
		{
			get
			{
				return this.captureVAVMonitorVisible;
			}
			set
			{
				if (this.captureVAVMonitorVisible != value)
				{
					this.captureVAVMonitorVisible = value;
					if (this.CaptureVAVMonitorVisibleChanged != null)
					{
						this.CaptureVAVMonitorVisibleChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler CaptureVAVMonitorVisibleChanged;
		#endregion VAVMonitor

		#region Alerta de nueva noticia
		/// <summary>
		/// The news command shows the unread caption while the client reports unread news.
		/// </summary>
		private void Client_NewsUnreadedChanged(object sender, EventArgs e)
		{
			NewsState = FxFramework.Client.NewsUnreaded ? 1 : 0;
		}

		[FxCommand(ToolTipIcon = ToolTipIcon.Info, ToolTipTitle = "!strTooltipTitleNewsPendingToRead", ToolTipText = "!strTooltipTextNewsPendingToRead", ToolTipProperty = "state", ToolTipActionValue = 1, Sites = FxCommandSites.Application | FxCommandSites.Handler, PaletteColor = (int)SupervisorPaletteColors.News)]
		public void News()
		{
			// Marshals to the framework thread, then shows the news viewer as a modal dialog.
			if (!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new ButtonDelegate(News), null);
				return;
			}
			SpvNewsViewerWrapper data = new SpvNewsViewerWrapper();
			using (FxForm viewer = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.ModalDialog, new object[] { data }, null, false))
			{
				viewer.ShowDialog();
			}
		}

		[FxProperty(NoUI = true)]
		public int NewsState
		{
			get
			{
				return this.newsState;
			}
			set
			{
				if (this.newsState != value)
				{
					this.newsState = value;
					if (this.newsState == 0)
					{
						this.NewsCaption = "!strMethodSpvRootAllNewsReadedCaption";
					}
					else
					{
						this.NewsCaption = "!strMethodSpvRootNewsToReadCaption";
					}
					if (this.NewsStateChanged != null)
					{
						this.NewsStateChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler NewsStateChanged;

		public string NewsCaption
		{
			get
			{
				return this.newsCaption;
			}
			set
			{
				if (this.newsCaption != value)
				{
					this.newsCaption = value;
					if (this.NewsCaptionChanged != null)
					{
						this.NewsCaptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler NewsCaptionChanged;

		/// <summary>
		/// Reads the ShowSupervisorInfo application setting on every access; only the exact value
		/// "1" makes the command visible.
		/// </summary>
		public bool NewsVisible
		{
			get
			{
				return System.Configuration.ConfigurationManager.AppSettings["ShowSupervisorInfo"] == "1";
			}
		}
		#endregion  Alerta de nueva noticia
		
		#region Private methods
		private bool LockScreen
		{
			set
			{
				// Acts only on a change. With a connected unit, the unit selector and the address,
				// configure and export buttons are disabled while locked, and the connect button
				// caption is switched. The cached unit is used when it has panel detail.
				if (lockScreen != value)
				{
					lockScreen = value;
					if( unitSelection != null && unitSelection.Selector != null && unitSelection.Selector.Selection != null )
					{
						if (unitSelection.Selector.Selection.Count > 0 || connectedUnit != null)
						{
							if (connectedUnit != null)
							{
								SpvVirtualUnit cachedUnitToLock = (SpvVirtualUnit)connectedUnit.GetCachedVersion();
								if(cachedUnitToLock.ConnectionPanelDetail==null)
									cachedUnitToLock = connectedUnit;
								SpvSingleUnit singleUnit = cachedUnitToLock as SpvSingleUnit;
								unitSelection.SelectorEnabled = !lockScreen;
								if (singleUnit != null)
								{
									singleUnit.ConnectionPanel.AddressPanelEnabled = !lockScreen;
									singleUnit.ConnectionPanel.ConfigureEnabled = !lockScreen;
									singleUnit.ConnectionPanel.ExportVideoEnabled = !lockScreen;
								}
								cachedUnitToLock.ConnectionPanel.ConnectCaption = lockScreen ? "!strMethodSpvRootDisconnectCaption" : "!strMethodSpvRootConnectCaption";
							}
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Returns the UI to idle. The connected unit is captured first, because ConnectState = 0
		/// clears it. LockScreen runs while connectedUnit is still set so its panel is unlocked.
		/// Moving to the unit section makes this_SelectedSectionChanged stop any live or recorded
		/// playback.
		/// </summary>
		private void RecoverNormalState()
		{
			SpvSingleUnit connectedSingleUnit = connectedUnit as SpvSingleUnit;

			connection = null;
			openIEOperation = null;
			OpeningRemoteWebPage = false;
			LockScreen = false;
			this.SelectedSection = unitSelectionSectionName;
			ConnectState = 0;
			if (connectedSingleUnit != null && String.IsNullOrEmpty(connectedSingleUnit.ConnectionAddress))
			{
				GetSelectedIpAddress(connectedSingleUnit);
			}
		}

		/// <summary>
		/// Subscribes at most once. The filter instance is kept so that
		/// StopListeningToVAVEventAddedEvents can remove exactly this listener.
		/// </summary>
		private void StartListeningToVAVEventAddedEvents()
		{
			if (vavEvents == null)
			{
				vavEvents = new FxFilter(typeof(SpvVAVEvent));
				FxFramework.Framework.AddEventListener(FxDBOperation.Insert, vavEvents, VAVEventAdded, null);
			}
		}

		private void StopListeningToVAVEventAddedEvents()
		{
			if (vavEvents != null)
			{
				FxFramework.Framework.RemoveEventListener(FxDBOperation.Insert, vavEvents, VAVEventAdded, null);
				vavEvents = null;
			}
		}

		private void Client_MonitorVAVStateChanged(object sender, System.EventArgs e)
		{
			// Maps the client's monitor state to the capture command. Only WaitingMonitorCreation
			// and CaptureMonitor enable it, and only CaptureMonitor shows the retrieve state. When
			// monitors are not required the command is disabled.
			if( localConfigurationSection.MiscellaneousSettings.MonitorsAreRequired )
				switch (FxFramework.Client.MonitorVAVState)
				{
					case FxMonitorVAVState.Unknow:
						CaptureVAVMonitorState = 0;
						CaptureVAVMonitorEnabled = false;
						break;
					case FxMonitorVAVState.LetVAVsArrive:
						CaptureVAVMonitorEnabled = false;
						CaptureVAVMonitorState = 0;
						break;
					case FxMonitorVAVState.WaitingMonitorCreation:
						CaptureVAVMonitorEnabled = true;
						CaptureVAVMonitorState = 0;
						break;
					case FxMonitorVAVState.CaptureMonitor:
						CaptureVAVMonitorEnabled = true;
						CaptureVAVMonitorState = 1;
						break;
					case FxMonitorVAVState.Processed:
						CaptureVAVMonitorEnabled = false;
						CaptureVAVMonitorState = 0;
						break;
				}
			else
			{
				CaptureVAVMonitorState = 0;
				CaptureVAVMonitorEnabled = false;
			}
		}

		/// <summary>
		/// For each inserted VAV: restores the viewer forms, posts a status message, and starts the
		/// alarm when idle (0) and the VAV is unprocessed. It then either shows the event or
		/// connects to its unit, according to VAVWorkOption.
		/// </summary>
		private void VAVEventAdded(object sender, FxRecordUpdatedEventArgs e)
		{
			if (Viewers != null)
			{
				Form viewer;
				foreach (Control c in Viewers)
				{
					viewer = c.FindForm() as FxForm;
					if (viewer != null)
						((FxForm)viewer).RecoverNormalState();
				}
			}
			ShowMessage(FxFramework.Framework.Translator.GetLocalizedString("!strNewVAVArrived"));
			SpvVAVEvent vav =  (SpvVAVEvent)e.Record.GetExcerpt(typeof(SpvVAVEvent));
			if (this.VAVSoundState == 0 &&
				!vav.Processed)
			{
				this.VAVSoundState = 1;
			}
			SpvVAVWork action = (SpvVAVWork)Enum.Parse(typeof(SpvVAVWork), FxFramework.Client.VAVWorkOption.ToString(), true);
			switch (action)
			{
				case SpvVAVWork.ShowEvent:
					selectedEvent = vav;
					if (FxFramework.Client.Identity.CheckPermission(typeof(SpvEventLogPermission)))
					{
						// Debounce. Each arrival moves lastVAVArrived forward, and the 100 ms
						// timer opens the VAV list once 800 ms pass without a new one. For
						// example, VAVs at 0 s and 0.5 s lead to one VAVQuickAccess at about 1.3
						// s.
						if (vavSelectedTimer == null)
						{
							vavSelectedTimer = new System.Windows.Forms.Timer();
							vavSelectedTimer.Tick += new EventHandler(vavSelectedTimer_Tick);
							vavSelectedTimer.Interval = 100;
						}
						lastVAVArrived = DateTime.Now;
						vavSelectedTimer.Enabled = true;
						vavSelectedTimer.Start();
					}
					break;
				case SpvVAVWork.Connect:
					if( vav.Unit != null )
					{
						// An open connection is kept only if it is already to the VAV's unit and
						// no web page is open; otherwise it is dropped before selecting that unit.
						if (connection != null)
						{
							SpvVirtualUnit singleUnit = (SpvVirtualUnit)connection.Unit.GetFullObject();
							bool isTheSameUnit = Object.Equals(singleUnit, vav.Unit);
							if (!isTheSameUnit ||
								iexplorer != null)
							{
								Disconnect(false);
							}
						}
						UnitSelection.Selector.Collection.SelectedRows = new object[] { vav.Unit.GetFullObject() };
						if (vav.Camera != null)
						{
							Update1x1Camera(vav.Unit, vav.Camera);
						}
						// When already connected, the live grid is switched to 1x1 and the VAV
						// camera is selected in the normal or the full-screen tree, whichever is
						// active.
						if (connection == null &&
							connectedUnit == null)
						{
							Connect();
						}
						else
						{
							if (liveSection != null &&
								liveSection.TreeAndInformation != null &&
								liveSection.TreeAndInformation.Tree != null &&
								vav.Camera != null)
							{
								if (liveSection.GridAndVideo.LiveToolbarsControls.VideoQuadsControl.FullScreenState == 0)
								{
									if (liveSection.GridAndVideo.LiveToolbarsControls.VideoQuadsControl.Grid1x1State != 1)
									{
										liveSection.GridAndVideo.LiveToolbarsControls.VideoQuadsControl.Grid1x1();
									}
									liveSection.TreeAndInformation.Tree.SelectedNode = (SpvCamera)vav.Camera.GetFullObject();
								}
								else
								{
									if (liveSection.FullScreen.QuadsToolbar.VideoQuadsControl.Grid1x1State != 1)
									{
										liveSection.FullScreen.QuadsToolbar.VideoQuadsControl.Grid1x1();
									}
									liveSection.FullScreen.PanelTree.Tree.SelectedNode = (SpvCamera)vav.Camera.GetFullObject();
								}
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Stops itself when this object is disposed. After the 800 ms quiet period it runs
		/// VAVQuickAccess once and clears selectedEvent.
		/// </summary>
		private void vavSelectedTimer_Tick(object sender, System.EventArgs e)
		{
			TimeSpan elapsed = DateTime.Now - lastVAVArrived;
			if (IsDisposed)
			{
				vavSelectedTimer.Enabled = false;
			}
			else
			{
				if (elapsed.TotalMilliseconds > 800)
				{
					//nunca + se ejecute
					lastVAVArrived = DateTime.MaxValue;
					vavSelectedTimer.Enabled = false;
					if (!IsDisposed)
						VAVQuickAccess();
					selectedEvent = null;
				}
			}
		}

		/// <summary>
		/// When live video of that unit is open (no web page), the 1x1 quad is set on the live
		/// control. Otherwise the quad is written to the unit's security-group record for the
		/// current group, so the layout is used on the next connection. A null camera stores key
		/// -1.
		/// </summary>
		public void Update1x1Camera(FxReference unit, FxReference camera)
		{
			SpvVirtualUnit currentUnit = null;
			if (connection != null)
			{
				currentUnit = (SpvVirtualUnit)connection.Unit.GetFullObject();
			}
			if (currentUnit != null &&
				Object.Equals(currentUnit, unit) &&
				iexplorer == null && liveSection != null)
			{
				liveSection.GridAndVideo.LiveToolbarsControls.VideoQuadsControl.VirtualUnitSecurityGroup.SetQuadValue(SpvQuadsValue.Grid1x1, 0, false, camera != null ? camera.Key : -1);
			}
			else
			{
				FxCollection network = new FxCollection(typeof(SpvVirtualUnitSecurityGroup));
				network.AddCondition("VirtualUnit", FxOperator.Equals, unit);
				network.AddCondition("SecurityGroup", FxOperator.Equals, FxFramework.Client.Identity.CurrentGroup);
				network.GetObjects();
				if (network != null && network.HaveObjects())
				{
					SpvVirtualUnitSecurityGroup candidate = (SpvVirtualUnitSecurityGroup)((SpvVirtualUnitSecurityGroup)network.Objects[0]).GetEditClone();
					candidate.SetQuadValue(SpvQuadsValue.Grid1x1, 0, false, camera != null ? camera.Key : -1);
					candidate.Update();
				}
			}
		}


		private void ConfigurationUpdated(object sender, FxRecordUpdatedEventArgs e)
		{
			Trace.WriteLine("--> The configuration was updated");
			try
			{
				GetServerInformation();
			}
			catch
			{
				Trace.WriteLine("--> Error updating configuration");
			}
		}

		/// <summary>
		/// Copies the server-wide settings into the local section, reapplies them and clears the
		/// dirty and halt flags, so a change made on the server is not shown as an unsaved local
		/// edit.
		/// </summary>
		private void GetServerInformation()
		{
			SpvSessionCommonData settings = (SpvSessionCommonData)(FxFramework.Client.SessionCommonData);
			if (settings != null && localConfigurationSection != null)
			{
				localConfigurationSection.MiscellaneousSettings.DisconnectionTimeOut = settings.DisconnectionTimeOut;
				localConfigurationSection.MiscellaneousSettings.MaximumDatabaseSize = settings.MaximumDatabaseSize;
				localConfigurationSection.MiscellaneousSettings.MonitorsAreRequired = settings.MonitorsAreRequired;
				localConfigurationSection.MiscellaneousSettings.TimeDifference = settings.TimeDifference;
				localConfigurationSection.MiscellaneousSettings.TemperatureThreshold = settings.TemperatureThreshold;
				localConfigurationSection.MiscellaneousSettings.RecAlwaysLiveVideo = settings.RecAlwaysLiveVideo;
				localConfigurationSection.MiscellaneousSettings.ProcessVAVAuto = settings.ProcessVAVAuto;
				localConfigurationSection.MiscellaneousSettings.LeftUnitTime = settings.LeftUnitTime;
				localConfigurationSection.MiscellaneousSettings.SaveDiskFullAnomalyEvent = settings.SaveDiskFullAnomalyEvent;
				localConfigurationSection.MiscellaneousSettings.VAVPort = settings.VAVPort;
				MakeConfigActions();
				localConfigurationSection.ResetDirtyValues();
				localConfigurationSection.ClientHaltRequired = false;
				localConfigurationSection.ServerHaltRequired = false;
				localConfigurationSection.SaveLocalConfigurationEnabled = false;
			}
		}

		/// <summary>
		/// Both overloads forward to the client's application message service. The timeout argument
		/// is passed through unchanged.
		/// </summary>
		public DialogResult ShowMessageBox(string label, Exception additionalInfo, string title, MessageBoxIcon icon, MessageBoxButtons buttons, int timeout)
		{
			return FxFramework.Client.ApplicationMessages.ShowMessageBox(label, additionalInfo, title, icon, buttons, timeout);
		}

		public DialogResult ShowMessageBox(string label, string title, MessageBoxIcon icon, MessageBoxButtons buttons, int timeout)
		{
			return FxFramework.Client.ApplicationMessages.ShowMessageBox(label, title, icon, buttons, timeout);
		}

		/// <summary>
		/// Clears the framework traces and asks the client to reload them, posting a status message
		/// first.
		/// </summary>
		public override void FireSpecialKeyPressed()
		{
			ShowMessage("Reload Traces");
			FxFramework.Traces = null;
			((SpvClient)FxFramework.Framework).ReloadTraces();
		}

		public void ShowConfiguration()
		{
			if (!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new ButtonDelegate(ShowConfiguration), null);
				return;
			}
			// configurationWrapper is set only while the dialog is open, which lets the save
			// handler close it when a halt is needed. After closing, the section is reloaded from
			// the client, so unsaved edits are dropped.
			configurationWrapper = new SpvPersistentWrapper();
			configurationWrapper.Configuration = localConfigurationSection;
			using (FxForm viewer = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.ModalSmallDialog, new object[] { configurationWrapper }, null, false))
			{
				viewer.ShowDialog();
			}
			GetConfigurationProperties();
			localConfigurationSection.ResetDirtyValues();
			localConfigurationSection.ClientHaltRequired = false;
			configurationWrapper = null;
		}

		/// <summary>
		/// Selects the unit with the given id. If the client already holds a connection to that
		/// unit, it only switches to the live section; otherwise it disconnects and connects to the
		/// new selection. Errors are traced.
		/// </summary>
		public void ConnectUnit(int unitID)
		{
			try
			{
				FxCollection units = new FxCollection(typeof(SpvSingleUnit));
				units.AddCondition("Id", FxOperator.Equals, unitID);
				units.GetObjects();
				if (units.HaveObjects())
				{
					SpvVirtualUnit unit = units.Objects[0] as SpvVirtualUnit;
					if (unit != null)
					{
						SelectedSection = unitSelectionSectionName;
						UnitSelection.Selector.Collection.SelectedRows = new object[] { unit };
						SpvClientConnection unitConnection = ((SpvClient)FxFramework.Framework).GetUnitConnection(unit);
						if (unitConnection != null && unitConnection.Unit != null)
						{
							SpvVirtualUnit connectionUnit = (SpvVirtualUnit)unitConnection.Unit.GetFullObject();
							bool isTheSameUnit = Object.Equals(connectionUnit, unit);
							if (!isTheSameUnit)
							{
								Disconnect(false);
								Connect();
							}
							else
							{
								SelectedSection = liveSectionName;
							}
						}
						else
						{
							Disconnect(false);
							Connect();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error trying to connect unit: " + ex.Message);
			}
		}

		/// <summary>
		/// Reports the end of a request only when TaskType is 2 and no patrol is set. The icon and
		/// message depend on whether an exception came back, and a missing unit is named "Unknow
		/// unit".
		/// </summary>
		private void SendRequestResultArrived(object sender, FxFramework.FxRequestResultEventArgs e)
		{
			if (e.TaskType == 2 && e.Patrol == null)
			{
				FxDBObject unitObject = null;
				if (e.Unit != null)
				{
					unitObject = e.Unit.GetDBObject();
				}
				string unitName = (unitObject != null) ? unitObject.Name : "Unknow unit";
				string message;
				if (e.Exception != null)
				{
					message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxMessageDownloadFilesFinishWithErrors", new object[] { unitName });
				}
				else
				{
					message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxMessageDownloadFilesFinish", new object[] { unitName });
				}
				ShowMessageBox(message, (Exception)e.Exception, "!strMessageBoxTitleDownloadFilesFinish", e.Exception != null ? MessageBoxIcon.Error : MessageBoxIcon.Information, MessageBoxButtons.OK, 0);
			}
		}
		#endregion Private methods
		#region Constants
		/// <summary>
		/// Relative name of the alarm sound. The constructor combines it with the executable's
		/// folder.
		/// </summary>
		private string VAV_FILE = ".\\vav.wav";
		/// <summary>
		/// Minimum free disk in megabytes. The constructor overwrites it from the MinFreeSize app
		/// setting.
		/// </summary>
		private ulong MinFreeSize = 5000;
		/// <summary>
		/// References of the units currently selected in the unit tree, each with a RecordUpdated
		/// handler attached while listed.
		/// </summary>
		private List<FxReference> selectedUnits = new List<FxReference>();
		#endregion Constants
		#region Variables
		private Timer disconnectionTimeOutTimer;
		private Timer closingAppTimeOutTimer;
		private Timer forceAppClosingTimer;
		private Timer checkUnitsTimer;
		private Timer updateLocalTimer;
		/// <summary>
		/// Address used for the next connection. It is filled from the unit's primary address on
		/// demand and kept across reconnects.
		/// </summary>
		private string connectedAddress = "";
		/// <summary>
		/// Starts true, and AdjustSelectedUnitFilter sets it again, so the event page refreshes on
		/// its next visit after a unit filter change.
		/// </summary>
		private bool selectedUnitFilterChanges = true;
		private Timer vavSelectedTimer;

		private int connectionUpdateStatusInterval = 5000;

		private FxCollection noProcessVavCollection;
		private FxCollection pendingVideoDownload;

		//	Sonidos
		private System.Media.SoundPlayer player;
		private int MaxEventsNumber;
		private int eventsNumber;
		private bool isDisposed = false;
		private bool connectVisible = true;
		private bool mustHaltClient = false;
		private bool mustHaltServer = false;
		private bool changedUnit = false;

		private FxCollection selectedUnitFilter;
		/// <summary>
		/// Last connection state seen. connection_ConnectionStateChanged compares against it so
		/// that only real changes are handled.
		/// </summary>
		private SpvConnectionStates state = SpvConnectionStates.Disconnected;
		private SpvSecurityGroupsViewOrder viewOrder;

		//	-Conexión
		private SpvClientConnection connection;
		//	-Conexión

		//	-Monitor de tiempo de desconexión
		private DateTime startTime = DateTime.MinValue;
		/// <summary>
		/// Idle disconnection timeout in minutes, copied from the configuration by
		/// MakeConfigActions.
		/// </summary>
		private int disconnectionTimeOut;
		//	-Monitor de tiempo de desconexión

		private bool virtualUnitButtonClicked;
		/// <summary>
		/// True only while BeginConnect is executing inside Connect. ConnectEnded waits on it.
		/// </summary>
		private bool isConnecting;
		/// <summary>
		/// The unit the current or pending connection targets, often its cached instance. Setting
		/// ConnectState to 0 clears it.
		/// </summary>
		private SpvVirtualUnit connectedUnit;
		/// <summary>
		/// True after a configuration-page connect. A later invalid-session error then offers the
		/// default password.
		/// </summary>
		private bool lastConnectionWasConf;
		private bool useDefaultPassword;
		/// <summary>
		/// Start time of the last web-page open, used by the 30-second guard in Connect.
		/// </summary>
		private DateTime timeCheckConfWindow = DateTime.Now;

		private FxInternetExplorerWrapper iexplorer;
		private SpvRemoteSettingsChangedEvent remoteSettingsEvent;
		/// <summary>
		/// Section selected before the current switch. It tells when the user has left the recorded
		/// section.
		/// </summary>
		private string lastSelection = "";

		private FxHighTreeSelectionSection unitSelection;
		private SpvLiveSection liveSection;
		private SpvRecordedSection recordedSection;
		private FxHighTreeSelectionSection eventSelection;
		private SpvTVMonitors monitorsSelection;
		private FxHighTreeSelectionSection patrolSection;
		private SpvPatrolTraces patrolTraces;
		private SpvPersistent localConfigurationSection;
		private ISpvScript testScript;

		private FxCommandPalette statusBar;
		private int connectState;
		private bool connectEnabled = false;
		private string connectCaption = "!strMethodSpvRootConnectCaption";
		private string unitCaption;
		private bool unitVisible = true;
		private string userNameAppCaption;
		private bool userNameAppVisible = true;
		private string textMessagesCaption;
		private bool textMessagesVisible = true;

		private ArrayList messageList;
		private Timer dispachMessages;
		/// <summary>
		/// Idle ticks counted after the message queue empties; the caption is cleared at six.
		/// </summary>
		private int tickCounter = 0;

		private int databaseSizeAlertState;
		private bool databaseSizeAlertVisible = true;
		private string databaseSizeAlertCaption = "!strMethodSpvRootDatabaseSizeAlertCaption";

		private bool selectVAVFilter = false;
		private int vavQuickAccessState;
		private bool vavQuickAccessVisible = true;
		private string vavQuickAccessCaption = "!strMethodSpvRootVAVQuickAccessCaption";
		private bool vavQuickAccessEnabled = true;

		/// <summary>
		/// 0 is idle, 1 is ringing and 2 is muted, as handled by the VAVSoundState setter.
		/// </summary>
		private int vavSoundState;
		private bool vavSoundVisible = true;
		private bool vavSoundEnabled = true;
		private string vavSoundCaption = "!strMethodSpvRootVAVSoundCaption";

		private int upgradeState;
		private string upgradeCaption = "!strCaptionShowUpgrades";

		private FxFilter vavEvents;
		private SpvVAVEvent selectedEvent;
		/// <summary>
		/// MaxValue makes the elapsed time in vavSelectedTimer_Tick negative, so no debounce fires
		/// until a VAV sets a real arrival time.
		/// </summary>
		private DateTime lastVAVArrived = DateTime.MaxValue;

		private FxFilter configuration;
		private SpvPersistentWrapper configurationWrapper;
		/// <summary>
		/// Units whose configuration (uploadConfUnits) or upgrade (uploadUnits) transfer this
		/// screen is following for progress messages.
		/// </summary>
		private List<FxReference> uploadConfUnits = new List<FxReference>();
		private List<FxReference> uploadUnits = new List<FxReference>();

		/// <summary>
		/// Initial clock text without zero padding. The constructor's first tick replaces it with
		/// the padded hh:mm form.
		/// </summary>
		private string localTimeCaption = DateTime.Now.Hour + CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator + DateTime.Now.Minute;

		private int captureVAVMonitorState;
		private bool captureVAVMonitorEnabled;
		private string captureVAVMonitorCaption = "!strMethodSpvRootCaptureVAVMonitorCaption";
		private bool captureVAVMonitorVisible;

		private int newsState;
		private string newsCaption = "!strMethodSpvRootAllNewsReadedCaption";
		private bool lockScreen; // Protege la pantalla cuando estamos conectados a una unidad.
		#endregion Variables
	}
}
