/*
 * Tests the VS driver inside a SupervisorDomain host. Serializable job objects (Replies, Login)
 * are passed to Host.Run and run there: they store a VSUnit, build a VSConnection for it and feed
 * hand-written XML replies to the connection's non-public parsers through reflection, then write
 * what was stored or returned as text for comparison. The login test runs VSSessionID against a
 * local StandInUnit HTTP server and uses the returned id as a cookie from the test's own domain. A
 * separate AppDomain rooted at the program's bin folder loads the WinUI manager by type name and
 * lists the content viewers it registers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.RecordedVideo;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.VS;
using Xunit;

namespace Supervisor.Tests
{
	/// <summary>
	/// The VS driver (006) through its own code: VSConnection turning the unit's XML replies (documents written here
	/// in the unit's format, notes/vs-unit.md) into the Supervisor's objects, the login of VSSessionID against the
	/// stand-in unit, and the viewers that SpvWinUIManager and VSWinUIManager register.
	/// </summary>
	public class DriverTests : IClassFixture<DriverTests.Installed>
	{
		/// <summary>
		/// A database installed by the program's loader, with the unit "Gate" whose first status gave it cameras 1 to 3.
		/// </summary>
		public class Installed : IDisposable
		{
			public readonly SupervisorDomain Domain = new SupervisorDomain();
			/// <summary>
			/// Holds the text that the priming Status run returned for "Gate".
			/// </summary>
			public readonly string Error;

			public Installed()
			{
				this.Domain.Host.Start(FxExecutionModes.StandAlone, true, this.Domain.ConnectionString("Supervisor VS"), null, null);
				// Priming: Status parses a server reply for Gate with cameras 1 to 3. This stores
				// the unit and cameras that the recorded-video, preset and sequence tests later
				// refer to by IdInUnit.
				this.Error = this.Domain.Host.Run(new Func<string>(new Replies { Unit = "Gate", Xml = Server("Gate", Cameras(1, 2, 3)) }.Status));
			}

			public void Dispose()
			{
				this.Domain.Dispose();
			}
		}

		private readonly Installed installed;

		public DriverTests(Installed installed)
		{
			this.installed = installed;
			// Every test checks the priming first, so a failed setup shows here rather than as an
			// unrelated mismatch later.
			Assert.StartsWith("unit Gate", installed.Error);
		}

		/// <summary>A camera of a &lt;server&gt; reply: dome 4 for camera 2</summary>
		private static string Cameras(params int[] ids)
		{
			// The items count equals the number of ids given. Only camera 2 gets dome_id 4 and
			// only camera 3 records on alarm; the expectations read these back as dome 4 against
			// -1 and state 4 against 1.
			StringBuilder text = new StringBuilder("<cameras items=\"" + ids.Length + "\">");
			foreach (int id in ids)
				text.Append("<camera id=\"" + id + "\"><cameraname>Camera " + id + "</cameraname><deleteafter>30</deleteafter><dome_id>"
					+ (id == 2 ? "4" : "none") + "</dome_id><livevideo>yes</livevideo><rec_period>0</rec_period><rec_type>"
					+ (id == 3 ? "alarm" : "continuum") + "</rec_type><state>recording</state><type>PAL</type></camera>");
			return text.Append("</cameras>").ToString();
		}

		/// <summary>info/video_server as the unit writes it</summary>
		private static string Server(string name, string cameras)
		{
			// The date fields carry the current local time, one component per element, and the
			// name goes into unit_name, where a name other than the stored unit's makes the status
			// test expect nothing new to be stored.
			DateTime now = DateTime.Now;
			return "<?xml version=\"1.0\"?><server>"
				+ "<unit_info><unit_name>" + name + "</unit_name><address>Main street</address><city>Lleida</city><model>VS4</model>"
				+ "<serial>VS-1</serial><zip>25001</zip><state>ES</state><region>Cat</region><time_offset>-1</time_offset></unit_info>"
				+ "<date_info><date_day>" + now.Day + "</date_day><date_month>" + now.Month + "</date_month><date_year>" + now.Year
				+ "</date_year><date_hour>" + now.Hour + "</date_hour><date_min>" + now.Minute + "</date_min><date_sec>" + now.Second
				+ "</date_sec><is_working_period>1</is_working_period></date_info>"
				+ "<settings><num_cameras>4</num_cameras><num_hw_inputs>1</num_hw_inputs><num_outputs>1</num_outputs><num_vmd_inputs>0</num_vmd_inputs>"
				+ "<http_port>80</http_port><rtsp_port>8554</rtsp_port><hd_installed>1</hd_installed><customization>-</customization>"
				+ "<dome_protocol>pelco</dome_protocol><live_video_quality>medium</live_video_quality><rec_video_quality>high</rec_video_quality></settings>"
				+ "<hd_storage><disk_full>0</disk_full><total_space>465</total_space><free_space_percent_before_erase>37</free_space_percent_before_erase>"
				+ "<hd_state>DISK_STATE_OK</hd_state><is_hd_detect>1</is_hd_detect><custody_key_state>off</custody_key_state></hd_storage>"
				+ cameras
				+ "<io><inputs items=\"1\"><input id=\"1\"><inputname>Door</inputname><value>0</value><activeif>1</activeif></input></inputs>"
				+ "<outputs items=\"1\"><output id=\"1\"><outputname>Siren</outputname><value>1</value><function>usercontrolled</function></output></outputs></io>"
				+ "</server>";
		}

		/// <summary>What runs in the Supervisor's domain: a VSConnection of a stored unit handed a reply of the unit</summary>
		[Serializable]
		public class Replies
		{
			/// <summary>
			/// Unit is the unit's name and the key into connections; Xml is the reply handed to the
			/// parser.
			/// </summary>
			public string Unit;
			public string Xml;

			/// <summary>
			/// Static, so later Replies objects for the same name reuse the unit saved the first
			/// time instead of saving a second VSUnit with that name; the lock serializes creating
			/// and reading entries.
			/// </summary>
			private static readonly Dictionary<string, VSConnection> connections = new Dictionary<string, VSConnection>();

			/// <summary>The unit as its editor stores it, and the connection that SpvSession.Connect makes for it (not connected)</summary>
			private VSConnection Connection()
			{
				lock (connections)
				{
					VSConnection connection;
					// The first use of a name saves a new VSUnit and its connection, and later
					// uses reuse both; that is how the second Yard status can drop camera 3, which
					// the first one stored.
					if (!connections.TryGetValue(this.Unit, out connection))
					{
						VSUnit unit = new VSUnit();
						unit.Name = this.Unit;
						unit.RemotePassword = "secret";
						unit.ConfirmRemotePassword = "secret";
						StandInUnit.AddPrimaryAddress(unit, "127.0.0.1:1");
						unit.Save();
						// The connection is built on a reference made from the saved unit's type
						// and keys, so its parsers update that database row; only the parsers are
						// ever called on it.
						connection = new VSConnection(new FxReference(unit.RealObjectType, unit.GetKeys()), "127.0.0.1:1", 5000, false, false, false);
						connections[this.Unit] = connection;
					}
					return connection;
				}
			}

			/// <summary>Calls the connection's parser of a reply (internal: what its End* methods call with the page read)</summary>
			private object Parse(string method, params object[] arguments)
			{
				try
				{
					// Finds the non-public instance method by name. If no method has that name,
					// GetMethod returns null and Invoke fails with a NullReferenceException rather
					// than a TargetInvocationException.
					return typeof(VSConnection).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this.Connection(), arguments);
				}
				catch (TargetInvocationException e)
				{
					// Unwraps the reflection wrapper so a failure shows the parser's own
					// exception, prefixed with the method's name.
					throw new InvalidOperationException(method + ": " + e.InnerException, e.InnerException);
				}
			}

			private static string Camera(FxReference camera)
			{
				// Prints a camera by its IdInUnit, the number the unit uses, and prints none for a
				// null reference.
				return camera == null ? "none" : ((SpvCamera)camera.GetFullObject()).IdInUnit.ToString();
			}

			/// <summary>info/video_server: the unit and its devices as stored</summary>
			public string Status()
			{
				// Parsing writes the reply to the database. The unit is then read back by Id
				// through a new collection, so the text shows what was saved.
				this.Parse("DeserializeVSInfoAndUpdate", this.Xml);
				FxCollection units = new FxCollection(typeof(VSUnit));
				units.AddCondition("Id", FxOperator.Equal, ((FxDBObject)this.Connection().Unit.GetFullObject()).Id);
				units.GetObjects();
				VSUnit unit = (VSUnit)((FxReference)(FxDBObject)units.Objects[0]).GetFullObject();
				StringBuilder text = new StringBuilder("unit " + unit.Name + " " + unit.SerialNum + " " + unit.City + " dome protocol " + unit.DomeProtocol + "\n");
				FxCollection cameras = new FxCollection(typeof(VSCamera));
				cameras.AddCondition("Unit", FxOperator.Equal, unit);
				cameras.GetFullObjects();
				// Keyed by IdInUnit so lines come out in camera order whatever order the query
				// returns; HaveObjects covers a unit with no cameras.
				SortedDictionary<int, string> lines = new SortedDictionary<int, string>();
				if (cameras.HaveObjects())
					foreach (VSCamera camera in cameras.Objects)
						lines[camera.IdInUnit] = "camera " + camera.IdInUnit + " " + camera.Name + " state " + camera.State + " dome " + camera.DomeId + "\n";
				foreach (string line in lines.Values)
					text.Append(line);
				return text.ToString();
			}

			/// <summary>info/rec_endpoints</summary>
			public string EndPoints()
			{
				SpvRecordedVideoEndPoints points = (SpvRecordedVideoEndPoints)this.Parse("DeserializeVSEndPoints", this.Xml);
				return "first " + points.FirstVideoDate.ToString("yyyy-MM-dd HH:mm") + " " + points.FirstVideoType + " camera " + Camera(points.FirstVideoCamera)
					+ ", last " + points.LastVideoDate.ToString("yyyy-MM-dd HH:mm") + " " + points.LastVideoType + " camera " + Camera(points.LastVideoCamera);
			}

			/// <summary>info/day_list: the days with video (1-based)</summary>
			public string DayList()
			{
				SpvRecordedVideoMonthData month = (SpvRecordedVideoMonthData)this.Parse("DeserializeVSDayList", this.Xml);
				List<string> days = new List<string>();
				// Index i stands for day i + 1. In the test, the 29-character days string gives 29
				// flags, with 1s at days 2, 3, 28 and 29.
				for (int i = 0; i < month.DayMonthList.Length; i++)
					if (month.DayMonthList[i])
						days.Add((i + 1).ToString());
				return month.DayMonthList.Length + " days, video on " + string.Join(",", days.ToArray());
			}

			/// <summary>info/interval_list: per camera, its vmd flag and the runs of minutes of one kind</summary>
			public string IntervalList()
			{
				SpvRecordedVideoDayData day = (SpvRecordedVideoDayData)this.Parse("DeserializeVSIntervalList", this.Xml);
				StringBuilder text = new StringBuilder();
				for (int row = 0; row < day.CameraId.Length; row++)
				{
					text.Append("camera " + Camera(day.CameraId[row]) + " vmd " + day.HaveVmdData[row] + ":");
					// The minutes per row come from the array's second dimension; the test's 24
					// items of 60 give 1440.
					int minutes = day.DayVideoData.GetLength(1);
					// Run-length walk: end moves on while a minute's value equals the value at
					// start, so each range covers one unchanged combination of flags, with end
					// exclusive. Runs of None are skipped. In the test, minutes 600 to 629 give
					// 10:00-10:30 continuous, and 630 to 634 give 10:30-10:35 eventcontinuous.
					for (int start = 0; start < minutes; )
					{
						int end = start;
						while (end < minutes && day.DayVideoData[row, end] == day.DayVideoData[row, start])
							end++;
						// A run that reaches the last minute has end 1440, which prints as 24:00
						// (23:58-24:00 in the test).
						if (day.DayVideoData[row, start] != SpvRecordedVideoType.None)
							text.Append(" " + (start / 60).ToString("00") + ":" + (start % 60).ToString("00") + "-" + (end / 60).ToString("00") + ":" + (end % 60).ToString("00")
								+ " " + Kinds(day.DayVideoData[row, start]));
						start = end;
					}
					text.Append("\n");
				}
				return text.ToString();
			}

			private static string Kinds(SpvRecordedVideoType type)
			{
				// The value is a flag combination. The kinds are appended with no separator in the
				// fixed order alarm, event, continuous, so event plus continuous prints as
				// eventcontinuous.
				return ((type & SpvRecordedVideoType.Alarm) != 0 ? "alarm" : "") + ((type & SpvRecordedVideoType.Event) != 0 ? "event" : "")
					+ ((type & SpvRecordedVideoType.Continuous) != 0 ? "continuous" : "");
			}

			/// <summary>info/dome_actions: the actions that the dome panel enables</summary>
			public string DomeActionsOf()
			{
				SpvDomeInfo dome = (SpvDomeInfo)this.Parse("DeserializeVSDomeInfo", this.Xml);
				List<string> names = new List<string>();
				// The fixed list sets the output order. An action counts only when all of its bits
				// are set in DomeActions.
				foreach (string name in new string[] { "SavePreset", "GoPreset", "SetTour", "Reset", "AuxiliaryFunction1", "AuxiliaryFunction2",
					"ZoomIn", "ZoomOut", "IrisOpen", "IrisClose", "IrisAuto", "FocusNear", "FocusFar", "FocusAuto" })
				{
					// Enum.Parse throws if a listed name is not a DomeActions member.
					DomeActions action = (DomeActions)Enum.Parse(typeof(DomeActions), name);
					if ((dome.DomeActions & action) == action)
						names.Add(name);
				}
				// SpecialName1 and SpecialFunction2 hold the text of the reply's special1 and
				// function2, which are Preset and Wiper in the test.
				return string.Join(" ", names.ToArray()) + "; preset button " + dome.SpecialName1 + ", function 2 " + dome.SpecialFunction2;
			}

			/// <summary>info/presets: per camera its five preset names</summary>
			public string Presets()
			{
				StringBuilder text = new StringBuilder();
				// The parser returns an ArrayList of SpvPresetsNames, one for each camera in the
				// reply. Names are joined with |, so empty places show as adjacent bars: presets 1
				// and 5 give Door||||Gate.
				foreach (SpvPresetsNames presets in (ArrayList)this.Parse("DeserializeVSPresetsNames", this.Xml))
					text.Append("camera " + Camera(presets.Camera) + ": " + string.Join("|", presets.Names) + "\n");
				return text.ToString();
			}

			/// <summary>info/get_sequence_range, with camera 2 of the unit being downloaded (SpvDownloadCamera, as the download section stores it)</summary>
			public string Sequences()
			{
				VSConnection connection = this.Connection();
				FxCollection cameras = new FxCollection(typeof(VSCamera));
				cameras.AddCondition("Unit", FxOperator.Equal, connection.Unit);
				cameras.GetObjects();
				SpvDownloadCamera download = new SpvDownloadCamera();
				download.Unit = connection.Unit;
				// Takes the stored camera with IdInUnit 2, which the priming status created.
				// Without that camera the cast of a missing result fails.
				download.Camera = (FxReference)(FxDBObject)cameras.SearchObject("IdInUnit", FxOperator.Equal, 2);
				// Saved before parsing, since the parser keeps only the sequences of cameras being
				// downloaded; the finally deletes it so later runs for this unit start without it.
				download.Save();
				try
				{
					StringBuilder text = new StringBuilder();
					foreach (SpvRecordedFilesInfo file in (List<SpvRecordedFilesInfo>)this.Parse("DeserializeVSSequencesList", this.Xml))
						text.Append("camera " + file.Camera + " " + file.FileName + " " + file.StartTime.ToString("yyyy-MM-dd HH:mm:ss") + " to " + file.EndTime.ToString("HH:mm:ss") + "\n");
					return text.ToString();
				}
				finally
				{
					download.Delete();
				}
			}
		}

		/// <summary>
		/// Sends a new Replies carrying the unit name and reply. The lambda chooses which of its
		/// methods runs in the host and produces the text returned.
		/// </summary>
		private string Run(string unit, string xml, Func<Replies, Func<string>> method)
		{
			return this.installed.Domain.Host.Run(method(new Replies { Unit = unit, Xml = xml }));
		}

		[Fact]
		public void TheServerStatusStoresTheUnitsCamerasAndDropsTheOnesItNoLongerHas()
		{
			Assert.Equal("unit Yard VS-1 Lleida dome protocol pelco\n"
				+ "camera 1 Camera 1 state 1 dome -1\n"
				+ "camera 2 Camera 2 state 1 dome 4\n"
				+ "camera 3 Camera 3 state 4 dome -1\n",
				this.Run("Yard", Server("Yard", Cameras(1, 2, 3)), r => r.Status));
			// The second reply lists only cameras 1 and 2, so camera 3 from the first must be
			// gone. The third, under another name and with a different city, must leave the city
			// and both cameras unchanged.
			Assert.Equal("unit Yard VS-1 Lleida dome protocol pelco\n"
				+ "camera 1 Camera 1 state 1 dome -1\n"
				+ "camera 2 Camera 2 state 1 dome 4\n",
				this.Run("Yard", Server("Yard", Cameras(1, 2)), r => r.Status));
			// A unit that answers under another name is not taken for the stored one: nothing of it is stored
			Assert.Equal("unit Yard VS-1 Lleida dome protocol pelco\n"
				+ "camera 1 Camera 1 state 1 dome -1\n"
				+ "camera 2 Camera 2 state 1 dome 4\n",
				this.Run("Yard", Server("Other", Cameras(1, 2, 3)).Replace("Lleida", "Reus"), r => r.Status));
		}

		[Fact]
		public void RecordedVideoRepliesBecomeEndPointsMonthAndDayData()
		{
			// Hour 24 is the unit's midnight
			Assert.Equal("first 2024-02-28 00:15 continuum camera 3, last 2024-03-02 17:40 alarm camera 1", this.Run("Gate",
				"<rec_endpoints_info><first_video_camera>3</first_video_camera><last_video_camera>1</last_video_camera>"
				+ "<rec_video_date point=\"first\"><day>28</day><hour>24</hour><minute>15</minute><month>2</month><year>2024</year><type>continuum</type></rec_video_date>"
				+ "<rec_video_date point=\"last\"><day>2</day><hour>17</hour><minute>40</minute><month>3</month><year>2024</year><type>alarm</type></rec_video_date>"
				+ "</rec_endpoints_info>", r => r.EndPoints));

			// The days string has one character per day, and its length, 29, becomes the number of
			// days.
			Assert.Equal("29 days, video on 2,3,28,29", this.Run("Gate",
				"<rec_day_list><days>01100000000000000000000000011</days><month>2</month><year>2024</year></rec_day_list>", r => r.DayList));

			// 24 items of 60 minutes each; a minute's kinds are those whose list has a 1 there
			string[] none = new string[24], alarm = new string[24], events = new string[24], timelaps = new string[24];
			for (int h = 0; h < 24; h++)
				none[h] = alarm[h] = events[h] = timelaps[h] = new string('0', 60);
			// Hour 10 of the timelaps list is all 1s, so camera 2 records continuously from 10:00
			// to 11:00. The events item overlaps its minutes 30 to 34.
			timelaps[10] = new string('1', 60);
			events[10] = new string('0', 30) + new string('1', 5) + new string('0', 25);
			// The last two minutes of hour 23 are alarm, the run that ends at 24:00.
			alarm[23] = new string('0', 58) + "11";
			// Wraps the 24 items in an element with items="24", one such list for each kind in
			// each rec_info.
			Func<string, string[], string> list = (name, items) => "<" + name + " items=\"24\"><item>" + string.Join("</item><item>", items) + "</item></" + name + ">";
			// Camera 3 has no 1 in any list, so its line has no ranges after the vmd flag; rows
			// follow the order of the rec_info elements.
			Assert.Equal("camera 2 vmd 1: 10:00-10:30 continuous 10:30-10:35 eventcontinuous 10:35-11:00 continuous 23:58-24:00 alarm\n"
				+ "camera 3 vmd 0:\n",
				this.Run("Gate", "<rec_interval_list><day>2</day><month>3</month><year>2024</year><cameras_rec_info items=\"2\">"
				+ "<rec_info><camera>2</camera><vmd>1</vmd>" + list("rec_alarm", alarm) + list("rec_event", events) + list("rec_timelaps", timelaps) + "</rec_info>"
				+ "<rec_info><camera>3</camera><vmd>0</vmd>" + list("rec_alarm", none) + list("rec_event", none) + list("rec_timelaps", none) + "</rec_info>"
				+ "</cameras_rec_info></rec_interval_list>", r => r.IntervalList));
		}

		[Fact]
		public void DomeActionsPresetsAndSequencesFollowTheUnitsReplies()
		{
			// "false" disables an action; a missing one stays enabled
			Assert.Equal("SavePreset GoPreset AuxiliaryFunction2 ZoomIn ZoomOut IrisClose; preset button Preset, function 2 Wiper", this.Run("Gate",
				"<dome><name>pelco</name><special1>Preset</special1><special2>false</special2><special3>false</special3><special4>false</special4>"
				+ "<special5>false</special5><special6>false</special6><function1>false</function1><function2>Wiper</function2><function3>false</function3>"
				+ "<function4>false</function4><function5>false</function5><function6>false</function6><zoom_in>true</zoom_in>"
				+ "<iris_open>false</iris_open><iris_close>true</iris_close><iris_auto>false</iris_auto>"
				+ "<focus_near>false</focus_near><focus_far>false</focus_far><focus_auto>false</focus_auto></dome>", r => r.DomeActionsOf));

			// Each name in the place of its id (1 to 5)
			Assert.Equal("camera 2: Door||||Gate\n", this.Run("Gate",
				"<presets_info><cameras items=\"1\"><camera id=\"2\"><presets items=\"2\"><preset id=\"5\"><name>Gate</name></preset>"
				+ "<preset id=\"1\"><name>Door</name></preset></presets></camera></cameras></presets_info>", r => r.Presets));

			// Only the sequences of the cameras being downloaded, with their dates
			Assert.Equal("camera 2 c2_20240302101000_1000.vsq 2024-03-02 10:10:00 to 10:11:00\n", this.Run("Gate",
				"<sequences_info items=\"2\" from=\"1709374200\" to=\"1709374500\">"
				+ "<sequence id=\"1\" camera=\"1\" from=\"2024/03/02 - 10:10:00\" to=\"2024/03/02 - 10:11:00\">c1_20240302101000_1000.vsq</sequence>"
				+ "<sequence id=\"2\" camera=\"2\" from=\"2024/03/02 - 10:10:00\" to=\"2024/03/02 - 10:11:00\">c2_20240302101000_1000.vsq</sequence>"
				+ "</sequences_info>", r => r.Sequences));
		}

		/// <summary>VSSessionID's login run in the Supervisor's domain, whose framework thread is the test's: pumped here</summary>
		[Serializable]
		public class Login
		{
			public string Server;
			public string Password;

			public string Run()
			{
				VSSessionID login = new VSSessionID();
				IAsyncResult result = login.BeginGet(this.Server, "administrator", this.Password, null, null);
				// Polls every 20 ms, calling DoEvents so the completion can be delivered. After 20
				// seconds it gives up and returns "not completed".
				DateTime end = DateTime.Now.AddSeconds(20);
				while (!result.IsCompleted && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
				if (!result.IsCompleted)
					return "not completed";
				try
				{
					// EndGet rethrows a failed login. Only the exception's type name is returned,
					// and the test checks it by prefix.
					login.EndGet(result);
				}
				catch (Exception e)
				{
					return "refused: " + e.GetType().Name;
				}
				return login.GetSessionID();
			}

			/// <summary>The challenge reply that the login sends (VSSessionID.GetUserKey)</summary>
			public string Reply()
			{
				// Calls the private GetUserKey with the password and a fixed challenge, on a new
				// VSSessionID that has never logged in.
				return (string)typeof(VSSessionID).GetMethod("GetUserKey", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(new VSSessionID(), new object[] { this.Password, "3f9c2a" });
			}
		}

		/// <summary>
		/// BitConverter gives dash-separated upper-case pairs; the dashes are removed and the
		/// result lowered, giving plain lowercase hex of the SHA-1 of the ASCII bytes.
		/// </summary>
		private static string Sha1Hex(string text)
		{
			using (SHA1 sha1 = SHA1.Create())
				return BitConverter.ToString(sha1.ComputeHash(Encoding.ASCII.GetBytes(text))).Replace("-", "").ToLowerInvariant();
		}

		[Fact]
		public void TheLoginAnswersTheChallengeAndItsIdOpensASession()
		{
			// The expected reply is computed independently: SHA-1 hex of the challenge followed by
			// the SHA-1 hex of the password.
			Assert.Equal(Sha1Hex("3f9c2a" + Sha1Hex("s3cret")), this.installed.Domain.Host.Run(new Func<string>(new Login { Password = "s3cret" }.Reply)));

			// The unit is started with a password setting and listens on its own local port; it is
			// disposed at the end of the block.
			using (StandInUnit unit = new StandInUnit("password=s3cret"))
			{
				string server = "127.0.0.1:" + unit.Port;
				string session = this.installed.Domain.Host.Run(new Func<string>(new Login { Server = server, Password = "s3cret" }.Run));
				// A session id is one token with no spaces, so "not completed" or "refused: ..."
				// fails this pattern.
				Assert.Matches("^[^ ]+$", session);
				// The id is the session's cookie: the unit answers the driver's requests with it
				using (WebClient client = new WebClient())
				{
					// The request goes out from the test's own domain, not the Supervisor's, so
					// only the cookie links it to the login.
					client.Headers.Add(HttpRequestHeader.Cookie, "session=" + session);
					Assert.Contains("<rec_endpoints_info>", client.DownloadString("http://" + server + "/webservices/info/rec_endpoints"));
				}
				// With a wrong password EndGet throws, and Run reports that as refused.
				Assert.StartsWith("refused", this.installed.Domain.Host.Run(new Func<string>(new Login { Server = server, Password = "wrong" }.Run)));
			}
		}

		/// <summary>
		/// Runs in a domain whose folder is the program's (bin/, with supervisorApp.exe.config and its UseVS switch), as
		/// supervisorApp runs: SpvClientLoader creates the interface manager with Activator.
		/// </summary>
		public class ProgramFolder : MarshalByRefObject
		{
			public string Viewers()
			{
				// throwOnError is true, so a Supervisor.WinUI assembly that cannot be loaded from
				// bin fails here with the loader's error.
				Type managerType = Type.GetType("CymeNix.Supervisor.WinUI.SpvWinUIManager, Supervisor.WinUI", true);
				using (CymeNix.Framework.WinUI.FxWinUIManager manager = (CymeNix.Framework.WinUI.FxWinUIManager)Activator.CreateInstance(managerType))
				{
					List<string> viewers = new List<string>();
					foreach (string content in new string[] {
						"CymeNix.Supervisor.VS.VSLiveVideoStream, Supervisor.VS.Core",
						"CymeNix.Supervisor.Monitors.SpvQuadLayoutWrapper, Supervisor.Core",
						"CymeNix.Supervisor.VS.VSUnitInfo, Supervisor.VS.Core",
						"CymeNix.Supervisor.UI.SpvAnomalyList, Supervisor.Core" })
					{
						// throwOnError is false here, so a content type that cannot be loaded
						// becomes a "no type" line, and the comparison shows which one.
						Type type = Type.GetType(content, false);
						// Both the View and the Edit style are asked for; the expected text has
						// the same viewer for both styles of each content.
						viewers.Add(type == null ? "no type " + content
							: type.Name + " " + manager.GetContentViewerType(CymeNix.Framework.UI.FxViewerStyle.View, type, false).Name
								+ " " + manager.GetContentViewerType(CymeNix.Framework.UI.FxViewerStyle.Edit, type, false).Name);
					}
					return string.Join("\n", viewers.ToArray());
				}
			}
		}

		[Fact]
		public void TheWinUIManagersRegisterTheSupervisorsAndTheVSViewers()
		{
			// bin lies three folders above the test's base directory. The new domain takes it as
			// its base and uses the program's config file, so type lookups and settings resolve as
			// they do in the program.
			string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = bin;
			setup.ConfigurationFile = Path.Combine(bin, "supervisorApp.exe.config");
			AppDomain domain = AppDomain.CreateDomain("Program folder", null, setup);
			try
			{
				// ProgramFolder derives from MarshalByRefObject, so the test holds a proxy and
				// Viewers runs inside the new domain, loading this test assembly from its path.
				ProgramFolder folder = (ProgramFolder)domain.CreateInstanceFromAndUnwrap(typeof(ProgramFolder).Assembly.Location, typeof(ProgramFolder).FullName);
				Assert.Equal("VSLiveVideoStream SpvVideoStreamContentViewer SpvVideoStreamContentViewer\n"
					+ "SpvQuadLayoutWrapper SpvQuadLayoutContentViewer SpvQuadLayoutContentViewer\n"
					+ "VSUnitInfo VSUnitInfoContentViewer VSUnitInfoContentViewer\n"
					+ "SpvAnomalyList VSAnomalyListContentViewer VSAnomalyListContentViewer", folder.Viewers());
			}
			finally
			{
				// Unloading in finally releases what the domain loaded from bin even when the
				// assertion fails.
				AppDomain.Unload(domain);
			}
		}
	}
}
