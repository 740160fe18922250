/*
 * Keeps the agent's runtime status in memory and writes it to the local-machine registry on a
 * timer. Plugin status and the last log receive time are fields. Per-server send and receive times
 * live in a map of ServerStatusInstance objects keyed by server name, and one reader-writer lock
 * guards all of this. StartSaverTimer must run first: it reloads the saved values from the
 * registry, rebuilds the server map from LuwakManager, then starts a timer whose Elapsed event
 * writes everything back. The plugin-status and log-receive getters read the registry, so they
 * show the last save, not the latest set.
 */
using System;
using System.Collections.Generic;
using Luwak = AlmeZo.Luwak;
using System.Threading;
using System.Timers;
using log4net;
using Microsoft.Win32;
using TicAgent4MDR.Languages;
using Timer = System.Timers.Timer;

namespace TicAgent4MDR
{

    public class StatusManager
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(typeof(StatusManager));
        /// <summary>
        /// Singleton: the private constructor runs once, on the first read of Instance.
        /// </summary>
        private static readonly Lazy<StatusManager> lazy = new Lazy<StatusManager>(() => new StatusManager());

        /// <summary>
        /// Returned wherever a value is absent, such as a missing registry value, an unmatched
        /// service state or a failed load.
        /// </summary>
        private static readonly string REGISTRY_DEFAULT_VALUE = LanguageString.RegistryDefaultValue;

        /// <summary>
        /// Guards pluginStatus, logReceiveDateTime and serverStatusMap. It uses the default
        /// no-recursion policy, which is why GetServerStatusInstance checks IsWriteLockHeld before
        /// entering.
        /// </summary>
        private readonly ReaderWriterLockSlim _status_lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Base key under HKEY_LOCAL_MACHINE. The constructor swaps in the Wow6432Node path on a
        /// 64-bit OS, and CreateServerStatusInstance builds each server's subkey path from it.
        /// </summary>
        private readonly string registryPath = @"SOFTWARE\AlmeZo\TVCS\TIC\Agent";

        private static readonly string KeyNamePluginStatus = "PluginStatus";
        private static readonly string KeyNameLogReceiveDateTime = "LogReceiveDateTime"; 


        private PluginControllerStatus pluginStatus;
        private string logReceiveDateTime = REGISTRY_DEFAULT_VALUE;

        /// <summary>
        /// The 60000 ms default is replaced in StartSaverTimer by the configured seconds times
        /// 1000, so a setting of 30 gives a 30000 ms interval.
        /// </summary>
        private long STATUS_SAVER_TIMER_MS = 60*1000;
        private Timer saverTimer;

        /// <summary>
        /// Filled in bulk by IninitalServerInstance and one name at a time by
        /// GetServerStatusInstance when a name is missing.
        /// </summary>
        private readonly Dictionary<string, ServerStatusInstance> serverStatusMap = new Dictionary<string, ServerStatusInstance>();

        private StatusManager()
        {
            if (Luwak.Utility.CSCheckOSBitness.Is64BitOperatingSystem())
            {
                registryPath = @"SOFTWARE\Wow6432Node\AlmeZo\TVCS\TIC\Agent";
            }
        }

        public static StatusManager Instance => lazy.Value;

