using System;

namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    [Flags]
    public enum NodeFilterType
    {
        None = 0,

        OSCEDomain = 1,

        OSCEClient = 2,

        Abnormal = 4,

        Domain = 8,

        Client = 16,

        /// <summary>
        /// Min and WebService are combinations of the single flags, e.g. Min is 2 | 16 = 18.
        /// </summary>
        Min = (OSCEClient | Client),

        WebService = (Abnormal | Client),

        // The name 064 (WidgetSettingReplicator) filters the source account's folder (group) nodes by.
        GROUP_RESOURCE = Domain
    }
}
