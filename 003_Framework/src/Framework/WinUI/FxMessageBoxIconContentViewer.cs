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
				if (value is FxNothing || value is FxSeveral)
				{
					pictureContent.Image = null;
				}
				else
				{
					if (base.Value != value)
					{
						base.Value = value;
						if (imageList.Images.Count == 0)
						{
							imageList.Images.AddStrip(new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("CymeNix.Framework.WinUI.ContentViewers.Images.FxInputBoxesIcons.png")));
						}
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
			this.pictureContent.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureContent.Click += delegate { this.FireClicked(); };
			this.Controls.Add(this.pictureContent);
			this.TabStop = false;
		}

		public override int MinWidth
		{
			get { return PropertyViewer != null && ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width > 0 ? ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width : FxViewer.ImageSize.Width; }
		}

		public override int MinHeight
		{
			get { return PropertyViewer != null && ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height > 0 ? ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Height : FxViewer.ImageSize.Height; }
		}

		public override object Value
		{
			get { return base.Value; }
			set
			{
				if (base.Value is FxEditableImage)
					((FxEditableImage)base.Value).ImageChanged -= new System.EventHandler(this.editableImage_ImageChanged);
				base.Value = value;
				// una imagen editable (la de un informe) muestra su imagen, también cuando se edita
				if (value is FxEditableImage)
					((FxEditableImage)value).ImageChanged += new System.EventHandler(this.editableImage_ImageChanged);
				this.pictureContent.Image = value is FxEditableImage ? ((FxEditableImage)value).Image : value as Image;
			}
		}

		private void editableImage_ImageChanged(object sender, System.EventArgs e)
		{
			this.pictureContent.Image = ((FxEditableImage)sender).Image;
		}
	}
}
