using System.Collections.Generic;
using Core.Common.CommonDefinition.Paramter;
using Newtonsoft.Json.Linq;

namespace Core.Utility.ServerMsgSender
{
	public interface IServerMsgSenderHelper
    {
		#region Address Builder
		/// <summary>
		/// Get server address of protocol, hostname, port, url.
		/// </summary>
		/// <param name="protocol">The protocol.</param>
		/// <param name="hostname">The hostname.</param>
		/// <param name="port">The port.</param>
		/// <param name="url">Url String</param>
		/// <returns>server address. Ex: http://localhost:80/URL </returns>
		string GetServerAddress(string protocol, string hostname, string port, string url);

        /// <summary>
        /// Get server address of protocol, hostname, port, url.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <param name="hostname">The hostname.</param>
        /// <param name="port">The port.</param>
        /// <param name="url">Url String</param>
        /// <param name="httpApiMethod">Http API of Method String. (ex. GET, POST, PUT, DELETE)</param>
        /// <param name="queryStrContent">The query string content.</param>
        /// <returns>server address. Ex: http://localhost:80/URL </returns>
        string GetCmServerAddress(string protocol, string hostname, string port, string url, string httpApiMethod, string queryStrContent);
        #endregion

        /// <summary>
        /// Checks the response.
        /// </summary>
        /// <param name="parms">The parms.</param>
        /// <returns>Return the parms return code is success or not.</returns>
        bool CheckResponse(ParmDictionary parms);


        #region Check Json Content

        /// <summary>
        /// Determines whether the specified JSON object is success response content.
        /// </summary>
        /// <param name="jsonObj">The JSON object.</param>
        /// <returns>Return specified JSON object whether is success response content.</returns>
        bool IsSuccessResponseContent(JObject jsonObj);

        /// <summary>
        /// Determines whether the specified JSON object is success response content of ERS.
        /// </summary>
        /// <param name="jsonObj">The JSON object.</param>
        /// <returns> Return the ERS's specified JSON object whether is success response content.</returns>
        bool IsSuccessCmResponseContent(JObject jsonObj);

        /// <summary>
        /// Determines whether the specified JSON object is success response content of ERS -- Traditional version.
        /// </summary>
        /// <param name="jsonObj">The JSON object.</param>
        /// <returns> Return the ERS's specified JSON object whether is success response content.</returns>
        bool IsSuccessTraditionalCmResponseContent(JObject jsonObj);

        /// <summary>
        /// Determines whether the specified JSON object is success response content of ERS -- String Return Code version.
        /// </summary>
        /// <param name="jsonObj">The JSON object.</param>
        /// <returns> Return the ERS's specified JSON object whether is success response content.</returns>
        bool IsSuccessStrReturnCodeCmResponseContent(JObject jsonObj);

        /// <summary>
        /// Determines whether the specified JSON object is success response content of ERS Apex Dispatcher Log Collector -- Traditional version.
        /// </summary>
        /// <param name="jsonObj">The JSON object.</param>
        /// <returns> Return the ERS's specified JSON object whether is success response content.</returns>
        bool IsSuccessADCmResponseContent(JObject jsonObj);
        #endregion
        #region Get Json Data for CM
        /// <summary>
        /// Get server TUID list
        /// </summary>
        /// <param name="servers"></param>
        /// <returns>TUID list</returns>
        List<string> GetServerTuidList(List<AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCMServerEntity> servers);
        /// <summary>
        /// Check Server Id Specfied And Valid for request content
        /// </summary>
        /// <param name="requestJson"></param>
        /// <param name="serverEntityList"></param>
        /// <returns>bool means need to process / not need to process, error code</returns>
        System.Tuple<bool, string> CheckServerIdSpecfiedAndValid(JObject requestJson, List<AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.TMCMServerEntity> serverEntityList);
        #endregion

        #region Get Content
        /// <summary>
        /// Gets the json token.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="jsonObj">The json object.</param>
        /// <param name="jsonToken">The json token.</param>
        /// <returns>Gets whether the path has json token.</returns>
        bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken);

        /// <summary>
        /// Try parse string to json object.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <param name="jsonObj">The json object.</param>
        /// <returns>Gets whether the string could parse as json object.</returns>
        bool TryParseJObject(string json, ref JObject jsonObj);

        /// <summary>
        /// Gets the error code from ERS CM response.
        /// </summary>
        /// <param name="jsonObj">The json object.</param>
        /// <param name="codePath">The code path.</param>
        /// <param name="messagePath">The message path.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>Gets the error code and message.</returns>
        bool GetCmErrorCodeFromResponse(JObject jsonObj, string codePath, string messagePath, out int errorCode, out string errorMessage);

        /// <summary>
        /// Gets the traditional error code from traditional ERS CM response.
        /// </summary>
        /// <param name="jsonObj">The json object.</param>
        /// <param name="codePath">The code path.</param>
        /// <param name="messagePath">The message path.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>Gets the error code and message.</returns>
        bool GetTraditionalCmErrorCodeFromResponse(JObject jsonObj, string codePath, string messagePath, out int errorCode, out string errorMessage);

        /// <summary>
        /// Gets the error code from str return code ERS CM response.
        /// </summary>
        /// <param name="jsonObj">The json object.</param>
        /// <param name="codePath">The code path.</param>
        /// <param name="messagePath">The message path.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>Gets the error code and message.</returns>
        bool GetStrReturnCodeCmErrorCodeFromResponse(JObject jsonObj, string codePath, string messagePath, out int errorCode, out string errorMessage);
        #endregion
    }
}
