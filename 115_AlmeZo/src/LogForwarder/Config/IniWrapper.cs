using System;
using System.Collections.Generic;
using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;


namespace LogForwarder.Config
{
    internal class IniWrapper
    {
        #region protected members
        protected LogForwarder.Utilities.IniFile ConfigFile;
        #endregion

        #region private members
        /// <summary>
        /// file name, giving the target ini that want to read/write
        /// </summary>
        private string _strFileName;
        #endregion

        #region working directory
        /// <summary>
        /// Shared by every IniWrapper and captured once at type load. New instances pick up any
        /// later assignment to WorkingDir.
        /// </summary>
        private static string strWorkingDir = System.IO.Directory.GetCurrentDirectory();

        private static string _defaultWorkingDir = null;
        public static string DefaultWorkingDir
        {
            get 
            {
                // The cached value is filled but never read; the root path is loaded again from
                // the system configuration XML on every access.
                if (string.IsNullOrEmpty(_defaultWorkingDir))
                {
                    _defaultWorkingDir = GetCALLEDORRootPath();

                }
                return System.IO.Path.Combine(GetCALLEDORRootPath(), @"WebUI\WebApp\App_Data\LogForwarder");
            }
        }

        private static string GetCALLEDORRootPath()
        {
            SystemConfigurationXmlWrapper xml = new SystemConfigurationXmlWrapper(true);
            ((XmlWrapper)xml).LoadFromFile(string.Empty);
            return xml.GetValueByParameterName("m_strTMS_InstallPath");
        }

        /// <summary>
        /// attribute, directory in which the ini file is located
        /// </summary>
        public static string WorkingDir
        {
            get { return strWorkingDir; }
            set { strWorkingDir = value; }
        }
        #endregion workingdirectory

