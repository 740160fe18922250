/*
 * Carries out MDR commands that register with, unregister from, enable or disable a remote
 * service, each returning an int status. Each command first calls MDRAPI for the remote side, then
 * writes the result to the database, then tells a local TIC agent over IPC to reload its settings.
 * When a later step fails, Register and Enable call MDRAPI again to restore the remote state.
 * Settings such as the proxy, the certificate-bypass flag and the connect timeout are re-read from
 * the system configuration XML on every call. SetConnectionPool must run before Register,
 * Unregister or GetCMSettings, while SaveEnabled uses the pool from ConnectionPoolSingleton.
 */
namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;
    using AlmeZo.CALLEDOR.MDRProcessor.NET.Luwak.DataModels;
    using AlmeZo.CALLEDOR.MDRProcessor.NET.Luwak;
    using AlmeZo.CALLEDOR.MDRProcessor.NET.ScheduleJobs;
    using AlmeZo.CALLEDOR.Utilities.DB;
    using AlmeZo.CALLEDOR.Utilities.IPC;
    using AlmeZo.CALLEDOR.Utilities.Luwak;
    using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
    using TMCMGlobal = AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
    using AlmeZo.TMCM.Utilities.WebUtilities;
    using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

    /// <summary>
    /// All members are static, so m_dbConnPool is shared by every caller and every thread using
    /// this class.
    /// </summary>
    internal class MDRCmdHandler
    {
        /// <summary>
        /// Database connection pool
        /// </summary>
        private static TmConnectionPool m_dbConnPool;
        /// <summary>
        /// Each value's name is sent as the status string in the IPC message built by
        /// NotifyTICAgentReloadConfig, so renaming a member changes what the agent receives.
        /// </summary>
        private enum TICAgentNotifyType
        {
            Register,
            UnRegister,
            Enable,
            Disable
        }
        /// <summary>
        /// This replaces the shared pool for all later calls; until it runs, m_dbConnPool is null
        /// when it is passed to MDRSettings and MDRDBUtility.
        /// </summary>
        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            m_dbConnPool = connPool;
        }

        /// <summary>
        /// Only the exact string "1" turns the bypass on. Any other value, including a missing one,
        /// leaves it off, and so does an exception while loading the configuration. Register passes
        /// the result to RegisterToLuwak_Curl.
        /// </summary>
        private static void getBypassRemoteCertValidation(ref bool bByPass)
        {
            try
            {
                var CMSysConf = new SystemConfigurationXmlWrapper();
                CMSysConf.LoadFromFile("");

                bByPass = CMSysConf.GetValueByParameterName("m_MDR_bBypassRemoteCertValidation") == "1" ? true : false;
                CMSysConf.ClearResource();
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("[Exception]: {0}", ex.ToString());
                bByPass = false;
            }
        }
        /// <summary>
        /// Used only for the proxy password, which the configuration stores encrypted.
        /// </summary>
        private static string decryptString(string str)
        {
            return new AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt().NewDecryptStr(str);
        }
        /// <summary>
        /// The result is the connect timeout passed to RegisterToLuwak_Curl, with 60 when nothing
        /// usable is configured.
        /// </summary>
        private static int getConnectTICTimeout()
        {
            int connectTimeout = 60;
            try
            {
                var CMSysConf = new SystemConfigurationXmlWrapper();
                CMSysConf.LoadFromFile("");

                // TryParse writes 0 to connectTimeout when parsing fails, so the reset to 60 below
                // is needed; without it, an empty or non-numeric value would give a timeout of 0.
                if (!int.TryParse(CMSysConf.GetValueByParameterName("m_MDR_ConnectTICTimeout"),
                                   out connectTimeout))
                {
                    //give default value
                    connectTimeout = 60;
                }

                CMSysConf.ClearResource();
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("[getConnectTICTimeout] Exception:{0}", ex.ToString());
            }
            return connectTimeout;
        }
        /// <summary>
        /// The ref arguments come in holding the caller's defaults, and the values are overwritten
        /// one by one in the order below. If an exception occurs partway, for example a non-numeric
        /// port making Convert.ToInt32 throw, the fields already read keep their new values. The
        /// port and every later field then keep the caller's defaults, which in Register are port
        /// 80 and empty credentials.
        /// </summary>
        private static void getProxySettings(ref bool bProxyEnabled, ref string strProxyProtocol,
                                                    ref string strProxyServer, ref int nProxyPort,
                                                    ref string strProxyUserName, ref string strProxyPassword)
        {
            try
            {
                var CMSysConf = new SystemConfigurationXmlWrapper();
                CMSysConf.LoadFromFile("");

                bProxyEnabled = CMSysConf.GetValueByParameterName("m_uiUseProxyToUpdate") == "1" ? true : false;
                strProxyProtocol = CMSysConf.GetValueByParameterName("m_uiProxyProtocol");
                strProxyServer = CMSysConf.GetValueByParameterName("m_strProxyServer");
                nProxyPort = Convert.ToInt32(CMSysConf.GetValueByParameterName("m_strProxyPort"));
                strProxyUserName = CMSysConf.GetValueByParameterName("m_strProxyUserName");

                string encryptedPassword = CMSysConf.GetValueByParameterName("m_strProxyPassword");
                // An empty or missing password is not decrypted, so the caller's value, which is
                // empty in Register, is kept.
                if (!string.IsNullOrEmpty(encryptedPassword))
                {
                    strProxyPassword = decryptString(encryptedPassword);
                }
                CMSysConf.ClearResource();
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("[getProxySettings] Exception:{0}", ex.ToString());
            }
        }
        /// <summary>
        /// The host name and IP list come from the machine, the product name is fixed, and the
        /// version comes from the database through m_dbConnPool. After an exception, the fields set
        /// before it keep their new values and the rest stay as passed in.
        /// </summary>
        public static void GetCMSettings(ref string strHostname, ref System.Collections.Generic.List<string> strIPAddressList,
                                       ref string strProductName, ref string strProductVersion)
        {
            try
            {
                strProductName = "Control Manager";
                strHostname = CALLEDORMachineInfo.HostName;
                strIPAddressList = CALLEDORMachineInfo.IPAddressList;

                var mdrDBUtility = new AlmeZo.CALLEDOR.Utilities.Luwak.MDRDBUtility(m_dbConnPool);
                mdrDBUtility.GetProductVersion(ref strProductVersion);

            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("[getCMSettings] Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Registration runs only while the stored status is Register_Unliked. The steps are: parse
        /// the JSON parameter, build a CSR, send the registration through curl, save the returned
        /// certificate, then store the settings. A database failure undoes the remote registration.
        /// A failed agent notification is only logged.
        /// </summary>
        public static int Register(string strParameter, ref string strResponse)
        {
            Logger.Instance.DebugFormat("RegisterService() >>>");
            /* check if already been registered */
            MDRSettings settings = new MDRSettings(m_dbConnPool);
            if (settings.RegisterStatus!= eRegisterStatus.Register_Unliked)
            {
                Logger.Instance.ErrorFormat("Have already registered to Luwak");
                return (int)LuwakMessageType.HAVE_ALREADY_REGISTERED;
            }

            // strResponse is cleared here and not set again anywhere in this method.
            strResponse = string.Empty;
            int result = (int)TMCMGlobal.GeneralError.Success;
            try
            {
                RegisterRequestParam reqParam = new RegisterRequestParam();
                try
                {
                    // A parse failure makes the method return Unexpected_Error before any
                    // certificate, network or database work starts.
                    reqParam = JsonConvert.DeserializeObject<RegisterRequestParam>(strParameter);
                }
                catch (Exception jsonEx)
                {
                    Logger.Instance.ErrorFormat("Deserialize Request Exception: {0}", jsonEx.ToString());
                    result = (int)TMCMGlobal.GeneralError.Unexpected_Error;
                }

                if (result != (int)TMCMGlobal.GeneralError.Success)
                {
                    return result;
                }

                string strServerAddress = reqParam.ServerAddr;
                string strServiceToken = reqParam.ServiceToken;

                Logger.Instance.DebugFormat("serverAddress:{0}", strServerAddress);

                string strProductName = string.Empty;
                string strHostname = string.Empty;
                string strProductVersion = string.Empty;
                List<string> strIpList = null;
                GetCMSettings(ref strHostname, ref strIpList, ref strProductName, ref strProductVersion);

                /* CreateCSR cert and private key */
                IDictionary<string, string> retDict = CertificateUtility.GenerateCSR(strHostname);
                // A dictionary holding a single entry is taken as failure, and its "result" value
                // is returned as the status. Otherwise the "csr" and "privateKey" entries are
                // read.
                if (retDict.Count == 1)
                {
                    return Convert.ToInt32(retDict["result"].ToString());
                }

                string strCsrCert = retDict["csr"].ToString();
                string strResultCert = string.Empty;
                string strPrivateKey = retDict["privateKey"].ToString();

                LuwakRegisterRequestParam registerRequest = new LuwakRegisterRequestParam();
                registerRequest.csr = strCsrCert;
                registerRequest.token = strServiceToken;
                registerRequest.product_name = strProductName;
                registerRequest.product_version = strProductVersion;
                registerRequest.hostname = strHostname;
                // The IPs are copied into a new list, so a null list from GetCMSettings is sent as
                // an empty list.
                registerRequest.ip = new List<string>();

                if (strIpList != null)
                {
                    foreach (string ip in strIpList)
                    {
                        registerRequest.ip.Add(ip);
                    }
                }

                registerRequest.capability = new List<string>();
                // Every MDRTaskType member is announced as a capability by name, in the enum's
                // declaration order.
                foreach (MDRTaskType type in Enum.GetValues(typeof(MDRTaskType)))
                {
                    registerRequest.capability.Add(type.ToString());
                }

                /* Proxy Settings */
                bool bProxyEnabled = false;
                // These defaults survive if getProxySettings fails before reaching the matching
                // field.
                int nProxyPort = 80;
                string strProxyProtocol = "http";
                string strProxyServer = string.Empty;
                string strProxyUserName = string.Empty;
                string strProxyPassword = string.Empty;

                getProxySettings(ref bProxyEnabled, ref strProxyProtocol, ref strProxyServer, ref nProxyPort, ref strProxyUserName, ref strProxyPassword);

                // proxy stays null unless m_uiUseProxyToUpdate is "1".
                MDRAPI.ProxySettings proxy = null;

                if (bProxyEnabled)
                {
                    proxy = new MDRAPI.ProxySettings();
                    proxy.server = strProxyServer;
                    proxy.port = nProxyPort;
                    proxy.account = strProxyUserName;
                    proxy.password = strProxyPassword;
                    proxy.type = strProxyProtocol;

                    Logger.Instance.DebugFormat("Proxy Enabled, Protocol:{0}, Server:{1}, Port:{2}", strProxyProtocol, strProxyServer, nProxyPort);
                }

                string register_cert = string.Empty;

                /* MDRAPI - RegisterToLuwak_Curl */
                string senderGUID = settings.SenderGUID;
                Logger.Instance.DebugFormat("SenderGUID:{0}", senderGUID);

                bool bByPass = false;
                getBypassRemoteCertValidation(ref bByPass);
                int nResult = (int)TMCMGlobal.GeneralError.Success;
                int nConnectTimeout = getConnectTICTimeout();
                int underlyingErrCode = 0;

                // register_cert is later saved with the private key, and strResultCert is not read
                // again in this method. nResult and underlyingErrCode are checked together below.
                nResult = MDRAPI.RegisterToLuwak_Curl(strServerAddress, senderGUID, registerRequest, proxy, bByPass, nConnectTimeout, out register_cert, out strResultCert, ref underlyingErrCode);

                // When nResult is 0, the curl code decides the outcome. For example,
                // underlyingErrCode equal to CURLE_COULD_NOT_RESOLVE_HOST returns
                // CAN_NOT_RESOLVE_HOST_NAME, and only CURLE_OK goes on to saving.
                if (nResult == 0)
                {
                    if (underlyingErrCode == (int)MDRCurlClient.MdrErrorCodes.CURL_SSL_CANT_GET_PROXY)
                    {
                        return (int)LuwakMessageType.CAN_NOT_FIND_SERVER;
                    }
                    else if (underlyingErrCode == (int)MDRCurlClient.MdrErrorCodes.CURL_COULDNT_RESOLVE_PROXY)
                    {
                        return (int)LuwakMessageType.INVALID_PROXY;
                    }
                    else if (underlyingErrCode == (int)MDRCurlClient.MdrErrorCodes.CURLE_COULD_NOT_RESOLVE_HOST)
                    {
                        return (int)LuwakMessageType.CAN_NOT_RESOLVE_HOST_NAME;
                    }
                    else if (underlyingErrCode != (int)MDRCurlClient.MdrErrorCodes.CURLE_OK)
                    {
                        return (int)LuwakMessageType.OTHERS_ERR;
                    }

                }
                else
                {
                    // Any nonzero nResult other than the two timeout codes returns General_Error.
                    if (nResult == (int)TMCM_CURLcode.CURLE_CONNECTION_TIMEOUT)
                    {
                        return (int)LuwakMessageType.CONNECTION_TIMEOUT;
                    }
                    else if (nResult == (int)TMCM_CURLcode.CURLE_OPERATION_TIMEDOUT)
                    {
                        return (int)LuwakMessageType.OPERATION_TIMEOUT;
                    }
                    return (int)TMCMGlobal.GeneralError.General_Error;
                }

                // The certificate is written only after the remote registration has succeeded.
                CertificateUtility.SaveCertificate(register_cert, strPrivateKey);
                /* Write to Database */
                var mdrDBUtility = new AlmeZo.CALLEDOR.Utilities.Luwak.MDRDBUtility(m_dbConnPool);
                var registerSettings = new RegisterSettings();
                registerSettings.AutoApprove = reqParam.AutoApprove;
                registerSettings.ServerAddr = reqParam.ServerAddr;
                registerSettings.ServiceToken = reqParam.ServiceToken;
                registerSettings.Recipients = new RegisterSettings.recipients();
                // If the request has no Recipients object the recipient lists are left unset.
                if (reqParam.Recipients != null)
                {
                    registerSettings.Recipients.SelectedContactGroupList = reqParam.Recipients.SelectedContactGroupList;
                    registerSettings.Recipients.SelectedUserAccountList = reqParam.Recipients.SelectedUserAccountList;
                }

                // If the settings cannot be stored, the remote registration is undone with
                // MDRAPI.Unregister so the remote side does not stay registered without local
                // settings. A failed undo is only logged, and Database_Operate_Error is returned
                // either way.
                nResult = mdrDBUtility.AddSettings(registerSettings);

                if ((int)TMCMGlobal.GeneralError.Success != nResult)
                {
                    Logger.Instance.Error("[Register] Cannot insert MDR settings into database");
                    /* UnRegister */
                    Logger.Instance.Error("[Register] To unregister from TIC");

                    if (0 != MDRAPI.Unregister())
                    {
                        Logger.Instance.Error("[Register] Unregister from TIC Failed");
                    }

                    return (int)TMCMGlobal.GeneralError.Database_Operate_Error;
                }


                /* Notify TIC agent to reload MDR setting from database */
                if (!NotifyTICAgentReloadConfig(TICAgentNotifyType.Register))
                {
                    // The registration still counts as successful when the agent cannot be
                    // notified.
                    Logger.Instance.Error("[Register] Cannot notify TIC agent to reload MDR settings from database.");
                }

                // An exception from this sync lands in the catch below and returns
                // Unexpected_Error, even though the settings are already stored at that point.
                MDRStatus.FirstSyncMDRStatus();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported to the caller as Unexpected_Error.
                Logger.Instance.ErrorFormat("Exception:{0}", ex.ToString());
                result = (int)TMCMGlobal.GeneralError.Unexpected_Error;
            }

            Logger.Instance.DebugFormat("status: {0}, response:{1}", result, strResponse);
            Logger.Instance.DebugFormat("RegisterService() <<<");
            return result;
        }

        /// <summary>
        /// Runs only while the stored status is Register_Liked. The remote unregistration comes
        /// first, and a failure there stops the method before any local state is touched. After
        /// that, the database rows, the certificate and the agent notification are handled in that
        /// order.
        /// </summary>
        public static int Unregister(string strParameter, ref string strResponse)
        {
            Logger.Instance.DebugFormat("Unregister() >>>");
            /* check if already been registered */
            MDRSettings settings = new MDRSettings(m_dbConnPool);
            if (settings.RegisterStatus != eRegisterStatus.Register_Liked)
            {
                Logger.Instance.ErrorFormat("[UnRegister] Have NOT registered to Luwak yet");
                return (int)LuwakMessageType.HAVE_ALREADY_REGISTERED;
            }

            strResponse = string.Empty;
            int result = (int)TMCMGlobal.GeneralError.Success;
            try
            {
                /* unregister from TIC first */
                int nResult = MDRAPI.Unregister();

                if (nResult != (int)TMCMGlobal.GeneralError.Success)
                {
                    // Positive codes return before the timeout checks, so those checks can only
                    // match negative codes.
                    if (nResult > 0)
                    {
                        return (int)LuwakMessageType.OTHERS_ERR;
                    }

                    if (nResult == (int)TMCM_CURLcode.CURLE_CONNECTION_TIMEOUT)
                    {
                        return (int)LuwakMessageType.CONNECTION_TIMEOUT;
                    }
                    else if (nResult == (int)TMCM_CURLcode.CURLE_OPERATION_TIMEDOUT)
                    {
                        return (int)LuwakMessageType.OPERATION_TIMEOUT;
                    }

                    return (int)TMCMGlobal.GeneralError.General_Error;
                }

                /* Delete from database */
                var mdrDBUtility = new AlmeZo.CALLEDOR.Utilities.Luwak.MDRDBUtility(m_dbConnPool);
                // A failed delete is only logged; the certificate is still deleted, the agent is
                // still notified, and the status stays Success.
                nResult = mdrDBUtility.DeleteSettings();

                if (nResult != (int)TMCMGlobal.GeneralError.Success)
                {
                    Logger.Instance.ErrorFormat("[Unregister] Delete MDR settings from database Failed.");
                }

                /* Delete certificate */
                CertificateUtility.DeleteCert();

                /* Notify TIC agent to reload MDR setting from database */
                if (!NotifyTICAgentReloadConfig(TICAgentNotifyType.UnRegister))
                {
                    Logger.Instance.Error("[UnRegister] Cannot notify TIC agent to reload MDR settings from database.");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("[UnRegister] Exception:{0}", ex.ToString());
            }

            Logger.Instance.DebugFormat("[UnRegister] status: {0}, response:{1}", result, strResponse);
            Logger.Instance.DebugFormat("Unregister() <<<");
            return result;
        }

        /// <summary>
        /// Only the exact, case-sensitive string "true" enables. Any other value, including null or
        /// "True", disables. The order is remote call, then database save, then agent notification,
        /// and each later failure rolls back the steps before it.
        /// </summary>
        public static int Enable(string strParameter, ref string strResponse)
        {
            int ret = (int)TMCMGlobal.GeneralError.Success;
            // eType becomes Enable only after a successful enable. A failed remote call returns
            // before eType is used.
            TICAgentNotifyType eType = TICAgentNotifyType.Disable;
            if("true" == strParameter)
            {
                ret = MDRAPI.Enable();
                if (ret == (int)TMCMGlobal.GeneralError.Success)
                {
                    eType = TICAgentNotifyType.Enable;
                }
            }
            else
            {
                ret = MDRAPI.Disable();
                if (ret == (int)TMCMGlobal.GeneralError.Success)
                {
                    eType = TICAgentNotifyType.Disable;
                }
            }

            // The error mapping matches Unregister: positive codes give OTHERS_ERR, the two
            // timeout codes give their own messages, and anything else gives General_Error.
            if (ret != (int)TMCMGlobal.GeneralError.Success)
            {
                if(ret > 0)
                {
                    return (int)LuwakMessageType.OTHERS_ERR;
                }

                if (ret == (int)TMCM_CURLcode.CURLE_CONNECTION_TIMEOUT)
                {
                    return (int)LuwakMessageType.CONNECTION_TIMEOUT;
                }
                else if (ret == (int)TMCM_CURLcode.CURLE_OPERATION_TIMEDOUT)
                {
                    return (int)LuwakMessageType.OPERATION_TIMEOUT;
                }
                return (int)TMCMGlobal.GeneralError.General_Error;
            }

            /* Save Enable to database */
            GeneralError aa = SaveEnabled(("true" == strParameter));
            if (GeneralError.Success != aa)
            {
                Logger.Instance.DebugFormat("Enable: Fail to save enable status into database. Error code={0}", aa.ToString());

                // This restores the opposite remote state. Its return value is not checked, so the
                // method returns the database error whether or not the rollback succeeded.
                if (("true" == strParameter))
                {
                    /* restore previous state*/
                    MDRAPI.Disable();
                }
                else
                {
                    MDRAPI.Enable();
                }

                return (int)aa;
            }

            /* Notify TIC agent to reload MDR setting from database */
            if (!NotifyTICAgentReloadConfig(eType))
            {
                Logger.Instance.DebugFormat("Enable: Fail to notify TIC agent to reload enable status from database.");

                if (("true" == strParameter))
                {
                    /* restore previous state*/
                    MDRAPI.Disable();
                }
                else
                {
                    MDRAPI.Enable();
                }

                // Both the remote state and the stored flag are rolled back. For example, a failed
                // notify after "true" calls MDRAPI.Disable and stores Enabled=false.
                SaveEnabled(!("true" == strParameter));// save to previous state

                return (int)TMCMGlobal.GeneralError.General_Error;
            }

            return (int)TMCMGlobal.GeneralError.Success;
        }

        /// <summary>
        /// Sets the Enabled bit on every row of tb_MDRSettings, because the update has no WHERE
        /// clause. The command timeout is 30 seconds. Any exception, including one from creating
        /// the singleton pool, returns Database_Operate_Error.
        /// </summary>
        private static GeneralError SaveEnabled(bool enabled)
        {
            Logger.Instance.DebugFormat("SaveEnabled: >>>> Enter SaveEnabled()");

            GeneralError ret = GeneralError.Success;
            try
            {
                // The using block disposes the IAutoConn when the update finishes or throws.
                using (IAutoConn autoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
                {
                    /* Start to insert data into tb_MDRSettings */
                    using (var cmd = new System.Data.SqlClient.SqlCommand(
                        @"Update tb_MDRSettings SET Enabled=@Enabled", autoConn.SqlConn))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.CommandTimeout = 30;
                        cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Enabled", System.Data.SqlDbType.Bit)).Value = enabled;
                       
                        /* Execute the command. */
                        cmd.ExecuteNonQuery();
                        ret = GeneralError.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                ret = GeneralError.Database_Operate_Error;
                Logger.Instance.ErrorFormat("SaveEnabled: MDR SaveEnabled: Exception: {0}\n{1}", ex.ToString(), ex.StackTrace);
            }

            Logger.Instance.DebugFormat("SaveEnabled: <<<< Leave SaveEnabled()");
            return ret;
        }

        /// <summary>
        /// Reads the agent port from the first line of TicAgent4MDRPort.txt in the HomeDirectory
        /// registry value, using the given path when that value is absent. A missing file or a
        /// non-numeric line throws, which gives 21005. An empty file does not throw: ReadLine
        /// returns null and Convert.ToInt32(null) gives 0.
        /// </summary>
        private static int getTICAgentPort()
        {
            int port = 21005; // default port number

            string portFilePath = Path.Combine((string)CALLEDORRegistry.GetValue(@"\", @"HomeDirectory", @"C:\Program Files (x86)\AlmeZo\Control Manager"), "TicAgent4MDRPort.txt");
            try
            {
                using (StreamReader sr = new StreamReader(portFilePath))
                {
                    port = Convert.ToInt32(sr.ReadLine());
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.ErrorFormat("[Exception]:{0}", ex.ToString());
                port = 21005;
            }

            return port;
        }

        /// <summary>
        /// Returns false only when building, sending or reading the message throws. retCode is
        /// logged but not checked, so a nonzero status from the agent still returns true.
        /// </summary>
        private static bool NotifyTICAgentReloadConfig(TICAgentNotifyType eType)
        {
            Logger.Instance.DebugFormat("NotifyTICAgentReloadConfig: NotifyTICAgentReloadConfig() >>>");
            Logger.Instance.DebugFormat("NotifyTICAgentReloadConfig: Notify type = {0}", eType.ToString());

            bool retFlag = true;
            int retCode = 0;
            string retResult = string.Empty;
            try
            {
                using(StreamBuffer sb = new StreamBuffer())
                {
                    // Salt
                    sb.AddSalt(Helper.Secret);

                    // Function Code
                    sb.AddUInt16((ushort)IPCHandler.OPCodes.IPC_REPORT_MDR_STATUS);

                    // IPC Key
                    string strIPCKey = AlmeZo.CALLEDOR.Utilities.CommonRegistry.GetCalledorInternalIPCKey();
                    // The fields are written in a fixed order: salt, op code, IPC key, command
                    // string, then notify type. The receiver must read them in that same order.
                    sb.AddUnicodeStr(strIPCKey);

                    // Command Type
                    sb.AddUnicodeStr("check_service_status");

                    // MDR Status
                    sb.AddUnicodeStr(eType.ToString());

                    int port = getTICAgentPort();
                    // The agent is always contacted on the local loopback address; only the port
                    // is configurable.
                    IPCClient client = new IPCClient("127.0.0.1", port); // use the default IP address and port
                    IPCBufferReader br = new IPCBufferReader(client.Send(sb));
                    // The reply is read in order: an Int32 status first, then a Unicode string.
                    retCode = br.PopInt32();
                    retResult = br.PopUnicodeStr();
                }
                Logger.Instance.DebugFormat("NotifyTICAgentReloadConfig: IPC status={0}, response={1}", retCode, retResult);
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("NotifyTICAgentReloadConfig: Exception={0}", ex.ToString());
                retFlag = false;
            }
            Logger.Instance.DebugFormat("NotifyTICAgentReloadConfig: NotifyTICAgentReloadConfig() <<<");
            return retFlag;
        }
    }
}
