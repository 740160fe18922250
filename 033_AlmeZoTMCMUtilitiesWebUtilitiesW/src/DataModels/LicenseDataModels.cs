/*
 * Defines the objects that the license API turns into JSON: one product's license details, a
 * container for two products plus an online link, a shared meta block, and one response type for
 * each operation. LicenseDataModels only encloses these nested types.
 */
using System;

namespace AlmeZo.TMCM.Utilities.WebUtilities.WebAPILicenseUtility.DataModels
{
    public class LicenseDataModels
    {
        #region Data model

        /// <summary>
        /// When built by LicenseReturnCodeUtility.CreateMeta, Result is "1" or "0" and ErrorCode is
        /// the numeric error value as text.
        /// </summary>
        public class GeneralMeta
        {
            public string Result { get; set; }
            public string ErrorCode { get; set; }
            public string ErrorMsg { get; set; }
        }

        /// <summary>
        /// Holds one product's license state. IsExpired and IsInGrace are 0/1 flags. PRStatus stays
        /// PRState.Unknown until a caller sets it.
        /// </summary>
        public class LicenseInfo
        {
            public string Product { get; set; }
            public string Version { get; set; }
            public string Status { get; set; }
            public string ActivationCode { get; set; }
            public string ExpirationDate { get; set; }
            public int IsExpired { get; set; }
            public int IsInGrace { get; set; }
            public int BeforeExpiredDays { get; set; }
            private PRState m_PRStatus = PRState.Unknown;
            public PRState PRStatus
            {
                get { return m_PRStatus; }
                set { m_PRStatus = value; }
            }

        }

        public class TMCMLicenseInfo
        {
            public LicenseInfo TMCM { get; set; }
            public LicenseInfo DDCloud { get; set; }
            public string OnlineLink { get; set; }
        }

        #endregion
        #region Response Model
        /// <summary>
        /// The constructor creates Data and Meta up front, so callers can assign nested fields
        /// directly. The other two response types have no such constructor, so their Data and Meta
        /// stay null until set.
        /// </summary>
        public class LicenseInfoResponse
        {
            public LicenseInfoResponse()
            {
                Data = new LicenseDataModels.TMCMLicenseInfo();
                Meta = new LicenseDataModels.GeneralMeta();
            }
            public LicenseDataModels.TMCMLicenseInfo Data { get; set; }
            public LicenseDataModels.GeneralMeta Meta { get; set; }
        }

        public class ActivateACKeyResponse
        {
            public class ActivateACKeyResponseData
            {
                public string PRErrorCode { get; set; }
            }
            public ActivateACKeyResponseData Data { get; set; }
            public LicenseDataModels.GeneralMeta Meta { get; set; }

        }

        public class UpdateLicenseResponse
        {
            public class UpdateLicenseResponseData
            {
                /// <summary>
                /// Both products use this type, and PRErrorCode holds the numeric PR result as
                /// text.
                /// </summary>
                public class UpdateLicenseStatus
                {
                    public string PRErrorCode { get; set; }
                }
                public UpdateLicenseStatus TMCM { get; set; }
                public UpdateLicenseStatus DDCloud { get; set; }
            }
            public UpdateLicenseResponseData Data { get; set; }
            public LicenseDataModels.GeneralMeta Meta { get; set; }
        }
        #endregion
    }
}
