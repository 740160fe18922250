/*
 * Collects scan summary IDs into a one-column Int64 DataTable for bulk use. AddRows runs AddRow
 * for each list element in order, so the table mirrors the list.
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
	internal class ScanSummaryIdDataTable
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

		public ScanSummaryIdDataTable()
		{
			Queue<DataColumnParameter> listParameter = new Queue<DataColumnParameter>();

			listParameter.Enqueue(new DataColumnParameter("ScanSummaryId", "System.Int64"));

			_table = DataTableUtil.CreateDataTable(listParameter);
		}

		#endregion



		#region method

		public void AddRow(long scanSummaryId)
		{
			DataRow newRow = _table.NewRow();

			// The long is boxed into the Int64 column without conversion.
			newRow["ScanSummaryId"] = scanSummaryId;

			_table.Rows.Add(newRow);
		}

		public void AddRows(List<long> scanSummaryIdList)
		{
			// A null list throws NullReferenceException, and an empty one adds no rows.
			foreach (long scanSummaryId in scanSummaryIdList)
			{
				this.AddRow(scanSummaryId);
			}
		}

		#endregion



		#region IDisposable Members

		public void Dispose()
		{
			// Releases the owned table.
			_table.Dispose();
		}

		#endregion
	}
}
