/*
 * Holds one related object while CasInfoBuilder gathers, dedupes and sorts them. The two-argument
 * constructor holds only the id and the footprint timestamp, enough for dedupe. The full
 * constructor adds the match flag, the risk level and the finished JSON row, which are the fields
 * that ordering and output use.
 */
namespace CommandUtil.Builder.CasInfo
{
    using CommandUtil.Builder.Json;

    public class NodeModel
    {
        public string NodeId { get; set; }

        public int IsMatchedObject { get; set; }

        public int CreatedTimestamp { get; set; }

        public int RiskLevel { get; set; }

        public CasInfoJson.RelatedObject CasInfoRelatedObjectJson { get; set; }

        public NodeModel()
        {
        }

        public NodeModel(string nodeId, int isMatchedObject, int createdTimestamp, int riskLevel, CasInfoJson.RelatedObject casInfoRelatedObjectJson)
        {
            this.NodeId = nodeId;
            this.IsMatchedObject = isMatchedObject;
            this.CreatedTimestamp = createdTimestamp;
            this.RiskLevel = riskLevel;
            this.CasInfoRelatedObjectJson = casInfoRelatedObjectJson;
        }

        public NodeModel(string nodeId, int createdTimestamp)
        {
            this.NodeId = nodeId;
            this.CreatedTimestamp = createdTimestamp;
        }
    }
}
