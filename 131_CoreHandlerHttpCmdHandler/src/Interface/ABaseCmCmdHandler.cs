/*
 * Base class for command handlers that need the CM server as a target. On construction it gets a
 * TMCM server service from the factory. GetCmServerList asks that service for the TMCM info and
 * builds a one-element list that describes the CM server by its web host name, with the protocol
 * and port the caller supplies.
 */
using Core.Common.CommonDefinition.CmService;
using Core.Common.CommonDefinition.Log;
using log4net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Handler.HttpCmdHandler.Interface
{
    public class ABaseCmCmdHandler
    {
        readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        protected readonly ITMCMServerService m_tmcmServerService = CmServiceFactory.CreateTMCMServerService();

        protected List<TMCMServerEntity> GetCmServerList(string protocol, string port)
        {
            m_log.Debug($">>");

            List<TMCMServerEntity> serverEntities = new List<TMCMServerEntity>();
            var tmcmInfo = m_tmcmServerService.GetTMCMInfo();
            // The ID, display names and SSO cookie are fixed values; only Host comes from the
            // service, so every call yields an entity differing only in host, protocol and port.
            TMCMServerEntity serverEntity = new TMCMServerEntity
            {
                Host = tmcmInfo.Web.HostName,
                Protocol = protocol,
                Port = port,
                ServerID = "000000000000-00000000-0000-0000-0001",
                DisplayName = "CM server",
                ServerName = "CM server",
                SSO = new TMCMSingleSignOnInfo
                {
                    SSOCookie = JObject.Parse("{ 'session': 'cm' }")
                }
            };

            serverEntities.Add(serverEntity);

            m_log.Debug($"<<");

            return serverEntities;
        }

    }
}
