/*
 * Maps a migration job file onto objects with XmlSerializer and reads or writes the file whole.
 * The root element Migration holds one Env, one JobStatus, one JobErrorInfo and one JobInfo, and
 * the last two wrap repeated ErrorJob and Job elements. Every attribute and text value is kept as
 * a string, so ids, times and counts are not parsed here and callers must convert them.
 * JobXmlUtil.ReadFromFile turns a file into a Migration tree, and WriteToFile writes a tree back
 * in place of the file.
 */
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AlmeZo.CALLEDOR.Migration
{
    /// <summary>
    /// Ex:
    /// <Env run_on_version="*">
    /// <JobStatus lastUpdateTime="2019-04-24 11:01:26" msgMaxAliveInDay="7">
    /// <CurrentJobID>5</CurrentJobID>
    /// </JobStatus>
    /// <JobErrorInfo>
    /// <ErrorJob id="1">DB_UpgradeSchema_SaaS</ErrorJob>
    /// </JobErrorInfo>
    /// <JobInfo>
    /// <Job id="1" type="SQL" on_fail_jobid="11">checkSQLConnection</Job>
    /// <Job id="2" type="SQL">DB_UpgradeSchema_SaaS</Job>
    /// <Job id="3500" type="SQL" on_fail_jobid="11">db_ControlManager.dbo.sp_Template</Job>
    /// <Job id="13" type="SQL">
    /// DB_GetProductServer '480'
    /// </Job>
    /// <Job id="15" type="CMD">cmd.exe /c windiff.exe PUG_Roles.xml PUG_Roles_go.xml > aa.txt</Job>
    /// </JobInfo>
    /// </Env>
    /// <JobInfo>
    /// <Job id="1" type="SQL" on_fail_jobid="11">checkSQLConnection_SaaS</Job>
    /// id : job ID
    /// type : SQL or CMD
    /// on_fail_jobid : when the job fails, go back on_fail_jobid
    ///</JobInfo>
    ///</Env>
    /// </summary>
    [XmlRoot(ElementName = "Env")]
    public class Env
    {
        /// <summary>
        /// Read from the run_on_version attribute of the Env element, as raw text.
        /// </summary>
        [XmlAttribute(AttributeName = "run_on_version")]
        public string Run_on_version { get; set; }
    }

    [XmlRoot(ElementName = "JobStatus")]
    public class JobStatus
    {
        /// <summary>
        /// Kept as text, so a value such as 5 arrives as the string "5"; an absent element leaves
        /// it null.
        /// </summary>
        [XmlElement(ElementName = "CurrentJobID")]
        public string CurrentJobID { get; set; }

        [XmlAttribute(AttributeName = "lastUpdateTime")]
        public string LastUpdateTime { get; set; }

        [XmlAttribute(AttributeName = "msgMaxAliveInDay")]
        public string MsgMaxAliveInDay { get; set; }
    }

    [XmlRoot(ElementName = "ErrorJob")]
    public class ErrorJob
    {

        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        [XmlText]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "JobErrorInfo")]
    public class JobErrorInfo
    {
        /// <summary>
        /// Each ErrorJob element that sits directly under JobErrorInfo becomes one list item, with
        /// no extra wrapper element between them.
        /// </summary>
        [XmlElement(ElementName = "ErrorJob")]
        public List<ErrorJob> ErrorJob { get; set; }
    }

    [XmlRoot(ElementName = "Job")]
    public class Job
    {

        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Id of the job to go back to when this job fails, kept as text; it is null when the
        /// attribute is absent.
        /// </summary>
        [XmlAttribute(AttributeName = "on_fail_jobid")]
        public string On_fail_jobid { get; set; }

        [XmlAttribute(AttributeName = "run_on_version")]
        public string Run_on_version { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Element content, which is the SQL statement or command line to run, taken as written in
        /// the file.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "JobInfo")]
    public class JobInfo
    {
        /// <summary>
        /// Each Job element directly under JobInfo becomes one list entry, in file order.
        /// </summary>
        [XmlElement(ElementName = "Job")]
        public List<Job> Job { get; set; }
    }

    /// <summary>
    /// Root element the serializer expects, so a file whose root element is not Migration fails to
    /// deserialize.
    /// </summary>
    [XmlRoot(ElementName = "Migration")]
    public class Migration
    {

        [XmlElement(ElementName = "Env")]
        public Env Env { get; set; }

        [XmlElement(ElementName = "JobStatus")]
        public JobStatus JobStatus { get; set; }

        [XmlElement(ElementName = "JobErrorInfo")]
        public JobErrorInfo JobErrorInfo { get; set; }

        [XmlElement(ElementName = "JobInfo")]
        public JobInfo JobInfo { get; set; }
    }

    /// <summary>
    /// Handle the XML contect of Job.xml
    /// </summary>
    public class JobXmlUtil
    {
        private static log4net.ILog m_log = Logger.Instance;

        public static Migration ReadFromFile(string strMigJobXmlFile)
        {
            // The whole file is loaded into memory before parsing, and a missing file makes
            // File.ReadAllText throw before the serializer is built.
            StringReader sringReader = new StringReader(File.ReadAllText(strMigJobXmlFile));
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(Migration));

            // Malformed XML or a root other than Migration makes Deserialize throw
            // InvalidOperationException, and child elements that are absent leave the matching
            // properties null.
            return (Migration)xs.Deserialize(sringReader);
        }

        public static void WriteToFile(string strMigJobXmlFile, Migration oMigSettings)
        {
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(Migration));
            // FileMode.Create truncates an existing file, so the written tree replaces the
            // previous content completely; the using block closes the stream before the method
            // returns.
            using (Stream fs = File.Open(strMigJobXmlFile, FileMode.Create))
            {
                xs.Serialize(fs, oMigSettings);
            }
        }
    }
}
