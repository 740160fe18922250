/*
 * Runs one inventory advanced-search command as a background database job: CreateJob registers the
 * job under a new GUID, DoJob turns the stored JSON criteria into filter strings and XML fragments
 * and hands them to the search routine, and QueryResult, QueryProgress, Cancel and Remove later
 * reach the same job by that GUID. Every instance shares a single static connection string, taken
 * from the first CreateJob call that supplies one. The per-job fields set in CreateJob (job ID,
 * parameters, user, result table names, parsed parameters, database helper) are read by every
 * later method, so CreateJob must run first. Results are read back through stored procedures that
 * page over two per-job result tables and are reshaped into JSON either as grid rows or as
 * timeline rows with daily threat counts. IsExpired measures how long ago the job was created or
 * last finished, so the caller can decide when to clean it up.
 */
namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    using log4net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using System.Reflection;
    using System.Xml;
    using CmdHandler.Inventory;
    using CmdHandler.Inventory.DataModels;
    using JSON = AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.JSON;

    /// <summary>
    /// Holds the state of a single job; its instance fields stay unset until CreateJob runs, and
    /// the query and cleanup methods only work on the job ID that call produced.
    /// </summary>
    public class CmdHandler_Inventory : ICmdHandler
    {
        /// <summary>
        /// Shared by all instances; the m_Mod tag below prefixes the enter/leave debug lines.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(CmdHandler_Inventory));
        private static readonly string m_Mod = "[cmdInventory]";

        private static int m_CmdType = 1001;            
        /// <summary>
        /// Static, so once set it applies to all instances; CreateJob fills it only while it is
        /// still null or empty.
        /// </summary>
        private static string m_strConn = "";
        /// <summary>
        /// Guards the check-then-set of m_strConn, so two jobs created at the same time cannot both
        /// see it empty and race to write it.
        /// </summary>
        private static object m_Lock = new object();

        /// <summary>
        /// Integer values go to the database (UpdateJobStatus) and into Response.Status;
        /// QueryProgress passes back whatever status number the database stores.
        /// </summary>
        public enum JobStatus
        {
            Ongoing    = 1,
            Canceled   = 2,
            Completed  = 3,
            Aborting   = 4,
            Aborted    = 5,
            Error      = 6
        }

        private string m_strJobID;                          // JobID returned by CreateJob
        /*
         * parameters are like:
         * {
             "time_range":1,
             "view":"grid",
             "sort":{"column":"DateTime","sortAsc":false},
             "criteria":"condition"
           }
         */
        private string m_strParam;                          // Parameter in CreateJob
        /// <summary>
        /// Sent to every stored procedure and to the criteria builder, so results are scoped to the
        /// user who created the job.
        /// </summary>
        private string m_strUserGuid;
        private string m_strResultTableName_Scope;          //result table name, like "[zzCMtempdb].[CMD_JobID_Scope]"
        private string m_strResultTableName_Count;          //result table name, like "[zzCMtempdb].[CMD_JobID_Count]"
        private DateTime m_dtJobFinishedTime;               //The timestamp when finish the job.
        /// <summary>
        /// Set by CreateJob; IsExpired multiplies it by 60 to compare against elapsed seconds.
        /// </summary>
        private int m_nDefaultTimeout;                      //The value is in minutes
        /// <summary>
        /// Built from the shared connection string in CreateJob; DoJob treats null as "no usable
        /// job" and returns at once.
        /// </summary>
        private InventoryDatabaseUtility m_oDbUtil;
        /// <summary>
        /// Parsed form of m_strParam; supplies ResourceType, criteria and time_range to DoJob.
        /// </summary>
        private CmdParameter m_CmdParm;

        /// <summary>
        /// Empty before CreateJob and after a CreateJob that threw, since both catch blocks clear
        /// it.
        /// </summary>
        public string JobID
        {
            get { return m_strJobID; }
        }

        public string ResourceType
        {
            get { return m_CmdParm.ResourceType; }
        }

        public CmdHandler_Inventory()
        {
            m_strJobID = "";
        }

        /// <summary>
        /// Sets up the per-job state, then registers the job through sp_CmdCreateJob. Returns the
        /// new GUID on success and an empty string if anything throws, so callers can tell from the
        /// return value whether the job exists.
        /// </summary>
        public string CreateJob(string parameters, string connectionString, string userGuid, int defaultTimeout)
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name);
            // Only the first non-empty connection string is kept; later calls with a different
            // string still use the first one.
            lock (CmdHandler_Inventory.m_Lock)
            {
                if (string.IsNullOrEmpty(CmdHandler_Inventory.m_strConn))
                {
                    CmdHandler_Inventory.m_strConn = connectionString;
                }
            }
            // A new GUID per call, so calling CreateJob twice on one instance starts a second job
            // and leaves the first one's ID behind.
            m_strJobID = Guid.NewGuid().ToString();
            m_nDefaultTimeout = defaultTimeout;
            // Starts the expiry clock now, so a job that never reaches the end of DoJob can still
            // expire.
            m_dtJobFinishedTime = DateTime.Now;
            // Both table names contain the job GUID, so each job reads and writes its own pair of
            // tables in the zzCMtempdb schema.
            m_strResultTableName_Scope = string.Format("[zzCMtempdb].[CMD_{0}_Scope]", m_strJobID);
            m_strResultTableName_Count = string.Format("[zzCMtempdb].[CMD_{0}_Count]", m_strJobID);
            m_strParam = parameters;
            m_strUserGuid = userGuid;

            try
            {
                // Built before the parameters are parsed, so if parsing or the stored procedure
                // fails this stays set; DoJob's null check only catches a missing CreateJob call
                // or a failure in this constructor.
                m_oDbUtil = new InventoryDatabaseUtility(m_strConn);
                m_CmdParm = JsonConvert.DeserializeObject<CmdParameter>(parameters);
                using (SqlConnection connection = new SqlConnection(m_strConn))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_CmdCreateJob", connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@jobID", System.Data.SqlDbType.VarChar).Value = m_strJobID;                        
                        cmd.Parameters.Add("@cmdType", System.Data.SqlDbType.Int).Value = m_CmdType;
                        cmd.Parameters.Add("@userID", System.Data.SqlDbType.VarChar).Value = m_strUserGuid;
                        cmd.Parameters.Add("@paraJSON", System.Data.SqlDbType.VarChar).Value = m_strParam;
                        cmd.Parameters.Add("@resultTable_Scope", System.Data.SqlDbType.VarChar).Value = m_strResultTableName_Scope;
                        cmd.Parameters.Add("@resultTable_Count", System.Data.SqlDbType.VarChar).Value = m_strResultTableName_Count;

                        // Fixed 30-second limit; a slow sp_CmdCreateJob raises SqlException and
                        // clears the job ID.
                        cmd.CommandTimeout = 30;
                        connection.Open();
                        DataTable result = new DataTable();
                        SqlDataAdapter cmdResult = new SqlDataAdapter(cmd);
                        cmdResult.Fill(result);
                    }
                }
            }
            catch (SqlException exp)
            {
                m_logger.ErrorFormat("_CreateJob__: {0}: SQL Exception from sp_CmdCreateJob: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                // Clearing the ID is the only failure signal the caller gets, because the method
                // returns m_strJobID.
                m_strJobID = "";
            }
            catch (Exception exp)
            {
                m_logger.ErrorFormat("_CreateJob__: {0}: Exception: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                m_strJobID = "";
            }
            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}, JobID={3}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name, m_strJobID);
            return m_strJobID;
        }

        /// <summary>
        /// Builds every filter input for the search from the stored parameters and runs
        /// DoInventoryAdvSearch synchronously. Any exception marks the job as Error in the database
        /// rather than propagating, and the finish time is updated on both success and failure.
        /// </summary>
        public void DoJob()
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name);
            if (m_oDbUtil == null)
            {
                return;
            }
            try
            {
                string strSQLCacheStmt = string.Empty;
                string strSortBy = string.Empty;
                bool bSortAsc = false;
                string strLabelIDs = string.Empty;
                // Besides the main SQL statement, this fills the cache statement, sort column,
                // sort direction and label IDs through the ref arguments; the label IDs may be
                // replaced further down by the importance filter.
                string strSQLStmt = CriteriaUtility.Instance.GetSQLStmtByCriteriaRequest(
                    m_oDbUtil, m_strUserGuid, m_CmdParm.criteria, m_CmdParm.ResourceType,
                    ref strSQLCacheStmt, ref strSortBy, ref bSortAsc, ref strLabelIDs
                );
                m_logger.DebugFormat("strSQLStmt:{0}", strSQLStmt);
                m_logger.DebugFormat("strSQLCacheStmt:{0}", strSQLCacheStmt);
                m_logger.DebugFormat("strSortBy:{0}", strSortBy);
                m_logger.DebugFormat("bSortAsc:{0}", bSortAsc);
                m_logger.DebugFormat("strLabelIDs:{0}", strLabelIDs);

                AdvLogCriteria criteria = new AdvLogCriteria();
                // The criteria string is decoded twice: loosely here into Hashtable/ArrayList to
                // see the shape of AdvSearchResource, and strongly typed below once that shape is
                // known.
                var jbase = JSON.JsonDecode(m_CmdParm.criteria);
                if (jbase.GetType() == typeof(Hashtable))
                {
                    Hashtable criteria_ht = (Hashtable)jbase;
                    if (criteria_ht.ContainsKey("AdvSearchResource"))
                    {
                        // An object-valued AdvSearchResource carries the filter inline, so the
                        // whole criteria string is deserialized as AdvLogCriteria.
                        if (typeof(Hashtable) == criteria_ht["AdvSearchResource"].GetType())
                        {
                            criteria = JsonConvert.DeserializeObject<AdvLogCriteria>(m_CmdParm.criteria);
                            Hashtable advsearch = (Hashtable)criteria_ht["AdvSearchResource"];
                            if (advsearch.ContainsKey("AdvU_ADGroup"))
                            {
                                bool bNeedToQueryFromAD = false;
                                // Each non-empty group's first entry goes to the AD processor
                                // utility; the returned flag is written to the log and does not
                                // affect the search that follows.
                                ArrayList adGroupList = (ArrayList)advsearch["AdvU_ADGroup"];
                                RestfulServiceUtility.NET.ADProcessorUtility adprocessorUtility = new RestfulServiceUtility.NET.ADProcessorUtility(m_strConn);
                                foreach (ArrayList aGroup in adGroupList)
                                {
                                    bool bQueryFailed = false;
                                    if (aGroup.Count > 0)
                                    {
                                        bNeedToQueryFromAD = adprocessorUtility.CheckIFNeedToPareserMemberFromDB(aGroup[0].ToString(), ref bQueryFailed);
                                        m_logger.InfoFormat("__CmdHandler_Inventory__: CheckIFNeedToQueryFromAD groupguid:{0} Need to parser member from DB. Done! bOK={1}", aGroup, bNeedToQueryFromAD);
                                    }
                                }
                            }
                        }
                        else if (typeof(ArrayList) == criteria_ht["AdvSearchResource"].GetType())
                        {
                            // An array-valued AdvSearchResource names a saved search: its first
                            // element is looked up through the database helper, and the
                            // "AdvSearchResource" string inside the stored JSON is deserialized in
                            // place of inline filters. When AdvSearchResource is absent or of
                            // another shape, criteria stays freshly constructed.
                            string advSearchJSON = string.Empty;
                            string errorMsg = string.Empty;
                            ArrayList arr = (ArrayList)criteria_ht["AdvSearchResource"];
                            advSearchJSON = this.m_oDbUtil.QuertyInventoryAdvSearchSetting((string)arr[0], "json", this.m_strUserGuid, ref errorMsg);
                            advSearchJSON = (string)((Hashtable)JSON.JsonDecode(advSearchJSON))["AdvSearchResource"];
                            criteria.AdvSearchResource = JsonConvert.DeserializeObject<AdvLogSearchResource>(advSearchJSON);
                        }
                    }
                }

                List<List<string>> resource_threatname = null;
                List<List<string>> resource_threattype = null;
                List<List<string>> resource_threatimportance = null;
                List<List<string>> resource_threataction = null;
                List<List<string>> resource_compliance = null;
                List<List<string>> resource_adsite = null;
                // UserResource jobs read the AdvU_* lists and EndpointResource jobs the AdvE_*
                // lists; any other resource type leaves all six lists null, so every filter string
                // below stays empty.
                if ("UserResource" == m_CmdParm.ResourceType && null != criteria.AdvSearchResource)
                {
                    resource_threatname = criteria.AdvSearchResource.AdvU_SecurityThreat;
                    resource_threattype = criteria.AdvSearchResource.AdvU_ThreatType;
                    resource_threatimportance = criteria.AdvSearchResource.AdvU_Importance;
                    resource_threataction = criteria.AdvSearchResource.AdvU_ActionStatus;
                    resource_compliance = criteria.AdvSearchResource.AdvU_Compliance;
                    resource_adsite = criteria.AdvSearchResource.AdvU_ADSite;

                }
                else if ("EndpointResource" == m_CmdParm.ResourceType && null != criteria.AdvSearchResource)
                {
                    resource_threatname = criteria.AdvSearchResource.AdvE_SecurityThreat;
                    resource_threattype = criteria.AdvSearchResource.AdvE_ThreatType;
                    resource_threatimportance = criteria.AdvSearchResource.AdvE_Importance;
                    resource_threataction = criteria.AdvSearchResource.AdvE_ActionStatus;
                    resource_compliance = criteria.AdvSearchResource.AdvE_Compliance;
                    resource_adsite = criteria.AdvSearchResource.AdvE_ADSite;
                }

                // Builds <root><t>name</t>...</root> from every threat name across all groups;
                // stays empty when the list is null or has no names.
                string strXMLThreatName = string.Empty;
                if (null != resource_threatname)
                {
                    XmlDocument xDoc = new XmlDocument();
                    XmlNode root = xDoc.CreateElement("root");
                    foreach (List<string> threatNameGroup in resource_threatname)
                    {
                        foreach (string threatName in threatNameGroup)
                        {
                            xDoc.AppendChild(root);
                            XmlNode t = xDoc.CreateElement("t");
                            // Wraps the characters that act as wildcards in a T-SQL LIKE pattern
                            // in brackets. "[" must be replaced first, or the brackets added by
                            // later replacements would be escaped again. Example: "a_b c%" becomes
                            // "a[_]b[ ]c[%]".
                            t.InnerText = threatName.Replace("[", "[[]").Replace("_", "[_]").Replace("%", "[%]").Replace(" ", "[ ]");
                            root.AppendChild(t);
                        }
                    }
                    // The root is only attached to the document inside the loop, so with no names
                    // FirstChild is null and strXMLThreatName stays empty instead of "<root />".
                    if (xDoc.FirstChild != null)
                    {
                        strXMLThreatName = root.OuterXml;
                    }
                }
                m_logger.DebugFormat("strXMLThreatName:{0}", strXMLThreatName);

                // Splits threat types into numeric IDs and everything else, each comma-terminated.
                // Example: ["3","abc","7"] gives strThreatType "3,7," and strCEType "abc,".
                string strThreatType = string.Empty;
                string strCEType = string.Empty;
                if (null != resource_threattype)
                {
                    StringBuilder strThreat = new StringBuilder();
                    StringBuilder strCE = new StringBuilder();
                    foreach (List<string> threatTypeGroup in resource_threattype)
                    {
                        foreach (string threatType in threatTypeGroup)
                        {
                            int nThreatType = -1;
                            if (int.TryParse(threatType, out nThreatType))
                            {
                                strThreat.AppendFormat("{0},", nThreatType);
                            }
                            else
                            {
                                strCE.AppendFormat("{0},", threatType);
                            }
                        }
                    }
                    strThreatType = strThreat.ToString();
                    strCEType = strCE.ToString();
                }
                m_logger.DebugFormat("strThreatType:{0}", strThreatType);
                m_logger.DebugFormat("strCEType:{0}", strCEType);

                // When present, this list replaces the label IDs returned by the criteria builder
                // above; each label is comma-terminated.
                if (null != resource_threatimportance)
                {
                    StringBuilder strLabels = new StringBuilder();
                    foreach (List<string> impGroup in resource_threatimportance)
                    {
                        foreach (string label in impGroup)
                        {
                            // "Other" is mapped to the marker __OTHERS__ before being passed on;
                            // every other label is copied unchanged.
                            if (label == "Other")
                            {
                                strLabels.AppendFormat("{0},", "__OTHERS__");
                            }
                            else
                            {
                                strLabels.AppendFormat("{0},", label);
                            }
                        }
                    }
                    strLabelIDs = strLabels.ToString();
                }
                m_logger.DebugFormat("strLabelIDs:{0}", strLabelIDs);

                // Only labels that parse as integers are kept; non-numeric ones are dropped
                // without logging. Example: ["1","x","4"] gives "1,4,".
                string strActionStatus = string.Empty;
                if (null != resource_threataction)
                {
                    StringBuilder strIDs = new StringBuilder();
                    foreach (List<string> actionGroup in resource_threataction)
                    {
                        foreach (string action in actionGroup)
                        {
                            int nActionStatus = -1;
                            if (int.TryParse(action, out nActionStatus))
                            {
                                strIDs.AppendFormat("{0},", nActionStatus);
                            }
                        }
                    }
                    strActionStatus = strIDs.ToString();
                }
                m_logger.DebugFormat("strActionStatus:{0}", strActionStatus);

                // Each group is read as a pair [type, status]; a group with fewer than two entries
                // throws here and the job ends as Error.
                string strCompliance = string.Empty;
                if (null != resource_compliance)
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    foreach (List<string> complianceGroup in resource_compliance)
                    {
                        // Statuses are grouped by type in first-seen order, and non-numeric
                        // statuses are skipped. Example: [["AV","1"],["AV","3"],["FW","2"]] yields
                        // <Compliance><Search type="AV" status="1,3," /><Search type="FW"
                        // status="2," /></Compliance>.
                        string key = complianceGroup[0];
                        int value = -1;
                        if (int.TryParse(complianceGroup[1], out value))
                        {
                            if (dic.ContainsKey(key))
                            {
                                dic[key] += string.Format("{0},", value);
                            }
                            else
                            {
                                dic.Add(key, string.Format("{0},", value));
                            }
                        }
                    }

                    // Unlike the threat-name XML, the root is attached before any items, so a
                    // non-null but empty list still produces "<Compliance />".
                    XmlDocument xDoc = new XmlDocument();
                    {
                        XmlNode root = xDoc.CreateElement("Compliance");
                        xDoc.AppendChild(root);

                        foreach (KeyValuePair<string, string> kvp in dic)
                        {
                            XmlNode item = xDoc.CreateElement("Search");
                            XmlAttribute attr1 = xDoc.CreateAttribute("type");
                            attr1.Value = kvp.Key;
                            item.Attributes.Append(attr1);
                            XmlAttribute attr2 = xDoc.CreateAttribute("status");
                            attr2.Value = kvp.Value;
                            item.Attributes.Append(attr2);
                            root.AppendChild(item);
                        }
                        strCompliance = xDoc.InnerXml.ToString();
                    }
                } 
                m_logger.DebugFormat("strCompliance:{0}", strCompliance);

                // AD site values are passed through unvalidated, comma-terminated, across all
                // groups.
                string strADSites = string.Empty;
                if (null != resource_adsite)
                {
                    StringBuilder strIDs = new StringBuilder();
                    foreach (List<string> adsiteGroup in resource_adsite)
                    {
                        foreach (string adsite in adsiteGroup)
                        {
                            strIDs.AppendFormat("{0},", adsite);
                        }
                    }
                    strADSites = strIDs.ToString();
                }
                m_logger.DebugFormat("strADSites:{0}", strADSites);

                // Every filter argument is either an empty string or a non-empty comma-terminated
                // list or XML fragment; the search writes its output into the two per-job tables
                // named in CreateJob.
                m_oDbUtil.DoInventoryAdvSearch(m_strUserGuid, m_strJobID, m_CmdParm.ResourceType, strSQLStmt,  
                    strSQLCacheStmt, strLabelIDs, strThreatType, strCEType, strXMLThreatName, 
                    strActionStatus, strCompliance, strADSites, m_CmdParm.time_range, m_strResultTableName_Scope, m_strResultTableName_Count);
            }
            catch (Exception exp)
            {
                m_logger.ErrorFormat("{0}: {1}: Exception: {2}", m_Mod, MethodInfo.GetCurrentMethod().Name, exp.ToString());
                // Records Error (6) for this job so QueryProgress reports the failure; the
                // exception itself is only logged.
                m_oDbUtil.UpdateJobStatus(m_strJobID, ((int)JobStatus.Error).ToString());
            }
            // Restarting the clock here means IsExpired counts from when the job finished, not
            // from when it was created.
            m_dtJobFinishedTime = DateTime.Now;
            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}, JobID={3}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name, m_strJobID);

        }

        /// <summary>
        /// Turns one page of grid rows into {"rowRecords":n,"data":[...]}, where n is the total
        /// count reported by the stored procedure, not the number of rows on this page. Returns an
        /// empty string if building the JSON throws.
        /// </summary>
        private string gridToJsonString(DataTable dbData, int nRowCount)
        {
            JObject outer = new JObject();
            JObject row = null;
            string jsonStr = string.Empty;
            try
            {
                outer.Add("rowRecords", nRowCount);
                outer.Add("data", new JArray());
                // A null or empty table still produces the wrapper with an empty data array and
                // the given count.
                if (null != dbData && dbData.Rows.Count >= 1)
                {
                    // The localized labels are looked up once per call rather than once per row.
                    string importantStr = getImportantString();
                    string nonImportantStr = getNonImportantString();
                    for (int i = 0; i < dbData.Rows.Count; i++)
                    {
                        row = new JObject();
                        for (int j = 0; j < dbData.Columns.Count; j++)
                        {
                            // The "important" column becomes a boolean plus a display label: "1"
                            // gives true with the Important label; any other value, including
                            // DBNull, gives false with the Other label.
                            if (dbData.Columns[j].ColumnName == "important")
                            {
                                if (dbData.Rows[i][j].ToString() == "1")
                                {
                                    row.Add("important", true);
                                    row.Add("importance", importantStr);
                                }
                                else
                                {
                                    row.Add("important", false);
                                    row.Add("importance", nonImportantStr);
                                }
                            }
                            else
                            {
                                // All other columns are emitted as strings, so numbers and dates
                                // reach the client in their ToString form.
                                row.Add(dbData.Columns[j].ColumnName, dbData.Rows[i][j].ToString());
                            }
                        }
                        ((JArray)outer["data"]).Add(row);
                    }
                }
                jsonStr = outer.ToString();
            }
            catch (Exception exp)
            {
                m_logger.ErrorFormat("{0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
            }
            return jsonStr;
        }

        /// <summary>
        /// Reads one page of grid results for this job and returns the serialized Response. Status
        /// starts as Error and becomes Completed only after the rows are converted; JobID and
        /// Progress 100 are set on both paths.
        /// </summary>
        private string queryResult_GridView(int nStart, int nEnd, int nTimeRange, string orderBy, bool orderAsc)
        {
            Response response = new Response();
            response.Status = (int)JobStatus.Error;

            // Server time
            DateTime nowTime = System.DateTime.Now;
            DateTime today = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day);
            DateTime startDate = today;
            // The range always ends at the end of today server time and spans nTimeRange calendar
            // days. Example: nTimeRange 7 runs from six days ago at 00:00:00 through today at
            // 23:59:59; nTimeRange 1 covers today only.
            if (nTimeRange != 1)// 1 = Today
            {
                startDate = today.AddDays(-(nTimeRange-1));
            }

            DateTime StartLocTime = startDate;
            // End of today minus one second, i.e. 23:59:59 today.
            DateTime EndLocTime = today.AddDays(1).AddSeconds(-1);

            m_logger.DebugFormat("[cmdInventory] queryResult_GridView, StartTime:{0}, EndTime:{1}", StartLocTime.ToString(), EndLocTime.ToString());

            using (SqlConnection dbconnection = new SqlConnection(m_strConn))
            {
                try
                {
                    SqlCommand cmdQuery = new SqlCommand("sp_CmdInventory_QueryAdvSearch_GridView", dbconnection);
                    cmdQuery.CommandType = CommandType.StoredProcedure;
                    cmdQuery.Parameters.Add("@UserGuid", System.Data.SqlDbType.Char, 36).Value = m_strUserGuid;
                    cmdQuery.Parameters.Add("@ScopeTableName", System.Data.SqlDbType.VarChar, 512).Value = m_strResultTableName_Scope;
                    cmdQuery.Parameters.Add("@CountTableName", System.Data.SqlDbType.VarChar, 512).Value = m_strResultTableName_Count;
                    // Callers pass zero-based positions; the procedure receives them one-based.
                    // Example: top 0 and bottom 119 become @nStart 1 and @nEnd 120.
                    cmdQuery.Parameters.Add("@nStart", System.Data.SqlDbType.Int).Value = nStart + 1;
                    cmdQuery.Parameters.Add("@nEnd", System.Data.SqlDbType.Int).Value = nEnd + 1;
                    cmdQuery.Parameters.Add("@orderBy", System.Data.SqlDbType.VarChar, 64).Value = orderBy;
                    cmdQuery.Parameters.Add("@orderAsc", System.Data.SqlDbType.Int).Value = Convert.ToInt32(orderAsc);
                    cmdQuery.Parameters.Add("@StartLocTime", SqlDbType.DateTime).Value = StartLocTime;
                    cmdQuery.Parameters.Add("@EndLocTime", SqlDbType.DateTime).Value = EndLocTime;
                    // The procedure reports the total number of matching rows here, separately
                    // from the page it returns.
                    SqlParameter param_rowcount = new SqlParameter("@nRecordCount", SqlDbType.Int);
                    param_rowcount.Value = 0;
                    param_rowcount.Direction = ParameterDirection.Output;

                    cmdQuery.Parameters.Add(param_rowcount);
                    cmdQuery.CommandTimeout = 30;
                    dbconnection.Open();

                    DataTable result = new DataTable();
                    SqlDataAdapter adrObj = new SqlDataAdapter(cmdQuery);
                    adrObj.Fill(result);
                    // Output parameters are only readable once Fill has consumed the result set,
                    // which is why this read follows Fill.
                    int nAllRecordCount = (int)param_rowcount.Value;
                    string dbDataInJson = gridToJsonString(result, nAllRecordCount);
                    m_logger.DebugFormat("{0}: The result from sp_CmdInventory_QueryAdvSearch_GridView: {1}", MethodInfo.GetCurrentMethod().Name, dbDataInJson);
                    // The grid JSON is deserialized straight into Response, so its field names
                    // must match the properties Response expects.
                    response = JsonConvert.DeserializeObject<Response>(dbDataInJson);
                    response.Status = (int)JobStatus.Completed;
                }
                catch (System.Data.SqlClient.SqlException exp)
                {
                    response.ErrorCode = exp.ErrorCode;
                    response.ErrorMessage = exp.Message;
                    m_logger.ErrorFormat("{0}: SQL Exception from sp_CmdInventory_QueryAdvSearch_GridView: ErrorCode={1}, Message={2}",
                        MethodInfo.GetCurrentMethod().Name, exp.ErrorCode.ToString(), exp.Message);
                }
                catch (Exception exp)
                {
                    response.ErrorCode = -1;
                    response.ErrorMessage = exp.Message;
                    m_logger.ErrorFormat("{0}: Exception: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                }
                response.JobID = m_strJobID;
                response.Progress = 100;
            }
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Returns the display text for "Important" from the string table, or the literal
        /// "Important" when no entry is found.
        /// </summary>
        private string getImportantString()
        {
            string strImportant = "Important";
            string strID = "UserCentralCriteriaInfo";
            string strDisplayName = StringTableUtility.Instance.GetDisplayNameByID(strID, strImportant);
            if (string.IsNullOrEmpty(strDisplayName))
            {
                return strImportant;
            }
            return strDisplayName;
        }

        /// <summary>
        /// Same lookup for "Other"; used as the importance label of rows not flagged important.
        /// </summary>
        private string getNonImportantString()
        {
            string strOther = "Other";
            string strID = "UserCentralCriteriaInfo";
            string strDisplayName = StringTableUtility.Instance.GetDisplayNameByID(strID, strOther);
            if (string.IsNullOrEmpty(strDisplayName))
            {
                return strOther;
            }
            return strDisplayName;
        }

        /// <summary>
        /// Like gridToJsonString, but it also adds the server time under "date", expands the
        /// ThreatInfo column into an array, and turns "important" into a boolean only.
        /// </summary>
        private string timelineToJsonString(DataTable dbData, int nRowCount)
        {
            JObject outer = new JObject();
            JObject row = null;
            string jsonStr = string.Empty;

            try
            {
                outer.Add("rowRecords", nRowCount);
                // Server local time when the JSON is built, not the time the search ran.
                outer.Add("date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                outer.Add("data", new JArray());

                if (null != dbData && dbData.Rows.Count >= 1)
                {
                    for (int i = 0; i < dbData.Rows.Count; i++)
                    {
                        row = new JObject();
                        for (int j = 0; j < dbData.Columns.Count; j++)
                        {
                            if (dbData.Columns[j].ColumnName == "ThreatInfo")
                            {
                                // ThreatInfo is a comma-separated list of "date_critical_total"
                                // entries; empty pieces such as one after a trailing comma are
                                // skipped.
                                string[] threatInfos = dbData.Rows[i][j].ToString().Split(',');
                                JArray arrayObj = new JArray();
                                foreach (string threat in threatInfos)
                                {
                                    if (!string.IsNullOrEmpty(threat))
                                    {
                                        m_logger.DebugFormat("threat:{0}", threat);
                                        // Entries with fewer than three underscore-separated parts
                                        // are skipped. Counts that fail to parse become 0.
                                        string[] items = threat.Split('_');
                                        if (items.Length >= 3)
                                        {
                                            int criticalThreat = 0;
                                            int.TryParse(items[1], out criticalThreat);

                                            int totalThreat = 0;
                                            int.TryParse(items[2], out totalThreat);
                                            JObject row1 = new JObject();
                                            row1.Add("date", items[0]);
                                            // threats holds the non-critical count. Example:
                                            // "d1_2_7" gives date "d1", threats 5 and
                                            // criticalThreats 2.
                                            row1.Add("threats", totalThreat - criticalThreat);
                                            row1.Add("criticalThreats", criticalThreat);
                                            arrayObj.Add(row1);
                                        }
                                    }
                                }
                                row.Add("threats", arrayObj);
                            }
                            else if (dbData.Columns[j].ColumnName == "important")
                            {
                                if (dbData.Rows[i][j].ToString() == "1")
                                {
                                    row.Add("important", true);
                                }
                                else
                                {
                                    row.Add("important", false);
                                }
                            }
                            else
                            {
                                row.Add(dbData.Columns[j].ColumnName, dbData.Rows[i][j].ToString());
                            }
                        }
                        ((JArray)outer["data"]).Add(row);
                    }
                }
                jsonStr = outer.ToString();
            }
            catch (Exception exp)
            {
                m_logger.ErrorFormat("{0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
            }
            return jsonStr;
        }

        /// <summary>
        /// Timeline counterpart of queryResult_GridView: the same date range, one-based paging and
        /// status handling, but without sort parameters, using the timeline procedure and
        /// converter.
        /// </summary>
        private string queryResult_TimelineView(int nStart, int nEnd, int nTimeRange)
        {
            Response response = new Response();
            response.Status = (int)JobStatus.Error;

            //Server time
            DateTime nowTime = System.DateTime.Now;
            DateTime today = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day);
            DateTime startDate = today;
            if (nTimeRange != 1)// 1 = Today
            {
                startDate = today.AddDays(-(nTimeRange - 1));
            }

            DateTime StartLocTime = startDate;
            DateTime EndLocTime = today.AddDays(1).AddSeconds(-1);

            m_logger.DebugFormat("[cmdInventory] queryResult_TimelineView, StartTime:{0}, EndTime:{1}", StartLocTime.ToString(), EndLocTime.ToString());


            using (SqlConnection dbconnection = new SqlConnection(m_strConn))
            {
                try
                {
                    SqlCommand cmdQuery = new SqlCommand("sp_CmdInventory_QueryAdvSearch_TimelineView", dbconnection);
                    cmdQuery.CommandType = CommandType.StoredProcedure;
                    cmdQuery.Parameters.Add("@UserGuid", System.Data.SqlDbType.Char, 36).Value = m_strUserGuid;
                    cmdQuery.Parameters.Add("@ScopeTableName", System.Data.SqlDbType.VarChar, 512).Value = m_strResultTableName_Scope;
                    cmdQuery.Parameters.Add("@CountTableName", System.Data.SqlDbType.VarChar, 512).Value = m_strResultTableName_Count;
                    cmdQuery.Parameters.Add("@nStart", System.Data.SqlDbType.Int).Value = nStart + 1;
                    cmdQuery.Parameters.Add("@nEnd", System.Data.SqlDbType.Int).Value = nEnd + 1;
                    cmdQuery.Parameters.Add("@StartLocTime", SqlDbType.DateTime).Value = StartLocTime;
                    cmdQuery.Parameters.Add("@EndLocTime", SqlDbType.DateTime).Value = EndLocTime;
                    SqlParameter param_rowcount = new SqlParameter("@nRecordCount", SqlDbType.Int);
                    param_rowcount.Value = 0;
                    param_rowcount.Direction = ParameterDirection.Output;

                    cmdQuery.Parameters.Add(param_rowcount);
                    cmdQuery.CommandTimeout = 30;
                    dbconnection.Open();

                    DataTable result = new DataTable();
                    SqlDataAdapter adrObj = new SqlDataAdapter(cmdQuery);
                    adrObj.Fill(result);
                    int nAllRecordCount = (int)param_rowcount.Value;
                    string dbDataInJson = timelineToJsonString(result, nAllRecordCount);
                    m_logger.DebugFormat("{0}: The result from sp_CmdInventory_QueryAdvSearch_TimelineView: {1}", MethodInfo.GetCurrentMethod().Name, dbDataInJson);
                    response = JsonConvert.DeserializeObject<Response>(dbDataInJson);
                    response.Status = (int)JobStatus.Completed;
                }
                catch (System.Data.SqlClient.SqlException exp)
                {
                    response.ErrorCode = exp.ErrorCode;
                    response.ErrorMessage = exp.Message;
                    m_logger.ErrorFormat("{0}: SQL Exception from sp_CmdInventory_QueryAdvSearch_TimelineView: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                }
                catch (Exception exp)
                {
                    response.ErrorCode = -1;
                    response.ErrorMessage = exp.Message;
                    m_logger.ErrorFormat("{0}: Exception: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                }
                response.JobID = m_strJobID;
                response.Progress = 100;
            }
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Pages through the job's results. strParam supplies the zero-based "top" and "bottom"
        /// positions, and the view, sort and time range come from the parameters stored at
        /// CreateJob. Returns serialized Response JSON from the chosen view.
        /// </summary>
        public string QueryResult(string strParam)
        {
            m_logger.Debug("[cmdInventory] QueryResult");
            int nTop = 0;
            // These defaults are always overwritten by the required "top" and "bottom" values
            // below; a missing key makes the cast throw.
            int nBottom = 119; // Inventory return 120 records at this time.            
            JObject queryParam = JsonConvert.DeserializeObject<JObject>(strParam);
            nTop = (int)queryParam["top"];
            nBottom = (int)queryParam["bottom"];
            string orderBy = string.Empty;
            bool orderAsc = true;
            string view = "grid";
            int nTimeRange = 30;

            JObject param = JsonConvert.DeserializeObject<JObject>(m_strParam);
            // The "sort" value is read as a string and parsed as its own JSON object; if that
            // parse yields null, orderBy stays empty and the order ascending.
            JObject sortParam = JsonConvert.DeserializeObject<JObject>((string)param["sort"]);
            if (null != sortParam)
            {
                orderBy = (string)sortParam["column"];
                orderAsc = (bool)sortParam["sortAsc"];
            }
            nTimeRange = (int)param["time_range"];
            view = (string)param["view"];
            m_logger.DebugFormat("[cmdInventory] QueryResult, query param Top:{0}, Bottom:{1}", nTop, nBottom);
            m_logger.DebugFormat("[cmdInventory] QueryResult, job param TimeRange:{0}, View:{1}, orderBy:{2}, orderAsc:{3}", nTimeRange, view, orderBy, orderAsc);
            // Only the exact value "grid" selects the grid view; any other view, including a
            // missing one, falls through to the timeline.
            if (view == "grid")
            {
                return queryResult_GridView(nTop, nBottom, nTimeRange, orderBy, orderAsc);
            }
            else
            {
                return queryResult_TimelineView(nTop, nBottom, nTimeRange);
            }
        }

        /// <summary>
        /// Reports the progress and status that sp_CmdQueryJobProgress stores for this job, as
        /// serialized Response JSON. If an exception is thrown, progress stays 0, status stays
        /// Error, and the error code and message are added.
        /// </summary>
        public string QueryProgress()
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name);
            int nProgress = 0;
            int nStatus = (int)JobStatus.Error;
            Response response = new Response();
            response.JobID = m_strJobID;

            using (SqlConnection dbconnection = new SqlConnection(m_strConn))
            {
                try
                {
                    SqlCommand cmdQuery = new SqlCommand("sp_CmdQueryJobProgress", dbconnection);
                    cmdQuery.CommandType = CommandType.StoredProcedure;
                    cmdQuery.Parameters.Add("@jobID", System.Data.SqlDbType.VarChar).Value = m_strJobID;
                    cmdQuery.CommandTimeout = 30;
                    dbconnection.Open();
                    DataTable result = new DataTable();
                    SqlDataAdapter adrObj = new SqlDataAdapter(cmdQuery);
                    adrObj.Fill(result);
                    // Only the first row is read; Progress and Status must convert to integers or
                    // the generic catch handles it.
                    if (result.Rows.Count > 0)
                    {
                        nProgress = Convert.ToInt32(result.Rows[0]["Progress"].ToString());
                        nStatus = Convert.ToInt32(result.Rows[0]["Status"].ToString());
                    }
                    else
                    {
                        // When no row comes back, the job is reported as 100 percent with status
                        // 5, the Aborted value of JobStatus.
                        nProgress = 100;
                        nStatus = 5;
                    }
                }
                catch (System.Data.SqlClient.SqlException exp)
                {
                    response.ErrorCode = exp.ErrorCode;
                    response.ErrorMessage = exp.Message;
                    m_logger.ErrorFormat("_QueryProgress__: {0}: SQL Exception from sp_CmdQueryJobProgress: ErrorCode={1}, Message={2}",
                        MethodInfo.GetCurrentMethod().Name, exp.ErrorCode.ToString(), exp.Message);
                }
                catch (Exception exp)
                {
                    response.ErrorCode = -1;
                    response.ErrorMessage = exp.Message;
                    m_logger.ErrorFormat("_QueryProgress__: {0}: Exception: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                }
            }
            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}, JobID={3}, Progress={4}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name, m_strJobID, nProgress);
            response.Progress = nProgress;
            response.Status = nStatus;
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Compares whole elapsed seconds since the last finish timestamp with the timeout.
        /// Example: a 30-minute timeout expires once more than 1800 seconds have passed; at exactly
        /// 1800 it is still live.
        /// </summary>
        public bool IsExpired()
        {
            //Return true if job is done more than the default timeout ago, it will trigger the cleaning procedure.
            TimeSpan oInterval = DateTime.Now - m_dtJobFinishedTime;
            int nElapsed = (int)oInterval.TotalSeconds;
            // A timeout of zero or less makes any job expire as soon as one second has passed.
            if (nElapsed > (m_nDefaultTimeout * 60))
            {
                m_logger.DebugFormat("[cmdInventory] IsExpired true, JobID={0}", m_strJobID);
                return true;
            }
            else
            {
                m_logger.DebugFormat("[cmdInventory] IsExpired false, elapsed seconds:{0}, JobID={1}", nElapsed, m_strJobID);
                return false;
            }
        }

        /// <summary>
        /// Asks the database to cancel this job through sp_CmdCancelJob; errors are logged and not
        /// rethrown, so the caller gets no sign of failure.
        /// </summary>
        public void Cancel()
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name);
            using (SqlConnection dbconnection = new SqlConnection(m_strConn))
            {
                try
                {
                    SqlCommand cmdCancel = new SqlCommand("sp_CmdCancelJob", dbconnection);
                    cmdCancel.CommandType = CommandType.StoredProcedure;
                    cmdCancel.Parameters.Add("@jobID", System.Data.SqlDbType.VarChar).Value = m_strJobID;
                    cmdCancel.CommandTimeout = 30;
                    dbconnection.Open();
                    cmdCancel.ExecuteNonQuery();
                }
                catch (SqlException exp)
                {
                    m_logger.ErrorFormat("_Cancel__: {0}: SQL Exception from sp_CmdCancelJob: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                }
                catch (Exception exp)
                {
                    m_logger.ErrorFormat("_Cancel__: {0}: Exception: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                }
            }
            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Asks the database to remove this job through sp_CmdRemoveJob; like Cancel, it logs
        /// errors and returns normally.
        /// </summary>
        public void Remove()
        {
            m_logger.DebugFormat("{0}: >>>> Enter {1}.{2}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name);
            using (SqlConnection dbconnection = new SqlConnection(m_strConn))
            {
                try
                {
                    SqlCommand cmdRemove = new SqlCommand("sp_CmdRemoveJob", dbconnection);
                    cmdRemove.CommandType = CommandType.StoredProcedure;
                    cmdRemove.Parameters.Add("@jobID", System.Data.SqlDbType.VarChar).Value = m_strJobID;
                    cmdRemove.CommandTimeout = 30;
                    dbconnection.Open();
                    cmdRemove.ExecuteNonQuery();
                }
                catch (SqlException exp)
                {
                    m_logger.ErrorFormat("_Remove__: {0}: SQL Exception from sp_CmdRemoveJob: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                }
                catch (Exception exp)
                {
                    m_logger.ErrorFormat("_Remove__: {0}: Exception: {1}", MethodInfo.GetCurrentMethod().Name, exp.Message);
                }
            }
            m_logger.DebugFormat("{0}: <<<< Leave {1}.{2}", m_Mod, GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }
    }
}
