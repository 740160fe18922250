/*
 * Add(QueryParameter) names each added parameter by position, so the first is @QueryParam0 and the
 * next @QueryParam1, overwriting any earlier name; the indexer casts entries back to
 * QueryParameter.
 */
using System.Collections;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    //list for binding variables to execute parameterized query command
    public class QueryParameterList : ArrayList
    {
        private const string DELIMITER_PARAM_PREFIX = "@QueryParam";

        public QueryParameter Add(QueryParameter obj)
        {
            obj.m_paramName = DELIMITER_PARAM_PREFIX + base.Count;
            base.Add(obj);
            return obj;
        }

        public QueryParameter this[int index]
        {
            get { return (QueryParameter)base[index]; }
        }
    }

}
