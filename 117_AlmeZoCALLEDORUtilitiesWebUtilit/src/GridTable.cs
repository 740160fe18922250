/*
 * Renders a DataTable as HTML table rows (tr elements only, with no enclosing table tag) for
 * report pages. A caller fills TableHeader, MyTable and the display options, then reads InnerHTML.
 * It emits an optional title row, an optional column-name row and one row per data row, with
 * alternating CSS classes. When ViewID names a ShowSeverityIcon member, severity columns become
 * icon divs labelled from a string-table XML file. Otherwise each cell is HTML-encoded and
 * StringAddWbr inserts wbr break hints every CharSpanToAddWbr characters. InnerHTML needs a live
 * HttpContext to locate that file.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using log4net;
using log4net.Config;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class GridTable
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ResultAnalyizer));

        /// <summary>
        /// Default CSS class for the title row; TableHeaderCss replaces it.
        /// </summary>
        private string m_THeaderCss = "tableheader";

        private string m_TableHeader;
        private bool m_showHeader;
        private bool m_showColumnName;

        private DataTable m_SubTable;
        /// <summary>
        /// Zero by default, which makes StringAddWbr encode values without adding any break hints.
        /// </summary>
        private int m_CharSpanToAddWbr;

        /// <summary>
        /// A line can already break after these characters. When one of them falls within the span,
        /// StringAddWbr cuts the chunk right after it instead of inserting wbr.
        /// </summary>
        private char[] m_rgchrBreakLineSymbol = new char[] { ' ', '%', '?', '-', '!', '{', '}', '[', ']', '(', ')' };

        /// <summary>
        /// Compared by name against the ShowSeverityIcon members to switch on severity rendering.
        /// </summary>
        private string m_ViewID = string.Empty;

        private string m_TemplateID = string.Empty;
        /// <summary>
        /// Starts with an empty DataTable named after the header and configures log4net; the title
        /// row and the column-name row are both shown by default.
        /// </summary>
        public GridTable(string header)
        {
            m_TableHeader = header;
            m_SubTable = new DataTable(header);
            m_showHeader = true;
            m_showColumnName = true;
            InitLog4net();
        }
        /// <summary>
        /// Wraps the given table without copying it. Unlike the other constructor, it does not
        /// configure log4net.
        /// </summary>
        public GridTable(string header, DataTable aTable)
        {
            m_TableHeader = header;
            m_SubTable = aTable;

            m_showHeader = true;
            m_showColumnName = true;
        }

        #region Property...

        public string TableHeader
        {
            get
            {
                return m_TableHeader;
            }
            set
            {
                m_TableHeader = value;
            }
        }
        public string TableHeaderCss
        {
            get
            {
                return m_THeaderCss;
            }
            set
            {
                m_THeaderCss = value;
            }
        }
        public DataTable MyTable
        {
            get
            {
                return m_SubTable;
            }
            set
            {
                m_SubTable = value;
            }
        }
        public bool ShowHeader
        {
            get
            {
                return m_showHeader;
            }
            set
            {
                m_showHeader = value;
            }
        }
        public bool ShowColumnName
        {
            get
            {
                return m_showColumnName;
            }
            set
            {
                m_showColumnName = value;
            }
        }
        public int CharSpanToAddWbr
        {
            get
            {
                return m_CharSpanToAddWbr;
            }
            set
            {
                m_CharSpanToAddWbr = value;
            }
        }
        public string ViewID
        {
            get
            {
                return m_ViewID;
            }
            set
            {
                m_ViewID = value;
            }
        }
        public string TemplateID
        {
            get
            {
                return m_TemplateID;
            }
            set
            {
                m_TemplateID = value;
            }
        }
        #endregion


        // from 'DataTable'
        public StringBuilder InnerHTML
        {
            // Builds a new StringBuilder on every read, so the table is rendered again each time.
            // Rows come out in the order title, column names, data.
            get
            {
                m_logger.Debug(String.Format("==> [InnerHTML] ViewID = {0}", this.m_ViewID));
                // This is only the starting capacity of both builders (102,400 characters);
                // StringBuilder grows past it as needed.
                const int MaxReportBufferSize = 100 * 1024;
                StringBuilder sbRs = new StringBuilder(MaxReportBufferSize);
                StringBuilder sbRecord = new StringBuilder(MaxReportBufferSize);

                try
                {
                  
                    if (ShowHeader)
                    {
                        // The title cell spans every column, and m_TableHeader is inserted
                        // verbatim, so any markup it contains reaches the page.
                        sbRs.AppendFormat("<tr><td class=\"{0}\" colspan=\"{1}\">{2}<td></tr>\n\n"
                                            , m_THeaderCss
                                            , m_SubTable.Columns.Count
                                            , m_TableHeader);
                    }
                    if (m_showColumnName)
                    {
                        // sbRecord is reused for every row, so it is cleared before cells are
                        // collected.
                        sbRecord.Length = 0;
                        // The last column gets the grey-end class instead of grey; with a single
                        // column, that column is the last one.
                        int maxIdx = m_SubTable.Columns.Count - 1;
                        for (int c = 0; c < m_SubTable.Columns.Count; c++)
                        {
                            if (c != maxIdx)
                            {
                                sbRecord.AppendFormat("<td class=\"grey\" {1}> {0} </td>\n", HttpUtility.HtmlEncode(m_SubTable.Columns[c].ColumnName), FactoryResource.GridHeader_WrapValue);
                            }
                            else
                            {
                                sbRecord.AppendFormat("<td class=\"grey-end\" {1}> {0} </td>\n", HttpUtility.HtmlEncode(m_SubTable.Columns[c].ColumnName), FactoryResource.GridHeader_WrapValue);
                            }
                        }
                        sbRs.AppendFormat("<tr>{0}</tr>\n", sbRecord.ToString());
                    }

                    // Loads the string table for the current user's code page from a path resolved
                    // through HttpContext.Current, so a request must be in progress. If the result
                    // is not a StringTableXmlWrapper, no data rows are written and only the header
                    // rows are returned.
                    StringTableXmlWrapper strRes = XmlResourceManager.GetStringTableResource(HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"), CALLEDOR_MembershipUser.CodePage) as StringTableXmlWrapper;
                    if (strRes != null)
                    {
                        for (int r = 0; r < m_SubTable.Rows.Count; r++)
                        {
                            // Alternates row classes: row 0 uses data1, row 1 uses data2 and row 2
                            // uses data1 again. Every cell except the last adds a b suffix, for
                            // example data1b.
                            int Flag = (r % 2) + 1;
                            string css_data = "data" + Flag.ToString();

                            sbRecord.Length = 0;
                            int maxIdx = m_SubTable.Columns.Count - 1;
                            for (int c = 0; c < m_SubTable.Columns.Count; c++)
                            {
                                // Column names are logged once, while the first row is processed.
                                if (r == 0)
                                {
                                    m_logger.Debug(String.Format("[InnerHTML] Column name={0}", m_SubTable.Columns[c].ToString()));
                                }
                            
                                
                                if (c != maxIdx)
                                {
                                    // Enum.IsDefined with a string checks for a member of exactly
                                    // that name, case-sensitive, so ViewID must match a
                                    // ShowSeverityIcon name exactly.
                                    if (Enum.IsDefined(typeof(ShowSeverityIcon),m_ViewID)) 
                                    {
                                        if (m_SubTable.Columns[c].ToString() == TemplateEnhance.SeverityColName)
                                        {
                                            string strSeverityLabel = string.Empty;
                                            // The lookup key is the prefix plus the raw cell text;
                                            // a cell holding 3 gives DDI_LogSeverity_3.
                                            strSeverityLabel = strRes.GetDisplayNameByID("DDI_LogSeverity_" + m_SubTable.Rows[r][c].ToString(), "SLF_PRODUCT_TVCS", "DDI_LogSeverity", CALLEDOR_MembershipUser.CodePage);
                                            m_logger.DebugFormat("[Log Severity] StringID={0}, ProductName={1}, Table={2}, CodePage={3}, Result={4}",
                                                "DDI_LogSeverity_" + m_SubTable.Rows[r][c].ToString(),
                                                "SLF_PRODUCT_TVCS",
                                                "DDI_LogSeverity",
                                                CALLEDOR_MembershipUser.CodePage, 
                                                strSeverityLabel);
                                            // The encoded cell value becomes part of the CSS class
                                            // log_severity_N, and the looked-up label is written
                                            // as the div text.
                                            sbRecord.AppendFormat("<td class=\"{0}b\"><div class=\"log_severity_{1}\">{2}</div></td>\n", css_data, HttpUtility.HtmlEncode(m_SubTable.Rows[r][c].ToString()), strSeverityLabel);
                                        }
                                        else if (m_SubTable.Columns[c].ToString() == TemplateEnhance.ECESeverityColName)
                                        {
                                            string strSeverityLabel = string.Empty;
                                            strSeverityLabel = strRes.GetDisplayNameByID("DDI_ECE_Severity_" + m_SubTable.Rows[r][c].ToString(), "SLF_PRODUCT_TVCS", "DDI_ECE_Severity", CALLEDOR_MembershipUser.CodePage);
                                            m_logger.DebugFormat("[Host Severity] StringID={0}, ProductName={1}, Table={2}, CodePage={3}, Result={4}",
                                                "DDI_ECE_Severity_" + m_SubTable.Rows[r][c].ToString(),
                                                "SLF_PRODUCT_TVCS",
                                                "DDI_ECE_Severity",
                                                CALLEDOR_MembershipUser.CodePage,
                                                strSeverityLabel);

                                            int nHostSeverity = 0;
                                            // Non-numeric text becomes -1, so it falls outside the
                                            // accepted range below.
                                            if (!int.TryParse(m_SubTable.Rows[r][c].ToString(), out nHostSeverity)) nHostSeverity = -1;
                                            // Only 1 through 10 get a host_severity_N icon div, so
                                            // 7 gives host_severity_7. A value of 0, 11 or text
                                            // gets a plain encoded cell without the label.
                                            if ((nHostSeverity >= 1) &&
                                                (nHostSeverity <= 10))
                                            {
                                                sbRecord.AppendFormat("<td class=\"{0}b\"><div class=\"host_severity_{1}\">{2}</div></td>\n", css_data, HttpUtility.HtmlEncode(m_SubTable.Rows[r][c].ToString()), strSeverityLabel);
                                            }
                                            else
                                            {
                                                // undecided severity
                                                sbRecord.AppendFormat("<td class=\"{0}b\">{1}</td>\n", css_data, HttpUtility.HtmlEncode(m_SubTable.Rows[r][c].ToString()));
                                            }
                                        }
                                        else
                                        {
                                            // By Type
                                            sbRecord.AppendFormat("<td class=\"{0}b\">{1}</td>\n", css_data, HttpUtility.HtmlEncode(m_SubTable.Rows[r][c].ToString()));
                                        }
                                    }
                                    else
                                    {
                                        // Outside severity views every cell goes through
                                        // StringAddWbr, which both encodes the text and adds break
                                        // hints.
                                        sbRecord.AppendFormat("<td class=\"{0}b\"> {1} </td>\n", css_data, StringAddWbr(m_SubTable.Rows[r][c].ToString()));
                                    }
                                }
                                else
                                {
                                    // the maxIsx, gray-end 
                                    if (Enum.IsDefined(typeof(ShowSeverityIcon), m_ViewID))
                                    {
                                        // The last column repeats the branches above with the
                                        // plain data1 or data2 class (no b suffix), and these
                                        // lookups are not debug-logged.
                                        if (m_SubTable.Columns[c].ToString() == TemplateEnhance.SeverityColName)
                                        {
                                            string strSeverityLabel = string.Empty;
                                            strSeverityLabel = strRes.GetDisplayNameByID("DDI_LogSeverity_" + m_SubTable.Rows[r][c].ToString(), "SLF_PRODUCT_TVCS", "DDI_LogSeverity", CALLEDOR_MembershipUser.CodePage);
                                            sbRecord.AppendFormat("<td class=\"{0}\"><div class=\"log_severity_{1}\">{2}</div></td>\n", css_data, HttpUtility.HtmlEncode(m_SubTable.Rows[r][c].ToString()), strSeverityLabel);
                                        }
                                        else if (m_SubTable.Columns[c].ToString() == TemplateEnhance.ECESeverityColName)
                                        {
                                            string strSeverityLabel = string.Empty;
                                            strSeverityLabel = strRes.GetDisplayNameByID("DDI_ECE_Severity_" + m_SubTable.Rows[r][c].ToString(), "SLF_PRODUCT_TVCS", "DDI_ECE_Severity", CALLEDOR_MembershipUser.CodePage);
                                            
                                            int nHostSeverity = 0;
                                            if (!int.TryParse(m_SubTable.Rows[r][c].ToString(), out nHostSeverity)) nHostSeverity = -1;
                                            if ((nHostSeverity >= 1) &&
                                                (nHostSeverity <= 10))
                                            {
                                                sbRecord.AppendFormat("<td class=\"{0}\"><div class=\"host_severity_{1}\">{2}</div></td>\n", css_data, HttpUtility.HtmlEncode(m_SubTable.Rows[r][c].ToString()), strSeverityLabel);
                                            }
                                            else
                                            {
                                                // undecided severity
                                                sbRecord.AppendFormat("<td class=\"{0}\">{1}</td>\n", css_data, HttpUtility.HtmlEncode(m_SubTable.Rows[r][c].ToString()));
                                            }
                                        }
                                        else
                                        {
                                            // By Type
                                            sbRecord.AppendFormat("<td class=\"{0}\">{1}</td>\n", css_data, HttpUtility.HtmlEncode(m_SubTable.Rows[r][c].ToString()));
                                        }
                                    }
                                    else
                                    {
                                        sbRecord.AppendFormat("<td class=\"{0}\"> {1} </td>\n", css_data, StringAddWbr(m_SubTable.Rows[r][c].ToString()));
                                    }
                                }
                            }
                            sbRs.AppendFormat("<tr>{0}</tr>\n", sbRecord.ToString());
                        }

                        // Returning here skips the exit debug message at the end of the getter.
                        return sbRs;
                    }
                }
                catch (System.Exception e)
                {
                    // Any exception is logged, and the rows appended so far are returned, so
                    // callers get partial markup instead of an exception.
                    m_logger.ErrorFormat(String.Format(" Generate grid table fail : {0}", e.ToString()));
                }

                m_logger.Debug(String.Format("<== [InnerHTML] ViewID = {0}", this.m_ViewID));
                return sbRs;
            }
        }

        private void InitLog4net()
        {
            // Configures log4net from the file path returned by ReportUtility.GetLoggerLocation.
            // This runs on every construction through the header-only constructor.
            FileInfo logInfo = new FileInfo(ReportUtility.GetLoggerLocation());
            XmlConfigurator.Configure(logInfo);
        }

        /// <summary>
        /// 串接字串至繪表列陣的字串
        /// </summary>
        /// <param name="strin">要加入改行的字串</param>
        /// <returns>回傳加上WBR以後的字串</returns>
        private string StringAddWbr(string strin)
        {
            // Splits the string into HTML-encoded chunks with wbr between them. Example with span
            // 4: abcdefghij has no break symbol and gives abcd wbr efgh wbr ij. For ab cdefghij,
            // the first chunk is ab up to and including the space, then cdef wbr, then ghij.
            int iLastPos = 0;
            int iCharSpane = this.m_CharSpanToAddWbr;
            string strTmp = strin;
            StringBuilder sbOut = new StringBuilder();

            // A span of zero or less skips splitting and returns the whole value encoded.
            if (iCharSpane > 0)
            {
                // Stops once the remaining text fits within the span, so a value no longer than
                // the span gets no break hints.
                while ((strTmp.Length - iLastPos) > iCharSpane)
                {
                    int iSymbolPos = strTmp.IndexOfAny(this.m_rgchrBreakLineSymbol, iLastPos);
                    // A symbol exactly span characters ahead still qualifies, so that chunk is
                    // span plus one characters long, including the symbol.
                    if ((iSymbolPos - iLastPos) <= iCharSpane && iSymbolPos != -1)
                    {				// 如果改行字元長度不比CharSpane還長
                        sbOut.Append(HttpUtility.HtmlEncode(strTmp.Substring(iLastPos, iSymbolPos + 1 - iLastPos)));
                        iLastPos = iSymbolPos + 1;
                    }
                    else
                    {	// 需要插入字串
                        // No symbol is close enough, so a full span is cut and wbr is added as a
                        // forced break point.
                        sbOut.Append(HttpUtility.HtmlEncode(strTmp.Substring(iLastPos, iCharSpane)));
                        sbOut.Append("<wbr>");
                        iLastPos = iLastPos + iCharSpane;
                    }
                }
            }
            // Encoding is applied per chunk so that the inserted wbr tags themselves stay
            // unencoded.
            sbOut.Append(HttpUtility.HtmlEncode(strTmp.Substring(iLastPos)));
            return sbOut.ToString();
        }

    }
}
