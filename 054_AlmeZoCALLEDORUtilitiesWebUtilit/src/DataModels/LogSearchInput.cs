/*
 * Models a log search request. Search_Request names the data view, saved-filter identity, product
 * selection, time range, advanced filter conditions, chosen columns, sorting and paging. All
 * fields are strings or string lists, including the paging and sort-direction values.
 */
using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels
{
    public class Search_TimeRange
    {
        public string ID { get; set; }
        /// <summary>
        /// Begin and End are kept as text; these types fix no date format.
        /// </summary>
        public string Begin { get; set; }
        public string End { get; set; }
    }

    public class Search_AdvancedFilter
    {
        public string FieldID { get; set; }
        public string FieldName { get; set; }
        public string OpID { get; set; }
        public string OpName { get; set; }
        /// <summary>
        /// Values is a list, so one condition can carry several operands.
        /// </summary>
        public System.Collections.Generic.List<string> Values { get; set; }
        public string MatchCondition { get; set; }
    }

    public class Search_Products
    {
        public string Type { get; set; }
        public string SelectedProductType { get; set; }
        public System.Collections.Generic.List<string> SelectedProduct { get; set; }
    }

    public class Search_Request
    {
        public string SavedFilterGUID { get; set; }
        public string FilterName { get; set; }
        public string DataView { get; set; }
        public Search_Products Products { get; set; }
        public Search_TimeRange TimeRange { get; set; }
        public string HideAdvancedFilter { get; set; }
        public System.Collections.Generic.List<Search_AdvancedFilter> AdvancedFilters { get; set; }
        public System.Collections.Generic.List<string> CustomizedColumns { get; set; }
        public string SortBy { get; set; }
        public string ASC { get; set; }
        /// <summary>
        /// BeginIndex and RecordsPerPage together pick a page; both are strings and must be parsed
        /// before any arithmetic.
        /// </summary>
        public string BeginIndex { get; set; }
        public string RecordsPerPage { get; set; }
        public string NewSearch { get; set; }
    }
}
