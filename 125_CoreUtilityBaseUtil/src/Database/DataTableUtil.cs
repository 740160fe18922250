// Written from its callers (126's MyDataTable classes, imported as BaseUtil.Database): the columns
// of a bulk-insert DataTable, given as name and .NET type name.
using System;
using System.Collections.Generic;
using System.Data;

namespace BaseUtil.Database
{
    public class DataColumnParameter
    {
        public string Name { get; }
        public string TypeName { get; }
        public bool IsAllowDBNull { get; }

        public DataColumnParameter(string name, string typeName, bool isAllowDBNull = true)
        {
            Name = name;
            TypeName = typeName;
            IsAllowDBNull = isAllowDBNull;
        }
    }

    public static class DataTableUtil
    {
        public static DataTable CreateDataTable(Queue<DataColumnParameter> columns)
        {
            DataTable table = new DataTable();
            foreach (DataColumnParameter column in columns)
            {
                table.Columns.Add(new DataColumn(column.Name, Type.GetType(column.TypeName)) { AllowDBNull = column.IsAllowDBNull });
            }
            return table;
        }
    }
}
