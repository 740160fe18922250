/*
 * Request to sweep one mailbox for a file, identified by SHA-1 or name, up to a given drop time.
 * Validation runs when deserialization completes. `GetQueryStringDict` produces the query
 * parameters, and `GetStartTimeAndEndTime` produces a window covering the 90 days that end at the
 * drop time, matching the `lastndays=90` parameter.
 */
using System;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Error;
using Core.Utility.CommandUtil;
using Core.Utility.CommandUtil.Util.Interface;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Core.Handler.HandlerDefinition.Request
{
    public class V1TaskShowMailSweepingPayloadRequestJson : RequestJson
    {
        protected readonly IDatetimeUtil datetimeUtil = CommandUtilFactory.CreateDatetimeUtil();

        public class RequestPayload
        {
            public string mailbox { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string fileSha1 { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string fileName { get; set; }

            public long fileDropTime { get; set; }

            /// <summary>
            /// Defaults to 0 when absent, which `GetQueryStringDict` turns into 1000.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public int limit { get; set; }

            /// <summary>
            /// Checks the identifiers with the same rules as the assessment request. It also
            /// requires a mailbox of at most 254 characters and a positive `fileDropTime`. A
            /// missing `fileDropTime` deserializes as 0 and is rejected.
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
                if (mailbox == null)
                {
                    throw new BaseApiError(CMEFErrorCode.ApiRequestParamVerificationFailed, "The mailbox is missing.");
                }
                if (mailbox.Length > 254)
                {
                    throw new BaseApiError(CMEFErrorCode.ApiRequestParamVerificationFailed, "The mailbox exceeds the maximum length.");
                }
                if (fileDropTime <= 0)
                {
                    throw new BaseApiError(CMEFErrorCode.ApiRequestParamVerificationFailed, "The format of fileDropTime is incorrect.");
                }
            }
        }

        public RequestPayload Payload { get; set; }

        public IDictionary<string, string> GetQueryStringDict()
        {
            IDictionary<string, string> queryStringDict = new Dictionary<string, string>();
            queryStringDict.Add("lastndays", "90");
            // A `limit` of 0 becomes `"1000"`, and any other value is passed through as text, e.g.
            // 50 becomes `"50"`.
            queryStringDict.Add("limit", Payload.limit == 0 ? "1000" : Payload.limit.ToString());
            queryStringDict.Add("mailbox", Payload.mailbox);
            // When both identifiers are given, only the lowercased SHA-1 is sent.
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

        /// <summary>
        /// Converts the drop timestamp with `UtcTimestamp2Datetime` and uses it as the end, then
        /// uses the time 90 days earlier as the start. In the format string, `T` and `Z` are copied
        /// as literal text, so the `Z` suffix does not depend on the `DateTime`'s `Kind`.
        /// </summary>
        public void GetStartTimeAndEndTime(out string startTime, out string endTime)
        {
            startTime = "";
            endTime = "";
            DateTime fileDropTime = datetimeUtil.UtcTimestamp2Datetime(Payload.fileDropTime);
            endTime = string.Format("{0:yyyy-MM-ddTHH:mm:ss.fffZ}", fileDropTime);
            DateTime fileDropTimeAdd90d = fileDropTime.AddDays(-90);
            startTime = string.Format("{0:yyyy-MM-ddTHH:mm:ss.fffZ}", fileDropTimeAdd90d);
        }
    }
}
