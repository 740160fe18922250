/*
 * Carry a reporting-line tree and the requests and responses around it. Each ReportLineData node
 * and each Member nests further Members through its own members list, so the tree can be any
 * depth. DataList groups top-level nodes. RESP_ReportLineLayers pairs the layer list with the
 * shared GeneralMeta result. REQ_Exceptions asks for one category's exceptions and defaults to
 * single, not global.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIADWidgetSettingUtility.DataModels
{
    public class ReportLineData
    {
        public string name { get; set; }
        public string type { get; set; }
        public string id { get; set; }
        public string color { get; set; }
        /// <summary>
        /// Each Member can hold more Members, so a department may have several levels below it.
        /// </summary>
        public List<Member> members { get; set; }


        public class Tree
        {
            public string id { get; set; }
            public string term { get; set; }
            public List<Member> members { get; set; }
        }

        public class DataList
        {
            public List<ReportLineData> departments { get; set; }

        }

        public class Member
        {
            public string name { get; set; }
            public string dept { get; set; }
            public string id { get; set; }
            public string type { get; set; }
            /// <summary>
            /// This flag is a string, not a bool.
            /// </summary>
            public string haschild { get; set; }
            public List<Member> members { get; set; }
        }
    }

    public class ReportLineDataDelete
    {
        public string id { get; set; }
    }

    public class ReportLineLayers
    {
        /// <summary>
        /// Current is an int and Layers holds strings; nothing here ties Current to an index in
        /// Layers.
        /// </summary>
        public int Current { get; set; }

        public List<string> Layers { get; set; }
    }

    public class RESP_ReportLineLayers
    {
        public ReportLineLayers Data { get; set; }
        public GeneralMeta Meta { get; set; }
    }

    public class REQ_ReportLineLayer
    {
        public int layer { get; set; }
    }

    public class REQ_Exceptions
    {
        public string Category { get; set; }

        /// <summary>
        /// To determine whether the exception is global or not.
        /// <para/> -1 means it's single exception and 0 means global.
        /// </summary>
        public int IsGlobalException { get; set; } = -1;
    }
}
