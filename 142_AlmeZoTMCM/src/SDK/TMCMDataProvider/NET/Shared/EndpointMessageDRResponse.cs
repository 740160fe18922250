/*
 * Holds a status code, headers mapping each name to its values, and the body text.
 */
using System.Collections.Generic;
using System.Net;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public class EndpointMessageDRResponse
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public IDictionary<string, IEnumerable<string>> Headers { get; set; }
        public string Body {get;set;}
    }
}
