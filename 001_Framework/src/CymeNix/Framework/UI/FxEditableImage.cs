/*
 * Holds an image together with a selection rectangle, a selection colour and two flags, for use by
 * an image editor. Changes to the image, selection and colour raise their own events, so views can
 * redraw. SelectWholeImage sets the selection from the current image size and goes through the
 * Selection setter, so it raises the same event.
 */
namespace CymeNix.Framework.UI {
    using System;
    using System.Drawing;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

	[Serializable]
	public class FxEditableImage : ISerializable {
		[NonSerialized]
		private Rectangle selection = Rectangle.Empty;
		[NonSerialized]
		private Color selectionColor = Color.Yellow;

		private Image image;

		public event EventHandler ImageChanged;
		
		/// <summary>
		/// image
		/// </summary>
        [CymeNix.Framework.FxProperty(Wrapper=CymeNix.Framework.FxPropertyWrapperStyle.Transparent)]
		public Image Image {
			get {
				return this.image;
			}
			set {
				// The previous image is disposed before the new one is stored, so callers must not
				// keep using the old instance.
				if (this.image != null) {
					this.image.Dispose();
					this.image = null;
				}
				this.image = value;
				// ImageChanged is raised on every assignment, even when the value is the same.
				if (ImageChanged != null) {
					ImageChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler SelectionChanged;

		/// <summary>
		/// selection
		/// </summary>
		public Rectangle Selection {
			get {
				return this.selection;
			}
			set {
				// The event fires only on a real change, so assigning an equal rectangle is
				// silent.
				if (this.selection != value) {
					this.selection = value;
					if (SelectionChanged != null) {
						SelectionChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// fixedProportions
		/// </summary>
		public bool FixedProportions {
			get {
				return this.fixedProportions;
			}
			set {
				this.fixedProportions = value;
			}
		}

		public event EventHandler SelectionColorChanged;
		
		/// <summary>
		/// selectionColor
		/// </summary>
		public Color SelectionColor {
			get {
				return this.selectionColor;
			}
			set {
				if (this.selectionColor != value) {
					this.selectionColor = value;
					if (SelectionColorChanged != null) {
						SelectionColorChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public FxEditableImage() {
		}

		private bool fixedProportions;

		private bool selectedReportIsDirty;

		/// <summary>
		/// selectedReportIsDirty
		/// </summary>
		public bool SelectedReportIsDirty {
			get {
				return this.selectedReportIsDirty;
			}
			set {
				this.selectedReportIsDirty = value;
			}
		}

		#region ISerializable Members
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			
		}
		#endregion

		public FxEditableImage(SerializationInfo info, StreamingContext context) {
		}

		public void SelectWholeImage() {
			// With no image nothing changes. With a 640x480 image the selection becomes (0, 0,
			// 640, 480).
			if (Image != null) {
				Selection = new Rectangle(0, 0, Image.Width, Image.Height);
			}
		}
	}
}
