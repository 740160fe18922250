/*
 * Declares a factory contract that returns a DataTable for a given table name.
 */
using System.Messaging;

using AlmeZo.CALLEDOR.MCP;

using System.Data;
using System.Data.SqlClient;

using System.Security.Cryptography;

namespace AlmeZo.CALLEDOR.LogProcessor
{
	public interface IDataTableFactory
	{
		DataTable GetDataTable(string tableName);
	}
}
