/*
 * Resolves the server GUIDs named in the request payload into Mac and Windows server entities,
 * with status checking for the calling user. It stores them under the servers key and passes the
 * dictionary to the access control director. The user info must be read before the lookup because
 * the lookup is given it.
 */
using System.Collections.Generic;
using log4net;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Log;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsAccessControlWithMacCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        
        private readonly IHttpCommandDirector director = new Core.Handler.HttpCmdDirector.TsAccessControlCmdDirector();

        private readonly IServerUtil serverUtil = CommandUtilFactory.CreateServerUtil();
        
        /// <summary>
        /// Overwritten at the start of each Process call, so it only holds the user of the latest
        /// request.
        /// </summary>
        private TMCM_UserInfo m_userInfo;
        
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_userInfo = parms.GetTMCM_UserInfo(ConstItem.V1_HTTP_PARM_KEY_USER_INFO);
            // get servers by serverGuid list or filter condition
            var reqObj = parms.GetJObject(ConstItem.V1_HTTP_PARM_KEY_REQUEST);
            List<string> serverGuidList1;
            // Fills serverGuidList1 from the request payload, and the server lookup below filters
            // on that list.
            m_helper.ParseServerTuidListFromRequestPayload(reqObj, out serverGuidList1);
            var serverList = serverUtil.GetMacAndWinServerEntityListWithStatusChecking(serverGuidList1, parms, true, true, m_userInfo, true);
            parms.SetTMCMServerEntityList(ConstItem.PARM_KEY_SERVERS, serverList);
            return director.Process(parms);
        }
    }
}
