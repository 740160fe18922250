/*
 * Routes an HTTP API call to the command handler and fills a response helper for the caller.
 * ApiEntry rejects empty bodies, then picks the form parser when form fields exist and the JSON
 * parser otherwise. ProcessAPIRequest runs the chosen parser and passes the parsed URL and request
 * to HttpCmdHandler. It then builds a success or error response from the returned JObject.
 * Exceptions reaching ApiEntry become an error response instead of propagating, and a BaseApiError
 * thrown by command processing is first handed to the auditing post-handler.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;

using Core.Handler.HttpCmdHandler;
using System.Web;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using log4net;
using Core.Handler.RequestHandler.Interface;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Core.Common.CommonDefinition.Response;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Core.Handler.HttpPostCmdHandler.PostAggregation;

namespace Core.Handler.RequestHandler
{
    public class RequestHandler
    {
        readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// Created once per handler with the constructor's user and reused for every request.
        /// </summary>
        HttpCmdHandler.HttpCmdHandler m_cmdHander;
        TMCM_UserInfo m_userInfo;
        readonly RequestHandlerHelper m_helper = new RequestHandlerHelper();

        readonly TsAuditingPostCmdHandler m_auditPostCmdHandler = new TsAuditingPostCmdHandler();
        readonly IRequestUtil m_requestUtil = CommandUtilFactory.CreateRequestUtil();

        public RequestHandler(TMCM_UserInfo user)
        {
            m_userInfo = user;
            m_cmdHander = new HttpCmdHandler.HttpCmdHandler(m_userInfo);

            // Default configuration is loaded each time a RequestHandler is constructed.
            CommandUtilFactory.CreateConfigUtil().LoadDefaultConfigs();
        }

        public void ApiEntry(HttpContext context, ref TMCMRestfulResponseHelperService responseService)
        {
            m_log.Debug(">>");

            HttpRequest incomingRequest = context.Request;

            try
            {

                // A ContentLength of zero is rejected before any parser runs, so a request without
                // a body never reaches command processing.
                if (incomingRequest.ContentLength > 0)
                {
                    // Any form field selects the form parser; otherwise the body is treated as raw
                    // JSON.
                    if (incomingRequest.Form.Count > 0)
                    {
                        ProcessAPIRequest(incomingRequest, new RequestFormDataParser(), ref responseService);
                    }
                    else
                    {
                        ProcessAPIRequest(incomingRequest, new RequestJsonParser(), ref responseService);
                    }
                }
                else
                {
                    m_log.Error("<< Invalid Parms - Payload cannot be empty (content length of the request is 0)");
                    throw new BaseApiError(CMEFErrorCode.INVALID_PARAMETER, "Payload cannot be empty (content length of the request is 0)");
                }
            }
            catch (BaseApiError e)
            {
                m_log.Error(string.Format("<< BaseApiError Exception={0}", e));
                // The error response carries the BaseApiError's own code and message.
                responseService = new ErrorResponseService(e).Build();
            }
            catch (System.Exception e)
            {
                m_log.Error(string.Format("<< Exception={0}", e));
                // Unexpected exceptions are reported with the generic INLINE_SCAN_ERROR_UNKNOWN
                // code and the message "Failed", not their own message.
                responseService = new ErrorResponseService(new BaseApiError(CMEFErrorCode.INLINE_SCAN_ERROR_UNKNOWN, "Failed")).Build();
            }
        }

        public void ProcessAPIRequest(HttpRequest req, RequestParser parser, ref TMCMRestfulResponseHelperService responseService)
        {
            m_log.Debug(">>");

            JObject request = new JObject();
            string url = "";
            // Parsing happens outside the try block, so parse errors go straight to ApiEntry
            // without auditing.
            parser.Parse(req, ref url, ref request);
            JObject sdkResponse = new JObject();
            // Preset so that the audit record carries the unknown-error code if ProcessCommand
            // throws before assigning a result.
            sdkResponse["Code"] = (int)(CMEFErrorCode.INLINE_SCAN_ERROR_UNKNOWN);
            try
            {
                // The command handler receives the method, the parsed URL, the request body, the
                // scheme, the port and an API method derived from the request. Its result is read
                // back from the Response entry.
                sdkResponse = m_cmdHander.ProcessCommand(
                    new ParmDictionary()
                    .SetString("HttpMethod", req.HttpMethod)
                    .SetString("URL", url)
                    .SetJObject("Request", request)
                    .SetString("Protocol", req.Url.Scheme)
                    .SetInt("Port", req.Url.Port)   
                    .SetString("HttpApiMethod", m_requestUtil.GetRequestHttpApiMethod(request)))
                    .GetJObject("Response");
            }catch( BaseApiError )
            {
                // Only a BaseApiError triggers this audit call; other exceptions from
                // ProcessCommand skip it and reach ApiEntry's generic catch.
                m_auditPostCmdHandler.Process( new ParmDictionary()
                        .SetString( "URL", url )
                        .SetJObject( "Request", request )
                        .SetJObject( "Response", sdkResponse )
                        .SetTMCM_UserInfo( "UserInfo", m_userInfo )
                        .SetBool( "IsThrowException", false));
                // Rethrown so ApiEntry builds the error response from the original error.
                throw;
            }

            m_log.Debug(string.Format("Response={0}", sdkResponse.ToString(Formatting.None)));

            // Success depends on the Code field, which RequestHandlerHelper accepts under either
            // of two code enums.
            if (m_helper.IsSuccessResponse(sdkResponse))
            {
                responseService = new SuccessResponseService(sdkResponse).Build();
            }
            else
            {
                responseService = new ErrorResponseService(sdkResponse).Build();
            }
        }

        public void CreateUnSupportActionResponse(ref TMCMRestfulResponseHelperService responseService)
        {
            m_log.Debug(">>");
            // Deserializing an empty JSON object yields an UnSupportActionResponse with its
            // default property values, which becomes the error payload.
            responseService = new ErrorResponseService(JObject.FromObject(JsonConvert.DeserializeObject<UnSupportActionResponse>("{}"))).Build();
        }
    }
}
