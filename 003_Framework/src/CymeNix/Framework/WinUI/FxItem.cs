using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CymeNix.Framework.WinUI
{
	/// <summary>
	/// Elemento dibujado por un control propio (base de FxListViewItem y FxTreeNode):
	/// texto, iconos, estado de la casilla y estilo de dibujo.
	/// </summary>
	public abstract class FxItem
	{
		#region Members
		private bool isBold;
		private CheckState checkState = CheckState.Unchecked;
		private object tag;
		private ArrayList iconList = new ArrayList();
		private Control container;
		private bool multiline;
		private ImageList imageList;
		private string text = string.Empty;
		private int imageIndex = -1;
		private Rectangle bounds = Rectangle.Empty;
		private Brush backColorBrush;
		private Brush foreColorBrush;
		#endregion

		#region Properties
		/// <summary>
		/// Indica si el texto se dibuja en negrita
		/// </summary>
		public virtual bool IsBold
		{
			get { return this.isBold; }
			set { this.isBold = value; }
		}

		/// <summary>
		/// Estado de la casilla del elemento
		/// </summary>
		public virtual CheckState Checked
		{
			get { return this.checkState; }
			set { this.checkState = value; }
		}

		/// <summary>
		/// Datos asociados al elemento
		/// </summary>
		public object Tag
		{
			get { return this.tag; }
			set { this.tag = value; }
		}

		/// <summary>
		/// Indices (en ImageList) de los iconos que se dibujan delante del texto de la primera columna
		/// </summary>
		public ArrayList IconList
		{
			get { return this.iconList; }
			set { this.iconList = value; }
		}

		/// <summary>
		/// Control que contiene y dibuja el elemento
		/// </summary>
		public Control Container
		{
			get { return this.container; }
			set { this.container = value; }
		}

		/// <summary>
		/// Indica si el texto puede ocupar varias lineas
		/// </summary>
		public bool Multiline
		{
			get { return this.multiline; }
			set { this.multiline = value; }
		}

		/// <summary>
		/// Lista de imagenes de los iconos del elemento
		/// </summary>
		public virtual ImageList ImageList
		{
			get { return this.imageList; }
			set { this.imageList = value; }
		}

		/// <summary>
		/// Texto del elemento
		/// </summary>
		public virtual string Text
		{
			get { return this.text; }
			set { this.text = value == null ? string.Empty : value; }
		}

		/// <summary>
		/// Indice del icono del elemento (-1: sin icono)
		/// </summary>
		public virtual int ImageIndex
		{
			get { return this.imageIndex; }
			set { this.imageIndex = value; }
		}

		/// <summary>
		/// Posicion del elemento en el area del control
		/// </summary>
		public virtual Rectangle Bounds
		{
			get { return this.bounds; }
			set { this.bounds = value; }
		}

		/// <summary>
		/// Posicion del elemento en su coleccion
		/// </summary>
		public virtual int Index
		{
			get { return -1; }
		}

		/// <summary>
		/// Brocha del fondo (null: la del estilo del control)
		/// </summary>
		internal virtual Brush BackColorBrush
		{
			get { return this.backColorBrush; }
			set { this.backColorBrush = value; }
		}

		/// <summary>
		/// Brocha del texto (null: la del estilo del control)
		/// </summary>
		internal virtual Brush ForeColorBrush
		{
			get { return this.foreColorBrush; }
			set { this.foreColorBrush = value; }
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Dibuja el elemento columna a columna
		/// </summary>
		/// <param name="g">Superficie de dibujo</param>
		/// <param name="clipRectangle">Area a dibujar</param>
		/// <param name="font">Fuente del texto</param>
		/// <param name="texts">Texto de cada columna</param>
		/// <param name="images">Imagen de cada columna (o null)</param>
		/// <param name="imageSize">Tamaño de los iconos</param>
		/// <param name="columnBounds">Posicion de cada columna</param>
		/// <param name="textAligns">Alineacion del texto de cada columna</param>
		/// <param name="selected">Indica si el elemento se dibuja seleccionado</param>
		/// <param name="selectTextOnly">Indica si la seleccion solo cubre el texto (arbol) o toda la fila (lista)</param>
		public void DrawFxItem(Graphics g, Rectangle clipRectangle, Font font, string[] texts, Image[] images,
			Size imageSize, Rectangle[] columnBounds, HorizontalAlignment[] textAligns, bool selected, bool selectTextOnly)
		{
			FxScrollableControl scrollable = this.container as FxScrollableControl;
			bool focused = this.container != null && this.container.Focused;
			// Selection is shown when the container has focus, when it is not an
			// FxScrollableControl, or when HideSelection is off.
			bool showSelection = selected && (focused || scrollable == null || !scrollable.HideSelection);
			// An item with no container is drawn as enabled.
			bool enabled = this.container == null || this.container.Enabled;

			FxSkin.FxStyleInformation fieldStyle = FxViewer.Skin.GetStyleInformation(enabled ? FxControlStyles.FieldEnabled : FxControlStyles.FieldDisabled);
			FxSkin.FxStyleInformation selectionStyle = FxViewer.Skin.GetStyleInformation(focused ? FxControlStyles.SelectedFocus : FxControlStyles.SelectedWithoutFocus);

			Font drawFont = font;
			bool disposeFont = false;
			// A bold copy is made only when needed and disposed in finally. The caller's font is
			// never disposed.
			if (this.IsBold && !font.Bold)
			{
				drawFont = new Font(font, font.Style | FontStyle.Bold);
				disposeFont = true;
			}

			try
			{
				for (int i = 0; i < columnBounds.Length; i++)
				{
					Rectangle rect = columnBounds[i];
					// Columns with no width or outside the clip area are skipped entirely,
					// background included.
					if (rect.Width <= 0 || !rect.IntersectsWith(clipRectangle))
					{
						continue;
					}

					// Fondo
					Brush backBrush = this.BackColorBrush != null ? this.BackColorBrush : fieldStyle.GetBackgroundBrush();
					g.FillRectangle(backBrush, rect);

					int x = rect.X;

					// Iconos de la primera columna
					if (i == 0 && this.iconList != null && this.imageList != null)
					{
						foreach (object icon in this.iconList)
						{
							// IconList entries must be boxed ints; any other type fails the cast.
							int index = (int)icon;
							if (index >= 0 && index < this.imageList.Images.Count)
							{
								// Vertically centered: a 20px row with 16px icons gives a 2px
								// offset.
								int y = rect.Y + (rect.Height - imageSize.Height) / 2;
								g.DrawImage(this.imageList.Images[index], new Rectangle(x, y, imageSize.Width, imageSize.Height));
							}
							// x advances even for an out-of-range index, so icon slots keep their
							// places. Three 16px icons put the text at rect.X + 48.
							x += imageSize.Width;
						}
					}

					// Imagen de la columna
					if (images != null && i < images.Length && images[i] != null)
					{
						int y = rect.Y + (rect.Height - imageSize.Height) / 2;
						g.DrawImage(images[i], new Rectangle(x, y, imageSize.Width, imageSize.Height));
						x += imageSize.Width;
					}

					// Texto
					string text = texts != null && i < texts.Length && texts[i] != null ? texts[i] : string.Empty;
					if (!this.multiline)
					{
						// On a single line, "a\r\nb" becomes "a-b".
						text = text.Replace('\n', '-').Replace("\r", "");
					}
					// Width is clamped to 0 when icons run past the column's right edge.
					Rectangle textRect = new Rectangle(x, rect.Y, Math.Max(0, rect.Right - x), rect.Height);

					Brush foreBrush = this.ForeColorBrush != null ? this.ForeColorBrush : fieldStyle.GetForegroundBrush();
					if (showSelection)
					{
						Rectangle selectionRect = textRect;
						if (selectTextOnly)
						{
							// In text-only mode the highlight is the measured text plus 3px,
							// capped at the text area. Otherwise it is the whole column.
							selectionRect.Width = Math.Min(textRect.Width, (int)g.MeasureString(text, drawFont).Width + 3);
						}
						else
						{
							selectionRect = rect;
						}
						g.FillRectangle(selectionStyle.GetBackgroundBrush(), selectionRect);
						foreBrush = selectionStyle.GetForegroundBrush();
					}

					using (StringFormat format = new StringFormat())
					{
						format.LineAlignment = StringAlignment.Center;
						format.Trimming = StringTrimming.EllipsisCharacter;
						if (!this.multiline)
						{
							format.FormatFlags |= StringFormatFlags.NoWrap;
						}
						// Columns without an alignment entry are left-aligned.
						switch (textAligns != null && i < textAligns.Length ? textAligns[i] : HorizontalAlignment.Left)
						{
							case HorizontalAlignment.Center:
								format.Alignment = StringAlignment.Center;
								break;
							case HorizontalAlignment.Right:
								format.Alignment = StringAlignment.Far;
								break;
							default:
								format.Alignment = StringAlignment.Near;
								break;
						}
						g.DrawString(text, drawFont, foreBrush, textRect, format);
					}
				}
			}
			finally
			{
				if (disposeFont)
				{
					drawFont.Dispose();
				}
			}
		}
		#endregion
	}
}
