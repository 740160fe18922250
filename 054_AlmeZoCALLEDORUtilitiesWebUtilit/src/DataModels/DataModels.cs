/*
 * Data contracts for the log search web API: data view trees, product trees, product types with
 * their managed servers, and time ranges. Each *Response type pairs a Data payload with a
 * GeneralMeta status block. ProductTreeNode holds the node as loaded from storage, and
 * ConvertToResponseNode turns it into the string-based ProductTreeNodeResponse that is sent to
 * clients. Tree shapes are built by nesting Child lists of the same or a response type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPILogSearchUtility.DataModels
{
    //--------------------------------------------------------------------
    //Log Search
    //--------------------------------------------------------------------
    public class GeneralMeta
    {
        /// <summary>
        /// Status block attached to every response in this file; SavedFilterResource obtains it
        /// from ReturnCodeUtility.CreateMeta and serializes it either inside a response or on its
        /// own.
        /// </summary>
        public string Result { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }
    //--------------------------------------------------------------------
    //DataView
    //--------------------------------------------------------------------
    public class DataViewNode
    {
        /// <summary>
        /// All fields are strings, including the flags, so values reach the client exactly as they
        /// are set here with no numeric conversion.
        /// </summary>
        public string ID { get; set; }
        public string Name { get; set; }
        public string IsSelected { get; set; }
        public string HasChild { get; set; }
        //in database, defaultEnableTimeRange = 0 or 1, it bool type
        public string EnableTimeRange { get; set; }
        //in database, defaultEnableProductScope = 0 or 1, it bool type
        public string EnableProductScope { get; set; }
        public string DefaultSort { get; set; }
        public string DefaultASC { get; set; }
        /// <summary>
        /// Child nests the same type, so a data view can hold sub-views to any depth; a leaf may
        /// leave it null.
        /// </summary>
        public List<DataViewNode> Child { get; set; }
    }

    public class DataViewResponse
    {
        public List<DataViewNode> Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
    //--------------------------------------------------------------------
    //Product Tree
    //--------------------------------------------------------------------
    //internal class
    public class ProductTreeNodeDictionary
    {
        //it is for later recursive search
        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<string, ProductTreeNode> dicNodes;
        /// <summary>
        /// Both fields carry JsonIgnore, so this holder never appears in serialized output;
        /// dicNodes maps a string key to a node, and rootNode is the starting node of that set.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ProductTreeNode rootNode;
    }
    //internal class
    public class ProductTreeNode
    {
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// nodeIndex and nodeIndexPath are copied unchanged into the response path only through
        /// nodeIndexPath; nodeIndex itself is not sent.
        /// </summary>
        public int nodeIndex { get; set; }
        public string nodeIndexPath { get; set; }
        /// <summary>
        /// Integer flag; ConvertToResponseNode treats only -1 as selected.
        /// </summary>
        public int IsSelected { get; set; }
        public int HasChild { get; set; }
        public int ProductType { get; set; }


        public int NodeType { get; set; }
        public string IconPath { get; set; }

        /// <summary>
        /// Neither bound is copied by ConvertToResponseNode, so these values stay server side.
        /// </summary>
        public long LeftIndex { get; set; }
        public long RightIndex { get; set; }
        //from DB and data gateway and prepare to data from respond
        public string ParentGuid { get; set; }
        /// <summary>
        /// Child is not carried over by ConvertToResponseNode; callers that need children must
        /// convert each one themselves.
        /// </summary>
        public List<ProductTreeNode> Child { get; set; }
        /// <summary>
        /// Builds a flat response node: ID, Name, nodeIndexPath and NodeType are copied, the
        /// integer flags become strings, and the icon path is added only for some node types.
        /// FullPathName is left null here.
        /// </summary>
        public ProductTreeNodeResponse ConvertToResponseNode(string strIconRootPath)
        {
            var resNode = new ProductTreeNodeResponse();
            resNode.ID = this.ID;
            resNode.Name = this.Name;
            resNode.nodeIndexPath = this.nodeIndexPath;
            resNode.NodeType = this.NodeType;
            // Selection collapses to two values: -1 stays "-1", and every other number, for
            // example 1 or 2, becomes "0".
            if (this.IsSelected == -1)
            {
                resNode.IsSelected = "-1";
            }
            else
            {
                resNode.IsSelected = "0";
            }
            // HasChild keeps its number as a decimal string, so 3 becomes "3" rather than being
            // reduced to a 0/1 flag.
            resNode.HasChild = string.Format("{0}", this.HasChild);
            // Nodes with NodeType 1 get no Icon, so it stays null. For any other type the root is
            // joined by plain concatenation, so "/img/" plus "a.png" gives "/img/a.png" and a
            // missing separator is not added.
            if (this.NodeType != 1)
            {
                resNode.Icon = strIconRootPath + this.IconPath;
            }
            return resNode;
        }
    }
    //It is response for TCE rest API
    public class ProductTreeNodeResponse
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string FullPathName { get; set; }
        public string nodeIndexPath { get; set; }
        public string IsSelected { get; set; }
        public string HasChild { get; set; }
        public string Icon { get; set; }
        public int NodeType { get; set; }
    }
    /// <summary>
    /// Root-layer node that adds one level of children; those children are plain response nodes
    /// with no Child list of their own.
    /// </summary>
    public class ProductTreeRootLayerNodeResponse: ProductTreeNodeResponse
    {
        public List<ProductTreeNodeResponse> Child { get; set; }
    }
    public class SelectedProductNode
    {
        public string ParentID { get; set; }
        public string IsSelected { get; set; }
        public string HasChild { get; set; }
    }
    public class ProductTreeRootLayerData
    {
        public List<ProductTreeRootLayerNodeResponse> TreeRoot { get; set; }
        /// <summary>
        /// Selected items keyed by a string, each recording its parent and its own selection and
        /// child flags.
        /// </summary>
        public Dictionary<string, SelectedProductNode> SelectedItems { get; set; }
    }
    public class ProductTreeRootLayerResponse
    {
        public ProductTreeRootLayerData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
    public class ProductTreeNoteData
    {
        public List<ProductTreeNodeResponse> Child { get; set; }
    }
    public class ProductTreeChildLayerResponse
    {
        public ProductTreeNoteData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

    // Product Type
    public class ProductTypeServerNode
    {
        public int ProductType { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
    }
    // Product Type
    public class ProductTypeServerNodeResponse
    {
        public string ID { get; set; }
        public string Name { get; set; }
        // -1 yes, 0 no
        public string IsSelected { get; set; }
    }
    public class ProductTypeNode
    {
        public string ID { get; set; }
        public string Name { get; set; }
        //-1 for yes, anything else means no
        public int IsSelected { get; set; }
    }
    public class ProductTypeManagedServer
    {
        public string ID { get; set; }
        public string Name { get; set; }
        //-1 for yes, anything else means no
        public string IsSelected { get; set; }
        public List<ProductTypeServerNodeResponse> Child { get; set; }
    }
    public class ProductTypeNodeResponse
    {
        public string ID { get; set; }
        public string Name { get; set; }
        //-1 for yes, anything else means no
        public string IsSelected { get; set; }
        //-1 for yes, anything else means no
        public string IsSelectedAllManagedServers { get; set; }
        /// <summary>
        /// A single object whose Child list holds the servers, rather than a list at this level.
        /// </summary>
        public ProductTypeManagedServer ManagedServers { get; set; }

    }
    public class ProductTypeResponseArray
    {
        public List<ProductTypeNodeResponse> ProductType { get; set; }
    }

    public class ProductTypeResponse
    {
        public ProductTypeResponseArray Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

    //--------------------------------------------------------------------
    //Time Range
    //--------------------------------------------------------------------
    public class TimeRangeNode
    {
        //res guid
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class TimeRangeValue
    {
        public string ID { get; set; }
        //from calculate
        public string Name { get; set; }
        //sql server format
        public string Begin { get; set; }
        /// <summary>
        /// Begin and End are kept as strings, not DateTime, so the format is fixed by whoever fills
        /// them.
        /// </summary>
        public string End { get; set; }
    }

    public class TimeRangeData
    {
        /// <summary>
        /// The default range carries concrete Begin and End values, while the TimeRanges list only
        /// gives IDs and names.
        /// </summary>
        public TimeRangeValue DefaultTimeRange { get; set; }
        public List<TimeRangeNode> TimeRanges { get; set; }
    }
    public class TimeRangeResponse
    {
        public TimeRangeData Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }
}
