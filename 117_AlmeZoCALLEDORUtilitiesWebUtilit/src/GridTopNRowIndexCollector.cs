/*
 * Scans a grid query result XML file once and returns the row indexes of its top N rows, ranked by
 * one sort column. GetTopNRowIndexArray drives the work. GetSortedFieldIndex picks the column and
 * the order from the content unit. CollectTopNRowIndex then streams every ITEM, wraps the sort
 * column's display value and row index in a GridReportItem, and keeps these in a bounded
 * ArrayList. A StringSort, NumberSort or DateTimeSort, chosen from the column's functor
 * association when the first value is read, orders that list; the list is cut back to N each time
 * it fills to 1024 items and once more at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;
using log4net;
using ReportUtility = AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard.ReportUtility;
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    #region Sort
    /// <summary>
    /// StringSort
    /// </summary>
    internal class StringSort : IComparer {
        /// <summary>
        /// Sort direction: ASC puts the smaller RowData first, while DESC and any other value put
        /// the greater first.
        /// </summary>
        private OrderType m_OrderType;
        /// <summary>
        /// 排序語法為遞減或是遞增..
        /// </summary>
        /// <param name="sortOrder"></param>
        public StringSort(OrderType sortOrder)
        {
            this.m_OrderType = sortOrder;
        }
        #region IComparer 成員
        /// <summary>
        /// Compares RowData with string.CompareTo, which uses the current culture, so numbers that
        /// reach this comparer rank as text: ascending, "10" comes before "9". Both arguments must
        /// be GridReportItem, or the cast throws InvalidCastException.
        /// </summary>
        public int Compare(object x, object y)
        {
            GridReportItem aItem = (GridReportItem)x;
            GridReportItem bItem = (GridReportItem)y;
            OrderType o = m_OrderType;
            switch (o)
            {
                case OrderType.DESC://因為要拿ASC的第一個，因此Order by 都是ASC
                    return bItem.RowData.CompareTo(aItem.RowData);
                case OrderType.ASC:
                    return aItem.RowData.CompareTo(bItem.RowData);
                default:
                    return bItem.RowData.CompareTo(aItem.RowData);
            }
        }
        #endregion
    }
    /// <summary>
    /// NumberSort
    /// </summary>
    internal class NumberSort : IComparer
    {
        private OrderType m_OrderType;
        public NumberSort(OrderType sortOrder)
        {
            this.m_OrderType = sortOrder;
        }
        #region IComparer 成員

        /// <summary>
        /// An empty RowData is overwritten in the item itself with the text of float.MinValue, so
        /// blanks come first ascending and last descending, and the item keeps that text after the
        /// sort. Non-empty text that float.Parse rejects throws FormatException during the sort.
        /// </summary>
        public int Compare(object x, object y)
        {
            GridReportItem aItem = (GridReportItem)x;
            GridReportItem bItem = (GridReportItem)y;
            //將空白取代為最小值
            if (aItem.RowData.Length == 0) aItem.RowData = float.MinValue.ToString();
            if (bItem.RowData.Length == 0) bItem.RowData = float.MinValue.ToString();
            switch (this.m_OrderType)
            {
                case OrderType.DESC://因為要拿ASC的第一個，因此Order by 都是ASC
                    // As in the string and date comparers, descending puts the larger value first.
                    return float.Parse(bItem.RowData).CompareTo(float.Parse(aItem.RowData));
                case OrderType.ASC:
                    return float.Parse(aItem.RowData).CompareTo(float.Parse(bItem.RowData));
                default:
                    return float.Parse(bItem.RowData).CompareTo(float.Parse(aItem.RowData));
            }
        }

        #endregion
    }
    /// <summary>
    /// DateTimeSort
    /// </summary>
    internal class DateTimeSort : IComparer
    {
        private OrderType m_OrderType;
        public DateTimeSort(OrderType sortOrder)
        {
            this.m_OrderType = sortOrder;
        }
        /// <summary>
        /// Empty values become the current culture's text for DateTime.MinValue and are parsed back
        /// with the same culture, so blanks rank as the earliest time. Text that DateTime.Parse
        /// rejects throws FormatException during the sort.
        /// </summary>
        public int Compare(object x, object y)
        {
            GridReportItem aItem = (GridReportItem)x;
            GridReportItem bItem = (GridReportItem)y;

            //將空白取代為最小值
            if (aItem.RowData.Length == 0) aItem.RowData = DateTime.MinValue.ToString();
            if (bItem.RowData.Length == 0) bItem.RowData = DateTime.MinValue.ToString();
            switch (this.m_OrderType)
            {
                case OrderType.DESC://因為要拿ASC的第一個，因此Order by 都是ASC
                    return DateTime.Parse(bItem.RowData).CompareTo(DateTime.Parse(aItem.RowData));
                case OrderType.ASC:
                    return DateTime.Parse(aItem.RowData).CompareTo(DateTime.Parse(bItem.RowData));
                default:
                    return DateTime.Parse(bItem.RowData).CompareTo(DateTime.Parse(aItem.RowData));
            }
        }
    }
    #endregion
    /// <summary>
    /// 每個Item包含，內容與該Row在Grid Result中的RowIndex
    /// </summary>
    public class GridReportItem
    {
        /// <summary>
        /// Zero-based position of the row among the ITEM elements of the result view; this is the
        /// value GetTopNRowIndexArray returns.
        /// </summary>
        public int Index
        {
            get { return this.m_iIndex; }
            set { this.m_iIndex = value; }
        }
        /// <summary>
        /// Display text of the sort column for this row; NumberSort and DateTimeSort may overwrite
        /// an empty value.
        /// </summary>
        public string RowData
        {
            get { return m_rowData; }
            set { this.m_rowData = value; }
        }
        public GridReportItem(string dataItem, int iRow)
        {
            this.m_rowData = dataItem;
            this.m_iIndex = iRow;
        }
        /// <summary>
        /// An index of -1 with empty data marks an item that points at no row.
        /// </summary>
        public GridReportItem()
        {
            this.m_rowData = "";
            this.m_iIndex = -1;
        }
        private string m_rowData;
        private int m_iIndex;
    }
    /// <summary>
    /// This Class use to find TopN number in Grid Query Result 
    /// </summary>
    public class GridTopNRowIndexCollector
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(GridTopNRowIndexCollector));

        /// <summary>
        /// 找出排序欄位在Grid結果集中的位置與排序方式
        /// </summary>
        /// <param name="aUnit"></param>
        /// <param name="fieldIDs"></param>
        private void GetSortedFieldIndex(ref ContentUnit aUnit, ref string[] fieldIDs)
        {
            // Only the first field from GetSortedDataField counts. With none, m_enOrderBy keeps
            // its default and m_sortColumnIndex keeps the 0 set by the constructor, so the first
            // column is ranked.
            bool hasSortedField = false;
            string sortedFieldName = "";
            List<ReportField> sortedFields = aUnit.GetSortedDataField();
            if (sortedFields.Count > 0)
            {
                hasSortedField = true;
                sortedFieldName = sortedFields[0].Name;
                m_enOrderBy = sortedFields[0].OrderBy;
            }
            // If the name occurs more than once in fieldIDs, the last match wins; with no match
            // the index keeps its earlier value.
            for (int i = 0; i < fieldIDs.Length; i++)
            {
                if (hasSortedField && sortedFieldName == fieldIDs[i])
                {
                    m_sortColumnIndex = i;
                }
            }
        }
        /// <summary>
        /// 對TopN的內容進行排序
        /// </summary>
        /// <param name="iStart"></param>
        /// <param name="iCount"></param>
        private void SortData(int iStart, int iCount)
        {
            // 對於已知的部分進行排序，寫入並過濾至TopN
            m_TopNData.Sort(iStart, iCount, m_Comparer);
        }
        /// <summary>
        /// 對於Grid結果集中找到TopN筆Row Index，以Array return給Grid Exporter
        /// </summary>
        /// <param name="aUnit"></param>
        /// <param name="fieldIDs"></param>
        private void CollectTopNRowIndex(ref ContentUnit aUnit, ref string[] fieldIDs)
        {

            int currentRowIndex = 0;
            bool bDisplayNameFlag = false;

            // Must run first: the lookups below index fieldIDs with m_sortColumnIndex, and the
            // comparer is built from m_enOrderBy.
            GetSortedFieldIndex(ref aUnit, ref fieldIDs);

            // N is read from the Data field properties, not from the sorted field's own settings.
            m_iTopN = aUnit.GetProperties(FieldType.Data).TopN;

            string displayName = m_translator.GetFieldDisplayNameById(fieldIDs[m_sortColumnIndex]);
            // Decided once for the whole scan: when true, each raw value is replaced by its
            // translated display name, so rows are ranked by the text users see.
            bDisplayNameFlag = m_translator.IsTranslatableField(fieldIDs[m_sortColumnIndex]);

            XmlTextReader xReader = null;
            
            try
            {
                using (xReader = new XmlTextReader(new FileStream(m_xmlPath, FileMode.Open)))
                {                    
                    // With no resolver, the reader does not fetch external DTDs or entities that
                    // the file references.
                    xReader.XmlResolver = null;
                    // Only the first VIEW is read, and only from its first ITEM on; without them
                    // nothing is collected and GetTopNRowIndexArray returns null.
                    if (xReader != null && xReader.ReadToDescendant("VIEW") && xReader.ReadToDescendant("ITEM"))
                    {
                        do
                        {
                            // Position of the FIELD within the current ITEM, matched against
                            // m_sortColumnIndex to find the sort cell; it restarts at 0 for each
                            // row.
                            int iFieldIndex = 0;
                            // An ITEM with no FIELD child adds no item but still advances
                            // currentRowIndex.
                            if (xReader.ReadToDescendant("FIELD"))
                            {
                                if (currentRowIndex < m_iTopN)
                                {
                                    do
                                    {
                                        if (iFieldIndex == m_sortColumnIndex)
                                        {
                                            // Only the sort cell's text is read; other FIELD
                                            // elements are passed over by position.
                                            string strData = xReader.ReadString();
                                            string displayValue = "";

                                            // An empty cell stays "" and is never sent to the
                                            // translator.
                                            if (strData != string.Empty)
                                            {
                                                if (bDisplayNameFlag)
                                                {
                                                    displayValue = m_translator.GetValueDisplayNameByValue(
                                                         fieldIDs[m_sortColumnIndex], strData);
                                                }
                                                else
                                                {
                                                    displayValue = strData;
                                                }
                                            }
                                            // The comparer is fixed by the association of the
                                            // first sort cell read and kept for the rest of the
                                            // scan.
                                            if (m_enRowData == enRowDataType.enUndefine)
                                            {
                                                // we should check that the first time we read data, this value might change by different functors if we put the check out of this look
                                                // we should build a comparer, depneding on the required functor
                                                // almost the same as the default case,  but we do not check the datetime...
                                                // 1.2007/1/1 10:00:00, 2.2006/12/30 00:00:00, it will sort by wrongly
                                                // After checking , that's why we need to create a string comparer here
                                                string functorAssociationID = m_UIMeta.GetFunctorAssociationIDByFieldID(fieldIDs[m_sortColumnIndex]);

                                                // Numeric associations compare as float and the date
                                                // wizard association as DateTime; every other
                                                // association, unknown ones included, compares as
                                                // text.
                                                switch (functorAssociationID)
                                                {
                                                    case "FT_ASS_NUMERIC":
                                                        m_enRowData = enRowDataType.enNumber;
                                                        this.m_Comparer = new NumberSort(m_enOrderBy);
                                                        break;
                                                    case "OP_ASS_DATE_WIZARD":
                                                        m_enRowData = enRowDataType.enDate;
                                                        this.m_Comparer = new DateTimeSort(m_enOrderBy);
                                                        break;
                                                    default:
                                                        m_enRowData = enRowDataType.enString;
                                                        this.m_Comparer = new StringSort(m_enOrderBy);
                                                        break;
                                                }
                                            }
                                            // This check covers only the first N rows. An empty
                                            // cell also fails TryParse, so within those rows
                                            // blanks rank as 0, not as float.MinValue.
                                            if (m_enRowData == enRowDataType.enNumber)
                                            {
                                                float floatTest = -1;
                                                // Numeric values must parse as the float that
                                                // NumberSort reads, so decimal values are kept.
                                                if (!float.TryParse(displayValue, out floatTest))
                                                {
                                                    // DisplayValue is not valid, change it to zero
                                                    // normally this should not happen
                                                    m_logger.Debug(string.Format("CollectTopNRowIndex: the strData :{0} has change to 0 ", displayValue));
                                                    displayValue = "0";
                                                }
                                            }
                                            // The item keeps currentRowIndex, which survives every
                                            // sort and is the value finally returned.
                                            GridReportItem tmpData = new GridReportItem(displayValue, currentRowIndex);
                                            m_TopNData.Add(tmpData);
                                        }
                                        iFieldIndex++;
                                    }
                                    while (xReader.ReadToNextSibling("FIELD"));
                                }
                                // After the Nth row, the first N items are sorted once; with fewer
                                // than N rows this never fires and only the final sort applies.
                                if (currentRowIndex == m_iTopN - 1)
                                {
                                    SortData(0, m_TopNData.Count);
                                }

                                // After TopN rows, values are buffered without the numeric check. A
                                // buffer with no comparer throws on its first sort.
                                if (currentRowIndex >= m_iTopN)
                                {
                                    do
                                    {
                                        if (iFieldIndex == m_sortColumnIndex)
                                        {
                                            string strData = xReader.ReadString();
                                            string displayValue = "";

                                            if (strData != string.Empty)
                                            {
                                                if (bDisplayNameFlag)
                                                {
                                                    displayValue = m_translator.GetValueDisplayNameByValue(
                                                         fieldIDs[m_sortColumnIndex], strData);
                                                }
                                                else
                                                {
                                                    displayValue = strData;
                                                }
                                            }                                            

                                            GridReportItem tmpData = new GridReportItem(displayValue, currentRowIndex);
                                            m_TopNData.Add(tmpData);
                                        }
                                        iFieldIndex++;
                                    }
                                    while (xReader.ReadToNextSibling("FIELD"));
                                    // Example: with N = 10, rows 0 to 9 fill 10 slots and rows 10
                                    // to 1023 bring the list to 1024, so it is sorted and cut to
                                    // the best 10, then refills. The test is for equality, so when
                                    // N is 1024 or more the count is already past 1024 here and
                                    // the list holds every row until the final sort.
                                    if (m_TopNData.Count == m_iSortedArraySize)
                                    {
                                        SortData(0, m_TopNData.Count);
                                        // After sorting, positions 0 to N-1 hold the best N;
                                        // everything after them is dropped.
                                        m_TopNData.RemoveRange(this.m_iTopN, m_TopNData.Count - this.m_iTopN);
                                    }
                                   }
                                }
                            // Counts every ITEM, whether or not it produced a sort cell, so the
                            // indexes match row positions in the file.
                            currentRowIndex++;

                        } while (xReader.ReadToNextSibling("ITEM"));
                        
                        // Covers rows read since the last trim and results with fewer than N rows.
                        // ArrayList.Sort is not stable, so which of several equal values survive
                        // the cut is not fixed.
                        SortData(0, m_TopNData.Count); 
                        if (m_TopNData.Count > this.m_iTopN)
                        {
                            m_TopNData.RemoveRange(this.m_iTopN, m_TopNData.Count - this.m_iTopN);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged with the instance ID and rethrown; the finally block still
                // closes the reader.
                m_logger.Debug(string.Format("[InstanceID = {0}] Error on reading Grid Table result", m_strInstanceID), e);
                throw e;
            }
            finally
            {
                if (xReader != null)
                {
                    xReader.Close();                    
                }
            }            
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="strInstanceID"></param>
        /// <param name="strResultPath"></param>
        public GridTopNRowIndexCollector(string strInstanceID, string strResultPath, UITranslator translator, UIMetaQuery uiMeta)
        {
            this.m_strInstanceID = strInstanceID;
            m_xmlPath = strResultPath;
            this.m_translator = translator;
            this.m_UIMeta = uiMeta;
            // Column 0 is the fallback when the unit names no sorted field that matches fieldIDs.
            this.m_sortColumnIndex = 0;
            // Field initializers run before the constructor body, so m_iSortedArraySize is already
            // 1024 here and sets the initial capacity.
            this.m_TopNData = new ArrayList(m_iSortedArraySize);
            // log4net is configured again from the logger file each time an instance is built.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation()));
        }


        /// <summary>
        /// 取得Grid匯出報表所需要的rowindex
        /// </summary>
        /// <param name="aUnit"></param>
        /// <param name="fieldIDs"></param>
        /// <returns></returns>
        public Array GetTopNRowIndexArray(ref ContentUnit aUnit, ref string[] fieldIDs)
        {            
            //第一次遍歷整個Result XML , 收集到TopN筆資料的rowid
            CollectTopNRowIndex(ref aUnit, ref fieldIDs);
            //比較TopN Data，分析TopN Data找到Column，從Column找到Data，轉成陣列
            if (m_TopNData.Count > 0)
            {
                // One slot per row kept: at most TopN, fewer when the result has fewer rows.
                Array rowIDArray = Array.CreateInstance(typeof(int), m_TopNData.Count);
                // Indexes are copied in sorted order, so element 0 is the best row. m_TopNData and
                // the comparer are never reset, so a second call on the same instance adds to the
                // rows kept by the first.
                for (int i = 0; i < m_TopNData.Count; i++)
                    rowIDArray.SetValue(((GridReportItem)m_TopNData[i]).Index, i);
                return rowIDArray;
            }
            else return null;            
        }

        private string m_strInstanceID = "";
        private string m_xmlPath;

        /// <summary>
        /// Number of rows to keep, read from the unit on each collection.
        /// </summary>
        private int m_iTopN;
        private int m_sortColumnIndex;
		private OrderType m_enOrderBy; // sort order
        private UITranslator m_translator = null;
        /// <summary>
        /// Stays enUndefine until the first sort cell is read, then fixes the comparer type.
        /// </summary>
        private enRowDataType m_enRowData = enRowDataType.enUndefine;
        private IComparer m_Comparer;
        private UIMetaQuery m_UIMeta;
        private ArrayList m_TopNData;        
        /// <summary>
        /// Size at which the buffer is sorted and trimmed back to N.
        /// </summary>
        private int m_iSortedArraySize = 1024;
    }    
}
