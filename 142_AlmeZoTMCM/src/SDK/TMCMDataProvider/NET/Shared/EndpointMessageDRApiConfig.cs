/*
 * Pairs a request path with the HttpMethod to send it with.
 */
using System.Net.Http;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    public class EndpointMessageDRApiConfig
    {
        public string Path { get; set; }
        public HttpMethod Method { get; set; }
    }
}
