/*
 * Turns one report content unit plus a result document into a display-ready data object: static
 * text, chart, dynamic table or grid. The constructor sets up log4net and then reads at once, so
 * MyContentData is filled when construction returns. ReadResult picks a reader by the unit's type.
 * Each reader except the text one opens a ResultAnalyizer on the document path and unit and takes
 * a result table by index, plus label tables named "Category_i" or "Series_0" where needed. Values
 * are summed per label, and rows with unlisted labels can be folded into the Others label when
 * that label is present.
 */
using System;
using System.Data;
using System.Collections.Generic;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// Holds the unit, the document path and the key-building strings shared by every reader, so
    /// one instance serves exactly one unit.
    /// </summary>
    public class ContentReader
    {
        /// <summary>
        /// The unit's type picks the reader, and its CategoryCount and SeriesCount decide how the
        /// result columns are laid out.
        /// </summary>
        private ContentUnit m_aUnit;
        /// <summary>
        /// Set once by ReadResult during construction; stays null when the unit type matches no
        /// case of the switch.
        /// </summary>
        private ContentData m_ContentData;

        /// <summary>
        /// Passed unchanged to each ResultAnalyizer the readers create.
        /// </summary>
        private string m_DocPath;
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ContentReader));
        /// <summary>
        /// Label used when a chart or table has no category or series field, giving a single total
        /// column or category.
        /// </summary>
        private string m_StrTotalAlias = FactoryResource.TextReport_TotalCount;
        /// <summary>
        /// When a label list contains this entry, values whose label is not in the list are added
        /// to it instead of being dropped.
        /// </summary>
        private string m_StrOthersAlias = FactoryResource.TextReport_Others;
        /// <summary>
        /// Joins the parts of a value key, e.g. category "A" and series "S1" give "A$S1".
        /// </summary>
        private string m_StrSplitLetter = "$";
        /// <summary>
        /// Fills the key part of a missing dimension, e.g. a category-only row "A" gives "A$empty".
        /// </summary>
        private string m_StrEmptyWord = "empty";

        public ContentReader(string docnames, ContentUnit myunit)
        {
            // Runs on every construction and must precede the Info call below so that call uses
            // the configured appenders.
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(ReportUtility.GetLoggerLocation()));
            this.m_DocPath = docnames;
            this.m_aUnit = myunit;
            m_logger.Info(string.Format("Construct ContentReader, unit type={1},doc path={0}", this.m_DocPath, this.m_aUnit.MyType.ToString()));
            // Reading is eager, so any exception from the readers, such as a failed Double.Parse,
            // leaves the constructor.
            this.ReadResult();
        }

        /// <summary>
        /// Read ContentData from document content file
        /// </summary>
        private void ReadResult()
        {
            // Any type not listed falls to default and leaves m_ContentData null.
            switch (this.m_aUnit.MyType)
            {
                case ContentType.StaticText:
                    m_logger.Debug(string.Format("ReadResult,  Trigger ReadTextData()"));
                    this.m_ContentData = this.ReadTextData();
                    break;
                case ContentType.PieChart:
                case ContentType.BarChart:
                case ContentType.LineChart:
                case ContentType.GroupPieChart:
                    m_logger.Debug(string.Format("ReadResult,  Trigger ReadChartData()"));
                    ChartData reChart = this.ReadChartData();
                    // The chart reader does not set these titles, so they are copied from the unit
                    // after it returns.
                    reChart.CategoryTitle = this.m_aUnit.CategoryTitle;
                    reChart.SeriesTitle = this.m_aUnit.SeriesTitle;
                    reChart.ValueTitle = this.m_aUnit.ValueTitle;
                    this.m_ContentData = reChart;
                    break;
                case ContentType.DynamicTable:
                    m_logger.Debug(string.Format("ReadResult,  Trigger ReadTableData()"));
                    TableData reTable = this.ReadTableData();
                    // The unit's ValueTitle becomes the table's DataTitle.
                    reTable.CategoryTitle = this.m_aUnit.CategoryTitle;
                    reTable.SeriesTitle = this.m_aUnit.SeriesTitle;
                    reTable.SubCategoryTitle = this.m_aUnit.SubCategoryTitle;
                    reTable.DataTitle = this.m_aUnit.ValueTitle;
                    this.m_ContentData = reTable;
                    break;
                case ContentType.GridTable:
                    m_logger.Debug(string.Format("ReadResult,  Trigger ReadGridData()"));
                    GridData reGrid = this.ReadGridData();
                    this.m_ContentData = reGrid;
                    break;
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// get the ContentData
        /// </summary>
        public ContentData MyContentData
        {
            // Null when the unit type was not handled by ReadResult.
            get { return this.m_ContentData; }
        }

        /// <summary>
        /// Read data from xml content, which is a text presentation type of content element
        /// </summary>
        /// <returns>TextData</returns>
        private TextData ReadTextData()
        {
            // Built only from the unit; the result document is not opened for text content.
            return new TextData()
            {
                Type = ContentType.StaticText,
                Title = m_aUnit.Title,
                Message = m_aUnit.Message,
                Style = m_aUnit.StyleDoc,
            };
        }

        /// <summary>
        /// Read data from xml content, which is a grid presentation type of content element
        /// </summary>
        /// <returns>GridData</returns>
        private GridData ReadGridData()
        {
            // Table 0 holds the rows; an optional table 1 holds group column names and a sort
            // expression that split table 0 into one output table per group value.
            GridData reGridData = new GridData(this.m_aUnit.Title);
            reGridData.Type = this.m_aUnit.MyType;

            ResultAnalyizer aResultAnalyizer = new ResultAnalyizer(m_DocPath, this.m_aUnit);
            // No tables at all counts as a failure and sets an error message, while an empty first
            // table below only clears HasData.
            if (aResultAnalyizer.Count == 0)
            {
                reGridData.EroorMessage = "Error occurs while generateing result";
                reGridData.HasData = false;
                return reGridData;
            }
            string sortString = string.Empty;

            DataTable content = aResultAnalyizer.GetTableAt(0);
            if (content.Rows.Count == 0)
            {
                reGridData.HasData = false;
                return reGridData;
            }
            // Stays empty when table 1 is absent or its first cell is empty, which sends control
            // to the ungrouped branch.
            string[] groupString = new string[0];
            DataTable tb = new DataTable();
            // Table 1's first row carries the comma-separated group column names in cell 0 and a
            // DataView sort expression in cell 1.
            if (aResultAnalyizer.Count > 1)
            {
                // Both cells are read as text, so a DBNull in either one counts as empty.
                using (tb = aResultAnalyizer.GetTableAt(1))
                {
                    if (tb.Rows.Count > 0)
                    {
                        if (tb.Rows[0][0].ToString() != string.Empty)
                        {
                            // E.g. "Region,City" gives two names; they are not trimmed, so they
                            // must match column names as written.
                            groupString = tb.Rows[0][0].ToString().Split(',');
                        }
                        if (tb.Rows[0][1].ToString() != string.Empty)
                        {
                            sortString = tb.Rows[0][1].ToString();
                        }
                    }
                }
            }

            if (groupString.Length > 0)
            {
                // One list of distinct values per group column, kept in first-seen row order.
                List<string>[] itemList = new List<string>[groupString.Length];
                for (int index = 0; index < groupString.Length; index++)
                {
                    itemList[index] = new List<string>();
                    int colIndex = content.Columns.IndexOf(groupString[index]);
                    for (int rowIndex = 0; rowIndex < content.Rows.Count; rowIndex++)
                    {
                        if (!itemList[index].Contains(content.Rows[rowIndex][colIndex].ToString()))
                        {
                            itemList[index].Add(content.Rows[rowIndex][colIndex].ToString());
                        }
                    }
                }

                // One output table is built for each distinct value of the first group column
                // only.
                for (int groupItemIndex = 0; groupItemIndex < itemList[0].Count; groupItemIndex++)
                {
                    // Output tables keep the first group column and every column to its right;
                    // columns to its left are left out.
                    int startIndex = content.Columns.IndexOf(groupString[0]);
                    string table = itemList[0][groupItemIndex];
                    // Brackets the column name and doubles single quotes in the value, e.g. O'Neil
                    // becomes [Region] = 'O''Neil'.
                    string predicate = string.Format(" [{0}] = '{1}' ", groupString[0], table.Replace("'", "''"));
                    // Filters current rows to one group and orders them by sortString; an empty
                    // sort string keeps the table's row order.
                    using (DataView view = new DataView(content, predicate, sortString, DataViewRowState.CurrentRows))
                    {
                        // The group value is both the table name and the key passed to AddTable.
                        DataTable tmptable = new DataTable(table);

                        for (int columnIndex = startIndex; columnIndex < content.Columns.Count; columnIndex++)
                        {
                            DataColumn cm = new DataColumn(content.Columns[columnIndex].ColumnName, content.Columns[columnIndex].DataType);
                            tmptable.Columns.Add(cm);
                        }

                        for (int viewRowIndex = 0; viewRowIndex < view.Count; viewRowIndex++)
                        {
                            DataRow row = tmptable.NewRow();
                            for (int viewColumnIndex = 0; viewColumnIndex < tmptable.Columns.Count; viewColumnIndex++)
                            {
                                // Output column k is read from source column startIndex + k,
                                // matching the column copy above.
                                row[viewColumnIndex] = view[viewRowIndex][startIndex + viewColumnIndex];
                            }
                            tmptable.Rows.Add(row);
                        }
                        reGridData.AddTable(table, tmptable);
                    }
                }
            }
            else
            {
                // Without grouping the whole first table is added under its own name.
                reGridData.AddTable(content.TableName, content);
            }
            if (reGridData.TableCount == 0)
            {
                reGridData.HasData = false;
            }
            return reGridData;
        }

        /// <summary>
        /// Fills a TableData whose values are keyed by labels joined with "$"; the key shape
        /// depends on how many category and series fields the unit has.
        /// </summary>
        private TableData ReadTableData()
        {
            List<string> serieslabels = new List<string>();
            // One label list per category field, filled from the "Category_i" tables in order.
            List<string>[] categorylabels = new List<string>[m_aUnit.CategoryCount];

            //config
            TableData reTableData = new TableData();
            reTableData.Type = this.m_aUnit.MyType;
            reTableData.Title = this.m_aUnit.Title;
            reTableData.Style = this.m_aUnit.StyleDoc;
            reTableData.NumOfCategoryFields = this.m_aUnit.CategoryCount;
            reTableData.NumOfSeriesFields = this.m_aUnit.SeriesCount;

            ResultAnalyizer aResultAnalyizer = new ResultAnalyizer(m_DocPath, this.m_aUnit);
            if (aResultAnalyizer.Count == 0)
            {
                reTableData.EroorMessage = "Error occurs while generateing result";
                reTableData.HasData = false;
                return reTableData;
            }
            //original data
            DataTable resultTable = aResultAnalyizer.GetTableAt(0);
            DataTable tmpSeriesTable = new DataTable();
            DataTable[] tmpCategoryTable = new DataTable[m_aUnit.CategoryCount];

            if (resultTable.Rows.Count == 0)
            {
                reTableData.HasData = false;
                return reTableData;
            }

            // With one series field the column names are the "Series_0" labels; with none, a
            // single total column stands in.
            if (this.m_aUnit.SeriesCount == 1)
            {
                tmpSeriesTable = aResultAnalyizer.GetTableByName("Series_0");
                serieslabels = ReadLabels(ref tmpSeriesTable);
                reTableData.TableColunmNames = serieslabels.ToArray();
            }
            else
            {
                serieslabels.Add(m_StrTotalAlias);
                reTableData.TableColunmNames = serieslabels.ToArray();
            }
            for (int i = 0; i < this.m_aUnit.CategoryCount; i++)
            {
                // Each category field i reads its labels from the table named "Category_i".
                tmpCategoryTable[i] = aResultAnalyizer.GetTableByName("Category_" + i.ToString());

                categorylabels[i] = ReadLabels(ref tmpCategoryTable[i]);
                //initial category mapping at first time
                if (i == 0)
                {
                    // Only the first category's labels seed CategoryMapping, and the later
                    // ContainsKey checks against CategoryMapping test those entries.
                    for (int j = 0; j < categorylabels[i].Count; j++)
                    {
                        reTableData.AddMappingByItem(categorylabels[i][j], string.Empty);
                    }
                }
            }
#region ****** process for calculate table data

            // Two category fields: result column 0 holds the first category value and column 1 the
            // second, and each is checked against its own label list.
            if (this.m_aUnit.CategoryCount == 2) //matrix data
            {
                int categoryColumnIndex = 0;
                int serialColumnIndex = 1;
                for (int i = 0; i < resultTable.Rows.Count; i++)
                {
                    DataRow aRow = resultTable.Rows[i];
                    string rawCategory = aRow[categoryColumnIndex].ToString();
                    string rawSerial = aRow[serialColumnIndex].ToString();
                    //used to check the result row is necessary
                    bool isRowDrop = false;

                    //check the existence of each field
                    if (categorylabels[categoryColumnIndex].Contains(rawCategory))
                    {
                        if (categorylabels[serialColumnIndex].Contains(rawSerial))
                        {
                            reTableData.AddMappingByItem(rawCategory, rawSerial);
                        }
                        else if (categorylabels[serialColumnIndex].Contains(m_StrOthersAlias))
                        {
                            rawSerial = m_StrOthersAlias;
                            reTableData.AddMappingByItem(rawCategory, rawSerial);
                        }
                        else
                        {
                            isRowDrop = true;
                        }
                    }
                    else if (categorylabels[categoryColumnIndex].Contains(m_StrOthersAlias))
                    {
                        rawCategory = m_StrOthersAlias;
                        if (categorylabels[serialColumnIndex].Contains(rawSerial))
                        {
                            reTableData.AddMappingByItem(rawCategory, rawSerial);
                        }
                        else if (categorylabels[serialColumnIndex].Contains(m_StrOthersAlias))
                        {
                            rawSerial = m_StrOthersAlias;
                            reTableData.AddMappingByItem(rawCategory, rawSerial);
                        }
                        else
                        {
                            isRowDrop = true;
                        }

                    }
                    else
                    {
                        isRowDrop = true;//total count column is not necessary
                    }

                    //add necessary data to reTableData
                    if (!isRowDrop)
                    {
                        // The value follows all category and series columns, e.g. 2 categories and
                        // 1 series put the series in column 2 and the value in column 3.
                        int valueColumnIndex = this.m_aUnit.CategoryCount + this.m_aUnit.SeriesCount;
                        // E.g. "A$X$"; the series part or "empty" is appended below.
                        string key = rawCategory + this.m_StrSplitLetter + rawSerial + this.m_StrSplitLetter;
                        if (this.m_aUnit.SeriesCount == 0)//dose not choose "_seriesEx"
                        {
                            // No series field: key becomes e.g. "A$X$empty".
                            reTableData.AddValue(key + m_StrEmptyWord, Double.Parse(aRow[valueColumnIndex].ToString()));
                        }
                        else if (serieslabels.Contains(aRow[valueColumnIndex - 1].ToString())) //choose "_serialEx"
                        {
                            // Listed series: key becomes e.g. "A$X$S1".
                            reTableData.AddValue(key + aRow[valueColumnIndex - 1].ToString(), Double.Parse(aRow[valueColumnIndex].ToString()));
                        }
                        else if (serieslabels.Contains(m_StrOthersAlias))  //serial data not the fixed one
                        {
                            // Unlisted series go under Others; if there is no Others label, the
                            // row adds no value.
                            reTableData.AddValue(key + m_StrOthersAlias, Double.Parse(aRow[valueColumnIndex].ToString()));
                        }
                    }
                }
            }
            else if (this.m_aUnit.CategoryCount == 1 && this.m_aUnit.SeriesCount == 1)// column data
            {
                // Groups rows by category (column 0) and spreads values over series labels (column
                // 1), giving one array per category aligned with serieslabels.
                Dictionary<string, Double[]> reBundle = ReadDoubleVector(0, 1, ref serieslabels, ref resultTable);
                // Its length equals serieslabels' count, since the column names were taken from
                // those labels above.
                Double[] leftOver = new Double[reTableData.TableColunmNames.Length];
                foreach (string key in reBundle.Keys)
                {
                    // Categories seeded in CategoryMapping get "category$series" keys; all other
                    // categories are summed into leftOver.
                    if (reTableData.CategoryMapping.ContainsKey(key))
                    {
                        Double[] value = reBundle[key];
                        for (int i = 0; i < serieslabels.Count; i++)
                        {
                            string myKey = key + this.m_StrSplitLetter + serieslabels[i];
                            reTableData.AddValue(myKey, value[i]);
                        }
                    }
                    else
                    {
                        Double[] value = reBundle[key];
                        for (int i = 0; i < leftOver.Length; i++)
                        {
                            leftOver[i] += value[i];
                        }
                    }
                }
                // Leftovers are written only when Others is a category label; e.g. unlisted C
                // [2,3] and D [1,0] give Others$S1 = 3 and Others$S2 = 3.
                if (reTableData.CategoryMapping.ContainsKey(m_StrOthersAlias))
                {
                    for (int i = 0; i < leftOver.Length; i++)
                    {
                        string myKey = m_StrOthersAlias + this.m_StrSplitLetter + serieslabels[i];
                        reTableData.AddValue(myKey, leftOver[i]);
                    }
                }
            }
            else if (this.m_aUnit.SeriesCount == 1 && this.m_aUnit.CategoryCount == 0)
            {
                // A two-column "Series_0" table is read as label plus value itself; otherwise each
                // result row is read without label matching.
                if (tmpSeriesTable.Columns.Count == 2)
                {
                    ReadTableSingleVector(Orientaion.Series, serieslabels, ref tmpSeriesTable, ref reTableData);
                }
                else
                {
                    ReadTableSingleVector(Orientaion.Series, ref resultTable, ref reTableData);
                }
            }
            else if (this.m_aUnit.SeriesCount == 0 && this.m_aUnit.CategoryCount == 1)
            {
                int count = tmpCategoryTable[0].Rows.Count;
                // Label-based summing over the result table is used when "Category_0" has two
                // columns or Others is a category label; otherwise rows are read directly.
                if (tmpCategoryTable[0].Columns.Count == 2)
                {
                    ReadTableSingleVector(Orientaion.Category, categorylabels[0], ref resultTable, ref reTableData);
                }
                else if (reTableData.CategoryMapping.ContainsKey(m_StrOthersAlias))
                {
                    ReadTableSingleVector(Orientaion.Category, categorylabels[0], ref resultTable, ref reTableData);
                }
                else
                {
                    ReadTableSingleVector(Orientaion.Category, ref resultTable, ref reTableData);
                }
            }
            else if (this.m_aUnit.SeriesCount == 0 && this.m_aUnit.CategoryCount == 0)
            {
                // No dimensions: only the last column of the first result row is read, under key
                // "empty$empty".
                ReadTableSingleVector(Orientaion.DataOnly, ref resultTable, ref reTableData);
            }
#endregion
            return reTableData;
        }
        /// <summary>
        /// Fills a ChartData with named data sets; which label tables are read and how rows are
        /// summed depend on the unit's category and series counts.
        /// </summary>
        private ChartData ReadChartData()
        {

            m_logger.Info(string.Format("START ReadChartData()"));
            // config
            ChartData reChartData = new ChartData();
            reChartData.Type = this.m_aUnit.MyType;
            reChartData.Title = this.m_aUnit.Title;
            reChartData.Style = this.m_aUnit.StyleDoc;
            List<string> serieslabels = new List<string>();
            List<string> categorylabels = new List<string>();
            ResultAnalyizer aResultAnalyizer = new ResultAnalyizer(m_DocPath, this.m_aUnit);

            //check result document
            if (aResultAnalyizer.Count == 0)
            {
                m_logger.Debug(string.Format("Tables count  = 0, No data"));
                reChartData.HasData = false;
                return reChartData;
            }

            // original data  modified for support pie chart. It has two return
            //for chart data and color data
            DataTable resultTable = new DataTable();
            // Table 1 is read only for a pie chart with more than one result table.
            if (aResultAnalyizer.Count > 1 && reChartData.Type == ContentType.PieChart)
            {
                resultTable = aResultAnalyizer.GetTableAt(1);
            }
            else
            {
                resultTable = aResultAnalyizer.GetTableAt(0);
            }
            
            DataTable refView_SeriesLabel = new DataTable();
            DataTable refView_CategoryLabel = new DataTable();
            if (resultTable.Rows.Count == 0)
            {
                m_logger.Debug(string.Format("Number of result rows = 0, No data"));
                reChartData.HasData = false;
                return reChartData;
            }

            // With one category field the labels come from "Category_0"; otherwise a single total
            // label gives every data set length one.
            if (this.m_aUnit.CategoryCount == 1)
            {
                string refViewName = "Category_0";
                m_logger.Debug(string.Format("Get reference view data from result ocument, RefView={0}", refViewName));
                refView_CategoryLabel = aResultAnalyizer.GetTableByName(refViewName);
                categorylabels = ReadLabels(ref refView_CategoryLabel);
                reChartData.CategoryLabel = categorylabels.ToArray();
            }
            else
            {
                categorylabels.Add(m_StrTotalAlias);
                reChartData.CategoryLabel = categorylabels.ToArray();
            }

            // Series labels are read only for one series field; otherwise the list stays empty.
            if (this.m_aUnit.SeriesCount == 1)
            {
                string refViewName = "Series_0";
                m_logger.Debug(string.Format("Get reference view data from result document, RefView={0}", refViewName));
                refView_SeriesLabel = aResultAnalyizer.GetTableByName(refViewName);
                serieslabels = ReadLabels(ref refView_SeriesLabel);
            }
            reChartData.NumOfCategoryFields = this.m_aUnit.CategoryCount;
            reChartData.NumOfSeriesFields = this.m_aUnit.SeriesCount;

            m_logger.Debug(string.Format("Num of category refView column={0},Num of series refView column={1} ",
                    refView_CategoryLabel.Columns.Count, refView_SeriesLabel.Columns.Count));

            if (this.m_aUnit.SeriesCount == 1 && this.m_aUnit.CategoryCount == 0)
            {
                m_logger.Debug(string.Format("Num of serise filed={0}, Num of category field={1}, Num of series refView column={2}",
                    this.m_aUnit.SeriesCount, this.m_aUnit.CategoryCount, refView_SeriesLabel.Columns.Count));

                // A two-column "Series_0" table is used as the data source itself; otherwise the
                // result table supplies the values.
                if (refView_SeriesLabel.Columns.Count == 2)
                {
                    ReadChartSingleVector(Orientaion.Series, serieslabels, ref refView_SeriesLabel, ref reChartData);
                }
                else
                {
                    ReadChartSingleVector(Orientaion.Series, serieslabels, ref resultTable, ref reChartData);
                }
            }
            else if (this.m_aUnit.SeriesCount == 0 && this.m_aUnit.CategoryCount == 1)
            {

                m_logger.Debug(string.Format("Num of serise filed={0}, Num of category field={1}, Num of category refView column={2}",
                          this.m_aUnit.SeriesCount, this.m_aUnit.CategoryCount, refView_CategoryLabel.Columns.Count));

                m_logger.Debug("[ReadChartData] **************************** start print parameter ********************************");
                for (int i = 0; i < refView_CategoryLabel.Columns.Count; i++)
                {
                    m_logger.Debug(string.Format("[ReadChartData] Col = {0}", refView_CategoryLabel.Columns[i].ToString()));
                }
                for (int i = 0; i < categorylabels.Count; i++)
                {
                    m_logger.Debug(string.Format("[ReadChartData] categoryNames = {0}", categorylabels[i]));
                }
                m_logger.Debug("[ReadChartData] **************************** end print parameter ********************************");


                // Same choice as the series branch, using "Category_0" and the category labels.
                if (refView_CategoryLabel.Columns.Count == 2)
                {
                    ReadChartSingleVector(Orientaion.Category, categorylabels, ref refView_CategoryLabel, ref reChartData);
                }
                else
                {
                    ReadChartSingleVector(Orientaion.Category, categorylabels, ref resultTable, ref reChartData);
                }
            }
            else if (this.m_aUnit.SeriesCount == 1 && this.m_aUnit.CategoryCount == 1)
            {
                m_logger.Debug(string.Format("Num of serise filed={0}, Num of category field={1}, Num of result table column={2  }",
                    this.m_aUnit.SeriesCount, this.m_aUnit.CategoryCount, resultTable.Columns.Count));

                // Groups rows by series (column 1) and spreads values over category labels (column
                // 0), giving one array per series aligned with CategoryLabel.
                Dictionary<string, Double[]> reBundle = ReadDoubleVector(1, 0, ref categorylabels, ref resultTable);

                for (int i = 0; i < serieslabels.Count; i++)
                {
                    // Every listed series is added first with zero values, so a series with no
                    // result rows still appears.
                    reChartData.AddDataSet(serieslabels[i], new Double[categorylabels.Count], new string[categorylabels.Count]);
                }
                // Sized to CategoryLabel, which here equals the category label count.
                Double[] leftOver = new Double[reChartData.CategoryLabel.Length];
                foreach (string key in reBundle.Keys)
                {
                    if (reChartData.DataSet.ContainsKey(key))
                    {
                        // Replaces the zero array added above with the summed one.
                        reChartData.DataSet[key] = reBundle[key];
                    }
                    else
                    {
                        Double[] value = reBundle[key];
                        for (int i = 0; i < leftOver.Length; i++)
                        {
                            leftOver[i] += value[i];
                        }
                    }
                }
                // Unlisted series are summed into the Others data set only when Others is a listed
                // series.
                if (reChartData.DataSet.ContainsKey(m_StrOthersAlias))
                {
                    reChartData.DataSet[m_StrOthersAlias] = leftOver;
                }
            }
            else if (this.m_aUnit.SeriesCount == 0 && this.m_aUnit.CategoryCount == 0)
            {
                m_logger.Debug(string.Format("Num of serise filed={0}, Num of category field={1}",
                    this.m_aUnit.SeriesCount, this.m_aUnit.CategoryCount));
                ReadChartSingleVector(Orientaion.DataOnly, ref resultTable, ref reChartData);
            }
            m_logger.Info(string.Format("FINISH ReadChartData()"));
            return reChartData;
        }
        #region ReadTableData
        /// <summary>
        /// Reads each row's column 0 as the label and its last column as the value, with no label
        /// list.
        /// </summary>
        private void ReadTableSingleVector(Orientaion type, ref DataTable table, ref TableData aDataUnit)
        {
            int rowCount = table.Rows.Count;
            // The value is taken from the last column.
            int columnValueIndex = table.Columns.Count - 1;
            if (type == Orientaion.Category)
            {

                for (int i = 0; i < rowCount; i++)
                {
                    DataRow aRow = table.Rows[i];
                    // E.g. row ("A", 5) gives key "A$empty" with 5.
                    string key = aRow[0].ToString() + m_StrSplitLetter + m_StrEmptyWord;
                    aDataUnit.AddValue(key, Double.Parse(aRow[columnValueIndex].ToString()));
                }
            }
            else if (type == Orientaion.Series)
            {
                for (int i = 0; i < rowCount; i++)
                {
                    DataRow aRow = table.Rows[i];
                    // E.g. row ("S1", 5) gives key "empty$S1" with 5.
                    string key = m_StrEmptyWord + m_StrSplitLetter + aRow[0].ToString();
                    aDataUnit.AddValue(key, Double.Parse(aRow[columnValueIndex].ToString()));
                }
            }
            else if (type == Orientaion.DataOnly)
            {
                // Only the first row is read; further rows are ignored.
                DataRow aRow = table.Rows[0];
                string key = m_StrEmptyWord + m_StrSplitLetter + m_StrEmptyWord;
                aDataUnit.AddValue(key, Double.Parse(aRow[columnValueIndex].ToString()));
            }
        }

        /// <summary>
        /// Sums rows per listed label, then writes one value per label, so labels with no rows get
        /// 0.
        /// </summary>
        private void ReadTableSingleVector(Orientaion type, List<string> labelList, ref DataTable table, ref TableData aDataUnit)
        {
            int rowCount = table.Rows.Count;
            int columnValueIndex = table.Columns.Count - 1;
            int labelValueIndex = 0;
            Double[] bundles = new Double[labelList.Count];
            for (int i = 0; i < rowCount; i++)
            {
                int dataIndex = labelList.IndexOf(table.Rows[i][labelValueIndex].ToString());
                if (dataIndex >= 0)
                {
                    bundles[dataIndex] += Double.Parse(table.Rows[i][columnValueIndex].ToString());
                }
                else if (labelList.Contains(m_StrOthersAlias))
                {
                    // The Others total goes into the last slot, so Others must be the last label;
                    // e.g. [A, B, Others] with rows A=1, C=2, A=3 gives [4, 0, 2].
                    bundles[labelList.Count - 1] += Double.Parse(table.Rows[i][columnValueIndex].ToString());
                }
            }
            if (type == Orientaion.Category)
            {
                for (int i = 0; i < labelList.Count; i++)
                {
                    string key = labelList[i] + m_StrSplitLetter + m_StrEmptyWord;
                    aDataUnit.AddValue(key, bundles[i]);
                }
            }
            else if (type == Orientaion.Series)
            {
                for (int i = 0; i < labelList.Count; i++)
                {
                    string key = m_StrEmptyWord + m_StrSplitLetter + labelList[i];
                    aDataUnit.AddValue(key, bundles[i]);
                }
            }
            else if (type == Orientaion.DataOnly)
            {
                // The first label alone is the key here, with no separator.
                aDataUnit.AddValue(labelList[0], bundles[0]);
            }
        }

        /// <summary>
        /// Adds a new key or sums element-wise into the existing array; the first array passed for
        /// a key is stored as it is and later arrays are added into it.
        /// </summary>
        private void AddToList(ref Dictionary<string, Double[]> tmpList, string key, Double[] data)
        {
            if (!tmpList.ContainsKey(key))
            {
                tmpList.Add(key, data);
            }
            else
            {
                for (int i = 0; i < data.Length; i++)
                {
                    tmpList[key][i] += data[i];
                }
            }
        }

        /// <summary>
        /// Walks rows in order, summing consecutive rows with the same group value into one array
        /// indexed by itemLabels; the value is always column 2.
        /// </summary>
        private Dictionary<string, Double[]> ReadDoubleVector(int groupIndex, int itemIndex, ref List<string> itemLabels, ref DataTable table)
        {
            Dictionary<string, Double[]> reBundles = new Dictionary<string, Double[]>();
            Double[] bundles = new Double[itemLabels.Count];
            int valueIndex = 2;
            string currentLabel = string.Empty;
            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                //initial from first not empty labels
                if (currentLabel == string.Empty)
                {
                    currentLabel = row[groupIndex].ToString();
                }
                else if (currentLabel != row[groupIndex].ToString())
                {
                    // A change of group value flushes the sums; a group that reappears later is
                    // merged by AddToList, e.g. A, B, A gives one A entry.
                    AddToList(ref reBundles, currentLabel, bundles);
                    bundles = new Double[itemLabels.Count];
                    currentLabel = row[groupIndex].ToString();
                }
                int dataIndex = itemLabels.IndexOf(row[itemIndex].ToString());
                if (dataIndex >= 0)
                {
                    bundles[dataIndex] += Double.Parse(row[valueIndex].ToString());
                }
                else if (itemLabels.Contains(m_StrOthersAlias))
                {
                    // Unlisted items go to the last slot when Others is listed, so Others must be
                    // last in itemLabels.
                    bundles[itemLabels.Count - 1] += Double.Parse(row[valueIndex].ToString());
                }
            }

            // Flushes the final group; with no rows this adds an empty key with all zeros.
            AddToList(ref reBundles, currentLabel, bundles);
            return reBundles;
        }

        #endregion
        #region ReadChartData
        /// <summary>
        /// Reads column 0 as the label and the last column as the value; a last column named
        /// "Color" is read as colors and the value is taken from the column before it.
        /// </summary>
        private void ReadChartSingleVector(Orientaion type, ref DataTable aTable, ref ChartData aDataUnit)
        {
            int rowCount = aTable.Rows.Count;
            int columnValueIndex = aTable.Columns.Count - 1;
            int labelValueIndex = 0;

            m_logger.Debug(string.Format("ReadChartSingleVector():Orientaion type ={0}, No lablelist <Not choose time field>",
                                         type.ToString()));

            bool hasColorColumn = false;

            // check the color column
            if (aTable.Columns[columnValueIndex].ColumnName == "Color")
            {
                hasColorColumn = true;   
                // With a color column the value sits one column to the left, e.g. columns (Label,
                // Value, Color) read the value from column 1.
                columnValueIndex --;
            }

            // One data set under the total label, with one value and one color per row in row
            // order.
            if (type == Orientaion.Category) // A Category
            {
                Double[] values = new Double[rowCount];
                string[] colors = new string[rowCount];

                for (int i = 0; i < rowCount; i++)
                {
                    DataRow aRow = aTable.Rows[i];
                    values[i] = Double.Parse(aRow[columnValueIndex].ToString());

                    if (hasColorColumn)
                    {
                        colors[i] = aRow[columnValueIndex+1].ToString();
                    }
                    else
                    {
                        colors[i] = "";
                    }
                }
                aDataUnit.AddDataSet(m_StrTotalAlias, values, colors);
            }
            else if (type == Orientaion.Series)
            {
                // One data set per row, named by its label, with a single value.
                for (int i = 0; i < rowCount; i++)
                {
                    DataRow aRow = aTable.Rows[i];
                    Double[] values = { Double.Parse(aRow[columnValueIndex].ToString()) };
                    aDataUnit.AddDataSet(aRow[labelValueIndex].ToString(), values, new string[rowCount]);
                }
            }
            else if (type == Orientaion.DataOnly)
            {
                // Only the first row's value is used.
                DataRow aRow = aTable.Rows[0];
                Double[] values = { Double.Parse(aRow[columnValueIndex].ToString()) };
                aDataUnit.AddDataSet(m_StrTotalAlias, values, new string[rowCount]);
            }
        }

        /// <summary>
        /// Sums values per listed label and keeps the last seen color per label; rows with unlisted
        /// labels are skipped, with no folding into Others here.
        /// </summary>
        private void ReadChartSingleVector(Orientaion type, List<string> labelList, ref DataTable aTable, ref ChartData aDataUnit)
        {
            int rowCount = aTable.Rows.Count;
            int columnValueIndex = aTable.Columns.Count - 1;
            int labelValueIndex = 0;

            m_logger.Debug(string.Format("ReadChartSingleVector():Orientaion type ={0},Num of lable ={1},",
                                         type.ToString(), labelList.Count));

            
            bool hasColorColumn = false;

            if (aTable.Columns[columnValueIndex].ColumnName == "Color")
            {
                hasColorColumn = true;
                columnValueIndex --;
            }

            Double[] bundles = new Double[labelList.Count];
            string[] colors = new string[labelList.Count];
            
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                // The label is matched against labelList as text, so it must equal a label exactly
                // to be counted.
                int dataIndex = labelList.IndexOf(aTable.Rows[rowIndex][labelValueIndex].ToString());
                if (dataIndex >= 0)
                {
                    bundles[dataIndex] += Double.Parse(aTable.Rows[rowIndex][columnValueIndex].ToString());

                    if (hasColorColumn)
                    {
                        colors[dataIndex] = aTable.Rows[rowIndex][columnValueIndex + 1].ToString();
                    }
                    else
                    {
                        colors[dataIndex] = "";
                    }
                }
            }
            if (type == Orientaion.Category)
            {
                // One data set under the total label whose values line up with labelList.
                aDataUnit.AddDataSet(m_StrTotalAlias, bundles, colors);
            }
            else if (type == Orientaion.Series)
            {
                for (int i = 0; i < labelList.Count; i++)
                {
                    Double[] values = { bundles[i] };
                    string[] cols = { colors[i] };

                    // Each label becomes its own data set with one value and one color; a label
                    // with no rows gets 0 and a null color.
                    aDataUnit.AddDataSet(labelList[i], values, cols);
                }
            }
            else if (type == Orientaion.DataOnly) //one data element
            {
                Double[] values = { bundles[columnValueIndex] };

                string[] cols = { colors[columnValueIndex] };
                aDataUnit.AddDataSet(m_StrTotalAlias,  values, cols);
            }
        }
        #endregion

        /// <summary>
        /// Returns column 0 of every row as text, in row order and keeping duplicates.
        /// </summary>
        private List<string> ReadLabels(ref DataTable table)
        {
            List<string> labels = new List<string>();
            int rowCount = table.Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                DataRow aRow = table.Rows[i];
                labels.Add(aRow[0].ToString());
            }
            return labels;
        }
    }
}
