/*
 * Builds the command request from query-string values only, copying each listed parameter as a
 * plain string with no type conversion. It then checks the Url with the inherited ParseURL.
 */
using Core.Common.CommonDefinition.Error;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;

namespace Core.Handler.RequestHandler
{
    public class RequestGetParser : RequestParser
    {
        readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        //Add Parameter Definition
        List<string> m_RequestParms = new List<string> { "ContentId", "IsStreaming", "IsSync", "Payload", "TaskId", "TopN", "Url"};

        public override void Parse(HttpRequest req, ref string url, ref JObject request)
        {
            m_log.Debug(">>");
            try
            {
                // The request body is read and discarded; nothing from it reaches the request
                // object.
                req.BinaryRead(req.ContentLength);
                request = JObject.Parse("{}");
                foreach (string parm in m_RequestParms)
                {
                    if (req.QueryString[parm] != null)
                        request[parm] = req.QueryString[parm];
                }
                ParseURL((string)request["Url"], req.HttpMethod.ToUpper());
                url = (string)request["Url"];
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (System.Exception e)
            {
                // Other exceptions, including a missing Url, become INVALID_PARAMETER with the
                // original attached as the inner exception.
                throw new BaseApiError(CMEFErrorCode.INVALID_PARAMETER, "Cannot parse request payload", e);
            }
        }
    }
}
