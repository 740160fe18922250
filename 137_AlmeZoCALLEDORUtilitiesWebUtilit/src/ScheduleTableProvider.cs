/*
 * Builds the XML page for the report schedule table from SQL Server rows. GetDocument queries
 * v_ReportSchedule, with a per-row CanDelete flag that depends on the user's 4050 menu permission.
 * ReviseResultTable reshapes the rows into ten fixed display columns, and GetFrequency turns the
 * schedule fields into readable text. The rows are then sorted through a DataView, paged with the
 * base class's startrecord and endrecord, and written by GenerateTableContent as one Object
 * element per row under the paging control and headers. The constructor picks the date formats and
 * wires conn and cmd, so it must run before GetDocument, which opens and closes conn itself.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{

    /// <summary>
    /// Schedule Report Table Data Provider
    /// </summary>
	public class ScheduleTableProvider : TableDataProvider
	{
        /// <summary>
        /// request current page number
        /// </summary>
		private int currentpage = 0;
		/// <summary>
		/// Sort keys are column positions as strings; they must match the cases in GetDocument's
		/// switch and the sortable header list built there.
		/// </summary>
		private const string SORT_NAME = "1";
		private const string SORT_FREQUENCY = "3";
		private const string SORT_CREATED_TIME = "4";
        private const string SORT_GENERATED_TIME = "5";
		private const string SORT_NEXT_SCHEDULE = "6";
        private CALLEDOR_MembershipUser m_User = null;
        /// <summary>
        /// Pattern for the created, last generated and next schedule cells; set once by the
        /// constructor.
        /// </summary>
        private string strDateTimeFormat = "";
        /// <summary>
        /// Time-of-day pattern used only inside the frequency text built by GetFrequency.
        /// </summary>
        private string strDateTimeFormatForFreq = "";


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connStr">connection string to database.</param>
        /// <param name="user">session user</param>
        public ScheduleTableProvider(string connStr, CALLEDOR_MembershipUser user)
		{
            this.m_User = user;

			this.conn = new SqlConnection();
			this.conn.ConnectionString = connStr;

			this.cmd = new SqlCommand();
			this.cmd.Connection = conn;
			this.userGuid = this.m_User.UserGuid;
            this.default_SortingASC = false;
            // The default sort is created time, newest first, because default_SortingASC is false.
            this.default_SortingFieldIndex = Int32.Parse(ScheduleTableProvider.SORT_CREATED_TIME);

            SystemConfigurationXmlWrapper cfgXml = new SystemConfigurationXmlWrapper();
            cfgXml.LoadFromFile("");
            string EnableDateTimeFormat24h = cfgXml.GetValueByParameterName("m_iTableDateTimePatternEnable24H");
            if (EnableDateTimeFormat24h == null || EnableDateTimeFormat24h == "")
            {
                strDateTimeFormat = TableResource.TableDateTimePattern;
                this.strDateTimeFormatForFreq = TableResource.TableHeader_TimeFormat;
            }
            // Only the exact value "1" switches to 24-hour output; any other value, including null
            // or empty, leaves the resource patterns unchanged. For example, a pattern "yyyy/MM/dd
            // hh:mm tt" would become "yyyy/MM/dd HH:mm " with the AM/PM marker removed.
            if (EnableDateTimeFormat24h == "1")
            {
            	strDateTimeFormat = TableResource.TableDateTimePattern.Replace("hh", "HH");
				strDateTimeFormat = strDateTimeFormat.Replace("tt", "");
				this.strDateTimeFormatForFreq = TableResource.TableHeader_TimeFormat.Replace("hh","HH");
            	this.strDateTimeFormatForFreq = this.strDateTimeFormatForFreq.Replace("tt","");
            }
            else
            {
            	strDateTimeFormat = TableResource.TableDateTimePattern ;
           		this.strDateTimeFormatForFreq = TableResource.TableHeader_TimeFormat;
            }
		}

        /// <summary>
        /// Specify currentpage.
        /// </summary>
		public int RequestPage
		{
			set { currentpage = value; }
		}

        /// <summary>
        /// Get current page document.
        /// </summary>
        /// <param name="perpage">perpage item num</param>
        /// <param name="requestpage">current request page</param>
        /// <param name="sorting">sorting field index</param>
        /// <param name="asc">sorting ascend</param>
		public override XmlDocument GetDocument(int perpage , int requestpage, string sorting, bool asc, string[] checkedlist)
		{

			StringBuilder builder = new StringBuilder();
            StringBuilder bodyTableBuilder = new StringBuilder();
			XmlDocument doc = new XmlDocument() ;
			doc.XmlResolver = null;
            // An empty sort index replaces both the column and the caller's asc flag with the
            // defaults, so asc is ignored in that case.
            if (sorting == string.Empty)
            {
                asc = default_SortingASC;
                sorting = default_SortingFieldIndex.ToString();
            }
            try
            {
                // with menu permission 4050, only the creator may delete or change a subscription
                PermissionControlService _permissionSrv = new PermissionControlService(this.conn.ConnectionString);
                int menuPermission = -1;
                menuPermission = _permissionSrv.GetMenuPemission(new System.Collections.Generic.List<string>() { "4050" }, m_User);

                string sqlCmd = string.Empty;
                // With the permission, rows reached through either the subscription task table or
                // the tracking table are unioned. CanDelete is 1 only where the issuing account's
                // Guid equals the current user. Without the permission, every row gets CanDelete =
                // 1.
                if (1 == menuPermission)
                {
                    sqlCmd = @"
                                SELECT vRS.*,
                                       CASE
                                           WHEN acc.Guid = @UserGuid
                                           THEN 1
                                           ELSE 0
                                       END AS CanDelete
                                FROM v_ReportSchedule vRS
                                     INNER JOIN tb_ReportSubscriptionTask RST  ON vRS.ReportID = RST.RPT_SubscriptionID
                                     INNER JOIN tb_Account acc ON RST.RPT_Issuer = acc.ID AND acc.Type = 1

                                UNION

                                SELECT vRS.*,
                                       CASE
                                           WHEN acc.Guid = @UserGuid
                                           THEN 1
                                           ELSE 0
                                       END AS CanDelete
                                FROM v_ReportSchedule vRS
                                     INNER JOIN tb_ReportTracking RT ON vRS.ReportID = RT.RPT_ID
                                     INNER JOIN tb_Account acc ON RT.RPT_IssueUser = acc.ID AND acc.Type = 1          
                           ";
                }
                else
                {
                    sqlCmd = "Select *, 1 AS CanDelete  From v_ReportSchedule vRS ";
                }

                // The trailing spaces on the earlier strings matter here, because the WHERE clause
                // is appended by plain concatenation.
                if (ReportVersionAccessControl.IsDisableCM25Report)
                {
                    if (1 == menuPermission)
                    {
                        // Wrapping the union in a derived table aliased vRS makes the WHERE filter
                        // apply to the whole union, not only to its second SELECT.
                        sqlCmd = "SELECT * FROM (" + sqlCmd + ") vRS ";
                    }
                    sqlCmd += "Where RPT_Version <> " + 0 + " ";
                }

                this.conn.Open();
                using (SqlDataAdapter adapter = new SqlDataAdapter(sqlCmd, conn))
                {
                    // A null userGuid is sent as DBNull, so the CASE comparison yields 0 rather
                    // than failing parameter creation.
                    adapter.SelectCommand.Parameters.AddWithValue("@UserGuid", (object)userGuid ?? DBNull.Value);
                    DataTable result = new DataTable();
                    adapter.Fill(result);

                    // revise result table into the display columns
                    result = ReviseResultTable(ref result);

                    // Despite its name, this holds a DataView sort expression. For example,
                    // sorting "4" with asc false gives "[RPT_CreatedDate] DESC ". The bracketed
                    // names are the revised table's columns, which is why ReviseResultTable runs
                    // first.
                    string filterString = "{0} {1} ";
                    string sortdir = "ASC";
                    if (!asc)
                    {
                        sortdir = "DESC";
                    }

                    switch (sorting)
                    {
                        case ScheduleTableProvider.SORT_NAME:
                            filterString = String.Format(filterString, "[ReportName]", sortdir);
                            break;
                        case ScheduleTableProvider.SORT_FREQUENCY:
                            filterString = String.Format(filterString, "[Frequency]", sortdir);
                            break;
                        case ScheduleTableProvider.SORT_CREATED_TIME:
                            filterString = String.Format(filterString, "[RPT_CreatedDate]", sortdir);
                            break;
                        case ScheduleTableProvider.SORT_GENERATED_TIME:
                            filterString = String.Format(filterString, "[LastGeneratedDate]", sortdir);
                            break;
                        case ScheduleTableProvider.SORT_NEXT_SCHEDULE:
                            filterString = String.Format(filterString, "[NextSubmitTime]", sortdir);
                            break;
                        // Any other index, such as "2", leaves the sort empty, so the view keeps
                        // the order in which the query returned the rows.
                        default:
                            filterString = string.Empty;
                            break;
                    }

                    using (DataView dataView = new DataView(result))
                    {
                        dataView.Sort = filterString;
                        result = dataView.ToTable();
                        int iCount = result.Rows.Count;
                        // Query-string tail with XML-escaped ampersands. It carries the page, page
                        // size, sort and direction into each row's status-change link.
                        string strStatus = @"&amp;current=" + requestpage + "&amp;paging=" + perpage.ToString() + "&amp;sort=" + sorting + "&amp;asc=";
                        strStatus += asc.ToString().ToLower();

                        // GenerateTableContent reads the startrecord and endrecord fields after
                        // this call; with zero rows, no body is generated.
                        this.InitPagingInfo(iCount, perpage, requestpage);
                        if (iCount != 0)
                        {
                            this.GenerateTableContent(ref bodyTableBuilder, ref result, startrecord, endrecord, strStatus);
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                this.message = e.Message;
            }
            finally
            {
                this.conn.Close();
            }
            // Ten headers, kept parallel to tableheadertype and to the ten Data elements each row
            // writes: a checkbox column first, then eight visible columns, then the hidden
            // CanDelete value.
            String[] tableheaders = { string.Empty,
                                        TableResource.TableHeader_Name, 
                                        TableResource.TableHeader_Description,
                                        TableResource.TableHeader_Frequency, 
                                        TableResource.TableHeader_CreatedTime,
                                        TableResource.TableHeader_LastGenTime, 
                                        TableResource.TableHeader_NextSchedule, 
                                        TableResource.TableHeader_History,
                                        TableResource.TableHeader_EnableStatus,
                                        "CanDelete" 
                                    };
            String[] tableheadertype = { TableHeaderType.CheckBox,
                                            TableHeaderType.Data, 
                                            TableHeaderType.Data, 
                                            TableHeaderType.Data, 
                                            TableHeaderType.Data,
                                            TableHeaderType.Data, 
                                            TableHeaderType.Data, 
                                            TableHeaderType.Data,
                                            TableHeaderType.Enabled,
                                            TableHeaderType.Hidden
                                        };
            // Only these columns get sort links; description, history and enable status are not
            // sortable.
            int[] sortheader = {Int32.Parse(SORT_NAME),
                                   Int32.Parse(SORT_FREQUENCY),
                                   Int32.Parse(SORT_CREATED_TIME),
                                   Int32.Parse(SORT_GENERATED_TIME),
                                   Int32.Parse(SORT_NEXT_SCHEDULE)                                 
                                };
            string filename = "ScheduleSubscription.aspx";
            // A non-numeric sorting value throws a FormatException here, after the query has
            // already run.
            int sortidx = Int32.Parse(sorting);

            builder.AppendLine("<Page>");
			builder.AppendLine(this.GetPagingControlXml(perpage, requestpage));
			builder.AppendLine("<Table> ");
			builder.AppendLine(this.GetHeaders(tableheaders, tableheadertype, sortheader, filename, sortidx, asc, perpage));
            builder.Append(bodyTableBuilder.ToString());
			builder.AppendLine("</Table>");
			builder.AppendLine("</Page>");
			// The whole page is parsed from concatenated text, so every fragment appended above
			// must be well-formed XML.
			doc.LoadXml(builder.ToString());
			return doc;
		}

        /// <summary>
        /// Writes rows iStart through iEnd, both inclusive and 1-based, from the already sorted
        /// table. The column indexes used are those laid out by ReviseResultTable: 0 ID, 1 name, 2
        /// description, 3 frequency, 4 last generated, 5 next submit, 6 version, 7 status, 8
        /// created, 9 CanDelete.
        /// </summary>
        private void GenerateTableContent(ref StringBuilder outputBuilder, ref DataTable tableContent, int iStart, int iEnd, string param_status)
        {
			// Converts to 0-based positions; for example, start 11 and end 20 reads Rows[10]
			// through Rows[19].
			for(int i = iStart -1 ; i < iEnd ; i ++ )
			{
				DataRow row = tableContent.Rows[i];
				string name = row[1].ToString();
                string id = row[0].ToString();
                string description = row[2].ToString();
				DateTime time = new DateTime();
                string nextschedule = TableResource.TableHeader_NA;
				// An empty ToString means a DBNull date, so the cell shows the N/A text instead of
				// casting.
				if(row[5].ToString() != "")
                {
                    time = (DateTime)row[5];
                    nextschedule = time.ToString(strDateTimeFormat );
                }
                string frequence = row[3].ToString();
                int version = (int)row[6];
				string createdtime = TableResource.TableHeader_NA;
				if(row[8].ToString() != "")
                {
                    DateTime created = ((DateTime)row[8]);
                    createdtime = created.ToString(strDateTimeFormat);
                }

                string lastgenerated = TableResource.TableHeader_NA;
				if (row[4].ToString() != ""){
             	lastgenerated =((DateTime)row[4]).ToString(strDateTimeFormat);
                }
                
				String switchstatus = string.Empty;
				String statusValue = string.Empty;
				String statusAlt = string.Empty;
				// Status 0 shows as enabled and its link asks to switch to disable; any other
				// value shows as disabled with a switch to enable.
				if ((int)row[7] == 0)
				{
					statusValue = "enable";
					switchstatus = "disable";
					statusAlt = TableResource.TableAlt_Enable;
				}
				else
				{
					statusValue = "disable";
					switchstatus = "enable";
					statusAlt = TableResource.TableAlt_Disable;
				}
                int canDelte = (int)row[9];

                StringBuilder builder = new StringBuilder();

				builder.AppendLine("<Object>");
                // The checkbox ID packs the report ID and version as "id;version".
                builder.Append(@"<Data " + RowAttribute.Type + @"=""checkbox"" "  + RowAttribute.GroupName + @"=""" + this.m_CheckBoxName + @"""  " +
				             RowAttribute.ID + @"=""" + id + ";" + version + 
				             @""" " + RowAttribute.Check + @"=""none""/>");
				// The value attribute is left open so that either an edit link or just the closing
				// quote can be appended next.
				builder.Append(@"<Data "+ RowAttribute.Type +@"="""+TypeFieldValue.Data+ @""" "+ RowAttribute.Value +@"="""+
					             this.SanitizeXmlAttribute(name));
				// Only rows the user may delete link the name to the subscription editor.
				if (canDelte == 1)
				{
				    builder.Append(@""" "+ RowAttribute.HREF +@"=""SubscriptionTemplate.aspx?type=S&amp;version="+version+
				        @"&amp;subid=" + id + @""" />");
				}
				else
				{
				    builder.Append(@""" />");
				}
				builder.AppendLine("<Data "+ RowAttribute.Type +@"="""+TypeFieldValue.Data+ @""" "+ RowAttribute.Value +@"="""
					+ this.SanitizeXmlAttribute(description) + @"""/> ");
				builder.AppendLine("<Data "+ RowAttribute.Type +@"="""+TypeFieldValue.Data+ @""" "+ RowAttribute.Value +@"="""
					+ frequence + @"""/> ");             
				builder.AppendLine("<Data "+ RowAttribute.Type +@"="""+TypeFieldValue.Data+ @""" "+ RowAttribute.Value +@"="""
					+ createdtime + @""" />");
				builder.AppendLine("<Data "+ RowAttribute.Type +@"="""+TypeFieldValue.Data+ @""" "+ RowAttribute.Value +@"="""
					+ lastgenerated + @""" />");
				builder.AppendLine("<Data "+ RowAttribute.Type +@"="""+TypeFieldValue.Data+ @""" "+ RowAttribute.Value +@"="""
					+ nextschedule + @""" />");


				// The history link is written for every row, whatever CanDelete is.
				builder.Append("<Data "+ RowAttribute.Type +@"="""+TypeFieldValue.Data+ @""" "+ RowAttribute.Value +@"="""
					+ TableResource.TableHeader_View +@""" "+ RowAttribute.HREF +@"=""History.aspx?");
				builder.AppendLine("version=" + ReportTableUtility.GetUIVersionString(version) + "&amp;rptid=" + id + @""" />");
				
                // Rows the user may change get a clickable status toggle; the others get a
                // read-only enable_ro cell with no link.
                if (canDelte == 1)
                {
                    builder.Append("<Data " + RowAttribute.Type + @"=""enable"" " + RowAttribute.Value + @"=""" + statusValue + @""" " + RowAttribute.Alt + @"=""" + statusAlt + @""" ");
                    builder.AppendLine(RowAttribute.HREF + @"=""RPTProcessor.aspx?Action=ChangeStatus&amp;switch=" +
                        switchstatus + @"&amp;rptid=" + id + @"&amp;version=" + ReportTableUtility.GetUIVersionString(version) + param_status + @""" />");
                }
                else
                {
                    builder.Append("<Data " + RowAttribute.Type + @"=""enable_ro"" " + RowAttribute.Value + @"=""" + statusValue + @""" ");

                    builder.Append(" />");
                }

                builder.AppendLine("<Data " + RowAttribute.Type + @"=""" + TypeFieldValue.Hidden + @""" " + RowAttribute.Value + @"=""" + canDelte + @""" />");
			
				builder.AppendLine("</Object> ");
                outputBuilder.Append(builder.ToString());
			}
		}

        /// <summary>
        /// Copies each query row by position into a new table with fixed names and types. Source
        /// columns are taken as 0 ID, 1 name, 2 description, 3 frequency type, 4 and 5 frequency
        /// parameters, 6 last generated, 7 next submit, 8 version, 9 status, 10 created, and 11
        /// CanDelete, which both queries append after the view's columns.
        /// </summary>
        private DataTable ReviseResultTable(ref DataTable table){
            DataTable retTable = new DataTable(table.TableName);

            retTable.Columns.Add("ReportID", typeof(string));
            retTable.Columns.Add("ReportName", typeof(string));
            retTable.Columns.Add("Description", typeof(string));
            retTable.Columns.Add("Frequency", typeof(string));
            retTable.Columns.Add("LastGeneratedDate",typeof(DateTime));
            retTable.Columns.Add("NextSubmitTime", typeof(DateTime));
            retTable.Columns.Add("RPT_Version", typeof(int));
            retTable.Columns.Add("RPT_Status", typeof(int));
            retTable.Columns.Add("RPT_CreatedDate", typeof(DateTime));
            retTable.Columns.Add("CanDelete", typeof(int));

            foreach(DataRow row in table.Rows){
                DataRow retrow = retTable.NewRow();
                //[1] for report name, [0] for ID
                retrow[1] = row[1];
                retrow[0] = row[0];

                retrow[2] = row[2];

                // The frequency text is built only when a next submit time exists, because
                // GetFrequency needs that time; otherwise the cell is empty.
                if (!row[7].ToString().Equals(String.Empty))
                {
                    retrow[3] = this.GetFrequency((DateTime)row[7], (int)row[3], (int)row[4], (int)row[5]);
                }
                else
                {
                    retrow[3] = String.Empty;
                }
                retrow[4] = row[6];
                retrow[5] = row[7];
                // Status and version swap places here, so the target table has version at 6 and
                // status at 7.
                retrow[7] = row[9];
                retrow[6] = row[8];
                retrow[8] = row[10];
                retrow[9] = row[11];
                retTable.Rows.Add(retrow);
            }
            return retTable;
        }

		/// <summary>
		/// dayValue is a 0-based index into the seven weekday labels; a value outside 0 through 6
		/// throws IndexOutOfRangeException.
		/// </summary>
		private string GetDay(int dayValue)
		{
            string[] dayString = { TableResource.TableHeader_Week1, TableResource.TableHeader_Week2, TableResource.TableHeader_Week3, TableResource.TableHeader_Week4, TableResource.TableHeader_Week5, TableResource.TableHeader_Week6, TableResource.TableHeader_Week7 };
            return dayString[dayValue];
		}

        /// <summary>
        /// Maps only the listed day values to monthly labels; any other value gives an empty string
        /// inside the frequency text.
        /// </summary>
        private string GetMonthlyDate(int value)
        {
            switch (value)
            {
                case 1:
                    return TableResource.TableHeader_Month1;
                case 15:
                    return TableResource.TableHeader_Month2;
                case 32:
                    return TableResource.TableHeader_Month3;
                case 5:
                    return TableResource.TableHeader_Month4;
                case 10:
                    return TableResource.TableHeader_Month5;
                case 20:
                    return TableResource.TableHeader_Month6;
                case 25:
                    return TableResource.TableHeader_Month7;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Combines the time of day from schedule with a frequency description. For daily
        /// schedules, freqX is the interval written between the two day labels. For weekly ones,
        /// freqX 1 means weekly and any other value means bi-weekly, with freqOpt as the weekday.
        /// For monthly ones, freqOpt picks the day label.
        /// </summary>
        private string GetFrequency(DateTime schedule, int freq, int freqX, int freqOpt)
        {
            String date = schedule.ToString(strDateTimeFormatForFreq);

            String result = String.Empty;
            switch (freq)
            {
                case (int)(ScheduleType.Daily):
                    result = String.Format(TableResource.TableHeader_FrequencyStringFormat, String.Format("{0} {1} {2}", TableResource.TableHeader_OnceDays1, freqX, TableResource.TableHeader_OnceDays2), date);
                    break;
                case (int)(ScheduleType.Weekly):
                    if (freqX == 1)
                    {
                        result = String.Format(TableResource.TableHeader_FrequencyStringFormat, TableResource.TableHeader_Weekly, String.Format(TableResource.TableHeader_FrequencyTime, GetDay(freqOpt), date));
                    }
                    else
                    {
                        result = String.Format(TableResource.TableHeader_FrequencyStringFormat, TableResource.TableHeader_BiWeekly, String.Format(TableResource.TableHeader_FrequencyTime, GetDay(freqOpt), date));
                    }
                    break;
                case (int)(ScheduleType.Monthly):
                    result = String.Format(TableResource.TableHeader_FrequencyStringFormat, TableResource.TableHeader_Monthly, String.Format(TableResource.TableHeader_FrequencyTime, GetMonthlyDate(freqOpt), date));
                    break;
                // An unrecognized frequency type yields the Unknown label instead of throwing.
                default:
                    result = TableResource.TableHeader_Unknown;
                    break;
            }
            return result;
        }
	}
}
