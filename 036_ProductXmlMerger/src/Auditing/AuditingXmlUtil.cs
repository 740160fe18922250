/*
 * Loads an audit event file into a TMCM object and saves one back as UTF-8 XML, so a file can be
 * read, changed in memory and written back.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ProductXmlMerger.Auditing
{
    class AuditingXmlUtil
    {
        public static TMCM ReadFromFile(string strAuditingXmlFile)
        {

            StringReader srTextReader   =   new StringReader(File.ReadAllText(strAuditingXmlFile));
            XmlSerializer serializer    =   new XmlSerializer(typeof(TMCM));

            return (TMCM)serializer.Deserialize(srTextReader);
        }


        public static void WriteToFile(string strAuditingXmlFile, TMCM nMigReport)
        {


            XmlSerializer serializer                = new XmlSerializer(typeof(TMCM));
            // An empty prefix-to-namespace entry stops the serializer adding the xsi and xsd
            // namespace declarations to the root.
            XmlSerializerNamespaces serial_namespace= new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            Encoding a_encoder = Encoding.GetEncoding("utf-8");

            // Passing false truncates an existing file rather than appending to it.
            using (StreamWriter sw = new StreamWriter(strAuditingXmlFile, false, a_encoder))
            {

                serializer.Serialize(sw, nMigReport, serial_namespace);
            }

        }
    }
}
