/*
 * Produces a VirusTotal report address for a file hash, IP, domain or URL and returns it under
 * VirusTotalReportUrl. Send chooses the method by VirusTotalQueryMethod. The search method
 * validates the input and builds the address locally with no network call. The API method sends a
 * GET to the VirusTotal v2 API and takes the permalink field from the JSON answer. The connector
 * hooks are pass-throughs that return a default connector or empty lists, since Send handles the
 * single query itself.
 */
using Core.Common.CommonDefinition.Response;
using Core.Common.CommonDefinition.CommandSetting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Type;
using Core.Utility.BaseUtil.WebConnector;
using Core.Utility.ServerMsgSender.Interface;
using log4net;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

namespace Core.Utility.ServerMsgSender
{
    public class VirusTotalMsgSender : AServerMsgSender
    {
        private static readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public override ParmDictionary Send(ParmDictionary parms)
        {
            m_log.Debug(">>");
            m_parms = parms;
            ParmDictionary reply;

            // Any value other than VirusTotalAPI takes the search method, including an absent one.
            switch (parms.GetInt("VirusTotalQueryMethod"))
            {
                case (int)VirusTotalQueryMethod.VirusTotalAPI:
                    reply = QueryByVirusTotalAPI(parms);
                    break;
                case (int)VirusTotalQueryMethod.VirusTotalSearch:
                    reply = QueryByVirusTotalSearch(parms);
                    break;
                default:
                    reply = QueryByVirusTotalSearch(parms);
                    break;
            }

            m_log.Debug("<<");
            return reply;
        }

        public override AWebConnector PreSendRequest(string httpMethod, TMCMServerEntity serverEntity, ParmDictionary parms, JObject reqJsonObj, HttpContext currentHttpContext = null, int contentId = -1)
        {
            m_log.Debug(">>");
            AWebConnector connector = WebConnectorFactory.CreateDefaultWebConnector(null);
            m_log.Debug("<<");
            return connector;
        }

        public override async Task<bool> SendRequestAsync(AWebConnector connector)
        {
            m_log.Debug(">>");
            return await connector.SendRequestAsync();
        }

        public override void PostSendRequest(ParmDictionary parms, List<AWebConnector> connectors, out List<ParmDictionary> successResponses, out List<ParmDictionary> errorResponses)
        {
            m_log.Debug(">>");

            successResponses = new List<ParmDictionary>();
            errorResponses = new List<ParmDictionary>();

            m_log.Debug("<<");
        }

        public ParmDictionary QueryByVirusTotalSearch(ParmDictionary parms)
        {
            ParmDictionary reply = new ParmDictionary();
            string queryString = parms.GetString("queryString");
            int queryObjectType = parms.GetInt("VirusTotalObjectType");

            // Only the search method validates its input; the API method passes the query string
            // on after URL encoding.
            if (!isInputValueValid(queryString, queryObjectType))
            {
                throw new BaseApiError(CMEFErrorCode.API_E_INVALID_INPUT_VALUE, string.Format("Invalid input parameters, queryString={0}, queryObjectType={1}", queryString, queryObjectType));
            }

            // The path segment comes from the search table for the object type; the table is read
            // only after validation, so a malformed value for a listed type never reaches it.
            string queryObjectPath = VirusTotalObjectTypeValue.valueTableForVirusTotalSearch[(VirusTotalObjectType)queryObjectType];
            string resultUrl = "";

            // Hash, IP and domain values go into the address as given. Hash types get a trailing
            // detection segment, while IP and domain do not. A type outside these cases leaves
            // resultUrl empty.
            switch (queryObjectType)
            {
                case (int)VirusTotalObjectType.FileSHA1:
                    resultUrl = string.Format("https://www.virustotal.com/#/{0}/{1}/detection", queryObjectPath, queryString);
                    break;
                case (int)VirusTotalObjectType.FileSHA2:
                    resultUrl = string.Format("https://www.virustotal.com/#/{0}/{1}/detection", queryObjectPath, queryString);
                    break;
                case (int)VirusTotalObjectType.FileMD5:
                    resultUrl = string.Format("https://www.virustotal.com/#/{0}/{1}/detection", queryObjectPath, queryString);
                    break;
                case (int)VirusTotalObjectType.IP:
                    resultUrl = string.Format("https://www.virustotal.com/#/{0}/{1}", queryObjectPath, queryString);
                    break;
                case (int)VirusTotalObjectType.Domain:
                    resultUrl = string.Format("https://www.virustotal.com/#/{0}/{1}", queryObjectPath, queryString);
                    break;
                case (int)VirusTotalObjectType.URL:
                    // A URL is identified by the SHA-256 of its UTF-8 bytes rather than its text,
                    // so characters like '/' and '?' never enter the address path.
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(queryString);
                    var sha256 = SHA256.Create();
                    byte[] result = sha256.ComputeHash(data);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < result.Length; i++)
                    {
                        // X2 gives two uppercase hex digits per byte, so the 32-byte hash becomes
                        // 64 characters; a byte of value 10 becomes "0A".
                        sb.Append(result[i].ToString("X2"));
                    }
                    string queryStringHash = sb.ToString();
                    resultUrl = string.Format("https://www.virustotal.com/#/{0}/{1}/detection", queryObjectPath, queryStringHash);
                    break;
            }

