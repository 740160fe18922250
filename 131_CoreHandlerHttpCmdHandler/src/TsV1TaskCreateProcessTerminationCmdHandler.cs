/*
 * Prepares a process termination task for its director. The request is deserialized and its filter
 * is taken from the first filter item. The Windows servers named in the payload are resolved with
 * status checking. The servers, a select-all flag, the filter, the metadata agent query GUID and
 * the first-query flag are then written into the parameter dictionary, and the director's result
 * is returned.
 */
using Core.Handler.HandlerDefinition.Request;
using log4net;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Log;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Handler.HttpCmdDirector;
using Core.Common.CommonDefinition.Error;

using Core.Handler.HandlerDefinition.Request.Payload;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;


namespace Core.Handler.HttpCmdHandler
{
    public class TsV1TaskCreateProcessTerminationCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly TsCreateProcessTerminationCmdDirector director = new TsCreateProcessTerminationCmdDirector();
        private readonly IServerUtil serverUtil = CommandUtilFactory.CreateServerUtil();
        
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            JObject request;
            // A filterType of -1 with an empty value means no filter; GetFilterByFirstItem may
            // overwrite both through ref.
            int filterType = -1;
            string filterValue = "";
            request = parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST);

            // The whole request JSON is deserialized, so the payload fields below come from this
            // object rather than from the JObject.
            var requestObj = JsonConvert.DeserializeObject<V1TaskCreateProcessTerminationPayloadRequestJson>(request.ToString());
            requestObj.GetFilterByFirstItem(ref filterType, ref filterValue);
            // The server GUIDs come straight from the payload, and no user info is passed to the
            // lookup.
            var serverList = serverUtil.GetWinServerEntityListWithStatusChecking(requestObj.Payload.serverGuid, parms, true, true, null);


            // Each setter returns the dictionary, so the calls chain. An empty serverGuid list
            // sets select-all to true; e.g. Count 0 gives true and Count 3 gives false. Has-filter
            // is true only when filterType is above zero, so the default -1 and also 0 both mean
            // no filter.
            parms.SetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST, request)
                .SetTMCMServerEntityList(ConstItem.PARM_KEY_SERVERS, serverList)
                .SetBool(ConstItem.PARM_KEY_IS_SELECT_ALL, requestObj.Payload.serverGuid.Count == 0)
                .SetBool(ConstItem.PARM_KEY_HAS_FILTER, (filterType>0))
                .SetInt(ConstItem.PARM_KEY_FILTER_TYPE, filterType)
                .SetString(ConstItem.PARM_KEY_FILTER_VALUE, filterValue)
                .SetString(ConstItem.PARM_KEY_METADATAAGENTQUERYGUID, requestObj.Payload.metadataAgentQueryGuid)
                .SetBool(ConstItem.PARM_KEY_IS_FIRSTQUERY, requestObj.Payload.isFirstQuery)
                ;

            return director.Process(parms);
        }

    }    
}
