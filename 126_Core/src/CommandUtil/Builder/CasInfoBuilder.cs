/*
 * Adds a casInfo array to an output JObject that already holds node, footprint, metaProperty and
 * matchedObject arrays. Build picks mail nodes by name and by the signer of their first symbol
 * event. For each mail node it gathers footprints whose parent is that node and whose
 * operationType is 1, keeps one entry per object id, and looks each id up in the node array for
 * hash, name, risk and image. It then sorts the entries. Every lookup reads the JObject given to
 * the constructor, and Build writes its result into that same instance.
 */
namespace CommandUtil.Builder
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommandUtil.Builder.CasInfo;
    using CommandUtil.Builder.Json;
    using CommonDefinition;
    using Core.Common.CommonDefinition.Entity;
    using CommonDefinition.Interface;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class CasInfoBuilder : ICasInfoBuilder
    {
        private readonly JObject OutputDataContentJObjectNoCasInfo;
        private readonly bool CasEnabled;
        /// <summary>
        /// Compared case-insensitively with nodeName in IsMailNode, so an upper-case spelling of
        /// the name also matches.
        /// </summary>
        private readonly string CAS_INFO_OUTLOOK_NAME = "Outlook.exe";
        /// <summary>
        /// Compared case-insensitively with the signer value that GetSigner resolves through
        /// metaProperty.
        /// </summary>
        private readonly string CAS_INFO_OUTLOOK_SIGNER = "Microsoft Corporation";
        /// <summary>
        /// All JSON reads go through this helper, and each read passes an explicit default value.
        /// </summary>
        private IJsonHelper m_jsonHelper = CommonDefinationFactory.CreateJsonHelper();

        public CasInfoBuilder(JObject outputDataContentJObjectNoCasInfo, bool casEnabled)
        {
            this.OutputDataContentJObjectNoCasInfo = outputDataContentJObjectNoCasInfo;
            this.CasEnabled = casEnabled;
        }

        public JObject Build()
        {
            // With CAS disabled the input document is returned as it is and no casInfo key is
            // added.
            if (!this.CasEnabled)
            {
                return OutputDataContentJObjectNoCasInfo;
            }

            // This is only a reference copy, so casInfo is written into the caller's JObject
            // itself, not into a clone.
            var newOutputDataContentJObject = OutputDataContentJObjectNoCasInfo;
            var mailNodeIds = GetMailNodeIds();
            var casInfoJArray = new JArray();
            foreach (var mailNodeId in mailNodeIds)
            {
                var casInfoJObject = this.BuildCasInfoItem(mailNodeId);
                // A mail node without related footprints yields null and is skipped, so casInfo
                // can be shorter than the list of mail nodes or be an empty array.
                if (casInfoJObject != null)
                {
                    // Round-trips the typed item through a JSON string to turn it into a JObject;
                    // the keys come out as the property names declared in CasInfoJson, such as
                    // mailNodeId and relatedObjects.
                    casInfoJArray.Add(JObject.Parse(JsonConvert.SerializeObject(casInfoJObject)));
                }
            }

            newOutputDataContentJObject["casInfo"] = casInfoJArray;

            return newOutputDataContentJObject;
        }

        private CasInfoJson.CasInfoItem BuildCasInfoItem(string mailNodeId)
        {
            var relatedObjectNodeList = this.GetRelatedObjectNodeList(mailNodeId);
            // No footprint leads from this mail node, so there is nothing to report for it.
            if (relatedObjectNodeList.Count() == 0)
            {
                return null;
            }

            // Deduping first makes an object that was written several times appear once, with its
            // earliest timestamp.
            var relatedObjectNodeDedupedList = DedupeRelatedObjectNodeList(relatedObjectNodeList);
            var casInfoJsonObject = new CasInfoJson.CasInfoItem();
            casInfoJsonObject.mailNodeId = mailNodeId;
            // Only ids that also appear in the node array survive this step; a footprint that
            // points at an id with no node entry is dropped here.
            var unorderedNodeModelList = this.GetUnorderedNodeModelList(relatedObjectNodeDedupedList);
            var orderedNodeModelList = this.OrderNodeModelList(unorderedNodeModelList);
            foreach (var nodeModel in orderedNodeModelList)
            {
                casInfoJsonObject.relatedObjects.Add(nodeModel.CasInfoRelatedObjectJson);
            }

            return casInfoJsonObject;
        }

        protected IOrderedEnumerable<NodeModel> OrderNodeModelList(List<NodeModel> unorderedNodeModelList)
        {
            // Highest risk comes first. Ties put matched objects (1) before unmatched ones (0),
            // then newer timestamps, then node ids in descending string order. Example: risk 2
            // unmatched, risk 2 matched and risk 3 unmatched come out as 3, then 2 matched, then 2
            // unmatched.
            return unorderedNodeModelList
                .OrderByDescending(t => t.RiskLevel)
                .ThenByDescending(t => t.IsMatchedObject)
                .ThenByDescending(t => t.CreatedTimestamp)
                .ThenByDescending(t => t.NodeId);
        }

        private List<NodeModel> GetUnorderedNodeModelList(List<NodeModel> relatedObjectNodeDedupedList)
        {
            var unorderedNodeModelList = new List<NodeModel>();
            foreach (var item in relatedObjectNodeDedupedList)
            {
                // The node array is scanned in full again for each related object, so the cost
                // grows with related objects times nodes.
                var nodeJObjectList = m_jsonHelper.GetJArrayFromJsonObject(this.OutputDataContentJObjectNoCasInfo, "node", new JArray()).OfType<JObject>();
                foreach (var nodeJObject in nodeJObjectList)
                {
                    // Every node whose nodeId matches adds an entry, so a nodeId that appears
                    // twice in the node array produces two related objects.
                    if (item.NodeId == m_jsonHelper.GetStringFromJsonObject(nodeJObject, "nodeId", string.Empty))
                    {
                        // This is null when no event of the node is flagged isSymbolEvent.
                        var eventOfNode = GetEventOfNode(nodeJObject);

                        var nodeId = item.NodeId;
                        var isMatchedObject = IsMatchedObject(nodeId);
                        var createdTimestamp = item.CreatedTimestamp;
                        var sha1 = this.GetSha1(eventOfNode);
                        var fileName = m_jsonHelper.GetStringFromJsonObject(nodeJObject, "nodeName", string.Empty);
                        // A missing riskLevel counts as 1 and a missing nodeImage as 0; the risk
                        // value drives the ordering.
                        var riskLevel = m_jsonHelper.GetIntFromJsonObject(nodeJObject, "riskLevel", 1);
                        var nodeImage = m_jsonHelper.GetIntFromJsonObject(nodeJObject, "nodeImage", 0);
                        var casInfoRelatedObjectJson = new CasInfoJson.RelatedObject(nodeId, isMatchedObject, createdTimestamp, sha1, fileName, riskLevel, nodeImage);
                        unorderedNodeModelList.Add(new NodeModel(item.NodeId, isMatchedObject, item.CreatedTimestamp, riskLevel, casInfoRelatedObjectJson));
                    }
                }
            }

            return unorderedNodeModelList;
        }

        private static List<NodeModel> DedupeRelatedObjectNodeList(List<NodeModel> relatedObjectNodeList)
        {
            // Sorting by id and then by ascending timestamp puts each id's earliest footprint
            // first, so that entry is the one kept below. Example: A@200 and A@100 keep A@100. A
            // missing timestamp, read as -1, wins over any real timestamp.
            var descendingList = relatedObjectNodeList
                .OrderByDescending(t => t.NodeId)
                .ThenBy(t => t.CreatedTimestamp);

            var dedupedDic = new MyDictionary<string, NodeModel>();
            foreach (var item in descendingList)
            {
                if (!dedupedDic.ContainsKey(item.NodeId))
                {
                    dedupedDic.Add(item.NodeId, item);
                }
            }

            // The order of this list does not matter, because OrderNodeModelList sorts the final
            // list.
            return dedupedDic.Values.ToList();
        }

        private List<NodeModel> GetRelatedObjectNodeList(string mailNodeId)
        {
            var relatedObjectNodeList = new List<NodeModel>();
            var footprintJArray = m_jsonHelper.GetJArrayFromJsonObject(this.OutputDataContentJObjectNoCasInfo, "footprint", new JArray());
            if (!footprintJArray.Any())
            {
                return relatedObjectNodeList;
            }

            var footprintJObjectList = footprintJArray.OfType<JObject>();
            foreach (var footprint in footprintJObjectList)
            {
                var isRelatedObject = this.IsRelatedObjectOfMailNode(mailNodeId, footprint);
                if (isRelatedObject)
                {
                    // A missing objectNodeId becomes an empty string, and it is kept later only if
                    // some node also reads as an empty nodeId.
                    var objectNodeId = m_jsonHelper.GetStringFromJsonObject(footprint, "objectNodeId", string.Empty);
                    // A footprint without a timestamp gets -1, which makes it the earliest in
                    // dedupe and the oldest in ordering.
                    var createdTimestamp = m_jsonHelper.GetIntFromJsonObject(footprint, "timestamp", -1);
                    relatedObjectNodeList.Add(new NodeModel(objectNodeId, createdTimestamp));
                }
            }

            return relatedObjectNodeList;
        }

        private bool IsRelatedObjectOfMailNode(string mailNodeId, JObject footprint)
        {
            bool isRelatedObject = false;
            var fpParentNodeId = m_jsonHelper.GetStringFromJsonObject(footprint, "parentNodeId", string.Empty);
            var operationType = m_jsonHelper.GetIntFromJsonObject(footprint, "operationType", 0);
            // Both conditions must hold: the footprint's parent is this mail node, and its
            // operationType is exactly 1. Any other operation from the same parent is ignored.
            if (fpParentNodeId == mailNodeId && operationType == 1)
            {
                isRelatedObject = true;
            }

            return isRelatedObject;
        }

        private List<string> GetMailNodeIds()
        {
            var mailNodeIds = new List<string>();
            var nodeJObjectList = m_jsonHelper.GetJArrayFromJsonObject(this.OutputDataContentJObjectNoCasInfo, "node", new JArray()).OfType<JObject>();
            foreach (var nodeJObject in nodeJObjectList)
            {
                if (this.IsMailNode(nodeJObject))
                {
                    // A mail node without nodeId gives an empty id, which then matches footprints
                    // whose parentNodeId is also missing.
                    var nodeId = m_jsonHelper.GetStringFromJsonObject(nodeJObject, "nodeId", string.Empty);
                    mailNodeIds.Add(nodeId);
                }
            }

            return mailNodeIds;
        }

        protected bool IsMailNode(JObject node)
        {
            bool isMatched = false;
            var nodeName = m_jsonHelper.GetStringFromJsonObject(node, "nodeName", string.Empty);
            // ToUpper on both sides makes the name match case-insensitive; events are inspected
            // only after the name matches.
            if (nodeName.ToUpper() == CAS_INFO_OUTLOOK_NAME.ToUpper())
            {
                var eventJArray = m_jsonHelper.GetJArrayFromJsonObject(node, "event", new JArray());
                // A node with the right name but no events is never treated as a mail node.
                if (!eventJArray.Any())
                {
                    return isMatched;
                }

                // The signer comes only from the first event flagged isSymbolEvent; other events
                // are not consulted.
                var eventJObject = GetEventOfNode(node);
                var signer = this.GetSigner(eventJObject);
                if (signer.ToUpper() == CAS_INFO_OUTLOOK_SIGNER.ToUpper())
                {
                    isMatched = true;
                }
            }

            return isMatched;
        }

        private JObject GetEventOfNode(JObject node)
        {
            JObject eventOfCurrentNode = null;
            var eventJArray = m_jsonHelper.GetJArrayFromJsonObject(node, "event", new JArray());
            var eventJObjectList = eventJArray.OfType<JObject>();
            // Returns the first event with isSymbolEvent true, or null when no event is flagged.
            foreach (var eventJObject in eventJObjectList)
            {
                if (m_jsonHelper.GetBoolFromJsonObject(eventJObject, "isSymbolEvent", false))
                {
                    eventOfCurrentNode = eventJObject;
                    break;
                }
            }

            return eventOfCurrentNode;
        }

        protected string GetSigner(JObject eventOfNode)
        {
            // This is a two-step lookup. It first finds the event's first meta entry with metaType
            // 107 and takes its metaHashId. It then returns the metaValue of the top-level
            // metaProperty that has the same metaHashId. A missing step gives an empty string,
            // which never equals the signer constant.
            var signer = string.Empty;
            var metaHashIdOfSigner = string.Empty;
            var eventMetaJArray = m_jsonHelper.GetJArrayFromJsonObject(eventOfNode, "meta", new JArray());
            if (!eventMetaJArray.Any())
            {
                return string.Empty;
            }

            var eventMeatJObjectList = eventMetaJArray.OfType<JObject>();
            foreach (var eventMeta in eventMeatJObjectList)
            {
                if (m_jsonHelper.GetIntFromJsonObject(eventMeta, "metaType", 0) == 107)
                {
                    metaHashIdOfSigner = m_jsonHelper.GetStringFromJsonObject(eventMeta, "metaHashId", string.Empty);
                    break;
                }
            }

            // No meta entry of that type exists, so there is no hash id to resolve.
            if (string.IsNullOrEmpty(metaHashIdOfSigner))
            {
                return string.Empty;
            }

            var metaPropertyJArray = m_jsonHelper.GetJArrayFromJsonObject(this.OutputDataContentJObjectNoCasInfo, "metaProperty", new JArray());
            var metaPropertyJObjectList = metaPropertyJArray.OfType<JObject>();
            foreach (var metaPropertyJObject in metaPropertyJObjectList)
            {
                if (m_jsonHelper.GetStringFromJsonObject(metaPropertyJObject, "metaHashId", string.Empty) == metaHashIdOfSigner)
                {
                    signer = m_jsonHelper.GetStringFromJsonObject(metaPropertyJObject, "metaValue", string.Empty);
                    break;
                }
            }

            return signer;
        }

        private string GetSha1(JObject eventOfNode)
        {
            // Uses the same two-step lookup as GetSigner, but for metaType 101. The sha1 field
            // gets an empty string when the meta array, the meta entry or the metaProperty entry
            // is missing.
            var sha1 = string.Empty;
            var metaHashIdOfSha1 = string.Empty;
            var eventMetaJArray = m_jsonHelper.GetJArrayFromJsonObject(eventOfNode, "meta", new JArray());
            if (!eventMetaJArray.Any())
            {
                return string.Empty;
            }

            var eventMeatJObjectList = eventMetaJArray.OfType<JObject>();
            foreach (var eventMeta in eventMeatJObjectList)
            {
                if (m_jsonHelper.GetIntFromJsonObject(eventMeta, "metaType", 0) == 101)
                {
                    metaHashIdOfSha1 = m_jsonHelper.GetStringFromJsonObject(eventMeta, "metaHashId", string.Empty);
                    break;
                }
            }

            if (string.IsNullOrEmpty(metaHashIdOfSha1))
            {
                return string.Empty;
            }

            var metaPropertyJArray = m_jsonHelper.GetJArrayFromJsonObject(this.OutputDataContentJObjectNoCasInfo, "metaProperty", new JArray());
            var metaPropertyJObjectList = metaPropertyJArray.OfType<JObject>();
            foreach (var metaPropertyJObject in metaPropertyJObjectList)
            {
                if (m_jsonHelper.GetStringFromJsonObject(metaPropertyJObject, "metaHashId", string.Empty) == metaHashIdOfSha1)
                {
                    sha1 = m_jsonHelper.GetStringFromJsonObject(metaPropertyJObject, "metaValue", string.Empty);
                    break;
                }
            }

            return sha1;
        }

        protected int IsMatchedObject(string nodeId)
        {
            // Returns 1 when nodeId appears in the top-level matchedObject array and 0 otherwise.
            // It is an int, so it serializes as a number and sorts directly in OrderNodeModelList.
            int isMatchedObject = 0;
            var matchedObjectJArray = m_jsonHelper.GetJArrayFromJsonObject(this.OutputDataContentJObjectNoCasInfo, "matchedObject", new JArray());
            if (!matchedObjectJArray.Any())
            {
                return isMatchedObject;
            }

            var matchedObjectJObjectList = matchedObjectJArray.OfType<JObject>();
            foreach (var matchedObjectJObject in matchedObjectJObjectList)
            {
                var matchedNodeId = m_jsonHelper.GetStringFromJsonObject(matchedObjectJObject, "nodeId", string.Empty);
                if (nodeId == matchedNodeId)
                {
                    isMatchedObject = 1;
                    break;
                }
            }

            return isMatchedObject;
        }
    }
}
