// Recorded video of the stand-in VS unit (see Program.cs), all from one schedule, so that every call agrees:
// every camera records continuously from Start (midnight, "days" days ago counting today) to now; each camera has
// a motion event (VMD) of two minutes every two hours (at minute 7 x camera id, modulo 60), an alarm of three
// minutes every day at 13:00 + 5 x camera id minutes, and an alarm around each VAV alarm that it sent.
// Replies follow VSEndPoints, VSDayList, VSIntervalList, VSEventTimeStamps, VSVmdLogsTimeStamps, VSSequences
// and VSCamerasInfo. Times: tss in milliseconds since 1970 (UTC) with offsets in hours; seconds since 1970 (UTC)
// for get_sequence_range and get_recorded_image; dates of sequences in local time.
// A sequence file (get_sequence) is named c<camera>_<yyyyMMddHHmmss>_<ms between frames>.vsq (the Supervisor
// reads the period from its third part) and holds one drawn JPEG frame a second, one after another (MJPEG).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CymeNix.Stubs.VSUnit
{
	public partial class Unit
	{
		public struct Span
		{
			public int Camera;
			public DateTime From, To;
			/// <summary>'E' a motion event, 'A' an alarm</summary>
			public char Kind;
		}

		private const int SequenceSeconds = 60;
		private readonly int days;
		/// <summary>The first recorded minute</summary>
		public readonly DateTime Start;
		/// <summary>The alarms around the VAV alarms sent</summary>
		private readonly List<Span> Alarms = new List<Span>();

		/// <summary>The events and alarms of a camera on a local day, within the recording (Start to now)</summary>
		private List<Span> EventsOf(int camera, DateTime day, DateTime now)
		{
			List<Span> spans = new List<Span>();
			for (int hour = 0; hour < 24; hour += 2)
				AddSpan(spans, camera, day.AddHours(hour).AddMinutes(7 * camera % 60), 2, 'E', now);
			AddSpan(spans, camera, day.AddHours(13).AddMinutes(5 * camera % 60), 3, 'A', now);
			foreach (Span alarm in Alarms)
				if (alarm.Camera == camera && alarm.From.Date == day)
					AddSpan(spans, camera, alarm.From, (alarm.To - alarm.From).TotalMinutes, 'A', now);
			spans.Sort((a, b) => a.From.CompareTo(b.From));
			return spans;
		}

		private void AddSpan(List<Span> spans, int camera, DateTime from, double minutes, char kind, DateTime now)
		{
			if (from >= Start && from <= now)
				spans.Add(new Span { Camera = camera, From = from, To = from.AddMinutes(minutes) < now ? from.AddMinutes(minutes) : now, Kind = kind });
		}

		/// <summary>The recorded video's replies; null for another request</summary>
		private Reply Recorded(string path, Dictionary<string, string> query)
		{
			DateTime now = DateTime.Now;
			switch (path)
			{
				case "/webservices/info/rec_endpoints":
					return Reply.Xml("<rec_endpoints_info>" + E("first_video_camera", Cameras[0].Id) + E("last_video_camera", Cameras[Cameras.Count - 1].Id)
						+ EndPoint("first", Start) + EndPoint("last", now) + "</rec_endpoints_info>");
				case "/webservices/info/day_list":
					int year = int.Parse(query["year"]), month = int.Parse(query["month"]);
					StringBuilder dayFlags = new StringBuilder();
					for (int d = 1; d <= DateTime.DaysInMonth(year, month); d++)
						dayFlags.Append(new DateTime(year, month, d) >= Start.Date && new DateTime(year, month, d) <= now.Date ? '1' : '0');
					return Reply.Xml("<rec_day_list>" + E("days", dayFlags) + E("month", month) + E("year", year) + "</rec_day_list>");
				case "/webservices/info/interval_list":
					return IntervalList(DayOf(query), now);
				case "/webservices/info/recorded_event_list":
				case "/webservices/info_vmd_logs/get_matching_records":
					Camera camera = CameraOf(query, "camera");
					if (camera == null)
						return Reply.Text(404, "Error: no such camera\n");
					bool vmd = path.EndsWith("get_matching_records");
					// The VMD search finds the motion events when some cell of the mask is searched
					List<Span> spans = EventsOf(camera.Id, DayOf(query), now);
					if (vmd)
						spans = spans.FindAll(s => s.Kind == 'E' && query.ContainsKey("cells_mask") && query["cells_mask"].Contains("1"));
					StringBuilder items = new StringBuilder();
					for (int i = 0; i < spans.Count; i++)
					{
						string from = E(vmd ? "begin_tss" : "event_tss", UnixMilliseconds(spans[i].From)), to = E("end_tss", UnixMilliseconds(spans[i].To));
						string offset = Hours(spans[i].From);
						items.Append(vmd ? "<item>" + E("nItem", i) + to + E("time_offset", offset) + from + "</item>"
							: "<event>" + E("nItem", i) + from + E("event_offset", offset) + to + E("end_offset", Hours(spans[i].To)) + "</event>");
					}
					return Reply.Xml(vmd ? "<vmd_logs><vmd_logs_event_timestamps items=\"" + spans.Count + "\">" + items + "</vmd_logs_event_timestamps></vmd_logs>"
						: "<events items=\"" + spans.Count + "\">" + items + "</events>");
				case "/webservices/info/get_sequence_range":
					return Sequences(Seconds(query["start"]), Seconds(query["end"]), now);
				case "/webservices/command/get_sequence":
					return Sequence(query["name"], now);
				case "/webservices/info/get_cameras_info":
					StringBuilder cameras = new StringBuilder("<cameras items=\"" + Cameras.Count + "\">");
					foreach (Camera each in Cameras)
					{
						bool signal = each.State != "lostsignal";
						cameras.Append("<camera id=\"" + each.Id + "\" name=\"" + System.Security.SecurityElement.Escape(each.Name) + "\">"
							+ E("signal_level", signal ? 87 : 0) + E("signal_ok", signal ? "true" : "false")
							+ E("rec_camera", each.State == "recording" || each.State == "event" ? 1 : 0)
							+ VideoDate("last_video_", Start) + VideoDate("recent_video_", now) + "</camera>");
					}
					return Reply.Xml(cameras.Append("</cameras>").ToString());
				case "/webservices/command/get_recorded_image":
					Camera recorded = CameraOf(query, "camera");
					if (recorded == null)
						return Reply.Text(404, "Error: no such camera\n");
					// The nearest recorded image
					DateTime time = Epoch.AddSeconds(long.Parse(query["date"])).ToLocalTime();
					time = time < Start ? Start : time > now ? now : time;
					int width = Size(query, "width", 352), height = Size(query, "height", 288);
					string unit = Name;
					Reply image = Image(() => Pictures.Draw(unit, recorded.Id, recorded.Name, time, "recorded", width, height));
					image.Headers["X-Timestamp"] = UnixSeconds(time).ToString();
					image.Headers["X-Localtime"] = time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
					return image;
			}
			return null;
		}

		private static string EndPoint(string point, DateTime time)
		{
			return "<rec_video_date point=\"" + point + "\">" + E("day", time.Day) + E("hour", time.Hour) + E("minute", time.Minute)
				+ E("month", time.Month) + E("year", time.Year) + E("type", "C") + "</rec_video_date>";
		}

		private static string VideoDate(string prefix, DateTime time)
		{
			return E(prefix + "day", time.Day) + E(prefix + "month", time.Month) + E(prefix + "year", time.Year)
				+ E(prefix + "hour", time.Hour) + E(prefix + "min", time.Minute) + E(prefix + "sec", time.Second);
		}

		private Reply IntervalList(DateTime day, DateTime now)
		{
			StringBuilder xml = new StringBuilder("<rec_interval_list>" + E("day", day.Day) + E("month", day.Month) + E("year", day.Year)
				+ "<cameras_rec_info items=\"" + Cameras.Count + "\">");
			foreach (Camera camera in Cameras)
			{
				// One 0/1 character a minute, 60 an hour, for alarms, events and continuous recording
				char[][] bits = { new string('0', 1440).ToCharArray(), new string('0', 1440).ToCharArray(), new string('0', 1440).ToCharArray() };
				for (int minute = 0; minute < 1440; minute++)
					if (day.AddMinutes(minute) >= Start && day.AddMinutes(minute) <= now)
						bits[2][minute] = '1';
				foreach (Span span in EventsOf(camera.Id, day, now))
					for (DateTime t = span.From.AddSeconds(-span.From.Second); t < span.To && t.Date == day; t = t.AddMinutes(1))
						bits[span.Kind == 'A' ? 0 : 1][(int)(t - day).TotalMinutes] = '1';
				xml.Append("<rec_info>" + E("camera", camera.Id) + E("vmd", 1));
				string[] names = { "rec_alarm", "rec_event", "rec_timelaps" };
				for (int kind = 0; kind < 3; kind++)
				{
					xml.Append("<" + names[kind] + " items=\"24\">");
					for (int hour = 0; hour < 24; hour++)
						xml.Append(E("item", new string(bits[kind], hour * 60, 60)));
					xml.Append("</" + names[kind] + ">");
				}
				xml.Append("</rec_info>");
			}
			return Reply.Xml(xml.Append("</cameras_rec_info></rec_interval_list>").ToString());
		}

		/// <summary>The sequences (a minute each, of every camera) recorded between two times, at most 2000</summary>
		private Reply Sequences(DateTime from, DateTime to, DateTime now)
		{
			const string format = "yyyy/MM/dd - HH:mm:ss";
			StringBuilder items = new StringBuilder();
			int count = 0;
			DateTime first = from < Start ? Start : from.AddSeconds(-(from.Second % SequenceSeconds)).AddTicks(-(from.Ticks % TimeSpan.TicksPerSecond));
			for (DateTime t = first; t <= to && t <= now && count < 2000; t = t.AddSeconds(SequenceSeconds))
			{
				DateTime end = t.AddSeconds(SequenceSeconds) < now ? t.AddSeconds(SequenceSeconds) : now;
				foreach (Camera camera in Cameras)
				{
					count++;
					items.Append("<sequence id=\"" + count + "\" camera=\"" + camera.Id + "\" from=\"" + t.ToString(format, CultureInfo.InvariantCulture)
						+ "\" to=\"" + end.ToString(format, CultureInfo.InvariantCulture) + "\">c" + camera.Id + "_"
						+ t.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "_1000.vsq</sequence>");
				}
			}
			return Reply.Xml("<sequences_info items=\"" + count + "\" from=\"" + from.ToString(format, CultureInfo.InvariantCulture)
				+ "\" to=\"" + to.ToString(format, CultureInfo.InvariantCulture) + "\">" + items + "</sequences_info>");
		}

		private Reply Sequence(string name, DateTime now)
		{
			Match match = Regex.Match(name, @"^c(\d+)_(\d{14})_1000\.vsq$");
			DateTime from;
			Camera camera = match.Success ? FindCamera(int.Parse(match.Groups[1].Value)) : null;
			if (camera == null || !DateTime.TryParseExact(match.Groups[2].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out from)
				|| from < Start || from > now)
				return Reply.Text(404, "Error: no such sequence\n");
			DateTime to = from.AddSeconds(SequenceSeconds) < now ? from.AddSeconds(SequenceSeconds) : now;
			string unit = Name;
			Reply reply = new Reply { ContentType = "application/octet-stream" };
			reply.Headers["Content-Disposition"] = "attachment; filename=\"" + name + "\"";
			reply.Later = () =>
			{
				using (MemoryStream frames = new MemoryStream())
				{
					for (DateTime t = from; t < to || t == from; t = t.AddSeconds(1))
					{
						byte[] frame = Pictures.Draw(unit, camera.Id, camera.Name, t, "recorded sequence", 320, 240);
						frames.Write(frame, 0, frame.Length);
					}
					return frames.ToArray();
				}
			};
			return reply;
		}

		private static DateTime DayOf(Dictionary<string, string> query)
		{
			return new DateTime(int.Parse(query["year"]), int.Parse(query["month"]), int.Parse(query["day"]));
		}

		/// <summary>Seconds since 1970 (UTC), with decimals after a point or a comma (the Supervisor's culture)</summary>
		private static DateTime Seconds(string value)
		{
			return Epoch.AddSeconds(double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture)).ToLocalTime();
		}

		private static long UnixMilliseconds(DateTime local)
		{
			return (long)(local.ToUniversalTime() - Epoch).TotalMilliseconds;
		}

		private static string Hours(DateTime local)
		{
			return (TimeOffsetSeconds(local) / 3600.0).ToString(CultureInfo.InvariantCulture);
		}

		private static int Size(Dictionary<string, string> query, string key, int defaultValue)
		{
			return query.ContainsKey(key) ? Math.Max(16, Math.Min(1920, int.Parse(query[key]))) : defaultValue;
		}
	}
}
