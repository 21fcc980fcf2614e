using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CymeNix.Framework;

namespace CymeNix.Supervisor.WaterMarking
{
	/// <summary>
	/// Marca de agua frágil de las fotos exportadas: guarda en la imagen la unidad, la cámara y la hora de la foto, y
	/// una firma de cada bloque de la imagen, para saber después si la imagen ha sido modificada y dónde.
	/// 
	/// Formato: los datos van en el bit menos significativo del azul de los píxeles.
	/// - Cabecera, en los píxeles de las primeras filas (en orden de filas, fuera de las dos últimas filas de cada bloque):
	///   "SPVW", versión (1 byte), hora de la foto (8 bytes, ticks), cámara (1 byte), longitud del nombre de la unidad
	///   (1 byte) y el nombre en UTF-8 (hasta 64 bytes).
	/// - Firma de cada bloque de 16x16 píxeles: los 32 primeros bits de HMAC-SHA256 (clave: la contraseña) de la cabecera,
	///   del número de bloque y de los píxeles del bloque con el bit de marca a cero; va en las dos últimas filas del bloque.
	/// Los píxeles de los bordes que no llenan un bloque no se firman. La imagen se guarda sin pérdidas (PNG o BMP).
	/// </summary>
	public class SpvWaterMarking
	{
		#region Constantes
		private const int BlockSize = 16;
		private const int TagBits = 32;
		private const int MaxUnitNameBytes = 64;
		private const byte Version = 1;
		private static readonly byte[] Magic = Encoding.ASCII.GetBytes("SPVW");
		#endregion

		public SpvWaterMarking()
		{
		}

		#region Marcar
		/// <summary>
		/// Devuelve una copia de la imagen con la marca de agua de la foto.
		/// </summary>
		public Bitmap AddWaterMark(Image image, string password, DateTime photoTime, byte cameraId, string unitName)
		{
			// Redrawn into 24bpp RGB so every pixel has a blue byte for the mark. Passing the
			// width and height keeps GDI+ from rescaling by resolution.
			Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.DrawImage(image, 0, 0, image.Width, image.Height);
			}
			byte[] header = BuildHeader(photoTime, cameraId, unitName);
			// Throws before any pixel is changed if the image cannot hold the header and at least
			// one block.
			CheckSize(bitmap, header.Length);

			// Cabecera
			int bit = 0;
			// Header bits go row by row, skipping each block's last two rows, which hold the tags.
			// CheckSize keeps the header within rows 0 to 13.
			for (int y = 0; y < bitmap.Height && bit < header.Length * 8; y++)
			{
				if (IsTagRow(y))
					continue;
				for (int x = 0; x < bitmap.Width && bit < header.Length * 8; x++, bit++)
				{
					// Most significant bit first: bit 0 is bit 7 of header[0].
					SetMarkBit(bitmap, x, y, (header[bit / 8] >> (7 - bit % 8)) & 1);
				}
			}

