/*
 * Aggregation strategy whose value for a path is the sum of all responses' values, each read as a
 * 32-bit integer; with no values it is 0.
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
    public class TsSumRespAggregator : AResponseAggregator
    {
        protected override object GetAggregatedVal(string aggregationPath)
        {
            string sClassName = this.GetType().Name;
            //get the Sum value of path from all response
            return m_AggregationValList.GetSumValueInList();
        }
    }
}
