using System.Xml.Serialization;

namespace AlmeZo.CALLEDOR.MSReportCmd
{
    /// A UISET/GROUP of ReportTemplateProfile.xml: a report type (ID) and output format whose
    /// SUBGROUPs each name a report type to render again in its own format (UISETAdapter.QueryMultipleReport).
    public class UISETGroup
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("FORMAT")]
        public string IsFormat { get; set; }
        [XmlElement("SUBGROUP")]
        public UISETSubgroup[] Subgroups { get; set; }
    }

    public class UISETSubgroup
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlElement("EXTENSION")]
        public UISETSubgroupExtension Extension { get; set; }
    }

    /// A P element (Name, Value) of a profile Group. 123's TemplatePTag (Migration/ScheduleReportXmlUtil.cs)
    /// has this shape, but that file needs 123's program classes (Logger, MigrationJobMaster).
    public class TemplatePTag
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Value")]
        public string Value { get; set; }
    }
}
