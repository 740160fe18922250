/*
 * Wraps data-access calls for process-termination command-tracking retriever records and their
 * response results. Each method opens its own DAO, and for bulk work a bulk data table, inside a
 * using block, so nothing but the configured expiry is kept between calls. A DAO result code that
 * CMEFErrorResult.IsFailed flags is turned into a BaseApiError, so callers get success codes back
 * and failures as exceptions. Bulk methods turn a JSON array into table rows and send them in one
 * DAO call, and they return success at once on an empty array. Agent status updates go through the
 * command tracking service instead and report failure as a returned code rather than an exception.
 */
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Status;
using Core.Utility.BaseUtil.SqlDao;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using CommandUtil.Ext;
using CommandUtil.MyDataTable;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.Configuration;
using System.Xml;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using ICSharpCode.SharpZipLib.Zip;

namespace Core.Utility.CommandUtil.Util
{
    /// <summary>
    /// Holds no per-call state; the only instance field that varies is the expiry read when the
    /// object is built.
    /// </summary>
    public class ProcessTerminationUtil : IProcessTerminationUtil
    {
        /// <summary>
        /// Configuration path and key from which the expiry in seconds is read.
        /// </summary>
        private const string CATEGORY = "/Utility/CommandTracking/ProcessTermination/";
        private const string KEY = "ExpiredSeconds";

        readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Read once in each instance's field initializer, with 7200 passed as the default; a
        /// configured value that is not an integer makes Convert.ToInt32 throw and so fails
        /// construction.
        /// </summary>
        private int m_defaultExpiredSeconds = Convert.ToInt32(CommandUtilFactory.CreateConfigUtil().GetDefaultConfig(
            CATEGORY, KEY, Convert.ToString(7200)));

        /// <summary>
        /// The new record's details come back through the out dictionary; the DAO is disposed by
        /// the using block even when the failure exception is thrown.
        /// </summary>
        public CMEFErrorCode CreateProcessTerminationCmdTrackingRetriever(TMCM_UserInfo userInfo, string serverTuid, string cmdTrackingGuid, string processTerminationSummaryGuid, string suspiciousObjectName, out ParmDictionary processTerminationCmdTrackingRetrieverInfo)
        {
            m_log.Debug($">>");
            CMEFErrorCode resultCode;
            using (var processTerminationCmdTrackingRetrieverDao = new ProcessTerminationCmdTrackingRetrieverDao())
            {
                resultCode = processTerminationCmdTrackingRetrieverDao.CreateProcessTerminationCmdTrackingRetriever(userInfo, serverTuid, cmdTrackingGuid, processTerminationSummaryGuid, suspiciousObjectName, out processTerminationCmdTrackingRetrieverInfo);
                if (CMEFErrorResult.IsFailed(resultCode))
                {
                    throw new BaseApiError(resultCode, "Failed to CreateProcessTerminationCmdTrackingRetriever");
                }
            }

            return resultCode;
        }

        /// <summary>
        /// Updates one retriever record, picked by server TUID and summary GUID, to the given
        /// retrieve and summary statuses.
        /// </summary>
        public CMEFErrorCode UpdateProcessTerminationCmdTrackingRetriever(int retrieveStatus, int processTerminationSummaryStatus, string serverTuid, string processTerminationSummaryGuid)
        {
            m_log.Debug($">>");
            CMEFErrorCode resultCode;
            using (var processTerminationCmdTrackingRetrieverDao = new ProcessTerminationCmdTrackingRetrieverDao())
            {
                resultCode = processTerminationCmdTrackingRetrieverDao.UpdateProcessTerminationCmdTrackingRetriever(retrieveStatus, processTerminationSummaryStatus, serverTuid, processTerminationSummaryGuid);
                if (CMEFErrorResult.IsFailed(resultCode))
                {
                    throw new BaseApiError(resultCode, "Failed to UpdateProcessTerminationCmdTrackingRetriever");
                }
            }

            return resultCode;
        }

