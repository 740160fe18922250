/*
 * Wraps the HTTP calls an MDR agent makes to the CALLEDOR Luwak module: registering for a
 * certificate, unregistering, enabling, disabling, publishing capabilities, fetching and
 * confirming tasks, renewing the certificate and uploading task status. Registration drives
 * libcurl directly, collecting the body into a fixed byte buffer through OnWriteData, and returns
 * its certificate through out parameters. The other calls go through MDRHttpClient. Unregister,
 * Enable, Disable and UpdateCapability use the static pool stored by SetConnectionPool, while the
 * task and renewal calls take a pool argument. Most calls map transport failures, HTTP status and
 * the server's JSON status field onto an int or bool result.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using System.Reflection;
using CurlSharp;
using AlmeZo.CALLEDOR.MDRProcessor.NET.Luwak.DataModels;
using AlmeZo.CALLEDOR.Utilities.Luwak;
using System.Text;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.MDRProcessor.NET.Luwak
{
    public class MDRAPI
    {
        /// <summary>
        /// Shared by Unregister, UpdateCapability, Enable and Disable, which hand it to
        /// MDRHttpClient; it stays null until SetConnectionPool runs.
        /// </summary>
        static Utilities.DB.IConnectionPool m_dbConnPool = null;

        /// <summary>
        /// Proxy options read only by RegisterToLuwak_Curl; type is matched case-insensitively
        /// against "http", "socks4" and "socks5".
        /// </summary>
        public class ProxySettings
        {
            public string type { set; get; }
            public string server { set; get; }
            public int port { set; get; }
            public string account { set; get; }
            public string password { set; get; }
        }

        /// <summary>
        /// Set db connetion pool.
        /// </summary>
        /// <param name="connPool">database connetion pool.</param>
        public static void SetConnectionPool(Utilities.DB.TmConnectionPool connPool)
        {
            // Replaces the pool for all later calls that use the static field; the other public
            // calls take their own pool parameter and ignore this one.
            m_dbConnPool = connPool;
        }

        /// <summary>
        /// Callback function for libcurl to receive body
        /// </summary>
        /// <param name="buf">body which LibCurl return</param>
        /// <param name="size">body size</param>
        /// <param name="nmemb">number of items</param>
        /// <param name="extraData">pointer that OnWriteData can use</param>
        /// <returns></returns>
        private static int OnWriteData(byte[] buf, int size, int nmemb, object extraData)
        {
            // The buffer starts zero-filled, so its first zero byte marks where previously
            // received data ends; each new chunk is copied from that position, appending chunks in
            // arrival order.
            byte[] buffer = (byte[])extraData;
            buf.CopyTo((byte[])extraData, GetFirstOccurance(buffer));
            // Reporting size*nmemb tells libcurl the whole chunk was consumed; libcurl treats any
            // other count as a write error and aborts the transfer.
            return size * nmemb;
        }

        private static int GetFirstOccurance(byte[] byteArray, byte byteToFind = 0)
        {
            // Returns -1 when the value is absent, for example once a buffer holds no zero byte at
            // all.
            return Array.IndexOf(byteArray, byteToFind);
        }

        /// <summary>
        /// Register to CALLEDOR's Luwak Module
        /// </summary>
        /// <param name="serverAddress">CALLEDOR's Luwak addreess</param>
        /// <param name="senderGuid">The sender's guid that MDR agent are using</param>
        /// <param name="param">Register Parameters</param>
        /// <param name="proxySetting">HTTP Proxy setting</param>
        /// <param name="bBypassRemoteCertValid">Bypass CALLEDOR's certificate validation</param>
        /// <param name="nConnectTimeout">Connect time out in second</param>
        /// <param name="certBase64">Client certificate and signature (Base64 encoded)</param>
        /// <param name="resultDetail">registration failure detail status</param>
        /// <returns>
        /// <param>0- OK</param>
        /// <param>-1- General Error</param>
        /// <param>-2- HTTP Error</param>
        /// <param>-3- Time out</param>
        /// </returns>
        public static int RegisterToLuwak_Curl(string serverAddress, string senderGuid, LuwakRegisterRequestParam param,
            ProxySettings proxySetting, bool bBypassRemoteCertValid, int nConnectTimeout, out string certBase64, out string resultDetail, ref int nTICRetCode)
        {
            // Result codes: 0 success, -1 exception or unparseable reply, -2 curl or HTTP failure,
            // -3 timeout; certBase64 and resultDetail start empty so every failure path leaves
            // them empty unless set later.
            int nRetCode = 0;
            certBase64 = string.Empty;
            resultDetail = string.Empty;
            // Whole response body must fit here, with the zero bytes still free acting as the
            // end-of-data marker used by OnWriteData and by the read-back below.
            byte[] buffer = new byte[10000];
            string strJsonRespBody = string.Empty;
            try
            {
                // Json body
                string strJson = JsonConvert.SerializeObject(param, Formatting.Indented);
                // A fresh easy handle per call, so no options leak between registrations.
                CurlEasy curl = new CurlEasy();
                // url
                string strRequestUrl = serverAddress.TrimEnd('/') + "/mdr_mgr/v1/cert";
                // set url
                curl.SetOpt(CurlOption.Url, strRequestUrl);
                Logger.Instance.DebugFormat("[Register] request url:{0}", strRequestUrl);
                // Logs only the listed parameter fields, built as an anonymous object, not the
                // exact serialized body sent below.
                Logger.Instance.DebugFormat("[Register] request body:{0}", JsonConvert.SerializeObject(new { param.csr, param.ip, param.hostname, param.product_name, param.product_version, param.capability }, Formatting.Indented));
                // Use post
                curl.SetOpt(CurlOption.Post, 1);
                // bypass checking certificate or not
                if (bBypassRemoteCertValid)
                {
                    // skip SSL
                    curl.SetOpt(CurlOption.SslVerifyPeer, false);
                    // With both checks off the connection proceeds whatever certificate or host
                    // name the server presents.
                    curl.SetOpt(CurlOption.SslVerifyHost, false);
                }
                else
                {
                    // CA bundle path comes from the registry HomeDirectory value, falling back to
                    // the literal default folder, with Certificate\cacert.pem appended by
                    // Path.Combine.
                    curl.SetOpt(CurlOption.CAInfo, System.IO.Path.Combine((string)CALLEDORRegistry.GetValue(@"\", "HomeDirectory", @"C:\Program Files (x86)\AlmeZo\Control Manager"), @"Certificate\cacert.pem"));
                    curl.SetOpt(CurlOption.SslVerifyPeer, true);
                    // Host verification is passed as true here; peer verification uses the bundle
                    // configured just above.
                    curl.SetOpt(CurlOption.SslVerifyHost, true);
                }
                // connection timeout
                curl.SetOpt(CurlOption.ConnectTimeout, nConnectTimeout);
                // timeout
                curl.SetOpt(CurlOption.Timeout, nConnectTimeout);
                // headers
                CurlSlist headers = new CurlSlist();
                headers.Append("Content-Type: application/json;charset=UTF-8");
                // Sender and source GUID headers both carry the same senderGuid value.
                headers.Append(string.Format("X-TIC-SenderGUID: {0}", senderGuid));
                headers.Append(string.Format("X-TIC-SourceGUID: {0}", senderGuid));
                curl.SetOpt(CurlOption.HttpHeader, headers);
                Logger.Instance.DebugFormat("Content-Type: application/json;charset=UTF-8");
                Logger.Instance.DebugFormat(string.Format("X-TIC-SenderGUID: {0}", senderGuid));
                Logger.Instance.DebugFormat(string.Format("X-TIC-SourceGUID: {0}", senderGuid));
                // request body
                curl.SetOpt(CurlOption.PostFields, strJson);
                // Explicit size uses the string's character count.
                curl.SetOpt(CurlOption.PostFieldSize, strJson.Length);
                // resp.responseBody callback
                curl.WriteFunction = OnWriteData;
                // resp.responseBody callback extra data
                curl.WriteData = buffer;
                if (proxySetting != null)
                {
                    // An unrecognised type sets no proxy type, yet server and port are still
                    // applied below.
                    if (proxySetting.type.ToLower() == "http")
                    {
                        curl.SetOpt(CurlOption.ProxyType, CurlProxyType.Http);
                    }
                    else if (proxySetting.type.ToLower() == "socks4")
                    {
                        curl.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks4);
                    }
                    else if (proxySetting.type.ToLower() == "socks5")
                    {
                        curl.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks5);
                    }
                    // proxy server
                    curl.SetOpt(CurlOption.Proxy, proxySetting.server);
                    // proxy port
                    curl.SetOpt(CurlOption.ProxyPort, proxySetting.port);

                    // proxy user and password
                    if (proxySetting.account.Length > 0)
                    {
                        if (proxySetting.password.Length > 0)
                        {
                            curl.SetOpt(CurlOption.ProxyUserPwd, proxySetting.account + ":" + proxySetting.password);
                        }
                        else
                        {
                            curl.SetOpt(CurlOption.ProxyUserPwd, proxySetting.account + ":");
                        }
                    }
                }
                // perform
                CurlCode ret = curl.Perform();
                int resCode = 0;
                Logger.Instance.InfoFormat("[Register] CurlRet :{0}", ret);
                // Response code stays 0 if no HTTP response was received, which falls into the -2
                // branch unless curl reported a timeout.
                curl.GetInfo(CurlInfo.ResponseCode, ref resCode);
                // Check result
                if (ret == CurlCode.Ok && resCode == 200)
                {
                    // The first zero byte gives the body length; example: a 57-byte body leaves
                    // byte 57 as zero, so nEndPos is 57 and exactly those bytes are decoded as
                    // UTF-8.
                    int nEndPos = GetFirstOccurance(buffer);
                    if (nEndPos > 0)
                    {
                        byte[] newBuffer = new byte[nEndPos];
                        Array.Copy(buffer, newBuffer, nEndPos);
                        strJsonRespBody = Encoding.UTF8.GetString(newBuffer);
                        Logger.Instance.InfoFormat("[Register] respCode: {0}, respBody:{1}", resCode, strJsonRespBody);
                    }
                    else
                    {
                        strJsonRespBody = string.Empty;
                        Logger.Instance.InfoFormat("[Register] respCode: {0}, respBody is empty", resCode);
                    }
                }
                else if (ret == CurlCode.OperationTimeout)
                {
                    // Timeout is reported separately from other curl or HTTP failures so callers
                    // can retry differently.
                    nRetCode = -3;
                }
                else
                {
                    nRetCode = -2;
                    Logger.Instance.ErrorFormat("[Register] curlret:{0}, http status code:{1}", ret, resCode);
                }
            }
            catch (Exception e)
            {
                // Any exception during setup or transfer becomes the general error -1.
                Logger.Instance.InfoFormat("[Register] Exception: {0}", e.ToString());
                nRetCode = -1;
            }
            // The reply is parsed only after a successful transfer; failure codes skip parsing and
            // keep nTICRetCode unchanged.
            if (nRetCode == 0)
            {
                Logger.Instance.InfoFormat("[Register] Data: {0}", strJsonRespBody);
                try
                {
                    // Parse Json
                    LuwakRegisterResponseParam resp = JsonConvert.DeserializeObject<LuwakRegisterResponseParam>(strJsonRespBody);
                    // Server status goes to nTICRetCode whether or not it signals success, so
                    // callers can inspect rejections.
                    nTICRetCode = resp.status;
                    // Only this status value yields a certificate; any other value is also copied
                    // as text into resultDetail while the return code stays 0.
                    if (nTICRetCode == 7811000)
                    {
                        certBase64 = resp.data.cert;
                        resultDetail = string.Empty;
                    }
                    else
                    {
                        Logger.Instance.ErrorFormat("[Register] Response:{0}", resp.status);
                        certBase64 = string.Empty;
                        resultDetail = resp.status.ToString();
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.ErrorFormat("[Register] Parse Response Exception:{0}", e.ToString());
                    certBase64 = string.Empty;
                    resultDetail = string.Empty;
                    // A body that cannot be read as the expected response object downgrades the
                    // result to -1 and clears both outputs.
                    nRetCode = -1;
                }
            }
            return nRetCode;
        }

        /// <summary>
        /// Unregister from CALLEDOR's Luwak Module
        /// </summary>
        /// <returns>
        /// <param>0- OK</param>
        /// <param>-1- General Error</param>
        /// <param>-2- HTTP error</param>
        /// <param>-3- Time out</param>
        /// </returns>
        public static int Unregister()
        {
            // Besides 0, -1, -2 and -3, a non-success server status is returned as is, so callers
            // can see values outside the documented list.
            int nRetCode = 0;
            try
            {
                MDRHttpClient client = new MDRHttpClient(m_dbConnPool);
                // Path carries a leading slash and an empty body; the client resolves it against
                // its own configured server.
                MDRHttpResp resp = client.Delete("/mdr_mgr/v1/cert", string.Empty, "application/json; charset=utf-8");
                if (resp.ret_curlcode == CurlCode.OperationTimeout)
                {
                    nRetCode = -3;
                }
                else if (resp.ret_curlcode == CurlCode.Ok)
                {
                    if (resp.status == 200)
                    {
                        MDRGeneralResponse returnObj = JsonConvert.DeserializeObject<MDRGeneralResponse>(resp.data);
                        Logger.Instance.DebugFormat("[Unregister] Status: {0}", returnObj.status);
                        // This value is the success status for deletion; it leaves nRetCode at 0.
                        if (returnObj.status != 7812000)
                        {
                            nRetCode = returnObj.status;
                        }
                    }
                    else
                    {
                        Logger.Instance.ErrorFormat("[Unregister] Http Status Code: {0}", resp.status);
                        nRetCode = -2;
                    }
                }
                else
                {
                    Logger.Instance.ErrorFormat("[Unregister] Curl Ret: {0}", resp.ret_curlcode);
                    nRetCode = -2;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("[Unregister] Exception:{0}", e.ToString());
                nRetCode = -1;
            }

            return nRetCode;
        }

        /// <summary>
        /// Update product's capability to CALLEDOR's Luwak Module
        /// </summary>
        /// <returns>
        /// <param>0- OK</param>
        /// <param>-1- General Error</param>
        /// </returns>
        public static int UpdateCapability()
        {
            // Returns 0, -1, or a non-success server status passed through unchanged.
            int nRetCode = 0;
            try
            {
                MDRHttpClient client = new MDRHttpClient(m_dbConnPool);
                CapabilityRequest requestBody = new CapabilityRequest();
                requestBody.capability = new List<string>();
                // Advertises every member name of MDRTaskType in declaration order; example:
                // members named A and B produce {"capability":["A","B"]}, so adding an enum member
                // changes what is reported.
                foreach (MDRTaskType taskType in Enum.GetValues(typeof(MDRTaskType)))
                {
                    requestBody.capability.Add(taskType.ToString());
                }
                string strRequestBody = JsonConvert.SerializeObject(requestBody);
                Logger.Instance.DebugFormat("Capability Request Body:{0}", strRequestBody);
                MDRHttpResp resp = client.Post("/mdr_mgr/v1/capability", strRequestBody, "application/json; charset=utf-8");
                // The curl result code is not checked here; any non-200 status, including a
                // timeout response, maps to -1.
                if (resp.status == 200)
                {
                    MDRGeneralResponse returnObj = JsonConvert.DeserializeObject<MDRGeneralResponse>(resp.data);
                    Logger.Instance.DebugFormat("[UpdateCapability] Status: {0}", returnObj.status);
                    // Value treated as success for the capability update.
                    if (returnObj.status != 7816000)
                    {
                        nRetCode = returnObj.status;
                    }
                }
                else
                {
                    Logger.Instance.ErrorFormat("[UpdateCapability Http Status Code: {0}", resp.status);
                    nRetCode = -1;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("[UpdateCapability] Exception:{0}", e.ToString());
                nRetCode = -1;
            }
            return nRetCode;
        }

        /// <summary>
        /// Update product's is enabled to CALLEDOR's Luwak Module
        /// </summary>
        /// <returns>
        /// <param>0- OK</param>
        /// <param>-1- General Error</param>
        /// <param>-2- HTTP error</param>
        /// <param>-3- Time out</param>
        /// </returns>
        public static int Enable()
        {
            // Same result mapping as Unregister; the empty JSON object is sent because the
            // endpoint takes a POST with no fields.
            int nRetCode = 0;
            try
            {
                MDRHttpClient client = new MDRHttpClient(m_dbConnPool);
                MDRHttpResp resp = client.Post("/mdr_mgr/v1/cert/enable", "{}", "application/json; charset=utf-8");
                if (resp.ret_curlcode == CurlCode.OperationTimeout)
                {
                    nRetCode = -3;
                }
                else if (resp.ret_curlcode == CurlCode.Ok)
                {
                    if (resp.status == 200)
                    {
                        MDRGeneralResponse returnObj = JsonConvert.DeserializeObject<MDRGeneralResponse>(resp.data);
                        Logger.Instance.DebugFormat("[Enable] Status: {0}", returnObj.status);
                        // Value treated as success for enabling; anything else is returned as the
                        // result.
                        if (returnObj.status != 7814000)
                        {
                            nRetCode = returnObj.status;
                        }
                    }
                    else
                    {
                        Logger.Instance.ErrorFormat("[Enable] Http Status Code: {0}", resp.status);
                        nRetCode = -2;
                    }
                }
                else
                {
                    Logger.Instance.ErrorFormat("[Enable] resp.ret_curlcode: {0}", resp.ret_curlcode);
                    nRetCode = -2;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("[Enable] Exception:{0}", e.ToString());
                nRetCode = -1;
            }
            return nRetCode;
        }

        /// <summary>
        /// Update product's is disabled to CALLEDOR's Luwak Module
        /// </summary>
        /// <returns>
        /// <param>0- OK</param>
        /// <param>-1- General Error</param>
        /// <param>-2- HTTP error</param>
        /// <param>-3- Time out</param>
        /// </returns>
        public static int Disable()
        {
            // Mirrors Enable against the disable endpoint with its own success status.
            int nRetCode = 0;
            try
            {
                MDRHttpClient client = new MDRHttpClient(m_dbConnPool);
                MDRHttpResp resp = client.Post("/mdr_mgr/v1/cert/disable", "{}", "application/json; charset=utf-8");
                if (resp.ret_curlcode == CurlCode.OperationTimeout)
                {
                    nRetCode = -3;
                }
                else if (resp.ret_curlcode == CurlCode.Ok)
                {
                    if (resp.status == 200)
                    {
                        MDRGeneralResponse returnObj = JsonConvert.DeserializeObject<MDRGeneralResponse>(resp.data);
                        Logger.Instance.DebugFormat("[Disable] Status: {0}", returnObj.status);
                        // Value treated as success for disabling; anything else is returned as the
                        // result.
                        if (returnObj.status != 7815000)
                        {
                            nRetCode = returnObj.status;
                        }
                    }
                    else
                    {
                        Logger.Instance.ErrorFormat("[Disable] Http Status Code: {0}", resp.status);
                        nRetCode = -2;
                    }
                }
                else
                {
                    Logger.Instance.ErrorFormat("[Disable] resp.ret_curlcode: {0}", resp.ret_curlcode);
                    nRetCode = -2;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("[Disable] Exception:{0}", e.ToString());
                nRetCode = -1;
            }

            return nRetCode;
        }

        /// <summary>
        /// Query tasks from CALLEDOR
        /// </summary>
        /// <param name="dbConnPool"></param>
        /// <returns>cURL response information</returns>
        public static MDRHttpResp QueryTasks(Utilities.DB.IConnectionPool dbConnPool)
        {
            // No try/catch here: exceptions from the client reach the caller, and the raw response
            // is returned without checking curl code or status.
            Logger.Instance.DebugFormat("QueryTasks: QueryTasks() >>>");

            // Path has no leading slash, unlike the static-pool calls above; it is passed to the
            // client as written.
            string apiPath = "mdr_mgr/v1/tasks";
            Logger.Instance.DebugFormat("QueryTasks: [Luwak API][{0}][GET] request", apiPath);
            MDRHttpClient client = new MDRHttpClient(dbConnPool);
            // GET with an empty body; the caller interprets resp.status and resp.data.
            MDRHttpResp resp = client.Get(apiPath, "", "application/json; charset=utf-8");
            Logger.Instance.DebugFormat("QueryTasks: [Luwak API][{0}][GET] receive=\n{1}", apiPath,
               JsonConvert.SerializeObject(resp, Formatting.Indented));

            Logger.Instance.DebugFormat("QueryTasks: QueryTasks() <<<");
            return resp;
        }

        /// <summary>
        /// Renew Cert from CALLEDOR
        /// </summary>
        /// <param name="dbConnPool"></param>
        /// <param name="csr"></param>
        /// <returns>cURL response information</returns>
        public static MDRHttpResp RenewCert(Utilities.DB.IConnectionPool dbConnPool, string csr)
        {
            // Sends the new CSR by PUT to the same path that registration POSTs to; the caller
            // checks the returned response, and exceptions are not caught.
            Logger.Instance.DebugFormat("Renew Cert: RenewCerts() >>>");

            string apiPath = "mdr_mgr/v1/cert";
            Logger.Instance.DebugFormat("Renew Certs: [Luwak API][{0}][PUT] request", apiPath);
            MDRHttpClient client = new MDRHttpClient(dbConnPool);
            LuwakRenewCertRequestParam requestBody = new LuwakRenewCertRequestParam();
            requestBody.csr = csr;
            MDRHttpResp resp = client.Put(apiPath,
                JsonConvert.SerializeObject(requestBody), "application/json; charset=utf-8");
            Logger.Instance.DebugFormat("Renew Certs: [Luwak API][{0}][PUT] receive=\n{1}", apiPath,
               JsonConvert.SerializeObject(resp, Formatting.Indented));

            Logger.Instance.DebugFormat("Renew Certs: RenewCerts() <<<");
            return resp;
        }

        /// <summary>
        /// Confirm received task from Agent
        /// </summary>
        /// <param name="dbConnPool"></param>
        /// <returns>cURL response information</returns>
        public static MDRHttpResp ConfirmTaskReceived(string strTaskID, Utilities.DB.IConnectionPool dbConnPool)
        {
            // Acknowledges exactly one task by wrapping its ID in a single-element TaskList; the
            // raw response is returned and exceptions propagate.
            Logger.Instance.DebugFormat("ConfirmTaskReceived: ConfirmTaskReceived() >>>");
            MDRConfirmTaskReceivedRequest request = new MDRConfirmTaskReceivedRequest();
            request.TaskList = new List<string>();
            request.TaskList.Add(strTaskID);

            string apiPath = "mdr_mgr/v1/tasks";
            Logger.Instance.DebugFormat("ConfirmTaskReceived: [Luwak API][{0}][PUT] request = {1}", apiPath, JsonConvert.SerializeObject(request));
            MDRHttpClient client = new MDRHttpClient(dbConnPool);
            MDRHttpResp resp = client.Put(apiPath, JsonConvert.SerializeObject(request), "application/json; charset=utf-8");
            Logger.Instance.DebugFormat("ConfirmTaskReceived: [Luwak API][{0}][PUT] response = {1}", apiPath, JsonConvert.SerializeObject(resp));
            Logger.Instance.DebugFormat("ConfirmTaskReceived: ConfirmTaskReceived() <<<");

            return resp;
        }

        /// <summary>
        /// Upload task detail status to CALLEDOR
        /// </summary>
        /// <param name="strTaskID"></param>
        /// <param name="listTaskDetailStatus"></param>
        /// <param name="dbConnPool"></param>
        /// <returns></returns>
        public static bool UploadTaskDetailStatus(string strTaskID, List<MDRUploadTaskDetailStatusRequest> listTaskDetailStatus, Utilities.DB.IConnectionPool dbConnPool)
        {
            Logger.Instance.DebugFormat("UploadTaskDetailStatus: UploadTaskDetailStatus() >>>");
            Logger.Instance.DebugFormat("UploadTaskDetailStatus: TaskID={0}", strTaskID);
            // Returns false on any exception, non-200 status, or server status other than the
            // success value below; true otherwise.
            bool bRet = true;
            try
            {
                StringBuilder jsonString = new StringBuilder("");
                MDRHttpResp resp = null;
                // Builds newline-delimited JSON: each entry is serialized without indentation so
                // it fits on one line, then a line break is appended. Example: two entries yield
                // two lines, each ending in a newline; an empty list sends an empty body.
                foreach (MDRUploadTaskDetailStatusRequest taskDetailStatus in listTaskDetailStatus)
                {
                    jsonString.AppendLine(JsonConvert.SerializeObject(taskDetailStatus, Formatting.None));
                }
                // Example: task ID "T1" gives "mdr_mgr/v1/task/T1/target"; the ID is inserted
                // unescaped.
                string apiPath = string.Format("mdr_mgr/v1/task/{0}/target", strTaskID);
                Logger.Instance.DebugFormat("UploadTaskDetailStatus: [Luwak API][{0}][PUT] request = \n{1}", apiPath, jsonString.ToString());
                MDRHttpClient client = new MDRHttpClient(dbConnPool);
                // set additional http header fields
                client.SetHeader("X-TIC-SenderIP", string.Join(",", CALLEDORMachineInfo.IPAddressList.ToArray()));
                client.SetHeader("X-TIC-SourceHOST", CALLEDORMachineInfo.HostName);
                client.SetHeader("X-TIC-SourceIP", string.Join(",", CALLEDORMachineInfo.IPAddressList.ToArray()));
                resp = client.Put(apiPath, jsonString.ToString(), "application/json; charset=utf-8");
                Logger.Instance.DebugFormat("UploadTaskDetailStatus: [Luwak API][{0}][PUT] response = \n{1}", apiPath, JsonConvert.SerializeObject(resp));
                if (resp.status == 200)
                {
                    // Success status for a detail upload; a different value is logged and turns
                    // the result false.
                    MDRUploadTaskDetailStatusResponse response = JsonConvert.DeserializeObject<MDRUploadTaskDetailStatusResponse>(resp.data);
                    if (response.Status != 7824000)
                    {
                        Logger.Instance.ErrorFormat("UploadTaskDetailStatus: Error found in Luwak response. Error Code = {0}", response.Status);
                        bRet = false;
                    }
                }
                else
                {
                    // The cast prints the enum name for known codes, e.g. 404 becomes NotFound; an
                    // undefined code prints as its number.
                    Logger.Instance.ErrorFormat("UploadTaskDetailStatus: Fail to upload task detail status to Luwak. Error HTTP status code: {0}({1})", resp.status,
                        ((HttpStatusCode)resp.status).ToString());
                    bRet = false;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("UploadTaskDetailStatus: Exception={0}", e.ToString());
                bRet = false;
            }
            Logger.Instance.DebugFormat("UploadTaskDetailStatus: UploadTaskDetailStatus() <<<");
            return bRet;
        }

        /// <summary>
        /// Upload task list status to Luwak
        /// </summary>
        /// <param name="strTaskID">Task ID</param>
        /// <param name="status">Task status information</param>
        /// <param name="dbConnPool">Database connection pool</param>
        /// <returns>
        /// TRUE - Success
        /// FALSE - otherwise
        /// </returns>
        public static bool UploadTaskListStatus(string strTaskID, MDRUploadTaskStatusRequest status, Utilities.DB.IConnectionPool dbConnPool)
        {
            Logger.Instance.DebugFormat("UploadTaskListStatus: UploadTaskListStatus() >>>");
            Logger.Instance.DebugFormat("UploadTaskListStatus: TaskID={0}", strTaskID);
            // Same pattern as the detail upload, but sends a single serialized status object and
            // uses the stat path.
            bool bRet = true;
            try
            {
                MDRHttpResp resp = null;
                // Example: task ID "T1" gives "mdr_mgr/v1/task/T1/stat".
                string apiPath = string.Format("mdr_mgr/v1/task/{0}/stat", strTaskID);
                Logger.Instance.DebugFormat("UploadTaskListStatus: [Luwak API][{0}][PUT] request = \n{1}", apiPath, JsonConvert.SerializeObject(status));
                MDRHttpClient client = new MDRHttpClient(dbConnPool);
                resp = client.Put(apiPath, JsonConvert.SerializeObject(status), "application/json; charset=utf-8");
                Logger.Instance.DebugFormat("UploadTaskListStatus: [Luwak API][{0}][PUT] response = \n{1}", apiPath, JsonConvert.SerializeObject(resp));
                if (resp.status == 200)
                {
                    MDRUploadTaskStatusResponse response = JsonConvert.DeserializeObject<MDRUploadTaskStatusResponse>(resp.data);
                    // Success status for a list-status upload; any other value is logged and
                    // returns false.
                    if (response.Status != 7823000)
                    {
                        Logger.Instance.ErrorFormat("UploadTaskListStatus: Error found in Luwak response. Error Code = {0}", response.Status);
                        bRet = false;
                    }
                }
                else
                {
                    // Same HttpStatusCode name lookup as the detail upload, so unknown codes print
                    // as plain numbers.
                    Logger.Instance.ErrorFormat("UploadTaskListStatus: Fail to upload task overall status to Luwak. Error HTTP status code: {0}({1})", resp.status,
                        ((HttpStatusCode)resp.status).ToString());
                    bRet = false;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.ErrorFormat("UploadTaskListStatus: Exception={0}", e.ToString());
                bRet = false;
            }
            Logger.Instance.DebugFormat("UploadTaskListStatus: UploadTaskListStatus() <<<");
            return bRet;
        }
    }
}
