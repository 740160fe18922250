/*
 * Builds the CM server list for the request's protocol and port with the inherited
 * GetCmServerList. It stores the list under the servers key and lets the default CM director
 * produce the result from the same parameter dictionary.
 */
using System.Collections.Generic;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Log;
using Core.Handler.HttpCmdDirector.Interface;
using Core.Handler.HttpCmdHandler.Interface;
using log4net;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler
{
    public class TsDefaultCmCmdHandler : ABaseCmCmdHandler, ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);

        private readonly IHttpCommandDirector director = new Core.Handler.HttpCmdDirector.TsDefaultCmCmdDirector();

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            List<TMCMServerEntity> serverList;
            string protocol = parms.GetString(ConstItem.V1_HTTP_PARM_KEY_PROTOCOL);
            // GetInt gives a number, which is turned into text for GetCmServerList, e.g. 8080
            // becomes "8080".
            string port = parms.GetInt(ConstItem.V1_HTTP_PARM_KEY_PORT).ToString();
            serverList = GetCmServerList(protocol, port);
            parms.SetTMCMServerEntityList(ConstItem.PARM_KEY_SERVERS, serverList);
            return director.Process(parms);
        }
    }
}
