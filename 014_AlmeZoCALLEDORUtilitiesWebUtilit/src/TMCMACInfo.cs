/*
 * Holds the activation state of one key for an overall product and for three components named OPS,
 * VA and DCS. For the key and for each component it keeps separate flags and values: activated or
 * expired, trial, expired days and expiration date. Each property is a plain getter and setter
 * over its own field, and nothing checks that the flags, day counts and dates agree with one
 * another. There is no constructor, so every flag starts false, every count 0, every date
 * DateTime.MinValue and each enum at its zero value until a caller sets it. The DDCloud property
 * attaches a separate CALLEDORServiceACInfo record for the service key, and it stays null until it
 * is assigned.
 */
using System;

using AlmeZo.TMCM.Utilities.WebUtilities;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    public class TMCMACInfo
    {
        private string m_ACKey;
        private enACKeyType m_enKeyType;
        private enProductVersion m_ProductVersion;
        private bool m_bIsExpired;
        private bool m_bIsOPSActivate;
        private bool m_bIsOPSExpired;
        private bool m_bIsOPSTrialVersion;
        private bool m_bIsVAActivate;
        private bool m_bIsVAExpired;
        private bool m_bIsVATrialVersion;
        private bool m_bIsDCSActivate;
        private bool m_bIsDCSExpired;
        private bool m_bIsDCSTrialVersion;
        /// <summary>
        /// Grace-period state is kept only for the key as a whole and for OPS. VA and DCS have no
        /// grace flag of their own.
        /// </summary>
        private bool m_bIsInGracePeriod;

        private bool m_bIsOPSInGracePeriod;
        /// <summary>
        /// Day counts for the key and for each component. They are stored as given and not computed
        /// from the matching expiration dates.
        /// </summary>
        private int m_ExpiredDays;
        private int m_OPSExpiredDays;
        private int m_VAExpiredDays;
        private int m_DCSExpiredDays;
        /// <summary>
        /// Expiration dates for the key and for each component. They are independent of the
        /// IsExpired flags, which must be set separately.
        /// </summary>
        private DateTime m_ExpirationDate;
        private DateTime m_OPSExpirationDate;
        private DateTime m_VAExpirationDate;
        private DateTime m_DCSExpirationDate;

        /// <summary>
        /// Auto-property holding a separate activation record. It is null until a caller assigns
        /// one, so readers must check it before use.
        /// </summary>
        public CALLEDORServiceACInfo DDCloud
        {
            set;
            get;
        }

        public string ACKey
        {
            set { m_ACKey = value; }
            get { return m_ACKey; }
        }

        public enACKeyType ACType
        {
            set { m_enKeyType = value; }
            get { return m_enKeyType; }
        }

        /// <summary>
        /// Refers to the key as a whole. Each component has its own expired flag below, and nothing
        /// combines the two.
        /// </summary>
        public bool IsExpired
        {
            set { m_bIsExpired = value; }
            get { return m_bIsExpired; }
        }

        public enProductVersion ProductVersionType
        {
            set { m_ProductVersion = value; }
            get { return m_ProductVersion; }
        }

        public bool IsOPSActivate
        {
            set { m_bIsOPSActivate = value; }
            get { return m_bIsOPSActivate; }
        }

        public bool IsOPSExpired
        {
            set { m_bIsOPSExpired = value; }
            get { return m_bIsOPSExpired; }
        }

        public bool IsInGracePeriod
        {
            set { m_bIsInGracePeriod = value; }
            get { return m_bIsInGracePeriod; }
        }

        public bool IsOPSInGracePeriod
        {
            set { m_bIsOPSInGracePeriod = value; }
            get { return m_bIsOPSInGracePeriod; }
        }

        public bool IsOPSTrialVersion
        {
            set { m_bIsOPSTrialVersion = value; }
            get { return m_bIsOPSTrialVersion; }
        }

        public bool IsVAActivate
        {
            set { m_bIsVAActivate = value; }
            get { return m_bIsVAActivate; }
        }

        public bool IsVAExpired
        {
            set { m_bIsVAExpired = value; }
            get { return m_bIsVAExpired; }
        }

        public bool IsVATrialVersion
        {
            set { m_bIsVATrialVersion = value; }
            get { return m_bIsVATrialVersion; }
        }

        public bool IsDCSActivate
        {
            set { m_bIsDCSActivate = value; }
            get { return m_bIsDCSActivate; }
        }

        public bool IsDCSExpired
        {
            set { m_bIsDCSExpired = value; }
            get { return m_bIsDCSExpired; }
        }

        public bool IsDCSTrialVersion
        {
            set { m_bIsDCSTrialVersion = value; }
            get { return m_bIsDCSTrialVersion; }
        }

        /// <summary>
        /// Despite the Get prefix, these are read-write properties, not methods. Each one simply
        /// stores and returns its own field.
        /// </summary>
        public int GetExpiredDays
        {
            set { m_ExpiredDays = value; }
            get { return m_ExpiredDays; }
        }

        public int GetOPSExpiredDays
        {
            set { m_OPSExpiredDays = value; }
            get { return m_OPSExpiredDays; }
        }

        public int GetVAExpiredDays
        {
            set { m_VAExpiredDays = value; }
            get { return m_VAExpiredDays; }
        }

        public int GetDCSExpiredDays
        {
            set { m_DCSExpiredDays = value; }
            get { return m_DCSExpiredDays; }
        }

        /// <summary>
        /// Refers to the key as a whole. OPSExpirationDate, VAExpirationDate and DCSExpirationDate
        /// below hold the per-component dates.
        /// </summary>
        public DateTime ExpirationDate
        {
            set { m_ExpirationDate = value; }
            get { return m_ExpirationDate; }
        }

        public DateTime OPSExpirationDate
        {
            set { m_OPSExpirationDate = value; }
            get { return m_OPSExpirationDate; }
        }

        public DateTime VAExpirationDate
        {
            set { m_VAExpirationDate = value; }
            get { return m_VAExpirationDate; }
        }

        public DateTime DCSExpirationDate
        {
            set { m_DCSExpirationDate = value; }
            get { return m_DCSExpirationDate; }
        }

    }
}
