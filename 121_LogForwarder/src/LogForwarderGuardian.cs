/*
 * Keeps one LogForwarderDaemon running for the life of the process and restarts it when its
 * settings change. The constructor creates the exit event that is handed to IPCMessageHandler,
 * puts file watchers on config.ini and profiles/DataSource_Localhost.ini, and reads the database
 * connection string once. StartWaitforExit runs GuardianThread and blocks until it ends. That
 * thread waits on the exit and INI-changed events; it acts on a change only when the watched keys
 * differ between two snapshots, and it starts the daemon again only while system.enable is "1".
 */
using System;
using System.Threading;
using System.IO;
using System.Collections.Generic;

using LogForwarder.Config;
using AlmeZo.CALLEDOR.Utilities.Configuration;

namespace LogForwarder
{
    public class LogForwarderGuardian
    {
        readonly private ManualResetEvent m_exitEvent;
        readonly private AutoResetEvent m_iniChangedEvent;
        private readonly FileSystemWatcher m_configINI_fileWatcher;
        private readonly FileSystemWatcher m_dataSrcINI_fileWatcher;
        private readonly string m_configDir;
        private readonly string m_strDbconn = null;

        public LogForwarderGuardian()
        {
            m_configDir = IniWrapper.DefaultWorkingDir;
            m_exitEvent = new ManualResetEvent(false);
            // The event is created signalled, so the first wait returns it at once. Against the
            // empty starting snapshot IsINIChanged returns true, so the first daemon start goes
            // through the same path as a reload. Without this initial signal, no daemon would
            // start until the first file change.
            m_iniChangedEvent = new AutoResetEvent(true);

            // Its constructor resets m_exitEvent and wires IPC stop requests to set it.
            IPCMessageHandler ipcMessageHandler = new IPCMessageHandler(m_exitEvent);
                                                           
            IniWrapper.WorkingDir = m_configDir;
            Logger.Instance.DebugFormat("ConfigINI path = {0}", IniWrapper.WorkingDir);

            IniWrapper.WorkingDir = IniWrapper.WorkingDir;
            Logger.Instance.DebugFormat("EventInfoINI path = {0}", IniWrapper.WorkingDir);

            // Watch ConfigINI changed
            m_configINI_fileWatcher = new FileSystemWatcher();
            m_configINI_fileWatcher.Path = m_configDir;
            m_configINI_fileWatcher.Filter = "config.ini";
            m_configINI_fileWatcher.NotifyFilter = NotifyFilters.LastWrite;
            // Both watchers share this handler. A single save can raise several Changed events,
            // and the AutoResetEvent merges the ones that arrive before the guardian waits again
            // into one wake-up.
            m_configINI_fileWatcher.Changed += fileINI_ChangedHandler;

            // Watch DataSrc INI changed
            m_dataSrcINI_fileWatcher = new FileSystemWatcher();
            m_dataSrcINI_fileWatcher.Path = Path.Combine(m_configDir, "profiles");
            m_dataSrcINI_fileWatcher.Filter = "DataSource_Localhost.ini";
            m_dataSrcINI_fileWatcher.NotifyFilter = NotifyFilters.LastWrite;
            m_dataSrcINI_fileWatcher.Changed += fileINI_ChangedHandler;

            m_configINI_fileWatcher.EnableRaisingEvents = true;
            m_dataSrcINI_fileWatcher.EnableRaisingEvents = true;

            //DataBase connection string
            IConnectionString dbconn = new SystemConnectionStrings("/WebApp", "db_CMConnectionString");
            // The string is read only here, so every daemon, including those created after an INI
            // change, receives this same value.
            m_strDbconn = dbconn.GetConnectionString();
        }

        public void StartWaitforExit()
        {
            try
            {
                // Join blocks the caller until GuardianThread returns, which happens after the
                // exit event or after an exception in its loop. That thread logs its own
                // exceptions, so this catch mainly sees failures in creating or starting it.
                Thread guardion = new Thread(() => GuardianThread(m_configDir, m_strDbconn));
                guardion.Start();
                guardion.Join();

            }
            catch (Exception err)
            {
                Logger.Instance.ErrorFormat("[StartWaitforExit] Exception: {0}", err.ToString());
            }
        }

