/*
 * Shows live video from the connected unit. The ClientConnection setter builds the camera tree and
 * hands the connection to the child controls, and initializeControls finishes setup once the
 * connection is Connected. Choosing a camera or tour in the tree starts an asynchronous stream
 * request for the selected grid cell. EndGetVideoStream moves the result onto the UI thread and
 * places it in that cell's frame holder. Changing the selected cell flows through
 * SelectedFrameHolder and then SelectedStream, which update calibration, dome controls, photo
 * controls and the tree selection. Local recording is stopped and restarted around stream swaps,
 * and full screen stops live video until its modal window closes.
 */
namespace CymeNix.Supervisor.UI
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using CymeNix.Framework;
	using CymeNix.Framework.UI;
	using CymeNix.Supervisor.Objects;
	using CymeNix.Supervisor.Security;
	using CymeNix.Supervisor.Tour;
	using CymeNix.Supervisor.Video;

	/// <summary>
	/// Sección de vídeo en directo de la unidad conectada (la contrapartida de SpvRecordedSection):
	/// el árbol de cámaras y rondas de cámaras con su información y el sonido, la rejilla de vídeo (1x1 a 4x4) con sus
	/// barras (calibración, rejillas, resolución, grabación local, pantalla completa), las cúpulas y las fotos.
	/// Al elegir una cámara o una ronda en el árbol se pide su vídeo para la celda seleccionada de la rejilla.
	/// </summary>
	[FxClass(Viewers=FxClassViewers.Form|FxClassViewers.Panel, Translate=false)]
	[FxAccessPermissions(FxAccessLevel.All, typeof(SpvLiveVideoPermission))]
	public class SpvLiveSection : FxObject, IDisposable
	{
		/// <summary>
		/// Connection whose unit feeds the tree and every child control. It is only replaced
		/// through the ClientConnection setter, which unhooks the old connection first.
		/// </summary>
		private SpvClientConnection clientConnection;
		private SpvLiveSectionTreeAndInformation treeAndInformation;
		private GridAndVideoControls gridAndVideo;
		private SpvDomeAndPhotoControls domeAndPhotoControls;
		private SpvFullScreen fullScreen;
		private SpvManageCamerasSelection camerasSelection;

		/// <summary>
		/// Camera or tour last requested from the tree. It stops the same node from being requested
		/// twice, tells the handler which camera to drop from camerasSelection, and is restored
		/// when a chosen tour turns out to be empty.
		/// </summary>
		private ISpvVideoStreamGenerator currentSelectedVideoStreamerObject;
		/// <summary>
		/// Holder of the selected grid cell. Its VideoStreamChanged and MouseDoubleClicked events
		/// are hooked only while it is selected, so always assign it through SelectedFrameHolder.
		/// </summary>
		private SpvVideoFrameHolder selectedFrameHolder;
		private ISpvVideoStream selectedStream;
		/// <summary>
		/// Camera a tour stream is currently showing. It is kept so the camera can be removed from
		/// camerasSelection when the user moves to another cell.
		/// </summary>
		private FxReference lastTourCamera;
		private IAsyncResult asyncResult;

		/// <summary>
		/// recordAlwaysVideo is the user's always-record setting. isRecordingVideo is true while
		/// the user has turned recording on through LocalRecordingState 1. lastDimWasRecording
		/// keeps the recording state from the moment the grid size changed, so recording can resume
		/// once the new cells get their streams.
		/// </summary>
		private bool recordAlwaysVideo = false;
		private bool isRecordingVideo = false;
		private bool lastDimWasRecording = false;
		/// <summary>
		/// Set by PlayLive and cleared by StopLive. It gates tree-driven requests and decides
		/// whether initializeControls redraws the grid.
		/// </summary>
		private bool isPlaying = false;
		/// <summary>
		/// Set at the start of Dispose, so stream callbacks that arrive later are ignored and
		/// ShowFullScreen does not restart live video.
		/// </summary>
		private bool isDisposed = false;

		public SpvLiveSection()
		{
			this.treeAndInformation = new SpvLiveSectionTreeAndInformation();
			this.gridAndVideo = new GridAndVideoControls(this);
			this.domeAndPhotoControls = new SpvDomeAndPhotoControls();

			// The quads control shares this grid and uses EndGetVideoStream as the callback for
			// streams it requests itself, so both request paths fill cells the same way.
			this.VideoQuadsControl.LiveVideoGrid = this.gridAndVideo.LiveVideoGrid;
			this.VideoQuadsControl.CallbackGetVideoStream = new AsyncCallback(this.EndGetVideoStream);
			this.VideoQuadsControl.FullScreenStateChanged += new EventHandler(this.VideoQuadsControl_FullScreenStateChanged);
			this.VideoQuadsControl.VideoStreamQuadChanged += new SpvCameraChangedEventHandler(this.VideoQuadsControl_VideoStreamQuadChanged);
			// All four grid sizes share one handler, which only clears the camera list and
			// remembers the recording state.
			this.VideoQuadsControl.Grid1x1StateChanged += new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
			this.VideoQuadsControl.Grid2x2StateChanged += new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
			this.VideoQuadsControl.Grid3x3StateChanged += new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
			this.VideoQuadsControl.Grid4x4StateChanged += new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
			this.VideoQuadsControl.LocalRecordingStateChanged += new EventHandler(this.VideoQuadsControl_LocalRecordingStateChanged);
			this.VideoQuadsControl.BeforeDoStopRecordByUser += new CancelEventHandler(this.VideoQuadsControl_BeforeDoStopRecordByUser);
			this.gridAndVideo.LiveToolbarsControls.LocalRecordingEnabledChanged += new EventHandler(this.LiveToolbarsControls_LocalRecordingEnabledChanged);
			this.gridAndVideo.LiveVideoGridPositionChanged += new EventHandler(this.grid_LiveVideoGridPositionChanged);
		}

		#region Window
		/// <summary>
		/// Árbol de cámaras, información de la cámara y sonido
		/// </summary>
		[FxProperty(NoDB=true, Dock=DockStyle.Left, Wrapper=FxPropertyWrapperStyle.Reference)]
		public SpvLiveSectionTreeAndInformation TreeAndInformation
		{
			get { return this.treeAndInformation; }
		}

		/// <summary>
		/// Rejilla de vídeo y sus barras de herramientas
		/// </summary>
		[FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.Reference)]
		public GridAndVideoControls GridAndVideo
		{
			get { return this.gridAndVideo; }
		}

		/// <summary>
		/// Cúpulas y fotos
		/// </summary>
		[FxProperty(NoDB=true, Dock=DockStyle.Bottom, Wrapper=FxPropertyWrapperStyle.Reference)]
		public SpvDomeAndPhotoControls DomeAndPhotoControls
		{
			get { return this.domeAndPhotoControls; }
		}

		/// <summary>
		/// Vídeo a pantalla completa, mientras se muestra
		/// </summary>
		[FxProperty(NoDB=true, NoUI=true)]
		public SpvFullScreen FullScreen
		{
			get { return this.fullScreen; }
		}

		private SpvVideoMiscLiveControls VideoQuadsControl
		{
			get { return this.gridAndVideo.LiveToolbarsControls.VideoQuadsControl; }
		}

		private SpvLiveVideoGrid LiveVideoGrid
		{
			get { return this.gridAndVideo.LiveVideoGrid; }
		}

		private FxTree Tree
		{
			get { return this.treeAndInformation.Tree; }
		}
		#endregion

		#region Client Connection
		[FxProperty(NoUI=true)]
		public SpvClientConnection ClientConnection
		{
			get { return this.clientConnection; }
			set
			{
				// Setting the same connection again does nothing, so nothing is torn down
				// needlessly.
				if (this.clientConnection != value)
				{
					if (this.clientConnection != null)
					{
						// Removes a pending initializeControls subscription, which still exists if
						// the old connection never reached Connected.
						this.clientConnection.ConnectionStateChanged -= new SpvConnectionStateChangedEventHandler(this.initializeControls);
						// Recording is stopped before the grid streams are cleared, and the
						// selection is reset through its setter so the holder's events are
						// unhooked.
						StopLocalRecording();
						ClearGrid();
						this.SelectedFrameHolder = null;
						this.currentSelectedVideoStreamerObject = null;
						this.lastTourCamera = null;

						if (this.Tree != null)
						{
							// The handlers are removed before Clear, so clearing the tree cannot
							// call back into this section.
							this.Tree.SelectedNodeChanged -= new EventHandler(this.treeAndInformation_SelectedNodeChanged);
							this.Tree.MouseMoveOnNode -= new FxIFxNodeEventHandler(this.treeAndInformation_MouseMoveOnNode);
							this.Tree.MouseLeave -= new EventHandler(this.Tree_MouseLeave);
							this.Tree.Clear();
							this.treeAndInformation.Tree = null;
						}
						this.treeAndInformation.InfoObject = null;
						this.treeAndInformation.SoundControl.Unit = null;
						this.camerasSelection = null;

						this.VideoQuadsControl.ClientConnection = null;
						this.domeAndPhotoControls.DomeControls.ClientConnection = null;
						this.domeAndPhotoControls.LocalPhotoControls.ClientConnection = null;
						this.domeAndPhotoControls.LocalPhotoControls.Unit = null;
					}

					this.clientConnection = value;

					if (this.clientConnection != null)
					{
						// The tree's single root is the connection's unit, cast to SpvVirtualUnit,
						// and the tree shows only the types listed below.
						SpvVirtualUnit vUnit = (SpvVirtualUnit)this.clientConnection.Unit.GetObject();
						FxTree tree = new FxTree(new IFxNode[] { vUnit });
						tree.ExtendedProperties.Add("ExpandConnectedOnly", true);
						tree.TypesShowed = new Type[] { typeof(SpvCamera), typeof(SpvBinaryInput), typeof(SpvBinaryOutput), typeof(SpvVirtualUnit), typeof(SpvUnitTree), typeof(SpvTour) };
						tree.SelectedNodeChanged += new EventHandler(this.treeAndInformation_SelectedNodeChanged);
						tree.MouseMoveOnNode += new FxIFxNodeEventHandler(this.treeAndInformation_MouseMoveOnNode);
						tree.MouseLeave += new EventHandler(this.Tree_MouseLeave);
						this.treeAndInformation.Tree = tree;

						this.camerasSelection = new SpvManageCamerasSelection();
						this.camerasSelection.Tree = tree;

						this.VideoQuadsControl.Unit = this.clientConnection.Unit;
						this.VideoQuadsControl.ClientConnection = this.clientConnection;
						this.domeAndPhotoControls.DomeControls.ClientConnection = this.clientConnection;
						this.domeAndPhotoControls.LocalPhotoControls.ClientConnection = this.clientConnection;
						this.domeAndPhotoControls.LocalPhotoControls.Unit = this.clientConnection.Unit;
						this.treeAndInformation.SoundControl.Unit = this.clientConnection.Unit;

						// If the connection is already up, controls are initialized at once.
						// Otherwise the section waits for ConnectionStateChanged, and the handler
						// unsubscribes itself when it sees Connected.
						if (this.clientConnection.State == SpvConnectionStates.Connected)
						{
							this.initializeControls(this, new SpvConnectionStateChangedEventArgs(SpvConnectionStates.Connected));
						}
						else
						{
							this.clientConnection.ConnectionStateChanged += new SpvConnectionStateChangedEventHandler(this.initializeControls);
						}
					}
				}
			}
		}

		/// <summary>
		/// Can be raised on a connection thread. In that case it posts itself to the UI thread with
		/// the same arguments and returns.
		/// </summary>
		private void initializeControls(object sender, SpvConnectionStateChangedEventArgs args)
		{
			if (!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new SpvConnectionStateChangedEventHandler(this.initializeControls), new object[] { sender, args });
				return;
			}

			// Any state other than Connected is ignored and the subscription is kept. The null
			// check covers a call posted before the connection was cleared.
			if (args.State == SpvConnectionStates.Connected && this.clientConnection != null)
			{
				this.clientConnection.ConnectionStateChanged -= new SpvConnectionStateChangedEventHandler(this.initializeControls);

				// Valores de calibración de cada cámara, compartidos con el vídeo grabado y la pantalla completa
				SpvVirtualUnit unit = this.clientConnection.Unit.GetObject() as SpvVirtualUnit;
				IList cameras = unit.GetCameras().Objects;
				for (int cam = 0; cam < cameras.Count; ++cam)
				{
					// An entry is added only when the camera has none. A second Connected
					// therefore keeps calibration values that are already stored, and
					// ChangeVideoCalibrationSaveValues looks them up with the same FxReference
					// key.
					FxReference camera = (SpvCamera)cameras[cam];
					if (!this.clientConnection.CalibrationCamera.ContainsKey(camera))
					{
						this.clientConnection.CalibrationCamera.Add(camera, new SpvCalibrationValues());
					}
				}

				// Redraws the grid only if PlayLive has already been called. If it has not,
				// PlayLive draws the grid when it runs.
				if (this.isPlaying)
				{
					ShowSelectedGrid();
				}
			}
		}
		#endregion

		#region Live
		/// <summary>
		/// Muestra el vídeo en directo de las cámaras de la rejilla elegida por el usuario.
		/// </summary>
		public void PlayLive()
		{
			// isPlaying is set even while disconnected, so initializeControls can draw the grid
			// once the connection arrives. No video is requested while full screen is open.
			this.isPlaying = true;
			if (this.clientConnection != null && this.clientConnection.State == SpvConnectionStates.Connected && this.fullScreen == null)
			{
				ShowSelectedGrid();
			}
		}

		/// <summary>
		/// Deja de pedir vídeo en directo (al salir de la sección).
		/// </summary>
		public void StopLive()
		{
			// Empties the cells, drops the selected holder and the current generator so the next
			// tree choice is always requested, and clears the selection list.
			this.isPlaying = false;
			ClearGrid();
			this.SelectedFrameHolder = null;
			this.currentSelectedVideoStreamerObject = null;
			if (this.camerasSelection != null)
				this.camerasSelection.ClearCamerasList();
		}

		/// <summary>
		/// Termina la grabación local del vídeo seleccionado.
		/// </summary>
		public void StopLocalRecording()
		{
			// The toolbar state goes back to 0 only when always-record is off. With the setting
			// on, the button keeps showing recording.
			this.isRecordingVideo = false;
			if (this.VideoQuadsControl.IsRecording)
			{
				this.VideoQuadsControl.DoStopRecord();
			}
			if (!this.recordAlwaysVideo)
			{
				this.VideoQuadsControl.LocalRecordingState = 0;
			}
		}

		private void ShowSelectedGrid()
		{
			// Layout stored in the unit's security group. A value other than 2x2, 3x3 or 4x4 falls
			// back to 1x1.
			SpvQuadsValue selected = this.VideoQuadsControl.VirtualUnitSecurityGroup.SelectedQuad;

			// Rehace la rejilla para volver a pedir el vídeo de todas sus celdas
			this.VideoQuadsControl.Grid0x0();
			switch (selected)
			{
				case SpvQuadsValue.Grid2x2:
					this.VideoQuadsControl.Grid2x2();
					break;
				case SpvQuadsValue.Grid3x3:
					this.VideoQuadsControl.Grid3x3();
					break;
				case SpvQuadsValue.Grid4x4:
					this.VideoQuadsControl.Grid4x4();
					break;
				default:
					this.VideoQuadsControl.Grid1x1();
					break;
			}

			// After the rebuild, a grid with cells but no selection (a negative coordinate)
			// selects cell (0,0).
			if (this.LiveVideoGrid.Items != null && this.LiveVideoGrid.Items.Length > 0
				&& (this.LiveVideoGrid.SelectedPosition.X < 0 || this.LiveVideoGrid.SelectedPosition.Y < 0))
			{
				this.LiveVideoGrid.SelectedPosition = new Point(0, 0);
			}
		}

		private void ClearGrid()
		{
			// Only a two-dimensional grid is cleared. X indexes GetLength(0) and Y indexes
			// GetLength(1), matching Items[x, y] everywhere else. Setting each stream to null
			// empties the cell.
			if (this.LiveVideoGrid != null && this.LiveVideoGrid.Items is object[,])
			{
				object[,] items = (object[,])this.LiveVideoGrid.Items;
				for (int y = 0; y < items.GetLength(1); y++)
				{
					for (int x = 0; x < items.GetLength(0); x++)
					{
						SpvVideoFrameHolder holder = items[x, y] as SpvVideoFrameHolder;
						if (holder != null)
							holder.VideoStream = null;
					}
				}
			}
		}

		/// <summary>
		/// Completion callback for streams requested by the tree handler and by the quads control.
		/// It posts itself to the UI thread, then ignores the result after Dispose or when the
		/// result is null, incomplete or has no SpvGetVideoStreamInfo state.
		/// </summary>
		public void EndGetVideoStream(IAsyncResult result)
		{
			if (!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new AsyncCallback(this.EndGetVideoStream), new object[] { result });
			}
			else if (!this.isDisposed && result != null && result.IsCompleted && result.AsyncState != null)
			{
				try
				{
					SpvGetVideoStreamInfo info = (SpvGetVideoStreamInfo)result.AsyncState;
					ISpvVideoStream stream = info.StreamGenerator.EndGetVideoStream(result);
					if (stream != null && stream.Camera != null && this.clientConnection != null)
					{
						SpvCamera cam = (SpvCamera)stream.Camera.GetObject();
						if (cam != null)
						{
							// The stream gets the session id that the connection holds for its
							// camera's unit.
							stream.SessionId = this.clientConnection.GetSessionID(cam.Unit);
						}
					}

					int x = info.Point.X;
					int y = info.Point.Y;
					// The grid may have shrunk since the request. For example, a request made for
					// cell (2,1) of a 3x3 grid lands in a 2x2 grid: GetLength(0) is 2, so x = 2
					// fails the bound, and the stream is disposed and dropped.
					if (this.LiveVideoGrid.Items == null || x >= this.LiveVideoGrid.Items.GetLength(0) || y >= this.LiveVideoGrid.Items.GetLength(1))
					{
						if (stream is IDisposable)
							((IDisposable)stream).Dispose();
						return;
					}

					// Recording is stopped before the stream is swapped. It restarts afterwards if
					// it was running or always-record is on, so recording follows the new stream.
					bool wasRecording = this.VideoQuadsControl.IsRecording;
					if (wasRecording)
					{
						this.VideoQuadsControl.DoStopRecord();
					}

					SpvVideoFrameHolder holder = (SpvVideoFrameHolder)this.LiveVideoGrid.Items[x, y];
					holder.VideoStream = stream;

					if (this.LiveVideoGrid.SelectedPosition.X < 0 || this.LiveVideoGrid.SelectedPosition.Y < 0)
						this.LiveVideoGrid.SelectedPosition = new Point(0, 0);

					if (holder.VideoStream != null)
						holder.VideoStream.Speed = 1;

					if (!this.VideoQuadsControl.IsRecording && (this.RecordAlwaysVideo || wasRecording))
					{
						this.VideoQuadsControl.DoRecord();
					}
				}
				catch (Exception excpt)
				{
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetLiveVideo", excpt.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			}
		}
		#endregion

		#region Tree
		/// <summary>
		/// Information is shown for any node. A request is made only while connected and playing,
		/// for a node that is a stream generator, is not a collection, and differs from the current
		/// generator.
		/// </summary>
		private void treeAndInformation_SelectedNodeChanged(object sender, EventArgs e)
		{
			IFxNode node = ((FxTree)sender).SelectedNode;
			ShowInformation(node);

			if (this.clientConnection == null || !this.isPlaying || node is FxCollection)
				return;

			ISpvVideoStreamGenerator streamGenerator = node as ISpvVideoStreamGenerator;
			if (streamGenerator == null || streamGenerator.Equals((object)this.currentSelectedVideoStreamerObject))
				return;

			SpvCamera oldCamera = null;
			if (this.selectedFrameHolder != null && this.selectedFrameHolder.VideoStream != null && this.selectedFrameHolder.VideoStream.Camera != null)
			{
				oldCamera = this.selectedFrameHolder.VideoStream.Camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
			}

			// The previous generator is remembered so it can be restored if the new tour has no
			// steps.
			ISpvVideoStreamGenerator toStop = this.currentSelectedVideoStreamerObject;
			this.currentSelectedVideoStreamerObject = streamGenerator;

			SpvCamera newCamera = streamGenerator as SpvCamera;
			SpvTour newTour = streamGenerator as SpvTour;

			if (this.LiveVideoGrid.Items != null && this.selectedFrameHolder != null)
			{
				try
				{
					SpvTourVideoStream tourStream = this.selectedFrameHolder.VideoStream as SpvTourVideoStream;
					// Choosing the tour that the selected cell already shows requests nothing.
					bool sameTour = (object)newTour != null && tourStream != null && newTour.Equals((object)tourStream.Tour);

					// A request is made when the cell shows no camera, when a different camera or
					// any tour is chosen, or when the cell shows a tour and a camera is chosen.
					// For example, if the cell shows camera A and node A is chosen while B is
					// current, nothing is requested, but A still becomes current.
					if (!sameTour
						&& ((object)oldCamera == null
						|| (!oldCamera.Equals((object)newCamera) && ((object)newCamera != null || (object)newTour != null))
						|| (tourStream != null && (object)newTour == null)))
					{
						// Drops the previous camera from the selection list. That is the previous
						// generator if it was a camera; after a tour or with no previous
						// generator, it is the camera the cell was showing.
						SpvTour oldTour = toStop as SpvTour;
						if ((object)oldTour == null && toStop != null)
						{
							this.camerasSelection.RemoveCameraFromList((FxReference)(toStop as SpvCamera));
						}
						else
						{
							this.camerasSelection.RemoveCameraFromList((FxReference)oldCamera);
						}

						bool requestVideo = true;
						if ((object)newTour != null)
						{
							newTour.KeepUpToDate();
							newTour.TourSteps.GetObjects();
							newTour.DontKeepUpToDate();
							// Empty tour: a message is shown and the previous generator is
							// restored before the tree selection moves back. If the tree raises
							// SelectedNodeChanged for that move, the handler stops at the equality
							// check.
							if (newTour.TourSteps == null || !newTour.TourSteps.HaveObjects())
							{
								FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorTourEmpty", "!strMessageBoxErrorTourEmptyTitle", MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
								this.currentSelectedVideoStreamerObject = toStop;
								this.Tree.SelectedNode = toStop as IFxNode;
								requestVideo = false;
							}
						}

						if (requestVideo)
						{
							this.camerasSelection.AddCameraToList(newCamera, false);

							// Negative coordinates, meaning no cell is selected, are clamped to
							// (0,0). This matches EndGetVideoStream, which selects (0,0) when
							// nothing is selected.
							Point position = new Point(Math.Max(0, this.LiveVideoGrid.SelectedPosition.X), Math.Max(0, this.LiveVideoGrid.SelectedPosition.Y));
							// The stream arrives later in EndGetVideoStream. The info object
							// carries the target cell and the node.
							this.asyncResult = streamGenerator.BeginGetVideoStream(
								new AsyncCallback(this.EndGetVideoStream),
								new SpvGetVideoStreamInfo(position, node, this.clientConnection.Unit));

							// La celda de la rejilla guarda la cámara o la ronda elegida
							this.VideoQuadsControl.UpdateCamera(newCamera, newTour, position.X, position.Y);
						}
					}
				}
				catch (Exception excpt)
				{
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetLiveVideo", excpt.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
				}
			}
		}

		private void treeAndInformation_MouseMoveOnNode(object sender, FxIFxNodeNodeArgs args)
		{
			// Information follows the node under the mouse. On MouseLeave it goes back to the
			// selected node.
			ShowInformation(args.Node);
		}

		private void Tree_MouseLeave(object sender, EventArgs e)
		{
			if (this.Tree != null)
				ShowInformation(this.Tree.SelectedNode);
		}

		/// <summary>
		/// Muestra la información de la cámara o de la unidad bajo el ratón o seleccionada en el árbol.
		/// </summary>
		private void ShowInformation(IFxNode node)
		{
			// For nodes that are not IInfoProvider, the information already shown stays as it is.
			IInfoProvider infoProvider = node as IInfoProvider;
			if (infoProvider != null)
			{
				ArrayList detailCollection = new ArrayList();
				detailCollection.Add(infoProvider.GetInfoObject());
				this.treeAndInformation.InfoObject = new FxDetail(detailCollection);
			}
		}
		#endregion

		#region Grid
		private void grid_LiveVideoGridPositionChanged(object sender, EventArgs e)
		{
			// Only a valid position with items and a connection is handled. If a tour was current,
			// its last shown camera is removed from the list before the selection moves to the new
			// cell.
			if (this.LiveVideoGrid.SelectedPosition.X >= 0 && this.LiveVideoGrid.SelectedPosition.Y >= 0
				&& this.LiveVideoGrid.Items != null && this.clientConnection != null)
			{
				if (this.currentSelectedVideoStreamerObject is SpvTour && this.lastTourCamera != null)
				{
					this.camerasSelection.RemoveCameraFromList(this.lastTourCamera);
				}
				this.SelectedFrameHolder = (SpvVideoFrameHolder)this.LiveVideoGrid.Items[this.LiveVideoGrid.SelectedPosition.X, this.LiveVideoGrid.SelectedPosition.Y];
			}
		}

		private SpvVideoFrameHolder SelectedFrameHolder
		{
			get { return this.selectedFrameHolder; }
			set
			{
				// Event subscriptions move to the new holder and the old holder's mouse capture,
				// set for dome control, is released. The stream handler then runs even when the
				// value is null, so SelectedStream always matches the cell.
				if (this.selectedFrameHolder != value)
				{
					if (this.selectedFrameHolder != null)
					{
						if (this.selectedFrameHolder.CaptureMouse)
						{
							this.selectedFrameHolder.CaptureMouse = false;
						}
						this.selectedFrameHolder.VideoStreamChanged -= new EventHandler(this.selectedFrameHolder_VideoStreamChanged);
						this.selectedFrameHolder.MouseDoubleClicked -= new EventHandler(this.selectedFrameHolder_MouseDoubleClicked);
					}

					this.selectedFrameHolder = value;

					if (this.selectedFrameHolder != null)
					{
						this.selectedFrameHolder.VideoStreamChanged += new EventHandler(this.selectedFrameHolder_VideoStreamChanged);
						this.selectedFrameHolder.MouseDoubleClicked += new EventHandler(this.selectedFrameHolder_MouseDoubleClicked);
					}

					this.selectedFrameHolder_VideoStreamChanged(this.selectedFrameHolder, EventArgs.Empty);
				}
			}
		}

		private void selectedFrameHolder_VideoStreamChanged(object sender, EventArgs e)
		{
			// The selected cell's stream changed: the selected stream is updated and the camera's
			// stored calibration is applied to it.
			this.SelectedStream = (this.selectedFrameHolder != null) ? this.selectedFrameHolder.VideoStream : null;
			ChangeVideoCalibrationSaveValues(this.selectedStream);
		}

		private void selectedFrameHolder_MouseDoubleClicked(object sender, EventArgs e)
		{
			// Doble clic en una celda: se ve esa cámara sola
			if (this.selectedFrameHolder != null && this.selectedFrameHolder.VideoStream != null
				&& this.selectedFrameHolder.VideoStream.Camera != null && this.LiveVideoGrid.Items.GetLength(0) > 1)
			{
				this.VideoQuadsControl.UpdateCamera((SpvCamera)this.selectedFrameHolder.VideoStream.Camera.GetObject(), null, 0, 0, SpvQuadsValue.Grid1x1);
				this.VideoQuadsControl.Grid1x1();
			}
		}

		private ISpvVideoStream SelectedStream
		{
			get { return this.selectedStream; }
			set
			{
				// Passes the stream to the quads, calibration and photo controls. A camera stream
				// sets the dome state and selects its camera in the tree. A tour stream hides the
				// dome controls, adds the tour's camera to the list and selects the tour. No
				// stream clears the tree selection.
				if (this.selectedStream != value)
				{
					if (this.selectedStream != null)
					{
						this.selectedStream.CameraChanged -= new SpvCameraChangedEventHandler(this.selectedStream_CameraChanged);
					}
					this.selectedStream = value;
					if (this.selectedStream != null)
					{
						this.domeAndPhotoControls.DomeControls.Resolution = this.selectedStream.Resolution;
						this.selectedStream.CameraChanged += new SpvCameraChangedEventHandler(this.selectedStream_CameraChanged);
					}

					this.VideoQuadsControl.VideoStream = this.selectedStream;
					this.gridAndVideo.LiveToolbarsControls.VideoCalibrationControls.VideoStream = this.selectedStream;
					this.domeAndPhotoControls.LocalPhotoControls.VideoStream = this.selectedStream;

					SpvTourVideoStream tourStream = this.selectedStream as SpvTourVideoStream;
					if (tourStream == null && this.selectedStream != null && this.selectedStream.Camera != null)
					{
						CheckDomeActivation((SpvCamera)this.selectedStream.Camera.GetFullObject());
						if (this.Tree != null)
							this.Tree.SelectedNode = (FxDBObject)this.selectedStream.Camera.GetDBObject();
					}
					else
					{
						CheckDomeActivation(null);
						if (tourStream != null)
						{
							this.camerasSelection.AddCameraToList(tourStream.Camera, true);
							this.lastTourCamera = tourStream.Camera;
							if (this.Tree != null)
								this.Tree.SelectedNode = (FxDBObject)tourStream.Tour.GetDBObject();
						}
						else if (this.Tree != null)
						{
							this.Tree.SelectedNode = null;
						}
					}
				}
			}
		}

		private void selectedStream_CameraChanged(object sender, SpvCameraChangedEventArgs e)
		{
			// La ronda ha pasado a otra cámara
			if (this.camerasSelection != null)
			{
				this.camerasSelection.RemoveCameraFromList(e.OldCamera);
				this.camerasSelection.AddCameraToList(e.NewCamera, true);
			}
			this.lastTourCamera = e.NewCamera;
		}

		/// <summary>
		/// Activa los mandos de cúpula si la cámara seleccionada es una cúpula.
		/// </summary>
		private void CheckDomeActivation(SpvCamera selCamera)
		{
			SpvDomeControls domeControls = this.domeAndPhotoControls.DomeControls;
			// DomeId -1 means the camera is not a dome. A selected holder is required because the
			// dome controls drive that holder and capture its mouse. The protocol is null when the
			// unit is not an SpvSingleUnit.
			if (selCamera != null && selCamera.DomeId != -1 && this.selectedFrameHolder != null)
			{
				SpvSingleUnit unit = selCamera.Unit.GetExcerpt(typeof(SpvSingleUnit)) as SpvSingleUnit;
				domeControls.SelectedCamera = selCamera;
				domeControls.DomeName = unit == null ? null : unit.DomeProtocol;
				domeControls.ShowControl();
				domeControls.FrameHolder = this.selectedFrameHolder;
				this.selectedFrameHolder.CaptureMouse = true;
			}
			else
			{
				if (this.selectedFrameHolder != null)
				{
					this.selectedFrameHolder.CaptureMouse = false;
				}
				domeControls.HideControl();
			}
		}

		/// <summary>
		/// Aplica al vídeo los valores de calibración guardados de su cámara (o guarda los del vídeo si aún no los hay).
		/// </summary>
		private void ChangeVideoCalibrationSaveValues(ISpvVideoStream videoStream)
		{
			// Only cameras with an entry in CalibrationCamera, which initializeControls fills, are
			// handled. Each component still at UnknownValue is filled from the stream before the
			// full set is applied. For example, with brightness unknown and contrast 60,
			// brightness is copied from the stream and contrast 60 is pushed to it.
			if (videoStream != null && videoStream.Camera != null && this.clientConnection != null)
			{
				SpvCamera cam = videoStream.Camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
				if (cam != null && this.clientConnection.CalibrationCamera.ContainsKey((FxReference)cam))
				{
					SpvCalibrationValues values = (SpvCalibrationValues)this.clientConnection.CalibrationCamera[(FxReference)cam];
					if (values != null)
					{
						if (values.Brightness == SpvCalibrationValues.UnknownValue)
							values.Brightness = videoStream.Brightness;
						if (values.Contrast == SpvCalibrationValues.UnknownValue)
							values.Contrast = videoStream.Contrast;
						if (values.Saturation == SpvCalibrationValues.UnknownValue)
							values.Saturation = videoStream.Saturation;

						videoStream.ChangeVideoCalibration(values.Brightness, values.Contrast, values.Saturation);
					}
				}
			}
		}

		/// <summary>
		/// A cell got a new camera from the quads control. The list swaps the two cameras, the
		/// first cell filled becomes the selection if none exists, and the stored calibration is
		/// applied.
		/// </summary>
		private void VideoQuadsControl_VideoStreamQuadChanged(object sender, SpvCameraChangedEventArgs e)
		{
			if (this.camerasSelection != null)
			{
				this.camerasSelection.RemoveCameraFromList(e.OldCamera);
				this.camerasSelection.AddCameraToList(e.NewCamera, false);
			}

			if (this.LiveVideoGrid != null && this.LiveVideoGrid.Items != null)
			{
				SpvVideoFrameHolder quad = (SpvVideoFrameHolder)this.LiveVideoGrid.Items[e.X, e.Y];
				if (quad != null)
				{
					if (this.SelectedFrameHolder == null)
					{
						this.SelectedFrameHolder = quad;
					}
					this.ChangeVideoCalibrationSaveValues(quad.VideoStream);
				}

				// Recording resumes if the user turned it on, if the grid was resized while
				// recording with a stream selected, or if always-record is on. lastDimWasRecording
				// is cleared so the resize case resumes only once.
				if (!this.VideoQuadsControl.IsRecording
					&& (this.isRecordingVideo || (this.selectedStream != null && this.lastDimWasRecording) || this.RecordAlwaysVideo))
				{
					this.VideoQuadsControl.DoRecord();
					this.lastDimWasRecording = false;
				}
			}
		}

		private void VideoQuadsControl_GridDimensionChanged(object sender, EventArgs e)
		{
			// A new grid size empties the selection list and remembers whether recording was
			// running, so VideoStreamQuadChanged can resume it.
			if (this.camerasSelection != null)
				this.camerasSelection.ClearCamerasList();
			this.lastDimWasRecording = this.VideoQuadsControl.IsRecording;
		}
		#endregion

		#region Local recording
		/// <summary>
		/// Grabar siempre en local el vídeo en directo seleccionado (ajuste local del usuario).
		/// </summary>
		[FxProperty(NoUI=true, NoDB=true)]
		public bool RecordAlwaysVideo
		{
			get { return this.recordAlwaysVideo; }
			set
			{
				// The value is mirrored to an open full screen. Turning it on sets the toolbar
				// state to 1. Turning it off sets 0 only if the user had not started recording by
				// hand.
				if (this.recordAlwaysVideo != value)
				{
					this.recordAlwaysVideo = value;
					if (this.fullScreen != null)
					{
						this.fullScreen.RecordAlwaysVideo = value;
					}

					if (this.recordAlwaysVideo)
					{
						this.VideoQuadsControl.LocalRecordingState = 1;
					}
					else if (!this.isRecordingVideo)
					{
						this.VideoQuadsControl.LocalRecordingState = 0;
					}
				}
			}
		}

		private void VideoQuadsControl_LocalRecordingStateChanged(object sender, EventArgs e)
		{
			// State 1 starts recording if it is not already running, and state 0 stops it. Other
			// values change nothing.
			if (this.VideoQuadsControl.LocalRecordingState == 1 && !this.VideoQuadsControl.IsRecording)
			{
				this.isRecordingVideo = true;
				this.VideoQuadsControl.DoRecord();
			}
			else if (this.VideoQuadsControl.LocalRecordingState == 0)
			{
				this.isRecordingVideo = false;
				if (this.VideoQuadsControl.IsRecording)
					this.VideoQuadsControl.DoStopRecord();
			}
		}

		private void LiveToolbarsControls_LocalRecordingEnabledChanged(object sender, EventArgs e)
		{
			// When local recording becomes available and always-record is on, recording starts.
			if (this.RecordAlwaysVideo && !this.VideoQuadsControl.IsRecording)
			{
				this.VideoQuadsControl.DoRecord();
			}
		}

		private void VideoQuadsControl_BeforeDoStopRecordByUser(object sender, CancelEventArgs e)
		{
			// While always-record is on, the user cannot stop recording from the toolbar.
			e.Cancel = this.recordAlwaysVideo;
		}
		#endregion

		#region Full screen
		private void VideoQuadsControl_FullScreenStateChanged(object sender, EventArgs e)
		{
			// Posts itself to the UI thread. Full screen opens only for state 1, when none is
			// already open and a connection exists.
			if (!FxFramework.Client.IsFxThread)
			{
				FxFramework.Client.BeginInvoke(new EventHandler(this.VideoQuadsControl_FullScreenStateChanged), new object[] { sender, e });
				return;
			}

			if (this.VideoQuadsControl.FullScreenState == 1 && this.fullScreen == null && this.clientConnection != null)
			{
				ShowFullScreen();
			}
		}

		/// <summary>
		/// Muestra el vídeo a pantalla completa (SpvFullScreen) hasta que el usuario vuelve; mientras, la sección no pide vídeo.
		/// </summary>
		private void ShowFullScreen()
		{
			// The layout and playing state are read before StopLive clears them. Recording and
			// live video stop so the section holds no streams while full screen runs.
			SpvQuadsValue selectedQuad = this.VideoQuadsControl.VirtualUnitSecurityGroup.SelectedQuad;
			bool wasPlaying = this.isPlaying;
			StopLocalRecording();
			StopLive();

			this.fullScreen = new SpvFullScreen();
			try
			{
				this.fullScreen.ClientConnection = this.clientConnection;
				// Las cámaras de cada rejilla de la sección, aún sin guardar, pasan a la pantalla completa
				this.fullScreen.QuadsToolbar.VideoQuadsControl.VirtualUnitSecurityGroup = this.VideoQuadsControl.VirtualUnitSecurityGroup;
				this.fullScreen.SelectedQuadWhenLoad = selectedQuad;
				this.fullScreen.RecordAlwaysVideo = this.recordAlwaysVideo;

				// The viewer form is modal, maximized and borderless. Execution stays here until
				// the user closes it.
				using (IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.View, new object[] { this.fullScreen }, null, false))
				{
					Form window = form as Form;
					if (window != null)
					{
						window.FormBorderStyle = FormBorderStyle.None;
						window.WindowState = FormWindowState.Maximized;
					}
					form.ShowDialog();
				}

				// Las rejillas elegidas a pantalla completa pasan a la sección
				if (this.fullScreen.VirtualUnitSecurityGroup != null)
				{
					this.VideoQuadsControl.VirtualUnitSecurityGroup = this.fullScreen.VirtualUnitSecurityGroup;
				}
			}
			catch (Exception excpt)
			{
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetLiveVideo", excpt, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
			}
			finally
			{
				// Always runs, even after an error. Clearing fullScreen lets PlayLive request
				// video again, and state 0 resets the toolbar.
				this.fullScreen = null;
				this.VideoQuadsControl.FullScreenState = 0;
			}

			// Live video restarts only if it was playing before and the section was not disposed
			// meanwhile. The toolbar shows recording again if always-record is on.
			if (wasPlaying && !this.isDisposed)
			{
				PlayLive();
				if (this.recordAlwaysVideo)
					this.VideoQuadsControl.LocalRecordingState = 1;
			}
		}
		#endregion

		public override void Save(bool checkVersion)
		{
			// La sección no se guarda
		}

		#region Dispose
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// isDisposed is set first so late stream callbacks are ignored. Clearing ClientConnection
		/// stops recording, empties the grid and unhooks the tree while the child controls still
		/// exist. After that, the handlers from the constructor are removed and the child panels
		/// are disposed.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing && !this.isDisposed)
			{
				this.isDisposed = true;
				this.ClientConnection = null;

				this.VideoQuadsControl.FullScreenStateChanged -= new EventHandler(this.VideoQuadsControl_FullScreenStateChanged);
				this.VideoQuadsControl.VideoStreamQuadChanged -= new SpvCameraChangedEventHandler(this.VideoQuadsControl_VideoStreamQuadChanged);
				this.VideoQuadsControl.Grid1x1StateChanged -= new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
				this.VideoQuadsControl.Grid2x2StateChanged -= new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
				this.VideoQuadsControl.Grid3x3StateChanged -= new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
				this.VideoQuadsControl.Grid4x4StateChanged -= new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
				this.VideoQuadsControl.LocalRecordingStateChanged -= new EventHandler(this.VideoQuadsControl_LocalRecordingStateChanged);
				this.VideoQuadsControl.BeforeDoStopRecordByUser -= new CancelEventHandler(this.VideoQuadsControl_BeforeDoStopRecordByUser);
				this.gridAndVideo.LiveToolbarsControls.LocalRecordingEnabledChanged -= new EventHandler(this.LiveToolbarsControls_LocalRecordingEnabledChanged);
				this.gridAndVideo.LiveVideoGridPositionChanged -= new EventHandler(this.grid_LiveVideoGridPositionChanged);

				this.gridAndVideo.Dispose();
				this.treeAndInformation.Dispose();
				this.domeAndPhotoControls.Dispose();
				GC.SuppressFinalize(this);
			}
		}

		~SpvLiveSection()
		{
			Dispose(false);
		}
		#endregion
	}
}
