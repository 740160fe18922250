// Written from the callers (131 HttpCmdHandlerHelper, 132 PostCmdHandlerHelper, 130 directors, 133 RequestHandler,
// 135 senders): the default reply skeleton, the code-type names of a server's error reply, and the VirusTotal paths.
using System.Collections.Generic;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Type;
using Newtonsoft.Json.Linq;

namespace Core.Common.CommonDefinition.Response
{
    /// <summary>The reply every API gives: Code, CodeType, Message and Data.content[0].content.</summary>
    public class DefaultCEFResponse
    {
        public int Code { get; set; }
        public int CodeType { get; set; } = 1;
        public string Message { get; set; } = "OK";
        public DefaultCEFResponseData Data { get; set; } = new DefaultCEFResponseData();
    }

    public class DefaultCEFResponseData
    {
        public List<DefaultCEFResponseContent> content { get; set; } = new List<DefaultCEFResponseContent> { new DefaultCEFResponseContent() };
    }

    public class DefaultCEFResponseContent
    {
        public object content { get; set; } = new JObject();
    }

    /// <summary>The reply to an API the handler map does not know.</summary>
    public class UnSupportActionResponse
    {
        public int Code { get; set; } = (int)CMEFErrorCode.CMEF_E_GENERAL_UNSUPPORT_ACTION;
        public int CodeType { get; set; } = 1;
        public string Message { get; set; } = CMEFErrorCode.CMEF_E_GENERAL_UNSUPPORT_ACTION.ToString();
    }

    /// <summary>What the statusCode of a server's error reply is: a product code or an HTTP status.</summary>
    public enum ServerResponseStatusCodeType { CMEF_CUST = 1, HTTP_ERROR = 2 }
    public enum ResponseContentCodeType { CmErrorCode = 3 }
    public enum EResponseErrCodeType { CmReturnCode = 4 }
    public enum CMEFCodeType { SYSTEM = 1 }

    /// <summary>The two error codes the directors throw.</summary>
    public static class CommonTMEFErrors
    {
        public const CMEFErrorCode ILLEGAL_INPUT_REQUEST = CMEFErrorCode.CMEF_E_GENERAL_INCORRECT_PARAMETERS;
        public const CMEFErrorCode RESPONSE_PROCESSING_ERROR = CMEFErrorCode.CMEF_E_GENERAL_FAILED;
    }

    /// <summary>The VirusTotal path of each object type, for the search page and for the API.</summary>
    public static class VirusTotalObjectTypeValue
    {
        public static readonly Dictionary<VirusTotalObjectType, string> valueTableForVirusTotalSearch = new Dictionary<VirusTotalObjectType, string>
        {
            [VirusTotalObjectType.FILE_SHA1] = "file", [VirusTotalObjectType.FILE_SHA256] = "file", [VirusTotalObjectType.FILE_MD5] = "file",
            [VirusTotalObjectType.IP] = "ip-address", [VirusTotalObjectType.DOMAIN] = "domain", [VirusTotalObjectType.URL] = "url",
        };
        public static readonly Dictionary<VirusTotalObjectType, string> valueTableForVirusTotalAPI = new Dictionary<VirusTotalObjectType, string>
        {
            [VirusTotalObjectType.FILE_SHA1] = "file/report", [VirusTotalObjectType.FILE_SHA256] = "file/report", [VirusTotalObjectType.FILE_MD5] = "file/report",
            [VirusTotalObjectType.IP] = "ip-address/report", [VirusTotalObjectType.DOMAIN] = "domain/report", [VirusTotalObjectType.URL] = "url/report",
        };
    }
}
