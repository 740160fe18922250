/*
 * Turns a log query result table into paged, sorted rows for the web page, with links that open a
 * dictionary entry or jump to another view. LogQueryResultProvider passes the table, view id,
 * metadata path and translator to Init_ResultTableProvider. It also keeps the query document GUID
 * and an exceeded-size flag and message for the caller. GetResponseRecords sorts a copy of the
 * table, takes one page of rows and hands each row to getOutputRecord. getOutputRecord keeps only
 * selectable fields and, for innerdata columns, asks for a link; getJumpURLString builds that link
 * with a JumpURLParam serialized to JSON in the query string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Globalization;

using log4net;

using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using AdHocQueryUtility.NET;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>
    /// One output cell: the shown value plus an optional link and a target code, which is "2" for
    /// dictionary links and "0" for jump links.
    /// </summary>
    public class ColumnValue
    {
        public string Value { get; set; }
        public string URL { get; set; }
        public string Target { get; set; }
    }

    /// <summary>
    /// One bound value of a jump link: the destination field and, for field-bound keys, the row
    /// value.
    /// </summary>
    public class Criteria
    {
        public string DestField { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The payload that getJumpURLString serializes to JSON; the property names become the JSON
    /// keys.
    /// </summary>
    public class JumpURLParam
    {
        public string Action { get; set; }
        // Source View ID
        public string SrcView { get; set; }
        // Source Field ID
        public string SrcField { get; set; }
        // Source Data Value
        public string SrcValue { get; set; }
        // Destination View ID
        public string DestView { get; set; }
        // Source Document GUID
        public string SrcDOCGUID { get; set; }
        /// <summary>
        /// Keyed by each associated key's source key, so two keys with the same source key make
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, Criteria> Criterias { get; set; }
    };

    public class LogQueryResultProvider : ResultTableProvider
    {
        //
        // JUMP menu title
        //
        private const string JUMP_MENU_TITLE = "JUMP";

        /// <summary>
        /// GUID of the query document that produced the table. Every jump link passes it on as
        /// SrcDOCGUID.
        /// </summary>
        private string m_strDOCGuid;
        
        static readonly ILog m_log = LogManager.GetLogger(typeof(LogQueryResultProvider));
        
        /// <summary>
        /// Set by the caller; this class only reports it back through isExceedMaxQuerySize.
        /// </summary>
        private bool m_bExceedMaxQuerySize;
        
        private string m_strExceedErrMsg;


        public LogQueryResultProvider(
            string docGUID,
            DataTable originalTbl,
            string baseViewId,
            string uiMetaPath,
            string strTablePath,
            string codePage,
            IResultTranslator translator,
            bool bExceedMaxQuerySize,
            string strExceedErrMsg)
        {
            Init_ResultTableProvider(originalTbl, baseViewId, uiMetaPath, strTablePath, codePage, translator);
            // 
            // Initialize with Query Doc GUID
            //
            m_strDOCGuid = docGUID;
            m_bExceedMaxQuerySize = bExceedMaxQuerySize;
            m_strExceedErrMsg = strExceedErrMsg;
        }

        public string getDocGuid()
        {
            return m_strDOCGuid;
        }

        public bool isExceedMaxQuerySize()
        {
            return m_bExceedMaxQuerySize;
        }

        public string getExceedErrMsg()
        {
            return m_strExceedErrMsg;
        }

        /// <summary>
        /// Hidden asks for the columns that are not visible; any other select type asks for the
        /// visible ones. The result maps column name to translated display name.
        /// </summary>
        public Dictionary<string, string> GetColumns(FieldSelectType ColumnsType)
        {
            Dictionary<string, string> columns = new Dictionary<string, string>();
            string colName;

            foreach (DataColumn column in m_originalTable.Columns)
            {
                colName = column.ColumnName;
                if ((ColumnsType == FieldSelectType.Hidden && !isVisibleColumn(colName))
                    || (ColumnsType != FieldSelectType.Hidden && isVisibleColumn(colName)))
                {
                    string sDisplayName = m_translator.GetFieldDisplayNameById(colName);
                    // Keys are column names, which are unique within a DataTable, so Add cannot
                    // collide.
                    columns.Add(colName, sDisplayName);
                }
            }

            return columns;
        }

        /// <summary>
        /// Counts the rows of the whole table, before sorting or paging.
        /// </summary>
        public int GetRecordCount()
        {
            return m_originalTable.Rows.Count;
        }

        //
        // Generate Log query data table and response table.
        //
        public List<Dictionary<string, ColumnValue>> GetResponseRecords(int beginIndex, int recordCount, ref string strSortBy, bool asc)
        {
            // This list is returned as it stands when the table is empty or an exception is
            // caught, so callers get an empty or partial page instead of an exception.
            List<Dictionary<string, ColumnValue>> tableRecordGroup = new List<Dictionary<string, ColumnValue>>();

            try
            {
                string[] headers;
                string[] headerFields;
                string[] types;

                getColumnInfo(out headers, out headerFields, out types);

                if (m_originalTable.Rows.Count > 0)
                {
                    DataRow[] sortedRows = null;
                    // Sorting works on a copy, so the helper sort column added below never appears
                    // in the original table.
                    DataTable tableCopy = m_originalTable.Copy();

                    if (tableCopy.Columns.Contains(strSortBy))
                    {
                        // Translatable fields are sorted by their translated text, held in an
                        // extra column that is filled row by row, so the order matches what the
                        // user sees.
                        if (true == m_translator.IsTranslatableField(strSortBy))
                        {
                            //
                            // We have to sorting by transtlated column
                            //

                            // Using translated data for sorting
                            ResultTableProvider.addColumnForSorting(tableCopy);

                            foreach (DataRow row in tableCopy.Rows)
                            {
                                // getFieldOutputValue supplies the translated text that is stored
                                // for sorting.
                                row[TRANSLATED_SORT_COLUMN_NAME] = getFieldOutputValue(row, strSortBy);
                            }

                            sortedRows = tableCopy.Select(
                                "",
                                string.Format("{0} {1}",
                                TRANSLATED_SORT_COLUMN_NAME,
                                asc ? "ASC" : "DESC"));
                        }
                        else
                        {
                            // No translated columns
                            // Sorting by original columns
                            sortedRows = tableCopy.Select(
                                "",
                                string.Format("{0} {1}",
                                strSortBy,
                                asc ? "ASC" : "DESC"));
                        }
                    }
                    else
                    {
                        // sort colume be removed for none-data table
                        sortedRows = tableCopy.Select("");
                        m_log.DebugFormat("Sort column not exsit : {0}", strSortBy);
                        // Clearing the ref argument tells the caller that no sort was applied; the
                        // rows keep the table's order.
                        strSortBy = string.Empty;
                    }

                    m_log.DebugFormat("sortedRows.Count={0}", sortedRows.Length);

                    // The page is clamped to the row count. With 10 rows, begin 5 and count 10
                    // give endIndex 15, cut to 10, so rows 5 to 9 are returned. A begin at or past
                    // the end gives an empty page.
                    int endIndex = beginIndex + recordCount;
                    if (endIndex > sortedRows.Length - 1)
                    {
                        endIndex = sortedRows.Length;
                    }

                    for (int i = beginIndex; i < endIndex; i++)
                    {
                        Dictionary<string, ColumnValue> outputRow = getOutputRecord(
                            headers, types, sortedRows[i], i, m_originalTable.Columns.Count);

                        m_log.DebugFormat("add record.{0}, {1}", outputRow.Keys.Count, outputRow.Values.Count);
                        tableRecordGroup.Add(outputRow);
                    }

                }
            }
            catch (Exception ex)
            {
                // The error text goes to the inherited message member, and rows already built stay
                // in the result.
                message = ex.Message;
                m_log.DebugFormat("getOutputRecord:{0}, Get output record failed. {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            return tableRecordGroup;
        }

        private Dictionary<string, ColumnValue> getOutputRecord(
            string[] headers,
            string[] types,
            DataRow row,
            int rowIndex,
            int colCount)
        {
            // Copied to lists so that a header's position can be found with IndexOf.
            List<string> lstHeaders = new List<string>(headers);
            List<string> lstTypes = new List<string>(types);

            Dictionary<string, ColumnValue> tableRow = new Dictionary<string, ColumnValue>();

            for (int i = 0; i < colCount; i++)
            {
                // Columns whose name is not in the field set, or whose field is neither
                // DefaultSelected nor Optional, are left out of the output row.
                int fieldIndex = m_fieldSet.IndexOf(new Field(m_originalTable.Columns[i].ColumnName));

                string colName = m_originalTable.Columns[i].ColumnName;
                ColumnValue colValue = new ColumnValue();
                if (-1 != fieldIndex)
                {
                    if (m_fieldSet[fieldIndex].SelectType == FieldSelectType.DefaultSelected
                        || m_fieldSet[fieldIndex].SelectType == FieldSelectType.Optional)
                    {
                        // The header is found by its translated display name, and the header's
                        // type string decides how the cell is filled.
                        int tblIdx = lstHeaders.IndexOf(
                            m_translator.GetFieldDisplayNameById(
                            m_originalTable.Columns[i].ColumnName));
                        // If the display name is not among the headers, the column is still added,
                        // with an empty ColumnValue.
                        if (tblIdx != -1)
                        {
                            switch (lstTypes[tblIdx])
                            {
                                case "innerdata":
                                    {
                                        colValue.Value = getFieldOutputValue(row, m_fieldSet[fieldIndex].FieldID);
                                        // Cells that show "0" or the N/A text get no link.
                                        if (colValue.Value != "0" && colValue.Value != Resources.QueryResultTableProvider_NA_Cell)
                                        {
                                            // A field with a dictionary case in this view links to
                                            // its dictionary entry; any other field gets a jump
                                            // link.
                                            if (m_uiMeta.IsHasDictionaryCase(m_viewID, m_fieldSet[fieldIndex].FieldID))
                                            {
                                                colValue.URL = getDictionaryLinkingString(m_fieldSet[fieldIndex].FieldID, row);
                                                colValue.Target = "2";
                                            }
                                            else
                                            {
                                                colValue.URL = getJumpURLString(m_fieldSet[fieldIndex].FieldID
                                                    , row, rowIndex, i);
                                                colValue.Target = "0";
                                            }
                                        }

                                        m_log.DebugFormat("getOutputRecord:{0}, colValue.Value={1}", MethodBase.GetCurrentMethod().Name, colValue.Value);
                                    }
                                    break;
                                case "data":
                                    colValue.Value = getFieldOutputValue(row, m_fieldSet[fieldIndex].FieldID);
                                    break;
                                case "checkbox":
                                    //Reserved for LQR
                                    colValue.Value = getFieldOutputValue(row, m_fieldSet[fieldIndex].FieldID);
                                    break;
                                // Any other header type adds the column with no value.
                                default:
                                    break;
                            }                            
                        }
                        
                        tableRow.Add(colName, colValue);
                    }                  
                }
            }

            return tableRow;
        }

        /// <summary>
        /// Builds the jump link for one cell from the jump case that matches the cell's value.
        /// </summary>
        private string getJumpURLString(string fieldID, DataRow row, int rowIndex, int colIndex)
        {
            //
            // Get JUMP case and destination view
            //
            string type = m_uiMeta.GetFieldTypeByFieldId(fieldID);

            m_log.DebugFormat("getJumpURLString:{0}, type={1}", MethodBase.GetCurrentMethod().Name, type);

            // Parsed case-insensitively. Type text that names no FieldType throws
            // ArgumentException, which GetResponseRecords catches.
            FieldType fieldType = (FieldType)Enum.Parse(typeof(FieldType), type, true);

            m_log.DebugFormat("getJumpURLString:{0}, enumFieldType={1}", MethodBase.GetCurrentMethod().Name, fieldType.ToString());

            List<string> destViewIDs = new List<string>();
            // Only the first matching case's destination is used. With no match, the field's
            // default case applies; if that is empty too, the destination stays an empty string.
            m_uiMeta.GetCaseDestViewIDs(m_viewID, fieldID, row[fieldID].ToString(), out destViewIDs);

            string destViewID = string.Empty;
            if (destViewIDs.Count == 0)
            {
                // Using default case
                string defaultDestViewId = m_uiMeta.GetDefaultCaseDestViewID(m_viewID, fieldID);
                if (defaultDestViewId != string.Empty)
                {
                    destViewID = defaultDestViewId;
                }
            }
            else
            {
                //
                // destViewIDs count > 1, using first case.
                //
                destViewID = destViewIDs[0];
            }

            JumpURLParam jumpQryObj = new JumpURLParam();
            jumpQryObj.Criterias = new Dictionary<string, Criteria>();

            Case currentCase = m_uiMeta.GetJumpCase(m_viewID,
                fieldID, row[fieldID].ToString(), destViewID);
            jumpQryObj.Action = JUMP_MENU_TITLE;
            jumpQryObj.SrcField = fieldID;

            m_log.DebugFormat("getJumpURLString:{0}, fieldType={1}", MethodBase.GetCurrentMethod().Name, fieldType.ToString());

            // Dates are parsed with the current culture and written back with the invariant
            // culture, so the receiving page always reads one fixed format.
            if (fieldType == FieldType.Date_Wizard)
            {
                jumpQryObj.SrcValue = DateTime.Parse(row[fieldID].ToString()).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                jumpQryObj.SrcValue = row[fieldID].ToString();
            }
            jumpQryObj.DestView = destViewID;
            jumpQryObj.SrcView = m_viewID;
            jumpQryObj.SrcDOCGUID = m_strDOCGuid;

            // IMPORTANT: we should bring data bound with the case from row data for jump to destination view.
            foreach (AssociatedKey assKey in currentCase.assKeyList)
            {
                Criteria criteria = new Criteria();

                criteria.DestField = assKey.DestKey;
                // Only field-bound keys carry a value. Keys of other types send the destination
                // field with a null value.
                if (assKey.SrcKeyType == SrcKeyType.Field)
                {
                    string destType = m_uiMeta.GetFieldTypeByFieldId(assKey.DestKey);                    

                    m_log.DebugFormat("getJumpURLString:{0}, type={1}", MethodBase.GetCurrentMethod().Name, destType);

                    FieldType destFieldType = (FieldType)Enum.Parse(typeof(FieldType), destType, true);

                    m_log.DebugFormat("getJumpURLString:{0}, enumFieldType={1}", MethodBase.GetCurrentMethod().Name, destFieldType.ToString());

                    // This date test uses the destination field's type, not the source field's.
                    if (destFieldType == FieldType.Date_Wizard)
                    {
                        criteria.Value = DateTime.Parse(row[assKey.SrcKey].ToString()).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        criteria.Value = row[assKey.SrcKey].ToString();
                    }
                }

                jumpQryObj.Criterias.Add(assKey.SrcKey, criteria);
            }

            // The JSON is placed in the query string with URL encoding.
            string str = JsonConvert.SerializeObject(jumpQryObj);

            // EscapeDataString percent-encodes the JSON, so its quotes, braces and ampersands
            // survive as a single query parameter.
            return string.Format("/webapp/page/index.html?page=log.query&param={0}", Uri.EscapeDataString(str));
        }
    }
}
