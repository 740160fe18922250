/*
 * Reads a CMEF schedule-job settings file into a ScheduleJobSetting object and writes one back;
 * the write replaces the whole file with UTF-8 XML whose root has no xsi or xsd namespace
 * declarations.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ProductXmlMerger.CMEFScheduleJob
{
    internal class ScheduleJobXmlUtil
    {
        public static ScheduleJobSetting ReadFromFile(string strXmlFile)
        {

            // Reads the whole file as text first; a missing file throws before any XML is parsed,
            // and malformed XML throws from Deserialize.
            StringReader srTextReader   =   new StringReader(File.ReadAllText(strXmlFile));
            XmlSerializer serializer    =   new XmlSerializer(typeof(ScheduleJobSetting));

            return (ScheduleJobSetting)serializer.Deserialize(srTextReader);
        }


        public static void WriteToFile(string strXmlFile, ScheduleJobSetting oXml)
        {


            XmlSerializer serializer                = new XmlSerializer(typeof(ScheduleJobSetting));
            XmlSerializerNamespaces serial_namespace= new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            Encoding a_encoder = Encoding.GetEncoding("utf-8");

            using (StreamWriter sw = new StreamWriter(strXmlFile, false, a_encoder))
            {
                serializer.Serialize(sw, oXml, serial_namespace);
            }

        }
    }
}
