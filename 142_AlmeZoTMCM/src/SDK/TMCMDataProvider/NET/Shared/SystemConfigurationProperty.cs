namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    /// <summary>
    /// Explicit values keep each property's stored key stable.
    /// </summary>
    public enum SystemConfigurationProperty
    {
        MaxSMTPReportKBSize = 0,
        IGServer = 1,
        IGAccount = 2,
        IGPassword = 3,
        ThreatConnection = 4,
        // Names the Core parts (130-135) use
        ThreatConnectFullyQualifiedDomainName = ThreatConnection,
        // Name 134 uses: the size limit of a mail attachment
        NotificationAttachmentFileSizeLimitation = MaxSMTPReportKBSize,

    }
}
