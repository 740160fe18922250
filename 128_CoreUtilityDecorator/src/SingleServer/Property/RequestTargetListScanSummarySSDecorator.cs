/*
 * Narrows single-server request payloads that are keyed per server down to the part for the server
 * being called. The abstract base handles a payload property holding an object that maps server
 * TUID to value. Its Decorate replaces the property with the value under ServerGuid, or with an
 * empty array plus IsValidRequest=false when that value is null or empty, and passes other shapes
 * through. Two subclasses only name the property: deleteScanInfo and scanSummaryStatusInfo. The
 * agentGuid decorator narrows objects the same way; for arrays, it fills an empty list from the
 * endpoints the caller may access, or from all of the server's endpoints when listed URLs send
 * isRbac=false.
 */
using Core.Common.CommonDefinition.Entity;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Decorator.Interface;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.Decorator.SingleServer.Property
{
    /// <summary>
    /// Subclasses supply the payload property name through GetRequestPayloadPath. Decorate reads
    /// that property from Payload on each call, so the name is the only thing that differs between
    /// them.
    /// </summary>
    public abstract class ARequestTargetListScanSummarySSDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private string m_path;

        protected ARequestTargetListScanSummarySSDecorator()
        {

        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            var method = GetType().Name;
            m_log.Debug($">> [m_path]={m_path}");

            var result = new ParmDictionary();
            var serverTuid = parms.GetString("ServerGuid");
            var request = parms.GetJObject("Request");

            m_log.Debug($">> BEFORE Decoration={request.ToString(Newtonsoft.Json.Formatting.None)}");

            // Assumes Payload and the named property exist. For example, with
            // Payload.deleteScanInfo {"S1":[...],"S2":[...]} and ServerGuid S1, the property
            // becomes S1's array. The TUID is used as given, without upper-casing, so key case
            // must match.
            var requestPayloadProp = request["Payload"][GetRequestPayloadPath()];

            // Anything other than an object, such as an array already narrowed for one server, is
            // returned unchanged with no validity flag.
            if (requestPayloadProp.Type == JTokenType.Object)
            {
                if (!m_helper.IsJTokenNullOrEmpty(requestPayloadProp[serverTuid]))
                {
                    var target = requestPayloadProp[serverTuid];

                    request["Payload"][GetRequestPayloadPath()] = target;

                    result.SetJObject("Request", request);

                    m_log.Debug($">> AFTER Decoration={request.ToString(Newtonsoft.Json.Formatting.None)}");

                    return result;
                }
                else
                {
                    // An absent or empty entry for this server still leaves a well-formed empty
                    // array in the payload, while the flag tells the caller not to send it.
                    var target = new JArray();

                    result.SetBool("IsValidRequest", false);

                    request["Payload"][GetRequestPayloadPath()] = target;

                    result.SetJObject("Request", request);

                    m_log.Debug($">> AFTER Decoration={request.ToString(Newtonsoft.Json.Formatting.None)}");

                    return result;
                }                
            }
            else
            {
                result.SetJObject("Request", request);
                return result;
            }            
        }

        /// <summary>
        /// Returns the Payload property name, without the Payload prefix, that Decorate narrows.
        /// </summary>
        protected abstract string GetRequestPayloadPath();
    }
        
    public class TsPayloadVvVdeleteScanInfoSSDecorator : ARequestTargetListScanSummarySSDecorator
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private BaseDecorator m_base;
        private string m_path;

        public TsPayloadVvVdeleteScanInfoSSDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;


            // Builds a path string from this class's name using the helper with the base
            // decorator's prefix and postfix, then replaces PropertySep separators with
            // DefaultJsonSep and drops empty segments.
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, this.GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        protected override string GetRequestPayloadPath()
        {
            return "deleteScanInfo";
        }
    }

    public class TsPayloadVvVscanSummaryStatusInfoSSDecorator : ARequestTargetListScanSummarySSDecorator
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private BaseDecorator m_base;
        private string m_path;

        public TsPayloadVvVscanSummaryStatusInfoSSDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;


            // Same name-derived path as the other subclass, here built from this type's name.
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, this.GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));
        }

        protected override string GetRequestPayloadPath()
        {
            return "scanSummaryStatusInfo";
        }
    }
    
    public class TsPayloadVvVagentGuidSSDecorator : IConcretedDecorator
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        private readonly DecoratorHelper m_helper = new DecoratorHelper();
        private readonly Utility.CommandUtil.Util.AgentUtil m_agentUtil = new Utility.CommandUtil.Util.AgentUtil();
        private readonly Common.CommonDefinition.CmService.IEndpointService m_endpointService =
                Common.CommonDefinition.CmService.CmServiceFactory.CreateEndpointService();

        private BaseDecorator m_base;
        private string m_path;
        /// <summary>
        /// URLs compared against the URL parameter by exact, case-sensitive match. Only for these
        /// can Payload.isRbac=false bypass the accessible-endpoint list.
        /// </summary>
        private List<string> m_configToggleRbacApiList;

        /// <summary>
        /// Per-call state set at the start of Decorate and read by the two handlers, so the
        /// handlers must only run after Decorate has filled these fields in.
        /// </summary>
        private JObject m_requestJson;
        private JToken m_agentGuidToken;
        private string m_url;
        private string m_serverTuid;
        private TMCM_UserInfo userInfo;

        public TsPayloadVvVagentGuidSSDecorator(BaseDecorator baseDecorator)
        {
            m_base = baseDecorator;
            m_path = string.Join(m_base.DefaultJsonSep, m_helper.GetDecoratedPropertyString(m_base.DeractorPrefix, m_base.DeractorPostfix, this.GetType().Name).Split(new string[] { m_base.PropertySep }, StringSplitOptions.RemoveEmptyEntries));

            m_configToggleRbacApiList = new List<string>()
            {
                "V1/Task/ShowMetadataAgentGuidList",
                "V1/Task/ShowMetadataAgentCountList",
            };
        }

        public ParmDictionary Decorate(ParmDictionary parms)
        {
            m_log.Debug($">> [m_path]={m_path}");
            
            var result = new ParmDictionary();

            userInfo = parms.GetTMCM_UserInfo("UserInfo");
            m_requestJson = parms.GetJObject("Request");
            m_url = parms.GetString("URL");
            m_serverTuid = parms.GetString("ServerGuid");

            // Assumes Payload.agentGuid is present. A string value is taken as a single agent
            // already chosen and is returned as is, before any logging or lookup.
            m_agentGuidToken = m_requestJson["Payload"]["agentGuid"];

            if (m_agentGuidToken.Type == JTokenType.String)
            {
                result.SetJObject("Request", m_requestJson);
                return result;
                
            }

            m_log.Debug($">> BEFORE Decoration={m_requestJson.ToString(Newtonsoft.Json.Formatting.None)}");

            MyDictionary<string, List<EndpointEntity>> myEndpointEntityListDict;
            // Without the accessible-agent map, the request is returned unmodified and no validity
            // check is made.
            if (parms.ContainsKey("ServersAccessibleAgentInfo"))
            {
                myEndpointEntityListDict = parms.GetTMCMEndpointEntityListDictionary("ServersAccessibleAgentInfo");
            }
            else
            {
                return result.SetJObject("Request", m_requestJson);
            }
            

            List<EndpointEntity> rbacEndpointEntityList;
            // Unlike the other paths, an unknown server is an error here and is thrown as
            // ServerTuidNotFound. The lookup is exact, so key case must match ServerGuid.
            if (!myEndpointEntityListDict.TryGetValue(m_serverTuid, out rbacEndpointEntityList))
            {
                throw new Common.CommonDefinition.Error.BaseApiError(Common.CommonDefinition.Error.CMEFErrorCode.ServerTuidNotFound, $"Invalid server TUID ({m_serverTuid}).");
            }

            if (m_agentGuidToken.Type == JTokenType.Array)
            {
                if (!HandleAgentGuidArray(rbacEndpointEntityList))
                {
                    result.SetBool("IsValidRequest", false);
                }
            }
            else if (m_agentGuidToken.Type == JTokenType.Object)
            {
                if(!HandleAgentGuidObject())
                {
                    result.SetBool("IsValidRequest", false);
                }
            }
            else
            {
                result.SetBool("IsValidRequest", false);
            }

            m_log.Debug($">> AFTER Decoration={m_requestJson.ToString(Newtonsoft.Json.Formatting.None)}");

            result.SetJObject("Request", m_requestJson);
            return result;
        }            

        /// <summary>
        /// Returns false only when the accessible-endpoint path is reached and the caller may
        /// access no endpoint on this server, after clearing agentGuid. In every other case, a
        /// non-empty caller list is kept unchanged.
        /// </summary>
        private bool HandleAgentGuidArray(List<EndpointEntity> rbacEndpointEntityList)
        {
            JToken configToggleRbacToken;
            // If the URL is not listed or Payload.isRbac is absent, only the accessible-endpoint
            // path below applies.
            if (m_configToggleRbacApiList.Contains(m_url) && m_helper.GetJsonToken("Payload.isRbac", m_requestJson, out configToggleRbacToken))
            {
                bool isRbacEnable = (bool)configToggleRbacToken.ToObject(typeof(bool));
                m_log.Debug($"Check isRbac Flag - [isRbac]={isRbacEnable}");

                // When isRbac is false, the accessible list is not consulted and the method
                // reports success even if the server has no endpoints. When isRbac is true,
                // control falls through to the path below.
                if (!isRbacEnable)
                {
                    m_log.Debug($"Retrieve all endpoints by server without RBAC - ");
                    if (m_agentGuidToken.Count() == 0)
                    {
                        // Lists every endpoint of the server through the endpoint service, passing
                        // the user info, rather than only the accessible ones.
                        var endpointList = m_endpointService.GetEndpointsByGuid(m_serverTuid, userInfo);
                        var agentList = endpointList.Select(agent => m_agentUtil.ConvertTuidToGuid(agent.Guid)).ToList();
                        m_requestJson["Payload"]["agentGuid"] = JArray.FromObject(agentList);
                    }

                    return true;

                }
            }

            if (rbacEndpointEntityList.Count > 0)
            {
                // An empty array stands for all accessible agents; for example, two accessible
                // endpoints turn [] into their two converted GUIDs.
                if (m_agentGuidToken.Count() == 0)
                {
                    var rbacAgentGuidList = rbacEndpointEntityList.Select(agent => m_agentUtil.ConvertTuidToGuid(agent.Guid)).ToList();
                    m_requestJson["Payload"]["agentGuid"] = JArray.FromObject(rbacAgentGuidList);
                }
            }
            else
            {
                m_requestJson["Payload"]["agentGuid"] = new JArray();

                return false;
            }

            return true;
        }

        /// <summary>
        /// For example, agentGuid {"S1":["a","b"]} with ServerGuid S1 becomes ["a","b"]. A missing
        /// or empty entry for the server leaves an empty array and returns false.
        /// </summary>
        private bool HandleAgentGuidObject()
        {
            if (!m_helper.IsJTokenNullOrEmpty(m_agentGuidToken[m_serverTuid]))
            {
                var agentGuidList = JArray.FromObject(m_agentGuidToken[m_serverTuid]);
                m_requestJson["Payload"]["agentGuid"] = agentGuidList;

                return true;
                

            }
            else
            {
                var agentGuidList = new JArray();
                m_requestJson["Payload"]["agentGuid"] = agentGuidList;

                return false;                
            }

        }
    }
}
