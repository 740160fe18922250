// Written from its callers (127 SuccessResponseService, 133 RequestHandler): a REST reply of the Core
// web commands, as TMCMRestfulGenericResponseEntity (Data + Meta).
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    public class TMCMRestfulInnerExceptionService
    {
        public TMCMGenericError Error { get; }
        public string Message { get; }

        public TMCMRestfulInnerExceptionService(TMCMGenericError error, string message)
        {
            Error = error;
            Message = message;
        }
    }

    public class TMCMRestfulResponseHelperService
    {
        public TMCMRestfulGenericResponseEntity Response { get; }

        /// <summary>Meta.Result is 1 for Success, else 0; ErrorCode and the message come from the inner result.</summary>
        public TMCMRestfulResponseHelperService(object data, TMCMRestfulInnerExceptionService innerException)
        {
            Response = new TMCMRestfulGenericResponseEntity
            {
                Data = data,
                Meta = new TMCMRestfulGenericMetaEntity
                {
                    Result = innerException.Error == TMCMGenericError.Success ? 1 : 0,
                    ErrorCode = (int)innerException.Error,
                    ErrorMsg = innerException.Message
                }
            };
        }
    }
}
