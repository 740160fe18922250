/*
 * Calls one configured HTTP API for a caller. An instance is bound to an API type and decides from
 * configuration whether that API can be called. It then sends one request built from the stored
 * headers, query values and form fields. The Status property evaluates configuration lazily
 * through refreshStatus and caches the result until Reset clears it. Execute checks Status, then
 * blocks on invoke, which builds the URL with parseRequestUrl, attaches headers and body, and
 * sends through the shared HttpClient. On a first 401, invoke refreshes the access configuration
 * and sends once more.
 */
using Newtonsoft.Json;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net;
using System.Web;
using Cntl = AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared.EndpointMessageDRStatus;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Bussiness;
using System.Reflection;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    public class EndpointMessageDRProvider : IEndpointMessageDRProvider
    {
        private readonly EndpointMessageDRConfigurationWrapper _configurationWrapper;
        /// <summary>
        /// Null means not yet evaluated; Status fills it on first read and Reset sets it back to
        /// null.
        /// </summary>
        private EndpointMessageDRStatus? _status;
        private EndpointMessageDRApiType _apiType;
        /// <summary>
        /// Access settings (service URL, token, expiry, permission) loaded by refreshStatus; null
        /// until Status has been read.
        /// </summary>
        private EndpointMessageDRAccessConfig _accessConfig;
        private EndpointMessageDRApiConfig _apiConfig;
        /// <summary>
        /// The caller's dictionaries are kept by reference, so changes made to them after a setter
        /// call and before Execute go into the request.
        /// </summary>
        private IDictionary<string, IEnumerable<string>> _headers;
        private IDictionary<string, string> _queryString;
        private IDictionary<string, string> _formBody;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(EndpointMessageDRProvider));   // DevSkim: ignore DS206072
        private static readonly string _typeName = typeof(EndpointMessageDRProvider).Name;
        /// <summary>
        /// One client shared by every instance of this class and by every call.
        /// </summary>
        private static readonly HttpClient _httpClient = ProxyHttpClientFactory.Create();

        public EndpointMessageDRStatus Status
        {
            get
            {
                // Evaluation runs only on the first read after construction or Reset; later reads
                // return the cached value even if configuration has changed since.
                if (_status == null)
                {
                    refreshStatus();
                    // A missing service URL or token gets one second attempt with
                    // syncAccessConfig, which takes the access settings from SyncAccessConfig
                    // instead of GetAccessConfig; other failures are kept as they are.
                    switch (_status)
                    {
                        case Cntl.ServiceUrlFail:
                        case Cntl.AccessTokenFail:
                            refreshStatus(true);
                            break;
                        default:
                            break;
                    }
                }

                return _status.Value;
            }
        }

        public EndpointMessageDRProvider(EndpointMessageDRApiType apiType)
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);

            _configurationWrapper = new EndpointMessageDRConfigurationWrapper();
            // Reset puts every per-request field into its empty state, so construction and reuse
            // go through the same path.
            this.Reset(apiType);

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Rebinds the instance to another API type and drops the cached status and all request
        /// data, so headers, query values and form body must be set again before the next Execute.
        /// </summary>
        public void Reset(EndpointMessageDRApiType apiType)
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
            _logger.DebugFormat("___{0}.{1}___: length = {2}", _typeName, MethodBase.GetCurrentMethod().Name, apiType.ToString());

            this._apiType = apiType;
            this._status = null;
            this._accessConfig = null;
            this._apiConfig = null;
            this._headers = null;
            this._queryString = null;
            this._formBody = null;

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
        }

        public void SetHeaders(IDictionary<string, IEnumerable<string>> dict)
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
            _logger.DebugFormat("___{0}.{1}___: length = {2}", _typeName, MethodBase.GetCurrentMethod().Name, dict?.Count);

            // Passing null clears the custom headers; setHeaders then adds only Authorization.
            this._headers = dict;

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
        }

        public void SetQueryString(IDictionary<string, string> dict)
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
            _logger.DebugFormat("___{0}.{1}___: length = {2}", _typeName, MethodBase.GetCurrentMethod().Name, dict?.Count);

            // Passing null leaves only whatever query string is already part of the configured
            // path.
            this._queryString = dict;

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
        }

        public void SetFormBody(IDictionary<string, string> dict)
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
            _logger.DebugFormat("___{0}.{1}___: length = {2}", _typeName, MethodBase.GetCurrentMethod().Name, dict?.Count);

            // Passing null sends the request with no body.
            this._formBody = dict;

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
        }

        public EndpointMessageDRResponse Execute()
        {
            _logger.DebugFormat(">>> Enter: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);

            // Reading Status here may run refreshStatus; any result other than Success stops the
            // call before a request is built.
            if (this.Status != EndpointMessageDRStatus.Success)
            {
                throw new InvalidOperationException("EndpointMessageDRStatus Not Success");
            }

            // Blocks the calling thread until the async request finishes; ConfigureAwait(false)
            // inside invoke keeps its continuations off the caller's synchronization context,
            // which the blocked thread could not service.
            var result = this.invoke().ConfigureAwait(false).GetAwaiter().GetResult();

            _logger.DebugFormat("<<< Leave: {0}.{1}", _typeName, MethodBase.GetCurrentMethod().Name);
            return result;
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure: API config, SaaS
        /// account, AD sync, then service URL, token, expiry and permission. The status therefore
        /// names the earliest problem found. With syncAccessConfig true the access settings come
        /// from SyncAccessConfig, otherwise from GetAccessConfig.
        /// </summary>
        private void refreshStatus(bool syncAccessConfig = false)
        {
            try
            {
                _apiConfig = _configurationWrapper.GetApiConfig(_apiType);
                if (_apiConfig == null)
                {
                    _status = EndpointMessageDRStatus.ApiNotSupported;
                    return;
                }

                if (_configurationWrapper.GetSaasAccountStatus() == false)
                {
                    _status = EndpointMessageDRStatus.SaaSAccountNotFound;
                    return;
                }

                if (_configurationWrapper.GetADSyncStatus() == false)
                {
                    _status = EndpointMessageDRStatus.AdSyncFail;
                    return;
                }

                if (syncAccessConfig)
                {
                    _accessConfig = _configurationWrapper.SyncAccessConfig(_apiType);
                }
                else
                {
                    _accessConfig = _configurationWrapper.GetAccessConfig(_apiType);
                }

                if (_accessConfig == null || String.IsNullOrWhiteSpace(_accessConfig.ServiceUrl))
                {
                    _status = EndpointMessageDRStatus.ServiceUrlFail;
                    return;
                }

                if (String.IsNullOrWhiteSpace(_accessConfig.AccessToken))
                {
                    _status = EndpointMessageDRStatus.AccessTokenFail;
                    return;
                }

                if (_accessConfig.IsExpired == true)
                {
                    _status = EndpointMessageDRStatus.AccessTokenExpired;
                    return;
                }

                if (_accessConfig.HasPermission == false)
                {
                    _status = EndpointMessageDRStatus.AccessTokenPermissionFail;
                    return;
                }

                _status = EndpointMessageDRStatus.Success;
            }
            finally
            {
                // Logged in finally so the resulting status is recorded on every return path.
                _logger.DebugFormat("___{0}.{1}___: EndpointMessageDRStatus = {2}", _typeName, MethodBase.GetCurrentMethod().Name, _status.ToString());
            }
        }

        /// <summary>
        /// Joins service URL and API path with exactly one slash, so a ServiceUrl ending in "svc/"
        /// and a Path of "/items" give "svc/items". Values from _queryString are merged into any
        /// query already in the path, and a key already present keeps its value. For example, Path
        /// "items?x=1" with {x:2, y:3} yields x=1&amp;y=3.
        /// </summary>
        private Uri parseRequestUrl()
        {
            var serviceUrl = _accessConfig.ServiceUrl.TrimEnd('/');
            var path = _apiConfig.Path.TrimStart('/');
            _logger.DebugFormat("___{0}.{1}___: serviceUrl = {2}", _typeName, MethodBase.GetCurrentMethod().Name, serviceUrl);
            _logger.DebugFormat("___{0}.{1}___: path = {2}", _typeName, MethodBase.GetCurrentMethod().Name, path);

            var builder = new UriBuilder($"{serviceUrl}/{path}");
            if (_queryString != null)
            {
                var query = HttpUtility.ParseQueryString(builder.Query);
                foreach (var kv in _queryString)
                {
                    _logger.DebugFormat("___{0}.{1}___: try add key [{2}]", _typeName, MethodBase.GetCurrentMethod().Name, kv.Key);

                    if (!query.AllKeys.Contains(kv.Key))
                    {
                        query[kv.Key] = kv.Value;
                        _logger.DebugFormat("___{0}.{1}___: add [{2}] success", _typeName, MethodBase.GetCurrentMethod().Name, kv.Key);
                    }
                }
                // ToString on the collection returned by ParseQueryString produces the URL-encoded
                // key=value form.
                builder.Query = query.ToString();
            }

            return builder.Uri;
        }

        /// <summary>
        /// Caller headers go first and Authorization is assigned last, so the request carries the
        /// bearer token from the access configuration. Headers.Add accepts only request headers; a
        /// content header name such as Content-Type throws.
        /// </summary>
        private void setHeaders(HttpRequestMessage httpRequestMessage)
        {
            if (_headers != null)
            {
                foreach (var kv in this._headers)
                {
                    httpRequestMessage.Headers.Add(kv.Key, kv.Value);
                }
            }

            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this._accessConfig.AccessToken);
        }

        /// <summary>
        /// Fields are sent URL-encoded as application/x-www-form-urlencoded; with no form body the
        /// request has no content.
        /// </summary>
        private void setContent(HttpRequestMessage httpRequestMessage)
        {
            if (_formBody != null)
            {
                httpRequestMessage.Content = new FormUrlEncodedContent(this._formBody);
            }
        }

        /// <summary>
        /// Sends at most two requests. The first pass runs with both flags false. A 401 then
        /// triggers refreshStatus(true); if that yields Success, canRetry is set and continue jumps
        /// to the loop condition, which starts a second pass. That pass sets haveTried, so a second
        /// 401 is returned as is. If the refresh fails, the first 401 response is returned and
        /// _status keeps the failure, so later Execute calls throw.
        /// </summary>
        private async Task<EndpointMessageDRResponse> invoke()
        {
            EndpointMessageDRResponse result = null;
            bool canRetry = false, haveTried = false;

#pragma warning disable S2583    // "canRetry" and "haveTried" should not always be "false"
            try
            {
                do
                {
                    _logger.DebugFormat("___{0}.{1}___: canRetry = {2}", _typeName, MethodBase.GetCurrentMethod().Name, canRetry);
                    _logger.DebugFormat("___{0}.{1}___: haveTried = {2}", _typeName, MethodBase.GetCurrentMethod().Name, haveTried);

                    // True only at the start of the retry pass; clearing canRetry here makes the
                    // loop condition false after this pass.
                    if (canRetry == true && haveTried == false)
                    {
                        canRetry = false;
                        haveTried = true;
                    }

                    // Rebuilt on each pass because the refresh may have replaced _accessConfig and
                    // its ServiceUrl.
                    var requestUrl = this.parseRequestUrl();

                    _logger.DebugFormat("___{0}.{1}___: requestMethod = {2}", _typeName, MethodBase.GetCurrentMethod().Name, this._apiConfig.Method.ToString());
                    _logger.DebugFormat("___{0}.{1}___: requestUrl = {2}", _typeName, MethodBase.GetCurrentMethod().Name, requestUrl.ToString());

                    // A new message is built for the retry, since HttpClient refuses to send the
                    // same HttpRequestMessage twice.
                    using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(this._apiConfig.Method, requestUrl))
                    {
                        setHeaders(httpRequestMessage);
                        setContent(httpRequestMessage);

                        var httpResponseMessage = await _httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);

                        _logger.DebugFormat("___{0}.{1}___: statusCode = {2}", _typeName, MethodBase.GetCurrentMethod().Name, (int)httpResponseMessage.StatusCode);

                        if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized && haveTried == false)
                        {
                            this.refreshStatus(true);
                            // _status is no longer null after refreshStatus, so this reads the
                            // fresh result without triggering another refresh.
                            if (this.Status == EndpointMessageDRStatus.Success)
                            {
                                canRetry = true;
                                continue;
                            }
                        }

                        var responseBody = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);

                        _logger.DebugFormat("___{0}.{1}___: responseBody = {2}", _typeName, MethodBase.GetCurrentMethod().Name, responseBody);

                        // Headers come from the response message only; content headers such as
                        // Content-Type are not part of this dictionary.
                        result = new EndpointMessageDRResponse
                        {
                            HttpStatusCode = httpResponseMessage.StatusCode,
                            Headers = httpResponseMessage.Headers.ToDictionary(x => x.Key, x => x.Value),
                            Body = responseBody
                        };
                    }
                } while (canRetry == true && haveTried == false);

                return result;
            }
            catch (TaskCanceledException e)
            {
                // HttpClient reports its timeout as TaskCanceledException; it is rethrown as a
                // WebException with Timeout status, with the original kept as inner exception.
                throw new WebException("Request Timeout", e, WebExceptionStatus.Timeout, null);
            }
            finally
            {
                // Runs on success and on failure; result is null when an exception escaped.
                _logger.DebugFormat("___{0}.{1}___: method result = {2}", _typeName, MethodBase.GetCurrentMethod().Name, JsonConvert.SerializeObject(result));
            }
#pragma warning restore S2583    // "canRetry" and "haveTried" should not always be "false"
        }
    }
}
