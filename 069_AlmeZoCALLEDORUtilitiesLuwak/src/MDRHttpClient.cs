/*
 * Sends HTTP requests through libcurl (CurlSharp) to one server whose base address and sender GUID
 * the constructor reads from the database, along with the install path, TLS bypass flags and a
 * timeout from system configuration. The public verb methods go through SendRequest to one of two
 * wrappers: CurlWrapper for string or byte bodies, or CurlWrapperMultiPartForm for form fields
 * plus an optional file. Each wrapper builds a new curl handle per call, adds the GUID headers and
 * any headers stored by SetHeader, re-reads proxy settings, applies the TLS options, and collects
 * the response through write callbacks into large zero-filled buffers. The body is decoded as
 * UTF-8 up to the first zero byte and returned in an MDRHttpResp with the HTTP status and the curl
 * result. Byte bodies are streamed by OnReadByteArray from an instance-level read index, which
 * CurlWrapper resets before each upload.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

using log4net;
using CurlSharp;

using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.Luwak
{
    /// <summary>
    /// Result of one request, filled only by SendRequest from the wrapper's ref outputs and return
    /// code.
    /// </summary>
    public class MDRHttpResp 
    {
        /// <summary>
        /// HTTP status read from curl's response-code info after Perform; stays 0 when the wrapper
        /// throws before reading it.
        /// </summary>
        public int status;
        /// <summary>
        /// Response body decoded as UTF-8 up to the first zero byte of the receive buffer; empty
        /// when nothing was written or the buffer was filled completely.
        /// </summary>
        public string data;
        /// <summary>
        /// Return value of Perform cast to CurlCode; when the wrapper catches an exception this
        /// holds -1, which is cast the same way.
        /// </summary>
        public CurlCode ret_curlcode { get; set; }
    }

    public class MDRHttpClient
    {
        /// <summary>
        /// Used in seconds as both the overall and the connect timeout of every request; readonly,
        /// so only the constructor sets it.
        /// </summary>
        private readonly int m_curl_timeout;

        private enum EnumContentType
        {
            APPLICATION_JSON,
            APPLICATION_FORM_URLENCODED,
            APLLCATION_BINARY,
            TEXT_PLAIN
        }

        private enum EnumHTTPMethod
        {
            GET,
            POST,
            PUT,
            DELETE,
            PATCH,
            HEAD
        }

        private const int SQL_TIMEOUT = 10;

        private ILog m_log = LogManager.GetLogger(typeof(MDRHttpClient));
        private string m_certHash = string.Empty;
        /// <summary>
        /// Base URL with trailing slashes removed, so request paths can be joined with exactly one
        /// slash; stays empty if the database read fails.
        /// </summary>
        private String m_serverAddress = string.Empty;
        /// <summary>
        /// Sent as both the X-TIC-SenderGUID and the X-TIC-SourceGUID header on every request, and
        /// exposed through senderServerGuid.
        /// </summary>
        private String m_serverGuid = string.Empty;
        /// <summary>
        /// Install root; the client certificate and the CA bundle are both resolved under it.
        /// </summary>
        private String m_cmRootPath = string.Empty;
        private String m_strConn = string.Empty;
        private string m_userAgent = "CALLEDOR";
        /// <summary>
        /// Relative path, combined with the install root into m_pCertFullPath in the constructor.
        /// </summary>
        private string m_pCertFile = @"Certificate\MDR.pem";
        private string m_pCertFullPath = string.Empty;
        /// <summary>
        /// Extra headers appended to every later request on this instance, after the fixed headers;
        /// entries are overwritten by SetHeader but never removed.
        /// </summary>
        private Dictionary<string, string> m_header = new Dictionary<string, string>();
        /// <summary>
        /// Only the exact string "1" disables peer and host verification; any other value,
        /// including empty, keeps verification on.
        /// </summary>
        private string m_skip_certcheck = string.Empty;
        /// <summary>
        /// Only the exact string "1" stops the client certificate from being sent; any other value
        /// sends m_pCertFullPath.
        /// </summary>
        private string m_skip_clientcert = string.Empty;
        private IConnectionPool m_dbConnPool = null;

        /// <summary>
        /// Current read position of OnReadByteArray in the byte body being uploaded; it belongs to
        /// the instance, so only one byte upload at a time can use an instance, and CurlWrapper
        /// resets it before each.
        /// </summary>
        private int m_Curl_Post_Byte_Index = 0;

        /// <summary>
        /// Every failure in here is logged and swallowed, so construction always succeeds; values
        /// that could not be read stay empty strings, and requests then build their URL from an
        /// empty address.
        /// </summary>
        public MDRHttpClient(IConnectionPool connPool)
        {
            m_log.DebugFormat("MDRHttpClient() >>>");

            m_dbConnPool = connPool;

            try
            {
                SystemConfigurationXmlWrapper m_cConfig = new SystemConfigurationXmlWrapper(true);

                m_cmRootPath = m_cConfig.GetValueByParameterName("m_strTMS_InstallPath");
                m_skip_certcheck    = m_cConfig.GetValueByParameterName("m_MDR_bBypassRemoteCertValidation");
                m_skip_clientcert   = m_cConfig.GetValueByParameterName("m_MDR_bBypassClientCert");

                // TryParse writes 0 on failure, so the fallback has to overwrite it: "30" gives 30
                // seconds, while "abc" or an empty value gives 120.
                if (!int.TryParse(m_cConfig.GetValueByParameterName("m_MDR_ConnectTICTimeout"), out m_curl_timeout))
                {
                    m_curl_timeout = 120;
                }

                // Released only after all three parameters and the timeout have been read from the
                // wrapper.
                m_cConfig.ClearResource();

                m_pCertFullPath = Path.Combine(m_cmRootPath, m_pCertFile);

                // A missing certificate is only logged; the path is still handed to curl on every
                // request unless the client-certificate bypass is on.
                if (!File.Exists(m_pCertFullPath))
                {
                    //Setting失敗
                    m_log.ErrorFormat("MDRHttpClient() >>> certificate file is not exist: {0}", m_pCertFullPath);
                }

                try
                {
                    using (IAutoConn dbconn = connPool.GetConnection())
                    {
                        try
                        {
                            // SingleRow reads just the first row, so only one sender GUID is ever
                            // taken even if the table holds more.
                            using (SqlCommand cmdStm = new SqlCommand("SELECT MDR_SenderGUID FROM tb_SystemInfo WITH(NOLOCK)", dbconn.SqlConn))
                            {
                                using (var dataReader = cmdStm.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                                {
                                    // With no row the GUID stays empty, and the GUID headers are
                                    // then sent with an empty value.
                                    if (dataReader.HasRows)
                                    {
                                        dataReader.Read();
                                        // A NULL column makes GetString throw; the catch below
                                        // logs it and leaves the GUID empty.
                                        m_serverGuid = dataReader.GetString(0);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            m_log.ErrorFormat("{0}: Exception: {1}", "Get MDR_SenderGUID", ex.Message);
                        }

                        // Kept in its own try so that a failed GUID query does not prevent the
                        // server address from loading.
                        try
                        {
                            using (SqlCommand cmdStm = new SqlCommand("SELECT ServerAddress FROM tb_MDRSettings WITH(NOLOCK)",dbconn.SqlConn))
                            {
                                using (var dataReader = cmdStm.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                                {
                                    if (dataReader.HasRows)
                                    {
                                        dataReader.Read();

                                        // Trailing slashes are trimmed so URL joining never
                                        // doubles them: a stored value of "x/api//" becomes
                                        // "x/api", and joining it with "/v1" gives "x/api/v1".
                                        m_serverAddress = dataReader.GetString(0).TrimEnd(new char[] { '/' });
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            m_log.ErrorFormat("{0}: Exception: {1}", "Get MDR_SenderGUID", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("{0}: Exception: {1}", "QuerySystemInfoForBIF", ex.Message);
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Exception: {0}", ex.Message);
            }

            m_log.DebugFormat("MDRHttpClient() <<<");
        }

        /// <summary>
        /// Both branches store the value under the key exactly as passed; the lower-cased lookup
        /// only decides which message is logged, so keys keep their case and "Foo" and "foo" end up
        /// as two entries, each sent as its own header.
        /// </summary>
        public void SetHeader(string name, string value)
        {
            m_log.DebugFormat("MDRHttpClient() SetHeader() >>>");

            if (m_header.ContainsKey(name.ToLower()))
            {
                //name 先做小寫比對
                m_log.DebugFormat("MDRHttpClient() SetHeader() key ({0}) exist, update new value: {1}", name, value);
                m_header[name] = value;
            }
            else
            {
                m_log.DebugFormat("MDRHttpClient() SetHeader() new key / value: {0} / {1}", name, value);
                m_header[name] = value;
            }

            m_log.DebugFormat("MDRHttpClient() SetHeader() <<<");
        }

        /// <summary>
        /// Shared by the string and byte overloads, since reqBody is an Object; CurlWrapper decides
        /// by the runtime type how the body is sent.
        /// </summary>
        private MDRHttpResp SendRequest(EnumHTTPMethod enMethod, string strUri, Object reqBody, string strContentType)
        {
            uint iRespCode = 0;
            string strRespBody = string.Empty;
            MDRHttpResp mdrResp = new MDRHttpResp();
            // The wrapper returns the curl code or -1, and passes the HTTP status and body back
            // through the ref arguments, which start as 0 and empty.
            int iCurlRet = CurlWrapper(enMethod, strContentType, strUri, "", "", m_serverGuid, reqBody, ref iRespCode, ref strRespBody);

            // The status comes back as uint from the wrapper and is converted to the int field;
            // HTTP codes fit easily.
            mdrResp.status = Convert.ToInt32(iRespCode);
            mdrResp.data = strRespBody;
            mdrResp.ret_curlcode = (CurlCode)iCurlRet;

            return mdrResp;
        }

        // for upload file
        private MDRHttpResp SendRequest(EnumHTTPMethod enMethod, string strUri, Dictionary<string, string> dictParams, string strUploadFilePath)
        {
            uint iRespCode = 0;
            string strRespBody = string.Empty;
            MDRHttpResp mdrResp = new MDRHttpResp();

            // Multipart variant: the form fields and optional file replace a body, and the
            // Content-Type is fixed inside the wrapper.
            int iCurlRet = CurlWrapperMultiPartForm(enMethod, strUri, dictParams, strUploadFilePath, "", "", m_serverGuid, ref iRespCode, ref strRespBody);

            mdrResp.status = Convert.ToInt32(iRespCode);
            mdrResp.data = strRespBody;
            mdrResp.ret_curlcode = (CurlCode)iCurlRet;

            return mdrResp;
        }

        private bool SetBody(ref CurlEasy curl, String strReqBody)
        {
            m_log.DebugFormat("SetBody(string): SetBody(string) >>>");

            bool _bSetOK = true;

            try
            {
                curl.SetOpt(CurlOption.PostFields, strReqBody);
                curl.SetOpt(CurlOption.PostFieldSize, strReqBody.Length);
            }
            catch (Exception _e)
            {
                m_log.DebugFormat("SetBody(string): Exception={0}", _e.ToString());
                _bSetOK = false;
            }

            m_log.DebugFormat("SetBody(string): SetBody(string) <<<");

            return _bSetOK;
        }

        private bool SetBody(ref CurlEasy curl, Byte[] byteReqBody)
        {
            m_log.DebugFormat("SetBody(byte[]): SetBody(byte[]) >>>");

            bool _bSetOK = true;

            m_log.DebugFormat("SetBody(byte[]): SetBody(byte[]) <<<");

            return _bSetOK;
        }

        /// <summary>
        /// A non-empty payload is sent as the request body while the verb stays GET, as set up in
        /// CurlWrapper.
        /// </summary>
        public MDRHttpResp Get(string uri, string payload = "", string strContentType = "application/json; charset=utf-8")
        {
            MDRHttpResp resp = new MDRHttpResp();

            m_log.InfoFormat("MDRHttpClient() Get() >>>");

            resp = SendRequest(EnumHTTPMethod.GET, uri, payload, strContentType);

            m_log.InfoFormat("MDRHttpClient() Get() <<<");

            return resp;
        }

        /// <summary>
        /// Sent with the PUT verb set through CustomRequest; an empty body sends no request data.
        /// </summary>
        public MDRHttpResp Put(string uri, string body = "", string strContentType = "application/json; charset=utf-8")
        {
            MDRHttpResp resp = new MDRHttpResp();

            m_log.DebugFormat("MDRHttpClient() Put() >>>");

            resp = SendRequest(EnumHTTPMethod.PUT, uri, body, strContentType);

            m_log.DebugFormat("MDRHttpClient() Put() <<<");

            return resp;
        }

        /// <summary>
        /// A string body is passed to curl as PostFields; an empty string sends a POST with no
        /// body.
        /// </summary>
        public MDRHttpResp Post(string uri, string body = "", string strContentType = "application/json; charset=utf-8")
        {
            MDRHttpResp resp = new MDRHttpResp();

            m_log.DebugFormat("MDRHttpClient() Post() >>>");

            resp = SendRequest(EnumHTTPMethod.POST, uri, body, strContentType);

            m_log.DebugFormat("MDRHttpClient() Post() <<<");

            return resp;
        }

        /// <summary>
        /// A byte array takes the streaming upload path in CurlWrapper rather than PostFields.
        /// </summary>
        public MDRHttpResp Post(string uri, Byte[] body, string strContentType = "application/json; charset=utf-8")
        {
            MDRHttpResp resp = new MDRHttpResp();

            m_log.DebugFormat("MDRHttpClient() Post() >>>");

            resp = SendRequest(EnumHTTPMethod.POST, uri, body, strContentType);

            m_log.DebugFormat("MDRHttpClient() Post() <<<");

            return resp;
        }

        // add Multi-Part Form for upload file
        public MDRHttpResp Post(string uri, Dictionary<string, string> dictParams, string strUploadFilePath = "")
        {
            // The content type is not a parameter here, because the multipart wrapper always sends
            // multipart/form-data.
            MDRHttpResp resp = new MDRHttpResp();

            m_log.DebugFormat("MDRHttpClient() Post() Multi-Part Form >>>");

            resp = SendRequest(EnumHTTPMethod.POST, uri, dictParams, strUploadFilePath);

            m_log.DebugFormat("MDRHttpClient() Post() Multi-Part Form <<<");

            return resp;
        }

        public MDRHttpResp Head(string uri, string payload = "")
        {
            MDRHttpResp resp = new MDRHttpResp();

            m_log.DebugFormat("MDRHttpClient() Head() >>>");

            m_log.DebugFormat("MDRHttpClient() Head() <<<");
            return resp;
        }

        public MDRHttpResp Patch(string uri, string payload = "")
        {
            MDRHttpResp resp = new MDRHttpResp();

            m_log.DebugFormat("MDRHttpClient() Patch() >>>");

            m_log.DebugFormat("MDRHttpClient() Patch() <<<");
            return resp;
        }

        /// <summary>
        /// DELETE is set through CustomRequest; a non-empty payload is sent as the body the same
        /// way as for PUT.
        /// </summary>
        public MDRHttpResp Delete(string uri, string payload = "", string strContentType = "application/json; charset=utf-8")
        {
            MDRHttpResp resp = new MDRHttpResp();

            m_log.DebugFormat("MDRHttpClient() Delete() >>>");

            resp = SendRequest(EnumHTTPMethod.DELETE, uri, payload, strContentType);

            m_log.DebugFormat("MDRHttpClient() Delete() <<<");
            return resp;
        }

        public String MDRServerAddress
        {
            // The base address after trimming, or empty if the database read failed.
            get { return m_serverAddress; }
        }

        public String senderServerGuid
        {
            get { return m_serverGuid; }
        }

        /// <summary>
        /// Read callback for libcurl: buf can take size*nmemb bytes, the return value is how many
        /// were filled, and returning 0 ends the upload. Example: with 5000 bytes and a 4096-byte
        /// request, the first call copies 4096 (index 4096), the second copies the remaining 904
        /// (index 5000), and the third finds no data left and returns 0.
        /// </summary>
        public int OnReadByteArray(Byte[] buf, int size, int nmemb, object extraData)
        {
            var postData = (Byte[])extraData;

            int iCpySize = 0;

            // Fails once the index reaches the end of the data, and this is how curl is told the
            // body is complete; a null body also returns 0 straight away.
            if (postData != null && m_Curl_Post_Byte_Index >= 0 && m_Curl_Post_Byte_Index < postData.Length)
            {
                m_log.DebugFormat("OnReadByteArray: input size={0}, current index={1}, size={2}, nmemb={3}, size*nmemb = {4}", postData.Length, m_Curl_Post_Byte_Index, size, nmemb, size * nmemb);

                // Last partial chunk: only the remaining bytes are copied and reported, because
                // curl sends exactly the returned count from buf.
                if ((postData.Length - m_Curl_Post_Byte_Index) < (size * nmemb))
                {
                    Array.Copy(postData, m_Curl_Post_Byte_Index, buf, 0, (postData.Length - m_Curl_Post_Byte_Index));
                    iCpySize = postData.Length - m_Curl_Post_Byte_Index; //<- Very Important !!   not size*nmemb
                    m_Curl_Post_Byte_Index = postData.Length;
                }
                else
                {
                    // A full chunk fits within the remaining data, so the whole size*nmemb is
                    // copied and the index moves forward by that much.
                    Array.Copy(postData, m_Curl_Post_Byte_Index, buf, 0, (size * nmemb));
                    iCpySize = size * nmemb;
                    m_Curl_Post_Byte_Index = m_Curl_Post_Byte_Index + (size * nmemb);
                }
            }
            else
            {
                m_log.DebugFormat("OnReadByteArray: there is no data in source.");
            }

            return iCpySize;
        }

        // Must implement if you want to receive header data(response headers) with WriteFunc
        public int OnWriteHeader(Byte[] buf, int size, int nmemb, object extraData)
        {
            // Header callback: each header chunk is appended to the byte buffer that the wrapper
            // passed as HeaderData.
            return AppendToBuffer(buf, size * nmemb, (Byte[])extraData);
        }

        /// <summary>
        /// Installed only by the multipart wrapper, and only when debug logging is on; it forwards
        /// curl's verbose text to the log.
        /// </summary>
        public void OnDebug(CurlInfoType infoType, String message, int size, object extraData)
        {
            m_log.DebugFormat("[MDR HTTP][DEBUG] {0}", message);
        }

        private int OnWriteData(Byte[] buf, int size, int nmemb, object extraData)
        {
            // Body callback: each chunk is appended to the receive buffer that the wrapper passed
            // as WriteData.
            return AppendToBuffer(buf, size * nmemb, (Byte[])extraData);
        }

        /// <summary>
        /// Appends at the first zero byte of target, which is assumed to be zero-filled, so that
        /// byte marks the end of what has been written so far. Example: after a 1000-byte chunk
        /// with no zero bytes in it, the next chunk goes in at offset 1000. Returning iLength tells
        /// libcurl the chunk was taken, and returning 0 makes it abort the transfer with a write
        /// error.
        /// </summary>
        private int AppendToBuffer(Byte[] buf, int iLength, Byte[] target)
        {
            if (buf == null || target == null || iLength < 0)
            {
                return 0;
            }

            // Caps the copy at the real length of buf in case the reported length is larger.
            int iCount = Math.Min(iLength, buf.Length);
            int iOffset = this.GetFirstOccurance(target, 0);

            // No zero byte left means the buffer is full, and a chunk that would run past the end
            // is refused instead of being cut short.
            if (iOffset < 0 || iCount > target.Length - iOffset)
            {
                m_log.ErrorFormat("AppendToBuffer: received data ({0} bytes) exceeds buffer size ({1} bytes)", iCount, target.Length);
                return 0;
            }

            Array.Copy(buf, 0, target, iOffset, iCount);

            return iLength;
        }

        private int GetFirstOccurance(Byte[] byteArray, Byte byteToFind)
        {
            // Index of the first matching byte, or -1 when there is none.
            return Array.IndexOf(byteArray, byteToFind);
        }

        /// <summary>
        /// Turns the stored proxy password back into plain text through EncryptDecrypt; it is only
        /// called when the stored password is non-empty.
        /// </summary>
        private string decryptString(string str)
        {
            EncryptDecrypt _encrypt = new EncryptDecrypt();
            return _encrypt.NewDecryptStr(str);
        }

        private int CurlWrapperMultiPartForm(EnumHTTPMethod enMethod, string strUri, Dictionary<string, string> dictParams,
                            string strUploadFilePath,
                            string IGAccount, string IGPassword, string CMGUID,
                            ref uint respCode, ref string respBody)
        {
            m_log.DebugFormat("CurlWrapperMultiPartForm: CurlWrapperMultiPartForm() >>>");

            int iRetCode = 0;
            int iRespCode = 0;

            string strProxyEnable   = string.Empty;
            string strProxyProtocol = string.Empty;
            string strProxyServer   = string.Empty;
            string strProxyPort     = string.Empty;
            string strProxyUser     = string.Empty;
            string strProxyPassword = string.Empty;

            try
            {
                // The form is in the outer using so it stays alive through Perform and is disposed
                // only after the curl handle.
                using (CurlHttpMultiPartForm formdata = new CurlHttpMultiPartForm())
                {
                    // A null dictionary throws here, and the outer catch turns that into a -1
                    // return with no request sent.
                    foreach (KeyValuePair<string, string> param in dictParams)
                    {
                        m_log.DebugFormat("CurlWrapperMultiPartForm: Form data key={0}, value={1}", param.Key, param.Value);

                        // CopyName and CopyContents make curl take its own copies of the key and
                        // value strings.
                        formdata.AddSection(CurlFormOption.CopyName, param.Key,
                                    CurlFormOption.CopyContents, param.Value,
                                    CurlFormOption.End);
                    }

                    // A missing or empty file path leaves out the file part without any message,
                    // and the request is still sent with the form fields alone.
                    if (!string.IsNullOrEmpty(strUploadFilePath) && File.Exists(strUploadFilePath))
                    {
                        m_log.DebugFormat("CurlWrapperMultiPartForm: Uploaded File '{0}' exists. File size = {1}.", Path.GetFullPath(strUploadFilePath), new FileInfo(Path.GetFullPath(strUploadFilePath)).Length);

                        // The file part is named "file"; curl reads the file contents from this
                        // full path when Perform runs, not here.
                        formdata.AddSection(CurlFormOption.CopyName, "file",
                                    CurlFormOption.File, Path.GetFullPath(strUploadFilePath),
                                    CurlFormOption.ContentType, "application/binary",
                                    CurlFormOption.End);
                    }

                    using (CurlEasy curl = new CurlEasy())
                    {
                        using (var list = new CurlSlist())
                        {
                            list.Append("Content-Type: multipart/form-data");
                            list.Append(String.Format("X-TIC-SenderGUID: {0}", m_serverGuid));
                            list.Append(String.Format("X-TIC-SourceGUID: {0}", m_serverGuid));

                            // Custom headers come after the fixed Content-Type and GUID headers.
                            foreach (var item in m_header)
                            {
                                list.Append(String.Format("{0}: {1}", item.Key, item.Value));
                            }

                            curl.SetOpt(CurlOption.HttpHeader, list);
                            // Assigning the form makes Perform send a multipart POST.
                            curl.HttpPost = formdata;

                            //用 Wrapper method 讀取所需的 Proxy 設定項目
                            GetProxySettings(ref strProxyEnable, ref strProxyProtocol, ref strProxyServer, ref strProxyPort, ref strProxyUser, ref strProxyPassword);
                            // Proxy settings are read again from configuration on each request, so
                            // a changed proxy takes effect without building a new client; the user
                            // name and password are not logged.
                            m_log.InfoFormat("CurlWrapperMultiPartForm: strProxyEnable={0}, strProxyProtocol={1}, strProxyServer={2}, strProxyPort={3}", strProxyEnable, strProxyProtocol, strProxyServer, strProxyPort);

                            // Set up Proxy
                            if (strProxyEnable.Equals("1"))
                            {
                                //Protocol
                                if (strProxyProtocol.ToLower().Equals("http"))
                                {
                                    // The protocol is compared in lower case; any value other than
                                    // http, socks4 or socks5 leaves curl's default proxy type.
                                    curl.SetOpt(CurlOption.ProxyType, CurlProxyType.Http);
                                }
                                else if (strProxyProtocol.ToLower().Equals("socks4"))
                                {
                                    curl.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks4);
                                }
                                else if (strProxyProtocol.ToLower().Equals("socks5"))
                                {
                                    curl.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks5);
                                }

                                curl.SetOpt(CurlOption.Proxy, strProxyServer);
                                // The port is passed to curl as the configured string.
                                curl.SetOpt(CurlOption.ProxyPort, strProxyPort);

                                // An empty user name sends no proxy credentials; a user name with
                                // an empty password is sent as "user:".
                                if (strProxyUser.Length > 0)
                                {
                                    if (strProxyPassword.Length > 0)
                                    {
                                        curl.SetOpt(CurlOption.ProxyUserPwd, strProxyUser + ":" + decryptString(strProxyPassword));
                                    }
                                    else
                                    {
                                        curl.SetOpt(CurlOption.ProxyUserPwd, strProxyUser + ":");
                                    }
                                }
                            }

                            String strUrl = String.Empty;

                            // Joins with exactly one slash: address "x/api" and "/v1/a" give
                            // "x/api/v1/a", and "v1/a" gives the same result.
                            if (strUri.StartsWith("/"))
                            {
                                strUrl = String.Format("{0}{1}", m_serverAddress, strUri);
                            }
                            else
                            {
                                strUrl = String.Format("{0}/{1}", m_serverAddress, strUri);
                            }

                            curl.UserAgent = m_userAgent;
                            curl.SetOpt(CurlOption.Url, strUrl);
                            m_log.InfoFormat("CurlWrapperMultiPartForm: strUrl: {0}", strUrl);

                            //2020.07.08 因 Cluster server TLS handshake failed 問題修改 SSL 檢查相關設定 CM_Web：CurlWrapper() 將 CURLOPT_SSL_VERIFYPEER 設成 false。=> not secure mode
                            //客戶回報當 Server 端 ssl.conf 設定＂SSLVerifyClient optional＂, curl 連線 Server 出現＇CURLE_OPERATION_TIMEOUTED＇的問題, remark 掉 client 端 CURLOPT_SSL_VERIFYPEER 後都可以正常連線了

                            if (m_skip_certcheck == "1")
                            {
                                // Turns off both the certificate chain check and the host name
                                // check for this request.
                                curl.SetOpt(CurlOption.SslVerifyPeer, false);
                                curl.SetOpt(CurlOption.SslVerifyHost, false);
                                m_log.InfoFormat("CurlWrapperMultiPartForm: Skip certificate check");
                            }
                            else
                            {
                                // Verification uses the CA bundle under the install root rather
                                // than a system store.
                                curl.SetOpt(CurlOption.CaInfo, Path.Combine(m_cmRootPath, @"Certificate\cacert.pem"));
                                curl.SetOpt(CurlOption.SslVerifyPeer, true);
                                curl.SetOpt(CurlOption.SslVerifyHost, true);
                            }


                            //依據 Server 要求關閉檢查 Client 憑證
                            if (m_skip_clientcert == "1")
                            {
                                // No client certificate is set, so the TLS handshake goes ahead
                                // without one.
                                m_log.InfoFormat("CurlWrapperMultiPartForm: Skip client certificate");
                            }
                            else
                            {
                                //mutual-TLS 憑證
                                curl.SetOpt(CurlOption.SslCert, m_pCertFullPath);

                                m_log.InfoFormat("CurlWrapperMultiPartForm: m_pCertFullPath: {0}", m_pCertFullPath);
                            }

                            // The same configured number of seconds limits both the connect phase
                            // and the whole transfer.
                            curl.SetOpt(CurlOption.Timeout, m_curl_timeout);
                            curl.SetOpt(CurlOption.ConnectTimeout, m_curl_timeout);

                            // 10 MB for headers and 50 MB for the body are allocated on every
                            // call; new arrays are zero-filled, and AppendToBuffer relies on that.
                            byte[] emBuf = new byte[1024 * 1024 * 10];
                            byte[] body = new byte[1024 * 1024 * 50];

                            curl.HeaderFunction = OnWriteHeader;
                            curl.HeaderData = emBuf;

                            curl.WriteFunction = OnWriteData;
                            curl.WriteData = body;

                            if (m_log.IsDebugEnabled)
                            {
                                curl.DebugFunction = OnDebug;
                            }

                            // Blocks until the transfer finishes, fails or reaches the timeout.
                            CurlCode curlret = curl.Perform();
                            m_log.InfoFormat("CurlWrapperMultiPartForm: curlret: {0}", curlret);

                            // Read after Perform; it stays 0 when no HTTP response was received.
                            curl.GetInfo(CurlInfo.ResponseCode, ref iRespCode);
                            respCode = (uint)iRespCode;

                            iRetCode = (int)curlret;

                            //處理 respBody
                            int ibodyTerminaitionIndex = GetFirstOccurance(body, 0);

                            // Index 0 (nothing written) and -1 (buffer filled with no zero byte)
                            // both lead to an empty body.
                            if (ibodyTerminaitionIndex > 0) //保留此判斷, 因為可能會碰到 Server 開啟 chunked 功能, 但結束字元不見得是 0(null) 值, 要確定內容的 size
                            {
                                byte[] byteBody = new byte[ibodyTerminaitionIndex];
                                Array.Copy(body, byteBody, ibodyTerminaitionIndex);
                                // Only the bytes before the first zero are decoded, so the unused
                                // part of the 50 MB buffer is not included.
                                respBody = Encoding.UTF8.GetString(byteBody);
                                m_log.InfoFormat("CurlWrapperMultiPartForm: respCode: {0}, respBody:{1}", respCode, respBody);
                            }
                            else
                            {
                                respBody = string.Empty;
                                m_log.InfoFormat("CurlWrapperMultiPartForm: respCode: {0}, respBody is empty", respCode);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception turns into -1; respCode and respBody then keep whatever they held,
                // which from SendRequest is 0 and empty.
                iRetCode = -1;
                m_log.ErrorFormat("CurlWrapperMultiPartForm: failed with error code ({0}), exception ({1})", iRetCode, ex.Message);
            }

            m_log.DebugFormat("CurlWrapperMultiPartForm: CurlWrapperMultiPartForm() <<<");

            return iRetCode;
        }

        // old CurlWrapper for sepcial function
        private int CurlWrapper(EnumHTTPMethod enMethod, string strContentType, string strUri,
                                string strIGAccount, string strIGPassword, string strCMGUID, Object reqBody,
                                ref uint respCode, ref string respBody)
        {
            int iRetCode = 0;
            int iRespCode = 0;

            string strProxyEnable = string.Empty;
            string strProxyProtocol = string.Empty;
            string strProxyServer = string.Empty;
            string strProxyPort = string.Empty;
            string strProxyUser = string.Empty;
            string strProxyPassword = string.Empty;

            m_log.InfoFormat("MDRHttpClient() CurlWrapperGet() <<<");

            try
            {
                using (CurlEasy curl = new CurlEasy())
                {
                    using (var list = new CurlSlist())
                    {
                        // The caller's content type, which defaults to JSON with UTF-8 in the
                        // public methods.
                        list.Append(String.Format("Content-Type: {0}", strContentType));
                        list.Append(String.Format("X-TIC-SenderGUID: {0}", m_serverGuid));
                        list.Append(String.Format("X-TIC-SourceGUID: {0}", m_serverGuid));

                        foreach (var item in m_header)
                        {
                            list.Append(String.Format("{0}: {1}", item.Key, item.Value));
                        }

                        curl.SetOpt(CurlOption.HttpHeader, list);

                        //Set HTTP Operation: GET POST PUT DELETE
                        if (enMethod == EnumHTTPMethod.GET)
                        {
                            // GET and POST use curl's own options, while PUT and DELETE set the
                            // verb as a custom request string.
                            curl.SetOpt(CurlOption.HttpGet, 1);
                        }
                        else if (EnumHTTPMethod.POST == enMethod)
                        {
                            curl.SetOpt(CurlOption.HttpPost, 1);
                        }
                        else if (EnumHTTPMethod.PUT == enMethod)
                        {
                            curl.SetOpt(CurlOption.CustomRequest, "PUT");
                        }
                        else if (EnumHTTPMethod.DELETE == enMethod)
                        {
                            curl.SetOpt(CurlOption.CustomRequest, "DELETE");
                        }

                        // Only an exact string or byte[] type is sent as a body; any other object,
                        // and an empty string, sends no request data.
                        if (reqBody != null && reqBody.GetType() == typeof(string))
                        {
                            string data = reqBody as string;
                            if (!String.IsNullOrEmpty(data))
                            {
                                m_log.InfoFormat("reqBody: {0}", data);
                                // Curl copies the string as the request body, with its length
                                // taken from the string.
                                curl.SetOpt(CurlOption.PostFields, data);
                                if (enMethod == EnumHTTPMethod.GET)
                                {
                                    //PostFields turns the request into a POST: a GET with a payload keeps its verb, as PUT and DELETE do
                                    curl.SetOpt(CurlOption.CustomRequest, "GET");
                                }
                            }
                        }
                        else if (null != reqBody && reqBody.GetType() == typeof(byte[]))
                        {
                            Byte[] data = (Byte[])reqBody;
                            m_log.InfoFormat("reqBody in byte: size = {0}", data.Length);


                            // Reset for this upload: if it were left at 5000 from an earlier
                            // 5000-byte body, a new body of 5000 bytes or fewer would send
                            // nothing, and a longer one would start partway through.
                            m_Curl_Post_Byte_Index = 0;
                            curl.ReadFunction = OnReadByteArray;
                            curl.ReadData = data;
                            // Gives curl the body length in advance so the upload size is known
                            // before the read callback runs.
                            curl.InfileSize = data.Length;
                            // Upload makes curl take the body from ReadFunction and ReadData
                            // instead of PostFields.
                            curl.Upload = true;
                            curl.SetOpt(CurlOption.HttpPost, 1);
                            // The verb string is the enum name, so Post(uri, byte[]) sends "POST"
                            // even though Upload is set.
                            curl.SetOpt(CurlOption.CustomRequest, enMethod.ToString()); //Post、Put
                        }

                        //用 Wrapper method 讀取所需的 Proxy 設定項目
                        GetProxySettings(ref strProxyEnable, ref strProxyProtocol, ref strProxyServer, ref strProxyPort, ref strProxyUser, ref strProxyPassword);
                        // Proxy settings are re-read here for every request; the user name and
                        // password are left out of the log.
                        m_log.InfoFormat("__MDRHttpClient__: strProxyEnable={0}, strProxyProtocol={1}, strProxyServer={2}, strProxyPort={3}", strProxyEnable, strProxyProtocol, strProxyServer, strProxyPort);

                        // Set up Proxy
                        if (strProxyEnable.Equals("1"))
                        {
                            //Protocol
                            if (strProxyProtocol.ToLower().Equals("http"))
                            {
                                // Matched in lower case; an unknown protocol leaves curl's default
                                // proxy type.
                                curl.SetOpt(CurlOption.ProxyType, CurlProxyType.Http);
                            }
                            else if (strProxyProtocol.ToLower().Equals("socks4"))
                            {
                                curl.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks4);
                            }
                            else if (strProxyProtocol.ToLower().Equals("socks5"))
                            {
                                curl.SetOpt(CurlOption.ProxyType, CurlProxyType.Socks5);
                            }

                            curl.SetOpt(CurlOption.Proxy, strProxyServer);
                            curl.SetOpt(CurlOption.ProxyPort, strProxyPort);

                            // No user name means no proxy credentials; a user name with no
                            // password is sent as "user:".
                            if (strProxyUser.Length > 0)
                            {
                                if (strProxyPassword.Length > 0)
                                {
                                    curl.SetOpt(CurlOption.ProxyUserPwd, strProxyUser + ":" + decryptString(strProxyPassword));
                                }
                                else
                                {
                                    curl.SetOpt(CurlOption.ProxyUserPwd, strProxyUser + ":");
                                }
                            }
                        }

                        String strUrl = String.Empty;

                        // Example: address "x/api" with "a/b" gives "x/api/a/b"; with "/a/b" it
                        // gives the same URL.
                        if (strUri.StartsWith("/"))
                        {
                            strUrl = String.Format("{0}{1}", m_serverAddress, strUri);
                        }
                        else
                        {
                            strUrl = String.Format("{0}/{1}", m_serverAddress, strUri);
                        }

                        curl.UserAgent = m_userAgent;
                        curl.SetOpt(CurlOption.Url, strUrl);
                        m_log.InfoFormat("__MDRHttpClient__: strUrl: {0}", strUrl);

                        //2020.07.08 因 Cluster server TLS handshake failed 問題修改 SSL 檢查相關設定 CM_Web：CurlWrapper() 將 CURLOPT_SSL_VERIFYPEER 設成 false。=> not secure mode
                        //客戶回報當 Server 端 ssl.conf 設定＂SSLVerifyClient optional＂, curl 連線 Server 出現＇CURLE_OPERATION_TIMEOUTED＇的問題, remark 掉 client 端 CURLOPT_SSL_VERIFYPEER 後都可以正常連線了

                        if (m_skip_certcheck == "1")
                        {
                            // Both peer and host verification are turned off when the bypass flag
                            // is exactly "1".
                            curl.SetOpt(CurlOption.SslVerifyPeer, false);
                            curl.SetOpt(CurlOption.SslVerifyHost, false);
                            m_log.InfoFormat("__MDRHttpClient__: Skip certificate check");
                        }
                        else
                        {
                            // Otherwise the server is checked against the CA bundle under the
                            // install root.
                            curl.SetOpt(CurlOption.CaInfo, Path.Combine(m_cmRootPath, @"Certificate\cacert.pem"));
                            curl.SetOpt(CurlOption.SslVerifyPeer, true);
                            curl.SetOpt(CurlOption.SslVerifyHost, true);
                        }

                        //依據 Server 要求關閉檢查 Client 憑證
                        if (m_skip_clientcert == "1")
                        {
                            // With the bypass on, no client certificate is set for the handshake.
                            m_log.InfoFormat("__MDRHttpClient__: Skip client certificate");
                        }
                        else
                        {
                            //mutual-TLS 憑證
                            curl.SetOpt(CurlOption.SslCert, m_pCertFullPath);

                            m_log.InfoFormat("__MDRHttpClient__: m_pCertFullPath: {0}", m_pCertFullPath);
                        }

                        // The same timeout in seconds covers both connecting and the full
                        // transfer.
                        curl.SetOpt(CurlOption.Timeout, m_curl_timeout);
                        curl.SetOpt(CurlOption.ConnectTimeout, m_curl_timeout);

                        //--- 執行
                        byte[] emBuf = new byte[1024 * 1024 * 10];
                        // A new zero-filled 50 MB buffer on each call; the first zero byte in it
                        // marks where the received body ends.
                        byte[] body = new byte[1024 * 1024 * 50];

                        // Unlike the multipart wrapper, no debug callback is installed here.
                        curl.HeaderFunction = OnWriteHeader;
                        curl.HeaderData = emBuf;

                        curl.WriteFunction = OnWriteData;
                        curl.WriteData = body;

                        // Blocks until the transfer ends or times out; failures are reported
                        // through the returned code, not thrown.
                        CurlCode curlret = curl.Perform();
                        m_log.InfoFormat("__MDRHttpClient__: curlret: {0}", curlret);

                        // Read after Perform; 0 when the server never answered.
                        curl.GetInfo(CurlInfo.ResponseCode, ref iRespCode);
                        respCode = (uint)iRespCode;

                        iRetCode = (int)curlret;

                        //處理 respBody
                        int ibodyTerminaitionIndex = GetFirstOccurance(body, 0);

                        // A result of 0 or -1 from the search, meaning no data or a completely
                        // full buffer, leaves the body empty.
                        if (ibodyTerminaitionIndex > 0) //保留此判斷, 因為可能會碰到 Server 開啟 chunked 功能, 但結束字元不見得是 0(null) 值, 要確定內容的 size
                        {
                            byte[] byteBody = new byte[ibodyTerminaitionIndex];
                            Array.Copy(body, byteBody, ibodyTerminaitionIndex);
                            // The bytes before the first zero are decoded as UTF-8.
                            respBody = Encoding.UTF8.GetString(byteBody);
                            m_log.InfoFormat("__MDRHttpClient__: respCode: {0}, respBody:{1}", respCode, respBody);
                        }
                        else
                        {
                            respBody = string.Empty;
                            m_log.InfoFormat("__MDRHttpClient__: respCode: {0}, respBody is empty", respCode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                iRetCode = -1;
                // Logs the full exception text, including the stack trace, and the -1 that the
                // caller will get back.
                m_log.ErrorFormat("{0}: failed with error code ({1}), exception ({2})", MethodBase.GetCurrentMethod().Name, iRetCode, ex.ToString());
            }

            m_log.InfoFormat("MDRHttpClient() CurlWrapperGet() <<<");

            return iRetCode;
        }

        /// <summary>
        /// Fills all six proxy values from system configuration through a new wrapper on each call,
        /// so it always reflects the current configuration.
        /// </summary>
        private void GetProxySettings(ref string strProxyEnable, ref string strProxyProtocol, ref string strProxyServer, ref string strProxyPort, ref string strProxyUserName, ref string strProxyPassword)
        {
            SystemConfigurationXmlWrapper sysXml = new SystemConfigurationXmlWrapper();
            sysXml.LoadFromFile("");

            strProxyEnable   = sysXml.GetValueByParameterName("m_uiUseProxyToUpdate");
            strProxyProtocol = sysXml.GetValueByParameterName("m_uiProxyProtocol");
            strProxyServer   = sysXml.GetValueByParameterName("m_strProxyServer");
            strProxyPort     = sysXml.GetValueByParameterName("m_strProxyPort");
            strProxyUserName = sysXml.GetValueByParameterName("m_strProxyUserName");
            strProxyPassword = sysXml.GetValueByParameterName("m_strProxyPassword");

            // Released after all six values have been copied into the ref parameters.
            sysXml.ClearResource();
        }
    }
}
