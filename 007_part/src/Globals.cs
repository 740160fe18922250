/*
 * Holds shared state for Crystal Reports work: parameter and formula descriptors, a
 * subreport-to-group table, the current report document with its export and connection settings,
 * and counters, all public static fields any code can read or change.
 */
using System;
using System.Collections.Generic;
using System.Collections;


using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using log4net;

public class DS_ParaNameDotNet
{
    public string strName;
    public string strSubReportName;
    public int iValueType;
    public int iGroupIndex;
    /// <summary>
    /// Leaves both names null and both numbers zero until a caller assigns them.
    /// </summary>
    public DS_ParaNameDotNet()
    {
        strName = null;
        strSubReportName = null;

        iValueType = 0;
        iGroupIndex = 0;
    }
}

public class DS_FomulaNameDotNet
{
    public string strName;
    public string strSubReportName;
    public int iGroupIndex;
 
    public DS_FomulaNameDotNet()
    {
        strName = null;
        strSubReportName = null;
        iGroupIndex = 0;
    }
}

public static class Globals
{
    static public String strMainReport = null;
    /// <summary>
    /// Logger named "Crystal", shared by every user of this class.
    /// </summary>
    static public ILog log = LogManager.GetLogger("Crystal");

    static public List<DS_ParaNameDotNet> DS_ParaList = new List<DS_ParaNameDotNet>();
    static public List<DS_FomulaNameDotNet> DS_FormulaList = new List<DS_FomulaNameDotNet>();
    /// <summary>
    /// A Hashtable holds keys and values as object, so readers must cast what they get back.
    /// </summary>
    static public Hashtable subReportToGroupIdMap = new Hashtable();

    static public ReportDocument crReportDocument = null;
    static public DiskFileDestinationOptions crDiskFileDestinationOptions = null;
    static public ExportOptions crExportOptions = null;
    static public ConnectionInfo crConnectionInfo = null;

    static public bool bIsCM25Report = false;

    static public int iSubReportIndex = 0;
    static public int iTotalFormulaCount = 0;
    
}
