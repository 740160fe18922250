/*
 * Sends one request to many servers at once and sorts their replies into success and error lists.
 * Send checks HttpApiMethod and the Servers list. SendMessage then runs a background task that
 * calls PreSendRequest once per server to build a connector and start it without waiting for the
 * reply. When setup ends, PostSendRequest blocks on m_allDone, with TimeoutCallback registered for
 * the configured timeout. CollectWebResponses then classifies each connector by its status and by
 * the helper's AD-list success check of its content; failures surface as BaseApiError codes.
 */
using Core.Common.CommonDefinition.CommandSetting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Response;
using Core.Utility.BaseUtil.WebConnector;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Utility.ServerMsgSender.Interface;
using System.Threading.Tasks;
using Core.Common.CommonDefinition.Extensions;
using Core.Common.CommonDefinition.Log;

namespace Core.Utility.ServerMsgSender
{
	public class ADListCmMsgSender : AServerMsgSender
	{
		private const string CATEGORY = "/Utility/ServerMsgSender/ADListCmMsgSender/";
		private const string KEY = "Timeout";

		private static readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

		private readonly ICookieUtil m_cookieUtil = CommandUtilFactory.CreateCookieUtil();
		private readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();
		private readonly IConfigUtil m_configUtil = CommandUtilFactory.CreateConfigUtil();
		
		public ADListCmMsgSender() : base()
		{
			// GetDefaultConfig gets DEFAULT_TIMEOUT_MILLISECOND as its fallback text, and
			// Convert.ToInt32 throws FormatException on a non-numeric setting, so a bad value
			// stops construction.
			m_defaultTimeout = Convert.ToInt32(m_configUtil.GetDefaultConfig(CATEGORY, KEY, Convert.ToString(DEFAULT_TIMEOUT_MILLISECOND)));
		}
			
