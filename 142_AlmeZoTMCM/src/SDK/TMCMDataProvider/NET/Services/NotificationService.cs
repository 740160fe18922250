// Written from its callers (127 MyNotificationService): notification events and their settings in the
// console database.
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Newtonsoft.Json;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    public static class NotificationService
    {
        /// <summary>dbo.sp_TMCMSDK_AddNotification: the event, its task data as JSON and the attached file.</summary>
        public static void AddNotification(NotificationEntity entity)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionStringService.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_TMCMSDK_AddNotification", conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30 })
            {
                cmd.Parameters.AddWithValue("@EventID", entity.EventID);
                cmd.Parameters.AddWithValue("@TaskData", JsonConvert.SerializeObject(entity.NotificationTaskData));
                cmd.Parameters.AddWithValue("@AttachedFileName", (object)entity.AttachedFileName ?? System.DBNull.Value);
                cmd.Parameters.Add("@AttachedFile", SqlDbType.VarBinary, -1).Value = (object)entity.AttachedFile ?? System.DBNull.Value;
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>dbo.sp_TMCMSDK_QueryNotificationSettings: rows of Name, Value; false when the event has none.</summary>
        public static bool GetNotificationSettings(string eventID, ref Dictionary<string, string> settings)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionStringService.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_TMCMSDK_QueryNotificationSettings", conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30 })
            {
                cmd.Parameters.AddWithValue("@EventID", eventID);
                conn.Open();
                using (SqlDataReader rdr = cmd.ExecuteReader())
                    while (rdr.Read())
                        settings[rdr.GetString(0)] = rdr.IsDBNull(1) ? null : rdr.GetValue(1).ToString();
            }
            return settings.Count > 0;
        }
    }
}
