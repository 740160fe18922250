/*
 * Changes a failed content-paging response so the client can go on paging from the servers that
 * did not fail. When the response Code is non-zero, Decorate takes the first ErrorServers entry
 * and marks that server's entry in the request's ContentId list as having no more content. It then
 * writes the updated list, the combined hasMore flag and the request's TaskId into the response's
 * Data object. The response is changed in place, and the incoming dictionary is returned as it is.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using static Core.Common.CommonDefinition.Log.LogFactory;
using static CommonDefinition.CommonDefinationFactory;
using CommonDefinition.Interface;

namespace Core.Utility.Decorator.AggregatedResponse.Api
{
    public class TsV1ContentShowContentARDecorator : IConcretedDecorator
    {
        private readonly BaseDecorator m_base;
        private string m_path;

        private readonly ILog m_log = CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private readonly IJsonHelper m_jsonHelper = CreateJsonHelper();

        public TsV1ContentShowContentARDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join
                        (
                            m_base.DefaultJsonSep,
                            m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, GetType().Name)
                                .Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries)
                        );
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path};");

            // 1. Get the request.
            JObject request = parms.GetJObject("Request");

            // 2. Get the response.
            JObject response = parms.GetJObject("Response");

            JToken token;

            // 3. If error, get server GUID from response ErrorServers[0]
            if (m_jsonHelper.GetIntFromJsonObject(response, "Code", 0) != 0)
            {
                // ContentId holds JSON array text of ContentIdEntity items; TaskId is echoed back
                // unchanged. Both become empty strings when absent.
                string contentId = m_jsonHelper.GetStringFromJsonObject(request, "ContentId", string.Empty);
                string taskId = m_jsonHelper.GetStringFromJsonObject(request, "TaskId", string.Empty);
                string serverGuid = string.Empty;

                if (m_helper.GetJsonToken("ErrorServers[0]", response, out token))
                {
                    JObject errorServer = JObject.Parse(token.ToString(Formatting.None));
                    if (m_helper.GetJsonToken("serverGuid", errorServer, out token))
                    {
                        serverGuid = token.ToObject<string>();
                    }
                }

                // If the request has no ContentId list or the failing server's GUID is missing,
                // nothing is changed.
                if (!string.IsNullOrEmpty(contentId) && !string.IsNullOrEmpty(serverGuid))
                {
                    // Deserialize the contentIdList from string into List<ContentIdEntity> object.
                    List<ContentIdEntity> contentIdList = JArray.Parse(contentId).ToObject<List<ContentIdEntity>>();

                    // Parse the contentIdList to check hasMore or not
                    bool hasMore = false;
                    // existServerGuid stays false, so any entry matching the failing server gets
                    // hasMore false.
                    bool existServerGuid = false;
                    foreach (var contentIdEntity in contentIdList)
                    {
                        if (contentIdEntity.serverGuid == serverGuid)
                        {
                            contentIdEntity.hasMore = existServerGuid;
                        }

                        // Overall hasMore is true if any entry, after the update, still has more.
                        // For example, entries A true and B true with B failing give true, while a
                        // list of only B gives false.
                        hasMore = hasMore || contentIdEntity.hasMore;
                    }

                    // If the response has no ‘Data’ element already, OSCE has to
                    // generate a ‘Data’ parameter for appending the result of property after process.
                    if (!m_helper.GetJsonToken("Data", response, out token))
                    {
                        // Adds an empty Data object so the three writes below have a target.
                        response.Add(new JProperty("Data", new JObject()));
                    }

                    // The server which reported the error has no more content.
                    response["Data"]["lastContentId"] = JArray.FromObject(contentIdList).ToString();

                    // Report hasMore result
                    response["Data"]["hasMore"] = hasMore;

                    // Re-fill the taskId into response directly
                    response["Data"]["taskId"] = taskId;
                }
            }
            // Returns the input dictionary; its Response JObject is the same object that was
            // changed above.
            return parms;
        }
    }
}
