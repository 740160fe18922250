// Declared in no part: the XML classes of the product profile file, written from their caller (ProductProfileXmlWrapper,
// which deserializes the file into them with XmlSerializer), with the element and attribute names its constants give:
// <ProductInfos><ProductInfo Type= Category=><ProductVersionInfo Language= MenuVersion= TargetVersion=>
//   <CommandInfo><CommandItem Command= Category= .../></CommandInfo><ConfigurationInfo><SettingItem DataID= .../></ConfigurationInfo>
// (101's QuariVo.ProductInfos reads the profile's licence part in another shape.)
using System.Xml.Serialization;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    [XmlRoot("ProductInfos")]
    public class ProductInfos
    {
        [XmlElement("ProductInfo", typeof(ProductInfosProductInfo))]
        public object[] Items;
    }

    public class ProductInfosProductInfo
    {
        [XmlAttribute] public string Type;
        [XmlAttribute] public string Category;
        [XmlElement("ProductVersionInfo")] public ProductInfosProductInfoProductVersionInfo[] ProductVersionInfo;
    }

    public class ProductInfosProductInfoProductVersionInfo
    {
        [XmlAttribute] public string Language;
        [XmlAttribute] public string MenuVersion;
        [XmlAttribute] public string TargetVersion;
        [XmlArray("CommandInfo"), XmlArrayItem("CommandItem")] public CommandItem[] CommandInfo;
        [XmlArray("ConfigurationInfo"), XmlArrayItem("SettingItem")] public SettingItem[] ConfigurationInfo;
    }

    public class CommandItem
    {
        [XmlAttribute] public string AccessPrivilege;
        [XmlAttribute] public string Category;
        [XmlAttribute] public string CCGIAlias;
        [XmlAttribute] public string Command;
        [XmlAttribute] public string CommandLevel;
        [XmlAttribute] public string GroupSetting;
        [XmlAttribute] public string MenuOrder;
        [XmlAttribute] public string Page;
        [XmlAttribute] public string SystemCommand;
        [XmlAttribute] public string UIModule;
        [XmlAttribute("Language")] public string languageField;
    }

    public class SettingItem
    {
        [XmlAttribute] public string DataID;
        [XmlAttribute] public string StrID;
        [XmlAttribute] public string CmdID;
        [XmlAttribute] public string Version;
        [XmlAttribute] public string SupportToVersion;
        [XmlAttribute] public string LanguageNeutral;
    }
}
