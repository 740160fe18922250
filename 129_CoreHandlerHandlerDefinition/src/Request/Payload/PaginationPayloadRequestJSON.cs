/*
 * Paging input (`offset`, `limit`) from a request payload, checked as soon as JSON deserialization
 * completes.
 */
using Core.Common.CommonDefinition.Error;
using System.Runtime.Serialization;

namespace Core.Handler.HandlerDefinition.Request.Payload
{
    public class PaginationPayloadRequestJson
    {
        public int offset { get; set; }
        public int limit { get; set; }

        /// <summary>
        /// Json.NET calls this after populating the object. Missing fields default to 0, so a
        /// payload without `limit` fails, as does any negative `offset`.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            if (limit < 1 || offset < 0)
            {
                string errorDesc = string.Format("Illegal limit ({0}) or offset ({1}) in request payload.", limit, offset);
                throw new BaseApiError(CMEFErrorCode.ApiRequestParamVerificationFailed, errorDesc);
            }
        }
    }
}
