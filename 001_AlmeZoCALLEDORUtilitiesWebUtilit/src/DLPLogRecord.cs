using System;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    /// <summary>One DLP log row of the summary sheet (no part holds this class; written from XlsTemplateRenderer).</summary>
    public class DLPLogRecord
    {
        public string ID, User, Channel, Template, Time;
        public int RowIndex;

        public DLPLogRecord(string id, string user, string channel, string template, string time, int rowIndex)
        {
            ID = id; User = user; Channel = channel; Template = template; Time = time; RowIndex = rowIndex;
        }

        /// <summary>The first five records of each policy template, templates in order of first appearance.</summary>
        public static Dictionary<string, List<DLPLogRecord>> groupByTemplateTop5(List<DLPLogRecord> records)
        {
            var groups = new Dictionary<string, List<DLPLogRecord>>();
            foreach (DLPLogRecord r in records)
            {
                List<DLPLogRecord> list;
                if (!groups.TryGetValue(r.Template, out list))
                    groups.Add(r.Template, list = new List<DLPLogRecord>());
                if (list.Count < 5)
                    list.Add(r);
            }
            return groups;
        }
    }
}
