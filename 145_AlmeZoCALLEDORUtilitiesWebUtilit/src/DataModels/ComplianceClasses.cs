using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels
{
    public class REQ_ComplianceCategory
    {
        public string Category { get; set; }

        /// <summary>
        /// Same -1 and 0 convention as REQ_Exceptions.IsGlobalException, but this one has no
        /// initializer and defaults to 0, meaning global.
        /// </summary>
        public int GlobalException { get; set; }

        /// <summary>
        /// dynamic, so the shape depends on the category; for data compliance it matches
        /// DLPComplianceIndicator.
        /// </summary>
        public dynamic ComplianceIndicator { get; set; }

        /// <summary>
        /// Alert levels are strings here but List&lt;int&gt; in ComplianceData, so values need
        /// converting between request and response.
        /// </summary>
        public List<string> AlertLevel { get; set; }

        public List<ExceptionLabel> Exceptions { get; set; }
    }

    /// <summary>
    /// Used for Data Compliance
    /// </summary>
    public class DLPComplianceIndicator
    {
        public int ToleranceInDays { get; set; }
        
        public int ToleranceInViolationCount { get; set; }
    }

    public class ExceptionData
    {
        public List<ExceptionLabel> Exceptions { get; set; }
    }

    public class ComplianceData
    {
        /// <summary>
        /// To determine whether the exception is global or not.
        /// <para/> -1 means it's single exception and 0 means global.
        /// </summary>
        public int GlobalException { get; set; }

        /// <summary>
        /// Use to record the user modified value of threshold and tolerance in Compliance Indicator page.
        /// </summary>
        public dynamic ComplianceIndicator { get; set; }

        public List<int> AlertLevel { get; set; }

        /// <summary>
        /// There are names like critical threat. But for login, they are 0, 1, 2, 3, 4... In the future, the value of login may subject to change.
        /// </summary>
        public List<int> CriticalThreatLabel { get; set; }

        public string CurrentUser { get; set; }

        public List<ExceptionLabel> Exceptions { get; set; }

    }

    /// <summary>
    /// To record if the exception is selected in UI, and what's it's detail.
    /// </summary>
    public class ExceptionLabel
    {
        /// <summary>
        /// True -> Editable
        /// False -> Not editable
        /// </summary>
        public bool IsSelect { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// [Domain Name]/[Product]. 
        /// </summary>
        public string Resource { get; set; }

        /// <summary>
        /// [DLP | vulnerability | login]_[Template | Report]
        /// Ex: DLP_Template
        /// </summary>
        public string Type { get; set; }

        public string Name { get; set; }

        public string AddBy { get; set; }

        public dynamic Criteria { get; set; }

        /// <summary>
        /// To determine whether the selected user is the actual user who uses this exception.
        /// <para/> -1 means no, 0 means yes.
        /// </summary>
        public int IsMyException { get; set; }
    }

    public class RESP_ExceptionData
    {
        public GeneralMeta Meta { get; set; }
        public ExceptionData Data { get; set; }
    }

    public class RESP_ComplianceData
    {
        public GeneralMeta Meta { get; set; }
        public ComplianceData Data { get; set; }
    }
}
