/*
 * Collects server GUID strings into a one-column DataTable for bulk use. AddRows appends each list
 * entry through AddRow in list order, and Dispose releases the table.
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
	public class ServerGuidDataTable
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

		public ServerGuidDataTable()
		{
			Queue<DataColumnParameter> listParameter = new Queue<DataColumnParameter>();
			listParameter.Enqueue(new DataColumnParameter("ServerGuid", "System.String"));

			_table = DataTableUtil.CreateDataTable(listParameter);
		}

		#endregion



		#region method

		public void AddRow(string serverGuid)
		{
			DataRow newRow = _table.NewRow();
			// Stored as a plain string; the value is not validated.
			newRow["ServerGuid"] = serverGuid;

			_table.Rows.Add(newRow);
		}

		public void AddRows(List<string> serverGuidList)
		{
			// A null list throws NullReferenceException, and an empty list adds nothing.
			foreach (string serverGuid in serverGuidList)
			{
				this.AddRow(serverGuid);
			}
		}

		#endregion



		public void Dispose()
		{
			_table.Dispose();
		}

	}
}
