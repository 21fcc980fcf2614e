// Stand-in for a VS video server unit and for a TV monitor controller, devices that these machines lack.
// It answers on 127.0.0.1 only, from state of its own, the HTTP requests that the Supervisor sends to units
// (VSSessionID, VSConnection, SpvServer, SpvRemoteVideoDownload, SpvRoot: see Unit.cs) and to TV monitors
// (SpvSession: /cgi-bin/start_quads.py, stop_quads.py, change_single_viewer_params.py), and it sends VAV alarms
// to the Supervisor's VAV port in the wire format of SpvVAVListener.
//
// Usage: mono VSUnit.exe [settings=<file>] [key=value ...]
//   Without a settings file the arguments describe one unit (defaults in brackets):
//     port=<n> [8081; 0 takes a free one; below 32768]      name=<unit name> [VS Unit]      serial=<s> [VS-000001]
//     model=<m> [VS4]      version=<a.b.c.d> [3.1.2.0]      password=<p> [administrator] (of every user)
//     password.administrator=, password.supervisor=, password.operator=  (the password of one user)
//     cameras=<name>,<name>,... [Camera 1,...,Camera 4]      domes=<camera id>,... [1]  (cameras that are domes)
//     inputs=<name>,... [Input 1,Input 2]      outputs=<name>,... [Output 1,Output 2]
//     days=<days of recorded video, today included> [7]      address=, city=, zip=, region=, country=
//   monitors=<port>,<port>,...   TV monitor controllers on ports of their own (each unit's port is one too)
//   vav=<port>[:<camera>]        once started, sends one VAV alarm of the first unit to 127.0.0.1:<port>
// A settings file (see VSUnit.conf) holds the same keys, one "key = value" a line, # for comments; each
// "[unit]" line starts a unit (each on its own port) and each "[monitor]" line a monitor (port=, name=).
// Once listening it prints one line per unit or monitor: "unit <name> http://127.0.0.1:<port>/".
//
// Every port also answers these requests of the stand-in (no session needed):
//   GET /stand-in/state                  plain text: the state of every unit and monitor ("[unit <port>]" and
//                                        "[monitor <port>]" sections of "key: value" lines)
//   GET /stand-in/send_vav?port=<vav port>[&camera=<id>][&event=<text>]   sends a VAV alarm of this port's unit
//                                        (or the first unit) and answers the listener's reply line
//   GET /stand-in/set?<key>=<value>&...  changes the unit: camera.<id>.state (recording|idle|lostsignal|
//                                        deactivated|event), input.<id>, output.<id> (0|1), disk_full (0|1),
//                                        hd_state (a VSHDState name), custody_key (on|off), temperature, name
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CymeNix.Stubs.VSUnit
{
	public static class Program
	{
		internal static readonly object Sync = new object();
		internal static readonly List<Unit> Units = new List<Unit>();
		internal static readonly List<Monitor> Monitors = new List<Monitor>();

		public static int Main(string[] args)
		{
			// Numbers and dates as the unit writes them, whatever this machine's culture
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			List<Dictionary<string, string>> units = new List<Dictionary<string, string>>();
			List<Dictionary<string, string>> monitors = new List<Dictionary<string, string>>();
			Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string arg in args)
			{
				int eq = arg.IndexOf('=');
				if (eq <= 0)
				{
					Console.Error.WriteLine("usage: VSUnit.exe [settings=<file>] [key=value ...] (see Program.cs)");
					return 1;
				}
				options[arg.Substring(0, eq).Trim()] = arg.Substring(eq + 1).Trim();
			}
			string value;
			if (options.TryGetValue("settings", out value))
				ReadSettings(value, units, monitors);
			else
				units.Add(options);
			if (options.TryGetValue("monitors", out value))
				foreach (string port in value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					monitors.Add(new Dictionary<string, string> { { "port", port.Trim() } });

			HttpListener listener = new HttpListener();
			foreach (Dictionary<string, string> settings in units)
			{
				Unit unit = new Unit(settings);
				Units.Add(unit);
				Monitors.Add(unit.Monitor);
				Listen(listener, unit.Port);
			}
			foreach (Dictionary<string, string> settings in monitors)
			{
				Monitor monitor = new Monitor(FreePort(Get(settings, "port", "0")), Get(settings, "name", null));
				Monitors.Add(monitor);
				Listen(listener, monitor.Port);
			}
			listener.Start();
			foreach (Unit unit in Units)
				Console.WriteLine("unit " + unit.Name + " http://127.0.0.1:" + unit.Port + "/");
			foreach (Monitor monitor in Monitors)
				if (Units.Find(u => u.Port == monitor.Port) == null)
					Console.WriteLine("monitor " + monitor.Name + " http://127.0.0.1:" + monitor.Port + "/");

			if (options.TryGetValue("vav", out value) && Units.Count > 0)
			{
				string[] parts = value.Split(':');
				Console.WriteLine("vav: " + SendVAV(Units[0], int.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 1, "Input 1"));
			}

			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(Handle, context);
			}
		}

		internal static string Get(Dictionary<string, string> settings, string key, string defaultValue)
		{
			string value;
			return settings.TryGetValue(key, out value) && value.Length > 0 ? value : defaultValue;
		}

		private static void ReadSettings(string file, List<Dictionary<string, string>> units, List<Dictionary<string, string>> monitors)
		{
			Dictionary<string, string> section = null;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				if (line == "[unit]" || line == "[monitor]")
				{
					section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					(line == "[unit]" ? units : monitors).Add(section);
					continue;
				}
				int eq = line.IndexOf('=');
				if (eq <= 0 || section == null)
					throw new FormatException(file + ": expected [unit], [monitor] or key = value: " + line);
				section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
		}

		/// <summary>
		/// The port itself, or for 0 a free port of 127.0.0.1 below 32768: the Supervisor reads ports as Int16
		/// (VSConnection.BeginConnect), and the system's own free ports are above
		/// </summary>
		internal static int FreePort(string port)
		{
			int number = int.Parse(port, CultureInfo.InvariantCulture);
			if (number < 0 || number > short.MaxValue)
				throw new ArgumentException("port " + port + ": the Supervisor takes ports from 1 to 32767");
			Random random = new Random();
			while (number == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, random.Next(20000, 32767));
				try
				{
					probe.Start();
					number = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
				}
				catch (SocketException)
				{
				}
			}
			return number;
		}

		private static void Listen(HttpListener listener, int port)
		{
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
		}

		private static void Handle(object state)
		{
			HttpListenerContext context = (HttpListenerContext)state;
			Reply reply;
			try
			{
				reply = Answer(context.Request);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(context.Request.RawUrl + ": " + e);
				reply = Reply.Text(500, "Error: " + e.Message + "\n");
			}
			try
			{
				HttpListenerResponse response = context.Response;
				response.StatusCode = reply.Status;
				response.ContentType = reply.ContentType;
				foreach (KeyValuePair<string, string> header in reply.Headers)
					response.AddHeader(header.Key, header.Value);
				response.ContentLength64 = reply.Body.Length;
				response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
				response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(context.Request.RawUrl + ": " + e.Message);
			}
		}

		private static Reply Answer(HttpListenerRequest request)
		{
			int port = request.LocalEndPoint.Port;
			string path = request.Url.AbsolutePath;
			Dictionary<string, string> query = ParseQuery(request.RawUrl);
			Unit unit = Units.Find(u => u.Port == port);
			Monitor monitor = Monitors.Find(m => m.Port == port);

			if (path.StartsWith("/stand-in/"))
				return StandIn(path, query, unit ?? (Units.Count > 0 ? Units[0] : null));
			if (path == "/cgi-bin/start_quads.py" || path == "/cgi-bin/stop_quads.py" || path == "/cgi-bin/change_single_viewer_params.py")
			{
				lock (Sync)
					return monitor.Told(path.Substring("/cgi-bin/".Length), request.RawUrl, query);
			}
			if (unit == null)
				return Reply.Text(404, "Not found\n");

			byte[] body = null;
			if (request.HttpMethod == "POST")
			{
				using (MemoryStream buffer = new MemoryStream())
				{
					request.InputStream.CopyTo(buffer);
					body = buffer.ToArray();
				}
			}
			string cookie = request.Headers["Cookie"];
			return unit.Answer(path, query, cookie, request.ContentType, body);
		}

		/// <summary>The query's values, unescaped ("+" is kept: the Supervisor does not escape its values)</summary>
		internal static Dictionary<string, string> ParseQuery(string rawUrl)
		{
			Dictionary<string, string> query = new Dictionary<string, string>();
			int mark = rawUrl.IndexOf('?');
			if (mark < 0)
				return query;
			foreach (string pair in rawUrl.Substring(mark + 1).Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
				query[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
			}
			return query;
		}

		private static Reply StandIn(string path, Dictionary<string, string> query, Unit unit)
		{
			string value;
			switch (path)
			{
				case "/stand-in/state":
					StringBuilder text = new StringBuilder();
					lock (Sync)
					{
						foreach (Unit each in Units)
							each.WriteState(text);
						foreach (Monitor monitor in Monitors)
							monitor.WriteState(text);
					}
					return Reply.Text(200, text.ToString());
				case "/stand-in/send_vav":
					if (unit == null || !query.TryGetValue("port", out value))
						return Reply.Text(400, "Error: port=<VAV port> is needed\n");
					int camera = query.ContainsKey("camera") ? int.Parse(query["camera"]) : 1;
					string answer = SendVAV(unit, int.Parse(value), camera, query.ContainsKey("event") ? query["event"] : "Input 1");
					return Reply.Text(answer == "OK" ? 200 : 502, answer + "\n");
				case "/stand-in/set":
					if (unit == null)
						return Reply.Text(404, "Error: no unit\n");
					lock (Sync)
					{
						foreach (KeyValuePair<string, string> pair in query)
						{
							string error = unit.Set(pair.Key, pair.Value);
							if (error != null)
								return Reply.Text(400, "Error: " + error + "\n");
						}
					}
					return Reply.Text(200, "OK\n");
			}
			return Reply.Text(404, "Not found\n");
		}

		/// <summary>
		/// Sends a VAV alarm of a camera to 127.0.0.1:port in SpvVAVListener's format (the alarm's image and three
		/// later ones) and returns the listener's reply line, or the error.
		/// </summary>
		internal static string SendVAV(Unit unit, int port, int cameraId, string eventType)
		{
			DateTime now = DateTime.Now;
			now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			Unit.Camera camera;
			string header;
			lock (Sync)
			{
				camera = unit.FindCamera(cameraId);
				if (camera == null)
					return "ERROR no camera " + cameraId;
				header = "VAV/1.0\nSerialNumber: " + unit.Serial + "\nCameraId: " + camera.Id + "\nUnitName: " + unit.Name
					+ "\nCameraName: " + camera.Name + "\nLocalDate: " + now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)
					+ "\nEventType: " + eventType + "\nImages: 4\n\n";
			}
			string answer;
			try
			{
				using (TcpClient client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, port);
					client.ReceiveTimeout = 30000;
					NetworkStream stream = client.GetStream();
					byte[] bytes = Encoding.UTF8.GetBytes(header);
					stream.Write(bytes, 0, bytes.Length);
					for (int i = 0; i < 4; i++)
					{
						byte[] image = Pictures.Draw(unit.Name, camera.Id, camera.Name, now.AddSeconds(i), i == 0 ? "VAV ALARM: " + eventType : "after the alarm +" + i + " s", 352, 288);
						bytes = Encoding.ASCII.GetBytes(image.Length + "\n");
						stream.Write(bytes, 0, bytes.Length);
						stream.Write(image, 0, image.Length);
					}
					answer = new StreamReader(stream, Encoding.UTF8).ReadLine() ?? "ERROR no reply";
				}
			}
			catch (Exception e)
			{
				answer = "ERROR " + e.Message;
			}
			lock (Sync)
				unit.VAVSent(camera, now, port, eventType, answer);
			return answer;
		}
	}

	/// <summary>An HTTP reply: status, content type, body and extra headers</summary>
	public class Reply
	{
		public int Status = 200;
		public string ContentType;
		public byte[] Body;
		/// <summary>Draws the body after the state's lock is released (images)</summary>
		public Func<byte[]> Later;
		public Dictionary<string, string> Headers = new Dictionary<string, string>();

		public static Reply Text(int status, string text)
		{
			return Make(status, "text/plain; charset=utf-8", text);
		}

		public static Reply Xml(string xml)
		{
			return Make(200, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml);
		}

		public static Reply Html(int status, string html)
		{
			return Make(status, "text/html; charset=utf-8", html);
		}

		public static Reply Make(int status, string contentType, string text)
		{
			return new Reply { Status = status, ContentType = contentType, Body = new UTF8Encoding(false).GetBytes(text) };
		}
	}

	/// <summary>
	/// A TV monitor controller: keeps what it was last told by start_quads.py (dim=<panels> and, for each panel i,
	/// ip_i, http_port_i, camera_i, user_i, passwd_i, or unset_i), stop_quads.py and change_single_viewer_params.py
	/// (index, ip, http_port, camera, user, passwd). A panel pointing at a unit of this program is checked against
	/// that unit's password ("login=ok" or "login=refused" in the state).
	/// </summary>
	public class Monitor
	{
		public readonly int Port;
		public readonly string Name;
		private string command = "none";
		private string raw = "";
		private string toldAt = "";
		private int requests;
		private int dim;
		private readonly SortedDictionary<int, string> panels = new SortedDictionary<int, string>();

		public Monitor(int port, string name)
		{
			Port = port;
			Name = name ?? "Monitor " + port;
		}

		public Reply Told(string page, string rawUrl, Dictionary<string, string> query)
		{
			string value;
			int number;
			if (page == "stop_quads.py")
			{
				dim = 0;
				panels.Clear();
			}
			else if (page == "start_quads.py")
			{
				if (!query.TryGetValue("dim", out value) || !int.TryParse(value, out number))
					return Reply.Text(400, "Error: dim is needed\n");
				dim = number;
				panels.Clear();
				for (int i = 0; i < dim; i++)
					panels[i] = query.ContainsKey("camera_" + i) ? Panel(query, "_" + i) : "unset";
			}
			else
			{
				if (!query.TryGetValue("index", out value) || !int.TryParse(value, out number) || !query.ContainsKey("camera"))
					return Reply.Text(400, "Error: index and camera are needed\n");
				panels[number] = Panel(query, "");
			}
			requests++;
			command = page;
			toldAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			int mark = rawUrl.IndexOf('?');
			raw = mark < 0 ? "" : rawUrl.Substring(mark + 1);
			return Reply.Text(200, "OK\n");
		}

		private static string Panel(Dictionary<string, string> query, string suffix)
		{
			string ip = Value(query, "ip" + suffix), port = Value(query, "http_port" + suffix);
			string user = Value(query, "user" + suffix), password = Value(query, "passwd" + suffix);
			string panel = "camera=" + Value(query, "camera" + suffix) + " ip=" + ip + " http_port=" + port + " user=" + user;
			int number;
			Unit unit = (ip == "127.0.0.1" || ip == "localhost") && int.TryParse(port, out number) ? Program.Units.Find(u => u.Port == number) : null;
			if (unit != null)
				panel += " login=" + (unit.PasswordMatches(user, password) ? "ok" : "refused");
			return panel;
		}

		private static string Value(Dictionary<string, string> query, string key)
		{
			string value;
			return query.TryGetValue(key, out value) ? value : "";
		}

		public void WriteState(StringBuilder text)
		{
			text.Append("[monitor " + Port + "]\nname: " + Name + "\ncommand: " + command + "\ntold_at: " + toldAt
				+ "\nrequests: " + requests + "\ndim: " + dim + "\n");
			foreach (KeyValuePair<int, string> panel in panels)
				text.Append("panel." + panel.Key + ": " + panel.Value + "\n");
			text.Append("params: " + raw + "\n");
		}
	}
}
