/*
 * XmlSerializer shapes for a camera touring list: the cam_touring root holds a nested cam_touring
 * element whose tour_item entries carry an id, camera and delay as given.
 */
using System.Xml.Serialization;

[XmlRoot("cam_touring", Namespace="", IsNullable=false)]
public class VSTouring
{
	public VSTouringArray cam_touring;
}
public class VSTouringArray 
{
	
	[System.Xml.Serialization.XmlElementAttribute("tour_item")]
	public VSTouringArrayTour_item[] tour_item;
	
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public int items;

	[System.Xml.Serialization.XmlIgnoreAttribute()]
	public bool itemsSpecified;
}

public class VSTouringArrayTour_item 
{
	public int id;
	public string cam;
	public string delay;
}
