/*
 * Appends one element's string value from the current message, followed by the delimiter, to a
 * named local variable in the shared ProcessingContext, creating the variable on first use. Inside
 * a ForEachAction, repeated calls build a joined list: the values "a" then "b" with "," give
 * "a,b,", always with a trailing delimiter.
 */
using System;
using System.Collections.Generic;
using System.Text;

using AlmeZo.CALLEDOR.MCP;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
	public class JoinValueAction : ICommand
	{
		readonly int m_slfId;
		readonly string m_delimiter;
		readonly string m_variableName;
		string m_default;

		public JoinValueAction(int slfId, string delimiter, string savedVariableName)
		{
			if (delimiter == null || savedVariableName == null)
				throw new ArgumentNullException();

			m_slfId = slfId;
			m_delimiter = delimiter;
			m_variableName = savedVariableName;
		}

		public void Execute(ICommandArgs args)
		{
			var state = (OneByOneCommandArgs)args.State;
			Run(args.MCPMessage, state.Connection, state.Context);
		}

		void Run(Message mcpMsg, SqlConnection conn, ProcessingContext context)
		{
			if (mcpMsg == null || conn == null || context == null)
				throw new ArgumentNullException();
			string value = getValue(mcpMsg);
			if (context.LocalVariables.ContainsKey(m_variableName))
			{
				context.LocalVariables[m_variableName] += value + m_delimiter;
			}
			else
			{
				context.LocalVariables.Add(m_variableName, value + m_delimiter);
			}
		}

		/// <summary>
		/// Falls back to Default when the element is absent; with no Default set, throws
		/// KeyNotFoundException.
		/// </summary>
		string getValue(Message mcpMsg)
		{
			if (mcpMsg.Elements.Contains(m_slfId))
				return mcpMsg.Elements.GetById(m_slfId).GetString();
			if (m_default != null)
				return m_default;
			throw new KeyNotFoundException("specified slf id does not exist: " + m_slfId);
		}

		public string Default
		{
			get { return m_default; }
			set { m_default = value; }
		}
	}
}
