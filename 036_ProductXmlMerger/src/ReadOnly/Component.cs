using System.Xml.Serialization;

namespace ProductXmlMerger.ReadOnly
{
    // A page's <component elementID="..." type="..."/> in PermissionControl.xml (the attributes
    // PermissionControlXmlWrapper reads).
    public class Component
    {
        [XmlAttribute("elementID")] public string ElementID { get; set; }
        [XmlAttribute("type")] public string Type { get; set; }
    }
}
