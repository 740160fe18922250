/*
 * Forwards a mail sweeping request. The request JSON becomes a query-string dictionary, which is
 * sent through the CAS mail util together with the payload's file drop time. The JSON reply and
 * HTTP status are packed by the helper into the response of a new result dictionary, and the
 * incoming parameters are left unchanged.
 */
using Core.Handler.HandlerDefinition.Request;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Log;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Handler.HandlerDefinition.Response.ResultData;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Handler.HandlerDefinition.Request.Payload;
using System.Net;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowMailSweepingCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly ICasMailUtil casMailUtil = CommandUtilFactory.CreateCasMailUtil();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var result = new ParmDictionary();

            IDictionary<string, string> parmDict;
            V1TaskShowMailSweepingPayloadRequestJson reqObj = JsonConvert.DeserializeObject<V1TaskShowMailSweepingPayloadRequestJson>(parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST).ToString());
            parmDict = reqObj.GetQueryStringDict();
            HttpStatusCode statusCode;
            JObject casResp;
            // fileDropTime is read from Payload apart from the query-string values, so a request
            // without a payload fails here.
            casMailUtil.SendMailSweeping(parmDict, reqObj.Payload.fileDropTime, out statusCode, out casResp);

            // The status code and reply are passed on together, so the packed response is built
            // from both.
            ParmDictionary packedResults = m_helper.GetCasResponse(casResp, statusCode);
            result.SetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE, packedResults.GetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE));
            m_log.Debug($"<< [result]={string.Join(",",result)}");
            return result;
        }        
    }
}
