/*
 * Builds the signed bearer token for notice requests and supplies their TLS certificate check;
 * GetJwtToken converts an expiry to Unix seconds and signs it with a credential from m_Utility
 * built from the configured key.
 */
using System;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using AlmeZo.EPAS.CredentialSDK;
using log4net;

namespace AlmeZo.EPAS.Business
{
    public class EpasSdkAuthorizationWrapper
    {
        #region Constructor
        public EpasSdkAuthorizationWrapper()
        {
            
        }

        #endregion

        #region Data Member
        private EpasRESTfulUtility m_Utility = new EpasRESTfulUtility();
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(EpasSdkAuthorizationWrapper));

        #endregion

        #region Method
        public string GetJwtToken(string documentID, DateTime expiredTime)
        {
            // Dividing ticks by 10,000,000 per second gives whole seconds, truncated; an expiry
            // 90.5 seconds after 1970-01-01 gives 905,000,000 ticks and exp 90.
            long exp = expiredTime.Subtract(new DateTime(1970, 1, 1)).Ticks / 10000000; 
            m_Logger.DebugFormat("__{0}__: {1}: exp={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, exp.ToString());
            return JwtUtil.GenerateToken(documentID, exp, this.m_Utility.GenJWTSigningCredential(((EpasUtility)this.m_Utility).AuthenticationConfiguration.P2I_JWTKey, exp.ToString()));
        }

        /// <summary>
        /// Accepts the server certificate only when the platform reports no policy errors; any
        /// error rejects it.
        /// </summary>
        public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            return false;
        }

        #endregion

    }
}
