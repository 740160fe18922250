using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
    /// <summary>
    /// hold information of a node
    /// customer could access the node information by NodeType and NodeID
    /// </summary>
    public class CALLEDORNodeInfo
    {
        /// <summary>
        /// node's type, menu/folder/item/report
        /// </summary>
        private eNode_Type m_nodeType;
        /// <summary>
        /// menu's information for authorization
        /// please refer to authentication with MCP
        /// bravibexChain[0]: productID
        /// bravibexChain[1]: MenuID
        /// bravibexChain[2]: MenuVersion
        /// bravibexChain[3]: ItemID
        /// </summary>
        private string m_bravibexChain;
        /// <summary>
        /// node's id(guid string), exp. {2BE00ED3-A6A8-4338-8EB7-A5C34B04BE6B}
        /// </summary>
        private string m_nodeID;
        /// <summary>
        /// These five fields and the bravibexChain string are never compared or parsed against each
        /// other, so menuID, productID and menuVersion can disagree with the parts of bravibexChain.
        /// </summary>
        private int m_menuID;
        private string m_productID;
        private string m_entityID;
        private string m_menuVersion;
        /// <summary>
        /// Only NodeType and NodeID are exposed; bravibexChain, menu, product, entity, version and tree
        /// view values can be read only inside this class.
        /// </summary>
        private int m_treeView;

        /// <summary>
        /// node's type, menu/folder/item/report
        /// </summary>
        public eNode_Type NodeType
        {
            get
            {
                return this.m_nodeType;
            }
        }
        /// <summary>
        /// node's id(guid string)
        /// </summary>
        public string NodeID
        {
            get
            {
                return this.m_nodeID;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public CALLEDORNodeInfo(eNode_Type nodetype, string bravibexChain, string nodeID, int menuID, string productID, string entityID, string menuVersion, int treeViewType)
        {
            // Arguments are stored as given, with no null or format checks, so nodeID need not be
            // a GUID string and bravibexChain may be null or empty.
            this.m_nodeType = nodetype;
            this.m_bravibexChain = bravibexChain;
            this.m_nodeID = nodeID;
            this.m_menuID = menuID;
            this.m_productID = productID;
            this.m_entityID = entityID;
            this.m_menuVersion = menuVersion;
            this.m_treeView = treeViewType;
        }
    }
}
