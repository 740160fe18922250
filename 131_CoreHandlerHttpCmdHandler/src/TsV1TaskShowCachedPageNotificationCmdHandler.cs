/*
 * Returns the cached page notifications. An optional page id is read from the request payload and,
 * when non-zero, becomes the only filter passed to the page notification util. The util's result
 * is serialized, wrapped by the helper, and its response object is placed in a new dictionary.
 */
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HandlerDefinition.Response.ResultData;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Handler.HandlerDefinition.Request.Payload;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowCachedPageNotificationCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly IPageNotificationUtil pageNotificationUtil = CommandUtilFactory.CreatePageNotificationUtil();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var result = new ParmDictionary();
            V1TaskShowCachedPageNotificationResultDataPayloadRequestJson reqParam = JsonConvert.DeserializeObject<V1TaskShowCachedPageNotificationResultDataPayloadRequestJson>(parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST).ToString());
            // A missing payload or a null pageId both become 0; e.g. pageId 7 gives 7 and no
            // pageId gives 0.
            int pageId = (reqParam.Payload != null) ? reqParam.Payload.pageId ?? 0 : 0;
            var payloadParams = new ParmDictionary();
            // A zero page id is left out, so the util gets an empty filter dictionary.
            if (pageId != 0)
            {
                payloadParams.SetInt(ConstItem.PARM_KEY_PAGEID, pageId);
            }
            
            string responseContent = new V1TaskShowCachedPageNotificationResultDataResponseJson(pageNotificationUtil.GetPageNotification(payloadParams)).Serialize2String();
            ParmDictionary packedResults = m_helper.CreateResponse(responseContent);
            // result holds only the response JObject taken from the helper's dictionary.
            result.SetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE, packedResults.GetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE));
            m_log.Debug($"<< [result]={string.Join(",",result)}");
            return result;
        }        
    }
}
