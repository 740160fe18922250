/*
 * Models the full set of filter choices returned at once: data views, product selection, time
 * range, page size and a default data view ID, wrapped with a GeneralMeta.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels
{
    public class AllFilterData_Product
    {
        /// <summary>
        /// Product choices can be given as a tree or as a list of product types.
        /// </summary>
        public string SelectedType { get; set; }
        public ProductTreeRootLayerData ProductTree { get; set; }
        public System.Collections.Generic.List<ProductTypeNodeResponse> ProductType { get; set; }
    }

    public class AllFilterData
    {
        public System.Collections.Generic.List<DataViewNode> DataViews { get; set; }
        public AllFilterData_Product Product { get; set; }
        public TimeRangeData TimeRange { get; set; }
        public string RecordsPerPage { get; set; }
        public string DefaultDataviewID { get; set; }
    }

    public class AllFiltersResponse
    {
        public AllFilterData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

}
