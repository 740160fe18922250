/*
 * Reduces a query result DataTable to a short ranked list. Rows are summed per value of one chosen
 * column, then sorted and cut to the first N, and the remainder can be folded into one "others"
 * row. The constructor fixes which column groups the rows and which column holds the numbers: the
 * last column, or the one before a trailing "Color" column. OutputResultTable is the entry point.
 * It calls DoSumup to build a key/total/color table, and if that table has rows it passes it to
 * OutputAggregatedTable for sorting and trimming. Both steps read the source table held since
 * construction.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using log4net;
using log4net.Config;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// Pairs a text key with a decimal value.
    /// </summary>
    internal class OutputSet
    {
        public decimal Value;
        public string Key = string.Empty;
        public OutputSet(string key, decimal value)
        {
            Key = key;
            Value = value;
        }
    }

    //
    // Summary:
    //     A set of method to reduce a large data set to specified output.
    //     I manipulatie Data from AdHoc, the data structure is DataTable
    public class ResultFilter
    {
        //
        // Summary:
        //     constructor
        //
        // Parameters:
        //   sourceTable:
        //   The data source.
        //
        //   columnIndex:
        //   The index of the field where from we want to know how each instance are grouped.
        //   For example, I query result as appeared below:
        //   
        //   DetectionName Amount
        //   -----------------------
        //   ABC_02399	2
        //   ABC_51219	3
        //   ABC_49303	10
        //   ABC_92839	1
        //   ABC_43279	13
        //   ABC_39423	23
        //
        //   And I want to see the top x instances grouped by detection names, hence I
        //   choose the first column as columnIndex, the method will group properly.
        public ResultFilter(ref DataTable sourceTable, int columnIndex)
        {
            InitLog4net();
            m_Table = sourceTable;
            m_ColumnIndex = columnIndex;
            // By default the numbers to sum are taken from the last column of the source.
            m_DataIndex = sourceTable.Columns.Count - 1;
            m_logger.Info(string.Format("Constructor of ResultFilter: Num of row in result = {0}, Index of target field = {1}, Index of count value = {2}", m_Table.Columns.Count, m_ColumnIndex, m_DataIndex));

            //
            //我要把Color這個欄位先隱藏起來
            //
            if (sourceTable.Columns[sourceTable.Columns.Count - 1].ColumnName == "Color")
            {
                // With a trailing "Color" column the data column moves one place left, so colors
                // are not summed. DoSumup then reads color from the column right after the data
                // column.
                m_DataIndex = m_DataIndex - 1;
            }

        }
        public void InitLog4net()
        {
            XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation()));
        }

        //
        // Summary:
        //     計算每個單位的總數
        //
        // Returns:
        //     A DataTable composed of three Column
        //
        // Remarks:
        //     Column 1: UniqueKey
        //     Column 2: Value ( Count result we want )
        //     Column 3: Color
        //
        // Example:
        //
        //     Actionscan Count
        //     ----------------
        //     Quarantine 88
        //     Clean:NoAction 88
        //     Delete 80
        //
        private DataTable DoSumup(string tablename)
        {
            m_logger.Info(string.Format("START DoSumup()"));

            decimal outValue;
            outValue = 0;

            Dictionary<string, decimal> inStorage = new Dictionary<string, decimal>();
            Dictionary<string, string> colorStorage = new Dictionary<string, string>();

            DataTable outputs;

            for (int i = 0; i < m_Table.Rows.Count; i++)
            {
                // Rows whose data cell does not parse as a decimal (for example an empty cell or
                // text) are left out of every total.
                if (!decimal.TryParse(m_Table.Rows[i][m_DataIndex].ToString(), out outValue))
                {
                    m_logger.Debug(string.Format("Counted result (\"{0}\")is not numeric, SKIP", m_Table.Rows[i][m_DataIndex].ToString()));
                    continue;
                }
                //
                //讀取Color 欄位值
                //		
                string colorcode = "";
                // The second test is true only when a column follows the data column, which is the
                // case only after the constructor moved the data index off a trailing "Color"
                // column.
                if ((m_DataIndex < m_Table.Columns.Count) && (m_DataIndex+1 < m_Table.Columns.Count))
                {
                    colorcode = m_Table.Rows[i][m_DataIndex + 1].ToString();
                    try
                    {
                        // Dictionary.Add throws on a key it already holds, and the catch swallows
                        // that. So each key keeps the color of its first row, and later rows'
                        // colors are ignored.
                        colorStorage.Add(m_Table.Rows[i][m_ColumnIndex].ToString(), colorcode);
                    }
                    catch
                    {
                        m_logger.Info(string.Format("DataTable DoSumup:Get exception"));
                    }
                }
                // Totals accumulate per grouping value. For example, rows (A, 2), (B, 1), (A, 3)
                // give A = 5 and B = 1.
                AddValue(ref inStorage, m_Table.Rows[i][m_ColumnIndex].ToString(), outValue);
            }
            //
            // output data to new data table
            //
            outputs = new DataTable(tablename);
            // When no row had a numeric value, the returned table has no columns and no rows.
            // OutputResultTable checks for that case.
            if (inStorage.Count > 0)
            {
                DataColumn column_1 = outputs.Columns.Add();
                // The first two output columns reuse the source column names.
                // OutputAggregatedTable builds its sort expression from those source names, so
                // they must match here.
                column_1.ColumnName = m_Table.Columns[m_ColumnIndex].ColumnName;
                column_1.Caption = m_Table.Columns[m_ColumnIndex].Caption;
                column_1.DataType = m_Table.Columns[m_ColumnIndex].DataType;

                DataColumn column_2 = outputs.Columns.Add();
                column_2.ColumnName = m_Table.Columns[m_DataIndex].ColumnName;
                column_2.Caption = m_Table.Columns[m_DataIndex].Caption;
                column_2.DataType = typeof(decimal);

                //
                //我多挿入一個欄位叫做Color
                //如果原始資料沒有Color欄位值,則對應值就是空的
                DataColumn column_3 = outputs.Columns.Add();
                column_3.ColumnName = "Color";
                column_3.Caption = "Color";
                column_3.DataType = typeof(string);

                string tempcolor = "";
                foreach (string key in inStorage.Keys)
                {
                    DataRow rs = outputs.NewRow();
                    rs[0] = key;
                    rs[1] = inStorage[key];
                    tempcolor = "";
                    // Keys without a stored color, which includes every key when the source has no
                    // "Color" column, get an empty string.
                    if (colorStorage.TryGetValue(key, out tempcolor))
                    {
                        rs[2] = tempcolor;
                    }
                    else
                    {
                        rs[2] = "";
                    }
                    outputs.Rows.Add(rs);
                }
            }

            m_logger.Info(string.Format("FINISH DoSumup()"));

            return outputs;
        }

        //
        // Summary:
        //     sort and filter data out as your expectation
        //
        // Parameters:
        //   OutputTable:
        //     A DataTable where store the output result
        //
        //   sortedOn:
        //     to sort the data on it's uniqueKey or Value field see below for more
        //     infomation
        //
        //   SortKey:
        //     ascending or descending. case insensitive. Keyword: asc, desc,ascending
        //     and descending
        //
        //   TopX:
        //     Number of result we want as output
        //
        //   isAggregated:
        //     Aggregating data by summarize the left one?
        public void OutputResultTable(string OutputTableName, SortedOn sortedOn, string SortKey, int TopN, bool isAggregated, out DataTable resultTable)
        {

            m_logger.Info(string.Format("START OutputResultTable()"));
            DataTable sumUptable = DoSumup(OutputTableName);
            // resultTable is replaced only when there are rows to sort. Otherwise the caller gets
            // this empty table with no columns.
            resultTable = new DataTable(OutputTableName);
            // An empty sum table is logged and gives an empty result.
            if (sumUptable.Rows.Count == 0)
            {
                m_logger.Info(string.Format("FINISH no output result()"));
                return;
            }
            m_logger.Info(string.Format("FINISH OutputResultTable(): Call OutputAggregatedReuslt()"));

            // The summed table is passed by reference, and sorting on a version column adds an
            // extra column to it.
            OutputAggregatedTable(ref sumUptable, sortedOn, SortKey, TopN, isAggregated, out resultTable);

        }

        private void OutputAggregatedTable(ref DataTable aTable, SortedOn sortedon, string SortKey, int TopN, bool isAggregated, out DataTable resultTable)
        {
            m_logger.Info(string.Format("START OutputAggregatedReuslt()"));
            string toBeSorted = string.Empty;

            if (sortedon == SortedOn.Value)
            {
                // Sorting on value orders by the total in the SortKey direction. Equal totals then
                // fall back to the grouping key in ascending order.
                toBeSorted = string.Format("[{0}] {1}, [{2}]", m_Table.Columns[m_DataIndex].ColumnName, SortKey, m_Table.Columns[m_ColumnIndex].ColumnName);
            }
            else if (m_Table.Columns[m_ColumnIndex].ColumnName.Equals("Pattern/Rule Version") ||
                    m_Table.Columns[m_ColumnIndex].ColumnName.Equals("Engine Version"))
            {
                // Version strings would sort as text, so "10.0" would come before "9.5". A numeric
                // helper column is added to sort on instead.
                aTable.Columns.Add(VersionOfComponent, typeof(int));
                foreach (DataRow row in aTable.Rows)
                {
                    String originValueVersion = row[m_Table.Columns[m_ColumnIndex].ColumnName].ToString();
                    if (originValueVersion.Length > 0)
                    {
                        // Removing the dots turns "9.5" into 95 and "10.0" into 100, which then
                        // sort numerically. A value with non-digit parts makes Convert.ToInt32
                        // throw.
                        originValueVersion = String.Join("", originValueVersion.Split(new Char[] { '.' }));
                        row[VersionOfComponent] = System.Convert.ToInt32(originValueVersion);
                    }
                    else
                    {
                        // An empty version is stored as 0, so it sorts before every numbered
                        // version when the order is ascending.
                        row[VersionOfComponent] = 0;
                    }
                }

                toBeSorted = string.Format("[{0}] {1}, [{2}]", VersionOfComponent, SortKey, m_Table.Columns[m_DataIndex].ColumnName);
            }
            else
            {
                toBeSorted = string.Format("[{0}] {1}, [{2}]", m_Table.Columns[m_ColumnIndex].ColumnName, SortKey, m_Table.Columns[m_DataIndex].ColumnName);
            }
            // Commits the helper column values written above before the view is built over the
            // table.
            aTable.AcceptChanges();
            m_logger.Debug(string.Format("Sored string = {0}", toBeSorted));
            using (DataView dv = new DataView(aTable))
            {
                dv.Sort = toBeSorted;
                // ToTable copies the rows in sorted order. Only the first three columns are copied
                // on, so the version helper column never reaches the result.
                DataTable view = dv.ToTable();

                resultTable = new DataTable(aTable.TableName);
                resultTable.Columns.Add(aTable.Columns[0].Caption, typeof(string));
                resultTable.Columns.Add(aTable.Columns[1].Caption, typeof(string));
                // The result columns are named after the captions of the summed table, and every
                // value is stored as a string.
                resultTable.Columns.Add(aTable.Columns[2].Caption, typeof(string));

                int i = view.Rows.Count;

                // TopN of 0 means no limit. For example, 10 sorted rows with TopN = 3 keep rows 0
                // to 2, and with TopN = 20 all 10 rows are kept.
                if (TopN != 0 && view.Rows.Count > TopN)
                {
                    i = TopN;
                }

                m_logger.Debug(string.Format("Display {0} items", i));

                for (int index = 0; index < i; index++)
                {
                    DataRow dr = resultTable.NewRow();

                    dr[0] = view.Rows[index][0].ToString();
                    dr[1] = view.Rows[index][1].ToString();
                    dr[2] = view.Rows[index][2].ToString();

                    resultTable.Rows.Add(dr);
                }

                // The "others" row is added whenever TopN is nonzero and aggregation is requested.
                // If nothing was cut off, its total is 0.
                if (TopN != 0 & isAggregated)
                {
                    m_logger.Debug(string.Format("Aggregation rest items"));
                    decimal restValue;
                    restValue = 0;
                    for (int index = i; index < view.Rows.Count; index++)
                    {
                        // Sums the rows past the cut. With totals 23, 13, 10, 3, 2, 1 and TopN =
                        // 3, the rest is 3 + 2 + 1 = 6.
                        restValue = restValue + decimal.Parse(view.Rows[index][1].ToString());
                    }
                    DataRow restRow = resultTable.NewRow();

                    restRow[0] = m_OthersAlias;
                    restRow[1] = restValue.ToString();
                    restRow[2] = "";

                    resultTable.Rows.Add(restRow);
                }
            }
            m_logger.Info(string.Format("FINISH OutputAggregatedReuslt()"));
        }

        /// <summary>
        /// Adds the value to the running total of the key, or starts a new total at that value for
        /// a new key.
        /// </summary>
        private void AddValue(ref Dictionary<string, decimal> storage, string key, decimal value)
        {
            if (storage.ContainsKey(key))
            {
                decimal v = storage[key];
                v = v + value;
                storage[key] = v;
            }
            else
            {
                storage.Add(key, value);
            }
        }
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ResultFilter));
        #region property
        private int m_ColumnIndex;
        private int m_DataIndex;
        /// <summary>
        /// Label written in the grouping column of the aggregated remainder row.
        /// </summary>
        private string m_OthersAlias = FactoryResource.TextReport_Others;
        private DataTable m_Table;
        /// <summary>
        /// Name of the temporary int column that holds the dot-stripped version numbers used for
        /// sorting.
        /// </summary>
        private string VersionOfComponent = "VersionOfComponent";
        #endregion
    }
}
