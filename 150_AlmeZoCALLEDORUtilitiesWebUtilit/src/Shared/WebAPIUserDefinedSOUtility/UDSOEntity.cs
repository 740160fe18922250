/*
 * Defines the request model for a user-defined suspicious object and the two enums whose member
 * names are the accepted type and scan_action strings.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPIUserDefinedSOUtility
{
    public enum SOType
    {
        ip = 0,
        url,
        file_sha1,
        domain
    }

    public enum ScanAction
    {
        log = 1,
        block,
        quarantine
    }

    public class UDSOEntity
    {
        /// <summary>
        /// Json.NET builds the object with this constructor and then sets only the properties
        /// present in the JSON. So an omitted scan_action stays "log", while an explicit null
        /// becomes null.
        /// </summary>
        public UDSOEntity()
        {
            type = Enum.GetName(typeof(SOType), (int)SOType.ip);
            content = "";
            notes = "";
            scan_action = Enum.GetName(typeof(ScanAction), (int)ScanAction.log);

        }
        /// <summary>
        /// type must be present and non-null in the JSON or deserialization fails, so the "ip"
        /// default never survives deserialization.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public String type { get; set; }
        public String content { get; set; }
        public String notes { get; set; }
        public String scan_action { get; set; }

    }
}
