/*
 * Models the result of loading a saved filter. LoadFilterOutputData bundles the filter's stored
 * settings in AllFilters, a result table, and the same filter as a Search_Request, all wrapped
 * with a GeneralMeta.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels
{
    public class AllFilters
    {
        public string SavedFilterGUID { get; set; }
        public string FilterName { get; set; }
        public System.Collections.Generic.List<DataViewNode> DataViews { get; set; }
        public AllFilterData_Product Product { get; set; }
        public TimeRangeData TimeRange { get; set; }
        public string HideAdvancedFilter { get; set; }
        /// <summary>
        /// Uses the request-side Search_AdvancedFilter, which holds chosen values, not the
        /// AdvancedFilter definitions.
        /// </summary>
        public System.Collections.Generic.List<Search_AdvancedFilter> AdvancedFilters { get; set; }
        public string RecordsPerPage { get; set; }
    }

    public class LoadFilterOutputData
    {
        public AllFilters Filters { get; set; }
        public LogSearchDataTable DataTable { get; set; }
        public Search_Request LogFilter { get; set; }
    }

    public class LoadFilterOutputRoot
    {
        public LoadFilterOutputData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
}
