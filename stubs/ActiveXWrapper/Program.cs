// Stand-in for ActiveXWrapper.exe, the program that hosted the VideoViewer ActiveX control (ProcessVideoFile) to turn a
// sequence downloaded from a unit into a video file. SpvRemoteVideoDownload (005_SupervisorCore/src/Supervisor/
// Supervisor.Core/Patrol/SpvRemoteVideoDownload.cs) downloads /webservices/command/get_sequence?name=<sequence> to
// <dir>/temp<ticks>, starts
//   ActiveXWrapper.exe -path "<dir>" -filename "temp<ticks>" -outfilename "<camera>_<ticks>_out" -frequence "<period>"
// (period: milliseconds a frame, the third '_' field of the sequence name, 40 by default), waits for it to exit without
// looking at its exit code, and within 10 s takes <dir>/<outfilename> as the video of an SpvLocalRecordingEvent (.mpg).
// It gives every sequence of one camera the same <outfilename>: the sequences are concatenated.
// This one reads the sequence as JPEG images one after the other (a raw MJPEG stream; an MJPEG AVI is read too) and
// writes them, one frame every <period> ms, as an MJPEG AVI (RIFF 'AVI ', one 'MJPG' video stream, an idx1 index) with
// the code below, since ffmpeg is not on these machines; players that look at the content (mplayer, ffmpeg) play it
// whatever its extension. When <outfilename> exists, its frames come first and its frame rate is kept.
// Exit code 0 when the file is written; 1 with one line on standard error otherwise (the input is left as it is).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CymeNix.Stubs
{
	public static class ActiveXWrapper
	{
		private const int defaultPeriod = 40;

		public static int Main(string[] args)
		{
			Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < args.Length - 1; i++)
				if (args[i].StartsWith("-"))
					options[args[i].Substring(1)] = args[++i];
			string path, fileName, outFileName, frequence;
			if (!options.TryGetValue("path", out path) || !options.TryGetValue("filename", out fileName) || !options.TryGetValue("outfilename", out outFileName))
			{
				Console.Error.WriteLine("usage: ActiveXWrapper -path <folder> -filename <sequence> -outfilename <video> -frequence <ms a frame>");
				return 1;
			}
			int period;
			if (!options.TryGetValue("frequence", out frequence) || !int.TryParse(frequence, out period) || period <= 0)
				period = defaultPeriod;
			try
			{
				string output = Path.Combine(path, outFileName);
				int sequencePeriod = period;
				List<byte[]> frames = ReadFrames(File.ReadAllBytes(Path.Combine(path, fileName)), ref sequencePeriod);
				if (frames.Count == 0)
					throw new InvalidDataException("no JPEG image in " + fileName);
				if (File.Exists(output))
				{
					List<byte[]> previous = ReadFrames(File.ReadAllBytes(output), ref period);
					previous.AddRange(frames);
					frames = previous;
				}
				WriteAvi(output + ".part", frames, period);
				File.Delete(output);
				File.Move(output + ".part", output);
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("ActiveXWrapper: " + ex.Message);
				return 1;
			}
		}

		/// <summary>
		/// The JPEG frames of an AVI (whose period it gives) or of a raw MJPEG stream
		/// </summary>
		private static List<byte[]> ReadFrames(byte[] data, ref int period)
		{
			List<byte[]> frames = new List<byte[]>();
			if (data.Length >= 12 && FourCC(data, 0) == "RIFF" && FourCC(data, 8) == "AVI ")
				ReadChunks(data, 12, data.Length, frames, ref period);
			else
				for (int start = 0; (start = FindImageStart(data, start)) >= 0; )
				{
					int end = FindImageEnd(data, start);
					if (end < 0)
						break;
					frames.Add(Slice(data, start, end - start));
					start = end;
				}
			return frames;
		}

		private static void ReadChunks(byte[] data, int position, int end, List<byte[]> frames, ref int period)
		{
			while (position + 8 <= end)
			{
				string id = FourCC(data, position);
				int size = BitConverter.ToInt32(data, position + 4);
				int body = position + 8;
				if (size < 0 || body + size > end)
					break;
				if (id == "LIST" && size >= 4)
					ReadChunks(data, body + 4, body + size, frames, ref period);
				else if (id == "avih" && size >= 4)
					period = Math.Max(1, BitConverter.ToInt32(data, body) / 1000);
				else if ((id.EndsWith("dc") || id.EndsWith("db")) && size > 0)
					frames.Add(Slice(data, body, size));
				position = body + size + (size & 1);
			}
		}

		private static int FindImageStart(byte[] data, int from)
		{
			for (int i = from; i + 2 < data.Length; i++)
				if (data[i] == 0xFF && data[i + 1] == 0xD8 && data[i + 2] == 0xFF)
					return i;
			return -1;
		}

		/// <summary>
		/// Walks the markers of the JPEG image at start; the position after its EOI, or -1 when it is cut
		/// </summary>
		private static int FindImageEnd(byte[] data, int start)
		{
			int p = start + 2;
			while (p + 1 < data.Length)
			{
				if (data[p] != 0xFF)
					return -1;
				byte marker = data[p + 1];
				if (marker == 0xFF)
				{
					p++;
					continue;
				}
				if (marker == 0xD9)
					return p + 2;
				if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
				{
					p += 2;
					continue;
				}
				if (p + 3 >= data.Length)
					return -1;
				p += 2 + ((data[p + 2] << 8) | data[p + 3]);
				if (marker == 0xDA)
				{
					// entropy-coded data: up to the next marker that is neither a stuffed 0xFF00 nor a restart
					while (p + 1 < data.Length && !(data[p] == 0xFF && data[p + 1] != 0x00 && (data[p + 1] < 0xD0 || data[p + 1] > 0xD7)))
						p++;
				}
			}
			return -1;
		}

		/// <summary>
		/// Width and height from the first SOF marker of a JPEG image
		/// </summary>
		private static bool ImageSize(byte[] image, out int width, out int height)
		{
			width = height = 0;
			for (int p = 2; p + 8 < image.Length && image[p] == 0xFF; p += 2 + ((image[p + 2] << 8) | image[p + 3]))
			{
				byte marker = image[p + 1];
				if (marker == 0xDA)
					break;
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					height = (image[p + 5] << 8) | image[p + 6];
					width = (image[p + 7] << 8) | image[p + 8];
					return true;
				}
			}
			return false;
		}

		private static void WriteAvi(string file, List<byte[]> frames, int period)
		{
			int width = 0, height = 0, largest = 0;
			foreach (byte[] frame in frames)
			{
				largest = Math.Max(largest, frame.Length);
				if (width == 0)
					ImageSize(frame, out width, out height);
			}
			using (FileStream stream = new FileStream(file, FileMode.Create))
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				long riff = Begin(writer, "RIFF", "AVI ");
				long hdrl = Begin(writer, "LIST", "hdrl");
				long avih = Begin(writer, "avih", null);
				Ints(writer, period * 1000, (int)Math.Min(int.MaxValue, largest * 1000L / period), 0, 0x10, frames.Count, 0, 1, largest, width, height, 0, 0, 0, 0);
				End(writer, avih);
				long strl = Begin(writer, "LIST", "strl");
				long strh = Begin(writer, "strh", "vids");
				writer.Write(Encoding.ASCII.GetBytes("MJPG"));
				Ints(writer, 0, 0, 0, period, 1000, 0, frames.Count, largest, -1, 0);
				writer.Write((short)0);
				writer.Write((short)0);
				writer.Write((short)width);
				writer.Write((short)height);
				End(writer, strh);
				long strf = Begin(writer, "strf", null);
				Ints(writer, 40, width, height);
				writer.Write((short)1);
				writer.Write((short)24);
				writer.Write(Encoding.ASCII.GetBytes("MJPG"));
				Ints(writer, width * height * 3, 0, 0, 0, 0);
				End(writer, strf);
				End(writer, strl);
				End(writer, hdrl);

				long movi = Begin(writer, "LIST", "movi");
				List<int> offsets = new List<int>();
				foreach (byte[] frame in frames)
				{
					offsets.Add((int)(stream.Position - (movi + 8)));
					long chunk = Begin(writer, "00dc", null);
					writer.Write(frame);
					End(writer, chunk);
				}
				End(writer, movi);

				long idx1 = Begin(writer, "idx1", null);
				for (int i = 0; i < frames.Count; i++)
				{
					writer.Write(Encoding.ASCII.GetBytes("00dc"));
					Ints(writer, 0x10, offsets[i], frames[i].Length);
				}
				End(writer, idx1);
				End(writer, riff);
			}
		}

		/// <summary>
		/// Writes a chunk header (and a list type) with its size left to End
		/// </summary>
		private static long Begin(BinaryWriter writer, string id, string type)
		{
			long start = writer.BaseStream.Position;
			writer.Write(Encoding.ASCII.GetBytes(id));
			writer.Write(0);
			if (type != null)
				writer.Write(Encoding.ASCII.GetBytes(type));
			return start;
		}

		private static void End(BinaryWriter writer, long start)
		{
			long end = writer.BaseStream.Position;
			writer.BaseStream.Position = start + 4;
			writer.Write((int)(end - start - 8));
			writer.BaseStream.Position = end;
			if ((end - start) % 2 == 1)
				writer.Write((byte)0);
		}

		private static void Ints(BinaryWriter writer, params int[] values)
		{
			foreach (int value in values)
				writer.Write(value);
		}

		private static string FourCC(byte[] data, int position)
		{
			return Encoding.ASCII.GetString(data, position, 4);
		}

		private static byte[] Slice(byte[] data, int start, int length)
		{
			byte[] slice = new byte[length];
			Buffer.BlockCopy(data, start, slice, 0, length);
			return slice;
		}
	}
}
