/*
 * Renders one page of the ad hoc query profiles returned by sp_ACL_GetAvailableAdHocQueryProfile
 * as the table XML used by the paging grid. GetDocument runs the procedure into a DataTable and
 * works out the page with the inherited paging helpers. It writes the headers and one Object
 * element per row, closes the markup on every path, and loads the result into an XmlDocument.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities;
using AdHocQueryUtility.NET;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class ShareProfileTableProvider : TableDataProvider
    {
        public ShareProfileTableProvider()
            :base()
        {
        }
        /// <summary>
        /// Builds its own SqlConnection and SqlCommand from the string. groupName becomes the
        /// Groupname attribute of every row's checkbox.
        /// </summary>
        public ShareProfileTableProvider(string connStr, string userGuid, string groupName)
            : base()
        {
            conn = new SqlConnection();
            conn.ConnectionString = connStr;
            cmd = new SqlCommand();
            cmd.Connection = conn; 
            this.userGuid = userGuid;
            m_CheckBoxName = groupName;
        }
        public override XmlDocument GetDocument(int perpage, int requestpage, string sorting, bool asc, string[] checkedlist)
        {
            XmlDocument output = new XmlDocument();
            // With no resolver set, loading the page XML fetches no external DTDs or entities.
            output.XmlResolver = null;
            string strOutput = "";
            string sTempHeader1 = Resources.ShareProfileTableProvider_Header_Name;
            string sTempHeader2 = Resources.ShareProfileTableProvider_Header_ViewResult;
            string sTempHeader3 = Resources.ShareProfileTableProvider_Header_Owner;
            string sTempCellView = Resources.ShareProfileTableProvider_Cell_View;
            try
            {
                string[] heads = { "", sTempHeader1, sTempHeader2 ,sTempHeader3 };
                string[] types = { "checkbox", "data", "data", "data" };
                int[] funcRightIndices = { };
                int[] width = { 20, -1, 150,150 };
                string sPageID = "AdHocQuery_CustomProfiles.aspx";
                int iAsc = 0;
                if (asc)
                    iAsc = 1;
                // Only the sort direction reaches the procedure, as 1 for ascending and 0 for
                // descending. The sort column id below is used only to mark the header.
                string cmdStr = string.Format("exec sp_ACL_GetAvailableAdHocQueryProfile {0}", iAsc);

                conn.Open();
                
                using (SqlDataAdapter ad2 = new SqlDataAdapter(cmdStr, conn))
                {
                    using (DataTable dt = new DataTable())
                    {
                        ad2.Fill(dt);

                        // Paging is worked out from the full row count: the procedure returns all
                        // rows, and this method slices them.
                        InitPagingInfo(dt.Rows.Count, perpage, requestpage);

                        int iSortID = 0;
                        // A non-empty value that is not an integer throws FormatException, which
                        // the SqlException handler does not catch; the finally block still closes
                        // the connection.
                        if(sorting != "")
                            iSortID = int.Parse(sorting);
                        strOutput = "<Page>" + GetPagingControlXml(perpage, requestpage) +
                                                                           "<Table> " +
                            GetHeaders(heads, types, funcRightIndices, width, sPageID, iSortID, asc, perpage); 

                        if (totalrecord > 0)
                        {
                            // startrecord is treated as 1-based and endrecord as the last row's
                            // 1-based number, so values 11 and 20 make the loop write indices 10
                            // through 19.
                            int rowIdxFrom = startrecord - 1;
                            int rowIdxTo = endrecord;

                            StringBuilder sb = new StringBuilder();

                            for (int idx = rowIdxFrom; idx < rowIdxTo; idx++)
                            {
                                DataRow row = dt.Rows[idx]; 
                                sb.Append("<Object>");
                                // Each row gives four cells in header order: a checkbox keyed by
                                // the profile GUID, the name, a View link carrying the GUID with &
                                // written as &amp;, and the owner.
                                sb.Append("<Data Type=\"checkbox\" ID=\"" + row["ProfileGuid"].ToString() + "\" Check=\"none\" Groupname=\"" + m_CheckBoxName + "\" /> ");
                                sb.Append("<Data Type=\"innerdata\"><Detail Type=\"text\" Value=\"" + base.SanitizeXmlAttribute(row["ProfileName"].ToString()) + "\" /></Data>");
                                sb.Append("<Data Type=\"data\" Value=\"" + sTempCellView + "\" HREF=\"AdHocQuery_Processor.aspx?Action=View&amp;id=" + row["ProfileGuid"].ToString() + "\"/> "); 
                                sb.Append("<Data Type=\"innerdata\"><Detail Type=\"text\" Value=\"" + base.SanitizeXmlAttribute(row["OwnerName"].ToString()) + "\" Width=\"50px\" /></Data>");
                                sb.Append("</Object> ");
                            }

                            strOutput += sb.ToString(); 
                        }   
                    }
                }
            }
            catch (SqlException ex)
            {
                // On a database error the page still closes as a valid document with no rows,
                // and the message is kept for the caller.
                message = ex.Message;
                // If the header was not yet built, a bare opening is started. Otherwise the text
                // built so far is kept, and the rows, held in a separate builder, are dropped.
                if (strOutput == "")
                    strOutput = "<Page><Table> ";
            }
            finally
            {
                conn.Close();
            }

            // Every path that reaches here closes the Table and Page elements opened above.
            // LoadXml throws if the assembled text is not well-formed.
            strOutput += "</Table> </Page>";
            output.LoadXml(strOutput);
            return output;
        }  
    }
}
