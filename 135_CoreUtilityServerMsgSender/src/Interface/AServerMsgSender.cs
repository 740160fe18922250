/*
 * Base class for senders that send one request to several servers through web connectors and sort
 * the replies into success and error lists. Subclasses implement Send and the three steps
 * PreSendRequest, SendRequestAsync and PostSendRequest. The shared counters and m_allDone let
 * WebResponseCallback wake a waiting caller once every connector has answered, and TimeoutCallback
 * wakes it early after disposing the connectors. The error builders wrap a server reply in an
 * ErrorServerResponseContent JSON object, and BuildErrorJsonResponse also marks the server as not
 * alive in the alive cache. CollectWebResponses and ParseErrorResponse turn connector results and
 * error objects back into lists and fields.
 */
using Core.Common.CommonDefinition.CommandSetting;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Utility.BaseUtil.WebConnector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.Decorator.Interface;
using Core.Utility.Decorator.SingleResponse;
using Core.Utility.Decorator.SingleServer;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Utility.ServerMsgSender.Interface {
  /// <summary>
  /// Define abstract <see cref="IServerMsgSender"/>
  /// </summary>
  public abstract class AServerMsgSender : IServerMsgSender {
    private static readonly log4net.ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

    /// <summary>
    /// Comes from the helper factory, which returns a registered helper if one was set and
    /// otherwise a new ServerMsgSenderHelper.
    /// </summary>
    protected IServerMsgSenderHelper m_helper = ServerMsgSenderHelperFactory.CreateDefaultServerMsgSenderHelper();

    /// <summary>
    /// Runs on each successful connector response in CollectWebResponses before the response is
    /// added to the success list.
    /// </summary>
    protected SingleResponseDecorator m_respDecorator = new SingleResponseDecorator();
    protected SingleServerDecorator m_reqDecorator = new SingleServerDecorator();
    protected RegisteredWaitHandle m_waitHandle;

    /// <summary>
    /// 30000 ms, which is 30 seconds.
    /// </summary>
    public static readonly int DEFAULT_TIMEOUT_MILLISECOND = 30000;

    /// <summary>
    /// Number of connector replies expected; WebResponseCallback compares m_finishedCount against
    /// it.
    /// </summary>
    protected int m_maxCount;
    protected int m_finishedCount;
    /// <summary>
    /// Starts unsignaled; once Set, a ManualResetEvent stays signaled until it is Reset.
    /// </summary>
    protected ManualResetEvent m_allDone = new ManualResetEvent(false);
    /// <summary>
    /// Passed to the alive cache together with each failure recorded by BuildErrorJsonResponse.
    /// </summary>
    protected ParmDictionary m_parms = new ParmDictionary();

    private readonly IServerAliveInfoUtil m_serverAliveInfoUtil = CommandUtilFactory.CreateServerAliveInfoUtil();

    /// <summary>
    /// Holds only what SetTimeout stores; it is 0 until SetTimeout is called.
    /// </summary>
    protected int m_defaultTimeout;

    /// <summary>
    /// Added to the front of error messages that come from the cached or offline path, so "timeout"
    /// becomes "(CACHED)timeout".
    /// </summary>
    private readonly string CACHED_PREFIX = "(CACHED)";

    /// <summary>
    /// Use connectors to send requests with given contents
    /// </summary>
    public abstract ParmDictionary Send(ParmDictionary parms);

    /// <summary>
    /// Prepare request
    /// </summary>
    /// <returns>Connector for the request</returns>
    public abstract AWebConnector PreSendRequest(string httpMethod, TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1);

    /// <summary>
    /// Send request
    /// </summary>
    /// <param name="connector">Special connector</param>
    /// <returns>true - success; false - failed</returns>
    public abstract Task<bool> SendRequestAsync(AWebConnector connector);

    /// <summary>
    /// Collect final response
    /// </summary>
    public abstract void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses);

    /// <summary>
    /// Set Timeout.
    /// </summary>
    /// <param name="timeout">Timeout millisecond</param>
    public void SetTimeout(int timeout) {
      m_defaultTimeout = timeout;
    }

    /// <summary> send request to offline server if needed</summary>
    protected virtual void SendRequestToOfflineServer(AWebConnector connector, JObject errorResponse, string content, HttpStatusCode status, string msg = "") {

      // replace request info  & response with offline status
      connector.SendRequestToOfflineServer(errorResponse, content, status, msg);
    }

    /// Build error json response for single server api.
    public virtual JObject BuildErrorJsonResponse(string content, string serverName, string serverTuid, HttpStatusCode status, string msg = "") {
      m_log.Debug($">>");

      JObject respCnt = new JObject();
      // Content that is not valid JSON becomes an empty object, so the lookups below find no keys
      // instead of throwing.
      if (!m_helper.TryParseJObject(content, ref respCnt)) { respCnt = JObject.Parse("{}"); }
      ErrorServerResponseContent errorResp = new ErrorServerResponseContent() {
        httpCode = (int)status,
        serverName = serverName,
        serverGuid = serverTuid
      };
      // The status code is chosen in order: a "Code" in the body wins, then a non-OK HTTP status,
      // then a general failure. Body {"Code":5} gives 5 with CMEF_CUST; no Code with 404 gives 404
      // with HTTP_ERROR; no Code with 200 gives CMEF_E_WEB_GENERAL_FAILED.
      if (respCnt["Code"] != null) {
        errorResp.statusCode = (int)respCnt["Code"];
        errorResp.codeType = (int)ServerResponseStatusCodeType.CMEF_CUST;
      } else if (status != HttpStatusCode.OK) {
        errorResp.statusCode = errorResp.httpCode;
        errorResp.codeType = (int)ServerResponseStatusCodeType.HTTP_ERROR;
      } else {
        errorResp.statusCode = (int)CMEFErrorCode.CMEF_E_WEB_GENERAL_FAILED;
        errorResp.codeType = (int)ServerResponseStatusCodeType.CMEF_CUST;
      }
      // The body's "Message" wins, then the caller's msg, then the name of the general failure
      // code.
      errorResp.message = (respCnt["Message"] != null) ? (string)respCnt["Message"] : ((string.IsNullOrEmpty(msg)) ? CMEFErrorCode.CMEF_E_WEB_GENERAL_FAILED.ToString() : msg);
      errorResp.content = respCnt;
      JObject errorObj = JObject.FromObject(errorResp);
      m_log.Debug($" [response]={errorObj.ToString(Formatting.None)}");

      // A "Bad Request" with response content is not saved to the server alive cache.
      if (status != HttpStatusCode.BadRequest || (respCnt.ToString() == JObject.Parse("{}").ToString())) {
        // This branch runs for any status other than 400, or for a 400 whose content was empty or
        // not JSON. The server is recorded as not alive, and the serialized error object is stored
        // with it.
        m_log.Error("Server connection failed. Save failed server to server alive cache");
        bool isServerAlive = false;
        m_serverAliveInfoUtil.SetServerAliveStatus(serverTuid, isServerAlive, m_parms, errorObj.ToString(Formatting.None));
      }
      return errorObj;
    }

    /// Build error json response for single server api when server is offline.
    public virtual JObject BuildOfflineJsonResponse(JObject errorResponse, string content, string serverName, string serverTuid, HttpStatusCode status, string msg = "") {
      m_log.Debug($">>");

      // Initialize some parameters
      JObject respCnt = new JObject();
      JObject response = new JObject();

      // If server was still under connection, the errorResponse will not empty.
      if (errorResponse.ToString() != "{}") {
        // The reply is taken from the first source that has one: the errorResponse passed in, then
        // the alive cache looked up by serverTuid, then a new object built from content. In the
        // first two cases the object's message is prefixed in place and that same object is
        // returned.
        string errStatusMessage = CMEFErrorCode.CMEF_E_WEB_GENERAL_FAILED.ToString();
        JToken tmpToken;
        if (m_helper.GetJsonToken("message", errorResponse, out tmpToken)) {
          errStatusMessage = tmpToken.ToString();
        }
        errStatusMessage = CACHED_PREFIX + errStatusMessage;
        errorResponse["message"] = errStatusMessage;
        response = errorResponse;
      } else if (!string.IsNullOrEmpty(serverTuid)) {
        // If server was not under connecting, query errorResponse from server alive cache.

        ParmDictionary aliveCachedParam;
        // The cached entry's "ErrorResponse" string is parsed and replaces the errorResponse
        // argument.
        m_serverAliveInfoUtil.GetServerAliveInfoDic(serverTuid, out aliveCachedParam);
        errorResponse = JObject.Parse(aliveCachedParam.GetString("ErrorResponse"));
        string errStatusMessage = CMEFErrorCode.CMEF_E_WEB_GENERAL_FAILED.ToString();
        JToken tmpToken;
        if (m_helper.GetJsonToken("message", errorResponse, out tmpToken)) {
          errStatusMessage = tmpToken.ToString();
        }
        errStatusMessage = CACHED_PREFIX + errStatusMessage;
        errorResponse["message"] = errStatusMessage;
        response = errorResponse;
      }


      //If still no cached errorResponse, that means cache expired
      if (response.ToString() == "{}") {
        // An error response is built as in BuildErrorJsonResponse, but the alive cache is left
        // unchanged. Only the fallback messages get the cached prefix; a "Message" found in
        // content is used as it is.
        if (!m_helper.TryParseJObject(content, ref respCnt)) { respCnt = JObject.Parse("{}"); }

        ErrorServerResponseContent errorResp = new ErrorServerResponseContent() {
          httpCode = (int)status,
          serverName = serverName,
          serverGuid = serverTuid
        };
        if (respCnt["Code"] != null) {
          errorResp.statusCode = (int)respCnt["Code"];
          errorResp.codeType = (int)ServerResponseStatusCodeType.CMEF_CUST;
        } else if (status != HttpStatusCode.OK) {
          errorResp.statusCode = errorResp.httpCode;
          errorResp.codeType = (int)ServerResponseStatusCodeType.HTTP_ERROR;
        } else {
          errorResp.statusCode = (int)CMEFErrorCode.CMEF_E_WEB_GENERAL_FAILED;
          errorResp.codeType = (int)ServerResponseStatusCodeType.CMEF_CUST;
        }
        errorResp.message = (respCnt["Message"] != null) ? (string)respCnt["Message"] : ((string.IsNullOrEmpty(msg)) ? CACHED_PREFIX + CMEFErrorCode.CMEF_E_WEB_GENERAL_FAILED.ToString() : CACHED_PREFIX + msg);
        errorResp.content = respCnt;
        response = JObject.FromObject(errorResp);
      }

      m_log.Debug($"<< [response]={response.ToString(Formatting.None)}");
      return response;
    }

    /// Build error json response for plugin.
    protected virtual JObject BuildPluginErrorResponse(JObject resp, string serverName, string serverTuid) {
      JToken token;
      // A plugin reply that arrived with HTTP 200 but failed is wrapped. statusCode comes from
      // Data.content[0].statusCode, or -1 if it is missing, and the full reply is kept as content.
      JObject errorObj = JObject.FromObject(new ErrorServerResponseContent() {
        httpCode = (int)HttpStatusCode.OK,
        serverName = serverName,
        serverGuid = serverTuid,
        statusCode = m_helper.GetJsonToken("Data.content[0].statusCode", resp, out token) ? token.ToObject<int>() : -1,
        codeType = (int)ServerResponseStatusCodeType.CMEF_CUST,
        message = m_helper.GetJsonToken("Data.content[0].message", resp, out token) ? token.ToObject<string>() : CMEFErrorCode.TMSL_E_GENERAL_FAILED.ToString(),
        content = resp
      });
      m_log.Debug($"<< [errorObj]={errorObj.ToString(Formatting.None)}");
      return errorObj;

    }

    /// Build error json response for single server api with custom error code.
    protected virtual JObject BuildCustomErrorJsonResponse(JObject jContentObj, string serverName, string serverTuid, int statusCode, HttpStatusCode status, string msg = "") {
      m_log.Debug($">>");

      // The caller supplies the status code, and codeType is always CMEF_CUST.
      JObject errorObj = JObject.FromObject(new ErrorServerResponseContent() {
        httpCode = (int)status,
        serverName = serverName,
        serverGuid = serverTuid,
        statusCode = statusCode,
        codeType = (int)ServerResponseStatusCodeType.CMEF_CUST,
        message = (string.IsNullOrEmpty(msg)) ? CMEFErrorCode.CMEF_E_WEB_GENERAL_FAILED.ToString() : msg,
        content = jContentObj
      });
      m_log.Debug($" [response]={errorObj.ToString(Formatting.None)}");
      return errorObj;
    }

    /// <summary> Callback of plugin timeout.</summary>
    protected virtual void TimeoutCallback(object obj, bool timedOut) {
      // The state object is cast to the connector list, so it must be the List<AWebConnector>
      // given when the wait was registered. Disposing the connectors and setting m_allDone
      // releases the waiting caller without the remaining replies.
      if (timedOut) {
        m_log.Error($">> [timedOut]={timedOut}");
        var ret = obj as List<AWebConnector>;
        foreach (var connector in ret) {
          connector.Dispose(true);
        }
        m_allDone.Set();
      }
    }

    /// Callback of web request done
    protected virtual void WebResponseCallback(ref ConnectorStatus status, string serverName, string serverId, ref JObject response) {
      m_log.Debug($">> WebResponseCallback [serverId]={serverId};[finishedCount]={m_finishedCount};[maxCount]={m_maxCount};");

      // The increment is atomic, but the comparison reads the field again, so more than one
      // callback may see the limit and call Set, which does no harm. With m_maxCount 3, the third
      // callback signals.
      Interlocked.Increment(ref m_finishedCount);
      // Signal once all requests are done.
      if (m_finishedCount >= m_maxCount) {
        m_log.Debug($"AllDone - [serverId]={serverId};[finishedCount]={m_finishedCount};[maxCount]={m_maxCount};");
        m_allDone.Set();
      }
    }
    /// <summary>
    /// Sorts each connector into the success list, the error list, or neither. A connector whose
    /// response is an empty JSON object is skipped.
    /// </summary>
    protected virtual void CollectWebResponses(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses) {
      m_log.Debug($">>");

      // 1. Collect final response and status
      JObject respEmpty = new JObject();
      JObject response = null;
      bool insertFirst = true;
      successResponses = new List<ParmDictionary>();
      // Errors already stored in parms under "ErrorResponse" are kept, and new errors are added to
      // that list.
      errorResponses = parms.ContainsKey("ErrorResponse") ? parms.GetParmDictionaryList("ErrorResponse") : new List<ParmDictionary>();

      foreach (AWebConnector connector in connectors) {
        // A success needs FINISHED status and a reply whose first content statusCode succeeds, or
        // whose Data.content is an empty array.
        if (JToken.Equals(connector.Status, ConnectorStatus.FINISHED) && m_helper.IsSuccessResponseContent(connector.Response)) {

          ParmDictionary tmpParms = new ParmDictionary(parms);
          // The decorator receives a dictionary built from parms plus this connector's response
          // and server details, and only its decorated "Response" is kept.
          response = m_respDecorator.Process(tmpParms.SetJObject("Response", connector.Response)
                                                       .SetTMCMServerEntity("ServerEntity", connector.ServerEntity)
                                                       .SetString("URL", connector.Url)
                                                       .SetString("ServerGuid", connector.ServerId)
                                                       .SetString("ServerDisplayName", connector.ServerDisplayName)
                                                       ).GetJObject("Response");

          successResponses.Add(new ParmDictionary()
                                .SetJObject("Response", response)
                                .SetString("ServerGuid", connector.ServerId)
                                .SetBool("IsCmResp", false));
        } else if (!JToken.DeepEquals(connector.Response, respEmpty)) {
          // A FINISHED connector with a failed reply is wrapped by BuildPluginErrorResponse; for
          // any other status the connector's response is used as it is.
          JObject error = (JToken.Equals(connector.Status, ConnectorStatus.FINISHED)) ?
                          BuildPluginErrorResponse(connector.Response, connector.ServerDisplayName, connector.ServerId) :
                          connector.Response;

          // Only the first FINISHED error goes to the front, ahead of errors carried in from
          // parms; later ones are appended. With parms errors [A] and finished errors B then C,
          // the list becomes [B, A, C].
          if (insertFirst && JToken.Equals(connector.Status, ConnectorStatus.FINISHED)) {
            // Add cache error response here, but only insert ONCE
            errorResponses.Insert(0, new ParmDictionary().SetJObject("Response", error)
                                                    .SetString("ServerGuid", connector.ServerId)
                                                    .SetString("ServerDisplayName", connector.ServerDisplayName)
                                                    .SetBool("IsCmResp", false));
            insertFirst = false;
          } else {
            errorResponses.Add(new ParmDictionary().SetJObject("Response", error)
                                          .SetString("ServerGuid", connector.ServerId)
                                          .SetString("ServerDisplayName", connector.ServerDisplayName)
                                          .SetBool("IsCmResp", false));
          }
        }
      }
    }

    /// Parse error jobject into plugin's format.
    protected void ParseErrorResponse(JObject errorResponse, out string content, out HttpStatusCode status, out string msg) {
      // Defaults are content "{}", 412 PreconditionFailed and the general failure name. Each is
      // replaced only if its key is found.
      content = "{}";
      status = HttpStatusCode.PreconditionFailed;
      msg = CMEFErrorCode.CMEF_E_WEB_GENERAL_FAILED.ToString();
      try {
        JToken token;
        if (m_helper.GetJsonToken("content", errorResponse, out token)) {
          content = token.ToString(Formatting.None);
        }
        if (m_helper.GetJsonToken("httpCode", errorResponse, out token)) {
          // The numeric httpCode is cast straight to HttpStatusCode, so an unlisted code still
          // gives that number.
          status = (HttpStatusCode)token.ToObject<int>();
        }
        if (m_helper.GetJsonToken("message", errorResponse, out token)) {
          msg = token.ToString();
        }
      } catch (Exception e) {
        // If an exception is thrown, the values already set are kept, so a partly filled result is
        // returned.
        m_log.Error($"<< ParseErrorResponse [{e}]");
      }

    }
  }
}
