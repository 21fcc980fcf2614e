/*
 * Button panel for an event view that holds the event's unit, camera and image. Each command has
 * Enabled and Visible flags, and each flag raises a matching Changed event on every assignment.
 * Setting Unit, Camera or Image recomputes the dependent Enabled flags, so listeners see the
 * change at once. CloseVAV only raises an event. UnitInfo and LiveVideo move the SpvRoot to the
 * unit or live sections, connecting to the unit if needed. ExportFile and SaveWaterMarking write
 * the image to disk, and CreateReport saves a report event and selects it in the event list.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using CymeNix.Framework.UI;

using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Security;
using CymeNix.Supervisor.WaterMarking;

using CymeNix.Framework.Security;

using CymeNix.Framework;
using System;

namespace CymeNix.Supervisor.Events
{
	[FxClass(UIClass=true, Viewers=FxClassViewers.Fx, CommandImageSpacingWidth=30, CommandImageSpacingHeight=30, CommandImageWidth=28, CommandImageHeight=28, Translate=false)]
	public class SpvVAVButtons : FxObject
	{
		/// <summary>
		/// Supplied by the constructor. _event reads its Content on each access and yields null
		/// while no data was given.
		/// </summary>
		private SpvTemplateEventAllProperties parentData;
		private FxEvent _event
		{
			get
			{
				if(parentData == null)
				{
					return null;
				}
				else
				{
					return parentData.Content;
				}
			}
		}

		private FxReference unit;
		private FxReference camera;
		private Image image;


		private bool closeVAVEnabled = true;
		private bool closeVAVVisible = true;
		private bool unitInfoEnabled = true;
		private bool unitInfoVisible = true;
		private bool liveVideoEnabled = true;
		private bool liveVideoVisible = true;
		private bool exportFileEnabled = true;
		private bool exportFileVisible = true;
		private bool saveWaterMarkingVisible = true;
		private bool createReportEnabled = true;
		private bool createReportVisible = true;
		


		private FxToolBar vavPanelToolBar;

		public SpvVAVButtons(SpvTemplateEventAllProperties data)
			:base()
		{
			vavPanelToolBar = new FxToolBar(this);
			this.parentData = data;
		}

		[FxProperty(ReferencedClass=typeof(SpvVirtualUnit), NoUI=true)]
		public FxReference Unit
		{
			get
			{
				return unit;
			}
			set
			{
				unit = value;
				// A null unit disables UnitInfo and LiveVideo, and any other value enables both.
				if(unit == null)
				{
					UnitInfoEnabled = false;
					LiveVideoEnabled = false;
				}
				else
				{
					UnitInfoEnabled = true;
					LiveVideoEnabled = true;
				}
			}
		}
		[FxProperty(ReferencedClass=typeof(SpvCamera), NoUI=true)]
		public FxReference Camera
		{
			get
			{
				return camera;
			}
			set
			{
				camera = value;
				// Unit and Camera both write LiveVideoEnabled, so whichever is set last decides.
				// For example, setting Unit = null and then a non-null Camera leaves LiveVideo
				// enabled.
				if(camera == null)
				{
					LiveVideoEnabled = false;
				}
				else
				{
					LiveVideoEnabled = true;
				}
			}
		}
		[FxProperty(NoUI=true)]
		public Image Image
		{
			get
			{
				return image;
			}
			set
			{
				image = value;
				// A null image disables ExportFile and CreateReport. SaveWaterMarking has no
				// Enabled flag and is not affected.
				if(image == null)
				{
					ExportFileEnabled = false;
					CreateReportEnabled = false;
				}
				else
				{
					ExportFileEnabled = true;
					CreateReportEnabled = true;
				}
			}
		}

		#region vavPanel
		[FxCommand(ImageRow=0, Sites=FxCommandSites.Toolbars)]
		public void CloseVAV()
		{
			// Only this command tests its own Enabled flag; the other commands here run whenever
			// they are invoked.
			if(CloseVAVEnabled)
			{
				if(CloseVAVClicked != null)
				{
					CloseVAVClicked(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CloseVAVClicked;
		public bool CloseVAVEnabled
		{
			get
			{
				return closeVAVEnabled;
			}
			set
			{
				// As with every flag in this class, the change event fires on each set, even when
				// the value stays the same.
				closeVAVEnabled = value;
				if(CloseVAVEnabledChanged != null)
				{
					CloseVAVEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CloseVAVEnabledChanged;

		public bool CloseVAVVisible
		{
			get
			{
				return closeVAVVisible;
			}
			set
			{
				closeVAVVisible = value;
				if(CloseVAVVisibleChanged != null)
				{
					CloseVAVVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CloseVAVVisibleChanged;


		[FxCommand(ImageRow=1, Sites=FxCommandSites.Toolbars)]
		public void UnitInfo()
		{
			SpvRoot root = FxFramework.Framework.RootObject as SpvRoot;
			// Does nothing without an SpvRoot or a unit. It switches to the unit section, replaces
			// the tree node with an unfiltered collection of all virtual units, and selects the
			// unit in it.
			if(root != null && unit != null)
			{
				root.SelectedSection = "!strPropertySpvRootUnitSelectionLabel";
				FxCollection col;
				col = new FxCollection(typeof(SpvVirtualUnit));
				root.UnitSelection.Selector.FilterEditorAndNodeSelector.Tree.SelectedNode = col;
				root.UnitSelection.Select(unit.GetObject());
			}
		}
		public bool UnitInfoEnabled
		{
			get
			{
				return unitInfoEnabled;
			}
			set
			{
				unitInfoEnabled = value;
				if(UnitInfoEnabledChanged != null)
				{
					UnitInfoEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler UnitInfoEnabledChanged;
		public bool UnitInfoVisible
		{
			get
			{
				return unitInfoVisible;
			}
			set
			{
				unitInfoVisible = value;
				if(UnitInfoVisibleChanged != null)
				{
					UnitInfoVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler UnitInfoVisibleChanged;


		[FxCommand(ImageRow=2, Sites=FxCommandSites.Toolbars)]
		public void LiveVideo()
		{
			// The button is disabled while the connection work runs and re-enabled at the end.
			// Because exceptions are caught below, an error in the work cannot skip the re-enable.
			LiveVideoEnabled = false;
			try
			{
				SpvRoot root = FxFramework.Framework.RootObject as SpvRoot;
				if(root != null && unit != null)
				{
					// A reference that does not resolve to an SpvVirtualUnit leaves the section
					// and the connection untouched.
					SpvVirtualUnit unitObject = unit.GetFullObject() as SpvVirtualUnit;
					if(unitObject != null)
					{
						root.SelectedSection = "!strPropertySpvRootUnitSelectionLabel";

						root.UnitSelection.Selector.Collection.SelectedRows = new object[] { unitObject };

						// Three cases follow. If connected to another unit, it disconnects, sets
						// the 1x1 camera if one is known, and reconnects. If connected to this
						// same unit, it sets the camera, switches the video grid to 1x1 and shows
						// the live section without reconnecting. With no connection or no
						// connected unit, it behaves as in the first case.
						SpvClientConnection conn = ((SpvClient)FxFramework.Framework).GetUnitConnection(unit);

						if(conn != null && conn.Unit != null)
						{
							SpvVirtualUnit connectedUnitObject = (SpvVirtualUnit)conn.Unit.GetFullObject();
							// Compares the resolved full objects with object.Equals, not the
							// references.
							bool connectedSameUnit = object.Equals(connectedUnitObject, unitObject);
							if(!connectedSameUnit)
							{
								root.Disconnect(false);
								if(camera != null)
								{
									root.Update1x1Camera((FxReference)unitObject, camera);
								}
								root.Connect();
							}
							else
							{
								if(camera != null)
								{
									root.Update1x1Camera((FxReference)unitObject, camera);
								}
								root.LiveSection.GridAndVideo.LiveToolbarsControls.VideoQuadsControl.Grid1x1();
								root.SelectedSection = "!strPropertySpvRootLiveSectionLabel";
							}
						}
						else
						{
							root.Disconnect(false);
							if(camera != null)
							{
								root.Update1x1Camera((FxReference)unitObject, camera);
							}
							root.Connect();
						}
					}
				}
			}
			catch(Exception e)
			{
				// Failures are only written to the trace; the user gets no message.
				Trace.WriteLine("Error pushing vav connect to unit button: " + e.Message);
			}
			LiveVideoEnabled = true;
		}
		public bool LiveVideoEnabled
		{
			get
			{
				return liveVideoEnabled;
			}
			set
			{
				liveVideoEnabled = value;
				if(LiveVideoEnabledChanged != null)
				{
					LiveVideoEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler LiveVideoEnabledChanged;
		public bool LiveVideoVisible
		{
			get
			{
				return liveVideoVisible;
			}
			set
			{
				liveVideoVisible = value;
				if(LiveVideoVisibleChanged != null)
				{
					LiveVideoVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler LiveVideoVisibleChanged;

		[FxCommand(ImageRow=3, Sites=FxCommandSites.Toolbars)]
		[FxAccessPermissions(FxAccessLevel.NoCheck, typeof(SpvTakePicturesPermission))]
		public void ExportFile()
		{
			using(SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTitleSpvExportPhotoFile");
				dialog.DefaultExt = "jpg";
				dialog.Filter = "Picture Files (*.jpg)|*.jpg|All Files (*.*)|*.*";
				dialog.FilterIndex = 1;
				dialog.RestoreDirectory = true;
				dialog.ShowDialog();
				// Only a non-empty FileName is checked before the image is written as JPEG. Unlike
				// the local-photo panel, no export record is logged.
				if(dialog.FileName != "")
				{
					image.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
				}
			}
		}
		public bool ExportFileEnabled
		{
			get
			{
				return exportFileEnabled;
			}
			set
			{
				exportFileEnabled = value;
				if(ExportFileEnabledChanged != null)
				{
					ExportFileEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler ExportFileEnabledChanged;

		public bool ExportFileVisible
		{
			get
			{
				return exportFileVisible;
			}
			set
			{
				exportFileVisible = value;
				if(ExportFileVisibleChanged != null)
				{
					ExportFileVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler ExportFileVisibleChanged;

		
		[FxCommand(Caption="!strMethodSaveWaterMarkingCaption", ImageRow=5, Sites=FxCommandSites.Toolbars)]
		[FxAccessPermissions(FxAccessLevel.NoCheck, typeof(SpvTakePicturesPermission))]
		public void SaveWaterMarking()
		{
			// The camera id falls back to 0 and the unit name to an empty string. The returned
			// filename is not used, so no export record is logged here.
			SpvSaveWaterMarking.SaveWaterMarkingImage(Image, this.Camera != null ? ((SpvCamera)this.Camera.GetObject()).IdInUnit : 0, Unit != null ? Unit.GetDBObject().Name : "");
		}
		public bool SaveWaterMarkingVisible
		{
			get
			{
				return saveWaterMarkingVisible;
			}
			set
			{
				saveWaterMarkingVisible = value;
				if(SaveWaterMarkingVisibleChanged != null)
				{
					SaveWaterMarkingVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler SaveWaterMarkingVisibleChanged;

		[FxCommand(ImageRow=4, Sites=FxCommandSites.Toolbars)]
		[FxAccessPermissions(FxAccessLevel.NoCheck, typeof(SpvTakePicturesPermission))]
		public void CreateReport()
		{
			// With no image the command does nothing, regardless of CreateReportEnabled.
			if(image != null) 
			{
				SpvReportEvent ev = new SpvReportEvent();
				ev.ImagesRemoved = true;
				ev.Unit = unit;
				ev.Camera = camera;
				ev.DateTime = ev.DateAndTime;
				ev.Save();
				// The report event is already saved at this point, so a non-null exception from
				// writing the image means the event is deleted again.
				Exception report = ev.ReportFile.SaveImageInDisk(image);

				if(report == null)
				{
					FxCollection c = (Framework.FxFramework.Client.RootObject as SpvRoot).EventSelection.Selector.FilterEditorAndNodeSelector.Tree.SelectedNode as FxCollection;
					SpvReportEvent cachedEvent = (SpvReportEvent)ev.GetCachedVersion();
					// A filtered collection that would hide the new report is swapped for an
					// unfiltered collection of report events before the cached event is selected.
					// Otherwise the event is selected in the current view.
					if(c != null && c.Filter != null && !c.Filter.MatchesObject(cachedEvent))
					{
						FxCollection col = new FxCollection(typeof(SpvReportEvent));
						(Framework.FxFramework.Client.RootObject as SpvRoot).EventSelection.Selector.FilterEditorAndNodeSelector.Tree.SelectedNode = col;
						(Framework.FxFramework.Client.RootObject as SpvRoot).EventSelection.Select(cachedEvent);
					}
					else
					{
						(Framework.FxFramework.Client.RootObject as SpvRoot).EventSelection.Select(cachedEvent);
					}
				}
				else
				{
					ev.Delete();
				}
			}
		}
		public bool CreateReportEnabled
		{
			get
			{
				return createReportEnabled;
			}
			set
			{
				createReportEnabled = value;
				if(CreateReportEnabledChanged != null)
				{
					CreateReportEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CreateReportEnabledChanged;

		public bool CreateReportVisible
		{
			get
			{
				return createReportVisible;
			}
			set
			{
				createReportVisible = value;
				if(CreateReportVisibleChanged != null)
				{
					CreateReportVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler CreateReportVisibleChanged;
		[FxProperty(NoDB = true, Vertical = false, Wrapper = FxPropertyWrapperStyle.Expandable)]
		public FxToolBar VAVPanelToolBar
		{
			get
			{
				return vavPanelToolBar;
			}
			set
			{
				// Assigning the same toolbar again is ignored.
				if(vavPanelToolBar != value)
				{
					vavPanelToolBar = value;
				}
			}
		}

	#endregion
	}
}
