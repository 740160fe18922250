/*
 * Defines XmlSerializer classes for a log metadata document rooted at document, with
 * ExtractorTypes/Type and Logs/Log lists. It also defines LogMetaQuery, which reads the same kind
 * of file through XPath instead. Each Log holds repeated Processing elements, and each of those
 * has a Parsing extractor list and a ProcessingStatement of SQL and parameters. LogMetaQuery
 * builds an XmlQuery from the file once and answers two queries: all declared extractor type
 * values, and the distinct extractor types listed for two specific MsgID values.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml;
using Wintellect.PowerCollections;

namespace AlmeZo.CALLEDOR.Utilities.XmlUtility
{
    public class XmlWrapperException : UtilityException
    {
        public XmlWrapperException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Represent a Extractor Type , e.x <Type name="date" value="0"/>
    /// </summary>
    [Serializable]
    public class ExtractorType
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name;

        [XmlAttribute(AttributeName = "value")]
        public string Value;

        [XmlElement]
        public string TypeList;
    }

    /// <summary>
    ///  Represent the Parsing of a log, e.x <Parsing> <ExtractorsTypeList>14 3 10 7 5 0</ExtractorsTypeList></Parsing>
    /// </summary>
    [Serializable]
    public class ParsingType
    {
        [XmlElement]
        public string ExtractorsTypeList;
    }

    /// <summary>
    /// <Parameter UsageType="condition"><ParameterPositionList>0 3 5</ParameterPositionList></Parameter>
    /// </summary>
    [Serializable]
    public class ParameterType
    {
        [XmlAttribute]
        public string UsageType;

        [XmlElement]
        public string ParameterPositionList;
    }

    [Serializable]
    public class ProcessingStatementType
    {
        [XmlElement]
        public string SQL;

        [XmlElement]
        public ParameterType Parameter = new ParameterType();
    }

    [Serializable]
    public class Processing
    {
        [XmlAttribute()]
        public int MajorVersion;
        [XmlAttribute()]
        public int MinorVersion;

        /// <summary>
        /// XmlSerializer requires an Order on every element member once any member of the class has
        /// one, so a new element added here needs its own Order.
        /// </summary>
        [XmlElement(Order = 0)]
        public ParsingType Parsing
        {
            get
            {
                return m_parsing;
            }
            set
            {
                m_parsing = value;
            }
        }

        /// <summary>
        /// Not serialized itself; it reads and writes Parsing.ExtractorsTypeList directly, so it
        /// depends on Parsing staying non-null, as the field initializer leaves it.
        /// </summary>
        [XmlIgnore]
        public string ParsingString
        {
            get
            {
                return Parsing.ExtractorsTypeList;
            }
            set
            {
                Parsing.ExtractorsTypeList = value;
            }
        }

        [XmlElement(Order = 1)]
        public ProcessingStatementType ProcessingStatement = new ProcessingStatementType();
        ParsingType m_parsing = new ParsingType();
    }

    [Serializable]
    public class Log
    {
        [XmlAttribute()]
        public int MsgID;

        [XmlAttribute()]
        public string MsgType;

        /// <summary>
        /// With no wrapper element, each Processing child of a Log becomes one list entry.
        /// </summary>
        [XmlElement("Processing")]
        public List<Processing> Processings = new List<Processing>();
    }

    [XmlRoot("document", Namespace = "", IsNullable = false)]
    public class LogMeta
    {
        /// <summary>
        /// declaration all extractor types
        /// </summary>
        [XmlArray("ExtractorTypes")]
        [XmlArrayItem("Type", typeof(ExtractorType))]
        public List<ExtractorType> ExtractorTypes = new List<ExtractorType>();

        /// <summary>
        /// declaration all logs
        /// </summary>
        [XmlArray("Logs")]
        [XmlArrayItem("Log", typeof(Log))]
        public List<Log> Logs = new List<Log>();
    }

    /*
     * LogMetaQuery uses XPath to find data
     * * */
    public class LogMetaQuery
    {

        private XmlQuery m_xmlQuery;
        /// <summary>
        /// Create LogMetaQuery instance from file
        /// </summary>
        /// <param name="file">the file of Log_Meta.Xml</param>
        public LogMetaQuery(string file)
        {
            m_xmlQuery = new XmlQuery(file);
        }


        /// <summary>
        /// Get ExtractorType  value of definition
        /// </summary>
        /// <param name="typeList">the result of all TYPE value</param>
        public void GetTypeIDs(List<int> typeList)
        {
            if (typeList == null)
                typeList = new List<int>();
            // Each value attribute of any Type element is read through number(), truncated to int
            // and appended in document order. The caller's list is not cleared first.
            XmlQuery.EvalInt evalInt = delegate(int typeValue)
            {
                typeList.Add(typeValue);
            };
            m_xmlQuery.Select(@"//Type/@value", evalInt);

        }
        /// <summary>
        /// Get ExtractorsTypeList of NRS log and CAV log logs
        /// </summary>
        /// <param name="typeList">the extractor type list of NRS and CAV log</param>
        public void Get_NRSandCAV_ExtractorsTypeList(out List<int> typeList)
        {
            typeList = new List<int>();
            // The set keeps each type once across all matching logs. For example, lists 14 3 10
            // and 3;7 give 14, 3, 10 and 7, in no guaranteed order.
            Set<int> types = new Set<int>();
             XmlQuery.EvalString evalStr = delegate(string typeValue)
             {
                 // Splits on spaces and semicolons and skips the empty pieces that doubled
                 // separators leave; a non-numeric piece makes int.Parse throw out of the method.
                 foreach (string strTypeV in typeValue.Split(new char[] { ' ', ';' }))
                 {
                     if (strTypeV == "")
                         continue;
                     types.Add(int.Parse(strTypeV));
                 }
             };
             // Selects the Log elements for the two MsgID values, then reads every
             // Processing/Parsing/ExtractorsTypeList under each one as a string.
             m_xmlQuery.Select(m_xmlQuery.Select("//Log[@MsgID=1725 or @MsgID=1723]"), "Processing/Parsing/ExtractorsTypeList", evalStr);
             foreach (int type in types)
             {
                 typeList.Add(type);
             }
        }

    }

}
