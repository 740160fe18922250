/*
 * Post-processes an aggregated page-notification response. It merges the notifications just
 * returned by servers with the ones already stored, then saves the merged set. Process parses
 * current notifications and failed servers out of the Response, loads the stored notifications and
 * hands both to MergeNotification. That method keeps stored entries for anything that errored or
 * did not answer. Notifications are matched by a key built from pageId, category and server GUID.
 * The Response JObject inside parms is changed in place, so Data.hasError reaches the caller.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HttpPostCmdHandler.Aggregation.CmdHandler;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsPageNotificationPostCmdHandler : APostCmdHandler, IPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Get Page Notification utility.
        /// </summary>
        private readonly IPageNotificationUtil pageNotification = CommandUtilFactory.CreatePageNotificationUtil();
        /// <summary>
        /// Main Process.
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [parms]={0}", parms.ToString()));
            var request = parms.GetJObject("Request");
            var response = parms.GetJObject("Response");
            // Target servers come from the request payload. A missing payload or serverGuid yields
            // an empty list, which changes how MergeNotification treats stored servers.
            var serverGuidList = JsonConvert.DeserializeObject<V1TaskShowPageNotificationPayloadRequestJson>(request.ToString()).Payload?.serverGuid ?? new List<string>();
            List<ParmDictionary> currentNotificationList;
            List<string> errorServerList;
            // The boolean result is ignored. When the notification path is missing, both lists
            // stay empty, so only stored entries can survive the merge.
            ParseNotificationListFromResponse(response, out currentNotificationList, out errorServerList);
            ParmDictionary requestParam = new ParmDictionary();
            // Stored notifications are fetched with an empty parameter set.
            List<ParmDictionary> oldPageNotificationList = pageNotification.GetPageNotification(requestParam);
            bool hasError;
            List<ParmDictionary> updatedNotificationList = MergeNotification(currentNotificationList, oldPageNotificationList, errorServerList, serverGuidList, out hasError);
            // If has error, add data.hasError to mark the response.
            if (hasError)
            {   
                // Writes the flag into the same response object held in parms, so the returned
                // parms carries it.
                m_helper.SetValueToJsonToken("Data.hasError", true, response);
            }
            // The merged list is written back in one call after the merge, replacing the stored
            // set through the utility.
            pageNotification.CleanAndBulkUpdatePageNotification(updatedNotificationList);

            m_log.Debug("<<");
            return parms;
        }

        /// <summary>
        /// Path inside the aggregated response where the array of current notifications lives.
        /// </summary>
        public string GetPathResponseNotification()
        {
            return "Data.content[0].content.notification";
        }

        /// <summary>
        /// Top-level response key that lists servers which failed to answer.
        /// </summary>
        public string GetPathResponseErrorServers()
        {
            return "ErrorServers";
        }

        public void AppendHasErrorFieldInJObjectResponse(ref JObject response)
        {
            // Sets Data.hasError to true on the given response, the same flag Process sets inline.
            m_helper.SetValueToJsonToken("Data.hasError", true, response);
        }
        /// <summary>
        /// 目前在api task/page/notification/info只會查登入帳號所在的兩個功能修改成功後的notification
        /// 故於此方法MergeNotification，裡的oldPageNotificationList會一併把其他功能的舊notification查出來merge進notificationList
        /// </summary>
        /// <param name="currentNotificationList"></param>
        /// <param name="oldPageNotificationList"></param>
        /// <param name="errorServerList"></param>
        /// <param name="serverGuidList"></param>
        /// <param name="hasError"></param>
        /// <returns></returns>
        public List<ParmDictionary> MergeNotification(List<ParmDictionary> currentNotificationList, List<ParmDictionary> oldPageNotificationList, List<string> errorServerList, List<string> serverGuidList, out bool hasError)
        {
            // Builds the merged list in three passes, and hasError becomes true when any current
            // notification has a non-success errorCode.
            m_log.Debug(string.Format(">> [errorServerList.Count]={0}, [serverGuidList.Count]={1}", errorServerList.Count, serverGuidList.Count));
            List<ParmDictionary> updatedNotificationList = new List<ParmDictionary>();
            HashSet<string> serverGuidSet = new HashSet<string>();
            // Set Error value as false (initial value).
            hasError = false;

            // Stored entries get a key built like the current ones, with category and serverGuid
            // uppercased. Only the key is normalized, and the stored fields themselves stay
            // unchanged. Every stored server GUID is also collected in uppercase.
            foreach (ParmDictionary notification in oldPageNotificationList)
            {
                int pageId = notification.GetInt("pageId");
                string category = notification.GetString("category").ToUpper();
                string serverGuid = notification.GetString("serverGuid").ToUpper();
                serverGuidSet.Add(serverGuid);
                notification.SetString("key", GenerateHashKey(pageId, category, serverGuid));
            }

            // When the request names specific servers, every server found in stored notifications
            // is treated as an error server. Their stored entries are then kept by the last pass
            // unless a current entry replaces them.
            if (serverGuidList.Count > 0)
            {
                errorServerList = errorServerList.Union(serverGuidSet.ToList()).ToList();
            }
            // Check and separate upper and lower part.
            foreach (ParmDictionary notification in currentNotificationList)
            {
                string key = notification.GetString("key");
                // A failed current notification is dropped in favour of stored entries with the
                // same key, which may be none or several. A successful one is kept and stamped
                // with the local time as "yyyy-MM-dd HH:mm:ss".
                if (notification.GetInt("errorCode") != (int)CMEFErrorCode.Success)
                {
                    hasError = true;
                    // Copy the old block from oldPageNotifyList.
                    foreach (ParmDictionary oldNotification in oldPageNotificationList)
                    {
                        if (oldNotification.GetString("key") == key)
                        {
                            updatedNotificationList.Add(oldNotification);
                        }
                    }
                }
                else
                {
                    notification.SetString("timestamp", DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    updatedNotificationList.Add(notification);
                }
            }

            foreach (ParmDictionary notification in oldPageNotificationList)
            {
                String serverGuid = notification.GetString("serverGuid");
                String key = notification.GetString("key");
                // The key list is rebuilt on every iteration. Entries added earlier in this loop
                // therefore count, and a second stored entry with the same key is not added twice.
                List<String> keyList = updatedNotificationList.ConvertAll<String>(item => item.GetString("key"));
                //已查出來的功能notification沒出現的server 和 no response 的 server都set進notificationList.
                if (errorServerList.Contains(serverGuid) && !keyList.Contains(key))
                {
                    updatedNotificationList.Add(notification);
                }
            }

            return updatedNotificationList;
        }

        public bool ParseNotificationListFromResponse(JObject response, out List<ParmDictionary> currentNotificationList, out List<string> errorServerList)
        {
            // Both out lists are created before any check, so callers get empty lists rather than
            // null on early return.
            currentNotificationList = new List<ParmDictionary>();
            errorServerList = new List<string>();
            List<JObject> notificationObject;

            string pathResponseNotification = GetPathResponseNotification();
            JToken jTokenCurrentPageNotification;
            // Returns false when the notification array is absent, without reading error servers.
            if(!m_helper.GetJsonToken(pathResponseNotification,response,out jTokenCurrentPageNotification)){
                m_log.Info("Cannot find page notification in response payload.");
                return false;
            }
            else
            {
                notificationObject = jTokenCurrentPageNotification.ToObject<List<JObject>>();
            }

            string pathResponseErrorServers = GetPathResponseErrorServers();
            JToken jTokenErrorServers;
            if (m_helper.GetJsonToken(pathResponseErrorServers, response, out jTokenErrorServers))
            {
                // Error server GUIDs are uppercased so they match the uppercase GUIDs used in keys
                // and in MergeNotification.
                foreach (JObject errorServer in jTokenErrorServers.ToObject<List<JObject>>())
                {
                    errorServerList.Add(errorServer["serverGuid"].ToString().ToUpper());
                }
            }

            foreach (JObject notification in notificationObject)
            {
                // pageId and errorCode go through Convert.ToInt32, while serverGuid and category
                // are uppercased and required. A missing message becomes an empty string.
                int pageId = Convert.ToInt32(notification["pageId"]);
                int errorCode = Convert.ToInt32(notification["errorCode"]);
                string serverGuid = notification["serverGuid"].ToString().ToUpper();
                string category = notification["category"].ToString().ToUpper();
                string message = "";
                JToken messageToken;
                if (notification.TryGetValue("message", out messageToken))
                {
                    message = messageToken.ToString();
                }
                ParmDictionary notificationParm = new ParmDictionary();
                // Each parsed notification stores the same key that MergeNotification builds for
                // stored entries. This lets the two lists be matched.
                notificationParm.SetString("key", GenerateHashKey(pageId, category, serverGuid));
                notificationParm.SetInt("pageId", pageId);
                notificationParm.SetString("category", category);
                notificationParm.SetInt("errorCode", errorCode);
                notificationParm.SetString("content", message);
                notificationParm.SetString("serverGuid", serverGuid);
                currentNotificationList.Add(notificationParm);

            }
            return true;
        }
        /// <summary>
        /// Use for identifying each notification while merging notificationList.
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="category"></param>
        /// <param name="serverGuid"></param>
        /// <returns></returns>
        public string GenerateHashKey(int pageId, string category, string serverGuid)
        {
            // Plain concatenation with no separator. For example, pageId 3, category "SCAN" and
            // server "AB12" give "3SCANAB12".
            return pageId.ToString() + category + serverGuid;
        }
    }
}
