/*
 * Declares the contract for syncing Active Directory data, along with the enums the sync code
 * shares. ISyncActiveDirectoryData pairs methods that read domains, sites, users, groups, OUs and
 * NetBIOS names for an ADSetting with Update methods that store each kind of result and return a
 * success flag. The GetAndUpdate methods take an update delegate with the same shape as
 * UpdateADSite or UpdateADUser, plus a log delegate. The enums name proxy address kinds, user
 * kinds, journal steps, setting types, and sync outcome and status codes.
 */
using System;
using CALLEDOR.Utilities.Data.SmallObjectUtils;
using System.Collections.Generic;
using System.DirectoryServices;

using log4net;



namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices
{
    public interface ISyncActiveDirectoryData
    {
        IEnumerable<string> FailDomainNames { get; set; }

        /// <summary>
        /// Returns two lists in one Tuple: the domain records found for the setting, and a list of
        /// strings that UpdateFailDomain can take.
        /// </summary>
        Tuple<SmallObjectHeapList<ADDomainRecord>, SmallObjectHeapList<string>> CheckDomainByAdSetting(ADSetting adSetting);
        bool UpdateADBiosName(ADSetting domainRecord, SmallObjectHeapDictionary<String, String> domainNetBiosNameMap);
        bool UpdateADOuComputer(ADSetting setting, SmallObjectHeapDictionary<String, ADOuComputerRecord> ouComputerList);
        bool UpdateADOuTree(ADSetting setting, SmallObjectHeapDictionary<String, ADOuTreeRecord> ouTree);
        bool UpdateADSite(ADSetting setting, SmallObjectHeapList<ADSiteRecord> sites);
        bool UpdateADUser(ADSetting setting, SmallObjectHeapList<ADUserInfo> adUsers, string useRootDomain = null);
        bool UpdateADGroup(ADSetting setting, IEnumerable<ADGroupObj> adGroups);
        bool UpdateADDomainRecord(ADSetting adSetting, SmallObjectHeapList<ADDomainRecord> needToSyncDomain);
        bool UpdateServerSetting(SmallObjectHeapList<ADSetting> adSettings, Enum.AdSyncMode adSyncMode);
        bool UpdateFailDomain(SmallObjectHeapList<string> failDomains, ADSetting adSetting);
        bool UpdateToJournal(int status, string remark);

        /// <summary>
        /// The strings that the Tuple form of CheckDomainByAdSetting returns as its second item
        /// come back here through the out parameter instead.
        /// </summary>
        SmallObjectHeapList<ADDomainRecord> GetAllServersInForest(ADSetting setting, out SmallObjectHeapList<string> failDomainNames);
        /// <summary>
        /// The log delegate takes a DateTime and three ints ahead of the string, matching the
        /// parameter order of the Action.
        /// </summary>
        bool GetAndUpdateAllSitesInForest(IEnumerable<ADSetting> settings, Func<ADSetting, SmallObjectHeapList<ADSiteRecord>, bool> updateMethod, Action<DateTime, int, int, int, string> logMethod);
        bool GetAndUpdateAllUserFromGC(IEnumerable<ADSetting> settings, bool enabledOnly, SmallObjectHeapDictionary<String, SmallObjectHeapDictionary<String, String>> domainNetBIOSNameDic, 
            Func<ADSetting, SmallObjectHeapList<ADUserInfo>, string, bool> updateMethod, Action<DateTime, int, int, int, string> logMethod);
        IEnumerable<ADGroupObj> GetAllGroupAndMember(ADSetting setting);
        SmallObjectHeapDictionary<String, String> CollectDomainName2NetBiosName(ADSetting setting);
        Tuple<bool, SmallObjectHeapDictionary<string, ADOuComputerRecord>, SmallObjectHeapDictionary<string, ADOuTreeRecord>, int> GetOUAndMachine(ADSetting setting, int nestedSetIndex);

        /// <summary>
        /// Takes the overall sync flag together with both the original settings and the settings
        /// used during the sync, and returns a list of settings.
        /// </summary>
        SmallObjectHeapList<ADSetting> CheckSyncedResult(bool syncResult, IEnumerable<ADSetting> originalAdSetting, IEnumerable<ADSetting> domainSettingsForSyncProcess);
    }

    public enum CALLEDOR_AD_PROXY_ADDRESS_TYPE
    {
        _UNKNOWN = 0,
        _SMTP,      // X500/smtp   
        _smtp,      // smtp
        _sip,       // sip address
        _MS,        // MSMail/MS	
        _CCMAIL,    // CCMail/cc	
        _NOTES,     // Lotus Notes
        _GWISE,     // GroupWise	
        _X400,      // X400	Normal X400
        _UPN        // User Principal Name/upn
    }

    public enum CALLEDOR_AD_USER_TYPE
    {
        _UNKNOWN = 0,  // no telephonenumber in the user object
        _MANAGER = 1,
        _NON_MANAGER = 2
    }

    #region Journal
    enum syncJournalStatus
    {
        getAllDomain = 1,
        syncOU,
        syncSite,
        syncUser,
        syncGroup
    }
    #endregion

    // Enum use number instead of string.
    public enum ADSettingType
    {
        /// <summary>
        /// Numbering starts at 1, so default(ADSettingType), which is 0, matches no named member.
        /// </summary>
        AD_ADSERVER = 1,
        AD_OSCESERVER = 2,
        AD_DSMSERVER = 3
    }

    #region Result of synchronization
    public enum SyncFailType
    {
        None = -1,
        Success = 0,
        Fail,
        Abort,
        /// <summary>
        /// NoFailType aliases Success (0), and the members after it keep counting from there.
        /// OUTreeSyncFail therefore gets 1 and Partially gets 2, the same values as Fail and Abort,
        /// so casts and switches cannot tell these pairs apart.
        /// </summary>
        NoFailType = Success,
        OUTreeSyncFail,
        Partially
    }
    #endregion

    /// <summary>
    /// The current synchronization status. According to the status, we will rollback the result or generate the journal records.
    /// This is mainly on syncing process but no on connecting process. 
    /// </summary>
    #region Status of sync result
    public enum SyncStatus
    {
        /// <summary>
        /// The members run from 0 to 5 in the order listed. The name Unkonw is spelled this way in
        /// the code.
        /// </summary>
        Unkonw = 0,
        Init,
        Fail,
        Done,
        Partial,
        Success
    }
    #endregion
    

}
