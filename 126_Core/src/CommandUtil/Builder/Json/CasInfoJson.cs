/*
 * Shapes the casInfo JSON. Each CasInfoItem holds one mail node id and its sorted related objects,
 * and each RelatedObject is the row for one object. The properties carry no attributes, so
 * Newtonsoft writes their lowercase names as the JSON keys.
 */
namespace CommandUtil.Builder.Json
{
    using System.Collections.Generic;

    public class CasInfoJson
    {
        public CasInfoJson()
        {
        }

        public List<CasInfoItem> casInfo { get; set; } = new List<CasInfoItem>();

        public class CasInfoItem
        {
            public CasInfoItem()
            {
            }

            public string mailNodeId { get; set; }

            /// <summary>
            /// Starts as an empty list, so BuildCasInfoItem can call Add without a null check.
            /// </summary>
            public List<RelatedObject> relatedObjects { get; set; } = new List<RelatedObject>();
        }

        public class RelatedObject
        {
            public string nodeId { get; set; }

            public int isMatchedObject { get; set; }

            public int createdTimestamp { get; set; }

            public string sha1 { get; set; }

            public string fileName { get; set; }

            public int riskLevel { get; set; }

            public int nodeImage { get; set; }

            /// <summary>
            /// This is the only constructor, so every related object is built with all seven
            /// values.
            /// </summary>
            public RelatedObject(string pNodeId, int pIsMatchedObject, int pCreatedTimestamp, string pSha1, string pFileName, int pRiskLevel, int pNodeImage)
            {
                this.nodeId = pNodeId;
                this.isMatchedObject = pIsMatchedObject;
                this.createdTimestamp = pCreatedTimestamp;
                this.sha1 = pSha1;
                this.fileName = pFileName;
                this.riskLevel = pRiskLevel;
                this.nodeImage = pNodeImage;
            }
        }
    }
}