        public CMEFErrorCode BulkUpdateProcessTerminationCmdTrackingRetriever(string serverTuid, JArray processTerminationResultJArray)
        {
            m_log.Debug($">> [serverTuid={serverTuid}][processTerminationResultJArray={processTerminationResultJArray.ToString()}]");
            // An empty array is logged at error level but treated as success, and no DAO or table
            // is created.
            if (processTerminationResultJArray.Count == 0)
            {
                m_log.Error($"<< [SKIP][processTerminationResultJArray.Count == 0]");
                return CMEFErrorCode.ERR_Success;
            }
            var resultCode = CMEFErrorCode.ERR_Success;
            using (var processTerminationCmdTrackingRetrieverDao = new ProcessTerminationCmdTrackingRetrieverDao())
            using (var processTerminationCmdTrackingRetrieverBulkUpdateDataTable = new ProcessTerminationCmdTrackingRetrieverBulkUpdateDataTable())
            {
                // Each element is cast to JObject, so an array holding anything else throws
                // InvalidCastException before any row reaches the database.
                foreach (JObject jObj in processTerminationResultJArray)
                {
                    // isCompleted true maps to retrieve status 2 and false to 1; a missing key
                    // gives a null token and the ToObject call throws.
                    int retrieveStatus = (jObj["isCompleted"].ToObject<bool>() == true) ? 2 : 1;
                    int processTerminationSummaryStatus = jObj["processTerminationSummaryStatus"].ToObject<int>();
                    string processTerminationSummaryGuid = jObj["processTerminationSummaryGuid"].ToString();

                    // Every row carries the same serverTuid, so one call can only update records
                    // for a single server.
                    processTerminationCmdTrackingRetrieverBulkUpdateDataTable.AddRow(retrieveStatus, processTerminationSummaryStatus, serverTuid, processTerminationSummaryGuid);
                }

                // All rows go to the DAO in one call, so one failure throws for the whole batch.
                resultCode = processTerminationCmdTrackingRetrieverDao.BulkUpdateProcessTerminationCmdTrackingRetriever(processTerminationCmdTrackingRetrieverBulkUpdateDataTable.Table);
                if (CMEFErrorResult.IsFailed(resultCode))
                {
                    throw new BaseApiError(resultCode, "Failed to BulkUpdateProcessTerminationCmdTrackingRetriever");
                }
            }
            
            return resultCode;
        }

        /// <summary>
        /// Offset and limit are passed through unchanged for paging; the page comes back through
        /// the out list.
        /// </summary>
        public CMEFErrorCode GetNotCompletedProcessTerminationCmdTrackingRetriever(string serverTuid, int offset, int limit, out List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList)
        {
            m_log.Debug($">>");
            CMEFErrorCode resultCode;
            using (var processTerminationCmdTrackingRetrieverDao = new ProcessTerminationCmdTrackingRetrieverDao())
            {
                resultCode = processTerminationCmdTrackingRetrieverDao.GetNotCompletedProcessTerminationCmdTrackingRetriever(serverTuid, offset, limit, out processTerminationCmdTrackingRetrieverInfoList);
                if (CMEFErrorResult.IsFailed(resultCode))
                {
                    throw new BaseApiError(resultCode, "Failed to GetNotCompletedProcessTerminationCmdTrackingRetriever");
                }
            }

            return resultCode;
        }

        /// <summary>
        /// Pairs with the paged query above: the count lets a caller work out how many pages to
        /// request for the server.
        /// </summary>
        public CMEFErrorCode GetNotCompletedProcessTerminationCmdTrackingRetrieverCount(string serverTuid, out int notCompletedCount)
        {
            m_log.Debug($">>");
            CMEFErrorCode resultCode;
            using (var processTerminationCmdTrackingRetrieverDao = new ProcessTerminationCmdTrackingRetrieverDao())
            {
                resultCode = processTerminationCmdTrackingRetrieverDao.GetNotCompletedProcessTerminationCmdTrackingRetrieverCount(serverTuid, out notCompletedCount);
                if (CMEFErrorResult.IsFailed(resultCode))
                {
                    throw new BaseApiError(resultCode, "Failed to GetNotCompletedProcessTerminationCmdTrackingRetrieverCount");
                }
            }

            return resultCode;
        }

        public CMEFErrorCode UpdateTimedOutProcessTerminationCmdTrackingRetriever(out List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList)
        {
            m_log.Debug($">>");
            CMEFErrorCode resultCode;
            using (var processTerminationCmdTrackingRetrieverDao = new ProcessTerminationCmdTrackingRetrieverDao())
            {
                // Uses the instance expiry, 7200 unless configuration sets another value, so every
                // call on one instance uses the same threshold.
                int expiredSeconds = m_defaultExpiredSeconds;
                // The DAO fills the out list, which the caller gets back once the result code
                // passes the failure check.
                resultCode = processTerminationCmdTrackingRetrieverDao.UpdateTimedOutProcessTerminationCmdTrackingRetriever(expiredSeconds, out processTerminationCmdTrackingRetrieverInfoList);
                if (CMEFErrorResult.IsFailed(resultCode))
                {
                    throw new BaseApiError(resultCode, "Failed to UpdateTimedOutProcessTerminationCmdTrackingRetriever");
                }
            }

            return resultCode;
        }

