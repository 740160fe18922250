/*
 * Loads an XML configuration into an object tree through XmlSerializer and answers lookups over
 * it. The Document root holds a UISET block of report groups and an MSG block of profile groups,
 * and the attributed classes here map those elements and attributes. LoadConfig must run first,
 * because every query reads the loaded tree. QueryMultipleReport reads the UISET side, while
 * QueryReportName and QueryPTagValueByName read the MSG side; the latter searches within one
 * ProfileGroup that the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace AlmeZo.CALLEDOR.MSReportCmd
{
    /// <summary>
    /// The root element is &lt;Document&gt;; if the UISET or MSG child is missing, its property
    /// stays null after deserialization.
    /// </summary>
    [XmlRoot("Document")]
    public class DocumentRoot
    {
        [XmlElement("UISET")]
        public UISET UISET { get; set; }
        [XmlElement("MSG")]
        public ProfileMsg Msg { get; set; }
    }
    public class UISET
    {
        [XmlElement("GROUP")]
        public UISETGroup[] Groups { get; set; }
    }

    public class ProfileMsg
    {
        [XmlElement("Group")]
        public ProfileGroup[] Groups { get; set; }
    }
    public class ProfileGroup
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }
        [XmlElement("P")]
        public TemplatePTag[] PTagItems { get; set; }
        [XmlElement("ReportName")]
        public TemplateReportName ReportName { get; set; }
        [XmlElement("SQL")]
        public TemplateSQL SQL { get; set; }
        [XmlElement("DataSource")]
        public TemplateDataSource DataSource { get; set; }
    }

    public class UISETSubgroupExtension
    {
        [XmlAttribute("FORMAT")]
        public string Format { get; set; }

        /// <summary>
        /// Holds the element's text as a raw string; nothing here converts it to a flag.
        /// </summary>
        [XmlText]
        public string IsEnable { get; set; }

    }

    public class TemplateReportName
    {
        [XmlText]
        public string InnerText { get; set; }
    }
    public class TemplateSQL
    {
        [XmlText]
        public string InnerText { get; set; }
    }
    public class TemplateDataSource
    {
        [XmlText]
        public string InnerText { get; set; }
    }
    public class UISETAdapter
    {
        /// <summary>
        /// Null until LoadConfig succeeds; a load that throws keeps the previous value.
        /// </summary>
        private DocumentRoot m_config = null;

        public DocumentRoot Config
        {
            get { return m_config; }
        }

        public void LoadConfig (string configUISET)
        {
            // A null or empty path and a missing file take the same branch, so the exception does
            // not tell the caller which case occurred.
            if (!string.IsNullOrEmpty (configUISET) && File.Exists (configUISET) )
            {
                using ( StreamReader reader = new StreamReader (configUISET) )
                {
                    XmlSerializer serializer = new XmlSerializer (typeof (DocumentRoot));
                    // Malformed XML makes Deserialize throw and leaves m_config unchanged; the
                    // using block still closes the reader.
                    m_config = ( DocumentRoot ) serializer.Deserialize (reader);
                }
            }
            else
            {
                Console.WriteLine ("The File {0} is not found", configUISET);
                // The missing file is reported as a NullReferenceException, so a handler for
                // file-not-found exceptions will not catch it.
                throw new System.NullReferenceException (string .Format ("The File {0} is not found", configUISET));
            }
        }

        /// <summary>
        /// Query multiple report by report type by giving output format
        /// </summary>
        /// <param name="reportType">ID of UISET/GROUP Element</param>
        /// <param name="format">Output format the report category must match</param>
        /// <returns></returns>
        public List<UISETSubgroup> QueryMultipleReport (string reportType, string format)
        {
            List<UISETGroup> queryGroups = new List<UISETGroup>();
            // ID and IsFormat must both match with exact, case-sensitive string equality; for
            // example, reportType "A" with format "PDF" skips a group whose IsFormat is "pdf".
            queryGroups = ( from g in m_config.UISET.Groups 
                            where g.ID == reportType && g.IsFormat == format
                            select g ).ToList();

            if (queryGroups.Count > 0)
            {
                // Only the first matching group is used, so later duplicates with the same ID and
                // format are ignored; its subgroups are copied into a new list.
                return queryGroups.FirstOrDefault().Subgroups.ToList();
            }
            return new List<UISETSubgroup>();
        }


        /// <summary>
        /// Query reportname in MSG block of the loaded config
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        public List<ProfileGroup> QueryReportName (string typeID)
        {
            List<ProfileGroup> queryGroups = new List<ProfileGroup>();
            // Unlike QueryMultipleReport, this returns every group whose Type matches, in document
            // order; if nothing matches, the result is an empty list.
            queryGroups = ( from g in m_config.Msg.Groups
                            where g.Type == typeID
                            select g ).ToList();
            if (queryGroups.Count > 0)
            {
                return queryGroups;
            }
            return new List<ProfileGroup>();
        }


        /// <summary>
        /// Query PTag value by giving Name
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public string QueryPTagValueByName (string Name, ProfileGroup profile)
        {
            List<TemplatePTag> queryGroups = new List<TemplatePTag>();
            // Throws if profile is null; when several P tags share the name, the first one's Value
            // is returned, and that value may itself be null.
            queryGroups = ( from g in profile.PTagItems
                            where g.Name == Name
                            select g ).ToList();
            if (queryGroups.Count > 0)
            {
                return queryGroups.FirstOrDefault().Value;

            }
            // When no tag matches, the result is an empty string, so callers cannot tell a missing
            // tag from one whose value is empty.
            return string.Empty;
        }
        
    }
}
