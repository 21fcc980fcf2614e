using System.Xml.Serialization;
using System.Xml.Schema;

namespace CymeNix.Supervisor.VS.Xml {
	/// <remarks/>
	[System.Xml.Serialization.XmlRootAttribute("userlevels", Namespace="", IsNullable=false)]
	public class VSPermissions {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("userlevel", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public VSUserlevels[] userlevel;
		
	}
	
	/// <remarks/>
	public class VSUserlevels {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string name;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("allowedtasks", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public VSAllowedtasksList allowedtasks;
	}
	
	/// <remarks/>
	public class VSAllowedtasksList {
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("allowedtask", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
		public VSAllowedtasks[] allowedtask;
	}
	
	/// <remarks/>
	public class VSAllowedtasks {
        /// <remarks/>
        [System.Xml.Serialization.XmlText()]
        public string Value;
	}
}
