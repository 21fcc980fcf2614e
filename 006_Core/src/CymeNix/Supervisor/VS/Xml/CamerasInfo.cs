/*
 * Defines the shapes XmlSerializer reads and writes for a cameras document. The root has an items
 * count attribute and repeated camera elements. Each camera carries id and name attributes and
 * keeps every child value as a raw string.
 */
namespace CymeNix.Supervisor.VS.Xml
{
	[System.Xml.Serialization.XmlRootAttribute("cameras", Namespace="", IsNullable=false)]
	public class VSCamerasInfo
	{
    // Fields
		[System.Xml.Serialization.XmlElementAttribute("camera")]
		public VSCamerasInfoCamera[] camera;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int items;

	  /// <summary>
	  /// Follows the XmlSerializer Specified pattern: when false, items is left out on write, and
	  /// it is set true on read when the attribute is present.
	  /// </summary>
	  [System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool itemsSpecified;
	}

	public class VSCamerasInfoCamera
	{
    // Fields
		public string signal_level;

		public string signal_ok;

		public string rec_camera;

		public string last_video_day;

		public string last_video_month;

		public string last_video_year;

		public string last_video_hour;

		public string last_video_min;

		public string last_video_sec;

		public string recent_video_day;

		public string recent_video_month;

		public string recent_video_year;

		public string recent_video_hour;

		public string recent_video_min;

		public string recent_video_sec;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string id;

		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string name;
	}
}
