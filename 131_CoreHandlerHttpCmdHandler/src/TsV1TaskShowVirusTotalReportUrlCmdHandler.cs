/*
 * Builds a VirusTotal report URL for a query string and an object type taken from the request
 * payload. Both values must be present. They are then sent with a fixed query method to the
 * VirusTotal message sender, and the "VirusTotalReportUrl" it returns is wrapped in the "Response"
 * entry.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.CmService;

using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;

using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Handler.HttpPostCmdHandler.Interface;

using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Core.Utility.ServerMsgSender.Interface;
using Core.Utility.ServerMsgSender;
using Core.Common.CommonDefinition.Error;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowVirusTotalReportUrlCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly AServerMsgSender m_sender = new VirusTotalMsgSender();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var resultKj = new ParmDictionary();
            int virusTotalObjectType = 0;
            string queryString = "";
            // Every request uses query method 2; the payload has no field for it.
            int virusTotalQueryMethod = 2;


            string reqJson = parms.GetJObject("Request").ToString();
            var pyldReq = JsonConvert.DeserializeObject<V1TaskShowVirusTotalReportUrlByQueryStringPayloadRequestJson>(reqJson);
            queryString = pyldReq.Payload.queryString;
            // A missing object type falls back to 0, which the check below treats the same as an
            // absent value.
            virusTotalObjectType = pyldReq.Payload?.queryObjectType ?? 0;
            
            // Either an empty query string or object type 0 rejects the request as invalid input
            // before any sender call, and the error message shows both values.
            if (string.IsNullOrEmpty(queryString) || virusTotalObjectType == 0)
            {
                throw new BaseApiError(CMEFErrorCode.InvalidInputParameters, string.Format("UI input parameters could not be empty, queryString={0}, queryObjectType={1}", queryString, virusTotalObjectType));
            }

            m_log.Debug(string.Format("<<[queryString][{0}]", queryString));
            m_log.Debug(string.Format("<<[queryObjectType][{0}]", virusTotalObjectType));
            // The sender's returned dictionary replaces resultKj, and the URL is read from it
            // under "VirusTotalReportUrl".
            resultKj = m_sender.Send(resultKj.SetString("queryString", queryString)
                                             .SetInt("VirusTotalObjectType", virusTotalObjectType)
                                             .SetInt("VirusTotalQueryMethod", virusTotalQueryMethod));
            string resultDataJson = new V1TaskShowVirusTotalUrlResultDataResponseJson(resultKj.GetString("VirusTotalReportUrl")).Serialize2String();
            var respKJ = m_helper.CreateResponse(resultDataJson);
            resultKj.SetJObject("Response", respKJ.GetJObject("Response"));

            // The logged result includes the sender's entries as well as the "Response" added just
            // above.
            m_log.Debug(string.Format("<< [result]=[{0}]", string.Join(",", resultKj)));
            return resultKj;
        }


    }
}
