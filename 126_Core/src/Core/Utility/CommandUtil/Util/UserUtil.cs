/*
 * Finds, through the endpoint service, which endpoints the user given at construction can reach on
 * each server. GetAccessibleAgentInfo queries one server at a time and maps each server GUID to
 * its endpoint list, and GetAccessibleAgentTuidList flattens that map into endpoint GUIDs.
 * GetAccessibleWinServerTuid2MacServerEntityList filters servers by product ID, fetches endpoints
 * for each one and files them under a partner server GUID taken from the server utility's mapping.
 * The remaining methods map or filter server entity lists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.CmService;
using Core.Utility.CommandUtil.Util.Interface;


namespace Core.Utility.CommandUtil.Util
{
    public class UserUtil : IUserUtil
    {

        #region Fields
        /// <summary>
        /// User identity passed with every endpoint query in this class.
        /// </summary>
        private TMCM_UserInfo m_userInfo;
        private readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private readonly IServerUtil m_serverUtil = CommandUtilFactory.CreateServerUtil();
        private readonly IEndpointService endpointService = CmServiceFactory.CreateEndpointService();
        #endregion

        #region Constructor

        public UserUtil(TMCM_UserInfo userInfo)
        {
            m_userInfo = userInfo;
        }

        #endregion


        #region IUserUtil Members
        public MyDictionary<string, List<EndpointEntity>> GetAccessibleAgentInfo(string[] serverTuidList)
        {


            // A null array throws NullReferenceException here, before any query runs.
            m_log.Debug(string.Format(">> serverTuidList.Length={0}", serverTuidList.Length));
            MyDictionary<string, List<EndpointEntity>> server2AgentInfoDic = new MyDictionary<string, List<EndpointEntity>>();
            foreach (string serverTuid in serverTuidList)
            {
                m_log.Debug(string.Format(">> serverTuid={0}, m_userInfo={1}", serverTuid, m_userInfo));
                // One service call per server GUID, so the cost grows with the array length.
                List<EndpointEntity> agentInfoList = endpointService.GetEndpointsByGuid(serverTuid, m_userInfo);
                // Each server GUID in the input becomes a key whose value is that server's
                // endpoint list as returned.
                server2AgentInfoDic.Add(serverTuid, agentInfoList);
            }

            return server2AgentInfoDic;

        }

        public List<string> GetAccessibleAgentTuidList(string[] serverIdList)
        {
            MyDictionary<string, List<EndpointEntity>> server2AgentInfoDic = GetAccessibleAgentInfo(serverIdList);

            List<string> tuidList = new List<string>();
            // Example: server A with endpoints e1 and e2 and server B with e3 yield e1, e2, e3 in
            // the order the dictionary enumerates. An endpoint returned for two servers appears
            // twice.
            foreach (KeyValuePair<string, List<EndpointEntity>> pair in server2AgentInfoDic)
            {
                foreach (EndpointEntity value in pair.Value)
                {
                    tuidList.Add(value.Guid);

                }
            }


            return tuidList;
        }

        public List<String> GetServerTuidListByTMCMServerEntityList(List<TMCMServerEntity> serverEntityList)
        {
            List<string> serverTuidList = new List<string>();
            int index = 0;
            // Copies each ServerID in list order; an empty list gives an empty result.
            foreach (TMCMServerEntity serverEntity in serverEntityList)
            {
                serverTuidList.Add(serverEntity.ServerID);
                index++;
            }
            return serverTuidList;
        }

        public MyDictionary<string, List<EndpointEntity>> GetAccessibleWinServerTuid2MacServerEntityList(List<TMCMServerEntity> macAndWinServerEntityList)
        {
            m_log.Debug(">>");
            MyDictionary<string, List<EndpointEntity>> accessibleServerTuid2MacServerEntityListDic = new MyDictionary<string, List<EndpointEntity>>();

            // Only entities with ProductID "31001" are processed; the others in the list are
            // ignored.
            List<TMCMServerEntity> macServerEntityList = GetMacServerEntityList(macAndWinServerEntityList);
            m_log.Debug(string.Format("[macServerEntityList={0}]", JsonConvert.SerializeObject(macServerEntityList)));

            MyDictionary<string, string> macSrvTuid2WinSrvTuid = m_serverUtil.GetMacSrvTuid2WinSrvTuidDic();
            m_log.Debug(string.Format("[macSrvTuid2WinSrvTuidDic={0}]", JsonConvert.SerializeObject(macSrvTuid2WinSrvTuid)));



            IEndpointService wsEndpointService = CmServiceFactory.CreateEndpointService();

            foreach (TMCMServerEntity tmcmMacServerEntity in macServerEntityList)
            {
                string macServerTuid = tmcmMacServerEntity.ServerID;

                // Endpoints are fetched before the mapping check, so for a server without a mapped
                // partner the result is dropped.
                List<EndpointEntity> macServerEntityList2 = wsEndpointService.GetEndpointsByGuid(macServerTuid, m_userInfo);

                // A missing key and an empty mapped value both yield an empty string, which the
                // check below skips.
                string winServerTuid = macSrvTuid2WinSrvTuid.ContainsKey(macServerTuid) ? macSrvTuid2WinSrvTuid[macServerTuid] : string.Empty;
                if (!string.IsNullOrEmpty(winServerTuid))
                {
                    // The list is stored under the partner GUID, not under the GUID of the server
                    // it was fetched for.
                    accessibleServerTuid2MacServerEntityListDic.Add(winServerTuid, macServerEntityList2);
                }
            }

            return accessibleServerTuid2MacServerEntityListDic;
        }

        protected List<TMCMServerEntity> GetMacServerEntityList(List<TMCMServerEntity> tmcmMacAndWinServerEntityList)
        {
            List<TMCMServerEntity> macServerEntityList = new List<TMCMServerEntity>();
            foreach (TMCMServerEntity tmcmServerEntity in tmcmMacAndWinServerEntityList)
            {
                // ProductID is compared as an exact string, so a value with spaces or other
                // formatting does not match.
                if (tmcmServerEntity.ProductID == "31001")
                {
                    macServerEntityList.Add(tmcmServerEntity);
                }
            }

            return macServerEntityList;
        }

        protected List<TMCMServerEntity> GetWinServerEntityList(List<TMCMServerEntity> tmcmMacAndWinServerEntityList)
        {
            List<TMCMServerEntity> winServerEntityList = new List<TMCMServerEntity>();
            foreach (TMCMServerEntity tmcmServerEntity in tmcmMacAndWinServerEntityList)
            {
                // Same filter as GetMacServerEntityList, but keeping ProductID "15".
                if (tmcmServerEntity.ProductID == "15")
                {
                    winServerEntityList.Add(tmcmServerEntity);
                }
            }

            return winServerEntityList;
        }
        #endregion
    }
}
