/*
 * Forwards a mail impact assessment request. The request JSON is deserialized and turned into a
 * query-string dictionary, which is sent through the CAS mail util. The util's JSON reply and HTTP
 * status are packed by the helper, and only the resulting response object goes into a new result
 * dictionary. The incoming parameters are not changed.
 */
using Core.Handler.HandlerDefinition.Request;
using log4net;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Log;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Handler.HandlerDefinition.Request.Payload;
using System.Net;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowMailAssessmentCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly ICasMailUtil casMailUtil = CommandUtilFactory.CreateCasMailUtil();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var result = new ParmDictionary();

            V1TaskShowMailAssessmentPayloadRequestJson reqObj = JsonConvert.DeserializeObject<V1TaskShowMailAssessmentPayloadRequestJson>(parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST).ToString());
            // The deserialized request supplies its values to the CAS call only as query-string
            // pairs.
            IDictionary<string, string> parmDict = reqObj.GetQueryStringDict();
            HttpStatusCode statusCode;
            JObject casResp;

            // Both the HTTP status and the JSON reply come back as out values and are passed on
            // together to build the response.
            casMailUtil.SendMailImapctAssessment(parmDict, out statusCode, out casResp);

            ParmDictionary packedResults = m_helper.GetCasResponse(casResp, statusCode);
            result.SetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE, packedResults.GetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE));
            m_log.Debug($"<< [result]={string.Join(",",result)}");
            return result;
        }
    }
}
