/*
 * Builds a camera-configuration screen from three child objects: a box for naming and saving a
 * configuration, a cameras panel holding the view and a text-on-top toggle, and Apply/Delete
 * buttons. The top panel subscribes to its children's events in its constructor and recomputes
 * which buttons are enabled whenever a monitor, configuration, name or view changes. Apply is
 * enabled when both a selected monitor and a configuration are set, Delete whenever a
 * configuration is set, and Save when a non-empty name and a view are both present. The child
 * objects do no saving or applying themselves; their commands raise events for subscribers and
 * show an error box on exceptions. Dispose detaches the handlers the constructors attached.
 */
using System;
using System.Collections;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Security;

namespace CymeNix.Supervisor.UI
{
	[FxClass(Viewers=FxClassViewers.Flash, CommandDock=System.Windows.Forms.DockStyle.Bottom, RightBorder=10,LeftBorder=10,TopBorder=15,BottomBorder=45)]
	public class SpvCamerasConfigurationPanel : FxObject
	{
		public SpvCamerasConfigurationPanel()
		{
			// Each child is assigned before its events are hooked; the ViewChanged subscription
			// needs the view wrapper that SpvCamerasPanel creates in its own constructor.
			this.SaveMonitorConfiguration = new SpvSaveMonitorConfiguration();
			this.SaveMonitorConfiguration.MonitorConfigurationNameChanged += new EventHandler(SaveMonitorConfiguration_MonitorConfigurationNameChanged);

			this.CamerasPanel = new SpvCamerasPanel();
			this.CamerasPanel.ViewWrapper.ViewChanged += new EventHandler(ViewWrapper_ViewChanged);

			this.ApplyDeleteButtons = new SpvApplyDeleteButtons();
			this.ApplyDeleteButtons.RemoveClicked += new EventHandler(ApplyDeleteButtons_RemoveClicked);
			// SpvApplyDeleteButtons defaults both flags to true, so they are cleared here because
			// no monitor or configuration is chosen yet.
			this.ApplyDeleteButtons.RemoveEnabled = false;
			this.ApplyDeleteButtons.ApplyEnabled = false;
		}
		
		/// <summary>
		/// Not stored in the database and not shown as an editor, but setting it pushes the
		/// monitor's name into the cameras panel.
		/// </summary>
		SpvGlobalPresentationMonitor selectedMonitor = null;
		[FxProperty(NoDB=true, NoUI=true)]
		public SpvGlobalPresentationMonitor SelectedMonitor
		{
			get
			{
				return this.selectedMonitor;
			}
			set
			{
				// Nothing happens when the same object is assigned again. When the new value or
				// its Monitor reference is null, SelectedMonitorName keeps its previous text and
				// only the Apply state is recomputed.
				if (this.selectedMonitor != value)
				{
					this.selectedMonitor = value;
					if (this.selectedMonitor != null && this.selectedMonitor.Monitor != null)
					{
						// The reference is resolved with GetObject; an object that is not an
						// SpvMonitor leaves an empty name rather than a stale one.
						SpvMonitor spvMonitor = this.selectedMonitor.Monitor.GetObject() as SpvMonitor;
						if (spvMonitor != null)
						{
							this.CamerasPanel.SelectedMonitorName = spvMonitor.Name;
						}
						else
						{
							this.CamerasPanel.SelectedMonitorName = String.Empty;
						}
					}
					this.CheckApplyButton();
				}
			}
		}

