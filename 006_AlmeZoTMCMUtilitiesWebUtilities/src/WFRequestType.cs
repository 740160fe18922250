/*
 * Assigns explicit numbers to request kinds, grouped in ranges: 0 to 10, 101 to 110, 200 to 206,
 * the 300s, 501 and 502, the 950s, 988 to 999, the 1000s, 1100s and 1200s, then 1300 and 2000.
 * Every value is distinct, and declaration order does not follow numeric order.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum WFRequestType
    {
        CMScope = 0,
        ThreatStatistic = 1,
        ActiveRoamingClient = 2,
        TopXThreat = 3,
        ApplicationCompliance = 4,
        ComponentCompliance = 5,
        /// <summary>
        /// The number 6 is skipped, going from 5 straight to 7.
        /// </summary>
        ApplicationServerStatus = 7,
        ApplicationStatus = 8,
        TopXThreatTrail = 9,
        ThreatDistributedTrail = 10,
        AntiVirusSummary = 101,
        SpywareSummary = 102,
        ContentSecuritySummary = 103,
        WebSecuritySummary = 104,
        NetworkVirusSummary = 105,
        ViolationStatus = 106,
        PersonalFirewallSummary = 107,
        UserThreatDetection = 108,
        EndpointThreatDetection = 109,
        TmcmCriticalEvents = 110,
        FRSMalwareDetection = 200,
        WRSTopBadActors = 201,
        WRSTopTargetedVictims = 202,
        ERSSpamSourceMap = 203,
        FRSTopMalwareDetection = 204,
        SPNThreatStatistic = 205,
        SPNComponentCompliance = 206,
        ADWidget = 300,
        SCloudTreeWidget = 301,
        PolicyResult = 501,
        QuickLaunchResult = 502,
        ViolationCnt = 999,
        TemplateMatch = 998,
        TopViolators = 997,
        /// <summary>
        /// This run counts down from 999 to 988; 992 is assigned near the end of the enum.
        /// </summary>
        ViolationCntByChannel = 996,
        TopTemplateByChannel = 995,
        TemplateMatchByChannel = 994,
        TopViolatorsByChannel = 993,
        TemplateMatchByTemplate = 991,
        TopChannelByTemplate = 990,
        ViolationCntByTemplate = 989,
        TopViolatorsByTemplate = 988,
        TopViolationPolicy = 1000,
        /// <summary>
        /// These 950s come after 1000 in the source, so sorting by value reorders the members.
        /// </summary>
        SensitiveFilesOverTime = 950,
        TopSensitiveFilesDetected = 951,
        TopSensitiveMachines = 952,
        TopTemplateMatches = 953,
        GetRuleList = 954,
        DLPIncidentJobWidget = 1001,
        /// <summary>
        /// 1002 is not assigned between 1001 and 1003.
        /// </summary>
        TrendOverTime = 1003,
        UserStatusBySeverity = 1004,
        GetIncidentList = 1005,
        GetIncidentDetail = 1006,
        AddFileDownloadLog = 1007,
        ChangeIncidentStatus = 1008,
        UpdateFileDownloadResult = 1009,
        CnCEvents = 1100,
        CnCGetEventListOperation = 1101,
        CnCObjectConnectTrendOvertime = 1102,
        CnCGetHostListOperation = 1103,

        CnCTotalCount = 1111,

        SuspiciousObjectList = 1120,
        ServerStatus = 1200,
        QueryCompromisedHostLogSummary = 1201,
        QueryCompromisedHostLogDetail = 1202,

        QueryPotentialCompromisedHostWidget = 1300,

        WidgetResource = 2000,
        GetChannelList = 992,
        /// <summary>
        /// 799 falls between the 500s and the 950s, apart from every other range.
        /// </summary>
        CheckSt = 799
    }
}
