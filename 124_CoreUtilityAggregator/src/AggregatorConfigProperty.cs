using System;
using System.Collections.Generic;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Newtonsoft.Json.Linq;
using log4net;

namespace Core.Utility.Aggregator
{
    /// <summary>
    /// Process-wide singleton holding default property values and the ignore-aggregation list read
    /// from the config file.
    /// </summary>
    public class AggregatorConfigProperty
    {
        /// <summary>
        /// A common logger which each class can use.
        /// </summary>
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        private static AggregatorConfigProperty m_instance = null;

        private Dictionary<String, Object> m_defaultValues = new Dictionary<string, object>();
        private List<string> m_ignoreAggregationProperties = new List<string>();

        private AggregatorConfigProperty()
        {
        }

        public static AggregatorConfigProperty GetInstance()
        {
            // The lock covers only creating the instance. Parsing and reading are not
            // synchronized.
            lock (typeof(AggregatorConfigProperty))
            {
                if (null == m_instance)
                {
                    m_instance = new AggregatorConfigProperty();
                }
            }
            return m_instance;
        }

        public void ParsePropertyDefaultValues(JObject peroperties)
        {
            m_log.Debug(">> AggregatorConfigProperty::ParsePropertyDefaultValues");

            try
            {
                // Clearing first makes a reparse replace earlier values rather than merge with
                // them. If parsing then fails, the dictionary is left holding only the entries
                // added so far.
                m_defaultValues.Clear();
                
                foreach (KeyValuePair<String, JToken> keyValuePair in peroperties)
                {
                    if (!m_defaultValues.ContainsKey(keyValuePair.Key))
                    {
                        m_defaultValues.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.AGGREGATOR_CONFIG_FILE_READ_FAILURE, "Cannot read default property value from the config file", e);
            }
        }

        public void ParsePropertyIgnoreAggregation(JObject peroperties)
        {
            // A null argument fails here with a NullReferenceException. This is outside the try,
            // so it is not turned into AGGREGATOR_CONFIG_FILE_READ_FAILURE.
            m_log.Debug(String.Format(">> AggregatorConfigProperty::ParsePropertyIgnoreAggregation [peroperties]={0}",peroperties.ToString(Newtonsoft.Json.Formatting.None)));

            try
            {
                m_ignoreAggregationProperties.Clear();

                // Expects a "properties" array. If the key is missing, the foreach gets null, and
                // the failure is wrapped below.
                foreach (var ignoreProperty in peroperties["properties"])
                {
                    m_log.Debug(String.Format(" AggregatorConfigProperty::ParsePropertyIgnoreAggregation - property={0}", ignoreProperty));
                    m_ignoreAggregationProperties.Add(ignoreProperty.ToObject<String>());
                }
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.AGGREGATOR_CONFIG_FILE_READ_FAILURE, "Cannot read ignore aggregation property value from the config file", e);
            }
        }

        public List<String> GetIgnoreAggregationProperties() {
            // Returns the live list, not a copy. Changes made by callers alter the singleton, and
            // the next parse clears them.
            return m_ignoreAggregationProperties;
        }
        /// <summary>
        /// Get a boolean value from the default setting
        /// </summary>
        /// <param name="key">Key name of propert value</param>
        public bool GetBool(string key)
        {
            // For all the getters, an unknown key throws KeyNotFoundException. A value that is an
            // object or an array fails the JValue cast with InvalidCastException.
            return ((JValue)m_defaultValues[key]).ToObject<bool>();
        }

        /// <summary>
        /// Get an integer value from the default setting
        /// </summary>
        /// <param name="key">Key name of propert value</param>
        public int GetInt(string key)
        {
            return ((JValue)m_defaultValues[key]).ToObject<int>();
        }

        /// <summary>
        /// Get a float value from the default setting
        /// </summary>
        /// <param name="key">Key name of propert value</param>
        public float GetFloat(string key)
        {
            return ((JValue)m_defaultValues[key]).ToObject<float>();
        }

        /// <summary>
        /// Get a double value from the default setting
        /// </summary>
        /// <param name="key">Key name of propert value</param>
        public double GetDouble(string key)
        {
            return ((JValue)m_defaultValues[key]).ToObject<double>();
        }

        /// <summary>
        /// Get a string value from the default setting
        /// </summary>
        /// <param name="key">Key name of propert value</param>
        public string GetString(string key)
        {
            return ((JValue)m_defaultValues[key]).ToObject<string>();
        }

        /// <summary>
        /// Get a value from the default setting
        /// </summary>
        /// <param name="key">Key name of propert value</param>
        public Object GetValue(string key)
        {
            // The JValue itself is returned, not its unwrapped CLR value.
            return (JValue)m_defaultValues[key];
        }
    }
}
