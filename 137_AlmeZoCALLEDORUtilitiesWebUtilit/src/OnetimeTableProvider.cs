/*
 * Builds the paged, sortable XML table for OnetimeSubscription.aspx, which lists one-time report
 * subscriptions. GetDocument asks the permission service about menu "4040". The answer picks
 * either a query over all issuers' rows, marked deletable only when the issuer is this user, or a
 * query over this user's rows alone. It then appends an optional version filter and an ORDER BY,
 * fills a DataTable, sets paging, and passes the page range to GenerateTableContent. The
 * constructor needs a non-null user, whose guid becomes the query parameter, and it fixes the
 * date-time pattern used for every row.
 */
using System;
using System.Xml;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.IO;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
	public class OnetimeTableProvider : TableDataProvider
	{
		#region event argument
		/// <summary>
		/// Sort keys are the header positions of the name, created-time and generated-time columns.
		/// Created time in descending order is the default.
		/// </summary>
		private const string SORT_NAME = "1";
		private const string SORT_CREATED_TIME = "4";
		private const string SORT_GENERATED_TIME = "5";

		/// <summary>
		/// Passed to the permission service on every GetDocument call.
		/// </summary>
		private CALLEDOR_MembershipUser m_User;
		private string strDateTimeFormat = "";
		readonly ILog m_logger = LogManager.GetLogger(typeof(OnetimeTableProvider));
		#endregion

		#region constructor
		/// <summary>
		/// user must not be null: its UserGuid is read here, and the object itself is used later
		/// for the permission check.
		/// </summary>
		public OnetimeTableProvider(string connStr, CALLEDOR_MembershipUser user)
		{
			m_User = user;
			conn = new SqlConnection();
			conn.ConnectionString = connStr;
			userGuid = m_User.UserGuid;

			//	Keep consistency with the default sorting setting of template
			default_SortingASC = false;	//	False = in descend order
			default_SortingFieldIndex = int.Parse(SORT_CREATED_TIME);
			SystemConfigurationXmlWrapper sysconfigwrapper = new SystemConfigurationXmlWrapper();
			sysconfigwrapper.LoadFromFile("");
			string strmTableDateTime24H = sysconfigwrapper.GetValueByParameterName("m_iTableDateTimePatternEnable24H");

			if (strmTableDateTime24H == null || strmTableDateTime24H == "")
			{
				this.strDateTimeFormat = TableResource.TableDateTimePattern;
			}

			// "1" converts the resource pattern to 24-hour time by replacing "hh" with "HH" and
			// removing "tt". Any other value keeps the resource pattern.
			if (strmTableDateTime24H == "1")
			{
				this.strDateTimeFormat = TableResource.TableDateTimePattern.Replace("hh", "HH");
				this.strDateTimeFormat = this.strDateTimeFormat.Replace("tt", "");
			}
			else
			{
				this.strDateTimeFormat = TableResource.TableDateTimePattern;
			}
		}
		#endregion

		#region GetDocument
		/// <summary>
		/// Unlike an in-memory sort, ordering is done in SQL here, with an ORDER BY built from the
		/// sort key. A SqlException is stored in message and leaves the table without rows. Other
		/// exceptions propagate to the caller after the finally block closes the connection.
		/// </summary>
		public override XmlDocument GetDocument(int perpage, int requestpage, string sorting, bool asc, string[] checkedlist)
		{
			#region declaration
			StringBuilder sbPageTag = new StringBuilder();
			StringBuilder sbTable = new StringBuilder();
			XmlDocument root = new XmlDocument();

			//Disable XXE
			root.XmlResolver = null;

			this.m_logger.DebugFormat("__{0}__: {1} >> Enter GetDocument", new object[]
			{
				base.GetType().Name,
				MethodBase.GetCurrentMethod().Name
			});
			#endregion

			#region generate Table Document
			try
			{
				#region sorting
				// An empty key means no sort was chosen, so the direction and column come from the
				// constructor defaults.
				if (sorting == string.Empty)
				{
					asc = default_SortingASC;
					sorting = default_SortingFieldIndex.ToString();
				}
				#endregion

				//Get Menu right
				PermissionControlService service = new PermissionControlService(conn.ConnectionString);
				// A result of 1 selects the query over all issuers; any other value limits the
				// rows to the current user.
				int menuPermission = service.GetMenuPemission(new List<string>() { "4040" }, this.m_User);

				string query1 = string.Empty;
				// Both branches combine subscriptions found through the subscription task table
				// and through the report tracking table, joined to accounts of type 1. UNION also
				// drops rows that are identical in both sources. In the all-issuers branch,
				// CanDelete is 1 only when the issuer's guid equals @userGuid; in the other branch
				// it is always 1.
				if (menuPermission == 1)
				{
					//	Query all for super admin
					query1 = @"
                                SELECT *
                                FROM (
                                SELECT vROT.*,
                                       CASE
                                           WHEN acc.Guid = @userGuid
                                           THEN 1
                                           ELSE 0
                                       END AS CanDelete
                                FROM v_ReportOnetime vROT
                                    INNER JOIN tb_ReportSubscriptionTask RST ON vROT.RPT_ID = RST.RPT_SubscriptionID
                                    INNER JOIN tb_Account acc ON RST.RPT_Issuer = acc.ID AND acc.Type = 1

                                UNION

                                SELECT vROT.*,
                                       CASE
                                           WHEN acc.Guid = @userGuid
                                           THEN 1
                                           ELSE 0
                                       END AS CanDelete
                                FROM v_ReportOnetime vROT
                                     INNER JOIN tb_ReportTracking RT ON vROT.RPT_ID = RT.RPT_ID
                                     INNER JOIN tb_Account acc ON RT.RPT_IssueUser = acc.ID AND acc.Type = 1
                                ) vROT

                            ";
				}
				else
				{
					//	just issue user
					query1 = @"
                                SELECT *
                                FROM (
                                    SELECT vROT.*, 1 AS CanDelete
                                    FROM v_ReportOnetime vROT
                                        INNER JOIN tb_ReportSubscriptionTask RST ON vROT.RPT_ID = RST.RPT_SubscriptionID
                                        INNER JOIN tb_Account acc ON RST.RPT_Issuer = acc.ID AND acc.Type = 1
                                    WHERE acc.Guid = @userGuid

                                    UNION

                                    SELECT vROT.*, 1 AS CanDelete
                                    FROM v_ReportOnetime vROT
                                         INNER JOIN tb_ReportTracking RT ON vROT.RPT_ID = RT.RPT_ID
                                         INNER JOIN tb_Account acc ON RT.RPT_IssueUser = acc.ID AND acc.Type = 1
                                    WHERE acc.Guid = @userGuid
                                ) vROT

                            ";
				}

				// The WHERE is appended after the closing of the query. This works because both
				// queries end with a derived-table alias.
				if (ReportVersionAccessControl.IsDisableCM25Report)
				{
					// With the flag set, version 0 rows are excluded, and the query ends with ")
					// vROT Where RPT_Version <> 0 ".
					query1 = query1 + "Where RPT_Version <> 0 ";
				}

				// query2 keeps {0} and {1} placeholders for the column and the direction. The SQL
				// text above must not contain braces, or string.Format would misread them.
				string query2 = query1
								+ "Order by {0} {1} ";
				
				if (sorting != string.Empty)
				{
					string ascDesc = "ASC";
					if (!asc) ascDesc = "DESC";

					// For example, key "4" with asc false yields "Order by [RPT_CreatedDate]
					// DESC". A key not in this switch leaves query1 without an ORDER BY, because
					// query2 is then not used.
					switch (sorting)
					{
						case SORT_NAME:
							query1 = string.Format(query2, "[RPT_Name]", ascDesc);
							break;
						case SORT_CREATED_TIME:
							query1 = string.Format(query2, "[RPT_CreatedDate]", ascDesc);
							break;
						case SORT_GENERATED_TIME:
							query1 = string.Format(query2, "[RPT_LatestUpdateTime]", ascDesc);
							break;
					}
				}

				conn.Open();
				using (SqlDataAdapter adapter = new SqlDataAdapter(query1, conn))
				{
					// A null user guid is sent as an empty string, so the parameter always has a
					// value.
					adapter.SelectCommand.Parameters.AddWithValue("@userGuid", this.userGuid ?? string.Empty);

					#region prepar record data
					DataTable result = new DataTable();
					adapter.Fill(result);

					int recordCount = result.Rows.Count;
					// Sets the inherited startrecord and endrecord, which the next call reads as
					// the 1-based, inclusive page range.
					this.InitPagingInfo(recordCount, perpage, requestpage);
					if (recordCount != 0)
					{
						this.GenerateTableContent(ref sbTable, ref result, startrecord, endrecord);
					}
					#endregion
				}
			}
			catch (SqlException ex)
			{
				message = ex.Message;
			}
			finally
			{
				if (conn != null)
					conn.Close();
			}
			#endregion

			#region generate xml
			// Ten header entries: a checkbox column comes first and a hidden column last. The
			// visible columns therefore start at position 1, which keeps the sort keys 1, 4 and 5
			// aligned with their headers.
			string[] names = {
							   string.Empty,
							   TableResource.TableHeader_Name,				//1 
							   TableResource.TableHeader_Description,		//2 
							   TableResource.TableHeader_Period,			//3 
							   TableResource.TableHeader_CreatedTime,		//4 
							   TableResource.TableHeader_GenTime,			//5 
							   TableResource.TableHeader_Format,			//6 
							   TableResource.TableHeader_Size,				//7 
							   TableResource.TableHeader_View,				//8 
							   "CanDelete"
							 };

			string[] types = { TableHeaderType.CheckBox,
								  TableHeaderType.Data,
								  TableHeaderType.Data,
								  TableHeaderType.Data,
								  TableHeaderType.Data,
								  TableHeaderType.Data ,
								  TableHeaderType.Data,
								  TableHeaderType.Data,
								  TableHeaderType.Data,
								  TableHeaderType.Hidden
							   };
			int[] sortArr = { int.Parse(SORT_NAME), int.Parse(SORT_CREATED_TIME), int.Parse(SORT_GENERATED_TIME) };

			string href = "OnetimeSubscription.aspx";
			// An empty key was replaced by the default inside the try block above, so sorting
			// holds a numeric key here.
			int I_Sotring = int.Parse(sorting);

			//generate document
			sbPageTag.AppendLine("<Page>");
			sbPageTag.AppendLine(this.GetPagingControlXml(perpage, requestpage));
			sbPageTag.AppendLine("<Table> ");
			sbPageTag.Append(GetHeaders(names, types, sortArr, href, I_Sotring, asc, perpage));
			sbPageTag.Append(sbTable.ToString());

			//end of tag
			sbPageTag.AppendLine("</Table>");
			sbPageTag.AppendLine("</Page>");
			root.LoadXml(sbPageTag.ToString());
			#endregion
			return root;
		}
		#endregion

		#region GetFrequency
		/// <summary>
		/// Maps frequency codes 100, 200, 300 and 400 to the daily, weekly, bi-weekly and monthly
		/// captions. Any other code gives the unknown caption.
		/// </summary>
		private string GetFrequency(int input)
		{
			string _result = "";
			switch (input)
			{
				case 100:
					_result = TableResource.TableHeader_Daily;
					break;
				case 200:
					_result = TableResource.TableHeader_Weekly;
					break;
				case 300:
					_result = TableResource.TableHeader_BiWeekly;
					break;
				case 400:
					_result = TableResource.TableHeader_Monthly;
					break;
				default:
					_result = TableResource.TableHeader_Unknown;
					break;
			}

			return _result;
		}
		#endregion

		#region GenerateTableContent
		/// <summary>
		/// Appends one Object element for each row, from 1-based iStart through iEnd, reading the
		/// query's columns by position 0 to 14. For each row it checks the
		/// WebUI/exports/OutputReports folder under the install path for a zip and an error log.
		/// Those file checks then decide the format caption, the size, an override of the status,
		/// and whether a download link is written. Each row starts with a checkbox cell and ends
		/// with a hidden cell, matching the ten headers.
		/// </summary>
		private void GenerateTableContent(ref StringBuilder outputBuilder, ref DataTable tableContent,
												int iStart, int iEnd
		)
		{
			this.m_logger.DebugFormat("__{0}__: {1} >> Enter GenerateTableContent", new object[]
			{
				base.GetType().Name,
				MethodBase.GetCurrentMethod().Name
			});

			DateTime time1900 = new DateTime(1900, 1, 1);

			#region GetReport File Max download size from system configuration
			// maxKBsize stays 0 when the configuration fails to load or the value does not parse.
			// The exception message is kept in message, and the rows are still written.
			int maxKBsize = 0;
			SystemConfigurationXmlWrapper mySysCfg = new SystemConfigurationXmlWrapper();
			try
			{
				mySysCfg.LoadFromFile("");
				maxKBsize = int.Parse(mySysCfg.GetValueByParameterName("m_strMaxDownloadReportKBSize"));
			}
			catch (Exception ex)
			{
				message = ex.Message;
			}
			#endregion

			#region write to xml
			for (int j = iStart - 1; j < iEnd; j++)
			{
				DataRow row = tableContent.Rows[j];
				string rowName = row[1].ToString().Trim();
				string rowFile = row[13].ToString();
				string rowID = row[0].ToString();
				string rowDesc = string.Empty;

				#region Get RPT_Desc
				if (row[2].ToString() != "")
				{
					rowDesc = row[2].ToString().Trim();
				}
				#endregion

				#region Get Generate File path
				// Column 11 is the file key. It names the error log, serves as the fallback zip
				// name, and fills the link's Location.
				string strFile = string.Empty;
				if (row[11].ToString() != string.Empty)
				{
					strFile = row[11].ToString();
				}
				#endregion

				#region get report start and end
				string periodStr = TableResource.TableHeader_NA;
				if (row[3].ToString() != string.Empty && row[4].ToString() != string.Empty)
				{
					// A start of 1 January 1900 shows the all-dates caption. Every other period
					// shows both ends in the configured date-time pattern, whatever the version.
					if ((DateTime)row[3] == time1900)
					{
						periodStr = TableResource.TableHeader_AllDates;
					}
					else
					{
						DateTime dtStart = (DateTime)row[3];
						DateTime dtEnd = (DateTime)row[4];
						periodStr = string.Format(TableResource.TableHeader_DatePeriod,
											dtStart.ToString(strDateTimeFormat),
											dtEnd.ToString(strDateTimeFormat));
					}
				}
				#endregion

				// RPT_Version
				int rptVersion = int.Parse(row[7].ToString());

				string generatedTime = TableResource.TableHeader_NA;
				if (row[12].ToString() != string.Empty)
				{
					DateTime showTime = ((DateTime)row[12]);
					generatedTime = showTime.ToString(strDateTimeFormat);					
				}

				string createdTime = TableResource.TableHeader_NA;
				if (row[6].ToString() != string.Empty)
				{
					createdTime = ((DateTime)row[6]).ToString(strDateTimeFormat);
				}

				bool isReportFileExists = false;

				// bTransferFileError
				bool bError = false;
				string strErrCode = "0";

				string szerrorLog = Path.Combine(mySysCfg.GetValueByParameterName("m_strTMS_InstallPath"), "WebUI", "exports", "OutputReports");
				// The error log is named after the file key; for example, key r42 uses r42.log. An
				// empty key gives just ".log".
				string strErrLogPath = Path.Combine(szerrorLog, strFile + ".log");

				//	Output.pdf
				string strOutputName = (null == rowFile) ? string.Empty : rowFile;
				// The zip name is the output name from column 13 with its last extension replaced
				// by .zip. When the output name is empty, the file key is used instead.
				if (string.IsNullOrEmpty(strOutputName))
				{
					strOutputName = strFile;
				}

				int idxDot = strOutputName.LastIndexOf('.');
				string outputFileName = (idxDot > -1) ? strOutputName.Remove(idxDot) : strOutputName;
				outputFileName += ".zip";

				string strZipPath = Path.Combine(szerrorLog, outputFileName);
				this.m_logger.DebugFormat("{0} : Report full path = {1}", new object[] { base.GetType().Name, strZipPath });

				if (File.Exists(strZipPath))
				{
					isReportFileExists = true;
				}
				else
				{
					// When no zip exists but an error log does, the log's first line, trimmed,
					// becomes the error code. An empty log file gives no lines, so indexing [0]
					// throws.
					if (File.Exists(strErrLogPath))
					{
						bError = true;
						string errStr = File.ReadAllLines(strErrLogPath)[0].Trim();
						strErrCode = errStr;
					}
				}

				// column 5 format
				int outputFormat = int.Parse(row[8].ToString());
				// The caption comes from the version and the output format in column 8. When a zip
				// or an error log exists, output formats 31, 14 and 36 get their own captions
				// instead.
				string format = ReportTableUtility.GetUIFormatString(rptVersion, outputFormat);

				if (isReportFileExists || bError)
				{
					switch (outputFormat)
					{
						case 31:
							format = TableResource.TableHeader_Format17;
							break;
						case 14:
							format = TableResource.TableHeader_Format16;
							break;
						case 36:
							format = TableResource.TableHeader_Format18;
							break;
						default:
							break;
					}
				}

				// column 6 size
				string fileSize = TableResource.TableHeader_NA;
				// Size shows N/A when column 9 is empty or "0". Otherwise an existing zip reports
				// its length on disk, an error log reports zero, and the stored size is used only
				// when neither file exists.
				if ((row[9].ToString() != string.Empty) && (row[9].ToString() != "0"))
				{
					// Get file size and Byte unit
					if (isReportFileExists)
					{
						FileInfo _fileInfo = new FileInfo(strZipPath);
						fileSize = ReportUtility.GetFileSizeOutput(Convert.ToInt32(_fileInfo.Length));
					}
					else if (bError)
					{
						fileSize = ReportUtility.GetFileSizeOutput(0);
					}
					else
					{
						// it has really file size value
						fileSize = ReportUtility.GetFileSizeOutput(int.Parse(row[9].ToString()));
					}

				}

				// column 7 Status
				string statusStr = TableResource.TableHeader_NA;
				int iStatus = -1;
				if (row[10].ToString() != "")
				{
					iStatus = int.Parse(row[10].ToString());
				}

				// A row with status 110 whose error log holds code "0" is shown as status 430
				// instead, so it gets no download link below. Any other error code keeps status
				// 110 and the link.
				if (bError && iStatus == 110 && strErrCode == "0")
				{
					iStatus = 430;
				}

				statusStr = ReportTableUtility.GetUIStatusString(iStatus);

				// column 8 rptType
				int rptType = int.Parse(row[14].ToString());

				// column header
				StringBuilder tmp = new StringBuilder();
				tmp.Append("<Object>");
				// The checkbox ID joins the subscription ID and the version as "id;version"; for
				// example, ID 57 with version 2 gives "57;2".
				tmp.Append("<Data " + RowAttribute.Type + "=\"checkbox\" " +
				   RowAttribute.GroupName + "=\"" + this.m_CheckBoxName + "\"  " +
				   RowAttribute.ID + "=\"" + rowID + ";" + rptVersion + "\" " +
				   RowAttribute.Check + "=\"none\"/>"
				   );

				// column: name
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + SanitizeXmlAttribute(rowName));

				// Version and subscription ID are written unescaped into the link; the separating
				// ampersands are pre-escaped as &amp;.
				tmp.Append("\" " + RowAttribute.HREF + "=\"SubscriptionTemplate.aspx?type=O&amp;version=" + rptVersion + "&amp;subid=" + rowID + "\" />");

				// column: description	
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + SanitizeXmlAttribute(rowDesc) + "\"/> ");

				// column: period
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + periodStr + "\"/> ");

				// The created time is written before the generated time, matching the header order.
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
				   RowAttribute.Value + "=\"" + createdTime + "\"/> ");

				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
				   RowAttribute.Value + "=\"" + generatedTime + "\"/> ");

				// column: format
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + format +
					"\" />");

				// column: size
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + fileSize +
					"\" />");

				// column: status
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + statusStr + "\" ");

				// Stays false, so every link that does not open a new window carries
				// wordsizealert="False".
				bool wordsizealert = false;

				// Only rows still at status 110 after the override above get a download link.
				if (iStatus == 110)
				{
					#region	column: HREF
					string strJumpURL = "Report.aspx?InstID=@id&amp;Format=@format&amp;Location=@location";

					// With an output name, the link ID is that name without its last extension,
					// HTML-encoded and then URL-encoded. Without one, the file key is used as it
					// is. Location always carries the file key.
					if (!string.IsNullOrEmpty(rowFile))
					{
						//	Remove .ext if exists
						int idxLastDot = rowFile.LastIndexOf('.');
						// Reached only for a non-empty name. A name without a dot is used whole.
						string rawFilename = System.Web.HttpUtility.HtmlEncode((idxLastDot > -1) ? rowFile.Remove(idxLastDot) : rowFile);
						strJumpURL = strJumpURL.Replace("@id", HttpUtility.UrlEncode(rawFilename));
					}
					else
					{
						strJumpURL = strJumpURL.Replace("@id", strFile);
					}

					// The format key is built from the same version and output-format pair that
					// produced the caption.
					string anchorFormat = ReportTableUtility.GetOutputFormatKey(int.Parse(row[7].ToString()), int.Parse(row[8].ToString()));
					strJumpURL = strJumpURL.Replace("@format", anchorFormat);
					strJumpURL = strJumpURL.Replace("@location", strFile);

					// Output format 1 opens in a new window; every other format targets the
					// hiddenFrm frame and also carries the wordsizealert attribute.
					if ((int)row[8] == 1)
					{
						tmp.Append("HREF=\"" + strJumpURL + "\"" +
							" target=\"_blank\" />");
					}
					else
					{
						tmp.Append("HREF=\"" + strJumpURL + "\""
							+ " target=\"hiddenFrm\""
							+ " wordsizealert=\"" + wordsizealert.ToString() + "\" />");
					}
					#endregion
				}
				else
				{
					tmp.Append(" />");
				}

				// The final hidden cell carries the report type from column 14 and fills the last
				// header position.
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Hidden + "\" " +
						RowAttribute.Value + "=\"" + rptType +
						"\" />");

				tmp.Append("</Object> ");
				
				// Logs the finished markup of each row at debug level before it is appended.
				this.m_logger.DebugFormat("__{0}__: {1} >> tmp = {2}", new object[]
				{
					base.GetType().Name,
					MethodBase.GetCurrentMethod().Name,
					tmp.ToString()
				});
				outputBuilder.Append(tmp.ToString());
			}
			#endregion
		}
		#endregion
	}
}
