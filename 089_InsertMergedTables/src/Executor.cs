/*
 * Loads three XML files from the home directory and writes their contents into the database
 * through a TableManager. InsertMergedTables checks that all three files exist before any write.
 * It then runs the localized-name step, the product-to-category step and the slot step, in that
 * order. The name and slot steps pair symbolic product names with numeric product types through
 * the ProductTypeCategory table in IDMapping.xml, and they skip names that have no match.
 */
using System.IO;

namespace InsertMergedTables
{
    public class Executor
    {
        private TableManager m_tlbMgr = null;

        public Executor(TableManager tlbMgr)
        {
            m_tlbMgr = tlbMgr;
        }

        public void InsertMergedTables()
        {
            // AdjustPath guarantees a trailing backslash, so the file names can be appended
            // directly.
            string tmcmHomePath = AdjustPath(Global.GetTmcmHomeDirectory());
            string stringTablePath = tmcmHomePath + @"StringTable.xml";
            string idMappingTablePath = tmcmHomePath + @"IDMapping.xml";
            string productInfosPath = tmcmHomePath + @"ProductInfos.xml";

            if (!File.Exists(stringTablePath))
            {
                throw new FileNotFoundException("StringTable.xml doesn't exist");
            }

            if (!File.Exists(idMappingTablePath))
            {
                throw new FileNotFoundException("IDMapping.xml doesn't exist");
            }

            if (!File.Exists(productInfosPath))
            {
                throw new FileNotFoundException("ProductInfos.xml doesn't exist");
            }

            InsertIntoL10NTable(stringTablePath, idMappingTablePath, Global.GetTmcmLanguage());
            InsertIntoProductToCategoryTable(idMappingTablePath);
            InsertIntoProductSlotTable(productInfosPath, idMappingTablePath);
        }

        private void InsertIntoL10NTable(string stringTablePath, string idMappingTablePath, string lang)
        {
            var stParser = new StringTableParser(stringTablePath);
            var productNames = stParser.GetProductNames(lang, "SLF_PRODUCT_TVCS", "ProductID");
            var IdMappingParser = new IDMappingParser(idMappingTablePath);
            foreach (var prodName in productNames)
            {
                int productType = IdMappingParser.GetProductType("SLF_PRODUCT_TVCS", "ProductTypeCategory", prodName.symbolicName);
                // Names with no entry in the mapping table get no L10N row.
                if (productType != IDMappingParser.PRODUCT_ID_NOT_FOUND)
                {
                    m_tlbMgr.InsertL10NTable(productType, prodName.symbolicName, prodName.displayName);
                }
            }
        }

        private void InsertIntoProductToCategoryTable(string idMappingTablePath)
        {
            var idMappingParser = new IDMappingParser(idMappingTablePath);
            var prodItems = idMappingParser.GetIDMapItems("SLF_PRODUCT_TVCS", "ProductTypeCategory", "ProductCategory");

            foreach (var prodItem in prodItems)
            {
                m_tlbMgr.InsertProductToCategoryTable(prodItem.productType, prodItem.productCategory);
            }
        }

        private void InsertIntoProductSlotTable(string productInfosPath, string idMappingTablePath)
        {
            var prodInfoParser = new ProductInfoParser(productInfosPath);
            var prodInfos = prodInfoParser.GetProductInfos();

            // Slot tables are emptied only when ProductInfos.xml yields at least one slot, so an
            // empty file leaves the existing rows in place. Once emptied, the tables are refilled
            // from the file even if no product type matches.
            if (prodInfos.Length > 0)
            {
                m_tlbMgr.TruncateSlotTables();
            }

            foreach (var prodInfo in prodInfos)
            {
                // A new parser on each iteration reloads and reparses IDMapping.xml every time,
                // because the parsed document is cached per parser instance.
                var idMappingParser = new IDMappingParser(idMappingTablePath);
                int productType = idMappingParser.GetProductType("SLF_PRODUCT_TVCS", "ProductTypeCategory", prodInfo.symbolicName);

                if (productType != IDMappingParser.PRODUCT_ID_NOT_FOUND)
                {
                    m_tlbMgr.InsertProductSlotTable(prodInfo.guid, productType, prodInfo.productVersion, prodInfo.menuVersion, prodInfo.slotID, prodInfo.commandType);

                    // Profile rows are written after their slot row and carry the same generated
                    // guid.
                    foreach (var profInfo in prodInfo.profileInfos)
                    {
                        m_tlbMgr.InsertProductSlotProfileTable(profInfo.guid, profInfo.productCode, profInfo.applicationCode, profInfo.osVersion);
                    }
                }
            }
        }

        private string AdjustPath(string path)
        {
            // An empty path throws IndexOutOfRangeException here. "D:\App" becomes "D:\App\",
            // while "D:\App\" is returned unchanged.
            if (path[path.Length - 1] != '\\')
            {
                path = path + @"\";
            }
            return path;
        }
    }
}
