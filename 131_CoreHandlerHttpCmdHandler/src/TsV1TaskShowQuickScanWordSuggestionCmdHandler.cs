/*
 * Reads the maximum keyword count from the request payload and adds it to the parameter
 * dictionary. The quick scan word suggestion director then builds the result. Only keywordMaxCount
 * is taken from the deserialized request; the request JSON itself stays in the dictionary for the
 * director.
 */
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Log;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;

using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Handler.HandlerDefinition.Request.Payload;
using V1TaskShowQuickScanWordSuggestionPayloadRequestJson = Core.Handler.HandlerDefinition.Request.Payload.V1TaskShowQuickScanWordSuggestionPayloadRequestJson;

namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskShowQuickScanWordSuggestionCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly IHttpCommandDirector director = new Core.Handler.HttpCmdDirector.TsShowQuickScanWordSuggestionCmdDirector();
        
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            V1TaskShowQuickScanWordSuggestionPayloadRequestJson reqParam = JsonConvert.DeserializeObject<V1TaskShowQuickScanWordSuggestionPayloadRequestJson>(parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST).ToString());            
            // SetInt's return value is handed straight to the director, so the count travels with
            // the original request parameters.
            return director.Process(parms.SetInt(ConstItem.PARM_KEY_MAX_KEYWORD_COUNT, reqParam.Payload.keywordMaxCount));
        }
    }

 }
