/*
 * Reads module settings from the database named by the "db_CMConnectionString" configuration entry
 * and copies license and feature flags into a new ModuleStatusResponse for the RESTful layer.
 * GetModuleStatus builds a new Endpoint on every call, so each response reflects the settings
 * stored at that moment and nothing is cached between calls. The UserInfo property only stores a
 * membership user, and GetModuleStatus does not read it.
 */
using System.Data.SqlClient;
using System.Reflection;

using log4net;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TMCMAPIUtility.NET.Bussiness;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Services;
using AlmeZo.CALLEDOR.Utilities.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Services
{
    public class ModuleService
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(ModuleService)); 
        /// <summary>
        /// Holds whatever the caller assigns through UserInfo; nothing in this class reads it, so
        /// it has no effect on the status returned.
        /// </summary>
        private CALLEDOR_MembershipUser m_UserInfo;

        public CALLEDOR_MembershipUser UserInfo
        {
            get { return m_UserInfo; }
            set { m_UserInfo = value; }
        }

        /// <summary>
        /// Builds the response in one pass: resolve the connection string, load ModuleSettings
        /// once, then copy six flags, logging each value at debug level. Configuration or database
        /// failures are not caught here, so they reach the caller as exceptions instead of a partly
        /// filled response.
        /// </summary>
        public ModuleStatusResponse GetModuleStatus()
        {
            ModuleStatusResponse response = new ModuleStatusResponse();

            WebConnectionStrings webConnStrings = new WebConnectionStrings("db_CMConnectionString");
            string connStr = webConnStrings.GetConnectionString();
            Endpoint BLM = new Endpoint(connStr);
            ModuleSettings moduleSettings = BLM.GetModuleSettings();

            // ServerStatus and its nested ApexOneStatus and ApexOneMacStatus are created by field
            // initializers in the response types, so these chained assignments need no null
            // checks.
            response.ServerStatus.ApexOneStatus.HaveiACLicense = moduleSettings.ApexOneHaveiACLicense;
            m_Logger.DebugFormat("__{0}__: {1}: ApexOneStatus.HaveiACLicense = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, moduleSettings.ApexOneHaveiACLicense.ToString());
            response.ServerStatus.ApexOneStatus.HaveiVPLicense = moduleSettings.ApexOneHaveiVPLicense;
            m_Logger.DebugFormat("__{0}__: {1}: ApexOneStatus.HaveiVPLicense = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, moduleSettings.ApexOneHaveiVPLicense.ToString());
            response.ServerStatus.ApexOneStatus.HaveiESLicense = moduleSettings.ApexOneHaveiESLicense;
            m_Logger.DebugFormat("__{0}__: {1}: ApexOneStatus.HaveiESLicense = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, moduleSettings.ApexOneHaveiESLicense.ToString());
            response.ServerStatus.ApexOneMacStatus.HaveiESLicense = moduleSettings.ApexOneMacHaveiESLicense;
            m_Logger.DebugFormat("__{0}__: {1}: ApexOneMacStatus.HaveiESLicense = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, moduleSettings.ApexOneMacHaveiESLicense.ToString());
            response.IsEnableSampleSubmission = moduleSettings.IsEnableSampleSubmission;
            m_Logger.DebugFormat("__{0}__: {1}: Do Sample Submission feature enable = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, response.IsEnableSampleSubmission.ToString());
            response.HaveSaaSApexOneServer = moduleSettings.HaveSaaSApexOneServer;
            m_Logger.DebugFormat("__{0}__: {1}: Whether there is any SaaS Apex One server managed by Apex Central = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, response.HaveSaaSApexOneServer.ToString());
            return response;
        }
    }
}
