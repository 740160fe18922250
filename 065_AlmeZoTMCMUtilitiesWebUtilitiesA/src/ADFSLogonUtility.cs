/*
 * Runs a SAML 2.0 single sign-on round trip with an ADFS identity provider over HTTP POST, using
 * the ComponentSpace library. RequestSingleSignOn builds an AuthnRequest whose issuer is this
 * console's base URL. It stores the post-login redirect URL in RelayStateCache, then posts the
 * request and the relay-state key to the configured SSO URL and ends the response. On the return
 * trip, ProcessSAMLResponse reads the posted response from the same HttpContext. It either
 * validates a successful response and extracts the Windows account name, or logs the status
 * message of a failed one. ReceiveSAMLResponse keeps the raw response XML in a field so that the
 * later signature check can run on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Protocols;

using System.Security.Cryptography.X509Certificates;

using LASSO = ComponentSpace.SAML2.Profiles.SSOBrowser;
using SAML = ComponentSpace.SAML2.Assertions;

using AlmeZo.TMCM.Utilities.WebUtilities.ADFS.DataModels;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;


namespace AlmeZo.TMCM.Utilities.WebUtilities.ADFS
{
    /// <summary>
    /// Bound to one HttpContext; its field m_samlResponseElement carries state from
    /// ReceiveSAMLResponse to ProcessSuccessSAMLResponse, so one instance serves one request.
    /// </summary>
    public class ADFSLogonUtility
    {
        private static log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(ADFSLogonUtility));

        /// <summary>
        /// Every send and receive goes through this context's Request or Response, so the instance
        /// must not outlive its request.
        /// </summary>
        private HttpContext m_context = null;

        /// <summary>
        /// Stays null until ReceiveSAMLResponse runs on this instance; a null here makes any
        /// response carrying unsigned assertions fail verification.
        /// </summary>
        private XmlElement m_samlResponseElement = null;

        public ADFSLogonUtility(HttpContext context)
        {
            m_context = context;
        }
        
        /// <summary>
        /// The user name is URL-encoded into the query string, e.g. "a\b" becomes
        /// "?username=a%5cb", appended to ServerSSOUrl.
        /// </summary>
        public void RequestSingleSignOn(string strUserName, string strRedirectURL)
        {
            m_log.DebugFormat("{0}: {1}() >>>", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            XmlElement requestElement = CreateAuthnRequest();

            ADFSSettings adfsSettings = ADFSSettingUtility.GetADFSSettings();
            // The redirect URL is parked server-side; only the key returned by RelayStateCache.Add
            // travels to the identity provider and back as relay state.
            string strRelayState = RelayStateCache.Add(new RelayState(strRedirectURL, null));            
            string strSSOUrl = string.Format("{0}?username={1}", adfsSettings.ServerSSOUrl, HttpUtility.UrlEncode(strUserName));

            m_log.DebugFormat("{0}: SSO Url = {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, strSSOUrl);

            // Writes the request and relay state into the HTTP response as a POST to strSSOUrl;
            // nothing else may be written to the response afterwards.
            LASSO.ServiceProvider.SendAuthnRequestByHTTPPost(m_context.Response, strSSOUrl, requestElement, strRelayState);

            // Ends the response so no further page output follows the POST form.
            m_context.Response.End();

            m_log.DebugFormat("{0}: {1}() <<<", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Both outputs start empty; strLogonUserName is filled only for a success status that
        /// passes all checks, so a failed status returns an empty name rather than throwing.
        /// </summary>
        public void ProcessSAMLResponse(out string strLogonUserName, out string strRelayState)
        {
            m_log.DebugFormat("{0}: {1}() >>>", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            SAMLResponse samlResponse = null;
            strLogonUserName = string.Empty;
            strRelayState = string.Empty;          
            
            // Must run first: it sets m_samlResponseElement, which the success path needs for
            // response-level signature checks.
            ReceiveSAMLResponse(out samlResponse, out strRelayState);

            m_log.DebugFormat("{0}: SAML response xml = \n{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, samlResponse.ToXml().OuterXml);

            // A non-success status is only logged; callers must treat an empty user name as
            // failure.
            if (samlResponse.IsSuccess())
            {
                strLogonUserName = ProcessSuccessSAMLResponse(samlResponse);
            }
            else
            {
                ProcessErrorSAMLResponse(samlResponse);
            }

            m_log.DebugFormat("{0}: {1}() <<<", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        private void ReceiveSAMLResponse(out SAMLResponse samlResponse, out string relayState)
        {
            m_log.DebugFormat("{0}: {1}() >>>", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            XmlElement samlResponseElement = null;

            LASSO.ServiceProvider.ReceiveSAMLResponseByHTTPPost(m_context.Request, out samlResponseElement, out relayState);
            // The raw element is kept because SAMLMessageSignature works on XML, while
            // SAMLResponse only exposes the parsed content.
            m_samlResponseElement = samlResponseElement;
            samlResponse = new SAMLResponse(samlResponseElement);

            m_log.DebugFormat("{0}: {1}() <<<", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Accepts either unsigned assertions inside a signed response or a signed assertion,
        /// checks validity period and audience, and returns the account-name claim; every failure
        /// throws ArgumentException.
        /// </summary>
        private string ProcessSuccessSAMLResponse(SAMLResponse samlResponse)
        {
            m_log.DebugFormat("{0}: {1}() >>>", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            string strLogonUsername = string.Empty;
            SAML.SAMLAssertion samlAssertion = null;
            ADFSSettings adfsSettings = ADFSSettingUtility.GetADFSSettings();
            
            // Unsigned assertions take priority; in that case the whole response must be signed by
            // the configured identity-provider certificate.
            if (samlResponse.GetUnsignedAssertions().Count > 0)
            {
                m_log.DebugFormat("{0}: Verifying response signature.", System.Reflection.MethodBase.GetCurrentMethod().Name);

                // The certificate comes from base64 text in the ADFS settings; malformed text
                // makes Convert.FromBase64String throw FormatException.
                X509Certificate2 idpServerCert = new X509Certificate2(Convert.FromBase64String(adfsSettings.ServerCertBase64));

                if (m_samlResponseElement == null ||
                    !SAMLMessageSignature.IsSigned(m_samlResponseElement) ||
                    !SAMLMessageSignature.Verify(m_samlResponseElement, idpServerCert))
                {
                    throw new ArgumentException("The SAML response signature failed to verify.");
                }

                // Only the first assertion is used; any others are ignored.
                samlAssertion = samlResponse.GetUnsignedAssertions()[0];
            }
            else if (samlResponse.GetSignedAssertions().Count > 0)
            {
                m_log.DebugFormat("{0}: Verifying assertion signature.", System.Reflection.MethodBase.GetCurrentMethod().Name);

                // In this branch only the assertion's own signature is checked, not the enclosing
                // response's.
                XmlElement signedAssertionElement = samlResponse.GetSignedAssertions()[0];
                X509Certificate2 idpServerCert = new X509Certificate2(Convert.FromBase64String(adfsSettings.ServerCertBase64));

                if (!SAML.SAMLAssertionSignature.Verify(signedAssertionElement, idpServerCert))
                {
                    throw new ArgumentException("The SAML assertion signature failed to verify.");
                }

                samlAssertion = new SAML.SAMLAssertion(signedAssertionElement);               
            }
            else
            {
                throw new ArgumentException("No assertions in response");
            }

            // The assertion counts only within its validity period (with the usual 5 minutes of
            // clock skew) and only when each of its audience restrictions names this console, the
            // issuer of the AuthnRequest.
            string strAudience = GetTMCMUrl(false);
            SAML.Conditions conditions = samlAssertion.Conditions;
            // Missing Conditions yield a null list, which the next check rejects, so an assertion
            // without conditions never passes.
            List<SAML.AudienceRestriction> audienceRestrictions = conditions == null ? null : conditions.ConditionsList.OfType<SAML.AudienceRestriction>().ToList();

            if (audienceRestrictions == null || !conditions.IsWithinTimePeriod(TimeSpan.FromMinutes(5)) || audienceRestrictions.Count == 0
                || !audienceRestrictions.All(restriction => restriction.Audiences.Any(audience => string.Equals(audience.URI, strAudience, StringComparison.OrdinalIgnoreCase))))
            {
                throw new ArgumentException("The SAML assertion is outside its validity period or not meant for this console.");
            }

            // Reads the ADFS windowsaccountname claim; a missing or empty claim is rejected just
            // below.
            strLogonUsername = samlAssertion.GetAttributeValue("http://schemas.microsoft.com/ws/2008/06/identity/claims/windowsaccountname");

            m_log.DebugFormat("{0}: samlAssertion=\n{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, samlAssertion.ToXml().OuterXml);

            if (String.IsNullOrEmpty(strLogonUsername))
            {
                throw new ArgumentException("The SAML assertion doesn't contain a subject name.");
            }

            m_log.DebugFormat("{0}: ADFS authentication pass. User name = {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, strLogonUsername);

            m_log.DebugFormat("{0}: {1}() <<<", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return strLogonUsername;
        }

        /// <summary>
        /// Only logs the optional status message; it neither throws nor sets anything, so the empty
        /// user name from the caller stands.
        /// </summary>
        private void ProcessErrorSAMLResponse(SAMLResponse samlResponse)
        {
            m_log.DebugFormat("{0}: {1}() >>>", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            string strErrorMessage = null;
            
            //Inspect for further error information.
            if (samlResponse.Status.StatusMessage != null)
            {
                strErrorMessage = samlResponse.Status.StatusMessage.Message;

                m_log.ErrorFormat("{0}: errorMessage = {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, strErrorMessage);
            }           

            m_log.DebugFormat("{0}: {1}() <<", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// The issuer is GetTMCMUrl(false), the same string the audience check expects, so the
        /// relying party registered in ADFS must use that URL.
        /// </summary>
        private XmlElement CreateAuthnRequest()
        {
            m_log.DebugFormat("{0}: {1}() >>>", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            AuthnRequest authnRequest = new AuthnRequest();
            ADFSSettings adfsSettings = ADFSSettingUtility.GetADFSSettings();
            string hostName = this.GetTMCMUrl(false);

            authnRequest.Destination = adfsSettings.ServerSSOUrl;
            authnRequest.Issuer = new SAML.Issuer(hostName);
            // ForceAuthn false lets the identity provider reuse an existing login session instead
            // of prompting again.
            authnRequest.ForceAuthn = false;
            // Requests the unspecified name-ID format with no SP name qualifier.
            authnRequest.NameIDPolicy = new NameIDPolicy("urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified", null, true);            

            System.Xml.XmlElement requestElement = authnRequest.ToXml();

            m_log.DebugFormat("{0}: {1}() <<<", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return requestElement;
        }
        
        private string GetTMCMUrl(bool bWithPort)
        {
            m_log.DebugFormat("{0}: {1}() >>>", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            string url = string.Empty;
            // Reads configuration afresh on every call; each URL build creates a new wrapper.
            SystemConfigurationXmlWrapper systemConfig = new SystemConfigurationXmlWrapper(true);

            if (!bWithPort)
            {
                url = String.Format("{0}://{1}", systemConfig.GetValueByParameterName("m_strProtocol"),
                                    systemConfig.GetValueByParameterName("m_strWebServer_HostName"));
            }
            else
            {
                // The protocol compare below is case-sensitive, so any value other than exactly
                // "https" selects the plain web-server port.
                string protocol = systemConfig.GetValueByParameterName("m_strProtocol");

                url = String.Format("{0}://{1}:{2}", protocol,
                                    systemConfig.GetValueByParameterName("m_strWebServer_HostName"),
                                    protocol == "https" ? systemConfig.GetValueByParameterName("m_uiWebServer_Https_Port") : systemConfig.GetValueByParameterName("m_uiWebServer_Port"));
            }

            m_log.DebugFormat("{0}: TMCM Url = {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, url);
            m_log.DebugFormat("{0}: {1}() <<<", System.Reflection.MethodBase.GetCurrentMethod().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return url;
        }      
    }    
}
