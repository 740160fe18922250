/*
 * Tracks three timestamps for one registry key under HKEY_LOCAL_MACHINE: last log send, static
 * data receive and static data send. The Set methods only stamp the in-memory field with the
 * current local time, and nothing reaches the registry until SaveStatus writes all three. The Get
 * methods read the registry directly, not the fields. InitialStatus copies those registry values
 * into the fields, keeping the localized default for any value that cannot be read.
 */
using log4net;
using Microsoft.Win32;
using System;
using TicAgent4MDR.Languages;

namespace TicAgent4MDR
{
    class ServerStatusInstance
    {

        private static readonly ILog LOGGER = LogManager.GetLogger(typeof(ServerStatusInstance));
        private readonly string registryPath;
        private static readonly string REGISTRY_DEFAULT_VALUE = LanguageString.RegistryDefaultValue;

        private static readonly string KeyNameLogSendDateTime = "LogSendDateTime";
        private static readonly string KeyNameStaticDataReceiveDateTime = "StaticDataReceiveDateTime";
        private static readonly string KeyNameStaticDataSendDateTime = "StaticDataSendDateTime";

        private string logSendDateTime = REGISTRY_DEFAULT_VALUE;
        private string staticDataReceiveDateTime = REGISTRY_DEFAULT_VALUE;
        private string staticDataSendDateTime = REGISTRY_DEFAULT_VALUE;

        /// <summary>
        /// Creates the key if it is absent (or opens it) and closes it at once, so the later
        /// OpenSubKey calls can find it.
        /// </summary>
        public ServerStatusInstance(string regPath)
        {
            this.registryPath = regPath;
            using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(registryPath))
            {

            }
        }

        public void SetLogSendDateTime()
        {
            // Uses local time in the agent config's date format, with no time zone; only memory is
            // updated until SaveStatus runs.
            logSendDateTime = DateTime.Now.ToString(LuwakAgentConfigManager.DATE_FORMAT_NO_TIMEZONE);
        }

        public string GetLogSendDateTime()
        {
            string sendDateTime;
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                // A missing value returns the default, but a value stored as a non-string type
                // makes the cast throw. If the key itself is gone, OpenSubKey returns null and the
                // GetValue call throws.
                sendDateTime = (string)registryKey.GetValue(KeyNameLogSendDateTime, REGISTRY_DEFAULT_VALUE);
            }
            return sendDateTime;
        }

        public void SetStaticDataReceiveDateTime()
        {
            staticDataReceiveDateTime = DateTime.Now.ToString(LuwakAgentConfigManager.DATE_FORMAT_NO_TIMEZONE);
        }

        public string GetStaticDataReceiveDateTime()
        {
            string receiveDateTime;
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                receiveDateTime = (string)registryKey.GetValue(KeyNameStaticDataReceiveDateTime, REGISTRY_DEFAULT_VALUE);
            }
            return receiveDateTime;
        }

        public void SetStaticDataSendDateTime()
        {
            staticDataSendDateTime = DateTime.Now.ToString(LuwakAgentConfigManager.DATE_FORMAT_NO_TIMEZONE);
        }

        public string GetStaticDataSendDateTime()
        {
            string sendDateTime;
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                sendDateTime = (string)registryKey.GetValue(KeyNameStaticDataSendDateTime, REGISTRY_DEFAULT_VALUE);
            }
            return sendDateTime;
        }

        /// <summary>
        /// Writes all three fields as string values, overwriting existing ones, including any field
        /// still holding the default.
        /// </summary>
        public void SaveStatus()
        {
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                registryKey.SetValue(KeyNameLogSendDateTime, logSendDateTime, RegistryValueKind.String);
                registryKey.SetValue(KeyNameStaticDataReceiveDateTime, staticDataReceiveDateTime, RegistryValueKind.String);
                registryKey.SetValue(KeyNameStaticDataSendDateTime, staticDataSendDateTime, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Each value is loaded in its own try, so one failure leaves only that field at its
        /// current value; the warning logs the value that was kept.
        /// </summary>
        public void InitialStatus()
        {
            try
            {
                logSendDateTime = GetLogSendDateTime();
            }
            catch (Exception e)
            {
                LOGGER.WarnFormat("Can't get log send time from registry: {0}, it will use initial value: {1}", registryPath, logSendDateTime);
                LOGGER.DebugFormat("Message: {0}", e.Message);
            }

            try
            {
                staticDataReceiveDateTime = GetStaticDataReceiveDateTime();
            }
            catch (Exception e)
            {
                LOGGER.WarnFormat("Can't get static data receive time from registry: {0}, it will use initial value: {1}", registryPath, staticDataReceiveDateTime);
                LOGGER.DebugFormat("Message: {0}", e.Message);
            }

            try
            {
                staticDataSendDateTime = GetStaticDataSendDateTime();
            }
            catch (Exception e)
            {
                LOGGER.WarnFormat("Can't get static data time from registry: {0}, it will use initial value: {1}", registryPath, staticDataSendDateTime);
                LOGGER.DebugFormat("Message: {0}", e.Message);
            }
        }
    }
}
