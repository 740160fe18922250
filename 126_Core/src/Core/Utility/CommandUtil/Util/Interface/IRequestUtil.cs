using Core.Common.CommonDefinition.Entity;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Core.Utility.CommandUtil.Util.Interface
{

    /// <summary>
    /// Reads paging and target values out of a request JObject, where the targets sit under the
    /// request's condition data.
    /// </summary>
    public interface IRequestUtil
    {
        /// <summary>
        ///  Get request data Pagination Offset
        /// </summary>  
        int GetRequestPaginationOffset(JObject request);

        /// <summary>
        ///  Get request data Pagination Limit
        /// </summary>  
        int GetRequestPaginationLimit(JObject request);

        /// <summary>
        ///  Get request of serverTuid List from request data （fromCondition）
        /// </summary>  
        List<string> GetRequestServerTuidList(JObject request);

        /// <summary>
        /// Returns a single agent GUID taken from the request.
        /// </summary>
        string GetRequestAgentGuid(JObject request);

        /// <summary>
        /// Returns every agent GUID named in the request.
        /// </summary>
        List<string> GetRequestAgentGuidList(JObject request);

        /// <summary>
        /// Returns the AD resource GUIDs named in the request.
        /// </summary>
        List<string> GetRequestADResourceGuidList(JObject request);

        /// <summary>
        ///  Get request of ServerTuid2AgentGuidList from request data （fromCondition）
        /// </summary>  
        MyDictionary<string, List<string>> GetRequestServerTuid2AgentGuidList(JObject request);

        /// <summary>
        /// Returns the same server-to-agents mapping as a plain Dictionary, and also hands back the
        /// server TUID list it read, so callers need not parse the request twice.
        /// </summary>
        Dictionary<string, List<string>> GetRequestServerTuid2AgentGuidListDict(JObject request, out List<string> requestServerTuidList);

        /// <summary>
        ///  Get request url from request data
        /// </summary>  
        string GetRequestUrl(JObject request);

        /// <summary>
        ///  Get request httpApiMethod from request data
        /// </summary>  
        string GetRequestHttpApiMethod(JObject request);

        /// <summary>
        ///  Get request dataCriteria from request data
        /// </summary>  
        string GetRequestDataCriteria(JObject request);

        /// <summary>
        ///  Get all queryString requestData from request data
        /// </summary> 
        string GetQueryStrRequestData(JObject request);

        /// <summary>
        ///  Get all queryString requestData for IOC Backend Determining only server or agent
        /// </summary>
        string GetQueryStrRequestDataForIOCBackend(JObject request);

        /// <summary>
        ///  Determine if there is a keyDataCriteria under the requestData in the request
        /// </summary>    
        bool HasKey(JObject request, string JPath);

        /// <summary>
        ///  Get request endpoint type
        /// </summary>
        int GetRequestEndpointType(JObject request);

        /// <summary>
        ///  Get request of serverTuid List from request data and transform to upper case （fromCondition）
        /// </summary>  
        List<string> GetRequestServerTuidUppercaseList(JObject request);

        /// <summary>
        ///  Get request boolean value isSelectAll from request data （fromCondition）
        /// </summary>  
        bool GetRequestIsSelectAll(JObject request);
    }
}
