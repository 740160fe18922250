/*
 * Declares the target-list operations: read every keyed item from a request, optionally limited to
 * chosen servers, and derive the failed set from the response's error servers. The success set is
 * the difference. Both sets can be written into the response, and the success set can be turned
 * into scan-summary IDs.
 */
using CommonDefinition.Interface;
using Core.Common.CommonDefinition.Paramter;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using CommonDefinition = Core.Common.CommonDefinition;
using CommonDefinitionLog = Core.Common.CommonDefinition.Log;
using HttpPostCmdHandlerAggregationCmdHandlerInterface = Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler.Interface;
using log4net;

namespace Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler.Interface
{
    public interface IRequestTargetListScanSummary
    {
        Dictionary<string, JObject> GetRequestAllTargetList(JObject request, List<string> serverTuidContainsFilter = null);

        Dictionary<string, JObject> GetRequestAllFailedTargetList(JObject request, JObject response);

        Dictionary<string, JObject> GetRequestAllSuccessTargetList(Dictionary<string, JObject> AllTargetList, Dictionary<string, JObject> AllFailedTargetList);

        JObject GetResponseWithSuccessAndFailedList(JObject request, JObject response, out Dictionary<string, JObject> AllSuccessTargetList);

        List<long> GetScanSummaryIdList(Dictionary<string, JObject> AllSuccessTargetList);
    }
}
