/*
 * Builds XML text for a paged, sortable table view: a ColumnHeader element with sort links and a
 * PagingControl element with page figures. TableHeaderType, ElementFieldValue, TypeFieldValue and
 * RowAttribute return fixed strings for type codes and attribute names. TableDataProvider shares
 * one SqlCommand, an error message and the paging numbers among its methods. InitPagingInfo fills
 * the paging fields and GetPagingControlXml only reads them, so it must run afterwards. Each
 * GetHeaders overload turns parallel arrays of header names and type codes into Header elements
 * whose links carry page size, sort column, direction and any custom query pairs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml;
using System.Web;
using Microsoft.Security.Application;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.Web
{
    /// <summary>
    /// GetHeaders compares types[i] with the literals "checkbox", "graycheckbox", "radio" and
    /// "hidden". Any other value, such as "data" or "enable", takes the default branch and is
    /// written out as the Type.
    /// </summary>
    public class TableHeaderType
    {
        public static string CheckBox
        {
            get { return "checkbox"; }
        }
        public static string GreyCheckBox
        {
            get { return "graycheckbox"; }
        }
        public static string Data
        {
            get { return "data"; }
        }
        public static string Radio
        {
            get { return "radio"; }
        }
        public static string Hidden
        {
            get { return "hidden"; }
        }
        public static string Enabled
        {
            get { return "enable"; }
        }
    }

    public class ElementFieldValue
    {
        public static string Text
        {
            get { return "text"; }
        }
    }

    /// <summary>
    /// Each value is returned exactly as written, mixed case included, such as "Check" and
    /// "jumpMenu".
    /// </summary>
    public class TypeFieldValue
    {
        public static string CheckBox
        {
            get { return "Check"; }
        }
        public static string Input
        {
            get { return "input"; }
        }
        public static string Data
        {
            get { return "data"; }
        }
        public static string SatatusImage
        {
            get { return "statusimage"; }
        }
        public static string InnerData
        {
            get { return "innerdata"; }
        }
        public static string Hidden
        {
            get { return "hidden"; }
        }
        public static string JumpMenu
        {
            get { return "jumpMenu"; }
        }
        public static string ImageLink
        {
            get { return "imglink"; }
        }
    }

    /// <summary>
    /// Attribute names for row elements as fixed strings; Check here and TypeFieldValue.CheckBox
    /// share the text "Check".
    /// </summary>
    public class RowAttribute
    {
        public static string Target
        {
            get { return "target"; }
        }
        public static string ID
        {
            get { return "ID"; }
        }
        public static string Value
        {
            get { return "Value"; }
        }
        public static string Type
        {
            get { return "Type"; }
        }
        public static string Element
        {
            get { return "Element"; }
        }
        public static string Check
        {
            get { return "Check"; }
        }
        public static string Image
        {
            get { return "img"; }
        }
        public static string GroupName
        {
            get { return "Groupname"; }
        }
        public static string HREF
        {
            get { return "HREF"; }
        }
        public static string JSOnMoseOver
        {
            get { return "OnMouseOverJS"; }
        }
        public static string Alt
        {
            get { return "Alt"; }
        }
        public static string Title
        {
            get { return "Title"; }
        }
        public static string MenuID
        {
            get { return "MenuID"; }
        }
        public static string JSActivateMenu
        {
            get { return "JS_ActivateMenu"; }
        }
        public static string MenuTitle
        {
            get { return "MenuTitle"; }
        }
        public static string JumpMenuItem
        {
            get { return "jump_menu_item"; }
        }
        public static string JSMouseOver
        {
            get { return "JS_MouseOver"; }
        }
        public static string JSMouseOut
        {
            get { return "JS_MouseOut"; }
        }
        public static string JumpDestination
        {
            get { return "JumpDest"; }
        }
    }

    /// <summary>
    /// Holds the command, error text and paging numbers that its methods share. GetDocument is left
    /// for derived classes to override.
    /// </summary>
    public class TableDataProvider
    {

        /// <summary>
        /// conn is read and written only through Connection. Commands run on cmd.Connection, which
        /// the constructors create.
        /// </summary>
        protected SqlConnection conn;
        protected SqlCommand cmd;
        /// <summary>
        /// totalrecord, totalpage, startrecord and endrecord are set by InitPagingInfo and read by
        /// GetPagingControlXml.
        /// </summary>
        protected int totalrecord;
        protected int totalpage;
        protected int startrecord;
        protected int endrecord;
        /// <summary>
        /// Read only by the GetHeaders overloads that take no current sort: the index picks the
        /// column whose link flips direction, and the flag gives the current direction.
        /// </summary>
        protected int default_SortingFieldIndex;
        protected string userGuid = "";
        /// <summary>
        /// Keeps the text of the last caught SqlException or IndexOutOfRangeException, exposed
        /// through ErrorMessage; nothing here clears it.
        /// </summary>
        protected string message = "";
        protected bool default_SortingASC = true;
        /// <summary>
        /// Written as the ID attribute of checkbox headers.
        /// </summary>
        protected string m_CheckBoxName = "selectitems";
        /// <summary>
        /// Each entry is appended verbatim after "&amp;amp;" to every header link, so it should
        /// already be a name=value pair written for an XML attribute.
        /// </summary>
        protected List<string> m_CustomeQueryString = new List<string>();

        /// <summary>
        /// Each constructor creates a new, unopened SqlConnection and attaches it to cmd; the conn
        /// field stays null.
        /// </summary>
        public TableDataProvider(string connStr, string userGuid)
        {
            SqlConnection newconn = new SqlConnection();
            newconn.ConnectionString = connStr;
            cmd = new SqlCommand();
            cmd.Connection = newconn;
            this.userGuid = userGuid;
        }
        public TableDataProvider(string connStr)
        {
            SqlConnection newconn = new SqlConnection();
            newconn.ConnectionString = connStr;
            cmd = new SqlCommand();
            cmd.Connection = newconn;
        }

        /// <summary>
        /// No connection string is set here, so ConnectionString must be assigned before any
        /// command runs.
        /// </summary>
        public TableDataProvider()
        {
            SqlConnection newconn = new SqlConnection();
            cmd = new SqlCommand();
            cmd.Connection = newconn;
            userGuid = "";
        }

        /// <summary>
        /// Assigning this does not change the connection that cmd uses.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                return conn;
            }
            set
            {
                conn = value;
            }
        }

        /// <summary>
        /// Goes through cmd.Connection, so after Command is replaced it refers to the new command's
        /// connection.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return cmd.Connection.ConnectionString;
            }
            set
            {
                cmd.Connection.ConnectionString = value;
            }
        }

        public string UserGuid
        {
            get
            {
                return userGuid;
            }
            set
            {
                userGuid = value;
            }
        }

        /// <summary>
        /// InitPagingInfo(string, ...) overwrites this text with its own query.
        /// </summary>
        public string SqlCommandText
        {
            get
            {
                return cmd.CommandText;
            }
            set
            {
                cmd.CommandText = value;
            }
        }

        public string CheckBoxName
        {
            get
            {
                return m_CheckBoxName;
            }
            set
            {
                m_CheckBoxName = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return message;
            }
        }

        public int DefaultSoringField
        {
            get
            {
                return default_SortingFieldIndex;
            }
            set
            {
                default_SortingFieldIndex = value;
            }
        }

        public bool IsDefaultSoringByASC
        {
            get
            {
                return default_SortingASC;
            }
            set
            {
                default_SortingASC = value;
            }
        }

        public List<string> CustomeQueryStringSet
        {
            get
            {
                return m_CustomeQueryString;
            }
            set
            {
                m_CustomeQueryString = value;
            }
        }

        /// <summary>
        /// Replacing the command also replaces the connection used by ConnectionString and
        /// InitPagingInfo.
        /// </summary>
        public SqlCommand Command
        {
            get
            {
                return cmd;
            }
            set
            {
                cmd = value;
            }
        }

        /// <summary>
        /// The base version ignores its arguments and returns an empty XmlDocument.
        /// </summary>
        public virtual XmlDocument GetDocument(int perpage,
                                               int requestpage,
                                               string sorting,
                                               bool asc,
                                               string[] checkedlist)
        {
            return new XmlDocument();
        }

        /// <summary>
        /// Columns are matched by name: a header is sortable when its text equals an entry of
        /// sortablelist exactly, case included. types must be at least as long as headers, and so
        /// must checks whenever a "checkbox" column is present. A shorter array raises
        /// IndexOutOfRangeException, whose text goes into message before it is thrown again.
        /// </summary>
        public virtual string GetHeaders(string[] headers,
                                         string[] types,
                                         string[] sortablelist,
                                         string url,
                                         string currentsort,
                                         bool asc,
                                         int perpage,
                                         bool[] checks)
        {
            StringBuilder sb = new StringBuilder();
            string hrefstr;
            StringBuilder customeQueryStringbuilder;

            sb.AppendLine("<ColumnHeader > ");
            try
            {
                // Each header yields one self-closing Header element on its own line between the
                // ColumnHeader tags.
                for (int i = 0; i < headers.Length; i++)
                {
                    bool sortable = false;
                    for (int j = 0; j < sortablelist.Length; j++)
                    {
                        if (headers[i].CompareTo(sortablelist[j]) == 0)
                        {
                            sortable = true;
                        }
                    }

                    // Only "checkbox" reads checks[i]. "graycheckbox" is written as a checkbox
                    // with Check="disable", and radio and hidden headers get no ID or Value.
                    switch (types[i])
                    {
                        case "checkbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\""
                                          + this.m_CheckBoxName
                                          + "\" Value=\"all\" ");
                                if (checks[i])
                                {
                                    sb.Append("Check=\"true\" ");
                                }
                                break;
                            }

                        case "graycheckbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\""
                                          + this.m_CheckBoxName
                                          + "\" Value=\"all\"  Check=\"disable\" ");
                                break;
                            }

                        case "radio":
                            {
                                sb.Append("<Header Type=\"radio\" ");
                                break;
                            }

                        case "hidden":
                            {
                                sb.Append("<Header Type=\"hidden\" ");
                                break;
                            }

                        default:
                            {
                                // Any other type code is copied as given, with ID "details" and
                                // the header text as Value.
                                sb.Append("<Header Type=\"" + types[i] + "\" ID=\"details\" Value=\"" +
                                          headers[i] + "\" ");
                                break;
                            }
                    }
                    if (sortable)
                    {
                        sb.Append("Sortable=\"true\" ");
                    }
                    else
                    {
                        sb.Append("Sortable=\"false\" ");
                    }

                    // The sort key is the header text with spaces removed, so "Create Date"
                    // becomes "CreateDate".
                    hrefstr = headers[i].Replace(" ", "");
                    // "?" is always appended, so url must not already carry a query string. The
                    // separators are written as &amp; because the link becomes an XML attribute
                    // value.
                    customeQueryStringbuilder = new StringBuilder("HREF=\"" + url + "?" +
                                               "paging=" + perpage.ToString() +
                                               "&amp;sort=" + hrefstr);
                    // With url "list.aspx", perpage 10, header "Name" and one custom entry "id=3",
                    // the link reads
                    // HREF="list.aspx?paging=10&amp;sort=Name&amp;id=3&amp;asc=true" unless Name
                    // is the current sort.
                    for (int j = 0; j < this.m_CustomeQueryString.Count; j++)
                    {
                        customeQueryStringbuilder.Append("&amp;" + m_CustomeQueryString[j]);
                    }
                    sb.Append(customeQueryStringbuilder.ToString());
                    // The column already in use links to the opposite direction; every other
                    // column links to ascending. With currentsort "CreateDate" and asc true, that
                    // column's link ends in asc=false.
                    if (hrefstr.CompareTo(currentsort) == 0)
                    {
                        if (asc)
                        {
                            sb.AppendLine("&amp;asc=false\"/>");
                        }
                        else
                        {
                            sb.AppendLine("&amp;asc=true\"/>");
                        }
                    }
                    else
                    {
                        sb.AppendLine("&amp;asc=true\"/>");
                    }
                }
            }
            catch (IndexOutOfRangeException exc)
            {
                message = exc.Message;
                throw exc;
            }
            sb.AppendLine("</ColumnHeader>");
            return sb.ToString();
        }

        /// <summary>
        /// Same output as the overload above, except the current sort is DefaultSoringField as text
        /// and the direction comes from IsDefaultSoringByASC. There is no "radio" case, so a radio
        /// column takes the default branch, with ID "details" and the header text as Value.
        /// </summary>
        public virtual string GetHeaders(string[] headers,
                                         string[] types,
                                         string[] sortablelist,
                                         string url,
                                         int perpage,
                                         bool[] checks)
        {
            StringBuilder sb = new StringBuilder();
            string hrefstr;
            StringBuilder customeQueryStringbuilder;
            // Compared below with the space-stripped header text, so a link gets the flipped
            // direction only when the header text equals this number, as in a header "0" with a
            // default index of 0.
            string currentsortindex = default_SortingFieldIndex.ToString();
            bool asc = default_SortingASC;

            sb.AppendLine("<ColumnHeader > ");
            try
            {
                for (int i = 0; i < headers.Length; i++)
                {
                    bool sortable = false;
                    for (int j = 0; j < sortablelist.Length; j++)
                    {
                        if (headers[i].CompareTo(sortablelist[j]) == 0)
                        {
                            sortable = true;
                        }
                    }

                    switch (types[i])
                    {
                        case "checkbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\""
                                          + this.m_CheckBoxName
                                          + "\" Value=\"all\" ");
                                if (checks[i])
                                {
                                    sb.Append("Check=\"true\" ");
                                }
                                break;
                            }

                        case "graycheckbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\""
                                          + this.m_CheckBoxName
                                          + "\" Value=\"all\"  Check=\"disable\" ");
                                break;
                            }

                        case "hidden":
                            {
                                sb.Append("<Header Type=\"hidden\" ");
                                break;
                            }

                        default:
                            {
                                sb.Append("<Header Type=\"" + types[i] + "\" ID=\"details\" Value=\"" +
                                          headers[i] + "\" ");
                                break;
                            }
                    }
                    if (sortable)
                    {
                        sb.Append("Sortable=\"true\" ");
                    }
                    else
                    {
                        sb.Append("Sortable=\"false\" ");
                    }

                    hrefstr = headers[i].Replace(" ", "");
                    customeQueryStringbuilder = new StringBuilder("HREF=\"" + url + "?" +
                                               "paging=" + perpage.ToString() +
                                               "&amp;sort=" + hrefstr);
                    for (int j = 0; j < this.m_CustomeQueryString.Count; j++)
                    {
                        customeQueryStringbuilder.Append("&amp;" + m_CustomeQueryString[j]);
                    }
                    sb.Append(customeQueryStringbuilder.ToString());
                    if (hrefstr.CompareTo(currentsortindex) == 0)
                    {
                        if (asc)
                        {
                            sb.AppendLine("&amp;asc=false\"/>");
                        }
                        else
                        {
                            sb.AppendLine("&amp;asc=true\"/>");
                        }
                    }
                    else
                    {
                        sb.AppendLine("&amp;asc=true\"/>");
                    }
                }
            }
            catch (IndexOutOfRangeException exc)
            {
                message = exc.Message;
                throw exc;
            }
            sb.AppendLine("</ColumnHeader>");
            return sb.ToString();
        }


        /// <summary>
        /// Columns are identified by position: sortablelist holds column indexes, each link's sort
        /// value is the column index, and currentsort is an index. A "checkbox" header gets
        /// Check="none" with no Value, and no checks array is taken.
        /// </summary>
        public virtual string GetHeaders(string[] headers,
                                         string[] types,
                                         int[] sortablelist,
                                         string url,
                                         int currentsort,
                                         bool asc,
                                         int perpage)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder customeQueryStringbuilder;

            // A url ending in "aspx" has no query yet and gets "?". Any other url is taken to have
            // one already and gets "&amp;". So "list.aspx" becomes "list.aspx?", and
            // "list.aspx?id=3" becomes "list.aspx?id=3&amp;".
            if (url.LastIndexOf("aspx") == (url.Length - 4))
            {
                url = url + "?";
            }
            else
            {
                url = url + "&amp;";
            }

            sb.AppendLine("<ColumnHeader > ");
            try
            {
                for (int i = 0; i < headers.Length; i++)
                {
                    bool sortable = false;
                    for (int j = 0; j < sortablelist.Length; j++)
                    {
                        // Column i is sortable if its index appears anywhere in sortablelist;
                        // repeated indexes change nothing and indexes past the last column never
                        // match.
                        if (i == sortablelist[j])
                        {
                            sortable = true;
                        }
                    }

                    switch (types[i])
                    {
                        case "checkbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\"" + this.m_CheckBoxName + "\" " +
                                          "Check=\"none\" ");
                                break;
                            }

                        case "graycheckbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\""
                                          + this.m_CheckBoxName
                                          + "\" Value=\"all\"  Check=\"disable\" ");
                                break;
                            }

                        case "hidden":
                            {
                                sb.Append("<Header Type=\"hidden\" ");
                                break;
                            }

                        default:
                            {
                                sb.Append("<Header Type=\"" + types[i] + "\" ID=\"details\" Value=\"" +
                                          headers[i] + "\" ");
                                break;
                            }
                    }
                    if (sortable)
                    {
                        sb.Append("Sortable=\"true\" ");
                    }
                    else
                    {
                        sb.Append("Sortable=\"false\" ");
                    }

                    // For url "list.aspx", perpage 20 and column 1, the link starts
                    // HREF="list.aspx?paging=20&amp;sort=1".
                    customeQueryStringbuilder = new StringBuilder("HREF=\"" + url +
                                               "paging=" + perpage.ToString() +
                                               "&amp;sort=" + i.ToString());
                    for (int j = 0; j < this.m_CustomeQueryString.Count; j++)
                    {
                        customeQueryStringbuilder.Append("&amp;" + m_CustomeQueryString[j]);
                    }
                    sb.Append(customeQueryStringbuilder.ToString());
                    // With currentsort 2 and asc true, column 2 links with asc=false and every
                    // other column with asc=true.
                    if (i == currentsort)
                    {
                        if (asc)
                        {
                            sb.AppendLine("&amp;asc=false\"/>");
                        }
                        else
                        {
                            sb.AppendLine("&amp;asc=true\"/>");
                        }
                    }
                    else
                    {
                        sb.AppendLine("&amp;asc=true\"/>");
                    }
                }
            }
            catch (IndexOutOfRangeException exc)
            {
                message = exc.Message;
                throw exc;
            }
            sb.AppendLine("</ColumnHeader>");
            return sb.ToString();
        }

        /// <summary>
        /// Same as the index-based overload above, with the current sort and direction taken from
        /// DefaultSoringField and IsDefaultSoringByASC.
        /// </summary>
        public virtual string GetHeaders(string[] headers,
                                                 string[] types,
                                                 int[] sortablelist,
                                                 string url,
                                                 int perpage)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder customeQueryStringbuilder;
            int currentsort = default_SortingFieldIndex;
            bool asc = default_SortingASC;

            if (url.LastIndexOf("aspx") == (url.Length - 4))
            {
                url = url + "?";
            }
            else
            {
                url = url + "&amp;";
            }

            sb.AppendLine("<ColumnHeader > ");
            try
            {
                for (int i = 0; i < headers.Length; i++)
                {
                    bool sortable = false;
                    for (int j = 0; j < sortablelist.Length; j++)
                    {
                        if (i == sortablelist[j])
                        {
                            sortable = true;
                        }
                    }

                    switch (types[i])
                    {
                        case "checkbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\"" + this.m_CheckBoxName + "\" "
                                          + "Check=\"none\" ");
                                break;
                            }

                        case "graycheckbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\""
                                          + this.m_CheckBoxName
                                          + "\" Value=\"all\"  Check=\"disable\" ");
                                break;
                            }

                        case "hidden":
                            {
                                sb.Append("<Header Type=\"hidden\" ");
                                break;
                            }

                        default:
                            {
                                sb.Append("<Header Type=\"" + types[i] + "\" ID=\"details\" Value=\"" +
                                          headers[i] + "\" ");
                                break;
                            }
                    }
                    if (sortable)
                    {
                        sb.Append("Sortable=\"true\" ");
                    }
                    else
                    {
                        sb.Append("Sortable=\"false\" ");
                    }

                    customeQueryStringbuilder = new StringBuilder("HREF=\"" + url + "paging=" +
                                               perpage.ToString() +
                                               "&amp;sort=" +
                                               i.ToString());
                    for (int j = 0; j < this.m_CustomeQueryString.Count; j++)
                    {
                        customeQueryStringbuilder.Append("&amp;" + m_CustomeQueryString[j]);
                    }
                    sb.Append(customeQueryStringbuilder.ToString());
                    if (i == currentsort)
                    {
                        if (asc)
                        {
                            sb.AppendLine("&amp;asc=false\"/>");
                        }
                        else
                        {
                            sb.AppendLine("&amp;asc=true\"/>");
                        }
                    }
                    else
                    {
                        sb.AppendLine("&amp;asc=true\"/>");
                    }
                }
            }
            catch (IndexOutOfRangeException exc)
            {
                message = exc.Message;
                throw exc;
            }
            sb.AppendLine("</ColumnHeader>");
            return sb.ToString();
        }

        /// <summary>
        /// Adds a Width attribute per column. width must be at least as long as headers, or
        /// IndexOutOfRangeException is recorded and thrown again.
        /// </summary>
        public virtual string GetHeaders(string[] headers,
                                         string[] types,
                                         int[] sortablelist,
                                         int[] width,
                                         string url,
                                         int currentsort,
                                         bool asc,
                                         int perpage)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder customeQueryStringbuilder;

            if (url.LastIndexOf("aspx") == (url.Length - 4))
            {
                url = url + "?";
            }
            else
            {
                url = url + "&amp;";
            }

            sb.AppendLine("<ColumnHeader > ");
            try
            {
                for (int i = 0; i < headers.Length; i++)
                {
                    bool sortable = false;
                    for (int j = 0; j < sortablelist.Length; j++)
                    {
                        if (i == sortablelist[j])
                        {
                            sortable = true;
                        }
                    }

                    switch (types[i])
                    {
                        case "checkbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\"" + this.m_CheckBoxName + "\" "
                                          + "Check=\"none\" ");
                                break;
                            }

                        case "graycheckbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\""
                                          + this.m_CheckBoxName
                                          + "\" Value=\"all\"  Check=\"disable\" ");
                                break;
                            }

                        case "hidden":
                            {
                                sb.Append("<Header Type=\"hidden\" ");
                                break;
                            }

                        default:
                            {
                                sb.Append("<Header Type=\"" + types[i] + "\" ID=\"details\" Value=\"" +
                                          headers[i] + "\" ");
                                break;
                            }
                    }
                    if (sortable)
                    {
                        sb.Append("Sortable=\"true\" ");
                    }
                    else
                    {
                        sb.Append("Sortable=\"false\" ");
                    }
                    // A width of 0 leaves the attribute out: for width {120, 0}, column 0 gets
                    // Width="120" and column 1 gets none.
                    if (width[i] != 0)
                    {
                        sb.Append("Width=\"" + width[i].ToString() + "\" ");
                    }
                    customeQueryStringbuilder = new StringBuilder("HREF=\"" + url +
                                               "paging=" + perpage.ToString() +
                                               "&amp;sort=" + i.ToString());
                    for (int j = 0; j < this.m_CustomeQueryString.Count; j++)
                    {
                        customeQueryStringbuilder.Append("&amp;" + m_CustomeQueryString[j]);
                    }
                    sb.Append(customeQueryStringbuilder.ToString());
                    if (i == currentsort)
                    {
                        if (asc)
                        {
                            sb.AppendLine("&amp;asc=false\"/>");
                        }
                        else
                        {
                            sb.AppendLine("&amp;asc=true\"/>");
                        }
                    }
                    else
                    {
                        sb.AppendLine("&amp;asc=true\"/>");
                    }
                }
            }
            catch (IndexOutOfRangeException exc)
            {
                message = exc.Message;
                throw exc;
            }
            sb.AppendLine("</ColumnHeader>");
            return sb.ToString();
        }

        /// <summary>
        /// Width-taking version that uses DefaultSoringField and IsDefaultSoringByASC for the
        /// current sort and direction.
        /// </summary>
        public virtual string GetHeaders(string[] headers,
                                         string[] types,
                                         int[] sortablelist,
                                         int[] width,
                                         string url,
                                         int perpage)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder customeQueryStringbuilder;
            int currentsort = default_SortingFieldIndex;
            bool asc = default_SortingASC;

            if (url.LastIndexOf("aspx") == (url.Length - 4))
            {
                url = url + "?";
            }
            else
            {
                url = url + "&amp;";
            }

            sb.AppendLine("<ColumnHeader > ");
            try
            {
                for (int i = 0; i < headers.Length; i++)
                {
                    bool sortable = false;
                    for (int j = 0; j < sortablelist.Length; j++)
                    {
                        if (i == sortablelist[j])
                        {
                            sortable = true;
                        }
                    }

                    switch (types[i])
                    {
                        case "checkbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\"" + this.m_CheckBoxName + "\" "
                                          + "Check=\"none\" ");
                                break;
                            }

                        case "graycheckbox":
                            {
                                sb.Append("<Header Type=\"checkbox\" ID=\""
                                          + this.m_CheckBoxName
                                          + "\" Value=\"all\"  Check=\"disable\" ");
                                break;
                            }

                        case "hidden":
                            {
                                sb.Append("<Header Type=\"hidden\" ");
                                break;
                            }

                        default:
                            {
                                sb.Append("<Header Type=\"" + types[i] + "\" ID=\"details\" Value=\"" +
                                          headers[i] + "\" ");
                                break;
                            }
                    }
                    if (sortable)
                    {
                        sb.Append("Sortable=\"true\" ");
                    }
                    else
                    {
                        sb.Append("Sortable=\"false\" ");
                    }

                    if (width[i] != 0)
                    {
                        sb.Append("Width=\"" + width[i].ToString() + "\" ");
                    }
                    customeQueryStringbuilder = new StringBuilder("HREF=\"" + url + "paging=" +
                                                                  perpage.ToString() +
                                                                  "&amp;sort=" +
                                                                  i.ToString());
                    for (int j = 0; j < this.m_CustomeQueryString.Count; j++)
                    {
                        customeQueryStringbuilder.Append("&amp;" + m_CustomeQueryString[j]);
                    }
                    sb.Append(customeQueryStringbuilder.ToString());

                    if (i == currentsort)
                    {
                        if (asc)
                        {
                            sb.AppendLine("&amp;asc=false\"/>");
                        }
                        else
                        {
                            sb.AppendLine("&amp;asc=true\"/>");
                        }
                    }
                    else
                    {
                        sb.AppendLine("&amp;asc=true\"/>");
                    }
                }
            }
            catch (IndexOutOfRangeException exc)
            {
                message = exc.Message;
                throw exc;
            }
            sb.AppendLine("</ColumnHeader>");
            return sb.ToString();
        }

        /// <summary>
        /// Runs sqlStr on the shared command and takes the first column of the first row as the
        /// total. The command's connection must already be open. On a SqlException only message is
        /// set, and the paging fields keep their earlier values.
        /// </summary>
        protected void InitPagingInfo(string sqlStr,
                                      int perpage,
                                      int requestpage)
        {
            try
            {
                cmd.CommandText = sqlStr;
                SqlDataReader reader = cmd.ExecuteReader();
                // If the query returns no row, reading the column below throws
                // InvalidOperationException, which this catch does not handle.
                reader.Read();
                // The cast needs an int value, as COUNT(*) gives. A null or other-typed value
                // throws InvalidCastException, which is also not caught here.
                totalrecord = (int)reader[0];
                reader.Close();
                // The paging itself is the same calculation as for a supplied total.
                InitPagingInfo(totalrecord, perpage, requestpage);
            }
            catch (SqlException e)
            {
                message = e.Message;
            }
        }

        /// <summary>
        /// Works out the paging figures from a total supplied by the caller; the version above
        /// queries the total and then calls this one.
        /// </summary>
        protected void InitPagingInfo(int total,
                                      int perpage,
                                      int requestpage)
        {
            // requestpage is a local copy, so the clamping below only shapes the figures computed
            // here. GetPagingControlXml repeats the clamping for the page number it writes.
            totalrecord = total;
            // Page 0 means the first page whenever there are records.
            if (requestpage == 000 && totalrecord > 0)
            {
                requestpage = 1;
            }

            // A perpage of 99 puts every record on one page. Any other value must be nonzero,
            // since it divides the total.
            if (perpage != 99)
            {
                // Pages round up: 45 records at 10 per page give 4 full pages plus 5 left over, so
                // totalpage is 5, and a request for page 7 is cut to 5.
                totalpage = totalrecord / perpage;
                if ((totalrecord % perpage != 0))
                {
                    totalpage++;
                }
                if (requestpage > totalpage)
                {
                    requestpage = totalpage;
                }


                // Continuing that case for page 5: startrecord is 10 * 4 + 1 = 41, and endrecord
                // is 50, trimmed to 45.
                startrecord = perpage * (requestpage - 1) + 1;
                if (startrecord > totalrecord)
                {
                    startrecord = totalrecord;
                }

                endrecord = perpage * requestpage;
                if (endrecord > totalrecord)
                {
                    endrecord = totalrecord;
                }
            }
            else
            {
                totalpage = 1;
                startrecord = 1;
                // With no records, startrecord drops to 0, so the single empty page covers 0 to 0.
                if (startrecord > totalrecord)
                {
                    startrecord = totalrecord;
                }
                endrecord = totalrecord;
            }
            // With no records the general branch leaves startrecord negative. For total 0 and
            // perpage 10, totalpage is 0, any request is cut to 0, and startrecord becomes 10 * (0
            // - 1) + 1 = -9. This block resets the range to 0 to 0.
            if (totalrecord == 0 && requestpage == 0)
            {
                startrecord = 0;
                endrecord = 0;
                requestpage = 0;
            }
        }

        /// <summary>
        /// Writes the figures from the last InitPagingInfo call as a PagingControl element; only
        /// perpage and the page number come from the arguments. The page number follows the same
        /// rules there: 0 becomes 1 when records exist, and anything above totalpage is cut to it.
        /// So 45 records at 10 per page with a request for page 7 writes CurrentPage 5.
        /// </summary>
        protected string GetPagingControlXml(int perpage,
                                             int requestpage)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<PagingControl> ");
            if (requestpage == 0 && totalrecord > 0)
            {
                requestpage = 1;
            }
            int currentpage = requestpage;
            if (currentpage > totalpage)
            {
                currentpage = totalpage;
            }
            // Every value written is a number, so nothing is encoded.
            sb.Append("<CurrentPage>" + currentpage + "</CurrentPage> ");
            sb.Append("<TotalPages>" + totalpage + "</TotalPages> ");
            sb.Append("<TotalRecords>" + totalrecord + "</TotalRecords> ");
            sb.Append("<StartRecord>" + startrecord + "</StartRecord> ");
            sb.Append("<EndRecord>" + endrecord + "</EndRecord> ");
            sb.Append("<PerPage>" + perpage + "</PerPage>");
            sb.Append("</PagingControl> ");

            return sb.ToString();
        }

        /// <summary>
        /// Encodes a value for use inside an XML attribute with the AntiXSS library.
        /// </summary>
        protected string SanitizeXmlAttribute(string attribute)
        {
            return AntiXss.XmlAttributeEncode(attribute);
        }

        /// <summary>
        /// Encodes a value for use as XML element text with the AntiXSS library.
        /// </summary>
        protected string SanitizeXmlText(string text)
        {
            return AntiXss.XmlEncode(text);
        }
    }
}
