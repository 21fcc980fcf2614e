/*
 * Shows one supervisor event in a generic viewer. The constructor picks a toolbar layout from the
 * event's runtime type, swaps in the cached copy of the event and passes it to SetContent.
 * SetContent fills the shared SpvTemplateEventAllProperties panel with the common fields, then
 * runs the Config method for that event type to set its values and visibility flags. Most property
 * setters raise their own Changed event so bound viewers follow the state, and PrepareForView and
 * UnprepareForView attach and detach a video stream for local recordings. Dispose offers to save
 * an edited report, detaches handlers by content type, then clears content, icon and panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Threading;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Events;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;
using System.Web;
using System.IO;



namespace CymeNix.Supervisor.Events
{
    /// <summary>
    /// Wraps an FxEvent for display. The attribute allows filtering and every viewer kind, and
    /// declares no database table for the wrapper itself.
    /// </summary>
    [FxClass(CanFilter = true, Viewers = FxClassViewers.All, DBTable = false)]
    public class SpvTemplateEvents : FxObject, IDisposable
    {
        #region Variables miembro
        /// <summary>
        /// The icon and the VAV image list start visible, while image, editable image, web page and
        /// viewer area start hidden. A Config method therefore only switches on what its type
        /// shows. Every Config method except ConfigVAV calls HideVAVControls, so only VAV events
        /// keep the image list visible.
        /// </summary>
        private bool iconImageVisible = true;
        private bool vavImageListVisible = true;
        /// <summary>
        /// Starts true. The LocalRecording setter maps this flag onto the shown event's state.
        /// </summary>
        private bool localRecording = true;

        #endregion

        /// <summary>
        /// Tipos de eventos que se mostraran con un SpvTemplateEvents
        /// </summary>
        static ArrayList typesShowedAs;
        /// <summary>
        /// Builds the list of 19 types on the first call and reuses it afterwards. The answer comes
        /// from ArrayList.Contains, which compares Type objects for equality, so a subclass of a
        /// listed type returns false unless it is listed itself. Example:
        /// ShowTypeAs(typeof(SpvPatrolEvent)) is true.
        /// </summary>
        public static bool ShowTypeAs(Type type)
        {
            if (typesShowedAs == null)
            {
                typesShowedAs = new ArrayList();
                typesShowedAs.Add(typeof(FxLoginEvent));
                typesShowedAs.Add(typeof(FxDBDeletedEvent));
                typesShowedAs.Add(typeof(SpvConnectionEvent));
                typesShowedAs.Add(typeof(SpvLocalPhotoEvent));
                typesShowedAs.Add(typeof(SpvLocalRecordingEvent));
                typesShowedAs.Add(typeof(SpvLocalSettingsChangedEvent));
                typesShowedAs.Add(typeof(SpvOutputChangedEvent));
                typesShowedAs.Add(typeof(SpvRemoteSettingsChangedEvent));
                typesShowedAs.Add(typeof(SpvReportEvent));
                typesShowedAs.Add(typeof(SpvLoginEvent));
                typesShowedAs.Add(typeof(SpvDBDeletedEvent));
                typesShowedAs.Add(typeof(SpvMonitorEvent));
                typesShowedAs.Add(typeof(SpvExportPhotoEvent));
                typesShowedAs.Add(typeof(SpvExportVideoEvent));
                typesShowedAs.Add(typeof(SpvVAVEventWithImages));
                typesShowedAs.Add(typeof(SpvPatrolEvent));
                typesShowedAs.Add(typeof(SpvUnitErrorEvent));
                typesShowedAs.Add(typeof(SpvUnitWarningEvent));
                typesShowedAs.Add(typeof(SpvUnitManagementEvent));
            }
            return typesShowedAs.Contains(type);
        }

        /// <summary>
        /// The toolbar is chosen from the event as passed in, before that event is replaced by its
        /// cached version. Only the patrol and report layouts get handlers here, and Dispose
        /// removes exactly those by testing the content type. allPropeties must exist before
        /// SetContent runs, because every Config method and the Image setter write into it.
        /// </summary>
        public SpvTemplateEvents(FxEvent unitEvent)
        {
            #region Inicializacion de las propiedades del control SpvTemplateEvents

            if (unitEvent is SpvLocalPhotoEvent)
                allPropeties = new SpvTemplateEventAllProperties(EventToolbar.LocalPhoto);
            else if (unitEvent is SpvLocalRecordingEvent)
                allPropeties = new SpvTemplateEventAllProperties(EventToolbar.LocalRecording);
            else if (unitEvent is SpvPatrolEvent)
            {
                allPropeties = new SpvTemplateEventAllProperties(EventToolbar.PatrolReport);
                allPropeties.PrintReportClicked += patrolReportButtons_PrintReportClicked;
                allPropeties.ExportReportClicked += patrolReportButtons_ExportReportClicked;
            }
            else if (unitEvent is SpvReportEvent)
            {
                allPropeties = new SpvTemplateEventAllProperties(EventToolbar.Report);
                allPropeties.SaveFired += allPropeties_SaveFired;
            }
            else if (unitEvent is SpvVAVEventWithImages || unitEvent is SpvConnectionEvent
                || unitEvent is SpvUnitErrorEvent || unitEvent is SpvUnitWarningEvent
                || unitEvent is SpvUnitManagementEvent)
                allPropeties = new SpvTemplateEventAllProperties(EventToolbar.VAV);
            else if (unitEvent is SpvExportPhotoEvent || unitEvent is SpvExportVideoEvent)
                allPropeties = new SpvTemplateEventAllProperties(EventToolbar.ExportData);
            else
                allPropeties = new SpvTemplateEventAllProperties(EventToolbar.None);
            

            // The panel and SetContent both receive the cached copy, so later changes arrive
            // through that copy's ObjectUpdated event.
            unitEvent = (FxEvent)unitEvent.GetCachedVersion();
            allPropeties.Content = unitEvent;

            #endregion

            SetContent(unitEvent);
        }

        /// <summary>
        /// Acts only after ConfigPatrol has created the web page. A click before that does nothing.
        /// </summary>
        void patrolReportButtons_PrintReportClicked(object sender, EventArgs e)
        {
            if (WebPage != null)
                WebPage.PrintWebPage();
        }
        /// <summary>
        /// Same guard as printing: an export request with no web page yet is ignored.
        /// </summary>
        void patrolReportButtons_ExportReportClicked(object sender, EventArgs e)
        {
            if (WebPage != null)
                WebPage.ExportWebPage();
        }
        /// <summary>
        /// Writes the edited image back through the report's file and clears the dirty flag, so
        /// AskToSaveReport does not prompt again for the same edits. Does nothing when the content
        /// is no longer a report, for example after SetContent(null).
        /// </summary>
        void allPropeties_SaveFired(object sender, EventArgs e)
        {
            SpvReportEvent reportEvent = content as SpvReportEvent;
            if (reportEvent != null)
            {
                reportEvent.ReportFile.SaveImageInDisk(EditableImage.Image);
                EditableImage.SelectedReportIsDirty = false;
            }
        }

        /// <summary>
        /// Keeps the VAV toolbar's image equal to the holder's current selection. ConfigVAV makes
        /// the same assignment once when the event loads.
        /// </summary>
        void VAVImageList_SelectedImageChanged(object sender, EventArgs e)
        {
            if (allPropeties.VAVButtons != null && VAVImageList != null)
                allPropeties.VAVButtons.Image = VAVImageList.SelectedImage;
        }

        #region Destructor, IDisposable

        /// <summary>
        /// Public teardown entry point. The finalizer calls Dispose(false), which does no work, so
        /// cleanup only happens through this call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Must run before SetContent(null) below, because it reads content and
                // editableImage to decide whether to prompt.
                AskToSaveReport();

                // Only one branch applies, chosen by content type, and it undoes what the
                // constructor or a Config method set up for that type. The local photo image is
                // disposed because ConfigLocalPhoto loaded it from the photo file for this
                // control.
                if (content is SpvReportEvent)
                {
                    allPropeties.SaveFired -= allPropeties_SaveFired;

                    if (EditableImage != null)
                        EditableImage.Image = null;
                }
                else if (content is SpvPatrolEvent)
                {
                    allPropeties.PrintReportClicked -= patrolReportButtons_PrintReportClicked;
                    allPropeties.ExportReportClicked -= patrolReportButtons_ExportReportClicked;
                }
                else if (content is SpvLocalPhotoEvent && Image != null)
                {
                    Image.Dispose();
                    Image = null;
                }
                else if (content is SpvVAVEventWithImages && VAVImageList != null)
                {
                    VAVImageList.SelectedImageChanged -= VAVImageList_SelectedImageChanged;
                    VAVImageList.VAVImages = null;
                    VAVImageList.SelectedImage = null;
                }

                // Clearing content also unsubscribes from ObjectUpdated and disposes the old event
                // if it implements IDisposable.
                SetContent(null);

                // Going through the property raises IconImageChanged, so bound viewers drop the
                // composed bitmap.
                IconImage = null;

                // Detaches the playback commands from the video stream before the properties panel
                // is disposed below.
                if(allPropeties != null 
                    && allPropeties.LocalRecordingButtons != null
                    && allPropeties.LocalRecordingButtons.LocalRecordingPlayBackCommands != null)
                    allPropeties.LocalRecordingButtons.LocalRecordingPlayBackCommands.VideoStream = null;

                if(allPropeties != null)
                    allPropeties.Dispose();

                // Finalization is suppressed only on this path. A call from the finalizer never
                // reaches it.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Passes false, so none of the managed cleanup above runs from finalization.
        /// </summary>
        ~SpvTemplateEvents()
        {
            Dispose(false);        
        }

        #endregion

        #region General properties

        /// <summary>
        /// The getter returns a composed bitmap, not the icon that was assigned. Null clears it.
        /// IconImageChanged fires on every assignment, even when nothing changed.
        /// </summary>
        [FxProperty(Wrapper = FxPropertyWrapperStyle.PictureBox, Dock = DockStyle.Left, Width = 578, MaxPerRow = 5, Label = "", SizeMode = PictureBoxSizeMode.CenterImage)]
        public Image IconImage
        {
            get { return iconImage; }
            set
            {
                if (value != null)
                {
                    // Actualizamos con el icono del evento
                    iconImage = GetNoPhotoImage(value);
                    if (iconImage != null)
                        iconImage.Tag = "dispose";
                }
                else
                    iconImage = null;
                
                // Raised for null and non-null values alike, after the backing field is updated.
                if (IconImageChanged != null)
                    IconImageChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler IconImageChanged;

        [FxProperty(NoUI = true)]
        public bool IconImageVisible
        {
            get { return iconImageVisible; }
            set
            {
                iconImageVisible = value;
                if (IconImageVisibleChanged != null)
                    IconImageVisibleChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler IconImageVisibleChanged;

        /// <summary>
        /// Builds a new 500x100 bitmap with the icon centred at the top and a localized caption
        /// centred at the bottom. The icon x position uses integer halves: a 17-pixel icon gives
        /// 250 - 8 = 242. The caller owns the returned bitmap.
        /// </summary>
        private Image GetNoPhotoImage(Image icon)
        {
            Bitmap mapa = new Bitmap(500, 100);

            using (Graphics g = Graphics.FromImage(mapa))
            using (Font font = new Font(FontFamily.GenericSansSerif, 9))
            using (System.Drawing.SolidBrush brush = new SolidBrush(FxViewer.Skin.GetForeColor(FxControlStyles.Label)))
            {
                // The caption is measured with the same font it is drawn with, so the centring and
                // bottom alignment match the drawn text.
                string strText = FxFramework.Framework.Translator.GetLocalizedString("!strSpvTemplateEventsIconImageLabel");
                SizeF size_text = g.MeasureString(strText, font);

                // Pintamos el icono en la parte superior
                g.DrawImage(icon, (mapa.Width / 2) - (icon.Width / 2), 0);
                // Ahora el texto en la parte inferior
                float pos_x = (mapa.Width / 2) - (size_text.Width / 2);
                // Bottom-aligns the caption: a measured width of 120 and height of 14 place it at
                // x = 250 - 60 = 190 and y = 100 - 14 = 86.
                float pos_y = mapa.Height - size_text.Height;
                g.DrawString(strText, font, brush, pos_x, pos_y);
            }

            return mapa;
        }

        /// <summary>
        /// Raises ImageChanged before copying the image into allPropeties, so allPropeties must
        /// already exist whenever this is set.
        /// </summary>
        [FxProperty(Wrapper = FxPropertyWrapperStyle.ListPanel, Dock = DockStyle.Left, Width = 600, MaxPerRow = 5, SizeMode = PictureBoxSizeMode.CenterImage)]
        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                if (ImageChanged != null)
                    ImageChanged(this, EventArgs.Empty);
                allPropeties.Image = image;
            }
        }
        public event EventHandler ImageChanged;

        [FxProperty(NoUI = true)]
        public bool ImageVisible
        {
            get { return imageVisible; }
            set
            {
                imageVisible = value;
                if (ImageVisibleChanged != null)
                    ImageVisibleChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler ImageVisibleChanged;

        [FxProperty(Wrapper = FxPropertyWrapperStyle.ListPanel, Dock = DockStyle.Left, Width = 600, MaxPerRow = 5)]
        public SpvVAVImagesHolder VAVImageList
        {
            get { return vavImageList; }
            // Empties the file list of the holder being replaced, then passes the new holder to
            // allPropeties. Unlike most setters here, it raises no change event.
            set
            {
                if (vavImageList != null)
                    vavImageList.VAVImages = null;
                vavImageList = value;
                allPropeties.VAVImages = vavImageList;

            }
        }

        [FxProperty(NoUI = true)]
        public bool VAVImageListVisible
        {
            get { return vavImageListVisible; }
            set
            {
                vavImageListVisible = value;
                if (VAVImageListVisibleChanged != null)
                    VAVImageListVisibleChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler VAVImageListVisibleChanged;

        [FxProperty(Wrapper = FxPropertyWrapperStyle.ListPanel, Dock = DockStyle.Left, Width = 600, MaxPerRow = 5)]
        public FxEditableImage EditableImage
        {
            get { return editableImage; }
            set
            {
                // Assigning the same instance does nothing. A new instance is forwarded to the
                // image editor buttons when that panel exists, and then EditableImageChanged
                // fires.
                if (editableImage != value)
                {
                    editableImage = value;
                    if (allPropeties.ImageEditorPanelButtons != null)
                        allPropeties.ImageEditorPanelButtons.EditableImage = editableImage;
                    if (EditableImageChanged != null)
                        EditableImageChanged(this, new EventArgs());
                }
            }

        }

        public event EventHandler EditableImageChanged;

        [FxProperty(NoUI = true)]
        public bool EditableImageVisible
        {
            get
            {
                return editableImageVisible;
            }
            set
            {
                editableImageVisible = value;
                if (EditableImageVisibleChanged != null)
                    EditableImageVisibleChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler EditableImageVisibleChanged;

        /// <summary>
        /// Copies the editable image's selection into the image editor panel.
        /// ImageEditorPanelButtons and EditableImage must both be set when this runs.
        /// </summary>
        public void editableImage_SelectionChanged(object sender, EventArgs e)
        {
            FxImageEditorPanel iep = this.AllPropeties.ImageEditorPanelButtons.ImageEditorPanel;
            iep.Selection = this.EditableImage.Selection;
        }

        [FxProperty(Wrapper = FxPropertyWrapperStyle.ListPanel, Dock = DockStyle.Left, Width = 600, MaxPerRow = 5)]
        public SpvWebPage WebPage
        {
            get { return webPage; }
            set
            {
                // The change event fires only for a different instance, so reusing the existing
                // page in ConfigPatrol raises nothing.
                if (webPage != value)
                {
                    webPage = value;
                    if (WebPageChanged != null)
                        WebPageChanged(this, new EventArgs());
                }
            }
        }

        public event EventHandler WebPageChanged;

        [FxProperty(NoUI = true)]
        public bool WebPageVisible
        {
            get
            {
                return webPageVisible;
            }
            set
            {
                webPageVisible = value;
                if (WebPageVisibleChanged != null)
                    WebPageVisibleChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler WebPageVisibleChanged;

        [FxProperty(NoUI = true)]
        public bool LocalRecording
        {
            get
            {
                return localRecording;
            }
            // Maps the flag onto the shown event: true marks it Saved and false marks it Deleted.
            // content must be non-null when this is set.
            set
            {
                localRecording = value;
                if (localRecording)
                    content.State = FxObjectState.Saved;
                else
                    content.State = FxObjectState.Deleted;
            }
        }

        [FxProperty(NoDB = true, NoUI = true)]
        public SpvMpegVideoStream VideoStream
        {
            get { return videoStream; }
            // When the value actually changes, the new stream goes to the video viewer and the
            // playback controls. At that point viewerArea and allPropeties.LocalRecordingButtons
            // are dereferenced, so both must exist. Assigning the current value, including null
            // twice, does nothing.
            set
            {
                if (videoStream != value)
                {
                    videoStream = value;
                    if (viewerArea.VideoViewer != null)
                        viewerArea.VideoViewer.VideoStream = videoStream;
                    if (allPropeties.LocalRecordingButtons.VideoPlaybackControls != null)
                        allPropeties.LocalRecordingButtons.VideoPlaybackControls.VideoStream = videoStream;
                }
            }
        }

        [FxProperty(Wrapper = FxPropertyWrapperStyle.ListPanel, Width = 600, MaxPerRow = 5)]
        public VideoViewerArea ViewerArea
        {
            get
            {
                return viewerArea;
            }
            // A change of instance raises ViewerAreaChanged. PrepareForView assigns through this
            // property the first time, so listeners see the new area.
            set
            {
                if (viewerArea != value)
                {
                    viewerArea = value;
                    if (ViewerAreaChanged != null)
                        ViewerAreaChanged(this, EventArgs.Empty);
                }
            }

        }
        public event EventHandler ViewerAreaChanged;

        /// <summary>
        /// Backing field for ViewerArea. PrepareForView updates its parent reference directly when
        /// the area already exists.
        /// </summary>
        VideoViewerArea viewerArea;

        [FxProperty(NoUI = true)]
        public bool ViewerAreaVisible
        {
            get
            {
                return viewerAreaVisible;
            }
            set
            {
                viewerAreaVisible = value;
                if (ViewerAreaVisibleChanged != null)
                    ViewerAreaVisibleChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler ViewerAreaVisibleChanged;
        /// <summary>
        /// Only local recording events get video. The viewer area is created on first view, or
        /// given this control as its parent again. The commands are pointed at the event, and a
        /// stream tied to the event's camera is created once and kept. The file name is reassigned
        /// on every call. If that throws, an error box is shown and the stream is still passed to
        /// the buttons.
        /// </summary>
        protected override void PrepareForView()
        {
            SpvLocalRecordingEvent localRecordingEvent = content as SpvLocalRecordingEvent;
            if (localRecordingEvent != null)
            {
                if (viewerArea == null)
                    ViewerArea = new VideoViewerArea(this);
                else
                    viewerArea.parentReference = this;
                if (viewerArea.VideoViewer == null)
                    viewerArea.VideoViewer = new SpvVideoFrameHolder();

                this.allPropeties.LocalRecordingButtons.LocalRecordingCommands.ParentReference = content as SpvLocalRecordingEvent;
                this.allPropeties.LocalRecordingButtons.VideoPlaybackControls.VisiblesFeatures = SpvVideoEventsAndPlaybackControlsCommands.LocalRecordingEventCommands;

                if (this.VideoStream == null)
                {
                    this.VideoStream = new SpvMpegVideoStream();
                    this.VideoStream.Camera = localRecordingEvent.Camera;
                }
                   
                try
                {
                    this.VideoStream.FileName = (content as SpvLocalRecordingEvent).VideoFile.FileName;
                }
                catch (Exception exception)
                {
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxErrorOpenRecVideo", exception, "!strMessageBoxTitleError", MessageBoxIcon.Error, MessageBoxButtons.OK);
                }

                this.allPropeties.LocalRecordingButtons.VideoStream = this.VideoStream;
            }
        }

        /// <summary>
        /// Dropping the stream through the property also clears it from the viewer and the playback
        /// controls. PrepareForView then builds a new stream next time, because it checks for null.
        /// </summary>
        protected override void UnprepareForView()
        {
            VideoStream = null;
        }

        /// <summary>
        /// Plain setter with no change event and no handler changes. The handlers attached in the
        /// constructor stay on the instance they were added to.
        /// </summary>
        [FxProperty(Wrapper = FxPropertyWrapperStyle.ListPanel, MaxPerRow = 5, Alignment = ContentAlignment.TopLeft)]
        public SpvTemplateEventAllProperties AllPropeties
        {
            get { return allPropeties; }
            set
            {
                allPropeties = value;
            }
        }

        #endregion

        /// <summary>
        /// Asigna el evento mostrado y configura las propiedades del control segun su tipo
        /// </summary>
        /// <param name="evento"></param>
        private void SetContent(FxEvent evento)
        {
            // The previous event is unhooked and disposed, when it implements IDisposable, before
            // the new one is stored. This leaves an ObjectUpdated subscription only on the event
            // currently held. Passing null clears content but leaves every panel value as it was.
            if (content != null)
            {
                content.ObjectUpdated -= new FxRecordUpdatedEventHandler(_event_ObjectUpdated);
                IDisposable disposable = content as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }

            content = evento;
            if (content != null)
            {
                // Subscribing after the common fields are refreshed is not required. Any later
                // record update re-enters SetContent through _event_ObjectUpdated.
                content.ObjectUpdated += new FxRecordUpdatedEventHandler(_event_ObjectUpdated);

                // Se actualizan las properties comunes para todos los tipos de eventos.
                allPropeties.EventType = content.Name;
                allPropeties.Time = content.DateAndTime;
                allPropeties.MachineName = content.MachineName;
                allPropeties.UserName = content.UserName;
                allPropeties.Protected = content.Protected;
                allPropeties.Description = content.Description;

                // Hay que mostrar las propiedades propias de cada evento
                if (content is SpvConnectionEvent)
                    ConfigConnection();
                else if (content is FxLoginEvent)
                    ConfigLogin();
                else if (content is FxDBDeletedEvent)
                    ConfigDBDeleted();
                else if (content is SpvLoginEvent)
                    ConfigLoginSpv();
                else if (content is SpvDBDeletedEvent)
                    ConfigDBDeletedSpv();
                else if (content is SpvLocalPhotoEvent)
                    ConfigLocalPhoto();
                else if (content is SpvVAVEventWithImages)
                    ConfigVAV();
                else if (content is SpvReportEvent)
                    ConfigReport();
                else if (content is SpvLocalRecordingEvent)
                    ConfigLocalRecording();
                else if (content is SpvOutputChangedEvent)
                    ConfigOutputChanged();
                else if (content is SpvLocalSettingsChangedEvent)
                    ConfigLocalSettingsChanged();
                else if (content is SpvRemoteSettingsChangedEvent)
                    ConfigRemoteSettingsChanged();
                else if (content is SpvMonitorEvent)
                    ConfigMonitor();
                else if (content is SpvExportVideoEvent)
                    ConfigExportVideo();
                else if (content is SpvExportPhotoEvent)
                    ConfigExportPhoto();
                else if (content is SpvUnitErrorEvent)
                    ConfigUnitErrorEvent();
                else if (content is SpvUnitWarningEvent)
                    ConfigUnitWarningEvent();
                else if (content is SpvPatrolEvent)
                    ConfigPatrol();
                else if (content is SpvUnitManagementEvent)
                    ConfigUnitManagement();
            }
        }

        /// <summary>
        /// Reloads the full record. If it still yields an FxEvent, its cached copy replaces the
        /// current event through SetContent, which runs the matching Config method again. Any other
        /// result is treated as a deletion and clears the content.
        /// </summary>
        void _event_ObjectUpdated(object sender, FxRecordUpdatedEventArgs e)
        {
            FxEvent newEvent = e.Record.GetFullObject() as FxEvent;
            if (newEvent != null)
                SetContent(newEvent.GetCachedVersion() as FxEvent);
            else // si el evento se borro, no tiene sentido mantener informacion
                SetContent(null);
        }
        
        [FxProperty(NoDB = true, NoUI = true)]
        public FxEvent Content
        {
            get { return content; }
        }

        #region Acciones especificas para ver cada evento
        /// <summary>
        /// The session's close time fills the end time row. VAV rows and toolbar are hidden, and
        /// the comment is hidden for this type.
        /// </summary>
        private void ConfigRemoteSettingsChanged()
        {
            SpvRemoteSettingsChangedEvent se = (SpvRemoteSettingsChangedEvent)content;
            IconImage = se.GetIcon(16);
            allPropeties.EndTime = se.CloseDateTime;
            allPropeties.Unit = se.Unit;
            this.HideVAVControls(true);
            allPropeties.CommentVisible = false;
        }
        /// <summary>
        /// No unit is shown for local changes, so the unit and comment rows are hidden and only the
        /// event's icon identifies it.
        /// </summary>
        private void ConfigLocalSettingsChanged()
        {
            SpvLocalSettingsChangedEvent slsc = (SpvLocalSettingsChangedEvent)content;
            IconImage = slsc.GetIcon(16);
            allPropeties.UnitVisible = false;
            this.HideVAVControls(true);
            allPropeties.CommentVisible = false;
        }
        /// <summary>
        /// Actualizar unit; comment
        /// No mostrar los botones de un VAV
        /// </summary>
        private void ConfigOutputChanged()
        {
            // One of the few non-VAV types that keeps its comment row, since it copies the comment
            // and never hides it.
            SpvOutputChangedEvent sci = (SpvOutputChangedEvent)content;
            IconImage = sci.GetIcon(16);
            allPropeties.Unit = sci.Unit;
            allPropeties.Comment = sci.Comment;
            this.HideVAVControls(true);
        }
        /// <summary>
        /// Hacer visibles - Local recording Camera, unit, startTime, endTime, comment
        /// Hacer visibles - Local recording buttons
        /// No mostrar los botones de un VAV
        /// </summary>
        private void ConfigLocalRecording()
        {
            // Unlike most types, this one hides the icon and shows the video viewer area instead.
            // The stream itself is attached later by PrepareForView, not here.
            SpvLocalRecordingEvent sr = (SpvLocalRecordingEvent)content;
            allPropeties.Unit = sr.Unit;
            allPropeties.Camera = sr.Camera;
            allPropeties.EndTime = sr.EndTime;
            allPropeties.StartTime = sr.StartTime;
            allPropeties.Comment = sr.Comment;
            allPropeties.StartTimeVisible = true;
            this.ViewerAreaVisible = true;
            allPropeties.LocalRecordingButtonsVisible = true;
            allPropeties.CameraVisible = true;
            allPropeties.EndTimeVisible = true;
            this.HideVAVControls(true);
            this.IconImageVisible = false;
        }
        /// <summary>
        /// Hacer visible la imagen editable del informe; unit; camera; comment
        /// Hacer visibles - Report buttons
        /// No mostrar los botones de un VAV
        /// </summary>
        private void ConfigReport()
        {
            // Creates a new FxEditableImage on every call and loads it from the report file. Its
            // dirty flag is what AskToSaveReport and allPropeties_SaveFired work with.
            SpvReportEvent sr = (SpvReportEvent)content;
            allPropeties.Unit = sr.Unit;
            // Hides the unit row when the report has no unit.
            if(allPropeties.Unit == null)
                allPropeties.UnitVisible = false;
            allPropeties.Camera = sr.Camera;
            if(allPropeties.Camera == null)
                allPropeties.CameraVisible = false;
            allPropeties.Comment = sr.Comment;
            EditableImage = new FxEditableImage();
            EditableImage.Image = sr.ReportFile.LoadImage();
            EditableImageVisible = true;

            allPropeties.ImageEditorPanelButtonsVisible = true;
            allPropeties.CameraVisible = true;
            HideVAVControls(true);
            IconImageVisible = false;
        }
        /// <summary>
        /// Hacer visibles - Local photo Camera, unit, photoTime, comment
        /// Hacer visibles - Local photo buttons
        /// No mostrar los botones de un VAV
        /// </summary>
        private void ConfigLocalPhoto()
        {
            // Loads the photo into the Image property, which Dispose releases for this content
            // type.
            SpvLocalPhotoEvent kernelLocalPhoto = (SpvLocalPhotoEvent)content;
            allPropeties.Unit = kernelLocalPhoto.Unit;
            allPropeties.Camera = kernelLocalPhoto.Camera;
            allPropeties.Comment = kernelLocalPhoto.Comment;
            allPropeties.PhotoTime = kernelLocalPhoto.PhotoTime;
            Image = kernelLocalPhoto.PhotoFile.LoadImage();
            // Photo buttons appear only if the photo file produced an image. ImageVisible is set
            // true even when loading returned null.
            allPropeties.LocalPhotoButtonsVisible = Image != null ? true : false;
            allPropeties.PhotoTimeVisible = true;
            this.ImageVisible = true;
            allPropeties.CameraVisible = true;
            this.HideVAVControls(true);
            this.IconImageVisible = false;
        }
        /// <summary>
        /// Hacer visibles - VAV properties Camera, unit, VAVTime, processingTime, VAVInput, error, comment
        /// Hacer visibles - VAV buttons
        /// </summary>
        private void ConfigVAV()
        {
            // Fills the VAV rows and image holder. The holder is created once and reused when the
            // event reloads.
            SpvVAVEventWithImages vavComposite = (SpvVAVEventWithImages)content;

            allPropeties.Unit = vavComposite.Unit;
            allPropeties.UnitVisible = vavComposite.Unit == null ? false : true;
            allPropeties.UserNameVisible = false;

            allPropeties.Camera = vavComposite.Camera;
            allPropeties.CameraVisible = vavComposite.Camera == null ? false : true;
            allPropeties.Comment = vavComposite.Comment;

            allPropeties.ProcessingTime = vavComposite.ProcessingTime;
            allPropeties.VAVTime = vavComposite.VAVTime;
            allPropeties.VAVInput = vavComposite.VAVInput;
            allPropeties.Processed = vavComposite.Processed;
            if (VAVImageList == null)
                VAVImageList = new SpvVAVImagesHolder();

            // Collects up to four file names in a fixed order: alarm, post 1, post 2, post 3,
            // skipping missing ones. Example: with only the alarm and post 2 images present, the
            // list holds two names in that order.
            List<string> imageFileNames = new List<string>();
            if (vavComposite.VAVAlarmImage != null)
                imageFileNames.Add(vavComposite.VAVAlarmImage.FileName);
            if (vavComposite.VAVPostImage1 != null)
                imageFileNames.Add(vavComposite.VAVPostImage1.FileName);
            if (vavComposite.VAVPostImage2 != null)
                imageFileNames.Add(vavComposite.VAVPostImage2.FileName);
            if (vavComposite.VAVPostImage3 != null)
                imageFileNames.Add(vavComposite.VAVPostImage3.FileName);

            VAVImageList.VAVImages = imageFileNames;

            // Export and report creation are switched off when no image is selected after loading.
            // This method never sets them back to true.
            if (VAVImageList.VAVImages == null || VAVImageList.SelectedImage == null)
            {
                allPropeties.VAVButtons.ExportFileEnabled = false;
                allPropeties.VAVButtons.CreateReportEnabled = false;
            }
            // The error row is shown only when the description is non-empty, and then it carries
            // that text.
            if (string.IsNullOrEmpty(vavComposite.ErrorDescription))
                allPropeties.VAVErrorVisible = false;
            else
            {
                allPropeties.VAVError = vavComposite.ErrorDescription;
                allPropeties.VAVErrorVisible = true;
            }

            if (allPropeties.VAVButtons != null && VAVImageList != null)
                allPropeties.VAVButtons.Image = VAVImageList.SelectedImage;
            if (VAVImageList != null)
            {
                VAVImageList.SelectedImageChanged += new EventHandler(VAVImageList_SelectedImageChanged);
            }
            // Closing is offered only while the event is not yet processed.
            allPropeties.VAVButtons.CloseVAVEnabled = !vavComposite.Processed;
            allPropeties.CameraVisible = true;
            IconImageVisible = false;
        }
        /// <summary>
        /// Always hides the VAV-only rows and the image list. The flag controls only the VAV
        /// toolbar, which stays visible when false is passed. Connection, unit error, unit warning
        /// and unit management pass false, then trim the toolbar with HideCommonVAVToolbarControls,
        /// which matches the VAV toolbar their constructor branch chose.
        /// </summary>
        private void HideVAVControls(bool hideToolbar)
        {
            allPropeties.ProcessingTimeVisible = false;
            allPropeties.VAVTimeVisible = false;
            allPropeties.VAVInputVisible = false;
            allPropeties.VAVErrorVisible = false;
            allPropeties.VAVButtonsVisible = !hideToolbar;
            VAVImageListVisible = false;
        }
        /// <summary>
        /// Keeps the toolbar but hides its close, report, export and watermark buttons. VAVButtons
        /// must exist when this runs.
        /// </summary>
        private void HideCommonVAVToolbarControls()
        {
            allPropeties.VAVButtons.CloseVAVVisible = false;
            allPropeties.VAVButtons.CreateReportVisible = false;
            allPropeties.VAVButtons.ExportFileVisible = false;
            allPropeties.VAVButtons.SaveWaterMarkingVisible = false;
        }
        /// <summary>
        /// Hacer visible y actualizar unit; endTime; comment
        /// Ocultar los botones comunes de un VAV
        /// </summary>
        private void ConfigConnection()
        {
            // The disconnect time fills the end time row, and the VAV toolbar stays visible
            // without its common buttons.
            SpvConnectionEvent kernelEventConnectionClosed = (SpvConnectionEvent)content;
            allPropeties.Unit = kernelEventConnectionClosed.Unit;
            allPropeties.EndTime = kernelEventConnectionClosed.DisconnectTime;
            allPropeties.Comment = kernelEventConnectionClosed.Comment;
            IconImage = kernelEventConnectionClosed.GetIcon(16);
            allPropeties.EndTimeVisible = true;
            HideVAVControls(false);
            HideCommonVAVToolbarControls();
        }
        /// <summary>
        /// Hacer visible y actualizar endTime
        /// Hacer invisible comment
        /// No mostrar los botones de un VAV
        /// </summary>
        private void ConfigLogin()
        {
            // The logout time is shown as the end time, and the comment row is hidden.
            FxLoginEvent kernelEventLogin = (FxLoginEvent)content;
            allPropeties.EndTime = kernelEventLogin.LogoutDateTime;
            IconImage = kernelEventLogin.GetIcon(16);
            allPropeties.EndTimeVisible = true;
            HideVAVControls(true);
            allPropeties.CommentVisible = false;
        }
        /// <summary>
        /// Same as ConfigLogin, with the unit row also hidden.
        /// </summary>
        private void ConfigLoginSpv()
        {
            SpvLoginEvent kernelEventLogin = (SpvLoginEvent)content;
            allPropeties.EndTime = kernelEventLogin.LogoutDateTime;
            IconImage = kernelEventLogin.GetIcon(16);
            allPropeties.EndTimeVisible = true;
            allPropeties.UnitVisible = false;
            HideVAVControls(true);
            allPropeties.CommentVisible = false;
        }
        /// <summary>
        /// Shows only the icon and the common fields. The unit and comment rows are hidden.
        /// </summary>
        private void ConfigDBDeleted()
        {
            FxDBDeletedEvent kernelEventDeleted = (FxDBDeletedEvent)content;
            IconImage = kernelEventDeleted.GetIcon(16);
            allPropeties.UnitVisible = false;
            HideVAVControls(true);
            allPropeties.CommentVisible = false;
        }
        /// <summary>
        /// Same settings as ConfigDBDeleted, applied to SpvDBDeletedEvent.
        /// </summary>
        private void ConfigDBDeletedSpv()
        {
            SpvDBDeletedEvent kernelEventDeleted = (SpvDBDeletedEvent)content;
            IconImage = kernelEventDeleted.GetIcon(16);
            allPropeties.UnitVisible = false;
            HideVAVControls(true);
            allPropeties.CommentVisible = false;
        }
        /// <summary>
        /// Shows the monitor row, and hides the unit and comment rows.
        /// </summary>
        private void ConfigMonitor()
        {
            SpvMonitorEvent kernelEvent_Monitor = (SpvMonitorEvent)content;
            IconImage = kernelEvent_Monitor.GetIcon(16);
            allPropeties.Monitor = kernelEvent_Monitor.Monitor;
            allPropeties.MonitorVisible = true;
            allPropeties.UnitVisible = false;
            HideVAVControls(true);
            allPropeties.CommentVisible = false;
        }
        /// <summary>
        /// LocalRecordingEvent holds an id. A positive id is resolved to the full recording, and
        /// its unit, camera and times are copied only if it loads and is not deleted. The
        /// exported-file buttons follow the id alone: id 0 hides them, and id 7 shows them even if
        /// the recording could not be loaded.
        /// </summary>
        private void ConfigExportVideo()
        {
            SpvExportVideoEvent kernelEvent_ExportVideo = (SpvExportVideoEvent)content;
            IconImage = kernelEvent_ExportVideo.GetIcon(16);
            allPropeties.Comment = kernelEvent_ExportVideo.Comment;
            allPropeties.ExportedFile = kernelEvent_ExportVideo.ExportedFile;
            SpvLocalRecordingEvent localRecordingEvent = null;
            if (kernelEvent_ExportVideo.LocalRecordingEvent > 0)
            {
                FxReference localRecordingEventReference = new FxReference(typeof(SpvLocalRecordingEvent), kernelEvent_ExportVideo.LocalRecordingEvent);
                if(localRecordingEventReference != null)
                    localRecordingEvent = localRecordingEventReference.GetFullObject() as SpvLocalRecordingEvent;
            }
            if (localRecordingEvent != null && !localRecordingEvent.Deleted)
            {
                allPropeties.Unit = localRecordingEvent.Unit;
                allPropeties.Camera = localRecordingEvent.Camera;
                allPropeties.EndTime = localRecordingEvent.EndTime;
                allPropeties.StartTime = localRecordingEvent.StartTime;
            }
            allPropeties.ExportedFileVisible = true;
            allPropeties.ExportedFileButtonsVisible = kernelEvent_ExportVideo.LocalRecordingEvent > 0? true: false;
            allPropeties.StartTimeVisible = true;
            allPropeties.CameraVisible = true;
            allPropeties.EndTimeVisible = true;
            HideVAVControls(true);
        }
        /// <summary>
        /// Same pattern keyed on CameraEvent and resolved as SpvCameraEvent. Only unit and camera
        /// are copied, and no time rows are touched.
        /// </summary>
        private void ConfigExportPhoto()
        {
            SpvExportPhotoEvent kernelEvent_ExportPhoto = (SpvExportPhotoEvent)content;
            IconImage = kernelEvent_ExportPhoto.GetIcon(16);
            allPropeties.Comment = kernelEvent_ExportPhoto.Comment;
            allPropeties.ExportedFile = kernelEvent_ExportPhoto.ExportedFile;
            SpvCameraEvent localPhotoEvent = null;
            if (kernelEvent_ExportPhoto.CameraEvent > 0)
            {
                FxReference localRecordingEventReference = new FxReference(typeof(SpvCameraEvent), kernelEvent_ExportPhoto.CameraEvent);
                if (localRecordingEventReference != null)
                    localPhotoEvent = localRecordingEventReference.GetFullObject() as SpvCameraEvent;
            }
            if (localPhotoEvent != null && !localPhotoEvent.Deleted)
            {
                allPropeties.Unit = localPhotoEvent.Unit;
                allPropeties.Camera = localPhotoEvent.Camera;
            }
            allPropeties.ExportedFileVisible = true;
            allPropeties.ExportedFileButtonsVisible = kernelEvent_ExportPhoto.CameraEvent > 0? true: false;
            allPropeties.CameraVisible = true;
            HideVAVControls(true);
        }
        private void ConfigUnitErrorEvent()
        {
            SpvUnitErrorEvent kernelEvent_ErrorUnit = (SpvUnitErrorEvent)content;
            IconImage = kernelEvent_ErrorUnit.GetIcon(16);
            allPropeties.EndTime = kernelEvent_ErrorUnit.EndTime;
            allPropeties.Comment = kernelEvent_ErrorUnit.Comment;
            allPropeties.Unit = kernelEvent_ErrorUnit.Unit;
            allPropeties.EndTimeVisible = true;
            HideVAVControls(false);
            HideCommonVAVToolbarControls();
        }
        private void ConfigUnitWarningEvent()
        {
            SpvUnitWarningEvent kernelEvent_WarningUnit = (SpvUnitWarningEvent)content;
            IconImage = kernelEvent_WarningUnit.GetIcon(16);
            allPropeties.EndTime = kernelEvent_WarningUnit.EndTime;
            allPropeties.Comment = kernelEvent_WarningUnit.Comment;
            allPropeties.Unit = kernelEvent_WarningUnit.Unit;
            allPropeties.EndTimeVisible = true;
            HideVAVControls(false);
            HideCommonVAVToolbarControls();
        }
        /// <summary>
        /// Clears Unit so no value from an earlier event remains. The web page is created once and
        /// reused on later updates.
        /// </summary>
        private void ConfigPatrol()
        {
            SpvPatrolEvent kernelEvent_Patrol = (SpvPatrolEvent)content;

            allPropeties.Unit = null;
            allPropeties.StartTime = kernelEvent_Patrol.InitDateTime;
            allPropeties.EndTime = kernelEvent_Patrol.EndDateTime;
            allPropeties.Comment = kernelEvent_Patrol.Comment;
            IconImage = kernelEvent_Patrol.GetIcon(16);
            allPropeties.EndTimeVisible = true;
            allPropeties.UnitVisible = false;
            allPropeties.PatrolReportButtonsVisible = true;
            WebPageVisible = true;
            if (WebPage == null)
                WebPage = new SpvWebPage();
            // Button state changes only when a report path is set. Print, export and open are then
            // enabled exactly when that file exists on disk.
            if (kernelEvent_Patrol.ReportFile != null && !string.IsNullOrEmpty(kernelEvent_Patrol.ReportFile.FileName))
            {
                allPropeties.PatrolReportButtons.PrintReportEnabled = 
                    allPropeties.PatrolReportButtons.ExportReportEnabled =
                    allPropeties.PatrolReportButtons.OpenPatrolReportEnabled = File.Exists(kernelEvent_Patrol.ReportFile.FileName);
                // Assigning an empty name first gives the page a value different from its current
                // one, even when the report path has not changed.
                WebPage.FileName = "";
                WebPage.FileName = kernelEvent_Patrol.ReportFile.FileName;
            }

            HideVAVControls(true);
            IconImageVisible = false;
        }
        /// <summary>
        /// The address and serial rows appear only when non-empty, the unit row only when a unit is
        /// set, and the unit name row always.
        /// </summary>
        private void ConfigUnitManagement()
        {
            SpvUnitManagementEvent kernelEvent_UnitManagement = (SpvUnitManagementEvent)content;
            IconImage = kernelEvent_UnitManagement.GetIcon(16);
            allPropeties.Unit = kernelEvent_UnitManagement.Unit;
            allPropeties.Comment = kernelEvent_UnitManagement.Comment;
            allPropeties.PrimaryAddress = kernelEvent_UnitManagement.PrimaryAddress;
            allPropeties.UnitName = kernelEvent_UnitManagement.UnitName;
            allPropeties.SerialNumber = kernelEvent_UnitManagement.SerialNumber;
            allPropeties.PrimaryAddressVisible = !string.IsNullOrEmpty(kernelEvent_UnitManagement.PrimaryAddress);
            allPropeties.SerialNumberVisible = !string.IsNullOrEmpty(kernelEvent_UnitManagement.SerialNumber);
            allPropeties.UnitNameVisible = true;
            allPropeties.UnitVisible = kernelEvent_UnitManagement.Unit == null? false: true;

            HideVAVControls(false);
            HideCommonVAVToolbarControls();
        }

        /// <summary>
        /// Prompts only for report events whose editable image holds unsaved edits. Yes saves
        /// through the editor toolbar's database save, and No undoes all edits. Dispose calls this
        /// first, but it is public so a viewer can ask before closing.
        /// </summary>
        public void AskToSaveReport()
        {
            SpvReportEvent reportEvent = content as SpvReportEvent;
            if (reportEvent != null)
                if (editableImage != null)
                    if (editableImage.SelectedReportIsDirty && this.Viewers.Count >= 0)
                    {
                        DialogResult result = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextSpvReportEventNotSaved", "!strMessageBoxTitleSpvReportEventNotSaved", MessageBoxIcon.Question, MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                            AllPropeties.ImageEditorPanelButtons.ImageEditorPanel.FilterAndCommands.ImageEditorToolbarSavePrint.SaveInDB();
                        else
                            AllPropeties.ImageEditorPanelButtons.ImageEditorPanel.FilterAndCommands.ImageEditorPanelUndoApplyToolbars.ImageEditorToolbarUndo.UndoAll();
                    }
        }
        #endregion

        #region Variables miembro
        /// <summary>
        /// Holds the composed bitmap from GetNoPhotoImage, not the raw event icon.
        /// </summary>
        Image iconImage;

        Image image;
        bool imageVisible;

        SpvVAVImagesHolder vavImageList;

        FxEditableImage editableImage;
        bool editableImageVisible;

        SpvWebPage webPage;
        bool webPageVisible;

        SpvMpegVideoStream videoStream;

        bool viewerAreaVisible;

        /// <summary>
        /// Panel shared by every setter and Config method. It is created in the constructor and
        /// disposed in Dispose.
        /// </summary>
        SpvTemplateEventAllProperties allPropeties;
        #endregion

        /// <summary>
        /// The event currently shown. Only SetContent writes it, which keeps the ObjectUpdated
        /// subscription on this event alone.
        /// </summary>
        FxEvent content;
    }
}
