/*
 * Maps an XML configuration section onto typed objects: the section carries a required name, an
 * optional type and an Entries collection whose child tags are named ADSetting. The collection
 * builds one ADSettingEle per tag, keys it by its Server value and lets callers read entries by
 * position. Each entry holds server, user, password and two switch values, all as strings.
 */
using System.Configuration;

namespace AlmeZo.CALLEDOR.ADSyncAgentTool
{
    public class ADSettingsSection : ConfigurationSection
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return this["name"] as string; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("type", IsRequired = false)]
        public string Type
        {
            get { return this["type"] as string; }
            set { this["type"] = value; }
        }

        /// <summary>
        /// The collection is stored under the Entries tag, and each child tag is named ADSetting
        /// instead of the default add.
        /// </summary>
        [ConfigurationProperty("Entries")]
        [ConfigurationCollection(typeof(ADSettingEle), AddItemName = "ADSetting")]
        public ADSettingCollection Entries
        {
            get { return this["Entries"] as ADSettingCollection; }
        }
    }

    public class ADSettingEle : ConfigurationElement
    {
        [ConfigurationProperty("Server", IsRequired = true)]
        public string Server
        {
            get { return this["Server"] as string; }
            set { this["Server"] = value; }
        }

        [ConfigurationProperty("User", IsRequired = true)]
        public string User
        {
            get { return this["User"] as string; }
            set { this["User"] = value; }
        }

        [ConfigurationProperty("Password", IsRequired = true)]
        public string Password
        {
            get { return this["Password"] as string; }
            set { this["Password"] = value; }
        }

        /// <summary>
        /// EnableGC and EnableSSL are read as raw strings, so turning them into flags is left to
        /// the code that reads them; being required, a missing attribute fails validation when the
        /// section loads.
        /// </summary>
        [ConfigurationProperty("EnableGC", IsRequired = true)]
        public string EnableGC
        {
            get { return this["EnableGC"] as string; }
            set { this["EnableGC"] = value; }
        }

        [ConfigurationProperty("EnableSSL", IsRequired = true)]
        public string EnableSSL
        {
            get { return this["EnableSSL"] as string; }
            set { this["EnableSSL"] = value; }
        }
    }

    public class ADSettingCollection : ConfigurationElementCollection
    {
        #region Overriding implementation
        protected override ConfigurationElement CreateNewElement()
        {
            return new ADSettingEle();
        }

        /// <summary>
        /// Server is the key, so entries are told apart by server, and two ADSetting tags with the
        /// same Server value map to the same key.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as ADSettingEle).Server;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Index 0 is the first ADSetting entry in the collection.
        /// </summary>
        public ADSettingEle this[int index]
        {
            get { return BaseGet(index) as ADSettingEle; }
        }
        #endregion
    }
}