		// multiple connection from serial element per execution
		public override ParmDictionary Send( ParmDictionary parms )
		{
			m_log.Debug(">>");

			m_parms = parms;

			List<TMCMServerEntity> servers;
			List<ParmDictionary> successResp;
			List<ParmDictionary> errorResp;
			ParmDictionary result = new ParmDictionary();
			
			try
			{
				string httpMethod = parms.GetString("HttpApiMethod");

				if ( string.IsNullOrEmpty(httpMethod) )
				{
					m_log.Error("<< Payload.httpApiMethod undefined!");
					throw new BaseApiError(CMEFErrorCode.InvalidParameter, "Payload.httpApiMethod undefined!");
				}

				// [ServerEntity, ServerVersion, IPAddress, Port, ProductCode, ProductVersion, Productbuild, ServerDisplayName, ServerTUID]
				servers = parms.GetTMCMServerEntityList("Servers");

				// The server count is kept in the inherited m_maxCount; an empty Servers list,
				// with Count 0, takes the NoTargetServers branch instead of SendMessage.
				m_maxCount = servers.Count;

				if ( m_maxCount > 0 )
				{
					SendMessage(httpMethod, servers, parms, out successResp, out errorResp);
				}
				else
				{
					m_log.Error("<< Invalid Parms - There are no alive servers / There are no target servers");
					throw new BaseApiError(CMEFErrorCode.NoTargetServers, "There are no alive servers / There are no target servers");
				}

				result
					.SetParmDictionaryList("Response", successResp)
					.SetParmDictionaryList("ErrorResponse", errorResp)
					.SetString("HttpApiMethod", httpMethod)
					.SetBool("IsStreamingQuery", false)
					.SetBool("IsCmResp", true);
			}
			catch (BaseApiError)
			{
				// BaseApiError passes through unchanged, so codes such as InvalidParameter or
				// NoTargetServers reach the caller; only other exceptions are wrapped below as
				// UnknownError.
				throw;
			}
			catch (Exception e)
			{
				throw new BaseApiError(CMEFErrorCode.UnknownError, "Cannot connect to servers", e);
			}
			
			m_log.Debug(string.Format("<< result={0}", result.ToString()));
			return result;
		} // end of send()
	  
	  
		public override AWebConnector PreSendRequest( 
			string httpMethod, TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1 )
		{
			m_log.Debug(">>");
			
			// Request.Url is required: with no Url entry url is null, and at the latest
			// url.Contains below throws, which the task in SendMessage turns into UnknownError.
			string url = (string)reqJsonObj["Url"];
			string reqContent = GetQueryStrContentByRequest(reqJsonObj);		
			// The address is built from the generic query-string encoding; the IOCBackend swap
			// below happens afterwards, so it changes only the Content sent and not this address.
			string ipAddress = m_helper.GetCmServerAddress(serverEntity.Protocol, serverEntity.Host, serverEntity.Port, url, httpMethod, reqContent);
			
			CookieContainer cookieContainer = m_cookieUtil.GetCookieContainer(ipAddress, currentHttpContext);
			m_log.Debug(string.Format("CookieContainer={0}", cookieContainer.ToString()));
			
			string contentType = GetContentType(httpMethod, url);
			// Example: a POST to a url containing IOCBackend re-encodes the body with the
			// IOCBackend encoder, while a GET to the same url keeps the generic encoding.
			if ( url.Contains("IOCBackend") && httpMethod.ToUpper() == "POST" )
			{
				reqContent = GetQueryStrContentByRequestForIOCBackend(reqJsonObj);				
			}
			
			m_log.Debug( string.Format("[ipAddress]={0};[serverId]={1}", ipAddress, serverEntity.ServerID) );
			
			// The same parms dictionary is reused for every server, so each call overwrites the
			// URL, IpAddress, Content and ServerEntity left by the previous server before
			// BuildRequest reads them.
			parms
				.SetString("URL", url)
				.SetString("IpAddress", ipAddress)
				.SetString("Content", reqContent)
				.SetInt("TimeOut", m_defaultTimeout)
				.SetString("HttpMethod", httpMethod)
				.SetString("ContentType", contentType)
				.SetTMCMServerEntity("ServerEntity", serverEntity);
			
			AWebConnector connector = WebConnectorFactory.CreateDefaultWebConnector(null);
			
			// The connector gets the inherited WebResponseCallback for replies, this class's
			// BuildErrorJsonResponse and the inherited BuildOfflineJsonResponse for failures, and
			// the per-address cookies.
			connector.BuildRequest(
				parms, new WebCallback(WebResponseCallback), new BuildErrorJsonResponseFunc(BuildErrorJsonResponse), new BuildOfflineJsonResponseFunc(BuildOfflineJsonResponse),
				cookieContainer);
			
			return connector;
		} // end of PreSendRequest()
    
    
		public override async Task<bool> SendRequestAsync(AWebConnector connector)
		{
			m_log.Debug(">>");
			return await connector.SendRequestAsync();
		}


		public override void PostSendRequest( 
			ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses )
		{			
			m_log.Debug(">>");

            // start in asynchronous mode asynchronously and return immediately.
            m_waitHandle = ThreadPool.RegisterWaitForSingleObject(m_allDone, new WaitOrTimerCallback(TimeoutCallback), connectors, m_defaultTimeout, true);
			// The registration above runs TimeoutCallback once, with connectors as its state,
			// either when m_allDone is signalled or when m_defaultTimeout milliseconds pass first;
			// WaitOne itself has no timeout.
			m_allDone.WaitOne(); // waiting for all connections ...
            m_waitHandle.Unregister(null);

            m_log.Debug("Finish ...");

			// build response
			CollectWebResponses(parms, connectors, out successResponses, out errorResponses);
		}
		
