/*
 * Collects scan summary GUID strings into a one-column DataTable for bulk use. AddRows feeds each
 * list element through AddRow in order, and Dispose releases the table.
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
	internal class ScanSummaryGuidDataTable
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

		public ScanSummaryGuidDataTable()
		{
			Queue<DataColumnParameter> listParameter = new Queue<DataColumnParameter>();
			listParameter.Enqueue(new DataColumnParameter("ScanSummaryGuid", "System.String"));

			_table = DataTableUtil.CreateDataTable(listParameter);
		}

		#endregion



		#region method

		public void AddRow(string scanSummaryGuid)
		{
			DataRow newRow = _table.NewRow();
			// The value goes in as a string and is not parsed or checked as a GUID.
			newRow["ScanSummaryGuid"] = scanSummaryGuid;

			_table.Rows.Add(newRow);
		}

		public void AddRows(List<string> scanSummaryGuidList)
		{
			// A null list throws NullReferenceException, and an empty list leaves the table empty.
			foreach (string scanSummaryGuid in scanSummaryGuidList)
			{
				this.AddRow(scanSummaryGuid);
			}
		}

		#endregion



		public void Dispose()
		{
			_table.Dispose();
		}

	}
}
