/*
 * Builds the command request from posted form fields. Each listed form field is converted to its
 * declared type, then a JSON Payload field is parsed and any uploaded "file" parts are read as
 * text and attached to it. Parse calls ParseParameters, which fills a fresh JObject and hands it
 * to ParsePayloadAndFiles. Parse then checks the Url field through the inherited ParseURL. A
 * failure other than a BaseApiError is logged and reported as INVALID_PARAMETER.
 */
using Core.Common.CommonDefinition.Error;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace Core.Handler.RequestHandler
{
    public class RequestFormDataParser : RequestParser
    {
        readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        //Add Parameter Definition
        Dictionary<string, Type> m_RequestFromDataParms = new Dictionary<string, Type>
        {
            {"ContentId", Type.GetType("System.String") },
            {"IsStreaming", Type.GetType("System.Boolean") },
            {"IsSync", Type.GetType("System.Boolean") },
            {"TaskId", Type.GetType("System.String") },
            {"TopN", Type.GetType("System.Int32") },
            {"Url",  Type.GetType("System.String") },
            {"TaskType", Type.GetType("System.Int32") },
        };
        /// <summary>
        /// Only uploaded parts whose form key is in this list are attached; other file parts are
        /// ignored.
        /// </summary>
        List<string> m_RequestFiles = new List<string> { "file" };

        public override void Parse(HttpRequest req, ref string url, ref JObject request)
        {
            m_log.Debug(">> RequestFormDataParser::Parse");
            try
            {
                // ParseParameters replaces request with a new object, so whatever the caller
                // passed in is discarded.
                ParseParameters(req, ref request);
                // A missing Url field casts to null and Split then throws, which the generic catch
                // turns into INVALID_PARAMETER.
                ParseURL((string)request["Url"], req.HttpMethod.ToUpper());
                url = (string)request["Url"];
            }
            catch (BaseApiError)
            {
                // A BaseApiError from ParseURL keeps its own code and message.
                throw;
            }
            catch (System.Exception e)
            {
                m_log.Error(string.Format("<< [Error] RequestFormDataParser::Parse [ErrorMsg]={0}", e));
                throw new BaseApiError(CMEFErrorCode.INVALID_PARAMETER, "Cannot parse request payload");
            }
        }
        private void ParseParameters(HttpRequest req, ref JObject request)
        {
            m_log.Debug(">>");
            request = new JObject();
            JObject jObj = new JObject();

            foreach (var key in m_RequestFromDataParms.Keys)
            {
                {
                    if (req.Form[key] != null)
                    {
                        // Convert.ChangeType turns the form string into the declared type. For
                        // example, TopN="10" becomes the integer 10 and IsSync="true" becomes a
                        // JSON boolean, while IsSync="yes" throws FormatException and the request
                        // fails as INVALID_PARAMETER.
                        request.Add(new JProperty(key, Convert.ChangeType(req.Form[key], m_RequestFromDataParms[key] )));
                        m_log.Debug(string.Format("Insert From[{0}] into JsonObj", key));
                    }
                }
            }

            // Payload is not in the parameter table; it and the uploaded files are handled here.
            ParsePayloadAndFiles(req, ref request);

            m_log.Debug(string.Format("<< JsonString={0}", request.ToString(Newtonsoft.Json.Formatting.None)));
        }

        private void ParsePayloadAndFiles(HttpRequest request, ref JObject jObj) {
            m_log.Debug(">>");

            // Parse Payload from Json
            if (!string.IsNullOrEmpty(request.Form["Payload"]))
            {
                // The Payload field must hold a JSON object. Without a non-empty Payload, uploaded
                // files are not read at all.
                JObject payloadJObj = JObject.Parse(request.Form["Payload"]);

                JArray jrObjArray = new JArray();

                foreach (var fileKey in request.Files.AllKeys)
                {
                    if (m_RequestFiles.Contains(fileKey))
                    {
                        // The file content is read to the end as text and stored as a string in
                        // fileContent.
                        StreamReader reader = new StreamReader(request.Files[fileKey].InputStream);
                        JObject fileJObj = new JObject();

                        fileJObj.Add(new JProperty("fileName", request.Files[fileKey].FileName));
                        fileJObj.Add(new JProperty("fileContent", reader.ReadToEnd()));
                        
                        jrObjArray.Add(fileJObj);
                    }
                }

                // fileNeedDecoded is set only when at least one file was attached.
                if (jrObjArray.Count > 0)
                {
                    // If Payload already has a "file" property, JObject.Add throws and the whole
                    // request is rejected as INVALID_PARAMETER.
                    payloadJObj.Add(new JProperty("file", jrObjArray));
                    payloadJObj["fileNeedDecoded"] = true;
                }

                jObj.Add(new JProperty("Payload", payloadJObj));
            }
        }
    }
}