		FxReference monitorConfiguration = null;
		[FxProperty(NoDB=true, ReferencedClass=typeof(SpvConfigurationMonitor), EditInViewers=true)]
		public FxReference MonitorConfiguration
		{
			get
			{
				return this.monitorConfiguration;
			}
			set
			{
				// Unlike SelectedMonitor, this setter runs in full even when the same reference is
				// assigned, so listeners and both button states are refreshed every time.
				this.monitorConfiguration = value;
				if (this.MonitorConfigurationChanged != null)
				{
					this.MonitorConfigurationChanged(this, EventArgs.Empty);
				}
				this.CheckApplyButton();
				// Delete is enabled exactly when a configuration is selected, independent of the
				// selected monitor.
				if (this.monitorConfiguration == null)
				{
					this.ApplyDeleteButtons.RemoveEnabled = false;
				}
				else
				{
					this.ApplyDeleteButtons.RemoveEnabled = true;
				}
			}
		}

		/// <summary>
		/// Produces the choices for MonitorConfiguration: a null "nothing" entry first, then every
		/// SpvConfigurationMonitor, then tours saved as templates. With two configurations and one
		/// template tour the result has four options, index 0 being the null entry.
		/// </summary>
		public FxPropertyOption[] GetMonitorConfigurationOptions()
		{
			ArrayList list = new ArrayList();

			list.Add(new FxPropertyOption(null, FxNothing.LocalizableLabel));
			
			// Onscreen presentation monitor configurations property options.
			FxCollection onscreenPresentationMonitors = new FxCollection(typeof(SpvConfigurationMonitor));
			onscreenPresentationMonitors.GetObjects();
			if (onscreenPresentationMonitors.HaveObjects())
			{
				foreach (SpvConfigurationMonitor onscreenPresentationMonitor in onscreenPresentationMonitors.Objects)
					list.Add(new FxPropertyOption(onscreenPresentationMonitor, onscreenPresentationMonitor.Name, onscreenPresentationMonitor.GetIconIndex()));
			}
			// Tours property options.
			FxCollection tours = new FxCollection(typeof(SpvTourMonitor));
			// Ordinary tours are excluded; only tours flagged IsSavedAsTemplate are offered.
			tours.AddCondition("IsSavedAsTemplate", FxOperator.Equal, true);
			tours.GetObjects();
			if (tours.HaveObjects())
			{
				foreach (SpvTourMonitor tour in tours.Objects)
					list.Add(new FxPropertyOption(tour, tour.Name, tour.GetIconIndex()));
			}
			// ArrayList.ToArray(Type) returns an Array typed at runtime as FxPropertyOption[], so
			// the cast succeeds.
			return (FxPropertyOption[])list.ToArray(typeof(FxPropertyOption));
		}

		public event EventHandler MonitorConfigurationChanged;

		SpvApplyDeleteButtons applyDeleteButtons = null;
		[FxProperty(NoDB=true, Wrapper= FxPropertyWrapperStyle.FxObject)]
		public SpvApplyDeleteButtons ApplyDeleteButtons
		{
			get
			{
				return this.applyDeleteButtons;
			}
			set
			{
				this.applyDeleteButtons = value;
			}
		}
		
		/// <summary>
		/// Runs after the user confirms in SpvApplyDeleteButtons.Remove. A configuration monitor is
		/// deleted together with its view; a tour is deleted on its own; any other object is left
		/// in place.
		/// </summary>
		void ApplyDeleteButtons_RemoveClicked(object sender, EventArgs e)
		{
			if (this.MonitorConfiguration != null)
			{
				SpvConfigurationMonitor onscreenPresentationConfigurationMonitor = this.MonitorConfiguration.GetObject() as SpvConfigurationMonitor;
				if (onscreenPresentationConfigurationMonitor != null)
				{
					// The view reference is read from the configuration before the configuration
					// is deleted, then the view is deleted second.
					FxReference view = onscreenPresentationConfigurationMonitor.View;
					this.MonitorConfiguration.Delete();
					view.Delete();
				}
				else
				{
					SpvTourMonitor tour = this.MonitorConfiguration.GetObject() as SpvTourMonitor;
					if (tour != null)
					{
						tour.Delete();
					}
				}
				// Clearing through the property raises MonitorConfigurationChanged and disables
				// both Apply and Delete. This happens even when the object matched neither type.
				this.MonitorConfiguration = null;
			}
		}

