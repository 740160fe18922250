using System.Xml.Serialization;

namespace ProductXmlMerger.ApexCentralScheduleJobSetting
{
    // A product's step in ApexCentralScheduleJobSetting.xml (written from Program.cs):
    // <JobStep type="1|2" name="..." functionName="..." dllName="..."/>
    public class JobStep
    {
        [XmlAttribute] public int type { get; set; }
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute] public string functionName { get; set; }
        [XmlAttribute] public string dllName { get; set; }
    }
}
