using System;
using System.IO;
using System.Collections.Generic;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using log4net;
using log4net.Config;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    //
    // Summary:
    //     Create a Content Data Factory object to organize the content data
    //
    public class ReportContentFactory
    {
        //
        // Summary:
        //     Create a Content Data Factory
        //
        // Remarks:
        //     This constructor indicate that will NOT using argument DateTime both
        //     date from and date to
        //
        // Parameters:
        //   tmpid:
        //     Report Template ID
        public ReportContentFactory(IConnectionString connstr, string tmpid, string strExportDir)
        {
            InitLog4net();
            m_iConnStr = connstr;
            m_TemplateID = tmpid;
            TemplateWrapper tmpWrapper = new TemplateWrapper(connstr);
            m_Template = tmpWrapper.GetTemplate(m_TemplateID);
            m_strRptDir = strExportDir;
            // With no range given, the window is today from midnight to the next midnight.
            m_ActuralDateFromForUnit = m_DateFrom = DateTime.Today;
            m_DateTo = m_DateFrom.AddDays(1);
        }
        //
        // Summary:
        //     Create a Content Data Factory
        //
        // Parameters:
        //   tmpid:
        //     Report Template ID
        //
        //   from:
        //     Report data date from
        //
        //   to:
        //     Report data date to
        public ReportContentFactory(IConnectionString connstr, string tmpid, string strExportDir, DateTime from, DateTime to, bool useCalendarDay)
        {
            InitLog4net();
            m_iConnStr = connstr;
            m_TemplateID = tmpid;
            TemplateWrapper tmpWrapper = new TemplateWrapper(m_iConnStr);
            m_Template = tmpWrapper.GetTemplate(m_TemplateID);
            m_strRptDir = strExportDir;
            ConculateDataRange(from, to, useCalendarDay);
        }
        //
        // Summary:
        //     Create a Content Data Factory. export to default folder
        //
        // Parameters:
        //   tmpid:
        //     Report Template ID
        public ReportContentFactory(IConnectionString connstr, string tmpid)
        {
            InitLog4net();
            m_iConnStr = connstr;
            m_TemplateID = tmpid;
            TemplateWrapper tmpWrapper = new TemplateWrapper(m_iConnStr);
            m_Template = tmpWrapper.GetTemplate(m_TemplateID);
            IntiForlderInfo();
            m_ActuralDateFromForUnit = m_DateFrom = DateTime.Today;
            m_DateTo = m_DateFrom.AddDays(1);
        }
        private void InitLog4net()
        {
            XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation()));
        }

        /// <summary>
        /// The end is pulled back one millisecond so an inclusive query stops just before the next
        /// boundary; with calendar days a day is added first, so "to" 3/5 00:00 becomes 3/5
        /// 23:59:59.999.
        /// </summary>
        private void ConculateDataRange(DateTime from, DateTime to, Boolean isusecalendar)
        {
            m_logger.Debug(string.Format("[TemplateID:{0}] ConculateDataRange():, Data range is from {1} to {2} , IsUsingCalendarDay={3}", m_TemplateID, from.ToString(), to.ToString(), isusecalendar.ToString()));
            m_DateFrom = from;
            m_ActuralDateFromForUnit = from;
            m_DateTo = to;
            if (isusecalendar)
            {
                m_DateTo = m_DateTo.AddDays(1);
            }
            m_DateTo = m_DateTo.AddMilliseconds(-1);
        }
        //
        // Summary:
        //     Get content from specify a priority
        //
        // Parameters:
        //   priority:
        //     The content priority
        //
        // Returns:
        //     Return a ContentData Get from
        public ContentData GetContentData(string priority)
        {
            m_logger.Debug(string.Format("[TemplateID:{0}] GetContentData(): read unit from Template.GetUnitAt(), Priority={1}", m_TemplateID, priority));
            // Priority is 1-based for the template but the exported document files are numbered
            // from 0, so priority 1 reads "_doc_0.xml".
            ContentUnit unit = m_Template.GetUnitAt(int.Parse(priority));
            int index = int.Parse(priority) - 1;
            m_logger.Debug(string.Format("[TemplateID:{0}] Unit name={1} Unit type={2}", m_TemplateID, unit.Title, unit.MyType.ToString()));
            // An empty path comes back when the document file does not exist; the reader is still
            // built with it.
            string docPath = FormatDocPath(index.ToString());
            m_logger.Debug(string.Format("[TemplateID:{0}] Call ConetentReader(), Document path = {1}", m_TemplateID, docPath));
            m_XmlReader = new ContentReader(docPath, unit);
            return m_XmlReader.MyContentData;
        }
        //
        // Summary:
        //     Read unit name only
        //
        // Parameters:
        //   priority:
        //     unit priority
        //
        // Returns:
        //     Name of the specify unit
        public string UnitNameAt(string priority)
        {
            ContentUnit unit = m_Template.GetUnitAt(int.Parse(priority));
            return unit.Title;
        }
        //
        // Summary:
        //     Read unit's TYPE
        //
        // Parameters:
        //   priority:
        //     Unit priority
        //
        // Returns:
        //     Unit Type
        public ContentType UnitTypeAt(string priority)
        {
            ContentUnit unit = m_Template.GetUnitAt(int.Parse(priority));
            return unit.MyType;
        }
        //
        // Summary:
        //     read out a unit
        //
        // Parameters:
        //   priority:
        //
        // Returns:
        //     Get a unit at priority
        public ContentUnit UnitAt(string priority)
        {
            return m_Template.GetUnitAt(int.Parse(priority));
        }
        //
        // Summary:
        //     Get Total UnitCount
        public int TotalUnitCount
        {
            get
            {
                return m_Template.UnitCount;
            }
        }
        //
        // Summary:
        //     Get report data content for multi unit
        //
        // Returns:
        //     Return a collection of Content Data
        public List<ContentData> GetContentData()
        {
            List<ContentData> list = new List<ContentData>();
            // Priorities run 1..UnitCount, matching the 1-based lookup in GetContentData.
            for (int i = 0; i < this.m_Template.UnitCount; i++)
            {
                int priority = i + 1;
                list.Add(GetContentData(priority.ToString()));
            }
            return list;
        }
        //
        // Summary:
        //     format doc path
        //
        // Returns:
        //     path of the document
        private string FormatDocPath(string index)
        {
            // The export directory must already end with a path separator, since the parts are
            // joined without one.
            string docPath = m_strRptDir + m_TemplateID + "_doc_" + index + ".xml";
            if (!File.Exists(docPath))
            {
                return string.Empty;
            }
            return docPath;
        }
        //
        // Summary:
        //     Initialize foler info. k
        private void IntiForlderInfo()
        {
            string exportDir = ReportUtility.GetReportExportDirectory();
            m_strRptDir = exportDir + m_TemplateID + "\\";
        }

        public System.Xml.XmlDocument GetTemplateLayout()
        {
            System.Xml.XmlDocument temLayout = new System.Xml.XmlDocument();
            // A null resolver stops the layout XML from loading external entities or DTDs.
            temLayout.XmlResolver = null;
            temLayout.LoadXml(this.m_Template.Layout.GenerateTemplateLayoutDoc());
            return temLayout;
        }
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ReportContentFactory));
        #region Member
        private string m_TemplateID;
        private string m_strRptDir;
        private Template m_Template;
        private ContentReader m_XmlReader;
        private DateTime m_DateFrom;
        private DateTime m_DateTo;
        private DateTime m_ActuralDateFromForUnit; //only for unit
        private IConnectionString m_iConnStr;
        #endregion
    }
}
