/*
 * Report wrappers, each holding its items in a public Data list that starts empty rather than
 * null.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIProductDirectoryUtility.DataModels
{
    public class ChildCMReportList
    {
        public List<CMReport> Data = new List<CMReport>();
    }

    public class ChildCMReportItemList
    {
        public List<CMReportItem> Data = new List<CMReportItem>();
    }

    public class ViolationStatus
    {
        /// <summary>
        /// Unlike Data, this is a property with no initializer, so it starts as null.
        /// </summary>
        public string SummaryViewID { get; set; }
        public List<ViolationItem> Data = new List<ViolationItem>();
    }

    public class ComponentSummary
    {
        public List<ComponentSummaryItem> Data = new List<ComponentSummaryItem>();
    }
}
