/*
 * Request body for opening an IOC resource file, with a typed payload shaped as Payload.fileType,
 * Payload.httpApiMethod and Payload.Data.param.FileHashID; GetFileTypeInfo checks the numeric
 * fileType before converting it.
 */
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
using System;

namespace Core.Handler.Decorator.RequestJson.Payload
{
    internal class IOCBackendOpenIOCResourceFilePayloadRequestJson : CefRequestJson
    {
        /// <summary>
        /// Hides the inherited JObject Payload, so code using this type sees the typed payload.
        /// </summary>
        public RequestPayload Payload { get; set; }
        public void GetFileTypeInfo(out ScanFileType fileType)
        {
            var type = Payload.fileType;
            // An integer with no matching ScanFileType member is rejected as a format error rather
            // than cast.
            if (Enum.IsDefined(typeof(ScanFileType), type) == false)
            {
                throw new BaseApiError(CMEFErrorCode.FormatError, "Payload.fileType format error.");
            }
            fileType = (ScanFileType)type;

        }
        public class RequestPayload
        {
            public int fileType { get; set; }
            public string httpApiMethod { get; set; }
            public IOCResourceFileData Data { get; set; }
        }
        public class IOCResourceFileData
        {
            public Param param { get; set; }
        }
        public class Param
        {
            public string FileHashID { get; set; }
        }

    }

}
