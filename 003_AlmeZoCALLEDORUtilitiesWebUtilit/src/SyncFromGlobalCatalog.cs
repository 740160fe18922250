/*
 * Reads directory data for each ADSetting through a per-call ADServerWrapper: sites, groups with
 * their members, the root domain, OUs with machines, and users. Results go to caller-supplied
 * update and log callbacks. Each method opens its own wrapper in a using block. In the iterator
 * methods, that wrapper stays open until the caller finishes or abandons enumeration. The two
 * bulk-update methods return true only when at least one setting succeeded and none failed; the
 * user sync also sets each processed setting's Status.
 */
using System;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Reflection;
using log4net;
using AlmeZo.CALLEDOR.Utilities.DB;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum;
using DsmApi;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    /// <summary>
    /// Each override builds a new ADServerWrapper from the given setting and the ConnectType passed
    /// to the base constructor, so calls share no connection.
    /// </summary>
    public class SyncFromGlobalCatalog : SyncADFromServer
    {
        #region Variable Declare

        private static readonly ILog m_log = LogManager.GetLogger(typeof(SyncFromGlobalCatalog));
        /// <summary>
        /// Passed to DoActionWhileCounting in GetAndUpdateAllUserFromGC as the count argument, and
        /// so bounds the user sync batching.
        /// </summary>
        const int MAX_ELEMENTS_FOR_SYNC = 5000;

        #endregion //Variable Declare

        // Constructor
        #region

        public SyncFromGlobalCatalog(IConnectionPool connPool, ADServiceConnectType connectType) 
            : base(connPool, connectType)
        {
        }

        #endregion //Constructor

        // Sub Routines
        #region

        public override bool GetAndUpdateAllSitesInForest(IEnumerable<ADSetting> settings, Func<ADSetting, SmallObjectHeapList<ADSiteRecord>, bool> updateMethod, Action<DateTime,int,int,int, string> logMethod)
        {
            // A setting counts as a success only when updateMethod returns true. A false return
            // adds to neither counter, and only an exception adds to failCount.
            int sucessCount = 0, failCount = 0;

            foreach (var setting in settings)
            {
                m_log.InfoFormat("{0}: SyncADSite(), Target AD Server (path = {1}, username={2} )", MethodBase.GetCurrentMethod().Name, setting.Server, setting.User);
                using (var adSr = ADServerWrapper.GetADServerWrapper(setting, this.ConnectType))
                {
                    try
                    {
                        var siteRecords = adSr.GetAllSites(setting).ToSmallObjectHeapList();
                        if (updateMethod(setting, siteRecords) == true)
                        {
                            sucessCount++;
                        }
                        continue;
                    }
                    catch (Exception ex)
                    {
                        m_log.ErrorFormat("{0}: Sync AD Server (PATH = {1}, Username = {2}). Exception = {3}.", MethodBase.GetCurrentMethod().Name, setting.Server, setting.User, ex.ToString());
                        setting.Status = SyncStatus.Fail;
                        failCount++;

                        // The first exception stops the loop, so later settings are not read. Only
                        // the failing setting is marked Fail; successful settings get no Status
                        // change here.
                        break;
                    }
                }
            }

            // Example: two settings where updateMethod returns false then true gives 1 success and
            // 0 failures, so true. If every call returns false, the result is false with no
            // failure counted.
            return sucessCount > 0 && failCount == 0;
        }

        /// <summary>
        /// This is an iterator, so none of its body runs until the caller starts enumerating. That
        /// includes the filter check and the server query, so an exception surfaces on the first
        /// MoveNext, not on the call.
        /// </summary>
        public override IEnumerable<ADGroupObj> GetAllGroupAndMember(ADSetting setting)
        {
            string strADFilter = configHandler.GetADGroupFilterString();
            var MethodName = MethodBase.GetCurrentMethod().Name;
            // Only these attributes are requested from the directory for each group object.
            string[] arryProperties = new string[] { "objectGUID", "cn", "distinguishedName", "member", "objectSid" };
            m_log.InfoFormat("[{0}]: [GetAllGroupAndMemberFromGlobalCatalog] m_strADFilter = {1}", MethodName, strADFilter);
            if (String.IsNullOrWhiteSpace(strADFilter))
            {
                var err = string.Format("[{0}]: Incorrect AD filter string !!!", MethodName);
                m_log.ErrorFormat("{0}", err);
                throw new Exception(err);
            }

            // Get All the Group and Members from this DC.
            bool isSuccess = false;
            using (var instADServer = ADServerWrapper.GetADServerWrapper(setting, this.ConnectType))
            {
                int iTotalCount = 0;
                int iInvalidCount = 0;
                int iValidCount = 0;

                // When the query returns null, isSuccess stays false. The wrapper is disposed and
                // the method throws without yielding any group.
                var results = instADServer.QueryADbyFilterObj(strADFilter, arryProperties);
                if (results != null)
                {
                    foreach (System.DirectoryServices.SearchResult adObj in results)
                    {
                        iTotalCount++;
                        ADGroupObj adGroup = AnalyzeADGroupObj(adObj.Properties);
                        if (adGroup != null && ValidateADGroup(adGroup))
                        {
                            iValidCount++;
                            // The wrapper stays open while the caller handles each group. If the
                            // caller stops early, disposing the enumerator disposes the wrapper,
                            // and the isSuccess check below never runs.
                            yield return adGroup;

                            // Logged only after the caller asks for the next element.
                            m_log.DebugFormat("[{0}]: AD Group (Valid,   count={1}/{2}): {3}", MethodName, iValidCount, iTotalCount, adGroup.Name);
                        }
                        else
                        {
                            iInvalidCount++;
                            m_log.DebugFormat("[{0}]: AD Group (Null or inValid,   count={1}/{2})", MethodName, iInvalidCount, iTotalCount);
                        }
                    } //foreach

                    isSuccess = true;

                } //if
            }

            // Reached only when the caller enumerates to the end.
            if (isSuccess == false)
            {
                var msg = string.Format("[{0}]: Did not complete successfully, isSuccess == false.", MethodName);
                m_log.ErrorFormat("{0}", msg);
                throw new Exception(msg);
            }
            else
            {
                yield break;
            }

        }

        /// <summary>
        /// Returns one domain record holding the setting's credentials and the first root-domain
        /// candidate. The second tuple item is always an empty list here.
        /// </summary>
        public override Tuple<SmallObjectHeapList<ADDomainRecord>, SmallObjectHeapList<string>> CheckDomainByAdSetting(ADSetting adSetting)
        {
            var strADFilter = @"(&(objectClass=domain))";
            var MethodName = MethodBase.GetCurrentMethod().Name;
            string[] arryProperties = new string[] { "DC", "distinguishedName" };

            m_log.InfoFormat("[{0}]: m_strADFilter = {1}", MethodName, strADFilter);

            SortedList<string, string> slDomain = new SortedList<string, string>();
            using (var adServerWrapper = ADServerWrapper.GetADServerWrapper(adSetting, this.ConnectType))
            {
                var results = adServerWrapper.QueryADbyFilterObj(strADFilter, arryProperties);
                if (results != null)
                {
                    foreach (System.DirectoryServices.SearchResult adObj in results)
                    {
                        if (adObj.Properties.Contains("DC") == true)
                        {
                            // Example: "DC=corp,DC=example,DC=com" gives value "corp,example,com"
                            // and key "DC=com,DC=example,DC=corp". A child domain's key extends
                            // its parent's key, so the parent sorts first.
                            string[] tmp = adObj.Properties["distinguishedName"][0].ToString().Split(',');
                            string ss = String.Join(",", tmp).Replace("DC=", "");
                            Array.Reverse(tmp);
                            string key = String.Join(",", tmp);
                            // SortedList.Add throws ArgumentException if two results produce the
                            // same key.
                            slDomain.Add(key, ss);
                        }

                    } //foreach
                }
            }

            if (slDomain.Count == 0)
            {
                // Also thrown when the query returned null or no result carried a DC attribute.
                throw new Exception("Get root domain failed.");
            }
            else
            {
                var domainRecords = new List<ADDomainRecord>
                {
                    new ADDomainRecord
                    {
                        SettingSeqID = adSetting.seqNo,
                        Server = adSetting.Server,
                        RootDomain = slDomain.ElementAt(0).Value,
                        User = adSetting.User,
                        Password = adSetting.Password
                    }
                };
                return Tuple.Create(domainRecords.ToSmallObjectHeapList(), new SmallObjectHeapList<string>());
            }
            
        }

        #endregion //Sub Routines

        /// <summary>
        /// Yields results by index while the wrapper is open. The wrapper is disposed when
        /// enumeration ends or the caller disposes the enumerator.
        /// </summary>
        protected override IEnumerable<SearchResult> QueryADbyFilterObjAndProtocol(ADSetting setting, string adFilter, string[] properties)
        {
            using (var instADServer = ADServerWrapper.GetADServerWrapper(setting, this.ConnectType))
            {
                var results = instADServer.QueryADbyFilterObj(adFilter, properties);
                for (int i = 0; i < results.Count; ++i)
                {
                    yield return results[i];
                }
            }
        }
        protected override SmallObjectHeapSortedDictionary<string, ADOuComputerRecord> QueryOUAndMachineByProtocol(ADSetting setting)
        {
            using (var instADServer = ADServerWrapper.GetADServerWrapper(setting, this.ConnectType))
            {
                // The dictionary is built before the using block disposes the wrapper.
                return instADServer.QueryOUAndMachine();
            }
        }

        public override bool GetAndUpdateAllUserFromGC(IEnumerable<ADSetting> settings, bool enabledOnly, SmallObjectHeapDictionary<string, SmallObjectHeapDictionary<string, string>> domainNetBIOSNameDic, Func<ADSetting, SmallObjectHeapList<ADUserInfo>, string, bool> updateMethod, Action<DateTime, int, int, int, string> logMethod)
        {
            // settings is enumerated here, in allDomainsInForest, and in the loop, so it must give
            // the same items each time.
            var activeADServerCount = settings.Count();
            m_log.InfoFormat("[SyncFromGlobalCatalog]: Active AD server count: {0}", activeADServerCount);

            var checkingTime = DateTime.Now;
            string MethodName = MethodBase.GetCurrentMethod().Name;

            SmallObjectHeapDictionary<string, string> netbiosDic;
            // Deferred query: GetAllDomainsInForest runs for every setting each time this sequence
            // is enumerated, not at this line. The Item2 collections of all settings are flattened
            // into one sequence.
            IEnumerable<string> allDomainsInForest = settings.Select(setting => GetAllDomainsInForest(setting).Item2).SelectMany(fail => fail);

            int syncingSucceededCount = 0;
            foreach (var adRecord in settings)
            {
                // A skipped setting keeps its Status and is not counted as a success, so it adds
                // to syncingFailedCount below.
                if (!domainNetBIOSNameDic.TryGetValue(adRecord.RootDomain, out netbiosDic))
                {
                    m_log.InfoFormat("[SyncFromGlobalCatalog]: skipped adRecordSetting because adRecord.RootDomain [{0}] not found in domainNetBIOSNameDic", adRecord.RootDomain);
                    foreach (var key in domainNetBIOSNameDic.Keys)
                    {
                        m_log.InfoFormat("[SyncFromGlobalCatalog]: domainNetBIOSNameDic.Keys list = [{0}]", key);
                    }
                    continue;
                }

                bool adRecordSyncSucceeded = true;
                try
                {
                    // The ?? covers a key present in the dictionary with a null value. The
                    // callback writes each batch through updateMethod with the setting's
                    // RootDomain.
                    GetUserOperation(adRecord, enabledOnly, allDomainsInForest, domainNetBIOSNameDic[adRecord.RootDomain] ?? new SmallObjectHeapDictionary<string, string>()).DoActionWhileCounting(MAX_ELEMENTS_FOR_SYNC, oneBatch =>
                    {
                        m_log.DebugFormat("[{0}]: Batch updating user to database.", MethodName);

                        // After one batch fails, later batches are still produced but no longer
                        // written, and the setting ends as Fail.
                        if (adRecordSyncSucceeded)
                        {
                            if (!updateMethod(adRecord, oneBatch.ToSmallObjectHeapList(), adRecord.RootDomain))
                            {
                                adRecordSyncSucceeded = false;
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Unlike the site sync, an exception marks only this setting failed, and the
                    // loop continues with the next one.
                    adRecordSyncSucceeded = false;
                    m_log.ErrorFormat("[{0}]: failed !!! \n Error: {1}", MethodName, ex.Message);
                    m_log.ErrorFormat("[{0}]: Stack Trace: {1}", MethodName, ex.StackTrace);
                    m_log.ErrorFormat("[{0}]: In {1} sync faild", MethodName, adRecord.Server);
                }

                syncingSucceededCount += adRecordSyncSucceeded ? 1 : 0;
                adRecord.Status = adRecordSyncSucceeded ? SyncStatus.Success : SyncStatus.Fail;
            }

            // Example: 3 settings with 1 skipped and 2 succeeding gives 3 - 2 = 1 failed, so the
            // method returns false even though no sync threw.
            int syncingFailedCount = activeADServerCount - syncingSucceededCount;
            // The checking time is taken once before the loop, so it marks when the run started,
            // not when it ended.
            logMethod(checkingTime, activeADServerCount, syncingFailedCount, syncingSucceededCount, MethodName);

            return (syncingSucceededCount > 0) && (syncingFailedCount == 0);
        }
    }
}
