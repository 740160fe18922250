using System.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels
{
    /// <summary>
    ///  This class is created to set common information for Meta.
    /// </summary>
    public class GeneralMeta
    {
        /// <summary>
        /// Result, ErrorCode and ErrorMsg are kept as plain strings, so comparisons against them
        /// are textual.
        /// </summary>
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }

    /// <summary>
    /// This class is created to set common information for Response from server side.
    /// Set Data according to specific Response, i.e. once there is special information in Respond.
    /// </summary>
    public class GeneralResponse
    {
        /// <summary>
        /// Typed as object, so after deserialization it is whatever raw JSON form the serializer
        /// produces and must be converted by the caller.
        /// </summary>
        public object Data { get; set; }

        public GeneralMeta Meta { get; set; }
    }
}