        /// <summary>
        /// Constructor, giving the initial ini file name
        /// </summary>
        /// <param name="strFileName"></param>
        public IniWrapper(string strFileName)
        {
            _strFileName = strFileName;


            // The full path is fixed at construction, so changing WorkingDir afterwards does not
            // move an existing instance.
            ConfigFile = new LogForwarder.Utilities.IniFile(strWorkingDir + @"\" + _strFileName);
        }

        /// <summary>
        /// Desposer, a function will be called when this object is no longer used.
        /// </summary>
        ~IniWrapper()
        {
        }

        /// <summary>
        /// attribue, giving the path of ini file 
        /// </summary>
        public string ConfigFilePath
        {
            get
            {
                return ConfigFile.FileName;
            }
        }

        /// <summary>
        /// check target ini file exists or not, mainly for other user, e.g. sample
        /// </summary>
        /// <returns>true, if file exsits; otherwise, false</returns>
        public bool IsFileExist()
        {
            return ConfigFile.CheckFileExist();
        }


        /// <summary>
        /// read a string value under specifed section and key
        /// </summary>
        /// <param name="section">target section that want to read</param>
        /// <param name="key">target key that want to read</param>
        /// <param name="value">a output sting argument that carries the value</param>
        /// <returns></returns>
        public bool GetValue(string section, string key, ref string value)
        {
            // Always returns true; a missing key gives an empty string, which the caller cannot
            // tell apart from an empty value.
            value = ConfigFile.IniReadValue(section, key);
            return true;
        }

        /// <summary>
        /// read a int value uner specifed section and key
        /// </summary>
        /// <param name="section">target section that want to read</param>
        /// <param name="key">target key that want to read</param>
        /// <param name="value">a output sting argument that carries the value</param>
        /// <returns></returns>
        public bool GetIntValue(string section, string key, ref int value)
        {
            // An empty or non-numeric value returns false and sets value to 0.
            return int.TryParse(ConfigFile.IniReadValue(section, key), out value);
        }


        /// <summary>
        /// write a pair of key-value under specifed section
        /// </summary>
        /// <param name="section">target section that want to write</param>
        /// <param name="key">key that want to write</param>
        /// <param name="value">value that want to write</param>
        /// <returns></returns>
        public bool SetValue(string section, string key, string value)
        {

            if (ConfigFile.IniWriteValue(section, key, value))
            {
                return true;
            }
            else
            {
                Logger.Instance.ErrorFormat("[Write action failed] File : {0}, Section : {1}, Key : {2}, Value : {3}", ConfigFile.FileName, section, key, value);
                return false;
            }
        }

        public int GetAllKeyValue(string section, out string[] keys, out string[] values)
        {
            return ConfigFile.GetAllKeyValues(section, out keys, out values);
        }

        public int GetAllSectionNames(out string[] sections)
        {
            return ConfigFile.GetAllSectionNames(out sections);
        }

        public void AppendNewSetting()
        {
            ConfigFile.AppendNewLine("");
            // Appends a blank line and then a ';' comment line of 50 '=' characters as a visual
            // divider.
            string separator = string.Format(";{0}", new string('=',KernelConstant.KERNEL_INI_APPEND_NEW_LINE_LENGHT) );
            ConfigFile.AppendNewLine(separator);
        }

        public void GetAllKeyValueWithSession(ref Dictionary<string, string> dictRet)
        {
            Logger.Instance.DebugFormat(">>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            if (ConfigFile.CheckFileExist())
            {
                string[] sections;
                int count = ConfigFile.GetAllSectionNames(out sections);
                Logger.Instance.InfoFormat("Total {0} session(s).", count);
                foreach (var session in sections)
                {
                    string[] keys;
                    string[] values;

                    int keyValueCount = ConfigFile.GetAllKeyValues(session, out keys, out values);
                    for (int index = 0; index < keyValueCount; index++)
                    {
                        // Keys are lower-cased as "section.key", so lookups into this map must use
                        // lower case. Identical keys under different sections stay distinct.
                        string tmpKeyString = string.Format("{0}.{1}", session.ToLower(), keys[index].ToLower());
                        dictRet[tmpKeyString] = values[index];
                    }
                }
            }
            else
            {
                Logger.Instance.ErrorFormat("Config file does not exist, path = {0}", ConfigFile.FileName);
            }
            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public void GetAllKeyValue(ref Dictionary<string, string> dictRet)
        {
            Logger.Instance.DebugFormat(">>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            if (ConfigFile.CheckFileExist())
            {
                string[] sections;
                int count = ConfigFile.GetAllSectionNames(out sections);
                Logger.Instance.InfoFormat("Total {0} session(s).", count);
                foreach (var session in sections)
                {
                    string[] keys;
                    string[] values;
                    int keyValueCount = ConfigFile.GetAllKeyValues(session, out keys, out values);
                    for (int index = 0; index < keyValueCount; index++)
                    {
                        // Unlike the version above, keys are not qualified by section or
                        // lower-cased, so a key repeated across sections keeps the value from the
                        // last section read.
                        dictRet[keys[index]] = values[index];
                    }
                }
            }
            else
            {
                Logger.Instance.ErrorFormat("Config file does not exist, path = {0}", ConfigFile.FileName);
            }
            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }


        /// <summary>
        /// Get Key to its section mapping
        /// </summary>
        /// <param name="KeySectionMap"></param>
        public void GetKeySectionNameMap(ref Dictionary<string, string> KeySectionMap)
        {
            Logger.Instance.DebugFormat(">>>> Enter {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            if (ConfigFile.CheckFileExist())
            {
                string[] sections;
                int count = ConfigFile.GetAllSectionNames(out sections);
                Logger.Instance.InfoFormat("Total {0} session(s).", count);
                foreach (var session in sections)
                {
                    string[] keys;
                    string[] values;
                    int keyValueCount = ConfigFile.GetAllKeyValues(session, out keys, out values);
                    for (int index = 0; index < keyValueCount; index++)
                    {
                        // The last section containing a key wins, so a duplicate key in a later
                        // section is the one that writes will target.
                        KeySectionMap[keys[index]] = session;
                    }
                }
            }
            else
            {
                Logger.Instance.ErrorFormat("Config file does not exist, path = {0}", ConfigFile.FileName);
            }
            Logger.Instance.DebugFormat("<<<< Leave {0}.{1}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }


    } // end of class IniWrapper
} // end of namespace LogForwarder.Config
