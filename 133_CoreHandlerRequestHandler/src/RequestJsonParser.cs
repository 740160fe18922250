/*
 * Builds the command request from a JSON body. The raw bytes are decoded with the request's
 * content encoding and parsed as a JSON object. Only the listed top-level properties are copied
 * over, keeping their JSON types. Parse then checks the Url through the inherited ParseURL, and
 * errors other than BaseApiError become INVALID_PARAMETER with the cause attached.
 */
using Core.Common.CommonDefinition.Error;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;


namespace Core.Handler.RequestHandler
{
    public class RequestJsonParser : RequestParser
    {
        readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        //Add Parameter Definition
        List<string> m_RequestParms = new List<string> { "ContentId", "IsStreaming", "IsSync", "Payload", "TaskId", "TopN", "Url", "TaskType" };

        public override void Parse(HttpRequest req, ref string url, ref JObject request)
        {
            m_log.Debug(">>");
            try
            {
                var postData = req.BinaryRead(req.ContentLength);
                ParseParamters(req, req.ContentEncoding.GetString(postData), ref request);
                ParseURL((string)request["Url"], req.HttpMethod.ToUpper());
                url = (string)request["Url"];
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (System.Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.INVALID_PARAMETER, "Cannot parse request payload", e);
            }
        }

        private void ParseParamters(HttpRequest req, string jsonStr, ref JObject request)
        {
            m_log.Debug(">>");

            JObject jObj = new JObject();
            request = new JObject();

            // A body that is not a JSON object throws here and ends as INVALID_PARAMETER.
            jObj = JObject.Parse(jsonStr);

            foreach (var key in this.m_RequestParms)
            {
                {
                    // A property present with a JSON null value is still copied, because the
                    // indexer returns a null-typed token rather than C# null.
                    if (jObj[key] != null)
                    {
                        request.Add(new JProperty(key, jObj[key]));
                    }
                }
            }

            m_log.Debug(string.Format("<< JsonString={0}", request.ToString(Newtonsoft.Json.Formatting.None)));
        }
    }
}
