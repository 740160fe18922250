/*
 * Handles a scan schedule creation request. It reads the server GUIDs from the request payload and
 * resolves them into Windows server entities with status checking. It stores them under the
 * servers key and passes the parameter dictionary, with the request left as it was, to the default
 * CMEF director.
 */
namespace Core.Handler.HttpCmdHandler
{
    using System.Collections.Generic;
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

    public class TsV1TaskCreateScanScheduleCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly IHttpCommandDirector director = new Core.Handler.HttpCmdDirector.TsDefaultCmefCmdDirector();
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();

        private readonly IServerUtil serverUtil = CommandUtilFactory.CreateServerUtil();
        
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            //get server list
            JObject reqObj = parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST);          
            List<string> srvGuidList;
            // srvGuidList is filled from the payload and is the only input the server lookup takes
            // from the request.
            m_helper.ParseServerTuidListFromRequestPayload(reqObj, out srvGuidList);
            List<TMCMServerEntity> serverList = serverUtil.GetWinServerEntityListWithStatusChecking(srvGuidList, parms, true,true,null);
            parms.SetTMCMServerEntityList(ConstItem.PARM_KEY_SERVERS, serverList);
            return director.Process(parms);
        }
    }
}
