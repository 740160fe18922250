/*
 * Exposes static entry points that let native code drive a Crystal Reports ReportDocument kept in
 * the shared Globals state: load a main report, import subreports into new detail sections, apply
 * database logon and parameters, set formula texts and export to a disk file. Strings arrive as
 * raw native pointers and are turned into managed strings at each entry. mgInitial resets the
 * session counters, lookup tables and document, and runs before the others; it and most other
 * entry points call Globals.log without a null check, so mgLog must have created the logger first.
 * mgAddSubReport fills the subreport-to-group map that mgGetAllParameterFieldData reads, and
 * mgAddParameterField and mgSetFormulaField search the lists built by mgGetAllParameterFieldData
 * and mgGetFormulaFieldCount. Export needs mgSetExportFormatType, then mgSetExportDestinationType
 * and mgSetExportDiskFileName, before mgExportReport; mgUnInitial closes and releases everything
 * at the end.
 */
using System;
using System.IO;
using System.Collections;						// for Hashtable
using System.Collections.Generic;				// for List<>
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;	// FieldDefinitions
using log4net;
using log4net.Config;
using ISCDReportClientDocument = CrystalDecisions.ReportAppServer.ClientDoc.ISCDReportClientDocument;
using RasSection = CrystalDecisions.ReportAppServer.ReportDefModel.Section;
using RasSectionClass = CrystalDecisions.ReportAppServer.ReportDefModel.SectionClass;
using RasArea = CrystalDecisions.ReportAppServer.ReportDefModel.Area;
using CrAreaSectionKindEnum = CrystalDecisions.ReportAppServer.ReportDefModel.CrAreaSectionKindEnum;

/// \class CRWrapperCLR
/// \brief Bridges the native client to the Crystal Reports engine
internal static class CRWrapperCLR
{
    /// \brief Error log level for log4net
    internal const int W_LOG_ERROR = 0x10000;
    /// \brief Error log level for log4net
    internal const int W_LOG_SRVCALLERROR = 0x20000;
    /// \brief Error log level for log4net
    internal const int W_LOG_CRASH = 0x80000;
    /// \brief Fatal log level for log4net
    internal const int W_LOG_FATAL = 0x40000;

    /// \brief Where to read the log config from
    private const string XMLCLASSCONFIGURATOR = "CRWrapperCLR.dll.config";

    /// \fn void mgLog(int iLevel, sbyte* szMsg)
    /// \brief Write log. Any level other than the error and fatal ones is written as debug.
    internal static unsafe void mgLog(int iLevel, sbyte* szMsg)
    {
        // The logger is created on the first call only, so the first mgLog call is what reads the
        // config file; every other entry point uses Globals.log without this check and depends on
        // mgLog having run at least once.
        if (Globals.log == null)
        {
            //	Configure log from file defined in XMLCLASSCONFIGURATOR
            XmlConfigurator.Configure(new FileInfo(XMLCLASSCONFIGURATOR));

            // The logger name is fixed, so logger settings in the config file must use this same
            // name to apply here.
            Globals.log = LogManager.GetLogger("CRWrapperCLR");
            Globals.log.Debug("Initial log4net OK");
        }

        // szMsg is read as null-terminated 8-bit text and must point to a terminated buffer.
        string strMsg = new string(szMsg);
        // Levels are compared as whole values, not as bit flags: 0x20000 goes to Error and 0x40000
        // to Fatal, but 0x10001 matches no case and is written as Debug.
        switch (iLevel)
        {
            case W_LOG_ERROR:
            case W_LOG_SRVCALLERROR:
            case W_LOG_CRASH:
                Globals.log.Error(strMsg);
                break;
            case W_LOG_FATAL:
                Globals.log.Fatal(strMsg);
                break;
            default:
                Globals.log.Debug(strMsg);
                break;
        }
    }

