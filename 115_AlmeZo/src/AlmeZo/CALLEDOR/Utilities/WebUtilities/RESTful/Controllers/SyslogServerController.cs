/*
 * Exposes Web API routes under api/syslogbackend/syslogserver to read and update syslog server
 * settings, test a connection and validate input. Each action takes the logged-in user from the
 * CalledorPrincipal and sets up a RestfulResponseHelperService with the controller, action and
 * method. It then hands the work to a service and wraps the result, or an error code, in the
 * helper's ResponseEntity. Actions that carry a body first pull the JSON value under the "param"
 * key out of it and pass that on as a JSON string. Exceptions inside the try blocks are logged and
 * answered as internal server errors instead of reaching the client.
 */
using System.Linq;
using System.Net.Http;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using GeneralError = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError;
using System.Web.Http;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Controllers
{
    /**
 * @ingroup backend_web_api_libs
 * @brief This is used rounting-enable backend wep-api of Syslog Setting of CALLEDOR.
 * 
 * @ingroup backend_web_api_libs
 * @verbatim
   1. GET /webapp/api/syslogbackend/syslogserver/settings
      - Get list of Syslog server settings.
   2. POST /webapp/api/syslogbackend/syslogserver/settings/{serverId}        
      - Update the setting of  Syslog server setting according *serverId*
   3. POST /webapp/api/syslogbackend/syslogserver/testconnection/      
      - Test the connection to Syslog server
   @endverbatim 
 */

    /// <summary>
    ///  Controller to provide REST service of Syslog server setting .
    /// </summary>
    [RoutePrefix("api/syslogbackend/syslogserver")]
    public class SyslogServerController : CalledorBaseApiController
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(SyslogServerController));

        /// <summary>
        /// Only the top-level body property with this name is forwarded to the services.
        /// </summary>
        private readonly string m_Key4RequestData = "param"; // here must be the same as name of REST Request parameter.

        /// <summary>
        /// Returns the value of the named top-level property, serialized again to a JSON string;
        /// for example, body {"param":{"Port":514}} gives "{\"Port\":514}". A form-data body, or a
        /// body that deserializes to null, gives an empty string. A JSON body without the property
        /// makes First() throw, and the calling actions catch that as an internal server error.
        /// </summary>
        private string GetParametersFromHttpRequestBody(string key4RequestData)
        {
            string httpRequestParam = string.Empty;

            // The content type could be JSON format.
            if (!Request.Content.IsFormData())
            {
                httpRequestParam = string.Empty;
                // Blocks on the async body read through .Result.
                var strResult = JsonConvert.DeserializeObject<JObject>(Request.Content.ReadAsStringAsync().Result);

                if (strResult != null)
                {
                    httpRequestParam = JsonConvert.SerializeObject(strResult.Properties().Where(
                       p => p.Name == key4RequestData).First().Value);
                }
            }

            return httpRequestParam;
        }

        /// <summary>
        /// Each request gets a new service that carries the calling user.
        /// </summary>
        private SyslogServerSettingService GenerateSyslogServerSettingHandler(CALLEDOR_MembershipUser userInfo)
        {
            var logonObj = new SyslogServerSettingService
            {
                UserInfo = userInfo
            };
            return logonObj;
        }


        [Route("settings")]
        [HttpGet]
        public ResponseEntity GetAllSyslogServerSettings()
        {
            // If the principal is not a CalledorPrincipal, the as-cast yields null and reading
            // UserInfo throws. This line sits outside the try block, so that exception is not
            // turned into an error response.
            CALLEDOR_MembershipUser user = (User as CalledorPrincipal).UserInfo;
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function with login user={2}, user guid={3}", GetType().Name, MethodBase.GetCurrentMethod().Name, user.UserName, user.UserGuid);

            var restfulHelper = new RestfulResponseHelperService();
            // Records the user, controller, action and HTTP method in the helper before any
            // response data is created.
            restfulHelper.CreateCtrlObject(user, ControllerName, ActionName, Method);

            try
            {
                var response = GenerateSyslogServerSettingHandler(user).GetAllSettings();
                // An empty list is reported as ERROR_RESTFUL_DATA_NOT_AVAILABLE with no data, not
                // as an empty success.
                if (response.SyslogServerSettings.Count == 0)
                {
                    restfulHelper.CreateResponseData(
                     null,
                     new RestfulInnerExceptionService(
                         GeneralError.ERROR_RESTFUL_DATA_NOT_AVAILABLE)
                    );
                }
                else
                {
                    restfulHelper.CreateResponseData(
                        response);
                }

                // Success returns here, so the leave-function debug log below runs only after an
                // exception.
                return restfulHelper.Response;

            }
            catch (System.Exception e)
            {
                m_Logger.ErrorFormat(
                "__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                restfulHelper.CreateResponseData(null,
                     new RestfulInnerExceptionService(
                         GeneralError.ERROR_RESTFUL_INTERNAL_SERVER_ERROR)
                 );
            }
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return restfulHelper.Response;

        }

        [Route("settings/{serverId}")]
        [HttpPost]
        public ResponseEntity UpdateSyslogServerSetting(string serverId)
        {
            CALLEDOR_MembershipUser user = (User as CalledorPrincipal).UserInfo;
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function with login user={2}, user guid={3}", GetType().Name, MethodBase.GetCurrentMethod().Name, user.UserName, user.UserGuid);

            var restfulHelper = new RestfulResponseHelperService();
            restfulHelper.CreateCtrlObject(user, ControllerName, ActionName, Method);
            try
            {
                var handler = GenerateSyslogServerSettingHandler(user);
                // The "param" value is passed on unparsed; the service decides how to read the new
                // setting from it.
                var httpRequestParam = GetParametersFromHttpRequestBody(m_Key4RequestData);

                // serverId comes straight from the route segment.
                var response = handler.UpdateSettingByServerId(serverId, httpRequestParam);
                restfulHelper.CreateResponseData(response);
                return restfulHelper.Response;

            }
            catch (System.Exception e)
            {
                m_Logger.ErrorFormat(
                 "__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                restfulHelper.CreateResponseData(null,
                     new RestfulInnerExceptionService(
                         GeneralError.ERROR_RESTFUL_INTERNAL_SERVER_ERROR)
                 );
            }
            // Reached only after an exception, because success returns inside the try.
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return restfulHelper.Response;

        }



        [Route("testconnection/")]
        [HttpPost]
        public ResponseEntity TestSyslogServerConnection()
        {
            CALLEDOR_MembershipUser user = (User as CalledorPrincipal).UserInfo;
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function. ", GetType().Name, MethodBase.GetCurrentMethod().Name);

            var restfulHelper = new RestfulResponseHelperService();
            restfulHelper.CreateCtrlObject(user, ControllerName, ActionName, Method);

            try
            {
                // This service is created without the user, unlike the settings service.
                var handler = new SyslogServerTestConnectService();
                var httpRequestParam = GetParametersFromHttpRequestBody(m_Key4RequestData);

                // The boolean alone decides between an empty success and
                // ERROR_RESTFUL_CONNECTTION_FAILED.
                var connected = handler.TestConnectionToServer(httpRequestParam);
                m_Logger.DebugFormat("__{0}__: {1}: Connect:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, connected);
                if (connected)
                {
                    // A successful test carries no data, only the absence of an error.
                    restfulHelper.CreateResponseData(null);
                }
                else
                {
                    restfulHelper.CreateResponseData(null,
                        new RestfulInnerExceptionService(
                         GeneralError.ERROR_RESTFUL_CONNECTTION_FAILED)
                 );
                }
            }
            catch (System.Exception e)
            {
                m_Logger.ErrorFormat(
                  "__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                restfulHelper.CreateResponseData(null,
                     new RestfulInnerExceptionService(
                         GeneralError.ERROR_RESTFUL_INTERNAL_SERVER_ERROR)
                 );
            }
            // Unlike the other actions, success, a failed connection and an exception all fall
            // through to this single return.
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return restfulHelper.Response;
        }

        [Route("settings/{serverId}/InputDataValidation")]
        [HttpPost]
        public ResponseEntity InputDataValidation(string serverId)
        {
            CALLEDOR_MembershipUser user = (User as CalledorPrincipal).UserInfo;
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function with login user={2}, user guid={3}", GetType().Name, MethodBase.GetCurrentMethod().Name, user.UserName, user.UserGuid);

            var restfulHelper = new RestfulResponseHelperService();
            restfulHelper.CreateCtrlObject(user, ControllerName, ActionName, Method);
            try
            {
                // The validation service is created without the user, and all requested checks
                // come back together in one response.
                var handler = new SyslogInputDataValidationService();
                var httpRequestParam = GetParametersFromHttpRequestBody(m_Key4RequestData);

                // The route's serverId is passed along with the raw "param" JSON.
                var response = handler.InputDataValidation(serverId, httpRequestParam);
                restfulHelper.CreateResponseData(response);
                return restfulHelper.Response;

            }
            catch (System.Exception e)
            {
                m_Logger.ErrorFormat(
                 "__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                restfulHelper.CreateResponseData(null,
                     new RestfulInnerExceptionService(
                         GeneralError.ERROR_RESTFUL_INTERNAL_SERVER_ERROR)
                 );
            }
            // Reached only after an exception.
            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return restfulHelper.Response;

        }



    }
}
