/*
 * Collects schedule IDs into a one-column Int64 DataTable for bulk use. AddRows feeds each list
 * element through AddRow, so the rows follow list order.
 */
using System;
using System.Collections.Generic;
using System.Data;

using BaseUtil.Database;

namespace Core.Utility.CommandUtil.MyDataTable
{
	/// <summary>
	/// this is to help raw table access SP_ExecuteVoid for Bulk Insert
	/// </summary>
	internal class ScanScheduleIdDataTable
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

		public ScanScheduleIdDataTable()
		{
			Queue<DataColumnParameter> listParameter = new Queue<DataColumnParameter>();
			listParameter.Enqueue(new DataColumnParameter("ScanScheduleId", "System.Int64"));

			_table = DataTableUtil.CreateDataTable(listParameter);
		}

		#endregion



		#region method

		public void AddRow(long scanScheduleId)
		{
			DataRow newRow = _table.NewRow();
			newRow["ScanScheduleId"] = scanScheduleId;

			_table.Rows.Add(newRow);
		}

		public void AddRows(List<long> scanScheduleIdList)
		{
			// A null list throws NullReferenceException, and an empty list adds no rows.
			foreach (long scanScheduleId in scanScheduleIdList)
			{
				this.AddRow(scanScheduleId);
			}
		}

		#endregion



		public void Dispose()
		{
			// The wrapper owns the DataTable, so Dispose also releases the table that Table
			// returns.
			_table.Dispose();
		}

	}
}