    /// \fn bool mgInitial()
    /// \brief Reset the session state and create the report document
    internal static bool mgInitial()
    {
        Exception crException = null;

        // Reset global flag
        Globals.iSubReportIndex = 0;
        // Starts true for each session and is cleared by mgAddSubReport; mgExportReport reads it
        // to decide whether to set ID_SUB_RPT_COUNT.
        Globals.bIsCM25Report = true;
        // Changed again only by a successful mgGetFormulaFieldCount, so mgGetFormulaTotalCount
        // returns 0 until then.
        Globals.iTotalFormulaCount = 0;

        // Initialize subReportToGroupIdMap
        Globals.log.Debug("create subReportToGroupIdMap");
        // Each collection is created on the first session and cleared on later ones, so group ids,
        // parameters and formulas of the previous report are not seen by the new one.
        if (Globals.subReportToGroupIdMap == null)
        {
            Globals.subReportToGroupIdMap = new Hashtable();
        }
        else
        {
            Globals.subReportToGroupIdMap.Clear();
        }

        // Create List<DS_ParaNameDotNet> DS_ParaList
        Globals.log.Debug("create DS_ParaList");
        if (Globals.DS_ParaList == null)
        {
            Globals.DS_ParaList = new List<DS_ParaNameDotNet>();
        }
        else
        {
            Globals.DS_ParaList.Clear();
        }

        // Create List<DS_FomulaNameDotNet> DS_FormulaList
        Globals.log.Debug("create DS_FormulaList");
        if (Globals.DS_FormulaList == null)
        {
            Globals.DS_FormulaList = new List<DS_FomulaNameDotNet>();
        }
        else
        {
            Globals.DS_FormulaList.Clear();
        }

        ///////////////////////////////////////////////////
        // Create CR report document
        Globals.log.Debug("create crReportDocument");
        try
        {
            // An existing document is closed and reused rather than recreated; it is created
            // only when none exists.
            if (Globals.crReportDocument != null)
            {
                // An existing document is closed so the same object can take a new report in
                // mgOpenReport.
                Globals.crReportDocument.Close();
            }
            else
            {
                Globals.crReportDocument = new ReportDocument();
            }
        }
        catch (Exception e)
        {
            crException = e;
            Globals.log.Error("Create ReportDocument failed", crException);
            // On failure the document may be missing, and the native caller should not go on with
            // the other calls.
            return false;
        }

        return true;
    }

    /// \fn void mgUnInitial()
    /// \brief Close the report and release the session objects
    internal static void mgUnInitial()
    {
        Globals.log.Debug("===> Enter mgUnInitial()");

        if (Globals.crReportDocument != null)
        {
            Globals.log.Debug("Close() is called !!!!!!!!!!!");
            // The report is closed before the document object is disposed further below.
            Globals.crReportDocument.Close();
        }

        // Dispose our CLRs
        IDisposable disposable = Globals.log as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }

