/*
 * Reports the CAS mail status. The status from the mail util is serialized into response JSON and
 * wrapped by the helper. Its response object becomes the only entry in a new returned dictionary.
 * The request parameters are not read.
 */
namespace Core.Handler.HttpCmdHandler
{
    using Core.Common.CommonDefinition.Paramter;
    using Core.Common.CommonDefinition.Log;
    using Core.Handler.HttpCmdDirector.Interface;
    using Core.Handler.HttpCmdHandler.Interface;
    using Core.Handler.HandlerDefinition.Response.ResultData;
    using log4net;
    using Newtonsoft.Json.Linq;
    using Core.Utility.CommandUtil;
    using Core.Utility.CommandUtil.Util.Interface;

    public class TsV1TaskShowMailStatusCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly ICasMailUtil casMailUtil = CommandUtilFactory.CreateCasMailUtil();
        
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            var result = new ParmDictionary();
            string responseContent = new V1TaskShowMailStatusResultDataResponseJson(casMailUtil.GetCasStatus()).Serialize2String();
            ParmDictionary packedResults = m_helper.CreateResponse(responseContent);
            // Only the response JObject is copied out of the helper's dictionary into result.
            result.SetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE, packedResults.GetJObject(ConstItem.V1_HTTP_PARM_KEY_RESPONSE));
            m_log.Debug($"<< [result]={string.Join(",",result)}");
            return result;
        }        
    }
}
