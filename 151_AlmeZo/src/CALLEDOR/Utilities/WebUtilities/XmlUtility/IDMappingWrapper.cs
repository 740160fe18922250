/*
 * Answers lookups between names, alias names and IDs in an ID-mapping XML file, inside a table
 * under a product category. LoadFromFile builds the XmlQuery and binds a file-change callback, and
 * that callback reloads through LoadFromFile again. Each lookup formats an XPath for the matching
 * MapItem nodes and then selects one attribute from them into a delegate that stores it in a
 * local. If the query is not loaded or nothing matches, the default is returned: -1, an empty
 * string, or null, depending on the method. Name lookups by integer ID are memoized in cacheIDMap,
 * which every reload clears.
 */
using System;
using System.Xml.XPath;
using System.IO;
using System.Collections.Generic;
using log4net;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    public class IDMappingWrapper : XmlWrapper
    {

        // Table Name for IDMapping.xml
        public const string IDMAPPINGTABLE_COMMAND_TABLE_NAME = "CommandID";
        public const string IDMAPPINGTABLE_PRODUCTLANGUAGE_TABLE_NAME = "ProductLanguage";
        public const string IDMAPPINGTABLE_PRODUCTTYPE_TABLE_NAME = "ProductType";
        public const string IDMAPPINGTABLE_SINGLECONSOLEMENUID_TABLE_NAME = "SingleConsoleMenuID";
        public const string IDMAPPINGTABLE_PATTERNTYPEDEC = "PatternTypeDec";
        public const string IDMAPPINGTABLE_ENTITYINFO = "EntityStatus";
        public const string IDMAPPINGTABLE_WFENTITYINFO = "WFEntityStatus";
        public const string IDMAPPINGTABLE_ENGINETYPEDEC = "EngineTypeDec";
        public const string IDMAPPINGTABLE_DEFAULTPRODUCTLANGUAGE_TABLE_NAME = "DefaultProductLanguage";
        public const int IDMAPPINGTABLE_PRODUCTTYPE_ID_SLF_PRODUCT_TVCS = 0x14;
        public const int IDMAPPINGTABLE_PRODUCTTYPE_ID_SLF_PRODUCT_OFFICESCAN_CE = 15;
        public const int IDMAPPINGTABLE_PRODUCTTYPE_ID_SLF_PRODUCT_SERVERPROTECT_WINNT = 0x12;
        public const int IDMAPPINGTABLE_PRODUCTTYPE_ID_SLF_PRODUCT_SERVERPROTECT_NETAPP = 0x35;
        public const int IDMAPPINGTABLE_PRODUCTTYPE_ID_SLF_PRODUCT_SERVERPROTECT_STORAGE = 0x36;
        public const int IDMAPPINGTABLE_PRODUCTTYPE_ID_SLF_PRODUCT_SLF_PRODUCT_SCANMAIL_EX = 3;
        public const int IDMAPPINGTABLE_PRODUCTTYPE_ID_SLF_PRODUCT_TMCM_CASCADING_SERVER = 0x38;
        public const string IDMAPPINGTABLE_PRODUCTLANGUAGE_ALIASNAME_SLF_LANGUAGE_ENGLISH = "en";
        public const string IDMAPPINGTABLE_PRODUCTLANGUAGE_ALIASNAME_SLF_LANGUAGE_ENGLISH_CA = "en_CA";
        public const string IDMAPPINGTABLE_PRODUCTLANGUAGE_ALIASNAME_SLF_LANGUAGE_ENGLISH_GB = "en_GB";
        public const string IDMAPPINGTABLE_PRODUCTLANGUAGE_ALIASNAME_SLF_LANGUAGE_ENGLISH_US = "en_US";

        /// <summary>
        /// Keys join the requested attribute name, the ID, the product and the table with no
        /// separator, for example "Name20SLF_PRODUCT_TVCSProductType"; null results are stored too.
        /// </summary>
        private Dictionary<string, string> cacheIDMap = new Dictionary<string, string>();

        public IDMappingWrapper()
        {
            cacheIDMap.Clear();
        }

        /// <summary>
        /// After this runs, m_xmlQuery is null, so every lookup returns its default until
        /// LoadFromFile succeeds again.
        /// </summary>
        public override void ClearResource()
        {
            ClearEventResource();

            m_xmlQuery = null;
            cacheIDMap.Clear();
        }

        /// <summary>
        /// Loads the xml file and watches it for changes
        /// </summary>
        /// <param name="Filename">the Filename with full path</param>
        /// <returns>successful or not</returns>
        public override bool LoadFromFile(string Filename)
        {
            // Clearing first drops the previous binding and the cached names, so no name from the
            // old file content survives a reload.
            ClearResource();
            m_xmlQuery = new XmlQuery(Filename);

            BindFileChangeEvent(Filename, new FileWatcherClass.FileChange(FileChange));
            // The only return value is true; a failure to build the query surfaces as an exception
            // instead.
            return true;
        }

        /// <summary>
        /// Gets the ID via the associated Name in the specified table. 
        /// </summary>
        /// <param name="Name">Searching for the Node 'MapItem/@Name'</param>
        /// <param name="ProductName">Searching for the Node 'IDMapping/Category/@Type'</param>
        /// <param name="TableName">Searching for the Node 'IDMapping/Category/IDMappingTable/@Name'</param>
        /// <returns>-1 if error occured!</returns>
        public int GetIDbyNameFromIDMappingTable(string Name, string ProductName, string TableName)
        {
            int Return = -1;

            if (m_xmlQuery != null)
            {
                XmlQuery.EvalInt eval = new XmlQuery.EvalInt(delegate(int ID) { Return = ID; });

                // For example, Name "Foo", product "SLF_PRODUCT_TVCS" and table "ProductType"
                // select
                // /IDMapping/Category[@Type='SLF_PRODUCT_TVCS']/IDMappingTable[@Name='ProductType']/MapItem[@Name='Foo'].
                string PathName = String.Format("/IDMapping/Category[@Type='{0}']/IDMappingTable[@Name='{1}']/MapItem[@Name='{2}']",
                        ProductName, TableName, Name);

                // The inner Select finds the MapItem nodes; the outer Select reads their @ID and
                // hands it to eval as an int.
                m_xmlQuery.Select(m_xmlQuery.Select(PathName), "@ID", eval);
            }

            return Return;
        }

        public string GetStringIDbyNameFromIDMappingTable(string Name, string ProductName, string TableName)
        {
            // Unlike the int variant, a miss yields an empty string rather than -1.
            string ret = string.Empty;
            if (m_xmlQuery != null)
            {
                XmlQuery.EvalString eval = new XmlQuery.EvalString(delegate(string id) { ret = id; });
                string PathName = String.Format("/IDMapping/Category[@Type='{0}']/IDMappingTable[@Name='{1}']/MapItem[@Name='{2}']",
                        ProductName, TableName, Name);
                m_xmlQuery.Select(m_xmlQuery.Select(PathName), "@ID", eval);
            }
            return ret;
        }

        public int GetIDbyAliasNameFromIDMappingTable(string AliasName, string ProductName, string TableName)
        {
            int Return = -1;

            if (m_xmlQuery != null)
            {
                XmlQuery.EvalString eval = new XmlQuery.EvalString(delegate(string ID)
                {
                    // Only a lowercase "0x" prefix selects base 16, so "0x14" and "20" both give
                    // 20. "0X14" goes to base 10 and throws FormatException.
                    if (ID.StartsWith("0x"))        // Check if ID is a hex string
                        Return = Convert.ToInt32(ID, 16);
                    else
                        Return = Convert.ToInt32(ID, 10);
                });

                string PathName = String.Format("/IDMapping/Category[@Type='{0}']/IDMappingTable[@Name='{1}']/MapItem[@AliasName='{2}']",
                        ProductName, TableName, AliasName);

                m_xmlQuery.Select(m_xmlQuery.Select(PathName), "@ID", eval);
            }

            return Return;
        }

        /// <summary>
        /// Gets the Name via the Table 'IDMapping' by the associated ID
        /// </summary>
        /// <param name="ID">the ID as written in the table</param>
        /// <returns>the Name, empty if not found</returns>
        public string GetNamebyStringIDFromIDMappingTable(string ID, string ProductName, string TableName)
        {
            // The ID is compared as raw text, so "20" does not match an entry written as "0x14".
            string Return = String.Empty;

            if (m_xmlQuery != null)
            {
                XmlQuery.EvalString eval = new XmlQuery.EvalString(delegate(string Name) { Return = Name; });

                string PathName = String.Format("/IDMapping/Category[@Type='{0}']/IDMappingTable[@Name='{1}']/MapItem[@ID='{2}']",
                        ProductName, TableName, ID);

                m_xmlQuery.Select(m_xmlQuery.Select(PathName), "@Name", eval);
            }

            return Return;
        }

        /// <summary>
        /// Gets the Name via the Table 'IDMapping' by the associated ID
        /// </summary>
        /// <param name="ID">the ID</param>
        /// <returns>the Name, null if not found</returns>
        public string GetNamebyIDFromIDMappingTable(int ID, string ProductName, string TableName)
        {
            // A miss returns null here, while GetNamebyStringIDFromIDMappingTable returns an empty
            // string.
            return GetInputNamebyIDFromIDMappingTable("Name", ID, ProductName, TableName);
        }

        public string GetAliasNamebyIDFromIDMappingTable(int ID, string ProductName, string TableName)
        {
            return GetInputNamebyIDFromIDMappingTable("AliasName", ID, ProductName, TableName);
        }

        private string GetInputNamebyIDFromIDMappingTable(string InputName, int ID, string ProductName, string TableName)
        {
            string key = InputName + ID.ToString() + ProductName + TableName;
            // A cached null also returns here, so a miss stays a miss until the next reload clears
            // the cache.
            if (cacheIDMap.ContainsKey(key))
            {
                return cacheIDMap[key];
            }

            //** In IDMapping.xml ID="xxxx" may be in decimal or hex format
            //** so the calling parameter type is int.

            string Return = null;

            if (m_xmlQuery != null)
            {
                XmlQuery.EvalString eval = new XmlQuery.EvalString(delegate(string Name) { Return = Name; });

                string PathName = String.Format("/IDMapping/Category[@Type='{0}']/IDMappingTable[@Name='{1}']/MapItem[@ID='{2}']",
                        ProductName, TableName, ID);

                // The first attempt matches the decimal form, for example ID='20'.
                m_xmlQuery.Select(m_xmlQuery.Select(PathName), "@" + InputName, eval);

                if (Return == null)
                {
                    // Conversion.Hex gives uppercase digits with no prefix, so ID 26 matches
                    // ID='0x1A'; an entry written '0x1a' does not match, because XPath string
                    // comparison is case-sensitive.
                    PathName = String.Format("/IDMapping/Category[@Type='{0}']/IDMappingTable[@Name='{1}']/MapItem[@ID='0x{2}']",
                        ProductName, TableName, Microsoft.VisualBasic.Conversion.Hex(ID));

                    m_xmlQuery.Select(m_xmlQuery.Select(PathName), "@" + InputName, eval);
                }
            }

            // The result is cached even when m_xmlQuery is null, but the next LoadFromFile clears
            // it.
            cacheIDMap[key] = Return;

            return Return;
        }

        #region FileChangeHandler
        private void FileChange(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Waits one second on the watcher's callback thread before reloading the file.
                System.Threading.Thread.Sleep(1000);

                log.DebugFormat(">>>>FileChange_{0}:{1}, {2}", this.GetHashCode(), e.ChangeType.ToString(), e.FullPath);

                // If the reload throws, the exception is only logged; ClearResource has already
                // set m_xmlQuery to null, so lookups return defaults until a later change reloads
                // successfully.
                LoadFromFile(e.FullPath);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("FileChange: Exception: {0}", ex.ToString());
            }
        }
        #endregion

        //function similar to  GetNamebyIDFromIDMappingTable();
        //put the searching result to dictionary which Dictionary<string,string> is <ID, Name> 
        public Dictionary<string, string> GetIdNameByTableName(string tableName)
        {
            Dictionary<string, string> dret = new Dictionary<string, string>();
            if (m_xmlQuery != null)
            {
                // The category is fixed to SLF_PRODUCT_TVCS, whatever the caller wants.
                string xmlPath = string.Format("/IDMapping/Category[@Type='SLF_PRODUCT_TVCS']/IDMappingTable[@Name='{0}']/MapItem", tableName);
                XPathNodeIterator xpit = m_xmlQuery.Select(xmlPath);
                while (xpit.MoveNext())
                {
                    // Keys are the raw ID attribute strings, and a missing attribute reads as an
                    // empty string; a repeated ID makes Add throw out of this method.
                    dret.Add(xpit.Current.GetAttribute("ID", ""), xpit.Current.GetAttribute("Name", ""));
                }
            }
            else
            {
                log.DebugFormat("[IDMappingXmlWrapper][GetIdNameByTableName] m_xmlQuery is null ");
            }
            return dret;
        }

    }
}
