/*
 * Builds a ThreatConnect report URL for a query. The query string and API version come from the
 * request payload, and the ThreatConnect host name comes from system configuration. All three are
 * checked before anything is sent: empty values, and a query string that is not valid Base64, are
 * rejected as invalid input. The host name has the search path appended, and the ThreatConnect
 * message sender turns the inputs into the "ThreatConnectReportUrl" that is returned in the
 * "Response" entry.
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
using System;

using Core.Utility.ServerMsgSender.Interface;
using Core.Utility.ServerMsgSender;
using Core.Common.CommonDefinition.Error;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowThreatConnectReportUrlCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly AServerMsgSender m_sender = new ThreatConnectMsgSender();
        private readonly IScanScheduleUtil scanScheduleUtil = CommandUtilFactory.CreateScanScheduleUtil();
        private readonly IConfigService m_configService = CmServiceFactory.CreateConfigService();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var resultKj = new ParmDictionary();
            string tcFQDN = "";
            string apiVersion = "";
            string queryString = "";


            string reqJson = parms.GetJObject("Request").ToString();
            var pyldReq = JsonConvert.DeserializeObject<V1TaskShowThreatConnectReportUrlPayloadRequestJson>(reqJson);
            queryString = pyldReq.Payload.queryString;
            apiVersion = pyldReq.Payload.apiVersion;

            // The configuration read happens before the input checks, so a failure inside it is
            // raised even for a request whose inputs would be rejected.
            tcFQDN = m_configService.GetSystemConfigurationSetting(AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.SystemConfigurationProperty.ThreatConnectFullyQualifiedDomainName).ToString();


            if (string.IsNullOrEmpty(queryString) || string.IsNullOrEmpty(apiVersion))
            {
                throw new BaseApiError(CMEFErrorCode.InvalidInputParameters, string.Format("UI input parameters could not be empty, queryString={0}, apiVersion={1}", queryString, apiVersion));
            }
            
            if (string.IsNullOrEmpty(tcFQDN) )
            {
                throw new BaseApiError(CMEFErrorCode.InvalidInputParameters, "CMEF could not get threat connect FQDN by TMCM API");
            }

            // Decoding here only validates the input: the decoded text is discarded and the sender
            // receives the original Base64 string. An input such as "abc", whose length is not a
            // multiple of four, fails with a FormatException and is reported as invalid input.
            try
            {
                var bytesBase64 = Convert.FromBase64String(queryString);
                var decodedString = System.Text.Encoding.UTF8.GetString(bytesBase64);
            }
            catch (Exception ex)
            {
                throw new BaseApiError(CMEFErrorCode.InvalidInputParameters, string.Format("Could not decode queryString={0} by Base64.", queryString), ex);
            }

            m_log.Debug(string.Format("<<[queryString][{0}]", queryString));
            m_log.Debug(string.Format("<<[apiVersion][{0}]", apiVersion));
            m_log.Debug(string.Format("<<[tcFQDN][{0}]", tcFQDN));
            // A configured value X is sent as "X/portal/search"; the log lines above show the
            // value before this suffix is added.
            tcFQDN = tcFQDN + "/portal/search";
            // The sender's returned dictionary replaces resultKj, and the URL is read from it
            // under "ThreatConnectReportUrl".
            resultKj = m_sender.Send(resultKj.SetString("queryString", queryString)
                                             .SetString("apiVersion", apiVersion)
                                             .SetString("ThreatConnectFQDN", tcFQDN));
            string resultDataJson = new V1TaskShowThreatConnectReportUrlResultDataResponseJson(resultKj.GetString("ThreatConnectReportUrl")).Serialize2String();
            var respKJ = m_helper.CreateResponse(resultDataJson);
            // The response is added to the sender's dictionary, so the caller receives the
            // sender's entries along with "Response".
            resultKj.SetJObject("Response", respKJ.GetJObject("Response"));

            m_log.Debug(string.Format("<< [result]=[{0}]", string.Join(",", resultKj)));
            return resultKj;
        }

    }
}
