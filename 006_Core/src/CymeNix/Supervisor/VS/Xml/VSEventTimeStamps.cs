/*
 * XmlSerializer shapes for an events list and a list of recording days; public fields map to child
 * elements named after them, and every value except the int fields stays a raw string.
 */
using System.Xml.Serialization;

namespace CymeNix.Supervisor.VS.Xml
{
	[System.Xml.Serialization.XmlRootAttribute("events", Namespace="", IsNullable=false)]
	public class VSEventTimeStamps 
	{
		[System.Xml.Serialization.XmlElementAttribute("event")]
		public VSEvents[] item;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int items;

		/// <summary>
		/// Follows the XmlSerializer Specified convention: when false, the items attribute is left
		/// out on write.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool itemsSpecified;
	}

	public class VSEvents 
	{		
		public int nItem;
		public string event_tss;
		public string event_offset;
		public string end_tss;
		public string end_offset;
	}

	[System.Xml.Serialization.XmlRootAttribute("rec_day_list", Namespace="", IsNullable=false)]
	public class VSDayList 
	{
		
		public string days;
		
		public string month;
		
		public string year;
		
	}
}
