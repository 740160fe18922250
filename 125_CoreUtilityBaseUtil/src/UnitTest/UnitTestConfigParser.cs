/*
 * Loads a JSON test configuration once per process and exposes the properties under its UnitTest
 * key as a dictionary. GetInstance creates the single instance under a type lock and immediately
 * runs ReadConfig. ReadConfig locates the file relative to the running assembly, parses it, and
 * hands the UnitTest object to ParseConfigValues. Callers then read the stored JToken values
 * through GetConfigValues.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;

namespace Core.Utility.BaseUtil.UnitTest
{
    /// <summary>
    /// A singleton instance that contains configuration files
    /// </summary>
    public class UnitTestConfigParser
    {
        #region //// - Private Fields - ////
        private static UnitTestConfigParser m_instance;
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        private const string CONFIG_FILE = "UnitTestConfig.json";
        /// <summary>
        /// Holds the JToken values from the UnitTest object, keyed by property name.
        /// GetConfigValues returns this same dictionary, not a copy.
        /// </summary>
        private Dictionary<string, Object> m_configValues = new Dictionary<string, Object>();
        private const string CONFIG_KEY = "UnitTest";
        private string m_namespace = string.Empty;
        #endregion
        private string m_jsonString = string.Empty;

        #region //// - Private Methods - ////
        /// <summary>
        /// constructor
        /// </summary>
        private UnitTestConfigParser()
        {
        }
        #endregion

        #region //// - Public Functions - ////
        /// <summary>
        /// Get instance of Singleton structure
        /// </summary>
        public static UnitTestConfigParser GetInstance()
        {
            // Creation and the first ReadConfig both happen inside the lock, so concurrent first
            // calls cannot build two instances or read the file twice.
            lock (typeof(UnitTestConfigParser))
            {
                if (m_instance == null)
                {
                    m_instance = new UnitTestConfigParser();
                    m_instance.ReadConfig();
                }
            }
            return m_instance;
        }

        /// <summary>
        /// Read config file to memory
        /// </summary>
        protected void ReadConfig()
        {
            m_log.DebugFormat(">> UnitTestConfigParser::ReadConfig");
            try
            {
                m_namespace = (GetType()).Namespace + ".";
                string configPath = GetPathSrcDocumentRoot() + @"UnitTest\UnitTestCore\UnitTestConfig.json";
                // When the file does not exist, the JSON string stays empty, deserialization
                // yields null, and indexing that result throws. The catch below wraps this as a
                // BaseApiError, and a missing UnitTest key is wrapped the same way.
                if (File.Exists(configPath))
                {
                    m_log.DebugFormat("UnitTestConfigParser::ReadConfig - Load file path ({0})", configPath);
                    m_jsonString = File.ReadAllText(configPath);
                }

                m_log.DebugFormat("UnitTestConfigParser::ReadConfig - config json : {0}", m_jsonString);

                Dictionary<string, Object> jsonDict = JsonConvert.DeserializeObject<Dictionary<string, Object>>(m_jsonString);

                // The UnitTest value must be a JSON object for this cast to succeed.
                ParseConfigValues((JObject)jsonDict[CONFIG_KEY]);
            }
            catch (BaseApiError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.GENERAL_ERROR, "Initial UnitTestConfigParser error, failed to read config file", e);
            }
        }

        /// <summary>
        /// Set config settings to m_property
        /// </summary>
        public void ParseConfigValues(JObject properties)
        {
            m_log.Debug(">>");
            try
            {
                // Clearing first means a second call replaces the previous settings instead of
                // adding to them.
                m_configValues.Clear();
                foreach (KeyValuePair<string, JToken> keyValue in properties)
                {
                    //Parse keyValue element by element(key/value)
                    m_configValues.Add(keyValue.Key, keyValue.Value);
                }
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.GENERAL_ERROR, "Cannot config value from the config file", e);
            }
        }

        /// <summary>
        /// Return Config Values
        /// </summary>
        public Dictionary<string, Object> GetConfigValues()
        {
            return m_configValues;
        }

        /// <summary>
        /// Keeps everything before the first TMLS-Server segment of the assembly directory and
        /// appends a fixed source path. For example, an assembly in X:\w\TMLS-Server\bin gives
        /// X:\w\TMLS-Server\src\TMCM\TMCMExtensibilityFramework\ResfulAPIService\, and ReadConfig
        /// then adds the test folder and file name.
        /// </summary>
        private string GetPathSrcDocumentRoot()
        {
            string cLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string src = "";
            if (cLocation.Contains("TMLS-Server"))
            {
                src = cLocation.Split(new[] { "TMLS-Server" }, StringSplitOptions.None)[0]
                        + @"TMLS-Server\src\TMCM\TMCMExtensibilityFramework\ResfulAPIService\";
            }
            else
            {
                throw new Exception("GetPathSrcDocumentRoot => Path does not contains TMLS-Server.");
            }

            return src;
        }
        #endregion        
    }
}
