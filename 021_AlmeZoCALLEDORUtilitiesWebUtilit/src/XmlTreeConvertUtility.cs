/*
 * Builds an obout tree control from a flat DataTable of tree rows that carry Guid and ParentGuid
 * links and optional nested-set LeftIndex/RightIndex values. The constructor checks the table and
 * turns it into an XmlDocument. ConvertToOboutTree then runs three passes in a fixed order:
 * EnumerateEdge builds one element per row and stores it in a hashtable keyed by upper-cased guid;
 * ConnectNodes moves each element under its parent's element; ContructOboutTree starts at the
 * chosen root and writes checkbox, radio, selectable or plain HTML for each node into the Tree.
 * SetXmlWrapper must run first, because product lookups use the static wrappers. A resource class
 * supplies the localized tooltip labels.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;
using System.Text;
using System.Web;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using log4net;
using log4net.Config;
using obout_ASPTreeView_2_NET;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    /// <summary>
    ///  A temp name for the exception
    /// </summary>
    public class FlatTreeXmlTohierarchicalTreeXmlException : System.Exception
    {
        /// <summary>
        /// Passes the message to the base exception. The constructor below throws it when the table
        /// lacks a required column or has no rows.
        /// </summary>
        public FlatTreeXmlTohierarchicalTreeXmlException(string ErrorMsg)
            : base(ErrorMsg)
        {
        }
    }

    /// <summary>
    ///  Convert a flat tree xml to a hierarchical tree xml
    /// </summary>
    public class FlatTreeXmlTohierarchicalTreeXml
    {
        /// <summary>
        /// One logger shared by all instances. The static constructor loads its configuration.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(typeof(FlatTreeXmlTohierarchicalTreeXml));

        /// <summary>
        /// Chooses the input type that ComposeHtml writes. Its integer value (0 or 1) is also
        /// passed to subtree pages as the CheckType query parameter.
        /// </summary>
        public enum CheckType
        {
            CT_checkbox = 0,
            CT_radio = 1
        };

        /// <summary>
        /// Each value pairs with one tag prefix in AddPrefix and RemovePrefix.
        /// </summary>
        public enum PostbackNodeType { OSCESearch = 1, Search = 2, Node = 3, CasSearch = 4, LocSearch = 5 };

        /// <summary>
        /// Holds the table as XML. Elements built in EnumerateEdge are created from this document,
        /// so ConnectNodes can append them to one another.
        /// </summary>
        private XmlDocument srcdoc = null;
        /// <summary>
        /// Maps the upper-cased row guid to its element, so parent and root lookups ignore case.
        /// ConvertToOboutTree clears it at the start of every call.
        /// </summary>
        Hashtable hashtable = null;
        /// <summary>
        /// Set by ConvertToOboutTree before EnumerateEdge reads it, so it must not be null when a
        /// conversion runs. Rows whose Guid it contains get no element.
        /// </summary>
        private StringCollection m_discardguidlist = null;

        /// <summary>
        /// "Node" plus the guid is each element's name. The same string is the node id passed to
        /// the Tree and the checkbox value.
        /// </summary>
        public const string TREENODE_TAG_PREFIX = "Node";
        public const string CHECKBOX_TAG_PREFIX = "chk_";
        public const string SEARCH_TAG_PREFIX = "Search";
        public const string OSCE_SEARCH_TAG_PREFIX = "OSCESearch";
        /// <summary>
        /// The length of a guid in its hyphenated text form: 32 hex digits plus 4 hyphens.
        /// RemovePrefix cuts exactly this many characters after a search prefix.
        /// </summary>
        public const int GUID_LENGTH = 36;
        public const string CASCADING_SEARCH_TAG_PREFIX = "CASSearch";
        public const string LOCAL_SEARCH_TAG_PREFIX = "LOCSearch";

        /// <summary>
        /// These three wrappers are static, so every instance and every request in the process
        /// shares the last values given to SetXmlWrapper.
        /// </summary>
        static protected IDMappingWrapper m_idmappingwrapper = null;
        static protected StringTableXmlWrapper m_stringtablewrapper = null;
        static protected ProductProfileXmlWrapper m_productProfileWrapper = null;

        /// <summary>
        /// Runs once, before the type is first used, so log4net reads its configuration from the
        /// application config before any logging.
        /// </summary>
        static FlatTreeXmlTohierarchicalTreeXml()
        {
            XmlConfigurator.Configure();
        }

        /// <summary>
        ///  Set the Xmlwrappers to convert XML 
        /// </summary>
        static public void SetXmlWrapper(IDMappingWrapper IDMappingWrapper, StringTableXmlWrapper StringtableWrapper, ProductProfileXmlWrapper productProfileWrapper)
        {
            // All three are replaced together. ConvertProductTypeToProductDisplayName and the
            // ProductLanguage branch of EnumerateEdge call them and need them to be set.
            m_idmappingwrapper = IDMappingWrapper;
            m_stringtablewrapper = StringtableWrapper;
            m_productProfileWrapper = productProfileWrapper;
        }

        /// <summary>
        /// Convert product type to product name
        /// </summary>
        protected string ConvertProductTypeToProductDisplayName(int ProductType)
        {
            // A two-step lookup: the type number is turned into a name from the ID mapping table,
            // and that name is then turned into a display name from the string table.
            string TableConstSring = m_idmappingwrapper.GetNamebyIDFromIDMappingTable(ProductType, "SLF_PRODUCT_TVCS", "ProductType");
            return m_stringtablewrapper.GetDisplayNameByID(TableConstSring, "SLF_PRODUCT_TVCS", "ProductID");
        }

        /// <summary>
        /// Get Status Image File Name
        /// </summary>
        protected string GetStatusImageFileName(int status, ref string Comment)
        {
            // Maps a status code to an icon path and sets Comment to a localized tooltip. For
            // example, 100 gives ent_active.gif with ONLINE_ID, and 101 gives
            // ent_product_inactive.gif with OFFLINE_ID. For 102 only the tooltip is set and an
            // empty path is returned. Any other code leaves Comment as passed in and also returns
            // an empty path.
            if (0 == status)
            {
                Comment = XmlTreeConvertUtility.XmlTreeConvertUtility.DEAD_ID;
                return "../images/ent_dead.gif";
            }
            else if (3 == status)
            {
                Comment = XmlTreeConvertUtility.XmlTreeConvertUtility.DISABLE_ID;
                return "../images/ent_disable.gif";
            }
            else if (2 == status)
            {
                Comment = XmlTreeConvertUtility.XmlTreeConvertUtility.OFFLINE_ID;
                return "../images/ent_inactive.gif";
            }
            else if (101 == status)
            {
                Comment = XmlTreeConvertUtility.XmlTreeConvertUtility.OFFLINE_ID;
                return "../images/ent_product_inactive.gif";
            }
            else if ((1 == status) || (100 == status))
            {
                Comment = XmlTreeConvertUtility.XmlTreeConvertUtility.ONLINE_ID;
                return "../images/ent_active.gif";
            }
            else if (102 == status)
            {
                Comment = XmlTreeConvertUtility.XmlTreeConvertUtility.ROAMING_ID;
            }
            return "";
        }
		
        /// <summary>
        /// Requires the five named columns; LeftIndex, RightIndex and the product columns may be
        /// absent. DataTable.WriteXml names each row element after the table, so EnumerateEdge and
        /// ConnectNodes find rows only if the table is named tb_TreeNode.
        /// </summary>
        public FlatTreeXmlTohierarchicalTreeXml(DataTable table)
        {
            if ((!table.Columns.Contains("Guid")) || (!table.Columns.Contains("Type")) || (!table.Columns.Contains("DisplayName")) || (!table.Columns.Contains("ParentGuid")) || (!table.Columns.Contains("IconName")))
            {
                log.Error("Schema error");
                throw new FlatTreeXmlTohierarchicalTreeXmlException("Schema error");
            }
            if (table.Rows.Count <= 0)
            {
                log.Error("Empty table");
                throw new FlatTreeXmlTohierarchicalTreeXmlException("Empty table");
            }

            // The table is written to memory and read back as text for LoadXml.
            MemoryStream stream = new MemoryStream();
            table.WriteXml(stream);

            StreamReader sr = new StreamReader(stream);
            // WriteXml leaves the stream positioned at its end. Resetting it to the start lets
            // ReadToEnd return the whole XML instead of an empty string.
            stream.Position = 0;

            srcdoc = new XmlDocument();
            // for security reason, prevent to load external DTD or schema
            // by set XmlResolver to null
            srcdoc.XmlResolver = null;
            srcdoc.LoadXml(sr.ReadToEnd());
            log.DebugFormat("Tree XmlDocument InnerXml = {0}", srcdoc.InnerXml);
        }

        /// <summary>
        /// When true, checkbox clicks call ob_t2c; when false, they call ob_t2c_1. The value is
        /// also passed to subtree pages as CheckUpwards.
        /// </summary>
        public bool RecursiveCheckUpwards
        {
            get { return recursivecheckupwards; }
            set { recursivecheckupwards = value; }
        }
        /// <summary>
        /// Defaults to true. For product type 15, or a product that
        /// AgentlessUtility.IsAgentlessEndpointProduct matches, it keeps Type 2 nodes from getting
        /// a subtree url.
        /// </summary>
        public bool ExcludeOsceDomain
        {
            get { return excludeoscedomain; }
            set { excludeoscedomain = value; }
        }

        /// <summary>
        /// For a Type 2 node with descendants, either this flag or ExcludeClient alone is enough to
        /// withhold the subtree url.
        /// </summary>
        public bool ExcludeDomain
        {
            get { return excludedomain; }
            set { excludedomain = value; }
        }

        /// <summary>
        /// Has the same effect as ExcludeDomain on Type 2 nodes. It is also passed on to subtree
        /// pages.
        /// </summary>
        public bool ExcludeClient
        {
            get { return excludeclient; }
            set { excludeclient = value; }
        }

        /// <summary>
        /// Logs each array element at Info level as "Prefix = value".
        /// </summary>
        private void PrintStringArray(string Prefix, string[] Array)
        {
            foreach (string i in Array)
            {
                log.InfoFormat("{0} = {1}", Prefix, i);
            }
        }

        /// <summary>
        /// All four flags are written into every subtree url, so the page that loads a subtree can
        /// rebuild it with the same options.
        /// </summary>
        private bool recursivecheckupwards = true;
        private bool excludeoscedomain = true;
        private bool excludedomain = false;
        private bool excludeclient = false;

        /// <summary>
        /// Copied from the parameter in ConvertToOboutTree so that ComposeHtml can read it for
        /// every node.
        /// </summary>
        private CheckType checktype;

        /// <summary>
        /// The order of steps matters. Elements must exist in the hashtable before ConnectNodes
        /// links them, and the links must exist before the root's descendants are walked.
        /// DisableGuidList must not be null when EnableCheck or EnableSelect is true, because
        /// ComposeHtml calls Contains on it.
        /// </summary>
        public void ConvertToOboutTree(ref Tree tree, string RootGuid, bool EnableCheck, string[] PreCheckGuidList, long[] PreCheckLeftIndexList, long[] PreCheckRightIndexList, string SubtreeUrl, bool Expanded, ref StringCollection DisableGuidList, bool EnablePartial, bool EnableSelect, bool EnableConfigureReplicationFilterSubtree, bool ExcludeOsceclient, bool CheckDisabled, CheckType checktype, ref StringCollection discardguidlist)
        {
            log.InfoFormat("RootGuid = {0}, EnableCheck = {1}, SubtreeUrl = {2}, Expanded = {3}, EnablePartial = {4}", RootGuid, EnableCheck, SubtreeUrl, Expanded, EnablePartial);
            log.InfoFormat("EnableSelect = {0}, EnableConfigureReplicationFilterSubtree = {1}, ExcludeOsceclient = {2}, CheckDisabled = {3}, checktype = {4}", EnableSelect, EnableConfigureReplicationFilterSubtree, ExcludeOsceclient, CheckDisabled, checktype);
            this.checktype = checktype;
            // The hashtable is reused across calls, so elements from an earlier conversion cannot
            // be picked up as parents or roots.
            if (hashtable != null)
            {
                hashtable.Clear();
            }
            else
            {
                hashtable = new Hashtable();
            }

            m_discardguidlist = discardguidlist;

            // First pass: creates one unattached element per row that is not discarded.
            EnumerateEdge(SubtreeUrl, Expanded, EnableCheck, EnablePartial, EnableSelect, EnableConfigureReplicationFilterSubtree, ExcludeOsceclient, CheckDisabled, checktype);

            // Second pass: builds the hierarchy among those elements.
            ConnectNodes();

            // Third pass: writes HTML into the Tree, starting from RootGuid.
            ContructOboutTree(ref tree, RootGuid, EnableCheck, PreCheckGuidList, PreCheckLeftIndexList, PreCheckRightIndexList, ref DisableGuidList, EnableSelect, CheckDisabled);
        }

        /// <summary>
        /// For each row, reads the child elements by name, then builds a new element carrying every
        /// attribute the later passes read: html, img, exp, url, Type, ParentGuid, EntityTooltip,
        /// StatusIconName, StatusIconTooltip, LeftIndex and RightIndex.
        /// </summary>
        private void EnumerateEdge(string SubtreeUrl, bool Expanded, bool EnableChek, bool EnablePartial, bool EnableSelect, bool EnableConfigureReplicationFilterSubtree, bool ExcludeOsceclient, bool CheckDisabled, CheckType checktype)
        {
            foreach (XmlNode node in srcdoc.DocumentElement.SelectNodes("tb_TreeNode"))
            {
                string GUID = "";
                string Type = "";
                string DisplayName = "";
                string ParentGUID = "";
                string IconName = "";
                // WriteXml omits null columns. A row without index values keeps -1 for both, so
                // the difference is 0 and no subtree url is built.
                long LeftIndex = -1;
                long RightIndex = -1;

                string ProductTypeDisplayName = "";
                string ProductVersion = "";
                string ComputerName = "";
                string IPAdressList = "";
                string StatusImageFileName = "";
                string StatusTooltip = "";
                int ProductType = 0;
                bool exclude = false;
                int ProductLanguage = 0;
                bool discard = false;
                bool leafnode = false;

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name == "Guid")
                    {
                        GUID = node.ChildNodes[i].InnerText;

                        // StringCollection.Contains compares exact strings, so here case matters,
                        // unlike the hashtable lookups. Breaking early skips the remaining fields,
                        // which the skipped row does not need.
                        if (m_discardguidlist.Contains(GUID))
                        {
                            discard = true;
                            break;
                        }
                    }
                    else if (node.ChildNodes[i].Name == "Type")
                    {
                        Type = node.ChildNodes[i].InnerText;
                    }
                    else if (node.ChildNodes[i].Name == "DisplayName")
                    {
                        DisplayName = node.ChildNodes[i].InnerText;
                    }
                    else if (node.ChildNodes[i].Name == "ParentGuid")
                    {
                        ParentGUID = node.ChildNodes[i].InnerText;
                    }
                    else if (node.ChildNodes[i].Name == "IconName")
                    {
                        IconName = node.ChildNodes[i].InnerText;
                    }
                    else if (node.ChildNodes[i].Name == "LeftIndex")
                    {
                        // long.Parse throws FormatException on non-numeric text, which aborts the
                        // whole conversion.
                        LeftIndex = long.Parse(node.ChildNodes[i].InnerText);
                    }
                    else if (node.ChildNodes[i].Name == "RightIndex")
                    {
                        RightIndex = long.Parse(node.ChildNodes[i].InnerText);
                    }
                    else if (node.ChildNodes[i].Name == "ProductLanguage")
                    {
                        ProductLanguage = int.Parse(node.ChildNodes[i].InnerText);
                        m_idmappingwrapper.GetAliasNamebyIDFromIDMappingTable(ProductLanguage, "SLF_PRODUCT_TVCS", "ProductLanguage");
                    }
                    else if (node.ChildNodes[i].Name == "MenuVersion")
                    {
                    }
                    else if (node.ChildNodes[i].Name == "ProductType")
                    {
                        // The number is kept for the exclusion rules, and its display name goes
                        // into the entity tooltip.
                        ProductType = int.Parse(node.ChildNodes[i].InnerText);
                        ProductTypeDisplayName = ConvertProductTypeToProductDisplayName(ProductType);
                        string TableConstSring = m_idmappingwrapper.GetNamebyIDFromIDMappingTable(ProductType, "SLF_PRODUCT_TVCS", "ProductType");
                    }
                    else if (node.ChildNodes[i].Name == "ProductVersion")
                    {
                        ProductVersion = node.ChildNodes[i].InnerText;
                    }
                    else if (node.ChildNodes[i].Name == "ComputerName")
                    {
                        ComputerName = node.ChildNodes[i].InnerText;
                    }
                    else if (node.ChildNodes[i].Name == "IPAddressList")
                    {
                        IPAdressList = node.ChildNodes[i].InnerText;
                    }
                    else if (node.ChildNodes[i].Name == "Status")
                    {
                        // A non-numeric status throws FormatException. Otherwise the icon path and
                        // the tooltip are both filled from the code.
                        StatusImageFileName = GetStatusImageFileName(int.Parse(node.ChildNodes[i].InnerText), ref StatusTooltip);
                    }
                    else if (node.ChildNodes[i].Name == "IsLeafNode")
                    {
                        // bool.Parse ignores case, so the "true"/"false" text written by WriteXml
                        // parses.
                        leafnode = bool.Parse(node.ChildNodes[i].InnerText);
                    }
                }
                if (discard)
                {
                    continue;
                }

                // A row with no Type element leaves Type empty, and int.Parse throws
                // FormatException.
                int TypeValue = int.Parse(Type);
                // Types 1, 3 and 5 keep their icon name as given. Every other type checks that the
                // icon exists under the application's TreeIcons/Icons folder and falls back to
                // product_entity.gif. That check needs HttpContext.Current, so it works only
                // inside a request.
                switch (TypeValue)
                {
                    case 1:
                        // do nothing
                        break;
                    case 3:
                        break;
                    case 5:
                        break;

                    default:
                        string AppPath = HttpContext.Current.Request.ApplicationPath;
                        string AppFullPath = HttpContext.Current.Request.MapPath(AppPath);
                        if (false == File.Exists(string.Format("{0}/TreeIcons/Icons/{1}", AppFullPath, IconName)))
                        {
                            IconName = "product_entity.gif";
                        }
                        break;
                }

                // The prefix makes the name start with a letter. A guid can begin with a digit,
                // which CreateElement would reject as an XML name.
                XmlElement element = srcdoc.CreateElement(TREENODE_TAG_PREFIX + GUID);

                // Encoded here because ComposeHtml puts this value into HTML as it stands.
                element.SetAttribute("html", HttpUtility.HtmlEncode(DisplayName));
                element.SetAttribute("img", IconName);
                // Stored as text and compared with "True" when nodes are added to the Tree.
                element.SetAttribute("exp", Expanded ? "True" : "False");

                StringBuilder urlbuilder = new StringBuilder();

                exclude = false;

                // Under nested-set numbering a node has (Right - Left - 1) / 2 descendants. With
                // Left 4 and Right 5 the difference is 1, a leaf, so no url is built. With Left 4
                // and Right 9 it is 5, two descendants, so a url may be built.
                if (((SubtreeUrl.Length > 0)) && ((RightIndex - LeftIndex) > 1))
                {
                    log.DebugFormat("ProductType({0}), excludeoscedomain({1}), ExcludeOsceclient({2}) ProductVersion({3}) Type({4}), LeafNode({5})", ProductType, excludeoscedomain, ExcludeOsceclient, ProductVersion, TypeValue, leafnode);
                    // A row flagged as a leaf never gets a subtree url, whatever its indexes say.
                    if (leafnode == true)
                    {
                        exclude = true;
                    }
                    else if (((ProductType == 15 || AgentlessUtility.IsAgentlessEndpointProduct(ProductType))))
                    {
                        //if the parent node is osce domain node
                        if (excludeoscedomain)
                        {
                            // Only Type 2 nodes of these products are excluded while
                            // ExcludeOsceDomain is on.
                            exclude = (TypeValue == 2);
                        }
                        //if select the osce domain itself
                        else if (ExcludeOsceclient)
                        {
                            // Versions 6.5 through 7.3 inclusive exclude Type 2, and other
                            // versions exclude Type 3. For example, "7.0" excludes Type 2 and
                            // "8.0" excludes Type 3. InvariantCulture keeps "7.0" parsing the same
                            // under any server locale. Text such as "7.0.1" or an empty value
                            // throws, is logged, and leaves exclude false.
                            try
                            {
                                if ((6.5 <= double.Parse(ProductVersion, CultureInfo.InvariantCulture)) && (double.Parse(ProductVersion, CultureInfo.InvariantCulture) <= 7.3))
                                {
                                    exclude = (TypeValue == 2);
                                }
                                else
                                {
                                    exclude = (TypeValue == 3);
                                }
                            }
                            catch (Exception e)
                            {
                                log.ErrorFormat("Convert product version to double error : {0}",e.Message);
                            }
                        }

                    }
                    else if (TypeValue == 2)
                    {
                        if (excludedomain)
                        {
                            exclude = true;
                        }
                        else if (excludeclient)
                        {
                            exclude = true;
                        }
                    }

                    // bool.ToString gives "True"/"False", and CheckType is written as its number,
                    // so the subtree page receives every option this page used.
                    if (!exclude)
                    {
                        urlbuilder.AppendFormat("{0}?RootGuid={1}", SubtreeUrl, GUID);
                        urlbuilder.AppendFormat("&Expanded={0}", Expanded.ToString());
                        urlbuilder.AppendFormat("&EnableChek={0}", EnableChek.ToString());
                        urlbuilder.AppendFormat("&EnablePartial={0}", EnablePartial.ToString());
                        urlbuilder.AppendFormat("&EnableSelect={0}", EnableSelect.ToString());
                        urlbuilder.AppendFormat("&EnableConfigureReplicationFilterSubtree={0}", EnableConfigureReplicationFilterSubtree.ToString());
                        urlbuilder.AppendFormat("&ExcludeOsceclient={0}", ExcludeOsceclient.ToString());
                        urlbuilder.AppendFormat("&CheckDisabled={0}", CheckDisabled.ToString());
                        urlbuilder.AppendFormat("&SubTreeUrl={0}", SubtreeUrl);
                        urlbuilder.AppendFormat("&CheckType={0}", ((int)checktype).ToString());
                        urlbuilder.AppendFormat("&CheckUpwards={0}", recursivecheckupwards.ToString());
                        urlbuilder.AppendFormat("&ExcludeOscedomain={0}", excludeoscedomain.ToString());
                        urlbuilder.AppendFormat("&ExcludeDomain={0}", excludedomain.ToString());
                        urlbuilder.AppendFormat("&ExcludeClient={0}", excludeclient.ToString());
                    }
                }

                // Empty when no subtree link applies.
                element.SetAttribute("url", urlbuilder.ToString());
                element.SetAttribute("Type", Type);
                element.SetAttribute("ParentGuid", ParentGUID);

                // Make a tooltip for this entity
                element.SetAttribute("EntityTooltip",
                    XmlTreeConvertUtility.XmlTreeConvertUtility.PRODUCT_STRING_ID + HttpUtility.HtmlEncode(ProductTypeDisplayName) + HttpUtility.HtmlEncode(ProductVersion) + "&#13;&#10;" +
                    XmlTreeConvertUtility.XmlTreeConvertUtility.HOSTNAME_STRING_ID + HttpUtility.HtmlEncode(ComputerName) + "&#13;&#10;" +
                    XmlTreeConvertUtility.XmlTreeConvertUtility.IP_ADDRESS_STRING_ID + HttpUtility.HtmlEncode(IPAdressList));

                // Make a tooltip for status image
                element.SetAttribute("StatusIconName", StatusImageFileName);
                element.SetAttribute("StatusIconTooltip", StatusTooltip);

                element.SetAttribute("LeftIndex", LeftIndex.ToString());
                element.SetAttribute("RightIndex", RightIndex.ToString());

                // Hashtable.Add throws ArgumentException on a duplicate key. Two rows whose Guids
                // repeat, or differ only in case, therefore stop the conversion.
                hashtable.Add(GUID.ToUpper(), element);
            }
        }
		
        /// <summary>
        /// Re-reads the same rows and appends each child's element under its parent's element,
        /// looked up without regard to case. Siblings keep table row order. An element stays
        /// unattached if its row has no ParentGuid, or if it or its parent was discarded or is
        /// missing, so a discarded node's subtree cannot be reached from the root.
        /// </summary>
        private void ConnectNodes()
        {
            XmlNodeList list = srcdoc.DocumentElement.SelectNodes("tb_TreeNode");

            bool GUIDFound=false;
            bool ParentGUIDFound=false;

            foreach (XmlNode node in list)
            {
                string GUID = "";
                string ParentGUID = "";

                GUIDFound = false;
                ParentGUIDFound = false;

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name == "Guid")
                    {
                        GUID = node.ChildNodes[i].InnerText;
                        GUIDFound = true;
                    }
                    else if (node.ChildNodes[i].Name == "ParentGuid")
                    {
                        ParentGUID = node.ChildNodes[i].InnerText;
                        ParentGUIDFound = true;
                    }
                    // Stops reading a row once both values are known.
                    if (GUIDFound && ParentGUIDFound)
                    {
                        break;
                    }
                }
                
                if (GUID.Length > 0 && ParentGUID.Length > 0)
                {
                    XmlNode child = (XmlNode)hashtable[GUID.ToUpper()];

                    XmlNode parent = (XmlNode)hashtable[ParentGUID.ToUpper()];

                    if(child != null && parent != null )
                    {
                        // AppendChild moves the element out of any earlier position, so each
                        // element ends up under exactly one parent.
                        parent.AppendChild(child);
                    }
                }
            }
        }

        /// <summary>
        /// If the root guid is not found, the error is logged and the Tree is left unchanged. The
        /// guid passed on is cut from the element name, so it keeps the row's original case, which
        /// AppendNodeToOboutTree needs for its exact name comparison.
        /// </summary>
        private void ContructOboutTree(ref Tree tree, string RootGuid, bool EnableCheck, string[] PreCheckGuidList, long[] PreCheckLeftIndexList, long[] PreCheckRightIndexList, ref StringCollection DisableGuidList, bool EnableSelect, bool CheckDisabled)
        {
            XmlNode node = (XmlNode)hashtable[RootGuid.ToUpper()];
            if (node == null)
            {
                log.ErrorFormat("Root node {0} not found", RootGuid);
                return;
            }
            // manage root node
            string imagehtml="";
            // imagehtml is filled by ComposeHtml through the ref parameter.
            string rootnodehtml = ComposeHtml(node, EnableCheck, PreCheckGuidList, PreCheckLeftIndexList, PreCheckRightIndexList, ref DisableGuidList, EnableSelect, CheckDisabled, ref imagehtml);
            tree.AddRootNode(rootnodehtml, null, imagehtml);

            AppendNodeToOboutTree(ref tree, node.Name.Substring(TREENODE_TAG_PREFIX.Length), node.ChildNodes, EnableCheck, PreCheckGuidList, PreCheckLeftIndexList, PreCheckRightIndexList, ref DisableGuidList, EnableSelect, CheckDisabled);
        }

        /// <summary>
        /// Returns a node's label HTML and sets ImageHtml. EnableCheck takes priority over
        /// EnableSelect, and with neither set only the label is written. The element name (Node
        /// plus guid) serves as the input value and as the argument to the select handler.
        /// </summary>
        private string ComposeHtml(XmlNode node, bool EnableCheck, string[] PreCheckGuidList, long[] PreCheckLeftIndexList, long[] PreCheckRightIndexList, ref StringCollection DisableGuidList, bool EnableSelect, bool CheckDisabled, ref string ImageHtml)
        {
            string returnHtml = "";
            string lname = node.Name;
            string lhtml = node.Attributes["html"].Value;
            ImageHtml = node.Attributes["img"].Value;
            if (EnableCheck)
            {
                string CheckFuncName = "";
                string OnClickEvent = "";

                // Every checkbox click first calls trend_OnGetCurrentChecked, then the check
                // handler chosen below.
                CheckFuncName = "trend_OnGetCurrentChecked(this);";

                log.DebugFormat("recursivecheckupwards = {0}", recursivecheckupwards);
                if (recursivecheckupwards == true)
                {
                    OnClickEvent = string.Format("onclick='{0} ob_t2c(this)'", CheckFuncName);
                } else {
                    OnClickEvent = string.Format("onclick='{0} ob_t2c_1(this)'", CheckFuncName);
                }

                log.DebugFormat("checktype = {0}", checktype);
                // Every input shares the name "chk_", so the form posts all checked values
                // together. A radio input gets no onclick handler.
                if (checktype == CheckType.CT_checkbox)
                {
                    returnHtml = "<input class='c' type='checkbox' id='" + CHECKBOX_TAG_PREFIX + lname +
                        "' " + OnClickEvent + " name='" + CHECKBOX_TAG_PREFIX + "' value='" + lname + "'";
                }
                else if (checktype == CheckType.CT_radio)
                {
                    returnHtml = "<input class='c' type='radio' id='" + CHECKBOX_TAG_PREFIX + lname +
                        "' name='" + CHECKBOX_TAG_PREFIX + "' value='" + lname + "'";
                }

                if (null != PreCheckGuidList)
                {
                    // Checking if the GUID is in the precheck guid list
                    bool PreChecked = false;
                    // Compared exactly with the guid part of the element name, so case matters
                    // here.
                    string PostbackGuid = lname.Substring(TREENODE_TAG_PREFIX.Length);
                    foreach (string i in PreCheckGuidList)
                    {
                        if (i == PostbackGuid)
                            PreChecked = true;
                    }
                    if (PreChecked)
                    {
                        returnHtml += " CHECKED ";
                    }
                    else
                    {
                        // Checking if the GUID in in the precheck guid list's subtree
                        long LeftIndex = -1;
                        long RightIndex = -1;
                        // The attributes always exist because EnumerateEdge sets them. TryParse
                        // leaves 0 if the text does not parse.
                        long.TryParse(node.Attributes["LeftIndex"].Value, out LeftIndex);
                        long.TryParse(node.Attributes["RightIndex"].Value, out RightIndex);

                        bool DisplayItalic = false;
                        if (null != PreCheckLeftIndexList)
                        {
                            for (int i = 0; i < PreCheckLeftIndexList.Length; i++)
                            {
                                // A node is shown in italics when its range strictly contains a
                                // prechecked node's range. For example, a node with 2..11 around a
                                // prechecked node with 5..6 passes, since 2 < 5 and 11 > 6. The
                                // right-index list is read at the same positions, so it must be at
                                // least as long as the left list.
                                if (((LeftIndex * RightIndex) != 0) && (LeftIndex < PreCheckLeftIndexList[i]) && (RightIndex > PreCheckRightIndexList[i]))
                                {
                                    DisplayItalic = true;
                                    break;
                                }
                            }
                        }
                        if (DisplayItalic)
                        {
                            // Italic case should be manage here
                            returnHtml = returnHtml.Replace("class='c'", "class='ccc'");
                        }
                    }
                }

                // Entries are compared with the element name, so they must include the "Node"
                // prefix. CheckDisabled disables every input.
                if (CheckDisabled || (DisableGuidList.Contains(lname)))
                {
                    returnHtml += " DISABLED ";
                }
                // Closes the input tag and appends the label, which was already HTML-encoded.
                returnHtml += "/><NOBR>" + lhtml + "</NOBR>";
            }
            else if (true == EnableSelect)
            {
                if (false == DisableGuidList.Contains(lname))
                {
                    // Types 1, 3 and 5 get a plain clickable span. Other types get a status image
                    // and a title with the entity tooltip. The image src is empty when
                    // GetStatusImageFileName found no icon.
                    switch (int.Parse(node.Attributes["Type"].Value))
                    {
                        case 1:
                        case 3:
                        case 5:
                            {
                                returnHtml = string.Format("<span onclick=\"onselectednode('{0}')\" ><NOBR>{1}</NOBR></span>", lname, lhtml);
                                break;
                            }
                        default:
                            {
                                string StatusImageTag = string.Format("<img src=\"{0}\" align=\"absmiddle\" alt=\"{1}\" />",
                                    node.Attributes["StatusIconName"].Value,
                                    node.Attributes["StatusIconTooltip"].Value);

                                returnHtml = string.Format("{3}<span onclick=\"onselectednode('{0}')\" title=\"{2}\"><NOBR>{1}</NOBR></span>", lname, lhtml,
                                   node.Attributes["EntityTooltip"].Value,
                                   StatusImageTag);
                                break;
                            }
                    }
                    // Meant to go inside a double-quoted attribute: the quote after the image name
                    // closes that attribute, and onclick follows as a new one, so clicking the
                    // icon also selects the node.
                    ImageHtml = string.Format("{0}\" onclick=\"onselectednode('{1}') " , node.Attributes["img"].Value, lname);
                }
                else
                {
                    // A node in DisableGuidList cannot be selected and shows only its label.
                    returnHtml = "<NOBR>" + lhtml + "</NOBR>";
                }
            }
            else
            {
                returnHtml = "<NOBR>" + lhtml + "</NOBR>";
            }
            return returnHtml;
        }
		
        /// <summary>
        /// Walks depth-first and adds each parent before its children, so every tree.Add can refer
        /// to a parent id already added. Direct children of the root attach to the id "root".
        /// Deeper nodes use their parent's element name, which is the id that parent was given.
        /// </summary>
        private void AppendNodeToOboutTree(ref Tree tree, string RootGuid, XmlNodeList nodelist, bool EnableCheck, string[] PreCheckGuidList, long[] PreCheckLeftIndexList, long[] PreCheckRightIndexList, ref StringCollection DisableGuidList, bool EnableSelect, bool CheckDisabled)
        {
            foreach (XmlNode node in nodelist)
            {
                // calculate html
                string imagehtml="";
                string lhtml = ComposeHtml(node, EnableCheck, PreCheckGuidList, PreCheckLeftIndexList, PreCheckRightIndexList, ref DisableGuidList, EnableSelect, CheckDisabled, ref imagehtml);

                if (TREENODE_TAG_PREFIX + RootGuid == node.ParentNode.Name)
                {
                    // exp becomes true only for the exact text "True".
                    tree.Add("root", node.Name, lhtml, ((node.Attributes["exp"].Value == "True") ? true : false), imagehtml, node.Attributes["url"].Value);
                }
                else
                {
                    tree.Add(node.ParentNode.Name, node.Name, lhtml, ((node.Attributes["exp"].Value == "True") ? true : false), imagehtml, node.Attributes["url"].Value);
                }
                if (0 < node.ChildNodes.Count)
                {
                    AppendNodeToOboutTree(ref tree, RootGuid, node.ChildNodes, EnableCheck, PreCheckGuidList, PreCheckLeftIndexList, PreCheckRightIndexList, ref DisableGuidList, EnableSelect, CheckDisabled);
                }
            }
        }

        /// <summary>
        /// The prefixes are tested in a fixed order. OSCESearch, LOCSearch and CASSearch come
        /// before Search because each contains "Search". The guid is cut starting at the prefix
        /// length, so the prefix must be at the start of the input. For example, "CASSearch" plus a
        /// 36-character guid gives CasSearch and that guid. A search input shorter than prefix plus
        /// 36 characters throws ArgumentOutOfRangeException. With no prefix the result is null and
        /// nodetype is left unchanged.
        /// </summary>
        public static string RemovePrefix(string input, ref PostbackNodeType nodetype)
        {
            string outputguid=null;
            if (-1 != input.IndexOf(OSCE_SEARCH_TAG_PREFIX))
            {
                nodetype = PostbackNodeType.OSCESearch;
                outputguid = input.Substring(OSCE_SEARCH_TAG_PREFIX.Length, GUID_LENGTH);
            }
            else if (-1 != input.IndexOf(LOCAL_SEARCH_TAG_PREFIX))
            {
                nodetype = PostbackNodeType.LocSearch;
                outputguid = input.Substring(LOCAL_SEARCH_TAG_PREFIX.Length, GUID_LENGTH);
            }
            else if (-1 != input.IndexOf(CASCADING_SEARCH_TAG_PREFIX))
            {
                nodetype = PostbackNodeType.CasSearch;
                outputguid = input.Substring(CASCADING_SEARCH_TAG_PREFIX.Length, GUID_LENGTH);
            }
            else if (-1 != input.IndexOf(SEARCH_TAG_PREFIX))
            {
                nodetype = PostbackNodeType.Search;
                outputguid = input.Substring(SEARCH_TAG_PREFIX.Length, GUID_LENGTH);
            }
            else if (-1 != input.IndexOf(TREENODE_TAG_PREFIX))
            {
                nodetype = PostbackNodeType.Node;
                // Node ids take the whole rest of the string instead of a fixed length.
                outputguid = input.Substring(TREENODE_TAG_PREFIX.Length);
            }
            return outputguid;
        }

        /// <summary>
        /// Prepends the prefix for the given type. For example, Node with a guid gives the element
        /// name used as the tree id and checkbox value. An undefined enum value returns null.
        /// </summary>
        public static string AddPrefix(string inputguid, PostbackNodeType nodetype)
        {
            string ret = null;
            if (nodetype == PostbackNodeType.Search)
            {
                ret = SEARCH_TAG_PREFIX + inputguid;
            }
            else if (nodetype == PostbackNodeType.Node)
            {
                ret = TREENODE_TAG_PREFIX + inputguid;
            }
            else if (nodetype == PostbackNodeType.OSCESearch)
            {
                ret = OSCE_SEARCH_TAG_PREFIX + inputguid;
            }
            else if (nodetype == PostbackNodeType.CasSearch)
            {
                ret = CASCADING_SEARCH_TAG_PREFIX + inputguid;
            }
            else if (nodetype == PostbackNodeType.LocSearch)
            {
                ret = LOCAL_SEARCH_TAG_PREFIX + inputguid;
            }
            return ret;
        }

    }
 }

namespace XmlTreeConvertUtility {
    using System;

    /// <summary>
    /// Gives typed access to the localized strings in the assembly's
    /// XmlTreeConvertUtility.XmlTreeConvertUtility resource. The status tooltips and the entity
    /// tooltip labels come from here.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class XmlTreeConvertUtility {

        /// <summary>
        /// Created on first access of ResourceManager and reused afterwards.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// While null, each GetString call uses the current thread's UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal XmlTreeConvertUtility() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("XmlTreeConvertUtility.XmlTreeConvertUtility", typeof(XmlTreeConvertUtility).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // A culture set here applies process-wide to every property of this class.
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each string property looks the value up again on every access. ResourceManager.GetString
        /// returns null when a key is absent.
        /// </summary>
        internal static string DEAD_ID {
            get {
                return ResourceManager.GetString("DEAD_ID", resourceCulture);
            }
        }

        internal static string DISABLE_ID {
            get {
                return ResourceManager.GetString("DISABLE_ID", resourceCulture);
            }
        }

        /// <summary>
        /// Placed before the computer name in the entity tooltip.
        /// </summary>
        internal static string HOSTNAME_STRING_ID {
            get {
                return ResourceManager.GetString("HOSTNAME_STRING_ID", resourceCulture);
            }
        }

        internal static string IP_ADDRESS_STRING_ID {
            get {
                return ResourceManager.GetString("IP_ADDRESS_STRING_ID", resourceCulture);
            }
        }

        internal static string OFFLINE_ID {
            get {
                return ResourceManager.GetString("OFFLINE_ID", resourceCulture);
            }
        }

        internal static string ONLINE_ID {
            get {
                return ResourceManager.GetString("ONLINE_ID", resourceCulture);
            }
        }

        /// <summary>
        /// Placed before the product display name and version in the entity tooltip.
        /// </summary>
        internal static string PRODUCT_STRING_ID {
            get {
                return ResourceManager.GetString("PRODUCT_STRING_ID", resourceCulture);
            }
        }

        internal static string ROAMING_ID {
            get {
                return ResourceManager.GetString("ROAMING_ID", resourceCulture);
            }
        }
    }
}

namespace XmlTreeConvertUtility.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// One synchronized instance is created when the type is initialized and shared by every
        /// caller.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Returns the shared instance; it never creates a new one.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
