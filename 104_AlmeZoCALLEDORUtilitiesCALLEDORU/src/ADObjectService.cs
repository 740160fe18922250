/*
 * Looks up directory objects through an Account object built from the configured connection
 * string. GetADObjectstByName copies each returned ADObjectEntity into a new ADUserInfo.
 * CheckADGroupMemberExistsOrNot passes a non-empty objectGuid to the Account's own check. Each
 * call creates its own Account, so calls share only the logger and the connection string captured
 * when the service is constructed. Both methods log entry, arguments and exit at debug level, and
 * log any exception before rethrowing it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.WebServiceProvider.NET.Service
{
    /// <summary>
    /// ADObjectService.cs
    /// </summary>
	public class ADObjectService
	{        
		#region Variables

        private readonly ILog m_Logger = log4net.LogManager.GetLogger(typeof(ADObjectService));                  //log4net logger

        /// <summary>
        /// The field initializer reads Config.ConnectionString once per service instance, so a
        /// later change to that value only reaches services created afterwards.
        /// </summary>
        private readonly string m_ConnectionString = Config.ConnectionString;              //config DB connection string

		#endregion

        #region Public Method
        
        /// <summary>
        /// Get AD object by name
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="dn">dn</param>
        /// <returns>List<ADUserInfo>, the AD object list</returns>
        public List<ADUserInfo> GetADObjectstByName(string name, string dn)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("__{0}__: {1}: name = {2}, dn = {3}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, name, dn);
            
            // Created before the try, so a lookup that returns no entities yields an empty list to
            // the caller.
            List<ADUserInfo> adUserInfos = new List<ADUserInfo>();

            try
            {
                // A fresh Account is built for every lookup from the stored connection string, and
                // nothing is cached between calls.
                Account account = new Account(this.m_ConnectionString);
                List<ADObjectEntity> users = account.GetADObjectsByName(name, dn);

                foreach (ADObjectEntity user in users)
                {
                    // Only these fields are copied, and ObjectCategory is converted to its int
                    // value.
                    ADUserInfo adUser = new ADUserInfo
                    {
                        Guid = user.Guid,
                        ObjectGuid = user.ObjectGuid,
                        AccountID = user.AccountID,
                        Domain = user.Domain,
                        BaseDN = user.BaseDN,
                        ObjectCategory = (int)user.ObjectCategory
                    };
                    // The active flag is cast to int and applied through SetActivate, not set in
                    // the initializer like the other fields.
                    adUser.SetActivate((int)user.Active);
                    adUserInfos.Add(adUser);
                }
            }
            catch (Exception exc)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.ToString());
                // The bare throw rethrows the original exception with its stack trace after
                // logging, so callers still see the failure and the Leave Function line is not
                // written.
                throw;
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        
            return adUserInfos;
        }

        /// <summary>
        /// Check if an ad group exists or not
        /// </summary>
        /// <param name="objectGuid">group id</param>
        /// <returns>True:exist ad group; False:not exist</returns>
        public bool CheckADGroupMemberExistsOrNot(string objectGuid)
        {
            // Stays false when objectGuid is null or empty, in which case no Account is created
            // and no database check is made.
            bool returnValue = false;

            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            m_Logger.DebugFormat("__{0}__: {1}: objectGuid = {2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, objectGuid);

            if (!string.IsNullOrEmpty(objectGuid))
            {
                try
                {
                    Account account = new Account(this.m_ConnectionString);
                    returnValue = account.GetADGroupMemberExistsOrNot(objectGuid);
                }
                catch (Exception exc)
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: Exception={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc.ToString());
                    throw;
                }
            }

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return returnValue;
        }

        #endregion
	}
}
