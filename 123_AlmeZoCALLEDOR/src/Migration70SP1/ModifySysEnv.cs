/*
 * Holds two separate migration steps that share only the logger and a log prefix. The first moves
 * license .bin files into a lic subfolder of the install directory, grants IIS_IUSRS access there,
 * and then rewrites profile paths in PRRecord.xml to point into that folder. These steps run in
 * that order, and a failure stops the method early, leaving the later steps undone. The second
 * runs a PHP script only when the system configuration turns SaaS mode on. Neither method returns
 * a result, so callers learn of failures only from the log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;
using AlmeZo.CALLEDOR.MigrationJobExecutor.Utils;


using AlmeZo.CALLEDOR.Migration;
using AlmeZo.CALLEDOR.Utilities;

namespace AlmeZo.CALLEDOR.Migration70SP1
{
    public class ModifySysEnv
    {
        /// <summary>
        /// Every log line from this class starts with this tag, followed by the class and method
        /// names.
        /// </summary>
        private const string PREFIX = "MigWebConfig70SP1";
        private readonly ILog m_log = LogManager.GetLogger(typeof(ModifyApplicationPoolMode));

        /// <summary>
        /// Nothing here is wrapped in try/catch, so exceptions from the registry lookup, directory
        /// creation or XML load and save reach the caller.
        /// </summary>
        public void MoveLicenseProfileLocation()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name);

            string strCalledorInstallPath = CommonRegistry.GetCalledorInstallPath();
        
            string strDestLicDir = Path.Combine(strCalledorInstallPath, "lic");
            if (!System.IO.Directory.Exists(strDestLicDir))
            {
                System.IO.Directory.CreateDirectory(strDestLicDir);
            }

            // The files are copied, not moved, so the originals stay in the install folder. /Y
            // overwrites files of the same name already in lic, which lets the step be run again.
            string cmd = string.Format("copy \"{0}\" \"{1}\" /Y", Path.Combine(strCalledorInstallPath, "*.bin"), strDestLicDir);
            var ret = MigUtil.ExecuteCommand(cmd, strCalledorInstallPath, null);
            if (ret.Item1 != 0)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to execute command '{3}'. Error code={4}", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name, cmd, ret.Item1);
                return;
            }

            // (OI)(CI) makes the grant inherit to files and subfolders created later in lic; RX, M
            // and W give read/execute, modify and write.
            cmd = string.Format("icacls \"{0}\" /grant IIS_IUSRS:(OI)(CI)(RX,M,W)", Path.Combine(strCalledorInstallPath, "lic"));
            ret = MigUtil.ExecuteCommand(cmd, strCalledorInstallPath, null);
            if (ret.Item1 != 0)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to execute command '{3}'. Error code={4}", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name, cmd, ret.Item1);
                return;
            }

            // Grants the same rights directly on the .bin files already in lic, without
            // inheritance flags.
            cmd = string.Format("icacls \"{0}\\*.bin\" /grant IIS_IUSRS:(RX,M,W)", Path.Combine(strCalledorInstallPath, "lic"));
            ret = MigUtil.ExecuteCommand(cmd, strCalledorInstallPath, null);
            if (ret.Item1 != 0)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Fail to execute command '{3}'. Error code={4}", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name, cmd, ret.Item1);
                return;
            }

            string strPRRecord = Path.Combine(strCalledorInstallPath, "PRRecord.xml");
            // If the record is missing, the copied files and the permission changes made above
            // remain in place.
            if (!File.Exists(strPRRecord))
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Cannot find '{3}'.", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name, strPRRecord);
                return;
            }


            XDocument xdoc = XDocument.Load(strPRRecord);
            // For each P element named ProfileName, the value keeps only its file name under lic:
            // "C:\X\a.bin" and "a.bin" both become "lic\a.bin". A value that is already
            // "lic\a.bin" stays the same, so running this again changes nothing.
            foreach (XElement e in  xdoc.Descendants("P").Where(el=> (string)el.Attribute("Name") == "ProfileName"))
            {
                e.Attribute("Value").Value = Path.Combine("lic", Path.GetFileName(e.Attribute("Value").Value));
            }
           
            xdoc.Save(strPRRecord);
           
            m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Any exception is caught and logged, so this step never stops the caller.
        /// </summary>
        public void FixDefaultDashboardTabForSaaS()
        {
            m_log.DebugFormat("[{0}]__{1}__: {2}: Enter Function", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                SystemConfigXmlUtil objSysConfig = new SystemConfigXmlUtil();
                string strPHPHome = Path.Combine(Global.GetCalledorHomeDirectory(), @"PHP\");
                string strScriptPath = Path.Combine(Global.GetCalledorHomeDirectory(), @"WebUI\WebApp\widget\adjust_tab.php");

                string strIsEnableSaaS = string.Empty;
                // A failed lookup only produces a warning and execution continues; the script runs
                // only if the out value equals "1".
                if (!objSysConfig.GetValue("m_EnableSaaSMode", out strIsEnableSaaS))
                {
                    m_log.WarnFormat("[{0}]__{1}__: {2}: Fail to get running mode config from SystemConfiguration.xml", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name);
                }

                // Only the exact string "1" enables the script; values like "true" or " 1" skip
                // it.
                if (!string.IsNullOrEmpty(strIsEnableSaaS) && strIsEnableSaaS == "1")
                {
                    string cmd = string.Format("php.exe \"{0}\"", strScriptPath);
                    m_log.DebugFormat("[{0}]__{1}__: {2}: command = {3}", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name, cmd);

                    // PATH and PHPRC both point at the PHP folder, so php.exe and its
                    // configuration are looked up there.
                    var ret = MigUtil.ExecuteCommand(cmd, strPHPHome, new Dictionary<string, string>{ {"PATH", strPHPHome},{"PHPRC", strPHPHome}});
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            m_log.DebugFormat("[{0}]__{1}__: {2}: Leave Function", PREFIX, GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
    }
}