        /// <summary>
        /// Used to check the ini file change
        /// </summary>
        /// <param name="dictOld"></param>
        /// <param name="dictNew"></param>
        /// <returns></returns>
        private bool IsINIChanged(Dictionary<string, string> dictOld, Dictionary<string, string> dictNew)
        {
            bool isChanged = false;

            // Only these section.key names can trigger a restart; changes to any other value are
            // ignored. Each name is lowercased before lookup, so the snapshots must hold
            // lowercased keys.
            List<string> keyNames = new List<string>() {
                "system.Enable",
                        "system.ProtocolType",
                        "scheduler.hours",
                        "scheduler.minutes",
                        "destination.bind_ip",
                        "destination.ip",
                        "destination.port",
                        "destination.Protocol",
                        "destination.bypassremotecert",
                        "destination.enableProxy",
                        "data_loss_prevention.enable",
                        "device_access_control.enable",
                        "behaviormonitor_rule.enable",
                        "pattern_updated_status.enable",
                        "engine_updated_status.enable",
                        "officescan_virus.enable",
                        "spyware.enable",
                        "web_security.enable",
                        "security.enable",

                         "ncie.enable",
                         "cncdetection.enable",
                         "filehashdetection.enable",
                         "Predictive_Machine_Learning.enable",
                         "Sandbox_Detection_Log.enable",
                         "EACV_Information.enable",

                         "Attack_Discovery_detections.enable"
            };

            // An empty snapshot on either side counts as a change, as in the first check, where
            // dictOld is still new.
            if (dictOld.Count == 0 || dictNew.Count == 0)
            {
                isChanged = true;
            }
            else
            {
                foreach (string key in keyNames)
                {
                    string ownkey = key.ToLower();
                    // A key missing from either snapshot is not treated as a change. Otherwise
                    // values are compared case-sensitively, so scheduler.hours going from "2" to
                    // "3" returns true.
                    if (dictOld.ContainsKey(ownkey) && dictNew.ContainsKey(ownkey) && string.Compare(dictOld[ownkey], dictNew[ownkey]) != 0)
                    {
                        isChanged = true;
                        break;
                    }
                }
            }

            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}, isChanged = {2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, isChanged);
            return isChanged;
        }

        /// <summary>
        /// Read all values from ini used to judge if changed
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetINISnapshot()
        {
            Dictionary<string, string> dictSnapshot = new Dictionary<string, string>();

            // read from ConfigINI into dict
            ConfigINI configIni = new ConfigINI();
            // Both readers fill the same dictionary through ref, so keys from config.ini and
            // DataSource_Localhost.ini end up in one map.
            configIni.GetAllKeyValueWithSession(ref dictSnapshot);

            // read from DataSourceIni into dict
            DataSrcProfile dsi = new DataSrcProfile("DataSource_Localhost");
            dsi.GetAllKeyValueWithSession(ref dictSnapshot);

            return dictSnapshot;
        }

        /// <summary>
        /// Start daemon by default and restart it if ini file is changed
        /// </summary>
        /// <param name="configDir"></param> Ini file parameter
        /// <param name="strDbconn"></param>
        private void GuardianThread(string configDir, string strDbconn)
        {
            Logger.Instance.DebugFormat(">>>> Enter {0}.{1}, configDir={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, configDir);
            try
            {
                Dictionary<string, string> dictSnapshot = new Dictionary<string, string>();
                // Create the Daemon
                LogForwarderDaemon daemon = new LogForwarderDaemon(strDbconn);

                bool isMainLoop = true;
                while (isMainLoop)
                {
                    // The array order must match EventWaitHandleIndex. When both events are
                    // signalled, WaitAny returns the lower index, so exit takes priority over a
                    // reload.
                    WaitHandle[] waitHandles = new WaitHandle[] { m_exitEvent, m_iniChangedEvent };
                    // After the 1000 ms timeout, WaitAny returns WaitHandle.WaitTimeout, which
                    // matches neither case, so the loop simply waits again.
                    int waitResult = WaitHandle.WaitAny(waitHandles, 1000);
                    switch (waitResult)
                    {
                        case (int)EventWaitHandleIndex.ExitEvent:

                            Logger.Instance.Info("Receive exit Event!");
                            daemon.Shutdown();
                            isMainLoop = false;
                            break;

                        case (int)EventWaitHandleIndex.INIChangedEvent:

                            Logger.Instance.Info("Receive ini file changed Event!");
                            Dictionary<string, string> nowSnapshot = GetINISnapshot();
                            if (IsINIChanged(dictSnapshot, nowSnapshot))
                            {
                                Logger.Instance.Info("INI files are changed, stopping Daemon...");
                                // The old daemon is shut down on every relevant change. If
                                // system.enable is then anything other than "1", forwarding stays
                                // stopped until it is set back.
                                daemon.Shutdown();

                                // If system.enable is absent, the indexer throws
                                // KeyNotFoundException. The outer catch logs it and the guardian
                                // thread ends, which also lets StartWaitforExit return.
                                if (string.Compare(nowSnapshot["system.enable"], "1") == 0)
                                {
                                    Logger.Instance.Info("Starting Daemon...");
                                    daemon = new LogForwarderDaemon(strDbconn);
                                    daemon.Start();
                                    Logger.Instance.Info("Daemon started!");
                                }
                            }
                            // The snapshot is replaced even when nothing relevant changed, so the
                            // next comparison is made against the latest file contents.
                            dictSnapshot = nowSnapshot;
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                Logger.Instance.ErrorFormat("[GuardianThread] Exception: {0}", err.ToString());
            }
            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// Monitor ini file change and notify GuardThread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fileINI_ChangedHandler(Object sender, FileSystemEventArgs e)
        {
            Logger.Instance.DebugFormat("[{0}.{1}] Called", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            // This runs on a watcher thread and only signals, so reading the files and restarting
            // the daemon stay on the guardian thread.
            m_iniChangedEvent.Set();
        }

    }
}
