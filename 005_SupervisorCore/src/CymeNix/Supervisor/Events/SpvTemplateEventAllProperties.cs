/*
 * Wraps one FxEvent, held in Content, as a framework object that the grid and large viewers can
 * show, exposing the event's fields as properties that each pair with a visibility flag and change
 * events. The constructor builds one toolbar button set chosen by EventToolbar and subscribes to
 * its clicks. Setters such as Unit, Camera, Image, Time and Comment then push values into
 * whichever button set exists. Description, ProcessingTime and Processed write straight onto the
 * wrapped event, while Comment and Protected persist through an edit clone. Content should
 * therefore be assigned before those setters run, and Save and the VAV/export/patrol handlers all
 * act on it.
 */
#region Using directives

using System;

using System.ComponentModel;

using CymeNix.Framework;

using CymeNix.Supervisor.Objects;
using System.Windows.Forms;
using CymeNix.Supervisor.UI;
using System.Drawing;
using CymeNix.Supervisor.Monitors;

#endregion

namespace CymeNix.Supervisor.Events
{
	/// <summary>
	///     Template class with all the modifications
	///     to the main properties
	/// </summary>
	[FxClass(CanFilter=true, Viewers=FxClassViewers.Grid | FxClassViewers.Large, DBTable = false, Translate = false)]
	public class SpvTemplateEventAllProperties : FxObject, IDisposable
	{

		#region Construction/Destruction

		/// <summary>
		/// Builds at most one button set: the matching field is filled and every other button field
		/// stays null. The setters below rely on those nulls to decide where to forward values. A
		/// toolbar value that is not listed creates no buttons at all.
		/// </summary>
		public SpvTemplateEventAllProperties(EventToolbar toolbar)
		{
			switch (toolbar)
			{
				case EventToolbar.LocalPhoto:
					localPhotoButtons = new SpvLocalPhotoButtons();
					// The photo buttons embed their own exported-file buttons, and their GotoEvent
					// click reaches the same handler as the ExportData case. That is why the
					// handler also accepts SpvLocalPhotoEvent content.
					this.localPhotoButtons.ExportedFileButtons.GotoEventClicked += new EventHandler(this.exportedFileButtons_GotoEventClicked);
					break;

				case EventToolbar.LocalRecording:
					this.LocalRecordingButtons = new SpvLocalRecordingButtons();
					break;

				case EventToolbar.Report:
					// The editor buttons receive this wrapper so they can reach back into it.
					// Their SaveFired is re-raised by imageEditorPanelButtons_SaveFired with this
					// wrapper as the sender.
					this.imageEditorPanelButtons = new SpvImageEditorPanelButtons(this);
					this.imageEditorPanelButtons.SaveFired += new EventHandler(this.imageEditorPanelButtons_SaveFired);
					break;

				case EventToolbar.VAV:
					// VAV buttons also receive this wrapper. Their close click runs
					// vavButtons_CloseVAVClicked, which marks the wrapped VAV event processed and
					// saves it.
					vavButtons = new SpvVAVButtons(this);
					vavButtons.CloseVAVClicked += new EventHandler(vavButtons_CloseVAVClicked);
					break;

				case EventToolbar.PatrolReport:
					// Open is handled here. Print and export clicks are only re-raised as
					// PrintReportClicked and ExportReportClicked for outside subscribers to act
					// on.
					this.patrolReportButtons = new SpvPatrolReportButtons();
					this.patrolReportButtons.OpenPatrolReportClicked += new EventHandler(patrolReportButtons_OpenReportClicked);
					this.patrolReportButtons.PrintReportClicked += new EventHandler(patrolReportButtons_PrintReportClicked);
					this.patrolReportButtons.ExportReportClicked += new EventHandler(patrolReportButtons_ExportReportClicked);
					break;

				case EventToolbar.ExportData:
					exportedFileButtons = new SpvExportedFileButtons();
					this.exportedFileButtons.GotoEventClicked += new EventHandler(this.exportedFileButtons_GotoEventClicked);
					break;

			}
		}

		/// <summary>
		/// Runs only when Dispose was never called, because Dispose(true) suppresses finalization.
		/// Dispose(false) has no work of its own, since all cleanup sits in the disposing branch.
		/// </summary>
		~SpvTemplateEventAllProperties()
		{
			Dispose(false);
		}

		#endregion

		#region Public properties

		#region EventType

		string eventType;
		[FxProperty(MaxPerRow=1)]
		public string EventType
		{
			get { return eventType; }
			set
			{
				if(eventType != value)
				{
					eventType = value;
				}
			}
		}

		#endregion

		#region Time

