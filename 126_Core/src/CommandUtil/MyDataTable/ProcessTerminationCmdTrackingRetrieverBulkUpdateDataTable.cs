/*
 * Builds a DataTable of retrieve-tracking updates for process termination summaries, with two
 * Int32 status columns and two string GUID columns. The constructor fixes the column set, and each
 * AddRow call appends one row filled by column name.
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
	internal class ProcessTerminationCmdTrackingRetrieverBulkUpdateDataTable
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

		public ProcessTerminationCmdTrackingRetrieverBulkUpdateDataTable()
		{
			Queue<DataColumnParameter> listParameter = new Queue<DataColumnParameter>();
			// Enqueue order sets the DataTable's column order. AddRow writes by name, so
			// reordering here does not change what it stores.
			listParameter.Enqueue(new DataColumnParameter("RetrieveStatus", "System.Int32"));
			listParameter.Enqueue(new DataColumnParameter("ProcessTerminationSummaryStatus","System.Int32"));
			listParameter.Enqueue(new DataColumnParameter("ServerGuid", "System.String"));
			listParameter.Enqueue(new DataColumnParameter("ProcessTerminationSummaryGuid", "System.String"));
			
			_table = DataTableUtil.CreateDataTable(listParameter);
		}

		#endregion



		#region method

		public void AddRow(int retrieveStatus, int processTerminationSummaryStatus, string serverTuid, string processTerminationSummaryGuid)
		{
			DataRow newRow = _table.NewRow();
			newRow["RetrieveStatus"] = retrieveStatus;
			newRow["ProcessTerminationSummaryStatus"] = processTerminationSummaryStatus;
			// The serverTuid argument fills the ServerGuid column.
			newRow["ServerGuid"] = serverTuid;
			newRow["ProcessTerminationSummaryGuid"] = processTerminationSummaryGuid;

			// Rows.Add attaches the row created by NewRow; without it the row would not appear in
			// Table.
			_table.Rows.Add(newRow);
		}

		#endregion



		public void Dispose()
		{
			_table.Dispose();
		}

	}
}
