using System;
using System.DirectoryServices;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ADServices.Enum
{
    public enum AdSyncMode
    {
        UnKnown = -1,
        Agent = 0,
        Direct = 1,
        Tool = 2
    }


    /// <summary>
    /// Combined members are bitwise ORs: LDAP|SSL is 0x5 and GC|SSL is 0x6.
    /// </summary>
    [Flags]
    public enum ADServiceConnectType
    {
        None = 0x0,
        /// <summary>
        /// (0x0001) 
        /// </summary>
        AD_CONNECT_TYPE_LDAP = 0x0001,

        /// <summary>
        /// (0x0002) 
        /// </summary>
        AD_CONNECT_TYPE_GC = 0x0002,

        /// <summary>
        /// (0x0004) 
        /// </summary>
        AD_CONNECT_TYPE_SSL = 0x0004,

        /// <summary>
        /// (0x0005)
        /// </summary>
        AD_CONNECT_TYPE_LADP_SSL = AD_CONNECT_TYPE_LDAP | AD_CONNECT_TYPE_SSL,

        /// <summary>
        /// (0x0006)
        /// </summary>
        AD_CONNECT_TYPE_GC_SSL = AD_CONNECT_TYPE_GC | AD_CONNECT_TYPE_SSL,

        // Other names the code uses for the same values.
        AD_CONNECT_TYPE_None = None,
        AD_CONNECT_TYPE_LDAP_SSL = AD_CONNECT_TYPE_LADP_SSL,
        /// <summary>
        /// Plain and AD_CONNECT_TYPE_None are 0, so HasFlag(Plain) is true for every value. Test
        /// for plain with equality.
        /// </summary>
        Plain = None,
        SSL = AD_CONNECT_TYPE_SSL
    }

    enum SyncJournalStatus
    {
        syncNetBIOSName = 1,
        getDomainInformation,
        syncOU,
        syncSite,
        syncUser,
        syncGroup,
        syncFailDomain
    }

    /// <summary>Steps of a sync from domain controllers, in the order they run (ADSyncUtility).</summary>
    enum SyncStep
    {
        /// <summary>
        /// Numbering starts at 0, unlike SyncJournalStatus, which starts at 1.
        /// </summary>
        CollectDomainName2NetBiosName = 0,
        SyncADOuAndMachineBySettings,
        SyncADSiteBySettings,
        SyncADUserBySettings,
        SyncADGroupAndMemberBySettings
    }

    enum DomainRecordFileNamePrefix
    {
        /// <summary>
        /// ToString() yields the member name with its trailing underscore, so renaming a member
        /// changes that text.
        /// </summary>
        ADDomainRecords_,
        ADFailDomainRecords_
    }
}
