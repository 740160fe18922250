/*
 * Declares the classes XmlSerializer maps to a nested product description, plus two flat records.
 * The XML tree goes ProductInfos to ProductInfo, ProductVersionInfo, LicenseInfo, PR_Slot,
 * ProductProfile and ProfileItem, and each level holds its values as XML attributes.
 * LicenseProfile and ServerInfo carry no XML mapping attributes and are not referenced by the tree
 * classes.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace QuariVo
{
    public class ProductInfos
    {
        /// <summary>
        /// A list marked XmlElement is written as repeated ProductInfo elements directly inside the
        /// root, with no wrapper element, so &lt;ProductInfos&gt;&lt;ProductInfo
        /// Type="x"/&gt;&lt;ProductInfo Type="y"/&gt;&lt;/ProductInfos&gt; gives two items.
        /// </summary>
        [XmlElement("ProductInfo")]
        public List<ProductInfo> productInfos
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Type and Category are read from attributes; an attribute left out leaves its property null.
    /// </summary>
    public class ProductInfo
    {
        [XmlAttribute]
        public string Type
        {
            get;
            set;
        }

        [XmlAttribute]
        public string Category
        {
            get;
            set;
        }

        [XmlElement("ProductVersionInfo")]
        public List<ProductVersionInfo> productVersionInfos
        {
            get;
            set;
        }
    }

    public class ProductVersionInfo
    {
        [XmlAttribute]
        public string Language
        {
            get;
            set;
        }

        [XmlAttribute]
        public string MenuVersion
        {
            get;
            set;
        }

        [XmlAttribute]
        public string TargetVersion
        {
            get;
            set;
        }

        /// <summary>
        /// A single element, so only one LicenseInfo per version entry is mapped.
        /// </summary>
        [XmlElement("LicenseInfo")]
        public LicenseInfo licenseInfo
        {
            get;
            set;
        }
    }

    public class LicenseInfo
    {
        [XmlElement("PR_Slot")]
        public List<PR_Slot> pr_Slot
        {
            get;
            set;
        }
    }

    public class PR_Slot
    {
        [XmlAttribute]
        public string SlotID
        {
            get;
            set;
        }

        [XmlElement("ProductProfile")]
        public ProductProfile productProfile
        {
            get;
            set;
        }
    }

    public class ProductProfile
    {
        [XmlElement("ProfileItem")]
        public List<ProfileItem> profileItems
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The deepest level of the tree; OSVersion, ProductCode and ApplicationCode have counterparts
    /// with the same names in LicenseProfile.
    /// </summary>
    public class ProfileItem
    {
        [XmlAttribute]
        public string OSVersion
        {
            get;
            set;
        }

        [XmlAttribute]
        public string ProductCode
        {
            get;
            set;
        }

        [XmlAttribute]
        public string ApplicationCode
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Here ProductID is an int and ProductType a string, while ServerInfo uses a string ProductID
    /// and an int ProductType; values moved between the two need converting.
    /// </summary>
    public class LicenseProfile
    {
        public int ProductID
        {
            get;
            set;
        }
        public string ProductType
        {
            get;
            set;
        }
        public string Language
        {
            get;
            set;
        }
        public string ProductVersion
        {
            get;
            set;
        }
        public string MenuVersion
        {
            get;
            set;
        }
        public string ProductCode
        {
            get;
            set;
        }
        public string ApplicationCode
        {
            get;
            set;
        }
        public string OSVersion
        {
            get;
            set;
        }
    }

    public class ServerInfo
    {
        public string ServerID
        {
            get;
            set;
        }
        public string ProductID
        {
            get;
            set;
        }
        public string ProductVersion
        {
            get;
            set;
        }
        public string MenuVersion
        {
            get;
            set;
        }
        public int ProductType
        {
            get;
            set;
        }
    }
}
