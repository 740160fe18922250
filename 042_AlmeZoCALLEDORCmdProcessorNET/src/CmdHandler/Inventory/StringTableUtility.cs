/*
 * Loads display names from an XML string table once and answers ID-to-name lookups. The first read
 * of Instance builds the only object under a lock. Its constructor reads the install path and
 * language from the system configuration. ParseStringTables then reads StringTable.xml from the
 * App_Data folder and keeps, for each of four named tables, a dictionary from each entry's ID
 * attribute to its DisplayName attribute. GetDisplayNameByID reads those dictionaries without
 * locking and returns an empty string for anything it cannot find. Load failures are logged rather
 * than thrown, so a missing or broken file yields empty lookups instead of an exception.
 */
using System;                                                                                                                                                
using System.Collections.Generic;                                                                                                                            
using System.Xml;                                                                                                                                            
                                                                                                                                                         
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;                                                                                                     
                                                                                                                                                         
using log4net;                                                                                                                                               
using System.Reflection;                                                                                                                                     
                                                                                                                                                         
namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory                                                                                              
{                                                                                                                                                            
    /// <summary>
    /// Sealed with a private constructor, so Instance is the only way to get an object.
    /// </summary>
    public sealed class StringTableUtility                                                                                                                   
    {                                                                                                                                                        
        /// <summary>
        /// Static log4net logger; messages from this class carry the __CmdHandler_Inventory__
        /// prefix in their text.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(StringTableUtility));                                                               
                                                                                                                                                             
        // Fix FindBugs warnings: singleton for instance                                                                                                     
        public static StringTableUtility Instance                                                                                                            
        {                                                                                                                                                    
            get                                                                                                                                              
            {                                                                                                                                                
                // Every read takes the lock, even after creation, so two threads reading Instance
                // for the first time cannot both run the constructor.
                lock (m_objLock)                                                                                                                             
                {                                                                                                                                            
                    // Only the first caller builds the object. If the constructor throws, instance
                    // stays null and the exception reaches that caller, so the next read tries
                    // again.
                    if (instance == null)                                                                                                                    
                    {                                                                                                                                        
                        instance = new StringTableUtility();                                                                                                 
                    }                                                                                                                                        
                }                                                                                                                                            
                                                                                                                                                             
                // Returned outside the lock; this class never changes the field again once it is
                // set.
                return instance;                                                                                                                             
            }                                                                                                                                                
        }                                                                                                                                                    
                                                                                                                                                         
        /// <summary>
        /// The outer key is the string table name, and the inner dictionary maps entry ID to
        /// display name. It is assigned once in the constructor and only read afterwards.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> m_dictStringTables;                                                                           
                                                                                                                                                             
        /// <summary>
        /// Holds the single object once it is built; it is null before the first read of Instance.
        /// </summary>
        private static StringTableUtility instance;                                                                                                          
                                                                                                                                                             
        /// <summary>
        /// Appended to the install path in the constructor to form the full file path.
        /// </summary>
        private string m_strStringTableFilename = "StringTable.xml";                                                                                         
        /// <summary>
        /// The constructor replaces the en_US initializer with the configured language, and
        /// ParseStringTables falls back to en_US when that value is empty.
        /// </summary>
        private string m_strCALLEDORLanguage = "en_US";                                                                                                          
        /// <summary>
        /// Empty until the constructor builds it from configuration. It ends with a backslash, so
        /// the file name can be appended directly.
        /// </summary>
        private string m_strCALLEDORInstallPath = String.Empty;                                                                                                  
        /// <summary>
        /// Static so that all callers share one lock before any object exists; it guards creation
        /// of instance.
        /// </summary>
        private static object m_objLock = new Object();                                                                                                      
                                                                                                                                                             
        /// <summary>
        /// Only these four tables are loaded, and GetDisplayNameByID finds only these names. A name
        /// absent from the file is skipped during loading.
        /// </summary>
        private List<string> m_lstrStringTableName = new List<string>(                                                                                       
            new string[] {                                                                                                                                   
                "UserCentralErrorMsg",                                                                                                                       
                "UserCentralCriteriaInfo",                                                                                                                   
                "EndpointDirectoryExportColumnName",                                                                                                         
                "UserDirectoryExportColumnName" });                                                                                                          
                                                                                                                                                             
        /// <summary>
        /// Runs once, under the lock in Instance, and fills m_dictStringTables before the object is
        /// returned to anyone.
        /// </summary>
        private StringTableUtility()                                                                                                                         
        {                                                                                                                                                    
            SystemConfigurationXmlWrapper xmlCfg = new SystemConfigurationXmlWrapper();                                                                      
            // The configuration must be loaded before the two parameter lookups below.
            xmlCfg.LoadFromFile("");                                                                                                                         
                                                                                                                                                             
            // The configured install path is joined as is, so it must end with a separator. For
            // example, Root\ gives Root\WebUI\WebApp\App_Data\, and the file read is
            // Root\WebUI\WebApp\App_Data\StringTable.xml.
            this.m_strCALLEDORInstallPath = xmlCfg.GetValueByParameterName("m_strTMS_InstallPath") + @"WebUI\WebApp\App_Data\";                                  
            // Selects which Language element of the file is read.
            this.m_strCALLEDORLanguage = xmlCfg.GetValueByParameterName("m_strTMS_Language");                                                                    
            // ParseStringTables catches its own errors, so a missing or malformed file does not
            // stop construction; it only leaves fewer tables or none.
            this.m_dictStringTables = ParseStringTables(String.Format("{0}{1}", this.m_strCALLEDORInstallPath, this.m_strStringTableFilename),                   
                    m_lstrStringTableName, this.m_strCALLEDORLanguage);                                                                                          
        }                                                                                                                                                    
                                                                                                                                                             
        /// <summary>
        /// Builds the map from table name to entries. It loads the whole file, picks the
        /// StringTable matching each requested name under the chosen language and the fixed
        /// category, and copies each child element's ID and DisplayName attributes. Any exception
        /// stops the work, and the tables collected up to that point are returned.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> ParseStringTables(                                                                            
            string strFilepath, List<string> lstrStringTableName, string strLang)                                                                            
        {                                                                                                                                                    
            // Created before the try, so the catch path can still return the tables already added.
            Dictionary<string, Dictionary<string, string>> dictStringTables = new Dictionary<string, Dictionary<string, string>>();                          
            XmlDocument xmlDoc = new XmlDocument();                                                                                                          
            m_log.InfoFormat("__CmdHandler_Inventory__: Enter {0}", MethodInfo.GetCurrentMethod().Name);                                                     
                                                                                                                                                             
            try                                                                                                                                              
            {                                                                                                                                                
                m_log.InfoFormat("__CmdHandler_Inventory__: StringTable filepath = {0}", strFilepath);                                                       
                // Throws on a missing file or malformed XML; the catch below then leaves the
                // result empty.
                xmlDoc.Load(strFilepath);                                                                                                                    
                                                                                                                                                             
                // An empty language falls back to en_US, the same as the field default.
                if (strLang == String.Empty || strLang.Length == 0)                                                                                          
                {                                                                                                                                            
                    strLang = "en_US";                                                                                                                       
                }                                                                                                                                            
                                                                                                                                                             
                // Tables are processed in list order, and each gets its own XPath query.
                foreach (string strStringTableName in lstrStringTableName)                                                                                   
                {                                                                                                                                            
                    // For en_US and UserCentralErrorMsg this yields
                    // StringTables/Language[@Type='en_US']/Category[@Type='SLF_PRODUCT_TVCS']/StringTable[@Name='UserCentralErrorMsg'].
                    // The path is relative to the document, so StringTables must be the root
                    // element.
                    string strXpathToStringTable = String.Format("{0}{1}{2}",                                                                                
                        "StringTables/Language[@Type='", strLang,                                                                                            
                        "']/Category[@Type='SLF_PRODUCT_TVCS']/StringTable[@Name='" + strStringTableName + "']");                                            
                                                                                                                                                             
                    m_log.DebugFormat("__CmdHandler_Inventory__: Xpath = {0}", strXpathToStringTable);                                                       
                                                                                                                                                             
                    // The query may match several elements; only the first is used below.
                    XmlNodeList xmlNodeListOfStringTable = xmlDoc.SelectNodes(strXpathToStringTable);                                                        
                                                                                                                                                             
                    if (xmlNodeListOfStringTable == null || xmlNodeListOfStringTable.Count == 0)                                                                                                    
                    {                                                                                                                                        
                        m_log.Error("__CmdHandler_Inventory__: Didn't find any string that is defined in StringTable.xml.");                                 
                        // A missing table is skipped rather than stored empty. It is then absent
                        // from the map, and every lookup in it returns an empty string.
                        continue;                                                                                                                            
                    }                                                                                                                                        
                                                                                                                                                             
                    string strAttributeName = String.Empty;                                                                                                  
                    string strAttributeValue = String.Empty;                                                                                                 
                    // Each table gets a fresh dictionary, so one ID can map to different names in
                    // different tables.
                    Dictionary<string, string> dictEachStringTable = new Dictionary<string, string>();                                                       
                                                                                                                                                             
                    // Walks only the direct children of the first matching StringTable; elements
                    // nested deeper are not read.
                    foreach (XmlNode xmlNodeEachString in xmlNodeListOfStringTable[0])                                                                       
                    {                                                                                                                                        
                        // Comments, whitespace and text nodes are skipped, and any element counts,
                        // whatever its tag name.
                        if (xmlNodeEachString == null || xmlNodeEachString.NodeType != XmlNodeType.Element)                                                  
                            continue;                                                                                                                        
                                                                                                                                                             
                        // Reset for each element, so an element without ID or DisplayName does not
                        // inherit the previous element's values; a missing attribute stays an
                        // empty string.
                        strAttributeName = String.Empty;                                                                                                     
                        strAttributeValue = String.Empty;                                                                                                    
                                                                                                                                                             
                        // Only ID and DisplayName are read, matched with exact case; other
                        // attributes are ignored.
                        for (int i = 0; i < xmlNodeEachString.Attributes.Count; i++)                                                                         
                        {                                                                                                                                    
                            if (xmlNodeEachString.Attributes[i].Name.Equals("ID"))                                                                           
                            {                                                                                                                                
                                strAttributeName = xmlNodeEachString.Attributes[i].Value;                                                                    
                            }                                                                                                                                
                            else if (xmlNodeEachString.Attributes[i].Name.Equals("DisplayName"))                                                             
                            {                                                                                                                                
                                strAttributeValue = xmlNodeEachString.Attributes[i].Value;                                                                   
                            }                                                                                                                                
                        }                                                                                                                                    
                                                                                                                                                             
                        // A duplicate ID keeps the first entry's display name, and later ones are
                        // dropped without logging. Elements lacking ID all share the empty key, so
                        // only the first of them is kept.
                        if (!dictEachStringTable.ContainsKey(strAttributeName))                                                                              
                        {                                                                                                                                    
                            dictEachStringTable.Add(strAttributeName, strAttributeValue);                                                                    
                        }                                                                                                                                    
                    }                                                                                                                                        
                                                                                                                                                             
                    // Add throws on a repeated table name; the four names in the list are
                    // distinct, so each is added once.
                    dictStringTables.Add(strStringTableName, dictEachStringTable);                                                                           
                }                                                                                                                                            
            }                                                                                                                                                
            catch (Exception ex)                                                                                                                             
            {                                                                                                                                                
                // Only the exception message is logged, and the method still returns the tables
                // finished before the failure.
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, ex.Message);                         
            }                                                                                                                                                
                                                                                                                                                             
            m_log.InfoFormat("__CmdHandler_Inventory__: Leave {0}", MethodInfo.GetCurrentMethod().Name);                                                     
            return dictStringTables;                                                                                                                         
        }                                                                                                                                                    
                                                                                                                                                             
        /// <summary>
        /// Looks up a display name by table and ID. Every miss returns an empty string: a null
        /// argument, an unknown table or an unknown ID. That is the same value as an entry whose
        /// DisplayName is empty, so callers cannot tell the cases apart. For example,
        /// UserCentralErrorMsg with an ID stored in that table returns its DisplayName, while a
        /// table name outside the four loaded ones returns an empty string.
        /// </summary>
        public string GetDisplayNameByID(string strTableName, string strID)                                                                                  
        {                                                                                                                                                    
            // Null is checked first because Dictionary.ContainsKey throws ArgumentNullException on
            // a null key.
            if (strTableName == null || strID == null || !this.m_dictStringTables.ContainsKey(strTableName))                                                
                return string.Empty;                                                                                                                         
                                                                                                                                                             
            Dictionary<string, string> dictEachStringTable = this.m_dictStringTables[strTableName];                                                          
                                                                                                                                                             
            // An unknown ID in a known table also yields an empty string.
            if (!dictEachStringTable.ContainsKey(strID))                                                                                                     
                return string.Empty;                                                                                                                         
                                                                                                                                                             
            return dictEachStringTable[strID];                                                                                                               
        }                                                                                                                                                    
    }                                                                                                                                                        
}                                                                                                                                                            
