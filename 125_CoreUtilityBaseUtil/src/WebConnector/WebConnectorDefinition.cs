// Written from its callers (AWebConnector, WebConnector, WebConnectorHelper and 135's message senders):
// the connector interfaces, the callbacks a connector reports through, and the connector states.
using System;
using System.Net;
using System.Threading.Tasks;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Paramter;
using Newtonsoft.Json.Linq;

namespace Core.Utility.BaseUtil.WebConnector
{
    /// <summary>SUCCESS: the server answered (WebConnector); the senders of 135 name that state FINISHED, DONE,
    /// CONNECTOR_RESPONSED, Response, Completed and CompletedSuccess and then judge the answer's content.</summary>
    public enum ConnectorStatus
    {
        INIT, RUNNING, SUCCESS, FAILED,
        DONE = SUCCESS, FINISHED = SUCCESS, CONNECTOR_RESPONSED = SUCCESS, Response = SUCCESS, Completed = SUCCESS, CompletedSuccess = SUCCESS
    }

    public delegate void WebCallback(ref ConnectorStatus status, string serverName, string serverId, ref JObject response);

    public delegate JObject BuildErrorJsonResponseFunc(string content, string serverName, string serverTuid, HttpStatusCode status, string msg = "");

    public delegate JObject BuildOfflineJsonResponseFunc(JObject errorResponse, string content, string serverName, string serverTuid, HttpStatusCode status, string msg = "");

    public interface IWebConnector
    {
        bool IsInit { get; }
        string Url { get; }
        string IpAddress { get; }
        TMCMServerEntity ServerEntity { get; }
        JObject Response { get; set; }
        ConnectorStatus Status { get; set; }
        string ServerId { get; }
        string ServerDisplayName { get; }
        bool BuildRequest(ParmDictionary parms, WebCallback callback = null, BuildErrorJsonResponseFunc func = null, BuildOfflineJsonResponseFunc offlineFunc = null, CookieContainer cookieContainer = null);
        Task<bool> SendRequestAsync();
        void Dispose(bool isTimeOut);
        void SendRequestToOfflineServer(JObject errorResponse, string content, HttpStatusCode status, string msg = "");
        bool IsServerAlive(string hostName, int port);
    }

    public interface IWebConnectorHelper
    {
        bool TryParseJObject(string json, ref JObject jsonObj);
        bool IsValidURI(string uri, out Uri uriResult);
        bool IsGetMethod(string method);
    }
}
