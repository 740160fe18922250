/*
 * Builds the 401 response that the authentication filters use to reject a request. It carries the
 * given reason phrase and a JSON body, and it is built synchronously and returned as a completed
 * task.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;
using System.Net.Http;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public class AuthenticationFailureResult : IHttpActionResult
    {
        public ResponseEntity ResponseBody { get; set; }

        public AuthenticationFailureResult(string reasonPhrase, ResponseEntity responseBody, HttpRequestMessage request)
        {
            ReasonPhrase = reasonPhrase;
            Request = request;
            ResponseBody = responseBody;
        }

        public string ReasonPhrase { get; private set; }

        public HttpRequestMessage Request { get; private set; }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(Execute());
        }

        HttpResponseMessage Execute()
        {
            // The status is always 401, so if AddChallengeOnUnauthorizedResult wraps this result,
            // it appends its challenge header.
            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.Unauthorized);
            response.RequestMessage = Request;
            response.ReasonPhrase = ReasonPhrase;
            // A null ResponseBody serializes to the text null instead of throwing.
            response.Content = new StringContent(JsonConvert.SerializeObject(ResponseBody));
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            return response;
        }
    }
}
