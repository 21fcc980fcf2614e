/*
 * Maps an RSS document onto plain classes for System.Xml.Serialization.XmlSerializer. There is no
 * parsing code here, only attributes that tell the serializer which element or attribute fills
 * each field. The root must be an rss element in no namespace, with a version attribute and
 * channel children. Each channel holds text fields, textInput and image blocks, and its items.
 * Each item holds text fields plus enclosure, category and guid entries. Every value, including
 * dates, counts and sizes, is kept as a string, so any conversion is left to the code that reads
 * these objects.
 */
namespace CymeNix.Supervisor.Xml
{
    using System.Xml.Serialization;
    using System.Xml;
    using System.Xml.Schema;

    /// <summary>
    /// Namespace is empty, so the serializer matches the rss root element only when it carries no
    /// namespace.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("rss", Namespace="", IsNullable=false)]
    public class SpvRSSParser {
        
        /// <summary>
        /// XmlElement on an array maps repeated channel elements that sit directly under rss, with
        /// no wrapper element; when none are present the array stays null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("channel", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public rssChannel[] channel;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version;
    }

    public class rssChannel {
        
        /// <summary>
        /// No element name is given, so the field name is used as the element name and matched
        /// case-sensitively, here title; the same holds for every unnamed field below.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string title;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string link;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string language;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string copyright;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string managingEditor;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string webMaster;
        
        /// <summary>
        /// Read as raw text; no date parsing happens at this layer, and lastBuildDate below is
        /// handled the same way.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string pubDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string lastBuildDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string category;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string generator;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string docs;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string cloud;
        
        /// <summary>
        /// The RSS ttl value is kept as text, so callers must convert it themselves.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ttl;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rating;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string skipHours;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string skipDays;
        
        /// <summary>
        /// textInput, image and item are arrays for the same reason as channel: each matching child
        /// element adds one entry, in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("textInput", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public rssChannelTextInput[] textInput;
        
        [System.Xml.Serialization.XmlElementAttribute("image", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public rssChannelImage[] image;
        
        [System.Xml.Serialization.XmlElementAttribute("item", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public rssChannelItem[] item;
    }

    public class rssChannelTextInput {
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string title;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string name;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string link;
    }

    public class rssChannelImage {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string url;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string title;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string link;
        
        /// <summary>
        /// width and height stay strings, so an empty or non-numeric value still loads without
        /// error.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string width;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string height;
    }

    public class rssChannelItem {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string title;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string link;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string description;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string author;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string comments;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string pubDate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string source;
        
        /// <summary>
        /// enclosure and category take their element names from the field names and repeat directly
        /// inside item, one array entry per element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public rssChannelItemEnclosure[] enclosure;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public rssChannelItemCategory[] category;
        
        /// <summary>
        /// IsNullable=true lets a guid element marked xsi:nil produce a null array entry instead of
        /// an empty object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("guid", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public rssChannelItemGuid[] guid;
    }

    public class rssChannelItemEnclosure {
        
        /// <summary>
        /// The enclosure element's attributes fill url, length and type, while XmlText puts the
        /// element's text content in Value.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string url;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string length;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    public class rssChannelItemCategory {
        
        /// <summary>
        /// domain comes from the attribute, and the category text itself goes into Value.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string domain;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    public class rssChannelItemGuid {
        
        /// <summary>
        /// isPermaLink holds the literal attribute text, such as true or false, and is not
        /// converted to a bool.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string isPermaLink;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
}