        disposable = Globals.DS_ParaList as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }

        disposable = Globals.subReportToGroupIdMap as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }

        // ReportDocument implements IDisposable, so no cast is needed; the field is reset to null
        // so the next mgInitial creates a new document instead of closing a disposed one.
        disposable = Globals.crReportDocument;
        if (disposable != null)
        {
            disposable.Dispose();
            Globals.crReportDocument = null;
        }

        // The export and connection objects are disposed only when they implement IDisposable;
        // otherwise they are left as they are.
        disposable = Globals.crDiskFileDestinationOptions as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }

        disposable = Globals.crExportOptions as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }

        disposable = Globals.crConnectionInfo as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }

        // Forces a collection of generations 0, 1 and 2 in turn, so objects released above are
        // reclaimed before control returns to the native caller.
        GC.Collect(0);
        GC.Collect(1);
        GC.Collect(2);
    }

    /// \fn bool mgIsCM25Report()
    /// \brief TRUE as long as no subreport has been added since mgInitial()
    internal static bool mgIsCM25Report()
    {
        return Globals.bIsCM25Report;
    }

    /// \fn int mgGetFormulaTotalCount()
    /// \brief Total formula count found by the last mgGetFormulaFieldCount()
    internal static int mgGetFormulaTotalCount()
    {
        return Globals.iTotalFormulaCount;
    }

    /// \fn void mgSetDatabaseName(sbyte* szDSN, sbyte* szDataBase, sbyte* szAccount, sbyte* szPassword)
    /// \brief Apply the database connection to the tables of the main report and of every subreport
    internal static unsafe void mgSetDatabaseName(sbyte* szDSN, sbyte* szDataBase, sbyte* szAccount, sbyte* szPassword)
    {
        Tables crTables = null;
        TableLogOnInfo crLogonInfo = null;
        Database crDatabase = null;
        Sections crSections = null;
        Section crSection = null;
        ReportObject crReportObject = null;
        ReportObjects crReportObjects = null;
        SubreportObject crSubreportObject = null;
        ReportDocument crReportDocument = null;
        Table crTable = null;
        Exception crException = null;
        ConnectionInfo crConnectionInfo = null;

        Globals.log.Debug("===> Enter mgSetDatabaseName()");

        // The password is converted but, unlike the other three values, kept out of the log.
        string strDSN = new string(szDSN);
        string strUID = new string(szAccount);
        string strPWD = new string(szPassword);
        string strDbName = new string(szDataBase);

        Globals.log.Debug("strDSN     :" + strDSN);
        Globals.log.Debug("strID\t    :" + strUID);
        Globals.log.Debug("strDbName  :" + strDbName);

        // crDatabase and crTables start with the main report's tables and are reused later for
        // each subreport.
        crDatabase = Globals.crReportDocument.Database;
        crTables = crDatabase.Tables;
        // One ConnectionInfo built from the four arguments is shared by every table of the main
        // report and of its subreports.
        crConnectionInfo = new ConnectionInfo();
        crConnectionInfo.ServerName = strDSN;
        crConnectionInfo.DatabaseName = strDbName;
        crConnectionInfo.UserID = strUID;
        crConnectionInfo.Password = strPWD;

        // Assign TableLogOnInfo for each table
        Globals.log.Debug("Loop through all the tables and pass in the connection info");
        // Each table's LogOnInfo is fetched, pointed at the shared connection and handed back
        // through ApplyLogOnInfo, which makes the change take effect for that table.
        for (int i = 0; i < crTables.Count; i++)
        {
            crTable = crTables[i];
            crLogonInfo = crTable.LogOnInfo;
            crLogonInfo.ConnectionInfo = crConnectionInfo;
            crTable.ApplyLogOnInfo(crLogonInfo);
        }

        Globals.log.Debug("Check all sections...");
        // Errors in the subreport pass are logged and swallowed, so the main report tables keep
        // their new logon and the native caller gets no failure signal.
        try
        {
            Globals.log.Debug("Apply DB info on CM 3.0 report");
            // Every section and object is scanned for subreport objects; a report with two
            // subreports opens two subreport documents here, one after the other.
            crSections = Globals.crReportDocument.ReportDefinition.Sections;
            for (int i = 0; i < crSections.Count; i++)
            {
                crSection = crSections[i];
                crReportObjects = crSection.ReportObjects;
                for (int index = 0; index < crReportObjects.Count; index++)
                {
                    crReportObject = crReportObjects[index];
                    // Pass in connection info for every table of the subreport
                    if (crReportObject.Kind == ReportObjectKind.SubreportObject)
                    {
                        crSubreportObject = (SubreportObject)crReportObject;
                        // The subreport is opened by its own name so its tables can be reached;
                        // they take the same connection as the main report.
                        crReportDocument = crSubreportObject.OpenSubreport(crSubreportObject.SubreportName);
                        crDatabase = crReportDocument.Database;
                        crTables = crDatabase.Tables;
                        for (int tableNum = 0; tableNum < crTables.Count; tableNum++)
                        {
                            crTable = crTables[tableNum];
                            crLogonInfo = crTable.LogOnInfo;
                            crLogonInfo.ConnectionInfo = crConnectionInfo;
                            crTable.ApplyLogOnInfo(crLogonInfo);
                        }
                        // Closes the opened subreport document after its tables are updated,
                        // before the scan moves to the next object.
                        crReportDocument.Close();
                    }
                }
            }
        }
        catch (Exception e)
        {
            crException = e;
            Globals.log.Error("Loop all sections failed", crException);
        }

        Globals.log.Debug("===> Leave mgSetDatabaseName()");
        return;
    }

    /// \fn void mgLogOnDatabase(char* lpszDSN, char* lpDbName, char* lpszID, char* lpszPassword)
    /// \brief Not in use
    internal static unsafe void mgLogOnDatabase(char* lpszDSN, char* lpDbName, char* lpszID, char* lpszPassword)
    {
        Globals.log.Debug("===> Enter mgLogOnDatabase()");
        return;
    }

    /// \fn bool mgSetExportFormatType(int iExportFormatType)
    /// \brief Set the export format: RPT, PDF or RTF
    internal static bool mgSetExportFormatType(int iExportFormatType)
    {
        Globals.log.Debug("===> Enter mgSetExportFormatType()");

        Globals.log.Debug("iExportFormatType = " + iExportFormatType);
        // Caches the document's ExportOptions in Globals; mgSetExportDestinationType and
        // mgSetExportDiskFileName write into this cached object, so this call must come before
        // them.
        Globals.crExportOptions = Globals.crReportDocument.ExportOptions;

        // 1 = report file = ExportFormatType.CrystalReport
        // 31= PDF = ExportFormatType.PortableDocFormat
        // 4 = RTF = ExportFormatType.RichText
        if (iExportFormatType == 1)
        {
            Globals.log.Debug("Final output type = RPT");
            Globals.crExportOptions.ExportFormatType = ExportFormatType.CrystalReport;
        }
        else if (iExportFormatType == 31)
        {
            Globals.log.Debug("Final output type = PDF");
            Globals.crExportOptions.ExportFormatType = ExportFormatType.PortableDocFormat;
        }
        else if (iExportFormatType == 4)
        {
            Globals.log.Debug("Final output type = RTF");
            Globals.crExportOptions.ExportFormatType = ExportFormatType.RichText;
        }
        else
        {
            // Any other code, such as 0 or 5, falls back to PDF, so the method returns true for
            // every input.
            Globals.log.Debug("Not matched, set output type = PDF");
            Globals.crExportOptions.ExportFormatType = ExportFormatType.PortableDocFormat;
        }

        return true;
    }

    /// \fn bool mgSetExportDestinationType(int iExportDestType)
    /// \brief The report is always exported to a disk file; iExportDestType is not in use
    internal static bool mgSetExportDestinationType(int iExportDestType)
    {
        Globals.log.Debug("===> Enter mgSetExportDestinationType()");

        // Uses crExportOptions cached by mgSetExportFormatType; the destination is DiskFile
        // whatever value is passed.
        Globals.crExportOptions.ExportDestinationType = ExportDestinationType.DiskFile;

        return true;
    }

    /// \fn bool mgSetExportDiskFileName(sbyte* lpszDiskFileName)
    /// \brief Set the report's target file and path
    internal static unsafe bool mgSetExportDiskFileName(sbyte* lpszDiskFileName)
    {
        Globals.log.Debug("===> Enter mgSetExportDiskFileName()");

        // Convert the full route file name
        string strDiskFileName = new string(lpszDiskFileName);
        Globals.log.Debug("strDiskFileName: " + strDiskFileName);

        //assign the destination
        Globals.crDiskFileDestinationOptions = new DiskFileDestinationOptions();
        // The full path is used as given; no folder is created and no name is changed here.
        Globals.crDiskFileDestinationOptions.DiskFileName = strDiskFileName;

        //assign the destination option to CrExportoptions
        Globals.crExportOptions.DestinationOptions = Globals.crDiskFileDestinationOptions;
        // The same options object is assigned to both destination properties of the export
        // options.
        Globals.crExportOptions.ExportDestinationOptions = Globals.crDiskFileDestinationOptions;

        return true;
    }

    /// \fn bool mgExportReport()
    /// \brief Export the report with the options set before
    internal static bool mgExportReport()
    {
        Exception crException = null;
        Exception crException1 = null;

        Globals.log.Debug("===> Enter mgExportReport()");
        Globals.log.Debug("final iSubReportIndex = " + Globals.iSubReportIndex);

        // Set report look
        if (!Globals.bIsCM25Report)
        {
            try
            {
                // Passes the number of subreports added in this session, e.g. three mgAddSubReport
                // calls give 3; a failure here is logged and the export still runs.
                Globals.crReportDocument.SetParameterValue("ID_SUB_RPT_COUNT", Globals.iSubReportIndex);
            }
            catch (Exception e)
            {
                crException1 = e;
                Globals.log.Error("Set ID_SUB_RPT_COUNT to report failed", crException1);
            }
        }
        else
        {
            // With no subreport added, ID_SUB_RPT_COUNT is left untouched and the main report is
            // exported as loaded.
            Globals.log.Debug("CM 2.5 report()");
        }
        // Export
        try
        {
            Globals.log.Debug("Before exporting");
            // Export writes the file using the format and destination set by the earlier export
            // calls.
            Globals.crReportDocument.Export(Globals.crExportOptions);
            Globals.log.Debug("After exporting");
        }
        catch (Exception e)
        {
            crException = e;
            Globals.log.Error("Export failed", crException);
            // false tells the caller no usable file was produced.
            return false;
        }

        return true;
    }

    /// \fn bool mgOpenReport(sbyte* pszMainReport)
    /// \brief Read the main report from file
    internal static unsafe bool mgOpenReport(sbyte* pszMainReport)
    {
        Exception crException = null;

        Globals.log.Debug("===> Enter mgOpenReport()");
        try
        {
            // Set main report
            Globals.strMainReport = new string(pszMainReport);
            // The path is also kept in Globals.strMainReport; Load needs the document created by
            // mgInitial.
            Globals.crReportDocument.Load(Globals.strMainReport);
        }
        catch (Exception e)
        {
            crException = e;
            Globals.log.Error("mgOpenReport failed", crException);
            return false;
        }
        return true;
    }

    /// \fn bool mgAddSubReport(sbyte* szReportFileName, sbyte* szReportTitle, int iGroupIndex, int iNewPage)
    /// \brief Import a subreport into a new detail section and put its title on the index page
    internal static unsafe bool mgAddSubReport(sbyte* szReportFileName, sbyte* szReportTitle, int iGroupIndex, int iNewPage)
    {
        ISCDReportClientDocument crReportClientDocument = null;
        RasSection crSection = null;
        RasArea crArea = null;
        int iIndex;
        int iSelectedSectionNum;

        string strReport = null;
        string strFileName = null;
        string strReportTitle = null;
        Sections crSections = null;
        Section crSection1 = null;
        ReportObjects crReportObjects = null;
        ReportObject crReportObject = null;
        TextObject crTextObject = null;
        Exception crException = null;

        Globals.log.Debug("===> Enter mgAddSubReport()");
        // The flag is cleared on entry, even when the import below later fails.
        Globals.bIsCM25Report = false;

        // Convert the full route file name
        strReport = new string(szReportFileName);
        strReportTitle = new string(szReportTitle);

        // The counter is raised before the import, so the first subreport is number 1 and pairs
        // with the text object named index1.
        Globals.iSubReportIndex += 1;

        Globals.log.Debug("strReportFileNameWithPath: " + strReport);
        Globals.log.Debug("iSubReportIndex: " + Globals.iSubReportIndex + ", szReportTitle: " + strReportTitle + ", iGroupIndex: " + iGroupIndex + ", iNewPage: " + iNewPage);

        // Only the file name, e.g. x.rpt from a full path ending in x.rpt, is used as the
        // subreport name and as the key in subReportToGroupIdMap.
        strFileName = Path.GetFileName(strReport);

        // Subreport report
        try
        {
            // Add a new detail section to hold the subreport
            crReportClientDocument = Globals.crReportDocument.ReportClientDocument;
            // A new detail section is built through the report client document's controllers, then
            // appended to the detail area.
            crSection = new RasSectionClass();
            crArea = crReportClientDocument.ReportDefController.ReportDefinition.DetailArea;
            crSection.Kind = CrAreaSectionKindEnum.crAreaSectionKindDetail;
            crSection.Height = 220;
            // The next lines take the last section of the detail area as the one just added, which
            // relies on -1 placing it at the end.
            crReportClientDocument.ReportDefController.ReportSectionController.Add(crSection, crArea, -1);
            iIndex = crReportClientDocument.ReportDefController.ReportDefinition.DetailArea.Sections.Count - 1;
            // The section is read back from the definition so the import targets the section
            // object held by the report.
            crSection = crReportClientDocument.ReportDefController.ReportDefinition.DetailArea.Sections[iIndex];

            // A path containing this name is changed to the _CR2008 form, e.g. a path ending in
            // desktop_osce_client_basic.rpt now ends in desktop_osce_client_basic_CR2008.rpt;
            // strFileName was taken earlier, so the subreport keeps the first name.
            if (strReport.Contains("desktop_osce_client_basic"))
            {
                Globals.log.Debug("desktop_osce_client_basic.rpt -> desktop_osce_client_basic_2008.rpt");
                strReport = strReport.Replace("desktop_osce_client_basic", "desktop_osce_client_basic_CR2008");
                Globals.log.Debug("New report path: " + strReport);
            }

            // The subreport is imported under strFileName into the new section;
            // mgGetAllParameterFieldData later matches this name against the parameter's
            // ReportName.
            crReportClientDocument.SubreportController.ImportSubreport(strFileName, strReport, crSection);

            // Record group index for this subreport. Use in mgGetGroupIdByReportName
            if (!Globals.subReportToGroupIdMap.ContainsKey(strFileName))
            {
                // Reached only for a file name not yet in the map, so importing the same file
                // again keeps the group index of its first import.
                Globals.log.Debug("Add to map:  [" + strFileName + "][" + iGroupIndex + "]");
                Globals.subReportToGroupIdMap.Add(strFileName, iGroupIndex);
            }

            // Formatting below targets the last section of Areas[2], read through the engine-side
            // ReportDefinition rather than the client document used for the insert.
            iSelectedSectionNum = Globals.crReportDocument.ReportDefinition.Areas[2].Sections.Count - 1;

            // Only the value 1 adds the page break; any other value, e.g. 0 or 2, leaves the
            // section flowing after the previous one.
            if (iNewPage == 1)
            {
                Globals.log.Debug("Add page break");
                Globals.crReportDocument.ReportDefinition.Areas[2].Sections[iSelectedSectionNum].SectionFormat.EnableNewPageBefore = true;
                Globals.crReportDocument.ReportDefinition.Areas[2].Sections[iSelectedSectionNum].SectionFormat.EnableKeepTogether = true;
            }
            // The section was created empty, so the imported subreport is object 0 and gets the
            // page-break and alignment settings.
            Globals.crReportDocument.ReportDefinition.Areas[2].Sections[iSelectedSectionNum].ReportObjects[0].ObjectFormat.EnableCloseAtPageBreak = true;
            Globals.crReportDocument.ReportDefinition.Areas[2].Sections[iSelectedSectionNum].ReportObjects[0].ObjectFormat.EnableKeepTogether = true;
            Globals.crReportDocument.ReportDefinition.Areas[2].Sections[iSelectedSectionNum].ReportObjects[0].ObjectFormat.HorizontalAlignment = Alignment.LeftAlign;

            // Update the texts
            crSections = Globals.crReportDocument.ReportDefinition.Sections;
            // Scans every section for a text object named index plus the current number, e.g.
            // index3 for the third subreport, and sets its text to 3.Title; break leaves only the
            // inner loop, so later sections are still scanned.
            for (int i = 0; i < crSections.Count; i++)
            {
                crSection1 = crSections[i];
                crReportObjects = crSection1.ReportObjects;
                for (int index = 0; index < crReportObjects.Count; index++)
                {
                    crReportObject = crReportObjects[index];
                    if (crReportObject.Kind == ReportObjectKind.TextObject &&
                        crReportObject.Name.Equals("index" + Globals.iSubReportIndex))
                    {
                        crTextObject = (TextObject)crReportObject;
                        crTextObject.Text = Globals.iSubReportIndex + "." + strReportTitle;
                        Globals.log.Debug("Add title in index page: \"" + crTextObject.Text + "\" to crReportObject->Name");
                        break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            crException = e;
            // On failure the new section may already be in the report and the counter stays
            // raised.
            Globals.log.Error("mgAddSubReport failed", crException);
            return false;
        }
        return true;
    }

    /// \fn int mgGetFormulaFieldCount()
    /// \brief Count the formula fields of the subreports and the main report and remember them
    internal static int mgGetFormulaFieldCount()
    {
        // Entries are appended to DS_FormulaList, which only mgInitial clears.
        int iRet = 0;
        DS_FomulaNameDotNet ds_para = null;
        DS_FomulaNameDotNet tmpDS_para = null;
        int iFormulaFieldCount;
        Sections crSections = null;
        Section crSection = null;
        ReportObjects crReportObjects = null;
        ReportObject crReportObject = null;
        SubreportObject crSubreportObject = null;
        ReportDocument crReportDocument = null;
        Exception crException = null;

        Globals.log.Debug("===> Enter mgGetFormulaFieldCount()");
        iRet = 0;
        // Subreports are read first, then the main report; both passes add to iRet and to
        // DS_FormulaList.
        crSections = Globals.crReportDocument.ReportDefinition.Sections;
        try
        {
            // Get formula declared in subreports
            for (int i = 0; i < crSections.Count; i++)
            {
                crSection = crSections[i];
                crReportObjects = crSection.ReportObjects;
                for (int index = 0; index < crReportObjects.Count; index++)
                {
                    crReportObject = crReportObjects[index];

                    // Each subreport object is opened by name, and every formula it declares is
                    // recorded with that subreport name for mgSetFormulaField.
                    if (crReportObject.Kind == ReportObjectKind.SubreportObject)
                    {
                        crSubreportObject = (SubreportObject)crReportObject;
                        crReportDocument = crSubreportObject.OpenSubreport(crSubreportObject.SubreportName);
                        iFormulaFieldCount = crReportDocument.DataDefinition.FormulaFields.Count;
                        Globals.log.Debug("FormulaFieldCount (" + crSubreportObject.SubreportName + "):" + iFormulaFieldCount);
                        iRet += iFormulaFieldCount;

                        // Keep track of these formula field
                        for (int findex = 0; findex < iFormulaFieldCount; findex++)
                        {
                            ds_para = new DS_FomulaNameDotNet();
                            ds_para.strName = crReportDocument.DataDefinition.FormulaFields[findex].Name;
                            ds_para.strSubReportName = crSubreportObject.SubreportName;
                            Globals.log.Debug("\tFound formula: " + ds_para.strName);
                            Globals.DS_FormulaList.Add(ds_para);
                        }
                        crReportDocument.Close();
                    }
                }
            }
        }
        catch (Exception e)
        {
            crException = e;
            Globals.log.Error("Perform subreport report's formula failed", crException);
            // On failure -1 is returned; DS_FormulaList may keep entries from subreports read
            // before the error, and iTotalFormulaCount keeps its old value.
            return -1;
        }

        try
        {
            // 從crReportDocument抓出formula field總個數，跟parameter field一樣使用ReportDocument
            // Get formula declared in main report
            Globals.log.Debug("FormulaFieldCount (N/A):" + Globals.crReportDocument.DataDefinition.FormulaFields.Count);
            // With two subreports holding 3 and 2 formulas and a main report holding 4, iRet ends
            // at 9 and DS_FormulaList gains nine entries.
            iRet += Globals.crReportDocument.DataDefinition.FormulaFields.Count;
            for (int i = 0; i < Globals.crReportDocument.DataDefinition.FormulaFields.Count; i++)
            {
                tmpDS_para = new DS_FomulaNameDotNet();
                tmpDS_para.strName = Globals.crReportDocument.DataDefinition.FormulaFields[i].Name;
                // An empty subreport name marks a main report formula; mgSetFormulaField tests for
                // exactly this value.
                tmpDS_para.strSubReportName = "";
                Globals.log.Debug("\tFound formula: " + tmpDS_para.strName);
                Globals.DS_FormulaList.Add(tmpDS_para);
            }
            Globals.log.Debug("Total FormulaFieldCount:" + iRet);
            // Stored only after both passes succeed, for mgGetFormulaTotalCount.
            Globals.iTotalFormulaCount = iRet;
            return iRet;
        }
        catch (Exception e)
        {
            crException = e;
            Globals.log.Error("Perform main report's formula failed", crException);
        }

        // Reached only when the main report pass fails.
        return -1;
    }

    /// \fn int mgGetParameterFieldCount()
    /// \brief Return the number of parameter fields in the report
    internal static int mgGetParameterFieldCount()
    {
        int iRet;
        Exception crException = null;
        Globals.log.Debug("===> Enter mgGetParameterFieldCount()");

        iRet = 0;
        try
        {
            iRet = Globals.crReportDocument.ParameterFields.Count;
            return iRet;
        }
        catch (Exception e)
        {
            crException = e;
            Globals.log.Error("Get ParameterFields.Count failed", crException);
        }
        // -1 tells failure apart from a report that has no parameters, which returns 0.
        return -1;
    }

    /// \fn bool mgAddParameterField(sbyte* szName, int iValueType, char* szValue, int iGroupIndex)
    /// \brief Set a parameter on the main report (group 0) or on the subreport of the given group
    internal static unsafe bool mgAddParameterField(sbyte* szName, int iValueType, char* szValue, int iGroupIndex)
    {
        Globals.log.Debug("===> Enter mgAddParameterField()");
        string strKey = new string(szName);
        int iIndex;

        string strValue = new string(szValue);
        Globals.log.Debug("Parameter strKey  : " + strKey);
        Globals.log.Debug("Parameter strValue: " + strValue);
        Globals.log.Debug("iGroupIndex: " + iGroupIndex);

        // Set parameter to main report
        if (iGroupIndex == 0)
        {
            // Group 0 means the main report, so the value is set without a subreport name.
            Globals.log.Debug("2 SetParameterValue (" + strKey + ")(" + strValue + ") to main report");
            Globals.crReportDocument.SetParameterValue(strKey, strValue);

            // 由於共用到paraField導致所有的subpage的報表印出來都一樣，所以需要多設定一次
            if (strKey == "DateFrom" || strKey == "DateTo" || strKey == "ID_REPORT_TITLE" ||
                strKey == "ID_REPORT_DESCRIPTION" || strKey == "ID_RPT_IssueUser" || strKey == "ID_RPT_IsUsingCalendarDay")
            {
                // For the six listed keys the value is also set on each subreport entry of that
                // name in DS_ParaList; e.g. DateFrom found in two subreports gets three
                // SetParameterValue calls in all.
                for (iIndex = 0; iIndex < Globals.DS_ParaList.Count; iIndex++)
                {
                    // Entries with an empty subreport name belong to the main report and were
                    // already set above.
                    if (Globals.DS_ParaList[iIndex].strName == strKey &&
                        Globals.DS_ParaList[iIndex].strSubReportName.Length != 0)
                    {
                        // Set parameter to sub report
                        Globals.log.Debug("3 SetParameterValue (" + strKey + ")(" + strValue + ") to strSubReport which name is :" + Globals.DS_ParaList[iIndex].strSubReportName);
                        Globals.crReportDocument.SetParameterValue(strKey, strValue, Globals.DS_ParaList[iIndex].strSubReportName);
                    }
                }
            }

            return true;
        }

        // Set parameter to subreport
        for (iIndex = 0; iIndex < Globals.DS_ParaList.Count; iIndex++)
        {
            // Check that key is exist in group N
            if (Globals.DS_ParaList[iIndex].strName == strKey && Globals.DS_ParaList[iIndex].iGroupIndex == iGroupIndex)
            {
                // Set parameter to sub report
                Globals.log.Debug("1 SetParameterValue (" + strKey + ")(" + strValue + ") to strSubReport which name is :" + Globals.DS_ParaList[iIndex].strSubReportName);
                // Only the first entry matching both name and group is set, then the loop stops; a
                // key with no match in that group is ignored and true is still returned.
                Globals.crReportDocument.SetParameterValue(strKey, strValue, Globals.DS_ParaList[iIndex].strSubReportName);
                break;
            }
        }

        return true;
    }

    /// \fn int mgGetAllParameterFieldData()
    /// \brief Collect name, subreport and group of every parameter field; returns the list size
    internal static int mgGetAllParameterFieldData()
    {
        Globals.log.Debug("===> Enter mgGetAllParameterFieldData()");
        DS_ParaNameDotNet ds_para = null;
        // Entries are appended; only mgInitial clears DS_ParaList, so repeated calls add the
        // fields again.
        ParameterFields crParameterFields = Globals.crReportDocument.ParameterFields;

        for (int iIndex = 0; iIndex < crParameterFields.Count; iIndex++)
        {
            ds_para = new DS_ParaNameDotNet();
            ds_para.strName = crParameterFields[iIndex].ParameterFieldName;
            string t_strSubReportName = crParameterFields[iIndex].ReportName;
            ds_para.strSubReportName = t_strSubReportName;
            // The parameter's ReportName is looked up among the file names recorded by
            // mgAddSubReport; any name not in the map gets -1, so mgAddParameterField never
            // matches it for a group above 0.
            if (Globals.subReportToGroupIdMap.ContainsKey(t_strSubReportName))
            {
                ds_para.iGroupIndex = (int)Globals.subReportToGroupIdMap[crParameterFields[iIndex].ReportName];
            }
            else
            {
                ds_para.iGroupIndex = -1;
            }
            Globals.log.Debug("Found key: " + ds_para.strName
                + "@" + ds_para.strSubReportName + ",iGroupIndex = " + ds_para.iGroupIndex);
            Globals.DS_ParaList.Add(ds_para);
        }

        // The count covers every entry added since the last mgInitial, not only those added by
        // this call.
        return Globals.DS_ParaList.Count;
    }

    /// \fn bool mgHasMoreParameter(int index)
    /// \brief TRUE if index is a valid entry in the parameter list
    internal static bool mgHasMoreParameter(int index)
    {
        // With three entries, index 2 returns true and index 3 returns false, so callers can walk
        // indexes from 0 until false.
        if ((index + 1) > Globals.DS_ParaList.Count)
            return false;
        return true;
    }

    /// \fn int mgGetGroupIdByReportName(sbyte* szSubReportName)
    /// \brief Returns the report group from subreport name
    internal static unsafe int mgGetGroupIdByReportName(sbyte* szSubReportName)
    {
        Globals.log.Debug("===> Enter mgGetGroupIdByReportName()");
        string strSubReportName = new string(szSubReportName);
        Globals.log.Debug("strSubReportName = " + strSubReportName);
        // The Hashtable indexer yields null for a missing key and the unboxing cast then throws,
        // so only names recorded by mgAddSubReport can be looked up.
        int iGroupId = (int)Globals.subReportToGroupIdMap[strSubReportName];
        Globals.log.Debug("SubReport:" + strSubReportName + ", iGroupId:" + iGroupId);
        return iGroupId;
    }

    /// \fn bool mgCloseReport()
    /// \brief Close the loaded report
    internal static bool mgCloseReport()
    {
        Globals.log.Debug("===> Enter mgCloseReport()");
        // The document stays allocated and can load another report; only mgUnInitial disposes it.
        Globals.crReportDocument.Close();
        return true;
    }

    /// \fn bool mgDiscardSavedData()
    /// \brief Refresh the report data
    internal static bool mgDiscardSavedData()
    {
        // Refresh is called on the main document only, and true is returned without checking any
        // result.
        Globals.crReportDocument.Refresh();
        return true;
    }

    /// \fn bool mgSetFormulaField(sbyte* szName, char* szValue)
    /// \brief Set a formula field in the main report or in the subreport that declares it
    internal static unsafe bool mgSetFormulaField(sbyte* szName, char* szValue)
    {
        int iIndex = 0;
        Globals.log.Debug("===> Enter mgSetFormulaField()");

        string strKey = new string(szName);
        string strValue = new string(szValue);
        Globals.log.Debug("Formula strKey  : " + strKey);
        Globals.log.Debug("Formula strValue: " + strValue);
        iIndex = 0;
        string strReportName = null;
        ReportDocument subReportDocument = null;
        try
        {
            // Every list entry with the name is set, not only the first, so a formula name used in
            // the main report and in a subreport gets the value in each.
            for (iIndex = 0; iIndex < Globals.DS_FormulaList.Count; iIndex++)
            {
                if (Globals.DS_FormulaList[iIndex].strName == strKey)
                {
                    if (Globals.DS_FormulaList[iIndex].strSubReportName == "")
                    { // 主報表
                        // Text replaces the formula's source, so strValue must be valid formula
                        // syntax for the field.
                        Globals.crReportDocument.DataDefinition.FormulaFields[strKey].Text = strValue;
                        Globals.log.Debug("Set FormulaFields[\"" + strKey + "\"] successfully");
                    }
                    else
                    {
                        // 子報表
                        strReportName = Globals.DS_FormulaList[iIndex].strSubReportName;
                        // The subreport is opened by the name recorded in mgGetFormulaFieldCount,
                        // changed, then closed again.
                        subReportDocument = Globals.crReportDocument.OpenSubreport(strReportName);
                        subReportDocument.DataDefinition.FormulaFields[strKey].Text = strValue;
                        subReportDocument.Close();
                        Globals.log.Debug("Set FormulaFields[\"" + strKey + "\"] to \"" + strReportName + "\" successfully");
                    }
                }
            }
        }
        catch (Exception)
        {
            // iIndex still points at the entry being set when the error occurred, which picks the
            // message; the first failure ends the loop, leaving later matching entries unset.
            if (Globals.DS_FormulaList[iIndex].strSubReportName == "")
            { // 主報表
                Globals.log.Error("Set FormulaFields[\"" + strKey + "\"] failed");
            }
            else
            {
                // 子報表
                Globals.log.Error("Set FormulaFields[\"" + strKey + "\"] to \"" + strReportName + "\" failed");
            }
            return false;
        }
        return true;
    }

    /// \fn bool mgHasMoreFormula(int index)
    /// \brief TRUE if index is a valid entry in the formula fields list
    internal static bool mgHasMoreFormula(int index)
    {
        // Same check as mgHasMoreParameter but against DS_FormulaList; with four formulas, index 3
        // returns true and index 4 returns false.
        if ((index + 1) > Globals.DS_FormulaList.Count)
            return false;
        return true;
    }
}
