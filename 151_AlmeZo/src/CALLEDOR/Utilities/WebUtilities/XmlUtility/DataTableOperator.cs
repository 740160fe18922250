/*
 * Inner-joins two DataTables on one column each and returns a new table, leaving the inputs
 * unchanged because the relation is built on copies. The result holds all columns of First and
 * then all of Second, with one row for each matching pair.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility
{
    public class DataTableOperator
    {
        public static DataTable Join(DataTable First, DataTable Second, string FJCN, string SJCN)
        {
            DataTable Results = new DataTable("Join");
            using (DataSet m_DS = new DataSet())
            {
                //Step 1 clone First & Second and then add to DataSet
                m_DS.Tables.AddRange(new DataTable[] { First.Copy(), Second.Copy() });
                // Parent is First and child is Second; false skips constraints, so First's key
                // need not be unique. DataRelation throws if the two columns differ in type.
                DataRelation m_DR = new DataRelation(string.Empty, m_DS.Tables[0].Columns[FJCN], m_DS.Tables[1].Columns[SJCN], false);
                m_DS.Relations.Add(m_DR);

                //Step 2 Add columns to Result
                for (int i = 0; i < First.Columns.Count; i++)
                    Results.Columns.Add(First.Columns[i].ColumnName, First.Columns[i].DataType);

                // A name already present, such as the shared join key, is added again with
                // "_Second" so the column count still equals First plus Second.
                for (int i = 0; i < Second.Columns.Count; i++)
                {
                    if (!Results.Columns.Contains(Second.Columns[i].ColumnName))
                        Results.Columns.Add(Second.Columns[i].ColumnName, Second.Columns[i].DataType);
                    else
                        Results.Columns.Add(Second.Columns[i].ColumnName + "_Second", Second.Columns[i].DataType);
                }

                //Step 3 Merge rows of First with their related rows of Second
                Results.BeginLoadData();

                // A First row with no matching Second row adds nothing, which makes this an inner
                // join rather than an outer one.
                foreach (DataRow Firstrows in m_DS.Tables[0].Rows)
                {
                    DataRow[] Secondrows = Firstrows.GetChildRows(m_DR);
                    if (Secondrows != null && Secondrows.Length != 0)
                    {
                        //Now Merge First and Second Table rows

                        object[] firstValues = Firstrows.ItemArray;
                        foreach (DataRow SecondRow in Secondrows)
                        {
                            object[] secondValues = SecondRow.ItemArray;
                            // The value order matches the column order built above, First's values
                            // then Second's.
                            object[] resultValues = new object[firstValues.Length + secondValues.Length];
                            Array.Copy(firstValues, 0, resultValues, 0, firstValues.Length);
                            Array.Copy(secondValues, 0, resultValues, firstValues.Length, secondValues.Length);
                            // With no primary key on Results, every call adds a new row, and true
                            // marks it unchanged.
                            Results.LoadDataRow(resultValues, true);
                        }
                    }
                }
                Results.EndLoadData();
                return Results;
            }
        }
    }
}