		// For TMCM server
		// Multi-threads for each server - AD list
		public void SendMessage( 
			string httpMethod,
			List<TMCMServerEntity> servers, 
			ParmDictionary parms,
			out List<ParmDictionary> successResponses,
			out List<ParmDictionary> errorResponses
			)
		{
			List<AWebConnector> connectors = new List<AWebConnector>();
			AWebConnector connector = null;
			string httpMethod0 = httpMethod;
			ParmDictionary param0 = parms;
			JObject request = param0.GetJObject("Request");
			// HttpContext.Current is bound to the request thread and is typically null inside
			// Task.Run, so it is read here and handed to each PreSendRequest.
			HttpContext currentHttpContext = HttpContext.Current;
			
			Task task = Task.Run(() =>
			                     {
				                     try
				                     {
					                     // initalization each ServerConnector
					                     foreach ( TMCMServerEntity server in servers ) // for each server
					                     {
						                     // new JObject(request) makes a deep copy, so changes
						                     // to one server's request object cannot leak into the
						                     // next server's request.
						                     connector = PreSendRequest(httpMethod0, server, param0, new JObject(request), currentHttpContext);
						                     
						                     if ( connector != null )
						                     {
							                     connectors.Add(connector);
							                     // Wait(0) returns at once and does not wait for the
							                     // reply; if the send task has already faulted, its
							                     // exception is thrown here and becomes UnknownError
							                     // below.
							                     SendRequestAsync(connector).Wait(0);
						                     }
					                     }
					                     
					                     // Send has already rejected an empty server list, so this
					                     // branch is reached only when every PreSendRequest
					                     // returned null.
					                     if ( connectors.Count <= 0 )
					                     {
						                     m_log.Error("<< There are no target servers");
						                     throw new BaseApiError(CMEFErrorCode.NoTargetServers, "There are no target servers");
					                     }
				                     }
				                     catch (BaseApiError)
				                     {
					                     throw;
				                     }
				                     catch (Exception ex)
				                     {
					                     m_log.Error(string.Format("<< Exception={0}", ex.Message));
					                     throw new BaseApiError(CMEFErrorCode.UnknownError, "Send Message Failed", ex);
				                     }
			                     });
			                     		
			// Waits until the requests are set up, not for
			// their replies; a fault from the task is logged and rethrown.
			m_log.TryCatchLogThrow(() => task.Wait()); // blocking main thread (asynchronous)
						
			// Runs on the calling thread after setup only; replies may still be arriving, which is
			// why PostSendRequest blocks on m_allDone.
			PostSendRequest(param0, connectors, out successResponses, out errorResponses);
		}
		
		protected string GetContentType(string httpApiMethod, string url)
		{
			// ToUpper makes the check case-insensitive, so "get" yields application/json; a POST
			// to an IOCBackend url also gets JSON, and any other case gets
			// application/x-www-form-urlencoded.
			if ( httpApiMethod.ToUpper() == "GET" )
			{
				return "application/json";
			}
			if ( url.Contains("IOCBackend") )
			{
				return "application/json";
			}
			return "application/x-www-form-urlencoded";
		} // end of GetContentType()
		
		protected string GetQueryStrContentByRequest(JObject reqJsonObj)
		{
			return m_requestUtil.GetQueryStrRequestData(reqJsonObj);
		}
		
		protected string GetQueryStrContentByRequestForIOCBackend(JObject reqJsonObj)
		{
			return m_requestUtil.GetQueryStrRequestDataForIOCBackend(reqJsonObj);
		}


