/*
 * Describes the advanced filters offered for one data view. AdvancedFiltersResponse wraps an
 * AdvancedFiltersData, which holds a DataViewID and a list of AdvancedFilter entries. Each entry
 * lists its operations, a value set, default values and optional range and regex validators. Every
 * scalar here is a string, so numeric bounds and flags arrive as text.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels
{
    public class FilterOperation
    {
        public string OpID { get; set; }
        public string OpName { get; set; }
        public string OperandType { get; set; }
        public string SelectMode { get; set; }
        public string DualOperandLabel { get; set; }
    }

    public class FilterValue
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class FilterRangeValidator
    {
        public string Type { get; set; }
        /// <summary>
        /// Min and Max are held as strings, so any numeric comparison needs parsing first.
        /// </summary>
        public string Min { get; set; }
        public string Max { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class FilterRegExValidator
    {
        public string RegEx { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class AdvancedFilter
    {
        public string FieldID { get; set; }
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        /// <summary>
        /// A string rather than a bool, so it holds text that a consumer must interpret.
        /// </summary>
        public string SelectOnlyOnce { get; set; }
        public System.Collections.Generic.List<FilterOperation> Operations { get; set; }
        public System.Collections.Generic.List<FilterValue> ValueSet { get; set; }
        public System.Collections.Generic.List<string> DefaultValues { get; set; }
        public FilterRangeValidator RangeValidator { get; set; }
        public FilterRegExValidator RegExValidator { get; set; }
    }

    public class AdvancedFiltersData
    {
        public string DataViewID { get; set; }
        public System.Collections.Generic.List<AdvancedFilter> AdvancedFilters { get; set; }
    }

    public class AdvancedFiltersResponse
    {
        public AdvancedFiltersData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

}
