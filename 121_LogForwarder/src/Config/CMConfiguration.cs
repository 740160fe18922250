/*
 * Reads product settings from the local machine registry and defines the application configuration
 * section that maps log formats to keys. CMConfiguration picks a registry home path from the
 * processor architecture, appends the TVCS subkey, and returns trimmed string values from
 * HKEY_LOCAL_MACHINE, with an empty string when the key or value is missing. FormatConfiguration
 * holds a required FormatCollection of Format elements, keyed by their DefaultKey, and each
 * FormatElement's Key chooses between its CEF key and default key from a flag on
 * LogForwarderDaemon.
 */
namespace LogForwarder.Config
{
    using System;
    using System.Configuration;
    public class CMConfiguration
    {
        /// <summary>
        /// Uses the plain SOFTWARE path when PROCESSOR_ARCHITECTURE is exactly "x86", and the
        /// Wow6432Node path otherwise, which is where 64-bit Windows redirects 32-bit registry
        /// views; an unset variable also takes the Wow6432Node branch.
        /// </summary>
        private static string AlmeZo_Home_Registry
        {
            get
            {
                string ostype = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                if (ostype == "x86")
                    return "SOFTWARE\\AlmeZo";
                else
                    return "SOFTWARE\\Wow6432Node\\AlmeZo";
            }
        }

        /// <summary>
        /// Every CM getter below reads from this subkey through the protected GetRegistryValue
        /// overload.
        /// </summary>
        public static string CM_Home_Registry
        {
            get
            {
                return AlmeZo_Home_Registry + "\\TVCS";
            }
        }

        /// <summary>
        /// Returns string.Empty when the subkey cannot be opened or the value is absent, so callers
        /// never get null from a missing entry.
        /// </summary>
        public static string GetRegistryValue(string strHomeDirectory, string key)
        {
            string strRegKeyValue = string.Empty;

            Microsoft.Win32.RegistryKey RegistryKeyObj = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strHomeDirectory);
            if (RegistryKeyObj != null)
            {
                // The stored value must be a string; any other registry type makes this cast
                // throw.
                strRegKeyValue = (string)RegistryKeyObj.GetValue(key, string.Empty);

                RegistryKeyObj.Close();
            }

            return strRegKeyValue;
        }

        /// <summary>
        /// Trims the result, so a value of only whitespace counts as empty for IsCMServer.
        /// </summary>
        protected static string GetRegistryValue(string key)
        {
            return GetRegistryValue(CM_Home_Registry, key).Trim();
        }

        public static string GetCMVersion()
        {
            return GetRegistryValue("MenuVersion");
        }

        public static string GetCMServicePackVersion()
        {
            return GetRegistryValue("ServicePackVersion");
        }
        
        /// <summary>
        /// True only when MenuVersion exists under the home subkey and is not blank after trimming.
        /// </summary>
        public static bool IsCMServer()
        {
            return GetCMVersion() != string.Empty;
        }

        public static string GetCMLanguage()
        {
            return GetRegistryValue("Language");
        }

        public static string GetCMHomePath()
        {
            return GetRegistryValue("HomeDirectory");
        }

        public static string GetCMWebAddress()
        {
            return GetRegistryValue("WebAddress");
        }
    }

    /// <summary>
    /// Properties are added in code in the constructor as well as by attribute, so Formats resolves
    /// through the static formatsElement descriptor.
    /// </summary>
    public class FormatConfiguration : ConfigurationSection
    {
        public FormatConfiguration()
        {
            this.Properties.Add(formatsElement);
        }

        [ConfigurationProperty("Formats", IsRequired = true)]
        public FormatCollection Formats
        {
            get { return (FormatCollection)this[formatsElement]; }
        }

        private static readonly ConfigurationProperty formatsElement =
              new ConfigurationProperty("Formats",
              typeof(FormatCollection), null, ConfigurationPropertyOptions.IsRequired);
    }

    /// <summary>
    /// One Format entry; Key is the value the rest of the program uses, while Default_Key also
    /// serves as the collection key.
    /// </summary>
    public class FormatElement : ConfigurationElement
    {
        /// <summary>
        /// ALL is 3, the bitwise OR of CEF (1) and TMCM (2).
        /// </summary>
        public enum LOG_FORMAT
        {
            CEF = 1,
            TMCM = 2,
            ALL = 3
        }

        public FormatElement()
        {
            this.Properties.Add(CEFFormat);
            this.Properties.Add(LogFormat);
        }

        [ConfigurationProperty("DefaultKey", IsRequired = true)]
        public string Default_Key
        {
            get { return (string)this[DefaultFormat]; }
        }

        [ConfigurationProperty("CEFKey", IsRequired = true)]
        public string CEF_Key
        {
            get { return (string)this[CEFFormat]; }
        }

        public string TMCM_Key
        {
            get { return Default_Key; }
        }

        /// <summary>
        /// When the LogSupportted attribute is omitted, the LogFormat descriptor supplies ALL.
        /// </summary>
        [ConfigurationProperty("LogSupportted", IsRequired = false)]
        public LOG_FORMAT Log_Supportted
        {
            get { return (LOG_FORMAT)this[LogFormat]; }
        }

        /// <summary>
        /// Reads the daemon-wide CEF flag on each access, so the same element can yield a different
        /// key after that flag changes.
        /// </summary>
        public string Key
        {
            get
            {
                if (LogForwarderDaemon.IsCEFFormatSupportted)
                    return CEF_Key;
                else
                    return TMCM_Key;
            }
        }

        private static readonly ConfigurationProperty DefaultFormat =
            new ConfigurationProperty("DefaultKey",
            typeof(string), string.Empty, ConfigurationPropertyOptions.IsRequired);
        
        private static readonly ConfigurationProperty CEFFormat =
            new ConfigurationProperty("CEFKey",
            typeof(string), string.Empty, ConfigurationPropertyOptions.IsRequired);

        private static readonly ConfigurationProperty LogFormat =
                    new ConfigurationProperty("LogSupportted",
                        typeof(LOG_FORMAT), LOG_FORMAT.ALL, ConfigurationPropertyOptions.None);
    }

    /// <summary>
    /// BasicMap with AddItemName "Format" lets entries appear as Format elements directly, with no
    /// add, remove or clear tags.
    /// </summary>
    [ConfigurationCollection(typeof(FormatElement),
        AddItemName = "Format",
        CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class FormatCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new FormatElement();
        }
        /// <summary>
        /// Return : the default key without enclosing letter '[' and ']'
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Entries are identified by DefaultKey, so two Format elements with the same
            // DefaultKey map to one entry.
            return ((FormatElement)element).Default_Key;
        }
        public FormatElement this[int index]
        {
            get
            {
                return BaseGet(index) as FormatElement;
            }
        }
        
        /// <summary>
        /// Hides the base string indexer; BaseGet returns null for an unknown key, which IsExist
        /// relies on.
        /// </summary>
        new public FormatElement this[string name]
        {
            get
            {
                return (FormatElement)BaseGet(name);
            }
        }
        
        /// <param name="field">the key of the specified value</param>
        public bool IsExist(string field)
        {
            if (this[field] == null)
                return false;
            else
                return true;
        }

        /// <param name="field">the key of the specified value</param>
        public bool IsNotExist(string field)
        {
            return !IsExist(field);
        }
    }
}
