/*
 * Defines the body of an input-validation request: a list of entries, each naming what to validate
 * plus an optional list of untyped values. Required.Always makes Newtonsoft deserialization fail
 * when ValidateObjects or ValidateObject is missing or null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility
{
    public class InputDataValidationRequest
    {
        [JsonProperty(Required = Required.Always)]
        public List<ValidateObjectsRequest> ValidateObjects { get; set; }

#region "Constructor"
        /// <summary>
        /// This is constructor of InputDataValidationRequest.
        /// </summary>
        public InputDataValidationRequest()
        {
            ValidateObjects = null;
        }
#endregion
    }

    public class ValidateObjectsRequest
    {
        [JsonProperty(Required = Required.Always)]
        public string ValidateObject { get; set; }

        /// <summary>
        /// Not marked required, so it stays null when the request omits it.
        /// </summary>
        public List<object> ValidateValue { get; set; }

#region "Constructor"
        public ValidateObjectsRequest()
        {
            ValidateObject = string.Empty;
            ValidateValue = null;
        }
#endregion
    }
}
