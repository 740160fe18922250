/*
 * Loads a DLP compliance template XML file into memory and copies its templates, identifiers and
 * severity names into database tables through three updater classes. The constructor parses the
 * main file and reads the server language from the registry; rows taken from that file are tagged
 * with that language. SyncComplianceTemplateSeverityLocalizationMapping reads a mapping file,
 * stores its severity rows and collects the other language codes into listLanguageCodes.
 * SyncLocalizedIdentifiers and SyncLocalizedComplianceTemplates then load one resource file per
 * collected code. If they run before the mapping sync, they find no languages and pass empty lists
 * to the updaters. Within each method, a node that fails to parse is logged and skipped, and a
 * failed table update is logged instead of thrown.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Xml.XPath;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// An instance holds one parsed template document for its lifetime. listLanguageCodes grows
    /// with each mapping sync and is read by both localized sync methods.
    /// </summary>
    public class DlpComplianceTemplateTable
    {
        /// <summary>
        /// The XPath document for the DLP compliance template file.
        /// </summary>
        private readonly XPathDocument m_xDlpClc;

        /// <summary>
        /// Gets the code page of the language being used by the localized product server.
        /// </summary>
        private readonly string m_strCodePage;

        /// <summary>
        /// The language code list obtained from digital asset template file list.
        /// </summary>
        private List<string> listLanguageCodes;

        /// <summary>
        /// Initializes a new instance of the <see cref="DlpComplianceTemplateTable"/> class.
        /// </summary>
        /// <param name="strDlpClcFile">The path to the file that containing the DLP compliance templates.</param>
        public DlpComplianceTemplateTable(string strDlpClcFile)
        {
            // A missing or unreadable file is not caught here, so the FileStream exception reaches
            // the caller and no instance is created.
            if (strDlpClcFile == null)
            {
                throw new ArgumentNullException();
            }

            // FileShare.ReadWrite allows the file to be open for writing elsewhere while it is
            // read. XPathDocument loads the whole content into memory, so the stream can close
            // when the using block ends.
            using (StreamReader swReader = new StreamReader(new FileStream(strDlpClcFile,
                                                                                          FileMode.Open,
                                                                                          FileAccess.Read,
                                                                                          FileShare.ReadWrite)))
            {                
                m_xDlpClc = new XPathDocument(swReader);
            }

            // Registry.GetValue returns "en_US" when the key exists but has no Language value, and
            // null when the key itself is missing. A non-string value makes the cast throw.
            m_strCodePage = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AlmeZo\TVCS\", "Language", "en_US");
            listLanguageCodes = new List<string>();
        }

        /// <summary>
        /// Synchronizes the compliance templates severity language mappings.
        /// </summary>
        /// <param name="conn">The connection used to access the policy database.</param>
        /// <param name="strMappingFile">The path to the file that contains the mapping information.</param>
        public void SyncComplianceTemplateSeverityLocalizationMapping(SqlConnection conn, string strMappingFile)
        {
            // Only conn is checked; a null strMappingFile fails when the FileStream is
            // constructed.
            if (conn == null)
            {
                throw new ArgumentNullException();
            }

            using (StreamReader swReader = new StreamReader(new FileStream(strMappingFile,
                                                                                          FileMode.Open,
                                                                                          FileAccess.Read,
                                                                                          FileShare.ReadWrite)))
            {
                List<SeverityMapping> listSeverityMappings = new List<SeverityMapping>();

                XPathDocument xDoc = new XPathDocument(swReader);

                // Each Language element is one language code; its Type attribute is both the code
                // and the key used to find its Severity children.
                XPathNodeIterator nodeIter = xDoc.CreateNavigator().Select("/ComplianceTemplateSeverityLocalizationMapping/Language");

                if (nodeIter == null)
                {
                    return;
                }

                while (nodeIter.MoveNext())
                {
                    try
                    {
                        string language = nodeIter.Current.GetAttribute("Type", "");
                        // Ignore default(en-us) language file
                        if (language != m_strCodePage)
                        {
                            listLanguageCodes.Add(language);
                        }
                        // The language value is placed inside the XPath predicate, so this selects
                        // only the Severity children of the Language element whose Type matches.
                        string strXPath = String.Format("/ComplianceTemplateSeverityLocalizationMapping/Language[@Type='{0}']/Severity", language);
                        XPathNodeIterator severityNodeIter = xDoc.CreateNavigator().Select(strXPath);
                        while (severityNodeIter.MoveNext())
                        {
                            SeverityMapping severityMapping = new SeverityMapping();

                            severityMapping.Language = language;
                            severityMapping.Severity = severityNodeIter.Current.GetAttribute("DisplayName", "");
                            // int.Parse throws on a non-numeric ID. That ends this language's loop
                            // through the catch below, but rows already added for it and its
                            // language code stay in the lists.
                            severityMapping.Code = int.Parse(severityNodeIter.Current.GetAttribute("ID", ""));

                            listSeverityMappings.Add(severityMapping);
                        }
                        
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionSeverityLocalizationMapping for {0}", nodeIter.Current.OuterXml);
                        Logger.Instance.Warn(e);
                    }
                }

                // All mappings from all languages are written in one pass after parsing ends. A
                // database error here is logged and not rethrown, so callers get no failure
                // signal.
                try
                {
                    this.UpdateComplianceTemplateSeverityLocalizationMappingTable(conn, listSeverityMappings);
                }
                catch (Exception e)
                {
                    Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionSeverityLocalizationMapping");
                    Logger.Instance.Warn(e);
                }
            }
        }

        /// <summary>
        /// Synchronizes the compliance templates against the database.
        /// </summary>
        /// <param name="conn">The connection to the database.</param>
        public void SyncComplianceTemplates(SqlConnection conn)
        {
            if (conn == null)
            {
                throw new ArgumentNullException();
            }

            // The leading "//" matches template elements anywhere under any complianceTemplates
            // element in the main file.
            XPathNodeIterator nodeIter = m_xDlpClc.CreateNavigator().Select("//complianceTemplates/template");

            if (nodeIter == null)
            {
                return;
            }

            List<DlpComplianceTemplate> listDlpComplianceTemplates = new List<DlpComplianceTemplate>();

            while (nodeIter.MoveNext())
            {
                try
                {
                    DlpComplianceTemplate complianceTemplate = new DlpComplianceTemplate();

                    complianceTemplate.Guid = nodeIter.Current.GetAttribute("name", "");
                    complianceTemplate.Name = nodeIter.Current.GetAttribute("display_name", "");
                    complianceTemplate.Severity = nodeIter.Current.GetAttribute("severity", "");
                    // Rows from the main file are tagged with the registry language; localized
                    // rows from SyncLocalizedComplianceTemplates are tagged with their directory's
                    // language code instead.
                    complianceTemplate.Language = m_strCodePage;
                    listDlpComplianceTemplates.Add(complianceTemplate);
                }
                catch (Exception e)
                {
                    Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionComplianceTemplate for {0}", nodeIter.Current.OuterXml);
                    Logger.Instance.Warn(e);
                }
            }

            try
            {
                // One update call covers every template parsed, including when the list is empty.
                this.UpdateDlpComplianceTemplateTable(conn, listDlpComplianceTemplates);
            }
            catch (Exception e)
            {
                Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionComplianceTemplate");
                Logger.Instance.Warn(e);
            }
        }

        /// <summary>
        /// Synchronizes the identifiers against the database.
        /// </summary>
        /// <param name="conn">The connection to the database.</param>        
        public void SyncIdentifiers(SqlConnection conn)
        {
            if (conn == null)
            {
                throw new ArgumentNullException();
            }

            // Identifiers come from three element kinds, dictionary, entity and fileAttribute,
            // each parsed and written separately. A failed write for one kind does not stop the
            // later kinds.
            XPathNodeIterator nodeIter = m_xDlpClc.CreateNavigator().Select("//digitalAssets/dictionary");

            if (nodeIter == null)
            {
                return;
            }

            List<DlpIdentifier> listDlpIdentifiers = new List<DlpIdentifier>();

            while (nodeIter.MoveNext())
            {
                try
                {
                    DlpIdentifier identifier = new DlpIdentifier();

                    identifier.Guid = nodeIter.Current.GetAttribute("name", "");
                    identifier.Name = nodeIter.Current.GetAttribute("display_name", "");
                    identifier.Language = m_strCodePage;

                    listDlpIdentifiers.Add(identifier);
                }
                catch (Exception e)
                {
                    Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier for {0}", nodeIter.Current.OuterXml);
                    Logger.Instance.Warn(e);
                }
            }

            try
            {
                this.UpdateDlpIdentifierTable(conn, listDlpIdentifiers);
            }
            catch (Exception e)
            {
                Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier");
                Logger.Instance.Warn(e);
            }

            // A new list is made for each kind, so each update call writes only that kind's rows.
            nodeIter = m_xDlpClc.CreateNavigator().Select("//digitalAssets/entity");

            if (nodeIter == null)
            {
                return;
            }
            listDlpIdentifiers = new List<DlpIdentifier>();

            while (nodeIter.MoveNext())
            {
                try
                {
                    DlpIdentifier identifier = new DlpIdentifier();

                    identifier.Guid = nodeIter.Current.GetAttribute("name", "");
                    identifier.Name = nodeIter.Current.GetAttribute("display_name", "");
                    identifier.Language = m_strCodePage;

                    listDlpIdentifiers.Add(identifier);
                }
                catch (Exception e)
                {
                    Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier for {0}", nodeIter.Current.OuterXml);
                    Logger.Instance.Warn(e);
                }
            }

            try
            {
                this.UpdateDlpIdentifierTable(conn, listDlpIdentifiers);
            }
            catch (Exception e)
            {
                Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier");
                Logger.Instance.Warn(e);
            }

            // Same handling for fileAttribute elements as for the two kinds above.
            nodeIter = m_xDlpClc.CreateNavigator().Select("//digitalAssets/fileAttribute");

            if (nodeIter == null)
            {
                return;
            }
            listDlpIdentifiers = new List<DlpIdentifier>();

            while (nodeIter.MoveNext())
            {
                try
                {
                    DlpIdentifier identifier = new DlpIdentifier();

                    identifier.Guid = nodeIter.Current.GetAttribute("name", "");
                    identifier.Name = nodeIter.Current.GetAttribute("display_name", "");
                    identifier.Language = m_strCodePage;

                    listDlpIdentifiers.Add(identifier);
                }
                catch (Exception e)
                {
                    Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier for {0}", nodeIter.Current.OuterXml);
                    Logger.Instance.Warn(e);
                }
            }

            try
            {
                this.UpdateDlpIdentifierTable(conn, listDlpIdentifiers);
            }
            catch (Exception e)
            {
                Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier");
                Logger.Instance.Warn(e);
            }
        }


        /// <summary>
        /// Synchronizes the identifiers against the database for localized language.
        /// </summary>
        /// <param name="conn">The connection to the database.</param>
        /// <param name="strRelatedPath">The path to the file that parent path of DLPComplianceTemplate resource files.</param>
        /// <param name="strTemplateFile">The file name of template resource file under strRelatedPath.</param>
        public void SyncLocalizedIdentifiers(SqlConnection conn, string strRelatedPath, string strTemplateFile)
        {
            // For each collected language it opens strRelatedPath, language and strTemplateFile
            // joined with backslashes, for example "Res", "ja_JP" and "Dlp.xml" giving
            // "Res\ja_JP\Dlp.xml". All three identifier kinds from every language go into one
            // list, which is written with a single update. A missing language file throws out of
            // the method before anything is written.
            if (conn == null)
            {
                throw new ArgumentNullException();
            }

            List<DlpIdentifier> listDlpIdentifiers = new List<DlpIdentifier>();

            // Empty until SyncComplianceTemplateSeverityLocalizationMapping has run; with no
            // codes, an empty list is passed to the updater.
            foreach (String strLanguage in listLanguageCodes)
            {
                using (StreamReader swReader = new StreamReader(new FileStream(String.Format(@"{0}\{1}\{2}",
                                                                                          strRelatedPath,
                                                                                          strLanguage,
                                                                                          strTemplateFile),
                                                                                          FileMode.Open,
                                                                                          FileAccess.Read,
                                                                                          FileShare.ReadWrite)))
                {
                    XPathDocument xDoc = new XPathDocument(swReader);

                    XPathNodeIterator nodeIter = xDoc.CreateNavigator().Select("//digitalAssets/dictionary");

                    if (nodeIter == null)
                    {
                        return;
                    }

                    while (nodeIter.MoveNext())
                    {
                        try
                        {
                            DlpIdentifier identifier = new DlpIdentifier();

                            identifier.Guid = nodeIter.Current.GetAttribute("name", "");
                            identifier.Name = nodeIter.Current.GetAttribute("display_name", "");
                            // Tagged with the directory's language code, not m_strCodePage, so
                            // localized rows stay apart from the base-language rows.
                            identifier.Language = strLanguage;

                            listDlpIdentifiers.Add(identifier);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier for {0}", nodeIter.Current.OuterXml);
                            Logger.Instance.Warn(e);
                        }
                    }

                    nodeIter = xDoc.CreateNavigator().Select("//digitalAssets/entity");

                    if (nodeIter == null)
                    {
                        return;
                    }

                    while (nodeIter.MoveNext())
                    {
                        try
                        {
                            DlpIdentifier identifier = new DlpIdentifier();

                            identifier.Guid = nodeIter.Current.GetAttribute("name", "");
                            identifier.Name = nodeIter.Current.GetAttribute("display_name", "");
                            identifier.Language = strLanguage;

                            listDlpIdentifiers.Add(identifier);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier for {0}", nodeIter.Current.OuterXml);
                            Logger.Instance.Warn(e);
                        }
                    }

                    nodeIter = xDoc.CreateNavigator().Select("//digitalAssets/fileAttribute");

                    if (nodeIter == null)
                    {
                        return;
                    }

                    while (nodeIter.MoveNext())
                    {
                        try
                        {
                            DlpIdentifier identifier = new DlpIdentifier();

                            identifier.Guid = nodeIter.Current.GetAttribute("name", "");
                            identifier.Name = nodeIter.Current.GetAttribute("display_name", "");
                            identifier.Language = strLanguage;

                            listDlpIdentifiers.Add(identifier);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier for {0}", nodeIter.Current.OuterXml);
                            Logger.Instance.Warn(e);
                        }
                    }
                }
            }

            try
            {
                this.UpdateDlpIdentifierTable(conn, listDlpIdentifiers);
            }
            catch (Exception e)
            {
                Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionIdentifier");
                Logger.Instance.Warn(e);
            }
        }


        /// <summary>
        /// Synchronizes the compliance templates against the database for localized language.
        /// </summary>
        /// <param name="conn">The connection to the database.</param>
        /// param name="strRelatedPath">The path to the file that parent path of DLPComplianceTemplate resource files.</param>
        /// <param name="strTemplateFile">The file name of template resource file under strRelatedPath.</param>
        public void SyncLocalizedComplianceTemplates(SqlConnection conn, string strRelatedPath, string strTemplateFile)
        {
            // Follows the same path pattern and language loop as SyncLocalizedIdentifiers, but
            // reads template elements. It collects every language's templates before one table
            // update.
            if (conn == null)
            {
                throw new ArgumentNullException();
            }

            List<DlpComplianceTemplate> listDlpComplianceTemplates = new List<DlpComplianceTemplate>();

            foreach (String strLanguage in listLanguageCodes)
            {
                using (StreamReader swReader = new StreamReader(new FileStream(String.Format(@"{0}\{1}\{2}",
                                                                                          strRelatedPath,
                                                                                          strLanguage,
                                                                                          strTemplateFile),
                                                                                          FileMode.Open,
                                                                                          FileAccess.Read,
                                                                                          FileShare.ReadWrite)))
                {
                    XPathDocument xDoc = new XPathDocument(swReader);

                    XPathNodeIterator nodeIter = xDoc.CreateNavigator().Select("//complianceTemplates/template");

                    if (nodeIter == null)
                    {
                        return;
                    }

                    while (nodeIter.MoveNext())
                    {
                        try
                        {
                            DlpComplianceTemplate complianceTemplate = new DlpComplianceTemplate();

                            complianceTemplate.Guid = nodeIter.Current.GetAttribute("name", "");
                            complianceTemplate.Name = nodeIter.Current.GetAttribute("display_name", "");
                            complianceTemplate.Severity = nodeIter.Current.GetAttribute("severity", "");
                            // The severity attribute is copied as text, as in
                            // SyncComplianceTemplates.
                            complianceTemplate.Language = strLanguage;
                            listDlpComplianceTemplates.Add(complianceTemplate);
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionComplianceTemplate for {0}", nodeIter.Current.OuterXml);
                            Logger.Instance.Warn(e);
                        }
                    }
                }
            }

            try
            {
                // A failure is logged only; templates from every language are part of this one
                // call.
                this.UpdateDlpComplianceTemplateTable(conn, listDlpComplianceTemplates);
            }
            catch (Exception e)
            {
                Logger.Instance.WarnFormat("Unable to update tb_DataLossPreventionComplianceTemplate");
                Logger.Instance.Warn(e);
            }
        }


        /// <summary>
        /// Updates the DLP compliance templates table.
        /// </summary>
        /// <param name="conn">The connection used to access the policy database.</param>
        /// <param name="listDlpComplianceTemplates">The list that contains the DLP compliance templates to update.</param>
        private void UpdateDlpComplianceTemplateTable(SqlConnection conn, List<DlpComplianceTemplate> listDlpComplianceTemplates)
        {
            // One updater is created per call, used for every row and disposed at the end, even
            // when the list is empty. An exception from any Update leaves the loop and reaches the
            // caller's catch.
            using (DlpClcUpdater updater = new DlpClcUpdater(conn))
            {
                foreach (DlpComplianceTemplate template in listDlpComplianceTemplates)
                {
                    updater.Update(template.Guid, template.Name, template.Severity, template.Language);
                }
            }
        }

        /// <summary>
        /// Updates the DLP identifier table.
        /// </summary>
        /// <param name="conn">The connection used to access the policy database.</param>
        /// <param name="listDlpIdentifiers">The DLP identifier list to update.</param>
        private void UpdateDlpIdentifierTable(SqlConnection conn, List<DlpIdentifier> listDlpIdentifiers)
        {
            // Called once per identifier kind by SyncIdentifiers and once in total by
            // SyncLocalizedIdentifiers, each time with a fresh updater.
            using (DlpIdentifierUpdater updater = new DlpIdentifierUpdater(conn))
            {
                foreach (DlpIdentifier identifier in listDlpIdentifiers)
                {
                    updater.Update(identifier.Guid, identifier.Name, identifier.Language);
                }
            }
        }

        /// <summary>
        /// Updates the compliance templates severity localization mapping table.
        /// </summary>
        /// <param name="conn">The connection used to access the policy database.</param>
        /// param name="listSeverityMappings">The severity mapping list to update.</param>
        private void UpdateComplianceTemplateSeverityLocalizationMappingTable(SqlConnection conn, List<SeverityMapping> listSeverityMappings)
        {
            // Receives the mappings of every language, including the server's own, in the order
            // they were parsed.
            using (SeverityMappingUpdater updater = new SeverityMappingUpdater(conn))
            {
                foreach (SeverityMapping severityMapping in listSeverityMappings)
                {
                    updater.Update(severityMapping.Language, severityMapping.Severity, severityMapping.Code);
                }
            }
        }
    }
}
