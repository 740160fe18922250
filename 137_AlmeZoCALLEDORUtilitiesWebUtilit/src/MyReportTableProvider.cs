/*
 * Builds the paged, sortable XML table for MyReports.aspx, which lists the current user's report
 * instances. The constructor stores the connection and user, and picks one date-time pattern from
 * system configuration. GetDocument calls a stored procedure and passes the raw rows through
 * ReviseResultTable, which reshapes them and formats each period. It then sorts the rows in
 * memory, sets paging through the inherited InitPagingInfo, and lets GenerateTableContent write
 * one Object element for each row on the page. The inherited conn, userGuid, startrecord,
 * endrecord and message fields carry state between these steps, so InitPagingInfo has to run
 * before GenerateTableContent.
 */
using System;
using System.Xml;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.IO;
using System.Web;
using System.Collections.Generic;
using log4net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
	public class MyReportTableProvider : TableDataProvider
	{
		#region event argument
		/// <summary>
		/// Sort keys arrive as strings that hold column positions. GetDocument maps each key to a
		/// column name for DataView.Sort, and the keys are also parsed to ints to build the list of
		/// sortable headers.
		/// </summary>
		private const string SORT_NAME = "0";
		private const string SORT_PERIOD = "1";
		private const string SORT_SUBMITTED_TIME = "2";
		private const string SORT_GENERATED_TIME = "3";
		/// <summary>
		/// Pattern used for every date-time cell. It is set once in the constructor and read by
		/// both ReviseResultTable and GenerateTableContent.
		/// </summary>
		private string strDateTimeFormat = "";
		readonly ILog m_logger = LogManager.GetLogger(typeof(MyReportTableProvider));
		#endregion

		#region constructor
		/// <summary>
		/// Only stores the connection string and user guid. The connection is opened and closed
		/// inside each GetDocument call.
		/// </summary>
		public MyReportTableProvider(string connStr, string userGuid)
		{
			conn = new SqlConnection();
			conn.ConnectionString = connStr;
			this.userGuid = userGuid;  

			//	Keep consistency with the default sorting setting of template
			default_SortingASC = false;	//	False = in descend order
			// GetDocument uses these defaults, submitted time in descending order, whenever it
			// receives an empty sort key.
			default_SortingFieldIndex = int.Parse(SORT_SUBMITTED_TIME);
			SystemConfigurationXmlWrapper sysconfigwrapper = new SystemConfigurationXmlWrapper();

			sysconfigwrapper.LoadFromFile("");
			string strmTableDateTime24H = sysconfigwrapper.GetValueByParameterName("m_iTableDateTimePatternEnable24H");

			if (strmTableDateTime24H == null || strmTableDateTime24H == "")
			{
				this.strDateTimeFormat = TableResource.TableDateTimePattern;
			}

			// A value of "1" turns the resource pattern into a 24-hour one: "hh" becomes "HH" and
			// the AM/PM "tt" is removed. For example, "yyyy/MM/dd hh:mm tt" becomes "yyyy/MM/dd
			// HH:mm " with its trailing space kept. Any other value, including a missing or empty
			// one, keeps the resource pattern unchanged.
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
		/// Returns a Page document that holds the paging controls, the header row and the rows of
		/// the requested page. If the query throws a SqlException, the message is stored and the
		/// document is still built, with headers but no rows.
		/// </summary>
		public override XmlDocument GetDocument(int perpage, int requestpage, string sorting, bool asc, string[] checkedlist)
		{
			#region declaration
			StringBuilder sbPageTag = new StringBuilder();
			StringBuilder sbTable = new StringBuilder();
			XmlDocument root = new XmlDocument();

			//Disable XXE
			root.XmlResolver = null;
			#endregion

			#region sorting
			string ascdesc = "ASC";
			string tempSorting = "{0} {1}";
			// An empty key means no sort was chosen. Both the column and the direction then come
			// from the constructor defaults, and the asc value passed in is ignored.
			if (sorting == string.Empty)
			{
				sorting = default_SortingFieldIndex.ToString();
				asc = default_SortingASC;
			}
			if (!asc)
			{
				ascdesc = "DESC";
			}
			// Turns the key into a DataView sort expression. For example, key "2" with asc false
			// gives "[RPT_SubmittedTime] DESC".
			switch (sorting)
			{
				case SORT_NAME:
					tempSorting = string.Format(tempSorting, "[RPT_Name]", ascdesc);
					break;
				case SORT_PERIOD:
					tempSorting = string.Format(tempSorting, "[RPT_Period]", ascdesc);
					break;
				case SORT_SUBMITTED_TIME:
					tempSorting = string.Format(tempSorting, "[RPT_SubmittedTime]", ascdesc);
					break;
				case SORT_GENERATED_TIME:
					tempSorting = string.Format(tempSorting, "[RPT_CompletedTime]", ascdesc);
					break;
			}
			#endregion

			#region generate Table Document
			DataTable result;
			try
			{
				// The procedure's column order is what ReviseResultTable reads by index. The query
				// has no ORDER BY, so sorting happens afterwards in memory.
				string query1 = "exec sp_ACL_GetMyReportInstanceList @userGuid";

				conn.Open();
				using (SqlDataAdapter adapter = new SqlDataAdapter(query1, conn))
				{
					// A null user guid is sent as an empty string, so the parameter always has a
					// value.
					adapter.SelectCommand.Parameters.AddWithValue("@userGuid", userGuid ?? string.Empty);
					DataTable _table = new DataTable();
					adapter.Fill(_table);
					result = this.ReviseResultTable(ref _table);

					// DataView.ToTable copies the rows in view order. The paging indexes used
					// below therefore follow the chosen sort.
					if (sorting != string.Empty)
					{
						using (DataView _dv = new DataView(result))
						{
							_dv.Sort = tempSorting;
							result = _dv.ToTable();
						}
					}

					#region prepar record data
					int recordCount = result.Rows.Count;
					// Sets the inherited startrecord and endrecord before they are read.
					// GenerateTableContent treats startrecord as 1-based and endrecord as
					// inclusive.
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
				// The connection is closed whether or not the fill succeeded, so the same
				// connection object can be opened again on the next call.
				if (conn != null)
					conn.Close();
			}
			#endregion

			#region generate xml
			// Header captions in display order. The trailing numbers are column positions; only
			// positions 0 to 3 are sortable, as listed in sortArr.
			string[] names = {
									TableResource.TableHeader_Name,					//0 
									TableResource.TableHeader_Period,				//1 
									TableResource.TableHeader_SubmittedTime,		//2 
									TableResource.TableHeader_GenTime,				//3 
									TableResource.TableHeader_Format,				//4 
									TableResource.TableHeader_Size,					//5
									TableResource.TableHeader_View					//6
								 };

			string[] types = { TableHeaderType.Data,
								  TableHeaderType.Data,
								  TableHeaderType.Data,
								  TableHeaderType.Data,
								  TableHeaderType.Data,
								  TableHeaderType.Data ,
								  TableHeaderType.Data,
							   };
			int[] sortArr = { int.Parse(SORT_NAME), int.Parse(SORT_PERIOD), int.Parse(SORT_SUBMITTED_TIME), int.Parse(SORT_GENERATED_TIME) };

			string href = "MyReports.aspx";
			// An empty sort key was replaced by the default above, so sorting holds a numeric key
			// here. It is passed to GetHeaders as the current sort column.
			int I_Sotring = int.Parse(sorting);

			// generate document
			sbPageTag.AppendLine("<Page>");
			sbPageTag.AppendLine(this.GetPagingControlXml(perpage, requestpage));
			sbPageTag.AppendLine("<Table> ");
			sbPageTag.Append(GetHeaders(names, types, sortArr, href, I_Sotring, asc, perpage));
			sbPageTag.Append(sbTable.ToString());

			// end of tag
			sbPageTag.AppendLine("</Table>");
			sbPageTag.AppendLine("</Page>");
			// The markup is built as plain text and parsed only at this point. Every value
			// inserted into an attribute must therefore be valid XML, or LoadXml throws.
			root.LoadXml(sbPageTag.ToString());
			#endregion
			return root;
		}

		/// <summary>
		/// Copies each raw row into a new 13-column table with fixed names and types, so later code
		/// can sort by column name and read cells by index. Raw columns 3 and 4, the period start
		/// and end, are merged into one display string in column 3. From column 4 onward, each new
		/// column n takes raw column n+1, and raw column 13 lands in column 12.
		/// </summary>
		private DataTable ReviseResultTable(ref DataTable table)
		{
			// A start date equal to 1 January 1900 is treated as having no lower bound and is
			// shown with the all-dates caption.
			DateTime time1900 = new DateTime(1900, 1, 1);

			#region revise table schema
			DataTable result = new DataTable(table.TableName);
			DataColumn column;
			// column 0
			column = new DataColumn("RPT_InstanceID", typeof(string));
			result.Columns.Add(column);

			// column 1
			column = new DataColumn("RPT_ID");
			result.Columns.Add(column);
			// column 2		
			column = new DataColumn("RPT_Name");
			result.Columns.Add(column);
			// column 3	
			column = new DataColumn("RPT_Period");
			result.Columns.Add(column);
			// column 4	
			column = new DataColumn("RPT_OutputFormat", typeof(int));
			result.Columns.Add(column);
			// column 5		
			column = new DataColumn("RPT_Version", typeof(int));
			result.Columns.Add(column);
			// column 6		
			column = new DataColumn("ReportType");
			result.Columns.Add(column);
			// column 7		
			column = new DataColumn("RPT_Size", typeof(int));
			result.Columns.Add(column);
			// column 8		
			column = new DataColumn("RPT_Status", typeof(int));
			result.Columns.Add(column);
			// column 9		
			column = new DataColumn("RPT_SubmittedTime", typeof(DateTime));
			result.Columns.Add(column);
			// column 10		
			column = new DataColumn("RPT_CompletedTime", typeof(DateTime));
			result.Columns.Add(column);
			// column 11
			column = new DataColumn("RPT_IsUseCalendarDay", typeof(int));
			result.Columns.Add(column);
			// column 12
			column = new DataColumn("RPT_InstanceLocation", typeof(string));
			result.Columns.Add(column);
			#endregion
			#region revise table content
			foreach (DataRow row in table.Rows)
			{
				DataRow newRow = result.NewRow();
				newRow[1] = row[1]; //RPT_ID
				newRow[0] = row[0]; //RPT_InstanceID
				newRow[2] = row[2]; //RPT_Name
				#region column 3 : periodstr
				// Both period ends must be non-null, because DBNull converts to an empty string.
				// If either is missing, the N/A caption is shown.
				if (row[3].ToString() != string.Empty && row[4].ToString() != string.Empty)
				{

					if ((DateTime)row[3] == time1900)
					{
						newRow[3] = TableResource.TableHeader_AllDates;
					}
					else
					{
						DateTime dtStart = (DateTime)row[3];
						DateTime dtEnd = (DateTime)row[4];
						// Raw column 6 holds the version, which is copied to column 5 below.
						// Versions 0 and 1 show dates only in the table date pattern; every other
						// version shows date and time in the configured pattern.
						if ((int)row[6] != 0 && (int)row[6] != 1)
						{
							newRow[3] = string.Format(TableResource.TableHeader_DatePeriod,
											dtStart.ToString(strDateTimeFormat),
											dtEnd.ToString(strDateTimeFormat));
						}
						else
						{
							newRow[3] = string.Format(TableResource.TableHeader_DatePeriod,
											dtStart.ToString(TableResource.TableDatePattern),
											dtEnd.ToString(TableResource.TableDatePattern));
						}
					}
				}
				else
				{
					newRow[3] = TableResource.TableHeader_NA;
				}
				#endregion
				#region column 4 : RPT_OutputFormat
				// From here on, each display column n is filled from raw column n+1.
				newRow[4] = row[5];
				#endregion
				#region column 5 : RPT_Version
				newRow[5] = row[6];
				#endregion
				#region column 6 : ReportType
				newRow[6] = row[7];
				#endregion
				#region column 7 : RPT_Size
				newRow[7] = row[8];
				#endregion
				#region column 8 : RPT_status
				newRow[8] = row[9];
				#endregion
				#region column 9 RPT_submittedTime
				newRow[9] = row[10];
				#endregion

				#region column 10 :RPT_generateTime
				newRow[10] = row[11];
				#endregion
				#region column 11
				newRow[11] = row[12];
				#endregion
				#region column 12
				newRow[12] = row[13];
				#endregion
				result.Rows.Add(newRow);
			}
			#endregion

			return result;
		}

		/// <summary>
		/// Appends one Object element to outputBuilder for each row, from 1-based iStart through
		/// iEnd, reading tableContent by the column positions that ReviseResultTable fixed. For
		/// each row it looks for a zipped output and an error log in the
		/// WebUI/exports/OutputReports folder under the install path. Whether those files exist
		/// decides the format caption, the size shown and, together with the status, the link.
		/// </summary>
		private void GenerateTableContent(ref StringBuilder outputBuilder, ref DataTable tableContent, int iStart, int iEnd)
		{
			#region Load system configuration
			SystemConfigurationXmlWrapper mySysCfg = new SystemConfigurationXmlWrapper();

			// A failed configuration load is only recorded in message; the rows are still written.
			try
			{
				mySysCfg.LoadFromFile("");
			}
			catch (Exception ex)
			{
				message = ex.Message;
			}
			#endregion

			for (int j = iStart - 1; j < iEnd; j++)
			{
				DataRow row = tableContent.Rows[j];
				string rowId = row[2].ToString().Trim();
				string rowFileName = row[12].ToString().Trim();
				string sRPT_InstanceID = row[0].ToString();
				string sPeriod = row[3].ToString();

				string strSubmittedTime = TableResource.TableHeader_NA;
				if (row[9].ToString() != string.Empty)
				{
					DateTime dtmSubmittedTime = (DateTime)row[9];
					strSubmittedTime = dtmSubmittedTime.ToString(strDateTimeFormat);
				}

				string strCompletedTime = TableResource.TableHeader_NA;
				if (row[10].ToString() != string.Empty)
				{
					strCompletedTime = ((DateTime)row[10])
										.ToString(strDateTimeFormat);
				}

				bool isReportFileExists = false;

				bool bError = false;

				string instPath = System.IO.Path.Combine(mySysCfg.GetValueByParameterName("m_strTMS_InstallPath"), "WebUI", "exports", "OutputReports");
				// The error log is named after the instance ID; for example, instance abc uses
				// abc.log.
				string strErrLogPath = System.IO.Path.Combine(instPath, sRPT_InstanceID + ".log");

				//	Output.pdf
				string strRawName = (null == rowFileName) ? string.Empty : rowFileName;
				// An empty stored location falls back to the instance ID. The last extension is
				// then replaced: "Output.pdf" becomes "Output.zip", "a.b.csv" becomes "a.b.zip",
				// and a name without a dot gets ".zip" appended.
				if (string.IsNullOrEmpty(strRawName))
				{
					strRawName = sRPT_InstanceID;
				}

				int idxDot = strRawName.LastIndexOf('.');
				string outputFileName = (idxDot > -1) ? strRawName.Remove(idxDot) : strRawName;
				outputFileName += ".zip";

				string strZipPath = Path.Combine(instPath, outputFileName);
				this.m_logger.DebugFormat("{0} : Report full path = {1}", new object[] { base.GetType().Name, strZipPath });

				// The error log is checked only when no zip exists, so an existing zip always wins
				// and bError stays false.
				if (File.Exists(strZipPath))
				{
					isReportFileExists = true;
				}
				else
				{
					if (File.Exists(strErrLogPath))
					{
						bError = true;
					}
				}

				// column 3 RPT_OutputFormat
				int outputFormat = int.Parse(row[4].ToString());
				// The caption comes from the version in column 5 and the output format in column
				// 4. When a zip or an error log exists, output formats 31, 14 and 36 get their own
				// captions instead.
				string format = ReportTableUtility.GetUIFormatString(int.Parse(row[5].ToString()), outputFormat);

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


				// column 4 RPT_Size					
				string strFileSize = TableResource.TableHeader_NA;
				// Size shows N/A when the stored size is empty or "0". Otherwise an existing zip
				// reports its length on disk, an error log reports zero, and the stored size is
				// used only when neither file exists. A zip larger than int.MaxValue bytes makes
				// Convert.ToInt32 throw.
				if ((row[7].ToString() != string.Empty) && (row[7].ToString() != "0"))
				{
					// Get file size and Byte unit
					if (isReportFileExists)
					{
						FileInfo _fileInfo = new FileInfo(strZipPath);
						strFileSize = ReportUtility.GetFileSizeOutput(Convert.ToInt32(_fileInfo.Length));
					}
					else if (bError)
					{
						strFileSize = ReportUtility.GetFileSizeOutput(0);
					}
					else
					{
						// it has really file size value
						strFileSize = ReportUtility.GetFileSizeOutput(int.Parse(row[7].ToString()));
					}
				}

				// column 5: RPT_Status
				string statusStr = TableResource.TableHeader_NA;
				// A missing status becomes -1 before it is turned into a caption.
				int status = -1;
				if (row[8].ToString() != "")
				{
					status = int.Parse(row[8].ToString());
				}
				statusStr = ReportTableUtility.GetUIStatusString(status);

				// column header
				StringBuilder tmp = new StringBuilder();
				tmp.Append("<Object>");

				// column1: name	
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + SanitizeXmlAttribute(rowId) + "\"/> ");

				// column2: Period	
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
									RowAttribute.Value + "=\"" + sPeriod +
									"\"/> ");

				// column3: Submitted Time
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + strSubmittedTime + "\" />");

				// column4: Generated Time
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + strCompletedTime + "\" />");

				// column5: Format 
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + format +
					"\" />");

				// column6: Size 
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + strFileSize +
					"\" />");

				// column7: Status
				tmp.Append("<Data " + RowAttribute.Type + "=\"" + TypeFieldValue.Data + "\" " +
					RowAttribute.Value + "=\"" + statusStr + "\" ");

				// Only rows with status 110 get a link. Every other row closes its status Data
				// element without an HREF.
				if (status == 110)
				{
					#region column : HREF
					// The ampersands are pre-escaped as &amp; because this string is written into
					// an XML attribute.
					string strJumpURL = "Report.aspx?InstID=@id&amp;Format=@format&amp;Location=@location";

					// With a stored location, the link ID is that name without its last extension,
					// HTML-encoded and then URL-encoded; for example, "My Report.pdf" gives
					// "My+Report". Without a location, the instance ID is used as it is. Location
					// always carries the instance ID.
					if (!string.IsNullOrEmpty(rowFileName))
					{
						//	Remove .ext if exists
						int idxLastDot = rowFileName.LastIndexOf('.');
						// A name without a dot gives index -1 and is used as it is.
						string rawFilename = System.Web.HttpUtility.HtmlEncode((idxLastDot > -1) ? rowFileName.Remove(idxLastDot) : rowFileName);
						strJumpURL = strJumpURL.Replace("@id", HttpUtility.UrlEncode(rawFilename));
					}
					else
					{
						strJumpURL = strJumpURL.Replace("@id", sRPT_InstanceID);
					}

					// The format key is built from the same version and output-format pair that
					// produced the caption.
					string anchorFormat = ReportTableUtility.GetOutputFormatKey(int.Parse(row[5].ToString()), int.Parse(row[4].ToString()));
					strJumpURL = strJumpURL.Replace("@format", anchorFormat);
					strJumpURL = strJumpURL.Replace("@location", sRPT_InstanceID);

					// Output format 1 opens in a new window; every other format targets the
					// hiddenFrm frame.
					if ((int)row[4] == 1)
					{
						tmp.Append("HREF=\"" + strJumpURL + "\"" +
							" target=\"_blank\" />");
					}
					else
					{
						tmp.Append("HREF=\"" + strJumpURL + "\"" +
							" target=\"hiddenFrm\" />");
					}
					#endregion
				}
				else
				{
					tmp.Append(" />");
				}
                tmp.Append("</Object> ");
				outputBuilder.Append(tmp.ToString());
			}
		}
		#endregion
	}
}
