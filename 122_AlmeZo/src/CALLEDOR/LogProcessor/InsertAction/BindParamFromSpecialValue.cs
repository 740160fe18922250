/*
 * Binds a parameter to a named special value. SpecialValueProvider computes that value from the
 * command arguments at each execution, rather than at configuration time.
 */
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
    class BindParamFromSpecialValue : IParameterBinding
    {
        readonly string m_paramName;
        readonly string m_specialName;

        public BindParamFromSpecialValue(string paramName, string specialName)
        {
            m_paramName = paramName;
            m_specialName = specialName;
        }

        public void BindParameter(SqlParameter param, ICommandArgs args)
        {
            param.Value = SpecialValueProvider.GetValue(m_specialName, args);
        }


        public string ParameterName
        {
            get { return m_paramName; }
        }
    }
}
