/*
 * Bundles a SQL connection and a ProcessingContext, both required non-null; commands cast
 * ICommandArgs.State to this type to reach them.
 */
using System;

using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
	public class OneByOneCommandArgs
	{
		readonly SqlConnection m_sqlConn;
		readonly ProcessingContext m_context;
		public OneByOneCommandArgs(SqlConnection conn, ProcessingContext context)
		{
			if (conn == null || context == null)
				throw new ArgumentNullException();
			m_sqlConn = conn;
			m_context = context;
		}

		public SqlConnection Connection
		{
			get { return m_sqlConn; }
		}
		public ProcessingContext Context
		{
			get { return m_context; }
		}
	}
}
