/*
 * Base class for the request parsers, supplying the URL and HTTP-method check they run after
 * building the request. ParseURL requires a three-segment URL and lets Backend/Resource URLs
 * through unchecked. For other URLs it treats the API as read-only when the last segment starts
 * with "show". Read-only APIs must use PUT and the rest must use POST, except that one listed API
 * is also allowed through PUT.
 */
using Core.Common.CommonDefinition.Error;
using Core.Handler.RequestHandler.Interface;
using log4net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace Core.Handler.RequestHandler
{
    public class RequestParser : IRequestParser
    {
        readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        /// <summary>
        /// Entries are stored in upper case and compared with the upper-cased URL, so the match
        /// ignores case.
        /// </summary>
        readonly List<string> nonReadonlyAPI4ReadonlyUserList = new List<string>{
            "V1/Task/UpdateScanSummaryStatus".ToUpper()
        };

        /// <summary>
        /// The base implementation leaves url and request unchanged.
        /// </summary>
        public virtual void Parse(HttpRequest req, ref string url, ref JObject request)
        {
        }

        public void ParseURL(string url, string method)
        {
            char[] splitChar = { '/' };
            string[] urlSplitArray = url.Split(splitChar);

            // For example, "V1/Task/ShowStatus" has three segments and passes, while
            // "V1/ShowStatus" has two and "/V1/Task/ShowStatus" has four because of the leading
            // empty segment.
            if (urlSplitArray.Length != 3)
            {
                m_log.Error("<< Parse URL failed");
                throw new BaseApiError(CMEFErrorCode.INVALID_PARAMETER, "Parse URL failed.");
            }

            if (IsCmRestfulRequest(url))
            {
                return;
            }

            // The pattern is anchored and case-insensitive, so the match count is 0 or 1:
            // "ShowStatus" gives 1 and "CreateTask" gives 0.
            var regex = new Regex(@"^show\w*$", RegexOptions.IgnoreCase);
            MatchCollection matchCollection = regex.Matches(urlSplitArray[2]);
            int matchedCnt = matchCollection.Count;
            // For example, ShowStatus passes with PUT and fails with GET. CreateTask passes with
            // POST and fails with PUT unless its URL is in the exception list.
            if (!IsValidReadonlyAPI(url, method, matchedCnt) || !IsValidNonReadonlyAPI(url, method, matchedCnt))
            {
                m_log.Error("<< Request method is illegal.");
                throw new BaseApiError(CMEFErrorCode.INVALID_PARAMETER, string.Format("Request method is illegal. [method={0}][API={1}]", method, url));
            }
        }

        bool IsValidNonReadonlyAPI(string url, string method, int matchedShowCnt)
        {
            var rst = true;
            if (matchedShowCnt == 0)
            {
                if (string.Equals(method.ToUpper(), "PUT") && this.nonReadonlyAPI4ReadonlyUserList.Contains(url.ToUpper()))
                {
                    rst = true;
                }
                else
                {
                    rst = (matchedShowCnt != 0 || string.Equals(method.ToUpper(), "POST"));
                }
            }

            return rst;
        }

        protected bool IsValidReadonlyAPI(string url, string method, int matchedShowCnt)
        {
            return (matchedShowCnt <= 0 || string.Equals(method.ToUpper(), "PUT"));
        }

        protected bool IsCmRestfulRequest(string url)
        {
            var isCmRestfulRequest = false;

            char[] splitChar = { '/' };
            string[] urlSplitArray = url.Split(splitChar);

            // The check uses Contains, not equality, so any first segment that includes "Backend"
            // qualifies.
            if (urlSplitArray[0].Contains("Backend") && urlSplitArray[1].Contains("Resource"))
            {
                isCmRestfulRequest = true;
            }

            return isCmRestfulRequest;
        }
    }
}