		/// <summary>
		/// Apply needs both halves: a target monitor and a configuration to apply to it.
		/// </summary>
		void CheckApplyButton()
		{
			if (this.SelectedMonitor == null || this.MonitorConfiguration == null)
			{
				this.ApplyDeleteButtons.ApplyEnabled = false;
			}
			else
			{
				this.ApplyDeleteButtons.ApplyEnabled = true;
			}
		}

		SpvCamerasPanel camerasPanel = null;
		[FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.FxObject)]
		public SpvCamerasPanel CamerasPanel
		{
			get
			{
				return this.camerasPanel;
			}
			set
			{
				// CamerasPanelChanged fires only for a different instance.
				if (this.camerasPanel != value)
				{
					this.camerasPanel = value;
					if (this.CamerasPanelChanged != null)
					{
						this.CamerasPanelChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler CamerasPanelChanged;

		SpvSaveMonitorConfiguration saveMonitorConfiguration = null;
		/// <summary>
		/// Wrapper Inherit with a separation height lays the save box out as part of this panel
		/// rather than as a separate framed object.
		/// </summary>
		[FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.Inherit, SeparationHeight=35)]
		public SpvSaveMonitorConfiguration SaveMonitorConfiguration
		{
			get
			{
				return this.saveMonitorConfiguration;
			}
			set
			{
				this.saveMonitorConfiguration = value;
			}
		}

		/// <summary>
		/// A name change and a view change both feed the same check, so Save reflects whichever of
		/// the two changed last.
		/// </summary>
		void SaveMonitorConfiguration_MonitorConfigurationNameChanged(object sender, EventArgs e)
		{
			this.CheckSaveButtonEnableState();
		}

		/// <summary>
		/// For example, a name of "Lobby" with no view yet keeps Save disabled; it becomes enabled
		/// once the view wrapper reports a view.
		/// </summary>
		void CheckSaveButtonEnableState()
		{
			if (this.SaveMonitorConfiguration.MonitorConfigurationName != null && this.SaveMonitorConfiguration.MonitorConfigurationName != String.Empty && this.CamerasPanel.ViewWrapper.View != null)
			{
				this.SaveMonitorConfiguration.SaveMonitorConfigurationEnabled = true;
			}
			else
			{
				this.SaveMonitorConfiguration.SaveMonitorConfigurationEnabled = false;
			}
		}

		void ViewWrapper_ViewChanged(object sender, EventArgs e)
		{
			this.CheckSaveButtonEnableState();
		}


		/// <summary>
		/// Detaches the handlers added in the constructor and disposes the cameras panel. A new
		/// delegate with the same target and method compares equal, so -= removes the original
		/// subscription.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// With disposing false, as from the finalizer, nothing is touched.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				if (this.applyDeleteButtons != null)
				{
					this.applyDeleteButtons.RemoveClicked -= new EventHandler(ApplyDeleteButtons_RemoveClicked);
				}
				if (this.saveMonitorConfiguration != null)
				{
					this.saveMonitorConfiguration.MonitorConfigurationNameChanged -= new EventHandler(SaveMonitorConfiguration_MonitorConfigurationNameChanged);
				}
				if (this.CamerasPanel != null)
				{
					this.CamerasPanel.ViewWrapper.ViewChanged -= new EventHandler(ViewWrapper_ViewChanged);
					this.CamerasPanel.Dispose();
				}
				GC.SuppressFinalize(this);
			}
		}


		~SpvCamerasConfigurationPanel()
		{
			this.Dispose(false);
		}
	}


