/*
 * Names the stored procedures and the column and parameter names for the CSS application tree and
 * the gray-software tree, and declares the models that hold one tree node. TMCSSDBModel describes
 * a CSS tree node together with the chain of parents above it. GraySWDBModel describes a
 * gray-software node with its vendor, and TMCSSParentNodeModel holds one entry of a parent chain.
 * Selectors are JSON arrays in every model, while ParentSelector in TMCSSDBModel is a plain
 * string.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Constants
{
    public class TMCSSTreeTableColumnsCollections
    {
        /// <summary>
        /// These are schema-qualified stored-procedure names, all in the OSCE_iAC schema.
        /// </summary>
        public const string SQL_SP_GET_NODE = "OSCE_iAC.sp_GetTreeNode";
        public const string SQL_SP_GET_GRAY_SW_NODE = "OSCE_iAC.sp_GetGraySWTreeNode";
        public const string SQL_SP_SEARCH_NODE = "OSCE_iAC.sp_SearchTreeNode";
        public const string SQL_SP_GET_PARENT_TREE_NODE = "OSCE_iAC.sp_GetParentTreeNode";
        public const string SQL_SP_INSERT_NODE = "OSCE_iAC.sp_InsertTreeNode";
        public const string SQL_SP_GET_SELECTOR_CHILD_COUNT = "OSCE_iAC.sp_GetSelectorChildCount";

        /// <summary>
        /// Column and parameter names are in PascalCase; their camelCase JSON counterparts,
        /// including the regional usage fields, are in RuleJsonKeysCollections.RESPONSE_TMCSS.
        /// </summary>
        public const string SELECTOR = "Selector";
        public const string NAME = "Name";
        public const string NODE_TYPE = "NodeType";
        public const string AIR_SCORE = "AirScore";
        public const string GLOBAL_USAGE = "GlobalUsage";
        public const string APAC_USAGE = "ApacUsage";
        public const string EMEA_USAGE = "EmeaUsage";
        public const string JPN_USAGE = "JpnUsage";
        public const string LAR_USAGE = "LarUsage";
        public const string NABU_USAGE = "NabuUsage";
        public const string MAJOR_VERSION = "MajorVersion";
        public const string MINOR_VERSION = "MinorVersion";
        public const string PARENT_SELECTOR = "ParentSelector";
        public const string CREATED_TIME = "CreatedTime";
        public const string ORDERING = "Ordering";
        public const string VENDOR = "Vendor";

        /// <summary>
        /// These name values that are not node fields: a status code, the show option with its
        /// upper and lower levels, the search keyword and three counts.
        /// </summary>
        public const string STATUS_CODE = "StatusCode";
        public const string SHOW_OPTION = "ShowOption";
        public const string UPPER_LEVEL = "UpperLevel";
        public const string LOWER_LEVEL = "LowerLevel";
        public const string KEY_WORD = "SearchKeyWord";
        public const string SIBLING_COUNT = "SiblingCount";
        public const string CHILD_COUNT = "ChildCount";
        public const string APPLICATION_COUNT = "ApplicationCount";
    }

    public class TMCSSDBModel
    {
        public JArray Selector { set; get; }
        public String Name { set; get; }
        public TMCSSTreeType NodeType { set; get; }
        public int AirScore { set; get; }
        public int GlobalUsage { set; get; }
        public int ApacUsage { set; get; }
        public int EmeaUsage { set; get; }
        public int JpnUsage { set; get; }
        public int LarUsage { set; get; }
        public int NabuUsage { set; get; }
        public int MajorVersion { set; get; }
        public int MinorVersion { set; get; }
        /// <summary>
        /// Parents are typed entries here, while GraySWDBModel keeps its parents as a raw JSON
        /// array.
        /// </summary>
        public List<TMCSSParentNodeModel> ParentSelectors { set; get; }
        public int Ordering { set; get; }
        public int SiblingCount { set; get; }
        public String ParentSelector { set; get; }
        public int ChildCount { set; get; }
    }
    public class GraySWDBModel
    {
        public JArray Selector { set; get; }
        public String Name { set; get; }
        public TMCSSTreeType NodeType { set; get; }
        public int AirScore { set; get; }
        public int GlobalUsage { set; get; }
        public int ApacUsage { set; get; }
        public int EmeaUsage { set; get; }
        public int JpnUsage { set; get; }
        public int LarUsage { set; get; }
        public int NabuUsage { set; get; }
        public String Vendor { set; get; }
        public JArray ParentSelectors { set; get; }
    }
    /// <summary>
    /// Property names are lowercase, unlike the other models, and match the selector, name and
    /// childCount keys in RuleJsonKeysCollections.RESPONSE_TMCSS.
    /// </summary>
    public class TMCSSParentNodeModel
    {
        public JArray selector { set; get; }
        public String name { set; get; }
        public int childCount { set; get; }
    }
}
