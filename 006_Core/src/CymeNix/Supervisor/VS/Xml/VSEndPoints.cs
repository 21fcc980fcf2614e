using System.Xml.Serialization;
using System.Xml.Schema;

namespace CymeNix.Supervisor.VS.Xml {
	/// <remarks/>
	[System.Xml.Serialization.XmlRootAttribute("rec_endpoints_info", Namespace="", IsNullable=false)]
	public class VSEndPoints {
		
		/// <remarks/>
		public string first_video_camera;
		
		/// <remarks/>
		public string last_video_camera;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("rec_video_date")]
		public rec_video_date[] points;
		
	}
	
	/// <remarks/>
	public class rec_video_date {
		
		/// <remarks/>
		public string day;
		
		/// <remarks/>
		public string hour;
		
		/// <remarks/>
		public string minute;
		
		/// <remarks/>
		public string month;
		
		/// <remarks/>
		public string year;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string point;
		
		/// <remarks/>
		public string type;
	}
}
