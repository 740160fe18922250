/*
 * Exposes a PUT action that adds a user-defined suspicious object for the signed-in user. It
 * answers at api/SuspiciousObjects/UserDefinedSO/ and, through the "~" absolute route, at
 * api/v1/SuspiciousObjects/UserDefinedSO/. The action reads the user from the request principal
 * and hands the request's param to UserDefinedSOService. It then turns the outcome into a
 * ResponseEntity through RestfulResponseHelperService. Failures inside the try block, including
 * exceptions, become error codes in the response body.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Web.Http;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPIUserDefinedSOUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Controllers
{
    // prefix cannot be v2, because windows check the web path.
    [RoutePrefix("api/SuspiciousObjects")]
    public class SuspiciousObjectsController : AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.CalledorBaseApiController
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(SuspiciousObjectsController));

        #region UserDefinedSO Action
        /// <summary>
        /// Add User-defined Suspicious Object
        /// </summary>
        /// <param name="requestJson">request msg body</param>
        /// <returns>success: 200 OK / failure : refer to the list of E.C.B Error Code</returns>
        [Route("UserDefinedSO/")]
        [Route("~/api/v1/SuspiciousObjects/UserDefinedSO/")]
        [HttpPut]
        public ResponseEntity AddUserDefinedSO([FromBody]UDSORequest<UDSOEntity> requestJson)
        {
            // Assumes the base controller's authentication has already set a CalledorPrincipal;
            // any other principal type makes this line throw before the try block.
            var userInfo = (User as CalledorPrincipal).UserInfo;

            m_Logger.DebugFormat("__{0}__: {1}: Enter Function. ", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            var restfulResponseHelperService = new RestfulResponseHelperService();
            // This call sits outside the try, so an exception here is not turned into the
            // system-error response below.
            restfulResponseHelperService.CreateCtrlObject(userInfo, ControllerName, ActionName, Method);
            try
            {
                #region Parameter Validation
                // Parameter is null
                if (requestJson.param == null)
                {
                    // A body without param is answered with MSG_RET_USERID_ERROR, the same code
                    // the service uses for failed validation or conversion. If the body is missing
                    // entirely, requestJson itself is null and the test above throws, ending in
                    // the system-error response.
                    restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.MSG_RET_USERID_ERROR, string.Empty));
                    m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
                    return restfulResponseHelperService.Response;
                } 
                #endregion

                var uDSOService = new UserDefinedSOService();
                var request = requestJson.param;
                // Starts at 0 so that a false result with no code set can be told apart from a
                // code the service supplied.
                GeneralError udsoErrorCode = 0;
                if (uDSOService.AddUserDefinedSOtoServer(userInfo, request, ref udsoErrorCode))
                {
                    restfulResponseHelperService.CreateResponseData(null, null);
                }
                else
                {
                    if (udsoErrorCode != 0)
                    {
                        // Enum.Parse of the value's own ToString text gives back the same value,
                        // so the service's code is passed on unchanged.
                        restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService((GeneralError)Enum.Parse(typeof(GeneralError), udsoErrorCode.ToString()), string.Empty));
                    }

                    // E_FAIL_TO_SEND
                    else
                    {
                        // Reached when the service returns false with code 0, which happens when
                        // the server's reply carries ErrorCode 0. This branch answers with
                        // MSG_RET_INVALID_EXPIRY_TIME.
                        restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.MSG_RET_INVALID_EXPIRY_TIME, string.Empty));                       
                    }

                }
            }
            // exception catch
            catch (Exception e)
            {
                // Also catches exceptions from the service, such as a reply JObject.Parse cannot
                // read, and answers with MSG_RET_SYSTEM_ERROR.
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                restfulResponseHelperService.CreateResponseData(null, new RestfulInnerExceptionService(GeneralError.MSG_RET_SYSTEM_ERROR, string.Empty));

            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, MethodBase.GetCurrentMethod().Name);
            return restfulResponseHelperService.Response;

        } 
        #endregion

    }
}
