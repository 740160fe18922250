/*
 * Keeps the set of send destinations in a lazily created singleton and guards it with a
 * reader/writer lock. LoadConfig takes the write lock, reloads the server settings and builds a
 * fresh dictionary. When the service is enabled, it adds a single LuwakInstance keyed by its
 * configuration name. Readers go through Luwaks or GetLuwak under the read lock. Until LoadConfig
 * has run once the dictionary is null, so it must be called before SetupEnvironment or any lookup.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using log4net;
using System.Threading;

namespace TicAgent4MDR
{
    public class LuwakManager
    {
        //log4net
        private static readonly ILog LOGGER = LogManager.GetLogger(typeof(LuwakManager));
        
        public static readonly string DEFAULT_CONFIG_NAME = "TIC_server.xml";

        public string AgentGuid{ get { return luwakServerConfig.AgentGuid; }}

        public void LoadConfig()
        {
            // The write lock keeps readers out while the settings reload and the dictionary
            // reference is replaced.
            _config_lock.EnterWriteLock();
            try
            {
                const LuwakInstanceType luwakType = LuwakInstanceType.TMCM;
                // Loading comes before the new dictionary is made. If it throws, the previous
                // dictionary stays in place and the finally block still releases the lock.
                luwakServerConfig.LoadLuwakServerConfig();
                // A new dictionary on each load means callers already holding the old one keep
                // seeing its contents; a disabled service leaves the new one empty.
                luwakDictionary = new Dictionary<string, LuwakInstance>();

                // Only life Luwak on
                if (luwakServerConfig.ServiceStatus == eMDRServiceStatus.enable)
                {
                    LuwakConfig tmp_config = luwakServerConfig.Config;
                    LuwakInstance tmp_luwak = new LuwakInstance(tmp_config, luwakServerConfig.AgentGuid, AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data.ConfigUtility.GetTMCMExternalProxySettings(), luwakType);
                    ValidateMsgType status = tmp_luwak.ValidateAgentGuid();
                    // A failed check only logs a warning; the instance is still added, so sends
                    // are still attempted.
                    if(status != ValidateMsgType.Success)
                    {
                        LOGGER.WarnFormat("Can't validate agent with Luwak server: <{0}> (URL: {1})", tmp_luwak.Name, tmp_luwak.URL);    
                    }
                    luwakDictionary.Add(tmp_config.name, tmp_luwak);
                }
            }
            finally
            {
                _config_lock.ExitWriteLock();
            }
        }

        public static LuwakManager Instance
        {
            get{ return lazy.Value;}
        }

        private readonly DateTime configLastWrite;
        private readonly ReaderWriterLockSlim _config_lock = new ReaderWriterLockSlim();
        private readonly string configFileName = DEFAULT_CONFIG_NAME;
        private Dictionary<string,LuwakInstance> luwakDictionary;
        private readonly LuwakServerConfig luwakServerConfig;

        //singleton implementation
        private LuwakManager()
        {
            luwakServerConfig = new LuwakServerConfig();
        }
        private static readonly Lazy<LuwakManager> lazy = new Lazy<LuwakManager>(()=> new LuwakManager());

        /// <summary>
        /// The lock covers only reading the reference; the caller gets the live dictionary and
        /// iterates it after the lock is released.
        /// </summary>
        public Dictionary<string,LuwakInstance> Luwaks 
        {
            get
            {
                try
                {
                    _config_lock.EnterReadLock();
                    return luwakDictionary;
                }
                finally
                {
                    _config_lock.ExitReadLock();
                }
            }
        }

        public LuwakInstance GetLuwak(string name)
        {
            try
            {
                _config_lock.EnterReadLock();
                // An unknown name returns null rather than throwing; a null name makes ContainsKey
                // throw ArgumentNullException.
                if(luwakDictionary.ContainsKey(name))
                {
                    return luwakDictionary[name];
                }else
                {
                    return null;
                }
            }
            finally
            {
                _config_lock.ExitReadLock();
            }
        }

        public void AddOrUpdateLuwakServer(string name, bool enableHttps, string host_name, ushort host_port, bool enableProxy)
        {
            _config_lock.EnterWriteLock();
            try
            {
                luwakServerConfig.AddOrUpdateLuwakServer(name, enableHttps, host_name, host_port, enableProxy);
            }
            finally
            {
                _config_lock.ExitWriteLock();
            }
        }       

        public void SaveConfig(string configName, string agentGuid)
        {
            _config_lock.EnterWriteLock();
            try
            {
            }
            finally
            {
                _config_lock.ExitWriteLock();
            }
        }

        public void SaveConfig()
        {
        } 

        /*
        * To periodically check configuration to see is should be reloaded.
        */
        public bool CheckConfigReload()
        {
            return false;
        }
     }
}
