/*
 * Reads this product's registry key under HKEY_LOCAL_MACHINE in the 32-bit registry view. It
 * returns the install folder from the key's HomeDirectory value, and it exports the whole key to a
 * .reg file by running regedit /E. The constructor opens the key read-only once, and both methods
 * use that key.
 */
using System;
using Microsoft.Win32;

namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities
{
    public class CALLEDORRegistry
    {
        private const string CALLEDOR_REG_KEY_ROOT_PATH = @"SOFTWARE\AlmeZo\TVCS";
        private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(CALLEDORRegistry));

        private RegistryKey m_RegRoot = null;

        public CALLEDORRegistry()
        {
           // The key must exist, because OpenSubKey returns null for a missing key and both
           // methods then fail when they use m_RegRoot.
           m_RegRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(CALLEDOR_REG_KEY_ROOT_PATH,false);
        }

        public string GetCALLEDORInstallPath()
        {
            // If HomeDirectory is absent, the hard-coded default folder is returned instead.
            return (string)m_RegRoot.GetValue("HomeDirectory", @"C:\Program Files (x86)\AlmeZo\Control Manager");
        }


        public void ExportCALLEDORRegistry(string strRegFilePath)
        {
            m_log.DebugFormat("ExportCALLEDORRegistry: ExportCALLEDORRegistry() >>>");

            string strRegKeyPath = m_RegRoot.Name;

            //In OS64, we need to export registry to 32 bits registry because CALLEDOR is a 32 bits application
            if( Environment.Is64BitOperatingSystem )
            {
                // Name carries no view, so SOFTWARE\AlmeZo\TVCS is rewritten as
                // SOFTWARE\WOW6432Node\AlmeZo\TVCS so that regedit exports the 32-bit copy.
                strRegKeyPath = strRegKeyPath.Replace(@"HKEY_LOCAL_MACHINE\SOFTWARE\", @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\");
            }
                
           
            m_log.DebugFormat("ExportCALLEDORRegistry: Export registry '{0}' to file '{1}'", strRegKeyPath, strRegFilePath);
            // A null path becomes empty, and double quotes are removed so the path cannot close
            // its quoted argument early.
            string strSafeRegFilePath = (strRegFilePath ?? string.Empty).Replace("\"", string.Empty);
            string strCmd = string.Format("regedit.exe /E \"{0}\" {1}", strSafeRegFilePath, strRegKeyPath);

            string strPath = AppContext.BaseDirectory;

            //Currently, we run regedit.exe to export registry
            MiscUtility miscUtility = new MiscUtility();
            int result = miscUtility.ExecuteCommand(strCmd, strPath, null);

            // Any nonzero result from the command is turned into an exception that reaches the
            // caller.
            if(result !=0)
            {
                m_log.ErrorFormat( "ExportCALLEDORRegistry: Fail to export CALLEDOR registry to '{0}', error code={1}.", strRegFilePath, result);

                throw new Exception( string.Format("Fail to export CALLEDOR registry to '{0}'", strRegFilePath));
                
            }
            
              
            m_log.DebugFormat("ExportCALLEDORRegistry: ExportCALLEDORRegistry() <<<");
        }



    }



}
