/*
 * Holds UI state for paging through images: a list of strings, a current index, and the selected
 * Image. Each of the three raises its own change event. A setter does nothing when the new value
 * equals the current one, so events fire only on real changes.
 */
namespace CymeNix.Supervisor.UI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using CymeNix.Framework;

    [FxClassAttribute(UIClass = true)]
    public class SpvVAVImagesHolder
    {
        private List<String> vavImages = null;
        public List<String> VAVImages 
        { 
            get 
            {
                return this.vavImages;
            }
            set 
            {
                // Compares list references, so adding to or removing from the same list in place
                // raises no VAVImagesChanged.
                if (this.vavImages != value)
                {
                    this.vavImages = value;

                    if (this.VAVImagesChanged != null)
                    {
                        this.VAVImagesChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler VAVImagesChanged;

        private int currentIndexImage = 0;      
        public int CurrentIndexImage
        {
            get
            {
                return this.currentIndexImage;
            }
            set
            {
                // The index is not checked against VAVImages; any int, negatives included, is
                // stored and announced.
                if (this.currentIndexImage != value)
                {
                    this.currentIndexImage = value;

                    if (this.CurrentIndexImageChanged != null)
                    {
                        this.CurrentIndexImageChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler CurrentIndexImageChanged;

        private Image selectedImage = null;
        public Image SelectedImage
        {
            get 
            {
                return this.selectedImage;
            }
            set 
            {
                if (this.selectedImage != value)
                {
                    // The holder takes ownership of the image: the previous one is disposed before
                    // it is replaced, so callers must not keep using it. Setting null disposes the
                    // current image and raises the event.
                    if (this.selectedImage != null)
                    {
                        this.selectedImage.Dispose();
                    }

                    this.selectedImage = value;

                    if (this.SelectedImageChanged != null)
                    {
                        this.SelectedImageChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public event EventHandler SelectedImageChanged;
    }
}
