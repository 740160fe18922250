/*
 * Talks to a web management console over HTTP or HTTPS to collect one record per managed client
 * machine. Login can first read the server version from an INI-style response, switching between
 * HTTP and HTTPS once if needed. Logon posts the account and an encrypted password and keeps the
 * request whose CookieContainer holds the session cookie. GetDomain lists domain GUIDs into
 * DomainEntities, and GetClients walks a domain's client list, descending into containers, while
 * ParseClient fills ClientRecords for OSCEServerDataWrapper to save. isHttps_, myReq_, loggedIn_
 * and the cached version_ are shared by all these calls.
 */
using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Web;

using log4net;

using AlmeZo.CALLEDOR.Utilities.DB;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class OSCEServerWrapper
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(OSCEServerWrapper));
        private string id_ = string.Empty;
        private string pwd_ = string.Empty;
        private string host_ = string.Empty;
        private bool isHttps_ = false;
        private int port_ = 4343;
        /// <summary>
        /// Created by Logon. Its CookieContainer is handed to the GetDomain and GetClients
        /// requests, which is how they carry the session.
        /// </summary>
        private HttpWebRequest myReq_ = null;
        /// <summary>
        /// Only Logon sets this field, and no code in the class sets it back to false, so once it
        /// is true Logon returns without posting again.
        /// </summary>
        private bool loggedIn_ = false;
        private string domainOutput_ = string.Empty;
        /// <summary>
        /// ParseDomain appends to this list and never clears it, so calling GetDomain twice adds
        /// the GUIDs a second time.
        /// </summary>
        private List<string> domainEntities_ = new List<string>();

        //the data structure is clients guid is the key and all property of a active directory is the leyst part of the value 
        private Dictionary<string, Dictionary<string, object>> clientRecords_ = new Dictionary<string, Dictionary<string, object>>();
        /// <summary>
        /// Starts as the default version and is replaced only when GetVersion parses a non-zero
        /// main or sub number.
        /// </summary>
        private OSCEVersion version_ = new OSCEVersion();

        /// <summary>
        /// A native export used by GetMD5HashStr; it writes its result into the StringBuilder it is
        /// given.
        /// </summary>
        [DllImport("libMessageDigest.dll")]
        public static extern uint GetMD5Hash(byte[] input, uint inputLen, StringBuilder pszHash, int hashLen);

        public string ID
        {
            get { return id_; }
            set { id_ = value; }
        }
        public string Password
        {
            set
            {
                pwd_ = value;
            }
            get
            {
                return pwd_;
            }
        }
        public bool IsHTTPS
        {
            get
            {
                return isHttps_;
            }
            set
            {
                isHttps_ = value;
            }
        }
        public bool LoggedIn
        {
            get
            {
                return loggedIn_;
            }
        }
        public string DomainOutput
        {
            get
            {
                return domainOutput_;
            }
        }
        public List<string> DomainEntities
        {
            get
            {
                return domainEntities_;
            }
        }
        public OSCEVersion Version
        {
            get
            {
                // Reading this property can send an HTTP request, because GetVersion queries the
                // server while the cached version is still zero and the session is logged in.
                return GetVersion();
            }
        }
        public Dictionary<string, Dictionary<string, object>> ClientRecords
        {
            get
            {
                return clientRecords_;
            }
        }

        public OSCEServerWrapper(string id, string pwd, bool isHttps, string host, int port)
        {
            id_ = id;
            pwd_ = pwd;
            host_ = host;
            isHttps_ = isHttps;
            port_ = port;

            m_logger.DebugFormat("__OSCE__: New OSCE Server. IsHTTPS = {0}, URL = {1}, Port = {2}.", isHttps, host, port);
        }
        /// <summary>
        /// This constructor sets no port, so port_ keeps its initial value of 4343.
        /// </summary>
        public OSCEServerWrapper(string id, string pwd, bool isHttps, string host)
        {
            id_ = id;
            pwd_ = pwd;
            isHttps_ = isHttps;
            host_ = host;
            m_logger.DebugFormat("__OSCE__: New OSCE Server. IsHTTPS = {0}, URL = {1}.", isHttps, host);
        }
        /// Accept the SSL certificate only when the platform's chain and name checks report no errors
        public static bool TrustAllCertificatesCallback(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Runs once, before first use of the class. It installs the callback on
        /// ServicePointManager, which applies to every HTTPS request in the process, not only those
        /// made here.
        /// </summary>
        static OSCEServerWrapper()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(TrustAllCertificatesCallback);
        }

        private bool IsDomainUser(string user)
        {
            bool isDomain = false;
            if (null != user && user.Trim() != string.Empty)
            {// It is always means domain format (DOMAIN\USER)
                isDomain = user.IndexOf('\\') > 1;
            }
            return isDomain;
        }

        /// <summary>
        /// OSCE Login
        /// </summary>
        /// <returns></returns>
        public bool Logon()
        {
            bool retVal = true;
            if (null == myReq_ || !loggedIn_)
            {
                // Domain accounts send the password itself, and other accounts send the text from
                // GetMD5HashStr; either way, EncryptDecrypt.NewEncryptStr then transforms it.
                string logonKey = new EncryptDecrypt().NewEncryptStr(IsDomainUser(id_) ? pwd_ : GetMD5HashStr(pwd_));

                // Add TxtAccount and TMLogonEncrypted
                List<KeyValuePair<string, string>> itemList = new List<KeyValuePair<string, string>>();
                itemList.Add(new KeyValuePair<string, string>("TxtAccount", id_));
                itemList.Add(new KeyValuePair<string, string>("TMlogonEncrypted", logonKey));

                // Combine into posting string and encoding
                string postData = string.Join("&", Array.ConvertAll(itemList.ToArray(), item => item.Key + "=" + HttpUtility.UrlEncode(item.Value)));
                byte[] data = System.Text.Encoding.ASCII.GetBytes(postData);

                string url = string.Format(@"{0}://{1}:{2}/officescan/console/html/cgi/cgiChkMasterPwd.exe",
                    isHttps_ ? "https" : "http",
                    host_,
                    port_);
                //cgiChkMasterPwd.exe
                myReq_ = (HttpWebRequest)WebRequest.Create(url);
                myReq_.Method = "POST";
                // A fresh container collects the cookies set by the response. Later requests reuse
                // this same container instead of copying cookies.
                myReq_.CookieContainer = new CookieContainer();
                myReq_.ContentType = "application/x-www-form-urlencoded";
                myReq_.ContentLength = data.Length;
                myReq_.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0)";
                myReq_.Referer = "";
                myReq_.Expect = "";

                m_logger.DebugFormat("URL={0}", url);
                using (Stream newStream = myReq_.GetRequestStream())
                {
                    newStream.Write(data, 0, data.Length);
                }

                // Errors from GetRequestStream or GetResponse, such as a WebException for a failed
                // connection or an error status, are not caught here and reach the caller.
                using (HttpWebResponse response = (HttpWebResponse)myReq_.GetResponse())
                {
                    m_logger.DebugFormat("__OSCE__: Status code = {0}, Cookie count = {1}.", response.StatusCode, response.Cookies.Count);

                    if (response.Cookies.Count > 0)
                    {
                        // Success needs three things at once: status 200, a "key" cookie, and a
                        // non-empty string for that cookie.
                        loggedIn_ = (response.StatusCode == HttpStatusCode.OK) && (response.Cookies["key"] != null) && (response.Cookies["key"].ToString() != string.Empty);
                        retVal = loggedIn_;
                        m_logger.Debug(string.Format("__OSCE__: StatusCode({0}), Key({1})", response.StatusCode, response.Cookies["key"] != null ? "present" : "missing"));
                    }
                    else
                    {
                        // When the response sets no cookies, Logon returns false but leaves
                        // loggedIn_ unchanged.
                        retVal = false;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// With bQueryVersion false, this is just Logon. With it true, the version check must pass
        /// before Logon runs.
        /// </summary>
        public bool Login(bool bQueryVersion)
        {
            if (bQueryVersion)
            {
                //First try with given URL (protocol, port)
                string retVersion = GetVersion(host_, port_, isHttps_);
                if (retVersion == string.Empty)
                {
                    //First try fail. Toggle protocol and try again.
                    m_logger.WarnFormat("__OSCE__: First try. Login the OSCE Server fail. IsHTTPS = {0}, URL = {1}, PORT = {2}.", isHttps_, host_, port_);
                    // The switched protocol stays in isHttps_, so Logon and every later URL use it
                    // as well.
                    isHttps_ = !isHttps_;
                    retVersion = GetVersion(host_, port_, isHttps_);
                    if (retVersion == string.Empty)
                    {
                        //Second try fail. Give up.
                        m_logger.WarnFormat("__OSCE__: Second try. Login the OSCE Server fail. IsHTTPS = {0}, URL = {1}, PORT = {2}.", isHttps_, host_, port_);
                        return false;
                    }
                }
                // The versions are compared as text with CompareTo, not as numbers, and anything
                // ordered before "10.5" is rejected without logging on.
                if (retVersion.CompareTo("10.5") < 0)
                {
                    return false;
                }
                m_logger.DebugFormat("__OSCE__: Check version over. Version = {0}.", retVersion);
            }
            return Logon();
        }
        public int CompareToVersion(OSCEServerWrapper osce)
        {
            // Both sides go through the Version property, so either one may query its server
            // before comparing.
            return Version.CompareTo(osce.Version);
        }

        public OSCEVersion GetVersion()
        {
            // Check whether login is successful.
            // Check caching first.
            if (LoggedIn && version_.CompareTo(0, 0) == 0)
            {
                int main = 0;
                int sub = 0;
                string versionString = GetVersion(host_, port_, isHttps_);
                if (versionString != string.Empty)
                {
                    // For example, "10.5" gives main 10 and sub 5, while "12" gives main 12 and
                    // sub 0. Parts that do not parse stay 0 because of TryParse.
                    string[] ids = versionString.Split('.');

                    if (ids.Length == 1)
                    {
                        int.TryParse(ids[0], out main);
                    }
                    else if (ids.Length > 1)
                    {
                        int.TryParse(ids[0], out main);
                        int.TryParse(ids[1], out sub);
                    }
                    if (main != 0 || sub != 0)
                    {
                        version_ = new OSCEVersion(main, sub);
                    }
                    m_logger.DebugFormat("Retrieve OSCE version = {0}, Main version = {1}, Sub version = {2}.", versionString, main, sub);
                }
            }
            return version_;
        }
        /// <summary>
        /// GetAll Domain 
        /// </summary>
        /// <returns></returns>
        public void GetDomain()
        {

            // The result of Login is not checked. The request below uses whatever cookies the last
            // Logon request received.
            Login(false);
            string URLGetDomain = string.Format("{0}://{1}:{2}/officescan/cgi/cgiGetDomain.exe?type=1&subtype=0&withNoAccess=1",
                    isHttps_ ? "https" : "http", host_, port_);

            m_logger.DebugFormat("__OSCE__: GetDomain URL = {0}", URLGetDomain);
            HttpWebRequest DomainRequest = (HttpWebRequest)WebRequest.Create(URLGetDomain);
            DomainRequest.Method = "GET";
            DomainRequest.CookieContainer = myReq_.CookieContainer;
            DomainRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0)";
            HttpWebResponse DomainRequestResponse = (HttpWebResponse)DomainRequest.GetResponse();
            StreamReader OutputDomain = new StreamReader(DomainRequestResponse.GetResponseStream());
            // Each call overwrites the previous output, and ParseDomain reads the field rather
            // than a parameter.
            domainOutput_ = OutputDomain.ReadToEnd();
            m_logger.DebugFormat("__OSCE__: cgiGetDomain({0})", DomainOutput);

            ParseDomain();
        }
        private void ParseDomain()
        {
            //Parese Domain
            string[] Records = DomainOutput.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            m_logger.DebugFormat("__OSCE__: ParseDomain: {0}", Records.Length);
            foreach (string str in Records)
            {
                m_logger.DebugFormat("__OSCE__: DomainStr({0})", str);
                string[] activeDirGuid = str.Split('\t');
                if (activeDirGuid.Length > 0)
                {
                    m_logger.DebugFormat("__OSCE__: DomainGuid({0})", activeDirGuid[0]);
                    if (activeDirGuid[0] != string.Empty)
                    {
                        domainEntities_.Add(activeDirGuid[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Get Clients for a Domain
        /// </summary>
        /// <param name="domainGuid"></param>
        public void GetClients(string domainGuid)
        {
            // This runs on every recursive call, but once loggedIn_ is true, Logon returns at once
            // without a request.
            Login(false);
            string urlDomainQuery = string.Format(@"{0}://{1}:{2}/officescan/cgi/cgiGetClient.exe?domain={3}&type=1&subtype=0",
                isHttps_ ? "https" : "http",
                host_,
                port_,
                domainGuid);
            m_logger.DebugFormat("__OSCE__: GetClients URL = {0}", urlDomainQuery);
            HttpWebRequest requestDomainList = (HttpWebRequest)WebRequest.Create(urlDomainQuery);
            requestDomainList.Method = "GET";
            requestDomainList.CookieContainer = myReq_.CookieContainer;
            requestDomainList.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0)";
            string clientsOutput = new StreamReader(((HttpWebResponse)requestDomainList.GetResponse()).GetResponseStream()).ReadToEnd();
            if (clientsOutput != string.Empty)
            {
                //Parse Clients
                foreach (string str in clientsOutput.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    m_logger.DebugFormat("__OSCE__: GetClients: ClientStr({0})", str);
                    // ParseClient returns a non-empty GUID only for container lines. Client lines
                    // are stored in ClientRecords as a side effect, so the recursion depth follows
                    // the nesting of containers.
                    string containerGuid = ParseClient(str);
                    if (containerGuid != string.Empty)
                    {// If it is a container, must go into query again.
                        GetClients(containerGuid);
                    }
                }
            }
            m_logger.DebugFormat("__OSCE__: GetClients({0}):Output({1})", domainGuid, clientsOutput);
        }

        private static DateTime CTimeToDate(long ctime)
        {
            // ctime is in seconds, and one second is 10,000,000 ticks. For example, 86400 gives
            // one day, so the result is 1970-01-02 before the local-time conversion.
            TimeSpan elapsedTime = TimeSpan.FromTicks(ctime * 1000 * 10000);
            DateTime usingDatetime = new DateTime(1970, 01, 01).Add(elapsedTime);
            // Convert to local time from utc time
            return TimeZone.CurrentTimeZone.ToLocalTime(usingDatetime);
        }

        public string ParseClient(string clientOutput)
        {
            string retVal = string.Empty;
            string[] infos = clientOutput.Split('\t');
            // Field 21 set to "2" marks a container, and its GUID in field 0 is returned so
            // GetClients can descend into it.
            if (infos.Length > 21 && infos[21].Equals("2")) //Container node.
            {
                retVal = infos[0].ToString();
                m_logger.DebugFormat("__OSCE__: Get a OSCE's container, infos[21]={0}, GUID = {1}.", infos[21], retVal);
            }
            else if (infos.Length > 72)
            {
                if (infos[72].Length > 0)
                {
                    Dictionary<string, object> record = new Dictionary<string, object>();
                    record[OSCEComputerDBField.FIELD_GUID] = infos[72];
                    record[OSCEComputerDBField.FIELD_ENGINE] = infos[12];
                    record[OSCEComputerDBField.FIELD_PATTERN] = infos[60]; // C.CLIENT_CLOUD_SCAN_PATTERN

                    try
                    {
                        // If field 61 is not a number, the catch below logs it and the cloud
                        // pattern from field 60 stays in place.
                        if (int.Parse(infos[61]) == (int)OSCEComputerDBField.SCAN_TYPE.TRADITIONAL_SCAN_MODE)
                        {
                            record[OSCEComputerDBField.FIELD_PATTERN] = infos[11];  // C.TRADITIONAL_SCAN_PATTERN
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger.WarnFormat("__OSCE__: Parse scan type error. FIELD_GUID = {0}, SCAN_TYPE = {1}, TRADITIONAL_SCAN_PATTERN = {2}, CLIENT_CLOUD_SCAN_PATTERN = {3}, err={4}", infos[72], infos[61], infos[11], infos[60], ex.ToString());
                    }
                    m_logger.DebugFormat("__OSCE__: FIELD_GUID = {0}, SCAN_TYPE = {1}, TRADITIONAL_SCAN_PATTERN = {2}, CLIENT_CLOUD_SCAN_PATTERN = {3}", infos[72], infos[61], infos[11], infos[60]);

                    // Unlike the scan-type parse above, this parse and the two of field 19 are not
                    // guarded, so a non-numeric field throws out of ParseClient and GetClients.
                    record[OSCEComputerDBField.FIELD_PATTERNLUT] = CTimeToDate(int.Parse(infos[36]));
                    record[OSCEComputerDBField.FIELD_PROGRAMVERSION] = infos[13];
                    // Field 19 values below 0x80000 give VDI 0, and values at or above it give 1.
                    record[OSCEComputerDBField.FIELD_VDI] = (int.Parse(infos[19]) < 0x80000 ? 0 : 1);
                    m_logger.DebugFormat("__OSCE__: OSCEClientGuid({0}), OUGuid({1}), ComputerName({2}), IP({3}), Domain({4}), NodeType({5}), Eng({6}), Program({7}), VDI({8}), LUT({9}), Ptn({10})", infos[0], infos[72], infos[1], infos[9], "N/A", infos[21], infos[12], infos[13], (int.Parse(infos[19]) < 0x80000 ? 0 : 1), infos[36], infos[60]);

                    // When the same key appears twice, the record with the strictly later pattern
                    // time wins; on an equal time, the first record stays.
                    if (ClientRecords.ContainsKey(infos[72]))
                    {//Existed
                        DateTime oldDateTime = (DateTime)ClientRecords[infos[72]][OSCEComputerDBField.FIELD_PATTERNLUT];
                        if (((DateTime)record[OSCEComputerDBField.FIELD_PATTERNLUT]).CompareTo(oldDateTime) > 0)
                        {//*Accept newer record (to avoid duplicated obsolete record)
                            m_logger.DebugFormat("__OSCE__: FIELD_GUID = {0} duplicate and this record later than previous!", infos[72]);
                            ClientRecords[infos[72]] = record;
                        }
                        else
                        {
                            m_logger.DebugFormat("__OSCE__: FIELD_GUID = {0} duplicate and this record not later than previous!", infos[72]);
                        }
                    }
                    else
                    {//New insert
                        ClientRecords.Add(infos[72], record);
                    }
                }
                else
                {
                    m_logger.DebugFormat("__OSCE__: NO OU Guid: OSCEClientGuid({0}), OUGuid({1}), ComputerName({2}), IP({3}), Domain({4}), NodeType({5}), Eng({6}), Program({7}), VDI({8}), LUT({9}), Ptn({10})", infos[0], infos[72], infos[1], infos[9], "N/A", infos[21], infos[12], infos[13], (int.Parse(infos[19]) < 0x80000 ? 0 : 1), infos[36], infos[60]);
                }
            }
            return retVal;
        }
        #region Static Functions
        /// <summary>
        /// The source is encoded as ASCII, and the hash routine writes at most the builder's
        /// 1024-character capacity. The method returns whatever text the native routine wrote.
        /// </summary>
        public static string GetMD5HashStr(string src)
        {
            byte[] buff = System.Text.Encoding.ASCII.GetBytes(src);
            uint len = (uint)buff.Length;
            StringBuilder strBuilder = new StringBuilder(1024);
            GetMD5Hash(buff, len, strBuilder, strBuilder.Capacity);
            return strBuilder.ToString();
        }
        /*
         * Input: IP(https or http), Return: Version string
         */
        public static string GetVersion(string hostname, int port, bool isHttps)
        {
            // GetVersion
            m_logger.Debug("__OSCE__: Start to GetVersion Function.");
            string sURI = string.Format(@"{0}://{1}:{2}/officescan/cgi/cgiRqINI.exe?UID=A619782e-01b1-424a-a048-4dd5e9ce08c9&RELEASE=10.5&TYPE=14",
                isHttps ? "https" : "http",
                hostname,
                port);

            // Use [version=10.5], MCP=10.5, XG = 12.0
            string versionString = string.Empty;
            string response = string.Empty;

            // Parse result: the response holds a line "PccNT_Version=<version>"
            try
            {
                HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(sURI);
                myReq.Method = "GET";
                myReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0)";
                Stream myStream = ((HttpWebResponse)myReq.GetResponse()).GetResponseStream();
                m_logger.DebugFormat("System Text Encoding Info: {0}", System.Text.Encoding.Default.ToString());
                // Encoding.Default is the system's default code page, so the response is decoded
                // according to the host's settings.
                response = new StreamReader(myStream, System.Text.Encoding.Default).ReadToEnd();
            }
            catch (Exception connEx)
            {
                m_logger.ErrorFormat("__OSCE__: GetVersion HTTP Connect Failed: {0}", connEx.Message);
                return versionString;
            }

            try
            {
                int iBeginVer = -1;
                int iEndVer = -1;

                string flag = "PccNT_Version=";
                iBeginVer = response.IndexOf(flag);

                // For example, the response "PccNT_Version=10.5\r\n" gives iBeginVer 0 and iEndVer
                // 19, since the flag is 14 characters long. If the flag is missing, the search
                // starts at index 13 and usually ends with versionString empty.
                iEndVer = response.IndexOf("\n", iBeginVer + flag.Length);
                if (iBeginVer >= 0 && iEndVer > iBeginVer)
                {
                    // The length of 19 - 0 - 14 + 1 = 6 takes "10.5\r\n", including the newline,
                    // and the Replace calls then strip it to "10.5".
                    versionString = response.Substring(iBeginVer + flag.Length, iEndVer - iBeginVer - flag.Length + 1);
                    versionString = versionString.Replace("\r", "").Replace("\n", "");
                }
                m_logger.DebugFormat("__OSCE__: versionString={0}", versionString);
            }
            catch (Exception parseEx)
            {
                m_logger.ErrorFormat("__OSCE__: GetVersion parse INI Failed: Exception = {0}.", parseEx.Message);
                return versionString;
            }
        return versionString;
        }
        #endregion
    }
}
