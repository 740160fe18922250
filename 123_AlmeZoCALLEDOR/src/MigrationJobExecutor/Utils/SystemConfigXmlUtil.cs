// Written from its callers in 123 (the Utils folder of this program is absent): SystemConfigXmlUtil joins
// 151's SystemConfigurationXmlWrapper (<Home>\SystemConfiguration.xml); Global gives the product home.
using System;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.MigrationJobExecutor.Utils
{
    public class SystemConfigXmlUtil
    {
        readonly SystemConfigurationXmlWrapper m_xml = new SystemConfigurationXmlWrapper();

        public bool GetValue(string name, out string value)
        {
            value = string.Empty;
            try { m_xml.LoadFromFile(); value = m_xml.GetValueByParameterName(name); return true; }
            catch (Exception) { return false; }
        }

        public bool SetValue(string name, string value)
        {
            try { m_xml.LoadFromFile(); m_xml.SetValueByName(name, value); return true; }
            catch (Exception) { return false; }
        }
    }

    public static class Global
    {
        public static string GetCalledorHomeDirectory()
        {
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "HomeDirectory", string.Empty) as string ?? string.Empty;
        }
    }
}

namespace AlmeZo.CALLEDOR.MigrationJobExecutor.MigrateJob70SP1
{
    /// <summary>Written from its caller (Migrate_DateTimeFormat): the date-time format it writes into SystemConfiguration.xml.</summary>
    public static class MigrateJob70SP1_SysConfig
    {
        public static string m_strDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
