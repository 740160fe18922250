using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    public class InputDataValidationResponse
    {
        [JsonProperty(Required = Required.Always)]
        public List<ValidateObjectsResponse> ValidateObjects { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of InputDataValidationResponse.
        /// </summary>
        public InputDataValidationResponse()
        {
            // Starts empty so results can be appended one per requested object.
            ValidateObjects = new List<ValidateObjectsResponse>();
        }
#endregion
    }

    public class ValidateObjectsResponse
    {
        [JsonProperty(Required = Required.Always)]
        public string ValidateObject { get; set; }

        public ValidateResult ValidateResult { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of ValidateObjectsResponse.
        /// </summary>
        public ValidateObjectsResponse()
        {
            ValidateObject = string.Empty;
            // Every response carries a result object, even before a check has run.
            ValidateResult = new ValidateResult();
        }
#endregion
    }

    public class ValidateResult
    {
        [JsonProperty(Required = Required.Always)]
        public int ErrorCode { get; set; }

        public string ErrorMsg { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of ValidateResult.
        /// </summary>
        public ValidateResult()
        {
            // ErrorCode 0 with an empty message is the state before any check sets it.
            ErrorCode = 0;
            ErrorMsg = string.Empty;
        }
#endregion
    }

    /// <summary>
    /// This class defines all constant values of validate error messages
    /// </summary>
    static class ValidateErrorCodeMsg
    {
        /// <summary>
        /// Error message of Valid
        /// </summary>
        public const string ValidMsg = "Valid.";

        /// <summary>
        /// Error message of ProxyIsNotEnable
        /// </summary>
        public const string ProxyIsNotEnableMsg = "Proxy is not enable.";

        /// <summary>
        /// Error message of Socks4andSocks5ProxyAreNotSetMsg
        /// </summary>
        public const string Socks4andSocks5ProxyAreNotSetMsg = "Socks4 and Socks5 Proxy are not set.";

        /// <summary>
        /// Error message of ExceedTheMaximum
        /// </summary>
        public const string ExceedTheMaximum = "The length exceeds the max value.";

        /// <summary>
        /// Error message of NotBase64String
        /// </summary>
        public const string NotBase64String = "This is not a base64 string.";

        /// <summary>
        /// Error message of NotX509CertFormat
        /// </summary>
        public const string NotX509CertFormat = "This cannot to be a X509Certificate.";

        /// <summary>
        /// Get error message by error code
        /// </summary>
        public static string GetMessageByErrorCode(ValidateErrorCode errCode)
        {
            // An error code with no mapped message returns an empty string instead of throwing.
            switch (errCode)
            {
                case ValidateErrorCode.Valid:
                     return ValidMsg;
                case ValidateErrorCode.ProxyIsNotEnable:
                     return ProxyIsNotEnableMsg;
                case ValidateErrorCode.Socks4andSocks5ProxyAreNotSetMsg:
                     return Socks4andSocks5ProxyAreNotSetMsg;
                case ValidateErrorCode.ExceedTheMaximum:
                     return ExceedTheMaximum;
                case ValidateErrorCode.NotBase64String:
                     return NotBase64String;
                case ValidateErrorCode.NotX509CertFormat:
                     return NotX509CertFormat;
                default:
                     return string.Empty;
            }
        }
    }
}
