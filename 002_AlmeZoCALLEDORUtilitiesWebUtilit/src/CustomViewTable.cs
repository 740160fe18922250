// Saved and temporary query documents ("custom views") in table tb_CustomViews (no part holds this
// class; written from its callers in 002, 043 and 109). The document itself is kept as its XML.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public static class CustomViewTable
    {
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(QueryDoc));

        /// <summary>Stores the document under a new id (also set as its Guid) and returns that id.</summary>
        public static string InsertCustomView(QueryDocWrapper doc, bool isSaved, ResourceACLType type, IConnectionString connStr)
        {
            doc.Guid = Guid.NewGuid().ToString();
            execute(connStr, "INSERT INTO tb_CustomViews (CV_ID, CV_UserGuid, CV_BasedViewID, CV_Name, CV_ViewType, CV_IsSaved, CV_ACLType, CV_IsShared, CV_QueryDoc) " +
                "VALUES (@ID, @UserGuid, @ViewID, @Name, @ViewType, @IsSaved, @ACLType, 0, @QueryDoc)",
                "@ID", doc.Guid, "@UserGuid", doc.UserGuid ?? "", "@ViewID", doc.ViewID, "@Name", doc.Name,
                "@ViewType", doc.ViewType.ToString(), "@IsSaved", isSaved, "@ACLType", (int)type, "@QueryDoc", toXml(doc));
            return doc.Guid;
        }

        public static bool UpdateCustomView(QueryDocWrapper doc, IConnectionString connStr)
        {
            return execute(connStr, "UPDATE tb_CustomViews SET CV_BasedViewID = @ViewID, CV_Name = @Name, CV_ViewType = @ViewType, CV_QueryDoc = @QueryDoc WHERE CV_ID = @ID",
                "@ID", doc.Guid, "@ViewID", doc.ViewID, "@Name", doc.Name, "@ViewType", doc.ViewType.ToString(), "@QueryDoc", toXml(doc)) > 0;
        }

        public static bool DeleteCustomViewByGuid(string userGuid, string guid, ResourceACLType type, IConnectionString connStr)
        {
            return execute(connStr, "DELETE FROM tb_CustomViews WHERE CV_ID = @ID AND CV_UserGuid = @UserGuid AND CV_ACLType = @ACLType",
                "@ID", guid, "@UserGuid", userGuid, "@ACLType", (int)type) > 0;
        }

        public static bool ShareCustomViewByGuid(string userGuid, string guid, ResourceACLType type, IConnectionString connStr)
        {
            return setShared(userGuid, guid, type, true, connStr);
        }

        public static bool UnShareCustomViewByGuid(string userGuid, string guid, ResourceACLType type, IConnectionString connStr)
        {
            return setShared(userGuid, guid, type, false, connStr);
        }

        /// <summary>The user's own document or one shared with everyone; null when there is none.</summary>
        public static QueryDocWrapper GetUIUsedCustomViewByID(string userGuid, string guid, IConnectionString connStr)
        {
            object xml = scalar(connStr, "SELECT CV_QueryDoc FROM tb_CustomViews WHERE CV_ID = @ID AND (CV_UserGuid = @UserGuid OR CV_IsShared = 1)",
                "@ID", guid, "@UserGuid", userGuid ?? "");
            if (xml == null || xml == DBNull.Value)
                return null;
            using (StringReader reader = new StringReader(xml.ToString()))
                return new QueryDocWrapper((QueryDoc)s_serializer.Deserialize(reader));
        }

        public static string GetProfileNameByID(string guid, IConnectionString connStr)
        {
            object name = scalar(connStr, "SELECT CV_Name FROM tb_CustomViews WHERE CV_ID = @ID", "@ID", guid);
            return name == null || name == DBNull.Value ? string.Empty : name.ToString();
        }

        private static bool setShared(string userGuid, string guid, ResourceACLType type, bool shared, IConnectionString connStr)
        {
            return execute(connStr, "UPDATE tb_CustomViews SET CV_IsShared = @Shared WHERE CV_ID = @ID AND CV_UserGuid = @UserGuid AND CV_ACLType = @ACLType",
                "@Shared", shared, "@ID", guid, "@UserGuid", userGuid, "@ACLType", (int)type) > 0;
        }

        private static string toXml(QueryDocWrapper doc)
        {
            using (StringWriter writer = new StringWriter())
            {
                s_serializer.Serialize(writer, doc.QueryDoc);
                return writer.ToString();
            }
        }

        private static int execute(IConnectionString connStr, string sql, params object[] args)
        {
            using (SqlConnection conn = new SqlConnection(connStr.GetConnectionString()))
            using (SqlCommand cmd = command(conn, sql, args))
                return cmd.ExecuteNonQuery();
        }

        private static object scalar(IConnectionString connStr, string sql, params object[] args)
        {
            using (SqlConnection conn = new SqlConnection(connStr.GetConnectionString()))
            using (SqlCommand cmd = command(conn, sql, args))
                return cmd.ExecuteScalar();
        }

        private static SqlCommand command(SqlConnection conn, string sql, object[] args)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            for (int i = 0; i < args.Length; i += 2)
                cmd.Parameters.AddWithValue((string)args[i], args[i + 1] ?? DBNull.Value);
            conn.Open();
            return cmd;
        }
    }
}
