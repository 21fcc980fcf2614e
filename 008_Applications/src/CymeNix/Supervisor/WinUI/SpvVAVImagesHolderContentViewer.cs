using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Supervisor.UI;

namespace CymeNix.Supervisor.WinUI
{
	/// <summary>
	/// Visor de las imágenes de un evento VAV (SpvVAVImagesHolder): muestra la imagen seleccionada en grande y debajo
	/// las miniaturas de los ficheros de imagen en una fila; al hacer clic en una, la pone como imagen seleccionada del contenedor.
	/// </summary>
	public class SpvVAVImagesHolderContentViewer : FxContentViewer
	{
		/// <summary> 
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Constructor y Dispose
		public SpvVAVImagesHolderContentViewer()
		{
			InitializeComponent();

			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			this.TabStop = false;
		}

		/// <summary> 
		/// Limpiar los recursos que se estén utilizando.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.ClearImages();
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Código generado por el Diseñador de componentes
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// SpvVAVImagesHolderContentViewer
			// 
			this.Name = "SpvVAVImagesHolderContentViewer";
			this.Size = new System.Drawing.Size(600, 96);
			this.ResumeLayout(false);
		}
		#endregion

		#region Atributos privados
		private const int margin = 4;
		private const int imagesPerRow = 5;
		private const int rowHeight = 96;
		private List<Image> images = new List<Image>();
		#endregion

		#region Propiedades de la clase
		public override object Value
		{
			get { return base.Value; }
			set
			{
				SpvVAVImagesHolder holder = base.Value as SpvVAVImagesHolder;
				if (holder != null)
				{
					holder.VAVImagesChanged -= new EventHandler(this.holder_VAVImagesChanged);
					holder.CurrentIndexImageChanged -= new EventHandler(this.holder_CurrentIndexImageChanged);
				}

				base.Value = value;

				holder = value as SpvVAVImagesHolder;
				if (holder != null)
				{
					holder.VAVImagesChanged += new EventHandler(this.holder_VAVImagesChanged);
					holder.CurrentIndexImageChanged += new EventHandler(this.holder_CurrentIndexImageChanged);
				}

				this.LoadImages();
			}
		}

		public override int MinWidth
		{
			get { return PropertyViewer != null && ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width > 0 ? ((FxClassPropertyInfo)PropertyViewer.Property).FxPropertyAttribute.Width : 200; }
		}

		public override int MinHeight
		{
			// La imagen seleccionada en grande encima de la fila de miniaturas
			get { return 4 * rowHeight; }
		}

		public override FxWidthStyle WidthStyle
		{
			get { return FxWidthStyle.Variable; }
		}

		public override FxHeightStyle HeightStyle
		{
			get { return FxHeightStyle.Fixed; }
		}
		#endregion

