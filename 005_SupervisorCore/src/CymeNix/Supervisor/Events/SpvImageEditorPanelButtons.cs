/*
 * Backs an image-editing panel for an event's picture: it applies the selected filter to the
 * current selection, keeps undo snapshots, prints a one-page report, and saves a watermarked copy.
 * The panel is built lazily by ImageEditorPanel, which wires every toolbar button to a handler
 * here, so none of the handlers can fire before that getter has run. Apply pushes a clone of the
 * previous image onto undoStack before replacing it, and Undo, Undo All and Save pop, restore or
 * dispose those snapshots. The NoUI properties (unit, camera, comment, date, manufacturer,
 * editable image) are set by the caller and feed the print layout and the watermark export.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Reflection;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.Events
{
    [FxClass(Viewers = FxClassViewers.Default | FxClassViewers.UIForm | FxClassViewers.Grid, UIClass = true, Translate = false)]
    public class SpvImageEditorPanelButtons : FxObject
    {
        /// <summary>
        /// Owner whose Content is the event that export records are linked to; it may be null, and
        /// _event then returns null.
        /// </summary>
        private SpvTemplateEventAllProperties parentData;
        private FxReference unit;
        private FxReference camera;
        private string comment;
        private DateTime dateTime;
        private string manufacturer;
        private FxEditableImage image;
        private FxImageEditorPanel imageEditorPanel;
        /// <summary>
        /// Snapshots of earlier images, oldest at index 0 and newest at the end; each entry is a
        /// clone this class owns and disposes in ClearUndoList.
        /// </summary>
        private ArrayList undoStack = new ArrayList();

        public SpvImageEditorPanelButtons(SpvTemplateEventAllProperties data)
        {
            this.parentData = data;
        }

        /// <summary>
        /// Takes the event from parentData.Content, giving null instead of throwing when no owner
        /// was passed to the constructor.
        /// </summary>
        private FxEvent _event
        {
            get { return parentData == null ? null : parentData.Content; }
        }

        #region FxImageEditorPanelProperties
        
        [FxProperty(ReferencedClass=typeof(SpvVirtualUnit), NoUI=true)]
        public FxReference Unit
        {
            set { unit = value; }
            get { return unit; }
        }

        [FxProperty(ReferencedClass=typeof(SpvCamera), NoUI=true)]
        public FxReference Camera
        {
            set { camera = value; }
            get { return camera; }
        }
        
        [FxProperty(NoUI=true)]
        public string Comment
        {
            set { comment = value; }
            get { return comment; }
        }

        [FxProperty(NoUI=true)]
        public DateTime DateTime
        {
            set { dateTime = value; }
            get { return dateTime; }
        }

        [FxProperty(NoUI=true)]
        public string Manufacturer
        {
            set { manufacturer = value; }
            get { return manufacturer; }
        }


        [FxProperty(NoUI=true)]
        public FxEditableImage EditableImage
        {
            set { image = value; }
            get { return image; }
        }

        #endregion

        [
        FxProperty(Wrapper = FxPropertyWrapperStyle.Box, MaxPerRow = 2, Alignment = ContentAlignment.MiddleCenter, NoDB = true)
        ]
        public FxImageEditorPanel ImageEditorPanel
        {
            get
            {
                // Built on first access only, so each toolbar event is subscribed once however
                // often the property is read.
                if (imageEditorPanel == null)
                {
                    imageEditorPanel = new FxImageEditorPanel();
                    imageEditorPanel.FilterAndCommands.ImageEditorPanelUndoApplyToolbars.ImageEditorToolbarApply.ApplyClicked += new EventHandler(imageEditorPanel_ApplyClicked);
                    imageEditorPanel.FilterAndCommands.ImageEditorToolbarSavePrint.PrintClicked += new EventHandler(imageEditorPanel_PrintClicked);
                    imageEditorPanel.FilterAndCommands.ImageEditorToolbarSavePrint.SaveWaterMarkingClicked += new EventHandler(ImageEditorToolbarSavePrint_SaveWaterMarkingClicked);
                    imageEditorPanel.FilterAndCommands.ImageEditorToolbarSavePrint.SaveInDBClicked += new EventHandler(imageEditorPanel_SaveInDBClicked);
                    imageEditorPanel.FilterAndCommands.ImageEditorPanelUndoApplyToolbars.ImageEditorToolbarUndo.UndoClicked += new EventHandler(imageEditorPanel_UndoClicked);
                    imageEditorPanel.FilterAndCommands.ImageEditorPanelUndoApplyToolbars.ImageEditorToolbarUndo.UndoAllClicked += new EventHandler(imageEditorPanel_UndoAllClicked);
                    imageEditorPanel.FilterAndCommands.FilterChanged += new EventHandler(FilterAndCommands_FilterChanged);

                    // The watermark-save button is shown only when the current client identity
                    // holds the take-pictures permission.
                    imageEditorPanel.FilterAndCommands.ImageEditorToolbarSavePrint.SaveWaterMarkingVisible = FxFramework.Client.Identity.CheckPermission(typeof (Security.SpvTakePicturesPermission));
                }
                return imageEditorPanel;
            }
        }

        private void ImageEditorToolbarSavePrint_SaveWaterMarkingClicked(object sender, EventArgs e)
        {
            // Falls back to camera id 0 when no camera is set and to an empty unit name when no
            // unit is set, then lets the watermarking helper pick and write the file.
            string path = WaterMarking.SpvSaveWaterMarking.SaveWaterMarkingImage(EditableImage.Image,Camera == null ? 0: ((SpvCamera) Camera.GetObject()).IdInUnit, Unit == null ? "" : Unit.GetDBObject().Name);
            // An empty or null path is treated as "nothing saved", so no export record is written
            // in that case.
            if (!string.IsNullOrEmpty(path))
            {
                SpvExportPhotoEvent exportPhotoEvent = new SpvExportPhotoEvent();
                exportPhotoEvent.ExportedFile = path;
                // Links the export record to the event's database id; this cast needs the owner's
                // content to be an FxDBObject.
                exportPhotoEvent.CameraEvent = ((FxDBObject) this._event).Id;
                exportPhotoEvent.WithWatermarking = true;
                exportPhotoEvent.Save();
            }
        }

        public void imageEditorPanel_ApplyClicked(object sender, EventArgs e)
        {
            // Nothing happens when the selection is empty or no filter is chosen.
            if (!EditableImage.Selection.IsEmpty && imageEditorPanel.FilterAndCommands.Filter != null)
            {
                // Param is compared with a Type in FilterAndCommands_FilterChanged, so Name is the
                // parameter type's simple name, which is what the case labels match.
                string filter = imageEditorPanel.FilterAndCommands.Filter.Param.Name;
                // Stays null for any filter name not listed below, and the image is then left
                // unchanged.
                Image image = null;

                switch (filter)
                {
                    case "FxImageEditorBrightnessContrastParams" :
                        image = FxImageEditor.BrightnessContrast(EditableImage.Image, EditableImage.Selection, (FxImageEditorBrightnessContrastParams) imageEditorPanel.ImageEditorParams.Content);
                        break;
                    case "FxImageEditorColorParams" :
                        image = FxImageEditor.Color(EditableImage.Image, EditableImage.Selection, (FxImageEditorColorParams) imageEditorPanel.ImageEditorParams.Content);
                        break;
                    case "FxImageEditorZoomParams" :
                        image = FxImageEditor.Zoom(EditableImage.Image, EditableImage.Selection, (FxImageEditorZoomParams) imageEditorPanel.ImageEditorParams.Content);
                        // After a zoom the selection is reset to cover the whole image.
                        EditableImage.SelectWholeImage();
                        break;
                    case "FxImageEditorMaskParams" :
                        image = FxImageEditor.Mask(EditableImage.Image, EditableImage.Selection, (FxImageEditorMaskParams) imageEditorPanel.ImageEditorParams.Content);
                        break;
                    case "FxImageEditorGammaParams" :
                        image = FxImageEditor.Gamma(EditableImage.Image, EditableImage.Selection, (FxImageEditorGammaParams) imageEditorPanel.ImageEditorParams.Content);
                        break;
                }

                if (image != null)
                {
                    // The clone is taken before the current image is disposed on the next line, so
                    // the snapshot stays usable for Undo.
                    undoStack.Add(EditableImage.Image.Clone());
                    EditableImage.Image.Dispose();
                    EditableImage.Image = image;
                    // Marks the image as changed, which Undo and Undo All clear again once they
                    // return to the oldest state.
                    EditableImage.SelectedReportIsDirty = true;
                }
            }
        }

        public void imageEditorPanel_PrintClicked(object sender, EventArgs e)
        {
            // Printing is skipped when there is no image; the page itself is drawn in
            // printControl_BeginPrintDocument.
            if (EditableImage.Image != null)
                using (FxPrintControl printControl = new FxPrintControl((System.Windows.Forms.Control) null))
                {
                    printControl.BeginPrintDocument += new PrintPageEventHandler(printControl_BeginPrintDocument);
                    printControl.PrintDocument();
                }
        }

        /// <summary>
        /// Lays out one page top-down from the margin's top-left corner, with y advanced after each
        /// block: logo, rule, manufacturer caption, image, four label/value lines, and a closing
        /// rule at the bottom margin.
        /// </summary>
        private void printControl_BeginPrintDocument(object sender, PrintPageEventArgs e)
        {
            Graphics gr = e.Graphics;
            int x = e.MarginBounds.X;
            int y = e.MarginBounds.Y;

            string imageDir = "\\custom\\";
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The logo is loaded as a resource of this assembly; the final argument and the custom
            // directory are passed through to the framework lookup.
            using (Bitmap logo = new Bitmap(FxFramework.Framework.GetResourceStream(assembly, "CymeNix.Supervisor.Events.Images", "ReportLogo.png", imageDir, true)))
            {
                gr.DrawImage(logo, x, y);
                y = y + logo.Height + 5;
            }

            using (Pen pen = new Pen(Color.Black, 2))
            {
                gr.DrawLine(pen, x, y, e.MarginBounds.Right, y);
            }


            using (Font captionFont = new Font(FontFamily.GenericSerif, 20, FontStyle.Bold))
            {
                y += 20;
                gr.DrawString(Manufacturer, captionFont, Brushes.Black, x, y);
                y += (int) gr.MeasureString(Manufacturer, captionFont).Height + 10;

                // Images wider than the margin are scaled down to the margin width with their
                // aspect ratio kept; narrower ones are drawn at their own size.
                if (this.EditableImage.Image.Width > e.MarginBounds.Width)
                {
                    int width, height;
                    width = e.MarginBounds.Width;
                    height = this.EditableImage.Image.Height;
                    int w = this.EditableImage.Image.Width;

                    // Height is margin width times image height over image width, e.g. a 1200x900
                    // image in a 600-wide margin is drawn 600x450.
                    gr.DrawImage(this.EditableImage.Image, new Rectangle(x, y, e.MarginBounds.Width, width * height / w));
                }
                else
                {
                    gr.DrawImage(this.EditableImage.Image, x, y);
                }
                // Repeats the height rule used for drawing, so the text below starts 20 units
                // under the image as drawn (450 + 20 in the example above).
                y = y + (this.EditableImage.Image.Width > e.MarginBounds.Width ? e.MarginBounds.Width * this.EditableImage.Image.Height / this.EditableImage.Image.Width : this.EditableImage.Image.Height) + 20;
            }

            using (Font labelFont = new Font(FontFamily.GenericSerif, 12, FontStyle.Bold))
            using (Font normalFont = new Font(FontFamily.GenericSerif, 12, FontStyle.Regular))
            {
                string strToPrint = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralImagePreviewCamera") + ": ";
                gr.DrawString(strToPrint, labelFont, Brushes.Black, x, y);
                // The label's measured width is where its value starts, so each value follows its
                // bold label on the same line.
                int spaceFromBegin = (int) gr.MeasureString(strToPrint, labelFont).Width;

                FxDBObject camera = Camera == null ? null : Camera.GetDBObject();
                gr.DrawString(camera == null ? "" : camera.Name, normalFont, Brushes.Black, x + spaceFromBegin, y);
                strToPrint += Camera;

                string unitName = Unit == null ? "" : Unit.GetDBObject().Name;
                y += (int) gr.MeasureString(strToPrint, labelFont).Height + 5;
                strToPrint = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralImagePreviewUnitName") + ": ";
                gr.DrawString(strToPrint, labelFont, Brushes.Black, x, y);
                spaceFromBegin = (int) gr.MeasureString(strToPrint, labelFont).Width;
                gr.DrawString(unitName, normalFont, Brushes.Black, x + spaceFromBegin, y);
                strToPrint += unitName;

                y += (int) gr.MeasureString(strToPrint, labelFont).Height + 5;
                strToPrint = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralImagePreviewDateTime") + ": ";
                gr.DrawString(strToPrint, labelFont, Brushes.Black, x, y);
                spaceFromBegin = (int) gr.MeasureString(strToPrint, labelFont).Width;
                gr.DrawString(this.DateTime.ToString(), normalFont, Brushes.Black, x + spaceFromBegin, y);
                strToPrint += unitName;


                y += (int) gr.MeasureString(strToPrint, labelFont).Height + 5;
                strToPrint = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralImagePreviewRemarks") + ": ";
                gr.DrawString(strToPrint, labelFont, Brushes.Black, x, y);
                spaceFromBegin = (int) gr.MeasureString(strToPrint, labelFont).Width;
                // The comment is wrapped inside a rectangle that runs from the label's end to the
                // right margin.
                gr.DrawString(Comment, normalFont, Brushes.Black, new RectangleF(x + spaceFromBegin, y, e.MarginBounds.Right - (x + spaceFromBegin), e.MarginBounds.Bottom - 10));
                y += (int) gr.MeasureString(Comment, labelFont).Height + 10;
            }

            using (Pen pen = new Pen(Color.Black, 2))
            {
                // The closing rule is drawn at the bottom margin, not at the current y.
                gr.DrawLine(pen, x, e.MarginBounds.Bottom, e.MarginBounds.Right, e.MarginBounds.Bottom);
            }

        }

        public void imageEditorPanel_SaveInDBClicked(object sender, EventArgs e)
        {
            // Subscribers do the actual save; the undo history is dropped afterwards, so Undo
            // cannot go back past the saved image.
            if (SaveFired != null)
                SaveFired(this, EventArgs.Empty);
            ClearUndoList();
        }

        public event EventHandler SaveFired;

        public void imageEditorPanel_UndoClicked(object sender, EventArgs e)
        {
            // Restores a clone of the newest snapshot and removes it from the stack; with nothing
            // to undo, only the dirty flag is cleared.
            if (undoStack.Count > 0)
            {
                EditableImage.Image = (Image) (undoStack[undoStack.Count - 1] as Image).Clone();
                undoStack.RemoveAt(undoStack.Count - 1);
            }
            else EditableImage.SelectedReportIsDirty=false;
        }

        public void imageEditorPanel_UndoAllClicked(object sender, EventArgs e)
        {
            // The oldest snapshot is cloned before ClearUndoList disposes every stored image, so
            // the restored image is not one that gets disposed.
            if (undoStack.Count > 0)
                EditableImage.Image = (Image) (undoStack[0] as Image).Clone();
            ClearUndoList();
            EditableImage.SelectedReportIsDirty = false;
        }

        /// <summary>
        /// Disposes each snapshot, then empties the list so no disposed image can be restored
        /// later.
        /// </summary>
        private void ClearUndoList()
        {
            foreach (Image image in undoStack)
            {
                image.Dispose();
            }
            undoStack.Clear();
        }

        /// <summary>
        /// Every filter change resets the selection to the whole image; the zoom filter also locks
        /// the selection's proportions, and every other filter unlocks them.
        /// </summary>
        private void FilterAndCommands_FilterChanged(object sender, EventArgs e)
        {
           EditableImage.SelectWholeImage();
            if (ImageEditorPanel.FilterAndCommands.Filter.Param == typeof(FxImageEditorZoomParams))
                EditableImage.FixedProportions = true;
            else
                EditableImage.FixedProportions = false;
        }

    }

}
