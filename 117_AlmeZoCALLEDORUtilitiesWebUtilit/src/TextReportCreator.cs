using log4net;
using System;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
	public class TextReportCreator
	{
		//
		// Summary:
		//     Constructor, create a Text Report object
		public TextReportCreator()
		{
			GetStortedFolder();
		}
		//
		// Summary:
		//     set configuration info for query file, CSV codepage.
		//
		// Parameters:
		//   uimetapath:
		//     Uimeta path of query folder
		//
		//   xsdpath:
		//     xsd path of query folder
		//
		//   log4netconfigpath:
		//     log4net configuration path of query folder
		//
		//   codepage:
		//     code page of CSV file
		public void SetQueryConfigurationInfo(string uimetapath, string xsdpath, string log4netconfigpath, string codepage)
		{
			m_uimeta = uimetapath;
			m_xsdpath = xsdpath;
			m_log4netconfigpath = log4netconfigpath;
			m_codePage = codepage;
		}
		//
		// Summary:
		//     get package export directory
		protected void GetStortedFolder()
		{
			m_strExDir = ReportUtility.GetReportExportDirectory();
			// The instance's folder, where ReportDataCollector writes its query results.
			m_strResultExDir = m_strExDir + m_InstID + "\\";
		}
		//
		// Summary:
		//     Get Report name
		protected string GetReportName()
		{
			string outFileSuffix = ".UnKnown";
			// Without an instance the name is the export directory and instance ID with a
			// ".UnKnown" suffix.
			string reportFileName = m_strExDir + m_InstID + outFileSuffix;

			if (m_Instance != null)
			{
				switch (this.m_Instance.Format)
				{
					case OutputFormat.PDF:
						outFileSuffix = ".pdf";
						break;
					case OutputFormat.HTML:
						outFileSuffix = ".html";
						break;
					case OutputFormat.XML:
						outFileSuffix = ".xml";
						break;
					case OutputFormat.CSV:
						outFileSuffix = ".csv";
						break;
					default:
						outFileSuffix = ".UnKnown";
						break;

				}
				// Milliseconds in the submitted time keep two runs of the same report from sharing
				// a file name.
				reportFileName = m_strExDir + m_Instance.Name + m_Instance.SubmittedTime.ToString("_yyyy-MM-dd_HH-mm-ss.fff") + outFileSuffix;
			}
			return reportFileName;
		}

		#region "member"
		protected ReportDataCollector m_Collector;
		protected List<string> m_TempIDList;
		protected List<string> m_TempNameList;
		protected ReportInstance m_Instance;
		protected IConnectionString m_iConnStr;
		protected string m_uimeta;
		protected string m_xsdpath;
		protected string m_log4netconfigpath;
		protected string m_codePage;
		protected string m_strResultExDir = string.Empty;
		protected string m_InstID = string.Empty;
		/// <summary>
		/// 1900-01-01 serves as the lowest date value.
		/// </summary>
		protected DateTime m_Mintime = new DateTime(1900, 1, 1);				//set minumum datetime=1900,1,1
		protected string m_issuerGuid = string.Empty;
		protected string m_strExDir = string.Empty;
		protected string m_ErrorMsg = string.Empty;
		protected string m_StrSplitLetter = "$";
		protected string m_StrEmptyWord = "empty";
		protected string m_StrGrandTotal = FactoryResource.Pivot_GrandTotal;
		protected string m_StrTotal = FactoryResource.Pivot_Total;
		protected string m_StrNoData = FactoryResource.Pivot_NoData;
		protected string m_StrToken = "\t";
		#endregion
	}
}
