/*
 * Zero-based positions 0 to 7 for eight pieces of node information.
 */
namespace AlmeZo.TMCM.Utilities.WebUtilities
{
    public enum NodeInfoIndex
    {
        NodeType = 0,
        BravibexChain = 1,
        NodeID = 2,
        MenuID = 3,
        ProductID = 4,
        EntityID = 5,
        MenuVersion = 6,
        TreeView = 7,
    }
}
