namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    /// <summary>
    /// TMCSS tree category type
    /// </summary>
    public enum TMCSSTreeType
    {
        /// <summary>
        /// Values are explicit and run from the top level of the tree down to a single version, so
        /// stored or compared numbers keep their order.
        /// </summary>
        Category = 0,
        SubCategory = 1,
        Vendor = 2,
        Application = 3,
        Version = 4
    }

    /// <summary>
    /// TMCSS node query option definition.
    /// </summary>
    public enum TMCSSTreeShowOption
    {
        /// <summary>
        /// Explicit numbers keep stored option values stable if members are added or reordered.
        /// </summary>
        DEFAULT = 0,
        SHOW_N_TO_M = 1
    }
}
