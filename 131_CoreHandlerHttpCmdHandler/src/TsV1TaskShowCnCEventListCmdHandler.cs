/*
 * Handles a request for a command-and-control event list. It reads the date range and criteria
 * from the request payload. It builds a reporting page URL from the caller's protocol and port
 * plus the host name that the TMCM server service reports, and hands all three values to a CnC
 * event message sender. The sender's returned dictionary becomes the result, and ParseErrorCode
 * turns its "data" object into either an error response or a normal "Response" entry.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.CmService;

using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;

using Core.Handler.HandlerDefinition.Request.Payload;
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
    public class TsV1TaskShowCnCEventListCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly AServerMsgSender m_sender = new CnCEventMsgSender();
        protected readonly ITMCMServerService m_tmcmServerService = CmServiceFactory.CreateTMCMServerService();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var sendKj = new ParmDictionary();

            string reqJson = parms.GetJObject("Request").ToString();
            var pyldReq = JsonConvert.DeserializeObject<V1TaskShowCnCEventListPayloadRequestJson>(reqJson);
            string dataRange = pyldReq.Payload.dataRange;
            string criteria = pyldReq.Payload.criteria;

            string protocol = parms.GetString("Protocol");
            string serverPort = parms.GetInt("Port").ToString();
            var tmcmInfo = m_tmcmServerService.GetTMCMInfo();
            // The host comes from the TMCM info, while the protocol and port come from the
            // incoming parameters; for example, protocol "http" and port 8080 put "http" before
            // "://" and ":8080" after the host name, followed by the fixed reporting path.
            string CnCEventListURL = string.Format("{0}://{1}:{2}/WebApp/reporting.aspx", protocol, tmcmInfo.Web.HostName, serverPort);
            // The returned dictionary replaces sendKj, so the "data" read below and the "Response"
            // added later live in what the sender returned, not in the three inputs set here.
            sendKj = m_sender.Send(sendKj
                .SetString("dataRange", dataRange)
                .SetString("criteria", criteria)
                .SetString("url", CnCEventListURL));

            var responseObj = sendKj.GetJObject("data");
            var resultObj = ParseErrorCode(responseObj);
            sendKj.SetJObject("Response", resultObj.GetJObject("Response"));
            m_log.Debug(string.Format("<< [result]=[{0}]", string.Join(",", sendKj)));
            return sendKj;
        }

        public ParmDictionary ParseErrorCode(JObject data)
        {
            ParmDictionary resultKj;
            // Any "errorcode" property, whatever its value, marks the reply as an external service
            // error; the whole data object is still passed along as the response body in both
            // branches.
            if (data.Property("errorcode")!=null)
            {
                resultKj = m_helper.CreateErrorResponse(data.ToString(), CMEFErrorCode.ExternalServiceError, 1, "");
            }
            else
            { 
                resultKj = m_helper.CreateResponse(data.ToString());
            }
            return resultKj;
        }
    }
}
