// The pictures of the stand-in VS unit (see Program.cs): reference images, recorded images, sequence frames and
// VAV alarm images, drawn as JPEG: a background coloured by camera, a dot that moves with the seconds, and the
// unit, the camera, the time and what the picture is.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace CymeNix.Stubs.VSUnit
{
	public static class Pictures
	{
		private static readonly Color[] Colors = { Color.SteelBlue, Color.SeaGreen, Color.IndianRed, Color.DarkGoldenrod, Color.MediumPurple, Color.Teal };

		public static byte[] Draw(string unit, int cameraId, string camera, DateTime time, string what, int width, int height)
		{
			// One picture at a time: Mono's libgdiplus draws text from several threads at once into a crash
			lock (Colors)
			using (Bitmap bitmap = new Bitmap(width, height))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (MemoryStream jpeg = new MemoryStream())
			{
				Rectangle all = new Rectangle(0, 0, width, height);
				using (Brush background = new LinearGradientBrush(all, Colors[(cameraId - 1 + Colors.Length) % Colors.Length], Color.Black, 90f))
					graphics.FillRectangle(background, all);
				int dot = Math.Max(4, height / 8);
				graphics.FillEllipse(Brushes.Gold, (width - dot) * time.Second / 59, height - dot - 2, dot, dot);
				float size = Math.Max(5f, height / 16f);
				using (Font font = new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel))
				{
					string[] lines = { unit, "Camera " + cameraId + ": " + camera, time.ToString("yyyy-MM-dd HH:mm:ss"), what };
					for (int i = 0; i < lines.Length; i++)
					{
						graphics.DrawString(lines[i], font, Brushes.Black, 5, 5 + i * size * 1.4f);
						graphics.DrawString(lines[i], font, Brushes.White, 4, 4 + i * size * 1.4f);
					}
				}
				bitmap.Save(jpeg, ImageFormat.Jpeg);
				return jpeg.ToArray();
			}
		}
	}
}
