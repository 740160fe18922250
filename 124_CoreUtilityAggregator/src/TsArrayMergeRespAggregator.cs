/*
 * Aggregation strategy that merges arrays: the value for a path is one JArray holding the items of
 * every response's array at that path, in response order.
 */
using Core.Common;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Aggregator.AggregationValList;
using Core.Utility.Aggregator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Core.Utility.Aggregator
{
    public class TsArrayMergeRespAggregator : AResponseAggregator
    {
        protected override object GetAggregatedVal(string aggregationPath)
        {
            string sClassName = this.GetType().Name;
            // get merged value of path from all response
            return m_AggregationValList.GetMergedValueInList();
        }
    }
}
