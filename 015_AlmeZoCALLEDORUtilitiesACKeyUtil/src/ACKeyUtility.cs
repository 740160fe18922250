/*
 * Turns a comma-separated list of entity GUIDs and an AC key into license deploy work items, then
 * records their outcomes in command-tracking tables. GetDeployItems reads the AC's license profile
 * once. For each entity it asks the database which license command applies, drops unsupported
 * ones, and short-circuits renewals whose profile has not changed and entities with no server
 * entry; for the rest it builds a URL-encoded request parameter block from the entity's server
 * row. Every database helper opens its own connection from the constructor's connection string.
 * Once a caller has set each item's result, WriteToCommandTracking stores one header row and one
 * item row for that item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using log4net;
using EncryptDecrypt = AlmeZo.CALLEDOR.Utilities.WebUtilities.EncryptDecrypt;
using Newtonsoft.Json.Linq;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility;

namespace AlmeZo.CALLEDOR.Utilities.ACKeyUtility
{
    public class ACKeyUtility
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ACKeyUtility));

        /// <summary>
        /// Connection details for one entity's server, filled by GetServerInfoFromDatabase from a
        /// single tb_ServerList row; Password holds the decrypted value.
        /// </summary>
        public class ServerInfo
        {
            public string       TargetServerIP = string.Empty;
            public string       TargetPort = string.Empty;
            public string       TargetProtocol = string.Empty;
            public string       ProductID = string.Empty;
            public string       ID = string.Empty;
            public string       Password = string.Empty;
        }

        /// <summary>
        /// One entity's deploy outcome. Items whose request should be sent carry encodedParameters
        /// and a null result, while skipped or failed items carry a result and no parameters.
        /// </summary>
        public class DeployItem
		{
            /// <summary>
            /// TranslateCommandID returns these two IDs for renew and reactivate, and they are
            /// written as the message ID in both tracking rows.
            /// </summary>
            public const int    CMD_ID_RENEW                = 1127;
            public const int    CMD_ID_REACTIVATE           = 1129;
            public string       entityGuid                  = string.Empty;
            /// <summary>
            /// Stays -1 only for unsupported command types, and GetDeployItems never returns those
            /// items.
            /// </summary>
            public int          licenseCmdID                = -1;
            public byte[]       encodedParameters;
            public AlmeZo.CALLEDOR.Utilities.PolicyDatabaseCommonUtility.DeployResult result;
		}

        /// <summary>
        /// Codes returned by sp_GetLicenseCommandType; any other value makes GetDeployItems drop
        /// the entity.
        /// </summary>
        private const int CMD_RENEW = 1;
        private const int CMD_REACTIVATE = 2;

        /*data member*/
        private string      m_connString = string.Empty;
        private string      m_ac = string.Empty;
        private string      m_userName = string.Empty;
        private string[]    m_entityGuids;

        /// <summary>
        /// entityGuids is split on commas with no trimming or empty-entry removal, so "a,,b" yields
        /// three entries including an empty one, and spaces stay part of a GUID; a null entityGuids
        /// throws here.
        /// </summary>
        public ACKeyUtility(string connString, string userName, string ac, string entityGuids)
        {
            this.m_connString = connString;
            this.m_ac = ac;
            this.m_userName = userName;
            this.m_entityGuids = entityGuids.Split(',');
        }

        /// <summary>
        /// Returns items in input order, one for each entity whose command is renew or reactivate;
        /// unsupported entities are logged and left out, so the list can be shorter than the input.
        /// Each entity costs up to three database round trips (command type, profile check for
        /// renewals, server row), plus the shared settings read made once before the loop.
        /// </summary>
        public List<DeployItem> GetDeployItems()
        {
            List<DeployItem>    deployItemList  = new List<DeployItem>();

            // Read once because the settings JSON depends only on the AC key, not on the entity;
            // it is an empty string when the AC has no tb_ACInfo row.
            string activationSettings           = this.GetSettingsFromDatabase();
            foreach (string entityGuid in this.m_entityGuids)
            {
                m_logger.InfoFormat("Get server Info for entity: {0}", entityGuid);
                int licenseCommandType = this.GetLicenseCommandType(entityGuid);
                DeployItem deployItem = new DeployItem();
                deployItem.entityGuid = entityGuid;
                deployItem.licenseCmdID = this.TranslateCommandID(licenseCommandType);
                if (licenseCommandType != ACKeyUtility.CMD_REACTIVATE
                    && licenseCommandType != ACKeyUtility.CMD_RENEW)
                {
                    m_logger.ErrorFormat("The deploy command might not be supported by product {0}, skip it", entityGuid);
                    continue;
                }

                //The license profile of product is not changed
                if (licenseCommandType == ACKeyUtility.CMD_RENEW 
                    && this.IsProfileUnchanged(entityGuid))
                {
                    // A renewal with an unchanged profile gets a Skip result and no parameters;
                    // WriteToCommandTracking counts Skip as a success.
                    string revokeLicenseString = string.Empty;
                    // HttpContext.Current is needed to map the string table path, so this branch
                    // works only inside an ASP.NET request; if the resource cannot be loaded the
                    // message stays empty.
                    var resource = (WebUtilities.XmlUtility.StringTableXmlWrapper)WebUtilities.XmlUtility.XmlResourceManager.GetStringTableResource(System.Web.HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"), CALLEDOR_MembershipUser.CodePage);
                    if (resource != null)
                    {
                        revokeLicenseString = resource.GetDisplayNameByID("ID_ERR_LICENSE_PROFILE_UNCHANGED", "SLF_PRODUCT_TVCS", "UiString", CALLEDOR_MembershipUser.CodePage);
                    }
                    m_logger.InfoFormat("The license profile is unchanged."); 
                    deployItem.result = new DeployResult(CommandTrackingStatus.CTS_Skip, revokeLicenseString, "ERR");
                    deployItemList.Add(deployItem);
                    continue;
                }

                // Reached for reactivations and for renewals whose profile changed; a null result
                // means no tb_ServerList row, which is recorded as a failure item.
                ServerInfo serverInfo = this.GetServerInfoFromDatabase(entityGuid);
                if (serverInfo == null)
                {
                    string revokeLicenseString = string.Empty;
                    var resource = (WebUtilities.XmlUtility.StringTableXmlWrapper)WebUtilities.XmlUtility.XmlResourceManager.GetStringTableResource(System.Web.HttpContext.Current.Server.MapPath("~/App_Data/StringTable.xml"), CALLEDOR_MembershipUser.CodePage);
                    if (resource != null)
                    {
                        revokeLicenseString = resource.GetDisplayNameByID("ID_ERR_NO_ENTRY", "SLF_PRODUCT_TVCS", "UiString", CALLEDOR_MembershipUser.CodePage);
                    }
                    m_logger.InfoFormat("There is no entry in tb_ServerList, the product is not registered.");
                    deployItem.result = new DeployResult(CommandTrackingStatus.CTS_Failure, revokeLicenseString, "ERR");
                    deployItemList.Add(deployItem);
                    continue;
                }

                // Builds key=value pairs joined with '&'. For a renewal the block starts
                // "act=command&commandtype=command_pr_renew_request&ApplyToServer=1&DynamicGetData=1&ServerID="
                // followed by the entity GUID.
                List<string> parameterList = new List<string>();
                parameterList.Add(string.Format("{0}={1}", "act", "command"));
                parameterList.Add(string.Format("{0}={1}", "commandtype", TranslateCommand(licenseCommandType)));
                parameterList.Add(string.Format("{0}={1}", "ApplyToServer", "1"));
                parameterList.Add(string.Format("{0}={1}", "DynamicGetData", "1"));
                parameterList.Add(string.Format("{0}={1}", "ServerID", entityGuid));
                parameterList.Add(string.Format("{0}={1}", "TargetServerIP", serverInfo.TargetServerIP));
                parameterList.Add(string.Format("{0}={1}", "TargetPort", serverInfo.TargetPort));
                parameterList.Add(string.Format("{0}={1}", "TargetProtocol", serverInfo.TargetProtocol));
                parameterList.Add(string.Format("{0}={1}", "ProductID", serverInfo.ProductID));
                // Only ID, Password and Settings are escaped with Uri.EscapeDataString, so a space
                // in the password becomes %20 and an '&' or '=' inside these values cannot split
                // the block; the other values are inserted as read.
                parameterList.Add(string.Format("{0}={1}", "ID", Uri.EscapeDataString(serverInfo.ID)));
                parameterList.Add(string.Format("{0}={1}", "Password", Uri.EscapeDataString(serverInfo.Password)));
                // Settings carries the AC-level JSON, so every item from one call gets the same
                // value.
                parameterList.Add(string.Format("{0}={1}", "Settings", Uri.EscapeDataString(activationSettings)));

                string args = string.Join("&", parameterList.ToArray());
                // ASCII encoding turns any non-ASCII character left in the unescaped values into
                // '?'; the escaped values are already pure ASCII.
                deployItem.encodedParameters = Encoding.ASCII.GetBytes(args);
                // The log copy drops the Password pair, matched by its "Password=" prefix with
                // ordinal comparison, so the decrypted password is not written to the log.
                string loggedArgs = string.Join("&", parameterList.FindAll(p => !p.StartsWith("Password=", StringComparison.Ordinal)).ToArray());
                m_logger.InfoFormat("Parameters({0})", loggedArgs); 
                deployItemList.Add(deployItem);
            }

            return deployItemList;
        }

        /// <summary>
        /// Writes through sp_CreateCommandTracking and then sp_CreateCommandItemTracking on one
        /// open connection; both rows carry the same cmdid. The userName and ac arguments are used,
        /// not the instance fields. item.result must be set, because its ErrCode and Message are
        /// read.
        /// </summary>
        public void WriteToCommandTracking(string userName, string ac, DeployItem item, string commandID = "")
        {
            // A caller-supplied commandID lets several items share one header ID; null or empty
            // falls back to a fresh GUID.
            string grandCommandID   = Guid.NewGuid().ToString();
            if (!String.IsNullOrEmpty(commandID))
            {
                grandCommandID      = commandID;
            }

            using (SqlConnection sqlConn = new SqlConnection(this.m_connString))
            {
                sqlConn.Open();

                // ErrCode is translated into a status string that decides both the header counts
                // and the item's @CIT_Status value.
                string ctsStatus    = CommandTrackingStatus.TranslateIntoCTSErrorCode(item.result.ErrCode);

                using (SqlCommand sqlCmd = new SqlCommand("sp_CreateCommandTracking", sqlConn))
                {
                    sqlCmd.CommandType  = CommandType.StoredProcedure;
                    sqlCmd.Parameters.Add("@cmdid", SqlDbType.Char, 36).Value                   = grandCommandID;
                    sqlCmd.Parameters.Add("@CT_TargetGroup", SqlDbType.Int).Value               = 1;
                    sqlCmd.Parameters.Add("@CT_ReceiverID", SqlDbType.Char, 36).Value           = DBNull.Value;
                    sqlCmd.Parameters.Add("@CT_UserAccessID", SqlDbType.NVarChar, 33).Value     = userName;
                    sqlCmd.Parameters.Add("@CT_MessageID", SqlDbType.Int).Value                 = item.licenseCmdID;
                    sqlCmd.Parameters.Add("@CT_TotalCommandItems", SqlDbType.Int).Value         = 1;
                    sqlCmd.Parameters.Add("@CT_ErrorDescription", SqlDbType.NVarChar, -1).Value = item.result.Message;
                    sqlCmd.Parameters.Add("@CT_Location", SqlDbType.NVarChar, 254).Value        = DBNull.Value;
                    sqlCmd.Parameters.Add("@CT_Parameters", SqlDbType.NVarChar, 1024).Value     = ac;
                    sqlCmd.Parameters.Add("@CT_CommandData", SqlDbType.Image).Value             = DBNull.Value;

                    // The header counts a single item; Success and Skip both count as one success,
                    // and any other status counts as one failure.
                    if (ctsStatus == CommandTrackingStatus.CTS_Success ||
                        ctsStatus == CommandTrackingStatus.CTS_Skip)
                    {
                        sqlCmd.Parameters.Add("@CT_TotalSuccess", SqlDbType.Int).Value              = 1;
                        sqlCmd.Parameters.Add("@CT_TotalFailure", SqlDbType.Int).Value              = 0;
                    }
                    else
                    {
                        sqlCmd.Parameters.Add("@CT_TotalSuccess", SqlDbType.Int).Value              = 0;
                        sqlCmd.Parameters.Add("@CT_TotalFailure", SqlDbType.Int).Value              = 1;
                    }

                    sqlCmd.ExecuteNonQuery();
                }

                using (SqlCommand sqlCmd = new SqlCommand("sp_CreateCommandItemTracking", sqlConn))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.Add("@cmdid", SqlDbType.Char, 36).Value                   = grandCommandID;
                    // Each item row gets its own new GUID, while @cmdid ties it to the header
                    // written above.
                    sqlCmd.Parameters.Add("@cmditemid", SqlDbType.Char, 36).Value               = Guid.NewGuid().ToString();
                    sqlCmd.Parameters.Add("@CIT_ReceiverID", SqlDbType.Char, 36).Value          = item.entityGuid;
                    sqlCmd.Parameters.Add("@CIT_MessageID", SqlDbType.Int).Value                = item.licenseCmdID;
                    sqlCmd.Parameters.Add("@CIT_Status", SqlDbType.Int).Value                   = ctsStatus;
                    sqlCmd.Parameters.Add("@CIT_ErrorDescription", SqlDbType.NVarChar, -1).Value = item.result.Message;
                    sqlCmd.Parameters.Add("@CIT_Location", SqlDbType.NVarChar, 254).Value       = DBNull.Value;
                    sqlCmd.Parameters.Add("@CIT_Parameters", SqlDbType.NVarChar, -1).Value      = ac;
                    sqlCmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads the stored procedure's return value rather than a result set; 1 means renew, 2
        /// means reactivate, and GetDeployItems treats any other value as unsupported.
        /// </summary>
        private int GetLicenseCommandType(string entityGuid)
        {
            using (SqlConnection sqlConn = new SqlConnection(m_connString))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("sp_GetLicenseCommandType", sqlConn))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.Add("@EntityGuid", SqlDbType.Char, 36).Value              = entityGuid;
                    sqlCmd.Parameters.Add("@AC", SqlDbType.Char, 31).Value                      = this.m_ac;
                    sqlCmd.Parameters.Add("@ReturnType", SqlDbType.Int).Direction               = ParameterDirection.ReturnValue;
                    sqlCmd.ExecuteNonQuery();
                    return (int)sqlCmd.Parameters["@ReturnType"].Value;
                }
            }
        }
        /// <summary>
        /// Maps a command type to the commandtype request value; unsupported types give an empty
        /// string, but GetDeployItems never builds parameters for them.
        /// </summary>
        private string TranslateCommand(int licenseCmdType)
        {
            switch (licenseCmdType)
            {
                case CMD_RENEW:
                    return "command_pr_renew_request";
                case CMD_REACTIVATE:
                    return "command_pr_deploy_request";
                default:
                    return string.Empty;
            }
        }

        private int TranslateCommandID(int licenseCmdType)
        {
            switch (licenseCmdType)
            {
                case CMD_RENEW:
                    return 1127;
                case CMD_REACTIVATE:
                    return 1129;
                default:
                    return -1;
            }
        }

        /*retrieve license profile from tb_ACInfo*/
        private string GetSettingsFromDatabase()
        {
            // Takes the Profile column of the first row matching the AC key and wraps it as JSON;
            // a NULL Profile becomes an empty string through ToString, and no matching row gives
            // an empty settings string.
            using (SqlConnection sqlConn    = new SqlConnection(m_connString))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd    = new SqlCommand(@"SELECT Profile FROM tb_ACInfo WHERE AC = @ACKey", sqlConn))
                {
                    sqlCmd.Parameters.Add("@ACKey", SqlDbType.Char, 31).Value                   = this.m_ac;
                    using (SqlDataReader sqlReader  = sqlCmd.ExecuteReader())
                    using (DataTable dt             = new DataTable())
                    {
                        dt.Load(sqlReader);
                        if (dt.Rows.Count > 0)
                        {
                            return this.GetSettingsInJson(dt.Rows[0]["Profile"].ToString());  
                        }

                        m_logger.DebugFormat("There is no such ACKey in database");
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Produces {"settings":{"AC":..., "LicenseProfile":...}} with the profile kept as a JSON
        /// string, not parsed; the whole JSON text is later escaped into the Settings parameter.
        /// </summary>
        private string GetSettingsInJson(string profile)
        {
            JObject settings = new JObject();
            settings.Add("AC", this.m_ac);
            settings.Add("LicenseProfile", profile);

            JObject data = new JObject();
            data.Add("settings", settings);

            return data.ToString();
        }

		/// <summary>
		/// Returns null when no tb_ServerList row has this ServerID; otherwise builds the info from
		/// the first row.
		/// </summary>
		private ServerInfo GetServerInfoFromDatabase(string entityGuid)
		{
			using (SqlConnection sqlConn    = new SqlConnection(m_connString))
			{
				sqlConn.Open();
				using (SqlCommand sqlCmd    = new SqlCommand(@"SELECT Username, Password, ProductID, Port, Protocol, ServerName FROM tb_ServerList WHERE ServerID = @EntityGuid", sqlConn))
				{
					sqlCmd.Parameters.Add("@EntityGuid", SqlDbType.Char, 36).Value              = entityGuid;
					using (SqlDataReader sqlReader  = sqlCmd.ExecuteReader())
					using (DataTable dt             = new DataTable())
					{
						dt.Load(sqlReader);
						if (dt.Rows.Count > 0)
						{
                            ServerInfo serverInfo = new ServerInfo();
                            serverInfo.ID             = dt.Rows[0]["Username"].ToString();
                            // The stored password is decrypted here so that GetDeployItems can
                            // send it in plain form inside the escaped Password parameter.
                            serverInfo.Password       = new EncryptDecrypt().NewDecryptStr(dt.Rows[0]["Password"].ToString());
                            serverInfo.ProductID      = dt.Rows[0]["ProductID"].ToString();
                            serverInfo.TargetPort     = dt.Rows[0]["Port"].ToString();
                            serverInfo.TargetProtocol = dt.Rows[0]["Protocol"].ToString();
                            // ServerName must be an absolute URI. Only its host is kept, so
                            // scheme, port and path are dropped, and a value without a scheme
                            // makes the Uri constructor throw; the port comes from the separate
                            // Port column.
                            serverInfo.TargetServerIP = new Uri(dt.Rows[0]["ServerName"].ToString()).Host;
                            return serverInfo;
						}

                        return null; 
					}
				}
			}
		}

        /// <summary>
        /// A return value of exactly 1 means unchanged; 0 or any other value is read as changed, so
        /// the renewal goes ahead.
        /// </summary>
        private bool IsProfileUnchanged(string entityGuid)
        {
            using (SqlConnection sqlConn = new SqlConnection(m_connString))
            {
                sqlConn.Open();
                using (SqlCommand sqlCmd = new SqlCommand("sp_License_IsProfileUnchanged", sqlConn))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.Add("@EntityGuid", SqlDbType.Char, 36).Value = entityGuid;
                    sqlCmd.Parameters.Add("@AC", SqlDbType.Char, 31).Value = this.m_ac;
                    sqlCmd.Parameters.Add("@RetVal", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                    sqlCmd.ExecuteNonQuery();
                    int isUnchanged = (int)sqlCmd.Parameters["@RetVal"].Value;

                    return isUnchanged == 1 ? true : false;
                }
            }
        }
	}
}