			// Firmas de los bloques
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(password)))
			{
				// Edge pixels past the last full block are not signed. For example, a 100x50 image
				// has 6x3 blocks, leaving columns 96-99 and rows 48-49 unchecked.
				int blocksX = bitmap.Width / BlockSize;
				int blocksY = bitmap.Height / BlockSize;
				for (int by = 0; by < blocksY; by++)
				{
					for (int bx = 0; bx < blocksX; bx++)
					{
						// The hash ignores blue LSBs, so header bits already written and tags
						// written later never change this tag.
						byte[] tag = ComputeBlockTag(hmac, bitmap, header, bx, by, blocksX);
						int t = 0;
						// 2 rows of 16 pixels hold exactly the 32 tag bits.
						for (int y = by * BlockSize + BlockSize - 2; y < by * BlockSize + BlockSize; y++)
						{
							for (int x = bx * BlockSize; x < bx * BlockSize + BlockSize; x++, t++)
							{
								SetMarkBit(bitmap, x, y, (tag[t / 8] >> (7 - t % 8)) & 1);
							}
						}
					}
				}
			}
			return bitmap;
		}
		#endregion

		#region Comprobar
		/// <summary>
		/// Comprueba la marca de agua de un fichero de imagen. Devuelve true si la imagen no ha sido modificada; si lo ha
		/// sido, devuelve false. En los dos casos deja en checkedFileName (BMP) la imagen con los bloques modificados
		/// marcados en rojo, y devuelve los datos de la foto leídos de la marca. Lanza una FxException si la imagen no
		/// tiene marca de agua.
		/// </summary>
		public bool CheckWaterMarkInFile(string fileName, string checkedFileName, string password, ref DateTime photoTime, ref byte cameraId, ref string unitName)
		{
			using (Image image = Image.FromFile(fileName))
			using (Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.DrawImage(image, 0, 0, image.Width, image.Height);
				}

				byte[] header = ReadHeader(bitmap);
				if (header == null)
					throw new FxException("!strMessageBoxWaterMarkNotFound");

				// The offsets follow BuildHeader: magic 0-3, version 4, ticks 5-12, camera 13,
				// name length 14, and the name from 15. The ticks carry no kind, so they are read
				// back as local.
				photoTime = new DateTime(BitConverter.ToInt64(header, Magic.Length + 1), DateTimeKind.Local);
				cameraId = header[Magic.Length + 9];
				unitName = Encoding.UTF8.GetString(header, Magic.Length + 11, header[Magic.Length + 10]);

				bool intact = true;
				int blocksX = bitmap.Width / BlockSize;
				int blocksY = bitmap.Height / BlockSize;
				bool[,] modified = new bool[blocksX, blocksY];
				using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(password)))
				{
					for (int by = 0; by < blocksY; by++)
					{
						for (int bx = 0; bx < blocksX; bx++)
						{
							byte[] tag = ComputeBlockTag(hmac, bitmap, header, bx, by, blocksX);
							int t = 0;
							// Stops at the first mismatching bit, since one is enough to mark the
							// block.
							for (int y = by * BlockSize + BlockSize - 2; y < by * BlockSize + BlockSize && !modified[bx, by]; y++)
							{
								for (int x = bx * BlockSize; x < bx * BlockSize + BlockSize; x++, t++)
								{
									if (GetMarkBit(bitmap, x, y) != ((tag[t / 8] >> (7 - t % 8)) & 1))
									{
										modified[bx, by] = true;
										intact = false;
										break;
									}
								}
							}
						}
					}
				}

				// Drawn only after every block is checked, because the overlay changes pixels that
				// the tags hash.
				using (Graphics g = Graphics.FromImage(bitmap))
				using (Brush brush = new SolidBrush(Color.FromArgb(110, Color.Red)))
				{
					for (int by = 0; by < blocksY; by++)
						for (int bx = 0; bx < blocksX; bx++)
							if (modified[bx, by])
								g.FillRectangle(brush, bx * BlockSize, by * BlockSize, BlockSize, BlockSize);
				}
				// Always saved as BMP, whatever the extension of checkedFileName.
				bitmap.Save(checkedFileName, ImageFormat.Bmp);
				return intact;
			}
		}
		#endregion

		#region Métodos privados
		private static byte[] BuildHeader(DateTime photoTime, byte cameraId, string unitName)
		{
			byte[] name = Encoding.UTF8.GetBytes(unitName == null ? string.Empty : unitName);
			// Names over 64 UTF-8 bytes are cut, possibly inside a multi-byte character.
			int nameLength = Math.Min(name.Length, MaxUnitNameBytes);
			// The fixed part is 15 bytes (4 magic + 1 version + 8 ticks + 1 camera + 1 length), so
			// the header is 15 to 79 bytes.
			byte[] header = new byte[Magic.Length + 11 + nameLength];
			Magic.CopyTo(header, 0);
			header[Magic.Length] = Version;
			// BitConverter uses machine byte order. Reading also uses BitConverter, so both sides
			// must run with the same order.
			BitConverter.GetBytes(photoTime.Ticks).CopyTo(header, Magic.Length + 1);
			header[Magic.Length + 9] = cameraId;
			header[Magic.Length + 10] = (byte)nameLength;
			Array.Copy(name, 0, header, Magic.Length + 11, nameLength);
			return header;
		}

		private static byte[] ReadHeader(Bitmap bitmap)
		{
			// Reads the fixed 15 bytes to learn the name length, then reads again from the start
			// including the name.
			byte[] fixedPart = ReadHeaderBytes(bitmap, Magic.Length + 11);
			if (fixedPart == null)
				return null;
			for (int i = 0; i < Magic.Length; i++)
				if (fixedPart[i] != Magic[i])
					return null;
			// BuildHeader never writes a length over 64, so a larger one means the image carries
			// no watermark.
			if (fixedPart[Magic.Length] != Version || fixedPart[Magic.Length + 10] > MaxUnitNameBytes)
				return null;
			return ReadHeaderBytes(bitmap, Magic.Length + 11 + fixedPart[Magic.Length + 10]);
		}

		private static byte[] ReadHeaderBytes(Bitmap bitmap, int length)
		{
			byte[] bytes = new byte[length];
			int bit = 0;
			for (int y = 0; y < bitmap.Height && bit < length * 8; y++)
			{
				if (IsTagRow(y))
					continue;
				for (int x = 0; x < bitmap.Width && bit < length * 8; x++, bit++)
				{
					bytes[bit / 8] |= (byte)(GetMarkBit(bitmap, x, y) << (7 - bit % 8));
				}
			}
			// Null when the image runs out of non-tag pixels before every bit is read.
			return bit == length * 8 ? bytes : null;
		}

		private static byte[] ComputeBlockTag(HMACSHA256 hmac, Bitmap bitmap, byte[] header, int bx, int by, int blocksX)
		{
			using (MemoryStream data = new MemoryStream())
			{
				data.Write(header, 0, header.Length);
				// The block number ties each tag to its position, so swapping two marked blocks is
				// detected.
				data.Write(BitConverter.GetBytes(by * blocksX + bx), 0, 4);
				for (int y = by * BlockSize; y < by * BlockSize + BlockSize; y++)
				{
					for (int x = bx * BlockSize; x < bx * BlockSize + BlockSize; x++)
					{
						Color c = bitmap.GetPixel(x, y);
						data.WriteByte(c.R);
						data.WriteByte(c.G);
						// The blue LSB is cleared so the tag does not depend on the mark bits it
						// is stored in.
						data.WriteByte((byte)(c.B & 0xFE));
					}
				}
				byte[] hash = hmac.ComputeHash(data.ToArray());
				byte[] tag = new byte[TagBits / 8];
				// Only the first 4 bytes (32 bits) of the 32-byte hash are kept.
				Array.Copy(hash, tag, tag.Length);
				return tag;
			}
		}

		private static void CheckSize(Bitmap bitmap, int headerLength)
		{
			// Ceiling division. A 79-byte header is 632 bits, and at width 40 that needs 16 rows,
			// more than the 14 available, so the image is rejected.
			int rowsForHeader = (headerLength * 8 + bitmap.Width - 1) / bitmap.Width;
			if (bitmap.Width < BlockSize || bitmap.Height < BlockSize || rowsForHeader > BlockSize - 2)
				throw new FxException("!strMessageBoxImageTooSmallForWaterMark");
		}

		private static bool IsTagRow(int y)
		{
			// True for rows 14 and 15 of each 16-row band, for example y = 30 or 31.
			return y % BlockSize >= BlockSize - 2;
		}

		private static int GetMarkBit(Bitmap bitmap, int x, int y)
		{
			return bitmap.GetPixel(x, y).B & 1;
		}

		private static void SetMarkBit(Bitmap bitmap, int x, int y, int bit)
		{
			Color c = bitmap.GetPixel(x, y);
			// The three-value FromArgb gives full alpha. Only the blue LSB changes, so blue moves
			// by at most 1.
			bitmap.SetPixel(x, y, Color.FromArgb(c.R, c.G, (c.B & 0xFE) | bit));
		}
		#endregion
	}
}
