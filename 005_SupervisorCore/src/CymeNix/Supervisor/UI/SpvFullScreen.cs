/*
 * Shows live video full screen: a tree of cameras and tours, a grid of video frame holders and a
 * quads toolbar whose video control handles layout and recording. Selecting a tree node starts an
 * asynchronous stream request for the selected grid cell. EndGetVideoStream brings the result back
 * to the framework thread, puts the stream in that cell and restores recording. Selecting a cell
 * swaps the tracked frame holder and its stream, which updates the tree selection, the dome
 * controls and the camera list kept by camerasSelection. The ClientConnection setter must run
 * before tree selection can request video, because it builds the tree and camerasSelection.
 * Leaving full screen tears everything down and closes the viewer forms with OK.
 */
using System;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using System.ComponentModel;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Tour;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Full screen live video view.
	/// </summary>
	[FxClass(Viewers = FxClassViewers.WithPanels, FormWidth = 1024, FormHeight = 768)]
	public class SpvFullScreen : FxObject
	{
        /// <summary>
        /// Set once, by the full-screen exit handler, so teardown runs a single time even if that
        /// handler is reached again.
        /// </summary>
        private bool isDisposed = false;
        private SpvPanelTree panelTree;
        /// <summary>
        /// Tree node (camera or tour) whose video was last requested. The tree handler compares
        /// against it to skip a repeat request, and restores it when a chosen tour turns out to be
        /// empty.
        /// </summary>
        private ISpvVideoStreamGenerator currentSelectedVideoStreamerObject;
        /// <summary>
        /// Holds the handle returned by the latest BeginGetVideoStream call made from the tree.
        /// </summary>
        private IAsyncResult asyncResult;
        /// <summary>
        /// When true, tree selection changes still update state but request no video.
        /// </summary>
        private bool noRequestVideo;
        private SpvClientConnection clientConnection;
        /// <summary>
        /// Created in PrepareForView to apply the start-up layout with a delay; stopped and
        /// disposed on full-screen exit.
        /// </summary>
        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// Layout that the timer applies about three seconds after the view is prepared.
        /// </summary>
        private SpvQuadsValue selectedQuadWhenLoad;
        private SpvQuadsValue selectedQuad;
        private bool isRecordingVideo = false;
        /// <summary>
        /// Reset in PrepareForView; the timer measures the start-up delay from this moment.
        /// </summary>
        private DateTime initTime = DateTime.Now;
        /// <summary>
        /// Forces recording on; the getter also reports true while user recording is active, and it
        /// blocks user stop requests.
        /// </summary>
        private bool recordAlwaysVideo = false;

        /// <summary>
        /// Constructor
        /// </summary>
		public SpvFullScreen()
		{
            quadsToolbar = new SpvQuadsToolbar();
            // Streams requested by the quads control itself also complete through
            // EndGetVideoStream, the same path as tree requests.
            quadsToolbar.VideoQuadsControl.CallbackGetVideoStream = new AsyncCallback(this.EndGetVideoStream);
            this.domeControls = new SpvDomeControls();
            
            // These initial states are set before any handler is attached, so setting them here
            // does not run the handlers below.
            quadsToolbar.VideoQuadsControl.Grid1x1State = 0;
            quadsToolbar.VideoQuadsControl.VideoResolutionVisible = false;
            //event on:
            quadsToolbar.VideoQuadsControl.FullScreenState = 1;
            // FullScreenState is set to 1 before this subscription, so only a later change to it
            // triggers teardown.
            quadsToolbar.VideoQuadsControl.FullScreenStateChanged += new EventHandler(this.VideoQuadsControl_FullScreenStateChanged);
            quadsToolbar.VideoQuadsControl.VideoStreamQuadChanged += new SpvCameraChangedEventHandler(this.VideoQuadsControl_VideoStreamQuadChanged);
            quadsToolbar.VideoQuadsControl.Grid1x1StateChanged += new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
            quadsToolbar.VideoQuadsControl.Grid2x2StateChanged += new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
            quadsToolbar.VideoQuadsControl.Grid3x3StateChanged += new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
            quadsToolbar.VideoQuadsControl.Grid4x4StateChanged += new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
            quadsToolbar.VideoQuadsControl.LocalRecordingStateChanged += new EventHandler(this.VideoQuadsControl_LocalRecordingStateChanged);
            quadsToolbar.VideoQuadsControl.BeforeDoStopRecordByUser += new System.ComponentModel.CancelEventHandler(this.VideoQuadsControl_BeforeDoStopRecordByUser);
            quadsToolbar.LocalRecordingEnabledChanged += new EventHandler(this.LiveToolbarsControls_LocalRecordingEnabledChanged);

            // Grid panel that raises LiveVideoGridPositionChanged when the user selects another
            // cell.
            panelGrid = new SpvPanelGrid();
             //event on:
             panelGrid.LiveVideoGridPositionChanged += new EventHandler(this.grid_LiveVideoGridPositionChanged);

            panelTree = new SpvPanelTree();
            SpvLiveVideoGrid grid1 = new SpvLiveVideoGrid();
            // Four panel sizes, from largest to smallest, each with a 4:3 ratio (832/624, 384/288,
            // 256/192 and 192/144 all equal 4/3).
            grid1.GridPanelsSize = new Size[] { new Size(832, 624), new Size(384, 288), new Size(256, 192), new Size(192, 144) };
            grid1.BorderSelection = SpvPanelSelection.Background;
            grid1.SeparatorCellsWidth = 19;
            panelGrid.LiveVideoGrid = grid1;

            // The panel and the toolbar's quads control share this one grid instance, so both act
            // on the same cells.
            quadsToolbar.VideoQuadsControl.LiveVideoGrid = grid1;
        }


        /// <summary>
        /// Leaving full screen disposes the timer, dome controls, toolbar and grid, detaches every
        /// handler and closes the hosting forms.
        /// </summary>
        private void VideoQuadsControl_FullScreenStateChanged(object sender, EventArgs e)
        {
            // Raised on another thread, the handler posts itself to the framework thread, because
            // it disposes UI controls.
            if (!FxFramework.Client.IsFxThread)
            {
                FxFramework.Client.BeginInvoke(new EventHandler(this.VideoQuadsControl_FullScreenStateChanged), new object[] { sender, e });
            }
            else
            {
                // Guards against a second teardown after the fields below have already been
                // nulled.
                if (!isDisposed)
                {
                    if (this.timer != null)
                    {
                        this.timer.Stop();
                        this.timer.Tick -= new EventHandler(this.timer_Tick);
                        this.timer.Dispose();
                        this.timer = null;
                    }

                    if (this.domeControls != null)
                    {
                        this.domeControls.Dispose();
                    }

                    // The security group is read before the toolbar is disposed, so
                    // VirtualUnitSecurityGroup stays readable afterwards.
                    this.virtualUnitSecurityGroup = quadsToolbar.VideoQuadsControl.VirtualUnitSecurityGroup;

                    // Recording is stopped while the quads control still exists, before the
                    // toolbar is disposed.
                    if (quadsToolbar.VideoQuadsControl.IsRecording)
                    {
                        quadsToolbar.VideoQuadsControl.DoStopRecord();
                    }

                    // Marked disposed before detaching, so any re-entry during the steps below is
                    // ignored.
                    this.isDisposed = true;
                    // Detaching with a new delegate instance works because delegates compare equal
                    // by target and method.
                    quadsToolbar.VideoQuadsControl.FullScreenStateChanged -= new EventHandler(this.VideoQuadsControl_FullScreenStateChanged);
                    quadsToolbar.VideoQuadsControl.VideoStreamQuadChanged -= new SpvCameraChangedEventHandler(this.VideoQuadsControl_VideoStreamQuadChanged);
                    quadsToolbar.VideoQuadsControl.Grid1x1StateChanged -= new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
                    quadsToolbar.VideoQuadsControl.Grid2x2StateChanged -= new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
                    quadsToolbar.VideoQuadsControl.Grid3x3StateChanged -= new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
                    quadsToolbar.VideoQuadsControl.Grid4x4StateChanged -= new EventHandler(this.VideoQuadsControl_GridDimensionChanged);
                    quadsToolbar.VideoQuadsControl.LocalRecordingStateChanged -= new EventHandler(this.VideoQuadsControl_LocalRecordingStateChanged);
                    quadsToolbar.VideoQuadsControl.BeforeDoStopRecordByUser -= new System.ComponentModel.CancelEventHandler(this.VideoQuadsControl_BeforeDoStopRecordByUser);
                    quadsToolbar.LocalRecordingEnabledChanged -= new EventHandler(this.LiveToolbarsControls_LocalRecordingEnabledChanged);
                    quadsToolbar.Dispose();
                    quadsToolbar = null;

                    if (panelGrid != null)
                    {
                        //event off:
                        panelGrid.LiveVideoGridPositionChanged -= new EventHandler(this.grid_LiveVideoGridPositionChanged);
                        panelGrid.Dispose();
                        panelGrid = null;
                    }

                    // Detaches the tree handler and empties the tree, so no selection can start a
                    // request after teardown.
                    Tree.SelectedNodeChanged -= new EventHandler(this.treeAndInformation_SelectedNodeChanged);
                    Tree.Clear();
                    panelTree.Tree = null;

                    // Setting DialogResult to OK on each viewer's form ends that form when it is
                    // shown modally.
                    foreach (Control control in this.Viewers)
                    {
                        control.FindForm().DialogResult = DialogResult.OK;
                    }
                }
            }
        }

        /// <summary>
        /// Cancels every close while the grid exists. Only full-screen teardown nulls panelGrid,
        /// which makes LiveVideoGrid null, so that is the path that lets the form close.
        /// </summary>
        public override void QueryBeforeClose(DialogResult dialogResult, CancelEventArgs e, bool closeByUser)
        {
            if (this.LiveVideoGrid != null)
            {
                e.Cancel = true;
            }
        }


        #region Window

        /// <summary>
        /// Gives null instead of failing when the panel or its tree is missing.
        /// </summary>
        private CymeNix.Framework.UI.FxTree Tree
        {
            get
            {
                CymeNix.Framework.UI.FxTree tree = null;
                if (this.panelTree != null)
                {
                    tree = this.panelTree.Tree;
                }
                return tree;
            }
        }

        /// <summary>
        /// Tree panel docked to the right of the view.
        /// </summary>
        [FxProperty(NoDB = true, Wrapper=FxPropertyWrapperStyle.GroupBox, Dock=DockStyle.Right, SeparationWidth=4, SeparationHeight=4)]
        public SpvPanelTree PanelTree
        {
            get { return this.panelTree; }
            set { this.panelTree = value; }
        }

        /// <summary>
        /// Turns a tree selection into a stream request for the selected grid cell. Collection
        /// nodes, nodes that are not stream generators and the node already selected are ignored.
        /// </summary>
        private void treeAndInformation_SelectedNodeChanged(object sender, EventArgs e)
        {
            ISpvVideoStreamGenerator toStop = null;
            if (this.clientConnection != null)
            {
                CymeNix.Framework.UI.IFxNode st = ((FxTree)sender).SelectedNode;
                FxCollection coll = st as FxCollection;
                if (coll == null)
                {
                    ISpvVideoStreamGenerator camera = st as ISpvVideoStreamGenerator;
                    if (camera != null && !camera.Equals((object)this.currentSelectedVideoStreamerObject))
                    {
                        // oldCamera is the camera of the stream now shown in the selected cell, if
                        // there is one.
                        SpvCamera oldCamera = null;
                        if (this.SelectedFrameHolder != null && this.SelectedFrameHolder.VideoStream != null
                            && ((SpvVideoStream)this.SelectedFrameHolder.VideoStream).Camera != null)
                        {
                            SpvVideoStream spvVideoStream = (SpvVideoStream)this.SelectedFrameHolder.VideoStream;
                            oldCamera = spvVideoStream.Camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                        }

                        // The previous node is kept so it can be taken off the camera list, or
                        // restored if the new tour is empty.
                        toStop = this.currentSelectedVideoStreamerObject;
                        this.currentSelectedVideoStreamerObject = camera;

                        SpvCamera newCamera = this.currentSelectedVideoStreamerObject as SpvCamera;

                        // A request needs both a grid with items and a selected cell to receive
                        // the stream.
                        if (this.LiveVideoGrid.Items != null && this.selectedFrameHolder != null)
                        {
                            try
                            {
                                SpvTourVideoStream tourStream = this.selectedFrameHolder.VideoStream as SpvTourVideoStream;
                                SpvTour newTour = camera as SpvTour;
                                bool sameTour = false;
                                // Picking the tour that already plays in the selected cell does
                                // nothing.
                                if ((object)newTour != null && tourStream != null && newTour.Equals((object)tourStream.Tour))
                                {
                                    sameTour = true;
                                }

                                if (!sameTour)
                                {
                                    // Requests video when the cell had no camera, when the new
                                    // node is a different camera or a tour, or when the cell plays
                                    // a tour and a non-tour is chosen. Example: the cell shows
                                    // camera A and camera B is picked, so the second test holds
                                    // and B is requested.
                                    if ((object)oldCamera == null
                                        || (!oldCamera.Equals((object)newCamera) && ((object)newCamera != null || (object)newTour != null))
                                        || (tourStream != null && (object)newTour == null))
                                    {
                                        // A previous plain camera is taken off the list;
                                        // otherwise, for a tour or no previous node, the cell's
                                        // old camera is removed.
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
                                            // Tour steps are loaded between KeepUpToDate and
                                            // DontKeepUpToDate. An empty tour shows an error, puts
                                            // the previous node back as current and selected, and
                                            // skips the request.
                                            newTour.KeepUpToDate();
                                            newTour.TourSteps.GetObjects();
                                            newTour.DontKeepUpToDate();
                                            if (newTour.TourSteps == null || !newTour.TourSteps.HaveObjects())
                                            {
                                                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorTourEmpty", "!strMessageBoxErrorTourEmptyTitle", MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                                                this.currentSelectedVideoStreamerObject = toStop;
                                                this.panelTree.Tree.SelectedNode = toStop as CymeNix.Framework.UI.IFxNode;
                                                requestVideo = false;
                                            }
                                        }

                                        //Request Video
                                        if (requestVideo && !this.noRequestVideo)
                                        {
                                            this.camerasSelection.AddCameraToList(newCamera, false);

                                            // The async state carries the cell position, the tree
                                            // node and the unit. Negative coordinates are clamped
                                            // to 0, so with SelectedPosition (-1,-1) the stream
                                            // goes to cell (0,0). EndGetVideoStream reads this
                                            // position back.
                                            this.asyncResult = 
                                                camera.BeginGetVideoStream(
                                                    new AsyncCallback(this.EndGetVideoStream),
                                                    new SpvGetVideoStreamInfo(
                                                        new Point(Math.Max(0, this.LiveVideoGrid.SelectedPosition.X),
                                                                    Math.Max(0, this.LiveVideoGrid.SelectedPosition.Y)),
                                                        st,
                                                        this.clientConnection.Unit));

                                           //add suport for update tour control toolBar
                                            if ((object)newTour != null)
                                            {
                                                // For tours, the toolbar's quads control is told
                                                // which tour now plays in the selected cell.
                                                this.QuadsToolbar.VideoQuadsControl.UpdateCamera(null, newTour, LiveVideoGrid.SelectedPosition.X, LiveVideoGrid.SelectedPosition.Y);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (System.Exception excpt)
                            {
                                FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetLiveVideo", excpt.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                            }
                        }

                        // For camera nodes the toolbar's quads control is updated even when no
                        // request was made.
                        if (newCamera != null)
                            this.quadsToolbar.VideoQuadsControl.UpdateCamera(newCamera, camera as SpvTour, this.LiveVideoGrid.SelectedPosition.X, this.LiveVideoGrid.SelectedPosition.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Completion callback for every stream request: it places the stream in the cell it was
        /// requested for and keeps recording going across the swap.
        /// </summary>
        public void EndGetVideoStream(IAsyncResult result)
        {
            // Callbacks arrive off the UI thread, so the handler re-posts itself to the framework
            // thread before touching controls.
            if (!FxFramework.Client.IsFxThread)
            {
                FxFramework.Client.BeginInvoke(new AsyncCallback(this.EndGetVideoStream), new object[] { result });
            }
            else
            {
                // Results that are not completed or carry no SpvGetVideoStreamInfo state are
                // ignored.
                if (result != null && result.IsCompleted && result.AsyncState != null)
                {
                    try
                    {
                        SpvGetVideoStreamInfo info = (SpvGetVideoStreamInfo)result.AsyncState;
                        ISpvVideoStream stream = info.StreamGenerator.EndGetVideoStream(result);
                        // The stream gets the session ID that the connection holds for its
                        // camera's unit.
                        if (stream != null && stream.Camera != null && this.clientConnection != null)
                        {
                            SpvCamera cam = (SpvCamera)stream.Camera.GetObject();
                            if (cam != null)
                            {
                                stream.SessionId = this.clientConnection.GetSessionID(cam.Unit);
                            }
                        }

                        int x = info.Point.X;
                        int y = info.Point.Y;
                        
                        // Recording is stopped before the cell's stream is replaced. It restarts
                        // below if it was on before or if RecordAlwaysVideo holds, so the
                        // recording follows the new stream.
                        bool wasRecording = this.quadsToolbar.VideoQuadsControl.IsRecording;
                        if (wasRecording)
                        {
                            this.quadsToolbar.VideoQuadsControl.DoStopRecord();
                        }
                        ((SpvVideoFrameHolder)this.LiveVideoGrid.Items[x, y]).VideoStream = stream;
                        
                        // With no cell selected, the first cell (0,0) becomes selected.
                        if (this.LiveVideoGrid.SelectedPosition.X < 0 || this.LiveVideoGrid.SelectedPosition.Y < 0)
                            this.LiveVideoGrid.SelectedPosition = new Point(0, 0);

                        // A new stream plays at speed 1.
                        if (((SpvVideoFrameHolder)this.LiveVideoGrid.Items[x, y]).VideoStream != null)
                            ((SpvVideoFrameHolder)this.LiveVideoGrid.Items[x, y]).VideoStream.Speed = 1;
                        
                        if (!this.quadsToolbar.VideoQuadsControl.IsRecording)
                        {
                            if (this.RecordAlwaysVideo || wasRecording)
                            {
                                this.quadsToolbar.VideoQuadsControl.DoRecord();
                            }
                        }
                    }
                    catch (System.Exception excpt)
                    {
                        FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorGetLiveVideo", excpt.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                }
            }
        }
       

        private SpvQuadsToolbar quadsToolbar;

        /// <summary>
        /// Toolbar docked to the bottom; its VideoQuadsControl drives layout, camera updates and
        /// recording.
        /// </summary>
        [FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.GroupBox, Dock = DockStyle.Bottom)]
        public SpvQuadsToolbar QuadsToolbar
        {
            get { return this.quadsToolbar; }
            set { this.quadsToolbar = value; }
        }
        /// <summary>
        /// User-driven recording flag, mirrored to the control's LocalRecordingState as 1 or 0.
        /// </summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public bool IsRecordingVideo
        {
            get
            {
                return isRecordingVideo;
            }
            set
            {
                // If the control raises LocalRecordingStateChanged in response, that handler sets
                // this same value, and this equality check stops the round trip.
                if (this.isRecordingVideo != value)
                {
                    this.isRecordingVideo = value;

                    if (isRecordingVideo)
                    {
                        quadsToolbar.VideoQuadsControl.LocalRecordingState = 1;
                    }
                    else
                    {
                        quadsToolbar.VideoQuadsControl.LocalRecordingState = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Assigning a connection builds the tree and the camera list, and hands the connection to
        /// the dome controls and the quads control.
        /// </summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public SpvClientConnection ClientConnection
        {
            get { return this.clientConnection; }
            set
            {
                if (this.clientConnection != value)
                {
                    this.clientConnection = value;
                    this.domeControls.ClientConnection = value;
                    // The tree's single root is the virtual unit of the connection.
                    SpvVirtualUnit vUnit = (SpvVirtualUnit)this.clientConnection.Unit.GetObject();
                    this.panelTree.Tree = new FxTree(new CymeNix.Framework.UI.IFxNode[] { vUnit });
                    this.panelTree.Tree.ExtendedProperties.Add("ExpandConnectedOnly", true);
                    // Only cameras, virtual units, unit trees and tours are listed in the tree.
                    this.Tree.TypesShowed = new Type[] 
                    { 
                        typeof(SpvCamera)
                        , typeof(SpvVirtualUnit)
                        , typeof(SpvUnitTree)
                        , typeof(SpvTour)
                    };

                    // A new camera list is created for each connection and bound to the tree just
                    // built.
                    this.camerasSelection = new SpvManageCamerasSelection();
                    this.camerasSelection.Tree = Tree;
                    // Tree selections are handled only after the tree and camerasSelection exist.
                    this.Tree.SelectedNodeChanged += new EventHandler(this.treeAndInformation_SelectedNodeChanged);
                    quadsToolbar.VideoQuadsControl.Unit = this.clientConnection.Unit;
                    quadsToolbar.VideoQuadsControl.ClientConnection = this.clientConnection;
                }
            }
        }

        /// <summary>
        /// Each time the view is prepared, the start time is reset and the timer restarts, reusing
        /// the existing timer if one is present.
        /// </summary>
        protected override void PrepareForView()
        {
            base.PrepareForView();
            this.initTime = DateTime.Now;

            if (this.timer == null)
            {
                this.timer = new System.Windows.Forms.Timer();
                this.timer.Tick += new EventHandler(this.timer_Tick);
            }

            // Ticks every 1.5 s, while the handler waits for 3 s, so the layout is applied on the
            // second or third tick.
            this.timer.Interval = 1500;
            this.timer.Start();
        }

        /// <summary>
        /// Applies the stored start-up layout once enough time has passed since PrepareForView.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if ((DateTime.Now - this.initTime).TotalSeconds >= 3)
            {
                // Applies the saved layout through SelectedQuad, so its first-time branch switches
                // the grid.
                this.SelectedQuad = this.selectedQuadWhenLoad;
                // Only disabled here; disposal happens on full-screen exit.
                this.timer.Enabled = false;
            }
        }

        /// <summary>
        /// Layout to restore on load, also set the first time SelectedQuad leaves NoneSelected.
        /// </summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public SpvQuadsValue SelectedQuadWhenLoad
        {
            get { return this.selectedQuadWhenLoad; }
            set
            {
                if (this.selectedQuadWhenLoad != value)
                {
                    this.selectedQuadWhenLoad = value;
                }
            }
        }

        /// <summary>
        /// The first change away from NoneSelected switches the control's grid and saves the value
        /// as the load layout. Later changes only store the value and raise SelectedQuadChanged.
        /// Example: NoneSelected to Grid3x3 calls Grid3x3(); Grid3x3 to Grid2x2 just stores it.
        /// </summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public SpvQuadsValue SelectedQuad
        {
            get { return this.selectedQuad; }
            set
            {
                if (this.selectedQuad != value)
                {
                    if (this.selectedQuad == SpvQuadsValue.NoneSelected)  //First time
                    {
                        // The field is set before the layout method is called, so a re-entrant set
                        // from the grid-state handler finds the same value and returns.
                        this.selectedQuad = value;
                        this.selectedQuadWhenLoad = value;
                        switch (this.selectedQuad)
                        {
                            case SpvQuadsValue.Grid2x2:
                                this.quadsToolbar.VideoQuadsControl.Grid2x2();
                                break;
                            case SpvQuadsValue.Grid3x3:
                                this.quadsToolbar.VideoQuadsControl.Grid3x3();
                                break;
                            case SpvQuadsValue.Grid4x4:
                                this.quadsToolbar.VideoQuadsControl.Grid4x4();
                                break;
                            // Any other value, Grid1x1 included, falls back to a single cell.
                            default:
                                this.quadsToolbar.VideoQuadsControl.Grid1x1();
                                break;
                        }

                        // After switching layout, the first cell is selected if none is.
                        Point gridSelection = this.LiveVideoGrid.SelectedPosition;
                        if (gridSelection.X < 0 || this.LiveVideoGrid.SelectedPosition.Y < 0)
                            this.LiveVideoGrid.SelectedPosition = new Point(0, 0);
                    }

                    this.selectedQuad = value;
                    
                    if (this.SelectedQuadChanged != null)
                    {
                        this.SelectedQuadChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler SelectedQuadChanged;

        private SpvVirtualUnitSecurityGroup virtualUnitSecurityGroup;

        /// <summary>
        /// Filled only during full-screen teardown, and null until then.
        /// </summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public SpvVirtualUnitSecurityGroup VirtualUnitSecurityGroup
        {
            get { return this.virtualUnitSecurityGroup; }
        }
     
        /// <summary>
        /// Null once teardown has nulled panelGrid; QueryBeforeClose depends on this.
        /// </summary>
        public SpvLiveVideoGrid LiveVideoGrid
        {
            get
            {
                SpvLiveVideoGrid liveVideoGrid = null;
                if (this.panelGrid != null)
                {
                    liveVideoGrid = this.panelGrid.LiveVideoGrid;
                }
                return liveVideoGrid;
            }
        }

        private SpvPanelGrid panelGrid;

        [FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.GroupBox, SeparationWidth = 4, SeparationHeight = 4)]
        public SpvPanelGrid PanelGridGrid
        {
            get { return this.panelGrid; }
            set
            {
                this.panelGrid = value;
            }
        }

        /// <summary>
        /// Makes the newly selected cell the tracked frame holder, then always raises
        /// SelectedGridPositionChanged.
        /// </summary>
        private void grid_LiveVideoGridPositionChanged(object sender, EventArgs e)
        {
            // A negative coordinate means no cell is selected, and no holder is changed.
            if (this.LiveVideoGrid.SelectedPosition.X >= 0 && this.LiveVideoGrid.SelectedPosition.Y >= 0)
            {
                if (this.LiveVideoGrid.Items != null && this.clientConnection != null)
                {
                    if (this.currentSelectedVideoStreamerObject != null)
                    {
                        // While a tour is current, leaving its cell takes the tour's last camera
                        // off the list.
                        SpvTour selSpvTour = this.currentSelectedVideoStreamerObject as SpvTour;
                        if (selSpvTour != null && this.lastTourCamera != null)
                        {
                            this.camerasSelection.RemoveCameraFromList(this.lastTourCamera);
                        }                     
                    }

                    this.SelectedFrameHolder = (SpvVideoFrameHolder)this.LiveVideoGrid.Items[this.LiveVideoGrid.SelectedPosition.X, this.LiveVideoGrid.SelectedPosition.Y];

                }
            }
            if (this.SelectedGridPositionChanged != null)
            {
                this.SelectedGridPositionChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectedGridPositionChanged;


        #endregion

        /// <summary>
        /// Double-clicking a cell that shows a camera, while the grid has more than one column,
        /// switches to 1x1 with that camera.
        /// </summary>
        private void selectedFrameHolder_MouseDoubleClicked(object sender, EventArgs e)
        {
            if (this.selectedFrameHolder.VideoStream != null
                && this.selectedFrameHolder.VideoStream.Camera != null
                && this.LiveVideoGrid.Items.GetLength(0) > 1)
            {
                  this.quadsToolbar.VideoQuadsControl.UpdateCamera((SpvCamera)this.selectedFrameHolder.VideoStream.Camera.GetObject(), null, 0, 0, SpvQuadsValue.Grid1x1);
                  
                  this.quadsToolbar.VideoQuadsControl.Grid1x1();
            }

        }

        /// <summary>
        /// Method for control the videohandler for the selected video dome streaming
        /// </summary>
        /// <param name="selCamera"></param>
        private void CheckDomeActivation(SpvCamera selCamera)
        {
            // A DomeId of -1 is treated as a camera without dome control, so the controls are
            // hidden.
            if (this.domeControls != null && selCamera != null && selCamera.DomeId != -1)
            {
                SpvSingleUnit unit = selCamera.Unit.GetExcerpt(typeof(SpvSingleUnit)) as SpvSingleUnit;
                this.domeControls.SelectedCamera = selCamera;
                // The dome protocol comes from the camera's unit when it is a single unit, and is
                // null otherwise.
                this.domeControls.DomeName = unit == null ? null : unit.DomeProtocol;
                this.domeControls.ShowControl();
                // The frame holder captures the mouse only while dome controls are shown for it,
                // and is released otherwise.
                this.domeControls.FrameHolder = this.selectedFrameHolder;
                this.selectedFrameHolder.CaptureMouse = true;
            }
            else
            {
                if (this.selectedFrameHolder != null)
                {
                    this.selectedFrameHolder.CaptureMouse = false;
                }
                this.domeControls.HideControl();
            }  
        }

        private SpvVideoFrameHolder selectedFrameHolder;

        /// <summary>
        /// Swapping holders moves the stream and double-click handlers from the old holder to the
        /// new one, releasing the old holder's mouse capture.
        /// </summary>
        private SpvVideoFrameHolder SelectedFrameHolder
        {
            get
            {
                return selectedFrameHolder;
            }
            set
            {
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

                    // Called directly so the stream, tree and dome state match the new holder at
                    // once instead of waiting for its next stream change.
                    this.selectedFrameHolder_VideoStreamChanged(this.selectedFrameHolder, null);

                }

            }
        }

        /// <summary>
        /// Keeps SelectedStream equal to the holder's stream and re-applies stored calibration
        /// whenever it changes.
        /// </summary>
        private void selectedFrameHolder_VideoStreamChanged(object sender, EventArgs e)
        {
            if (this.selectedFrameHolder != null)
            {
                this.SelectedStream = selectedFrameHolder.VideoStream;
                ChangeVideoCalibrationSaveValues(this.SelectedStream);
            }
        }

        private ISpvVideoStream selectedStream;

        /// <summary>
        /// Reached only from selectedFrameHolder_VideoStreamChanged, which has already checked
        /// selectedFrameHolder for null.
        /// </summary>
        private ISpvVideoStream SelectedStream
        {
            get
            {
                return selectedStream;
            }
            set
            {
                if (this.selectedStream != value)
                {
                    if (this.selectedStream != null)
                    {
                        this.selectedStream.CameraChanged -= new SpvCameraChangedEventHandler(this.selectedStream_CameraChanged);
                    }
                    this.selectedStream = value;
                    if (this.selectedStream != null)
                    {
                        // The new stream's resolution goes to the dome controls, and CameraChanged
                        // is tracked so tour camera switches update the list.
                        this.domeControls.Resolution = this.selectedStream.Resolution;
                        this.selectedStream.CameraChanged += new SpvCameraChangedEventHandler(this.selectedStream_CameraChanged);
                    }
                    if (this.quadsToolbar != null)
                    {
                        quadsToolbar.VideoQuadsControl.VideoStream = this.selectedStream;
                    }

                    SpvVideoStream videoStream = (SpvVideoStream)this.selectedStream;

                    SpvTourVideoStream selTour = this.selectedFrameHolder.VideoStream as SpvTourVideoStream;
                    // A plain camera stream selects its camera in the tree and checks for dome
                    // control. A tour stream adds its current camera to the list, remembers it and
                    // selects the tour node. No stream clears the tree selection.
                    if (selTour == null && videoStream != null && videoStream.Camera != null)
                    {
                        this.CheckDomeActivation((SpvCamera)videoStream.Camera.GetFullObject());
                        this.panelTree.Tree.SelectedNode = (FxDBObject)videoStream.Camera.GetDBObject();
                    }
                    else if (selTour != null)
                    {
                        this.camerasSelection.AddCameraToList(selTour.Camera, true);
                        this.lastTourCamera = selTour.Camera;
                        this.panelTree.Tree.SelectedNode = (FxDBObject)selTour.Tour.GetDBObject();
                    }
                    else if (videoStream == null)
                    {
                        this.panelTree.Tree.SelectedNode = null;
                    }

                }
                else
                {
                    // Assigning the same stream again clears the tree selection.
                    this.Tree.SelectedNode = null;
                }
            }
        }

        /// <summary>
        /// Camera that the tour in the selected cell is showing; it is removed from the list when
        /// the selection moves.
        /// </summary>
        private FxReference lastTourCamera;

        /// <summary>
        /// The quads control put a new camera in cell (e.X, e.Y): the camera list is updated,
        /// calibration applied and recording restored.
        /// </summary>
        private void VideoQuadsControl_VideoStreamQuadChanged(object sender, SpvCameraChangedEventArgs e)
        {
            this.camerasSelection.RemoveCameraFromList(e.OldCamera);
            this.camerasSelection.AddCameraToList(e.NewCamera, false);

            if (this.LiveVideoGrid != null)
            {
                SpvVideoFrameHolder selectedquad = (SpvVideoFrameHolder)this.LiveVideoGrid.Items[e.X, e.Y];
                if (selectedquad != null)
                {
                    // The changed cell is adopted as the selected holder only when none is tracked
                    // yet.
                    if (this.SelectedFrameHolder == null)
                    {
                        this.SelectedFrameHolder = selectedquad;
                    }
                    this.ChangeVideoCalibrationSaveValues(selectedquad.VideoStream);
                }

                // Because && binds first, this means IsRecordingVideo, or a selected stream with
                // recording active at the last layout change. The flag is cleared once recording
                // restarts.
                if (this.IsRecordingVideo || this.SelectedStream != null && this.lastDimWasRecording)
                {
                    if (!this.quadsToolbar.VideoQuadsControl.IsRecording)
                    {
                        this.quadsToolbar.VideoQuadsControl.DoRecord();
                        this.lastDimWasRecording = false;
                    }
                }
                if (this.RecordAlwaysVideo && !this.quadsToolbar.VideoQuadsControl.IsRecording)
                {
                    this.quadsToolbar.VideoQuadsControl.DoRecord();
                }
            }
        }

        /// <summary>
        /// A tour moved to another camera: the list is updated and that camera becomes
        /// lastTourCamera.
        /// </summary>
        private void selectedStream_CameraChanged(object sender, SpvCameraChangedEventArgs e)
        {
            this.camerasSelection.RemoveCameraFromList(e.OldCamera);
            // true is passed for tour cameras, as in SelectedStream; direct selections pass false.
            this.camerasSelection.AddCameraToList(e.NewCamera, true);
            this.lastTourCamera = e.NewCamera;
        }

        /// <summary>
        /// Method for change video calibration for the actual selected camera
        /// </summary>
        /// <param name="videoStream"></param>
        private void ChangeVideoCalibrationSaveValues(ISpvVideoStream videoStream)
        {
            // Calibration stored per camera on the connection is applied to the stream, when an
            // entry exists for its camera.
            SpvCamera cam = null;
            if (videoStream != null && videoStream.Camera != null)
            {
                cam = videoStream.Camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                if (this.clientConnection != null && this.clientConnection.CalibrationCamera.ContainsKey(cam))
                {
                    SpvCalibrationValues values = (SpvCalibrationValues)this.clientConnection.CalibrationCamera[cam];

                    if (values != null)
                    {
                        // ushort.MaxValue in a stored value is replaced by the stream's current
                        // value before applying. Example: stored (MaxValue, 40, MaxValue) with
                        // stream brightness 128 and saturation 64 applies (128, 40, 64).
                        if (values.Brightness == ushort.MaxValue)
                            values.Brightness = videoStream.Brightness;
                        if (values.Contrast == ushort.MaxValue)
                            values.Contrast = videoStream.Contrast;
                        if (values.Saturation == ushort.MaxValue)
                            values.Saturation = videoStream.Saturation;

                        videoStream.ChangeVideoCalibration(values.Brightness, values.Contrast, values.Saturation);
                    }
                }
            }
        }

        /// <summary>
        /// Created by the ClientConnection setter, and null before a connection is set.
        /// </summary>
        private SpvManageCamerasSelection camerasSelection;

        [FxProperty(NoDB = true, NoUI = true)]
        public SpvManageCamerasSelection CamerasSelection
        {
            get { return this.camerasSelection; }
        }

        /// <summary>
        /// Clears the camera list, maps the grid state set to 1 to SelectedQuad (checking 2x2, then
        /// 3x3, then 4x4, else 1x1), and records whether recording was on.
        /// </summary>
        private void VideoQuadsControl_GridDimensionChanged(object sender, EventArgs e)
        {
            this.camerasSelection.ClearCamerasList();
            if (quadsToolbar.VideoQuadsControl.Grid2x2State == 1)
            {
                this.SelectedQuad = SpvQuadsValue.Grid2x2;
            }
            else if (quadsToolbar.VideoQuadsControl.Grid3x3State == 1)
            {
                this.SelectedQuad = SpvQuadsValue.Grid3x3;
            }
            else if (quadsToolbar.VideoQuadsControl.Grid4x4State == 1)
            {
                this.SelectedQuad = SpvQuadsValue.Grid4x4;
            }
            else
            {
                this.SelectedQuad = SpvQuadsValue.Grid1x1;
            }

            // Read later by VideoQuadsControl_VideoStreamQuadChanged to restart recording after
            // the layout change.
            this.lastDimWasRecording = quadsToolbar.VideoQuadsControl.IsRecording;
        }

        /// <summary>
        /// Created in the constructor; shown or hidden by CheckDomeActivation and disposed on
        /// full-screen exit.
        /// </summary>
        private SpvDomeControls domeControls;
       
        [FxProperty(NoDB = true, NoUI = true)]
        public SpvDomeControls DomeControls
        {
            get
            {
                return this.domeControls;
            }
        }

        /// <summary>
        /// Set when the grid layout changes during recording, and cleared once recording restarts.
        /// </summary>
        private bool lastDimWasRecording = false;



        /// <summary>
        /// Left empty, so nothing is written when the framework asks this view to save.
        /// </summary>
        public override void Save(bool checkVersion)
        {
            //do nothing.
        }

        /// <summary>
        /// State 1 while not recording sets the user flag and starts recording; state 0 clears it
        /// and stops. State 1 while already recording changes nothing.
        /// </summary>
        private void VideoQuadsControl_LocalRecordingStateChanged(object sender, EventArgs e)
        {
                if (quadsToolbar.VideoQuadsControl.LocalRecordingState == 1 && !quadsToolbar.VideoQuadsControl.IsRecording)
                {
                    this.IsRecordingVideo = true;
                    quadsToolbar.VideoQuadsControl.DoRecord();
                }
                else if (quadsToolbar.VideoQuadsControl.LocalRecordingState == 0)
                {
                    this.IsRecordingVideo = false;
                    quadsToolbar.VideoQuadsControl.DoStopRecord();
                }
        }

        /// <summary>
        /// When local recording is enabled again, recording restarts if RecordAlwaysVideo holds.
        /// </summary>
        private void LiveToolbarsControls_LocalRecordingEnabledChanged(object sender, EventArgs e)
        {
            if (this.RecordAlwaysVideo && !quadsToolbar.VideoQuadsControl.IsRecording)
            {
                quadsToolbar.VideoQuadsControl.DoRecord();
            }
        }
        
        /// <summary>
        /// Reads true when either forced or user recording is on. Turning it on sets
        /// LocalRecordingState to 1; turning it off resets the state to 0 only if the user flag is
        /// clear.
        /// </summary>
        [FxProperty(NoUI = true, NoDB = true)]
        public bool RecordAlwaysVideo
        {
            get { return recordAlwaysVideo || this.isRecordingVideo; }
            set
            {
                if (recordAlwaysVideo != value)
                {
                    recordAlwaysVideo = value;

                    if (recordAlwaysVideo)
                    {
                        quadsToolbar.VideoQuadsControl.LocalRecordingState = 1;
                    }
                    else 
                    {
                        if (!this.IsRecordingVideo)
                        {
                            quadsToolbar.VideoQuadsControl.LocalRecordingState = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the forced flag, not the getter, blocks the user's stop, so recording the user
        /// started alone can still be stopped.
        /// </summary>
        private void VideoQuadsControl_BeforeDoStopRecordByUser(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = recordAlwaysVideo;
        }

  }
}
