/*
 * Maps a document with a tmcm root holding two branches: UIs, which nests pages, page entries with
 * an ID and their component children, and RestfulResources, which lists resource entries. Each
 * resource ties a menu ID and path to a method, action and permission settings, all held as
 * strings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProductXmlMerger.ReadOnly
{
    /// <summary>
    /// Element names here are lowercase; XML names are case-sensitive, so a Page or Resource
    /// element would not be read into these lists.
    /// </summary>
    [XmlRoot(ElementName = "page")]
    public class Page
    {
        [XmlElement(ElementName = "component")]
        public List<Component> Component { get; set; }
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
    }

    [XmlRoot(ElementName = "pages")]
    public class Pages
    {
        [XmlElement(ElementName = "page")]
        public List<Page> Page { get; set; }
    }

    [XmlRoot(ElementName = "UIs")]
    public class UIs
    {
        [XmlElement(ElementName = "pages")]
        public Pages Pages { get; set; }
    }

    [XmlRoot(ElementName = "resource")]
    public class Resource
    {
        [XmlAttribute(AttributeName = "MenuID")]
        public string MenuID { get; set; }
        [XmlAttribute(AttributeName = "Path")]
        public string Path { get; set; }
        [XmlAttribute(AttributeName = "Method")]
        public string Method { get; set; }
        [XmlAttribute(AttributeName = "Action")]
        public string Action { get; set; }
        /// <summary>
        /// PermissionCheck and InvokePermission stay text; nothing here interprets them as flags.
        /// </summary>
        [XmlAttribute(AttributeName = "PermissionCheck")]
        public string PermissionCheck { get; set; }
        [XmlAttribute(AttributeName = "InvokePermission")]
        public string InvokePermission { get; set; }
    }

    [XmlRoot(ElementName = "RestfulResources")]
    public class RestfulResources
    {
        [XmlElement(ElementName = "resource")]
        public List<Resource> Resource { get; set; }
    }

    [XmlRoot(ElementName = "tmcm")]
    public class tmcm
    {
        [XmlElement(ElementName = "UIs")]
        public UIs UIs { get; set; }
        [XmlElement(ElementName = "RestfulResources")]
        public RestfulResources RestfulResources { get; set; }
    }


}