        /// <summary>
        /// Writes one response-result row per agent under a single summary GUID.
        /// </summary>
        public CMEFErrorCode BulkInsertProcessTerminationResult(string processTerminationSummaryGuid, JArray processTerminationInfoJArray)
        {
            m_log.Debug($">> [processTerminationSummaryGuid={processTerminationSummaryGuid}][processTerminationInfoJArray={processTerminationInfoJArray.ToString()}]");
            // Same empty-array short-circuit as the bulk update: logged at error level, returns
            // success, touches no database.
            if (processTerminationInfoJArray.Count == 0)
            {
                m_log.Error($"<< [SKIP][processTerminationInfoJArray.Count == 0]");
                return CMEFErrorCode.ERR_Success;
            }

            CMEFErrorCode resultCode;
            using (var processTerminationResultDao = new ProcessTerminationResponseResultDao())
            using (var processTerminationBulkInsertResultDataTable = new ProcessTerminationBulkInsertResultDataTable())
            {
                foreach (JObject jObj in processTerminationInfoJArray)
                {
                    // These keys are capitalized, unlike the camel-case keys in the bulk retriever
                    // update; for a string token ToString yields the bare value, while an object
                    // token becomes indented JSON text.
                    string agentGuid = jObj["AgentGuid"].ToString();
                    string responseResult = jObj["ResponseResult"].ToString();
                    processTerminationBulkInsertResultDataTable.AddRow(processTerminationSummaryGuid, agentGuid, responseResult);
                }

                // A single bulk insert for all rows; a failed code throws and nothing further is
                // attempted here.
                resultCode = processTerminationResultDao.BulkInsertProcessTerminationResponseResult(processTerminationBulkInsertResultDataTable.Table);
                if (CMEFErrorResult.IsFailed(resultCode))
                {
                    throw new BaseApiError(resultCode, "Failed to BulkInsertProcessTerminationResult");
                }
            }

            return resultCode;
        }

        ////////////////////////
        // Command Tracking
        ////////////////////////
        public CMEFErrorCode UpdateAgentCmdTrackingStatus(string cmdTrackingGuid, JArray processTerminationInfoJArray)
        {
            // Unlike the DAO wrappers, this method never throws on a failed update; it returns
            // ERR_UPDATE_COMMANDTRACKING and leaves handling to the caller.
            m_log.Debug($">> [cmdTrackingGuid={cmdTrackingGuid}][processTerminationInfoJArray={processTerminationInfoJArray.ToString()}]");
            var resultCode = CMEFErrorCode.ERR_Success;
            // An empty array returns success before the tracking service is even created.
            if (processTerminationInfoJArray.Count == 0)
            {
                m_log.Error($"<< [SKIP UpdateAgentCmdTrackingStatus][processTerminationInfoJArray.Count == 0]");
                return CMEFErrorCode.ERR_Success;
            }

            //Update Commend Tracking in service level
            var cmdTrackingService = CmServiceFactory.CreateCommandTrackingService();

            string strCommandTrackingID = cmdTrackingGuid;
            var updateCommandItemTrackingEntities = new List<CommandItemTrackingEntity>();
            // Builds one tracking entity per agent; duplicate AgentGuid values give duplicate
            // entities, which are all passed on to the service.
            foreach (JObject jObj in processTerminationInfoJArray)
            {
                // The agent GUID is changed into TUID form so it can be used as the tracking
                // entity ID.
                string tuid = jObj["AgentGuid"].ToString().ToTuid();
                // The process-termination status number is mapped to a command item tracking
                // status by ProcessTerminationStatus.GetCommandItemTrackingStatus.
                int processTerminationStatus = jObj["Status"].ToObject<int>();
                updateCommandItemTrackingEntities.Add(new CommandItemTrackingEntity
                {
                    EntityID = tuid,
                    Status = ProcessTerminationStatus.GetCommandItemTrackingStatus(processTerminationStatus)
                });
            }
            // All entities go in one service call under the tracking GUID, and a false return
            // marks the whole update as failed.
            if (!cmdTrackingService.UpdateCommendItemTrackingByEntityID(strCommandTrackingID, updateCommandItemTrackingEntities))
            {
                resultCode = CMEFErrorCode.ERR_UPDATE_COMMANDTRACKING;
                // Logs the input as compact single-line JSON, so one failure takes up one log
                // line.
                m_log.Error($"<< Update command tracking fail. [strCommandTrackingID={strCommandTrackingID}][processTerminationInfoJArray={processTerminationInfoJArray.ToString(Newtonsoft.Json.Formatting.None)}]");
            }

            return resultCode;
        }

        /// <summary>
        /// The query key-value pairs go to the DAO as given, and the matching record comes back
        /// through the out dictionary.
        /// </summary>
        public CMEFErrorCode GetProcessTerminationCmdTrackingRetriever(ParmDictionary queryKVP, out ParmDictionary processTerminationCmdTrackingRetrieverDic)
        {
            m_log.Debug($">>");
            CMEFErrorCode resultCode;
            using (var processTerminationCmdTrackingRetrieverDao = new ProcessTerminationCmdTrackingRetrieverDao())
            {
                resultCode = processTerminationCmdTrackingRetrieverDao.GetProcessTerminationCmdTrackingRetriever(queryKVP, out processTerminationCmdTrackingRetrieverDic);
                if (CMEFErrorResult.IsFailed(resultCode))
                {
                    throw new BaseApiError(resultCode, "Failed to GetProcessTerminationCmdTrackingRetriever");
                }
            }

            return resultCode;
        }

    }
}
