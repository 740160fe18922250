using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.Utilities
{
    /// <summary>
    /// The product's registry values as the libraries call them, joined onto 058's CommonRegistry
    /// (HKLM\SOFTWARE\[Wow6432Node\]AlmeZo\TVCS chosen by OS architecture).
    /// </summary>
    public class CommonRegistry : PHPMigrationTool.CommonRegistry
    {
        /// <summary>HomeDirectory of the product key.</summary>
        public static string GetCalledorInstallPath()
        {
            return new CommonRegistry().GetTmcmInstallPath();
        }

        /// <summary>Version and BuildVersion of the product key (009's DDCloud User-Agent, 069).</summary>
        public static string GetCalledorVersion()
        {
            return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "Version", null);
        }

        public static string GetCalledorBuildNumber()
        {
            return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS", "BuildVersion", null);
        }

        /// <summary>The key the product's processes check on internal IPC: InternalIPCKey under
        /// HKLM\SOFTWARE\AlmeZo\DALVADEX, where the uninstaller (061) reads the key it sends.</summary>
        public static string GetCalledorInternalIPCKey()
        {
            return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\DALVADEX", "InternalIPCKey", null);
        }

        /// <summary>The display version 069's GetProductVersion joins with the build number.</summary>
        public static string GetCalledorDisplayVersion() { return GetCalledorVersion(); }
    }
}
