/*
 * Sends one server's pending sessions in queue order, one HTTP POST per session, and stops at the
 * first session that has no content or fails to send. Each session's row is wrapped in a one-item
 * "sessions" JSON array and UTF-8 encoded, then gzip-compressed when over 204800 bytes. It is
 * posted to the URL held in the server's serverInfo with SSO cookies from ServerService. A send
 * succeeds only with HTTP 200 and a body whose "result" is 0, after which targetSession and
 * failCounter are written back through SchedulerDao.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Scheduler
{
    /// <summary>
    /// DoWork dequeues from the caller's own Queue object, so that queue is shorter or empty
    /// afterwards.
    /// </summary>
    class SendingWorker
    {
        private readonly ILog log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);
        private SchedulerDao dao;
        private const int SEND_TIMEOUT = 300000;//unit millisecond, POST process have a 5 minutes time limit could wait to get a response; 5 * 60 * 1000 = 300000           
        private ServerModel serverInfo;
        private Queue<int> sendingSessionList;

        public SendingWorker(ServerModel server, Queue<int> sessionList)
        {
            dao = new SchedulerDao();
            serverInfo = server;
            sendingSessionList = sessionList;
        }

        /// <summary>
        /// Process worker
        /// </summary>
        public void DoWork()
        {
            //ready to POST contents
            while (sendingSessionList.Count != 0)
            {
                // Each dequeued number leaves the queue whether or not its send succeeds.
                int sessionNumber = sendingSessionList.Dequeue();
                log.Debug(string.Format("To send data session. SessionNumber:{0}, serverId:{1}", sessionNumber, serverInfo.serverId));

                DataContentModel dataContent;
                // Example: queue [11, 12, 13]; 11 sends and targetSession becomes 11 with
                // failCounter 0; 12 fails, failCounter rises by one, targetSession stays 11, and
                // 13 is never tried.
                if (QueryOneDataContent(out dataContent, sessionNumber))
                {
                    List<DataContentModel> dataContents = new List<DataContentModel>();
                    dataContents.Add(dataContent);

                    string sendingJsonString = JSONSerialize(dataContents);
                    byte[] dataByte = Encoding.UTF8.GetBytes(sendingJsonString);

                    bool compressed = false;
                    // A payload of exactly 204800 bytes goes uncompressed; 204801 bytes is gzipped
                    // and flagged through the compression header in SendData.
                    if (dataByte.Length > 204800)//200KB
                    {
                        compressed = true;
                        dataByte = GZipCompress(dataByte);
                    }

                    log.Debug(string.Format("Send data size:{0} byte", dataByte.Length));
                    log.Debug(string.Format("Send data with compress:{0}", compressed));

                    if (SendData(dataByte, compressed))
                    {
                        log.Debug(string.Format("Send data success. SessionNumber:{0}, serverId:{1}", sessionNumber, serverInfo.serverId));
                        // Set only after a successful send, so the stored targetSession names the
                        // last session this server accepted, and Start passes that value to
                        // QuerySessionNumbers on its next pass.
                        serverInfo.targetSession = sessionNumber;
                        serverInfo.failCounter = 0;
                        dao.UpdateServerInfo(serverInfo);

                        continue;
                    }

                    //can't post to server
                    log.Warn(string.Format("Send data with error, skip this server. SessionNumber:{0}, serverId:{1}", sessionNumber, serverInfo.serverId));
                    // Only send failures raise failCounter; a missing content row breaks out below
                    // without touching the server record.
                    serverInfo.failCounter += 1;
                    dao.UpdateServerInfo(serverInfo);
                    break;

                }

                //no data content for sending
                log.Warn(string.Format("Can't find sending data, skip this server. SessionNumber:{0}, serverId:{1}", sessionNumber, serverInfo.serverId));
                // A session with no content stops the whole queue for this server, not just that
                // session.
                break;
            }

            log.DebugFormat("iAC => __{0}__: {1}: Leave", this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Send data to server by POST
        /// </summary>
        /// <param name="byteData">data</param>
        /// <param name="bCompressed">wether data have GZip compress</param>
        /// <returns></returns>
        private bool SendData(byte[] byteData, bool bCompressed)
        {
            // Create a request using a URL that can receive a post.
            WebRequest request = WebRequest.Create(serverInfo.serverInfo);
            log.DebugFormat($"__{this.GetType().Name}__: {MethodInfo.GetCurrentMethod().Name}: Server URL = {serverInfo.serverInfo}");
            // Tells the receiver whether the body is gzip data: "1" when GZipCompress was applied,
            // "0" otherwise; the content type is the same in both cases.
            request.Headers.Add("X-TMAC-Content-Compression", bCompressed ? "1" : "0");
            request.ContentType = "json/gzip";
            request.Method = "POST";
            // The timeout applies to the GetRequestStream and GetResponse calls below.
            request.Timeout = SEND_TIMEOUT;
            // Set the Method property of the request to POST.            
            request.ContentLength = byteData.Length;

            // The cookie is fetched for every POST and lies outside any try, so an exception from
            // ServerService or from the JObject cast propagates out of SendData and DoWork.
            object ssoCookie = new ServerService().GetServerInfoByGuid(new string[] { serverInfo.serverGuid }, false, true)[0].SSO.SSOCookie;
            List<string> cookieList = new List<string>();
            // Each property of the SSO cookie object becomes "name=value" and the pairs are joined
            // with ";", so {"a":"1","b":"2"} gives the header "a=1;b=2".
            foreach (KeyValuePair<string, string> sessionObject in ((JObject)ssoCookie).ToObject<Dictionary<string, string>>())
            {
                cookieList.Add(string.Join("=", sessionObject.Key, sessionObject.Value));
            }
            request.Headers.Add(HttpRequestHeader.Cookie, string.Join(";", cookieList));

            // Get the request stream.
            try
            {
                // Headers and ContentLength can no longer be changed once the request stream is
                // opened, which is why they are all set above.
                using (Stream dataStream = request.GetRequestStream())
                {
                    // Write the data to the request stream.
                    dataStream.Write(byteData, 0, byteData.Length);
                    // Close the Stream object.
                    dataStream.Close();
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.ToString());
                return false;
            }


            // Get the response.
            System.Net.HttpStatusCode httpResponseCode = System.Net.HttpStatusCode.NotFound;
            String responseString = string.Empty;
            try
            {
                // With HttpWebRequest, an HTTP error status such as 404 or 500 makes GetResponse
                // throw a WebException, which the catch turns into false.
                WebResponse response = request.GetResponse();
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    responseString = sr.ReadToEnd();
                }
                httpResponseCode = ((System.Net.HttpWebResponse)response).StatusCode;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
            log.DebugFormat("iAC => __{0}__: {1}: Response string = {2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, responseString);
            log.DebugFormat("iAC => __{0}__: {1}: Http status code = {2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, httpResponseCode);

            // Both checks must pass: a 200 response whose body is {"result":1} still returns
            // false.
            return (CheckResponse(responseString) ? (httpResponseCode == System.Net.HttpStatusCode.OK) : false);
        }

        /// <summary>
        /// Check resonse from server
        /// </summary>
        /// <param name="responseStr">response content</param>
        /// <returns></returns>
        private bool CheckResponse(String responseStr)
        {
            // A body that is not a JSON object is logged and counted as a failed send.
            JObject responseObj;
            try
            {
                responseObj = JsonConvert.DeserializeObject<JObject>(responseStr);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.ToString());
                return false;
            }

            // Only a result of exactly 0 counts as success; a null object or a missing "result"
            // property returns false.
            if (responseObj != null && responseObj["result"] != null)
            {
                Int32 responseResult = responseObj["result"].ToObject<Int32>();
                log.DebugFormat("iAC => __{0}__: {1}: Response result: {2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, responseResult);
                return responseResult == 0;
            }
            else
            {
                log.ErrorFormat("iAC => __{0}__: {1}: Response JSON format is wrong!", this.GetType().Name, MethodInfo.GetCurrentMethod().Name);
                return false;
            }

        }

        /// <summary>
        /// GZip Compress
        /// </summary>
        /// <param name="data">Input: Orignal Data</param>
        /// <returns>Output: Compressed Data</returns>
        private byte[] GZipCompress(byte[] data)
        {
            // Declared outside the using block because disposing the GZipStream also closes it;
            // ToArray still works on a closed MemoryStream.
            var compress = new MemoryStream();

            // Disposing the GZipStream at the end of this block writes the gzip trailer, so
            // ToArray must come after the block to return a complete stream.
            using (var original = new MemoryStream(data))
            using (var compressionStream = new System.IO.Compression.GZipStream(compress, System.IO.Compression.CompressionMode.Compress))
            {
                var buffer = new byte[0x7fff];
                var read = 0;

                // Copies the input in buffer-sized chunks until Read returns 0.
                while ((read = original.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // write compressed data
                    compressionStream.Write(buffer, 0, read);
                }
            }

            return compress.ToArray();
        }

        /// <summary>
        /// contents Structure
        /// {
        ///   "sessions": [
        ///    {
        ///         "sessionNumber" : session_number,
        ///         "actionType" : action_type,
        ///         "dataGuid" : data_guid,
        ///         "dataContent" : data_content
        ///     },
        ///        "..."
        ///    ]
        ///  }
        /// </summary>
        /// <param name="dataContents">data content model list</param>
        /// <returns>JSON string</returns>
        private string JSONSerialize(List<DataContentModel> dataContents)
        {
            // Writes four fields per content; one content gives compact JSON such as
            // {"sessions":[{"sessionNumber":12,"actionType":2,"dataGuid":"...","dataContent":"..."}]}.
            JObject rss = new JObject();
            JArray sessions = new JArray();
            foreach (DataContentModel singleContent in dataContents)
            {
                JObject session = new JObject();
                session.Add(new JProperty("sessionNumber", singleContent.sessionNumber));
                session.Add(new JProperty("actionType", singleContent.actionType));
                session.Add(new JProperty("dataGuid", singleContent.dataGuid));
                session.Add(new JProperty("dataContent", singleContent.dataContent));
                sessions.Add(session);
            }
            rss.Add(new JProperty("sessions", sessions));
            // Formatting.None writes no indentation, so the size compared against 204800 is the
            // compact size.
            string result = JsonConvert.SerializeObject(rss, Newtonsoft.Json.Formatting.None);
            log.DebugFormat("iAC => __{0}__: {1}: Send JSON obj = {2}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, result);
            return result;
        }

        /// <summary>
        /// Query one data content
        /// </summary>
        /// <param name="sessionNumber">session number</param>
        /// <returns>Data content model</returns>
        private bool QueryOneDataContent(out DataContentModel dataContent, int sessionNumber)
        {
            var errorCode = dao.QueryOneDataContent(out dataContent, sessionNumber);
            // A row whose SessionNumber is 0 is treated the same as a missing row, and so is any
            // query error.
            if (errorCode != IacErrorCode.SUCCESS || dataContent.sessionNumber == 0)
            {
                log.DebugFormat("__{0}__: {1}: No data content! Error code = {2}; Session Number = {3}", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, errorCode, dataContent.sessionNumber);
                return false;
            }
            log.DebugFormat("iAC => __{0}__: {1}: Leave", GetType().Name, MethodInfo.GetCurrentMethod().Name);
            return true;
        }
    }
}
