/*
 * Describes one related product under an activation key: entity name, description, numeric product
 * type, version string, expiry date and license state. There is no constructor or initializer, so
 * unset strings are null, ProductType is 0, ExpiredDate is DateTime.MinValue, and LicenseState is
 * the zero value of PRState. ACInfo collects these through AddProductInfo.
 */
using System;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

using AlmeZo.TMCM.Utilities.WebUtilities;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    public class ACRelativeProductInfo
    {
        private string m_strEntityName;
        private int m_iProductType;
        private string m_strProductVersion;
        private DateTime m_dtExpiredDate;
        private string m_strDescription;
        private PRState m_enState;

        public string EntityName
        {
            get { return m_strEntityName; }
            set { m_strEntityName = value; }
        }

        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = value; }
        }

        /// <summary>
        /// A plain integer, not an enum, so any value is accepted.
        /// </summary>
        public int ProductType
        {
            get { return m_iProductType; }
            set { m_iProductType = value; }
        }

        public string ProductVersion
        {
            get { return m_strProductVersion; }
            set { m_strProductVersion = value; }
        }

        public DateTime ExpiredDate
        {
            get { return m_dtExpiredDate; }
            set { m_dtExpiredDate = value; }
        }

        public PRState LicenseState
        {
            get { return m_enState; }
            set { m_enState = value; }
        } 
    }
}
