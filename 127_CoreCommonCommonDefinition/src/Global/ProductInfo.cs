namespace Core.Common.CommonDefinition.Global
{
    /// <summary>
    ///  The ProductInfo is used to ask TMCM to find specific agent with provided product info(type+pluginFuncId)
    /// </summary>
    public class ProductInfo
    {
        public const int ProductType = 15;
        public const int ProductPluginID = 9;

    }

    /// <summary>
    /// Same plugin ID as ProductInfo but a different product type, used for the Mac agent variant.
    /// </summary>
    public class ProductInfoMac
    {
        public const int ProductType = 31001;
        public const int ProductPluginID = 9;
    }

}
