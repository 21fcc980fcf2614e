/*
 * Drives the command bar of a live video panel: a full-screen toggle, 1x1 to 4x4 grid layouts, a
 * low/high resolution toggle for single view, and local recording of one attached stream. A layout
 * command goes through GridNxN. It resizes LiveVideoGrid, reads each cell's camera or tour
 * assignment from the per-security-group virtual unit record, and starts asynchronous stream
 * requests. Camera results come back through GetLiveVideoStreamEnded, and tour results go to the
 * externally supplied CallbackGetVideoStream. That record is loaded lazily and turned into an edit
 * clone before any change. It is written back by ActualizeVirtualUnitSecurityGroup or
 * CreateDefaultQuads. Most state properties raise their paired event only when the value actually
 * changes.
 */
namespace CymeNix.Supervisor.UI
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Drawing;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;

	using CymeNix.Framework;
	using CymeNix.Supervisor;
	using CymeNix.Supervisor.Objects;
	using CymeNix.Supervisor.Security;
	using CymeNix.Supervisor.Video;
	using CymeNix.Supervisor.Events;
	using CymeNix.Supervisor.Tour;


	/// <summary>
	/// Summary description for SpvVideoMiscLiveControls.
	/// </summary>
	[FxClass(Viewers = FxClassViewers.ViewerNone, CommandImageSpacingWidth = 36, CommandImageSpacingHeight = 31, CommandImageWidth = 30, CommandImageHeight = 29, Translate = false)]
	public class SpvVideoMiscLiveControls : FxObject
	{
		/// <summary>
		/// Callback handed to tour.BeginGetVideoStream for cells assigned to a tour; GridNxN and
		/// VideoResolution skip tour cells while it is null.
		/// </summary>
		private AsyncCallback callbackGetVideoStream;
		private FxReference unit;
		private SpvLiveVideoGrid liveVideoGrid;
		private SpvClientConnection clientConnection;
		/// <summary>
		/// The single stream that local recording and LocalRecordingEnabled follow; it is separate
		/// from the streams held by the grid cells.
		/// </summary>
		private ISpvVideoStream videoStream;

		// Full screen
		private int fullScreenState;
		private string fullScreenCaption = "!strMethodSpvVideoToFullScreenCaption";
		private bool fullScreenEnabled = true;

		// Grids
		private SpvVirtualUnitSecurityGroup virtualUnitSecurityGroup;
		/// <summary>
		/// Set true at each grid rebuild and cleared by the first null stream result, so one
		/// rebuild shows at most one "cannot get quads" message; VideoResolution clears it before
		/// its own request so that request warns about nothing.
		/// </summary>
		private bool canDoWarning;
		private SpvCameraChangedEventHandler videoStreamQuadChanged;
		private EventHandler grid1x1StateChanged;
		private EventHandler grid2x2StateChanged;
		private EventHandler grid3x3StateChanged;
		private EventHandler grid4x4StateChanged;
		/// <summary>
		/// The four grid states work as radio flags: GridNxN sets exactly one to 1 for
		/// Grid1x1..Grid4x4, and all of them to 0 for Grid0x0. The panel starts with 1x1 marked.
		/// </summary>
		private int grid1x1State = 1;
		private int grid2x2State;
		private int grid3x3State;
		private int grid4x4State;
		/// <summary>
		/// 1 means low resolution for single view; the setter mirrors it into the record's
		/// MinResolution.
		/// </summary>
		private int videoResolutionState;
		private EventHandler videoResolutionStateChanged;
		private EventHandler videoResolutionCaptionChanged;
		private EventHandler videoResolutionEnabledChanged;
		private EventHandler videoResolutionVisibleChanged;
		private string videoResolutionCaption = "!strMethodSpvVideoMiscLiveControlsChangeToLowResolutionCaption";
		private bool videoResolutionEnabled = true;
		private bool videoResolutionVisible = true;

		// Local recording
		private CancelEventHandler beforeDoStopRecordByUser;
		/// <summary>
		/// Set by DoRecord and cleared by DoStopRecord; the VideoStream setter reads it to carry a
		/// recording over to a replacement stream.
		/// </summary>
		internal bool isRecording;
		private SpvLocalRecordingEvent localRecordingEvent;
		/// <summary>
		/// True while DoRecord is reporting a failed start; while it is set, nested DoRecord calls
		/// return at once.
		/// </summary>
		private bool showingErrorMessage;
		/// <summary>
		/// Set once a permission-denied message has been shown; while true, LocalRecordingEnabled
		/// returns false. The LocalRecording command and any ClientConnection change reset it.
		/// </summary>
		private bool doPermissionMessage;
		private EventHandler localRecordingEnabledChanged;
		private EventHandler localRecordingStateChanged;
		private int localRecordingState;

		public SpvVideoMiscLiveControls()
		{
		}

		#region Inicio

		[FxProperty(NoUI = true, NoDB = true)]
		public AsyncCallback CallbackGetVideoStream {
			get { return callbackGetVideoStream; }
			set { callbackGetVideoStream = value; }
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public FxReference Unit {
			get { return unit; }
			set { if (unit != value) unit = value; }
		}

		[FxProperty(NoUI = true)]
		public SpvLiveVideoGrid LiveVideoGrid {
			get { return liveVideoGrid; }
			set { if (liveVideoGrid != value) liveVideoGrid = value; }
		}

		[FxProperty(NoUI = true)]
		public SpvClientConnection ClientConnection {
			get { return clientConnection; }
			set {
				// Changing the connection resets the permission flag and drops the cached security
				// group record, so the next access reloads it for the new connection.
				if (clientConnection != value)
				{
					doPermissionMessage = false;

					// Pending edits to the record are flushed only when a connection is replaced
					// by null; when one connection is swapped for another, the record is dropped
					// below without being written.
					if (clientConnection != null && value == null)
						ActualizeVirtualUnitSecurityGroup();

					virtualUnitSecurityGroup = null;
					clientConnection = value;
				}
			}
		}

		[FxProperty(NoDB = true, NoUI = true)]
		public ISpvVideoStream VideoStream {
			get { return videoStream; }
			set {
				if (videoStream != value)
				{
					// Captured before DoStopRecord clears isRecording, so the new stream can start
					// a fresh recording after the old one is stopped.
					bool recordCached = isRecording;

					if (videoStream != null)
					{
						// The old stream's recording is stopped and its handlers are removed
						// before the field changes. For the new stream, DoRecord runs before its
						// handlers are attached and checks LocalRecordingEnabled against the new
						// stream's features.
						if (recordCached)
							DoStopRecord();
						videoStream.NewFrame -= new SpvNewFrameEventHandler(videoStream_NewFrame);
						videoStream.VideoStreamChanged -= new EventHandler(videoStream_VideoStreamChanged);
						videoStream.VideoStreamFeaturesChanged -= new EventHandler(videoStream_VideoStreamFeaturesChanged);
					}

					videoStream = value; 

					if (videoStream != null)
					{
						if (recordCached)
							DoRecord();
						videoStream.NewFrame += new SpvNewFrameEventHandler(videoStream_NewFrame);
						videoStream.VideoStreamChanged += new EventHandler(videoStream_VideoStreamChanged);
						videoStream.VideoStreamFeaturesChanged += new EventHandler(videoStream_VideoStreamFeaturesChanged);
					}
				}

				// Runs even when the same stream is assigned again, so listeners re-read the
				// enabled state.
				RefreshEnabledValues();
			}
		}

		private void videoStream_VideoStreamChanged(object sender, EventArgs e)
		{
			RefreshEnabledValues();
		}

		private void videoStream_VideoStreamFeaturesChanged(object sender, EventArgs e)
		{
			RefreshEnabledValues();
		}

		/// <summary>
		/// Called for every frame; because RefreshEnabledValues always raises
		/// LocalRecordingEnabledChanged, listeners are notified once per frame while a stream is
		/// attached.
		/// </summary>
		private void videoStream_NewFrame(object sender, SpvNewFrameEventArgs args)
		{
			RefreshEnabledValues();
		}

		/// <summary>
		/// The value assigned to LocalRecordingEnabled is ignored by its setter; the assignment
		/// exists only to raise LocalRecordingEnabledChanged so listeners re-read the computed
		/// getter. Nothing is raised when there is no stream.
		/// </summary>
		private void RefreshEnabledValues()
		{
			if (VideoStream != null)
			{
				if ((VideoStream.Features & SpvVideoStreamFeatures.CanRecordLiveVideoLocally) == SpvVideoStreamFeatures.CanRecordLiveVideoLocally ||
					(VideoStream.Features & SpvVideoStreamFeatures.CanRecordRecordedVideoLocally) == SpvVideoStreamFeatures.CanRecordRecordedVideoLocally)
					LocalRecordingEnabled = true;
				else
					LocalRecordingEnabled = false;
			}
		}
		#endregion

		#region Full Screen Stuff

		[FxCommand(ImageRow = 0)]
		public void FullScreen()
		{
			// Any non-zero state counts as full screen and is toggled back to 0.
			FullScreenState = (FullScreenState == 0) ? 1 : 0;
		}

		/// <summary>
		/// Runs ChangeToFullScreen on another thread through the delegate, which then marshals back
		/// to the framework thread. The result is always full screen (state 1), never a toggle, so
		/// it can be called from any thread.
		/// </summary>
		public void BeginChangeToFullScreen()
		{
			ChangeToFullScreenDelegate del = new ChangeToFullScreenDelegate(ChangeToFullScreen);
			del.BeginInvoke(null, null);
		}

		private void ChangeToFullScreen()
		{
			if (!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new ChangeToFullScreenDelegate(ChangeToFullScreen), null);
				return;
			}
			FullScreenState = 1;
		}

		public int FullScreenState
		{
			get { return fullScreenState; }
			set
			{
				// FullScreenStateChanged fires before the caption is switched, so its handlers
				// still see the old caption.
				if (fullScreenState != value)
				{
					fullScreenState = value;

					if (FullScreenStateChanged != null)
						FullScreenStateChanged(this, EventArgs.Empty);

					if (fullScreenState == 0)
						FullScreenCaption = "!strMethodSpvVideoToFullScreenCaption";
					else
						FullScreenCaption = "!strMethodSpvVideoToNormalScreenCaption";
				}
			}
		}
		public event EventHandler FullScreenStateChanged;


		public string FullScreenCaption
		{
			get { return fullScreenCaption; }
			set {
				if (fullScreenCaption != value)
				{
					fullScreenCaption = value;

					if (FullScreenCaptionChanged != null)
						FullScreenCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler FullScreenCaptionChanged;


		public bool FullScreenEnabled
		{
			get { return fullScreenEnabled; }
			set
			{
				if (fullScreenEnabled != value)
				{
					fullScreenEnabled = value;

					if (FullScreenEnabledChanged != null)
						FullScreenEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler FullScreenEnabledChanged;
		#endregion

		#region Grids
		/// <summary>
		/// Applies the layout stored in the record's SelectedQuad, loading the record first if
		/// needed.
		/// </summary>
		public void SetSelectedGrid()
		{
			GridNxN(VirtualUnitSecurityGroup.SelectedQuad);
		}

		/// <summary>
		/// First updates the radio flags, the resolution toggle and the grid's border and separator
		/// for the chosen layout. It rebuilds cells and requests streams only when the cell array
		/// is missing or has the wrong size. Selecting the layout already shown, at the matching
		/// size, does not re-request any stream.
		/// </summary>
		private void GridNxN(SpvQuadsValue dimension)
		{
			Grid1x1State = (dimension == SpvQuadsValue.Grid1x1) ? 1 : 0;
			Grid2x2State = (dimension == SpvQuadsValue.Grid2x2) ? 1 : 0;
			Grid3x3State = (dimension == SpvQuadsValue.Grid3x3) ? 1 : 0;
			Grid4x4State = (dimension == SpvQuadsValue.Grid4x4) ? 1 : 0;

			// The resolution toggle is offered only in single view.
			VideoResolutionEnabled = (dimension == SpvQuadsValue.Grid1x1);

			if (LiveVideoGrid != null)
			{
				switch(dimension)
				{
					case SpvQuadsValue.Grid1x1:
						LiveVideoGrid.BorderSelection = 0; 
						LiveVideoGrid.SeparatorCellsWidth = 19;
						break;
					case SpvQuadsValue.Grid2x2:
						LiveVideoGrid.BorderSelection = 2;
						LiveVideoGrid.SeparatorCellsWidth = 7;
						break;
					case SpvQuadsValue.Grid3x3:
						LiveVideoGrid.BorderSelection = 2;
						LiveVideoGrid.SeparatorCellsWidth = 5;
						break;
					case SpvQuadsValue.Grid4x4:
						LiveVideoGrid.BorderSelection = 2;
						LiveVideoGrid.SeparatorCellsWidth = 2;
						break;
				}
			}

			// Unknown layouts and Grid0x0 give 0 by 0, which empties the grid when it is rebuilt.
			int width = GetQuadWidth(dimension);
			int height = GetQuadHeight(dimension);

			SpvVirtualUnit unit = (SpvVirtualUnit) Unit.GetObject();
			FxCollection cameras = unit.GetCameras();

			// Since && binds tighter than ||, a size mismatch forces a rebuild even when the unit
			// has no cameras, while a missing array is built only when cameras exist. Example: a
			// 2x2 array with 3x3 chosen gives 2 != 3, so the grid is rebuilt.
			if (cameras.HaveObjects() && LiveVideoGrid.Items == null || ((LiveVideoGrid.Items != null) && (LiveVideoGrid.Items.GetLength(0) != width || LiveVideoGrid.Items.GetLength(1) != height)))
			{
				// SelectedQuad and MinResolution are written only on an edit clone, never on the
				// cached record.
				if (!VirtualUnitSecurityGroup.IsEditClone)
					virtualUnitSecurityGroup = (SpvVirtualUnitSecurityGroup) VirtualUnitSecurityGroup.GetEditClone();

				virtualUnitSecurityGroup.SelectedQuad = dimension;

				// Only single view restores the saved low-resolution choice. Every other layout
				// forces state 0, and through the setter that also writes MinResolution = false
				// into the record.
				VideoResolutionState = (dimension == SpvQuadsValue.Grid1x1) ? ((virtualUnitSecurityGroup.MinResolution) ? 1 : 0) : 0;

				// The handlers are detached from the old cells before RedimGrid. The loop below
				// reattaches one handler per new cell, so reused cells do not end up with
				// duplicate subscriptions.
				if (LiveVideoGrid.Items != null)
				{
					for (int y = 0; y < LiveVideoGrid.Items.GetLength(1); y++)
						for (int x = 0; x < LiveVideoGrid.Items.GetLength(0); x++)
						{
							SpvVideoFrameHolder holder = (SpvVideoFrameHolder) liveVideoGrid.Items[x, y];

							if (holder != null)
								holder.ObjectByDropChanged -= new SpvObjectByDropChangedEventHandler(videoFrameHolder_ObjectByDropChanged);
						}
				}

				liveVideoGrid.Dimension = dimension;

				liveVideoGrid.RedimGrid(width, height, typeof(SpvVideoFrameHolder), LiveVideoGrid.Items != null);

				this.canDoWarning = true;

				// Each new cell is emptied and subscribed to drops before its assignment is looked
				// up.
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
					{
						SpvVideoFrameHolder holder = (SpvVideoFrameHolder) liveVideoGrid.Items[x, y];
						holder.VideoStream = null;
						holder.ObjectByDropChanged += new SpvObjectByDropChangedEventHandler(videoFrameHolder_ObjectByDropChanged);

						// Row-major index of the cell. Example: in 3x3, cell x=2, y=1 gives 1*3+2
						// = 5. Single view always uses index 0.
						int quadPosition = (dimension == SpvQuadsValue.Grid1x1) ? 0 : y * width + x;

						bool wasDefaultValue = false;
						// The code treats wasDefaultValue true as a tour entry and false as a
						// camera entry, matching the third argument UpdateCamera passes to
						// SetQuadValue.
						FxReference quadValue = VirtualUnitSecurityGroup.GetQuadValue(dimension, quadPosition, ref wasDefaultValue);

						// When a cell of a multi-cell layout is unassigned but the unit has a
						// camera for that index, defaults are regenerated for every layout.
						// Passing through Grid0x0 forces a size mismatch, so the second call
						// rebuilds fully, and return ends this pass. Example: 2x2 with 3 cameras
						// and index 2 empty gets camera 2.
						if (quadValue == null && !wasDefaultValue && dimension != SpvQuadsValue.Grid0x0 && dimension != SpvQuadsValue.Grid1x1 && cameras.Objects.Count > quadPosition)
						{
							virtualUnitSecurityGroup = CreateDefaultQuads(cameras.Objects, true);

							GridNxN(SpvQuadsValue.Grid0x0);
							GridNxN(dimension);
							return;
						}

						if (quadValue != null)
						{
							if (!wasDefaultValue)
							{
								SpvCamera camera = (SpvCamera) quadValue.GetFullObject();
								// The request carries the cell as a Point, which
								// GetLiveVideoStreamEnded uses to place the stream.
								if (camera != null && cameras.Objects.Contains(camera))
									{
										try
										{
											clientConnection.BeginGetLiveVideoStream(camera, new AsyncCallback(GetLiveVideoStreamEnded), new Point(x, y));
										}
										catch(Exception e)
										{
											// A request that fails to start is reported, but the
											// loop continues with the remaining cells.
											FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxAnyCameraEmpty", e.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
										}
									}
								else if (camera != null)
								{
									// A camera that is assigned but no longer belongs to the unit
									// triggers the same regenerate-and-rebuild path as an empty
									// cell.
									virtualUnitSecurityGroup = CreateDefaultQuads(cameras.Objects, true);

									GridNxN(SpvQuadsValue.Grid0x0);
									GridNxN(dimension);
									return;
								}
							}
							else
							{
								// When Unit is a unit group, the tour's steps are replaced with
								// the group's steps on an edit clone. DiscardChanges is then
								// called on that clone before it requests the stream.
								SpvTour tour = (SpvTour) quadValue.GetFullObject();
								if (tour != null && callbackGetVideoStream != null)
								{
									SpvUnitGroup group = Unit.GetFullObject() as SpvUnitGroup;
									if (group != null)
									{
										tour = (SpvTour) tour.GetEditClone();
										tour.TourSteps = group.GetTourSteps();
										tour.DiscardChanges();
									}
									
									try
									{
										tour.BeginGetVideoStream(callbackGetVideoStream, new SpvGetVideoStreamInfo(new Point(Math.Max(0, x), Math.Max(0, y)), tour, clientConnection.Unit));
									}
									catch (Exception e)
									{
										FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxAnyCameraEmpty", e.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
									}
								}
							}
						}
					}
			}
		}

		/// <summary>
		/// Unrecognised values fall through to 0, as in GetQuadHeight.
		/// </summary>
		private int GetQuadWidth(SpvQuadsValue dimension)
		{
			int width = 0;
			switch(dimension)
			{
				case SpvQuadsValue.Grid0x0:
					width = 0;
					break;
				case SpvQuadsValue.Grid1x1:
					width = 1;
					break;
				case SpvQuadsValue.Grid2x2:
					width = 2;
					break;
				case SpvQuadsValue.Grid3x3:
					width = 3;
					break;
				case SpvQuadsValue.Grid4x4:
					width = 4;
					break;
			}
			return width;
		}

		private int GetQuadHeight(SpvQuadsValue dimension)
		{
			int height = 0;
			switch(dimension)
			{
				case SpvQuadsValue.Grid0x0:
					height = 0;
					break;
				case SpvQuadsValue.Grid1x1:
					height = 1;
					break;
				case SpvQuadsValue.Grid2x2:
					height = 2;
					break;
				case SpvQuadsValue.Grid3x3:
					height = 3;
					break;
				case SpvQuadsValue.Grid4x4:
					height = 4;
					break;
			}
			return height;
		}

		/// <summary>
		/// Stores a cell assignment in the record and does nothing while LiveVideoGrid reports
		/// ChangingDim. A tour id wins over a camera id, and -1 is stored when neither is given.
		/// Example: camera id 7 dropped at x=1, y=1 in 2x2 is stored as SetQuadValue(Grid2x2, 3,
		/// false, 7).
		/// </summary>
		public void UpdateCamera(SpvCamera camera, SpvTour tour, int x, int y, SpvQuadsValue dimension)
		{
			if (!LiveVideoGrid.ChangingDim)
			{
				int position = (dimension == SpvQuadsValue.Grid1x1) ? 0 : y * GetQuadWidth(dimension) + x;

				if (!VirtualUnitSecurityGroup.IsEditClone)
					virtualUnitSecurityGroup = (SpvVirtualUnitSecurityGroup) VirtualUnitSecurityGroup.GetEditClone();

				int id = (camera != null) ? camera.Id : -1;
				if (tour != null)
					id = tour.Id;

				VirtualUnitSecurityGroup.SetQuadValue(dimension, position, (tour != null), id);
			}
		}

		/// <summary>
		/// Writes the edit clone back and replaces it with the cached version, so later reads see
		/// the saved object; does nothing when the record is not an edit clone.
		/// </summary>
		private void ActualizeVirtualUnitSecurityGroup()
		{
			if (VirtualUnitSecurityGroup.IsEditClone)
			{
				VirtualUnitSecurityGroup.Update();
				virtualUnitSecurityGroup = (SpvVirtualUnitSecurityGroup) VirtualUnitSecurityGroup.GetCachedVersion();
			}
		}

		/// <summary>
		/// Uses the dimension the grid currently shows.
		/// </summary>
		public void UpdateCamera(SpvCamera camera, SpvTour tour, int x, int y)
		{
			if (!LiveVideoGrid.ChangingDim)
				UpdateCamera(camera, tour, x, y, LiveVideoGrid.Dimension);
		}

		/// <summary>
		/// Lazily finds the record for this unit and the user's current security group, using the
		/// first match. When none exists, defaults are created; because the field is null at that
		/// point, CreateDefaultQuads inserts a new record, and its cached version is kept.
		/// </summary>
		public SpvVirtualUnitSecurityGroup VirtualUnitSecurityGroup
		{
			get {
				if (virtualUnitSecurityGroup == null)
				{
					SpvVirtualUnit unit = (SpvVirtualUnit) Unit.GetObject();

					FxCollection virtualCameras = unit.GetCameras();

					FxCollection vusgs = new FxCollection(typeof(SpvVirtualUnitSecurityGroup));
					vusgs.AddCondition("VirtualUnit", FxOperator.Equal, unit);
					vusgs.AddCondition("SecurityGroup", FxOperator.Equal, FxFramework.Client.Identity.CurrentGroup);
					vusgs.GetObjects();

					if (vusgs.Objects == null || !vusgs.HaveObjects())
					{
						virtualUnitSecurityGroup = (SpvVirtualUnitSecurityGroup) CreateDefaultQuads(virtualCameras.Objects, false);
						virtualUnitSecurityGroup = (SpvVirtualUnitSecurityGroup) virtualUnitSecurityGroup.GetCachedVersion();
					}
					else
						virtualUnitSecurityGroup = (SpvVirtualUnitSecurityGroup) vusgs.Objects[0];
				}
				return virtualUnitSecurityGroup;
			}
			set { virtualUnitSecurityGroup = value; }
		}

		/// <summary>
		/// Builds default assignments: single view shows the first camera, and each NxN layout
		/// fills indexes in camera order with -1 past the last camera. Example: 5 cameras give 2x2
		/// indexes 0-3, and 3x3 indexes 0-4 followed by 5-8 as -1. With checkIfExist, an existing
		/// record is reused through an edit clone. Null or empty camera lists only reset
		/// SelectedQuad.
		/// </summary>
		public SpvVirtualUnitSecurityGroup CreateDefaultQuads(System.Collections.IList cameras, bool checkIfExist)
		{
			SpvVirtualUnitSecurityGroup vusg = null;
			bool newObject = true;

			if (checkIfExist)
			{
				FxCollection vusgs = new FxCollection(typeof(SpvVirtualUnitSecurityGroup));
				vusgs.AddCondition("VirtualUnit", FxOperator.Equal, unit);
				vusgs.AddCondition("SecurityGroup", FxOperator.Equal, FxFramework.Client.Identity.CurrentGroup);
				vusgs.GetObjects();

				if (vusgs.Objects == null || !vusgs.HaveObjects())
				{
					vusg =  new SpvVirtualUnitSecurityGroup();
					vusg.VirtualUnit = unit;
					vusg.SecurityGroup = FxFramework.Client.Identity.CurrentGroup;
				}
				else
				{
					vusg = (SpvVirtualUnitSecurityGroup) ((SpvVirtualUnitSecurityGroup) vusgs.Objects[0]).GetEditClone();
					newObject = false;
				}
			}
			else
			{
				vusg =  new SpvVirtualUnitSecurityGroup();
				vusg.VirtualUnit = unit;
				vusg.SecurityGroup = FxFramework.Client.Identity.CurrentGroup;
			}

			vusg.SelectedQuad = SpvQuadsValue.Grid1x1;

			if (cameras != null)
			{
				if (cameras.Count > 0)
				{
					vusg.SetQuadValue(SpvQuadsValue.Grid1x1, 0, false, (cameras[0] != null) ? ((SpvCamera) cameras[0]).Id : -1);

					for (int i = 0; i < 4; i++)
					{
						if (i < cameras.Count)
							vusg.SetQuadValue(SpvQuadsValue.Grid2x2, i, false, (cameras[i] != null) ? ((SpvCamera) cameras[i]).Id : -1);
						else
							vusg.SetQuadValue(SpvQuadsValue.Grid2x2, i, false, -1);
					}

					for (int i = 0; i < 9; i++)
					{
						if (i < cameras.Count)
							vusg.SetQuadValue(SpvQuadsValue.Grid3x3, i, false, (cameras[i] != null) ? ((SpvCamera) cameras[i]).Id : -1);
						else
							vusg.SetQuadValue(SpvQuadsValue.Grid3x3, i, false, -1);
					}

					for (int i = 0; i < 16; i++)
					{
						if (i < cameras.Count)
							vusg.SetQuadValue(SpvQuadsValue.Grid4x4, i, false, (cameras[i] != null) ? ((SpvCamera) cameras[i]).Id : -1);
						else
							vusg.SetQuadValue(SpvQuadsValue.Grid4x4, i, false, -1);
					}
				}
			}

			// Insert runs only when no record is cached in the field and the object was newly
			// created; every other case calls Update.
			if (this.virtualUnitSecurityGroup == null && newObject)
				vusg.Insert();
			else
				vusg.Update();

			return vusg;
		}

		/// <summary>
		/// Re-posts itself to the framework thread when needed. It then ends the request, sets the
		/// stream's session id for the camera's unit, sizes the stream for the current layout,
		/// places it in the cell given by the request's Point, and raises VideoStreamQuadChanged.
		/// </summary>
		private void GetLiveVideoStreamEnded(IAsyncResult result)
		{
			if (!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new AsyncCallback(GetLiveVideoStreamEnded), new object[] { result });
				return;
			}

			if (clientConnection != null && result != null && result.IsCompleted)
			{
				ISpvVideoStream videoStream = null;
				try
				{
					videoStream = clientConnection.EndGetLiveVideoStream(result);

					if (videoStream != null && videoStream.Camera != null && clientConnection != null)
					{
						SpvCamera camera = (SpvCamera) videoStream.Camera.GetObject();
						if (camera != null)
							videoStream.SessionId = clientConnection.GetSessionID(camera.Unit);
					}

					// AsyncState is the Point passed when the request started; without it, the
					// stream is obtained but not placed in any cell.
					if (result.AsyncState != null)
					{
						if (videoStream != null)
						{
							// The resolution is taken from the layout at arrival time, not from
							// the layout at request time.
							videoStream.Resolution = GetResolution();
							videoStream.CompressionResolution = GetCompressionResolution();
						}

						int x = (int) ((Point) result.AsyncState).X, y = (int) ((Point) result.AsyncState).Y;

						SpvVideoFrameHolder holder = (SpvVideoFrameHolder) liveVideoGrid.Items[x, y];
						FxReference oldCamera = null;
						if (holder.VideoStream != null)
							oldCamera = holder.VideoStream.Camera;

						holder.VideoStream = videoStream;

						FxReference newCamera = null;
						if (holder.VideoStream != null)
						{
							newCamera = holder.VideoStream.Camera;
							holder.VideoStream.Speed = 1;
						}
						else if (canDoWarning)
						{
							canDoWarning = false;
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetQuads", null, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
						}

						// The old and new camera references may each be null.
						if (videoStreamQuadChanged != null)
							videoStreamQuadChanged(this, new SpvCameraChangedEventArgs(x, y, oldCamera, newCamera));
					}
				}
				catch(Exception e)
				{
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetQuads", e.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
				}
			}
		}

		public event SpvCameraChangedEventHandler VideoStreamQuadChanged
		{
			// Synchronized accessors lock on this instance for every add or remove; the other
			// event accessors below follow the same pattern.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { videoStreamQuadChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { videoStreamQuadChanged -= value; }
		}

		/// <summary>
		/// Empties the grid; no stream is requested.
		/// </summary>
		public void Grid0x0()
		{
			if (LiveVideoGrid != null)
				GridNxN(SpvQuadsValue.Grid0x0);
		}

		[FxCommand(Caption = "1x1", ImageRow = 2)]
		public void Grid1x1()
		{
			if (LiveVideoGrid != null)
				GridNxN(SpvQuadsValue.Grid1x1);
		}

		public event EventHandler Grid1x1StateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { grid1x1StateChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { grid1x1StateChanged -= value; }
		}

		public int Grid1x1State
		{
			get { return grid1x1State; }
			set {
				if (grid1x1State != value)
				{
					grid1x1State = value;

					if (grid1x1StateChanged != null)
						grid1x1StateChanged(this, EventArgs.Empty);
				}
			}
		}

		public bool Grid1x1Visible {
			get { return true; }
		}

		public bool Grid1x1Enabled {
			get { return true; }
		}

		[FxCommand(Caption = "2x2", ImageRow = 4)]
		public void Grid2x2()
		{
			if (LiveVideoGrid != null)
				GridNxN(SpvQuadsValue.Grid2x2);
		}

		public event EventHandler Grid2x2StateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { grid2x2StateChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { grid2x2StateChanged -= value; }
		}
		public int Grid2x2State {
			get { return grid2x2State; }
			set {
				if (grid2x2State != value)
				{
					grid2x2State = value;

					if (grid2x2StateChanged != null)
						grid2x2StateChanged(this, EventArgs.Empty);
				}
			}
		}

		public bool Grid2x2Visible {
			get { return true; }
		}

		public bool Grid2x2Enabled {
			get { return true; }
		}

		[FxCommand(Caption = "3x3", ImageRow = 6)]
		public void Grid3x3()
		{
			if (LiveVideoGrid != null)
				GridNxN(SpvQuadsValue.Grid3x3);
		}

		[FxCommand(Caption = "4x4", ImageRow = 8)]
		public void Grid4x4()
		{
			if (LiveVideoGrid != null)
				GridNxN(SpvQuadsValue.Grid4x4);
		}

		public event EventHandler Grid3x3StateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { grid3x3StateChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { grid3x3StateChanged -= value; }
		}
		public int Grid3x3State {
			get { return grid3x3State; }
			set {
				if (grid3x3State != value)
				{
					grid3x3State = value;

					if (grid3x3StateChanged != null)
						grid3x3StateChanged(this, EventArgs.Empty);
				}
			}
		}

		public bool Grid3x3Visible {
			get { return true; }
		}

		public bool Grid3x3Enabled {
			get { return true; }
		}

		public event EventHandler Grid4x4StateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { grid4x4StateChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { grid4x4StateChanged -= value; }
		}
		public int Grid4x4State {
			get { return grid4x4State; }
			set {
				if (grid4x4State != value)
				{
					grid4x4State = value;

					if (grid4x4StateChanged != null)
						grid4x4StateChanged(this, EventArgs.Empty);
				}
			}
		}

		public bool Grid4x4Visible {
			get { return true; }
		}

		public bool Grid4x4Enabled {
			get { return true; }
		}

		/// <summary>
		/// Low-resolution single view uses a fixed 256 by 192. Otherwise the size comes from
		/// GridPanelsSize, indexed 0 to 3 for 1x1 to 4x4. The result is Size.Empty when no grid
		/// flag is set, as after Grid0x0.
		/// </summary>
		public Size GetResolution()
		{
			Size resolution = Size.Empty;
			if (VideoResolutionState == 1 && Grid1x1State == 1)
				resolution = new Size(256, 192);
			else
			{
				if (Grid1x1State == 1)
					resolution = liveVideoGrid.GridPanelsSize[0];
				else if (Grid2x2State == 1)
					resolution = liveVideoGrid.GridPanelsSize[1];
				else if (Grid3x3State == 1)
					resolution = liveVideoGrid.GridPanelsSize[2];
				else if (Grid4x4State == 1)
					resolution = liveVideoGrid.GridPanelsSize[3];
			}

			return resolution;
		}

		/// <summary>
		/// Differs from GetResolution only in low-resolution single view, where it gives 192 by
		/// 144.
		/// </summary>
		public Size GetCompressionResolution()
		{
			Size resolution = Size.Empty;
			if (VideoResolutionState == 1 && Grid1x1State == 1)
				resolution = new Size(192, 144);
			else
				resolution = GetResolution();

			return resolution;
		}

		/// <summary>
		/// Toggles the resolution, which also stores MinResolution, then drops the stream in cell
		/// 0,0 and re-requests the single-view entry so the new size is applied on arrival. This
		/// expects cell 0,0 to exist.
		/// </summary>
		[FxCommand(ImageRow = 12)]
		public void VideoResolution()
		{
			if (VideoResolutionState == 0)
				VideoResolutionState = 1;
			else
				VideoResolutionState = 0;

			SpvVideoFrameHolder holder = (SpvVideoFrameHolder) liveVideoGrid.Items[0, 0];
			holder.VideoStream = null;

			bool wasDefaultValue = false;
			FxReference quadValue = VirtualUnitSecurityGroup.GetQuadValue(SpvQuadsValue.Grid1x1, 0, ref wasDefaultValue);
			
			if (quadValue != null)
			{
				if (!wasDefaultValue)
				{
					SpvCamera camera = (SpvCamera) quadValue.GetFullObject();
					if (camera != null)
					{
						try
						{
							canDoWarning = false;
							clientConnection.BeginGetLiveVideoStream(camera, new AsyncCallback(GetLiveVideoStreamEnded), new Point(0, 0));
						}
						catch(Exception e)
						{
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetQuads", e.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
						}
					}
				}
				else
				{
					SpvTour tour = (SpvTour) quadValue.GetFullObject();
					if (tour != null && callbackGetVideoStream != null)
					{
						SpvUnitGroup group = Unit.GetFullObject() as SpvUnitGroup;
						if (group != null)
						{
							tour = (SpvTour) tour.GetEditClone();
							tour.TourSteps = group.GetTourSteps();
							tour.DiscardChanges();
						}

						try
						{
							tour.BeginGetVideoStream(callbackGetVideoStream, new SpvGetVideoStreamInfo(new Point(0, 0), tour, clientConnection.Unit));
						}
						catch (Exception e)
						{
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxAnyCameraEmpty", e.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
						}
					}
				}
			}
		}

		/// <summary>
		/// The change goes into the record's edit clone; in this class that clone is written only
		/// by ActualizeVirtualUnitSecurityGroup or CreateDefaultQuads. The state event fires before
		/// the caption is switched.
		/// </summary>
		public int VideoResolutionState
		{
			get { return videoResolutionState; }
			set
			{
				if (videoResolutionState != value)
				{
					videoResolutionState = value;

					if (!VirtualUnitSecurityGroup.IsEditClone)
						virtualUnitSecurityGroup = (SpvVirtualUnitSecurityGroup) VirtualUnitSecurityGroup.GetEditClone();
					virtualUnitSecurityGroup.MinResolution = (videoResolutionState == 1);

					if (this.videoResolutionStateChanged != null)
						this.videoResolutionStateChanged(this, EventArgs.Empty);

					if (videoResolutionState == 0)
						VideoResolutionCaption = "!strMethodSpvVideoMiscLiveControlsChangeToLowResolutionCaption";
					else
						VideoResolutionCaption = "!strMethodSpvVideoMiscLiveControlsChangeToHighResolutionCaption";
				}
			}
		}
		public event EventHandler VideoResolutionStateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { videoResolutionStateChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { videoResolutionStateChanged -= value; }
		}

		public string VideoResolutionCaption
		{
			get { return videoResolutionCaption; }
			set
			{
				if (videoResolutionCaption != value)
				{
					videoResolutionCaption = value;

					if (this.videoResolutionCaptionChanged != null)
						this.videoResolutionCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler VideoResolutionCaptionChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { videoResolutionCaptionChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { videoResolutionCaptionChanged -= value; }
		}

		public bool VideoResolutionEnabled
		{
			get { return videoResolutionEnabled; }
			set
			{
				if (videoResolutionEnabled != value)
				{
					videoResolutionEnabled = value;

					if (this.videoResolutionEnabledChanged != null)
						this.videoResolutionEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler VideoResolutionEnabledChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { videoResolutionEnabledChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { videoResolutionEnabledChanged -= value; }
		}

		public bool VideoResolutionVisible
		{
			get { return videoResolutionVisible; }
			set
			{
				if (videoResolutionVisible != value)
				{
					videoResolutionVisible = value;

					if (this.videoResolutionVisibleChanged != null)
						this.videoResolutionVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler VideoResolutionVisibleChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { videoResolutionVisibleChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { videoResolutionVisibleChanged -= value; }
		}
		#endregion

		#region Local Recording
		/// <summary>
		/// Clears the permission flag so a denied user can try again and see the message again.
		/// Toggling only changes LocalRecordingState and raises its events, and only while
		/// recording is enabled.
		/// </summary>
		[FxCommand(ImageRow = 10)]
		[FxAccessPermissions(FxAccessLevel.View | FxAccessLevel.Change | FxAccessLevel.Delete | FxAccessLevel.Insert | FxAccessLevel.GetSecurity,
			 typeof(SpvLiveExportPermission))]
		public void LocalRecording()
		{
			doPermissionMessage = false;

			if (LocalRecordingEnabled)
			{
				if (LocalRecordingState == 0)
					LocalRecordingState = 1;
				else
					LocalRecordingState = 0;
			}
		}

		public event CancelEventHandler BeforeDoStopRecordByUser
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { beforeDoStopRecordByUser += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { beforeDoStopRecordByUser -= value; }
		}

		internal bool IsRecording
		{
			get { return isRecording; }
		}

		/// <summary>
		/// Does nothing without a stream, while recording is disabled, or while an error is being
		/// shown. Permission is checked only when there is a connection and the camera's unit is a
		/// single unit; otherwise recording is allowed. A denial shows its message once, sets
		/// doPermissionMessage and notifies listeners.
		/// </summary>
		internal void DoRecord()
		{
			if (VideoStream != null && LocalRecordingEnabled && !this.showingErrorMessage)
			{
				bool canSaveLocally = true;
				
				if (clientConnection != null)
				{
					SpvCamera camera = (videoStream.Camera != null) ? videoStream.Camera.GetObject() as SpvCamera : null;
					SpvSingleUnit unit = (camera != null && camera.Unit != null) ? camera.Unit.GetFullObject() as SpvSingleUnit : null;

					if (unit != null)
					{
						canSaveLocally = clientConnection.IsAllowedRemoteTask(unit, unit.GetConnectionLevel(), SpvAllowedTask.local_recording);
						if (!canSaveLocally && !doPermissionMessage)
						{
							doPermissionMessage = true;
							string message = FxFramework.Framework.Translator.GetLocalizedString("!strExceptionLocalRecordingRemotePermission", unit.Name);
							FxFramework.Client.ApplicationMessages.ShowMessageBox(message, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
							LocalRecordingEnabled = false;
						}
					}
				}

				if (canSaveLocally)
				{
					this.isRecording = true;

					// The event is saved before recording starts, so the file name its VideoFile
					// gives is the one the stream writes to; the start time is the stream's
					// current frame date.
					this.localRecordingEvent = new SpvLocalRecordingEvent();
					this.localRecordingEvent.Unit = Unit;
					this.localRecordingEvent.Camera = this.VideoStream.Camera;
					this.localRecordingEvent.LocalRecording = false;
					this.localRecordingEvent.StartTime = this.VideoStream.CurrentFrameDate;
					this.localRecordingEvent.DefaultDescription();

					this.localRecordingEvent.Save();

					
					try
					{
						Trace.WriteLine("Start recording to file: " +
							this.localRecordingEvent.VideoFile.FileName);

						this.VideoStream.StartRecordToFile(this.localRecordingEvent.VideoFile.FileName);
					}
					catch (Exception exception)
					{
						if (this.localRecordingEvent != null && this.localRecordingEvent.VideoFile != null)
							Trace.WriteLine("Error recording to file: " +
								this.localRecordingEvent.VideoFile.FileName);

						this.showingErrorMessage = true;

						// Workstation mode only traces the error. A client on a machine other than
						// the server gets the client-specific message, and every other case gets
						// the generic one.
						if (FxFramework.Client.ExecutionMode == FxExecutionModes.Workstation)
							Trace.WriteLine("Error saving video " + this.localRecordingEvent.VideoFile.FileName + ": " + exception.Message);
						else if (FxFramework.Client.ExecutionMode == FxExecutionModes.Client && FxFramework.Client.ComputerName != FxFramework.Client.ComputerServerName)
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorRecVideoFromClient", exception, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
						else
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorRecVideo", exception, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);

						// The saved event is deleted through its cached version. Setting the state
						// back to 0 raises BeforeDoStopRecordByUser, whose handlers may cancel
						// that reset.
						this.localRecordingEvent = (SpvLocalRecordingEvent) this.localRecordingEvent.GetCachedVersion();
						this.localRecordingEvent.Delete();
						this.localRecordingEvent = null;

						LocalRecordingState = 0;
						this.showingErrorMessage = false;
					}
				}
			}
		}

		/// <summary>
		/// isRecording is cleared even when there is no stream, but then the recording event is
		/// kept. With a stream, the event is deleted if no file was written; otherwise it is closed
		/// with the current frame date. Errors from either path are swallowed, and the event is
		/// dropped in both cases.
		/// </summary>
		internal void DoStopRecord()
		{
			this.isRecording = false;
			
			if (VideoStream != null)
			{
				VideoStream.StopRecordToFile();

				this.isRecording = false;

				if (this.localRecordingEvent != null && !this.localRecordingEvent.Deleted)
				{	
					if (!File.Exists(this.localRecordingEvent.VideoFile.FileName))
					{
						try
						{
							this.localRecordingEvent = (SpvLocalRecordingEvent) this.localRecordingEvent.GetCachedVersion();
							this.localRecordingEvent.Delete();
						}
						catch { }
					}
					else
					{
						this.localRecordingEvent.EndTime = this.VideoStream.CurrentFrameDate;

						try
						{
							this.localRecordingEvent.Update();

							Trace.WriteLine("Stop recording to file: " + this.localRecordingEvent.VideoFile.FileName);
						}
						catch
						{
						}
					}

					this.localRecordingEvent = null;
				}
			}
		}

		public bool LocalRecordingVisible {
			get { return true; }
		}

		public event EventHandler LocalRecordingEnabledChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { localRecordingEnabledChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { localRecordingEnabledChanged -= value; }
		}
		/// <summary>
		/// Computed on each read: false while a permission message is pending, when there is no
		/// stream, or when the stream offers neither local recording feature. The setter ignores
		/// its value and always raises LocalRecordingEnabledChanged.
		/// </summary>
		public bool LocalRecordingEnabled {
			get {
				return !doPermissionMessage && VideoStream != null && ((VideoStream.Features & SpvVideoStreamFeatures.CanRecordLiveVideoLocally) == SpvVideoStreamFeatures.CanRecordLiveVideoLocally ||
					(VideoStream.Features & SpvVideoStreamFeatures.CanRecordRecordedVideoLocally) == SpvVideoStreamFeatures.CanRecordRecordedVideoLocally); }
			set {
				if (this.localRecordingEnabledChanged != null)
					this.localRecordingEnabledChanged(this, EventArgs.Empty);
			}
		}


		public event EventHandler LocalRecordingStateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { localRecordingStateChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { localRecordingStateChanged -= value; }
		}
		/// <summary>
		/// Any change to 0, including DoRecord's failure reset, first raises
		/// BeforeDoStopRecordByUser; setting Cancel keeps the state and suppresses the change
		/// event. A change to 1 cannot be cancelled.
		/// </summary>
		public int LocalRecordingState
		{
			get { return localRecordingState; }
			set
			{
				if (localRecordingState != value)
				{
					bool cancel = false;
					CancelEventArgs ea = new CancelEventArgs(cancel);
					if (value == 0 && this.beforeDoStopRecordByUser != null)
						this.beforeDoStopRecordByUser(this, ea);
					if (!ea.Cancel)
					{
						localRecordingState = value;

						if (this.localRecordingStateChanged != null)
							this.localRecordingStateChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Finds the cell of the holder that received the drop, stores the camera or tour there
		/// through UpdateCamera, and starts its stream request. Drops of other object types are
		/// ignored.
		/// </summary>
		private void videoFrameHolder_ObjectByDropChanged(object sender, SpvObjectByDropChangedEventArgs e)
		{
			SpvVideoFrameHolder frameHolder = sender as SpvVideoFrameHolder;

			if (frameHolder != null && e.Obj != null)
			{
				SpvCamera obj = e.Obj as SpvCamera;
				SpvTour tour = e.Obj as SpvTour;

				if (obj != null || tour != null)
				{
					bool found = false;
					int x = 0, y = 0;
					// The search stops at the first matching holder, and x and y then hold that
					// cell.
					for (y = 0; y < LiveVideoGrid.Items.GetLength(1); y++)
					{
						for(x = 0; x < LiveVideoGrid.Items.GetLength(0); x++)
						{
							SpvVideoFrameHolder holder = (SpvVideoFrameHolder) liveVideoGrid.Items[x, y];
							if (holder != null && holder.Equals(frameHolder))
							{
								found = true;
								break;
							}
						}
						if (found)
							break;
					}

					if (tour != null)
					{
						try
						{
							UpdateCamera(null, tour, x, y);
							tour.BeginGetVideoStream(callbackGetVideoStream, new SpvGetVideoStreamInfo(new Point(Math.Max(0, x), Math.Max(0, y)), tour, clientConnection.Unit));
						}
						catch (Exception ex)
						{
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxAnyCameraEmpty", ex.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
						}
					}
					else
					{
						UpdateCamera(obj, null, x, y);
						try
						{
							clientConnection.BeginGetLiveVideoStream(obj, new AsyncCallback(GetLiveVideoStreamEnded), new Point(x, y));
						}
						catch(Exception ex)
						{
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetQuads", ex.InnerException, "!strMessageBoxTitleError", System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxButtons.OK);
						}
					}
				}
			}
		}

		/// <summary>
		/// One signature serves both the hop to another thread and the marshal back to the
		/// framework thread.
		/// </summary>
		private delegate void ChangeToFullScreenDelegate();
	}
}
