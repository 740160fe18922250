using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Core.Utility.CommandUtil.Util.Interface
{
    /// <summary>
    /// IResponseUtil : util interface for format manipulation and processing with CommandResult
    /// </summary>
    public interface IResponseUtil
    {
        /// <summary>
        /// Get processTerminationSummaryGuid from the response data.
        /// </summary>		
        string GetResponseProcessTerminationSummaryGuid(JObject response);

        #region getResponseProcessTerminationResult
        /// <summary>
        /// Get processTerminationResult.isCompleted from the response data.
        /// </summary>
        bool GetResponseProcessTerminationResultIsCompleted(JObject processTerminationResult);
        #endregion
        #region getResponseProcessTerminationInfo
        /// <summary>
        /// Get processTerminationInfo.count from the response data.
        /// </summary>		
        int GetResponseProcessTerminationInfoCount(JObject response);
        #endregion

        /// <summary>
        /// Returns the agent GUIDs found in the response data.
        /// </summary>
        List<string> GetResponseAgentGuidList(JObject response);

        /// <summary>
        /// Determine if there is a keyDataCriteria under the responseData in the response
        /// </summary>    
        bool HasKey(JObject response, string JPath);
    }
}
