/*
 * Looks up servers by the request's protocol and port through the inherited GetCmServerList. It
 * stores that list in the parameter dictionary under the servers key. The same dictionary then
 * goes to the AD list director, and the director's result is returned unchanged.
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
    public class TsADListCmCmdHandler : ABaseCmCmdHandler, ICmdHandler
    {
        private readonly ILog m_log = LogFactory.CreateLogger(LogFactory.Level1.OSCEiES);
        
        private readonly IHttpCommandDirector director = new Core.Handler.HttpCmdDirector.TsADListCmCmdDirector();
        
        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");            
            List<TMCMServerEntity> serverList;
            string protocol = parms.GetString(ConstItem.V1_HTTP_PARM_KEY_PROTOCOL);
            // The port is stored as an int but GetCmServerList takes text, so it is converted
            // here, e.g. 443 becomes "443".
            string port = parms.GetInt(ConstItem.V1_HTTP_PARM_KEY_PORT).ToString();
            serverList = GetCmServerList(protocol, port);            
            parms.SetTMCMServerEntityList(ConstItem.PARM_KEY_SERVERS, serverList);
            return director.Process(parms);
        }
    }
}
