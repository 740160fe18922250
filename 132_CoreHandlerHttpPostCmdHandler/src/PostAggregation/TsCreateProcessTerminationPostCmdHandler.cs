/*
 * Runs after a process termination request has been answered. It requires a suspicious object name
 * in the request, and only when the response reports status code 0 does it record the command for
 * later follow-up. It first creates one command tracking record whose items are the requested
 * agents, each marked as terminating and carrying a localized description built from the request's
 * SHA-1 and object name. It then registers a retriever row for each requested server, tied to the
 * new tracking ID and to the response's process termination summary GUID. The response itself is
 * not changed and is stored back under "Response".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using CommandUtil.Ext;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Log;
using Newtonsoft.Json.Linq;
using CommonDefinition.Interface;
using CommonDefinition;
using CommonDefinition.L10n;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsCreateProcessTerminationPostCmdHandler : IPostCmdHandler
    {
        private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        private readonly IProcessTerminationUtil m_processTerminationUtil = CommandUtilFactory.CreateProcessTerminationUtil();
        private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();
        private readonly IResponseUtil m_responseUtil = CommandUtilFactory.CreateResponseUtil();
        private readonly ICommandTrackingService m_commandTrackingService = CmServiceFactory.CreateCommandTrackingService();
        private readonly IJsonHelper m_jsonHelper = CommonDefinationFactory.CreateJsonHelper();
        private readonly IL10nHelper m_l10nHelper = CommonDefinationFactory.CreateL10nHelper();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            var response = parms.GetJObject("Response");
            var request = parms.GetJObject("Request");

            m_log.Debug(string.Format("[Payload BEFORE Handling]={0}", response.ToString(Newtonsoft.Json.Formatting.None)));

            JToken suspiciousObjectNameToken;
            // The object name is required even when the response reports failure, so a request
            // without it fails with BaseApiError before the status is examined.
            if (!m_helper.GetJsonToken("Payload.suspiciousObjectName", request, out suspiciousObjectNameToken))
            {
                m_log.Error(string.Format("<< Cannot get required property {0} in  {1}", "Payload.suspiciousObjectName", request));
                throw new BaseApiError(CMEFErrorCode.ParseHTTPMethodFailed, string.Format("Failed to write audit log, Cannot get required property {0}", "Payload.suspiciousObjectName"));
            }
            var suspiciousObjectName = suspiciousObjectNameToken.ToObject<string>();

            JToken resultToken;
            // Tracking work happens only when this path exists and its value converts to 0. A
            // missing status, or any other code, skips both steps and returns the response as it
            // was.
            if (m_helper.GetJsonToken("Data.content[0].statusCode", response, out resultToken) && resultToken.ToObject<int>() == 0)
            {
                TMCM_UserInfo accessUser = parms.GetTMCM_UserInfo("UserInfo");
                List<string> requestServerTuidList = m_requestUtil.GetRequestServerTuidList(request);
                List<string> requestAgentGuidList = m_requestUtil.GetRequestAgentGuidList(request);

                m_log.Debug(" Step 1 : Add Agent Cmd Tracking if response is success");
                var commandItemEntityList = new List<CommandItemTrackingEntity>();
                var sha1 = GetRequestSha1(request);
                // The description is built once and shared by every item, since it depends only on
                // the request.
                var descriptionL10nDynamicValues = GetCmdTrackingDescriptionL10nDynamicValues(suspiciousObjectName, sha1);
                var descriptionL10nTemplate = m_l10nHelper.GetString("ProcessTerminationDescription", descriptionL10nDynamicValues);
                // One tracking item is added per agent GUID, converted with ToTuid. An empty agent
                // list still produces a tracking record, with no items.
                foreach (string requestAgentGuid in requestAgentGuidList)
                {
                    commandItemEntityList.Add(new CommandItemTrackingEntity
                    {
                        EntityID = requestAgentGuid.ToTuid(),
                        Status = CommandItemTrackingStatus.ProcessTerminationing,
                        ErrorDescription = descriptionL10nTemplate
                    });
                }
                CommandTrackingEntity newCmdTrackingEntity = new CommandTrackingEntity
                {
                    MessageID = 130001,
                    AccessUser = accessUser,
                    Items = commandItemEntityList
                };
                // The returned entity is kept instead of the one sent, because its
                // CommandTrackingID is needed in step 2. That is why step 1 must run first.
                newCmdTrackingEntity = m_commandTrackingService.AddCommandTracking(newCmdTrackingEntity);

                m_log.Debug(" Step 2 : Add row to OSCE_iES.tb_ProcessTerminationCmdTrackingRetriever for schedulely retrieve agents' process termination results from remote iES");
                var responseProcessTerminationSummaryGuid = m_responseUtil.GetResponseProcessTerminationSummaryGuid(response);
                var cmdTrackingGuid = newCmdTrackingEntity.CommandTrackingID;
                // Each server gets its own retriever row, and all rows share the same tracking ID,
                // summary GUID and object name. The out result of each call is not inspected.
                foreach (string requestServerTuid in requestServerTuidList)
                {
                    ParmDictionary result;
                    m_processTerminationUtil.CreateProcessTerminationCmdTrackingRetriever(accessUser, requestServerTuid, cmdTrackingGuid, responseProcessTerminationSummaryGuid, suspiciousObjectName, out result);
                }
            }

            m_log.Debug(string.Format(" [Payload AFTER Handling]={0};", response.ToString(Newtonsoft.Json.Formatting.None)));
            parms.SetJObject("Response", response);

            return parms;
        }

        /// <summary>
        /// Builds the two values for the localized description: the SHA-1 first, then the object
        /// name. The name is replaced by "-" when it equals the SHA-1. For example, name "abc.exe"
        /// and SHA-1 "X" give {"X", "abc.exe"}, while name "X" gives {"X", "-"}.
        /// </summary>
        protected string[] GetCmdTrackingDescriptionL10nDynamicValues(string suspiciousObjectName, string sha1)
        {
            var descriptionL10nDynamicValues = new string[0];
            if (suspiciousObjectName == sha1)
            {
                descriptionL10nDynamicValues = new string[] { sha1, "-" };
            }
            else
            {
                descriptionL10nDynamicValues = new string[] { sha1, suspiciousObjectName };
            }
            return descriptionL10nDynamicValues;
        }

        /// <summary>
        /// Returns the value of the first entry in Payload.terminationInfoList only when that
        /// entry's name converts to the integer 101. A missing or empty list, or any other name,
        /// yields an empty string, and later entries are never examined.
        /// </summary>
        protected string GetRequestSha1(JObject request)
        {
            var sha1 = string.Empty;
            var terminationInfoListJsonObject = m_jsonHelper.GetJArrayFromJsonObject(request, "Payload.terminationInfoList", new JArray());
            if (terminationInfoListJsonObject.Count > 0 && terminationInfoListJsonObject[0]["name"].ToObject<int>() == 101)
            {
                sha1 = terminationInfoListJsonObject[0]["value"].ToString();
            }
            return sha1;
        }
    }
}
