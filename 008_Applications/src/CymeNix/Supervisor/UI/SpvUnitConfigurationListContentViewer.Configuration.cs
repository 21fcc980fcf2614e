/*
 * Loads a unit's saved configuration, either the most recent or the previous one, and shows it
 * through the viewer's wrapper field. CreateConfigurationWrapper picks the file and dates,
 * deserializes the file with XmlSerializer into SpvConfigurationXml, and passes it to
 * FillConfiguration. FillConfiguration copies each XML section into a flat SpvConfiguration. Every
 * section has its own null check, so a missing section just leaves those fields at their defaults.
 * Per-camera, per-VMD-instance, per-shift and per-input data become parallel string arrays indexed
 * by XML order. Small helpers join XML lists into comma-separated strings and find presets,
 * triggering inputs and sensors by camera id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Xml;

namespace CymeNix.Supervisor.UI
{
	public partial class SpvUnitConfigurationListContentViewer
	{
		#region Creación del visor de la configuración
		/// <summary>
		/// Crea el envoltorio (wrapper) con la configuración guardada de la unidad: la más reciente o la anterior.
		/// Lee el fichero de configuración de la unidad (formato unit_configuration) y rellena un SpvConfiguration.
		/// </summary>
		/// <param name="singleUnit">Unidad</param>
		/// <param name="recentConfiguration">true para la configuración más reciente, false para la anterior</param>
		private void CreateConfigurationWrapper(SpvSingleUnit singleUnit, bool recentConfiguration)
		{
			// The same flag also picks the two dates at 269-270, so the file and its dates always
			// come from the same configuration, recent or old.
			FxFile file = recentConfiguration ? singleUnit.RecentConfigurationFile : singleUnit.OldConfigurationFile;

			SpvConfigurationXml xml = null;
			// With no file, an empty name or a file not on disk, xml stays null and the
			// configuration holds only the two dates. A malformed file makes Deserialize throw,
			// and nothing here catches it.
			if (file != null && !string.IsNullOrEmpty(file.FileName) && File.Exists(file.FileName))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(SpvConfigurationXml));
				// The using block closes the reader even when Deserialize throws.
				using (StreamReader reader = new StreamReader(file.FileName))
				{
					xml = (SpvConfigurationXml)serializer.Deserialize(reader);
				}
			}

			SpvConfiguration configuration = new SpvConfiguration();
			configuration.RecordingDateTime = recentConfiguration ? singleUnit.RecentConfiguration : singleUnit.OldConfiguration;
			configuration.UploadDateTime = recentConfiguration ? singleUnit.UploadRecentConfiguration : singleUnit.UploadOldConfiguration;

			if (xml != null)
			{
				FillConfiguration(configuration, xml);
			}

			// Each call builds a new wrapper and replaces the previous one.
			this.wrapper = new SpvConfigurationWrapper();
			this.wrapper.Configuration = configuration;
		}

		/// <summary>
		/// Rellena la configuración con los datos del XML de configuración de la unidad.
		/// </summary>
		private static void FillConfiguration(SpvConfiguration configuration, SpvConfigurationXml xml)
		{
			// Datos generales de la unidad
			if (xml.unit != null)
			{
				// If the unit section is absent, none of the general, mail, advanced network or
				// dome fields below are set.
				SpvConfUnit unit = xml.unit;
				configuration.UnitName = unit.unit_name;
				configuration.Address = unit.address;
				configuration.City = unit.city;
				configuration.PostalCode = unit.zip;
				configuration.Region = unit.region;
				// Country is taken from the XML state element, and Region from its region element.
				configuration.Country = unit.state;
				if (unit.quality != null)
				{
					configuration.LiveVideoQuality = unit.quality.live_video_quality;
					configuration.RecordedVideoQuality = unit.quality.rec_video_quality;
				}
				configuration.EmailLanguage = unit.main_language;

				// Aviso de vídeo (VAV) y correo
				configuration.VavFrom = unit.email_from_address;
				configuration.VavDestination = unit.email_address;
				configuration.SmtpServer = unit.smtp_server;
				// No separate send flag is read. Sending counts as on ("1") whenever a destination
				// address exists, so an empty or null email_address gives "0".
				configuration.VavSendEmail = string.IsNullOrEmpty(unit.email_address) ? "0" : "1";
				if (unit.vav != null && unit.vav.supervisor != null)
				{
					// Only the first two supervisor entries are used and any later ones are
					// ignored. With a single entry, Ip2 and Port2 stay unset.
					if (unit.vav.supervisor.Length > 0)
					{
						configuration.VavSupervisorIp1 = unit.vav.supervisor[0].ip;
						configuration.VavSupervisorPort1 = unit.vav.supervisor[0].port;
					}
					if (unit.vav.supervisor.Length > 1)
					{
						configuration.VavSupervisorIp2 = unit.vav.supervisor[1].ip;
						configuration.VavSupervisorPort2 = unit.vav.supervisor[1].port;
					}
				}

				// Red avanzada
				configuration.LanBandwidth = unit.lan_bandwidth;
				configuration.MaxNetWorkUpload = unit.gateway_bandwidth;
				configuration.VideoPort = unit.rtsp_port;
				configuration.HttpPort = unit.http_port;
				configuration.DynamicIp = unit.dynamic_ip_enabled;
				configuration.ConnectionType = unit.connection_type;
				configuration.NtpServer = unit.ntp_server;

				// Domos
				configuration.DomeProtocol = unit.dome_protocol;
				configuration.DomeBaudrate = unit.dome_baudrate;
			}

			// Audio
			bool audio = xml.audio != null;
			// All six audio visibility flags follow whether the audio section exists. Without it,
			// every audio field is hidden and the values below are not set.
			configuration.AudioSettingsLabelVisible = audio;
			configuration.InputDeviceVisible = audio;
			configuration.InputVolumeVisible = audio;
			configuration.OutputVolumeVisible = audio;
			configuration.RTPPortVisible = audio;
			configuration.SIPPortVisible = audio;
			if (audio)
			{
				configuration.InputDevice = xml.audio.capture_device;
				// The volume shown depends on the device name. If its lower-cased name contains
				// "mic", the microphone volume is used; otherwise the line-in volume is. For
				// example, "USB Microphone" contains "mic" and shows microphone_volume. A null
				// device shows line_in_volume.
				configuration.InputVolume = (xml.audio.capture_device != null && xml.audio.capture_device.ToLower().IndexOf("mic") >= 0) ? xml.audio.microphone_volume : xml.audio.line_in_volume;
				configuration.OutputVolume = xml.audio.output_volume;
				configuration.RTPPort = xml.audio.audio_rtp_port;
				configuration.SIPPort = xml.audio.sip_port;
			}

			// Red
			if (xml.network != null)
			{
				configuration.IpAddress = xml.network.ip_address;
				configuration.Mask = xml.network.mask;
				configuration.Dns1 = xml.network.dns1;
				configuration.Dns2 = xml.network.dns2;
				configuration.Gateway = xml.network.gateway;
				// ValidIps and ValidIpRanges are set only when the allow element exists. Each is
				// built by JoinRanges, which drops empty entries.
				if (xml.network.iptables != null && xml.network.iptables.allow != null)
				{
					configuration.ValidIps = JoinRanges(xml.network.iptables.allow.iptable_ip);
					configuration.ValidIpRanges = JoinRanges(xml.network.iptables.allow.iptable_range);
				}
			}

			// Cámaras
			if (xml.CamerasData != null && xml.CamerasData.cameras != null)
			{
				SpvConfCamerasInfoList[] cameras = xml.CamerasData.cameras;
				int count = cameras.Length;
				// These twelve arrays are parallel: index i always refers to the i-th camera in
				// XML order. Every array assigned below has the camera count as its length.
				string[] names = new string[count], working = new string[count], nonWorking = new string[count], eventFrecs = new string[count];
				string[] preEvents = new string[count], postEvents = new string[count], domeId = new string[count], permissions = new string[count];
				string[] presetNames = new string[count], trigger = new string[count], sensorName = new string[count], sensorCost = new string[count];
				for (int i = 0; i < count; i++)
				{
					SpvConfCamerasInfoList camera = cameras[i];
					names[i] = camera.cameraname;
					working[i] = camera.freqwkhours;
					nonWorking[i] = camera.freqnonwkhours;
					eventFrecs[i] = camera.freqevent;
					preEvents[i] = camera.prealarmrec;
					postEvents[i] = camera.postalarmrec;
					domeId[i] = camera.dome_id;
					permissions[i] = camera.allowed;
					// Presets, triggering inputs and sensor are looked up by idcamera. Each lookup
					// rescans its whole XML section for every camera.
					presetNames[i] = GetCameraPresets(xml, camera.idcamera);
					trigger[i] = GetCameraInputs(xml, camera.idcamera);
					// Writes directly into the i-th elements of the sensor arrays. A camera with
					// no sensor gets empty strings, not null.
					GetCameraSensor(xml, camera.idcamera, out sensorName[i], out sensorCost[i]);
				}
				configuration.CamerasName = names;
				configuration.WorkingFrecs = working;
				configuration.NonWorkingFrecs = nonWorking;
				configuration.EventFrecs = eventFrecs;
				configuration.PreEvents = preEvents;
				configuration.PostEvents = postEvents;
				configuration.DomeId = domeId;
				configuration.CamPermissions = permissions;
				configuration.PresetNames = presetNames;
				configuration.Trigguer = trigger;
				configuration.SensorName = sensorName;
				configuration.SensorCost = sensorCost;
			}

			// Secuencias de cámaras (remota y local)
			if (xml.switchvideocams != null)
			{
				if (xml.switchvideocams.remote != null)
				{
					// Remote and local sequences are each set only when their element exists, and
					// each is joined as "camera (time)" pairs.
					configuration.RemoteSequence = JoinSequence(xml.switchvideocams.remote.combo);
				}
				if (xml.switchvideocams.local != null)
				{
					configuration.LocalSequence = JoinSequence(xml.switchvideocams.local.combo);
				}
			}

			// Detección de movimiento (plugin VMD)
			if (xml.plugin != null && xml.plugin.vmd != null && xml.plugin.vmd.Instance != null)
			{
				// Each VMD value is read by property name, not position. A property missing from
				// an instance gives an empty string in that slot.
				SpvConfPluginProperties[] instances = xml.plugin.vmd.Instance;
				int count = instances.Length;
				string[] number = new string[count], camera = new string[count], activate = new string[count], vmdEvent = new string[count];
				string[] sendEmail = new string[count], sensitivity = new string[count], grid = new string[count];
				for (int i = 0; i < count; i++)
				{
					number[i] = instances[i].id;
					camera[i] = GetPluginProperty(instances[i], "camera");
					activate[i] = GetPluginProperty(instances[i], "enabled");
					vmdEvent[i] = GetPluginProperty(instances[i], "event");
					sendEmail[i] = GetPluginProperty(instances[i], "send_email");
					sensitivity[i] = GetPluginProperty(instances[i], "sensitivity");
					grid[i] = GetPluginProperty(instances[i], "grid");
				}
				configuration.VmdNumber = number;
				configuration.VmdCamera = camera;
				configuration.VmdActivate = activate;
				configuration.VmdEvent = vmdEvent;
				configuration.VmdSendEmail = sendEmail;
				configuration.Sensitivity = sensitivity;
				configuration.VmdGrid = grid;
			}

			// Tabla de tiempo
			if (xml.timetable != null && xml.timetable.workingtime != null)
			{
				SpvConfTimeTableWorktime[] times = xml.timetable.workingtime;
				int count = times.Length;
				string[] from = new string[count], to = new string[count];
				// days[d][i] holds the flag for weekday d (0 is Monday) of shift i. Each of the
				// seven inner arrays has one slot per shift.
				string[][] days = new string[7][];
				for (int d = 0; d < 7; d++)
				{
					days[d] = new string[count];
				}
				for (int i = 0; i < count; i++)
				{
					from[i] = times[i].recordfrom;
					to[i] = times[i].recordto;
					// weekdays: un carácter 0/1 por día, de lunes a domingo
					string weekdays = times[i].weekdays ?? "";
					for (int d = 0; d < 7; d++)
					{
						// A short string is padded with "0" and characters after the seventh are
						// ignored. For example, "11111" gives "1" Monday through Friday and "0" on
						// Saturday and Sunday.
						days[d][i] = (d < weekdays.Length) ? weekdays.Substring(d, 1) : "0";
					}
				}
				configuration.ShiftInitHour = from;
				configuration.ShiftEndHour = to;
				configuration.ShiftMonday = days[0];
				configuration.ShiftTuesday = days[1];
				configuration.ShiftWednesday = days[2];
				configuration.ShiftThursday = days[3];
				configuration.ShiftFriday = days[4];
				configuration.ShiftSaturday = days[5];
				configuration.ShiftSunday = days[6];
			}

			// Zona horaria
			if (xml.timezone != null)
			{
				configuration.TimeRegion = xml.timezone.region;
				configuration.TimeZone = xml.timezone.zone;
			}

			// Entradas
			if (xml.inputs != null && xml.inputs.input != null)
			{
				SpvConfInputsList[] inputs = xml.inputs.input;
				int count = inputs.Length;
				// These six arrays are parallel by input position in the XML. The same input list
				// is scanned again by GetCameraInputs.
				string[] name = new string[count], type = new string[count], enabled = new string[count];
				string[] cameras = new string[count], isAlarm = new string[count], sendEmail = new string[count];
				for (int i = 0; i < count; i++)
				{
					name[i] = inputs[i].inputname;
					type[i] = inputs[i].type;
					enabled[i] = inputs[i].enabled;
					cameras[i] = inputs[i].cameras;
					isAlarm[i] = inputs[i].isalarm;
					sendEmail[i] = inputs[i].vav_enabled;
				}
				configuration.InputName = name;
				configuration.InputType = type;
				configuration.InputEnabledValue = enabled;
				configuration.InputCameras = cameras;
				configuration.InputIsAlarm = isAlarm;
				configuration.InputSendEmail = sendEmail;
			}

			// Salidas
			if (xml.outputs != null && xml.outputs.output != null)
			{
				SpvConfOutputsList[] outputs = xml.outputs.output;
				// Output names and functions share the index of their output in the XML.
				string[] name = new string[outputs.Length], function = new string[outputs.Length];
				for (int i = 0; i < outputs.Length; i++)
				{
					name[i] = outputs[i].outputname;
					function[i] = outputs[i].function;
				}
				configuration.OutputName = name;
				configuration.OutputFunction = function;
			}

			// Usuarios: tareas permitidas de cada nivel
			if (xml.userlevels != null && xml.userlevels.userlevel != null)
			{
				// Level names are matched in lower case. Any other name, or a missing one, goes to
				// MisarelUser. If a level appears twice, the last one overwrites the earlier one.
				foreach (SpvConfUserlevels level in xml.userlevels.userlevel)
				{
					string tasks = JoinTasks(level.allowedtasks);
					switch ((level.name ?? "").ToLower())
					{
						case "administrator":
							configuration.AdministratorUser = tasks;
							break;
						case "supervisor":
							configuration.SupervisorUser = tasks;
							break;
						case "operator":
							configuration.OperatorUser = tasks;
							break;
						default:
							configuration.MisarelUser = tasks;
							break;
					}
				}
			}
		}

		private static string JoinRanges(SpvConfNetworkIpRange[] ranges)
		{
			List<string> values = new List<string>();
			if (ranges != null)
			{
				foreach (SpvConfNetworkIpRange range in ranges)
				{
					if (!string.IsNullOrEmpty(range.Value))
					{
						values.Add(range.Value);
					}
				}
			}
			return string.Join(", ", values.ToArray());
		}

		/// <summary>
		/// Each combo becomes "camera_number (time)", in XML order. For example, camera 3 with time
		/// 10 gives "3 (10)". A null array gives an empty string.
		/// </summary>
		private static string JoinSequence(SpvConfSwitchVideocamsRemoteComboList[] combos)
		{
			List<string> values = new List<string>();
			if (combos != null)
			{
				foreach (SpvConfSwitchVideocamsRemoteComboList combo in combos)
				{
					values.Add(combo.camera_number + " (" + combo.time + ")");
				}
			}
			return string.Join(", ", values.ToArray());
		}

		/// <summary>
		/// Uses a task's Value and falls back to its name when Value is empty. A missing list gives
		/// an empty string.
		/// </summary>
		private static string JoinTasks(SpvConfAllowedtasksList tasks)
		{
			List<string> values = new List<string>();
			if (tasks != null && tasks.allowedtask != null)
			{
				foreach (SpvConfAllowedtasks task in tasks.allowedtask)
				{
					values.Add(string.IsNullOrEmpty(task.Value) ? task.name : task.Value);
				}
			}
			return string.Join(", ", values.ToArray());
		}

		/// <summary>
		/// Nombres de los presets de una cámara.
		/// </summary>
		private static string GetCameraPresets(SpvConfigurationXml xml, string cameraId)
		{
			// A preset can list several cameras. The label of each entry whose id equals cameraId
			// and whose label is not empty is added, in XML order.
			List<string> values = new List<string>();
			if (xml.presets != null && xml.presets.preset != null)
			{
				foreach (SpvConfPresetsList preset in xml.presets.preset)
				{
					if (preset.camera != null)
					{
						foreach (SpvConfPresetCamera camera in preset.camera)
						{
							if (camera.id == cameraId && !string.IsNullOrEmpty(camera.label))
							{
								values.Add(camera.label);
							}
						}
					}
				}
			}
			return string.Join(", ", values.ToArray());
		}

		/// <summary>
		/// Entradas que disparan la grabación de una cámara.
		/// </summary>
		private static string GetCameraInputs(SpvConfigurationXml xml, string cameraId)
		{
			List<string> values = new List<string>();
			// With a null camera id or no inputs section, the result is an empty string.
			if (xml.inputs != null && xml.inputs.input != null && cameraId != null)
			{
				foreach (SpvConfInputsList input in xml.inputs.input)
				{
					// The camera list is split on commas, spaces and semicolons, and a token must
					// equal the id exactly. For example, "1, 3" yields "1", "" and "3", so id "3"
					// matches but id "13" does not.
					if (input.cameras != null && Array.IndexOf(input.cameras.Split(',', ' ', ';'), cameraId) >= 0)
					{
						values.Add(input.inputname);
					}
				}
			}
			return string.Join(", ", values.ToArray());
		}

		/// <summary>
		/// Sensor asociado a una cámara y su coste.
		/// </summary>
		private static void GetCameraSensor(SpvConfigurationXml xml, string cameraId, out string name, out string cost)
		{
			name = "";
			cost = "";
			// The first sensor whose camera list contains the id wins, and the return stops the
			// search. If none matches, both outputs stay empty.
			if (xml.sensors != null && xml.sensors.sensor != null && cameraId != null)
			{
				foreach (SpvConfSensorsList sensor in xml.sensors.sensor)
				{
					if (sensor.cameras != null && Array.IndexOf(sensor.cameras.Split(',', ' ', ';'), cameraId) >= 0)
					{
						name = sensor.sensorname;
						cost = sensor.cost;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Property names are compared ignoring case, and the first match is returned. A null
		/// property list or no match returns an empty string.
		/// </summary>
		private static string GetPluginProperty(SpvConfPluginProperties instance, string name)
		{
			if (instance.Property != null)
			{
				foreach (SpvConfPluginPropertiesList property in instance.Property)
				{
					if (string.Compare(property.name, name, true) == 0)
					{
						return property.Value;
					}
				}
			}
			return "";
		}
		#endregion
	}
}
