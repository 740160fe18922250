/*
 * Builds paged XML documents for a web table control through providers derived from
 * TableDataProvider. TemplateTableProvider queries report templates from SQL Server, adding a
 * subscription count and a delete flag that depends on the user's menu permission, and sorts them
 * in the query. It then writes a Page element holding the paging-control XML, a Table with the
 * column headers and one Object per row of the requested page. TableTester follows the same Page,
 * paging, headers, rows order with 102 generated rows and no query. In both, InitPagingInfo runs
 * before the paging XML is built and before startrecord and endrecord are used as loop bounds. The
 * two enums number their members from zero in declaration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using System.Xml.XPath;

using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// TemplateTableProvider
    /// </summary>
    public class TemplateTableProvider : AlmeZo.CALLEDOR.Utilities.Web.TableDataProvider
    {
        /// <summary>
        /// Set only by the parameterized constructor. GetDocument passes it to the permission
        /// lookup, so the parameterless constructor leaves it null for that call.
        /// </summary>
        private CALLEDOR_MembershipUser m_User;
        /// <summary>
        /// Format used for the last-updated column. It starts empty and the parameterized
        /// constructor fills it from the table resource pattern.
        /// </summary>
        private string strDateTimeFormat = "";
        /// <summary>
        ///  TemplateTableProvider
        /// </summary>
        public TemplateTableProvider()
        {
        }
        /// <summary>
        /// TemplateTableProvider
        /// </summary>
        /// <param name="connStr">Conection string</param>
        public TemplateTableProvider(string connStr, CALLEDOR_MembershipUser user)
        {
            m_User = user;
            // conn and cmd are inherited. GetDocument opens and closes conn itself on each call.
            conn = new SqlConnection();
            conn.ConnectionString = connStr;
            cmd = new SqlCommand();
            cmd.Connection = conn;
            // user must not be null because its UserGuid is read here. The value is later bound to
            // @UserGuid in the query.
            userGuid = m_User.UserGuid;
            // The default sort is index 1 ascending, which matches the name column and the sort
            // case "1".
            default_SortingFieldIndex = 1;
            default_SortingASC = true;

            SystemConfigurationXmlWrapper SystemInfoXml = new SystemConfigurationXmlWrapper();
            ((XmlWrapper)SystemInfoXml).LoadFromFile("");
            string enable24H = SystemInfoXml.GetValueByParameterName("m_iTableDateTimePatternEnable24H");
            if ((enable24H == null) || (enable24H == ""))
            {
                strDateTimeFormat = TableResource.TableDateTimePattern;
            }
            // Only the exact value "1" switches to 24-hour output. Null, empty or any other value
            // keeps the resource pattern unchanged. For example, a pattern such as "hh:mm tt"
            // becomes "HH:mm " with the trailing space kept.
            if (enable24H == "1")
            {
                strDateTimeFormat = TableResource.TableDateTimePattern.Replace("hh", "HH");
                strDateTimeFormat = strDateTimeFormat.Replace("tt", "");
            }
            else
            {
                strDateTimeFormat = TableResource.TableDateTimePattern;
            }
        }
        /// <summary>
        /// Table Document
        /// </summary>
        /// <param name="perpage">Records per page</param>
        /// <param name="requestpage">the page to showing</param>
        /// <param name="sorting">Sorting index</param>
        /// <param name="asc">is a sc</param>
        /// <param name="checkedlist">item list to show</param>
        /// <returns></returns>
        public override XmlDocument GetDocument(int perpage, int requestpage, string sorting, bool asc, string[] checkedlist)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources such as DTDs referenced
            // by the built string.
            doc.XmlResolver = null;
            string strXmlResult = String.Empty, sqlstr = "";
            try
            {
                // headertext and headertype are parallel arrays. Index 0 is the checkbox column,
                // and indices 1 to 6 match the sort cases "1" to "6" below and the six visible
                // Data cells written for each row.
                string[] headertext = {"",
                                      TableResource.TableHeader_Name,
                                      TableResource.TableHeader_Description,
                                      TableResource.TableHeader_Creator,
                                      TableResource.TableHeader_LastEditor,
                                      TableResource.TableHeader_LatestUpdatedDate,
                                      TableResource.TableHeader_SubscribedSubscription
                                  };
                string[] headertype = { AlmeZo.CALLEDOR.Utilities.Web.TableHeaderType.CheckBox,
                                      AlmeZo.CALLEDOR.Utilities.Web.TableHeaderType.Data,
                                      AlmeZo.CALLEDOR.Utilities.Web.TableHeaderType.Data,
                                      AlmeZo.CALLEDOR.Utilities.Web.TableHeaderType.Data,
                                      AlmeZo.CALLEDOR.Utilities.Web.TableHeaderType.Data,
                                      AlmeZo.CALLEDOR.Utilities.Web.TableHeaderType.Data,
                                      AlmeZo.CALLEDOR.Utilities.Web.TableHeaderType.Data
                                  };
                int[] no_sort = { 1, 2 };

                //Get Permission
                AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services.PermissionControlService permissionControlService = new CALLEDORUtilities.RestfulServiceUtility.NET.Services.PermissionControlService(conn.ConnectionString);
                // The result is used only in the SQL CASE below, where it is compared with 1 and
                // 255.
                int permission = permissionControlService.GetMenuPemission(new List<string>(new string[] { "4060" }), m_User);

                string redirectPage = "Templates.aspx";

                // The subquery counts subscriptions per template, and the left join keeps
                // templates with none, giving them a NULL Quantity. The permission is concatenated
                // as an integer, so each CASE test is fixed for the call. With 255 the text reads
                // "255 = 255 AND acc.Guid IS NOT NULL", so every template whose creator matches an
                // account of Type 1 can be deleted. With 1, only templates whose creator's Guid
                // equals @UserGuid can be deleted. Any other value gives 0.
                sqlstr = "Select RCT.RPT_TemplateID, RPT_TemplateName, RCT.RPT_TemplateDescription, " //2
                                        + " RCT.RPT_Creator, RCT.RPT_ModifiedUser, RCT.RPT_LastUpdatedDate, Usage.Quantity, RCT.RPT_TemplateLocation, " //7
                                        + " CASE WHEN " + 1 + " = " + permission + " AND acc.Guid= @UserGuid THEN 1 "
                                        + "      WHEN " + 255 + " = " + permission + " AND acc.Guid IS NOT NULL THEN 1 ELSE 0 END AS CanDelete "
                                        + " FROM  tb_ReportCustomTemplate RCT WITH(NOLOCK) Left Join ( "
                                        + " SELECT  RPT_TemplateID, COUNT(*) AS Quantity  FROM tb_ReportSubscriptionToTemplates GROUP BY  RPT_TemplateID "
                                        + " ) as Usage "
                                        + " ON RCT.RPT_TemplateID = Usage.RPT_TemplateID "
                                        + " LEFT JOIN tb_Account acc ON RCT.RPT_Creator = acc.ID AND acc.Type = 1 "
                                        + " Order by  {0} {1}";
                string strSortdir = "ASC";
                if (!asc) { strSortdir = "DESC"; }
                // Only the sort column name is formatted into the query, and it is always picked
                // from this fixed list. An unknown or empty index falls back to sorting by name.
                switch (sorting)
                {
                    case "1": sqlstr = String.Format(sqlstr, "RPT_TemplateName", strSortdir); break;
                    case "2": sqlstr = String.Format(sqlstr, "RPT_TemplateDescription", strSortdir); break;
                    case "3": sqlstr = String.Format(sqlstr, "RPT_Creator", strSortdir); break;
                    case "4": sqlstr = String.Format(sqlstr, "RPT_ModifiedUser", strSortdir); break;
                    case "5": sqlstr = String.Format(sqlstr, "RPT_LastUpdatedDate", strSortdir); break;
                    case "6": sqlstr = String.Format(sqlstr, "Quantity", strSortdir); break;
                    default: sqlstr = String.Format(sqlstr, "RPT_TemplateName", strSortdir); break;
                }

                // Opened explicitly here and closed in finally, whether or not Fill succeeds.
                conn.Open();
                using (SqlDataAdapter da = new SqlDataAdapter(sqlstr, conn))
                {
                    // A null userGuid is bound as DBNull. In SQL, acc.Guid = NULL is never true,
                    // so the permission-1 branch then yields 0 for every row.
                    da.SelectCommand.Parameters.AddWithValue("@UserGuid", (object)userGuid ?? DBNull.Value);
                    using (DataTable dt = new DataTable())
                    {
                        // Every template is loaded, and paging is done in memory over dt below.
                        da.Fill(dt);

                        //initialize paging control
                        InitPagingInfo(dt.Rows.Count, perpage, requestpage);

                        // sorting must be empty or numeric. int.Parse throws FormatException
                        // otherwise, and that exception is not caught by the SqlException handler.
                        int sortingcolIdx = 0;  
                        if (sorting != "")
                        sortingcolIdx = int.Parse(sorting);

                        // The order matters: paging control, then Table, then headers, then rows.
                        // The closing tags are added after the try block.
                        strXmlResult += "<Page>";
                        strXmlResult += GetPagingControlXml(perpage, requestpage);
                        strXmlResult += "<Table> ";
                        strXmlResult += GetHeaders(headertext, headertype, no_sort,
                                            redirectPage, sortingcolIdx, asc, perpage);

                        //generating content rows
                        if (totalrecord > 0)
                        {
                            // startrecord is treated as 1-based and endrecord as an inclusive
                            // 1-based bound. For example, if paging yields 11 and 20, rows 10
                            // through 19 of dt are written.
                            int i_startrecord = startrecord - 1;
                            int i_endrecord = endrecord;
                            StringBuilder sbExportContent = new StringBuilder();

                            for (int i = i_startrecord; i < i_endrecord; i++)
                            {
                                DataRow row = dt.Rows[i];

                                string id = row["RPT_TemplateID"].ToString();
                                // Name, description, creator and editor are sanitized because they
                                // are placed inside XML attribute values. The id is inserted
                                // as it is.
                                string buttonName = base.SanitizeXmlAttribute(row["RPT_TemplateName"].ToString());
                                string templateDecription = base.SanitizeXmlAttribute(row["RPT_TemplateDescription"].ToString());
                                string creator = base.SanitizeXmlAttribute(row["RPT_Creator"].ToString());
                                string modifyUser = base.SanitizeXmlAttribute(row["RPT_ModifiedUser"].ToString());
                                // Holds "1" or "0" as text from the CASE expression. It is sent as
                                // the trailing hidden cell.
                                string canDelete = row["CanDelete"].ToString();
                                TemplateType type = TemplateType.Custom;
                                // The match is a case-sensitive substring test on the stored
                                // location. Every other template stays Custom.
                                if (row["RPT_TemplateLocation"].ToString().Contains("BuiltIn"))
                                {
                                    type = TemplateType.BuiltIn;
                                }

                                // An empty editor is shown as the NONE resource text, not as an
                                // empty cell.
                                if (modifyUser == string.Empty)
                                {
                                    modifyUser = TableResource.TableHeader_NONE;
                                }

                                //last updated date
                                string lastupd = TableResource.TableHeader_NONE;
                                // A NULL date turns into DBNull, whose ToString is empty, so it
                                // shows NONE. Otherwise the value is cast to DateTime and
                                // formatted with the pattern chosen in the constructor.
                                if (row["RPT_LastUpdatedDate"].ToString() != string.Empty)
                                {
                                    lastupd = ((DateTime)row["RPT_LastUpdatedDate"]).ToString(strDateTimeFormat);
                                }

                                int subscribedCount = 0;
                                // Templates with no subscriptions have a NULL Quantity from the
                                // left join, and these show 0.
                                if (row["Quantity"].ToString() != string.Empty)
                                {
                                    subscribedCount = Int32.Parse(row["Quantity"].ToString());
                                }
                                
                                // The checkbox ID joins the template id and the numeric template
                                // type with a semicolon. The name cell links to
                                // LayoutDesigner.aspx with that id. The cells follow the header
                                // order, and the hidden CanDelete cell comes last.
                                sbExportContent.Append("<Object>"
                                      //checkbutton
                                      + "<Data Type=\"checkbox\" "
                                                //group ID speciafy this group unique ID
                                                + " Groupname=\"" + m_CheckBoxName + "\" "
                                                //unique ID
                                                + " ID=\"" + id + ";" + ((int)type).ToString() + "\" "
                                                + RowAttribute.Check + "=\"none\" /> "
                                      //Name
                                      + "<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + buttonName
                                            + "\" HREF=\"LayoutDesigner.aspx?tempid=" + id
                                            + "\"/> "
                                      //Description
                                      + "<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + templateDecription
                                            + "\" />"
                                      //Creator
                                      + "<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + creator
                                            + "\" />"
                                      //LastEdit
                                      + "<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + modifyUser
                                            + "\" />"
                                      //Time
                                      + "<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + lastupd
                                            + "\" />"
                                      //Subscribed
                                      + "<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + subscribedCount.ToString()
                                            + "\" />"
                                      + "<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Hidden + "\" " + RowAttribute.Value + "=\"" + canDelete
                                            + "\" />"
                                      + "</Object> ");
                            }

                            // The page's rows are built in the StringBuilder and appended once
                            // after the loop.
                            strXmlResult += sbExportContent.ToString();

                        }//if count > 0
                    }//using
                }//using

            }
            catch (SqlException e1)
            {
                // A database error is kept in message, and the page is still returned as a valid
                // document with no rows.
                message = e1.Message;
                // A failure before any XML was built, such as in conn.Open, starts a minimal Page
                // and Table so the closing tags below still form a well-formed document.
                if (strXmlResult == "")
                    strXmlResult = "<Page><Table> ";
            }
            finally
            {
                conn.Close();
            }
            // Runs on both the success and the error path, closing the elements opened above.
            strXmlResult += "</Table> </Page>";
            // LoadXml parses the concatenated string. Values that are not sanitized, such as the
            // template id, go into it as they are.
            doc.LoadXml(strXmlResult);

            return doc;
        }

    }
    /// <summary>
    /// ReportInstView
    /// </summary>
    public enum UIInstanceView
    {
        /// <summary>
        /// Values come from declaration order, from InstID 0 to CanDelete 13. Inserting or
        /// reordering members changes every value after that point.
        /// </summary>
        InstID,
        SubID,
        ReportName,
        Period,
        Format,
        Version,
        Type,
        Size,
        Status,
        SubmittedTime,
        CompletedTime,
        IsUseCalendarDay,
        Location,
        CanDelete,
    }
    /// <summary>
    /// ReportSubView
    /// </summary>
    public enum UIScheduleView
    {
        /// <summary>
        /// Values come from declaration order, from ReportID 0 to CanDelete 9. Inserting or
        /// reordering members shifts the values that follow.
        /// </summary>
        ReportID,
        ReportName,
        Description,
        Frequency,
        LatestGeneratedTime,
        NextSubmitTime,
        Version,
        Status,
        CreatedDate,
        CanDelete,
    }

    /// <summary>
    /// Table Tester
    /// </summary>
    public class TableTester : AlmeZo.CALLEDOR.Utilities.Web.TableDataProvider
    {
        /// <summary>
        /// Init TableTester
        /// </summary>
        public TableTester()
        {
        }
        /// <summary>
        /// TableTester
        /// </summary>
        /// <param name="connStr">Connection String</param>
        /// <param name="userGuid">userGuid</param>
        public TableTester(string connStr, string userGuid)
        {
            // The connection is only configured here. TableTester.GetDocument never opens it or
            // runs a query.
            conn = new SqlConnection();
            conn.ConnectionString = connStr;
            cmd = new SqlCommand();
            cmd.Connection = conn;
            this.userGuid = userGuid;
            default_SortingFieldIndex = 1;
            default_SortingASC = true;
        }
        //test document
        #region GetDocument

        /// <summary>
        /// Table Document
        /// </summary>
        /// <param name="perpage">Records per page</param>
        /// <param name="requestpage">the page to showing</param>
        /// <param name="sorting">Sorting index</param>
        /// <param name="asc">is a sc</param>
        /// <param name="checkedlist">item list to show</param>
        /// <returns></returns>
        public override XmlDocument GetDocument(int perpage, int requestpage, string sorting, bool asc, string[] checkedlist)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string strXmlResult = String.Empty;
            try
            {
                // Five columns are declared, and the last is hidden. headertype uses literal
                // strings instead of the TableHeaderType members.
                string[] headertext = { "", "Name", "Description", "List", "" };
                string[] headertype = { "checkbox", "data", "data", "data", "hidden" };
                int[] no_sort = { 1, 2 };

                // Widths are passed to the GetHeaders overload that takes a width array, one width
                // per header entry.
                int[] headerwidth = { 0, 200, 0, 100, 20 };
                string redirectPage = "TestTableControl.aspx";
                int sortingcolIdx = 0;
                if (sorting != "")
                    sortingcolIdx = int.Parse(sorting);
                //test
                m_CheckBoxName = "myselect";
                // A fixed total of 102 records stands in for a query result, so the paging bounds
                // are computed against 102.
                InitPagingInfo(102, perpage, requestpage);
                strXmlResult += "<Page>";
                strXmlResult += GetPagingControlXml(perpage, requestpage);
                strXmlResult += "<Table> ";
                strXmlResult += GetHeaders( headertext, headertype, no_sort, headerwidth,
                                            redirectPage, sortingcolIdx, asc, perpage);

                // Uses the same 1-based start and inclusive end as TemplateTableProvider. The loop
                // index itself becomes the row's id, value and item suffix.
                int i_startrecord = startrecord - 1;
                int i_endrecord = endrecord;
                StringBuilder sb = new StringBuilder();
                for (int i = i_startrecord; i < i_endrecord; i++)
                {

                    sb.Append("<Object>"
                          //checkbutton
                          + "<Data Type=\"checkbox\" "
                                   //group ID speciafy this group unique ID
                                    + " Groupname=\"" + m_CheckBoxName + "\" "
                                    //unique ID
                                    + " ID=\"id_" + i.ToString() + "\" "
                                    + " Check =\"none\" value=\"" + i.ToString() + "\" /> "
                          //Name
                          + "<Data Type=\"data\" Value=\"" + base.SanitizeXmlAttribute("<>&item_" + i.ToString())
                                + "\" HREF=\"TestTableControl.aspx?tempid="
                                + "item_" + i.ToString() + "\"/> "
                         //test inner data
                          + "<Data Type=\"innerdata\" Text=\"Products" + i.ToString() + "\" ID =\"MyHidden_" + i.ToString() + "\" HiddenTable=\"true\" >"
                                + "       <Detail Type=\"text\" Value=\"OSCE 8\"/>"
                                + "       <Detail Type=\"text\" Value=\"SPET 8\"/></Data>"
                          //Data SPET
                          + "<Data Type=\"data\" Value=\"" + "item_" + i.ToString() + ":description xxx"
                                + "\" /></Object> ");
                }//for
                strXmlResult += sb.ToString();
            }
            catch (SqlException e1)
            {
                message = e1.Message;
            }

            strXmlResult += "</Table> </Page>";
            // Without a finally block, the closing tags are still appended after the catch, so the
            // string parsed here is closed in both paths.
            doc.LoadXml(strXmlResult);
            return doc;
        }
        #endregion
    }
}
