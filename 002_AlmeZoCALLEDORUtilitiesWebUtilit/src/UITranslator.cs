/*
 * Turns ad hoc query identifiers and values into display text from three sources: UIMetaQuery for
 * value sets and resource categories, an ID mapping table that turns numeric or string ids into
 * string ids, and a string table holding display names per category. Instances are built from
 * already loaded objects or from file paths; in the path case the string table is loaded for a
 * language that is either read from system configuration or given by the caller. Each getter falls
 * back to its input when a lookup finds nothing, so a miss yields the input rather than an empty
 * result. XML encoding is on by default and applies only to view and field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

using Microsoft.Security.Application;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// The implementation of IResultTranslator.
    /// Translate result string by string table and UI metatable. 
    /// </summary>
    public class UITranslator : IResultTranslator 
    {
        /// <summary>
        /// instances
        /// </summary>
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(UITranslator));
          
        /// <summary>
        /// data members
        /// </summary>
        private UIMetaQuery m_uiMeta;
        private IDMappingWrapper m_idMapping;
        private StringTableXmlWrapper m_strTable;
        private String m_language;
        /// <summary>
        /// SetXmlEncode changes this, and only GetViewDisplayNameById and GetFieldDisplayNameById
        /// read it.
        /// </summary>
        private bool m_bEncodeXML = true;
        
        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="uiMeta"></param>
        /// <param name="strTable"></param>
        /// <param name="idMap"></param>
        public UITranslator(UIMetaQuery uiMeta, StringTableXmlWrapper strTable, IDMappingWrapper idMap)
        {
            // Takes the resources as given without checks; m_language stays null with this
            // constructor.
            m_uiMeta = uiMeta;
            m_strTable = strTable;
            m_idMapping = idMap;
        }

        public UITranslator(string uiMetaPath,string strTablePath,string idMappingPath)
        {
            m_uiMeta = UIMetaQuery.LoadXml(uiMetaPath);
            
            // The language must be known before the string table loads, because that resource is
            // fetched for one language.
            m_language = getCodePageBySysCfg();
            m_strTable = (StringTableXmlWrapper) XmlResourceManager.GetStringTableResource(strTablePath,m_language);
            // The path-based constructors fail at construction, with the full resolved path in the
            // message, rather than on the first lookup.
            if(m_strTable == null)
            {
                throw new XmlWrapperException("Error: can't load StringTable, path="+ System.IO.Path.GetFullPath(strTablePath));
            }

            m_idMapping = (IDMappingWrapper)XmlResourceManager.GetIDMappingResource(idMappingPath);
            if (m_idMapping == null)
            {
                throw new XmlWrapperException("Error: can't load IDMapping, path=" + System.IO.Path.GetFullPath(idMappingPath));
            }
        }

        /// <summary>
        /// Same as the three-path constructor, but uses codePage instead of reading the language
        /// from system configuration.
        /// </summary>
        public UITranslator(string uiMetaPath, string strTablePath, string idMappingPath,string codePage)
        {
            m_uiMeta = UIMetaQuery.LoadXml(uiMetaPath);
            m_strTable = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(strTablePath, codePage);
            m_language = codePage;
            if (m_strTable == null)
            {
                throw new XmlWrapperException("Error: can't load StringTable, path=" + System.IO.Path.GetFullPath(strTablePath));
            }
            
            m_idMapping = (IDMappingWrapper)XmlResourceManager.GetIDMappingResource(idMappingPath);
            if (m_idMapping == null)
            {
                throw new XmlWrapperException("Error: can't load IDMapping, path=" + System.IO.Path.GetFullPath(idMappingPath));
            }
        }


        /// <summary>
        /// Throws XmlWrapperException when the system configuration cannot be loaded; otherwise
        /// returns the value of the m_strTMS_Language parameter.
        /// </summary>
        private string getCodePageBySysCfg()
        {
            // Load system configuration
            SystemConfigurationXmlWrapper sysCfg = new SystemConfigurationXmlWrapper();
            if (sysCfg.LoadFromFile("") == false)
            {
                throw new XmlWrapperException("Error: can't load SystemConfiguration.");
            }

            return sysCfg.GetValueByParameterName("m_strTMS_Language");
        }
        

        #region public operation
        public void SetXmlEncode(bool bResult)
        {
            m_bEncodeXML = bResult;
        }

        /// <summary>
        /// Get view displayname by ID.
        /// </summary>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public string GetViewDisplayNameById(string viewId)
        {
            // 先尝试转换成系统预定义 View 名， 如果找不到对应的DisplayName，则认为是自定义 View
            string displayName = m_strTable.GetDisplayNameByID(viewId, "SLF_PRODUCT_TVCS", "AdHocSystemView");
            // The id fallback is also XML encoded when encoding is on.
            if (string.IsNullOrEmpty(displayName))
                displayName = viewId;

            if (m_bEncodeXML)
                displayName = AntiXss.XmlEncode(displayName);
            
            return displayName; 
        }

        /// <summary>
        /// Get field displayname by ID.
        /// </summary>
        /// <param name="fieldId"></param>
        /// <returns></returns>
        public string GetFieldDisplayNameById(string fieldId)
        {
            string displayName = m_strTable.GetDisplayNameByID(fieldId, "SLF_PRODUCT_TVCS", "AdHocField");
            if (string.IsNullOrEmpty(displayName))
                displayName = fieldId;

            if (m_bEncodeXML)
                displayName = AntiXss.XmlEncode(displayName);
            
            return displayName; 
        }


        /// <summary>
        /// Get show category name by Id.
        /// </summary>
        /// <param name="cateId"></param> 
        /// <returns></returns>
        public string GetCategoryDisplayNameById(string cateId)
        {
            // Unlike view and field names, category names are never XML encoded.
            string displayName = m_strTable.GetDisplayNameByID(cateId, "SLF_PRODUCT_TVCS", "AdHocCategory");
            if (string.IsNullOrEmpty(displayName))
                displayName = cateId;

            return displayName;
        }

        /// <summary>
        /// Get dataview displayname by Id.
        /// </summary>
        /// <param name="strDataViewID"></param>
        /// <returns></returns>
        public string GetDataviewDisplayNameById(string strDataViewID)
        {
            // The tables are tried in this order and the first non-empty name wins; the result is
            // not XML encoded.
            string[] tableList = new string[] { "LogSearchDataView", "AdHocSystemView" };
            
            foreach (string table in tableList)
            {
                string displayName = m_strTable.GetDisplayNameByID(strDataViewID, "SLF_PRODUCT_TVCS", table);
                if (!string.IsNullOrEmpty(displayName))
                {
                    return displayName;
                }
            }

            return strDataViewID;
        }

        /// <summary>
        /// Get timerange displayname by Id.
        /// </summary>
        /// <param name="strTimeRangeID"></param>
        /// <returns></returns>
        public string GetTimeRangeDisplayNameById(string strTimeRangeID)
        {
            //translate display name
            string displayName = m_strTable.GetDisplayNameByID(strTimeRangeID, "SLF_PRODUCT_TVCS", "DateRange");
            if (string.IsNullOrEmpty(displayName))
                displayName = strTimeRangeID;

            return displayName;
        }

        public string GetValueDisplayNameById(string valueId)
        {
            string displayName = null;
            string idMapId = m_uiMeta.GetValueByValueID(valueId);
            // An empty value for the id means there is nothing to map, so the id itself is
            // returned.
            if (idMapId == "")
                return valueId;

            //get category
            XmlResourceCategory category;

            m_uiMeta.GetResourceCategoryByValueId(valueId, out category);

            string correspondStringID = null;
            
            // With an id-mapping category, a numeric idMapId goes through the integer lookup and
            // anything else through the string lookup; a miss returns valueId without trying the
            // string table.
            if (!string.IsNullOrEmpty(category.m_idMappingCategory))
            {
                int idMapIdValue;
                if (Int32.TryParse(idMapId, out idMapIdValue))
                {
                    correspondStringID = m_idMapping.GetNamebyIDFromIDMappingTable(int.Parse(idMapId), "SLF_PRODUCT_TVCS", category.m_idMappingCategory);
                }
                else
                {
                    correspondStringID = m_idMapping.GetNamebyStringIDFromIDMappingTable(idMapId, "SLF_PRODUCT_TVCS", category.m_idMappingCategory);
                }

                if (string.IsNullOrEmpty(correspondStringID))
                {
                    return valueId;
                }
            }

            // Without an id-mapping category, the raw idMapId becomes the string table key.
            if (string.IsNullOrEmpty(correspondStringID))
                correspondStringID = idMapId;

            // When no string-table category is set, displayName stays null and valueId is
            // returned. Example: value "V" holding "7", the id map turning 7 into "K" and the
            // string table turning "K" into "Name" gives "Name".
            if (!string.IsNullOrEmpty(category.m_strTableCategory))
            {
                displayName = m_strTable.GetDisplayNameByID(correspondStringID, "SLF_PRODUCT_TVCS", category.m_strTableCategory);
            }

            if (string.IsNullOrEmpty(displayName))
                return valueId;
            
            return displayName;
        }

        public string GetValueDisplayNameByValue(string fieldId, string value)
        {
            // A blank field id or value, or a field with no value set, returns the value
            // untouched.
            if (string.IsNullOrWhiteSpace(fieldId) || string.IsNullOrWhiteSpace(value))
                return value;

            // transfer between value set item & display name
            string valueSetID = m_uiMeta.GetValueSetIdByFieldId(fieldId);
            if (valueSetID == string.Empty)
            {
                return value;
            }
            
            //IP : 1.1.1.1,1.1.1.1[&]0.0.0.0   (because the special design of a multiple combobox, the ','  and '[&]' will appear)
            // get display name for each Item seperparted by ','
            string[] itemList = value.Split(new char[] { ',' });
            List<string> listTranslatedValue = new List<string>(itemList.Length);

            // Each item is trimmed and translated on its own, then the results are joined with ","
            // and no space. Example: "1, 2" looks up "1" and "2" separately and could give "A,B";
            // an item with no translation stays as written.
            foreach (string item in itemList)
            {
                listTranslatedValue.Add(GetSingleValueDisplayNameByValue(valueSetID, item.Trim()));
            }

            return string.Join(",", listTranslatedValue);
        }

        private string GetSingleValueDisplayNameByValue(string forValueSetID, string forValue)
        {
            // Starts as the input, so when no string-table category is set the value comes back
            // unchanged.
            string displayName = forValue;

            // get resource category
            XmlResourceCategory resCat;
            m_uiMeta.GetResourceCategory(forValueSetID, forValue, out resCat);

            string correspondStringID = null;

            // translate only when a string table category is defined
            if (!string.IsNullOrEmpty(resCat.m_strTableCategory))
            {
                //check the corresponding id mapping first to get string id
                if (!string.IsNullOrEmpty(resCat.m_idMappingCategory))
                {
                    // Same numeric-or-string choice as GetValueDisplayNameById; a failed mapping
                    // returns the input.
                    int iforvalue = 0;
                    if (Int32.TryParse(forValue, out iforvalue))
                    {
                        correspondStringID = m_idMapping.GetNamebyIDFromIDMappingTable(int.Parse(forValue), "SLF_PRODUCT_TVCS", resCat.m_idMappingCategory);
                    }
                    else
                    {
                        correspondStringID = m_idMapping.GetNamebyStringIDFromIDMappingTable(forValue, "SLF_PRODUCT_TVCS", resCat.m_idMappingCategory);
                    }
                

                    if (string.IsNullOrEmpty(correspondStringID))
                    {
                        return forValue;
                    }
                }

                // With no id-mapping category, the value itself is the string table key.
                if (string.IsNullOrEmpty(correspondStringID))
                    correspondStringID = forValue;

                displayName = m_strTable.GetDisplayNameByID(correspondStringID, "SLF_PRODUCT_TVCS", resCat.m_strTableCategory);
                if (string.IsNullOrEmpty(displayName))
                {
                    return forValue;
                }
            }

            return displayName;
        }


        /// <summary>
        /// strProductType must parse as an int, since int.Parse throws otherwise.
        /// </summary>
        public string GetProductTypeDisplayNameById(String strProductType)
        {
            String DisplayName = null;
            String mappingID = null;

            // Convert product type to string id.
            mappingID = m_idMapping.GetNamebyIDFromIDMappingTable(int.Parse(strProductType), "SLF_PRODUCT_TVCS", "ProductTypeCategory");
            
            // A null mapping returns the input at once, while an empty mapping uses the input as
            // the string table key.
            if (mappingID == null)
            {
                return strProductType;
            }
            if (mappingID == String.Empty || mappingID == null)
            {
                mappingID = strProductType;
            }

            //Translate to display name
            DisplayName = m_strTable.GetDisplayNameByID(mappingID, "SLF_PRODUCT_TVCS", "ProductID");

            if (string.IsNullOrEmpty(DisplayName))
                return strProductType;

            return DisplayName;
        }
        
        /// <summary>
        /// Operator and validator message names are returned without XML encoding.
        /// </summary>
        public string GetOperatorDisplayNameById(string strOpID)
        {
            //translate display name
            string DisplayName = m_strTable.GetDisplayNameByID(strOpID, "SLF_PRODUCT_TVCS", "AdHocOperator");
            if (string.IsNullOrEmpty(DisplayName))
                return strOpID;

            return DisplayName;
        }

        public string GetValidatorMessage(string strMessageID)
        {
            string DisplayName = m_strTable.GetDisplayNameByID(strMessageID, "SLF_PRODUCT_TVCS", "ValidatorMessage");
            if (string.IsNullOrEmpty(DisplayName))
                return strMessageID;
            return DisplayName;
        }

        /// <summary>
        /// True when the field has a value set, the same test GetValueDisplayNameByValue uses to
        /// decide whether to translate.
        /// </summary>
        public bool IsTranslatableField(string fieldId)
        {
            if (m_uiMeta.GetValueSetIdByFieldId(fieldId) != string.Empty)
                return true;

            return false;
        }
        #endregion
        }
}
