namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    // Declared in no part: the resource type names CmdHandler_Inventory_Export compares with
    // (the same strings the inventory handlers use).
    public static class ResourcetypeDef
    {
        public const string RESOURCETYPE_USER = "UserResource";
    }
}
