/*
 * Command-line tool that registers a PHP runtime, kept under the TMCM install directory, with the
 * local IIS, or removes that registration. Main first calls GetEnvironmentVariables, which fills
 * the static fields (install path, IIS version, site ID and site name) from the registry and from
 * the IIS ADSI site listing. Every later step reads those fields, so that call must come first.
 * The migration mode creates folders, merges php.ini and registers FastCGI; -updateIIS does only
 * the registration, and -rollback only removes it. On IIS 7 and later the changes go through
 * appcmd.exe, run by CommandExecute; on IIS 6 they are made by editing fcgiext.ini. Methods return
 * 0 on success and -500 on failure.
 */
using System;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics;
using System.DirectoryServices;
using System.Collections.Generic;

namespace PHPMigrationTool
{
    class Program
    {
        #region Declearation of variables and constants
        /// <summary>
        /// This default is replaced by the registry HomeDirectory in GetEnvironmentVariables, and
        /// it is the base for every PHP folder, php.ini and php-cgi.exe path below.
        /// </summary>
        static string m_strTMCMPath = @"C:\Program Files (x86)\AlmeZo\Control Manager";
        /// <summary>
        /// -1 marks the version as not yet read; UpdateIISIniFile and RollbackIISSetting treat any
        /// value of 0 or less as incorrect and return -500.
        /// </summary>
        static int m_IISVersion = -1;
        /// <summary>
        /// Kept as a string: it is converted with Convert.ToInt32 when matching IIS sites, and it
        /// is used as is in the IIS 6 key "php:" + ID, e.g. "php:1".
        /// </summary>
        static string m_WebSiteID = "1";
        /// <summary>
        /// Replaced only when a listed site's ID equals m_WebSiteID; the appcmd commands use it as
        /// "&lt;name&gt;/WebApp".
        /// </summary>
        static string m_WebSiteName = "Default Web Site";
        static string m_IISUser = "IIS_IUSRS";
        /// <summary>
        /// Each entry is relative to m_strTMCMPath; "PHP" is listed before its subfolders, although
        /// CreateDirectory would also create missing parents.
        /// </summary>
        static string[] m_strPHPFolders = { "PHP", "DebugLog", "PHP\\upload_tmp_dir", "PHP\\session_tmp_dir" }; // For create folders that below the $TMCM$\. 

        /// <summary>
        /// Shared between CommandExecute and the OutputDataReceived handler, and reset at the start
        /// of each CommandExecute call.
        /// </summary>
        public static StringBuilder strOutput = new StringBuilder("");
        public static StringBuilder strError = new StringBuilder("");
        #endregion

