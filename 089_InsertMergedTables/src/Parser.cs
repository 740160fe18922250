/*
 * Reads three XML files into flat arrays of small record classes. XmlFileParser stores a path and
 * loads the XmlDocument lazily on the first ParseFile call, which every public query makes first,
 * so each instance reads its file once and reuses it. IDMappingParser resolves product types and
 * categories from mapping tables, and StringTableParser returns display names for one language.
 * ProductInfoParser flattens product, version and slot elements into one record per slot. A
 * missing required attribute surfaces as NullReferenceException, because the attribute lookup
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace InsertMergedTables
{
    public abstract class XmlFileParser
    {
        private string m_filePath = string.Empty;

        protected XmlDocument m_xmlDoc;

        public XmlFileParser(string filePath)
        {
            m_filePath = filePath;
        }

        protected void ParseFile()
        {
            // Loading is skipped once m_xmlDoc is set, so later queries on the same instance see
            // the file as it was at first load.
            if (m_xmlDoc == null)
            {
                m_xmlDoc = new XmlDocument();
                m_xmlDoc.Load(m_filePath);
            }
        }
    }

    public class IDMappingParser : XmlFileParser
    {
        /// <summary>
        /// Returned by GetProductType when no map item matches; it is also the initial value of the
        /// ProductIDMapItem fields.
        /// </summary>
        public const int PRODUCT_ID_NOT_FOUND = -1;

        public IDMappingParser(string filePath)
            :base(filePath)
        {

        }

        public ProductIDMapItem[] GetIDMapItems(string category, string mappingTlbName, string aliasNameCategory)
        {
            ParseFile();
            // Maps the Name of each item in the alias table to its numeric ID; a duplicate Name
            // makes Add throw ArgumentException.
            Dictionary<string, int> aliasNames = new Dictionary<string, int>();
            List<ProductIDMapItem> products = new List<ProductIDMapItem>();
            string aliasNameXPath = string.Format("/IDMapping/Category[@Type='{0}']/IDMappingTable[@Name='{1}']/MapItem",
                                                  category, aliasNameCategory);
            foreach (XmlNode aliasNameNode in m_xmlDoc.SelectNodes(aliasNameXPath))
            {
                aliasNames.Add(aliasNameNode.Attributes["Name"].Value, Convert.ToInt32(aliasNameNode.Attributes["ID"].Value)); 
            }

            string xpath = string.Format("/IDMapping/Category[@Type='{0}']/IDMappingTable[@Name='{1}']/MapItem",
                                         category, mappingTlbName);
            foreach (XmlNode prodNode in m_xmlDoc.SelectNodes(xpath))
            {
                var product = new ProductIDMapItem();
                // Convert.ToInt32 throws FormatException for a non-numeric ID.
                product.productType = Convert.ToInt32(prodNode.Attributes["ID"].Value);
                string productAliasName = prodNode.Attributes["AliasName"].Value;
                // Items whose AliasName is not in the alias table get category 0, not
                // PRODUCT_ID_NOT_FOUND. For example, an alias item Name="A" ID="5" and a mapping
                // item ID="12" AliasName="A" give type 12 and category 5; with AliasName="B" they
                // give type 12 and category 0.
                product.productCategory = aliasNames.ContainsKey(productAliasName) ? aliasNames[productAliasName] : 0;
                products.Add(product);
            }

            return products.ToArray();
        }

        public int GetProductType(string category, string mappingTlbName, string symbolicName)
        {
            ParseFile();
            string xpath = string.Format("/IDMapping/Category[@Type='{0}']/IDMappingTable[@Name='{1}']/MapItem[@Name='{2}']",
                                         category, mappingTlbName, symbolicName);
            // SelectSingleNode returns the first match, so when several items share the name only
            // the first ID is used.
            XmlNode node = m_xmlDoc.SelectSingleNode(xpath);

            if (node != null)
            {
                return Convert.ToInt32(node.Attributes["ID"].Value);
            }
            return PRODUCT_ID_NOT_FOUND;
        }

        public class ProductIDMapItem
        {
            public int productType = PRODUCT_ID_NOT_FOUND;
            public int productCategory = PRODUCT_ID_NOT_FOUND;
        }
    }

    public class StringTableParser : XmlFileParser
    {
        public StringTableParser(string filePath)
            :base(filePath)
        {

        }

        public ProductNames[] GetProductNames(string lang, string category, string productID)
        {
            ParseFile();
            List<ProductNames> productNames = new List<ProductNames>();
            string xpath = string.Format("/StringTables/Language[@Type='{0}']/Category[@Type='{1}']/StringTable[@Name='{2}']/String",
                                         lang, category, productID);

            // Each String element yields one record. Its ID attribute becomes the symbolic name
            // used to look up the product type, and DisplayName becomes the localized text.
            foreach (XmlNode node in m_xmlDoc.SelectNodes(xpath))
            {
                var prodName = new ProductNames();
                prodName.displayName = node.Attributes["DisplayName"].Value;
                prodName.symbolicName = node.Attributes["ID"].Value;
                productNames.Add(prodName);
            }

            return productNames.ToArray();
        }

        public class ProductNames
        {
            public string displayName = string.Empty;
            public string symbolicName = string.Empty;
        }
    }

    public class ProductInfoParser : XmlFileParser
    {
        public ProductInfoParser(string filePath)
            :base(filePath)
        {

        }

        public ProductInfo[] GetProductInfos()
        {
            ParseFile();
            List<ProductInfo> productInfos = new List<ProductInfo>();

            foreach (XmlNode prodInfo in m_xmlDoc.SelectNodes("/ProductInfos/ProductInfo"))
            {
                string symbolicName = string.Empty;
                // Type is optional; without it, the slots are recorded with an empty symbolic
                // name.
                if (prodInfo.Attributes["Type"] != null)
                {
                    symbolicName = prodInfo.Attributes["Type"].Value;
                }

                foreach (XmlNode productVersionInfo in prodInfo.SelectNodes("ProductVersionInfo"))
                {
                    string prodVersion = productVersionInfo.Attributes["TargetVersion"].Value;
                    string menuVersion = productVersionInfo.Attributes["MenuVersion"].Value;
                    // Command flags are gathered per ProductVersionInfo and shared by all of its
                    // slots.
                    int commandType = NOT_SUPPORT;

                    foreach (XmlNode commandItem in productVersionInfo.SelectNodes("CommandInfo/CommandItem"))
                    {
                        switch (commandItem.Attributes["Command"].Value)
                        {
                            case "MU_CMD_PR_RENEW_REQUEST":
                                // The bit test adds each flag at most once, so the commands RENEW,
                                // DEPLOY, RENEW give 0 + 1 + 2 = 3. Unrecognized commands leave
                                // the value unchanged.
                                if ((commandType & RENEW_COMMAND) != RENEW_COMMAND)
                                {
                                    commandType += RENEW_COMMAND;
                                }
                                break;
                            case "MU_CMD_PR_DEPLOY_REQUEST":
                                if ((commandType & REACTIVATE_COMMAND) != REACTIVATE_COMMAND)
                                {
                                    commandType += REACTIVATE_COMMAND;
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // One ProductInfo is produced per PR_Slot, not per product, so a version
                    // element with no slots contributes nothing.
                    foreach (XmlNode licenseInfo in productVersionInfo.SelectNodes("LicenseInfo/PR_Slot"))
                    {
                        ProductInfo prodInfoItem = new ProductInfo();
                        prodInfoItem.productVersion = prodVersion;
                        prodInfoItem.menuVersion = menuVersion;
                        prodInfoItem.symbolicName = symbolicName;
                        // A fresh GUID identifies each slot record and is copied into each of its
                        // profiles, which Executor then writes with the same @strID.
                        prodInfoItem.guid = Guid.NewGuid().ToString();
                        prodInfoItem.slotID = licenseInfo.Attributes["SlotID"].Value;
                        prodInfoItem.commandType = commandType;
                        prodInfoItem.profileInfos = new List<LicenseProfileInfo>();

                        foreach (XmlNode profileItem in licenseInfo.SelectNodes("ProductProfile/ProfileItem"))
                        {
                            LicenseProfileInfo profInfo = new LicenseProfileInfo();
                            profInfo.guid = prodInfoItem.guid;
                            profInfo.productCode = profileItem.Attributes["ProductCode"].Value;
                            profInfo.applicationCode = profileItem.Attributes["ApplicationCode"].Value;
                            profInfo.osVersion = profileItem.Attributes["OSVersion"].Value;

                            prodInfoItem.profileInfos.Add(profInfo);
                        }

                        productInfos.Add(prodInfoItem);
                    }


                }
            }

            return productInfos.ToArray();
        }

        public class LicenseProfileInfo
        {
            public string guid = string.Empty;
            public string productCode = string.Empty;
            public string applicationCode = string.Empty;
            public string osVersion = string.Empty;
        }

        public class ProductInfo
        {
            public string symbolicName = string.Empty;
            public string productVersion = string.Empty;
            public string menuVersion = string.Empty;
            public string guid = string.Empty;
            public string slotID = string.Empty;
            public int commandType;
            /// <summary>
            /// Null until GetProductInfos assigns a list.
            /// </summary>
            public List<LicenseProfileInfo> profileInfos;
        }

        /// <summary>
        /// Flag values that are combined into ProductInfo.commandType.
        /// </summary>
        private const int NOT_SUPPORT = 0;
        private const int RENEW_COMMAND = 1;
        private const int REACTIVATE_COMMAND = 2;
        private const int BOTH_COMMAND = RENEW_COMMAND + REACTIVATE_COMMAND;
    }
}
