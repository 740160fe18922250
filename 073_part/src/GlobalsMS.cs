using System.Collections;
using System.Collections.Generic;
using log4net;
using AlmeZo.CALLEDOR.CSharpReportViewer;
using AlmeZo.CALLEDOR.MSReportCmd;

/// Static state of the report bridge (Module1), as 007's Globals is for CRWrapperCLR;
/// log is made by mgMSLog, the rest by mgMSInitial.
internal static class GlobalsMS
{
    static public ILog log = null;
    static public DynamicReport DynamicReport = null;
    static public List<DS_MSParaNameDotNet> DS_ParaList = null;
    static public Hashtable subReportToGroupIdMap = null;
    static public int iSubReportIndex = 0;
    static public bool bIsCM25Report = false;
    static public string strMainReport = null;
    static public string strLang = null;
    static public int iSQLQueryTimeOutValue = 1800;
}
