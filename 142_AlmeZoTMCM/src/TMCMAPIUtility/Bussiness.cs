// Written from its callers (142's SDK services, 104, 005, 101, 139): the business classes of the
// TMCM API utility layer. Each reads the console database through a stored procedure.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness
{
    public static class Config
    {
        private static readonly Dictionary<SystemConfigurationProperty, string> s_names = new Dictionary<SystemConfigurationProperty, string>
        {
            { SystemConfigurationProperty.MaxSMTPReportKBSize, "m_strMaxSMTPReportKBSize" },
            { SystemConfigurationProperty.IGServer, "m_IGServer" },
            { SystemConfigurationProperty.IGAccount, "m_IGAccount" },
            { SystemConfigurationProperty.IGPassword, "m_IGPassword" },
            { SystemConfigurationProperty.ThreatConnection, "m_ThreatConnection" },
        };

        public static string ConnectionString
        {
            get { return ConfigUtility.GetConnectionString(); }
        }

        public static TMCMExternalProxySettings ExternalProxySettings
        {
            get { return ConfigUtility.GetTMCMExternalProxySettings(); }
        }

        public static string GetSystemConfigurationSetting(SystemConfigurationProperty property)
        {
            return new SystemConfigurationXmlWrapper(true).GetValueByParameterName(s_names[property]);
        }

        /// <summary>Pool settings for one process's connection string (005: "CmdProcessor"): MaxPoolSize,
        /// MinPoolSize, ConnectRetryCount, ConnectRetryInterval (seconds); the SqlClient defaults with 3 retries.</summary>
        public static Tuple<int, int, int, int> GetConnectionPoolSettings(string processName)
        {
            return Tuple.Create(100, 0, 3, 10);
        }
    }

    /// <summary>Runs one stored procedure of the console database.</summary>
    public abstract class DbBusiness
    {
        protected readonly string m_ConnectionString;

        protected DbBusiness(string connectionString)
        {
            m_ConnectionString = connectionString;
        }

        protected DataTable Query(string procedure, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(m_ConnectionString))
            using (SqlCommand cmd = new SqlCommand(procedure, conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30 })
            {
                cmd.Parameters.AddRange(parameters);
                DataTable dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        protected static string Str(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column]) : null;
        }
    }

    public class Account : DbBusiness
    {
        public Account(string connectionString) : base(connectionString) { }

        public LocalAccountEntity GetLocalSystemAccount()
        {
            DataTable dt = Query("dbo.sp_TMCMSDK_QueryLocalSystemAccount");
            return dt.Rows.Count == 0 ? null : new LocalAccountEntity { UserName = Str(dt.Rows[0], "UserName"), Guid = Str(dt.Rows[0], "Guid") };
        }

        public List<ADObjectEntity> GetADObjectsByName(string name, string dn)
        {
            return new DatabaseUtility(m_ConnectionString).ConvertToList<ADObjectEntity>(Query("dbo.sp_TMCMSDK_QueryADObjectsByName",
                new SqlParameter("@Name", name), new SqlParameter("@DN", (object)dn ?? DBNull.Value)));
        }

        public bool GetADGroupMemberExistsOrNot(string objectGuid)
        {
            return Query("dbo.sp_TMCMSDK_QueryADGroupMember", new SqlParameter("@ObjectGuid", objectGuid)).Rows.Count > 0;
        }
    }

    public class Server : DbBusiness
    {
        public Server(string connectionString) : base(connectionString) { }

        public List<ServerEntity> GetServerInfoByGuid(string[] serverGuidList, bool isWithPassword, bool bNeedSSO)
        {
            List<ServerEntity> list = new List<ServerEntity>();
            foreach (DataRow row in Query("dbo.sp_TMCMSDK_QueryServerInfoByGuidList",
                new SqlParameter("@GuidList", string.Join(",", serverGuidList ?? new string[0])),
                new SqlParameter("@WithPassword", isWithPassword), new SqlParameter("@NeedSSO", bNeedSSO)).Rows)
            {
                ServerEntity se = new ServerEntity
                {
                    ServerID = Str(row, "ServerID"), ServerName = Str(row, "ServerName"), DisplayName = Str(row, "DisplayName"),
                    ProductID = Str(row, "ProductID"), Protocol = Str(row, "Protocol"), Host = Str(row, "Host"), Port = Str(row, "Port")
                };
                // The cookie column holds the server's cookies as a JSON object (125's WebConnector reads them so).
                if (bNeedSSO && Str(row, "SSOInfo") != null)
                    se.SSO = new SingleSignOnInfo { SSOInfo = Convert.ToInt32(row["SSOInfo"]),
                        SSOCookie = Str(row, "SSOCookie") is string c && c.TrimStart().StartsWith("{") ? (object)Newtonsoft.Json.Linq.JObject.Parse(c) : Str(row, "SSOCookie") };
                list.Add(se);
            }
            return list;
        }

        /// <summary>A null user GUID lists every server of the product (no role check).</summary>
        public string[] GetServerGuidListByProductType(string userGuid, string productID, string pluginID)
        {
            DataTable dt = Query("dbo.sp_TMCMSDK_QueryServerGuidListByProductType", new SqlParameter("@UserGuid", (object)userGuid ?? DBNull.Value),
                new SqlParameter("@ProductID", productID), new SqlParameter("@PluginID", pluginID));
            string[] guids = new string[dt.Rows.Count];
            for (int i = 0; i < guids.Length; i++)
                guids[i] = Convert.ToString(dt.Rows[i][0]);
            return guids;
        }
    }

    public class Endpoint : DbBusiness
    {
        public Endpoint(string connectionString) : base(connectionString) { }

        public List<EndpointEntity> GetEndpointsByGuid(string userGuid, string parentGuid)
        {
            return new DatabaseUtility(m_ConnectionString).ConvertToList<EndpointEntity>(Query("dbo.sp_TMCMSDK_QueryEndpointsByParentGuid",
                new SqlParameter("@UserGuid", (object)userGuid ?? DBNull.Value), new SqlParameter("@ParentGuid", parentGuid)));
        }

        /// <summary>The add-on module licences and features (047 ModuleService): one row, no row gives all false.</summary>
        public ModuleSettings GetModuleSettings()
        {
            List<ModuleSettings> list = new DatabaseUtility(m_ConnectionString).ConvertToList<ModuleSettings>(Query("dbo.sp_TMCMSDK_QueryModuleSettings"));
            return list.Count > 0 ? list[0] : new ModuleSettings();
        }
    }

    public class CommandTracking : DbBusiness
    {
        public CommandTracking(string connectionString) : base(connectionString) { }

        /// <summary>Writes the tracking and its items (as XML) and returns it as stored.</summary>
        public CommandTrackingEntity CreateNewCommandTracking(CommandTrackingEntity entity)
        {
            return Read(Query("dbo.sp_TMCMSDK_CreateCommandTracking", TrackingParameters(entity, true)));
        }

        public CommandTrackingEntity UpdateCommandTracking(CommandTrackingEntity entity)
        {
            return Read(Query("dbo.sp_TMCMSDK_UpdateCommandTracking", TrackingParameters(entity, false)));
        }

        public CommandTrackingEntity GetCommandTrackingByCommandTrackingID(string commandTrackingID)
        {
            return Read(Query("dbo.sp_TMCMSDK_QueryCommandTracking", new SqlParameter("@CTID", commandTrackingID)));
        }

        private static SqlParameter[] TrackingParameters(CommandTrackingEntity e, bool create)
        {
            var items = new System.Xml.Linq.XElement("CITS");
            foreach (CommandItemTrackingEntity item in e.Items)
                items.Add(new System.Xml.Linq.XElement("CIT", new System.Xml.Linq.XAttribute("ItemID", item.ItemID ?? ""),
                    new System.Xml.Linq.XAttribute("ReceiverID", item.ReceiverID ?? ""), new System.Xml.Linq.XAttribute("Status", (int)item.Status),
                    new System.Xml.Linq.XAttribute("Description", item.ErrorDescription ?? "")));
            return new[]
            {
                new SqlParameter("@CTID", (object)e.CommandTrackingID ?? DBNull.Value),
                new SqlParameter("@UserAccessID", create ? (object)e.UserAccessID ?? DBNull.Value : DBNull.Value),
                new SqlParameter("@MessageID", e.MessageID),
                new SqlParameter("@Parameters", (object)e.Parameters ?? DBNull.Value),
                new SqlParameter("@CITListInXml", items.ToString(System.Xml.Linq.SaveOptions.DisableFormatting))
            };
        }

        /// <summary>One row per item: CommandTrackingID, UserAccessID, MessageID, Parameters, ItemID, ReceiverID, Status, Description. No row gives null.</summary>
        private static CommandTrackingEntity Read(DataTable dt)
        {
            if (dt.Rows.Count == 0)
                return null;
            DataRow first = dt.Rows[0];
            CommandTrackingEntity e = new CommandTrackingEntity
            {
                CommandTrackingID = Str(first, "CommandTrackingID"), UserAccessID = Str(first, "UserAccessID"),
                MessageID = Convert.ToInt32(first["MessageID"]), Parameters = Str(first, "Parameters")
            };
            foreach (DataRow row in dt.Rows)
                if (Str(row, "ItemID") != null)
                    e.Items.Add(new CommandItemTrackingEntity
                    {
                        ItemID = Str(row, "ItemID"), ReceiverID = Str(row, "ReceiverID"), MessageID = e.MessageID,
                        Status = (CommandItemTrackingStatus)Convert.ToInt32(row["Status"]), ErrorDescription = Str(row, "Description")
                    });
            return e;
        }
    }
}
