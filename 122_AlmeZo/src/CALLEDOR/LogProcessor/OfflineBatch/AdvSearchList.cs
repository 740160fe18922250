/*
 * Plain data holders: AdvSearchListData carries a list of AdvSearchList records, each a set of
 * public string fields including a JSON statement.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    public class AdvSearchListData
    {
        public List<AdvSearchList> lists { get; set; }
    }

    public class AdvSearchList{
        public string adv_search_id;
        public string name;
        public string resource_type;
        public string user_guid;
        public string json_stmt;
    }
}