		#region Métodos privados
		/// <summary>
		/// Carga las imágenes de los ficheros del contenedor y selecciona la actual.
		/// </summary>
		private void LoadImages()
		{
			this.ClearImages();

			SpvVAVImagesHolder holder = base.Value as SpvVAVImagesHolder;
			if (holder != null && holder.VAVImages != null)
			{
				foreach (string fileName in holder.VAVImages)
				{
					Image image = null;
					try
					{
						if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
						{
							// Se lee a memoria para no dejar el fichero bloqueado
							image = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName)));
						}
					}
					catch (Exception ex)
					{
						Trace.WriteLine("Error loading VAV image " + fileName + ": " + ex.Message);
					}
					if (image != null)
					{
						this.images.Add(image);
					}
				}

				if (holder.CurrentIndexImage < 0 || holder.CurrentIndexImage >= this.images.Count)
				{
					holder.CurrentIndexImage = 0;
				}
				this.SelectImage(holder.CurrentIndexImage);
			}

			this.Invalidate();
		}

		private void ClearImages()
		{
			foreach (Image image in this.images)
			{
				image.Dispose();
			}
			this.images.Clear();
		}

		/// <summary>
		/// Pone en el contenedor una copia de la imagen del índice indicado (el contenedor libera la anterior).
		/// </summary>
		private void SelectImage(int index)
		{
			SpvVAVImagesHolder holder = base.Value as SpvVAVImagesHolder;
			if (holder != null)
			{
				if (index >= 0 && index < this.images.Count)
				{
					holder.SelectedImage = new Bitmap(this.images[index]);
				}
				else
				{
					holder.SelectedImage = null;
				}
			}
			this.Invalidate();
		}

		/// <summary>
		/// Rectángulo de la miniatura del índice indicado (en la fila de abajo).
		/// </summary>
		private Rectangle GetImageBounds(int index)
		{
			int cellWidth = Math.Max(1, (this.ClientSize.Width - margin) / Math.Max(imagesPerRow, this.images.Count));
			int top = Math.Max(0, this.ClientSize.Height - rowHeight);
			int cellHeight = Math.Max(1, this.ClientSize.Height - top - 2 * margin);
			return new Rectangle(margin + index * cellWidth, top + margin, cellWidth - margin, cellHeight);
		}

		/// <summary>
		/// Dibuja la imagen en el rectángulo manteniendo la proporción y devuelve dónde la ha dibujado.
		/// </summary>
		private static Rectangle DrawScaled(Graphics g, Image image, Rectangle cell)
		{
			float scale = Math.Min((float)cell.Width / image.Width, (float)cell.Height / image.Height);
			int width = (int)(image.Width * scale);
			int height = (int)(image.Height * scale);
			Rectangle dest = new Rectangle(cell.X + (cell.Width - width) / 2, cell.Y + (cell.Height - height) / 2, width, height);
			g.DrawImage(image, dest);
			return dest;
		}
		#endregion

		#region Dibujo y ratón
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.FillRectangle(FxViewer.Skin.GetBrush(FxViewer.Skin.GetBackColor(FxControlStyles.FieldEnabled)), this.ClientRectangle);

			SpvVAVImagesHolder holder = base.Value as SpvVAVImagesHolder;

			// La imagen seleccionada en grande, encima de las miniaturas
			Rectangle large = new Rectangle(margin, margin, this.ClientSize.Width - 2 * margin, this.ClientSize.Height - rowHeight - margin);
			if (holder != null && holder.CurrentIndexImage >= 0 && holder.CurrentIndexImage < this.images.Count && large.Width > 0 && large.Height > 0)
				DrawScaled(g, this.images[holder.CurrentIndexImage], large);

			for (int i = 0; i < this.images.Count; i++)
			{
				// Miniatura manteniendo la proporción
				Rectangle dest = DrawScaled(g, this.images[i], this.GetImageBounds(i));

				if (holder != null && holder.CurrentIndexImage == i)
				{
					Pen pen = FxViewer.Skin.GetPen(FxViewer.Skin.GetBackColor(FxControlStyles.SelectedFocus));
					g.DrawRectangle(pen, dest.X - 2, dest.Y - 2, dest.Width + 3, dest.Height + 3);
				}
			}

			base.OnPaint(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			SpvVAVImagesHolder holder = base.Value as SpvVAVImagesHolder;
			if (holder != null)
			{
				for (int i = 0; i < this.images.Count; i++)
				{
					if (this.GetImageBounds(i).Contains(e.Location))
					{
						if (holder.CurrentIndexImage != i)
						{
							holder.CurrentIndexImage = i;
						}
						else
						{
							this.SelectImage(i);
						}
						break;
					}
				}
			}
		}
		#endregion

		#region Event handlers
		private void holder_VAVImagesChanged(object sender, EventArgs e)
		{
			this.LoadImages();
		}

		private void holder_CurrentIndexImageChanged(object sender, EventArgs e)
		{
			SpvVAVImagesHolder holder = base.Value as SpvVAVImagesHolder;
			if (holder != null)
			{
				this.SelectImage(holder.CurrentIndexImage);
			}
		}
		#endregion
	}
}
