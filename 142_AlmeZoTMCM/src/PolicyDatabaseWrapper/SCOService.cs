// Written from its callers (142 EndpointMessageDRConfigurationWrapper, 139 CommandServerStatus): the
// cloud (SCO/CAS) account data the console keeps in its database.
using System;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility
{
    public enum ReturnCode
    {
        Return_Successful = 0,
        Return_Failed = 1
    }
}

namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public class CASTokenResult
    {
        [Flags]
        public enum CASAPIType
        {
            None = 0,
            SupportsEmailMessageSweeping = 1
        }

        public bool Succeeded { get; set; }
        public string ServiceUrl { get; set; }
        public string Token { get; set; }
        public bool Expired { get; set; }
        public CASAPIType SupportAPIType { get; set; }
    }

    public static class SCOService
    {
        /// <summary>The stored CAS token (dbo.sp_SCO_GetCASToken: ServiceUrl, Token, Expired, SupportAPIType); no row gives Succeeded false.</summary>
        public static CASTokenResult GetCASToken(string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_SCO_GetCASToken", conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30 })
            {
                conn.Open();
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    if (!rdr.Read())
                        return new CASTokenResult { Succeeded = false };
                    return new CASTokenResult
                    {
                        Succeeded = true,
                        ServiceUrl = Convert.ToString(rdr["ServiceUrl"]),
                        Token = Convert.ToString(rdr["Token"]),
                        Expired = Convert.ToBoolean(rdr["Expired"]),
                        SupportAPIType = (CASTokenResult.CASAPIType)Convert.ToInt32(rdr["SupportAPIType"])
                    };
                }
            }
        }

        /// <summary>Runs dbo.sp_SCO_SyncProductServerStatus; its return value comes back as {"DocumentElement":{"Result":"n"}}.</summary>
        public static string SyncSCOProductServerStatus(string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_SCO_SyncProductServerStatus", conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30 })
            {
                SqlParameter ret = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                ret.Direction = ParameterDirection.ReturnValue;
                conn.Open();
                cmd.ExecuteNonQuery();
                return new JObject(new JProperty("DocumentElement", new JObject(new JProperty("Result", Convert.ToString(ret.Value))))).ToString();
            }
        }
    }
}
