/*
 * Builds a three-column string DataTable of process termination results for bulk insert. The
 * constructor fixes the columns, and each AddRow call appends one row whose values fill those
 * columns by name.
 */
using System;
using System.Collections.Generic;
using System.Data;

using BaseUtil.Database;


namespace CommandUtil.MyDataTable
{
	/// <summary>
	/// this is to help raw table access SP_ExecuteVoid for Bulk Insert
	/// </summary>
	internal class ProcessTerminationBulkInsertResultDataTable
		: IDisposable
	{

		#region Field

		private DataTable _table;

		#endregion



		#region Properties

		public DataTable Table
		{
			get
			{
				return _table;
			}
		}

		#endregion



		#region Constructor

		public ProcessTerminationBulkInsertResultDataTable()
		{
			Queue<DataColumnParameter> listParameter = new Queue<DataColumnParameter>();
			// Column names here are the keys AddRow writes to. Renaming one without the other
			// makes the row indexer throw ArgumentException.
			listParameter.Enqueue(new DataColumnParameter("ProcessTerminationSummaryGuid","System.String"));
			listParameter.Enqueue(new DataColumnParameter("AgentGuid", "System.String"));
			listParameter.Enqueue(new DataColumnParameter("ProcessTerminationResult", "System.String"));
			
			_table = DataTableUtil.CreateDataTable(listParameter);
		}

		#endregion



		#region method

		public void AddRow(string processTerminationSummaryGuid, string agentGuid, string processTerminationResult)
		{
			DataRow newRow = _table.NewRow();
			newRow["ProcessTerminationSummaryGuid"] = processTerminationSummaryGuid;
			newRow["AgentGuid"] = agentGuid;
			newRow["ProcessTerminationResult"] = processTerminationResult;

			// NewRow only creates a detached row with this table's schema; Rows.Add is what makes
			// it part of Table.
			_table.Rows.Add(newRow);
		}
		#endregion

		public void Dispose()
		{
			_table.Dispose();
		}

	}
}
