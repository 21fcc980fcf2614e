/*
 * Drives a supervisor screen where an operator picks a monitor, a quads layout, a saved monitor
 * configuration or a global presentation, and then sees and edits the cameras shown in each panel.
 * Every selection is resolved to one of the monitor's SpvMonitorQuadsLayout records; the record
 * flagged LastSelected is the monitor's current layout, and ChangeView pushes that record's
 * SpvView into the view wrapper and the camera-selection list. Camera and view changes also go to
 * the client framework through StartQuads and ChangeViewer, gated by sendInfoToVSTv. While the
 * class writes these records itself it sets isChangingHere, so its database listeners ignore its
 * own writes and react only to changes made elsewhere. Dispose must run to remove those listeners
 * and the panel event handlers.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Security;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Access at every level is governed by SpvMonitorSectionPermission.
	/// </summary>
	[FxClass(Viewers = FxClassViewers.Viewer | FxClassViewers.Wizard, Translate = false)]
	[FxAccessPermissions(FxAccessLevel.AllAccessLevels, typeof(SpvMonitorSectionPermission))]

	public class SpvTVMonitors : FxObject, IDisposable
	{
		#region Private Fields
		// Events
		FxFilter spvMonitors;
		/// <summary>
		/// Both filters are kept as fields so Dispose can remove the listeners registered against
		/// them. The quads-layout filter is hooked for updates and inserts only; the monitor filter
		/// is also hooked for deletes.
		/// </summary>
		FxFilter spvMonitorsQuads;

		// Inout Changes
		bool isChangingHere;
	
		//State

		SpvGlobalPresentations globalPresentations;
		/// <summary>
		/// Owns the monitor list, the cameras configuration panel, the cameras panel and the quads
		/// layout panel. The private properties at the end reach all of them through this field and
		/// return null while it is null.
		/// </summary>
		SpvMonitorlistAndCameraPanel monitorlistAndCameraPanel;
		/// <summary>
		/// Created once by CreateTree. Later tree rebuilds only retarget its Tree, so its camera
		/// list survives a switch between tour and non-tour layouts.
		/// </summary>
		SpvManageCamerasSelection camerasSelection;
		/// <summary>
		/// Its Tree root switches between monitor configurations for tour layouts and virtual units
		/// with their cameras for other layouts.
		/// </summary>
		SpvCamerasList camerasList;
		/// <summary>
		/// Placeholder whose info fills the detail pane when no camera is hovered or selected. It
		/// is created on first need and disposed in Dispose.
		/// </summary>
		SpvEmptyObject emptyDetail;
		/// <summary>
		/// Set around programmatic changes of the selected quads layout. The layout handler then
		/// still rebuilds the tree and locks the viewer, but it skips
		/// ChangeViewFromQuadLayoutChange, because the caller loads the view itself.
		/// </summary>
		bool disableViewChanging;
		/// <summary>
		/// Cleared while the tree selection is moved to follow a camera dropped on a panel, so
		/// Tree_SelectedNodeChanged does not reassign that panel a second time.
		/// </summary>
		bool changeCameraAvailable = true;
		/// <summary>
		/// When false, SendQuadInfo and ChangeCamera do nothing. It is cleared while a stored view
		/// is loaded or a monitor row is reselected, so those steps update the screen without
		/// sending anything to the monitor.
		/// </summary>
		bool sendInfoToVSTv = true;

		#endregion

		#region Constructor

		/// <summary>
		/// Order matters here: the panel must exist before any handler is wired, because
		/// Monitorlist, CamerasPanel, QuadsLayoutPanel and CamerasConfigurationPanel are all read
		/// through it.
		/// </summary>
		public SpvTVMonitors()
		{
			// Monitorlist And Camera Panel
			MonitorlistAndCameraPanel = new SpvMonitorlistAndCameraPanel();
			Monitorlist.SelectedMonitorChanged += new EventHandler(Monitorlist_SelectedMonitorChanged);
			Monitorlist.SaveGlobalPresentationFrame.SaveClicked += new EventHandler(SaveGlobalPresentationFrame_SaveClicked);
			
			// CamerasConfigurationPanel
			CamerasPanel.ViewWrapper.SelectedPanelChanged += new EventHandler(ViewWrapper_SelectedPanelChanged);
			CamerasPanel.ViewWrapper.ViewChanged +=new EventHandler(ViewWrapper_ViewChanged);
			CamerasPanel.ViewWrapper.ViewPanelCameraChanged += new ViewPanelCameraChangedEventHandler(ViewWrapper_ViewPanelCameraChanged);

			QuadsLayoutPanel.SelectedQuadsLayoutChanged += new EventHandler(QuadsLayoutPanel_SelectedQuadsLayoutChanged);
			
			CamerasConfigurationPanel.SaveMonitorConfiguration.SaveClicked += new EventHandler(SaveMonitorConfiguration_SaveClicked);
			CamerasConfigurationPanel.ApplyDeleteButtons.ApplyClicked += new EventHandler(ApplyDeleteButtons_ApplyMonitorConfigurationClicked);

			// GlobalPresentations

			GlobalPresentations = new SpvGlobalPresentations();
			GlobalPresentations.SelectedGlobalPresentationChanged += new EventHandler(GlobalPresentations_SelectedGlobalPresentationChanged);

			// Builds CamerasList, its tree and camerasSelection. Unless a tour layout is already
			// selected, the first-time flag leads to the virtual-unit camera tree.
			CreateTree(true);
			// A null node makes PutCameraInView fall back to the selected camera or to the empty
			// placeholder, so the detail pane starts filled.
			camerasList_MouseMoveOnNode(this, new FxIFxNodeNodeArgs(null));
			
			spvMonitors = new FxFilter(typeof(SpvMonitor));
			// Any insert, update or delete of an SpvMonitor record reaches MonitorsChanged, which
			// ignores it while isChangingHere is set.
			FxFramework.Framework.AddEventListener(FxDBOperation.Updated, spvMonitors, new FxRecordUpdatedEventHandler(MonitorsChanged));
			FxFramework.Framework.AddEventListener(FxDBOperation.Deleted, spvMonitors, new FxRecordUpdatedEventHandler(MonitorsChanged));
			FxFramework.Framework.AddEventListener(FxDBOperation.Inserted, spvMonitors, new FxRecordUpdatedEventHandler(MonitorsChanged));

			spvMonitorsQuads = new FxFilter(typeof(SpvMonitorQuadsLayout));
			// Only updates and inserts of SpvMonitorQuadsLayout are watched, and
			// MonitorsQuadsChanged acts only on records flagged LastSelected.
			FxFramework.Framework.AddEventListener(FxDBOperation.Updated, spvMonitorsQuads, new FxRecordUpdatedEventHandler(MonitorsQuadsChanged));
			FxFramework.Framework.AddEventListener(FxDBOperation.Inserted, spvMonitorsQuads, new FxRecordUpdatedEventHandler(MonitorsQuadsChanged));
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Swaps the tree root to match the layout kind: tour layouts list SpvConfigurationMonitor
		/// records, and other layouts list virtual units showing cameras, units and unit trees. The
		/// old tree is unhooked and emptied before the new one gets the same three handlers, so no
		/// handler is attached twice. The layout handler calls this with firstTime false only when
		/// the root does not fit the selected layout. Example: a tour layout selected while the
		/// root still holds virtual units takes the first branch.
		/// </summary>
		private void CreateTree(bool firstTime)
		{
			if (firstTime)
			{
				CamerasList = new SpvCamerasList();
			}
			
			// The root's kind is read from the filter type of its first node, so with firstTime
			// false the tree must already exist here.
			if (IsTourSelected() && ((FxCollection)CamerasList.Tree[0]).Filter.Type == typeof(SpvVirtualUnit))
			{
				if (CamerasList != null && CamerasList.Tree != null)
				{
					// Removing a freshly created delegate works because C# delegate removal
					// matches on target and method, not on the delegate instance.
					CamerasList.Tree.MouseLeave -= new EventHandler(camerasList_MouseLeave);
					CamerasList.Tree.MouseMoveOnNode -= new FxIFxNodeEventHandler(camerasList_MouseMoveOnNode);
					CamerasList.Tree.SelectedNodeChanged -= new EventHandler(Tree_SelectedNodeChanged);
					((ArrayList)CamerasList.Tree).Clear();
					CamerasList.Tree = null;
				}
				this.CamerasList.Tree = new FxTree(new IFxNode[]{new FxCollection(typeof(SpvConfigurationMonitor))});
	                CamerasList.Tree.TypesShowed = new Type[]{typeof(SpvConfigurationMonitor)};
				
				if (firstTime)
				{
					this.camerasSelection = new SpvManageCamerasSelection();
				}
				// camerasSelection follows the tree so its camera marks apply to the new nodes.
				camerasSelection.Tree = CamerasList.Tree;
	
				CamerasList.Tree.MouseLeave += new EventHandler(camerasList_MouseLeave);
				CamerasList.Tree.MouseMoveOnNode += new FxIFxNodeEventHandler(camerasList_MouseMoveOnNode);
				CamerasList.Tree.SelectedNodeChanged += new EventHandler(Tree_SelectedNodeChanged);
			}
			else if ( firstTime || !(((FxCollection)CamerasList.Tree[0]).Filter.Type == typeof(SpvVirtualUnit)))
			{
				// This is the same teardown and rebuild as the tour branch, producing the camera
				// tree instead.
				if (CamerasList != null && CamerasList.Tree != null)
				{
					CamerasList.Tree.MouseLeave -= new EventHandler(camerasList_MouseLeave);
					CamerasList.Tree.MouseMoveOnNode -= new FxIFxNodeEventHandler(camerasList_MouseMoveOnNode);
					CamerasList.Tree.SelectedNodeChanged -= new EventHandler(Tree_SelectedNodeChanged);
					((ArrayList)CamerasList.Tree).Clear();
					CamerasList.Tree = null;
				}
			
				this.CamerasList.Tree = new FxTree(new IFxNode[]{new FxCollection(typeof(SpvVirtualUnit))});
				CamerasList.Tree.TypesShowed = new Type[]{typeof(SpvCamera),typeof(SpvVirtualUnit),typeof(SpvUnitTree)};
			
				if (firstTime)
				{
					this.camerasSelection = new SpvManageCamerasSelection();
				}
				camerasSelection.Tree = CamerasList.Tree;
	
				CamerasList.Tree.MouseLeave += new EventHandler(camerasList_MouseLeave);
				CamerasList.Tree.MouseMoveOnNode += new FxIFxNodeEventHandler(camerasList_MouseMoveOnNode);
				CamerasList.Tree.SelectedNodeChanged += new EventHandler(Tree_SelectedNodeChanged);
			}
		}

		/// <summary>
		/// Reacts to another writer switching a monitor's layout. When an SpvMonitorQuadsLayout
		/// arrives flagged LastSelected and this class did not write it, the screen is reset and
		/// the previously selected monitor is selected again, so its layout and view are read back
		/// from the database.
		/// </summary>
		private void MonitorsQuadsChanged(object sender, FxRecordUpdatedEventArgs e)
		{
			if (!isChangingHere)
			{
				SpvMonitorQuadsLayout spvQuad = (SpvMonitorQuadsLayout)e.Record.GetObject();
				
				if (spvQuad.LastSelected)
				{
					SpvMonitor selectedMonitor = null;
					// Only the first selected row counts, and only when it is an
					// SpvGlobalPresentationMonitor. Its monitor is reloaded in full so that
					// Deleted reflects the database.
					if (Monitorlist != null && Monitorlist.Monitors != null && Monitorlist.Monitors.SelectedRows != null && Monitorlist.Monitors.SelectedRows.Count > 0)
					{
						SpvGlobalPresentationMonitor presentationMonitor = Monitorlist.Monitors.SelectedRows[0] as SpvGlobalPresentationMonitor;
						if (presentationMonitor != null)
						{
							selectedMonitor = (SpvMonitor)presentationMonitor.Monitor.GetFullObject();			
						}
					}
						// Clearing the presentation, monitor, layout and view first means the
						// reselection below starts from an empty screen instead of comparing
						// against stale state.
						GlobalPresentations.GlobalPresentation = null;
						GlobalPresentations.ApplyDeleteButtons.Apply();
						Monitorlist.SelectedMonitor = null;
						QuadsLayoutPanel.SelectedQuadsLayout = null;
						ChangeView(null);
	
					// A monitor deleted in the meantime is left unselected.
					if (selectedMonitor != null && !selectedMonitor.Deleted)
					{
						ArrayList selectMonitors = new ArrayList();
						selectMonitors.Add(selectedMonitor);
						Monitorlist.Monitors.SelectedRows = selectMonitors;
					}
				}
			}
		}

		/// <summary>
		/// Applies the same reset-and-reselect pattern to changes of the monitors themselves. When
		/// the change is the deletion of the selected monitor, both references are dropped so
		/// nothing is reselected.
		/// </summary>
		private void MonitorsChanged(object sender, FxRecordUpdatedEventArgs e)
		{
			if (!isChangingHere)
			{
				{
				SpvMonitor selectedMonitor = null;
				SpvGlobalPresentationMonitor presentationMonitor = null;
				if (Monitorlist != null && Monitorlist.Monitors != null && Monitorlist.Monitors.SelectedRows != null && Monitorlist.Monitors.SelectedRows.Count > 0)
				{
					presentationMonitor = Monitorlist.Monitors.SelectedRows[0] as SpvGlobalPresentationMonitor;
					if (presentationMonitor != null)
					{
						selectedMonitor = (SpvMonitor)presentationMonitor.Monitor.GetFullObject();			
					}
					
					// Equals compares the loaded monitor with the changed record. It only matters
					// for deletes; after updates and inserts the monitor is still reselected.
					if ((selectedMonitor != null) && (e.Operation == FxDBOperation.Deleted) && (selectedMonitor.Equals(e.Record)))
					{
						selectedMonitor = null;
						presentationMonitor = null;
					}
					
				}
					GlobalPresentations.GlobalPresentation = null;
					GlobalPresentations.ApplyDeleteButtons.Apply();
					Monitorlist.SelectedMonitor = null;
					QuadsLayoutPanel.SelectedQuadsLayout = null;
					ChangeView(null);

				// The row put back is the presentation monitor taken from the list, so the same
				// row object is reselected.
				if (presentationMonitor!=null && selectedMonitor != null && !selectedMonitor.Deleted)
				{
					ArrayList selectMonitors = new ArrayList();
					selectMonitors.Add(presentationMonitor);
						Monitorlist.Monitors.SelectedRows = selectMonitors;
					}
				}
			}
		}

		#endregion

		#region Public properties

		[FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.NineBox)]
		public SpvGlobalPresentations GlobalPresentations
		{
			get {	return globalPresentations;		}
			set {	globalPresentations = value;	}
		}

		[FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.NineBox)]
		public SpvMonitorlistAndCameraPanel MonitorlistAndCameraPanel
		{
			get { return monitorlistAndCameraPanel; }
			set { monitorlistAndCameraPanel = value; }
		}
		
		/// <summary>
		/// Docked right by its attribute. CreateTree sets it once, and afterwards only its Tree is
		/// replaced.
		/// </summary>
		[FxPropertyAttribute(NoDB = true, Dock = DockStyle.Right, Wrapper = FxPropertyWrapperStyle.NineBox)]
		public SpvCamerasList CamerasList
		{
			get	{	return camerasList;	}
			set	{	camerasList = value; }
		}

		#endregion

		#region Camera Tree Panel Events

		/// <summary>
		/// Hovering shows the hovered node's camera details. The constructor calls this with a null
		/// node.
		/// </summary>
		private void camerasList_MouseMoveOnNode(object sender, FxIFxNodeNodeArgs e)
		{
			PutCameraInView(e.Node);
		}

		/// <summary>
		/// Fills the cameras list's info pane by priority: a hovered SpvCamera first, then the
		/// tree's selected SpvCamera, then the empty placeholder. A node counts only if it is an
		/// SpvCamera and also an IInfoProvider. Example: hovering a unit while camera C is selected
		/// shows C's info, and leaving the tree shows C's info again.
		/// </summary>
		private void PutCameraInView(IFxNode node)
		{
			bool cameraDetailShow = false;
			ArrayList detailCollection = new ArrayList();

			if (node != null)
			{
				IInfoProvider infoProvider = node as IInfoProvider;
				if ((infoProvider != null) && ( node is SpvCamera))
				{
					FxObject infoObject = infoProvider.GetInfoObject();
					detailCollection.Add(infoObject);
					CamerasList.InfoObject = new FxDetail(detailCollection);
					cameraDetailShow = true;
				}
			}

			// Reached when the hovered node is null or not a camera.
			if ((!cameraDetailShow) && (CamerasList.Tree.SelectedNode != null))
			{
				IInfoProvider infoProvider = CamerasList.Tree.SelectedNode as IInfoProvider;
				if ((infoProvider != null) && ( CamerasList.Tree.SelectedNode is SpvCamera))
				{
					FxObject infoObject = infoProvider.GetInfoObject();
					detailCollection.Add(infoObject);
					CamerasList.InfoObject = new FxDetail(detailCollection);
					cameraDetailShow = true;
				}	
			}

			if (!cameraDetailShow)
			{
				// The placeholder info is set only when the pane does not already start with an
				// SpvEmptyObject, so moving over several non-camera nodes does not rebuild the
				// detail each time.
				if(CamerasList.InfoObject == null || CamerasList.InfoObject.Count < 0 ||  CamerasList.InfoObject[0].GetType() != typeof(SpvEmptyObject))
				{
					if (emptyDetail == null)
					{
						emptyDetail = new SpvEmptyObject();
					}
					FxObject infoObject = emptyDetail.GetInfoObject();
					detailCollection.Add(infoObject);
					CamerasList.InfoObject = new FxDetail(detailCollection);
				}
			}
		}

		/// <summary>
		/// On leaving the tree the pane returns to the selected node, or to the placeholder when
		/// that node is not a camera.
		/// </summary>
		private void camerasList_MouseLeave(object sender, EventArgs e)
		{
			PutCameraInView(CamerasList.Tree.SelectedNode);
		}

		#endregion

		#region Configuration Monitor Panel Events

		/// <summary>
		/// Applies whatever object the configuration panel holds to the selected monitor. A tour
		/// monitor is applied as a tour template; a monitor configuration has its view checked and
		/// then loaded onto the monitor. If the configuration's view fails CheckView, the user
		/// chooses: Yes deletes the configuration, No repairs the view by adding the missing panels
		/// before applying it.
		/// </summary>
		private void ApplyDeleteButtons_ApplyMonitorConfigurationClicked(object sender, EventArgs e)
		{
			if (CamerasConfigurationPanel.MonitorConfiguration != null)
			{
				SpvConfigurationMonitor spvConfiguration = CamerasConfigurationPanel.MonitorConfiguration.GetObject() as SpvConfigurationMonitor;
				// Both casts run on the same object, and the tour case is checked first.
				SpvTourMonitor spvTourMonitor = CamerasConfigurationPanel.MonitorConfiguration.GetObject() as SpvTourMonitor;
				if(spvTourMonitor != null)
				{//Generacion de la tor
					ApplyTourMonitorConfiguration(spvTourMonitor);
				}
				else if (spvConfiguration != null)
				{//Aplicar Monitor configuration
					//Verify
					spvConfiguration = (SpvConfigurationMonitor)spvConfiguration.GetFullObject();					
					
					// A selected monitor is needed because ChangeViewFromMonitorConfiguration
					// writes that monitor's layout records.
					if (spvConfiguration != null && spvConfiguration.View != null && Monitorlist.SelectedMonitor != null)
					{
						bool goAhead = true;
						if (!CheckView(spvConfiguration.View))
						{
							DialogResult result = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxDeleteCorruptedView", "!strMessageBoxCorruptedView", MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo, 0);
							if (result == DialogResult.Yes)
							{
								// Yes removes the configuration through the panel's delete-button
								// logic, and nothing is applied.
								CamerasConfigurationPanel.ApplyDeleteButtons.Remove();
								goAhead = false;
							}
							else
							{
								// Repair step: every SpvPanel of the view's layout that has no
								// SpvViewPanel in this view gets a new empty one, added to an edit
								// clone that is saved once. Example: a four-panel layout whose
								// view holds three panels gains one panel for the missing one.
								SpvView newView = (SpvView)spvConfiguration.View.GetEditClone();
								
								FxCollection viewPanels = new FxCollection(typeof(SpvViewPanel));
								viewPanels.AddCondition("View",FxOperator.Equal,spvConfiguration.View);
								viewPanels.GetObjects();

								FxCollection panels = new FxCollection(typeof(SpvPanel));
								panels.GetObjects();

								// Panels are matched to the layout by their QuadsLayout field
								// equalling the view's ViewType.
								IList panelsFilter = panels.SearchObjects("QuadsLayout",FxOperator.Equal,((SpvView)spvConfiguration.View.GetObject()).ViewType);
								SpvViewPanel viewPanel;

								foreach (SpvPanel panel in panelsFilter)
								{
									bool isAvaliable = false;
									foreach (SpvViewPanel actualViewPanel in viewPanels.Objects)
									{
										if (object.Equals(actualViewPanel.Panel,panel))
										{
											isAvaliable = true;
											break;
										}
									}

									if (!isAvaliable)
									{
										viewPanel = new SpvViewPanel();
										viewPanel.View = spvConfiguration.View;
										viewPanel.Panel = panel;
										newView.InsertChildObject(viewPanel);
									}
								}
								// Saving the edit clone persists the inserted child panels with
								// it.
								newView.Save();
								
							}
						}
						if (goAhead)
						{
							try
							{
								// The flag is set so the database listeners ignore the records
								// written while applying. The finally block clears it even after
								// an error, and the error itself is only traced.
								isChangingHere = true;
								ChangeViewFromMonitorConfiguration();
							}
							catch (Exception exc)
							{
								Trace.WriteLine("Error applying monitor configuration: " + exc.Message);
							}
							finally
							{
								isChangingHere = false;
							}
						}
					}
				}
			}
		}

		#endregion

		#region Quads Layout Panel Events

		/// <summary>
		/// Returns the first layout whose IsTour is true, or null when none exists.
		/// ApplyTourMonitorConfiguration depends on this result.
		/// </summary>
		private SpvQuadsLayout GetTourQuadLayout()
		{
			SpvQuadsLayout tourQuad = null;
			FxCollection tours = new FxCollection(typeof(SpvQuadsLayout));
			tours.GetObjects();
			if(tours.HaveObjects())
			{
				foreach (SpvQuadsLayout tour in tours.Objects)
				{
					if (tour.IsTour())
					{
						tourQuad = tour;
						break;
					}
				}
			}
		
			return tourQuad;
		}

		/// <summary>
		/// Runs whenever the layout selection changes, including programmatic sets. It first
		/// rebuilds the tree if the root does not fit the layout kind. Then, unless
		/// disableViewChanging is set, it loads or creates the selected monitor's record for this
		/// layout. Finally it locks the tree viewer when no layout, or a zero-panel non-tour
		/// layout, is selected.
		/// </summary>
		private void QuadsLayoutPanel_SelectedQuadsLayoutChanged(object sender, EventArgs e)
		{
			if (QuadsLayoutPanel.SelectedQuadsLayout != null)
			{
				if (CamerasList != null && CamerasList.Tree != null)
				{
					// Rebuild when a tour is selected but the root holds virtual units, or when a
					// non-tour layout is selected but the root holds something else. Matching
					// combinations keep the current tree.
					if ((IsTourSelected() && ((FxCollection)CamerasList.Tree[0]).Filter.Type == typeof(SpvVirtualUnit)) ||
						(!(((FxCollection)CamerasList.Tree[0]).Filter.Type == typeof(SpvVirtualUnit)) && (!IsTourSelected())))
					{
						CreateTree(false);
					}	
				}
			
				if (!disableViewChanging)
				{
					try
					{
						isChangingHere = true;
						// Needs a selected monitor; without one, the failure is caught and only
						// traced.
						ChangeViewFromQuadLayoutChange();
					}
					catch (Exception exc)
					{
						Trace.WriteLine("Error changing quad layout: " + exc.Message);
					}
					finally
					{
						isChangingHere = false;
					}
				}
			}

			// Example: a non-tour layout with PanelsNumber 0 locks the viewer, while a tour layout
			// unlocks it whatever its panel count.
			if ((QuadsLayoutPanel.SelectedQuadsLayout == null || ((SpvQuadsLayout)QuadsLayoutPanel.SelectedQuadsLayout.GetObject()).PanelsNumber == 0) && !IsTourSelected())
			{
				CamerasList.Tree.LockedViewer = true;
			}
			else
			{
				CamerasList.Tree.LockedViewer = false;
			}
		}
		#endregion
		
		#region Cameras Panel Events
		
		/// <summary>
		/// Assigns the node chosen in the tree to the wrapper's selected panel. For a camera, the
		/// old camera leaves the selection list and the new one joins it, the panel record is
		/// updated, the cached copy replaces the panel in the wrapper, and ChangeCamera sends it to
		/// the monitor. A zero-panel layout clears the panel's camera instead. A monitor
		/// configuration node, shown in the tour tree, is added to the wrapper.
		/// </summary>
		private void Tree_SelectedNodeChanged(object sender, EventArgs e)
		{
			if (CamerasList.Tree.SelectedNode != null && changeCameraAvailable)
			{
				ISpvVideoStreamGenerator device = CamerasList.Tree.SelectedNode as ISpvVideoStreamGenerator;
				if (device != null)
				{
					SpvCamera spvCamera = device as SpvCamera;
					if (spvCamera != null && CamerasPanel.ViewWrapper != null && CamerasPanel.ViewWrapper.SelectedPanel != null)
					{
						// Assumes a layout is selected. A camera is assigned only when it differs
						// from the panel's current camera.
						if (((SpvQuadsLayout)QuadsLayoutPanel.SelectedQuadsLayout.GetObject()).PanelsNumber == 0)
						{
							SpvViewPanel newViewPanel = (SpvViewPanel)CamerasPanel.ViewWrapper.SelectedPanel.GetEditClone();
							newViewPanel.Camera = null;
							newViewPanel.Update();
						}
						else if (!spvCamera.Equals(CamerasPanel.ViewWrapper.SelectedPanel.Camera))
						{
							camerasSelection.RemoveCameraFromList(CamerasPanel.ViewWrapper.SelectedPanel.Camera);
							camerasSelection.AddCameraToList(spvCamera, false);
							SpvViewPanel newViewPanel = (SpvViewPanel)CamerasPanel.ViewWrapper.SelectedPanel.GetEditClone();

							newViewPanel.Camera = (FxReference)spvCamera;
							newViewPanel.Update();
							// After Update the cached version is read back, so the wrapper and
							// ChangeCamera work with the stored object rather than the edit clone.
							newViewPanel = (SpvViewPanel)newViewPanel.GetCachedVersion();
							CamerasPanel.ViewWrapper.ChangeViewPanelInSelectedWrapper(newViewPanel);
							
							ChangeCamera(newViewPanel);
						}
					}
				}
				else
				{
					SpvConfigurationMonitor spvConfigurationMonitor = CamerasList.Tree.SelectedNode as SpvConfigurationMonitor;
					if (spvConfigurationMonitor != null )
					{
						CamerasPanel.ViewWrapper.AddConfigurationMonitor(spvConfigurationMonitor);
					}	
				}

				// Refreshes the info pane for the new selection.
				camerasList_MouseMoveOnNode(sender, new FxIFxNodeNodeArgs(CamerasList.Tree.SelectedNode));//Refresh Camera info
			}
		}
		#endregion
		
		#region Global Presentations Panel Events
		/// <summary>
		/// Loads a global presentation. For every monitor it selects that has a view, the view is
		/// sent to that monitor and copied into the monitor's layout record by ReplaceSelectedView.
		/// The first such monitor is also selected in the list so its view appears on screen.
		/// </summary>
		private void GlobalPresentations_SelectedGlobalPresentationChanged(object sender, EventArgs e)
		{ //Cuando Cambio la GP, se reflejan los datos en los monitores.
			// firstM limits the list reselection to the first monitor handled.
			bool firstM = true;
			if (GlobalPresentations.GlobalPresentation != null)
			{
				Monitorlist.GlobalPresentation = (SpvGlobalPresentation)GlobalPresentations.GlobalPresentation.GetObject();
				IList monitors = Monitorlist.GlobalPresentation.GetSelectedMonitors();
				SpvGlobalPresentationMonitor globalPresentationMonitor;
				IList presentationMonitorList;
				foreach (SpvMonitor monitor in monitors)
				{
					globalPresentationMonitor = Monitorlist.GlobalPresentation.GetPresentationMonitor(monitor);
				
					if (globalPresentationMonitor != null && globalPresentationMonitor.View != null)
					{
						SendQuadInfo(globalPresentationMonitor.View, monitor);
						try
						{
							isChangingHere = true;
							ReplaceSelectedView(monitor, globalPresentationMonitor.View);

						}
						catch (Exception exc)
						{
							Trace.WriteLine("Error changing global presentation: " + exc.Message);
						}
						finally
						{
							isChangingHere = false;
						}

						if (firstM)
						{
							firstM = false;
							presentationMonitorList = new ArrayList();
							presentationMonitorList.Add(monitor);

							// Sending is disabled because the view was just sent above. Assigning
							// null first clears the selection, so the following assignment starts
							// from no selected rows.
							sendInfoToVSTv = false;
							Monitorlist.Monitors.SelectedRows = null; //INFOPANE
							Monitorlist.Monitors.SelectedRows = presentationMonitorList;//INFOPANE
							sendInfoToVSTv = true;

                            
						}
					}
				}
			}
			else
			{
				Monitorlist.GlobalPresentation = null;
			}
		}

		/// <summary>
		/// Loads the selected monitor's current view onto the screen. Without a selected monitor,
		/// only the configuration panel is cleared.
		/// </summary>
		private void Monitorlist_SelectedMonitorChanged(object sender, EventArgs e)
		{
			if (Monitorlist.SelectedMonitor != null && Monitorlist.SelectedMonitor.Monitor != null)
			{
				CamerasConfigurationPanel.SelectedMonitor = Monitorlist.SelectedMonitor;
				
				try
				{
					isChangingHere = true;
					ChangeViewFromGlobalPresentationMonitor();
				}
				catch (Exception exc)
				{
					Trace.WriteLine("Error changing monitor: " + exc.Message);
				}
				finally
				{
					isChangingHere = false;
				}
			}
			else
			{
				CamerasConfigurationPanel.SelectedMonitor = null;
			}
		}

		/// <summary>
		/// Keeps the tree in step with the wrapper: the unit of the selected panel's camera is
		/// expanded and the camera selected, or else the tree selection is cleared. Setting
		/// SelectedNode raises Tree_SelectedNodeChanged, which reassigns the panel only when the
		/// node differs from the panel's camera.
		/// </summary>
		private void ViewWrapper_SelectedPanelChanged(object sender, EventArgs e)
		{
			SpvCamera selectedCamera = null;

			if (CamerasPanel.ViewWrapper.SelectedPanel != null && CamerasPanel.ViewWrapper.SelectedPanel.Camera != null)
			{
				selectedCamera = (SpvCamera)CamerasPanel.ViewWrapper.SelectedPanel.Camera.GetObject();

				CamerasList.Tree.ExpandNode((IFxNode)selectedCamera.Unit.GetObject());
				CamerasList.Tree.SelectedNode = selectedCamera as IFxNode;
				
			}
			else	
			{
				CamerasList.Tree.SelectedNode = null;
			}
		}

		/// <summary>
		/// Sends the whole view to the selected monitor whenever the wrapper reports a new view,
		/// subject to the sendInfoToVSTv check inside SendQuadInfo.
		/// </summary>
		private void ViewWrapper_ViewChanged(object sender, EventArgs e)
		{
			if(CamerasPanel.ViewWrapper.View != null && Monitorlist.SelectedMonitor != null)
				SendQuadInfo(CamerasPanel.ViewWrapper.View, (SpvMonitor)Monitorlist.SelectedMonitor.Monitor.GetObject());
		}

		/// <summary>
		/// Saves what the wrapper shows under the name typed in the configuration panel. Tour
		/// layouts are saved as tour templates; other layouts become an SpvConfigurationMonitor
		/// pointing at a fresh copy of the view. If the name already exists the user is asked to
		/// overwrite: Yes replaces that configuration's view, No stops.
		/// </summary>
		private void SaveMonitorConfiguration_SaveClicked(object sender, EventArgs e)
		{
			if (Monitorlist.SelectedMonitor != null)
			{
				if (IsTourSelected())
				{
					SaveTourMonitorConfiguration();
				}
				else
				{
					SpvConfigurationMonitor exists = null;
                    bool baux = false;
                    FxCollection monitors = new FxCollection(typeof(SpvConfigurationMonitor));
					monitors.GetObjects();
					
					// The loop stops at the first configuration with the typed name, whatever the
					// answer. exists stays null when the user declines.
					foreach (SpvConfigurationMonitor monitor in monitors.Objects)
				    {
				    	if (monitor.Name == CamerasConfigurationPanel.SaveMonitorConfiguration.MonitorConfigurationName)
						{
							baux = true;
							DialogResult result = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strOverwriteMonitorConfiguration", "!strObjectsAlreadyExists", MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo, 0);
							if (result == DialogResult.Yes)
					    	{
								exists = (SpvConfigurationMonitor)monitor.GetEditClone();
					    	}
							else
							{
								break;
							}
							break;
						}
				    }
				
				    // Proceeds when no name matched, or when a match was accepted for overwrite
				    // (baux true and exists set). A declined match skips the save.
				    if ((baux && exists != null) || (!baux))
				    {
						// The copy is named "View_", then the layout name, then "_MC", and it
						// keeps the wrapper view's panels and cameras.
						SpvView newView = CreateViewObject("View_" + ((SpvQuadsLayout)CamerasPanel.ViewWrapper.View.ViewType.GetObject()).Name + "_MC", CamerasPanel.ViewWrapper.View, CamerasPanel.ViewWrapper.View.ViewType);
				    	if(baux && exists != null )
				    	{
							// The old view is deleted only after the configuration points at the
							// new one and has been updated.
							FxReference oldId = exists.View;
				    		exists.View = new FxReference(typeof(SpvView), newView.Id);
							exists.State = exists.GetNewState();
							exists.Update();	
							oldId.Delete();
							CamerasConfigurationPanel.MonitorConfiguration = (SpvConfigurationMonitor)exists.GetCachedVersion();
				    	}
				    	else
				    	{
	    					SpvConfigurationMonitor newSpvConfigurationMonitor = new SpvConfigurationMonitor();
	    					newSpvConfigurationMonitor.Name = CamerasConfigurationPanel.SaveMonitorConfiguration.MonitorConfigurationName;
	    					newSpvConfigurationMonitor.View = new FxReference(typeof(SpvView), newView.Id);
							newSpvConfigurationMonitor.State = newSpvConfigurationMonitor.GetNewState();
				    		newSpvConfigurationMonitor.Insert();
							CamerasConfigurationPanel.MonitorConfiguration = (SpvConfigurationMonitor)newSpvConfigurationMonitor.GetCachedVersion();
				    	}
				    	// Clearing the name completes the save in the panel.
				    	CamerasConfigurationPanel.SaveMonitorConfiguration.MonitorConfigurationName = string.Empty;
			  	 	}
			  	}
			}
		 }

		/// <summary>
		/// Saves the monitors selected in the list as a global presentation under the typed name,
		/// each with a copy of its monitor's current view. When an existing presentation is
		/// overwritten, monitors already in it get a new view copy, newly selected monitors are
		/// added, and monitors no longer selected are removed. Replaced views are deleted after the
		/// save.
		/// </summary>
		private void SaveGlobalPresentationFrame_SaveClicked(object sender, EventArgs e)
		{
			if (Monitorlist.GlobalPresentation != null)
			{
				SpvGlobalPresentation exists = null;
                bool baux = false;
                FxCollection presentaciones = new FxCollection(typeof(SpvGlobalPresentation));
                presentaciones.GetObjects();
				SpvGlobalPresentation gp = null;
				
			    // Stops at the first presentation with the typed name. Declining leaves exists
			    // null, so nothing is saved.
			    foreach (SpvGlobalPresentation pres in presentaciones.Objects)
				{
					if (pres.Name == Monitorlist.SaveGlobalPresentationFrame.GlobalPresentationName)
					{
						baux = true;
						DialogResult result = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strOverwriteGlobalPresentation", "!strGlobalPresentationExists", MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo, 0);
						if (result == DialogResult.Yes)
						{
							exists = (SpvGlobalPresentation)pres.GetEditClone();
							break;
						}
						else
						{
							break;
						}
					}
				}

				if ((baux && exists != null) || (!baux))
				{
					ArrayList oldViews = new ArrayList();
					if (!baux)
					{
						gp = new SpvGlobalPresentation();
						gp.Name = Monitorlist.SaveGlobalPresentationFrame.GlobalPresentationName;
					}

					FxCollection Monitores = new FxCollection(typeof(SpvMonitor));
					// All monitors are walked, so the outer loop decides for each monitor whether
					// it is selected, kept or removed.
					Monitores.GetExcerpts(typeof(SpvMonitor));
					
					//genero lista de monitores q estan incluidos en la GP
					IList globalPresentationMonitors;
					// These are the monitors already in the presentation: taken from the stored
					// one when overwriting, otherwise from the one on screen.
					if (baux)
					{
						globalPresentationMonitors = exists.GetSelectedMonitors();
					}
					else
					{
						globalPresentationMonitors = Monitorlist.GlobalPresentation.GetSelectedMonitors();
					}
				
					
					foreach (SpvMonitor mon in Monitores.Objects)
					{
						bool mFound = false;

						if (Monitorlist.MonitorsSelected != null)
						{
							foreach (SpvGlobalPresentationMonitor monitor in Monitorlist.MonitorsSelected)
							{
								SpvGlobalPresentationMonitor newVersion;
								// A row that is already an edit clone is used as is; other rows
								// are cloned before being changed.
								if (monitor.IsEditClone)
								{
									newVersion = monitor;
								}
								else
								{
									newVersion = (SpvGlobalPresentationMonitor)monitor.GetEditClone();
								}
								SpvMonitor selMonitor = (SpvMonitor)monitor.Monitor.GetObject();
								if ((selMonitor).Equals(mon))
								{
									mFound = true;

									// New presentation: each selected monitor's row is attached to
									// gp with a fresh view copy.
									if (!baux) //Si nueva GP
									{
										newVersion.GlobalPresentation = (FxReference)gp;

										SpvView selectedView = GetSelectedViewCopyFromMonitor(mon);

										newVersion.View = new FxReference(typeof(SpvView), selectedView.Id);
										gp.InsertChildObject(newVersion);
									}
									else//Si Actualizo GP
									{
										// Overwrite of a monitor already in the presentation: its
										// stored row gets a new view, and its old view is queued
										// for deletion.
										if (globalPresentationMonitors.Contains(mon))
										{
											SpvGlobalPresentationMonitor oldMfound = exists.GetPresentationMonitor(mon);
											SpvGlobalPresentationMonitor oldMfoundEC = (SpvGlobalPresentationMonitor)oldMfound.GetEditClone();
											if (oldMfoundEC.View != null)
											{
												oldViews.Add(oldMfoundEC.View);
											}

											// A row that never had a view gets a default view of
											// the selected layout, with "GPM" appended to its
											// name. Otherwise the monitor's current view is
											// copied.
											if (newVersion.View == null) //Primera vez, no tenia info.
											{
												SpvView nuevaVista = CreateDefaultViewFromSelectedQuadLayout(false);
												
												oldMfoundEC.View = new FxReference(typeof(SpvView), nuevaVista.Id);
												
												SpvView viewAux = (SpvView)oldMfoundEC.View.GetObject();
												SpvView viewnewAux  = (SpvView)((FxObject)viewAux).GetEditClone();
												
												viewnewAux.Name = viewnewAux.Name + "GPM"; 
												((FxObject)viewnewAux).Update();
											
											}
											else
											{
												SpvView selectedView = GetSelectedViewCopyFromMonitor(mon);
												oldMfoundEC.View = new FxReference(typeof(SpvView), selectedView.Id);
											}
											
											oldMfoundEC.Update();
											
										}
										else//Nueva Vista Agregada.
										{
											// A monitor newly added to an existing presentation
											// gets a new row.
											newVersion.GlobalPresentation = new FxReference(typeof(SpvGlobalPresentation), exists.Id);

											SpvView selectedView = GetSelectedViewCopyFromMonitor(mon);

											newVersion.View = new FxReference(typeof(SpvView), selectedView.Id);
											exists.InsertChildObject(newVersion);
										}
									}
									break;
								}
							}
						}

						// A monitor that was in the presentation but is no longer selected loses
						// its row, and its view is queued for deletion.
						if (baux && !mFound && globalPresentationMonitors != null && globalPresentationMonitors.Contains(mon))
						{
							SpvGlobalPresentationMonitor oldMfound = exists.GetPresentationMonitor(mon);
							if (oldMfound != null)
							{
								exists.DeleteChildObject(oldMfound);
							}

							oldViews.Add(oldMfound.View);
						}
					}

					if (baux)
					{
						// Views are deleted only after the presentation is saved, so saved rows
						// never point at a removed view.
						exists.Save();
						Monitorlist.GlobalPresentation = exists;
						foreach (FxReference viewdel in oldViews)
						{
							viewdel.Delete();
						}
					}
					else
					{
						gp.Save();
						Monitorlist.GlobalPresentation = (SpvGlobalPresentation)gp.GetCachedVersion();
					}
					// Setting the presentation selector to the saved record can raise
					// SelectedGlobalPresentationChanged, which sends the views to the monitors.
					GlobalPresentations.GlobalPresentation = new FxReference(typeof(SpvGlobalPresentation), Monitorlist.GlobalPresentation.Id);

					Monitorlist.SaveGlobalPresentationFrame.GlobalPresentationName = string.Empty;
				}
			}
		}

		//Monitor view changed - cambio una panel interno
		private void ViewWrapper_ViewPanelCameraChanged(object sender, ViewPanelCameraChangedEventArgs e)
		{
			// Handles a camera dropped on a panel of the wrapper; e carries the panel and both
			// cameras. The panel record is updated and its cached version is returned through
			// e.ViewPanel. The camera is then sent to the monitor, the selection list swaps the
			// cameras, and the tree moves to the new camera. Zero-panel layouts clear the panel's
			// camera instead.
			if (e.ViewPanel != null && Monitorlist.SelectedMonitor != null)
			{
				SpvViewPanel newViewPanel = (SpvViewPanel)e.ViewPanel.GetEditClone();
				if (((SpvQuadsLayout)QuadsLayoutPanel.SelectedQuadsLayout.GetObject()).PanelsNumber == 0)
				{
					newViewPanel.Camera = null;
					newViewPanel.Update();
				}
				else
				{
					newViewPanel.Camera = e.NewCamera;
					newViewPanel.Update();
					newViewPanel = (SpvViewPanel)newViewPanel.GetCachedVersion();
					e.ViewPanel = newViewPanel;

					ChangeCamera(newViewPanel);

					camerasSelection.RemoveCameraFromList(e.OldCamera);
					// La version en cache recibe la camara cuando llega el aviso del servidor: se usa la camara soltada
					camerasSelection.AddCameraToList(e.NewCamera, false);
					// Cleared while the tree follows the dropped camera, so
					// Tree_SelectedNodeChanged does not assign it again.
					changeCameraAvailable = false;
					SpvCamera spvSelectedCamera = (SpvCamera)e.NewCamera.GetObject();

					CamerasList.Tree.ExpandNode((IFxNode)spvSelectedCamera.Unit.GetObject());
					CamerasList.Tree.SelectedNode = spvSelectedCamera;

					changeCameraAvailable = true;
				}
			} 

		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Acts only for monitors with ShowAlarmVideo. When the client's alarm-video state is
		/// CancelAVA or WaitingMonitor, it is switched to CancelMonitor and true is returned, which
		/// tells ChangeCamera to resend the whole view.
		/// </summary>
		private bool CancelMonitorCapture(SpvMonitor monitor)
		{
			bool result = false;
			if (monitor.ShowAlarmVideo)
			{
				if (FxFramework.Client.MonitorVAVState == FxMonitorVAVState.CancelAVA || FxFramework.Client.MonitorVAVState == FxMonitorVAVState.WaitingMonitor)
				{
					FxFramework.Client.MonitorVAVState = FxMonitorVAVState.CancelMonitor;
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Sends a view to a monitor through StartQuads, using the monitor's address string. Views
		/// whose layout is a tour are not sent, though a pending alarm capture is still cancelled.
		/// Failures are shown in an error message box with the inner exception.
		/// </summary>
		private void SendQuadInfo(FxReference view,SpvMonitor monitor)
		{
			
			if (sendInfoToVSTv && view != null && monitor != null)
			{
				CancelMonitorCapture(monitor);
				bool exec = true;
				 SpvView  spvView = view.GetObject() as SpvView;
				 if (spvView != null && spvView.ViewType != null)
				 {
					 SpvQuadsLayout spvQuadsLayout = spvView.ViewType.GetObject() as SpvQuadsLayout;
					 if (spvQuadsLayout != null)
					 {//Cuadro de Tour No usa Multimonitor
						 if (spvQuadsLayout.IsTour())
						 {
							exec = false;
						 }
					 }
				 }
				if (exec)
				{
					try
					{
						string yp = monitor.IPAddressString;
						((SpvClient)FxFramework.Framework).StartQuads(view, yp);
					}
					catch (Exception e)
					{
						FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorChangingMonitorView", e.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
					}
				}
			}
		}

		/// <summary>
		/// Sends one panel's camera to the selected monitor through ChangeViewer, so it requires
		/// Monitorlist.SelectedMonitor. If the call also cancelled an alarm capture, the full view
		/// is sent afterwards.
		/// </summary>
		private void ChangeCamera(SpvViewPanel viewPanel)
		{
			if (sendInfoToVSTv && viewPanel != null)
			{
				try
				{
					SpvMonitor selMonitor = Monitorlist.SelectedMonitor.Monitor.GetObject() as SpvMonitor;
					bool val = CancelMonitorCapture(selMonitor);
					
					((SpvClient)FxFramework.Framework).ChangeViewer(viewPanel, selMonitor.IPAddressString);
					if (val)
					{
						SendQuadInfo(CamerasPanel.ViewWrapper.View, selMonitor);
					}
				}
				catch (Exception e)
				{
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorChangingMonitorCamera", e.InnerException, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
				}
			}
		}

		/// <summary>
		/// Returns true only when a layout is selected and it reports IsTour. A missing panel or
		/// selection gives false.
		/// </summary>
		private bool IsTourSelected()
		{
			SpvQuadsLayout selectedQuad = null;
			bool isTour = false;
			if (QuadsLayoutPanel != null && QuadsLayoutPanel.SelectedQuadsLayout != null)
			{
				selectedQuad = QuadsLayoutPanel.SelectedQuadsLayout.GetObject() as SpvQuadsLayout;
				if (selectedQuad != null)
				{
					isTour = selectedQuad.IsTour();
				}
			}

			return isTour;
		}

		/// <summary>
		/// Order matters: the selection list is cleared before the wrapper gets the new view. It is
		/// then filled from a clone of the wrapper's cameras, so later changes to one list do not
		/// affect the other. A null view empties the wrapper.
		/// </summary>
		private void ChangeView(SpvView view)
		{
			camerasSelection.ClearCamerasList();
			CamerasPanel.ViewWrapper.View = view;
			camerasSelection.SelectedCameras = (ArrayList)CamerasPanel.ViewWrapper.SelectedCameras.Clone();
		}

		/// <summary>
		/// Saves a new view with the given name and layout, whose panels copy each panel and camera
		/// of the source view. For a tour layout a default tour is then created and attached, so in
		/// that case the returned object is a saved edit clone.
		/// </summary>
		private SpvView CreateViewObject(string viewName, FxReference view, FxReference viewType)
		{
			SpvView newView = new SpvView();
			newView.Name = viewName;
			newView.ViewType = viewType;

			FxCollection viewPanels = new FxCollection(typeof(SpvViewPanel));
			viewPanels.AddCondition("View",FxOperator.Equal,view);
			// The collection is loaded only if it has not been loaded yet.
			if(viewPanels.Objects == null)
				viewPanels.GetObjects();

			SpvViewPanel viewPanel;
			foreach (SpvViewPanel actualViewPanel in viewPanels.Objects)
			{
				viewPanel = new SpvViewPanel();
				viewPanel.Camera = actualViewPanel.Camera;
				viewPanel.View = (FxReference)newView;
				viewPanel.Panel = actualViewPanel.Panel;
				newView.InsertChildObject(viewPanel);
			}

			newView.Panels = viewPanels;
			SpvQuadsLayout auxisTour = newView.ViewType.GetObject() as SpvQuadsLayout;
			newView.Save();

			if (auxisTour.IsTour())
			{
				// Ya insertada: se modifica una copia editable (el cliente no puede volver a guardar el objeto nuevo con sus hijos)
				newView = (SpvView)newView.GetEditClone();
				newView.MonitorTour = CreateMonitorTour(newView);
				newView.Save();
			}

			return newView;
		}

		/// <summary>
		/// Stores a presentation's view on a monitor. The monitor's record for the view's layout
		/// becomes LastSelected and receives the view's cameras, and every other LastSelected
		/// record of that monitor is cleared. If no such record exists, a copy of the view and a
		/// new LastSelected record are inserted.
		/// </summary>
		private void ReplaceSelectedView(SpvMonitor monitor, FxReference view)
		{
			FxCollection mquadsls = new FxCollection(typeof(SpvMonitorQuadsLayout));
			mquadsls.AddCondition("Monitor", FxOperator.Equal, monitor);
			if (mquadsls.Objects == null)
				mquadsls.GetObjects();

			bool found = false;
			SpvView spvView = view.GetObject() as SpvView;
			SpvQuadsLayout spvQuadsLayout = spvView.ViewType.GetObject() as SpvQuadsLayout;
			SpvMonitorQuadsLayout spvMonitorQuadsLayoutEditClone;
			foreach (SpvMonitorQuadsLayout spvMonitorQuadsLayout in mquadsls.Objects)
			{
				spvMonitorQuadsLayoutEditClone = (SpvMonitorQuadsLayout)spvMonitorQuadsLayout.GetEditClone();
				if (!found)
				{
					SpvQuadsLayout mquadLayout = (SpvQuadsLayout)spvMonitorQuadsLayoutEditClone.QuadsLayout.GetObject();

					if (mquadLayout.Equals(spvQuadsLayout))
					{
						found = true;
						spvMonitorQuadsLayoutEditClone.LastSelected = true;

						FxDBObject viewObject = (FxDBObject)spvMonitorQuadsLayoutEditClone.View.GetObject();
						FxCollection spvViewPanells = new FxCollection(typeof(SpvViewPanel));
						spvViewPanells.AddCondition("View", FxOperator.Equal, spvMonitorQuadsLayoutEditClone.View);
						if (spvViewPanells.Objects == null)
							spvViewPanells.GetObjects();

						FxCollection viewPanells = new FxCollection(typeof(SpvViewPanel));
						viewPanells.AddCondition("View",FxOperator.Equal,view);
						if (viewPanells.Objects == null)
							viewPanells.GetObjects();

						// Cameras are copied by position: panel i of the stored view takes the
						// camera of panel i of the given view, so the given view needs at least as
						// many panels. Example: a 4-panel stored view takes cameras 0 to 3 from
						// the source.
						for (int i = 0; i < spvViewPanells.Objects.Count; i++)
						{
							SpvViewPanel spvViewPanel = (SpvViewPanel)((SpvViewPanel)spvViewPanells.Objects[i]).GetEditClone();
							spvViewPanel.Camera = ((SpvViewPanel)viewPanells.Objects[i]).Camera;
							spvViewPanel.Update();
						}

						//Tour
						if (mquadLayout.IsTour())
						{
							// For tours, the presentation's tour replaces the stored view's tour.
							ReplaceSelectedMonitorTour(view, spvMonitorQuadsLayoutEditClone);
						}

						spvMonitorQuadsLayoutEditClone.Update();
					}
					else if (spvMonitorQuadsLayoutEditClone.LastSelected)
					{
						spvMonitorQuadsLayoutEditClone.LastSelected = false;
						spvMonitorQuadsLayoutEditClone.Update();
					}
				}
				else if (spvMonitorQuadsLayoutEditClone.LastSelected)
				{
					spvMonitorQuadsLayoutEditClone.LastSelected = false;
					spvMonitorQuadsLayoutEditClone.Update();
				}
			}

			if (!found)
			{
				SpvView newView = CreateViewObject("View_" + spvQuadsLayout.Name, view, spvView.ViewType);
				SpvMonitorQuadsLayout spvMonitorQuadsLayout = new SpvMonitorQuadsLayout();
				spvMonitorQuadsLayout.Monitor = (FxReference)monitor;
				spvMonitorQuadsLayout.LastSelected = true;
				spvMonitorQuadsLayout.View = new FxReference(typeof(SpvView), newView.Id);
				spvMonitorQuadsLayout.QuadsLayout = newView.ViewType;
				spvMonitorQuadsLayout.Insert();
			}
		}

		/// <summary>
		/// Loads all layout records of the selected monitor, so callers need
		/// Monitorlist.SelectedMonitor set.
		/// </summary>
		private IList GetMonitorsQuadsLayoutFromSelectedMonitor()
		{
			FxCollection monitorsQuadsLayout = new FxCollection(typeof(SpvMonitorQuadsLayout));
			monitorsQuadsLayout.AddCondition("Monitor", FxOperator.Equal, (SpvMonitor)Monitorlist.SelectedMonitor.Monitor.GetObject());
			if (monitorsQuadsLayout.Objects == null)
				monitorsQuadsLayout.GetObjects();

			return monitorsQuadsLayout.Objects;
		}

		/// <summary>
		/// Loads the selected monitor's current view. The LastSelected record's layout is selected
		/// without triggering the layout handler. A missing view is created, and a view failing
		/// CheckView is replaced and deleted; both are then shown and sent. A valid view is shown
		/// without sending. With no LastSelected record, the first record becomes current; with no
		/// records, the default non-tour layout is selected and the layout handler creates one.
		/// </summary>
		private void ChangeViewFromGlobalPresentationMonitor()
		{
			bool found = false;
			SpvMonitorQuadsLayout spvMonitorQuadsLayoutEditlone;
			IList mquadsls = GetMonitorsQuadsLayoutFromSelectedMonitor();
			foreach (SpvMonitorQuadsLayout spvMonitorQuadsLayout in mquadsls)
			{
				spvMonitorQuadsLayoutEditlone = (SpvMonitorQuadsLayout)spvMonitorQuadsLayout.GetEditClone();
				if (spvMonitorQuadsLayoutEditlone.LastSelected)
				{
					// disableViewChanging keeps the layout handler from loading a view, because
					// this method does that itself.
					disableViewChanging = true;
					QuadsLayoutPanel.SelectedQuadsLayout = spvMonitorQuadsLayoutEditlone.QuadsLayout;
					disableViewChanging = false;
					
					if (spvMonitorQuadsLayoutEditlone.View == null)
					{
						var newView = CreateDefaultViewFromSelectedQuadLayout(false);
						spvMonitorQuadsLayoutEditlone.View = new FxReference(typeof(SpvView), newView.Id);
						spvMonitorQuadsLayoutEditlone.Update();

						ChangeView((SpvView)spvMonitorQuadsLayoutEditlone.View.GetObject());
					}
					else if (!CheckView(spvMonitorQuadsLayoutEditlone.View))
					{
						FxReference oldViewId = spvMonitorQuadsLayoutEditlone.View;
						
						var newView = CreateDefaultViewFromSelectedQuadLayout(false);
						spvMonitorQuadsLayoutEditlone.View = new FxReference(typeof(SpvView), newView.Id);
						spvMonitorQuadsLayoutEditlone.Update();
						// The old view is deleted only after the record points at its replacement.
						oldViewId.Delete();
						ChangeView((SpvView)spvMonitorQuadsLayoutEditlone.View.GetObject());

					}
					else
					{
						sendInfoToVSTv = false;

						ChangeView((SpvView)spvMonitorQuadsLayoutEditlone.View.GetObject());
						sendInfoToVSTv = true;
					}

					found = true;	
					break;
				}
			}

			if (!found)
			{
				if (mquadsls.Count > 0)
				{
					var aview = (SpvView) ((SpvMonitorQuadsLayout) mquadsls[0]).View.GetObject();
					// This assignment is not guarded, so the layout handler also runs and marks
					// the matching record LastSelected.
					QuadsLayoutPanel.SelectedQuadsLayout = aview.ViewType;
					ChangeView(aview);

					var copy = (SpvMonitorQuadsLayout)((SpvMonitorQuadsLayout) mquadsls[0]).GetEditClone();
					copy.LastSelected = true;
					copy.Update();
				}
				else
				{
					// A selected tour layout first gets its record and view for this monitor,
					// before the default layout replaces the selection.
					if (IsTourSelected())
					{
						ChangeViewFromQuadLayoutChange();
					}
					QuadsLayoutPanel.SelectedQuadsLayout = DefaultQuadLayout();
				}
			}
		}

		/// <summary>
		/// A view is valid when its panel count equals the layout's PanelsNumber, when the layout
		/// has 0 panels and the view exactly 1, or when PanelsNumber exceeds 100 regardless of
		/// count. Example: PanelsNumber 4 with 3 view panels fails; PanelsNumber 0 with 1 panel
		/// passes.
		/// </summary>
		private bool CheckView(FxReference refView)
		{
			FxCollection spvViewsPanels = new FxCollection(typeof(SpvViewPanel));
			spvViewsPanels.AddCondition("View", FxOperator.Equal, refView);
			if (spvViewsPanels.Objects == null)
				spvViewsPanels.GetObjects();

			int panelsNumber = ((SpvQuadsLayout)((SpvView)refView.GetObject()).ViewType.GetObject()).PanelsNumber;

			return (panelsNumber == spvViewsPanels.Objects.Count || (panelsNumber == 0 && spvViewsPanels.Objects.Count == 1) || (panelsNumber > 100));
		}

		/// <summary>
		/// Makes the selected layout current on the selected monitor. Its record becomes
		/// LastSelected, gets a view if it has none or a new one if CheckView fails, and is shown;
		/// other LastSelected records of the monitor are cleared. Without a record, one is inserted
		/// with a default view.
		/// </summary>
		private void ChangeViewFromQuadLayoutChange()
		{
			SpvQuadsLayout selectedQuadLayout = (SpvQuadsLayout)QuadsLayoutPanel.SelectedQuadsLayout.GetObject();
			bool found = false;

			SpvMonitorQuadsLayout spvMonitorQuadsLayoutEditlone;
			IList mquadsls = GetMonitorsQuadsLayoutFromSelectedMonitor();
			foreach (SpvMonitorQuadsLayout spvMonitorQuadsLayout in mquadsls)
			{
				spvMonitorQuadsLayoutEditlone = (SpvMonitorQuadsLayout)spvMonitorQuadsLayout.GetEditClone();
				if (!found)
				{
					SpvQuadsLayout mQuadLayout = (SpvQuadsLayout)spvMonitorQuadsLayout.QuadsLayout.GetObject();
					if (mQuadLayout.Equals(selectedQuadLayout))
					{
						found = true;
						spvMonitorQuadsLayoutEditlone.LastSelected = true;

						if (spvMonitorQuadsLayoutEditlone.View == null)
						{
							var newView = CreateDefaultViewFromSelectedQuadLayout(false);
							spvMonitorQuadsLayoutEditlone.View = new FxReference(typeof(SpvView), newView.Id);
						}
						else if (!CheckView(spvMonitorQuadsLayoutEditlone.View))
						{
							FxReference oldViewId = spvMonitorQuadsLayoutEditlone.View;
							
							var newView = CreateDefaultViewFromSelectedQuadLayout(false);
							spvMonitorQuadsLayoutEditlone.View = new FxReference(typeof(SpvView), newView.Id);
							
							// Updated before the old view is deleted, so the record never
							// references a removed view. The later Update saves LastSelected in
							// every branch.
							spvMonitorQuadsLayoutEditlone.Update();
							oldViewId.Delete();
						}
						spvMonitorQuadsLayoutEditlone.Update();
						ChangeView((SpvView)spvMonitorQuadsLayoutEditlone.View.GetObject());
					}
					else if (spvMonitorQuadsLayoutEditlone.LastSelected)
					{
						spvMonitorQuadsLayoutEditlone.LastSelected = false;
						spvMonitorQuadsLayoutEditlone.Update();
					}
				}
				else if (spvMonitorQuadsLayoutEditlone.LastSelected)
				{
					spvMonitorQuadsLayoutEditlone.LastSelected = false;
					spvMonitorQuadsLayoutEditlone.Update();
				}
			}

			if (!found)
			{
				SpvMonitorQuadsLayout spvMonitorQuadsLayout = new SpvMonitorQuadsLayout();
				spvMonitorQuadsLayout.Monitor = Monitorlist.SelectedMonitor.Monitor;
				spvMonitorQuadsLayout.LastSelected = true;

				var newView = CreateDefaultViewFromSelectedQuadLayout(false);
				spvMonitorQuadsLayout.View = new FxReference(typeof(SpvView), newView.Id);
				spvMonitorQuadsLayout.QuadsLayout = (FxReference)selectedQuadLayout;
				spvMonitorQuadsLayout.Insert();
				ChangeView((SpvView)spvMonitorQuadsLayout.View.GetObject());
			}
		} 

		/// <summary>
		/// Applies a monitor configuration to the selected monitor. The configuration's layout is
		/// selected without triggering the layout handler. The monitor's record for that layout
		/// then takes the configuration's cameras by position, or a copy of the configuration's
		/// view when it has no view; the record becomes LastSelected and is shown.
		/// </summary>
		private void ChangeViewFromMonitorConfiguration()
		{
			SpvConfigurationMonitor selectedMonitorConfiguration = CamerasConfigurationPanel.MonitorConfiguration.GetObject() as SpvConfigurationMonitor;
			SpvView selectedView = selectedMonitorConfiguration.View.GetObject() as SpvView;
			SpvQuadsLayout selectedQuadLayout = selectedView.ViewType.GetObject() as SpvQuadsLayout;

			disableViewChanging = true;
			QuadsLayoutPanel.SelectedQuadsLayout = (FxReference)selectedQuadLayout;
			disableViewChanging = false;
							
			bool found = false;
			SpvMonitorQuadsLayout spvMonitorQuadsLayoutEditlone;
			IList mquadsls = GetMonitorsQuadsLayoutFromSelectedMonitor();
			foreach (SpvMonitorQuadsLayout spvMonitorQuadsLayout in mquadsls)
			{
				spvMonitorQuadsLayoutEditlone = (SpvMonitorQuadsLayout)spvMonitorQuadsLayout.GetEditClone();
				if (!found)
				{
					SpvQuadsLayout mQuadLayout = (SpvQuadsLayout)spvMonitorQuadsLayoutEditlone.QuadsLayout.GetObject();
					if (mQuadLayout.Equals(selectedQuadLayout))
					{
						found = true;
						spvMonitorQuadsLayoutEditlone.LastSelected = true;

						if(spvMonitorQuadsLayoutEditlone.View != null)
						{
							FxCollection viewPanells = new FxCollection(typeof(SpvViewPanel));
							viewPanells.AddCondition("View",FxOperator.Equal,spvMonitorQuadsLayoutEditlone.View);
							if (viewPanells.Objects == null)
								viewPanells.GetObjects();

							FxCollection spvViewPanells = new FxCollection(typeof(SpvViewPanel));
							spvViewPanells.AddCondition("View",FxOperator.Equal,selectedView);
							if (spvViewPanells.Objects == null)
								spvViewPanells.GetObjects();

							// Panel i of the monitor's view takes the camera of panel i of the
							// configuration's view. CheckView has already been applied to the
							// configuration's view before this method is called.
							for (int i = 0; i < viewPanells.Objects.Count; i++)
							{
								SpvViewPanel viewPanel = (SpvViewPanel)((SpvViewPanel)viewPanells.Objects[i]).GetEditClone();
								viewPanel.Camera = ((SpvViewPanel)spvViewPanells.Objects[i]).Camera;
								viewPanel.Update();
							}
						}
						else
						{
							var newView = CreateViewFromMonitorConf();
							spvMonitorQuadsLayoutEditlone.View = new FxReference(typeof(SpvView), newView.Id);

						}

						spvMonitorQuadsLayoutEditlone.Update();
						ChangeView((SpvView)spvMonitorQuadsLayoutEditlone.View.GetObject());
					}
					else if (spvMonitorQuadsLayoutEditlone.LastSelected)
					{
						spvMonitorQuadsLayoutEditlone.LastSelected = false;
						spvMonitorQuadsLayoutEditlone.Update();
					}
				}
				else if (spvMonitorQuadsLayoutEditlone.LastSelected)
				{
					spvMonitorQuadsLayoutEditlone.LastSelected = false;
					spvMonitorQuadsLayoutEditlone.Update();
				}
			}

			if (!found)
			{
				SpvMonitorQuadsLayout spvMonitorQuadsLayout = new SpvMonitorQuadsLayout();
				spvMonitorQuadsLayout.Monitor = Monitorlist.SelectedMonitor.Monitor;
				spvMonitorQuadsLayout.LastSelected = true;
				
				
				var newView = CreateViewFromMonitorConf();
				spvMonitorQuadsLayout.View = new FxReference(typeof(SpvView), newView.Id);
				
				spvMonitorQuadsLayout.QuadsLayout = (FxReference)selectedQuadLayout;
				spvMonitorQuadsLayout.Insert();
				ChangeView((SpvView)spvMonitorQuadsLayout.View.GetObject());
			}
		}
		/// <summary>
		/// Copies the view of the configuration in the panel, naming the copy "View_" plus its
		/// layout name.
		/// </summary>
		private SpvView CreateViewFromMonitorConf()
		{
			SpvConfigurationMonitor selectedMonitorConfiguration = CamerasConfigurationPanel.MonitorConfiguration.GetObject() as SpvConfigurationMonitor;
			SpvView selectedView = selectedMonitorConfiguration.View.GetObject() as SpvView;
			SpvQuadsLayout selectedQuadLayout = (SpvQuadsLayout)selectedView.ViewType.GetObject() ; 
			SpvView newView = CreateViewObject("View_" + selectedQuadLayout.Name, (FxReference)selectedView, (FxReference)selectedQuadLayout);
			return newView;
		}
		
		/// <summary>
		/// Returns the first non-tour layout in load order, or null when all layouts are tours or
		/// none exist.
		/// </summary>
		private SpvQuadsLayout DefaultQuadLayout()
		{
			SpvQuadsLayout defaultQuadLayout = null;
			FxCollection quadsLayout = new FxCollection(typeof(SpvQuadsLayout));
			quadsLayout.GetObjects();
			if(quadsLayout.HaveObjects())
			{
				foreach (SpvQuadsLayout auxQuadLayout in quadsLayout.Objects)
				{
					if (!auxQuadLayout.IsTour())
					{
						defaultQuadLayout = auxQuadLayout;
						break;
					}
				}
			}

			return defaultQuadLayout;
		}

		/// <summary>
		/// Saves a new view with one empty SpvViewPanel per SpvPanel of the layout, named "View_"
		/// plus the layout name. The layout is the selected one, unless fromDefaultQuadLayout is
		/// true or nothing is selected, in which case DefaultQuadLayout is used. Example: a layout
		/// with 9 panels yields 9 panels without cameras, and a tour layout also gets a default
		/// tour.
		/// </summary>
		private SpvView CreateDefaultViewFromSelectedQuadLayout(bool fromDefaultQuadLayout)
		{
			SpvView view = null;
			FxCollection panels = new FxCollection(typeof(SpvPanel));
			if (panels.Objects == null)
				panels.GetObjects();
			
			view = new SpvView();

			if (!fromDefaultQuadLayout && QuadsLayoutPanel.SelectedQuadsLayout != null)
			{
				view.ViewType = QuadsLayoutPanel.SelectedQuadsLayout;
			}
			else
			{
				view.ViewType = (FxReference)DefaultQuadLayout();
			}

			FxDBObject viewDBObj = view.ViewType.GetDBObject();
			view.Name = "View_" + viewDBObj.Name;
			IList viewFilter = panels.SearchObjects("QuadsLayout", FxOperator.Equal, viewDBObj);
			SpvViewPanel spvViewPanel;
			foreach (SpvPanel panel in viewFilter)
			{
				spvViewPanel = new SpvViewPanel();
				spvViewPanel.View = (FxReference)view;
				spvViewPanel.Panel = (FxReference)panel;
				view.InsertChildObject(spvViewPanel);
			}
			view.Save();

			if (((SpvQuadsLayout)view.ViewType.GetObject()).IsTour())
			{
				view = (SpvView)view.GetEditClone();
				view.MonitorTour = (FxReference)CreateMonitorTour(view);
				view.Save();
			}

			return view;
		}
		#endregion

		#region Global Presentation Private Methods
		
		/// <summary>
		/// Returns a new copy of the monitor's current view for a global presentation, named with a
		/// "GPM" suffix. If there is no LastSelected record, the monitor first gets a default view
		/// on the default layout, recorded as LastSelected with isChangingHere set so the listeners
		/// ignore the insert. If the source view has a tour, its settings are copied into the
		/// copy's tour.
		/// </summary>
		private SpvView GetSelectedViewCopyFromMonitor(SpvMonitor monitor)
		{ 
			SpvView selectedView = null;
			FxCollection spvMonitorQuadsLayouts = new FxCollection(typeof(SpvMonitorQuadsLayout));
			spvMonitorQuadsLayouts.AddCondition("Monitor", FxOperator.Equal, monitor);
			if (spvMonitorQuadsLayouts.Objects == null)
				spvMonitorQuadsLayouts.GetObjects();
			foreach (SpvMonitorQuadsLayout spvMonitorQuadsLayout in spvMonitorQuadsLayouts.Objects)
			{
				if (spvMonitorQuadsLayout.LastSelected)
				{
					selectedView = (SpvView)spvMonitorQuadsLayout.View.GetObject();
					break;

				}
			}

			if (selectedView == null)
			{	
				try
				{
					isChangingHere = true;
				selectedView = CreateDefaultViewFromSelectedQuadLayout(true);
				SpvMonitorQuadsLayout mqls = new SpvMonitorQuadsLayout();
				mqls.Monitor = (FxReference)monitor;
				mqls.LastSelected = true;
				mqls.View = new FxReference(typeof(SpvView), selectedView.Id);
				mqls.QuadsLayout = selectedView.ViewType;
				mqls.Insert();
				}
				catch (Exception e)
				{
					Trace.WriteLine("Error getting a copy from monitor: " + e.Message);
				}
				finally
				{
					isChangingHere = false;
				}
			}

			SpvView newView = CreateViewObject("View_" + ((SpvQuadsLayout)selectedView.ViewType.GetObject()).Name + "GPM", (FxReference)selectedView, selectedView.ViewType);
			
			if (selectedView != null && (selectedView.MonitorTour != null))
			{            // COpy the Tours for a GP
				// CreateViewObject has already attached a default tour to the copy, and
				// CopySelectedTour overwrites its settings.
				CopySelectedTour(selectedView, newView);
			}
			
			return newView;
		}

		/// <summary>
		/// Gives the copy's tour the source tour's name and SelectAllConfigurations value and marks
		/// it as not a template. The configuration links are copied only when not every
		/// configuration is selected.
		/// </summary>
		private void CopySelectedTour(SpvView selectedView, SpvView newView)
		{
			SpvTourMonitor selectedSpvTourMonitor = selectedView.MonitorTour.GetObject() as SpvTourMonitor;
			SpvTourMonitor spvTourMonitor = newView.MonitorTour.GetEditClone() as SpvTourMonitor;

			spvTourMonitor.Name = selectedSpvTourMonitor.Name; 
			spvTourMonitor.Description = "Global presentation monitor tour";
			spvTourMonitor.IsSavedAsTemplate = false;
			spvTourMonitor.SelectAllConfigurations = selectedSpvTourMonitor.SelectAllConfigurations;

			if (!spvTourMonitor.SelectAllConfigurations)
			{
				FxCollection spvConfigurationTour = selectedSpvTourMonitor.SelectedTourConfigurations;
				
				if (spvConfigurationTour.HaveObjects())
				{
					SpvMonitorConfigurationTour newspvConfigurationTour;
					foreach (SpvMonitorConfigurationTour configurationTuor in spvConfigurationTour.Objects)
					{
						newspvConfigurationTour = new SpvMonitorConfigurationTour();
						newspvConfigurationTour.Tour = (FxReference)spvTourMonitor;
						newspvConfigurationTour.ConfigurationMonitor = configurationTuor.ConfigurationMonitor;
						spvTourMonitor.InsertChildObject(newspvConfigurationTour);
					}
				}
			}

			spvTourMonitor.Save();
		}

		/// <summary>
		/// Builds a new tour from the presentation's tour, keeping the TimeToChange of the tour
		/// already on the stored view, attaches it to that view and deletes the old tour. The new
		/// tour is saved and the view repointed before the old tour is deleted.
		/// </summary>
		private void ReplaceSelectedMonitorTour(FxReference view, SpvMonitorQuadsLayout editableObject)
		{ // Replace the selected tour with the tour defined by global presentations
			SpvView spvEditibleView = editableObject.View.GetObject() as SpvView;
			SpvTourMonitor spvGlobalTour = ((SpvView)view.GetObject()).MonitorTour.GetObject() as SpvTourMonitor;
			SpvTourMonitor spvViewTour = spvEditibleView.MonitorTour.GetEditClone() as SpvTourMonitor;
			
			SpvTourMonitor newTourMonitor = new SpvTourMonitor();

			newTourMonitor.Name = spvGlobalTour.Name; 
			newTourMonitor.Description = "Apply global presentation";
			newTourMonitor.SelectAllConfigurations = spvGlobalTour.SelectAllConfigurations;
			newTourMonitor.View = (FxReference)spvEditibleView;
			newTourMonitor.TimeToChange = spvViewTour.TimeToChange;
			
			if (!newTourMonitor.SelectAllConfigurations)
			{ 
				
				FxCollection spvConfigurationTour = spvGlobalTour.SelectedTourConfigurations;
				
				if (spvConfigurationTour.HaveObjects())
				{//Copio en Los desees de Tour Monitor las configuraciones habilitadas
					SpvMonitorConfigurationTour newspvConfigurationTour;
					foreach (SpvMonitorConfigurationTour configurationTuor in spvConfigurationTour.Objects)
					{
						newspvConfigurationTour = new SpvMonitorConfigurationTour();
						newspvConfigurationTour.Tour = (FxReference)newTourMonitor;
						newspvConfigurationTour.ConfigurationMonitor = configurationTuor.ConfigurationMonitor;
						newTourMonitor.InsertChildObject(newspvConfigurationTour);
					}
				}
			}
			newTourMonitor.Save();

			SpvView editCloneSpvEditibleView= (SpvView)spvEditibleView.GetEditClone() as SpvView;
			editCloneSpvEditibleView.MonitorTour = (FxReference)newTourMonitor;
			editCloneSpvEditibleView.Save();

			spvViewTour.Delete();
			
		}

		/// <summary>
		/// Saves the current view's tour under the typed name and also stores a template copy
		/// (IsSavedAsTemplate). An existing template with that name is deleted when the user
		/// accepts overwrite; declining saves nothing. The template lists the tour's selected
		/// configurations, or selects all configurations when the tour has none.
		/// </summary>
		private void SaveTourMonitorConfiguration()
		{
			FxCollection exists = new FxCollection(typeof(SpvTourMonitor));
			exists.AddCondition("Name",FxOperator.Equal,CamerasConfigurationPanel.SaveMonitorConfiguration.MonitorConfigurationName);
			exists.AddCondition("IsSavedAsTemplate", FxOperator.Equal, true); 
			exists.GetObjects();
			bool save = true;
			bool overwrite = false;
			if (exists.HaveObjects())
			{
				DialogResult result = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strOverwriteMonitorTourConfiguration", "!strObjectsAlreadyExists", MessageBoxIcon.Exclamation, MessageBoxButtons.YesNo, 0);
				if (result == DialogResult.Yes)
				{
					overwrite = true;
				}
				else
				{ 
					save = false;
				}
			}

			if (save)
			{
				if (overwrite)
				{
					// Only the first matching template is deleted.
					SpvTourMonitor newspvTourMonitor = (SpvTourMonitor)exists.Objects[0];
					((FxObject)newspvTourMonitor).Delete();
				}

				SpvTourMonitor spvTourMonitor = CamerasPanel.ViewWrapper.View.MonitorTour.GetEditClone() as SpvTourMonitor;
				spvTourMonitor.Name = CamerasConfigurationPanel.SaveMonitorConfiguration.MonitorConfigurationName;
				spvTourMonitor.Save();
				
				SpvTourMonitor monitorTour = ((FxObject)spvTourMonitor).GetCachedVersion() as SpvTourMonitor;
				FxCollection spvConfigurationTour = monitorTour.SelectedTourConfigurations;
				
				SpvTourMonitor tourtemplateConfiguration = new SpvTourMonitor();
				tourtemplateConfiguration.Name = CamerasConfigurationPanel.SaveMonitorConfiguration.MonitorConfigurationName;
				tourtemplateConfiguration.Description = "Template";
				tourtemplateConfiguration.IsSavedAsTemplate = true;
				tourtemplateConfiguration.TimeToChange = spvTourMonitor.TimeToChange;
				if (spvConfigurationTour.HaveObjects())
				{
					tourtemplateConfiguration.SelectAllConfigurations = false;
					SpvMonitorConfigurationTour temp;
					foreach (SpvMonitorConfigurationTour configurationTuor in spvConfigurationTour.Objects)
					{
						temp = new SpvMonitorConfigurationTour();
						temp.Tour = (FxReference)tourtemplateConfiguration;
						temp.ConfigurationMonitor = configurationTuor.ConfigurationMonitor;
						tourtemplateConfiguration.InsertChildObject(temp);
					}
				}
				else
				{
					tourtemplateConfiguration.SelectAllConfigurations = true;
				}
				tourtemplateConfiguration.Save();

				// Runs the wrapper's View setter again with the same view.
				CamerasPanel.ViewWrapper.View = CamerasPanel.ViewWrapper.View;
			}
		}

		/// <summary>
		/// Applies a tour template to the selected monitor. The monitor's record for the tour
		/// layout must exist; its view receives a fresh non-template copy of the template, and the
		/// old tour is deleted. The screen then switches to the tour layout, or clears the view
		/// when already on it, and reloads through Monitorlist_SelectedMonitorChanged.
		/// </summary>
		private void ApplyTourMonitorConfiguration(SpvTourMonitor tourMonitor)
		{
			SpvQuadsLayout tourQuadLayout = GetTourQuadLayout();
			SpvMonitor monitor = (SpvMonitor)Monitorlist.SelectedMonitor.Monitor.GetObject();
			FxCollection monitoQuadrLayoutFilter = new FxCollection(typeof(SpvMonitorQuadsLayout));
			monitoQuadrLayoutFilter.AddCondition("Monitor", FxOperator.Equal, monitor);
			monitoQuadrLayoutFilter.AddCondition("QuadsLayout",FxOperator.Equal,tourQuadLayout);
			monitoQuadrLayoutFilter.GetObjects();
			// Requires the monitor to have a record for the tour layout; the first one found is
			// used.
			SpvView tourView = ((SpvMonitorQuadsLayout)monitoQuadrLayoutFilter.Objects[0]).View.GetObject() as SpvView;
			
			SpvTourMonitor lastSelectedTour = null;
			if (monitor != null)
			{
				if (tourView.MonitorTour != null)
				{
					// A clone of the old tour is kept so it can be deleted after the view points
					// at the new tour.
					lastSelectedTour = tourView.MonitorTour.GetObject().Clone() as SpvTourMonitor;
				}
			}
			
			// The template's configuration links are queried by their Tour field.
			FxCollection templateConfigurationsTour = new FxCollection(typeof(SpvMonitorConfigurationTour));
			templateConfigurationsTour.AddCondition("Tour", FxOperator.Equal, tourMonitor);
			templateConfigurationsTour.GetObjects();
			
			SpvTourMonitor tourTemplateConfiguration = new SpvTourMonitor();
			tourTemplateConfiguration.Name = tourMonitor.Name;
			tourTemplateConfiguration.Description = "Apply template";
			tourTemplateConfiguration.IsSavedAsTemplate = false;
			tourTemplateConfiguration.View = (FxReference)tourView;

			tourTemplateConfiguration.SelectAllConfigurations = tourMonitor.SelectAllConfigurations;
			tourTemplateConfiguration.TimeToChange = tourMonitor.TimeToChange;

			if (!tourMonitor.SelectAllConfigurations )
			{
				if (templateConfigurationsTour.HaveObjects())
				{
					SpvMonitorConfigurationTour newConfigTour;
					foreach (SpvMonitorConfigurationTour configTour in templateConfigurationsTour.Objects)
					{
						newConfigTour = new SpvMonitorConfigurationTour();
						newConfigTour.Tour = (FxReference)tourTemplateConfiguration;
						newConfigTour.ConfigurationMonitor = configTour.ConfigurationMonitor;
						tourTemplateConfiguration.InsertChildObject(newConfigTour);
					}	
				}	
			}

			tourTemplateConfiguration.Save();
			
			SpvView spvView = (SpvView)tourView.GetEditClone();
			spvView.MonitorTour = (FxReference)tourTemplateConfiguration;
			spvView.Save();

			if (!IsTourSelected())
			{
				// Selecting the tour layout raises the layout handler, which rebuilds the tree and
				// loads the view.
				QuadsLayoutPanel.SelectedQuadsLayout = (FxReference)tourQuadLayout;
			}
			else
			{
				ChangeView(null);
			}
			
			if (lastSelectedTour != null)
			{ //Borro la vista temporal
				lastSelectedTour.Delete();
			}
			
			// Reloads the monitor's current view as if the monitor had just been selected.
			Monitorlist_SelectedMonitorChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Saves a default tour for a view, named "Unnamed" and selecting all configurations.
		/// </summary>
		private SpvTourMonitor CreateMonitorTour(SpvView view)
		{
			SpvTourMonitor newMonitorTour = new SpvTourMonitor();
			newMonitorTour.Name = "Unnamed";
			newMonitorTour.Description = "Default";
			newMonitorTour.SelectAllConfigurations = true;
			newMonitorTour.View = (FxReference)view;
			newMonitorTour.Save();

			return newMonitorTour;
		}

		#endregion

        #region Private Properties

        /// <summary>
        /// These accessors chain through MonitorlistAndCameraPanel and return null at the first
        /// missing link. QuadsLayoutAndText is the exception: it is read without a null check.
        /// </summary>
        private SpvCamerasPanel CamerasPanel
		{
			get
			{
				SpvCamerasPanel cPanel = null;
				if (MonitorlistAndCameraPanel != null && MonitorlistAndCameraPanel.CamerasConfigurationPanel != null)
				{
					cPanel = CamerasConfigurationPanel.CamerasPanel;
				}
				return cPanel;
			}
		}

		private SpvCamerasConfigurationPanel CamerasConfigurationPanel
		{
			get
			{
				SpvCamerasConfigurationPanel ccPanel = null;
				if (MonitorlistAndCameraPanel  != null)
				{
					ccPanel = MonitorlistAndCameraPanel.CamerasConfigurationPanel;
				}
			
				return ccPanel;
			}
		}

		private SpvMonitorlist Monitorlist
		{
			get
			{
				SpvMonitorlist auxMonitorlist = null;
				if (MonitorlistAndCameraPanel != null)
				{
					auxMonitorlist = MonitorlistAndCameraPanel.Monitorlist;
				}
				return auxMonitorlist;
			}
		}

		private SpvQuadsLayoutPanel QuadsLayoutPanel
		{
			get
			{
				SpvQuadsLayoutPanel qPanel = null;
				if (CamerasPanel != null)
				{
					qPanel = CamerasPanel.QuadsLayoutAndText.QuadsLayoutPanel;
				}

				return qPanel;
			}
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Unhooks everything the constructor and CreateTree hooked, and disposes the owned parts;
		/// with disposing false it does nothing. The listener removals pass new delegates, which
		/// match the registered ones by target and method. Both filters are created together in the
		/// constructor, so checking spvMonitors covers both.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (spvMonitors != null)
				{
					FxFramework.Framework.RemoveEventListener(FxDBOperation.Updated, spvMonitors, new FxRecordUpdatedEventHandler(MonitorsChanged));
					FxFramework.Framework.RemoveEventListener(FxDBOperation.Deleted, spvMonitors, new FxRecordUpdatedEventHandler(MonitorsChanged));
					FxFramework.Framework.RemoveEventListener(FxDBOperation.Inserted, spvMonitors, new FxRecordUpdatedEventHandler(MonitorsChanged));
					FxFramework.Framework.RemoveEventListener(FxDBOperation.Updated, spvMonitorsQuads, new FxRecordUpdatedEventHandler(MonitorsQuadsChanged));
					FxFramework.Framework.RemoveEventListener(FxDBOperation.Inserted, spvMonitorsQuads, new FxRecordUpdatedEventHandler(MonitorsQuadsChanged));
				}

				if (emptyDetail != null)
				{
					emptyDetail.Dispose();
					emptyDetail = null;
				}

				if( CamerasList != null)
				{
					if (CamerasList.Tree != null)
					{
                    CamerasList.Tree.MouseLeave -= new EventHandler(camerasList_MouseLeave);
                    CamerasList.Tree.MouseMoveOnNode -= new FxIFxNodeEventHandler(camerasList_MouseMoveOnNode);
                    CamerasList.Tree.SelectedNodeChanged -= new EventHandler(Tree_SelectedNodeChanged);
						((ArrayList)CamerasList.Tree).Clear();
						CamerasList.Tree = null;
					}
					CamerasList.Dispose();
				}

				if (GlobalPresentations != null)
				{
					GlobalPresentations.SelectedGlobalPresentationChanged -= new EventHandler(GlobalPresentations_SelectedGlobalPresentationChanged);
					GlobalPresentations.Dispose();
				}

				if (this.MonitorlistAndCameraPanel != null)
				{
					if (MonitorlistAndCameraPanel.Monitorlist != null)
					{
						Monitorlist.SelectedMonitorChanged -= new EventHandler(Monitorlist_SelectedMonitorChanged);
						Monitorlist.SaveGlobalPresentationFrame.SaveClicked -= new EventHandler(SaveGlobalPresentationFrame_SaveClicked);
					}

					if (MonitorlistAndCameraPanel.CamerasConfigurationPanel != null)
					{
						CamerasPanel.ViewWrapper.SelectedPanelChanged -= new EventHandler(ViewWrapper_SelectedPanelChanged);
						CamerasPanel.ViewWrapper.ViewChanged -= new EventHandler(ViewWrapper_ViewChanged);
						CamerasPanel.ViewWrapper.ViewPanelCameraChanged -= new ViewPanelCameraChangedEventHandler(ViewWrapper_ViewPanelCameraChanged);
						
						QuadsLayoutPanel.SelectedQuadsLayoutChanged -= new EventHandler(QuadsLayoutPanel_SelectedQuadsLayoutChanged);

						CamerasConfigurationPanel.ApplyDeleteButtons.ApplyClicked -= new EventHandler(ApplyDeleteButtons_ApplyMonitorConfigurationClicked);
						CamerasConfigurationPanel.SaveMonitorConfiguration.SaveClicked -= new EventHandler(SaveMonitorConfiguration_SaveClicked);
					}
					
					MonitorlistAndCameraPanel.Dispose();
				}
				// Called only on the disposing path. The finalizer reaches Dispose(false), which
				// does nothing.
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Runs only if Dispose was not called, and it releases nothing.
		/// </summary>
		~SpvTVMonitors()
		{
			Dispose(false);
		}	

		#endregion
	}
}
