using log4net;
using Microsoft.Win32;
using System.DirectoryServices;

namespace AlmeZo.CALLEDOR.Migration
{
    public class MigrateIISConfig
    {
        private static ILog m_log = Logger.Instance;
        private static string m_dbg = "MigrateIISConfig";

        //20190808: Migration in machine which cannot connect to internet also Timeout
        public void RevertToParentHandlerMapping()
        {
            // Falls back to "1" when the value is missing under an existing key, and also when the
            // key itself is absent, where GetValue returns null.
            string iisSiteName = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "WebSite", "1") ?? "1").ToString();
            string vDirPath = $@"IIS://localhost/W3SVC/{iisSiteName}/Root/WebApp";
            m_log.InfoFormat("[{0}] vDirPath = {1}", m_dbg, vDirPath);
            var vDirEntry = new DirectoryEntry(vDirPath);
            // Clearing ScriptMaps on the WebApp virtual directory removes its own handler
            // mappings, so the inherited ones apply. The change persists only after CommitChanges.
            vDirEntry.Properties["ScriptMaps"].Clear();
            vDirEntry.CommitChanges();
        }
    }
}
