/*
 * Holds the data for one activation key: the key text, its status, type, expiration date, counts,
 * product code, names and description, plus a list of related-product entries. Every field is set
 * by Init, so a new instance starts as an empty, invalid key with no products. Callers then fill
 * it through the property setters and append related products one at a time with AddProductInfo.
 * The list is only exposed through a getter, so it is created once per instance and never
 * replaced.
 */
using System;
using System.Collections.Generic;

using AlmeZo.TMCM.Utilities.WebUtilities;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    public class ACInfo
    {
        private string m_strACKey;
        private PRState m_enStatus;
        private enACKeyType m_enKeyType;
        private DateTime m_ExpirationDate;
        private int m_iCount;
        private string m_ProductCode;
        private string m_APName;
        private string m_OSVersion;
        private string m_Description;

        private int m_iSeatCount;
        private int m_GracePeriod;
        /// <summary>
        /// Created in Init and never reassigned, so ProductInfo and AddProductInfo always work on
        /// the same list.
        /// </summary>
        private List<ACRelativeProductInfo> m_relativeProductInfo;

        public string ACKey
        {
            get { return m_strACKey; }
            set { m_strACKey = value; }
        }

        public PRState KeyStatus
        {
            get { return m_enStatus; }
            set { m_enStatus = value; }
        }

        public enACKeyType KeyType
        {
            get { return m_enKeyType; }
            set { m_enKeyType = value; }
        }

        public DateTime ExpirationDate
        {
            get { return m_ExpirationDate; }
            set { m_ExpirationDate = value; }
        }

        public int ProductCount
        {
            get { return m_iCount; }
            set { m_iCount = value; }
        }

        public string ProductCode
        {
            get { return m_ProductCode; }
            set { m_ProductCode = value; }
        }

        public string APName
        {
            get { return m_APName; }
            set { m_APName = value; }
        }


        public string OSVersion
        {
            get { return m_OSVersion; }
            set { m_OSVersion = value; }
        }


        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        /// <summary>
        /// No setter: callers cannot swap the list, but the returned list can still be changed
        /// directly.
        /// </summary>
        public List<ACRelativeProductInfo> ProductInfo
        {
            get { return m_relativeProductInfo; }
        }

        public int SeatCount
        {
            get { return m_iSeatCount; }
            set { m_iSeatCount = value; }
        }

        public int GracePeriod
        {
            get { return m_GracePeriod; }
            set { m_GracePeriod = value; }
        }

        /// <summary>
        /// Sets a known starting state: the key is treated as INVALID with type NONE until a caller
        /// sets otherwise.
        /// </summary>
        private void Init()
        {
            m_strACKey = "";
            m_enStatus = PRState.INVALID;
            m_enKeyType = enACKeyType.NONE;
            // Defaults to the local time when the object is built, not to an empty date, so an
            // unset expiration looks current rather than missing.
            m_ExpirationDate = DateTime.Now;
            m_relativeProductInfo = new List<ACRelativeProductInfo>();
            m_iCount = 0;
            m_ProductCode = "";
            m_APName = "";
            m_OSVersion = "";
            m_Description = "";
            m_iSeatCount = 0;
            m_GracePeriod = 0;
        }

        public ACInfo()
        {
            Init();
        }

        /// <summary>
        /// Appends without any check, so duplicates and null entries are stored as given.
        /// </summary>
        public void AddProductInfo(ACRelativeProductInfo productInfo)
        {
            m_relativeProductInfo.Add(productInfo);
        }
    }
}
