/*
 * Binds a stored-procedure parameter to a local variable of the current processing context, looked
 * up by name at each execution.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
    class BindParamFromVariable : IParameterBinding
    {
        readonly string m_variableName;
        readonly string m_parameterName;

        public BindParamFromVariable(string paramName, string variableName)
        {
            if (paramName == null || variableName == null)
            {
                throw new ArgumentNullException();
            }

            m_variableName = variableName;
            m_parameterName = paramName;
        }

        public string ParameterName
        {
            get { return m_parameterName; }
        }

        /// <summary>
        /// args.State must be a OneByOneCommandArgs or the cast throws. A missing variable is
        /// rethrown as KeyNotFoundException naming it, with the original exception kept as the
        /// inner exception.
        /// </summary>
        public void BindParameter(SqlParameter param, ICommandArgs args)
        {
            try
            {
                OneByOneCommandArgs oneByOneArgs = (OneByOneCommandArgs)args.State;
                param.Value = oneByOneArgs.Context.LocalVariables[m_variableName];
            }
            catch (KeyNotFoundException e)
            {
                throw new KeyNotFoundException("Unable to bind param because the variable is not found: " + m_variableName + ". Typo in LogMeta.5.5.xml?", e);
            }
        }
    }
}
