/*
 * Loads a TMCM membership user by guid and converts it into a TMCM_UserInfo. GetTMCMUserByGuid
 * reads the user through TMCM_MembershipProvider with the shared connection string, marks AD group
 * users, and copies the fields with the clone helper. Any exception along this path is logged and
 * gives a null result.
 */
using log4net;
using System;
using System.Linq;
using System.Runtime;
using System.Web;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Bussiness;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// Service for RESTful API: user info
    /// </summary>
    public class TMCMUserInfoService
    {
        private readonly string sm_dbg = "TMCMUserInfoService";
        readonly ILog sm_Logger = LogManager.GetLogger(typeof(TMCMUserInfoService));

        /// <summary>
        /// Get a tmcm user by user's guid
        /// </summary>
        /// <param name="strGuid"></param>
        /// <returns></returns>
        public TMCM_UserInfo GetTMCMUserByGuid(string strGuid)
        {
            TMCM_UserInfo userInfo = null;
            try
            {
                TMCM_MembershipProvider provider = new TMCM_MembershipProvider() { ConnectionString = ConnectionStringService.GetConnectionString() };
                TMCM_MembershipUser tmcm_user = (TMCM_MembershipUser)provider.GetUserByGuid(strGuid);
                // For AD group users the group name is taken from UserName and the impersonation
                // flag is set before cloning, so both values carry into the returned userInfo.
                if (tmcm_user.Category == (int)TMCM_MembershipUser.UserCategory.AD_GROUP_USER)
                {
                    tmcm_user.ADGroupName = tmcm_user.UserName; // Tell F/E the user is an AD group
                    tmcm_user.IsImpersonatedADGroup = true;
                }
                userInfo = CloneMemberFromTMCM_MembershipUser(tmcm_user);

            }
            catch (Exception ex)
            {
                // Any failure, including an unknown guid or a failed cast, is logged here, and
                // userInfo stays null.
                sm_Logger.ErrorFormat("__{0}__: {1}: Exception: {2}", sm_dbg, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            return userInfo;
        }

        public TMCMUserInfoService()
        {

        }

        /// <summary>
        /// clone member info from "TMCM_MembershipUser" obj
        /// </summary>
        /// <param name="tmcm_user"></param>
        /// <returns></returns>
        private TMCM_UserInfo CloneMemberFromTMCM_MembershipUser(TMCM_MembershipUser tmcm_user)
        {
            TMCM_UserInfo userInfo = new TMCM_UserInfo
            {
                adGroupName = tmcm_user.ADGroupName,
                adObjectGuid = tmcm_user.ADObjectGuid,
                domainName = tmcm_user.DomainName,
                fullName = tmcm_user.FullName,
                isDLPComplianceOfficer = (tmcm_user.RoleNames.Any(i => i == "Administrator_and_DLP_Compliance_Officer" || i == "DLP_Compliance_Officer") ? 1 : 0),
                isImpersonatedADGroup = tmcm_user.IsImpersonatedADGroup,
                mailAddress = tmcm_user.MailAddress,
                mobilePhoneNumber = tmcm_user.MobilePhoneNumber,
                phoneNumber = tmcm_user.PhoneNumber,
                roleNames = tmcm_user.RoleNames,
                userGuid = tmcm_user.UserGuid,
                username = tmcm_user.UserName
            };

            tmcm_user.MenuID = "1010";
            userInfo.isReadOnlyRole = tmcm_user.IsReadOnly;
            // Super user status depends only on having the exact role name "_SuperUsers".
            userInfo.isSuperUser = tmcm_user.RoleNames.Contains("_SuperUsers");
            return userInfo;
        }
    }
}
