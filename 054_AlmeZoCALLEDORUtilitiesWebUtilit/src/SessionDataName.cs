namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility
{
    /// <summary>
    /// Shared session key names; pages that read the same product data use the same key so the data
    /// is loaded once.
    /// </summary>
    public class SessionDataName
    {

        /// <summary>
        /// Some pages used the same datas about product tree
        /// For avoid redundant loading they have to register same key.
        /// </summary>
        public static readonly string ProductTreeNodes = "ProductTreeNodes";

        public static readonly string ProductTypeInfo = "ProductTypeInfo";

        public static readonly string ProductTypeNodeListInfo = "ProductTypeNodeListInfo";

        /// <summary>
        /// Kept apart from ProductTreeNodes so the two trees never overwrite each other in session.
        /// </summary>
        public static readonly string ProductTreeNodesNoACL = "ProductTreeNodesNoACL";
    }
}
