/*
 * Wraps a one-column DataTable of identifiers for bulk insert. The constructor fixes whether the
 * column holds strings or Guid values, and AddRow appends one row per call.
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
	internal class GuidListBulkInsertDataTable
		: IDisposable
	{

		#region Field

		private DataTable _table;

		private String guidName = "guid";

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

		public GuidListBulkInsertDataTable(String type = "string")
		{
			Queue<DataColumnParameter> listParameter = new Queue<DataColumnParameter>();
			// Any type other than "string" makes a Guid column, so AddRow must get the same type
			// argument for the stored value to match the column.
			listParameter.Enqueue(new DataColumnParameter(guidName, type == "string" ? "System.String" : "System.Guid"));
			_table = DataTableUtil.CreateDataTable(listParameter);
		}

		#endregion


		#region method

		public void AddRow(String guid, String type = "string")
		{
			DataRow newRow = _table.NewRow();
			if (type == "string")
			{
				newRow[guidName] = guid;
			}
			else
			{
				// new Guid throws FormatException when the text is not a valid GUID.
				newRow[guidName] = new Guid(guid);
			}
			_table.Rows.Add(newRow);
		}

		#endregion


		public void Dispose()
		{
			_table.Dispose();
		}

	}
}
