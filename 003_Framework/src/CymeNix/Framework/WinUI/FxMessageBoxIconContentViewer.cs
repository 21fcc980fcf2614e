/*
 * Content viewers that show a value as a picture or host another viewer. They cover a fixed
 * 32-pixel message box icon taken from an embedded image strip, a zoomed Image, an editable image
 * whose selection rectangle is dragged with the mouse, and an FxTypedObject whose inner editor is
 * rebuilt for whatever property it points at. Each overrides Value, which the hosting property
 * viewer sets, and reports its size through MinWidth and MinHeight. The two image viewers share
 * FxImageContentViewer.MinSize. The last two subscribe to events of the object they show and move
 * those subscriptions when Value is replaced.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

using CymeNix.Framework.UI;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Summary description for FxMessageBoxIconContentViewer.
	/// </summary>
	public class FxMessageBoxIconContentViewer : FxContentViewer
	{
		private System.Windows.Forms.PictureBox pictureContent;
		private System.Windows.Forms.ImageList imageList;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FxMessageBoxIconContentViewer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Only an image is shown, so the viewer is kept out of the tab order.
			this.TabStop = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pictureContent = new System.Windows.Forms.PictureBox();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// pictureContent
			// 
			this.pictureContent.BackColor = System.Drawing.Color.Transparent;
			this.pictureContent.Location = new System.Drawing.Point(0, 0);
			this.pictureContent.Name = "pictureContent";
			this.pictureContent.Size = new System.Drawing.Size(104, 64);
			this.pictureContent.TabIndex = 0;
			this.pictureContent.TabStop = false;
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(32, 32);
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;

            this.AllowDrop = true;
			// 
			// FxMessageBoxIcon
			// 
			this.Controls.Add(this.pictureContent);
			this.Name = "FxMessageBoxIconContentViewer";
			this.Size = new System.Drawing.Size(104, 64);
			this.ResumeLayout(false);
		}
		#endregion

		#region FxContentViewer Members
		/// <summary>
		/// The 32 by 32 minimum matches the ImageList tile size set in InitializeComponent, so one
		/// icon fits exactly and the size never varies.
		/// </summary>
		public override int MinHeight
		{
			get
			{
				return 32;
			}
		}

		public override int MinWidth
		{
			get
			{
				return 32;
			}
		}

		public override FxHeightStyle HeightStyle
		{
			get
			{
				return FxHeightStyle.FixedHeight;
			}
		}

		public override FxWidthStyle WidthStyle
		{
			get
			{
				return FxWidthStyle.FixedWidth;
			}
		}

		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// FxNothing and FxSeveral clear the picture without storing anything in
				// base.Value, so the previously stored value stays there.
				if (value is FxNothing || value is FxSeveral)
				{
					pictureContent.Image = null;
				}
				else
				{
					if (base.Value != value)
					{
						base.Value = value;
						// The strip is loaded once, on the first real value. AddStrip cuts the
						// embedded bitmap into tiles of ImageSize (32x32), so its width must be a
						// multiple of 32 and its tiles must follow the order Error, Information,
						// Warning, Question used by the indexes below.
						if (imageList.Images.Count == 0)
						{
							imageList.Images.AddStrip(new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("CymeNix.Framework.WinUI.ContentViewers.Images.FxInputBoxesIcons.png")));
						}
						// The enum aliases share values with these cases (Hand and Stop equal
						// Error, Asterisk equals Information, Exclamation equals Warning), so they
						// pick the same image. None, or any other value, matches no case and
						// leaves the current image shown.
						switch ((MessageBoxIcon)value)
						{
							case MessageBoxIcon.Error:
								pictureContent.Image = imageList.Images[0];
								break;
							case MessageBoxIcon.Information:
								pictureContent.Image = imageList.Images[1];
								break;
							case MessageBoxIcon.Warning:
								pictureContent.Image = imageList.Images[2];
								break;
							case MessageBoxIcon.Question:
								pictureContent.Image = imageList.Images[3];
								break;
						}
					}
				}
				// Raised on every assignment, including the cleared case, so the owning property
				// viewer lays out again.
				FireLayoutRequired(PropertyViewer);
			}
		}
		#endregion
	}

	/// <summary>
	/// Visor de las propiedades Image/Bitmap: la imagen en un PictureBox, del tamaño que pide la propiedad
	/// </summary>
	public class FxImageContentViewer : FxContentViewer
	{
		private PictureBox pictureContent = new PictureBox();

		public FxImageContentViewer()
		{
			this.pictureContent.Dock = DockStyle.Fill;
			// Zoom keeps the image's aspect ratio while filling the docked box.
			this.pictureContent.SizeMode = PictureBoxSizeMode.Zoom;
			// The PictureBox covers the whole viewer, so its clicks are forwarded as the viewer's
			// own Clicked notification.
			this.pictureContent.Click += delegate { this.FireClicked(); };
			this.Controls.Add(this.pictureContent);
			this.TabStop = false;
		}

		public override int MinWidth
		{
			get { return MinSize(this).Width; }
		}

		public override int MinHeight
		{
			get { return MinSize(this).Height; }
		}

		/// <summary>
		/// El tamaño de una imagen: el que pide la propiedad (Width, Height) o, si no lo pide, el de las imágenes
		/// </summary>
		internal static Size MinSize(FxContentViewer viewer)
		{
			// Width and Height of the property's attribute win when positive; zero or negative
			// falls back to FxViewer.ImageSize for that dimension. For example, Width 0 and Height
			// 48 gives (ImageSize.Width, 48). Without a PropertyViewer the default size is used;
			// with one, its Property must be an FxClassPropertyInfo or the cast throws.
			FxPropertyAttribute attribute = viewer.PropertyViewer != null ? ((FxClassPropertyInfo)viewer.PropertyViewer.Property).FxPropertyAttribute : null;
			return new Size(attribute != null && attribute.Width > 0 ? attribute.Width : FxViewer.ImageSize.Width,
				attribute != null && attribute.Height > 0 ? attribute.Height : FxViewer.ImageSize.Height);
		}

		public override object Value
		{
			get { return base.Value; }
			set
			{
				base.Value = value;
				// Anything that is not an Image, including null, leaves the picture empty.
				this.pictureContent.Image = value as Image;
			}
		}
	}

	/// <summary>
	/// Visor de FxEditableImage (la imagen de un informe): la imagen ajustada al visor manteniendo la proporción
	/// y la selección, que se marca arrastrando el ratón, sobre la que trabaja el panel de edición
	/// </summary>
	public class FxEditableImageContentViewer : FxContentViewer
	{
		/// <summary>
		/// Drag anchor in image pixel coordinates, written by OnMouseDown and read by OnMouseMove.
		/// </summary>
		private Point selectionStart;

		public FxEditableImageContentViewer()
		{
			// OnPaint draws everything, double buffered, and ResizeRedraw repaints the whole area
			// because the fitted image moves when the size changes.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			this.TabStop = false;
		}

		public override int MinWidth
		{
			get { return FxImageContentViewer.MinSize(this).Width; }
		}

		public override int MinHeight
		{
			get { return FxImageContentViewer.MinSize(this).Height; }
		}

		public override object Value
		{
			get { return base.Value; }
			set
			{
				// Handlers are removed from the object being replaced before the new one is
				// stored, so an old image no longer repaints this viewer. A fresh delegate for the
				// same method removes the earlier one, because delegate equality compares target
				// and method.
				FxEditableImage editable = base.Value as FxEditableImage;
				if (editable != null)
				{
					editable.ImageChanged -= new System.EventHandler(this.editable_Changed);
					editable.SelectionChanged -= new System.EventHandler(this.editable_Changed);
				}
				base.Value = value;
				editable = value as FxEditableImage;
				if (editable != null)
				{
					editable.ImageChanged += new System.EventHandler(this.editable_Changed);
					editable.SelectionChanged += new System.EventHandler(this.editable_Changed);
				}
				this.Invalidate();
			}
		}

		private void editable_Changed(object sender, System.EventArgs e)
		{
			this.Invalidate();
		}

		private Rectangle GetImageBounds(Image image)
		{
			// Fits the image inside the client area keeping its ratio, then centres it. For
			// example, client 200x100 and image 400x100 give scale = min(0.5, 1) = 0.5, so the
			// image is drawn 200x50 at (0, 25).
			float scale = System.Math.Min((float)this.ClientSize.Width / image.Width, (float)this.ClientSize.Height / image.Height);
			int width = (int)(image.Width * scale);
			int height = (int)(image.Height * scale);
			return new Rectangle((this.ClientSize.Width - width) / 2, (this.ClientSize.Height - height) / 2, width, height);
		}

		/// <summary>
		/// Punto de la imagen bajo el ratón, dentro de sus límites
		/// </summary>
		private Point ToImage(Image image, Point point)
		{
			Rectangle bounds = this.GetImageBounds(image);
			// Inverse of GetImageBounds: the offset from the drawn corner times image pixels per
			// screen pixel, clamped to 0..Width and 0..Height inclusive. With the example above,
			// screen point (100, 50) maps to (200, 50). Max(1, …) keeps the divisor non-zero when
			// the fitted width rounds to 0.
			float scale = (float)image.Width / System.Math.Max(1, bounds.Width);
			return new Point(System.Math.Max(0, System.Math.Min(image.Width, (int)((point.X - bounds.X) * scale))),
				System.Math.Max(0, System.Math.Min(image.Height, (int)((point.Y - bounds.Y) * scale))));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			FxEditableImage editable = base.Value as FxEditableImage;
			if (editable != null && editable.Image != null)
			{
				Rectangle bounds = this.GetImageBounds(editable.Image);
				e.Graphics.DrawImage(editable.Image, bounds);
				if (!editable.Selection.IsEmpty)
				{
					// The selection is stored in image pixels and is scaled back to the screen
					// with the same factor as the drawn image.
					float scale = (float)bounds.Width / editable.Image.Width;
					using (Pen pen = new Pen(editable.SelectionColor))
						e.Graphics.DrawRectangle(pen, bounds.X + editable.Selection.X * scale, bounds.Y + editable.Selection.Y * scale, editable.Selection.Width * scale, editable.Selection.Height * scale);
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			FxEditableImage editable = base.Value as FxEditableImage;
			// Only the left button sets a new anchor; other buttons leave the previous anchor in
			// place.
			if (editable != null && editable.Image != null && e.Button == MouseButtons.Left)
				this.selectionStart = this.ToImage(editable.Image, e.Location);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			FxEditableImage editable = base.Value as FxEditableImage;
			if (editable != null && editable.Image != null && e.Button == MouseButtons.Left)
			{
				Point end = this.ToImage(editable.Image, e.Location);
				// The height follows the horizontal extent at the image's ratio, on the side where
				// the mouse is. For example, with a 400x100 image, dragging 80 pixels right gives
				// height 80*100/400 = 20.
				if (editable.FixedProportions)
				{
					// La selección con la proporción de la imagen (zoom)
					int height = System.Math.Abs(end.X - this.selectionStart.X) * editable.Image.Height / editable.Image.Width;
					end.Y = this.selectionStart.Y + (end.Y < this.selectionStart.Y ? -height : height);
				}
				// Min and Max normalise the corners, so dragging up or left still yields a
				// positive width and height. The view repaints through editable_Changed when the
				// object raises SelectionChanged.
				editable.Selection = Rectangle.FromLTRB(System.Math.Min(this.selectionStart.X, end.X), System.Math.Min(this.selectionStart.Y, end.Y),
					System.Math.Max(this.selectionStart.X, end.X), System.Math.Max(this.selectionStart.Y, end.Y));
			}
		}
	}

	/// <summary>
	/// Visor de FxTypedObject (el valor de una condición de filtro): dentro, el visor de la propiedad filtrada,
	/// que se cambia con ella, con su valor
	/// </summary>
	public class FxTypedObjectContentViewer : FxContentViewer
	{
		/// <summary>
		/// Editor for the property the FxTypedObject currently points at, rebuilt whenever that
		/// property or the value changes.
		/// </summary>
		private FxWrappedPropertyViewer inner;

		public FxTypedObjectContentViewer()
		{
			this.TabStop = false;
		}

		public override int MinHeight
		{
			get { return FxViewer.TextSize.Height; }
		}

		public override object Value
		{
			get { return base.Value; }
			set
			{
				// PropertyInfoChanged is moved from the old object to the new one, and then the
				// editor is rebuilt for the new value.
				FxTypedObject typed = base.Value as FxTypedObject;
				if (typed != null)
				{
					typed.PropertyInfoChanged -= new System.EventHandler(this.typed_PropertyInfoChanged);
				}
				base.Value = value;
				typed = value as FxTypedObject;
				if (typed != null)
				{
					typed.PropertyInfoChanged += new System.EventHandler(this.typed_PropertyInfoChanged);
				}
				this.CreateInnerViewer();
			}
		}

		private void typed_PropertyInfoChanged(object sender, System.EventArgs e)
		{
			this.CreateInnerViewer();
		}

		private void CreateInnerViewer()
		{
			// The previous editor is unhooked, removed and disposed before a new one is made, so
			// at most one inner viewer exists.
			if (this.inner != null)
			{
				this.inner.ValueChanged -= new System.EventHandler(this.inner_ValueChanged);
				this.Controls.Remove(this.inner);
				this.inner.Dispose();
				this.inner = null;
			}
			FxTypedObject typed = base.Value as FxTypedObject;
			// With no FxTypedObject or no PropertyInfo the viewer stays empty, and TabStop keeps
			// its last value.
			if (typed != null && typed.PropertyInfo != null)
			{
				// The UI manager chooses the viewer for the property, drawn transparently; the
				// result must be an FxWrappedPropertyViewer for the cast.
				this.inner = (FxWrappedPropertyViewer)FxFramework.Client.UiManager.GetNewPropertyViewer(this.ViewerStyle, typed.PropertyInfo, FxPropertyWrapperStyle.Transparent, true);
				this.inner.Dock = DockStyle.Fill;
				this.inner.Value = typed.Value;
				this.inner.ValueChanged += new System.EventHandler(this.inner_ValueChanged);
				this.Controls.Add(this.inner);
				// The tab order follows the inner editor.
				this.TabStop = this.inner.TabStop;
			}
		}

		private void inner_ValueChanged(object sender, System.EventArgs e)
		{
			// ApplyChanges runs first, so the FxTypedObject already holds the new value when
			// ValueChanged listeners read it.
			this.ApplyChanges();
			this.FireValueChanged(this, e);
		}

		/// <summary>
		/// Pasa al FxTypedObject el valor del visor de la propiedad, del tipo de la propiedad
		/// </summary>
		public override void ApplyChanges()
		{
			base.ApplyChanges();
			FxTypedObject typed = base.Value as FxTypedObject;
			if (this.inner != null && typed != null)
			{
				this.inner.ApplyChanges();
				object value = this.inner.Value;
				System.Type type = ((FxClassPropertyInfo)typed.PropertyInfo).Property.PropertyType;
				// Text editors yield strings, which are converted to the property type when it
				// implements IConvertible, using the current culture; for example, "42" for an int
				// property becomes 42. If the conversion throws, as with "abc", the string is
				// stored unchanged.
				if (value is string && type != typeof(string) && typeof(System.IConvertible).IsAssignableFrom(type))
				{
					try
					{
						value = System.Convert.ChangeType(value, type);
					}
					catch (System.Exception)
					{
					}
				}
				typed.Value = value;
			}
		}
	}
}
