/*
 * Plain request shapes: an outer object whose param carries a category, a function name and two
 * JSON objects for parameters and body.
 */
using Newtonsoft.Json.Linq;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.DataModels
{
    #region entry
    public class ApiDataModel
    {
        public string category { get; set; }
        public string function { get; set; }
        public JObject parameter { get; set; }
        public JObject body { get; set; }
    }

    public class ApiOuterDataModel
    {
        public ApiDataModel param { get; set; }
    }
    #endregion
}
