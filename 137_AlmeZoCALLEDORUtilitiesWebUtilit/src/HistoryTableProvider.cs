/*
 * Lists the generated instances of one report subscription, chosen by ID and Version, as a paged
 * and sortable XML table. The constructor fixes the connection, the user, a default sort of newest
 * submission first and a date pattern taken from system configuration. GetDocument picks a query
 * by the user's permission result, fills a DataTable and reshapes it with ReviseResultTable into
 * fixed typed columns. It then sorts the rows with a DataView, sets paging through InitPagingInfo
 * and has GenerateTableContent emit only the rows of the requested page. Each row's format, size
 * and link depend on whether a zip or log file for the instance exists in the exports folder.
 */
using System;
using System.Text;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using log4net;

using System.Xml;
using System.Collections.Generic;


using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// This is the custom report tables' history table provider.
    /// </summary>
    public class HistoryTableProvider : TableDataProvider
    {
        #region Sorting Constant Setting

        /// <summary>
        /// Sort keys are column positions written as strings, matching the header order: 1 name, 2
        /// period, 3 submitted time, 4 generated time. They are parsed to ints for the sortable
        /// column list and the header sort index.
        /// </summary>
        private const string SORT_NAME = "1";
        private const string SORT_PERIOD = "2";
        private const string SORT_SUBMITTED_TIME = "3";
        private const string SORT_GENERATED_TIME = "4";
        #endregion

        private CALLEDOR_MembershipUser m_User;
        /// <summary>
        /// Log4net logging instance.
        /// </summary>
        private readonly ILog m_logger = LogManager.GetLogger(typeof(HistoryTableProvider));
        /// <summary>
        /// Filled in the constructor. It formats the submitted and completed times, and also the
        /// period of versions other than CM30 and CM25.
        /// </summary>
        private string strDateTimeFormat = "";

        public HistoryTableProvider(string connStr, CALLEDOR_MembershipUser user)
        {
             conn = new SqlConnection();
             conn.ConnectionString = connStr;
             cmd = new SqlCommand();
             cmd.Connection = conn;
             m_User = user;
             userGuid = m_User.UserGuid;
             default_SortingASC = false;
             // The default sort is column 3, submitted time, descending, so the newest instances
             // come first.
             default_SortingFieldIndex = int.Parse(SORT_SUBMITTED_TIME);

             // The system configuration is loaded here only to read the 24-hour flag.
             SystemConfigurationXmlWrapper objSysConfigWrapper = new SystemConfigurationXmlWrapper();
             objSysConfigWrapper.LoadFromFile();
             string tableDateTimeEnable24H = objSysConfigWrapper.GetValueByParameterName("m_iTableDateTimePatternEnable24H");
             if ((tableDateTimeEnable24H == null) || (tableDateTimeEnable24H == ""))
             {
                 strDateTimeFormat = TableResource.TableDateTimePattern;
             }
             // Only the value "1" switches to 24-hour time: hh becomes HH and the tt designator is
             // removed. A pattern such as "yyyy/MM/dd hh:mm tt" becomes "yyyy/MM/dd HH:mm " with
             // its trailing space kept. Any other value, including null or empty, keeps the
             // resource pattern.
             if (tableDateTimeEnable24H == "1")
             {
                 strDateTimeFormat = TableResource.TableDateTimePattern.Replace("hh", "HH");
                 strDateTimeFormat = strDateTimeFormat.Replace("tt", "");
             }
             else
             {
                 strDateTimeFormat = TableResource.TableDateTimePattern;
             } 
           
        }

        #region Parameters

        private string m_SubID = string.Empty;

        public string ID
        {
            get { return m_SubID; }
            set { m_SubID = value; }
        }

        /// <summary>
        /// Defaults to CM50 until Version is set.
        /// </summary>
        private int m_Version = (int)TemplateVersion.CM50;

        public string Version
        {
            get
            {
                return ReportTableUtility.GetUIVersionString(m_Version);
            }
            // Only "2.5", "3.0" and "5.0" are recognised; any other string, null included, selects
            // CM50. Setting "4.0" and reading it back therefore gives "5.0".
            set
            {
                switch (value)
                {
                    case "2.5": m_Version = (int)TemplateVersion.CM25;
                        break;
                    case "3.0": m_Version = (int)TemplateVersion.CM30;
                        break;
                    case "5.0": m_Version = (int)TemplateVersion.CM50;
                        break;
                    default: m_Version = (int)TemplateVersion.CM50;
                        break;
                }
            }
        }

        #endregion

        public override XmlDocument GetDocument(int perpage, int requestpage, 
                                                string sorting, bool asc,
                                                string[] checkedlist)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            StringBuilder sbXmlOutput = new StringBuilder();
            StringBuilder sbTableContent = new StringBuilder();

            // The permission service is asked about a single menu entry, and only a result of
            // exactly 1 selects the restricted query below.
            int CountOfAccessFlag = new CALLEDORUtilities.RestfulServiceUtility.NET.Services.PermissionControlService(conn.ConnectionString).GetMenuPemission(new List<string> { 
                "4050" 
            }, m_User);
            string fakeDelpias = string.Empty;
            if (CountOfAccessFlag == 1)
            {
                // With the restricted query, CanDelete is 1 only when the subscription task's
                // issuer account has the current user's Guid. The left joins keep instances that
                // have no matching task or account, and those rows get 0.
                fakeDelpias = "Select vRI.*, CASE WHEN acc.Guid= @userGuid THEN 1 ELSE 0 END AS CanDelete";
                fakeDelpias += " From v_ReportInstance vRI LEFT JOIN tb_ReportSubscriptionTask RST";
                fakeDelpias += " ON vRI.RPT_ID= RST.RPT_SubscriptionID";
                fakeDelpias += " LEFT JOIN tb_Account acc";
                fakeDelpias += " ON RST.RPT_Issuer = acc.ID";
                fakeDelpias += " where RPT_ID= @m_SubID and RPT_Version =@version ";
            }
            else
            {
                // Otherwise every instance gets CanDelete 1.
                fakeDelpias = "Select *, 1 AS CanDelete from v_ReportInstance where RPT_ID= @m_SubID and RPT_Version =@version ";
            }
            
            conn.Open();
            cmd.CommandText = fakeDelpias;

            // Both query texts use @m_SubID and @version. Only the restricted query references
            // @userGuid, and a null userGuid is sent as an empty string.
            cmd.Parameters.Add("@m_SubID", SqlDbType.Char, 36).Value = m_SubID;
            cmd.Parameters.Add("@version", SqlDbType.Int).Value = m_Version;
            cmd.Parameters.AddWithValue("@userGuid", userGuid ?? string.Empty);
            DataTable tableResult = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                
            adapter.Fill(tableResult);

            // Reshapes the raw rows so that later code can index columns by fixed positions,
            // whatever the view's own layout is.
            tableResult = ReviseResultTable(ref tableResult);
            if (tableResult != null)
            {
                string strSortingCmd = "{0} {1}";
                string strAscDesc = "ASC";
                
                // An empty sort key resets both the column and the direction to the defaults,
                // overriding the asc argument. For example, "" becomes "3" with DESC, giving
                // "[RPT_SubmittedTime] DESC".
                if (sorting == string.Empty)
                {
                    sorting = default_SortingFieldIndex.ToString();
                    asc = default_SortingASC;
                }

                if (!asc)
                {
                    strAscDesc = "DESC";
                }

                try
                {
                    // Each key maps to a column name of the revised table, not of the view.
                    switch (sorting)
                    {
                        case SORT_NAME: strSortingCmd = string.Format(strSortingCmd, "[RPT_Name]", strAscDesc);
                            break;
                        case SORT_PERIOD: strSortingCmd = string.Format(strSortingCmd, "[RPT_Period]", strAscDesc);
                            break;
                        case SORT_SUBMITTED_TIME: strSortingCmd = string.Format(strSortingCmd, "[RPT_SubmittedTime]", strAscDesc);
                            break;
                        case SORT_GENERATED_TIME: strSortingCmd = string.Format(strSortingCmd, "[RPT_CompletedTime]", strAscDesc);
                            break;
                    }

                    if (sorting != string.Empty)
                    {
                        // ToTable copies the rows in sorted order, so the index-based paging below
                        // walks the sorted sequence.
                        DataView dataView = new DataView(tableResult);
                        dataView.Sort = strSortingCmd;
                        tableResult = dataView.ToTable();
                    }

                    int dataCount = tableResult.Rows.Count;
                    // InitPagingInfo sets startrecord and endrecord, which GenerateTableContent
                    // treats as 1-based and inclusive.
                    base.InitPagingInfo(dataCount, perpage, requestpage);

                    if (dataCount != 0)
                    {
                        GenerateTableContent(ref sbTableContent, ref tableResult, this.startrecord, this.endrecord);
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here. Its text is kept in message, and the page
                    // is still built from whatever rows were rendered.
                    message = ex.Message;
                }
                finally
                {
                    conn.Close();
                }

                // Fill Headers
                string[] strHeaders = new string[] { string.Empty,
                                                     TableResource.TableHeader_Name,
                                                     TableResource.TableHeader_Period,
                                                     TableResource.TableHeader_SubmittedTime,
                                                     TableResource.TableHeader_GenTime,
                                                     TableResource.TableHeader_Format,
                                                     TableResource.TableHeader_Size,
                                                     TableResource.TableHeader_View
                                                     ,"CanDelete"
                                                     };
                // The ninth header is hidden so that CanDelete travels with each row without being
                // displayed. It must stay aligned with the hidden Data cell that ends every row.
                string[] strHeaderTypes = new string[] { TableHeaderType.CheckBox,
                                                         TableHeaderType.Data,
                                                         TableHeaderType.Data,
                                                         TableHeaderType.Data,
                                                         TableHeaderType.Data,
                                                         TableHeaderType.Data,
                                                         TableHeaderType.Data, 
                                                         TableHeaderType.Data,
                                                         TableHeaderType.Hidden};                                                     
               
                int[] sortableCol = new int[]{int.Parse(SORT_NAME),
                                              int.Parse(SORT_PERIOD),
                                              int.Parse(SORT_SUBMITTED_TIME),
                                              int.Parse(SORT_GENERATED_TIME)};
                // The ampersand is written as &amp; because the URL is placed into the XML string.
                string url = "History.aspx?rptid=" + ID + "&amp;version=" + Version;

                // The sort key must be numeric at this point, because int.Parse throws otherwise.
                int sortingFieldIndex = int.Parse(sorting);
                sbXmlOutput.Append("<Page>");
                sbXmlOutput.Append(GetPagingControlXml(perpage, requestpage));
                sbXmlOutput.Append("<Table> ");
                sbXmlOutput.Append(GetHeaders(strHeaders, strHeaderTypes, sortableCol, url, sortingFieldIndex, asc, perpage));
                sbXmlOutput.Append(sbTableContent.ToString());
                sbXmlOutput.Append("</Table> </Page>");

                // Only parsed when the revised table exists; otherwise the empty XmlDocument
                // created above is returned.
                xmlDoc.LoadXml(sbXmlOutput.ToString());
            }
            return xmlDoc;
        }

        /// <summary>
        /// Appends one Object element per row from iStart to iEnd, reading the revised table by
        /// position. For each row it probes the exports folder for files. A zip named after the
        /// instance location, or after the instance ID when the location is empty, marks the output
        /// available. Failing that, a log named after the instance ID marks it unsuccessful. These
        /// two flags choose the format label and the size shown, and a Complete status adds a
        /// download link.
        /// </summary>
        private void GenerateTableContent(ref StringBuilder outputBuilder,
                                          ref DataTable tableContent,
                                          int iStart, int iEnd)
        {
            SystemConfigurationXmlWrapper sysConfigWrapper = new SystemConfigurationXmlWrapper();
            // A configuration load failure is recorded in message, and the rows are still rendered
            // with the wrapper as it stands.
            try
            {
                sysConfigWrapper.LoadFromFile();
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            // The 1-based inclusive bounds become 0-based indexes: start 11 and end 20 read rows
            // 10 through 19.
            for (int i = iStart - 1; i < iEnd; i++)
            {
                DataRow dr = tableContent.Rows[i];
                // Get all fields
                string instanceLocation = dr[12].ToString().Trim();
                // In the revised table, column 12 is RPT_InstanceLocation, column 2 is RPT_Name
                // and column 0 is RPT_InstanceID.
                string rptInstanceSaveAs = dr[2].ToString().Trim();
                string rptInstanceID = dr[0].ToString().Trim();

                string instanceName = TableResource.TableHeader_NA;
                // Column 3 holds the period text built by ReviseResultTable.
                instanceName = dr[3].ToString();

                string submittedDateTime = TableResource.TableHeader_NA;
                // DBNull converts to an empty string, so a missing time shows the NA label instead
                // of reaching the cast.
                if (dr[9].ToString() != string.Empty)
                {
                    DateTime subTime = (DateTime)dr[9];
                    submittedDateTime = subTime.ToString(strDateTimeFormat);
                  
                }

                string completedDateTime = TableResource.TableHeader_NA;
                if (dr[10].ToString() != string.Empty)
                {
                    completedDateTime = ((DateTime)dr[10]).ToString(strDateTimeFormat);
                }

                bool IsAvailable = false;
                bool IsUnsuccess = false;

                // Rebuilt for every row from the install path stored in the configuration.
                string outputPath = Path.Combine(sysConfigWrapper.GetValueByParameterName("m_strTMS_InstallPath"),
                                                 "WebUI",
                                                 "exports",
                                                 "OutputReports");

                // First, try with the 2.0 naming system
                string instanceFileName = instanceLocation;
                if (string.IsNullOrEmpty(instanceFileName))
                {
                    // Second, try with the old naming system
                    instanceFileName = rptInstanceID;
                }
                string unsuccessFilePath = Path.Combine(outputPath, rptInstanceID + ".log");
                int i_Index = instanceFileName.LastIndexOf('.');
                // Only the last extension is replaced. Location "report.pdf" probes report.zip,
                // "a.b.pdf" probes a.b.zip, and a name without a dot just gets .zip appended.
                string availableFilePath = Path.Combine(outputPath,
                                                        (i_Index > -1 ? instanceFileName.Remove(i_Index) : instanceFileName)
                                                        + ".zip");
                m_logger.DebugFormat("{0} : Report full path = {1}", GetType().Name, availableFilePath);

                // The zip check comes first, so when both files exist the instance counts as
                // available.
                if (File.Exists(availableFilePath))
                {
                    IsAvailable = true;
                }
                else if (File.Exists(unsuccessFilePath))
                {
                    IsUnsuccess = true;
                    File.ReadAllLines(unsuccessFilePath)[0].Trim();
                }

                // The format code is column 4 and the version is column 5. The label depends on
                // both because the version selects which format enum the code is read with.
                int intOutFormat = int.Parse(dr[4].ToString());
                string outputFormat = ReportTableUtility.GetUIFormatString(int.Parse(dr[5].ToString()), intOutFormat);

                // Codes 31, 14 and 36 are relabelled only when a zip or log file exists; otherwise
                // the version-based label stands.
                if (IsAvailable || IsUnsuccess)
                {
                    switch (intOutFormat)
                    {
                        case 31: outputFormat = TableResource.TableHeader_Format17;
                            break;
                        case 14: outputFormat = TableResource.TableHeader_Format16;
                            break;
                        case 36: outputFormat = TableResource.TableHeader_Format18;
                            break;
                        default:
                            break;
                    }
                }

                string outputFessSize = TableResource.TableHeader_NA;
                // A size is shown only when the stored size is neither null nor 0. In that case an
                // existing zip gives its real length, which must fit in an int for
                // Convert.ToInt32. A log gives 0, and otherwise the stored size is used.
                if (dr[7].ToString() != string.Empty && dr[7].ToString() != "0")
                {
                    ///*******************************************///
                    /// This place can not get the real size always 
                    /// cause the zip may be generating.
                    if (IsAvailable)
                    {
                        FileInfo fileinfo = new FileInfo(availableFilePath);
                        outputFessSize = ReportUtility.GetFileSizeOutput(Convert.ToInt32(fileinfo.Length));
                    }
                    else if (IsUnsuccess)
                    {
                        outputFessSize = ReportUtility.GetFileSizeOutput(0);
                    }
                    else
                    {
                        outputFessSize = ReportUtility.GetFileSizeOutput(int.Parse(dr[7].ToString()));
                    }
                    ///*******************************************///
                }

                string status = TableResource.TableHeader_NA;
                int intStatus = -1;
                // A null status stays -1, which GetUIStatusString maps to the NA label.
                if (dr[8].ToString() != string.Empty)
                {
                    intStatus = int.Parse(dr[8].ToString());
                }
                // CanDelete comes from the query and is carried to the hidden last cell.
                int candelete = int.Parse(dr["CanDelete"].ToString());
                status = ReportTableUtility.GetUIStatusString(intStatus);

                StringBuilder sbRowContent = new StringBuilder();
                sbRowContent.Append("<Object> ");
                // The checkbox ID is the instance ID, so checked rows identify instances.
                sbRowContent.Append("<Data Type=\"checkbox\" Groupname=\"" + m_CheckBoxName + "\"  " + RowAttribute.ID + "=\"" + rptInstanceID + "\" " + RowAttribute.Check + "=\"none\"/>");
                sbRowContent.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + SanitizeXmlAttribute(rptInstanceSaveAs) + "\"/> ");
                sbRowContent.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + instanceName + "\"/> ");
                sbRowContent.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + submittedDateTime + "\" />");
                sbRowContent.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + completedDateTime + "\" />");
                sbRowContent.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + outputFormat + "\" />");
                sbRowContent.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + outputFessSize + "\" />");
                // This element is left open so that the link attributes can be added for complete
                // instances. All other statuses close it with no link.
                sbRowContent.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " + RowAttribute.Value + "=\"" + status + "\" ");
                if (intStatus == (int)InstanceStatus.Complete)
                {
                    string tmpURLTemplate = "Report.aspx?InstID=@id&amp;Format=@format&amp;Location=@location";
                   
                    // Use UrlEncode methods to make sure the names with special characters can be represented correctly.
                    // The instance location is used without its extension.
                    if (!string.IsNullOrEmpty(instanceLocation))
                    {
                        int index = instanceLocation.LastIndexOf('.');
                        // The location loses its extension, is HTML-encoded, and is then
                        // URL-encoded. For example, "Q1 & Q2.pdf" becomes "Q1 & Q2", then "Q1
                        // &amp; Q2", then "Q1+%26amp%3b+Q2".
                        string encodeName = System.Web.HttpUtility.HtmlEncode(index > -1 ? instanceLocation.Remove(index) : instanceLocation);
                        tmpURLTemplate = tmpURLTemplate.Replace("@id", System.Web.HttpUtility.UrlEncode(encodeName));
                    }
                    else
                    {
                        tmpURLTemplate = tmpURLTemplate.Replace("@id", rptInstanceID);
                    }
                   
                    // The Format transform key is a postfix of Output format. 
                    // The output format key depends on the report version, so it should get
                    // the correct format key here.
                    string formatKey = ReportTableUtility.GetOutputFormatKey(int.Parse(dr[5].ToString()), int.Parse(dr[4].ToString()));
                    tmpURLTemplate = tmpURLTemplate.Replace("@format", formatKey);
                    // Location always carries the instance ID, even when @id holds the encoded
                    // location.
                    tmpURLTemplate = tmpURLTemplate.Replace("@location", rptInstanceID);
                    
                    // Rows whose format matches the OldOutputFormat PDF code open in a new window;
                    // every other format targets hiddenFrm. The unboxing cast works because column
                    // 4 is typed int.
                    if ((int)dr[4] == (int)OldOutputFormat.PDF)
                    {
                        sbRowContent.Append("HREF=\"" + tmpURLTemplate + "\" target=\"_blank\" />");
                    }
                    else
                    {
                        sbRowContent.Append("HREF=\"" + tmpURLTemplate + "\" target=\"hiddenFrm\" />");
                    }
                }
                else {
                    sbRowContent.Append(" />");
                }

                // Hidden cell that matches the CanDelete header.
                sbRowContent.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Hidden + "\" " + RowAttribute.Value + "=\"" + candelete + "\" />");
                sbRowContent.Append("</Object> ");
                
                
                outputBuilder.Append(sbRowContent.ToString());
            }
        }

        /// <summary>
        /// Copies each raw row into a new table with fourteen typed columns. Raw columns 0 to 2
        /// copy across unchanged. Raw columns 3 and 4, the period start and end, merge into one
        /// period string in column 3. Raw columns 5 to 14 shift down by one into columns 4 to 13.
        /// The query must therefore return at least fifteen columns in this order.
        /// </summary>
        private DataTable ReviseResultTable(ref DataTable table)
        {
            // A start exactly equal to midnight on 1 January 1900 stands for all dates.
            DateTime minDateTIme = new DateTime(1900, 1, 1);

            DataTable result = new DataTable(table.TableName);

            result.Columns.Add("RPT_InstanceID", typeof(string));
            result.Columns.Add("RPT_ID", typeof(string));
            result.Columns.Add("RPT_Name", typeof(string));
            result.Columns.Add("RPT_Period", typeof(string));
            result.Columns.Add("RPT_OutputFormat", typeof(int));
            result.Columns.Add("RPT_Version", typeof(int));
            result.Columns.Add("ReportType", typeof(string));
            result.Columns.Add("RPT_Size", typeof(int));
            result.Columns.Add("RPT_Status", typeof(int));
            result.Columns.Add("RPT_SubmittedTime", typeof(DateTime));
            result.Columns.Add("RPT_CompletedTime", typeof(DateTime));
            result.Columns.Add("RPT_IsUseCalendarDay", typeof(int));
            result.Columns.Add("RPT_InstanceLocation", typeof(string));
            result.Columns.Add("CanDelete", typeof(int));
            
            foreach (DataRow dr in table.Rows)
            {
                DataRow drResult = result.NewRow();

                drResult[1] = dr[1];
                drResult[0] = dr[0];
                drResult[2] = dr[2];
                // If either bound is null, the NA label is used. A start equal to the 1900 marker
                // gives the all-dates label whatever the end is.
                if (dr[3].ToString() != "" && dr[4].ToString() != "")
                {
                    if ((DateTime)dr[3] == minDateTIme)
                    {
                        drResult[3] = TableResource.TableHeader_AllDates;
                    }
                    else
                    {
                        DateTime tmp_start = (DateTime)dr[3];
                        DateTime tmp_end = (DateTime)dr[4];
                        // CM30 and CM25 periods use the date-only pattern; all other versions use
                        // the configured date-time pattern.
                        if (m_Version == (int)TemplateVersion.CM30 ||
                            m_Version == (int)TemplateVersion.CM25)
                        {
                            drResult[3] = string.Format(TableResource.TableHeader_DatePeriod, tmp_start.ToString(TableResource.TableDatePattern), tmp_end.ToString(TableResource.TableDatePattern));
                        }
                        else
                        {
                            drResult[3] = string.Format(TableResource.TableHeader_DatePeriod, tmp_start.ToString(strDateTimeFormat), tmp_end.ToString(strDateTimeFormat));
                        }

                    }
                }
                else
                {
                    drResult[3] = TableResource.TableHeader_NA;
                }

                drResult[4] = dr[5];
                drResult[5] = dr[6];
                drResult[6] = dr[7];
                drResult[7] = dr[8];
                drResult[8] = dr[9];
                drResult[9] = dr[10];
                drResult[10] = dr[11];
                drResult[11] = dr[12];
                drResult[12] = dr[13];
                drResult[13] = dr[14];

                result.Rows.Add(drResult);
            }
            return result;
        }
    }
}
