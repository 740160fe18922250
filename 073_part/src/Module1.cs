/*
 * Exposes report-generation steps to native callers that pass raw string pointers, turning each
 * pointer into a managed string and forwarding the work to the shared DynamicReport held in
 * GlobalsMS. All calls share static state in GlobalsMS: the logger, the DynamicReport, a map from
 * sub-report name to group index, and a list of parameter entries. mgMSLog must run before
 * anything else that logs, because it is the only place the logger is created, and mgMSInitial
 * then resets the map and list and builds the report object. Sub-reports must be registered
 * through mgMSAddSubReport before mgMSGetAllParameterFieldData reads the map, or every parameter
 * gets group -1. Parameter values are routed by group, then export settings are applied and
 * ExportReport produces the output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using log4net;
using log4net.Config;
using AlmeZo.CALLEDOR.CSharpReportViewer;
using AlmeZo.CALLEDOR.MSReportCmd;

internal class Module1
{
  /// <summary>
  /// Appends one entry per parameter field of the report and returns the list's total count. The
  /// list is cleared only by mgMSInitial, so a second call without re-initialising adds the same
  /// entries again and doubles the count. A field whose sub-report name was never registered
  /// through mgMSAddSubReport gets group -1.
  /// </summary>
  internal static int mgMSGetAllParameterFieldData()
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSGetAllParameterFieldData()");
    List<ParaNameDotNet> allParameterFields = GlobalsMS.DynamicReport.AllParameterFields;
    for (int index = 0; index < allParameterFields.Count; ++index)
    {
      DS_MSParaNameDotNet msParaNameDotNet = new DS_MSParaNameDotNet();
      msParaNameDotNet.strName = allParameterFields[index].strName;
      string strReportName = allParameterFields[index].strReportName;
      msParaNameDotNet.strSubReportName = strReportName;
      if (GlobalsMS.subReportToGroupIdMap.ContainsKey((object) strReportName))
        msParaNameDotNet.iGroupIndex = (int) GlobalsMS.subReportToGroupIdMap[(object) allParameterFields[index].strReportName];
      else
        msParaNameDotNet.iGroupIndex = -1;
      GlobalsMS.log.Debug((object) ("Found key: " + msParaNameDotNet.strName + "@" + msParaNameDotNet.strSubReportName + ",iGroupIndex = " + (object) msParaNameDotNet.iGroupIndex));
      GlobalsMS.DS_ParaList.Add(msParaNameDotNet);
    }
    return GlobalsMS.DS_ParaList.Count;
  }

  /// <summary>
  /// Returns the bool as a single byte for the native caller. It is true while index is below the
  /// list count: with 3 entries, index 2 gives true and index 3 gives false.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool mgMSHasMoreParameter(int index) => index + 1 <= GlobalsMS.DS_ParaList.Count;

  /// <summary>
  /// Hashtable's indexer yields null for a missing key, and unboxing that null to int throws. An
  /// unregistered sub-report name therefore raises an exception here instead of returning a code.
  /// </summary>
  internal static unsafe int mgMSGetGroupIdByReportName(sbyte* szSubReportName)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSGetGroupIdByReportName()");
    string str = new string(szSubReportName);
    GlobalsMS.log.Debug((object) ("strSubReportName = " + str));
    int num = (int) GlobalsMS.subReportToGroupIdMap[(object) str];
    GlobalsMS.log.Debug((object) ("SubReport:" + str + ", iGroupId:" + (object) num));
    return num;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool mgMSAddParameterField(
    sbyte* szName,
    char* szValue,
    int iGroupIndex)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSAddParameterField()");
    string name = new string(szName);
    // The value arrives as a UTF-16 char pointer, while the name and every other string in this
    // class arrive as 8-bit sbyte pointers.
    string parameterValue = new string(szValue);
    GlobalsMS.log.Debug((object) ("Parameter strKey  : " + name));
    GlobalsMS.log.Debug((object) ("Parameter strValue: " + parameterValue));
    GlobalsMS.log.Debug((object) ("iGroupIndex: " + (object) iGroupIndex));
    // Group 0 means the main report. For the listed shared names, the value is also copied to
    // every list entry with that name and a non-empty sub-report name, using each entry's own
    // group index as the "subreport" target.
    if (iGroupIndex == 0)
    {
      GlobalsMS.log.Debug((object) ("2 SetParameterValue (" + name + ")(" + parameterValue + ") to main report"));
      GlobalsMS.DynamicReport.SetParameterValue(name, parameterValue, "MainReport");
      if (name == "DateFrom" || name == "DateTo" || name == "ID_REPORT_TITLE" || name == "ID_REPORT_DESCRIPTION" || name == "ID_RPT_IssueUser" || name == "ID_RPT_IsUsingCalendarDay" || name == "ResourcePath")
      {
        for (int index = 0; index < GlobalsMS.DS_ParaList.Count; ++index)
        {
          if (GlobalsMS.DS_ParaList[index].strName == name && GlobalsMS.DS_ParaList[index].strSubReportName.Length != 0)
          {
            GlobalsMS.log.Debug((object) ("3 SetParameterValue (" + name + ")(" + parameterValue + ") to strSubReport which name is :" + GlobalsMS.DS_ParaList[index].strSubReportName));
            GlobalsMS.DynamicReport.SetParameterValue(name, parameterValue, "subreport" + (object) GlobalsMS.DS_ParaList[index].iGroupIndex);
          }
        }
      }
    }
    else
    {
      // For any other group, only the first entry matching both name and group is set, and the
      // loop then stops. If nothing matches, no value is set, yet the method still returns true.
      for (int index = 0; index < GlobalsMS.DS_ParaList.Count; ++index)
      {
        if (GlobalsMS.DS_ParaList[index].strName == name && GlobalsMS.DS_ParaList[index].iGroupIndex == iGroupIndex)
        {
          GlobalsMS.log.Debug((object) ("1 SetParameterValue (" + name + ")(" + parameterValue + ") to strSubReport which name is :" + GlobalsMS.DS_ParaList[index].strSubReportName));
          GlobalsMS.DynamicReport.SetParameterValue(name, parameterValue, "subreport" + (object) iGroupIndex);
          break;
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Returns -1 instead of a count when reading the fields throws, for example when no
  /// DynamicReport exists yet.
  /// </summary>
  internal static int mgMSGetParameterFieldCount()
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSGetParameterFieldCount()");
    int parameterFieldCount = 0;
    try
    {
      int num = GlobalsMS.DynamicReport.AllParameterFields.Count;
      parameterFieldCount = num;
      return num;
    }
    catch (Exception ex)
    {
      GlobalsMS.log.Error((object) "Get ParameterFields.Count failed", ex);
      return -1;
    }
  }

  internal static unsafe void mgMSSetDatabaseName(
    sbyte* szDSN,
    sbyte* szDataBase,
    sbyte* szAccount,
    sbyte* szPassword)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSSetDatabaseName()");
    string strAccount = new string(szAccount);
    string strPassword = new string(szPassword);
    string strDataBase = new string(szDataBase);
    string strDSN = new string(szDSN);
    GlobalsMS.log.Debug((object) ("strDSN     :" + strDSN));
    GlobalsMS.log.Debug((object) ("strID\t    :" + strAccount));
    GlobalsMS.log.Debug((object) ("strDbName  :" + strDataBase));
    GlobalsMS.DynamicReport.SetDatabaseName(strDSN, strDataBase, strAccount, strPassword);
    GlobalsMS.log.Debug((object) "===> Leave mgMSSetDatabaseName()");
  }

  internal static unsafe void mgMSLogOnDatabase(
    char* lpszDSN,
    char* lpDbName,
    char* lpszID,
    char* lpszPassword)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSLogOnDatabase()");
  }

  /// <summary>
  /// Creates the logger on the first call, so the first call must reach here before any method that
  /// writes to GlobalsMS.log directly.
  /// </summary>
  internal static unsafe void mgMSLog(
    int iLevel,
    sbyte* szMsg)
  {
    if (GlobalsMS.log == null)
    {
      XmlConfigurator.Configure(new FileInfo("CLRReportViewer.dll.config"));
      GlobalsMS.log = LogManager.GetLogger("CLRReportViewer");
      GlobalsMS.log.Debug((object) "Initial log4net OK");
    }
    string message = new string(szMsg);
    // Levels 65536, 131072 and 524288 are logged as Error, 262144 as Fatal, and any other value as
    // Debug.
    switch (iLevel)
    {
      case 65536:
      case 131072:
      case 524288:
        GlobalsMS.log.Error((object) message);
        break;
      case 262144:
        GlobalsMS.log.Fatal((object) message);
        break;
      default:
        GlobalsMS.log.Debug((object) message);
        break;
    }
  }

  /// <summary>
  /// The logger is used before the try block, so it must already exist. Every call resets the
  /// sub-report index, sets the CM25 flag back to true, and empties the map and parameter list. The
  /// DynamicReport is built only when none exists, so on later calls the passed report name is
  /// ignored and the old instance is kept.
  /// </summary>
  internal static unsafe int mgMSInitial(
    sbyte* szReportName)
  {
    Exception exception = (Exception) null;
    string reportFileNameWithPath = (string) null;
    GlobalsMS.iSubReportIndex = 0;
    GlobalsMS.bIsCM25Report = true;
    GlobalsMS.log.Debug((object) "create subReportToGroupIdMap");
    if (GlobalsMS.subReportToGroupIdMap == null)
      GlobalsMS.subReportToGroupIdMap = new Hashtable();
    else
      GlobalsMS.subReportToGroupIdMap.Clear();
    GlobalsMS.log.Debug((object) "create DS_ParaList");
    if (GlobalsMS.DS_ParaList == null)
      GlobalsMS.DS_ParaList = new List<DS_MSParaNameDotNet>();
    else
      GlobalsMS.DS_ParaList.Clear();
    try
    {
      reportFileNameWithPath = new string(szReportName);
      if (GlobalsMS.DynamicReport == null)
        GlobalsMS.DynamicReport = new DynamicReport(reportFileNameWithPath);
      // Returns 1 on success and 0 if building the report throws.
      return 1;
    }
    catch (Exception ex)
    {
      exception = ex;
      GlobalsMS.log.Error((object) "Create ReportDocument failed", exception);
      return 0;
    }
  }

  /// <summary>
  /// Disposes the logger only when it implements IDisposable, then forces a collection of each
  /// generation in turn.
  /// </summary>
  internal static void mgMSUnInitial()
  {
    GlobalsMS.log.Debug((object) "===> Enter mgUnInitial()");
    if (GlobalsMS.log is IDisposable log)
      log.Dispose();
    GC.Collect(0);
    GC.Collect(1);
    GC.Collect(2);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool mgMSCalculateMainReportIndexNumber()
  {
    GlobalsMS.DynamicReport.CalculateMainReportIndexNumber();
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool mgMSIsCM25Report() => GlobalsMS.bIsCM25Report;

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool mgMSAddSubReport(
    sbyte* szReportFileName,
    sbyte* szReportTitle,
    int iGroupIndex,
    int iNewPage,
    [MarshalAs(UnmanagedType.U1)] bool isLastSubReport)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSAddSubReport()");
    GlobalsMS.bIsCM25Report = false;
    string reportFileNameWithPath = new string(szReportFileName);
    string str = new string(szReportTitle);
    // Counts sub-reports added since mgMSInitial, and the final value is logged at export.
    ++GlobalsMS.iSubReportIndex;
    GlobalsMS.log.Debug((object) ("strReportFileNameWithPath: " + reportFileNameWithPath));
    GlobalsMS.log.Debug((object) ("iSubReportIndex: " + (object) GlobalsMS.iSubReportIndex + ", szReportTitle: " + str + ", iGroupIndex: " + (object) iGroupIndex + ", iNewPage: " + (object) iNewPage + ", isLastSubReport: " + (object) isLastSubReport));
    try
    {
      // The map key is the file name without folder or extension. For "C:\rpt\Sales.rpt", the last
      // backslash is at index 6 and the last dot at index 12, giving Substring(7, 5) = "Sales".
      // With no backslash, the name starts at 0. With no dot, or a dot before the last backslash,
      // the length is negative, the exception is caught and false is returned.
      int num1 = reportFileNameWithPath.LastIndexOf("\\");
      int num2 = reportFileNameWithPath.LastIndexOf(".");
      string key = reportFileNameWithPath.Substring(num1 + 1, num2 - num1 - 1);
      // A repeated file name keeps its first group index in the map, but the sub-report is still
      // added to the report under the new group's "subreport" target.
      if (!GlobalsMS.subReportToGroupIdMap.ContainsKey((object) key))
      {
        GlobalsMS.log.Debug((object) ("Add to map:  [" + key + "][" + (object) iGroupIndex + "]"));
        GlobalsMS.subReportToGroupIdMap.Add((object) key, (object) iGroupIndex);
      }
      GlobalsMS.DynamicReport.AddSubReport("subreport" + (object) iGroupIndex, key, iGroupIndex, iNewPage, reportFileNameWithPath, isLastSubReport);
      return true;
    }
    catch (Exception ex)
    {
      GlobalsMS.log.Error((object) "mgMSAddSubReport failed", ex);
      return false;
    }
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool mgMSSetExportFormatType(int iExportFormatType)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSSetExportFormatType()");
    GlobalsMS.log.Debug((object) ("iExportFormatType = " + (object) iExportFormatType));
    // A value of 1 selects WORD and 2 selects EXCEL. Any other value, including 0 or a negative
    // number, falls back to PDF.
    if (iExportFormatType == 1)
    {
      GlobalsMS.log.Debug((object) "Final output type = WORD");
      GlobalsMS.DynamicReport.OutputFormatType = "WORD";
    }
    else if (iExportFormatType == 2)
    {
      GlobalsMS.log.Debug((object) "Final output type = EXCEL");
      GlobalsMS.DynamicReport.OutputFormatType = "EXCEL";
    }
    else
    {
      GlobalsMS.log.Debug((object) "Not matched, set output type = PDF");
      GlobalsMS.DynamicReport.OutputFormatType = "PDF";
    }
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool mgMSSetSQLQueryTimeOutValue(int iTimeOutValue)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSSetSQLQueryTimeOutValue()");
    // The timeout is kept in GlobalsMS as well as pushed to the current report.
    GlobalsMS.iSQLQueryTimeOutValue = iTimeOutValue;
    GlobalsMS.DynamicReport.CurrentSQLQueryTimeOutValue = GlobalsMS.iSQLQueryTimeOutValue;
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool mgMSSetLang(
    sbyte* szLang)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSSetLang()");
    // The language string is stored globally and also applied to the current report object.
    GlobalsMS.strLang = new string(szLang);
    GlobalsMS.DynamicReport.CurrentLang = GlobalsMS.strLang;
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool mgMSOpenReport(
    sbyte* pszMainReport)
  {
    Exception exception = (Exception) null;
    GlobalsMS.log.Debug((object) "===> Enter mgMSOpenReport()");
    try
    {
      // The main report name is kept in GlobalsMS even if opening the report then throws. In that
      // case the method returns false.
      GlobalsMS.strMainReport = new string(pszMainReport);
      GlobalsMS.DynamicReport.OpenReport(GlobalsMS.strMainReport);
    }
    catch (Exception ex)
    {
      exception = ex;
      GlobalsMS.log.Error((object) "mgMSOpenReport failed", exception);
      return false;
    }
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool mgMSReadRecords(
    sbyte* szReportName)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSReadRecords()");
    string subReportName = new string(szReportName);
    GlobalsMS.DynamicReport.ReadRecords(subReportName);
    return true;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool mgMSSetExportDiskFileName(
    sbyte* lpszDiskFileName)
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSSetExportDiskFileName()");
    string str = new string(lpszDiskFileName);
    GlobalsMS.log.Debug((object) ("strDiskFileName: " + str));
    GlobalsMS.DynamicReport.OutputDiskFileName = str;
    return true;
  }

  internal static int mgMSGetLastErrorCode()
  {
    GlobalsMS.log.Debug((object) "===> Enter mgMSGetLastErrorCode()");
    // Passes through the report's own error code; this is the only way a native caller sees errors
    // that methods returning a plain true do not report.
    return GlobalsMS.DynamicReport.GetLastErrorCode();
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool mgMSExportReport()
  {
    Exception exception = (Exception) null;
    GlobalsMS.log.Debug((object) "===> Enter mgMSExportReport()");
    GlobalsMS.log.Debug((object) ("final iSubReportIndex = " + (object) GlobalsMS.iSubReportIndex));
    try
    {
      GlobalsMS.log.Debug((object) "Before exporting");
      // Any exception from the export is logged and turned into false, so the native caller gets a
      // byte flag instead of an exception.
      GlobalsMS.DynamicReport.ExportReport();
      GlobalsMS.log.Debug((object) "After exporting");
    }
    catch (Exception ex)
    {
      exception = ex;
      GlobalsMS.log.Error((object) "Export failed", exception);
      return false;
    }
    return true;
  }
}
