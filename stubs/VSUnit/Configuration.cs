// The stand-in VS unit's configuration (see Program.cs): info/get_unit_configuration (an <unit_configuration>
// of SpvConfigurationXml, 005_SupervisorCore), the upload of a configuration (POST multipart, field "fileconf",
// to /cgi-bin/conf/import_configuration.spy; "rcode=0", or -1 when only part of it applies, -2 when it is
// rejected), the upload of an upgrade (field "upgradefile" to /cgi-bin/conf/StoreUpgrade.py; a file named
// spvupgrade_<version>_... upgrades the unit to that version) and the web pages that SpvRoot opens
// (/cgi-bin/supervisor/main.spy and /cgi-bin/supervisor_export/main.spy, ?session=<id of a login>).
// An imported configuration changes the names of cameras, inputs and outputs, output functions, preset names
// and the unit's address; not the unit's name (the Supervisor stops supervising a unit whose name changes).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace CymeNix.Stubs.VSUnit
{
	public partial class Unit
	{
		private DateTime configChanged = DateTime.MinValue, configChangedBefore = DateTime.MinValue;
		private string lastImport = "none", lastUpgrade = "none";

		private Reply Configure(string path, Dictionary<string, string> query, string contentType, byte[] body)
		{
			string fileName;
			switch (path)
			{
				case "/webservices/info/get_unit_configuration":
					return Reply.Xml(ConfigurationXml());
				case "/cgi-bin/conf/import_configuration.spy":
					byte[] file = FilePart(contentType, body, "fileconf", out fileName);
					if (file == null)
						return Reply.Text(400, "Error: no fileconf\n");
					int rcode = Import(Encoding.UTF8.GetString(file));
					lastImport = fileName + " rcode=" + rcode + " at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
					Trace("configuration " + lastImport);
					return Reply.Text(200, "rcode=" + rcode + "\n");
				case "/cgi-bin/conf/StoreUpgrade.py":
					byte[] upgrade = FilePart(contentType, body, "upgradefile", out fileName);
					if (upgrade == null)
						return Reply.Text(400, "Error: no upgradefile\n");
					Match version = Regex.Match(fileName ?? "", @"^spvupgrade_(\d+(?:\.\d+){1,3})_");
					if (version.Success)
						Version = new Version(version.Groups[1].Value).ToString();
					lastUpgrade = fileName + " " + upgrade.Length + " bytes at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ", version " + Version;
					Trace("upgrade " + lastUpgrade);
					return Reply.Text(200, "OK\n");
			}
			return Reply.Text(404, "Not found\n");
		}

		private string ConfigurationXml()
		{
			DateTime now = DateTime.Now;
			StringBuilder xml = new StringBuilder("<unit_configuration><unit>");
			xml.Append(E("num_inputs", Inputs.Count + Cameras.Count) + E("num_hw_inputs", Inputs.Count) + E("num_outputs", Outputs.Count)
				+ E("num_cameras", Cameras.Count) + E("num_sensors", 0) + E("customization", "") + E("serial", Serial) + E("model", Model)
				+ E("hd_installed", 1) + E("num_modems", 0) + E("num_factory_disks", 2) + E("recorded_dy", 288) + E("recorded_dx", 352)
				+ E("recorded_viewer_dy", 288) + E("recorded_viewer_dx", 352) + E("max_remote_live_dy", 576) + E("max_remote_live_dx", 704)
				+ E("max_remote_full_live_dy", 576) + E("max_remote_full_live_dx", 704) + E("default_live_period", 200) + E("platform", "linux")
				+ E("connection_type", "lan") + E("max_ips", 25) + E("video_std", "PAL") + E("num_vmd_inputs", Cameras.Count)
				+ E("num_misarel_sensors", 0) + E("num_pos_sensors", 0) + E("num_direct_usb_pos", 0) + E("address", Address) + E("city", City)
				+ E("region", Region) + E("state", Country) + E("zip", Zip) + E("lan_bandwidth", 100000) + E("gateway_bandwidth", 1024)
				+ E("dome_protocol", Cameras.Exists(c => c.Dome) ? "pelco-d" : "none") + E("rtsp_port", 8554) + E("http_port", Port)
				+ E("dynamic_ip_enabled", 0) + E("ntp_active", 0) + E("ntp_server", "") + E("email_address", "") + E("email_from_address", "unit@localhost")
				+ E("smtp_server", "127.0.0.1") + "<smtp_auth>" + E("smtp_auth_enabled", 0) + E("smtp_auth_mode", "none") + E("smtp_user", "")
				+ E("smtp_pass", "") + E("pop_before_smtp_server", "") + E("tls_enabled", 0) + "</smtp_auth>" + E("debug_mode", 0)
				+ E("ali_dedicated_board", 0) + E("autologin", 0) + E("dome_baudrate", 9600) + "<quality>" + E("live_video_quality", "medium")
				+ E("rec_video_quality", "high") + "</quality><vav><supervisor id=\"1\">" + E("port", 6968) + E("ip", "127.0.0.1") + "</supervisor></vav>"
				+ E("unit_name", Name) + E("main_language", "en") + E("local_language", "en") + E("keymap", "us") + E("num_axis_cameras", 0)
				+ E("time_offset", TimeOffsetSeconds(now)) + "</unit>");
			string[] version = Version.Split('.');
			xml.Append("<version>" + E("major", version[0]) + E("minor", version[1]) + E("build", version.Length > 2 ? version[2] : "0")
				+ E("revision", version.Length > 3 ? version[3] : "0") + "</version>");
			xml.Append("<config_changed_dates>" + ChangeDate("", configChanged) + ChangeDate("v", configChangedBefore) + "</config_changed_dates>");
			xml.Append("<network>" + E("ip_address", "127.0.0.1") + E("mask", "255.0.0.0") + E("gateway", "127.0.0.1") + E("dns1", "127.0.0.1")
				+ E("dns2", "") + "<iptables><allow><iptable_ip id=\"1\">127.0.0.1</iptable_ip></allow></iptables></network><CamerasData>");
			foreach (Camera camera in Cameras)
				xml.Append("<camera idcamera=\"" + camera.Id + "\">" + E("cameraname", camera.Name) + E("resolution", "CIF") + E("type", "PAL")
					+ E("brightness", 50) + E("contrast", 50) + E("color", 50) + E("refimage", 1) + E("livevideo", camera.State == "deactivated" ? "no" : "yes")
					+ E("freqwkhours", 1000) + E("freqnonwkhours", 1000) + E("freqevent", 200) + E("prealarmrec", 5) + E("postalarmrec", 10)
					+ E("dome_id", camera.Dome ? camera.Id.ToString() : "none") + E("deleteafter", days) + E("class", "standard")
					+ E("allowed", "administrator,supervisor,operator") + "</camera>");
			StringBuilder combos = new StringBuilder();
			foreach (Camera camera in Cameras)
				combos.Append("<combo idcombo=\"" + camera.Id + "\">" + E("camera_number", camera.Id) + E("time", 10) + "</combo>");
			xml.Append("</CamerasData><switchvideocams><remote>" + combos + "</remote><local>" + combos + "</local></switchvideocams><presets>");
			for (int p = 0; p < 5; p++)
			{
				xml.Append("<preset id=\"" + (p + 1) + "\">");
				foreach (Camera dome in Cameras.FindAll(c => c.Dome))
					xml.Append("<camera id=\"" + dome.Id + "\">" + E("label", dome.Presets[p]) + "</camera>");
				xml.Append("</preset>");
			}
			xml.Append("</presets><timetable><workingtime idtime=\"1\">" + E("recordfrom", "08:00") + E("recordto", "20:00") + E("weekdays", "1111100")
				+ "</workingtime></timetable><timezone>" + E("region", "Etc") + E("zone", TimeZoneInfo.Local.Id) + "</timezone>");
			xml.Append("<audio>" + E("audio_rtp_port", 7078) + E("capture_device", "line-in") + E("line_in_volume", 80) + E("microphone_volume", 80)
				+ E("output_volume", 80) + E("sip_port", 5060) + E("version", "1.0.0") + "</audio><inputs>");
			foreach (Io input in Inputs)
				xml.Append("<input idinput=\"" + input.Id + "\">" + E("inputname", input.Name) + E("type", "hw") + E("enabled", 1)
					+ E("cameras", Cameras[(input.Id - 1) % Cameras.Count].Id) + E("isalarm", 1) + E("vav_enabled", 1) + E("presets_dome", "")
					+ E("device", "io") + E("controlswkhour", 0) + "</input>");
			xml.Append("</inputs><outputs>");
			foreach (Io output in Outputs)
				xml.Append("<output idoutput=\"" + output.Id + "\">" + E("outputname", output.Name) + E("function", output.Function) + "</output>");
			xml.Append("</outputs><userlevels>");
			foreach (string user in Users)
			{
				xml.Append("<userlevel name=\"" + user + "\"><allowedtasks>");
				foreach (string task in user == "administrator" ? AllTasks : new string[] { "livevideo", "recordedvideo", "state" })
					xml.Append("<allowedtask name=\"" + task + "\">" + task + "</allowedtask>");
				xml.Append("</allowedtasks></userlevel>");
			}
			xml.Append("</userlevels><plugin><vmd>");
			foreach (Camera camera in Cameras)
				xml.Append("<Instance id=\"" + camera.Id + "\">" + Property("camera", camera.Id) + Property("enabled", 1) + Property("event", 1)
					+ Property("send_email", 0) + Property("sensitivity", "medium") + Property("grid", new string('1', 48)) + "</Instance>");
			xml.Append("</vmd></plugin><sensors/><aifos>" + E("active", 0) + E("rs485_address", 1) + "</aifos></unit_configuration>");
			return xml.ToString();
		}

		private static string ChangeDate(string suffix, DateTime time)
		{
			return E("config_changed_date_" + suffix + "old", time == DateTime.MinValue ? 0 : UnixSeconds(time))
				+ E("config_changed_localdate_" + suffix + "old", time == DateTime.MinValue ? "n/a" : time.ToString("yyyy/MM/dd HH:mm:ss"));
		}

		private static string Property(string name, object value)
		{
			return "<Property name=\"" + name + "\">" + System.Security.SecurityElement.Escape(Convert.ToString(value)) + "</Property>";
		}

		/// <summary>Applies a configuration: 0, -1 when part of it does not fit this unit, -2 when it is no configuration</summary>
		private int Import(string text)
		{
			XmlDocument document = new XmlDocument();
			try
			{
				document.LoadXml(text);
			}
			catch (XmlException)
			{
				return -2;
			}
			XmlElement root = document.DocumentElement;
			if (root.Name != "unit_configuration" || root["unit"] == null)
				return -2;
			bool partial = root["unit"]["model"] == null || root["unit"]["model"].InnerText != Model;
			Address = Text(root["unit"], "address", Address);
			City = Text(root["unit"], "city", City);
			Zip = Text(root["unit"], "zip", Zip);
			Region = Text(root["unit"], "region", Region);
			Country = Text(root["unit"], "state", Country);
			foreach (XmlElement element in root.SelectNodes("CamerasData/camera"))
			{
				Camera camera = FindCamera(int.Parse(element.GetAttribute("idcamera")));
				if (camera == null)
					partial = true;
				else
					camera.Name = Text(element, "cameraname", camera.Name);
			}
			foreach (XmlElement element in root.SelectNodes("inputs/input"))
			{
				Io input = Inputs.Find(io => io.Id.ToString() == element.GetAttribute("idinput"));
				if (input == null)
					partial = true;
				else
					input.Name = Text(element, "inputname", input.Name);
			}
			foreach (XmlElement element in root.SelectNodes("outputs/output"))
			{
				Io output = Outputs.Find(io => io.Id.ToString() == element.GetAttribute("idoutput"));
				if (output == null)
					partial = true;
				else
				{
					output.Name = Text(element, "outputname", output.Name);
					output.Function = Text(element, "function", output.Function);
				}
			}
			foreach (XmlElement element in root.SelectNodes("presets/preset/camera"))
			{
				Camera dome = FindCamera(int.Parse(element.GetAttribute("id")));
				int preset = int.Parse(((XmlElement)element.ParentNode).GetAttribute("id"));
				if (dome == null || !dome.Dome || preset < 1 || preset > 5)
					partial = true;
				else
					dome.Presets[preset - 1] = Text(element, "label", dome.Presets[preset - 1]);
			}
			Changed();
			return partial ? -1 : 0;
		}

		private static string Text(XmlElement parent, string name, string defaultValue)
		{
			XmlElement element = parent[name];
			return element != null ? element.InnerText.Trim() : defaultValue;
		}

		private void Changed()
		{
			configChangedBefore = configChanged;
			configChanged = DateTime.Now;
		}

		/// <summary>The part of a multipart/form-data body that holds a field's file</summary>
		private static byte[] FilePart(string contentType, byte[] body, string field, out string fileName)
		{
			fileName = null;
			Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
			if (!boundary.Success || body == null)
				return null;
			// Latin-1 maps every byte to one character and back
			Encoding latin1 = Encoding.GetEncoding(28591);
			foreach (string part in latin1.GetString(body).Split(new string[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
			{
				int end = part.IndexOf("\r\n\r\n");
				Match name = Regex.Match(end < 0 ? "" : part.Substring(0, end), "name=\"([^\"]*)\"(?:; *filename=\"([^\"]*)\")?");
				if (!name.Success || name.Groups[1].Value != field)
					continue;
				fileName = name.Groups[2].Value;
				string content = part.Substring(end + 4);
				return latin1.GetBytes(content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content);
			}
			return null;
		}

		/// <summary>The unit's web pages: its configuration (a form that renames cameras, inputs and outputs) and the video export</summary>
		private Reply Page(string path, Dictionary<string, string> query)
		{
			string session;
			if (!query.TryGetValue("session", out session) || !sessions.ContainsKey(session))
				return Reply.Html(401, "<html><head><title>" + H(Name) + "</title></head><body><h1>" + H(Name) + "</h1><p>Session not valid: log in again.</p></body></html>");
			StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + H(Name) + "</title></head><body><h1>" + H(Name) + "</h1>");
			html.Append("<p>" + H(Model) + " " + H(Version) + ", serial " + H(Serial) + ", " + H(Address) + ", " + H(City) + "</p>");
			if (path == "/cgi-bin/supervisor_export/main.spy")
			{
				html.Append("<h2>Video export</h2><p>Recorded from " + Start.ToString("yyyy-MM-dd HH:mm") + " to now. The last minutes:</p><ul>");
				DateTime minute = DateTime.Now.AddMinutes(-5);
				minute = minute.AddTicks(-(minute.Ticks % TimeSpan.TicksPerMinute));
				foreach (Camera camera in Cameras)
					for (DateTime t = minute; t < minute.AddMinutes(5); t = t.AddMinutes(1))
					{
						string name = "c" + camera.Id + "_" + t.ToString("yyyyMMddHHmmss") + "_1000.vsq";
						html.Append("<li><a href=\"/webservices/command/get_sequence?session=" + session + "&amp;name=" + name + "\">" + H(camera.Name)
							+ " " + t.ToString("yyyy-MM-dd HH:mm") + "</a></li>");
					}
				return Reply.Html(200, html.Append("</ul></body></html>").ToString());
			}
			if (path == "/cgi-bin/supervisor/save.spy")
			{
				foreach (Camera camera in Cameras)
					camera.Name = Field(query, "camera_" + camera.Id, camera.Name);
				foreach (Io input in Inputs)
					input.Name = Field(query, "input_" + input.Id, input.Name);
				foreach (Io output in Outputs)
					output.Name = Field(query, "output_" + output.Id, output.Name);
				Address = Field(query, "address", Address);
				City = Field(query, "city", City);
				Changed();
				Trace("configuration saved from the web page");
				html.Append("<p><b>Saved.</b></p>");
			}
			html.Append("<form action=\"/cgi-bin/supervisor/save.spy\" method=\"get\"><input type=\"hidden\" name=\"session\" value=\"" + session + "\"><table>");
			html.Append(Row("address", "Address", Address) + Row("city", "City", City));
			foreach (Camera camera in Cameras)
				html.Append(Row("camera_" + camera.Id, "Camera " + camera.Id, camera.Name));
			foreach (Io input in Inputs)
				html.Append(Row("input_" + input.Id, "Input " + input.Id, input.Name));
			foreach (Io output in Outputs)
				html.Append(Row("output_" + output.Id, "Output " + output.Id, output.Name));
			return Reply.Html(200, html.Append("</table><input type=\"submit\" value=\"Save\"></form></body></html>").ToString());
		}

		private static string Field(Dictionary<string, string> query, string key, string defaultValue)
		{
			string value;
			return query.TryGetValue(key, out value) && value.Trim().Length > 0 ? value.Replace('+', ' ').Trim() : defaultValue;
		}

		private static string Row(string name, string label, string value)
		{
			return "<tr><td>" + H(label) + "</td><td><input name=\"" + name + "\" value=\"" + H(value) + "\"></td></tr>";
		}

		private static string H(string text)
		{
			return WebUtility.HtmlEncode(text);
		}
	}
}
