/*
 * Turns exceptions that escape a Web API action into JSON error responses. NotImplementedException
 * becomes 400 with the bad-request code. HttpResponseException is left alone, so the response it
 * carries goes out unchanged. Every other exception is logged and becomes 500 with the system
 * error code.
 */
using log4net;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http.Filters;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public class UnhandledExceptionFilterAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            HttpStatusCode httpStatusCode = HttpStatusCode.InternalServerError;
            GeneralError generalErrorCode = GeneralError.RESTFUL_ERROR_SYSTEM_ERROR;
            // NotImplementedException is only mapped to 400; it is not logged.
            if (context.Exception is NotImplementedException)
            {
                httpStatusCode = HttpStatusCode.BadRequest;
                generalErrorCode = GeneralError.RESTFUL_ERROR_BAD_REQUEST;
                RestfulResponseHelperService service = new RestfulResponseHelperService();
                service.CreateMeta(new RestfulInnerExceptionService(generalErrorCode, ""));


                // No content type is set, so StringContent's default text/plain applies to the
                // JSON text.
                context.Response = new HttpResponseMessage(httpStatusCode)
                {
                    Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(service.Response))
                };
            }
            else if (!(context.Exception is System.Web.Http.HttpResponseException))
            {
                // The full exception text, including the stack trace, goes to the log, while the
                // client gets only the generic system error body.
                m_log.ErrorFormat("OnException: Exception={0}", context.Exception.ToString());
                httpStatusCode = HttpStatusCode.InternalServerError;
                generalErrorCode = GeneralError.RESTFUL_ERROR_SYSTEM_ERROR;
                RestfulResponseHelperService service = new RestfulResponseHelperService();
                service.CreateMeta(new RestfulInnerExceptionService(generalErrorCode, ""));


                context.Response = new HttpResponseMessage(httpStatusCode)
                {
                    Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(service.Response))
                };
            }
        }

        readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
