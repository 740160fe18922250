/*
 * Removes obsolete installed content under the product home directory: one widget component
 * folder, the SaaS online help folder inside each locale directory under WebResource, and a zipped
 * node_modules archive. Each public method gets the home directory from GetCalledorHomeDirectory,
 * which reads the registry and caches the result per instance. Each public method catches and logs
 * its own exceptions, so the caller carries on. The three removals do not depend on each other and
 * can be called in any order.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using AlmeZo.CALLEDOR.Migration;

namespace AlmeZo.CALLEDOR.Migration80
{
    public class MigrateSysEnv
    {
        private const string PREFIX = "MigWebConfig80";
        private const string REGISTRY_KEY_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS";
        private const string TARGET_WEB_CONFIG_PATH = @"\WebUI\WebApp\web.config";
        /// <summary>
        /// Holds the cached home directory; empty means it has not been read yet.
        /// </summary>
        private string m_calledorHomeDirectory = String.Empty;
        private static ILog m_logger = Logger.Instance;

        private string GetCalledorHomeDirectory()
        {
            m_logger.DebugFormat(
                "[{0}]__{1}__: {2}: Enter Function",
                PREFIX,
                this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                // A non-empty cached value is returned without going to the registry; an empty
                // result is read again on the next call.
                if (String.IsNullOrEmpty(m_calledorHomeDirectory))
                {
                    // Registry.GetValue returns null when the key does not exist, and ToString
                    // then throws; the exception is logged and rethrown.
                    m_calledorHomeDirectory = Registry.GetValue(
                        REGISTRY_KEY_PATH,
                        @"HomeDirectory",
                        String.Empty).ToString();

                    m_logger.DebugFormat(
                        "[{0}]__{1}__: {2}: m_calledorHomeDirectory = {3}",
                        PREFIX,
                        this.GetType().Name,
                        MethodBase.GetCurrentMethod().Name,
                        m_calledorHomeDirectory);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat(
                    "[{0}]__{1}__: {2}: Exception = {3}",
                    PREFIX,
                    this.GetType().Name,
                    MethodBase.GetCurrentMethod().Name,
                    e.ToString());

                // Rethrown so that the calling method's own catch logs it and skips its deletion.
                throw;
            }

            return m_calledorHomeDirectory;
        }

        public void RemoveWCUs()
        {
            m_logger.DebugFormat(
                "[{0}]__{1}__: {2}: Enter Function",
                PREFIX,
                this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                 // Names listed here are folder names under the widget component root; for now
                 // there is one.
                 List<string> wcuNameList = new List<string>();
                 wcuNameList.Add("comOSCE_IACSVRACS");
                 string calledorHome = GetCalledorHomeDirectory();
                 string wcuRootDir = Path.Combine(calledorHome, @"WebUI\WebApp\widget\repository\widgetPool\wp1\widgetComponent");

                 wcuNameList.ForEach(x =>
                 {
                     string wcuFolder = Path.Combine(wcuRootDir, x);
                     // A folder that is already gone is skipped without logging.
                     if (Directory.Exists(wcuFolder))
                     {
                         DirectoryInfo currentDir = new DirectoryInfo(wcuFolder);
                         DeleteDirRecursively(currentDir);
                     }
                 });
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat(
                    "[{0}]__{1}__: {2}: Exception={3}",
                    PREFIX,
                    this.GetType().Name,
                    MethodBase.GetCurrentMethod().Name,
                    e.ToString());
            }

            m_logger.DebugFormat("[{0}]__{1}__: {2}: Leave Function"
                                 , PREFIX
                                 , this.GetType().Name
                                 , MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Works depth-first: for a/b/c, it removes c, then b, then a. Delete(true) on each level
        /// also clears any files left, and a directory that no longer exists returns at once.
        /// </summary>
        private void DeleteDirRecursively(System.IO.DirectoryInfo baseDir)
        {
            if (!baseDir.Exists)
                return;

            foreach (var dir in baseDir.EnumerateDirectories())
            {
                DeleteDirRecursively(dir);
            }
            baseDir.Delete(true);
        }

        public void RemoveSaaSHelpDocument()
        {
            m_logger.DebugFormat(
                "[{0}]__{1}__: {2}: Enter Function",
                PREFIX,
                this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                string calledorHome = this.GetCalledorHomeDirectory();
                // Each direct subdirectory of WebResource is treated as a locale folder; if
                // WebResource is missing, enumerating it throws, and the catch below logs the
                // error.
                string webResourceRootDirPath = Path.Combine(calledorHome, @"WebUI\WebResource\"); 
                DirectoryInfo webResourceRootDir = new DirectoryInfo(webResourceRootDirPath);
                foreach(DirectoryInfo localeDir in webResourceRootDir.EnumerateDirectories())
                {
                    string saasHelpDocumentDirPath = Path.Combine(localeDir.FullName, @"help\calledor_saas_olh\");
                    m_logger.DebugFormat(
                        "[{0}]__{1}__: {2}: saasHelpDocumentDirPath={3}"
                        , PREFIX
                        , this.GetType().Name
                        , MethodBase.GetCurrentMethod().Name
                        , saasHelpDocumentDirPath);

                    // Because the try wraps the whole loop, an exception while deleting one
                    // locale's folder ends the loop, and later locales are left as they are.
                    if(Directory.Exists(saasHelpDocumentDirPath))
                    {
                        Directory.Delete(saasHelpDocumentDirPath, true);
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat(
                    "[{0}]__{1}__: {2}: Exception={3}",
                    PREFIX,
                    this.GetType().Name,
                    MethodBase.GetCurrentMethod().Name,
                    e.ToString());
            }

            m_logger.DebugFormat(
            "[{0}]__{1}__: {2}: Leave Function",
            PREFIX,
            this.GetType().Name,
            MethodBase.GetCurrentMethod().Name);
        }

        public void RemoveNodeModules()
        {
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Enter Function"
                            , PREFIX
                            , this.GetType().Name
                            , MethodBase.GetCurrentMethod().Name);
            
            try
            {
                var calledorHome = this.GetCalledorHomeDirectory();

                // Only the zip archive is deleted; a missing file is skipped.
                var nmZip = Path.Combine(calledorHome, @"WebUI\WebApp\page\node_modules.zip");
                if(File.Exists(nmZip))
                {
                    File.Delete(nmZip);
                }
            }
            catch(Exception e)
            {
                m_logger.ErrorFormat("[{0}]__{1}__: {2}: Exception={3}"
                                        , PREFIX, this.GetType().Name
                                        , MethodBase.GetCurrentMethod().Name
                                        , e.ToString());
            }

            m_logger.DebugFormat("[{0}]__{1}__: {2}: Leave Function"
                                    , PREFIX, this.GetType().Name
                                    , MethodBase.GetCurrentMethod().Name);
        }
    }
}
