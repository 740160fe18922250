/*
 * Models the JSON body of a CEF request: a task type, a sync flag, a target URL and a free-form
 * JSON payload, which Serialize2String turns back into a JSON string. Derived request types reuse
 * it and add typed payloads. The nested FileContentCriteria builds a file entry from a parameter
 * dictionary, passing the criteria text through the uploaded-file util.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util;
using Core.Common.CommonDefinition.Type;



namespace Core.Handler.Decorator.RequestJson
{
    /// <summary>
    /// CEF request json object deserialization 
    /// </summary>
    public class CefRequestJson
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int TaskType { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsSync { get; set; }

        /// <summary>
        /// Null Url and Payload values are left out of the serialized JSON rather than written as
        /// null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public JObject Payload { get; set; }

        public string Serialize2String()
        {            
            // Serializes the runtime type, so a derived request's own public properties are
            // included too.
            return  JsonConvert.SerializeObject(this);
        }
        public class FileContentCriteria
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string fileGuid { get; set; }
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string base64EncodedContent { get; set; }
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string fileName { get; set; }
            /// <summary>
            /// Private, so Json.NET leaves it out of the output; it is also created when the
            /// parameterless constructor runs.
            /// </summary>
            private IUploadedFileUtil m_fileUtil = CommandUtilFactory.CreateUploadedFileUtil();
            public FileContentCriteria()
            {
            }
            /// <summary>
            /// Reads criteriaContent and criteriaName from the dictionary; fileGuid stays unset
            /// here.
            /// </summary>
            public FileContentCriteria(ParmDictionary scanCriteriaDic)
            {
                var text = scanCriteriaDic.GetString("criteriaContent");
                fileName = scanCriteriaDic.GetString("criteriaName");
                base64EncodedContent = this.m_fileUtil.EncryptFileContentToBase64String(text);
            }
        }


    }

}
