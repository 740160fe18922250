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
    public class TsSameOrConcatRespAggregator : AResponseAggregator
    {
        protected override object GetAggregatedVal(string aggregationPath)
        {
            string sClassName = this.GetType().Name;

            object objAggryVal;
            // With an empty list this counts as all same and returns null.
            if (m_AggregationValList.IsAllValueSameInList())
            {
                // if value of path are same in all response, get first  response
                objAggryVal = m_AggregationValList.GetFirstNotNullValueInList();
            }
            else
            {
                // if value of path are not same in all response, get the aggregated string value of path from all response
                objAggryVal = m_AggregationValList.GetConcatValueInList();
            }

            return objAggryVal;
        }
    }
}
