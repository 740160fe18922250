/*
 * Gathers the value at one path from each of several other responses into a list, then reduces
 * that list to one result: an all-equal check, the first non-null value, a concatenation, a merge,
 * a sum or a maximum.
 */
using Core.Common.CommonDefinition.Paramter;
using System.Collections.Generic;

namespace Core.Utility.Aggregator.AggregationValList
{
    public interface IAggregationValList
    {
        /// <summary>
        /// A settable list of the gathered values, which InitAggregationValList fills according to
        /// its summary.
        /// </summary>
        List<object> AggregationValList { get; set; }

        /// <summary>
        /// Otherらのresonseから指定パスの値を取得しリスト化する
        /// </summary>
        /// <param name="otherResponses">Othersのレスポンスオブジェクト</param>
        /// <param name="aggregationPath">aggregationPath</param>
        void InitAggregationValList(List<ParmDictionary> otherResponses, string aggregationPath);

        List<object> GetAggregationValList();

        bool IsAllValueSameInList();

        object GetFirstNotNullValueInList();

        object GetConcatValueInList();

        object GetMergedValueInList();

        object GetSumValueInList();

        object GetMaxValueInList();
    }
}
