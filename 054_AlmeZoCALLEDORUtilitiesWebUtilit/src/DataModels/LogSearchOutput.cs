/*
 * Models a log search result page. LogSearchDataTable carries counts, paging and sort state,
 * visible and hidden column lists, a two-level customized column tree and the rows, and
 * LogSearchResponse pairs it with a GeneralMeta.
 */
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels
{
    public class ColumnInfo
    {
        /// <summary>
        /// Lower-case property names, unlike the rest of these models.
        /// </summary>
        public string name { get; set; }
        public string title { get; set; }
    }

    public class CustomizedColumn
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string IsSelected { get; set; }
    }

    public class CustomizedColumnsData
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string IsSelected { get; set; }
        /// <summary>
        /// Child gives one level of nested columns; CustomizedColumn itself has no children.
        /// </summary>
        public System.Collections.Generic.List<CustomizedColumn> Child { get; set; }
    }

    public class LogSearchDataTable
    {
        public string LogDocGUID { get; set; }
        public string ViewID { get; set; }
        public string TotalCount { get; set; }
        public string BeginIndex { get; set; }
        public string ResponseRecordCount { get; set; }
        public string SortBy { get; set; }
        public string ASC { get; set; }
        public string HideAdvancedFilter { get; set; }
        public System.Collections.Generic.List<ColumnInfo> Columns { get; set; }
        public System.Collections.Generic.List<ColumnInfo> HiddenColumns { get; set; }
        public System.Collections.Generic.List<CustomizedColumnsData> CustomizedColumns { get; set; }
        /// <summary>
        /// Each record maps a column key to a ColumnValue, so a row can omit columns or carry ones
        /// not listed in Columns.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, ColumnValue>> Records { get; set; }
    }

    public class LogSearchResponse
    {
        public LogSearchDataTable Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
}
