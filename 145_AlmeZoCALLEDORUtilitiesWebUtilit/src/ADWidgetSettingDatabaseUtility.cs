/*
 * Runs stored procedures and text queries against SQL Server on behalf of one membership user, for
 * exception labels, sites, report-line custom lists, report-line layers and configuration values.
 * Most public methods open a fresh connection, set a 30-second timeout, run one command and return
 * a DataTable, a JArray or an ADWidgetSettingGenericError. The connection string is loaded once
 * and then shared by every instance. Private helpers turn request models into XML strings that are
 * passed as Xml parameters, including subnets expanded into hex start and end addresses. Adding or
 * deleting a custom site or custom list, and setting the default layer, also write an audit entry;
 * the deletions look up the affected names before the delete runs.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility
{
    /// <summary>
    /// Each instance acts for the user given to its constructor: that user's GUID goes into the
    /// procedures that take a user or logon GUID, and the user's name, group and GUID go into the
    /// audit calls.
    /// </summary>
    public class ADWidgetSettingDatabaseUtility
    {
        /// <summary>
        /// Tag placed at the start of most debug lines so that this class's log entries can be told
        /// apart.
        /// </summary>
        private static readonly string m_strDbgName = "__WebAPIADWidgetSettingUtility__";
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ADWidgetSettingDatabaseUtility));

        /// <summary>
        /// Applied as CommandTimeout, which ADO.NET reads in seconds, on every command built in
        /// this class except the per-ID name lookups.
        /// </summary>
        private const int SQL_TIMEOUT = 30;
        /// <summary>
        /// Static, so the first constructor that finds it null or empty fills it and every later
        /// instance in the process reuses the same string.
        /// </summary>
        private static string m_strConn;
        private string m_strUserGuid;
        /// <summary>
        /// Static and assigned only when the connection string is first loaded; the audit calls
        /// read the connection string through it again.
        /// </summary>
        static private WebConnectionStrings m_webConnStr = null;
                
        private CALLEDOR_MembershipUser m_objUser;

        /// <summary>
        /// Name of the system configuration entry that holds the default report-line layer, stored
        /// as a negative number; QueryReportLineLayers reads it and UpdateDefaultReportLineLayer
        /// writes it.
        /// </summary>
        private string m_strReportLineDefLayerName = "m_iReportLine_Layer";
        /// <summary>
        /// Loads the shared connection string if no instance has loaded it yet, then keeps the
        /// caller's user for parameters and audit entries. A null objUser throws here, when
        /// UserGuid is read.
        /// </summary>
        public ADWidgetSettingDatabaseUtility(CALLEDOR_MembershipUser objUser)
        {
            // Two threads that build instances at the same moment can both pass this check; each
            // then loads the same connection string, and the later assignment wins.
            if (string.IsNullOrEmpty(m_strConn))
            {
                m_webConnStr = new WebConnectionStrings("db_CMConnectionString");
                m_strConn = m_webConnStr.GetConnectionString();
            }

            m_strUserGuid = objUser.UserGuid;
            m_objUser = objUser;
        }

        /// <summary>
        /// Runs the exception query for the current user, the given indicator and the global flag,
        /// and turns the result set into a JSON array with one object per row. Errors are logged
        /// and then rethrown to the caller.
        /// </summary>
        public JArray QueryExceptionLabel(Indicator indicator, IsGlobalException isGlobalException)
        {
            JArray output = new JArray();
            JObject tmp = null;

            string strStoreProcedureName = "sp_ADWidgetSetting_QueryExceptions";
            using (SqlConnection dbConn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand(strStoreProcedureName, dbConn))
            using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(dbCommand))
            using (DataTable dt = new DataTable())
            {
                try {
                    m_log.InfoFormat("__ADWidgetSettingDatabaseUtility__: {0}: Parameter Info. UserGUID = {1}: LabelID = {2}, strStoreProcedureName = {3}", 
                        MethodBase.GetCurrentMethod().Name, m_strUserGuid, indicator.ToString(), strStoreProcedureName);

                    dbCommand.CommandType = CommandType.StoredProcedure;
                    // The user GUID is sent as a fixed 36-character string, which is the length of
                    // a GUID in its hyphenated text form.
                    dbCommand.Parameters.Add("@UserGUID", SqlDbType.Char, 36).Value = m_strUserGuid;
                    // Both enum arguments are sent as their underlying integer values.
                    dbCommand.Parameters.Add("@Inticator", SqlDbType.Int).Value = (int)indicator;
                    dbCommand.Parameters.Add("@IsGlobal", SqlDbType.Int).Value = (int)isGlobalException;
                    dbCommand.CommandTimeout = SQL_TIMEOUT;                    
                    dbConn.Open();
                    // Fill runs the procedure and loads every returned row into dt. When no rows
                    // come back, the method returns an empty JArray rather than null.
                    sqlAdapter.Fill(dt);
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        m_log.Debug("__ADWidgetSettingDatabaseUtility__: No record.");
                    }
                    else if (dt != null && dt.Rows.Count >= 1)
                    {
                        // Builds each row as an object keyed by column name. For example, columns
                        // Id and Name with a row of 5 and "x" give {"Id":"5","Name":"x"}, because
                        // every value is converted to a string.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            tmp = new JObject();
                            for (int j = 0; j < dt.Columns.Count; j++)
                            {
                                // A DBNull column value converts to an empty string, so a null in
                                // the database appears as "" in the JSON, not as a JSON null.
                                tmp.Add(dt.Columns[j].ColumnName, dt.Rows[i][j].ToString());
                            }
                            output.Add(tmp);
                        }
                    }  
                }
                catch (SqlException sqlExcpt)
                {
                    // A SqlException is caught before the general case so that the procedure name
                    // can be added to its log line; both handlers log the error and then let it
                    // reach the caller.
                    m_log.ErrorFormat("__ADWidgetSettingDatabaseUtility__: {0}: SQL Exception from {1} : {2}", strStoreProcedureName, MethodBase.GetCurrentMethod().Name, sqlExcpt.Message);
                    throw sqlExcpt;
                }
                catch (System.Exception ex)
                {
                    m_log.ErrorFormat("__ADWidgetSettingDatabaseUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                    throw ex;
                }
            }
            return output;
        }


        #region Site Tree

        /// <summary>
        /// Returns every row produced by the site list procedure, which takes no parameters.
        /// Nothing is caught, so a database error reaches the caller.
        /// </summary>
        public DataTable QuerySiteList()
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            DataTable dtResult = new DataTable();
            using (SqlConnection dbConn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("sp_AD_QuerySiteList", dbConn))
            using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(dbCommand))
            {
                dbConn.Open();
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.CommandTimeout = SQL_TIMEOUT;
                sqlAdapter.Fill(dtResult);
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return dtResult;
        }

        /// <summary>
        /// Validates and expands the site's subnets into XML, then creates the custom site and
        /// audits it. When any subnet is malformed, nothing is written to the database and
        /// IncorrectParameter is returned.
        /// </summary>
        public ADWidgetSettingGenericError AddCustomSite(Site siteInfo)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strSubnetInXML = string.Empty;
            // With an empty subnet list the result is Success and strSubnetInXML stays empty, so
            // the procedure receives an empty string for @SubnetInXml.
            ADWidgetSettingGenericError eRet = ComposeSubnetListInXML(siteInfo, ref strSubnetInXML);
            // Only a site that was created is audited as added; a rejected subnet list creates none.
            if (ADWidgetSettingGenericError.Success == eRet)
            {
                m_log.DebugFormat("{0}: AddCustomSite: strSubnetInXML={1}", m_strDbgName, strSubnetInXML);
                using (SqlConnection dbConn = new SqlConnection(m_strConn))
                using (SqlCommand dbCommand = new SqlCommand("sp_AD_CreateCustomSite", dbConn))
                {
                    dbConn.Open();
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.CommandTimeout = SQL_TIMEOUT;
                    dbCommand.Parameters.Add("@SiteName", SqlDbType.NVarChar, 256).Value = siteInfo.SiteName;
                    dbCommand.Parameters.Add("@SubnetInXml", SqlDbType.Xml).Value = strSubnetInXML;
                    dbCommand.Parameters.Add("@Color", SqlDbType.NVarChar, 10).Value = siteInfo.Color;
                    // The creating user's GUID is passed as the logon user for this site.
                    dbCommand.Parameters.Add("@LogonUserGuid", SqlDbType.Char, 36).Value = m_strUserGuid;
                    dbCommand.ExecuteNonQuery();
                }
                // Runs only after ExecuteNonQuery has returned without throwing, so a database
                // error skips the audit and propagates to the caller.
                AuditUtilityModule.AuditUserLog(m_webConnStr.GetConnectionString(), m_objUser.UserName, m_objUser.ADGroupName, m_objUser.UserGuid, enAuditEventID.Site_Custom_List_Add, enUserOperationResult.Succeed, siteInfo.SiteName);
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return eRet;
        }

        /// <summary>
        /// Writes name, type, colour and location for an existing site by ID. No subnet XML is
        /// built and no audit entry is written.
        /// </summary>
        public void UpdateDefaultOrMergedSite(Site siteInfo)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            using (SqlConnection dbConn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("sp_AD_UpdateDefaultMergerdSite", dbConn))
            {
                dbConn.Open();
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.CommandTimeout = SQL_TIMEOUT;
                dbCommand.Parameters.Add("@SiteID", SqlDbType.Char, 36).Value = siteInfo.SiteID;
                dbCommand.Parameters.Add("@SiteName", SqlDbType.NVarChar, 256).Value = siteInfo.SiteName;
                // Type is sent as SmallInt; the values in use include 2, which
                // ComposeSiteListInXML and the name lookup treat as a custom site.
                dbCommand.Parameters.Add("@Type", SqlDbType.SmallInt).Value = siteInfo.Type;
                dbCommand.Parameters.Add("@Color", SqlDbType.NVarChar, 10).Value = siteInfo.Color;
                dbCommand.Parameters.Add("@Location", SqlDbType.NVarChar, 256).Value = siteInfo.Location;
                dbCommand.ExecuteNonQuery();
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Same validation path as AddCustomSite, but it updates an existing site by SiteID and
        /// also passes its type. It returns IncorrectParameter without touching the database when a
        /// subnet is malformed.
        /// </summary>
        public ADWidgetSettingGenericError UpdateCustomSite(Site siteInfo)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strSubnetInXML = string.Empty;
            ADWidgetSettingGenericError eRet = ComposeSubnetListInXML(siteInfo, ref strSubnetInXML);
            if (ADWidgetSettingGenericError.Success == eRet)
            {
                m_log.DebugFormat("{0}: UpdateCustomSite: strSubnetInXML={1}", m_strDbgName, strSubnetInXML);
                using (SqlConnection dbConn = new SqlConnection(m_strConn))
                using (SqlCommand dbCommand = new SqlCommand("sp_AD_UpdateCustomSite", dbConn))
                {
                    dbConn.Open();
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.CommandTimeout = SQL_TIMEOUT;
                    dbCommand.Parameters.Add("@SiteID", SqlDbType.Char, 36).Value = siteInfo.SiteID;
                    dbCommand.Parameters.Add("@SiteName", SqlDbType.NVarChar, 256).Value = siteInfo.SiteName;
                    dbCommand.Parameters.Add("@Type", SqlDbType.SmallInt).Value = siteInfo.Type;
                    dbCommand.Parameters.Add("@Color", SqlDbType.NVarChar, 10).Value = siteInfo.Color;
                    dbCommand.Parameters.Add("@SubnetInXml", SqlDbType.Xml).Value = strSubnetInXML;
                    dbCommand.Parameters.Add("@LogonUserGuid", SqlDbType.Char, 36).Value = m_strUserGuid;
                    dbCommand.ExecuteNonQuery();

                }
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return eRet;
        }

        /// <summary>
        /// Deletes the custom sites in the list and records their names in the audit log. Only
        /// entries whose Type is 2 reach the procedure.
        /// </summary>
        public void DeleteCustomSite(SiteList siteInfo)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // Sites with any other type are left out of the XML. If none has Type 2, the procedure
            // receives an empty string.
            string strSiteListInXML = ComposeSiteListInXML(siteInfo);
            m_log.DebugFormat("{0}: MergeSites: strSiteListInXML={1}", m_strDbgName, strSiteListInXML);
            // The names are read before the delete runs, so the lookup sees the rows as they were
            // before the procedure changed them.
            string strDeleteCustomSiteName = QueryDeleteCustomSiteName(siteInfo);

            using (SqlConnection dbConn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("sp_AD_DeleteCustomSite", dbConn))
            {
                dbConn.Open();
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.CommandTimeout = SQL_TIMEOUT;
                dbCommand.Parameters.Add("@SiteList", SqlDbType.Xml).Value = strSiteListInXML;
                dbCommand.ExecuteNonQuery();
            }
            // Audits with the comma-joined names gathered earlier; if that lookup caught a
            // SqlException, the exception text is what gets recorded here.
            AuditUtilityModule.AuditUserLog(m_webConnStr.GetConnectionString(), m_objUser.UserName, m_objUser.ADGroupName, m_objUser.UserGuid, enAuditEventID.Site_Custom_List_Delete, enUserOperationResult.Succeed, strDeleteCustomSiteName);
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
        
        /// <summary>
        /// Collects the names of the given sites that have Type 2 in the custom site table and
        /// joins them with commas. IDs with no matching row add nothing to the result.
        /// </summary>
        private string QueryDeleteCustomSiteName(SiteList siteInfo)
        {
            try
            {
                m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                string strSiteNameList = "";
                bool firstTime = true;

                // Opens a separate connection and runs a separate query for every site in the
                // list, so N sites cost N round trips.
                foreach (Site tmp in siteInfo.Sites)
                {
                    // TOP 1 limits each site ID to at most one name, even if several rows match.
                    string strQuery = "SELECT TOP 1 SiteName FROM  tb_AD_CustomSiteInfo  WHERE SiteID = @SiteID AND Type = 2";

                    using (SqlConnection conn = new SqlConnection(m_strConn))
                    using (SqlCommand myCommand = new SqlCommand(strQuery, conn))
                    {
                        myCommand.Parameters.AddWithValue("@SiteID", tmp.SiteID);
                        conn.Open();

                        using (SqlDataReader myReader = myCommand.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                // The flag keeps a comma from appearing before the first name. For
                                // example, matches "North" and then "South" give "North,South".
                                if (firstTime)
                                {
                                    strSiteNameList = myReader.GetString(0);
                                    firstTime = false;
                                }
                                else
                                {
                                    strSiteNameList = strSiteNameList + "," + myReader.GetString(0);
                                }
                                m_log.DebugFormat(">> SiteNameList ADD[{0}]", myReader.GetString(0));
                            }
                        }
                    }
                }
                m_log.DebugFormat("{0}: <<<< Leave {1}.{2} => SiteNameList:{3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, strSiteNameList);
                return strSiteNameList;
            }
            catch (SqlException sqlExcpt)
            {
                // Only SqlException is caught. Its full text is logged and returned in place of
                // the name list, so DeleteCustomSite still runs the delete.
                m_log.ErrorFormat("QueryDeleteCustomSiteName Exception: {0}", sqlExcpt.ToString());
                return sqlExcpt.ToString();
            }
        }
        /// <summary>
        /// Merges the given child sites under a site with the given name and colour by passing
        /// their IDs and types as XML. No audit entry is written.
        /// </summary>
        public void MergeSites(Site siteInfo)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            // An empty ChildSites list produces an empty string here, and that empty string is
            // what the procedure receives.
            string strChildSitesInXML = ComposeChildSitesListInXML(siteInfo);
            m_log.DebugFormat("{0}: MergeSites: strChildSitesInXML={1}", m_strDbgName, strChildSitesInXML);

            using (SqlConnection dbConn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("sp_AD_MergeSites", dbConn))
            {
                dbConn.Open();
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.CommandTimeout = SQL_TIMEOUT;
                dbCommand.Parameters.Add("@SiteName", SqlDbType.NVarChar, 256).Value = siteInfo.SiteName;
                dbCommand.Parameters.Add("@Color", SqlDbType.Char, 10).Value = siteInfo.Color;
                dbCommand.Parameters.Add("@childSitesInXml", SqlDbType.Xml).Value = strChildSitesInXML;
                dbCommand.Parameters.Add("@LogonUserGuid", SqlDbType.Char, 36).Value = m_strUserGuid;
                dbCommand.ExecuteNonQuery();
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Passes a single site ID to the split procedure. It returns nothing and lets any database
        /// error propagate.
        /// </summary>
        public void SplitSites(string strSiteID)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            using (SqlConnection dbConn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("sp_AD_SplitSites", dbConn))
            {
                dbConn.Open();
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.CommandTimeout = SQL_TIMEOUT;
                dbCommand.Parameters.Add("@SiteID", SqlDbType.Char, 36).Value = strSiteID;
                dbCommand.ExecuteNonQuery();
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
        #endregion
        #region Report Line
        /// <summary>
        /// Returns the rows of the report-line list function as a DataTable, ordered by the
        /// function's Rank column from lowest to highest.
        /// </summary>
        public DataTable QueryReportLineCustomList()
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            DataTable dtResult = new DataTable();
            using (SqlConnection dbConn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("", dbConn))
            using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(dbCommand))
            {
                dbCommand.CommandType = CommandType.Text;
                // Sent as text rather than as a stored procedure because it selects from a
                // table-valued function, which cannot be called by name as a procedure.
                dbCommand.CommandText = @"
                    SELECT * 
                    FROM fn_AD_QueryReportLineList() 
                    ORDER BY Rank ASC";
                dbCommand.CommandTimeout = SQL_TIMEOUT;
                dbConn.Open();
                sqlAdapter.Fill(dtResult);
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return dtResult;
        }

        /// <summary>
        /// Looks up the direct reports of the given manager GUIDs by passing them to the procedure
        /// as one XML list.
        /// </summary>
        public DataTable QueryDirectReportMember(List<string> lsMgrGuid)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            DataTable dtResult = new DataTable();
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("root");
            doc.AppendChild(root);
            // Each GUID becomes one element; for example ["a","b"] gives <root><s guid="a" /><s
            // guid="b" /></root>.
            foreach (string guid in lsMgrGuid)
            {
                XmlNode subnode = doc.CreateElement("s");
                XmlAttribute guidAttrib = doc.CreateAttribute("guid");
                guidAttrib.Value = guid;
                subnode.Attributes.Append(guidAttrib);
                root.AppendChild(subnode);
            }
            // An empty manager list returns an empty DataTable without opening a connection.
            if (root.FirstChild == null)
            {
                return dtResult;
            }
            String strXMLMgrList = root.OuterXml;
            m_log.DebugFormat("strXMLMgrList:{0}", strXMLMgrList);
            using (SqlConnection dbConn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("sp_AD_QueryDirectReportMember", dbConn))
            using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(dbCommand))
            {
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Add("@xmlMgrList", SqlDbType.Xml).Value = strXMLMgrList;
                dbCommand.CommandTimeout = SQL_TIMEOUT;
                dbConn.Open();
                sqlAdapter.Fill(dtResult);
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return dtResult;
        }

        /// <summary>
        /// Passes the search term unchanged to the user tree procedure and returns whatever rows it
        /// produces.
        /// </summary>
        public DataTable QueryUserTreeByName(string strTerm)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}, strTerm={3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, strTerm);
            DataTable dtResult = new DataTable();
            using (SqlConnection dbConn = new SqlConnection(m_strConn))
            using (SqlCommand dbCommand = new SqlCommand("sp_AD_QueryUserTreeByName", dbConn))
            using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(dbCommand))
            {
                dbCommand.CommandType = CommandType.StoredProcedure;
                // Declared as VarChar of length 256, so the value is sent as non-Unicode text of
                // at most 256 characters.
                dbCommand.Parameters.Add("@keyword", SqlDbType.VarChar, 256).Value = strTerm;
                dbCommand.CommandTimeout = SQL_TIMEOUT;
                dbConn.Open();
                sqlAdapter.Fill(dtResult);
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return dtResult;
        }

        /// <summary>
        /// Creates a custom report list from the name, colour, optional type and members of
        /// oRLData, then audits it under the list's name. A list with no members is rejected with
        /// IncorrectParameter before any database call.
        /// </summary>
        public ADWidgetSettingGenericError CreateReportLineCustomList(ReportLineData oRLData)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            ADWidgetSettingGenericError eRet = ADWidgetSettingGenericError.UnknownError;

            XmlNode root = ConvertReportLineDataToXML(oRLData);
            String strXMLCustomListInfo = string.Empty;
            // FirstChild counts only child elements, not attributes, so it is null exactly when
            // oRLData.members was empty.
            if (root.FirstChild == null)
            {
                eRet = ADWidgetSettingGenericError.IncorrectParameter;
            }
            else
            {
                // The root carries a GUID newly generated by ConvertReportLineDataToXML, which
                // gives the new list its identity.
                strXMLCustomListInfo = root.OuterXml;
                m_log.DebugFormat("strXMLCustomListInfo:{0}", strXMLCustomListInfo);
                using (SqlConnection dbConn = new SqlConnection(m_strConn))
                using (SqlCommand dbCommand = new SqlCommand("sp_AD_CreateReportLineCustomList", dbConn))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.Parameters.Add("@UserGuid", SqlDbType.Char, 36).Value = m_strUserGuid;
                    dbCommand.Parameters.Add("@xmlCustomListInfo", SqlDbType.Xml).Value = strXMLCustomListInfo;
                    dbCommand.CommandTimeout = SQL_TIMEOUT;
                    dbConn.Open();
                    dbCommand.ExecuteNonQuery();
                }
                // Success is set only after ExecuteNonQuery returns; a database exception skips
                // both this line and the audit.
                eRet = ADWidgetSettingGenericError.Success;
                AuditUtilityModule.AuditUserLog(m_webConnStr.GetConnectionString(), m_objUser.UserName, m_objUser.ADGroupName, m_objUser.UserGuid, enAuditEventID.Report_Line_Custom_List_Add, enUserOperationResult.Succeed, oRLData.name);
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}, eRet = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, eRet.ToString());
            return eRet;
        }

        /// <summary>
        /// Rewrites an existing custom list identified by oRLData.id. Unlike create, an empty
        /// member list is not rejected here and is sent as a root element with no children.
        /// </summary>
        public ADWidgetSettingGenericError UpdateReportLineCustomList(ReportLineData oRLData)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            ADWidgetSettingGenericError eRet = ADWidgetSettingGenericError.UnknownError;

            // An id that is null or empty yields IncorrectParameter, and no XML is built.
            if (string.IsNullOrEmpty(oRLData.id))
            {
                eRet = ADWidgetSettingGenericError.IncorrectParameter;
            }
            else
            {
                XmlNode root = ConvertReportLineDataToXML(oRLData);
                String strXMLCustomListInfo = string.Empty;
                // Replaces the random GUID from ConvertReportLineDataToXML with the existing
                // list's id, so that the procedure updates that list instead of seeing a new one.
                root.Attributes["GUID"].Value = oRLData.id;

                strXMLCustomListInfo = root.OuterXml;
                m_log.DebugFormat("strXMLCustomListInfo:{0}", strXMLCustomListInfo);
                using (SqlConnection dbConn = new SqlConnection(m_strConn))
                using (SqlCommand dbCommand = new SqlCommand("sp_AD_UpdateReportLineCustomList", dbConn))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.Parameters.Add("@UserGuid", SqlDbType.Char, 36).Value = m_strUserGuid;
                    dbCommand.Parameters.Add("@xmlCustomListInfo", SqlDbType.Xml).Value = strXMLCustomListInfo;
                    dbCommand.CommandTimeout = SQL_TIMEOUT;
                    dbConn.Open();
                    dbCommand.ExecuteNonQuery();
                }
                eRet = ADWidgetSettingGenericError.Success;
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}, eRet = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, eRet.ToString());
            return eRet;
        }

        /// <summary>
        /// Deletes the custom lists whose GUIDs are given, passing them as one comma-separated
        /// string, then audits the names of the deleted lists.
        /// </summary>
        public ADWidgetSettingGenericError DeleteReportLineCustomList(List<string> lsDelID)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}, lsDelID.Count = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, lsDelID.Count);
            ADWidgetSettingGenericError eRet = ADWidgetSettingGenericError.UnknownError;
            // An empty ID list returns IncorrectParameter. A null list throws earlier, when Count
            // is logged on entry.
            if (0 >= lsDelID.Count)
            {
                eRet = ADWidgetSettingGenericError.IncorrectParameter;
            }
            else
            {
                StringBuilder sbDelGUIDs = new StringBuilder();

                // Each GUID is followed by a comma, so the string keeps a trailing comma; for
                // example ["a","b"] gives "a,b,".
                foreach (string item in lsDelID)
                {
                    sbDelGUIDs.AppendFormat("{0},", item);
                }
                m_log.DebugFormat("sbDelGUIDs={0}", sbDelGUIDs.ToString());
                
                // Names are collected before the delete procedure runs, so the lookup still finds
                // the rows that are about to be removed.
                string strDeleteCustomListName = QueryDeleteReportLineCustomListName(lsDelID);

                using (SqlConnection dbConn = new SqlConnection(m_strConn))
                using (SqlCommand dbCommand = new SqlCommand("sp_AD_DeleteReportLineCustomList", dbConn))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    // A size of -1 declares the parameter as varchar(max), so the GUID list has no
                    // length limit.
                    dbCommand.Parameters.Add("@ParentGuids", SqlDbType.VarChar, -1).Value = sbDelGUIDs.ToString();
                    dbCommand.CommandTimeout = SQL_TIMEOUT;
                    dbConn.Open();
                    dbCommand.ExecuteNonQuery();
                }
                eRet = ADWidgetSettingGenericError.Success;
                AuditUtilityModule.AuditUserLog(m_webConnStr.GetConnectionString(), m_objUser.UserName, m_objUser.ADGroupName, m_objUser.UserGuid, enAuditEventID.Report_Line_Custom_List_Delete, enUserOperationResult.Succeed, strDeleteCustomListName);
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}, eRet = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, eRet.ToString());
            return eRet;
        }
        /// <summary>
        /// Collects the display names of the given list GUIDs that have Type 2, comma-joined, with
        /// one connection and one query per GUID. A SqlException is logged and its text is returned
        /// as the result.
        /// </summary>
        private string QueryDeleteReportLineCustomListName(List<string> lsDelID)
        {
            try
            {
                m_log.DebugFormat("{0}: >>>> Enter {1}.{2}, lsDelID.Count = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, lsDelID.Count);
                string strNameList = "";
                bool firstTime = true;

                foreach (String strGUID in lsDelID)
                {
                    // TOP 1 gives each GUID at most one name; GUIDs that have no Type 2 row
                    // contribute nothing.
                    string strQuery = "SELECT TOP 1 DisplayName FROM  tb_AD_ReportLineCustomList  WHERE GUID = @GUID AND Type = 2";

                    using (SqlConnection conn = new SqlConnection(m_strConn))
                    using (SqlCommand myCommand = new SqlCommand(strQuery, conn))
                    {
                        myCommand.Parameters.AddWithValue("@GUID", strGUID);
                        conn.Open();

                        using (SqlDataReader myReader = myCommand.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                // Prevents a leading comma, so names "Team A" and "Team B" come
                                // back as "Team A,Team B".
                                if (firstTime)
                                {
                                    strNameList = myReader.GetString(0);
                                    firstTime = false;
                                }
                                else
                                {
                                    strNameList = strNameList + "," + myReader.GetString(0);
                                }
                                m_log.DebugFormat(">> NameList ADD[{0}]", myReader.GetString(0));
                            }
                        }
                    }
                }
                m_log.DebugFormat("{0}: <<<< Leave {1}.{2} => NameList:{3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, strNameList);
                return strNameList;
            }
            catch (SqlException sqlExcpt)
            {
                m_log.ErrorFormat("QueryDeleteReportLineCustomListName Exception: {0}", sqlExcpt.ToString());
                return sqlExcpt.ToString();
            }
        }
        /// <summary>
        /// Merges the member lists or users in oRLData into one group by sending the same XML
        /// layout that create uses. An empty member list is rejected with IncorrectParameter before
        /// any database call.
        /// </summary>
        public ADWidgetSettingGenericError MergeReportLineList(ReportLineData oRLData)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            ADWidgetSettingGenericError eRet = ADWidgetSettingGenericError.UnknownError;

            XmlNode root = ConvertReportLineDataToXML(oRLData);
            String strXMLGroupListInfo = string.Empty;
            // As in create, only cl child elements count here; attributes on the root do not.
            if (root.FirstChild == null)
            {
                eRet = ADWidgetSettingGenericError.IncorrectParameter;
            }
            else
            {
                // The root's GUID is newly generated for this call, so each merge sends a fresh
                // identifier for the group.
                strXMLGroupListInfo = root.OuterXml;
                m_log.DebugFormat("strXMLGroupListInfo:{0}", strXMLGroupListInfo);
                using (SqlConnection dbConn = new SqlConnection(m_strConn))
                using (SqlCommand dbCommand = new SqlCommand("sp_AD_MergeReportLineList", dbConn))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.Parameters.Add("@LogonUserGuid", SqlDbType.Char, 36).Value = m_strUserGuid;
                    dbCommand.Parameters.Add("@xmlGroupListInfo", SqlDbType.Xml).Value = strXMLGroupListInfo;
                    dbCommand.CommandTimeout = SQL_TIMEOUT;
                    dbConn.Open();
                    dbCommand.ExecuteNonQuery();
                }
                eRet = ADWidgetSettingGenericError.Success;
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}, eRet = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, eRet.ToString());
            return eRet;
        }

        /// <summary>
        /// Splits a merged group back apart by its GUID. A null or empty GUID returns
        /// IncorrectParameter without a database call.
        /// </summary>
        public ADWidgetSettingGenericError SplitReportLineList(string strGUID)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}, strGUID = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, strGUID);
            ADWidgetSettingGenericError eRet = ADWidgetSettingGenericError.UnknownError;
            if (string.IsNullOrEmpty(strGUID))
            {
                eRet = ADWidgetSettingGenericError.IncorrectParameter;
            }
            else
            {
                using (SqlConnection dbConn = new SqlConnection(m_strConn))
                using (SqlCommand dbCommand = new SqlCommand("sp_AD_SplitReportLineList", dbConn))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.Parameters.Add("@MergedGroupGuid", SqlDbType.Char, 36).Value = strGUID;
                    dbCommand.CommandTimeout = SQL_TIMEOUT;
                    dbConn.Open();
                    dbCommand.ExecuteNonQuery();
                }
                eRet = ADWidgetSettingGenericError.Success;
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}, eRet = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, eRet.ToString());
            return eRet;

        }

        //Get the setting in ReportLine Tree
        public ADWidgetSettingGenericError QueryReportLineLayers(out ReportLineLayers rep_layers)
        {
            // Builds the list of layer numbers present in the user tree and the current default
            // layer. Tree values are stored as negatives, and each is turned into a positive layer
            // number by taking its absolute value and subtracting one.
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            ADWidgetSettingGenericError eRet = ADWidgetSettingGenericError.UnknownError;

            // Opened before the query but read only after it, when the default layer is fetched.
            SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper(true);
            SqlDataReader sqlReader;
            int nDefLayer = 0;

            List<string> lstStringLayerNumber = new List<string>();
            rep_layers = new ReportLineLayers();

            using (SqlConnection dbCon = new SqlConnection(m_strConn))
            using (SqlCommand dbComm = new SqlCommand("SELECT DISTINCT stack_top from v_AD_UserTree WITH(NOLOCK) ORDER BY STACK_TOP DESC ", dbCon))
            {
                dbComm.CommandTimeout = SQL_TIMEOUT;

                dbCon.Open();
                // The reader is closed in the finally block below even if a row fails to convert;
                // the connection itself is released by the enclosing using.
                sqlReader = dbComm.ExecuteReader();
                try
                {                
                    while (sqlReader.Read())
                    {
                        // The cast assumes the column arrives as a boxed int; any other type
                        // throws InvalidCastException out of this method.
                        int layerNamber = (int)sqlReader[0];

                        #region based on report line design the layer calculate rule
                        // -1 agent , -2 layer0, -3 layer1,-4 layer 2
                        if (layerNamber < -1)
                        {
                            // Values of -1 and above are skipped. Rows arrive in descending order,
                            // so -2, -3 and -4 become "1", "2" and "3", in that order.
                            layerNamber = Math.Abs(layerNamber) - 1;
                            lstStringLayerNumber.Add(Convert.ToString(layerNamber));
                        }
                        #endregion
                    }
                }
                finally
                {
                    // Always call Close when done reading.
                    sqlReader.Close();
                }
                // Layers is assigned only after every row has been read; if reading throws, the
                // out value keeps the empty object created above.
                rep_layers.Layers = lstStringLayerNumber;
            }

            // A missing or non-numeric setting leaves nDefLayer at 0, which makes Current equal to
            // -1. A stored value of -3 gives Current = 2, the same mapping used for the layer
            // list.
            int.TryParse(sysConfig.GetValueByParameterName(m_strReportLineDefLayerName), out nDefLayer);
            // -2 layer0, -3 layer1,-4 layer 2
            rep_layers.Current = Math.Abs(nDefLayer) - 1;
            eRet = ADWidgetSettingGenericError.Success;
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}, eRet = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, eRet.ToString());
            return eRet;
        }

        /// <summary>
        /// Stores a positive layer number as its negative form in system configuration and audits
        /// the change. Layers below 1 are rejected with IncorrectParameter, and nothing is written.
        /// </summary>
        public ADWidgetSettingGenericError UpdateDefaultReportLineLayer(int layer)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}, layer = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, layer);
            ADWidgetSettingGenericError eRet = ADWidgetSettingGenericError.UnknownError;

            SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper(true);

            int layerNumber = 0;

            if (layer < 1)
            {
                eRet = ADWidgetSettingGenericError.IncorrectParameter;
            }
            else
            {
                #region based on report line design the layer calculate rule
                // -2 (layer0) , -3 layer1,-4 layer 2
                layerNumber = -layer - 1;
                #endregion

                // -layer - 1 is the inverse of QueryReportLineLayers' mapping: layer 1 is stored
                // as -2 and layer 2 as -3, and reading -3 back gives 3 - 1 = 2.
                m_log.DebugFormat("{0}: {1}.{2}, set layer = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, layerNumber);
                // Written through the configuration wrapper and not through SQL in this class, so
                // this method opens no connection of its own.
                sysConfig.SetValueByName(m_strReportLineDefLayerName, Convert.ToString(layerNumber));
                eRet = ADWidgetSettingGenericError.Success;
                AuditUtilityModule.AuditUserLog(m_strConn, m_objUser.UserName, m_objUser.ADGroupName, m_objUser.UserGuid, enAuditEventID.Report_Line_Layer_Set, enUserOperationResult.Succeed, layer.ToString());
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}, eRet = {3}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name, eRet.ToString());
            return eRet;
        }
        #endregion
        #region Compliance Settings
        /// <summary>
        /// Reads one configuration value by name. The category in the method name plays no part in
        /// the query.
        /// </summary>
        public string GetComplianceSettingsByNameAndCategory(string strKeyName)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            String strRet = null;

            try
            {
                using (SqlConnection sqlCon = new SqlConnection(m_strConn))
                using (SqlCommand sqlCom = new SqlCommand("SELECT Value FROM tb_PRI_Configuration WHERE Name = @KeyName", sqlCon))
                {
                    sqlCon.Open();
                    sqlCom.CommandType = CommandType.Text;
                    sqlCom.CommandTimeout = SQL_TIMEOUT;
                    sqlCom.Parameters.Add(new SqlParameter("@KeyName", SqlDbType.VarChar, 256)).Value = strKeyName;
                    // ExecuteScalar returns the first column of the first row, or null when no row
                    // has that name, so a missing key comes back as null.
                    strRet = (String)sqlCom.ExecuteScalar();
                    m_log.DebugFormat("__{0}__: {1} : KeyName: {2}, Value: {3}", m_strDbgName, MethodBase.GetCurrentMethod().Name, strKeyName, strRet);
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__{0}__: {1} : Exception: {2}", m_strDbgName, MethodBase.GetCurrentMethod().Name, ex.ToString());                
                // A bare throw rethrows the original exception with its stack trace, after the
                // full exception text has been logged.
                throw;
            }

            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return strRet;
        }
        /// <summary>
        /// Overwrites the value of an existing configuration row by name. When no row has that
        /// name, nothing changes and no error is raised.
        /// </summary>
        public void UpdateComplianceSettingsByNameAndCategory(string strKeyName, string strValue)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                using (SqlConnection sqlCon = new SqlConnection(m_strConn))
                using (SqlCommand sqlCom = new SqlCommand("UPDATE tb_PRI_Configuration SET Value = @Value WHERE Name = @KeyName", sqlCon))
                {
                    sqlCon.Open();
                    sqlCom.CommandType = CommandType.Text;
                    sqlCom.CommandTimeout = SQL_TIMEOUT;
                    sqlCom.Parameters.Add(new SqlParameter("@KeyName", SqlDbType.VarChar, 256)).Value = strKeyName;
                    // The value parameter is declared with a length of 4096 characters.
                    sqlCom.Parameters.Add(new SqlParameter("@Value", SqlDbType.VarChar, 4096)).Value = strValue;
                    sqlCom.ExecuteNonQuery();
                    m_log.ErrorFormat("__{0}__: {1} : KeyName: {2}, Value = {3}", m_strDbgName, MethodBase.GetCurrentMethod().Name, strKeyName, strValue);
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__{0}__: {1} : Exception: {2}", m_strDbgName, MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw;
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
        }
        #endregion

        /// <summary>
        /// Builds the XML sent by create, update and merge: a root element carrying DisplayName,
        /// Color, a fresh GUID and an optional TYPE, plus one cl element for each member with its
        /// GUID and optional TYPE.
        /// </summary>
        private XmlNode ConvertReportLineDataToXML(ReportLineData oRLData)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            XmlDocument doc = new XmlDocument();
            // The root is created here but appended to the document only after its attributes are
            // set; callers read it through its OuterXml.
            XmlNode root = doc.CreateElement("root");
            XmlAttribute nameAttrib = doc.CreateAttribute("DisplayName");
            nameAttrib.Value = oRLData.name;
            XmlAttribute colorAttrib = doc.CreateAttribute("Color");
            colorAttrib.Value = oRLData.color;
            XmlAttribute guidAttrib = doc.CreateAttribute("GUID");
            // A new random GUID is generated on every call, so two calls for the same data never
            // give the same root GUID.
            guidAttrib.Value = Guid.NewGuid().ToString();


            root.Attributes.Append(nameAttrib);
            root.Attributes.Append(colorAttrib);
            root.Attributes.Append(guidAttrib);
            // TYPE is written only when a type is present; an empty or null type leaves the
            // attribute out entirely.
            if (!string.IsNullOrEmpty(oRLData.type))
            {
                XmlAttribute typeAttrib = doc.CreateAttribute("TYPE");
                typeAttrib.Value = oRLData.type;
                root.Attributes.Append(typeAttrib);
            }
            doc.AppendChild(root);
            // Members appear in the XML in the same order as in oRLData.members.
            foreach (var item in oRLData.members)
            {
                XmlNode subnode = doc.CreateElement("cl");
                XmlAttribute idAttrib = doc.CreateAttribute("GUID");
                idAttrib.Value = item.id;
                subnode.Attributes.Append(idAttrib);
                if (!string.IsNullOrEmpty(item.type))
                {
                    XmlAttribute typeAttrib = doc.CreateAttribute("TYPE");
                    typeAttrib.Value = item.type;
                    subnode.Attributes.Append(typeAttrib);
                }
                root.AppendChild(subnode);
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return root;
        }
        #region IPv6
        /// <summary>
        /// Computes the mask and the first and last addresses of the subnet that contains ip with
        /// prefix length netID, working in 16-byte IPv6 form so that IPv4 and IPv6 subnets share
        /// one code path.
        /// </summary>
        private IPv6Subnet GetIPv6Subnet(IPAddress ip, int netID)
        {
            m_log.DebugFormat("__{0}__: {1} Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);

            IPv6Subnet oIPv6Subnet = new IPv6Subnet();

            // MapToIPv6 turns an IPv4 address into its ::ffff:a.b.c.d form and returns an IPv6
            // address unchanged.
            ip = ip.MapToIPv6();
            if (ip.IsIPv4MappedToIPv6)
            {
                // In the mapped form, the IPv4 address sits in the last 32 of the 128 bits, so an
                // IPv4 prefix of 24 becomes 120.
                netID += 96;
            }

            byte[] maxSubnetMask = new byte[16];
            maxSubnetMask = IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff").GetAddressBytes();
            // A prefix of 0 covers every IPv6 address. Because mapped IPv4 prefixes have had 96
            // added, only an IPv6 /0 reaches this branch.
            if (0 == netID)
            {
                oIPv6Subnet.SubnetMask = IPAddress.Parse("0000:0000:0000:0000:0000:0000:0000:0000");
                oIPv6Subnet.SubnetStartIP = IPAddress.Parse("0000:0000:0000:0000:0000:0000:0000:0000");
                oIPv6Subnet.SubnetEndIP = IPAddress.Parse("ffff:ffff:ffff:ffff:ffff:ffff:ffff:ffff");
            }
            else if (0 < netID && 128 > netID)
            {
                try
                {
                    byte[] nMask = new byte[16];
                    Console.WriteLine(string.Format("IP : {0}", ip.ToString()));
                    nMask = IPAddress.Parse("0000:0000:0000:0000:0000:0000:0000:0000").GetAddressBytes();

                    // octet is the index of the first byte that is not fully masked: for prefix
                    // 120 it is 15, and for 116 it is 14.
                    int octet = Convert.ToInt32(Math.Floor(Convert.ToDouble(netID) / Convert.ToDouble(8)));
                    Console.WriteLine(string.Format("octet = {0}", octet.ToString()));
                    // shiftBit is how far 0xFF is shifted left to keep only the prefix bits in
                    // that byte: 116 % 8 = 4 gives a shift of 4, and 120 % 8 = 0 gives a shift of
                    // 8.
                    int shiftBit = 8 - netID % 8;
                    Console.WriteLine(string.Format("shiftBit = {0}", shiftBit.ToString()));

                    for (int i = 0; i < nMask.Length; i++)
                    {
                        if (i < octet)
                        {
                            nMask[i] = maxSubnetMask[i];
                        }
                        else if (i == octet)
                        {
                            // The shift happens in int and the cast keeps the low 8 bits: 0xFF <<
                            // 4 = 0xFF0 becomes 0xF0, and 0xFF << 8 = 0xFF00 becomes 0x00, which
                            // matches a prefix ending on a byte boundary.
                            nMask[i] = (byte)(maxSubnetMask[i] << shiftBit);
                        }
                        else
                        {
                            // Bytes after octet keep their initial zeros, so the loop can stop at
                            // the first byte past octet.
                            break;
                        }
                    }
                    oIPv6Subnet.SubnetMask = new IPAddress(nMask);

                    byte[] nSubnetStartIP = new byte[16];
                    byte[] bytesIP = ip.GetAddressBytes();
                    for (int i = 0; i < bytesIP.Length; i++)
                    {
                        nSubnetStartIP[i] = (byte)(bytesIP[i] & nMask[i]);
                    }
                    oIPv6Subnet.SubnetStartIP = new IPAddress(nSubnetStartIP);

                    byte[] nSubnetEndIP = new byte[16];
                    for (int i = 0; i < bytesIP.Length; i++)
                    {
                        nSubnetEndIP[i] = (byte)(bytesIP[i] | ~nMask[i]);
                    }
                    oIPv6Subnet.SubnetEndIP = new IPAddress(nSubnetEndIP);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                // Prefixes of 128 or more, and negative ones, fall here: the address itself is
                // used as mask, start and end, so an IPv4 /32 or an IPv6 /128 covers one address.
                oIPv6Subnet.SubnetMask = ip;
                oIPv6Subnet.SubnetStartIP = ip;
                oIPv6Subnet.SubnetEndIP = ip;
            }
            m_log.DebugFormat("__{0}__: {1} Leave Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return oIPv6Subnet;
        }
        #endregion
        /// <summary>
        /// Turns each "address/prefix" entry of siteInfo.Subnets into an s element holding the
        /// original text and the start and end addresses as hex, and reports IncorrectParameter if
        /// any entry is malformed.
        /// </summary>
        private ADWidgetSettingGenericError ComposeSubnetListInXML(Site siteInfo, ref string strXml)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            ADWidgetSettingGenericError eRet = ADWidgetSettingGenericError.Success;
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("root");
            doc.AppendChild(root);
            foreach (string subnet in siteInfo.Subnets)
            {
                string[] strIP_NetArray = subnet.Split('/');
                if (2 == strIP_NetArray.Length)
                {
                    m_log.DebugFormat("__{0}__: {1} SubnetIP={2}, NetID={3}", 
                                this.GetType().Name, 
                                MethodBase.GetCurrentMethod().Name,
                                strIP_NetArray[0],
                                strIP_NetArray[1]);
                    try
                    {
                        // Parse and ToInt32 throw on bad text, such as "10.0.0/x", and the catch
                        // below turns that into IncorrectParameter for this entry.
                        IPv6Subnet startAndEndIP = GetIPv6Subnet(
                            IPAddress.Parse(strIP_NetArray[0]),
                            Convert.ToInt32(strIP_NetArray[1]));

                        XmlNode subnodeInfo = doc.CreateElement("s");
                        XmlAttribute subnetAttrib = doc.CreateAttribute("subnet");
                        subnetAttrib.Value = subnet;
                        XmlAttribute startIPAttrib = doc.CreateAttribute("startIP");
                        startIPAttrib.Value = BitConverter.ToString(startAndEndIP.SubnetStartIP.GetAddressBytes()).Replace("-", string.Empty);
                        XmlAttribute endIPAttrib = doc.CreateAttribute("endIP");
                        endIPAttrib.Value = BitConverter.ToString(startAndEndIP.SubnetEndIP.GetAddressBytes()).Replace("-", string.Empty);
                        subnodeInfo.Attributes.Append(subnetAttrib);
                        subnodeInfo.Attributes.Append(startIPAttrib);
                        subnodeInfo.Attributes.Append(endIPAttrib);
                        root.AppendChild(subnodeInfo);
                        continue;
                    }
                    catch (Exception)
                    {
                        m_log.ErrorFormat("{0}: ComposeSubnetListInXML: The format of Subnet({1}) is invalid.", m_strDbgName, subnet);
                        eRet = ADWidgetSettingGenericError.IncorrectParameter;
                        // A bad address or prefix marks the result as failed but lets the loop go
                        // on, so valid entries after it are still added to the XML.
                        continue;
                    }
                }
                else
                {
                    m_log.ErrorFormat("{0}: ComposeSubnetListInXML: The format of Subnet({1}) is invalid.", m_strDbgName, subnet);
                    eRet = ADWidgetSettingGenericError.IncorrectParameter;
                    // An entry without exactly one slash stops the loop, so later subnets are not
                    // examined at all.
                    break;
                }
            }
            
            // strXml is written only when at least one subnet was added; otherwise it keeps the
            // value the caller passed in.
            if (root.FirstChild != null)
            {
                strXml = root.OuterXml;
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return eRet;
        }

        /// <summary>
        /// Builds a root element with one s element holding the GUID of each site whose Type is 2.
        /// If no site qualifies, it returns an empty string.
        /// </summary>
        private string ComposeSiteListInXML(SiteList siteInfo)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strXml = string.Empty;
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("root");
            doc.AppendChild(root);
            foreach (Site site in siteInfo.Sites)
            {
                // Sites of any other type are left out, so DeleteCustomSite passes only Type 2
                // site IDs to its procedure.
                if (2 == site.Type)
                {
                    XmlNode subnode = doc.CreateElement("s");
                    XmlAttribute guidAttrib = doc.CreateAttribute("guid");
                    guidAttrib.Value = site.SiteID;
                    subnode.Attributes.Append(guidAttrib);
                    root.AppendChild(subnode);
                }
            }
            if (root.FirstChild != null)
            {
                strXml = root.OuterXml;
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return strXml;
        }

        /// <summary>
        /// Lists every child site's GUID and type as s elements under root. If the site has no
        /// children, it returns an empty string.
        /// </summary>
        private string ComposeChildSitesListInXML(Site siteInfo)
        {
            m_log.DebugFormat("{0}: >>>> Enter {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            string strXml = string.Empty;
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("root");
            doc.AppendChild(root);
            foreach (Site childSite in siteInfo.ChildSites)
            {
                XmlNode subnode = doc.CreateElement("s");
                XmlAttribute guidAttrib = doc.CreateAttribute("guid");
                guidAttrib.Value = childSite.SiteID;
                XmlAttribute typeAttrib = doc.CreateAttribute("type");
                // The type is written as its decimal text, so a Type of 2 becomes type="2".
                typeAttrib.Value = childSite.Type.ToString();
                subnode.Attributes.Append(guidAttrib);
                subnode.Attributes.Append(typeAttrib);
                root.AppendChild(subnode);
            }
            if (root.FirstChild != null)
            {
                strXml = root.OuterXml;
            }
            m_log.DebugFormat("{0}: <<<< Leave {1}.{2}", m_strDbgName, this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            return strXml;
        }

       
        /// <summary>
        /// Returns true only when the text parses as an address in the IPv4 family; IPv6 text and
        /// unparseable text both return false.
        /// </summary>
        private bool ValidIPv4Address(String strIP)
        {
            bool bRet = false;
            IPAddress ipAddress;
            if (IPAddress.TryParse(strIP, out ipAddress))
            {
                // IPv6 and any other family leave bRet at its initial false.
                switch (ipAddress.AddressFamily)
                {
                    case System.Net.Sockets.AddressFamily.InterNetwork:
                        // we have IPv4
                        bRet = true;
                        break;
                    case System.Net.Sockets.AddressFamily.InterNetworkV6:
                        // we have IPv6
                        break;
                    default:
                        break;
                }
            }
            return bRet;
        }
    }
}
