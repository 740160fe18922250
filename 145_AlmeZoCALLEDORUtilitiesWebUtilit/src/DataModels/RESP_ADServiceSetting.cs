namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels
{
    /// <summary>
    /// Response for ADServerSetting Get or Save
    /// The data object will be following the setting in 'AD Service Setting' for server side.
    /// </summary>
    public class RESP_ADServiceSetting
    {
        /// <summary>
        /// Unlike GeneralResponse, Data is strongly typed here, so deserialization yields
        /// ADServiceSettings directly.
        /// </summary>
        public ADServiceSettings Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
}
