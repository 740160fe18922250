/*
 * Deploys one activation code that is passed in as a JSON command-line argument. The argument is
 * parsed, a table of license profiles is built from XML files in the install path, and the key is
 * decomposed and matched against those profiles to find product IDs. Those IDs are matched against
 * the managed servers read from the database, which splits the server IDs into MCP and WSI lists
 * that receive the license; MCP servers may then be sent component commands. Static fields carry
 * state between the steps, so CheckParameters and InitProductProfileInfo must run before the
 * lookup methods. Deployment is attempted up to three times, deprecated keys are skipped, and
 * their rows are deleted from the AC table after a successful run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

using ALMEZO.PR.SERVER;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule;
using AlmeZo.CALLEDOR.Utilities.DDCloud;
using AlmeZo.CALLEDOR.SaaSUtility;
using AlmeZo.CALLEDOR.SaaSUtility.Utilities;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.Xml;
using System.Data;
using Newtonsoft.Json;
using System.Linq;
using SAAS_ERROR_CODE = AlmeZo.CALLEDOR.SaaSUtility.ReturnCode.SAAS_ERROR_CODE;

namespace QuariVo
{
    class Program
    {
        /// <summary>
        /// Shared logger used by every method in the class.
        /// </summary>
        private static ILog m_log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Filled by CheckParameters; Main reads only the first entry of its ACList.
        /// </summary>
        private static InputParam m_InputParam = null;
        /// <summary>
        /// Deserialized product tree from ProductInfos.xml; only InitProductProfileInfo reads it,
        /// to flatten it into m_LicenseProfiles.
        /// </summary>
        private static ProductInfos m_ProductInfos = null;
        /// <summary>
        /// Flat, de-duplicated profile table built by InitProductProfileInfo and searched by
        /// GetProductIDsByACKey; it stays null until that init runs, so the lookup needs the init
        /// first.
        /// </summary>
        private static List<LicenseProfile> m_LicenseProfiles = null;
        // deprecated AC key list
        readonly static List<LicenseProfile> DEPRECATE_AC_LIST = new List<LicenseProfile>()
        {
            new LicenseProfile(){ProductCode="EI", ApplicationCode="DL", OSVersion="ZZ"},
            new LicenseProfile(){ProductCode="EI", ApplicationCode="HS", OSVersion="MC"},
            new LicenseProfile(){ProductCode="TM", ApplicationCode="HS", OSVersion="WW"},
        };

        /// <summary>
        /// Used both as the number of attempts at reading the server list and as the connection
        /// retry count in RemoveUnusedACKeyFromACInfo.
        /// </summary>
        private const int SQL_RETRY_TIMES = 3;
        /// <summary>
        /// Applied as ConnectRetryInterval, which SqlClient reads in seconds; it is not a command
        /// timeout.
        /// </summary>
        private const int SQL_RETRY_TIMEOUT = 30;
        /// <summary>
        /// Maximum number of full deployment attempts in Main; each attempt begins with a
        /// five-second sleep.
        /// </summary>
        private const int DEPLOY_AC_RETRY_TIMES = 3;

        /// <summary>
        /// Compared with the ServerList.Type column: type 0 goes to the MCP list, type 1 to the WSI
        /// list, and servers of any other type get no license.
        /// </summary>
        private const int MCP_PRODUCT_TYPE = 0;
        private const int WSI_PRODUCT_TYPE = 1;

        /// <summary>
        /// Parses the JSON argument into m_InputParam and accepts it only when ACList holds at
        /// least one entry and no entry equals the empty string. Malformed JSON, a JSON null (which
        /// leaves m_InputParam null) or a missing ACList all raise an exception that is caught
        /// here, so every such failure returns false instead of reaching Main.
        /// </summary>
        static bool CheckParameters(string strParam)
        {
            m_log.DebugFormat("CheckParameters: CheckParameters() >>>");

            bool bRet = false;

            try
            {
                m_InputParam = JsonConvert.DeserializeObject<InputParam>(strParam);
                if (m_InputParam.ACList.Count > 0 && !m_InputParam.ACList.Contains(string.Empty))
                {
                    bRet = true;
                }
                else
                {
                    m_log.ErrorFormat("CheckParameters: The AC key is empty.");
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("CheckParameters: Exception={0}", ex.ToString());
                bRet = false;
            }

            m_log.DebugFormat("CheckParameters: CheckParameters() <<<");
            return bRet;
        }

        /// <summary>
        /// Flattens ProductInfos.xml into one LicenseProfile per profile item of each license slot,
        /// walking product, then version, then slot, then item. Each profile combines the product's
        /// type and mapped numeric ID, the version's language and its target and menu versions, and
        /// the item's product, application and OS codes. Any exception, such as a missing file in
        /// the install path, returns false, and m_LicenseProfiles may already hold some entries at
        /// that point.
        /// </summary>
        static bool InitProductProfileInfo()
        {
            m_log.DebugFormat("InitProductProfileInfo: InitProductProfileInfo() >>>");

            bool bRet = false;

            try
            {
                // An existing list is reused, so a second call appends to it; the duplicate check
                // below keeps the entries unique.
                if (m_LicenseProfiles == null)
                {
                    m_LicenseProfiles = new List<LicenseProfile>();
                }

                // The ID mapping is loaded before the loops because every profile needs its
                // product type translated into a numeric product ID.
                IDMappingWrapper idMappingWrapper = XmlResourceManager.GetIDMappingResource(System.IO.Path.Combine(CommonUtility.GetTMCMInstallPath(), "IDMapping.xml"));
                string strProfileInfo = System.IO.Path.Combine(CommonUtility.GetTMCMInstallPath(), "ProductInfos.xml");
                m_log.DebugFormat("InitProductProfileInfo: File Path={0}", strProfileInfo);
                System.Text.StringBuilder strPrdBuilder = new System.Text.StringBuilder("");
                strPrdBuilder.Append(System.IO.File.ReadAllText(strProfileInfo));
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(ProductInfos));
                m_ProductInfos = (ProductInfos)serializer.Deserialize(new System.IO.StringReader(strPrdBuilder.ToString()));

                foreach (ProductInfo productInfo in m_ProductInfos.productInfos)
                {
                    foreach (ProductVersionInfo versionInfo in productInfo.productVersionInfos)
                    {
                        // Versions without license info or slots have no profile items and are
                        // skipped instead of failing the whole load.
                        if (versionInfo.licenseInfo != null && versionInfo.licenseInfo.pr_Slot != null)
                        {
                            foreach (PR_Slot prSlot in versionInfo.licenseInfo.pr_Slot)
                            {
                                foreach (ProfileItem profileItem in prSlot.productProfile.profileItems)
                                {
                                    LicenseProfile profile = new LicenseProfile();

                                    int iProductID = 0;
                                    // Get ProductID from ProductType ID mapping table
                                    iProductID = idMappingWrapper.GetIDbyNameFromIDMappingTable(productInfo.Type, "SLF_PRODUCT_TVCS", "ProductType");
                                    // The ID depends only on the product type, so it is the same
                                    // for every item under one product.
                                    profile.ProductID = iProductID;
                                    profile.ProductType = productInfo.Type;
                                    profile.Language = versionInfo.Language;
                                    profile.ProductVersion = versionInfo.TargetVersion;
                                    profile.MenuVersion = versionInfo.MenuVersion;
                                    profile.ProductCode = profileItem.ProductCode;
                                    profile.ApplicationCode = profileItem.ApplicationCode;
                                    profile.OSVersion = profileItem.OSVersion;

                                    // A profile is added only when no existing entry matches on
                                    // all eight fields; for example, two slots that list the same
                                    // product, application and OS codes for one version produce a
                                    // single entry.
                                    if (!m_LicenseProfiles.Exists(lic => lic.ProductID == profile.ProductID &&
                                        lic.ProductType == profile.ProductType &&
                                        lic.Language == profile.Language &&
                                        lic.ProductVersion == profile.ProductVersion &&
                                        lic.MenuVersion == profile.MenuVersion &&
                                        lic.ApplicationCode == profile.ApplicationCode &&
                                        lic.ProductCode == profile.ProductCode &&
                                        lic.OSVersion == profile.OSVersion))
                                    {
                                        m_LicenseProfiles.Add(profile);
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (LicenseProfile profile in m_LicenseProfiles)
                {
                    m_log.DebugFormat("InitProductProfileInfo: Product Type={0}, Product ID = {1} Language={2}, Product Version={3}, Menu Version={4}, Product Code={5}, Application Code={6}, OS Version={7}",
                        profile.ProductType, profile.ProductID, profile.Language, profile.ProductVersion, profile.MenuVersion, profile.ProductCode, profile.ApplicationCode, profile.OSVersion);
                }

                bRet = true;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("InitProductProfileInfo: Exception={0}", ex.ToString());
                bRet = false;
            }

            m_log.DebugFormat("InitProductProfileInfo: InitProductProfileInfo() <<<");

            return bRet;
        }

        /// <summary>
        /// Reads every managed server joined to its entity info, giving the server ID, product ID,
        /// product and menu version, and server type. The query uses NOLOCK hints and a 30-second
        /// command timeout. SQL errors are not caught here; GetServerIDListByProductIDs catches
        /// SqlException and retries the call.
        /// </summary>
        static List<ServerInfo> GetManagedServerList()
        {
            m_log.DebugFormat("GetManagedServerList: GetManagedServerList() >>>");

            List<ServerInfo> listServers = new List<ServerInfo>();

            m_log.DebugFormat("GetManagedServerList: Start to get managed server list from DB.");
            DataTable dt = new DataTable();
            string queryString = "SELECT ServerList.ServerID, EInfo.EI_ProductType AS ProductID, EInfo.EI_ProductVersion AS ProductVersion, EInfo.EI_MenuVersion AS MenuVersion, ServerList.Type AS ProductType "
                                + "FROM tb_ServerList AS ServerList WITH(NOLOCK) INNER JOIN tb_EntityInfo AS EInfo WITH(NOLOCK) ON EInfo.EI_EntityID = ServerList.ServerID";
            using (SqlConnection conn = new SqlConnection(ConfigUtility.GetConnectionString()))
            {
                conn.Open();
                SqlDataAdapter sda = new SqlDataAdapter(new SqlCommand(queryString, conn) { CommandType = CommandType.Text, CommandTimeout = 30 });
                sda.Fill(dt);

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        ServerInfo serverInfo = new ServerInfo();
                        serverInfo.ServerID = row["ServerID"].ToString();
                        serverInfo.ProductVersion = row["ProductVersion"].ToString();
                        serverInfo.MenuVersion = row["MenuVersion"].ToString();
                        serverInfo.ProductID = row["ProductID"].ToString();
                        // ProductType is the only column converted to a number, because callers
                        // compare it with MCP_PRODUCT_TYPE and WSI_PRODUCT_TYPE; a non-numeric
                        // value throws FormatException, which the caller's SqlException retry does
                        // not catch.
                        serverInfo.ProductType = Convert.ToInt32(row["ProductType"].ToString());
                        listServers.Add(serverInfo);
                    }
                }
            }

            m_log.DebugFormat("GetManagedServerList: GetManagedServerList() <<<");
            return listServers;
        }

        /// <summary>
        /// Deletes from tb_ACInfo every row whose product code, APName and OS version equal one of
        /// the DEPRECATE_AC_LIST entries, with APName matched against ApplicationCode. Main calls
        /// it only after a successful deployment. All exceptions are logged as warnings and
        /// swallowed, so a failed cleanup never changes the exit code.
        /// </summary>
        static void RemoveUnusedACKeyFromACInfo()
        {
            m_log.DebugFormat("RemoveUnusedACKeyFromACInfo: RemoveUnusedACKeyFromACInfo() >>>");

            try
            {
                // Connection-level retries let SqlClient reopen a dropped connection on its own:
                // up to SQL_RETRY_TIMES retries, SQL_RETRY_TIMEOUT seconds apart, with 90 seconds
                // allowed for opening.
                var connBuilder = new SqlConnectionStringBuilder(ConfigUtility.GetConnectionString());
                connBuilder.ConnectRetryCount = SQL_RETRY_TIMES;
                connBuilder.ConnectRetryInterval = SQL_RETRY_TIMEOUT;
                connBuilder.ConnectTimeout = 90;

                string sqlQuery = @"DELETE FROM dbo.tb_ACInfo WHERE ProductCode=@ProductCode AND APName=@APName AND OSVersion=@OSVersion";                 
                using (SqlConnection conn = new SqlConnection(connBuilder.ConnectionString))
                {
                    conn.Open();

                    // One open connection serves every delete, and a new command per entry keeps
                    // the three parameters from being added twice to the same command.
                    foreach (var deprecateAC in DEPRECATE_AC_LIST)
                    {
                        using (SqlCommand cmd = new SqlCommand(sqlQuery, conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = 30;
                            cmd.Parameters.Add("@ProductCode", SqlDbType.VarChar, 64).Value = deprecateAC.ProductCode;
                            cmd.Parameters.Add("@APName", SqlDbType.VarChar, 64).Value = deprecateAC.ApplicationCode;
                            cmd.Parameters.Add("@OSVersion", SqlDbType.VarChar, 64).Value = deprecateAC.OSVersion;

                            cmd.ExecuteNonQuery(); // for delete, insert, update, and set                     
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.WarnFormat("RemoveUnusedACKeyFromACInfo: Exception={0}", ex.ToString());
            }      

            m_log.DebugFormat("RemoveUnusedACKeyFromACInfo: RemoveUnusedACKeyFromACInfo() <<<");
        }

        /// <summary>
        /// Turns product IDs into comma-separated server ID lists, one for MCP servers and one for
        /// WSI servers, returned through the ref parameters. Each entry of listProductIDs must use
        /// the ProductID_ProductVersion_MenuVersion form built by GetProductIDsByACKey. When no
        /// server matches, both outputs become empty strings.
        /// </summary>
        static void GetServerIDListByProductIDs(List<string> listProductIDs, ref string strMCPServerIDList, ref string strWSIServerIDList)
        {
            m_log.DebugFormat("GetServerIDListByProductIDs: GetServerIDListByProductIDs() >>>");

            List<string> listMCPServerIDs = new List<string>();
            List<string> listWSIServerIDs = new List<string>();
            List<ServerInfo> listServers = new List<ServerInfo>();            

            // Makes up to SQL_RETRY_TIMES reads: a SqlException on an earlier attempt moves on to
            // the next one, the last one is rethrown to the caller, and a successful read leaves
            // the loop through the break below.
            for (int i = 0; i < SQL_RETRY_TIMES; i++)
            {
                try
                {
                    listServers = GetManagedServerList();
                }
                catch (SqlException ex)
                {
                    m_log.ErrorFormat("GetServerIDListByProductIDs: Fail to get managed servers info from DB. Try one more time. SQL Exception={0}", ex.ToString());
                    if (i == SQL_RETRY_TIMES - 1) throw;
                    continue;
                }

                break;
            }

            foreach (ServerInfo server in listServers)
            {
                m_log.DebugFormat("GetServerIDListByProductIDs: Server ID={0}, Product ID={1}, Product Type={2}, Product Version={3}, Menu Version={4}", 
                    server.ServerID, server.ProductID, server.ProductType, server.ProductVersion, server.MenuVersion);
                // Example: a server with product ID 12, version 6.0 and menu version 1000 gives
                // "12_6.0_1000", which must equal a key from GetProductIDsByACKey exactly, since
                // List.Contains compares strings ordinally and case-sensitively.
                string strProductID = string.Format("{0}_{1}_{2}", server.ProductID, server.ProductVersion, server.MenuVersion);
                if (listProductIDs.Contains(strProductID))
                {
                    if (server.ProductType == MCP_PRODUCT_TYPE)
                    {
                        listMCPServerIDs.Add(server.ServerID);
                    }
                    else if (server.ProductType == WSI_PRODUCT_TYPE)
                    {
                        listWSIServerIDs.Add(server.ServerID);
                    }
                }
            }

            // string.Join gives an empty string for an empty list, which Main tests with
            // IsNullOrEmpty to decide whether any license is deployed.
            strMCPServerIDList = string.Join(",", listMCPServerIDs);
            strWSIServerIDList = string.Join(",", listWSIServerIDs);

            m_log.DebugFormat("GetServerIDListByProductIDs: MCP Server list = {0}", strMCPServerIDList);
            m_log.DebugFormat("GetServerIDListByProductIDs: WSI Server list = {0}", strWSIServerIDList);

            m_log.DebugFormat("GetServerIDListByProductIDs: GetServerIDListByProductIDs() <<<");
        }

        /// <summary>
        /// Decomposes the key with its dashes removed and collects the IDs of all loaded profiles
        /// whose application code, OS version and product code match the key, ignoring case. A key
        /// OS version of ZZ matches profiles of any OS version. Each ID has the form
        /// ProductID_ProductVersion_MenuVersion and appears once; a key that fails to decompose
        /// yields an empty list, which leaves both server lists empty.
        /// </summary>
        static List<string> GetProductIDsByACKey(string strAC)
        {
            m_log.DebugFormat("GetProductIDsByACKey: GetProductIDsByACKey() >>>");

            List<string> listProductIDs = new List<string>();

            TmPRWrapper.PrActivationCode acInfo = new TmPRWrapper.PrActivationCode();
            int iRet = TmPRWrapper.PR_decomposeActivationCode(strAC.Replace("-", ""), ref acInfo);
            if (iRet == (int)TmPRWrapper.PR_ERROR.SUCCESS)
            {
                m_log.DebugFormat("Product Code={0}, Application Code={1}, OSVersion={2}", acInfo.ProductCode, acInfo.ApplicationName, acInfo.OSVersion);
                foreach (LicenseProfile profile in m_LicenseProfiles)
                {
                    if (acInfo.ApplicationName.ToUpper() == profile.ApplicationCode.ToUpper())
                    {
                        if (acInfo.OSVersion.ToUpper() == "ZZ" || acInfo.OSVersion.ToUpper() == profile.OSVersion.ToUpper())
                        {
                            if (acInfo.ProductCode.ToUpper() == profile.ProductCode.ToUpper())
                            {
                                // Profiles that differ only in language or OS code yield the same
                                // ID, hence the duplicate check.
                                string strProductID = string.Format("{0}_{1}_{2}", profile.ProductID.ToString(), profile.ProductVersion, profile.MenuVersion);
                                if (!listProductIDs.Contains(strProductID))
                                {
                                    listProductIDs.Add(strProductID);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                m_log.DebugFormat("GetProductIDByACKey: Fail to decompose AC, Error Code = {0}", iRet);
            }

            m_log.DebugFormat("GetProductIDsByACKey: Product ID list = '{0}'", string.Join(",", listProductIDs));
            m_log.DebugFormat("GetProductIDsByACKey: GetProductIDsByACKey() <<<");
            return listProductIDs;
        }

        /// <summary>
        /// Returns a SAAS_ERROR_CODE as the process exit code. It is -1 when the argument is
        /// missing or invalid, and INTERNAL_ERROR when the profile table cannot be built, the key
        /// cannot be decomposed or an exception reaches the outer catch. Otherwise it is the result
        /// of the last deployment attempt.
        /// </summary>
        static int Main(string[] args)
        {
            SAAS_ERROR_CODE iRet = SAAS_ERROR_CODE.SUCCESS;

            m_log.InfoFormat("=============================================== Log Start ===========================================================");

            try
            {
                // Set before any deployment step, so it applies to connections opened later in
                // this process through ServicePointManager.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                // The argument check runs first, so a bad argument returns before any profiles are
                // loaded or the database is touched.
                if (args.Length < 1 || !CheckParameters(args[0]))
                {
                    iRet = (SAAS_ERROR_CODE)(-1);
                    return (int)iRet;
                }

                if (!InitProductProfileInfo())
                {
                    m_log.ErrorFormat("Fail to initialize product protifle info.");
                    iRet = SAAS_ERROR_CODE.INTERNAL_ERROR;
                    return (int)iRet;
                }

                // Only the first key is deployed; any further entries in ACList are ignored.
                string strAC = m_InputParam.ACList[0];

                SAAS_ERROR_CODE iDeployRet = SAAS_ERROR_CODE.SUCCESS;
                // Each attempt starts from SUCCESS and repeats every step, including the TMCM key
                // deployment; a failure or a caught exception leads to another attempt until
                // DEPLOY_AC_RETRY_TIMES is reached.
                for (int i = 0; i < DEPLOY_AC_RETRY_TIMES; i++)
                {
                    try
                    {
                        Thread.Sleep(5000); // Sleep 5s to prevent from collision of processing two AC keys at the same time.
                        iDeployRet = SAAS_ERROR_CODE.SUCCESS;

                        bool bDeploySuccess = true;
                        bool bRetDeployTMCMPRAC = true;

                        m_log.DebugFormat("AC={0}", strAC);

                        TM_PR_Wrapper prWrapper = new TM_PR_Wrapper();
                        TmPRWrapper.PrActivationCode acInfo = new TmPRWrapper.PrActivationCode();
                        int iRetDecompose = 0;

                        iRetDecompose = TmPRWrapper.PR_decomposeActivationCode(strAC.Replace("-", ""), ref acInfo);
                        // A key that cannot be decomposed ends the loop at once with no retry.
                        // iRet is set directly while iDeployRet stays SUCCESS, so the check after
                        // the loop keeps INTERNAL_ERROR.
                        if (iRetDecompose != (int)(TmPRWrapper.PR_ERROR.SUCCESS))
                        {
                            m_log.DebugFormat("Fail to decompose AC. Error code={0}({1})", iRetDecompose, (TmPRWrapper.PR_ERROR)iRetDecompose);
                            iRet = SAAS_ERROR_CODE.INTERNAL_ERROR;
                            break;
                        }

                        // A deprecated key leaves the loop with SUCCESS before the success check,
                        // so RemoveUnusedACKeyFromACInfo is not run for it. This comparison is
                        // case-sensitive, unlike the matching in GetProductIDsByACKey.
                        if (DEPRECATE_AC_LIST.FirstOrDefault(item => acInfo.ApplicationName == item.ApplicationCode &&
                            acInfo.ProductCode == item.ProductCode &&
                            acInfo.OSVersion == item.OSVersion) != null)
                        {
                            m_log.WarnFormat("The AC key '{0}' is not support anymore. Skip activation.", strAC);
                            break;
                        }

                        // A TMCM key is deployed to TMCM itself before any product license; if
                        // that fails, the product step below is skipped for this attempt.
                        if (prWrapper.isProductAcCode(strAC))
                        {
                            m_log.DebugFormat("This is TMCM's AC key.");
                            if (!TMCMLicenseUtility.DeployTMCMACKey(strAC))
                            {
                                m_log.ErrorFormat("Fail to deploy/renew TMCM's AC key.");
                                bRetDeployTMCMPRAC = false;
                                iDeployRet = SAAS_ERROR_CODE.INTERNAL_ERROR;
                            }
                        }

                        if (bRetDeployTMCMPRAC)
                        {
                            string strMCPServerIDList = string.Empty;
                            string strWSIServerIDList = string.Empty;
                            GetServerIDListByProductIDs(GetProductIDsByACKey(strAC), ref strMCPServerIDList, ref strWSIServerIDList);

                            // Licensing runs only when at least one matching server exists.
                            // DeployMCPLicense is called whenever either list is non-empty, so it
                            // can receive an empty MCP list.
                            if (!string.IsNullOrEmpty(strMCPServerIDList) || !string.IsNullOrEmpty(strWSIServerIDList))
                            {
                                m_log.DebugFormat("Start to deploy/renew MCP products' license.");
                                SAAS_ERROR_CODE iDeployMCPLicRet = ProductLicenseUtility.DeployMCPLicense(strAC, strMCPServerIDList);
                                if (iDeployMCPLicRet != SAAS_ERROR_CODE.SUCCESS)
                                {
                                    m_log.ErrorFormat("Fail to deploy/renew MCP products' license. MCP license deploy error code = {0}", iDeployMCPLicRet);
                                    iDeployRet = iDeployMCPLicRet;
                                    bDeploySuccess = false;
                                }

                                // WSI servers are handled only after the MCP deployment succeeded,
                                // and they receive the key without dashes.
                                if (bDeploySuccess && !string.IsNullOrEmpty(strWSIServerIDList))
                                {
                                    m_log.DebugFormat("Start to deploy/renew WSI products' license.");
                                    if (!ProductLicenseUtility.DeployWSILicense(strAC.Replace("-", ""), strWSIServerIDList))
                                    {
                                        m_log.ErrorFormat("Fail to deploy/renew WSI products' license.");
                                        bDeploySuccess = false;
                                    }
                                }

                                if (!bDeploySuccess)
                                {
                                    m_log.ErrorFormat("Fail to deploy AC key '{0}'.", strAC);
                                    // AC_IS_USED from the MCP step is kept as it is; every other
                                    // failure, including a WSI failure that left iDeployRet at
                                    // SUCCESS, is reported as INTERNAL_ERROR.
                                    if (iDeployRet != SAAS_ERROR_CODE.AC_IS_USED)
                                    {
                                        iDeployRet = SAAS_ERROR_CODE.INTERNAL_ERROR;
                                    }
                                }
                                else
                                {
                                    m_log.InfoFormat("The AC key '{0}' has been deployed successfully.", strAC);
                                }
                            }

                            // Component commands go out only after a fully successful deployment,
                            // which includes the case where no server matched and nothing was
                            // deployed.
                            if (iDeployRet == SAAS_ERROR_CODE.SUCCESS)
                            {
                                string[] strArray = strMCPServerIDList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                if (strArray.Length != 0)
                                {
                                    UpdateUtility updateComponent = new UpdateUtility();

                                    // Nothing is sent when IsFirstTimeDownload returns true;
                                    // otherwise CancelComponentDownload runs before any command is
                                    // sent.
                                    if (!updateComponent.IsFirstTimeDownload())
                                    {
                                        updateComponent.CancelComponentDownload();
                                        m_log.DebugFormat("Start to send component depoly now command to MCP servers.");
                                        foreach (string strServerID in strArray)
                                        {
                                            m_log.DebugFormat("Send 'Deploy Now' command to server  '{0}'", strServerID);
                                            // Each MCP server receives the same four commands in
                                            // this fixed order, one server at a time.
                                            updateComponent.SendDeployNowCommand(strServerID, UpdateUtility.COMPONENT_DEPLOY_COMMAND_ID.DOWNLOAD_COMPONENT_EX_NOW);
                                            updateComponent.SendDeployNowCommand(strServerID, UpdateUtility.COMPONENT_DEPLOY_COMMAND_ID.DOWNLOAD_COMPONENT_NOW);
                                            updateComponent.SendDeployNowCommand(strServerID, UpdateUtility.COMPONENT_DEPLOY_COMMAND_ID.NOTIIFY_AGENT_TO_UPDATE);
                                            updateComponent.SendDeployNowCommand(strServerID, UpdateUtility.COMPONENT_DEPLOY_COMMAND_ID.DEPLOY_COMPONENT_FILE_TO_AGENT);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in an attempt counts as INTERNAL_ERROR and leads to the
                        // next attempt instead of ending Main.
                        m_log.ErrorFormat("Exception from deploying AC key '{0}': {1}", strAC, ex.ToString());
                        iDeployRet = SAAS_ERROR_CODE.INTERNAL_ERROR;
                    }

                    // Cleanup of deprecated keys runs only after a successful attempt, and the
                    // loop then ends.
                    if (iDeployRet == SAAS_ERROR_CODE.SUCCESS)
                    {
                        RemoveUnusedACKeyFromACInfo();
                        break;
                    }
                    else
                    {
                        m_log.ErrorFormat("Fail to deploy AC key '{0}', retry one more time.", strAC);
                    }
                }

                // When all attempts fail, the last attempt's code becomes the exit code; a SUCCESS
                // here keeps whatever iRet already holds, such as INTERNAL_ERROR from a failed
                // decomposition.
                if (iDeployRet != SAAS_ERROR_CODE.SUCCESS)
                {
                    iRet = iDeployRet;
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised outside an attempt, for example while setting the protocols,
                // are turned into INTERNAL_ERROR.
                m_log.ErrorFormat("Exception={0}", ex.ToString());
                iRet = SAAS_ERROR_CODE.INTERNAL_ERROR;
            }
            m_log.DebugFormat("Return Code = {0}({1})", (int)iRet, iRet.ToString());
            return (int)iRet;
        }
    }
}
