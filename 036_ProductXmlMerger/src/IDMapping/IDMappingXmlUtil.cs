/*
 * Reads an ID-mapping file into an IDMapping tree and writes one back as UTF-8 XML, overwriting
 * the target file.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ProductXmlMerger.IDMapping
{
    class IDMappingXmlUtil
    {
        /// <summary>
        /// Elements and attributes the model lacks are skipped on read, so they are missing from
        /// any file written from the result.
        /// </summary>
        public static IDMapping ReadFromFile(string strAuditingXmlFile)
        {

            StringReader srTextReader   =   new StringReader(File.ReadAllText(strAuditingXmlFile));
            XmlSerializer serializer    =   new XmlSerializer(typeof(IDMapping));

            return (IDMapping)serializer.Deserialize(srTextReader);
        }


        public static void WriteToFile(string strAuditingXmlFile, IDMapping nMigReport)
        {


            XmlSerializer serializer                = new XmlSerializer(typeof(IDMapping));
            // Suppresses the default xsi and xsd namespace declarations.
            XmlSerializerNamespaces serial_namespace= new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            Encoding a_encoder = Encoding.GetEncoding("utf-8");

            using (StreamWriter sw = new StreamWriter(strAuditingXmlFile, false, a_encoder))
            {

                serializer.Serialize(sw, nMigReport, serial_namespace);
            }

        }
    }
}
