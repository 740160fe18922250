/*
 * Reads and writes the single syslog forwarding server's settings, which are kept in one INI file
 * and exposed through ISyslogServerSetting. Both public operations first get a handler from
 * GetServerSettingINIFileHandler, which points the static IniWrapper.WorkingDir at the chosen
 * directory and yields null when the file is missing. GetAllSettings flattens every section into
 * one key-value map and builds at most one SyslogServerSettingEntity from it.
 * UpdateSettingByServerId maps each key to the section holding it and writes only the fields the
 * caller supplied. A working directory set through SetINTFileWorkingDiractory replaces the default
 * for every later call on the same instance.
 */
using LogForwarder.Config;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using LogForwarder.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared;
using System;
using System.Reflection;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    /// <summary>
    /// Keeps no setting values in fields: each call builds a fresh handler and goes back to the
    /// file, so the next GetAllSettings sees what an update wrote.
    /// </summary>
    public class INTServerSettingAccessor : ISyslogServerSetting
    {
        /// <summary>
        /// Attributes
        /// </summary>
        readonly private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(INTServerSettingAccessor));
        /// <summary>
        /// The file yields at most one server, so every entity GetAllSettings returns carries this
        /// same ID.
        /// </summary>
        readonly private string FixedServerID = "1";
        /// <summary>
        /// Empty means use IniWrapper.DefaultWorkingDir; a non-empty value set through
        /// SetINTFileWorkingDiractory replaces it for every later call on this instance.
        /// </summary>
        private string WorkingDirectoryPathForUT = string.Empty;


        #region ISyslogServerSetting
        /// <summary>
        /// To get working diractory of INT file.
        /// </summary>
        public string GetINTFileWorkingDiractory()
        {
            // Null and empty both fall back to the default, so passing string.Empty to the setter
            // restores it.
            if (string.IsNullOrEmpty(WorkingDirectoryPathForUT))
            {
                // DefaultWorkingDir reads the install path from the system configuration XML on
                // every access and appends the WebUI\WebApp\App_Data\LogForwarder folder to it.
                return LogForwarder.Config.IniWrapper.DefaultWorkingDir;
            }
            else
            {
                return WorkingDirectoryPathForUT;
            }
        }

        /// <summary>
        /// UT helper function
        /// </summary>
        /// <param name="newPath"></param>
        public void SetINTFileWorkingDiractory(string newPath)
        {
            // The path is stored unchecked; a wrong directory shows up only later, when
            // GetServerSettingINIFileHandler logs that the file does not exist.
            WorkingDirectoryPathForUT = newPath;
        }

        /// <summary>
        /// To get the handler of server setting INT file.
        /// </summary>
        private LogForwarder.Config.ConfigINI GetServerSettingINIFileHandler()
        {
            // WorkingDir is static and shared by every IniWrapper in the process. IniWrapper's
            // constructor joins it into the file path when the object is built, so it has to be
            // set before the handler below is created. It also stays changed for any other code
            // that reads it afterwards.
            LogForwarder.Config.IniWrapper.WorkingDir = GetINTFileWorkingDiractory();
            var serverSettingINTHandler = new LogForwarder.Config.ConfigINI();

            // Null stops both callers before any read or write: GetAllSettings turns it into an
            // empty list and UpdateSettingByServerId into false.
            if (!serverSettingINTHandler.IsFileExist())
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to access syslog server setting because file {2} does not exist.", this.GetType().Name, MethodBase.GetCurrentMethod().Name, serverSettingINTHandler.ConfigFilePath);
                return null;
            }

            return serverSettingINTHandler;
        }

        /// <summary>
        /// Only the exact string "1" is true; "0", "true", " 1", the empty string and null all give
        /// false, matching the "1"/"0" text that UpdateSettingByServerId writes for booleans.
        /// </summary>
        private bool ConvertToBoolean(string value)
        {
            if (value == null) return false;
            if (value.Equals("1"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// To get all server settings
        /// </summary>
        public List<SyslogServerSettingEntity> GetAllSettings()
        {
            var serverSettingINTHandler = GetServerSettingINIFileHandler();
            if (serverSettingINTHandler == null)
            {
                return new List<SyslogServerSettingEntity>(0);
            }

            var resultList = new List<SyslogServerSettingEntity>();

            SyslogServerSettingEntity serverSetting = new SyslogServerSettingEntity();
            try
            {
                Dictionary<string, string> serverSettingMap = new Dictionary<string, string>();
                // GetAllKeyValue merges every section into this one map keyed by the bare key
                // name, so a key found in two sections keeps the later section's value. The
                // lookups below are case-sensitive because the dictionary uses the default
                // comparer.
                serverSettingINTHandler.GetAllKeyValue(ref serverSettingMap);
                serverSetting.ServerID = FixedServerID;
                // Each indexer lookup throws KeyNotFoundException when its key is missing; the
                // catch below then returns the list still empty, because the entity is added only
                // at the very end.
                serverSetting.Enable = ConvertToBoolean(serverSettingMap["Enable"]);
                serverSetting.Address = serverSettingMap["ip"];
                int targetPort;
                // A present but unparsable port such as "abc" leaves Port at the entity's default
                // instead of failing the whole read.
                if (int.TryParse(serverSettingMap["port"], out targetPort))
                {
                    serverSetting.Port = targetPort;
                }

                // A stored value may carry a trailing comment, so "1;Other services" is cut to
                // "1". Enum.Parse reads that as the number 1, also accepts a member name, and
                // throws into the catch for anything else.
                var connectProtocol = LogForwarder.Utilities.Utilities.StripCommentString(serverSettingMap["Protocol"]);
                serverSetting.ConnectProtocol = (SyslogServreConnectProtocol)Enum.Parse(typeof(SyslogServreConnectProtocol), connectProtocol);

                serverSetting.ByPassRemoteCert = ConvertToBoolean(serverSettingMap["ByPassRemoteCert"]);
                serverSetting.EnableProxy = ConvertToBoolean(serverSettingMap["enableProxy"]);
                // Unlike Protocol, this value is parsed without stripping a ';' comment, so text
                // after a semicolon makes Enum.Parse throw and the read returns an empty list.
                serverSetting.SyslogOutputFormat = (SyslogFormat)Enum.Parse(typeof(SyslogFormat), serverSettingMap["ProtocolType"]);

                int hour;
                if (int.TryParse(serverSettingMap["hours"], out hour))
                {
                    serverSetting.Frequency.Hour = hour;
                }

                int minute;
                if (int.TryParse(serverSettingMap["minutes"], out minute))
                {
                    serverSetting.Frequency.Minute = minute;
                }

                // The value is seconds since the Unix epoch: for example, 3600 becomes one hour
                // past the epoch in UTC, and ToLocalTime then shifts it into the server's time
                // zone before formatting.
                var dateTimeString = serverSettingMap["LastSuccessTime"];
                double dateTimeValue = 0;
                if (double.TryParse(dateTimeString, out dateTimeValue))
                {
                    // This DateTime has Unspecified kind, which ToLocalTime treats as UTC, so the
                    // stored seconds are taken as UTC.
                    DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                    date = date.AddSeconds(dateTimeValue);

                    // The display pattern comes from the calledor_GlobalUIStrings global resource,
                    // so LastSuccessTime is returned as formatted text rather than the raw number.
                    string datetimeformat = (string)HttpContext.GetGlobalResourceObject("calledor_GlobalUIStrings", "DateTimeFormat_24Hour");
                    serverSetting.LastSuccessTime = date.ToLocalTime().ToString(datetimeformat);
                }
                else
                {
                    // An empty or non-numeric stored value gives an empty string rather than a
                    // time at the epoch.
                    serverSetting.LastSuccessTime = string.Empty;
                }

                // Reaching this line means every key read above was present and parsed; at most
                // one entity is ever added.
                resultList.Add(serverSetting);
            }
            catch (System.Exception e)
            {
                // Only the message is logged, and the caller gets the same empty list it gets for
                // a missing file.
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to get syslog server setting. Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
            }

            return resultList;
        }

        /// <summary>
        /// To update setting of server - Singnle server version
        /// </summary>
        public bool UpdateSettingByServerId(string serverId, UpdateSyslogServerSettingParam newSetting)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            var serverSettingINTHandler = GetServerSettingINIFileHandler();
            if (serverSettingINTHandler == null)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to update syslog server setting because serverSettingINTHandler is null", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                return false;
            }

            bool isSuccess = false;

            try
            {
                //Get key to its section
                var settingKeyToSectionMap = new Dictionary<string, string>();
                // Each key maps to the section that holds it, with the last section winning on
                // duplicates, so every write below goes to where the key already lives. A key
                // absent from the file gets no entry, so its TryGetValue fails and the key is
                // never created.
                serverSettingINTHandler.GetKeySectionNameMap(ref settingKeyToSectionMap);

                string targetSection = string.Empty;
                // A null Enable leaves the stored flag alone, and so does a file with no Enable
                // key, since nothing is ever added as a new key.
                if (newSetting.Enable != null && settingKeyToSectionMap.TryGetValue("Enable", out targetSection))
                {
                    // Convert.ToInt32 on the boxed bool turns true into 1 and false into 0, giving
                    // the "1"/"0" text that ConvertToBoolean reads back.
                    if (serverSettingINTHandler.SetValue(targetSection, "Enable", Convert.ToInt32(newSetting.Enable).ToString()))
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Enable is updated to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Enable);
                    }
                    else
                    {
                        // A failed write is only logged; the method still goes on and can return
                        // true.
                        m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update Enable to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Enable);
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Enable is not changed to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Enable);
                }

                //Skip updating settings when it's not enabled
                if (newSetting.Enable == null || newSetting.Enable == false)
                {
                    // Enable has already been written at this point, so a disable request stores 0
                    // for Enable when that key exists but keeps ip, port and the other fields
                    // unchanged. This return reports true and skips the Leave Function log.
                    m_Logger.InfoFormat("__{0}__: {1}: Keep old syslog server setting because Enable is {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Enable == null ? "null" : newSetting.Enable.ToString());
                    return true;
                }

                // An empty Address counts as not supplied, so a blank value can never replace the
                // stored ip.
                if (string.IsNullOrEmpty(newSetting.Address) == false && settingKeyToSectionMap.TryGetValue("ip", out targetSection))
                {
                    if (serverSettingINTHandler.SetValue(targetSection, "ip", newSetting.Address))
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Address is updated to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Address);
                    }
                    else
                    {
                        m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update Address to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Address);
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Address is not changed to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Address);
                }

                if (newSetting.Port != null && settingKeyToSectionMap.TryGetValue("port", out targetSection))
                {
                    // The nullable int's ToString gives plain digits, e.g. 514 becomes "514",
                    // which GetAllSettings parses back with int.TryParse.
                    if (serverSettingINTHandler.SetValue(targetSection, "port", newSetting.Port.ToString()))
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Port is updated to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Port);
                    }
                    else
                    {
                        m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update Port to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Port);
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Port is not changed to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Port);
                }

                if (newSetting.ConnectProtocol != null && settingKeyToSectionMap.TryGetValue("Protocol", out targetSection))
                {
                    // The enum is stored by its numeric value, e.g. a member whose value is 2 is
                    // written as "2", matching the numeric form GetAllSettings hands to
                    // Enum.Parse.
                    if (serverSettingINTHandler.SetValue(targetSection, "Protocol", ((int)newSetting.ConnectProtocol.Value).ToString()))
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: ConnectProtocol is updated to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.ConnectProtocol);
                    }
                    else
                    {
                        m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update ConnectProtocol to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.ConnectProtocol);
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: ConnectProtocol is not changed to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.ConnectProtocol);
                }

                if (newSetting.ByPassRemoteCert != null && settingKeyToSectionMap.TryGetValue("ByPassRemoteCert", out targetSection))
                {
                    if (serverSettingINTHandler.SetValue(targetSection, "ByPassRemoteCert", Convert.ToInt32(newSetting.ByPassRemoteCert).ToString()))
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: ByPassRemoteCert is updated to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.ByPassRemoteCert);
                    }
                    else
                    {
                        m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update ByPassRemoteCert to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.ByPassRemoteCert);
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: ByPassRemoteCert is not changed to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.ByPassRemoteCert);
                }

                if (newSetting.EnableProxy != null && settingKeyToSectionMap.TryGetValue("enableProxy", out targetSection))
                {
                    if (serverSettingINTHandler.SetValue(targetSection, "enableProxy", Convert.ToInt32(newSetting.EnableProxy).ToString()))
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: EnableProxy is updated to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.EnableProxy);
                    }
                    else
                    {
                        m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update EnableProxy to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.EnableProxy);
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: EnableProxy is not changed to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.EnableProxy);
                }

                if (newSetting.SyslogOutputFormat != null && settingKeyToSectionMap.TryGetValue("ProtocolType", out targetSection))
                {
                    if (serverSettingINTHandler.SetValue(targetSection, "ProtocolType", ((int)newSetting.SyslogOutputFormat.Value).ToString()))
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: SyslogOutputFormat is updated to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.SyslogOutputFormat);
                    }
                    else
                    {
                        m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update SyslogOutputFormat to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.SyslogOutputFormat);
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: SyslogOutputFormat is not changed to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.SyslogOutputFormat);
                }

                // A null Frequency skips both keys; otherwise Hour and Minute are tested
                // separately, so a Frequency carrying only Minute rewrites minutes and leaves
                // hours as stored.
                if (newSetting.Frequency != null)
                {
                    if (newSetting.Frequency.Hour != null && settingKeyToSectionMap.TryGetValue("hours", out targetSection))
                    {
                        if (serverSettingINTHandler.SetValue(targetSection, "hours", newSetting.Frequency.Hour.ToString()))
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Frequency.Hour is updated to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Frequency.Hour);
                        }
                        else
                        {
                            m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update Frequency.Hour to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Frequency.Hour);
                        }
                    }
                    else
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Frequency.Hour is not changed to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Frequency.Hour);
                    }

                    if (newSetting.Frequency.Minute != null && settingKeyToSectionMap.TryGetValue("minutes", out targetSection))
                    {
                        if (serverSettingINTHandler.SetValue(targetSection, "minutes", newSetting.Frequency.Minute.ToString()))
                        {
                            m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Frequency.Minute is updated to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Frequency.Minute);
                        }
                        else
                        {
                            m_Logger.ErrorFormat("__{0}__: {1}: Syslog server setting: Failed to update Frequency.Minute to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Frequency.Minute);
                        }
                    }
                    else
                    {
                        m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Frequency.Minute is not changed to {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, newSetting.Frequency.Minute);
                    }
                }
                else
                {
                    m_Logger.DebugFormat("__{0}__: {1}: Syslog server setting: Frequency is not changed because new Frequency is null", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                }

                // Reached only when nothing threw; writes that failed were only logged above, so
                // true does not guarantee that every supplied field reached the file.
                isSuccess = true;
            }
            catch (System.Exception e)
            {
                isSuccess = false;
                m_Logger.ErrorFormat("__{0}__: {1}: Unable to update syslog server setting. Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return isSuccess;
        }

        #endregion

    }//end of the class
}
