// Declared in no part: written from its caller (146 CommonDataDatabaseUtility.QueryEndpointAgentInstallationInfo),
// with the columns it reads: the managed servers of one product (tb_ServerList, version from tb_EntityInfo).
using System.Data;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public static class ServerList
    {
        /// <summary>ServerID, DisplayName, ProductVersion, IsSaaSMode of each server of the product. The caller passes
        /// false as the third argument; no caller says what true would change, so it changes nothing here.</summary>
        public static DataTable GetServersByProductID(string connectionString, int productID, bool flag)
        {
            DataTable table = new DataTable();
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT SL.ServerID, SL.DisplayName, EI.EI_ProductVersion AS ProductVersion, SL.IsSaaSMode " +
                "FROM tb_ServerList AS SL WITH(NOLOCK) INNER JOIN tb_EntityInfo AS EI WITH(NOLOCK) ON EI.EI_EntityID = SL.ServerID " +
                "WHERE SL.ProductID = @ProductID", conn))
            {
                cmd.Parameters.Add("@ProductID", SqlDbType.Int).Value = productID;
                new SqlDataAdapter(cmd).Fill(table);
            }
            return table;
        }
    }
}
