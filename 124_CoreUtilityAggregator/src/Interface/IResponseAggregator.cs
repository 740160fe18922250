/*
 * Aggregates a shared parameter dictionary into one aggregated response, which is itself returned
 * as a ParmDictionary.
 */
using Core.Common.CommonDefinition.Paramter;

namespace Core.Utility.Aggregator.Interface
{
    public interface IResponseAggregator
    {
        /// <summary>
        /// 集約処理
        /// </summary>
        /// <param name="parms">共有Parameter</param>
        /// <returns>集約後のポスポンス</returns>
        ParmDictionary Aggregate(ParmDictionary parms);
    }
}
