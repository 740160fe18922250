using Core.Common;
using Core.Common.CommonDefinition.Paramter;
using Core.Utility.Aggregator.AggregationValList;
using Core.Utility.Aggregator.Interface;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Utility.Aggregator
{
    public class TsSameOrDefaultRespAggregator : AResponseAggregator
    {
        protected override object GetAggregatedVal(string aggregationPath)
        {
            string sClassName = this.GetType().Name;

            object objAggryVal;
            // An empty list counts as all same and returns null rather than the configured
            // default.
            if (m_AggregationValList.IsAllValueSameInList())
            {
                // if value of path are same in all response, get first  response
                objAggryVal = m_AggregationValList.GetFirstNotNullValueInList();
            }
            else
            {
                // if value of path are not same in all response, get the path value in configuration
                objAggryVal = AggregatorConfigProperty.GetInstance().GetValue(aggregationPath);
            }

            return objAggryVal;
        }
    }
}
