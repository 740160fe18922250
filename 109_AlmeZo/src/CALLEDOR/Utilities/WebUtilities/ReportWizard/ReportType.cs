/*
 * Declares the integer enumerations used by the report wizard code for report kinds, schedules,
 * output formats, statuses and the ordered fields of profile, task, view and subscription records.
 * Nearly every member has an explicit value, so code that converts these enums to or from integers
 * depends on those numbers staying fixed. Related enums often reuse the same numbers, such as
 * ScheduleType and TirggerFrequency, or use different ones, such as OldOutputFormat and
 * OutputFormat. A cast between two enums keeps its meaning only where their numbers are shown to
 * match. The second namespace holds the trigger and time-range enums.
 */
using System;
using System.Resources;
using System.ComponentModel;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    #region Enum
    public enum ReportType
    {
        Onetime = 0, Schedule = 1
    }

    public enum ZipAttachment
    {
        UNZIP = 0, ZIP = 1,
    }

    public enum Status
    {
        Disable = 0, Enable = 1,
    }

    /// <summary>
    /// The numbers are the reverse of Status (Enable is 0 here and 1 there), so casting a Status to
    /// ProfileStatus by its integer flips its meaning.
    /// </summary>
    public enum ProfileStatus
    {
        Disable = 1, Enable = 0,
    }

    /// <summary>
    /// The numbers do not follow the order of the stages: Complete (110) is lower than Submitted
    /// (410), so a comparison with less-than or greater-than cannot be used to rank progress.
    /// </summary>
    public enum InstanceStatus
    {
        Submitted = 410,
        Accepted = 420,
        InProgress = 430,
        Complete = 110,
        Failure = 990,
    }

    public enum ProductScopeType
    {
        ProductDirectory = 1,
        InventoryViewGrouping = 2
    }

    public enum OrderType
    {
        ASC = 0, DESC = 1,
    }

    public enum NotificationType
    {
        User = 1, Group = 2,
    }

    /// <summary>
    /// The member values here differ from OutputFormat, such as HTML at 24 here and 1 there, and
    /// DOC at 14 here, where 14 is DOCX in OutputFormat. Converting between the two formats needs a
    /// lookup by name or case, not a cast.
    /// </summary>
    public enum OldOutputFormat
    {
        /// <summary>
        /// eScan report - Active X
        /// </summary>
        ActiveX = 1,

        /// <summary>
        /// Microsoft Rich Text Format (RTF)
        /// </summary>
        RTF = 4,

        /// <summary>
        /// Microsoft Word
        /// </summary>
        DOC = 14,

        /// <summary>
        /// Adobe PDF
        /// </summary>
        PDF = 31,

        /// <summary>
        /// Microsoft Excel
        /// </summary>
        XLS = 36,

        /// <summary>
        /// Crystal Reports
        /// </summary>
        RPT = 99,
        // Named by 137's report table; no part gives their numbers.
        HTML = 24, XPT = 25, Worry_Free_9_Advanced = 26, Outbreak_Prevention_Services = 27,

        /// <summary>
        ///  Unknown (990)
        /// </summary>
        Unknown = 990,
    }

    /// <summary>
    /// Each ZIP_ member is exactly 4 above its uncompressed format, for example PDF 0 and ZIP_PDF
    /// 4, or CSV 3 and ZIP_CSV 7.
    /// </summary>
    public enum OutputFormat
    {
        /// <summary>
        /// PDF
        /// </summary>
        PDF = 0,

        /// <summary>
        ///  HTML
        /// </summary>
        HTML = 1,

        /// <summary>
        ///  XML
        /// </summary>
        XML = 2,

        /// <summary>
        /// CSV
        /// </summary>
        CSV = 3,

        /// <summary>
        /// PDF in compressed format
        /// </summary>
        ZIP_PDF = 4,

        /// <summary>
        /// HTML in compressed format
        /// </summary>
        ZIP_HTML = 5,

        /// <summary>
        /// XML in compressed format
        /// </summary>
        ZIP_XML = 6,

        /// <summary>
        /// CSV in compressed format
        /// </summary>
        ZIP_CSV = 7,
        // Named by 117/137 (report delivery, report tables); no part gives their numbers.
        XLS = 8, DOC = 9, Email_PDF = 10, Email_CSV = 11, ASFF = 12, ASFF_SINGLE = 13, DOCX = 14,
        /// <summary>
        /// Unknown stays at 990, well above this run of values, so new formats can be added after
        /// MEMORY (18) without reaching it.
        /// </summary>
        CSVU = 15, XMLU = 16, HTML5 = 17, MEMORY = 18,

        /// <summary>
        ///  Unknown (990)
        /// </summary>
        Unknown = 990
    }

    public enum OutputOrientation
    {
        PORTRAIT = 0, LANDSCAPE = 1
    }

    /// <summary>
    /// The values run from 0 to 14 with no gaps, so inserting a member in the middle shifts the
    /// number of every member after it.
    /// </summary>
    public enum InstanceView
    {
        InstID = 0,
        SubID = 1,
        ReportName = 2,
        DateFrom = 3,
        DateTo = 4,
        Format = 5,
        Version = 6,
        Type = 7,
        Size = 8,
        Status = 9,
        SubmittedTime = 10,
        CompletedTime = 11,
        IsUseCalendarDay = 12,
        Location = 13,
        CanDelete = 14,
    }

    public enum GroupType
    {
        None = 0,
        /// <summary>
        /// Each value counts hours: Week is 24 * 7 = 168 and Month is 24 * 30 = 720, so Month
        /// always stands for thirty days, whatever the calendar month.
        /// </summary>
        Hour = 1, Day = 24, Week = 24 * 7, Month = 24 * 30,
        Unknown = 990
    }

    /// <summary>
    /// The numbering starts at 2, not 0, and has no gaps up to ProductScopeType at 18.
    /// </summary>
    public enum QueryInstanceInfo
    {
        ReportID = 2,
        Name = 3,
        Format = 4,
        EntityInfos = 5,

        DateFrom = 6,
        DateTo = 7,
        Issuer = 8,
        IsAttached = 9,
        Recipients = 10,
        Params = 11,

        IsSchedule = 12,
        IsCalendar = 13,
        MailSubject = 14,
        MailBody = 15,
        SubmittedTime = 16,
        Orientation = 17,
        ProductScopeType = 18
    }

    public enum SortedOn
    {
        /// <summary>
        /// No explicit values are given, so Value, Name and None are 0, 1 and 2 in the order
        /// declared.
        /// </summary>
        Value, Name, None
    }

    public enum OnetimePeriodType
    {
        /// <summary>
        /// Fixed and AllDays share the value 0, so they cannot be told apart once stored or
        /// compared as numbers, and turning 0 back into a name cannot tell which one was meant.
        /// </summary>
        Fixed = 0,
        AllDays = 0, FullHours = 1, Today = 2, AWeek = 3, TwoWeeks = 4, AMonth = 5,
        FixedCustom = 98, Custom = 99
    }

    /// <summary>
    /// The first nine members have the same names and values as ScheduleProfileTable (ReportID 0 to
    /// Format 8). From 9 on, the two differ: DateFrom is 9 here, where ScheduleProfileTable uses 9
    /// for Frequency.
    /// </summary>
    public enum OnetimeProfileTable
    {
        ReportID = 0,
        Name = 1,
        Description = 2,
        Version = 3,
        TemplateID = 4,
        CreatedDate = 5,
        NextSubmitTime = 6,
        EntityInfos = 7,
        Format = 8,
        DateFrom = 9,
        DateTo = 10,
        IsEnableAttach = 11,
        MailList = 12,
        Issuer = 13,
        IP_SettingType = 14,
        IP_FIELD_1 = 15,
        IP_FIELD_2 = 16,
        ParamTemplate = 17,
        FrequenceOption = 18
    }

    public enum ScheduleType
    {
        Onetime = 0,
        /// <summary>
        /// Daily (100), Weekly (200) and Monthly (300) have the same numbers as TirggerFrequency,
        /// so a cast between them keeps its meaning for those three. Onetime, OnceDays, Weekly2 and
        /// Once2Weeks have no TirggerFrequency member.
        /// </summary>
        Daily = 100, OnceDays = 150,
        Weekly = 200, Weekly2 = 220, Once2Weeks = 250,
        Monthly = 300,
    }

    public enum ScheduleProfileTable
    {
        ReportID = 0,
        Name = 1,
        Description = 2,
        Version = 3,
        TemplateID = 4,
        CreatedDate = 5,
        NextSubmitTime = 6,
        EntityInfos = 7,
        Format = 8,
        Frequency = 9,
        FrequencyEveryX = 10,
        FrequencyOption = 11,
        IsUseCalendarDay = 12,
        IsEnableAttach = 13,
        MailList = 14,
        Issuer = 15,
        IP_SettingType = 16,
        IP_FIELD_1 = 17,
        IP_FIELD_2 = 18,
        ParamTemplate = 19,
    }

    public enum ScheduleTaskTable
    {
        ReportID = 0,
        TemplateID = 1,
        CreatedDate = 2,
        Recurrence = 3,
        EveryX = 4,
        IssureDateInX = 5,
        StartDate = 6,
        EndDate = 7,
        SubmitDate = 8,
        LastSubmitTime = 9,
        NextSubmitTime = 10,
        IssureUser = 11,
        Format = 12,
        ParameterTemplate = 13,
        NodeInfo = 14,
        DateRangeType = 15,
        ListSubmitTimeStmp = 16,
        IsAutoPurged = 17,
        AutoPurgeNumber = 18,
        Stop = 19,
        IsUseCalendarDay = 20,
        IP_SettingType = 21,
        IP_FIELD_1 = 22,
        IP_FIELD_2 = 23,
    }

    public enum ScheduleView
    {
        ReportID = 0,
        ReportName = 1,
        Description = 2,
        Frequency = 3,
        FrequencyEveryX = 4,
        FrequencyOption = 5,
        LatestGeneratedTime = 6,
        NextSubmitTime = 7,
        Version = 8,
        Status = 9,
        CreatedDate = 10,
        CanDelete = 11,
    }

    public enum OnetimeView
    {
        ReportID = 0,
        ReportName = 1,
        Description = 2,
        DateFrom = 3,
        DateTo = 4,
        NextSubmitTime = 5,
        CompletedTime = 6,
        Version = 7,
        Format = 8,
        Size = 9,
        Status = 10,
        InstanceID = 11,
        CreatedDate = 12,
        Location = 13,
        CanDelete = 14,
    }

    public enum TemplateTable
    {
        ID = 0,
        Name = 1,
        Description = 2,
        Location = 3,
        /// <summary>
        /// Creator and Modifier both have the value 4, so they are the same member when used as a
        /// number.
        /// </summary>
        Creator = 4,
        Modifier = 4
    }

    public enum TemplateType
    {
        Custom = 0, BuiltIn = 1,
    }

    public enum TemplateVersion
    {
        CM25 = 0, CM30 = 1, CM50 = 2,
        // ASFF reports, named by 117's report delivery.
        ASFF = 3, ASFF_SINGLE = 4,
        Unknown = 99,
    }

    public enum MonthlyType
    {
        FirstDay = 1,
        FifthDay = 5,
        TenthDay = 10,
        MidDay = 15,
        TwentiethDay = 20,
        TwentyFifthDay = 25,
        /// <summary>
        /// LastDay is 32, which is outside the range 1 to 31, so it can never equal a real
        /// day-of-month number, unlike the other members, whose values are the day itself.
        /// </summary>
        LastDay = 32,
    }

    //BEG of CBRM20-6954
    public enum ShowWorldMap
    {
        /// <summary>
        /// No value is given, so this single member is 0.
        /// </summary>
        CnCDetection_TOP10CncServer,
    }

    public enum ShowSeverityIcon
    {
        /// <summary>
        /// The members are numbered 0 to 3 in the order declared, so reordering them changes their
        /// values.
        /// </summary>
        SuspiciousThreat_TOP10AffectedHost,
        SuspiciousThreat_TOP10VADetection,
        SuspiciousThreat_TOP10EngineDetection,
        SuspiciousThreat_TOP10LateralMovement,
    }
    //END of CBRM20-6954

    #region NDA
    public enum SubscriptionTable
    {
        /// <summary>
        /// The values run from 0 to 25 with no gaps. Inserting a member shifts every later number.
        /// </summary>
        ReportID = 0,
        ReportName = 1,
        RPT_Version = 2,
        CreatedDate = 3,
        LastSubmittedDate = 4,
        NextSubmitDate = 5,
        EntityInfos = 6,
        RPT_Format = 7,
        Frequency = 8,
        FrequencyEveryX = 9,
        FrequencyOption = 10,
        IsUseCalendarDay = 11,
        EnableAttachment = 12,      //CBR6 new field.
        Recipients = 13,
        Issuer = 14,
        Stop = 15,
        ExtensibleParameter = 16,
        Creator = 17,
        CascadingFlag = 18,
        DMServerID = 19,
        Description = 20,
        LatestUpdateStamp = 21,
        NotificationSubject = 22,
        NotificationBody = 23,
        RPT_Orientaion = 24,
        TargetProductScopeType = 25
    }
    #endregion

    #endregion

    // BEG of CBR20-5714
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard.Shared
{

    public enum TirggerPeriod
    {
        /// <summary>
        /// Each member's number equals the count in its name, from One (1) to Six (6).
        /// </summary>
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6
    }

    public enum TirggerFrequency
    {
        Daily = 100,
        Weekly = 200,
        Monthly = 300
    }

    public enum QueryCriteriaTimeRange
    {
        /// <summary>
        /// Most members equal their number of days, such as OneWeek 7 and TwoWeeks 14. The
        /// exceptions are OneDay (0), Today (1), OneMonth (31, next to ThirtyDays at 30) and
        /// CustomRange (99).
        /// </summary>
        OneDay = 0,
        Today = 1,
        TwoDays = 2,
        ThreeDays = 3,
        FourDays = 4,
        FiveDays = 5,
        SixDays = 6,
        OneWeek = 7,
        TwoWeeks = 14,
        ThirtyDays = 30,
        OneMonth = 31,
        CustomRange = 99
    }

    // END of CBR20-5714
}
