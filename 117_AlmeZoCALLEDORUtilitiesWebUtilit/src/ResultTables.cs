/*
 * Reads an ad hoc query result XML into string-typed DataTables, one per VIEW, with no filtering
 * or aggregation. ReadViews streams the file given to the constructor, and ReadTable builds tables
 * in the same way from XmlDocument nodes chosen by an XPath. A data view becomes a table whose
 * columns are named from the DisplayName attributes of its first ITEM's FIELD elements, with one
 * row per ITEM. An empty time-group view becomes a single column of bucket labels from
 * GetTimeGroupList.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using ReportUtility = AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard.ReportUtility;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// This class is used to analyze the AdHocQuery result and convert to DataTable List and return to the caller
    /// </summary>
    public class ResultTables
    {        
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ResultTables));
        private XmlReader xReader;
        private string filePath = "";
        private List<DataTable> m_Tables = new List<DataTable>();
        /// <summary>
        /// Construct Result Tables with input File Path.
        /// </summary>
        /// <param name="filepath"></param>
        public ResultTables(string filepath)
        {
            InitLog4net();
            filePath = filepath; 
            // With an empty path nothing is read or logged and Count is 0; a null path passes this
            // test and makes ReadViews throw when it opens the file.
            if (filePath != string.Empty)
            {
                ReadViews();
            }
        }
        /// <summary>
        /// Init Log4net
        /// </summary>
        private void InitLog4net()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation()));
        }
        /// <summary>
        /// return Table count, If not Initial, 0 will be return.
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
        /// Get DataTable at specific index, if index is out of range, an exception will be thrown
        /// </summary>
        /// <param name="index">index of DataTable</param>
        /// <returns></returns>
        public DataTable GetTableAt(int index)
        {
            return m_Tables[index];
        }
        /// <summary>
        /// Get DataTable with specific TableName, If TableName not exist, return empty DataTable
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable GetTableByName(string tableName)
        {
            for (int i = 0; i < m_Tables.Count; i++)
            {
                if (m_Tables[i].TableName == tableName) return m_Tables[i];
            }
            // The returned table is new and not added to the list, so changes to it are not kept.
            return new DataTable(tableName);
        }
        /// <summary>
        /// Reading result to DataTable
        /// </summary>
        public void ReadViews()
        {            
            // No exception handling here: a missing file or malformed XML goes straight to the
            // caller.
            XmlTextReader textReader = new XmlTextReader(new FileStream(filePath, FileMode.Open));
            textReader.XmlResolver = null;
            xReader = textReader;
            // Starts a new list, dropping tables from any earlier read.
            m_Tables = new List<DataTable>();
            xReader.MoveToContent();
            if (xReader.ReadToDescendant("VIEW"))
            {
                do
                {
                    DataTable dt = new DataTable();
                    //read title
                    if (xReader.HasAttributes)
                    {
                        dt.TableName = xReader.GetAttribute("DisplayName");                        
                    }
                    // A data view is recognized only by having exactly two attributes, whatever
                    // their names; any other count falls to the empty-element test.
                    if (xReader.AttributeCount == 2)
                    {
                        //read data                     
                        if (xReader.ReadToDescendant("ITEM"))
                        {
                            List<string> headers = new List<string>();
                            // The first ITEM gives the column names, from each FIELD's DisplayName
                            // attribute, and also the first row, from the FIELD text. All columns
                            // are strings.
                            if (xReader.ReadToDescendant("FIELD"))
                            {
                                do
                                {
                                    //add column
                                    DataColumn col = dt.Columns.Add();
                                    col.ColumnName = xReader.GetAttribute("DisplayName");
                                    col.DataType = typeof(string);
                                    if (xReader.IsEmptyElement) headers.Add(string.Empty);
                                    else headers.Add(xReader.ReadString());
                                } while (xReader.ReadToNextSibling("FIELD"));
                                
                            }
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
                                        // Cells are filled by position: extra FIELD elements make
                                        // the indexer throw IndexOutOfRangeException, and missing
                                        // ones leave the cells DBNull.
                                        dr[index] = xReader.ReadString();
                                        index++;
                                    } while (xReader.ReadToNextSibling("FIELD"));
                                }
                                dt.Rows.Add(dr);
                            }
                        }
                    }
                    else if (xReader.IsEmptyElement)
                    {
                        // An empty VIEW without a GroupType attribute reaches Enum.Parse with null
                        // and throws ArgumentNullException.
                        dt.Columns.Add(xReader.GetAttribute("FieldName"), typeof(string));
                        GroupType gType = (GroupType)System.Enum.Parse(typeof(GroupType), xReader.GetAttribute("GroupType"));
                        DateTime from = DateTime.Parse(xReader.GetAttribute("From"));
                        DateTime to = DateTime.Parse(xReader.GetAttribute("To"));
                        Dictionary<string, TimeRange> timeGroup = GetTimeGroupList(gType, from, to);
                        foreach (string label in timeGroup.Keys)
                        {
                            DataRow dr = dt.NewRow();
                            dr[0] = label;
                            dt.Rows.Add(dr);
                        }                        
                    }
                    // Every VIEW adds a table, even one that matched neither branch, which then
                    // has only its name.
                    m_Tables.Add(dt);
                } while (xReader.ReadToNextSibling("VIEW"));
            }
            xReader.Close();
        }
        /// <summary>
        /// Reading xml Document to DataTable
        /// </summary>
        /// <param name="xDoc"></param>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public List<DataTable> ReadTable(ref XmlDocument xDoc, string xPath)
        {
            List<DataTable> tables = new List<DataTable>();
            string strXPath = xPath;
            // xDoc is only read, never replaced, even though it is passed by ref.
            XmlNodeList views = xDoc.SelectNodes(strXPath);
            for (int i = 0; i < views.Count; i++)
            {
                XmlNode view = views[i];
                // Each selected node needs a DisplayName attribute; without one the Value access
                // throws NullReferenceException.
                DataTable dt = new DataTable(view.Attributes["DisplayName"].Value);
                //this is a time data table
                if (!view.HasChildNodes)
                {
                    // A childless node without a non-empty GroupType gives a table with no columns
                    // and no rows.
                    if (view.Attributes["GroupType"] != null && view.Attributes["GroupType"].Value != string.Empty)
                    {
                        dt.Columns.Add(new DataColumn(view.Attributes["FieldName"].Value, typeof(string)));
                        GroupType gType = (GroupType)System.Enum.Parse(typeof(GroupType), view.Attributes["GroupType"].Value);
                        DateTime from = DateTime.Parse(view.Attributes["From"].Value);
                        DateTime to = DateTime.Parse(view.Attributes["To"].Value);
                        Dictionary<string, TimeRange> timeGroup = GetTimeGroupList(gType, from, to);
                        foreach (string label in timeGroup.Keys)
                        {
                            DataRow dr = dt.NewRow();
                            dr[0] = label;
                            dt.Rows.Add(dr);
                        }
                    }
                }
                else
                {
                    // this is Grid table
                    XmlNode header = view.ChildNodes[0];
                    //create datatable columns
                    for (int j = 0; j < header.ChildNodes.Count; j++)
                    {
                        // Column names come from the children of the first child node, which must
                        // each have a DisplayName attribute.
                        DataColumn col = dt.Columns.Add();
                        col.ColumnName = header.ChildNodes[j].Attributes["DisplayName"].Value;
                        col.DataType = typeof(string);
                    }
                    //create datatable data
                    for (int j = 0; j < view.ChildNodes.Count; j++)
                    {
                        // Every child node, including the first one used for column names, becomes
                        // a row, as in ReadViews.
                        XmlNode row = view.ChildNodes[j];
                        DataRow dr = dt.NewRow();
                        for (int k = 0; k < row.ChildNodes.Count; k++)
                        {
                            // InnerXml keeps markup, so escaped characters stay escaped (a cell
                            // holding & comes back as &amp;), whereas ReadViews uses ReadString
                            // and gets decoded text.
                            dr[k] = row.ChildNodes[k].InnerXml;
                        }
                        dt.Rows.Add(dr);
                    }
                }
                tables.Add(dt);
            }
            return tables;
        }
        /// <summary>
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
            DateTime checkPoint = from;
            switch (type)
            {
                case GroupType.Hour: checkPoint = checkPoint.AddMinutes(-checkPoint.Minute); break;
                case GroupType.Day: checkPoint = checkPoint.Date; break;
                // A start on a Wednesday afternoon moves back three days to Sunday at midnight, so
                // the first bucket can begin before from.
                case GroupType.Week: checkPoint = checkPoint.AddDays(-(int)checkPoint.DayOfWeek).Date; break;
                case GroupType.Month: checkPoint = new DateTime(checkPoint.Year, checkPoint.Month, 1); break;
            }
            m_logger.Info(string.Format("Start from check point ={0}  ", checkPoint.ToString()));
            string label;
            TimeRange pair = new TimeRange();
            while (true)
            {
                pair = new TimeRange();
                pair.Start = checkPoint;
                label = GetTimeLabel(type, pair);
                if (type != GroupType.Month)
                {
                    // Non-month types step by as many hours as the GroupType's numeric value;
                    // Month steps one calendar month instead.
                    checkPoint = checkPoint.AddHours((int)type);
                }
                else
                {
                    checkPoint = checkPoint.AddMonths(1);
                }
                // The bucket whose step reaches or passes to is not added here; it is closed at to
                // after the loop, so at least one bucket always exists.
                if (checkPoint >= to) break;
                pair.End = checkPoint;
                timeGroup.Add(label, pair);
            }
            pair.End = to;
            // Dictionary.Add throws ArgumentException when this label, or any earlier one, is
            // repeated, for example two non-Hour buckets that start on the same day.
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
            // Hour buckets use the start time as the label; all other types use the start day,
            // so Day buckets show the date alone.
            if (gType == GroupType.Hour) return pair.StartTime;
            return pair.StartDay;
        }
    }
}