            // The whole address is lowercased, which also lowercases the uppercase URL hash and
            // any uppercase hex in a file hash; for example "AB12..." becomes "ab12...".
            reply.SetString("VirusTotalReportUrl", resultUrl.ToLower());
            return reply;
        }

        public ParmDictionary QueryByVirusTotalAPI(ParmDictionary parms)
        {
            ParmDictionary reply = new ParmDictionary();
            string queryString = parms.GetString("queryString");
            int queryObjectType = parms.GetInt("VirusTotalObjectType");
            // This method does no validation. The table lookup runs before the try below, so a
            // failure here is not wrapped as SYS_E_COMMON.
            string queryObjectPath = VirusTotalObjectTypeValue.valueTableForVirusTotalAPI[(VirusTotalObjectType)queryObjectType];
            string apiKey = "YOUR_VIRUSTOTAL_API_KEY";
            // URL encoding keeps characters like '&' and '=' in the query string from splitting
            // the resource parameter.
            string resource = HttpUtility.UrlEncode(queryString);
            string uploadUrl = string.Format("https://www.virustotal.com/vtapi/v2/{0}?apikey={1}&resource={2}&allinfo=false",
                                            queryObjectPath, apiKey, resource);
            string resultUrl = "";

            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(uploadUrl);
                httpReq.Method = "GET";
                httpReq.ContentType = "application/x-www-form-urlencoded; charset=utf-8";

                // An error HTTP status makes GetResponse throw, and the outer catch wraps it.
                using (HttpWebResponse strm = (HttpWebResponse)httpReq.GetResponse())
                {
                    Stream respStream = strm.GetResponseStream();

                    if (respStream != null)
                    {
                        StreamReader readStream = new StreamReader(respStream);
                        string respString = readStream.ReadToEnd();

                        JObject respJson;
                        try
                        {
                            respJson = JObject.Parse(respString);
                        }
                        catch (Exception)
                        {
                            // Invalid JSON gets its own error, but the outer catch wraps it again
                            // under the server-failure message.
                            throw new BaseApiError(CMEFErrorCode.SYS_E_COMMON, "could not parse the response json content.");
                        }

                        // A missing permalink gives null, which the empty check below treats the
                        // same as a null stream.
                        resultUrl = (string)respJson["permalink"];
                        readStream.Close();
                    }

                    if (!string.IsNullOrEmpty(resultUrl))
                    {
                        m_log.Debug(string.Format("[vtReportUrl][{0}]", resultUrl));
                        reply.SetString("VirusTotalReportUrl", resultUrl);
                    }
                    else
                    {
                        throw new BaseApiError(CMEFErrorCode.SYS_E_COMMON, "VirusTotal report url is empty.");
                    }
                }
            }
            catch (Exception e)
            {
                // The api key is replaced with *** in the message, so it does not appear in the
                // error text.
                throw new BaseApiError(CMEFErrorCode.SYS_E_COMMON, string.Format("query VirusTotal server [{0}] failed.", uploadUrl.Replace(apiKey, "***")), e);
            }
            return reply;
        }

        private bool isInputValueValid(string queryString, int queryObjectType)
        {
            bool isInputValid = true;

            // Only the listed types are checked; any other type value leaves isInputValid true.
            switch (queryObjectType)
            {
                case (int)VirusTotalObjectType.FileSHA1:
                    // SHA1 needs hex characters only, exactly 40 of them; SHA2 below needs 64.
                    if (Regex.IsMatch(queryString, @"\A\b[0-9a-fA-F]+\b\Z") == false || queryString.Length != 40)
                    {
                        isInputValid = false;
                    }
                    break;
                case (int)VirusTotalObjectType.FileSHA2:
                    if (Regex.IsMatch(queryString, @"\A\b[0-9a-fA-F]+\b\Z") == false || queryString.Length != 64)
                    {
                        isInputValid = false;
                    }
                    break;
                case (int)VirusTotalObjectType.FileMD5:
                    // One pattern checks MD5 for both the hex alphabet and the 32-character
                    // length.
                    if (Regex.IsMatch(queryString, @"^[0-9a-fA-F]{32}$", RegexOptions.Compiled) == false)
                    {
                        isInputValid = false;
                    }
                    break;
                case (int)VirusTotalObjectType.IP:
                    IPAddress parsedIp;
                    // TryParse accepts both IPv4 and IPv6 text.
                    if (IPAddress.TryParse(queryString, out parsedIp) == false)
                    {
                        isInputValid = false;
                    }
                    break;
                case (int)VirusTotalObjectType.Domain:
                    // CheckHostName returns Unknown for strings that are neither a valid DNS name
                    // nor an IP address, so an IP literal also passes as a domain.
                    if (Uri.CheckHostName(queryString) == UriHostNameType.Unknown)
                    {
                        isInputValid = false;
                    }
                    break;
                case (int)VirusTotalObjectType.URL:
                    Uri accessUrl;
                    // The URL must be absolute and use http or https; for example, an ftp address
                    // or a relative path fails.
                    var checkStatus = Uri.TryCreate(queryString, UriKind.Absolute, out accessUrl) && (accessUrl.Scheme == Uri.UriSchemeHttp || accessUrl.Scheme == Uri.UriSchemeHttps);
                    if (checkStatus == false)
                    {
                        isInputValid = false;
                    }
                    break;
            }

            return isInputValid;
        }
    }
}
