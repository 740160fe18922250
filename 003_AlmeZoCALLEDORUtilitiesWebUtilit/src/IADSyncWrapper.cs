using System;
using System.Collections.Generic;
using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    /// <summary>
    /// Abstract base for one directory sync: the Get members read forest data and the Update
    /// members store each kind of record. Every member is abstract, so a concrete wrapper has to
    /// supply all of them.
    /// </summary>
    public abstract class IADSyncWrapper
    {
        #region Callback function, where you can store the data
        // OU Computer
        public abstract bool UpdateADOuComputer(Dictionary<string, ADOuComputerRecord> dictData, ADDomainRecord adRecord);

        // OU Tree
        public abstract bool UpdateADOuTree(Dictionary<string, ADOuTreeRecord> dictData, ADDomainRecord adRecord);

        // AD Site
        public abstract bool UpdateADSite(List<ADSiteRecord> lsSites, ADDomainRecord adRecord);

        // AD DomianName and ComputerName Mapping
        public abstract bool UpdateADBiosName(Dictionary<string, string> dictionary, ADDomainRecord adRecord);

        // AD User Tree
        public abstract bool UpdateADUser(List<ADUserInfo> adUsers, ADDomainRecord adRecord, string useRootDomain = null);

        // AD Group Map
        public abstract bool UpdateADGroup(List<ADGroupObj> adGroups, ADDomainRecord adRecord);

        // AD Domain record
        public abstract bool UpdateADDomainRecord(List<ADDomainRecord> needToSyncDomain, ADSetting adSetting);

        // AD Server Setting
        public abstract bool UpdateServerSetting(List<ADSetting> adSettings,string strSyncMode);

        /// <summary>
        /// adSetting is passed by ref, so an implementation may replace the caller's setting
        /// object, not only change its fields.
        /// </summary>
        public abstract bool UpdateFailDomain(List<string> failDomains,ref ADSetting adSetting);

        // AD Sync Journal
        public abstract bool UpdateToJournal(int status,string remark);

        // Find All Server List
        public abstract List<ADDomainRecord> GetAllServersInForest(ADSetting setting,ref List<string> failDomainNames);

        // Get OU Computer And OU Tree
        public abstract bool GetOUAndMachine(ADDomainRecord adRecord,ref int nestedSetIndex,ref Dictionary<string, ADOuComputerRecord> OuComputerList,ref Dictionary<string, ADOuTreeRecord> OuTree,ref Dictionary<string,string> DomainNetBIOSNameMap);

        // Get All Site In Forest
        public abstract List<ADSiteRecord> GetAllSitesInForest(ADDomainRecord record,ref List<string> siteList);

        // Find All User from GC
        public abstract bool GetAllUserInFromGC(ADDomainRecord record,List<string> failDomainNames,bool enabledOnly ,ref List<ADUserInfo> adUsers, string useRootDomain = null, HashSet<string> existingADUserLookupKeys = null);

        // Find All Group And Member
        public abstract bool GetAllGroupAndMember(ADDomainRecord adRecord,ref List<ADGroupObj> adGroups);

        #endregion
    }
}
