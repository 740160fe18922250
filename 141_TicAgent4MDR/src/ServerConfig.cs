/*
 * Declares the XML-serializable shapes of the server configuration: a root element config_root
 * with an array of luwak_settings entries, the proxy settings and the agent GUID. Public fields
 * and properties map to elements by name. Field initializers supply the values that remain when an
 * element is absent.
 */
using System;
using System.Xml.Serialization;

namespace TicAgent4MDR
{
    [XmlRoot("config_root")]
    public class ConfigRoot
    {
        /// <summary>
        /// Each array element is written as &lt;luwak_settings&gt;; if the luwaks element is
        /// missing, the field stays null.
        /// </summary>
        [XmlArrayItem("luwak_settings")]
        public LuwakConfig[] luwaks;
        public ProxyConfig proxy_settings = new ProxyConfig();
        public string agent_guid = String.Empty;

        public ConfigRoot()
        {
        }
    }

    public class LuwakConfig
    {
        public string name = String.Empty;
        public string server_addr = String.Empty;

        /// <summary>
        /// Defaults of 15000 ms, which is 15 s, and 5 retries apply whenever the XML omits these
        /// elements.
        /// </summary>
        public int timeout_ms = 15000;
        public int retry_count = 5;

        public LuwakConfig()
        {
        }

    };

    public class ProxyConfig
    {
        public string proxy_server_ip
        { get { return m_proxy_server_ip; } set { m_proxy_server_ip = value; } }
        public ushort proxy_server_port
        { get {return m_proxy_server_port; } set { m_proxy_server_port = value; } }
        public string proxy_account
        { get { return m_proxy_account; } set { m_proxy_account = value; } }
        public string proxy_password
        { get { return m_proxy_password; } set { m_proxy_password = value; } }
        public ProxyType proxy_type
        { get { return m_proxy_type; } set { m_proxy_type = value; } }

        private const ushort DEFAULT_PORT = 0;
        private string m_proxy_server_ip = string.Empty;
        private ushort m_proxy_server_port;
        private string m_proxy_account = string.Empty;
        private string m_proxy_password = string.Empty;
        private ProxyType m_proxy_type = ProxyType.basic;

        /// <summary>
        /// Equality covers address, port, account and password but not proxy_type, so two configs
        /// that differ only in type compare equal. An object of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else
            {
                ProxyConfig proxy_config = (ProxyConfig)obj;
                if (this.proxy_server_ip == proxy_config.proxy_server_ip && this.proxy_server_port == proxy_config.proxy_server_port &&
                    this.proxy_account == proxy_config.proxy_account && this.proxy_password == proxy_config.proxy_password)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// XOR of the same four fields that Equals compares, so equal configs give equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode()
        {
            return proxy_server_ip.GetHashCode() ^ proxy_server_port.GetHashCode() ^
                    proxy_account.GetHashCode() ^ proxy_password.GetHashCode();
        }
    }
}
