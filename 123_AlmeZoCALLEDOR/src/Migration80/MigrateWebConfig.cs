/*
 * Edits the installed web.config in place. It makes sure requestFiltering has a verbs list that
 * starts with a clear element and that TRACE and OPTIONS are denied. It then collects the handler
 * paths that match a pattern and passes them, together with "web_service", to
 * MigUtil.AddPassThroughHttpErrors_WebConfig. Run applies both edits to one in-memory XmlDocument
 * and saves once, so if either edit throws, the file on disk is left untouched; errors are logged,
 * not thrown. The home directory is read from the registry once per instance and cached.
 */
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using AlmeZo.CALLEDOR.Migration;

namespace AlmeZo.CALLEDOR.Migration80
{
    public class MigrateWebConfig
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
                // An empty result from the registry is not cached and is read again on the next
                // call.
                if (String.IsNullOrEmpty(m_calledorHomeDirectory))
                {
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

                // Rethrown into Run's catch, so nothing is loaded or saved.
                throw;
            }

            return m_calledorHomeDirectory;
        }

        /// <summary>
        /// Handles three cases: with no verbs element, it creates verbs with a clear child; with
        /// verbs but no clear, it inserts clear as the first child; with both present, it changes
        /// neither. Placing clear first means it removes only inherited verb entries and not the
        /// add entries that follow it.
        /// </summary>
        private void UpdaterequestFiltering(XmlDocument xDoc)
        {
            XmlNode node = xDoc.SelectSingleNode("//configuration/system.webServer/security/requestFiltering/verbs");
            XmlElement ele = null;

            if (node == null)
            {
                // If requestFiltering itself is absent, node is null and AppendChild throws; Run
                // catches this and does not save.
                node = xDoc.SelectSingleNode("//configuration/system.webServer/security/requestFiltering");

                ele = xDoc.CreateElement("verbs");
                node.AppendChild(ele);

                // Finds the verbs element that was just appended, since none existed before.
                node = node.SelectSingleNode("verbs");
                ele = xDoc.CreateElement("clear");
                node.AppendChild(ele);
            }
            else if (node.SelectSingleNode("clear") == null)
            {
                ele = xDoc.CreateElement("clear");
                node.PrependChild(ele);
            }

            // Entries are appended only when missing, so running again reuses the existing TRACE
            // and OPTIONS entries.
            ele = (XmlElement)node.SelectSingleNode("add[@verb='TRACE']");
            if (ele == null)
            {
                ele = xDoc.CreateElement("add");
                ele.SetAttribute("verb", "TRACE");
                node.AppendChild(ele);
            }
            // The attribute is set even on an existing entry, so an OPTIONS entry with
            // allowed="true" ends up as allowed="false".
            ele.SetAttribute("allowed", "false");

            ele = (XmlElement)node.SelectSingleNode("add[@verb='OPTIONS']");
            if (ele == null)
            {
                ele = xDoc.CreateElement("add");
                ele.SetAttribute("verb", "OPTIONS");
                node.AppendChild(ele);
            }
            ele.SetAttribute("allowed", "false");
        }

        private void AddPassThroughHttpErrors(XmlDocument xDoc)
        {
            // Starts with "web_service" so that it is always passed on, whatever the handlers are.
            List<string> webServiceHandlerPathList = new List<string> { "web_service" };
            // Case-insensitive and anchored at the start, with "." matching any one character:
            // "WebApp/osce/x" matches, but "webapp/osce" alone does not.
            Regex reg = new Regex(@"^webapp\/osce.", RegexOptions.IgnoreCase);

            XmlNodeList xWebServerHandlerList = xDoc.SelectNodes("//configuration/system.webServer/handlers/add");
            for (var i = 0; i < xWebServerHandlerList.Count; i++)
            {
                m_logger.DebugFormat(
                    "[{0}]__{1}__: {2}: Handler's path={3}",
                    PREFIX,
                    this.GetType().Name,
                    MethodBase.GetCurrentMethod().Name,
                    xWebServerHandlerList[i].Attributes["path"].Value.Trim());

                // The duplicate check compares trimmed paths exactly and is case-sensitive, so
                // paths that differ only in case are both added.
                if (reg.IsMatch(xWebServerHandlerList[i].Attributes["path"].Value.Trim()) == true &&
                    webServiceHandlerPathList.Exists(p => p == xWebServerHandlerList[i].Attributes["path"].Value.Trim()) == false)
                {
                    webServiceHandlerPathList.Add(xWebServerHandlerList[i].Attributes["path"].Value.Trim());
                }
            }

            AlmeZo.CALLEDOR.Migration.MigUtil.AddPassThroughHttpErrors_WebConfig(xDoc, webServiceHandlerPathList);
        }

        public void Run()
        {
            m_logger.DebugFormat(
                "[{0}]__{1}__: {2}: Enter Function",
                PREFIX,
                this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                string calledorHomeDirectory = this.GetCalledorHomeDirectory();
                // Plain concatenation: the relative path already begins with a backslash, so the
                // home directory is joined without a separator.
                string targetWebConfigFilePath = calledorHomeDirectory + TARGET_WEB_CONFIG_PATH;

                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(targetWebConfigFilePath);
                UpdaterequestFiltering(xDoc);
                AddPassThroughHttpErrors(xDoc);
                // Writes back to the same path and is reached only after both edits succeed.
                xDoc.Save(targetWebConfigFilePath);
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
        }
    }
}
