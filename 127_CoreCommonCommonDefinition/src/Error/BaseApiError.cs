using System;
using System.Net;

namespace Core.Common.CommonDefinition.Error
{
    /// <summary>
    /// Base Exception for error handling
    /// By inherit this class, we can interpret error code and return correct message
    /// </summary>
    public class BaseApiError : Exception
    {
        public HttpStatusCode ResponseCode = HttpStatusCode.BadRequest;
        public CMEFErrorCode CefCode = CMEFErrorCode.CMEF_E_GENERAL_FAILED;
        public string MoreInfo;
        /// <summary>
        /// This field hides Exception.Message. Code that reads it through an Exception reference
        /// gets the base message instead.
        /// </summary>
        public string Message;
        public string DevMessage;

        public BaseApiError(CMEFErrorCode cefCode, string message = "Failed") : base(message)
        {
            CefCode = cefCode;
            Message = message;
        }

        /// <summary>
        /// Invoke BaseAPIError with an error code, a message and an inner exception
        /// </summary>
        /// <param name="cefCode"></param>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public BaseApiError(CMEFErrorCode cefCode, string message, Exception innerException): base(message, innerException)
        {
            CefCode = cefCode;
            Message = message;
        }

        /// <summary>
        /// Invoke BaseAPIError from any exception as needed
        /// The error code is taken from the "Code" entry of the exception data if present
        /// </summary>
        /// <param name="innerException"></param>
        public BaseApiError(Exception innerException)
        {
            // Data["Code"] must hold a CMEFErrorCode or a boxed int, or the cast throws. If the
            // entry is absent, the code falls back to general failure.
            CefCode = (CMEFErrorCode)(innerException.Data["Code"] ??
                      CMEFErrorCode.CMEF_E_GENERAL_FAILED);
            Message = "Unknown Error in CEF";
            MoreInfo = innerException.GetType().FullName + ":" + innerException.Message;
            DevMessage = innerException.StackTrace;
        }
    }
}
