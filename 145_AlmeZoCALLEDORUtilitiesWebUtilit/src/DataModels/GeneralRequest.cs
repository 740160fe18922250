namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels
{
    /// <summary>
    /// This class is created to set common request
    /// Set param according to specific request.
    /// </summary>
    public class GeneralRequest
    {
        /// <summary>
        /// Holds any request-specific payload as object, so its serialized shape is set entirely by
        /// whatever the caller assigns here.
        /// </summary>
        public object param { get; set; }
    }
}