        /// <summary>
        /// Changes only the in-memory value; the registry gets it on the next SaveStatus.
        /// </summary>
        public void SetPluginStatus(PluginControllerStatus status)
        {
            _status_lock.EnterWriteLock();
            try
            {
                pluginStatus = status;
            }
            finally
            {
                _status_lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the saved value, not the field set by SetPluginStatus, so it can lag by up to
        /// one timer period. It takes no lock. If the key does not exist, OpenSubKey returns null
        /// and the GetValue call throws; InitialStatus catches that.
        /// </summary>
        public string GetPluginStatus()
        {
            // get status directly from registry
            string statusStr;
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                statusStr = (string)registryKey.GetValue(KeyNamePluginStatus, REGISTRY_DEFAULT_VALUE);
            }
            return statusStr;
        }

        public void SetLogReceiveDateTime()
        {
            _status_lock.EnterWriteLock();
            try
            {
                // Local time, formatted with the configured pattern that carries no time zone.
                logReceiveDateTime = DateTime.Now.ToString(LuwakAgentConfigManager.DATE_FORMAT_NO_TIMEZONE);
            }
            finally
            {
                _status_lock.ExitWriteLock();
            }
        }

        public string GetLogReceiveDateTime()
        {
            // get status directly from registry
            string receiveDateTime;
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
            {
                receiveDateTime = (string)registryKey.GetValue(KeyNameLogReceiveDateTime, REGISTRY_DEFAULT_VALUE);
            }
            return receiveDateTime;
        }

        public void SetLogSendDateTime(string name)
        {
            _status_lock.EnterWriteLock();
            try
            {
                // The write lock is already held here, so GetServerStatusInstance sees
                // IsWriteLockHeld and does not try to enter it again.
                ServerStatusInstance status = GetServerStatusInstance(name);
                status?.SetLogSendDateTime();

            }
            finally
            {
                _status_lock.ExitWriteLock();
            }
        }

        public string GetLogSendDateTime(string name)
        {
            string sendDateTime = REGISTRY_DEFAULT_VALUE;
            // GetServerStatusInstance takes and releases the write lock for the lookup. The read
            // from the instance below runs outside the lock.
            ServerStatusInstance status = GetServerStatusInstance(name);
            if (status != null)
            {
                sendDateTime = status.GetLogSendDateTime();
            }
            return sendDateTime;
        }

        public string GetAgentServiceStatus()
        {
            // Maps the Windows service state of "TICAgentForCM" to a localized string; any other
            // value gives the default string.
            switch (Luwak.Utility.CommonUtility.Instance.ServiceStatus("TICAgentForCM"))
            {
                case System.ServiceProcess.ServiceControllerStatus.ContinuePending:
                    {
                        return LanguageString.ServiceContinuePending;
                    }
                case System.ServiceProcess.ServiceControllerStatus.Paused:
                    {
                        return LanguageString.ServicePaused;
                    }
                case System.ServiceProcess.ServiceControllerStatus.PausePending:
                    {
                        return LanguageString.ServicePausePending;
                    }
                case System.ServiceProcess.ServiceControllerStatus.Running:
                    {
                        return LanguageString.ServiceRunning;
                    }
                case System.ServiceProcess.ServiceControllerStatus.StartPending:
                    {
                        return LanguageString.ServiceStartPending;
                    }
                case System.ServiceProcess.ServiceControllerStatus.Stopped:
                    {
                        return LanguageString.ServiceStopped;
                    }
                case System.ServiceProcess.ServiceControllerStatus.StopPending:
                    {
                        return LanguageString.ServiceStopPending;
                    }
                default:
                    {
                        return REGISTRY_DEFAULT_VALUE;
                    }
            }
        }

        public void SetStaticDataReceiveDateTime(string name)
        {
            _status_lock.EnterWriteLock();
            try
            {
                ServerStatusInstance status = GetServerStatusInstance(name);
                status?.SetStaticDataReceiveDateTime();

            }
            finally
            {
                _status_lock.ExitWriteLock();
            }
        }

        public string GetStaticDataReceiveDateTime(string name)
        {
            string receiveDateTime = REGISTRY_DEFAULT_VALUE;
            ServerStatusInstance status = GetServerStatusInstance(name);
            if (status != null)
            {
                receiveDateTime = status.GetStaticDataReceiveDateTime();
            }
            return receiveDateTime;
        }

        public void SetStaticDataSendDateTime(string name)
        {
            _status_lock.EnterWriteLock();
            try
            {
                ServerStatusInstance status = GetServerStatusInstance(name);
                status?.SetStaticDataSendDateTime();

            }
            finally
            {
                _status_lock.ExitWriteLock();
            }
        }

        public string GetStaticDataSendDateTime(string name)
        {
            string sendDateTime = REGISTRY_DEFAULT_VALUE;
            ServerStatusInstance status = GetServerStatusInstance(name);
            if (status != null)
            {
                sendDateTime = status.GetStaticDataSendDateTime();
            }
            return sendDateTime;
        }

        public void StartSaverTimer()
        {
            // Order matters. InitialStatus loads the saved values before the timer exists, so the
            // first timed save writes back what was loaded instead of the defaults.
            STATUS_SAVER_TIMER_MS = LuwakAgentConfigManager.Instance.STATUS_SAVER_TIMER_SEC * 1000;
            InitialStatus();
            // System.Timers.Timer repeats by default and raises Elapsed on thread-pool threads, so
            // saves can run alongside the setters and rely on the lock.
            saverTimer = new Timer(STATUS_SAVER_TIMER_MS);
            saverTimer.Elapsed += SaveStatus;
            saverTimer.Start();
        }

        /// <summary>
        /// Saves at once, outside the timer; the handler ignores both arguments.
        /// </summary>
        public void SaveStatus()
        {
            SaveStatus(null, null);
        }

        private void SaveStatus(object sender, ElapsedEventArgs args)
        {
            LOGGER.InfoFormat("Saving agent status...");

            try
            {
                _status_lock.EnterReadLock();

                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
                {
                    // ToString writes the enum member's name, which InitialStatus later parses
                    // back case-insensitively.
                    registryKey.SetValue(KeyNamePluginStatus, pluginStatus.ToString(), RegistryValueKind.String); // Mono converts no enum to a String value (.NET writes its name)
                    registryKey.SetValue(KeyNameLogReceiveDateTime, logReceiveDateTime, RegistryValueKind.String);
                }

            }
            finally
            {
                _status_lock.ExitReadLock();
            }

            // Runs only after the read lock is released. SaveServerStatus enters the write lock,
            // and with no-recursion a thread holding the read lock cannot also enter the write
            // lock (LockRecursionException).
            SaveServerStatus();
        }

        /// <summary>
        /// Each value loads in its own try block, so a failed read of one still lets the other
        /// load. On failure the field keeps its current value: the enum's default for pluginStatus,
        /// the default string for logReceiveDateTime.
        /// </summary>
        private void InitialStatus()
        {
            string statusStr = string.Empty;

            _status_lock.EnterWriteLock();
            try
            {
                try
                {
                    statusStr = GetPluginStatus();
                    // A name that matches no member, including the default string, makes
                    // Enum.Parse throw; the catch logs it and pluginStatus stays as it was.
                    pluginStatus = (PluginControllerStatus)Enum.Parse(typeof(PluginControllerStatus), statusStr, true);
                }
                catch (Exception e)
                {
                    LOGGER.WarnFormat("Can't get plugin status from registry:{0} , it will use initial value:{1}", registryPath, pluginStatus.ToString());
                    LOGGER.DebugFormat("Message: {0}", e.Message);
                }

                try
                {
                    logReceiveDateTime = GetLogReceiveDateTime();
                }
                catch (Exception e)
                {
                    LOGGER.WarnFormat("Can't get log receive time from registry: {0}, it will use initial value: {1}", registryPath, logReceiveDateTime);
                    LOGGER.DebugFormat("Message: {0}", e.Message);
                }
            }
            finally
            {
                _status_lock.ExitWriteLock();
            }

            // Called after the lock is released because IninitalServerInstance enters the write
            // lock itself.
            IninitalServerInstance();
        }

        /// <summary>
        /// Returns the instance for a name, creating, loading and registering one (and logging an
        /// error) when the name is unknown. It works whether or not the caller already holds the
        /// write lock.
        /// </summary>
        private ServerStatusInstance GetServerStatusInstance(string name)
        {
            ServerStatusInstance statusInstance = null;
            bool lockHeld = _status_lock.IsWriteLockHeld;
            if (!lockHeld)
                _status_lock.EnterWriteLock();
            try
            {
                // A null name makes the Dictionary throw ArgumentNullException.
                if (!serverStatusMap.TryGetValue(name, out statusInstance))
                {
                    LOGGER.ErrorFormat(LanguageString.ServerStatusErrorNotFound, name);
                    statusInstance = CreateServerStatusInstance(name);
                    serverStatusMap.Add(name, statusInstance);
                }
            }
            finally
            {
                if (!lockHeld)
                    _status_lock.ExitWriteLock();
            }
            return statusInstance;
        }

        public void IninitalServerInstance()
        {

            _status_lock.EnterWriteLock();
            try
            {
                // Rebuilds from scratch: existing instances are dropped, and each new one reloads
                // its own saved status from the registry.
                serverStatusMap.Clear();
                foreach (KeyValuePair<string, LuwakInstance> kv in LuwakManager.Instance.Luwaks)
                {
                    LuwakInstance luwak = kv.Value;
                    // Skips a second Luwak with the same Name, which would otherwise make Add
                    // throw.
                    if (!serverStatusMap.ContainsKey(luwak.Name))
                    {
                        ServerStatusInstance status = CreateServerStatusInstance(luwak.Name);
                        serverStatusMap.Add(luwak.Name, status);
                    }
                }
            }
            finally
            {
                _status_lock.ExitWriteLock();
            }
        }

        private void SaveServerStatus()
        {
            // The exclusive lock stops the map from being cleared or extended during the loop;
            // changing a Dictionary during foreach throws.
            _status_lock.EnterWriteLock();
            try
            {
                foreach (KeyValuePair<string, ServerStatusInstance> kv in serverStatusMap)
                {
                    kv.Value.SaveStatus();
                }
            }
            finally
            {
                _status_lock.ExitWriteLock();
            }
        }

        private ServerStatusInstance CreateServerStatusInstance(string name)
        {
            string path = string.Format(@"{0}\\{1}", registryPath, name);
            ServerStatusInstance status = new ServerStatusInstance(path);
            // The instance reads its saved state from its own subkey before it is handed out or
            // stored in the map.
            status.InitialStatus();
            return status;
        }
    }
}
