/*
 * Implements three two-factor-authentication operations for one membership user, each returning
 * the JSON text of a GeneralResponse whose Meta is built with Success. The 2FA switch
 * m_2FA_iEnable and the SMTP server name, port and admin address are read from and written to
 * system configuration through SystemConfigurationXmlWrapper. Saving the switch also writes an
 * audit entry tied to the user. The no-mail list comes from TwoFactorAuthDatabaseUtility and is
 * reduced to non-empty user names. No exceptions are caught, so failures propagate instead of
 * producing a failure Meta.
 */
using System.Collections.Generic;
using System.Data;
using System.Web.Security;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility.DataModels;
using log4net;
using Newtonsoft.Json;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility
{
    public class TwoFactorAuthResource
    {
        #region General flow

        private readonly ILog m_log = LogManager.GetLogger(typeof(TwoFactorAuthResource));
        private CALLEDOR_MembershipUser m_objUser;
        private readonly string m_strUserGuid;
        private readonly string m_strUserName;
        private readonly string m_strInstallPath;
        private readonly TwoFactorAuthDatabaseUtility m_DbUtil;
        /// <summary>
        /// Used only for audit writes; the database helper keeps its own static copy of the same
        /// connection string.
        /// </summary>
        private string m_sqlConnStr;

        /// <summary>
        /// objUser must be non-null because its properties are read at once. The audit connection
        /// string is looked up again on every construction.
        /// </summary>
        public TwoFactorAuthResource(CALLEDOR_MembershipUser objUser)
        {
            m_objUser = objUser;
            m_strUserGuid = objUser.UserGuid;
            m_strUserName = objUser.UserName;
            m_DbUtil = new TwoFactorAuthDatabaseUtility(m_objUser);
            WebConnectionStrings webConnectionStrings = new WebConnectionStrings("db_CMConnectionString");
            m_sqlConnStr = webConnectionStrings.GetConnectionString();
        } // TwoFactorAuthResource

        #endregion

        /// <summary>
        /// Reports the switch and SMTP readiness as data, for example
        /// {"data":{"Enable":true,"SMTPEnable":false},"Meta":{"Result":"1","ErrorCode":"0","ErrorMsg":"Success"}}.
        /// </summary>
        public string QueryTwoFactorAuthConfig()
        {
            m_log.DebugFormat("QueryTwoFactorAuthConfig: QueryTwoFactorAuthConfig() >>>");
            
            string strResponseContent = string.Empty;
            GeneralResponse generalResponse = new GeneralResponse();
            TwoFactorAuthConfig returnResult = new TwoFactorAuthConfig();

            SystemConfigurationXmlWrapper systemConfigurationXmlWrapper = new SystemConfigurationXmlWrapper(true);

            // Only the exact text "1" enables the switch; "0", "" or "true" all read as disabled.
            if (systemConfigurationXmlWrapper.GetValueByParameterName("m_2FA_iEnable") == "1")
            {
                returnResult.Enable = true;
            }
            else
            {
                returnResult.Enable = false;
            }

            string strSMTPServerName = systemConfigurationXmlWrapper.GetValueByParameterName("m_strSMTPServerName");
            string strSMTPServerPort = systemConfigurationXmlWrapper.GetValueByParameterName("m_strSMTPServerPort");
            string strAdminEmailAddress = systemConfigurationXmlWrapper.GetValueByParameterName("m_strAdminEMailAddress");
            // All three values must be non-empty and the port must parse as a positive integer.
            // Port "25" passes, while "0", "-1" or "abc" make SMTPEnable false. This result does
            // not depend on Enable.
            int nSmtpPort = -1;
            // check required field.
            if (!string.IsNullOrEmpty(strSMTPServerName) &&
                !string.IsNullOrEmpty(strSMTPServerPort) && 
                int.TryParse(strSMTPServerPort, out nSmtpPort) &&
                nSmtpPort > 0 &&
                !string.IsNullOrEmpty(strAdminEmailAddress))
            {
                returnResult.SMTPEnable = true;
            }
            else
            {
                returnResult.SMTPEnable = false;
            }

            generalResponse.data = returnResult;
            generalResponse.Meta = ReturnCodeUtility.CreateMeta(TwoFactorAuthGenericError.Success);

            strResponseContent = JsonConvert.SerializeObject(generalResponse);
            m_log.DebugFormat("QueryTwoFactorAuthConfig: QueryTwoFactorAuthConfig() <<<");
            return strResponseContent;
        }

        /// <summary>
        /// strParam must deserialize to an object, such as {"Enable":true}. Any SMTPEnable it
        /// carries is ignored, and an omitted Enable defaults to false, so {} turns 2FA off.
        /// </summary>
        public string SaveTwoFactorAuthConfig(string strParam)
        {
            m_log.DebugFormat("SaveTwoFactorAuthConfig: SaveTwoFactorAuthConfig() >>>");
            
            string strResponseContent = string.Empty;
            TwoFactorAuthConfig request = JsonConvert.DeserializeObject<TwoFactorAuthConfig>(strParam);
            GeneralResponse generalResponse = new GeneralResponse();
            
            SystemConfigurationXmlWrapper systemConfigurationXmlWrapper = new SystemConfigurationXmlWrapper(true);

            if (request.Enable == true)
            {
                systemConfigurationXmlWrapper.SetValueByName("m_2FA_iEnable", "1");
                // The audit entry is written after the setting and is always marked Succeed; only
                // the event ID distinguishes enabling from disabling.
                AuditUtilityModule.AuditUserLog(m_sqlConnStr, m_objUser.UserName, m_objUser.ADGroupName, m_objUser.UserGuid, enAuditEventID.EVENT_2FA_ENABLE, enUserOperationResult.Succeed, null);
            }
            else
            {
                systemConfigurationXmlWrapper.SetValueByName("m_2FA_iEnable", "0");
                AuditUtilityModule.AuditUserLog(m_sqlConnStr, m_objUser.UserName, m_objUser.ADGroupName, m_objUser.UserGuid, enAuditEventID.EVENT_2FA_DISABLE, enUserOperationResult.Succeed, null);
            }

            // No data is set, so the serialized response carries "data":null next to the Meta.
            generalResponse.Meta = ReturnCodeUtility.CreateMeta(TwoFactorAuthGenericError.Success);

            strResponseContent = JsonConvert.SerializeObject(generalResponse);
            m_log.DebugFormat("SaveTwoFactorAuthConfig: SaveTwoFactorAuthConfig() <<<");
            return strResponseContent;
        }

        /// <summary>
        /// Returns {"data":{"Users":[...]},"Meta":{...}}. Names keep the table's row order, and
        /// duplicates are not removed.
        /// </summary>
        public string QueryNoMailUserList()
        {
            m_log.DebugFormat("QueryNoMailUserList: QueryNoMailUserList() >>>");
            
            string strResponseContent = string.Empty;
            GeneralResponse generalResponse = new GeneralResponse();
            NoMailUserList returnResult = new NoMailUserList();

            // The names are copied out as strings, so disposing the table afterwards leaves the
            // list intact.
            using (DataTable dtResult = m_DbUtil.QueryNoMailUserList())
            {
                // construct strAllUserName
                List<string> strAllUserName = new List<string>();
                if (dtResult != null)
                {
                    foreach (DataRow drRow in dtResult.Rows)
                    {
                        // The table must have a UserName column, or the indexer throws. A DBNull
                        // cell is not null but prints as "", so rows "u1", DBNull and "" give
                        // Users ["u1"].
                        if (drRow["UserName"] != null && (!string.IsNullOrEmpty(drRow["UserName"].ToString())))
                        {
                            // user name
                            strAllUserName.Add(drRow["UserName"].ToString());
                        }
                    }
                }

                // An empty table yields an empty Users array rather than null.
                returnResult.Users = strAllUserName;
            }

            generalResponse.data = returnResult;
            generalResponse.Meta = ReturnCodeUtility.CreateMeta(TwoFactorAuthGenericError.Success);

            strResponseContent = JsonConvert.SerializeObject(generalResponse);
            m_log.DebugFormat("QueryNoMailUserList: QueryNoMailUserList() <<<");
            return strResponseContent;
        }
    }
}
