using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    /// <summary>
    /// Base for API controllers. Every result and error goes out in one envelope, stamped with the
    /// user, controller, action and method.
    /// </summary>
    public class CalledorBaseApiController : ApiController
    {
        /// <summary>
        /// These three are only read here, never set. Whatever they hold when a helper runs is
        /// copied into the envelope as is.
        /// </summary>
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public string Method { get; set; }

        /// <summary>
        /// Transfer service exception to rest service exception
        /// </summary>
        /// <param name="httpStatusCode">Http error code</param>
        /// <param name="errorCode">Service error code</param>
        /// <param name="respData">Error JSON data</param>
        /// <returns>it contains serilized meta object (err msg)</returns>
        public HttpResponseException GenerateRestfulErrorException(HttpStatusCode httpStatusCode, GeneralError errorCode, object respData = null)
        {
            // Requires the current principal to be a CalledorPrincipal, because its user info goes
            // into the envelope's control object.
            var user = (this.User as CalledorPrincipal).UserInfo;

            var response = new RestfulResponseHelperService();
            response.CreateMeta(new RestfulInnerExceptionService(errorCode, string.Empty));
            response.CreateCtrlObject(user, ControllerName, ActionName, Method);

            // With no data, the envelope carries only the meta and control parts.
            if (respData != null)
            {
                response.CreateData(respData);
            }

            // The exception is returned, not thrown. The caller must throw it for this response to
            // reach the client.
            return new HttpResponseException(new HttpResponseMessage(httpStatusCode)
            {
                Content = new StringContent(JsonConvert.SerializeObject(response.Response))
            });
        }

        /// <summary>
        /// Raise error when api error
        /// </summary>
        /// <param name="errorCode">Service error code</param>
        /// <param name="resultData">Error JSON data</param>
        /// <returns></returns>
        public HttpResponseException GenerateRestfulErrorException(GeneralError errorCode, object resultData = null)
        {
            var response = new RestfulResponseHelperService();
            var service = new RestfulInnerExceptionService(errorCode, string.Empty);
            response.CreateResponseData(resultData, service);

            var user = (this.User as CalledorPrincipal).UserInfo;

            response.CreateCtrlObject(user, ControllerName, ActionName, Method);

            var respEntity = response.Response;

            // Unlike the overload above, the HTTP status comes from the envelope built by
            // CreateResponseData, not from the caller.
            return new HttpResponseException(new HttpResponseMessage(respEntity.HttpStatus)
            {
                Content = new StringContent(JsonConvert.SerializeObject(respEntity))
            });
        }

        /// <summary>
        /// Controller returns
        /// </summary>
        /// <param name="resultData"></param>
        /// <returns></returns>
        public ResponseEntity ApiResult(object resultData)
        {
            // The envelope object itself is returned for Web API to serialize. The error paths
            // instead serialize it by hand with Json.NET.
            RestfulResponseHelperService response = new RestfulResponseHelperService(resultData);

            var user = (this.User as CalledorPrincipal).UserInfo;

            response.CreateCtrlObject(user, ControllerName, ActionName, Method);

            return response.Response;
        }
    }
}
