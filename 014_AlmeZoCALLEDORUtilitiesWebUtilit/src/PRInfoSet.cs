  /*
   * Holds license state with no logic of its own: a key, overall enterprise, trial, expiry and
   * grace flags, and per-service OPS, VA and DCS flags, day counts and dates, plus a nested
   * DDCloud entry.
   */
  using System;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    /// <summary>
    /// As a struct it is copied on assignment, so changing a copy leaves the source unchanged.
    /// </summary>
    public struct PRInfoSet
    {
        public string m_ACKey;
        public bool bIsEnterpriseVersion;
        public bool bIsTrialVersion;
        public bool bIsExpired;
        public bool bIsInGrace;
        public bool bOPSActivate;
        public bool bOPSExpired;
        public bool bIsOPSInGrace;
        public bool bOPSTrialVersion;
        public bool bVAActivate;
        public bool bVAExpired;
        public bool bVATrialVersion;
        public bool bDCSActivate;
        public bool bDCSExpired;
        public bool bDCSTrialVersion;
        public int nExpiredDays;
        public int nOPSExpiredDays;
        public int nVAExpiredDays;
        public int nDCSExpiredDays;
        /// <summary>
        /// An unset date stays at DateTime.MinValue, and an unset m_ACKey stays null.
        /// </summary>
        public DateTime ExpirationDate;
        public DateTime OPSExpirationDate;
        public DateTime VAExpirationDate;
        public DateTime DCSExpirationDate;
        public ServicePRInfo DDCloud;
    }
}
