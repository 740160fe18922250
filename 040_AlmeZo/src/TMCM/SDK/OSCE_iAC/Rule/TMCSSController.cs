/*
 * Reads software-tree nodes through TMCSSDao and reshapes each returned database model into a
 * JObject for callers. GetNode and SearchNode write the same field set, with version, regional
 * usage and tree counts, while GetGraySWNode writes a smaller set that includes a vendor.
 * ExpandGraySWNode uses GetGraySWNode to replace each root selector in a rule body with entries
 * for its gray children, and returns a copy of the body. Each call creates its own TMCSSDao; the
 * only static field is the logger.
 */
using System.Collections.Generic;

using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlmeZo.TMCM.SDK.OSCE_iAC.Constants;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DataModels;
using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Dao;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule
{
    public class TMCSSController
    {
        private static readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);

        /// <summary>
        /// Get all children include application or files node by selector
        /// </summary>
        /// <param name="parentSelector"> The parent's selector </param>
        /// <param name="showOption">Do not show / Only show package / Only show files / All </param>
        /// <param name="outputArray"> Result nodes </param>
        /// <returns>Result</returns>
        public static IacErrorCode GetNode(string parentSelector, TMCSSTreeShowOption showOption, out JArray outputArray)
        {
            // Passes 0 for both the upper and the lower level; what those values select is decided
            // in the DAO.
            return GetNode(parentSelector, showOption, 0, 0, out outputArray);
        }

        /// <summary>
        /// Get all children include application or files node by selector
        /// </summary>
        /// <param name="parentSelector"> The parent's selector </param>
        /// <param name="showOption"> Do not show / Only show package / Only show files / All </param>
        /// <param name="upperLevel"> Upper level to show </param>
        /// <param name="lowerLevel"> Lower level to show </param>
        /// <param name="outputArray"> Result nodes </param>
        /// <returns>Result</returns>
        public static IacErrorCode GetNode(string parentSelector, TMCSSTreeShowOption showOption, int upperLevel,
            int lowerLevel, out JArray outputArray)
        {
            // outputArray stays null unless the DAO reports SUCCESS, so callers must check the
            // status before using it.
            outputArray = null;
            var status = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            TMCSSDao dao = new TMCSSDao();
            var nodes = new List<TMCSSDBModel>();

            status = dao.GetNode(parentSelector, showOption, upperLevel, lowerLevel, out nodes);
            if (status == IacErrorCode.SUCCESS)
            {
                outputArray = new JArray();
                // The DAO's order is kept; type is written as the enum's integer value, and
                // parentSelectors is converted with JArray.FromObject.
                foreach (TMCSSDBModel node in nodes)
                {
                    JObject objFile = new JObject();
                    objFile.Add("selector", node.Selector);
                    objFile.Add("name", node.Name);
                    objFile.Add("type", (int)node.NodeType);
                    objFile.Add("airScore", node.AirScore);
                    objFile.Add("major", node.MajorVersion);
                    objFile.Add("minor", node.MinorVersion);
                    objFile.Add("globalUsage", node.GlobalUsage);
                    objFile.Add("apacUsage", node.ApacUsage);
                    objFile.Add("emeaUsage", node.EmeaUsage);
                    objFile.Add("jpnUsage", node.JpnUsage);
                    objFile.Add("larUsage", node.LarUsage);
                    objFile.Add("nabuUsage", node.NabuUsage);
                    objFile.Add("ordering", node.Ordering);
                    objFile.Add("siblingCount", node.SiblingCount);
                    objFile.Add("childCount", node.ChildCount);
                    objFile.Add("parentSelectors", JArray.FromObject(node.ParentSelectors));
                    outputArray.Add(objFile);
                }
            }

            return status;
        }

        public static IacErrorCode GetGraySWNode(string parentSelector, out JArray outputArray)
        {
            outputArray = null;
            var status = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            TMCSSDao dao = new TMCSSDao();
            var nodes = new List<GraySWDBModel>();

            status = dao.GetGraySWNode(parentSelector, out nodes);

            // Unlike GetNode, this method creates the array before the status check, so a failed
            // lookup still returns an empty, non-null array.
            outputArray = new JArray();
            if (status == IacErrorCode.SUCCESS)
            {
                foreach (GraySWDBModel node in nodes)
                {
                    JObject objFile = new JObject();
                    objFile.Add("selector", node.Selector);
                    objFile.Add("name", node.Name);
                    objFile.Add("type", (int)node.NodeType);
                    objFile.Add("airScore", node.AirScore);
                    objFile.Add("globalUsage", node.GlobalUsage);
                    objFile.Add("apacUsage", node.ApacUsage);
                    objFile.Add("emeaUsage", node.EmeaUsage);
                    objFile.Add("jpnUsage", node.JpnUsage);
                    objFile.Add("larUsage", node.LarUsage);
                    objFile.Add("nabuUsage", node.NabuUsage);
                    objFile.Add("vendor", node.Vendor);
                    objFile.Add("parentSelectors", node.ParentSelectors);
                    outputArray.Add(objFile);
                }
            }

            return status;
        }

        /// <summary>
        /// Get all children include application or files node by selector
        /// </summary>
        /// <param name="body"> RuleBodyModel </param>
        /// <param name="outBody"> RuleBodyModel</param>
        /// <returns>Result</returns>
        public static IacErrorCode ExpandGraySWNode(RuleBodyModel body, out RuleBodyModel outBody)
        {
            try
            {
                // Only entries whose parentSelectors array is empty are expanded; all others are
                // copied through unchanged, and input order is kept. A missing or non-array
                // parentSelectors throws and ends in the catch.
                JArray inputArray = body.sourceSelectors;
                JArray outputArray = new JArray();
                JArray parentSelectors = new JArray();

                foreach (var node in inputArray)
                {
                    if (((JArray)node["parentSelectors"]).Count == 0)
                    {
                        // The composite selector is serialized as compact JSON text and used as
                        // the parent key for the gray lookup.
                        string selector = node["selector"]["composite"].ToString(Formatting.None);
                        parentSelectors = (JArray)node["selector"]["composite"];
                        JArray outputArrayForNode;
                        // The lookup status is not checked; on failure GetGraySWNode returns an
                        // empty array, so that root adds no entries.
                        GetGraySWNode(selector, out outputArrayForNode);
                        foreach (var nodeApplication in outputArrayForNode)
                        {
                            // For example, a root with two gray children yields two entries, each
                            // {selector:{composite:<child selector>}, parentSelectors:[<root
                            // composite>]}, with the root's composite array nested inside a
                            // one-item array.
                            outputArray.Add(
                                new JObject(
                                    new JProperty("selector",
                                        new JObject(
                                            new JProperty("composite", nodeApplication["selector"]))),
                                    new JProperty("parentSelectors", new JArray { parentSelectors }))
                            );
                        }
                    }
                    else
                    {
                        outputArray.Add(node);
                    }
                }

                // Because of the copy constructor, the caller's body is left as it was; only
                // sourceSelectors on the copy is replaced.
                outBody = new RuleBodyModel(body);
                outBody.sourceSelectors = outputArray;
            }
            catch
            {
                // On failure the original body is returned as outBody, not a copy.
                outBody = body;
                return IacErrorCode.GENERAL_INTERNAL_SYSTEM_ERROR;
            }

            return IacErrorCode.SUCCESS;
        }

        public static IacErrorCode SearchNode(string keyWord, TMCSSTreeType nodeType, out JArray outputArray,
            out int applicationCount)
        {
            applicationCount = 0;

            // Only Application and Vendor searches reach the DAO; any other type returns
            // SQL_ACTION_NOT_SUPPORT with a null array and a count of zero.
            if (nodeType != TMCSSTreeType.Application && nodeType != TMCSSTreeType.Vendor)
            {
                outputArray = null;
                return IacErrorCode.SQL_ACTION_NOT_SUPPORT;
            }

            outputArray = null;
            var status = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            TMCSSDao dao = new TMCSSDao();
            var nodes = new List<TMCSSDBModel>();

            // applicationCount is whatever the DAO reports, apart from how many nodes are mapped
            // here; outputArray is built with GetNode's field set only on SUCCESS.
            status = dao.SearchNode(keyWord, nodeType, out nodes, out applicationCount);
            if (status == IacErrorCode.SUCCESS)
            {
                outputArray = new JArray();
                foreach (TMCSSDBModel node in nodes)
                {
                    JObject objFile = new JObject();
                    objFile.Add("selector", node.Selector);
                    objFile.Add("name", node.Name);
                    objFile.Add("type", (int)node.NodeType);
                    objFile.Add("airScore", node.AirScore);
                    objFile.Add("major", node.MajorVersion);
                    objFile.Add("minor", node.MinorVersion);
                    objFile.Add("globalUsage", node.GlobalUsage);
                    objFile.Add("apacUsage", node.ApacUsage);
                    objFile.Add("emeaUsage", node.EmeaUsage);
                    objFile.Add("jpnUsage", node.JpnUsage);
                    objFile.Add("larUsage", node.LarUsage);
                    objFile.Add("nabuUsage", node.NabuUsage);
                    objFile.Add("ordering", node.Ordering);
                    objFile.Add("siblingCount", node.SiblingCount);
                    objFile.Add("childCount", node.ChildCount);
                    objFile.Add("parentSelectors", JArray.FromObject(node.ParentSelectors));
                    outputArray.Add(objFile);
                }
            }

            return status;
        }
    }
}
