/*
 * Synchronizes Active Directory data by connecting to domain controllers through ADServerWrapper
 * and passing the results to caller-supplied update and log delegates. Each method opens a wrapper
 * from a setting's server, user and password (or from the setting itself) plus the ConnectType
 * held by the base class, and disposes it when its work ends. The OU, machine and filter query
 * helpers catch exceptions and return an empty or null result. The site and user sync methods loop
 * over many settings, reuse work for settings that share a root domain, and mark failed settings
 * with SyncStatus.Fail. Group enumeration is lazy, so its connection stays open while the caller
 * iterates.
 */
using log4net;
using System;
using System.DirectoryServices;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum;
using AlmeZo.CALLEDOR.Utilities.DB;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.Runtime.CompilerServices;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    /// <summary>
    /// Thread safety: 
    /// THREAD SAFE : This class does NOT CONTAIN SHARED DATA by the m_log.
    /// </summary>
    public class SyncFromDomainController : SyncADFromServer
    {
        /// <summary>
        /// Passed as the limit to DoActionWhileCounting when user records are handed to the update
        /// delegate during a user sync.
        /// </summary>
        private const int MAX_ELEMENTS_FOR_SYNC = 5000;
        //The LOG
        private static readonly ILog m_log = LogManager.GetLogger(typeof(SyncFromDomainController));
        #region Constructor
        /// <summary>
        /// Forwards the connection pool and connect type to the base class; ConnectType later
        /// chooses how every ADServerWrapper in this class connects.
        /// </summary>
        public SyncFromDomainController(IConnectionPool m_connPool, ADServiceConnectType connectType) :
            base(m_connPool, connectType)
        {
        }
        #endregion

        #region Private Method (For SyncADFromServer)
        /// <summary>
        /// Query AD Data. return value is empty if failed.
        /// </summary>
        protected override SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> QueryOUAndMachineByProtocol(ADSetting setting)
        {
            // Any failure, including a failed connection, is logged and turned into an empty
            // dictionary, so callers cannot tell a failed query from a domain with no OUs or
            // machines.
            try
            {
                //1. Query OU and MACHINE
                m_log.DebugFormat("{0}: Start to SearchOUAndMachine", MethodBase.GetCurrentMethod().Name);
                using (ADServerWrapper instADServer = ADServerWrapper.GetADServerWrapper(setting.Server, setting.User, setting.Password, this.ConnectType))
                {
                    m_log.DebugFormat("{0}: End to SearchOUAndMachine", MethodBase.GetCurrentMethod().Name);
                    return instADServer.QueryOUAndMachine();
                }
            }
            catch (Exception e)
            {
                // The log records server and user but not the password from the setting.
                m_log.ErrorFormat("{0}: Sync AD Server (PATH = {1}, Username = {2}). Exception = {3}.", MethodBase.GetCurrentMethod().Name, setting.Server, setting.User, e.ToString());
                return new SmallObjectHeapSortedDictionary<string, ADOuComputerRecord>();
            }

        }


        /// <summary>
        /// Syncs sites once per root domain: for roots A, A, B, the first A setting and the B
        /// setting each query sites, while the second A setting gets an empty list. A domain counts
        /// as done only once updateMethod returns true, so if the first A update fails, the second
        /// A setting queries again.
        /// </summary>
        public override bool GetAndUpdateAllSitesInForest(IEnumerable<ADSetting> settings, Func<ADSetting, SmallObjectHeapList<ADSiteRecord>, bool> updateMethod,
            Action<DateTime, int, int, int, string> logMethod)
        {
            DateTime startTime = System.DateTime.Now;
            m_log.DebugFormat("__{0}__: {1}: Enter Function", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
            int successfulDomains = 0, failedDomains = 0;

            List<string> enumeratedDomains = new List<string>();
            foreach (ADSetting setting in settings)
            {
                m_log.InfoFormat("{0}: SyncADSite(), Target AD Server (path = {1}, username={2} , rootDomain ={3})",
                    MethodBase.GetCurrentMethod().Name,
                    setting.Server, setting.User, setting.RootDomain);
                try
                {

                    // RootDomain is compared by ordinal list membership, so two settings with the
                    // same root must spell it identically to share one site query.
                    if (!enumeratedDomains.Contains(setting.RootDomain))
                    {
                        SmallObjectHeapList<ADSiteRecord> allSites;
                        using (ADServerWrapper instADServer = ADServerWrapper.GetADServerWrapper(setting.Server, setting.User, setting.Password, this.ConnectType))
                        {
                            allSites = instADServer.GetAllSites(setting).ToSmallObjectHeapList<ADSiteRecord>();
                        }
                        // A false result from updateMethod adds to neither counter; only
                        // exceptions raise failedDomains.
                        if (updateMethod(setting, allSites) == true)
                        {
                            successfulDomains++;
                            enumeratedDomains.Add(setting.RootDomain);
                        }
                    }
                    else
                    {
                        if (updateMethod(setting, new SmallObjectHeapList<ADSiteRecord>()))
                        {
                            successfulDomains++;
                            enumeratedDomains.Add(setting.RootDomain);
                        }
                    }

                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("{0}: Sync AD Server (PATH = {1}, Username = {2}). Exception = {3}.", MethodBase.GetCurrentMethod().Name, setting.Server, setting.User, e.ToString());
                    // Only settings that throw are marked as failed here; a false result from
                    // updateMethod leaves Status unchanged.
                    setting.Status = SyncStatus.Fail;
                    failedDomains++;
                }

            } //End of foreach (ADSetting setting in settings)

            logMethod(startTime, settings.Count(), failedDomains, successfulDomains, MethodBase.GetCurrentMethod().Name);
            // True only when at least one update succeeded and no setting threw; an empty settings
            // sequence returns false.
            return (successfulDomains > 0 && failedDomains == 0);
        }

        /// <summary>
        /// Query AD data by the filter "adFilter". Returns null if failed.
        /// </summary>
        protected override IEnumerable<SearchResult> QueryADbyFilterObjAndProtocol(ADSetting setting, string adFilter, string[] properties)
        {
            // Results are copied into a list inside the using block, so the returned sequence does
            // not rely on the wrapper once it is disposed.
            try
            {
                //Query DATA by filter.
                SmallObjectHeapList<SearchResult> toReturn = new SmallObjectHeapList<SearchResult>();
                using (ADServerWrapper instADServer = ADServerWrapper.GetADServerWrapper(setting.Server, setting.User, setting.Password, this.ConnectType))
                {
                    foreach (SearchResult result in instADServer.QueryADbyFilterObj(adFilter, properties))
                    {
                        toReturn.Add(result);
                    }
                }

                return toReturn;
            }
            catch (Exception e)
            {
                //Exceptions occur if connection failed or filter was wrong.
                m_log.ErrorFormat("{0}: Get AD Data (PATH = {1}, Username = {2}). Exception = {3}.", MethodBase.GetCurrentMethod().Name, setting.Server, setting.User, e.ToString());
                // Returns null on failure, unlike the empty dictionary in
                // QueryOUAndMachineByProtocol, so callers must check for null.
                return null;
            }
        }
        #endregion


        #region Override
        /// <summary>
        /// Get all group and group member for getting object + AD PATH, and hold log if external function need.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override IEnumerable<ADGroupObj> GetAllGroupAndMember(ADSetting setting)
        {
            // The method is an iterator, so this filter read, the blank-filter check and its
            // exception run only when the caller starts enumerating, not when the method is
            // called.
            string strADFilter = configHandler.GetADGroupFilterString();
            string m_MethodName = MethodBase.GetCurrentMethod().Name;
            const int _PROPERTIES_COUNT = 5;
            // These attributes are the only ones requested; AnalyzeADGroupObj builds each
            // ADGroupObj from this property set.
            string[] properties = new string[_PROPERTIES_COUNT] { "objectGUID", "cn", "distinguishedName", "member", "objectSid" };
            m_log.InfoFormat("[{0}]: [GetAllGroupAndMemberFromDomainController] m_strADFilter = {1}", m_MethodName, strADFilter);

            if (string.IsNullOrWhiteSpace(strADFilter))
            {
                string strMsg = String.Format("[{0}]: Incorrect AD filter string !!!", m_MethodName);
                m_log.ErrorFormat(strMsg);
                throw new System.Exception(strMsg);
            }

            // Declared outside the try so the finally block can dispose the wrapper whether
            // enumeration ends normally, throws, or is stopped early by the caller disposing the
            // enumerator.
            ADServerWrapper adWrapper = null;

            try
            {
                int iInvalidADObj = 0;
                int iValidADObj = 0;
                int iTotalCount = 0;

                adWrapper = ADServerWrapper.GetADServerWrapper(setting, this.ConnectType);

                IEnumerable<SearchResult> enumeratedResult = adWrapper.QueryADbyFilterObj(strADFilter, properties);
                // A null result is turned into an exception; the finally block still disposes the
                // wrapper.
                if (enumeratedResult == null)
                {
                    throw new System.Exception("Error occured while invoking instADServer.QueryADbyFilterObj.");
                }

                ADGroupObj adGroupObj = null;
                foreach (SearchResult result in enumeratedResult)
                {
                    iTotalCount++;
                    // Results that AnalyzeADGroupObj cannot turn into an object, and groups that
                    // fail ValidateADGroup, are both counted as invalid and skipped.
                    adGroupObj = AnalyzeADGroupObj(result.Properties);
                    if (adGroupObj != null && this.ValidateADGroup(adGroupObj))
                    {
                        iValidADObj++;
                        yield return adGroupObj;
                        // Runs only after the caller asks for the next element, so this log line
                        // follows the consumer's handling of the yielded group.
                        m_log.DebugFormat("[{0}]: AD Group ([Valid]/[total] count=[{1}]/[{2}]): {3}", m_MethodName, iValidADObj, iTotalCount, adGroupObj.Name);
                    }
                    else
                    {
                        iInvalidADObj++;
                        m_log.DebugFormat("[{0}]: AD Group ([Null or inValid]/[total] count={1}/{2})", m_MethodName, iInvalidADObj, iTotalCount);
                    }
                }
            }
            finally
            {
                if (adWrapper != null)
                {
                    adWrapper.Dispose();
                }
            }

        }

        /// <summary>
        /// Item2 of the returned tuple is used by the user sync as the list of failed domains.
        /// </summary>
        public override Tuple<SmallObjectHeapList<ADDomainRecord>, SmallObjectHeapList<string>> CheckDomainByAdSetting(ADSetting adSetting)
        {
            return GetAllDomainsInForest(adSetting);
        }


        /// <param name="settings"></param>
        /// <param name="enabledOnly"></param>
        /// <returns>true if all AD servers are checked. Failed domains will be marked as fail. If sync failed for any reason, it's false.,</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override bool GetAndUpdateAllUserFromGC(IEnumerable<ADSetting> settings, bool enabledOnly, SmallObjectHeapDictionary<string, SmallObjectHeapDictionary<string, string>> domainNetBIOSNameDic,
            Func<ADSetting, SmallObjectHeapList<ADUserInfo>, string, bool> updateMethod,
            Action<DateTime, int, int, int, string> logMethod)
        {
            // Counts the settings by enumerating them; later steps enumerate the same sequence
            // again.
            m_log.InfoFormat("[SyncFromDomainController]: Active AD server count: {0}", settings.Count());

            string m_MethodName = MethodBase.GetCurrentMethod().Name;
            DateTime startTime = System.DateTime.Now;

            // handle domain controllers
            var domainControllers = settings.Where(setting => !string.IsNullOrEmpty(setting.RootDomain))
                .GroupBy(setting => setting.RootDomain)
                .Select(group => group.First())
                .Concat(
                    // parent domains will not be returned, so they are handled in previous line
                    settings.Where(setting => string.IsNullOrEmpty(setting.RootDomain))
                    .Select(setting => setting));

            // domainControllers keeps the first setting of each non-empty root domain and adds
            // every setting whose root is null or empty: for roots A, A, "" and null it yields the
            // first A setting and both unrooted settings. failDomains collects Item2 from
            // GetAllDomainsInForest for each of them; LINQ defers it, so those lookups run only
            // when the sequence is enumerated, and again on each enumeration.
            var failDomains = domainControllers.SelectMany(root => GetAllDomainsInForest(root)
                .Item2
                .Select(fail => fail));

            try
            {
                // sync ad user
                List<string> successfulGC = new List<string>();
                foreach (var adRecord in settings)
                {

                    // A setting whose root domain or server already synced successfully still gets
                    // updateMethod called with an empty list, and the result of that call is
                    // ignored.
                    if (successfulGC.Contains(adRecord.RootDomain) || successfulGC.Contains(adRecord.Server))
                    {
                        updateMethod(adRecord, new SmallObjectHeapList<ADUserInfo>(), adRecord.RootDomain);
                    }
                    else
                    {
                        bool adRecordSyncSucceeded = true;
                        try
                        {
                            // A null NetBIOS entry for the root domain is replaced by an empty
                            // dictionary; each collection the operation hands to the callback is
                            // cast to SmallObjectHeapList and forwarded to updateMethod.
                            GetUserOperation(adRecord, enabledOnly, failDomains, domainNetBIOSNameDic[adRecord.RootDomain] ?? new SmallObjectHeapDictionary<string, string>()).DoActionWhileCounting(MAX_ELEMENTS_FOR_SYNC,
                                oneBatch =>
                                {
                                    m_log.DebugFormat("[{0}]: Batch updating user to database.", m_MethodName);
                                    // After one update returns false, later callbacks for this
                                    // setting skip updating, and the setting ends up marked as
                                    // failed.
                                    if (adRecordSyncSucceeded)
                                    {
                                        adRecordSyncSucceeded = updateMethod(adRecord, (SmallObjectHeapList<ADUserInfo>)oneBatch, adRecord.RootDomain);
                                    }
                                    
                                });
                        }
                        catch (Exception ex)
                        {
                            // An exception from the query or from any update makes the whole
                            // setting count as failed, even if earlier updates were saved.
                            adRecordSyncSucceeded = false;
                            m_log.ErrorFormat("[{0}]: failed !!! \n Error: {1}", m_MethodName, ex.Message);
                            m_log.ErrorFormat("[{0}]: Stack Trace: {1}", m_MethodName, ex.StackTrace);
                            m_log.ErrorFormat("[{0}]: In {1} sync faild", m_MethodName, adRecord.Server);
                        } 

                        if (adRecordSyncSucceeded)
                        {
                            // Records the root domain, or the server when the root is null; an
                            // empty-string root is recorded as is, so later settings with an empty
                            // root are skipped too.
                            successfulGC.Add(adRecord.RootDomain ?? adRecord.Server);
                        } 
                    }
                } //Exclude the domain, which is successfully queried

                foreach (ADSetting setting in settings)
                {
                    // A setting is marked failed only when neither its root domain nor its server
                    // reached successfulGC.
                    if (!successfulGC.Contains(setting.RootDomain) && !successfulGC.Contains(setting.Server))
                    {
                        setting.Status = SyncStatus.Fail;
                    }
                }

                int failedDomains = successfulGC.Count, successfulDomains = domainControllers.Count() - failedDomains;
                logMethod(startTime, settings.Count(), successfulDomains, failedDomains, m_MethodName);
                return (failedDomains > 0 && successfulDomains == 0);

            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("[{0}]: failed !!! \n {1}", m_MethodName, ex.ToString());
                // Exceptions outside the per-setting try, such as during the final marking loop,
                // end the sync with false and skip logMethod.
                return false;
            }

        }
        #endregion
    }
}