        // handles multi-scenarios of each TMCM server
		protected override void CollectWebResponses( 
			ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses )
		{
			m_log.Debug(">>");
			
			ParmDictionary result = new ParmDictionary();
			JObject NullObj = new JObject();
			
			successResponses = new List<ParmDictionary>();
			errorResponses = new List<ParmDictionary>();
			
			// Each connector lands in at most one list: Completed with content the helper accepts
			// as an AD-list success goes to success; anything else goes to errors, except that a
			// Response deeply equal to an empty object {} is dropped from both.
			foreach ( AWebConnector connector in connectors )
			{
				if ( connector.Status.Equals(ConnectorStatus.Completed) && m_helper.IsSuccessADCmResponseContent(connector.Response) )
				{
					successResponses.Add(
						new ParmDictionary()
						.SetJObject("Response", connector.Response)
						.SetString("ServerGuid", connector.ServerId)
						.SetString("ServerDisplayName", connector.ServerDisplayName)
						.SetBool("IsCmResp", true)
					);
				}
				// failed request or no response or any exceptions happened
				else if ( !JToken.DeepEquals(connector.Response, NullObj) )
				{
					// no response for failed request
					// status for network/time-out exceptions : Timeout, ProtocolError
					JObject tmp = (connector.Status.Equals(ConnectorStatus.Completed)) ? BuildPluginErrorResponse(connector.Response, connector.ServerDisplayName, connector.ServerId) : connector.Response;
					
					// A Completed connector reached its server but failed the content check, so
					// its body is rewrapped by BuildPluginErrorResponse; for any other status the
					// Response is kept as it is.
					errorResponses.Add(
						new ParmDictionary()
						.SetJObject("Response", tmp)
						.SetString("ServerGuid", connector.ServerId)
						.SetString("ServerDisplayName", connector.ServerDisplayName)
						.SetBool("IsCmResp", true)
					);
				}				
			}  // end of foreach
		} // end of CollectWebResponses()
		
		protected override JObject BuildPluginErrorResponse(JObject resp, string serverName, string serverTuid)
		{
			// httpCode is fixed at 200 because only Completed connectors come here; the real
			// failure travels in statusCode and message, read from Meta.ErrorCode and
			// Meta.ErrorMsg of the body.
			ErrorServerResponseContent obj = new ErrorServerResponseContent()
			{
				httpCode = (int)HttpStatusCode.OK, // forced
				serverName = serverName,
				serverGuid = serverTuid
			};
			
			// forced - query MIS meta to build new error message
			int statusCode;
			string msg;
			
			// despite the http status is successful, the response content should be checked!!!
			m_helper.GetCmErrorCodeFromResponse(resp, "Meta.ErrorCode", "Meta.ErrorMsg", out statusCode, out msg);
			
			obj.statusCode = statusCode;
			obj.codeType = (int)ResponseContentCodeType.CmErrorCode;
			obj.message = msg;
			obj.content = resp;
			
			JObject result = JObject.FromObject(obj);
			m_log.Debug(string.Format("<< [errorObj]={0}", result.ToString(Formatting.None)));
			return result;
		} // end of BuildPluginErrorResponse()
		
				
		// this type should not call its own properties
		// action - return essentially successful response - only called by subclass internally - e.g. 'AServerMsgSender.CollectWebResponses()'
		public override JObject BuildErrorJsonResponse( 
			string content, string serverName, string serverTuid, HttpStatusCode status, string msg = "" )
		{
			// PreSendRequest passes this to the connector as a delegate, so it builds the error
			// JSON for a failed request from the raw body and the HTTP status.
			m_log.Debug(">>");
			
			JObject response = new JObject();
			
			// A body that is not valid JSON is replaced by an empty object, so the Meta lookup
			// below still runs and the raw text is not kept.
			if ( !m_helper.TryParseJObject(content, ref response) )
			{
				// leverage default connector
				response = JObject.Parse("{}");
			}

			// Unlike BuildPluginErrorResponse, httpCode here is the real HTTP status and no
			// serverGuid is set.
			ErrorServerResponseContent respContent = new ErrorServerResponseContent()
			{
				httpCode = (int)status,
				serverName = serverName
				// since 1.6.2 - without serverGuid response
			};

			// despite the http status is successful, the response content should be checked!!!
			int statusCode;
			string altMsg;
			m_helper.GetCmErrorCodeFromResponse(response, "Meta.ErrorCode", "Meta.ErrorMsg", out statusCode, out altMsg);			
			respContent.statusCode = statusCode;
			respContent.codeType = (int)ResponseContentCodeType.CmErrorCode;
			respContent.message = altMsg;
			respContent.content = response;
			
			JObject obj = JObject.FromObject(respContent);
			
			m_log.Debug(string.Format("<< [response]={0}", obj.ToString(Formatting.None)));
			
			return obj;
		} // end of BuildErrorJsonResponse()
	} // end of ADListCmMsgSender
} // end of namespace
