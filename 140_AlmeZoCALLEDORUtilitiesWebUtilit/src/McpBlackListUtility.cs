using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Threading;

using AlmeZo.CALLEDOR.MCP;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using CurlSharp;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Web;

using AlmeZo.TMCM.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.GlobalRetroScanWrapper;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule
{
    public class McpBlackListUtility
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(CalledorSoDist));
        private Message m_blacklist = null;
        private bool m_bHasMoreReport = false;
        private int m_iSoCount = 0;
        private SystemConfigurationXmlWrapper m_syscfgWrapper = new SystemConfigurationXmlWrapper();
        private Dictionary<string, McpKeyTypeInfo> m_dictReportMapping = new Dictionary<string, McpKeyTypeInfo>();
        private List<string> m_listSkipKey = new List<string>();
        private string m_latestQueryId = string.Empty;
        public McpBlackListUtility()
        {
            // The system configuration is loaded once here. The sender ID in the hub-to-edge
            // scenario reads this loaded copy, not the file at send time.
            m_syscfgWrapper.LoadFromFile("");
        }

        public string LatestQueryId
        {
            get
            {
                return m_latestQueryId;
            }
            set
            {
                m_latestQueryId = value;
            }
        }
        public int SoCount
        {
            get
            {
                return m_iSoCount;
            }
        }
        public bool HasMoreReport
        {
            get
            {
                return m_bHasMoreReport;
            }
        }
        /// <summary>
        /// Add skip key into skip list, so ParseXmlToBlob would skip this key
        /// </summary>
        /// <param name="strKey">Key XML element name</param>
        public void AddSkipKey(string strKey)
        {
            // A duplicate key is ignored, so the list holds each name once.
            if (!m_listSkipKey.Contains(strKey))
            {
                m_listSkipKey.Add(strKey);
            }
        }
        /// <summary>
        /// Initial key name translation table (SO xml key name to MCP key and data type)
        /// </summary>
        /// <returns>The mapping table</returns>
        public Dictionary<string, McpKeyTypeInfo> InitialMappingTable()
        {
            m_dictReportMapping.Add("Action", new McpKeyTypeInfo(McpKeySet.SLF_Action, DataType.USHORT));
            m_dictReportMapping.Add("Type", new McpKeyTypeInfo(McpKeySet.SLF_Type, DataType.USHORT));
            m_dictReportMapping.Add("Data", new McpKeyTypeInfo(McpKeySet.SLF_Data, DataType.STRING));
            m_dictReportMapping.Add("DataMD5", new McpKeyTypeInfo(McpKeySet.SLF_DataMD5, DataType.STRING));
            m_dictReportMapping.Add("RiskLevel", new McpKeyTypeInfo(McpKeySet.SLF_RiskLevel, DataType.USHORT));
            m_dictReportMapping.Add("ViolatedDTASPolicy", new McpKeyTypeInfo(McpKeySet.SLF_ViolatedDTASPolicy, DataType.STRING));
            m_dictReportMapping.Add("ExpireTime", new McpKeyTypeInfo(McpKeySet.SLF_ExpireDateTimeStamp, DataType.UINT));
            m_dictReportMapping.Add("SourceFileSHA1", new McpKeyTypeInfo(McpKeySet.SLF_SourceSHA1, DataType.STRING));
            m_dictReportMapping.Add("RootFileSHA1", new McpKeyTypeInfo(McpKeySet.SLF_RootFileSHA1, DataType.STRING));
            m_dictReportMapping.Add("FilterCRC", new McpKeyTypeInfo(McpKeySet.SLF_FilterCRC, DataType.STRING));
            m_dictReportMapping.Add("Detectable", new McpKeyTypeInfo(McpKeySet.SLF_Detectable, DataType.USHORT));
            m_dictReportMapping.Add("SubmitTime", new McpKeyTypeInfo(McpKeySet.SLF_SubmitTime, DataType.STRING));
            m_dictReportMapping.Add("AnalyzeTime", new McpKeyTypeInfo(McpKeySet.SLF_AnalyzeTime, DataType.STRING));
            m_dictReportMapping.Add("SubmitterProductName", new McpKeyTypeInfo(McpKeySet.SLF_SubmitterProductName, DataType.STRING));
            m_dictReportMapping.Add("SubmitterHostName", new McpKeyTypeInfo(McpKeySet.SLF_Submitter, DataType.STRING));
            m_dictReportMapping.Add("SubmitterIPAddress", new McpKeyTypeInfo(McpKeySet.SLF_SubmitterIPAddress, DataType.STRING));
            m_dictReportMapping.Add("FileName", new McpKeyTypeInfo(McpKeySet.SLF_OriginalFileName, DataType.STRING));
            m_dictReportMapping.Add("TrueFileType", new McpKeyTypeInfo(McpKeySet.SLF_TrueFileType, DataType.STRING));
            m_dictReportMapping.Add("DetectionName", new McpKeyTypeInfo(McpKeySet.SLF_DetectionName, DataType.STRING));
            m_dictReportMapping.Add("ThreatCharacteristics", new McpKeyTypeInfo(McpKeySet.SLF_ThreatCategory, DataType.STRING));
            m_dictReportMapping.Add("SampleIdentity", new McpKeyTypeInfo(McpKeySet.SLF_SampleIdentity, DataType.STRING));
            m_dictReportMapping.Add("AnalyzeReportID", new McpKeyTypeInfo(McpKeySet.SLF_ReportID, DataType.STRING));
            m_dictReportMapping.Add("Protocol", new McpKeyTypeInfo(McpKeySet.SLF_Protocol, DataType.UINT));
            m_dictReportMapping.Add("Source", new McpKeyTypeInfo(McpKeySet.SLF_Source, DataType.STRING));
            m_dictReportMapping.Add("Destination", new McpKeyTypeInfo(McpKeySet.SLF_Destination, DataType.STRING));
            m_dictReportMapping.Add("ScanAction", new McpKeyTypeInfo(McpKeySet.SLF_ScanAction, DataType.STRING));
            m_dictReportMapping.Add("SourceType", new McpKeyTypeInfo(McpKeySet.SLF_SourceType, DataType.STRING));
            m_dictReportMapping.Add("SoStatus", new McpKeyTypeInfo(McpKeySet.SLF_Status, DataType.STRING));
            m_dictReportMapping.Add("SOSyncFrom", new McpKeyTypeInfo(McpKeySet.SOSyncFrom, DataType.STRING));
            return m_dictReportMapping;
        }
        /// <summary>
        /// Compose blob
        /// </summary>
        /// <param name="xn">An object of XmlNode, usually it represent a DataRow</param>
        /// <returns>A composited blob</returns>
        private Message ComposeBlob(XmlNode xn)
        {
            Message msgBlob = new Message();
            McpKeySet mskKey = default(McpKeySet);
            for (int j = 0; j < xn.ChildNodes.Count; ++j)
            {
                string strKey = xn.ChildNodes[j].Name;
                string strVal = xn.ChildNodes[j].InnerText;
                if (!m_listSkipKey.Contains(strKey))
                {
                    if (!m_dictReportMapping.ContainsKey(strKey))
                    {
                        m_log.WarnFormat("[McpBlackListUtility]: An unknown key: [{0}], its value: [{1}]", strKey, strVal);
                        continue;
                    }
                    mskKey = m_dictReportMapping[strKey].McpKey;
                    DataType dtDataType = m_dictReportMapping[strKey].McpDataType;
                    switch (dtDataType)
                    {
                        case DataType.UINT:
                            {
                                uint iVal = 0;
                                if (!UInt32.TryParse(strVal, out iVal))
                                    continue;
                                msgBlob.Add((int)mskKey, iVal);
                            }
                            break;
                        case DataType.STRING:
                            {
                                if (strVal == null || strVal == string.Empty || strVal == "")
                                    continue;
                                msgBlob.Add((int)mskKey, strVal);
                            }
                            break;
                        case DataType.USHORT:
                            {
                                UInt16 sVal = 0;
                                if (!UInt16.TryParse(strVal, out sVal))
                                    continue;
                                msgBlob.Add((int)mskKey, sVal);
                            }
                            break;
                        default:
                            m_log.WarnFormat("[McpBlackListUtility]: An unknown type: [{0}]", (int)m_dictReportMapping[strKey].McpDataType);
                            break;
                    }
                }
            }
            return msgBlob;
        }
        /// <summary>
        /// Convert Guid to Tuid
        /// </summary>
        /// <param name="strGuid">Guid in string format</param>
        /// <returns>Tuid in string format</returns>
        private string Guid2Tuid(string strGuid)
        {
            return
                strGuid.Substring(0, 8) + strGuid.Substring(9, 4) + "-" +
                strGuid.Substring(14, 4) + strGuid.Substring(19, 4) + "-" +
                strGuid.Substring(24, 4) + "-" +
                strGuid.Substring(28, 4) + "-" +
                strGuid.Substring(32, 4);

        }
        /// <summary>
        /// Parse XML wrtten blacklist to Blob
        /// </summary>
        /// <param name="blacklistXml">XML written blacklist</param>
        /// <param name="scenario">Sync scenario of the suspicious objects</param>
        /// <returns>Number of suspicious objects put into the blob</returns>
        public int ParseXmlToBlob(string blacklistXml, SOSyncScenario scenario = SOSyncScenario.REPUTATION_SO_SYNC)
        {
            // Each call replaces the message and resets the count, so only the most recently
            // parsed list can be sent.
            m_blacklist = new Message();
            m_iSoCount = 0;
            XmlDocument blacklistXmlDoc = new XmlDocument();
            // A null resolver stops external entities and DTDs referenced by the report XML from
            // being fetched while it is parsed.
            blacklistXmlDoc.XmlResolver = null;
            XmlNode ndTmpXmlNode;
            XmlNodeList xnSoLs;
            string strGuid;
            try
            {
                blacklistXmlDoc.LoadXml(blacklistXml);
                //get GUID
                ndTmpXmlNode = blacklistXmlDoc.SelectSingleNode("Return/SourceUUID");
                // A missing SourceUUID gives a null node, and reading InnerText then throws. That
                // exception is rethrown to the caller.
                strGuid = ndTmpXmlNode.InnerText;
                //check more report's flag
                ndTmpXmlNode = blacklistXmlDoc.SelectSingleNode("Return/MoreReport");
                // A missing flag, or any text other than "1" after trimming, means no more
                // reports.
                if (ndTmpXmlNode == null)
                    m_bHasMoreReport = false;
                else
                    m_bHasMoreReport = (ndTmpXmlNode.InnerText.Trim() == "1");
                //get all SO list
                xnSoLs = blacklistXmlDoc.SelectNodes("Return/REPORTS/REPORT");
                // SelectNodes normally returns an empty list rather than null. With zero REPORT
                // nodes the method still builds a message with an empty SLF_Message and returns 0.
                if (xnSoLs == null)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            //construct fixed filed of a request
            try
            {
                m_blacklist.Add((int)McpKeySet.MCP_Action, (uint)McpActionSet.MSG_Info);
                m_blacklist.Add((int)McpKeySet.MCP_ProductGUID, strGuid);
                if (scenario == SOSyncScenario.HUB_TO_EDGE_SO_SYNC)
                {
                    // In the hub-to-edge scenario the sender comes from the configuration.
                    // uint.Parse throws if that value is missing or not a number.
                    m_blacklist.Add((int)McpKeySet.MCP_Sender, uint.Parse(m_syscfgWrapper.GetValueByParameterName("m_DDCloud_ProductID")));
                }
                else
                {
                    m_blacklist.Add((int)McpKeySet.MCP_Sender, uint.Parse("56"));
                }
                m_blacklist.Add((int)McpKeySet.MCP_DataType, (ushort)1);     //It's XML
                m_blacklist.Add((int)McpKeySet.MCP_IsSLFFile, (ushort)0);     //Not SLF
            }
            catch (Exception ex)
            {
                throw ex;
            }
            //translation of keys
            Message msgBLTotal = new Message();
            try
            {
                for (int i = 0; i < xnSoLs.Count; ++i)
                {
                    XmlNode xnSoItem = xnSoLs[i];
                    Message msgSoBlob = ComposeBlob(xnSoItem);
                    m_log.DebugFormat("[McpBlackListUtility]: Push Blacklist Report to BLOB -> xnReport={0}", xnSoItem.ToString());
                    msgBLTotal.Add((int)McpKeySet.SLF_SO, (Message)msgSoBlob);

                    // refresh last query's ID
                    if (scenario == SOSyncScenario.REPUTATION_SO_SYNC && i + 1 == xnSoLs.Count)
                    {
                        if (xnSoItem["ID"] != null)
                        {
                            m_latestQueryId = xnSoItem["ID"].InnerText;
                            m_log.DebugFormat("[McpBlackListUtility]: the last query ID in XML reports -> m_strLastQueryId={0}", m_latestQueryId);
                        }
                    }
                    m_iSoCount++;
                }
                m_blacklist.Add((int)McpKeySet.MCP_Message, (Message)msgBLTotal);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return m_iSoCount;
        }
        /// <summary>
        /// Send blacklist via MCP's interface
        /// </summary>
        /// <param name="cmServerIP">CALLEDOR's server ip address</param>
        /// <param name="portNumber">CALLEDOR agent's port number</param>
        /// <param name="protocol">Protocol</param>
        /// <param name="timeout">Timeout in milisecond</param>
        /// <returns>MCP's ReturnCode: MCP_RET_OK(1) - successful, MCP_RET_FAILURE(0) - failed</returns>
        public int SendToCgiDelegate(string calledorGuid, string cmServerIP, int portNumber, string protocol, int timeout)
        {
            // The return value is the MCP return code: 1 for success, 0 for failure.
            CALLEDORConnectionInfo tciSvrInfo = new CALLEDORConnectionInfo(cmServerIP, portNumber, protocol);

            try
            {
                using (MCPKernel mcpKernel = new MCPKernel(calledorGuid, tciSvrInfo))
                {
                    using (MCPResponse resp = mcpKernel.SendMessage(MessageAction.MSG_REQUEST, m_blacklist, timeout))
                    {
                        m_log.DebugFormat("[McpBlackListUtility]: MCP's resp.ReturnCode={0}", resp.ReturnCode);
                        // The message is cleared only after a response arrives. A second send then
                        // needs a new ParseXmlToBlob, while after an exception the parsed message
                        // is kept.
                        m_blacklist = null;
                        return resp.ReturnCode;     //MCP_RET_OK=1 , MCP_RET_FAILURE=0
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.DebugFormat("SendToCgiDelegate Exception : {0}", ex.ToString());
                throw;
            }
        }
    }

    public class McpKeyTypeInfo
    {
        private McpKeySet m_mcpKey;
        private DataType m_mcpDataType;
        public McpKeyTypeInfo(McpKeySet mcpKey, DataType mcpDataType)
        {
            m_mcpKey = mcpKey;
            m_mcpDataType = mcpDataType;
        }
        public McpKeySet McpKey
        {
            get
            {
                return m_mcpKey;
            }
        }
        public DataType McpDataType
        {
            get
            {
                return m_mcpDataType;
            }
        }
    } //End of McpKeyTypeInfo

    public class CalledorSoDist
    {
        public EnumHubControlManagerRole CurrentRole
        {
            get
            {
                return currentRole;
            }
            set
            {
                currentRole = value;
            }
        }
        public string HubServerURL
        {
            get
            {
                return hubServerURL;
            }
            set
            {
                hubServerURL = value;
                // The value is taken as a host (optionally with a port), and https and the upload
                // path are added around it. Register and Unregister append their action names to
                // this URI.
                m_strRestfulUri = "https://" + value + "/web_service/sample_upload/";
            }
        }
        public string HubAPIkey
        {
            get
            {
                return m_strRestfulApikey;
            }
            set
            {
                m_strRestfulApikey = value;
            }
        }
        public string HubSyncPeriod
        {
            get
            {
                return hubSyncPeriod;
            }
            set
            {
                hubSyncPeriod = value;
            }
        }


        private bool useProxy = false;
        public bool UseProxy
        {
            get { return useProxy; }
            set { useProxy = value; }
        }

        private DateTime? lastUpdateTime = null;
        public DateTime? LastUpdateTime
        {
            get { return lastUpdateTime; }
            set { lastUpdateTime = value; }
        }

        private bool isConnectedSuccess = false;
        public bool IsConnectedSuccess
        {
            get { return isConnectedSuccess; }
            set { isConnectedSuccess = value; }
        }

        public CalledorSoDist()
        {
        }

        /// <summary>
        /// The checksum is the lowercase hex SHA-1 (40 characters) of the API key followed by the
        /// header values, with no separators. Only headers starting with "X-DTAS" are used, the
        /// checksum header itself is excluded, and names not in the dictionary are skipped. The
        /// result therefore depends on the order of the header values, and the hub must use the
        /// same order.
        /// </summary>
        public static string GenerateHeaderChecksum(string strAPIKey, Dictionary<string, string> dictHeaders)
        {
            StringBuilder sbConstString = new StringBuilder(strAPIKey);
            string strHashString = string.Empty;
            List<string> orderList = null;
            /*
             * Since we have latestQueryID now, it will cause the order is uncertain.
             * We define the order with defined header, in case there's remote server define some orders.
             */
            if (dictHeaders.ContainsKey(Header_CheckSumCalculatingOrder))
            {
                orderList = new List<string>(dictHeaders[Header_CheckSumCalculatingOrder].Split(','));
                m_log.DebugFormat(" Defined CheckSumOrder. The order of the header is : {0}", dictHeaders[Header_CheckSumCalculatingOrder]);
            }
            else
            {
                orderList = new List<string>(m_strHeaderNames);
            }
            foreach (string headerName in orderList)
            {
                m_log.DebugFormat("[header] {0}",headerName);
                string header = headerName.Trim();
                // Comparing against Header_Checksum keeps a checksum that is already present from
                // signing itself.
                if (header.StartsWith(Header_CnC_PREFIX) && dictHeaders.ContainsKey(header) && header.CompareTo(Header_Checksum) != 0)
                {
                    sbConstString.Append(dictHeaders[header]);
                    m_log.DebugFormat("[NVC key: {0}] strConcatString: {1}", header, sbConstString.ToString());
                }
            }
            // StreamWriter writes UTF-8 with no byte-order mark, so the hashed bytes are the UTF-8
            // bytes of the key and values concatenated.
            using (SHA1CryptoServiceProvider SHA1 = new SHA1CryptoServiceProvider())
            {
                using (Stream stream = GenerateStreamFromString(sbConstString.ToString()))
                {
                    strHashString = BitConverter.ToString(SHA1.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }
            return strHashString;
        }

        /// <summary>
        /// Construct stream from a give string
        /// </summary>
        /// <param name="s">input string</param>
        /// <returns>a memory stream equal with input string</returns>
        private static Stream GenerateStreamFromString(string s)
        {
            // 4096 is only the initial capacity, and the stream grows as needed for longer
            // strings.
            MemoryStream stream = new MemoryStream(m_iDefaultsize);//4096
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // The position is rewound so ComputeHash reads from the start.
            stream.Position = 0;
            return stream;
        }

        //! libcurl write callback function
        private int OnWriteData(byte[] buf, int size, int nmemb, object extraData)
        {
            byte[] lpBody = (byte[])extraData;

            // The buffer starts zero-filled, so the first zero byte marks how much has been
            // written so far, and each chunk is appended there. The strict "<" keeps at least one
            // zero byte at the end, so the fill length stays findable. For example, with 49,990
            // bytes held, a 10-byte chunk gives 10 < 10, which is false. Returning a count other
            // than size * nmemb makes libcurl abort the transfer, so a body of RESP_BODY_LEN bytes
            // or more fails Perform().
            if (size * nmemb < RESP_BODY_LEN - GetFirstOccurance(lpBody, 0))
            {
                buf.CopyTo((byte[])extraData, GetFirstOccurance(lpBody, 0));
                return (size * nmemb);
            }
            return 0;
        }

        private static string DecryptString(string str)
        {
            return new EncryptDecrypt().NewDecryptStr(str);
        }

        /// <summary>
        /// Update curl round trip using parameter parameter to use proxy if proper config is present.
        /// 
        /// There are cases that the curl is NOT so flexible that he does not understand special environment 
        /// variable (e.g. http_proxy etc.)
        /// </summary>
        /// <param name="easy">The curl round trip instance to be updated in order to honour the proxy setting</param>
        private void UpdateCurlEasyToUseProxyIfSettingsAreValid(CurlEasy easy)
        {
            // The configuration is reloaded on every request, so proxy changes take effect without
            // restarting.
            SystemConfigurationXmlWrapper sys = new SystemConfigurationXmlWrapper(true);
            sys.ClearResource();
            sys.LoadFromFile("");
            string strProtocol = string.Empty;
            string strServer = string.Empty;
            string strPort = string.Empty;
            string strUsrName = string.Empty;
            string strPasswd = string.Empty;

            strProtocol = sys.GetValueByParameterName("m_uiProxyProtocol");
            m_log.DebugFormat("[CalledorSoDist]: m_strProxyProtocol = {0}", strProtocol);
            strServer = sys.GetValueByParameterName("m_strProxyServer");
            m_log.DebugFormat("[CalledorSoDist]: m_strProxyServer = {0}", strServer);
            strPort = sys.GetValueByParameterName("m_strProxyPort");
            m_log.DebugFormat("[CalledorSoDist]: m_strProxyPort = {0}", strPort);
            strUsrName = sys.GetValueByParameterName("m_strProxyUserName");
            m_log.DebugFormat("[CalledorSoDist]: m_strProxyUserName = {0}", strUsrName);
            strPasswd = sys.GetValueByParameterName("m_strProxyPassword");
            // Only whether a password is present is logged, never its value.
            m_log.DebugFormat("[CalledorSoDist]: m_strProxyPassword = [{0}]", string.IsNullOrWhiteSpace(strPasswd) ? string.Empty : "XXXXXXXX");


            // A proxy is set only when protocol, server and port are all non-blank. A protocol
            // other than http, socks4 or socks5 leaves libcurl's default proxy type.
            if (!string.IsNullOrWhiteSpace(strProtocol)
                && !string.IsNullOrWhiteSpace(strServer)
                && !string.IsNullOrWhiteSpace(strPort))
            {
                if (strProtocol.ToLower().Equals("http"))
                {
                    easy.SetOpt(CurlOption.ProxyType, CurlProxyType.HTTP);
                }
                else if (strProtocol.ToLower().Equals("socks4"))
                {
                    easy.SetOpt(CurlOption.ProxyType, CurlProxyType.SOCKS4);
                }
                else if (strProtocol.ToLower().Equals("socks5"))
                {
                    easy.SetOpt(CurlOption.ProxyType, CurlProxyType.SOCKS5);
                }

                easy.SetOpt(CurlOption.Proxy, strServer);
                easy.SetOpt(CurlOption.ProxyPort, strPort);

                // With no user name, no proxy credentials are sent. With a user name but no
                // password, "user:" is sent.
                if(0 < strUsrName.Length)
                {
                    if (0 < strPasswd.Length)
                    {
                        // The stored password is encrypted and is decrypted only here, when
                        // building the credential string.
                        easy.SetOpt(CurlOption.ProxyUserPassword, strUsrName + ":" + DecryptString(strPasswd));
                    }
                    else
                    {
                        easy.SetOpt(CurlOption.ProxyUserPassword, strUsrName + ":");
                    }
                }
            }
        }

        //libcurl wrapper
        private bool CurlWrapper(enHTTPMethod enMethod, string strUri, bool bVerboseLite, Dictionary<string, string> dictRetHeaders, string reqBody, ref uint respCode, ref string respBody)
        {
            {
                bool bRet = true;

                Int32 httpStatus = 0;
                try
                {
                    using (CurlEasy easy = new CurlEasy())
                    using (CurlSlist slist = new CurlSlist())
                    {
                        // The buffer is allocated per request; the write callback appends into it
                        // through WriteData.
                        byte[] byteBuffer = new byte[RESP_BODY_LEN];
                        Array.Clear(byteBuffer, 0, RESP_BODY_LEN);

                        // Each entry becomes one "Name: value" request header line.
                        foreach (KeyValuePair<string, string> kvpRetHeaders in dictRetHeaders)
                        {
                            slist.Append(kvpRetHeaders.Key + ": " + kvpRetHeaders.Value);
                        }

                        //libcurl options
                        easy.HttpHeader = slist;

                        // Verbose output is always on, whatever the bVerboseLite argument says.
                        easy.SetOpt(CurlOption.Verbose, 1);
                        easy.SetOpt(CurlOption.Url, strUri);

                        m_log.DebugFormat("[CalledorSoDist]: UseProxy = {0}", UseProxy.ToString());
                        if (UseProxy)
                        {
                            UpdateCurlEasyToUseProxyIfSettingsAreValid(easy);
                        }

                        easy.WriteFunction = OnWriteData;
                        easy.WriteData = byteBuffer;

                        // The status code and body are still read after a failed Perform, so a
                        // transport error can leave respCode at 0 alongside a partial body.
                        CurlCode code = easy.Perform();
                        if (code != CurlCode.Ok)
                        {
                            m_log.ErrorFormat("[CurlWrapper]: Perform() failed, CurlCode = {0}", code);
                            bRet = false;
                        }

                        easy.GetInfo(CurlInfo.ResponseCode, ref httpStatus);
                        respCode = (uint)httpStatus;
                        // The body length is the position of the first zero byte, the same marker
                        // OnWriteData appends at. If no zero is found, IndexOf returns -1 and the
                        // body is treated as empty.
                        int iBodySize = GetFirstOccurance(byteBuffer, 0);
                        if (iBodySize > 0)
                        {
                            byte[] byteResBody = new byte[iBodySize];
                            Array.Copy(byteBuffer, byteResBody, iBodySize);
                            respBody = System.Text.Encoding.UTF8.GetString(byteResBody);
                        }
                        else
                        {
                            respBody = string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    bRet = false;
                    m_log.ErrorFormat("{0}: failed, exception ({1}) callstack ({2})", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, ex.StackTrace);
                }

                return bRet;
            }
        }

        private int GetFirstOccurance(byte[] byteArray, byte byteToFind)
        {
            return Array.IndexOf(byteArray, byteToFind);
        }

        private string GetCalledorGuid(string strDbConn)
        {
            string strCmd = "SELECT SYS_SystemID_Guid FROM tb_SystemInfo WITH(NOLOCK)";
            string strRet = string.Empty;
            System.Data.SqlTypes.SqlGuid guidGuid;

            try
            {
                using (SqlConnection conn = new SqlConnection(strDbConn))
                {
                    using (SqlCommand cmd = new SqlCommand(strCmd, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        conn.Open();
                        using (SqlDataReader read = cmd.ExecuteReader())
                        {
                            // Only the first row is read. An empty table throws, and that
                            // exception is logged and rethrown to the caller.
                            if (read.Read())
                            {
                                guidGuid = read.GetSqlGuid(0);
                            }
                            else
                            {
                                throw new Exception("GetCalledorGuid: 2 Exception: Can't read CALLEDOR's GUID from tb_SystemInfo");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("GetCalledorGuid: 1 Exception: {0}\n{1}", ex.Message, ex.StackTrace);
                throw (ex);
            }
            return guidGuid.ToString();
        }

        public bool Unregister(ref uint uintRespCode, ref string srRespBody)
        {
            string strRestApiKey = string.Empty;
            //-----Database connection setting
            WebConnectionStrings wwcTmp = new WebConnectionStrings("db_CMConnectionString");
            string strDbConn = wwcTmp.GetConnectionString();
            //-----Prepare needed headers
            TimeSpan tsTimeBuf = (DateTime.UtcNow) - (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            string strCalledorGuid = GetCalledorGuid(strDbConn);

            Dictionary<string, string> dictRestHeaders = new Dictionary<string, string>();
            // This protocol version string is part of the signed data, so changing it changes the
            // checksum.
            dictRestHeaders[Header_ProtocolVersion] = "1.3";       // it means GET (leverage device forensic) + PUT (suspicious object sync)

            dictRestHeaders[Header_ClientUUID] = strCalledorGuid;

            dictRestHeaders[Header_Time] = Convert.ToInt32(tsTimeBuf.TotalSeconds).ToString();

            dictRestHeaders[Header_Challenge] = System.Guid.NewGuid().ToString();
            // The checksum must be computed after every other header is set and before the
            // checksum header is added. A header added later would not be covered by it.
            string strChecksum = GenerateHeaderChecksum(m_strRestfulApikey, dictRestHeaders);
            dictRestHeaders[Header_Checksum] = strChecksum;

            //-----Curl
            CurlWrapper(enHTTPMethod.GET, m_strRestfulUri + "unregister", false, dictRestHeaders, string.Empty, ref uintRespCode, ref srRespBody);

            SystemConfigurationXmlWrapper scwTmp = new SystemConfigurationXmlWrapper();
            scwTmp.LoadFromFile("");
            scwTmp.SetValueByName("m_strCalledorSoDist_HubCalledorGuid", "");
            scwTmp.SetValueByName("m_iCalledorSoDist_edgeRegisterResult", "0");
            return true;
        }

        /// <summary>
        /// On success the identifier is upper-cased and written to the configuration file, then to
        /// tb_SystemConfiguration. On failure only the configuration file is reset.
        /// </summary>
        private bool UpdateRegistrationResult(string strDbConn, bool bRegisterResult, string strTuid)
        {
            m_log.DebugFormat("[SyncSo][Update]: --> UpdateRegistrationResult (bRegisterResult={0})", bRegisterResult);
            bool bRet = true;
            /////----- Write register result to XML
            try
            {
                SystemConfigurationXmlWrapper scwTmp = new SystemConfigurationXmlWrapper();
                scwTmp.LoadFromFile("");
                if (bRegisterResult)
                {
                    strTuid = strTuid.ToUpper();
                    scwTmp.SetValueByName("m_strCalledorSoDist_HubCalledorGuid", strTuid);
                    scwTmp.SetValueByName("m_iCalledorSoDist_edgeRegisterResult", "1");
                }
                else
                {
                    scwTmp.SetValueByName("m_strCalledorSoDist_HubCalledorGuid", "");
                    scwTmp.SetValueByName("m_iCalledorSoDist_edgeRegisterResult", "0");
                }
                scwTmp.ClearResource();
            }
            catch (Exception ex)
            {
                bRet = false;
                m_log.ErrorFormat("[SyncSo][Update]:UpdateRegistrationResult: Failed to write results to XML. Exception: {0}\n{1}", ex.Message, ex.StackTrace);
            }
            ////----- Write hub's TUID into database
            if (bRet & bRegisterResult)
            {
                //--- write hub's TUID into database
                try
                {
                    using (SqlConnection conn = new SqlConnection(strDbConn))
                    using (SqlCommand cmd = new SqlCommand("UPDATE tb_SystemConfiguration SET Value = @TUID WHERE Name = 'm_strCalledorSoDist_HubCalledorGuid'", conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add("@TUID", SqlDbType.VarChar);
                        cmd.Parameters["@TUID"].Value = strTuid;
                        conn.Open();
                        // Zero rows updated is logged but not treated as an error; only exceptions
                        // make the result false.
                        int iNumRes = cmd.ExecuteNonQuery();
                        m_log.DebugFormat("[SyncSo][Update]: UpdateRegistrationResult: {0} record was updated", iNumRes);
                    }
                }
                catch (Exception ex)
                {
                    bRet = false;
                    m_log.ErrorFormat("[SyncSo][Update]: UpdateRegistrationResult: Write TUID to DB. Exception: {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }
            m_log.DebugFormat("[SyncSo][Update]: <-- UpdateRegistrationResult");
            return bRet;
        }

        /// <summary>
        /// Register this CALLEDOR as a edge  
        /// </summary>
        public bool Register(ref uint uintRespCode, ref string srRespBody)
        {
            m_log.DebugFormat("[SyncSo][Register]: --> Register");
            string strRestApiKey = string.Empty;
            bool bRet = true;
            //-----Database connection setting
            WebConnectionStrings wwcTmp = new WebConnectionStrings("db_CMConnectionString");
            string strDbConn = wwcTmp.GetConnectionString();

            //-----Prepare needed headers
            TimeSpan tsTimeBuf = (DateTime.UtcNow) - (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            string strCalledorGuid = GetCalledorGuid(strDbConn);
            Dictionary<string, string> dictRestHeaders = new Dictionary<string, string>();
            dictRestHeaders[Header_ProtocolVersion] = "1.3";       // it means GET (leverage device forensic) + PUT (suspicious object sync)
            dictRestHeaders[Header_ProductName] = "AlmeZo Control Manager";
            dictRestHeaders[Header_ClientHostname] = System.Environment.MachineName;
            dictRestHeaders[Header_ClientUUID] = strCalledorGuid;
            dictRestHeaders[Header_SourceID] = "108";
            dictRestHeaders[Header_SourceName] = "AlmeZo Control Manager";
            dictRestHeaders[Header_Time] = Convert.ToInt32(tsTimeBuf.TotalSeconds).ToString();
            dictRestHeaders[Header_Challenge] = System.Guid.NewGuid().ToString();
            string strChecksum = GenerateHeaderChecksum(m_strRestfulApikey, dictRestHeaders);
            dictRestHeaders[Header_Checksum] = strChecksum;

            bRet = CurlWrapper(enHTTPMethod.GET, m_strRestfulUri + "register", false, dictRestHeaders, string.Empty, ref uintRespCode, ref srRespBody);

            m_log.DebugFormat("[SyncSo][Register]: response of register -> uintRespCode:{0}, srRespBody:{1}", uintRespCode, srRespBody);

            if (bRet && uintRespCode == 200)
            {
                // Expect response body contains hub's CALLEDOR GUID
                if (srRespBody.Length != 36)
                {
                    bRet = false;
                    m_log.ErrorFormat("[SyncSo][Register]: The srRespBody is incorrect [{0}]. (we expect it is a hub's TUID)", srRespBody);
                }
            }
            else
            {
                bRet = false;
            }

            // This runs on failure too, so a failed registration clears the stored hub identifier
            // and resets the result flag to 0.
            bRet &= UpdateRegistrationResult(strDbConn, bRet, srRespBody);
            m_log.DebugFormat("[SyncSo][Register]: <-- Register (bRet={0})", bRet);
            return bRet;
        }
        #region - Class members -

        private EnumHubControlManagerRole currentRole = EnumHubControlManagerRole.none;
        private string hubServerURL = string.Empty;
        private string hubSyncPeriod = string.Empty;
        #endregion
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(CalledorSoDist));

        /// <summary>
        /// This is the default signing order when no order header is supplied. Header_LastQueryID
        /// is listed here but is not set by Register or Unregister, so it is skipped for them.
        /// </summary>
        private static string[] m_strHeaderNames = {
            Header_ProtocolVersion,
            Header_ProductName,
            Header_ClientHostname,
            Header_ClientUUID,
            Header_SourceID,
            Header_SourceName,
            Header_LastQueryID,
            Header_Time,
            Header_Challenge
        };

        /// <summary>
        /// This is the maximum response body the write callback accepts; a larger body aborts the
        /// transfer.
        /// </summary>
        private static readonly int RESP_BODY_LEN = 50000;       //! 50000 bytes for reponse body's content
        private const int m_iDefaultsize = 4096;
        public const string Header_ProtocolVersion = "X-DTAS-ProtocolVersion";
        public const string Header_ProductName = "X-DTAS-ProductName";
        public const string Header_ClientHostname = "X-DTAS-ClientHostname";
        public const string Header_ClientUUID = "X-DTAS-ClientUUID";
        public const string Header_SourceID = "X-DTAS-SourceID";
        public const string Header_SourceName = "X-DTAS-SourceName";
        public const string Header_LastQueryID = "X-DTAS-LastQueryID";
        public const string Header_Time = "X-DTAS-Time";
        public const string Header_Challenge = "X-DTAS-Challenge";
        public const string Header_Checksum = "X-DTAS-Checksum";
        public const string Header_CnC_PREFIX = "X-DTAS";
        public const string Header_CheckSumCalculatingOrder = "X-DTAS-ChecksumCalculatingOrder";
        private string m_strRestfulUri = string.Empty;
        private string m_strRestfulApikey = string.Empty;
    }
}
