/*
 * Copies Active Directory users, groups, OUs, computers, sites and domain-to-NetBIOS names into
 * SQL Server tables, and records sync settings and journal status. Construction runs
 * sp_AD_CleanTables and then sp_AD_CheckTableInUse, which fixes the A/B suffix that every staging
 * table name receives, so each Update writer fills the table set opposite the one reported in use.
 * The Get methods query the directory through ADServerWrapper or ADForestAdapter and turn search
 * results into record objects that a caller can hand to the matching Update method;
 * GetOUAndMachine also assigns nested-set left and right indexes for the OU tree. Writers buffer
 * rows through BaseDatabaseWrapper or an XML document and flush every 5000 items, and most public
 * methods log failures and return false instead of throwing. The pool and suffixes are static, so
 * the parameterized constructor must have run before any database method is called.
 */
using System.Xml;
using System.Reflection;
using Microsoft.Win32;
using System.DirectoryServices;
using System.Data.SqlClient;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System;
using System.Text.RegularExpressions;
using System.Data.SqlTypes;
using log4net;
using AlmeZo.CALLEDOR;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.Net.NetworkInformation;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    /// <summary>
    /// Every public method is marked override, so their signatures are fixed by IADSyncWrapper.
    /// Instances hold only the page size; everything else they use lives in static fields shared
    /// with every other instance.
    /// </summary>
    public class ADSyncDirectWrapper : IADSyncWrapper
    {
        #region Member variables
        // max queue length at DB      
        private const int MAX_ELEMENTS_FOR_SYNC = 5000;
        /// <summary>
        /// Per-kind batch sizes. Each Update writer counts the items it has buffered and, on
        /// reaching its limit, writes them and clears the buffer, so no more than this many items
        /// per table wait in memory between writes.
        /// </summary>
        private const int MAX_ELEMENTS_FOR_SYNC_ADUSER = 5000;
        private const int MAX_ELEMENTS_FOR_SYNC_ADGROUP = 5000;
        private const int MAX_ELEMENTS_FOR_SYNC_ADOUCOMPUTER = 5000;
        private const int MAX_ELEMENTS_FOR_SYNC_ADSITE = 5000;
        private const int MAX_ELEMENTS_FOR_SYNC_ADADOUTREE = 5000;
        /// <summary>
        /// Static, so the pool passed to the most recently constructed instance is the one that
        /// every instance uses.
        /// </summary>
        private static IConnectionPool connPool;
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ADSyncDirectWrapper));
        /// <summary>
        /// Letter returned by sp_AD_CheckTableInUse. m_ADTableToSync holds the other letter of the
        /// A/B pair, and every staging table name is built by appending m_ADTableToSync, so writes
        /// go to the set that is not reported in use.
        /// </summary>
        private static string m_ADTableInUse;
        private static string m_ADTableToSync;

        /// <summary>
        /// Page size handed to QueryADbyFilterObj for both the user query and the group query.
        /// </summary>
        private int m_iAD_PageSize = 1000;

        /// <summary>
        /// Supplies the LDAP filter strings for the user query (which depends on enabledOnly) and
        /// for the group query.
        /// </summary>
        private static ConfigurationHandler configHandler = new ConfigurationHandler();

        private static SystemConfigurationXmlWrapper sysCfg;

        #endregion
        #region iADSyncWrapper
        /// <summary>
        /// Sets neither the pool nor the table suffixes, so database methods only work if another
        /// instance was built with the pool constructor first.
        /// </summary>
        public ADSyncDirectWrapper() : base()
        {
        }

        /// <summary>
        /// The order matters: the pool must be stored before the two stored procedures can get a
        /// connection, and the tables are cleaned before the in-use letter is read. Both helpers
        /// rethrow, so a database failure makes the constructor itself throw.
        /// </summary>
        public ADSyncDirectWrapper(IConnectionPool m_connPool)
        {
            connPool = m_connPool;
            CleanDatabaseTables();
            GetTableInUse();
        }

        /// <summary>
        /// Runs sp_AD_CleanTables with no parameters on a pooled connection that the using block
        /// returns.
        /// </summary>
        private void CleanDatabaseTables()
        {
            m_log.Info("[ADSyncDirectWrapper]: Start to clean tables");
            try
            {
                using (IAutoConn conn = connPool.GetConnection())
                {
                    using (System.Data.SqlClient.SqlCommand cmdCleanTables = new System.Data.SqlClient.SqlCommand("sp_AD_CleanTables", conn.SqlConn))
                    {
                        cmdCleanTables.CommandType = System.Data.CommandType.StoredProcedure;
                        cmdCleanTables.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Error("[ADDataDirectWrapper][CleanDatabaseTables]: Clean tables failed !!\n" + ex.ToString());
                // Rethrown rather than swallowed, so construction fails instead of leaving an
                // instance whose tables were not cleaned.
                throw ex;
            }
        }

        /// <summary>
        /// Reads a one-character output parameter from sp_AD_CheckTableInUse and derives both
        /// static table suffixes from it. Failures are logged at debug level and rethrown.
        /// </summary>
        protected void GetTableInUse()
        {
            m_log.InfoFormat("[{0}]: Start to get table in use", MethodBase.GetCurrentMethod().Name);
            try
            {
                using (IAutoConn conn = connPool.GetConnection())
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_AD_CheckTableInUse", conn.SqlConn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // Declared as a fixed-length Char of size 1, so exactly one character
                        // comes back in Value after ExecuteNonQuery.
                        SqlParameter rtnSql = new SqlParameter("@OUT_TABLE_IN_USE", SqlDbType.Char, 1);
                        rtnSql.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(rtnSql);
                        cmd.ExecuteNonQuery();
                        m_ADTableInUse = rtnSql.Value.ToString();
                        // "A" in use gives "B" to sync. Any other value, "B" included, gives "A"
                        // to sync.
                        m_ADTableToSync = (m_ADTableInUse == "A" ? "B" : "A");
                        m_log.InfoFormat("[{0}]: m_ADTableInUse:{1}", MethodBase.GetCurrentMethod().Name, m_ADTableInUse);
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.DebugFormat("[{0}]: Get table in use failed !!\n {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Writes OU and computer records to tb_AD_OuComputerRelation_&lt;suffix&gt;. Records that
        /// fail the 64-character check are dropped before they are counted. Every exception is
        /// caught, logged at debug level and turned into false, and batches already flushed stay in
        /// the table.
        /// </summary>
        public override bool UpdateADOuComputer(Dictionary<string, ADOuComputerRecord> dictData, ADDomainRecord adRecord)
        {
            m_log.DebugFormat("__AD__:  UpdateADOuComputer >>> dictData count= {0} ", dictData.Count);

            try
            {
                // With m_ADTableToSync "B", for example, the target becomes
                // tb_AD_OuComputerRelation_B.
                string tableName = "tb_AD_OuComputerRelation_" + m_ADTableToSync;
                // String form compared against each record's parentGuid below to choose how DN and
                // DomainName are stored.
                string DefaultGuid = new Guid("00000000000000000000000000000000").ToString();

                using (IAutoConn conn = connPool.GetConnection())
                {
                    // Built with false, where UpdateADBiosName and UpdateServerSetting pass true.
                    // Rows are filled through NewRow and written by UpdateToDatabase.
                    BaseDatabaseWrapper m_dbTmp = new BaseDatabaseWrapper(conn, tableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");

                    m_log.Debug("__AD__: Start to update AD computer list to database.");

                    int ProcessedCount = 0;                    // can not over database upper bound

                    foreach (KeyValuePair<string, ADOuComputerRecord> pair in dictData)
                    {
                        // A record with an over-long name or domain name is skipped. Its reason is
                        // logged inside the check, and ProcessedCount does not advance for it.
                        if (CheckIfOverflowColumnExist(pair) == true)
                        {
                            continue;
                        }

                        DataRow dr = m_dbTmp.NewRow();
                        dr["GUID"] = pair.Value.guid;
                        dr["ParentGUID"] = pair.Value.parentGuid;
                        dr["Name"] = pair.Value.name;
                        dr["Type"] = pair.Value.type;
                        dr["DomainName"] = pair.Value.domainName;

                        // A record whose parent GUID equals DefaultGuid gets the literal text
                        // "NULL", not DBNull, in both DN and DomainName. This overwrites the
                        // domain name assigned just above.
                        if (pair.Value.parentGuid == DefaultGuid)
                        {
                            dr["DN"] = "NULL";
                            dr["DomainName"] = "NULL";
                        }
                        else
                        {
                            // Otherwise only type "1" records, the kind GetOUAndMachine gives
                            // nested-set indexes, keep their DN; all other types store the text
                            // "NULL".
                            dr["DN"] = (pair.Value.type == "1") ? pair.Value.dn : "NULL";
                        }

                        // LastLogonTime is nullable. A missing value is stored as DBNull rather
                        // than as a default date.
                        if (pair.Value.LastLogonTime.HasValue)
                        {
                            dr["LastLogonTime"] = pair.Value.LastLogonTime;
                        }
                        else
                        {
                            dr["LastLogonTime"] = DBNull.Value;
                        }

                        // Every row written in this call carries the same RootDomain, taken from
                        // adRecord.
                        dr["RootDomain"] = adRecord.RootDomain;

                        m_log.DebugFormat("__AD__: GUID({0}), parentGUID({1}, Name({2}), Type({3})", dr["GUID"], dr["ParentGUID"], dr["Name"], dr["Type"]);
                        ProcessedCount++;
                        // Flush point. With 12,000 kept records, batches are written at the
                        // 5,000th and 10,000th records and the last 2,000 by the write after the
                        // loop.
                        if (ProcessedCount >= MAX_ELEMENTS_FOR_SYNC_ADOUCOMPUTER)
                        {
                            m_dbTmp.UpdateToDatabase(false);
                            m_dbTmp.ClearTable();
                            ProcessedCount = 0;
                        }
                    }

                    // Final write for the remainder. It runs even when nothing is pending, for
                    // example after an exact multiple of 5000 or an empty dictionary.
                    m_dbTmp.UpdateToDatabase(false);
                }
                m_log.Debug("__AD__: End to update AD computer list to database.");

                return true;
            }
            catch (Exception ex)
            {
                m_log.Debug("__AD__: Failed ! \n" + ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Writes nested-set indexes from GetOUAndMachine's OuTree to tb_AD_OuTree_&lt;suffix&gt;,
        /// one row per entry, batched like the other writers. Any exception is logged at debug
        /// level and returns false.
        /// </summary>
        public override bool UpdateADOuTree(Dictionary<string, ADOuTreeRecord> dictData, ADDomainRecord adRecord)
        {
            m_log.DebugFormat("__AD__: UpdateADOuTree >>> dictData count= {0} ", dictData.Count);
            try
            {
                string tableName = "tb_AD_OuTree_" + m_ADTableToSync;
                using (IAutoConn conn = connPool.GetConnection())
                {
                    BaseDatabaseWrapper m_dbTmp = new BaseDatabaseWrapper(conn, tableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");

                    m_log.Debug("__AD__: Start to update AD OU tree to database.");
                    int ProcessedCount = 0;                     // can not over database upper bound
                    foreach (KeyValuePair<string, ADOuTreeRecord> pair in dictData)
                    {
                        DataRow dr = m_dbTmp.NewRow();
                        dr["Guid"] = pair.Value.guid;
                        // Both indexes are converted to strings before assignment, and the column
                        // conversion is left to the DataRow.
                        dr["LeftIndex"] = pair.Value.leftIndex.ToString();
                        dr["RightIndex"] = pair.Value.rightIndex.ToString();
                        dr["RootDomain"] = adRecord.RootDomain;

                        ProcessedCount++;
                        // Same batching rule as the computer writer: write and clear at 5000 rows,
                        // then reset the counter.
                        if (ProcessedCount >= MAX_ELEMENTS_FOR_SYNC_ADADOUTREE)
                        {
                            m_dbTmp.UpdateToDatabase(false);
                            m_dbTmp.ClearTable();
                            ProcessedCount = 0;
                        }
                    }
                    m_dbTmp.UpdateToDatabase(false);
                    m_log.Debug("__AD__: End to update AD OU tree to database.");
                }
                return true;
            }
            catch (Exception ex)
            {
                m_log.Debug("__AD__: Failed ! \n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Unlike the table writers, sends sites to sp_AD_InsertSites as an XML parameter. One call
        /// is made per 5000 sites, plus one final call that always runs, even for an empty list.
        /// </summary>
        public override bool UpdateADSite(List<ADSiteRecord> lsSites, ADDomainRecord adRecord)
        {
            m_log.DebugFormat("__AD__: UpdateADSite >>> lsSites count= {0} ", lsSites.Count);
            try
            {
                int ProcessedCount = 0;

                string xmlData = string.Empty;
                // One reusable document with a single "root" element. Site elements are appended
                // to it and removed again after each batch is sent.
                XmlDocument domTree = new XmlDocument();
                XmlNode root = domTree.CreateElement("root");  // root node
                domTree.AppendChild(root);
                foreach (ADSiteRecord SiteRecord in lsSites)
                {
                    #region Leaf
                    // Each site becomes an "s" element with seven attributes. The ip_s and ip_e
                    // attributes carry subnetIPv6Start and subnetIPv6End.
                    XmlNode nd = domTree.CreateElement("s");
                    XmlAttribute g = domTree.CreateAttribute("guid");
                    XmlAttribute name = domTree.CreateAttribute("name");
                    XmlAttribute loc = domTree.CreateAttribute("loc");
                    XmlAttribute subnet = domTree.CreateAttribute("subnet");
                    XmlAttribute ip_s = domTree.CreateAttribute("ip_s");
                    XmlAttribute ip_e = domTree.CreateAttribute("ip_e");
                    XmlAttribute rd = domTree.CreateAttribute("rootdomain");     // Change: AD Overall State, support root domain of site

                    g.Value = SiteRecord.siteID;
                    name.Value = SiteRecord.siteName;
                    loc.Value = SiteRecord.location;
                    subnet.Value = SiteRecord.subnet;
                    ip_s.Value = SiteRecord.subnetIPv6Start;
                    ip_e.Value = SiteRecord.subnetIPv6End;
                    // The same adRecord.RootDomain is stamped on every site element in this call.
                    rd.Value = adRecord.RootDomain;     // Change: AD Overall State, support root domain of site

                    nd.Attributes.Append(g);
                    nd.Attributes.Append(name);
                    nd.Attributes.Append(loc);
                    nd.Attributes.Append(subnet);
                    nd.Attributes.Append(ip_s);
                    nd.Attributes.Append(ip_e);
                    nd.Attributes.Append(rd);   // Change: AD Overall State, support root domain of site

                    root.AppendChild(nd);
                    #endregion
                    ProcessedCount++;
                    // Batch boundary. The root is serialized and sent on its own pooled
                    // connection, then emptied.
                    if (ProcessedCount >= MAX_ELEMENTS_FOR_SYNC_ADSITE)
                    {
                        if (root.FirstChild == null)
                        {
                        }
                        else
                        {
                            // OuterXml includes the "root" wrapper, so the procedure receives a
                            // fragment such as a root element holding up to 5000 s elements.
                            xmlData = root.OuterXml;
                        }
                        using (IAutoConn conn = connPool.GetConnection())
                        {
                            using (SqlCommand cmd = new SqlCommand("sp_AD_InsertSites", conn.SqlConn))
                            {
                                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                                // Each call to the procedure is limited to 30 seconds.
                                cmd.CommandTimeout = 30;
                                cmd.Parameters.Add("@xmlSiteInfo", System.Data.SqlDbType.Xml).Value = xmlData;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // RemoveAll drops the children already sent, so the next batch starts with
                        // an empty root and no site is sent twice.
                        root.RemoveAll();
                        ProcessedCount = 0;
                    }
                }

                // After the loop the root may be empty: with an empty list, or with 10,000 sites
                // after two full batches. In that case an empty string is passed as the XML
                // parameter.
                if (root.FirstChild == null)
                {
                    xmlData = string.Empty;
                }
                else
                {
                    xmlData = root.OuterXml;
                }
                // This final call runs in every successful path, separately from any batch calls
                // above.
                using (IAutoConn conn = connPool.GetConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("sp_AD_InsertSites", conn.SqlConn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.CommandTimeout = 30;
                        cmd.Parameters.Add("@xmlSiteInfo", System.Data.SqlDbType.Xml).Value = xmlData;
                        cmd.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes the domain-name-to-NetBIOS-name map gathered during OU enumeration to
        /// tb_AD_BiosNameMap_&lt;suffix&gt;. Each key goes into Domain and its value into DiosName,
        /// and all entries are written in one call with no batch limit.
        /// </summary>
        public override bool UpdateADBiosName(Dictionary<string, string> dictionary, ADDomainRecord adRecord)
        {
            m_log.DebugFormat("__AD__: UpdateADBiosName >>> dictionary count= {0} ", dictionary.Count);
            try
            {
                string tableName = "tb_AD_BiosNameMap_" + m_ADTableToSync;
                using (IAutoConn conn = connPool.GetConnection())
                {
                    // Built with true, as is UpdateServerSetting's wrapper, while the batched
                    // writers pass false.
                    BaseDatabaseWrapper m_dbTmp = new BaseDatabaseWrapper(conn, tableName, ADSettingType.AD_ADSERVER, true/*to clear*/, " Where 1 =1");

                    m_log.Debug("__AD__: Start to update AD BIOS Name to database.");
                    foreach (var key in dictionary.Keys)
                    {
                        // Both columns make up the lookup handed to GetOrAddNewRow. The returned
                        // row is then assigned the same two values, so a lookup that finds an
                        // existing row leaves it unchanged in content.
                        Dictionary<string, string> dictKeyValue = new Dictionary<string, string>();
                        dictKeyValue.Add("Domain", key);
                        dictKeyValue.Add("DiosName", dictionary[key]);
                        DataRow dr = m_dbTmp.GetOrAddNewRow(dictKeyValue);
                        dr["Domain"] = key;
                        dr["DiosName"] = dictionary[key];
                    }

                    //Insert data into tb_AD_BiosNameMap_X table
                    m_dbTmp.UpdateToDatabase(true);
                    // All entries were pushed by the single UpdateToDatabase(true) call above. A
                    // failure there is caught below and reported as false.
                    m_log.Debug("__AD__: End to update AD BIOS Name to database.");
                }
                return true;
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Each user produces one row in tb_AD_AllUserTmp_, one row in tb_AD_UserExtraInfo_ and one
        /// row per proxy address in tb_AD_ProxyMail_, all under the sync suffix. The batch counter
        /// counts users, so a batch can hold many more than 5000 mail rows.
        /// </summary>
        public override bool UpdateADUser(List<ADUserInfo> adUsers, ADDomainRecord adRecord, string useRootDomain = null)
        {
            m_log.DebugFormat("__AD__:  UpdateADUser >>> adUsers count= {0} ", adUsers.Count);
            try
            {
                int ProcessedCount = 0;
                //tb_AD_AllUserTmp_X
                string tableName = "tb_AD_AllUserTmp_" + m_ADTableToSync;

                //tb_AD_ProxyMail_X
                string tableNameEmail = "tb_AD_ProxyMail_" + m_ADTableToSync;

                //tb_AD_UserExtraInfo_X
                string tableNameInfo = "tb_AD_UserExtraInfo_" + m_ADTableToSync;

                // All three wrappers share this one pooled connection for the whole call.
                using (IAutoConn conn = connPool.GetConnection())
                {
                    BaseDatabaseWrapper m_dbUserTmp = new BaseDatabaseWrapper(conn, tableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");
                    BaseDatabaseWrapper m_dbEmailTmp = new BaseDatabaseWrapper(conn, tableNameEmail, ADSettingType.AD_ADSERVER, false, " Where 1 =1");
                    BaseDatabaseWrapper m_dbInfoTmp = new BaseDatabaseWrapper(conn, tableNameInfo, ADSettingType.AD_ADSERVER, false, " Where 1 =1");

                    m_log.Debug("__AD__: Start to update AD User to database.");

                    foreach (var user in adUsers)
                    {
                        //userinfo table
                        DataRow rowUser = m_dbUserTmp.NewRow();
                        rowUser["DN"] = user.DN;
                        rowUser["ObjGUID"] = user.ObjGuid;
                        rowUser["Domain"] = user.Domain;
                        rowUser["SAMAccountName"] = user.AccountName;
                        rowUser["Type"] = user.Type;
                        rowUser["OuDN"] = user.OuDN;
                        rowUser["Sid"] = user.SID;
                        // Only an exact empty string becomes DBNull; any other value, null
                        // included, is assigned as it is.
                        if (user.ManagerDN == string.Empty)
                        {
                            rowUser["ManagerDN"] = DBNull.Value;
                        }
                        else
                        {
                            rowUser["ManagerDN"] = user.ManagerDN;
                        }
                        rowUser["DisplayName"] = user.DisplayName;
                        //__AD__: we need to use different GC domain as root domain, to avoid conflict
                        rowUser["RootDomain"] = user.RootDomain;
                        // AccountControl holds the integer read from userAccountControl, or 0 when
                        // AnalyzeUserObj found the value null.
                        rowUser["AccountControl"] = user.AccountControl;

                        //proxy email mail table
                        foreach (var proMail in user.ProxyMail)
                        {
                            DataRow rowEmail = m_dbEmailTmp.NewRow();
                            rowEmail["GUID"] = proMail.GUID;
                            // The proxy address type enum is stored as its integer value.
                            rowEmail["Type"] = (int)proMail.Type;
                            rowEmail["Mail"] = proMail.Mail;
                            //__AD__: we need to use different GC domain as root domain, to avoid conflict
                            if (useRootDomain != null)
                            {
                                // Mail rows use useRootDomain whenever it is not null, even if it
                                // is empty, and fall back to adRecord.RootDomain otherwise. User
                                // and info rows instead use user.RootDomain, which
                                // GetAllUserInFromGC sets from useRootDomain only when that is
                                // non-empty.
                                rowEmail["RootDomain"] = useRootDomain;
                            }
                            else
                            {
                                rowEmail["RootDomain"] = adRecord.RootDomain;
                            }
                        }

                        //UserInfo Table
                        DataRow rowInfo = m_dbInfoTmp.NewRow();
                        // ExtraInfo.GUID is set by AnalyzeUserObj to the same upper-case GUID as
                        // ObjGuid, so the info row links back to the user row.
                        rowInfo["Guid"] = user.ExtraInfo.GUID;
                        // AnalyzeUserObj stores a missing attribute as an empty string, and these
                        // checks turn both null and empty into DBNull. The (object) cast gives
                        // both branches of the conditional the same type.
                        rowInfo["UEI_Title"] = (string.IsNullOrEmpty(user.ExtraInfo.UEI_Title) == false) ? user.ExtraInfo.UEI_Title : (object)DBNull.Value;
                        rowInfo["UEI_Dept"] = (string.IsNullOrEmpty(user.ExtraInfo.UEI_Dept) == false) ? user.ExtraInfo.UEI_Dept : (object)DBNull.Value;
                        rowInfo["UEI_Office"] = (string.IsNullOrEmpty(user.ExtraInfo.UEI_Office) == false) ? user.ExtraInfo.UEI_Office : (object)DBNull.Value;
                        rowInfo["UEI_OfficePhoneNO"] = (string.IsNullOrEmpty(user.ExtraInfo.UEI_OfficePhoneNO) == false) ? user.ExtraInfo.UEI_OfficePhoneNO : (object)DBNull.Value;
                        rowInfo["UEI_HomePhoneNO"] = (string.IsNullOrEmpty(user.ExtraInfo.UEI_HomePhoneNO) == false) ? user.ExtraInfo.UEI_HomePhoneNO : (object)DBNull.Value;
                        //__AD__: we need to use different GC domain as root domain, to avoid conflict
                        rowInfo["RootDomain"] = user.RootDomain;

                        ProcessedCount++;
                        // At 5000 users all three tables are written in a fixed order (users,
                        // mail, extra info) and only then cleared, so a failure partway leaves the
                        // earlier tables of that batch written.
                        if (ProcessedCount >= MAX_ELEMENTS_FOR_SYNC_ADUSER)
                        {
                            //Insert data into tb_AD_AllUserTmp_X table
                            m_dbUserTmp.UpdateToDatabase(false);
                            //Insert data into tb_AD_ProxyMail_X table
                            m_dbEmailTmp.UpdateToDatabase(false);
                            //Insert data into tb_AD_UserExtraInfo_X table
                            m_dbInfoTmp.UpdateToDatabase(false);

                            m_dbUserTmp.ClearTable();
                            m_dbEmailTmp.ClearTable();
                            m_dbInfoTmp.ClearTable();
                            ProcessedCount = 0;
                        }
                    }

                    //Insert data into tb_AD_AllUserTmp_X table
                    m_dbUserTmp.UpdateToDatabase(false);
                    //Insert data into tb_AD_ProxyMail_X table
                    m_dbEmailTmp.UpdateToDatabase(false);

                    //Insert data into tb_AD_UserExtraInfo_X table
                    m_dbInfoTmp.UpdateToDatabase(false);
                    m_log.Debug("__AD__: End to update AD OU tree to database.");
                }
                return true;
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes groups from GetAllGroupAndMember to tb_AD_Group_&lt;suffix&gt;, batched at 5000
        /// rows. Members are flattened into one delimited column.
        /// </summary>
        public override bool UpdateADGroup(List<ADGroupObj> adGroups, ADDomainRecord adRecord)
        {
            m_log.DebugFormat("__AD__:  UpdateADGroup >>> adUsers count= {0} ", adGroups.Count);
            try
            {
                int ProcessedCount = 0;
                string tableName = "tb_AD_Group_" + m_ADTableToSync;
                using (IAutoConn conn = connPool.GetConnection())
                {
                    BaseDatabaseWrapper m_dbGroupTmp = new BaseDatabaseWrapper(conn, tableName, ADSettingType.AD_ADSERVER, false, " Where 1 =1");

                    m_log.Debug("__AD__: Start to update AD Group to database.");

                    foreach (var group in adGroups)
                    {
                        DataRow groupRow = m_dbGroupTmp.NewRow();
                        groupRow["GUID"] = group.GUID;
                        groupRow["Name"] = group.Name;
                        groupRow["DN"] = group.DN;
                        groupRow["Domain"] = group.Domain;
                        groupRow["Sid"] = group.SID;
                        //__AD__: we need to use different GC domain as root domain, to avoid conflict
                        groupRow["RootDomain"] = adRecord.RootDomain;

                        // With members present, their DNs are joined by ";", so two members become
                        // "CN=A,...;CN=B,...". A null or empty Members list leaves the column
                        // unassigned.
                        if (group.Members != null && group.Members.Count > 0)
                        {
                            groupRow["Members"] = string.Join(";", group.Members.ToArray());
                        }

                        ProcessedCount++;
                        // Same batching rule: write and clear the buffered rows at 5000, then
                        // continue counting from 0.
                        if (ProcessedCount >= MAX_ELEMENTS_FOR_SYNC_ADGROUP)
                        {
                            m_dbGroupTmp.UpdateToDatabase(false);
                            m_dbGroupTmp.ClearTable();
                            ProcessedCount = 0;
                        }
                    }
                    m_dbGroupTmp.UpdateToDatabase(false);
                    m_log.Debug("__AD__: End to update AD Group to database.");
                }
                return true;
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns true when either the name or the domain name is longer than 64 characters. Both
        /// are checked and logged independently, so a record failing both produces two log lines. A
        /// 70-character name, for example, returns true and the record is skipped. A null name or
        /// domain name throws, which the caller's catch turns into false.
        /// </summary>
        private static bool CheckIfOverflowColumnExist(KeyValuePair<string, ADOuComputerRecord> pair)
        {
            bool HasOverflow = false;

            if (pair.Value.name.Length > 64)
            {
                HasOverflow = true;

                m_log.ErrorFormat("__AD__: {0} > 64, Name: {1}", pair.Value.name.Length, pair.Value.name);
            }

            if (pair.Value.domainName.Length > 64)
            {
                HasOverflow = true;
                m_log.ErrorFormat("__AD__: {0} > 64, DomainName: {1}", pair.Value.domainName.Length, pair.Value.domainName);
            }
            return HasOverflow;
        }

        /// <summary>
        /// Does nothing with its arguments and always reports success.
        /// </summary>
        public override bool UpdateADDomainRecord(List<ADDomainRecord> needToSyncDomain, ADSetting adSetting)
        {
            return true;
        }

        /// <summary>
        /// Writes sync-server settings to tb_ADServiceSetting rows with ServerType = 1. "Agent"
        /// mode creates rows as needed and calls RemoveUnchangedRows. Any other mode requires every
        /// setting to match an existing row, and in "Direct" mode also the same row count;
        /// otherwise every setting is marked Abort and nothing is written. A setting in the Fail
        /// state stamps LastUpdateTime on all remaining rows.
        /// </summary>
        public override bool UpdateServerSetting(List<ADSetting> adSettings, string strSyncMode)
        {
            m_log.DebugFormat("__AD__:  UpdateServerSetting >>> adSettings count= {0} ", adSettings.Count);
            try
            {
                m_log.Debug("[UpdateServerSetting]: Start to update server setting table.");
                string tableName = "tb_ADServiceSetting";
                using (IAutoConn conn = connPool.GetConnection())
                {
                    //Control Manager Server info, key = ServerName
                    BaseDatabaseWrapper m_dbServerSetting = new BaseDatabaseWrapper(conn, tableName, ADSettingType.AD_ADSERVER, true/*to clear*/, "Where ServerType = 1");

                    // DB info is stale, so abort it and wait for AD configuration UI to reset.
                    bool DB_info_is_stale = false;
                    // Any setting with fail state, then need to update the last updated timestamp
                    bool NeedUpdateLastUpdateTime = false;

                    m_log.Debug("__AD__: Start to update AD Setting to database.");
                    // Count check, made in "Direct" mode only. For example, two rows in the table
                    // but three settings passed in marks the data stale before any row is touched.
                    if (strSyncMode == "Direct" &&
                        adSettings.Count != m_dbServerSetting.GetRowCount())
                    {
                        DB_info_is_stale = true;
                        m_log.Warn("__AD__: The AD settings in DB have been changed, so abort this job.");
                    }
                    else
                    {
                        foreach (ADSetting adSetting in adSettings)
                        {
                            Dictionary<string, string> dictPrimaryKeyValues = new Dictionary<string, string>();
                            // Rows are located by ServerURL plus ServerType "1", and ServerURL is
                            // filled from adSetting.Server.
                            dictPrimaryKeyValues.Add("ServerURL", adSetting.Server);

                            // Direct sync mode, this means C4 ADDataProvisioningProcess service, which is hosted under local Control Manager.
                            dictPrimaryKeyValues.Add("ServerType", "1");

                            DataRow dr = null;

                            // Agent sync mode, this means C5 ADDataProvisioningProcess service, which is hosted in UEP Agent
                            // which has more recent updated server settings which is created by the UEP Agent.
                            if (strSyncMode == "Agent")
                            {
                                dr = m_dbServerSetting.GetOrAddNewRow(dictPrimaryKeyValues);
                            }
                            else
                            {
                                // In every mode except "Agent" a missing row is not created. It
                                // marks the data stale and stops the loop, and rows changed
                                // earlier in the loop are never written because the method returns
                                // before UpdateToDatabase.
                                dr = m_dbServerSetting.GetRow(dictPrimaryKeyValues);

                                if (dr == null)
                                {
                                    DB_info_is_stale = true;
                                    m_log.Warn("__AD__: The AD settings in DB have been changed, so abort this job.");
                                    break;
                                }
                            }

                            // ServerName and ServerURL both receive the server string. Port 0,
                            // IsHTTPS 1, ServerType 1 and IsEnable 1 are written as fixed values
                            // for every row.
                            dr["ServerName"] = adSetting.Server;
                            dr["ServerURL"] = adSetting.Server;
                            dr["Port"] = 0;
                            dr["IsHTTPS"] = 1;
                            dr["Username"] = adSetting.User;

                            // Direct sync mode, this means C4 ADDataProvisioningProcess service, which is hosted under local Control Manager.
                            dr["ServerType"] = 1;

                            dr["IsEnable"] = 1;
                            dr["IntervalInHours"] = adSetting.IntervalInHours;
                            dr["FailType"] = (int)adSetting.FailType;
                            dr["RootDomains"] = adSetting.RootDomains;

                            // One failed setting is enough to stamp LastUpdateTime on every live
                            // row, not just on that setting's row.
                            if (adSetting.FailType == SyncFailType.Fail)
                            {
                                NeedUpdateLastUpdateTime = true;
                            }
                        }
                    }

                    // ADSetting is a class, since its fields are assigned inside foreach, so the
                    // Abort state set here is visible to the caller on every object in the list.
                    // The method returns false without any database write.
                    if (DB_info_is_stale)
                    {
                        foreach (ADSetting adSetting in adSettings)
                        {
                            adSetting.FailType = SyncFailType.Abort;
                        }
                        return false;
                    }

                    if (strSyncMode == "Agent")
                    {
                        // Runs only in Agent mode, after every setting has been applied and before
                        // the timestamps are set.
                        m_dbServerSetting.RemoveUnchangedRows();
                    }

                    if (NeedUpdateLastUpdateTime == true)
                    {
                        DataRowCollection drCollection = m_dbServerSetting.GetRows();

                        for (int j = 0; j < drCollection.Count; j++)
                        {
                            DataRow dr = drCollection[j];

                            // Deleted rows are skipped because setting a field on a DataRow in the
                            // Deleted state throws DeletedRowInaccessibleException.
                            if (dr.RowState != DataRowState.Deleted)
                            {
                                // Local server time from DateTime.Now, not UTC.
                                dr["LastUpdateTime"] = System.DateTime.Now;
                            }
                        }
                    }

                    // Single write of all changes. A failure here is caught below and returns
                    // false.
                    m_dbServerSetting.UpdateToDatabase(true);
                    m_log.Debug("__AD__: End to update AD server setting to database.");
                }

                return true;
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Turns a list of domains that could not be reached into a localized error message on
        /// adSetting.errorMsg. A null or empty list leaves adSetting untouched. Any failure is
        /// logged, and the method returns true in every case.
        /// </summary>
        public override bool UpdateFailDomain(List<string> failDomains, ref ADSetting adSetting)
        {
            try
            {
                if (failDomains != null && failDomains.Count > 0)
                {
                    // Domains are joined with commas, so "DomA" and "DomB" become "DomA,DomB" and
                    // fill the format's first placeholder.
                    string strDN = string.Join(",", failDomains.ToArray());

                    SystemConfigurationXmlWrapper sysWrapper = new SystemConfigurationXmlWrapper(true);
                    // The language is read from system configuration and selects which string
                    // table is loaded. The configuration wrapper's resources are released straight
                    // after.
                    string strCurrentLanguage = sysWrapper.GetValueByParameterName("m_strTMS_Language");
                    sysWrapper.ClearResource();

                    StringTableXmlWrapper stringTableWrapper = new StringTableXmlWrapper(strCurrentLanguage);
                    stringTableWrapper.LoadFromFile("StringTable.xml");
                    string strFormat = stringTableWrapper.GetDisplayNameByID("ID_AD_SYNC_GET_DOMAIN_FAIL", "SLF_PRODUCT_TVCS", "ADSyncString");
                    if (strFormat == null)
                    {
                        m_log.WarnFormat("Cannot get the string {0} in table {1} in {2}", "ID_AD_SYNC_GET_DOMAIN_FAIL", "ADSyncString", "StringTable.xml");
                        // When the string ID is missing the format becomes empty, so errorMsg is
                        // set to an empty string rather than left unchanged.
                        strFormat = string.Empty;
                    }
                    adSetting.errorMsg = string.Format(strFormat, strDN);
                    stringTableWrapper.ClearResource();
                }
            }
            catch (Exception ex)
            {
                m_log.Error("[ADDataDirectWrapper][UpdateFailDomain]: Get String tables failed !!\n" + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Appends a journal row holding the status and remark, then copies the status into
        /// tb_SystemConfiguration under m_AdUserSyncState. The two statements run on separate
        /// pooled connections with no transaction, so the journal insert can succeed while the
        /// state update fails and the method returns false.
        /// </summary>
        public override bool UpdateToJournal(int status, string remark)
        {
            //      tb_AD_UserSyncJournal：這個 table 是用來存正確的歷程記錄
            // DataLogDateTime - PK
            // Status                  //增加一個 status
            // Remark

            try
            {
                m_log.Debug("[UpdateToJournal]: Start to update stauts to journal /log.");
                // The INSERT has no column list, so values map by the table's column order:
                // timestamp from the database function, then status, then remark.
                string sqlInsertJouranl = "INSERT INTO tb_AD_UserSyncJournal VALUES (dbo.fn_GetCALLEDORLocalTime(), @STATUS, @REMARK )";
                using (IAutoConn conn = connPool.GetConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(sqlInsertJouranl, conn.SqlConn))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.Add(new SqlParameter("@STATUS", status));
                        cmd.Parameters.Add(new SqlParameter("@REMARK", remark));
                        cmd.ExecuteNonQuery();
                    }
                }
                // Only the configuration row named m_AdUserSyncState is updated, with the same
                // integer status as the journal.
                string sqlUpdateStatus = "UPDATE tb_SystemConfiguration SET Value = @STATUS WHERE Name='m_AdUserSyncState'";
                using (IAutoConn conn = connPool.GetConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(sqlUpdateStatus, conn.SqlConn))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.Add(new SqlParameter("@STATUS", status));
                        cmd.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (System.Data.SqlClient.SqlException sqlex)
            {
                m_log.ErrorFormat("__AD__: {0}: SQL Exception: {1}", MethodBase.GetCurrentMethod().Name, sqlex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("__AD__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        public override List<ADDomainRecord> GetAllServersInForest(ADSetting setting, ref List<string> failDomainNames)
        {
            // Unlike GetAllSitesInForest, the adapter here is given the connection pool. Domains
            // it fails on come back through failDomainNames.
            ADForestAdapter adapter = new ADForestAdapter(setting, connPool);
            return adapter.GetAllServersInForest(ref failDomainNames);
        }

        /// <summary>
        /// Enumerates one domain's OUs and computers and rebuilds parent links and nested-set
        /// indexes from the DN depth of each entry in SoretedOuComputerList's iteration order. OU
        /// records get left and right indexes taken from the shared nestedSetIndex counter, which
        /// is returned through ref so a following call can continue numbering. Entries whose parent
        /// cannot be matched are logged and dropped. Any exception, including a duplicate GUID on
        /// Add, is logged and gives false.
        /// </summary>
        public override bool GetOUAndMachine(ADDomainRecord adRecord, ref int nestedSetIndex, ref Dictionary<string, ADOuComputerRecord> OuComputerList, ref Dictionary<string, ADOuTreeRecord> OuTree, ref Dictionary<string, string> DomainNetBIOSNameMap)
        {
            ADServerWrapper AD_instance = null;
            bool bResult = false;

            try
            {
                AD_instance = new ADServerWrapper(adRecord);
                m_log.DebugFormat("{0}: Start to EnumerateOUAndMachineByADPath", MethodBase.GetCurrentMethod().Name);
                AD_instance.EnumerateOUAndMachineByADPath();
                m_log.DebugFormat("{0}: End to EnumerateOUAndMachineByADPath", MethodBase.GetCurrentMethod().Name);

                // Both output dictionaries are replaced at once, so after a failure later on the
                // caller holds these partially filled dictionaries and not its originals.
                OuComputerList = new Dictionary<string, ADOuComputerRecord>();
                OuTree = new Dictionary<string, ADOuTreeRecord>();

                // Records whose right index is not assigned yet.
                Stack<ADOuTreeRecord> openRecords = new Stack<ADOuTreeRecord>();
                // The last accepted record. Each new entry is compared with it by DN depth to
                // decide whether it is a child, a sibling or an entry higher up the tree.
                ADOuComputerRecord lastRecord = null;

                foreach (KeyValuePair<string, ADOuComputerRecord> pair in AD_instance.SoretedOuComputerList)
                {
                    ADOuTreeRecord treeRecord = new ADOuTreeRecord();
                    // The first entry becomes the root. Its left index is the current counter
                    // value without incrementing, and it gets a left index whatever its type.
                    if (lastRecord == null)
                    {
                        lastRecord = pair.Value;
                        treeRecord.guid = pair.Value.guid;
                        treeRecord.leftIndex = nestedSetIndex;
                        OuComputerList.Add(pair.Value.guid, pair.Value);
                        openRecords.Push(treeRecord);
                    }
                    else if (pair.Value.dnList.Length == lastRecord.dnList.Length + 1)
                    {
                        // A child must be one level deeper and its key must contain the previous
                        // record's DN parts joined by commas, with spaces replaced by '@' to match
                        // the key format.
                        if (pair.Key.Contains(string.Join(",", lastRecord.dnList).Replace(' ', '@')))
                        {
                            // Parent child relationship. Only OU nodes get nested set indexes.
                            treeRecord.leftIndex = (pair.Value.type == "1") ? ++nestedSetIndex : -1;
                            treeRecord.guid = pair.Value.guid;
                            openRecords.Push(treeRecord);

                            pair.Value.parentGuid = lastRecord.guid;
                            OuComputerList.Add(pair.Value.guid, pair.Value);
                            lastRecord = pair.Value;
                        }
                        else
                        {
                            m_log.DebugFormat("__AD__: {0}: this obj doesn't has directly parent ,deleted. dn : {1}", MethodBase.GetCurrentMethod().Name, pair.Value.dn);
                        }
                    }
                    else if (pair.Value.dnList.Length == lastRecord.dnList.Length)
                    {
                        // Sibling test: same depth, and the key contains the first dnList.Length -
                        // 1 parts of the previous record joined the same way.
                        if (pair.Key.Contains(string.Join(",", lastRecord.dnList, 0, lastRecord.dnList.Length - 1).Replace(' ', '@')))
                        {
                            // Sibling: close the previous record first.
                            ADOuTreeRecord closedRecord = openRecords.Pop();
                            if (closedRecord.leftIndex != -1)
                            {
                                closedRecord.rightIndex = ++nestedSetIndex;
                                OuTree.Add(closedRecord.guid, closedRecord);
                            }

                            treeRecord.leftIndex = (pair.Value.type == "1") ? ++nestedSetIndex : -1;
                            treeRecord.guid = pair.Value.guid;
                            openRecords.Push(treeRecord);

                            // A sibling shares the previous record's parent GUID rather than
                            // pointing at the previous record itself.
                            pair.Value.parentGuid = lastRecord.parentGuid;
                            OuComputerList.Add(pair.Value.guid, pair.Value);
                            lastRecord = pair.Value;
                        }
                        else
                        {
                            m_log.DebugFormat("__AD__: {0}: this obj doesn't has directly parent ,deleted. dn : {1}", MethodBase.GetCurrentMethod().Name, pair.Value.dn);
                        }
                    }
                    else if (pair.Value.dnList.Length < lastRecord.dnList.Length)
                    {
                        // Going up the tree: close records until the same level is reached.
                        int iLoops = lastRecord.dnList.Length - pair.Value.dnList.Length;
                        for (int i = 0; i < iLoops; i++)
                        {
                            ADOuTreeRecord closedRecord = openRecords.Pop();
                            if (closedRecord.leftIndex != -1)
                            {
                                closedRecord.rightIndex = ++nestedSetIndex;
                                OuTree.Add(closedRecord.guid, closedRecord);
                            }
                            lastRecord = OuComputerList[lastRecord.parentGuid];
                        }

                        // After climbing, the entry must be a sibling of the record now reached.
                        // In the trace, A is closed with right 3, B gets left 4 and R becomes B's
                        // parent.
                        if (pair.Value.dnList.Length == lastRecord.dnList.Length
                            && pair.Key.Contains(string.Join(",", lastRecord.dnList, 0, lastRecord.dnList.Length - 1).Replace(' ', '@')))
                        {
                            ADOuTreeRecord closedRecord = openRecords.Pop();
                            if (closedRecord.leftIndex != -1)
                            {
                                closedRecord.rightIndex = ++nestedSetIndex;
                                OuTree.Add(closedRecord.guid, closedRecord);
                            }

                            treeRecord.leftIndex = (pair.Value.type == "1") ? ++nestedSetIndex : -1;
                            treeRecord.guid = pair.Value.guid;
                            openRecords.Push(treeRecord);

                            pair.Value.parentGuid = lastRecord.parentGuid;
                            OuComputerList.Add(pair.Value.guid, pair.Value);
                            lastRecord = pair.Value;
                        }
                        else
                        {
                            m_log.DebugFormat("__AD__: {0}: this obj doesn't has directly parent ,deleted. dn : {1}", MethodBase.GetCurrentMethod().Name, pair.Value.dn);
                        }
                    }
                    else
                    {
                        // Entries more than one level deeper than the previous record match no
                        // branch and are dropped.
                        m_log.DebugFormat("__AD__: {0}: this obj doesn't has directly parent ,deleted. dn : {1}", MethodBase.GetCurrentMethod().Name, pair.Value.dn);
                    }
                }

                // Close the records that are still open.
                while (openRecords.Count > 0)
                {
                    ADOuTreeRecord closedRecord = openRecords.Pop();
                    // This final close keeps only records with a positive left index. In the
                    // trace, B closes with right 5 and R with right 6, giving R(1,6), A(2,3),
                    // B(4,5). A root started at counter 0 would not be added here.
                    if (closedRecord.leftIndex > 0)
                    {
                        closedRecord.rightIndex = ++nestedSetIndex;
                        OuTree.Add(closedRecord.guid, closedRecord);
                    }
                }

                // The NetBIOS map is handed back only on success, after the tree has been built.
                DomainNetBIOSNameMap = AD_instance.DomainNetBIOSNameMap;
                bResult = true;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("{0}: Sync AD Server (Root Domain Name = {1}, PATH = {2}, Username = {3}). Exception = {4}.",
                    MethodBase.GetCurrentMethod().Name,
                    adRecord.RootDomain,
                    adRecord.Server,
                    adRecord.User,
                    ex.ToString());
            }
            finally
            {
                // The directory wrapper is disposed on success and on failure alike.
                if (AD_instance != null)
                {
                    AD_instance.Dispose();
                }
            }

            return bResult;
        }

        public override List<ADSiteRecord> GetAllSitesInForest(ADDomainRecord record, ref List<string> siteList)
        {
            // Built from the domain record only, without the connection pool. Site names are
            // returned through siteList.
            ADForestAdapter adapter = new ADForestAdapter(record);
            return adapter.GetAllSitesInForest(ref siteList);
        }

        // Create GUID as dictionary key to avoid one user could be searched in multiple domains in an active directory.
        private string GenADUserLookupKey(ADUserInfo forADUserInfo)
        {
            // For example, GUID "1A2B" and account "user1" give "1A2B@user1". GetAllUserInFromGC
            // uses this key to skip users already collected in an earlier call that shared the
            // same set.
            return forADUserInfo.ObjGuid + "@" + forADUserInfo.AccountName;
        }
        
        /// <summary>
        /// Forces a Global Catalog connection, maps each user's DC domain to a NetBIOS name, and
        /// keeps only users that parse as valid. Domains listed in failDomainNames are removed from
        /// the map, so their users fail the NetBIOS lookup. The caller-owned
        /// existingADUserLookupKeys set gains every new key, so repeated calls with the same set
        /// never return a user twice. A null or empty filter, or any query failure, gives false.
        /// </summary>
        public override bool GetAllUserInFromGC(ADDomainRecord record, List<string> failDomainNames, bool enabledOnly, ref List<ADUserInfo> adUsers, string useRootDomain = null, HashSet<string> existingADUserLookupKeys = null)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            List<ADUserInfo> userList = new List<ADUserInfo>();

            Dictionary<string, string> dicDomainMap;
            bool bResult = false;

            string[] ADAttributes = { "sAMAccountName",
                                      "distinguishedName", 
                                      "manager",
                                      "directReports",
                                      "objectGUID", "mail", "proxyAddresses", "title", "department", "telephoneNumber", "homePhone", "physicalDeliveryOfficeName", "userPrincipalName", "displayName", "objectSID", "userAccountControl"
                                    };

            // The filter depends on enabledOnly. When it is null or empty, no query runs and
            // adUsers is replaced by an empty list while the method returns false.
            string strADFilter = configHandler.GetADUserFilterString(enabledOnly);
            m_log.InfoFormat("[{0}]: m_strADFilter = {1}", methodName, strADFilter);
            if (strADFilter == null || strADFilter == string.Empty)
            {
                m_log.ErrorFormat("[{0}]: Incorrect AD filter string !!!", methodName);
                // In the end, Returns false.
            }
            else
            {
                ADServerWrapper AD_instance = null;
                try
                {
                    AD_instance = new ADServerWrapper(record, ADServiceConnectType.AD_CONNECT_TYPE_FORCE_GC);

                    // Get NetBIOS name and domain name map.
                    if (!AD_instance.CollectDomainName2NetBiosName())
                    {
                        AD_instance.Dispose();
                        return bResult;
                    }

                    dicDomainMap = AD_instance.DomainNetBIOSNameMap;

                    //Delete fail NC from NetBIOS name map
                    foreach (string strDomain in failDomainNames)
                    {
                        // Removing a failed domain from the map makes each of its users fail the
                        // NetBIOS lookup in AnalyzeUserObj, so those users are marked invalid
                        // rather than stored.
                        string strNetBIOSName = null;
                        if (dicDomainMap.TryGetValue(strDomain, out strNetBIOSName))
                        {
                            dicDomainMap.Remove(strDomain);
                        }
                    }

                    // Requests only the listed attributes, fetched in pages of 1000.
                    SearchResultCollection results = AD_instance.QueryADbyFilterObj(strADFilter, ADAttributes, this.m_iAD_PageSize);
                    {
                        int userCount = 0;
                        int invalidCount = 0;
                        int validCount = 0;
                        foreach (var key in dicDomainMap)
                        {
                            m_log.DebugFormat("m_dicDomainMap dumps, key: {0}, value: {1}", key.Key, key.Value);
                        }
                        // Logs whether the map's comparer ignores case, since the DC-derived
                        // domain is looked up in this map exactly as it appears in the DN.
                        m_log.DebugFormat("m_dicDomainMap comparer: {0}, caseInsensitive: {1}", dicDomainMap.Comparer, dicDomainMap.Comparer.Equals("a", "A"));

                        foreach (SearchResult resEnt in results)
                        {
                            userCount++;
                            try
                            {
                                // A user that throws while being analyzed is logged and skipped,
                                // and the loop continues with the next result.
                                ADUserInfo user = AnalyzeUserObj(resEnt.Properties, dicDomainMap);
                                //__AD__: we need to use different GC domain as root domain, to avoid conflict
                                if (!string.IsNullOrEmpty(useRootDomain))
                                {
                                    user.RootDomain = useRootDomain;
                                }
                                else
                                {
                                    user.RootDomain = record.RootDomain;
                                }

                                // The key is recorded before the validity check, so an invalid
                                // user also blocks later copies of itself. For a skipped
                                // duplicate, userCount is lowered again so the log counts reflect
                                // only first occurrences.
                                if (existingADUserLookupKeys != null)
                                {
                                    var key = GenADUserLookupKey(user);
                                    if (existingADUserLookupKeys.Contains(key))
                                    {
                                        // skip it
                                        userCount--;
                                        continue;
                                    }
                                    else
                                    {
                                        existingADUserLookupKeys.Add(key);
                                    }
                                }

                                // Only valid users reach the output list; invalid ones are counted
                                // and logged.
                                if (user.IsValid)
                                {
                                    userList.Add(user);
                                    validCount++;
                                    m_log.DebugFormat("[{0}]: AD User (Valid,   count={1}/{2}): {3}", methodName, validCount, userCount, user.AccountName);
                                }
                                else
                                {
                                    invalidCount++;
                                    m_log.WarnFormat("[{0}]: AD User (Invalid, count={1}/{2}): {3}", methodName, invalidCount, userCount, user.AccountName);
                                }
                            }
                            catch (Exception ex)
                            {
                                m_log.ErrorFormat("[{0}]: Error while collecting AD user data \n{1}", methodName, ex.ToString());
                            }
                        }
                        // Mark the sync succeeded.
                        bResult = true;
                    }
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("[{0}]: failed !!! \n {1}", methodName, ex.ToString());
                }
                finally
                {
                    if (AD_instance != null)
                    {
                        AD_instance.Dispose();
                    }
                }
            }

            // Replaces the caller's list with only the valid users from this call, even when the
            // query failed partway.
            adUsers = userList;

            return bResult;
        }
 

        /// <summary>
        /// Queries groups on the domain's normal connection (no forced GC) with the configured
        /// group filter. It keeps those that AnalyzeADGroupObj parses and ValidateADGroup accepts.
        /// A null result collection or an exception leaves the result false, and adGroups is always
        /// replaced with whatever groups were collected.
        /// </summary>
        public override bool GetAllGroupAndMember(ADDomainRecord adRecord, ref List<ADGroupObj> adGroups)
        {
            String strADFilter = configHandler.GetADGroupFilterString();
            string methodName = MethodBase.GetCurrentMethod().Name;

            List<ADGroupObj> groups = new List<ADGroupObj>();
            bool bResult = false;

            string[] ADAttributes = { "objectGUID", "cn", "distinguishedName", "member", "objectSid" };

            m_log.InfoFormat("[{0}]: m_strADFilter = {1}", methodName, strADFilter);
            if (strADFilter == null || strADFilter == string.Empty)
            {
                m_log.ErrorFormat("[{0}]: Incorrect AD filter string !!!", methodName);
                // In the end, Returns false.
            }
            else
            {
                ADServerWrapper AD_instance = null;

                int groupCount = 0;
                int invalidCount = 0;
                int validCount = 0;
                try
                {
                    AD_instance = new ADServerWrapper(adRecord);
                    SearchResultCollection results = AD_instance.QueryADbyFilterObj(strADFilter, ADAttributes, m_iAD_PageSize);
                    // A null result set counts as failure: bResult stays false, and an empty group
                    // list is returned.
                    if (results != null)
                    {
                        foreach (SearchResult resEnt in results)
                        {
                            groupCount++;
                            var group = AnalyzeADGroupObj(resEnt.Properties);
                            if (group != null && ValidateADGroup(group))
                            {
                                validCount++;
                                groups.Add(group);
                                m_log.DebugFormat("[{0}]: AD Group (Valid,   count={1}/{2}): {3}", methodName, validCount, groupCount, group.Name);
                            }
                            else
                            {
                                invalidCount++;
                                m_log.DebugFormat("[{0}]: AD Group (Null or inValid,   count={1}/{2})", methodName, invalidCount, groupCount);
                            }
                        }
                        // Mark the sync succeeded.
                        bResult = true;
                    }
                }
                catch (Exception ex)
                {
                    m_log.ErrorFormat("[{0}]: failed !!! \n {1}", methodName, ex.ToString());
                }
                finally
                {
                    if (AD_instance != null)
                    {
                        AD_instance.Dispose();
                    }
                }
            }

            adGroups = groups;

            return bResult;
        }

        /// <summary>
        /// Builds one ADUserInfo from a search result. sAMAccountName, distinguishedName (with a
        /// resolvable NetBIOS domain) and objectGUID are required, and a missing one returns the
        /// record early, skipping every attribute after it. The other attributes are optional;
        /// record.IsValid is written only at the end, on the path where all three required ones
        /// were found.
        /// </summary>
        private ADUserInfo AnalyzeUserObj(ResultPropertyCollection rprops, Dictionary<string, string> m_dicDomainMap)
        {
            ADUserInfo record = new ADUserInfo();
            bool IsValid = true;

            if (rprops["sAMAccountName"] != null && rprops["sAMAccountName"].Count > 0)
            {
                record.AccountName = rprops["sAMAccountName"][0].ToString();
            }
            else
            {
                IsValid = false;
                m_log.Error("[ADUserSync]:No value with sAMAccountName attribute!");
                return record;
            }

            if (rprops["distinguishedName"] != null && rprops["distinguishedName"].Count > 0)
            {
                record.DN = rprops["distinguishedName"][0].ToString();
                //DomainName don't to lower
                record.Domain = GetBIOSDomainByDN(record.DN, m_dicDomainMap);
                record.OuDN = GetOuDN(record.DN);
                if (string.IsNullOrEmpty(record.Domain))
                {
                    IsValid = false;
                    m_log.Error("[ADUserSync]:Can't find NetBIOS Name!");
                    m_log.ErrorFormat("[ADUserSync]:Can't find NetBIOS Name! DN:{0}, DC:{1}", record.DN, GetDomainByDN(record.DN));
                    return record;
                }
            }
            else
            {
                IsValid = false;
                m_log.Error("[ADUserSync]:No value with distinguishedName attribute!");
                return record;
            }

            if (rprops["objectGUID"] != null && rprops["objectGUID"].Count > 0)
            {
                // The binary objectGUID is turned into a Guid and stored as an upper-case string,
                // which is the form used in the lookup key and in every table row.
                Guid ObjGUID = new Guid((byte[])(rprops["objectGUID"][0]));
                record.ObjGuid = ObjGUID.ToString().ToUpper();
            }
            else
            {
                IsValid = false;
                m_log.Error("[ADUserSync]:No value with objectGUID attribute!");
                return record;
            }

            if (rprops["manager"] != null && rprops["manager"].Count > 0)
                record.ManagerDN = rprops["manager"][0].ToString();

            if (rprops["displayName"] != null && rprops["displayName"].Count > 0)
            {
                record.DisplayName = rprops["displayName"][0].ToString();
            }
            else
            {
                m_log.Warn("[ADUserSync]:No value with displayName attribute!");
            }

            // Addresses in proxyAddresses take priority, and "mail" is read only when none exist,
            // stored as _SMTP. The userPrincipalName, when present, is always added as an extra
            // _UPN entry.
            if (rprops["proxyAddresses"] != null && rprops["proxyAddresses"].Count > 0)
            {
                if (record.ObjGuid != String.Empty)
                {
                    InsertProxyMail(record.ObjGuid, rprops["proxyAddresses"], ref record);
                }
                else
                {
                    m_log.Error("[ADUserSync]:No objectGUID, so we can't execute InsertProxyMail(...)");
                }
            }
            else if (rprops["mail"] != null && rprops["mail"].Count > 0)      // If there are no proxy address, try read "mail" field.
            {
                record.ProxyMail.Add(new ADProxyMail()
                {
                    GUID = record.ObjGuid,
                    Type = CALLEDOR_AD_PROXY_ADDRESS_TYPE._SMTP,
                    Mail = rprops["mail"][0].ToString(),
                });
            }

            if (rprops["userPrincipalName"] != null && rprops["userPrincipalName"].Count > 0)
            {
                record.ProxyMail.Add(new ADProxyMail()
                {
                    GUID = record.ObjGuid,
                    Type = CALLEDOR_AD_PROXY_ADDRESS_TYPE._UPN,
                    Mail = rprops["userPrincipalName"][0].ToString(),
                });
            }

            if (rprops["objectSID"] != null && rprops["objectSID"].Count > 0)
            {
                // The binary objectSID is converted to its string form, and SID stays unset when
                // the attribute is missing.
                SecurityIdentifier sid = new SecurityIdentifier(rprops["objectSID"][0] as byte[], 0);
                record.SID = sid.ToString();
            }

            if (rprops["userAccountControl"] != null && rprops["userAccountControl"].Count > 0)
            {
                // A null value gives 0; otherwise the value is cast directly to int.
                record.AccountControl = (rprops["userAccountControl"][0] == null) ? 0 : (int)rprops["userAccountControl"][0];
            }
            else
            {
                m_log.Warn("[ADUserSync]:No value with userAccountControl attribute!");
            }

            // Type is chosen only by whether directReports has a value: "1" when it does, "2"
            // otherwise.
            if (rprops["directReports"] != null && rprops["directReports"].Count > 0)
            {
                record.Type = Convert.ToString(1);      //Group
            }
            else
            {
                record.Type = Convert.ToString(2);      //User
            }

            //Extra
            record.ExtraInfo = new ADExtraInfo();
            record.ExtraInfo.GUID = record.ObjGuid;

            // Missing attributes become empty strings, which UpdateADUser stores as DBNull.
            record.ExtraInfo.UEI_Title = RetrievePropertyValue(rprops["title"]);
            record.ExtraInfo.UEI_Dept = RetrievePropertyValue(rprops["department"]);
            record.ExtraInfo.UEI_Office = RetrievePropertyValue(rprops["physicalDeliveryOfficeName"]);
            record.ExtraInfo.UEI_OfficePhoneNO = RetrievePropertyValue(rprops["telephoneNumber"]);
            record.ExtraInfo.UEI_HomePhoneNO = RetrievePropertyValue(rprops["homePhone"]);

            record.IsValid = IsValid;
            return record;
        }

        /// <summary>
        /// For example, "CN=u,OU=Sales,DC=corp,DC=local" gives "corp.local", whose mapped NetBIOS
        /// name is returned. A missing key or an empty mapped value returns an empty string, which
        /// AnalyzeUserObj treats as a failure.
        /// </summary>
        private string GetBIOSDomainByDN(string strDN, Dictionary<string, string> m_dicDomainMap)
        {
            string dcDomainName = GetDomainByDN(strDN);
            if (m_dicDomainMap.ContainsKey(dcDomainName) && m_dicDomainMap[dcDomainName] != string.Empty)
            {
                return m_dicDomainMap[dcDomainName];
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the text from the first "DC=" onward and turns the DC components into a dotted
        /// name, so "CN=x,DC=corp,DC=local" becomes "corp.local". A DN with no "DC=" makes
        /// Substring throw, and the caller's catch handles it.
        /// </summary>
        private string GetDomainByDN(string strDN)
        {
            int iDCIndex = strDN.IndexOf("DC=");
            string strTmp = strDN.Substring(iDCIndex, strDN.Length - iDCIndex);
            strTmp = strTmp.Replace(",DC=", ".");
            strTmp = strTmp.Replace("DC=", String.Empty);
            return strTmp;
        }

        /// <summary>
        /// Adds one ADProxyMail per well-formed "prefix:address" value, all tagged with the given
        /// GUID. Malformed values are logged and skipped, and the method returns true regardless.
        /// </summary>
        private bool InsertProxyMail(string strGUID, ResultPropertyValueCollection mails, ref ADUserInfo adUserInfo)
        {
            // Each value is cast to string by the foreach, so a non-string value throws and ends
            // the current user's analysis.
            foreach (string strMailString in mails)
            {
                CALLEDOR_AD_PROXY_ADDRESS_TYPE addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._UNKNOWN;
                string strMail = string.Empty;
                if (AnalyzeMailString(strMailString, ref strMail, ref addrType))
                {
                    adUserInfo.ProxyMail.Add(new ADProxyMail()
                    {
                        GUID = strGUID,
                        Type = addrType,
                        Mail = strMail
                    });
                }
                else
                {
                    m_log.WarnFormat("[ADUserSync]: Wrong e-mail format: {0}", strMailString);
                    continue;
                }
            }
            return true;
        }

        /// <summary>
        /// Splits at the first colon: "sip:abc" gives header "sip" and address "abc". A value with
        /// no colon, or a colon first or last, is rejected. Header matching is case-sensitive, so
        /// "SMTP" and "smtp" map to different types. An unrecognized header still succeeds, typed
        /// _UNKNOWN.
        /// </summary>
        private bool AnalyzeMailString(string strMailString, ref string strMail, ref CALLEDOR_AD_PROXY_ADDRESS_TYPE addrType)
        {
            int iColone = strMailString.IndexOf(":");
            if (iColone == -1 || //not exsit
                iColone == 0 ||  //the first character
                iColone == strMailString.Length - 1)  //the last character
            {
                return false;
            }

            string strHeader = strMailString.Substring(0, iColone);
            strMail = strMailString.Substring(iColone + 1, strMailString.Length - iColone - 1);

            if (strHeader == "SMTP")
            {
                addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._SMTP;
            }
            else if (strHeader == "smtp")
            {
                addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._smtp;
            }
            else if (strHeader == "sip")
            {
                addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._sip;
            }
            else if (strHeader == "MS")
            {
                addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._MS;
            }
            else if (strHeader == "CCMAIL")
            {
                addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._CCMAIL;
            }
            else if (strHeader == "NOTES")
            {
                addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._NOTES;
            }
            else if (strHeader == "GWISE")
            {
                addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._GWISE;
            }
            else if (strHeader == "X400")
            {
                addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._X400;
            }
            else
            {
                addrType = CALLEDOR_AD_PROXY_ADDRESS_TYPE._UNKNOWN;
            }
            return true;
        }

        /// <summary>
        /// Returns the first value as a string, or an empty string when the collection is null or
        /// empty.
        /// </summary>
        private string RetrievePropertyValue(ResultPropertyValueCollection rpvc)
        {
            if (rpvc != null && rpvc.Count > 0)
            {
                return rpvc[0].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Drops everything up to and including the earliest separator found by FindOuIndex:
        /// "CN=u,OU=Sales,DC=corp" gives "OU=Sales,DC=corp". When none is found, index -1 makes
        /// Substring(0) return the whole DN.
        /// </summary>
        private string GetOuDN(string userDN)
        {
            int ouIndex = FindOuIndex(userDN);
            string strOuDN = userDN.Substring(ouIndex + 1);
            return strOuDN;
        }

        /// <summary>
        /// Find the OU index.
        /// </summary>
        /// <returns>-1: not found, because this is BUILTIN.</returns>
        private int FindOuIndex(string userDN)
        {
            // Three candidate separators are searched, and the earliest one present marks where
            // the object's own name ends.
            int iOuIndex = userDN.IndexOf(",CN=");
            int iOuIndex2 = userDN.IndexOf(",OU=");
            int iOuIndex3 = userDN.IndexOf(",DC=");

            List<int> sortIndex = new List<int>();
            if (iOuIndex != -1)
            {
                sortIndex.Add(iOuIndex);
            }
            if (iOuIndex2 != -1)
            {
                sortIndex.Add(iOuIndex2);
            }
            if (iOuIndex3 != -1)
            {
                sortIndex.Add(iOuIndex3);
            }
            if (sortIndex.Count > 0)
            {
                sortIndex.Sort();
                return sortIndex[0];
            }
            //Default OU
            return (-1);
        }

        /// <summary>
        /// Parses one group. A missing objectGUID, cn or distinguishedName returns null, which
        /// GetAllGroupAndMember counts as invalid. Members is assigned only when the member
        /// attribute has values. A missing objectSid is logged, but the group is still returned.
        /// Domain here is the dotted DC form, not the NetBIOS name used for users.
        /// </summary>
        private ADGroupObj AnalyzeADGroupObj(ResultPropertyCollection rprops)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            ADGroupObj ADGroup = new ADGroupObj();

            if (rprops["objectGUID"] != null && rprops["objectGUID"].Count > 0)
            {
                Guid ObjGUID = new Guid((byte[])(rprops["objectGUID"][0]));
                ADGroup.GUID = ObjGUID.ToString().ToUpper();
            }
            else
            {
                m_log.ErrorFormat("[{0}]:No value with objectGUID attribute!", methodName);
                return null;
            }

            if (rprops["cn"] != null && rprops["cn"].Count > 0)
            {
                ADGroup.Name = rprops["cn"][0].ToString();
            }
            else
            {
                m_log.ErrorFormat("[{0}]:No value with cn attribute!", methodName);
                return null;
            }

            if (rprops["distinguishedName"] != null && rprops["distinguishedName"].Count > 0)
            {
                ADGroup.DN = rprops["distinguishedName"][0].ToString();
                //DomainName don't to lower
                ADGroup.Domain = GetDomainByDN(ADGroup.DN);
            }
            else
            {
                m_log.ErrorFormat("[{0}]:No value with distinguishedName attribute!", methodName);
                return null;
            }

            //Only in AD Group 
            if (rprops["member"] != null && rprops["member"].Count > 0)
            {
                ADGroup.Members = new List<string>();
                // Each member's DN is copied as text; UpdateADGroup later joins them with ";".
                foreach (var member in rprops["member"])
                {
                    ADGroup.Members.Add(member.ToString());
                }
            }
            else
            {
                m_log.DebugFormat("[{0}]:No value with member attribute!", methodName);
            }

            if (rprops["objectSid"] != null && rprops["objectSid"].Count > 0)
            {
                SecurityIdentifier sid = new SecurityIdentifier(rprops["objectSid"][0] as byte[], 0);
                ADGroup.SID = sid.ToString();
            }
            else
            {
                m_log.ErrorFormat("[{0}]:No value with objectSid attribute!", methodName);
            }

            return ADGroup;
        }

        /// <summary>
        /// Rejects a group whose GUID is longer than 36 characters, whose name is longer than 256,
        /// or whose DN is longer than 1024. A GUID produced by Guid.ToString() is exactly 36
        /// characters, so parsed GUIDs pass the first check.
        /// </summary>
        private bool ValidateADGroup(ADGroupObj adGroup)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (adGroup.GUID.Length > 36)
            {
                m_log.ErrorFormat("[{0}]: GUID > 36, GUID: {1}", methodName, adGroup.GUID);
                return false;
            }

            if (adGroup.Name.Length > 256)
            {
                m_log.ErrorFormat("[{0}]: Name > 256, Name: {1}", methodName, adGroup.Name);
                return false;
            }

            if (adGroup.DN.Length > 1024)
            {
                m_log.ErrorFormat("[{0}]: DN > 1024, DN: {1}", methodName, adGroup.DN);
                return false;
            }

            return true;
        }

        #endregion

    }
}
