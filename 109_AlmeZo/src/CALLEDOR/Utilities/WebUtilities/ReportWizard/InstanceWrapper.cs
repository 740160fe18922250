using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    #region Exceptions

    /// <summary>
    /// Report Utility Exceptions
    /// </summary>
    public class ReportUtilityException : UtilityException
    {
        #region ctors
        public ReportUtilityException(string message) : base(message) { }
        #endregion
    }

    /// <summary>
    /// Report Template Exceptions
    /// </summary>
    public class ReportTemplateException : XmlWrapperException
    {
        #region ctors
        public ReportTemplateException(string message) : base(message) { }
        #endregion
    }

    /// <summary>
    /// Template Profile Query Exceptions
    /// </summary>
    public class TemplateProfileQueryException : XmlWrapperException
    {
        #region ctors
        public TemplateProfileQueryException(string message) : base(message) { }
        #endregion
    }

    #endregion

    /// <summary>
    /// Instance object, to present a cm report instance
    /// </summary>
    public class ReportInstance
    {
        #region Variables
        public string ID;
        public string Name;
        public DateTime DateFrom;
        public DateTime DateTo;
        public string[] EntityInfos;
        public string Recipients;
        public bool IsAttached = false;
        public string ReportID;
        public OutputFormat Format;
        public OutputOrientation Orientation;
        public string Issuer;
        public bool IsUseCalendarDay = false;
        public string NotifictionSubject;
        public string NotifictionBody;
        public DateTime SubmittedTime;
        private ProductScopeType m_ProductScopeType = ProductScopeType.ProductDirectory;
        public ProductScopeType ProductScopeType
        {
            get { return m_ProductScopeType; }
            set { m_ProductScopeType = value; }
        }
        private String m_IssuerGuid;
        #endregion

        #region ctors

        public ReportInstance() { }

        public ReportInstance(string id, string subid, string name,string issuer, 
            int format, int orientation, bool isattache, DateTime from, DateTime to)
        {
            this.ID = id;
            this.ReportID = subid;
            this.Name = name;
            this.Issuer = issuer;
            this.Format = (OutputFormat)format;
            this.Orientation = (OutputOrientation)orientation;
            this.IsAttached = isattache;
            this.DateFrom = from;
            this.DateTo = to;
            this.SubmittedTime = DateTime.Now;
            this.m_IssuerGuid = String.Empty;
            
        }

        public string IssuerGuid
        {
            get { return m_IssuerGuid; }
            set { m_IssuerGuid = value; }
        }

        public ReportInstance(string id, string subid, string name, string issuer,
            OutputFormat format, OutputOrientation orientation, bool isattache, DateTime from, DateTime to)
        {
            this.ID = id;
            this.ReportID = subid;
            this.Name = name;
            this.Issuer = issuer;
            this.Format = format;
            this.Orientation = orientation;
            this.IsAttached = isattache;
            this.DateFrom = from;
            this.DateTo = to;
            this.SubmittedTime = DateTime.Now;
        }

        #endregion

    }

    /// <summary>
    /// Instance Wrapper
    /// </summary>
    public class InstanceWrapper
    {
        #region Variables

        private SqlConnection m_conn;
        private SqlCommand m_scmd;
        private IConnectionString m_ConnStr;
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(InstanceWrapper));

        // Output format codes stored for v3.0 report instances
        private const int LegacyCsvFormat = 1;
        private const int LegacyRtfFormat = 4;
        private const int LegacyWordFormat = 14;
        private const int LegacyPdfFormat = 31;
        private const int LegacyExcelFormat = 36;
        private const int LegacyDatabaseFormat = 99;

		#endregion

        #region ctors
        public InstanceWrapper(IConnectionString connStr)
		{   
            InitLog4net();
            m_ConnStr = connStr;

            m_conn = new SqlConnection(m_ConnStr.GetConnectionString());
            m_scmd = new SqlCommand();
            m_scmd.Connection = m_conn;

        }

        private void InitLog4net()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation()));
        }
        #endregion

        #region APIs

        /// <summary>
        /// AP for Insert a schedule CM report instance into related table
        /// </summary>
        /// <param name="aReport">Specified CM report to be generated</param>
        /// <param name="dateFrom">The start date of report instance</param>
        public void InsertScheduleInstance(ReportProfile aReport,DateTime dateFrom)
        {
            DateTime nextSubmitTime;
            DateTime dateTo;
            
            if (aReport.IsUseCalendarDay)
            {
                // With calendar days both bounds collapse to midnight of the given date, so the
                // range starts and ends on the same day boundary.
                dateTo = new  DateTime(dateFrom.Year,dateFrom.Month,dateFrom.Day);
                dateFrom = dateTo;
            }
            else
            {
                // Otherwise the range is anchored at the profile's submit hour on the given date,
                // with minutes and seconds cut to zero.
                dateTo = new DateTime(dateFrom.Year, dateFrom.Month, dateFrom.Day, aReport.NextSubmitTime.Hour, 0, 0);
                dateFrom = dateTo;
            }
           
            //Get the next submit time for report instance
            switch (aReport.Frequency)
            {
                case (int)ScheduleType.Daily:
                    // Example: dateTo 10:00 on the 3rd with FrequencyEveryX 2 gives 10:00 on the
                    // 5th.
                    nextSubmitTime = dateTo.AddDays(aReport.FrequencyEveryX);
                    break;
                case (int)ScheduleType.Weekly:
                    // Example: FrequencyEveryX 2 gives 14 days after dateTo.
                    nextSubmitTime = dateTo.AddDays(7*aReport.FrequencyEveryX);
                    break;
                case (int)ScheduleType.Monthly:
                    nextSubmitTime = dateTo.AddMonths(1);
                    break;
                default:
                    nextSubmitTime = dateTo.AddDays(1);
                    break;
            }
            // Current time truncated to the hour, so the comparison below matches the hour-aligned
            // dateTo.
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0);
            // The end date is clamped so it never lies beyond the current hour; a run whose period
            // has not yet ended covers only up to now.
            if (DateTime.Compare(nextSubmitTime, now) > 0)
            {
                nextSubmitTime = now;
            }

            // Format and orientation default to Unknown and PORTRAIT; only CM50 profiles carry
            // their own values, set just below. The GUID passed here is replaced by
            // InsertInstance.
            ReportInstance inst = new ReportInstance(
                System.Guid.NewGuid().ToString(),
                aReport.ID,
                aReport.Name,
                aReport.Issuer,
                OutputFormat.Unknown,
                OutputOrientation.PORTRAIT,
                aReport.EnableAttachment,
                dateFrom,
                nextSubmitTime);
            if (aReport.Version == TemplateVersion.CM50)
            {
                inst.Format = (OutputFormat)aReport.Format;
                inst.Orientation = (OutputOrientation)aReport.Orientation;
            }
            // Order matters: InsertInstance assigns the final instance ID, which InsertToTaskQueue
            // then writes as the queue item ID. The queue insert runs even if the instance insert
            // failed and returned false.
            InsertInstance(inst, ReportType.Schedule);
            InsertToTaskQueue(aReport, inst);
        }

        /// <summary>
        /// Insert the report instance 
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public bool InsertInstance(ReportInstance instance, ReportType type)
        {
            bool result = true;
            try
            {
                // Upper case keeps the 36-character ID consistent with how it is stored and later
                // matched.
                instance.ID = Guid.NewGuid().ToString().ToUpper();
                m_scmd.CommandText = "exec sp_InsertReportInstance @instid, @subid, @name, @isSchedule, @format, @orientation,  @from, @to, @submitedtiime, @status";
                m_scmd.Parameters.Clear();
                m_scmd.Parameters.Add("@instid", SqlDbType.Char, 36).Value = instance.ID;
                m_scmd.Parameters.Add("@subid", SqlDbType.Char, 36).Value = instance.ReportID;
                m_scmd.Parameters.Add("@name", SqlDbType.NVarChar, 256).Value = instance.Name;
                m_scmd.Parameters.Add("@isSchedule", SqlDbType.SmallInt).Value = (int)type;
                m_scmd.Parameters.Add("@format", SqlDbType.Int).Value = instance.Format;
                m_scmd.Parameters.Add("@orientation", SqlDbType.Int).Value = instance.Orientation;
                m_scmd.Parameters.Add("@from", SqlDbType.DateTime).Value = instance.DateFrom;
                m_scmd.Parameters.Add("@to", SqlDbType.DateTime).Value = instance.DateTo;
                m_scmd.Parameters.Add("@submitedtiime", SqlDbType.DateTime).Value = instance.SubmittedTime;
                // New instances always start in the ready state regardless of the instance's own
                // fields.
                m_scmd.Parameters.Add("@status", SqlDbType.Int).Value = (int)InstanceStatus.Submitted;
                // The connection and command are shared by every method of this wrapper, so calls
                // on one instance must not overlap.
                m_conn.Open();
                m_scmd.ExecuteNonQuery();
            }
            catch (SqlException se)
            {
                m_logger.Error("Insert  new instance error", se);
                result = false;
            }
            finally
            {
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }
            // Logged even when the insert failed, so this line alone does not prove the row
            // exists.
            m_logger.Info(string.Format("instID = {0}, ReportID = {1}, Name = {2}, submitedtiime = {3}, Issuer = {4}", instance.ID, instance.ReportID, instance.Name, instance.SubmittedTime.ToString(), instance.Issuer));
            return result;    
        }


        /// <summary>
        /// Returns true only when exactly one row was updated; an unknown instance ID yields false
        /// without an exception.
        /// </summary>
        public bool UpdateInstanceStatus(string instId, InstanceStatus status, int size, string filepath, bool hasDetailCSV, OutputFormat format)
        {
            bool result = false;
            OutputFormat resultOutputFormat = OutputFormat.Unknown;
            // Detail CSV output is packaged as a zip, so the stored format switches to the
            // matching ZIP_ variant. Formats without a ZIP_ variant become Unknown.
            if (hasDetailCSV)
            {
                switch (format)
                {
                    case OutputFormat.PDF:
                        resultOutputFormat = OutputFormat.ZIP_PDF;
                        break;
                    case OutputFormat.HTML:
                        resultOutputFormat = OutputFormat.ZIP_HTML;
                        break;
                    case OutputFormat.XML:
                        resultOutputFormat = OutputFormat.ZIP_XML;
                            break; 
                    case OutputFormat.CSV:
                        resultOutputFormat = OutputFormat.ZIP_CSV;
                        break;
                    default:
                        break;
                }
            }
            string noformat_queryString = "UPDATE tb_ReportInstance SET RPT_Status = @status, RPT_CompletedTime=@now, RPT_InstanceLocation = @filepath, RPT_Size=@size WHERE RPT_InstanceID =@instID";
            // The format is an integer from the enum, formatted into the text, so only a number
            // ever reaches the SQL here.
            string withformat_queryString = string.Format("UPDATE tb_ReportInstance SET RPT_Status = @status, RPT_CompletedTime=@now, RPT_InstanceLocation = @filepath, RPT_Size=@size, RPT_Outputformat = {0} WHERE RPT_InstanceID =@instID", (int)resultOutputFormat);
            // The file path is logged as empty here regardless of the value passed.
            m_logger.Info(string.Format("instID = {0}, status = {1}, now = {2}, filepath = {3}, size = {4}, hasDetailCSV = {5}, foramt={6}", instId, (int)status, DateTime.Now.ToString(), string.Empty, size, hasDetailCSV, resultOutputFormat.ToString()));
            try
            {
                // The format column is only rewritten when a detail CSV exists; otherwise the
                // format stored at insert time is kept.
                if (hasDetailCSV)
                {
                    m_scmd.CommandText = withformat_queryString;
                }
                else
                {
                    m_scmd.CommandText = noformat_queryString;
                }
                m_scmd.Parameters.Clear();
                m_scmd.Parameters.Add("@instID", SqlDbType.VarChar, 36).Value = instId;
                m_scmd.Parameters.Add("@status", SqlDbType.Int).Value = (int)status;
                m_scmd.Parameters.Add("@now", SqlDbType.DateTime).Value = DateTime.Now;
                m_scmd.Parameters.Add("@filepath", SqlDbType.NVarChar, 512).Value = filepath;
                m_scmd.Parameters.Add("@size", SqlDbType.Int).Value = size;
                m_conn.Open();

                if (m_scmd.ExecuteNonQuery() == 1)
                {
                    result = true;
                }
            }
            catch (SqlException se)
            {
                m_logger.Error(string.Format("Update  instance Status error, instance ID = {0}", instId), se);
                result = false;
            }
            finally
            {
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }

            return result;
        }

        /// <summray>
        /// upon schedule report generation, insert the related report instance information to 
        /// client task queue
        /// </summray>       
        private void InsertToTaskQueue(ReportProfile aReport, ReportInstance instance)
        {
            try
            {
                // Every new task starts with zero retries.
                int RetryCount = 0;

                string sharedSqlCommand =
                  "insert into TB_ReportTaskQueue" +
                 "(RPT_ID, RPT_GenDate, RPT_IssueUser,RPT_RetryCount,  " +
                 "RPT_LoginToken,RPT_NodeInfo,RPT_ParameterTemplate,RPT_MailList,RPT_IsNeedAttacheInMail) " +
                           "values(@ItemID,@Gen_Date,@Issuer,@RetryCount,@LoginToken,@NodeInfo,@ParamTemplate, " + 
                           " @MailList, @IsNeedAttacheInMail)";


                m_scmd.CommandText = sharedSqlCommand;
                m_scmd.Parameters.Clear();
                m_scmd.Parameters.Add("@ItemID", SqlDbType.Char, 36).Value = instance.ID;
                m_scmd.Parameters.Add("@Gen_Date", SqlDbType.DateTime).Value = instance.SubmittedTime;
                m_scmd.Parameters.Add("@Issuer", SqlDbType.Char, 256).Value = instance.Issuer;
                m_scmd.Parameters.Add("@RetryCount", SqlDbType.Int).Value = RetryCount;
                // The issuer name is also stored as the login token for the queued task.
                m_scmd.Parameters.Add("@LoginToken", SqlDbType.Char, 256).Value = instance.Issuer;

                // Non-CM50 targets get a trailing comma appended. This mutates the caller's
                // profile, so calling twice on the same profile appends twice.
                if (aReport.Version != TemplateVersion.CM50)
                {
                    aReport.Target += ",";
                }

                // Targets and the mail list are stored as ASCII bytes, so non-ASCII characters are
                // replaced; the template parameters use UTF-8 to keep them intact.
                m_scmd.Parameters.Add("@NodeInfo", SqlDbType.Image).Value = System.Text.Encoding.ASCII.GetBytes(aReport.Target);
                m_scmd.Parameters.Add("@ParamTemplate", SqlDbType.Image).Value = System.Text.Encoding.UTF8.GetBytes(aReport.TemplateParam);
                m_scmd.Parameters.Add("@MailList", SqlDbType.Image).Value = System.Text.Encoding.ASCII.GetBytes(aReport.GetMailList());

                if (aReport.EnableAttachment)
                {
                    m_scmd.Parameters.Add("@IsNeedAttacheInMail", SqlDbType.SmallInt).Value = 1;
                }
                else
                {
                    m_scmd.Parameters.Add("@IsNeedAttacheInMail", SqlDbType.SmallInt).Value = 0;
                }


                m_conn.Open();
                m_scmd.ExecuteNonQuery();


            }
            catch (SqlException se)
            {
                m_logger.Error(string.Format("Insert item to task queue error, Report ID = {0}, Instance ID={1}", aReport.ID, instance.ID), se);
            }
            finally
            {
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }
        }

        /// <summary>
        /// Convenience overload for callers that do not need the deleted report's name.
        /// </summary>
        public bool DeleteReportInstance(string instId,TemplateVersion version)
        {
            string reportfilename;
            return DeleteReportInstance(instId, version,out reportfilename);
        }

        /// <summary>
        /// Delete report isntance from report instance table and its export file
        /// </summary>
        /// <param name="instId">the report instance</param>
        /// <returns></returns>
        public bool DeleteReportInstance(string instId,TemplateVersion version,out string reportname)
        {
            m_logger.DebugFormat("__{0}__: {1} >> Enter Function", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            m_logger.DebugFormat("__{0}__: {1} >> instId={2}, version={3}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, instId,version.ToString());
            reportname = string.Empty;
            string outputLocation = string.Empty;
            int outputFormat = 0;
            if (instId == string.Empty)
            {
                return false;
            }
            try
            {
                m_scmd.CommandText = "exec sp_RPT_DeletetInstance @instID, @version";
                m_scmd.Parameters.Clear();
                m_scmd.Parameters.Add("@instID", SqlDbType.VarChar, 36).Value = instId;
                m_scmd.Parameters.Add("@version", SqlDbType.Int).Value = (int) version;

                m_conn.Open();

                // The stored procedure returns the deleted row's name, output format and output
                // location, which drive the file cleanup below.
                SqlDataReader dr = m_scmd.ExecuteReader();
                if (dr.HasRows)
                {
                    if (dr.Read())
                    {
                        //report name could be used as file name
                        reportname = dr.GetString(0);
                        outputFormat = dr.GetInt32(1);
                        // A null location means no output was produced, so CM50 file cleanup is
                        // skipped.
                        outputLocation = (dr.GetValue(2)==DBNull.Value) ? string.Empty : dr.GetString(2);
                    }
                }
                dr.Close();
            }
            catch (SqlException se)
            {
                m_logger.Error(string.Format("Delete report instance error, instance ID = {0}", instId), se);
                throw se;
            }
            finally
            {
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }
            // Delete the export file in the export root directory
                try
                {
                    // Version 0 is treated as a CM30 report. Legacy exports are named by instance
                    // ID plus an extension chosen from the legacy format codes.
                    if ((int) version == 0 || version == TemplateVersion.CM30)
                    {
                        // CM 30 Report
                        string exportfile = ReportUtility.GetReportOldExportDirectory() + instId;
                        switch (outputFormat)
                        {
                            case LegacyPdfFormat:
                                exportfile += ".pdf";
                                break;
                            case LegacyRtfFormat:
                                exportfile += ".rtf";
                                break;
                            case LegacyCsvFormat:
                            // CSV and database formats both produce an .rpt file.
                            case LegacyDatabaseFormat:
                                exportfile += ".rpt";
                                break;
                            case LegacyWordFormat:
                                exportfile += ".docx";
                                break;
                            case LegacyExcelFormat:
                                exportfile += ".xlsx";
                                break;
                            // An unknown legacy code leaves no extension, so the bare instance-ID
                            // path is checked and deleted if present.
                            default:
                                break;
                        }

                        try
                        {
                            // This delete procedure file only when the instance 
                            // successfully generated report
                            if (File.Exists(exportfile))
                                File.Delete(exportfile);
                        }
                        // Avoid delete file exception to affect deleting instance
                        catch (Exception e)
                        {
                             m_logger.Debug("[SEGTT-165125] exception string = "+e.ToString());
                        }
                    }
                    else if (version == TemplateVersion.CM50)
                    {
                         m_logger.DebugFormat("__{0}__: {1} >> It is a CM50 report",
                            this.GetType().Name, 
                            System.Reflection.MethodBase.GetCurrentMethod().Name);
                        string exportFile = string.Empty;
                        string zipFile = string.Empty;
                        string csvFile = string.Empty;
                        string directory = string.Empty;
                        try
                        {
                            // The access-control resource is removed before files. If it throws,
                            // the catch below also skips the file deletion for this instance.
                            this.UnregisterReportResource(instId);
                            m_logger.DebugFormat("__{0}__: {1} >> It is a CM50 report for {2}",
                                this.GetType().Name,
                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                outputFormat.ToString());
                            // This delete procedure file only when the instance 
                            // successfully generated report
                            if (!string.IsNullOrEmpty(outputLocation))
                            {
                                m_logger.DebugFormat("__{0}__: {1} >> strReportFileName={2}",
                                    this.GetType().Name,
                                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                                    outputLocation);
                                // CM50 outputs live under the export directory: the stored
                                // location names the file, and a folder named after the instance
                                // ID holds extra output. Zip variants also remove the unzipped
                                // main file and an "<instance>_.csv" file beside the folder.
                                switch (outputFormat)
                                {
                                    case (int)OutputFormat.PDF:
                                        exportFile = ReportUtility.GetReportExportDirectory() + outputLocation;
                                        directory = ReportUtility.GetReportExportDirectory() + instId;
                                        break;
                                    case (int)OutputFormat.CSV:
                                        directory = ReportUtility.GetReportExportDirectory() + instId;
                                        break;
                                    case (int)OutputFormat.XML:
                                        exportFile = ReportUtility.GetReportExportDirectory() + outputLocation;
                                        directory = ReportUtility.GetReportExportDirectory() + instId;
                                        break;
                                    case (int)OutputFormat.HTML:
                                        exportFile = ReportUtility.GetReportExportDirectory() + outputLocation;
                                        directory = ReportUtility.GetReportExportDirectory() + instId;
                                        break;
                                    case (int)OutputFormat.ZIP_PDF:
                                        zipFile = ReportUtility.GetReportExportDirectory() + outputLocation;
                                        // The unzipped file is assumed to share the zip's name
                                        // with the format's extension.
                                        exportFile = zipFile.Replace(".zip", ".pdf");
                                        directory = ReportUtility.GetReportExportDirectory() + instId;
                                        csvFile = string.Format("{0}_.csv", directory);
                                        break;
                                    case (int)OutputFormat.ZIP_CSV:
                                        zipFile = ReportUtility.GetReportExportDirectory() + outputLocation;
                                        directory = ReportUtility.GetReportExportDirectory() + instId;
                                        break;
                                    case (int)OutputFormat.ZIP_XML:
                                        zipFile = ReportUtility.GetReportExportDirectory() + outputLocation;
                                        exportFile = zipFile.Replace(".zip", ".xml");
                                        directory = ReportUtility.GetReportExportDirectory() + instId;
                                        csvFile = string.Format("{0}_.csv", directory);
                                        break;
                                    case (int)OutputFormat.ZIP_HTML:
                                        zipFile = ReportUtility.GetReportExportDirectory() + outputLocation;
                                        // For HTML zips the companion file removed is the .csv of
                                        // the same name.
                                        exportFile = zipFile.Replace(".zip", ".csv");
                                        directory = ReportUtility.GetReportExportDirectory() + instId;
                                        csvFile = string.Format("{0}_.csv", directory);
                                        break;
                                    default:
                                        break;
                                }
                                m_logger.DebugFormat("deleting file format : {0}", outputFormat.ToString());
                                m_logger.DebugFormat("deleting file : {0}", exportFile);
                                m_logger.DebugFormat("deleting zip file : {0}", zipFile);
                                m_logger.DebugFormat("deleting csv file : {0}", csvFile);
                                m_logger.DebugFormat("deleting directory : {0}", directory);
                                // Each path is deleted only when set for this format and present
                                // on disk, so missing files are not errors.
                                if ((exportFile != string.Empty) && File.Exists(exportFile))
                                    File.Delete(exportFile);
                                if ((zipFile != string.Empty) && File.Exists(zipFile))
                                    File.Delete(zipFile);
                                if ((csvFile != string.Empty) && File.Exists(csvFile))
                                    File.Delete(csvFile);
                                if((directory != string.Empty) && Directory.Exists(directory))
                                    Directory.Delete(directory,true);
                            }
                        }
                        // Avoid delete file exception to affect deleting instance
                        catch (Exception e)
                        {
                            m_logger.ErrorFormat("__{0}__: {1} >> [SEGTT-165125] exception string = {2}", 
                                this.GetType().Name,
                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                e.ToString());
                        }
                    }
                }
                catch (IOException ioe)
                {
                    m_logger.ErrorFormat("__{0}__: {1} >> [SEGTT-165125] exception string = {2}", 
                        this.GetType().Name,
                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                        ioe.ToString());
                    throw ioe;
                }
                m_logger.DebugFormat("__{0}__: {1} >> Leave Function",
                    this.GetType().Name,
                    System.Reflection.MethodBase.GetCurrentMethod().Name);
            return true;
        }

        /// <summary>
        /// Query the report instance profile common data
        /// </summary>
        /// <param name="instId"></param>
        /// <returns></returns>
        public ReportInstance QueryInstance(string instId)
        {

            string[] eids;
            ReportInstance instance = new ReportInstance();
            try
            {
                m_logger.Debug("Query Report instance  = %d"+ instId);
                m_scmd.CommandText = "exec sp_RPT_QueryInstanceInfo @instID";
                m_scmd.Parameters.Clear();
                m_scmd.Parameters.Add("@instID", SqlDbType.Char, 36).Value = instId;

                instance.ID = instId;
                m_conn.Open();

                SqlDataReader dr = m_scmd.ExecuteReader();
                if (dr.HasRows)
                {
                    if (dr.Read())
                    {

                        // Text columns are checked for null or empty first, because GetString
                        // throws on a database null.
                        if (dr[3].ToString() != string.Empty)
                            instance.Name = dr.GetString(3).Trim();
                        instance.Format = (OutputFormat)dr.GetInt32(4);
                        instance.Orientation = (OutputOrientation)dr.GetInt32(17);
                        instance.DateFrom = dr.GetDateTime(6);
                        instance.DateTo = dr.GetDateTime(7);
                        instance.ReportID = dr.GetString(2).Trim();
                        instance.SubmittedTime = dr.GetDateTime(16);
                        if (dr[8].ToString() != string.Empty)
                            instance.Issuer = dr.GetString(8).Trim();
   
                        if (dr[5].ToString() != "")
                        {
                            // Entity infos are stored as ASCII comma-separated bytes.
                            byte[] b_eids = dr.GetSqlBytes(5).Buffer;
                            string s_eids = (System.Text.Encoding.ASCII.GetString(b_eids));
                            eids = s_eids.Split(',');
                            instance.EntityInfos = eids;
                        }

                        if (dr[10].ToString() != "")
                        {
                            byte[] b_RecipientsList = dr.GetSqlBytes(10).Buffer;
                            instance.Recipients = System.Text.Encoding.ASCII.GetString(b_RecipientsList);
                        }
                        else
                        {
                            instance.Recipients = string.Empty;
                        }

                        if (dr.GetInt16(9) == 1)
                        {
                            instance.IsAttached = true;
                        }
                        else
                        {
                            instance.IsAttached = false;
                        }

                      
                        // Column 13 is the calendar-day flag; 1 means true and any other value
                        // false.
                        if (dr.GetInt16(13) == 1)
                        {
                            instance.IsUseCalendarDay = true;
                        }
                        else
                        {
                            instance.IsUseCalendarDay = false;
                        }

                        if (dr[14].ToString() != string.Empty)
                            instance.NotifictionSubject = dr.GetString(14).Trim();
                        else
                            instance.NotifictionSubject = string.Empty;

                        if (dr[15].ToString() != string.Empty)
                            instance.NotifictionBody = dr.GetString(15).Trim();
                        else
                            instance.NotifictionBody = string.Empty;
                        // Column 18 may be null; the default scope is kept in that case.
                        if (!dr.IsDBNull(18))
                        {
                            instance.ProductScopeType = (ProductScopeType)Enum.ToObject(typeof(ProductScopeType), dr.GetInt16(18));
                        }
                    }
                    
                }
            }
            catch (SqlException se)
            {

                m_logger.Error( string.Format("Query report instance error, instance ID = {0}", instId),se);
                throw se;
            }
            catch (NullReferenceException ne)
            {

                m_logger.Error(string.Format("Query report instance error, instance ID = {0}", instId), ne);
                throw ne;
            }
            finally
            {
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }
            return instance;
        }

        /// <summary>
        /// Get used template info by instanceID to help telemetry get used featured name
        /// </summary>
        /// <param name="instanceID">use this instance we could get used template info</param>
        /// <param name="templateIDs">used template ids</param>
        /// <param name="templateNames">used template names</param>
        public void GetTemplateInfoByInstanceID(string instanceID, out List<string> templateIDs, out List<string> templateNames)
        {
            templateIDs = new List<string>();
            templateNames = new List<string>();

            m_logger.Info(string.Format("[InstanceID = {0}] Start QueryBasicInfo", instanceID));

            try
            {
                m_logger.Info(string.Format("[InstanceID = {0}] Get used template id and name", instanceID));
                m_scmd.CommandText = "exec sp_RPT_QueryTemplateInfos @instID";
                m_logger.Debug(string.Format("[InstanceID = {0}] Execute  command = {1}", instanceID, m_scmd.CommandText));

                m_scmd.Parameters.Clear();
                m_scmd.Parameters.Add("@instID", SqlDbType.VarChar, 36).Value = instanceID;
                m_conn.Open();

                SqlDataReader dr = m_scmd.ExecuteReader();
                // Template IDs and names are added together so the two lists stay index-aligned.
                while (dr.HasRows && dr.Read())
                {
                    templateIDs.Add(dr.GetString(0));
                    templateNames.Add(dr.GetString(1));
                    m_logger.Debug(string.Format("[InstanceID = {0}] TemplateID= {1}, name = {2}  ", instanceID, dr.GetString(0), dr.GetString(1).Trim()));
                }
            }
            catch (SqlException se)
            {
                m_logger.Error(string.Format("[InstanceID = {0}] Get TemplateInfo By InstanceID SQLException occured!!  ", instanceID), se);
                throw new ReportUtilityException("[XML basicinfo query error] " + se.Message);
            }
            finally
            {
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns false for an empty ID or when no resource row was deleted; database errors
        /// propagate to the caller.
        /// </summary>
        private bool UnregisterReportResource(string instId)
        {
            if (instId == "") return false;
            int rowcout = 0;
            try
            {
                // The connection is opened before the command text is replaced, which is fine only
                // because nothing else uses the shared command meanwhile.
                m_conn.Open();
                m_scmd.CommandText = "exec sp_ACL_DeleteResource @instId";
                m_scmd.Parameters.Clear();
                m_scmd.Parameters.Add("@instId", SqlDbType.Char, 36).Value = instId;
                rowcout = m_scmd.ExecuteNonQuery();
            }
            catch (InvalidOperationException e)
            {
                throw e;
            }
            catch (SqlException e)
            {
                throw e;
            }
            finally
            {
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }
            if (rowcout == 0)
            {
                return false;
            }
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Operate the cm report profile table in each version cm report generator
    /// </summary>
    public class ProfileTableWrapper
    {
        public ProfileTableWrapper()
        {
        }

        /// <summary>
        /// Get the one-time report profile from the given datareader
        /// </summary>
        /// <param name="report"></param>
        /// <param name="reader"></param>
        public void GetReportOnetimeProfile(ref ReportProfile report, SqlDataReader reader)
        {
            try
            {
                if (reader.HasRows)
                {
                    report.ID = reader.GetString(0);
                    report.Name = reader.GetString(1).Trim();
                    if (reader[2].ToString() != "")
                        report.Description = reader.GetString(2).Trim();
                    report.Version = (TemplateVersion)reader.GetInt32(3);

                    // CM30 profiles keep a UTF-8 template name in column 4 and no template number;
                    // other versions store an integer template number there.
                    if (report.Version == TemplateVersion.CM30)
                    {
                        if (reader[4].ToString() != string.Empty)
                        {
                            Byte[] templatename = reader.GetSqlBytes(4).Buffer;
                            report.TemplateName = Encoding.UTF8.GetString(templatename);
                        }
                        report.Templates = "0";
                    }
                    else
                        report.Templates = reader.GetInt32(4).ToString();

                    if (reader[5].ToString() != "")
                        report.CreatedTime = reader.GetDateTime(5);

                    if (reader[6].ToString() != "")
                        report.NextSubmitTime = reader.GetDateTime(6);

                    if (reader[7].ToString() != "")
                    {
                        byte[] targets = reader.GetSqlBytes(7).Buffer;
                        report.Target = (Encoding.ASCII.GetString(targets));
                    }

                    report.Format = reader.GetInt32(8);

                    report.From = reader.GetDateTime(9);
                    report.To = reader.GetDateTime(10);

                    // Column 11 is the attachment flag; only 1 enables attachments.
                    if (reader.GetInt32(11) == 1)
                        report.EnableAttachment = true;
                    else
                        report.EnableAttachment = false;

                    // The mail list is split into comma-joined group and user strings.
                    if (reader[12].ToString() != "")
                    {
                        string recipients;
                        Byte[] buffermailist = reader.GetSqlBytes(12).Buffer;
                        recipients = System.Text.Encoding.ASCII.GetString(buffermailist);
                        string aGroupBuffer = string.Empty;
                        string aUserBuffer = string.Empty;
                        AnalysisMaillist(ref recipients, ref aGroupBuffer, ref aUserBuffer);
                        report.RecipientGroup = aGroupBuffer;
                        report.RecipientUser = aUserBuffer;
                    }

                    report.Issuer = reader.GetString(13);
                    report.IPType = reader.GetInt32(14);
                    report.IPField1 = reader.GetString(15).Trim();
                    report.IPField2 = reader.GetString(16).Trim();
                    if (reader[17].ToString() != "")
                    {
                        Byte[] paramTemplate = reader.GetSqlBytes(17).Buffer;
                        report.TemplateParam = System.Text.Encoding.UTF8.GetString(paramTemplate);
                    }
                }
            }
            catch (SqlException se)
            {
                throw se;
            }
            finally
            {
                if (!reader.IsClosed)
                    reader.Close();
            }
        }

        /// <summary>
        /// Get the schedule report profile from the given datareader
        /// </summary>
        /// <param name="report"></param>
        /// <param name="reader"></param>
        public void GetReportScheduleProfile(ref ReportProfile report, SqlDataReader reader)
        {
            try
            {
                if (reader.HasRows)
                {
                    report.ID = reader.GetString(0);
                    report.Name = reader.GetString(1).Trim();
                    if (reader[2].ToString() != "")
                        report.Description = reader.GetString(2).Trim();
                    report.Version = (TemplateVersion)reader.GetInt32(3);

                    if (report.Version == TemplateVersion.CM30)
                    {
                        if (reader[4].ToString() != string.Empty)
                        {
                            Byte[] templatename = reader.GetSqlBytes(4).Buffer;
                            report.TemplateName = Encoding.UTF8.GetString(templatename);
                        }
                        report.Templates = "0";
                    }
                    else
                        report.Templates = reader.GetInt32(4).ToString();

                    if (reader[5].ToString() != "")
                        report.CreatedTime = reader.GetDateTime(5);

                    if (reader[6].ToString() != "")
                        report.NextSubmitTime = reader.GetDateTime(6);

                    if (reader[7].ToString() != "")
                    {
                        byte[] targets = reader.GetSqlBytes(7).Buffer;
                        report.Target = (Encoding.ASCII.GetString(targets));
                    }

                    report.Format = reader.GetInt32(8);

                    report.Frequency = reader.GetInt32(9);
                    report.FrequencyEveryX = reader.GetInt32(10);
                    report.FrequencyOption = reader.GetInt32(11);

                    // Column 13 is the attachment flag and column 12 the calendar-day flag, in
                    // that order in the result set.
                    if (reader.GetInt32(13) == 1)
                        report.EnableAttachment = true;
                    else
                        report.EnableAttachment = false;

                    if (reader.GetInt32(12) == 1)
                        report.IsUseCalendarDay = true;
                    else
                        report.IsUseCalendarDay = false;

                    if (reader[14].ToString() != "")
                    {
                        string recipients;
                        Byte[] buffermailist = reader.GetSqlBytes(14).Buffer;
                        recipients = System.Text.Encoding.ASCII.GetString(buffermailist);
                        string aGroupBuffer = string.Empty;
                        string aUserBuffer = string.Empty;
                        AnalysisMaillist(ref recipients, ref aGroupBuffer, ref aUserBuffer);
                        report.RecipientGroup = aGroupBuffer;
                        report.RecipientUser = aUserBuffer;
                    }
                    report.Issuer = reader.GetString(15);
                    report.IPType = reader.GetInt32(16);
                    report.IPField1 = reader.GetString(17);
                    report.IPField2 = reader.GetString(18);
                    if (reader[19].ToString() != "")
                    {
                        Byte[] paramTemplate = reader.GetSqlBytes(19).Buffer;
                        report.TemplateParam = System.Text.Encoding.UTF8.GetString(paramTemplate);
                    }
                }
            }
            catch (SqlException se)
            {
                throw se;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (!reader.IsClosed)
                    reader.Close();
            }
        }

        /// <summary>
        /// Analysis the mail list to get the user group and user
        /// </summary>
        /// <param name="input"></param>
        /// <param name="groups"></param>
        /// <param name="users"></param>
        private void AnalysisMaillist(ref string input, ref string groups, ref string users)
        {
            string[] mailist;
            string identifer = "(G)";

            StringBuilder g = new StringBuilder();
            StringBuilder u = new StringBuilder();
            mailist = input.Split(';');
            for (int i = 0; i < mailist.Length; i++)
            {
                if (mailist[i] == string.Empty)
                    continue;

                if (mailist[i].Contains(identifer))
                    g.Append(mailist[i].Substring(identifer.Length) + ",");
                else
                    u.Append(mailist[i] + ",");
            }
            // The trailing comma from the last appended entry is trimmed.
            groups = g.ToString().TrimEnd(',');
            users = u.ToString().TrimEnd(',');

        }

    }
   
}
