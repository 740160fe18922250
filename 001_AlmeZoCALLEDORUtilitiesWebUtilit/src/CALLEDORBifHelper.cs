// Records which views, menus and reports a user opened (no part holds this class; written from its
// callers in 001, 109 and 146). Each entry is (category, key, value, user GUID).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    public static class CALLEDORBifHelper
    {
        private static readonly log4net.ILog m_logger = log4net.LogManager.GetLogger(typeof(CALLEDORBifHelper));

        public static void UpdateBIFInfo(string category, string key, string connStr, string value, string userGuid)
        {
            BatchUpdateBIFInfo(connStr, new List<Tuple<string, string, string, string>> { Tuple.Create(category, key, value, userGuid) });
        }

        /// <summary>A failure is logged only: usage records never stop the caller's work.</summary>
        public static void BatchUpdateBIFInfo(string connStr, List<Tuple<string, string, string, string>> items)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    foreach (var item in items)
                        using (SqlCommand cmd = new SqlCommand("usp_BIF_UpdateInfo", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@Category", item.Item1 ?? "");
                            cmd.Parameters.AddWithValue("@Key", item.Item2 ?? "");
                            cmd.Parameters.AddWithValue("@Value", (object)item.Item3 ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@UserGuid", item.Item4 ?? "");
                            cmd.ExecuteNonQuery();
                        }
                }
            }
            catch (Exception e)
            {
                m_logger.Error("BatchUpdateBIFInfo: " + e.Message);
            }
        }
    }
}
