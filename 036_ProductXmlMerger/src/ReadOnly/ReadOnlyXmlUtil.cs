/*
 * Reads a UI and REST resource document into a tmcm object and writes one back, replacing the
 * target file with UTF-8 XML that has no extra namespace declarations on its root.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ProductXmlMerger.ReadOnly
{
    class ReadOnlyXmlUtil
    {
        public static tmcm ReadFromFile(string strAuditingXmlFile)
        {

            // The whole file is loaded into memory as a string before parsing; a missing file or
            // unreadable path throws here.
            StringReader srTextReader   =   new StringReader(File.ReadAllText(strAuditingXmlFile));
            XmlSerializer serializer    =   new XmlSerializer(typeof(tmcm));

            return (tmcm)serializer.Deserialize(srTextReader);
        }


        public static void WriteToFile(string strAuditingXmlFile, tmcm nMigReport)
        {


            XmlSerializer serializer                = new XmlSerializer(typeof(tmcm));
            XmlSerializerNamespaces serial_namespace= new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            Encoding a_encoder = Encoding.GetEncoding("utf-8");

            using (StreamWriter sw = new StreamWriter(strAuditingXmlFile, false, a_encoder))
            {

                serializer.Serialize(sw, nMigReport, serial_namespace);
            }

        }
    }
}
