/*
 * Models a report template's layout as nested tables of rows, cells and items, and converts it to
 * and from a small XML format. TemplateLayout owns a list of tables; each table holds rows, each
 * row holds columns (cells with optional col and row spans), and each column holds items keyed by
 * an integer priority with optional width and height. GenerateTemplateLayoutDoc walks this tree
 * depth first and writes TemplateLayout/table/tr/td/Item markup. GenerateTemplateLayoutObject
 * reads the same shape back, building each table bottom up and then appending it. ResetPriority
 * renumbers every item in document order so ids run 1, 2, 3 across all tables.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Data.SqlClient;
using System.Globalization;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// One content slot inside a cell; Priority serves as its id within a column and becomes the id
    /// attribute, while a Width or Height of 0 means that attribute is left out when writing.
    /// </summary>
    public class TemplateLayout_Item
    {
        private int m_Priority;
        private double m_Width;
        private double m_Height;

        public TemplateLayout_Item()
        {
            m_Width = 0;
            m_Height = 0;
        }

        public int Priority
        {
            set { m_Priority = value; }
            get { return m_Priority; }
        }

        public double Width
        {
            set { m_Width = value; }
            get { return m_Width; }
        }

        public double Height
        {
            set { m_Height = value; }
            get { return m_Height; }
        }
    }

    /// <summary>
    /// A table cell holding items; a span of 0 means no span attribute is written for it.
    /// </summary>
    public class TemplateLayout_Column
    {
        private int m_iColSpan;
        private int m_iRowSpan;

        /// <summary>
        /// Kept in insertion order, which is both the order items are written and the order
        /// GetContentItem indexes.
        /// </summary>
        private List<TemplateLayout_Item> m_ItemList = new List<TemplateLayout_Item>();

        public TemplateLayout_Column()
        {
            m_iColSpan = 0;
            m_iRowSpan = 0;
        }

        public int TotalUnitCount
        {
            get { return m_ItemList.Count; }
        }

        public int ColSpan
        {
            set { m_iColSpan = value; }
            get { return m_iColSpan; }
        }

        public int RowSpan
        {
            set { m_iRowSpan = value; }
            get { return m_iRowSpan; }
        }

        /// <summary>
        /// Linear scan that rejects an item whose Priority already exists in this cell, returning
        /// false and leaving the list unchanged; e.g. adding priority 5 twice keeps one entry and
        /// the second call returns false. Uniqueness is checked only within this cell, not across
        /// the table.
        /// </summary>
        public bool AddItem(TemplateLayout_Item contentItem)
        {
            bool carryDup = false;
            foreach (TemplateLayout_Item layoutItem in m_ItemList)
            {
                if (layoutItem.Priority == contentItem.Priority)
                {
                    carryDup = true;
                    break;
                }
            }
            if (!carryDup)
            {
                m_ItemList.Add(contentItem);
            }
            return !carryDup;
        }

        /// <summary>
        /// Removes the first item with an equal Priority, not necessarily the same instance; the
        /// break right after Remove ends the enumeration before the changed list is enumerated
        /// again, which would otherwise throw.
        /// </summary>
        public void RemoveContent(TemplateLayout_Item contentItem)
        {
            foreach (TemplateLayout_Item layoutItem in m_ItemList)
            {
                if (layoutItem.Priority == contentItem.Priority)
                {
                    m_ItemList.Remove(layoutItem);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null for an index at or past the end.
        /// </summary>
        public TemplateLayout_Item GetContentItem(int iIndex)
        {
            if (iIndex < m_ItemList.Count)
            {
                return m_ItemList[iIndex];
            }
            return null;
        }
        /// <summary>
        /// Returns the live list, so items added through it skip AddItem's duplicate check.
        /// </summary>
        public List<TemplateLayout_Item> GetAllItems()
        {
            return m_ItemList;
        }
    }

    public class TemplateLayout_Row
    {
        public int TotalColumnCount
        {
            get { return m_ColumnList.Count; }
        }

        /// <summary>
        /// Untyped list holding only TemplateLayout_Column values; GetColumn and the table's
        /// walkers cast each element back.
        /// </summary>
        private ArrayList m_ColumnList = new ArrayList();

        public TemplateLayout_Row()
        {
        }

        public void AddColumn(TemplateLayout_Column col)
        {
            m_ColumnList.Add(col);
        }

        public TemplateLayout_Column GetColumn(int iIndex)
        {
            if (iIndex < m_ColumnList.Count)
            {
                return (TemplateLayout_Column)m_ColumnList[iIndex];
            }
            return null;
        }

        /// <summary>
        /// Returns false and changes nothing when the index is at or past the end.
        /// </summary>
        public bool RemoveColumn(int iIndex)
        {
            if (iIndex < m_ColumnList.Count)
            {
                m_ColumnList.RemoveAt(iIndex);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the live list rather than a copy.
        /// </summary>
        public ArrayList GetAllColumn()
        {
            return m_ColumnList;
        }
    }

    public class TemplateLayout_Table
    {
        /// <summary>
        /// Largest column count seen among rows; AddRow and GetMaxColumnCount only ever raise it.
        /// </summary>
        private int m_MaxColumnCount;
        private List<TemplateLayout_Row> m_RowList = new List<TemplateLayout_Row>();

        public TemplateLayout_Table()
        {
        }

        public int MaxColumnCount
        {
            get { return m_MaxColumnCount; }
        }

        public int TotalRowCount
        {
            get { return m_RowList.Count; }
        }

        /// <summary>
        /// Appends the row and then rescans all rows to raise m_MaxColumnCount, so the row should
        /// already hold its columns; columns added to it later are counted only by
        /// GetMaxColumnCount.
        /// </summary>
        public void AddRow(TemplateLayout_Row col)
        {
            m_RowList.Add(col);
            foreach (TemplateLayout_Row rowItem in m_RowList)
            {
                if (rowItem.TotalColumnCount > m_MaxColumnCount)
                {
                    m_MaxColumnCount = rowItem.TotalColumnCount;
                }
            }
        }

        public TemplateLayout_Row GetRow(int iIndex)
        {
            if (iIndex < m_RowList.Count)
            {
                return m_RowList[iIndex];
            }
            return null;
        }

        public bool RemoveRow(int iIndex)
        {
            if (iIndex < m_RowList.Count)
            {
                m_RowList.RemoveAt(iIndex);
                return true;
            }
            return false;
        }

        public List<TemplateLayout_Row> GetAllRows()
        {
            return m_RowList;
        }

        /// <summary>
        /// Collects item priorities in row, column, item order, keeping repeats that occur in
        /// different cells.
        /// </summary>
        public ArrayList GetAllContentUnitPriorityIDs()
        {
            ArrayList unitList = new ArrayList();
            foreach (TemplateLayout_Row rowItem in m_RowList)
            {
                foreach (object objCol in rowItem.GetAllColumn())
                {
                    foreach (TemplateLayout_Item contentItem in ((TemplateLayout_Column)objCol).GetAllItems())
                    {
                        unitList.Add(contentItem.Priority);
                    }
                }
            }
            return unitList;
        }

        /// <summary>
        /// Numbers items consecutively in row, column, item order and leaves startIndex one past
        /// the last value used, so the next table continues the sequence; e.g. startIndex 4 with
        /// three items assigns 4, 5, 6 and leaves 7.
        /// </summary>
        public void ResetPriorityIDs(ref int startIndex)
        {
            foreach (TemplateLayout_Row rowItem in m_RowList)
            {
                foreach (object objCol in rowItem.GetAllColumn())
                {
                    foreach (TemplateLayout_Item contentItem in ((TemplateLayout_Column)objCol).GetAllItems())
                    {
                        contentItem.Priority = startIndex;
                        startIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Rescans the rows to pick up columns added after AddRow; e.g. rows with 2 and 4 columns
        /// give 4. It only raises the stored value, never lowers it.
        /// </summary>
        public int GetMaxColumnCount()
        {
            foreach (TemplateLayout_Row rowItem in m_RowList)
            {
                if (rowItem.TotalColumnCount > m_MaxColumnCount)
                {
                    m_MaxColumnCount = rowItem.TotalColumnCount;
                }
            }
            return m_MaxColumnCount;
        }
    }

    public class TemplateLayout
    {
        // xml document tag name
        private const string ROW_SPAN = @"rowspan";
        private const string COL_SPAN = @"colspan";
        private const string ContentItme = @"Item";
        private const string SubTABLE = @"table";
        /// <summary>
        /// Attribute names read back by the parser; the writer spells the same names inline.
        /// </summary>
        private const string PRIPRITY_ID = @"id";
        private const string WIDE_PERCENTENT = @"width";
        private const string Height_PERCENTENT = @"height";

        private ArrayList m_TableList = new ArrayList();
        /// <summary>
        /// Last generated XML, returned unchanged when there are no tables.
        /// </summary>
        private string m_strLayout;

        public TemplateLayout()
        {
        }

        public int TotalTableCount
        {
            get { return m_TableList.Count; }
        }

        public void AddTable(TemplateLayout_Table table)
        {
            m_TableList.Add(table);
        }

        public TemplateLayout_Table GetTable(int iIndex)
        {
            if (iIndex < m_TableList.Count)
            {
                return (TemplateLayout_Table)m_TableList[iIndex];
            }
            return null;
        }

        public bool RemoveTable(int iIndex)
        {
            if (iIndex < m_TableList.Count)
            {
                m_TableList.RemoveAt(iIndex);
                return true;
            }
            return false;
        }

        public void RemoveAllTable()
        {
            m_TableList.Clear();
        }

        public ArrayList GetAllTables()
        {
            return m_TableList;
        }

        /// <summary>
        /// Starts at 1 and threads one counter through all tables by ref, so ids are unique and
        /// gap-free across the whole layout; e.g. tables with 3 and 2 items get 1 to 3 and 4 to 5.
        /// </summary>
        public void ResetPriority()
        {
            int priorityId = 1;
            for (int i = 0; i < m_TableList.Count; i++)
            {
                ((TemplateLayout_Table)m_TableList[i]).ResetPriorityIDs(ref priorityId);
            }
        }

        /// <summary>
        /// Rebuilds the string only when at least one table exists; with none it returns the
        /// previous result, or null if nothing was ever generated.
        /// </summary>
        public string GenerateTemplateLayoutDoc()
        {
            if (m_TableList.Count > 0)
            {
                StringBuilder xmlbuild = new StringBuilder();
                xmlbuild.Append(@"<TemplateLayout>");
                for (int i = 0; i < m_TableList.Count; i++)
                {
                    AddTableString(ref xmlbuild, i);
                }
                xmlbuild.Append(@"</TemplateLayout>");
                m_strLayout = xmlbuild.ToString();
            }
            return m_strLayout;
        }

        /// <summary>
        /// Writes one tr per row; a table without rows still produces an empty table element.
        /// </summary>
        private void AddTableString(ref StringBuilder builder, int iIndex)
        {
            builder.Append(@"<table>");
            TemplateLayout_Table table = (TemplateLayout_Table)m_TableList[iIndex];
            if (table.TotalRowCount > 0)
            {
                for (int i = 0; i < table.TotalRowCount; i++)
                {
                    AddRowString(ref builder, table.GetRow(i));
                }
            }
            builder.Append(@"</table>");
        }

        private void AddRowString(ref StringBuilder builder, TemplateLayout_Row row)
        {
            builder.Append(@"<tr>");
            if (row.TotalColumnCount > 0)
            {
                for (int i = 0; i < row.TotalColumnCount; i++)
                {
                    AddColumnString(ref builder, row.GetColumn(i));
                }
            }
            builder.Append(@"</tr>");
        }

        /// <summary>
        /// Span attributes are written only when non-zero, e.g. ColSpan 2 and RowSpan 0 give td
        /// with colspan = "2" only; the spaces around the equals sign are valid XML and parse back.
        /// </summary>
        private void AddColumnString(ref StringBuilder builder, TemplateLayout_Column column)
        {
            builder.Append(@"<td");
            if (column.ColSpan != 0)
            {
                builder.Append(string.Format(@" colspan = ""{0}"" ", column.ColSpan));
            }
            if (column.RowSpan != 0)
            {
                builder.Append(string.Format(@" rowspan = ""{0}"" ", column.RowSpan));
            }
            builder.Append(@">");
            if (column.TotalUnitCount > 0)
            {
                for (int i = 0; i < column.TotalUnitCount; i++)
                {
                    AddItemString(ref builder, column.GetContentItem(i));
                }
            }
            builder.Append("</td>");
        }

        /// <summary>
        /// Width and height are formatted with the invariant culture so 33.5 is written with a dot,
        /// matching the invariant parse in ParseItemString; the id is an integer and needs no
        /// culture.
        /// </summary>
        private void AddItemString(ref StringBuilder builder, TemplateLayout_Item unit)
        {
            builder.Append(string.Format(@"<Item id=""{0}""", unit.Priority));
            if (unit.Width != 0)
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, @" width = ""{0}"" ", unit.Width));
            }
            if (unit.Height != 0)
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, @" height = ""{0}"" ", unit.Height));
            }
            builder.Append(@"/>");
        }

        /// <summary>
        /// Selects only table elements under a TemplateLayout child of the document, and appends
        /// the parsed tables to any already held instead of replacing them.
        /// </summary>
        public void GenerateTemplateLayoutObject(ref XmlDocument m_TemplateLayout)
        {
            XmlNodeList nodeSearch = m_TemplateLayout.SelectNodes("TemplateLayout/table");
            if (nodeSearch.Count > 0)
            {
                foreach (XmlNode item in nodeSearch)
                {
                    ParseTableString(item);
                }
            }
        }

        /// <summary>
        /// Works like the document overload, but the path is relative to the given node, so that
        /// node must be the parent of the TemplateLayout element.
        /// </summary>
        public void GenerateTemplateLayoutObject(ref XmlNode layoutNode)
        {
            XmlNodeList nodeSearch = layoutNode.SelectNodes("TemplateLayout/table");
            if (nodeSearch.Count > 0)
            {
                foreach (XmlNode item in nodeSearch)
                {
                    ParseTableString(item);
                }
            }
        }

        /// <summary>
        /// Every child of a table is treated as a row whatever its name; the table is added even
        /// when it has no rows.
        /// </summary>
        private void ParseTableString(XmlNode childNode)
        {
            TemplateLayout_Table tableItem = new TemplateLayout_Table();
            if (childNode.HasChildNodes)// This table must have row node.
            {
                foreach (XmlNode rowNode in childNode.ChildNodes)
                {
                    ParseRowString(rowNode, ref tableItem);
                }
            }
            m_TableList.Add(tableItem);
        }

        /// <summary>
        /// AddRow runs only after all columns are parsed, so the table's max column count includes
        /// them.
        /// </summary>
        private void ParseRowString(XmlNode childNode, ref TemplateLayout_Table tableItem)
        {
            TemplateLayout_Row rowItem = new TemplateLayout_Row();
            if (childNode.HasChildNodes)// This row must have Col node.
            {
                foreach (XmlNode colNode in childNode.ChildNodes)
                {
                    ParseColumnString(colNode, ref rowItem);
                }
            }
            tableItem.AddRow(rowItem);
        }

        /// <summary>
        /// A non-numeric span makes int.Parse throw and stops the whole load; a missing span stays
        /// 0.
        /// </summary>
        private void ParseColumnString(XmlNode childNode, ref TemplateLayout_Row rowItem)
        {
            TemplateLayout_Column currentCol = new TemplateLayout_Column();
            if (childNode.Attributes[ROW_SPAN] != null)
            {
                currentCol.RowSpan = int.Parse(childNode.Attributes[ROW_SPAN].Value);
            }
            if (childNode.Attributes[COL_SPAN] != null)
            {
                currentCol.ColSpan = int.Parse(childNode.Attributes[COL_SPAN].Value);
            }
            if (childNode.HasChildNodes)
            {
                foreach (XmlNode itemNode in childNode.ChildNodes)
                {
                    ParseItemString(itemNode, ref currentCol);
                }
            }
            rowItem.AddColumn(currentCol);
        }

        private void ParseItemString(XmlNode childNode, ref TemplateLayout_Column columnItem)
        {
            // If user installs TVCS with simple Chinese, the layout of the previous custom template will be destroyed
            // The format of decimal values in Chinese OS is different with English.
            CultureInfo provider = CultureInfo.InvariantCulture;

            // Without an id attribute the item keeps Priority 0 and any width or height is
            // ignored, yet it is still passed to AddItem. Because AddItem's result is ignored, a
            // second item with the same id in one cell is silently dropped.
            TemplateLayout_Item contentItem = new TemplateLayout_Item();
            if (childNode.Attributes[PRIPRITY_ID] != null)
            {
                contentItem.Priority = int.Parse(childNode.Attributes[PRIPRITY_ID].Value);
                if (childNode.Attributes[WIDE_PERCENTENT] != null)
                {
                    contentItem.Width = double.Parse(childNode.Attributes[WIDE_PERCENTENT].Value, provider);
                }
                if (childNode.Attributes[Height_PERCENTENT] != null)
                {
                    contentItem.Height = double.Parse(childNode.Attributes[Height_PERCENTENT].Value, provider);
                }
            }
            columnItem.AddItem(contentItem);
        }
    }
}
