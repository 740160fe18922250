/*
 * Checks and drives component updates through the management database. It can tell whether any
 * pattern has been downloaded, cancel a pending download, and send a deploy-now command for one
 * component to one server. SendDeployNowCommand chains the steps in this order: fetch the super
 * user, register its login token, build node info from sp_GetSSOInfo through
 * GenerateNodeInfoByGUID, get page AP info, map the command ID to a deploy type, call DeployNow,
 * then unregister the token. Every connection uses DBConfig's connection string, and IPC
 * construction or queries are attempted up to SQL_RETRY_TIMES times on SqlException. Most failures
 * are logged and turned into false or an empty string, but CancelComponentDownload lets exceptions
 * reach its caller.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.SaaSUtility.ReturnCode;
using AlmeZo.TMCM.Utilities.WebUtilities;


namespace AlmeZo.CALLEDOR.SaaSUtility.Utilities 
{
    public class UpdateUtility
    {
        //query SQL 3 times
        private static int SQL_RETRY_TIMES = 3;
        /// <summary>
        /// Applied as CommandTimeout, in seconds, to each SqlCommand built in this class.
        /// </summary>
        private static int SQL_EXEC_TIMEOUT_IN_SEC = 120;

        //Define deploy component ID. These are the definition form CALLEDOR
        public enum COMPONENT_DEPLOY_COMMAND_ID
        {
            /// <summary>
            /// These values are cast to int and passed as the command ID to GenerateNodeInfo.
            /// SendDeployNowCommand maps only these first four to a deploy type.
            /// </summary>
            PATTERN     = 1101,
            ENGINE      = 1103,
            PROGRAM     = 1105,
            SPAM_RULE   = 1107,
            // Used by 101's QuariVo; no part gives their values: written from that caller, after the ones above.
            DOWNLOAD_COMPONENT_NOW = 1109, DOWNLOAD_COMPONENT_EX_NOW = 1111, NOTIIFY_AGENT_TO_UPDATE = 1113, DEPLOY_COMPONENT_FILE_TO_AGENT = 1115,

        }


        private log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(UpdateUtility));
     
        //Determine if the components have never been downloaded
        public bool IsFirstTimeDownload()
        {
            m_log.DebugFormat("IsFirstTimeDownload: IsFirstTimeDownload() >>>");

            // Returns true when no row of tb_SystemPatternList has a non-null PI_PatternVersion.
            // Any SqlException or other exception also gives true, so an unreachable database is
            // reported as first-time.
            bool bFirstTime = false;
            DBConfig dbConfig = new DBConfig();
            DataTable dtPattern = null;

            //PI_PatternVersion IS NULL and PI_PatternType=-1 for stat pattern ( use db pattern)
            string strSQL = "SELECT TOP 1 PI_PatternType FROM tb_SystemPatternList WITH(NOLOCK) WHERE PI_PatternVersion IS NOT NULL";
            
           
            // TOP 1 is enough because one versioned row proves a download happened. NOLOCK reads
            // without waiting on writers' locks, so uncommitted rows can be counted.
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                {
                    using (SqlCommand sqlCmd = new SqlCommand(strSQL, sqlConnection))
                    {
                        sqlConnection.Open();
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC;
                        
                        using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
                        {
                            using (dtPattern = new DataTable())
                            {
                                da.Fill (dtPattern);

                                // For example, a table whose only rows have a NULL version, such
                                // as the stat pattern noted above, returns zero rows, so the
                                // result is true.
                                if (dtPattern.Rows.Count == 0)
                                {
                                    bFirstTime = true;
                                }
                            }
                        }
                    }
                }
            }
            catch(SqlException ex)
            {
                m_log.ErrorFormat("IsFirstTimeDownload: SQL Exception={0}", ex.ToString());
                bFirstTime = true;
            }
            catch(Exception ex)
            {
                m_log.ErrorFormat("IsFirstTimeDownload: Exception={0}", ex.ToString());
                bFirstTime = true;

            }
           

            m_log.DebugFormat("IsFirstTimeDownload: IsFirstTimeDownload() <<<");

            return bFirstTime;
        }
       
        /// <summary>
        /// Builds the update IPC object in up to three attempts, then asks it to cancel the pending
        /// download request. Nothing is caught here: the third SqlException is rethrown, and
        /// non-SQL exceptions or failures inside CancelDownloadRequest go straight to the caller.
        /// </summary>
        public void CancelComponentDownload()
        {
            m_log.DebugFormat("CancelComponentDownload: CancelComponentDownload() >>>");
            
            DBConfig dbConfig = new DBConfig();
            CALLEDORUpdatesIPC objCALLEDORUpdateIPC = null;


             // On success the loop reaches break, so objCALLEDORUpdateIPC is set whenever the loop
             // ends without throwing. A SqlException on an earlier attempt logs and continues.
             for ( int i = 0; i < SQL_RETRY_TIMES; ++ i )
            {
                try
                {

                    objCALLEDORUpdateIPC = new CALLEDORUpdatesIPC(dbConfig.GetTMCMDBConnStr());

                }
                catch (SqlException ex)
                {
                    if (i == SQL_RETRY_TIMES - 1)
                    {
                        throw ex;
                    }

                    m_log.ErrorFormat("CancelComponentDownload: Fail to init update IPC object. Retry one more time. SQL exception={0}", ex.ToString() );
                    continue;
                }

                break;

            }

            objCALLEDORUpdateIPC.CancelDownloadRequest();

            m_log.DebugFormat("CancelComponentDownload: CancelComponentDownload() <<<");
  
        }

        /// <summary>
        /// Returns true when DeployNow reports SUCCESS or SAME_COMPONENT_IS_RUNNING. It returns
        /// false if the super user, node info or AP info cannot be obtained, if DeployNow gives any
        /// other result, or if anything throws. A SqlException rethrown by a retry loop lands in
        /// the outer catch and also gives false.
        /// </summary>
        public bool SendDeployNowCommand ( string strServerGuid, COMPONENT_DEPLOY_COMMAND_ID eType)
        {
            m_log.DebugFormat("SendDeployNowCommand: SendDeployNowCommand() >>>");

            bool bResult = true;

             // Query the database
           
            try
            {

                // The super user is fetched before the IPC retry loop, but it is checked for null
                // only after that loop.
                CALLEDOR_MembershipUser userInfo = AccountManagement.GetSuperUserInfo();
                DBConfig dbConfig = new DBConfig();
                CALLEDORLoginTokenIPC objLoginTokenIPC = null;

                // A successful attempt breaks at once. The third failure is rethrown to the outer
                // catch below.
                for (int i = 0; i < SQL_RETRY_TIMES; ++i)
                {
                    try
                    {
                        objLoginTokenIPC = new CALLEDORLoginTokenIPC(dbConfig.GetTMCMDBConnStr());
                        break;
                    }
                    catch (SqlException ex)
                    {
                        if (i < SQL_RETRY_TIMES - 1)
                        {
                            m_log.ErrorFormat("SendDeployNowCommand: Fail to init login token IPC object. Retry one more time. SQL exception = {0}", ex.ToString());
                        }
                        else
                        {
                            throw ex;
                        }
                    }

                }

                //super admin
                if (userInfo == null)
                {
                    m_log.ErrorFormat("SendDeployNowCommand: Fail to get super user object.");
                    bResult = false;
                }
                else
                {

                    m_log.DebugFormat("SendDeployNowCommand: Start to register login token");
                    // The token is registered before node info and AP info are built, and
                    // unregistered at the end of the try block. If an exception is thrown in
                    // between, control jumps to the catch without calling UnRegisterLoginToken.
                    objLoginTokenIPC.RegisterLoginToken(userInfo.UserName, userInfo.LoginToken);

                    //Get Information for command execution.
                    //Product ID is should be "OSCE" or "SPE" or others depends on the product type 

                    string strNodeInfo = this.GenerateNodeInfoByGUID(strServerGuid, userInfo, eType);

                    // GenerateNodeInfoByGUID returns empty when sp_GetSSOInfo returns no row for
                    // the GUID, when every query attempt fails, or when parsing a column throws.
                    if (string.IsNullOrEmpty(strNodeInfo))
                    {
                        m_log.ErrorFormat("SendDeployNowCommand: Fail to generate node info for deploying '{0}'.", eType.ToString());
                        bResult = false;

                    }
                    else
                    {
                        // page ap info is a xml and sto send deploy 
                        string strPageApInfo = string.Empty;
                        string strLoginToken = userInfo.LoginToken;
                        // All three arguments are passed by ref, so DeployNow below receives
                        // whatever values this call leaves in strPageApInfo, strLoginToken and
                        // strNodeInfo.
                        userInfo.GetPageApInfo(ref strPageApInfo, ref strLoginToken, ref strNodeInfo);

                        if (string.IsNullOrEmpty(strPageApInfo))
                        {
                            m_log.ErrorFormat("SendDeployNowCommand: Fail to generate AP info for deploying '{0}'.", eType.ToString());
                            bResult = false;
                        }
                        else
                        {

                            string strTrackingID = string.Empty;
                            CALLEDORDeployNowIPC.eDEPLOY_TYPE eDeployType = CALLEDORDeployNowIPC.eDEPLOY_TYPE.UNKNOWN;

                            // For example, SPAM_RULE (1107) maps to ANTI_SPAM_RULE, while
                            // DOWNLOAD_COMPONENT_NOW (1109) or any other value falls to UNKNOWN
                            // and is still sent to DeployNow.
                            switch (eType)
                            {
                                case COMPONENT_DEPLOY_COMMAND_ID.ENGINE:
                                    eDeployType = CALLEDORDeployNowIPC.eDEPLOY_TYPE.ENGINE;
                                    break;

                                case COMPONENT_DEPLOY_COMMAND_ID.PATTERN:
                                    eDeployType = CALLEDORDeployNowIPC.eDEPLOY_TYPE.PATTERN;
                                    break;

                                case COMPONENT_DEPLOY_COMMAND_ID.PROGRAM:
                                    eDeployType = CALLEDORDeployNowIPC.eDEPLOY_TYPE.PROGRAM;
                                    break;

                                case COMPONENT_DEPLOY_COMMAND_ID.SPAM_RULE:
                                    eDeployType = CALLEDORDeployNowIPC.eDEPLOY_TYPE.ANTI_SPAM_RULE;
                                    break;
                                default:
                                    eDeployType = CALLEDORDeployNowIPC.eDEPLOY_TYPE.UNKNOWN;
                                    break;
                            }
                            m_log.DebugFormat("SendDeployNowCommand: Start to deploy '{0}' by IPC.", eType.ToString());

                            // This starting value is only a placeholder, because DeployNow fills
                            // eResult and strTrackingID by ref.
                            CALLEDORDeployNowIPC.eDEPLOY_RESULT eResult = CALLEDORDeployNowIPC.eDEPLOY_RESULT.SUCCESS;

                            CALLEDORDeployNowIPC objDeployNowIPC = null;

                            // This uses the same three-attempt pattern as above, so a third
                            // SqlException goes to the outer catch and the method returns false.
                            for (int i = 0; i < SQL_RETRY_TIMES; ++i)
                            {
                                try
                                {
                                    objDeployNowIPC = new CALLEDORDeployNowIPC(dbConfig.GetTMCMDBConnStr());
                                    break;
                                }
                                catch (SqlException ex)
                                {
                                    if (i == SQL_RETRY_TIMES - 1)
                                    {
                                        throw ex;
                                    }

                                    m_log.ErrorFormat("SendDeployNowCommand: Fail to init deploy now IPC object. Retry one more time. SQL exception={0}", ex.ToString());
                                }

                            }
                           
                            objDeployNowIPC.DeployNow(eDeployType, strNodeInfo, userInfo.UserName, strPageApInfo, strLoginToken, ref strTrackingID, ref eResult);

                            m_log.DebugFormat("SendDeployNowCommand: Deploy error code = {0}", eResult.ToString());

                            // An already running deploy of the same component does not count as a
                            // failure, so bResult stays true in that case.
                            if (eResult != CALLEDORDeployNowIPC.eDEPLOY_RESULT.SAME_COMPONENT_IS_RUNNING && eResult != CALLEDORDeployNowIPC.eDEPLOY_RESULT.SUCCESS)
                            {
                                m_log.ErrorFormat("SendDeployNowCommand: Fail to deploy'{0}' to server '{1}' Error code={2}, Command Tracking ID={3}", eType.ToString(), strServerGuid, eResult.ToString(), strTrackingID);
                                bResult = false;
                            }

                        }
                    }
                }

                // Releases the token registered earlier once the deploy has been attempted,
                // whether or not it was judged a failure.
                objLoginTokenIPC.UnRegisterLoginToken(userInfo.LoginToken);
                
            }   
            catch (Exception ex)
            {
                m_log.ErrorFormat("SendDeployNowCommand: Exception = {0}", ex.ToString());
                bResult = false;
                
            }
             
            m_log.DebugFormat("SendDeployNowCommand: SendDeployNowCommand() <<<");
           
            return bResult;
                

        }

       /// <summary>
       /// Looks up the target server with sp_GetSSOInfo, passing the GUID as char(40). From the
       /// first returned row it builds the node-info string through the user object's
       /// GenerateNodeInfo, passing the command ID as an int and an empty string as the third
       /// argument.
       /// </summary>
       private string GenerateNodeInfoByGUID(string strServerGuid, CALLEDOR_MembershipUser userInfo, COMPONENT_DEPLOY_COMMAND_ID eCommandID)
       {
           m_log.DebugFormat("GenerateNodeInfoByGUID: GenerateNodeInfoByGUID() >>>");
           
           string strNodeInfo = string.Empty;

           try
           {
               DBConfig dbConfig = new DBConfig();
               using (DataTable dtNodeInfo = new DataTable())
               {

                   // Unlike the IPC loops, this loop only logs a SqlException, even on the third
                   // attempt. If every attempt fails, the table stays empty and the method returns
                   // an empty string.
                   for (int i = 0; i < SQL_RETRY_TIMES; ++i)
                   {
                       try
                       {
                           using (SqlConnection sqlConnection = new SqlConnection(dbConfig.GetTMCMDBConnStr()))
                           {
                               using (SqlCommand sqlCmd = new SqlCommand("sp_GetSSOInfo", sqlConnection))
                               {
                                   sqlCmd.CommandType = CommandType.StoredProcedure;
                                   sqlCmd.CommandTimeout = SQL_EXEC_TIMEOUT_IN_SEC;
                                   sqlCmd.Parameters.Add("@strGUID", SqlDbType.Char, 40).Value = strServerGuid;

                                   sqlConnection.Open();
                                   using (SqlDataAdapter da = new SqlDataAdapter(sqlCmd))
                                   {
                                       da.Fill(dtNodeInfo);
                                   }
                               }
                           }

                           break;
                       }
                       catch (SqlException ex)
                       {
                           m_log.ErrorFormat("GenerateNodeInfoByGUID: Fail to get server info from DB. Retry one more time. SQL exception= {0}", ex.ToString());
                       }

                   }


                   // Only row 0 is used. NodeType and TreeView go through int.Parse, so a
                   // non-numeric value or a DBNull (whose ToString is empty) throws
                   // FormatException, which the catch turns into an empty result.
                   if (dtNodeInfo.Rows.Count > 0)
                   {

                       // Generate the node info
                       userInfo.GenerateNodeInfo(
                                                   ref strNodeInfo,
                                                   (eNode_Type)int.Parse(dtNodeInfo.Rows[0]["NodeType"].ToString()),
                                                   "",
                                                   strServerGuid,
                                                   (int)eCommandID,
                                                   dtNodeInfo.Rows[0]["ProductID"].ToString(),
                                                   dtNodeInfo.Rows[0]["EntityID"].ToString(),
                                                   dtNodeInfo.Rows[0]["MenuVersion"].ToString(),
                                                   int.Parse(dtNodeInfo.Rows[0]["TreeView"].ToString()));

                   }


               }

               

           }
           catch (Exception ex)
           {
               m_log.ErrorFormat("GenerateNodeInfoByGUID: Exception ={0}", ex.ToString());
               // The string is cleared in case GenerateNodeInfo set its ref string before failing,
               // because callers test only for empty.
               strNodeInfo = string.Empty;                   
           }

           m_log.DebugFormat("GenerateNodeInfoByGUID: GenerateNodeInfoByGUID() <<<");

           return strNodeInfo;

       }
    
       

    }
}
