/*
 * Maps a sequences_info XML document: items, from and to attributes on the root, and a list of
 * sequence elements. Each sequence carries id, camera, from and to attributes plus its text
 * content. The types are declared outside any namespace.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

/// <remarks/>
[System.Xml.Serialization.XmlRootAttribute("sequences_info", Namespace="", IsNullable=false)]
public class VSSequences {
	
	/// <remarks/>
	[System.Xml.Serialization.XmlElementAttribute("sequence", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
	public VSSequenceInfo[] sequence;
	
	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string items;
	
	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string from;
	
	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string to;
}
	
/// <remarks/>
public class VSSequenceInfo {
	
	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string id;
	
	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string camera;
	
	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string from;
	
	/// <remarks/>
	[System.Xml.Serialization.XmlAttributeAttribute()]
	public string to;
	
    /// <summary>
    /// The sequence element's own text goes into Value, alongside its four attributes.
    /// </summary>
    [System.Xml.Serialization.XmlText()]
    public string Value;
}
