/*
 * Persists Active Directory sync data (computers per OU, OU tree, sites, domain-to-NetBIOS names,
 * users, groups, domain records, failed domains and setting status) as JSON files through a
 * FileHandler, and reads the same files back so a sync pass can run from files instead of a live
 * directory. The Update methods write and the Get/Collect methods read. Both sides must build
 * identical file names, mostly "<Type>_<RootDomain>_<Server>", or "<Type>_<seqNo>" for domain and
 * failed-domain records. Most readers turn a missing or empty file into an empty collection, so
 * callers see empty data rather than an error.
 */
using System;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using UdsLibrary;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    /// <summary>
    /// File-backed implementation of ISyncActiveDirectoryData; every read and write goes through
    /// m_fileHandler, so changing its folder redirects both directions at once.
    /// </summary>
    public class SyncADFromFile : ISyncActiveDirectoryData
    {
        public FileHandler m_fileHandler { get; set; }

        public List<string> GroupGuidList { get; set; }

        public IEnumerable<string> FailDomainNames { get; set; }

        /// <summary>
        /// Static, so one logger is shared by every instance.
        /// </summary>
        private static readonly ILog m_log = log4net.LogManager.GetLogger(typeof(SyncADFromFile));

        /// <summary>
        /// Chains to the folder constructor with null; whatever folder FileHandler picks for null
        /// is then used for every file.
        /// </summary>
        public SyncADFromFile() : this(null)
        {

        }

        public SyncADFromFile(string syncFolder)
        {
            this.m_fileHandler = new FileHandler(syncFolder);
        }

        /// <summary>
        /// The key and record for the "ADOuComputer_" file that GetOUAndMachine later reads back as
        /// a dictionary of the same type.
        /// </summary>
        public bool UpdateADOuComputer(ADSetting setting, SmallObjectHeapDictionary<string, ADOuComputerRecord> ouComputerList)
        {
            //Generate the file name structure as <data_type>_<domain_name>_<server>
            bool result = this.m_fileHandler.OutputObjectToFileByJsonWithInvalidAppend("ADOuComputer_" + setting.RootDomain + "_" + setting.Server, ouComputerList);

            m_log.Debug("__AD__: End to update AD computer list to file.");

            return result;
        }

        /// <summary>
        /// Written under the "ADOuTree_" name that GetOUAndMachine reads back together with the
        /// computer file.
        /// </summary>
        public bool UpdateADOuTree(ADSetting setting, SmallObjectHeapDictionary<string, ADOuTreeRecord> ouTree)
        {
            //Generate the file name structure as <data_type>_<domain_name>_<server>
            bool result = this.m_fileHandler.OutputObjectToFileByJsonWithInvalidAppend("ADOuTree_" + setting.RootDomain + "_" + setting.Server, ouTree);

            m_log.Debug("__AD__: End to update AD OU tree to file.");

            return result;
        }

        /// <summary>
        /// Writes the site list that GetAllSitesInForest reads back for the same RootDomain and
        /// Server.
        /// </summary>
        public bool UpdateADSite(ADSetting setting, SmallObjectHeapList<ADSiteRecord> sites)
        {
            //Generate the file name structure as <data_type>_<domain_name>_<server>
            bool result = this.m_fileHandler.OutputObjectToFileByJsonWithInvalidAppend("ADSite_" + setting.RootDomain + "_" + setting.Server, sites);

            m_log.Debug("__AD__: End to update AD Site to file.");

            return result;
        }

        /// <summary>
        /// Writes the domain-to-NetBIOS map that CollectDomainName2NetBiosName reads back from the
        /// same "ADBiosName_" name.
        /// </summary>
        public bool UpdateADBiosName(ADSetting domainRecord, SmallObjectHeapDictionary<string, string> domainNetBiosNameMap)
        {
            //Generate the file name structure as <data_type>_<domain_name>_<server>
            bool result = this.m_fileHandler.OutputObjectToFileByJsonWithInvalidAppend("ADBiosName_" + domainRecord.RootDomain + "_" + domainRecord.Server, domainNetBiosNameMap);

            m_log.Debug("__AD__: End to update AD Bios Name to file.");


            return result;
        }

        /// <summary>
        /// Writes users with AppentObjectTofileByJson rather than the method the other writers use;
        /// GetAndUpdateAllUserFromGC reads the same "ADUser_" name.
        /// </summary>
        public bool UpdateADUser(ADSetting setting, SmallObjectHeapList<ADUserInfo> adUsers, string useRootDomain = null)
        {
            //Generate the file name structure as <data_type>_<domain_name>_<server>
            bool result = this.m_fileHandler.AppentObjectTofileByJson<ADUserInfo>("ADUser_" + setting.RootDomain + "_" + setting.Server, adUsers);

            m_log.Debug("__AD__: End to update AD Bios Name to file.");

            return result;
        }

        /// <summary>
        /// Writes the groups that GetAllGroupAndMember reads back and yields one at a time.
        /// </summary>
        public bool UpdateADGroup(ADSetting setting, IEnumerable<ADGroupObj> adGroups)
        {
            //Generate the file name structure as <data_type>_<domain_name>_<server>
            bool result = this.m_fileHandler.OutputObjectToFileByJsonWithInvalidAppend("ADGroup_" + setting.RootDomain + "_" + setting.Server, adGroups);

            m_log.Debug("__AD__: End to update AD Group to file.");

            return result;
        }

        public bool UpdateADDomainRecord(ADSetting adSetting, SmallObjectHeapList<ADDomainRecord> needToSyncDomain)
        {
            // Named by seqNo, not by domain and server; the reader rebuilds the name from
            // DomainRecordFileNamePrefix.ADDomainRecords_, so the enum member's name must stay
            // equal to this prefix.
            bool allServersInForestResult = this.m_fileHandler.OutputObjectToFileByJsonWithInvalidAppend("ADDomainRecords_" + adSetting.seqNo, needToSyncDomain);

            m_log.Debug("__AD__: End to update AD Domain Records to file.");

            return allServersInForestResult;
        }

        public bool UpdateServerSetting(SmallObjectHeapList<ADSetting> adSettings, AdSyncMode adSyncMode)
        {
            // One fixed file name, so each call targets the same "ADSettingStatus" file whatever
            // the settings contain.
            bool result = this.m_fileHandler.OutputObjectToFileByJsonWithInvalidAppend("ADSettingStatus", adSettings);

            m_log.Debug("__AD__: End to update ADSettingStatus to file.");

            return result;
        }

        public bool UpdateFailDomain(SmallObjectHeapList<string> failDomains, ADSetting adSetting)
        {
            // Pairs with DomainRecordFileNamePrefix.ADFailDomainRecords_ in GetAllServersInForest;
            // for seqNo "7" both sides use "ADFailDomainRecords_7".
            bool allServersInForestResult = this.m_fileHandler.OutputObjectToFileByJsonWithInvalidAppend("ADFailDomainRecords_" + adSetting.seqNo, failDomains);

            m_log.Debug("__AD__: End to update Failed AD Domain Records to file.");

            return allServersInForestResult;
        }

        /// <summary>
        /// Nothing is persisted here: status and remark only go to the debug log, and the result is
        /// always true.
        /// </summary>
        public bool UpdateToJournal(int status, string remark)
        {
            m_log.DebugFormat("__AD__: tb_AD_UserSyncJournal status:{0} , remark:{1}", status, remark);

            return true;
        }


        #region Read Data from file

        /// <summary>
        /// The file name is the enum member's name followed by seqNo. Unlike the other readers,
        /// there is no empty-file check before deserializing.
        /// </summary>
        private T ReadDomainRecordsFromFile<T>(DomainRecordFileNamePrefix recordType, string seqNo) where T : new()
        {
            return JsonConvert.DeserializeObject<T>(this.m_fileHandler.ReadFromFile(recordType.ToString() + seqNo));
        }

        public SmallObjectHeapList<ADDomainRecord> GetAllServersInForest(ADSetting setting, out SmallObjectHeapList<string> failDomainNames)
        {
            //Get from file
            SmallObjectHeapList<ADDomainRecord> result = this.ReadDomainRecordsFromFile<SmallObjectHeapList<ADDomainRecord>>(DomainRecordFileNamePrefix.ADDomainRecords_, setting.seqNo);
            // The second file is read after the first, so an exception reading the domain records
            // leaves this out value unassigned for the caller.
            failDomainNames = this.ReadDomainRecordsFromFile<SmallObjectHeapList<string>>(DomainRecordFileNamePrefix.ADFailDomainRecords_, setting.seqNo);

            return result;
        }

        public SmallObjectHeapList<ADSiteRecord> GetAllSitesInForest(ADSetting setting)
        {
            //Read from file
            string jsonString = this.m_fileHandler.ReadFromFile("ADSite_" + setting.RootDomain + "_" + setting.Server);

            // A missing or empty file yields an empty list, never null, from this path.
            SmallObjectHeapList<ADSiteRecord> result = new SmallObjectHeapList<ADSiteRecord>();
            if (!string.IsNullOrEmpty(jsonString))
            {
                result = JsonConvert.DeserializeObject<SmallObjectHeapList<ADSiteRecord>>(jsonString);
            }

            return result;
        }

        /// <summary>
        /// Processes settings in order and stops at the first one whose update returns false or
        /// throws, returning false; later settings are skipped. An empty sequence returns true.
        /// </summary>
        public bool GetAndUpdateAllSitesInForest(IEnumerable<ADSetting> settings, Func<ADSetting,SmallObjectHeapList<ADSiteRecord>,bool> updateMethod, Action<DateTime, int, int, int, string> logMethod)
        {
            foreach (ADSetting setting in settings)
            {
                m_log.InfoFormat("{0}: SyncADSite(), Target AD Server (path = {1}, username={2} , rootDomain ={3})", MethodBase.GetCurrentMethod().Name, setting.Server, setting.User, setting.RootDomain);

                try
                {
                    SmallObjectHeapList<ADSiteRecord> sites = this.GetAllSitesInForest(setting);
                    
                    // The sites come from the file, and updateMethod decides where they go; its
                    // false result ends the loop.
                    if (!updateMethod.Invoke(setting, sites))
                    {
                        m_log.WarnFormat("{0}: SyncADSite() Fail, Target AD Server (path = {1}, username={2}) \n", MethodBase.GetCurrentMethod().Name, setting.Server, setting.User);

                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from reading or from updateMethod are logged with the setting's
                    // server and user, then end the loop with false.
                    m_log.WarnFormat("{0}: SyncADSite() Fail, Target AD Server (path = {1}, username={2}) \n {3}", MethodBase.GetCurrentMethod().Name, setting.Server, setting.User, e.ToString());

                    return false;
                }
            }

            return true;
        }

        public bool GetAndUpdateAllUserFromGC(IEnumerable<ADSetting> settings, bool enabledOnly, SmallObjectHeapDictionary<string, SmallObjectHeapDictionary<string, string>> domainNetBIOSNameDic,Func<ADSetting, SmallObjectHeapList<ADUserInfo>, string, bool> updateMethod, Action<DateTime, int, int, int, string> logMethod)
        {
            // Start time and method name are captured once so logMethod reports the duration of
            // the whole pass.
            DateTime startTime = DateTime.Now;
            string methodName = MethodBase.GetCurrentMethod().Name;

            int successCount = 0;
            // Unlike the site sync, a failing setting does not stop the loop; it only goes
            // uncounted in successCount.
            foreach (ADSetting setting in settings)
            {
                string jsonString = this.m_fileHandler.ReadFromFile("ADUser_" + setting.RootDomain + "_" + setting.Server);

                SmallObjectHeapList<ADUserInfo> users = new SmallObjectHeapList<ADUserInfo>();
                if (!string.IsNullOrEmpty(jsonString))
                {
                    users = JsonConvert.DeserializeObject<SmallObjectHeapList<ADUserInfo>>(jsonString);
                }

                SmallObjectHeapList<ADUserInfo> userInfos = new SmallObjectHeapList<ADUserInfo>();

                // Each user from the file is copied into userInfos when it passes the filter
                // below.
                foreach (ADUserInfo user in users)
                {
                    // With enabledOnly false every user is kept; otherwise users whose
                    // AccountControl has bit 0x0002 set are dropped. AccountControl 0x0202 is
                    // dropped and 0x0200 is kept.
                    if (enabledOnly == false || (user.AccountControl & 0x0002) != 0x0002)
                    {
                        userInfos.Add(user);
                    }
                }

                // Passes null as the third argument, so the update receives no explicit root
                // domain.
                bool result = updateMethod.Invoke(setting, userInfos, null);

                successCount += result ? 1 : 0;
            }

            // The settings sequence is enumerated again here and on the next line, so it must
            // yield the same items on each pass. With 3 settings and 2 successes, errorCount is 1.
            int errorCount = settings.Count() - successCount;

            logMethod.Invoke(startTime, settings.Count(), errorCount, successCount, methodName);

            // True only when at least one setting succeeded and none failed; 3 of 3 gives true, 2
            // of 3 gives false, and an empty settings list gives false.
            return (successCount > 0) && (errorCount == 0);
        }


        /// <summary>
        /// An iterator, so the file is not read until the caller starts enumerating, and read
        /// errors surface during enumeration.
        /// </summary>
        public IEnumerable<ADGroupObj> GetAllGroupAndMember(ADSetting setting)
        {
            string jsonString = this.m_fileHandler.ReadFromFile("ADGroup_" + setting.RootDomain + "_" + setting.Server);

            SmallObjectHeapList<ADGroupObj> groups = new SmallObjectHeapList<ADGroupObj>();
            if(!string.IsNullOrEmpty(jsonString))
            {
                groups = JsonConvert.DeserializeObject<SmallObjectHeapList<ADGroupObj>>(jsonString);
            }
            
            // Guards the case where the JSON text itself deserializes to null; the caller then
            // gets an empty sequence.
            if (groups == null)
            {
                yield break;
            }

            foreach (ADGroupObj group in groups)
            {
                yield return group;
            }

            yield break;
        }

        /// <summary>
        /// Bundles success, the OU computer map, the OU tree and the caller's nestedSetIndex into
        /// one tuple; the index is handed back unchanged.
        /// </summary>
        public Tuple<bool, SmallObjectHeapDictionary<string, ADOuComputerRecord>, SmallObjectHeapDictionary<string, ADOuTreeRecord>, int> GetOUAndMachine(ADSetting setting, int nestedSetIndex)
        {
            try
            {
                string jsonStringComputer = this.m_fileHandler.ReadFromFile("ADOuComputer_" + setting.RootDomain + "_" + setting.Server );
                SmallObjectHeapDictionary<string, ADOuComputerRecord> ouComputerList = new SmallObjectHeapDictionary<string, ADOuComputerRecord>();
                // An absent or empty computer file leaves an empty dictionary, so a first run
                // without data still returns true.
                if (!string.IsNullOrEmpty(jsonStringComputer))
                {
                    ouComputerList = JsonConvert.DeserializeObject<SmallObjectHeapDictionary<string, ADOuComputerRecord>>(jsonStringComputer);
                }

               string jsonStringTree = this.m_fileHandler.ReadFromFile("ADOuTree_" + setting.RootDomain + "_" + setting.Server);            
                SmallObjectHeapDictionary<string, ADOuTreeRecord> ouTree = new SmallObjectHeapDictionary<string, ADOuTreeRecord>();
                if (!string.IsNullOrEmpty(jsonStringTree))
                {
                    ouTree = JsonConvert.DeserializeObject<SmallObjectHeapDictionary<string, ADOuTreeRecord>>(jsonStringTree);
                }
                string jsonStringBiosName = this.m_fileHandler.ReadFromFile("ADBiosName_" + setting.RootDomain + "_" + setting.Server);

                return Tuple.Create(true, ouComputerList, ouTree, nestedSetIndex);
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("{0}: Sync AD Server (Root Domain Name = {1}, PATH = {2}, Username = {3}). Exception = {4}.", MethodBase.GetCurrentMethod().Name, setting.RootDomain, setting.Server, setting.User, e.ToString());

                // On any exception, callers get false, two null dictionaries and index 0, and must
                // check the flag before using the maps.
                return Tuple.Create(false, (SmallObjectHeapDictionary<string, ADOuComputerRecord>)null, (SmallObjectHeapDictionary<string, ADOuTreeRecord>)null, 0);
            }
        }

        public SmallObjectHeapDictionary<string, string> CollectDomainName2NetBiosName(ADSetting setting)
        {
            string jsonString = this.m_fileHandler.ReadFromFile("ADBiosName_" + setting.RootDomain + "_" + setting.Server);
            SmallObjectHeapDictionary<string, string> result = new SmallObjectHeapDictionary<string, string>();

            // Without this check an empty file would not be deserialized; instead an empty map is
            // returned.
            if (!string.IsNullOrEmpty(jsonString))
            {
                result = JsonConvert.DeserializeObject<SmallObjectHeapDictionary<string, string>>(jsonString);
                
            }

            return result;
        }

        #endregion

        public Tuple<SmallObjectHeapList<ADDomainRecord>, SmallObjectHeapList<string>> CheckDomainByAdSetting(ADSetting adSetting)
        {
            SmallObjectHeapList<string> failDomainNames = new SmallObjectHeapList<string>();
            // C# evaluates arguments left to right, so GetAllServersInForest assigns
            // failDomainNames before the second argument reads it; the list created above is
            // replaced.
            return new Tuple<SmallObjectHeapList<ADDomainRecord>, SmallObjectHeapList<string>>(this.GetAllServersInForest(adSetting, out failDomainNames), failDomainNames);
        }

        public SmallObjectHeapList<ADSetting> CheckSyncedResult(bool syncResult, IEnumerable<ADSetting> originalAdSetting, IEnumerable<ADSetting> domainSettingsForSyncProcess)
        {

            // Mutates the passed settings in place: all get NoFailType on success and
            // OUTreeSyncFail otherwise, so the caller's objects change too.
            foreach (ADSetting setting in originalAdSetting)
            {
                setting.FailType = syncResult == true ? SyncFailType.NoFailType : SyncFailType.OUTreeSyncFail;
            }

            // The same updated settings are returned as a SmallObjectHeapList, for example for
            // UpdateServerSetting to write.
            return originalAdSetting.ToSmallObjectHeapList();
        }
    }
}