		DateTime time;
		[FxProperty(MaxPerRow = 1)]
		public DateTime Time
		{
			get { return time; }
			set
			{
				// TimeChanged fires only on a real change. The editor buttons' DateTime, however,
				// is refreshed on every assignment, even an equal one.
				if (time != value)
				{
					time = value;
					if ( TimeChanged != null )
						TimeChanged(this,EventArgs.Empty);
				}

				if (ImageEditorPanelButtons != null)
					ImageEditorPanelButtons.DateTime = time;
			}
		}
		public event System.EventHandler TimeChanged;

		#endregion

		#region MachineName

		string machineName;
		[FxProperty(MaxPerRow = 1)]
		public string MachineName
		{
			get { return machineName; }
			set
			{
				if(machineName != value)
				{
					machineName = value;
					if ( MachineNameChanged != null )
						MachineNameChanged(this,EventArgs.Empty);
				}
			}
		}
		public event System.EventHandler MachineNameChanged;

		#endregion

		#region UserName

		string userName;
		[FxProperty(MaxPerRow = 1)]
		public string UserName
		{
			get { return userName; }
			set
			{
				if(userName != value)
				{
					userName = value;
				}
			}
		}

		#endregion

		#region UserNameVisible

		/// <summary>
		/// Visibility setters, unlike the value setters, have no equality check and raise their
		/// event on every assignment. This flag starts true, while most other visibility flags
		/// start false.
		/// </summary>
		bool userNameVisible = true;
		[FxProperty(NoUI=true)]
		public bool UserNameVisible
		{
			get { return userNameVisible; }
			set 
			{
				userNameVisible = value;
				if (UserNameVisibleChanged != null)
					UserNameVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler UserNameVisibleChanged;

		#endregion

		#region Unit

		FxReference unit;
		[FxProperty(ReferencedClass=typeof(SpvVirtualUnit), MaxPerRow = 1)]
		public FxReference Unit
		{
			get { return unit; }
			set
			{
				// Unit has no equality check, so each assignment is forwarded again. The else-if
				// chain feeds only the first non-null button set, which in practice is the one the
				// constructor built.
				unit=value;

				if (LocalPhotoButtons != null)
					LocalPhotoButtons.Unit = unit;
				else if(ImageEditorPanelButtons!=null)
					ImageEditorPanelButtons.Unit = this.unit;
				else if(VAVButtons!=null)
					vavButtons.Unit = this.unit;
				else if(LocalRecordingButtons!=null && LocalRecordingButtons.LocalRecordingPlayBackCommands!=null)
				{
					// The local recording branch runs only when LocalRecordingPlayBackCommands
					// exists. It also copies the current content into LocalRecordingEvent, so
					// Content must be set before Unit or the controls keep the previous event.
					LocalRecordingButtons.LocalRecordingPlayBackCommands.LocalPhotoControls.Unit = this.unit;
					LocalRecordingButtons.LocalRecordingPlayBackCommands.LocalPhotoControls.LocalRecordingEvent = this.content;
				}
			}
		}

		#endregion

		#region UnitVisible

		private bool unitVisible = true;
		[FxProperty(NoUI = true)]
		public bool UnitVisible
		{
			get { return unitVisible; }
			set 
			{
				unitVisible = value;
				if (UnitVisibleChanged != null)
					UnitVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler UnitVisibleChanged;

		#endregion

		#region Camera

		FxReference camera;
		[FxProperty(ReferencedClass=typeof(SpvCamera), MaxPerRow = 1)]
		public FxReference Camera
		{
			get { return camera; }
			set
			{
				// Same routing as Unit, but without the local recording branch. For
				// LocalRecording, PatrolReport and ExportData toolbars the camera is only stored.
				camera = value;
				if (LocalPhotoButtons != null)
					LocalPhotoButtons.Camera = camera;
				else if(ImageEditorPanelButtons!=null)
					ImageEditorPanelButtons.Camera = this.camera;
				else if(VAVButtons!=null)
					vavButtons.Camera = this.camera;
			}
		}

		#endregion

		#region CameraVisible

		/// <summary>
		/// Defaults to false, while UnitVisible and UserNameVisible start true.
		/// </summary>
		private bool cameraVisible;
		[FxProperty(NoUI=true)]
		public bool CameraVisible
		{
			get { return cameraVisible; }
			set {
				cameraVisible = value;
				if (CameraVisibleChanged != null)
					CameraVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler CameraVisibleChanged;


		#endregion

		#region Monitor

		FxReference monitor;
		[FxProperty(ReferencedClass=typeof(SpvMonitor), MaxPerRow = 1)]
		public FxReference Monitor
		{
			get { return monitor; }
			set
			{
				if (monitor != value)
				{
					this.monitor = value;
				}
			}
		}

		#endregion

		#region MonitorVisible

		bool monitorVisible;
		[FxProperty(NoUI=true)]
		public bool MonitorVisible
		{
			get { return monitorVisible; }
			set
			{
				monitorVisible = value;
				if (MonitorVisibleChanged != null)
					MonitorVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler MonitorVisibleChanged;

		#endregion

		#region PhotoTime

		DateTime photoTime;
		[FxProperty(MaxPerRow = 1)]
		public DateTime PhotoTime
		{
			get { return photoTime; }
			set
			{
				if(photoTime != value)
				{
					photoTime =value;
				}
			}
		}

		private bool photoTimeVisible;
		[FxProperty(NoUI=true)]
		public bool PhotoTimeVisible
		{
			get { return photoTimeVisible; }
			set 
			{
				photoTimeVisible = value;
				if (PhotoTimeVisibleChanged != null)
					PhotoTimeVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler PhotoTimeVisibleChanged;

		#endregion

		#region StartTime

		private DateTime startTime;
		[FxProperty(MaxPerRow = 1)]
		public DateTime StartTime
		{
			get { return startTime; }
			set
			{
				if(startTime != value)
				{
					startTime =value;
					if (StartTimeChanged != null)
						StartTimeChanged(this,EventArgs.Empty);
				}
			}
		}
		public event System.EventHandler StartTimeChanged;

		private bool startTimeVisible;
		[FxProperty(NoUI=true)]
		public bool StartTimeVisible
		{
			get { return startTimeVisible; }
			set 
			{
				startTimeVisible = value;
				if (StartTimeVisibleChanged != null)
					StartTimeVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler StartTimeVisibleChanged;

		#endregion

		#region ExportedFile

		private string exportedFile;
		[FxProperty(MaxPerRow = 1, Multiline=true)]
		public string ExportedFile
		{
			get { return exportedFile; }
			set
			{
				if(exportedFile != value)
				{
					exportedFile =value;
					if (ExportedFileChanged != null)
						ExportedFileChanged(this,EventArgs.Empty);
				}
			}
		}
		public event System.EventHandler ExportedFileChanged;

		private bool exportedFileVisible;
		[FxProperty(NoUI=true)]
		public bool ExportedFileVisible
		{
			get { return exportedFileVisible; }
			set 
			{
				exportedFileVisible = value;
				if (ExportedFileVisibleChanged != null)
					ExportedFileVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler ExportedFileVisibleChanged;

		#endregion

		#region SerialNumber

		private string serialNumber;
		[FxProperty(MaxPerRow = 1, Label="!strPropertySpvSingleUnitSerialNumLabel")]
		public string SerialNumber
		{
			get { return serialNumber; }
			set
			{
				if(serialNumber != value)
				{
					serialNumber =value;
					if (SerialNumberChanged != null)
						SerialNumberChanged(this,EventArgs.Empty);
				}
			}
		}
		public event System.EventHandler SerialNumberChanged;

		private bool serialNumberVisible;
		[FxProperty(NoUI=true)]
		public bool SerialNumberVisible
		{
			get { return serialNumberVisible; }
			set 
			{
				serialNumberVisible = value;
				if (SerialNumberVisibleChanged != null)
					SerialNumberVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler SerialNumberVisibleChanged;

		#endregion

		#region UnitName

		private string unitName;
		[FxProperty(MaxPerRow = 1, Label="!strPropertySpvWaterMarkingDialogUnitNameLabel")]
		public string UnitName
		{
			get { return unitName; }
			set
			{
				if(unitName != value)
				{
					unitName =value;
					if (UnitNameChanged != null)
						UnitNameChanged(this,EventArgs.Empty);
				}
			}
		}
		public event System.EventHandler UnitNameChanged;

		private bool unitNameVisible;
		[FxProperty(NoUI=true)]
		public bool UnitNameVisible
		{
			get { return unitNameVisible; }
			set 
			{
				unitNameVisible = value;
				// Listeners for this flag must subscribe to UnitNameVisibleVisibleChanged, the
				// name raised here.
				if (UnitNameVisibleVisibleChanged != null)
					UnitNameVisibleVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler UnitNameVisibleVisibleChanged;

		#endregion

		#region PrimaryAddress
	
		private string primaryAddress;
		[FxProperty(MaxPerRow = 1, Label="!strPropertySpvSingleUnitPrimaryAddressLabel")]
		public string PrimaryAddress
		{
			get { return primaryAddress; }
			set
			{
				if(primaryAddress != value)
				{
					primaryAddress =value;
					if (PrimaryAddressChanged != null)
						PrimaryAddressChanged(this,EventArgs.Empty);
				}
			}
		}
		public event System.EventHandler PrimaryAddressChanged;

		private bool primaryAddressVisible;
		[FxProperty(NoUI=true)]
		public bool PrimaryAddressVisible
		{
			get { return primaryAddressVisible; }
			set 
			{
				primaryAddressVisible = value;
				if (PrimaryAddressVisibleChanged != null)
					PrimaryAddressVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler PrimaryAddressVisibleChanged;

		#endregion
	
		#region EndTime

		DateTime endTime;
		[FxProperty(MaxPerRow = 1)]
		public DateTime EndTime
		{
			get { return endTime; }
			set
			{
				if (endTime != value)
				{
					endTime = value;
					if ( EndTimeChanged != null)
						EndTimeChanged(this,EventArgs.Empty);
				}
			}
		}
		public event System.EventHandler EndTimeChanged;
	
		bool endTimeVisible;
		[FxProperty (NoUI= true)]
		public bool EndTimeVisible
		{
			get{ return endTimeVisible; }
			set 
			{
				endTimeVisible = value;
				if (EndTimeVisibleChanged != null)
					EndTimeVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler EndTimeVisibleChanged;

		#endregion

		#region VAVTime

		/// <summary>
		/// The VAV fields and their visibility flags default to visible (true).
		/// </summary>
		private System.DateTime vavTime;
		[FxProperty(MaxPerRow=1)]
		public System.DateTime VAVTime 
		{
			get { return this.vavTime; }
			set 
			{
				if(vavTime!=value)
				{
					vavTime=value;
					if(VAVTimeChanged!=null)
						VAVTimeChanged(this, System.EventArgs.Empty);
				}
			}
		}

		public event System.EventHandler VAVTimeChanged;

		private bool vavTimeVisible=true;
		[FxProperty(NoUI=true)]
		public bool VAVTimeVisible
		{
			get { return this.vavTimeVisible; }
			set 
			{
				this.vavTimeVisible = value;
				if(VAVTimeVisibleChanged!=null)
					VAVTimeVisibleChanged(this, System.EventArgs.Empty);
			}
		}

		public event System.EventHandler VAVTimeVisibleChanged;

		#endregion

		#region VAVInput

		private string vavInput;
		[FxProperty(MaxPerRow=1)]
		public string VAVInput
		{
			get { return this.vavInput; }
			set 
			{
				if(vavInput!=value)
				{
					vavInput=value;
					if(this.VAVInputChanged!=null)
						VAVInputChanged(this, System.EventArgs.Empty);
				}
			}
		}

		public event System.EventHandler VAVInputChanged;

		private bool vavInputVisible=true;
		[FxProperty(NoUI=true)]
		public bool VAVInputVisible
		{
			get { return this.vavInputVisible; }
			set 
			{
				this.vavInputVisible = value;
				if(VAVInputVisibleChanged!=null)
					VAVInputVisibleChanged(this, System.EventArgs.Empty);
			}
		}

		public event System.EventHandler VAVInputVisibleChanged;

		#endregion

		#region VAVError

		private string vavError;
		[FxProperty(MaxPerRow=1, Multiline=true, Length=500)]
		public string VAVError
		{
			get { return this.vavError; }
			set 
			{
				if(this.vavError!=value)
				{
					this.vavError = value;
					if(this.VAVErrorChanged!=null)
						VAVErrorChanged(this, System.EventArgs.Empty);
				}
			}
		}

		public event System.EventHandler VAVErrorChanged;

		private bool vavErrorVisible=true;
		[FxProperty(NoUI=true)]
		public bool VAVErrorVisible
		{
			get { return this.vavErrorVisible; }
			set 
			{
				this.vavErrorVisible = value;
				if(VAVErrorVisibleChanged!=null)
					VAVErrorVisibleChanged(this, System.EventArgs.Empty);
			}
		}

		public event System.EventHandler VAVErrorVisibleChanged;

		#endregion

		#region ProcessingTime

		private DateTime processingTime;
		[FxProperty(MaxPerRow=1)]
		public DateTime ProcessingTime
		{
			get { return this.processingTime; }
			set 
			{
				if(processingTime!=value)
				{
					processingTime=value;
					// Written directly onto the wrapped event only when it is an
					// SpvVAVEventWithImages, and nothing is saved here. The change reaches storage
					// only through a later Save.
					if(this.content is SpvVAVEventWithImages)
						((SpvVAVEventWithImages)this.content).ProcessingTime=processingTime;
					if(this.ProcessingTimeChanged!=null)
						this.ProcessingTimeChanged(this,EventArgs.Empty);
				}
			}
		}

		public event System.EventHandler ProcessingTimeChanged;

		private bool processingTimeVisible=true;
		[FxProperty(NoUI=true)]
		public bool ProcessingTimeVisible
		{
			get { return this.processingTimeVisible; }
			set 
			{
				this.processingTimeVisible = value;
				if(this.ProcessingTimeVisibleChanged!=null)
					this.ProcessingTimeVisibleChanged(this,EventArgs.Empty);
			}
		}

		public event System.EventHandler ProcessingTimeVisibleChanged;

		#endregion

		#region Processed

		private bool processed;
		[FxProperty(NoUI=true)]
		public bool Processed
		{
			get { return this.processed; }
			set 
			{
				if(processed!=value)
				{
					processed=value;
					if(this.content is SpvVAVEventWithImages)
						((SpvVAVEventWithImages)this.content).Processed=processed;
					// Keeps the close button in step with the state. For example, Processed = true
					// sets CloseVAVEnabled to false, and setting it back to false re-enables the
					// button.
					if(vavButtons!=null)
						vavButtons.CloseVAVEnabled=!processed;
					if(this.ProcessedChanged!=null)
						this.ProcessedChanged(this, System.EventArgs.Empty);		
				}
			}
		}

		public event System.EventHandler ProcessedChanged;

		#endregion

		#region Description

		private string description;
		[FxProperty(MaxPerRow=1, Multiline=true)]
		public string Description
		{
			get { return this.description; }
			set 
			{
				if(description!=value)
				{
					description=value;
					// Mirrored onto SpvUnitEvent content without an Update, unlike Comment. It is
					// persisted only when Save is called.
					if(content is SpvUnitEvent)
						((SpvUnitEvent)content).Description=description;
					if(this.DescriptionChanged != null)
						DescriptionChanged(this, System.EventArgs.Empty);
				}
			}
		}


		public event System.EventHandler DescriptionChanged;


		#endregion

		#region Comment

		/// <summary>
		/// Starts as an empty string. Because of the IsNullOrEmpty test below, null and empty count
		/// as the same value, so replacing "" with null (or null with "") changes nothing and
		/// triggers no update.
		/// </summary>
		private string comment = string.Empty;
		[FxProperty(MaxPerRow=1, Multiline=true, EditInViewers=true, EditWholeField=true)]
		public string Comment
		{
			get { return this.comment; }
			set 
			{
				if(comment!=value)
				{
					if ((!string.IsNullOrEmpty(comment) || !string.IsNullOrEmpty(value)))
					{
						// The local field changes whenever the guard passes, but persistence and
						// CommentChanged happen only when content is an SpvUnitEvent.
						comment=value;
						if(content is SpvUnitEvent)
						{
							// The change goes onto an edit clone that is updated on its own. The
							// wrapped content object is not assigned the comment here.
							SpvUnitEvent x = (SpvUnitEvent)((SpvUnitEvent)content).GetEditClone();
							x.Comment = value;
							try 
							{
								x.Update();
							}
							catch (System.Exception ex)
							{
								// On a failed update the error is shown and the content is
								// reloaded from the database. This wrapper's comment field keeps
								// the new text either way.
								FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionUpdated", ex.InnerException, "!strMessageBoxTitleError",MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
								((SpvUnitEvent)content).RefreshObjectFromDB();
							}
							// Raised whether or not the update succeeded.
							if(this.CommentChanged != null)
								CommentChanged(this, System.EventArgs.Empty);
						}
					}
				}
				// Runs on every assignment, including ignored ones, so the editor buttons always
				// show the current comment value.
				if (ImageEditorPanelButtons != null)
					ImageEditorPanelButtons.Comment = comment;
			}
		}


		public event System.EventHandler CommentChanged;

		private bool commentVisible = true;
		[FxProperty(NoUI=true)]
		public bool CommentVisible
		{
			get { return this.commentVisible; }
			set 
			{
				this.commentVisible = value;
				if(this.CommentVisibleChanged!=null)
					CommentVisibleChanged(this, System.EventArgs.Empty);
			}
		}


		public event System.EventHandler CommentVisibleChanged;


		#endregion

		#region Protected

		private bool _protected;
		[FxProperty(EditInViewers=true, EditWholeField=true )]
		public bool Protected
		{
			get { return this._protected; }
			set 
			{
				if(_protected!=value)
				{
					// Marks this wrapper dirty first, then persists the flag through an edit clone
					// when content exists. ProtectedChanged fires even if the update failed and
					// the content was refreshed.
					this.SetDirty();
					_protected=value;
					if(content!=null)
					{
						// Content is cloned for editing so the flag is written and updated on the
						// clone rather than on the shown object.
						FxEvent x = (FxEvent)content.GetEditClone();
						x.Protected = value;
						try
						{
							x.Update();
						}
						catch (System.Exception ex)
						{
							FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionUpdated", ex.InnerException, "!strMessageBoxTitleError",MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
							content.RefreshObjectFromDB();
						}
					}
					if(ProtectedChanged != null)
						ProtectedChanged(this, System.EventArgs.Empty);
				}
			}
		}

		public event System.EventHandler ProtectedChanged;

		#endregion

		#region Image

		Image image;
		[FxProperty(NoUI=true)]
		public Image Image
		{
			get { return image; }
			set
			{
				if(image!=value)
				{
					// Forwarded to the photo buttons or to the editor's EditableImage, whichever
					// exists. VAV buttons get their picture only through VAVImages, not through
					// this property.
					image = value;
					if (LocalPhotoButtons != null)
						this.LocalPhotoButtons.Image = this.image;
					else if (ImageEditorPanelButtons != null)
						ImageEditorPanelButtons.EditableImage.Image = this.image;

					if (ImageChanged != null)
						ImageChanged(this, System.EventArgs.Empty);
				}
			}
		}

		public event System.EventHandler ImageChanged;

		#endregion

		#region VAVImages

		SpvVAVImagesHolder vavImages;
		[FxProperty(NoUI=true)]
		public SpvVAVImagesHolder VAVImages
		{
			get { return vavImages; }
			set
			{
				if(vavImages!=value)
				{
					vavImages = value;
					// Only the holder's SelectedImage is pushed. This happens only when VAV
					// buttons exist and both the holder and its VAVImages member are non-null.
					if (vavButtons != null && vavImages != null && vavImages.VAVImages != null)
						this.vavButtons.Image = vavImages.SelectedImage;
				}
			}
		}

		#endregion

		#region LocalRecordingButtons

		/// <summary>
		/// This and the other button setters just replace the field. A button set assigned here is
		/// not subscribed to, unlike one built by the constructor.
		/// </summary>
		SpvLocalRecordingButtons localRecordingButtons;
		[FxProperty(Style = FxControlStyles.Full, Wrapper = FxPropertyWrapperStyle.ShowLabelNever, Label = "")]
		public SpvLocalRecordingButtons LocalRecordingButtons
		{
			get { return localRecordingButtons; }
			set { localRecordingButtons = value; }
		}

		#endregion

		#region LocalRecordingButtonsVisible

		private bool localRecordingButtonsVisible;
		[FxProperty(NoUI = true)]
		public bool LocalRecordingButtonsVisible
		{
			get { return localRecordingButtonsVisible; }
			set 
			{
				localRecordingButtonsVisible = value;
				if (LocalRecordingButtonsVisibleChanged != null)
					LocalRecordingButtonsVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler LocalRecordingButtonsVisibleChanged;

		#endregion

		#region LocalPhotoButtons

		SpvLocalPhotoButtons localPhotoButtons;
		[FxProperty(Style = FxControlStyles.Full, Wrapper = FxPropertyWrapperStyle.ShowLabelNever, Label = "")]
		public SpvLocalPhotoButtons LocalPhotoButtons
		{
			get { return localPhotoButtons; }
			set { localPhotoButtons = value; }
		}

		#endregion

		#region LocalPhotoButtonsVisible

		private bool localPhotoButtonsVisible;
		[FxProperty(NoUI = true)]
		public bool LocalPhotoButtonsVisible
		{
			get { return localPhotoButtonsVisible; }
			set 
			{
				localPhotoButtonsVisible = value;
				if (LocalPhotoButtonsVisibleChanged != null)
					LocalPhotoButtonsVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler LocalPhotoButtonsVisibleChanged;

		#endregion
		
		#region VAVButtons

		/// <summary>
		/// VAV buttons start visible (true), while the other button sets start hidden.
		/// </summary>
		private SpvVAVButtons vavButtons;
		[FxProperty(Style=FxControlStyles.Full, Wrapper=FxPropertyWrapperStyle.ShowLabelNever, Label="")]
		public SpvVAVButtons VAVButtons
		{
			get { return this.vavButtons; }
			set 
			{ 
				this.vavButtons = value; 
			}
		}


		private bool vavButtonsVisible=true;
		[FxProperty(NoUI=true)]
		public bool VAVButtonsVisible
		{
			get { return this.vavButtonsVisible; }
			set 
			{ 
				this.vavButtonsVisible=value;
				if(VAVButtonsVisibleChanged!=null)
					VAVButtonsVisibleChanged(this, System.EventArgs.Empty);
			}
		}

		public event System.EventHandler VAVButtonsVisibleChanged;

		/// <summary>
		/// Does nothing unless content is an SpvVAVEvent. It saves an edit clone with server time
		/// as ProcessingTime, a localized closed-description prefix followed by the current user
		/// name, and Processed = true. This wrapper's own Processed and ProcessingTime are not set
		/// here.
		/// </summary>
		void vavButtons_CloseVAVClicked(object sender, EventArgs e)
		{
			if(this.content is SpvVAVEvent)
			{
				SpvVAVEvent vavEvent=(SpvVAVEvent)((SpvVAVEvent)this.content).GetEditClone();
				vavEvent.ProcessingTime=FxFramework.Framework.GetServerDateTime();
				vavEvent.Description=FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvVAVEventClassDescriptionClosed")+FxFramework.Framework.CurrentIdentity.UserName;
				vavEvent.Processed=true;
				try
				{
					vavEvent.Save();
				}
				catch(System.Exception ex)
				{
					// On a failed save the error is shown and the content is reloaded from the
					// database.
					FxFramework.Client.ApplicationMessages.ShowMessageBox("!strExceptionUpdated", ex.InnerException, "!strMessageBoxTitleError",MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
					this.content.RefreshObjectFromDB();
				}
			}
		}
		

		#endregion

		#region ExportedFileButtons

		SpvExportedFileButtons exportedFileButtons;
		[FxProperty(Style = FxControlStyles.Full, Wrapper = FxPropertyWrapperStyle.ShowLabelNever, Label = "")]
		public SpvExportedFileButtons ExportedFileButtons
		{
			get { return this.exportedFileButtons; }
			set 
			{
				this.exportedFileButtons = value;
			}
		}

		private bool exportedFileButtonsVisible;
		[FxProperty(NoUI=true)]
		public bool ExportedFileButtonsVisible
		{
			get { return exportedFileButtonsVisible; }
			set 
			{
				exportedFileButtonsVisible = value;
				// Listeners for this flag must subscribe to ExportedFileButtonsChanged. Setting it
				// to false, as the goto handler does, raises that event.
				if (ExportedFileButtonsChanged != null)
					ExportedFileButtonsChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler ExportedFileButtonsChanged;

		/// <summary>
		/// Checks the content against three link types in order: exported photo to camera event,
		/// exported video to recording, and local photo to recording. A link id above zero is
		/// followed. When the target no longer resolves, an edit clone stores -1 as the link, is
		/// saved, and the buttons are hidden. Anything else, including an id of 0 or other content
		/// types, falls through to the not-found message.
		/// </summary>
		void exportedFileButtons_GotoEventClicked(object sender, EventArgs e)
		{
			SpvExportPhotoEvent exportedPhotoEvent = this.content as SpvExportPhotoEvent;
			SpvExportVideoEvent exportedVideoEvent = this.content as SpvExportVideoEvent;
			SpvLocalPhotoEvent localPhotoEvent = this.content as SpvLocalPhotoEvent;
			FxEvent foundEvent = null;

			if (exportedPhotoEvent != null && exportedPhotoEvent.CameraEvent > 0 )
			{
				FxReference exportedPhotoEventCameraEvent = new FxReference(typeof(SpvCameraEvent), exportedPhotoEvent.CameraEvent);
				if(exportedPhotoEventCameraEvent != null)
					foundEvent = exportedPhotoEventCameraEvent.GetObject() as FxEvent;
				if (foundEvent==null)
				{
					SpvExportPhotoEvent tmpExportedPhotoEvent = exportedPhotoEvent.GetEditClone() as SpvExportPhotoEvent;
					// Storing -1 makes the id fail the greater-than-zero test next time, so the
					// link is not retried.
					tmpExportedPhotoEvent.CameraEvent = -1;
					tmpExportedPhotoEvent.Save();
					this.ExportedFileButtonsVisible = false;
				}
			}
			else if (exportedVideoEvent != null && exportedVideoEvent.LocalRecordingEvent>0)
			{
				FxReference exportedVideoEventLocalRecordingEvent = new FxReference(typeof(SpvLocalRecordingEvent), exportedVideoEvent.LocalRecordingEvent);
				if (exportedVideoEventLocalRecordingEvent != null)
					foundEvent = exportedVideoEventLocalRecordingEvent.GetObject() as FxEvent;
				if (foundEvent==null)
				{
					SpvExportVideoEvent tmpExportedVideoEvent = exportedVideoEvent.GetEditClone() as SpvExportVideoEvent;
					tmpExportedVideoEvent.LocalRecordingEvent=-1;
					tmpExportedVideoEvent.Save();
					this.ExportedFileButtonsVisible = false;
				}
			}
			else if (localPhotoEvent != null && localPhotoEvent.LocalRecordingEvent > 0 )
			{
				FxReference localPhotoEventLocalRecording = new FxReference(typeof(SpvLocalRecordingEvent), localPhotoEvent.LocalRecordingEvent);
				if (localPhotoEventLocalRecording != null)
				{
					// Here the clearing sits inside the reference check, but the steps taken match
					// the other two branches.
					foundEvent = localPhotoEventLocalRecording.GetObject() as FxEvent;
					if (foundEvent==null)
					{
						SpvLocalPhotoEvent tmpLocalPhotoEvent = localPhotoEvent.GetEditClone() as SpvLocalPhotoEvent;
						tmpLocalPhotoEvent.LocalRecordingEvent = -1;
						tmpLocalPhotoEvent.Save();
						this.ExportedFileButtonsVisible = false;
					}
				}
			}


			// A resolved event is selected through the root object's EventSelection. Any null
			// result, including one whose stale link was just cleared, shows the not-found
			// message.
			if(foundEvent!=null)
			{
				((SpvRoot)FxFramework.Client.RootObject).EventSelection.Select(foundEvent);
			}
			else
			{
				FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxEventNotFound", null, "!strMessageBoxTitleError", MessageBoxIcon.Hand, MessageBoxButtons.OK, 0);
			}
			
		}
		#endregion

		#region ImageEditorPanelButtons

		SpvImageEditorPanelButtons imageEditorPanelButtons;
		[FxProperty(Style=FxControlStyles.Full, Wrapper=FxPropertyWrapperStyle.ShowLabelNever, Label="")]
		public SpvImageEditorPanelButtons ImageEditorPanelButtons
		{
			get { return imageEditorPanelButtons; }
			set { imageEditorPanelButtons = value; }
		}

		private bool imageEditorPanelButtonsVisible;
		[FxProperty(NoUI=true)]
		public bool ImageEditorPanelButtonsVisible
		{
			get { return imageEditorPanelButtonsVisible; }
			set 
			{
				imageEditorPanelButtonsVisible = value;
				if (ImageEditorPanelButtonsVisibleChanged != null)
					ImageEditorPanelButtonsVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler ImageEditorPanelButtonsVisibleChanged;

		/// <summary>
		/// Re-raised with this wrapper as sender, so subscribers never see the button set itself.
		/// </summary>
		void imageEditorPanelButtons_SaveFired(object sender, EventArgs e)
		{
			if (SaveFired != null)
				this.SaveFired(this, EventArgs.Empty);
		}

		public event System.EventHandler SaveFired;

		#endregion

		#region PatrolReportButtons

		SpvPatrolReportButtons patrolReportButtons;
		[FxProperty(Style = FxControlStyles.Full, Wrapper = FxPropertyWrapperStyle.ShowLabelNever, Label = "")]
		public SpvPatrolReportButtons PatrolReportButtons
		{
			get { return patrolReportButtons; }
			set { patrolReportButtons = value; }
		}

		private bool patrolReportButtonsVisible;
		[FxProperty(NoUI = true)]
		public bool PatrolReportButtonsVisible
		{
			get { return patrolReportButtonsVisible; }
			set 
			{
				patrolReportButtonsVisible = value;
				if (PatrolReportButtonsVisibleChanged != null)
					PatrolReportButtonsVisibleChanged(this, EventArgs.Empty);
			}
		}
		public event System.EventHandler PatrolReportButtonsVisibleChanged;

		/// <summary>
		/// Requires Content to be an SpvPatrolEvent with a ReportFile, since both are dereferenced
		/// without checks. The report file name is opened in a new browser wrapper.
		/// </summary>
		void patrolReportButtons_OpenReportClicked(object sender, EventArgs e)
		{
			SpvPatrolEvent pEvent = content as SpvPatrolEvent;
			FxInternetExplorerWrapper viewer = new FxInternetExplorerWrapper(true);
			viewer.Navigate(pEvent.ReportFile.FileName);
		}

		/// <summary>
		/// Printing and exporting are not done here. Subscribers to PrintReportClicked and
		/// ExportReportClicked do the work.
		/// </summary>
		void patrolReportButtons_PrintReportClicked(object sender, EventArgs e)
		{
			if (this.PrintReportClicked != null)
				this.PrintReportClicked(this, EventArgs.Empty);
		}

		public event System.EventHandler PrintReportClicked;

		void patrolReportButtons_ExportReportClicked(object sender, EventArgs e)
		{
			if (this.ExportReportClicked != null)
				this.ExportReportClicked(this, EventArgs.Empty);
		}

		public event System.EventHandler ExportReportClicked;

		#endregion

		#region Content

		/// <summary>
		/// The wrapped event: it is not stored (NoDB) and not shown (NoUI). It is the target of
		/// every write-through and of Save.
		/// </summary>
		FxEvent content;
		[FxProperty(NoDB=true, NoUI=true)]
		public FxEvent Content
		{
			get	{ return content; }
			set	
			{
				// No equality check, and only the local photo buttons learn of the new event here.
				// The local recording controls get it only when Unit is next assigned.
				content = value;
				if (localPhotoButtons != null)
					localPhotoButtons.ParentEvent = content;
			}
		}

		#endregion

		#endregion

		#region Overrides

		/// <summary>
		/// Ignores checkVersion and this wrapper's own fields, saving only the wrapped event, so
		/// Content must be non-null. Values written straight onto content, such as Description and
		/// ProcessingTime, reach storage here.
		/// </summary>
		public override void Save(bool checkVersion)
		{
			this.Content.Save();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Declared with new, so a call through an FxObject-typed reference runs the base Dispose
		/// instead. Calls through this type or IDisposable, which the class lists itself, land
		/// here.
		/// </summary>
		public new void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Only the local recording buttons are disposed. Suppressing finalization inside the
		/// disposing branch keeps the finalizer from running after an explicit Dispose.
		/// </summary>
		protected new void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (this.LocalRecordingButtons != null)
					this.LocalRecordingButtons.Dispose();

				System.GC.SuppressFinalize(this);
			}
		}

		#endregion
	}
}
