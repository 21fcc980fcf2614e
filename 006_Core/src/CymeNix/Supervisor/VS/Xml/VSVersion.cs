/*
 * XML shape of a root version element whose major, minor, build and revision children stay plain
 * strings.
 */
using System.Xml.Serialization;

namespace CymeNix.Supervisor.VS.Xml
{
	[System.Xml.Serialization.XmlRootAttribute("version", Namespace="", IsNullable=false)]
	public partial class VSVersion {
		
		public string major;
		
		public string minor;
		
		public string build;
		
		public string revision;
	}
}
