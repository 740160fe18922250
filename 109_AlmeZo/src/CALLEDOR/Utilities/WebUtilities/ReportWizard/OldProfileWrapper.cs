/*
 * Reads and writes report subscriptions, both one-time and scheduled, by calling stored procedures
 * through one SqlConnection and one SqlCommand that are inherited from ProfileWrapper and shared
 * by every method. Insert and update first pass template details to CALLEDORBifHelper, with a
 * separate path for CM25 and for CM30. They then bind parameters, execute, and call ReloadSchedule
 * only when the procedure reports at least one affected row. Reads choose a procedure by
 * ReportType and copy the first result row, by column position, into a new ReportProfile. Each
 * method resets CommandText, clears Parameters, and opens and closes the shared connection itself,
 * so calls on one instance must not overlap or nest while the connection is open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// Subscription store for report templates, working through the inherited connection, command
    /// and export-folder fields.
    /// </summary>
    public class OldProfileWrapper : ProfileWrapper
    {
        private readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof (OldProfileWrapper));

        /// <summary>
        /// Builds the connection from the supplied connection string and binds the command to it.
        /// The connection is not opened here; each data method opens it and closes it again.
        /// </summary>
        public OldProfileWrapper(IConnectionString connStr)
        {
            m_ConnStr = connStr;

            m_Conn = new SqlConnection();
            m_Conn.ConnectionString = m_ConnStr.GetConnectionString();

            m_Scmd = new SqlCommand();
            m_Scmd.Connection = m_Conn;

            GetStortedFolder();
        }

        /// <summary>
        /// Leaves m_ConnStr unset and gives the connection no connection string, so something else
        /// must assign one before any method that opens m_Conn is called.
        /// </summary>
        public OldProfileWrapper()
        {
            m_Conn = new SqlConnection();
            m_Scmd = new SqlCommand();
            m_Scmd.Connection = m_Conn;

            GetStortedFolder();
        }

        /// <summary>
        /// Points m_strPhPath at the old-report export directory; both constructors call this last.
        /// </summary>
        protected override void GetStortedFolder()
        {
            m_strPhPath = ReportUtility.GetReportOldExportDirectory();
        }

        /// <summary>
        /// Records template information first, then stores the row. CM25 sends a single template
        /// name. CM30 sends one entry per template parameter. Any other version skips this step.
        /// The method then chooses the one-time or the scheduled insert.
        /// </summary>
        public override bool InsertSubscription(ReportProfile report)
        {
            if (report.Version == TemplateVersion.CM25)
            {
                m_logger.DebugFormat("__{0}__: {1} >> Report 2.5 BIF", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                m_logger.DebugFormat("__{0}__: {1} >> Template ID = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, report.Template25BIFName);
                // Passes the connection string rather than the shared connection object, along
                // with an empty string and the issuer GUID.
                CALLEDORBifHelper.UpdateBIFInfo("Report25", report.Template25BIFName, this.m_Conn.ConnectionString, String.Empty, report.IssuerGUID);
            }
            else if (report.Version == TemplateVersion.CM30)
            {
                m_logger.DebugFormat("__{0}__: {1} >> Report 3.0 BIF", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                List<Tuple<string, string, string>> matchParameters = report.Template30Parameters;
                // Each CM30 parameter tuple becomes a four-item tuple tagged "Report30". Item1 is
                // only logged and is dropped. For example, ("7","Sales","x=1") becomes
                // ("Report30","Sales","x=1",IssuerGUID).
                List<Tuple<string, string, string, string>> changeParameters = new List<Tuple<string, string, string, string>>();
                foreach (Tuple<string, string, string> para in matchParameters)
                {
                    m_logger.DebugFormat("__{0}__: {1} >> Template ID = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, para.Item1);
                    m_logger.DebugFormat("__{0}__: {1} >> Template Name = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, para.Item2);
                    m_logger.DebugFormat("__{0}__: {1} >> Template Parameters = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, para.Item3);
                    changeParameters.Add(new Tuple<string, string, string, string>("Report30", para.Item2, para.Item3, report.IssuerGUID));
                }
                // Called even when Template30Parameters is empty, in which case the batch list is
                // empty.
                CALLEDORBifHelper.BatchUpdateBIFInfo(this.m_Conn.ConnectionString, changeParameters);
            }

            // Every ReportType other than Onetime takes the scheduled path.
            if (report.MyType == ReportType.Onetime)
            {
                return InsertOntimeSubscription(report);
            }
            else
            {
                return InsertScheduleSubscription(report);
            }
        }

        /// <summary>
        /// Assigns a fresh ID and binds twenty values to sp_RPT_InsertScheduleTask. Because the
        /// exec text passes the named parameters by position, their order in the query string must
        /// match the procedure's parameter order; the order of the Add calls does not matter.
        /// Returns true only when at least one row was affected, and in that case reloads the
        /// schedule.
        /// </summary>
        private bool InsertScheduleSubscription(ReportProfile report)
        {
            // Any existing ID is replaced, which is what gives a copied subscription its own
            // identity. Guid.ToString() yields 36 characters with hyphens, matching the Char(36)
            // parameter below.
            report.ID = Guid.NewGuid().ToString().ToUpper();

            int rn = 0;
            // ret is never reassigned, so the result depends only on rn.
            bool ret = true;

            CountDateRange(report);

            string query =
            " exec sp_RPT_InsertScheduleTask " +
            " @strRPT_ID,	@iRPT_TmpID	, @imgRPT_TmpNameList,	" +
            " @tmRPT_CreatedDate	,  @iRPT_Freq,	@iRPT_FreqEveryX," +
            "  @iRPT_FreqOption,  @tmRPT_NextSubmittedTime," +
            " @strRPT_Issuer,	@iRPT_Format,  @imgRPT_EntityInfo," +
            "	@iRPT_IsCalender,	@iRPT_IP_SettingType,	@strRPT_IP_FIELD_1," +
            "  @strRPT_IP_FIELD_2, @iRPTIsAttach, @strRPT_Name,@strRPT_Desc,@imgRPT_TemplateXml, @imgMailList";


            // The shared command is reused, so earlier parameters must be cleared before the new
            // ones are added.
            m_Scmd.CommandText = query;

            m_Scmd.Parameters.Clear();
            m_Scmd.Parameters.Add("@strRPT_ID", System.Data.SqlDbType.Char, 36).Value = report.ID;
            // CM25 stores Templates parsed as an integer, and every other version stores 0.
            // int.Parse runs before the try block, so a non-numeric value raises an unwrapped
            // FormatException.
            if (report.Version == TemplateVersion.CM25)
            {
                m_Scmd.Parameters.Add("@iRPT_TmpID", System.Data.SqlDbType.Int).Value = int.Parse(report.Templates);
            }
            else
            {
                m_Scmd.Parameters.Add("@iRPT_TmpID", System.Data.SqlDbType.Int).Value = 0;
            }
            // Encoding.GetBytes throws ArgumentNullException for a null string, both here and for
            // the other blob fields.
            m_Scmd.Parameters.Add("@imgRPT_TmpNameList", System.Data.SqlDbType.Image).Value = System.Text.Encoding.UTF8.GetBytes(report.TemplateNameList);
            m_Scmd.Parameters.Add("@tmRPT_CreatedDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            m_Scmd.Parameters.Add("@iRPT_Freq", System.Data.SqlDbType.Int).Value = report.Frequency;
            m_Scmd.Parameters.Add("@iRPT_FreqEveryX", System.Data.SqlDbType.Int).Value = report.FrequencyEveryX;
            m_Scmd.Parameters.Add("@iRPT_FreqOption", System.Data.SqlDbType.Int).Value = report.FrequencyOption;
            // DateTime.MinValue marks an unset time. It is replaced with the insertion time, and
            // the replacement is also written back onto the caller's report.
            if (report.NextSubmitTime == DateTime.MinValue)
            {
                report.NextSubmitTime = DateTime.Now;
            }
            m_Scmd.Parameters.Add("@tmRPT_NextSubmittedTime", System.Data.SqlDbType.DateTime).Value = report.NextSubmitTime;
            m_Scmd.Parameters.Add("@strRPT_Issuer", System.Data.SqlDbType.NVarChar, 256).Value = report.Issuer;
            m_Scmd.Parameters.Add("@iRPT_Format", System.Data.SqlDbType.Int).Value = report.Format;
            // ASCII encoding turns any non-ASCII character into '?'. The read methods decode this
            // column as ASCII too.
            m_Scmd.Parameters.Add("@imgRPT_EntityInfo", System.Data.SqlDbType.Image).Value = System.Text.Encoding.ASCII.GetBytes(report.Target);

            // The boolean calendar flag is stored as 1 or 0.
            if (report.IsUseCalendarDay)
                m_Scmd.Parameters.Add("@iRPT_IsCalender", System.Data.SqlDbType.Int).Value = 1;
            else
                m_Scmd.Parameters.Add("@iRPT_IsCalender", System.Data.SqlDbType.Int).Value = 0;

            m_Scmd.Parameters.Add("@iRPT_IP_SettingType", System.Data.SqlDbType.Int).Value = report.IPType;
            // The IP fields are trimmed here but are bound untrimmed in UpdateSubscription.
            m_Scmd.Parameters.Add("@strRPT_IP_FIELD_1", System.Data.SqlDbType.Char).Value = report.IPField1.Trim();
            m_Scmd.Parameters.Add("@strRPT_IP_FIELD_2", System.Data.SqlDbType.Char).Value = report.IPField2.Trim();

            if (report.EnableAttachment == true)
                m_Scmd.Parameters.Add("@iRPTIsAttach", System.Data.SqlDbType.SmallInt).Value = 1;
            else
                m_Scmd.Parameters.Add("@iRPTIsAttach", System.Data.SqlDbType.SmallInt).Value = 0;

            m_Scmd.Parameters.Add("@strRPT_Name", System.Data.SqlDbType.NVarChar, 256).Value = report.Name;
            m_Scmd.Parameters.Add("@strRPT_Desc", System.Data.SqlDbType.NVarChar, 256).Value = report.Description;
            m_Scmd.Parameters.Add("@imgRPT_TemplateXml", System.Data.SqlDbType.Image).Value = System.Text.Encoding.UTF8.GetBytes(report.TemplateParam);
            m_Scmd.Parameters.Add("@imgMailList", System.Data.SqlDbType.Image).Value = System.Text.Encoding.ASCII.GetBytes(report.GetMailList());

            // Any failure opening the connection or executing is rethrown, wrapped, with the
            // original as InnerException. The finally block closes the connection in both cases.
            try
            {
                m_Conn.Open();
                rn = m_Scmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception("Cannot insert old schedule report subscription", e);
            }
            finally
            {
                m_Conn.Close();
            }

            // ReloadSchedule runs after the connection is closed, so its failures are not wrapped
            // by the catch above.
            if (ret && rn > 0)
            {
                ReloadSchedule(report.Version);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Like the scheduled insert, but it calls sp_RPT_InsertOnetimeTask with start and end
        /// dates and FrequencyOption as the last argument. It always sets the calendar flag to 0.
        /// ReloadSchedule runs inside the try block, so its exceptions are wrapped.
        /// </summary>
        private bool InsertOntimeSubscription(ReportProfile report)
        {
            report.ID = Guid.NewGuid().ToString().ToUpper();

            CountDateRange(report);
     
            // Set unconditionally, so the MinValue check further down always finds a value already
            // set.
            report.NextSubmitTime = DateTime.Now;

            string query =
                " exec sp_RPT_InsertOnetimeTask " +
                " @strRPT_ID,	@iRPT_TmpID	," +
                "	 @imgRPT_TmpNameList," +
                "	@tmRPT_CreatedDate	, " +
                "@tmRPT_StartDate,	@tmRPT_EndDate,	@tmRPT_NextSubmittedTime," +
                " @strRPT_Issuer,	@iRPT_Format,  @imgRPT_EntityInfo," +
                "	@iRPT_IsCalender,	@iRPT_IP_SettingType,	@strRPT_IP_FIELD_1," +
                "  @strRPT_IP_FIELD_2, @iRPTIsAttach, @strRPT_Name, @strRPT_Desc, @imgRPT_TemplateXml, @imgMailList, @iFrequenceOption";

            m_Scmd.CommandText = query;

            m_Scmd.Parameters.Clear();
            m_Scmd.Parameters.Add("@strRPT_ID", System.Data.SqlDbType.Char, 36).Value = report.ID;
            if (report.Version == TemplateVersion.CM25)
            {
                m_Scmd.Parameters.Add("@iRPT_TmpID", System.Data.SqlDbType.Int).Value = int.Parse(report.Templates);
            }
            else
            {
                m_Scmd.Parameters.Add("@iRPT_TmpID", System.Data.SqlDbType.Int).Value = 0;
            }
            m_Scmd.Parameters.Add("@imgRPT_TmpNameList", System.Data.SqlDbType.Image).Value = System.Text.Encoding.UTF8.GetBytes(report.TemplateNameList);

            m_Scmd.Parameters.Add("@tmRPT_CreatedDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

            if (report.NextSubmitTime == DateTime.MinValue)
            {
                report.NextSubmitTime = DateTime.Now;
            }

            // SqlDbType.DateTime accepts dates only from 1753 onward, so a From or To left at
            // DateTime.MinValue fails when the command executes.
            m_Scmd.Parameters.Add("@tmRPT_StartDate", System.Data.SqlDbType.DateTime).Value = report.From;
            m_Scmd.Parameters.Add("@tmRPT_EndDate", System.Data.SqlDbType.DateTime).Value = report.To;
            m_Scmd.Parameters.Add("@tmRPT_NextSubmittedTime", System.Data.SqlDbType.DateTime).Value = report.NextSubmitTime;
            m_Scmd.Parameters.Add("@strRPT_Issuer", System.Data.SqlDbType.NVarChar, 256).Value = report.Issuer;
            m_Scmd.Parameters.Add("@iRPT_Format", System.Data.SqlDbType.Int).Value = report.Format;
            m_Scmd.Parameters.Add("@imgRPT_EntityInfo", System.Data.SqlDbType.Image).Value = System.Text.Encoding.ASCII.GetBytes(report.Target);

            // One-time tasks ignore IsUseCalendarDay and always store 0.
            m_Scmd.Parameters.Add("@iRPT_IsCalender", System.Data.SqlDbType.Int).Value = 0;

            m_Scmd.Parameters.Add("@iRPT_IP_SettingType", System.Data.SqlDbType.Int).Value = report.IPType;
            m_Scmd.Parameters.Add("@strRPT_IP_FIELD_1", System.Data.SqlDbType.Char).Value = report.IPField1.Trim();
            m_Scmd.Parameters.Add("@strRPT_IP_FIELD_2", System.Data.SqlDbType.Char).Value = report.IPField2.Trim();

            if (report.EnableAttachment == true)
                m_Scmd.Parameters.Add("@iRPTIsAttach", System.Data.SqlDbType.SmallInt).Value = 1;
            else
                m_Scmd.Parameters.Add("@iRPTIsAttach", System.Data.SqlDbType.SmallInt).Value = 0;

            m_Scmd.Parameters.Add("@strRPT_Name", System.Data.SqlDbType.NVarChar, 256).Value = report.Name;
            m_Scmd.Parameters.Add("@strRPT_Desc", System.Data.SqlDbType.NVarChar, 256).Value = report.Description;
            string ipc_IPC_CMDValue = report.TemplateParam;
            // Logs the raw template parameter text before it is encoded.
            m_logger.DebugFormat("__{0}__: {1}: IPCMsg = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ipc_IPC_CMDValue);
            m_Scmd.Parameters.Add("@imgRPT_TemplateXml", System.Data.SqlDbType.Image).Value = System.Text.Encoding.UTF8.GetBytes(ipc_IPC_CMDValue);
            m_Scmd.Parameters.Add("@imgMailList", System.Data.SqlDbType.Image).Value = System.Text.Encoding.ASCII.GetBytes(report.GetMailList());
            // FrequencyOption is the last argument here, which matches its place at the end of the
            // exec text.
            m_Scmd.Parameters.Add("@iFrequenceOption", System.Data.SqlDbType.Int).Value = report.FrequencyOption;

            // Open, execute and the schedule reload all share this try block, so the catches below
            // see failures from any of them.
            try
            {
                m_Conn.Open();

                int rn = m_Scmd.ExecuteNonQuery();
                if (rn > 0)
                {
                    ReloadSchedule(report.Version);
                }
                else
                {
                    // Returning from inside try still runs the finally block, so the connection is
                    // closed.
                    return false;
                }
            }
            catch (SqlException e)
            {
                // Covers SQL errors from opening or executing, and any SqlException that
                // ReloadSchedule lets escape.
                throw new Exception("Cannot insert old onetime report subscription", e);
            }
            catch (Exception e)
            {
                // Other exceptions are sorted by whether their message contains "IPC". The test is
                // case-sensitive, so a message containing only "ipc" falls into the general
                // branch.
                if (e.Message.Contains("IPC") == true)
                {
                    throw new Exception("Cannot reload schedule due to IPC error or IPC doesn't work", e);
                }
                else
                {
                    throw new Exception("Error occurs!!", e);
                }
            }
            finally
            {
                // Closes only when the connection is open, which also covers a failed Open.
                if (m_Conn.State == System.Data.ConnectionState.Open)
                {
                    m_Conn.Close();
                }
            }

            return true;
        }
        /// <summary>
        /// Copies a scheduled subscription. It reads the source as Schedule, renames it with
        /// GetNewSubscriptionName, sets the new issuer and reinserts it. InsertSubscription gives
        /// it a new ID and runs the template step again. The read sets MyType to Schedule, so the
        /// scheduled insert path is always taken.
        /// </summary>
        public override bool CopyScheduleSubscription(string reportID, TemplateVersion version, string newIssuer, string newIssuerGUID, out string name)
        {
            name = string.Empty;

            ReportProfile tmpReport = GetReportSubscription(reportID, version, ReportType.Schedule);
            // An empty Name is treated as "source not found". In that case name stays empty and
            // nothing is inserted.
            if (tmpReport.Name == string.Empty)
            {
                return false;
            }

            tmpReport.Name = GetNewSubscriptionName(tmpReport.Name, version);
            name = tmpReport.Name;
            tmpReport.Issuer = newIssuer;
            tmpReport.IssuerGUID = newIssuerGUID;

            return InsertSubscription(tmpReport);
        }
        /// <summary>
        /// Updates template information for changed items, then rewrites the row through
        /// sp_RPT_UpdateScheduleTask, keyed by report.ID. This is the scheduled-task procedure
        /// whatever MyType is. The schedule is reloaded only when a row was affected.
        /// </summary>
        public override bool UpdateSubscription(ReportProfile report)
        {
            if (report.Version == TemplateVersion.CM25)
            {
                // CM25 template information is sent only when the template was flagged as changed.
                if (report.ChangeTemplate25Flag == true)
                {
                    m_logger.DebugFormat("__{0}__: {1} >> Report 2.5 BIF", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                    m_logger.DebugFormat("__{0}__: {1} >> Template ID = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, report.Template25BIFName);
                    CALLEDORBifHelper.UpdateBIFInfo("Report25", report.Template25BIFName, this.m_Conn.ConnectionString, String.Empty, report.IssuerGUID);
                }
            }
            else if (report.Version == TemplateVersion.CM30)
            {
                m_logger.DebugFormat("__{0}__: {1} >> Report 3.0 BIF", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                List<string> selectItemTemplateIDs = report.GetNewSelectedCM30Items();
                List<Tuple<string, string, string>> matchParameters = report.Template30Parameters;
                List<Tuple<string, string, string, string>> changeParameters = new List<Tuple<string, string, string, string>>();
                foreach (Tuple<string, string, string> para in matchParameters)
                {
                    // Only parameters whose Item1 is among the newly selected CM30 IDs are
                    // forwarded. For example, with selected IDs ["3"] and parameters whose Item1
                    // values are "3" and "5", only the "3" entry is added. Each parameter is a
                    // linear search through the ID list.
                    if (selectItemTemplateIDs.Exists((string id) =>
                    {
                        return id == para.Item1;
                    }))
                    {
                        m_logger.DebugFormat("__{0}__: {1} >> Template ID = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, para.Item1);
                        m_logger.DebugFormat("__{0}__: {1} >> Template Name = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, para.Item2);
                        m_logger.DebugFormat("__{0}__: {1} >> Template Parameters = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, para.Item3);
                        changeParameters.Add(new Tuple<string, string, string, string>("Report30", para.Item2, para.Item3, report.IssuerGUID));
                    }
                }
                CALLEDORBifHelper.BatchUpdateBIFInfo(this.m_Conn.ConnectionString, changeParameters);
            }

            int rn = 0;
            bool ret = true;

            CountDateRange(report);

            string query =
             "exec sp_RPT_UpdateScheduleTask @strRPT_ID, @iRPT_TmpID,@imgRPT_TmpNameList ,  @tmRPT_LatestModifyTime," +
            "@iRPT_Freq,  @iRPT_FreqEveryX, @iRPT_FreqOption	,	@tmRPT_NextSubmittedTime	,@strRPT_Issuer	,    @iRPT_Format	,@imgRPT_EntityInfo, @iRPT_IsCalender, @iRPT_IP_SettingType,	@strRPT_IP_FIELD_1,	@strRPT_IP_FIELD_2,@iRPTIsAttach,@strRPT_Name, @strRPT_Desc, @imgRPT_TemplateXml, @imgMailList ";

            m_Scmd.CommandText = query;

            m_Scmd.Parameters.Clear();
            m_Scmd.Parameters.Add("@strRPT_ID", System.Data.SqlDbType.Char, 36).Value = report.ID;

            // The test here is on CM30, not CM25, so every version other than CM30 must have a
            // numeric Templates string. Otherwise int.Parse throws before the try block.
            if (report.Version == TemplateVersion.CM30)
            {
                m_Scmd.Parameters.Add("@iRPT_TmpID", System.Data.SqlDbType.Int).Value = 0;
            }
            else
            {
                m_Scmd.Parameters.Add("@iRPT_TmpID", System.Data.SqlDbType.Int).Value = int.Parse(report.Templates);
            }
            m_Scmd.Parameters.Add("@imgRPT_TmpNameList", System.Data.SqlDbType.Image).Value = System.Text.Encoding.UTF8.GetBytes(report.TemplateNameList);
            // Binds the modification time in place of the creation time that the insert procedures
            // use.
            m_Scmd.Parameters.Add("@tmRPT_LatestModifyTime", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            m_Scmd.Parameters.Add("@iRPT_Freq", System.Data.SqlDbType.Int).Value = report.Frequency;
            m_Scmd.Parameters.Add("@iRPT_FreqEveryX", System.Data.SqlDbType.Int).Value = report.FrequencyEveryX;
            m_Scmd.Parameters.Add("@iRPT_FreqOption", System.Data.SqlDbType.Int).Value = report.FrequencyOption;
            // As on insert, an unset next run time becomes now, and the report object is updated
            // to match.
            if (report.NextSubmitTime == DateTime.MinValue)
            {
                report.NextSubmitTime = DateTime.Now;
            }

            m_Scmd.Parameters.Add("@tmRPT_NextSubmittedTime", System.Data.SqlDbType.DateTime).Value = report.NextSubmitTime;
            m_Scmd.Parameters.Add("@strRPT_Issuer", System.Data.SqlDbType.NVarChar, 256).Value = report.Issuer;
            m_Scmd.Parameters.Add("@iRPT_Format", System.Data.SqlDbType.Int).Value = report.Format;
            m_Scmd.Parameters.Add("@imgRPT_EntityInfo", System.Data.SqlDbType.Image).Value = System.Text.Encoding.ASCII.GetBytes(report.Target);

            if (report.IsUseCalendarDay)
                m_Scmd.Parameters.Add("@iRPT_IsCalender", System.Data.SqlDbType.Int).Value = 1;
            else
                m_Scmd.Parameters.Add("@iRPT_IsCalender", System.Data.SqlDbType.Int).Value = 0;

            m_Scmd.Parameters.Add("@iRPT_IP_SettingType", System.Data.SqlDbType.Int).Value = report.IPType;
            // Unlike the inserts, the IP fields are bound without Trim.
            m_Scmd.Parameters.Add("@strRPT_IP_FIELD_1", System.Data.SqlDbType.Char).Value = report.IPField1;
            m_Scmd.Parameters.Add("@strRPT_IP_FIELD_2", System.Data.SqlDbType.Char).Value = report.IPField2;

            if (report.EnableAttachment == true)
                m_Scmd.Parameters.Add("@iRPTIsAttach", System.Data.SqlDbType.SmallInt).Value = 1;
            else
                m_Scmd.Parameters.Add("@iRPTIsAttach", System.Data.SqlDbType.SmallInt).Value = 0;

            m_Scmd.Parameters.Add("@strRPT_Name", System.Data.SqlDbType.NVarChar, 256).Value = report.Name;
            m_Scmd.Parameters.Add("@strRPT_Desc", System.Data.SqlDbType.NVarChar, 256).Value = report.Description;
            m_Scmd.Parameters.Add("@imgRPT_TemplateXml", System.Data.SqlDbType.Image).Value = System.Text.Encoding.UTF8.GetBytes(report.TemplateParam);
            m_Scmd.Parameters.Add("@imgMailList", System.Data.SqlDbType.Image).Value = System.Text.Encoding.ASCII.GetBytes(report.GetMailList());

            // The same wrap-and-close pattern as the scheduled insert. The reload happens after
            // the connection is closed.
            try
            {
                m_Conn.Open();
                rn = m_Scmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception("Cannot update old report subscription", e);
            }
            finally
            {
                m_Conn.Close();
            }

            if (ret && rn > 0)
            {
                ReloadSchedule(report.Version);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Onetime reads the one-time procedure; every other ReportType reads the scheduled one.
        /// </summary>
        public override ReportProfile GetReportSubscription(string id, TemplateVersion version, ReportType type)
        {
            if (type == ReportType.Onetime)
            {
                return GetOnetimeSubscription(id, version, type);
            }
            else
            {
                return GetScheduleSubscription(id, version, type);
            }
        }

        /// <summary>
        /// Returns a new profile with MyType set. Only the first result row is copied into it. When
        /// no row comes back, only MyType is filled in, which is why callers check fields such as
        /// Name.
        /// </summary>
        private ReportProfile GetScheduleSubscription(string id, TemplateVersion version, ReportType type)
        {
            ReportProfile report = new ReportProfile();
            report.MyType = type;

            try
            {
                m_Conn.Open();
                // The @ID and @Version parameter names must match the exec text. The version is
                // passed as the enum's integer value.
                m_Scmd.CommandText = string.Format("exec sp_RPT_QueryScheduleProfile @ID, @Version");
                m_Scmd.Parameters.Clear();
                m_Scmd.Parameters.Add("@ID", System.Data.SqlDbType.VarChar).Value = id;
                m_Scmd.Parameters.Add("@Version", System.Data.SqlDbType.Int).Value = (int)version;
                SqlDataReader reader = m_Scmd.ExecuteReader();
                if (reader.Read())
                {
                    if (reader.HasRows == true)
                    {
                        report.Version = version;
                        GetReportScheduleProfile(report, reader);
                    }
                }
            }
            catch (Exception e)
            {
                // Also wraps exceptions thrown by GetReportScheduleProfile, so those arrive doubly
                // wrapped.
                throw new Exception("Cannot get schedule report subscription", e);
            }
            finally
            {
                if (m_Conn.State == System.Data.ConnectionState.Open)
                {
                    m_Conn.Close();
                }
            }

            return report;
        }

        private ReportProfile GetOnetimeSubscription(string id, TemplateVersion version, ReportType type)
        {
            ReportProfile report = new ReportProfile();
            report.MyType = type;
            try
            {   
                m_Conn.Open();
                m_Scmd.CommandText = string.Format(" exec sp_RPT_QueryOnetimeProfile @RptID, @RptVersion ");
                m_Scmd.Parameters.Clear();
                m_Scmd.Parameters.Add("@RptID", System.Data.SqlDbType.VarChar).Value = id;
                m_Scmd.Parameters.Add("@RptVersion", System.Data.SqlDbType.Int).Value = (Int32)version;
                SqlDataReader reader = m_Scmd.ExecuteReader();
                if (reader.Read())
                {
                    if (reader.HasRows == true)
                    {
                        report.Version = version;
                        GetReportOnetimeProfile(report, reader);
                    }
                }
            }
            catch (Exception e)
            {
                // The message text is the same as in the schedule read, so callers must tell the
                // two apart by context.
                throw new Exception("Cannot get schedule report subscription", e);
            }
            finally
            {
                if (m_Conn.State == System.Data.ConnectionState.Open)
                {
                    m_Conn.Close();
                }
            }

            return report;
        }

        /// <summary>
        /// Copies the current row into report by column position, so the procedure's column order
        /// is a fixed contract. The columns are: ID, name, description, version, template, created,
        /// next run, target, format, start, end, attachment flag, mail list, issuer, IP type, two
        /// IP fields, template parameter, frequency option.
        /// </summary>
        private void GetReportOnetimeProfile(ReportProfile report, SqlDataReader reader)
        {
            try
            {
                if (reader.HasRows)
                {
                    report.ID = reader.GetString(0);                        

                    report.Name = reader.GetString(1).Trim();
                    // DBNull.Value.ToString() returns "", so this test skips NULL columns. It also
                    // skips columns holding an empty string.
                    if (reader[2].ToString() != "")
                    {
                        report.Description = reader.GetString(2).Trim();
                    }

                    // Replaces the version set by the caller with the stored value.
                    report.Version = (TemplateVersion)reader.GetInt32(3);
                    if (report.Version == TemplateVersion.CM30)
                    {
                        m_logger.DebugFormat("__{0}__: {1}>> Report Version is 3.0", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                        // For CM30, column 4 holds the UTF-8 template name blob, and Templates is
                        // set to "0" to match what the inserts store. For other versions, column 4
                        // is read as an integer template ID.
                        if (reader[4].ToString() != string.Empty)
                        {
                            byte[] tempByte = reader.GetSqlBytes(4).Buffer;
                            report.TemplateName = System.Text.Encoding.UTF8.GetString(tempByte);                             
                            m_logger.DebugFormat("__{0}__: {1}>> TemplateName = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, report.TemplateName);                            
                        }
                        report.Templates = "0";
                    }
                    else
                    {
                        report.Templates = reader.GetInt32(4).ToString();
                    }
                    if (reader[5].ToString() != "")
                    {
                        report.CreatedTime = reader.GetDateTime(5);
                    }
                    if (reader[6].ToString() != "")
                    {
                        report.NextSubmitTime = reader.GetDateTime(6);
                    }
                    if (reader[7].ToString() != "")
                    {
                        byte[] blob = reader.GetSqlBytes(7).Buffer;
                        report.Target = System.Text.Encoding.ASCII.GetString(blob);
                    }              

                    report.Format = reader.GetInt32(8);

                    report.From = reader.GetDateTime(9);
                    report.To = reader.GetDateTime(10);

                    // Only 1 means attachments are enabled; any other value means disabled.
                    if (reader.GetInt32(11) == 1)
                    {
                        report.EnableAttachment = true;
                    }
                    else
                    {
                        report.EnableAttachment = false;
                    }

                    if (reader[12].ToString() != "")
                    {
                        byte[] blob = reader.GetSqlBytes(12).Buffer;
                        string tmpMaillist = System.Text.Encoding.ASCII.GetString(blob);
                        // The decoded mail list is passed by reference to SetMaillist.
                        report.SetMaillist(ref tmpMaillist);
                    }
                    report.Issuer = reader.GetString(13);

                    report.IPType = reader.GetInt32(14);
                    // Trimmed, so padding from the fixed-length Char column is removed.
                    report.IPField1 = reader.GetString(15).Trim();
                    report.IPField2 = reader.GetString(16).Trim();

                    if (reader[17].ToString() != "")
                    {
                        byte[] tempByte = reader.GetSqlBytes(17).Buffer;
                        report.TemplateParam = System.Text.Encoding.UTF8.GetString(tempByte);
                        m_logger.DebugFormat("__{0}__: {1}>> TemplateParam = {2}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, report.TemplateParam);
                    }
                    // Read without a NULL check, so a NULL here throws and is wrapped below.
                    report.FrequencyOption = reader.GetInt32(18);
                }
            }
            catch (SqlException e)
            {
                throw new Exception("Cannot read ontime report profile from DB", e);
            }
            catch (Exception e)
            {
                throw new Exception("Cannot get schedule report profile", e);
            }
            finally
            {
                // The reader is closed whether or not the mapping succeeded.
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }
        
        /// <summary>
        /// The scheduled-row layout differs from the one-time layout after column 8. Columns 9 to
        /// 11 are frequency, every-X and option. Column 12 is the calendar flag, 13 the attachment
        /// flag, 14 the mail list, 15 the issuer, 16 the IP type, 17 and 18 the IP fields, and 19
        /// the template parameter.
        /// </summary>
        private void GetReportScheduleProfile(ReportProfile report, SqlDataReader reader)
        {
            // Logs the value the new profile carries before any column is copied.
            m_logger.DebugFormat("__OldProfileWrapper__: GetReportScheduleProfile: report.LastSubmittedTime = {0}", report.LastSubmittedTime.ToString());
            try
            {
                if (reader.HasRows)
                {
                    report.ID = reader.GetString(0);
                 
                    report.Name = reader.GetString(1).Trim();
                    if (reader[2].ToString() != "")
                    {
                        report.Description = reader.GetString(2).Trim();
                    }

                    report.Version = (TemplateVersion)reader.GetInt32(3);
                    if (report.Version == TemplateVersion.CM30)
                    {
                        if (reader[4].ToString() != string.Empty)
                        {
                            byte[] tempByte = reader.GetSqlBytes(4).Buffer;
                            report.TemplateName = System.Text.Encoding.UTF8.GetString(tempByte);                            
                        }
                        report.Templates = "0";
                    }
                    else
                    {
                        report.Templates = reader.GetInt32(4).ToString();
                    }
                    if (reader[5].ToString() != "")
                    {
                        report.CreatedTime = reader.GetDateTime(5);
                    }
                    if (reader[6].ToString() != "")
                    {
                        report.NextSubmitTime = reader.GetDateTime(6);
                    }
                    if (reader[7].ToString() != "")
                    {
                        byte[] blob = reader.GetSqlBytes(7).Buffer;
                        report.Target = System.Text.Encoding.ASCII.GetString(blob);
                    }                                    

                    report.Format = reader.GetInt32(8);

                    report.Frequency = reader.GetInt32(9);
                    // The integer is cast straight to the enum. A value with no defined member is
                    // kept as a bare number rather than rejected.
                    report.ScheduleTriggerFrequency = (TirggerFrequency)report.Frequency;

                    report.FrequencyEveryX = reader.GetInt32(10);
                    report.ScheduleTriggerPeriod = (TirggerPeriod)report.FrequencyEveryX;
                    report.FrequencyOption = reader.GetInt32(11);

                    // Column 13 is read before column 12; both are turned into booleans, with 1
                    // meaning true.
                    if (reader.GetInt32(13) == 1)
                    {
                        report.EnableAttachment = true;
                    }
                    else
                    {
                        report.EnableAttachment = false;
                    }



                    if (reader.GetInt32(12) == 1)
                    {
                        report.IsUseCalendarDay = true;
                    }
                    else
                    {
                        report.IsUseCalendarDay = false;
                    }
                    if (reader[14].ToString() != "")
                    {
                        byte[] blob = reader.GetSqlBytes(14).Buffer;
                        string tmpMaillist = System.Text.Encoding.ASCII.GetString(blob);
                        report.SetMaillist(ref tmpMaillist);
                    }
                    report.Issuer = reader.GetString(15);
                    report.IPType = reader.GetInt32(16);
                    // These IP fields are not trimmed, unlike in the one-time read.
                    report.IPField1 = reader.GetString(17);
                    report.IPField2 = reader.GetString(18);

                
                    if (reader[19].ToString() != "")
                    {
                        byte[] tempByte = reader.GetSqlBytes(19).Buffer;
                        report.TemplateParam = System.Text.Encoding.UTF8.GetString(tempByte);
                    }
                }
            }
            catch (SqlException e)
            {
                throw new Exception("Cannot read schedule report profile from DB", e);
            }
            catch (Exception e)
            {
                throw new Exception("Cannot get schedule report profile", e);
            }
            finally
            {
                if (!reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// When enabling, re-reads the stored scheduled profile. If its next run time has already
        /// passed, for example a stored 09:00 when it is now 10:00, that time is reset on the
        /// re-read copy before the base status change runs on the caller's report. Disabling skips
        /// the check.
        /// </summary>
        public override bool SwitchStatus(ReportProfile report, ProfileStatus status)
        {
            if (status == ProfileStatus.Enable)
            {
                ReportProfile tempReport = GetReportSubscription(report.ID, report.Version, ReportType.Schedule);
                if (tempReport.NextSubmitTime.CompareTo(System.DateTime.Now) < 0) // current time > next execute time
                {
                    ResetNextGenerationTime(tempReport);
                }
            }

            return base.SwitchStatus(report, status);
        }

        /// <summary>
        /// Enables or disables every CM25 scheduled task in one statement. When enabling, it first
        /// resets overdue next run times one report at a time, then reloads the CM25 schedule.
        /// </summary>
        public void SwitchAllCM25ReportStatus(ProfileStatus status)
        {
            if (status == ProfileStatus.Enable)
            {
                using (DataTable dt = new DataTable())
                {
                    try
                    {
                        // The connection must be closed again before the loop below, because
                        // GetReportSubscription opens it itself, and opening a connection that is
                        // already open throws.
                        m_Conn.Open();

                        // The version comes from an enum's integer value, so the query text is
                        // fixed.
                        using (SqlDataAdapter ha = new SqlDataAdapter("Select ReportID From v_ReportSchedule Where RPT_Version = " + (int)TemplateVersion.CM25, m_Conn))
                        {
                            ha.Fill(dt);
                        }
                    }
                    catch (SqlException e)
                    {
                        throw e;
                    }
                    finally
                    {
                        if (m_Conn.State == System.Data.ConnectionState.Open)
                        {
                            m_Conn.Close();
                        }
                    }

                    ReportProfile tempReport;
                    // Each lookup opens and closes the connection, so there is one round trip per
                    // CM25 report.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        tempReport = GetReportSubscription(dt.Rows[i][0].ToString(), TemplateVersion.CM25, ReportType.Schedule);
                        if (tempReport.NextSubmitTime.CompareTo(System.DateTime.Now) < 0) // current time > next execute time
                        {
                            ResetNextGenerationTime(tempReport);
                        }
                    }
                }
            }

            try
            {
                m_Conn.Open();

                // Rows are chosen by a nonzero template ID rather than by RPT_Version. The insert
                // paths in this class bind @iRPT_TmpID as 0 for every version except CM25. The
                // status enum's integer value is written into RPT_Stop.
                m_Scmd.CommandText = "Update dbo.tb_ReportScheduleTask Set RPT_Stop = @iRPT_TaskStatus Where RPT_TemplateID <>0 and RPT_Recurrence <> 0 ";
                m_Scmd.Parameters.Clear();
                m_Scmd.Parameters.Add("@iRPT_TaskStatus", System.Data.SqlDbType.Int).Value = (int)status;
                m_Scmd.ExecuteNonQuery();

                // Runs while the connection is still open, so a reload failure is wrapped by the
                // catch below.
                ReloadSchedule(TemplateVersion.CM25);
            }
            catch (Exception e)
            {
                throw new Exception("Error occurs when switch all cm2.5 report stataus", e);
            }
            finally
            {
                if (m_Conn.State == System.Data.ConnectionState.Open)
                {
                    m_Conn.Close();
                }
            }
        }
    }
}
