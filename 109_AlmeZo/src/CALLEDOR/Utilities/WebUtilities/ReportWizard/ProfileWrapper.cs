/*
 * Reads and changes report subscriptions stored in SQL Server, and works out when a scheduled
 * report should next run. The class keeps one connection and one reusable command in fields. Each
 * database method clears that command's parameters, opens the connection, runs its query or stored
 * procedure and closes the connection in a finally block, so calls on one instance must not
 * overlap. Deleting a subscription or switching its status also asks the report server over IPC to
 * reload its schedule, and deleting removes stored report instances as well. The date helpers fill
 * in From/To for one-time reports and NextSubmitTime for daily (100), weekly (200) and monthly
 * (300) schedules, while virtual stubs leave insert, update, load and copy to derived classes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using log4net.Config;

using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class ProfileWrapper
    {
        /// <summary>
        /// Used only by the daily branch of SetScheduleSubmitTime, to trace how NextSubmitTime is
        /// chosen.
        /// </summary>
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(ProfileWrapper));

        /// <summary>
        /// Set only by the constructor that takes a connection string, so it stays null after the
        /// parameterless constructor. DeleteSubscription passes it on to InstanceWrapper and
        /// SelectedTreeNodeTable.
        /// </summary>
        protected IConnectionString m_ConnStr;

        /// <summary>
        /// Shared by the database methods below, each of which opens it for one call and closes it
        /// again in its finally block.
        /// </summary>
        protected SqlConnection m_Conn;

        /// <summary>
        /// Reused by every method that runs SQL on m_Conn; each clears Parameters before adding its
        /// own, so values from an earlier call never carry over.
        /// </summary>
        protected SqlCommand m_Scmd;  // select cmd
        protected string message;

        protected string m_strPhPath;
        /// <summary>
        /// Points log4net at the configuration file whose path ReportUtility.GetLoggerLocation
        /// returns; only the connection-string constructor calls it.
        /// </summary>
        private void InitLog4net()
        {
            XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation()));
        }

        //have the db connection string
        public ProfileWrapper(IConnectionString connStr)
        {
            // Logging is configured first and the connection and command are built next, so the
            // GetStortedFolder hook runs last and an override can use m_ConnStr and m_Conn.
            InitLog4net(); 
            m_ConnStr = connStr;

            m_Conn = new SqlConnection();
            m_Conn.ConnectionString = m_ConnStr.GetConnectionString();

            m_Scmd = new SqlCommand();
            m_Scmd.Connection = m_Conn;

            // A virtual call from a base constructor dispatches to the override before the derived
            // constructor's own body has run, so an override must not rely on fields that the
            // derived constructor sets.
            GetStortedFolder();
        }

        //not have the db connection string
        public ProfileWrapper()
        {

            // The connection gets no ConnectionString here, so methods on m_Conn cannot open it.
            // GetAllUsers, GetAllGroup and ReloadSchedule build their own connection strings and
            // still work.
            m_Conn = new SqlConnection();
            m_Scmd = new SqlCommand();
            m_Scmd.Connection = m_Conn;
        }

        /// <summary>
        /// Releases the shared connection and command when the garbage collector finalizes the
        /// object.
        /// </summary>
        ~ProfileWrapper()
        {
            m_Conn.Dispose();
            m_Scmd.Dispose();
        }

        /// <summary>
        /// Returns the ReportName of one v_ReportSchedule row whose ReportID equals taskID, or an
        /// empty string when none matches. SQL errors come back as ReportUtilityException carrying
        /// the taskID and the SQL message.
        /// </summary>
        public string GetScheduleReportNameByTaskID(string taskID)
        {
            string strReportName = string.Empty; ;
            try
            {
                m_Conn.Open();

                m_Scmd.Parameters.Clear();
                m_Scmd.CommandText = " SELECT top 1 ReportName FROM v_ReportSchedule WHERE ReportID = @taskID ";
                m_Scmd.Parameters.Add("@taskID", System.Data.SqlDbType.NVarChar, 256).Value = taskID;

                using (SqlDataReader rd = m_Scmd.ExecuteReader())
                {
                    if (rd.HasRows && rd.Read())
                    {
                        strReportName = rd.GetString(0);
                        rd.Close();
                    }
                }

            }
            catch (SqlException ex)
            {
                throw new ReportUtilityException(
                    String.Format("Looking forreport name of  ScheduleReport ,taskID:[{0}], LooException msg; {1}", taskID, ex.Message)
                );
            }
            finally
            {
                // Closing in finally releases the shared connection whether the query succeeded or
                // threw; the state check skips Close when Open itself failed.
                if (m_Conn.State == System.Data.ConnectionState.Open)
                {
                    m_Conn.Close();
                }
            }

            return strReportName;

        }

        /// <summary>
        /// Empty in the base class; the constructor calls it as a hook for derived classes.
        /// </summary>
        protected virtual void GetStortedFolder()
        {
        }

        /// <summary>
        /// Base version writes nothing and returns false.
        /// </summary>
        public virtual bool InsertSubscription(ReportProfile report)
        {
            return false;
        }

        /// <summary>
        /// Base version writes nothing and returns false. ResetNextGenerationTime persists its
        /// result only through this method, so the new time is stored only by an override.
        /// </summary>
        public virtual bool UpdateSubscription(ReportProfile report)
        {
            return false;
        }

        /// <summary>
        /// Base version does not read the database; it returns a profile holding only the id,
        /// version and type that were passed in.
        /// </summary>
        public virtual ReportProfile GetReportSubscription(string id, TemplateVersion version, ReportType type)
        {
            ReportProfile aReport = new ReportProfile();
            aReport.ID = id;
            aReport.Version = version;
            aReport.MyType = type;
            return aReport;
        }

        /// <summary>
        /// The stored procedure returns one row per stored report instance, with data store folder
        /// and subscription name. Each folder's instances are deleted, then the schedule is
        /// reloaded. Returns true when all of this succeeds and false only for an empty id; any
        /// failure throws.
        /// </summary>
        public bool DeleteSubscription(string subid, TemplateVersion version, out string strSubName)
        {
            strSubName = "";
            // The caller gets false and strSubName stays empty, with no database call made.
            if (subid == "")
            {
                return false;
            }

            try
            {
                m_Conn.Open();

                m_Scmd.CommandText = "exec sp_RPT_DeleteSubscription @id , @version";

                m_Scmd.Parameters.Clear();

                m_Scmd.Parameters.Add("@id", System.Data.SqlDbType.Char, 36).Value = subid;
                m_Scmd.Parameters.Add("@version", System.Data.SqlDbType.Int, 36).Value = (int)version;

                using (SqlDataReader rd = m_Scmd.ExecuteReader())
                {
                    // For CM50 subscriptions the tree-node selections keyed by the subscription id
                    // are removed too, before the returned rows are read.
                    if (version == TemplateVersion.CM50)
                    {
                        SelectedTreeNodeTable.DeleteByReferenceKey(subid, m_ConnStr);
                    }

                    // Column 0 is the data store folder and column 1 the subscription name. With
                    // several rows, strSubName ends up holding the name from the last row.
                    while (rd.HasRows && rd.Read())
                    {
                        InstanceWrapper iw = new InstanceWrapper(m_ConnStr);
                        string strDataStoreFolder = string.Empty;
                        strDataStoreFolder = rd.GetString(0);
                        strSubName = rd.GetString(1);
                        iw.DeleteReportInstance(strDataStoreFolder, version);
 
                    }

                    // This reload runs after the database delete has already executed, so an IPC
                    // failure here throws even though the subscription is gone.
                    ReloadSchedule(version);
                }
            }
            catch (SqlException ex)
            {
                throw new System.Exception("Cannot delete subscription from DB", ex);
            }
            catch (Exception ex)
            {
                // SqlException is caught by the earlier, more specific clause. Every other
                // exception is sorted by whether its message contains "IPC", which picks the
                // wrapping message.
                if (ex.Message.Contains("IPC"))
                {
                    throw new System.Exception("Cannot reload schedule due to IPC error or IPC doesn't work", ex);
                }
                else
                {
                    throw new System.Exception("Error occurs!!", ex);
                }
            }
            finally
            {
                if (m_Conn.State == System.Data.ConnectionState.Open)
                {
                    m_Conn.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Appends user names to the caller's list and keeps any items already in it. It uses its
        /// own connection built from the db_CMConnectionString entry, independent of m_Conn, so it
        /// works after either constructor. Empty names are skipped, and any failure is wrapped as
        /// "Cannot get user list".
        /// </summary>
        public void GetAllUsers(ref List<string> list)
        {
            WebConnectionStrings connStrs = new WebConnectionStrings("db_CMConnectionString");

            try
            {
                using (SqlConnection conn = new SqlConnection(connStrs.GetConnectionString()))
                using (SqlCommand scmd = new SqlCommand())
                {

                    scmd.Connection = conn;
                    conn.Open();
                    scmd.CommandText = "exec sp_RPT_RecipientList @type";
                    scmd.Parameters.Clear();
                    scmd.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = 1;// 1 means users
                    using (SqlDataReader rd = scmd.ExecuteReader())
                    {
                        while (rd.HasRows && rd.Read())
                        {
                            if (rd.GetString(0) == string.Empty) continue;
                            list.Add(rd.GetString(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot get user list", ex);
            }
        }

        public void GetAllGroup(ref List<string> list)
        {
            WebConnectionStrings connStrs = new WebConnectionStrings("db_CMConnectionString");

            try
            {
                using (SqlConnection conn = new SqlConnection(connStrs.GetConnectionString()))
                using (SqlCommand scmd = new SqlCommand())
                {

                    scmd.Connection = conn;
                    conn.Open();
                    scmd.CommandText = "exec sp_RPT_RecipientList @type";
                    scmd.Parameters.Clear();
                    scmd.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = 2;// 2 means groups
                    using (SqlDataReader rd = scmd.ExecuteReader())
                    {
                        while (rd.HasRows && rd.Read())
                        {
                            String tempStr = rd.GetString(0);
                            if (tempStr == string.Empty) continue;
                            list.Add(tempStr.Replace("(G)", ""));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot get group list", ex);
            }
        }
        /// <summary>
        /// Frequency 0 marks a one-time report, which gets a From/To data range. Any other value
        /// goes to SetScheduleSubmitTime, which changes NextSubmitTime only for 100, 200 or 300.
        /// </summary>
        protected void CountDateRange(ReportProfile aReport)
        {
            if (aReport.Frequency == 0)
            {
                SetOnetimeDataRange(aReport);
            }
            else
            {
                SetScheduleSubmitTime(aReport);
            }
        }

        private void SetOnetimeDataRange(ReportProfile report)
        {
            // Current time with seconds and milliseconds dropped, so 14:37:52.3 becomes 14:37:00.
            DateTime now = new DateTime(
                    DateTime.Now.Year,
                    DateTime.Now.Month,
                    DateTime.Now.Day,
                    DateTime.Now.Hour,
                    DateTime.Now.Minute,
                    0
                );

            // FrequencyOption picks the data window; an option outside 0–5 leaves From and To
            // unchanged.
            switch (report.FrequencyOption)
            {
                case 0:     //immediately
                    // From is fixed at 1 January 1900, so the range reaches from that date up to
                    // the current minute.
                    report.From = new DateTime(1900, 1, 1);
                    report.To = now;
                    break;

                case 1:     //last 24 hours
                    report.To = now;
                    // Exactly 24 hours before the minute-truncated now, so 14:37:00 gives 14:37:00
                    // the day before.
                    report.From = report.To.AddDays(-1);
                    break;

                case 2:     //yesterday
                    // The "yesterday" option is built from yesterday: From is yesterday at midnight
                    // and To is yesterday at 23:59:59.999.
                    report.From = DateTime.Today.AddDays(-1);
                    report.To = DateTime.Today.AddDays(-1);
                    report.To = report.To.AddDays(1);
                    report.To = report.To.AddMilliseconds(-1);
                    break;

                case 3:     //last 7 days
                    // For options 3, 4 and 5, From is midnight N days ago while To is the current
                    // minute, so the window also covers the part of today already elapsed. At
                    // 10:15 on the 20th, "last 7 days" gives the 13th at 00:00 through the 20th at
                    // 10:15.
                    report.From = DateTime.Today;
                    report.From = report.From.AddDays(-7);
                    report.To = now;
                    break;

                case 4:     //last 14 days
                    report.From = DateTime.Today;
                    report.From = report.From.AddDays(-14);
                    report.To = now;
                    break;

                case 5:     //last 30 days
                    report.From = DateTime.Today;
                    report.From = report.From.AddDays(-30);
                    report.To = now;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Starts from the stored NextSubmitTime, which holds the chosen time of day and sometimes
        /// a date, and from the current minute. Only the hour and minute of the stored value
        /// survive the rebasing steps.
        /// </summary>
        private void SetScheduleSubmitTime(ReportProfile report)
        {
            DateTime now = new DateTime(
                   DateTime.Now.Year,
                   DateTime.Now.Month,
                   DateTime.Now.Day,
                   DateTime.Now.Hour,
                   DateTime.Now.Minute,
                   0
               );
            // DateTime.MinValue means no submit time was set, so the report is left untouched.
            if (report.NextSubmitTime == DateTime.MinValue)
            {
                return;
            }

            //repeat daily
            if (report.Frequency == 100)
            {

                m_logger.DebugFormat("ScheduleType:Daily, NextSubmitTime = {0}, now = {1}", report.NextSubmitTime.ToString(), now.ToString());

                // A future time is kept with its seconds dropped. A past time moves to today at
                // the same hour and minute, then FrequencyEveryX days are added. With now at 10:00
                // on the 5th, a stored 08:30 on the 3rd and FrequencyEveryX of 1, the result is
                // 08:30 on the 6th.
                if (report.NextSubmitTime.CompareTo(now) > 0)
                {
                    m_logger.Debug("Immediately[Yes]");
                    report.NextSubmitTime = new DateTime(
                        report.NextSubmitTime.Year,
                        report.NextSubmitTime.Month,
                        report.NextSubmitTime.Day,
                        report.NextSubmitTime.Hour,
                        report.NextSubmitTime.Minute,
                        0
                        );
                }
                else
                {
                    m_logger.Debug("Immediately[No]");
                    report.NextSubmitTime = new DateTime(
                      now.Year,
                      now.Month,
                      now.Day,
                      report.NextSubmitTime.Hour,
                      report.NextSubmitTime.Minute,
                      0
                      );
                    report.NextSubmitTime = report.NextSubmitTime.AddDays(report.FrequencyEveryX);
                }
                m_logger.DebugFormat("ScheduleType:Daily, Final NextSubmitTime = {0}", report.NextSubmitTime.ToString());
            }

            //repeat weekly
            else if (report.Frequency == 200)
            {

                // A past time is moved onto today at the same hour and minute, and a future time
                // is kept; either way seconds are dropped before the weekday shift.
                if (report.NextSubmitTime.CompareTo(now) < 0)
                {
                    report.NextSubmitTime = new DateTime(
                        now.Year,
                        now.Month,
                        now.Day,
                        report.NextSubmitTime.Hour,
                        report.NextSubmitTime.Minute,
                        0
                        );
                }
                else
                {
                    report.NextSubmitTime = new DateTime(
                        report.NextSubmitTime.Year,
                        report.NextSubmitTime.Month,
                        report.NextSubmitTime.Day,
                        report.NextSubmitTime.Hour,
                        report.NextSubmitTime.Minute,
                        0
                        );
                }

                // FrequencyOption is compared with DayOfWeek, so it holds the target weekday (0 is
                // Sunday). Adding 7 before the modulo keeps addDays in 0–6. For a Monday target
                // (1) and a Thursday date (4), (7 + (1 − 4)) % 7 = 4, and Thursday plus 4 days is
                // Monday; the same weekday gives 0.
                int preWeekday = report.FrequencyOption;
                int nowWeekday = (int)report.NextSubmitTime.DayOfWeek;
                int addDays = (7 + (preWeekday - nowWeekday)) % 7;

                report.NextSubmitTime = report.NextSubmitTime.AddDays(addDays);
            }

            else if (report.Frequency == 300) //monthly
            {
                // When now is past the stored time, the date is rebased onto today, keeping the
                // hour and minute. Otherwise the stored future date stays as the starting point
                // for the options below.
                if (now.CompareTo(report.NextSubmitTime) > 0)
                {
                    report.NextSubmitTime = new DateTime(
                        now.Year,
                        now.Month,
                        now.Day,
                        report.NextSubmitTime.Hour,
                        report.NextSubmitTime.Minute,
                        0
                        );
                }

                // Options 1 and 15 are days of the month that every month has, so the date can be
                // built directly. Any other number below 32 is used as the day in the last branch,
                // and a day the month lacks, such as 31 in April, is moved back to that month's
                // last day.
                if (report.FrequencyOption == 1 || report.FrequencyOption == 15)
                {
                    // Same month and time of day as the starting point, with the day replaced by 1
                    // or 15.
                    DateTime nextTime = new DateTime(
                        report.NextSubmitTime.Year,
                        report.NextSubmitTime.Month,
                        report.FrequencyOption,
                        report.NextSubmitTime.Hour,
                        report.NextSubmitTime.Minute,
                        0
                        );

                    //如果选择在当前月生成报表的，但是当前时间已经过了，则算到下一个月
                    if (report.NextSubmitTime.CompareTo(nextTime) > 0)
                    {
                        // Starting on the 20th at 09:00 with option 15 gives the 15th at 09:00,
                        // which is earlier, so the result is the 15th of the next month.
                        report.NextSubmitTime = nextTime.AddMonths(1);
                    }
                    else
                    {
                        report.NextSubmitTime = nextTime;
                    }

                    //最终判断报表生成的当天是否已经过了
                    if (now.CompareTo(report.NextSubmitTime) > 0)
                    {
                        // Covers the rebased-to-today case. If today is the 15th, the stored time
                        // is 08:00 and now is 10:00, the steps above give today at 08:00, which
                        // has already passed, so it moves to the 15th of the next month.
                        report.NextSubmitTime = report.NextSubmitTime.AddMonths(1);
                    }
                }
                else if (report.FrequencyOption == 32)
                {
                    //选择了月底
                    DateTime nextTime = new DateTime(
                       now.Year,
                       now.Month,
                       DateTime.DaysInMonth(now.Year, now.Month),
                       report.NextSubmitTime.Hour,
                       report.NextSubmitTime.Minute,
                       0
                       );

                    //如果选择在当前月生成报表的，但是当前时间已经过了，则算到下一个月
                    if (report.NextSubmitTime.CompareTo(nextTime) > 0)
                    {
                        // AddMonths keeps the day number or lowers it, so going from a 30-day
                        // month into a 31-day month would land on the 30th. Rebuilding with
                        // DaysInMonth puts the date back on the new month's last day.
                        nextTime = nextTime.AddMonths(1);
                        report.NextSubmitTime = new DateTime(
                            nextTime.Year,
                            nextTime.Month,
                            DateTime.DaysInMonth(nextTime.Year, nextTime.Month),
                            nextTime.Hour,
                            nextTime.Minute,
                            0
                            );
                    }
                    else
                    {
                        report.NextSubmitTime = nextTime;
                    }

                    // The computed month-end has already passed, so it moves to next month's last
                    // day, rebuilt the same way so it stays on the last day.
                    if (report.NextSubmitTime.CompareTo(now) < 0)
                    {
                        report.NextSubmitTime = report.NextSubmitTime.AddMonths(1);
                        report.NextSubmitTime = new DateTime(
                            report.NextSubmitTime.Year,
                            report.NextSubmitTime.Month,
                            DateTime.DaysInMonth(report.NextSubmitTime.Year, report.NextSubmitTime.Month),
                            report.NextSubmitTime.Hour,
                            report.NextSubmitTime.Minute,
                            0
                            );
                    }
                }
                else
                {
                    // Any other option becomes that day in the starting month, lowered to the
                    // month's length when the month is shorter.
                    DateTime nextTime = OnMonthDay(report.NextSubmitTime, report.FrequencyOption);

                    //如果选择在当前月生成报表的，但是当前时间已经过了，则算到下一个月
                    if (report.NextSubmitTime.CompareTo(nextTime) > 0)
                    {
                        // The option is reapplied after AddMonths instead of keeping nextTime's
                        // day, so option 31 that fell to the 30th in a short month returns to the
                        // 31st in a 31-day month.
                        report.NextSubmitTime = OnMonthDay(nextTime.AddMonths(1), report.FrequencyOption);
                    }
                    else
                    {
                        report.NextSubmitTime = nextTime;
                    }

                    //最终判断报表生成的当天是否已经过了
                    if (now.CompareTo(report.NextSubmitTime) > 0)
                    {
                        report.NextSubmitTime = OnMonthDay(report.NextSubmitTime.AddMonths(1), report.FrequencyOption);
                    }
                }

            }
        }

        /// <summary>
        /// Keeps the year, month, hour and minute of t, zeroes the seconds, and caps the day at the
        /// month's length, so day 31 in a 28-day month gives the 28th.
        /// </summary>
        private static DateTime OnMonthDay(DateTime t, int day)
        {
            return new DateTime(t.Year, t.Month, Math.Min(day, DateTime.DaysInMonth(t.Year, t.Month)), t.Hour, t.Minute, 0);
        }

        /// <summary>
        /// Base version copies nothing: it returns false and sets name to an empty string.
        /// </summary>
        public virtual bool CopyScheduleSubscription(string reportID, TemplateVersion version, string newIssuer, string newIssuerGUID, out string name)
        {
            name = string.Empty;
            return false;
        }
        /// <summary>
        /// Builds candidate names from UtilityRes.CopyOf1 (name only) for index 0 and CopyOf2
        /// (index, then name) for 1, 2, 3 and so on. Each candidate is checked against
        /// v_ReportSchedule for the same name and version, and the first one with no match is
        /// returned. The connection stays open across all probes, and the loop ends only on a free
        /// name or a SQL exception.
        /// </summary>
        protected string GetNewSubscriptionName(string name, TemplateVersion version)
        {
            string newName = string.Empty;
            int index = 0;

            try
            {
                m_Conn.Open();
                while (true)
                {

                    //0 means copied only once
                    if (0 == index)
                    {
                        newName = string.Format(UtilityRes.CopyOf1, name);
                    }
                    else
                    {
                        //->1 means copied twice .....
                        newName = string.Format(UtilityRes.CopyOf2, index.ToString(), name);
                    }
                    m_Scmd.Parameters.Clear();
                    m_Scmd.CommandText = " Select count(*)  from v_ReportSchedule  where ReportName =@name AND RPT_Version=@version";
                    m_Scmd.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 256).Value = newName;
                    m_Scmd.Parameters.Add("@version", System.Data.SqlDbType.Int).Value = (int)version;
                    using (SqlDataReader rd = m_Scmd.ExecuteReader())
                    {
                        int count = 0;

                        // If the query returns no row, count stays 0 and the candidate is taken as
                        // free.
                        if (rd.HasRows && rd.Read())
                        {
                            count = rd.GetInt32(0);
                            rd.Close();
                        }
                        if (count == 0)
                        {
                            //there is no reportname match the pattern;
                            break;
                        }
                    }

                    index = index + 1;
                }

            }
            catch (SqlException ex)
            {
                throw new ReportUtilityException(
                    String.Format("Looking for new name of  subscription [{0}], LooException msg; {1}", name, ex.Message)
                );
            }
            finally
            {
                if (m_Conn.State == System.Data.ConnectionState.Open)
                {
                    m_Conn.Close();
                }
            }

            return newName;
        }

        /// <summary>
        /// Splits a semicolon-separated list and skips empty entries. Entries containing "(G)" lose
        /// their first three characters (the mark's length) and go to groups, the rest to users,
        /// each joined with commas and the trailing comma trimmed. "(G)Sales;bob;;(G)Ops" gives
        /// groups "Sales,Ops" and users "bob"; input is not changed.
        /// </summary>
        protected void AnalysisMaillist(ref string input, ref string groups, ref string users)
        {
            string[] strMaillist = input.Split(';');

            string strGroupMark = "(G)";

            StringBuilder sbGroup = new StringBuilder();
            StringBuilder sbUser = new StringBuilder();

            for (int i = 0; i < strMaillist.Length; ++i)
            {
                if (strMaillist[i] == string.Empty)
                {
                    continue;
                }
                if (strMaillist[i].Contains(strGroupMark))
                {
                    sbGroup.Append(strMaillist[i].Substring(strGroupMark.Length) + ",");
                }
                else
                {
                    sbUser.Append(strMaillist[i] + ",");
                }
            }
            groups = sbGroup.ToString().TrimEnd(',');
            users = sbUser.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Reads the ID_CMD_PROCESSOR entry from the process table at db_CMConnectionString to find
        /// the command processor's port, and uses 20101 when that entry is missing. Unknown and
        /// CM30 versions go to the old schedule reload and all others to the new one. The IPC
        /// call's result is returned, and the callers in this class discard it.
        /// </summary>
        protected int ReloadSchedule(TemplateVersion version)
        {
            WebConnectionStrings connStr = new WebConnectionStrings("db_CMConnectionString");
            ProcessInfoTable pit = ProcessInfoTable.GetProcessInfoTable(connStr);
            int port;
            if (pit.ProcessesInfo.ContainsKey("ID_CMD_PROCESSOR"))
            {
                port = pit.ProcessesInfo["ID_CMD_PROCESSOR"].Port;
            }
            else
            {
                port = 20101;
            }

            CALLEDORReportServerIPC ipc = new CALLEDORReportServerIPC();

            if (version == TemplateVersion.Unknown || version == TemplateVersion.CM30)
            {
                return ipc.ReloadOldReportSchedule(port);
            }
            else
            {
                return ipc.ReloadNewReportSchedule(port);
            }


        }

        /// <summary>
        /// Moves an overdue NextSubmitTime forward past now, then hands the profile to
        /// UpdateSubscription. days is the whole number of days since NextSubmitTime, truncated
        /// toward zero, and is negative when that time is still ahead.
        /// </summary>
        protected void ResetNextGenerationTime(ReportProfile report)
        {
            DateTime now = DateTime.Now;
            TimeSpan span = now.Subtract(report.NextSubmitTime);
            int days = (int)(span.TotalDays / 1);

            switch (report.Frequency)
            {
                case 100:
                    // With a stored 08:00 on the 3rd and now 10:00 on the 5th, days is 2, so 3
                    // days are added to give 08:00 on the 6th. The check below adds one more day
                    // if that is still behind now; FrequencyEveryX is not used for daily.
                    report.NextSubmitTime = report.NextSubmitTime.AddDays(days + 1);
                    if (now.CompareTo(report.NextSubmitTime) > 0)
                    {
                        report.NextSubmitTime = report.NextSubmitTime.AddDays(1);
                    }
                    break;

                case 200:
                    // The period is 7 × FrequencyEveryX days. days is rounded up to a whole number
                    // of periods, and 0 counts as one full period. With FrequencyEveryX 2 (14
                    // days) and days 20, the shift is ((20 / 14) + 1) × 14 = 28 days; one more
                    // period is added if the result is still in the past.
                    int weeks = 7 * report.FrequencyEveryX;
                    if (days == 0)
                    {
                        days = weeks;
                    }

                    if (days % weeks == 0)
                    {
                        report.NextSubmitTime = report.NextSubmitTime.AddDays(days);
                    }
                    else
                    {
                        days = ((days / weeks) + 1) * weeks;
                        report.NextSubmitTime = report.NextSubmitTime.AddDays(days);
                    }

                    if (report.NextSubmitTime.CompareTo(now) < 0)
                    {
                        report.NextSubmitTime = report.NextSubmitTime.AddDays(weeks);
                    }
                    break;

                case 300:
                    // Rebased onto today at the stored hour and minute, then resolved by option as
                    // in SetScheduleSubmitTime, skipping its comparison against the starting date:
                    // days 1 and 15 directly, 32 as month-end, anything else through OnMonthDay,
                    // each moved one month on if already passed.
                    report.NextSubmitTime = new DateTime(
                            now.Year,
                            now.Month,
                            now.Day,
                            report.NextSubmitTime.Hour,
                            report.NextSubmitTime.Minute,
                            0
                            );

                    if (report.FrequencyOption == 1 || report.FrequencyOption == 15)
                    {
                        report.NextSubmitTime = new DateTime(
                            report.NextSubmitTime.Year,
                            report.NextSubmitTime.Month,
                            report.FrequencyOption,
                            report.NextSubmitTime.Hour,
                            report.NextSubmitTime.Minute,
                            0
                            );
                        if (now.CompareTo(report.NextSubmitTime) > 0)
                        {
                            report.NextSubmitTime = report.NextSubmitTime.AddMonths(1);
                        }
                    }
                    else if (report.FrequencyOption == 32)
                    {
                        report.NextSubmitTime = new DateTime(
                            report.NextSubmitTime.Year,
                            report.NextSubmitTime.Month,
                            DateTime.DaysInMonth(report.NextSubmitTime.Year, report.NextSubmitTime.Month),
                            report.NextSubmitTime.Hour,
                            report.NextSubmitTime.Minute,
                            0
                            );
                        if (report.NextSubmitTime.CompareTo(now) < 0)
                        {
                            report.NextSubmitTime = report.NextSubmitTime.AddMonths(1);
                            report.NextSubmitTime = new DateTime(
                                report.NextSubmitTime.Year,
                                report.NextSubmitTime.Month,
                                DateTime.DaysInMonth(report.NextSubmitTime.Year, report.NextSubmitTime.Month),
                                report.NextSubmitTime.Hour,
                                report.NextSubmitTime.Minute,
                                0
                                );
                        }
                    }
                    else
                    {
                        report.NextSubmitTime = OnMonthDay(report.NextSubmitTime, report.FrequencyOption);
                        if (now.CompareTo(report.NextSubmitTime) > 0)
                        {
                            report.NextSubmitTime = OnMonthDay(report.NextSubmitTime.AddMonths(1), report.FrequencyOption);
                        }
                    }
                    break;



            }

            UpdateSubscription(report);
        }

        /// <summary>
        /// Sets the subscription's status through the stored procedure, then reloads the schedule.
        /// Returns true only when the procedure reports at least one affected row. Failures are
        /// wrapped the same way as in DeleteSubscription.
        /// </summary>
        public virtual bool SwitchStatus(ReportProfile aReport, ProfileStatus status)
        {
            int rows = 0;

            m_Scmd.CommandText = "exec sp_RPT_SwitchSubStatus  @version, @id,  @status";
            m_Scmd.Parameters.Clear();
            m_Scmd.Parameters.Add("@version", System.Data.SqlDbType.Int).Value = (int)aReport.Version;
            m_Scmd.Parameters.Add("@id", System.Data.SqlDbType.Char, 36).Value = aReport.ID;
            m_Scmd.Parameters.Add("@status", System.Data.SqlDbType.SmallInt).Value = (int)status;

            try
            {
                m_Conn.Open();

                rows = m_Scmd.ExecuteNonQuery();
                // The reload runs even when no rows were affected, and the return value then still
                // reports false.
                ReloadSchedule(aReport.Version);
            }
            catch (SqlException ex)
            {
                throw new System.Exception("Cannot update DB status", ex);
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("IPC"))
                {
                    throw new System.Exception("Cannot reload schedule due to IPC error or IPC doesn't work", ex);
                }
                else
                {
                    throw new System.Exception("Cannot reload schedule. Error occurs!!", ex);
                }
            }
            finally
            {
                if (m_Conn.State == System.Data.ConnectionState.Open)
                {
                    m_Conn.Close();
                }
            }

            if (rows > 0)
            {
                return true;
            }

            return false;
        }
    }
}
