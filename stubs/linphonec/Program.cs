// Stand-in for linphonec, the console SIP audio client that SpvAudio (004_Bits/src/Supervisor/FrameworkAux/Bits/SpvAudio.cs)
// starts as "linphonec.exe -c .\linphonerc.txt" and drives through its standard input and output. No SIP and no audio:
// it reads the ini file given with -c ([sip] sip_port and [rtp] audio_rtp_port, as FxClient.WriteSoundSettings writes
// them; 5060 and 7078 when missing), keeps one call of its own and answers each command line with linphonec's messages:
//   add_auth -user U -pwd P -realm R   Authentication info stored for U (realm R).
//   contact sip:U@HOST                 Primary contact set to sip:U@HOST
//   nat ADDRESS, firewall none|nat     Nat address set to ADDRESS / Firewall policy: none|nat
//   call sip:U@HOST[:PORT]             Contacting sip:U@HOST[:PORT], then Remote ringing. and Connected. (SpvAudio: Calling,
//                                      then Connected); a HOST that does not resolve gives Could not reach destination.
//                                      (SpvAudio ends the call); during a call: Terminate current call first.
//   terminate                          Call ended (SpvAudio: TerminatingCall, then CallEnded); without a call: No active call.
//   micro on|off                       Microphone on. / Microphone off.
//   quit                               ends the call (Call ended), Terminating... and exits
// It starts with "Ready" and the ports. Empty lines (SpvAudio writes command + '\n') are skipped; other commands get
// "'<command>': Cannot understand this.". It exits too when its standard input closes (SpvAudio's program ends): under
// Mono its process name is mono-sgen, not linphonec, so SpvAudio.KillProcess does not find it by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace CymeNix.Stubs
{
	public static class Linphonec
	{
		private const int ringingDelay = 300;
		private const int answerDelay = 300;

		private static readonly object sync = new object();
		private static int sipPort = 5060;
		private static int rtpPort = 7078;
		private static string callUri = null;
		private static int callNumber = 0;

		public static int Main(string[] args)
		{
			for (int i = 0; i < args.Length - 1; i++)
				if (args[i] == "-c")
					ReadConfig(args[i + 1]);
			Say("Ready (SIP port " + sipPort + ", audio RTP port " + rtpPort + ")");

			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0)
					continue;
				if (!Execute(line))
					break;
			}
			return 0;
		}

		/// <summary>
		/// Runs one command line; false for quit
		/// </summary>
		private static bool Execute(string line)
		{
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
			lock (sync)
			{
				switch (command)
				{
					case "add_auth":
						Say("Authentication info stored for " + Option(argument, "-user") + " (realm " + Option(argument, "-realm").Trim('"') + ").");
						break;
					case "contact":
						Say("Primary contact set to " + argument);
						break;
					case "nat":
						Say("Nat address set to " + argument);
						break;
					case "firewall":
						Say("Firewall policy: " + argument);
						break;
					case "call":
						Call(argument);
						break;
					case "terminate":
						if (callUri == null)
							Say("No active call.");
						else
							EndCall();
						break;
					case "micro":
						if (argument == "on" || argument == "off")
							Say("Microphone " + argument + ".");
						else
							Say("'" + line + "': Cannot understand this.");
						break;
					case "quit":
						if (callUri != null)
							EndCall();
						Say("Terminating...");
						return false;
					default:
						Say("'" + line + "': Cannot understand this.");
						break;
				}
			}
			return true;
		}

		private static void Call(string uri)
		{
			if (callUri != null)
			{
				Say("Terminate current call first.");
				return;
			}
			callUri = uri;
			int number = ++callNumber;
			Say("Contacting " + uri);
			Thread progress = new Thread(delegate() { CallProgress(number, uri); });
			progress.IsBackground = true;
			progress.Start();
		}

		/// <summary>
		/// The stages of a call, unless it has been ended meanwhile
		/// </summary>
		private static void CallProgress(int number, string uri)
		{
			bool reachable = Resolves(uri);
			Thread.Sleep(ringingDelay);
			lock (sync)
			{
				if (number != callNumber || callUri == null)
					return;
				if (!reachable)
				{
					callUri = null;
					Say("Could not reach destination.");
					return;
				}
				Say("Remote ringing.");
			}
			Thread.Sleep(answerDelay);
			lock (sync)
			{
				if (number != callNumber || callUri == null)
					return;
				Say("Connected.");
				Say("Audio stream established on local RTP port " + rtpPort + ".");
			}
		}

		private static void EndCall()
		{
			callUri = null;
			callNumber++;
			Say("Call ended");
		}

		/// <summary>
		/// Whether the host of a sip:user@host[:port] address resolves
		/// </summary>
		private static bool Resolves(string uri)
		{
			if (!uri.StartsWith("sip:") || uri.IndexOf('@') < 0)
				return false;
			string host = uri.Substring(uri.IndexOf('@') + 1);
			int colon = host.IndexOf(':');
			if (colon >= 0)
				host = host.Substring(0, colon);
			try
			{
				return host.Length > 0 && Dns.GetHostAddresses(host).Length > 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The word after an option ("-user name")
		/// </summary>
		private static string Option(string arguments, string name)
		{
			string[] words = arguments.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int index = Array.IndexOf(words, name);
			return (index >= 0 && index < words.Length - 1) ? words[index + 1] : "";
		}

		/// <summary>
		/// Reads the ports of the ini file; a missing file or key keeps the defaults
		/// </summary>
		private static void ReadConfig(string path)
		{
			if (Path.DirectorySeparatorChar == '/')
				path = path.Replace('\\', '/');
			// Mono's Process.Start splits the arguments as a POSIX shell does: .\linphonerc.txt arrives as .linphonerc.txt
			if (!File.Exists(path) && path.Length > 1 && path[0] == '.' && path[1] != '.' && path[1] != '/')
				path = path.Substring(1);
			if (!File.Exists(path))
				return;
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string section = "";
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				int equal = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
					section = line.Substring(1, line.Length - 2).Trim();
				else if (equal > 0)
					values[section + "/" + line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
			}
			sipPort = Port(values, "sip/sip_port", sipPort);
			rtpPort = Port(values, "rtp/audio_rtp_port", rtpPort);
		}

		private static int Port(Dictionary<string, string> values, string key, int defaultPort)
		{
			string text;
			int port;
			if (values.TryGetValue(key, out text) && int.TryParse(text, out port) && port > 0 && port < 65536)
				return port;
			return defaultPort;
		}

		private static void Say(string text)
		{
			lock (sync)
			{
				Console.Out.WriteLine(text);
				Console.Out.Flush();
			}
		}
	}
}
