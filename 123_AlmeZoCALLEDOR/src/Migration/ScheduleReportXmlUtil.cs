using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace AlmeZo.CALLEDOR.Migration
{
    #region ScheduleReportXmlUtil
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

        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }

        [XmlElement(ElementName = "P")]
        public List<P> P { get; set; }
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

    /// <summary>
    /// A second mapping of the same Document element. It reads the nested Group items, including
    /// ReportName, that Document/MSG does not model.
    /// </summary>
    [XmlRoot("Document")]
    public class DocumentRoot
    {
        [XmlElement("MSG")]
        public ProfileMsg Msg { get; set; }
    }
    public class ProfileMsg
    {
        [XmlElement("Group")]
        public List<ProfileGroup> Groups { get; set; }
    }

    public class ProfileGroup
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlElement("P")]
        public List<TemplatePTag> PTagItems { get; set; }

        [XmlElement("ReportName")]
        public TemplateReportName ReportName { get; set; }
    }

    public class TemplatePTag
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }
    }

    public class TemplateReportName
    {
        [XmlText]
        public string InnerText { get; set; }
    }

    public class ScheduleReportXmlUtil
    {
        #region StringWriter encoding
        /// <summary>
        /// StringWriter reports UTF-16 by default, which would put encoding="utf-16" into the XML
        /// declaration. Overriding Encoding makes the declaration say utf-8.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
        #endregion

        private static log4net.ILog m_log = Logger.Instance;

        /// <summary>
        /// Takes the XML text itself, not a file path, despite the parameter name.
        /// </summary>
        public static Document ReadFromString(string strMigReportXmlFile)
        {
            StringReader sringReader = new StringReader(strMigReportXmlFile);
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(Document));

            return (Document)xs.Deserialize(sringReader);
        }

        /// <summary>
        /// Input object will be converted into XML raw string,
        /// and it can be parsed by scheduleReport.js
        /// We set main tags as follows, but SchdeulReports.js read only some tags.
        /// <Document DstID="Deep_Security_Manager" SrcID="*" DstType="Plugin" SrcType="Manager" Version="1.0">
        /// <MSG Type="Req">
        /// <Group Type="Config">
        ///    <P Name="Subject" Value="" />
        ///    <P Name="ReportDateYear" Value="2018" />
        ///    <P Name="ReportDateMonth" Value="10" />
        ///    <P Name="ReportDateDay" Value="25" />
        ///    <P Name="ReportDateHour" Value="16" />
        ///    <P Name="ReportDateMin" Value="45" />
        /// </Group>
        /// <Group Type="Target">
        ///     <P Name="ItemCount" Value="9" />
        ///     <P Name="1" Value="ALL" />
        /// </Group>
        /// <Group Type="Filter">
        ///     <P Name="FilterCount" Value="0" />
        ///     <P Name="Filter" Value="" />
        /// </Group>
        /// <Group Type="Notification">
        ///     <P Name="Subject" Value="Template Report Subject" />
        ///     <P Name="ToCount" Value="0" />
        /// </Group>
        /// <Group Type="Task">
        ///     <P Name="Type" Value="1" />
        ///     <P Name="ScheduleTypeWeekly" Value="2" />
        ///     <P Name="ScheduleTypeMonthly" Value="3" />
        /// </Group>
        /// <Group Type="ReportType">
        ///     <P Name="Name" Value="Profile Predefined Report Security Statistics" />
        /// </Group>
        /// <P Name="IsEdited" Value="1" />
        /// <P Name="ProfileNames" Value="Profile Predefined Report Security Statistics" />
        /// <P Name="Language" Value="en_US" />
        /// <P Name="IsEncrypted" Value="1" />
        /// <ReportName>Scheduled Report Security Statistics</ReportName>
        /// </MSG>
        /// </Document>
        /// </summary>
        /// <param name="oMigReport"></param>
        /// <returns></returns>
        public static string ConvertXmlToString(Document oMigReport)
        {

            //Create the sreialize object
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(Document));

            string strMigReport;

            //Convert the object instance into a stream.
            using (StringWriter writer = new Utf8StringWriter())
            {
                xs.Serialize(writer, oMigReport);

                strMigReport = writer.ToString();
            }
            return strMigReport;
        }
    }



    #endregion

}
