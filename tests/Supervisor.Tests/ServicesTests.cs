using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.VS;
using CymeNix.Supervisor.WinUI;
using Supervisor.Tools.Audio;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// The outside services (jobs 14, 15, 16 and 19 of SCOPE.md) through the Supervisor's own code: the SMTP configuration's
	/// test mail (SpvSMTPConfiguration.TestConfiguration → FxMail → SmtpClient) to an SMTP server of the test on 127.0.0.1;
	/// the version list and an upgrade file downloaded from UpdateVersionsURL (SpvServer, WebClient), and the upgrade
	/// posted to the stand-in unit's StoreUpgrade.py; the news file downloaded from SupervisorInfoURL and parsed
	/// (SpvServer.ParseRDFFile, SpvRSSParser); SpvAudio calling and hanging up through the linphonec stand-in. The
	/// version list, upgrade and news are the files shipped for trying the program (005_SupervisorCore/Try), served by
	/// an HTTP server of the test; the server reads the shipped settings (supervisorApp.exe.config) with only the port of
	/// that HTTP server changed.
	/// </summary>
	public class ServicesTests : IClassFixture<ServicesTests.Services>
	{
		public const string UnitName = "UpgradeUnit";
		public const string Password = "unit-secret";

		public static string Root
		{
			// The repository's root, three folders above the test runner's folder.
			get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..")); }
		}

		public static string TryFolder
		{
			get { return Path.Combine(Root, "005_SupervisorCore", "Try"); }
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			// The listener only asks the system for an unused number and is stopped, so the caller
			// can bind that number itself.
			listener.Stop();
			return port;
		}

		/// <summary>
		/// The HTTP server of the test, on a free port of 127.0.0.1, serving the folder's files as
		/// python3 -m http.server serves them, and keeping the requests it was sent.
		/// </summary>
		public class FileServer : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();
			private readonly string folder;
			private readonly List<string> requests = new List<string>();
			public readonly int Port;

			public FileServer(string folder)
			{
				this.folder = folder;
				// HttpListener needs a fixed port in its prefix, so a free number is asked for
				// first. MailServer binds port 0 directly instead.
				this.Port = FreePort();
				this.listener.Prefixes.Add("http://127.0.0.1:" + this.Port + "/");
				this.listener.Start();
				Thread thread = new Thread(this.Serve);
				thread.IsBackground = true;
				thread.Start();
			}

			private void Serve()
			{
				while (this.listener.IsListening)
				{
					HttpListenerContext context;
					// Stopping the listener in Dispose makes GetContext throw, which ends this
					// thread.
					try { context = this.listener.GetContext(); }
					catch (Exception) { return; }
					// Unescaped so that names with escaped characters map to files. The log keeps
					// the unescaped path, which is what the tests look for.
					string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
					string file = Path.GetFullPath(Path.Combine(this.folder, path.TrimStart('/')));
					// Only files under the served folder get 200. Its full path plus a separator
					// must prefix the file's full path, so a request that climbs out with ".."
					// gets 404. So does the folder itself: "/" gives the folder, which has no
					// trailing separator and is no file.
					int status = file.StartsWith(this.folder + Path.DirectorySeparatorChar) && File.Exists(file) ? 200 : 404;
					lock (this.requests)
						this.requests.Add(context.Request.HttpMethod + " " + path + " " + status);
					try
					{
						context.Response.StatusCode = status;
						byte[] body = status == 200 ? File.ReadAllBytes(file) : Encoding.ASCII.GetBytes("Not found\n");
						context.Response.ContentType = "application/octet-stream";
						context.Response.ContentLength64 = body.Length;
						context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					}
					catch (Exception) { }
				}
			}

			/// <summary>"METHOD path status" of each request, one a line</summary>
			public string Requests
			{
				get { lock (this.requests) return string.Join("\n", this.requests.ToArray()); }
			}

			public void Dispose()
			{
				try { this.listener.Stop(); this.listener.Close(); } catch (Exception) { }
			}
		}

		/// <summary>
		/// An SMTP server of the test on a free port of 127.0.0.1: it takes every mail and keeps its envelope and text.
		/// </summary>
		public class MailServer : IDisposable
		{
			private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			private readonly List<string> mails = new List<string>();
			public readonly int Port;

			public MailServer()
			{
				this.listener.Start();
				this.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
				Thread thread = new Thread(this.Serve);
				thread.IsBackground = true;
				thread.Start();
			}

			private void Serve()
			{
				while (true)
				{
					TcpClient client;
					try { client = this.listener.AcceptTcpClient(); }
					catch (Exception) { return; }
					try
					{
						using (client)
						using (NetworkStream stream = client.GetStream())
						{
							// A client that stops sending makes ReadLine throw after 30 s. The
							// catch below drops that connection, and the loop accepts the next.
							stream.ReadTimeout = 30000;
							StreamReader reader = new StreamReader(stream, Encoding.ASCII);
							StreamWriter writer = new StreamWriter(stream, Encoding.ASCII);
							// SMTP replies end in CRLF. ReadLine accepts either ending on input.
							writer.NewLine = "\r\n";
							writer.AutoFlush = true;
							writer.WriteLine("220 127.0.0.1 ESMTP test server");
							StringBuilder mail = new StringBuilder();
							string line;
							while ((line = reader.ReadLine()) != null)
							{
								// The verb is the text before the first space and is matched
								// without regard to case. "MAIL FROM:<…>" gives MAIL.
								string verb = line.Split(' ')[0].ToUpperInvariant();
								if (verb == "EHLO" || verb == "HELO")
									writer.WriteLine("250 127.0.0.1");
								else if (verb == "MAIL" || verb == "RCPT")
								{
									// The envelope lines are kept as sent, so the test can look
									// for "MAIL FROM:<…>" and "RCPT TO:<…>".
									mail.Append(line + "\n");
									writer.WriteLine("250 OK");
								}
								else if (verb == "DATA")
								{
									writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
									while ((line = reader.ReadLine()) != null && line != ".")
										mail.Append((line.StartsWith("..") ? line.Substring(1) : line) + "\n");
									lock (this.mails)
										this.mails.Add(mail.ToString());
									// Cleared so that a second mail on the same connection does
									// not carry the first one's MAIL and RCPT lines.
									mail.Length = 0;
									writer.WriteLine("250 OK: queued");
								}
								else if (verb == "QUIT")
								{
									writer.WriteLine("221 Bye");
									break;
								}
								else if (verb == "RSET" || verb == "NOOP")
									writer.WriteLine("250 OK");
								else
									writer.WriteLine("502 Command not implemented");
							}
						}
					}
					catch (Exception) { }
				}
			}

			public string[] Mails
			{
				get { lock (this.mails) return this.mails.ToArray(); }
			}

			public void Dispose()
			{
				// Stopping the listener makes AcceptTcpClient throw, which ends Serve.
				this.listener.Stop();
			}
		}

		/// <summary>
		/// The HTTP server of the shipped files; the stand-in unit; a database installed by the program's loader (its VAV
		/// port set to a free one); then the Supervisor server on it, not in install mode (the mode in which it downloads
		/// the version list and the news), in a domain whose settings are the shipped supervisorApp.exe.config with the
		/// addresses of upgrades and news on the test's HTTP server, and ShowSupervisorInfo 1 (it gates the news).
		/// </summary>
		public class Services : IDisposable
		{
			public readonly FileServer Web = new FileServer(TryFolder);
			public readonly StandInUnit Unit;
			private readonly SupervisorDomain installed = new SupervisorDomain();
			private readonly string settings = Path.Combine(Path.GetTempPath(), "supervisor-services-" + Guid.NewGuid().ToString("N") + ".config");
			private readonly AppDomain domain;
			public readonly ServicesServer Server;

			public Services()
			{
				this.Unit = new StandInUnit("name=" + UnitName + " serial=VS-UPG-1 model=VS4 version=3.1.2.0 password=" + Password);
				string shipped = File.ReadAllText(Path.Combine(Root, "bin", "supervisorApp.exe.config"));
				// Both replacements need the exact text of the shipped file. If that text differs,
				// the settings keep port 8000 or ShowSupervisorInfo 0 without any error, and the
				// downloads then fail or never start.
				string config = shipped.Replace("http://127.0.0.1:8000/", "http://127.0.0.1:" + this.Web.Port + "/")
					.Replace("<add key=\"ShowSupervisorInfo\" value=\"0\" />", "<add key=\"ShowSupervisorInfo\" value=\"1\" />");
				File.WriteAllText(this.settings, config);

				// The VAV port is written while no server runs. Host.Stop comes before the
				// server's domain is created, so the server reads the new port.
				string database = this.installed.ConnectionString("Supervisor VS");
				this.installed.Host.Start(FxExecutionModes.StandAlone, true, database, null, null);
				this.installed.Host.Run(new Func<bool>(new SetVAVPort { Port = FreePort() }.Run));
				this.installed.Host.Stop();

				AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
				// The rest of the setup is copied from the test's domain, so the server's domain
				// loads assemblies from the same base. Only the settings file differs.
				setup.ConfigurationFile = this.settings;
				this.domain = AppDomain.CreateDomain("Supervisor services " + Guid.NewGuid().ToString("N"), null, setup);
				this.Server = (ServicesServer)this.domain.CreateInstanceAndUnwrap(typeof(ServicesServer).Assembly.FullName, typeof(ServicesServer).FullName,
					false, BindingFlags.Default, null, new object[] { database }, null, null);
			}

			public void Dispose()
			{
				// The server is stopped inside its domain before the domain is unloaded. The
				// database and HTTP server are released after, since the server uses them until it
				// stops.
				if (this.Server != null)
					try { this.Server.Stop(); } catch (Exception) { }
				if (this.domain != null)
					AppDomain.Unload(this.domain);
				this.installed.Dispose();
				this.Unit.Dispose();
				this.Web.Dispose();
				File.Delete(this.settings);
			}
		}

		[Serializable]
		private class SetVAVPort
		{
			public int Port;

			public bool Run()
			{
				// As SpvSession.SetSessionCommonData sets it and SpvRoot saves the settings
				((SpvServer)FxFramework.Server).VAVPort = this.Port;
				FxFramework.Framework.WriteDatabaseSettings(FxFramework.Server, null);
				return true;
			}
		}

		private readonly Services services;

		public ServicesTests(Services services)
		{
			this.services = services;
		}

		/// <summary>
		/// The shipped files for trying the program are in the formats that the code reads: the version list's length is
		/// the upgrade file's, and each news file is SupervisorInfo.xml encrypted by the framework's FxEncrypter.
		/// </summary>
		[Fact]
		public void TheShippedFilesAreTheOnesTheCodeReads()
		{
			string list = File.ReadAllText(Path.Combine(TryFolder, "upgrades", "SupervisorVersions.xml"));
			// Multiline, so ^ and $ match at each line. Group 1 is the upgrade's file name, group
			// 2 its length in bytes.
			Match upgrade = Regex.Match(list, @"^VS4;3\.1\.2\.0;3\.2\.0\.0;([^;]+);0;01/12/2026;(\d+)$", RegexOptions.Multiline);
			Assert.True(upgrade.Success, list);
			Assert.Equal(long.Parse(upgrade.Groups[2].Value), new FileInfo(Path.Combine(TryFolder, "upgrades", upgrade.Groups[1].Value)).Length);
			string source = File.ReadAllText(Path.Combine(TryFolder, "news", "SupervisorInfo.xml"));
			// The cultures "" and "en-us" give SupervisorInfo_.rdf and SupervisorInfo_en-us.rdf.
			// Each must decrypt to the same source.
			foreach (string culture in new string[] { "", "en-us" })
				using (FxEncrypter encrypter = new FxEncrypter())
					Assert.Equal(source, encrypter.Decrypt(File.ReadAllBytes(Path.Combine(TryFolder, "news", "SupervisorInfo_" + culture + ".rdf"))));
		}

		/// <summary>
		/// The server's first tick downloads the version list (UpdateVersionsURL + UpdateVersionsFileName) and parses it;
		/// the unit of the version that an upgrade starts from is told it has one; the upgrade file is downloaded as the
		/// upgrades viewer asks (SpvSession.DownloadUpgradeFile) and posted to the unit as the main window asks
		/// (SpvSession.UploadUpgradeFile → SpvServer.UploadFile → /cgi-bin/conf/StoreUpgrade.py).
		/// </summary>
		[Fact]
		public void TheVersionListIsParsedAndAnUpgradeIsPostedToTheUnit()
		{
			ServicesServer server = this.services.Server;
			string versions = UnitTests.WaitFor(server.VersionList, "VS4 ", 60);
			Assert.Equal("list 1 of 01/12/2026\n"
				+ "1: VS4 3.1.2.0 -> 3.2.0.0 vs4_3.2.0.0.zip critical False of 01/12/2026 length 500 downloaded False\n", versions);
			Assert.Contains("GET /upgrades/SupervisorVersions.xml 200", this.services.Web.Requests);

			// Connected, the unit's model and version are stored, and the list has an upgrade from that version
			Assert.Equal("", server.AddUnitAndConnect(UnitName, "127.0.0.1:" + this.services.Unit.Port, Password));
			Assert.Equal("VS4 3.1.2.0 HaveUpgrade Actualizable", UnitTests.WaitFor(() => server.UnitUpgrade(UnitName), "Actualizable", 30));

			// (the code counts the list's column line as the first, 0)
			server.DownloadUpgrade(1);
			Assert.Contains("downloaded True", UnitTests.WaitFor(server.VersionList, "downloaded True", 30));
			Assert.Contains("GET /upgrades/vs4_3.2.0.0.zip 200", this.services.Web.Requests);
			Assert.Equal(File.ReadAllBytes(Path.Combine(TryFolder, "upgrades", "vs4_3.2.0.0.zip")), server.DownloadedUpgrade("vs4_3.2.0.0.zip"));
			Assert.Equal("VS4 3.1.2.0 HaveUpgrade Actualizable", server.UnitUpgrade(UnitName));

			server.UploadUpgrade(UnitName);
			string state = UnitTests.WaitFor(this.services.Unit.State, "upgrade.last: spvupgrade_", 60);
			Assert.Matches(@"upgrade\.last: spvupgrade_3\.2\.0\.0_VS4_3\.1\.2\.0\.zip 500 bytes at [-0-9: ]+, version 3\.2\.0\.0\n", state);
			Assert.Contains("version: 3.2.0.0\n", state);
			// The driver reads the unit's information again (about once a minute): the unit is now of the version the upgrade
			// goes to, from which the list has no upgrade
			Assert.Equal("VS4 3.2.0.0 Unknown NoActualizable", UnitTests.WaitFor(() => server.UnitUpgrade(UnitName), "3.2.0.0", 120));
		}

		/// <summary>
		/// With ShowSupervisorInfo 1, the server's first tick downloads SupervisorInfoURL + SupervisorInfoFileName + "_" +
		/// the culture's name + ".rdf" (here the invariant culture's, empty: LANG=C.UTF-8), decrypts and parses it
		/// (SpvRSSParser) and stores the news (SpvNew) that the news viewers show; SpvSession.DownloadNewsFileNow reads it
		/// again and keeps them.
		/// </summary>
		[Fact]
		public void TheNewsAreDownloadedParsedAndStored()
		{
			ServicesServer server = this.services.Server;
			// The links are text inside the news file, kept at port 8000. They are compared, never
			// requested.
			string expected = "-1 key: Supervisor VS news | http://127.0.0.1:8000/news/ | News of Supervisor VS and of the VS units | error ''\n"
				+ "news-2026-12-01-firmware-3.2: Firmware 3.2.0.0 for VS4 units | http://127.0.0.1:8000/news/firmware-3.2.html"
				+ " | Release notes of firmware 3.2.0.0 | 2026-12-01 09:00 UTC | read False | filters ''\n"
				+ "news-2026-12-07-smtp: Test mail of the SMTP configuration | http://127.0.0.1:8000/news/smtp.html"
				+ " | How to try the mail | 2026-12-07 09:00 UTC | read False | filters ''\n";
			Assert.Equal(expected, UnitTests.WaitFor(server.News, "news-2026-12-07-smtp", 60));
			Assert.Contains("GET /news/SupervisorInfo_.rdf 200", this.services.Web.Requests);
			Assert.Contains("Version 3.2.0.0 of the VS4 units' firmware is in the upgrades list", server.NewsDescription("news-2026-12-01-firmware-3.2"));

			// The count is taken first so that the request of the server's first tick cannot
			// satisfy the wait below.
			int before = Regex.Matches(this.services.Web.Requests, "GET /news/SupervisorInfo_.rdf 200").Count;
			server.DownloadNewsNow();
			UnitTests.WaitFor(() => Regex.Matches(this.services.Web.Requests, "GET /news/SupervisorInfo_.rdf 200").Count > before ? "again" : "", "again", 30);
			// The download is logged before the file is parsed and stored. The pause lets the
			// second parse finish, so the check that the news are the same (none doubled, none
			// lost) sees its result.
			Thread.Sleep(2000);
			Assert.Equal(expected, server.News());
		}

		/// <summary>
		/// The SMTP configuration's Test configuration command, in a Supervisor client logged in to the server as
		/// supervisorApp's client is (its own domain, SpvClient, SpvWinUIManager): the mail reaches the SMTP server of the
		/// test, and the client shows the code's message that it was sent; to a port where nothing listens, its error.
		/// </summary>
		[Fact]
		public void TheSMTPTestMailReachesALocalSMTPServer()
		{
			using (MailServer mailServer = new MailServer())
			{
				// supervisorApp's client domain: the program's folder (SpvWinUIManager loads Supervisor.VS.WinUI.dll from it) and settings
				AppDomainSetup setup = new AppDomainSetup();
				setup.ApplicationBase = Path.Combine(Root, "bin");
				setup.ConfigurationFile = Path.Combine(Root, "bin", "supervisorApp.exe.config");
				AppDomain domain = AppDomain.CreateDomain("SupervisorClient " + Guid.NewGuid().ToString("N"), null, setup);
				try
				{
					MailClient client = (MailClient)domain.CreateInstanceFromAndUnwrap(typeof(MailClient).Assembly.Location, typeof(MailClient).FullName);
					// The second port comes from FreePort and nothing listens on it, so the second
					// Test configuration must end in the error box.
					string shown = client.SendTestMails(this.services.Server.Validator, new int[] { mailServer.Port, FreePort() });
					string[] mails = mailServer.Mails;
					Assert.Single(mails);
					Assert.Contains("MAIL FROM:<supervisor@127.0.0.1>", mails[0]);
					Assert.Contains("RCPT TO:<administrator@127.0.0.1>", mails[0]);
					Assert.Contains("\nSubject: Supervisor TEST\n", mails[0]);
					Assert.Contains("\nSupervisor TEST\n", mails[0]);
					string[] boxes = shown.Split(new string[] { "\n---\n" }, StringSplitOptions.None);
					Assert.Equal(2, boxes.Length);
					// The box's title and text, then its additional information (its label, then the exception's message)
					Assert.StartsWith(client.Translate("!strSendMailOkTitle") + "\n" + client.Translate("!strSendMailOkMessage") + "\n", boxes[0]);
					string failed = client.Translate("!strExceptionSendingMailTitle") + "\n" + client.Translate("!strExceptionSendingMail") + "\n"
						+ client.Translate("!strPropertyFxDialogBoxAdditionalInfoLabel");
					Assert.StartsWith(failed, boxes[1]);
					// Something must follow the additional-information label: the exception's
					// message.
					Assert.True(boxes[1].Trim().Length > failed.Length, "no error in: " + boxes[1]);
				}
				finally
				{
					AppDomain.Unload(domain);
				}
			}
		}

		/// <summary>
		/// SpvAudio as the live section's sound controls drive it (SpvSoundControls): it starts linphonec.exe beside the
		/// running program (Application.StartupPath: the runner's folder, where the build puts the stand-in), calls a
		/// unit's SIP address, switches the microphone, hangs up and quits.
		/// </summary>
		[Fact]
		public void SpvAudioCallsAndHangsUpThroughTheLinphonecStandIn()
		{
			Assert.True(File.Exists(Path.Combine(Application.StartupPath, "linphonec.exe")), "no linphonec.exe in " + Application.StartupPath);
			string result = null;
			Exception error = null;
			// SpvAudio's timer needs a thread that pumps messages, so the call runs on an STA
			// thread of its own. Its exception is raised again here with its full text.
			Thread thread = new Thread(() =>
			{
				try { result = AudioCall("sip:administrator@127.0.0.1:5060"); }
				catch (Exception e) { error = e; }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
				throw new Exception(error.ToString(), error);
			Assert.Equal("states: Initialize Calling Connected TerminatingCall CallEnded Closing NoInitialize\n"
				+ "Ready (SIP port 5060, audio RTP port 7078)\n"
				+ "Firewall policy: none\n"
				+ "Authentication info stored for administrator (realm vserealm).\n"
				+ "Primary contact set to sip:administrator@unknown-host\n"
				+ "Contacting sip:administrator@127.0.0.1:5060\n"
				+ "Remote ringing.\n"
				+ "Connected.\n"
				+ "Audio stream established on local RTP port 7078.\n"
				+ "Microphone off.\n"
				+ "Microphone on.\n"
				+ "Call ended\n", result.Replace("Call ended\nTerminating...\n", "Call ended\n"));
		}

		/// <summary>
		/// The live section's Call (SpvSoundControls) for a unit connected at 127.0.0.1:port, whose status gives its SIP port
		/// (5060): linphonec is told to call the unit's host at its SIP port, not at its HTTP port
		/// </summary>
		[Fact]
		public void TheLiveSectionCallsTheUnitsHostAtItsSIPPort()
		{
			Assert.Equal("sip:administrator@127.0.0.1:5060", VideoTests.InLiveClient((client, validator, port) => client.Call(validator, port)));
		}

		/// <summary>Runs a call, on this thread, which pumps the messages of SpvAudio's timer; what happened</summary>
		private static string AudioCall(string address)
		{
			List<string> states = new List<string>();
			List<string> lines = new List<string>();
			SpvAudio audio = new SpvAudio();
			audio.StateChanged += (sender, e) => { lock (states) states.Add(audio.State.ToString()); };
			audio.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
			Func<Func<bool>, int, bool> pumpUntil = LiveClient.PumpUntil;
			try
			{
				// SpvSoundControls.Call
				audio.RunAudioObject(null);
				audio.InitCall("administrator", Password, address);
				if (!pumpUntil(() => audio.State == AudioState.Connected, 20))
					return "not connected: " + audio.State + "\n" + string.Join("\n", lines.ToArray());
				// SpvSoundControls.Microphone, off and on again
				audio.DisactivateMicrophone();
				audio.ActivateMicrophone();
				// Waits for the microphone's last line before hanging up, so both lines are in the
				// output that is compared.
				pumpUntil(() => { lock (lines) return lines.Contains("Microphone on."); }, 10);
				// SpvSoundControls.HangUp
				audio.TerminateCall();
				if (!pumpUntil(() => audio.State == AudioState.CallEnded, 20))
					return "not ended: " + audio.State + "\n" + string.Join("\n", lines.ToArray());
				// The sound controls' Dispose: quit, then SpvAudio's timer waits for the program's end
				audio.StopAudioObject();
				pumpUntil(() => audio.State == AudioState.NoInitialize, 20);
			}
			finally
			{
				audio.Dispose();
			}
			lock (states)
				lock (lines)
					return "states: " + string.Join(" ", states.ToArray()) + "\n" + string.Join("\n", lines.ToArray()) + "\n";
		}
	}

	/// <summary>
	/// What runs in the Supervisor server's domain: the server started by the program's loader (stand-alone, not in
	/// install mode) on a thread of its own running a message loop, as supervisorApp runs it, and a user's session on it.
	/// </summary>
	public class ServicesServer : MarshalByRefObject
	{
		private readonly Thread thread;
		private Exception startError;
		private readonly FxValidator validator;
		private readonly SpvSession session;
		private readonly Dictionary<string, SpvSessionConnection> connections = new Dictionary<string, SpvSessionConnection>();

		public ServicesServer(string database)
		{
			// The loader must run on the thread that then runs the message loop, since
			// FxFramework.Server.Invoke hands work to that thread. startError is read only after
			// the event is set, and it is assigned before the Set.
			ManualResetEvent started = new ManualResetEvent(false);
			this.thread = new Thread(() =>
			{
				try
				{
					// The culture of the user interface as supervisorApp takes it from LANG=C.UTF-8: the invariant one
					new SpvServerLoader().LoadServer(FxExecutionModes.StandAlone, false, "", database, "tcp", null, "Supervisor VS", null, null, null, null);
					FxFramework.Framework.CloseSplashWindow();
				}
				catch (Exception e)
				{
					this.startError = e;
				}
				started.Set();
				// Without a server there is no loop to run; the constructor throws instead.
				if (this.startError == null)
					Application.Run();
			});
			this.thread.Name = "Server Thread";
			this.thread.SetApartmentState(ApartmentState.STA);
			this.thread.IsBackground = true;
			this.thread.Start();
			if (!started.WaitOne(120000))
				throw new TimeoutException("the Supervisor server did not start");
			if (this.startError != null)
				throw new InvalidOperationException("the Supervisor server did not start: " + this.startError);
			this.validator = new FxValidator();
			// Logs in as the first user of the list with an empty password. Every session call
			// below goes through this one session.
			this.session = (SpvSession)this.validator.GetSession(typeof(SpvSession), this.validator.GetUserList()[0], string.Empty, true);
		}

		/// <summary>The validator through which clients log in (supervisorApp's client domain gets it so)</summary>
		public FxValidator Validator
		{
			get { return this.validator; }
		}

		private static T OnServer<T>(Func<T> function)
		{
			// Server objects are used on the server's own thread. Every read of FxFramework state
			// in this class goes through here, except DownloadedUpgrade, which reads only a file.
			return (T)FxFramework.Server.Invoke(function);
		}

		private static VSUnit FindUnit(string name)
		{
			FxCollection units = new FxCollection(typeof(VSUnit));
			units.AddCondition("Name", FxOperator.IsEqualTo, name);
			units.GetObjects();
			return units.HaveObjects() ? (VSUnit)((FxReference)(FxDBObject)units.Objects[0]).GetFullObject() : null;
		}

		private static SpvUpdateVersionList Versions
		{
			get { return (SpvUpdateVersionList)FxFramework.Server.UpdateVersionListObj; }
		}

		/// <summary>The server's version list, as the upgrades viewer lists it</summary>
		public string VersionList()
		{
			return OnServer(() =>
			{
				SpvUpdateVersionList list = Versions;
				if (list == null)
					return "no list";
				StringBuilder text = new StringBuilder("list " + list.Version + " of " + list.CreationDate.ToString("dd/MM/yyyy") + "\n");
				foreach (SpvUpdateVersion version in list.UpdateVersionList)
					text.Append(version.Id + ": " + version.Model + " " + version.VersionFrom + " -> " + version.VersionTo + " " + version.FileName
						+ " critical " + version.IsCritical + " of " + version.CreationTime.ToString("dd/MM/yyyy") + " length " + version.FileLength
						+ " downloaded " + version.IsFileDownload + "\n");
				return text.ToString();
			});
		}

		/// <summary>The upgrade file as the server downloaded it (its folder "upgrades" beside the database)</summary>
		public byte[] DownloadedUpgrade(string fileName)
		{
			return File.ReadAllBytes(Path.Combine(FxFramework.Server.ApplicationDataPath, "upgrades", fileName));
		}

		/// <summary>The upgrades viewer's download of a version (SpvClient.DownloadUpgradeFile)</summary>
		public void DownloadUpgrade(int id)
		{
			// Find gives null when no version has that id, and that null is what the download is
			// then handed.
			SpvUpdateVersion version = OnServer(() => Versions.UpdateVersionList.Find(v => v.Id == id));
			this.session.DownloadUpgradeFile(version);
		}

		/// <summary>The main window's upgrade of a unit (SpvRoot → SpvClient.UploadUpgradeFile), at its primary address</summary>
		public void UploadUpgrade(string unitName)
		{
			this.session.UploadUpgradeFile(OnServer(() => (FxReference)(FxDBObject)FindUnit(unitName)), null);
		}

		/// <summary>The unit's model, version and upgrade state as the Supervisor stored them</summary>
		public string UnitUpgrade(string unitName)
		{
			return OnServer(() =>
			{
				VSUnit unit = FindUnit(unitName);
				// (SpvUpgradeState's Success and Canceled are other names of Unknown and HaveUpgrade)
				string[] states = { "Unknown", "DownloadUpgrade", "DownloadingUpgrade", "HaveUpgrade", "Upgrading", "Waiting" };
				// The array is indexed by the enum's value, so its order must follow
				// SpvUpgradeState. A value above 5 throws IndexOutOfRangeException.
				return unit == null ? "no unit" : unit.Model + " " + unit.UnitVersion + " " + states[(int)unit.UpgradeState] + " " + unit.StateUnitVersion;
			});
		}

		/// <summary>
		/// Adds a VS unit as its editor does and connects to it as SpvRoot.Connect does; "" once its first status is stored
		/// </summary>
		public string AddUnitAndConnect(string name, string address, string password)
		{
			FxReference unit = OnServer(() =>
			{
				VSUnit newUnit = new VSUnit();
				newUnit.Name = name;
				newUnit.RemotePassword = password;
				newUnit.ConfirmRemotePassword = password;
				StandInUnit.AddPrimaryAddress(newUnit, address);
				newUnit.Save();
				return new FxReference(newUnit.RealObjectType, newUnit.GetKeys());
			});
			SpvSessionConnection connection = this.session.Connect(unit, address, 5000, false, false);
			lock (this.connections)
				this.connections[name] = connection;
			// Polls every 200 ms for up to 30 s. A null means connected and status stored; on
			// timeout the last state text is returned instead of "".
			DateTime end = DateTime.Now.AddSeconds(30);
			string state;
			while ((state = OnServer(() =>
			{
				if (connection.State != SpvConnectionStates.Connected)
					return connection.State + (connection.ConnectionError == null ? "" : ": " + connection.ConnectionError);
				VSUnit stored = (VSUnit)unit.GetFullObject();
				// The status counts as stored only once both the serial number and the version are
				// set.
				return stored.SerialNum != null && stored.UnitVersion != null ? null : "no status stored";
			})) != null && DateTime.Now < end)
				Thread.Sleep(200);
			return state ?? "";
		}

		/// <summary>The news as the server stored them (SpvNew), the channel's first, then by identifier</summary>
		public string News()
		{
			return OnServer(() =>
			{
				FxCollection news = new FxCollection(typeof(SpvNew));
				news.GetObjects();
				// Ordinal order puts the channel's "-1 key" line before every "news-…" line
				// because '-' sorts before letters. An identifier that is null is keyed as "", and
				// two news with one identifier leave only the last.
				SortedDictionary<string, string> lines = new SortedDictionary<string, string>(StringComparer.Ordinal);
				if (news.HaveObjects())
					foreach (SpvNew item in news.Objects)
						lines[item.Identifier ?? ""] = item.Identifier == SpvNew.newsInfoKey
							? item.Identifier + ": " + item.Name + " | " + item.Link + " | " + item.Description + " | error '" + item.ErrorMsg + "'\n"
							: item.Identifier + ": " + item.Name + " | " + item.Link + " | " + item.LinkText + " | "
								+ item.NewDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm") + " UTC | read " + item.IsReaded + " | filters '" + item.Filters + "'\n";
				return string.Concat(new List<string>(lines.Values).ToArray());
			});
		}

		public string NewsDescription(string identifier)
		{
			return OnServer(() =>
			{
				FxCollection news = new FxCollection(typeof(SpvNew));
				news.AddCondition("Identifier", FxOperator.IsEqualTo, identifier);
				news.GetObjects();
				return news.HaveObjects() ? ((SpvNew)news.Objects[0]).Description : null;
			});
		}

		/// <summary>The news viewer's refresh (SpvSession.DownloadNewsFileNow)</summary>
		public void DownloadNewsNow()
		{
			this.session.DownloadNewsFileNow();
		}

		public void Stop()
		{
			// Framework is null when the server never started, and then there is nothing to stop.
			if (FxFramework.Framework != null)
				FxFramework.Server.Invoke(new MethodInvoker(() =>
				{
					FxFramework.Framework.Dispose();
					Application.ExitThread();
				}));
		}

		/// <summary>
		/// A null lease keeps this remote object alive for as long as the test holds its proxy. The
		/// default lease would drop it after some idle time.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>
	/// A Supervisor client in a domain of its own, as supervisorApp's client runs (SpvClient with SpvWinUIManager, logged
	/// in as the administrator through the server's validator), that sends the SMTP configuration's test mail.
	/// </summary>
	public class MailClient : MarshalByRefObject
	{
		private FxTranslator translator;

		public string Translate(string key)
		{
			return this.translator.GetLocalizedString(key);
		}

		/// <summary>
		/// For each port, the SMTP configuration (SpvMiscellaneousPersistent.SMTPConfiguration: the stored one or a new
		/// one) set to 127.0.0.1 and that port, then its Test configuration command; the message box that followed each
		/// (title, text, additional information), "\n---\n" between them
		/// </summary>
		public string SendTestMails(FxValidator validator, int[] ports)
		{
			string result = null;
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				try { result = this.Run(validator, ports); }
				catch (Exception e) { error = e; }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			// The thread's exception is raised on the calling thread with its full text.
			if (error != null)
				throw new Exception(error.ToString());
			return result;
		}

		private string Run(FxValidator validator, int[] ports)
		{
			List<string> boxes = new List<string>();
			using (SpvWinUIManager uiManager = new SpvWinUIManager())
			using (SpvClient client = new SpvClient(uiManager, null, "Supervisor VS", "Supervisor VS", null, false, null, true, 0))
			{
				((FxFramework)client).ExecutionMode = FxExecutionModes.StandAlone;
				this.translator = client.Translator;
				using (SpvSession session = (SpvSession)validator.GetSession(typeof(SpvSession), validator.GetUserList()[0], string.Empty, true))
				{
					client.SetSession(session);
					// The client's thread runs a message loop, as the program's does (Mono's Windows Forms timers tick in a
					// modal window's loop only then); a timer of its own sends each mail and answers the box that follows.
					ApplicationContext context = new ApplicationContext();
					System.Windows.Forms.Timer step = new System.Windows.Forms.Timer();
					// Starts at -1 so that the first increment selects ports[0].
					int index = -1;
					bool waiting = false;
					DateTime giveUp = DateTime.MaxValue;
					DateTime end = DateTime.Now.AddSeconds(150);
					step.Interval = 100;
					step.Tick += (sender, e) =>
					{
						try
						{
							if (!waiting)
							{
								// The timer works as a small state machine. When not waiting, it
								// starts the next port's mail; when waiting, it looks for the box.
								// It ends after the last port, or after 150 s in all.
								if (++index >= ports.Length || DateTime.Now > end)
								{
									step.Stop();
									context.ExitThread();
									return;
								}
								waiting = true;
								giveUp = DateTime.Now.AddSeconds(60);
								this.Configure(ports[index]).TestConfiguration();
								return;
							}
							// The box that the command shows at its end: the framework's own list of the windows it shows
							// (Mono's Application.OpenForms lists none of them here)
							List<string> seen = new List<string>();
							foreach (object window in FxFramework.Client.UiManager.WindowsList.ToArray())
							{
								IFxForm form = window as IFxForm;
								// A deferred editor's viewer holds its objects in its value
								object[] edited = form != null && form.Viewer != null ? (form.Viewer.EditedObjects ?? form.Viewer.Value as object[]) : null;
								FxDialogBox box = edited != null && edited.Length > 0 ? edited[0] as FxDialogBox : null;
								seen.Add(window.GetType().Name + " '" + ((Form)window).Text + "'" + (edited == null ? "" : " of " + string.Join(", ", Array.ConvertAll(edited, o => o == null ? "null" : o.GetType().Name))));
								// FxLoadingObjects is itself a dialog box, the one shown while
								// objects load. It is skipped so that only the command's result is
								// recorded.
								if (box != null && !(box is FxClient.FxLoadingObjects))
								{
									boxes.Add(box.Title + "\n" + box.Label + "\n" + box.AdditionalInfo);
									// Closing the box ends the modal loop that TestConfiguration
									// is in, so the next tick can start the next port.
									form.Close(DialogResult.OK);
									waiting = false;
									return;
								}
							}
							// After 60 s without a box, the windows seen are recorded in place of
							// the box and all forms are closed, so the next port can still run.
							if (DateTime.Now > giveUp)
							{
								boxes.Add("no message box after 60 s; windows: " + string.Join(", ", seen.ToArray()));
								foreach (object window in FxFramework.Client.UiManager.WindowsList.ToArray())
									if (window is Form)
										((Form)window).Close();
								waiting = false;
							}
						}
						catch (Exception error)
						{
							boxes.Add(error.ToString());
							waiting = false;
						}
					};
					step.Start();
					// Blocks until the timer calls context.ExitThread.
					Application.Run(context);
					step.Dispose();
				}
			}
			return string.Join("\n---\n", boxes.ToArray());
		}

		/// <summary>
		/// The SMTP configuration as SpvMiscellaneousPersistent.SMTPConfiguration opens it (the stored one, or a new one),
		/// with what the user types in its window, saved
		/// </summary>
		private SpvSMTPConfiguration Configure(int port)
		{
			SpvSMTPConfiguration config;
			FxCollection collection = new FxCollection(typeof(SpvSMTPConfiguration));
			collection.GetObjects();
			// A stored configuration is edited through its edit clone and saved, as its window
			// does. Only the first stored one is used.
			if (collection.HaveObjects())
				config = (SpvSMTPConfiguration)((SpvSMTPConfiguration)collection.Objects[0]).GetEditClone();
			else
			{
				config = new SpvSMTPConfiguration();
				config.Name = "SMTP client";
				config.Description = "SMTP client configuration";
			}
			config.SMTPServer = "127.0.0.1";
			config.SMTPServerPort = port;
			config.MailFrom = "supervisor@127.0.0.1";
			config.MailTo = "administrator@127.0.0.1";
			// AUTH is not among the commands MailServer accepts, so user and password are left
			// empty. SSL stays off for the same reason: no STARTTLS.
			config.User = "";
			config.Password = "";
			config.EnableSSLEncrypt = false;
			config.Save();
			return config;
		}

		/// <summary>
		/// A null lease, for the same reason as the server's: the proxy stays usable across the
		/// long waits of the test.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
