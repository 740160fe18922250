/*
 * Holds one stored-procedure call with an ordered list of parameter templates and the bindings
 * that fill them, and runs it once per Execute. The templates carry only a name and a type. Values
 * come from the bindings at execution time, and IPv6Normalizer may then rewrite each value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
    public class CallStoredProcedureAction : ICommand
    {
        readonly string m_procedureName;
        readonly List<IParameterBinding> m_paramBindings = new List<IParameterBinding>();
		readonly List<SqlParameter> m_parameters = new List<SqlParameter>();

        public CallStoredProcedureAction(string procedureName)
        {
            if (procedureName == null)
            {
                throw new ArgumentNullException();
            }

            m_procedureName = procedureName;
        }

        public void AddParamBinding(SqlDbType dbType, IParameterBinding binding)
        {
            if (binding == null)
            {
                throw new ArgumentNullException();
            }

            // The template and its binding are appended together, so both lists keep the same
            // order and length.
            SqlParameter param = new SqlParameter(binding.ParameterName, dbType);
            m_parameters.Add(param);
			m_paramBindings.Add(binding);
        }

        public string Procedure
        {
            get { return m_procedureName; }
        }

        public void Execute(ICommandArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException();
            }

            try
            {
                OneByOneCommandArgs oneByOneArgs = (OneByOneCommandArgs)args.State;

                // A new command with copied parameters is built on every call, so values from one
                // execution never carry into the next. The connection from args.State is used as
                // given; only the command is disposed here.
                using (SqlCommand cmd = new SqlCommand(m_procedureName, oneByOneArgs.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    foreach (SqlParameter p in m_parameters)
                    {
                        cmd.Parameters.Add(new SqlParameter(p.ParameterName, p.SqlDbType));
                    }

                    foreach (IParameterBinding binding in m_paramBindings)
                    {
                        // The parameter is found by the binding's name, so each binding fills the
                        // parameter that was created from it.
                        SqlParameter param = cmd.Parameters[binding.ParameterName];
                        binding.BindParameter(param, args);

                        // IPv6 Normalization
						IPv6Normalizer.ReplaceIPAddr(m_procedureName, ref param);
                    }

                    // Calling End directly after Begin blocks until the procedure finishes.
                    cmd.EndExecuteNonQuery(cmd.BeginExecuteNonQuery());
                }
            }
            catch (Exception e)
            {
                // Every failure, including a failed cast of args.State, is rethrown with the
                // procedure name and the original exception as the inner exception.
                throw new Exception("Unable to execute stored procedure: " + Procedure, e);
            }
        }
    }
}
