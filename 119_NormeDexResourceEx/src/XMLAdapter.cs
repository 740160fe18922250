/*
 * Reads an XML config file into a tree of classes mapped by XmlSerializer attributes, then returns
 * the short or long datetime format text stored under Document, GlobalObject and DatetimeObject.
 * LoadConfig must run before either getter, and until a file has been read both getters return an
 * empty string. The class nesting mirrors the element path the getters walk.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace NormeDex.ResourceEx
{
    [XmlRoot("Document")]
    public class DocumentRoot
    {
        [XmlElement("GlobalObject")]
        public GlobalObject GlobalObject { get; set; }
    }

    // Global Object
    public class GlobalObject
    {
        [XmlElement("DatetimeObject")]
        public DatetimeObject DatetimeObject { get; set; }
    }

    // Global Object -> Datetime Object
    public class DatetimeObject
    {
        [XmlElement("ShortFormat")]
        public ShortFormat ShortFormat { get; set; }

        [XmlElement("LongFormat")]
        public LongFormat LongFormat { get; set; }
    }

    // shortFormat
    public class ShortFormat
    {
        /// <summary>
        /// XmlText binds the element's inner text, not an attribute or child element, to Format.
        /// </summary>
        [XmlText]
        public string Format { get; set; }
    }

    // longFormat
    public class LongFormat
    {
        [XmlText]
        public string Format { get; set; }
    }

    // XMLAdapter
    public class XMLAdapter
    {
        /// <summary>
        /// Stays null until LoadConfig reads a file, which the getters check to fall back to an
        /// empty string.
        /// </summary>
        private DocumentRoot m_config = null;

        public DocumentRoot Config => m_config;

        /// <summary>
        /// load config from configPath
        /// </summary>
        /// <param name="configPath">xml file path</param>
        public void LoadConfig(string configPath)
        {
            // An empty path or a missing file is skipped without raising, leaving any config
            // loaded earlier in place.
            if (!string.IsNullOrEmpty(configPath) && File.Exists(configPath))
            {
                using (StreamReader rd = new StreamReader(configPath))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(DocumentRoot));
                    this.m_config = (DocumentRoot)xmlSerializer.Deserialize(rd);
                }
            }
        }

        /// <summary>
        /// get long datetime format
        /// </summary>
        /// <returns>long datetime format</returns>
        public string GetLongDatetimeFormat()
        {
            string datetimeFormat = string.Empty;
            if (m_config != null)
            {
                // For a file containing LongFormat with the text yyyy/M/d hh:mm:ss tt, this
                // returns exactly that text.
                datetimeFormat = this.m_config.GlobalObject.DatetimeObject.LongFormat.Format;
            }

            return datetimeFormat;
        }

        /// <summary>
        /// get short datetime format
        /// </summary>
        /// <returns>short datetime format</returns>
        public string GetShortDatetimeFormat()
        {
            string datetimeFormat = string.Empty;
            if (m_config != null)
            {
                datetimeFormat = this.m_config.GlobalObject.DatetimeObject.ShortFormat.Format;
            }

            return datetimeFormat;
        }
    }
}
