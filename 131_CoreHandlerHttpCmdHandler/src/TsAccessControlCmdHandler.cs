/*
 * Prepares an access-control request for its director. It reads the caller and the JSON request
 * from the parameter dictionary and extracts the server TUID list from the payload. Those TUIDs
 * are resolved to Windows server entities with status checking and stored under "Servers". The
 * same dictionary then goes to TsAccessControlCmdDirector, whose result is returned unchanged.
 */
using System.Collections.Generic;

using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Log;

using log4net;

using Newtonsoft.Json.Linq;

using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Handler.HttpCmdDirector;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsAccessControlCmdHandler : ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly HttpCmdHandlerHelper m_helper = new HttpCmdHandlerHelper();
        private readonly IHttpCommandDirector director = new TsAccessControlCmdDirector();
        private readonly IServerUtil serverUtil = CommandUtilFactory.CreateServerUtil();

        /// <summary>
        /// Set at the start of each Process call from the "UserInfo" entry and passed on to the
        /// server lookup.
        /// </summary>
        private TMCM_UserInfo m_userInfo;

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");

            List<TMCMServerEntity> servers = new List<TMCMServerEntity>();

            // Get the input information from the parms
            m_userInfo = parms.GetTMCM_UserInfo("UserInfo");

            JObject request = parms.GetJObject("Request");

            List<string> serverTuidList;

            m_helper.ParseServerTuidListFromRequestPayload(request, out serverTuidList);

            // The returned list replaces the empty one created above; the two true flags and the
            // user info control how the lookup checks server status.
            servers = serverUtil.GetWinServerEntityListWithStatusChecking(serverTuidList, parms, true, true, m_userInfo);

            // Set the server enties back
            parms.SetTMCMServerEntityList("Servers", servers);

            // The director reads "Servers" from parms, so the SetTMCMServerEntityList call must
            // run before this.
            return director.Process(parms);
        }

    }
}
