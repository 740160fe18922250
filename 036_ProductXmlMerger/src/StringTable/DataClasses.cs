/*
 * Maps a string-table XML document onto classes nested as StringTables, Language, Category,
 * StringTable and String, and reads or rewrites such a document whole through StringTableXmlUtil.
 * ReadFromFile turns a file into this object tree; after callers change the lists, WriteToFile
 * replaces the target file with the tree. Every attribute is kept as raw text, so no value,
 * BitValue included, is parsed or checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ProductXmlMerger.StringTable
{
    /// <summary>
    /// Within this namespace String means this class, not System.String, so List&lt;String&gt;
    /// below holds these entries; the lowercase keyword string still means System.String.
    /// </summary>
    [XmlRoot(ElementName = "String")]
    public class String
    {
        [XmlAttribute(AttributeName = "ID")]
        public string ID { get; set; }
        [XmlAttribute(AttributeName = "DisplayName")]
        public string DisplayName { get; set; }
        [XmlAttribute(AttributeName = "Comment")]
        public string Comment { get; set; }
        [XmlAttribute(AttributeName = "AliasName")]
        public string AliasName { get; set; }
    }

    [XmlRoot(ElementName = "StringTable")]
    public class StringTable
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "String")]
        public List<String> String { get; set; }
        [XmlAttribute(AttributeName = "BitValue")]
        public string BitValue { get; set; }
    }

    [XmlRoot(ElementName = "Category")]
    public class Category
    {
        [XmlElement(ElementName = "StringTable")]
        public List<StringTable> StringTable { get; set; }
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
    }

    [XmlRoot(ElementName = "Language")]
    public class Language
    {
        [XmlElement(ElementName = "Category")]
        public List<Category> Category { get; set; }
        [XmlAttribute(AttributeName = "Type")]
        public string Type { get; set; }
    }

    [XmlRoot(ElementName = "StringTables")]
    public class StringTables
    {
        [XmlElement(ElementName = "Language")]
        public List<Language> Language { get; set; }
    }

    class StringTableXmlUtil
    {
        //读取指定的XML文件，并返回StringTables类的实例
        static public StringTables ReadFromFile(string strAuditingXmlFile)
        {
            // File.ReadAllText decodes the file before parsing, so the encoding named in the XML
            // declaration is not used; a missing file throws here.
            System.IO.StringReader readxml =
                new System.IO.StringReader(System.IO.File.ReadAllText(strAuditingXmlFile));
            XmlSerializer serializer = new XmlSerializer(typeof(StringTables));
            return (StringTables)serializer.Deserialize(readxml);
        }

        //将类实例序列化，存储为指定的XML文件
        static public void WriteToFile(string strAuditingXmlFile, StringTables nMigReport)
        {
            //创建XmlSerializer对象；
            XmlSerializer serializer = new XmlSerializer(typeof(StringTables));
            //创建XmlSerializerNamespaces 并添加一个空的命名空间:
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { System.Xml.XmlQualifiedName.Empty });
            System.Text.Encoding utf8WithoutBom = System.Text.Encoding.GetEncoding("utf-8");
            // Append is false, so an existing file is replaced rather than extended.
            using (StreamWriter stream = new StreamWriter(strAuditingXmlFile, false, utf8WithoutBom))
            {
                // Passing only the empty namespace stops the serializer from adding xmlns:xsi and
                // xmlns:xsd declarations to the root element.
                serializer.Serialize(stream, nMigReport, ns);
            }
        }
    }
}
