/*
 * Maps a rec_interval_list XML document for XmlSerializer. A day, month and year are followed by a
 * cameras_rec_info element holding one rec_info per camera. Each rec_info carries vmd text and
 * separate alarm, event and timelaps lists of item elements. Every value, including the items
 * count attributes, is kept as a string, so XML deserialization does no numeric parsing and
 * callers must convert values themselves.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace CymeNix.Supervisor.VS.Xml {
	/// <remarks/>
	[System.Xml.Serialization.XmlRootAttribute("rec_interval_list", Namespace="", IsNullable=false)]
	public class VSIntervalList {
		
		/// <remarks/>
		public string day;
		
		/// <remarks/>
		public string month;
		
		/// <remarks/>
		public string year;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("cameras_rec_info")]
		public rec_interval_listCameras cameras;
		
		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create the root. All fields
		/// start null, and elements missing from the XML stay null.
		/// </summary>
		public VSIntervalList() {
		}
	}
		
	/// <remarks/>
	public class rec_interval_listCameras {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("rec_info")]
		public rec_interval_listCamerasRec_info[] rec_info;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttribute()]
		public string items;
	}
	
	/// <remarks/>
	public class rec_interval_listCamerasRec_info {
		
		/// <remarks/>
		public string camera;
		
		/// <remarks/>
		public string vmd;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("rec_alarm")]
		public rec_interval_listCamerasRec_infoRec_alarm rec_alarm;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("rec_event")]
		public rec_interval_listCamerasRec_infoRec_event rec_event;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("rec_timelaps")]
		public rec_interval_listCamerasRec_infoRec_timelaps rec_timelaps;
	}
	
	/// <remarks/>
	public class rec_interval_listCamerasRec_infoRec_alarm {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("item")]
		public  rec_interval_listCamerasRec_infoRec_alarmItem[] item;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttribute()]
		public string items;
	}
	
	/// <remarks/>
	public class rec_interval_listCamerasRec_infoRec_alarmItem {
        /// <remarks/>
        [System.Xml.Serialization.XmlText()]
        public string Value;
	}

	/// <remarks/>
	public class rec_interval_listCamerasRec_infoRec_timelapsItem {
        /// <remarks/>
        [System.Xml.Serialization.XmlText()]
        public string Value;
	}
	
	/// <remarks/>
	public class rec_interval_listCamerasRec_infoRec_timelaps {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("item")]
		public rec_interval_listCamerasRec_infoRec_timelapsItem[] item;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttribute()]
		public string items;
	}
	
	/// <remarks/>
	public class rec_interval_listCamerasRec_infoRec_eventItem {
        /// <remarks/>
        [System.Xml.Serialization.XmlText()]
        public string Value;
	}
	
	/// <remarks/>
	public class rec_interval_listCamerasRec_infoRec_event {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("item")]
		public rec_interval_listCamerasRec_infoRec_eventItem[] item;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttribute()]
		public string items;
	}
}
