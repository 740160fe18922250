/*
 * Defines report content models and related enums. GridData keeps an ordered list of GridTable
 * objects and renders them as HTML in one of two layouts, copying its own display settings into
 * each table right before reading that table's markup. TableData accumulates numeric values under
 * string keys and keeps a mapping from first categories to distinct second categories. It derives
 * HasData from the sum of those values. Both classes set their content type and other inherited
 * ContentData fields in their constructors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.ComponentModel;

using log4net;
using log4net.Config;

using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// Each OuterHTML read copies this object's settings into every table. Settings changed on a
    /// table directly are therefore overwritten on the next read.
    /// </summary>
    public class GridData : ContentData
    {
        public GridData(string title)
        {
            m_Title = title;
            m_CType = ContentType.GridTable;
            m_ResultTables = new List<GridTable>();
        }

        /// <summary>
        /// Chooses the layout in OuterHTML: true renders each table on its own, false joins them
        /// inside one outer table.
        /// </summary>
        public bool IsSaperated
        {
            set { m_isSaperated = value; }
            get { return m_isSaperated; }
        }

        /// <summary>
        /// Applied only by the separated layout, since the joined layout always turns table headers
        /// off.
        /// </summary>
        public bool ShowHeader
        {
            get { return m_showHeader; }
            set { m_showHeader = value; }
        }

        public int CharSpanToAddWbr
        {
            get { return m_CharSpanToAddWbr; }
            set { m_CharSpanToAddWbr = value; }
        }

        public void AddTable(GridTable aTable)
        {
            m_ResultTables.Add(aTable);
        }

        /// <summary>
        /// Wraps the DataTable in a new GridTable that carries the given header.
        /// </summary>
        public void AddTable(string tableheader, System.Data.DataTable aTable)
        {
            GridTable gt = new GridTable(tableheader, aTable);
            m_ResultTables.Add(gt);
        }

        /// <summary>
        /// The index must be within 0 to TableCount-1, otherwise the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public GridTable GetTable(int index)
        {
            return m_ResultTables[index];
        }

        public int TableCount
        {
            get { return m_ResultTables.Count; }
        }

        /// <summary>
        /// Builds new markup on every read and changes the tables' properties as it goes.
        /// </summary>
        public System.Text.StringBuilder OuterHTML
        {
            get
            {
                if(m_isSaperated)
                {
                    return GetSeperatedTable();
                }
                return GetJoinedTable();  
            }
        }

        /// <summary>
        /// Before a table's InnerHTML is read, it is given the inherited ViewID and TemplateID plus
        /// ShowHeader and CharSpanToAddWbr. Each table is wrapped in its own 750px bordered table
        /// and followed by a 10px spacer table. An empty list gives an empty result.
        /// </summary>
        private StringBuilder GetSeperatedTable()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < m_ResultTables.Count; ++i )
            {
                m_ResultTables[i].ViewID = m_ViewID;
                m_ResultTables[i].TemplateID = m_TemplateID;
                m_ResultTables[i].ShowHeader = m_showHeader;
                m_ResultTables[i].CharSpanToAddWbr = m_CharSpanToAddWbr;
                sb.AppendLine(string.Format("<table width=\"750px\" class=\"border\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">\n{0}</table>", m_ResultTables[i].InnerHTML));
                sb.AppendLine("<table width=\"98%\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" >");
                sb.AppendLine("<tr> <td height=\"10\"></td></tr>\n</table>");
            }
            return sb;
        }


        /// <summary>
        /// All tables share one 98%-wide bordered table. The first gets header class tableheader
        /// and the rest get tableheader2, headers are switched off, and TemplateID is not passed
        /// on. A spacer table follows. With no tables, the result is an empty bordered table plus
        /// the spacer.
        /// </summary>
        private StringBuilder GetJoinedTable()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<table width=\"98%\" class=\"border\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">");
            for (int i = 0; i < m_ResultTables.Count; ++i)
            {
                m_ResultTables[i].ViewID = m_ViewID;
                if (i != 0)
                {
                    m_ResultTables[i].TableHeaderCss = "tableheader2";
                }
                else
                {
                    m_ResultTables[i].TableHeaderCss = "tableheader";
                }
                m_ResultTables[i].ShowHeader = false;
                m_ResultTables[i].CharSpanToAddWbr = m_CharSpanToAddWbr;
                sb.AppendLine(m_ResultTables[i].InnerHTML.ToString());
            }
            sb.AppendLine("</table>\n<table width=\"98%\" class=\"border\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" >");
            sb.AppendLine("<tr> <td height=\"10\"></td></tr>");
            sb.AppendLine("</table>");
            return sb;
        }

        private List<GridTable> m_ResultTables;
        private bool m_isSaperated;
        private bool m_showHeader;
        private int m_CharSpanToAddWbr;

    }

    /// <summary>
    /// Accumulates numbers by string key and maps each first category to a list of distinct second
    /// categories.
    /// </summary>
    public class TableData : ContentData
    {

        public TableData()
        {
            m_CType = ContentType.DynamicTable;
            m_ColumnNames = new string[0];
            m_ValueSet = new Dictionary<string, double>();
            m_CategoryMapping = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Recomputed on every read as whether the values sum to more than zero, and stored in the
        /// inherited hasData. A value passed to the setter is replaced on the next read. For
        /// example, values 5 and -5 sum to 0, so the result is false.
        /// </summary>
        public override bool HasData
        {
            get
            {
                double sum = 0;
                foreach (var item in m_ValueSet.Values)
                {
                    sum += item;
                }
                hasData = (sum > 0) ? true : false;
                return hasData;
            }
            set { hasData = value; }
        }

        public int FirstCategoryCount
        {
            get { return m_CategoryMapping.Count; }
        }

        /// <summary>
        /// ColumnCount and TableColumnCount both report the length of TableColunmNames, so that
        /// property must not be set to null.
        /// </summary>
        public int ColumnCount
        {
            get { return m_ColumnNames.Length; }
        }

        public int TableColumnCount
        {
            get { return m_ColumnNames.Length; }
        }

        public bool IsFirstCategory(string name)
        {
            return m_CategoryMapping.ContainsKey(name);
        }

        public Dictionary<string, List<string>> CategoryMapping
        {
            get { return m_CategoryMapping; }
        }

        public string DataTitle
        {
            get { return m_DataTitle; }
            set { m_DataTitle = value; }
        }

        public string CategoryTitle
        {
            get { return m_CategoryTitle; }
            set { m_CategoryTitle = value; }
        }

        public string SubCategoryTitle
        {
            get { return m_SubCategoryTitle; }
            set { m_SubCategoryTitle = value; }
        }

        public string SeriesTitle
        {
            get { return m_SeriesTitle; }
            set { m_SeriesTitle= value; }
        }

        /// <summary>
        /// Walks the keys in the dictionary's enumeration order, the same order
        /// FirstCategoryNameList returns. An index out of range, including a negative one, gives an
        /// empty string.
        /// </summary>
        public string GetFirstCategoryNameAt(int index)
        {
            Dictionary<string, List<string>>.KeyCollection kcol = m_CategoryMapping.Keys;
            int i = 0;
            
            foreach (string name in kcol)
            {
                if (i == index)
                    return name;
                i++;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a new array on each read, so changes to it do not affect the mapping.
        /// </summary>
        public string[] FirstCategoryNameList
        {
            get 
            {
                Dictionary<string, List<string>>.KeyCollection kcol = m_CategoryMapping.Keys;
                string[] nameList = new string[kcol.Count];
                int i = 0;
                foreach (string name in kcol)
                {
                    nameList[i++] = name;
                }
                return nameList; 
            }
        }

        public string[] TableColunmNames
        {
            get { return m_ColumnNames; }
            set { m_ColumnNames = value; }
        }
        /// <summary>
        /// Repeated keys add up: AddValue("A", 2) followed by AddValue("A", 3) leaves 5.
        /// </summary>
        public void AddValue(string key, double value)
        {
            if (m_ValueSet.ContainsKey(key) == false)
            {
                m_ValueSet.Add(key, value);
                return;
            }
            m_ValueSet[key] += value;
        }
        
        /// <summary>
        /// A missing key reads as 0, so use ContainsValue to tell an absent key from a stored zero.
        /// </summary>
        public double GetValue(string key)
        {
            if (m_ValueSet.ContainsKey(key))
            {
                return m_ValueSet[key];
            }
            return 0;
        }


        /// <summary>
        /// Stores the caller's list itself, so the caller's later changes to it show in the
        /// mapping. Adding a first category that is already present throws ArgumentException from
        /// Dictionary.Add.
        /// </summary>
        public void AddMappingByList(string firstCategory, List<string> secondSeriesList)
        {
            m_CategoryMapping.Add(firstCategory, secondSeriesList);
        }

        /// <summary>
        /// A new first category is added even when secondCategory is empty, giving it an empty list
        /// that still counts in FirstCategoryCount. For an existing first category, a second
        /// category already in its list is not added again.
        /// </summary>
        public void AddMappingByItem(string firstCategory, string secondCategory)
        {
            if (m_CategoryMapping.ContainsKey(firstCategory))
            {
                if (false == m_CategoryMapping[firstCategory].Contains(secondCategory))
                {
                    m_CategoryMapping[firstCategory].Add(secondCategory);
                }
            }
            else
            {
                m_CategoryMapping.Add(firstCategory, new List<string>());
                if(secondCategory!=string.Empty)
                   m_CategoryMapping[firstCategory].Add(secondCategory);
            }
        }

        /// <summary>
        /// Returns a copy of the list, or an empty array for an unknown key.
        /// </summary>
        public string[] GetSecondCategory(string key)
        {
            if (m_CategoryMapping.ContainsKey(key))
            {
                return m_CategoryMapping[key].ToArray();
            }

            return new string[0];
        }

        public bool ContainsValue(string key)
        {
            return m_ValueSet.ContainsKey(key);
        }

        private Dictionary<string, double> m_ValueSet;
        private Dictionary<string, List<string>> m_CategoryMapping;
        private string[] m_ColumnNames;

        private string m_DataTitle = string.Empty;
        private string m_CategoryTitle = string.Empty;
        private string m_SeriesTitle = string.Empty;
        private string m_SubCategoryTitle = string.Empty;

        /// <summary>
        /// Read from FactoryResource each time an instance is created.
        /// </summary>
        private string m_StrGrandTotal = FactoryResource.Pivot_GrandTotal;
        private string m_StrTotal = FactoryResource.Pivot_Total;

    }

    /// <summary>
    /// DataOnly is set explicitly to 3, so Series is 0, Category is 1 and no member has the value
    /// 2.
    /// </summary>
    internal enum Orientaion
    {
        Series,
        Category,
        DataOnly = 3
    }

    public enum ChartSize
    {
        Small,
        Medium,	
        Large
    }

    public enum UnitStoreMode
    {
        Memory,
        Concrete
    }

    /// <summary>
    /// enNumber and enDate follow enString as 1 and 2, while enUndefine is fixed at 99.
    /// </summary>
    public enum enRowDataType
    {
        enString = 0,
        enNumber,
        enDate,
        enUndefine=99
    }
}
