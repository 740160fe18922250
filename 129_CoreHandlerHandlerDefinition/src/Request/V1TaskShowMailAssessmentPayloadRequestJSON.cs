/*
 * Request for a mail assessment lookup of a file, identified by SHA-1, by file name, or both.
 * Validation runs when deserialization completes. `GetQueryStringDict` then builds query
 * parameters with a fixed 90-day window, the mailbox-only flag, and either the lowercased SHA-1 or
 * the file name.
 */
using Core.Common.CommonDefinition.Error;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Core.Handler.HandlerDefinition.Request
{
    public class V1TaskShowMailAssessmentPayloadRequestJson : RequestJson
    {
        protected readonly IDatetimeUtil datetimeUtil = CommandUtilFactory.CreateDatetimeUtil();

        public class RequestPayload
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string fileSha1 { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string fileName { get; set; }

            /// <summary>
            /// At least one identifier is required. A SHA-1 must be exactly 40 characters, but its
            /// characters are not checked. A file name may be at most 256 characters.
            /// </summary>
            [OnDeserialized]
            private void OnDeserializedMethod(StreamingContext context)
            {
                if (fileSha1 == null && fileName == null)
                {
                    throw new BaseApiError(CMEFErrorCode.ApiRequestParamVerificationFailed, "The fileSha1 and fileName are missing.");
                }
                if (fileSha1 != null)
                {
                    if (fileSha1.Length != 40)
                    {
                        throw new BaseApiError(CMEFErrorCode.ApiRequestParamVerificationFailed, "The fileSha1 length is incorrect.");
                    }
                }
                if (fileName != null)
                {
                    if (fileName.Length > 256)
                    {
                        throw new BaseApiError(CMEFErrorCode.ApiRequestParamVerificationFailed, "The fileSha1 exceeds the maximum length.");
                    }
                }
            }
        }

        public RequestPayload Payload { get; set; }


        /// <summary>
        /// Requires `Payload` to be set. When both identifiers are present, only `file_sha1` is
        /// sent, lowercased, and the file name is dropped.
        /// </summary>
        public IDictionary<string, string> GetQueryStringDict()
        {
            IDictionary<string, string> queryStringDict = new Dictionary<string, string>();
            queryStringDict.Add("lastndays", "90");
            queryStringDict.Add("mailboxonly", "1");
            if (Payload.fileSha1 != null)
            {
                queryStringDict.Add("file_sha1", Payload.fileSha1.ToLower());
            }
            else
            {
                queryStringDict.Add("file_name", Payload.fileName);
            }
            return queryStringDict;
        }
    }
}
