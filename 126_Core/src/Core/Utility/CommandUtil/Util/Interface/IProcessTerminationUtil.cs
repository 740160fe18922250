/*
 * Declares the data operations for process termination command tracking. They create a retriever
 * record for a server and summary, update it singly or in bulk from a JArray, page and count the
 * records that are not completed, and mark timed-out ones. They also store per-summary results and
 * update agent tracking status. Every method returns a CMEFErrorCode, and several hand data back
 * through out parameters, so callers check the code before using those outputs.
 */
namespace Core.Utility.CommandUtil.Util.Interface
{
    using System.Collections.Generic;
    using Core.Common.CommonDefinition.Auditing;
    using Core.Common.CommonDefinition.Error;
    using Core.Common.CommonDefinition.Paramter;
    using Newtonsoft.Json.Linq;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

    public interface IProcessTerminationUtil
    {
        CMEFErrorCode CreateProcessTerminationCmdTrackingRetriever(TMCM_UserInfo userInfo, string serverTuid, string cmdTrackingGuid, string processTerminationSummaryGuid, string suspiciousObjectName, out ParmDictionary processTerminationCmdTrackingRetrieverInfo);

        /// <summary>
        /// Takes both a retrieve status and a summary status, so one call updates the two for a
        /// single server and summary pair.
        /// </summary>
        CMEFErrorCode UpdateProcessTerminationCmdTrackingRetriever(int retrieveStatus, int processTerminationSummaryStatus, string serverTuid, string processTerminationSummaryGuid);

        CMEFErrorCode BulkUpdateProcessTerminationCmdTrackingRetriever(string serverTuid, JArray processTerminationResultJArray);

        /// <summary>
        /// Offset and limit page through the records that are not completed;
        /// GetNotCompletedProcessTerminationCmdTrackingRetrieverCount gives the total for the same
        /// server.
        /// </summary>
        CMEFErrorCode GetNotCompletedProcessTerminationCmdTrackingRetriever(string serverTuid, int offset, int limit, out List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList);

        CMEFErrorCode GetNotCompletedProcessTerminationCmdTrackingRetrieverCount(string serverTuid, out int notCompletedCount);

        CMEFErrorCode UpdateTimedOutProcessTerminationCmdTrackingRetriever(out List<ParmDictionary> processTerminationCmdTrackingRetrieverInfoList);

        CMEFErrorCode BulkInsertProcessTerminationResult(string processTerminationSummaryGuid, JArray processTerminationInfoJArray);

        CMEFErrorCode UpdateAgentCmdTrackingStatus(string processTerminationSummaryGuid, JArray processTerminationInfoJArray);

        CMEFErrorCode GetProcessTerminationCmdTrackingRetriever(ParmDictionary queryKVP, out ParmDictionary processTerminationCmdTrackingRetrieverDic);
    }
}
