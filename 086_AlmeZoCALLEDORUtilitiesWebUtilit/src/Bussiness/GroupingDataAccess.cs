// Declared nowhere in the product's code (042's InventoryDatabaseUtility is another class, the command
// processor's): written from the callers in 086 (Grouping, EndpointGroupingService, GroupingResponse) with only
// the members they use. Each reads the console database through one stored procedure.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared
{
    public enum GroupingCategory { Endpoints }

    public enum GroupingType { Tag, AdvSearch, Important }

    public class GroupingMember
    {
        public string ID { get; set; }
        public string DisplayName { get; set; }
        public GroupingType Type { get; set; }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    static class GroupingDb
    {
        /// <summary>The rows of the procedure as a JSON array of objects (column name: value).</summary>
        public static JArray Rows(string conn, string procedure, params SqlParameter[] parameters)
        {
            using (SqlConnection c = new SqlConnection(conn))
            using (SqlCommand cmd = new SqlCommand(procedure, c) { CommandType = CommandType.StoredProcedure })
            {
                cmd.Parameters.AddRange(parameters);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return JArray.FromObject(dt);
            }
        }
    }

    /// <summary>Tags and advanced searches the user may use: {"&lt;category&gt;": [{"GUID","NAME"}, ...]}.</summary>
    public class InventoryDatabaseUtility
    {
        private readonly CALLEDOR_MembershipUser m_user;

        public InventoryDatabaseUtility(CALLEDOR_MembershipUser user)
        {
            m_user = user;
        }

        public JObject QueryUsableTagByUser(string category)
        {
            return new JObject { [category] = GroupingDb.Rows(ConfigUtility.GetConnectionString(), "dbo.sp_Inventory_QueryUsableTagByUser",
                new SqlParameter("@UserGuid", m_user.UserGuid), new SqlParameter("@Category", category)) };
        }

        public JObject QueryUsableAdvSearchByUser(string category)
        {
            return new JObject { [category] = GroupingDb.Rows(ConfigUtility.GetConnectionString(), "dbo.sp_Inventory_QueryUsableAdvSearchByUser",
                new SqlParameter("@UserGuid", m_user.UserGuid), new SqlParameter("@Category", category)) };
        }
    }

    /// <summary>Which advanced-search filters have criteria of no source type (dynamic "all" criteria).</summary>
    public class LabelResource
    {
        private readonly CALLEDOR_MembershipUser m_user;

        public LabelResource(CALLEDOR_MembershipUser user)
        {
            m_user = user;
        }

        public Dictionary<string, bool> CheckFilterNoneSourceTypeSettings(List<string> filterIDs)
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            foreach (JObject row in GroupingDb.Rows(ConfigUtility.GetConnectionString(), "dbo.sp_Inventory_QueryFilterNoneSourceType",
                new SqlParameter("@FilterIDList", string.Join(",", filterIDs))))
                result[(string)row["FilterID"]] = (bool)row["IsNoneSourceType"];
            return result;
        }
    }

    public class GroupingDatabaseUtility : IDisposable
    {
        private readonly string m_conn;

        public GroupingDatabaseUtility(string connectionString)
        {
            m_conn = connectionString;
        }

        public List<GroupingMember> GetGroupingMemberInfos(string memberIDs)
        {
            return GroupingDb.Rows(m_conn, "dbo.sp_Inventory_QueryGroupingMemberInfos", new SqlParameter("@MemberIDList", memberIDs)).ToObject<List<GroupingMember>>();
        }

        public void Dispose()
        {
        }
    }
}
