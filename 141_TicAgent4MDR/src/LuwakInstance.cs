/*
 * Sends log and data payloads over HTTP for one configured destination and checks this agent's
 * GUID with the server. Each send builds an MDRHttpClient on the shared connection pool and posts.
 * It returns true only for status 200 with a body that parses as a LuwakResponse; any other status
 * or any exception is logged and reported as false rather than thrown. LuwakManager creates the
 * instance and calls ValidateAgentGuid right after construction. None of the async methods awaits
 * anything, so each request runs to completion on the calling thread before its task is returned.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;

using AlmeZo.CALLEDOR.Utilities.Luwak;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using log4net ;

namespace TicAgent4MDR
{
    /// <summary>
    /// Shape of the JSON body that a successful send returns. JavaScriptSerializer fills the
    /// properties by name and leaves any missing one at 0.
    /// </summary>
    internal struct LuwakResponse
    {
        //saved count of logs sent from luwak agent
        public int inputCount { get; set; }
        //saved count of logs sent to MBS database, including duplicated and non-exist log
        public int succeededCount { get; set; }
        //saved count of logs failed to sent to MBS database, including duplicated and non-exist log
        public int failedCount { get; set; }
    }
    public class LuwakInstance
    {
        //log4net
        private static readonly ILog LOGGER = LogManager.GetLogger(typeof(LuwakInstance));

        private readonly string urlValidation;

        public static readonly string PARAM_NAME_SENDERGUID = "senderGuid";
        private const string VALIDATE_URL = "/guid/validate";
        
        /// <summary>
        /// Name comes from the LuwakConfig object that LuwakServerConfig keeps and updates in place
        /// on each reload.
        /// </summary>
        public string Name { get{ return config.name;}}
        public string URL {get{ return url;}}

        //byte array
        public async Task<bool> SendData(byte[] byteArray)
        {
            // The bytes are posted unchanged under the gzip encoding header; unlike the string
            // overload, this one does no compression of its own.
            try
            {
                MDRHttpClient client = new MDRHttpClient(ConnectionPoolSingleton.Instance().ConnPool);
                client.SetHeader("X-Content-Encoding", "gzip");
                MDRHttpResp resp = client.Post(this.URL, byteArray, "text/plain");

                LOGGER.InfoFormat("SendData: Response status code: {0}",resp.status);
                // Normalised so the logged text, and the string handed to process_response, are
                // never null.
                string response_str = string.IsNullOrEmpty(resp.data) ? string.Empty : resp.data;
                if(resp.status==200)
                {
                    LOGGER.InfoFormat("SendData: response from server: {0}", response_str);
                    // A 200 still counts as failure if the body is not valid JSON for
                    // LuwakResponse.
                    return process_response(ref response_str);
                }
                else
                {
                    LOGGER.ErrorFormat("SendData: Response content: {0}", response_str);
                }
            }
            catch (Exception ex)
            {
                // proxyConfig is read here only to add its proxy flag to the error log.
                LOGGER.ErrorFormat("SendData: send to Luwak:{0}, using proxy:{1}", this.URL, proxyConfig.isEnable.ToString());
                LOGGER.ErrorFormat("SendData: Message:{0}, Error:{1}", ex.Message, ex.InnerException);
                LOGGER.DebugFormat("SendData: stacktrace: {0}", ex.StackTrace);
            }
            return false;
        }

        //string
        public async Task<bool> SendData(string strData)
        {
            try
            {
                MDRHttpClient client = new MDRHttpClient(ConnectionPoolSingleton.Instance().ConnPool);
                client.SetHeader("Content-Type", "text/plain; charset=utf-8");
                client.SetHeader("X-Content-Encoding", "gzip");
                byte[] gzData;
                // The GZipStream must be disposed before ms.ToArray(), because disposing writes
                // the final compressed block and footer; reading earlier would give truncated gzip
                // data. ToArray still works after the GZipStream has closed the MemoryStream.
                using (MemoryStream ms = new MemoryStream())
                {
                    using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                    {
                        // Text is encoded as UTF-8 to match the charset in the headers; a
                        // 10-character ASCII string yields 10 bytes before compression.
                        byte[] raw = Encoding.UTF8.GetBytes(strData);
                        gz.Write(raw, 0, raw.Length);
                    }
                    gzData = ms.ToArray();
                }
                MDRHttpResp resp = client.Post(this.URL, gzData, "application/json; charset=utf-8");

                LOGGER.InfoFormat("SendData: Response status code: {0}",resp.status);
                string response_str = string.IsNullOrEmpty(resp.data) ? string.Empty : resp.data;
                if(resp.status==200)
                {
                    LOGGER.InfoFormat("SendData: response from server: {0}", response_str);
                    return process_response(ref response_str);
                }
                else
                {
                    LOGGER.ErrorFormat("SendData: Response content: {0}", response_str);
                }                
            }
            catch (Exception ex)
            {
                LOGGER.ErrorFormat("SendData: send to Luwak:{0}, using proxy:{1}", this.URL, proxyConfig.isEnable.ToString());
                LOGGER.ErrorFormat("SendData: Message:{0}, Error:{1}", ex.Message, ex.InnerException);
                LOGGER.DebugFormat("SendData: stacktrace: {0}", ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Posts the file at filePath as a multipart form to formUrl, which is used in place of
        /// this instance's URL, with senderGuid added to the form fields. A caller's dictionary is
        /// changed in place. If it already holds senderGuid, Add throws ArgumentException and the
        /// call returns false.
        /// </summary>
        public async Task<bool> SendDataMultiPart(string filePath, Dictionary<string, string> postParameters, string formUrl)
        {
            try
            {
                Dictionary<string, string> post_params = null;
                if(postParameters == null)
                {
                    post_params = new Dictionary<string, string>();
                }
                else
                {
                    post_params = postParameters;
                }
                post_params.Add(PARAM_NAME_SENDERGUID, guid);
                MDRHttpClient client = new MDRHttpClient(ConnectionPoolSingleton.Instance().ConnPool);
                client.SetHeader("X-Content-Encoding", "gzip");
                MDRHttpResp resp = client.Post(formUrl, post_params, filePath);

                LOGGER.InfoFormat("SendDataMultiPart: Response status code: {0}",resp.status);
                string response_str = string.IsNullOrEmpty(resp.data) ? string.Empty : resp.data;
                if(resp.status==200)
                {
                    LOGGER.InfoFormat("SendDataMultiPart: response from server: {0}", response_str);
                    return process_response(ref response_str);
                }
                else
                {
                    LOGGER.ErrorFormat("SendDataMultiPart: Response content: {0}", response_str);
                }                
            
            }
            catch (Exception ex)
            {
                LOGGER.ErrorFormat("SendDataMultiPart: send to Luwak:{0}, using proxy:{1}", formUrl, proxyConfig.isEnable.ToString());
                LOGGER.ErrorFormat("SendDataMultiPart: Message:{0}, Error:{1}", ex.Message, ex.InnerException);
                LOGGER.DebugFormat("SendDataMultiPart: stacktrace: {0}", ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Reply to the GUID check; only existent is read.
        /// </summary>
        internal struct LuwakValidateResponse
        {
           public string guid { get; set;}
           public bool existent { get; set;} 
        }

        /*
        save counts of MBS originally saved saved to MBS after force-sending, not include logs sent twice
        str format=
        {
            "inputCount":numbers,
            "succeededCount":numbers,
            "failedCount":number
        }
        */
        private bool process_response(ref string response_str)
        {
            try
            {
                // MaxJsonLength is raised to Int32.MaxValue so that a long reply is not rejected
                // by the serializer's default length limit.
                JavaScriptSerializer json_cvt = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue } ;
                LuwakResponse response_counts = json_cvt.Deserialize<LuwakResponse>(response_str);

                LOGGER.InfoFormat("process_response: counts of logs sent: {0}", response_counts.inputCount);
                LOGGER.InfoFormat("process_response: counts of logs success in Luwak: {0}", response_counts.succeededCount);
                LOGGER.InfoFormat("process_response: counts of logs fail in Luwak: {0}", response_counts.failedCount);
                // Returns true once parsing succeeds, whatever the counts are. For example,
                // {"inputCount":10,"succeededCount":7,"failedCount":3} is logged and still gives
                // true.
                return true;
            }
            catch(System.Exception ex)
            {
                LOGGER.ErrorFormat("process_response: deserialize luwak response error: {0}",ex.Message);
                LOGGER.DebugFormat("process_response: stacktrace: {0}",ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// The request URL is the lowercased name of the instance type, so LuwakInstanceType.TMCM
        /// gives "tmcm", a relative path; server_addr from the config is not read here. The
        /// validation path is always /guid/validate.
        /// </summary>
        public LuwakInstance(LuwakConfig luwak_config, string agentGuid, TMCMExternalProxySettings luwak_proxy, LuwakInstanceType type)
        {
            this.config = luwak_config;
            this.proxyConfig = luwak_proxy;
            LuwakInstanceType luwakType = type;
            this.guid = agentGuid;
            String luwakName = luwakType.ToString().ToLower();
            this.url = luwakName;
            this.urlValidation = VALIDATE_URL;
        }
        /// <summary>
        /// Posts the GUID string as the body and maps the outcome. A 200 with existent true stays
        /// Success and a 200 with existent false gives NotRegistry. Any other status gives
        /// NetworkError, and any exception, including a body that will not parse, gives
        /// UnknownError.
        /// </summary>
        public ValidateMsgType ValidateAgentGuid()
        {
            ValidateMsgType status = ValidateMsgType.Success;
            try
            {
                MDRHttpClient client = new MDRHttpClient(ConnectionPoolSingleton.Instance().ConnPool);
                client.SetHeader("Content-Type", "text/plain");
                MDRHttpResp resp = client.Post(urlValidation, guid, "application/json; charset=utf-8");

                if (resp.status == 200)
                {
                    LOGGER.InfoFormat("response from server: {0}", resp.data);
                    JavaScriptSerializer json_cvt = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue } ;
                    LuwakValidateResponse json_response = json_cvt.Deserialize<LuwakValidateResponse>(resp.data);
                    if(!json_response.existent)
                    {
                        status = ValidateMsgType.NotRegistry;
                    }
                }
                else
                {
                    LOGGER.ErrorFormat("The validation url return http status code: {0}",resp.status);
                    status = ValidateMsgType.NetworkError;
                }
            }
            catch (Exception ex)
            {
                LOGGER.ErrorFormat("encounter unknow error: {0}", ex.Message);
                LOGGER.DebugFormat("stacktrace: {0}", ex.StackTrace);
                status = ValidateMsgType.UnknownError;
            }
            return status;
        }

        /// <summary>
        /// Held by reference, the same object LuwakServerConfig updates, so a later change to
        /// server_addr there is visible through this field.
        /// </summary>
        private readonly LuwakConfig config;
        private readonly string url;
        private readonly string guid;
        private readonly TMCMExternalProxySettings proxyConfig;
    }
}
