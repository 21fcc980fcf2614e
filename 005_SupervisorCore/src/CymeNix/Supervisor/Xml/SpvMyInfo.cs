/*
 * Data shapes for XmlSerializer describing an info document: a root element with execution mode,
 * version, language and monitor count, plus nested sections for operating system, licence,
 * database node counts, history sizes and patrols. Every leaf value, counts and sizes included, is
 * held as a string, so values are written and read as text with no numeric parsing. Field names
 * map to element names either through XmlElement attributes or, where none is given, as written.
 */
using System.Xml.Serialization;

namespace CymeNix.Supervisor.Xml
{
  /// <summary>
  /// Root element is info with an empty namespace; a null root is not allowed.
  /// </summary>
  [XmlRoot(ElementName="info", Namespace="", IsNullable=false)]
  public class SpvMyInfo
	{	
    /// <summary>
    /// XmlElement gives these fields lowercase element names; version and language carry no
    /// attribute, so their elements use the field names as they stand.
    /// </summary>
    [XmlElement("executionmode", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string executionMode;
    public string version;
    public string language;
    [XmlElement("numbermonitors", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string numberMonitors;
    [XmlElement("osinfo", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public SpvMyOSInfo osInfo;
    [XmlElement("licensedata", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public SpvMyLicense licenseData;
    [XmlElement("dbdata", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public SpvMyDatabase dbData;
    [XmlElement("history", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public SpvMyHistory history;
    [XmlElement("patrols", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public SpvMyPatrols patrols;
  }

  /// <summary>
  /// No attributes here, so elements are named system1, system2 and memory exactly as the fields.
  /// </summary>
  public class SpvMyOSInfo
  {
    public string system1;
    public string system2;
    public string memory;
  }

  public class SpvMyLicense
  {
    public string license;
    [XmlElement("hwkey", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string hwKey;
    [XmlElement("activationcode", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string activationCode;
    public string owner;
  }

  /// <summary>
  /// Each node count arrives as text under its lowercase element name.
  /// </summary>
  public class SpvMyDatabase
  {
    [XmlElement("totalnodes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string totalNodes;
    [XmlElement("totalnodesconnectionfail", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string totalNodesConnectionFail;
    [XmlElement("totalnodesdiskfail", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string totalNodesDiskFail;
    [XmlElement("totalnodesvideofail", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string totalNodesVideoFail;
    [XmlElement("totalnodestimedifanomaly", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string totalNodesTimeDifAnomaly;
    [XmlElement("totalnodestemperatureanomaly", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string totalNodesTemperatureAnomaly;
    [XmlElement("totalnodesdiskanomaly", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string totalNodesDiskAnomaly;
    [XmlElement("totalnodesnoenoughrecdaysanomaly", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string totalNodesNoEnoughRecDaysAnomaly;
    [XmlElement("totalnodesmanytimenorecanomaly", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string totalNodesManyTimeNoRecAnomaly;
  }

  public class SpvMyHistory
  {
    [XmlElement("dbsize", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string dbSize;
    [XmlElement("historysize", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string historySize;
    [XmlElement("freesize", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string freeSize;
    [XmlElement("numberevents", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string numberEvents;
    [XmlElement("numbervavs", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string numberVavs;
  }

  /// <summary>
  /// XmlElement on an array makes each entry a repeated patrol element directly inside patrols,
  /// with no extra wrapper element; an absent list leaves the field null.
  /// </summary>
  public class SpvMyPatrols
  {
    [XmlElement("patrol", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public SpvPatrolsInfo[] patrol;
  }

  /// <summary>
  /// frequence and tasks have no attribute and map to elements of the same names.
  /// </summary>
  public class SpvPatrolsInfo
  {
    [XmlElement("name", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string name;
    [XmlElement("isactivated", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string isActivated;
    public string frequence;
    public string tasks;
  }
}
