/*
 * Keeps three parallel image lists of 16, 32 and 48 pixel icons on top of the reflector. AddIcon
 * renders one source image at all three sizes and appends it to each list, so a single index
 * addresses the same icon in every list. AddIconStrip cuts a strip into frames and feeds each one
 * through AddIcon. GetIcon picks the list that matches a requested size.
 */
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace CymeNix.Framework.Reflection
{
	public class FxClientReflector : FxReflector
	{
		private ImageList smallIcons;
		private ImageList mediumIcons;
		private ImageList largeIcons;
        
		public ImageList SmallIcons
		{
			get { return smallIcons; }
		}

		public ImageList MediumIcons
		{
			get { return mediumIcons; }
		}

		public ImageList LargeIcons
		{
			get { return largeIcons; }
		}
        
		internal Image GetIcon(int index, int size)
		{
			ImageList iconImages = largeIcons;
			// Example: size 20 uses the 16-pixel list, size 32 the 32-pixel list, and 48 or more
			// the 48-pixel list.
			if (size < 24)
				iconImages = smallIcons;
			else if (size < 40)
				iconImages = mediumIcons;

			return iconImages.Images[index];
		}

        
		/// <summary>
		/// The icon of the given size in the stream, which stays open at its position (Mono's Icon closes the stream it reads).
		/// </summary>
		internal static Icon ReadIcon(Stream stream, int width, int height)
		{
			// Only the bytes from the current position onward are copied into a separate
			// MemoryStream, which is handed to Icon.
			long position = stream.Position;
			byte[] data = new byte[stream.Length - position];
			stream.Read(data, 0, data.Length);
			stream.Position = position;
			return new Icon(new MemoryStream(data), width, height);
		}

		internal int AddIcon(Stream imageStream, bool icon)
		{
			// The same stream is read three times, so its position is put back before each later
			// read. For bitmaps, all three sizes come from one image, and each list scales it to
			// its own ImageSize.
			long position = imageStream.Position;
			Bitmap smallImage = (icon) ? ReadIcon(imageStream, 16, 16).ToBitmap() : new Bitmap(imageStream);
            imageStream.Position = position;
            Bitmap mediumImage = (icon) ? ReadIcon(imageStream, 32, 32).ToBitmap() : new Bitmap(imageStream);
			imageStream.Position = position;
			Bitmap largeImage = (icon) ? ReadIcon(imageStream, 48, 48).ToBitmap() : new Bitmap(imageStream);
			// The three lists are created together on the first call, so checking one of them is
			// enough.
			if (smallIcons == null)
			{
				smallIcons = new ImageList();
				smallIcons.ImageSize = new Size(16, 16);
				smallIcons.ColorDepth = ColorDepth.Depth32Bit;
				mediumIcons = new ImageList();
				mediumIcons.ImageSize = new Size(32, 32);
				mediumIcons.ColorDepth = ColorDepth.Depth32Bit;
				largeIcons = new ImageList();
				largeIcons.ImageSize = new Size(48, 48);
				largeIcons.ColorDepth = ColorDepth.Depth32Bit;
			}
			smallIcons.Images.Add(smallImage);
			mediumIcons.Images.Add(mediumImage);
			largeIcons.Images.Add(largeImage);
			// Each call adds exactly one image to every list, so this index is valid in all three.
			return smallIcons.Images.Count - 1;
		}

		internal int AddIconStrip(Image imageStrip)
		{
			int firstIcon = -1;
			ImageList imageList = new ImageList();
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			imageList.ImageSize = new Size(imageStrip.Height, imageStrip.Height);
			// A blank square goes in at index 0 and the loop starts at 1, so only frames cut from
			// the strip are copied. Example: a 64×16 strip gives frames 1 to 4, each 16×16.
			imageList.Images.Add(new Bitmap(imageStrip.Height, imageStrip.Height));
			imageList.Images.AddStrip(imageStrip);
			for (int i = 1; i < imageList.Images.Count; i++)
			{
				using (Stream stream = new MemoryStream())
				{
					imageList.Images[i].Save(stream, System.Drawing.Imaging.ImageFormat.Png);
					stream.Position = 0;
					int index = this.AddIcon(stream, false);
					if (firstIcon == -1)
						firstIcon = index;
				}
			}
			imageList.Images.Clear();
			imageList.Dispose();
			imageList = null;
			// Stays -1 when the strip yields no frames.
			return firstIcon;
		}
	}
}
