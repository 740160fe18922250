/*
 * Keeps ad hoc query configuration values in a string-keyed dictionary owned by each instance;
 * SetConfiguration inserts or overwrites a key, and GetConfiguration returns the stored object or
 * null.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// 此Wrapper主要提供與AdHocQuery相關的Configuration
    /// 
    /// 相關的Configuration可能為系統層級，也可以為ViewID層級或是FieldID
    /// </summary>
    public class AdHocQueryConfigurationWrapper
    {
        /// <summary>
        /// Holds one value per key, stored as given, so a stored null and an absent key both come
        /// back as null from GetConfiguration.
        /// </summary>
        private Dictionary<string, Object> m_keyValuePair;
        /// <summary>
        /// 建構式
        /// </summary>
        public AdHocQueryConfigurationWrapper()
        {
            m_keyValuePair = new Dictionary<string, object>();
        }
        /// <summary>
        /// 取得Configuration值， ex:ViewID="COMPONENT_STATUS", Tag="ProductTypeFilter"
        /// </summary>
        /// <param name="key">"ProductTypeFilter"</param>
        /// <returns>相對應的Configuration內容值</returns>
        public Object GetConfiguration(string key)
        {
            if (m_keyValuePair.ContainsKey(key))
            {
                return m_keyValuePair[key];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 設定Configuration值， ex:ViewID="COMPONENT_STATUS", Tag="ProductTypeFilter"
        /// </summary>
        /// <param name="key">"ProductTypeFilter"</param>
        /// <param name="value">欲更新的設定內容值</param>
        public void SetConfiguration(string key, Object value)
        {
            // Updating an existing key in place means setting the same key twice keeps only the
            // last value instead of throwing as Add would.
            if (m_keyValuePair.ContainsKey(key))
            {
                m_keyValuePair[key] = value;
            }
            else
            {
                m_keyValuePair.Add(key, value);
            }
        }
    }

}
