using System.Xml.Serialization;
using System.Xml.Schema;

namespace CymeNix.Supervisor.VS.Xml {
	/// <remarks/>
	[System.Xml.Serialization.XmlRootAttribute("dome", Namespace="", IsNullable=false)]
	public class VSDomes {
		
		/// <remarks/>
		public string name;
		
		/// <remarks/>
		public string special1;
		
		/// <remarks/>
		public string special2;
		
		/// <remarks/>
		public string special3;
		
		/// <remarks/>
		public string special4;
		
		/// <remarks/>
		public string special5;
		
		/// <remarks/>
		public string special6;
		
		/// <remarks/>
		public string function1;
		
		/// <remarks/>
		public string function2;
		
		/// <remarks/>
		public string function3;
		
		/// <remarks/>
		public string function4;
		
		/// <remarks/>
		public string function5;
		
		/// <remarks/>
		public string function6;
		
		/// <remarks/>
		public string zoom_in;
		
		/// <remarks/>
		public string zoom_out;
		
		/// <remarks/>
		public string zoom_auto;
		
		/// <remarks/>
		public string iris_open;
		
		/// <remarks/>
		public string iris_close;
		
		/// <remarks/>
		public string iris_auto;
		
		/// <remarks/>
		public string focus_near;
		
		/// <remarks/>
		public string focus_far;
		
		/// <remarks/>
		public string focus_auto;
	}	
}