	/// <summary>
	/// Holds the name typed for a new configuration. SaveMonitorConfiguration does not store
	/// anything itself; it raises SaveClicked for whoever performs the save.
	/// </summary>
	[FxClass(UIClass=true)]
	public class SpvSaveMonitorConfiguration : FxObject
	{
		string monitorConfigurationName = null;
		[FxAccessPermissions(FxAccessLevel.NotAccess, new Type[] { typeof(SpvMonitorSavingPermission) }),
		FxProperty(NoDB=true, Length=50, EditInViewers=true)]
		public string MonitorConfigurationName
		{
			get
			{
				return this.monitorConfigurationName;
			}
			set
			{
				// The event is raised on every assignment, including one with an unchanged value.
				this.monitorConfigurationName = value;
				if (this.MonitorConfigurationNameChanged != null)
				{
					this.MonitorConfigurationNameChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler MonitorConfigurationNameChanged;

		[FxCommand, FxAccessPermissions(FxAccessLevel.NotAccess, new Type[] { typeof(SpvMonitorSavingPermission) })]
		public void SaveMonitorConfiguration()
		{
			// An empty or null name shows an error box instead of raising SaveClicked.
			if (this.MonitorConfigurationName != null && this.MonitorConfigurationName != String.Empty)
			{
				try
				{
					if (this.SaveClicked != null)
					{
						this.SaveClicked(this, EventArgs.Empty);
					}
				}
				catch (Exception ex)
				{
					// Any exception thrown by a SaveClicked handler is caught here and reported
					// through a localized error box carrying its inner exception.
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorSavingMonitorConf", ex.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
				}
			}
			else
			{
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionEmptyObjectName", "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
			}
		}

		public event EventHandler SaveClicked;

		/// <summary>
		/// Starts disabled; the owning panel turns it on once a name and a view exist. The event
		/// fires only on an actual change.
		/// </summary>
		bool saveMonitorConfigurationEnabled = false;
		public bool SaveMonitorConfigurationEnabled
		{
			get
			{
				return this.saveMonitorConfigurationEnabled;
			}
			set
			{
				if (this.saveMonitorConfigurationEnabled != value)
				{
					this.saveMonitorConfigurationEnabled = value;
					if (this.SaveMonitorConfigurationEnabledChanged != null)
					{
						this.SaveMonitorConfigurationEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler SaveMonitorConfigurationEnabledChanged;

		/// <summary>
		/// The override replaces the base save with no action, so this UI object is never
		/// persisted.
		/// </summary>
		public override void Save(bool checkVersion)
		{
			// Do nothing.
		}
	}


	/// <summary>
	/// Command bar whose Apply and Remove commands raise events for subscribers; the enabled flags
	/// are set from outside.
	/// </summary>
	[FxClass(Viewers=FxClassViewers.Flash, CommandDock=System.Windows.Forms.DockStyle.Top)]
	public class SpvApplyDeleteButtons : FxObject
	{
		[FxCommand]
		public void Apply()
		{
			// Exceptions from ApplyClicked handlers are caught and reported rather than
			// propagating out of the command.
			try
			{
				if (this.ApplyClicked != null)
				{
					this.ApplyClicked(this, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorChargingData", ex.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
			}
		}

		public event EventHandler ApplyClicked;

		/// <summary>
		/// Defaults to true; SpvCamerasConfigurationPanel clears it in its constructor.
		/// </summary>
		bool applyEnabled = true;
		public bool ApplyEnabled
		{
			get
			{
				return this.applyEnabled;
			}
			set
			{
				if (this.applyEnabled != value)
				{
					this.applyEnabled = value;
					if (this.ApplyEnabledChanged != null)
					{
						this.ApplyEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler ApplyEnabledChanged;

		[FxCommand]
		[FxAccessPermissions(FxAccessLevel.NotAccess, new Type[] { typeof(FxApplicationConfigurationPermission) })]
		public void Remove()
		{
			try
			{
				// The Yes/No question is asked only when a handler is attached. Answering No does
				// nothing, and a handler exception is caught below.
				if (this.RemoveClicked != null)
				{
					System.Windows.Forms.DialogResult dialogResult = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextDeleteQuestion", "!strMessageBoxTitleDeleteObject", System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxButtons.YesNo);
					if (dialogResult == System.Windows.Forms.DialogResult.Yes)
					{
						this.RemoveClicked(this, EventArgs.Empty);
					}
				}
			}
			catch (Exception ex)
			{
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorRemovingData", ex.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
			}
		}

		public event EventHandler RemoveClicked;

		bool removeEnabled = true;
		public bool RemoveEnabled
		{
			get
			{
				return this.removeEnabled;
			}
			set
			{
				if (this.removeEnabled != value)
				{
					this.removeEnabled = value;
					if (this.RemoveEnabledChanged != null)
					{
						this.RemoveEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler RemoveEnabledChanged;
	}


	/// <summary>
	/// Places the view wrapper next to the layout and text controls, which are docked to the right.
	/// It keeps ViewWrapper.TextOnTop in step with the toggle state.
	/// </summary>
	[FxClass(Viewers=FxClassViewers.Flash, RightBorder=2,LeftBorder=15,TopBorder=20,BottomBorder=20)]
	public class SpvCamerasPanel : FxObject, System.IDisposable
	{
		public SpvCamerasPanel()
		{
			this.ViewWrapper = new SpvViewWrapper();
			this.QuadsLayoutAndText = new SpvQuadsLayoutAndText();
			this.QuadsLayoutAndText.TextOnTop.TextOnTopStateChanged += new EventHandler(TextOnTop_TextOnTopStateChanged);
			// The handler is called once directly so the wrapper picks up the initial state
			// without waiting for a change.
			this.TextOnTop_TextOnTopStateChanged(this, EventArgs.Empty);
		}

		string selectedMonitorName = null;
		[FxProperty(NoDB=true, EditInViewers=false, Transparent=true)]
		public string SelectedMonitorName
		{
			get
			{
				return this.selectedMonitorName;
			}
			set
			{
				// SelectedMonitorNameChanged fires only when the string actually differs.
				if (this.selectedMonitorName != value)
				{
					this.selectedMonitorName = value;
					if (this.SelectedMonitorNameChanged != null)
					{
						this.SelectedMonitorNameChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler SelectedMonitorNameChanged;

		SpvViewWrapper viewWrapper = null;
		[FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.FxObject, MaxPerRow=2, Width=420, Height=340)]
		public SpvViewWrapper ViewWrapper
		{
			get
			{
				return this.viewWrapper;
			}
			set
			{
				if (this.viewWrapper != value)
				{
					this.viewWrapper = value;
					if (this.ViewWrapperChanged != null)
					{
						this.ViewWrapperChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler ViewWrapperChanged;

		SpvQuadsLayoutAndText quadsLayoutAndText = null;
		[FxProperty(NoDB = true, Wrapper=FxPropertyWrapperStyle.FxObject, Dock=System.Windows.Forms.DockStyle.Right)]
		public SpvQuadsLayoutAndText QuadsLayoutAndText
		{
			get
			{
				return this.quadsLayoutAndText;
			}
			set
			{
				this.quadsLayoutAndText = value;
			}
		}

		void TextOnTop_TextOnTopStateChanged(object sender, EventArgs e)
		{
			// The text shows when the state is non-zero and the toggle is enabled. With the
			// defaults (state 1, enabled true) the wrapper gets true; after one toggle (state 0)
			// it gets false.
			this.ViewWrapper.TextOnTop = (this.QuadsLayoutAndText.TextOnTop.TextOnTopState != 0 && this.QuadsLayoutAndText.TextOnTop.TextOnTopEnabled);
		}


		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Detaches the toggle handler; the view wrapper and the layout object are not disposed
		/// here.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				if (this.QuadsLayoutAndText.TextOnTop != null)
				{
					this.QuadsLayoutAndText.TextOnTop.TextOnTopStateChanged -= new EventHandler(this.TextOnTop_TextOnTopStateChanged);
				}

				GC.SuppressFinalize(this);
			}
		}


		~SpvCamerasPanel()
		{
			this.Dispose(false);
		}
	}


	/// <summary>
	/// Groups the quads layout panel with the text-on-top toggle so the cameras panel can dock them
	/// together.
	/// </summary>
	[FxClass(UIClass=true)]
	public class SpvQuadsLayoutAndText : FxObject
	{
		public SpvQuadsLayoutAndText()
		{
			this.QuadsLayoutPanel = new SpvQuadsLayoutPanel();

			this.TextOnTop = new SpvTextOnTop();
		}

		SpvQuadsLayoutPanel quadsLayoutPanel = null;
		[FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.FxObject)]
		public SpvQuadsLayoutPanel QuadsLayoutPanel
		{
			get
			{
				return this.quadsLayoutPanel;
			}
			set
			{
				if (this.quadsLayoutPanel != value)
				{
					this.quadsLayoutPanel = value;
					if (this.QuadsLayoutPanelChanged != null)
					{
						this.QuadsLayoutPanelChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler QuadsLayoutPanelChanged;

		SpvTextOnTop textOnTop = null;
		[FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.FxObject, Alignment=System.Drawing.ContentAlignment.BottomCenter)]
		public SpvTextOnTop TextOnTop
		{
			get
			{
				return this.textOnTop;
			}
			set
			{
				this.textOnTop = value;
			}
		}
	}


	/// <summary>
	/// The toolbar is created with this object as its owner, which presents the TextOnTop command
	/// as a button.
	/// </summary>
	[FxClass(UIClass=true, CommandImageSpacingWidth=36, CommandImageSpacingHeight=36, CommandImageWidth=36, CommandImageHeight=28)]
	public class SpvTextOnTop : FxObject
	{
		public SpvTextOnTop()
		{
			this.textOnTopToolBar = new FxToolBar(this);
		}

		FxToolBar textOnTopToolBar = null;
		[FxProperty(NoDB=true, Wrapper= FxPropertyWrapperStyle.FxObject)]
		public FxToolBar TextOnTopToolBar
		{
			get
			{
				return this.textOnTopToolBar;
			}
			set
			{
				if (this.textOnTopToolBar != value)
				{
					this.textOnTopToolBar = value;
				}
			}
		}
		
		/// <summary>
		/// 1 means on. The command toggles between the two values: 0 becomes 1, and any non-zero
		/// value becomes 0.
		/// </summary>
		int textOnTopState = 1;
		[FxCommand(ImageRow=0, Sites=FxCommandSites.All)]
		public void TextOnTop()
		{
			if (this.TextOnTopState == 0)
			{
				this.TextOnTopState = 1;
			}
			else
			{
				this.TextOnTopState = 0;
			}
		}

		[FxProperty(NoUI=true, NoDB=true)]
		public int TextOnTopState
		{
			get
			{
				return this.textOnTopState;
			}
			set
			{
				// Assigning the same value raises no event, so SpvCamerasPanel updates only on
				// real changes.
				if (this.textOnTopState != value)
				{
					this.textOnTopState = value;
					if (this.TextOnTopStateChanged != null)
					{
						this.TextOnTopStateChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler TextOnTopStateChanged;

		/// <summary>
		/// Gates the state; SpvCamerasPanel treats the text as shown only when this is also true.
		/// </summary>
		bool textOnTopEnabled = true;
		[FxProperty(NoUI=true, NoDB=true)]
		public bool TextOnTopEnabled
		{
			get
			{
				return this.textOnTopEnabled;
			}
			set
			{
				if (this.textOnTopEnabled != value)
				{
					this.textOnTopEnabled = value;
					if (this.TextOnTopEnabledChanged != null)
					{
						this.TextOnTopEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler TextOnTopEnabledChanged;
	}
}
