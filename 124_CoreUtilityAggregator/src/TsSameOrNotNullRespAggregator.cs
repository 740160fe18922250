using Core.Common;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Aggregator.AggregationValList;
using Core.Utility.Aggregator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Utility.Aggregator
{
    public class TsSameOrNotNullRespAggregator : AResponseAggregator
    {
        protected override object GetAggregatedVal(string aggregationPath)
        {
            string sClassName = this.GetType().Name;

            object objAggryVal;
            // Both branches take the first non-null value, so disagreement never changes the
            // result.
            if (m_AggregationValList.IsAllValueSameInList())
            {
                // if value of path are same in all response, get first  response
                objAggryVal = m_AggregationValList.GetFirstNotNullValueInList();
            }
            else
            {
                // if value of path are not same in all response, get the value of first not empty  response
                objAggryVal = m_AggregationValList.GetFirstNotNullValueInList();
            }

            return objAggryVal;
        }
    }
}
