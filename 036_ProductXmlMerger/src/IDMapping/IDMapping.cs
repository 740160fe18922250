/*
 * Maps an ID-mapping document as a tree of categories. Each Category, keyed by its Type attribute,
 * can hold one TableMapping of Item entries, any number of IDMappingTable lists of MapItem
 * entries, and one MessageIDMappingTable whose MessageCategory groups hold MessageItem entries.
 * Every attribute is kept as a string, so numeric-looking values such as IDs, bit values and
 * priorities pass through a read and write unchanged in form.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProductXmlMerger.IDMapping
{
    /// <summary>
    /// Links a category to an ID map name and a string table name, all by name only; nothing here
    /// checks that they exist.
    /// </summary>
    [XmlRoot(ElementName = "Item")]
    public class Item
    {
        [XmlAttribute(AttributeName = "Category")]
        public string Category { get; set; }
        [XmlAttribute(AttributeName = "IdMapName")]
        public string IdMapName { get; set; }
        [XmlAttribute(AttributeName = "StrTableName")]
        public string StrTableName { get; set; }
    }

    [XmlRoot(ElementName = "MessageItem")]
    public class MessageItem
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        /// <summary>
        /// ID is a string, so leading zeros or other formatting survive a round trip.
        /// </summary>
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
        [XmlAttribute(AttributeName = "RelatedMsg")]
        public string RelatedMsg { get; set; }
        [XmlAttribute(AttributeName = "SyncMode")]
        public string SyncMode { get; set; }
        [XmlAttribute(AttributeName = "Priority")]
        public string Priority { get; set; }
        [XmlAttribute(AttributeName = "Security")]
        public string Security { get; set; }
    }

    [XmlRoot(ElementName = "MessageCategory")]
    public class MessageCategory
    {
        [XmlElement(ElementName = "MessageItem")]
        public List<MessageItem> MessageItem { get; set; }
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
    }

    [XmlRoot(ElementName = "MapItem")]
    public class MapItem
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
        [XmlAttribute(AttributeName = "AliasName")]
        public string AliasName { get; set; }
    }

    [XmlRoot(ElementName = "TableMapping")]
    public class TableMapping
    {
        [XmlElement(ElementName = "Item")]
        public List<Item> Item { get; set; }
    }

    [XmlRoot(ElementName = "IDMappingTable")]
    public class IDMappingTable
    {
        [XmlElement(ElementName = "MapItem")]
        public List<MapItem> MapItem { get; set; }
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "BitValue")]
        public string BitValue { get; set; }
        [XmlAttribute(AttributeName = "ApplyTo")]
        public string ApplyTo { get; set; }
    }

    [XmlRoot(ElementName = "MessageIDMappingTable")]
    public class MessageIDMappingTable
    {
        [XmlElement(ElementName = "MessageCategory")]
        public List<MessageCategory> MessageCategory { get; set; }
    }

    [XmlRoot(ElementName = "Category")]
    public class Category
    {
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
        /// <summary>
        /// Written before the IDMappingTable and MessageIDMappingTable elements, as serialization
        /// follows declaration order; a null value is left out of the output.
        /// </summary>
        [XmlElement(ElementName = "TableMapping")]
        public TableMapping TableMapping { get; set; }
        /// <summary>
        /// Several IDMappingTable elements under one Category all collect here, with no wrapper
        /// element between them.
        /// </summary>
        [XmlElement(ElementName = "IDMappingTable")]
        public List<IDMappingTable> IDMappingTable { get; set; }
        [XmlElement(ElementName = "MessageIDMappingTable")]
        public MessageIDMappingTable MessageIDMappingTable { get; set; }
    }

    /// <summary>
    /// Only this class serves as the document root; the XmlRoot names on the other classes matter
    /// only when they are serialized on their own.
    /// </summary>
    [XmlRoot(ElementName = "IDMapping")]
    public class IDMapping
    {
        [XmlElement(ElementName = "Category")]
        public List<Category> Category { get; set; }
    }


}
