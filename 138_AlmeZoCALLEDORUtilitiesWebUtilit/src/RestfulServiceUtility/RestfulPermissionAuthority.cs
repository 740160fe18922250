/*
 * Decides whether a user may call a REST route. GetMenuPermission maps the controller, verb and
 * action through PermissionControl.xml to menu IDs, a permission-check flag and an allowed scope,
 * then asks PermissionControlService for the user's permission on those menus. IsAuthorized runs
 * that lookup and turns its outputs into a yes or no, plus an HTTP status and error code returned
 * through ref parameters. Failures inside the lookup are logged and surface as a permission of 0,
 * which IsAuthorized treats as a refusal.
 */
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Data;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    public class RestfulPermissionAuthority
    {
        private readonly string m_strConn;

        readonly ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RestfulPermissionAuthority()
        {
            // The connection string is read once per instance, and the authorization filter
            // creates a new instance for each request.
            m_strConn = ConfigUtility.GetConnectionString();
        }

        public int GetMenuPermission(String strController, string strAction, string strMethod, CALLEDOR_MembershipUser objUser, ref bool bPermissionCheck, ref bool bExistInXml, ref RESTFUL_AVAILABLE_SCOPE invokePermission, ref bool bMethodSupport, UserFrom userFrom, bool authValid, string appName)
        {
            int nMenuPermission = 0;
            // With a null user the method skips all work, returns 0, and leaves every ref argument
            // at the caller's value.
            if (objUser != null)
            {
                try
                {
                    PermissionControlXmlWrapper PermissionCtrl = (PermissionControlXmlWrapper)XmlResourceManager.GetPermissionControlResource(
                        Path.Combine(CommonRegistry.GetCalledorInstallPath(),
                        "WebUI\\WebApp\\App_Data\\PermissionControl.xml"));
                    if (PermissionCtrl == null)
                    {
                        m_log.ErrorFormat("GetMenuPermission: Fail to load permission control wrapper object.");
                        return nMenuPermission;
                    }

                    // Lookups normalize case: controller and action become lower-case and the verb
                    // upper-case, so "Users", "get", "List" becomes "users", "GET", "list". The ID
                    // list is split on commas with empty entries dropped, so "3,,7" gives two IDs
                    // and an empty string gives none.
                    string[] arrMenuIDs = PermissionCtrl.GetMenuIDByRestfulAPI(
                        strController.ToLower(), strMethod.ToUpper(), strAction.ToLower()).Split(
                        new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    bPermissionCheck = PermissionCtrl.GetPermissionCheckByRestfulAPI(
                        strController.ToLower(), strMethod.ToUpper(), strAction.ToLower());
                    invokePermission = (RESTFUL_AVAILABLE_SCOPE)PermissionCtrl.GetInvokePermissionByRestfulAPI(
                        strController.ToLower(), strMethod.ToUpper(), strAction.ToLower());

                    m_log.DebugFormat("arrMenuIDs={0}, bPermissionCheck={1}, invokePermission={2}", string.Join(",", arrMenuIDs), bPermissionCheck, invokePermission.ToString());

                    if (arrMenuIDs.Length != 0)
                    {
                        // bExistInXml is only ever set to true here. When there are no IDs, it
                        // keeps the caller's value.
                        bExistInXml = true;

                        bMethodSupport = true;
                        PermissionControlService service = new PermissionControlService(m_strConn);
                        nMenuPermission = service.GetMenuPemission(arrMenuIDs.ToList(), objUser);
                    }
                    else
                    {
                        // With no menu IDs, nMenuPermission stays 0.
                        bMethodSupport = false;
                    }
                }
                catch (SqlException ex)
                {
                    // Exceptions are logged and swallowed, and the method then returns 0. Any ref
                    // values set before the failure stay in place.
                    m_log.ErrorFormat("GetMenuPermission sql exception = {0}", ex.Message);
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("GetMenuPermission exception = {0}", e.Message);
                }
            }
            else
            {
                m_log.Warn("GetMenuPermission: User object is null ");
            }
            return nMenuPermission;
        }
        public bool IsAuthorized(string strController, string strAction, string strMethod, CALLEDOR_MembershipUser objUser, 
            UserFrom userFrom, bool bAuthValid, string appName, ref HttpStatusCode httpStatusCode, ref GeneralError errorCode)
        {
            // bRetVal stays true only when both checks below pass without an exception.
            bool bRetVal = true;

            try
            {
                // These defaults apply when the lookup stops early: the permission check is on and
                // the scope is Backend. In that case an API caller is refused by scope, and any
                // other caller by a menu permission of 0.
                bool bPermission = true;
                bool bExistInXml = false;
                bool bMethodSupport = false;
                RESTFUL_AVAILABLE_SCOPE restfulScope = RESTFUL_AVAILABLE_SCOPE.Backend;

                int nMenuPermission = GetMenuPermission(strController, strAction,                    
                    strMethod, objUser, ref bPermission, ref bExistInXml, ref restfulScope, ref bMethodSupport, userFrom, bAuthValid, appName);

                // Any one of these gives 403: a mobile-backend caller on a Frontend route, an API
                // caller on a Backend route, a menu permission of 0, or a menu permission of 1
                // while the check flag is set. For example, permission 1 with the flag off passes,
                // but permission 1 with the flag on is refused.
                if (
                    ((userFrom == UserFrom.MobileBackendC2 || userFrom == UserFrom.MobileBackend)
                        && restfulScope == RESTFUL_AVAILABLE_SCOPE.Frontend
                    )
                    || (userFrom == UserFrom.API && restfulScope == RESTFUL_AVAILABLE_SCOPE.Backend)
                    || ((bPermission == true && nMenuPermission == 1) || nMenuPermission == 0))
                {
                    httpStatusCode = HttpStatusCode.Forbidden;
                    errorCode = GeneralError.RESTFUL_ERROR_USER_NOT_PERMITTED;
                    return false;
                }

                // This check runs only after the permission test, so a route can get 405 only if
                // it has already passed that test.
                if (!bMethodSupport)
                {
                    httpStatusCode = HttpStatusCode.MethodNotAllowed;
                    errorCode = GeneralError.RESTFUL_ERROR_UNSUPPORTED_MED;
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception during the check maps to 500 with the system error code.
                m_log.ErrorFormat("IsAuthorized: Exception = {0}", e.ToString());
                httpStatusCode = HttpStatusCode.InternalServerError;
                errorCode = GeneralError.RESTFUL_ERROR_SYSTEM_ERROR;
                bRetVal = false;
            }

            return bRetVal;
        }
    }
}
