/*
 * Manages license activation for a server install. It combines the native PR library (TmPRWrapper)
 * with a PRRecord.xml record file and binary license profile files under m_strCMRootFolder.
 * Activation splits an activation code into its parts, builds a product image profile from the
 * stored record and the configuration, and calls PR_activation. It then writes the returned
 * profile to lic\<code>.bin and records product code, application name, code, profile path and
 * version in PRRecord.xml. Status queries read the profile path from the record, load the profile
 * and ask the library for license details, state, expiry date and remaining days. Codes TM and OS
 * use the record's top-level MSG entries; every other product code has its own Group element.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using log4net;
using System.Xml.Linq;
using ALMEZO.PR.SERVER;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using static ALMEZO.PR.SERVER.TmPRWrapper;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule
{
    /// <summary>
    /// Holds no state besides m_strCMRootFolder. Each query reloads PRRecord.xml and the license
    /// files from disk, so two instances with the same root see the same data.
    /// </summary>
    public class TM_PR_Wrapper
    {
        /// <summary>
        /// Names of the P elements kept in PRRecord.xml. AddProductToXML and SetPR_XML_ValueByName
        /// create exactly these five entries, and the string literals used in the methods below
        /// must match them character for character.
        /// </summary>
        private const string ID_XML_PR_PRODUCT_NAME = "PC";

        private const string ID_XML_PR_APPLICATION_NAME = "AN";

        private const string ID_XML_PR_ACCODE_NAME = "AC";

        private const string ID_XML_PR_PROFILE_NAME = "ProfileName";

        private const string ID_XML_PR_PRODUCT_VERSION_NAME = "ProductVerion";

        /// <summary>
        /// Product codes compared against PrActivationCode.ProductCode. TM and OS are stored in the
        /// top-level MSG element of PRRecord.xml; the other codes are stored in a Group whose Type
        /// attribute is the code.
        /// </summary>
        public const string ID_PR_SERVER_PRODUCT_CODE = "TM";

        public const string ID_PR_SERVER_PRODUCT_CODE_PROJECT_ONE_FULL = "OS";

        public const string ID_PR_GOLDEN_PRODUCT_CODE = "AP";

        public const string ID_PR_DDCLOUD_PRODUCT_CODE = "AD";

        public const string ID_PR_NEAT_SUITE_PRODUCT_CODE = "NS";

        /// <summary>
        /// Application names accepted for each product code by the activation-code checks below: ON
        /// for OS; VE, HS and VS for TM; ZY for AD; MB in the NS image profile.
        /// </summary>
        private const string ID_PR_ENT_APP_NAME_PROJECT_ONE_FULL = "ON";

        private const string ID_PR_ENT_APP_NAME = "VE";

        private const string ID_PR_SAAS_APP_NAME = "HS";

        private const string ID_PR_STD_APP_NAME = "VS";

        private const string ID_PR_DDCLOUD_APP_NAME = "ZY";

        private const string ID_PR_NEAT_SUITE_APP_NAME = "MB";

        /// <summary>
        /// Product codes of the three add-on modules. Their application names and key codes below
        /// share the ZZ value, which the checkers treat as a catch-all alongside the specific name.
        /// </summary>
        public const string ID_PR_DCS_PRODUCT_CODE = "DC";

        public const string ID_PR_OPS_PRODUCT_CODE = "OP";

        public const string ID_PR_VAS_PRODUCT_CODE = "VA";

        private const string ID_PR_DCS_APP_NAME = "ZZ";

        private const string ID_PR_OPS_APP_NAME = "ZZ";

        private const string ID_PR_VAS_APP_NAME = "ZZ";

        /// <summary>
        /// Application names accepted in a DC or OP code in addition to ZZ.
        /// </summary>
        private const string ID_PR_DCS_AP_CODE_IN_ACKEY = "DA";

        private const string ID_PR_OPS_AP_CODE_IN_ACKEY = "SZ";

        private const string ID_PR_VAS_AP_CODE_IN_ACKEY = "ZZ";

        /// <summary>
        /// OSVersion values tested by isCalledorMainServiceAcCode and isDDCloudAcCode and written
        /// into the image profiles built below.
        /// </summary>
        private const string ID_WINDOWS_PLATFORM = "WW";

        private const string ID_SMB_PLATFORM = "MM";

        private const string ID_ALL_OS_PLATFORM = "ZZ";

        private const string ID_DDCLOUD_OS_PLATFORM = "ZC";

        /// <summary>
        /// The record file. It is always looked up directly under m_strCMRootFolder.
        /// </summary>
        private const string PR_RECORD_FILENAME = "PRRecord.xml";

        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(TM_PR_Wrapper));

        /// <summary>
        /// Size a license profile file must have before Get_LicenseProfile_from_LicenseFile copies
        /// its bytes. The check there uses the literal 80.
        /// </summary>
        private const int PR_LICENSE_PROFILE_LEN = 80;

        private const int PR_SUCCESS = 0;

        private const int PR_ERROR = -1;

        private const int PR_ACTIVATION_CODE_LEN = 31;

        /// <summary>
        /// Modules checked by IsAppActivated. ID_CM has no branch there, so asking about it yields
        /// false.
        /// </summary>
        public enum APP_TYPE
        {
            ID_CM,
            ID_OPS,
            ID_DCS,
            ID_VAS,
            ID_DDCLOUD
        }

        /// <summary>
        /// Root for PRRecord.xml and the lic folder. With the default empty string, Path.Combine
        /// leaves names relative, so they resolve against the process's current directory. Set it
        /// before calling anything that touches files.
        /// </summary>
        public string m_strCMRootFolder = "";

        /// <summary>
        /// Flattened copy of the fields GetPRInformation takes from PrLicenseInfo. Dates and
        /// periods stay in the string form the library returns.
        /// </summary>
        public struct CS_PR_INFO
        {
            public string strExpiredDate;

            public string strCtGracePeriod;

            public string strOSVersion;

            public string strAppName;

            public string strProductCode;

            public string strLaguageVersion;

            public string strAC;

            public bool bIsTrialVersion;
        }

        public TM_PR_Wrapper()
        {
        }

        /// <summary>
        /// Fills prInfoSet with the activation, trial, expiry and grace state of the main product
        /// and of the OPS, VA, DCS and DDCloud modules. Expiry flags start true, so a module that
        /// is not activated reports as expired. Module fields are filled only when IsAppActivated
        /// passes. The method always returns true: failures inside show up as default values, not
        /// as a false return. Each query reopens PRRecord.xml and the license file, so one call
        /// reads them many times.
        /// </summary>
        public bool GetTMCMACInfo(ref PRInfoSet prInfoSet)
        {
            m_log.Info("==> GetTMCMACInfo()");
            // Pre-set so the three inactive-module branches below leave their modules marked
            // expired.
            prInfoSet.bIsExpired = true;
            prInfoSet.bDCSExpired = true;
            prInfoSet.bOPSExpired = true;
            prInfoSet.bVAExpired = true;
            // Top-level AC value. It is null when no such P sits under MSG, and an empty string
            // when the record cannot be loaded.
            prInfoSet.m_ACKey = GetPR_XML_ValueByName("AC", null);
            // True only when the main product is activated and its stored application name is VE
            // or HS.
            prInfoSet.bIsEnterpriseVersion = IsEnterpriseVersion();
            prInfoSet.bIsTrialVersion = IsTrialVersion("TM");
            prInfoSet.bIsExpired = IsExpired("TM");
            prInfoSet.bIsInGrace = IsExpiredWithInGracePeriod("TM");
            // Negative once the expiry date has passed; see GetNumberOfDaysBeforeExpired.
            prInfoSet.nExpiredDays = GetNumberOfDaysBeforeExpired("TM");
            prInfoSet.ExpirationDate = GetExpireationDate("TM");
            // Activation requires the OP group in the record, a readable OP license file and an
            // OP-compatible code inside it.
            prInfoSet.bOPSActivate = IsAppActivated(APP_TYPE.ID_OPS);
            if (prInfoSet.bOPSActivate)
            {
                prInfoSet.bOPSTrialVersion = IsTrialVersion("OP");
                prInfoSet.bOPSExpired = IsExpired("OP");
                prInfoSet.bIsOPSInGrace = IsExpiredWithInGracePeriod("OP");
                prInfoSet.nOPSExpiredDays = GetNumberOfDaysBeforeExpired("OP");
                prInfoSet.OPSExpirationDate = GetExpireationDate("OP");
            }
            else
            {
                m_log.Info("OPS is NOT active");
            }
            // VA has no grace-period query here, so bIsInGrace has no VA counterpart filled by
            // this method.
            prInfoSet.bVAActivate = IsAppActivated(APP_TYPE.ID_VAS);
            if (prInfoSet.bVAActivate)
            {
                prInfoSet.bVATrialVersion = IsTrialVersion("VA");
                prInfoSet.bVAExpired = IsExpired("VA");
                prInfoSet.nVAExpiredDays = GetNumberOfDaysBeforeExpired("VA");
                prInfoSet.VAExpirationDate = GetExpireationDate("VA");
            }
            else
            {
                m_log.Info("VA is NOT active");
            }
            // Same three-step activation test as OPS, applied to the DC group.
            prInfoSet.bDCSActivate = IsAppActivated(APP_TYPE.ID_DCS);
            if (prInfoSet.bDCSActivate)
            {
                prInfoSet.bDCSTrialVersion = IsTrialVersion("DC");
                prInfoSet.bDCSExpired = IsExpired("DC");
                prInfoSet.nDCSExpiredDays = GetNumberOfDaysBeforeExpired("DC");
                prInfoSet.DCSExpirationDate = GetExpireationDate("DC");
            }
            else
            {
                m_log.Info("DCS is NOT active");
            }
            // A fresh ServicePRInfo is created on every call, so nothing from an earlier call
            // carries over.
            prInfoSet.DDCloud = new ServicePRInfo();
            prInfoSet.DDCloud.IsExpired = true;
            prInfoSet.DDCloud.IsActivated = IsAppActivated(APP_TYPE.ID_DDCLOUD);
            if (prInfoSet.DDCloud.IsActivated)
            {
                // The DDCloud code is read from Group Type='AD', not from the top-level entries.
                prInfoSet.DDCloud.ACKey = GetPR_XML_ValueByName("AC", "AD");
                // Marked as enterprise whenever DDCloud is activated, without looking at its
                // application name.
                prInfoSet.DDCloud.IsEnterpriseVersion = true;
                prInfoSet.DDCloud.IsTrialVersion = IsTrialVersion("AD");
                prInfoSet.DDCloud.IsExpired = IsExpired("AD");
                prInfoSet.DDCloud.IsInGracePeriod = IsExpiredWithInGracePeriod("AD");
                prInfoSet.DDCloud.DaysBeforeExpiration = GetNumberOfDaysBeforeExpired("AD");
                prInfoSet.DDCloud.ExpirationDate = GetExpireationDate("AD");
                // A past expiration date forces IsExpired even while the license state still
                // reports grace, so IsExpired and IsInGracePeriod can both be true here.
                if (prInfoSet.DDCloud.DaysBeforeExpiration < 0)
                {
                    prInfoSet.DDCloud.IsExpired = true;
                }
            }
            else
            {
                m_log.Info("DDCloud service is NOT active");
            }
            m_log.Info("<== GetTMCMACInfo()");
            return true;
        }

        /// <summary>
        /// True only for the in-grace expired state from GetLicenseStatus. IsExpired covers the
        /// out-of-grace state, so at most one of the two is true for the same name.
        /// </summary>
        private bool IsExpiredWithInGracePeriod(string strName)
        {
            m_log.Info("==> IsExpiredWithInGracePeriod(), strName = " + strName);
            bool flag = GetLicenseStatus(strName) == PR_STATE_LF.CALLEDOR_PR_STATE_EXPIRED_IN_GRACE_PERIOD;
            m_log.Info("<== IsExpiredWithInGracePeriod(), bResult = " + flag);
            return flag;
        }

        /// <summary>
        /// Reads the profile file named in the record, resolved under m_strCMRootFolder. Bytes are
        /// copied into licenseProfile.lic only when the file is exactly 80 bytes. The result is
        /// still true for any file that opens and closes, so true means the file was readable, not
        /// that lic was filled. Any I/O error is logged and returns false.
        /// </summary>
        private bool Get_LicenseProfile_from_LicenseFile(string strFileName, ref PrLicenseProfile licenseProfile)
        {
            m_log.Info("==> Get_LicenseProfile_from_LicenseFile(), strFileName = " + strFileName);
            string path = Path.Combine(m_strCMRootFolder, strFileName);
            bool result = false;
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                BinaryReader binaryReader = new BinaryReader(fileStream);
                // A fresh FileInfo supplies the length. For a 79- or 81-byte file, lic keeps the
                // value the caller passed in.
                if (new FileInfo(path).Length == 80L)
                {
                    licenseProfile.lic = binaryReader.ReadBytes(80);
                }
                fileStream.Close();
                binaryReader.Close();
                result = true;
            }
            catch (Exception e)
            {
                m_log.Error("Can't access PR file - " + path, e);
            }
            finally
            {
                // Covers the path where an exception skipped the Close calls above. Disposing an
                // already closed stream does nothing more.
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
            }
            m_log.Info("<== Get_LicenseProfile_from_LicenseFile(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Maps a product code to its license file through the ProfileName entry and loads it. TM
        /// and OS are rewritten to an empty string, so their entry is read from the top-level MSG
        /// element. Because strName is ref, the caller's variable changes too: after the call a TM
        /// code reads as empty. Example: DC looks up ProfileName inside Group Type='DC'. When the
        /// lookup returns null (no such entry), the method returns false without opening any file.
        /// </summary>
        private bool GetLicenseFile(ref string strName, ref PrLicenseProfile licenseProfile)
        {
            m_log.Info("==> GetLicenseFile(), strName = " + strName);
            bool result = false;
            strName = ((strName == "TM" || strName == "OS") ? "" : strName);
            string pR_XML_ValueByName = GetPR_XML_ValueByName("ProfileName", strName);
            if (pR_XML_ValueByName == null)
            {
                m_log.Warn("strLicenseFileName is empty");
            }
            else
            {
                result = Get_LicenseProfile_from_LicenseFile(pR_XML_ValueByName, ref licenseProfile);
            }
            m_log.Info("<== GetLicenseFile(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Returns true whenever GetLicenseFile can open the profile file; the length check inside
        /// does not change the result. The loaded profile is discarded.
        /// </summary>
        private bool IsLicenseFileExist(string strName)
        {
            m_log.Info("==> IsLicenseFileExist(), strName = " + strName);
            bool flag = false;
            PrLicenseProfile licenseProfile = default(PrLicenseProfile);
            flag = GetLicenseFile(ref strName, ref licenseProfile);
            m_log.Info("<== IsLicenseFileExist(), bIsExist = " + flag);
            return flag;
        }

        /// <summary>
        /// Loads the profile and asks PR_getLicenseInfo to parse it. Returns -1 when the file
        /// cannot be read, otherwise the library's code. Only 0 fills structPRInfo; on any other
        /// code structPRInfo keeps its incoming values.
        /// </summary>
        private int GetPRInformation(string strName, ref CS_PR_INFO structPRInfo)
        {
            m_log.Info("==> GetPRInformation(), strName = " + strName);
            int iRetCode = -1;
            PrLicenseProfile licenseProfile = default(PrLicenseProfile);
            PrLicenseInfo prLicenseInfo = default(PrLicenseInfo);
            if (GetLicenseFile(ref strName, ref licenseProfile))
            {
                // licenseProfile is left at its default if the file was not exactly 80 bytes, and
                // the library then parses that default.
                iRetCode = TmPRWrapper.PR_getLicenseInfo(ref licenseProfile, ref prLicenseInfo);
                if (iRetCode == 0)
                {
                    structPRInfo.strAppName = prLicenseInfo.ApplicationName;
                    structPRInfo.strProductCode = prLicenseInfo.ProductCode;
                    // Any VersionType whose first character is not '1' counts as trial, for
                    // example '0' or '2'.
                    structPRInfo.bIsTrialVersion = ((prLicenseInfo.VersionType[0] != '1') ? true : false);
                    structPRInfo.strCtGracePeriod = prLicenseInfo.GracePeriod;
                    structPRInfo.strLaguageVersion = prLicenseInfo.LanguageVersion;
                    // strOSVersion receives the same LanguageVersion value as strLaguageVersion.
                    structPRInfo.strOSVersion = prLicenseInfo.LanguageVersion;
                    structPRInfo.strExpiredDate = prLicenseInfo.ExpirationDate;
                    structPRInfo.strAC = prLicenseInfo.AC;
                }
                else
                {
                    m_log.Error("PR_getLicenseInfo failed (Code:" + iRetCode + ")");
                }
            }
            else
            {
                m_log.Error("GetLicenseFile failed");
            }
            m_log.Info("<== GetPRInformation(), iRetCode = " + iRetCode);
            return iRetCode;
        }

        /// <summary>
        /// Strips the dashes from a displayed code, then splits the result into its fields in
        /// l_structAC. Returns true only when both library calls return 0. strDashAc itself is not
        /// modified here.
        /// </summary>
        private bool DecomposeActivationCode(ref string strDashAc, ref PrActivationCode l_structAC)
        {
            m_log.Info("==> DecomposeActivationCode(), strDashAC = " + strDashAc);
            bool result = false;
            // Initial capacity 32 is one more than PR_ACTIVATION_CODE_LEN.
            StringBuilder stringBuilder = new StringBuilder(32);

            int num = TmPRWrapper.PR_removeAcDash(strDashAc, stringBuilder);
            if (num == 0)
            {
                // Decomposition runs on the dashless form; passing the dashed string straight in
                // is not attempted.
                num = TmPRWrapper.PR_decomposeActivationCode(stringBuilder.ToString(), ref l_structAC);
                if (num == 0)
                {
                    result = true;
                }
                else
                {
                    m_log.Error("PR_decomposeActivationCode failed (Code:" + num + ")");
                }
            }
            else
            {
                m_log.Error("PR_removeAcDash failed (Code:" + num + ")");
            }
            m_log.Info("<== DecomposeActivationCode(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Decides whether a code activates the main service. AP and NS codes pass in either mode.
        /// Otherwise product code, application name and OS version must all be in the lists for the
        /// current mode. SaaS mode comes from xmlEnableSaaSMode when given, otherwise from
        /// m_EnableSaaSMode in the system configuration, where "1" means on. Example: TM/HS/WW
        /// passes in SaaS mode but fails outside it, because HS is not in the non-SaaS TM list.
        /// OS/ON/MM passes only outside SaaS mode, since SaaS mode needs WW or ZZ.
        /// </summary>
        public bool isCalledorMainServiceAcCode(string strDashAC, bool? xmlEnableSaaSMode = null)
        {
            m_log.Info("==> isCalledorMainServiceAcCode(), strDashAC = " + strDashAC);
            bool result = false;
            bool isSaaSMode = false;
            // A null argument makes every call load the configuration file. isProductAcCode passes
            // null, so it pays that cost each time.
            if(!xmlEnableSaaSMode.HasValue)
            {
                SystemConfigurationXmlWrapper _config = new SystemConfigurationXmlWrapper();
                _config.LoadFromFile();
                // Any value other than exactly "1", including a missing one, means non-SaaS.
                isSaaSMode = _config.GetValueByParameterName("m_EnableSaaSMode") == "1";
            }
            else
            {
                isSaaSMode = (bool)xmlEnableSaaSMode;
            }
            m_log.DebugFormat("Is SaaS Mode : {0}", isSaaSMode);
            
            PrActivationCode l_structAC = default(PrActivationCode);
            // A failure is only logged. The checks below still run on whatever l_structAC holds
            // after the failed call.
            if (!DecomposeActivationCode(ref strDashAC, ref l_structAC))
            {
                m_log.Error("DecomposeActivationCode failed");
            }
            m_log.DebugFormat("AC Key Info. AC:{0}, ProductCpde:{1}, ApplicationCode:{2}, OSVersion:{3}", strDashAC, l_structAC.ProductCode, l_structAC.ApplicationName, l_structAC.OSVersion);
            // AP is accepted here and by every module checker, so such a code counts as valid for
            // every product.
            if (l_structAC.ProductCode == "AP")
            {
                result = true;
            }
            else if (l_structAC.ProductCode == "NS")
            {
                result = true;
            }
            else
            {
                // flag tests the OS version, flag2 the application name and flag3 the product
                // code. All three start false, so a product code other than TM or OS ends with
                // false.
                bool flag = false;
                bool flag2 = false;
                bool flag3 = false;
                // In SaaS mode, TM also accepts HS, and OS also accepts HS, but OS then needs WW
                // or ZZ instead of MM.
                if (isSaaSMode)
                {
                    if (l_structAC.ProductCode == "TM")
                    {
                        flag = (l_structAC.OSVersion == "WW" || l_structAC.OSVersion == "ZZ");
                        flag2 = (l_structAC.ApplicationName == "VE" || l_structAC.ApplicationName == "HS" || l_structAC.ApplicationName == "VS" || l_structAC.ApplicationName == "ZZ");
                        flag3 = (l_structAC.ProductCode == "TM");
                    }
                    else if (l_structAC.ProductCode == "OS")
                    {
                        flag = (l_structAC.OSVersion == "WW" || l_structAC.OSVersion == "ZZ");
                        flag2 = (l_structAC.ApplicationName == "ON" || l_structAC.ApplicationName == "HS" || l_structAC.ApplicationName == "ZZ");
                        flag3 = (l_structAC.ProductCode == "OS");
                    }
                }
                else if (l_structAC.ProductCode == "TM")
                {
                    flag = (l_structAC.OSVersion == "WW" || l_structAC.OSVersion == "ZZ");
                    flag2 = (l_structAC.ApplicationName == "VE" || l_structAC.ApplicationName == "VS" || l_structAC.ApplicationName == "ZZ");
                    flag3 = (l_structAC.ProductCode == "TM");
                }
                else if (l_structAC.ProductCode == "OS")
                {
                    flag = (l_structAC.OSVersion == "MM" || l_structAC.OSVersion == "ZZ");
                    flag2 = (l_structAC.ApplicationName == "ON" || l_structAC.ApplicationName == "ZZ");
                    flag3 = (l_structAC.ProductCode == "OS");
                }
                result = (flag && flag2 && flag3);
            }
            m_log.Info("<== isCalledorMainServiceAcCode(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// True if any of the five checkers accepts the code; evaluation stops at the first true.
        /// Each checker decomposes the code again, and the main-service check also reads the SaaS
        /// setting from the configuration.
        /// </summary>
        public bool isProductAcCode(string strDashAC)
        {
            m_log.Info("==> isProductAcCode(), strDashAC = " + strDashAC);
            bool result = false;
            result = (isCalledorMainServiceAcCode(strDashAC, null) || isDcsAcCode(strDashAC) || isOpsAcCode(strDashAC) || isVasAcCode(strDashAC) || isDDCloudAcCode(strDashAC));
            m_log.Info("<== isProductAcCode(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Accepts AP codes, and AD codes whose application name is ZY and OS version ZC. Anything
        /// else is false, including a code that fails to decompose. Unlike the VA and OPS checkers,
        /// NS is not accepted.
        /// </summary>
        public bool isDDCloudAcCode(string strDashAC)
        {
            m_log.Info("==> isDDCloudAcCode(), strDashAC = " + strDashAC);
            bool result = false;
            PrActivationCode l_structAC = default(PrActivationCode);
            if (!DecomposeActivationCode(ref strDashAC, ref l_structAC))
            {
                m_log.Error("DecomposeActivationCode failed");
            }
            else if (l_structAC.ProductCode == "AP")
            {
                result = true;
            }
            else if (l_structAC.ProductCode == "AD" && "ZY" == l_structAC.ApplicationName && "ZC" == l_structAC.OSVersion)
            {
                result = true;
            }
            m_log.Info("==> isDDCloudAcCode(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Accepts AP codes and DC codes with application name DA or ZZ. NS codes are rejected
        /// here, unlike in isVasAcCode and isOpsAcCode.
        /// </summary>
        public bool isDcsAcCode(string strDashAC)
        {
            m_log.Info("==> isDcsAcCode(), strDashAC = " + strDashAC);
            bool result = false;
            PrActivationCode l_structAC = default(PrActivationCode);
            if (!DecomposeActivationCode(ref strDashAC, ref l_structAC))
            {
                m_log.Error("DecomposeActivationCode failed");
            }
            else if (l_structAC.ProductCode == "AP")
            {
                result = true;
            }
            else if (l_structAC.ProductCode == "DC" && ("DA" == l_structAC.ApplicationName || "ZZ" == l_structAC.ApplicationName))
            {
                result = true;
            }
            m_log.Info("==> isDcsAcCode(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Accepts AP and NS codes of any kind, and VA codes whose application name is ZZ.
        /// </summary>
        public bool isVasAcCode(string strDashAC)
        {
            m_log.Info("==> isVasAcCode(), strDashAC = " + strDashAC);
            bool result = false;
            PrActivationCode l_structAC = default(PrActivationCode);
            if (!DecomposeActivationCode(ref strDashAC, ref l_structAC))
            {
                m_log.Error("DecomposeActivationCode failed");
            }
            else if (l_structAC.ProductCode == "AP")
            {
                result = true;
            }
            else if (l_structAC.ProductCode == "NS")
            {
                result = true;
            }
            else if (l_structAC.ProductCode == "VA" && ("ZZ" == l_structAC.ApplicationName || "ZZ" == l_structAC.ApplicationName))
            {
                result = true;
            }
            m_log.Info("==> isVasAcCode(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Accepts AP and NS codes of any kind, and OP codes with application name SZ or ZZ.
        /// </summary>
        public bool isOpsAcCode(string strDashAC)
        {
            m_log.Info("==> isOpsAcCode(), strDashAC = " + strDashAC);
            bool result = false;
            PrActivationCode l_structAC = default(PrActivationCode);
            if (!DecomposeActivationCode(ref strDashAC, ref l_structAC))
            {
                m_log.Error("DecomposeActivationCode failed");
            }
            else if (l_structAC.ProductCode == "AP")
            {
                result = true;
            }
            else if (l_structAC.ProductCode == "NS")
            {
                result = true;
            }
            else if (l_structAC.ProductCode == "OP" && ("SZ" == l_structAC.ApplicationName || "ZZ" == l_structAC.ApplicationName))
            {
                result = true;
            }
            m_log.Info("==> isOpsAcCode(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Checks that the code stored inside a module's license file fits that module. The AC from
        /// PR_getLicenseInfo is re-dashed with PR_composeAcDash and passed to the matching checker.
        /// TM goes through isProductAcCode, so a code accepted for any product passes for TM. Names
        /// other than TM, OP, DC, VA and AD leave the result false.
        /// </summary>
        private bool IsLicenseFileCorrect(string strName)
        {
            m_log.Info("==> IsLicenseFileCorrect(), strName = " + strName);
            bool flag = false;
            CS_PR_INFO structPRInfo = default(CS_PR_INFO);
            if (GetPRInformation(strName, ref structPRInfo) != 0)
            {
                m_log.Error("GetPRInformation or PR_getLicenseInfo failed");
            }
            else
            {
                string strAC = structPRInfo.strAC;
                StringBuilder stringBuilder = new StringBuilder(64);
                // The checkers expect the dashed form and strip the dashes again themselves, hence
                // the re-dashing here.
                int num = TmPRWrapper.PR_composeAcDash(strAC, stringBuilder);
                if (num != 0)
                {
                    m_log.Error("PR_composeAcDash failed, (Code:" + num + ")");
                }
                else if (strName == "TM")
                {
                    flag = isProductAcCode(stringBuilder.ToString());
                }
                else if (strName == "OP")
                {
                    flag = isOpsAcCode(stringBuilder.ToString());
                }
                else if (strName == "DC")
                {
                    flag = isDcsAcCode(stringBuilder.ToString());
                }
                else if (strName == "VA")
                {
                    flag = isVasAcCode(stringBuilder.ToString());
                }
                else if (strName == "AD")
                {
                    flag = isDDCloudAcCode(stringBuilder.ToString());
                }
            }
            m_log.Info("<== IsLicenseFileCorrect(), bIsCorrect = " + flag);
            return flag;
        }

        /// <summary>
        /// The main product counts as activated when the record's top-level PC entry is readable
        /// and the TM license file opens and holds an accepted code. Only an empty string stops the
        /// check here, which GetPR_XML_ValueByName returns when PRRecord.xml cannot be loaded. A
        /// missing PC entry returns null and goes on to the file checks.
        /// </summary>
        private bool IsProductActivated()
        {
            m_log.Info("==> IsProductActivated()");
            bool result = false;
            if (GetPR_XML_ValueByName("PC", null) == "")
            {
                m_log.Error("strProduceName is empty");
            }
            else
            {
                result = (IsLicenseFileExist("TM") && IsLicenseFileCorrect("TM"));
            }
            m_log.Info("<== IsProductActivated(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Enterprise means activated with a top-level AN equal to VE or HS.
        /// </summary>
        private bool IsEnterpriseVersion()
        {
            m_log.Info("==> IsEnterpriseVersion()");
            bool flag = false;
            if (IsProductActivated())
            {
                m_log.Info("Product is actived");
                // The record is loaded once for each comparison; the second load happens only when
                // the first value is not VE.
                flag = ("VE" == GetPR_XML_ValueByName("AN", null) || "HS" == GetPR_XML_ValueByName("AN", null));
            }
            else
            {
                m_log.Info("Product is not actived");
            }
            m_log.Info("<== IsEnterpriseVersion(), bResult = " + flag);
            return flag;
        }

        private string GetPR_XML_ValueByName(string strName, string strGroup)
        {
            m_log.Info("==> GetPR_XML_ValueByName(), strName = " + strName + ", strGroup = " + strGroup);
           
            string result = null;
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external DTDs or entities while
                // loading.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(Path.Combine(m_strCMRootFolder, PR_RECORD_FILENAME));
                if (strGroup == null || strGroup == "")
                {
                    // Example: with strName AC and no group, a document holding AC under MSG and
                    // under Group Type='DC' yields the MSG value.
                    XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//P[@Name='" + strName + "']");
                    for (int i = 0; i < xmlNodeList.Count; i++)
                    {
                        if (xmlNodeList[i].ParentNode.Name != "Group" && xmlNodeList[i].ParentNode.Name == "MSG")
                        {
                            result = xmlNodeList[i].Attributes["Value"].Value;
                            break;
                        }
                    }
                }
                else
                {
                    // The descendant axis in //P means a P nested at any depth inside the group
                    // still matches.
                    XmlNode xmlNode = xmlDocument.SelectSingleNode("//Group[@Type='" + strGroup + "']//P[@Name='" + strName + "']");
                    if (xmlNode != null)
                    {
                        result = xmlNode.Attributes["Value"].Value;
                    }
                }
            }
            catch (Exception e)
            {
                m_log.Error("Access XML file failed (" + m_strCMRootFolder + "\\PRRecord.xml)", e);
                result = "";
            }
            m_log.Info("<== GetPR_XML_ValueByName(), strValue = " + result);
            return result;
        }

        /// <summary>
        /// Defaults to true, so a product whose license cannot be read or parsed is reported as
        /// trial.
        /// </summary>
        private bool IsTrialVersion(string strProductName)
        {
            m_log.Info("==> IsTrialVersion(), strProductName = " + strProductName);
            
            bool result = true;
            CS_PR_INFO structPRInfo = default(CS_PR_INFO);
            if (GetPRInformation(strProductName, ref structPRInfo) == 0)
            {
                result = structPRInfo.bIsTrialVersion;
            }
            m_log.Info("<== IsTrialVersion(), bResult = " + result);
            return result;
        }

        /// <summary>
        /// Loads the profile, hex-encodes its bytes and hands the string to a new TmPRWrapper
        /// instance, whose DecomposeAC and GetLicenseStatus give the state. Each byte becomes two
        /// upper-case hex digits, so 0x0A becomes "0A" and an 80-byte profile gives 160 characters.
        /// </summary>
        private PR_STATE_LF GetLicenseStatus(string strName)
        {
            m_log.Info("==> GetLicenseStatus(), strName = " + strName);
            TmPRWrapper tmPRWrapper = new TmPRWrapper();
            PrLicenseProfile licenseProfile = default(PrLicenseProfile);
            // The boolean result is not used; the encoding below runs on whatever lic holds
            // afterwards.
            GetLicenseFile(ref strName, ref licenseProfile);
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < licenseProfile.lic.Length; i++)
            {
                stringBuilder.Append($"{licenseProfile.lic[i]:X2}");
            }
            // The instance methods work on the state set by DecomposeAC, so DecomposeAC must run
            // before GetLicenseStatus.
            tmPRWrapper.DecomposeAC(stringBuilder.ToString());
            PR_STATE_LF pR_STATE_LF = tmPRWrapper.GetLicenseStatus();
            m_log.Info("<== GetLicenseStatus(), PR_STATE = " + pR_STATE_LF);
            return pR_STATE_LF;
        }

        /// <summary>
        /// Expired here means expired past the grace period; a license still in grace reports
        /// false.
        /// </summary>
        private bool IsExpired(string strName)
        {
            m_log.Info("==> IsExpired(), strName = " + strName);
            bool flag = GetLicenseStatus(strName) == PR_STATE_LF.CALLEDOR_PR_STATE_EXPIRED_OUT_GRACE_PERIOD;
            m_log.Info("==> IsExpired(), bResult = " + flag);
            return flag;
        }

        /// <summary>
        /// Asks the library for the days left; a failing call yields 0. When the library reports 0
        /// and the profile parses, the days are recomputed from the yyyyMMdd expiration date
        /// against today. Example: a date ten days ahead gives 10, yesterday gives -1. Both dates
        /// fall at midnight, so TotalDays is a whole number and the int cast loses nothing.
        /// </summary>
        private int GetNumberOfDaysBeforeExpired(string strName)
        {
            m_log.Info("==> GetNumberOfDaysBeforeExpired(), strName = " + strName);
            int iDays = 0;
            PrLicenseProfile licenseProfile = default(PrLicenseProfile);
            PrLicenseInfo prLicenseInfo = default(PrLicenseInfo);
            GetLicenseFile(ref strName, ref licenseProfile);
            int num = TmPRWrapper.PR_getNumberOfDaysBeforeExpired(ref licenseProfile, ref iDays);
            if (num != 0)
            {
                m_log.Info("PR_getNumberOfDaysBeforeExpired failed, return 0 day (Code:" + num + ")");
            }
            else if (iDays == 0 && TmPRWrapper.PR_getLicenseInfo(ref licenseProfile, ref prLicenseInfo) == 0)
            {
                iDays = (int)DateTime.ParseExact(prLicenseInfo.ExpirationDate, "yyyyMMdd", CultureInfo.InvariantCulture).Subtract(DateTime.Today).TotalDays;
            }
            m_log.Info("<== GetNumberOfDaysBeforeExpired(), iDays = " + iDays);
            return iDays;
        }

        /// <summary>
        /// Returns the parsed yyyyMMdd expiration date, or default(DateTime) when the profile
        /// cannot be parsed. A date string in any other format makes ParseExact throw, and nothing
        /// here catches it.
        /// </summary>
        private DateTime GetExpireationDate(string strName)
        {
            m_log.Info("==> GetExpireationDate(), strName = " + strName);
            DateTime expireationDate = default(DateTime);
            PrLicenseProfile licenseProfile = default(PrLicenseProfile);
            PrLicenseInfo prLicenseInfo = default(PrLicenseInfo);
            GetLicenseFile(ref strName, ref licenseProfile);
            if (TmPRWrapper.PR_getLicenseInfo(ref licenseProfile, ref prLicenseInfo) == 0)
            {
                m_log.DebugFormat("GetExpireationDate: License expiration date={0}", prLicenseInfo.ExpirationDate);
                expireationDate = DateTime.ParseExact(prLicenseInfo.ExpirationDate, "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            m_log.Info("<== GetExpireationDate(), Expiration Date = " + expireationDate);
            return expireationDate;
        }

        /// <summary>
        /// True when PRRecord.xml has any Group element of that Type. Load or parse errors are
        /// logged and read as false.
        /// </summary>
        private bool IsGroupExistInPRXML(string strName)
        {
            m_log.Info("==> IsGroupExistInPRXML(), strName = " + strName);
            bool flag = false;
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(m_strCMRootFolder + "\\" + PR_RECORD_FILENAME);
                flag = (xmlDocument.SelectSingleNode("//Group[@Type='" + strName + "']") != null);
            }
            catch (Exception e)
            {
                m_log.Error("Access or parse XML file failed", e);
            }
            m_log.Info("<== IsGroupExistInPRXML(), bResult = " + flag);
            return flag;
        }

        /// <summary>
        /// A module counts as activated only when its group exists in the record, its license file
        /// opens and the code inside passes the module's checker. The &amp;&amp; chain stops at the
        /// first failing step, so later steps do no file I/O.
        /// </summary>
        private bool IsAppActivated(APP_TYPE iWhichApp)
        {
            m_log.Info("==> IsAppActivated(), iWhichApp = " + iWhichApp);
            bool flag = false;
            if (iWhichApp == APP_TYPE.ID_OPS)
            {
                flag = (IsGroupExistInPRXML("OP") && IsLicenseFileExist("OP") && IsLicenseFileCorrect("OP"));
            }
            else if (iWhichApp == APP_TYPE.ID_DCS)
            {
                flag = (IsGroupExistInPRXML("DC") && IsLicenseFileExist("DC") && IsLicenseFileCorrect("DC"));
            }
            else if (iWhichApp == APP_TYPE.ID_VAS)
            {
                flag = (IsGroupExistInPRXML("VA") && IsLicenseFileExist("VA") && IsLicenseFileCorrect("VA"));
            }
            else if (iWhichApp == APP_TYPE.ID_DDCLOUD)
            {
                flag = (IsGroupExistInPRXML("AD") && IsLicenseFileExist("AD") && IsLicenseFileCorrect("AD"));
            }
            else
            {
                m_log.Info("Incorrect APP_TYPE!");
            }
            m_log.Info("<== IsAppActivated(), bResult = " + flag);
            return flag;
        }

        /// <summary>
        /// Builds the product image profile that PR_activation and PR_onlineUpdateLicense compare a
        /// code against, using the language from the system configuration. If the record holds an
        /// AC for this product, its decomposed fields choose the profile. NS gives the NS image. OS
        /// keeps an OS application name or falls back to ZY. AD copies the application name.
        /// Anything else maps VE or HS to the enterprise image and all other names to the standard
        /// one. With no stored AC, the choice rests on strProductCode alone. Returns 0, or -1 on
        /// any exception, including a malformed version.
        /// </summary>
        private int GetLicenseImageProfile(string strProductCode, string strVersion, string strBuildNum, ref PrProductImageProfile licensePIP)
        {
            m_log.DebugFormat("GetLicenseImageProfile: GetLicenseImageProfile() >>>");
            int num = 0;
            try
            {
                // TM and OS share the top-level record, so their stored AC is read from MSG rather
                // than from a group.
                string strName = (strProductCode == "TM" || strProductCode == "OS") ? string.Empty : strProductCode;
                string correctVersionFormat = GetCorrectVersionFormat(strVersion, strBuildNum);
                // A failed load returns an empty string here, which the check below treats the
                // same as no stored code.
                string pR_XML_ValueByName = GetPR_XML_ValueByName("AC", strName);
                bool flag = false;
                StringBuilder stringBuilder = new StringBuilder("");
                PrActivationCode structAC = default(PrActivationCode);
                if (!string.IsNullOrEmpty(pR_XML_ValueByName))
                {
                    if (TmPRWrapper.PR_removeAcDash(pR_XML_ValueByName, stringBuilder) != 0)
                    {
                        throw new Exception("Fail to remove dash from AC key");
                    }
                    if (TmPRWrapper.PR_decomposeActivationCode(stringBuilder.ToString(), ref structAC) != 0)
                    {
                        throw new Exception("Fail to decompose AC key");
                    }
                }
                else
                {
                    // No stored AC (null or empty) means no earlier activation is recorded for
                    // this product.
                    flag = true;
                }
                SystemConfigurationXmlWrapper _config = new SystemConfigurationXmlWrapper();
                _config.LoadFromFile();
                if (!flag)
                {
                    // The stored code's product decides NS even when strProductCode is something
                    // else. Example: a stored TM code with application name VS reaches the default
                    // case and yields TM/VS/WW.
                    if (structAC.ProductCode == "NS")
                    {
                        GetNeatSuiteCALLEDORProductImage(ref licensePIP, correctVersionFormat);
                    }
                    else if (strProductCode == "OS")
                    {
                        licensePIP.ProductCode = "OS";
                        // A stored code from another product gives ZY, so an OS image never
                        // inherits a foreign application name.
                        licensePIP.ApplicationName = ((structAC.ProductCode == "OS") ? structAC.ApplicationName : "ZY");
                        licensePIP.OSVersion = "WW";
                        licensePIP.LanguageVersion = _config.GetValueByParameterName("m_strTMS_Language");
                        licensePIP.ProductVersion = correctVersionFormat;
                    }
                    else if (strProductCode == "AD")
                    {
                        licensePIP.ProductCode = "AD";
                        licensePIP.ApplicationName = structAC.ApplicationName;
                        licensePIP.OSVersion = "ZC";
                        licensePIP.LanguageVersion = _config.GetValueByParameterName("m_strTMS_Language");
                        licensePIP.ProductVersion = correctVersionFormat;
                    }
                    else
                    {
                        switch (structAC.ApplicationName)
                        {
                            case "VE":
                                GetEnterpriseCALLEDORProductImage(ref licensePIP, correctVersionFormat, bSaaS: false);
                                break;
                            case "HS":
                                GetEnterpriseCALLEDORProductImage(ref licensePIP, correctVersionFormat, bSaaS: true);
                                break;
                            default:
                                GetStandardCALLEDORProductImage(ref licensePIP, correctVersionFormat);
                                break;
                        }
                    }
                }
                else if (strProductCode == "NS")
                {
                    GetNeatSuiteCALLEDORProductImage(ref licensePIP, correctVersionFormat);
                }
                else if (strProductCode == "OS")
                {
                    licensePIP.ProductCode = "OS";
                    licensePIP.ApplicationName = "ZY";
                    licensePIP.OSVersion = "WW";
                    licensePIP.LanguageVersion = _config.GetValueByParameterName("m_strTMS_Language");
                    licensePIP.ProductVersion = correctVersionFormat;
                }
                else if (strProductCode == "AD")
                {
                    licensePIP.ProductCode = "AD";
                    licensePIP.ApplicationName = "ZY";
                    licensePIP.OSVersion = "ZC";
                    licensePIP.LanguageVersion = _config.GetValueByParameterName("m_strTMS_Language");
                    licensePIP.ProductVersion = correctVersionFormat;
                }
                else
                {
                    // Without a stored AC, TM and any other unlisted code get the non-SaaS
                    // enterprise image. ActivateProduct may then replace the application name with
                    // the one from the new code.
                    GetEnterpriseCALLEDORProductImage(ref licensePIP, correctVersionFormat, bSaaS: false);
                }
                num = 0;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("GetLicenseImageProfile: Exception={0}", ex.ToString());
                num = -1;
            }
            m_log.DebugFormat("GetLicenseImageProfile: GetLicenseImageProfile() >>>");
            return num;
        }

        /// <summary>
        /// Activates strAC for this install. The code is stripped of dashes and decomposed. A
        /// license profile is then either initialized fresh (bIsFirstTime) or loaded from the
        /// existing file. An image profile is built, and PR_activation produces the new profile,
        /// which AddProductToXML writes to disk and to the record. Returns 0 on success and
        /// -536805344 when the code cannot be parsed. It returns a PR_ERROR value when activation
        /// is rejected, with one value remapped to the parse-failure code. It returns -2 for an
        /// undefined library code and -1 for any exception.
        /// </summary>
        public int ActivateProduct(string strAC, string strVersion, string strBuildNum, bool bIsFirstTime)
        {
            m_log.DebugFormat("ActivateProduct: ActivateProduct() >>>");
            m_log.DebugFormat("ActivateProduct: strAC={0}, strVersion={1}, strBuildNum={2}", strAC, strVersion, strBuildNum);
            int num = 0;
            try
            {
                TmPRWrapper tmPRWrapper = new TmPRWrapper();
                PrLicenseProfile licenseProfile = default(PrLicenseProfile);
                PrProductImageProfile licensePIP = default(PrProductImageProfile);
                PrActivationCode structAC = default(PrActivationCode);
                int num2 = 0;
                StringBuilder stringBuilder = new StringBuilder("");
                num2 = TmPRWrapper.PR_removeAcDash(strAC, stringBuilder);
                if (num2 != 0)
                {
                    m_log.ErrorFormat("ActivateProduct: Fail to remove dash from strAC({0}). Error Code: {1}", strAC, num2);
                    // Parse failures return early with this fixed code instead of the library's
                    // own value.
                    return -536805344;
                }
                num2 = TmPRWrapper.PR_decomposeActivationCode(stringBuilder.ToString(), ref structAC);
                if (num2 != 0)
                {
                    m_log.ErrorFormat("ActivateProduct: Fail to decompose AC key. Error code={0}", ((TmPRWrapper.PR_ERROR)num2).ToString());
                    return -536805344;
                }
                // A first activation starts from an empty profile. Otherwise the current license
                // file is loaded so PR_activation can work from it; if that file cannot be read,
                // the profile stays at its default.
                if (bIsFirstTime)
                {
                    num2 = TmPRWrapper.PR_initializeLicenseProfile(ref licenseProfile);
                    if (num2 != 0)
                    {
                        throw new Exception($"Fail to initialize license profile object");
                    }
                }
                else
                {
                    // structAC.ProductCode is passed by ref, so for TM and OS GetLicenseFile sets
                    // it to an empty string before it is used for the image profile below.
                    GetLicenseFile(ref structAC.ProductCode, ref licenseProfile);
                }
                num2 = GetLicenseImageProfile(structAC.ProductCode, strVersion, strBuildNum, ref licensePIP);
                if (num2 != 0)
                {
                    throw new Exception("Fail to get procut image profile object.");
                }
                // The new code's own application name wins when it differs from the image profile
                // and is a known main-service name. Example: the record holds a TM/VE code, so the
                // image is TM/VE; activating a TM/VS code switches the image to VS before
                // PR_activation. For every other product the image profile's name is kept.
                if (structAC.ApplicationName != licensePIP.ApplicationName && ((structAC.ProductCode == "TM" && (structAC.ApplicationName == "VE" || structAC.ApplicationName == "HS" || structAC.ApplicationName == "VS")) || (structAC.ProductCode == "OS" && (structAC.ApplicationName == "ON" || structAC.ApplicationName == "HS"))))
                {
                    m_log.DebugFormat("ActivateProduct: ApplicationName is not the same. current : {0} ; new : {1} ", licensePIP.ApplicationName, structAC.ApplicationName);
                    licensePIP.ApplicationName = structAC.ApplicationName;
                }
                int value = 0;
                m_log.DebugFormat("ActivateProduct: License Image Profile. Product Code={0}, Application Name={1}, OS Version={2}", licensePIP.ProductCode, licensePIP.ApplicationName, licensePIP.OSVersion);
                m_log.DebugFormat("ActivateProduct: License Profile. Product Code={0}, Application Name={1}, OS Version={2}", structAC.ProductCode, structAC.ApplicationName, structAC.OSVersion);
                // PR_activation fills licenseProfile with the new profile and reports the
                // resulting license state through value.
                num2 = TmPRWrapper.PR_activation(stringBuilder.ToString(), ref licensePIP, ref licenseProfile, ref value);
                if (num2 == 0)
                {
                    string correctVersionFormat = GetCorrectVersionFormat(strVersion, strBuildNum);
                    // Saved before the online update, because PROnlineUpdateLicense reads the
                    // stored record and the license file this call writes.
                    AddProductToXML(licensePIP.ProductCode, licensePIP.ApplicationName, licenseProfile, strAC, correctVersionFormat);
                    // An accepted but expired full code triggers an online update. Its outcome is
                    // only logged and does not change the 0 returned.
                    if ((PR_STATE_LF)value == PR_STATE_LF.CALLEDOR_PR_STATE_FULL_AC_EXPIRED)
                    {
                        m_log.DebugFormat("ActivateProduct: This is an expired full AC key. Try to do online update.");
                        num2 = PROnlineUpdateLicense(licensePIP.ProductCode, strVersion, strBuildNum);
                        if (num2 == 0)
                        {
                            m_log.InfoFormat("ActivateProduct: License online update is successful.");
                        }
                        else
                        {
                            m_log.InfoFormat("ActivateProduct: Fail to do license online update.");
                        }
                    }
                    num = 0;
                }
                else if (Enum.IsDefined(typeof(TmPRWrapper.PR_ERROR), num2))
                {
                    m_log.ErrorFormat("ActivateProduct: Fail to activate AC key '{0}'. Error code={1}", strAC, ((TmPRWrapper.PR_ERROR)num2).ToString());
                    // Error -536805328 is reported to callers as -536805344, the same code used
                    // for parse failures. Every other defined error passes through unchanged.
                    switch (num2)
                    {
                        case -536805328:
                            num2 = -536805344;
                            break;
                    }

                        num = num2;
                }
                else
                {
                    m_log.ErrorFormat("ActivateProduct: Fail to activate AC key '{0}'. Unknown Error code={1}", strAC, num2);
                    num = -2;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("ActivateProduct: Exception={0}", ex.ToString());
                num = -1;
            }
            m_log.DebugFormat("ActivateProduct: ActivateProduct() <<<");
            return num;
        }

        /// <summary>
        /// Stores an activation. It writes the profile bytes to lic\&lt;code&gt;.bin under the root
        /// and creates PRRecord.xml with empty top-level entries if the file is missing. It then
        /// sets PC, AN, AC, ProfileName and ProductVerion for the product. TM and OS write to the
        /// top-level entries; other codes write to their Group, which SetPR_XML_ValueByName creates
        /// on first use. Each set loads and saves the whole file separately, so values written
        /// before a failing set stay written. Returns false on any exception raised here.
        /// </summary>
        private bool AddProductToXML(string strProductCode, string strAppName, PrLicenseProfile licenseProfile, string strAC, string strVersion)
        {
            m_log.DebugFormat("AddProductToXML: AddProductToXML() >>>");
            m_log.DebugFormat("AddProductToXML: strProductCode={0}, strAppName={1}, strAC={2}, strVersion={3}", strProductCode, strAppName, strAC, strVersion);
            bool result = false;
            string strGroup = (strProductCode == "TM" || strProductCode == "OS") ? "" : strProductCode;
            try
            {
                // Creates the lic folder by splitting the path at its root and calling
                // CreateSubdirectory with the rest. For root\App\lic that is the drive root plus
                // App\lic, and CreateSubdirectory also creates missing parent folders.
                string text = Path.Combine(m_strCMRootFolder, "lic");
                if (!Directory.Exists(text))
                {
                    string pathRoot = Path.GetPathRoot(text);
                    DirectoryInfo directoryInfo = new DirectoryInfo(pathRoot);
                    directoryInfo.CreateSubdirectory(text.Substring(pathRoot.Length, text.Length - pathRoot.Length));
                }
                // With an absolute root, text2 is already absolute, and the Path.Combine on the
                // next line returns it unchanged.
                string text2 = Path.Combine(text, strProductCode + ".bin");
                File.WriteAllBytes(Path.Combine(m_strCMRootFolder, text2), licenseProfile.lic);
                // An existing record is kept as it is; only a missing file gets the skeleton
                // below.
                if (!File.Exists(Path.Combine(m_strCMRootFolder, "PRRecord.xml")))
                {
                    // The skeleton has five empty top-level P entries under MSG
                    // Type='XML_PR_INFORMATION'. SetPR_XML_ValueByName appends new groups to that
                    // MSG element, so it must exist.
                    XDocument document = new XDocument(new XElement("Document", new object[6]
                    {
                        new XAttribute("DstID", "00000000-0000-0000-000000000000"),
                        new XAttribute("SrcID", "00000000-0000-0000-000000000000"),
                        new XAttribute("DstType", "SLF_PRODUCT_TVCS"),
                        new XAttribute("SrcType", "SLF_PRODUCT_TVCS"),
                        new XAttribute("Version", "2.0"),
                        new XElement("MSG", new object[7]
                        {
                            new XAttribute("Type", "XML_PR_INFORMATION"),
                            new XAttribute("UseSymbolicValue", "2.0"),
                            new XElement("P", new object[2]
                            {
                                new XAttribute("Name", "AC"),
                                new XAttribute("Value", "")
                            }),
                            new XElement("P", new object[2]
                            {
                                new XAttribute("Name", "AN"),
                                new XAttribute("Value", "")
                            }),
                            new XElement("P", new object[2]
                            {
                                new XAttribute("Name", "PC"),
                                new XAttribute("Value", "")
                            }),
                            new XElement("P", new object[2]
                            {
                                new XAttribute("Name", "ProductVerion"),
                                new XAttribute("Value", "")
                            }),
                            new XElement("P", new object[2]
                            {
                                new XAttribute("Name", "ProfileName"),
                                new XAttribute("Value", "")
                            })
                        })
                    }));
                    document.Save(Path.Combine(m_strCMRootFolder, "PRRecord.xml"));
                }
                // strGroup is empty for TM and OS, which sends these writes to the top-level
                // entries.
                SetPR_XML_ValueByName("PC", strGroup, strProductCode);
                SetPR_XML_ValueByName("AN", strGroup, strAppName);
                SetPR_XML_ValueByName("AC", strGroup, strAC);
                // ProfileName is stored relative to the root: replacing the lic folder path with
                // "lic" turns root\lic\DC.bin into lic\DC.bin, which GetLicenseFile later joins
                // back onto m_strCMRootFolder.
                SetPR_XML_ValueByName("ProfileName", strGroup, text2.Replace(text, "lic"));
                SetPR_XML_ValueByName("ProductVerion", strGroup, strVersion);
                result = true;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("AddProductToXML: Exception={0}", ex.ToString());
                result = false;
            }
            m_log.DebugFormat("AddProductToXML: AddProductToXML() <<<");
            return result;
        }

        /// <summary>
        /// Fills the NS image with the fixed values NS/MB/WW, the configured language and the
        /// formatted version.
        /// </summary>
        private void GetNeatSuiteCALLEDORProductImage(ref PrProductImageProfile licensePIP, string strVersion)
        {
            m_log.DebugFormat("GetNeatSuiteCALLEDORProductImage: GetNeatSuiteCALLEDORProductImage() >>>");
            SystemConfigurationXmlWrapper _config = new SystemConfigurationXmlWrapper();
            _config.LoadFromFile();
            licensePIP.ProductCode = "NS";
            licensePIP.ApplicationName = "MB";
            licensePIP.OSVersion = "WW";
            licensePIP.LanguageVersion = _config.GetValueByParameterName("m_strTMS_Language");
            licensePIP.ProductVersion = strVersion;
            m_log.DebugFormat("GetNeatSuiteCALLEDORProductImage: GetNeatSuiteCALLEDORProductImage() <<<");
        }

        /// <summary>
        /// Main-service image for TM: HS when bSaaS is set, otherwise VE, with OS version WW and
        /// the language from the configuration.
        /// </summary>
        private void GetEnterpriseCALLEDORProductImage(ref PrProductImageProfile licensePIP, string strVersion, bool bSaaS)
        {
            m_log.DebugFormat("GetEnterpriseCALLEDORProductImage: GetEnterpriseCALLEDORProductImage() >>>");
            SystemConfigurationXmlWrapper _config = new SystemConfigurationXmlWrapper();
            _config.LoadFromFile();
            licensePIP.ProductCode = "TM";
            if (bSaaS)
            {
                licensePIP.ApplicationName = "HS";
            }
            else
            {
                licensePIP.ApplicationName = "VE";
            }
            licensePIP.OSVersion = "WW";
            licensePIP.LanguageVersion = _config.GetValueByParameterName("m_strTMS_Language");
            licensePIP.ProductVersion = strVersion;
            m_log.DebugFormat("GetEnterpriseCALLEDORProductImage: GetEnterpriseCALLEDORProductImage() <<<");
        }

        /// <summary>
        /// Standard main-service image: TM/VS/WW with the configured language.
        /// </summary>
        private void GetStandardCALLEDORProductImage(ref PrProductImageProfile licensePIP, string strVersion)
        {
            m_log.DebugFormat("GetStandardCALLEDORProductImage: GetStandardCALLEDORProductImage() >>>");
            SystemConfigurationXmlWrapper _config = new SystemConfigurationXmlWrapper();
            _config.LoadFromFile();
            licensePIP.ProductCode = "TM";
            licensePIP.ApplicationName = "VS";
            licensePIP.OSVersion = "WW";
            licensePIP.LanguageVersion = _config.GetValueByParameterName("m_strTMS_Language");
            licensePIP.ProductVersion = strVersion;
            m_log.DebugFormat("GetStandardCALLEDORProductImage: GetStandardCALLEDORProductImage() <<<");
        }

        /// <summary>
        /// Turns a major.minor version and a build number into the fixed-width form the image
        /// profile uses. The major part is left-padded to 2 digits, the minor part left-padded to
        /// 3, and the build right-padded with zeros to 4. Example: 6.5 with build 12 becomes
        /// 06.005.1200; 10.0 with build 1234 becomes 10.000.1234. A version without exactly one
        /// dot, or a part longer than its width, throws, and callers turn that into -1. Characters
        /// are not checked for being digits.
        /// </summary>
        private string GetCorrectVersionFormat(string strVersion, string strBuildNum)
        {
            m_log.DebugFormat("GetCorrectVersionFormat: GetCorrectVersionFormat() >>>");
            string text = string.Empty;
            string[] array = strVersion.Split('.');
            // "6" or "6.5.1" both fail here, since only one dot gives two parts.
            if (array.Length != 2)
            {
                throw new Exception("The version number format was incorrect.");
            }
            string text2 = array[0];
            if (text2.Length > 2)
            {
                throw new Exception("The version major number format exceeds 2 digits.");
            }
            int num = 0;
            while (text2.Length < 2)
            {
                text2 = "0" + text2;
                num++;
            }
            string text3 = array[1];
            if (text3.Length > 3)
            {
                throw new Exception("The version minor number format exceeds 3 digits.");
            }
            int num2 = 0;
            while (text3.Length < 3)
            {
                text3 = "0" + text3;
                num2++;
            }
            string text4 = strBuildNum;
            if (text4.Length > 4)
            {
                throw new Exception("The build number format exceeds 4 digits.");
            }
            int num3 = 0;
            // Build digits are appended, not prefixed, so build 12 reads as 1200 rather than 0012.
            while (text4.Length < 4)
            {
                text4 += "0";
                num3++;
            }
            text = text2 + "." + text3 + "." + text4;
            m_log.DebugFormat("GetCorrectVersionFormat: BuildVersion={0}", text);
            m_log.DebugFormat("GetCorrectVersionFormat: GetCorrectVersionFormat() <<<");
            return text;
        }
        /// <summary>
        /// Writes one Value attribute in PRRecord.xml and saves the file. Without a group, it sets
        /// the first matching P directly under MSG. With a group, it first adds a Group of that
        /// Type holding the five empty P entries if none exists, then sets the named entry. Any
        /// load, lookup or save error is logged and not rethrown, so callers cannot tell that a
        /// write failed.
        /// </summary>
        private void SetPR_XML_ValueByName(string strName, string strGroup, string strValue)
        {
            m_log.DebugFormat("SetPR_XML_ValueByName: SetPR_XML_ValueByName() >>>");
            m_log.DebugFormat("SetPR_XML_ValueByName: strName={0}, strGroup={1}, strValue={2}", strName, strGroup, strValue);
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(Path.Combine(m_strCMRootFolder, PR_RECORD_FILENAME));
                if (strGroup == null || strGroup == "")
                {
                    XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//P[@Name='" + strName + "']");
                    for (int i = 0; i < xmlNodeList.Count; i++)
                    {
                        if (xmlNodeList[i].ParentNode.Name != "Group" && xmlNodeList[i].ParentNode.Name == "MSG")
                        {
                            xmlNodeList[i].Attributes["Value"].Value = strValue;
                            break;
                        }
                    }
                }
                else
                {
                    // The new group is appended to the MSG element. If the record has no such
                    // element, the lookup returns null, the append throws, and the catch below
                    // logs it, so nothing is saved.
                    if (xmlDocument.SelectSingleNode($"//Document/MSG[@Type='XML_PR_INFORMATION']/Group[@Type='{strGroup}']") == null)
                    {
                        XmlElement xmlElement = xmlDocument.CreateElement("Group");
                        xmlElement.SetAttribute("Type", strGroup);
                        XmlElement xmlElement2 = xmlDocument.CreateElement("P");
                        xmlElement2.SetAttribute("Name", "AC");
                        xmlElement2.SetAttribute("Value", "");
                        xmlElement.AppendChild(xmlElement2);
                        XmlElement xmlElement3 = xmlDocument.CreateElement("P");
                        xmlElement3.SetAttribute("Name", "AN");
                        xmlElement3.SetAttribute("Value", "");
                        xmlElement.AppendChild(xmlElement3);
                        XmlElement xmlElement4 = xmlDocument.CreateElement("P");
                        xmlElement4.SetAttribute("Name", "PC");
                        xmlElement4.SetAttribute("Value", "");
                        xmlElement.AppendChild(xmlElement4);
                        XmlElement xmlElement5 = xmlDocument.CreateElement("P");
                        xmlElement5.SetAttribute("Name", "ProductVerion");
                        xmlElement5.SetAttribute("Value", "");
                        xmlElement.AppendChild(xmlElement5);
                        XmlElement xmlElement6 = xmlDocument.CreateElement("P");
                        xmlElement6.SetAttribute("Name", "ProfileName");
                        xmlElement6.SetAttribute("Value", "");
                        xmlElement.AppendChild(xmlElement6);
                        xmlDocument.SelectSingleNode("//Document/MSG[@Type='XML_PR_INFORMATION']").AppendChild(xmlElement);
                    }
                    // A name outside the five created entries finds no node in a group, and the
                    // value is dropped without an error.
                    XmlNode xmlNode = xmlDocument.SelectSingleNode("//Group[@Type='" + strGroup + "']//P[@Name='" + strName + "']");
                    if (xmlNode != null)
                    {
                        xmlNode.Attributes["Value"].Value = strValue;
                    }
                }
                // The whole document is saved even when no node was changed.
                xmlDocument.Save(Path.Combine(m_strCMRootFolder, PR_RECORD_FILENAME));
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("SetPR_XML_ValueByName: Access XML file failed ({0}). Exception={1}", m_strCMRootFolder + "\\PRRecord.xml", ex.ToString());
            }
            m_log.DebugFormat("SetPR_XML_ValueByName: SetPR_XML_ValueByName() <<<");
        }

        /// <summary>
        /// Refreshes a license from the PR server. TM and OS are replaced by the top-level PC value
        /// from the record, so the call works on whichever main product is stored there. The image
        /// profile, network settings and current license file are gathered first.
        /// PR_onlineUpdateLicense then runs, and when it reports CALLEDOR_PR_STATE_ONLINE_REFRESH
        /// the returned profile overwrites the license file. Returns 0, a PR_ERROR value, -2 for an
        /// undefined code, or -1 on any exception or failed preparation step.
        /// </summary>
        public int PROnlineUpdateLicense(string strProductCode, string strVersion, string strBuildNum)
        {
            m_log.DebugFormat("PROnlineUpdateLicense: PROnlineUpdateLicense() >>>");
            int result = 0;
            try
            {
                PrProductImageProfile licensePIP = default(PrProductImageProfile);
                PrLicenseProfile licenseProfile = default(PrLicenseProfile);
                PrNetwork licenseNetwork = default(PrNetwork);
                int num = 0;
                if (strProductCode == "TM" || strProductCode == "OS")
                {
                    // A missing top-level PC gives null and an unreadable record gives an empty
                    // string; both then go into GetLicenseImageProfile as the product code.
                    strProductCode = GetPR_XML_ValueByName("PC", null);
                }
                num = GetLicenseImageProfile(strProductCode, strVersion, strBuildNum, ref licensePIP);
                if (num != 0)
                {
                    throw new Exception("Fail to get procut image profile object.");
                }
                // Proxy and server settings come from the system configuration; see
                // GetPRNetworkInfo.
                num = GetPRNetworkInfo(ref licenseNetwork);
                if (num != 0)
                {
                    throw new Exception("Fail to initialize PrNetwork object.");
                }
                // The license file is looked up by the image profile's product code, not by the
                // caller's code.
                string strName = licensePIP.ProductCode;
                if (!GetLicenseFile(ref strName, ref licenseProfile))
                {
                    throw new Exception("Fail to get license profile");
                }
                m_log.DebugFormat("PROnlineUpdateLicense: [licenseNetwork]");
                m_log.DebugFormat("PROnlineUpdateLicense: PrServerURL={0}", licenseNetwork.PrServerURL);
                m_log.DebugFormat("PROnlineUpdateLicense: SessionTimeOut={0}", licenseNetwork.SessionTimeOut);
                m_log.DebugFormat("PROnlineUpdateLicense: EnableProxy={0}", licenseNetwork.EnableProxy);
                m_log.DebugFormat("PROnlineUpdateLicense: ProxyServer={0}", licenseNetwork.ProxyServer);
                m_log.DebugFormat("PROnlineUpdateLicense: ProxyPort={0}", licenseNetwork.ProxyPort);
                m_log.DebugFormat("PROnlineUpdateLicense: ProxyType={0}", licenseNetwork.ProxyType);
                m_log.DebugFormat("PROnlineUpdateLicense: AccountID={0}", licenseNetwork.AccountID);
                // The password is masked in the log.
                m_log.DebugFormat("PROnlineUpdateLicense: Password={0}", "******");
                m_log.DebugFormat("PROnlineUpdateLicense: [licensePIP]");
                m_log.DebugFormat("PROnlineUpdateLicense: ProductCode={0}", licensePIP.ProductCode);
                m_log.DebugFormat("PROnlineUpdateLicense: ApplicationName={0}", licensePIP.ApplicationName);
                m_log.DebugFormat("PROnlineUpdateLicense: OSVersion={0}", licensePIP.OSVersion);
                m_log.DebugFormat("PROnlineUpdateLicense: ProductVersion={0}", licensePIP.ProductVersion);
                m_log.DebugFormat("PROnlineUpdateLicense: LanguageVersion={0}", licensePIP.LanguageVersion);
                m_log.DebugFormat("PROnlineUpdateLicense: [licenseProfile]");
                // Initial value of the state output. PR_onlineUpdateLicense receives it by ref,
                // and the state it leaves there decides the file write below.
                int num2 = 1610678563;
                m_log.DebugFormat("PROnlineUpdateLicense: lic.Length={0}", licenseProfile.lic.Length);
                num = TmPRWrapper.PR_onlineUpdateLicense(ref licenseNetwork, ref licensePIP, ref licenseProfile, ref num2);
                if (num == 0)
                {
                    m_log.DebugFormat("PROnlineUpdateLicense: Success to do license online update. License profile status={0}", ((PR_STATE_LF)num).ToString());
                    // Only a refresh state writes the file; other success states leave the license
                    // file as it was.
                    if ((PR_STATE_LF)num2 == PR_STATE_LF.CALLEDOR_PR_STATE_ONLINE_REFRESH)
                    {
                        // The file path comes from the record entry for strProductCode, which may
                        // differ from the code used to read the profile above.
                        num = UpdateLicenseProfile(strProductCode, licenseProfile);
                        if (num != 0)
                        {
                            throw new Exception("Fail to update license profile into file");
                        }
                    }
                    result = 0;
                }
                else if (Enum.IsDefined(typeof(TmPRWrapper.PR_ERROR), num))
                {
                    m_log.ErrorFormat("PROnlineUpdateLicense: Fail to update license information. Error code={0}", ((TmPRWrapper.PR_ERROR)num).ToString());
                    result = num;
                }
                else
                {
                    m_log.ErrorFormat("PROnlineUpdateLicense: Fail to update license information. Unknown error code={0}", num);
                    result = -2;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("PROnlineUpdateLicense: Exception={0}", ex.ToString());
                result = -1;
            }
            m_log.DebugFormat("PROnlineUpdateLicense: PROnlineUpdateLicense() <<<");
            return result;
        }

        /// <summary>
        /// Fills licenseNetwork from the system configuration: the server URL, a session timeout of
        /// 30, and proxy settings only when m_uiUseProxyToUpdate is 1. Returns 0, or -1 when
        /// reading or converting a setting throws.
        /// </summary>
        public int GetPRNetworkInfo(ref PrNetwork licenseNetwork)
        {
            m_log.DebugFormat("GetPRNetworkInfo: GetPRNetworkInfo() >>>");
            int result = 0;
            try
            {
                SystemConfigurationXmlWrapper _config = new SystemConfigurationXmlWrapper();
                _config.LoadFromFile();
                string strPrBpServer = _config.GetValueByParameterName("m_strPrBpServer");
                // Convert.ToInt32 of a UInt32 above Int32.MaxValue throws OverflowException, which
                // ends in the -1 return.
                int num = Convert.ToInt32(_config.GetUInt32ByParameterName("m_uiUseProxyToUpdate"));
                string value = _config.GetValueByParameterName("m_uiProxyProtocol");
                string value2 = _config.GetValueByParameterName("m_strProxyServer");
                int num2 = Convert.ToInt32(_config.GetUInt32ByParameterName("m_strProxyPort"));
                string value3 = _config.GetValueByParameterName("m_strProxyUserName");
                string value4 = _config.GetValueByParameterName("m_strProxyPassword");
                // A stored proxy password is decrypted before use; an empty one is left empty.
                if (value4.Length > 0)
                {
                    value4 = new EncryptDecrypt().NewDecryptStr(value4);
                }
                licenseNetwork.PrServerURL = strPrBpServer;
                licenseNetwork.SessionTimeOut = 30;
                licenseNetwork.EnableProxy = num;
                // With any value other than 1, the proxy fields keep their default values.
                if (num == 1)
                {
                    licenseNetwork.ProxyServer = value2;
                    licenseNetwork.ProxyPort = num2;
                    // Any protocol other than exactly "http", including "https" or an empty value,
                    // selects proxy type 1.
                    if (value == "http")
                    {
                        licenseNetwork.ProxyType = 0;
                    }
                    else
                    {
                        licenseNetwork.ProxyType = 1;
                    }
                    // Credentials are set only when a proxy user name exists, so a password alone
                    // is never sent.
                    if (!string.IsNullOrEmpty(value3))
                    {
                        licenseNetwork.AccountID = value3;
                        licenseNetwork.Password = value4;
                    }
                }
                result = 0;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("GetPRNetworkInfo: Exception={0}", ex.ToString());
                result = -1;
            }
            m_log.DebugFormat("GetPRNetworkInfo: GetPRNetworkInfo() <<<");
            return result;
        }

        /// <summary>
        /// Overwrites the license file named by the record's ProfileName entry for the product; TM
        /// and OS use the top-level entry. The file must already exist. If it does not, or on any
        /// lookup or write error, -1 is returned.
        /// </summary>
        private int UpdateLicenseProfile(string strProductCode, PrLicenseProfile licenseProfile)
        {
            m_log.DebugFormat("UpdateLicenseProfile: UpdateLicenseProfile() >>>");
            int num = 0;
            try
            {
                // A null ProfileName makes Path.Combine throw, which also ends in the -1 return.
                string path = Path.Combine(m_strCMRootFolder, GetPR_XML_ValueByName("ProfileName", (strProductCode == "TM" || strProductCode == "OS") ? null : strProductCode));
                m_log.DebugFormat("UpdateLicenseProfile: strFileName={0}", path);
                if (!File.Exists(path))
                {
                    throw new Exception($"Cannot find license profile file '{path}'");
                }
                File.WriteAllBytes(path, licenseProfile.lic);
                num = 0;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("UpdateLicenseProfile: Exception={0}", ex.ToString());
                num = -1;
            }
            m_log.DebugFormat("UpdateLicenseProfile: UpdateLicenseProfile() <<<");
            return num;
        }

        /// <summary>
        /// Same as the other enterprise image builder, but the language comes from the caller
        /// instead of the system configuration.
        /// </summary>
        private void GetEnterpriseCALLEDORProductImage(ref PrProductImageProfile licensePIP, string strVersion, string strLanguage, bool bSaaS)
        {
            m_log.DebugFormat("GetEnterpriseCALLEDORProductImage: GetEnterpriseCALLEDORProductImage() >>>");
            licensePIP.ProductCode = "TM";
            if (bSaaS)
            {
                licensePIP.ApplicationName = "HS";
            }
            else
            {
                licensePIP.ApplicationName = "VE";
            }
            licensePIP.OSVersion = "WW";
            licensePIP.LanguageVersion = strLanguage;
            licensePIP.ProductVersion = strVersion;
            m_log.DebugFormat("GetEnterpriseCALLEDORProductImage: GetEnterpriseCALLEDORProductImage() <<<");
        }

        /// <summary>
        /// Same decision tree as the overload above. strLanguage is used wherever this method or
        /// the enterprise builder sets the language.
        /// </summary>
        private int GetLicenseImageProfile(string strProductCode, string strVersion, string strBuildNum, string strLanguage, ref PrProductImageProfile licensePIP)
        {
            m_log.DebugFormat("GetLicenseImageProfile: GetLicenseImageProfile() >>>");
            int num = 0;
            try
            {
                string strName = (strProductCode == "TM" || strProductCode == "OS") ? string.Empty : strProductCode;
                string correctVersionFormat = GetCorrectVersionFormat(strVersion, strBuildNum);
                string pR_XML_ValueByName = GetPR_XML_ValueByName("AC", strName);
                bool flag = false;
                StringBuilder stringBuilder = new StringBuilder("");
                PrActivationCode structAC = default(PrActivationCode);
                if (!string.IsNullOrEmpty(pR_XML_ValueByName))
                {
                    if (TmPRWrapper.PR_removeAcDash(pR_XML_ValueByName, stringBuilder) != 0)
                    {
                        throw new Exception("Fail to remove dash from AC key");
                    }
                    if (TmPRWrapper.PR_decomposeActivationCode(stringBuilder.ToString(), ref structAC) != 0)
                    {
                        throw new Exception("Fail to decompose AC key");
                    }
                }
                else
                {
                    flag = true;
                }
                if (!flag)
                {
                    if (structAC.ProductCode == "NS")
                    {
                        GetNeatSuiteCALLEDORProductImage(ref licensePIP, correctVersionFormat);
                    }
                    else if (strProductCode == "OS")
                    {
                        licensePIP.ProductCode = "OS";
                        licensePIP.ApplicationName = ((structAC.ProductCode == "OS") ? structAC.ApplicationName : "ZY");
                        licensePIP.OSVersion = "WW";
                        licensePIP.LanguageVersion = strLanguage;
                        licensePIP.ProductVersion = correctVersionFormat;
                    }
                    else if (strProductCode == "AD")
                    {
                        licensePIP.ProductCode = "AD";
                        licensePIP.ApplicationName = structAC.ApplicationName;
                        licensePIP.OSVersion = "ZC";
                        licensePIP.LanguageVersion = strLanguage;
                        licensePIP.ProductVersion = correctVersionFormat;
                    }
                    else
                    {
                        switch (structAC.ApplicationName)
                        {
                            case "VE":
                                GetEnterpriseCALLEDORProductImage(ref licensePIP, correctVersionFormat, strLanguage, bSaaS: false);
                                break;
                            case "HS":
                                GetEnterpriseCALLEDORProductImage(ref licensePIP, correctVersionFormat, strLanguage, bSaaS: true);
                                break;
                            default:
                                GetStandardCALLEDORProductImage(ref licensePIP, correctVersionFormat);
                                break;
                        }
                    }
                }
                else if (strProductCode == "NS")
                {
                    GetNeatSuiteCALLEDORProductImage(ref licensePIP, correctVersionFormat);
                }
                else if (strProductCode == "OS")
                {
                    licensePIP.ProductCode = "OS";
                    licensePIP.ApplicationName = "ZY";
                    licensePIP.OSVersion = "WW";
                    licensePIP.LanguageVersion = strLanguage;
                    licensePIP.ProductVersion = correctVersionFormat;
                }
                else if (strProductCode == "AD")
                {
                    licensePIP.ProductCode = "AD";
                    licensePIP.ApplicationName = "ZY";
                    licensePIP.OSVersion = "ZC";
                    licensePIP.LanguageVersion = strLanguage;
                    licensePIP.ProductVersion = correctVersionFormat;
                }
                else
                {
                    GetEnterpriseCALLEDORProductImage(ref licensePIP, correctVersionFormat, strLanguage, bSaaS: false);
                }
                num = 0;
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("GetLicenseImageProfile: Exception={0}", ex.ToString());
                num = -1;
            }
            m_log.DebugFormat("GetLicenseImageProfile: GetLicenseImageProfile() >>>");
            return num;
        }

        /// <summary>
        /// Same activation flow as the overload above, except that the image profile comes from the
        /// GetLicenseImageProfile that takes a language. The online update it may start still
        /// builds its profile from the configured language.
        /// </summary>
        public int ActivateProduct(string strAC, string strVersion, string strBuildNum, string strLanguage, bool bIsFirstTime)
        {
            m_log.DebugFormat("ActivateProduct: ActivateProduct() >>>");
            m_log.DebugFormat("ActivateProduct: strAC={0}, strVersion={1}, strBuildNum={2}, strLanguage={3}", strAC, strVersion, strBuildNum, strLanguage);
            int num = 0;
            try
            {
                TmPRWrapper tmPRWrapper = new TmPRWrapper();
                PrLicenseProfile licenseProfile = default(PrLicenseProfile);
                PrProductImageProfile licensePIP = default(PrProductImageProfile);
                PrActivationCode structAC = default(PrActivationCode);
                int num2 = 0;
                StringBuilder stringBuilder = new StringBuilder("");
                num2 = TmPRWrapper.PR_removeAcDash(strAC, stringBuilder);
                if (num2 != 0)
                {
                    m_log.ErrorFormat("ActivateProduct: Fail to remove dash from strAC({0}). Error Code: {1}", strAC, num2);
                    return -536805344;
                }
                num2 = TmPRWrapper.PR_decomposeActivationCode(stringBuilder.ToString(), ref structAC);
                if (num2 != 0)
                {
                    m_log.ErrorFormat("ActivateProduct: Fail to decompose AC key. Error code={0}", ((TmPRWrapper.PR_ERROR)num2).ToString());
                    return -536805344;
                }
                // As above: a first activation starts from an empty profile, later ones load the
                // current file.
                if (bIsFirstTime)
                {
                    num2 = TmPRWrapper.PR_initializeLicenseProfile(ref licenseProfile);
                    if (num2 != 0)
                    {
                        throw new Exception($"Fail to initialize license profile object");
                    }
                }
                else
                {
                    // As in the other overload, the ref argument blanks structAC.ProductCode for
                    // TM and OS before the image profile is built.
                    GetLicenseFile(ref structAC.ProductCode, ref licenseProfile);
                }
                num2 = GetLicenseImageProfile(structAC.ProductCode, strVersion, strBuildNum, strLanguage, ref licensePIP);
                if (num2 != 0)
                {
                    throw new Exception("Fail to get procut image profile object.");
                }
                // The new code's application name replaces the image profile's name under the same
                // rule as the other overload.
                if (structAC.ApplicationName != licensePIP.ApplicationName && ((structAC.ProductCode == "TM" && (structAC.ApplicationName == "VE" || structAC.ApplicationName == "HS" || structAC.ApplicationName == "VS")) || (structAC.ProductCode == "OS" && (structAC.ApplicationName == "ON" || structAC.ApplicationName == "HS"))))
                {
                    m_log.DebugFormat("ActivateProduct: ApplicationName is not the same. current : {0} ; new : {1} ", licensePIP.ApplicationName, structAC.ApplicationName);
                    licensePIP.ApplicationName = structAC.ApplicationName;
                }
                int value = 0;
                m_log.DebugFormat("ActivateProduct: License Image Profile. Product Code={0}, Application Name={1}, OS Version={2}", licensePIP.ProductCode, licensePIP.ApplicationName, licensePIP.OSVersion);
                m_log.DebugFormat("ActivateProduct: License Profile. Product Code={0}, Application Name={1}, OS Version={2}", structAC.ProductCode, structAC.ApplicationName, structAC.OSVersion);
                num2 = TmPRWrapper.PR_activation(stringBuilder.ToString(), ref licensePIP, ref licenseProfile, ref value);
                if (num2 == 0)
                {
                    string correctVersionFormat = GetCorrectVersionFormat(strVersion, strBuildNum);
                    AddProductToXML(licensePIP.ProductCode, licensePIP.ApplicationName, licenseProfile, strAC, correctVersionFormat);
                    // An expired full code again triggers an online update whose result is only
                    // logged.
                    if ((PR_STATE_LF)value == PR_STATE_LF.CALLEDOR_PR_STATE_FULL_AC_EXPIRED)
                    {
                        m_log.DebugFormat("ActivateProduct: This is an expired full AC key. Try to do online update.");
                        num2 = PROnlineUpdateLicense(licensePIP.ProductCode, strVersion, strBuildNum);
                        if (num2 == 0)
                        {
                            m_log.InfoFormat("ActivateProduct: License online update is successful.");
                        }
                        else
                        {
                            m_log.InfoFormat("ActivateProduct: Fail to do license online update.");
                        }
                    }
                    num = 0;
                }
                else if (Enum.IsDefined(typeof(TmPRWrapper.PR_ERROR), num2))
                {
                    m_log.ErrorFormat("ActivateProduct: Fail to activate AC key '{0}'. Error code={1}", strAC, ((TmPRWrapper.PR_ERROR)num2).ToString());
                    // The same single error value is remapped to the parse-failure code here.
                    switch (num2)
                    {
                        case -536805328:
                            num2 = -536805344;
                            break;
                    }

                    num = num2;
                }
                else
                {
                    m_log.ErrorFormat("ActivateProduct: Fail to activate AC key '{0}'. Unknown Error code={1}", strAC, num2);
                    num = -2;
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("ActivateProduct: Exception={0}", ex.ToString());
                num = -1;
            }
            m_log.DebugFormat("ActivateProduct: ActivateProduct() <<<");
            return num;
        }
    }
}
