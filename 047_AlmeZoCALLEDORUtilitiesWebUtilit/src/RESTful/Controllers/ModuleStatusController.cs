/*
 * Serves GET api/policy/modulestatus and returns module status for the calling user. The caller's
 * user info is copied onto a new ModuleService, which loads the data. A
 * RestfulResponseHelperService then wraps the data with the controller, action and method names,
 * and its response is returned. SQL failures and any other exceptions are logged and rethrown as
 * internal-server-error REST errors with separate error codes.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using log4net;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Controllers
{
    [RoutePrefix("api/policy")]
    public class ModuleStatusController : CalledorBaseApiController
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(ModuleStatusController));

        /// <summary>
        /// Get status of each module
        /// </summary>
        [HttpGet]
        [Route("modulestatus")]
        public ResponseEntity GetModuleStatus()
        {
            // A fresh service is built per request, and UserInfo is assigned on it before
            // GetModuleStatus runs.
            ModuleService tmconfService = new ModuleService();

            try
            {
                // The cast assumes the authentication pipeline installed a CalledorPrincipal; any
                // other principal throws InvalidCastException, which the general catch reports as
                // an internal server error.
                tmconfService.UserInfo = ((CalledorPrincipal)User).UserInfo;
                var data = tmconfService.GetModuleStatus();
                var resp_svc = new RestfulResponseHelperService(data, null);
                resp_svc.CreateCtrlObject(tmconfService.UserInfo, ControllerName, ActionName, Method);
                return resp_svc.Response;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                // ToString logs the stack trace, while the client only receives the error code
                // below.
                this.m_Logger.ErrorFormat("__{0}__: {1}: SQL Exception={2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, e.ToString());
                throw GenerateRestfulErrorException(HttpStatusCode.InternalServerError, GeneralError.DatabaseOperationException, null);
            }
            catch (Exception e)
            {
                this.m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, e.ToString());
                throw GenerateRestfulErrorException(HttpStatusCode.InternalServerError, GeneralError.InternalServerError, null);
            }
        }

    }
}
