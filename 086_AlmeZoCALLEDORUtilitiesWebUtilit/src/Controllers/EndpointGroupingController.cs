/*
 * Serves GET api/inventoryview/endpointgrouping/getmemberlist. The handler copies the caller's
 * user info into a new EndpointGroupingService, gets the endpoint member list from it, and wraps
 * that list with RestfulResponseHelperService together with controller, action and method data.
 * Any exception is logged, and the client gets a 500 response with a general internal error.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Controllers
{
    [RoutePrefix("api/inventoryview/endpointgrouping")]
    public class EndpointGroupingController : CalledorBaseApiController
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(EndpointGroupingController));

        [HttpGet]
        [Route("getmemberlist")]
        public CALLEDORUtilities.RestfulServiceUtility.NET.Shared.ResponseEntity GetMemberList()
        {
            EndpointGroupingService appGroupingService = new EndpointGroupingService();
            try
            {
                // The cast assumes the authenticated principal is a CalledorPrincipal; any other
                // principal throws and falls into the catch below.
                appGroupingService.UserInfo = ((CalledorPrincipal)this.User).UserInfo;
                GroupingResponse getMemberResponse = appGroupingService.GetMemberList();
                // No second value is passed to the response helper here; the grouping response is
                // the only payload.
                RestfulResponseHelperService go = new RestfulResponseHelperService(getMemberResponse, null);
                go.CreateCtrlObject(appGroupingService.UserInfo, base.ControllerName, base.ActionName, base.Method);
                return go.Response;
            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.ToString());
                // The exception's details only go to the log; the client receives only the generic
                // internal error.
                throw GenerateRestfulErrorException(HttpStatusCode.InternalServerError, CALLEDORUtilities.RestfulServiceUtility.NET.Shared.GeneralError.Internal, null);
            }
        }

    }
}
