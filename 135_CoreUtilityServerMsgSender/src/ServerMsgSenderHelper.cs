using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.ServerMsgSender.Interface;
using Core.Utility.BaseUtil.WebConnector;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.ServerMsgSender {
  /// <summary>
  /// Factory class to create <see cref="IServerMsgSenderHelper"/>.
  /// </summary>
  public class ServerMsgSenderHelperFactory {
    private static IServerMsgSenderHelper m_helper = null;

    /// <summary>
    /// Create default <see cref="IServerMsgSenderHelper"/>
    /// </summary>
    /// <returns>An instance of <see cref="IServerMsgSenderHelper"/></returns>
    public static IServerMsgSenderHelper CreateDefaultServerMsgSenderHelper(IServerMsgSenderHelper helper = null) {
      if (m_helper != null)
        return m_helper;

      return new ServerMsgSenderHelper();
    }

    /// <summary>
    /// Set default <see cref="IServerMsgSenderHelper"/>
    /// </summary>
    public static void SetDefaultServerMsgSenderHelper(IServerMsgSenderHelper helper) {
      m_helper = helper;
    }
  }

  /// <summary>
  /// Server msg sender helper.
  /// </summary>
  public class ServerMsgSenderHelper : IServerMsgSenderHelper {
    private const int DEAFULT_SERVER_PORT = 4343;
    private const int DEFAULT_SETTING_RETENTION = 60000;

    private const string JOBJECT_SERVER_ID_PATH = "Payload.serverGuid";

    private readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
    private IServerUtil m_serverUtil = new ServerUtil();
    private IServerAliveInfoUtil m_serverAliveInfoUtil = new ServerAliveInfoUtil();
    private AWebConnector m_webConnector = WebConnectorFactory.CreateDefaultWebConnector();

    /// <summary>
    /// Get server address
    /// </summary>
    /// <param name="protocol">Protocol</param>
    /// <param name="hostname">Hostname</param>
    /// <param name="port">Port</param>
    /// <param name="url">API url</param>
    /// <returns>Api server address</returns>
    public string GetServerAddress(string protocol, string hostname, string port, string url) {
      // Only the interpolation runs inside the try, so the catch is reached only if string
      // formatting throws; null parts simply become empty text.
      m_log.Debug($">> [protocol]={protocol};[hostname]={hostname};[port]={port};[url]={url}");
      var serverAddress = "";
      try {
        serverAddress = $"{protocol}://{hostname}:{port}/officescan_iesconsole/{url}";
      } catch (Exception e) {
        // Failed to get server address.
        throw new Core.Common.CommonDefinition.Error.BaseApiError(CMEFErrorCode.OFFICESCAN_E_WEB_GET_WFBSSVC_INFO_ERROR, "Cannot get server address(url)", e);
      }

      return serverAddress;
    }

    /// <summary>
    /// Get cm server address
    /// </summary>
    /// <param name="protocol">Protocol</param>
    /// <param name="hostname">Hostname</param>
    /// <param name="port">Port</param>
    /// <param name="url">API url</param>
    /// <returns>cm Api server address</returns>
    public string GetCmServerAddress(string protocol, string hostname, string port, string url, string httpApiMethod, string queryStrContent) {
      m_log.Debug($">> [protocol]={protocol};[hostname]={hostname};[port]={port};[url]={url}");
      var cmServerAddress = "";
      try {
        cmServerAddress = $"{protocol}://{hostname}:{port}/WebApp/{url}";
        // httpApiMethod must not be null or ToUpper throws, which the catch turns into a
        // BaseApiError.
        if (httpApiMethod.ToUpper() != "POST" && !string.IsNullOrEmpty(queryStrContent))
          cmServerAddress += "?" + queryStrContent;
      } catch (Exception e) {
        // Failed to get cm server address.
        throw new Core.Common.CommonDefinition.Error.BaseApiError(CMEFErrorCode.OFFICESCAN_E_WEB_GET_WFBSSVC_INFO_ERROR, "Cannot get cm server address(url)", e);
      }

      return cmServerAddress;
    }

    /// <summary>
    /// Check the response is valid or not
    /// </summary>
    /// <param name="parms">Parameters contain the response.</param>
    /// <returns>Valid or not</returns>
    public bool CheckResponse(ParmDictionary parms) {
      // Both paths must exist; only presence is checked, not the values, so a nonzero Code still
      // counts as valid.
      var resp = parms.GetJObject("Response");

      JToken token;
      return GetJsonToken("Code", resp, out token) && GetJsonToken("Data.content[0].statusCode", resp, out token);
    }

    /// <summary>
    /// Check if the response content has been correctly processed
    /// i.e. statusCode == 0
    /// or there is no content(empty array)
    /// </summary>
    /// <param name="jsonObj">The response json object.</param>
    /// <returns>Success or not</returns>
    public bool IsSuccessResponseContent(JObject jsonObj) {
      if (jsonObj != null) {
        JToken token;

        // Strict scan container
        if (((GetJsonToken("Data.content[0].statusCode", jsonObj, out token)) && (CMEFErrorResult.IsSucceed(token.ToObject<CMEFErrorCode>())))
          // Get server user right
          ||
          ((GetJsonToken("Data.content", jsonObj, out token)) && (JToken.Equals(token.GetType(), typeof(JArray))) && (token.ToObject<JArray>().Count == 0))) {
          m_log.Debug("<< [ret]=true");
          return true;
        }
      }
      m_log.Debug("<< [ret]=false");
      return false;
    }

    /// <summary>
    /// Check if the cm response content has been correctly processed
    /// i.e. ErrorCode == 0
    /// </summary>
    /// <param name="jsonObj">The response json object.</param>
    /// <returns>Success or not</returns>
    public bool IsSuccessCmResponseContent(JObject jsonObj) {
      JToken token;
      if (jsonObj != null) {
        // Any ErrorCode other than Success, or a missing ErrorCode, gives false.
        if ((GetJsonToken("Meta.ErrorCode", jsonObj, out token)) && (token.ToObject<TMCMGenericError>() == TMCMGenericError.Success)) {
          m_log.Debug("<< [ret]=true");
          return true;
        }
      }
      m_log.Debug("<< [ret]=false");
      return false;
    }

    /// <summary>
    /// Check if the traditional api response content has been correctly processed
    /// i.e. Result == 0
    /// </summary>
    /// <param name="jsonObj">The response json object.</param>
    /// <returns>Success or not</returns>
    public bool IsSuccessTraditionalCmResponseContent(JObject jsonObj) {
      // Check errorcode first
      JToken token;
      if (jsonObj != null) {
        // Result is compared as a string, so both 0 and "0" pass; Data.errorcode is optional but
        // when present must be 0.
        if ((GetJsonToken("Result", jsonObj, out token)) && (token.ToObject<string>() == "0")) {
          if ((GetJsonToken("Data.errorcode", jsonObj, out token)) && (token.ToObject<int>() == 0)
            || (!GetJsonToken("Data.errorcode", jsonObj, out token))) {
            m_log.Debug("<< [ret]=true");
            return true;
          }
        }
      }
      m_log.Debug("<< [ret]=false");
      return false;
    }

    /// <summary>
    /// Check if the traditional api response content has been correctly processed
    /// Response body contain return code
    /// i.e. Meta.Result == 1
    /// </summary>
    /// <param name="jsonObj">The response json object.</param>
    /// <returns>Success or not</returns>
    public bool IsSuccessStrReturnCodeCmResponseContent(JObject jsonObj) {
      JToken token;
      if (jsonObj != null) {
        // Here success is "1", not "0" as in the traditional check.
        if ((GetJsonToken("Meta.Result", jsonObj, out token)) && (token.ToObject<string>() == "1")) {
          m_log.Debug("<< [ret]=true");
          return true;
        }
      }
      m_log.Debug("<< [ret]=false");
      return false;
    }

    /// <summary>
    /// Check if the cm response content has been correctly processed
    /// i.e. ErrorCode == 0 or no ErrorCode
    /// </summary>
    /// <param name="jsonObj">The response json object.</param>
    /// <returns>Success or not</returns>
    public bool IsSuccessADCmResponseContent(JObject jsonObj) {
      JToken token;
      // Unlike IsSuccessCmResponseContent, a missing Meta.ErrorCode counts as success; only a null
      // object or a non-Success code fails.
      if (jsonObj == null || ((GetJsonToken("Meta.ErrorCode", jsonObj, out token)) && (token.ToObject<TMCMGenericError>() != TMCMGenericError.Success))) {
        m_log.Debug("<< [ret]=false");
        return false;
      }
      m_log.Debug("<< [ret]=true");
      return true;
    }

    /// <summary>
    /// Get all servers' tuid from given server entity list.
    /// </summary>
    /// <param name="servers">Server list.</param>
    /// <returns>List of server guid.</returns>
    public List<string> GetServerTuidList(List<TMCMServerEntity> servers) {
      var guidList = new List<string>();

      // A null list yields an empty list rather than throwing; duplicate IDs are kept.
      if (servers != null) {
        servers.ForEach(o => {
          guidList.Add(o.ServerID);
        });
      }

      foreach (string guid in guidList) {
        m_log.Debug($" [guidList]={guid}");
      }

      return guidList;
    }

    /// <summary>
    /// Get ServerId from request json and check if ServerId in TMCMServerEntity list
    /// </summary>
    /// <param name="requestJson">The request json object</param>
    /// <param name="serverEntityList">TMCMServerEntity list</param>
    /// <returns>Whether serverId is in the list, and serverId</returns>
    public Tuple<bool, string> CheckServerIdSpecfiedAndValid(JObject requestJson, List<TMCMServerEntity> serverEntityList) {
      // Server id list
      var serverIdList = serverEntityList.Select((serverEntity) => { return serverEntity.ServerID; }).ToList();

      // Retrieve server ID from JSON request object
      string serverId = (string)requestJson.SelectToken(JOBJECT_SERVER_ID_PATH);
      return new Tuple<bool, string>(serverIdList.Contains(serverId), serverId);
    }

    /// get json token
    public bool GetJsonToken(string path, JObject jsonObj, out JToken jsonToken) {
      // jsonObj must not be null; SelectToken returns null for a missing path, which becomes false
      // here.
      jsonToken = jsonObj.SelectToken(path);
      return (jsonToken != null);
    }

    /// parse json string
    public bool TryParseJObject(string json, ref JObject jsonObj) {
      // Any parse failure, including null input or JSON that is not an object, returns false and
      // leaves jsonObj unchanged.
      try {
        jsonObj = JObject.Parse(json);
      } catch {
        return false;
      }
      return true;
    }

    /// get 1.8 api response error code / message
    public bool GetCmErrorCodeFromResponse(JObject jsonObj, string codePath, string messagePath, out int errorCode, out string errorMessage) {
      JToken ret;
      // Falls back to code 2 and "Unknown Error" when a path is missing; always returns true.
      errorCode = (GetJsonToken(codePath, jsonObj, out ret)) ? ret.ToObject<int>() : 2;
      errorMessage = (GetJsonToken(messagePath, jsonObj, out ret)) ? ret.ToObject<string>() : "Unknown Error";
      return true;
    }

    /// get traditional api response error code / message
    public bool GetTraditionalCmErrorCodeFromResponse(JObject jsonObj, string codePath, string messagePath, out int errorCode, out string errorMessage) {
      JToken ret;
      // The code is read as a string and parsed, so an empty value falls back to 2 but a
      // non-numeric one makes int.Parse throw.
      errorCode = (GetJsonToken(codePath, jsonObj, out ret) && !string.IsNullOrEmpty(ret.ToObject<string>())) ? int.Parse(ret.ToObject<string>()) : 2;
      errorMessage = (GetJsonToken(messagePath, jsonObj, out ret) && !string.IsNullOrEmpty(ret.ToObject<string>())) ? ret.ToObject<string>() : "Unknown Error";
      return true;
    }

    /// get traditional api response body error code / message
    public bool GetStrReturnCodeCmErrorCodeFromResponse(JObject jsonObj, string codePath, string messagePath, out int errorCode, out string errorMessage) {
      JToken ret;
      errorCode = (GetJsonToken(codePath, jsonObj, out ret) && !string.IsNullOrEmpty(ret.ToObject<string>())) ? int.Parse(ret.ToObject<string>()) : 2;
      errorMessage = (GetJsonToken(messagePath, jsonObj, out ret) && !string.IsNullOrEmpty(ret.ToObject<string>())) ? ret.ToObject<string>() : "Unknown Error";
      return true;
    }
  }
}
