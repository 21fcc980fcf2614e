/*
 * Toolbar for a local photo event that holds the unit, camera and image and offers three commands:
 * export the image as JPEG, save a watermarked copy, or create a report event. Both export
 * commands log an SpvExportPhotoEvent that points at the parent event's Id, so ParentEvent must be
 * set before they run. ParentEvent also decides whether the nested go-to-event button is visible.
 * CreateReport saves the report record first, then writes the image, and deletes the record if
 * writing fails.
 */
using System.Drawing;
using System.Windows.Forms;

using CymeNix.Framework.UI;

using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Security;
using CymeNix.Supervisor.WaterMarking;
using CymeNix.Framework;
using System;

namespace CymeNix.Supervisor.Events
{
	[FxClass(UIClass=true, Viewers=FxClassViewers.Fx, CommandImageSpacingWidth=30, CommandImageSpacingHeight=30, CommandImageWidth=28, CommandImageHeight=28, Translate=false)]
	public class SpvLocalPhotoButtons : FxObject
	{
		/// <summary>
		/// Set only through ParentEvent; its Id links export records to the event.
		/// </summary>
		private FxEvent _event;

		private FxReference unit;
		private FxReference camera;
		private Image image;
		private FxToolBar localPhotoPanelToolBar;


		private SpvExportedFileButtons exportedFileButtons;


		private bool exportedFileButtonsVisible = true;

		public SpvLocalPhotoButtons()
			:base()
		{
			localPhotoPanelToolBar = new FxToolBar(this);
			// Created here because the ParentEvent setter uses it without a null check.
			exportedFileButtons = new SpvExportedFileButtons();
		}


		public FxEvent ParentEvent
		{
			set
			{
				// The value is expected to be an SpvLocalPhotoEvent, since its LocalRecordingEvent
				// is read. A LocalRecordingEvent of 0 hides the go-to-event button, and 42 shows
				// it.
				_event = value;
				SpvLocalPhotoEvent localPhotoEvent = _event as SpvLocalPhotoEvent;
				exportedFileButtons.GotoEventVisible = localPhotoEvent.LocalRecordingEvent > 0;
			}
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
			}
		}

		#region local Photo Panel


		[FxAccessPermissions(FxAccessLevel.NoCheck, typeof(SpvTakePicturesPermission))]
		[FxCommand(ImageRow=0, Sites=FxCommandSites.Toolbars)]
		public void ExportFile()
		{
			using(SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTitleSpvExportPhotoFile");
				dialog.DefaultExt = "jpg";
				dialog.Filter = "Picture Files (*.jpg)|*.jpg|All Files (*.*)|*.*";
				dialog.FilterIndex = 1;
				dialog.RestoreDirectory = true;

				DialogResult result = dialog.ShowDialog();

				// Cancelling or leaving the name empty does nothing and logs no record. The file
				// is always written in JPEG format, even if another extension is typed under All
				// Files.
				if(result == DialogResult.OK && !string.IsNullOrEmpty(dialog.FileName))
				{
					image.Save(dialog.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
					SpvExportPhotoEvent eevent = new SpvExportPhotoEvent();
					eevent.ExportedFile = dialog.FileName;
					eevent.CameraEvent = _event.Id;
					eevent.WithWatermarking = false;
					eevent.Save();
				}
			}
		}

		

		

		[FxAccessPermissions(FxAccessLevel.NoCheck, typeof(SpvTakePicturesPermission))]
		[FxCommand(Caption="!strMethodSaveWaterMarkingCaption", ImageRow = 3, Sites = FxCommandSites.Toolbars)]
		public void SaveWaterMarking()
		{
			// Without a camera the id passed is 0, and without a unit the name is empty. An empty
			// returned filename means nothing was saved, so no record is logged.
			string filename = SpvSaveWaterMarking.SaveWaterMarkingImage(Image, this.Camera != null ? ((SpvCamera)this.Camera.GetObject()).IdInUnit : 0, Unit != null ? Unit.GetDBObject().Name : "");

			if(!string.IsNullOrEmpty(filename))
			{
				SpvExportPhotoEvent eevent = new SpvExportPhotoEvent();
				eevent.ExportedFile = filename;
				eevent.CameraEvent = _event.Id;
				eevent.WithWatermarking = true;
				eevent.Save();
			}
		}
		[FxAccessPermissions(FxAccessLevel.NoCheck, typeof(SpvTakePicturesPermission))]
		[FxCommand(ImageRow=1, Sites=FxCommandSites.Toolbars)]
		public void CreateReport()
		{
			// The report event is saved before the image is written. SaveImageInDisk reports
			// failure by returning an exception, and in that case the saved event is deleted so no
			// report without an image remains.
			SpvReportEvent ev = new SpvReportEvent();
			ev.ImagesRemoved = true;
			ev.Unit = unit;
			ev.Camera = camera;
			ev.DateTime = ev.DateAndTime;
			ev.Save();
			Exception report = ev.ReportFile.SaveImageInDisk(image);

			if(report == null)
			{
				FxCollection c = (Framework.FxFramework.Client.RootObject as SpvRoot).EventSelection.Selector.FilterEditorAndNodeSelector.Tree.SelectedNode as FxCollection;
				SpvReportEvent cachedEvent = (SpvReportEvent)ev.GetCachedVersion();
				// If the event list shows a filtered collection that would hide the new report, it
				// is replaced by an unfiltered collection of all report events before the report
				// is selected.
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
		#endregion

		#region public properties
		[FxProperty(NoDB = true, Vertical = false, MaxPerRow = 2, Wrapper = FxPropertyWrapperStyle.Expandable)]
		public FxToolBar LocalPhotoPanelToolBar
		{
			get
			{
				return localPhotoPanelToolBar;
			}
			set
			{
				if(localPhotoPanelToolBar != value)
				{
					localPhotoPanelToolBar = value;
				}
			}
		}
		[FxProperty(NoDB = true, Label = "", MaxPerRow = 2, Wrapper = FxPropertyWrapperStyle.Expandable)]
		public SpvExportedFileButtons ExportedFileButtons 
		{
			get
			{
				return this.exportedFileButtons;
			}
			set
			{
				this.exportedFileButtons = value;
			}
		}

		[FxProperty(NoUI=true)]
		public bool ExportedFileButtonsVisible
		{
			get
			{
				return exportedFileButtonsVisible;
			}
			set
			{
				// Unlike GotoEventVisible, every assignment raises ExportedFileButtonsChanged,
				// even when the value is unchanged.
				exportedFileButtonsVisible = value;
				if(ExportedFileButtonsChanged != null)
				{
					ExportedFileButtonsChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler ExportedFileButtonsChanged;

		#endregion
	}
}
