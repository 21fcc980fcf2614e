/*
 * Enumerations and XML serialization classes for the video supervisor. A vmd_logs document holds a
 * list of timestamp intervals, and presets_info holds cameras, each with its own list of presets.
 * XmlSerializer maps public fields to child elements named after the field, unless an attribute
 * marks a field as an XML attribute.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using CymeNix.Framework;

namespace CymeNix.Supervisor.VS.Xml {
	public enum VSBool {
		yes,
		no
	}

	public enum VSCustodyKeyStateRange {
		off,
		on
	}

	public enum VSOutputFunctionRange {
		eventtriggered,
		alarmtriggered,
		workinghours,
		diskfull,
		usercontrolled,
		videolosttriggered,
		poweron
	}

	public enum VSCameraTypeRange {
		PAL,
		NTSC
	}

	public enum VSRecTypeRange {
		/// <summary>
		/// Item is written and read in XML as "-", not as its member name.
		/// </summary>
		[XmlEnum("-")] 
		Item,
		continuum,
		@event,
		alarm
	}

	[Flags]
	public enum VSHDState {
		DISK_STATE_UNDEFINED = 0x00000000,
		DISK_STATE_ALL_DISKS_FAILED = 0x00000001,
		DISK_STATE_DISK_HACKED = 0x00000002,
		DISK_STATE_DISK_FAILURE = 0x00000004,
		DISK_STATE_NEEDS_MAINTENANCE = 0x00000008,
		DISK_STATE_OLD_FORMAT = 0x00000010,
		DISK_STATE_OK = 0x00000020,
		DISK_STATE_NON_INSTALLED = 0x00000040,
		/// <summary>
		/// DiskFail is 0x01|0x04 = 0x05 and DiskWithAnomaly is 0x02|0x08|0x10 = 0x1A. Test them
		/// with (state &amp; mask) != 0, since a state such as 0x04 on its own is not equal to
		/// DiskFail.
		/// </summary>
		DiskFail = DISK_STATE_ALL_DISKS_FAILED | DISK_STATE_DISK_FAILURE,
		DiskWithAnomaly = DISK_STATE_DISK_HACKED | DISK_STATE_NEEDS_MAINTENANCE | DISK_STATE_OLD_FORMAT 
	}

	[FxEnum(Localized=false)]
	public enum VSStateRange {
		lostsignal,
		recording,
		idle,
		deactivated,
		@event
	}

	[FxEnum(Localized=true)]
	public enum VSVideoQualityRange {
		low,
		medium,
		high,
		extra
	}

	[XmlRoot("vmd_logs", Namespace="", IsNullable=false)] 
	public class VSVmdLogsTimeStamps {
		/// <summary>
		/// With no XmlElement attribute, this field is read from a child element named
		/// vmd_logs_event_timestamps.
		/// </summary>
		public VSVmdIntervalList vmd_logs_event_timestamps;
	}

	public class VSVmdIntervalList {
		[System.Xml.Serialization.XmlElementAttribute("item")]
		public VSVmdIntervals[] item;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int items;

		/// <summary>
		/// XmlSerializer treats this field as the Specified flag for items: it is set when that
		/// attribute is read, and items is written only while it is true.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool itemsSpecified;
	}

	public class VSVmdIntervals {
		/// <summary>
		/// All four fields are plain child elements, and the tss and offset values stay strings.
		/// </summary>
		public int nItem;
		public string end_tss;
		public string time_offset;
		public string begin_tss;
	}

	[XmlRoot("presets_info", Namespace="", IsNullable=false)] 
	public class VSPresets {
		[System.Xml.Serialization.XmlElement("cameras", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public presets_infoCameras Cameras;
	}

	public class presets_infoCameras {
		[System.Xml.Serialization.XmlElement("camera", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public presets_infoCamerasCamera[] camera;

		/// <summary>
		/// Here items is a string, unlike the int items attribute in VSVmdIntervalList.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string items;
	}

	public class presets_infoCamerasCamera {
		[System.Xml.Serialization.XmlElement("presets", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public presets_infoCamerasCameraPresets presets;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int id;
	}

	public class presets_infoCamerasCameraPresets {
		[System.Xml.Serialization.XmlElement("preset", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public presets_infoCamerasCameraPresetsPreset[] preset;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string items;
	}

	public class presets_infoCamerasCameraPresetsPreset {
		[System.Xml.Serialization.XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string name;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int id;
	}
}
