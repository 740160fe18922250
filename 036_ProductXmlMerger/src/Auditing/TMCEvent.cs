/*
 * Maps an audit event list: a TMCM root holding repeated EVENT elements, each carrying its id,
 * name and description as string attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProductXmlMerger.Auditing
{
    [XmlRoot(ElementName = "EVENT")]
    public class EVENT
    {
        /// <summary>
        /// Kept as text, so an id is written back exactly as read.
        /// </summary>
        [XmlAttribute(AttributeName = "EVENT_ID")]
        public string EVENT_ID { get; set; }
        [XmlAttribute(AttributeName = "EVENT_NAME")]
        public string EVENT_NAME { get; set; }
        [XmlAttribute(AttributeName = "Description")]
        public string Description { get; set; }
    }

    [XmlRoot(ElementName = "TMCM")]
    public class TMCM
    {
        [XmlElement(ElementName = "EVENT")]
        public List<EVENT> EVENT { get; set; }
    }


}
