// Declared nowhere in the product's code: written from its callers (150 UserDefinedSOService, UDSOConvertor).
// The console's legacy user-defined suspicious object resource: takes the legacy request
// {"OT","G","SuspiciousObject","Notes","<Type>ScanAction"} and stores it through dbo.sp_UDSO_AddUserDefinedSO;
// answers {"Meta":{"Result":"1"|"0","ErrorCode":n}}, n being the procedure's return value.
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    /// <summary>List type of a legacy object request ("OT").</summary>
    public enum ObjectType { ltSO = 1 }

    public class UserDefinedSOResource
    {
        private readonly CALLEDOR_MembershipUser m_user;

        public UserDefinedSOResource(CALLEDOR_MembershipUser user)
        {
            m_user = user;
        }

        public string AddNewUserDefinedSO(string request)
        {
            JObject so = JObject.Parse(request);
            using (SqlConnection conn = new SqlConnection(ConfigUtility.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_UDSO_AddUserDefinedSO", conn) { CommandType = CommandType.StoredProcedure })
            {
                cmd.Parameters.AddWithValue("@UserGuid", m_user.UserGuid);
                cmd.Parameters.AddWithValue("@Type", (int)so["G"]);
                cmd.Parameters.AddWithValue("@Content", (string)so["SuspiciousObject"]);
                cmd.Parameters.AddWithValue("@Notes", (object)(string)so["Notes"] ?? System.DBNull.Value);
                cmd.Parameters.AddWithValue("@ScanAction", int.Parse((string)so.Properties().First(p => p.Name.EndsWith("ScanAction")).Value));
                SqlParameter ret = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                ret.Direction = ParameterDirection.ReturnValue;
                conn.Open();
                cmd.ExecuteNonQuery();
                int code = ret.Value == null || ret.Value == System.DBNull.Value ? 0 : (int)ret.Value;
                return new JObject { ["Meta"] = new JObject { ["Result"] = code == 0 ? "1" : "0", ["ErrorCode"] = code } }.ToString();
            }
        }
    }
}
