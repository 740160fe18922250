/*
 * Serves the web API's license operations for two products, TMCM and DDCloud, and returns JSON
 * strings built from the LicenseDataModels response types. QueryTmcmPRInfo reads activation-code
 * info through LicenseManagementModule and maps each product's state into a LicenseInfo, using
 * display text from a localized string table. GetTmcmPRInfo serializes that result. ActivateACKey
 * applies a new activation code and then pushes it to the DDCloud server when DDCloud is
 * activated. UpdateLicenseInformation refreshes both products' info from the PR server and then
 * notifies DDCloud. Exceptions raised inside their try blocks are logged and reported through a
 * Meta built by LicenseReturnCodeUtility.CreateMeta rather than rethrown.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Linq;
using AlmeZo.CALLEDOR.Utilities.DDCloud;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule;
using AlmeZo.TMCM.Utilities.WebUtilities.WebAPILicenseUtility.DataModels;
using static AlmeZo.TMCM.Utilities.WebUtilities.WebAPILicenseUtility.DataModels.LicenseDataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
namespace AlmeZo.TMCM.Utilities.WebUtilities.WebAPILicenseUtility
{
    public class LicenseResource
    {
        private readonly ILog m_log = LogManager.GetLogger(typeof(LicenseResource));

        private TMCM_MembershipUser m_objUser;
        private SystemConfigurationXmlWrapper m_sysCfg;
        private readonly string m_strUserGuid;
        private readonly string m_strUserName;
        /// <summary>
        /// Stores the caller's identity and creates a configuration wrapper, which is only loaded
        /// later inside QueryTmcmPRInfo. objUser must not be null, because its UserGuid and
        /// UserName are read at once.
        /// </summary>
        public LicenseResource(TMCM_MembershipUser objUser)
        {
            m_objUser = objUser;
            m_strUserGuid = objUser.UserGuid;
            m_strUserName = objUser.UserName;
            m_sysCfg = new SystemConfigurationXmlWrapper();
        }

        /// <summary>
        /// Builds the license response but does not serialize it. Meta is Success only when every
        /// step inside the try completes. Otherwise Meta is Exception, and Data keeps whatever was
        /// filled before the failure.
        /// </summary>
        public LicenseInfoResponse QueryTmcmPRInfo()
        {
            m_log.DebugFormat("QueryTmcmPRInfo: QueryTmcmPRInfo() >>>");
            var rsp = new LicenseInfoResponse();

            // The string table loads before the try block, so an exception here reaches the
            // caller, and GetTmcmPRInfo catches it. When the table is null, every display text
            // below falls back to its raw resource ID; for example, Version becomes "ID_FULL".
            var StringTable = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(System.IO.Path.Combine(LicenseManagementUtility.GetInstallPath(), "StringTable.xml"), TMCM_MembershipUser.CodePage);

            var strTMCMProduct = StringTable == null ? "ID_TMCM" : StringTable.GetDisplayNameByID("ID_TMCM", "SLF_PRODUCT_TVCS", "UiString");
            var strDDCloudProduct = StringTable == null ? "ID_DDCloud" : StringTable.GetDisplayNameByID("ID_DDCloud", "SLF_PRODUCT_TVCS", "UiString");
            try
            {
                LicenseManagementModule objLicenseManagementModule = new LicenseManagementModule();
                TMCMACInfo objInfo = new TMCMACInfo();
                // Fills objInfo in place with both products' activation-code state, and the
                // DDCloud part is read from objInfo.DDCloud further down.
                objLicenseManagementModule.GetCalledorACInfo(ref objInfo);

                //Data Model variable
                LicenseInfo objTMCMLicenseInfo = new LicenseInfo();
                LicenseInfo objDDCloudLicenseInfo = new LicenseInfo();

                //TMCM
                objTMCMLicenseInfo.ActivationCode = objInfo.ACKey;
                m_log.DebugFormat("GetTmcmPRInfo: [TMCM] ACKey = {0}", objInfo.ACKey);
                m_log.DebugFormat("GetTmcmPRInfo: [TMCM] ACType = {0}", objInfo.ACType.ToString());

                // Any AC type other than Full, including Unknown, is shown with the trial text.
                if (objInfo.ACType == enACKeyType.Full)
                {
                    objTMCMLicenseInfo.Version = StringTable == null ? "ID_FULL" : StringTable.GetDisplayNameByID("ID_FULL", "SLF_PRODUCT_TVCS", "ACType");
                }
                else
                {
                    objTMCMLicenseInfo.Version = StringTable == null ? "ID_TRIAL" : StringTable.GetDisplayNameByID("ID_TRIAL", "SLF_PRODUCT_TVCS", "ACType");
                }

                m_log.DebugFormat("GetTmcmPRInfo: [TMCM] IsInGracePeriod = {0}", objInfo.IsInGracePeriod.ToString());
                m_log.DebugFormat("GetTmcmPRInfo: [TMCM] IsExpired = {0}", objInfo.IsExpired.ToString());

                // Grace is tested before expiry, which sets a precedence. With
                // IsInGracePeriod=true and IsExpired=true, the result is the grace status and
                // PRState.Standard, not Expired, while the flags set afterwards still report
                // IsExpired=1 and IsInGrace=1.
                if (objInfo.IsInGracePeriod == true)
                {
                    objTMCMLicenseInfo.Status = StringTable == null ? "ID_IN_GRACE_PERIOD" : StringTable.GetDisplayNameByID("ID_IN_GRACE_PERIOD", "SLF_PRODUCT_TVCS", "LicenseStatus");
                    objTMCMLicenseInfo.PRStatus = PRState.Standard;
                }
                else if (objInfo.IsExpired == false)
                {
                    objTMCMLicenseInfo.Status = StringTable == null ? "ID_ACTIVATED" : StringTable.GetDisplayNameByID("ID_ACTIVATED", "SLF_PRODUCT_TVCS", "LicenseStatus");
                    objTMCMLicenseInfo.PRStatus = PRState.Activated;
                }
                else
                {
                    objTMCMLicenseInfo.Status = StringTable == null ? "ID_MAINTAIN_EXP" : StringTable.GetDisplayNameByID("ID_MAINTAIN_EXP", "SLF_PRODUCT_TVCS", "LicenseStatus");
                    objTMCMLicenseInfo.PRStatus = PRState.Expired;
                }
                objTMCMLicenseInfo.IsExpired = objInfo.IsExpired == true ? 1 : 0;
                objTMCMLicenseInfo.IsInGrace = objInfo.IsInGracePeriod == true ? 1 : 0;

                m_log.DebugFormat("GetTmcmPRInfo: [TMCM] BeforeExpiredDays = {0}", objInfo.GetExpiredDays);
                m_log.DebugFormat("GetTmcmPRInfo: [TMCM] Expiration date = {0}", objInfo.ExpirationDate.ToString());
                objTMCMLicenseInfo.BeforeExpiredDays = objInfo.GetExpiredDays;
                // The format comes from the string-table entry LocalizedDateFormat. Without a
                // table it is MM/dd/yyyy, so month 3, day 7 renders as 03/07 followed by the year.
                objTMCMLicenseInfo.ExpirationDate = objInfo.ExpirationDate.ToString(StringTable == null ? "MM/dd/yyyy" : StringTable.GetDisplayNameByID("LocalizedDateFormat", "SLF_PRODUCT_TVCS", "LicenseStatus"));

                m_log.DebugFormat("GetTmcmPRInfo: [TMCM] ProductVersionType = {0}", objInfo.ProductVersionType.ToString());
                objTMCMLicenseInfo.Product = string.Format("{0}", strTMCMProduct);

                //DDCloud
                if (objInfo.DDCloud != null && objInfo.DDCloud.IsActivated)
                {
                    // Reached only when objInfo.DDCloud is non-null and reports activation. The
                    // mapping mirrors the TMCM block, with the same grace-before-expiry
                    // precedence.
                    objDDCloudLicenseInfo.ActivationCode = objInfo.DDCloud.ACKey;
                    m_log.DebugFormat("GetTmcmPRInfo: [DDCloud] ACKey = {0}", objInfo.DDCloud.ACKey);
                    m_log.DebugFormat("GetTmcmPRInfo: [DDCloud] ACType = {0}", objInfo.DDCloud.ACType.ToString());

                    if (objInfo.DDCloud.ACType == enACKeyType.Full)
                    {
                        objDDCloudLicenseInfo.Version = StringTable == null ? "ID_FULL" : StringTable.GetDisplayNameByID("ID_FULL", "SLF_PRODUCT_TVCS", "ACType");
                    }
                    else
                    {
                        objDDCloudLicenseInfo.Version = StringTable == null ? "ID_TRIAL" : StringTable.GetDisplayNameByID("ID_TRIAL", "SLF_PRODUCT_TVCS", "ACType");
                    }

                    m_log.DebugFormat("GetTmcmPRInfo: [DDCloud] IsInGracePeriod = {0}", objInfo.DDCloud.IsInGracePeriod.ToString());
                    m_log.DebugFormat("GetTmcmPRInfo: [DDCloud] IsExpired = {0}", objInfo.DDCloud.IsExpired.ToString());

                    if (objInfo.DDCloud.IsInGracePeriod == true)
                    {
                        objDDCloudLicenseInfo.Status = StringTable == null ? "ID_IN_GRACE_PERIOD" : StringTable.GetDisplayNameByID("ID_IN_GRACE_PERIOD", "SLF_PRODUCT_TVCS", "LicenseStatus");
                        objDDCloudLicenseInfo.PRStatus = PRState.Standard;
                    }
                    else if (objInfo.DDCloud.IsExpired == false)
                    {
                        objDDCloudLicenseInfo.Status = StringTable == null ? "ID_ACTIVATED" : StringTable.GetDisplayNameByID("ID_ACTIVATED", "SLF_PRODUCT_TVCS", "LicenseStatus");
                        objDDCloudLicenseInfo.PRStatus = PRState.Activated;
                    }
                    else
                    {
                        objDDCloudLicenseInfo.Status = StringTable == null ? "ID_MAINTAIN_EXP" : StringTable.GetDisplayNameByID("ID_MAINTAIN_EXP", "SLF_PRODUCT_TVCS", "LicenseStatus");
                        objDDCloudLicenseInfo.PRStatus = PRState.Expired;
                    }
                    objDDCloudLicenseInfo.IsExpired = objInfo.DDCloud.IsExpired == true ? 1 : 0;
                    objDDCloudLicenseInfo.IsInGrace = objInfo.DDCloud.IsInGracePeriod == true ? 1 : 0;

                    m_log.DebugFormat("GetTmcmPRInfo: [DDCloud] BeforeExpiredDays = {0}", objInfo.DDCloud.DaysBeforeExpiration);
                    m_log.DebugFormat("GetTmcmPRInfo: [DDCloud] Expiration date = {0}", objInfo.DDCloud.ExpirationDate.ToString());
                    objDDCloudLicenseInfo.BeforeExpiredDays = objInfo.DDCloud.DaysBeforeExpiration;
                    // When there is no table, the fallback here is an empty format string, not
                    // MM/dd/yyyy as for TMCM, and DateTime.ToString treats an empty format as the
                    // general "G" format.
                    objDDCloudLicenseInfo.ExpirationDate = objInfo.DDCloud.ExpirationDate.ToString(StringTable == null ? "" : StringTable.GetDisplayNameByID("LocalizedDateFormat", "SLF_PRODUCT_TVCS", "LicenseStatus"));

                    m_log.DebugFormat("GetTmcmPRInfo: [DDCloud] ProductVersionType = {0}", objInfo.DDCloud.ACVersion.ToString());
                }
                else
                {
                    // Fixed values for a missing or inactive DDCloud license: empty code, version
                    // and date, state NonActivated, IsExpired reported as 1, IsInGrace as 0 and
                    // BeforeExpiredDays as -999.
                    objDDCloudLicenseInfo.ActivationCode = string.Empty;
                    objDDCloudLicenseInfo.Status = StringTable == null ? "ID_NOT_ACTVIATED" : StringTable.GetDisplayNameByID("ID_NOT_ACTVIATED", "SLF_PRODUCT_TVCS", "LicenseStatus");
                    objDDCloudLicenseInfo.PRStatus = PRState.NonActivated;
                    objDDCloudLicenseInfo.ExpirationDate = string.Empty;
                    objDDCloudLicenseInfo.IsExpired = 1;
                    objDDCloudLicenseInfo.IsInGrace = 0;
                    objDDCloudLicenseInfo.BeforeExpiredDays = -999;
                    objDDCloudLicenseInfo.Version = string.Empty;
                }


                //Prepare return data
                objDDCloudLicenseInfo.Product = strDDCloudProduct;
                // TMCM is attached here, and DDCloud, which got its product name in either branch
                // just above, is attached next.
                rsp.Data.TMCM = objTMCMLicenseInfo;
                if (objDDCloudLicenseInfo != null)
                {
                    rsp.Data.DDCloud = objDDCloudLicenseInfo;
                }

                #region Online Service URL

                int iIsSaaSMode = 0;
                // The configuration is loaded here on every query, before the SaaS flag and
                // product language are read from it.
                m_sysCfg.LoadFromFile("");
                var strIsSaaSMode = m_sysCfg.GetValueByParameterName("m_EnableSaaSMode");
                var strProductLanguage = m_sysCfg.GetValueByParameterName("m_strTMS_Language");

                //CLP
                if (int.TryParse(strIsSaaSMode, out iIsSaaSMode) && iIsSaaSMode == 1)
                {
                    // SaaS mode applies only when m_EnableSaaSMode parses as the integer 1; a
                    // value such as "true" fails to parse and falls through to the language check.
                    // In SaaS mode, the link is copied unchanged from m_CLPLicenseUrl.
                    rsp.Data.OnlineLink = m_sysCfg.GetValueByParameterName("m_CLPLicenseUrl");
                }
                else if (string.Equals(strProductLanguage, "ja_JP"))
                {
                    // Only the exact, case-sensitive language value ja_JP gets a built link, and
                    // that link carries the TMCM AC key. Any other language outside SaaS mode
                    // leaves OnlineLink null.
                    rsp.Data.OnlineLink = string.Format("https://clp.almezo.com/ProductInformation/ProductDetail/?lang=ja-JP&ac={0}", objInfo.ACKey);
                }

                #endregion
                // Success is set only after the online-link step, and any earlier failure in the
                // try, including configuration loading, leads to Exception in the catch below.
                rsp.Meta = LicenseReturnCodeUtility.CreateMeta(GeneralError.Success);

            }
            catch (Exception e)
            {
                m_log.ErrorFormat("QueryTmcmPRInfo: Exception={0}", e.ToString());
                rsp.Meta = LicenseReturnCodeUtility.CreateMeta(GeneralError.Exception);
            }

            m_log.DebugFormat("QueryTmcmPRInfo: QueryTmcmPRInfo() <<<");
            return rsp;
        }        

        /// <summary>
        /// Serializes QueryTmcmPRInfo's response to JSON. The catch here handles the string-table
        /// load that QueryTmcmPRInfo performs outside its own try. In that case, the response
        /// created above is returned with an Exception meta and a Data object whose fields are all
        /// null.
        /// </summary>
        public string GetTmcmPRInfo()
        {
            m_log.DebugFormat("GetTmcmPRInfo: GetTmcmPRInfo() >>>");
            string strResult = string.Empty;
            LicenseInfoResponse objResult = new LicenseInfoResponse();
            
            try
            {
                objResult = QueryTmcmPRInfo();

            }
            catch (Exception e)
            {
                m_log.ErrorFormat("GetTmcmPRInfo: Exception={0}", e.ToString());
                objResult.Meta = LicenseReturnCodeUtility.CreateMeta(GeneralError.Exception);
            }

            strResult = JsonConvert.SerializeObject(objResult);
            m_log.DebugFormat("GetTmcmPRInfo: strResult = {0}", strResult);
            m_log.DebugFormat("GetTmcmPRInfo: GetTmcmPRInfo() <<<");
            return strResult;
        }

        /// <summary>
        /// Activates strNewAC for the product selected by iACType and returns a serialized
        /// ActivateACKeyResponse. strOldAC is not validated and is passed straight to Activation.
        /// </summary>
        public string ActivateACKey(string strOldAC, string strNewAC, int iACType)
        {
            m_log.DebugFormat("ActivateACKey: ActivateACKey() >>>");  
            m_log.DebugFormat("ActivateACKey: strOldAC={0}, strNewAC={1}, ACType={2}", strOldAC, strNewAC, iACType);
            string strResult = string.Empty;
            ActivateACKeyResponse objResult = new ActivateACKeyResponse();            
            LicenseManagementModule.enACAppType enACType = LicenseManagementModule.enACAppType.TMCM;

            try
            {
                // Rejects an empty new code and any iACType that is not a defined enACAppType or
                // is neither TMCM nor DDCloud. Such requests get InvalidRequest with Data left
                // null, and no activation is attempted.
                if (String.IsNullOrEmpty(strNewAC) || !System.Enum.IsDefined(typeof(LicenseManagementModule.enACAppType), iACType) || (iACType != (int)LicenseManagementModule.enACAppType.TMCM && iACType != (int)LicenseManagementModule.enACAppType.DDCloud))
                {
                    m_log.ErrorFormat("ActivateACKey: Error. Invalid parameters");
                    objResult.Meta = LicenseReturnCodeUtility.CreateMeta(GeneralError.InvalidRequest);
                }
                else
                {
                    enACType = (LicenseManagementModule.enACAppType)iACType;
                    LicenseManagementModule objLicenseManagementModule = new LicenseManagementModule();
                    //Activation new AC(PR functions)
                    int iActiveRet = objLicenseManagementModule.Activation(strOldAC, strNewAC, enACType);

                    //Notify DDCLOUD if PR return success
                    if (iActiveRet == 0)
                    {                        
                        // The DDCloud notification is best effort: any exception here, including
                        // one from re-reading the AC info, is logged and leaves the response
                        // unchanged.
                        try
                        {
                            TMCMACInfo objInfo = new TMCMACInfo();
                            objLicenseManagementModule.GetCalledorACInfo(ref objInfo);

                            //If DDCloud was activated, send account update API to DDCloud
                            if (objInfo.DDCloud.IsActivated)
                            {
                                string strSqlConnectionString = Config.ConnectionString;
                                DDCloudService DDCloudSvr = new DDCloudService(strSqlConnectionString);

                                DDCloudSettingsManager DDCloudSettingsMgr = new DDCloudSettingsManager(strSqlConnectionString);
                                DDCloudSettings DDCloudCfg = DDCloudSettingsMgr.GetSettings();

                                // Only the settings field of the product whose code changed is
                                // overwritten before the whole settings object is sent. For
                                // example, a DDCloud iACType updates DDCloudAC and leaves TMCMAC
                                // as stored.
                                if (iACType == (int)LicenseManagementModule.enACAppType.TMCM)
                                {
                                    m_log.Debug("ActivateACKey: ApexCentral AC is changed. Start notifying DDCloud server.");
                                    DDCloudCfg.TMCMAC = strNewAC;
                                }
                                else
                                {
                                    m_log.Debug("ActivateACKey: DDCloud AC is changed. Start notifying DDCloud server.");
                                    DDCloudCfg.DDCloudAC = strNewAC;
                                }

                                // A false return is only logged as a warning, and the response
                                // still reports Success.
                                if (DDCloudSvr.UpdateToDDCloudServer(DDCloudCfg) == false)
                                {
                                    m_log.Warn("ActivateACKey: Failed to update AC info to DDCloud server.");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            m_log.Error("ActivateACKey: Failed to update AC info to DDCloud server. Exception=" + e.Message);
                        }
                    }
                    else
                    {
                        m_log.Warn(string.Format("ActivateACKey: Failed to active the new AC. PR error code: {0}", iActiveRet));
                    }

                    // Data and a Success meta are returned whether or not activation succeeded, so
                    // the outcome is in PRErrorCode alone. For example, a PR result of 5 yields
                    // Meta.Result "1" with PRErrorCode "5".
                    ActivateACKeyResponse.ActivateACKeyResponseData objRspData = new ActivateACKeyResponse.ActivateACKeyResponseData();
                    objRspData.PRErrorCode = iActiveRet.ToString();
                    objResult.Data = objRspData;

                    objResult.Meta = LicenseReturnCodeUtility.CreateMeta(GeneralError.Success);
                }

            }
            catch (Exception e)
            {
                // Only failures outside the inner notification try land here, such as one thrown
                // by Activation. Data is cleared, so the JSON carries only the Exception meta.
                m_log.ErrorFormat("ActivateACKey: Exception={0}", e.ToString());
                objResult.Meta = LicenseReturnCodeUtility.CreateMeta(GeneralError.Exception);
                objResult.Data = null;
            }

            strResult = JsonConvert.SerializeObject(objResult);
            m_log.DebugFormat("ActivateACKey: strResult={0}", strResult);
            m_log.DebugFormat("ActivateACKey: ActivateACKey() <<<");
            return strResult;
        }

        /// <summary>
        /// Refreshes each product's AC information from the PR server and returns a serialized
        /// UpdateLicenseResponse with one PR error code per product.
        /// </summary>
        public string UpdateLicenseInformation()
        {
            m_log.DebugFormat("UpdateLicenseInformation: UpdateLicenseInformation() >>>");
            string strResult = string.Empty;

            var objResult = new UpdateLicenseResponse();
            LicenseManagementModule objLicenseManagementModule = new LicenseManagementModule();
            try
            {
                TMCMACInfo objInfo = new TMCMACInfo();
                objLicenseManagementModule.GetCalledorACInfo(ref objInfo);

                // Both codes start at 0 and stay 0 for a product that is skipped. A "0" in the
                // response therefore means either a successful update or no update attempted.
                int iUpdateTMCM = 0;
                int iUpdateDDCloud = 0;

                // TMCM update license info
                if (objInfo.ACType != enACKeyType.Unknown)
                {
                    // TMCM is refreshed whenever its AC type is known, even if it has expired. A
                    // nonzero result is logged and reported, but it does not stop the DDCloud
                    // refresh.
                    iUpdateTMCM = objLicenseManagementModule.UpdateCalledorACInfo(LicenseManagementModule.enACAppType.TMCM);
                    if (iUpdateTMCM != 0)
                    {
                        m_log.ErrorFormat("UpdateLicenseInformation: Fail to update TMCM AC information from PR server.");
                    }
                }

                // DDCloud update license info
                if (objInfo.DDCloud.IsActivated && objInfo.DDCloud.ACType != enACKeyType.Unknown)
                {
                    // DDCloud is refreshed only when it is activated and its AC type is known.
                    iUpdateDDCloud = objLicenseManagementModule.UpdateCalledorACInfo(LicenseManagementModule.enACAppType.DDCloud);
                    if (iUpdateDDCloud != 0)
                    {
                        m_log.ErrorFormat("UpdateLicenseInformation: Fail to update DDCloud AC information from PR server.");
                    }

                    
                }

                // Both status entries are always present in Data, each holding its numeric code as
                // text.
                UpdateLicenseResponse.UpdateLicenseResponseData objRspData = new UpdateLicenseResponse.UpdateLicenseResponseData();
                objRspData.TMCM = new UpdateLicenseResponse.UpdateLicenseResponseData.UpdateLicenseStatus();
                objRspData.DDCloud = new UpdateLicenseResponse.UpdateLicenseResponseData.UpdateLicenseStatus();
                objRspData.TMCM.PRErrorCode = iUpdateTMCM.ToString();
                objRspData.DDCloud.PRErrorCode = iUpdateDDCloud.ToString();
                objResult.Data = objRspData;

                // Update DDCloud update_account API
                try
                {
                    // The activation state tested is the one read before the refresh. The account
                    // update is sent whenever DDCloud was activated and its code is 0, which
                    // includes the case where the refresh was skipped for an Unknown AC type.
                    if (objInfo.DDCloud.IsActivated && iUpdateDDCloud == 0)
                    {
                        string strSqlConnectionString = Config.ConnectionString;
                        DDCloudService DDCloudSvr = new DDCloudService(strSqlConnectionString);

                        if (DDCloudSvr.UpdateToDDCloudServer(null) == false)
                        {
                            m_log.WarnFormat("UpdateLicenseInformation: Fail to send DDCloud update account API.");
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed send is logged as a warning only, and the Success meta set below
                    // still applies.
                    m_log.WarnFormat("UpdateLicenseInformation: Fail to send DDCloud update account API. Exception={0}", e.ToString());
                }

                objResult.Meta = LicenseReturnCodeUtility.CreateMeta(GeneralError.Success);
            }
            catch (Exception e)
            {
                // Reached when reading the AC info or either refresh throws. Data is cleared, so
                // no per-product codes are returned.
                m_log.ErrorFormat("UpdateLicenseInformation: Exception={0}", e.ToString());
                objResult.Meta = LicenseReturnCodeUtility.CreateMeta(GeneralError.Exception);
                objResult.Data = null;
            }

            strResult = JsonConvert.SerializeObject(objResult);
            m_log.DebugFormat("UpdateLicenseInformation: UpdateLicenseInformation() <<<");
            return strResult;
        }
    }
}
