/*
 * Loads a product profile XML file into memory and answers queries about the commands and
 * configuration items that each product version offers, returning them as new XML documents.
 * LoadFromFile deserializes the file into pi, builds TMCMcommandHashtable from the TVCS anti-virus
 * product, then builds ProductHashtable with one ProductProfile per version of every other
 * product, and finally strips or swaps each profile's commands using the TVCS table, which is why
 * that table must exist first. Query methods resolve a caller's ProductProfile to a stored one
 * through Contain, filter its commands by level and category, and write CommandItem elements. A
 * file watcher reloads the file when it changes, and the load, clear and query methods are marked
 * Synchronized, so they lock the instance and a reload cannot run in the middle of a query.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using System.ComponentModel;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    /// <summary>
    /// Overrides the LoadFromFile and ClearResource of XmlWrapper; each reload replaces every table
    /// built here, and nothing survives from one load to the next.
    /// </summary>
    public class ProductProfileXmlWrapper : XmlWrapper
    {
        /// <summary>
        /// Deserialized profile file. It is null until a load succeeds and after ClearResource.
        /// ConstructAllProductProfile rewrites its version strings in place, and
        /// GetConfigurationInfoXmlDocumentByProduct relies on that rewritten form when it matches
        /// versions.
        /// </summary>
        private ProductInfos pi = null;
        /// <summary>
        /// Commands of the TVCS anti-virus product, keyed by Command name. It is null when the last
        /// load found no such product or found one with other than exactly one version entry. In
        /// that case ProductHashtable is also left null.
        /// </summary>
        private Hashtable TMCMcommandHashtable = null; //for private Hashtable only
        /// <summary>
        /// Stored ProductProfile objects, keyed by the concatenation
        /// Type+Category+Language+MenuVersion+TargetVersion with normalized versions. Keys compare
        /// case-insensitively. It stays null unless the last load got past
        /// ConstructCALLEDORAllCommands.
        /// </summary>
        private Hashtable ProductHashtable = null;
        /// <summary>
        /// When true, both command query methods dump the whole profile table through
        /// FlushAllProductCommandsToFile before building their result.
        /// </summary>
        private bool debugtrace = false;

        /// <summary>
        /// Read once per process by the static constructor. Contain uses it as the last fallback
        /// language, and FilterOutAllProductNonUICommand stamps it on commands taken from the TVCS
        /// table.
        /// </summary>
        private static string g_Language = "";

        //Implementation of TvcsID to StringID mapping
        public static IDMappingWrapper idMappingWrapper;
        // Constant for configuration constructing
        public const string PRODUCT_TYPE_TVCS = "SLF_PRODUCT_TVCS";
        /// <summary>
        /// These product and category strings are matched with == against deserialized values, so
        /// the comparison is ordinal and case-sensitive.
        /// </summary>
        public const string PRODUCT_TYPE_WF = "WFCategory";
        public const string PRODUCT_COMPONENT_ADDTOPRODUCT_VIEW = "ComponentStatus";
        public const string PRODUCT_CATEGORY_ANTI_VIRUS = "ANTI-VIRUS";


        // Constants for CALLEDOR Commands documents SC_CMD_QUERY_STATUS_SUMMARY_REQUEST
        public const string COMMAND_TYPE_SC_CMD_QUERY_STATUS_SUMMARY_REQUEST = "SC_CMD_QUERY_STATUS_SUMMARY_REQUEST";  // original SC_CMD_QUERY_STATUS_SUMMARY_REQUEST
        // Constants for CALLEDOR Commands documents SC_CMD_QUERY_ENTITY_STATUS_REQUEST
        public const string COMMAND_TYPE_SC_CMD_QUERY_ENTITY_STATUS_REQUEST = "SC_CMD_QUERY_ENTITY_STATUS_REQUEST";  // original SC_CMD_QUERY_ENTITY_STATUS_REQUEST
        // Constant for CASCADED CALLEDOR Commands documents SC_CASCADED_CHILD_CM_STATUS_REQUEST
        public const string COMMAND_TYPE_SC_CASCADED_CHILD_CM_STATUS_REQUEST = "SC_CASCADED_CHILD_CM_STATUS_REQUEST";  // original SC_CASCADED_CHILD_CM_STATUS_REQUEST
        // Constant for GLOBAL OBJECTS CASCADED CALLEDOR Commands documents SC_GLOBAL_CASCADED_CHILD_CM_STATUS_REQUEST
        public const string COMMAND_TYPE_SC_GLOBAL_CASCADED_CHILD_CM_STATUS_REQUEST = "SC_GLOBAL_CASCADED_CHILD_CM_STATUS_REQUEST";  // original SC_GLOBAL_CASCADED_CHILD_CM_STATUS_REQUEST

        // Constants for CALLEDOR Commands documents SC_CMD_QUERY_AV_LOGS_REQUEST
        public const string COMMAND_TYPE_SC_CMD_QUERY_AV_LOGS_REQUEST = "SC_CMD_QUERY_AV_LOGS_REQUEST";

        // Constant for replicate configuration click
        public const string COMMAND_TYPE_SC_CMD_UI_TVCS_CONFIGURATION_REPLICATION = "SC_CMD_UI_TVCS_CONFIGURATION_REPLICATION";
        // Constant for folder level configuration click
        public const string COMMAND_TYPE_SC_CMD_UI_TVCS_CONFIGURATION_REPLICATION_TO_FOLDER = "SC_CMD_UI_TVCS_CONFIGURATION_REPLICATION_TO_FOLDER";

        // Constants for CALLEDOR Commands documents SC_CMD_CASCADED_REMOTE_LOGON_REQUEST
        public const string COMMAND_TYPE_SC_CASCADED_REMOTE_LOGON_REQUEST = "SC_CASCADED_REMOTE_LOGON_REQUEST"; // Constants for CALLEDOR Commands documents SC_CMD_CASCADED_REMOTE_LOGON_REQUEST
        // Constant for CALLEDOR Commands category
        public const string COMMAND_CATEGORY_NONUI = "nonui";
        /// <summary>
        /// Compared ordinally with CommandItem.Category; COMMAND_CATEGORY_NONUI is the value that
        /// marks a command for removal from profiles, unless the same Command name also appears
        /// with another category.
        /// </summary>
        public const string COMMAND_CATEGORY_EXECUTE_NONUI = "execute_nonui";
        public const string COMMAND_CATEGORY_EXECUTE = "execute";
        public const string COMMAND_CATEGORY_CONFIGURE = "configure";
        public const string COMMAND_CATEGORY_VIEW = "view";
        // Constant for CALLEDOR Commands UIModule
        public const string COMMAND_UIMODULE_CCGI = "CCGI";
        public const string COMMAND_UIMODULE_CGIDISPATCHER = "CGIDISPATCHER";
        public const string COMMAND_UIMODULE_RELAY = "RELAY";
        public const string COMMAND_UIMODULE_SSO_PKI = "SSO_PKI";
        public const string COMMAND_UIMODULE_SSO_PKI_REDIRECT = "SSO_PKI_REDIRECT";
        public const string COMMAND_UIMODULE_CGICMUIDISPATCHER = "CGICMUIDISPATCHER";
        // Constant for CALLEDOR Commands UIModule ASP.NET
        public const string COMMAND_UIMODULE_ASPNET = "ASP.NET";

        // Constants for CALLEDOR Profile Document tags
        public const string XML_DOCUMENT_PRODUCT_INFO = "ProductInfo";
        /// <summary>
        /// Element and attribute names used when writing the ProductVersionInfo wrappers in
        /// GetCategorizedCommandXmlDocument.
        /// </summary>
        public const string XML_DOCUMENT_PRODUCT_VERSION_INFO = "ProductVersionInfo";
        public const string XML_DOCUMENT_ATTRIBUTE_MenuVersion = "MenuVersion";
        public const string XML_DOCUMENT_ATTRIBUTE_TargetVersion = "TargetVersion";
        public const string XML_DOCUMENT_ATTRIBUTE_Type = "Type";
        public const string XML_DOCUMENT_ATTRIBUTE_Category = "Category";
        public const string XML_DOCUMENT_COMMANDITEM_ROOT = "CommandInfo";
        public const string XML_DOCUMENT_COMMANDITEM = "CommandItem";
        public const string XML_DOCUMENT_CONFIGURATIONINFO_ROOT = "ConfigurationInfo";
        public const string XML_DOCUMENT_CONFIGURATIONINFO_ITEM = "SettingItem";
        public const string XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_DataID = "DataID";
        public const string XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_StrID = "StrID";
        public const string XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_CmdID = "CmdID";
        public const string XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_Version = "Version";
        public const string XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_SupportToVersion = "SupportToVersion";
        public const string XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_LanguageNeutral = "LanguageNeutral";

        /// <summary>
        /// Attribute names written onto each CommandItem element by SetCommandItem and
        /// AppendXmlNodeFromCALLEDORProfile; an attribute is omitted when the matching CommandItem
        /// property is null.
        /// </summary>
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_AccessPrivilege = "AccessPrivilege";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Category = "Category";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CCGIAlias = "CCGIAlias";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Command = "Command";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CommandLevel = "CommandLevel";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_GroupSetting = "GroupSetting";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_MenuOrder = "MenuOrder";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Page = "Page";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_SystemCommand = "SystemCommand";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_UIModule = "UIModule";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Language = "Language"; //original, no strings for this element
        /// <summary>
        /// GetCommandLevelCorrespondString turns the CommandLevel enum into these strings, which
        /// are then compared exactly with the CommandLevel attribute read from the file.
        /// </summary>
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CommandLevel_OP_FOLDER_ONLY = "OP_FOLDER_ONLY";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CommandLevel_OP_ENTITY_ONLY = "OP_ENTITY_ONLY";
        public const string XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CommandLevel_OP_CONTROL_MANAGER_PARENT = "OP_CONTROL_MANAGER_PARENT";


        // Constants for XML documents
        private const string XML_VERSION = "1.0";
        private const string XML_ENCODING = "utf-8";

        /// <summary>
        /// Does no work of its own. LoadFromFile must succeed before any query, or the query
        /// methods see null tables and return null or empty results.
        /// </summary>
        public ProductProfileXmlWrapper()
        {
        }
        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so every
        /// instance shares the same logging setup and g_Language. If it throws, the type cannot be
        /// used at all.
        /// </summary>
        static ProductProfileXmlWrapper()
        {
            // log4NET initializes here.
            log4net.Config.XmlConfigurator.Configure();
            // A separate system configuration wrapper, loaded here only to read the language
            // parameter.
            SystemConfigurationXmlWrapper systemconfig = new SystemConfigurationXmlWrapper();
            systemconfig.LoadFromFile(String.Empty);

            // The result is kept as returned; an empty value leaves the third lookup step in
            // Contain keyed on an empty language.
            g_Language = systemconfig.GetValueByParameterName("m_strTMS_Language");
            log.DebugFormat("m_strTMS_Language=({0})", g_Language);
        }

        /// <summary>
        /// Any exception from reading or deserializing is thrown to the caller after the finally
        /// block runs. Because ClearResource runs first, a failed load leaves the wrapper empty
        /// rather than holding the previous data. Returns false when ConstructCALLEDORAllCommands
        /// finds no usable TVCS anti-virus product; in that case ProductHashtable stays null and
        /// the command queries return null.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override bool LoadFromFile(String Filename)
        {
            // Drops the old tables and the old file watch before anything new is read, so a
            // partial load never mixes with earlier data.
            ClearResource();

            XmlSerializer x = new XmlSerializer(typeof(ProductInfos));

            // for CALLEDORProfile, with comment, it cause exception, we need IgnoreComments switch.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            XmlReader reader = null;
            try
            {
                reader = XmlReader.Create(Filename, settings);
                this.pi = (ProductInfos)x.Deserialize(reader);
            }
            catch (System.IO.IOException ioe)
            {
                throw ioe;
            }
            finally
            {
                // Runs whether or not deserialization succeeded, so the watch is bound again even
                // after a bad file, and a later edit can trigger a new load.
                if (reader != null)
                    reader.Close();
                BindFileChangeEvent(Filename, new FileWatcherClass.FileChange(this.FileChange));
            }

            // Profiles are built and filtered only when the TVCS table exists, because
            // FilterOutAllProductNonUICommand reads TMCMcommandHashtable for every command it
            // keeps.
            bool returnvalue = ConstructCALLEDORAllCommands();
            if (returnvalue)
            {
                ConstructAllProductProfile();
                FilterOutAllProductNonUICommand();
            }
            return returnvalue;
        }

        /// <summary>
        /// Also called at the start of every load. Each stored profile's command table is cleared
        /// before ProductHashtable itself is dropped. ClearEventResource then releases the file
        /// watch, which LoadFromFile binds again afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void ClearResource()
        {
            pi = null;

            if (TMCMcommandHashtable != null)
            {
                TMCMcommandHashtable.Clear();
                TMCMcommandHashtable = null;
            }

            // An empty ProductHashtable skips the walk and is only cleared.
            if (ProductHashtable != null)
            {
                // Walks every stored profile so that its command table is emptied as well as the
                // outer table.
                IDictionaryEnumerator em = ProductHashtable.GetEnumerator();
                if (em.MoveNext())
                do
                {
                    ProductProfile pp = (ProductProfile)em.Value;
                    if (pp.CommandHashtable != null)
                    {
                        pp.CommandHashtable.Clear();
                        pp.CommandHashtable = null;
                    }
                }
                while (em.MoveNext());

                ProductHashtable.Clear();
                ProductHashtable = null;
            }

            ClearEventResource();
        }

        /// <summary>
        /// Setup mapping table between command and detailed info
        /// </summary>
        private bool ConstructCALLEDORAllCommands()
        {
            // Only the first product whose Type is the TVCS type and whose Category is ANTI-VIRUS
            // is examined, because every path through that branch breaks. If no product matches,
            // the method returns false and the table stays null.
            bool returnvalue = false;
            for (int iIndex = 0; iIndex < pi.Items.Length; iIndex++)
            {
                ProductInfosProductInfo product = (ProductInfosProductInfo)pi.Items[iIndex];
                if (product.Type == PRODUCT_TYPE_TVCS &&
                    product.Category == PRODUCT_CATEGORY_ANTI_VIRUS)
                {
                    // A matching product with no version entries, or with two or more, makes the
                    // whole load report failure instead of picking one of them.
                    if (product.ProductVersionInfo == null)
                    {
                        returnvalue = false;
                        break;
                    }

                    if (product.ProductVersionInfo.Length > 1)
                    {
                        returnvalue = false;
                        break;
                    }

                    returnvalue = true;
                    TMCMcommandHashtable = new Hashtable();
                    // The single version entry supplies the master command list that later
                    // replaces matching commands in other products' profiles.
                    AddCommandListInHash(product.ProductVersionInfo[0].CommandInfo, TMCMcommandHashtable);
                    break;
                }
            }
            return returnvalue;
        }

        /// <summary>
        /// Fills the table keyed by Command name. The first item with a name is kept unless a later
        /// item replaces it. A later item replaces it when the stored one is nonui and the new one
        /// is not, and, independently, whenever the new one's UIModule is ASP.NET. Example:
        /// A(nonui, CCGI), then A(view, CCGI), then A(nonui, ASP.NET). The first is added; the
        /// second replaces it because the stored one is nonui; the third replaces that because of
        /// ASP.NET. The result is A(nonui, ASP.NET).
        /// </summary>
        private void AddCommandListInHash(CommandItem[] cmditem, Hashtable hashtable)
        {
            for (int iIndex = 0; iIndex < cmditem.Length; iIndex++)
            {
                // add to Hashtable
                if (!hashtable.Contains(cmditem[iIndex].Command))
                {
                    hashtable.Add(cmditem[iIndex].Command, cmditem[iIndex]);
                }
                else // note: prevent Non-UI command replace UI command
                {
                    // Both replacement checks run in turn, so an ASP.NET item replaces whatever
                    // the first check kept.
                    if (((CommandItem)hashtable[cmditem[iIndex].Command]).Category == COMMAND_CATEGORY_NONUI &&
                        cmditem[iIndex].Category != COMMAND_CATEGORY_NONUI)
                    {
                        hashtable.Remove(cmditem[iIndex].Command);
                        hashtable.Add(cmditem[iIndex].Command, cmditem[iIndex]);
                    }
                    // A command declared several times with different UI modules:
                    // the one with the ASP.NET UI module is the one to be used.
                    if (cmditem[iIndex].UIModule == COMMAND_UIMODULE_ASPNET)
                    {
                        hashtable.Remove(cmditem[iIndex].Command);
                        hashtable.Add(cmditem[iIndex].Command, cmditem[iIndex]);
                    }
                }
            } //for
        }

        /// <summary>
        /// Writes the table size on the first line, then one Command name per line in Hashtable
        /// order, overwriting the file. Nothing is written when the TVCS table is null.
        /// </summary>
        public void FlushAllCommandsToFile(string fileName)
        {
            if (TMCMcommandHashtable != null)
            {
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(fileName, false))
                {
                    IDictionaryEnumerator em = TMCMcommandHashtable.GetEnumerator();
                    em.MoveNext();

                    file.WriteLine(TMCMcommandHashtable.Count);
                    do
                    {
                        file.WriteLine((string)em.Key);
                    }
                    while (em.MoveNext());
                }
            }
        }

        /// <summary>
        /// Every product except the TVCS ones becomes one ProductProfile per version entry, each
        /// with its own command table. The thread culture is switched to en-US for the loop and set
        /// back afterwards, so that version parsing and formatting always use '.' as the decimal
        /// separator, whatever the server culture is.
        /// </summary>
        private void ConstructAllProductProfile()
        {
            log.Info("ConstructAllProductProfile==>");

            // Case-insensitive keys let Contain find a profile even when the caller's Type,
            // Category or Language differ only in letter case.
            ProductHashtable = new Hashtable(StringComparer.InvariantCultureIgnoreCase);

            System.Globalization.CultureInfo savedCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            log.InfoFormat("Original Culture={0}", System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            log.InfoFormat("New Culture={0}", System.Threading.Thread.CurrentThread.CurrentCulture.Name);

            for (int iIndex = 0; iIndex < pi.Items.Length; iIndex++)
            {
                ProductInfosProductInfo product = (ProductInfosProductInfo)pi.Items[iIndex];
                // TVCS products are handled by ConstructCALLEDORAllCommands; products without
                // version entries have nothing to store.
                if (product.Type == PRODUCT_TYPE_TVCS || product.ProductVersionInfo == null)
                    continue;

                // construct all the ProductProfile with specified product type, category, language, menu version and target version
                for (int iInnerIndex = 0; iInnerIndex < product.ProductVersionInfo.Length; iInnerIndex++)
                {
                    // The profile is created before the versions are normalized below. Its
                    // MenuVersion and TargetVersion therefore keep the strings as read, while the
                    // table key uses the normalized form.
                    ProductProfile profile = new ProductProfile(product.Type,
                                                                product.Category,
                                                                product.ProductVersionInfo[iInnerIndex].Language,
                                                                product.ProductVersionInfo[iInnerIndex].MenuVersion,
                                                                product.ProductVersionInfo[iInnerIndex].TargetVersion);
                    profile.CommandHashtable = new Hashtable();
                    AddCommandListInHash(product.ProductVersionInfo[iInnerIndex].CommandInfo, profile.CommandHashtable);

                    log.InfoFormat("original MenuVersion={0}, original TargetVersion={1}", product.ProductVersionInfo[iInnerIndex].MenuVersion, product.ProductVersionInfo[iInnerIndex].TargetVersion);
                    try
                    {
                        // Normalizes a version by round-tripping it through double: "1.10" becomes
                        // "1.1" and "2.0" becomes "2". The result is written back into pi, and
                        // GetConfigurationInfoXmlDocumentByProduct later compares against this
                        // form.
                        product.ProductVersionInfo[iInnerIndex].MenuVersion = String.Format("{0}", Double.Parse(product.ProductVersionInfo[iInnerIndex].MenuVersion, System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat));
                        product.ProductVersionInfo[iInnerIndex].TargetVersion = String.Format("{0}", Double.Parse(product.ProductVersionInfo[iInnerIndex].TargetVersion, System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat));
                        log.InfoFormat("double MenuVersion={0}, double TargetVersion={1}", product.ProductVersionInfo[iInnerIndex].MenuVersion, product.ProductVersionInfo[iInnerIndex].TargetVersion);
                    }
                    catch (FormatException)
                    {
                        // Reached when a version has more than one dot, such as "1.2.3".
                        // CorrectVersionFormat keeps it up to the second dot, giving "1.2". If
                        // MenuVersion had already parsed, it has no second dot and comes back
                        // unchanged.
                        product.ProductVersionInfo[iInnerIndex].MenuVersion = CorrectVersionFormat(product.ProductVersionInfo[iInnerIndex].MenuVersion, System.Threading.Thread.CurrentThread.CurrentCulture);
                        product.ProductVersionInfo[iInnerIndex].TargetVersion = CorrectVersionFormat(product.ProductVersionInfo[iInnerIndex].TargetVersion, System.Threading.Thread.CurrentThread.CurrentCulture);
                        log.InfoFormat("formalized MenuVersion={0}, formalized TargetVersion={1}", product.ProductVersionInfo[iInnerIndex].MenuVersion, product.ProductVersionInfo[iInnerIndex].TargetVersion);
                    }

                    string key = String.Empty;
                    // Example: Type "T", Category "C", Language "en", versions "1.10" and "2.0"
                    // give the key "TCen1.12". Contain must build the same string to find this
                    // profile.
                    key = product.Type + product.Category + product.ProductVersionInfo[iInnerIndex].Language + product.ProductVersionInfo[iInnerIndex].MenuVersion + product.ProductVersionInfo[iInnerIndex].TargetVersion;
                    // When two version entries normalize to the same key, the first one is kept
                    // and the later profile is discarded.
                    if (!ProductHashtable.Contains(key))
                    {
                        log.InfoFormat("add Hash key({0}) in Product Hashtable", key);
                        ProductHashtable.Add(key, profile);
                    }
                } //for
            }//for

            // Restored only after the whole loop has finished, so every profile was parsed under
            // en-US.
            System.Threading.Thread.CurrentThread.CurrentCulture = savedCulture;
            log.InfoFormat("Restored Culture={0}", System.Threading.Thread.CurrentThread.CurrentCulture.Name);

            log.Info("ConstructAllProductProfile<==");
        }

        /// <summary>
        /// For every stored profile, removes commands whose Category is nonui. Each remaining
        /// command that also exists in the TVCS table is swapped for the TVCS item, with its
        /// language set to g_Language. The same TVCS object then sits in every profile that lists
        /// that command, so a later change to it is seen by all of those profiles.
        /// </summary>
        private void FilterOutAllProductNonUICommand()
        {
            // An empty ProductHashtable has nothing to filter.
            IDictionaryEnumerator em = ProductHashtable.GetEnumerator();
            if (em.MoveNext())
            do
            {
                ProductProfile pp = (ProductProfile)em.Value;
                // The keys are copied into an array first, because removing or re-adding entries
                // while enumerating the Hashtable itself would throw.
                string[] commandkeylist = new string[pp.CommandHashtable.Count];
                pp.CommandHashtable.Keys.CopyTo(commandkeylist, 0);
                foreach (string commandkey in commandkeylist)
                {
                    // A command that the TVCS table has merged to a UI category still stays nonui
                    // here, because each profile built its own table from its own items.
                    if (((CommandItem)pp.CommandHashtable[commandkey]).Category == COMMAND_CATEGORY_NONUI)
                    {
                        pp.CommandHashtable.Remove(commandkey);
                    }
                    else if (TMCMcommandHashtable[commandkey] != null)
                    {
                        // Get the correct CCGIAlias.
                        CommandItem cmditem = (CommandItem)TMCMcommandHashtable[commandkey];
                        cmditem.languageField = g_Language; //set it similarly like ID mapping does
                        pp.CommandHashtable.Remove(commandkey);
                        pp.CommandHashtable.Add(commandkey, cmditem);
                    }
                }
            }
            while (em.MoveNext());
        }

        /// <summary>
        /// Debug dump, overwriting the file. It writes the profile count; then, for each profile,
        /// its key, its command count, every non-null field of each command one per line followed
        /// by "===", and a long separator line after each profile.
        /// </summary>
        public void FlushAllProductCommandsToFile(string FileName)
        {
            if (ProductHashtable != null)
            {
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(FileName, false))
                {
                    IDictionaryEnumerator em = ProductHashtable.GetEnumerator();
                    em.MoveNext();

                    file.WriteLine(ProductHashtable.Count);
                    do
                    {
                        file.WriteLine((string)em.Key);
                        ProductProfile pp = (ProductProfile)em.Value;

                        IDictionaryEnumerator em2 = pp.CommandHashtable.GetEnumerator();
                        em2.MoveNext();

                        file.WriteLine(pp.CommandHashtable.Count);
                        do
                        {
                            CommandItem cmditem = (CommandItem)em2.Value;
                            if (cmditem.Command != null)
                                file.WriteLine("{0}", cmditem.Command);

                            if (cmditem.AccessPrivilege != null)
                                file.WriteLine("{0}", cmditem.AccessPrivilege);

                            if (cmditem.Category != null)
                                file.WriteLine("{0}", cmditem.Category);

                            if (cmditem.CCGIAlias != null)
                                file.WriteLine("{0}", cmditem.CCGIAlias);

                            if (cmditem.CommandLevel != null)
                                file.WriteLine("{0}", cmditem.CommandLevel);

                            if (cmditem.GroupSetting != null)
                                file.WriteLine("{0}", cmditem.GroupSetting);

                            if (cmditem.MenuOrder != null)
                                file.WriteLine("{0}", cmditem.MenuOrder);

                            if (cmditem.Page != null)
                                file.WriteLine("{0}", cmditem.Page);

                            if (cmditem.SystemCommand != null)
                                file.WriteLine("{0}", cmditem.SystemCommand);

                            if (cmditem.UIModule != null)
                                file.WriteLine("{0}", cmditem.UIModule);

                            file.WriteLine(@"===");
                        }
                        while (em2.MoveNext());

                        file.WriteLine(@"==========================================");
                    }
                    while (em.MoveNext());
                }
            }
        }

        /// <summary>
        /// Resolves each distinct caller profile through Contain and collects the commands that
        /// pass the level and category filters. With union, the result holds each Command name once
        /// and the first profile to supply it wins. With intersection, only names present in every
        /// resolved profile remain. Profiles that Contain cannot resolve are skipped and do not
        /// empty an intersection. Returns null when ProductHashtable is null, and otherwise a
        /// CommandInfo document that may have no children.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public XmlDocument GetCommandXmlDocumentByProducts(ProductProfile[] pps, CommandLevel cmdlevel, Category cmdcategory, Operation operation)
        {
            log.Info("GetCommandXmlDocumentByProducts==>");
            XmlDocument xdoc = null;
            if (debugtrace == true)
            {
                FlushAllProductCommandsToFile("aaaa");
            }
            if (ProductHashtable != null)
            {
                List<CommandItem> commandlist = new List<CommandItem>();
                List<CommandItem> cmdintersection = new List<CommandItem>();
                bool bSeeded = false;
                // OP_NOOP maps to an empty string, so with OP_NOOP here and on the profile, any
                // command that carries a CommandLevel attribute is filtered out.
                string CMDLEVEL = GetCommandLevelCorrespondString(cmdlevel);
                string CMDCATEGORY = GetCommandCategoryCorrespondString(cmdcategory);
                // We need to remove duplicate product profile
                pps = RemoveDuplicateProductProfile(pps);

                for (int i = 0; i < pps.Length; i++)
                {
                    ProductProfile key = null;
                    String lv = String.Empty;
                    // Contain changes the caller's profile: it normalizes the versions and may
                    // replace its Language. lv receives the language whose key was used for the
                    // lookup.
                    if ((key = Contain(pps[i], ref lv)) != null)
                    {
                        log.Info("find in hash table");

                        IDictionaryEnumerator em = key.CommandHashtable.GetEnumerator();
                        if (em.MoveNext())
                        do
                        {
                            CommandItem cmditem = (CommandItem)em.Value;

                            //set default language version
                            if (cmditem.languageField.Length <= 0)
                            {
                                // The write lands on the stored CommandItem, so the language of
                                // the first query that reaches an unset item stays on it for later
                                // queries and other profiles.
                                cmditem.languageField = lv;
                            }

                            // A command with no CommandLevel attribute passes at every level.
                            // Example: with cmdlevel OP_ENTITY_ONLY, an item marked OP_FOLDER_ONLY
                            // is skipped. If that profile's own CommandLevel is OP_FOLDER_ONLY,
                            // the same item is kept instead.
                            if (cmditem.CommandLevel != null)
                            {
                                if (pps[i].CommandLevel != CommandLevel.OP_NOOP) // CALLEDOR operation Level
                                {
                                    // A per-profile level overrides CMDLEVEL for this profile only.
                                    if (cmditem.CommandLevel != GetCommandLevelCorrespondString(pps[i].CommandLevel))
                                        continue;
                                }
                                else
                                {
                                    if (cmditem.CommandLevel != CMDLEVEL)
                                        continue;
                                }
                            }

                            // A command with no Category attribute passes every category filter
                            // here, unlike in GetCategorizedProdcutCmds.
                            if (cmditem.Category != null)
                            {
                                if (cmditem.Category != CMDCATEGORY)
                                    continue;
                            }
                            // The linear search on Command keeps the first item seen for each
                            // name.
                            if (operation == Operation.union)
                            {
                                bool bFound = false;
                                for (int j = 0; j < commandlist.Count; j++)
                                {
                                    if (commandlist[j].Command == cmditem.Command)
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }
                                if (bFound == false)
                                {
                                    commandlist.Add(cmditem);
                                }
                            }
                            else if (operation == Operation.intersection)
                            {
                                // With intersection, the first resolved profile seeds the list.
                                if (!bSeeded)
                                {
                                    // Items of the first resolved profile are added
                                    // unconditionally; Command names are unique within one profile
                                    // table, so no duplicates arise.
                                    commandlist.Add(cmditem);
                                }
                                else
                                {
                                    // The item from the current profile is kept, not the one
                                    // already in the list. Example: lists {A,B,C} then {B,C,D}
                                    // leave B and C as taken from the second profile.
                                    for (int j = 0; j < commandlist.Count; j++)
                                    {
                                        if (commandlist[j].Command == cmditem.Command)
                                        {
                                            cmdintersection.Add(cmditem);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        while (em.MoveNext());

                        // The survivors replace the list only after the whole profile has been
                        // scanned, so matches are always tested against the previous result.
                        if (operation == Operation.intersection && bSeeded)
                        {
                            commandlist.Clear();
                            for (int j = 0; j < cmdintersection.Count; j++)
                            {
                                commandlist.Add(cmdintersection[j]);
                            }
                            cmdintersection.Clear();
                        }
                        // Set even when this profile contributed nothing. An empty first resolved
                        // profile therefore makes every intersection result empty.
                        bSeeded = true;
                    }
                }

                // Built after all profiles are processed; the declaration is inserted before the
                // root so it comes first in OuterXml.
                xdoc = new XmlDocument();
                // With no resolver, the document never fetches external resources.
                xdoc.XmlResolver = null;
                XmlElement xel = xdoc.CreateElement(XML_DOCUMENT_COMMANDITEM_ROOT);
                xdoc.AppendChild(xel);

                XmlDeclaration XmlHeader = xdoc.CreateXmlDeclaration(XML_VERSION, XML_ENCODING, null);
                XmlElement Op = xdoc.DocumentElement;
                xdoc.InsertBefore(XmlHeader, Op);

                // add other child nodes
                foreach (CommandItem cmditem in commandlist)
                {
                    xel = xdoc.CreateElement(XML_DOCUMENT_COMMANDITEM);
                    SetCommandItem(cmditem, ref xel);
                    Op.AppendChild(xel);
                }
                log.Info(xdoc.OuterXml);
            }
            log.Info("GetCommandXmlDocumentByProducts<==");

            return xdoc;
        }

        /// <summary>
        /// Like GetCommandXmlDocumentByProducts, but it keeps each resolved profile separate. It
        /// writes one ProductVersionInfo element per profile that still has commands after
        /// filtering, with no union or intersection across profiles. Returns null when
        /// ProductHashtable is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public XmlDocument GetCategorizedCommandXmlDocument(ProductProfile[] pps, CommandLevel cmdlevel, Category cmdcategory)
        {
            log.Info("GetCategorizedCommandXmlDocument==>");
            XmlDocument xdoc = null;
            if (debugtrace == true)
            {
                FlushAllProductCommandsToFile("aaaa");
            }
            if (ProductHashtable != null)
            {
                ArrayList alProducts = new ArrayList();
                string CMDLEVEL = GetCommandLevelCorrespondString(cmdlevel);
                string CMDCATEGORY = GetCommandCategoryCorrespondString(cmdcategory);
                // We need to remove duplicate product profile
                pps = RemoveDuplicateProductProfile(pps);

                for (int i = 0; i < pps.Length; i++)
                {
                    // Deduplication compares the raw input strings, so inputs with MenuVersion
                    // "1.0" and "1" both survive it. Both can then resolve to the same stored
                    // profile and produce two ProductVersionInfo elements.
                    GetCategorizedProdcutCmds(pps[i], CMDLEVEL, CMDCATEGORY, ref alProducts);
                }

                xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                XmlElement xel = xdoc.CreateElement(XML_DOCUMENT_PRODUCT_INFO);
                xdoc.AppendChild(xel);

                XmlDeclaration XmlHeader = xdoc.CreateXmlDeclaration(XML_VERSION, XML_ENCODING, null);
                XmlElement Op = xdoc.DocumentElement;
                xdoc.InsertBefore(XmlHeader, Op);

                // add other child nodes
                foreach (KeyValuePair<ProductProfile, List<CommandItem>> item in alProducts)
                {
                    // The attributes come from the stored profile returned by Contain, so
                    // MenuVersion and TargetVersion appear exactly as written in the profile file,
                    // not normalized.
                    ProductProfile ProductProfile = item.Key;
                    List<CommandItem> commandlist = item.Value;
                    XmlElement versionxel = xdoc.CreateElement(XML_DOCUMENT_PRODUCT_VERSION_INFO);
                    versionxel.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Language, ProductProfile.Language);
                    versionxel.SetAttribute(XML_DOCUMENT_ATTRIBUTE_MenuVersion, ProductProfile.MenuVersion);
                    versionxel.SetAttribute(XML_DOCUMENT_ATTRIBUTE_TargetVersion, ProductProfile.TargetVersion);
                    versionxel.SetAttribute(XML_DOCUMENT_ATTRIBUTE_Type, ProductProfile.Type);
                    versionxel.SetAttribute(XML_DOCUMENT_ATTRIBUTE_Category, ProductProfile.Category);
                    foreach (CommandItem cmditem in commandlist)
                    {
                        xel = xdoc.CreateElement(XML_DOCUMENT_COMMANDITEM);
                        SetCommandItem(cmditem, ref xel);
                        versionxel.AppendChild(xel);
                    }
                    Op.AppendChild(versionxel);

                } //foreach
                log.Info(xdoc.OuterXml);
            }
            log.Info("GetCategorizedCommandXmlDocument<==");
            return xdoc;
        }

        //Get Commands for only 1 product profile, then append them to alProducts as KeyValuePair<ProductProfile, List<CommandItem>> entries.
        private void GetCategorizedProdcutCmds(ProductProfile profile, string strCommandLevel, string strCommandCategory, ref ArrayList alProducts)
        {
            // Uses the same lookup, default-language fill and level filter as
            // GetCommandXmlDocumentByProducts. Only a profile that Contain resolves and that keeps
            // at least one command is appended, paired with the stored profile rather than the
            // caller's.
            List<CommandItem> commandlist = new List<CommandItem>();
            ProductProfile key = null;
            String lv = String.Empty;
            if ((key = Contain(profile, ref lv)) != null)
            {
                log.Info("find in hash table");

                IDictionaryEnumerator em = key.CommandHashtable.GetEnumerator();
                if (em.MoveNext())
                do
                {
                    CommandItem cmditem = (CommandItem)em.Value;

                    //set default language version
                    if (cmditem.languageField.Length <= 0)
                    {
                        cmditem.languageField = lv;
                    }

                    if (cmditem.CommandLevel != null)
                    {
                        if (profile.CommandLevel != CommandLevel.OP_NOOP) // CALLEDOR operation Level
                        {
                            if (cmditem.CommandLevel != GetCommandLevelCorrespondString(profile.CommandLevel))
                                continue;
                        }
                        else
                        {
                            if (cmditem.CommandLevel != strCommandLevel)
                                continue;
                        }
                    }

                    // Stricter than the other query: a command without a Category attribute is
                    // left out here.
                    if (cmditem.Category != null && cmditem.Category == strCommandCategory)
                    {
                        commandlist.Add(cmditem);
                    }
                }
                while (em.MoveNext());

                if (commandlist.Count > 0)
                {
                    alProducts.Add(new System.Collections.Generic.KeyValuePair<ProductProfile, List<CommandItem>>(key, commandlist));
                }
            }
        }

        /// <summary>
        /// Copies each non-null field of the item onto the element as an attribute. Language is
        /// always written, even when languageField is empty.
        /// </summary>
        private void SetCommandItem(CommandItem cmditem, ref XmlElement elem)
        {
            if (cmditem.AccessPrivilege != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_AccessPrivilege, cmditem.AccessPrivilege);
            }

            if (cmditem.Category != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Category, cmditem.Category);
            }

            if (cmditem.CCGIAlias != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CCGIAlias, cmditem.CCGIAlias);
            }

            if (cmditem.Command != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Command, cmditem.Command);
            }

            if (cmditem.CommandLevel != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CommandLevel, cmditem.CommandLevel);
            }

            if (cmditem.GroupSetting != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_GroupSetting, cmditem.GroupSetting);
            }

            if (cmditem.MenuOrder != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_MenuOrder, cmditem.MenuOrder);
            }

            if (cmditem.Page != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Page, cmditem.Page);
            }

            if (cmditem.SystemCommand != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_SystemCommand, cmditem.SystemCommand);
            }

            if (cmditem.UIModule != null)
            {
                elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_UIModule, cmditem.UIModule);
            }

            //Original, no strings for this element.
            elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Language, cmditem.languageField);

        }

        /// <summary>
        /// Maps the enum to the attribute strings that commands carry. OP_NOOP and any other value
        /// give an empty string, which matches only an item whose CommandLevel is also empty.
        /// </summary>
        private string GetCommandLevelCorrespondString(CommandLevel cmdlevel)
        {
            string msg = "";
            switch (cmdlevel)
            {
                case CommandLevel.OP_FOLDER_ONLY:
                    msg = XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CommandLevel_OP_FOLDER_ONLY;
                    break;
                case CommandLevel.OP_ENTITY_ONLY:
                    msg = XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CommandLevel_OP_ENTITY_ONLY;
                    break;
                case CommandLevel.OP_CONTROL_MANAGER_PARENT:
                    msg = XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CommandLevel_OP_CONTROL_MANAGER_PARENT;
                    break;
            }
            return msg;
        }

        /// <summary>
        /// Maps each Category value to its attribute string; a value outside the enum gives an
        /// empty string, which no stored category normally equals.
        /// </summary>
        private string GetCommandCategoryCorrespondString(Category cmdcategory)
        {
            string msg = "";
            switch (cmdcategory)
            {
                case Category.execute:
                    msg = COMMAND_CATEGORY_EXECUTE;
                    break;
                case Category.configure:
                    msg = COMMAND_CATEGORY_CONFIGURE;
                    break;
                case Category.view:
                    msg = COMMAND_CATEGORY_VIEW;
                    break;
                case Category.nonui:
                    msg = COMMAND_CATEGORY_NONUI;
                    break;
                case Category.execute_nonui:
                    msg = COMMAND_CATEGORY_EXECUTE_NONUI;
                    break;
            }
            return msg;
        }

        /// <summary>
        /// Generate Configuration Info Document for Product Configuration
        /// </summary>
        /// <param name="pp" />
        /// <returns />
        [MethodImpl(MethodImplOptions.Synchronized)]
        public XmlDocument GetConfigurationInfoXmlDocumentByProduct(ProductProfile pp)
        {
            // Looks in pi for the first product and version that match pp on Category, Type and
            // Language exactly and on both versions after normalization, and that have
            // ConfigurationInfo. It returns those items as a ConfigurationInfo document, or null
            // if nothing matches or nothing is loaded. Unlike Contain, it does not change pp.
            XmlDocument xdoc = null;
            if (pi != null)
            {
                for (int iIndex = 0; iIndex < pi.Items.Length; iIndex++)
                {
                    ProductInfosProductInfo product = (ProductInfosProductInfo)pi.Items[iIndex];
                    // TVCS products are not excluded here, so their configuration items can be
                    // returned as well.
                    if (product.Category != pp.Category || product.Type != pp.Type)
                        continue;

                    for (int innerIndex = 0; innerIndex < product.ProductVersionInfo.Length; innerIndex++)
                    {
                        ProductInfosProductInfoProductVersionInfo productversioninfo = product.ProductVersionInfo[innerIndex];
                        // pp's versions must parse as invariant doubles, or Double.Parse throws.
                        // Example: pp.MenuVersion "1.10" formats to "1.1", which equals the value
                        // ConstructAllProductProfile stored in pi for a file entry of "1.10".
                        if (productversioninfo.Language != pp.Language ||
                            productversioninfo.MenuVersion != String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", Double.Parse(pp.MenuVersion, System.Globalization.CultureInfo.InvariantCulture)) ||
                            productversioninfo.TargetVersion != String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", Double.Parse(pp.TargetVersion, System.Globalization.CultureInfo.InvariantCulture))
                            || productversioninfo.ConfigurationInfo == null)
                            continue;

                        // A fresh document is created only once a match is found, so the method
                        // returns null when nothing matches.
                        xdoc = new XmlDocument();
                        xdoc.XmlResolver = null;

                        XmlElement xel = xdoc.CreateElement(XML_DOCUMENT_CONFIGURATIONINFO_ROOT);
                        xdoc.AppendChild(xel);

                        XmlDeclaration XmlHeader = xdoc.CreateXmlDeclaration(XML_VERSION, XML_ENCODING, null);
                        XmlElement Op = xdoc.DocumentElement;
                        xdoc.InsertBefore(XmlHeader, Op);

                        for (int cfgIndex = 0; cfgIndex < productversioninfo.ConfigurationInfo.Length; cfgIndex++)
                        {
                            xel = xdoc.CreateElement(XML_DOCUMENT_CONFIGURATIONINFO_ITEM);

                            if ((productversioninfo.ConfigurationInfo[cfgIndex].DataID != null))
                                xel.SetAttribute(XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_DataID, productversioninfo.ConfigurationInfo[cfgIndex].DataID);

                            if ((productversioninfo.ConfigurationInfo[cfgIndex].StrID != null))
                                xel.SetAttribute(XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_StrID, productversioninfo.ConfigurationInfo[cfgIndex].StrID);

                            if ((productversioninfo.ConfigurationInfo[cfgIndex].CmdID != null))
                                xel.SetAttribute(XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_CmdID, productversioninfo.ConfigurationInfo[cfgIndex].CmdID);

                            if ((productversioninfo.ConfigurationInfo[cfgIndex].Version != null))
                                xel.SetAttribute(XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_Version, productversioninfo.ConfigurationInfo[cfgIndex].Version);

                            if ((productversioninfo.ConfigurationInfo[cfgIndex].SupportToVersion != null))
                                xel.SetAttribute(XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_SupportToVersion, productversioninfo.ConfigurationInfo[cfgIndex].SupportToVersion);

                            if ((productversioninfo.ConfigurationInfo[cfgIndex].LanguageNeutral != null))
                                xel.SetAttribute(XML_DOCUMENT_CONFIGURATIONINFO_ITEM_ATTRIBUTE_LanguageNeutral, productversioninfo.ConfigurationInfo[cfgIndex].LanguageNeutral);

                            Op.AppendChild(xel);
                        }
                        // Returns on the first match, so later version entries that also match are
                        // never used.
                        return xdoc;
                    } // innerIndex For Loop
                } // iIndex For Loop
            }

            return xdoc;
        }

        /// <summary>
        /// Returns one entry per product in file order, including TVCS products and repeated types.
        /// The array is empty when no file is loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string[] GetAllProductTypes()
        {
            string[] types = new string[pi != null ? pi.Items.Length : 0];
            if (pi != null)
            {
                for (int iIndex = 0; iIndex < pi.Items.Length; iIndex++)
                    types[iIndex] = ((ProductInfosProductInfo)pi.Items[iIndex]).Type;
            }
            return types;
        }

        /// <summary>
        /// Callback for the file watch bound in LoadFromFile. It waits one second, then reloads
        /// from the changed path. A failed reload is logged and not rethrown, and the wrapper stays
        /// empty until a later load succeeds.
        /// </summary>
        private void FileChange(Object sender, FileSystemEventArgs e)
        {
            try
            {
                System.Threading.Thread.Sleep(1000); // prevent windows to unlock the file
                log.DebugFormat(">>>>FileChange_{0}:{1}, {2}", GetHashCode(), e.ChangeType.ToString(), e.FullPath);
                // Runs through the synchronized LoadFromFile, so a query in progress finishes
                // before the tables are cleared.
                LoadFromFile(e.FullPath);
            }
            catch (System.Exception ex)
            {
                log.ErrorFormat("FileChange: Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Function to append new node to the document.
        /// A selected command may not be contained in the product profiles;
        /// this function appends a new node to the document based on the
        /// command list (TMCMcommandHashtable) built from the anti-virus TVCS product.
        /// </summary>
        /// <param name="Command" />
        /// <param name="doc" />
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AppendXmlNodeFromCALLEDORProfile(string Command, XmlDocument doc)
        {
            // Adds one CommandItem element for Command, taken from the TVCS table, as the last
            // child of doc's root. Nothing is added when the TVCS table is null or the name is not
            // in it. doc must already have a root element.
            if (TMCMcommandHashtable != null)
            {
                CommandItem cmditem = (CommandItem)TMCMcommandHashtable[Command];
                if (cmditem != null)
                {
                    // Unlike SetCommandItem, this never writes a Language attribute.
                    XmlElement elem = doc.CreateElement(XML_DOCUMENT_COMMANDITEM);

                    if (cmditem.AccessPrivilege != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_AccessPrivilege, cmditem.AccessPrivilege);
                    }

                    if (cmditem.Category != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Category, cmditem.Category);
                    }

                    if (cmditem.CCGIAlias != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CCGIAlias, cmditem.CCGIAlias);
                    }

                    if (cmditem.Command != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Command, cmditem.Command);
                    }

                    if (cmditem.CommandLevel != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_CommandLevel, cmditem.CommandLevel);
                    }

                    if (cmditem.GroupSetting != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_GroupSetting, cmditem.GroupSetting);
                    }

                    if (cmditem.MenuOrder != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_MenuOrder, cmditem.MenuOrder);
                    }

                    if (cmditem.Page != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_Page, cmditem.Page);
                    }

                    if (cmditem.SystemCommand != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_SystemCommand, cmditem.SystemCommand);
                    }

                    if (cmditem.UIModule != null)
                    {
                        elem.SetAttribute(XML_DOCUMENT_COMMANDITEM_ATTRIBUTE_UIModule, cmditem.UIModule);
                    }

                    doc.DocumentElement.AppendChild(elem);
                }
            }
        }

        /// <summary>
        /// This function corrects the format of version value
        /// </summary>
        /// <param name="Version" /> version string with unspecifed format. 
        /// <returns /> Correct version 
        private string CorrectVersionFormat(String Version, System.Globalization.CultureInfo culinfo)
        {
            //Correct the version as "x.xx" or "x.x" like "1.06" or "1.1".
            // In any case that version contain more than one '.', we will ignore other extra digit
            int j = Version.IndexOf('.');
            // Cuts a version at its second dot and reformats the head as a double. Example:
            // "2.0.1234" has dots at indexes 1 and 3, so Substring(0, 3) gives "2.0", which
            // formats as "2". A string with no dot or with a single dot is returned unchanged,
            // even if it is not a number.
            int k = 0;
            string CorrectedVersion = Version;
            if (-1 != j)
            {
                k = Version.IndexOf('.', j + 1);
                if (k != -1)
                {
                    // Double.Parse can still throw here when the part before the second dot is not
                    // numeric.
                    CorrectedVersion = String.Format("{0}", Double.Parse(Version.Substring(0, k), culinfo.NumberFormat));
                }
            }
            return CorrectedVersion;
        }

        /// <summary>
        /// Keeps the first profile for each Type+Category+Language+MenuVersion+TargetVersion
        /// string. This Hashtable compares keys with case sensitivity, unlike ProductHashtable. The
        /// returned array follows Hashtable order, not the input order.
        /// </summary>
        private ProductProfile[] RemoveDuplicateProductProfile(ProductProfile[] pps)
        {
            String key = "";
            System.Collections.Hashtable validpp = new Hashtable();
            ProductProfile[] rpp = null;
            foreach (ProductProfile p in pps)
            {
                key = p.Type + p.Category + p.Language + p.MenuVersion + p.TargetVersion;
                if (validpp.ContainsKey(key) == false)
                {
                    validpp.Add(key, p);
                }
            }
            rpp = new ProductProfile[validpp.Count];
            validpp.Values.CopyTo(rpp, 0);
            return rpp;
        }

        //Implementation of TvcsID to StringID mapping
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ProductProfile Contain(ProductProfile profile, ref String languageVersion)
        {
            // Finds the stored profile for a caller's profile in up to three steps: its own
            // language, then the language that idMappingWrapper maps to as the default product
            // language, and finally g_Language. The caller's object is changed along the way: its
            // versions are normalized and its Language may be replaced. languageVersion reports
            // the language used. Returns null when nothing matches or no profiles are loaded.
            ProductProfile retValue = null;
            // When ProductHashtable is null, this initial value is what the caller gets back.
            languageVersion = profile.Language;
            if (ProductHashtable != null)
            {
                System.Globalization.CultureInfo culinfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                // Uses the same en-US culture as ConstructAllProductProfile, so the key built here
                // uses the same version form as the stored keys.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                try
                {
                    log.DebugFormat("original MenuVersion={0}, original TargetVersion={1} ", profile.MenuVersion, profile.TargetVersion);
                    // Example: "3.00" becomes "3", matching a stored key built from a file version
                    // of "3.0".
                    profile.MenuVersion = Double.Parse(profile.MenuVersion, System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat).ToString();
                    profile.TargetVersion = Double.Parse(profile.TargetVersion, System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat).ToString();
                    log.DebugFormat("double MenuVersion={0}, double TargetVersion={1}", profile.MenuVersion, profile.TargetVersion);
                }
                catch (FormatException)
                {
                    profile.MenuVersion = CorrectVersionFormat(profile.MenuVersion, System.Threading.Thread.CurrentThread.CurrentCulture);
                    profile.TargetVersion = CorrectVersionFormat(profile.TargetVersion, System.Threading.Thread.CurrentThread.CurrentCulture);
                    log.ErrorFormat("format MenuVersion={0}, format TargetVersion={1}", profile.MenuVersion, profile.TargetVersion);
                }
                String key = profile.Type + profile.Category + profile.Language + profile.MenuVersion + profile.TargetVersion;
                log.DebugFormat("1st input key " + key);

                // The fallback applies only when the exact key misses. Without idMappingWrapper,
                // the key is rebuilt unchanged.
                if (ProductHashtable[key] == null)
                {
                    String defaultProductLanguageID = String.Empty;
                    if (idMappingWrapper != null)
                    {
                        defaultProductLanguageID =
                                idMappingWrapper.GetStringIDbyNameFromIDMappingTable(profile.Language,
                                    PRODUCT_TYPE_TVCS, "DefaultProductLanguage");
                        // The mapped language is written into the caller's profile even if this
                        // second lookup also misses.
                        profile.Language = defaultProductLanguageID;
                        languageVersion = profile.Language;
                    }
                    key = profile.Type + profile.Category + profile.Language + profile.MenuVersion + profile.TargetVersion;
                    log.DebugFormat("2nd input key " + key);
                }

                // The last step uses g_Language in the key but leaves profile.Language as it was.
                if (ProductHashtable[key] == null)
                {
                    key = profile.Type + profile.Category + g_Language + profile.MenuVersion + profile.TargetVersion;
                    languageVersion = g_Language;
                    log.DebugFormat("3rd input key " + key);
                }

                log.DebugFormat("final key " + key);
                if (ProductHashtable[key] != null)
                {
                    retValue = (ProductProfile)ProductHashtable[key];
                }

                // The thread culture is set back only on this path; when ProductHashtable is null
                // it was never changed.
                System.Threading.Thread.CurrentThread.CurrentCulture = culinfo;
            }

            log.DebugFormat("languageVersion=({0})", languageVersion);

            return retValue;
        }

        /// <summary>
        /// OP_NOOP on a ProductProfile means the level passed to the query applies; as a query
        /// level it maps to an empty string.
        /// </summary>
        public enum CommandLevel { OP_FOLDER_ONLY, OP_ENTITY_ONLY, OP_CONTROL_MANAGER_PARENT, OP_NOOP };
        /// <summary>
        /// Each value maps to one COMMAND_CATEGORY string through
        /// GetCommandCategoryCorrespondString.
        /// </summary>
        public enum Category { execute, configure, view, nonui, execute_nonui };
        /// <summary>
        /// Decides how GetCommandXmlDocumentByProducts combines the command lists of several
        /// profiles.
        /// </summary>
        public enum Operation { union, intersection };
        /// <summary>
        /// Serves both as a lookup request and as a stored entry. Callers fill Type, Category,
        /// Language and the versions. Stored profiles also hold their CommandHashtable. Contain
        /// changes request objects in place.
        /// </summary>
        public class ProductProfile
        {
            private string type;
            private string category;
            private string language;
            private string menuversion;
            private string targetversion;
            /// <summary>
            /// Set only on profiles built by ConstructAllProductProfile; a caller-built profile
            /// leaves it null.
            /// </summary>
            private Hashtable commandhashtable;
            /// <summary>
            /// A value other than OP_NOOP overrides the query's level for this profile alone.
            /// </summary>
            private CommandLevel cmdlevel = CommandLevel.OP_NOOP;
            public ProductProfile(string type, string category, string language, string menuversion, string targetversion)
            {
                this.type = type;
                this.category = category;
                this.language = language;
                this.menuversion = menuversion;
                this.targetversion = targetversion;
            }

            public string Type
            {
                get { return this.type; }
                set { this.type = value; }
            }

            public string Category
            {
                get { return this.category; }
                set { this.category = value; }
            }

            public string Language
            {
                get { return this.language; }
                set { this.language = value; }
            }

            public string MenuVersion
            {
                get { return this.menuversion; }
                set { this.menuversion = value; }
            }

            public string TargetVersion
            {
                get { return this.targetversion; }
                set { this.targetversion = value; }
            }

            public Hashtable CommandHashtable
            {
                get { return this.commandhashtable; }
                set { this.commandhashtable = value; }
            }

            public CommandLevel CommandLevel
            {
                get { return this.cmdlevel; }
                set { this.cmdlevel = value; }
            }
        }
        /// <summary>
        /// Exposes debugtrace, so callers can turn the profile dumps in the two command query
        /// methods on and off.
        /// </summary>
        public bool DebugTrace { get => debugtrace; set => debugtrace = value; }
    }

}
