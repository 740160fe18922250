/*
 * Maps a schedule-job settings document: a root of repeated Job elements, each with an integer id
 * attribute and repeated JobStep children.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProductXmlMerger.ApexCentralScheduleJobSetting
{
    [XmlRoot(ElementName = "ScheduleJobSetting")]
    public class ScheduleJobSetting
    {
        /// <summary>
        /// Starts empty, so a document with no Job elements reads as an empty list, not null.
        /// </summary>
        private List<Job> m_Job = new List<Job>();

        [XmlElement("Job")]
        public List<Job> job
        {
            get { return m_Job; }
            set { m_Job = value; }
        }
    }

    [XmlRoot(ElementName = "Job")]
    public class Job
    {
        [XmlAttribute(AttributeName = "id")]
        public int id { get; set; }

        private List<JobStep> m_JobStep = new List<JobStep>();

        [XmlElement("JobStep")]
        public List<JobStep> jobStep
        {
            get { return m_JobStep; }
            set { m_JobStep = value; }
        }
    }
}
