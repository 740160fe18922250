/*
 * Turns a DataTable of ad hoc query results into the paged XML table document that
 * TableDataProvider pages consume, and lists custom query profiles from the database in the same
 * XML form. ResultTableProvider holds the state shared by the query path: the source table, the
 * view's UI metadata and field set, a string table and a translator, all set once by
 * Init_ResultTableProvider. QueryResultTableProvider.GetDocument sorts and pages the rows, renders
 * each visible cell with translated values and links, and records the page's rows, which
 * getRawResultXml and getComponentComplianceResultToProductTree later read back.
 * CustomProfileTableProvider fills its table from a stored procedure instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using AdHocQueryUtility.NET;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{

    /// <summary>
    /// Base for query result providers; a subclass must call Init_ResultTableProvider before any
    /// other member, because every helper reads the fields it sets.
    /// </summary>
    public class ResultTableProvider:TableDataProvider
    {
        protected DataTable m_originalTable;
        protected UIMetaQuery m_uiMeta;
        protected StringTableXmlWrapper m_strTable;
        protected FieldSet m_fieldSet;
        protected string m_viewID;
        protected IResultTranslator m_translator;
        /// <summary>
        /// Name of the extra string column added to a copy of the table when the sort field is
        /// translatable; it holds display text so rows order by what the user sees.
        /// </summary>
        protected const string TRANSLATED_SORT_COLUMN_NAME = "__TRANSLATED_SORTING_COLUMN__";

        public List<DataRow> RawDataRows
        {
            get { return m_rawDataRows; }
            set { m_rawDataRows = value; }
        }
        /// <summary>
        /// Rows shown on the most recent page, in display order; GetDocument clears and refills it,
        /// so readers only see the last rendered page.
        /// </summary>
        protected List<DataRow> m_rawDataRows;
        /// <summary>
        /// Page size of the last GetDocument call, used to turn an absolute row index into a row
        /// position within the page for link scripts.
        /// </summary>
        protected int m_currentPageRecNum;
        #region Initialization Stuff


        static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ResultTableProvider));

        /// <summary>
        /// Order matters: the UI metadata must be loaded before getViewInfo reads the field set
        /// from it, and the raw row list is created here so GetDocument can clear it.
        /// </summary>
        protected void Init_ResultTableProvider(DataTable originalTbl, string baseViewId, string uiMetaPath, string strTablePath, string codePage, IResultTranslator translator)
        {
            m_viewID = baseViewId;
            m_originalTable = originalTbl;            
            m_uiMeta = UIMetaQuery.LoadXml(uiMetaPath);            
            m_strTable = XmlResourceManager.GetStringTableResource(strTablePath, codePage) as StringTableXmlWrapper;
            m_translator = translator;
            getViewInfo(baseViewId);
            m_rawDataRows = new List<DataRow>();
        }

        #endregion Initialization Stuff

        #region Protected Methods
        protected void getViewInfo(string baseViewId)
        {
            // Fills m_fieldSet with the logical fields configured for the view; isVisibleColumn
            // and getOutputTableString look columns up in this set.
            m_uiMeta.GetLogicFieldSetByViewID(baseViewId, out m_fieldSet);
        }

        /// <summary>
        /// The column is appended after all existing columns, so copied rows keep the original
        /// column indexes that getOutputTableString and getRawResultXml read by position.
        /// </summary>
        protected static void addColumnForSorting(DataTable tempTable)
        {
            DataColumn cl = new DataColumn(TRANSLATED_SORT_COLUMN_NAME);
            cl.DataType = typeof(string);
            tempTable.Columns.Add(cl);
        }

        /// <summary>
        /// Builds an external URL for a dictionary-case field: the base comes from the string table
        /// entry named by the case Url, and each parameter takes its value from the row column the
        /// case maps it to. Example: base "page.aspx" with parameter id mapped to column EntityID
        /// holding "a b" gives "page.aspx?id=a%20b". Without dictionary info the result is empty,
        /// which the caller treats as no link.
        /// </summary>
        protected string getDictionaryLinkingString(string fieldId, DataRow row)
        {
            string hrefValue = string.Empty;
            DictionaryCase dc;
            if (m_uiMeta.GetDictionaryInfo(m_viewID, fieldId, out dc))
            {
                hrefValue = m_strTable.GetDisplayNameByID(dc.Url, "SLF_PRODUCT_TVCS", "AdHocConfiguration");
                if (dc.Param_list.Count != 0)
                {
                    hrefValue += "?";
                    StringBuilder parameters = new StringBuilder();
                    foreach (KeyValuePair<string, string> pair in dc.Param_list)
                    {
                        // Row values are URL-encoded, so a value containing & or = stays one
                        // parameter; keys are appended as the metadata gives them.
                        parameters.Append(pair.Key + "=" + Uri.EscapeDataString(row[pair.Value].ToString()) + "&");
                    }
                    hrefValue += parameters.ToString();
                    // Drops the trailing & left by the loop; only reached when at least one
                    // parameter was appended, so no other character is cut.
                    hrefValue = hrefValue.Remove(hrefValue.Length - 1);
                }
            }
            return hrefValue;
        }

        /// <summary>
        /// return出來的數值為translated string
        /// </summary>
        protected string getFieldOutputValue(DataRow row, string fieldId)
        {
            // Produces the text shown for one cell. An empty or whitespace value (DBNull also
            // prints as empty) becomes the N/A text for translatable, string and DateTime columns,
            // "0" for int, long, double and float columns except DataLossPrevention_FileSize, and
            // empty for other types. Callers compare the result with "0" and the N/A text to
            // decide whether to attach links, so these returns also suppress linking.
            bool IsTranslatableField = m_translator.IsTranslatableField(fieldId);
            // The type comes from m_originalTable's schema, so the row passed in must have the
            // same columns, as the copies made in GetDocument do.
            Type type = m_originalTable.Columns[fieldId].DataType;

            if (row[fieldId].ToString().Trim() == string.Empty)
            {
                if (IsTranslatableField)
                {
                    return Resources.QueryResultTableProvider_NA_Cell;
                }
                else
                {
                    if (type == System.Type.GetType("System.String"))
                    {
                        return Resources.QueryResultTableProvider_NA_Cell;
                    }
                    else if (type == typeof(int) || type == typeof(Int64) || type == typeof(double) || type == typeof(float))
                    {
                        if (fieldId == "DataLossPrevention_FileSize")
                        {
                            return Resources.QueryResultTableProvider_NA_Cell;
                        }
                        else
                        {
                            return "0";
                        }
                       
                        
                    }
                    else if (type == System.Type.GetType("System.DateTime"))
                    {
                        return Resources.QueryResultTableProvider_NA_Cell;
                    }
                    else
                        return string.Empty;
                }
            }
            else
            {
                if (IsTranslatableField)
                {
                    // Translatable values skip all the formatting below and come back exactly as
                    // the translator maps them.
                    return translateFieldData(fieldId, row[fieldId]);
                }
                else
                {
                    string value;
                    value = value = row[fieldId].ToString();

                    if (type == System.Type.GetType("System.DateTime"))
                    {
                        DateTime tempTime;
                        tempTime = new DateTime();
                        bool isParsable = DateTime.TryParse(row[fieldId].ToString(), out tempTime);
                        if (isParsable)
                        {
                            // Midnight on 1 January 1900 is shown as N/A, the same as an empty
                            // date; any other parsed date is formatted with the 24-hour format
                            // resource, and date text that fails to parse is returned as read.
                            if (tempTime == new DateTime(1900, 1, 1, 0, 0, 0))
                            {
                                value = Resources.QueryResultTableProvider_NA_Cell;
                            }
                            else
                            {
                                m_log.DebugFormat("getFieldOutputValue:{0}, ResultTableProvider_DateTimeFormat_24Hour.Value={1}",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name, Resources.ResultTableProvider_DateTimeFormat_24Hour);
                                value = tempTime.ToString(Resources.ResultTableProvider_DateTimeFormat_24Hour);
                                m_log.DebugFormat("getFieldOutputValue:{0}, value={1}",
                                    System.Reflection.MethodBase.GetCurrentMethod().Name, value);
                            }
                        }
                    }
                    else if (value == "V-NONAME")
                    {
                        // The literal V-NONAME is displayed as N/A like an empty cell.
                        value = Resources.QueryResultTableProvider_NA_Cell;
                    }
                    return value;
                    
                }
            }

        }
        protected string translateFieldData(string fieldId, object fieldData)
        {
            string translateData = string.Empty;
            // Boolean columns are turned into "1" or "0" before lookup, so the translator is keyed
            // by those digits rather than True/False; every other type is looked up by its
            // ToString text under the column's name.
            if (m_originalTable.Columns[fieldId].DataType == typeof(Boolean))
            {
                translateData = Convert.ToInt32(fieldData).ToString();
            }
            else
            {
                translateData = fieldData.ToString();
            }

            return m_translator.GetValueDisplayNameByValue(m_originalTable.Columns[fieldId].ColumnName, translateData);
        }

        /// <summary>
        /// Walks the table columns in order and keeps only visible ones, producing three arrays of
        /// equal length indexed by visible position: the translated header text, the header type,
        /// and the cell type, which is innerdata for switch fields and data otherwise.
        /// </summary>
        protected void getColumnInfo(out string[] headers, out string[] headerTypes, out string[] cellTypes)
        {
            List<string> colHeaders = new List<string>();
            List<string> colHeaderTypes = new List<string>();
            List<string> colCellTypes = new List<string>();

            foreach (DataColumn col in m_originalTable.Columns)
            {
                if (isVisibleColumn(col.ColumnName))
                {
                    colHeaders.Add(m_translator.GetFieldDisplayNameById(col.ColumnName));
                    colHeaderTypes.Add("data");
                    if (m_uiMeta.IsSwitchField(m_viewID, col.ColumnName))
                    {
                        colCellTypes.Add("innerdata");
                    }
                    else
                        colCellTypes.Add("data");
                }
            }

            headers = colHeaders.ToArray();
            headerTypes = colHeaderTypes.ToArray();
            cellTypes = colCellTypes.ToArray();

        }

        /// <summary>
        /// A column counts as visible only when the view's field set contains it and its select
        /// type is DefaultSelected or Optional; columns absent from the set are never shown.
        /// </summary>
        protected bool isVisibleColumn(string colName)
        {
            int fieldIndex = m_fieldSet.IndexOf(new Field(colName));
            if (fieldIndex < 0)
                return false;
            else
                return m_fieldSet[fieldIndex].SelectType == FieldSelectType.DefaultSelected || m_fieldSet[fieldIndex].SelectType == FieldSelectType.Optional;
        }

       


        #endregion
    }
    /// <summary>
    /// Renders query results; the constructor performs the whole initialization, so an instance is
    /// ready for GetDocument at once.
    /// </summary>
    public class QueryResultTableProvider : ResultTableProvider
    {
        static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(QueryResultTableProvider));
        
        const string JUMP_MENU_TITLE = "Jump..";
        public QueryResultTableProvider(DataTable originalTbl, string baseViewId, string uiMetaPath, string strTablePath, string codePage, IResultTranslator translator)
        {
            Init_ResultTableProvider(originalTbl, baseViewId, uiMetaPath, strTablePath, codePage, translator);
        }

        #region Overrides

        /// <summary>
        /// Builds one page: column info, paging values from InitPagingInfo, the header XML, then a
        /// sorted copy of the rows sliced to the requested page. Any exception inside the try, such
        /// as non-numeric sorting text or an out-of-range sort index, is kept in message instead of
        /// propagating.
        /// </summary>
        public override XmlDocument GetDocument(int perpage, int requestpage, string sorting, bool asc, string[] checkedlist)
        {
            XmlDocument dom = new XmlDocument();
            // With no resolver, LoadXml resolves no external DTDs or entities.
            dom.XmlResolver = null;
            
            string xmlString = "";
            m_currentPageRecNum = perpage;
            // Cleared first so rows from an earlier page never mix with this page's rows.
            m_rawDataRows.Clear();
            try
            {
                string[] headers;
                string[] headerType;
                string[] cellType;
                getColumnInfo(out headers, out headerType, out cellType);
                // Lists every visible column position, 0 through headers.Length - 1, as the
                // sorting list passed to GetHeaders.
                int[] ColumnList = generateSortingList(headers.Length);
                string appPath = "AdHocQuery_Result.aspx";
                this.InitPagingInfo(m_originalTable.Rows.Count, perpage, requestpage);

                int usorting;
                // sorting holds the position of the sort column among visible columns; empty text
                // sorts by the first visible column, and text that int.Parse rejects throws into
                // the catch below.
                if (sorting.Length > 0)
                {
                    usorting = int.Parse(sorting);
                }
                else
                {
                    usorting = 0;
                }

                xmlString = "<Page>" + GetPagingControlXml(perpage, requestpage) +
                                "<Table> " + GetHeaders(
                                 headers,
                                headerType,
                                ColumnList,
                                appPath,
                                usorting,
                                asc,
                                 perpage);
                if (totalrecord > 0)//Prevent from getting ArgumentOutOfRangeException.
                {
                    DataRow[] rows = null;

                    // Sorting works on a copy so the extra sort column is never added to
                    // m_originalTable; the page rows and m_rawDataRows therefore belong to the
                    // copy.
                    DataTable tempTable = m_originalTable.Copy();
                    // Maps the visible position to the table's column name, since hidden columns
                    // make the two indexes differ.
                    string sortingColName = getSortingColName(usorting);
                    if (m_translator.IsTranslatableField(sortingColName))
                    {
                        // A translatable column is sorted by its displayed text, filled row by row
                        // from getFieldOutputValue, so the order matches the labels on screen
                        // rather than the stored codes.
                        addColumnForSorting(tempTable);
                        foreach (DataRow row in tempTable.Rows)
                        {
                            row[TRANSLATED_SORT_COLUMN_NAME] = getFieldOutputValue(row, sortingColName);
                        }
                        rows = tempTable.Select("", string.Format("{0} {1}", TRANSLATED_SORT_COLUMN_NAME, asc ? "ASC" : "DESC"));
                    }
                    else
                    {
                        rows = tempTable.Select("", string.Format("{0} {1}", sortingColName, asc ? "ASC" : "DESC"));
                    }

                    //StringBuilder use to avoid so many ConCatenate overhead.
                    StringBuilder sb = new StringBuilder();
                    // startrecord is used as a 1-based first record and endrecord as the 1-based
                    // last, so startrecord 11 and endrecord 20 render rows[10] through rows[19].
                    // The absolute index i is passed on and later reduced modulo the page size for
                    // link scripts.
                    for (int i = startrecord - 1, recordCounter = endrecord; i < recordCounter; i++)
                    {
                        sb.Append(getOutputTableString(headers, cellType, rows[i], i, m_originalTable.Columns.Count));
                        m_rawDataRows.Add(rows[i]);
                    }
                    xmlString += sb.ToString();
                }

            }
            catch (Exception e)
            {
                this.message = e.Message;
            }

            // Appended after the try whether or not it completed, closing the Table and Page tags
            // opened above.
            xmlString += "</Table> </Page>";
            dom.LoadXml(xmlString);
            return dom;
        } 
        #endregion

        #region Overridable Methods

        /// <summary>
        /// Renders one row as an Object element. It walks every table column, skips those not in
        /// the field set or not selectable, and finds the cell type by matching the column's
        /// translated display name in the header list; when two fields share a display name the
        /// first match wins.
        /// </summary>
        private string getOutputTableString(string[] headers, string[] types, DataRow row, int rowIndex, int colCount)
        {
            List<string> headerList = new List<string>(headers);
            List<string> typeList = new List<string>(types);

            //StringBuilder use to avoid so many ConCatenate overhead.
            StringBuilder outputText = new StringBuilder("<Object>");

            for (int i = 0; i < colCount; i++)
            {
                // Placeholders are the type, the value attribute, the link attribute and the tag
                // ending, which is "/>" for empty elements or ">" when child content and a closing
                // tag follow.
                string strFormat = "<Data Type=\"{0}\" {1} {2} {3}";
                string value = string.Empty;
                string href = string.Empty;
                string chkValue = "Check=\"none\"";
                string data;
                string fieldId = m_originalTable.Columns[i].ColumnName;

                int fieldIndex = m_fieldSet.IndexOf(new Field(fieldId));

                if (-1 != fieldIndex)
                {
                    if (m_fieldSet[fieldIndex].SelectType == FieldSelectType.DefaultSelected
                        || m_fieldSet[fieldIndex].SelectType == FieldSelectType.Optional)
                    {
                        int headerIndex = headerList.IndexOf(m_translator.GetFieldDisplayNameById(m_originalTable.Columns[i].ColumnName));
                        if (headerIndex != -1)
                        {
                            switch (typeList[headerIndex])
                            {
                                case "innerdata":
                                    // A switch field whose value maps to more than one case gets a
                                    // jump menu listing every destination; with one case or none
                                    // it is shown as plain data with at most a single link.
                                    if (m_uiMeta.GetCaseCount(m_viewID, m_fieldSet[fieldIndex].FieldID, row[m_fieldSet[fieldIndex].FieldID].ToString()) > 1)
                                    {
                                        data = string.Format(strFormat, "innerdata", string.Empty, string.Empty, ">") + getLinkingString(m_fieldSet[fieldIndex].FieldID, row, rowIndex, i) + "</Data>";
                                    }
                                    else//innerdata with one option, show it as data.
                                    {
                                        string outputValue = getFieldOutputValue(row, m_fieldSet[fieldIndex].FieldID);
                                        value = "Value=\"" + SanitizeXmlAttribute(outputValue) + "\"";
                                        // No link is attached to a "0" or N/A value. Dictionary
                                        // cases open an external URL in a new window; other fields
                                        // link through the linkTo script, and an empty link string
                                        // leaves out the HREF attribute.
                                        if (outputValue != "0" && outputValue != Resources.QueryResultTableProvider_NA_Cell)
                                        {
                                            if (m_uiMeta.IsHasDictionaryCase(m_viewID, m_fieldSet[fieldIndex].FieldID))
                                            {
                                                string hrefValue = getDictionaryLinkingString(m_fieldSet[fieldIndex].FieldID, row);
                                                href = hrefValue == string.Empty ? string.Empty : "HREF=\"" + SanitizeXmlAttribute(hrefValue) + "\" target=\"_blank\"";
                                            }
                                            else
                                            {
                                                string hrefValue = getSingleLinkingString(m_fieldSet[fieldIndex].FieldID, row, rowIndex, i);
                                                href = hrefValue == string.Empty ? string.Empty : "HREF=\"" + SanitizeXmlAttribute(hrefValue) + "\"";
                                            }
                                        }

                                        data = string.Format(strFormat, "data", value, href, ">") + "</Data>";
                                    }
                                    break;
                                case "data":
                                    value = getFieldOutputValue(row, m_fieldSet[fieldIndex].FieldID);
                                    value = "Value=\"" + SanitizeXmlAttribute(value) + "\"";

                                    data = string.Format(strFormat, "data", value, string.Empty, "/>");
                                    break;
                                case "checkbox":
                                    value = "ID=\"" + row[i].ToString() + "\"";

                                    data = string.Format(strFormat, "checkbox", value, chkValue, "/>");
                                    break;
                                default:
                                    data = "";
                                    break;
                            }
                            outputText.Append(data);
                        }
                    }
                }
            }
            outputText.Append("</Object> ");

            return outputText.ToString();

        }

        /// <summary>
        /// Returns a linkTo script call for the first destination view configured for this cell
        /// value, falling back to the field's default destination when none is configured. Example:
        /// page size 10 and rowIndex 23 give row argument 3, the row's position on its page. An
        /// empty result means no destination exists.
        /// </summary>
        private string getSingleLinkingString(string fieldId, DataRow row, int rowIndex, int colIndex)
        {
            string href = string.Empty;
            string hrefFormat = @"javascript:linkTo('{0}','{1}','{2}',{3});";

            List<string> destViewIds = new List<string>();

            // Destinations are looked up by the cell's raw value, not its translated text.
            m_uiMeta.GetCaseDestViewIDs(m_viewID, fieldId, row[fieldId].ToString(), out destViewIds);

            if (destViewIds.Count == 0)//在沒有customize Dest_list的情況下，將Default的ViewID塞入其中。
            {
                string defaultViewId = m_uiMeta.GetDefaultCaseDestViewID(m_viewID, fieldId);

                if (defaultViewId != string.Empty)
                {
                    destViewIds.Add(defaultViewId);
                }
            }

            if (destViewIds.Count > 0)
            {
                href += string.Format(hrefFormat, m_viewID, fieldId, destViewIds[0], rowIndex % m_currentPageRecNum);

            }

            return href;
        }
        /// <summary>
        /// Builds the inner content of a multi-case cell: a text detail with the display value,
        /// then, unless that value is "0" or N/A, a jump menu with one item per destination view.
        /// The menu id jump_{row}_{column} uses the absolute row index and table column index, so
        /// each cell on a page gets its own id.
        /// </summary>
        private string getLinkingString(string fieldId, DataRow row, int rowIndex, int colIndex)
        {
            string strDetail = @"<Detail Type=""text"" Value=""{0}"" />";
            string strJumpMenu = @"<Detail Type=""jumpMenu"" MenuID=""{0}"" Img=""../images/log_button.gif"" JS_ActivateMenu=""{1}"" MenuTitle=""{2}"" >";
            string strDetailEnd = @"</Detail>";
            string strJumpDest = @"<JumpItem Href=""{0}"" JumpDest=""{1}"" JS_MouseOver=""{2}"" JS_MouseOut=""{3}"" />";
            string strMenuId = @"jump_{0}_{1}";
            string strHrefFormat = @"javascript:linkTo('{0}','{1}','{2}',{3});";

            string href = string.Empty;

            string value = getFieldOutputValue(row, fieldId);
            href = string.Format(strDetail, SanitizeXmlAttribute(value));

            if (value == "0" || value == Resources.QueryResultTableProvider_NA_Cell)
                return href;

            href += string.Format(strJumpMenu, string.Format(strMenuId, rowIndex.ToString(), colIndex.ToString()), "__jumpMenu_activateMenu(this);", JUMP_MENU_TITLE);
            // Uses the same destination lookup and default fallback as getSingleLinkingString, but
            // keeps every destination instead of only the first.
            List<string> destViewIds = new List<string>();

            m_uiMeta.GetCaseDestViewIDs(m_viewID, fieldId, row[fieldId].ToString(), out destViewIds);

            if (destViewIds.Count == 0)//在沒有customize Dest_list的情況下，將Default的ViewID塞入其中。
            {
                string defaultViewId = m_uiMeta.GetDefaultCaseDestViewID(m_viewID, fieldId);

                if (defaultViewId != string.Empty)
                {
                    destViewIds.Add(defaultViewId);
                }
            }
            StringBuilder jumpMenu = new StringBuilder();
            foreach (string viewId in destViewIds)
            {
                string jumpToHref = string.Format(strHrefFormat, m_viewID, fieldId, viewId, rowIndex % m_currentPageRecNum);
                // Menu item text is the view's display name from the string table, or the view ID
                // itself when the lookup gives null or empty.
                string jumpToTitle = m_strTable.GetDisplayNameByID(viewId, "SLF_PRODUCT_TVCS", "AdHocSystemView");
                if (jumpToTitle == "" || jumpToTitle == null)
                    jumpToTitle = viewId;
                jumpToTitle = SanitizeXmlAttribute(jumpToTitle);

                string jump = string.Format(strJumpDest,
                           jumpToHref,
                           jumpToTitle,
                           "__jumpMenu_highLight(this);",
                           "__jumpMenu_deHighLight(this);"
                           );

                jumpMenu.Append(jump);
            }
            href += jumpMenu.ToString() + strDetailEnd;
            return href;
        }
        #endregion
        /// <summary>
        /// Reads the language setting m_strTMS_Language from the system configuration, or returns
        /// en_US when the configuration fails to load.
        /// </summary>
        private string getCodePageBySysCfg()
        {
            SystemConfigurationXmlWrapper syswrapper = new SystemConfigurationXmlWrapper();
            if (syswrapper.LoadFromFile(""))
            {
                return syswrapper.GetValueByParameterName("m_strTMS_Language");
            }
            else
                return "en_US";
        }

        /// <summary>
        /// Returns 0, 1, ..., visibleFieldNum - 1; for 3 visible fields it gives {0, 1, 2}.
        /// </summary>
        private int[] generateSortingList(int visibleFieldNum)
        {
            int[] columnList = new int[visibleFieldNum];

            for (int i = 0; i < visibleFieldNum; i++)
            {
                columnList[i] = i;
            }

            return columnList;

        }
        /// <summary>
        /// 取得DataTable內真正要執行Sorting之欄位ColumnName，修正Sorting欄位錯誤問題。
        /// </summary>
        /// <param name="uiSortFieldIndex">View UIMeta中Visible的欄位，欲被Sorting的欄位Index。</param>
        /// <returns></returns>
        private string getSortingColName(int uiSortFieldIndex)
        {
            // Counts visible columns in table order until the count reaches the requested
            // position. Example: columns A hidden, B visible, C visible and position 1 give C. A
            // position past the last visible column throws, which GetDocument catches.
            int uiFieldIndex = -1;

            for (int i = 0; i < m_originalTable.Columns.Count; i++ )
            {
                if (isVisibleColumn(m_originalTable.Columns[i].ColumnName))
                {
                    uiFieldIndex++;
                    if (uiFieldIndex == uiSortFieldIndex)
                    {
                        return m_originalTable.Columns[i].ColumnName;
                    }
                }
            }

            throw new Exception(string.Format("Cannot find uiFieldIndex{0} in inner table.", uiSortFieldIndex));

        }
        /// <summary>
        /// 取得rawXml.
        /// </summary>
        /// <returns></returns>
        public string getRawResultXml()
        {
            // Serializes the rows of the last rendered page as rawXmlText, numbering them from 0
            // in page order with one cell per original column. DateTime cells are written in the
            // invariant culture so the text does not depend on the server's culture; other cells
            // use ToString. Before any page is rendered the list is empty and the result is just
            // the empty rawXmlText element.
            string rawXmlText = "";
            if (m_rawDataRows != null)
            {
                rawXmlText += "<rawXmlText>";
                StringBuilder sbRawXmlText = new StringBuilder();
                for (int i = 0; i < m_rawDataRows.Count; i++)
                {
                    DataRow row = m_rawDataRows[i];
                    sbRawXmlText.Append(string.Format("<row id=\"{0}\">", i.ToString()));
                    // Only the original column count is read, so the sort column carried by copied
                    // rows is left out.
                    for (int j = 0; j < m_originalTable.Columns.Count; j++)
                    {
                        string cellText = string.Empty;
                        DateTime tempTime;
                        tempTime = new DateTime();
                        if (m_originalTable.Columns[j].DataType == System.Type.GetType("System.DateTime")
                            && DateTime.TryParse(row[j].ToString(), out tempTime))
                        {
                            cellText = tempTime.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                            cellText = row[j].ToString();
                        sbRawXmlText.Append(string.Format("<cell fieldName=\"{0}\">{1}</cell>", SanitizeXmlAttribute(m_originalTable.Columns[j].ColumnName), SanitizeXmlText(cellText)));
                    }
                    sbRawXmlText.Append("</row>");
                }
                rawXmlText += sbRawXmlText.ToString() + "</rawXmlText>";
            }
            return rawXmlText;
        }

        /// <summary>
        /// Joins the page's rows into one delimited string for a product tree: display name, entity
        /// ID, the category name for this view, and the product type name mapped from its numeric
        /// ID, each followed by the inner separator, with the outer separator closing each row.
        /// Example: inner | and outer ; give "Name|ID|Category|Type|;" per row. Returns empty
        /// unless both resources load.
        /// </summary>
        public string getComponentComplianceResultToProductTree(string m_InnerSeperator,string m_OuterSeperator)
        {
            IDMappingWrapper idWrapper = null;
            StringTableXmlWrapper stringTable = null;
            // Each resource is fetched once for the type test and again for the cast; a result of
            // another type leaves the wrapper null and the method returns an empty string.
            if (XmlResourceManager.GetIDMappingResource(HttpContext.Current.Server.MapPath("~/App_Data/IDMapping.xml")) is IDMappingWrapper)
            {
                idWrapper = XmlResourceManager.GetIDMappingResource(HttpContext.Current.Server.MapPath("~/App_Data/IDMapping.xml")) as IDMappingWrapper;
            }
            if (XmlResourceManager.GetStringTableResource(HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"), AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser.CodePage) is StringTableXmlWrapper)
            {
                stringTable = XmlResourceManager.GetStringTableResource(HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"), AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser.CodePage) as StringTableXmlWrapper;
            }
            StringBuilder sbRawXmlText = new StringBuilder();
            if (m_rawDataRows != null && idWrapper!=null && stringTable!=null)
            {                
                for (int i = 0; i < m_rawDataRows.Count; i++)
                {
                    DataRow row = m_rawDataRows[i];
                    sbRawXmlText.Append(row["ComponentStatus_DisplayName"].ToString());
                    sbRawXmlText.Append(m_InnerSeperator);
                    sbRawXmlText.Append(row["ComponentStatus_EntityID"].ToString());
                    sbRawXmlText.Append(m_InnerSeperator);
                    sbRawXmlText.Append(stringTable.GetDisplayNameByID(m_viewID.ToString(), "WFCategory", "ComponentStatus", AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership.CALLEDOR_MembershipUser.CodePage));
                    sbRawXmlText.Append(m_InnerSeperator);

                    // ComponentStatus_ProductType must hold integer text; Int32.Parse throws
                    // otherwise and nothing here catches it.
                    string ProductType = idWrapper.GetNamebyIDFromIDMappingTable(Int32.Parse(row["ComponentStatus_ProductType"].ToString()), "SLF_PRODUCT_TVCS", "ProductType");
                    sbRawXmlText.Append(ProductType);
                    sbRawXmlText.Append(m_InnerSeperator);

                    sbRawXmlText.Append(m_OuterSeperator);
                }                
            }
            return sbRawXmlText.ToString();
        }
    }

    /// <summary>
    /// Lists the current user's custom query profiles, four columns per row: selection checkbox,
    /// name, view link and shared marker.
    /// </summary>
    public class CustomProfileTableProvider : TableDataProvider
    {
        public CustomProfileTableProvider()
        { }
        /// <summary>
        /// 功能為: CustomProfile List
        /// </summary>
        /// <param name="connStr">DatabaseConnectionString</param>
        /// <param name="userGuid">CustomProfile的擁有者</param> 
        /// <param name="groupName">List中被顯示Check Box的Group Name</param>
        public CustomProfileTableProvider(string connStr, string userGuid, string groupName)
        {
            // The connection stays closed until GetDocument opens it, and GetDocument closes it in
            // its finally block.
            conn = new SqlConnection();
            conn.ConnectionString = connStr;

            cmd = new SqlCommand();
            cmd.Connection = conn;
            this.userGuid = userGuid;
            m_CheckBoxName = groupName;
        }
        public override XmlDocument GetDocument(int perpage, int requestpage, string sorting, bool asc, string[] checkedlist)
        {

            XmlDocument dom = new XmlDocument();
            dom.XmlResolver = null;

            string xmlString = "";
            string headerNameText = Resources.CustomProfileTableProvider_Header_Name;
            string headerViewResult = Resources.CustomProfileTableProvider_Header_ViewResult;
            string headerShared = Resources.CustomProfileTableProvider_Header_Shared;
            string viewText = Resources.CustomProfileTableProvider_Cell_View;
            

            try
            {
                string[] headers = { "", headerNameText, headerViewResult, headerShared };
                string[] headerType = { "checkbox", "data", "data", "data" };
                int[] colWidths = { 20, -1, 150, 150 };
                int[] ColumnList = { };

                string appPath = "AdHocQuery_CustomProfiles.aspx";

                // Ordering is done by the stored procedure: Direction is 1 for ascending and 0 for
                // descending, while the sorting text is only passed to GetHeaders.
                int direction = 0;
                if (asc)
                    direction = 1;
                // User values go in as parameters rather than into the SQL text; a null user GUID
                // is sent as an empty string.
                string sSql = "exec sp_ACL_GetMyAdHocQueryProfile @UserGuid, @Direction";
                 {
                    conn.Open();
            
                     using (SqlCommand queryCmd = new SqlCommand(sSql, conn))
                     {
                     queryCmd.Parameters.AddWithValue("@UserGuid", userGuid ?? string.Empty);
                     queryCmd.Parameters.AddWithValue("@Direction", direction);
                     using(SqlDataAdapter da = new SqlDataAdapter(queryCmd))
                     {                    
                         using(DataTable dt = new DataTable())
                         {
                             da.Fill(dt);
                        
                                this.InitPagingInfo(dt.Rows.Count, perpage, requestpage);

                            int usorting = 0;
                                if (sorting != "")
                                {
                                    usorting = int.Parse(sorting);
                                }

                                xmlString = "<Page>" + GetPagingControlXml(perpage, requestpage) +
                                    "<Table> " + GetHeaders(
                                     headers,
                                     headerType,
                                     ColumnList,
                                     colWidths,
                                     appPath,
                                    usorting,
                                     asc,
                                     perpage);

                                if (totalrecord > 0)
                                {
                                    // Same 1-based paging as the query table: rows startrecord - 1
                                    // through endrecord - 1 of the filled table.
                                    int start = (startrecord - 1);
                                    int end = (endrecord);
                                    StringBuilder sb = new StringBuilder();
                                    for (int i = start; i < end; i++)
                                    {
                                        DataRow row = dt.Rows[i];
                                        // A '!' anywhere in BasedViewID marks the profile as
                                        // view-only, so its name is rendered without the Edit
                                        // link.
                                        bool IsEditAble = row["BasedViewID"].ToString().IndexOf('!') == -1; //若具可讀寫權限者，才提供連至編輯功能

                                        sb.Append("<Object>" +
                                            "<Data Type=\"checkbox\" ID=\"" + row["ProfileGuid"].ToString() + "\" Check=\"none\" Groupname=\"" + m_CheckBoxName + "\" /> ");

                                        if (IsEditAble)
                                        {
                                            sb.Append("<Data Type=\"data\" Value=\"" + SanitizeXmlAttribute(row["ProfileName"].ToString()) + "\" HREF=\"AdHocQuery_Processor.aspx?Action=Edit&amp;id="
                                                + row["ProfileGuid"].ToString() + "\"/> ");
                                        }
                                        //不能被revert的profile只允許被查看
                                        else
                                        {
                                            sb.Append("<Data Type=\"data\" Value=\"" + SanitizeXmlAttribute(row["ProfileName"].ToString()) + "\"/> ");
                                        }

                                        //View
                                        sb.Append("<Data Type=\"data\" Value=\"" + viewText + "\" HREF=\"AdHocQuery_Processor.aspx?Action=View&amp;id="
                                            + row["ProfileGuid"].ToString() + "\"/> ");
                                        // The cast needs Sharable to hold a boxed Int32; any other
                                        // type throws InvalidCastException, which the SqlException
                                        // handler does not catch.
                                        int sharable = (int)row["Sharable"];


                                        //目前只適用來做IN_USE的標記
                                        sb.Append("<Data Type=\"innerdata\"><Detail Type=\"text\" Value=\"\" />");
                                        // A positive Sharable shows the in-use icon; otherwise the
                                        // innerdata cell holds only an empty text detail.
                                        if (sharable > 0)
                                        {
                                            sb.Append("<Detail Type=\"img\" Img=\"../images/in_use_16.gif\" Alt=\"\" Title=\"\"/>");
                                        }
                                        sb.Append("</Data>");
                                        sb.Append("</Object> ");
                                    }
                                    xmlString += sb.ToString();                                
                                }

                            }
                        }
                     }
                }

            }
            catch (SqlException e)
            {
                this.message = e.Message;
                // If the failure came before the header was built, the Page and Table tags are
                // opened here so the closing tags appended below still form one document.
                if (xmlString == "")
                    xmlString = "<Page><Table> ";
            }
            finally
            {
                // Runs on every exit path, including exceptions the catch does not handle.
                conn.Close();
            }

            xmlString += "</Table> </Page>";
            dom.LoadXml(xmlString);
            return dom;
        }
   
    }
}
