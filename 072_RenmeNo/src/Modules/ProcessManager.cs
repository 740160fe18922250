/*
 * Maps an XML document for XmlSerializer: a ProcessManager root with a RelativePath attribute and
 * repeated Process child elements, each describing one process entirely through attributes.
 */
using System.Xml.Serialization;

namespace RenmeNo.Modules
{
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class ProcessManager
    {
        [XmlElement(ElementName = "Process")]
        public ProcessManagerProcess[] Process { get; set; }

        [XmlAttribute(AttributeName = "RelativePath")]
        public string RelativePath { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class ProcessManagerProcess
    {
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
        [XmlAttribute(AttributeName = "Filename")]
        public string Filename { get; set; }
        [XmlAttribute(AttributeName = "CommandLine")]
        public string CommandLine { get; set; }
        /// <summary>
        /// WaitingTime and Order are bytes, so their attribute values must be whole numbers from 0
        /// to 255 or deserialization fails.
        /// </summary>
        [XmlAttribute(AttributeName = "WaitingTime")]
        public byte WaitingTime { get; set; }
        [XmlAttribute(AttributeName = "Priority")]
        public string Priority { get; set; }
        [XmlAttribute(AttributeName = "Order")]
        public byte Order { get; set; }
    }

}
