/*
 * Collects, for one JSON path, the value found in each response and then reduces that list by an
 * equality check, first non-null, comma join, array merge, integer sum or maximum.
 * InitAggregationValList must run first; every reduction reads only the list it builds, and
 * calling it again replaces that list. Responses lacking the path add nothing.
 */
using Core.Common;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Aggregator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Utility.Aggregator.AggregationValList
{
    class TsAggregationValList : IAggregationValList
    {
        private readonly ILog m_log = Core.Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        public List<Object> AggregationValList { get => m_AggregationValList; set => m_AggregationValList = value; }

        private List<Object> m_AggregationValList = new List<Object>();
        private IResponseAggregatorHelper m_helper = AggregatorFactory.CreateResponseAggregatorHelper();

        /// <summary>
        /// To init aggregation value list
        /// </summary>
        public void InitAggregationValList(List<ParmDictionary> otherResponses, string aggregationPath)
        {
            m_log.Debug(string.Format(">> [otherResponses]={0},[aggregationPath]={1}", otherResponses, aggregationPath));
            m_AggregationValList = new List<Object>();

            foreach (var otherResp in otherResponses)
            {
                JObject objOneResp = otherResp.GetJObject("Response");
                if (!m_helper.GetJsonToken(aggregationPath, objOneResp, out JToken jsonValue))
                {
                    // Lack of path property in response and skip adding to the aggregation value list.
                    m_log.Info(string.Format("[SkipAddTotAggregationValList][LackOfProperty]={0}, Response={1}", aggregationPath, otherResp));
                    continue;
                }

                // ToObject<object>() turns a JSON scalar into its plain value (an integer becomes
                // long, a JSON null becomes null), while an array stays a JArray, which
                // GetMergedValueInList relies on when it casts.
                var objToken = jsonValue.ToObject<object>();
                m_AggregationValList.Add(objToken);
            }
        }

        public List<object> GetAggregationValList()
        {
            return m_AggregationValList;
        }

        public bool IsAllValueSameInList()
        {
            bool isSame = true;
            if (m_AggregationValList.Count == 0)
                return isSame;

            // Distinct uses default equality, so boxed scalars compare by value: ["a","a"] counts
            // as same, while [1,1,null] holds two values, 1 and null, and does not.
            if (m_AggregationValList.Distinct().ToList().Count > 1)
            {
                isSame = false;
            }

            return isSame;
        }

        /// <summary>
        /// Returns null when the list is empty or holds only nulls.
        /// </summary>
        public Object GetFirstNotNullValueInList()
        {
            Object objFinalVal = null;

            if (m_AggregationValList.Count == 0)
                return objFinalVal;

            foreach (dynamic x in m_AggregationValList)
            {
                if (x != null)
                {
                    objFinalVal = x;
                    break;
                }
            }

            return objFinalVal;
        }

        public Object GetConcatValueInList()
        {
            Object objFinalVal = null;
            if (m_AggregationValList.Count == 0)
                return objFinalVal;

            // Each value is joined by its text form, e.g. [1,2,3] becomes "1,2,3".
            objFinalVal = string.Join(",", m_AggregationValList.ToArray());

            return objFinalVal;
        }

        public Object GetMergedValueInList()
        {
            Object objFinalVal;
            if (m_AggregationValList.Count == 0)
            {
                objFinalVal = JArray.Parse("[]");
                return objFinalVal;
            }

            // The first entry is the accumulator, so items of later arrays are appended into that
            // JArray itself and it is returned; e.g. [[1],[2,3],null] gives [1,2,3].
            Object objTmpaggr = m_AggregationValList[0];
            for (var i = 1; i < m_AggregationValList.Count; i++)
            {
                if (null == m_AggregationValList[i])
                    continue;

                for (var j = 0; j < ((JArray)m_AggregationValList[i]).Count; j++)
                {
                    ((JArray)objTmpaggr).Add(((JArray)m_AggregationValList[i])[j]);
                }
            }

            objFinalVal = objTmpaggr;

            return objFinalVal;
        }

        public Object GetSumValueInList()
        {
            // Each entry goes through Convert.ToInt32, which turns null into 0, so [2,3,null] sums
            // to 5; a value or total outside int range throws OverflowException.
            Object objFinalVal = 0;
            if (m_AggregationValList.Count == 0)
                return objFinalVal;

            // Sum
            objFinalVal = m_AggregationValList.Sum(x => Convert.ToInt32(x));

            return objFinalVal;
        }

        public Object GetMaxValueInList()
        {
            Object objFinalVal = 0;
            if (m_AggregationValList.Count == 0)
                return objFinalVal;

            // Values are widened to long, so a non-empty list yields a boxed long while the empty
            // case yields a boxed int 0; e.g. [4,9] gives 9L.
            objFinalVal = m_AggregationValList.Max(x => Convert.ToInt64(x));

            return objFinalVal;
        }
    }
}
