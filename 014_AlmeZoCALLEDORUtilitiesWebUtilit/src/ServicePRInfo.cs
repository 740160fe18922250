using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    /// <summary>
    /// to record the PR result of service node (such as Smart protection server, Deep security (virtual appliance) etc.)
    /// </summary>
    public class ServicePRInfo
    {
        /// <summary>
        /// has this service activited or not
        /// </summary>
        public bool IsActivated { get; set; }

        public string ACKey { get; set; }

        /// <summary>
        /// is enterprise version or not 
        /// </summary>
        public bool IsEnterpriseVersion { get; set; }

        /// <summary>
        /// is trial version or not 
        /// </summary>
        public bool IsTrialVersion { get; set; }

        /// <summary>
        /// is expired or not 
        /// </summary>
        public bool IsExpired { get; set; }

        /// <summary>
        /// is in grace period or not
        /// </summary>
        public bool IsInGracePeriod { get; set; }

        /// <summary>
        /// Days before expiration
        /// </summary>
        public int DaysBeforeExpiration { get; set; }

        /// <summary>
        /// expire date
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Until a caller sets them, every flag is false, DaysBeforeExpiration is 0 and
        /// ExpirationDate is DateTime.MinValue.
        /// </summary>
        public ServicePRInfo()
        {
        }
    }
}
