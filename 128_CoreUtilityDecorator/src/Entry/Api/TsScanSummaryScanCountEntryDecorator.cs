/*
 * Builds a new request that carries scan summary GUIDs and a scan status. Decorate collects the
 * ScanSummaryGuid of every entry in the ScanSummary parameter list into an array, and copies
 * Payload.scanStatus from the incoming request as an integer. Both are wrapped, together with the
 * URL, in a fresh Payload/Url object. Nothing else from the incoming request is kept, and a
 * missing scanStatus stops the request with an invalid-input error.
 */
using System;
using System.Linq;
using System.Text;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.Interface;
using log4net;
using log4net.Core;
using Newtonsoft.Json.Linq;
using Core.Common.CommonDefinition.Error;
using Newtonsoft.Json;

namespace Core.Utility.Decorator.Entry.Api
{
    public class TsScanSummaryScanCountEntryDecorator : IConcretedDecorator
    {
        private BaseDecorator m_base;
        private string m_path;
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();

        public TsScanSummaryScanCountEntryDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep,
                   m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix,
                   GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug(string.Format(">> [m_path]={0}", m_path));
            JObject jObjRsp = new JObject();
            ParmDictionary rspParms = new ParmDictionary();
            m_log.Debug(string.Format(">> BEFORE Decoration={0}", jObjRsp.ToString(Newtonsoft.Json.Formatting.None)));

            var jObjReq = parms.GetJObject("Request");
            var url = parms.GetString("URL");
            var scanSummaryParms = parms.GetParmDictionaryList("ScanSummary");        
            JObject jPayload = new JObject();
            JArray scanSummaryGuidArray = new JArray();
            // The array keeps the order of the ScanSummary list; an empty list yields an empty
            // scanSummaryGuid array, not an error.
            foreach (var scanSummaryParm in scanSummaryParms)
            {
                scanSummaryGuidArray.Add(scanSummaryParm.GetString("ScanSummaryGuid"));
            }

            jPayload.Add(new JProperty("scanSummaryGuid", scanSummaryGuidArray));
            JToken jToken;

            // The helper resolves the path Payload.scanStatus against the incoming request; this
            // is the only field the method requires.
            if (m_helper.GetJsonToken("Payload.scanStatus", jObjReq, out jToken))
            {
                jPayload.Add(new JProperty("scanStatus", jToken.ToObject<int>()));                
            }
            else
            {
                var errMsg = "Cannot get scanStatus property from the request payload.";
                throw new BaseApiError(CMEFErrorCode.InvalidInputParameterError, errMsg);
            }

            jObjRsp.Add(new JProperty("Payload", jPayload));
            jObjRsp.Add(new JProperty("Url", url));

            // The rebuilt object takes the place of the request under the Request key of a new
            // dictionary, and no other incoming parms are passed on.
            rspParms.SetJObject("Request", jObjRsp);

            m_log.Debug(string.Format(">> AFTER Decoration={0}", jObjRsp.ToString(Newtonsoft.Json.Formatting.None)));

            return rspParms;
        }
    }
}
