/*
 * Drives the on-screen control panel of a steerable dome camera. Each public command method turns
 * a button press, a keypad digit, a mouse move over the video or a wheel turn into a DomeActions
 * value, and SendDomeAction either sends it at once or parks it in a one-slot queue. A 50 ms
 * Windows Forms timer drains that slot through the connection's asynchronous send, with only one
 * request in flight, so rapid mouse moves collapse into the newest command. Setting DomeName
 * fetches and caches the dome's supported actions, which drive many Visible, State, Caption and
 * ForeColor properties, each raising its own change event. A five-digit console string is the
 * shared number for preset, tour and function commands, and a save flag turns the next preset or
 * tour press into a save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;

using CymeNix.Framework;
using CymeNix.Framework.Objects;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.Security;

namespace CymeNix.Supervisor.UI {
	/// <summary>
	/// Represents a group of dome controlling buttons & commands.
	/// </summary>
	[FxClass(Viewers = FxClassViewers.UI, PaletteStates = 2, Translate = false)]
	public class SpvDomeControls:FxObject, IDisposable {
		/// <summary>
		/// Longest string the console accepts. The ConsoleTextCaption setter silently ignores
		/// anything longer, so a sixth keypad digit is dropped: "12345" plus "6" stays "12345".
		/// </summary>
		private const Int32 maxNumbersInConsole = 5;
		/// <summary>
		/// Radius of the central dead zone in normalized video coordinates, where both axes run
		/// from -1 to 1. GetDomeCursor compares the squared length with 0.2 * 0.2 = 0.04, so a
		/// point at (0.1, 0.15) gives 0.0325 and moves nothing.
		/// </summary>
		private const float DomeAreaThreshold = 0.2f;
		/// <summary>
		/// Multiplier from normalized offset to movement speed in ChangeCursor. An offset of 1 at
		/// the frame edge gives 5, and any result below 1 is raised to 1.
		/// </summary>
		private const Int32 maxSpeed = 5;
		/// <summary>
		/// Approximates tan 30°. Below this ratio of |vy| to |vx| the pointer lies within 30° of
		/// the horizontal axis, and GetDomeCursor picks east or west.
		/// </summary>
		private const float TAN_30 = 0.57f;
		/// <summary>
		/// Approximates tan 60°. Above this ratio the pointer lies within 30° of the vertical axis
		/// and counts as north or south. Ratios between the two constants give a diagonal cursor.
		/// </summary>
		private const float TAN_60 = 1.72f;

		#region Private members
		// Atributes
		private SpvClientConnection clientConnection = null;
		/// <summary>
		/// Camera whose dome receives every command. It is passed unchanged to each send call and
		/// is used to pick that camera's entry out of presets.
		/// </summary>
		private FxReference selectedCamera = null;
		/// <summary>
		/// Bit flags of the actions the current dome supports. Each Visible property is derived by
		/// masking against it, so a button shows only when its flag is set.
		/// </summary>
		private DomeActions domeInfo = DomeActions.None;
		/// <summary>
		/// Handle of the most recent dome-info request. GetDomeInfoEnded ignores any completion
		/// with a different handle, so after quick name changes only the last answer is applied.
		/// </summary>
		private IAsyncResult domeInfoAsyncOperation = null;
		// Current dome atributes
		private SpvDomeInfo currentDomeInfo = null;
		/// <summary>
		/// Empty or null means no dome is selected. In that case no info is requested, and
		/// RefreshVisibleValues does not switch on the keypad and movement buttons.
		/// </summary>
		private string domeName = String.Empty;
		/// <summary>
		/// Dome info cached by dome name. Returning to a name already seen applies its info without
		/// a server round trip. The ClientConnection setter clears it when the connection changes.
		/// </summary>
		private Dictionary<string, SpvDomeInfo> domeList = new Dictionary<string, SpvDomeInfo>();
		// zoom
		private EventHandler zoomInVisibleChanged = null;
		private bool zoomInVisible = false;
		private EventHandler zoomOutVisibleChanged = null;
		private bool zoomOutVisible = false;
		private EventHandler zoomTextVisibleChanged = null;
		private bool zoomTextVisible = false;
		// iris
		private EventHandler openIrisVisibleChanged = null;
		private bool openIrisVisible = false;
		private EventHandler closeIrisVisibleChanged = null;
		private bool closeIrisVisible = false;
		private EventHandler automaticIrisVisibleChanged = null;
		private bool automaticIrisVisible = false;
		private EventHandler irisTextVisibleChanged = null;
		private bool irisTextVisible = false;
		// focus
		private EventHandler nearFocusVisibleChanged = null;
		private bool nearFocusVisible = false;
		private EventHandler farFocusVisibleChanged = null;
		private bool farFocusVisible = false;
		private EventHandler automaticFocusVisibleChanged = null;
		private bool automaticFocusVisible = false;
		private EventHandler focusTextVisibleChanged = null;
		private bool focusTextVisible = false;
		// preset
		private EventHandler presetVisibleChanged = null;
		private bool presetVisible = false;
		private EventHandler presetStateChanged = null;
		/// <summary>
		/// 0 means the normal button face and 1 means presets mode. ShowHideSavedPresets writes 0
		/// or 1 to this field and to the matching Tour, Camera, Reset, Tour180 and Monitor states
		/// together.
		/// </summary>
		private int presetState = 0;
		private EventHandler presetCaptionChanged = null;
		/// <summary>
		/// The initial caption is a "!str" key, the same form the class passes to the translator
		/// and to message boxes. ActualizeDomeInfo replaces it with the dome's first special name.
		/// </summary>
		private string presetCaption = "!strMethodSpvDomeControlsPresetCaption";
		private EventHandler presetTextVisibleChanged = null;
		private bool presetTextVisible = false;
		private EventHandler presetTextStateChanged = null;
		private int presetTextState = 0;
		private EventHandler presetTextCaptionChanged = null;
		private string presetTextCaption = "!strMethodSpvDomeControlsPresetTextCaption";
		// tour
		private EventHandler tourCaptionChanged = null;
		private string tourCaption = "!strMethodSpvDomeControlsTourCaption";
		private EventHandler tourVisibleChanged = null;
		private bool tourVisible = false;
		private EventHandler tourStateChanged = null;
		private int tourState = 0;
		private EventHandler tourTextForeColorChanged = null;
		/// <summary>
		/// White on the normal face and black in presets mode, as set by ShowHideSavedPresets. The
		/// Camera, Reset, Tour180 and Monitor label colors follow the same rule.
		/// </summary>
		private KnownColor tourTextForeColor = KnownColor.White;
		private EventHandler tourTextVisibleChanged = null;
		private bool tourTextVisible = false;
		private EventHandler tourTextStateChanged = null;
		private int tourTextState = 0;
		private EventHandler tourTextCaptionChanged = null;
		private string tourTextCaption = "!strMethodSpvDomeControlsTourTextCaption";
		// camera
		private EventHandler cameraCaptionChanged = null;
		private string cameraCaption = "!strMethodSpvDomeControlsCameraCaption";
		private EventHandler cameraVisibleChanged = null;
		private bool cameraVisible = false;
		private EventHandler cameraStateChanged = null;
		private int cameraState = 0;
		private EventHandler cameraTextForeColorChanged = null;
		private KnownColor cameraTextForeColor = KnownColor.White;
		private EventHandler cameraTextVisibleChanged = null;
		private bool cameraTextVisible = false;
		private EventHandler cameraTextStateChanged = null;
		private int cameraTextState = 0;
		private EventHandler cameraTextCaptionChanged = null;
		private string cameraTextCaption = "!strMethodSpvDomeControlsCameraTextCaption";
		// reset
		private EventHandler resetCaptionChanged = null;
		private string resetCaption = "!strMethodSpvDomeControlsResetCaption";
		private EventHandler resetVisibleChanged = null;
		private bool resetVisible = false;
		private EventHandler resetStateChanged = null;
		private int resetState = 0;
		private EventHandler resetTextForeColorChanged = null;
		private KnownColor resetTextForeColor = KnownColor.White;
		private EventHandler resetTextVisibleChanged = null;
		private bool resetTextVisible = false;
		private EventHandler resetTextStateChanged = null;
		private int resetTextState = 0;
		private EventHandler resetTextCaptionChanged = null;
		private string resetTextCaption = "!strMethodSpvDomeControlsResetTextCaption";
		// tour 180
		private EventHandler tour180CaptionChanged = null;
		private string tour180Caption = "!strMethodSpvDomeControlsTour180Caption";
		private EventHandler tour180VisibleChanged = null;
		private bool tour180Visible = false;
		private EventHandler tour180StateChanged = null;
		private int tour180State = 0;
		private EventHandler tour180TextForeColorChanged = null;
		private KnownColor tour180TextForeColor = KnownColor.White;
		private EventHandler tour180TextVisibleChanged = null;
		private bool tour180TextVisible = false;
		private EventHandler tour180TextStateChanged = null;
		private int tour180TextState = 0;
		private EventHandler tour180TextCaptionChanged = null;
		private string tour180TextCaption = "!strMethodSpvDomeControlsTour180TextCaption";
		// monitor
		private EventHandler monitorCaptionChanged = null;
		private string monitorCaption = "!strMethodSpvDomeControlsMonitorCaption";
		private EventHandler monitorVisibleChanged = null;
		private bool monitorVisible = false;
		private EventHandler monitorStateChanged = null;
		private int monitorState = 0;
		private EventHandler monitorTextForeColorChanged = null;
		private KnownColor monitorTextForeColor = KnownColor.White;
		private EventHandler monitorTextVisibleChanged = null;
		private bool monitorTextVisible = false;
		private EventHandler monitorTextStateChanged = null;
		private int monitorTextState = 0;
		private EventHandler monitorTextCaptionChanged = null;
		private string monitorTextCaption = "!strMethodSpvDomeControlsMonitorTextCaption";
		// function 1
		private EventHandler function1VisibleChanged = null;
		private bool function1Visible = false;
		private EventHandler function1CaptionChanged = null;
		/// <summary>
		/// Null until ActualizeDomeInfo copies the dome's first special function name. The other
		/// five function captions behave the same way.
		/// </summary>
		private string function1Caption = null;
		// function 2
		private EventHandler function2VisibleChanged = null;
		private bool function2Visible = false;
		private EventHandler function2CaptionChanged = null;
		private string function2Caption = null;
		// function 3
		private EventHandler function3VisibleChanged = null;
		private bool function3Visible = false;
		private EventHandler function3CaptionChanged = null;
		private string function3Caption = null;
		// function 4
		private EventHandler function4VisibleChanged = null;
		private bool function4Visible = false;
		private EventHandler function4CaptionChanged = null;
		private string function4Caption = null;
		// function 5
		private EventHandler function5VisibleChanged = null;
		private bool function5Visible = false;
		private EventHandler function5CaptionChanged = null;
		private string function5Caption = null;
		// function 6
		private EventHandler function6VisibleChanged = null;
		private bool function6Visible = false;
		private EventHandler function6CaptionChanged = null;
		private string function6Caption = null;
		//save button
		private bool blnSaveButton = false;
		private EventHandler savePresetVisibleChanged = null;
		private bool savePresetVisible = false;
		private EventHandler savePresetTextVisibleChanged = null;
		private bool savePresetTextVisible = false;
		// clear button
		private EventHandler clearVisibleChanged = null;
		private bool clearVisible = false;
		private EventHandler clearTextVisibleChanged = null;
		private bool clearTextVisible = false;
		// moveDome up 1
		private EventHandler moveDomeUp1VisibleChanged = null;
		private bool moveDomeUp1Visible = false;
		// moveDome up 2
		private EventHandler moveDomeUp2VisibleChanged = null;
		private bool moveDomeUp2Visible = false;
		// moveDome down 1
		private EventHandler moveDomeDown1VisibleChanged = null;
		private bool moveDomeDown1Visible = false;
		// moveDome down 2
		private EventHandler moveDomeDown2VisibleChanged = null;
		private bool moveDomeDown2Visible = false;
		// moveDome left 1
		private EventHandler moveDomeLeft1VisibleChanged = null;
		private bool moveDomeLeft1Visible = false;
		// moveDome left 2
		private EventHandler moveDomeLeft2VisibleChanged = null;
		private bool moveDomeLeft2Visible = false;
		// moveDome Right 1
		private EventHandler moveDomeRight1VisibleChanged = null;
		private bool moveDomeRight1Visible = false;
		// moveDome Right 2
		private EventHandler moveDomeRight2VisibleChanged = null;
		private bool moveDomeRight2Visible = false;
		// preset 1
		private EventHandler preset1VisibleChanged = null;
		private bool preset1Visible = false;
		// preset 2
		private EventHandler preset2VisibleChanged = null;
		private bool preset2Visible = false;
		// preset 3
		private EventHandler preset3VisibleChanged = null;
		private bool preset3Visible = false;
		// preset 4
		private EventHandler preset4VisibleChanged = null;
		private bool preset4Visible = false;
		// preset 5
		private EventHandler preset5VisibleChanged = null;
		private bool preset5Visible = false;
		// preset 6
		private EventHandler preset6VisibleChanged = null;
		private bool preset6Visible = false;
		// preset 7
		private EventHandler preset7VisibleChanged = null;
		private bool preset7Visible = false;
		// preset 8
		private EventHandler preset8VisibleChanged = null;
		private bool preset8Visible = false;
		// preset 9
		private EventHandler preset9VisibleChanged = null;
		private bool preset9Visible = false;
		// preset 0
		private EventHandler preset0VisibleChanged = null;
		private bool preset0Visible = false;
		// Protocol Text
		private EventHandler domeProtocolTextCaptionChanged = null;
		private string domeProtocolTextCaption = null;
		private EventHandler domeProtocolTextVisibleChanged = null;
		private bool domeProtocolTextVisible = false;
		private EventHandler consoleTextVisibleChanged = null;
		private bool consoleTextVisible = false;
		private EventHandler consoleTextForeColorChanged = null;
		/// <summary>
		/// Black normally and red while save mode is on; see BlnSaveButton.
		/// </summary>
		private KnownColor consoleTextForeColor = KnownColor.Black;
		private EventHandler consoleTextCaptionChanged = null;
		/// <summary>
		/// Digits typed on the keypad, at most five. SendDomeAction parses this as the number for
		/// preset, tour and function commands and empties it once an action using it is accepted.
		/// </summary>
		private string consoleTextCaption = String.Empty;

		// presets
		private ArrayList presets = null;
		/// <summary>
		/// Handle of the latest preset-names request. GetPresetsNamesEnded drops completions that
		/// carry any other handle.
		/// </summary>
		private IAsyncResult domePresetsAsyncOperation = null;

		// frame holder
		private SpvVideoFrameHolder frameHolder = null;
		/// <summary>
		/// Size of the video frame in pixels. GetVector divides by both dimensions, so this must
		/// hold a non-zero size before mouse events arrive.
		/// </summary>
		private Size resolution = Size.Empty;

		// velocity & faster movement
		private Int32 currentSpeed = 1;


		// timer
		private Timer timer = null;

		//  container to sending commands
		private DomeActions lastCommandToSend = DomeActions.None;
		/// <summary>
		/// Parameter of the queued command, stored clamped to at least 0. lastCommandToSend, just
		/// above, is None when the slot is empty. Each new asynchronous command overwrites both
		/// fields, so only the newest one waits for timer_Tick.
		/// </summary>
		private Int32 lastParamToSend = 0;

		// last movement sended
		private Int32 lastMovementParamSended = 0;
		/// <summary>
		/// Last movement actually handed to the connection by timer_Tick, with
		/// lastMovementParamSended holding its speed. ChangeCursor compares against this pair to
		/// avoid resending an unchanged move, and StopLastMovement uses it to choose the matching
		/// stop.
		/// </summary>
		private DomeActions lastMovementCommandSended = DomeActions.None;

		// Async sendDomeCommand
		private bool isSendingCommand = false;

		// Store last cursor
		private Cursor lastCursor = Cursors.Default;

		// validates if dome unit respects current version
		private bool versionIsOk = true;
		#endregion

		/// <summary>
		/// Replacing a connection first tears down state tied to the old one: the info cache, the
		/// dome name and the preset list are cleared, and every control is hidden with the timer
		/// disabled.
		/// </summary>
		[FxProperty(NoUI = true)]
		public SpvClientConnection ClientConnection {
			get {
				return clientConnection;
			}
			set {
				if(clientConnection != value) {
					if(clientConnection != null) {
						domeList.Clear();
						// The name is cleared before presets is nulled. When presets still holds a
						// list at this point, the DomeName setter skips starting a preset-names
						// request on the outgoing connection.
						DomeName = String.Empty;
						presets = null;
						HideControl();
					}

					clientConnection = value;

					// A new connection starts on the normal face: the states return to 0 and the
					// dome's special captions are restored if any info is present.
					if(clientConnection != null) {
						// hide preset text
						ShowHideSavedPresets(false);
					}
				}
			}
		}


		#region Constructors & destructor
		/// <summary>
		/// Releases the polling timer so that no further queued sends start. Dispose(bool) does the
		/// work.
		/// </summary>
		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Only the disposing path does anything. It stops and unhooks the timer before disposing
		/// it, drops the connection reference and suppresses finalization. When the finalizer calls
		/// it with false, it has no effect.
		/// </summary>
		protected void Dispose(bool disposing) {
			if(disposing) {
				if(timer != null) {
					timer.Stop();
					// Unhooking Tick before disposing ensures timer_Tick is no longer attached.
					// Removing a freshly built delegate works because delegate equality compares
					// the target and the method.
					timer.Tick -= new EventHandler(this.timer_Tick);
					timer.Dispose();
					timer = null;
				}

				if(clientConnection != null) {
					clientConnection = null;
				}

				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Finalizer path. Dispose(false) touches nothing.
		/// </summary>
		~SpvDomeControls() {
			Dispose(false);
		}
		#endregion

		/// <summary>
		/// Switching camera re-checks the unit version and, when presets mode is on, refreshes the
		/// preset captions for the new camera.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public FxReference SelectedCamera {
			get {
				return selectedCamera;
			}
			set {
				if(selectedCamera != value) {
					selectedCamera = value;

					// Validates dome version
					versionIsOk = true;
					// versionIsOk starts at true on every change. It becomes the result of
					// IsThresHoldVersion(2) only when the camera's unit resolves to an
					// SpvSingleUnit; any other unit type leaves it true.
					if(selectedCamera != null) {
						// The cast is direct, so the reference must resolve to an SpvCamera.
						SpvCamera cam = (SpvCamera)selectedCamera.GetFullObject();
						SpvSingleUnit unit = cam.Unit.GetFullObject() as SpvSingleUnit;
						if(unit != null) {
							versionIsOk = unit.IsThresHoldVersion(2);
						}
					}

					// Picks this camera's entry from presets. It does nothing unless PresetState
					// is above 0.
					ActualizePresetsNames();
				}
			}
		}


		#region Public methods
		/// <summary>
		/// Shows the buttons the current dome supports and starts the timer that drains queued
		/// commands. The timer is created once and reused across show and hide cycles.
		/// </summary>
		public void ShowControl() {
			// Refresh visible values
			RefreshVisibleValues();

			// Creates timer
			if(timer == null) {
				timer = new Timer();
				// This is a Windows Forms timer, so Tick runs on the UI thread. At 50 ms, at most
				// about twenty queued commands per second can be started, and fewer while a send
				// is still outstanding.
				timer.Interval = 50;
				timer.Tick += new EventHandler(timer_Tick);
			}
			timer.Enabled = true;
		}

		/// <summary>
		/// Stops sending and hides every button and label. A command already queued stays in
		/// lastCommandToSend and goes out once ShowControl re-enables the timer, unless something
		/// replaces or clears it first.
		/// </summary>
		public void HideControl() {
			if(timer != null) {
				timer.Enabled = false;
			}

			// Hiding each button also recomputes its label through the button setters. The label
			// flags are still set directly, so a label switched on separately through its public
			// property is hidden too.
			ZoomInVisible = false;
			ZoomOutVisible = false;
			ZoomTextVisible = false;
			OpenIrisVisible = false;
			CloseIrisVisible = false;
			AutomaticIrisVisible = false;
			IrisTextVisible = false;
			NearFocusVisible = false;
			FarFocusVisible = false;
			AutomaticFocusVisible = false;
			FocusTextVisible = false;
			Function1Visible = false;
			Function2Visible = false;
			Function3Visible = false;
			Function4Visible = false;
			Function5Visible = false;
			Function6Visible = false;
			CameraVisible = false;
			MonitorVisible = false;
			PresetVisible = false;
			ResetVisible = false;
			Tour180Visible = false;
			TourVisible = false;
			Preset1Visible = false;
			Preset2Visible = false;
			Preset3Visible = false;
			Preset4Visible = false;
			Preset5Visible = false;
			Preset6Visible = false;
			Preset7Visible = false;
			Preset8Visible = false;
			Preset9Visible = false;
			Preset0Visible = false;
			ConsoleTextVisible = false;
			SavePresetVisible = false;
			ClearVisible = false;
			DomeProtocolTextVisible = false;
			MoveDomeLeft1Visible = false;
			MoveDomeLeft2Visible = false;
			MoveDomeRight1Visible = false;
			MoveDomeRight2Visible = false;
			MoveDomeUp1Visible = false;
			MoveDomeUp2Visible = false;
			MoveDomeDown1Visible = false;
			MoveDomeDown2Visible = false;
			
		}


		/// <summary>
		/// Recomputes visibility from the supported-action flags and reapplies the current presets
		/// mode. It turns on the digits, console, save, clear, protocol label and eight move
		/// buttons only when a dome name is set, and it never turns them off; HideControl does
		/// that.
		/// </summary>
		private void RefreshVisibleValues() {
			// Zoom
			ZoomInVisible = ((domeInfo & DomeActions.ZoomIn) == DomeActions.ZoomIn);
			ZoomOutVisible = ((domeInfo & DomeActions.ZoomOut) == DomeActions.ZoomOut);
			// Iris
			OpenIrisVisible = ((domeInfo & DomeActions.IrisOpen) == DomeActions.IrisOpen);
			CloseIrisVisible = ((domeInfo & DomeActions.IrisClose) == DomeActions.IrisClose);
			AutomaticIrisVisible = ((domeInfo & DomeActions.IrisAuto) == DomeActions.IrisAuto);
			// Focus
			NearFocusVisible = ((domeInfo & DomeActions.FocusNear) == DomeActions.FocusNear);
			FarFocusVisible = ((domeInfo & DomeActions.FocusFar) == DomeActions.FocusFar);
			AutomaticFocusVisible = ((domeInfo & DomeActions.FocusAuto) == DomeActions.FocusAuto);
			// fuctions
			Function1Visible = ((domeInfo & DomeActions.Function1) == DomeActions.Function1);
			Function2Visible = ((domeInfo & DomeActions.Function2) == DomeActions.Function2);
			Function3Visible = ((domeInfo & DomeActions.Function3) == DomeActions.Function3);
			Function4Visible = ((domeInfo & DomeActions.Function4) == DomeActions.Function4);
			Function5Visible = ((domeInfo & DomeActions.Function5) == DomeActions.Function5);
			Function6Visible = ((domeInfo & DomeActions.Function6) == DomeActions.Function6);
			// visible & state for mark numbers
			ShowHideSavedPresets(PresetState != 0);

			//Presets & MoveDome

			if(DomeName != String.Empty && DomeName != null)
			{
				// By this point the presets-mode call above has already set the Preset, Tour,
				// Camera, Reset, Tour180 and Monitor buttons. The ten digit keys, the console and
				// the move buttons need only a named dome, not a dome flag.
				Preset1Visible = true;
				Preset2Visible = true;
				Preset3Visible = true;
				Preset4Visible = true;
				Preset5Visible = true;
				Preset6Visible = true;
				Preset7Visible = true;
				Preset8Visible = true;
				Preset9Visible = true;
				Preset0Visible = true;
				ConsoleTextVisible = true;
				SavePresetVisible = true;
				ClearVisible = true;
				DomeProtocolTextVisible = true;
				MoveDomeLeft1Visible = true;
				MoveDomeLeft2Visible = true;
				MoveDomeRight1Visible = true;
				MoveDomeRight2Visible = true;
				MoveDomeUp1Visible = true;
				MoveDomeUp2Visible = true;
				MoveDomeDown1Visible = true;
				MoveDomeDown2Visible = true;
			}
		}

		/// <summary>
		/// Assigning a different flag set reapplies every visibility through RefreshVisibleValues.
		/// Assigning the same value does nothing.
		/// </summary>
		public DomeActions DomeInfo {
			get {
				return domeInfo;
			}
			set {
				if(domeInfo != value) {
					domeInfo = value;
					
					RefreshVisibleValues();
				}
			}
		}

		/// <summary>
		/// Selects a dome by name. It shows the name in the protocol label, then applies cached
		/// info or starts an asynchronous info request. If presets is still null, it also starts
		/// fetching preset names. Setting an empty or null name skips the info step.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public string DomeName {
			get {
				return domeName;
			}
			set {
				if(domeName != value) {
					domeName = value;

					// update dome protocol name
					DomeProtocolTextCaption = value;

					if(domeName != String.Empty && domeName != null) {
						if(domeList.ContainsKey(domeName)) {
							// Cache hit: the info is applied at once, without contacting the
							// connection.
							ActualizeDomeInfo(domeList[domeName]);
						}
						else {
							// Begin get dome info
							try {
								// The handle is kept so that GetDomeInfoEnded can discard answers
								// to names chosen earlier.
								domeInfoAsyncOperation = clientConnection.BeginGetDomeInfo(SelectedCamera, new AsyncCallback(GetDomeInfoEnded), null);
							}
							catch(Exception e) {
								// Errors are reported only while a connection exists and is not
								// being disposed. With a null connection the call itself throws
								// and the failure stays silent.
								if(clientConnection != null && !clientConnection.Disposing) {
									FxFramework.Client.ApplicationMessages.ShowMessageBox(
										"!strMessageBoxErrorGetDomeInfo",
										e.InnerException,
										"!strMessageBoxTitleError",
										MessageBoxIcon.Error);
								}
							}
						}
					}

					// presets is null again only after the connection changes or when no earlier
					// fetch succeeded. In the second case a later name change retries the fetch.
					if(presets == null) {
						// Async get dome presets	
						try {
							domePresetsAsyncOperation = clientConnection.BeginGetPresetsNames(new AsyncCallback(GetPresetsNamesEnded), null);
						}
						catch(Exception e) {
							if(clientConnection != null && !clientConnection.Disposing) {
								FxFramework.Client.ApplicationMessages.ShowMessageBox(
									"!strMessageBoxErrorGetDomeInfo",
									e.InnerException,
									"!strMessageBoxTitleError",
									MessageBoxIcon.Error);
							}
						}
					}
				}
			}
		}

		// Gets dome info
		private void GetDomeInfoEnded(IAsyncResult result) {
			// Completion callback for the info request. When it runs off the framework thread, it
			// re-posts itself with the same result through BeginInvoke, so the cache and the bound
			// properties are touched only on that thread.
			if(!((FxClient)FxFramework.Client).IsFxThread) {
				((FxClient)FxFramework.Client).BeginInvoke(new
					AsyncCallback(GetDomeInfoEnded), new Object[] { result });
			}
			else {
				try {
					// EndGetDomeInfo is called for every completion, stale ones included, before
					// the handle check below discards them.
					SpvDomeInfo info = clientConnection.EndGetDomeInfo(result);
					if(result.IsCompleted && domeInfoAsyncOperation == result
						&& info != null) {
						// The info is cached under the name current at completion. Only the newest
						// request passes the check, so in the usual case that is the name it was
						// requested for.
						domeList.Add(domeName, info);
						ActualizeDomeInfo(info);
					}
				}
				catch(Exception e) {
					if(clientConnection != null && !clientConnection.Disposing) {
						FxFramework.Client.ApplicationMessages.ShowMessageBox(
							"!strMessageBoxErrorGetDomeInfo",
							e.InnerException,
							"!strMessageBoxTitleError",
							MessageBoxIcon.Error);
					}
				}
			}
		}

		/// <summary>
		/// Applies one dome's info, and the order matters. DomeInfo may run RefreshVisibleValues,
		/// which on the normal face restores captions from currentDomeInfo, still the previous
		/// dome's. The caption assignments below then overwrite those, and currentDomeInfo is
		/// updated last.
		/// </summary>
		private void ActualizeDomeInfo(SpvDomeInfo domeInfo) {
			// dome actions
			DomeInfo = domeInfo.DomeActions;
			// functions captions
			Function1Caption = domeInfo.SpecialFunction1;
			Function2Caption = domeInfo.SpecialFunction2;
			Function3Caption = domeInfo.SpecialFunction3;
			Function4Caption = domeInfo.SpecialFunction4;
			Function5Caption = domeInfo.SpecialFunction5;
			Function6Caption = domeInfo.SpecialFunction6;
			// special functions captions
			PresetTextCaption = PresetCaption = domeInfo.SpecialName1;
			TourTextCaption = TourCaption = domeInfo.SpecialName2;
			CameraTextCaption = CameraCaption = domeInfo.SpecialName3;
			ResetTextCaption = ResetCaption = domeInfo.SpecialName4;
			Tour180TextCaption = Tour180Caption = domeInfo.SpecialName5;
			MonitorTextCaption = MonitorCaption = domeInfo.SpecialName6;
			// store current dome info
			currentDomeInfo = domeInfo;
		}
		#endregion


		#region FxPropertys & FxCommands

		#region (Public) ZoomIn
		/// <summary>
		/// Queues a zoom-in for the timer. Like the iris and focus commands, it also ends save mode
		/// and is sent with parameter 0.
		/// </summary>
		[FxCommand(PaletteColor = 40)]
		public void ZoomIn() {
			SendDomeAction(DomeActions.ZoomIn);
		}

		/// <summary>
		/// The add and remove accessors forward to private delegate fields. Every event in this
		/// class follows this pattern.
		/// </summary>
		public event EventHandler ZoomInVisibleChanged {
			add {
				zoomInVisibleChanged += value;
			}
			remove {
				zoomInVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool ZoomInVisible {
			get {
				return zoomInVisible;
			}
			set {
				if(zoomInVisible != value) {
					zoomInVisible = value;

					// The zoom label follows the pair: it is visible whenever zoom-in or zoom-out
					// is.
					if(zoomInVisibleChanged != null) zoomInVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					ZoomTextVisible = (zoomInVisible || zoomOutVisible);
				}
			}
		}
		#endregion

		#region (Public) ZoomOut
		[FxCommand(PaletteColor = 41)]
		public void ZoomOut() {
			SendDomeAction(DomeActions.ZoomOut);
		}

		public event EventHandler ZoomOutVisibleChanged {
			add {
				zoomOutVisibleChanged += value;
			}
			remove {
				zoomOutVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool ZoomOutVisible {
			get {
				return zoomOutVisible;
			}
			set {
				if(zoomOutVisible != value) {
					zoomOutVisible = value;

					if(zoomOutVisibleChanged != null) zoomOutVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					ZoomTextVisible = (zoomInVisible || zoomOutVisible);
				}
			}
		}
		#endregion

		#region (Public) ZoomText
		/// <summary>
		/// Empty command: pressing the zoom label does nothing.
		/// </summary>
		[FxCommand(PaletteColor = 42)]
		public void ZoomText() { }

		/// <summary>
		/// Fixed white; this label color has no setter and no change event.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor ZoomTextForeColor {
			get {
				return KnownColor.White;
			}
		}

		public event EventHandler ZoomTextVisibleChanged {
			add {
				zoomTextVisibleChanged += value;
			}
			remove {
				zoomTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool ZoomTextVisible {
			get {
				return zoomTextVisible;
			}
			set {
				if(zoomTextVisible != value) {
					zoomTextVisible = value;

					if(zoomTextVisibleChanged != null) zoomTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region (Public) OpenIris
		[FxCommand(PaletteColor = 44)]
		public void OpenIris() {
			SendDomeAction(DomeActions.IrisOpen);
		}

		public event EventHandler OpenIrisVisibleChanged {
			add {
				openIrisVisibleChanged += value;
			}
			remove {
				openIrisVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool OpenIrisVisible {
			get {
				return openIrisVisible;
			}
			set {
				if(openIrisVisible != value) {
					openIrisVisible = value;

					// After notifying, the iris label is recomputed: it is visible if any of open,
					// close or automatic iris is.
					if(openIrisVisibleChanged != null) openIrisVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					IrisTextVisible = (openIrisVisible || closeIrisVisible || automaticIrisVisible);
				}
			}
		}
		#endregion

		#region (Public) CloseIris
		[FxCommand(PaletteColor = 45)]
		public void CloseIris() {
			SendDomeAction(DomeActions.IrisClose);
		}

		public event EventHandler CloseIrisVisibleChanged {
			add {
				closeIrisVisibleChanged += value;
			}
			remove {
				closeIrisVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool CloseIrisVisible {
			get {
				return closeIrisVisible;
			}
			set {
				if(closeIrisVisible != value) {
					closeIrisVisible = value;

					if(closeIrisVisibleChanged != null) closeIrisVisibleChanged(this, EventArgs.Empty);
					
					// Update text visible
					IrisTextVisible = (openIrisVisible || closeIrisVisible || automaticIrisVisible);
				}
			}
		}
		#endregion

		#region (Public) AutomaticIris
		[FxCommand(PaletteColor = 43)]
		public void AutomaticIris() {
			SendDomeAction(DomeActions.IrisAuto);
		}

		public event EventHandler AutomaticIrisVisibleChanged {
			add {
				automaticIrisVisibleChanged += value;
			}
			remove {
				automaticIrisVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool AutomaticIrisVisible {
			get {
				return automaticIrisVisible;
			}
			set {
				if(automaticIrisVisible != value) {
					automaticIrisVisible = value;

					if(automaticIrisVisibleChanged != null) automaticIrisVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					IrisTextVisible = (openIrisVisible || closeIrisVisible || automaticIrisVisible);
				}
			}
		}
		#endregion

		#region (Public) IrisText
		[FxCommand(PaletteColor = 46)]
		public void IrisText() { }

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor IrisTextForeColor {
			get {
				return KnownColor.White;
			}
		}

		public event EventHandler IrisTextVisibleChanged {
			add {
				irisTextVisibleChanged += value;
			}
			remove {
				irisTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool IrisTextVisible {
			get {
				return irisTextVisible;
			}
			set {
				if(irisTextVisible != value) {
					irisTextVisible = value;

					if(irisTextVisibleChanged != null) irisTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region (Public) NearFocus
		[FxCommand(PaletteColor = 48)]
		public void NearFocus() {
			SendDomeAction(DomeActions.FocusNear);
		}
		
		public event EventHandler NearFocusVisibleChanged {
			add {
				nearFocusVisibleChanged += value;
			}
			remove {
				nearFocusVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool NearFocusVisible {
			get {
				return nearFocusVisible;
			}
			set {
				if(nearFocusVisible != value) {
					nearFocusVisible = value;

					// The focus label shows while any of near, far or automatic focus is
					// available.
					if(nearFocusVisibleChanged != null) nearFocusVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					FocusTextVisible = (nearFocusVisible || farFocusVisible || automaticFocusVisible);
				}
			}
		}
		#endregion

		#region (Public) FarFocus
		[FxCommand(PaletteColor = 49)]
		public void FarFocus() {
			SendDomeAction(DomeActions.FocusFar);
		}

		public event EventHandler FarFocusVisibleChanged {
			add {
				farFocusVisibleChanged += value;
			}
			remove {
				farFocusVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool FarFocusVisible {
			get {
				return farFocusVisible;
			}
			set {
				if(farFocusVisible != value) {
					farFocusVisible = value;

					if(farFocusVisibleChanged != null) farFocusVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					FocusTextVisible = (nearFocusVisible || farFocusVisible || automaticFocusVisible);
				}
			}
		}
		#endregion

		#region (Public) AutomaticFocus
		[FxCommand(PaletteColor = 47)]
		public void AutomaticFocus() {
			SendDomeAction(DomeActions.FocusAuto);
		}

		public event EventHandler AutomaticFocusVisibleChanged {
			add {
				automaticFocusVisibleChanged += value;
			}
			remove {
				automaticFocusVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool AutomaticFocusVisible {
			get {
				return automaticFocusVisible;
			}
			set {
				if(automaticFocusVisible != value) {
					automaticFocusVisible = value;

					if(automaticFocusVisibleChanged != null) automaticFocusVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					FocusTextVisible = (nearFocusVisible || farFocusVisible || automaticFocusVisible);
				}
			}
		}
		#endregion

		#region (Public) FocusText
		[FxCommand(PaletteColor = 50)]
		public void FocusText() { }

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor FocusTextForeColor {
			get {
				return KnownColor.White;
			}
		}
	
		public event EventHandler FocusTextVisibleChanged {
			add {
				focusTextVisibleChanged += value;
			}
			remove {
				focusTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool FocusTextVisible {
			get {
				return focusTextVisible;
			}
			set {
				if(focusTextVisible != value) {
					focusTextVisible = value;

					if(focusTextVisibleChanged != null) focusTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		 
		#region (Public) Presets
		#region Operation
		/// <summary>
		/// Switches the six-button block between its normal face and presets mode. In presets mode
		/// all six buttons show regardless of dome flags, the states become 1, the labels turn
		/// black and five captions come from the camera's preset names. Leaving restores states 0,
		/// white labels, the dome's special names and flag-based visibility.
		/// </summary>
		private void ShowHideSavedPresets(bool showPresetsNames) {
			if(showPresetsNames) {
				// PresetState is set first because ActualizePresetsNames, called below, runs only
				// when it is above 0.
				PresetState = TourState = TourTextState = CameraState = CameraTextState =
					ResetState = ResetTextState = Tour180State = Tour180TextState = MonitorState =
					MonitorTextState = 1;

				PresetVisible = CameraVisible = MonitorVisible = ResetVisible = Tour180Visible =
					TourVisible = true;
				
				KnownColor color = KnownColor.Black;
				MonitorTextForeColor = TourTextForeColor = CameraTextForeColor =
					ResetTextForeColor = Tour180TextForeColor = color;

				ActualizePresetsNames();
			} else {
				PresetState = TourState = TourTextState = CameraState = CameraTextState =
					ResetState = ResetTextState = Tour180State = Tour180TextState = MonitorState =
					MonitorTextState = 0;

				KnownColor color = KnownColor.White;
				MonitorTextForeColor = TourTextForeColor = CameraTextForeColor =
					ResetTextForeColor = Tour180TextForeColor = color;

				// Without any dome info yet, the captions stay as they are and may still show
				// preset names.
				if (currentDomeInfo != null)
                {
					PresetTextCaption = PresetCaption = currentDomeInfo.SpecialName1;
					TourTextCaption = TourCaption = currentDomeInfo.SpecialName2;
					CameraTextCaption = CameraCaption = currentDomeInfo.SpecialName3;
					ResetTextCaption = ResetCaption = currentDomeInfo.SpecialName4;
					Tour180TextCaption = Tour180Caption = currentDomeInfo.SpecialName5;
					MonitorTextCaption = MonitorCaption = currentDomeInfo.SpecialName6;
				}

				// Visibility returns to the dome's flags. For example, a dome with Tour but
				// without Monitor hides the Monitor button and, through its setter, the Monitor
				// label.
				PresetVisible = ((domeInfo & DomeActions.SelectPreset) == DomeActions.SelectPreset);
				CameraVisible = ((domeInfo & DomeActions.Camera) == DomeActions.Camera);
				MonitorVisible = ((domeInfo & DomeActions.Monitor) == DomeActions.Monitor);
				ResetVisible = ((domeInfo & DomeActions.Reset) == DomeActions.Reset);
				Tour180Visible = ((domeInfo & DomeActions.Tour180) == DomeActions.Tour180);
				TourVisible = ((domeInfo & DomeActions.Tour) == DomeActions.Tour);
			}
		}
		#endregion
		#region FxPropertys & FxCommands
		#region Preset
		/// <summary>
		/// Three-way button. In save mode it saves the console number as a preset. With an empty
		/// console it toggles presets mode, which is refused with a message on units that fail the
		/// version check. With digits typed, it recalls that preset: console "7" sends SelectPreset
		/// with 7 and empties the console.
		/// </summary>
		[FxCommand(PaletteColor = 14)]
		public void Preset() {
			if (BlnSaveButton)
			{
				SendDomeAction(DomeActions.SavePreset);
			}
			else
			{
				if (string.IsNullOrEmpty(ConsoleTextCaption))	// Shows names of presets
				{
					if (!versionIsOk)
					{
						FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorNotSupportedInVersion",
																			   null, "!strMessageBoxTitleNotSupported",
																			   MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
						return;
					}
					// Toggle: PresetState 0 enters presets mode, and any other value leaves it.
					ShowHideSavedPresets(presetState == 0);
				}
				else
				{
					// Presets, Camera, Reset, Tour180 y Monitor
					SendDomeAction(DomeActions.SelectPreset);
				}
			}
		}

		public event EventHandler PresetVisibleChanged {
			add {
				presetVisibleChanged += value;
			}
			remove {
				presetVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool PresetVisible {
			get {
				return presetVisible;
			}
			set {
				if(presetVisible != value) {
					presetVisible = value;

					// The label's visibility is copied from the button on each change, so button
					// and label show together.
					if(presetVisibleChanged != null) presetVisibleChanged(this, EventArgs.Empty);

					PresetTextVisible = presetVisible;
				}
			}
		}

		public event EventHandler PresetStateChanged {
			add {
				presetStateChanged += value;
			}
			remove {
				presetStateChanged -= value;
			}
		}

		/// <summary>
		/// Any int is stored, but this class writes only 0 and 1.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public int PresetState {
			get {
				return presetState;
			}
			set {
				if(presetState != value) {
					presetState = value;

					if(presetStateChanged != null) presetStateChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler PresetCaptionChanged {
			add {
				presetCaptionChanged += value;
			}
			remove {
				presetCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string PresetCaption {
			get {
				return presetCaption;
			}
			set {
				if(presetCaption != value) {
					presetCaption = value;

					if(presetCaptionChanged != null) presetCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region PresetText
		[FxCommand(PaletteColor = 15)]
		public void PresetText() { }

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor PresetTextForeColor {
			get {
				return KnownColor.White;
			}
		}

		public event EventHandler PresetTextVisibleChanged {
			add {
				presetTextVisibleChanged += value;
			}
			remove {
				presetTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool PresetTextVisible {
			get {
				return presetTextVisible;
			}
			set {
				if(presetTextVisible != value) {
					presetTextVisible = value;

					if(presetTextVisibleChanged != null) presetTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler PresetTextStateChanged {
			add {
				presetTextStateChanged += value;
			}
			remove {
				presetTextStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int PresetTextState {
			get {
				return presetTextState;
			}
			set {
				if(presetTextState != value) {
					presetTextState = value;

					if(presetTextStateChanged != null) presetTextStateChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler PresetTextCaptionChanged {
			add {
				presetTextCaptionChanged += value;
			}
			remove {
				presetTextCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string PresetTextCaption {
			get {
				return presetTextCaption;
			}
			set {
				if(presetTextCaption != value) {
					presetTextCaption = value;

					if(presetTextCaptionChanged != null) presetTextCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion

		#region (Public) Tours
		#region FxPropertys & FxCommands
		#region Tour
		/// <summary>
		/// On the normal face, save mode stores the console number as a tour; otherwise it starts
		/// the tour given by the console number, and an empty console sends nothing. In presets
		/// mode it recalls preset 1, whose name the button shows.
		/// </summary>
		[FxCommand(PaletteColor = 16)]
		public void Tour() {
			if (TourState == 0)
			{
				if (BlnSaveButton)
				{
					SendDomeAction(DomeActions.SaveTour);
				}
				else
				{
					SendDomeAction(DomeActions.Tour);	// run tour (don't remaining saved)
				}
			}
			else
			{
				// Writing "1" also clears save mode through the console setter, but only if the
				// console held something else. If it already read "1" with save mode on,
				// SendDomeAction drops the recall and only leaves save mode.
				ConsoleTextCaption = "1";
				SendDomeAction(DomeActions.SelectPreset); // save o run tour
			}
		}

		public event EventHandler TourCaptionChanged {
			add {
				tourCaptionChanged += value;
			}
			remove {
				tourCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string TourCaption {
			get {
				return tourCaption;
			}
			set {
				if(tourCaption != value) {
					tourCaption = value;

					if(tourCaptionChanged != null) tourCaptionChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler TourVisibleChanged {
			add {
				tourVisibleChanged += value;
			}
			remove {
				tourVisibleChanged -= value;
			}
		}
		/// <summary>
		/// The Tour label's visibility mirrors this button's on every change.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public bool TourVisible {
			get {
				return tourVisible;
			}
			set {
				if(tourVisible != value) {
					tourVisible = value;

					if(tourVisibleChanged != null) tourVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					TourTextVisible = (tourVisible);
				}
			}
		}

		public event EventHandler TourStateChanged {
			add {
				tourStateChanged += value;
			}
			remove {
				tourStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int TourState {
			get {
				return tourState;
			}
			set {
				if(tourState != value) {
					tourState = value;

					if(tourStateChanged != null) tourStateChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region TourText
		/// <summary>
		/// Empty command: the tour label does nothing when pressed.
		/// </summary>
		[FxCommand(PaletteColor = 17)]
		public void TourText() { }

		public event EventHandler TourTextForeColorChanged {
			add {
				tourTextForeColorChanged += value;
			}
			remove {
				tourTextForeColorChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor TourTextForeColor {
			get {
				return tourTextForeColor;
			}
			set {
				if(tourTextForeColor != value) {
					tourTextForeColor = value;

					if(tourTextForeColorChanged != null) tourTextForeColorChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler TourTextVisibleChanged {
			add {
				tourTextVisibleChanged += value;
			}
			remove {
				tourTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool TourTextVisible {
			get {
				return tourTextVisible;
			}
			set {
				if(tourTextVisible != value) {
					tourTextVisible = value;

					if(tourTextVisibleChanged != null) tourTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler TourTextStateChanged {
			add {
				tourTextStateChanged += value;
			}
			remove {
				tourTextStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int TourTextState {
			get {
				return tourTextState;
			}
			set {
				if(tourTextState != value) {
					tourTextState = value;

					if(tourTextStateChanged != null) tourTextStateChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler TourTextCaptionChanged {
			add {
				tourTextCaptionChanged += value;
			}
			remove {
				tourTextCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string TourTextCaption {
			get {
				return tourTextCaption;
			}
			set {
				if(tourTextCaption != value) {
					tourTextCaption = value;

					if(tourTextCaptionChanged != null) tourTextCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion

	
		#region (Public) Camera
		#region FxPropertys & FxCommands
		#region Camera
		[FxCommand(PaletteColor = 18)]
		public void Camera() {
			// On the normal face it sends Camera with the console number. An empty console is
			// still sent, as 0, because only the tour, recall and save actions require a number.
			if (CameraState == 0)
			{
				SendDomeAction(DomeActions.Camera);
			}
			else
			{
				// Presets mode: this button stands for preset 2, named by the second preset name.
				// The save-mode interaction is the same as in Tour.
				ConsoleTextCaption = "2";
				SendDomeAction(DomeActions.SelectPreset);
			}
		}

		public event EventHandler CameraCaptionChanged {
			add {
				cameraCaptionChanged += value;
			}
			remove {
				cameraCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string CameraCaption {
			get {
				return cameraCaption;
			}
			set {
				if(cameraCaption != value) {
					cameraCaption = value;

					if(cameraCaptionChanged != null) cameraCaptionChanged(this, EventArgs.Empty);
				}
			}
		}

	

		public event EventHandler CameraVisibleChanged {
			add {
				cameraVisibleChanged += value;
			}
			remove {
				cameraVisibleChanged -= value;
			}
		}
		[FxProperty(NoUI = true, NoDB = true)]
		public bool CameraVisible {
			get {
				return cameraVisible;
			}
			set {
				if(cameraVisible != value) {
					cameraVisible = value;

					if(cameraVisibleChanged != null) cameraVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					CameraTextVisible = (cameraVisible);
				}
			}
		}

		public event EventHandler CameraStateChanged {
			add {
				cameraStateChanged += value;
			}
			remove {
				cameraStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int CameraState {
			get {
				return cameraState;
			}
			set {
				if(cameraState != value) {
					cameraState = value;

					if(cameraStateChanged != null) cameraStateChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region CameraText
		[FxCommand(PaletteColor = 19)]
		public void CameraText() { }

		public event EventHandler CameraTextForeColorChanged {
			add {
				cameraTextForeColorChanged += value;
			}
			remove {
				cameraTextForeColorChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor CameraTextForeColor {
			get {
				return cameraTextForeColor;
			}
			set {
				if(cameraTextForeColor != value) {
					cameraTextForeColor = value;

					if(cameraTextForeColorChanged != null) cameraTextForeColorChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler CameraTextVisibleChanged {
			add {
				cameraTextVisibleChanged += value;
			}
			remove {
				cameraTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool CameraTextVisible {
			get {
				return cameraTextVisible;
			}
			set {
				if(cameraTextVisible != value) {
					cameraTextVisible = value;

					if(cameraTextVisibleChanged != null) cameraTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler CameraTextStateChanged {
			add {
				cameraTextStateChanged += value;
			}
			remove {
				cameraTextStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int CameraTextState {
			get {
				return cameraTextState;
			}
			set {
				if(cameraTextState != value) {
					cameraTextState = value;

					if(cameraTextStateChanged != null) cameraTextStateChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler CameraTextCaptionChanged {
			add {
				cameraTextCaptionChanged += value;
			}
			remove {
				cameraTextCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string CameraTextCaption {
			get {
				return cameraTextCaption;
			}
			set {
				if(cameraTextCaption != value) {
					cameraTextCaption = value;

					if(cameraTextCaptionChanged != null) cameraTextCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) Reset
		#region FxPropertys & FxCommands
		#region Reset
		[FxCommand(PaletteColor = 20)]
		public void Reset() {
			// Sends Reset with the console number, or with 0 when the console is empty. In presets
			// mode it recalls preset 3.
			if (ResetState == 0)
			{
				SendDomeAction(DomeActions.Reset);
			}
			else
			{
				ConsoleTextCaption = "3";
				SendDomeAction(DomeActions.SelectPreset);
			}
		}

		public event EventHandler ResetCaptionChanged {
			add {
				resetCaptionChanged += value;
			}
			remove {
				resetCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string ResetCaption {
			get {
				return resetCaption;
			}
			set {
				if(resetCaption != value) {
					resetCaption = value;

					if(resetCaptionChanged != null) resetCaptionChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler ResetVisibleChanged {
			add {
				resetVisibleChanged += value;
			}
			remove {
				resetVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool ResetVisible {
			get {
				return resetVisible;
			}
			set {
				if(resetVisible != value) {
					resetVisible = value;

					if(resetVisibleChanged != null) resetVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					ResetTextVisible = (resetVisible);
				}
			}
		}

		public event EventHandler ResetStateChanged {
			add {
				resetStateChanged += value;
			}
			remove {
				resetStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int ResetState {
			get {
				return resetState;
			}
			set {
				if(resetState != value) {
					resetState = value;

					if(resetStateChanged != null) resetStateChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region ResetText
		[FxCommand(PaletteColor = 21)]
		public void ResetText() { }

		public event EventHandler ResetTextForeColorChanged {
			add {
				resetTextForeColorChanged += value;
			}
			remove {
				resetTextForeColorChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor ResetTextForeColor {
			get {
				return resetTextForeColor;
			}
			set {
				if(resetTextForeColor != value) {
					resetTextForeColor = value;

					if(resetTextForeColorChanged != null) resetTextForeColorChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler ResetTextVisibleChanged {
			add {
				resetTextVisibleChanged += value;
			}
			remove {
				resetTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool ResetTextVisible {
			get {
				return resetTextVisible;
			}
			set {
				if(resetTextVisible != value) {
					resetTextVisible = value;

					if(resetTextVisibleChanged != null) resetTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler ResetTextStateChanged {
			add {
				resetTextStateChanged += value;
			}
			remove {
				resetTextStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int ResetTextState {
			get {
				return resetTextState;
			}
			set {
				if(resetTextState != value) {
					resetTextState = value;

					if(resetTextStateChanged != null) resetTextStateChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler ResetTextCaptionChanged {
			add {
				resetTextCaptionChanged += value;
			}
			remove {
				resetTextCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string ResetTextCaption {
			get {
				return resetTextCaption;
			}
			set {
				if(resetTextCaption != value) {
					resetTextCaption = value;

					if(resetTextCaptionChanged != null) resetTextCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) Tour180
		#region FxPropertys & FxCommands
		#region Tour180
		public event EventHandler Tour180CaptionChanged {
			add {
				tour180CaptionChanged += value;
			}
			remove {
				tour180CaptionChanged -= value;
			}
		}

		/// <summary>
		/// Holds the dome's fifth special name on the normal face and the fourth preset name in
		/// presets mode.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public string Tour180Caption {
			get {
				return tour180Caption;
			}
			set {
				if(tour180Caption != value) {
					tour180Caption = value;

					if(tour180CaptionChanged != null) tour180CaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		
		[FxCommand(PaletteColor = 22)]
		public void Tour180() {
			// Sends Tour180 with the console number, or 0 when empty. In presets mode it recalls
			// preset 4.
			if (Tour180State == 0)
			{
				SendDomeAction(DomeActions.Tour180);
			}
			else
			{
				ConsoleTextCaption = "4";
				SendDomeAction(DomeActions.SelectPreset);
			}
		}

		public event EventHandler Tour180VisibleChanged {
			add {
				tour180VisibleChanged += value;
			}
			remove {
				tour180VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Tour180Visible {
			get {
				return tour180Visible;
			}
			set {
				if(tour180Visible != value) {
					tour180Visible = value;

					if(tour180VisibleChanged != null) tour180VisibleChanged(this, EventArgs.Empty);

					// Update text visible
					Tour180TextVisible = (tour180Visible);
				}
			}
		}

		public event EventHandler Tour180StateChanged {
			add {
				tour180StateChanged += value;
			}
			remove {
				tour180StateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int Tour180State {
			get {
				return tour180State;
			}
			set {
				if(tour180State != value) {
					tour180State = value;

					if(tour180StateChanged != null) tour180StateChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region Tour180Text
		[FxCommand(PaletteColor = 23)]
		public void Tour180Text() { }

		public event EventHandler Tour180TextForeColorChanged {
			add {
				tour180TextForeColorChanged += value;
			}
			remove {
				tour180TextForeColorChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor Tour180TextForeColor {
			get {
				return tour180TextForeColor;
			}
			set {
				if(tour180TextForeColor != value) {
					tour180TextForeColor = value;

					if(tour180TextForeColorChanged != null) tour180TextForeColorChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Tour180TextVisibleChanged {
			add {
				tour180TextVisibleChanged += value;
			}
			remove {
				tour180TextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Tour180TextVisible {
			get {
				return tour180TextVisible;
			}
			set {
				if(tour180TextVisible != value) {
					tour180TextVisible = value;

					if(tour180TextVisibleChanged != null) tour180TextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Tour180TextStateChanged {
			add {
				tour180TextStateChanged += value;
			}
			remove {
				tour180TextStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int Tour180TextState {
			get {
				return tour180TextState;
			}
			set {
				if(tour180TextState != value) {
					tour180TextState = value;

					if(tour180TextStateChanged != null) tour180TextStateChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Tour180TextCaptionChanged {
			add {
				tour180TextCaptionChanged += value;
			}
			remove {
				tour180TextCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string Tour180TextCaption {
			get {
				return tour180TextCaption;
			}
			set {
				if(tour180TextCaption != value) {
					tour180TextCaption = value;

					if(tour180TextCaptionChanged != null) tour180TextCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) Monitor
		#region FxPropertys & FxCommands
		#region Monitor
		[FxCommand(PaletteColor = 24)]
		public void Monitor() {
			// Sends Monitor with the console number, or 0 when empty. In presets mode it recalls
			// preset 5.
			if (MonitorState == 0)
			{
				SendDomeAction(DomeActions.Monitor);
			}
			else
			{
				ConsoleTextCaption = "5";
				SendDomeAction(DomeActions.SelectPreset);
			}
		}

		public event EventHandler MonitorCaptionChanged {
			add {
				monitorCaptionChanged += value;
			}
			remove {
				monitorCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string MonitorCaption {
			get {
				return monitorCaption;
			}
			set {
				if(monitorCaption != value) {
					monitorCaption = value;

					if(monitorCaptionChanged != null) monitorCaptionChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler MonitorVisibleChanged {
			add {
				monitorVisibleChanged += value;
			}
			remove {
				monitorVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool MonitorVisible {
			get {
				return monitorVisible;
			}
			set {
				if(monitorVisible != value) {
					monitorVisible = value;

					if(monitorVisibleChanged != null) monitorVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					MonitorTextVisible = (monitorVisible);
				}
			}
		}

		public event EventHandler MonitorStateChanged {
			add {
				monitorStateChanged += value;
			}
			remove {
				monitorStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int MonitorState {
			get {
				return monitorState;
			}
			set {
				if(monitorState != value) {
					monitorState = value;

					if(monitorStateChanged != null) monitorStateChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region MonitorText
		[FxCommand(PaletteColor = 25)]
		public void MonitorText() { }

		public event EventHandler MonitorTextForeColorChanged {
			add {
				monitorTextForeColorChanged += value;
			}
			remove {
				monitorTextForeColorChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor MonitorTextForeColor {
			get {
				return monitorTextForeColor;
			}
			set {
				if(monitorTextForeColor != value) {
					monitorTextForeColor = value;

					if(monitorTextForeColorChanged != null) monitorTextForeColorChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler MonitorTextVisibleChanged {
			add {
				monitorTextVisibleChanged += value;
			}
			remove {
				monitorTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool MonitorTextVisible {
			get {
				return monitorTextVisible;
			}
			set {
				if(monitorTextVisible != value) {
					monitorTextVisible = value;

					if(monitorTextVisibleChanged != null) monitorTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler MonitorTextStateChanged {
			add {
				monitorTextStateChanged += value;
			}
			remove {
				monitorTextStateChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public int MonitorTextState {
			get {
				return monitorTextState;
			}
			set {
				if(monitorTextState != value) {
					monitorTextState = value;

					if(monitorTextStateChanged != null) monitorTextStateChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler MonitorTextCaptionChanged {
			add {
				monitorTextCaptionChanged += value;
			}
			remove {
				monitorTextCaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string MonitorTextCaption {
			get {
				return monitorTextCaption;
			}
			set {
				if(monitorTextCaption != value) {
					monitorTextCaption = value;

					if(monitorTextCaptionChanged != null) monitorTextCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion

		
		#region (Public) Function 1
		#region FxPropertys & FxCommands
		#region Function 1
		/// <summary>
		/// Sends special function 1 with the console number, or 0 when the console is empty. If
		/// save mode is on, nothing is sent and save mode ends. Functions 2 to 6 behave the same
		/// way with their own action.
		/// </summary>
		[FxCommand(PaletteColor = 26)]
		public void Function1() {
			SendDomeAction(DomeActions.Function1);
		}

		public event EventHandler Function1VisibleChanged {
			add {
				function1VisibleChanged += value;
			}
			remove {
				function1VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Function1Visible {
			get {
				return function1Visible;
			}
			set {
				if(function1Visible != value) {
					function1Visible = value;

					if(function1VisibleChanged != null) function1VisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Function1CaptionChanged {
			add {
				function1CaptionChanged += value;
			}
			remove {
				function1CaptionChanged -= value;
			}
		}

		/// <summary>
		/// Filled from the dome's SpecialFunction1 in ActualizeDomeInfo.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public string Function1Caption {
			get {
				return function1Caption;
			}
			set {
				if(function1Caption != value) {
					function1Caption = value;

					if(function1CaptionChanged != null) function1CaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) Function 2
		#region FxPropertys & FxCommands
		#region Function 2
		[FxCommand(PaletteColor = 27)]
		public void Function2() {
			SendDomeAction(DomeActions.Function2);
		}

		public event EventHandler Function2VisibleChanged {
			add {
				function2VisibleChanged += value;
			}
			remove {
				function2VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Function2Visible {
			get {
				return function2Visible;
			}
			set {
				if(function2Visible != value) {
					function2Visible = value;

					if(function2VisibleChanged != null) function2VisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Function2CaptionChanged {
			add {
				function2CaptionChanged += value;
			}
			remove {
				function2CaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string Function2Caption {
			get {
				return function2Caption;
			}
			set {
				if(function2Caption != value) {
					function2Caption = value;

					if(function2CaptionChanged != null) function2CaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) Function 3
		#region FxPropertys & FxCommands
		#region Function 3
		[FxCommand(PaletteColor = 28)]
		public void Function3() {
			SendDomeAction(DomeActions.Function3);
		}

		public event EventHandler Function3VisibleChanged {
			add {
				function3VisibleChanged += value;
			}
			remove {
				function3VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Function3Visible {
			get {
				return function3Visible;
			}
			set {
				if(function3Visible != value) {
					function3Visible = value;

					if(function3VisibleChanged != null) function3VisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Function3CaptionChanged {
			add {
				function3CaptionChanged += value;
			}
			remove {
				function3CaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string Function3Caption {
			get {
				return function3Caption;
			}
			set {
				if(function3Caption != value) {
					function3Caption = value;

					if(function3CaptionChanged != null) function3CaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) Function 4
		#region FxPropertys & FxCommands
		#region Function 4
		[FxCommand(PaletteColor = 29)]
		public void Function4() {
			SendDomeAction(DomeActions.Function4);
		}

		public event EventHandler Function4VisibleChanged {
			add {
				function4VisibleChanged += value;
			}
			remove {
				function4VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Function4Visible {
			get {
				return function4Visible;
			}
			set {
				if(function4Visible != value) {
					function4Visible = value;

					if(function4VisibleChanged != null) function4VisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Function4CaptionChanged {
			add {
				function4CaptionChanged += value;
			}
			remove {
				function4CaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string Function4Caption {
			get {
				return function4Caption;
			}
			set {
				if(function4Caption != value) {
					function4Caption = value;

					if(function4CaptionChanged != null) function4CaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) Function 5
		#region FxPropertys & FxCommands
		#region Function 5
		[FxCommand(PaletteColor = 30)]
		public void Function5() {
			SendDomeAction(DomeActions.Function5);
		}

		public event EventHandler Function5VisibleChanged {
			add {
				function5VisibleChanged += value;
			}
			remove {
				function5VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Function5Visible {
			get {
				return function5Visible;
			}
			set {
				if(function5Visible != value) {
					function5Visible = value;

					if(function5VisibleChanged != null) function5VisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Function5CaptionChanged {
			add {
				function5CaptionChanged += value;
			}
			remove {
				function5CaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string Function5Caption {
			get {
				return function5Caption;
			}
			set {
				if(function5Caption != value) {
					function5Caption = value;

					if(function5CaptionChanged != null) function5CaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) Function 6
		#region FxPropertys & FxCommands
		#region Function 6
		[FxCommand(PaletteColor = 31)]
		public void Function6() {
			SendDomeAction(DomeActions.Function6);
		}

		public event EventHandler Function6VisibleChanged {
			add {
				function6VisibleChanged += value;
			}
			remove {
				function6VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Function6Visible {
			get {
				return function6Visible;
			}
			set {
				if(function6Visible != value) {
					function6Visible = value;

					if(function6VisibleChanged != null) function6VisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Function6CaptionChanged {
			add {
				function6CaptionChanged += value;
			}
			remove {
				function6CaptionChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public string Function6Caption {
			get {
				return function6Caption;
			}
			set {
				if(function6Caption != value) {
					function6Caption = value;

					if(function6CaptionChanged != null) function6CaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) SavePreset
		#region FxPropertys & FxCommands
		#region Text
		/// <summary>
		/// Save-mode switch. The console text turns red while it is on and black when it is off,
		/// showing that the next Preset or Tour press will save. Only real changes recolor.
		/// </summary>
		private bool BlnSaveButton
		{
			get
			{
				return blnSaveButton;
			}
			set
			{
				if (blnSaveButton != value)
				{
					blnSaveButton = value;

					if (blnSaveButton)
						ConsoleTextForeColor = KnownColor.Red;
					else
						ConsoleTextForeColor = KnownColor.Black;
				}
			}
		}

		/// <summary>
		/// Arms save mode only; the save itself happens on the next Preset or Tour press. The same
		/// permission attribute also guards the label command below.
		/// </summary>
		[FxCommand(PaletteColor = 12)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvPresetsPermission) }
			)]
		public void SavePreset() {
			// Typing a digit afterwards clears save mode again, because the console setter resets
			// it on every change. The number therefore has to be typed before this button is
			// pressed.
			BlnSaveButton = true;
		}

		public event EventHandler SavePresetVisibleChanged {
			add {
				savePresetVisibleChanged += value;
			}
			remove {
				savePresetVisibleChanged -= value;
			}
		}

		/// <summary>
		/// The label's visibility is copied from this button. RefreshVisibleValues shows both once
		/// a dome name is set.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public bool SavePresetVisible {
			get {
				return savePresetVisible;
			}
			set {
				if(savePresetVisible != value) {
					savePresetVisible = value;

					if(savePresetVisibleChanged != null) savePresetVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					SavePresetTextVisible = savePresetVisible;
				}
			}
		}
		#endregion

		#region SavePresetText
		[FxCommand(PaletteColor = 13)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvPresetsPermission) }
			)]
		public void SavePresetText() { }

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor SavePresetTextForeColor {
			get {
				return KnownColor.White;
			}
		}

		public event EventHandler SavePresetTextVisibleChanged {
			add {
				savePresetTextVisibleChanged += value;
			}
			remove {
				savePresetTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool SavePresetTextVisible {
			get {
				return savePresetTextVisible;
			}
			set {
				if(savePresetTextVisible != value) {
					savePresetTextVisible = value;

					if(savePresetTextVisibleChanged != null) savePresetTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) Clear
		#region Clear Button
		#region FxPropertys & FxCommands
		/// <summary>
		/// Empties the console. If it held text, this also ends save mode through the console
		/// setter; if it was already empty, nothing changes.
		/// </summary>
		[FxCommand(PaletteColor = 10)]
		public void Clear() {
			ConsoleTextCaption = string.Empty;
		}

		public event EventHandler ClearVisibleChanged {
			add {
				clearVisibleChanged += value;
			}
			remove {
				clearVisibleChanged -= value;
			}
		}

		/// <summary>
		/// The clear label mirrors this button's visibility.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public bool ClearVisible {
			get {
				return clearVisible;
			}
			set {
				if(clearVisible != value) {
					clearVisible = value;

					if(clearVisibleChanged != null) clearVisibleChanged(this, EventArgs.Empty);

					// Update text visible
					ClearTextVisible = clearVisible;
				}
			}
		}
		#endregion

		#region Clear Text
		[FxCommand(PaletteColor = 11)]
		public void ClearText() { }

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor ClearTextForeColor {
			get {
				return KnownColor.White;
			}
		}

		public event EventHandler ClearTextVisibleChanged {
			add {
				clearTextVisibleChanged += value;
			}
			remove {
				clearTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool ClearTextVisible {
			get {
				return clearTextVisible;
			}
			set {
				if(clearTextVisible != value) {
					clearTextVisible = value;

					if(clearTextVisibleChanged != null) clearTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion
		#endregion


		#region (Public) MoveDome
		#region Move Dome up 1
		#region FxPropertys & FxCommands
		/// <summary>
		/// Press-and-release handler: true starts moving up and false stops, both queued at speed
		/// 1. The slot keeps only the newest command, so a release within one timer tick replaces
		/// the start and only the stop is sent.
		/// </summary>
		[FxCommand(PaletteColor = 33)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvDomesPermission) }
			)]
		public void MoveDomeUp1(bool moveDome)
		{
			// The speed is set before sending because SendDomeAction copies currentSpeed into the
			// queued parameter.
			currentSpeed = 1;

			if (moveDome) {
				SendDomeAction(DomeActions.MoveUp);
			}
			else {
				SendDomeAction(DomeActions.StopUp);
			}
		}

		public event EventHandler MoveDomeUp1VisibleChanged {
			add {
				moveDomeUp1VisibleChanged += value;
			}
			remove {
				moveDomeUp1VisibleChanged -= value;
			}
		}

		/// <summary>
		/// Shown only by RefreshVisibleValues once a dome name is set, not from dome flags. The
		/// other seven move buttons follow the same rule.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public bool MoveDomeUp1Visible {
			get {
				return moveDomeUp1Visible;
			}
			set {
				if(moveDomeUp1Visible != value) {
					moveDomeUp1Visible = value;

					if(moveDomeUp1VisibleChanged != null) moveDomeUp1VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Move Dome up 2
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 32)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvDomesPermission) }
			)]
		public void MoveDomeUp2(bool moveDome)
		{
			// Fast variant: speed 4, within the 1 to 5 range that ChangeCursor produces.
			currentSpeed = 4;

			if (moveDome)
			{
				SendDomeAction(DomeActions.MoveUp);
			}
			else
			{
				SendDomeAction(DomeActions.StopUp);
			}
		}

		public event EventHandler MoveDomeUp2VisibleChanged {
			add {
				moveDomeUp2VisibleChanged += value;
			}
			remove {
				moveDomeUp2VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool MoveDomeUp2Visible {
			get {
				return moveDomeUp2Visible;
			}
			set {
				if(moveDomeUp2Visible != value) {
					moveDomeUp2Visible = value;

					if(moveDomeUp2VisibleChanged != null) moveDomeUp2VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Move Dome Down 1
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 37)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvDomesPermission) }
			)]
		public void MoveDomeDown1(bool moveDome)
		{
			// Slow downward movement at speed 1 while held, and a stop on release.
			currentSpeed = 1;

			if (moveDome)
			{
				SendDomeAction(DomeActions.MoveDown);
			}
			else
			{
				SendDomeAction(DomeActions.StopDown);
			}
		}

		public event EventHandler MoveDomeDown1VisibleChanged {
			add {
				moveDomeDown1VisibleChanged += value;
			}
			remove {
				moveDomeDown1VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool MoveDomeDown1Visible {
			get {
				return moveDomeDown1Visible;
			}
			set {
				if(moveDomeDown1Visible != value) {
					moveDomeDown1Visible = value;

					if(moveDomeDown1VisibleChanged != null) moveDomeDown1VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Move Dome Down 2
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 36)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvDomesPermission) }
			)]
		public void MoveDomeDown2(bool moveDome) {
			// Fast downward movement at speed 4 while held, and a stop on release.
			currentSpeed = 4;

			if(moveDome == true) {
				SendDomeAction(DomeActions.MoveDown);
			}
			else {
				SendDomeAction(DomeActions.StopDown);
			}
		}

		public event EventHandler MoveDomeDown2VisibleChanged {
			add {
				moveDomeDown2VisibleChanged += value;
			}
			remove {
				moveDomeDown2VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool MoveDomeDown2Visible {
			get {
				return moveDomeDown2Visible;
			}
			set {
				if(moveDomeDown2Visible != value) {
					moveDomeDown2Visible = value;

					if(moveDomeDown2VisibleChanged != null) moveDomeDown2VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#endregion

		#region Move Dome Left 1
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 35)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvDomesPermission) }
			)]
		public void MoveDomeLeft1(bool moveDome)
		{
			// Slow leftward movement at speed 1 while held, and a stop on release.
			currentSpeed = 1;

			if (moveDome)
			{
				SendDomeAction(DomeActions.MoveLeft);
			}
			else
			{
				SendDomeAction(DomeActions.StopLeft);
			}
		}

		public event EventHandler MoveDomeLeft1VisibleChanged {
			add {
				moveDomeLeft1VisibleChanged += value;
			}
			remove {
				moveDomeLeft1VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool MoveDomeLeft1Visible {
			get {
				return moveDomeLeft1Visible;
			}
			set {
				if(moveDomeLeft1Visible != value) {
					moveDomeLeft1Visible = value;

					if(moveDomeLeft1VisibleChanged != null) moveDomeLeft1VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Move Dome Left 2
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 34)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvDomesPermission) }
			)]
		public void MoveDomeLeft2(bool moveDome)
		{
			// Fast leftward movement at speed 4 while held, and a stop on release.
			currentSpeed = 4;

			if (moveDome)
			{
				SendDomeAction(DomeActions.MoveLeft);
			}
			else
			{
				SendDomeAction(DomeActions.StopLeft);
			}
		}

		public event EventHandler MoveDomeLeft2VisibleChanged {
			add {
				moveDomeLeft2VisibleChanged += value;
			}
			remove {
				moveDomeLeft2VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool MoveDomeLeft2Visible {
			get {
				return moveDomeLeft2Visible;
			}
			set {
				if(moveDomeLeft2Visible != value) {
					moveDomeLeft2Visible = value;

					if(moveDomeLeft2VisibleChanged != null) moveDomeLeft2VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Move Dome Right 1
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 39)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvDomesPermission) }
			)]
		public void MoveDomeRight1(bool moveDome) {
			// Slow rightward movement at speed 1 while held, and a stop on release.
			currentSpeed = 1;

			if(moveDome == true) {
				SendDomeAction(DomeActions.MoveRight);
			}
			else{
				SendDomeAction(DomeActions.StopRight);
			}
		}

		public event EventHandler MoveDomeRight1VisibleChanged {
			add {
				moveDomeRight1VisibleChanged += value;
			}
			remove {
				moveDomeRight1VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool MoveDomeRight1Visible {
			get {
				return moveDomeRight1Visible;
			}
			set {
				if(moveDomeRight1Visible != value) {
					moveDomeRight1Visible = value;

					if(moveDomeRight1VisibleChanged != null) moveDomeRight1VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Move Dome Right 2
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 38)]
		[FxAccessPermissions((FxAccessLevel.Add | FxAccessLevel.Modify | FxAccessLevel.Delete | FxAccessLevel.Execute),
			 new Type[] { typeof(SpvDomesPermission) }
			)]
		public void MoveDomeRight2(bool moveDome)
		{
			// Fast rightward movement at speed 4 while held, and a stop on release.
			currentSpeed = 4;
			
			if (moveDome == true)
			{
				SendDomeAction(DomeActions.MoveRight);
			}
			else
			{
				SendDomeAction(DomeActions.StopRight);
			}
		}

		public event EventHandler MoveDomeRight2VisibleChanged {
			add {
				moveDomeRight2VisibleChanged += value;
			}
			remove {
				moveDomeRight2VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool MoveDomeRight2Visible {
			get {
				return moveDomeRight2Visible;
			}
			set {
				if(moveDomeRight2Visible != value) {
					moveDomeRight2Visible = value;

					if(moveDomeRight2VisibleChanged != null) moveDomeRight2VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#endregion

		#region (Public) Presets
		#region Preset1
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 0)]
		public void Preset1() {
			// Keypad digit: appends "1" to the console, so "2" becomes "21". It is ignored once
			// five digits are present, and each accepted digit ends save mode.
			ConsoleTextCaption = ConsoleTextCaption + "1";
		}

		public event EventHandler Preset1VisibleChanged {
			add {
				preset1VisibleChanged += value;
			}
			remove {
				preset1VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset1Visible {
			get {
				return preset1Visible;
			}
			set {
				if(preset1Visible != value) {
					preset1Visible = value;

					if(preset1VisibleChanged != null) preset1VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Preset2
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 1)]
		public void Preset2() {
			// Appends "2", subject to the same five-character limit.
			ConsoleTextCaption = ConsoleTextCaption + "2";
		}

		public event EventHandler Preset2VisibleChanged {
			add {
				preset2VisibleChanged += value;
			}
			remove {
				preset2VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset2Visible {
			get {
				return preset2Visible;
			}
			set {
				if(preset2Visible != value) {
					preset2Visible = value;

					if(preset2VisibleChanged != null) preset2VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Preset3
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 2)]
		public void Preset3() {
			ConsoleTextCaption = ConsoleTextCaption + "3";
		}

		public event EventHandler Preset3VisibleChanged {
			add {
				preset3VisibleChanged += value;
			}
			remove {
				preset3VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset3Visible {
			get {
				return preset3Visible;
			}
			set {
				if(preset3Visible != value) {
					preset3Visible = value;

					if(preset3VisibleChanged != null) preset3VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Preset4
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 3)]
		public void Preset4() {
			ConsoleTextCaption = ConsoleTextCaption + "4";
		}

		public event EventHandler Preset4VisibleChanged {
			add {
				preset4VisibleChanged += value;
			}
			remove {
				preset4VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset4Visible {
			get {
				return preset4Visible;
			}
			set {
				if(preset4Visible != value) {
					preset4Visible = value;

					if(preset4VisibleChanged != null) preset4VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Preset5
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 4)]
		public void Preset5() {
			ConsoleTextCaption = ConsoleTextCaption + "5";
		}

		public event EventHandler Preset5VisibleChanged {
			add {
				preset5VisibleChanged += value;
			}
			remove {
				preset5VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset5Visible {
			get {
				return preset5Visible;
			}
			set {
				if(preset5Visible != value) {
					preset5Visible = value;

					if(preset5VisibleChanged != null) preset5VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Preset6
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 5)]
		public void Preset6() {
			ConsoleTextCaption = ConsoleTextCaption + "6";
		}

		public event EventHandler Preset6VisibleChanged {
			add {
				preset6VisibleChanged += value;
			}
			remove {
				preset6VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset6Visible {
			get {
				return preset6Visible;
			}
			set {
				if(preset6Visible != value) {
					preset6Visible = value;

					if(preset6VisibleChanged != null) preset6VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Preset7
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 6)]
		public void Preset7() {
			ConsoleTextCaption = ConsoleTextCaption + "7";
		}

		public event EventHandler Preset7VisibleChanged {
			add {
				preset7VisibleChanged += value;
			}
			remove {
				preset7VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset7Visible {
			get {
				return preset7Visible;
			}
			set {
				if(preset7Visible != value) {
					preset7Visible = value;

					if(preset7VisibleChanged != null) preset7VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Preset8
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 7)]
		public void Preset8() {
			ConsoleTextCaption = ConsoleTextCaption + "8";
		}

		public event EventHandler Preset8VisibleChanged {
			add {
				preset8VisibleChanged += value;
			}
			remove {
				preset8VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset8Visible {
			get {
				return preset8Visible;
			}
			set {
				if(preset8Visible != value) {
					preset8Visible = value;

					if(preset8VisibleChanged != null) preset8VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Preset9
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 8)]
		public void Preset9() {
			ConsoleTextCaption = ConsoleTextCaption + "9";
		}

		public event EventHandler Preset9VisibleChanged {
			add {
				preset9VisibleChanged += value;
			}
			remove {
				preset9VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset9Visible {
			get {
				return preset9Visible;
			}
			set {
				if(preset9Visible != value) {
					preset9Visible = value;

					if(preset9VisibleChanged != null) preset9VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion

		#region Preset0
		#region FxPropertys & FxCommands
		[FxCommand(PaletteColor = 9)]
		public void Preset0() {
			// Appends "0". The text keeps it as typed, and the parsed value is what SendDomeAction
			// sends.
			ConsoleTextCaption = ConsoleTextCaption + "0";
		}

		public event EventHandler Preset0VisibleChanged {
			add {
				preset0VisibleChanged += value;
			}
			remove {
				preset0VisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool Preset0Visible {
			get {
				return preset0Visible;
			}
			set {
				if(preset0Visible != value) {
					preset0Visible = value;

					if(preset0VisibleChanged != null) preset0VisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#endregion 
		#endregion

		#region (Public) DomeProtocolText
		public event EventHandler DomeProtocolTextCaptionChanged {
			add {
				domeProtocolTextCaptionChanged += value;
			}
			remove {
				domeProtocolTextCaptionChanged -= value;
			}
		}

		/// <summary>
		/// Mirrors DomeName; the DomeName setter writes it on every change, including a change to
		/// empty.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public string DomeProtocolTextCaption {
			get {
				return domeProtocolTextCaption;
			}
			set {
				if(domeProtocolTextCaption != value) {
					domeProtocolTextCaption = value;

					if(domeProtocolTextCaptionChanged != null) domeProtocolTextCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		
		#region (Public) DomeProtocolText
		[FxCommand(PaletteColor = 51)]
		public void DomeProtocolText() { }

		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor DomeProtocolTextForeColor {
			get {
				return KnownColor.White;
			}
		}

		public event EventHandler DomeProtocolTextVisibleChanged {
			add {
				domeProtocolTextVisibleChanged += value;
			}
			remove {
				domeProtocolTextVisibleChanged -= value;
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool DomeProtocolTextVisible {
			get {
				return domeProtocolTextVisible;
			}
			set {
				if(domeProtocolTextVisible != value) {
					domeProtocolTextVisible = value;

					if(domeProtocolTextVisibleChanged != null) domeProtocolTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region (Public) ConsoleText
		[FxCommand(PaletteColor = 52)]
		public void ConsoleText() { }

		public event EventHandler ConsoleTextVisibleChanged {
			add {
				consoleTextVisibleChanged += value;
			}
			remove {
				consoleTextVisibleChanged -= value;
			}
		}

		/// <summary>
		/// Switched on with the keypad once a dome name is set, and off by HideControl.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public bool ConsoleTextVisible {
			get {
				return consoleTextVisible;
			}
			set {
				if(consoleTextVisible != value) {
					consoleTextVisible = value;

					if(consoleTextVisibleChanged != null) consoleTextVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler ConsoleTextForeColorChanged {
			add {
				consoleTextForeColorChanged += value;
			}
			remove {
				consoleTextForeColorChanged -= value;
			}
		}

		/// <summary>
		/// Written only through BlnSaveButton within this class: red in save mode, black otherwise.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public KnownColor ConsoleTextForeColor {
			get {
				return consoleTextForeColor;
			}
			set {
				if(consoleTextForeColor != value) {
					consoleTextForeColor = value;

					if(consoleTextForeColorChanged != null) consoleTextForeColorChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler ConsoleTextCaptionChanged {
			add {
				consoleTextCaptionChanged += value;
			}
			remove {
				consoleTextCaptionChanged -= value;
			}
		}

		/// <summary>
		/// Keypad buffer. A change is accepted only if the value differs and has at most five
		/// characters; the value must be non-null because its Length is read. Each accepted change
		/// raises the event and ends save mode.
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public string ConsoleTextCaption {
			get {
				return consoleTextCaption;
			}
			set {
				if(
					consoleTextCaption != value &&
					value.Length <= maxNumbersInConsole
				) {
					consoleTextCaption = value;

					if(consoleTextCaptionChanged != null) consoleTextCaptionChanged(this, EventArgs.Empty);
					// Because save mode is reset here, any digit, a Clear with text present, or a
					// preset-mode button writing its number cancels a pending save.
					BlnSaveButton = false;
				}
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Returns the console as a number, or -1 when it is empty or null. -1 is also handed to
		/// the parser along with the text, and SendDomeAction treats -1 as no number.
		/// </summary>
		private Int32 ConvertConsoleTextCaption() {
			Int32 converted = -1;

			if(ConsoleTextCaption != String.Empty && ConsoleTextCaption != null) {
				converted = FxStringOperation.ConvertStringToInt(ConsoleTextCaption, -1);
			}

			return converted;
		}

		/// <summary>
		/// Default path: commands are queued for timer_Tick rather than sent immediately.
		/// </summary>
		private void SendDomeAction(DomeActions domeAction) {
			SendDomeAction(domeAction, true);
		}

		/// <summary>
		/// Decides whether an action goes out and with which parameter. Lens actions carry 0,
		/// movement and stop actions carry currentSpeed, and console actions carry the console
		/// number. In asynchronous mode the result replaces the single queued command; otherwise it
		/// is sent at once and the queue is emptied. Every action in the switch leaves save mode
		/// off.
		/// </summary>
		private void SendDomeAction(DomeActions domeAction, bool asyncRequest) {
			Int32 param = 0;

			// Determines if uses consoleText as param
			bool useConsole = false;
			// Determines if sends action
			bool isOk = true;
			switch(domeAction) {
				case DomeActions.ZoomIn:
				case DomeActions.ZoomOut:
				case DomeActions.IrisOpen:
				case DomeActions.IrisClose:
				case DomeActions.IrisAuto:
				case DomeActions.FocusNear:
				case DomeActions.FocusFar:
				case DomeActions.FocusAuto:
					BlnSaveButton = false;
					break;
				case DomeActions.SelectPreset:
				case DomeActions.Tour:
				case DomeActions.Camera:
				case DomeActions.Reset:
				case DomeActions.Tour180:
				case DomeActions.Monitor:
				case DomeActions.Function1:
				case DomeActions.Function2:
				case DomeActions.Function3:
				case DomeActions.Function4:
				case DomeActions.Function5:
				case DomeActions.Function6:
					// With save mode on, recall, tour, camera, reset, Tour180, monitor and
					// function actions are cancelled, not sent, and save mode ends. Preset and
					// Tour check the flag themselves first, so this mostly affects the other
					// buttons.
					if (BlnSaveButton)
					{
						isOk = false;
						BlnSaveButton = false;
					}
					else
					{
						useConsole = true;
					}
					break;
				// Save actions always take their number from the console.
				case DomeActions.SavePreset:
				case DomeActions.SaveTour:
					useConsole = true;
					BlnSaveButton = false;
					break;
				case DomeActions.MoveUp:
				case DomeActions.MoveDown:
				case DomeActions.MoveRight:
				case DomeActions.MoveLeft:
				case DomeActions.StopUp:
				case DomeActions.StopDown:
				case DomeActions.StopRight:
				case DomeActions.StopLeft:
					// Movement carries the speed the caller set just before, for example 4 from
					// MoveDomeLeft2 or 1 to 5 from ChangeCursor.
					param = currentSpeed;
					BlnSaveButton = false;
					break;
			}

			if(useConsole) {
				// An empty console yields -1.
				param = ConvertConsoleTextCaption();
			}

			// No param reading
			if(param == -1) {
				// preset & tour actions need a console param
				if (domeAction == DomeActions.Tour || domeAction == DomeActions.SelectPreset ||
					domeAction == DomeActions.SavePreset || domeAction == DomeActions.SaveTour) {
					// Tour, recall and both save actions need a number, so with -1 they are
					// dropped, and the console is left as it was.
					isOk = false;
				}
			}

			if(isOk) {
				// send dome action
				if(clientConnection != null) {
					// Camera, reset, Tour180, monitor and function actions pass with -1 and go out
					// as 0 after clamping. The four number-only actions with -1 never reach this
					// point, because the step above already blocked them.
					if(param != -1 ||
						!(domeAction == DomeActions.Tour ||
						  domeAction == DomeActions.SelectPreset ||
						  domeAction == DomeActions.SavePreset ||
						  domeAction == DomeActions.SaveTour
						  )) {
						if(asyncRequest) {
							// Queued: Math.Max turns -1 into 0, and a command still waiting from
							// earlier is overwritten rather than sent.
							lastParamToSend = Math.Max(0, param);
							lastCommandToSend = domeAction;
						}
						else {
							// Immediate send, used by StopLastMovement. The pending slot is
							// emptied first so that a queued move cannot follow the stop.
							lastCommandToSend = DomeActions.None;
							clientConnection.SendDomeAction(
								domeAction, Math.Max(0, param),
								selectedCamera);
						}
					}
				}

				// The console is emptied after each accepted console-driven action, even when no
				// connection is set.
				if(useConsole) {
					ConsoleTextCaption = "";
				}
			}
		}
		#endregion
		#endregion


		#region FrameHolder
		/// <summary>
		/// This property is used to capture event mouse stream
		/// </summary>
		[FxProperty(NoUI = true, NoDB = true)]
		public SpvVideoFrameHolder FrameHolder {
			get {
				return frameHolder;
			}
			// Moving to another holder unsubscribes from the old one first, so mouse events from a
			// replaced video view no longer steer the dome.
			set {
				if(frameHolder != value) {
					// Destroy last subscription
					if(frameHolder != null) {
						frameHolder.CaptureMouseMoved -= new MouseEventHandler(frameHolder_CaptureMouseMoved);
						frameHolder.MouseWheelChanged -= new MouseEventHandler(frameHolder_MouseWheelChanged);
					}
					frameHolder = value;
					// Subscribe to events
					if(frameHolder != null) {
						frameHolder.CaptureMouseMoved += new MouseEventHandler(frameHolder_CaptureMouseMoved);
						frameHolder.MouseWheelChanged += new MouseEventHandler(frameHolder_MouseWheelChanged);
					}
				}
			}
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public Size Resolution {
			// Write-only; GetVector reads the stored size. Assign it whenever the displayed frame
			// size changes, so pointer positions map onto the right -1 to 1 range.
			set {
				if(resolution != value) {
					resolution = value;
				}
			}
		}

		/// <summary>
		/// Changes dome cursor & protocol command
		/// </summary>
		private void ChangeCursor(Cursor cursor, Point mousePosition) {
			// Entering the dead zone while moving stops the current movement once and sets the
			// speed to 0. Later positions inside the zone fall to the last branch.
			if(cursor == Cursors.NoMove2D && lastCursor != Cursors.NoMove2D) {
				StopLastMovement();
				lastCursor = Cursors.NoMove2D;
				currentSpeed = 0;

			}
			else if(lastCursor != Cursors.NoMove2D || cursor != Cursors.NoMove2D) {
				// Reached only when the new cursor is a pan cursor, because a dead-zone cursor
				// always takes one of the other two branches.
				lastCursor = cursor;
				float vx, vy;
				vx = vy = 0;
				GetVector(ref vx, ref vy, mousePosition);

				// Llegeix per a pan doble.
				int iSpeedH = (int)Math.Max(1, (Math.Abs(vx) * maxSpeed));
				// Speeds scale with the distance from center on each axis. vx = 0.75 gives 0.75 *
				// 5 = 3.75, truncated to 3; values below 1 are raised to 1, and the frame edge
				// gives 5.
				int iSpeedV = (int)Math.Max(1, (Math.Abs(vy) * maxSpeed));

				// A diagonal cursor resolves to the axis with the larger component. PanNE with vx
				// 0.6 and vy -0.4 moves right; with vx 0.5 and vy -0.5 neither test holds, so the
				// last branch stops any movement. For PanSE both components are non-negative, so
				// comparing vx with vy directly amounts to comparing their magnitudes.
				if(lastCursor == Cursors.PanEast
                    || (lastCursor == Cursors.PanNE && Math.Abs(vx) > Math.Abs(vy))
                    || (lastCursor == Cursors.PanSE && vx > vy)
					) {

					// A move is resent only when its direction or speed differs from what
					// timer_Tick last sent, so mouse jitter at the same speed adds no traffic.
					if(lastMovementCommandSended != DomeActions.MoveRight
						|| iSpeedH != lastMovementParamSended) {
						if(lastMovementCommandSended != DomeActions.MoveRight) {
							// Changing direction sends the stop for the old direction
							// synchronously before the new move is queued.
							StopLastMovement();
						}
						currentSpeed = (int)iSpeedH;
						SendDomeAction(DomeActions.MoveRight);
					}

				}
				else if(lastCursor == Cursors.PanWest
                        || (lastCursor == Cursors.PanNW && Math.Abs(vx) > Math.Abs(vy))
                        || (lastCursor == Cursors.PanSW && Math.Abs(vx) > Math.Abs(vy))
					) {

					if(lastMovementCommandSended != DomeActions.MoveLeft
						|| iSpeedH != lastMovementParamSended) {
						if(lastMovementCommandSended != DomeActions.MoveLeft) {
							StopLastMovement();
						}
						currentSpeed = (int)iSpeedH;
						SendDomeAction(DomeActions.MoveLeft);
					}

				}
				else if(lastCursor == Cursors.PanNorth
                    || (lastCursor == Cursors.PanNW && Math.Abs(vx) < Math.Abs(vy))
                    || (lastCursor == Cursors.PanNE && Math.Abs(vx) < Math.Abs(vy))
					) {

					if(lastMovementCommandSended != DomeActions.MoveUp
						|| iSpeedV != lastMovementParamSended) {
						if(lastMovementCommandSended != DomeActions.MoveUp) {
							StopLastMovement();
						}
						currentSpeed = (int)iSpeedV;
						SendDomeAction(DomeActions.MoveUp);
					}
				}

				else if(lastCursor == Cursors.PanSouth
                        || (lastCursor == Cursors.PanSW && Math.Abs(vx) < Math.Abs(vy))
                        || (lastCursor == Cursors.PanSE && vx < vy)
						) {

					if(lastMovementCommandSended != DomeActions.MoveDown
						|| iSpeedV != lastMovementParamSended) {
						if(lastMovementCommandSended != DomeActions.MoveDown) {
							StopLastMovement();
						}
						currentSpeed = (int)iSpeedV;
						SendDomeAction(DomeActions.MoveDown);
					}

				}
				else if(lastMovementCommandSended != DomeActions.None) {
					// Nothing matched, as on a diagonal with equal components, so whatever was
					// moving is stopped.
					StopLastMovement();
				}

				// The frame holder shows the sector's pan cursor, and lastCursor keeps it for the
				// next call's comparisons.
				frameHolder.Cursor = lastCursor;
			}
			else {
				// Pointer still inside the dead zone after the movement has already been stopped.
				frameHolder.Cursor = Cursors.NoMove2D;
			}
		}

		/// <summary>
		/// Sends the stop that matches the last sent move, at that move's speed, bypassing the
		/// queue. With no move recorded nothing is sent, but the queued command is still discarded,
		/// so a move that never reached timer_Tick is cancelled.
		/// </summary>
		private void StopLastMovement() {
			// currentSpeed is overwritten here, which is why ChangeCursor sets it again after a
			// stop.
			currentSpeed = lastMovementParamSended;
			switch(lastMovementCommandSended) {
				case DomeActions.MoveUp:
					SendDomeAction(DomeActions.StopUp, false);
					break;
				case DomeActions.MoveLeft:
					SendDomeAction(DomeActions.StopLeft, false);
					break;
				case DomeActions.MoveDown:
					SendDomeAction(DomeActions.StopDown, false);
					break;
				case DomeActions.MoveRight:
					SendDomeAction(DomeActions.StopRight, false);
					break;
			}
			lastMovementCommandSended = DomeActions.None;
			lastCommandToSend = DomeActions.None;
		}

		/// <summary>
		/// Maps pixels to -1..1 with 0 at the center. Screen y grows downward, so a positive vy
		/// means below center. For a 640x480 frame, (480, 120) gives vx = (960 - 640) / 640 = 0.5
		/// and vy = (240 - 480) / 480 = -0.5.
		/// </summary>
		private void GetVector(ref float vx, ref float vy, Point mousePosition) {
			vx = (float)((2f * mousePosition.X) - resolution.Width) / resolution.Width;
			vy = (float)((2f * mousePosition.Y) - resolution.Height) / resolution.Height;
		}

		/// <summary>
		/// Classifies a pointer position as the dead zone or one of eight compass sectors.
		/// Continuing the GetVector example, (0.5, -0.5) lies outside the 0.2 circle, its ratio 1
		/// falls between the two tangents, and vx &gt;= 0 with vy &lt; 0 gives PanNE.
		/// </summary>
		private Cursor GetDomeCursor(Point mousePosition) {
			Cursor cursor = Cursors.NoMove2D;
			// Position (0,0) is treated as no pointer: the holder gets the default cursor, and the
			// caller receives the dead-zone cursor.
			if(mousePosition == Point.Empty) {
				frameHolder.Cursor = Cursors.Default;
			}
			else {
				float vx, vy;
				vx = vy = 0;
				GetVector(ref vx, ref vy, mousePosition);

				// Circle in the middle (Z+ & Z-)
				if( (vx * vx) + (vy * vy) <= DomeAreaThreshold * DomeAreaThreshold) {
					cursor = Cursors.NoMove2D;
				}
				else {
					// Other domain
					float tan = 0;
					try {
						// When vx is 0 here, the float division gives positive infinity, which
						// falls into the north or south branch. Both components cannot be 0 here,
						// because that point is inside the dead zone.
						tan = Math.Abs(vy) / Math.Abs(vx);
					}
					catch(Exception) {
						tan = 2.72f;
					}
					// Ratios below TAN_30 are east or west, chosen by the sign of vx.
					if(tan < TAN_30) {
						// East & West
						if(vx > 0) {
							// East
							cursor = Cursors.PanEast;
						}
						else {
							// West
							cursor = Cursors.PanWest;
						}
					}
					else if(tan >= TAN_30 && tan <= TAN_60) {
						// Diagonal band; zero components count as east and as south.
						if(vx >= 0) {
							if(vy >= 0) {
								// SE
								cursor = Cursors.PanSE;
							}
							else {
								// NE
								cursor = Cursors.PanNE;
							}
						}
						else {
							if(vy >= 0) {
								// SW
								cursor = Cursors.PanSW;
							}
							else {
								// NW
								cursor = Cursors.PanNW;
							}
						}
					}
					else if(tan > TAN_60) {
						// Steep band: a positive vy is below center, hence south.
						if(vy > 0) {
							// South
							cursor = Cursors.PanSouth;
						}
						else {
							// North
							cursor = Cursors.PanNorth;
						}
					}
				}
			}

			return cursor;
		}
		#endregion


		#region Events
		/// <summary>
		/// Each captured mouse move classifies the position and updates the cursor and the
		/// movement. It runs for every event, so the resend checks in ChangeCursor keep traffic
		/// down.
		/// </summary>
		private void frameHolder_CaptureMouseMoved(object sender, MouseEventArgs e) {
			Point mousePosition = new Point(e.X, e.Y);
			Cursor cursor = GetDomeCursor(mousePosition);
			ChangeCursor(cursor, mousePosition);
		}

		private void frameHolder_MouseWheelChanged(object sender, MouseEventArgs e) {
			// Any non-positive delta, including 0, zooms out. Each notch queues a zoom action, and
			// later notches replace earlier ones not yet sent.
			if(e.Delta > 0) {
				SendDomeAction(DomeActions.ZoomIn);
			}
			else {
				SendDomeAction(DomeActions.ZoomOut);
			}
		}

		/// <summary>
		/// Drains the one-slot queue. If a command waits and no send is in flight, it takes the
		/// command, empties the slot, records it as the last movement when it is a move, and starts
		/// the asynchronous send. isSendingCommand stays set until SendDomeActionEnded, so at most
		/// one request is outstanding.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e) {
			if(lastCommandToSend != DomeActions.None && !isSendingCommand) {
				// Send dome command
				isSendingCommand = true;
				DomeActions toSend = lastCommandToSend;
				Int32 param = lastParamToSend;
				lastCommandToSend = DomeActions.None;

				try {
					// Store last movement
					if(
						toSend == DomeActions.MoveUp ||
						toSend == DomeActions.MoveDown ||
						toSend == DomeActions.MoveLeft ||
						toSend == DomeActions.MoveRight
						 ) {
						// Recorded before sending, so ChangeCursor and StopLastMovement know what
						// the dome was last told even if the send later fails.
						lastMovementCommandSended = toSend;
						lastMovementParamSended = param;
					}

					// Send
					clientConnection.BeginSendDomeAction(toSend, param, selectedCamera, new
						AsyncCallback(SendDomeActionEnded), null);
				}
				catch(Exception) {
					// If starting the send throws, for example with no connection, the flag is
					// cleared so that later ticks can send. The command already taken is not
					// retried.
					isSendingCommand = false;
				}
			}
		}

		/// <summary>
		/// Completes a send on the framework thread, re-posting itself when called elsewhere, and
		/// clears isSendingCommand on both success and failure. If the flag stayed set, timer_Tick
		/// would never send again.
		/// </summary>
		private void SendDomeActionEnded(IAsyncResult result) {
			if(!((FxClient)FxFramework.Client).IsFxThread) {
				((FxClient)FxFramework.Client).BeginInvoke(
					new AsyncCallback(SendDomeActionEnded),
					new Object[] { result });
			}
			else {
				try {
					clientConnection.EndSendDomeAction(result);
					
					isSendingCommand = false;
				}
				catch(Exception) {
					isSendingCommand = false;
				}
			}
		}
		#endregion

		#region Presets
		/// <summary>
		/// Completion for the preset-names request, moved to the framework thread like the other
		/// callbacks. Only the newest request's list is stored, and the captions are then refreshed
		/// if presets mode is on. Nothing happens once the connection has been cleared.
		/// </summary>
		private void GetPresetsNamesEnded(IAsyncResult result) {
			if(clientConnection != null) {
				if(!((FxClient)FxFramework.Client).IsFxThread) {
					((FxClient)FxFramework.Client).BeginInvoke(
						new AsyncCallback(GetPresetsNamesEnded),
						new Object[] { result });
				}
				else {
					try {
						ArrayList presets = clientConnection.EndGetPresetsNames(result);
						if(result.IsCompleted &&
							domePresetsAsyncOperation == result) {
							this.presets = presets;
							ActualizePresetsNames();
						}
					}
					catch(Exception e) {
						// On units that failed the version check, the message adds the
						// not-supported text, built from two localized strings joined by a line
						// break.
						if (!versionIsOk)
						{
							string part = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorGetPresetsNamesInfo");
							string part2 = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxErrorNotSupportedInVersion");
							FxFramework.Client.ApplicationMessages.ShowMessageBox(
								part + Environment.NewLine + part2,
								e.InnerException,
								"!strMessageBoxTitleError",
								MessageBoxIcon.Error);
							return;
						}

						FxFramework.Client.ApplicationMessages.ShowMessageBox(
							"!strMessageBoxErrorGetPresetsNamesInfo",
							e.InnerException,
							"!strMessageBoxTitleError",
							MessageBoxIcon.Error);
					}
				}
			}
		}

		/// <summary>
		/// In presets mode, fills the Tour, Camera, Reset, Tour180 and Monitor captions from the
		/// first five names in the selected camera's entry; these match the preset numbers 1 to 5
		/// those buttons recall. A null name becomes empty. With no camera, no list or no matching
		/// entry, all five are blanked. Outside presets mode it does nothing.
		/// </summary>
		private void ActualizePresetsNames() {
			if(PresetState > 0) {
				bool empty = false;

				if(selectedCamera != null) {
					if(presets != null) {
						// obtain current SpvPresetsName
						SpvPresetsNames currentPresets = null;
						foreach(SpvPresetsNames p in presets) {
							// The first entry whose camera equals the selected reference wins;
							// entries without a camera are skipped.
							if(p.Camera != null && p.Camera.Equals(selectedCamera)) {
								currentPresets = p;
								break;
							}
						}

						// Actualize presets names
						if(currentPresets != null) {
							// Names must hold at least five elements, one per button, in recall
							// order 1 to 5.
							TourCaption = TourTextCaption = currentPresets.Names[0] != null ?
								currentPresets.Names[0] : String.Empty;
							CameraCaption = CameraTextCaption = currentPresets.Names[1] != null ?
								currentPresets.Names[1] : String.Empty;
							ResetCaption = ResetTextCaption = currentPresets.Names[2] != null ?
								currentPresets.Names[2] : String.Empty;
							Tour180Caption = Tour180TextCaption = currentPresets.Names[3] != null ?
								currentPresets.Names[3] : String.Empty;
							MonitorCaption = MonitorTextCaption = currentPresets.Names[4] != null ?
								currentPresets.Names[4] : String.Empty;
						}
						else {
							empty = true;
						}
					}
					else {
						empty = true;
					}
				}
				else {
					empty = true;
				}

				// Actualize empty presets names
				if(empty) {
					TourCaption = TourTextCaption = CameraCaption = CameraTextCaption =
						ResetCaption = ResetTextCaption = Tour180Caption = Tour180TextCaption =
						MonitorCaption = MonitorTextCaption = "";
				}
			}
		}
		#endregion
    }
}
