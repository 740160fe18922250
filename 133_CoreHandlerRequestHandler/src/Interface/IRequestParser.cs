/*
 * Turns an HTTP request into a URL and JSON request.
 */
using Newtonsoft.Json.Linq;
using System.Web;

namespace Core.Handler.RequestHandler.Interface
{
    public interface IRequestParser
    {
        void Parse(HttpRequest req, ref string url, ref JObject request);
    }
}
