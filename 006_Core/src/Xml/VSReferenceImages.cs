/*
 * XML shape of a ref_img root whose cameras element lists update entries and carries an item
 * count.
 */
using System.Xml.Serialization;

[System.Xml.Serialization.XmlRootAttribute("ref_img", Namespace="", IsNullable=false)]
public partial class VSReferenceImages {
    public VSCamerasArray cameras;
}

public partial class VSCamerasArray {
    [System.Xml.Serialization.XmlElementAttribute("update")]
    public VSCamerasArrayUpdate[] update;
	
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public int items;
	
	/// <summary>
	/// XmlSerializer writes the items attribute only when this flag is true and sets it when
	/// reading the attribute.
	/// </summary>
	[System.Xml.Serialization.XmlIgnoreAttribute()]
	public bool itemsSpecified;
}

public partial class VSCamerasArrayUpdate {
    /// <summary>
    /// camera comes from an attribute of update, while time comes from a child element, both as
    /// text.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string camera;
	
	public string time;
}