        /// <summary>
        /// Gets web site list.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IEnumerable<WebSite> GetWebSiteList(string path)
        {
            DirectoryEntry dir = new DirectoryEntry(path);
            foreach (DirectoryEntry child in dir.Children)
            {
                // Only IIsWebServer children are sites; other children are skipped.
                if (child.SchemaClassName == "IIsWebServer")
                {
                    // The child name is the numeric site ID, and ServerState is cast from the raw
                    // property value, which ServerState defines for 1 to 7.
                    yield return new WebSite(Convert.ToInt32(child.Name), child.Properties["ServerComment"].Value.ToString(), GetWebSitePath(child), (ServerState)child.Properties["ServerState"].Value);
                }
            }
        }
        /// <summary>
        /// Gets web site path.
        /// </summary>
        /// <param name="IISWebServer"></param>
        /// <returns> </returns>
        public static string GetWebSitePath(DirectoryEntry IISWebServer)
        {
            // Returns the Path of the first IIsWebVirtualDir child in enumeration order, or an
            // empty string if the site has none.
            foreach (DirectoryEntry vdir in IISWebServer.Children)
            {
                if (vdir.SchemaClassName == "IIsWebVirtualDir")
                    return vdir.Properties["Path"].Value.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets environment variables.
        /// </summary>
        /// <returns></returns>
        public static int GetEnvironmentVariables()
        {
            int ret = 0;
            CommonRegistry ComRegistry = new CommonRegistry();
            // Fills m_IISVersion and m_IISUser through ref; a nonzero result stops here before any
            // registry value of the TMCM key is read.
            ret = ComRegistry.GetTmcmIISInfo(ref m_IISVersion, ref m_IISUser);
            if (ret != 0)
            {
                return ret;
            }
            // Both values come from the architecture-dependent TMCM key read by CommonRegistry.
            m_strTMCMPath = ComRegistry.GetTmcmInstallPath();
            m_WebSiteID = ComRegistry.GetTmcmWebSiteID();
            if (string.IsNullOrEmpty(m_strTMCMPath) || string.IsNullOrEmpty(m_WebSiteID))
            {
                Console.WriteLine("Cannot not find registry key of TMCM.");
                return -500;
            }
            // Get list.
            Console.WriteLine("IIS web site list:");
            Console.WriteLine("=======================================================");
            // The listing is printed in full; if no site matches, m_WebSiteName keeps "Default Web
            // Site", and if several match, the last one wins.
            foreach (WebSite site in GetWebSiteList("IIS://localhost/W3SVC"))
            {
                Console.WriteLine("{0}, {1}, {2}, {3}", site.Name, site.ID, site.Status.ToString(), site.PhysicalPath);
                // The ID string is converted on each iteration, so "1" matches the site whose
                // numeric name is 1.
                if (site.ID == Convert.ToInt32(m_WebSiteID))
                {
                    Console.WriteLine("Find corresponding web site ID.");
                    m_WebSiteName = site.Name;
                }
            }
            Console.WriteLine("=======================================================");
            Console.WriteLine("m_strTMCMPath= {0}\nm_IISVersion = {1}\nm_IISUser = {2}\nm_WebSiteID= {3}\nm_WebSiteName= {4}", m_strTMCMPath, m_IISVersion, m_IISUser, m_WebSiteID, m_WebSiteName);
            return ret;
        }

        /// <summary>
        /// Creates PHP folders.
        /// </summary>
        /// <returns></returns>
        public static int CreatePHPFolders()
        {
            int ret = 0;
            // Create folders.
            foreach (string str in m_strPHPFolders)
            {
                string strFolderPath = Path.Combine(m_strTMCMPath, str);
                Console.WriteLine("Checking folder {0} ...", strFolderPath);
                // Existing folders are left as they are, so running the tool again repeats no
                // creation.
                if (!Directory.Exists(strFolderPath))
                {
                    Directory.CreateDirectory(strFolderPath);
                }
            }
            return ret;
        }

        /// <summary>
        /// Receives data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Each e.Data is one line without its terminator, so captured lines are joined with no
            // separator; the final null at end of stream appends nothing.
            strOutput.Append(e.Data);
        }
        /// <summary>
        /// Executes commands.
        /// Command e.g.: "C:\\Windows\\system32" iisreset"
        /// </summary>
        /// <param name="strCommand"></param>
        /// <returns></returns>
        public static int CommandExecute(string strCommand)
        {
            int ret = 0;
            StringBuilder strResult = new StringBuilder("");
            // Resetting the shared builders makes the result below report only this command's
            // output and errors.
            strOutput = new StringBuilder("");
            strError = new StringBuilder("");

            Process p = new Process();
            ProcessStartInfo si = new ProcessStartInfo();
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            si.RedirectStandardError = true;
            si.WindowStyle = ProcessWindowStyle.Hidden;
            si.FileName = "cmd.exe";
            // /C makes cmd.exe run the whole string, including its quoting, and exit afterwards.
            si.Arguments = "/C " + strCommand;
            p.StartInfo = si;
            p.Start();
            // Set event for receiving data.
            p.OutputDataReceived += new DataReceivedEventHandler(OutputDataReceived);
            p.BeginOutputReadLine();
            string strStandardError = string.Empty;
            // ReadToEnd blocks until the child closes stderr, normally when it exits.
            using (StreamReader readError = p.StandardError)
                strStandardError = readError.ReadToEnd();
            // The parameterless WaitForExit also waits for the asynchronous output handler to
            // finish, so strOutput is complete when it is read below.
            p.WaitForExit();
            // A nonzero exit code other than 4213 is recorded as an error with the stderr text;
            // stderr text alone, with an accepted exit code, is not recorded.
            if (p.ExitCode != 0 && p.ExitCode != 4213)
            {
                strError.AppendLine(string.Format("Exit code: {0}, Error message: {1}.", p.ExitCode, strStandardError));
            }
            p.Close();
            p.Dispose();
            // Output the result.
            if (!string.IsNullOrEmpty(strOutput.ToString()))
            {
                strResult.AppendFormat("[Output] {0}\n", strOutput.ToString());
            }
            if (!string.IsNullOrEmpty(strError.ToString()))
            {
                strResult.AppendFormat("[Error] {0}\n", strError.ToString());
                // -500 is returned only when strError holds text, which happens only through the
                // exit-code check above.
                ret = -500;
            }
            Console.WriteLine("{0}", strResult.ToString());
            return ret;
        }

        /// <summary>
        /// Updates IIS user setting.
        /// </summary>
        /// <returns></returns>
        public static int UpdateIISIniFile()
        {
            int ret = 0;
            // Removing this tool's existing entries first means the additions below start without
            // them; the result of that removal is ignored.
            RollbackIISSetting();
            // Versions 7 and up use appcmd, versions 1 to 6 edit fcgiext.ini, and any other value,
            // including the initial -1, is an error.
            if (m_IISVersion >= 7)
            {
                string strIISCommand = string.Empty;
                #region IIS7
                // Adds a FastCGI application for <install path>\PHP\php-cgi.exe with 200 instances
                // and 3600-second timeouts; for "C:\CM" the fullPath is 'C:\CM\PHP\php-cgi.exe'.
                strIISCommand = string.Format(Environment.SystemDirectory + "\\inetsrv\\appcmd.exe set config /section:system.webServer/fastCgi /+\"[fullPath='{0}\\PHP\\php-cgi.exe',maxInstances='200',activityTimeout='3600',requestTimeout='3600']\"",
                    m_strTMCMPath);
                Console.WriteLine("IIS7 Command: {0}", strIISCommand);
                if (CommandExecute(strIISCommand) != 0)
                {
                    return -500;
                }
                // set handler
                strIISCommand = string.Format(Environment.SystemDirectory + "\\inetsrv\\appcmd.exe set config \"{0}/WebApp\" /section:system.webServer/handlers /+\"[name='PHP_via_FastCGI_CM',path='*.php',verb='*',modules='FastCgiModule',scriptProcessor='{1}\\PHP\\php-cgi.exe',resourceType='File',requireAccess='Script']\"",
                    m_WebSiteName, m_strTMCMPath);
                // Adds the handler that maps *.php on "<site name>/WebApp" to FastCgiModule with
                // the same php-cgi.exe path; for example, "Default Web Site/WebApp".
                Console.WriteLine("IIS7 Command: {0}", strIISCommand);
                if (CommandExecute(strIISCommand) != 0)
                {
                    return -500;
                }
                // PHPRC
                strIISCommand = string.Format(Environment.SystemDirectory + "\\inetsrv\\appcmd.exe set config  -section:system.webServer/fastCgi /+\"[fullPath='{0}\\PHP\\php-cgi.exe',arguments=''].environmentVariables.[name='PHPRC',value='{1}\\PHP\\']\" /commit:apphost",
                        m_strTMCMPath, m_strTMCMPath);
                // Selects the FastCGI entry by fullPath with empty arguments, matching the entry
                // added above, and sets PHPRC to <install path>\PHP\ so php-cgi reads the php.ini
                // merged by UpdatePHPIniFile. /commit:apphost writes the change to the
                // server-level configuration.
                Console.WriteLine("IIS7 Command: {0}", strIISCommand);
                // Each appcmd step returns -500 on its first failure, leaving the earlier steps
                // applied.
                if (CommandExecute(strIISCommand) != 0)
                {
                    return -500;
                }
                #endregion
            }
            else if (m_IISVersion < 7 && m_IISVersion > 0)
            {
                #region IIS6
                IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();
                // The IIS 6 FastCGI settings live in inetsrv\fcgiext.ini under the system
                // directory, read here with the IniParser library.
                IniParser.Model.IniData data = parser.ReadFile(Path.Combine(Environment.SystemDirectory, "inetsrv\\fcgiext.ini"));

                // No placeholders are used, so the text is the literal result, e.g.
                // "PHP_FCGI_MAX_REQUESTS:10000,PHPRC:C:\CM\PHP\", with the trailing backslash
                // kept.
                string strPHPRC = string.Format("PHP_FCGI_MAX_REQUESTS:10000,PHPRC:" + Path.Combine(m_strTMCMPath, "PHP\\"));
                // Maps the php extension for this site, e.g. "php:1", to the TMCM_PHP_Setting
                // section filled in below.
                data["Types"]["php:" + m_WebSiteID] = "TMCM_PHP_Setting";
                data["TMCM_PHP_Setting"]["ExePath"] = Path.Combine(m_strTMCMPath, "PHP\\php-cgi.exe");
                data["TMCM_PHP_Setting"]["InstanceMaxRequests"] = "10000";
                data["TMCM_PHP_Setting"]["EnvironmentVars"] = strPHPRC;
                data["TMCM_PHP_Setting"]["ActivityTimeout"] = "3600";
                data["TMCM_PHP_Setting"]["RequestTimeout"] = "3600";
                data["TMCM_PHP_Setting"]["MaxInstances"] = "200";

                // Writes the whole parsed file back to the same path.
                parser.WriteFile(Path.Combine(Environment.SystemDirectory, "inetsrv\\fcgiext.ini"), data);
                #endregion
            }
            else
            {
                Console.WriteLine("Error: The IIS version is incorrect({0}).", m_IISVersion);
                ret = -500;
            }

            return ret;
        }
        /// <summary>
        /// Rollbacks IIS reg setting.
        /// </summary>
        /// <returns></returns>
        public static int RollbackIISSetting()
        {
            int ret = 0;
            Console.WriteLine("The IIS version is {0}.", m_IISVersion);
            if (m_IISVersion >= 7)
            {
                string strIISCommand = string.Empty;
                #region IIS7
                // Rollback
                strIISCommand = string.Format(Environment.SystemDirectory + "\\inetsrv\\appcmd.exe set config /section:system.webServer/fastCgi /-\"[fullPath='{0}\\PHP\\php-cgi.exe']\" /commit:apphost",
                    m_strTMCMPath);
                // Removes the FastCGI entry by the same fullPath that UpdateIISIniFile adds, so
                // both paths must stay identical.
                Console.WriteLine("IIS7 Command: {0}", strIISCommand);
                if (CommandExecute(strIISCommand) != 0)
                {
                    return -500;
                }
                // RollBack
                strIISCommand = string.Format(Environment.SystemDirectory + "\\inetsrv\\appcmd.exe set config \"{0}/WebApp\" /section:system.webServer/handlers /-[name='PHP_via_FastCGI_CM']",
                    m_WebSiteName);
                // Removes the handler by the name PHP_via_FastCGI_CM from the same "<site
                // name>/WebApp" path used when adding it.
                Console.WriteLine("IIS7 Command: {0}", strIISCommand);
                if (CommandExecute(strIISCommand) != 0)
                {
                    return -500;
                }
                #endregion
            }
            else if (m_IISVersion < 7 && m_IISVersion > 0)
            {
                #region IIS6
                IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();
                IniParser.Model.IniData data = parser.ReadFile(Path.Combine(Environment.SystemDirectory, "inetsrv\\fcgiext.ini"));

                data["Types"]["php:" + m_WebSiteID] = null;
                // Undoes the Types entry and the TMCM_PHP_Setting section that UpdateIISIniFile
                // writes.
                data.Sections.RemoveSection("TMCM_PHP_Setting");

                parser.WriteFile(Path.Combine(Environment.SystemDirectory, "inetsrv\\fcgiext.ini"), data);
                #endregion
            }
            else
            {
                Console.WriteLine("Error: The IIS version is incorrect({0}).", m_IISVersion);
                ret = -500;
            }
            return ret;
        }
        /// <summary>
        /// Update PHP INI file.
        /// Step 1: Backup closest file.
        /// Step 2: Parse INI settiing.
        /// Step 3: Merge setting.
        /// </summary>
        /// <param name="strPHPIniPath"></param>
        /// <param name="strPHPIniBackupPath"></param>
        /// <returns></returns>
        public static int UpdatePHPIniFile(string strPHPIniPath, string strPHPIniBackupPath)
        {
            int ret = 0;
            string strSrc = strPHPIniPath;
            // strDest is the php.ini inside <install path>\PHP, the folder PHPRC points to.
            string strDest = Path.Combine(m_strTMCMPath, "PHP\\php.ini");

            // The backup folder is created first so that File.Copy into it cannot fail for a
            // missing directory.
            if (!Directory.Exists(Path.GetDirectoryName(strPHPIniBackupPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strPHPIniBackupPath));
            }
            // Backup default php.ini
            if (!File.Exists(strDest))
            {
                // With no php.ini yet, one is seeded from php.ini-production and no backup is
                // made; if that template is also missing, the method stops with -500.
                if (File.Exists(Path.Combine(m_strTMCMPath, "PHP\\php.ini-production")))
                {
                    File.Copy(Path.Combine(m_strTMCMPath, "PHP\\php.ini-production"), strDest);
                }
                else
                {
                    Console.WriteLine("Error: Cannot find '{0}', and cannot create it from '{1}'.", strDest, m_strTMCMPath + "\\PHP\\php.ini-production");
                    ret = -500;
                    return ret;
                }
            }
            else
            {
                // Overwrites any earlier backup at the same path.
                File.Copy(strDest, strPHPIniBackupPath, true);
            }
            // parse
            if (!File.Exists(strSrc))
            {
                Console.WriteLine("Error: Cannot find source php.ini, '{0}'.", strSrc);
                ret = -500;
                return ret;
            }
            IniParser.FileIniDataParser fileParser = new IniParser.FileIniDataParser();
            IniParser.Parser.IniDataParser parser = new IniParser.Parser.IniDataParser();
            // The literal "%TMCM%" in the source text becomes the install path before parsing, so
            // "%TMCM%\DebugLog" becomes "C:\CM\DebugLog" when the path is "C:\CM".
            IniParser.Model.IniData parsedData = parser.Parse(File.ReadAllText(strSrc).Replace("%TMCM%", m_strTMCMPath));
            IniParser.Model.IniData parsedData2 = fileParser.ReadFile(strDest);
            // Merge
            parsedData2.Merge(parsedData);
            // Only strDest is rewritten; the source file is left unchanged.
            fileParser.WriteFile(strDest, parsedData2);
            return ret;
        }

        /// <summary>
        /// Returns 0 on success, otherwise an error code.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static int Main(string[] args)
        {
            // With no arguments, only the usage text is printed, and -500 is returned.
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: PHPMigrationTool.exe -srcIni=[Source path of php.ini] -backup=[Backup path of php.ini]");
                Console.WriteLine("Usage: PHPMigrationTool.exe -rollback");
                Console.WriteLine("Usage: PHPMigrationTool.exe -updateIIS");
                return -500;
            }

            int ret = 0;
            // Get TMCM information.
            ret = GetEnvironmentVariables();
            if (ret != 0)
            {
                return ret;
            }

            // Exceptions from the mode-specific work are caught, printed by message and turned
            // into -500.
            try
            {
                // Gets parameters.
                string strCmd = args[0];
                // The mode is taken only from args[0], and the match is exact and case-sensitive.
                if (strCmd == "-rollback")
                {
                    ret = RollbackIISSetting();
                }
                else if (strCmd == "-updateIIS")
                {
                    ret = UpdateIISIniFile();
                }
                else
                {
                    string strSrcIniValue = string.Empty;
                    string strBackupIniValue = string.Empty;
                    // In migration mode, every argument is scanned for the two prefixes, so their
                    // order does not matter and a later repeat replaces an earlier one.
                    foreach (string ss in args)
                    {
                        string str = ss;
                        if (str.StartsWith("-srcIni="))
                        {
                            strSrcIniValue = str.Substring("-srcIni=".Length);
                        }
                        else if (str.StartsWith("-backup="))
                        {
                            strBackupIniValue = str.Substring("-backup=".Length);
                        }
                    }
                    // Both values are required; e.g. "-srcIni=C:\a\php.ini -backup=C:\b\php.ini".
                    if (string.IsNullOrEmpty(strSrcIniValue) || string.IsNullOrEmpty(strBackupIniValue))
                    {
                        Console.WriteLine("[Error] Invalid parameters.");
                        ret = -500;
                        return ret;
                    }
                    // Create folder for PHP and its execution.
                    ret = CreatePHPFolders();
                    if (ret != 0)
                    {
                        return ret;
                    }
                    // Update php.ini.
                    ret = UpdatePHPIniFile(strSrcIniValue, strBackupIniValue);
                    if (ret != 0)
                    {
                        return ret;
                    }
                    // Update IIS.
                    ret = UpdateIISIniFile();
                    if (ret != 0)
                    {
                        return ret;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: message={0}", e.Message);
                ret = -500;
            }
            // 0 here means every step in the chosen mode succeeded.
            return ret;
        }
    }

    // Web site status code
    public enum ServerState
    {
        /// <summary>
        /// GetWebSiteList casts the raw ServerState value to these members, and the site listing
        /// prints their names.
        /// </summary>
        Starting = 1,
        Started = 2,
        Stopping = 3,
        Stopped = 4,
        Pausing = 5,
        Paused = 6,
        Continuing = 7
    };
}
