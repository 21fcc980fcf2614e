// The stand-in VS unit (see Program.cs): login, permissions, status, outputs, reference images, domes and the
// stand-in's own state. Recorded video is in Recordings.cs, configuration, upgrades and web pages in Configuration.cs.
// Every reply is in the format that the Supervisor parses: the Regex patterns of VSSessionID and the
// XmlSerializer classes of 006_Core (VSPermissions, VSVersion, VSInfo, VSTouring, VSReferenceImages, VSDomes,
// VSPresets), whose element names are their field names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CymeNix.Stubs.VSUnit
{
	public partial class Unit
	{
		public class Camera
		{
			public int Id;
			public string Name;
			public string State = "recording";
			public bool Dome;
			public long RefTime;
			public string[] Presets = new string[5];
		}

		/// <summary>An input (Function: its activeif, 0 or 1) or an output (Function: its function)</summary>
		public class Io
		{
			public int Id;
			public string Name;
			public int Value;
			public string Function;
		}

		private static readonly string[] Users = { "administrator", "supervisor", "operator" };
		private static readonly string[] AllTasks = { "livevideo", "recordedvideo", "recordedvideoexport", "configuration", "state",
			"changereferenceimg", "take_snapshot", "local_recording", "webservices", "pecologs", "deletepecologs" };
		private static readonly string[] DomeCommands = { "function_1", "function_2", "function_3", "function_4", "function_5", "function_6",
			"set_preset", "set_tour", "go_up", "go_down", "go_left", "go_right", "zoom_in", "zoom_out", "iris_open", "iris_close",
			"auto_iris", "focus_near", "focus_far", "auto_focus", "tour", "camera", "reset", "round", "monitor", "go_preset",
			"up_stop", "down_stop", "left_stop", "right_stop" };
		internal static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public readonly int Port;
		public string Name, Serial, Model, Version, Address, City, Zip, Region, Country;
		public readonly List<Camera> Cameras = new List<Camera>();
		public readonly List<Io> Inputs = new List<Io>();
		public readonly List<Io> Outputs = new List<Io>();
		public readonly Monitor Monitor;
		private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();
		private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
		private readonly HashSet<string> challenges = new HashSet<string>();
		private readonly List<KeyValuePair<DateTime, string>> traces = new List<KeyValuePair<DateTime, string>>();
		private bool diskFull;
		private string hdState = "DISK_STATE_OK", custodyKey = "off";
		private int temperature = 38;
		private string lastDome = "none", lastVAV = "none";

		public Unit(Dictionary<string, string> settings)
		{
			Port = Program.FreePort(Program.Get(settings, "port", "8081"));
			Name = Program.Get(settings, "name", "VS Unit");
			Serial = Program.Get(settings, "serial", "VS-000001");
			Model = Program.Get(settings, "model", "VS4");
			Version = new Version(Program.Get(settings, "version", "3.1.2.0")).ToString();
			Address = Program.Get(settings, "address", "1 Main Street");
			City = Program.Get(settings, "city", "Barcelona");
			Zip = Program.Get(settings, "zip", "08001");
			Region = Program.Get(settings, "region", "Catalonia");
			Country = Program.Get(settings, "country", "Spain");
			foreach (string user in Users)
				passwords[user] = Program.Get(settings, "password." + user, Program.Get(settings, "password", "administrator"));
			days = Math.Max(1, int.Parse(Program.Get(settings, "days", "7")));
			Start = DateTime.Today.AddDays(1 - days);

			List<string> domes = new List<string>((settings.ContainsKey("domes") ? settings["domes"] : "1").Replace(" ", "").Split(','));
			string[] names = List(Program.Get(settings, "cameras", "Camera 1,Camera 2,Camera 3,Camera 4"));
			long now = UnixSeconds(DateTime.Now);
			for (int i = 0; i < names.Length; i++)
			{
				Camera camera = new Camera { Id = i + 1, Name = names[i], Dome = domes.Contains((i + 1).ToString()), RefTime = now };
				for (int p = 0; p < 5; p++)
					camera.Presets[p] = "Preset " + (p + 1);
				Cameras.Add(camera);
			}
			names = List(Program.Get(settings, "inputs", "Input 1,Input 2"));
			for (int i = 0; i < names.Length; i++)
				Inputs.Add(new Io { Id = i + 1, Name = names[i], Function = "1" });
			names = List(Program.Get(settings, "outputs", "Output 1,Output 2"));
			for (int i = 0; i < names.Length; i++)
				Outputs.Add(new Io { Id = i + 1, Name = names[i], Function = "usercontrolled" });
			Monitor = new Monitor(Port, Name + " monitor");
			Trace("system started, version " + Version);
		}

		private static string[] List(string value)
		{
			List<string> items = new List<string>();
			foreach (string item in value.Split(','))
				if (item.Trim().Length > 0)
					items.Add(item.Trim());
			return items.ToArray();
		}

		public Camera FindCamera(int id)
		{
			return Cameras.Find(c => c.Id == id);
		}

		public bool PasswordMatches(string user, string password)
		{
			string expected;
			return user != null && passwords.TryGetValue(user, out expected) && expected == password;
		}

		/// <summary>
		/// Answers a request of the Supervisor to this unit. The state is read and changed under Program.Sync;
		/// images are drawn after it (Reply.Later).
		/// </summary>
		public Reply Answer(string path, Dictionary<string, string> query, string cookie, string contentType, byte[] body)
		{
			Reply reply;
			lock (Program.Sync)
			{
				try
				{
					reply = Dispatch(path, query, cookie, contentType, body);
				}
				catch (Exception e) when (e is KeyNotFoundException || e is FormatException || e is OverflowException || e is ArgumentException)
				{
					reply = Reply.Text(400, "Error: missing or wrong parameter (" + e.Message + ")\n");
				}
			}
			if (reply.Later != null)
				reply.Body = reply.Later();
			return reply;
		}

		private Reply Dispatch(string path, Dictionary<string, string> query, string cookie, string contentType, byte[] body)
		{
			switch (path)
			{
				case "/cgi-bin/slogin/script_challenge.py":
					if (challenges.Count > 1000)
						challenges.Clear();
					string challenge = NewId();
					challenges.Add(challenge);
					return Reply.Text(200, "Challenge: " + challenge + "\n");
				case "/cgi-bin/slogin/script_login.py":
					return Login(query);
				case "/cgi-bin/supervisor/main.spy":
				case "/cgi-bin/supervisor/save.spy":
				case "/cgi-bin/supervisor_export/main.spy":
					return Page(path, query);
			}

			// Everything else needs the session of a login: the cookie (or, from a web page, ?session=)
			Match match = Regex.Match(cookie ?? "", @"(?:^|;)\s*session=([^;\s]+)");
			string session = match.Success ? match.Groups[1].Value : (query.ContainsKey("session") ? query["session"] : null);
			if (session == null || !sessions.ContainsKey(session))
				return Reply.Text(401, "Unauthorized: no valid session\n");

			if (path.StartsWith("/webservices/cmd_dome/"))
				return Dome(path.Substring("/webservices/cmd_dome/".Length), query);
			switch (path)
			{
				case "/webservices/info/get_users_permissions":
					return Permissions();
				case "/webservices/command/logout":
					Trace("logout " + sessions[session]);
					sessions.Remove(session);
					return Reply.Text(200, "OK\n");
				case "/webservices/info/server_version":
					string[] parts = Version.Split('.');
					return Reply.Xml("<version>" + E("major", parts[0]) + E("minor", parts[1]) + E("build", parts.Length > 2 ? parts[2] : "0")
						+ E("revision", parts.Length > 3 ? parts[3] : "0") + "</version>");
				case "/webservices/info/video_server":
					return VideoServer();
				case "/webservices/info/cam_tour":
					StringBuilder tour = new StringBuilder("<cam_touring><cam_touring items=\"" + Cameras.Count + "\">");
					for (int i = 0; i < Cameras.Count; i++)
						tour.Append("<tour_item>" + E("id", i + 1) + E("cam", Cameras[i].Id) + E("delay", 10) + "</tour_item>");
					return Reply.Xml(tour.Append("</cam_touring></cam_touring>").ToString());
				case "/webservices/info/refimg_update_time":
					StringBuilder times = new StringBuilder("<ref_img><cameras items=\"" + Cameras.Count + "\">");
					foreach (Camera camera in Cameras)
						times.Append("<update camera=\"" + camera.Id + "\">" + E("time", camera.RefTime) + "</update>");
					return Reply.Xml(times.Append("</cameras></ref_img>").ToString());
				case "/webservices/command/get_reference_image":
					return ReferenceImage(CameraOf(query, "camera"));
				case "/webservices/command/update_reference_image":
					Camera updated = CameraOf(query, "camera");
					if (updated == null)
						return Reply.Text(404, "Error: no such camera\n");
					updated.RefTime = Math.Max(UnixSeconds(DateTime.Now), updated.RefTime + 1);
					Trace("reference image of camera " + updated.Id + " updated");
					return Reply.Text(200, "OK\n");
				case "/webservices/command/output":
					Io output = Outputs.Find(o => o.Id == int.Parse(query["id"]));
					int value = int.Parse(query["value"]);
					if (output == null || (value != 0 && value != 1))
						return Reply.Text(404, "Error: no such output or value\n");
					output.Value = value;
					Trace("output " + output.Id + " set to " + value + " by " + sessions[session]);
					return Reply.Text(200, "OK\n");
				case "/webservices/info/dome_actions":
					return Reply.Xml("<dome>" + E("name", query.ContainsKey("protocol") ? query["protocol"] : "pelco-d")
						+ E("special1", "Presets") + E("special2", "Tour") + E("special3", "false") + E("special4", "Reset")
						+ E("special5", "false") + E("special6", "false") + E("function1", "Wiper") + E("function2", "Lights")
						+ E("function3", "false") + E("function4", "false") + E("function5", "false") + E("function6", "false")
						+ E("zoom_in", "true") + E("zoom_out", "true") + E("zoom_auto", "false") + E("iris_open", "true")
						+ E("iris_close", "true") + E("iris_auto", "true") + E("focus_near", "true") + E("focus_far", "true")
						+ E("focus_auto", "true") + "</dome>");
				case "/webservices/info/presets":
					List<Camera> domes = Cameras.FindAll(c => c.Dome);
					StringBuilder presets = new StringBuilder("<presets_info><cameras items=\"" + domes.Count + "\">");
					foreach (Camera dome in domes)
					{
						presets.Append("<camera id=\"" + dome.Id + "\"><presets items=\"5\">");
						for (int p = 0; p < 5; p++)
							presets.Append("<preset id=\"" + (p + 1) + "\">" + E("name", dome.Presets[p]) + "</preset>");
						presets.Append("</presets></camera>");
					}
					return Reply.Xml(presets.Append("</cameras></presets_info>").ToString());
				case "/webservices/info/traces":
					long since = long.Parse(query["timestamp"]);
					StringBuilder lines = new StringBuilder();
					foreach (KeyValuePair<DateTime, string> trace in traces)
						if (UnixSeconds(trace.Key) > since)
							lines.Append(trace.Key.ToString("yyyy'/'MM'/'dd HH:mm:ss") + " " + Name + ": " + trace.Value + "\n");
					return Reply.Text(200, lines.Append("\n").ToString());
			}
			Reply recorded = Recorded(path, query);
			if (recorded != null)
				return recorded;
			return Configure(path, query, contentType, body);
		}

		private Reply Login(Dictionary<string, string> query)
		{
			string challenge = query["challenge"], user = query["user"];
			string answer = query["challenge_reply"].ToLowerInvariant();
			string password;
			if (challenges.Remove(challenge) && passwords.TryGetValue(user, out password) && Sha1Hex(challenge + Sha1Hex(password)) == answer)
			{
				string session = NewId();
				sessions[session] = user;
				Trace("login " + user);
				return Reply.Text(200, "Id: " + session + "\nName: " + Name + "\nSN: " + Serial + "\nRelease: " + Version + "\n");
			}
			// No "Id:" line: VSSessionID throws FxInvalidSessionException, a wrong password for the Supervisor
			Trace("login of " + user + " refused");
			return Reply.Text(200, "Error: wrong user or password\n");
		}

		private Reply Permissions()
		{
			string[][] tasks = {
				AllTasks,
				new string[] { "livevideo", "recordedvideo", "recordedvideoexport", "state", "changereferenceimg", "take_snapshot", "local_recording", "webservices" },
				new string[] { "livevideo", "recordedvideo", "state", "take_snapshot" } };
			string[] levels = { "tadministratorlevel", "tsupervisorlevel", "toperatorLevel" };
			StringBuilder xml = new StringBuilder("<userlevels>");
			for (int i = 0; i < levels.Length; i++)
			{
				xml.Append("<userlevel>" + E("name", levels[i]) + "<allowedtasks>");
				foreach (string task in tasks[i])
					xml.Append(E("allowedtask", task));
				xml.Append("</allowedtasks></userlevel>");
			}
			return Reply.Xml(xml.Append("</userlevels>").ToString());
		}

		private Reply VideoServer()
		{
			DateTime now = DateTime.Now;
			StringBuilder xml = new StringBuilder("<server>");
			xml.Append("<unit_info>" + E("unit_name", Name) + E("address", Address) + E("city", City) + E("model", Model) + E("serial", Serial)
				+ E("zip", Zip) + E("state", Country) + E("region", Region) + E("time_offset", TimeOffsetSeconds(now)) + "</unit_info>");
			xml.Append("<date_info>" + E("date_day", now.Day) + E("date_month", now.Month) + E("date_year", now.Year) + E("date_hour", now.Hour)
				+ E("date_min", now.Minute) + E("date_sec", now.Second) + E("is_working_period", now.Hour >= 8 && now.Hour < 20 ? 1 : 0) + "</date_info>");
			xml.Append("<settings>" + E("num_cameras", Cameras.Count) + E("num_hw_inputs", Inputs.Count) + E("num_outputs", Outputs.Count)
				+ E("num_vmd_inputs", Cameras.Count) + E("http_port", Port) + E("rtsp_port", 8554) + E("hd_installed", 1)
				+ E("customization", "") + E("dome_protocol", Cameras.Exists(c => c.Dome) ? "pelco-d" : "none")
				+ E("live_video_quality", "medium") + E("rec_video_quality", "high") + "</settings>");
			xml.Append("<hd_storage>" + E("disk_full", diskFull ? 1 : 0) + E("total_space", 465) + E("free_space_percent_before_erase", diskFull ? 0 : 37)
				+ E("hd_state", hdState) + E("is_hd_detect", 1) + E("custody_key_state", custodyKey) + "</hd_storage>");
			xml.Append("<cameras items=\"" + Cameras.Count + "\">");
			foreach (Camera camera in Cameras)
				xml.Append("<camera id=\"" + camera.Id + "\">" + E("cameraname", camera.Name) + E("deleteafter", days)
					+ E("dome_id", camera.Dome ? camera.Id.ToString() : "none") + E("livevideo", camera.State == "deactivated" ? "no" : "yes")
					+ E("rec_period", 1000) + E("rec_type", "continuum") + E("state", camera.State) + E("type", "PAL") + "</camera>");
			xml.Append("</cameras><io><inputs items=\"" + Inputs.Count + "\">");
			foreach (Io input in Inputs)
				xml.Append("<input id=\"" + input.Id + "\">" + E("inputname", input.Name) + E("value", input.Value) + E("activeif", input.Function) + "</input>");
			xml.Append("</inputs><outputs items=\"" + Outputs.Count + "\">");
			foreach (Io output in Outputs)
				xml.Append("<output id=\"" + output.Id + "\">" + E("outputname", output.Name) + E("value", output.Value) + E("function", output.Function) + "</output>");
			xml.Append("</outputs></io><temperature_disks items=\"2\">");
			for (int disk = 1; disk <= 2; disk++)
				xml.Append("<temperature_data id=\"" + disk + "\">" + E("dev_max_temp", Math.Max(temperature, 45)) + E("dev_current_temp", temperature + (disk - 1) * 3)
					+ E("dev_max_temp_timestamp", UnixSeconds(Start)) + E("dev_state", "ok") + E("device_name", "sd" + (char)('a' + disk - 1)) + "</temperature_data>");
			xml.Append("</temperature_disks><audio>" + E("audio_enabled", 1) + E("audio_rtp_port", 7078) + E("capture_device", "line-in")
				+ E("line_in_volume", 80) + E("microphone_volume", 80) + E("output_volume", 80) + E("sip_port", 5060) + E("version", "1.0.0") + "</audio>");
			return Reply.Xml(xml.Append("</server>").ToString());
		}

		private Reply ReferenceImage(Camera camera)
		{
			if (camera == null)
				return Reply.Text(404, "Error: no such camera\n");
			DateTime time = Epoch.AddSeconds(camera.RefTime).ToLocalTime();
			string unit = Name;
			return Image(() => Pictures.Draw(unit, camera.Id, camera.Name, time, "reference image", 352, 288));
		}

		private Reply Dome(string command, Dictionary<string, string> query)
		{
			Camera camera = CameraOf(query, "cam");
			int param = int.Parse(query["param"]);
			if (Array.IndexOf(DomeCommands, command) < 0 || camera == null || !camera.Dome)
				return Reply.Text(404, "Error: no such dome command or dome\n");
			lastDome = command + " cam=" + camera.Id + " param=" + param + " at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			if (command == "set_preset" && param >= 1 && param <= 5)
				camera.Presets[param - 1] = "Preset " + param + " saved " + DateTime.Now.ToString("HH:mm:ss");
			Trace("dome " + lastDome);
			return Reply.Text(200, "OK\n");
		}

		/// <summary>A change asked by /stand-in/set; null, or what is wrong</summary>
		public string Set(string key, string value)
		{
			string[] parts = key.Split('.');
			int id;
			if (parts.Length == 3 && parts[0] == "camera" && parts[2] == "state" && int.TryParse(parts[1], out id) && FindCamera(id) != null
				&& Array.IndexOf(new string[] { "recording", "idle", "lostsignal", "deactivated", "event" }, value) >= 0)
				FindCamera(id).State = value;
			else if (parts.Length == 2 && (parts[0] == "input" || parts[0] == "output") && int.TryParse(parts[1], out id)
				&& (parts[0] == "input" ? Inputs : Outputs).Exists(io => io.Id == id) && (value == "0" || value == "1"))
				(parts[0] == "input" ? Inputs : Outputs).Find(io => io.Id == id).Value = int.Parse(value);
			else if (key == "disk_full" && (value == "0" || value == "1"))
				diskFull = value == "1";
			else if (key == "hd_state" && value.StartsWith("DISK_STATE_"))
				hdState = value;
			else if (key == "custody_key" && (value == "on" || value == "off"))
				custodyKey = value;
			else if (key == "temperature" && int.TryParse(value, out id))
				temperature = id;
			else if (key == "name" && value.Length > 0)
				Name = value;
			else
				return "cannot set " + key + " to " + value;
			Trace("set " + key + " = " + value);
			return null;
		}

		public void VAVSent(Camera camera, DateTime time, int port, string eventType, string answer)
		{
			Alarms.Add(new Span { Camera = camera.Id, From = time.AddSeconds(-10), To = time.AddSeconds(50), Kind = 'A' });
			lastVAV = "camera=" + camera.Id + " event=" + eventType + " port=" + port + " reply=" + answer + " at " + time.ToString("yyyy-MM-dd HH:mm:ss");
			Trace("VAV alarm " + lastVAV);
		}

		public void WriteState(StringBuilder text)
		{
			text.Append("[unit " + Port + "]\nname: " + Name + "\nserial: " + Serial + "\nmodel: " + Model + "\nversion: " + Version + "\n");
			List<string> users = new List<string>(sessions.Values);
			users.Sort();
			text.Append("sessions: " + string.Join(",", users.ToArray()) + "\n");
			foreach (Camera camera in Cameras)
				text.Append("camera." + camera.Id + ": " + camera.Name + " state=" + camera.State + " refimg_time=" + camera.RefTime
					+ (camera.Dome ? " presets=" + string.Join("|", camera.Presets) : "") + "\n");
			foreach (Io input in Inputs)
				text.Append("input." + input.Id + ": " + input.Name + " value=" + input.Value + "\n");
			foreach (Io output in Outputs)
				text.Append("output." + output.Id + ": " + output.Name + " value=" + output.Value + " function=" + output.Function + "\n");
			text.Append("disk: full=" + (diskFull ? 1 : 0) + " hd_state=" + hdState + " custody_key=" + custodyKey + " temperature=" + temperature + "\n");
			text.Append("recording: from " + Start.ToString("yyyy-MM-dd HH:mm:ss") + " to now\ndome.last: " + lastDome + "\nvav.last: " + lastVAV + "\n");
			text.Append("config.changed: " + (configChanged == DateTime.MinValue ? "n/a" : configChanged.ToString("yyyy-MM-dd HH:mm:ss"))
				+ "\nconfig.import: " + lastImport + "\nupgrade.last: " + lastUpgrade + "\n");
		}

		private void Trace(string text)
		{
			traces.Add(new KeyValuePair<DateTime, string>(DateTime.Now, text));
			if (traces.Count > 2000)
				traces.RemoveRange(0, 1000);
		}

		private Camera CameraOf(Dictionary<string, string> query, string key)
		{
			return FindCamera(int.Parse(query[key]));
		}

		private static Reply Image(Func<byte[]> draw)
		{
			Reply reply = new Reply { ContentType = "image/jpeg" };
			reply.Later = draw;
			return reply;
		}

		internal static string E(string name, object value)
		{
			return "<" + name + ">" + System.Security.SecurityElement.Escape(Convert.ToString(value, CultureInfo.InvariantCulture)) + "</" + name + ">";
		}

		internal static long UnixSeconds(DateTime local)
		{
			return (long)Math.Floor((local.ToUniversalTime() - Epoch).TotalSeconds);
		}

		internal static int TimeOffsetSeconds(DateTime local)
		{
			return (int)TimeZoneInfo.Local.GetUtcOffset(local).TotalSeconds;
		}

		private static string NewId()
		{
			return Guid.NewGuid().ToString("N");
		}

		private static string Sha1Hex(string text)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				StringBuilder hex = new StringBuilder();
				foreach (byte b in sha1.ComputeHash(Encoding.ASCII.GetBytes(text)))
					hex.Append(b.ToString("x2"));
				return hex.ToString();
			}
		}
	}
}
