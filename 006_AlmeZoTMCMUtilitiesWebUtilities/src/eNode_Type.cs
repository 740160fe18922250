namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum eNode_Type
    {
        /// <summary>
        /// Same names and values as BravibexNodeType, member by member.
        /// </summary>
        Unknown_Node = 0,
        Product_Entity_Node = 1,
        Account_Entity_Node = 2,
        Domain_Entity_Node = 3,
        Cascading_Entity_Node = 4,
        Service_Entity_Node = 5,
        Cluster_Entity_Node = 6,
        Agent_Node = 7,
        Folder_Node = 8,
        BRAVIBEX_Node = 9,
        Temp_View_Node = 10,
        // The data-model types 045 (ACLProvider.MappingTypeFromUIToDM) returns.
        Product_Sort = 11, Domain = Domain_Entity_Node, Global = 12, TreeDomain_OSCE = 13, TreeDomain_System = 14, Product_Root = 15,
        // The name 025 (SingleSignOnUtility) gives a managed product's entity.
        eNode_EntityInst = Product_Entity_Node,
    }
}
