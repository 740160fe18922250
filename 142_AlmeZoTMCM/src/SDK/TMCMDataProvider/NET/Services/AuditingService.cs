using System;
using System.Web;
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Services
{
    /// <summary>
    /// Sends user audit records to the server's audit log and resolves audit event names to their
    /// numbers.
    /// </summary>
    public class AuditingService
    {
        /// <summary>
        /// The Session key under which the current user's TMCM_UserInfo is stored.
        /// </summary>
        private const string USER = "TMCMRestfulServiceUser";

        public static int GetAuditEventIDByName(string strEventName)
        {
            try
            {
                return AuditUtilityModule.GetEventIDByName(strEventName);
            }
            catch
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Forword user auditing log to TMCM server.
        /// </summary>
        /// <param name="auditEventID">The audit event IDs from AlmeZo.TMCM.SDK.EnumObject.ActionLog.eumActionLogEventType or "Settings.Audit.cs"</param>
        /// <param name="userOperationResult">The result of user operation in AlmeZo.TMCM.SDK.EnumObject.ActionLog.enUserOperationResult</param>
        /// <param name="stringParameters">The string parameters of the users operation in log</param>
        /// <param name="user">The user entity. UserOperationEvent.CreateUserInfo of Cache Session in the old code. If this is null, do found in the Session.</param>
        /// <returns>Success or Fail</returns>
        public static int AuditUserBehavior(int auditEventID, int userOperationResult, string[] stringParameters, TMCM_UserInfo user = null)
        {
            try
            {
                // Without an explicit user, the user is read from the current ASP.NET Session.
                // Outside a web request there is no Session, so the user must be passed in.
                if (user == null)
                {
                    if ((HttpContext.Current != null) && (HttpContext.Current.Session[USER] != null))
                    {
                        user = (TMCM_UserInfo)HttpContext.Current.Session[USER];
                    }

                    // The call fails here with an ArgumentException instead of writing an audit
                    // entry that names no user.
                    if (user == null)
                    {
                        throw new ArgumentException("TMCM_UserInfo is not init.", "user");
                    }
                }

                // The int result is cast to enUserOperationResult without any range check, so
                // callers must pass a defined value.
                return AuditUtilityModule.AuditUserLog(
                    ConnectionStringService.GetConnectionString(),
                    user.username, 
                    user.adGroupName, 
                    user.userGuid,
                    auditEventID,
                    (enUserOperationResult)userOperationResult,
                    stringParameters);
            }
            catch
            {
                throw;
            }
        }
    }
}
