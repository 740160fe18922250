namespace Core.Utility.CommandUtil.Util.Interface
{
    using System.Collections.Generic;
    using System.Net;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Declares a CAS status query and two mail requests. Each request hands back the HTTP status
    /// code and the JSON body through out parameters instead of a return value.
    /// </summary>
    public interface ICasMailUtil
    {
        int GetCasStatus();

        void SendMailSweeping(IDictionary<string, string> queryStringDict, long fileDropTime, out HttpStatusCode statusCode, out JObject bodyObj);

        void SendMailImapctAssessment(IDictionary<string, string> queryStringDict, out HttpStatusCode statusCode, out JObject bodyObj);
    }
}
