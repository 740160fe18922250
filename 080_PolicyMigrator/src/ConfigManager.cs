/*
 * Reads and writes the ProductType value in the [Settings] section of an INI-style configuration
 * file through the Win32 profile-string calls declared in Global. Each failure is logged and then
 * reported as an IOException carrying user-facing text.
 */
using System.IO;
using System.Text;

namespace PolicyMigrator
{
    public class ConfigManager
    {
        public string FilePath
        {
            get
            {
                return m_filePath;
            }

            set
            {
                m_filePath = value;
            }
        }

        private string m_filePath = string.Empty;
        
        public ConfigManager(string filePath)
        {
            m_filePath = filePath;
        }

        public string GetProductTypeFromConfig()
        {
            Logger.Instance.Debug("The config file path: " + m_filePath);

            if (!File.Exists(m_filePath))
            {
                Logger.Instance.Error("The config file doesn't exist.");
                throw new IOException("Unable to export policies. Verify that the configuration file exists and try again.");
            }

            // The buffer holds 64 characters including the terminator, so a longer value comes
            // back cut short. An empty result is treated as failure whether the key is missing or
            // the call failed, since both leave the empty default.
            StringBuilder sb = new StringBuilder(64);
            Global.GetPrivateProfileString("Settings", "ProductType", string.Empty, sb, 64, m_filePath);
            string productType =  sb.ToString();
            if(productType == string.Empty)
            {
                Logger.Instance.Error("Call Win32API GetPrivateProfileString() failed");
                throw new IOException("Unable to export policies. The configuration file is not valid. Refer to the User Guide for this tool to troubleshoot the configuration file.");
            }

            return productType;
        }

        public void SetProductTypeToConfig(string productType)
        {
            Logger.Instance.Debug("The config file path: " + m_filePath);

            // Unlike the read path, no existence check is made first; the Win32 call itself
            // creates the file, section or key when absent.
            if (!Global.WritePrivateProfileString("Settings", "ProductType", productType, m_filePath))
            {
                Logger.Instance.Error("Call Win32API WritePrivateProfileString() failed");
                throw new IOException("Unable to write the product ID into the configuration file. Check the debug logs for detailed information.");
            }
        }
    }
}
