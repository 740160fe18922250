/*
 * Adds paging details to the nested content object of a response, for the request URLs listed in a
 * lookup table. It reads Response, URL, Limit, Offset and TotalCount from the parameter
 * dictionary. It uses the upper-cased URL to find the path to the content node and attaches a
 * pagination object there. The changed response is then stored back under Response.
 */
using Core.Utility.CommandUtil.Util;
using Core.Common.CommonDefinition.Paramter;
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using Core.Common.CommonDefinition.Log;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsPaginationInfoPostCmdHandler : Interface.IPostCmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        PostCmdHandlerHelper m_helper = new PostCmdHandlerHelper();
        private AuditingUtil m_auditingUtil = new AuditingUtil();

        /// <summary>
        /// Keys are upper-case because the URL is upper-cased before lookup. A URL that is not a
        /// key makes the Dictionary indexer below throw KeyNotFoundException.
        /// </summary>
        Dictionary<string, string> m_url2PropertyPathDic = new Dictionary<string, string>()
        {
            {"V1/TASK/SHOWSCANLISTBYSCANSUMMARYGUID", "Data.content[0].content"},
            {"V1/TASK/SHOWSCANLISTBYAGENTGUIDLIST", "Data.content[0].content"},
            {"V1/TASK/SHOWPROCESSTERMINATIONAGENTGUIDLIST", "Data.content[0].content"},
        };

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">>"));
            JObject response = parms.GetJObject("Response");
            string URL = parms.GetString("URL").ToUpper();
            int limit = parms.GetInt("Limit");
            int offset = parms.GetInt("Offset");
            int totalCount = parms.GetInt("TotalCount");
            m_log.Debug(string.Format(" [Payload BEFORE Handling]={0}", response.ToString(formatting: Newtonsoft.Json.Formatting.None)));

            #region Convert payload property 'content' to new payload contains 'content' and 'pagination'
            JToken contentObj;
            // If the path is not found in the response, the payload goes back unchanged.
            if (m_helper.GetJsonToken(m_url2PropertyPathDic[URL], response, out contentObj))
            {
                // The node must be a JObject for this cast. It is edited in place, so the change
                // is visible through response. For example, offset 20, limit 10 and total 53 add
                // "pagination":{"offset":20,"limit":10,"total":53}.
                JObject content = (JObject)contentObj;
                JObject paginationInfo = new JObject();
                paginationInfo["offset"] = offset;
                paginationInfo["limit"] = limit;
                paginationInfo["total"] = totalCount;
                content["pagination"] = paginationInfo;
            }
            #endregion

            m_log.Debug(string.Format(" [[Payload AFTER Handling]={0}", response.ToString(formatting: Newtonsoft.Json.Formatting.None)));
            parms.SetJObject("Response", response);
            return parms;
        }
    }
}
