/*
 * Binds a SQL parameter's value from command arguments, identified by parameter name.
 */
using System.Messaging;
using System.Data.SqlClient;

using AlmeZo.CALLEDOR.MCP;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
	public interface IParameterBinding
	{
		void BindParameter(SqlParameter param, ICommandArgs args);
		string ParameterName { get; }
	}
}
