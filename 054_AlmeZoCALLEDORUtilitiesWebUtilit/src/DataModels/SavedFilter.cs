/*
 * Models saved filters and the messages for listing, requesting and saving them; each response
 * pairs its data with a GeneralMeta.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels
{
    public class SavedFilter
    {
        public string FilterID { get; set; }
        public string FilterName { get; set; }
        public string FilterType { get; set; }
        public string CreatorName { get; set; }
    }

    /// <summary>
    /// MyQueryFilter derives from SavedFilter, so it can be stored in the SavedFilter list.
    /// </summary>
    public class MyQueryFilter: SavedFilter
    {
        public string Shared { get; set; }
    }

    public class SavedFiltersData
    {
        /// <summary>
        /// A public field, not a property, initialized to an empty list, so it is never null on a
        /// new instance unless reassigned.
        /// </summary>
        public List<SavedFilter> SavedFilter = new System.Collections.Generic.List<SavedFilter>();
    }

    public class SavedFiltersResponse
    {
        public SavedFiltersData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

    public class SimpleInput
    {
        public string FilterID { get; set; }
    }

    public class SimpleInputRootObject
    {
        public SimpleInput param { get; set; }
    }

    public class SaveSavedFilterData
    {
        public string FilterID { get; set; }
        public string FilterName { get; set; }
    }

    public class SaveSavedFilterResponse
    {
        public SaveSavedFilterData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
}
