/*
 * Loads the criteria definitions once and turns a JSON criteria request into a SQL where clause.
 * The single shared instance is created on first use: its constructor reads the install path from
 * system configuration and lets three converters fill one dictionary from the same
 * CriteriaDefinition.xml. GetSQLStmtByCriteriaRequest decodes the request and hands it, with that
 * dictionary, to BindParamToSQLStatement, which picks the converter by the request's top-level
 * key. It then pulls label IDs and sort settings out of the same request. Errors are logged and
 * end in an empty or partial result rather than an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using log4net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using JSON = AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory
{
    public sealed class CriteriaUtility
    {
        /// <summary>
        /// Assigned only at the end of a successful load; if loading throws, it stays null and
        /// later requests pass that null to the converters.
        /// </summary>
        private readonly Dictionary<string, object> m_CriteriaDefinition;

        private static CriteriaUtility m_objInstance;
        /// <summary>
        /// The lock makes concurrent first callers share one instance; later calls only return the
        /// cached object, even one whose constructor failed to load definitions.
        /// </summary>
        public static CriteriaUtility Instance
        {
            get
            {
                lock (m_objLock)
                {
                    if (m_objInstance == null)
                    {
                        m_objInstance = new CriteriaUtility();
                    }
                }
                return m_objInstance;
            }
        }

        private readonly string m_strCALLEDORInstallPath = String.Empty;
        static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(CriteriaUtility));

        static readonly string m_strCriteriaFilename = @"CriteriaDefinition.xml";
        private string m_strCALLEDORLanguage = "en_US";
        private string m_strCriteriaRootname = "CALLEDOR";//default: CALLEDOR or could be: Directory (for export case)
        static private object m_objLock = new Object();

        //Constructor
        private CriteriaUtility()
        {
            m_log.InfoFormat("__CmdHandler_Inventory__: Enter CriteriaUtility constructor");
            try
            {
                SystemConfigurationXmlWrapper sysCfg = new SystemConfigurationXmlWrapper();
                sysCfg.LoadFromFile("");
                // The configured install path is joined with no separator added, so its value must
                // end with one for the file path to be valid.
                m_strCALLEDORInstallPath = sysCfg.GetValueByParameterName("m_strTMS_InstallPath") + @"WebUI\WebApp\App_Data\";
                m_strCALLEDORLanguage = sysCfg.GetValueByParameterName("m_strTMS_Language");

                Dictionary<string, object> CriteriaDefinition = new Dictionary<string, object>();

                // The three converters share one dictionary by reference, each adding its own kind
                // of definition read from the same file; the root name is read only at this point.
                XMLFilterResourceConverter.XmlToObject(
                    string.Format("{0}{1}", m_strCALLEDORInstallPath, m_strCriteriaFilename),
                    m_strCriteriaRootname,
                    ref CriteriaDefinition);

                XMLSearchCriteriaConverter.XmlToObject(
                    string.Format("{0}{1}", m_strCALLEDORInstallPath, m_strCriteriaFilename),
                    ref CriteriaDefinition);

                XMLAdvSearchCriteriaConverter.XmlToObject(
                    string.Format("{0}{1}", m_strCALLEDORInstallPath, m_strCriteriaFilename),
                    ref CriteriaDefinition);
                m_CriteriaDefinition = CriteriaDefinition;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message.ToString());
            }
            m_log.InfoFormat("__CmdHandler_Inventory__: Leave CriteriaUtility constructor");
        }

        //m_strCriteriaRootname default is "CALLEDOR"
        //But for export case that use "Directory"
        public string CriteriaRootname
        {
            get
            {
                return m_strCriteriaRootname;
            }
            // Null or empty values are ignored, keeping the previous name. The instance must
            // already exist to call this, so the constructor's load has used the default name, and
            // setting it changes only what the getter returns.
            set
            {
                lock (m_objLock)
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        m_strCriteriaRootname = value;
                        m_log.DebugFormat("__CmdHandler_Inventory__: Set criteria rootname = {0}", value);
                    }
                }
            }
        }//m_strCriteriaRootname

        /// <summary>
        /// Returns the where clause built from the criteria JSON and fills the ref outputs along
        /// the way. Sort outputs are reset before parsing, so any failure leaves an empty sort
        /// column and ascending order; strLabelIDs is written only when the request has
        /// LabelResource and otherwise keeps the caller's value.
        /// </summary>
        public string GetSQLStmtByCriteriaRequest(InventoryDatabaseUtility objInventory, string strUserGuid, 
            string strCriteriaJSON, string strResourceType,
            ref string strSQLCacheStmt, ref string strSortBy, ref bool bSortAsc, ref string strLabelIDs)
        {
            String strSQLWhereClause = String.Empty;
            Object objResult;
            Hashtable hbRequestCriteria = null;

            m_log.InfoFormat("__CmdHandler_Inventory__: Enter {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);

            strSortBy = String.Empty;
            bSortAsc = true;

            try
            {
                objResult = JSON.JsonDecode(strCriteriaJSON);
                // Anything other than a JSON object at the top level is logged and skipped, so the
                // method returns an empty clause.
                if (objResult.GetType() != typeof(Hashtable))
                {
                    m_log.DebugFormat("__CmdHandler_Inventory__: Incorrect criteria type. Criteria's type = {0}", objResult.GetType());
                }
                else
                {
                    hbRequestCriteria = (Hashtable)JSON.JsonDecode(strCriteriaJSON);
                    m_log.DebugFormat("__CmdHandler_Inventory__: Request Params. criteria = {0}", strCriteriaJSON);

                    // The clause is built before labels and sort are read, so a bad label or sort
                    // entry that throws below still leaves this clause to be returned.
                    strSQLWhereClause = BindParamToSQLStatement(objInventory, hbRequestCriteria, strUserGuid, strResourceType, m_CriteriaDefinition, ref strSQLCacheStmt);

                    if(hbRequestCriteria.ContainsKey("LabelResource"))
                    {
                        ArrayList arrLabel = (ArrayList)hbRequestCriteria["LabelResource"];
                        // Joins the label IDs with commas, e.g. [3, 7, 9] gives "3,7,9"; an empty
                        // array leaves strLabelIDs untouched.
                        for(int i=0;i<arrLabel.Count;i++)
                        {
                            if(i==0)
                                strLabelIDs = arrLabel[i].ToString();
                            else
                                strLabelIDs = strLabelIDs+","+arrLabel[i].ToString();
                        }//for
                        m_log.DebugFormat("__CmdHandler_Inventory__: strLabelIDs= {0}", strLabelIDs);
                    }

                    if (hbRequestCriteria.ContainsKey("sort"))
                    {
                        Hashtable sortValue = (Hashtable)hbRequestCriteria["sort"];
                        // Missing keys fall back to no column and ascending, e.g.
                        // {"column":"user"} gives strSortBy "user" and bSortAsc true. A value of
                        // another type makes the cast throw, which the catch below logs.
                        strSortBy = sortValue.ContainsKey("column") ? (string)sortValue["column"] : string.Empty;
                        bSortAsc = sortValue.ContainsKey("sortAsc") ? (bool)sortValue["sortAsc"] : true;
                    }
                }
            } 
            catch (Exception e)
            {
                m_log.ErrorFormat("__CmdHandler_Inventory__: Parse criteria fail.  Exception = {0}", e.Message.ToString());
            }
            m_log.DebugFormat("__CmdHandler_Inventory__: SQL statement: {0}", strSQLWhereClause);
            m_log.InfoFormat("__CmdHandler_Inventory__: Leave {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
            return strSQLWhereClause;
        }//GetSQLStmtByCriteriaRequest


        /// <summary>
        /// Collects the first element of each entry under AdvSearchResource.AdvU_ADGroup, e.g.
        /// [["G1","x"],["G2"]] gives ["G1","G2"]. A missing AdvU_ADGroup yields an empty list, but
        /// AdvSearchResource itself must be present or the nested lookup throws.
        /// </summary>
        public List<string> HasAdvU_ADGroup(JObject objAdvSearchValue)
        {
            List<string> lstAdvU_ADGroup = new List<string>();

            JArray objValue = (JArray)objAdvSearchValue["AdvSearchResource"]["AdvU_ADGroup"];
            if (objValue != null)
            {
                int itemCount = objValue.Count;

                for (int i = 0; i < itemCount; i++)
                {
                    JArray item = (JArray)objValue[i];
                    lstAdvU_ADGroup.Add(item[0].ToString());
                }
            }

            return lstAdvU_ADGroup;
        }//HasAdvU_ADGroup


        /// <summary>
        /// Chooses the converter by top-level key: SearchResource takes precedence over
        /// AdvSearchResource, and the filter-resource path is the default. Each path uses only some
        /// of the arguments: the user GUID and cache statement go only to the advanced search, and
        /// the resource type only to the filter path.
        /// </summary>
        public static string BindParamToSQLStatement(
            InventoryDatabaseUtility objInventory,
            Hashtable hbRequestCriteria, 
            string strUserGuid,
            string strResourceType,
            Dictionary<string, object> dictCriteriaDefinition,
            ref string strSQLCacheStmt)
        {
            String strSQLWhereClause = String.Empty;
            try
            {
                // To build inventory custom filter SQL query statement

                if (hbRequestCriteria.ContainsKey("SearchResource"))
                {
                    strSQLWhereClause = XMLSearchCriteriaConverter.BindParamToSQLCollection(hbRequestCriteria, dictCriteriaDefinition);
                }
                else if (hbRequestCriteria.ContainsKey("AdvSearchResource"))
                {
                    strSQLWhereClause = XMLAdvSearchCriteriaConverter.BindParamToSQLCollection(objInventory, hbRequestCriteria, strUserGuid, dictCriteriaDefinition, ref strSQLCacheStmt);
                }
                else
                {
                    strSQLWhereClause = XMLFilterResourceConverter.BindParamToSQLCollection(objInventory, hbRequestCriteria, strResourceType, dictCriteriaDefinition);
                }
            } 
            catch (SystemException e)
            {
                // Only SystemException is caught here; it is logged and the empty clause is
                // returned, while other exception types reach the caller.
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
            }
            return strSQLWhereClause;
        }//BindParamToSQLStatement
    }
}
