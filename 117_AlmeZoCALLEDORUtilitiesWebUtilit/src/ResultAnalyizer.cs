/*
 * Reads an ad hoc query result XML file into a list of string-typed DataTables, then adds
 * filtered, aggregated tables derived from them. The file constructor runs ReadViews straight
 * away: each VIEW with IsRef "false" becomes a table of its ITEM and FIELD text, and each empty
 * VIEW with a GroupType becomes a one-column table of time bucket labels built by
 * GetTimeGroupList. After each data table is added, AggregateResult runs ResultFilter once per
 * non-time category and series field of the ContentUnit and appends the outputs. The unit-only
 * constructor reads nothing; tables come in through AddTable and are read back by position or by
 * name.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using log4net;
using ReportUtility = AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard.ReportUtility;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// This class is to analyiz AdHocQuery result and convert to DataTable List and return to the caller.
    /// </summary>
    internal class ResultAnalyizer
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ResultAnalyizer));
        /// <summary>
        /// Reader shared with ReadViews; each call to ReadViews replaces it.
        /// </summary>
        private XmlReader xReader;
        private ContentUnit aUnit;
        private string filePath = "";
        /// <summary>
        /// ReadViews replaces this list, so tables added before it are lost.
        /// </summary>
        private List<DataTable> m_Tables = new List<DataTable>();
        /// <summary>
        /// Construct ResultAnalyizer with input File Path and ContentUnit
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="unit"></param>
        public ResultAnalyizer(string filepath, ContentUnit unit)
        {
            InitLog4net();
            filePath = filepath;
            aUnit = unit;
            // The unit's Priority is read for this log line, so unit must not be null.
            m_logger.Info(string.Format("Construct ResultAnalyizer, Unit priority = {0}, result file path = {1}", aUnit.Priority, filePath));
            // An empty path is logged as fatal but not thrown, and the instance has no tables. A
            // null path passes this test and fails when ReadViews opens the file.
            if (filePath != string.Empty)
            {
                ReadViews();
            }
            else
            {
                m_logger.Fatal(string.Format("Construct ResultAnalyizer error, filePaht is empty"));
            }
        }
        /// <summary>
        /// Construct ResultAnalyizer with ContentUnit, Data will be read Manually.
        /// </summary>       
        public ResultAnalyizer( ContentUnit unit)
        {
            InitLog4net();
            aUnit = unit;
            m_logger.Info(string.Format("Construct ResultAnalyizer, Unit priority = {0}, assign DataTable", unit.Priority));
        }
        /// <summary>
        /// 新增一個要被處理的table到list中
        /// 
        /// Add DataTable that will used  to Filter and aggregated
        /// </summary>
        /// <param name="table"></param>
        public void AddTable(DataTable table)
        {
            // Tables added here are not aggregated; only ReadViews calls AggregateResult, and it
            // starts a new list.
            m_Tables.Add(table);
        }
        /// <summary>
        /// Init Log4net
        /// </summary>
        private void InitLog4net()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation())); 
        }
        /// <summary>
        /// Return DataTables Count, If not initial, 0 will be returned.
        /// </summary>
        public int Count
        {
            get { return m_Tables.Count; }
        }
        /// <summary>
        /// Get Source File Path
        /// </summary>
        public string SourceFile
        {
            get { return filePath; }
        }
        /// <summary>
        /// Get DataTable at specific Index, If index is out of bounds, Exception will be thrown
        /// </summary>
        /// <param name="index">Index of DataTable</param>
        /// <returns></returns>
        public DataTable GetTableAt(int index)
        {
            return m_Tables[index];
        }
        /// <summary>
        /// Get DataTable Which Named tableName
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable GetTableByName(string tableName)
        {
            // Exact, case-sensitive match; the first table with the name wins.
            for (int i = 0; i < m_Tables.Count; i++)
            {
                if (m_Tables[i].TableName == tableName)
                    return m_Tables[i];
            }
            // The new empty table is not added to the list, so changes made to it are not kept.
            return new DataTable(tableName);
        }
        /// <summary>
        /// 讀取Result File並存放到m_Table中
        /// Reading result to DataTable
        /// </summary>
        public void ReadViews()
        {
            try
            {
                // FileMode.Open needs an existing file; otherwise the catch below logs and
                // rethrows.
                XmlTextReader textReader = new XmlTextReader(new FileStream(filePath, FileMode.Open));
                textReader.XmlResolver = null;
                xReader = textReader;
                m_Tables = new List<DataTable>();
                // Moves to the root element so that the VIEW search runs beneath it.
                xReader.MoveToContent();           
                if (xReader.ReadToDescendant("VIEW"))
                {
                    do
                    {
                        
                        //建立一個新的DataTable
                        DataTable dt = new DataTable();
                        //read title
                        if (xReader.HasAttributes)
                        {
                            // The table name is the VIEW's DisplayName attribute; a VIEW with no
                            // attributes leaves the default name.
                            dt.TableName = xReader.GetAttribute("DisplayName");
                        }
                        // if IsRef is false
                        if (xReader.GetAttribute("IsRef") != null && xReader.GetAttribute("IsRef") == "false")
                        {
                            //read data, 
                            if (xReader.ReadToDescendant("ITEM"))
                            {
                                //Header
                                List<string> headers = new List<string>();
                                // The first ITEM supplies both the column names, from each FIELD's
                                // DisplayName attribute, and the table's first row, from the FIELD
                                // text; headers holds those values despite its name. Every column
                                // is a string.
                                if (xReader.ReadToDescendant("FIELD"))
                                {
                                    do
                                    {
                                        //add column
                                        DataColumn col = dt.Columns.Add();
                                        col.ColumnName = xReader.GetAttribute("DisplayName");
                                        col.DataType = typeof(string);
                                        // An empty FIELD element gives an empty string for that
                                        // cell.
                                        if (xReader.IsEmptyElement) headers.Add(string.Empty);
                                        else headers.Add(xReader.ReadString());
                                    } while (xReader.ReadToNextSibling("FIELD"));

                                }
                                // Row 0 holds the first ITEM's values, so the table has one row
                                // per ITEM.
                                DataRow dr = dt.NewRow();                                
                                for (int i = 0; i < headers.Count; i++)
                                {
                                    dr[i] = headers[i];
                                }
                                dt.Rows.Add(dr);
                                //read each row
                                while (xReader.ReadToNextSibling("ITEM"))
                                {
                                    dr = dt.NewRow();
                                    int index = 0;
                                    if (xReader.ReadToDescendant("FIELD"))
                                    {
                                        do
                                        {
                                            // Cells are filled by position: an ITEM with more
                                            // FIELD elements than the first one makes the indexer
                                            // throw IndexOutOfRangeException, and one with fewer
                                            // leaves the remaining cells DBNull.
                                            dr[index] = xReader.ReadString();
                                            index++;
                                        } while (xReader.ReadToNextSibling("FIELD"));
                                    }
                                    dt.Rows.Add(dr);
                                }
                            }
                            //將dt加到m_Table List中                    
                            this.m_Tables.Add(dt);
                            //進行編組與總和...
                            if (dt.Rows.Count > 0) AggregateResult(ref dt);
                        }
                        else if (xReader.IsEmptyElement && xReader.GetAttribute("GroupType") != null)
                        {
                            //針對Time轉換為時間編組進行處理
                            dt.Columns.Add(xReader.GetAttribute("FieldName"), typeof(string));
                            // Enum.Parse is case-sensitive and throws on a name that GroupType
                            // lacks; From and To are parsed with the current culture.
                            GroupType gType = (GroupType)System.Enum.Parse(typeof(GroupType), xReader.GetAttribute("GroupType"));
                            DateTime from = DateTime.Parse(xReader.GetAttribute("From"));
                            DateTime to = DateTime.Parse(xReader.GetAttribute("To"));
                            //建立時間的Group
                            Dictionary<string, TimeRange> timeGroup = GetTimeGroupList(gType, from, to);
                            // One row per bucket label; the bucket start and end times are not
                            // stored in the table.
                            foreach (string label in timeGroup.Keys)
                            {
                                DataRow dr = dt.NewRow();
                                dr[0] = label;
                                dt.Rows.Add(dr);
                            }
                            // A VIEW that is neither IsRef "false" nor an empty element with
                            // GroupType adds no table.
                            this.m_Tables.Add(dt);
                        }
                    } while (xReader.ReadToNextSibling("VIEW"));
                }
                xReader.Close();
            }

            catch (Exception e)
            {
                // Any failure is logged as fatal and rethrown; tables added before it stay in
                // m_Tables.
                m_logger.Fatal(string.Format("Result file is not expected format."), e);
                throw e;
            }
        }
        /// <summary>
        /// 針對已匯入的資料，根據在Content Unit中進行過濾設定，重新運算結果集。
        /// Filter and Aggregate Table base on Category/Series Field in Content Unit
        /// </summary>
        /// <param name="resultTable">the Table will be processed</param>
        public void AggregateResult(ref DataTable resultTable) {
            m_logger.Debug(string.Format("Start AggregateResult()"));

            // Category field i is processed against column i, so the result table must list
            // category columns first, then series columns.
            for (int i = 0; i < aUnit.CategoryCount; i++)
            {
                // Time-grouped fields are skipped but still hold their column position, because
                // the column index comes from i and not from a count of processed fields.
                if (aUnit.CategoryField[i].GroupType == GroupType.None)
                {
                    m_logger.Debug(string.Format("Field = {0} is not Time Field", aUnit.CategoryField[i]));
                    // Stays 0 unless a sorted field type is set and the property is filtered.
                    int TopN = 0;
                    // GetProperties takes only the field type, so every category field is filtered
                    // with the same sort, order, TopN and aggregation settings.
                    Property category = aUnit.GetProperties(FieldType.Category);
                    //如果沒有進行相關Sorted設定進行過濾處理的話....
                    if (category.SortedFieldType != FieldType.Unknown)
                    {
                        m_logger.Debug(string.Format("Category/Row Property = {0}", category.OuterXml));
                        //KeepTopN Rows, 但是TopN為空時直接吻掉，不進行過濾
                        if (category.IsFiltered)
                        {                           
                            TopN = category.TopN;
                        }

                    }
                    // 目前的解法，將資料的Category與Series欄位移動到必須要重新排序與Aggerated的欄位，在開始的時候資料從Category 0或 Series 1開始
                    // 前面有提到說很重要，因此了在進行結果集處理之後，會在根據Field位置進行一次排序。
                    int ProcessedIndex = i;
                    // ResultFilter receives the source table by ref and the column to group on.
                    ResultFilter rf = new ResultFilter(ref resultTable, ProcessedIndex);
                    DataTable dt;
                    //進行Filter with Category Field
                    rf.OutputResultTable("Category_" + i.ToString(), category.TypeOfSortedOn, category.OrderBy.ToString(), TopN, category.IsAggregated, out dt);
                    //將filter後的Table叫到m_Tables.....的尾巴
                    m_Tables.Add(dt);
                }
            }
            for (int i = 0; i < aUnit.SeriesCount; i++)
            {
                if (aUnit.SeriesField[i].GroupType == GroupType.None)
                {
                    m_logger.Debug(string.Format("Field = {0} is not Time Field", aUnit.SeriesField[i]));
                    int TopN = 0;
                    Property series = aUnit.GetProperties(FieldType.Series);
                    if (series.SortedFieldType != FieldType.Unknown)
                    {
                        m_logger.Debug(string.Format("Series/Column Property = {0}", series.OuterXml));
                        //KeepTopN Rows
                        if (series.IsFiltered)
                        {
                            TopN = series.TopN;
                        }
                    }
                    // Series columns follow all category columns: with 2 category fields, series
                    // field 0 is column 2 and series field 1 is column 3.
                    int ProcessedIndex = aUnit.CategoryCount + i;
                    ResultFilter rf = new ResultFilter(ref resultTable, ProcessedIndex);
                    DataTable dt;
                    //進行Filter with Series Field
                    rf.OutputResultTable("Series_" + i.ToString(), series.TypeOfSortedOn, series.OrderBy.ToString(), TopN, series.IsAggregated, out dt);
                    // Derived tables go to the end of the list, so each view's table is followed
                    // by its Category_ and then its Series_ outputs before the next view's table.
                    m_Tables.Add(dt);
                }
            }
        }
        /// <summary>
        ///  
        /// 已知在AdHocQuery Result的時間區間如何編組
        /// Generate a List of time group of specific time range.
        /// </summary>
        /// <param name="type">GroupType: Hour, Day, Week or Month</param>
        /// <param name="from">Start time</param>
        /// <param name="to">End time</param>
        /// <returns></returns>
        private Dictionary<string, TimeRange> GetTimeGroupList(GroupType type, DateTime from, DateTime to)
        {
            m_logger.Info(string.Format("START GetTimeGroupList(), GroupType = {0}, Time range From {1} to {2}", type.ToString(), from.ToString(), to.ToString()));
            Dictionary<string, TimeRange> timeGroup = new Dictionary<string, TimeRange>();
            //Create Time Groups
            DateTime checkPoint = from;
            //在產生時間的資訊碼，將first initial check point 進行對齊(一分鐘 & 時數對齊)...
            switch (type)
            {
                // Only the minutes are removed; seconds and milliseconds stay, so a start at
                // 10:37:15 opens the first bucket at 10:00:15.
                case GroupType.Hour: checkPoint = checkPoint.AddMinutes(-checkPoint.Minute); break;
                case GroupType.Day: checkPoint = checkPoint.Date; break;
                // Goes back to the preceding Sunday, since DayOfWeek counts Sunday as 0, and then
                // to midnight.
                case GroupType.Week: checkPoint = checkPoint.AddDays(-(int)checkPoint.DayOfWeek).Date; break;
                case GroupType.Month: checkPoint = new DateTime(checkPoint.Year, checkPoint.Month, 1); break;
            }
            m_logger.Info(string.Format("Start from check point = {0}", checkPoint.ToString()));
            //每幾個小時就編成一組，時間區段的Key目前設定為區段的Start Time...
            string label;
            TimeRange pair = new TimeRange();
            // Each pass opens a bucket at checkPoint and closes it one step later. The bucket
            // whose step reaches or passes to is closed at to after the loop, so there is always
            // at least one bucket, even when to is at or before from.
            while (true)
            {
                pair = new TimeRange();
                pair.Start = checkPoint;
                label = GetTimeLabel(type, pair);
                //每幾個小時就編成一組...目前只設定1, 6, 8, 12, 24小時為單位的Group，如果到Month則是月為單位...
                if (type != GroupType.Month)
                {
                    // Non-month types step by as many hours as the GroupType's numeric value.
                    checkPoint = checkPoint.AddHours((int)type);
                }
                else 
                {
                    checkPoint = checkPoint.AddMonths(1);
                }
                //end TimeRange
                if (checkPoint >= to) break;
                pair.End = checkPoint;
                // Add throws ArgumentException if two buckets produce the same label, for example
                // two buckets of a non-Hour type that start on the same day.
                timeGroup.Add(label, pair);
            }
            // timeGroup 中包含從 from~to 所有的時間區段....            
            pair.End = to;
            // Example, Month: from on day 15 of month M and to on day 10 of month M+2 give buckets
            // starting on day 1 of M, M+1 and M+2; the last one ends at to, so it is shorter than
            // a month.
            timeGroup.Add(label, pair);

            return timeGroup;
        }
        /// <summary>
        /// Get Formated Label
        /// </summary>
        /// <param name="gType"></param>
        /// <param name="pair"></param>
        /// <returns></returns>
        private string GetTimeLabel(GroupType gType, TimeRange pair)
        {
            if (gType == GroupType.Hour) return pair.StartTime;
            return pair.StartDay;
        }
    }
}
