// Declared nowhere in the product's code: written from the callers in 148 (NoticesController, Notices) with only
// the members they use. The news documents, the service behind the controller and the news table access
// (one stored procedure each).
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.DTOs;
using AlmeZo.ExternalSdkUtility.NET.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.DTOs
{
    public class NewsDTO
    {
        public long ID { get; set; }
        public NewsType Type { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public bool IsRead { get; set; }
    }

    /// <summary>The news of the EPAS feed, and of the console database, with their content versions.</summary>
    public class NoticesDocument
    {
        public long NewsAnnounceContentVersion { get; set; }
        public long NewsContentVersion { get; set; }
        public List<NewsDTO> News { get; set; }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.ViewModels
{
    public class NewsRequestViewModel
    {
        public string Guid { get; set; }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Data
{
    public class QueryNewsContentResult
    {
        public long ID { get; set; }
        public NewsType Type { get; set; }
        public long Version { get; set; }
        public string Content { get; set; }
        public bool IsRead { get; set; }
    }

    public class NoticesDatabaseUtility
    {
        private static SqlCommand Procedure(SqlConnection conn, string name, string userGuid)
        {
            SqlCommand cmd = new SqlCommand(name, conn) { CommandType = CommandType.StoredProcedure };
            if (userGuid != null)
                cmd.Parameters.AddWithValue("@UserGuid", userGuid);
            conn.Open();
            return cmd;
        }

        /// <summary>dbo.sp_Notices_QueryNewsContent: the stored news with the user's read flag.</summary>
        public List<QueryNewsContentResult> QueryNewsContent(string userGuid)
        {
            using (SqlConnection conn = new SqlConnection(ConfigUtility.GetConnectionString()))
            using (SqlCommand cmd = Procedure(conn, "dbo.sp_Notices_QueryNewsContent", userGuid))
            {
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return new DatabaseUtility(conn.ConnectionString).ConvertToList<QueryNewsContentResult>(dt);
            }
        }

        /// <summary>dbo.sp_Notices_SaveNewsContent: @News a JSON array of {Type, Version, Content}, @DeleteIDs the IDs to drop.</summary>
        public void SaveNewsContent(NoticesDocument document, List<long> deleteIDs)
        {
            JArray news = new JArray(document.News.Where(n => n != null).Select(n => new JObject
            {
                ["Type"] = (int)n.Type,
                ["Version"] = n.Type == NewsType.Announce ? document.NewsAnnounceContentVersion : document.NewsContentVersion,
                ["Content"] = n.Content
            }));
            using (SqlConnection conn = new SqlConnection(ConfigUtility.GetConnectionString()))
            using (SqlCommand cmd = Procedure(conn, "dbo.sp_Notices_SaveNewsContent", null))
            {
                cmd.Parameters.AddWithValue("@News", news.ToString(Formatting.None));
                cmd.Parameters.AddWithValue("@DeleteIDs", string.Join(",", deleteIDs));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>dbo.sp_Notices_SaveReadRecordByGUID: the user has read the news stored now.</summary>
        public void SaveReadRecordByGUID(string userGuid)
        {
            using (SqlConnection conn = new SqlConnection(ConfigUtility.GetConnectionString()))
            using (SqlCommand cmd = Procedure(conn, "dbo.sp_Notices_SaveReadRecordByGUID", userGuid))
                cmd.ExecuteNonQuery();
        }
    }
}

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services
{
    public class NoticesService
    {
        private readonly Notices m_notices = new Notices();

        /// <summary>Merges the feed's document (when it gave one) into the stored news, then answers the stored news of the user.</summary>
        public NoticesDocument GetNews(IExternalSdkNoticesService noticesService, string userGuid)
        {
            string feed = noticesService.GetNotices();
            if (!string.IsNullOrEmpty(feed))
                m_notices.UpdateNews(userGuid, JsonConvert.DeserializeObject<NoticesDocument>(feed));
            return m_notices.QueryNews(userGuid);
        }

        public void SetAsRead(string userGuid)
        {
            m_notices.UpdateNewsAsRead(userGuid);
        }
    }
}
