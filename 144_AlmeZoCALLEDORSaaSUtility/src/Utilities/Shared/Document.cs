/*
 * These classes map an XML message for XmlSerializer. A Document root carries source, destination
 * and version attributes and holds one MSG. An MSG has a Type and holds Group elements and loose P
 * elements. Each P is a Name/Value pair. For example, <MSG Type="x"><P Name="n" Value="v"/></MSG>
 * fills MSG.P with one item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities.Shared
{
    [XmlRoot(ElementName = "P")]
    public class P
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "Value")]
        public string Value { get; set; }
    }

    [XmlRoot(ElementName = "Group")]
    public class Group
    {
        /// <summary>
        /// Because XmlElement is placed on a list, each P is read and written as a repeated child
        /// element with no wrapping element around the list.
        /// </summary>
        [XmlElement(ElementName = "P")]
        public List<P> P { get; set; }
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
    }

    [XmlRoot(ElementName = "MSG")]
    public class MSG
    {
        [XmlElement(ElementName = "Group")]
        public List<Group> Group { get; set; }
        [XmlElement(ElementName = "P")]
        public List<P> P { get; set; }
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
    }

    [XmlRoot(ElementName = "Document")]
    public class Document
    {
        [XmlElement(ElementName = "MSG")]
        public MSG MSG { get; set; }
        [XmlAttribute(AttributeName = "DstID")]
        public string DstID { get; set; }
        [XmlAttribute(AttributeName = "SrcID")]
        public string SrcID { get; set; }
        [XmlAttribute(AttributeName = "DstType")]
        public string DstType { get; set; }
        [XmlAttribute(AttributeName = "SrcType")]
        public string SrcType { get; set; }
        [XmlAttribute(AttributeName = "Version")]
        public string Version { get; set; }
    }

}
