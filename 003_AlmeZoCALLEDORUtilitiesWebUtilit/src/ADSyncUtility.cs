/*
 * Runs a multi-step Active Directory sync that reads from one data source and writes to one data
 * target, with the constructor's mode picking whether each side is a server wrapper or a
 * folder-backed file store. SyncADDataBySettings first expands the caller's settings into one
 * setting per unique domain server, then runs the domain-to-NetBIOS, OU and machine, site, user
 * and group steps in key order, stopping at the first step that fails. The NetBIOS step fills a
 * per-instance cache that the OU and user steps read, so it has to run before them. Each started
 * step writes opening and closing journal entries to the target, and the final settings are
 * written back to the target even after a failure. Two static helpers work directly on the
 * settings table through a connection pool.
 */
using System;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.DirectoryServices.ActiveDirectory;
using AlmeZo.CALLEDOR.Utilities.DB;
using System.Data.SqlClient;

using log4net;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public class ADSyncUtility
    {
        /// <summary>
        /// Pairs a journal status and remark with the step function that SyncADDataBySettings runs;
        /// the status is journaled as given when the step starts and negated if the step fails.
        /// </summary>
        private class ADSyncProcess
        {
            public SyncJournalStatus JournalStatus { get; set; }
            public string Remark { get; set; }
            public Func<IEnumerable<ADSetting>, bool> SyncFunc { get; set; }
            public ADSyncProcess(SyncJournalStatus journalStatus, string remark, Func<IEnumerable<ADSetting>, bool> syncFunc)
            {
                this.JournalStatus = journalStatus;
                this.Remark = remark;
                this.SyncFunc = syncFunc;
            }
        }

        #region Variables
        private static readonly ILog m_log = LogManager.GetLogger(typeof(ADSyncUtility));
        /// <summary>
        /// Source and target are static, so each constructor call replaces the pair used by every
        /// instance of this class.
        /// </summary>
        private static ISyncActiveDirectoryData m_ADDataSource;
        private static ISyncActiveDirectoryData m_ADDataTarget;
        private AdSyncMode ADsyncMode { get; set; }
        private const int MAX_ELEMENTS_FOR_SYNC = 5000;
        private const int MAX_ELEMENTS_FOR_SYNC_ADGROUP = 5000;
        /// <summary>
        /// Cache filled by CollectDomainName: the key is a setting's RootDomain and the value is
        /// the dictionary the source returned for it, later looked up by server name in the OU step
        /// and passed whole to the user step. Only the first result per RootDomain is kept.
        /// </summary>
        private SmallObjectHeapDictionary<string, SmallObjectHeapDictionary<string,string>> DomainAndBiosNameDicBySetting { get; set; }
        private ADServiceConnectType ConnectType { get; set; }
        #endregion

        #region Constructors/Destructor
        /// <summary>Base constructor for CALLEDOR tool, syncs AD data to folder. Does not require any other objects.</summary>
        /// <param name="syncFolder">strFullPath to be used for syncing AD Data</param>
        public ADSyncUtility(String syncFolder, ADServiceConnectType connectType = ADServiceConnectType.AD_CONNECT_TYPE_LDAP) : this(null, "Tool", connectType, syncFolder) { }
        /// <summary>Base constructor for CALLEDOR Agent, syncs AD data to database.</summary>
        /// <param name="m_connPool">DB ConnectionPool to sync data to</param>
        public ADSyncUtility(IConnectionPool m_connPool, String syncFolder) : this(m_connPool, "Agent", ADServiceConnectType.None, syncFolder) { }
        #endregion

        /// <summary>
        /// {0} receives the step's method name; the step methods log these around their work.
        /// </summary>
        private string strSyncStartFormat = ">>>> AD Sync {0} from AD";
        private string strSyncEndFormat = "<<<<  AD Sync {0} from AD";
        
        /// <summary>
        /// Forwarded unchanged to the source's user sync call.
        /// </summary>
        public bool EnabledUserOnly = false;
        /// <summary>
        /// The mode string is parsed into AdSyncMode: Agent reads from the sync folder and writes
        /// through the connection pool, Direct reads from the server and writes through the pool,
        /// and Tool reads from the server and writes to the folder. If parsing fails, syncMode
        /// keeps the enum's default value, and any value outside these three leaves the static
        /// source and target as they were.
        /// </summary>
        public ADSyncUtility(IConnectionPool m_connPool, string strSyncMode, ADServiceConnectType connectType, string syncFolder = null)
        {
            AdSyncMode syncMode;
            System.Enum.TryParse(strSyncMode, out syncMode);
            ConnectType = connectType;

            switch (syncMode)
            {
                case AdSyncMode.Agent:
                    m_ADDataSource = new SyncADFromFile(syncFolder);

                    m_ADDataTarget = SyncADFromServer.GetADSyncDirectWrapperInstance(connectType, m_connPool);

                    break;
                case AdSyncMode.Direct:
                    m_ADDataSource = SyncADFromServer.GetADSyncDirectWrapperInstance(connectType, null);

                    m_ADDataTarget = SyncADFromServer.GetADSyncDirectWrapperInstance(connectType, m_connPool);

                    break;
                case AdSyncMode.Tool:
                    m_ADDataSource = SyncADFromServer.GetADSyncDirectWrapperInstance(connectType, null);

                    m_ADDataTarget = new SyncADFromFile(syncFolder);
                    break;
                default:
                    break;
            }
            DomainAndBiosNameDicBySetting = new SmallObjectHeapDictionary<string, SmallObjectHeapDictionary<string, string>>();

            this.ADsyncMode = syncMode;
        }

        private Dictionary<string, string> allNeedToSyncDomain = new Dictionary<string, string>();

        #region Functions
        /// <summary>
        /// Builds the list of servers the steps work on. lstServer spans all settings, so a server
        /// reported for an earlier setting is dropped for later ones; each setting's unique records
        /// and its failed domain names are written to the target, and the first failed write
        /// throws. Each setting's RootDomain becomes the comma-joined distinct root domains of its
        /// unique records, e.g. records a.com, a.com, b.com give "a.com,b.com", and an empty string
        /// when all its servers were already seen.
        /// </summary>
        private SmallObjectHeapList<ADSetting> GetAllDomainAndRootdimainForSyncFromDc(SmallObjectHeapList<ADSetting> adSettings)
        {
            List<String> lstServer = new List<String>();
            IEnumerable<ADDomainRecord> allDomain = new SmallObjectHeapList<ADDomainRecord>();
            IEnumerable<String> failDomain = new SmallObjectHeapList<String>();
            foreach (ADSetting setting in adSettings)
            {
                Tuple<SmallObjectHeapList<ADDomainRecord>, SmallObjectHeapList<String>> result = m_ADDataSource.CheckDomainByAdSetting(setting);
                List<ADDomainRecord> domainRecordUniqueServer = new List<ADDomainRecord>();
                foreach (ADDomainRecord record in result.Item1)
                {
                    if (!lstServer.Contains(record.Server))
                    {
                        lstServer.Add(record.Server);
                        domainRecordUniqueServer.Add(record);
                    }
                }

                // The || short-circuits, so the failed-domain list is not written when the record
                // update fails.
                if (!m_ADDataTarget.UpdateADDomainRecord(setting, domainRecordUniqueServer.ToSmallObjectHeapList()) ||
                    !m_ADDataTarget.UpdateFailDomain(result.Item2,setting))
                {
                    string strErrMsg = "[CheckDomainByAdSetting]: UpdateADDomainRecord failed.";
                    m_log.ErrorFormat(strErrMsg);
                    throw new Exception(strErrMsg);
                }
                // The query is lazy and rebuilt on each pass; it is only enumerated by the final
                // Select.
                allDomain = allDomain.Concat(domainRecordUniqueServer).GroupBy(d => d.Server).Select(g => g.First());
                failDomain = failDomain.Concat(result.Item2).Distinct();
                setting.RootDomain = String.Join(",",domainRecordUniqueServer.Select(d => d.RootDomain).Distinct());
            }
            // Failed names are merged into any list the source already holds rather than replacing
            // it.
            if (m_ADDataSource.FailDomainNames == null)
            {
                m_ADDataSource.FailDomainNames = failDomain;
            }
            else
            {
                m_ADDataSource.FailDomainNames = m_ADDataSource.FailDomainNames.Concat(failDomain).Distinct();
            }
            // One new setting per unique server carries that record's credentials, turns global
            // catalog off and copies SSL from the first input setting; with no records First is
            // never evaluated, so empty input gives an empty list.
            return allDomain.Select(d => 
            {
                return new ADSetting()
                {
                    Password = d.Password,
                    User = d.User,
                    Server = d.Server,
                    RootDomain = d.RootDomain,
                    IsEnableGC = false,
                    IsEnableSSL = adSettings.First().IsEnableSSL
                };
            }).ToSmallObjectHeapList();
        }

        /// <summary>Run SyncAll function on adServiceSetting and updates DB.</summary>
        /// <returns></returns>
        public bool SyncADDataBySettings(ref SmallObjectHeapList<ADSetting> adSettings)
        {
            // Stays false until a step succeeds; it drives the loop condition, the
            // CheckSyncedResult call and the return value.
            bool runResult = false;
            SmallObjectHeapList<ADSetting> allServer = null;
           

            try
            {
                // Steps receive these derived per-server settings, not the caller's list; the
                // caller's list changes only through CheckSyncedResult or the failure marking
                // below.
                allServer = GetAllDomainAndRootdimainForSyncFromDc(adSettings);
                // A SortedList keyed by the SyncStep values runs the steps in ascending key order,
                // whatever the order of this initializer.
                SortedList<int, ADSyncProcess> Functions = new SortedList<int, ADSyncProcess>(){
                    {(int)SyncStep.CollectDomainName2NetBiosName, new ADSyncProcess(SyncJournalStatus.syncNetBIOSName, "CollectDomainName2NetBiosName", this.CollectDomainName)}
                    ,{(int)SyncStep.SyncADOuAndMachineBySettings, new ADSyncProcess(SyncJournalStatus.syncOU, "SyncADOuAndMachineBySettings", this.SyncADOuAndMachineBySettings)}
                    ,{(int)SyncStep.SyncADSiteBySettings, new ADSyncProcess(SyncJournalStatus.syncSite, "SyncADSiteBySettings", this.SyncADSiteBySettings)}
                    ,{(int)SyncStep.SyncADUserBySettings, new ADSyncProcess(SyncJournalStatus.syncUser, "SyncADUserBySettings", this.SyncADUserBySettings)}
                    ,{(int)SyncStep.SyncADGroupAndMemberBySettings, new ADSyncProcess(SyncJournalStatus.syncGroup, "SyncADGroupAndMemberBySettings", this.SyncADGroupAndMemberBySettings)}
                };

                // Because runResult starts false, the first pass runs only when i equals the
                // CollectDomainName2NetBiosName value; each later pass needs the previous step to
                // have returned true, so a failing step stops the chain.
                for (int i = 0; i < Functions.Count && (i == (int)SyncStep.CollectDomainName2NetBiosName || runResult); i++)
                {
                    var p = Functions.ElementAt(i).Value;
                    m_ADDataTarget.UpdateToJournal((int)p.JournalStatus, String.Format(">> {0}", p.Remark));
                    try
                    {
                        runResult = p.SyncFunc(allServer);
                    }
                    catch (Exception e)
                    {
                        runResult = false;
                        m_log.ErrorFormat("[ADSyncUtility]: AD sync Failed.\n{0}", e.ToString());
                        break;
                    }
                    finally
                    {
                        // Runs on success, failure and the break above, so each started step gets
                        // a closing entry: for a status value of 3 the start entry is 3, and the
                        // end entry is 3 on success and -3 on failure.
                        m_ADDataTarget.UpdateToJournal((runResult ? 1 : -1) * (int)p.JournalStatus, String.Format("<< {0}", p.Remark));
                    }
                }

                // The source adjusts the caller's settings from the overall result and the derived
                // server list; the returned list reaches the caller through the ref parameter.
                adSettings = m_ADDataSource.CheckSyncedResult(runResult, adSettings, allServer);
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("[ADSyncUtility]: SyncADDataBySettings Failed.\n{0}", e.ToString());
                runResult = false;
                // Any exception outside a step, including a failed write during server expansion,
                // marks every caller setting as failed.
                foreach(ADSetting setting in adSettings)
                {
                    setting.FailType = SyncFailType.Fail;
                }
                m_ADDataTarget.UpdateToJournal(-1, "[ADSyncUtility]: SyncADDataBySettings Failed.");
            }

            // Server settings are written back in every case, so failure states set above reach
            // the target; a false return or an exception here makes the whole result false.
            try
            {
                if (!m_ADDataTarget.UpdateServerSetting(adSettings, ADsyncMode))
                {
                    runResult = false;
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("[ADSyncUtility]: Update infomation Failed.\n{0}", e.ToString());
                runResult = false;
            }

            return runResult;
        }

        /// <summary>
        /// Logs start and end clock times in 12-hour form and the elapsed hours, minutes and
        /// seconds without padding, e.g. 1 h 5 min 3 s prints 1:5:3, then the total, invalid and
        /// valid counts.
        /// </summary>
        protected void PrintOutStatisticsInfo(DateTime dStart, int iTotalCount, int iInvalidCount,
                                              int iValidCount, string method = "BaseADSync")
        {
            m_log.InfoFormat("[{0}]: AD Sync Statistics:\n", method);
            DateTime dEnd = DateTime.Now;
            TimeSpan tsSpan = dEnd.Subtract(dStart);
            string strTimeSpan = String.Format("Start: ({0}), End: ({1}), Span: ({2}:{3}:{4})\n",
                                               dStart.ToString("hh:mm:ss"), dEnd.ToString("hh:mm:ss"),
                                               tsSpan.Hours, tsSpan.Minutes, tsSpan.Seconds);
            m_log.InfoFormat("[{0}]: {1}", method, strTimeSpan);

            strTimeSpan = String.Format("Total count from AD: {0}, (Invalid/Valid) = ({1}/{2})",
                                        iTotalCount, iInvalidCount, iValidCount);
            m_log.InfoFormat("[{0}]: {1}", method, strTimeSpan);
        }

        /// <summary>
        /// AutoAddADSettingByJoinedDomain
        /// </summary>
        /// <param name="dbConnPool"></param>
        /// <returns></returns>
        public static bool AutoAddADSettingByJoinedDomain(IConnectionPool dbConnPool)
        {
            m_log.DebugFormat("AutoAddADSettingByJoinedDomain: AutoAddADSettingByJoinedDomain() >>>");

            try
            {
                // Returns true only when a row was inserted for the joined domain; false when a
                // matching row exists or on any error, including a machine outside a domain, where
                // GetComputerDomain throws.
                bool blnAdServerNotExist = true;

                string AdServerName = Domain.GetComputerDomain().Name;
                m_log.DebugFormat("[ADSyncUtility]: Get Domain Success.Domain Name : {0}", AdServerName);

                using (IAutoConn autoConn = dbConnPool.GetConnection())
                using (SqlCommand SqlCmd = autoConn.SqlConn.CreateCommand())
                {
                    // UNION pairs the table's first row with any type-1 row whose ServerURL is
                    // this domain, so the reader still has a row to copy the interval from when no
                    // match exists.
                    SqlCmd.CommandText = "SELECT TOP(1)* FROM tb_ADServiceSetting " +
                                            @"UNION 
                                            SELECT * FROM tb_ADServiceSetting WHERE ServerURL =@adServer AND ServerType='1';";

                    SqlCmd.Parameters.Add(new SqlParameter("@adServer", AdServerName));

                    // 24 is kept only when the table is empty; otherwise the interval of the last
                    // row read is used for the insert.
                    int iInterval = 24;

                    using (SqlDataReader SqlReader = SqlCmd.ExecuteReader())
                    {
                        while (SqlReader.Read())
                        {
                            // Read before the match check, so a matching row also sets the
                            // interval, though no insert follows.
                            iInterval = Convert.ToInt32(SqlReader["IntervalInHours"]);
                            if (SqlReader["ServerURL"].ToString() == AdServerName)
                            {
                                blnAdServerNotExist = false;
                                break;
                            }
                        }
                    }

                    // The reader's using block has already closed it, which the same command needs
                    // before it can run the insert.
                    if (blnAdServerNotExist)
                    {
                        SqlCmd.CommandText = @"INSERT INTO [tb_ADServiceSetting] ([ServerName], [ServerURL], [Port], [IsHTTPS], [ServerType], [IntervalInHours], [IsEnable]) VALUES ( @adServerName, @adServerURL, '0', '1', '1', @interval, '1');";
                        // Clearing drops @adServer so only the insert's three parameters are sent.
                        SqlCmd.Parameters.Clear();
                        SqlCmd.Parameters.Add(new SqlParameter("@adServerName", AdServerName));
                        SqlCmd.Parameters.Add(new SqlParameter("@adServerURL", AdServerName));
                        SqlCmd.Parameters.Add(new SqlParameter("@interval", iInterval));
                        SqlCmd.ExecuteNonQuery();
                    }
                    m_log.Debug("[ADSyncUtility]: End to update AD server setting to database.");
                }
                m_log.DebugFormat("AutoAddADSettingByJoinedDomain: AutoAddADSettingByJoinedDomain() <<<");
                return blnAdServerNotExist;
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("[ADSyncUtility]: Auto add Setting Failed.\n{0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Asks the source for each server's domain-to-NetBIOS dictionary and writes it to the
        /// target; a setting is valid only when the dictionary is non-empty and the write succeeds,
        /// otherwise its Status becomes Fail. Returns true only when every setting was valid, which
        /// also holds for an empty list.
        /// </summary>
        private bool CollectDomainName(IEnumerable<ADSetting> adSettings)
        {
            DateTime dStart = DateTime.Now;
            int iValidRecordCount = 0;
            int iInvalidRecordCount = 0;
            int iTotalRecordCount = adSettings.Count();

            m_log.InfoFormat(strSyncStartFormat, MethodBase.GetCurrentMethod().Name);
            foreach (ADSetting adSetting in adSettings)
            {
                SmallObjectHeapDictionary<string, string> result = m_ADDataSource.CollectDomainName2NetBiosName(adSetting);
                if (result.Count > 0
                    && m_ADDataTarget.UpdateADBiosName(adSetting, result))
                {
                    iValidRecordCount++;
                    // First result per RootDomain wins; later servers of the same root domain
                    // still write to the target but leave the cache unchanged.
                    if (!DomainAndBiosNameDicBySetting.Keys.Contains(adSetting.RootDomain))
                    {
                        DomainAndBiosNameDicBySetting.Add(adSetting.RootDomain, result);
                    }
                }
                else
                {
                    adSetting.Status = SyncStatus.Fail;
                    iInvalidRecordCount++;
                }
            }

            PrintOutStatisticsInfo(dStart, iTotalRecordCount, iInvalidRecordCount,
                                                   iValidRecordCount, MethodBase.GetCurrentMethod().Name);
            m_log.InfoFormat(strSyncEndFormat, MethodBase.GetCurrentMethod().Name);
            
            return (iValidRecordCount == iTotalRecordCount);
        }

        /// <summary>
        /// Reads OUs and machines per server and writes both sets to the target. A setting fails
        /// when its RootDomain is not cached, its server is not a key in the cached dictionary, the
        /// read fails or either write fails; the read runs even when the name lookup failed.
        /// </summary>
        private bool SyncADOuAndMachineBySettings(IEnumerable<ADSetting> adSettings)
        {
            DateTime dStart = DateTime.Now;

            int iValidRecordCount = 0;
            // Load counter handed to the source, replaced by the value it returns and advanced
            // after each successful read.
            int iLoadCount = 1;
            int iInValidRecordCount = 0;
            int iTotalRecordCount = adSettings.Count();

            m_log.InfoFormat(strSyncStartFormat, MethodBase.GetCurrentMethod().Name);
            SmallObjectHeapDictionary<string, string> biosNameDic = default(SmallObjectHeapDictionary<string,string>);
            String currentDomain = default(String);
            foreach (ADSetting adSetting in adSettings)
            {
                // The first lookup only guards the indexer that follows; currentDomain receives
                // the server's entry from the cached dictionary.
                bool hasNetBiosName = DomainAndBiosNameDicBySetting.TryGetValue(adSetting.RootDomain, out biosNameDic) && DomainAndBiosNameDicBySetting[adSetting.RootDomain].TryGetValue(adSetting.Server, out currentDomain);
                Tuple<bool, SmallObjectHeapDictionary<string, ADOuComputerRecord>, SmallObjectHeapDictionary<string, ADOuTreeRecord>, int> result = m_ADDataSource.GetOUAndMachine(adSetting, iLoadCount);

                bool bIsGetOUAndMachineSetSuccessful = result.Item1;
                SmallObjectHeapDictionary<string, ADOuComputerRecord> dOUComputerRecordSet = result.Item2;
                SmallObjectHeapDictionary<string, ADOuTreeRecord> dOUTreeRecordSet = result.Item3;
                iLoadCount = result.Item4;

                if (hasNetBiosName && bIsGetOUAndMachineSetSuccessful)
                {
                    iLoadCount++;
                    // Both writes run even when the first fails, since each is its own statement.
                    bool bIsUpdateOUMachineSetSuccessful = m_ADDataTarget.UpdateADOuComputer(adSetting, dOUComputerRecordSet);
                    bool bIsUpdateADOuTreeSetSuccessful = m_ADDataTarget.UpdateADOuTree(adSetting, dOUTreeRecordSet);
                    if (bIsUpdateOUMachineSetSuccessful && bIsUpdateADOuTreeSetSuccessful)
                    {
                        iValidRecordCount++;
                    }
                    else
                    {
                        iInValidRecordCount++;
                        adSetting.Status = SyncStatus.Fail;
                    }
                }
                else
                {
                    iInValidRecordCount++;
                    adSetting.Status = SyncStatus.Fail;
                }
            }

            PrintOutStatisticsInfo(dStart, iTotalRecordCount, iInValidRecordCount,
                                   iValidRecordCount, MethodBase.GetCurrentMethod().Name);
            m_log.InfoFormat(strSyncEndFormat, MethodBase.GetCurrentMethod().Name);

            return (iValidRecordCount == iTotalRecordCount);
        }

        /// <summary>
        /// The source enumerates sites and calls the target's UpdateADSite and
        /// PrintOutStatisticsInfo as callbacks; counts and statistics come from inside that call,
        /// and its result becomes the step result.
        /// </summary>
        private bool SyncADSiteBySettings(IEnumerable<ADSetting> adSettings)
        {
            m_log.InfoFormat(strSyncStartFormat, MethodBase.GetCurrentMethod().Name);

            return m_ADDataSource.GetAndUpdateAllSitesInForest(adSettings, m_ADDataTarget.UpdateADSite, PrintOutStatisticsInfo);
        }

        /// <summary>
        /// Forwards EnabledUserOnly and the NetBIOS cache from the earlier step, along with the
        /// target's UpdateADUser and the statistics printer.
        /// </summary>
        private bool SyncADUserBySettings(IEnumerable<ADSetting> adSettings)
        {
            string method = MethodBase.GetCurrentMethod().Name;

            m_log.InfoFormat(strSyncStartFormat, method);
            return m_ADDataSource.GetAndUpdateAllUserFromGC(adSettings,EnabledUserOnly, DomainAndBiosNameDicBySetting, m_ADDataTarget.UpdateADUser, PrintOutStatisticsInfo);
        }

        /// <summary>
        /// Reads and writes each server's groups and members on its own; exceptions are caught per
        /// setting so later servers still run. Success sets Status to Partial and failure to Fail.
        /// </summary>
        private bool SyncADGroupAndMemberBySettings(IEnumerable<ADSetting> adSettings)
        {
            DateTime dStart = DateTime.Now;
            string method = MethodBase.GetCurrentMethod().Name;

            
            int activeADServerCount = adSettings.Count();
            int succeeded_count = 0;
            
            m_log.InfoFormat(strSyncStartFormat, method);
            m_log.InfoFormat("[{0}]: Active AD server count: {1}", method, activeADServerCount);
            foreach (ADSetting adSetting in adSettings)
            {
                try
                {
                    bool isSucceeded = true;

                    IEnumerable<ADGroupObj> memberGroupCollection = m_ADDataSource.GetAllGroupAndMember(adSetting);
                    if (!m_ADDataTarget.UpdateADGroup(adSetting, memberGroupCollection))
                    {
                        isSucceeded = false;
                    }

                    adSetting.Status = isSucceeded ? SyncStatus.Partial : SyncStatus.Fail;

                    if (isSucceeded)
                    {
                        succeeded_count++;
                    }
                }
                catch (Exception e)
                {
                    adSetting.Status = SyncStatus.Fail;
                    m_log.ErrorFormat("[{0}]: failed !!! \n Error: {1}", method, e.Message);
                    m_log.ErrorFormat("[{0}]: Stack Trace: {1}", method, e.StackTrace);
                    m_log.ErrorFormat("[{0}]: In {1} sync faild", method, adSetting.Server);
                }
                
            }
            // Failures include both failed writes and exceptions, e.g. 5 servers with 3 successes
            // give 2; the step succeeds only when this is zero, and an empty list gives true.
            int fail_count = activeADServerCount - succeeded_count;
            PrintOutStatisticsInfo(dStart, activeADServerCount, fail_count, succeeded_count, method);
            m_log.InfoFormat(strSyncEndFormat, method);
            return (fail_count == 0);
        }

        /// <summary>
        /// Returns true when the settings table holds at least one enabled row; query errors are
        /// logged and give false.
        /// </summary>
        public static bool GetCurrentADStatus(IConnectionPool dbConnPool)
        {
            bool blnHaveActiveServer = false;

            m_log.DebugFormat("GetCurrentADStatus: GetCurrentADStatus() >>>");

            try
            {
                using (IAutoConn autoConn = dbConnPool.GetConnection())
                using (SqlCommand SqlCmd = autoConn.SqlConn.CreateCommand())
                {
                    SqlCmd.CommandText = "SELECT TOP(1)* FROM tb_ADServiceSetting WHERE IsEnable = 1";
                    using (SqlDataReader SqlReader = SqlCmd.ExecuteReader())
                    {
                        if (SqlReader.HasRows)
                        {
                            blnHaveActiveServer = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("[GetCurrentADStatus]: Auto add Setting Failed.\n{0}", e.ToString());
            }

            return blnHaveActiveServer;
        }


        #endregion // Functions
    }
}
