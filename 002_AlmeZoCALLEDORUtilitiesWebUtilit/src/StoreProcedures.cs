// The stored-procedure calls of the ad-hoc query UI (no part holds this class; written from its
// callers SelectedTreeNodeTable and JumpQueryGenerator; each calls the procedure of its own name).
using System;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.DB
{
    public static class StoreProcedures
    {
        public static void sp_InsertSelectedTreeNodes(string guid, string referenceKey, IConnectionString connStr)
        {
            call("sp_InsertSelectedTreeNodes", connStr, "@Guid", guid, "@ReferenceKey", referenceKey);
        }

        public static void sp_DeleteSelectedTreeNodesByRefKey(string referenceKey, IConnectionString connStr)
        {
            call("sp_DeleteSelectedTreeNodesByRefKey", connStr, "@ReferenceKey", referenceKey);
        }

        /// <summary>The node GUIDs kept under the key, comma-separated.</summary>
        public static string sp_getSelectTreeNodeGuidListByReferenceKey(string referenceKey, IConnectionString connStr)
        {
            return call("sp_getSelectTreeNodeGuidListByReferenceKey", connStr, "@ReferenceKey", referenceKey);
        }

        /// <summary>The GUIDs of the nodes of that type, comma-separated.</summary>
        public static string sp_ACL_DM_QueryNodeGuidByNodeType(SystemNodeType type, IConnectionString connStr)
        {
            return call("sp_ACL_DM_QueryNodeGuidByNodeType", connStr, "@NodeType", (int)type);
        }

        /// <summary>Runs the procedure and joins the first column of its rows with commas.</summary>
        private static string call(string procedure, IConnectionString connStr, params object[] args)
        {
            using (SqlConnection conn = new SqlConnection(connStr.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand(procedure, conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                for (int i = 0; i < args.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)args[i], args[i + 1] ?? DBNull.Value);
                conn.Open();
                System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();
                using (SqlDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                        values.Add(reader[0].ToString());
                return string.Join(",", values);
            }
        }
    }
}
