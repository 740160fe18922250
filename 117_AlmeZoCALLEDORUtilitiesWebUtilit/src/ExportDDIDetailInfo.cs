/*
 * Holds the inputs for one export as read-only values: view, instance, report subscription and
 * issuer identifiers, a from/to date range kept as plain strings, and a top-count. The constructor
 * sets every field, and the properties only return them. Derived classes can also reach the
 * protected fields directly.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    //
    // Summary:
    //     Data store for the Db query result
    public class ExportDDIDetailInfo
    {
        /// <summary>
        /// Stores each argument exactly as given, with no checks or parsing. A null argument
        /// replaces the empty-string default of its field, so the matching property then returns
        /// null.
        /// </summary>
        public ExportDDIDetailInfo(string strViewID, string strInstID, string strReportID, string strIssuerGuid, string dateFrom, string dateTo, int iTopx)
        {
            m_ViewID = strViewID;
            m_InstID = strInstID;
            m_ReportID = strReportID;
            m_IssueGuid = strIssuerGuid;
            m_strDateFrom = dateFrom;
            m_strDateTo = dateTo;
            m_TopX = iTopx;
        }
        public string ViewID
        {
            get
            {
                return m_ViewID;
            }
        }
        //
        // Summary:
        //     Get InstanceID
        public string InstanceID
        {
            get
            {
                return m_InstID;
            }
        }
        //
        // Summary:
        //     Retrive the ReportSubmission ID
        public string ReportSubscriptionID
        {
            get
            {
                return m_ReportID;
            }
        }
        //
        // Summary:
        //     Get IssuerGUID
        public string IssuerGuid
        {
            get
            {
                return m_IssueGuid;
            }
        }
        //
        // Summary:
        //     Get Report DateFrom
        public string ReportDateFrom
        {
            get
            {
                return m_strDateFrom;
            }
        }
        //
        // Summary:
        //     Get Report DateTo
        public string ReportDateTo
        {
            get
            {
                return m_strDateTo;
            }
        }
        //
        // Summary:
        //     Get TopX
        public int TopX
        {
            get
            {
                return m_TopX;
            }
        }
        /// <summary>
        /// The fields are protected, so a derived class can change them after construction even
        /// though the public properties are read-only.
        /// </summary>
        protected int m_TopX;
        protected string m_InstID = string.Empty;
        protected string m_IssueGuid = string.Empty;
        protected string m_strDateFrom = string.Empty;
        protected string m_strDateTo = string.Empty;
        protected string m_ReportID = string.Empty;
        protected string m_ViewID = string.Empty;
    }
}
