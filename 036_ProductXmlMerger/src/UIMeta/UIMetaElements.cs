using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProductXmlMerger.UIMeta
{
    // UIMeta.xml elements the merge carries through, written from the attributes the ad-hoc query
    // reader (002 UIMetaQuery) reads from them.
    public class Param
    {
        [XmlAttribute("name")] public string Name { get; set; }
        [XmlAttribute("value")] public string Value { get; set; }
    }

    public class HiddenField
    {
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlAttribute("FieldID")] public string FieldID { get; set; }
        [XmlAttribute("ASC")] public string ASC { get; set; }
    }

    public class CriteriaControl
    {
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlAttribute("ValueSetID")] public string ValueSetID { get; set; }
    }

    public class OperatorAssociation
    {
        [XmlElement("OperatorItem")] public List<OperatorItem> OperatorItem { get; set; }
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("DefaultOpID")] public string DefaultOpID { get; set; }
    }

    public class FunctorAssociation
    {
        [XmlElement("FunctorItem")] public List<FunctorItem> FunctorItem { get; set; }
        [XmlAttribute("id")] public string Id { get; set; }
    }

    public class Functor
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("value")] public string Value { get; set; }
        [XmlAttribute("ParameterNum")] public string ParameterNum { get; set; }
    }
}
