/*
 * Drives the account and scan lifecycle with a remote retro scan service by combining a local SQL
 * Server database with requests sent through GlobalRetroScanAgent. CreateUserInfo registers an
 * account and stores the returned id and encrypted key in tb_SystemInfo. The other public steps
 * that contact the service first read that id and key back and stop with -1 when the id is empty,
 * so registration must succeed before they do anything. SyncAggregatedGUID reconciles remote and
 * local server ids. AddGlobalRetroScanRequest turns queued tasks into one scan report, and
 * RetrieveAllGlobalRetroScanReport later polls those reports and imports the finished ones.
 * Lasting state lives only in the database; failures are logged, recorded through
 * GlobalRetroScanCommon.WriteCommandTracking, and reported as -1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.GlobalRetroScanWrapper;
using AlmeZo.TMCM.Utilities;

namespace AlmeZo.CALLEDOR.Utilities.GlobalRetroScanController
{
    /// <summary>
    /// Instances hold only the connection string and scratch text, so each method opens its own
    /// connections and its own agent and nothing is cached between calls.
    /// </summary>
    public class GlobalRetroScanController
    {
        /// <summary>
        /// Name of the string table passed to every getStringFromStringTable lookup that builds a
        /// command-tracking parameter.
        /// </summary>
        private const string strTableName = "InventoryRetroScanString";

        /// <summary>
        /// Connection string set once by the constructor and handed to every SqlConnection, utility
        /// object and agent this class creates.
        /// </summary>
        private string m_strDBConnection = String.Empty;
        /// <summary>
        /// Scratch holder for tracking parameter text; each failure path overwrites it just before
        /// WriteCommandTracking reads it, so its value means nothing between calls.
        /// </summary>
        private string strParam = String.Empty;
        /// <summary>
        /// Product key passed together with strTableName to each string-table lookup.
        /// </summary>
        private string strProductName = "SLF_PRODUCT_TVCS".ToString();

        /// <summary>
        /// Only stores the string without opening anything, so a bad connection string surfaces
        /// when a method first connects.
        /// </summary>
        public GlobalRetroScanController(string strConn)
        {
            m_strDBConnection = strConn;
        }

        /// <summary>
        /// Returns true only when tb_SystemInfo yields a non-empty user id; a missing row, a NULL
        /// column (turned into '' by the query) or a SqlException swallowed by the reader all leave
        /// the id empty and give false.
        /// </summary>
        public bool IsUserIDCreated()
        {
            string strCurrentUserID = String.Empty;
            string strCurrentUserKey = String.Empty;
            string strVersion = String.Empty;

            GetCALLEDORGlobalRetroScanInfo(ref strVersion, ref strCurrentUserID, ref strCurrentUserKey);

            if (strCurrentUserID.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when GetSupportProductData returns a non-null table with at least one row; those
        /// same rows supply the ServerID values that CreateUserInfo and SyncAggregatedGUID send as
        /// aggregated GUIDs.
        /// </summary>
        public bool IsDDIRegistered()
        {
            GlobalRetroScanUtility Utility = new GlobalRetroScanUtility(m_strDBConnection);
            DataTable dataProduct = Utility.GetSupportProductData();

            if (dataProduct != null && dataProduct.Rows.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Registers an account once. It returns 0 without any request when a user id is already
        /// stored, and also returns 0 when there are no product rows to aggregate. Only a failed
        /// request, an unexpected response or a failed local save returns -1, each after logging
        /// and writing a GRS_CreateUserFailure tracking entry.
        /// </summary>
        public int CreateUserInfo()
        {
            string strCurrentUserID = String.Empty;
            string strCurrentUserKey = String.Empty;
            string strVersion = String.Empty;

            // The product version read here goes into the request body, and the id read here
            // decides whether registration is needed, so this read must come first.
            GetCALLEDORGlobalRetroScanInfo(ref strVersion, ref strCurrentUserID, ref strCurrentUserKey);

            if(strCurrentUserID.Length > 0)
            {
                return 0;
            }

            GlobalRetroScanUtility Utility = new GlobalRetroScanUtility(m_strDBConnection);
            DataTable dataProduct = Utility.GetSupportProductData();

            if (dataProduct != null && dataProduct.Rows.Count > 0)
            {
                JArray jArrGUIDs = new JArray();

                // Each product row's ServerID becomes one string in aggregated_guid; JArray keeps
                // duplicates, so two rows with the same ServerID send that id twice.
                foreach (DataRow dr in dataProduct.Rows)
                {
                    jArrGUIDs.Add(dr["ServerID"].ToString());
                }

                // Serialized compactly, e.g.
                // {"product_name":"CALLEDOR","product_version":"...","aggregated_guid":["g1","g2"]},
                // with the version taken as stored in tb_SystemInfo.
                JObject jReqCreateUser = new JObject
                    {
                        { "product_name", "CALLEDOR" },
                        { "product_version", strVersion },
                        { "aggregated_guid", jArrGUIDs }
                    };
                string strReqBody = jReqCreateUser.ToString(Formatting.None);

                uint iRespCode = 0;
                string strRespBody = String.Empty;
                // A new agent is initialised with the connection string, used for exactly one
                // request and then deinitialised; every request in this class follows this
                // pattern.
                GlobalRetroScanAgent Agent = new GlobalRetroScanAgent();
                Agent.Init(m_strDBConnection);
                int re = Agent.RSCreateUser(strReqBody, ref iRespCode, ref strRespBody);
                Agent.Deinit();

                // Success needs both the agent result SUCCESS and HTTP 201; a SUCCESS paired with
                // any other status, such as 200, falls through to the error branch below.
                if (re == GlobalRetroScanAgent.SUCCESS && RESULT_CODE.HTTP_CODE_201 == iRespCode)
                {
                    try
                    {
                        JObject jRespCreateUser = JsonConvert.DeserializeObject<JObject>(strRespBody);
                        // Both user_id and user_key must be present; a body that parses but lacks
                        // either is logged as a format error and nothing is saved.
                        if (jRespCreateUser != null && jRespCreateUser["user_id"] != null && jRespCreateUser["user_key"] != null)
                        {
                            string strUserID = jRespCreateUser["user_id"].ToString();
                            string strUserKey = jRespCreateUser["user_key"].ToString();
                            // Only the key is encrypted, through NewEncryptStr, before storage;
                            // the user id is stored exactly as received.
                            EncryptDecrypt Crypto = new EncryptDecrypt();
                            string strCryptedUserKey = Crypto.NewEncryptStr(strUserKey);

                            // Saving both values is what makes IsUserIDCreated true and lets the
                            // later steps proceed; if this write fails, the account exists
                            // remotely but nothing local records it.
                            if (UpdateGlobalRetroScanUserInfo(strUserID, strCryptedUserKey))
                            {
                                return 0;
                            }

                            m_log.ErrorFormat("Failure to update global retro scan user id and user key. UserID: {0}", strUserID);
                            strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_CreateUserFailureParam", this.strProductName, strTableName);
                            GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_CreateUserFailure", -1);
                            return -1;
                        }

                        m_log.ErrorFormat("The response format of GlobalRetroScanAPI::CreateUser is wrong. Response:{0}", strRespBody);
                        strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_CreateUserFailureParam", this.strProductName, strTableName);
                        GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_CreateUserFailure", -1);
                        return -1;
                    }
                    catch (JsonReaderException)
                    {
                        // Only malformed JSON lands here; exceptions of other types thrown while
                        // reading the response or encrypting are not caught by this method.
                        m_log.ErrorFormat("The response of GlobalRetroScanAPI::CreateUser can't be parsed. Response:{0}", strRespBody);
                        strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_CreateUserFailureParam", this.strProductName, strTableName);
                        GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_CreateUserFailure", -1);
                        return -1;
                    }
                }

                // Covers any agent failure and any non-201 status, both logged with the raw agent
                // result and HTTP code.
                m_log.ErrorFormat("GlobalRetroScanAPI::UserInfo return error. Result:{0}, respCode:{1}", re, iRespCode);
                strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_CreateUserFailureParam", this.strProductName, strTableName);
                GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_CreateUserFailure", -1);
                return -1;
            }

            // Reached only when there are no product rows, so an install with nothing to aggregate
            // reports success without registering.
            return 0;
        }

        /// <summary>
        /// Reconciles the account's remote aggregated list with local product ServerIDs in three
        /// stages: store the remote aggregated and subscribed lists through a stored procedure,
        /// compute which local ids are missing remotely and which remote ids are unknown locally,
        /// then send add and remove requests. Returns -1 when no user is stored or the user info
        /// request or its response fails. Otherwise it returns 0, even when the procedure or the
        /// follow-up requests fail, because those only log and track.
        /// </summary>
        public int SyncAggregatedGUID()
        {
            string strUserID = String.Empty;
            string strReqUserKey = String.Empty;
            string strVersion = String.Empty;

            GetCALLEDORGlobalRetroScanInfo(ref strVersion, ref strUserID, ref strReqUserKey);

            if (strUserID.Length == 0)
            {
                return -1;
            }

            // The stored key goes into the header unchanged; GetGlobalRetroScanReqHeader shows its
            // shape.
            string strReqHeader = GetGlobalRetroScanReqHeader(strReqUserKey);

            uint iRespCode = 0;
            string strRespBody = String.Empty;
            GlobalRetroScanAgent Agent = new GlobalRetroScanAgent();
            Agent.Init(m_strDBConnection);
            int re = Agent.RSUserInfo(strUserID, strReqHeader, ref iRespCode, ref strRespBody);
            Agent.Deinit();

            if(re == GlobalRetroScanAgent.SUCCESS && RESULT_CODE.HTTP_CODE_200 == iRespCode)
            {
                m_log.Debug(String.Format("Get user information from global retro scan. respBody:{0}.", strRespBody));

                try
                {
                    JObject jRespUserInfo = JsonConvert.DeserializeObject<JObject>(strRespBody);
                    // Both fields must exist and be JSON arrays; an object or a string in either
                    // one takes the format-error path and returns -1.
                    if (jRespUserInfo != null && jRespUserInfo["aggregated_guid"] != null && jRespUserInfo["subscribed_guid"] != null 
                        && jRespUserInfo["aggregated_guid"].Type == JTokenType.Array && jRespUserInfo["subscribed_guid"].Type == JTokenType.Array)
                    {
                        JArray jArrAggregated_guid = (JArray)jRespUserInfo["aggregated_guid"];
                        JArray jArrSubscribed_guid = (JArray)jRespUserInfo["subscribed_guid"];

                        // If the stored procedure reports failure, the whole diff below is skipped
                        // and the method still returns 0.
                        if (UpdateServerListGlobalRetroScanFlag(jArrAggregated_guid, jArrSubscribed_guid))
                        {
                            // Only the keys are read later; the "N" values are placeholders.
                            Dictionary<string, string> dictAddGUID = new Dictionary<string, string>();
                            Dictionary<string, string> dictRemoveGUID = new Dictionary<string, string>();

                            GlobalRetroScanUtility Utility = new GlobalRetroScanUtility(m_strDBConnection);
                            DataTable dataProduct = Utility.GetSupportProductData();

                            if (dataProduct != null && dataProduct.Rows.Count > 0)
                            {
                                // dictAddGUID starts as every local ServerID; Dictionary.Add
                                // throws ArgumentException if two rows share a ServerID, and
                                // nothing here catches it.
                                foreach (DataRow dr in dataProduct.Rows)
                                {
                                    dictAddGUID.Add(dr["ServerID"].ToString(), "N");
                                }
                            }

                            // Set difference by exact, case-sensitive string match: local {A, B}
                            // and remote {B, C} leave dictAddGUID = {A} to add and dictRemoveGUID
                            // = {C} to remove. Repeats in the remote array are handled per
                            // occurrence: a repeated local id leaves the add set on its first
                            // appearance and lands in dictRemoveGUID on its second, while a second
                            // copy of an unknown id makes Add throw.
                            foreach(JToken jGUID in jArrAggregated_guid)
                            {
                                if(dictAddGUID.ContainsKey(jGUID.ToString()))
                                {
                                    dictAddGUID.Remove(jGUID.ToString());
                                }
                                else
                                {
                                    dictRemoveGUID.Add(jGUID.ToString(), "N");
                                }
                            }

                            // Each request runs only when its set is non-empty, so an account that
                            // already matches sends nothing further.
                            if(dictAddGUID.Count > 0)
                            {
                                AddGUIDToGlobalRetroScan(strUserID, strReqUserKey, dictAddGUID);
                            }

                            if (dictRemoveGUID.Count > 0)
                            {
                                RemoveGUIDToGlobalRetroScan(strUserID, strReqUserKey, dictRemoveGUID);
                            }
                        }
                    }
                    else
                    {
                        // A parsable body without both arrays is logged, tracked as
                        // GRS_GetUserFailure and returns -1.
                        m_log.ErrorFormat("The response format of GlobalRetroScanAPI::UserInfo is wrong. Response:{0}", strRespBody);
                        strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_GetUserFailureParam", this.strProductName, strTableName);
                        GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_GetUserFailure", -1);
                        return -1;
                    }

                    // Reached after any well-formed response, whatever the outcome of the stored
                    // procedure and the add and remove requests.
                    return 0;
                }
                catch (JsonReaderException)
                {
                    m_log.ErrorFormat("The response of GlobalRetroScanAPI::UserInfo can't be parsed. Response:{0}", strRespBody);
                    strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_GetUserFailureParam", this.strProductName, strTableName);
                    GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_GetUserFailure", -1);
                    return -1;
                }
            }
            else
            {
                m_log.ErrorFormat("GlobalRetroScanAPI::UserInfo return error. Result:{0}, respCode:{1}", re, iRespCode);
                strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_GetUserFailureParam", this.strProductName, strTableName);
                GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_GetUserFailure", -1);
                return -1;
            }
        }

        /// <summary>
        /// Submits queued tasks as one on-demand scan. It reads up to 1000 IN_QUEUE rows, sends
        /// their RetroScanContent values as targets, and on HTTP 201 with a report_id moves all of
        /// them to IN_PROGRESS under that single ReportID. On every failure path the tasks remain
        /// IN_QUEUE, so a later call submits them again; the response paths also record why in
        /// ResultCode and LatestHttpResponseCode.
        /// </summary>
        public int AddGlobalRetroScanRequest()
        {
            // GetGlobalRetroScanTask rethrows SqlException, so a read error leaves this method as
            // an exception rather than -1; an empty queue returns 0 before the user is even read.
            DataTable dataTask = GetGlobalRetroScanTask((int)ProgressState.IN_QUEUE);
            if(dataTask.Rows.Count == 0)
            {
                return 0;
            }

            string strUserID = String.Empty;
            string strReqUserKey = String.Empty;
            string strVersion = String.Empty;

            GetCALLEDORGlobalRetroScanInfo(ref strVersion, ref strUserID, ref strReqUserKey);

            if (strUserID.Length == 0)
            {
                return -1;
            }

            string strReqHeader = GetGlobalRetroScanReqHeader(strReqUserKey);

            // The report name is local time formatted MMddyyyy_HHmmss, an underscore and the user
            // id, so two submissions by one user within the same second get the same name.
            string strReportName = DateTime.Now.ToString("MMddyyyy_HHmmss") + "_" + strUserID;
            JObject jReqAddRequest = new JObject();
            JArray jTargetObj = new JArray();
            string strTaskIDs = String.Empty;

            // Targets and ids follow the same row order; strTaskIDs ends with a comma, e.g. rows
            // 12 and 15 give "12,15,", which is the form the fn_Split queries receive.
            foreach (DataRow dr in dataTask.Rows)
            {
                jTargetObj.Add(dr["RetroScanContent"].ToString());
                strTaskIDs = strTaskIDs + dr["ID"].ToString() + ",";
            }

            jReqAddRequest["user_id"] = strUserID;
            jReqAddRequest["report_name"] = strReportName;
            jReqAddRequest["targets"] = jTargetObj;

            // Body shape: {"user_id":"...","report_name":"...","targets":["...",...]} in compact
            // form.
            string strReqBody = jReqAddRequest.ToString(Formatting.None);

            uint iRespCode = 0;
            string strRespBody = String.Empty;
            GlobalRetroScanAgent Agent = new GlobalRetroScanAgent();
            Agent.Init(m_strDBConnection);
            int re = Agent.RSOnDemandScanAdd(strReqHeader, strReqBody, ref iRespCode, ref strRespBody);
            Agent.Deinit();

            if (re == GlobalRetroScanAgent.SUCCESS && RESULT_CODE.HTTP_CODE_201 == iRespCode)
            {
                try
                {
                    JObject jRespAddRequest = JsonConvert.DeserializeObject<JObject>(strRespBody);
                    // Only report_id is required; when it is missing, the tasks are re-marked
                    // IN_QUEUE with FAILED_JSON_INVALID and the HTTP code.
                    if (jRespAddRequest != null && jRespAddRequest["report_id"] != null)
                    {
                        string strReportID = jRespAddRequest["report_id"].ToString();
                        // One statement moves every submitted task at once, setting IN_PROGRESS,
                        // the submit time from dbo.fn_GetCALLEDORLocalTime, the shared ReportID
                        // and the HTTP code. The IN list comes from splitting @taskIDs, and OPTION
                        // (MAXRECURSION 1000) sets the statement's recursion limit to 1000, the
                        // same count as the TOP 1000 read.
                        string strSQLStatement = "UPDATE tb_GlobalRetroScanTask SET ProgressState = " + (int)ProgressState.IN_PROGRESS + @",
                                                                               ReportSubmitTime = dbo.fn_GetCALLEDORLocalTime(), 
                                                                               ReportID = @reportID, 
                                                                               LatestHttpResponseCode = @httpRespCode
                                                WHERE ID IN (SELECT s FROM dbo.fn_Split(',', @taskIDs))
                                                OPTION (MAXRECURSION 1000)";
                        SqlConnection myConnection = new SqlConnection(m_strDBConnection);

                        using (myConnection)
                        {
                            try
                            {
                                using (SqlCommand cmd = new SqlCommand(strSQLStatement, myConnection))
                                {
                                    cmd.Parameters.Add("@reportID", System.Data.SqlDbType.VarChar, 64).Value = strReportID;
                                    // Size -1 maps to varchar(max), so the id list is passed whole
                                    // however many tasks the batch holds.
                                    cmd.Parameters.Add("@taskIDs", SqlDbType.VarChar, -1).Value = strTaskIDs;
                                    cmd.Parameters.Add("@httpRespCode", SqlDbType.Int).Value = iRespCode;

                                    myConnection.Open();
                                    cmd.ExecuteNonQuery();
                                }

                                return 0;
                            }
                            catch (SqlException e)
                            {
                                // If this update fails after the service has accepted the scan,
                                // the tasks keep IN_QUEUE and no ReportID, so the next call
                                // submits them as a new report.
                                m_log.ErrorFormat("SQL Exception: {0}", e.Message);
                                strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanAddFailureParam", this.strProductName, strTableName);
                                GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanAddFailure", -1);
                                return -1;
                            }
                        }
                    }

                    // A parsable body without report_id is logged, stored as FAILED_JSON_INVALID,
                    // tracked and returns -1.
                    m_log.ErrorFormat("The response format of GlobalRetroScanAPI::OnDemandScanAdd is wrong. Response:{0}", strRespBody);
                    UpdateGlobalRetroScanRequestStatus(strTaskIDs, (int)ProgressState.IN_QUEUE, (int)iRespCode, RESULT_CODE.FAILED_JSON_INVALID);
                    strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanAddFailureParam", this.strProductName, strTableName);
                    GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanAddFailure", -1);
                    return -1;
                }
                catch (JsonReaderException)
                {
                    m_log.ErrorFormat("The response of GlobalRetroScanAPI::OnDemandScanAdd can't be parsed. Response:{0}", strRespBody);
                    UpdateGlobalRetroScanRequestStatus(strTaskIDs, (int)ProgressState.IN_QUEUE, (int)iRespCode, RESULT_CODE.FAILED_JSON_INVALID);
                    strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanAddFailureParam", this.strProductName, strTableName);
                    GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanAddFailure", -1);
                    return -1;
                }
            }
            else
            {
                m_log.ErrorFormat("GlobalRetroScanAPI::OnDemandScanAdd return error. Result:{0}, respCode:{1}", re, iRespCode);

                // Agent results are translated before storage: OUT_OF_QUOTA stores
                // FAILED_OUT_OF_QUOTA with HTTP code -1, SERVER_UNAVAILABLE stores
                // FAILED_SNS_NETWORK_FAULT, and any other value, including SUCCESS with a non-201
                // status, is stored as the ResultCode itself. The tasks remain IN_QUEUE in all
                // three cases.
                if (GlobalRetroScanAgent.OUT_OF_QUOTA == re)
                {
                    UpdateGlobalRetroScanRequestStatus(strTaskIDs, (int)ProgressState.IN_QUEUE, -1, RESULT_CODE.FAILED_OUT_OF_QUOTA);
                }
                else if (GlobalRetroScanAgent.SERVER_UNAVAILABLE == re)
                {
                    UpdateGlobalRetroScanRequestStatus(strTaskIDs, (int)ProgressState.IN_QUEUE, (int)iRespCode, RESULT_CODE.FAILED_SNS_NETWORK_FAULT);
                }
                else
                {
                    UpdateGlobalRetroScanRequestStatus(strTaskIDs, (int)ProgressState.IN_QUEUE, (int)iRespCode, re); 
                }

                strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanAddFailureParam", this.strProductName, strTableName);
                GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanAddFailure", -1);
                return -1;
            }
        }

        /// <summary>
        /// Polls every report that has IN_PROGRESS tasks in one status request and acts per report:
        /// WAITING and RUNNING leave the tasks for the next poll, DONE imports the results through
        /// GetGlobalRetroScanReport, and CANCELLED and ERROR close the tasks with a failure code.
        /// Once a well-formed status list is processed, it returns 0 whatever happened to
        /// individual reports.
        /// </summary>
        public int RetrieveAllGlobalRetroScanReport()
        {
            // DISTINCT means a batch of many tasks sharing one ReportID is asked about only once.
            DataTable dataTask = GetGlobalRetroScanReportID((int)ProgressState.IN_PROGRESS);
            if (dataTask.Rows.Count == 0)
            {
                return 0;
            }

            string strUserID = String.Empty;
            string strReqUserKey = String.Empty;
            string strVersion = String.Empty;

            GetCALLEDORGlobalRetroScanInfo(ref strVersion, ref strUserID, ref strReqUserKey);

            if (strUserID.Length == 0)
            {
                return -1;
            }

            string strReqHeader = GetGlobalRetroScanReqHeader(strReqUserKey);

            JObject jReqReportStatus = new JObject();
            JArray jArrReportID = new JArray();
            string strTaskIDs = String.Empty;

            foreach (DataRow dr in dataTask.Rows)
            {
                jArrReportID.Add(dr["ReportID"].ToString());
            }

            // Body shape: {"user_id":"...","reports":["id1","id2"]} in compact form.
            jReqReportStatus["user_id"] = strUserID;
            jReqReportStatus["reports"] = jArrReportID;

            string strReqBody = jReqReportStatus.ToString(Formatting.None);

            uint iRespCode = 0;
            string strRespBody = String.Empty;
            GlobalRetroScanAgent Agent = new GlobalRetroScanAgent();
            Agent.Init(m_strDBConnection);
            int re = Agent.RSOnDemandScanStatus(strReqHeader, strReqBody, ref iRespCode, ref strRespBody);
            Agent.Deinit();

            if (re == GlobalRetroScanAgent.SUCCESS && RESULT_CODE.HTTP_CODE_200 == iRespCode)
            {
                try
                {
                    JObject jRespReportStatus = JsonConvert.DeserializeObject<JObject>(strRespBody);
                    // reports must be an array; entries lacking report_id or current_status are
                    // skipped without any log.
                    if (jRespReportStatus != null && jRespReportStatus["reports"] != null && jRespReportStatus["reports"].Type == JTokenType.Array)
                    {
                        // Each element is cast to JObject, so a non-object entry throws
                        // InvalidCastException, which the JsonReaderException handler below does
                        // not catch.
                        foreach (JObject jReport in jRespReportStatus["reports"])
                        {
                            if(jReport["report_id"] != null && jReport["current_status"] != null)
                            {
                                m_log.DebugFormat("Current global retro scan report status. ReportID:{0}, Status:{1}", jReport["report_id"].ToString(), jReport["current_status"].ToString());

                                // The status is compared upper-cased, so "done" and "Done" both
                                // match DONE; a status not listed is only logged, and its tasks
                                // remain IN_PROGRESS.
                                switch (jReport["current_status"].ToString().ToUpper())
                                {
                                    case "WAITING":
                                        break;
                                    case "RUNNING":
                                        break;
                                    case "DONE":
                                        // The import's return value is ignored, so an import
                                        // failure does not change this method's result.
                                        GetGlobalRetroScanReport(strReqHeader, jReport["report_id"].ToString());
                                        break;
                                    case "CANCELLED":
                                        // iRespCode here is the status call's code, which is 200
                                        // on this path; it is stored with FAILED_CANCEL for every
                                        // task of that report.
                                        UpdateGlobalRetroScanReportStatus(jReport["report_id"].ToString(), iRespCode, RESULT_CODE.FAILED_CANCEL);
                                        strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanReportFailureParam", this.strProductName, strTableName);
                                        GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanReportFailure", -1);
                                        break;
                                    case "ERROR":
                                        // Same handling as CANCELLED but with FAILED_ERROR, again
                                        // tracked as GRS_OnDemandScanReportFailure.
                                        UpdateGlobalRetroScanReportStatus(jReport["report_id"].ToString(), iRespCode, RESULT_CODE.FAILED_ERROR);
                                        strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanReportFailureParam", this.strProductName, strTableName);
                                        GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanReportFailure", -1);
                                        break;
                                    default:
                                        m_log.ErrorFormat("Unknown status code. ReportID:{0}, Status:{1}", jReport["report_id"].ToString(), jReport["current_status"].ToString());
                                        break;
                                }
                            }
                        }

                        return 0;
                    }

                    // A parsable body without a reports array is logged, tracked as
                    // GRS_OnDemandScanStatusFailure and returns -1.
                    m_log.ErrorFormat("The response format of GlobalRetroScanAPI::OnDemandScanStatus is wrong. Response:{0}", strRespBody);
                    UpdateGlobalRetroScanRequestStatus(strTaskIDs, (int)ProgressState.IN_QUEUE, (int)iRespCode, re);
                    strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanStatusFailureParam", this.strProductName, strTableName);
                    GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanStatusFailure", -1);
                    return -1;
                }
                catch (JsonReaderException)
                {
                    m_log.ErrorFormat("The response of GlobalRetroScanAPI::OnDemandScanStatus can't be parsed. Response:{0}", strRespBody);
                    UpdateGlobalRetroScanRequestStatus(strTaskIDs, (int)ProgressState.IN_QUEUE, (int)iRespCode, re);
                    strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanStatusFailureParam", this.strProductName, strTableName);
                    GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanStatusFailure", -1);
                    return -1;
                }
            }
            else
            {
                // Agent failures and non-200 statuses are logged with both values, tracked and
                // return -1.
                m_log.ErrorFormat("GlobalRetroScanAPI::OnDemandScanStatus return error. Result:{0}, respCode:{1}", re, iRespCode);
                UpdateGlobalRetroScanRequestStatus(strTaskIDs, (int)ProgressState.IN_PROGRESS, (int)iRespCode, re);
                strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanStatusFailureParam", this.strProductName, strTableName);
                GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanStatusFailure", -1);
                return -1;
            }
        }

        /// <summary>
        /// Delegates entirely to a fresh GlobalRetroScanUtility on the same connection string.
        /// </summary>
        public bool IsAnyUnaggregatedServer()
        {
            GlobalRetroScanUtility Utility = new GlobalRetroScanUtility(m_strDBConnection);
            return Utility.IsAnyUnaggregatedServer();
        }

        /// <summary>
        /// Sends a delete for the stored user and returns 0 whether or not it succeeds, since the
        /// agent result and status are never checked; it returns -1 only when no user id is stored.
        /// The id and key in tb_SystemInfo are not cleared here, so IsUserIDCreated still returns
        /// true afterwards.
        /// </summary>
        public int DeleteUserInfo()
        {
            string strUserID = String.Empty;
            string strReqUserKey = String.Empty;
            string strVersion = String.Empty;

            GetCALLEDORGlobalRetroScanInfo(ref strVersion, ref strUserID, ref strReqUserKey);

            if (strUserID.Length == 0)
            {
                return -1;
            }

            string strReqHeader = GetGlobalRetroScanReqHeader(strReqUserKey);

            uint iRespCode = 0;
            string strRespBody = String.Empty;
            GlobalRetroScanAgent Agent = new GlobalRetroScanAgent();
            Agent.Init(m_strDBConnection);
            Agent.RSDeleteUser(strUserID, strReqHeader, ref iRespCode, ref strRespBody);
            Agent.Deinit();

            return 0;
        }

        /// <summary>
        /// Reads the version, user id and stored key from tb_SystemInfo into the ref arguments. If
        /// several rows come back, the last one read wins. With no rows or a SqlException, the
        /// arguments keep the values the caller passed, and each caller in this class passes empty
        /// strings, so an error looks the same as having no user.
        /// </summary>
        private void GetCALLEDORGlobalRetroScanInfo(ref string strVersion, ref string strGlobalRetroScanUserID, ref string strGlobalRetroScanUserKey)
        {
            using (SqlConnection myConnection = new SqlConnection(m_strDBConnection))
            {
                // ISNULL turns NULL id and key into '' so GetString never meets DBNull for those
                // two columns and callers can simply test Length.
                string strSQLStatement = "SELECT SYS_ProductVersion, ISNULL(GlobalRetroScanUserID, '') AS GlobalRetroScanUserID, ISNULL(GlobalRetroScanUserKey, '') AS GlobalRetroScanUserKey FROM tb_SystemInfo";

                using (SqlCommand myCommand = new SqlCommand(strSQLStatement, myConnection))
                {
                    myCommand.CommandType = System.Data.CommandType.Text;
                    myCommand.Connection = myConnection;
                    myCommand.CommandText = strSQLStatement;
                    SqlDataReader dataReader = null;

                    try
                    {
                        m_log.DebugFormat("[{0}] SQL Command: {1}", MethodBase.GetCurrentMethod().Name, myCommand.CommandText);

                        myConnection.Open();

                        dataReader = myCommand.ExecuteReader();

                        while (dataReader.Read())
                        {
                            strVersion = dataReader.GetString(0);
                            strGlobalRetroScanUserID = dataReader.GetString(1);
                            strGlobalRetroScanUserKey = dataReader.GetString(2);
                        }
                    }
                    catch (SqlException ex)
                    {
                        m_log.Error("SQL Exception", ex);
                    }
                    finally
                    {
                        // The reader is closed in finally, even after an exception; the using
                        // blocks then dispose the command and the connection.
                        if (dataReader != null)
                        {
                            dataReader.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the id and the already-encrypted key. Returns true once the statement executes,
        /// even if it affected no rows, and false only on SqlException.
        /// </summary>
        private bool UpdateGlobalRetroScanUserInfo(string strUserID, string strUserKey)
        {
            m_log.DebugFormat("Update Global retro scan user id and user key. UserID: {0}", strUserID);

            SqlConnection myConnection = new SqlConnection(m_strDBConnection);
            // There is no WHERE clause, so every row of tb_SystemInfo receives the values; with
            // zero rows nothing is stored, yet the method still returns true.
            string strSQLStatement = @"UPDATE tb_SystemInfo SET
                                        GlobalRetroScanUserID = @userID,
                                        GlobalRetroScanUserKey = @userKey";

            using (myConnection)
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand(strSQLStatement, myConnection))
                    {
                        cmd.Parameters.Add("@userID", System.Data.SqlDbType.VarChar, 64).Value = strUserID;
                        // Parameter sizes are 64 characters for the id and 256 for the encrypted
                        // key.
                        cmd.Parameters.Add("@userKey", System.Data.SqlDbType.VarChar, 256).Value = strUserKey;

                        myConnection.Open();
                        cmd.ExecuteNonQuery();

                        return true;
                    }
                }
                catch (SqlException e)
                {
                    m_log.ErrorFormat("SQL Exception: {0}", e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds the header argument as a compact JSON object: a key k becomes {"X-User-Key":"k"},
        /// and JSON escaping keeps quotes or backslashes in the key from breaking the object.
        /// </summary>
        private string GetGlobalRetroScanReqHeader(string strUserKey)
        {
            JObject jReqHeader = new JObject
                    {
                        { "X-User-Key", strUserKey }
                    };

            return jReqHeader.ToString(Formatting.None);
        }

        /// <summary>
        /// Flattens both arrays into comma-terminated strings, e.g. ["a","b"] becomes "a,b,", and
        /// passes them to sp_UpdateServerListGlobalRetroScanFlag. Returns true when the procedure
        /// runs and false on SqlException; false makes SyncAggregatedGUID skip its diff.
        /// </summary>
        private bool UpdateServerListGlobalRetroScanFlag(JArray arrAggregated_guid, JArray arrSubscribed_guid)
        {
            string strSubscribed_GUIDs = String.Empty;
            string strAggregated_GUIDs = String.Empty;

            foreach(JToken token in arrSubscribed_guid)
            {
                strSubscribed_GUIDs = strSubscribed_GUIDs + token.ToString() + ",";
            }

            foreach (JToken token in arrAggregated_guid)
            {
                strAggregated_GUIDs = strAggregated_GUIDs + token.ToString() + ",";
            }

            using (SqlConnection myConnection = new SqlConnection(m_strDBConnection))
            {
                using (SqlCommand cmd = new SqlCommand("sp_UpdateServerListGlobalRetroScanFlag", myConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Both list parameters are declared with size 4096.
                    cmd.Parameters.Add("@Subscribed_GUIDs", System.Data.SqlDbType.VarChar, 4096).Value = strSubscribed_GUIDs;
                    cmd.Parameters.Add("@Aggregated_GUIDs", System.Data.SqlDbType.VarChar, 4096).Value = strAggregated_GUIDs;

                    try
                    {
                        myConnection.Open();
                        cmd.ExecuteNonQuery();
                        return true;
                    }
                    catch (SqlException e)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the service to add the given ids to the user's aggregated list, then sets
        /// GlobalRetroScanAggregated = 1 in tb_ServerList only for ids the response lists in
        /// success_guid, so a partial success marks only those servers. Failures are logged and
        /// tracked but not returned, and the caller carries on regardless.
        /// </summary>
        private void AddGUIDToGlobalRetroScan(string strUserID, string strUserKey, Dictionary<string, string> dictAddGUID)
        {
            string strReqHeader = GetGlobalRetroScanReqHeader(strUserKey);

            JObject jReqAddGUID = new JObject();
            JArray jArrGUIDs = new JArray();

            foreach (KeyValuePair<string, string> item in dictAddGUID)
            {
                // The body carries only the dictionary keys: {"aggregated_guid":["A"]} for
                // dictAddGUID = {A}.
                jArrGUIDs.Add(item.Key.ToString());
            }

            jReqAddGUID["aggregated_guid"] = jArrGUIDs;

            string strReqBody = jReqAddGUID.ToString(Formatting.None);

            uint iRespCode = 0;
            string strRespBody = String.Empty;
            GlobalRetroScanAgent Agent = new GlobalRetroScanAgent();
            Agent.Init(m_strDBConnection);
            int re = Agent.RSAddUserGUID(strUserID, strReqHeader, strReqBody, ref iRespCode, ref strRespBody);
            Agent.Deinit();

            if (re == GlobalRetroScanAgent.SUCCESS && RESULT_CODE.HTTP_CODE_200 == iRespCode)
            {
                try
                {
                    JObject jRespAddGUID = JsonConvert.DeserializeObject<JObject>(strRespBody);
                    // If success_guid is missing or is not an array, nothing is written to
                    // tb_ServerList and nothing is logged.
                    if (jRespAddGUID != null && jRespAddGUID["success_guid"] != null && jRespAddGUID["success_guid"].Type == JTokenType.Array)
                    {
                        JArray jArrSuccessGUIDs = (JArray)jRespAddGUID["success_guid"];
                        string strSuccessGUIDs = String.Empty;

                        foreach (JToken token in jArrSuccessGUIDs)
                        {
                            strSuccessGUIDs = strSuccessGUIDs + token.ToString() + ",";
                        }

                        SqlConnection myConnection = new SqlConnection(m_strDBConnection);
                        // Each returned id passes through dbo.fn_UUID2TUID before it is compared
                        // with ServerID, so matching is done on converted values rather than on
                        // the raw response strings.
                        string strSQLStatement = @"UPDATE tb_ServerList SET GlobalRetroScanAggregated = 1
                                                WHERE ServerID IN (SELECT  dbo.fn_UUID2TUID(s) FROM dbo.fn_Split(',', @Aggregated_GUIDs))";

                        using (myConnection)
                        {
                            try
                            {
                                using (SqlCommand cmd = new SqlCommand(strSQLStatement, myConnection))
                                {
                                    cmd.Parameters.Add("@Aggregated_GUIDs", System.Data.SqlDbType.VarChar, 4096).Value = strSuccessGUIDs;

                                    myConnection.Open();
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException e)
                            {
                                // A failure of this update is only logged; unlike request and
                                // parse failures, no tracking entry is written.
                                m_log.ErrorFormat("SQL Exception: {0}", e.Message);
                            }
                        }

                    }
                }
                catch (JsonReaderException)
                {
                    m_log.ErrorFormat("The response of GlobalRetroScanAPI::AddUserGUID can't be parsed. Response:{0}", strRespBody);
                    strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnAddUserGUIDFailureParam", this.strProductName, strTableName);
                    GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnAddUserGUIDFailure", -1);
                }
            }
            else
            {
                m_log.ErrorFormat("GlobalRetroScanAPI::AddUserGUID return error. Result:{0}, respCode:{1}", re, iRespCode);
                strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnAddUserGUIDFailureParam", this.strProductName, strTableName);
                GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnAddUserGUIDFailure", -1);
            }
        }

        /// <summary>
        /// Asks the service to drop ids from the user's aggregated list. Unlike the add path it
        /// changes no local table; on success it logs the response, and on any other result or
        /// status it logs and writes GRS_OnDeleteUserGUIDFailure tracking.
        /// </summary>
        private void RemoveGUIDToGlobalRetroScan(string strUserID, string strUserKey, Dictionary<string, string> dictRemoveGUID)
        {
            string strReqHeader = GetGlobalRetroScanReqHeader(strUserKey);

            JObject jReqRemoveGUID = new JObject();
            JArray jArrGUIDs = new JArray();

            foreach (KeyValuePair<string, string> item in dictRemoveGUID)
            {
                jArrGUIDs.Add(item.Key.ToString());
            }

            jReqRemoveGUID["aggregated_guid"] = jArrGUIDs;

            string strReqBody = jReqRemoveGUID.ToString(Formatting.None);

            uint iRespCode = 0;
            string strRespBody = String.Empty;
            GlobalRetroScanAgent Agent = new GlobalRetroScanAgent();
            Agent.Init(m_strDBConnection);
            int re = Agent.RSDeleteUserGUID(strUserID, strReqHeader, strReqBody, ref iRespCode, ref strRespBody);
            Agent.Deinit();

            if (re == GlobalRetroScanAgent.SUCCESS && RESULT_CODE.HTTP_CODE_200 == iRespCode)
            {
                m_log.InfoFormat("Delete user GUID successfully. Response:{0}", strRespBody);
            }
            else
            {
                m_log.ErrorFormat("GlobalRetroScanAPI::DeleteUserGUID return error. Result:{0}, respCode:{1}", re, iRespCode);
                strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDeleteUserGUIDFailureParam", this.strProductName, strTableName);
                GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDeleteUserGUIDFailure", -1);
            }
        }

        /// <summary>
        /// Returns up to 1000 tasks in the given ProgressState with ID, RetroScanContent and
        /// ReportID. TOP without ORDER BY leaves the choice of rows to the server when more than
        /// 1000 qualify. Errors are logged and rethrown, so callers get an exception rather than an
        /// empty table.
        /// </summary>
        public DataTable GetGlobalRetroScanTask(int iProgressState)
        {
            using (SqlConnection myConnection = new SqlConnection(m_strDBConnection))
            {
                using (SqlCommand myCommand = new SqlCommand(@"SELECT TOP 1000 ID, RetroScanContent, ReportID FROM tb_GlobalRetroScanTask
                                   WHERE ProgressState = @progress_state", myConnection))
                    {
                      
                    // The state is sent as SmallInt, the same type the update methods use for
                    // ProgressState.
                    myCommand.Parameters.Add("@progress_state", SqlDbType.SmallInt).Value = iProgressState;  

                    SqlDataReader dataReader = null;                    

                    try
                    {
                        myConnection.Open();

                        dataReader = myCommand.ExecuteReader();

                        DataTable dtMessage = new DataTable();
                        // The DataTable is filled before the using blocks dispose the connection,
                        // and it stays usable afterwards because it holds its own copy of the
                        // rows.
                        dtMessage.Load(dataReader);

                        return dtMessage;
                    }
                    catch (SqlException e)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as GetGlobalRetroScanTask but returns distinct ReportIDs with no row limit,
        /// and it also rethrows SQL errors.
        /// </summary>
        private DataTable GetGlobalRetroScanReportID(int iProgressState)
        {
            using (SqlConnection myConnection = new SqlConnection(m_strDBConnection))
            {
                using (SqlCommand myCommand = new SqlCommand(@"SELECT DISTINCT ReportID FROM tb_GlobalRetroScanTask
                                   WHERE ProgressState = @progress_state", myConnection))
                {

                    myCommand.Parameters.Add("@progress_state", SqlDbType.SmallInt).Value = iProgressState;

                    SqlDataReader dataReader = null;

                    try
                    {
                        myConnection.Open();

                        dataReader = myCommand.ExecuteReader();

                        DataTable dtMessage = new DataTable();
                        dtMessage.Load(dataReader);

                        return dtMessage;
                    }
                    catch (SqlException e)
                    {
                        m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Closes out every task sharing strReportID by setting ProgressState 0, the receive time,
        /// the result code and the HTTP code; the CANCELLED and ERROR cases use it. SqlException is
        /// logged and swallowed, so callers cannot tell whether the update happened.
        /// </summary>
        private void UpdateGlobalRetroScanReportStatus(string strReportID, uint iHttpRespCode, int iResultCode)
        {
            SqlConnection myConnection = new SqlConnection(m_strDBConnection);
            string strSQLStatement = @"UPDATE tb_GlobalRetroScanTask SET ProgressState = 0, 
                                                                   ReportReceiveTime = dbo.fn_GetCALLEDORLocalTime(),
                                                                   ResultCode = @result_code,
                                                                   LatestHttpResponseCode = @httpRespCode
                                                WHERE ReportID = @report_id";

            using (myConnection)
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand(strSQLStatement, myConnection))
                    {
                        cmd.Parameters.Add("@report_id", SqlDbType.VarChar, 64).Value = strReportID;
                        cmd.Parameters.Add("@result_code", SqlDbType.SmallInt).Value = iResultCode;
                        cmd.Parameters.Add("@httpRespCode", System.Data.SqlDbType.Int).Value = iHttpRespCode;

                        myConnection.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException e)
                {
                    m_log.ErrorFormat("SQL Exception: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Sets state, result code and HTTP code for the tasks in a comma-terminated id list such
        /// as "12,15,", split by dbo.fn_Split under the same 1000 recursion limit; errors are
        /// logged and swallowed.
        /// </summary>
        private void UpdateGlobalRetroScanRequestStatus(string strTaskIDs, int iProgressState, int iHttpRespCode, int iResultCode)
        {
            SqlConnection myConnection = new SqlConnection(m_strDBConnection);
            string strSQLStatement = @"UPDATE tb_GlobalRetroScanTask SET ProgressState = @progress_state, 
                                                                   ResultCode = @result_code,
                                                                   LatestHttpResponseCode = @httpRespCode
                                                WHERE ID IN (SELECT s FROM dbo.fn_Split(',', @taskIDs))
                                                OPTION (MAXRECURSION 1000)";

            using (myConnection)
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand(strSQLStatement, myConnection))
                    {
                        cmd.Parameters.Add("@progress_state", SqlDbType.SmallInt).Value = iProgressState;
                        cmd.Parameters.Add("@result_code", SqlDbType.SmallInt).Value = iResultCode;
                        cmd.Parameters.Add("@httpRespCode", System.Data.SqlDbType.Int).Value = iHttpRespCode;
                        cmd.Parameters.Add("@taskIDs", SqlDbType.VarChar, -1).Value = strTaskIDs;

                        myConnection.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException e)
                {
                    m_log.ErrorFormat("SQL Exception: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Downloads one finished report and imports it. Each JSON object becomes a DataTable row,
        /// the rows are bulk copied into tb_LogGlobalRetroScanDetection_Temp, and
        /// sp_UpdateGlobalRetroScanDetection then runs on the same connection with the report id
        /// and HTTP status. Returns 0 on success or when the body deserializes to null, and -1 on
        /// request, parse, bulk-copy SQL or procedure failures.
        /// </summary>
        private int GetGlobalRetroScanReport(string strReqHeader, string strReportID)
        {
            uint iRespCode = 0;
            string strRespBody = String.Empty;
            GlobalRetroScanAgent Agent = new GlobalRetroScanAgent();
            Agent.Init(m_strDBConnection);
            int re = Agent.RSOnDemandScanReport(strReportID, strReqHeader, ref iRespCode, ref strRespBody);
            Agent.Deinit();

            if (re == GlobalRetroScanAgent.SUCCESS && RESULT_CODE.HTTP_CODE_200 == iRespCode)
            {
                try
                {
                    // The body is expected to be a top-level JSON array of detection objects.
                    JArray jDetectArray = JsonConvert.DeserializeObject<JArray>(strRespBody);
                    if (jDetectArray != null)
                    {
                        // Columns are added without a type, so each one holds strings, and the
                        // bulk copy converts them to the destination column types.
                        DataTable dtResultList = new DataTable();
                        dtResultList.Columns.Add("RetroScanContent");
                        dtResultList.Columns.Add("ClientIP");
                        dtResultList.Columns.Add("CallbackTime");
                        dtResultList.Columns.Add("ServerGUID");
                        dtResultList.Columns.Add("ReportID");
                        dtResultList.Columns.Add("SLF_URLCorrelationKey");

                        // Each field is read by calling ToString on the indexer result, so a
                        // detection missing matched_target, callback_client, callback_time or guid
                        // throws NullReferenceException, which no handler in this method catches;
                        // a non-numeric callback_time likewise throws FormatException.
                        foreach (JObject jDetectInfo in jDetectArray)
                        {
                            DataRow drDetectInfoList = dtResultList.NewRow();
                            drDetectInfoList["RetroScanContent"] = jDetectInfo["matched_target"].ToString();
                            drDetectInfoList["ClientIP"] = jDetectInfo["callback_client"].ToString();
                            // callback_time is Unix seconds. The epoch, an unspecified DateTime
                            // that ToLocalTime treats as UTC, is shifted to local time before the
                            // seconds are added, so 3600 gives one hour past the epoch in local
                            // time; the result is stored as text in the current culture's format.
                            DateTime utcTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
                            long unixTimeStamp = System.Convert.ToInt64(jDetectInfo["callback_time"].ToString());
                            utcTime = utcTime.AddSeconds(unixTimeStamp);
                            drDetectInfoList["CallbackTime"] = utcTime.ToString();
                            drDetectInfoList["ServerGUID"] = jDetectInfo["guid"].ToString();
                            drDetectInfoList["ReportID"] = strReportID;

                            string strNormalized = String.Empty;
                            string strMD5Raw = String.Empty;

                            // The correlation key is the MD5 of the normalized target, not of the
                            // raw matched_target, so two forms that normalize to the same text
                            // share a key.
                            TMUFEWrapper.DoNormalize(jDetectInfo["matched_target"].ToString(), ref strNormalized);
                            strMD5Raw = CALLEDORHashAlgorithm.GetMD5Hash(strNormalized);

                            drDetectInfoList["SLF_URLCorrelationKey"] = strMD5Raw;

                            dtResultList.Rows.Add(drDetectInfoList);
                        }

                        using (SqlConnection MyConnection = new SqlConnection(m_strDBConnection))
                        {
                            MyConnection.Open();

                            using (SqlBulkCopy sqlBC = new SqlBulkCopy(MyConnection))
                            {
                                try
                                {
                                    // Rows are sent in batches of 1000, and the bulk operation
                                    // times out after 60 seconds.
                                    sqlBC.BatchSize = 1000;
                                    sqlBC.BulkCopyTimeout = 60;
                                    sqlBC.DestinationTableName = "dbo.tb_LogGlobalRetroScanDetection_Temp";

                                    // Mapping by name means the temp table's column order does not
                                    // have to match the DataTable.
                                    sqlBC.ColumnMappings.Add("RetroScanContent", "RetroScanContent");
                                    sqlBC.ColumnMappings.Add("ClientIP", "ClientIP");
                                    sqlBC.ColumnMappings.Add("CallbackTime", "CallbackTime");
                                    sqlBC.ColumnMappings.Add("ServerGUID", "ServerGUID");
                                    sqlBC.ColumnMappings.Add("ReportID", "ReportID");
                                    sqlBC.ColumnMappings.Add("SLF_URLCorrelationKey", "SLF_URLCorrelationKey");

                                    // Finally write to server
                                    sqlBC.WriteToServer(dtResultList);
                                    sqlBC.Close();
                                }
                                catch (SqlException e)
                                {
                                    // A SQL error during the copy returns -1 and skips the stored
                                    // procedure; any other exception is logged and rethrown to the
                                    // caller.
                                    m_log.ErrorFormat("Bulk insert SQL Exception : DBResult {0} error. ", e);
                                    return -1;
                                }
                                catch (Exception e)
                                {
                                    m_log.ErrorFormat("Bulk insert Exception: {0}", e.Message);
                                    throw e;
                                }
                            }

                            // Runs on the same still-open connection once the copy has finished,
                            // with the report id and the HTTP status of the download.
                            using (SqlCommand cmd = new SqlCommand("sp_UpdateGlobalRetroScanDetection", MyConnection))
                            {
                                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                                cmd.Parameters.Add("@ReportID", System.Data.SqlDbType.VarChar, 64).Value = strReportID;
                                cmd.Parameters.Add("@HttpStatusCode", System.Data.SqlDbType.Int).Value = iRespCode;

                                try
                                {
                                    cmd.ExecuteNonQuery();
                                    return 0;
                                }
                                catch (SqlException e)
                                {
                                    m_log.ErrorFormat("{0}: Exception: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
                                    return -1;
                                }
                            }
                        }
                    }

                    // Reached only when the body deserializes to null; an empty array still runs
                    // the copy with no rows and then the procedure.
                    return 0;
                }
                catch (JsonReaderException)
                {
                    m_log.ErrorFormat("The response of GlobalRetroScanAPI::OnDemandScanReport can't be parsed. Response:{0}", strRespBody);
                    strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanReportFailureParam", this.strProductName, strTableName);
                    GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanReportFailure", -1);
                    return -1;
                }
            }
            else
            {
                // Agent failures and non-200 statuses are logged, tracked as
                // GRS_OnDemandScanReportFailure and return -1.
                m_log.ErrorFormat("GlobalRetroScanAPI::OnDemandScanReport return error. Result:{0}, respCode:{1}", re, iRespCode);
                strParam = GlobalRetroScanCommon.getStringFromStringTable("GRS_OnDemandScanReportFailureParam", this.strProductName, strTableName);
                GlobalRetroScanCommon.WriteCommandTracking(m_strDBConnection, strParam, "GRS_OnDemandScanReportFailure", -1);
                return -1;
            }
        }
        /// <summary>
        /// Static logger shared by every instance of this class.
        /// </summary>
        private static readonly log4net.ILog m_log =log4net.LogManager.GetLogger(typeof(GlobalRetroScanUtility));
    }
}
