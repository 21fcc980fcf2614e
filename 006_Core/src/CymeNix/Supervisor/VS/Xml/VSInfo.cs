using System.Xml.Serialization;
using System.Xml.Schema;

namespace CymeNix.Supervisor.VS.Xml {
	/// <remarks/>
	[System.Xml.Serialization.XmlRootAttribute("server", Namespace="", IsNullable=false)]
	public class VSInfo {
		
		/// <remarks/>
		public VSUnitInfo unit_info;
		
		/// <remarks/>
		public VSDateInfo date_info;
		
		/// <remarks/>
		public VSSettings settings;
		
		/// <remarks/>
		public VSStorage hd_storage;
		
		/// <remarks/>
		public VSCamerasArray cameras;
		
		/// <remarks/>
		public VSIOInfo io;
		
		/// <remarks/>
		public VSTemperatureInfoArray temperature_disks;
		
		/// <remarks/>
		public VSAudioInfo audio;
	}
	
	/// <remarks/>
	public class VSUnitInfo {
		
		/// <remarks/>
		public string unit_name;
		
		/// <remarks/>
		public string address;
		
		/// <remarks/>
		public string city;
		
		/// <remarks/>
		public string model;
		
		/// <remarks/>
		public string serial;
		
		/// <remarks/>
		public string zip;
		
		/// <remarks/>
		public string state;
		
		/// <remarks/>
		public string region;
		
		/// <remarks/>
		public string time_offset;
	}
	
	/// <remarks/>
	public class VSOutputsArrayOutput {
		
		/// <remarks/>
		public string outputname;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int id;
		
		/// <remarks/>
		public string value;
		
		/// <remarks/>
		public string function;
	}
	
	/// <remarks/>
	public class VSOutputsArray {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("output")]
		public VSOutputsArrayOutput[] output;

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int items;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool itemsSpecified;
	}
	
	/// <remarks/>
	public class VSInputsArrayInput {
		
		/// <remarks/>
		public string inputname;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int id;
		
		/// <remarks/>
		public string value;
		
		/// <remarks/>
		public string activeif;
	}
	
	/// <remarks/>
	public class VSInputsArray {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("input")]
		public VSInputsArrayInput[] input;

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int items;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool itemsSpecified;
	}
	
	/// <remarks/>
	public class VSIOInfo {
		
		/// <remarks/>
		public VSInputsArray inputs;
		
		/// <remarks/>
		public VSOutputsArray outputs;
	}
	
	/// <remarks/>
	public class VSCamerasArrayCamera {
		
		/// <remarks/>
		public string cameraname;
		
		/// <remarks/>
		public string deleteafter;

		/// <remarks/>
		public string dome_id;

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int id;

		/// <remarks/>
		public string livevideo;

		/// <remarks/>
		public string rec_period;
		
		/// <remarks/>
		public string rec_type;
		
		/// <remarks/>
		public string state;
		
		/// <remarks/>
		public string type;
	}
	
	/// <remarks/>
	public class VSCamerasArray {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("camera")]
		public VSCamerasArrayCamera[] camera;

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int items;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool itemsSpecified;
	}
	
	/// <remarks/>
	public class VSStorage {
		
		/// <remarks/>
		public string disk_full;
		
		/// <remarks/>
		public string total_space;
		
		/// <remarks/>
		public string free_space_percent_before_erase;
		
		/// <remarks/>
		public string hd_state;
		
		/// <remarks/>
		public string is_hd_detect;

		/// <remarks/>
		public string custody_key_state;
	}
	
	/// <remarks/>
	public class VSSettings {
		
		/// <remarks/>
		public string num_cameras;
		
		/// <remarks/>
		public string num_hw_inputs;
		
		/// <remarks/>
		public string num_outputs;
		
		/// <remarks/>
		public string num_vmd_inputs;
		
		/// <remarks/>
		public string http_port;
		
		/// <remarks/>
		public string rtsp_port;
		
		/// <remarks/>
		public string hd_installed;
		
		/// <remarks/>
		public string customization;
		
		/// <remarks/>
		public string dome_protocol;
		
		/// <remarks/>
		public string live_video_quality;
		
		/// <remarks/>
		public string rec_video_quality;
	}
	
	/// <remarks/>
	public class VSDateInfo {
		
		/// <remarks/>
		public string date_day;
		
		/// <remarks/>
		public string date_month;
		
		/// <remarks/>
		public string date_year;
		
		/// <remarks/>
		public string date_hour;
		
		/// <remarks/>
		public string date_min;
		
		/// <remarks/>
		public string date_sec;

		/// <remarks/>
		public string is_working_period;
	}
	
	/// <remarks/>
	public class VSTemperatureInfoArray {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("temperature_data")]
		public VSTemperatureInfo[] temperature;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int items;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool itemsSpecified;
	}
	
	/// <remarks/>
	public class VSTemperatureInfo {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int id;
		
		/// <remarks/>
		public string dev_max_temp;
		
		/// <remarks/>
		public string dev_current_temp;
		
		/// <remarks/>
		public string dev_max_temp_timestamp;
		
		/// <remarks/>
		public string dev_state;
		
		/// <remarks/>
		public string device_name;
	}
	
	/// <remarks/>
	public class VSAudioInfo {
		
		/// <remarks/>
		public const string def_value = "-";

		/// <remarks/>
		public string audio_enabled = def_value;
		
		/// <remarks/>
		public string audio_rtp_port;
		
		/// <remarks/>
		public string capture_device;
		
		/// <remarks/>
		public string line_in_volume;
		
		/// <remarks/>
		public string microphone_volume;
		
		/// <remarks/>
		public string output_volume;
		
		/// <remarks/>
		public string sip_port;
		
		/// <remarks/>
		public string version;
	}
}
