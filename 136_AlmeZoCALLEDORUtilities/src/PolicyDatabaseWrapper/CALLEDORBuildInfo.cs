/*
 * Reads the product version, build, hotfix and SCM update numbers from the local machine registry
 * once, when the object is built, and exposes them as read-only integers. Missing version and
 * build values fall back to fixed defaults, while hotfix values under the HOTFIX subkey count as
 * zero when absent or empty.
 */
using System;
using Microsoft.Win32;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public class CALLEDORBuildInfo
    {
        /// <summary>
        /// Taken from the parsed Version, so the default "6.0" gives Major 6 and Minor 0.
        /// </summary>
        public int MajorVersion
        {
            get
            {
                return calledorVersionInfo_.Major;
            }
        }

        public int MinorVersion
        {
            get
            {
                return calledorVersionInfo_.Minor;
            }
        }

        public int BuildNumber
        {
            get
            {
                return buildNumber_;
            }
        }

        public int SCMUpdateVersion
        {
            get { return SCMUpdateVersion_; }
        }

        public int HotfixVersion
        {
            get
            {
                return HotfixVersion_;
            }
        }

        public CALLEDORBuildInfo()
        {
            string fullPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS\\";
            // Registry.GetValue returns the default only when the value is missing; if the TVCS
            // key itself is absent it returns null, so the default is supplied here as well.
            calledorVersionInfo_ = new Version((string)(Registry.GetValue(fullPath, "Version", "6.0") ?? "6.0"));
            // Convert.ToInt32 accepts either a DWORD or a numeric string value, so with nothing
            // stored the result is 1200.
            buildNumber_ = Convert.ToInt32(Registry.GetValue(fullPath, "BuildVersion", 1200) ?? 1200);
            fullPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS\\HOTFIX";
            // A missing HOTFIX key makes GetValue return null, which IsNullOrEmpty maps to 0, but
            // a DWORD value makes the cast throw and a non-numeric string makes int.Parse throw.
            string dmlHotfixVersion = (string)Registry.GetValue(fullPath, "HotfixVersion", "0");
            HotfixVersion_ = string.IsNullOrEmpty(dmlHotfixVersion) ? 0 : int.Parse(dmlHotfixVersion);
            string dmlSCMUpdateVersion = (string)Registry.GetValue(fullPath, "SCMUpdateVersion", "0");
            SCMUpdateVersion_ = string.IsNullOrEmpty(dmlSCMUpdateVersion) ? 0 : int.Parse(dmlSCMUpdateVersion);
        }

        private Version calledorVersionInfo_;
        private int buildNumber_;
        private int HotfixVersion_;
        private int SCMUpdateVersion_;        
    }
}
