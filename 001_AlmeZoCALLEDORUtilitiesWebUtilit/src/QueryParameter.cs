/*
 * Holds one bound value with its DbType and name; the name field is internal so
 * QueryParameterList.Add can overwrite it with a name based on position.
 */
using System.Data;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class QueryParameter
    {
        internal string m_paramName;
        private object m_paramValue;
        private DbType m_paramType;

        public string ParamName
        {
            get { return m_paramName; }
            set { m_paramName = value; }
        }

        public DbType ParamType
        {
            get { return m_paramType; }
            set { m_paramType = value; }
        }

        public object ParamValue
        {
            get { return m_paramValue; }
            set { m_paramValue = value; }
        }
    }
}
