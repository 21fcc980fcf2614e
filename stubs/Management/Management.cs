// Stand-in for WMI (System.Management), which Mono does not have: the classes and members that the framework
// calls, reading this machine's real values. Classes answered: Win32_NetworkAdapterConfiguration (MacAddress,
// IPEnabled: the network interfaces), Win32_Processor (ProcessorID: the CPU signature of /proc/cpuinfo),
// Win32_OperatingSystem (Caption, CSDVersion, TotalVisibleMemorySize: /etc/os-release and /proc/meminfo) and
// win32_logicaldisk.deviceid="X:" (FreeSpace: the drive of the path).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementObject : IDisposable
	{
		private readonly string path;
		private Dictionary<string, object> values;

		internal ManagementObject(Dictionary<string, object> values)
		{
			this.values = values;
		}

		public ManagementObject(string path)
		{
			this.path = path;
		}

		public object this[string name]
		{
			get { return this.GetPropertyValue(name); }
		}

		public object GetPropertyValue(string name)
		{
			if (this.values == null)
				this.Get();
			foreach (KeyValuePair<string, object> value in this.values)
				if (string.Equals(value.Key, name, StringComparison.OrdinalIgnoreCase))
					return value.Value;
			throw new ManagementException("Not found: " + name);
		}

		public PropertyDataCollection Properties
		{
			get
			{
				if (this.values == null)
					this.Get();
				return new PropertyDataCollection(this.values);
			}
		}

		/// <summary>
		/// Reads the object named by the path given to the constructor: win32_logicaldisk.deviceid="X:".
		/// </summary>
		public void Get()
		{
			Match disk = Regex.Match(this.path ?? string.Empty, "^win32_logicaldisk\\.deviceid=\"(.*)\"$", RegexOptions.IgnoreCase);
			if (!disk.Success)
				throw new ManagementException("Not found: " + this.path);
			// On Unix the device ID plus the separator resolves under the current directory, so
			// any letter, even an unknown one, reads the root filesystem "/"; WMI reports the
			// named drive or throws Not found for a missing one.
			DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(disk.Groups[1].Value + Path.DirectorySeparatorChar)));
			this.values = new Dictionary<string, object>();
			this.values["DeviceID"] = disk.Groups[1].Value;
			this.values["FreeSpace"] = (ulong)drive.AvailableFreeSpace;
			this.values["Size"] = (ulong)drive.TotalSize;
		}

		public void Dispose()
		{
		}
	}

	public class PropertyData
	{
		internal PropertyData(string name, object value)
		{
			this.Name = name;
			this.Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; private set; }
	}

	public class PropertyDataCollection : IEnumerable
	{
		private readonly List<PropertyData> properties = new List<PropertyData>();

		internal PropertyDataCollection(Dictionary<string, object> values)
		{
			foreach (KeyValuePair<string, object> value in values)
				this.properties.Add(new PropertyData(value.Key, value.Value));
		}

		public IEnumerator GetEnumerator()
		{
			return this.properties.GetEnumerator();
		}
	}

	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		private readonly List<ManagementObject> objects;

		internal ManagementObjectCollection(List<ManagementObject> objects)
		{
			this.objects = objects;
		}

		public IEnumerator GetEnumerator()
		{
			return this.objects.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	public class ManagementClass : IDisposable
	{
		private readonly string className;

		public ManagementClass(string path)
		{
			this.className = path;
		}

		public ManagementObjectCollection GetInstances()
		{
			return new ManagementObjectCollection(Instances(this.className, null));
		}

		/// <summary>
		/// The instances of a class with the properties named (null: all), read from this machine.
		/// </summary>
		internal static List<ManagementObject> Instances(string className, string[] properties)
		{
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			switch (className.ToLowerInvariant())
			{
				case "win32_networkadapterconfiguration":
					foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
					{
						byte[] mac = adapter.GetPhysicalAddress().GetAddressBytes();
						if (mac.Length == 0)
							continue;
						Dictionary<string, object> row = new Dictionary<string, object>();
						row["MacAddress"] = string.Join(":", mac.Select(b => b.ToString("X2")).ToArray());
						// IPEnabled is true when the interface is up, not when TCP/IP is bound and
						// enabled as in WMI; adapters without a hardware address are skipped here,
						// though WMI lists them.
						row["IPEnabled"] = adapter.OperationalStatus == OperationalStatus.Up;
						row["Description"] = adapter.Description;
						rows.Add(row);
					}
					break;
				case "win32_processor":
					rows.Add(new Dictionary<string, object> { { "ProcessorID", ProcessorId() } });
					break;
				case "win32_operatingsystem":
					// CSDVersion holds the Environment.OSVersion number here, not WMI's service
					// pack name.
					rows.Add(new Dictionary<string, object> {
						{ "Caption", OsRelease() },
						{ "CSDVersion", Environment.OSVersion.Version.ToString() },
						{ "TotalVisibleMemorySize", MemInfo("MemTotal") } });
					break;
				default:
					throw new ManagementException("Invalid class: " + className);
			}
			List<ManagementObject> objects = new List<ManagementObject>();
			foreach (Dictionary<string, object> row in rows)
			{
				Dictionary<string, object> selected = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> value in row)
					if (properties == null || properties.Any(p => string.Equals(p.Trim(), value.Key, StringComparison.OrdinalIgnoreCase)))
						selected[value.Key] = value.Value;
				objects.Add(new ManagementObject(selected));
			}
			return objects;
		}

		private static string ProcessorId()
		{
			// The CPUID signature (family, model, stepping) as Windows gives it, in hexadecimal.
			string info = File.ReadAllText("/proc/cpuinfo");
			int family = CpuInfo(info, "cpu family"), model = CpuInfo(info, "model"), stepping = CpuInfo(info, "stepping");
			// Family 6, model 158, stepping 10 gives 00000000000906EA; the upper eight digits,
			// which hold the CPUID feature flags in WMI, are always zero here.
			int signature = ((family > 15 ? family - 15 : 0) << 20) | ((model >> 4) << 16) | (Math.Min(family, 15) << 8) | ((model & 15) << 4) | stepping;
			return signature.ToString("X16");
		}

		private static int CpuInfo(string info, string field)
		{
			Match match = Regex.Match(info, "^" + field + "\\s*:\\s*(\\d+)", RegexOptions.Multiline);
			return match.Success ? int.Parse(match.Groups[1].Value) : 0;
		}

		private static string OsRelease()
		{
			Match match = Regex.Match(File.Exists("/etc/os-release") ? File.ReadAllText("/etc/os-release") : string.Empty, "^PRETTY_NAME=\"?([^\"\\n]*)", RegexOptions.Multiline);
			return match.Success ? match.Groups[1].Value : Environment.OSVersion.VersionString;
		}

		private static ulong MemInfo(string field)
		{
			Match match = Regex.Match(File.ReadAllText("/proc/meminfo"), "^" + field + ":\\s*(\\d+)", RegexOptions.Multiline);
			return match.Success ? ulong.Parse(match.Groups[1].Value) : 0UL;
		}

		public void Dispose()
		{
		}
	}

	public class ObjectQuery
	{
		public string QueryString { get; set; }
	}

	public class ManagementObjectSearcher : IDisposable
	{
		private readonly ObjectQuery query = new ObjectQuery();

		public ManagementObjectSearcher()
		{
		}

		public ManagementObjectSearcher(string queryString)
		{
			this.query.QueryString = queryString;
		}

		public ObjectQuery Query
		{
			get { return this.query; }
		}

		/// <summary>
		/// Runs "select p1, p2 from Class" on this machine's values.
		/// </summary>
		public ManagementObjectCollection Get()
		{
			// A WHERE clause, which WQL accepts, fails this pattern and throws Invalid query.
			Match select = Regex.Match(this.query.QueryString ?? string.Empty, "^\\s*select\\s+(.+?)\\s+from\\s+(\\w+)\\s*$", RegexOptions.IgnoreCase);
			if (!select.Success)
				throw new ManagementException("Invalid query: " + this.query.QueryString);
			string properties = select.Groups[1].Value.Trim();
			return new ManagementObjectCollection(ManagementClass.Instances(select.Groups[2].Value, properties == "*" ? null : properties.Split(',')));
		}

		public void Dispose()
		{
		}
	}

	public class ManagementException : Exception
	{
		public ManagementException(string message) : base(message)
		{
		}
	}
}
