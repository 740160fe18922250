/*
 * Builds the single destination configuration from MDRSettings, which is created on the connection
 * pool at the first load and reloaded on later loads. The LuwakConfig object is made once and then
 * updated in place, always under the name MDRService, so the key LuwakManager uses stays the same
 * across reloads. Failures other than TicException are rethrown as TicExceptionServerConfigParser
 * carrying a localized message.
 */
using System;
using System.Net.Sockets;
using System.Xml.Serialization;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.Utilities.Luwak;

namespace TicAgent4MDR
{
    public class LuwakServerConfig
    {
        public static readonly int MAX_TIC_SERVER = 5;

        private MDRSettings m_MDRSettings;
        private string m_AgentGuid = string.Empty;
        private LuwakConfig m_Config;
        
        public LuwakConfig Config{ get{ return m_Config;}}
        public string AgentGuid { get{ return m_AgentGuid;}}
        /// <summary>
        /// m_MDRSettings is null until LoadLuwakServerConfig has run, so reading this property
        /// earlier throws NullReferenceException.
        /// </summary>
        public eMDRServiceStatus ServiceStatus
        {
            get
            {
                if (!m_MDRSettings.bEnabled)
                {
                    return eMDRServiceStatus.disable;
                }
                else
                {
                    return eMDRServiceStatus.enable;
                }
            }
        }
        /*
            Load server settings: create them on the first call, reload them afterwards.
        */
        public void LoadLuwakServerConfig()
        {
            try
            {
                if (m_MDRSettings == null)
                {
                    m_MDRSettings = new MDRSettings(ConnectionPoolSingleton.Instance().ConnPool);
                }
                else
                {
                    m_MDRSettings.ReloadConfig();
                }

                if (m_Config == null)
                {
                    m_Config = new LuwakConfig();
                }
                m_Config.name = "MDRService";
                m_Config.server_addr = m_MDRSettings.ServerAddress;
                m_AgentGuid = m_MDRSettings.SenderGUID;
            }
            catch (TicException)
            {
                // A TicException passes through unchanged, so its own message is kept.
                throw;
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred and a final period is added, so
                // "Connection refused" becomes "Connection refused." before it is placed into the
                // localized format string.
                string strMsg = ex.Message;
                if (ex.InnerException != null)
                {
                    strMsg = ex.InnerException.Message;
                }
                if (!strMsg.EndsWith("."))
                {
                    strMsg = string.Format("{0}.", strMsg);
                }
                string strFormat = string.Empty;
                // A SocketException gets its own template, so network failures read differently
                // from other configuration errors.
                if (ex is SocketException)
                {
                    strFormat = TicAgent4MDR.Languages.LanguageString.TicExceptionXMLSocketException;
                }
                else
                {
                    strFormat = TicAgent4MDR.Languages.LanguageString.TicExceptionXMLException;
                }
                strMsg = string.Format(strFormat, strMsg);
                throw new TicExceptionServerConfigParser(strMsg);                
            }
        }

        public void SaveLuwakServerConfig(string path){}
        
        public void AddOrUpdateLuwakServer(string name, bool enableHttps, string host_name, ushort host_port, bool enableProxy){}
        public void DeleteLuwakServer(LuwakConfig luwakConfig){}
        public void AddOrUpdateLuwakServer(LuwakConfig cfg){}

        public void SetProxy(ProxyType proxyType, string proxyIp, ushort proxyPort, string proxyAccount, string proxyPassword){}
        public void SetProxy(ProxyConfig proxyConfig)
        {
            // Unpacks the object into the field-by-field overload; a null argument throws
            // NullReferenceException here.
            SetProxy(proxyConfig.proxy_type, proxyConfig.proxy_server_ip, proxyConfig.proxy_server_port, proxyConfig.proxy_account, proxyConfig.proxy_password);
        }
    }
}
